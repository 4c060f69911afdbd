/*
 * Creates the DBF file for scan records from the EXPORT file format, with one character field per
 * format row, named by cfieldName and as wide as nexportLen.
 */
using System.Data;

namespace Control.DORREVIK
{
    /// <summary>
    /// 采集记录的DBF表：字段为文件格式EXPORT的各字段(字符型，宽度为导出长度)
    /// </summary>
    public class clsSaveData : clsDBFParent
    {
        public override void createfile(string filepathname)
        {
            DataTable dtFormat = new ClsFileFormatControl().getFileFormat(ClsFileFormatControl.FILEEXPORT);
            // Format rows beyond clsDBFParser.MAX_FIELD_NUM are left out of the table.
            int count = System.Math.Min(dtFormat.Rows.Count, clsDBFParser.MAX_FIELD_NUM);
            DBF[] fields = new DBF[count];
            for (int i = 0; i < count; i++)
            {
                fields[i].name = dtFormat.Rows[i]["cfieldName"].ToString();
                fields[i].type = (byte)'C';
                fields[i].width = (byte)int.Parse(dtFormat.Rows[i]["nexportLen"].ToString());
            }
            objDBParser.createdbf(filepathname, count, ref fields);
        }
    }
}
