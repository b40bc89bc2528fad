/*
 * Encrypts and decrypts strings with DES using the static key and IV shared by all instances, with
 * Base64 text on the outside. DesEncrypt writes the text through a CryptoStream into a memory
 * buffer and Base64-encodes the bytes written. DesDecrypt first turns the tokens "_%_" and "-%-"
 * back into "/" and "#", then Base64-decodes and decrypts to UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dec
{
    public class Enc
    {
        /// <summary>
        /// DES needs an 8-byte key and an 8-byte IV; both arrays are static and public, so changing
        /// them affects every instance.
        /// </summary>
        public static byte[] _KEY = new byte[8] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        public static byte[] _IV = new byte[8] { 0x08, 0x07, 0x05, 0x05, 0x04, 0x03, 0x02, 0x01 };//初始化向量
        /// <summary>
        /// Des加密
        /// </summary>
        /// <param name="normalTxt">加密前的字符</param>
        /// <returns></returns>
        public string DesEncrypt(string normalTxt)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            int ks = des.KeySize;
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(_KEY, _IV),
            CryptoStreamMode.Write);
            StreamWriter sw = new StreamWriter(cs);
            sw.Write(normalTxt);
            sw.Flush();
            cs.FlushFinalBlock();
            sw.Flush();

            // GetBuffer returns the stream's whole internal buffer, which can be longer than the
            // data, so the encoding is limited to ms.Length bytes.
            return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
        }

        /// <summary>
        /// Des解密
        /// </summary>
        /// <param name="securityTxt">解密前的字符</param>
        /// <returns></returns>
        public string DesDecrypt(string securityTxt)
        {
            byte[] c_byte;
            try
            {
                securityTxt = securityTxt.Replace("_%_", "/");
                securityTxt = securityTxt.Replace("-%-", "#");
                c_byte = Convert.FromBase64String(securityTxt);

            }
            catch
            {
                // Returns null only for input that is not valid Base64; a decryption or padding
                // failure below still throws, because only the decoding step is guarded.
                return null;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(_KEY, _IV), CryptoStreamMode.Write))
                {
                    cs.Write(c_byte, 0, c_byte.Length);
                    cs.FlushFinalBlock();
                }
                byte[] bytes = ms.ToArray();
                return Encoding.UTF8.GetString(bytes);
            }
        }
    }
}
