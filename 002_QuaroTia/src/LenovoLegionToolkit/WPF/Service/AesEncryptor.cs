/*
 * Encrypts a string with AES in CBC mode with PKCS7 padding and returns the ciphertext as Base64.
 * The key and IV are fixed static fields, so equal plaintexts always give equal output.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LenovoLegionToolkit.WPF.Service
{
    public class AesEncryptor
    {
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("12345678901234567890123456789012");
        private static readonly byte[] IV = Encoding.UTF8.GetBytes("1234567890123456");

        // 加密
        public static string Encrypt(string plainText)
        {
            using Aes aesAlg = Aes.Create();
            // Aes accepts only 16-, 24- or 32-byte keys and a 16-byte IV. A Key or IV of another
            // length throws when it is assigned.
            aesAlg.Key = Key;
            aesAlg.IV = IV;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
            using MemoryStream msEncrypt = new MemoryStream();
            using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
            {
                // Leaving this block disposes the writer and the crypto stream, which flushes the
                // final padded block into msEncrypt. ToArray must come after that, or the last
                // block is lost.
                swEncrypt.Write(plainText);
            }
            return Convert.ToBase64String(msEncrypt.ToArray());
        }
    }
}
