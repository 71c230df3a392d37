/*
 * Tests the cryptography helpers: AES string round trips and their key and IV length checks, RSA
 * hybrid encryption with generated key pairs, the keyed Encrypt and Decrypt of the PSA Encryption
 * class, its Rijndael strings and licence counts, and member API keys. Encryption is reached
 * through the extern alias common and a using alias.
 */
extern alias common;

using System;
using System.Threading.Tasks;
using VelriRen.Common;
using VelriRen.Common.Utilities;
using Xunit;
using Encryption = common::VelriRen.PSA.Common.Encryption;

namespace VelriRen.Tests.Common
{
    public class CryptographyTests
    {
        /// <summary>
        /// The AES helpers demand exactly 32 characters of key and 16 of IV, as the next tests
        /// check.
        /// </summary>
        private const string Key = "0123456789abcdef0123456789abcdef";
        private const string Iv = "fedcba9876543210";

        [Fact]
        public async Task AesRoundTrip()
        {
            var encrypted = await AesEncryption.AesEncryptStringAsync("member password", Key, Iv);

            Assert.NotEqual("member password", encrypted);
            Assert.Equal("member password", await AesEncryption.AesDecryptStringAsync(encrypted, Key, Iv));
        }

        [Fact]
        public async Task AesNeedsA32CharacterKeyAndA16CharacterIv()
        {
            // A 31-character key, a null IV, an empty key and a 17-character IV each fail.
            // ThrowsAsync<Exception> matches only the exact type, so these must be plain
            // Exceptions. Encrypt and decrypt both check.
            Assert.Equal("Key must be 32 characters.", (await Assert.ThrowsAsync<Exception>(() => AesEncryption.AesEncryptStringAsync("x", Key.Substring(1), Iv))).Message);
            Assert.Equal("IV must be 16 characters.", (await Assert.ThrowsAsync<Exception>(() => AesEncryption.AesEncryptStringAsync("x", Key, null))).Message);
            Assert.Equal("Key must be 32 characters.", (await Assert.ThrowsAsync<Exception>(() => AesEncryption.AesDecryptStringAsync("x", "", Iv))).Message);
            Assert.Equal("IV must be 16 characters.", (await Assert.ThrowsAsync<Exception>(() => AesEncryption.AesDecryptStringAsync("x", Key, Iv + "0"))).Message);
        }

        [Fact]
        public void RsaHybridRoundTripAndAWrongKey()
        {
            string publicKey, privateKey, otherPublicKey, otherPrivateKey, encryptedData;
            byte[] encryptedKey;
            // Each call makes a fresh pair of XML key strings; the public one loads into
            // RSACryptoServiceProvider as a 2048-bit key.
            AsymmetricEncryption.GeneratePrivateKeys(out publicKey, out privateKey);
            AsymmetricEncryption.GeneratePrivateKeys(out otherPublicKey, out otherPrivateKey);
            var rsa = new System.Security.Cryptography.RSACryptoServiceProvider();
            rsa.FromXmlString(publicKey);
            Assert.Equal(2048, rsa.KeySize);

            // The text is encrypted into data plus an encrypted key, and Decrypt needs both
            // together with the matching private key.
            AsymmetricEncryption.Encrypt("licence 42", publicKey, out encryptedData, out encryptedKey);

            Assert.NotEqual("licence 42", encryptedData);
            Assert.Equal("licence 42", AsymmetricEncryption.Decrypt(encryptedKey, encryptedData, privateKey));
            // The other pair's private key gives null rather than an exception.
            Assert.Null(AsymmetricEncryption.Decrypt(encryptedKey, encryptedData, otherPrivateKey));
            // A public key that does not parse gives null for both outputs instead of throwing.
            AsymmetricEncryption.Encrypt("licence 42", "not a key", out encryptedData, out encryptedKey);
            Assert.Null(encryptedData);
            Assert.Null(encryptedKey);
        }

        [Fact]
        public void KeyedObfuscationRoundTrips()
        {
            // Encrypt without a key is repeatable, as the later comparison with an empty key
            // shows, so equal input gives equal output.
            var withDefaultKey = Encryption.Encrypt("Password1!");
            Assert.NotEqual("Password1!", withDefaultKey);
            Assert.Equal("Password1!", Encryption.Decrypt(withDefaultKey));

            var withKey = Encryption.Encrypt("acme-42", "k3y");
            // The same text under another key encrypts differently.
            Assert.NotEqual(withDefaultKey, Encryption.Encrypt("Password1!", "k3y"));
            Assert.Equal("acme-42", Encryption.Decrypt(withKey, "k3y"));
            // an empty key means the default key
            Assert.Equal(withDefaultKey, Encryption.Encrypt("Password1!", ""));
            Assert.Equal("Password1!", Encryption.Decrypt(withDefaultKey, ""));
            // An empty input encrypts to an empty string.
            Assert.Equal("", Encryption.Encrypt(""));
        }

        [Theory]
        [InlineData("8charkey")]
        [InlineData("twelve chars")]
        [InlineData("sixteen char key")]
        public async Task RijndaelRoundTrip(string key)
        {
            // Encryption is async but decryption is not; keys of 8, 12 and 16 characters all
            // round-trip.
            var encrypted = await Encryption.RijndaelEncryptStringAsync("secret", key);

            // The encrypted form is only decimal digits in groups of three.
            Assert.Matches("^([0-9]{3})+$", encrypted);
            Assert.Equal("secret", Encryption.RijndaelDecryptString(encrypted, key));
        }

        [Fact]
        public void FoLicenseCountRoundTrip()
        {
            // A count of 25 encrypted under a company key comes back under the same key; under
            // another key it throws an ApplicationException of exactly that type.
            var licence = Encryption.EncryptFOLicense(25, "company key");

            Assert.Equal(25, Encryption.DecryptFOLicense(licence, "company key"));
            Assert.Throws<ApplicationException>(() => Encryption.DecryptFOLicense(licence, "another key"));
        }

        [Fact]
        public void MemberApiKeys()
        {
            // The same seed gives the same key, so GenerateKey depends only on the Random and the
            // length, and yields letters and digits only; the default length is 16.
            var key = MemberApiKeyUtil.GenerateKey(new Random(7), 24);

            Assert.Matches("^[A-Za-z0-9]{24}$", key);
            Assert.Equal(key, MemberApiKeyUtil.GenerateKey(new Random(7), 24));
            Assert.Equal(16, MemberApiKeyUtil.GenerateKey(new Random()).Length);
            // The hash of fixed inputs is 64 upper-case hex digits, which is 256 bits.
            Assert.Equal("0A6FD76CFCAA355F17597C0B852DA5B772B782CD1594E3197E5EEFC55CB89BC3", MemberApiKeyUtil.Compute256ManagedHash("privatekey", "salt"));
        }
    }
}
