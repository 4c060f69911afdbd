/*
 * Exports scanned records from a DataTable to several targets: an .xls workbook, delimited or
 * fixed-width text, keystrokes sent through clsKeyBoard, the clipboard, XML, and a DBF table. Most
 * exports read their column layout from objFileFormatControl.getFileFormat(filetype), keep only
 * rows flagged bexportFlag='Y', and order them by nexportIndex then nseqno. Per-format settings
 * such as digit count, quote, numeric exception and fixed separator are looked up under filetype +
 * "OUT". Each field value is read from the data row named by cfieldName, trimmed by
 * getChangeBarcode when that name contains "barcode", and then passed through getEspecialData.
 * Every public export logs any caught exception through ClsFormInfo.LogError and returns false
 * instead of throwing.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Data;
using System.Media;
using System.IO;
using NPOI.HSSF.Util;
using NPOI.XSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.SS.UserModel;
using Boundary.EAI;
using DBAccess.EAI;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;




namespace Control.DORREVIK
{
    /// <summary>
    /// Holds no per-call state besides the two helper objects, so one instance can run several
    /// exports one after another; each export builds its own workbook, writer or document from
    /// scratch.
    /// </summary>
    public class ClsFileOPControl
    {
        /// <summary>
        /// Source of the export layout (getFileFormat) and of the per-format settings
        /// (getFileFormatValue) used by every layout-driven export below; it is protected so
        /// derived exporters share the same lookups.
        /// </summary>
        protected ClsFileFormatControl objFileFormatControl = new ClsFileFormatControl();
        private ClsDataOPControl objControl = new ClsDataOPControl();
        #region 修改上传的条码的
        /// <summary>
        /// Trims a barcode in four fixed steps using the global settings: keep the left N
        /// characters, cut N from the left, keep the right N, cut N from the right; a setting of
        /// zero or less skips its step. Example with settings 10, 2, 5, 1 and "ABCDEFGHIJKLMN":
        /// keep left 10 gives "ABCDEFGHIJ", cut 2 gives "CDEFGHIJ", keep right 5 gives "FGHIJ", cut
        /// 1 gives "FGHI".
        /// </summary>
        private string getChangeBarcode(string barcode)
        {
            string strBarCode = barcode;
            // The keep steps only act when the barcode is longer than the limit, so a short
            // barcode passes through unchanged instead of failing in Substring.
            if (ClsGlobal.defaultBarcodeLeftUseNum > 0 && strBarCode.Length > ClsGlobal.defaultBarcodeLeftUseNum)
            {
                strBarCode = strBarCode.Substring(0, ClsGlobal.defaultBarcodeLeftUseNum);
            }
            // A cut step that would remove the whole barcode (length not greater than the cut
            // count) returns an empty string at once, so later steps never see a string too short
            // to cut.
            if (ClsGlobal.defaultBarcodeLeftCutNum > 0)
            {
                if (strBarCode.Length > ClsGlobal.defaultBarcodeLeftCutNum)
                {
                    strBarCode = strBarCode.Substring(ClsGlobal.defaultBarcodeLeftCutNum, strBarCode.Length - ClsGlobal.defaultBarcodeLeftCutNum);
                }
                else
                {
                    return string.Empty;
                }
            }

            // Takes the last defaultBarcodeRightUseNum characters of whatever the left-side steps
            // left over, so the right-side settings count from the trimmed value, not from the raw
            // barcode.
            if (ClsGlobal.defaultBarcodeRightUseNum > 0 && strBarCode.Length > ClsGlobal.defaultBarcodeRightUseNum)
            {
                strBarCode = strBarCode.Substring(strBarCode.Length - ClsGlobal.defaultBarcodeRightUseNum, ClsGlobal.defaultBarcodeRightUseNum);
            }
            // As with the left cut, a barcode no longer than the cut count yields an empty string
            // rather than a negative Substring length.
            if (ClsGlobal.defaultBarcodeRightCutNum > 0)
            {
                if(strBarCode.Length > ClsGlobal.defaultBarcodeRightCutNum)
                {
                    strBarCode = strBarCode.Substring(0, strBarCode.Length - ClsGlobal.defaultBarcodeRightCutNum);
                }
                else
                {
                    return string.Empty;
                }
            }
            return strBarCode;
        }
        #endregion
        /// <summary>
        /// A virtual hook for derived exporters; in this class it writes nothing and reports
        /// success.
        /// </summary>
        public virtual bool ExportText(string filename, DataTable dtData)
        {
            return true;
        }
        /// <summary>
        /// Produces the same .xls output as ExportExcel with a comma separator; the separator
        /// argument does not change the workbook content.
        /// </summary>
        public bool ExportWPSET(string filename, bool hastitle, DataTable dtData, string filetype)
        {
            return ExportExcel(filename, hastitle, ',', dtData, filetype);            
        }
        public bool ExportExcel(string filename, bool hastitle, DataTable dtData, string filetype)
        {
            return ExportExcel(filename, hastitle, ',', dtData, filetype);
        }
        /// <summary>
        /// Writes one sheet of an .xls workbook: an optional title row from each format row's
        /// ctitle, then one row per data row with one cell per exported format row, every value
        /// stored as text.
        /// </summary>
        public bool ExportExcel(string filename, bool hastitle, char separatorchar, DataTable dtData,string filetype)
        {
            try
            {
                // Any existing file is removed first; if it is locked or read-only the method logs
                // and returns false before any workbook work starts.
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            try
            {
                HSSFWorkbook hssWorkBook = new HSSFWorkbook();
                HSSFSheet sheet = (HSSFSheet)hssWorkBook.CreateSheet();
                //获取文件输出结构
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                // Select with a sort string returns the format rows in export order, so the title
                // cells and the data cells come out in the same column order.
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");

                // The sheet's default column width is nine characters for every column.
                sheet.DefaultColumnWidth = 9;
                //定义格式的输出
                HSSFCellStyle style = (HSSFCellStyle)hssWorkBook.CreateCellStyle();
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                int columnindex = 0;
                int rowindex = 0;
                HSSFRow row = null;

                // With a title the data starts on the second sheet row (rowindex 1); without one
                // it starts on the first (rowindex 0).
                if (hastitle == true)
                {
                    //输出title
                    row = (HSSFRow)sheet.CreateRow(rowindex);
                    foreach (DataRow drFormat in drFormats)
                    {
                        row.CreateCell(columnindex).SetCellValue(drFormat["ctitle"].ToString());
                        row.Cells[columnindex].CellStyle = style;
                        columnindex++;
                    }
                    rowindex++;
                }
                else
                {
                    columnindex = drFormats.Length;
                }
                //输出数据信息
                string outdata = string.Empty;
                // The digit count is read from the settings keyed by filetype + "OUT"; a missing
                // or non-numeric value makes int.Parse throw, and the method then logs and returns
                // false without writing the file.
                string strDigit = objFileFormatControl.getFileFormatValue(filetype + "OUT", ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);
                bool bExcept = objFileFormatControl.getFileFormatValue(filetype + "OUT", ClsFileFormatControl.NUMBEREXCEPT).Equals("Y");
                string strDeExcept = string.Empty;
                if (bExcept)
                {
                    strDeExcept = ClsEncryption.Decrypt(ClsGlobal.connectionsoftPass);
                }
                int tr = 0;
                foreach (DataRow dr in dtData.Rows)
                {
                    columnindex = 0;
                    // Each data row goes to sheet row rowindex + tr, so with a title and three
                    // data rows the sheet rows used are 0 (title), 1, 2 and 3.
                    row = (HSSFRow)sheet.CreateRow(rowindex + tr);
                    foreach (DataRow drFormat in drFormats)
                    {
                        // Format rows not flagged bDataFlag='Y' still produce a cell, filled from
                        // an empty string, so columns keep their position.
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            outdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            // The barcode trim is chosen by a case-insensitive substring match on
                            // the field name, so a field such as "BarCode2" is trimmed as well.
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) outdata = getChangeBarcode(outdata);
                        }
                        else outdata = "";
                        string bisNumber = drFormat["bisNumber"].ToString();
                        string cFormat = drFormat["cFormatStr"].ToString();
                        // The numeric flag, format string and digit count from the layout all go
                        // to getEspecialData, which produces the final text for the cell.
                        outdata = objFileFormatControl.getEspecialData(outdata, bisNumber, cFormat, nDigit);
                        row.CreateCell(columnindex).SetCellValue(outdata);
                        row.Cells[columnindex].CellStyle = style;
                        columnindex++;
                    }
                    tr++;
                }
                //导出
                FileStream fs = File.OpenWrite(filename);
                hssWorkBook.Write(fs);
                fs.Close();
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }
        /// <summary>
        /// Writes a fixed nine-column sheet with no layout lookup: titles are the first nine
        /// DataTable column names and each data row takes columns 0 through 8 by position.
        /// </summary>
        public bool ExportExcel(string filename, bool hastitle, DataTable dtData)
        {
            try
            {
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            try
            {
                HSSFWorkbook hssWorkBook = new HSSFWorkbook();
                HSSFSheet sheet = (HSSFSheet)hssWorkBook.CreateSheet();
                //定义格式的输出
                HSSFCellStyle style = (HSSFCellStyle)hssWorkBook.CreateCellStyle();
              
                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                int columnindex = 0;
                int rowindex = 0;
                HSSFRow row = null;

                if (hastitle == true)
                {
                    //输出title
                    row = (HSSFRow)sheet.CreateRow(rowindex);
                    foreach (DataColumn dtcolumn in dtData.Columns)
                    {
                        row.CreateCell(columnindex).SetCellValue(dtcolumn.ColumnName);
                        row.Cells[columnindex].CellStyle = style;
                        columnindex++;
                        // The title loop stops after nine names, matching the nine data cells per
                        // row; a table with fewer columns gets as many titles as it has.
                        if (columnindex == 9) break;
                    }
                    rowindex++;
                }
                else
                {
                    columnindex = dtData.Columns.Count;
                }

                //输出数据信息
                string outdata = string.Empty;
                int tr = 0;
                foreach (DataRow dr in dtData.Rows)
                {
                    row = (HSSFRow)sheet.CreateRow(rowindex + tr);
                    columnindex = 0;
                    // Indexing columns 0 to 8 means a table with fewer than nine columns throws on
                    // the first data row, which is caught, logged and returned as false.
                    for (columnindex = 0; columnindex < 9; columnindex++)
                    {
                        outdata = dr[columnindex].ToString();
                        row.CreateCell(columnindex).SetCellValue(outdata);
                        row.Cells[columnindex].CellStyle = style;
                    }
                    tr++;
                }
                //导出
                FileStream fs = File.OpenWrite(filename);
                hssWorkBook.Write(fs);
                fs.Close();
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }
        /// <summary>
        /// Exports what a DataGridView shows: only visible grid columns, in the order of the grid's
        /// Columns collection, with HeaderText as the title and DataPropertyName as the field read
        /// from dtData.
        /// </summary>
        public bool ExportDiffExcel2(string filename, bool hastitle, DataTable dtData, DataGridView dv)
        {
            try
            {
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            try
            {
                HSSFWorkbook hssWorkBook = new HSSFWorkbook();
                HSSFSheet sheet = (HSSFSheet)hssWorkBook.CreateSheet();
                //定义格式的输出
                HSSFCellStyle style = (HSSFCellStyle)hssWorkBook.CreateCellStyle();

                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                int columnindex = 0;
                int rowindex = 0;
                HSSFRow row = null;

                if (hastitle == true)
                {
                    //输出title
                    row = (HSSFRow)sheet.CreateRow(rowindex);
                    // Hidden columns are skipped in both the title loop and the data loop, so
                    // titles and values stay aligned.
                    foreach (DataGridViewColumn dgvColumn in dv.Columns)
                    {
                        if (dgvColumn.Visible)
                        {
                            row.CreateCell(columnindex).SetCellValue(dgvColumn.HeaderText);
                            row.Cells[columnindex].CellStyle = style;
                            columnindex++;
                        }
                    }
                    rowindex++;
                }
                else
                {
                    columnindex = dtData.Columns.Count;
                }

                //输出数据信息
                string outdata = string.Empty;
                int tr = 0;
                foreach (DataRow dr in dtData.Rows)
                {
                    row = (HSSFRow)sheet.CreateRow(rowindex + tr);
                    columnindex = 0;
                    foreach (DataGridViewColumn dgvColumn in dv.Columns)
                    {
                        if (dgvColumn.Visible)
                        {
                            // Each visible column must have a DataPropertyName that exists in
                            // dtData; otherwise the row lookup throws and the method returns false
                            // after logging.
                            outdata = dr[dgvColumn.DataPropertyName].ToString();
                            row.CreateCell(columnindex).SetCellValue(outdata);
                            row.Cells[columnindex].CellStyle = style;
                            columnindex++;
                        }
                    }
                    tr++;
                }
                //导出
                FileStream fs = File.OpenWrite(filename);
                hssWorkBook.Write(fs);
                fs.Close();
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }
        /// <summary>
        /// Writes either delimited text or fixed-width text. Fixed-width is chosen when separatorchar
        /// equals SEPARATERFASTENChar.
        /// </summary>
        public bool ExportText(string filename, bool hastitle, char separatorchar, DataTable dtData, string filetype, EncodingType selectEncodingType)
        {
            // Encoding.Default (the system ANSI code page) is used for any EncodingType not listed
            // in the switch.
            Encoding enc = Encoding.Default;
            switch (selectEncodingType)
            {
                case EncodingType.UNICODE: enc = Encoding.Unicode; break;
                case EncodingType.UTF8: enc = Encoding.UTF8; break;
                case EncodingType.UTF32: enc = Encoding.UTF32; break;
                case EncodingType.GB2312: enc = Encoding.GetEncoding("gb2312"); break;
            }
            // The writer is opened before the try, so a failure to create or open the file is not
            // caught here and reaches the caller; the existing file is overwritten, not appended
            // to.
            StreamWriter sw = new StreamWriter(filename,false,enc);
            try
            {
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                // The same layout filter and order as the Excel export, so text columns line up
                // with the workbook columns for a given filetype.
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");
                string strValue = string.Empty;
                int nColumnIndex = 0;

                string strfiletype = filetype + "OUT";
                // The fixed-width separator text is only used when it is non-empty; getSeparator
                // turns the setting into the single character placed between padded fields.
                string strFixedSeparate = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.FIXEDSEPARATER);
                char fixedseparatorchar = objFileFormatControl.getSeparator(strFixedSeparate);

                string strDigit = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);
                if (hastitle == true)
                {
                    foreach (DataRow drFormat in drFormats)
                    {
                        
                        nColumnIndex++;
                        // Fixed-width titles are padded by FillString to each column's nexportLen,
                        // with the fixed separator between columns but not before the first.
                        if (separatorchar == ClsFileFormatControl.SEPARATERFASTENChar)
                        {
                            if (nColumnIndex > 1)
                            {
                                if (strFixedSeparate.Length > 0) strValue += fixedseparatorchar.ToString();
                            }
                            strValue += ClsBitDataControl.FillString(drFormat["ctitle"].ToString(), int.Parse(drFormat["nexportLen"].ToString()));
                        }
                        else
                        {
                            // Delimited titles are joined with the separator and are never quoted.
                            if (nColumnIndex == 1) strValue = drFormat["ctitle"].ToString();
                            else strValue += separatorchar.ToString() + drFormat["ctitle"].ToString();
                        }
                    }
                    sw.WriteLine(strValue);
                }
                strValue = string.Empty;
                //导出具体数据

                string Quote = objFileFormatControl.getFileFormatValue(strfiletype,ClsFileFormatControl.QUOTE);
                // When NUMBEREXCEPT is "Y", columns flagged as numeric are left unquoted;
                // otherwise every field is quoted whenever a quote is configured.
                bool bExcept = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBEREXCEPT).Equals("Y");
                string cQuote = Quote;
                // cQuote falls back to a double quote for wrapping values that contain the
                // separator, while Quote keeps the configured value, so an empty setting still
                // quotes those values but no others.
                if (cQuote.Length == 0) cQuote = "\"";
                bool biDouble = false;
                string strOutdata = string.Empty;
                foreach (DataRow dr in dtData.Rows)
                {
                    strValue = string.Empty;
                    nColumnIndex = 0;
                    foreach (DataRow drFormat in drFormats)
                    {
                        nColumnIndex++;
                        biDouble = false;
                        string bisNumber = drFormat["bisNumber"].ToString();
                        string cFormat = drFormat["cFormatStr"].ToString();
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            strOutdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) strOutdata =getChangeBarcode(strOutdata);
                            // In delimited mode a value containing the separator has its double
                            // quotes doubled and is wrapped in cQuote. Example with separator ','
                            // and value a"b,c: it becomes "a""b,c" and biDouble stops it being
                            // quoted a second time below.
                            if (separatorchar != ClsFileFormatControl.SEPARATERFASTENChar && strOutdata.IndexOf(separatorchar) >= 0)
                            {
                                if (strOutdata.IndexOf('"') >= 0) strOutdata = strOutdata.Replace("\"", "\"\"");
                                strOutdata = cQuote + strOutdata + cQuote;
                                biDouble = true;
                            }
                        }
                        else strOutdata = "";
                        // getEspecialData runs after the separator quoting, so it receives the
                        // already-wrapped text for such values.
                        strOutdata =objFileFormatControl.getEspecialData(strOutdata, bisNumber, cFormat, nDigit);
                        if (separatorchar == ClsFileFormatControl.SEPARATERFASTENChar)
                        {
                            if (nColumnIndex > 1)
                            {
                                if (strFixedSeparate.Length > 0) strValue += fixedseparatorchar.ToString();
                            } 
                            strValue += ClsBitDataControl.FillString(strOutdata, int.Parse(drFormat["nexportLen"].ToString()));
                        }
                        else
                        {
                            // The general quoting rule: skip values already wrapped above, skip
                            // when no quote is configured, and skip numeric columns when
                            // NUMBEREXCEPT is on.
                            if (!biDouble && Quote.Length > 0 && (!bExcept || bisNumber.Equals("N"))) strOutdata = cQuote + strOutdata + cQuote;
                            if (nColumnIndex == 1) strValue = strOutdata;
                            else 
                            {
                                // A '\r' separator puts each field of a record on its own line by
                                // joining fields with CR LF; WriteLine then ends the record.
                                if (separatorchar.Equals('\r'))
                                {
                                    strValue += "\r\n" + strOutdata;                                   
                                }
                                else
                                {
                                    strValue += separatorchar.ToString() + strOutdata;
                                }

                                
                            }
                        }
                    }
                    // Each record is written as one line; records built before an exception stay
                    // in the file because the finally block still flushes and closes the writer.
                    sw.WriteLine(strValue);
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
                // Flush and Close run on both success and failure, releasing the file handle
                // before the method returns.
                sw.Flush();
                sw.Close();
            }
            return true;
        }
        /// <summary>
        /// Builds the same records as the text export (no title line) but sends them through
        /// clsKeyBoard.SetCharTokeyboard instead of a file. In delimited mode each field is sent as
        /// soon as it is ready, preceded by the separator from the second field on.
        /// </summary>
        public bool ExportCursor(char separatorchar, DataTable dtData, string filetype)
        {
            try
            {
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");
                string strValue = string.Empty;
                string strHeadvalue = string.Empty;
                int nColumnIndex = 0;

                string strfiletype = filetype + "OUT";
                string strFixedSeparate = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.FIXEDSEPARATER);
                char fixedseparatorchar = objFileFormatControl.getSeparator(strFixedSeparate);

                string strDigit = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);
                
                string Quote = objFileFormatControl.getFileFormatValue(strfiletype,ClsFileFormatControl.QUOTE);
                bool bExcept =  objFileFormatControl.getFileFormatValue(strfiletype,ClsFileFormatControl.NUMBEREXCEPT).Equals("Y");
                
                string cQuote = Quote;
                if (cQuote.Length == 0) cQuote = "\"";
                string strOutdata = string.Empty;
                string sKey = string.Empty;
                bool biDouble = false;
                // sKey holds the separator as a string, sent between fields; unlike the text
                // export a '\r' separator is sent as-is rather than as CR LF.
                sKey += separatorchar.ToString();
                strHeadvalue = string.Empty;
                foreach (DataRow dr in dtData.Rows)
                {
                    strValue = string.Empty;
                    nColumnIndex = 0;
                    foreach (DataRow drFormat in drFormats)
                    {
                        nColumnIndex++;
                        biDouble =false;
                        string bisNumber =drFormat["bisNumber"].ToString();
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            strOutdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) strOutdata = getChangeBarcode(strOutdata);
                            if (separatorchar != ClsFileFormatControl.SEPARATERFASTENChar && strOutdata.IndexOf(separatorchar) >= 0)
                            {
                                if (strOutdata.IndexOf('"') >= 0) strOutdata = strOutdata.Replace("\"", "\"\"");
                                strOutdata = cQuote + strOutdata + cQuote;
                                biDouble = true;
                            }
                        }
                        else strOutdata = "";
                        string cFormat = drFormat["cFormatStr"].ToString();
                        strOutdata =objFileFormatControl.getEspecialData(strOutdata, bisNumber, cFormat, nDigit);
                        if (separatorchar == ClsFileFormatControl.SEPARATERFASTENChar)
                        {
                            if (nColumnIndex > 1)
                            {
                                if (strFixedSeparate.Length > 0) strValue += fixedseparatorchar.ToString();
                            }
                            strValue += ClsBitDataControl.FillString(strOutdata, int.Parse(drFormat["nexportLen"].ToString()));
                        }
                        else
                        {
                            if (!biDouble && Quote.Length > 0 && (!bExcept || bisNumber.Equals("N"))) strOutdata = cQuote + strOutdata + cQuote;
                            // The first field is sent without a leading separator, matching how
                            // strValue starts a new record.
                            if (nColumnIndex == 1)
                            {
                                clsKeyBoard.SetCharTokeyboard(strOutdata); 
                                strValue = strOutdata;
                            }
                            else 
                            {
                                // Separator and field are sent as two calls, in that order, so the
                                // receiving side sees them in record order.
                                clsKeyBoard.SetCharTokeyboard(sKey);
                                clsKeyBoard.SetCharTokeyboard(strOutdata);
                                strValue += separatorchar.ToString() + strOutdata;
                            }
                        }
                    }
                    // A fixed-width record is only collected field by field above, so it is typed whole here.
                    if (separatorchar == ClsFileFormatControl.SEPARATERFASTENChar) clsKeyBoard.SetCharTokeyboard(strValue);
                    // Every record, delimited or fixed-width, is ended by sending CR LF.
                    clsKeyBoard.SetCharTokeyboard("\r\n");
                    // A 50 ms pause follows every record, so sending N records takes at least N ×
                    // 50 ms on the calling thread.
                    System.Threading.Thread.Sleep(50);
                    if (strHeadvalue.Length > 0)
                    {
                        clsKeyBoard.SetCharTokeyboard(strValue);//用于设置发送网页的键盘信息
                        strValue = string.Empty;
                    }    
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }

        /// <summary>
        /// Builds the same delimited or fixed-width records as ExportText, ends each with CR LF,
        /// and places the whole text on the clipboard in one call; no title line is included.
        /// </summary>
        public bool ExportClipBoard(char separatorchar, DataTable dtData, string filetype)
        {
            try
            {
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");
                string strValue = string.Empty;
                string strHeadvalue = string.Empty;
                int nColumnIndex = 0;

                string strfiletype = filetype + "OUT";
                string strFixedSeparate = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.FIXEDSEPARATER);
                char fixedseparatorchar = objFileFormatControl.getSeparator(strFixedSeparate);

                string strDigit = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);

                string Quote = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.QUOTE);
                bool bExcept = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBEREXCEPT).Equals("Y");
                string cQuote = Quote;
                if (cQuote.Length == 0) cQuote = "\"";
                string strOutdata = string.Empty;
                bool biDouble = false;
                strHeadvalue = string.Empty;
                foreach (DataRow dr in dtData.Rows)
                {
                    strValue = string.Empty;
                    nColumnIndex = 0;
                    foreach (DataRow drFormat in drFormats)
                    {
                        nColumnIndex++;
                        biDouble = false;
                        string bisNumber = drFormat["bisNumber"].ToString();
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            strOutdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) strOutdata = getChangeBarcode(strOutdata);
                            if (separatorchar != ClsFileFormatControl.SEPARATERFASTENChar && strOutdata.IndexOf(separatorchar) >= 0)
                            {
                                if (strOutdata.IndexOf('"') >= 0) strOutdata = strOutdata.Replace("\"", "\"\"");
                                strOutdata = cQuote + strOutdata + cQuote;
                                biDouble = true;
                            }
                        }
                        else strOutdata = "";
                        string cFormat = drFormat["cFormatStr"].ToString();
                        strOutdata = objFileFormatControl.getEspecialData(strOutdata, bisNumber, cFormat, nDigit);
                        if (separatorchar == ClsFileFormatControl.SEPARATERFASTENChar)
                        {
                            if (nColumnIndex > 1)
                            {
                                if (strFixedSeparate.Length > 0) strValue += fixedseparatorchar.ToString();
                            }
                            strValue += ClsBitDataControl.FillString(strOutdata, int.Parse(drFormat["nexportLen"].ToString()));
                        }
                        else
                        {
                            if (!biDouble && Quote.Length > 0 && (!bExcept || bisNumber.Equals("N"))) strOutdata = cQuote + strOutdata + cQuote;
                            if (nColumnIndex == 1)
                            {
                                strValue = strOutdata;
                            }
                            else
                            {
                                // As in ExportText, a '\r' separator puts each field on its own
                                // line within the clipboard text.
                                if (separatorchar.Equals('\r'))
                                {
                                    strValue += "\r\n" + strOutdata;
                                }
                                else
                                {
                                    strValue += separatorchar.ToString() + strOutdata;
                                }
                              
                            }
                        }
                    }
                    // Records are appended to strHeadvalue, so three rows give three CR
                    // LF-terminated lines in one string.
                    strValue += "\r\n";                   
                    strHeadvalue += strValue;
                }
                // All records go to the clipboard in one call.
                if (strHeadvalue.Length > 0)
                {
                    // The length check keeps an empty table from reaching Clipboard.SetText, which
                    // rejects empty text; in that case the clipboard is left unchanged and true is
                    // returned. SetText also needs an STA thread, and the exception raised
                    // otherwise is caught and logged here.
                    Clipboard.SetText(strHeadvalue, TextDataFormat.Text);
                    strHeadvalue = string.Empty;
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }
        #region XML
        /// <summary>
        /// Saves an XML document with a ROOT element holding one scaninfo element per data row;
        /// each exported format row becomes a child element named after its cfieldName, containing
        /// the formatted value as text.
        /// </summary>
        public bool ExportXML(string filename,DataTable dtData, string filetype)
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                // Creating an XmlDeclaration node with empty arguments gives a default
                // declaration, which must be the document's first child.
                XmlNode node = doc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                doc.AppendChild(node);
                // ROOT is appended after the declaration, which is why rows are later attached
                // through ChildNodes.Item(1).
                XmlElement nodelement = doc.CreateElement("", "ROOT", "");
                doc.AppendChild(nodelement);

                XmlElement node1, node2;
                XmlText text;
                string strfiletype=filetype+"OUT";
                string strDigit = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");

                int columnindex = 0;
                foreach (DataRow dr in dtData.Rows)
                {
                    node1 = doc.CreateElement("scaninfo");
                    doc.ChildNodes.Item(1).AppendChild(node1);
                    foreach (DataRow drFormat in drFormats)
                    {
                        columnindex++;
                        columnindex++;
                        string outdata = string.Empty;
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            outdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) outdata = getChangeBarcode(outdata);
                        }
                        else outdata = "";
                        string bisNumber = drFormat["bisNumber"].ToString();
                        string cFormat = drFormat["cFormatStr"].ToString();
                        outdata = objFileFormatControl.getEspecialData(outdata, bisNumber, cFormat, nDigit);
                        // Element names come from cfieldName even for rows not flagged
                        // bDataFlag='Y'; a field name that is not a valid XML name makes
                        // CreateElement throw, and nothing is saved.
                        node2 = doc.CreateElement(drFormat["cfieldName"].ToString());
                        text = doc.CreateTextNode(outdata);
                        node2.AppendChild(text);
                        node1.AppendChild(node2);
                    }
                }
                doc.Save(filename);
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {

            }
            return true;
        }
        #endregion
        /// <summary>
        /// Writes a four-column sheet that splits each row's "barcode" value into three segments of
        /// configured lengths, followed by its "Amount"; no layout lookup or getChangeBarcode trim
        /// is applied here.
        /// </summary>
        public bool ExportFZExcel(string filename, bool hastitle, DataTable dtData)
        {
            try
            {
                if (File.Exists(filename)) File.Delete(filename);
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            try
            {
                HSSFWorkbook hssWorkBook = new HSSFWorkbook();
                HSSFSheet sheet = (HSSFSheet)hssWorkBook.CreateSheet();
                //定义格式的输出
                HSSFCellStyle style = (HSSFCellStyle)hssWorkBook.CreateCellStyle();

                style.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
                style.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
                int columnindex = 0;
                int rowindex = 0;
                int i;
                HSSFRow row = null;
                string strtitle, barcode, Amount, barAfter, barBefore;
                int barOne, barTwo, barThree, barLength;

                if (hastitle == true)
                {
                    //输出title
                    strtitle = DBAccess.EAI.ClsGlobal.defaultFZTitle;
                    // Titles come from the comma-separated defaultFZTitle setting plus one fixed
                    // extra header cell, so the title row has one more cell than the setting
                    // lists, while data rows always fill cells 0 to 3.
                    string[] titles = strtitle.Split(new Char[] { ',' });
                    row = (HSSFRow)sheet.CreateRow(rowindex);
                    for(i = 0; i < titles.Length; i++)
                    {
                        row.CreateCell(columnindex).SetCellValue(titles[i]);
                        row.Cells[columnindex].CellStyle = style;
                        columnindex++;
                    }
                    row.CreateCell(columnindex).SetCellValue("数量");
                    row.Cells[columnindex].CellStyle = style;
                    columnindex++;
                    rowindex++;
                }
                else
                {
                    columnindex = 4;
                }
                //输出数据信息
                barcode = string.Empty;
                
                int tr = 0;                
                // Segment lengths are read once before the loop, so every row is split the same
                // way.
                barOne = ClsGlobal.defaultFZBarcodeFirstLen;
                barTwo = ClsGlobal.defaultFZBarcodeSecondLen;
                barThree = ClsGlobal.defaultFZBarcodeThirdLen;
                foreach (DataRow dr in dtData.Rows)
                {
                    columnindex = 0;
                    row = (HSSFRow)sheet.CreateRow(rowindex + tr);
                    // columnindex is reused below as the running offset into the barcode, not as a
                    // cell number; cells are addressed as 0 to 3 directly.
                    barcode = dr["barcode"].ToString();
                    barLength = barcode.Length;
                    if (barOne > 0)
                    {
                        // Example with lengths 4, 5, 6 and barcode "6901234567892" (13
                        // characters): the first segment is "6901" and the offset moves to 4.
                        barBefore = barcode.Substring(columnindex, Math.Min(barOne, barLength - columnindex));
                        columnindex = columnindex + barOne;
                    }
                    else barBefore = string.Empty;
                    row.CreateCell(0).SetCellValue(barBefore);
                    row.Cells[0].CellStyle = style;

                    // Continuing the example: offset 4 < 13, so the second segment is Substring(4,
                    // 5) = "23456" and the offset moves to 9; the third is Substring(9, Min(6, 4))
                    // = "7892". A segment length of zero or less, or an offset already past the
                    // end, gives an empty cell and leaves the offset unchanged.
                    if (barTwo > 0 && columnindex < barLength)
                    {
                        barAfter = barcode.Substring(columnindex, Math.Min(barTwo, barLength - columnindex));
                        columnindex = columnindex + barTwo;
                    }
                    else barAfter = string.Empty;
                    row.CreateCell(1).SetCellValue(barAfter);
                    row.Cells[1].CellStyle = style;

                    if (barThree > 0 && columnindex < barLength)
                    {
                        barAfter = barcode.Substring(columnindex, Math.Min(barThree, barLength - columnindex));
                        columnindex = columnindex + barThree;
                    }
                    else barAfter = string.Empty;
                    row.CreateCell(2).SetCellValue(barAfter);
                    row.Cells[2].CellStyle = style;

                    // The data table must have "barcode" and "Amount" columns; a missing one
                    // throws on the first row and the method returns false.
                    Amount = dr["Amount"].ToString();
                    row.CreateCell(3).SetCellValue(Amount);
                    row.Cells[3].CellStyle = style;
                    tr++;
                }
                //导出
                FileStream fs = File.OpenWrite(filename);
                hssWorkBook.Write(fs);
                fs.Close();
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
            }
            return true;
        }

        #region 打印出来的数据
        /// <summary>
        /// Writes a DBF file through clsDBFParser: one character field per exported format row,
        /// named from ctitle with width nexportLen, then one record per data row in layout order.
        /// </summary>
        public bool ExportDBF(string filename, DataTable dtData, string filetype)
        {
            clsDBFParser clsdbf = new clsDBFParser(); //用于生产生产的文件
            // An existing file is removed through clsdbf.del_file before the try, so a failure
            // there is not caught by this method.
            if (File.Exists(filename))
            {
                clsdbf.del_file(filename);
            }
            try
            {
                DataTable dtFormat = objFileFormatControl.getFileFormat(filetype);
                DataRow[] drFormats = dtFormat.Select("bexportFlag='Y'", "nexportIndex,nseqno");
                string strValue = string.Empty;
                int nColumnIndex = 0;

                string strfiletype = filetype + "OUT";
                string strFixedSeparate = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.FIXEDSEPARATER);
                char fixedseparatorchar = objFileFormatControl.getSeparator(strFixedSeparate);

                string strDigit = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.NUMBERDIGIT);
                int nDigit = int.Parse(strDigit);
                foreach (DataRow drFormat in drFormats)
                {
                    clsdbf.dbf[nColumnIndex].name = drFormat["ctitle"].ToString();
                    clsdbf.dbf[nColumnIndex].type = (byte)'C';// char型
                    // The width is cast to byte, which keeps only the low eight bits; a configured
                    // length of 300 would become 44.
                    clsdbf.dbf[nColumnIndex].width = (byte)int.Parse(drFormat["nexportLen"].ToString());//字符长度
                    nColumnIndex++;
                }

                // nColumnIndex now equals the number of exported format rows, and that count tells
                // createdbf how many entries of clsdbf.dbf to use as field definitions.
                clsdbf.createdbf(filename, nColumnIndex, ref clsdbf.dbf);
                clsdbf.opendbf(filename);
                string Quote = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.QUOTE);
                bool bExcept = objFileFormatControl.getFileFormatValue(strfiletype,ClsFileFormatControl.NUMBEREXCEPT).Equals("Y");
                string cQuote = Quote;
                if (cQuote.Length == 0) cQuote = "\"";
                bool biDouble = false;
                string strOutdata = string.Empty;
                foreach (DataRow dr in dtData.Rows)
                {
                    strValue = string.Empty;
                    nColumnIndex = 0;
                    // Values from the previous record are cleared before filling the next, so a
                    // field left unset does not carry over.
                    clsdbf.clear_dbfvalues();//清空变量
                    foreach (DataRow drFormat in drFormats)
                    {
                        biDouble = false;
                        string bisNumber =drFormat["bisNumber"].ToString();
                        string cFormat = drFormat["cFormatStr"].ToString();
                        if (drFormat["bDataFlag"].ToString().Equals("Y"))
                        {
                            strOutdata = dr[drFormat["cfieldName"].ToString()].ToString();
                            if (drFormat["cfieldName"].ToString().ToLower().IndexOf("barcode") >= 0) strOutdata = getChangeBarcode(strOutdata);
                        }
                        else strOutdata = "";
                        strOutdata =objFileFormatControl.getEspecialData(strOutdata, bisNumber, cFormat, nDigit);
                        // Values are assigned by position, in the same order the field definitions
                        // were created, so each value lands in its matching DBF column.
                        clsdbf.dbf[nColumnIndex].value = strOutdata;
                        nColumnIndex++;                        
                    }
                    clsdbf.add_record();
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                return false;
            }
            finally
            {
                // close runs on both success and failure, including when createdbf or opendbf
                // throws.
                clsdbf.close();
            }
             
            return true;
        }
        #endregion
    }
}
