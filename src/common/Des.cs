/*
 * Encrypts strings with DES into Base64 text and decrypts such text back, so a value from
 * DesEncrypt only round-trips through DesDecrypt when both use the same encryptKey. Both methods
 * build the key from encryptKey, run a CryptoStream over a MemoryStream in ECB mode, and turn any
 * exception inside their try block into an empty string.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace dormevik.common
{
    class Des
    {
        private static byte[] Keys = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// DES needs an 8-byte key, so this string must give exactly 8 bytes in UTF-8, otherwise
        /// CreateEncryptor or CreateDecryptor throws and both methods return "".
        /// </summary>
        private static string encryptKey = "ChangeMe";
        /// <summary>
        /// 对称加密
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesEncrypt(string strText)
        {
            string result = "";
            byte[] key = null;
            // The IV bytes come from the same string as the key; in ECB mode each block is
            // transformed on its own, so the IV does not change the output.
            byte[] rgbIV = System.Text.Encoding.Default.GetBytes(encryptKey);
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(encryptKey);
                DESCryptoServiceProvider dsp = new DESCryptoServiceProvider();
                dsp.Mode = CipherMode.ECB;
                // A null strText throws here inside the try, so the method returns "" rather than
                // throwing.
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, dsp.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);
                cs.Write(inputBytes, 0, inputBytes.Length);
                // FlushFinalBlock writes the last padded block; with the default PKCS7 padding,
                // "abc" (3 bytes) becomes 8 bytes, which is 12 Base64 characters.
                cs.FlushFinalBlock();
                result = Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception ex)
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string DesDecrypt(string strText)
        {
            string result = "";
            byte[] key = null;
            byte[] rgbIV = System.Text.Encoding.Default.GetBytes(encryptKey);
            // This line is outside the try, so a null strText throws NullReferenceException to the
            // caller instead of returning "".
            byte[] inputByteArray = new Byte[strText.Length];
            try
            {
                key = System.Text.Encoding.UTF8.GetBytes(encryptKey);
                DESCryptoServiceProvider dsp = new DESCryptoServiceProvider();
                dsp.Mode = CipherMode.ECB;
                // Text that is not valid Base64 throws FormatException here, and ciphertext with
                // bad padding throws on FlushFinalBlock; both end in "".
                inputByteArray = Convert.FromBase64String(strText);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, dsp.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                Encoding encoding = new UTF8Encoding();
                result = encoding.GetString(ms.ToArray());
            }
            catch (Exception ex)
            {
                result = "";
            }
            return result;
        }
    }
}
