/*
 * Builds quoted SQL string literals from text, integers and dates; for example it's becomes
 * 'it''s' and null becomes ''.
 */
namespace DBAccess.EAI
{
    public static class ClsCommon
    {
        /// <summary>
        /// SQL字符串常量：两边加单引号，内部单引号加倍
        /// </summary>
        public static string GetSqlString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        public static string GetSqlString(int value)
        {
            return GetSqlString(value.ToString());
        }

        public static string GetSqlString(System.DateTime value)
        {
            // Dates are formatted with the ClsGlobal.dtFormat pattern before quoting.
            return GetSqlString(value.ToString(ClsGlobal.dtFormat));
        }
    }
}
