using System;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROZA.Utility
{
    public class Caesar
    {
        public string CaesarCipher(string value, int shift)
        {
            Regex Expression = new Regex("[a-zA-Z]");
            char[] buffer;
            if (shift < 0)
            {
                byte[] plainTextBytes = Convert.FromBase64String(value);
                value = Encoding.UTF8.GetString(plainTextBytes);
            }
            buffer = value.ToCharArray();
            for (int i = 0; i < buffer.Length; i++)
            {
                char letter = buffer[i];
                if (Expression.IsMatch(buffer[i].ToString()))
                {
                    if (Char.IsUpper(letter)) // For Uppercase letters
                    {
                        letter = (char)(letter + shift);
                        if ('A' > letter)
                        {
                            letter = (char)(letter + 26);
                        }
                        else if ('Z' < letter)
                        {
                            letter = (char)(letter - 26);
                        }
                    }
                    if (Char.IsLower(letter)) // For Lowercase letters
                    {
                        letter = (char)(letter + shift);
                        if (letter > 'z')
                        {
                            letter = (char)(letter - 26);
                        }
                        else if (letter < 'a')
                        {
                            letter = (char)(letter + 26);
                        }
                    }
                    buffer[i] = letter;
                    continue;
                }
            }
            //for base 64 encoding
            Array.Reverse(buffer);
            if (shift > 0)
            {
                buffer = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(new string(buffer))).ToCharArray();
            }
            return new string(buffer);
        }
    }
}
