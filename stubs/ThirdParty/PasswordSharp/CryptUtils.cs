// Stand-in for PasswordSharp's CryptUtils (a password-hashing library that cannot be had).
// Crypt is the Unix crypt(3) SHA-256 scheme ("$5$", Ulrich Drepper's SHA-crypt), computed with
// System.Security.Cryptography; GovernmentWindowProvider uses it to sign and check its tokens.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PasswordSharp
{
    public static class CryptUtils
    {
        private const string Itoa64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const string Sha256Prefix = "$5$";
        private const string RoundsPrefix = "rounds=";
        private const int DefaultRounds = 5000;

        /// <summary>
        /// crypt(key, salt) for a salt of the form "$5$[rounds=N$]salt[$...]": returns
        /// "$5$[rounds=N$]salt$hash" exactly as glibc does (salt cut to 16 characters, rounds
        /// kept between 1000 and 999999999).
        /// </summary>
        public static string Crypt(string key, string salt)
        {
            if (salt == null || !salt.StartsWith(Sha256Prefix, StringComparison.Ordinal))
            {
                throw new ArgumentException("Only SHA-256 crypt salts (\"$5$...\") are supported.", "salt");
            }

            string rest = salt.Substring(Sha256Prefix.Length);
            int rounds = DefaultRounds;
            bool roundsGiven = false;
            if (rest.StartsWith(RoundsPrefix, StringComparison.Ordinal))
            {
                int end = rest.IndexOf('$');
                long parsed;
                if (end > 0 && long.TryParse(rest.Substring(RoundsPrefix.Length, end - RoundsPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out parsed))
                {
                    rounds = (int)Math.Max(1000, Math.Min(999999999, parsed));
                    roundsGiven = true;
                    rest = rest.Substring(end + 1);
                }
            }

            int dollar = rest.IndexOf('$');
            string saltText = dollar >= 0 ? rest.Substring(0, dollar) : rest;
            if (saltText.Length > 16)
            {
                saltText = saltText.Substring(0, 16);
            }

            byte[] p = Encoding.UTF8.GetBytes(key ?? string.Empty);
            byte[] s = Encoding.UTF8.GetBytes(saltText);

            using (SHA256 sha = SHA256.Create())
            {
                byte[] b = Hash(sha, p, s, p);

                var a = new MemoryStream();
                Add(a, p);
                Add(a, s);
                int count;
                for (count = p.Length; count > 32; count -= 32)
                {
                    Add(a, b);
                }
                a.Write(b, 0, count);
                for (count = p.Length; count > 0; count >>= 1)
                {
                    Add(a, (count & 1) != 0 ? b : p);
                }
                byte[] aResult = sha.ComputeHash(a.ToArray());

                var dp = new MemoryStream();
                for (int i = 0; i < p.Length; i++)
                {
                    Add(dp, p);
                }
                byte[] pBytes = Repeat(sha.ComputeHash(dp.ToArray()), p.Length);

                var ds = new MemoryStream();
                for (int i = 0; i < 16 + aResult[0]; i++)
                {
                    Add(ds, s);
                }
                byte[] sBytes = Repeat(sha.ComputeHash(ds.ToArray()), s.Length);

                byte[] c = aResult;
                for (int i = 0; i < rounds; i++)
                {
                    var round = new MemoryStream();
                    Add(round, (i & 1) != 0 ? pBytes : c);
                    if (i % 3 != 0)
                    {
                        Add(round, sBytes);
                    }
                    if (i % 7 != 0)
                    {
                        Add(round, pBytes);
                    }
                    Add(round, (i & 1) != 0 ? c : pBytes);
                    c = sha.ComputeHash(round.ToArray());
                }

                var result = new StringBuilder(Sha256Prefix);
                if (roundsGiven)
                {
                    result.Append(RoundsPrefix).Append(rounds.ToString(CultureInfo.InvariantCulture)).Append('$');
                }
                result.Append(saltText).Append('$');
                Encode(result, c[0], c[10], c[20], 4);
                Encode(result, c[21], c[1], c[11], 4);
                Encode(result, c[12], c[22], c[2], 4);
                Encode(result, c[3], c[13], c[23], 4);
                Encode(result, c[24], c[4], c[14], 4);
                Encode(result, c[15], c[25], c[5], 4);
                Encode(result, c[6], c[16], c[26], 4);
                Encode(result, c[27], c[7], c[17], 4);
                Encode(result, c[18], c[28], c[8], 4);
                Encode(result, c[9], c[19], c[29], 4);
                Encode(result, 0, c[31], c[30], 3);
                return result.ToString();
            }
        }

        private static byte[] Hash(HashAlgorithm sha, params byte[][] parts)
        {
            var all = new MemoryStream();
            foreach (byte[] part in parts)
            {
                Add(all, part);
            }
            return sha.ComputeHash(all.ToArray());
        }

        private static void Add(MemoryStream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
        }

        private static byte[] Repeat(byte[] source, int length)
        {
            var result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = source[i % source.Length];
            }
            return result;
        }

        private static void Encode(StringBuilder output, byte b2, byte b1, byte b0, int chars)
        {
            int w = (b2 << 16) | (b1 << 8) | b0;
            for (int i = 0; i < chars; i++)
            {
                output.Append(Itoa64[w & 0x3f]);
                w >>= 6;
            }
        }
    }
}
