/*
 * Hybrid encryption: RSA key pairs are made as XML strings, and data is encrypted with
 * Encryption.Encrypt under a new random GUID key. That key is then RSA-encrypted with the public
 * key. Decrypt reverses this with the full key pair. Both methods give null results on any
 * exception instead of throwing.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using VelriRen.PSA.Common;

namespace VelriRen.Common
{
    public static class AsymmetricEncryption
    {
        public static void GeneratePrivateKeys(out string publicKey, out string publicAndPrivateKey)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                publicKey = rsa.ToXmlString(false);
                publicAndPrivateKey = rsa.ToXmlString(true);
            }
        }

        public static void Encrypt(string dataToEncrypt, string publicKey, out string encryptedData, out byte[] encryptedKey)
        {
            var textConverter = new UnicodeEncoding();
            // A GUID string is 36 characters, so in UTF-16 the RSA input is 72 bytes, well under
            // the OAEP size limit of a 2048-bit key.
            var key = Guid.NewGuid().ToString();

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    encryptedData = Encryption.Encrypt(dataToEncrypt, key);
                    rsa.FromXmlString(publicKey);
                    // true selects OAEP padding, so the RSA Decrypt call must also pass true.
                    encryptedKey = rsa.Encrypt(textConverter.GetBytes(key), true);
                }
            }
            catch (Exception)
            {
                encryptedKey = null;
                encryptedData = null;
            }
        }

        public static string Decrypt(byte[] encryptedKey, string encryptedData, string publicAndPrivateKey)
        {
            var textConverter = new UnicodeEncoding();
            string decryptedData;

            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(publicAndPrivateKey);
                    var privateKeyData = rsa.Decrypt(encryptedKey, true);
                    decryptedData = Encryption.Decrypt(encryptedData, textConverter.GetString(privateKeyData));
                }
            }
            catch (Exception)
            {
                decryptedData = null;
            }

            return decryptedData;
        }
    }
}
