using System.IO;
using System.Security.Cryptography;

namespace Cryptography
{
    /// <summary>
    /// Password-based encryption of key values. The result is the random salt followed by the
    /// AES (CBC, PKCS7) cipher text; key and IV are derived from the password and that salt.
    /// </summary>
    public class Crypto
    {
        private const int SALT_SIZE = 16;
        private const int ITERATIONS = 1000;

        public static byte[] Encrypt(string password, byte[] data)
        {
            byte[] salt = new byte[SALT_SIZE];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(password, salt, ITERATIONS))
            using (Aes aes = Aes.Create())
            {
                aes.Key = keyBytes.GetBytes(32);
                aes.IV = keyBytes.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
