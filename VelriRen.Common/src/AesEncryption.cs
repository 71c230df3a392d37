/*
 * Encrypts a string with AES and returns Base64 text, and decrypts such Base64 back to the string,
 * using a key and IV the caller supplies as text. Both methods check the lengths, turn the key and
 * IV into UTF-8 bytes, and pass the data through a CryptoStream over a MemoryStream. Decryption
 * needs the same key and IV that were used to encrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace VelriRen.Common
{
    public static class AesEncryption
    {
        public static async Task<string> AesEncryptStringAsync(string plainText, string key, string iv)
        {
            // Lengths are counted in characters, but the Key gets UTF-8 bytes. Only ASCII text
            // gives exactly 32 bytes (AES-256) and a 16-byte IV; other characters make the Key or
            // IV setter throw.
            if (string.IsNullOrEmpty(key) || key.Length != 32)
            {
                throw new Exception("Key must be 32 characters.");
            }
            if (string.IsNullOrEmpty(iv) || iv.Length != 16)
            {
                throw new Exception("IV must be 16 characters.");
            }
            byte[] encrypted;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(key);
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes(iv);

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (var msEncrypt = new MemoryStream())
                {
                    using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    using (var swEncrypt = new StreamWriter(csEncrypt))
                    {
                        await swEncrypt.WriteAsync(plainText);
                        await swEncrypt.FlushAsync();
                    }

                    // Read only after the CryptoStream has been disposed, because disposal writes
                    // the final padded block. With the default padding, a 20-byte input gives 32
                    // bytes, which is 44 Base64 characters.
                    encrypted = msEncrypt.ToArray();
                }
            }
            return Convert.ToBase64String(encrypted);
        }

        public async static Task<string> AesDecryptStringAsync(string cipherText, string key, string iv)
        {
            if (string.IsNullOrEmpty(key) || key.Length != 32)
            {
                throw new Exception("Key must be 32 characters.");
            }
            if (string.IsNullOrEmpty(iv) || iv.Length != 16)
            {
                throw new Exception("IV must be 16 characters.");
            }
            string plainText = "";
            // Throws FormatException on text that is not Base64. A wrong key or IV usually fails
            // on padding while the stream is read.
            var cipherTextBytes = Convert.FromBase64String(cipherText);
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = System.Text.Encoding.UTF8.GetBytes(key);
                aesAlg.IV = System.Text.Encoding.UTF8.GetBytes(iv);

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (var msDecrypt = new MemoryStream(cipherTextBytes))
                {
                    using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    using (var srDecrypt = new StreamReader(csDecrypt))
                    {
                        plainText = await srDecrypt.ReadToEndAsync();
                    }
                }
            }
            return plainText;
        }
    }
}
