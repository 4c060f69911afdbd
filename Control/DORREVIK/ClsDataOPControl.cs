/*
 * Builds SQL for the goods, bills, users and other code tables and runs it against either the
 * local SQLite connection or the central connection held in ClsGlobal. getDatas chooses
 * getlocalSQL or getDBSQL by isLocal and hands the text to getTABLE, which binds a filter value
 * only when a central goods query carries a "?" mark. DeleteData clears a table, either wholly or
 * by DataType. insertDataInfo then writes downloaded rows, one INSERT each, into a given SQLite
 * helper. The filetype string is the table name, and it is compared with the ClsFileFormatControl
 * constants to pick the columns and the sort order.
 */
using System;
using System.Timers;
using Boundary.EAI;
using DBAccess.EAI;
using System.Data;
using System.Windows.Forms;

namespace Control.DORREVIK
{
    /// <summary>
    /// 数据常用操作方法
    /// </summary>
    public class ClsDataOPControl
    {

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="filetype"></param>
        /// <returns></returns>
        public bool DeleteData(string filetype, ClsSQLiteDataHelper objTempDataConnectpos)
        {
            // filetype is put into the SQL unchanged as the table name, so every row of that table
            // goes; true comes back once DataExecute returns, and an exception from it is not
            // caught here.
            string strSQL = "delete from " + filetype;
            objTempDataConnectpos.DataExecute(strSQL);
            return true;
        }
        public bool DeleteData(string filetype)
        {
            string strSQL = "delete from " + filetype;
            // Same as the overload above, but runs on the shared local connection in ClsGlobal.
            ClsGlobal.objTempDataConnect.DataExecute(strSQL);
            return true;
        }
        public bool DeleteData(int datatype, string filetype)
        {
            // Only rows with a matching DataType are removed; the number is turned into text and
            // passed through GetSqlString like any other value.
            string strSQL = "delete from  " + filetype + " where DataType=" + ClsCommon.GetSqlString(datatype.ToString());
            ClsGlobal.objTempDataConnect.DataExecute(strSQL);
            return true;
        }
        public string getlocalSQL(string filetype, string barcode, string selectfield, string selectvalue, string stock, bool isLocal)
        {
            string strSQL = string.Empty;
            if (filetype.Equals(ClsFileFormatControl.FILEGOODS))
            {
                strSQL = "select * from " + filetype + " where 1=1 ";
                // Local goods rows with branch_no '*' belong to every branch, so this filter keeps
                // them alongside the rows of the given stock.
                strSQL = strSQL + " and (branch_no='*' or  branch_no=" + ClsCommon.GetSqlString(stock) + ")";
                // A non-empty barcode matches either Barcode or item_no cast to text, so one input
                // finds a product by either code; an empty barcode adds no filter.
                if (barcode.Length > 0)
                    strSQL = strSQL + "and (Barcode=" + ClsCommon.GetSqlString(barcode) + " or cast (item_no as varchar)=" + ClsCommon.GetSqlString(barcode) + ") ";
            }
            else if (filetype.Equals(ClsFileFormatControl.FILEBILLS))
            {
                strSQL = "select * from " + filetype + " where 1=1 ";

                // Bills are looked up by BillNo, taken from the barcode argument.
                if (barcode.Length > 0)
                    strSQL = strSQL + "and BillNo=" + ClsCommon.GetSqlString(barcode);
            }
            else
            {
                strSQL = "select * from " + filetype + " where 1=1 ";
                // All other tables are matched on their code column.
                if (barcode.Length > 0)
                    strSQL = strSQL + "and code=" + ClsCommon.GetSqlString(barcode);
            }

            // The sort order comes from a second filetype check: goods by Barcode then item_no,
            // bills by BillNo, Barcode and item_no, and every other table by Code.
            if (filetype.Equals(ClsFileFormatControl.FILEGOODS))
            {
                strSQL += "  order by  Barcode,item_no ";
            }
            else if (filetype.Equals(ClsFileFormatControl.FILEBILLS))
            {
                strSQL += " order by BillNo,Barcode,item_no ";
            }
            else
            {
                strSQL += " order by Code ";
            }
            return strSQL;
        }
        public string getDBSQL(string filetype, string barcode, string selectfield, string selectvalue, string stock, bool isLocal)
        {
            string strSQL = string.Empty;

            if (filetype.Equals(ClsFileFormatControl.FILEGOODS))
            {
                // The with (nolock) hint is added only when isLocal is false, which is always the
                // case when getDatas calls this method.
                strSQL = "select * from " + filetype + (isLocal ? "" : " with (nolock) ") + " where 1=1 ";
                // Unlike the local query, the central one takes only rows for exactly this branch,
                // with no '*' rows.
                strSQL = strSQL + " and branch_no=" + ClsCommon.GetSqlString(stock);
                // Uses the same barcode-or-item_no match as the local query. After it, the column
                // named by selectfield is compared with a "?" mark, which getDatas fills by
                // passing selectvalue to getTABLE under the same non-empty check.
                if (barcode.Length > 0)
                    strSQL = strSQL + "and (Barcode=" + ClsCommon.GetSqlString(barcode) + " or cast (item_no as varchar)=" + ClsCommon.GetSqlString(barcode) + ") ";
                // 下载商品的筛选：类别、品牌或供应商
                if (selectfield.Length > 0 && selectvalue.Length > 0)
                    strSQL = strSQL + " and " + selectfield + "=? ";
            }
            else
            {
                // Every non-goods table, bills included, is read whole from the central database,
                // and barcode plays no part.
                strSQL = "select * from " + filetype + (isLocal ? "" : " with (nolock) ") + " where 1=1 ";
            }




            if (filetype.Equals(ClsFileFormatControl.FILEGOODS))
            {
                strSQL += " order by Barcode ,item_no  ";
            }
            else if (filetype.Equals(ClsFileFormatControl.FILEBILLS))
            {
                strSQL += " order by BillNo,Barcode,item_no ";
            }
            else
            {
                strSQL += " order by Code ";
            }
            return strSQL;
        }
        public DataTable getDatas(string filetype, string barcode, string selectfield, string selectvalue, string stock, bool isLocal)
        {

            string strSQL = string.Empty;


            // isLocal decides both which SQL builder runs and which connection getTABLE queries.
            if (isLocal)
            {

                strSQL = getlocalSQL(filetype, barcode, selectfield, selectvalue, stock, isLocal);

            }
            else strSQL = getDBSQL(filetype, barcode, selectfield, selectvalue, stock, isLocal);
            // The value is bound only when getDBSQL really wrote the "?" mark, because this
            // condition repeats its check; that keeps the number of values equal to the number of
            // marks.
            if (!isLocal && filetype.Equals(ClsFileFormatControl.FILEGOODS) && selectfield.Length > 0 && selectvalue.Length > 0)
                return getTABLE(isLocal, strSQL, selectvalue);

            return getTABLE(isLocal, strSQL);
        }
        /// <summary>
        /// Runs a query and returns its first table. It returns null when the SQL is empty, when
        /// the central connection is missing, when the central query gives no table, or when the
        /// query throws. The error and the SQL are logged in that last case, so callers must check
        /// for null. values are bound to the "?" marks of the SQL in order.
        /// </summary>
        public DataTable getTABLE(bool isLocal, string strSQL, params object[] values)
        {

            if (strSQL.Length == 0)
                return null;
            try
            {
                if (isLocal)
                {
                    // The local helper returns a DataTable directly, while the central one returns
                    // a DataSet whose first table is taken below.
                    return ClsGlobal.objTempDataConnect.DataQuery(strSQL, values);
                }
                if (ClsGlobal.objDataConnect == null)
                    return null;

                DataSet dts = ClsGlobal.objDataConnect.DataQuery(strSQL, values);
                if (dts == null || dts.Tables.Count == 0)
                    return null;
                return dts.Tables[0];

            }
            catch (Exception ex)
            {
                ClsFormInfo.LogError(ex);
                ClsFormInfo.LogInfo(strSQL);
            }
            return null;
        }
        /// <summary>
        /// Replaces each '-' in barcodeflag of the given table in place (for example "1-3" becomes
        /// "1,3"). It then returns a copy sorted by barcodelen, barcodeflag, IDlen and IDFlag; when
        /// no row has a '-', the same table comes back unsorted.
        /// </summary>
        private DataTable getOrderGoods(DataTable dt)
        {
            DataRow[] drs = dt.Select("barcodeflag like '%-%' ");
            if (drs.Length == 0) return dt;
            foreach (DataRow dr in dt.Rows)//处理假如多注意此处
            {
                if (dr["barcodeflag"].ToString().IndexOf("-") >= 0)
                {
                    dr["barcodeflag"] = dr["barcodeflag"].ToString().Replace("-", ",");
                }
            }
            drs = dt.Select("", "barcodelen,barcodeflag,IDlen,IDFlag ");
            // The copy gets new columns with the same name, type and caption only, and each row is
            // filled by column index in the sorted order.
            DataTable dtnew = new DataTable();
            DataColumn dc = null;
            foreach (DataColumn col in dt.Columns)
            {
                dc = new DataColumn();
                dc.ColumnName = col.ColumnName;
                dc.DataType = col.DataType;
                dc.Caption = col.Caption;
                dtnew.Columns.Add(dc);
            }

            DataRow drnew = null;
            foreach (DataRow dr in drs)
            {
                drnew = dtnew.NewRow();
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    drnew[i] = dr[i];
                }
                dtnew.Rows.Add(drnew);
            }
            return dtnew;

        }
        public int insertDataInfo(string filetype, DataTable dtData, ClsSQLiteDataHelper objTempDataConnectpos)
        {
            // Returns 1 for an empty table, 2 when building or running an insert throws, and 0 on
            // success; this method does not undo rows already inserted before a failure.
            DataRow[] drs = dtData.Select("1=1");
            if (drs.Length == 0) return 1;
            string strSQL = string.Empty;
            string arrstr = string.Empty;
            string sqlvalue = string.Empty;

         


            if (filetype.Equals(ClsFileFormatControl.FILEGOODS))
            {
                // These lists fix the columns for each table. Every name must exist in dtData, or
                // the row indexer throws and the method returns 2.
                arrstr = "barcode,item_no,goodsname,spec,unit,inprice,outprice,outprice2,productDate,branch_no,lotno,expirDate,remark,stock_qty";
            }
            else if (filetype.Equals(ClsFileFormatControl.FILEBILLS))
            {
                arrstr = "BillType,BillNo,item_no,barcode,goodsname,spec,unit,inprice,stock_qty,branch_no";
            }
            else if (filetype.Equals(ClsFileFormatControl.FILEUSERS))
            {
                arrstr = "code,cname,password,zjf";
            }
            else
            {
                arrstr = "code,cname,zjf";
            }

            try
            {



                string[] arr = arrstr.Split(',');
                string value = string.Empty;
                foreach (DataRow dw in dtData.Rows)
                {
                    sqlvalue = "";
                    for (int j = 0; j < arr.Length; j++)
                    {
                        value = dw[arr[j]].ToString();
                        // Double quotes are stripped and the text is trimmed before quoting, so a
                        // cell holding  "12"  with spaces ends up as 12 inside GetSqlString.
                        value = value.Replace("\"", "");
                        value = value.Trim();
                        value = ClsCommon.GetSqlString(value);
                        if (sqlvalue.Length > 0)
                            sqlvalue = sqlvalue + "," + value;
                        else sqlvalue += value;

                    }

                    // One INSERT is built per row, and the values follow the order of arrstr so
                    // they line up with the column list.
                    strSQL = "Insert into " + filetype + " (" + arrstr + ") ";
                    strSQL = strSQL + "values ( " + sqlvalue + ")";
                    objTempDataConnectpos.DataExecute(strSQL);



                }
            }
            catch (Exception ex)
            {
                ClsFormInfo.LogError(ex);
                ClsFormInfo.LogInfo(strSQL);
                return 2;
            }
            return 0;
        }



        public DataTable getSaveData(string filetype, string stock, bool isLocal, ClsSQLiteDataHelper objTempDataConnectpos)
        {
            // Reads every row of the table from the given SQLite helper; the query depends only on
            // filetype.
            string strSQL = "select * from " + filetype + " where 1=1 ";

            return objTempDataConnectpos.DataQuery(strSQL);

        }
    }
}
