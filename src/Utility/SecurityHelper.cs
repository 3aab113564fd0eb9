/*
 * Computes MD5 digests of strings, files, streams and byte ranges and returns them as hexadecimal
 * text. The file overload opens the file and hands the stream to the stream overload. The file,
 * stream and byte overloads all format their digest through GetMD5String, while the string
 * overload formats its own digest.
 */
using System.IO;
using System.Text;
using System.Security.Cryptography;
namespace Framework.Utility
{
    /// <summary>
    /// 安全加密解密帮助类
    /// </summary>
    public class SecurityHelper
    {
        #region MD5
        /// <summary>
        /// 获取字符串的MD5密文
        /// </summary>
        public static string GetStringMD5(string text)
        {
            // The text is encoded with Encoding.Default, so the digest depends on the system's
            // default code page. The hex produced here is lowercase, unlike the uppercase output
            // of the GetMD5 overloads.
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            var result = md5.ComputeHash(Encoding.Default.GetBytes(text));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                sb.AppendFormat("{0:x2}", result[i]);
            }
            return sb.ToString();
        }


        /// <summary>
        /// 获取文件的MD5密文
        /// </summary>
        /// <param name="path">文件名</param>
        public static string GetMD5(string path)
        {
            // The file is opened read-only, other readers are still allowed, and the stream is
            // disposed once hashing finishes.
            using (System.IO.Stream r = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                return GetMD5(r);
        }
        /// <summary>
        /// 获取流的MD5密文
        /// </summary>
        /// <param name="s">流</param>
        public static string GetMD5(System.IO.Stream s)
        {
            // The hash covers the stream from its current position to the end.
            byte[] hash_byte;
            using (System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                hash_byte = hashmd5.ComputeHash(s);
            return GetMD5String(hash_byte);
        }
        /// <summary>
        /// 获取一个字节数组的MD5密文
        /// </summary>
        /// <param name="buffer">字节数组</param>
        public static string GetMD5(byte[] buffer)
        {
            byte[] hash_byte;
            using (System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                hash_byte = hashmd5.ComputeHash(buffer);
            return GetMD5String(hash_byte);
        }
        /// <summary>
        /// 获取一个字节数组的MD5密文
        /// </summary>
        /// <param name="buffer">字节数组</param>
        /// <param name="offset">偏移量</param>
        /// <param name="count">长度</param>
        public static string GetMD5(byte[] buffer, int offset, int count)
        {
            // offset and count pick the slice buffer[offset] through buffer[offset+count-1] to
            // hash.
            byte[] hash_byte;
            using (System.Security.Cryptography.MD5CryptoServiceProvider hashmd5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                hash_byte = hashmd5.ComputeHash(buffer, offset, count);
            return GetMD5String(hash_byte);
        }

        /// <summary>
        /// 生成MD5密文
        /// </summary>
        /// <param name="hash_byte">字节数组</param>
        private static string GetMD5String(byte[] hash_byte)
        {
            // BitConverter writes uppercase pairs joined by dashes, so bytes 0x0A,0xFF become
            // 0A-FF and then 0AFF. An MD5 digest always ends up as 32 characters.
            string result = System.BitConverter.ToString(hash_byte);
            result = result.Replace("-", "");
            return result;
        }
        #endregion
    }
}
