/*
 * Answers PDA queries and builds the binary files a PDA downloads, working from data tables
 * returned by base-class query methods such as getDBconGoods, getDatas and get_BaseDatas. The
 * real-time query methods write goods, bill-line, lot or record-count entries into a reply buffer
 * supplied by the caller. Each starts at a given position and returns the position after its last
 * byte, so calls can be chained. The goods-file builders write records in 4096-byte blocks through
 * writeBlockRecord and collect GoodsLot and GoodsIndex entries along the way. writeGoodsLotFile
 * and writeGoodsIndexFile sort those entries and write them as separate files once the goods file
 * is closed. get_BillFile and get_BaseFile instead assemble a header, a table of fixed-size
 * entries and a field area in memory, rebase the entry offsets, and write all three together;
 * every integer is stored high byte first, and settings in DBAccess.EAI.ClsGlobal shape what is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DBAccess.EAI;
using Boundary.EAI;
namespace Control.DORREVIK
{
    /// <summary>
    /// 查询信息数据封装包
    /// </summary>
    public class ClsDataQueryControl : ClsDataOPJointControl
    {
        /// <summary>
        /// 文件分块大小
        /// </summary>
        private const int BLOCKSIZE = 4096;

        #region 实时查询
        /// <summary>
        /// 查询商品信息并写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getconGoodsChar3X7(bool isLocal, byte[] data, int start, string barcode, string selfID, string shopCode, int isBlurQuery, bool isWIFI)
        {
            // Delegates to the shared goods lookup with withLot false, so each match is encoded by
            // ReturnGoodsInfo4 rather than its lot-count variant.
            return getconGoodsCharX7(isLocal, data, start, barcode, selfID, shopCode, isBlurQuery, isWIFI, false);
        }

        /// <summary>
        /// 查询商品信息(含批次数)并写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getconGoodsChar3X7Lot(bool isLocal, byte[] data, int start, string barcode, string selfID, string shopCode, int isBlurQuery, bool isWIFI)
        {
            // Runs the same lookup as getconGoodsChar3X7. The only difference is withLot true,
            // which selects ReturnGoodsInfo4Lot for each match.
            return getconGoodsCharX7(isLocal, data, start, barcode, selfID, shopCode, isBlurQuery, isWIFI, true);
        }

        /// <summary>
        /// Looks up goods and appends one entry per matching row to data, returning the new write
        /// position; when nothing matches, start comes back unchanged. The first lookup passes
        /// barcode and then selfID. In blur or WIFI mode an empty result is retried with the two
        /// swapped, so a code entered in either field can still match. Non-WIFI replies stop after
        /// 15 rows or once pos reaches 720; WIFI replies stop after 150 rows.
        /// </summary>
        private int getconGoodsCharX7(bool isLocal, byte[] data, int start, string barcode, string selfID, string shopCode, int isBlurQuery, bool isWIFI, bool withLot)
        {
            int pos = start;
            string itemNo, goodsBarcode, goodsName, spec, unit;
            string productDate = string.Empty;
            string remark = string.Empty;
            double stockQty, inPrice, outPrice, outPrice2, swap;
            int lotCount;
            int flag;
            int count = 0;
            // getDBconGoods is a base-class method. shopCode goes into its third argument slot,
            // which getconGoodsChar3 fills with a stock code instead.
            DataTable dtbl = getDBconGoods(barcode, selfID, shopCode, isLocal);
            // The swapped retry runs only for blur queries or WIFI requests. An ordinary exact
            // query that finds nothing returns start.
            if (isBlurQuery == 1 || isWIFI)
            {
                if (dtbl == null || dtbl.Rows.Count == 0)
                    dtbl = getDBconGoods(selfID, barcode, shopCode, isLocal);
            }
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    itemNo = getRowString(row, "item_no");
                    goodsBarcode = getRowString(row, "barcode");
                    goodsName = getRowString(row, "goodsname");
                    spec = getRowString(row, "spec");
                    unit = getRowString(row, "unit");
                    // When ClsGlobal.isShowStockqty is off, the same call is still made, with zero
                    // in place of the stock. Cost price is handled the same way through
                    // isShowInPrice.
                    stockQty = getRowDouble(row, "stock_qty");
                    if (!DBAccess.EAI.ClsGlobal.isShowStockqty)
                        stockQty = 0;
                    inPrice = getRowDouble(row, "inprice");
                    if (!DBAccess.EAI.ClsGlobal.isShowInPrice)
                        inPrice = 0;
                    outPrice = getRowDouble(row, "outprice");
                    outPrice2 = getRowDouble(row, "outprice2");
                    // With defaultShowSaleType 1 the two sale prices trade places. For example,
                    // outprice 10 and outprice2 8 go out as 8 then 10.
                    if (DBAccess.EAI.ClsGlobal.defaultShowSaleType == 1)
                    {
                        swap = outPrice2;
                        outPrice2 = outPrice;
                        outPrice = swap;
                    }
                    // Product date and remark are trimmed only for remote data; local values are
                    // passed as read.
                    if (row["ProductDate"] != null)
                    {
                        productDate = row["ProductDate"].ToString();
                        if (!isLocal)
                            productDate = productDate.Trim();
                    }
                    if (row["remark"] != null)
                    {
                        remark = row["remark"].ToString();
                        if (!isLocal)
                            remark = remark.Trim();
                    }
                    // This variant always marks entries with flag 128, whereas getconGoodsChar3
                    // sets the flag only when remark is "1".
                    flag = 128;
                    // An empty lotcount cell gives zero. A non-numeric cell makes int.Parse throw,
                    // and nothing in this method catches it.
                    if (row["lotcount"] != null && row["lotcount"].ToString().Length > 0)
                        lotCount = int.Parse(row["lotcount"].ToString());
                    else
                        lotCount = 0;

                    // With blur off and both codes empty, rows still count toward the limit but no
                    // entry is written.
                    if (isBlurQuery == 1 || barcode.Length > 0 || selfID.Length > 0)
                    {
                        if (withLot)
                            pos = ClsRealTimeControl.ReturnGoodsInfo4Lot(data, pos, itemNo, goodsBarcode, goodsName, spec, unit, stockQty, inPrice, outPrice, outPrice2, productDate, remark, lotCount, flag);
                        else
                            pos = ClsRealTimeControl.ReturnGoodsInfo4(data, pos, itemNo, goodsBarcode, goodsName, spec, unit, stockQty, inPrice, outPrice, outPrice2, productDate, remark, lotCount, flag);
                    }
                    // count includes rows that were not written. pos is an absolute index that
                    // includes start and is checked after each write, so the last entry may run
                    // past 720 by up to one entry's length.
                    count++;
                    if (!isWIFI)
                    {
                        if (count >= 15 || pos >= 720)
                            break;
                    }
                    else if (count >= 150)
                    {
                        break;
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// 按仓库查询商品信息并写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getconGoodsChar3(bool isLocal, byte[] data, int start, string barcode, string selfID, int isBlurQuery, string stock, bool isWIFI)
        {
            // Uses the same lookup and swapped retry as getconGoodsCharX7, but filters by stock
            // instead of shop and encodes with ReturnGoodsInfo3, which takes no product date or
            // remark. The flag depends on the remark, and a WIFI request writes rows even when
            // both codes are empty.
            int pos = start;
            string itemNo, goodsBarcode, goodsName, spec, unit;
            string remark = string.Empty;
            double stockQty, inPrice, outPrice, outPrice2, swap;
            int lotCount;
            int flag;
            int count = 0;
            DataTable dtbl = getDBconGoods(barcode, selfID, stock, isLocal);
            if (isBlurQuery == 1 || isWIFI)
            {
                if (dtbl == null || dtbl.Rows.Count == 0)
                    dtbl = getDBconGoods(selfID, barcode, stock, isLocal);
            }
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    itemNo = getRowString(row, "item_no");
                    goodsBarcode = getRowString(row, "barcode");
                    goodsName = getRowString(row, "goodsname");
                    spec = getRowString(row, "spec");
                    unit = getRowString(row, "unit");
                    stockQty = getRowDouble(row, "stock_qty");
                    if (!DBAccess.EAI.ClsGlobal.isShowStockqty)
                        stockQty = 0;
                    inPrice = getRowDouble(row, "inprice");
                    if (!DBAccess.EAI.ClsGlobal.isShowInPrice)
                        inPrice = 0;
                    outPrice = getRowDouble(row, "outprice");
                    outPrice2 = getRowDouble(row, "outprice2");
                    if (DBAccess.EAI.ClsGlobal.defaultShowSaleType == 1)
                    {
                        swap = outPrice2;
                        outPrice2 = outPrice;
                        outPrice = swap;
                    }
                    if (row["remark"] != null)
                    {
                        remark = row["remark"].ToString();
                        if (!isLocal)
                            remark = remark.Trim();
                    }
                    // flag is 128 only when the remark equals "1" (trimmed for remote data, as
                    // read for local); otherwise it is 0.
                    flag = remark.Equals("1") ? 128 : 0;
                    if (row["lotcount"] != null && row["lotcount"].ToString().Length > 0)
                        lotCount = int.Parse(row["lotcount"].ToString());
                    else
                        lotCount = 0;

                    // Unlike the X7 variant, a WIFI request writes rows even when barcode and
                    // selfID are both empty.
                    if (isBlurQuery == 1 || isWIFI || barcode.Length > 0 || selfID.Length > 0)
                    {
                        pos = ClsRealTimeControl.ReturnGoodsInfo3(data, pos, itemNo, goodsBarcode, goodsName, spec, unit, stockQty, inPrice, outPrice, outPrice2, lotCount, flag);
                    }
                    count++;
                    if (!isWIFI)
                    {
                        // Only the row count limits non-WIFI replies here; there is no 720-byte
                        // check.
                        if (count >= 15)
                            break;
                    }
                    else if (count >= 150)
                    {
                        break;
                    }
                }
            }
            return pos;
        }

        /// <summary>
        /// 查询单据明细并写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getconBillsChar(bool isLocal, byte[] data, int start, string bill, string barcode, string selfID, string stock, bool isWIFI)
        {
            // Reads the lines of a bill, optionally narrowed by barcode, selfID and stock. Each
            // line is appended as a ReturnGoodsInfo3 entry with flag 0, carrying the line quantity
            // in the stock position. Non-WIFI replies stop at 15 rows; WIFI replies have no row
            // limit in this method.
            int pos = start;
            string goodsID, goodsBarcode, goodsName, spec, unit;
            double qty, inPrice, outPrice, outPrice2;
            int lotCount;
            int count = 0;
            DataTable dtbl = getDBconBills(bill, barcode, selfID, stock, isLocal);
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    goodsID = getRowString(row, "goodsID");
                    goodsBarcode = getRowString(row, "barcode");
                    goodsName = getRowString(row, "goodsname");
                    spec = getRowString(row, "spec");
                    // Bill rows use the column names goodsID and units, not item_no and unit as
                    // the goods queries do.
                    unit = getRowString(row, "units");
                    qty = getRowDouble(row, "qty");
                    inPrice = getRowDouble(row, "inprice");
                    outPrice = getRowDouble(row, "outprice");
                    outPrice2 = getRowDouble(row, "outprice2");
                    if (row["lotcount"] != null && row["lotcount"].ToString().Length > 0)
                        lotCount = int.Parse(row["lotcount"].ToString());
                    else
                        lotCount = 0;

                    // Only one identifying code is sent. A barcode query returns goodsID with an
                    // empty barcode, and a selfID query returns the barcode with an empty goodsID.
                    // With both empty, no entry is written, although count still rises.
                    if (barcode.Length > 0)
                        pos = ClsRealTimeControl.ReturnGoodsInfo3(data, pos, goodsID, string.Empty, goodsName, spec, unit, qty, inPrice, outPrice, outPrice2, lotCount, 0);
                    else if (selfID.Length > 0)
                        pos = ClsRealTimeControl.ReturnGoodsInfo3(data, pos, string.Empty, goodsBarcode, goodsName, spec, unit, qty, inPrice, outPrice, outPrice2, lotCount, 0);
                    count++;
                    if (!isWIFI && count >= 15)
                        break;
                }
            }
            return pos;
        }

        /// <summary>
        /// 查询商品批次并写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getconLotsChar(bool isLocal, byte[] data, int start, string barcode, string selfID, string stock, bool isWIFI)
        {
            // Appends one ReturnLotInfo2 entry per lot row for the goods given by barcode or
            // selfID in stock. Non-WIFI replies stop at 15 lots.
            int pos = start;
            string lotNo, productDate, expireDate;
            double stockQty;
            int count = 0;
            DataTable dtbl = getDBconLots(barcode, selfID, stock, isLocal);
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    lotNo = getRowString(row, "lotno");
                    productDate = getRowString(row, "ProductDate");
                    expireDate = getRowString(row, "ExpirDate");
                    // With ProcessLotDateLine set, dashes are removed from both dates, so a value
                    // shaped YYYY-MM-DD becomes YYYYMMDD. Otherwise the dates are sent as read and
                    // trimmed.
                    if (DBAccess.EAI.ClsGlobal.ProcessLotDateLine)
                    {
                        productDate = productDate.Replace("-", "");
                        expireDate = expireDate.Replace("-", "");
                    }
                    stockQty = getRowDouble(row, "stock_qty");
                    pos = ClsRealTimeControl.ReturnLotInfo2(data, pos, lotNo, productDate, expireDate, stockQty);
                    count++;
                    if (!isWIFI && count >= 15)
                        break;
                }
            }
            return pos;
        }

        /// <summary>
        /// 各类型采集记录数写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getRecordChar(byte[] data, int start, bool isLocal)
        {
            // Calls getconBarcodeCount with type -1 and empty filters. It then uses
            // DataTable.Select to pick the count for each DataType from 0 to 4, writing five
            // 4-byte values, 20 bytes in all.
            DataTable dtbl = getconBarcodeCount(-1, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, isLocal);
            int pos = start;
            int qty;
            DataRow[] rows;
            for (int dataType = 0; dataType < 5; dataType++)
            {
                rows = dtbl.Select("DataType=" + dataType);
                qty = 0;
                // A type with no row is written as 0. When several rows match, only the first is
                // used.
                if (rows.Length != 0)
                    qty = int.Parse(rows[0]["qty"].ToString());
                // Each division followed by a byte cast keeps the low byte of the quotient in an
                // unchecked context, so the count is stored high byte first. For example, 70000
                // (0x00011170) becomes 0, 1, 17, 112.
                data[pos] = (byte)(qty / 16777216);
                data[pos + 1] = (byte)(qty / 65536);
                data[pos + 2] = (byte)(qty / 256);
                data[pos + 3] = (byte)(qty % 256);
                pos += 4;
            }
            return pos;
        }

        /// <summary>
        /// 指定类型的采集记录统计写入返回数据包
        /// </summary>
        /// <returns>数据包写入后的位置</returns>
        public int getTypeRecordChar(byte[] data, int start, byte ntype, string barcode, string starttime, string endtime, string selfID, string lotNo, bool isLocal)
        {
            // Writes two 4-byte integers taken from the first row of the getconBarcodeCount result
            // for type ntype and the given filters. Column 0 is written as is and column 1
            // multiplied by 100. A null or empty table, or an empty cell, gives 0 for that value.
            DataTable dtbl = getconBarcodeCount(ntype, barcode, starttime, endtime, selfID, lotNo, isLocal);
            int pos = start;
            double value;
            for (int col = 0; col < 2; col++)
            {
                value = 0;
                if (dtbl != null && dtbl.Rows.Count > 0)
                {
                    if (dtbl.Rows[0][col] != null && dtbl.Rows[0][col].ToString().Length > 0)
                        value = double.Parse(dtbl.Rows[0][col].ToString());
                    // Column 1 carries two decimal places: 12.34 becomes 1233.99… after scaling,
                    // and Convert.ToInt32 rounds that to 1234.
                    if (col == 1)
                        value *= 100;
                }
                pos = putInt(data, pos, Convert.ToInt32(value));
            }
            return pos;
        }

        /// <summary>
        /// 取商品信息
        /// </summary>
        /// <returns>0-成功，-1-未找到</returns>
        public int getGoodsInfo(bool isLocal, string barcode, string selfID, string lotNo, string stock, ref string strgoodname, ref string strspec, ref string strunit, ref double stockqty, ref double inprice, ref double outprice)
        {
            // Fills the ref outputs from the first matching row only. Name, spec and unit are
            // trimmed; a numeric output keeps the caller's value when its cell is empty. Returns 0
            // when a row is found. Otherwise only strgoodname changes, to the resource text
            // rsQueryNotFind, and -1 is returned.
            DataTable dtbl = getDBGoodsinfoData(barcode, selfID, lotNo, stock, isLocal);
            if (dtbl != null && dtbl.Rows.Count > 0)
            {
                DataRow row = dtbl.Rows[0];
                if (row["cgoodsname"] != null)
                    strgoodname = row["cgoodsname"].ToString().Trim();
                if (row["cspec"] != null)
                    strspec = row["cspec"].ToString().Trim();
                if (row["cunits"] != null)
                    strunit = row["cunits"].ToString().Trim();
                if (row["famount"] != null && row["famount"].ToString().Length > 0)
                    stockqty = double.Parse(row["famount"].ToString());
                if (row["finprice"] != null && row["finprice"].ToString().Length > 0)
                    inprice = double.Parse(row["finprice"].ToString());
                if (row["foutprice_1"] != null && row["foutprice_1"].ToString().Length > 0)
                    outprice = double.Parse(row["foutprice_1"].ToString());
                return 0;
            }
            strgoodname = BRATENO.Properties.Resources.rsQueryNotFind;
            return -1;
        }
        #endregion

        #region 生成PDA商品文件及索引
        /// <summary>
        /// 生成商品文件、批次文件及商品编码索引文件
        /// </summary>
        /// <returns>记录数：返回大于等于0表示成功，否则失败。</returns>
        public int getGoodsFileIndex3(bool isLocal, string stock, string filepathname, string filePathNameIndex, string filepathnameLot)
        {
            // Writes three files from one goods query: the goods file here, then the lot file and
            // item-number index from lists gathered during the loop. Only adjacent rows with the
            // same barcode and item number share a goods record, and every row becomes a lot
            // entry. Returns -1 if the query yields no table, -2 if writing any file fails, and
            // otherwise the number of rows read, duplicates included.
            DataTable dtbl = getDatas(ClsFileFormatControl.FILEGOODS, string.Empty, getSelectField(), DBAccess.EAI.ClsGlobal.SelectDataTypeValue, stock, isLocal);
            if (dtbl == null)
                return -1;
            Encoding fileEncoding = Encoding.Default;
            // Old files are removed first, and deleteFile ignores any failure. The goods file is
            // created now; the lot and index files are created only after the loop.
            deleteFile(filepathname);
            FileStream fs = new FileStream(filepathname, FileMode.Create);
            deleteFile(filePathNameIndex);
            List<GoodsIndex> indexList = new List<GoodsIndex>();
            deleteFile(filepathnameLot);
            List<GoodsLot> lotList = new List<GoodsLot>();

            byte[] buffer = new byte[1024];
            byte[] tmp;
            int pos = 0;
            int barcodeLenPos = 0, itemNoLenPos = 0, nameLenPos = 0, specLenPos = 0;
            double stockQty = 0, inPrice = 0, outPrice = 0, outPrice2 = 0, swap;
            string barcode, itemNo, goodsName, spec, unit, lotNo, productDate, expireDate, remark;
            int flag = 0;
            int specUnitLen = 0;
            int itemNoLen = 0;
            // blockUsed, blockNo and fileOffset track the write position in the goods file and
            // change only inside writeBlockRecord. fileOffset is the absolute offset of the next
            // byte to be written.
            int blockUsed = 0;
            int blockNo = 0;
            int fileOffset = 0;
            string lastBarcode = string.Empty;
            string lastItemNo = string.Empty;
            int barcodeOffset = 0;
            // itemIndex numbers goods records from 1 in write order. Lot entries carry it so each
            // lot can be tied to its goods record.
            int itemIndex = 0;
            bool isNewGoods;
            // Names are cut to nameMaxLen bytes. The limit is 36 by default,
            // ClsGlobal.defaultGoodsNameLen when that is positive, and 60 when isOtherLanguage is
            // set; that setting also switches name, spec and unit to ISO-8859-1.
            int nameMaxLen = 36;
            if (DBAccess.EAI.ClsGlobal.defaultGoodsNameLen > 0)
                nameMaxLen = DBAccess.EAI.ClsGlobal.defaultGoodsNameLen;
            Encoding nameEncoding = Encoding.Default;
            if (DBAccess.EAI.ClsGlobal.isOtherLanguage)
            {
                nameMaxLen = 60;
                nameEncoding = Encoding.GetEncoding("iso-8859-1");
            }
            try
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    pos = 0;
                    Array.Clear(buffer, 0, buffer.Length);
                    stockQty = 0;
                    inPrice = 0;
                    outPrice = 0;
                    outPrice2 = 0;
                    // getFieldValue trims only remote data, so local values keep any surrounding
                    // spaces. That includes the comparisons with lastBarcode and lastItemNo below.
                    barcode = getFieldValue(row, "barcode", isLocal);
                    itemNo = getFieldValue(row, "item_no", isLocal);
                    lotNo = getFieldValue(row, "lotno", isLocal);
                    goodsName = getFieldValue(row, "goodsname", isLocal);
                    spec = getFieldValue(row, "spec", isLocal);
                    unit = getFieldValue(row, "unit", isLocal);
                    productDate = getFieldValue(row, "ProductDate", isLocal);
                    expireDate = getFieldValue(row, "ExpirDate", isLocal);
                    if (DBAccess.EAI.ClsGlobal.ProcessLotDateLine)
                    {
                        productDate = productDate.Replace("-", "");
                        expireDate = expireDate.Replace("-", "");
                    }
                    remark = getFieldValue(row, "remark", isLocal);
                    flag = 128;
                    // Money and stock are scaled by 100 and later rounded by Convert.ToInt32, so
                    // 12.5 becomes 1250. A value above about 21474836.47 overflows Int32, throws,
                    // and ends the build with -2.
                    stockQty = getRowDouble(row, "stock_qty") * 100;
                    if (!DBAccess.EAI.ClsGlobal.isShowStockqty)
                        stockQty = 0;
                    inPrice = getRowDouble(row, "inprice") * 100;
                    if (!DBAccess.EAI.ClsGlobal.isShowInPrice)
                        inPrice = 0;
                    outPrice = getRowDouble(row, "outprice") * 100;
                    outPrice2 = getRowDouble(row, "outprice2") * 100;
                    // This swap is written in the opposite order from the query methods but has
                    // the same effect: the two sale prices exchange slots.
                    if (DBAccess.EAI.ClsGlobal.defaultShowSaleType == 1)
                    {
                        swap = outPrice;
                        outPrice = outPrice2;
                        outPrice2 = swap;
                    }

                    // A row starts a new goods record unless both barcode and item number equal
                    // those of the last record written. The lot entry is added either way, so
                    // every lot row of a goods carries the same itemIndex.
                    isNewGoods = !(barcode.Equals(lastBarcode) && itemNo.Equals(lastItemNo));
                    if (isNewGoods)
                        itemIndex++;
                    lotList.Add(new GoodsLot(itemNo, lotNo, stockQty, itemIndex, productDate, expireDate));
                    // A repeated goods row contributes only its lot entry; its prices and names
                    // are not written again.
                    if (!isNewGoods)
                        continue;

                    //记录头：字段长度
                    itemNoLenPos = pos;
                    // The header is 28 bytes: four length bytes (item number, barcode, name, spec
                    // plus unit), then itemIndex, barcodeOffset, inPrice, outPrice, outPrice2 and
                    // stock as 4-byte integers. The length bytes start as character counts. Each
                    // present field's length byte is then overwritten with its encoded length plus
                    // one. For lengths under 128, the item-number byte keeps bit 7 set through the
                    // XOR with flag 128.
                    buffer[pos++] = (byte)(flag ^ itemNo.Length);
                    barcodeLenPos = pos;
                    buffer[pos++] = (byte)barcode.Length;
                    nameLenPos = pos;
                    buffer[pos++] = (byte)goodsName.Length;
                    specLenPos = pos;
                    buffer[pos++] = (byte)(unit.Length + spec.Length);
                    pos = putInt(buffer, pos, itemIndex);
                    // barcodeOffset takes the value of fileOffset whenever the barcode changes.
                    // Consecutive records that share a barcode but differ in item number therefore
                    // carry the same value.
                    if (!barcode.Equals(lastBarcode))
                    {
                        lastBarcode = barcode;
                        barcodeOffset = fileOffset;
                    }
                    pos = putInt(buffer, pos, barcodeOffset);
                    pos = putInt(buffer, pos, Convert.ToInt32(inPrice));
                    pos = putInt(buffer, pos, Convert.ToInt32(outPrice));
                    pos = putInt(buffer, pos, Convert.ToInt32(outPrice2));
                    pos = putInt(buffer, pos, Convert.ToInt32(stockQty));

                    //字段内容
                    if (barcode.Length > 0)
                        pos = putField(buffer, pos, barcodeLenPos, fileEncoding.GetBytes(barcode));
                    // The item number is written with a zero terminator, and its length byte is
                    // rewritten as 128 XOR (bytes + 1), so "A12" gives 0x84. itemNoLen keeps the
                    // plain byte count for the index.
                    if (itemNo.Length > 0)
                    {
                        tmp = fileEncoding.GetBytes(itemNo);
                        buffer[itemNoLenPos] = (byte)(flag ^ (tmp.Length + 1));
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        buffer[pos++] = 0;
                        itemNoLen = tmp.Length;
                    }
                    else
                        itemNoLen = 0;
                    // Name bytes beyond nameMaxLen are dropped. The length byte then counts the
                    // kept bytes plus the terminator, so a 40-byte name under the default limit of
                    // 36 gives 37.
                    if (goodsName.Length > 0)
                    {
                        tmp = nameEncoding.GetBytes(goodsName);
                        int nameLen = Math.Min(tmp.Length, nameMaxLen);
                        buffer[nameLenPos] = (byte)(nameLen + 1);
                        pos = putBytes(buffer, pos, tmp, nameLen);
                        buffer[pos++] = 0;
                    }
                    // Spec and unit are always written, even when empty, as spec, a tab, unit and
                    // a zero. The length byte counts everything except the zero, plus one. For
                    // example, "500ml" and "box" give 5+1+3+1 = 10, and two empty values give 2.
                    tmp = nameEncoding.GetBytes(spec);
                    pos = putBytes(buffer, pos, tmp, tmp.Length);
                    specUnitLen = tmp.Length;
                    buffer[pos++] = 0x09;
                    specUnitLen++;
                    tmp = nameEncoding.GetBytes(unit);
                    pos = putBytes(buffer, pos, tmp, tmp.Length);
                    specUnitLen += tmp.Length;
                    buffer[specLenPos] = (byte)(specUnitLen + 1);
                    buffer[pos++] = 0;

                    // Both last values are updated only after a record is built, so the duplicate
                    // test always compares against the last goods record written.
                    lastItemNo = itemNo;
                    lastBarcode = barcode;
                    // After writeBlockRecord, fileOffset points just past this record. fileOffset
                    // - pos is therefore where the record actually starts, even if the block was
                    // padded first, and that start goes into the index.
                    writeBlockRecord(fs, buffer, pos, ref blockUsed, ref blockNo, ref fileOffset);
                    // Goods with an empty item number are written to the goods file but never
                    // indexed.
                    if (itemNoLen > 0)
                        indexList.Add(new GoodsIndex(itemNo, itemNoLen, fileOffset - pos));
                }
            }
            catch (Exception err)
            {
                // On any exception the error is logged and -2 returned. The finally block still
                // closes the goods file, and the lot and index files are not written.
                logWriteError(err);
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }

            // The lists are complete only after the loop, so these two files are written here. If
            // either fails, -2 is returned, and the goods file already written stays on disk.
            if (writeGoodsLotFile(filepathnameLot, lotList, fileEncoding) < 0)
                return -2;
            if (writeGoodsIndexFile(filePathNameIndex, indexList, fileEncoding) < 0)
                return -2;
            // The count is of query rows, so it can exceed the number of goods records.
            return dtbl.Rows.Count;
        }

        /// <summary>
        /// 生成商品文件(含生产日期、备注)及商品编码索引文件
        /// </summary>
        /// <returns>记录数：返回大于等于0表示成功，否则失败。</returns>
        public int getGoodsFileIndex4X7(bool isLocal, string stock, string filepathname, string filePathNameIndex, string shopcode)
        {
            // Builds the goods file and item-number index like getGoodsFileIndex3, but without
            // lots. Repeated adjacent goods rows are skipped entirely, and records carry spec,
            // unit, product date and remark as separate fields in place of itemIndex. Returns -1
            // without a table, -2 on any write failure, and otherwise the number of rows read.
            DataTable dtbl = getDatas(ClsFileFormatControl.FILEGOODS, string.Empty, getSelectField(), DBAccess.EAI.ClsGlobal.SelectDataTypeValue, stock, isLocal);
            if (dtbl == null)
                return -1;
            Encoding fileEncoding = Encoding.Default;
            deleteFile(filepathname);
            FileStream fs = new FileStream(filepathname, FileMode.Create);
            deleteFile(filePathNameIndex);
            List<GoodsIndex> indexList = new List<GoodsIndex>();

            byte[] buffer = new byte[1024];
            byte[] tmp;
            int pos = 0;
            int barcodeLenPos, itemNoLenPos, nameLenPos, specLenPos, unitLenPos, dateLenPos, remarkLenPos;
            double stockQty = 0, inPrice = 0, outPrice = 0, outPrice2 = 0, swap;
            string barcode, itemNo, goodsName, spec, unit, lotNo, productDate, expireDate, remark;
            int flag = 0;
            int itemNoLen = 0;
            int blockUsed = 0;
            int blockNo = 0;
            int fileOffset = 0;
            string lastBarcode = string.Empty;
            string lastItemNo = string.Empty;
            int barcodeOffset = 0;
            int nameMaxLen = 36;
            if (DBAccess.EAI.ClsGlobal.defaultGoodsNameLen > 0)
                nameMaxLen = DBAccess.EAI.ClsGlobal.defaultGoodsNameLen;
            // Here isOtherLanguage only raises the name limit to 60. All text stays in
            // Encoding.Default, unlike in getGoodsFileIndex3.
            if (DBAccess.EAI.ClsGlobal.isOtherLanguage)
                nameMaxLen = 60;
            try
            {
                foreach (DataRow row in dtbl.Rows)
                {
                    pos = 0;
                    Array.Clear(buffer, 0, buffer.Length);
                    stockQty = 0;
                    inPrice = 0;
                    outPrice = 0;
                    outPrice2 = 0;
                    barcode = getFieldValue(row, "barcode", isLocal);
                    itemNo = getFieldValue(row, "item_no", isLocal);
                    lotNo = getFieldValue(row, "lotno", isLocal);
                    goodsName = getFieldValue(row, "goodsname", isLocal);
                    spec = getFieldValue(row, "spec", isLocal);
                    unit = getFieldValue(row, "unit", isLocal);
                    productDate = getFieldValue(row, "ProductDate", isLocal);
                    expireDate = getFieldValue(row, "ExpirDate", isLocal);
                    if (DBAccess.EAI.ClsGlobal.ProcessLotDateLine)
                    {
                        productDate = productDate.Replace("-", "");
                        expireDate = expireDate.Replace("-", "");
                    }
                    remark = getFieldValue(row, "remark", isLocal);
                    flag = 128;
                    stockQty = getRowDouble(row, "stock_qty") * 100;
                    if (!DBAccess.EAI.ClsGlobal.isShowStockqty)
                        stockQty = 0;
                    inPrice = getRowDouble(row, "inprice") * 100;
                    if (!DBAccess.EAI.ClsGlobal.isShowInPrice)
                        inPrice = 0;
                    outPrice = getRowDouble(row, "outprice") * 100;
                    outPrice2 = getRowDouble(row, "outprice2") * 100;
                    if (DBAccess.EAI.ClsGlobal.defaultShowSaleType == 1)
                    {
                        swap = outPrice;
                        outPrice = outPrice2;
                        outPrice2 = swap;
                    }

                    // Only the first of several adjacent rows with the same barcode and item
                    // number is written. The others produce nothing and leave lastBarcode and
                    // lastItemNo unchanged.
                    if (barcode.Equals(lastBarcode) && itemNo.Equals(lastItemNo))
                        continue;

                    //记录头：字段长度
                    itemNoLenPos = pos;
                    // The header is 28 bytes: seven length bytes (item number, barcode, name,
                    // spec, unit, product date, remark), one zero byte, then barcodeOffset,
                    // inPrice, outPrice, outPrice2 and stock as 4-byte integers. Each present
                    // field's length byte is rewritten as its encoded length plus one, and the
                    // item-number byte is XORed with 128.
                    buffer[pos++] = (byte)(flag ^ itemNo.Length);
                    barcodeLenPos = pos;
                    buffer[pos++] = (byte)barcode.Length;
                    nameLenPos = pos;
                    buffer[pos++] = (byte)goodsName.Length;
                    specLenPos = pos;
                    buffer[pos++] = (byte)spec.Length;
                    unitLenPos = pos;
                    buffer[pos++] = (byte)unit.Length;
                    dateLenPos = pos;
                    buffer[pos++] = (byte)productDate.Length;
                    remarkLenPos = pos;
                    buffer[pos++] = (byte)remark.Length;
                    // This zero byte brings the seven length bytes up to eight, so the integers
                    // that follow start at offset 8.
                    buffer[pos++] = 0;
                    if (!barcode.Equals(lastBarcode))
                    {
                        lastBarcode = barcode;
                        barcodeOffset = fileOffset;
                    }
                    pos = putInt(buffer, pos, barcodeOffset);
                    pos = putInt(buffer, pos, Convert.ToInt32(inPrice));
                    pos = putInt(buffer, pos, Convert.ToInt32(outPrice));
                    pos = putInt(buffer, pos, Convert.ToInt32(outPrice2));
                    pos = putInt(buffer, pos, Convert.ToInt32(stockQty));

                    //字段内容
                    if (barcode.Length > 0)
                        pos = putField(buffer, pos, barcodeLenPos, fileEncoding.GetBytes(barcode));
                    if (itemNo.Length > 0)
                    {
                        tmp = fileEncoding.GetBytes(itemNo);
                        buffer[itemNoLenPos] = (byte)(flag ^ (tmp.Length + 1));
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        buffer[pos++] = 0;
                        itemNoLen = tmp.Length;
                    }
                    else
                        itemNoLen = 0;
                    if (goodsName.Length > 0)
                    {
                        tmp = fileEncoding.GetBytes(goodsName);
                        int nameLen = Math.Min(tmp.Length, nameMaxLen);
                        buffer[nameLenPos] = (byte)(nameLen + 1);
                        pos = putBytes(buffer, pos, tmp, nameLen);
                        buffer[pos++] = 0;
                    }
                    // Unlike getGoodsFileIndex3, spec and unit are separate zero-terminated
                    // fields. Each is skipped when empty, leaving its length byte at 0.
                    if (spec.Length > 0)
                        pos = putField(buffer, pos, specLenPos, fileEncoding.GetBytes(spec));
                    if (unit.Length > 0)
                        pos = putField(buffer, pos, unitLenPos, fileEncoding.GetBytes(unit));
                    if (productDate.Length > 0)
                        pos = putField(buffer, pos, dateLenPos, fileEncoding.GetBytes(productDate));
                    if (remark.Length > 0)
                        pos = putField(buffer, pos, remarkLenPos, fileEncoding.GetBytes(remark));

                    lastItemNo = itemNo;
                    lastBarcode = barcode;
                    // As in getGoodsFileIndex3, fileOffset - pos is the start of the record just
                    // written, allowing for any block padding.
                    writeBlockRecord(fs, buffer, pos, ref blockUsed, ref blockNo, ref fileOffset);
                    if (itemNoLen > 0)
                        indexList.Add(new GoodsIndex(itemNo, itemNoLen, fileOffset - pos));
                }
            }
            catch (Exception err)
            {
                logWriteError(err);
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }

            // This variant produces no lot file; only the index is written, after the goods file
            // is closed.
            if (writeGoodsIndexFile(filePathNameIndex, indexList, fileEncoding) < 0)
                return -2;
            return dtbl.Rows.Count;
        }

        /// <summary>
        /// 生成商品批次文件
        /// </summary>
        /// <returns>0-成功，-2-失败</returns>
        private static int writeGoodsLotFile(string filepathnameLot, List<GoodsLot> lotList, Encoding encoding)
        {
            // Sorts lot entries by itemIndex, then by lot-number length, then by lot number, and
            // writes one record per distinct item and lot pair, summing the stock of duplicates.
            // Each record holds 0xD0 and a field-length byte, then itemIndex, itemOffset and stock
            // as 4-byte integers. After those come lot number, tab, product date, tab, expire date
            // and a zero.
            FileStream fs = new FileStream(filepathnameLot, FileMode.Create, FileAccess.ReadWrite);
            lotList.Sort(0, lotList.Count, new LotComparer());
            byte[] buffer = new byte[1024];
            byte[] tmp;
            int pos = 0;
            int qtyPos = 0;
            int lotLenPos;
            int fieldLen;
            int blockUsed = 0;
            int blockNo = 0;
            int fileOffset = 0;
            int itemIndex = 0;
            int lastItemIndex = -1;
            int itemOffset = 0;
            string lotNo = string.Empty;
            string lastLotNo = string.Empty;
            string productDate = string.Empty;
            string expireDate = string.Empty;
            double stockQty = 0;
            try
            {
                // The loop runs one step past the end. That extra pass, with n equal to Count,
                // only flushes the record still in the buffer.
                for (int n = 0; n <= lotList.Count; n++)
                {
                    if (n < lotList.Count)
                    {
                        lotNo = lotList[n].strlotno;
                        itemIndex = lotList[n].nitemindex;
                        productDate = lotList[n].strProductDate;
                        expireDate = lotList[n].strExpireDate;
                    }
                    // A pending record is written when the item changes, when the lot changes, or
                    // at the end. On the first pass lastItemIndex is -1, so this branch runs with
                    // pos 0 and writes nothing.
                    if (n == lotList.Count || itemIndex != lastItemIndex || (!lotNo.Equals(lastLotNo) && pos > 0))
                    {
                        if (pos > 0)
                            writeBlockRecord(fs, buffer, pos, ref blockUsed, ref blockNo, ref fileOffset);
                        if (n == lotList.Count)
                            break;
                    }
                    // When the item and lot match the buffered record, the stock is added and
                    // rewritten in place at qtyPos. For example, entries of 300 and 200 (already
                    // scaled by 100) leave 500. Dates from later duplicates are not written; the
                    // first entry's dates stay.
                    if (itemIndex == lastItemIndex && lotNo.Equals(lastLotNo))
                    {
                        //同商品同批次：累加库存
                        stockQty += lotList[n].nstockqty;
                        putInt(buffer, qtyPos, Convert.ToInt32(stockQty));
                    }
                    else
                    {
                        pos = 0;
                        Array.Clear(buffer, 0, buffer.Length);
                        buffer[pos++] = 0xD0;
                        lotLenPos = pos;
                        buffer[pos++] = (byte)lotNo.Length;
                        // itemOffset is taken from fileOffset when an item's first lot record
                        // starts, and every later lot record of the same item repeats it.
                        if (itemIndex != lastItemIndex)
                            itemOffset = fileOffset;
                        pos = putInt(buffer, pos, itemIndex);
                        pos = putInt(buffer, pos, itemOffset);
                        qtyPos = pos;
                        stockQty = lotList[n].nstockqty;
                        pos = putInt(buffer, pos, Convert.ToInt32(stockQty));

                        tmp = encoding.GetBytes(lotNo);
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        fieldLen = tmp.Length;
                        buffer[pos++] = 0x09;
                        fieldLen++;
                        tmp = encoding.GetBytes(productDate);
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        fieldLen += tmp.Length;
                        buffer[pos++] = 0x09;
                        fieldLen++;
                        tmp = encoding.GetBytes(expireDate);
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        fieldLen += tmp.Length;
                        buffer[pos++] = 0;
                        fieldLen++;
                        // The length byte counts the three text fields, both tabs and the
                        // terminator. Lot "A1" with two 8-character dates gives 2+1+8+1+8+1 = 21,
                        // making a 35-byte record after the 14 header bytes.
                        buffer[lotLenPos] = (byte)fieldLen;

                        lastLotNo = lotNo;
                        lastItemIndex = itemIndex;
                    }
                }
            }
            catch (Exception err)
            {
                logWriteError(err);
                // On error, -2 is returned after the finally block closes the file; whatever was
                // already written stays in it.
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }
            return 0;
        }

        /// <summary>
        /// 生成商品编码索引文件
        /// </summary>
        /// <returns>0-成功，-2-失败</returns>
        private static int writeGoodsIndexFile(string filePathNameIndex, List<GoodsIndex> indexList, Encoding encoding)
        {
            // Sorts index entries by item-number byte length and then by item number. It writes
            // one record per distinct item number, listing the goods-file offsets of every record
            // with that number. A record is 0xC0 XOR (length + 1), a count byte, the item number,
            // a zero, then one 4-byte offset per occurrence.
            FileStream fs = new FileStream(filePathNameIndex, FileMode.Create, FileAccess.ReadWrite);
            indexList.Sort(0, indexList.Count, new IndexComparer());
            byte[] buffer = new byte[1024];
            byte[] tmp;
            string itemNo = string.Empty;
            string lastItemNo = string.Empty;
            int pos = 0;
            // countPos starts at 1, the position of the count byte in every record. count holds
            // how many offsets are already in the buffer.
            int countPos = 1;
            int count = 0;
            int blockUsed = 0;
            int blockNo = 0;
            int fileOffset = 0;
            try
            {
                for (int n = 0; n <= indexList.Count; n++)
                {
                    if (n < indexList.Count)
                        itemNo = indexList[n].strGoodsNum;
                    // The buffered record is flushed when the item number changes or after the
                    // last entry. An empty lastItemNo marks the very first entry, when there is
                    // nothing to flush.
                    if (n == indexList.Count || (!itemNo.Equals(lastItemNo) && lastItemNo.Length > 0))
                    {
                        if (pos > 0)
                            writeBlockRecord(fs, buffer, pos, ref blockUsed, ref blockNo, ref fileOffset);
                        if (n == indexList.Count)
                            break;
                    }
                    // A repeated item number appends another offset and bumps the count byte. For
                    // example, "A12" at offsets 0 and 4096 gives C4 02 41 31 32 00 00 00 00 00 00
                    // 00 10 00.
                    if (itemNo.Equals(lastItemNo))
                    {
                        buffer[countPos] = (byte)(count + 1);
                        pos = putInt(buffer, pos, indexList[n].nIndex);
                        count++;
                    }
                    else
                    {
                        pos = 0;
                        count = 0;
                        Array.Clear(buffer, 0, buffer.Length);
                        tmp = encoding.GetBytes(itemNo);
                        buffer[pos++] = (byte)(0xC0 ^ (tmp.Length + 1));
                        countPos = pos;
                        buffer[pos++] = 1;
                        pos = putBytes(buffer, pos, tmp, tmp.Length);
                        buffer[pos++] = 0;
                        pos = putInt(buffer, pos, indexList[n].nIndex);
                        count++;
                        lastItemNo = itemNo;
                    }
                }
            }
            catch (Exception err)
            {
                logWriteError(err);
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }
            return 0;
        }
        #endregion

        #region 取PDA所需的基础数据文件
        /// <summary>
        /// 取PDA所需的基础数据文件
        /// </summary>
        /// <param name="filetype">1-商品，2-供方，3-客户，4-人员，5-门店</param>
        /// <param name="select_branch_no">门店编码</param>
        /// <param name="isLocal">是否本地数据库</param>
        /// <returns>基础数据表</returns>
        public DataTable get_BaseDatas(string filetype, string select_branch_no,  bool isLocal)
        {
            // Builds the query text with getlocalSQL for the local database or getDBSQL otherwise,
            // passing the same arguments to each. The text is then run through getTABLE against
            // the matching source.
            string strSql = string.Empty;
            if (isLocal)
            {
                strSql = getlocalSQL(filetype, string.Empty, string.Empty, string.Empty, select_branch_no, isLocal);
            }
            else
                strSql = getDBSQL(filetype, string.Empty, string.Empty, string.Empty, select_branch_no, isLocal);

            return getTABLE(isLocal, strSql);
        }
        #endregion

        #region 取PDA所需的基础单据文件
        /// <summary>
        /// 生成PDA单据数据文件
        /// </summary>
        /// <param name="ctype">单据类型：0-所有，1-采购入库，2－供方退货，3-物价标签，4-物价标签，5-门店 6-客户</param>
        /// <param name="filetype">文件类型</param>
        /// <param name="select_branch_no">门店ID</param>
        /// <param name="isLocal">本地数据库ID</param>
        /// <param name="path">文件路径</param>
        /// <param name="filepathname">文件名称</param>
        /// <returns>记录数：返回大于等于0表示成功，否则失败。</returns>
        public int get_BillFile(byte ctype, string filetype, string select_branch_no, bool isLocal, string path, string filepathname)
        {
            // Writes one section per run of consecutive rows with the same BillNo: a header, a
            // table of 20-byte entries, and a field area holding the entries' text. Sections
            // follow each other with no padding. Returns -1 when there is no table, -3 when the
            // old file cannot be deleted or the directory created, -2 on a write error, and
            // otherwise the number of rows.
            DataTable dtbl = get_BaseDatas(filetype, select_branch_no, isLocal);
            if (dtbl == null)
                return -1;
            try
            {
                // An existing file is deleted. Only when no file exists is the directory checked
                // and created if missing.
                if (File.Exists(filepathname))
                    File.Delete(filepathname);
                else
                    if (!Directory.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(path);
                    }
                    catch (Exception err)
                    {
                        ClsFormInfo.LogError(err);
                        ClsFormInfo.LogInfo(path);
                        return -3;
                    }
                }
            }
            catch (Exception err)
            {
                ClsFormInfo.LogError(err);
                ClsFormInfo.LogInfo(filepathname);
                return -3;
            }
            Encoding fileEncoding = Encoding.Default;
            FileStream fs = new FileStream(filepathname, FileMode.Create);

            // data holds the section header, bTemp the entry table and bItem the field area. All
            // three are cleared when a new bill starts and written together when it ends.
            byte[] data = new byte[1024];
            byte[] bTemp = new byte[20 * 40960];
            byte[] bItem = new byte[40 * 40960];
            byte[] tmpbyte1 = null;
            int fileCharLen = 0;
            int nItemRecLen = 0;
            int nItemLen = 0;
            int k = 0;
            int ntype = 0;
            int nameLenPos = 0, specLenPos = 0;
            double stockqty = 0, inPrice = 0;
            string billNo = string.Empty, billType = string.Empty, goodsName = string.Empty, spec = string.Empty, barcode = string.Empty, unit = string.Empty, itemNo = string.Empty;
            int nameMaxLen = 36;
            if (DBAccess.EAI.ClsGlobal.defaultGoodsNameLen > 0)
                nameMaxLen = DBAccess.EAI.ClsGlobal.defaultGoodsNameLen;
            int nRec = 0;
            string strBackBm = string.Empty;
            DataRow m_Data = null;
            bool isBreak = false, isNewBill = false;
            try
            {
                // The loop runs to Count inclusive, so the final pass only closes the last
                // section. With an empty table that pass writes three zero-length parts and the
                // method returns 0.
                for (int i = 0; i <= dtbl.Rows.Count; i++)
                {
                    isBreak = false; isNewBill = false;
                    if (i == dtbl.Rows.Count) 
                    {
                        isBreak = true;
                    }
                    else
                    {
                        m_Data = dtbl.Rows[i];
                        billNo = string.Empty;
                        if (m_Data["BillNo"] != null)
                        {
                            billNo = m_Data["BillNo"].ToString();
                        }
                        billType = string.Empty;
                        if (m_Data["BillType"] != null)
                            billType = m_Data["BillType"].ToString();

                        // A BillNo that differs from the previous one starts a new section. It
                        // also closes the previous section unless this is the first row, when
                        // strBackBm is still empty.
                        if (!strBackBm.Equals(billNo))
                        {
                            isNewBill = true;
                        }
                        if (!strBackBm.Equals(billNo) && strBackBm.Length>0)
                        {
                            isBreak = true;
                        }

                    }
                    if(isBreak)
                    {
                            //添加记录头
                            //记录长度
                            int itotalLen2 = fileCharLen + nItemRecLen + nItemLen;
                            // Bytes 4 to 7 receive the section's total length (header + entries +
                            // fields) and bytes 12 to 15 the entry count, both high byte first.
                            // They are filled in only now that the section is complete.
                            k = 4;
                            tmpbyte1 = BitConverter.GetBytes(itotalLen2);
                            data[k] = tmpbyte1[3];
                            data[k + 1] = tmpbyte1[2];
                            data[k + 2] = tmpbyte1[1];
                            data[k + 3] = tmpbyte1[0];
                            //记录数
                            k = 12;
                            tmpbyte1 = BitConverter.GetBytes(nRec);
                            data[k] = tmpbyte1[3];
                            data[k + 1] = tmpbyte1[2];
                            data[k + 2] = tmpbyte1[1];
                            data[k + 3] = tmpbyte1[0];

                            // Entry offsets were stored relative to the field area. Adding the
                            // header and table lengths makes them relative to the section start:
                            // with a 28-byte header and two entries (40 bytes), the first entry's
                            // 0 becomes 68.
                            int t = nItemRecLen / 20;
                            int t2 = fileCharLen + nItemRecLen;
                            for (int i1 = 0; i1 < t; i1++)
                            {
                                k = i1 * 20;
                                int t3 = (bTemp[k]) * 256 * 256 * 256 + (bTemp[k + 1]) * 256 * 256 + (bTemp[k + 2]) * 256 + bTemp[k + 3];
                                t3 += t2;
                                tmpbyte1 = System.BitConverter.GetBytes(t3);
                                bTemp[k] = tmpbyte1[3];
                                bTemp[k + 1] = tmpbyte1[2];
                                bTemp[k + 2] = tmpbyte1[1];
                                bTemp[k + 3] = tmpbyte1[0];
                            }
                            //写记录头
                            fs.Write(data, 0, fileCharLen);
                            //写记录体
                            fs.Write(bTemp, 0, nItemRecLen);
                            //写记录字段
                            fs.Write(bItem, 0, nItemLen);
                            // On the final pass, the section just written ends the file.
                            if (i == dtbl.Rows.Count) 
                            {
                                break;
                            }
                    }
                    if(isNewBill)
                    {
                            // Counters and buffers are reset so nothing from the previous bill
                            // carries into this section.
                            fileCharLen = 0;
                            nItemRecLen = 0;
                            nItemLen = 0;
                            nRec = 0;
                            //清缓冲区
                            System.Array.Clear(data, 0, data.Length);
                            System.Array.Clear(bTemp, 0, bTemp.Length);
                            System.Array.Clear(bItem, 0, bItem.Length);
                            strBackBm = billNo;
                            // A BillType of "1" or the order label shown gives section type 33;
                            // any other value gives 34. The type goes in header byte 16.
                            if (billType.Equals("1") || billType.Equals("采购订单"))//1-采购入库单
                                ntype = 33;
                            else
                                ntype = 34;//2-供方退货单
                            //文件头标志			
                            k = fileCharLen;
                            // Header layout: three 0x99 bytes, ctype, total length at bytes 4 to
                            // 7, header length at 8 and 9, two zero bytes, entry count at 12 to
                            // 15. Then come the section type, the bill number's character count,
                            // two zero bytes, and the bill-number bytes from offset 20.
                            data[k] = 0x99;
                            k++;
                            data[k] = 0x99;
                            k++;
                            data[k] = 0x99;
                            k++;
                            data[k] = ctype;
                            k++;
                            k += 6;

                            data[k] = 0x00;
                            k++;
                            data[k] = 0x00;
                            k++;
                            k += 4;

                            data[k] = (byte)ntype;
                            k++;
                            data[k] = (byte)strBackBm.Length;
                            k++;
                            data[k] = 0x00;
                            k++;
                            //保留4
                            data[k] = 0x00;
                            k++;

                            if (strBackBm.Length > 0)
                            {
                                tmpbyte1 = fileEncoding.GetBytes(strBackBm);
                                for (int j2 = 0; j2 < tmpbyte1.Length; j2++)
                                {
                                    data[k + j2] = tmpbyte1[j2];
                                }
                                k += tmpbyte1.Length;
                            }
                            // Padding with 0x90 always adds one to four bytes to reach a multiple
                            // of 4. A 6-byte bill number ends at 26 and gets 2 bytes; an 8-byte
                            // one ends at 28 and still gets 4.
                            int key1 = k % 4;
                            for (int j1 = key1; j1 < 4; j1++)
                            {
                                data[k] = 0x90;
                                k++;
                            }
                            // fileCharLen is the padded header length, stored at bytes 8 and 9 as
                            // high byte then low byte; 28 is stored as 0 and 28.
                            fileCharLen = k;
                            k = 8;
                            data[k] = (byte)(fileCharLen / 256);
                            k++;
                            data[k] = (byte)(fileCharLen % 256);
                            k++;
                    }

                    //添加关键字
                    barcode = string.Empty;
                    itemNo = string.Empty;
                    stockqty = 0;
                    inPrice = 0;
                    goodsName = string.Empty;
                    spec = string.Empty;
                    unit = string.Empty;
                    // Null cells leave the empty defaults. Stock and price are parsed with
                    // double.Parse and scaled by 100, so a non-numeric cell throws and ends the
                    // build with -2.
                    if (m_Data["barcode"] != null)
                    {
                        barcode = m_Data["barcode"].ToString();
                    }
                    if (m_Data["item_no"] != null)
                    {
                        itemNo = m_Data["item_no"].ToString();
                    }
                    if (m_Data["stock_qty"] != null && m_Data["stock_qty"].ToString().Length>0)
                    {
                        stockqty = double.Parse(m_Data["stock_qty"].ToString());
                        stockqty *= 100;
                    }
                    if (m_Data["inprice"] != null && m_Data["inprice"].ToString().Length>0)
                    {
                        inPrice = double.Parse(m_Data["inprice"].ToString());
                        inPrice *= 100;
                    }
                    if (m_Data["goodsname"] != null)
                    {
                        goodsName = m_Data["goodsname"].ToString();
                    }
                    if (m_Data["spec"] != null)
                    {
                        spec = m_Data["spec"].ToString();
                    }
                    if (m_Data["unit"] != null)
                    {
                        unit = m_Data["unit"].ToString();
                    }
                    // Each entry is 20 bytes: the offset of its fields within bItem, four 0xFF
                    // bytes, the lengths of barcode, item number, name and spec-plus-unit, then
                    // inPrice and stock as 4-byte integers.
                    k = nItemRecLen;
                    int ti = nItemLen;
                    byte[] btmp = BitConverter.GetBytes(ti);
                    bTemp[k] = btmp[3];
                    bTemp[k + 1] = btmp[2];
                    bTemp[k + 2] = btmp[1];
                    bTemp[k + 3] = btmp[0];
                    k += 4;
                    //标识字段个数
                    bTemp[k] = 0xff;
                    k++;
                    bTemp[k] = 0xff;
                    k++;
                    bTemp[k] = 0xff;
                    k++;
                    bTemp[k] = 0xff;
                    k++;
                    //关键字
                    bTemp[k] = (byte)barcode.Length;
                    k++;
                    bTemp[k] = (byte)itemNo.Length;
                    k++;
                    bTemp[k] = (byte)(goodsName.Length);
                    // The name and spec-plus-unit lengths start as character counts. Their
                    // positions are kept so they can be replaced with encoded byte counts below.
                    nameLenPos = k;
                    k++;
                    bTemp[k] = (byte)(spec.Length + unit.Length);
                    specLenPos = k;
                    k++;

                    ti = Convert.ToInt32(inPrice);
                    btmp = BitConverter.GetBytes(ti);
                    bTemp[k] = btmp[3];
                    bTemp[k + 1] = btmp[2];
                    bTemp[k + 2] = btmp[1];
                    bTemp[k + 3] = btmp[0];
                    k += 4;

                    ti = Convert.ToInt32(stockqty);
                    btmp = BitConverter.GetBytes(ti);
                    bTemp[k] = btmp[3];
                    bTemp[k + 1] = btmp[2];
                    bTemp[k + 2] = btmp[1];
                    bTemp[k + 3] = btmp[0];
                    k += 4;
                    nItemRecLen += 20;
                    //字段内容
                    k = nItemLen;
                    // Fields are appended to bItem back to back with no terminators, so the
                    // entry's length bytes are the only way to split them. The barcode and
                    // item-number length bytes stay as character counts.
                    if (barcode.Length > 0)
                    {
                        tmpbyte1 = fileEncoding.GetBytes(barcode);
                        for (int j = 0; j < tmpbyte1.Length; j++)
                        {
                            bItem[k + j] = tmpbyte1[j];
                        }
                        k += tmpbyte1.Length;
                    }

                    if (itemNo.Length > 0)
                    {
                        tmpbyte1 = fileEncoding.GetBytes(itemNo);
                        for (int j = 0; j < tmpbyte1.Length; j++)
                        {
                            bItem[k + j] = tmpbyte1[j];
                        }
                        k += tmpbyte1.Length;
                    }

                    if (goodsName.Length > 0)
                    {
                        tmpbyte1 = fileEncoding.GetBytes(goodsName);
                        // The name is cut to nameMaxLen encoded bytes, 36 by default. The length byte
                        // is replaced with the byte count actually written.
                        if (tmpbyte1.Length > nameMaxLen)
                        {
                            bTemp[nameLenPos] = (byte)nameMaxLen;
                            for (int j = 0; j < nameMaxLen; j++)
                            {
                                bItem[k + j] = tmpbyte1[j];
                            }
                            k += nameMaxLen;
                        }
                        else
                        {
                            bTemp[nameLenPos] = (byte)(tmpbyte1.Length);
                            for (int j = 0; j < tmpbyte1.Length; j++)
                            {
                                bItem[k + j] = tmpbyte1[j];
                            }
                            k += tmpbyte1.Length;
                        }

                    }

                    // Spec and unit are stored as spec, tab, unit whenever either is non-empty.
                    // The length byte becomes their byte counts plus one for the tab, so "500ml"
                    // and "box" give 9.
                    if ((spec.Length + unit.Length) > 0)
                    {

                        tmpbyte1 = fileEncoding.GetBytes(spec);
                        for (int j = 0; j < tmpbyte1.Length; j++)
                        {
                            bItem[k + j] = tmpbyte1[j];
                        }
                        k += tmpbyte1.Length;

                        int ijishu = tmpbyte1.Length;


                        bItem[k] = 0x09;
                        k++;
                        ijishu++;

                        tmpbyte1 = fileEncoding.GetBytes(unit);
                        for (int j = 0; j < tmpbyte1.Length; j++)
                        {
                            bItem[k + j] = tmpbyte1[j];
                        }
                        k += tmpbyte1.Length;
                        ijishu += tmpbyte1.Length;

                        bTemp[specLenPos] = (byte)(ijishu);
                    }
                    // nItemLen now marks where the next entry's fields start, and the next entry
                    // stores that value as its offset.
                    nItemLen = k;
                    nRec++;
                }
            }
            catch (System.Exception err)
            {
                // Errors here are logged through ClsFormInfo rather than logWriteError, and -2 is
                // returned after the file is closed.
                ClsFormInfo.LogError(err);
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }
            return dtbl.Rows.Count;
        }
        #endregion

        #region 取PDA商品/会员卡等基础数据文件
        /// <summary>
        /// 取PDA商品/会员卡等基础数据文件
        /// </summary>
        /// <param name="ctype">操作类型1-新增/修改，0-全部</param>
        /// <param name="filetype">文件类型 3-客户，4-人员，5-门店</param>
        /// <param name="select_branch_no">门店ID</param>
        /// <param name="isLocal">本地数据库ID</param>
        /// <param name="path">文件路径</param>
        /// <param name="filepathname">文件名称</param>
        /// <returns>返回行数：商品行数</returns>
        public int get_BaseFile(byte ctype, string filetype, string select_branch_no, bool isLocal, string path, string filepathname)
        {
            // This overload always passes isUSBDownload true, so no length prefix is written
            // before the header.
            return get_BaseFile(ctype, filetype, select_branch_no, isLocal, path, filepathname, true);

        }

        /// <summary>
        /// 取PDA商品/会员卡等基础数据文件
        /// </summary>
        /// <param name="ctype">操作类型1-新增/修改，0-全部</param>
        /// <param name="filetype">文件类型 3-客户，4-人员，5-门店</param>
        /// <param name="select_branch_no">门店ID</param>
        /// <param name="isLocal">本地数据库ID</param>
        /// <param name="path">文件路径</param>
        /// <param name="filepathname">文件名称</param>
        /// <returns>返回行数：商品行数</returns>
        public int get_BaseFile(byte ctype, string filetype, string select_branch_no, bool isLocal, string path, string filepathname, bool isUSBDownload)
        {

            // Writes a base-data file made of a header, 8-byte entries and a field area, in the
            // same shape as get_BillFile. Every row gets the same fixed key, so all rows form one
            // section: its header is built on the first row and it is written on the final pass.
            // Returns -1 without a table, -3 when the file or directory step fails, -2 on a write
            // error, and otherwise the number of rows.
            DataTable dtbl = get_BaseDatas(filetype, select_branch_no, isLocal);
            if (dtbl == null)
                return -1;

            #region 创建文件
            try
            {
                if (File.Exists(filepathname))
                    File.Delete(filepathname);
                else
                    if (!Directory.Exists(path))
                    {
                        try
                        {
                            Directory.CreateDirectory(path);
                        }
                        catch (System.Exception err)
                        {
                            ClsFormInfo.LogError(err);
                            ClsFormInfo.LogInfo(path);
                            return -3;
                        }

                    }
            }
            catch (System.Exception err)
            {
                ClsFormInfo.LogError(err);
                ClsFormInfo.LogInfo(filepathname);
                return -3;
            }
            #endregion

            Encoding fileEncoding = Encoding.Default;
            FileStream fs = new FileStream(filepathname, FileMode.Create);
            #region 定义变量
            // bTemp holds 51200 bytes, room for 6400 entries of 8 bytes; bItem receives the text
            // fields.
            byte[] data = new byte[1024];
            byte[] bTemp = new byte[5120 * 10];
            byte[] bItem = new byte[5120 * 200];
            int fileCharLen = 0;
            int nItemRecLen = 0;
            int nItemLen = 0;
            int k = 0;
            string confirmno = string.Empty;
            string code, pwd, zjf;
            int nRec = 0;
            string strBackBm = string.Empty;
            DataRow mDataRow = null;
            bool isBreak = false, isNewBill = false;
            #endregion
            try
            {
                for (int i = 0; i <= dtbl.Rows.Count; i++)
                {
                    isBreak = false; isNewBill = false;
                    if (i == dtbl.Rows.Count)
                    {
                        isBreak = true;
                    }
                    else
                    {
                        mDataRow = dtbl.Rows[i];

                        // Because the key never changes, isNewBill is true only on the first row
                        // and isBreak only on the final pass.
                        confirmno = "TESTTEST";
                        //判断关键字是否变了
                        if (!strBackBm.Equals(confirmno))
                        {
                            isNewBill = true;
                        }

                        if (!strBackBm.Equals(confirmno) && strBackBm.Length > 0)
                        {
                            isBreak = true;
                        }

                    }
                    if (isBreak)
                    {
                        // Only non-USB downloads get a 4-byte, high-byte-first total length
                        // written straight to the stream ahead of the header.
                        if (!isUSBDownload)
                        {
                            //添加记录头
                            //记录长度
                            int itotalLen2 = fileCharLen + nItemRecLen + nItemLen;
                            byte[] itotalLen2Char = System.BitConverter.GetBytes(itotalLen2);

                            for (int i1 = 3; i1 >= 0; i1--)
                            {
                                fs.WriteByte(itotalLen2Char[i1]);
                            }
                        }
                            //记录数
                            k = 4;
                            // The entry count goes into header bytes 4 to 7. That completes the
                            // 8-byte header: three 0x99 bytes, ctype, and the count.
                            byte[] tmpbyte1 = BitConverter.GetBytes(nRec);
                            data[k] = tmpbyte1[3];
                            data[k + 1] = tmpbyte1[2];
                            data[k + 2] = tmpbyte1[1];
                            data[k + 3] = tmpbyte1[0];
                            k += 4;
                            //修正记录偏移
                            int t = nItemRecLen / 8;
                            // Each entry's field offset is rebased by the header plus table
                            // length, the same correction get_BillFile makes for 20-byte entries.
                            // With one entry after the 8-byte header, its 0 becomes 16.
                            int t2 = fileCharLen + nItemRecLen;
                            for (int i1 = 0; i1 < t; i1++)
                            {
                                k = i1 * 8;
                                int t3 = (bTemp[k]) * 256 * 256 * 256 + (bTemp[k + 1]) * 256 * 256 + (bTemp[k + 2]) * 256 + bTemp[k + 3];
                                t3 += t2;
                                tmpbyte1 = System.BitConverter.GetBytes(t3);
                                bTemp[k] = tmpbyte1[3];
                                bTemp[k + 1] = tmpbyte1[2];
                                bTemp[k + 2] = tmpbyte1[1];
                                bTemp[k + 3] = tmpbyte1[0];
                            }
                        //写记录头
                            fs.Write(data, 0, fileCharLen);
                            //写记录体
                            fs.Write(bTemp, 0, nItemRecLen);
                            //写记录字段
                            fs.Write(bItem, 0, nItemLen);
                        if (i == dtbl.Rows.Count)
                        {
                            break;
                        }
                        else
                        {
                            // Between sections the stream is padded with zeros so the section
                            // length reaches the next BLOCKSIZE boundary; a length already on a
                            // boundary gets a full 4096. This runs only when a section ends before
                            // the last row.
                            int ioff = fileCharLen + nItemRecLen + nItemLen;
                            int imz = ioff % BLOCKSIZE;
                            for (int i1 = 0; i1 < BLOCKSIZE - imz; i1++)
                            {
                                fs.WriteByte(0);
                            }
                        }
                    }

                    if (isNewBill)
                    {
                        fileCharLen = 0;
                        nItemRecLen = 0;
                        nItemLen = 0;
                        nRec = 0;
                        //清缓冲区
                        System.Array.Clear(data, 0, data.Length);
                        System.Array.Clear(bTemp, 0, bTemp.Length);
                        System.Array.Clear(bItem, 0, bItem.Length);
                        strBackBm = confirmno;

                        //文件头标志			
                        k = fileCharLen;
                        // The header is 8 bytes: three 0x99 bytes, ctype, and four bytes for the
                        // count, filled in at the end.
                        data[k] = 0x99;
                        k++;
                        data[k] = 0x99;
                        k++;
                        data[k] = 0x99;
                        k++;
                        data[k] = ctype;
                        k++;
                        k += 4;
                        fileCharLen = k;
                    }
                    pwd = string.Empty;
                    code = string.Empty; zjf = string.Empty;
                    // For the FILEUSERS type, zjf takes cName, code takes code and pwd takes
                    // password. For other types, code takes code, pwd takes cname and zjf takes
                    // zjf.
                    if (filetype.Equals(ClsFileFormatControl.FILEUSERS))
                    {
                        if (mDataRow["cName"] != null)
                        {
                            zjf = mDataRow["cName"].ToString();
                        }
                        if (mDataRow["code"] != null)
                        {
                            code = mDataRow["code"].ToString();
                        }
                        if (mDataRow["password"] != null)
                        {
                            pwd = mDataRow["password"].ToString(); 
                        }
                    }
                    else
                    {
                        if (mDataRow["code"] != null)
                        {
                            code = mDataRow["code"].ToString();
                        }
                        if (mDataRow["cname"] != null)
                        {
                            pwd = mDataRow["cname"].ToString();
                        }
                        if (mDataRow["zjf"] != null)
                        {
                            zjf = mDataRow["zjf"].ToString();
                        }
                    }

                    // Each 8-byte entry holds the field offset within bItem, ctype, then the
                    // lengths of zjf, code and pwd. The zjf and pwd length bytes are later
                    // replaced by encoded byte counts; the code length stays a character count.
                    k = nItemRecLen;
                    int ti = nItemLen;
                    byte[] btmp = BitConverter.GetBytes(ti);
                    bTemp[k] = btmp[3];
                    bTemp[k + 1] = btmp[2];
                    bTemp[k + 2] = btmp[1];
                    bTemp[k + 3] = btmp[0];
                    k += 4;
                    //关键字
                    bTemp[k] = ctype;
                    k++;
                    bTemp[k] = (byte)zjf.Length;
                    int zjfLenPos = k;
                    k++;
                    bTemp[k] = (byte)code.Length;
                    k++;
                    bTemp[k] = (byte)pwd.Length;
                    int pwdLenPos = k;
                    k++;
                    nItemRecLen += 8;
                    //字段内容
                    k = nItemLen;
                    // Fields are stored in the order zjf, code, pwd, with no separators or
                    // terminators.
                    if (zjf.Length > 0)
                    {
                        byte[] zjfbyte = fileEncoding.GetBytes(zjf);
                        for (int j = 0; j < zjfbyte.Length; j++)
                        {
                            bItem[k + j] = zjfbyte[j];
                        }
                        k += zjfbyte.Length;
                        bTemp[zjfLenPos] = (byte)(zjfbyte.Length);
                    }
                    
                     if (code.Length > 0)
                    {
                        byte[] codebyte = fileEncoding.GetBytes(code);
                        for (int j = 0; j < codebyte.Length; j++)
                        {
                            bItem[k + j] = codebyte[j];
                        }
                        k += codebyte.Length;
                    }
                     if (pwd.Length > 0)
                     {
                         byte[] pwdbyte = fileEncoding.GetBytes(pwd);
                         for (int j = 0; j < pwdbyte.Length; j++)
                         {
                             bItem[k + j] = pwdbyte[j];
                         }
                         k += pwdbyte.Length;
                         bTemp[pwdLenPos] = (byte)(pwdbyte.Length);
                     }
                    nItemLen = k;
                    nRec++;
                }
            }
            catch (System.Exception err)
            {
                // On error the exception is logged and -2 returned; the finally block still closes
                // the file.
                ClsFormInfo.LogError(err);
                return -2;
            }
            finally
            {
                fs.Flush();
                fs.Close();
            }
            return dtbl.Rows.Count;
        }
        #endregion

        #region 辅助方法
        /// <summary>
        /// Returns the cell text trimmed. A DBNull cell gives an empty string, because
        /// DBNull.ToString returns one.
        /// </summary>
        private static string getRowString(DataRow row, string column)
        {
            if (row[column] != null)
                return row[column].ToString().Trim();
            return string.Empty;
        }

        /// <summary>
        /// Empty cells, including DBNull, give 0. Other text is parsed with double.Parse in the
        /// current culture, which throws if the text is not a number.
        /// </summary>
        private static double getRowDouble(DataRow row, string column)
        {
            if (row[column] != null && row[column].ToString().Length > 0)
                return double.Parse(row[column].ToString());
            return 0;
        }

        /// <summary>
        /// Unlike getRowString, this trims only remote data, so local values keep their spaces.
        /// </summary>
        private static string getFieldValue(DataRow row, string column, bool isLocal)
        {
            string value = string.Empty;
            if (row[column] != null)
            {
                value = row[column].ToString();
                if (!isLocal)
                    value = value.Trim();
            }
            return value;
        }

        /// <summary>
        /// 按高位在前写入4字节整数
        /// </summary>
        private static int putInt(byte[] buffer, int pos, int value)
        {
            // On little-endian machines BitConverter returns the low byte first, so copying
            // indexes 3 down to 0 stores the high byte first; 1250 becomes 00 00 04 E2. Returns
            // the position after the four bytes.
            byte[] tmp = BitConverter.GetBytes(value);
            buffer[pos] = tmp[3];
            buffer[pos + 1] = tmp[2];
            buffer[pos + 2] = tmp[1];
            buffer[pos + 3] = tmp[0];
            return pos + 4;
        }

        private static int putBytes(byte[] buffer, int pos, byte[] bytes, int count)
        {
            // Copies count bytes from the start of bytes and returns the position after them.
            // Passing a smaller count truncates, which is how the name limit is applied.
            Array.Copy(bytes, 0, buffer, pos, count);
            return pos + count;
        }

        /// <summary>
        /// 写入以0结尾的字段，并在长度位置记录长度+1
        /// </summary>
        private static int putField(byte[] buffer, int pos, int lenPos, byte[] bytes)
        {
            // For "ABC", writes 4 at lenPos, then 41 42 43 00, and returns pos + 4.
            buffer[lenPos] = (byte)(bytes.Length + 1);
            pos = putBytes(buffer, pos, bytes, bytes.Length);
            buffer[pos] = 0;
            return pos + 1;
        }

        /// <summary>
        /// 按块写入记录，当前块放不下时先补零到块尾
        /// </summary>
        private static void writeBlockRecord(FileStream fs, byte[] buffer, int len, ref int blockUsed, ref int blockNo, ref int fileOffset)
        {
            // A record that does not fit in the rest of the current block moves to the next one.
            // With 4000 bytes used and a 120-byte record, 96 zeros are written and the record
            // starts at the next block. A record that ends exactly on the boundary stays in the
            // current block.
            if (blockUsed + len > BLOCKSIZE)
            {
                for (int i = 0; i < BLOCKSIZE - blockUsed; i++)
                {
                    fs.WriteByte(0);
                }
                blockUsed = 0;
                blockNo++;
                // fileOffset is recomputed from blockNo so that after padding it lands exactly on
                // the block start.
                fileOffset = blockNo * BLOCKSIZE;
            }
            fs.Write(buffer, 0, len);
            blockUsed += len;
            fileOffset += len;
        }

        private static void deleteFile(string filepathname)
        {
            // Errors are swallowed. Callers then open the path with FileMode.Create, which
            // truncates any file still there.
            try
            {
                if (File.Exists(filepathname))
                    File.Delete(filepathname);
            }
            catch
            {
            }
        }

        private static void logWriteError(Exception err)
        {
            // Every file-writing failure here is logged under the same error code and message;
            // only the exception message varies.
            DBAccess.EAI.ClsGlobal.objErrorControl.WriteErrorLog("EU0001071", "写文件出错！", err.Message, DBAccess.EAI.ClsGlobal.ConfigTypeName);
        }
        #endregion

        #region 索引及批次排序
        /// <summary>
        /// Holds one goods record's item number, its encoded byte length, and the record's start
        /// offset in the goods file. The constructor takes the length before the offset.
        /// </summary>
        private class GoodsIndex
        {
            public string strGoodsNum;
            public int nIndex;
            public int nLen;

            public GoodsIndex(string bm, int len, int index)
            {
                strGoodsNum = bm;
                nLen = len;
                nIndex = index;
            }
        }

        /// <summary>
        /// Orders by byte length first and then by string comparison, so "B9" sorts before "A10".
        /// Entries with the same item number end up adjacent, which writeGoodsIndexFile relies on
        /// to group them.
        /// </summary>
        private class IndexComparer : IComparer<GoodsIndex>
        {
            public int Compare(GoodsIndex x, GoodsIndex y)
            {
                if (x.nLen == y.nLen)
                    return x.strGoodsNum.CompareTo(y.strGoodsNum);
                return x.nLen - y.nLen;
            }
        }

        /// <summary>
        /// Holds one goods-file row's lot data: item number, lot number, stock already scaled by
        /// 100, the itemIndex of its goods record, and both dates. nbmlen and nlotlen are character
        /// counts.
        /// </summary>
        private class GoodsLot
        {
            public string strbm;
            public int nbmlen;
            public string strlotno;
            public int nlotlen;
            public double nstockqty;
            public int nitemindex;
            public string strProductDate;
            public string strExpireDate;

            public GoodsLot(string bm, string lotno, double stockqty, int itemindex, string productDate, string ExpireDate)
            {
                strbm = bm;
                strlotno = lotno;
                nbmlen = bm.Length;
                nlotlen = strlotno.Length;
                nitemindex = itemindex;
                nstockqty = stockqty;
                strProductDate = productDate;
                strExpireDate = ExpireDate;
            }
        }

        /// <summary>
        /// Groups by itemIndex, then orders lots by character length and text, so lot "9" comes
        /// before "10". Entries with equal itemIndex and lot number become adjacent, so
        /// writeGoodsLotFile can merge them.
        /// </summary>
        private class LotComparer : IComparer<GoodsLot>
        {
            public int Compare(GoodsLot x, GoodsLot y)
            {
                if (x.nitemindex == y.nitemindex)
                {
                    if (x.nlotlen == y.nlotlen)
                        return x.strlotno.CompareTo(y.strlotno);
                    return x.nlotlen - y.nlotlen;
                }
                return x.nitemindex - y.nitemindex;
            }
        }
        #endregion
    }
}
