/*
 * Packs a string dictionary into a URL-safe text token and reads it back. Both keys are made once,
 * in the static constructor, by PBKDF2 over the fixed passphrase and salt, so every process with
 * these constants makes and reads the same tokens. Encrypt serializes the pairs to JSON, encrypts
 * them under a fresh random IV, appends an HMAC-SHA256 over IV and ciphertext, and
 * base64url-encodes the result. Decrypt undoes these steps in reverse order and checks the MAC
 * before it decrypts anything.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Landmark.Infrastructure.CrossCutting.Utility.Crypto
{
    /// <summary>
    /// Turns a set of name/value pairs into one opaque, tamper-proof token that can travel in a
    /// URL (the "request" query value), and back. The pairs are written as JSON, encrypted with
    /// AES-256-CBC and signed with HMAC-SHA256; the token is URL-safe base64 (no '+', '/' or '=').
    /// </summary>
    public static class Crypto
    {
        private const string Passphrase = "Landmark.Infrastructure.CrossCutting.Utility.Crypto";
        private static readonly byte[] Salt = Encoding.ASCII.GetBytes("SiteRequestToken");

        private static readonly byte[] EncryptionKey;
        private static readonly byte[] SigningKey;

        /// <summary>
        /// Rfc2898DeriveBytes yields one continuous PBKDF2 byte stream, so the first and second
        /// GetBytes(32) return different 32-byte blocks. Swapping the two calls, or changing the
        /// passphrase, salt or iteration count, changes the keys and makes every token already
        /// issued unreadable.
        /// </summary>
        static Crypto()
        {
            using (var derive = new Rfc2898DeriveBytes(Passphrase, Salt, 10000))
            {
                EncryptionKey = derive.GetBytes(32);
                SigningKey = derive.GetBytes(32);
            }
        }

        /// <summary>
        /// Encrypts the pairs into a URL-safe token.
        /// </summary>
        public static string Encrypt(Dictionary<string, string> values)
        {
            // A null dictionary is serialized as an empty JSON object, so Encrypt does not fail on
            // null, and Decrypt of that token returns an empty dictionary.
            byte[] plain = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(values ?? new Dictionary<string, string>()));

            byte[] iv;
            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.Key = EncryptionKey;
                // A fresh random IV on each call means the same pairs give a different token each
                // time; the IV is stored at the front of the token so Decrypt can read it back.
                aes.GenerateIV();
                iv = aes.IV;
                using (var encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }
            }

            // The token layout is IV (16 bytes), then ciphertext, then MAC (32 bytes). For an
            // empty dictionary, "{}" is 2 bytes and pads to one 16-byte block, giving 64 bytes: 88
            // base64 characters, or 86 once the two '=' are trimmed.
            byte[] body = iv.Concat(cipher).ToArray();
            byte[] mac;
            using (var hmac = new HMACSHA256(SigningKey))
            {
                mac = hmac.ComputeHash(body);
            }

            return ToUrlBase64(body.Concat(mac).ToArray());
        }

        /// <summary>
        /// Reads back the pairs of a token made by Encrypt. A token that was changed, cut or not
        /// made by Encrypt throws a CryptographicException.
        /// </summary>
        public static Dictionary<string, string> Decrypt(string token)
        {
            byte[] data;
            try
            {
                // A null token is read as empty, which gives no bytes and then fails the length
                // check below.
                data = FromUrlBase64(token ?? string.Empty);
            }
            catch (FormatException ex)
            {
                throw new CryptographicException("The token is not valid.", ex);
            }

            const int ivLength = 16;
            const int macLength = 32;
            // A token made by Encrypt holds at least the IV, one AES block (PKCS7 padding always
            // adds at least one block) and the MAC, so anything under 64 bytes is rejected before
            // slicing.
            if (data.Length < ivLength + 16 + macLength)
            {
                throw new CryptographicException("The token is not valid.");
            }

            byte[] body = data.Take(data.Length - macLength).ToArray();
            byte[] mac = data.Skip(data.Length - macLength).ToArray();
            byte[] expected;
            using (var hmac = new HMACSHA256(SigningKey))
            {
                expected = hmac.ComputeHash(body);
            }

            // The loop ORs together the XOR of every byte pair, so it always runs over all 32
            // bytes and ends non-zero only if some byte differs; the time it takes does not depend
            // on where the first difference is.
            int diff = 0;
            for (int i = 0; i < macLength; i++)
            {
                diff |= mac[i] ^ expected[i];
            }
            if (diff != 0)
            {
                throw new CryptographicException("The token is not valid.");
            }

            byte[] plain;
            // Decryption runs only after the MAC has matched, so a changed ciphertext never
            // reaches AES; bad padding would make TransformFinalBlock throw a
            // CryptographicException.
            using (var aes = Aes.Create())
            {
                aes.Key = EncryptionKey;
                aes.IV = body.Take(ivLength).ToArray();
                using (var decryptor = aes.CreateDecryptor())
                {
                    plain = decryptor.TransformFinalBlock(body, ivLength, body.Length - ivLength);
                }
            }

            // The JSON literal null deserializes to null, and an empty dictionary is returned in
            // its place.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(plain))
                ?? new Dictionary<string, string>();
        }

        private static string ToUrlBase64(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromUrlBase64(string text)
        {
            string base64 = text.Trim().Replace('-', '+').Replace('_', '/');
            // Puts back the '=' padding that ToUrlBase64 trimmed: 86 characters (86 % 4 = 2) get
            // "==". A remainder of 1 cannot come from ToUrlBase64, so it is left as is;
            // FromBase64String then throws a FormatException, which Decrypt turns into a
            // CryptographicException.
            switch (base64.Length % 4)
            {
                case 2:
                    base64 += "==";
                    break;
                case 3:
                    base64 += "=";
                    break;
            }
            return Convert.FromBase64String(base64);
        }
    }
}
