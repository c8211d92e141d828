using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace BraleTo.SharePoint.CysaVik.Common
{
    public class Cryptography
    {
        //This function is used to encrypt the given text.
        public static string Encrypt(string clearText)
        {
            try
            {
                //Assigning the CryptoGraphy pwd
                string strPassword = Constants.CryptoGraphyPwd;
                
                //Get an array of bytes that represents the text the user typed in
                byte[] StrtoEncryptbtye = System.Text.Encoding.Unicode.GetBytes(clearText);

                //GetBytes returns key size and IV, 32 & 16 bytes respectively
                PasswordDeriveBytes pdbPassword =
                    new PasswordDeriveBytes(strPassword, new byte[] { 0x00, 0x00, 0x00, 0x00, 
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

                
                
                //Encrypt the clear text and return the base64 format String.
                string strReturnValue = Convert.ToBase64String(Encrypt(StrtoEncryptbtye, pdbPassword.GetBytes(32),
                    pdbPassword.GetBytes(16)));
                return strReturnValue;                 
            }
            catch
            {
                throw;
            }
            
        }

        //Initialise the key and IV and call encrypt the string.
        private static byte[] Encrypt(byte[] clearData, byte[] Key, byte[] IV)
        {
            //Create a memory stream object that will be used to encrypt the text.
            MemoryStream ms = new MemoryStream();

            Rijndael alg = Rijndael.Create(); //Create an instance of Rijndael Algorithm
            alg.Key = Key; //Setting secret key
            alg.IV = IV;   //Setting Initialization vector

            //Write data to the data stream using the memory stream specified using the encryptor generated from the Rijndael algo
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearData, 0, clearData.Length);
            cs.Close();//Close stream

            //Get the data from the stream and return
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        //This function decrypts the encrypted text.
        public static string Decrypt(string cipherText)
        {
            try
            {
                //Assigning the CryptoGraphy pwd
                string strPassword = Constants.CryptoGraphyPwd;
                
                //Get an array of bytes that represents the encrypted text
                byte[] StrtoDecryptbtye = System.Convert.FromBase64String(cipherText);
                
                //GetBytes returns key size and IV, 32 & 16 bytes respectively
                PasswordDeriveBytes pdbPassword =
                    new PasswordDeriveBytes(strPassword, new byte[] { 0x00, 0x00, 0x00, 0x00, 
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
                
                //Decrypt the cipher text and return the clear text.
                string strReturnValue = System.Text.Encoding.Unicode.GetString(Decrypt(StrtoDecryptbtye,
                    pdbPassword.GetBytes(32), pdbPassword.GetBytes(16)));
                return strReturnValue;
            }
            catch
            {
                throw;
            }            
        }

        //Initialise the key and IV and call decrypt the string.
        private static byte[] Decrypt(byte[] cipherData, byte[] Key, byte[] IV)
        {
            
            //Create a memory stream object that will be used to decrypt the text.
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create(); //Create an instance of Rijndael Algorithm
            alg.Key = Key; //Setting secret key.
            alg.IV = IV;   //Setting Initialization vector.

            // Write data to the data stream using the memory stream specified using the decryptor generated from the Rijndael algo
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();//Close stream

            //Get the data from the stream and return
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }
    }
}
