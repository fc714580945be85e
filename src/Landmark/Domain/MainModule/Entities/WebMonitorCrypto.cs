using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Landmark.Domain.MainModule.Entities
{
    /// <summary>
    /// Seals short texts (an e-mail address in an account validation link) so that they can be read
    /// back only by this site and cannot be forged: AES-256-CBC with a random IV, then HMAC-SHA256
    /// over IV and cipher text. Both keys are derived (PBKDF2) from the appSettings value
    /// "WebMonitorCryptoKey"; without one a random key is made for the life of the process, so
    /// links made before a restart no longer open.
    /// </summary>
    public static class WebMonitorCrypto
    {
        private static readonly byte[] KeySalt = Encoding.UTF8.GetBytes("WebMonitorCrypto.Keys");
        private static readonly Lazy<byte[]> Keys = new Lazy<byte[]>(LoadKeys);

        /// <summary>
        /// The sealed text as base 64.
        /// </summary>
        public static string EncryptPlainString(string plainText)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
            using (Aes aes = Aes.Create())
            {
                aes.Key = EncryptionKey();
                aes.GenerateIV();
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
                byte[] body = aes.IV.Concat(cipher).ToArray();
                return Convert.ToBase64String(body.Concat(Mac(body)).ToArray());
            }
        }

        /// <summary>
        /// The text sealed by EncryptPlainString; an empty string when the value is not one this
        /// site sealed (bad format, altered, or sealed with another key).
        /// </summary>
        public static string DecryptPlainString(string sealedText)
        {
            try
            {
                byte[] all = Convert.FromBase64String(sealedText ?? string.Empty);
                if (all.Length < 16 + 16 + 32)
                    return string.Empty;
                byte[] body = all.Take(all.Length - 32).ToArray();
                byte[] mac = all.Skip(all.Length - 32).ToArray();
                if (!SameBytes(mac, Mac(body)))
                    return string.Empty;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = EncryptionKey();
                    aes.IV = body.Take(16).ToArray();
                    byte[] cipher = body.Skip(16).ToArray();
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                    }
                }
            }
            catch (FormatException)
            {
                return string.Empty;
            }
            catch (CryptographicException)
            {
                return string.Empty;
            }
        }

        private static byte[] EncryptionKey()
        {
            return Keys.Value.Take(32).ToArray();
        }

        private static byte[] Mac(byte[] data)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Keys.Value.Skip(32).Take(32).ToArray()))
            {
                return hmac.ComputeHash(data);
            }
        }

        private static bool SameBytes(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;
            int diff = 0;
            for (int i = 0; i < a.Length; i++)
                diff |= a[i] ^ b[i];
            return diff == 0;
        }

        private static byte[] LoadKeys()
        {
            string secret = ConfigurationManager.AppSettings["WebMonitorCryptoKey"];
            if (string.IsNullOrWhiteSpace(secret))
            {
                byte[] random = new byte[64];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(random);
                }
                return random;
            }
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(secret, KeySalt, 10000))
            {
                return pbkdf2.GetBytes(64);
            }
        }
    }
}
