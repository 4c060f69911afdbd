/*
 * Holds process-wide state as public static fields with no locking: fixed system and driver names,
 * date formats, the program directory, the shared error logger, the store and local database
 * connections, and settings values. ClsErrorControl appends timestamped lines to ErrorLog.txt in
 * that directory and serialises its writes with one static lock.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;

namespace DBAccess.EAI
{
    /// <summary>
    /// 全局变量：运行时的设置（由ClsParameterControl.FreshGlobalValues复制）、常量与共用连接
    /// </summary>
    public static class ClsGlobal
    {
        public const string defaultSystemNoSAAS = "SAAS";
        public const string defaultSystemNoBRTTOOL = "BRTTOOL";
        public const string DRIVN_MSSQL = "SQL Server";
        public const string DRIVN_ORACLE = "Oracle";
        public const string DRIVN_MYSQL = "MySQL";

        public static string dtFormat = "yyyy-MM-dd HH:mm:ss";
        public static string dtShortFormat = "yyyy-MM-dd";
        public static string ConfigTypeName = "BRATENO";
        /// <summary>
        /// A single zh-CN culture object is created when the type initialises. Other code must pass
        /// it explicitly, because it is not installed as the thread culture here.
        /// </summary>
        public static CultureInfo AppCultureInfo = new CultureInfo("zh-CN");
        /// <summary>
        /// 配置文件、本地数据库、日志、注册文件与下载文件所在的目录（程序目录）
        /// </summary>
        public static string xmlConfigPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        /// <summary>
        /// Static field initializers run in textual order, so this logger is created after
        /// xmlConfigPath has already been set.
        /// </summary>
        public static ClsErrorControl objErrorControl = new ClsErrorControl();
        /// <summary>
        /// 门店数据库连接（数据库模式）与本地数据库
        /// </summary>
        public static ClsDataConnect objDataConnect;
        /// <summary>
        /// Both connection fields stay null until they are assigned. Constructing a
        /// ClsSQLiteDataHelper opens the database file at once and may run the schema script, so
        /// assigning this field has side effects.
        /// </summary>
        public static ClsSQLiteDataHelper objTempDataConnect;

        //运行时设置
        public static string defaultSystemNo = string.Empty;
        public static string defaultCustomer = string.Empty;
        public static bool isFreeVer = false;
        public static int defaultSofttype = 0;
        public static Icon appicon;
        public static string COMMUType = "433M";
        /// <summary>
        /// Built once at type initialisation from xmlConfigPath, which was already trimmed of
        /// trailing separators. For a base directory of C:\App\ this gives C:\App\File, and later
        /// changes to xmlConfigPath do not update it.
        /// </summary>
        public static string ssFileSendDir = xmlConfigPath + "\\File";
        public static string ssFileSaveDir = string.Empty;
        public static string tempparams = string.Empty;
        public static int SelectDataType = 0;
        public static string SelectDataTypeValue = string.Empty;

        //开关
        public static bool isDevelop = false;
        public static bool mMySQL = false;
        public static bool isOtherLanguage = false;
        public static bool ProcessLotDateLine = false;
        public static bool defaultSelectDataSetting = false;
        public static bool defaultShowDBSetting = false;

        //数值设置：0为不使用
        public static int defaultBaudRate = 9600;
        public static int defaultNumber = 0;
        public static int defaultGoodsNameLen = 0;
        public static int defaultCursorBlankTime = 0;
        public static int defaultBarcodeLeftUseNum = 0;
        public static int defaultBarcodeLeftCutNum = 0;
        public static int defaultBarcodeRightUseNum = 0;
        public static int defaultBarcodeRightCutNum = 0;
        public static int defaultFZBarcodeFirstLen = 0;
        public static int defaultFZBarcodeSecondLen = 0;
        public static int defaultFZBarcodeThirdLen = 0;
        /// <summary>
        /// 加密保存的数据库密码
        /// </summary>
        public static string connectionsoftPass = string.Empty;

        //ClsParameterControl 的镜像
        public static string defaultComPort = string.Empty;
        public static string defaultBrandno = string.Empty;
        public static bool isInsertDB = false;
        public static bool isAutoRunOnStart = false;
        public static string defaultSocketIP = string.Empty;
        public static int defaultSocketPort = 2137;
        public static bool isShowInPrice = false;
        public static bool isShowStockqty = false;
        public static bool isInsertDBScanData = false;
        public static bool isMinProgram = false;
        public static bool isSelectDataonDown = false;
        public static int defaultShowSaleType = 0;
        public static bool isOutputCursorKey = false;
        public static int defaultOutputCursorKeyType = 0;
        public static string defaultBarcodeSeparate = "CR";
        public static string defaultBarcodeBetweenSeparate = ",";
        public static int defaultBarcodeSeparateNum = 1;
        public static int defaultBarcodeBetweenSeparateNum = 1;
        public static string defaultFZTitle = string.Empty;
        public static string defaultShowFileSetting = string.Empty;
    }

    /// <summary>
    /// 错误日志：追加写入程序目录下的日志文件
    /// </summary>
    public class ClsErrorControl
    {
        /// <summary>
        /// The lock object is static, so every ClsErrorControl instance and every direct WriteLog
        /// call share it. It only serialises writers within this process.
        /// </summary>
        private static readonly object logLock = new object();

        public static string LogFile
        {
            // The path is rebuilt from xmlConfigPath on every read, so changing that field sends
            // later log lines to the new directory.
            get { return Path.Combine(ClsGlobal.xmlConfigPath, "ErrorLog.txt"); }
        }

        public void WriteErrorLog(string code, string title, string message, string configTypeName)
        {
            // The parts are joined with single spaces, and a null part becomes an empty string.
            // For example, ("E01", "Save", "timeout", "BRATENO") logs "BRATENO E01 Save timeout".
            WriteLog(configTypeName + " " + code + " " + title + " " + message);
        }

        public static void WriteLog(string line)
        {
            lock (logLock)
            {
                // AppendAllText creates the file if it is missing. Any IO exception reaches the
                // caller. The timestamp uses the dtFormat pattern under the current thread
                // culture, not AppCultureInfo.
                File.AppendAllText(LogFile, DateTime.Now.ToString(ClsGlobal.dtFormat) + " " + line + Environment.NewLine);
            }
        }
    }
}
