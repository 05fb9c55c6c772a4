using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;

using System.Security.Permissions;

namespace UI_Engine
{
    public class Utils
    {
        /// <summary>
        /// Function to Encode the Password String with Base64 Algorithm
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string base64Encode(string input)
        {

            // UTF-8 followed by Base64, e.g. "abc" becomes "YWJj".
            byte[] data = System.Text.Encoding.UTF8.GetBytes(input);

            return System.Convert.ToBase64String(data);
        }

        /// <summary>
        /// Function to decode the base64 encoded string to simple string
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string base64Decode(string input)
        {
            // Throws FormatException on invalid Base64. Invalid UTF-8 sequences become replacement
            // characters.
            byte[] data = Convert.FromBase64String(input);
            return System.Text.Encoding.UTF8.GetString(data);

        }

        /// <summary>
        /// Function to Encript the String
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string EncryptDecrypt(string input)
        {
            char[] chars = input.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // Each char is XORed with 77 plus its index, so applying the method twice returns
                // the input, e.g. 'A' (65) at index 0 becomes 12.
                chars[i] = (char)(chars[i] ^ (77 + i));
            }
            return new String(chars);
        }

        /// <summary>
        /// Function to Encrypt the string using SHA512 Algorithm
        /// </summary>
        /// <param name="input"> String Password</param>
        /// <returns></returns>
        public static string SHA512PasswordEncryption(string input)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
            SHA512Managed hashstring = new SHA512Managed();
            byte[] hash = hashstring.ComputeHash(bytes);
            // Lowercase hex with the dashes removed, always 128 characters for the 64-byte hash.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
        }
    }
}
