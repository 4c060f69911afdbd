/*
 * Derives a machine code from WMI hardware identifiers and checks a registration key against it.
 * getMacAddrStr joins the disk signature and CPU ID, falls back to the network adapter MAC only
 * when that text is empty, and hashes the result. Each hardware reader logs a WMI failure and
 * returns a fixed fallback string instead of throwing. checkRegister takes a key that is passed in
 * or read from a key file, Base64-decodes it into comma-separated fields, and accepts it only when
 * the first field equals the current machine code and the last field matches a hash of the other
 * fields plus a product tag chosen by softtype.
 */
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.IO.Ports;
using System.Text; 

using System;
using System.Security.Cryptography;
using Entity.STK;

namespace Control.DORREVIK
{
    public class ClsRegisterControl
    {
        public static string KeyValue = "REGISTER_KEY_PLACEHOLDER";
        public static string registerEasyPreString = "";

        public static string registerinfo;

        /// <summary>
        /// 根据CPU和硬盘加密
        /// </summary>
        /// <returns></returns>
        public static string getMacAddrStr()
        {

            // Both readers return a fixed fallback on failure, so dstr is empty only when neither
            // hit its fallback and both returned empty strings; only then is the MAC used.
            string CPUID = GetCPUSerialNumber();
            string HardDiskID = GetDiskSerialNumber();
            // The disk ID comes first and the CPU ID second, and keys are compared against the
            // resulting hash, so changing this order changes the machine code and makes every
            // existing key fail.
            string dstr = HardDiskID + CPUID;
            if (dstr.Length == 0)
            {
                dstr = GetMoAddress();
            }
            return DBAccess.EAI.ClsEncryptionFile.StringToMD5Hash16(dstr);
        }
        /// <summary>
        /// 获取CPU序列号
        /// </summary>
        /// <returns></returns>
        public static string GetCPUSerialNumber()
        {

            try
            {
                string strCPUID = string.Empty;
                ManagementClass mc = new ManagementClass("Win32_Processor");
                ManagementObjectCollection mcn = mc.GetInstances();
                foreach (ManagementObject mo in mcn)
                {
                    // Only the first processor's ProcessorId is used; the loop breaks after one
                    // instance.
                    strCPUID = mo["ProcessorId"].ToString();
                    break;
                }
                mc.Dispose(); mcn.Dispose();
                return strCPUID;
            }
            catch (Exception e)
            {
                Boundary.EAI.ClsFormInfo.LogInfo("CPU");
                Boundary.EAI.ClsFormInfo.LogError(e);
                return "10000125001";
            }
        }
        /// <summary>
        ///  获取硬盘序列值
        /// </summary>
        /// <returns></returns>
        public static string GetDiskSerialNumber()
        {

            try
            {
                //WMI取硬盘唯一标识
                ManagementObjectSearcher mos = new ManagementObjectSearcher();
                // Only the first disk WMI returns is read. Any failure, such as no disk being
                // present or a null Signature value, drops to the Win32_PhysicalMedia query in the
                // catch.
                mos.Query = new SelectQuery("Win32_DiskDrive", "", new String[] { "PNPDeviceID", "Signature" });
                ManagementObjectCollection moc = mos.Get();
                ManagementObjectCollection.ManagementObjectEnumerator enumerator = moc.GetEnumerator();
                enumerator.MoveNext();
                ManagementObject manageObject = (ManagementObject)enumerator.Current;
                string strSignature = manageObject.Properties["signature"].Value.ToString().Trim();
                return strSignature;
            }
            catch
            {
                try
                {
                    ManagementClass managClass = new ManagementClass("Win32_PhysicalMedia");
                    ManagementObjectCollection managCollec = managClass.GetInstances();
                    ManagementObjectCollection.ManagementObjectEnumerator enumerator = managCollec.GetEnumerator();
                    enumerator.MoveNext();
                    ManagementObject manageObject = (ManagementObject)enumerator.Current;
                    // The serial of the first physical media entry is returned untrimmed, unlike
                    // the signature above.
                    string strDiskID = manageObject.Properties["SerialNumber"].Value.ToString();
                    return strDiskID;
                }
                catch (Exception e)
                {
                    Boundary.EAI.ClsFormInfo.LogInfo("DiskID");
                    Boundary.EAI.ClsFormInfo.LogError(e);
                    return "ABCDEFGHIJ";
                }
            }
        }
        /// <summary>
        /// 取MAC值
        /// </summary>
        /// <returns></returns>
        public static string GetMoAddress()
        {
            // The result starts with a space, so a found MAC is returned with a leading space, and
            // if no adapter is IP-enabled the result is that single space.
            string s = " ";//获取网卡硬件地址
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    ManagementObjectCollection moc = mc.GetInstances();
                    foreach (ManagementObject mo in moc)
                    {
                        // Only the first IP-enabled adapter's MAC is appended; later adapters are
                        // ignored.
                        if ((bool)mo["IPEnabled"] == true)
                        {
                            s += mo["MacAddress"].ToString();
                            break;
                        }
                    }
                }
                return s;
            }
            catch (Exception e)
            {
                Boundary.EAI.ClsFormInfo.LogInfo("MacAddress");
                Boundary.EAI.ClsFormInfo.LogError(e);
                return "147258369";
            }
        }
        /// <summary>
        ///  检查注册信息
        /// </summary>
       
        public static bool checkRegister(int softtype,string PreStr, string strKeyData)
        {
            // An empty strKeyData means the key is read from a file in the configuration folder
            // instead.
            string str = strKeyData;
            if (str.Length == 0)
            {
                string preStr = string.Empty;
                // The file name's prefix is the lowercased first character of PreStr. For example,
                // "Invoice" gives "ikey.bm" and an empty PreStr gives "key.bm".
                if (PreStr.Length > 0)preStr = PreStr.Substring(0, 1).ToLower();
                string filename = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\" + preStr + "key.bm";
                if (!File.Exists(filename))
                {
                    return false;
                }
                FileInfo finfo = new FileInfo(filename);
                StreamReader strmreader= null;
                try
                {
                    strmreader= new StreamReader(filename, Encoding.ASCII);
                    // Only the first line of the file is taken as the key; a read error is logged
                    // and rejects the key.
                    str= strmreader.ReadLine();
                    }
                catch (Exception ex) {
                    Boundary.EAI.ClsFormInfo.LogError(ex);
                    return false;
                }
                finally
                {
                    if (strmreader != null) strmreader.Close();
                }
            }
            try
            {
                // Keys shorter than 32 characters are rejected before decoding. Text that is not
                // valid Base64 makes FromBase64String throw, and the catch below turns that into
                // false.
                if (str.Length<32)
                {
                    return false;
                }
                Byte[] encodedBytes = Convert.FromBase64String(str);
                string decodedStr = Encoding.UTF8.GetString(encodedBytes);
                // A decoded text identical to its input shows an error dialog before the key is
                // rejected.
                if (decodedStr.Equals(str))
                {
                    Boundary.EAI.ClsFormInfo.ShowError(null,"数据不符!");
                    return false;
                }

                string[] strs = decodedStr.Split(',');

                // At least six comma-separated fields are required.
                if (strs.Length < 6)
                {
                    return false;
                }
                string curmacstr = getMacAddrStr();
                string DT = "";
                // softtype selects the tag mixed into the hash, so a key made for one product type
                // fails for another; any value other than 0, 1 or 2 gets the last tag.
                switch (softtype)
                {
                    case 0:
                        DT = "INVOICE";
                        break;
                    case 1:
                        DT = "JIONFREE";
                        break;
                    case 2:
                        DT = "JION";
                        break;
                    default:
                        DT = "BRT";
                        break;
                }
                string tmpstr = string.Empty;
                string md5str = string.Empty;

                // Six-field layout: fields 0 to 4 plus the tag are hashed and compared with field
                // 5, and field 0 must equal the machine code. For example, "M,a,b,c,d,H" passes
                // when M equals getMacAddrStr() and H equals the hash of "Mabcd" plus the tag.
                if (strs.Length == 6)
                {
                    tmpstr = strs[0] + strs[1] + strs[2] + strs[3] + strs[4] + DT;
                    md5str = DBAccess.EAI.ClsEncryptionFile.StringToUTF8MD5Hash(tmpstr);
                    if (curmacstr.Equals(strs[0]) && md5str.Equals(strs[5])) return true; else return false;
                }
                else
                {
                    // Any other count uses the ten-field layout, with field 9 as the hash. Seven
                    // to nine fields make the indexing throw, which the catch turns into false,
                    // and fields after index 9 are ignored.
                    tmpstr = strs[0] + strs[1] + strs[2] + strs[3] + strs[4] + strs[5] + strs[6] + strs[7] + strs[8] + DT;
                    md5str = DBAccess.EAI.ClsEncryptionFile.StringToUTF8MD5Hash(tmpstr);
                    if (curmacstr.Equals(strs[0]) && md5str.Equals(strs[9])) return true; else return false;
                }

               
            }
            catch (Exception e)
            {
                Boundary.EAI.ClsFormInfo.LogError(e);
                return false;
            }
        }
    }
}
