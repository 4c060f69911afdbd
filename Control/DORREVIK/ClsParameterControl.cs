/*
 * Holds the program settings as public static fields and stores them in Config.xml by reflection,
 * so each public static field is one child element of the Config root named after the field.
 * Freshvalues loads the file, creating it from the current values on first run. Savevalues writes
 * every field back. FreshGlobalValues then pushes matching values into ClsGlobal. Adding a public
 * static field is enough to have it saved, loaded and, when ClsGlobal has a field of the same name
 * and type, copied.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Boundary.EAI;
using DBAccess.EAI;

namespace Control.DORREVIK
{
    /// <summary>
    /// 保存在 Config.xml 中的设置：每个字段一个同名节点
    /// </summary>
    public static class ClsParameterControl
    {
        /// <summary>
        /// The initial values below are what a first run writes to Config.xml, and they stay in
        /// effect for any element missing from the file.
        /// </summary>
        public static int connectionDBType = 0;
        public static string connectionsoftIP = string.Empty;
        public static int connectionsoftType = 1;
        public static string connectionsoftname = string.Empty;
        public static string connectionsoftPass = string.Empty;
        public static string connectionDBname = string.Empty;
        public static string defaultSystemNo = string.Empty;
        public static string defaultComPort = "COM1";
        public static string defaultBrandno = string.Empty;
        public static bool isInsertDB = false;
        public static bool isAutoRunOnStart = false;
        public static string defaultSocketIP = string.Empty;
        public static int defaultSocketPort = 2137;
        public static bool isShowInPrice = false;
        public static bool isInsertDBScanData = false;
        public static bool isMinProgram = false;
        public static bool isShowStockqty = false;
        public static bool isSelectDataonDown = false;
        public static int defaultShowSaleType = 0;
        public static bool isOutputCursorKey = false;
        public static int defaultOutputCursorKeyType = 0;
        public static string defaultBarcodeSeparate = "CR";
        public static string defaultBarcodeBetweenSeparate = ",";
        public static int defaultBarcodeSeparateNum = 1;
        public static int defaultBarcodeBetweenSeparateNum = 1;
        public static string tempparams = string.Empty;
        public static string defaultAboutUs = string.Empty;
        public static string defaultShowFileSetting = "111111";
        public static string defaultFZTitle = string.Empty;

        public static string ConfigFile
        {
            get { return Path.Combine(ClsGlobal.xmlConfigPath, "Config.xml"); }
        }

        private static FieldInfo[] Fields
        {
            // Only public static fields are returned, so the ConfigFile property is never saved or
            // loaded.
            get { return typeof(ClsParameterControl).GetFields(BindingFlags.Public | BindingFlags.Static); }
        }

        /// <summary>
        /// 读取配置文件；第一次运行时按默认值创建
        /// </summary>
        public static void Freshvalues()
        {
            try
            {
                if (!File.Exists(ConfigFile))
                {
                    // On first run the system number is seeded from ClsGlobal before the defaults
                    // are written.
                    if (defaultSystemNo.Length == 0) defaultSystemNo = ClsGlobal.defaultSystemNo;
                    Savevalues();
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(ConfigFile);
                foreach (FieldInfo field in Fields)
                {
                    // Each element's text is converted to the field's type with
                    // Convert.ChangeType, e.g. "2137" to int or "True" (the form Savevalues writes
                    // for booleans) to bool; a missing element leaves the field unchanged.
                    XmlNode node = doc.DocumentElement.SelectSingleNode(field.Name);
                    if (node != null)
                        field.SetValue(null, Convert.ChangeType(node.InnerText, field.FieldType));
                }
            }
            catch (Exception ex)
            {
                // Text that cannot be converted, or an unreadable file, ends up here, so fields
                // after the failing one keep their previous values; errors from the first-run
                // Savevalues are also logged here.
                ClsFormInfo.LogError(ex);
            }
        }

        public static void Savevalues()
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = doc.CreateElement("Config");
            doc.AppendChild(root);
            foreach (FieldInfo field in Fields)
                root.AppendChild(doc.CreateElement(field.Name)).InnerText = Convert.ToString(field.GetValue(null));
            // The configuration folder is created if needed; exceptions from saving reach the
            // caller.
            Directory.CreateDirectory(ClsGlobal.xmlConfigPath);
            doc.Save(ConfigFile);
        }

        /// <summary>
        /// 把同名设置复制到 ClsGlobal；数据库密码在 ClsGlobal 中只保存加密值，不复制
        /// </summary>
        public static void FreshGlobalValues()
        {
            foreach (FieldInfo field in Fields)
            {
                FieldInfo global = typeof(ClsGlobal).GetField(field.Name, BindingFlags.Public | BindingFlags.Static);
                // A value is copied only when ClsGlobal has a public static field of the same name
                // and the exact same type; an int here and a string there, for example, is
                // skipped.
                if (global != null && global.FieldType == field.FieldType && field.Name != "connectionsoftPass")
                    global.SetValue(null, field.GetValue(null));
            }
        }
    }
}
