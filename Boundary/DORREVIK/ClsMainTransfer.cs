/*
 * Stores scan records, drives USB transfers with a stocktaking terminal, and fills connection
 * settings into a form, all as static helpers driven by the calling form. insertdata cleans one
 * scan record, stores it according to the ClsGlobal flags, can type it out as keystrokes, and
 * appends a row to the caller's list view. The download and upload methods call AttemptConnection
 * first, then send a command through clsDownLoadIntf and then transfer or poll. All of them read
 * their settings from ClsGlobal. The running counters and threadrunflag are passed by ref, so the
 * caller's fields are the shared state, and clearing threadrunflag from elsewhere ends a polling
 * loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Control.DORREVIK;
using Boundary.EAI;
using DBAccess.EAI;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// frmMainAB 与 frmMainSAAS 共用：扫描记录保存、USB 下载与上传和盘点机程序版本检查，以及三个主窗体填入连接对话框的设置
    /// </summary>
    internal static class ClsMainTransfer
    {
        /// <summary>
        /// Size of the receive buffer that getBinVer and UploadData allocate for each USB read.
        /// </summary>
        private const int ReadLength = 1024;

        /// <summary>
        /// Returns false when the record is rejected, the trial limit is reached or an exception
        /// occurs, and true otherwise, even when storage failed; storage failures only raise
        /// errorinsertcount. The counters are ref parameters, so the caller's totals advance here.
        /// </summary>
        internal static bool insertdata(Form form, Delegate callback, Entity.STK.ClsScanInfo objScanInfo, bool isTest, ref int insertcount, ref int errorinsertcount, ref int savecount, string select_branch_no, ClsDataOPJointControl objOPJointControl, ListView listView2, Func<string, bool> ShowInfo, Func<string, bool> ShowTestInfo, Func<Exception, bool> CloseonError)
        {
            try
            {
                // Scan records can arrive off the UI thread. The call is sent back to the UI
                // thread because it touches the list view and form controls, and its result is
                // handed to the caller.
                if (form.InvokeRequired)
                {

                    // Invoke returns object, so callback must return bool and accept the scan
                    // record as its only argument. On this path this call changes none of the ref
                    // counters; any counting is left to what the callback does.
                    return (bool)form.Invoke(callback, new object[] { objScanInfo });
                }
                else
                {
                    // An origin type outside 0..10 is rejected with false in normal mode, with no
                    // counter changed. In development mode it is only reported and the record is
                    // still processed.
                    if (objScanInfo.nOriginType < 0 || objScanInfo.nOriginType > 10)
                    {
                        if (ClsGlobal.isDevelop)
                            ShowTestInfo(BRATENO.Properties.Resources.rsIncompleteInfo + objScanInfo.cBarcode);
                        else
                            return false;
                    }

                    // insertcount counts every record that reached storage, failed saves included.
                    // So the 21st record in the trial build is refused: ShowInfo, then
                    // CloseonError(null), then an error dialog.
                    if (isTest && insertcount >= 20)
                    {
                        ShowInfo("试用版只能上传20笔记录，此笔数据未处理!");
                        CloseonError(null);
                        ClsFormInfo.ShowError(form, "试用版只能上传20笔记录，不能再上传。");
                        return false;
                    }
                    // When the amount is 1 and defaultNumber > 0, the last defaultNumber
                    // characters of the barcode become the quantity. Example: defaultNumber 3 and
                    // barcode "6901234005" give Int16.Parse("005") = 5 and barcode "6901234". If
                    // parsing fails (non-digits, or a value above 32767), the amount stays 1 and
                    // the barcode is left as it was.
                    if (objScanInfo.nAmount == 1 && ClsGlobal.defaultNumber > 0)
                    {
                        if (objScanInfo.cBarcode.Length > ClsGlobal.defaultNumber)
                        {
                            // The carriage return is removed before the split so it is not taken
                            // as a quantity digit; the shortened barcode is stored back only when
                            // the parse succeeds.
                            string barcode = objScanInfo.cBarcode.Replace("\r", "");
                            string barcodes = barcode.Substring(0, barcode.Length - ClsGlobal.defaultNumber);
                            string barcoden = barcode.Substring(barcode.Length - ClsGlobal.defaultNumber, ClsGlobal.defaultNumber);
                            try
                            {
                                objScanInfo.nAmount = Int16.Parse(barcoden);
                                objScanInfo.cBarcode = barcodes;
                            }
                            catch
                            {
                                objScanInfo.nAmount = 1;
                            }
                        }
                    }

                    // Keeps the remark as received; in development mode it replaces the save
                    // message in the list view row.
                    string databack = objScanInfo.cRemark1;


                    // 去掉无用字符
                    if (objScanInfo.cOperator != null)
                        objScanInfo.cOperator = objScanInfo.cOperator.Replace("\0", "");
                    // Stock is also trimmed, and null becomes empty, because the Length test on
                    // the default-brand line needs a non-null string.
                    if (objScanInfo.cStock != null)
                    {
                        objScanInfo.cStock = objScanInfo.cStock.Replace("\0", "");
                        objScanInfo.cStock = objScanInfo.cStock.Trim();
                    }
                    else
                    {
                        objScanInfo.cStock = "";
                    }
                    if (objScanInfo.cComrade != null)
                        objScanInfo.cComrade = objScanInfo.cComrade.Replace("\0", "");
                    if (objScanInfo.cBarcode != null)
                        objScanInfo.cBarcode = objScanInfo.cBarcode.Replace("\0", "");
                    if (objScanInfo.cBatch != null)
                        objScanInfo.cBatch = objScanInfo.cBatch.Replace("\0", "");
                    if (objScanInfo.cSelfID != null)
                        objScanInfo.cSelfID = objScanInfo.cSelfID.Replace("\0", "");
                    if (objScanInfo.cProductDate != null)
                        objScanInfo.cProductDate = objScanInfo.cProductDate.Replace("\0", "");
                    if (objScanInfo.cExpireDate != null)
                        objScanInfo.cExpireDate = objScanInfo.cExpireDate.Replace("\0", "");
                    if (objScanInfo.cMachineNo != null)
                        objScanInfo.cMachineNo = objScanInfo.cMachineNo.Replace("\0", "");
                    if (objScanInfo.cBill != null)
                        objScanInfo.cBill = objScanInfo.cBill.Replace("\0", "");

                    // An empty stock code takes the branch selected in the form, but only when a
                    // default brand number is configured.
                    if (ClsGlobal.defaultBrandno != null && ClsGlobal.defaultBrandno.Length > 0 && objScanInfo.cStock.Length == 0)
                    {
                        objScanInfo.cStock = select_branch_no;
                    }

                    byte[] bs;
                    // cMachineNo is dereferenced without a null check, so it must arrive non-null.
                    // The value is cut to at most 40 bytes in the system default code page, and
                    // cleared when its first byte is outside 32..127.
                    if (objScanInfo.cMachineNo.Length > 0)
                    {
                        bs = System.Text.Encoding.Default.GetBytes(objScanInfo.cMachineNo);
                        if (bs[0] >= 32 && bs[0] <= 127)
                        {
                            objScanInfo.cMachineNo = System.Text.Encoding.Default.GetString(bs, 0, Math.Min(40, bs.Length));
                        }
                        else objScanInfo.cMachineNo = String.Empty;
                    }

                    // For system "9800", origin types 0..3 are remapped (0→3, 1→0, 3→1, 2 stays 2)
                    // before storage, and any other value passes through. This runs after the
                    // range check, so that check applies to the value as received.
                    if (ClsGlobal.defaultSystemNo.Equals("9800"))
                    {
                        switch (objScanInfo.nOriginType)
                        {
                            case 0: objScanInfo.nOriginType = 3; break;
                            case 1: objScanInfo.nOriginType = 0; break;
                            case 2: objScanInfo.nOriginType = 2; break;
                            case 3: objScanInfo.nOriginType = 1; break;
                        }
                    }
                    
                    string strDevelopMessage = String.Empty;
                    bool isUseFlag = false;
                    // Only return codes 0 and 2 are interpreted below; any other code leaves
                    // isUseFlag as it was and adds no message text.
                    int retValue =  - 1; 
                    Control.DORREVIK.ClsJointScanDataControl.update(objScanInfo);

                    // Marked "N" while the insert calls run; the final Y/N is set from their
                    // outcome further down.
                    objScanInfo.bUseFlag = "N";
                    // With database insertion on, the record goes to the temporary table (false
                    // argument) and optionally to the database, and the later result decides
                    // isUseFlag. Example: temp table 0, database 2 → isUseFlag false, and both
                    // messages appear in the row. Otherwise it is saved locally with the true
                    // argument.
                    if (ClsGlobal.isInsertDB)
                    {
                        retValue = objOPJointControl.insertScanInfo(objScanInfo, false);
                        switch (retValue)
                        {
                            case 0: strDevelopMessage += "保存到临时表 "; isUseFlag = true; break;
                            case 2: strDevelopMessage += "保存到临时表失败　"; isUseFlag = false; break;
                        }
                        if (ClsGlobal.isInsertDBScanData)
                        {
                            retValue = objOPJointControl.insertDB(objScanInfo , select_branch_no);
                            switch (retValue)
                            {
                                case 0: strDevelopMessage += BRATENO.Properties.CommResource.rsSaveDBSuccess; isUseFlag = true; break;
                                case 2: strDevelopMessage += BRATENO.Properties.CommResource.rsSaveDBFail; isUseFlag = false; break;
                            }
                        }
                    }
                    else
                    {
                        retValue = objOPJointControl.insertScanInfo(objScanInfo, true);
                        switch (retValue)
                        {
                            case 0: strDevelopMessage += "保存到本地 "; isUseFlag = true; break;
                            case 2: strDevelopMessage += "保存到本地失败　"; isUseFlag = false; break;
                        }
                    }

                    if (isUseFlag) objScanInfo.bUseFlag = "Y"; else objScanInfo.bUseFlag = "N";
                    // insertcount and savecount rise for every record that reaches here, whatever
                    // the outcome, which is why the trial limit and UploadData's progress count
                    // failed saves too.
                    if (!isUseFlag) errorinsertcount++;
                    insertcount++;
                    savecount++;

                    // Keyboard output happens only when enabled and UploadType > 0. It runs on the
                    // UI thread after storage, so a long blank-time sleep holds the form.
                    if (ClsGlobal.isOutputCursorKey && objScanInfo.UploadType > 0)
                    {
                        string msg = string.Empty;
                        string separate = string.Empty;
                        string betweenseparate = string.Empty;

                        objScanInfo.cBarcode = objScanInfo.cBarcode.Replace("\r", "");

                        betweenseparate = string.Empty;
                        // Maps the configured separator setting to a character; a setting that
                        // matches none of the four constants leaves an empty string, so its repeat
                        // count adds nothing.
                        if (ClsGlobal.defaultBarcodeBetweenSeparate.Equals(ClsFileFormatControl.SEPARATERRETURN))
                        {
                            betweenseparate = "\r";
                        }
                        else if (ClsGlobal.defaultBarcodeBetweenSeparate.Equals(ClsFileFormatControl.SEPARATERCOMMA))
                        {
                            betweenseparate = ",";
                        }
                        else if (ClsGlobal.defaultBarcodeBetweenSeparate.Equals(ClsFileFormatControl.SEPARATERSEMICOLON))
                        {
                            betweenseparate = ";";
                        }
                        else if (ClsGlobal.defaultBarcodeBetweenSeparate.Equals(ClsFileFormatControl.SEPARATERTAB))
                        {
                            betweenseparate = ((char)9).ToString();
                        }
                        separate = string.Empty;
                        if (ClsGlobal.defaultBarcodeSeparate.Equals(ClsFileFormatControl.SEPARATERRETURN))
                        {
                            separate = "\r";
                        }
                        else if (ClsGlobal.defaultBarcodeSeparate.Equals(ClsFileFormatControl.SEPARATERCOMMA))
                        {
                            separate = ",";
                        }
                        else if (ClsGlobal.defaultBarcodeSeparate.Equals(ClsFileFormatControl.SEPARATERSEMICOLON))
                        {
                            separate = ";";
                        }
                        else if (ClsGlobal.defaultBarcodeSeparate.Equals(ClsFileFormatControl.SEPARATERTAB))
                        {
                            separate = ((char)9).ToString();
                        }
                        ShowTestInfo(ClsGlobal.defaultBarcodeBetweenSeparateNum.ToString() + ":" + ClsGlobal.defaultBarcodeSeparateNum.ToString());
                        // Type 0 sends barcode, between-separator × N, amount, separator × M.
                        // Example: "123", comma × 1, amount 5, return × 1 gives "123,5\r". Any
                        // other type sends only the barcode and the trailing separators.
                        if (ClsGlobal.defaultOutputCursorKeyType == 0)
                        {
                            msg = objScanInfo.cBarcode;
                            for (int i = 0; i < ClsGlobal.defaultBarcodeBetweenSeparateNum; i++)
                            {
                                msg = msg + betweenseparate;
                            }
                            msg = msg + objScanInfo.nAmount.ToString();
                            for (int i = 0; i < ClsGlobal.defaultBarcodeSeparateNum; i++)
                            {
                                msg = msg + separate;
                            }

                            if (ClsGlobal.defaultCursorBlankTime > 0)
                            {
                                Thread.Sleep(ClsGlobal.defaultCursorBlankTime);
                            }
                            clsKeyBoard.SetCharTokeyboard(msg);
                        }
                        else
                        {
                            msg = objScanInfo.cBarcode;

                            for (int i = 0; i < ClsGlobal.defaultBarcodeSeparateNum; i++)
                            {
                                msg = msg + separate;
                            }

                            if (ClsGlobal.defaultCursorBlankTime > 0)
                            {
                                Thread.Sleep(ClsGlobal.defaultCursorBlankTime);
                            }
                            clsKeyBoard.SetCharTokeyboard(msg);
                        }
                    }
                    // An empty message gets the no-process text, then the receive time is
                    // prefixed. In development mode the whole message is replaced by
                    // "time,remark".
                    if (strDevelopMessage.Length == 0) strDevelopMessage = BRATENO.Properties.Resources.rsNoProcess;
                    if (ClsGlobal.isDevelop) strDevelopMessage = objScanInfo.dtReceive.ToString(ClsGlobal.dtFormat + ".ffff") + "," + databack;
                    else strDevelopMessage = objScanInfo.dtReceive.ToString(ClsGlobal.dtFormat + ".ffff") + strDevelopMessage;
                    // The index is the count before the add, so the first row shows 0.
                    int rowIndex = listView2.Items.Count;
                    ListViewItem itmX = null;
                    {
                        // Ten columns in this order; the list view's columns have to match it.
                        itmX = new ListViewItem(new string[] {  
							rowIndex.ToString() ,
							objScanInfo.nType.ToString(),
							objScanInfo.cSelfID,
							objScanInfo.cBarcode,
							objScanInfo.cBatch,
							objScanInfo.nAmount.ToString(),
							objScanInfo.nPrice.ToString(),
							strDevelopMessage,
							objScanInfo.cBill,
							objScanInfo.nChannel.ToString()
						});
                        listView2.Items.Add(itmX);
                        // Scrolls to and selects the newest row so the latest scan stays in view.
                        listView2.Items[listView2.Items.Count - 1].EnsureVisible();
                        listView2.Items[listView2.Items.Count - 1].Selected = true;
                        
                        if (ClsGlobal.isDevelop)
                        {
                            string logMessage = objScanInfo.nType.ToString() + ":" + objScanInfo.cBill + ":" + objScanInfo.cSelfID + ":" + objScanInfo.cBarcode + ":" + objScanInfo.nAmount.ToString() + ":" + objScanInfo.nPrice.ToString() + ":" + objScanInfo.nChannel.ToString() + ":" + strDevelopMessage;
                            ClsFormInfo.LogInfo(logMessage);
                        }

                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception shows a save-failure message and returns false. If it is thrown
                // after the counters were incremented, for example during keyboard output or the
                // list view update, those increments remain.
                ClsFormInfo.ShowSaveFail(form, ex);
                return false;
            }
            return true; 
        }

        /// <summary>
        /// Returns true at once when already connected, without touching USB; otherwise any
        /// non-zero result from the interface is a failure. hasConnected is passed by value, so the
        /// caller keeps track of the connection.
        /// </summary>
        internal static bool AttemptConnection(bool hasConnected, Func<string, bool> ShowInfo)
        {
            if (!hasConnected)
            {
                if (clsDownLoadIntf.AttemptConnection() != 0)
                {
                    ShowInfo(BRATENO.Properties.Resources.rsOpenUSBFail);
                    return false;
                }
                ShowInfo(BRATENO.Properties.Resources.rsOpenUSBSuccess);
            }
            return true;
        }
        /// <summary>
        /// The transfer result is only shown, not returned, so callers go on to their next step
        /// even when this transfer failed.
        /// </summary>
        internal static void downloadfile(string filename, Func<string, bool> ShowInfo)
        {
            int result = clsDownLoadIntf.Transferfile(filename);
            if (result == 0) ShowInfo(BRATENO.Properties.Resources.rsDownloadSuccess); 
            else ShowInfo(BRATENO.Properties.Resources.rsDownloadFail);
        }

        /// <summary>
        /// Creates the goods files, then sends the goods file, the index and the lot file in that
        /// order over USB. Each stage has three outcomes: -2 reports no data and moves on, 0
        /// transfers the file, and anything else reports an error, restores the cursor and ends the
        /// method.
        /// </summary>
        internal static void DownloadGoods(Form form, ClsDataQueryControl objDataQueryControl, string select_branch_no, bool hasConnected, Func<string, bool> ShowInfo, bool isLocal, bool isIndex, bool isLot)
        {
            ShowInfo("开始产生文件");
            string filename = ClsGlobal.ssFileSendDir + @"\GOODS.DLF";
            string filename2 = ClsGlobal.ssFileSendDir + @"\GOODS.IDX";
            string filename3 = ClsGlobal.ssFileSendDir + @"\GOODS.LOT";

            int ret;
            FileInfo f;
            FileInfo f2;

            if (!Directory.Exists(ClsGlobal.ssFileSendDir))
            {
                try
                {
                    Directory.CreateDirectory(ClsGlobal.ssFileSendDir);
                }
                catch (System.Exception ex)
                {
                    ShowInfo("创建目录失败");
                    ClsFormInfo.LogError(ex);
                    ClsFormInfo.LogInfo(ClsGlobal.ssFileSendDir);
                    return;
                }
            }
            ret = 0;
            // The category filter is cleared on each run so an earlier choice is not reused. It is
            // set only when the user confirms non-empty input, and local generation never prompts.
            ClsGlobal.SelectDataTypeValue = "";
            if (!isLocal)
            {
                if (ClsGlobal.isSelectDataonDown)
                {
                    FrmInputText frmtext = new FrmInputText();
                    frmtext.Text = "请输入下载商品的类别";
                    frmtext.ShowDialog();
                    if (frmtext.DialogResult == DialogResult.OK)
                    {
                        if (frmtext.inputvalue.Length > 0)
                        {
                            ClsGlobal.SelectDataTypeValue = frmtext.inputvalue;
                            ClsGlobal.SelectDataType = frmtext.inputtype;
                        }
                    }
                }
            }


            // X7 and SUPERWIFI use their own generator with no lot file name and force the lot
            // stage off whatever isLot was passed in.
            if (ClsGlobal.defaultSystemNo.Equals("X7") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFI"))
            {
                ret = objDataQueryControl.getGoodsFileIndex4X7(isLocal, select_branch_no, filename, filename2, string.Empty);
                isLot = false;
            }

            else
            {
                ret = objDataQueryControl.getGoodsFileIndex3(isLocal, select_branch_no, filename, filename2, filename3);
            }
            // A positive result means files were created, 0 means nothing to send, and a negative
            // result is an error; the last two return before any USB activity.
            if (ret > 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileSuccess); 
            }
            else if (ret == 0)
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                return;
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileError);
                return;
            }

            Thread.Sleep(1000);
            ShowInfo(BRATENO.Properties.Resources.rsDownloadStart); 
            long filelength3 = 0;
            // The lengths are read from the files just generated. GOODS.IDX must exist even when
            // isIndex is false, because FileInfo.Length on a missing file throws
            // FileNotFoundException.
            f = new FileInfo(ClsGlobal.ssFileSendDir + @"\GOODS.DLF");
            f2 = new FileInfo(ClsGlobal.ssFileSendDir + @"\GOODS.IDX");

            long filelength = f.Length;
            long filelengthindex2 = f2.Length;
            if (isLot)
            {
                FileInfo f3 = new FileInfo(ClsGlobal.ssFileSendDir + @"\GOODS.LOT");
                filelength3 = f3.Length;
            }
            // Command codes 1/4/5 serve the X7, SUPERWIFI, SUPERWIFILOT and X7LOT systems; every
            // other system uses 145/148/149.
            byte cmddata = 1;
            byte cmddataindex = 4;
            byte cmddatalot = 5;

            if (ClsGlobal.defaultSystemNo.Equals("X7") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFI"))
            {
            }
            else if (ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT") || ClsGlobal.defaultSystemNo.Equals("X7LOT"))
            {
            }
            else
            {
                cmddata = 145;
                cmddataindex = 148;
                cmddatalot = 149;
            }
            if (!AttemptConnection(hasConnected, ShowInfo))
                return;

            // The UI queue is pumped and a short pause taken before the blocking USB command, with
            // the wait cursor set for the whole transfer.
            Application.DoEvents();
            System.Threading.Thread.Sleep(500);
            Application.DoEvents();
            System.Threading.Thread.Sleep(50);
            form.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            ShowInfo(BRATENO.Properties.Resources.rsDownloadStartItem); 
            int response = clsDownLoadIntf.DownloadCMD(filename, cmddata);
            if (response == -2)
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
            }
            else if (response == 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
                downloadfile(filename, ShowInfo);
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond); 
                form.Cursor = System.Windows.Forms.Cursors.Default;
                return;
            }
            // The wait before the index command grows with the index size: above 3 MiB 50 s, above
            // 2 MiB 30 s, above 1 MiB 25 s, above 512 KiB 15 s, otherwise above 0 5 s, and 2 s for
            // an empty file. Example: 1,572,864 bytes falls in rank 3, so 25,000 ms. The sleep
            // blocks the UI thread after one DoEvents.
            if (isIndex)
            {
                int sleeptime;
                int sizerank;
                int siz1, siz2;
                siz1 = 3145728;
                siz2 = 2097152;
                if (filelengthindex2 > siz1) sizerank = 1;
                else if (filelengthindex2 > siz2 && filelengthindex2 < siz1) sizerank = 2;
                else if (filelengthindex2 > 1048576 && filelengthindex2 < siz2) sizerank = 3;
                else if (filelengthindex2 > 524288 && filelengthindex2 < 1048576) sizerank = 4;
                else if (filelengthindex2 > 0) sizerank = 5;
                else sizerank = 6;
                sleeptime = 5000;
                switch (sizerank)
                {
                    case 1: sleeptime = 50000; break;
                    case 2: sleeptime = 30000; break;
                    case 3: sleeptime = 25000; break;
                    case 4: sleeptime = 15000; break;
                    case 5: sleeptime = 5000; break;
                    case 6: sleeptime = 2000; break;
                }
                ShowInfo(BRATENO.Properties.Resources.rsDownloadStartIndex); 

                Application.DoEvents();
                System.Threading.Thread.Sleep(sleeptime);
                int indexResponse = clsDownLoadIntf.DownloadCMD(filename2, cmddataindex);
                if (indexResponse == -2)
                {
                    ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                }
                else if (indexResponse == 0)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                    downloadfile(filename2, ShowInfo);
                }
                else
                {
                    ShowInfo(BRATENO.Properties.Resources.rsErrorRespond); 
                    form.Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }
            }
            // Runs only while isLot is still true, so never for X7 or SUPERWIFI. An error response
            // here ends the method the same way as in the earlier stages.
            if (isLot)
            {
                int sleeptime;
                int sizerank;
                int siz1, siz2;
                siz1 = 3145728;
                siz2 = 2097152;
                if (filelength3 > siz1) sizerank = 1;
                else if (filelength3 > siz2 && filelengthindex2 < siz1) sizerank = 2;
                else if (filelength3 > 1048576 && filelengthindex2 < siz2) sizerank = 3;
                else if (filelength3 > 524288 && filelengthindex2 < 1048576) sizerank = 4;
                else if (filelength3 > 0) sizerank = 5;
                else sizerank = 6;
                sleeptime = 5000;
                switch (sizerank)
                {
                    case 1: sleeptime = 60000; break;
                    case 2: sleeptime = 40000; break;
                    case 3: sleeptime = 30000; break;
                    case 4: sleeptime = 20000; break;
                    case 5: sleeptime = 5000; break;
                    case 6: sleeptime = 2000; break;
                }
                ShowInfo(BRATENO.Properties.Resources.rsDownloadStartLot);

                Application.DoEvents();
                System.Threading.Thread.Sleep(2000);
                int lotResponse = clsDownLoadIntf.DownloadCMD(filename3, cmddatalot);
                if (lotResponse == -2)
                {
                    ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                }
                else if (lotResponse == 0)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                    downloadfile(filename3, ShowInfo);
                }
                else
                {
                    ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                    form.Cursor = System.Windows.Forms.Cursors.Default;
                    return;
                }
            }
            // This is reached when no stage returned an error; stages that reported no data (-2)
            // still lead here.
            ShowInfo(BRATENO.Properties.Resources.rsDownloadGoddsFinished);
            form.Cursor = System.Windows.Forms.Cursors.Default;

        }

        /// <summary>
        /// Cancelling the file dialog returns before any connection attempt. Type 0 sends the file
        /// with FIREDownloadCMD, any other type with DownloadCMD code 146, and there is a 3 s wait
        /// before the command and another before the transfer.
        /// </summary>
        internal static void downloadprogramandlib(OpenFileDialog ofdProgram, bool hasConnected, Func<string, bool> ShowInfo, int type)
        {
            string filename = string.Empty;
            if (DialogResult.OK != ofdProgram.ShowDialog()) return;

            filename = ofdProgram.FileName;

            if (!AttemptConnection(hasConnected, ShowInfo))
                return ;

            Application.DoEvents();
            System.Threading.Thread.Sleep(3000);

            int response = -1;
            if (type == 0)
            {
                response = clsDownLoadIntf.FIREDownloadCMD(filename);
            }
            else
            {
                response = clsDownLoadIntf.DownloadCMD(filename, 146);
            }

            if (response != 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return;
            }
            Application.DoEvents();
            System.Threading.Thread.Sleep(3000);
            downloadfile(filename, ShowInfo);
        }

        /// <summary>
        /// Takes the text before the first '~': "01~Main" gives "01", and an empty box gives "00".
        /// Text that starts with '~' gives an empty string.
        /// </summary>
        internal static string get_select_branch_no(ComboBox cmbbranchno)
        {
            string select_branch_no = cmbbranchno.Text.Trim();
            if (select_branch_no.Length > 0)
            {
                string[] clvalue = select_branch_no.Split('~');
                select_branch_no = clvalue[0];
            }
            else
            {
                select_branch_no = "00";
            }
            return select_branch_no;
        }

        /// <summary>
        /// 连接对话框确认后，把它的连接设置填入主窗体，getDBcon 随即用这些值
        /// </summary>
        internal static void setDBConnect(FrmDBConnect2 dbconn, RadioButton rdnWindows, ComboBox cmbDBname, TextBox txtbServer, TextBox txtbPass, TextBox txtbUser, RadioButton rdnMySQL, RadioButton rdnMSSQL, RadioButton rdnOracle)
        {
            rdnWindows.Checked = dbconn.rdnWindows.Checked;
            cmbDBname.Text = dbconn.cmbDBname.Text;
            txtbServer.Text = dbconn.txtbServer.Text;
            txtbPass.Text = dbconn.txtbPass.Text;
            txtbUser.Text = dbconn.txtbUser.Text;
            // Each driver button is checked only when the dialog's driver text equals its
            // constant; an unmatched text clears all three.
            rdnMySQL.Checked = dbconn.cmbDriver.Text == DBAccess.EAI.ClsGlobal.DRIVN_MYSQL;
            rdnMSSQL.Checked = dbconn.cmbDriver.Text == DBAccess.EAI.ClsGlobal.DRIVN_MSSQL;
            rdnOracle.Checked = dbconn.cmbDriver.Text == DBAccess.EAI.ClsGlobal.DRIVN_ORACLE;
        }

        /// <summary>
        /// Optionally sends CMD_TYPE, then polls about every 20 ms. It stops when threadrunflag is
        /// cleared, 5 s after the start (LastOpTime is set once), 2 s without a frame longer than 4
        /// bytes, on a read exception, or at the first such frame.
        /// </summary>
        internal static bool getBinVer(Byte CMD_TYPE, ref string strBinVer, bool sendCMD, ref bool threadrunflag, Func<string, bool> ShowInfo, Func<string, bool> ShowTestInfo)  //下载支持包的CMD
        {
            bool ret = false;
            threadrunflag = true;
            int cntRefresh = 0;
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
            int lintret = 0;
            byte[] bytReceive = new byte[ReadLength];
            DateTime LastReceiveTime = DateTime.Now;
            DateTime LastOpTime = DateTime.Now;
            if (sendCMD)
            {
                clsDownLoadIntf.DownloadDATA(-1, CMD_TYPE);
                System.Threading.Thread.Sleep(20);
            }
            while (true)
            {
                // The UI queue is pumped only after about 100 polls, so the form repaints only now
                // and then while this loop runs.
                if (cntRefresh > 100)
                {
                    cntRefresh = 0;
                    Application.DoEvents();
                }
                if (!threadrunflag)
                {
                    break;
                }
                DateTime dt = DateTime.Now;
                dt = dt.AddSeconds(-5);
                if (dt.CompareTo(LastOpTime) > 0)
                {
                    ShowInfo("没收到到前台回复,已中断.");
                    break;
                }
                dt = DateTime.Now;
                dt = dt.AddSeconds(-2);
                if (dt.CompareTo(LastReceiveTime) > 0)
                {
                    break;
                }
                try
                {
                    lintret = clsDownLoadIntf.ListenerUSBCMD(bytReceive);
                }
                catch (System.Exception ex)
                {
                    ClsFormInfo.LogError(ex);
                    break;
                }
                if (ClsGlobal.isDevelop)
                {
                    ShowTestInfo(cntRefresh.ToString());
                    ShowTestInfo("收到数据:" + lintret.ToString() + ";" + ClsBitDataControl.GetAsciiString(bytReceive, lintret));
                }
                // Byte 2 is the command type, byte 3 the payload length, and the payload starts at
                // byte 4, decoded as UTF-8. Example: 10 bytes read with length 6 → 6+4 ≤ 10, so
                // bytes 4..9 are decoded. A frame of another type still ends the loop, with false.
                if (lintret > 4)
                {
                    LastReceiveTime = DateTime.Now;
                    if (bytReceive[2] == CMD_TYPE)
                    {
                        int MessageLength = bytReceive[3];
                        if (MessageLength + 4 > lintret)
                        {
                            break;
                        }
                        strBinVer = System.Text.Encoding.UTF8.GetString(bytReceive, 4, MessageLength);
                        strBinVer = strBinVer.Replace("\0", "");
                        strBinVer = strBinVer.Trim();
                        ret = true;
                    }
                    break;
                }
                cntRefresh++;
                System.Threading.Thread.Sleep(20);
            }
            return ret;
        }
        /// <summary>
        /// Non-free builds skip the check and return true. Free builds read the terminal program
        /// version with command 33 and test it against the customer setting.
        /// </summary>
        internal static bool checkBinVer(bool sendCMD, bool hasConnected, ref bool threadrunflag, Func<string, bool> ShowInfo, Func<string, bool> ShowTestInfo)
        {
            if (!ClsGlobal.isFreeVer) return true;
            bool ret = false;
            string str_check = string.Empty;
            // When sendCMD is false, this neither connects nor sends and only listens for a
            // version frame already on the way.
            if (sendCMD)
            {
            if (!AttemptConnection(hasConnected, ShowInfo)) return false;
            Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            ret = getBinVer(33, ref str_check, sendCMD, ref threadrunflag, ShowInfo, ShowTestInfo);
            // The version text is shown as read, empty when nothing arrived.
            ShowInfo(str_check);
            Application.DoEvents();
            System.Threading.Thread.Sleep(50);
            if (ret)
            {
                // Fails when the customer is "default" and the version lacks "F_MIMA_". It also
                // fails when the customer is "AB" or "ABCF1" and the version contains none of the
                // five listed markers. Example: customer "AB" with a version containing "ab9800"
                // passes both tests.
                if (!((str_check.IndexOf("F_MIMA_") >= 0) || (!ClsGlobal.defaultCustomer.Equals("default")))
                    || ((str_check.IndexOf("F_MIMA_9802_0") < 0) && (str_check.IndexOf("ab8800") < 0) && (str_check.IndexOf("ab9800") < 0) && (str_check.IndexOf("ab7800") < 0) && (str_check.IndexOf("ab9600") < 0) && ((ClsGlobal.defaultCustomer.Equals("AB")) || (ClsGlobal.defaultCustomer.Equals("ABCF1")))))
                {
                    ShowInfo("程序版本不对,请与厂家联系!");
                    return false;
                }
            }
            else
            {
                ShowInfo("读取程序版本出错,请与厂家联系!");
                return false;
            }
            return true;
        }

        /// <summary>
        /// USB 上传：发上传命令后轮询盘点机，直到 5 秒收不到数据或 threadrunflag 被清除；
        /// 收到的记录交给 receivedata，整个过程在一个本地库事务中。收到记录时返回 true。
        /// </summary>
        internal static bool UploadData(bool hasConnected, ref bool threadrunflag, ref int savecount, ref int oldsavecount, ref int errorinsertcount, Action<byte[], int> receivedata, Func<string, bool> ShowInfo, Func<string, bool> ShowTestInfo)
        {
            // In the free build checkBinVer does the connecting and the version check; otherwise
            // the connection is opened and the terminal gets 500 ms.
            if (ClsGlobal.isFreeVer)
            {
                if (!checkBinVer(true, hasConnected, ref threadrunflag, ShowInfo, ShowTestInfo))
                {
                    return false;
                }
            }
            else
            {
                if (!AttemptConnection(hasConnected, ShowInfo))
                    return false;
                Application.DoEvents(); 
                Thread.Sleep(500);
            }

            int response = -1;
            // System "9800" starts the upload with command 147; other systems use the item upload
            // command.
            if (ClsGlobal.defaultSystemNo.Equals("9800"))
            {
                response = clsDownLoadIntf.UploadCMD(147);
            }
            else
            {
                response = clsDownLoadIntf.ItemUploadCMD();
            }

            if (response != 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return false;
            }
            // threadrunflag is set again so a stop from an earlier run does not end this one, and
            // the save counters start at zero. errorinsertcount is not reset here, so the closing
            // summary includes whatever the caller left in it.
            threadrunflag = true;
            ShowInfo("开始接收数据...");
            savecount = 0;
            oldsavecount = 0;
            int cntRefresh = 0;
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
            int lintret = 0;
            byte[] bytReceive = new byte[ReadLength];
            DateTime LastReceiveTime = DateTime.Now;
            // Every received record is written inside one transaction on the temporary data
            // connection, which is committed once the loop stops. receivedata runs outside the
            // try, so an exception from it leaves the method before the commit.
            ClsGlobal.objTempDataConnect.BeginTrans();
            do
            {
                Application.DoEvents();
                if (!threadrunflag)
                {
                    break;
                }
                DateTime dd = DateTime.Now;
                dd = dd.AddSeconds(-5);
                if (dd.CompareTo(LastReceiveTime) > 0)
                {
                    break;
                }

                try
                {
                    // The buffer is cleared before each read so that bytes from a longer earlier
                    // frame do not stay past lintret.
                    Array.Clear(bytReceive, 0, bytReceive.Length);
                    if (ClsGlobal.defaultSystemNo.Equals("9800"))
                    {
                        lintret = clsDownLoadIntf.ListenerPOS(bytReceive, 11);
                    }
                    else
                    {
                        lintret = clsDownLoadIntf.ListenerPOS(bytReceive, 14);
                    }
                }
                catch (System.Exception ex)
                {
                    ClsFormInfo.LogError(ex);
                    break;
                }
                if (lintret > 0)
                {
                    LastReceiveTime = DateTime.Now;
                    receivedata(bytReceive, lintret);
                }
                cntRefresh++;
                // savecount is read after each receivedata call and reported at multiples of 10
                // above the last report. A jump from 19 to 21 skips 20, and the next report comes
                // at 30.
                if ((savecount % 10) == 0)
                {
                    if (savecount > oldsavecount)
                    {
                        ShowInfo("已接收数据" + savecount.ToString() + "条，还在继续，请等待...");
                        oldsavecount = savecount;
                    }
                }
            }
            while (true);
            ClsGlobal.objTempDataConnect.CommitTrans();
            // Returns true only when at least one record was counted, whatever the storage errors.
            if (savecount > 0)
            {
                ShowInfo("接收完成，共接收数据" + savecount.ToString() + "条;上传出错" + errorinsertcount.ToString() + "条");
                return true;
            }
            ShowInfo("未接收到任何数据。");
            return false;
        }
    }
}
