/*
 * Client for a remote invoice, registration and update service, and the self-update flow built on
 * it. Each request URL is accessurl plus a relative template filled by string.Format, and requests
 * go through ClsRunService, whose "" or false results are the failure signal here. checkNewProgram
 * and checkProgram both download Version.txt into the startup folder, read its key=value entries
 * with GetIniValue, and compare versions with IsOlderVersion. checkProgram then downloads the new
 * files into a tmp folder, starts updatetool.exe and ends the current process. Status text goes
 * through a static label that each check assigns first, so ShowInfo needs one of them to have run.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Entity.STK;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using System.Reflection;
using Microsoft.Win32;
namespace Control.DORREVIK
{
    public class ClsWEIXINRunURL
    {
        /// <summary>
        /// These templates are relative paths appended to accessurl; their placeholders are filled
        /// by string.Format in the methods below.
        /// </summary>
        public static string getInvoiceTitle4 = "/weixin/invoice_title3?scan_text={0}";

        public static string wechat_accessurl = "http://203.0.113.10/invoice";

        /// <summary>
        /// 程序配置文件 appSettings 中的 wechat_accessurl 优先于上面的地址
        /// </summary>
        private static string accessurl
        {
            // The built-in address is used only when the key is missing; ?? replaces null only, so
            // an empty configured value is used as it is.
            get { return System.Configuration.ConfigurationManager.AppSettings["wechat_accessurl"] ?? wechat_accessurl; }
        }

        public static string registerurl = "/user/register?type={0}&datainfo={1}";

        public static string getCheckCodeurl = "/user/get_checkcode?type={0}&datainfo={1}";

         
        public static string downloadurl = "/weixin/download?filename={0}&softtype={1}";
        public static string downloadurlzw = "/weixin/downloadzw?filename={0}&softtype={1}";
        public static string show_url = "www.vendor-site.example";

        public ClsWEIXINRunURL()
        {

        }

        /// <summary>
        /// 获取发票
        /// </summary>
        /// <param name="info"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public ClsInvoice GetInvoiceTitle4(ref string info, ref int result)
        {
            // Only info is escaped here; the other templates insert their values unescaped.
            string getUrl = string.Format(accessurl + getInvoiceTitle4, Uri.EscapeDataString(info));

            try
            {

                string ret = ClsRunService.GetWebRequest(getUrl);


                // Cleans the reply: NULs are removed, escaped quotes are swapped for a '''
                // placeholder, bare quotes are dropped and the placeholder is turned back into a
                // quote. For example, a JSON-string reply "{\"title\":\"X\"}" becomes
                // {"title":"X"}. Any literal ''' in the reply also ends up as a quote.
                ret = ret.Replace("\0", "");
                ret = ret.Replace("\\\"", "'''");
                ret = ret.Replace("\"", "");
                ret = ret.Replace("'''", "\"");


                // A reply starting with "error" puts up to 40 characters after that prefix into
                // info, so "error:bad" gives ":bad". result is 0 on success, -1 for a service
                // error and -2 for an exception, in which case info holds the exception text.
                if (ret.IndexOf("error") == 0)
                {
                    info = ret.Substring(5, Math.Min(ret.Length - 5, 40));
                    result = -1;
                    return null;
                }

                // Json.NET fills the public fields of ClsInvoice by matching their names.
                object json = JsonConvert.DeserializeObject(ret, Type.GetType("Entity.STK.ClsInvoice"));
                ClsInvoice Inv = (ClsInvoice)json;
                result = 0;
                return Inv;

            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                info = ex.ToString();
                result = -2;
                return null;
            }
            finally
            {
            }
        }



        public static bool get_checkcode(int softtype,ref   string res)
        {

            // res is both input and output: it is sent unescaped as datainfo and then replaced by
            // the reply. Any non-empty reply counts as success, whatever it says.
            string getUrl = string.Format(accessurl + getCheckCodeurl, softtype,res);

            string ret = string.Empty;


            ret = ClsRunService.PostWebRequest(getUrl, string.Empty);

            res = ret;


            if (ret.Length == 0) return false; else return true;

        }
        public static bool register(ClsRegister objRegister,ref   string res)
        {

            // Only softtype is taken from objRegister, and res supplies datainfo; the other
            // registration fields are not sent.
            string postUrl = string.Format(accessurl + registerurl, objRegister.softtype, res);

            string postData = string.Empty;
            string ret = string.Empty;


            ret = ClsRunService.PostWebRequest(postUrl, string.Empty);

            res = ret;


            if (ret.Length == 0) return false; else return true;


          
        }

        public static bool GetWebFile(string filename, int softtype, string localpath, string localfilename)
        {

            // The filename is inserted into the query unescaped.
            string getUrl = string.Format(accessurl + downloadurl, filename, softtype.ToString());

            return ClsRunService.GetWebFile(getUrl,localpath,localfilename);




        }

        public static bool GetWebFilezw(string filename, int softtype, string localpath, string localfilename)
        {

            string encodedName = ClsRunService.String2UnicodeAll(filename);

            byte[] bytes = Encoding.UTF8.GetBytes(encodedName);

            encodedName = Convert.ToBase64String(bytes);

            string getUrl = string.Format(accessurl + downloadurlzw, encodedName, softtype.ToString());

            return ClsRunService.GetWebFile(getUrl, localpath, localfilename);




        }

       


        public static string GetIniValue(string key,string def,string filename)
        {
            // The file is read in the system default encoding, not UTF-8.
            Encoding myEncoding = Encoding.Default;

            StreamReader sr = null;
            try
            {
                sr = new StreamReader(filename, myEncoding);
            }
            catch(Exception)
            {
                // A file that is missing or cannot be opened yields def.
                return def;
            }
            string str = string.Empty;
            string[] strs = new string[1];
            str = sr.ReadLine();
            string ret = def;
            try
            {
                while (str != null)
                {
                    // Lines are split on every '=' and only the second piece is the value, so
                    // "a=b=c" gives "b". Nothing is trimmed, so "appexe = 1.0" does not match the
                    // key "appexe". Lines without '=' are skipped, and the first matching line
                    // wins.
                    strs = str.Split(new char[] { '=' });
                    if (strs.Length < 2)
                    {
                        
                    }
                    else
                    {
                        if(strs[0].ToUpper().Equals(key.ToUpper() ))
                        {
                            ret = strs[1];
                            break;
                        }

                    }
                    str = sr.ReadLine();
                }
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                return ret;
            }
            finally
            {
                // The reader is always closed. A read error is logged and returns whatever ret
                // holds, which is def if no line matched yet.
                sr.Close();
            }
            return ret;
        }


        public static string getAssemblyVersion(string exepath)
        {
            if(!File.Exists(exepath))
            {
                return "0.0.0.0";
            }
            AssemblyName first = AssemblyName.GetAssemblyName(exepath);
            return first.Version.ToString();
        }
        /// <summary>
        /// 版本号逐段按数字比较（1.0.0.10 比 1.0.0.9 新），不是版本号时按字符串比较
        /// </summary>
        private static bool IsOlderVersion(string ver, string newver)
        {
            Version v1, v2;
            if (Version.TryParse(ver, out v1) && Version.TryParse(newver, out v2))
                return v1 < v2;
            // The fallback is a culture-sensitive string comparison, not a numeric one.
            return ver.CompareTo(newver) < 0;
        }
        private static bool IsUnderFolder(string folder, string filePath)
        {
            // Same containment check as in ClsRunService; here it keeps the rename in checkProgram
            // inside the tmp folder.
            string baseDir = Path.GetFullPath(folder.Length > 0 ? folder : ".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// One label is shared by all calls and reassigned at the start of each check; ShowInfo
        /// throws NullReferenceException if no check has set it yet.
        /// </summary>
        private static ToolStripLabel toolStripStatusLabel1 = null;
        private static void ShowInfo(string info)
        {
            toolStripStatusLabel1.Text = info;
        }
        public static bool checkNewProgram(ToolStripLabel ToolStripLabel1,int softtype)
        {
            return checkNewProgram(ToolStripLabel1, softtype, "");
        }

        public static bool checkNewProgram(ToolStripLabel ToolStripLabel1, int softtype,string currentVer)
        {
            // Sleep followed by DoEvents lets pending messages run so the label repaints while
            // this method blocks the calling thread.
            toolStripStatusLabel1 = ToolStripLabel1;
            ShowInfo("检查网络上程序文件");
            Thread.Sleep(100);
            Application.DoEvents();

            string path = Application.StartupPath + "\\";

            string vfile = "Version.txt";
            // Version.txt is saved in the startup folder, overwriting the copy from the previous
            // check.
            bool ret = GetWebFile(vfile, softtype,  path, vfile);
            if (!ret)
            {
                ShowInfo("从网络下载文件出错,请检查.");
                return false;
            }

            string strname = GetIniValue("appfilenames", "", path + "\\" + vfile);
            if (strname.Length == 0)
            {
                ShowInfo("检查程序失败,没有取到正确的文件列表.");
                return false;
            }

            string[] lstappfn =strname.Split(',');
            // A missing appexe entry counts as version 1.0.0.0.
            string appversion = GetIniValue("appexe", "1.0.0.0", path + "\\" + vfile);
            string showname = GetIniValue("appshowname", "", path + "\\" + vfile);

            string firstversion = currentVer;
            if (firstversion.Length == 0)
            {

                // The local version comes from appshowname if it is set, otherwise from the first
                // listed file. For example, with "main.exe,lib.dll" and no appshowname, main.exe
                // is read.
                string showappshowname = lstappfn[0];
         
                if (showname.Length > 0)
                {
                    showappshowname = showname;
                }
                firstversion = getAssemblyVersion(path + showappshowname);
            }

            // Returns true only when the remote version is strictly newer; nothing besides
            // Version.txt is downloaded.
            bool hasnewversion =  IsOlderVersion(firstversion, appversion);

            ShowInfo("检查完成.");

            return hasnewversion;
        }




        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="ToolStripLabel1"></param>
        /// <param name="softtype"></param>
        /// <returns></returns>
        public static bool checkProgram(ToolStripLabel ToolStripLabel1, int softtype)
        {
            return checkProgram(ToolStripLabel1, softtype, "");
        }


        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="ToolStripLabel1"></param>
        /// <param name="softtype"></param>
        /// <param name="currentVer"></param>
        /// <returns></returns>
        public static bool checkProgram(ToolStripLabel ToolStripLabel1, int softtype, string currentVer)
        {
            toolStripStatusLabel1 = ToolStripLabel1;
            ShowInfo("检查网络上程序文件");
            Thread.Sleep(100);
            Application.DoEvents();

            string path = Application.StartupPath + "\\";
            // Files in tmp are deleted (subfolders are left alone), or the folder is created, so
            // tmp holds only this run's downloads.
            string DownVersion = path + "tmp\\";

            if (Directory.Exists(DownVersion))
            {
                string[] files = Directory.GetFiles(DownVersion, "*.*");
                foreach (string fname in files)
                {
                    File.Delete(fname);
                }
            }
            else
                Directory.CreateDirectory(DownVersion);


            string vfile = "Version.txt";

            bool ret = GetWebFile(vfile, softtype, path, vfile);
            if (!ret)
            {
                ShowInfo("从网络下载文件出错,请检查.");
                return false;
            }
            string dbfilename = GetIniValue("dbfilename", "", path + "\\" + vfile);
            string appfilenames = GetIniValue("appfilenames", "", path + "\\" + vfile);
            if (appfilenames.Length == 0)
            {
                ShowInfo("更新程序失败,没有取到正确的文件列表.");
                return false;
            }

            string[] lstappfilen = appfilenames.Split(',');
            string updateexefn = "updatetool.exe";
            // The updater's version key is its file name without ".exe".
            string updatever = GetIniValue(updateexefn.Replace(".exe", ""), "1.0.0.0", path + "\\" + vfile);

            string appversion = GetIniValue("appexe", "1.0.0.0", path + "\\" + vfile);
            string dbver = GetIniValue("savedb", "1.0.0.0", path + "\\" + vfile);
            string showname = GetIniValue("appshowname", "", path + "\\" + vfile);
            if (updatever != null)
            {


                string updatesrcfile = path + "\\" + updateexefn;
                string updateverinfo = getAssemblyVersion(updatesrcfile);
                if (IsOlderVersion(updateverinfo, updatever))//需要更新更新器
                {
                    GetWebFile(updateexefn, softtype, path, updateexefn);
                }


                string showappshowname = lstappfilen[0];
                if (showname.Length > 0)
                {
                    showappshowname = showname;
                }
                string firstversion = currentVer;
                if (firstversion.Length == 0)
                {
                    firstversion = getAssemblyVersion(path + showappshowname);
                }
                bool needdownload = IsOlderVersion(firstversion, appversion);

                #region
                if (needdownload)
                {
                    ShowInfo("网络程序版本有更新.");
                    Thread.Sleep(100);
                    Application.DoEvents();



                    ShowInfo("正在下载程序...");
                    Thread.Sleep(100);
                    Application.DoEvents();

                    #region 更新数据界面

                    #region 更新程序界面

                    if (needdownload)
                    {
                        foreach (string url in lstappfilen)
                        {
                            // Each listed file goes into tmp under its own name, and the first
                            // failure aborts, leaving earlier downloads in place.
                            if (!GetWebFile(url, softtype, DownVersion, url))
                            {
                                ShowInfo("从网络下载文件出错,请检查.");
                                return false;
                            }
                        }

                        // When appshowname is set, the first listed file is renamed in tmp to that
                        // name, replacing any file already there; both paths must resolve inside
                        // tmp.
                        if (showname.Length > 0)//转换文件
                        {
                            string orgfileName = DownVersion + lstappfilen[0];
                            string newFileName = DownVersion + showappshowname;
                            if (IsUnderFolder(DownVersion, orgfileName) && IsUnderFolder(DownVersion, newFileName))
                            {
                                if (File.Exists(newFileName))
                                {
                                    File.Delete(newFileName);
                                }

                                if (File.Exists(orgfileName))
                                {

                                    FileInfo orgfile = new FileInfo(orgfileName);
                                    orgfile.MoveTo(newFileName);

                                }
                            }
                        }




                    }

                    #endregion

                    // The database file is fetched only when the local application version is
                    // older than savedb, so the database version is keyed to the application
                    // version.
                    if (IsOlderVersion(firstversion, dbver))
                    {
                        if (!GetWebFile(dbfilename, softtype, DownVersion, dbfilename))
                        {
                            ShowInfo("从网络下载文件出错,请检查.");
                            return false;
                        }



                    }
                    #endregion

                    ShowInfo("下载完成,程序即将重启");
                    Thread.Sleep(100);
                    Application.DoEvents();

                    // Counts down from 6 to 1, one second each.
                    for (int i = 6; i > 0; i--)
                    {
                        Thread.Sleep(1000);
                        ShowInfo(i.ToString());
                        Application.DoEvents();
                    }


                    
  
                    ShowInfo(" 程序重启...");
                    Thread.Sleep(100);
                    Application.DoEvents();

                   
                    #region 启动更新进程

                    ProcessStartInfo startInfo = new ProcessStartInfo();


                    // The updater is started from the startup folder with arguments softtype and
                    // the display name, for example "1 main.exe". If it cannot start, the error is
                    // logged and false is returned without exiting.
                    startInfo.FileName = updateexefn;
                    startInfo.Arguments = softtype.ToString() +" "+showappshowname;
                    startInfo.WorkingDirectory = path;
                    try
                    {
                        Process.Start(startInfo);
                    }
                    catch (Win32Exception ex)
                    {
                        Boundary.EAI.ClsFormInfo.LogError(ex);
                        
                        ShowInfo("更新程序失败.");
                        return false;
                    }

                    #endregion

                    #region 重启

                    // The process ends here, so the update path never reaches the return below.
                    Environment.Exit(0);
                    System.Diagnostics.Process.GetCurrentProcess().Kill();

                    #endregion
                }
                #endregion
                else
                {
                    // With no update needed, the method returns true and keeps running.
                    ShowInfo("网络程序没有更新.");
                }
            }


            return true;
        }

    }



}
