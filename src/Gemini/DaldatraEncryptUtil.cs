/*
 * Encrypts and decrypts bytes with Rijndael in CBC mode with PKCS7 padding, taking the key as raw
 * bytes or as a UTF-8 string. Encrypt draws a fresh random IV on each call and puts it in front of
 * the ciphertext. Decrypt reads that 16-byte prefix back as the IV, so the two byte[] overloads
 * must be given the same key.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Gemini
{
	public static class DaldatraEncryptUtil
	{
        public static byte[] Encrypt(string key, byte[] data)
        {
            return Encrypt(Encoding.UTF8.GetBytes(key), data);
        }

        public static byte[] Encrypt(string key, string data)
        {
            return Encrypt(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data));
        }

        /// <summary>
        /// The output is 16 bytes plus the padded data length. For example, 5 bytes of data pad to
        /// one 16-byte block, giving a 32-byte result, while exactly 16 bytes gain a full padding
        /// block, giving 48.
        /// </summary>
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            RijndaelManaged crypto = new RijndaelManaged();
            crypto.Mode = CipherMode.CBC;
            crypto.Padding = PaddingMode.PKCS7;
            crypto.KeySize = 128;
            crypto.GenerateIV();
            // Because Key is set after KeySize, the key's own byte length decides the key size,
            // and a length Rijndael does not accept makes this assignment throw.
            crypto.Key = key;

            using (ICryptoTransform encryptor = crypto.CreateEncryptor())
            {
                byte[] iv = crypto.IV;
                byte[] encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);
                byte[] result = new byte[iv.Length + encryptedData.Length];
                Array.Copy(iv, 0, result, 0, iv.Length);
                Array.Copy(encryptedData, 0, result, iv.Length, encryptedData.Length);
                return result;
            }
        }

        public static byte[] Decrypt(string key, byte[] data)
        {
            return Decrypt(Encoding.UTF8.GetBytes(key), data);
        }

		public static byte[] Decrypt(byte[] key, byte[] data)
		{
            // Null or empty input is returned unchanged instead of throwing.
            if (data == null || data.Length == 0)
            {
                return data;
            }

            // The IV prefix is the 16-byte block Encrypt wrote, whatever the key length. Data
            // shorter than 16 bytes makes the copy throw.
            byte[] iv = new byte[16];
            Array.Copy(data, iv, iv.Length);

            byte[] encryptedData = new byte[data.Length - iv.Length];
            Array.Copy(data, iv.Length, encryptedData, 0, data.Length - iv.Length);

            RijndaelManaged crypto = new RijndaelManaged();
            crypto.Mode = CipherMode.CBC;
            crypto.Padding = PaddingMode.PKCS7;
            crypto.KeySize = 128;
            crypto.GenerateIV();
            crypto.Key = key;
            // Replaces the IV generated two lines above with the one read from the prefix.
            crypto.IV = iv;

            using (ICryptoTransform encryptor = crypto.CreateDecryptor())
            {
                return encryptor.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            }
		}
	}
}
