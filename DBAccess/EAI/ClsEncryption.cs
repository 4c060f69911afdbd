/*
 * Computes MD5 digests of strings as uppercase hexadecimal text, hashing either the
 * Encoding.Default bytes or the UTF-8 bytes. The 16-character form is cut from the
 * default-encoding digest.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace DBAccess.EAI
{
    /// <summary>
    /// MD5 摘要
    /// </summary>
    public class ClsEncryption
    {
        public static string StringToMD5Hash(string value)
        {
            // The digest depends on Encoding.Default, so text outside ASCII can give a different
            // result from StringToUTF8MD5Hash for the same string.
            return ToMD5Hash(Encoding.Default.GetBytes(value));
        }

        /// <summary>
        /// 16位MD5：32位摘要的第9到24位
        /// </summary>
        public static string StringToMD5Hash16(string value)
        {
            return StringToMD5Hash(value).Substring(8, 16);
        }

        public static string StringToUTF8MD5Hash(string value)
        {
            return ToMD5Hash(Encoding.UTF8.GetBytes(value));
        }

        private static string ToMD5Hash(byte[] bytes)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                // X2 writes two uppercase hex digits per byte, so the 16-byte digest becomes
                // exactly 32 characters, which the Substring(8, 16) call relies on.
                foreach (byte b in md5.ComputeHash(bytes))
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// 加密内容不在此解密：空串原样返回，其余拒绝
        /// </summary>
        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            throw new NotSupportedException("内容已加密，无法读取");
        }
    }

    /// <summary>
    /// 加密文件（如 db.DLF）：同样的摘要，不解密文件内容
    /// </summary>
    public class ClsEncryptionFile : ClsEncryption
    {
        /// <summary>
        /// Declared with new, so it hides the static method rather than overriding it. It forwards
        /// to that method: null or empty gives string.Empty, and any other text throws
        /// NotSupportedException.
        /// </summary>
        public new string Decrypt(string value)
        {
            return ClsEncryption.Decrypt(value);
        }
    }
}
