/*
 * Wraps one open SQLite connection to the file ConfigTypeName.db in the program directory and
 * registers the custom SQL functions mid and datalength on it. The constructor looks in
 * sqlite_master for a FileFormat table; if it is absent, it runs the embedded LocalData.sql script
 * inside a transaction. DataQuery and DataExecute bind positional ? parameters and join any
 * transaction opened by BeginTrans. One lock object serialises commands and transaction changes.
 * ExecuteSP runs its text directly or runs the SQL rows stored in OBM_Procedure.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace DBAccess.EAI
{
    /// <summary>
    /// 本地数据库：程序目录下的SQLite文件，所有操作共用一个连接与事务；第一次运行时按LocalData.sql建表并写入默认设置
    /// </summary>
    public class ClsSQLiteDataHelper
    {
        private SQLiteConnection conn;
        private SQLiteTransaction trans;
        private readonly object lockObj = new object();

        public static string DBFile
        {
            get { return Path.Combine(ClsGlobal.xmlConfigPath, ClsGlobal.ConfigTypeName + ".db"); }
        }

        public ClsSQLiteDataHelper()
        {
            // SQLite creates the file when it does not exist, so a first run reaches the schema
            // check below with an empty database. Default Timeout sets the command timeout in
            // seconds.
            conn = new SQLiteConnection("Data Source=" + DBFile + ";Default Timeout=30");
            conn.Open();
            // The functions are bound to this connection only, so SQL that uses mid or datalength
            // must run through this helper.
            conn.BindFunction(new SQLiteFunctionAttribute("mid", 3, FunctionType.Scalar), new ClsMidFunction());
            conn.BindFunction(new SQLiteFunctionAttribute("datalength", 1, FunctionType.Scalar), new ClsDataLengthFunction());
            // The check runs before any transaction is open. A partly built schema is therefore
            // never seen here, because a failed script is rolled back.
            DataTable dt = DataQuery("select count(*) from sqlite_master where name='FileFormat'");
            if (Convert.ToInt32(dt.Rows[0][0]) == 0)
            {
                //第一次运行：建表并写入默认设置
                using (StreamReader sr = new StreamReader(typeof(ClsSQLiteDataHelper).Assembly.GetManifestResourceStream("BRATENO.LocalData.sql"), Encoding.UTF8))
                {
                    string script = sr.ReadToEnd();
                    BeginTrans();
                    try
                    {
                        // The whole script goes through as one command text, so every statement in
                        // it commits or rolls back together.
                        DataExecute(script);
                        CommitTrans();
                    }
                    catch
                    {
                        // The rollback leaves no FileFormat table behind, so the next construction
                        // retries the script. The rethrow makes the constructor fail instead of
                        // handing out an unusable helper.
                        RollBackTrans();
                        throw;
                    }
                }
            }
        }

        private SQLiteCommand newCommand(string sql, object[] values)
        {
            // The command takes the transaction current at creation time. Commands issued between
            // BeginTrans and CommitTrans are therefore part of it.
            SQLiteCommand cmd = new SQLiteCommand(sql, conn, trans);
            foreach (object value in values)
            {
                // Parameters are unnamed, so they bind to the ? placeholders by position. A null
                // value becomes DBNull so it binds as SQL NULL.
                cmd.Parameters.AddWithValue(null, value ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 查询，values依次对应SQL中的"?"
        /// </summary>
        public DataTable DataQuery(string sql, params object[] values)
        {
            // The lock keeps threads from sharing the connection at the same moment. C# locks are
            // reentrant, so ExecuteSP can call DataQuery and DataExecute on the same thread
            // without blocking.
            lock (lockObj)
            {
                using (SQLiteCommand cmd = newCommand(sql, values))
                using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// 执行SQL，返回影响的行数
        /// </summary>
        public int DataExecute(string sql, params object[] values)
        {
            lock (lockObj)
            {
                using (SQLiteCommand cmd = newCommand(sql, values))
                {
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 执行例程：带空格的为SQL语句直接执行，否则执行表OBM_Procedure中同名的例程（如useOBM_v_QR_GOODS）
        /// </summary>
        public void ExecuteSP(string name)
        {
            // Any space after the first character of the trimmed name marks it as SQL text.
            // "delete from t" runs directly, while "useOBM_v_QR_GOODS" is looked up. A null name
            // throws NullReferenceException.
            if (name.Trim().IndexOf(' ') > 0)
            {
                DataExecute(name);
                return;
            }
            // The query is fully read into a DataTable before any statement runs. Every matching
            // row is executed in the order returned, and an unknown name does nothing.
            foreach (DataRow dr in DataQuery("select csql from OBM_Procedure where cname=?", name).Rows)
            {
                DataExecute(dr[0].ToString());
            }
        }

        /// <summary>
        /// 开始事务；已有事务时沿用
        /// </summary>
        public void BeginTrans()
        {
            lock (lockObj)
            {
                // There is no nesting count. The first CommitTrans or RollBackTrans ends the
                // transaction for every caller that joined it.
                if (trans == null) trans = conn.BeginTransaction();
            }
        }

        public void CommitTrans()
        {
            lock (lockObj)
            {
                if (trans == null) return;
                trans.Commit();
                // Clearing the field makes later commands run outside any transaction, and makes a
                // second commit a no-op.
                trans = null;
            }
        }

        public void RollBackTrans()
        {
            lock (lockObj)
            {
                if (trans == null) return;
                trans.Rollback();
                trans = null;
            }
        }

        /// <summary>
        /// mid(字符串,开始位置(从1起),长度)
        /// </summary>
        private class ClsMidFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return DBNull.Value;
                string value = Convert.ToString(args[0]);
                // The start position is clamped to at least 1 and then made zero-based.
                // mid('ABCDEF',2,3) gives start 1 and length min(3,5)=3, which is "BCD".
                // mid('ABC',0,2) is treated as position 1 and gives "AB".
                int start = Math.Max(Convert.ToInt32(args[1]), 1) - 1;
                if (start >= value.Length) return string.Empty;
                return value.Substring(start, Math.Min(Convert.ToInt32(args[2]), value.Length - start));
            }
        }

        /// <summary>
        /// datalength(字符串)：字节数
        /// </summary>
        private class ClsDataLengthFunction : SQLiteFunction
        {
            public override object Invoke(object[] args)
            {
                if (args[0] == null || args[0] is DBNull) return DBNull.Value;
                // The result is the byte count under Encoding.Default, so "AB" gives 2. Characters
                // outside ASCII count according to that encoding. A NULL argument gives NULL.
                return Encoding.Default.GetByteCount(Convert.ToString(args[0]));
            }
        }
    }
}
