/*
 * Exposes three read-only, application-scoped string settings through ApplicationSettingsBase.
 * They fall back to IN, OUT and TS when the configuration supplies no value.
 */
namespace BRATENO.Properties
{
    /// <summary>
    /// 程序设置：入库、出库、盘点的单据类型代码
    /// </summary>
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so that access to it is thread-safe. Default
        /// always returns that same wrapped object.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("IN")]
        public string ssINBillType
        {
            // The indexer returns object, so it is cast to string. Application-scoped settings
            // have no setter and cannot be changed at run time.
            get { return (string)this["ssINBillType"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("OUT")]
        public string ssOUTBillType
        {
            get { return (string)this["ssOUTBillType"]; }
        }

        [global::System.Configuration.ApplicationScopedSetting()]
        [global::System.Configuration.DefaultSettingValue("TS")]
        public string ssTSBillType
        {
            get { return (string)this["ssTSBillType"]; }
        }
    }
}
