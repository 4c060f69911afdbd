/*
 * Formats raw bytes as hex text and pads strings with spaces to a width counted in
 * Encoding.Default bytes.
 */
using System;

namespace Control.DORREVIK
{
    /// <summary>
    /// 字节与定长字符串的处理
    /// </summary>
    public class ClsBitDataControl
    {
        /// <summary>
        /// 字节内容显示为 " 0x.." 文字
        /// </summary>
        public static string GetAsciiString(byte[] b2, int length)
        {
            // Hex digits are not zero-padded: bytes 0x05 and 0x3C give " 0x5 0x3c". length must
            // not exceed b2.Length.
            string s = string.Empty;
            for (int i = 0; i < length; i++)
            {
                s += " 0x" + Convert.ToString(b2[i], 16);
            }
            return s;
        }

        /// <summary>
        /// Fill or Cat the String，右边补空格
        /// </summary>
        public static string FillString(string inputstr, int len)
        {
            return FillString(inputstr, len, false);
        }

        /// <summary>
        /// 左边补空格
        /// </summary>
        public static string FillStringLeft(string inputstr, int len)
        {
            return FillString(inputstr, len, true);
        }

        private static string FillString(string inputstr, int len, bool isLeft)
        {
            // Every ".0000" is shortened to ".00" first, so "12.0000" is measured as "12.00".
            inputstr = inputstr.Replace(".0000", ".00");

            System.Text.Encoding Asciiencoding = System.Text.Encoding.Default;
            byte[] Asciibytes = Asciiencoding.GetBytes(inputstr);

            int nLen = Asciibytes.Length;
            // A character taking two bytes in the default code page uses two of len. A string
            // already at or over len comes back neither padded nor cut; "AB" with len 5 gives "AB
            // " or "   AB".
            if (nLen >= len)
                return Asciiencoding.GetString(Asciibytes, 0, nLen);

            string stringRtn = Asciiencoding.GetString(Asciibytes, 0, nLen);
            string temp = new string(' ', len - nLen);
            return isLeft ? temp + stringRtn : stringRtn + temp;
        }
    }
}
