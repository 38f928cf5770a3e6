/*
 * Rijndael encryption in CBC mode with PKCS7 padding, where the key's byte length also sets the
 * block size. The string overloads UTF-8 encode the key and data and delegate to the byte-array
 * versions.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Aries.Http.Util.EncodingUtility
{
    public static class Crypto
    {
        public static byte[] Encrypt(string key, byte[] data)
        {
            return Encrypt(Encoding.UTF8.GetBytes(key), data);
        }

        public static byte[] Encrypt(string key, string data)
        {
            return Encrypt(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(data));
        }

        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            RijndaelManaged rijndael = new RijndaelManaged();
            // Block and key size both come from the key length, so the key must be 16, 24 or 32
            // bytes, and other lengths make these setters throw. A 16-byte key gives 128-bit
            // blocks.
            rijndael.BlockSize = key.Length * 8;
            rijndael.KeySize = key.Length * 8;
            rijndael.Mode = CipherMode.CBC; //値は変更しない
            rijndael.Padding = PaddingMode.PKCS7; //値は変更しない

            //暗号偽装を防ぐため毎回違ったIVを追加することによって攻撃を防ぐ
            rijndael.GenerateIV();
            rijndael.Key = key;
            byte[] iv = rijndael.IV;
            // The fresh IV is prepended to the plaintext and encrypted along with it, and the
            // output is only the ciphertext. Example: a 16-byte key and 20 bytes of data give 36
            // bytes, which PKCS7 pads to 48 bytes of output.
            byte[] cryptData = iv.Concat(data).ToArray();

            byte[] encrypt;
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                encrypt = encryptor.TransformFinalBlock(cryptData, 0, cryptData.Length);
            }

            return encrypt;
        }

        public static byte[] Decrypt(string key, byte[] data)
        {
            return Decrypt(Encoding.UTF8.GetBytes(key), data);
        }

        public static byte[] Decrypt(byte[] key, byte[] data)
        {
            // Null or empty input is returned unchanged rather than decrypted.
            if (data == null || data.Length == 0)
            {
                return data;
            }

            #region 復号化の設定

            // The first key.Length bytes become the IV and the rest is treated as ciphertext.
            // Input shorter than the key makes Array.Copy throw. A remainder that is not a whole
            // number of blocks, or bad padding, makes TransformFinalBlock throw.
            byte[] iv = new byte[key.Length];
            Array.Copy(data, iv, iv.Length);
            byte[] postData = new byte[data.Length - iv.Length];
            Array.Copy(data, iv.Length, postData, 0, data.Length - iv.Length);

            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.BlockSize = key.Length * 8;
            rijndael.KeySize = key.Length * 8;
            rijndael.IV = iv;
            rijndael.Key = key;
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.PKCS7;
            #endregion

            byte[] decrypt;
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                decrypt = decryptor.TransformFinalBlock(postData, 0, postData.Length);
            }

            return decrypt;
        }
    }
}
