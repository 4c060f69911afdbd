/*
 * Checks the local SQLite store and the file formats built on it. The cases cover seeding a fresh
 * store, importing text and Excel goods files, and building the DLF, IDX and LOT files sent to
 * handhelds. They also cover filtering and deleting saved scans, exporting to text, Excel, DBF,
 * clipboard and typed keystrokes, and the SQL built from FileFormat rows. Most tests begin with
 * NewStore, which points ClsGlobal at a new config folder and opens a new store there, so rows
 * from one test never reach another. SavedScans inserts scans through insertScanInfo and returns
 * them through getSaveDatas, ready for ClsFileOPControl's exports.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Boundary.EAI;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using NPOI.HSSF.UserModel;
using Xunit;

namespace BRATENO.Tests
{
    public class DataTests
    {
        private static string NewStore()
        {
            string path = CoreTests.NewConfigPath();
            // The helper is created only after NewConfigPath has moved the folder, so its store
            // file is the new one whose existence the seeding test checks.
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            // Both display flags stay on for every later test in this class; nothing resets them.
            ClsGlobal.isShowStockqty = true;
            ClsGlobal.isShowInPrice = true;
            return path;
        }

        private static ClsScanInfo Scan(int type, string barcode, string bill, int channel, string receive, string useFlag)
        {
            // Amount 3, price 1.5 and machine 01 are fixed, which is why the export checks expect
            // 3.00, 1.50 and 01. The receive string sets both the operation-time text and
            // dtReceive.
            return new ClsScanInfo { nOriginType = type, cBarcode = barcode, cBill = bill, nChannel = channel, nAmount = 3, nPrice = 1.5,
                cOPTime = receive, cMachineNo = "01", dtReceive = DateTime.Parse(receive), bUseFlag = useFlag };
        }

        private static DataTable SavedScans(params ClsScanInfo[] scans)
        {
            NewStore();
            ClsDataOPJointControl op = new ClsDataOPJointControl();
            foreach (ClsScanInfo scan in scans)
                Assert.Equal(0, op.insertScanInfo(scan, true));
            return op.getSaveDatas(-1, "", "", "", "", "", -1, true);
        }

        private static string[] ExportLines(DataTable dt, EncodingType encodingType)
        {
            ClsFileFormatControl format = new ClsFileFormatControl();
            string file = Path.Combine(ClsGlobal.xmlConfigPath, "out.txt");
            // Separator and title flag are read from the EXPORTOUT format on each call, so changes
            // made with updateFileFormatValue take effect here.
            char separator = format.getSeparator(format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.SEPARATER));
            bool title = format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.HASTITLE).Equals("Y");
            Assert.True(new ClsFileOPControl().ExportText(file, title, separator, dt, ClsFileFormatControl.FILEEXPORT, encodingType));
            // The reader's encoding matches the one exported; any EncodingType not named here
            // falls back to UTF-8.
            Encoding enc = encodingType == EncodingType.GB2312 ? Encoding.GetEncoding("gb2312") : encodingType == EncodingType.UNICODE ? Encoding.Unicode
                : encodingType == EncodingType.UTF32 ? Encoding.UTF32 : Encoding.UTF8;
            using (StreamReader sr = new StreamReader(file, enc, false))
                return sr.ReadToEnd().TrimStart('\uFEFF').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void FreshMachineCreatesAndSeedsTheLocalStore()
        {
            NewStore();
            ClsFileFormatControl format = new ClsFileFormatControl();
            Assert.True(File.Exists(ClsSQLiteDataHelper.DBFile));
            // A fresh store is seeded with two decimals, no nulls allowed on export, and a comma
            // separator for goods import.
            Assert.Equal("2", format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.NUMBERDIGIT));
            Assert.Equal("N", format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.ALLOWNULL));
            Assert.Equal(",", format.getFileFormatValue("v_QR_GOODSIN", ClsFileFormatControl.SEPARATER));
            // Every data type gets format rows and a non-empty file type in its OUT entry.
            foreach (string type in new[] { "EXPORT", "v_QR_GOODS", "v_QR_Bills", "v_QR_User", "v_QR_Branch", "v_QR_Vendor", "v_QR_Customer" })
            {
                Assert.NotEqual(0, format.getFileFormat(type).Rows.Count);
                Assert.NotEqual(string.Empty, format.getFileFormatValue(type + "OUT", ClsFileFormatControl.FILETYPE));
            }
            // A second helper on the same store file still sees exactly 22 EXPORT format rows.
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            Assert.Equal(22, format.getFileFormat("EXPORT").Rows.Count);
        }

        [Fact]
        public void ImportedGoodsAreQueriedAndBuiltIntoHandheldGoodsFiles()
        {
            string path = NewStore();
            string file = Path.Combine(path, "goods.txt");
            // The four lines are a barcode repeated with another lot, a blank line, and a quoted
            // name that holds a comma.
            File.WriteAllLines(file, new[] {
                "6901234567890,A001,可乐,330ml,瓶,1.5,2.5,2.3,10,L1,2024-01-01,2025-01-01,甜",
                "6901234567890,A001,可乐,330ml,瓶,1.5,2.5,2.3,5,L2,2024-02-01,2025-02-01,",
                "",
                "6909999999999,A002,\"饼干,大\",500g,包,3,5,4.5,20,,,," }, Encoding.Default);
            ClsDataControl data = new ClsDataControl();
            // The goods table is cleared first, so the count below covers only this file.
            data.DeleteData(ClsFileFormatControl.FILEGOODS);
            // Three counts records, not lines: the blank line is skipped, and both lots of
            // 6901234567890 are kept.
            Assert.Equal("导入完成,共3条", data.importdata(ClsFileFormatControl.FILEGOODS, file));

            DataTable goods = new ClsDataOPJointControl().getDatas(ClsFileFormatControl.FILEGOODS, "", "", "", "00", true);
            Assert.Equal(3, goods.Rows.Count);
            // The quotes are stripped, and the comma stays inside the one name field.
            Assert.Equal("饼干,大", goods.Rows[2]["goodsname"].ToString());
            // The sixth comma field, 1.5, is read as the in-price.
            Assert.Equal(1.5, Convert.ToDouble(goods.Rows[0]["inprice"]));
            // The imported rows get branch_no '*'.
            Assert.Equal("*", goods.Rows[0]["branch_no"].ToString());

            ClsDataQueryControl query = new ClsDataQueryControl();
            string dlf = Path.Combine(path, "GOODS.DLF"), idx = Path.Combine(path, "GOODS.IDX"), lot = Path.Combine(path, "GOODS.LOT");
            // Returns 3, one for each goods row written to the DLF file.
            Assert.Equal(3, query.getGoodsFileIndex3(true, "00", dlf, idx, lot));
            string dlfText = Encoding.Default.GetString(File.ReadAllBytes(dlf));
            Assert.Contains("6901234567890\0A001\0可乐\0", dlfText);
            Assert.Contains("6909999999999\0A002\0饼干,大\0", dlfText);
            // The LOT file holds L2 and its two dates tab-separated and ended by NUL; L2 is the
            // second lot of 6901234567890.
            Assert.Contains("L2\t2024-02-01\t2025-02-01\0", Encoding.Default.GetString(File.ReadAllBytes(lot)));
            Assert.Contains("A002\0", Encoding.Default.GetString(File.ReadAllBytes(idx)));
        }

        [Fact]
        public void ImportReadsTitleRowFixedWidthExcelAndReportsAnEmptyFile()
        {
            string path = NewStore();
            ClsFileFormatControl format = new ClsFileFormatControl();
            format.updateFileFormatValue("v_QR_GOODSIN", ClsFileFormatControl.SEPARATER, "Fixed");
            format.updateFileFormatValue("v_QR_GOODSIN", ClsFileFormatControl.HASTITLE, "Y");
            string file = Path.Combine(path, "goods.txt");
            // Fields start every 20 characters: the 13-digit barcode is followed by 7 spaces and
            // A001 by 16, so the name begins at column 40. The title row is skipped.
            File.WriteAllLines(file, new[] { "title", "6901234567890       A001                可乐" }, Encoding.Default);
            ClsDataControl data = new ClsDataControl();
            Assert.Equal("导入完成,共1条", data.importdata(ClsFileFormatControl.FILEGOODS, file));
            DataRow row = new ClsDataOPJointControl().getDatas(ClsFileFormatControl.FILEGOODS, "A001", "", "", "", true).Rows[0];
            Assert.Equal("6901234567890", row["barcode"].ToString());
            Assert.Equal("可乐", row["goodsname"].ToString());

            File.WriteAllText(file, "title\r\n");
            // A file holding nothing but its title row is reported as having no data rather than
            // zero imported.
            Assert.Equal(BRATENO.Properties.CommResource.rsNoData, data.importdata(ClsFileFormatControl.FILEGOODS, file));

            // The same goods format is switched to Excel, where row 0 is again the title.
            format.updateFileFormatValue("v_QR_GOODSIN", ClsFileFormatControl.FILETYPE, ClsFileFormatControl.FILETYPEEXCEL);
            HSSFWorkbook book = new HSSFWorkbook();
            NPOI.SS.UserModel.ISheet xlsSheet = book.CreateSheet();
            xlsSheet.CreateRow(0).CreateCell(0).SetCellValue("条码");
            NPOI.SS.UserModel.IRow xlsRow = xlsSheet.CreateRow(1);
            xlsRow.CreateCell(0).SetCellValue("6908888888888");
            // Cell 8 is the ninth field, the place of stock quantity 10 in the comma lines of the
            // previous test, and it is read back as stock_qty 12.5.
            xlsRow.CreateCell(8).SetCellValue(12.5);
            string xls = Path.Combine(path, "goods.xls");
            using (FileStream fs = File.Create(xls))
                book.Write(fs);
            Assert.Equal("导入完成,共1条", data.importdata(ClsFileFormatControl.FILEGOODS, xls));
            Assert.Equal(12.5, Convert.ToDouble(new ClsDataOPJointControl().getDatas(ClsFileFormatControl.FILEGOODS, "6908888888888", "", "", "", true).Rows[0]["stock_qty"]));
        }

        [Fact]
        public void BillAndBaseDataFilesHoldTheStoredRows()
        {
            string path = NewStore();
            ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_Bills (BillType,BillNo,item_no,barcode,goodsname,stock_qty) values ('1','PO01','A1','111','可乐',4)");
            ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_User (code,cname,password,zjf) values ('U7','张三','pw','ZS')");
            ClsDataQueryControl query = new ClsDataQueryControl();
            string bills = Path.Combine(path, "v_QR_Bills.DLF"), users = Path.Combine(path, "v_QR_User.DLF");
            // One bill row yields one record in the bill file, and one user row one record in the
            // base-data file.
            Assert.Equal(1, query.get_BillFile(158, ClsFileFormatControl.FILEBILLS, "00", true, path, bills));
            Assert.Contains("PO01", Encoding.Default.GetString(File.ReadAllBytes(bills)));
            Assert.Equal(1, query.get_BaseFile(154, ClsFileFormatControl.FILEUSERS, "00", true, path, users));
            // The user fields are written without separators, so name, code and password run
            // together.
            Assert.Contains("张三U7pw", Encoding.Default.GetString(File.ReadAllBytes(users)));
            Assert.Equal("张三", new ClsDataOPJointControl().getDatas(ClsFileFormatControl.FILEUSERS, "U7", "", "", "", true).Rows[0]["cname"].ToString());
        }

        [Fact]
        public void SavedScansAreFilteredAndDeleteRemovesExactlyTheFilteredOnes()
        {
            // Four scans that differ by type, bill, receive day, use flag and channel, so each
            // filter below keeps a different subset.
            DataTable all = SavedScans(
                Scan(0, "111", "B1", 1, "2024-01-05 10:00:00", "Y"),
                Scan(0, "222", "B2", 1, "2024-01-06 10:00:00", "N"),
                Scan(2, "333", "B1", 2, "2024-01-07 23:59:59", "Y"),
                Scan(0, "444", "B1", 1, "2024-01-08 10:00:00", "Y"));
            ClsDataOPJointControl op = new ClsDataOPJointControl();
            Assert.Equal(4, all.Rows.Count);
            foreach (string column in new[] { "ID", "Datatype", "InsertFlag", "Barcode", "qty", "Price", "OPTime", "Receive", "machine", "sheet_no", "Memo" })
                Assert.True(all.Columns.Contains(column), column);
            // A scan saved to the local store reads back with InsertFlag N and Scan's amount of 3.
            Assert.Equal("N", all.Rows[0]["InsertFlag"].ToString());
            Assert.Equal(3.0, Convert.ToDouble(all.Rows[0]["qty"]));

            // Sorting by ID keeps insertion order, so each filter result can be compared as one
            // string.
            Func<DataTable, string> barcodes = dt => string.Join(",", Array.ConvertAll(dt.Select("", "ID"), r => r["Barcode"].ToString()));
            // Type 0 leaves out 333, the only type-2 scan.
            Assert.Equal("111,222,444", barcodes(op.getSaveDatas(0, "", "", "", "", "", -1, true)));
            Assert.Equal("111,333,444", barcodes(op.getSaveDatas(-1, "B1", "", "", "", "", -1, true)));
            // The date range is inclusive by whole day: 333 at 23:59:59 on 2024-01-07 is in, while
            // 111 on the 5th and 444 on the 8th are out.
            Assert.Equal("222,333", barcodes(op.getSaveDatas(-1, "", "", "2024-01-06", "2024-01-07", "", -1, true)));
            Assert.Equal("222", barcodes(op.getSaveDatas(-1, "", "", "", "", "N", -1, true)));
            // Channel 2 keeps 333 only.
            Assert.Equal("333", barcodes(op.getSaveDatas(-1, "", "", "", "", "", 2, true)));
            Assert.Equal("444", barcodes(op.getSaveDatas(-1, "", "444", "", "", "", -1, true)));
            // Distinct bill numbers come back in order, B1 once even though three scans share it.
            Assert.Equal("B1,B2", string.Join(",", Array.ConvertAll(op.getBillNos(-1, true).Select(), r => r[0].ToString())));
            Assert.Equal(2, op.getChannels(-1, true).Rows.Count);

            // Type 0, bill B1, use flag Y and channel 1 together match 111 and 444, so two rows go
            // and 222 (flag N) and 333 (type 2) remain.
            Assert.Equal(2, op.DeleteDB(0, "B1", "", "", "", "Y", 1, true));
            Assert.Equal("222,333", barcodes(op.getSaveDatas(-1, "", "", "", "", "", -1, true)));
        }

        [Fact]
        public void HandheldQueriesAreAnsweredFromTheStore()
        {
            SavedScans(Scan(0, "111", "B1", 1, "2024-01-05 10:00:00", "Y"), Scan(2, "111", "B1", 1, "2024-01-05 10:00:00", "Y"), Scan(2, "222", "", 1, "2024-01-05 10:00:00", "Y"));
            // Goods 111 has two lot rows holding stock 2 and 3.
            ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_GOODS (barcode,item_no,goodsname,lotno,stock_qty) values ('111','A1','可乐','L1',2),('111','A1','可乐','L2',3)");
            ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_Bills (BillNo,item_no,barcode,goodsname,stock_qty) values ('B9','A1','111','可乐',4)");
            ClsDataQueryControl query = new ClsDataQueryControl();
            DataRow goods = query.getDBconGoods("111", "", "00", true).Rows[0];
            // The goods query adds the lots' stock to 5 and counts 2 lots.
            Assert.Equal(5.0, Convert.ToDouble(goods["stock_qty"]));
            Assert.Equal(2L, Convert.ToInt64(goods["lotcount"]));
            Assert.Equal(2, query.getDBconLots("", "A1", "", true).Rows.Count);
            Assert.Equal(4.0, Convert.ToDouble(query.getDBconBills("B9", "111", "", "", true).Rows[0]["qty"]));
            // With the cBillNo field hidden from display, a lookup by barcode alone still finds
            // bill B9.
            ClsGlobal.objTempDataConnect.DataExecute("update FileFormat set bdisplayFlag='N' where ctype='v_QR_Bills' and cfieldName='cBillNo'");
            Assert.Equal(4.0, Convert.ToDouble(query.getDBconBills("", "111", "", "", true).Rows[0]["qty"]));
            Assert.Equal("可乐", query.getDBGoodsinfoData("111", "", "", "", true).Rows[0]["cgoodsname"].ToString());
            Assert.Equal("可乐", query.getDBGoodsinfoData("", "A1", "", "", true).Rows[0]["cgoodsname"].ToString());
            // With the barcode field unmapped, A1 given in the barcode argument still finds the
            // goods by item number.
            ClsGlobal.objTempDataConnect.DataExecute("update FileFormat set cCustField='' where ctype='v_QR_GOODS' and cfieldName='cbarcode'");
            Assert.Equal("可乐", query.getDBGoodsinfoData("A1", "", "", "", true).Rows[0]["cgoodsname"].ToString());
            ClsGlobal.objTempDataConnect.DataExecute("update FileFormat set cCustField='barcode' where ctype='v_QR_GOODS' and cfieldName='cbarcode'");
            // The mapping is restored and the cgoodsID format row removed; a barcode lookup must
            // still work without that row.
            ClsGlobal.objTempDataConnect.DataExecute("delete from FileFormat where ctype='v_QR_GOODS' and cfieldName='cgoodsID'");
            Assert.Equal("可乐", query.getDBGoodsinfoData("111", "", "", "", true).Rows[0]["cgoodsname"].ToString());
            Assert.True(query.getconGoodsChar3(true, new byte[1024], 0, "111", "", 0, "00", false) > 0);

            byte[] reply = new byte[20];
            // All 20 bytes of the buffer are written.
            Assert.Equal(20, query.getRecordChar(reply, 0, true));
            // Read as three big-endian 4-byte numbers these are 1, 0 and 2, which line up with the
            // one type-0 scan, no type-1 scan and two type-2 scans saved above.
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 2 }, reply.Take(12).ToArray());
            // Counting type 2 gives the same two scans.
            Assert.Equal(2, Convert.ToInt32(query.getconBarcodeCount(2, "", "", "", "", "", true).Rows[0][0]));
        }

        [Fact]
        public void SavedScansExportToTextInEachEncoding()
        {
            DataTable dt = SavedScans(Scan(0, "6901", "单1", 1, "2024-01-05 10:00:00", "Y"));
            // Every EncodingType must read back the same two lines, with the Chinese title intact.
            foreach (EncodingType encodingType in Enum.GetValues(typeof(EncodingType)))
            {
                string[] lines = ExportLines(dt, encodingType);
                // Amount and price carry the two decimals seeded into NUMBERDIGIT.
                Assert.Equal(new[] { "条码,数量,价格,单号,操作时间,机号", "6901,3.00,1.50,单1,2024-01-05 10:00:00,01" }, lines);
            }
            string file = Path.Combine(ClsGlobal.xmlConfigPath, "joint.txt");
            // The joint export is read as GB2312, and its second line is the record.
            Assert.True(new ClsJointFileOPControl().ExportText(file, dt));
            Assert.Equal("6901,3.00,1.50,单1,2024-01-05 10:00:00,01", File.ReadAllLines(file, Encoding.GetEncoding("gb2312"))[1]);
        }

        [Fact]
        public void ExportQuotesValuesHoldingTheSeparatorAndDropsTheTitleRow()
        {
            DataTable dt = SavedScans(Scan(0, "69\"01", "B,1", 1, "2024-01-05 10:00:00", "Y"));
            ClsFileFormatControl format = new ClsFileFormatControl();
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.HASTITLE, "N");
            // With a comma separator, only the field that holds a comma is quoted; the double
            // quote inside 69"01 is neither quoted nor doubled.
            Assert.Equal(new[] { "69\"01,3.00,1.50,\"B,1\",2024-01-05 10:00:00,01" }, ExportLines(dt, EncodingType.UTF8));
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.SEPARATER, "Tab");
            // With a tab separator, B,1 no longer needs quoting and is written bare.
            Assert.Equal(new[] { "69\"01\t3.00\t1.50\tB,1\t2024-01-05 10:00:00\t01" }, ExportLines(dt, EncodingType.UTF8));
        }

        [Fact]
        public void FixedWidthExportPadsEachFieldAndNumberDigitsSetsDecimals()
        {
            DataTable dt = SavedScans(Scan(0, "6901", "B1", 1, "2024-01-05 10:00:00", "Y"));
            ClsFileFormatControl format = new ClsFileFormatControl();
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.HASTITLE, "N");
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.SEPARATER, "Fixed");
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.FIXEDSEPARATER, "|");
            format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.NUMBERDIGIT, "3");
            // 6901 is padded to 20, 3.000 and 1.500 to 10 each, B1 to 20, and 01 to 10, while the
            // 19-character time gets no padding. The | falls between fields but not after the
            // last, and NUMBERDIGIT 3 gives three decimals.
            Assert.Equal("6901                |3.000     |1.500     |B1                  |2024-01-05 10:00:00|01        ", ExportLines(dt, EncodingType.UTF8)[0]);
        }

        [Fact]
        public void SavedScansExportToExcelAndDbfThatReadBack()
        {
            DataTable dt = SavedScans(Scan(0, "6901", "单1", 1, "2024-01-05 10:00:00", "Y"), Scan(1, "6902", "单2", 2, "2024-01-06 10:00:00", "Y"));
            ClsFileOPControl fop = new ClsFileOPControl();
            string xls = Path.Combine(ClsGlobal.xmlConfigPath, "out.xls");
            Assert.True(fop.ExportExcel(xls, true, ',', dt, ClsFileFormatControl.FILEEXPORT));
            using (FileStream fs = File.OpenRead(xls))
            {
                NPOI.SS.UserModel.ISheet sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                // LastRowNum is zero-based: title row 0 plus two records gives 2.
                Assert.Equal(2, sheet.LastRowNum);
                Assert.Equal("条码", sheet.GetRow(0).GetCell(0).StringCellValue);
                Assert.Equal("6902", sheet.GetRow(2).GetCell(0).StringCellValue);
                Assert.Equal("单2", sheet.GetRow(2).GetCell(3).StringCellValue);
            }

            string dbf = Path.Combine(ClsGlobal.xmlConfigPath, "out.dbf");
            Assert.True(fop.ExportDBF(dbf, dt, ClsFileFormatControl.FILEEXPORT));
            // A second export to the same path must also succeed, and the read below still finds 2
            // records, not 4.
            Assert.True(fop.ExportDBF(dbf, dt, ClsFileFormatControl.FILEEXPORT));
            clsDBFParser parser = new clsDBFParser();
            parser.opendbf(dbf, true);
            try
            {
                Assert.Equal(2, parser.dbstr.reCord);
                // Field names come from the export titles, so field 1 is the amount column.
                Assert.Equal("数量", parser.dbf[1].name);
                // Record 1 is the second scan; every value is read back as text, with the numbers
                // at two decimals.
                parser.read_fields(1);
                Assert.Equal(new[] { "6902", "3.00", "1.50", "单2", "2024-01-06 10:00:00", "01" }, parser.dbf.Take(6).Select(f => f.value).ToArray());
            }
            finally
            {
                parser.close();
            }
        }

        [Fact]
        public void DeletedDbfRecordIsGoneFromTheTable()
        {
            string dbf = Path.Combine(NewStore(), "t.dbf");
            // A single character field four wide is enough to tell the two records apart.
            DBF[] fields = { new DBF { name = "CODE", type = (byte)'C', width = 4 } };
            clsDBFParser parser = new clsDBFParser();
            parser.createdbf(dbf, 1, ref fields);
            parser.opendbf(dbf);
            foreach (string code in new[] { "A", "B" })
            {
                parser.dbf[0].value = code;
                parser.add_record();
            }
            // del_record reports one record deleted.
            Assert.Equal(1, parser.del_record(0, dbf));
            parser.opendbf(dbf, true);
            try
            {
                Assert.Equal(1, parser.dbstr.reCord);
                parser.read_fields(0);
                // The record that was second, B, is now the only one, at index 0.
                Assert.Equal("B", parser.dbf[0].value);
            }
            finally
            {
                parser.close();
            }
        }

        [Fact]
        public void ClipboardExportHoldsEveryRecord()
        {
            DataTable dt = SavedScans(Scan(0, "6901", "B1", 1, "2024-01-05 10:00:00", "Y"));
            for (int i = 0; i < 150; i++)
                dt.ImportRow(dt.Rows[0]);
            Assert.True(new ClsFileOPControl().ExportClipBoard(',', dt, ClsFileFormatControl.FILEEXPORT));
            // The split count minus one is the number of newline characters, one for each of the
            // 151 rows.
            Assert.Equal(151, System.Windows.Forms.Clipboard.GetText().Split('\n').Length - 1);
        }

        [System.Runtime.InteropServices.DllImport("libX11")]
        private static extern int XSetInputFocus(IntPtr display, IntPtr window, int revertTo, IntPtr time);

        /// <summary>
        /// Mono's SendKeys types into the X input focus when no window manager names an active window.
        /// </summary>
        private static void FocusOnX(System.Windows.Forms.Form form)
        {
            Type x11 = typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            // The display handle is read by reflection from Mono's X11 driver, and IntPtr.Zero as
            // the time is X11's CurrentTime.
            XSetInputFocus((IntPtr)x11.GetField("DisplayHandle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null), form.Handle, 1, IntPtr.Zero);
        }

        [Fact]
        public void CursorExportTypesTheTrimmedBarcodeAndFixedWidthRecords()
        {
            DataTable dt = SavedScans(Scan(0, "6901", "B1", 1, "2024-01-05 10:00:00", "Y"));
            ClsFileOPControl fop = new ClsFileOPControl();
            // Cutting 2 characters from the left turns barcode 6901 into 01, the start checked on
            // the first typed line.
            ClsGlobal.defaultBarcodeLeftCutNum = 2;
            using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
            {
                System.Windows.Forms.TextBox box = new System.Windows.Forms.TextBox { Multiline = true, Dock = System.Windows.Forms.DockStyle.Fill };
                form.Controls.Add(box);
                form.Show();
                box.Focus();
                FocusOnX(form);
                try
                {
                    // (Mono's SendKeys types ':' unshifted and can misplace the first key of a line, so
                    // the checks leave those out.)
                    Assert.True(fop.ExportCursor(',', dt, ClsFileFormatControl.FILEEXPORT));
                    // The second export uses the fixed-width separator, so its record is typed
                    // padded.
                    Assert.True(fop.ExportCursor(ClsFileFormatControl.SEPARATERFASTENChar, dt, ClsFileFormatControl.FILEEXPORT));
                    // DoEvents lets the typed keys reach the TextBox before its lines are read.
                    System.Windows.Forms.Application.DoEvents();
                    Assert.StartsWith("01,3.00,1.50,B1,2024-01-05 10", box.Lines[0]);
                    // In the fixed-width record, 3.00 and 1.50 are each padded to 10 and B1 to 20.
                    Assert.Contains("3.00      1.50      B1                  2024-01-05 10", box.Lines[1]);
                }
                finally { ClsGlobal.defaultBarcodeLeftCutNum = 0; }
            }
        }

        [Fact]
        public void DefaultSettingRoutinesRestoreAndClearTheDatabaseMapping()
        {
            NewStore();
            ClsFileFormatControl format = new ClsFileFormatControl();
            format.clearFileFormatDefaultSetting(ClsFileFormatControl.FILEBILLS);
            // With the bill mapping cleared, no SQL is built at all.
            Assert.Equal(string.Empty, format.getSQLCommand(ClsFileFormatControl.FILEBILLS, false));
            format.useFileFormatDefaultSetting(ClsFileFormatControl.FILEBILLS);
            Assert.StartsWith("select BillType as cBillType,BillNo as cBillNo", format.getSQLCommand(ClsFileFormatControl.FILEBILLS, false));
            // Running the restored SQL against the store checks that its columns exist there.
            ClsGlobal.objTempDataConnect.DataQuery(format.getSQLCommand(ClsFileFormatControl.FILEBILLS, false));
        }

        [Fact]
        public void SelectionSavedUnderAnotherCultureIsApplied()
        {
            NewStore();
            ClsFileFormatControl format = new ClsFileFormatControl();
            // The selection row is saved while the culture is en-US and must still be applied.
            ClsGlobal.AppCultureInfo = new System.Globalization.CultureInfo("en-US");
            ClsGlobal.defaultSelectDataSetting = true;
            try
            {
                DataRow row = format.getFileFormatSelect(ClsFileFormatControl.FILEGOODS, false).Select("cfieldName='cbarcode'")[0];
                row["cOperator"] = "=";
                row["cReducedValue"] = "'6901'";
                // Exactly one FileFormat row is updated.
                Assert.Equal(1, format.updateFileFormatSELECT(row));
                Assert.EndsWith(" and (barcode='6901')", format.getSQLCommand(ClsFileFormatControl.FILEGOODS, true));
            }
            finally
            {
                // The culture and select setting are put back even when an assertion fails.
                ClsGlobal.AppCultureInfo = new System.Globalization.CultureInfo("zh-CN");
                ClsGlobal.defaultSelectDataSetting = false;
            }
        }

        [Fact]
        public void SharedTransactionJoinsAndRollsBack()
        {
            NewStore();
            ClsDataOPJointControl op = new ClsDataOPJointControl();
            ClsGlobal.objTempDataConnect.BeginTrans();
            // A second BeginTrans joins the one already open.
            ClsGlobal.objTempDataConnect.BeginTrans();
            op.insertScanInfo(Scan(0, "1", "", 1, "2024-01-05 10:00:00", "Y"), true);
            // The inner rollback undoes the shared transaction, and the outer commit that follows
            // brings nothing back.
            ClsGlobal.objTempDataConnect.RollBackTrans();
            ClsGlobal.objTempDataConnect.CommitTrans();
            Assert.Equal(0, op.getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Count);
            // mid starts at the 1-based position 2 and stops at the end of the string when the
            // length of 5 runs past it.
            Assert.Equal("ola", ClsGlobal.objTempDataConnect.DataQuery("select mid('Cola',2,5)").Rows[0][0]);
        }

        [Fact]
        public void GoodsDownloadFromTheShopDatabaseFiltersTheChosenColumn()
        {
            ClsGlobal.SelectDataType = 3;
            string sql = new ClsDataOPJointControl().getDBSQL(ClsFileFormatControl.FILEGOODS, "", ClsDataOPJointControl.getSelectField(), "B01", "00", false);
            // SelectDataType is reset before the assertion, so a failure cannot leave 3 in place
            // for later tests.
            ClsGlobal.SelectDataType = 0;
            // B01 is bound through a parameter marker, not put into the SQL text.
            Assert.Contains(" and brandno=? ", sql);
        }

        [Fact]
        public void ShopDatabaseWithoutConnectionFailsCleanly()
        {
            NewStore();
            // There is no shop database connection; the calls below with false or a branch must
            // fail without throwing.
            ClsGlobal.objDataConnect = null;
            ClsDataOPJointControl op = new ClsDataOPJointControl();
            // Both inserts return 2 when there is no shop connection.
            Assert.Equal(2, op.insertScanInfo(Scan(0, "1", "", 1, "2024-01-05 10:00:00", "Y"), false));
            Assert.Equal(2, op.insertDB(Scan(0, "1", "", 1, "2024-01-05 10:00:00", "Y"), "00"));
            // A read from the shop side returns null rather than an empty table.
            Assert.Null(op.getSaveDatas(-1, "", "", "", "", "", -1, false));
        }
    }
}
