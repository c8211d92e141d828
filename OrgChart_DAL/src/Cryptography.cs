namespace OrgChart_DAL
{
    using System;
    using System.IO;
    using System.Security.Cryptography;

    /// <summary>The product's encryption of stored values, as the feature (002, Cryptograpgy) has it.</summary>
    public static class Cryptography
    {
        private const string Password = "PASSWORD_PLACEHOLDER";

        public static string Encrypt(string clearText)
        {
            byte[] clear = System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[13]);
            return Convert.ToBase64String(Transform(clear, pdb.GetBytes(32), pdb.GetBytes(16), true));
        }

        public static string Decrypt(string cipherText)
        {
            byte[] cipher = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[13]);
            return System.Text.Encoding.Unicode.GetString(Transform(cipher, pdb.GetBytes(32), pdb.GetBytes(16), false));
        }

        private static byte[] Transform(byte[] data, byte[] key, byte[] iv, bool encrypt)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = key;
            alg.IV = iv;
            CryptoStream cs = new CryptoStream(ms, encrypt ? alg.CreateEncryptor() : alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.Close();
            return ms.ToArray();
        }
    }
}
