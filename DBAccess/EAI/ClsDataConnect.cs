/*
 * Wraps a connection supplied by the caller together with at most one open transaction. Every
 * command built here is bound to that transaction, so statements issued between BeginTrans and
 * CommitTrans or RollBackTrans run inside it. DataQuery reports failure by logging and returning
 * null, DataExecute throws, and DataExecute2 logs and returns false.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace DBAccess.EAI
{
    /// <summary>
    /// 门店数据库连接：封装窗体建立的OleDbConnection与其事务
    /// </summary>
    public class ClsDataConnect
    {
        private OleDbConnection conn;
        private OleDbTransaction trans;

        public ClsDataConnect(OleDbConnection connection)
        {
            conn = connection;
        }

        public OleDbConnection getConnection()
        {
            return conn;
        }

        public void OpenConnection()
        {
            // Open is called only for the Closed state; an already open connection is left as it
            // is.
            if (conn.State == ConnectionState.Closed) conn.Open();
        }

        private OleDbCommand newCommand(string sql, object[] values)
        {
            // Passing the current transaction, or null when none is open, places each command
            // inside any open transaction.
            OleDbCommand cmd = new OleDbCommand(sql, conn, trans);
            foreach (object value in values)
            {
                // OleDb parameters are positional, so values must follow the order of the "?"
                // marks; null is sent as DBNull.
                cmd.Parameters.AddWithValue("?", value ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// 查询，values依次对应SQL中的"?"；出错时记录日志并返回null
        /// </summary>
        public DataSet DataQuery(string sql, params object[] values)
        {
            try
            {
                DataSet ds = new DataSet();
                using (OleDbCommand cmd = newCommand(sql, values))
                using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                {
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                ClsGlobal.objErrorControl.WriteErrorLog("EU0001002", "数据库查询出错！", ex.Message + " " + sql, ClsGlobal.ConfigTypeName);
                return null;
            }
        }

        /// <summary>
        /// 执行SQL，返回影响的行数；出错时抛出异常
        /// </summary>
        public int DataExecute(string sql, params object[] values)
        {
            using (OleDbCommand cmd = newCommand(sql, values))
            {
                // ExecuteNonQuery needs an open connection, unlike the adapter fill in DataQuery,
                // which opens and closes a closed connection by itself.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL，出错时记录日志并返回false
        /// </summary>
        public bool DataExecute2(string sql, params object[] values)
        {
            try
            {
                DataExecute(sql, values);
                return true;
            }
            catch (Exception ex)
            {
                ClsGlobal.objErrorControl.WriteErrorLog("EU0001003", "数据库执行出错！", ex.Message + " " + sql, ClsGlobal.ConfigTypeName);
                return false;
            }
        }

        public void BeginTrans()
        {
            // A second BeginTrans while a transaction is open reuses it instead of nesting.
            if (trans == null) trans = conn.BeginTransaction();
        }

        public void CommitTrans()
        {
            if (trans == null) return;
            trans.Commit();
            // Clearing the field makes later commands run outside a transaction and allows a new
            // BeginTrans.
            trans = null;
        }

        public void RollBackTrans()
        {
            if (trans == null) return;
            trans.Rollback();
            trans = null;
        }
    }
}
