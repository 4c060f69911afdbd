/*
 * Checks whether a registration key file matches this machine. The file name is the lowercased
 * first character of PreStr plus "key.bm" in the config folder. checkRegister reads its first
 * line, Base64-decodes it as UTF-8 text and splits it on commas. It accepts the file only when
 * field 0 equals the MAC string from ClsRegisterControl and field 3 equals the 16-character MD5 of
 * fields 0 to 2 plus a fixed suffix. Every failure returns false, and exceptions are logged
 * through ClsFormInfo.
 */
using System;
using System.Text;
using System.IO;
using Boundary.EAI;
using System.Windows.Forms;
using Control.DORREVIK;
using System.Data;
namespace Boundary.DORREVIK
{
    public class ClsRegister
    {

        public static string registerinfo;
        public static string KeyValue = "<KEY_VALUE>";
        public static string registerEasyPreString = "";

        public static Boolean checkRegister(string PreStr)
        {
            string str000=string.Empty;
             // An empty PreStr leaves str000 empty, so the file looked for is just "key.bm".
             if (PreStr.Length>0)
                str000=PreStr.Substring(0,1).ToLower();
             string strPath=DBAccess.EAI.ClsGlobal.xmlConfigPath+"\\" +str000+ "key.bm";
            if (!File.Exists(strPath))
            {
                return false;
            }
            StreamReader reader = null;
            try
            {
                reader = new StreamReader(strPath, Encoding.ASCII);
            }
            catch (Exception serverEx)
            {
                ClsFormInfo.LogError(serverEx);
                return false;
            }

            string mactr = Control.DORREVIK.ClsRegisterControl.getMacAddrStr();
            try
            {

                string register = reader.ReadLine();
                // Lines shorter than 32 characters are rejected before decoding is tried.
                if (register.Length < 32)
                {
                    return false;
                }
                byte[] shuzu = Convert.FromBase64String(register);
                string strRegister = System.Text.Encoding.UTF8.GetString(shuzu);
                // If decoding gives back the same text, the line is treated as not encoded, and an
                // error is shown.
                if (strRegister.Equals(register))
                {
                    ClsFormInfo.ShowError(null, "数据不符！");
                    return false;
                }
                string[] arr = strRegister.Split(new char[] { ',' });
                if (arr.Length < 4)
                {
                    return false;
                }
                string str = arr[0] + arr[1] + arr[2] + "belmemex";
                string md5value = DBAccess.EAI.ClsEncryptionFile.StringToMD5Hash16(str);

                // Fields after index 3 are ignored, so extra commas in the payload do not matter.
                if (mactr.Equals(arr[0]) && md5value.Equals(arr[3])) return true;
                return false;
            }
            catch (Exception ex)
            {
                ClsFormInfo.LogError(ex);
                return false;
            }
            finally
            {
                reader.Close();
            }
        }




    }
}
