/*
 * Encrypts text with AES in CBC mode with PKCS7 padding and returns the ciphertext as Base64.
 * Every call uses the same class-level key and IV, and the class has no decrypt method.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuaroTia.WPF.Service
{
    public class AesEncryptor
    {
        /// <summary>
        /// The key is 32 bytes, so Aes runs as AES-256. The IV must be 16 bytes, one AES block.
        /// </summary>
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("12345678901234567890123456789012");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("1234567890123456");

        public static string Encrypt(string plainText)
        {
            using Aes aes = Aes.Create();
            aes.Key = Key;
            aes.IV = IV;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            using MemoryStream memoryStream = new MemoryStream();
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            using StreamWriter streamWriter = new StreamWriter(cryptoStream);
            streamWriter.Write(plainText);
            streamWriter.Flush();
            // This writes the final padded block into memoryStream, so ToArray must come after it.
            // Example: "abc" is 3 UTF-8 bytes and pads to 16 bytes, which is 24 Base64 characters.
            cryptoStream.FlushFinalBlock();
            return Convert.ToBase64String(memoryStream.ToArray());
        }
    }
}
