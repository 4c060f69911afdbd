/*
 * Reads and writes scan records and goods or bill lookups on either the local connection or the
 * store connection, chosen per call by isLocal. Query methods build SQL with "?" placeholders,
 * filled from a values list that the where-clause builders append to in the same order as their
 * conditions. insertScanInfo stores a record with InsertFlag 'N'. The insertDB overloads send a
 * record to the store database through SQL built by ClsFileFormatControl, and the DataRow overload
 * then sets InsertFlag to 'Y'. Write methods report 0 for success and 2 for failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Boundary.EAI;
using DBAccess.EAI;
using Entity.STK;

namespace Control.DORREVIK
{
    /// <summary>
    /// 采集记录的保存、查询、删除与写入门店数据库，以及盘点机实时查询所用的数据；isLocal为true时用本地数据库，否则用门店数据库
    /// </summary>
    public class ClsDataOPJointControl : ClsDataOPControl
    {
        protected ClsFileFormatControl objFileFormatControl = new ClsFileFormatControl();

        /// <summary>
        /// 25 columns; their order must match the 25 placeholders and the argument order in
        /// insertScanInfo.
        /// </summary>
        private const string SCANFIELDS = "DataType,SelfID,Barcode,ProductDate,ExpireDate,MachineNo,Batch,Amount,Price,SumAmount,Optime,Receive,Channel,Port,Type,SubType,Bill,Operator,Stock,Comrade,Remark1,Remark2,Remark3,UseFlag,InsertFlag";

        /// <summary>
        /// The local connection is used as is; the store connection throws when not connected,
        /// which insertScanInfo turns into code 2.
        /// </summary>
        private int execute(bool isLocal, string sql, params object[] values)
        {
            if (isLocal)
                return ClsGlobal.objTempDataConnect.DataExecute(sql, values);
            if (ClsGlobal.objDataConnect == null)
                throw new InvalidOperationException("未连接数据库");
            return ClsGlobal.objDataConnect.DataExecute(sql, values);
        }

        /// <summary>
        /// 下载商品时的筛选字段（FrmInputText）：2-类别，3-品牌，4-供应商
        /// </summary>
        public static string getSelectField()
        {
            // Any other SelectDataType gives an empty string.
            switch (ClsGlobal.SelectDataType)
            {
                case 2: return "clsno";
                case 3: return "brandno";
                case 4: return "supno";
            }
            return string.Empty;
        }

        #region 采集记录
        /// <summary>
        /// 保存一条采集记录到采集记录表
        /// </summary>
        /// <returns>0-成功，2-失败</returns>
        public int insertScanInfo(ClsScanInfo obj, bool isLocal)
        {
            try
            {
                // Receive is passed as a dtFormat string, while the date filters in getSaveWhere
                // compare it with dtShortFormat strings; InsertFlag starts as 'N'.
                execute(isLocal, "insert into " + ClsFileFormatControl.FILESAVEDATA + " (" + SCANFIELDS + ") values (?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?,?)",
                    obj.nOriginType, obj.cSelfID, obj.cBarcode, obj.cProductDate, obj.cExpireDate, obj.cMachineNo, obj.cBatch,
                    obj.nAmount, obj.nPrice, obj.nSumAmount, obj.cOPTime, obj.dtReceive.ToString(ClsGlobal.dtFormat), obj.nChannel,
                    obj.nPort, obj.nType, obj.nSubType, obj.cBill, obj.cOperator, obj.cStock, obj.cComrade,
                    obj.cRemark1, obj.cRemark2, obj.cRemark3, obj.bUseFlag, "N");
                return 0;
            }
            catch (Exception ex)
            {
                // Every exception, including a missing store connection, is logged and mapped to
                // 2.
                ClsFormInfo.LogError(ex);
                return 2;
            }
        }

        /// <summary>
        /// 采集记录写入门店数据库的导出表（文件格式EXPORT的设置），未设仓库时用branchNo
        /// </summary>
        /// <returns>0-成功，2-失败</returns>
        public int insertDB(ClsScanInfo obj, string branchNo)
        {
            // Fills an empty cStock on the caller's own object, so the change stays visible after
            // the call.
            if (obj.cStock.Length == 0) obj.cStock = branchNo;
            string sql = objFileFormatControl.getINSERTSQLCommand(obj);
            // Empty SQL from the format settings, or no store connection, returns 2 without
            // logging.
            if (sql.Length == 0 || ClsGlobal.objDataConnect == null) return 2;
            return ClsGlobal.objDataConnect.DataExecute2(sql) ? 0 : 2;
        }

        /// <summary>
        /// 查询出的一条采集记录写入门店数据库的导出表，成功后标记为已写入(InsertFlag='Y')
        /// </summary>
        /// <returns>0-成功，2-失败</returns>
        public int insertDB(DataRow row, string branchNo)
        {
            if (row["Stock"].ToString().Length == 0) row["Stock"] = branchNo;
            string sql = objFileFormatControl.getINSERTSQLCommand2(row);
            if (sql.Length == 0 || ClsGlobal.objDataConnect == null || !ClsGlobal.objDataConnect.DataExecute2(sql)) return 2;
            // The row's Stock may already have been changed in place above. The flag goes to the
            // local table when isInsertDB is false and to the store table otherwise. This update
            // sits outside any catch, so its exception reaches the caller after the store insert
            // has run.
            execute(!ClsGlobal.isInsertDB, "update " + ClsFileFormatControl.FILESAVEDATA + " set InsertFlag='Y' where ID=?", row["ID"]);
            return 0;
        }

        /// <summary>
        /// 采集记录的查询条件：datatype小于0、空字符串、channel小于0为不限；日期格式为dtShortFormat，含截止日当天
        /// </summary>
        private static string getSaveWhere(int datatype, string billNo, string barcode, string fromDate, string toDate, string useFlag, int channel, List<object> values)
        {
            // Starting with 1=1 lets each condition be appended with "and". Each value is added
            // right after its placeholder text, and the barcode condition adds its value twice to
            // match Barcode or SelfID.
            string where = " where 1=1";
            if (datatype >= 0) { where += " and DataType=?"; values.Add(datatype); }
            if (billNo.Length > 0) { where += " and Bill=?"; values.Add(billNo); }
            if (barcode.Length > 0) { where += " and (Barcode=? or SelfID=?)"; values.Add(barcode); values.Add(barcode); }
            if (fromDate.Length > 0) { where += " and Receive>=?"; values.Add(fromDate); }
            if (toDate.Length > 0)
            {
                where += " and Receive<?";
                // toDate D becomes Receive before D plus one day, so records from any time on D
                // match. toDate must parse with dtShortFormat or ParseExact throws, while fromDate
                // is passed unparsed.
                values.Add(DateTime.ParseExact(toDate, ClsGlobal.dtShortFormat, CultureInfo.InvariantCulture).AddDays(1).ToString(ClsGlobal.dtShortFormat, CultureInfo.InvariantCulture));
            }
            if (useFlag.Length > 0) { where += " and UseFlag=?"; values.Add(useFlag); }
            if (channel >= 0) { where += " and Channel=?"; values.Add(channel); }
            return where;
        }

        /// <summary>
        /// 查询采集记录：表中各字段，另加列表所用的别名及商品资料中的品名、规格、单位
        /// </summary>
        public DataTable getSaveDatas(int datatype, string billNo, string barcode, string fromDate, string toDate, string useFlag, int channel, bool isLocal)
        {
            List<object> values = new List<object>();
            string where = getSaveWhere(datatype, billNo, barcode, fromDate, toDate, useFlag, channel, values);
            // Goods columns use max() subqueries, so several goods rows for one barcode give one
            // value and no match gives null.
            string sql = "select a.*,Amount as qty,Bill as sheet_no,SelfID as item_id,MachineNo as machine,Comrade as supcust_no,Stock as branch_no_in,Operator as oper_id,Batch as batch_no,Remark1 as remark,Remark3 as Memo"
                + ",(select max(goodsname) from v_QR_GOODS g where g.barcode=a.Barcode) as pluname"
                + ",(select max(spec) from v_QR_GOODS g where g.barcode=a.Barcode) as spec"
                + ",(select max(unit) from v_QR_GOODS g where g.barcode=a.Barcode) as unit"
                + " from " + ClsFileFormatControl.FILESAVEDATA + " a" + where + " order by ID";
            return getTABLE(isLocal, sql, values.ToArray());
        }

        /// <summary>
        /// 删除符合查询条件的采集记录，出错时抛出异常
        /// </summary>
        public int DeleteDB(int datatype, string billNo, string barcode, string fromDate, string toDate, string useFlag, int channel, bool isLocal)
        {
            List<object> values = new List<object>();
            string where = getSaveWhere(datatype, billNo, barcode, fromDate, toDate, useFlag, channel, values);
            // With every filter at its no-limit value the where clause is only 1=1 and all records
            // are deleted; the return is whatever DataExecute reports.
            return execute(isLocal, "delete from " + ClsFileFormatControl.FILESAVEDATA + where, values.ToArray());
        }

        private DataTable getDistinct(string field, string table, int datatype, bool isLocal)
        {
            List<object> values = new List<object>();
            // Only the datatype filter applies, nulls are excluded and results are sorted; the
            // table must have a DataType column, FILEBRTSAVEDATA included.
            string where = getSaveWhere(datatype, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, -1, values);
            return getTABLE(isLocal, "select distinct " + field + " from " + table + where + " and " + field + " is not null order by " + field, values.ToArray());
        }

        /// <summary>
        /// 采集记录中的单号
        /// </summary>
        public DataTable getBillNos(int datatype, bool isLocal)
        {
            return getDistinct("Bill", ClsFileFormatControl.FILESAVEDATA, datatype, isLocal);
        }

        /// <summary>
        /// 采集记录中的频道号
        /// </summary>
        public DataTable getChannels(int datatype, bool isLocal)
        {
            return getDistinct("Channel", ClsFileFormatControl.FILESAVEDATA, datatype, isLocal);
        }

        public DataTable getBRTBillNos(int datatype, bool isLocal)
        {
            return getDistinct("sheet_no", ClsFileFormatControl.FILEBRTSAVEDATA, datatype, isLocal);
        }

        /// <summary>
        /// 仓库（code、cname）
        /// </summary>
        public DataTable getSTOCK(bool isLocal)
        {
            return getDatas(ClsFileFormatControl.FILESTOCK, string.Empty, string.Empty, string.Empty, string.Empty, isLocal);
        }

        public DataTable getBRTSTOCK(bool isLocal)
        {
            return getDatas(ClsFileFormatControl.FILEBRTSTOCK, string.Empty, string.Empty, string.Empty, string.Empty, isLocal);
        }
        #endregion

        #region 实时查询
        private static string getGoodsWhere(string barcode, string selfID, string stock, List<object> values)
        {
            string where = " where 1=1";
            if (barcode.Length > 0) { where += " and barcode=?"; values.Add(barcode); }
            if (selfID.Length > 0) { where += " and item_no=?"; values.Add(selfID); }
            // Rows with branch_no '*' match every store, the same value importdata gives rows that
            // have no store.
            if (stock.Length > 0) { where += " and (branch_no='*' or branch_no=?)"; values.Add(stock); }
            return where;
        }

        /// <summary>
        /// 商品（每个商品一行，库存合计各批次，lotcount为批次数）
        /// </summary>
        public DataTable getDBconGoods(string barcode, string selfID, string stock, bool isLocal)
        {
            List<object> values = new List<object>();
            string where = getGoodsWhere(barcode, selfID, stock, values);
            // One row per item_no and barcode: stock_qty summed over lot rows, earliest
            // productDate, and lotcount counting rows with a non-empty lotno.
            return getTABLE(isLocal, "select item_no,barcode,max(goodsname) as goodsname,max(spec) as spec,max(unit) as unit,sum(stock_qty) as stock_qty"
                + ",max(inprice) as inprice,max(outprice) as outprice,max(outprice2) as outprice2,min(productDate) as ProductDate,max(remark) as remark"
                + ",sum(case when lotno is null or lotno='' then 0 else 1 end) as lotcount from " + ClsFileFormatControl.FILEGOODS
                + where + " group by item_no,barcode order by barcode,item_no", values.ToArray());
        }

        /// <summary>
        /// 商品的批次
        /// </summary>
        public DataTable getDBconLots(string barcode, string selfID, string stock, bool isLocal)
        {
            List<object> values = new List<object>();
            string where = getGoodsWhere(barcode, selfID, stock, values);
            // lotno<>'' drops both empty and null lot numbers, since a comparison with null is not
            // true.
            return getTABLE(isLocal, "select lotno,min(productDate) as ProductDate,max(expirDate) as ExpirDate,sum(stock_qty) as stock_qty from " + ClsFileFormatControl.FILEGOODS
                + where + " and lotno<>'' group by lotno order by lotno", values.ToArray());
        }

        /// <summary>
        /// 单据明细（文件格式v_QR_Bills的数据库设置）
        /// </summary>
        public DataTable getDBconBills(string bill, string barcode, string selfID, string stock, bool isLocal)
        {
            // The whole statement comes from the v_QR_Bills format settings and is run without
            // placeholder values.
            return getTABLE(isLocal, objFileFormatControl.getconBILLSSQLCommand(bill, barcode, selfID));
        }

        /// <summary>
        /// 商品信息（文件格式v_QR_GOODS的数据库设置）
        /// </summary>
        public DataTable getDBGoodsinfoData(string barcode, string selfID, string lotNo, string stock, bool isLocal)
        {
            return getTABLE(isLocal, objFileFormatControl.getGOODSSQLCommand(barcode, selfID, lotNo));
        }

        /// <summary>
        /// 采集记录统计：ntype小于0时按类型分组（DataType、qty），否则为该类型的记录数与数量合计
        /// </summary>
        public DataTable getconBarcodeCount(int ntype, string barcode, string start, string end, string selfID, string lotNo, bool isLocal)
        {
            // With ntype below 0 every other argument is ignored and the whole table is counted
            // per DataType.
            if (ntype < 0)
                return getTABLE(isLocal, "select DataType,count(*) as qty from " + ClsFileFormatControl.FILESAVEDATA + " group by DataType");
            List<object> values = new List<object>();
            string where = getSaveWhere(ntype, string.Empty, barcode, string.Empty, string.Empty, string.Empty, -1, values);
            if (selfID.Length > 0) { where += " and SelfID=?"; values.Add(selfID); }
            if (lotNo.Length > 0) { where += " and Batch=?"; values.Add(lotNo); }
            // Unlike the exclusive next-day bound on Receive, the Optime range includes both start
            // and end as given.
            if (start.Length > 0) { where += " and Optime>=?"; values.Add(start); }
            if (end.Length > 0) { where += " and Optime<=?"; values.Add(end); }
            // The single result row has columns without aliases, so their names depend on the
            // database and they are best read by index; the sum is null when no record matches.
            return getTABLE(isLocal, "select count(*),sum(Amount) from " + ClsFileFormatControl.FILESAVEDATA + where, values.ToArray());
        }
        #endregion
    }
}
