using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace RALROZA.Utility
{
    /// <summary>
    /// Provides access to Encrypt() and Decrypt() for files.
    /// </summary>
    public static class Crypto
    {
        /// <summary>
        /// Encrypts a file made available in the targetFile.
        /// </summary>
        /// <param name="targetFile">The file path or string to fetch
        /// and encrypt</param>
        /// <param name="outputFile">File to write/read after/during encryption</param>
        /// <param name="password">The password used to encrypt the input file</param>
        public static void Encrypt(string targetFile, string outputFile, string password)
        {
            // Encode the password string
            byte[] bytes = new System.Text.UnicodeEncoding().GetBytes(password);

            using (System.IO.FileStream fs = new FileStream(outputFile, FileMode.Create))
            {
                using (AesManaged aes = new AesManaged())
                using (CryptoStream cs = new CryptoStream(fs, aes.CreateEncryptor(bytes,
                    bytes.Take(16).Reverse().ToArray()), CryptoStreamMode.Write))
                using (FileStream inputStream = new FileStream(targetFile, FileMode.Open))
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;

                    int c;
                    while ((c = inputStream.ReadByte()) != -1)
                    {
                        cs.WriteByte((byte)c);
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a file made available in the targetFile.
        /// </summary>
        /// <param name="targetFile">The file path or string to fetch
        /// and decrypt</param>
        /// <param name="outputFile">File to write/read after/during decryption</param>
        /// <param name="password">Password container</param>
        public static void Decrypt(string targetFile, string outputFile, string password)
        {
            // Encode the password string
            byte[] bytes = new System.Text.UnicodeEncoding().GetBytes(password);

            using (System.IO.FileStream fs = new FileStream(outputFile, FileMode.Create))
            {
                using (AesManaged aes = new AesManaged())
                using (CryptoStream cs = new CryptoStream(fs, aes.CreateDecryptor(bytes,
                    bytes.Take(16).Reverse().ToArray()), CryptoStreamMode.Write))
                using (FileStream inputStream = new FileStream(targetFile, FileMode.Open))
                {
                    aes.KeySize = 256;
                    aes.BlockSize = 128;
                    int c;
                    while ((c = inputStream.ReadByte()) != -1)
                    {
                        cs.WriteByte((byte)c);
                    }
                }
            }
        }
    }
}
