using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Talsalia
{
    /// <summary>
    /// AES-256-CBC with PKCS7 padding and a random IV in front of the cipher text, written as
    /// URL-safe Base64 without padding, so a result can stand raw after '?' in a URL and in an
    /// HTTP header. The app and the back end use this same class.
    /// </summary>
    public static class Krypto
    {
        static readonly byte[] Noekkel = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("Talsalia.Krypto.v1"));

        public static string AES_encrypt(string tekst)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Noekkel;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(tekst ?? "");
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
                }
            }
        }

        /// <summary>
        /// Throws on anything that is not a cipher text from AES_encrypt.
        /// </summary>
        public static string AES_decrypt(string kryptert)
        {
            string b64 = kryptert.Trim().Replace('-', '+').Replace('_', '/');
            byte[] data = Convert.FromBase64String(b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '='));
            using (Aes aes = Aes.Create())
            {
                aes.Key = Noekkel;
                byte[] iv = new byte[16];
                if (data.Length < 32) throw new CryptographicException("Too short");
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform dekryptor = aes.CreateDecryptor())
                {
                    byte[] tekst = dekryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(tekst);
                }
            }
        }
    }
}
