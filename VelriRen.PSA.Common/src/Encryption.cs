/*
 * Encrypts and decrypts strings by shifting each Windows-1252 byte by a byte from a fixed,
 * repeating key, modulo 255. Encrypt and Decrypt only pick the mode. DoEncryption builds the key
 * stream and then applies the shift or its inverse.
 */
#region

using System.Text;

#endregion

namespace VelriRen.PSA.Common
{
    public class Encryption
    {
        public Encryption()
        {
        }

        /// <summary>
        ///     Passes datum and the decrypt mode to DoEncryption and returns a string.
        /// </summary>
        /// <param name="datum"></param>
        /// <returns>Decrypted string</returns>
        public string Decrypt(string datum)
        {
            return DoEncryption(datum, "d");
        }

        /// <summary>
        ///     Passes datum and the encrypt mode to DoEncryption and returns a string.
        /// </summary>
        /// <param name="datum"></param>
        /// <returns>Encrypted string</returns>
        public string Encrypt(string datum)
        {
            return DoEncryption(datum, "e");
        }

        /// <summary>
        /// Mode "e" adds key bytes and any other mode subtracts them. Both modes use the same key
        /// stream, so a round trip lines up byte for byte.
        /// </summary>
        private string DoEncryption(string datum, string mode)
        {
            Encoding encoding = Encoding.GetEncoding(1252);
            byte[] datumBytes = encoding.GetBytes(datum);
            string encryptionCode = "RASCENCRYPT101";
            byte[] matchingBytes = encoding.GetBytes(encryptionCode);
            // The key bytes repeat out to the input length, so input byte i always pairs with key
            // byte i modulo the key length.
            byte[] matchingCodePage = new byte[datumBytes.Length];
            byte[] encryptedDecryptedBytes = new byte[datumBytes.Length];
            int x = 0;
            int i = 0;
            while (i < datumBytes.Length)
            {
                matchingCodePage[i] = matchingBytes[x];
                if (x + 1 < matchingBytes.Length)
                {
                    x += 1;
                }
                else
                {
                    x = 0;
                }
                i++;
            }
            if (mode == "e")
            {
                x = 0;
                i = 0;
                while (i < datumBytes.Length)
                {
                    // Zero bytes are skipped, and x advances only on written bytes. The output is
                    // therefore compacted, and any unused tail stays zero.
                    if (datumBytes[i] != 0)
                    {
                        // Example: data byte 200 with key byte 100 gives 300 % 255 = 45.
                        encryptedDecryptedBytes[x] = (byte) ((datumBytes[i] + matchingCodePage[i])%255);
                        x += 1;
                    }
                    i++;
                }
            }
            else
            {
                x = 0;
                i = 0;
                while (i < datumBytes.Length)
                {
                    if (datumBytes[i] != 0)
                    {
                        // This undoes the modulo step. For 45 with key byte 100, 45 < 100, so 45 +
                        // 255 - 100 = 200 is restored.
                        if (datumBytes[i] < matchingCodePage[i])
                        {
                            encryptedDecryptedBytes[x] = (byte) (datumBytes[i] + 255 - matchingCodePage[i]);
                        }
                        else
                        {
                            encryptedDecryptedBytes[x] = (byte) (datumBytes[i] - matchingCodePage[i]);
                        }
                        x += 1;
                    }
                    i++;
                }
            }
            // The whole buffer is decoded, including any trailing zero bytes left by skipped
            // input.
            return new string(encoding.GetChars(encryptedDecryptedBytes));
        }
    }
}
