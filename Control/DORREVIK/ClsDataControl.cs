/*
 * Imports a text or Excel file into the local table named by filetype. Format settings under
 * filetype+"IN" decide the title row, the separator and the reader. The field list maps each
 * 1-based file column to a table column. Rows are built in an all-string DataTable shaped like the
 * local table and passed to the inherited insertDataInfo inside a local transaction, whose result
 * code picks the returned message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using Boundary.EAI;
using DBAccess.EAI;
using NPOI.SS.UserModel;

namespace Control.DORREVIK
{
    /// <summary>
    /// 资料文件导入本地数据库：按文件格式(filetype+"IN")的文件类型、分隔符、标题行及各字段的导入位置
    /// </summary>
    public class ClsDataControl : ClsDataOPControl
    {
        private ClsFileFormatControl objFileFormatControl = new ClsFileFormatControl();

        /// <summary>
        /// 导入资料文件，返回显示给用户的结果
        /// </summary>
        public string importdata(string filetype, string fileName)
        {
            string typeIn = filetype + "IN";
            bool hasTitle = objFileFormatControl.getFileFormatValue(typeIn, ClsFileFormatControl.HASTITLE).Equals("Y");
            char separator = objFileFormatControl.getSeparator(objFileFormatControl.getFileFormatValue(typeIn, ClsFileFormatControl.SEPARATER));
            // Only fields with nimportIndex above 0 are imported, in ascending order; fixed-width
            // reading slices each line in this same order.
            DataRow[] fields = objFileFormatControl.getFileFormatSelect(filetype, true).Select("nimportIndex>0", "nimportIndex");
            //与本地表同样的字段，数字字段默认为0，门店默认为所有门店(*)
            DataTable dtData = new DataTable();
            foreach (DataColumn col in ClsGlobal.objTempDataConnect.DataQuery("select * from " + filetype + " where 1=0").Columns)
            {
                // Columns are added as strings, and the default fills any cell the file leaves
                // empty: a missing store becomes "*" and a missing numeric value "0".
                dtData.Columns.Add(col.ColumnName).DefaultValue = col.ColumnName.Equals("branch_no") ? "*" : (col.DataType == typeof(double) ? "0" : string.Empty);
            }
            try
            {
                List<string[]> lines = objFileFormatControl.getFileFormatValue(typeIn, ClsFileFormatControl.FILETYPE).Equals(ClsFileFormatControl.FILETYPEEXCEL)
                    ? readExcel(fileName) : readText(fileName, separator, fields);
                // The title row is the first line the reader keeps, because blank text lines and
                // empty Excel rows are dropped before this skip.
                for (int i = hasTitle ? 1 : 0; i < lines.Count; i++)
                {
                    DataRow dr = dtData.NewRow();
                    foreach (DataRow field in fields)
                    {
                        // cCustField, when non-empty, overrides cfieldName as the target column;
                        // nimportIndex 3 reads element 2 of the line.
                        string column = field["cCustField"].ToString().Length > 0 ? field["cCustField"].ToString() : field["cfieldName"].ToString();
                        int index = Convert.ToInt32(field["nimportIndex"]) - 1;
                        // Columns absent from the table, positions past the line's end and blank
                        // values are skipped, leaving the default; a line with nothing usable
                        // still adds an all-default row.
                        if (dtData.Columns.Contains(column) && index < lines[i].Length && lines[i][index].Trim().Length > 0)
                            dr[column] = lines[i][index];
                    }
                    dtData.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                // A read or parse failure returns before any transaction is opened, so nothing is
                // written.
                ClsFormInfo.LogError(ex);
                return "导入失败:" + ex.Message;
            }
            ClsGlobal.objTempDataConnect.BeginTrans();
            int result = insertDataInfo(filetype, dtData, ClsGlobal.objTempDataConnect);
            // Code 2 rolls back; any other code commits, and 1 yields the no-data message.
            if (result == 2)
            {
                ClsGlobal.objTempDataConnect.RollBackTrans();
                return "导入失败,详见日志";
            }
            ClsGlobal.objTempDataConnect.CommitTrans();
            if (result == 1) return BRATENO.Properties.CommResource.rsNoData;
            return "导入完成,共" + dtData.Rows.Count + "条";
        }

        /// <summary>
        /// 文本文件：每行按分隔符分开（引号内的分隔符不算，""为一个引号）；定长格式按各字段的导入长度(字节)依次截取
        /// </summary>
        private List<string[]> readText(string fileName, char separator, DataRow[] fields)
        {
            List<string[]> lines = new List<string[]>();
            foreach (string line in File.ReadAllLines(fileName, Encoding.Default))
            {
                if (line.Trim().Length == 0) continue;
                List<string> values = new List<string>();
                // Fixed-width lines are cut by each field's nimportLen in bytes, clamped to what
                // remains and trimmed: "AB1234" with widths 2, 3, 5 gives "AB", "123", "4".
                if (separator == ClsFileFormatControl.SEPARATERFASTENChar)
                {
                    byte[] bytes = Encoding.Default.GetBytes(line);
                    int pos = 0;
                    foreach (DataRow field in fields)
                    {
                        int len = Math.Max(0, Math.Min(Convert.ToInt32(field["nimportLen"]), bytes.Length - pos));
                        values.Add(Encoding.Default.GetString(bytes, pos, len).Trim());
                        pos += len;
                    }
                }
                else
                {
                    StringBuilder value = new StringBuilder();
                    bool inQuote = false;
                    for (int i = 0; i < line.Length; i++)
                    {
                        // A doubled quote inside quotes yields one quote, other quotes toggle
                        // quoting, and the last value is always added, so a,"b,""c""",d gives a,
                        // b,"c" and d; delimited values are not trimmed.
                        if (line[i] == '"' && inQuote && i + 1 < line.Length && line[i + 1] == '"') value.Append(line[++i]);
                        else if (line[i] == '"') inQuote = !inQuote;
                        else if (line[i] == separator && !inQuote)
                        {
                            values.Add(value.ToString());
                            value.Length = 0;
                        }
                        else value.Append(line[i]);
                    }
                    values.Add(value.ToString());
                }
                lines.Add(values.ToArray());
            }
            return lines;
        }

        /// <summary>
        /// Excel文件（xls或xlsx）的第一个工作表
        /// </summary>
        private List<string[]> readExcel(string fileName)
        {
            List<string[]> lines = new List<string[]>();
            DataFormatter formatter = new DataFormatter();
            using (FileStream fs = File.OpenRead(fileName))
            {
                // WorkbookFactory detects xls or xlsx from the stream; only the first sheet is
                // read.
                ISheet sheet = WorkbookFactory.Create(fs).GetSheetAt(0);
                for (int i = sheet.FirstRowNum; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null || row.LastCellNum <= 0) continue;
                    // LastCellNum is one past the last cell index, so the array covers every
                    // column up to it; null or cell-less rows are skipped.
                    string[] values = new string[row.LastCellNum];
                    for (int j = 0; j < values.Length; j++)
                        values[j] = formatter.FormatCellValue(row.GetCell(j));
                    lines.Add(values);
                }
            }
            return lines;
        }
    }
}
