/*
 * Encrypts and decrypts text with AES under a key derived from a pass string, and hashes text to
 * an MD5 hex digest. Key turns any pass into a 32-byte SHA-256 hash, so Encrypt and Decrypt use
 * AES-256 whatever the pass length. Encrypt puts a fresh IV in front of the ciphertext and
 * Base64-encodes both. Decrypt splits that IV back off, so it takes only Encrypt's output made
 * with the same pass.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SqlMyTunesMC
{
    /// <summary>
    /// The program's text encryption: AES with a key made from the pass and a fresh IV each time,
    /// in Base64. Passes hold the program's own keys, encrypted with Pass: [0] for the settings
    /// file's passwords, [1] for licences.
    /// </summary>
    internal static class Encryption
    {
        public static readonly string Pass = "1pnj+8YEprpeHOyFZJzYiQ5yjOx1ln9+";
        public static readonly string[] Passes =
        {
            "ZDWStw2ofcI3wIpgGwXK7a3R7iL4rxW4Lh080BkPgwmkRjGFPxssKRPKMe8APLQlZRzA2JdJjCRFKHIfl7Le6A==",
            "kLjz4G8fQe1niwvaanKY2iGXrC2Me2AVkEBzxx34sQDApd9pfoMLlHshIhYgMTVJkJ0AmbcF6Kt8/O2NMaDcsA=="
        };

        public static string Encrypt(string text, string pass)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(pass);
                // A new random IV per call makes the same text and pass encrypt differently each
                // time; it is kept in the output so Decrypt can reuse it.
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // With the default CBC mode and PKCS7 padding, 5 UTF-8 bytes become one
                    // 16-byte block, so the result is 16 + 16 = 32 bytes, or 44 Base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        public static string Decrypt(string text, string pass)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(pass);
                // BlockSize is 128 bits, so the first 16 bytes are the IV; data shorter than that
                // makes Array.Copy throw.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        public static string TextToMD5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        private static byte[] Key(string pass)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(pass));
            }
        }
    }
}
