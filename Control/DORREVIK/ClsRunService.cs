using System;
using System.Text;
using Entity.STK;
using Newtonsoft.Json;
using System.Net;
using System.IO;

namespace Control.DORREVIK
{
    public class ClsRunService
    {
        public static string PostWebRequest(string postUrl, string paramData)
        {
            string ret = string.Empty;
            try
            {
                // ContentLength is set from the UTF-8 byte count, not from paramData.Length,
                // because the two differ for non-ASCII text.
                byte[] byteArray = Encoding.GetEncoding("utf-8").GetBytes(paramData); //转化

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(postUrl));
                webReq.Method = "POST";
                // With empty paramData the POST is sent with no body and no content type; the
                // callers in ClsWEIXINRunURL post this way and put their data in the query string.
                if (paramData.Length > 0)
                {
                    webReq.ContentType = "application/json";
                    webReq.ContentLength = byteArray.Length;

                    Stream newStream = webReq.GetRequestStream();
                    newStream.Write(byteArray, 0, byteArray.Length);//写入参数
                    newStream.Close();
                }

                // GetResponse throws WebException for error status codes, so an error page never
                // reaches the caller and shows up as "".
                HttpWebResponse httpWebResponse = (HttpWebResponse)webReq.GetResponse();
                StreamReader httpStreamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("utf-8"));
                ret = httpStreamReader.ReadToEnd();
                httpStreamReader.Close();
                httpWebResponse.Close();

            }

            catch (System.Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                Boundary.EAI.ClsFormInfo.LogInfo(postUrl);
                return "";
            }
            return ret;


        }

        public static string GetWebRequest(string getUrl)
        {

            string ret = string.Empty;
            try
            {

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(getUrl));
                webReq.Method = "GET";

                using (HttpWebResponse httpWebResponse = (HttpWebResponse)webReq.GetResponse())
                {
                    StreamReader httpStreamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("utf-8"));
                    ret = httpStreamReader.ReadToEnd();
                    httpStreamReader.Close();
                    httpWebResponse.Close();
                }

            }

            catch (System.Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                Boundary.EAI.ClsFormInfo.LogInfo(getUrl);
                return "";
            }
            return ret;


        }

        public static bool GetWebFile(string downloadurl, string localpath, string localfname)
        {
            HttpWebResponse httpWebResponse = null;
            FileStream FStream = null;
            try
            {
                // A name that resolves outside localpath, such as "..\\x.exe", is logged and
                // rejected before any request is made.
                string uploadpath = localpath + "//" + localfname;
                if (!IsUnderFolder(localpath, uploadpath))
                {
                    Boundary.EAI.ClsFormInfo.LogInfo(localfname);
                    return false;
                }

                HttpWebRequest webReq = (HttpWebRequest)WebRequest.Create(new Uri(downloadurl));
                webReq.Method = "GET";
                httpWebResponse = (HttpWebResponse)webReq.GetResponse();
                Stream ReceiveStream = httpWebResponse.GetResponseStream();

                #region http

                // FileMode.Create truncates an existing file, but only after the response has
                // arrived, so a failed request leaves the previous file untouched.
                FStream = new FileStream(uploadpath, FileMode.Create);

                // The response is copied in 2048-byte chunks until Read returns 0.
                int iLength = 2048;
                int iRead;
                Byte[] buffer = new Byte[iLength];
                iRead = ReceiveStream.Read(buffer, 0, iLength);
                while (iRead > 0)
                {
                    FStream.Write(buffer, 0, iRead);
                    iRead = ReceiveStream.Read(buffer, 0, iLength);
                }
                FStream.Close();
                ReceiveStream.Close();

                httpWebResponse.Close();
                #endregion

            }

            catch (System.Exception ex)
            {
                if (httpWebResponse != null) httpWebResponse.Close();
                // FStream is non-null only once the file has been created. On an interrupted
                // download the partial file is closed and deleted so that no half-written file is
                // left behind.
                if (FStream != null)//下载中断，关闭并删除不完整的文件
                {
                    FStream.Close();
                    File.Delete(FStream.Name);
                }
                Boundary.EAI.ClsFormInfo.LogError(ex);
                Boundary.EAI.ClsFormInfo.LogInfo(downloadurl);
                return false;
            }

            return true;


        }

        private static bool IsUnderFolder(string folder, string filePath)
        {
            // Trailing separators are trimmed and exactly one is added, so "C:\app" becomes
            // "C:\app\" and "C:\app2\x" does not pass. An empty folder means the current
            // directory, and the prefix test ignores case to match Windows paths.
            string baseDir = Path.GetFullPath(folder.Length > 0 ? folder : ".").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(filePath).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 把原来的文本文件转换全部为Unicode
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string String2UnicodeAll(string text)
        {
            string strResult = "";
            for (int i = 0; i < text.Length; i++)
            {
                strResult += "\\u" + string.Format("{0:x4}", (int)text[i]);
            }
            return strResult;
        }
        /// <summary>
        /// 原来的文本文件中的英文字母不用转而且原封不动，得到的UniCode码都为以\u开头
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string String2Unicode(string text)
        {
            string strResult = "";
            for (int i = 0; i < text.Length; i++)
            {
                if ((int)text[i] > 32 & (int)text[i] < 127)
                {
                    strResult += text[i].ToString();
                }
                else
                    strResult += "\\u" + string.Format("{0:x4}", (int)text[i]);
            }
            return strResult;
        }


    }
}
