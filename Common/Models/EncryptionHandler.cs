/*
 * AES helpers that encrypt and decrypt a whole byte array in one call, keyed directly by the UTF-8
 * bytes of a string. Both methods use CBC mode and an all-zero IV, so data from Encrypt
 * round-trips through Decrypt with the same key string.
 */
using log4net.Config;
using System.Security.Cryptography;
using System.Text;
using Common.Models;
using Common.Interfaces;
using Common.Services;

namespace Common.Models
{
    public static class EncryptionHandler
    {
        public static byte[] Decrypt(byte[] encryptedData, string key)
        {
            using (AesManaged myAes = new AesManaged())
            {
                // The key string's UTF-8 byte count must be 16, 24 or 32, or assigning Key throws
                // a CryptographicException. Multibyte characters add more than one byte each.
                myAes.Key = Encoding.UTF8.GetBytes(key);
                myAes.Mode = CipherMode.CBC;
                myAes.IV = new byte[16]; // set to 0s (null)

                ICryptoTransform decryptor = myAes.CreateDecryptor(myAes.Key, myAes.IV);

                // Decrypts and strips the default PKCS7 padding in one call. Input whose length is
                // not a multiple of 16, or whose padding is invalid, throws.
                return decryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
        }

        public static byte[] Encrypt(byte[] data, string key)
        {
            using (AesManaged myAes = new AesManaged())
            {
                myAes.Key = Encoding.UTF8.GetBytes(key);
                myAes.Mode = CipherMode.CBC;
                myAes.IV = new byte[16]; // set to 0s (null)

                ICryptoTransform encryptor = myAes.CreateEncryptor(myAes.Key, myAes.IV);

                // Output is PKCS7-padded to the next 16-byte multiple, so 20 input bytes give 32.
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }
}
