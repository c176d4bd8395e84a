using System;
using System.IO;
using System.Security.Cryptography;

namespace RALROZA.Utility
{
    /// <summary>
    /// Hashes shared by the app and the publisher's server.
    /// GetHashMD5 gives the lower-case hex MD5 that the server sends as a checksum (of a book file's content,
    /// or of the bytes of the rows it returns) and that the client computes again to check what it received.
    /// CreateHash/ValidatePassword keep a salted PBKDF2 hash of a password, written "iterations:salt:hash"
    /// with salt and hash in Base64.
    /// </summary>
    public static class PasswordHash
    {
        private const int SaltBytes = 24;
        private const int HashBytes = 24;
        private const int Iterations = 10000;

        /// <summary>MD5 of the content of the file at <paramref name="filePath"/>.</summary>
        public static string GetHashMD5(string filePath)
        {
            using (FileStream stream = File.OpenRead(filePath))
            {
                return ToHex(MD5.HashData(stream));
            }
        }

        /// <summary>MD5 of <paramref name="data"/>; null counts as no bytes.</summary>
        public static string GetHashMD5(byte[] data)
        {
            return ToHex(MD5.HashData(data ?? Array.Empty<byte>()));
        }

        /// <summary>A new random salt and the PBKDF2 hash of <paramref name="password"/> with it.</summary>
        public static string CreateHash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltBytes);
            byte[] hash = Derive(password, salt, Iterations, HashBytes);
            return Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        /// <summary>
        /// True when <paramref name="password"/> hashes to <paramref name="correctHash"/> (made by CreateHash).
        /// A stored value in any other form never matches.
        /// </summary>
        public static bool ValidatePassword(string password, string correctHash)
        {
            if (string.IsNullOrEmpty(correctHash))
                return false;
            string[] parts = correctHash.Split(':');
            if (parts.Length != 3 || !int.TryParse(parts[0], out int iterations) || iterations <= 0)
                return false;
            try
            {
                byte[] salt = Convert.FromBase64String(parts[1]);
                byte[] expected = Convert.FromBase64String(parts[2]);
                byte[] actual = Derive(password, salt, iterations, expected.Length);
                return CryptographicOperations.FixedTimeEquals(actual, expected);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static byte[] Derive(string password, byte[] salt, int iterations, int length)
        {
            return Rfc2898DeriveBytes.Pbkdf2(password ?? string.Empty, salt, iterations, HashAlgorithmName.SHA256, length);
        }

        private static string ToHex(byte[] hash)
        {
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
