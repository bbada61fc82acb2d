using Serilog;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Infinity.Server.DataUpgrade
{
    /// <summary>
    /// Decrypts an encrypted 2.x database file: base64 of a 16-byte IV followed by the AES-CBC (PKCS7) cipher text,
    /// keyed with the SHA-256 of the pass phrase.
    /// </summary>
    class Cryptography
    {
        private readonly byte[] key;

        public Cryptography(string passPhrase)
        {
            key = SHA256.HashData(Encoding.UTF8.GetBytes(passPhrase));
        }

        public string? Decrypt(string cipherText)
        {
            try
            {
                var bytes = Convert.FromBase64String(cipherText.Trim());
                using var aes = Aes.Create();
                aes.Key = key;
                aes.IV = bytes[..16];
                return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), aes.IV));
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                Log.Error("Failed to decrypt the database file: " + ex.Message);
                return null;
            }
        }
    }
}
