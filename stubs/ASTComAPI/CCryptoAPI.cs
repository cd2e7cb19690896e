// Stand-in for the outside ASTComAPI library: CCryptoAPI, encryption of stored passwords.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ASTComAPI
{
    /// <summary>
    /// Encrypts short texts (stored passwords) with a key text: AES-256-CBC with a key derived
    /// from the key text (PBKDF2), a random IV in front of the cipher, all as Base64.
    /// </summary>
    public static class CCryptoAPI
    {
        #region private parameters
        private const int KeyIterations = 10000;
        private const int KeyBytes = 32;
        private const int IvBytes = 16;

        /// <summary>
        /// Fixed salt: the same key text must give the same key in every process.
        /// </summary>
        private static readonly byte[] _salt =
        {
            0x42, 0x50, 0x6C, 0x61, 0x6E, 0x2E, 0x50, 0x77,
            0x64, 0x9E, 0x31, 0xC4, 0x7A, 0x05, 0xD8, 0x63,
        };
        #endregion

        #region public methods
        /// <summary>
        /// Base64 cipher text of <paramref name="plain"/>; "" for a null or empty text.
        /// </summary>
        public static string Encrypt_String_CS(string plain, string key)
        {
            if (string.IsNullOrEmpty(plain))
            {
                return "";
            }

            using (Aes aes = Create_Aes(key))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    using (var crypto = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plain);
                        crypto.Write(data, 0, data.Length);
                        crypto.FlushFinalBlock();
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// Plain text of a cipher made by Encrypt_String_CS with the same key. "" for null or
        /// empty input, and for text that is not such a cipher (or was made with another key).
        /// </summary>
        public static string Decrypt_String_CS(string cipher, string key)
        {
            if (string.IsNullOrEmpty(cipher))
            {
                return "";
            }

            try
            {
                byte[] data = Convert.FromBase64String(cipher);
                if (data.Length <= IvBytes || (data.Length - IvBytes) % 16 != 0)
                {
                    return "";
                }

                using (Aes aes = Create_Aes(key))
                {
                    byte[] iv = new byte[IvBytes];
                    Buffer.BlockCopy(data, 0, iv, 0, IvBytes);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, IvBytes, data.Length - IvBytes);
                        return Encoding.UTF8.GetString(plain);
                    }
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return "";
            }
        }
        #endregion

        #region private methods
        private static Aes Create_Aes(string key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (var derive = new Rfc2898DeriveBytes(key ?? "", _salt, KeyIterations))
            {
                aes.Key = derive.GetBytes(KeyBytes);
            }
            return aes;
        }
        #endregion
    }
}
