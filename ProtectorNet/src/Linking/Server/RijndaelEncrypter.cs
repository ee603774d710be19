using System;
using System.Security.Cryptography;
using System.Text;

namespace ProtectorNet.Linking.Server
{
    /// <summary>
    /// Rijndael (AES-256, CBC) with key and IV derived from a password and a salt text
    /// (PBKDF2; the salt text is padded to at least 8 characters with leading zeros). The cipher
    /// text is base64.
    /// </summary>
    public static class RijndaelEncrypter
    {
        public static string Encrypt(byte[] plain, string password, string salt)
        {
            using (var rijndael = Create(password, salt))
            using (var encryptor = rijndael.CreateEncryptor())
            {
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// The text is its own password and salt, so the same text always gives the same cipher
        /// text; codes encrypted this way are compared, never decrypted.
        /// </summary>
        public static string Encrypt(string text)
        {
            return Encrypt(Encoding.ASCII.GetBytes(text), text, text);
        }

        public static string Decrypt(string cipher, string password, string salt)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipher);
            using (var rijndael = Create(password, salt))
            using (var decryptor = rijndael.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        private static RijndaelManaged Create(string password, string salt)
        {
            using (var derived = new Rfc2898DeriveBytes(password, Encoding.ASCII.GetBytes(salt.PadLeft(8, '0'))))
            {
                return new RijndaelManaged { KeySize = 256, BlockSize = 128, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = derived.GetBytes(32), IV = derived.GetBytes(16) };
            }
        }
    }
}
