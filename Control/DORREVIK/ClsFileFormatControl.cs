/*
 * Reads and writes the field-mapping rows of the FileFormat table and its FileFormat_en twin, and
 * turns them into SQL text and reformatted values for import and export. Each row is keyed by
 * ctype and cfieldName and maps a program field to a source column or expression held in
 * cCustField, with flags such as bDataFlag, bdisplayFlag and bisNumber. Most readers pick
 * FileFormat or FileFormat_en from the application culture, while several writers update both
 * tables so they stay in step. Per-type settings such as the source table and base condition sit
 * in extra rows whose ctype is the type name plus "DB" or "SELECT"; getFileFormatValue reads them.
 * The SQL builders combine those settings with the mapping rows and caller filters, and return the
 * statement text without running it.
 */
using System;
using System.Data;

using Entity.STK;
using System.Globalization;



namespace Control.DORREVIK
{
    /// <summary>
    /// Holds no instance state: every method reads ClsGlobal and the database on each call, so
    /// results follow whatever the mapping tables hold at that moment.
    /// </summary>
    public class ClsFileFormatControl
    {
        /// <summary>
        /// Field-name keys for settings rows; TABLENAME and CONDITION are read by the SQL builders
        /// from the rows whose ctype is the file type plus "DB".
        /// </summary>
        public static string FILETYPE = "FILETYPE";
        public static string SEPARATER = "SEPARATER";
        public static string HASTITLE = "HASTITLE";
        public static string QUOTE = "QUOTE";
        public static string NUMBEREXCEPT = "NUMBEREXCEPT";
        public static string ALLOWNULL = "ALLOWNULL";
        public static string FIXEDSEPARATER = "FIXEDSEPARATER";
        public static string TABLENAME = "TABLENAME";
        public static string CONDITION = "CONDITION";

        /// <summary>
        /// Separator setting texts matched by getSeparator: comma and semicolon are compared
        /// exactly, while Tab, Fixed and CR are compared case-insensitively and map to a tab, 'F'
        /// and a carriage return.
        /// </summary>
        public static string SEPARATERCOMMA = ",";
        public static string SEPARATERSEMICOLON = ";";
        public static string SEPARATERTAB = "Tab";
        public static string SEPARATERFASTENLEN = "Fixed";
        public static string SEPARATERRETURN = "CR";
        /// <summary>
        /// Returned by getSeparator in place of a delimiter character when the setting is Fixed.
        /// </summary>
        public static char SEPARATERFASTENChar = 'F';

        public static string FILETYPEEXCEL = "MS Excel";
        public static string FILETYPECSV = "CSV";
        public static string FILETYPETXT = "TXT";
        public static string FILETYPEXML = "XML";
        public static string FILETYPECLIPBOARD = "Clipboard";
        public static string FILETYPECURSOR = "Cursor";
        public static string FILETYPEDRUGXML = "DRUGXML";
        public static string FILETYPEWPSET = "WPS ET";
        public static string FILETYPEDBF = "DBF";
        public static string FILETYPEDRUGXML3 = "DRUGXML3";
        public static string FILETYPEDRUGXML3E = "DRUGXML3e";
        
        
        public static string NUMBERDIGIT = "NUMBERDIGIT";
        /// <summary>
        /// cfieldName of the row under filetype+"SELECT" whose cdisplayName holds the word
        /// getSelectCon places between saved conditions.
        /// </summary>
        public static string SELECTCONSEPARATE = "CONSEPARATE";

        /// <summary>
        /// View and table names that double as ctype values in FileFormat; appending "DB" gives the
        /// settings type holding the source TABLENAME and CONDITION, as the goods and bills
        /// builders below do.
        /// </summary>
        public static string FILEBILLS = "v_QR_Bills";
        public static string FILEGOODS = "v_QR_GOODS";
        
        public static string FILEUSERS = "v_QR_User";
        public static string FILESTOCK = "v_QR_Branch";
        public static string FILEVENDOR = "v_QR_Vendor";
        public static string FILECUSTOMER = "v_QR_Customer";
        public static string FILESAVEDATA = "t_QR_ScanInfo";

        public static string FILEBRTSTOCK = "v_DALTETEC_Branch";
        public static string FILEBRTSAVEDATA = "v_DALTETEC_scaninfo";

        public static string FILETABLETYPE = "TABLETYPE";

        public static string FILEFILEFORMAT = "FILEFORMAT";
        public static string FILEFILEFORMAT_EN = "FILEFORMAT_EN";

        public static string FILEASSET = "ASSET";
        public static string FILEASSETM = "ASSETM";
        public static string FILEBASEDATA = "BASEDATA";
        public static string FILEPRICES = "PRICES";

        /// <summary>
        /// Same text as the 'SHOWTITLE' ctype literal written into the show-title queries below.
        /// </summary>
        public static string TYPESHOWTITLE = "SHOWTITLE";
        public static string FILECOLOR = "Color";
        public static string FILESIZE = "Cize";
        public static string FILEEXPORT = "EXPORT";
        public static string FILEEXPORT_2 = "EXPORT_2";
        public static string FILESCANINFO = "SCANINFO";

        /// <summary>
        /// Table names used by the culture switch: readers and writers replace every occurrence of
        /// FILEFORMATNAME in their SQL text with FILEFORMATNAME_EN, and the SQL literals spell
        /// FileFormat with this exact casing, which the case-sensitive string.Replace requires.
        /// </summary>
        public static string FILEFORMATNAME = "FileFormat";
        public static string FILEFORMATNAME_EN = "FileFormat_en";
        public static string FILEFORMATNAME_RU = "FileFormat_ru";


        /// <summary>
        /// Reformats one value by kind: strisnumber "Y" treats it as a number, "D" as a date and
        /// "N" as text to pad; any other flag returns data unchanged. The three checks are separate
        /// ifs, but each compares against a different literal, so at most one branch runs.
        /// </summary>
        public string getEspecialData(string data, string strisnumber, string strFormatStr, int numberlen)
        {
            string returndata = data;
            // Text that does not parse becomes 0 instead of failing, so "abc" with numberlen 2
            // yields "0.00" with the current culture's decimal mark. A format string takes
            // priority; numberlen only matters when no format string is set.
            if (strisnumber.Equals("Y"))
            {
                double tempdouble;
                try
                {
                    // double.Parse uses the current culture, so the same text can differ by
                    // culture: under en-US "1,5" parses as 15 because the comma is a group
                    // separator.
                    tempdouble = double.Parse(returndata);
                }
                catch
                {
                    tempdouble = 0;
                }

                if (strFormatStr != null && strFormatStr.Length > 0)
                {
                    try
                    {
                        returndata = tempdouble.ToString(strFormatStr);
                    }
                    catch (Exception E)
                    {
                        Boundary.EAI.ClsFormInfo.LogError(E);
                        Boundary.EAI.ClsFormInfo.LogInfo(strFormatStr + " format is error.");
                        // A bad numeric format gives "0", whereas the date branch falls back to
                        // the original text on failure.
                        returndata = "0";
                    }
                }
                else
                {

                    // A negative numberlen skips rounding and leaves the text exactly as passed
                    // in, not the parsed double, so "abc" stays "abc". Example: "3.14159" with
                    // numberlen 2 uses format "f2" and gives "3.14". Both insert builders in this
                    // class pass -1.
                    if (!(numberlen < 0))
                    {

                        returndata = tempdouble.ToString("f" + numberlen.ToString());
                    }
                }
            }

            if (strisnumber.Equals("D"))
            {
                // Dates are only touched when a format string is given. Values of ten or more
                // characters are parsed with ClsGlobal.dtFormat, the pattern getINSERTSQLCommand
                // uses to write Receive, while exactly eight characters are read as yyyyMMdd; any
                // other length passes through unchanged.
                if (strFormatStr != null && strFormatStr.Length > 0)
                {
                    if (returndata.Length >= 10)
                    {

                        try
                        {

                            // ParseExact needs the whole text to match dtFormat; any mismatch
                            // lands in the outer catch, which logs and restores the original data.
                            DateTime t = DateTime.ParseExact(returndata, DBAccess.EAI.ClsGlobal.dtFormat, CultureInfo.CurrentCulture);

                            try
                            {
                                returndata = t.ToString(strFormatStr);
                            }
                            catch (Exception E)
                            {
                                Boundary.EAI.ClsFormInfo.LogError(E);
                                Boundary.EAI.ClsFormInfo.LogInfo(strFormatStr + " format is error.");
                                returndata = data;
                            }
                        }

                        catch (Exception E)
                        {
                            Boundary.EAI.ClsFormInfo.LogError(E);
                            Boundary.EAI.ClsFormInfo.LogInfo(returndata + " datetime is error.");
                            returndata = data;
                        }
                    }

                    else if (returndata.Length == 8)
                    {
                        try
                        {
                            // An eight-digit year-month-day stamp is parsed and then reshaped by
                            // strFormatStr; a parse error and a format error both restore the
                            // original data.
                            DateTime t = DateTime.ParseExact(returndata, "yyyyMMdd", CultureInfo.CurrentCulture);

                            try
                            {
                                returndata = t.ToString(strFormatStr);
                            }
                            catch (Exception E)
                            {
                                Boundary.EAI.ClsFormInfo.LogError(E);
                                Boundary.EAI.ClsFormInfo.LogInfo(strFormatStr + " format is error.");
                                returndata = data;
                            }
                        }

                        catch (Exception E)
                        {
                            Boundary.EAI.ClsFormInfo.LogError(E);
                            Boundary.EAI.ClsFormInfo.LogInfo(returndata + " datetime is error.");
                            returndata = data;
                        }
                    }
                }
            }
            if (strisnumber.Equals("N"))
            {
                // The format is a side letter followed by a count: "L10" calls FillStringLeft with
                // 10 and "R6" calls FillString with 6; the letter is upper-cased, so "l10" acts
                // like "L10". int.Parse has no catch here, so a tail such as "Lx" throws out of
                // this method, and any other letter leaves the text unchanged.
                if (strFormatStr != null && strFormatStr.Length >= 2)
                {
                    string tempstr = string.Empty;
                    tempstr = strFormatStr.Substring(0, 1).ToUpper();
                    int tempno = int.Parse(strFormatStr.Substring(1));
                    if (tempstr.Equals("L"))
                    {
                        returndata = ClsBitDataControl.FillStringLeft(returndata, tempno);
                    }
                    if (tempstr.Equals("R"))
                    {
                        returndata = ClsBitDataControl.FillString(returndata, tempno);
                    }
                }
            }
            return returndata;
        }

        /// <summary>
        /// Passes "useOBM_" plus the type to ExecuteSP, then blanks cCustField on every hidden row
        /// of FileFormat. That update has no ctype filter, so hidden rows of all types lose their
        /// mapping, and it touches FileFormat only; blanked rows then drop out of
        /// getFileFormatSelect in non-local mode.
        /// </summary>
        public void useFileFormatDefaultSetting(string typename)
        {
            // Example: FILEGOODS gives the name useOBM_v_QR_GOODS.
            string strsql = "useOBM_" + typename;
            DBAccess.EAI.ClsGlobal.objTempDataConnect.ExecuteSP(strsql);

            strsql = "update " + FILEFORMATNAME + " set cCustField='' where bdisplayFlag<>'Y'";
            DBAccess.EAI.ClsGlobal.objTempDataConnect.ExecuteSP(strsql);
        }

        /// <summary>
        /// Passes clearOBM_&lt;type&gt; and then useOBM_&lt;type&gt;_en to ExecuteSP, in that
        /// order.
        /// </summary>
        public void clearFileFormatDefaultSetting(string typename)
        {
            string strsql = "clearOBM_" + typename;
            DBAccess.EAI.ClsGlobal.objTempDataConnect.ExecuteSP(strsql);
            strsql = "useOBM_" + typename + "_en";
            DBAccess.EAI.ClsGlobal.objTempDataConnect.ExecuteSP(strsql);
        }

        /// <summary>
        /// Resets the saved filter columns cOperator and cReducedValue for one type in both tables,
        /// which leaves getSelectCon nothing to build for it. The second run reuses the same text
        /// with FileFormat swapped for FileFormat_en.
        /// </summary>
        public void clearFileFormatSelect(string typename)
        {
            string strsql = "update FileFormat  set cOperator='',cReducedValue=''  where ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename);
            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);
            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

        }



        #region

        #region table FileFormat

        /// <summary>
        /// Returns the displayed rows with bDataFlag 'Y' for one type, ordered by nseqno;
        /// getINSERTSQLCommand2 relies on this filter.
        /// </summary>
        public DataTable getUsedFieldsFileFormat(string typename)
        {
            string strsql = "select *  from FileFormat where bDataFlag='Y' and bdisplayFlag='Y' and ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + "order by nseqno";

            // Example: "en-US" or "ru-RU" switch to FileFormat_en, while "zh-CN" (lower-cased to
            // "zh-cn") and the invariant culture's empty name keep FileFormat.
            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }


        /// <summary>
        /// Like getUsedFieldsFileFormat but without the bDataFlag filter, so callers receive every
        /// displayed row and test bDataFlag themselves; the non-data rows still feed getSelectCon
        /// and the dtFields.Select lookups in the builders.
        /// </summary>
        public DataTable getFileFormat(string typename)
        {
            string strsql = "select *  from FileFormat where bdisplayFlag='Y' and ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + "order by nseqno";

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }

        /// <summary>
        /// Lists every displayed SHOWTITLE row with extra aliases typeName, menutitle, subtitle,
        /// format, datatype and subtype for cfieldName, cdisplayName, ctitle, ccustfield,
        /// nimportLen and nimportIndex, so the numbers that the three-argument
        /// getFileFormatShowTitle filters on arrive under menu-oriented names. Rows are ordered by
        /// field name, then nimportIndex.
        /// </summary>
        public DataTable getFileFormatShowTitle()
        {
            string strsql = "select a.*,cfieldName as typeName,cdisplayName as menutitle,ctitle as subtitle,ccustfield as format,nimportLen as datatype, nimportindex as subtype from FileFormat a where bdisplayFlag='Y' and ctype='SHOWTITLE'  order by Ctype,cfieldName,nimportIndex ";
            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }


        /// <summary>
        /// isLocal picks the row subset: local imports keep rows flagged bimportFlag 'Y', and
        /// database sources keep rows that name a source column in cCustField.
        /// </summary>
        public DataTable getFileFormatSelect(string typename, bool isLocal)
        {
            string strsql = "select *  from FileFormat where bdisplayFlag='Y' and ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename);
            if (isLocal)
                strsql += " and  bimportFlag='Y'";
            else
                strsql += " and  cCustField<>'' ";

            strsql += " order by nseqno";

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }

        /// <summary>
        /// Returns the hidden rows (bdisplayFlag 'N') of a type; unlike the other readers it always
        /// queries FileFormat, whatever the culture.
        /// </summary>
        public DataTable getHideFields(string typename)
        {
            string strsql = "select *  from FileFormat where bdisplayFlag='N' and ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + "order by nseqno";

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }


        #endregion

        /// <summary>
        /// Re-renders a number in invariant form before it is spliced into SQL, so the decimal mark
        /// is '.' whatever the user's culture. NumberStyles.Float accepts a sign, a point and an
        /// exponent but no group separators: "1e3" becomes "1000", "-2.50" stays "-2.50", and "1,5"
        /// or "" throws FormatException.
        /// </summary>
        private static string toSqlNumber(string text)
        {
            return decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes one edited mapping row, keyed by ctype and nseqno, to both tables, sending empty
        /// numeric cells as 0. ctitle goes only to the active language's table: under a non-Chinese
        /// culture FileFormat is updated without ctitle and FileFormat_en with it, and under zh-cn
        /// the other way round, so each table keeps its own caption. Always returns 1.
        /// </summary>
        public int updateFileFormat(DataRow row)
        {
            string strsql, strwhere;

            string strtitle = ",ctitle="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["ctitle"].ToString());


            string strupdate = "update FileFormat  set bimportFlag="
            + DBAccess.EAI.ClsCommon.GetSqlString(row["bimportFlag"].ToString());

            // Empty cells become "0" because toSqlNumber throws on an empty string; nseqno below
            // gets no such default and must hold a number.
            strsql = row["nimportIndex"].ToString();
            if (strsql.Length == 0)
                strsql = "0";
            strupdate = strupdate + " ,nimportIndex=" + toSqlNumber(strsql);
            strsql = row["nimportLen"].ToString();
            if (strsql.Length == 0)
                strsql = "0";

            strupdate = strupdate + " ,nimportLen=" + toSqlNumber(strsql);
            strupdate = strupdate + " ,bexportFlag="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["bexportFlag"].ToString());
            strsql = row["nexportIndex"].ToString();
            if (strsql.Length == 0)
                strsql = "0";

            strupdate = strupdate + " ,nexportIndex=" + toSqlNumber(strsql);
            strsql = row["nexportLen"].ToString();
            if (strsql.Length == 0)
                strsql = "0";

            strupdate = strupdate + " ,nexportLen=" + toSqlNumber(strsql);
            strupdate = strupdate + " ,cCustField="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["cCustField"].ToString());

            strupdate = strupdate + " ,cFormatStr="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["cFormatStr"].ToString());

            strwhere = " where ctype="
                  + DBAccess.EAI.ClsCommon.GetSqlString(row["ctype"].ToString())
                   + "   and nseqno=" + toSqlNumber(row["nseqno"].ToString());

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;

            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
            {
                strsql = strupdate + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

                // Only the update prefix names a table, so strwhere and strtitle can be reused
                // unchanged for FileFormat_en.
                strupdate = strupdate.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

                strsql = strupdate + strtitle + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            }
            else
            {
                strsql = strupdate + strtitle + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

                strupdate = strupdate.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

                strsql = strupdate + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            }




            return 1;
        }

        /// <summary>
        /// Stores the filter operator and value for one row in both tables; the return value is the
        /// row count from FileFormat, and the FileFormat_en count is dropped.
        /// </summary>
        public int updateFileFormatSELECT(DataRow row)
        {
            string strsql, strwhere;
            string strupdate = "update FileFormat  set cOperator="
            + DBAccess.EAI.ClsCommon.GetSqlString(row["cOperator"].ToString());

            strupdate = strupdate + " ,cReducedValue="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["cReducedValue"].ToString());

            strwhere = " where ctype="
                  + DBAccess.EAI.ClsCommon.GetSqlString(row["ctype"].ToString())
                   + "   and nseqno=" + toSqlNumber(row["nseqno"].ToString());


            strsql = strupdate + strwhere;
            int rowcount = DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            strsql = strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);
            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            return rowcount;
        }


        /// <summary>
        /// Key-value read: returns cdisplayName of the first row matching type and field, or an
        /// empty string when none matches. The builders use it for settings such as TABLENAME under
        /// filetype+"DB" and CONSEPARATE under filetype+"SELECT". It always reads FileFormat, and
        /// with duplicate rows the one returned follows the database's row order, since the query
        /// has no order by.
        /// </summary>
        public string getFileFormatValue(string typename, string fieldname)
        {
            string strsql = "select cdisplayName,ctitle  from FileFormat where ctype=" + DBAccess.EAI.ClsCommon.GetSqlString(typename) + "and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);

            DataTable dt = DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
            if (dt != null && dt.Rows.Count > 0)
            {
                    return dt.Rows[0][0].ToString();
            }
            else
                return string.Empty;

        }
        /// <summary>
        /// Sets cdisplayName for a type and field in FileFormat only; a value of exactly one space
        /// is quoted by hand instead of going through GetSqlString. Nothing happens when no row
        /// matches, unlike updateFileFormatValueSELECT, which inserts. Always returns 1.
        /// </summary>
        public int updateFileFormatValue(string typename, string fieldname, string value)
        {

            string sqlvalue = value;
            if (!sqlvalue.Equals(" "))
                sqlvalue = DBAccess.EAI.ClsCommon.GetSqlString(value);
            else
                sqlvalue = "'" + value + "'";
            string strsql = "update FileFormat  set cdisplayName="
                + sqlvalue + " where  ctype=" + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + " and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);


            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);


            return 1;
        }

        /// <summary>
        /// Defaults the table to FileFormat; pass FILEFORMATNAME_EN to the four-argument form to
        /// edit the other language.
        /// </summary>
        public int updateFileFormatTitle(string typename, string fieldname, string value)
        {
            return updateFileFormatTitle(FILEFORMATNAME, typename, fieldname, value);
        }

        /// <summary>
        /// tablename is placed into the statement text as is, so it must be a table name such as
        /// FILEFORMATNAME or FILEFORMATNAME_EN. The single-space value gets the same hand quoting
        /// as in updateFileFormatValue.
        /// </summary>
        public int updateFileFormatTitle(string tablename, string typename, string fieldname, string value)
        {

            string sqlvalue = value;
            if (!sqlvalue.Equals(" "))
                sqlvalue = DBAccess.EAI.ClsCommon.GetSqlString(value);
            else
                sqlvalue = "'" + value + "'";
            string strsql = "update  " + tablename + " set ctitle="
                + sqlvalue + " where  ctype=" + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + " and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);


            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);


            return 1;
        }

        public int updateFileFormatNameTitle(string typename, string fieldname, string value)
        {
            return updateFileFormatNameTitle(FILEFORMATNAME, typename, fieldname, value);
        }

        /// <summary>
        /// Writes one value into both cdisplayName and ctitle of the matching rows, with the same
        /// single-space handling.
        /// </summary>
        public int updateFileFormatNameTitle(string tablename, string typename, string fieldname, string value)
        {

            string sqlvalue = value;
            if (!sqlvalue.Equals(" "))
                sqlvalue = DBAccess.EAI.ClsCommon.GetSqlString(value);
            else
                sqlvalue = "'" + value + "'";
            string strsql = "update  " + tablename + " set cdisplayName="
                + sqlvalue + " , ctitle=" + sqlvalue + " where  ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + " and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);


            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            return 1;
        }


        /// <summary>
        /// Stores value as given into bdisplayFlag: 'Y' makes the row visible to the readers above,
        /// and 'N' makes it one of getHideFields' rows.
        /// </summary>
        public int updateFileFormatdisplayFlag(string typename, string fieldname, string value)
        {
            string sqlvalue = value;
            if (!sqlvalue.Equals(""))
                sqlvalue = "N";

            string strsql = "update FileFormat  set bdisplayFlag="
                + DBAccess.EAI.ClsCommon.GetSqlString(value)
                + " where  ctype="
                + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + " and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);
            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

            return 1;
        }

        /// <summary>
        /// Update-or-insert: when the update reports no matched row, a new row with nseqno 0 and
        /// only type, field and display value is inserted, so a later getFileFormatValue for the
        /// same pair finds it. It works on FileFormat only.
        /// </summary>
        public int updateFileFormatValueSELECT(string typename, string fieldname, string value)
        {
            string sqlvalue = DBAccess.EAI.ClsCommon.GetSqlString(value);


            string strsql = "update FileFormat  set cdisplayName="
                + sqlvalue + " where  ctype=" + DBAccess.EAI.ClsCommon.GetSqlString(typename)
                + " and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname);


            int rowcount = DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            if (rowcount < 1)
            {
                strsql = "insert into FileFormat (nseqno,ctype,cfieldName,cdisplayName) values(0,"
                + DBAccess.EAI.ClsCommon.GetSqlString(typename) + ","
                + DBAccess.EAI.ClsCommon.GetSqlString(fieldname) + ","
                + sqlvalue + ")";


                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);
            }

            return 1;
        }
        #endregion
        #region common

        /// <summary>
        /// Maps a separator setting to the split character. Examples: "" gives ';', "," gives ',',
        /// "tab" gives '\t', "FIXED" gives 'F', "cr" gives '\r' and "|" gives '|'. Anything else
        /// yields its first character, so "||" gives '|' and a plain "F" gives the same 'F' as
        /// Fixed.
        /// </summary>
        public char getSeparator(string strtemp)
        {
            if (strtemp.Length < 1)
                return ';';
            else if (strtemp.Equals(SEPARATERCOMMA))
                return ',';
            else if (strtemp.Equals(SEPARATERSEMICOLON))
                return ';';
            else if (strtemp.ToUpper().Equals(SEPARATERTAB.ToUpper()))
                return '\t';
            else if (strtemp.ToUpper().Equals(SEPARATERFASTENLEN.ToUpper()))
                return SEPARATERFASTENChar;
            else if (strtemp.ToUpper().Equals(SEPARATERRETURN.ToUpper()))
                return '\r';
            else
                return strtemp[0];
        }



        #endregion

        #region sqlcommand
        public static void checkunicode(string inputstr)
        {

        }


        /// <summary>
        /// The file type is used directly as the table or view name; FILEGOODS gives "select * from
        /// v_QR_GOODS".
        /// </summary>
        public string getLocalEmptySQLCommand(string filetype)
        {
            return "select * from " + filetype;
        }

        /// <summary>
        /// Turns each row's saved filter into one WHERE fragment, but only while
        /// ClsGlobal.defaultSelectDataSetting is on. A row counts when it has both cOperator and
        /// cReducedValue and, for non-local sources, a cCustField; the left side is cfieldName for
        /// local data and cCustField otherwise. cReducedValue is inserted verbatim, so text values
        /// must carry their own quotes.
        /// </summary>
        public string getSelectCon(string filetype, DataTable dt, bool isLocal)
        {
            string SQLCmd= string.Empty;
            string temp= string.Empty;
            if (DBAccess.EAI.ClsGlobal.defaultSelectDataSetting)
            {
                string temptype=filetype+"SELECT";
                string separate=getFileFormatValue(temptype,SELECTCONSEPARATE);

                string fieldname, condata, oper, rev;
                int j = 0;
                foreach (DataRow r in dt.Rows)
                {
                    oper = r["cOperator"].ToString();
                    rev = r["cReducedValue"].ToString();
                    fieldname = r["cfieldName"].ToString();
                    condata = r["cCustField"].ToString();
                    if ((oper.Length > 0) && (rev.Length > 0) && (isLocal || (condata.Length > 0)))
                    {
                        temp = string.Empty;
                        if (isLocal)
                        {
                            temp = fieldname + oper + rev;

                        }
                        else
                        {
                            temp = condata + oper + rev;
                        }

                        if (SQLCmd.Length > 0)
                        {
                            // Example with separator "or": rows (Code, "=", "'A'") and (Qty, ">",
                            // "5") build "Code='A'  or   Qty>5".
                            SQLCmd = SQLCmd +"  "+separate+"   "+ temp;
                        }
                        else
                        {

                            SQLCmd = temp;

                        }


                        j++;

                    }
                }
                // No qualifying row, or the setting being off, returns an empty string and leaves
                // the caller's condition unchanged; otherwise the parentheses keep an "or"
                // separator from binding with the base condition it is appended to.
                if(j>0)
                {
                    SQLCmd = " and ("+SQLCmd+")";
                }
            }
            return SQLCmd;
        }

        /// <summary>
        /// Builds a select that renames each mapped source column to its program field name. An
        /// empty condition becomes 1=1 so that appended " and ..." fragments stay valid. Example:
        /// rows cgoodsID→GoodsCode (flag N) and fprice unmapped (flag Y) give "select GoodsCode as
        /// cgoodsID,0 as fprice from T where 1=1".
        /// </summary>
        public string getSQLCommand(string filetype, bool hasSelect)
        {
            string typeimport = filetype + "DB";
            string SQLCmd = string.Empty;
            string temp = string.Empty;
            string fieldname, condata, numberflag;
            int i = 0;
            int j = 0;
            // Settings live under filetype+"DB", for example v_QR_GOODSDB, with TABLENAME and
            // CONDITION as field names and the value in cdisplayName; a missing table name returns
            // an empty string.
            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";

            DataTable dtFields = getFileFormat(filetype);

            // dtFields comes ordered by nseqno, so columns appear in that order; only rows with
            // bDataFlag 'Y' become columns.
            foreach (DataRow r in dtFields.Rows)
            {
                if (r["bDataFlag"].ToString().Equals("Y"))
                {
                    fieldname = r["cfieldName"].ToString();
                    condata = r["cCustField"].ToString();
                    numberflag = r["bisNumber"].ToString();
                    condata = condata.Trim();
                    // Unmapped fields still appear, as 0 when numeric and '' otherwise, so the
                    // result carries every data field as a column.
                    if (numberflag.Equals("Y"))
                    {
                        if (condata.Length == 0)
                            condata = "0";
                    }
                    else
                    {
                        if (condata.Length == 0)
                            condata = "''";
                    }


                    temp = condata + " as " + fieldname;

                    if (j > 0)
                    {
                        SQLCmd = SQLCmd + "," + temp;

                    }
                    else
                    {

                        SQLCmd = temp;

                    }


                    j++;

                }


                i++;

            }

            // With no data fields the method returns an empty string rather than a select with an
            // empty column list.
            if (j == 0)
                return string.Empty;

            // hasSelect appends the saved filter built from the same rows in database mode
            // (isLocal false), so it tests cCustField columns.
            if (hasSelect)
                condition  += getSelectCon(filetype,dtFields,false);


            temp = "select " + SQLCmd + " from " + tablename + " where " + condition;

            return temp;
        }

        #endregion

        #region get Import sqlcommand

        /// <summary>
        /// Builds a per-batch stock summary from the goods source: one row per batch value with the
        /// earliest product date, the latest expire date and the summed amount, optionally limited
        /// to one goods ID and one barcode. Each field is looked up by cfieldName among the
        /// displayed goods rows, and the first match's cCustField serves as the column expression.
        /// </summary>
        public string getconLOTSSQLCommand(string barcode, string selfID)
        {
            string file = FILEGOODS;
            string typeimport = FILEGOODS + "DB";
            string field = string.Empty;

            string fieldname, condata;



            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";

            DataTable dtFields = getFileFormat(file);

            string groupfields = string.Empty;
            // DataTable.Select filters the rows already fetched, in memory; the second argument
            // sorts the matches, and only r[0] is used.
            DataRow[] r = dtFields.Select("cfieldName='cgoodsID'", "cfieldName");


            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                if (selfID.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            else
            {
                // When goods ID has no mapping but a filter value was given, the condition becomes
                // '' = value, which is false for any non-empty value, so the query returns no rows
                // instead of ignoring the filter.
                if (selfID.Length > 0)
                    condition = condition + " and  '' = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            r = dtFields.Select("cfieldName='cbarcode'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                if (barcode.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);
            }
            else
            {
                if (barcode.Length > 0)
                    condition = condition + " and '' = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);

            }


            // The batch expression serves as both the group key and the order key, so each
            // distinct batch becomes one sorted row.
            r = dtFields.Select("cfieldName='cBatch'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = condata + " as Batch";
                groupfields = condata;
            }
            else
            {
                field = "  '' as Batch";
                groupfields = " '' ";
            }

            // Dates are aggregated because they are not in the group by: min keeps the earliest
            // product date and max the latest expiry.
            r = dtFields.Select("cfieldName='cProductDate'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",min(" + condata + " ) as ProductDate";
            }
            else
            {
                field += ",'' as ProductDate ";
            }

            r = dtFields.Select("cfieldName='cExpireDate'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as ExpireDate";
            }
            else
            {
                field += ",'' as ExpireDate ";
            }

            r = dtFields.Select("cfieldName='famount'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",sum(" + condata + " ) as qty";
            }
            else
            {
                field += ", 0 as qty ";
            }


            return "select " + field + " from " + tablename + " where " + condition + " group by " + groupfields + " order by " + groupfields;

        }

        /// <summary>
        /// Summarizes bill lines per bill number, goods ID and barcode, grouping by whichever of
        /// those three are mapped, in that order. Descriptive columns and prices take max and qty
        /// takes sum. Filters for bill, goods ID and barcode follow the same rule as
        /// getconLOTSSQLCommand, including the always-false '' = value when the filtered field is
        /// unmapped.
        /// </summary>
        public string getconBILLSSQLCommand(string bill, string barcode, string selfID)
        {
            string file = FILEBILLS;
            string typeimport = FILEBILLS + "DB";
            string field = string.Empty;

            string fieldname, condata;



            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";

            DataTable dtFields = getFileFormat(file);

            string groupfields = string.Empty;
            DataRow[] r = dtFields.Select("cfieldName='cBillNo'", "cfieldName");


            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = condata + " as BillNo";
                groupfields = condata;
                if (bill.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(bill);
            }
            else
            {
                field = "  '' as BillNo";
                if (bill.Length > 0)
                    condition = condition + " and  '' = " + DBAccess.EAI.ClsCommon.GetSqlString(bill);
            }
            r = dtFields.Select("cfieldName='cgoodsID'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                field = field + ", " + condata + " as goodsID";
                // groupfields is still empty when BillNo is unmapped, so the first mapped key is
                // added without a leading comma.
                if (groupfields.Length > 0)
                    groupfields = groupfields + "," + condata;
                else
                    groupfields = condata;

                if (selfID.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            else
            {
                field += ",  '' as goodsID";
                if (selfID.Length > 0)
                    condition = condition + " and  '' = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            r = dtFields.Select("cfieldName='cbarcode'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                field = field + ", " + condata + " as barcode";
                if (groupfields.Length > 0)
                    groupfields = groupfields + "," + condata;
                else
                    groupfields = condata;
                if (barcode.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);
            }
            else
            {
                field += ", '' as barcode";
                if (barcode.Length > 0)
                    condition = condition + " and '' = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);

            }


            r = dtFields.Select("cfieldName='cBatch'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                // lotcount counts the rows in the group whose batch is neither null nor empty:
                // batches 'L1', '', null and 'L2' count as 2. A blank or whitespace batch mapping
                // gives a constant 0.
                if (condata.Trim().Length > 0)
                    field = field + ",sum(case when  " + condata + " is null"
                        + " or " + condata + "='' then 0 else 1 end) as lotcount";
                else
                    field += ",  0 as lotcount ";
            }
            else
            {
                field += ",  0 as lotcount ";
            }

            r = dtFields.Select("cfieldName='cgoodsname'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as goodsname";
            }
            else
            {
                field += ",  '' as goodsname ";
            }


            r = dtFields.Select("cfieldName='cspec'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as spec";
            }
            else
            {
                field += ",  '' as spec ";
            }


            r = dtFields.Select("cfieldName='cunits'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as units";
            }
            else
            {
                field += ",  '' as units ";
            }


            r = dtFields.Select("cfieldName='finprice'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as inprice";
            }
            else
            {
                field += ", 0 as inprice ";
            }



            r = dtFields.Select("cfieldName='foutprice_1'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as outprice";
            }
            else
            {
                field += ", 0 as outprice ";
            }


            r = dtFields.Select("cfieldName='foutprice_2'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as outprice2";
            }
            else
            {
                field += ", 0 as outprice2 ";
            }


            r = dtFields.Select("cfieldName='famount'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",sum(" + condata + " ) as qty";
            }
            else
            {
                field += ", 0 as qty ";
            }


            return "select " + field + " from " + tablename + " where " + condition + " group by " + groupfields + " order by " + groupfields;

        }
        /// <summary>
        /// Summarizes goods per goods ID and barcode like getconBILLSSQLCommand without the bill
        /// key, and adds product date and remark. For prices, product date, remark and qty, a
        /// mapping that contains '(' is taken as a finished expression and used as is, so it is not
        /// wrapped in another aggregate: "avg(Price)" stays "avg(Price)  as inprice", while "Price"
        /// becomes "max(Price ) as inprice".
        /// </summary>
        public string getconGOODSSQLCommand(string barcode, string selfID)
        {
            string file = FILEGOODS;
            string typeimport = FILEGOODS + "DB";
            string field = string.Empty;

            string fieldname, condata;



            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";

            DataTable dtFields = getFileFormat(file);


            string groupfields = string.Empty;
            DataRow[] r = dtFields.Select("cfieldName='cgoodsID'", "cfieldName");


            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = condata + " as goodsID";
                groupfields = condata;
                if (selfID.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            else
            {
                field = "  '' as goodsID";
                if (selfID.Length > 0)
                    condition = condition + " and  '' = " + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
            }
            r = dtFields.Select("cfieldName='cbarcode'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                field = field + ", " + condata + " as barcode";
                if (groupfields.Length > 0)
                    groupfields = groupfields + "," + condata;
                else
                    groupfields = condata;
                if (barcode.Length > 0)
                    condition = condition + " and " + condata + " = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);
            }
            else
            {
                field += ", '' as barcode";
                if (barcode.Length > 0)
                    condition = condition + " and '' = " + DBAccess.EAI.ClsCommon.GetSqlString(barcode);

            }


            r = dtFields.Select("cfieldName='cBatch'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();
                if (condata.Trim().Length > 0)
                    field = field + ",sum(case when  " + condata + " is null"
                        + " or " + condata + "='' then 0 else 1 end) as lotcount";
                else
                    field += ",  0 as lotcount ";
            }
            else
            {
                field += ",  0 as lotcount ";
            }

            r = dtFields.Select("cfieldName='cgoodsname'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as goodsname";
            }
            else
            {
                field += ",  '' as goodsname ";
            }


            r = dtFields.Select("cfieldName='cspec'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as spec";
            }
            else
            {
                field += ",  '' as spec ";
            }


            r = dtFields.Select("cfieldName='cunits'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                field = field + ",max(" + condata + " ) as units";
            }
            else
            {
                field += ",  '' as units ";
            }


            r = dtFields.Select("cfieldName='finprice'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as inprice";
                }
                else 
                    field = field + ",max(" + condata + " ) as inprice";
            }
            else
            {
                field += ", 0 as inprice ";
            }



            r = dtFields.Select("cfieldName='foutprice_1'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as outprice";
                }
                else
                    field = field + ",max(" + condata + " ) as outprice";
            }
            else
            {
                field += ", 0 as outprice ";
            }


            r = dtFields.Select("cfieldName='foutprice_2'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as outprice2";
                }
                else
                    field = field + ",max(" + condata + " ) as outprice2";
            }
            else
            {
                field += ", 0 as outprice2 ";
            }


            r = dtFields.Select("cfieldName='cProductDate'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as ProductDate";
                }
                else
                    field = field + ",max(" + condata + " ) as ProductDate";
            }
            else
            {
                field += ", '' as ProductDate ";
            }

            r = dtFields.Select("cfieldName='cremark'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as remark";
                }
                else
                    field = field + ",max(" + condata + " ) as remark";
            }
            else
            {
                field += ", '' as remark ";
            }


            r = dtFields.Select("cfieldName='famount'", "cfieldName");
            if (r.Length != 0)
            {
                condata = r[0]["cCustField"].ToString();

                if (condata.IndexOf("(") >= 0)
                {
                    field = field + "," + condata + "  as qty";
                }
                else
                    field = field + ",sum(" + condata + " ) as qty";
            }
            else
            {
                field += ", 0 as qty ";
            }


            return "select " + field + " from " + tablename + " where " + condition + " group by " + groupfields + " order by " + groupfields;

        }
        /// <summary>
        /// Full goods detail select with only barcode, goods ID and lot filters and the default
        /// length-then-value ordering (ordertype 0).
        /// </summary>
        public string getGOODSSQLCommand(string barcode, string selfID, string lotNo)
        {
            return getDATASSQLCommand(FILEGOODS, barcode, selfID, lotNo, string.Empty, string.Empty, string.Empty, 0);
        }

        #region getDATASsqlCommand
        /// <summary>
        /// Builds the detail select for any file type: the same column list as getSQLCommand, plus
        /// optional filters and an order by on the identifying codes. The saved getSelectCon filter
        /// is always appended here, unlike in getSQLCommand, where hasSelect decides. Returns an
        /// empty string when the type has no TABLENAME or no data fields.
        /// </summary>
        public string getDATASSQLCommand(string filetype, string barcode, string selfID, string lotNo, string bill, string selectfield, string selectvalue, int ordertype)
        {


            string typeimport = filetype + "DB";
            string SQLCmd = string.Empty;
            string temp = string.Empty;
            string fieldname, condata, numberflag;
            string strordervalue1 = string.Empty;
            string strordervalue2 = string.Empty;
            int i = 0;
            int j = 0;

            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            string ordertemp = string.Empty;
            if (condition.Length == 0)
                condition = "1=1";

            DataTable dtFields = getFileFormat(filetype);


            DataRow[] tempr;
            strordervalue1 = string.Empty;
            strordervalue2 = string.Empty;
            // Up to two identifying columns are picked from the mapped rows among cbarcode,
            // cgoodsID, barcode and PluCode, taken in cfieldName order; any third match is
            // ignored. They serve both the barcode filter and the sort.
            tempr = dtFields.Select("(cfieldName='cbarcode' or cfieldName='cgoodsID' or cfieldName='barcode' or cfieldName='PluCode') and cCustField<>''", "cfieldName");
            if (tempr.Length != 0)
                strordervalue1 = tempr[0]["cCustField"].ToString();

            if (tempr.Length > 1)
                strordervalue2 = tempr[1]["cCustField"].ToString();

            if (barcode.Length > 0)
            {
                // A barcode may match either code column: with columns Bar and Code and barcode
                // 123 this adds " and (Bar=v or Code=v) ", where v is the GetSqlString form of
                // 123.
                condition = condition + " and (" + strordervalue1 + "=" + DBAccess.EAI.ClsCommon.GetSqlString(barcode) + (strordervalue2.Length > 0 ? " or " + strordervalue2 + "=" + DBAccess.EAI.ClsCommon.GetSqlString(barcode) : "") + ") ";
            }

            // The order by is built only when at least one code column is mapped; otherwise the
            // statement has no ordering.
            if (tempr.Length != 0)
            {
                ordertemp = "  ";
                if (tempr.Length != 0)
                {
                    // ordertype 0 sorts by byte length first and then by value, so codes of mixed
                    // length order like numbers: "9", "10", "100" instead of "10", "100", "9". Any
                    // other ordertype sorts by value alone.
                    if (ordertype == 0)
                    {
                        ordertemp = ordertemp + " datalength(" + strordervalue1 + ")," + strordervalue1;
                    }
                    else
                    {
                        ordertemp += strordervalue1;
                    }
                }
                if (tempr.Length > 1)
                {
                    if (ordertype == 0)
                    {
                        ordertemp = ordertemp + ", datalength(" + strordervalue2 + ")," + strordervalue2;
                    }
                    else
                    {
                        ordertemp = ordertemp + ", " + strordervalue2;
                    }

                }

                // For bills the bill-number column is put in front of the code columns, so lines
                // sort within each bill.
                if (filetype.Equals(FILEBILLS))
                {
                    tempr = dtFields.Select("cfieldName='cBillNo' or cfieldName='BillNo'", "cfieldName");
                    if (tempr.Length != 0)
                        strordervalue1 = tempr[0]["cCustField"].ToString();
                    ordertemp = strordervalue1 + "," + ordertemp;
                }

                ordertemp = " order by " + ordertemp;
            }

            foreach (DataRow r in dtFields.Rows)
            {
                // Same column rule as getSQLCommand: an unmapped numeric field selects 0 and any
                // other unmapped field selects ''.
                if (r["bDataFlag"].ToString().Equals("Y"))
                {
                    fieldname = r["cfieldName"].ToString();
                    condata = r["cCustField"].ToString();
                    numberflag = r["bisNumber"].ToString();
                    condata = condata.Trim();
                    if (numberflag.Equals("Y"))
                    {
                        if (condata.Length == 0)
                            condata = "0";
                    }
                    else
                    {
                        if (condata.Length == 0)
                            condata = "''";
                    }


                    temp = condata + " as " + fieldname;

                    if (j > 0)
                    {
                        SQLCmd = SQLCmd + "," + temp;

                    }
                    else
                    {

                        SQLCmd = temp;

                    }

                    // Filters use the same expression as the select column, or the 0 or '' default
                    // when the field is unmapped; the goods ID filter applies to cgoodsID or
                    // PluCode rows, bill to cBillNo or BillNo rows, and lotNo to cBatch.
                    if (selfID.Length > 0 && (fieldname.Equals("cgoodsID") || fieldname.Equals("PluCode")))
                        condition = condition + " and " + condata + "=" + DBAccess.EAI.ClsCommon.GetSqlString(selfID);
                    if (lotNo.Length > 0 && (fieldname.Equals("cBatch")))
                        condition = condition + " and " + condata + "=" + DBAccess.EAI.ClsCommon.GetSqlString(lotNo);
                    if (bill.Length > 0 && (fieldname.Equals("cBillNo") || fieldname.Equals("BillNo")))
                        condition = condition + " and " + condata + "=" + DBAccess.EAI.ClsCommon.GetSqlString(bill);

                    j++;

                }


                i++;

            }

            if (j == 0)
                return string.Empty;

            // Adds one extra equality filter on any field chosen by program name; it is skipped
            // when either argument is empty or the field has no row. It reuses strordervalue1
            // after the order text is complete, so the sort is unaffected.
            if (selectfield.Length > 0 && selectvalue.Length > 0)
            {

                tempr = dtFields.Select("cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(selectfield), "cfieldName");
                if (tempr.Length != 0)
                {
                    strordervalue1 = tempr[0]["cCustField"].ToString();

                    condition = condition + " and " + strordervalue1 + "=" + DBAccess.EAI.ClsCommon.GetSqlString(selectvalue);
                }
            }

            condition +=getSelectCon(filetype, dtFields, false);

            temp = "select " + SQLCmd + " from " + tablename + " where " + condition;
            temp += ordertemp;
            return temp;

        }
        #endregion



        #region EXPORT2010

        /// <summary>
        /// Builds an insert of one ClsScanInfo record into the EXPORT target table. Each data field
        /// with a non-empty cCustField adds its column name and a value in the same pass, so the
        /// column and value lists line up position by position. With obj null every value keeps its
        /// default: 0 for numeric fields and '' for others.
        /// </summary>
        public string getINSERTSQLCommand(ClsScanInfo obj)
        {
            string filetype = FILEEXPORT;
            string typeimport = FILEEXPORT + "DB";
            string SQLCmd = string.Empty;
            string SQLCmd2 = string.Empty;

            string fieldname, condata, value, numberflag, formatstr;
            int i = 0;
            int j = 0;
            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";
            DataTable dtFields = getFileFormat(filetype);

            foreach (DataRow r in dtFields.Rows)
            {
                if (r["bDataFlag"].ToString().Equals("Y"))
                {
                    fieldname = r["cfieldName"].ToString();
                    condata = r["cCustField"].ToString();
                    numberflag = r["bisNumber"].ToString();
                    condata = condata.Trim();
                    formatstr = r["cFormatStr"].ToString();

                    // Fields without a target column are skipped entirely, so they take neither a
                    // column slot nor a value slot.
                    if (condata.Length > 0)
                    {
                        value = "''";
                        if (numberflag.Equals("Y"))
                        {
                            value = "0";
                        }
                        else
                        {
                            value = "''";
                        }
                        if (obj == null)
                        {

                        }
                        else
                        {
                            // Fields not flagged "N" take only Amount, Price, Optime, Receive or
                            // SumAmount, and every value, numbers included, goes through
                            // getEspecialData with numberlen -1 and then through GetSqlString.
                            // Receive is written with ClsGlobal.dtFormat, the pattern the "D"
                            // branch parses back before applying cFormatStr. Any other field name
                            // keeps the default 0 or '' before formatting.
                            if (!(numberflag.Equals("N")))
                            {
                                if (fieldname.Equals("Amount"))
                                    value = obj.nAmount.ToString();
                                else if (fieldname.Equals("Price"))
                                    value = obj.nPrice.ToString();
                                else if (fieldname.Equals("Optime"))
                                    value = obj.cOPTime;
                                else if (fieldname.Equals("Receive"))
                                    value = obj.dtReceive.ToString(DBAccess.EAI.ClsGlobal.dtFormat);
                                else if (fieldname.Equals("SumAmount"))
                                    value = obj.nSumAmount.ToString();

                                value = getEspecialData(value, numberflag, formatstr, -1);
                                value = DBAccess.EAI.ClsCommon.GetSqlString(value);
                            }
                            else
                            {
                                // Text fields ("N") map by name to the matching ClsScanInfo
                                // member; Amount, Price and Channel are written as bare numbers,
                                // and the rest go through GetSqlString. A name not listed keeps
                                // the '' default.
                                if (fieldname.Equals("SelfID"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cSelfID);
                                else if (fieldname.Equals("Barcode"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cBarcode);
                                else if (fieldname.Equals("ProductDate"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cProductDate);
                                else if (fieldname.Equals("ExpireDate"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cExpireDate);
                                else if (fieldname.Equals("MachineNo"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cMachineNo);
                                else if (fieldname.Equals("Batch"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cBatch);
                                else if (fieldname.Equals("Amount"))
                                    value = obj.nAmount.ToString();
                                else if (fieldname.Equals("Price"))
                                    value = obj.nPrice.ToString();
                                else if (fieldname.Equals("Optime"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cOPTime);
                                else if (fieldname.Equals("Receive"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.dtReceive);
                                else if (fieldname.Equals("Channel"))
                                    value = obj.nChannel.ToString();
                                else if (fieldname.Equals("Port"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.nPort.ToString());
                                else if (fieldname.Equals("Type"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.nType);
                                else if (fieldname.Equals("SubType"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.nSubType);
                                else if (fieldname.Equals("Bill"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cBill);
                                else if (fieldname.Equals("Operator"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cOperator);
                                else if (fieldname.Equals("Stock"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cStock);
                                else if (fieldname.Equals("Comrade"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cComrade);
                                else if (fieldname.Equals("Remark1"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cRemark1);
                                else if (fieldname.Equals("Remark2"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cRemark2);
                                else if (fieldname.Equals("Remark3"))
                                    value = DBAccess.EAI.ClsCommon.GetSqlString(obj.cRemark3);
                            }
                        }

                        if (j > 0)
                        {
                            SQLCmd = SQLCmd + "," + condata;
                            SQLCmd2 = SQLCmd2 + "," + value;

                        }
                        else
                        {
                            SQLCmd = condata;
                            SQLCmd2 = value;
                        }


                        j++;
                    }

                }


                i++;

            }

            if (j == 0)
                return string.Empty;


            return "insert into " + tablename + "( " + SQLCmd + ") values ( " + SQLCmd2 + ")";
        }
        
        /// <summary>
        /// Same insert as getINSERTSQLCommand, but the values come from a DataRow whose columns are
        /// named after cfieldName, and the field list arrives already limited to bDataFlag 'Y' by
        /// getUsedFieldsFileFormat. A mapped field with no matching column in valuerow makes the
        /// DataRow indexer throw.
        /// </summary>
        public string getINSERTSQLCommand2(DataRow valuerow)
        {
            string filetype = FILEEXPORT;
            string typeimport = FILEEXPORT + "DB";
            string SQLCmd = string.Empty;
            string SQLCmd2 = string.Empty;

            string fieldname, condata, value, numberflag, formatstr;
            int i = 0;
            int j = 0;
            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            string condition = getFileFormatValue(typeimport, CONDITION);
            if (condition.Length == 0)
                condition = "1=1";
            DataTable dtFields = getUsedFieldsFileFormat(filetype);

            foreach (DataRow r in dtFields.Rows)
            {
                if (r["bDataFlag"].ToString().Equals("Y"))
                {
                    fieldname = r["cfieldName"].ToString();
                    condata = r["cCustField"].ToString();
                    numberflag = r["bisNumber"].ToString();
                    condata = condata.Trim();
                    formatstr = r["cFormatStr"].ToString();

                    if (condata.Length > 0)
                    {
                        value = "''";
                        if (numberflag.Equals("Y"))
                        {
                            value = "0";
                        }
                        else
                        {
                            value = "''";
                        }
                        // Text fields are rendered directly, while all others are reformatted by
                        // getEspecialData first, so numbers are also sent through GetSqlString.
                        if (numberflag.Equals("N"))
                        {
                            value = DBAccess.EAI.ClsCommon.GetSqlString(valuerow[fieldname].ToString());

                        }
                        else
                        {
                            value = valuerow[fieldname].ToString();
                            value = getEspecialData(value, numberflag, formatstr, -1);
                            value = DBAccess.EAI.ClsCommon.GetSqlString(value);
                        }

                        if (j > 0)
                        {
                            SQLCmd = SQLCmd + "," + condata;
                            SQLCmd2 = SQLCmd2 + "," + value;

                        }
                        else
                        {
                            SQLCmd = condata;
                            SQLCmd2 = value;
                        }


                        j++;
                    }

                }


                i++;

            }

            if (j == 0)
                return string.Empty;


            return "insert into " + tablename + "( " + SQLCmd + ") values ( " + SQLCmd2 + ")";
        }

        /// <summary>
        /// Returns a delete with no where clause for the EXPORT target table, so running it removes
        /// all of its rows; returns an empty string when no TABLENAME is set.
        /// </summary>
        public string getDeleteSQLCommand()
        {
            string typeimport = FILEEXPORT + "DB";
            string tablename = getFileFormatValue(typeimport, TABLENAME);
            if (tablename.Length == 0)
                return string.Empty;

            return "delete from " + tablename;
        }
        #endregion





        #region
        #region FileFormatShowTitle


        /// <summary>
        /// Reads one row by type and field and splits cFormatStr into six one-character flags with
        /// mid(text, position, 1): "YNYYNN" gives showStock Y, showcomrade N, useprices Y,
        /// FirstPrice Y, SecondPrice N and checkBill N. Three constant blank title columns are
        /// added, and the table is chosen by culture as in the other readers.
        /// </summary>
        public DataTable getFileFormatShowTitle(string typename, string fieldname)
        {
            string strsql = "select a.* "
           + ",mid(cFormatStr,1,1)  as showStock"
           + ",mid(cFormatStr,2,1)  as showcomrade"
           + ",mid(cFormatStr,3,1)  as useprices"
           + ",mid(cFormatStr,4,1)  as FirstPrice"
           + ",mid(cFormatStr,5,1)  as SecondPrice"
           + ",mid(cFormatStr,6,1)  as checkBill"
           + " ,'  '  as comradetitle"
           + ",'   '  as FirstPricetitle"
           + ",'   '  as SecondPricetitle"
           + " from FileFormat a where bdisplayFlag='Y' and ctype="
           + DBAccess.EAI.ClsCommon.GetSqlString(typename) + "and cfieldName=" + DBAccess.EAI.ClsCommon.GetSqlString(fieldname)
           + "order by nimportindex";

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql=strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }

        /// <summary>
        /// Same flag split, but the row is found by its numbers: nImportLen equal to type and
        /// nImportIndex equal to subtype, both passed to GetSqlString. These are the values the
        /// parameterless getFileFormatShowTitle exposes as datatype and subtype.
        /// </summary>
        public DataTable getFileFormatShowTitle(string typename, int type,int subtype)
        {
            string strsql = "select a.* "
           + ",mid(cFormatStr,1,1)  as showStock"
           + ",mid(cFormatStr,2,1)  as showcomrade"
           + ",mid(cFormatStr,3,1)  as useprices"
           + ",mid(cFormatStr,4,1)  as FirstPrice"
           + ",mid(cFormatStr,5,1)  as SecondPrice"
           + ",mid(cFormatStr,6,1)  as checkBill"
           + " ,'  '  as comradetitle"
           + ",'   '  as FirstPricetitle"
           + ",'   '  as SecondPricetitle"
           + " from FileFormat a where bdisplayFlag='Y' and ctype="
           + DBAccess.EAI.ClsCommon.GetSqlString(typename) + "and nImportLen=" + DBAccess.EAI.ClsCommon.GetSqlString(type) + "and nImportIndex=" + DBAccess.EAI.ClsCommon.GetSqlString(subtype)
           + " order by nimportindex";

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;
            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
                strsql=strsql.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

            return DBAccess.EAI.ClsGlobal.objTempDataConnect.DataQuery(strsql);
        }

        /// <summary>
        /// Writes cFormatStr, nimportIndex and nimportLen to both tables, but ctitle and
        /// cdisplayName only to the active language's table, as updateFileFormat does. Each branch
        /// runs its first statement at once and leaves the second in strsql for the shared
        /// DataExecute after the if. Always returns 1.
        /// </summary>
        public int updateFileFormatShowTitle(DataRow row)
        {
            string strsql, strwhere;

            string strtitle = ",ctitle="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["ctitle"].ToString())
                + ",cdisplayName="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["cdisplayName"].ToString());


            string strupdate = "update FileFormat  set cFormatStr="
                + DBAccess.EAI.ClsCommon.GetSqlString(row["cFormatStr"].ToString());

            strsql = row["nimportIndex"].ToString();
            if (strsql.Length == 0)
                strsql = "0";
            strupdate = strupdate + " ,nimportIndex=" + toSqlNumber(strsql);
            strsql = row["nimportLen"].ToString();
            if (strsql.Length == 0)
                strsql = "0";

            strupdate = strupdate + " ,nimportLen=" + toSqlNumber(strsql);

            strwhere = " where ctype="
                  + DBAccess.EAI.ClsCommon.GetSqlString(row["ctype"].ToString())
                   + "   and nseqno=" + toSqlNumber(row["nseqno"].ToString());

            string culturename = DBAccess.EAI.ClsGlobal.AppCultureInfo.Name;

            if (culturename.Length > 0 && culturename.ToLower().IndexOf("zh-cn") < 0)
            {
                strsql = strupdate + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

                strupdate = strupdate.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

                strsql = strupdate + strtitle + strwhere;
            }
            else
            {
                strsql = strupdate + strtitle + strwhere;
                DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

                strupdate = strupdate.Replace(FILEFORMATNAME, FILEFORMATNAME_EN);

                strsql = strupdate + strwhere;
            }


            // Runs the second statement the branch prepared, which targets FileFormat_en in both
            // cases: with the titles under a non-Chinese culture, without them under zh-cn.
            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);



            return 1;
        }

        /// <summary>
        /// Edits a SHOWTITLE row found by field name and nimportIndex, setting display name, title
        /// and the cFormatStr flag string whose six positions getFileFormatShowTitle splits. Only
        /// FileFormat is changed, and a single-space display name is quoted by hand as in
        /// updateFileFormatValue.
        /// </summary>
        public int updateFileFormatShowNameTitle( string fieldname,int nimportIndex,string value, string value2, string value3)
        {
            string sqlvalue = value;
            if (!sqlvalue.Equals(" "))
                sqlvalue = DBAccess.EAI.ClsCommon.GetSqlString(value);
            else
                sqlvalue = "'" + value + "'";
            string strsql = "update  FileFormat set cdisplayName="
                + sqlvalue + " , ctitle=" + DBAccess.EAI.ClsCommon.GetSqlString(value2)
                + " , cFormatStr=" + DBAccess.EAI.ClsCommon.GetSqlString(value3)
                + " where  ctype='SHOWTITLE'  and cfieldName="
                + DBAccess.EAI.ClsCommon.GetSqlString(fieldname)
                + " and nimportIndex="+ DBAccess.EAI.ClsCommon.GetSqlString(nimportIndex);


            DBAccess.EAI.ClsGlobal.objTempDataConnect.DataExecute(strsql);

            return 1;
        }
        #endregion
        #endregion

        #endregion
    }
}
