/*
 * Overrides the plain-table text export. It reads the separator and the title-row setting stored
 * under the EXPORT format's OUT key. It then hands the table to the base writer with the EXPORT
 * field layout and GB2312 encoding.
 */
using System.Data;
using Boundary.EAI;

namespace Control.DORREVIK
{
    /// <summary>
    /// 数据库模式的导出：按文件格式EXPORT的字段、分隔符与标题行写成文本文件(GB2312)
    /// </summary>
    public class ClsJointFileOPControl : ClsFileOPControl
    {
        public override bool ExportText(string filename, DataTable dtData)
        {
            string strfiletype = ClsFileFormatControl.FILEEXPORT + "OUT";
            char separator = objFileFormatControl.getSeparator(objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.SEPARATER));
            // A title row is written only when the stored value is exactly "Y"; "y" or "Yes" mean
            // no title.
            bool hastitle = objFileFormatControl.getFileFormatValue(strfiletype, ClsFileFormatControl.HASTITLE).Equals("Y");
            return ExportText(filename, hastitle, separator, dtData, ClsFileFormatControl.FILEEXPORT, EncodingType.GB2312);
        }
    }
}
