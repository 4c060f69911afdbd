/*
 * Handles the main form's download, query and settings actions: it sends master data from a
 * database or an imported file toward a handheld device, shows that data in a grid, and saves or
 * restores connection and device settings. A download runs from btnDown_Click through
 * DownloadGoods and DownloadBaseData, which first write a send file under ClsGlobal.ssFileSendDir
 * and then issue a device command and transfer that file. Each settings save calls
 * ClsParameterControl.Freshvalues, copies the controls into its fields, calls Savevalues and then
 * FreshGlobalValues; resetsetup runs the same fields back into the controls. Serial bytes arrive
 * in serialPort1_DataReceived and go to receivedata, while SetTextBox and AlterlistView move their
 * updates onto the UI thread and clear m_nIdle.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using Boundary.EAI;
namespace Boundary.DORREVIK
{
    public partial class frmMainAB : Form
    {
        #region variables
        #endregion
        
        #region 方法

        private void btnDown_Click(object sender, EventArgs e)
        {

            // The file-import and SAAS branches are offered only when ClsGlobal.isInsertDB is
            // false; in database mode this block is skipped and the download starts straight away.
            if (!DBAccess.EAI.ClsGlobal.isInsertDB)
            {
                if (rbnFile.Checked)
                {
                    // The prompt has three outcomes: Cancel aborts, No imports goods from a chosen
                    // file and returns without sending anything to the device, and Yes falls
                    // through to the database-fed download below.
                    DialogResult dr = ClsFormInfo.ShowConfirm3(this, "机器操作：盘点机连接好USB数据线，再到数据下载界面；\r电脑端操作：数据库获取并发送请点[是]；文档导入请点[否]；\r想关闭此窗口请点[取消]。");
                    if (dr == DialogResult.Cancel)
                        return;
                    if (dr == DialogResult.No)
                    {
                        string tempfilename = string.Empty;
                        // Cancelling the file dialog returns before anything is deleted, so
                        // existing goods data is kept.
                        if (!(DialogResult.OK == ofdCommodity.ShowDialog()))
                        {
                            return;
                        }
                        tempfilename = ofdCommodity.FileName;

                        this.Cursor = Cursors.WaitCursor;

                        Control.DORREVIK.ClsDataControl workingctr = new Control.DORREVIK.ClsDataControl();
                        // Existing goods rows are deleted before the import, so the file replaces
                        // the stored goods rather than adding to them.
                        workingctr.DeleteData(Control.DORREVIK.ClsFileFormatControl.FILEGOODS);

                        ShowInfo(BRATENO.Properties.Resources.rsImportStart);
                        // importdata returns a message string, which is shown to the user
                        // unchanged.
                        String result = workingctr.importdata(Control.DORREVIK.ClsFileFormatControl.FILEGOODS, tempfilename);
                        ShowInfo(result);
                        this.Cursor = Cursors.Default;
                        return;
                    }
                }

                // SAAS only shows a status message here; there is no return, so execution goes on
                // into the same database download below.
                if (rbnSAAS.Checked)
                {
                    ShowInfo("正在从网站上下载商品资料.");
                }
            }

            // A failed openconnect stops the whole download after a message; on success the rest
            // of the method runs in the else branch.
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
            }
            else
            {
                // When checkBinVer(true) returns false the download ends here with no message from
                // this method.
                if (!checkBinVer(true)) return;

                // Sets select_branch_no, which DownloadBaseData passes to the query control for
                // every record type.
                get_select_branch_no();


                // All six flags start as true, so "9800" and "WIFI" devices always get goods. The
                // other flags are read only inside the non-9800/WIFI block further down, except
                // isDownBills, which also controls the ABCF1 dialog.
                bool isDownGoods = true;
                bool isDownSupplier = true;
                bool isDownCustomer = true;
                bool isDownStock = true;
                bool isDownUser = true;
                bool isDownBills = true;

                // For devices other than "9800" and "WIFI", the user picks the record types.
                // Closing the dialog without [确定] cancels the download.
                if (!DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800") && !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI"))
                {
                    FrmDownloadSelect columForm = new FrmDownloadSelect();
                    if (columForm.ShowDialog() != DialogResult.OK) return;

                    isDownGoods = columForm.ckbGoods.Checked;
                    isDownBills = columForm.ckbBills.Checked;
                    isDownSupplier = columForm.ckbVender.Checked;
                    isDownCustomer = columForm.ckbCustomer.Checked;
                    isDownStock = columForm.ckbStock.Checked;
                    isDownUser = columForm.ckbUser.Checked;
                }




                // For customer "ABCF1" in database mode with bills selected, an extra selection
                // dialog opens; its result is not checked, so closing it does not cancel the
                // download.
                if ((DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("ABCF1") && DBAccess.EAI.ClsGlobal.isInsertDB) && isDownBills)
                {
                    FrmDownloadABSelect columForm = new FrmDownloadABSelect();
                    columForm.ShowDialog();
                }

                if (isDownGoods)
                {
                    // The first argument is true in file mode (isInsertDB false); the same
                    // inverted flag is passed as isLocal to every DownloadBaseData call below.
                    DownloadGoods(!DBAccess.EAI.ClsGlobal.isInsertDB, true, true);
                }

                // Storage, vendor, customer, user and bill data are sent only to devices other
                // than "9800" and "WIFI", always in that fixed order.
                if (!DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800") && !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI"))
                {

                    if (isDownStock)
                    {
                        // The short sleep followed by DoEvents processes pending window messages,
                        // so the status text is painted before the blocking download starts. Each
                        // step shows its "done" message whether or not DownloadBaseData succeeded.
                        System.Threading.Thread.Sleep(100);
                        Application.DoEvents();
                        ShowInfo("正在下载仓库");
                        // The same SHTP byte is passed as both the device command and the data
                        // type, and the send file name is the file type plus ".DLF".
                        DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNSTORAGE, Control.DORREVIK.ClsFileFormatControl.FILESTOCK, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNSTORAGE, Control.DORREVIK.ClsFileFormatControl.FILESTOCK + ".DLF");
                        ShowInfo("下载仓库完成");
                    }

                    if (isDownSupplier)
                    {
                        System.Threading.Thread.Sleep(20);
                        Application.DoEvents();
                        ShowInfo("正在下载供应商");
                        DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNVENDER, Control.DORREVIK.ClsFileFormatControl.FILEVENDOR, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNVENDER, Control.DORREVIK.ClsFileFormatControl.FILEVENDOR + ".DLF");
                        ShowInfo("下载供应商完成");
                    }

                    if (isDownCustomer)
                    {
                        System.Threading.Thread.Sleep(20);
                        Application.DoEvents();
                        ShowInfo("正在下载客户");
                        DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNCUSTOMER, Control.DORREVIK.ClsFileFormatControl.FILECUSTOMER, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNCUSTOMER, Control.DORREVIK.ClsFileFormatControl.FILECUSTOMER + ".DLF");
                        ShowInfo("下载客户完成");
                    }

                    if (isDownUser)
                    {
                        System.Threading.Thread.Sleep(20);
                        Application.DoEvents();
                        ShowInfo("正在下载操作员");
                        DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNUSER, Control.DORREVIK.ClsFileFormatControl.FILEUSERS, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNUSER, Control.DORREVIK.ClsFileFormatControl.FILEUSERS + ".DLF");
                        ShowInfo("下载操作员完成");
                    }

                    if (isDownBills)
                    {
                        System.Threading.Thread.Sleep(20);
                        Application.DoEvents();
                        ShowInfo("正在下载订单");
                        DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL, Control.DORREVIK.ClsFileFormatControl.FILEBILLS, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL, Control.DORREVIK.ClsFileFormatControl.FILEBILLS + ".DLF");
                        ShowInfo("下载订单完成");
                    }
                }

                // The final status and the completion dialog appear even when single steps
                // reported no data or an error.
                ShowInfo("下载完成");
                ClsFormInfo.ShowInformation(this, "发送档案到PDA全部完成。");
            }
        }

        /// <summary>
        /// Works in two phases: first it builds a send file from the data source, then it tells the
        /// device and transfers the file. A positive count from the file builder goes on, zero
        /// shows "no data" and stops, and a negative value shows a file error and stops.
        /// </summary>
        private void DownloadBaseData(byte CMD_TYPE, string filetype, bool isLocal, byte DATA_TYPE, string sfilename)
        {

            string dir = DBAccess.EAI.ClsGlobal.ssFileSendDir;


            // Example: with ssFileSendDir "C:\cfg\File" and sfilename "X.DLF", the file path is
            // "C:\cfg\File\X.DLF". The same path is handed to the file builder, to DownloadCMD and
            // to downloadfile.
            string file = dir + "\\" + sfilename;
            int resultint = -1;
            // Only the bill type goes through get_BillFile; every other type uses get_BaseFile
            // with the same arguments.
            if (DATA_TYPE == Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL)
            {
                resultint = objDataQueryControl.get_BillFile(DATA_TYPE, filetype, select_branch_no, isLocal, dir, file);
            }
            else
            {
                resultint = objDataQueryControl.get_BaseFile(DATA_TYPE, filetype, select_branch_no, isLocal, dir, file);
            }
            if (resultint > 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileSuccess);
            }
            else if (resultint == 0)
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                return;
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileError);
                return;
            }

            // The fixed pauses (1000 ms before connecting, 2000 ms after, 500 ms before the
            // transfer) run on the UI thread; the DoEvents calls between them handle pending
            // messages.
            System.Threading.Thread.Sleep(1000);

            ShowInfo(BRATENO.Properties.Resources.rsDownloadStart);
            // If the connection attempt fails, the method returns without a message of its own at
            // this point.
            if (!AttemptConnection())
                return;
            Application.DoEvents();
            System.Threading.Thread.Sleep(2000);

            // DownloadCMD's reply picks the next step: -2 is shown as no data, 0 leads to
            // downloadfile streaming the file, and any other value is shown as an error response.
            int response = Control.DORREVIK.clsDownLoadIntf.DownloadCMD(file, CMD_TYPE);

            if (response == (-2))
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
            }
            else if (response == 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);

                downloadfile(file);
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return;
            }
        }

        /// <summary>
        /// Fills the grid with the data of the chosen file type, filtered by the code text box and
        /// by the selected branch.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
            }
            else
            {
                // Reset to empty on every query, before the optional selection dialog below.
                DBAccess.EAI.ClsGlobal.SelectDataTypeValue = "";

                // cmbFileTypeParams runs in parallel to cmbFormatType: the index of the visible
                // entry picks the internal file-type key. For example, the second display entry
                // uses item 1 of cmbFileTypeParams. A SelectedIndex of -1 would throw here.
                string selecttype = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
                get_select_branch_no();



                // The same ABCF1 bill dialog as in btnDown_Click; again its result is not checked.
                if (DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("ABCF1") && DBAccess.EAI.ClsGlobal.isInsertDB &&
                    selecttype.Equals(Control.DORREVIK.ClsFileFormatControl.FILEBILLS))
                {
                    FrmDownloadABSelect columForm = new FrmDownloadABSelect();
                    columForm.ShowDialog();
                }


                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    DataTable custBinview = null;
                    // The last argument is the inverse of isInsertDB, the same convention as the
                    // isLocal flag used for downloads.
                    if (DBAccess.EAI.ClsGlobal.isInsertDB)
                        custBinview = objOPJointControl.getDatas(selecttype, txtbCode.Text.Trim(), string.Empty, string.Empty, select_branch_no, false);
                    else
                        custBinview = objOPJointControl.getDatas(selecttype, txtbCode.Text.Trim(), string.Empty, string.Empty, select_branch_no, true);

                    // A null table leaves the grid and the row-count label unchanged.
                    if (custBinview != null)
                    {
                        // With AutoGenerateColumns off, only the designer columns appear, and
                        // cmbFormatType_SelectedIndexChanged has already made only some of them
                        // visible.
                        dgvData.AutoGenerateColumns = false;
                        dgvData.DataSource = custBinview;

                        toolStripStatusLabel3.Text = custBinview.Rows.Count.ToString();
                    }
                }
                finally
                {
                    // The cursor is restored in finally, so an exception from getDatas still
                    // resets it before it propagates.
                    Cursor.Current = Cursors.Default;
                }
            }
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void button4_Click(object sender, EventArgs e)
        {

            downloadprogramandlib(0);
        }

        private void cmbPDType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 hides both connection groups, 1 and 2 show the serial settings, and 3 to 6
            // show the WIFI settings. Any other index leaves the visibility as it was.
            switch (cmbPDType.SelectedIndex)
            {
                case 0:
                    {
                        gpbCom.Visible = false;
                        gpbWIFI.Visible = false;
                        ckbisAutoRunOnStart.Visible = false;

                        lblReceiverSetup.Visible = false;
                        lblWIFISetup.Visible = false;
                        pnlCursor.Visible = false;
                        break;
                    }
                case 1:
                    {
                        gpbCom.Visible = true;
                        gpbWIFI.Visible = false;
                        ckbisAutoRunOnStart.Visible = true;

                        lblReceiverSetup.Visible = true;
                        // Reselects the saved COM port and calls its change handler directly with
                        // null arguments, so that handler also runs for the restored selection.
                        cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(DBAccess.EAI.ClsGlobal.defaultComPort);
                        cmbdefaultComPort_SelectedIndexChanged(null, null);
                        lblWIFISetup.Visible = false;
                        pnlCursor.Visible = false;
                        break;
                    }
                case 2:
                    {
                        gpbCom.Visible = true;
                        gpbWIFI.Visible = false;
                        ckbisAutoRunOnStart.Visible = true;
                        lblReceiverSetup.Visible = true;
                        cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(DBAccess.EAI.ClsGlobal.defaultComPort);
                        cmbdefaultComPort_SelectedIndexChanged(null, null);
                        lblWIFISetup.Visible = false;
                        pnlCursor.Visible = false;
                        break;
                    }
                case 3:
                case 4:
                case 5:
                case 6:
                    {
                        gpbCom.Visible = false;
                        gpbWIFI.Visible = true;
                        ckbisAutoRunOnStart.Visible = true;
                        lblReceiverSetup.Visible = false;
                        lblWIFISetup.Visible = true;
                        pnlCursor.Visible = true;

                        // The IP list is filled only while it is empty, so switching device types
                        // again does not refill it.
                        if (cmbIP.Items.Count == 0)
                        {
                            Control.DORREVIK.ClsWIFIDataControl.setIPs(cmbIP);
                        }
                        break;
                    }

            }
            // The step number at the start of the hint is 3 for type 0 and 4 for every other type.
            if (cmbPDType.SelectedIndex == 0)
                lblinfo4.Text = "3.系统设置必须点\"保存\"才能生效";
            else
                lblinfo4.Text = "4.系统设置必须点\"保存\"才能生效";
        }

        private void rdnWindows_CheckedChanged(object sender, EventArgs e)
        {
            // With Windows authentication selected, the user and password boxes are disabled,
            // matching connectionsoftType 0 on save.
            txtbUser.Enabled = !rdnWindows.Checked;
            txtbPass.Enabled = !rdnWindows.Checked;
        }

        private void btnDBSetupTest_Click(object sender, EventArgs e)
        {
            // The test only checks that Open does not throw on the string from getDBcon; nothing
            // is saved and no global state changes.
            String dbcon = getDBcon();
            try
            {


                System.Data.OleDb.OleDbConnection dbconn = new System.Data.OleDb.OleDbConnection();
                dbconn.ConnectionString = dbcon;
                dbconn.Open();
                dbconn.Close();




            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowWarning(this, "测试失败" + ex.Message);
                // Only the server and the database name are logged, not the user or the password.
                ClsFormInfo.LogInfo(txtbServer.Text.Trim() + ";" + cmbDBname.Text.Trim());
                ShowInfo("测试失败");
                return;
            }

            ShowInfo("测试成功");

        }

        private void btnDBSetupSave_Click(object sender, EventArgs e)
        {
            try
            {

                Cursor.Current = Cursors.WaitCursor;

                // Called before the fields are assigned, the same order used in btnSetupSave_Click
                // and resetsetup.
                Control.DORREVIK.ClsParameterControl.Freshvalues();

                // The database type is stored as 0 for MSSQL, 1 for Oracle and 2 for anything
                // else; resetsetup maps 0 and 1 back and any other value to the MySQL radio. The
                // authentication type is 0 for Windows and 1 otherwise.
                Control.DORREVIK.ClsParameterControl.connectionDBType = rdnMSSQL.Checked ? 0 : (rdnOracle.Checked ? 1 : 2);
                Control.DORREVIK.ClsParameterControl.connectionsoftIP = txtbServer.Text.Trim();
                Control.DORREVIK.ClsParameterControl.connectionsoftType = rdnWindows.Checked ? 0 : 1;
                Control.DORREVIK.ClsParameterControl.connectionsoftname = txtbUser.Text.Trim();
                Control.DORREVIK.ClsParameterControl.connectionsoftPass = txtbPass.Text.Trim();
                Control.DORREVIK.ClsParameterControl.connectionDBname = cmbDBname.Text.Trim();
                Control.DORREVIK.ClsParameterControl.Savevalues();

            }
            catch (Exception ex)
            {
                // On failure the method returns here, so neither FreshGlobalValues nor openconnect
                // runs.
                ClsFormInfo.ShowSaveFail(this, ex);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();
            // After the globals are refreshed, the send directory is set again to the "File"
            // folder under xmlConfigPath, the folder DownloadBaseData writes into.
            DBAccess.EAI.ClsGlobal.ssFileSendDir = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File";


            // Reconnects with the new settings; its result is not checked, and the success message
            // is shown either way.
            openconnect(true);
            ShowInfo("保存成功");
        }

        private void btnSetupSave_Click(object sender, EventArgs e)
        {
            cmbIP.Text = cmbIP.Text.Trim();
            // Cuts the text from the first "(", so "a.b.c.d(name)" becomes "a.b.c.d". A "(" at
            // position 0 stays, because IndexOf must be greater than 0.
            if (cmbIP.Text.IndexOf("(") > 0)
            {
                cmbIP.Text = cmbIP.Text.Substring(0, cmbIP.Text.IndexOf("("));
            }
            // The IP is checked only while the WIFI group is visible, which
            // cmbPDType_SelectedIndexChanged sets for types 3 to 6.
            if (gpbWIFI.Visible)
            {
                bool bParsed = Control.DORREVIK.ClsWIFIDataControl.IsIPAddress(cmbIP.Text);


                if (!bParsed)
                {
                    ClsFormInfo.ShowWarning(this, "IP格式不符，请重新录入或者选择!");
                    return;
                }
            }

            // For types 0 to 2, cursor-key output is forced off before it is saved; types 3 to 6
            // keep the check box as the user set it.
            switch (cmbPDType.SelectedIndex)
            {
                case 0:
                case 1:
                case 2:
                    {
                        ckbisOutputCursorKey.Checked = false;
                        break;
                    }
                case 3:
                    {

                        break;
                    }
                case 4:
                    {

                        break;
                    }
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;


                Control.DORREVIK.ClsParameterControl.Freshvalues();

                // cmbPDTypeValue holds the stored system number for each cmbPDType display index,
                // and resetsetup does the reverse lookup.
                Control.DORREVIK.ClsParameterControl.defaultSystemNo = cmbPDTypeValue.Items[cmbPDType.SelectedIndex].ToString();
                Control.DORREVIK.ClsParameterControl.defaultComPort = cmbdefaultComPort.Text;
                Control.DORREVIK.ClsParameterControl.defaultBrandno = cmbbranchno.Text.Trim();

                Control.DORREVIK.ClsParameterControl.isInsertDB = rbnSQL.Checked;
                Control.DORREVIK.ClsParameterControl.isAutoRunOnStart = ckbisAutoRunOnStart.Checked;

                // When the port box cannot be parsed, the port falls back to 2137 and the box is
                // rewritten to show it. For example, "abc" becomes 2137.
                int port = 2137;
                txtbPort.Text = txtbPort.Text.Trim();
                try
                {
                    port = int.Parse(txtbPort.Text.Trim());
                }
                catch
                {
                    port = 2137;
                    txtbPort.Text = port.ToString();
                }
                Control.DORREVIK.ClsParameterControl.defaultSocketIP = cmbIP.Text.Trim();
                Control.DORREVIK.ClsParameterControl.defaultSocketPort = port;



                Control.DORREVIK.ClsParameterControl.isShowInPrice = ckbShowInprice.Checked;
                Control.DORREVIK.ClsParameterControl.isInsertDBScanData = ckbInsertDBScanData.Checked;
                Control.DORREVIK.ClsParameterControl.isMinProgram = ckbMinProgram.Checked;
                Control.DORREVIK.ClsParameterControl.isShowStockqty = ckbShowStockqty.Checked;
                Control.DORREVIK.ClsParameterControl.isSelectDataonDown = ckbSelectDataonDown.Checked;
                // The sale type is 0 for the sale-price radio and 1 otherwise; the cursor-key type
                // is 0 for the barcode-number radio and 1 otherwise.
                Control.DORREVIK.ClsParameterControl.defaultShowSaleType = rdbSalePrice.Checked ? (byte)0 : (byte)1;

                Control.DORREVIK.ClsParameterControl.isOutputCursorKey = ckbisOutputCursorKey.Checked;
                Control.DORREVIK.ClsParameterControl.defaultOutputCursorKeyType = rdnBarcodeNum.Checked ? (byte)0 : (byte)1;
                // Separator characters come from cmbSeparateChar at the index chosen in each
                // separator combo. The count combos are parsed from their text, so an empty or
                // non-numeric entry throws into the catch below and shows "保存失败".
                Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparate = cmbSeparateChar.Items[cmbBarcodeSeparate.SelectedIndex].ToString();
                Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparate = cmbSeparateChar.Items[cmbBarcodeBetweenSeparate.SelectedIndex].ToString();
                Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparateNum = int.Parse(cmbBarcodeSeparateNum.Text);
                Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparateNum = int.Parse(cmbBarcodeBetweenSeparateNum.Text);

                // The channel is stored trimmed in the parameters but copied untrimmed into
                // ClsGlobal.tempparams and cmbChannel.
                Control.DORREVIK.ClsParameterControl.tempparams = txtbQueryChannal.Text.Trim();

                DBAccess.EAI.ClsGlobal.tempparams = txtbQueryChannal.Text;
                cmbChannel.Text = DBAccess.EAI.ClsGlobal.tempparams;


                Control.DORREVIK.ClsParameterControl.Savevalues();
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowSaveFail(this, ex);
                ShowInfo("保存失败");
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            // Runs only after a successful save: globals are refreshed, the device type display is
            // updated, and the file-setup and save-write buttons are switched by isInsertDB.
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();

            ShowInfo("保存成功");

            showPDAType();

            btnFileSetup.Visible = !Control.DORREVIK.ClsParameterControl.isInsertDB;
            btnSaveWrite.Visible = Control.DORREVIK.ClsParameterControl.isInsertDB;
            btnSaveWrite.Enabled = Control.DORREVIK.ClsParameterControl.isInsertDB;

            DBAccess.EAI.ClsGlobal.ssFileSendDir = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File";
        }

        /// <summary>
        /// Does the reverse of the two save handlers: it reloads the parameters and refreshes the
        /// globals, then copies each stored value back into its control. Errors are logged and
        /// shown, and the cursor is always restored.
        /// </summary>
        void resetsetup()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                Control.DORREVIK.ClsParameterControl.Freshvalues();
                Control.DORREVIK.ClsParameterControl.FreshGlobalValues();




                // Picks the device type from the position of the stored system number in
                // cmbPDTypeValue. It falls back to 0 when the number is not listed or its position
                // is beyond cmbPDType's item count; for example, position 7 with 5 display items
                // gives 0. A changed SelectedIndex raises cmbPDType_SelectedIndexChanged, which
                // updates the group visibility.
                if (cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo) >= 0)
                {
                    if (cmbPDType.Items.Count > cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo))
                        cmbPDType.SelectedIndex = cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo);
                    else
                        cmbPDType.SelectedIndex = 0;
                }
                else
                    cmbPDType.SelectedIndex = 0;

                // An unknown system number or COM port gives IndexOf -1, which clears that combo's
                // selection.
                cmbPDTypeValue.SelectedIndex = cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo);
                cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultComPort);
                cmbbranchno.Text = Control.DORREVIK.ClsParameterControl.defaultBrandno;

                rbnSQL.Checked = Control.DORREVIK.ClsParameterControl.isInsertDB;
                ckbisAutoRunOnStart.Checked = Control.DORREVIK.ClsParameterControl.isAutoRunOnStart;


                btnFileSetup.Visible = !Control.DORREVIK.ClsParameterControl.isInsertDB;
                btnSaveWrite.Visible = Control.DORREVIK.ClsParameterControl.isInsertDB;

                // The database type and the authentication radios mirror the encoding written by
                // btnDBSetupSave_Click.
                switch (Control.DORREVIK.ClsParameterControl.connectionDBType)
                {
                    case 0:
                        rdnMSSQL.Checked = true;
                        break;
                    case 1:
                        rdnOracle.Checked = true;
                        break;
                    default:
                        rdnMySQL.Checked = true;
                        break;
                }
                txtbServer.Text = Control.DORREVIK.ClsParameterControl.connectionsoftIP;
                rdnWindows.Checked = Control.DORREVIK.ClsParameterControl.connectionsoftType == 0;
                rdnSql.Checked = Control.DORREVIK.ClsParameterControl.connectionsoftType == 1;

                txtbUser.Text = Control.DORREVIK.ClsParameterControl.connectionsoftname;
                txtbPass.Text = Control.DORREVIK.ClsParameterControl.connectionsoftPass;
                cmbDBname.Text = Control.DORREVIK.ClsParameterControl.connectionDBname;

                cmbIP.Text = Control.DORREVIK.ClsParameterControl.defaultSocketIP;
                txtbPort.Text = Control.DORREVIK.ClsParameterControl.defaultSocketPort.ToString();

                ckbShowInprice.Checked = Control.DORREVIK.ClsParameterControl.isShowInPrice;
                ckbInsertDBScanData.Checked = Control.DORREVIK.ClsParameterControl.isInsertDBScanData;
                ckbMinProgram.Checked = Control.DORREVIK.ClsParameterControl.isMinProgram;
                ckbShowStockqty.Checked = Control.DORREVIK.ClsParameterControl.isShowStockqty;
                ckbSelectDataonDown.Checked = Control.DORREVIK.ClsParameterControl.isSelectDataonDown;
                rdbSalePrice.Checked = Control.DORREVIK.ClsParameterControl.defaultShowSaleType == 0;
                rdbPFPrice.Checked = Control.DORREVIK.ClsParameterControl.defaultShowSaleType == 1;
                ckbisOutputCursorKey.Checked = Control.DORREVIK.ClsParameterControl.isOutputCursorKey;


                txtbQueryChannal.Text = Control.DORREVIK.ClsParameterControl.tempparams;
                cmbChannel.Text = Control.DORREVIK.ClsParameterControl.tempparams;

                listBox1.Items.Clear();
                // The about text is split on ';' into list lines, so "a;b" gives two lines and a
                // trailing ';' adds an empty last line.
                string[] aboutus = Control.DORREVIK.ClsParameterControl.defaultAboutUs.Split(new char[] { ';' });
                for (int i = 0; i < aboutus.Length; i++)
                {
                    listBox1.Items.Add(aboutus[i]);
                }


                if (Control.DORREVIK.ClsParameterControl.defaultOutputCursorKeyType == 0)
                    rdnBarcodeNum.Checked = true;
                else
                    rdnBarcode.Checked = true;

                // Separators are looked up in cmbSeparateChar, the same list that
                // btnSetupSave_Click reads from, so a stored character maps back to its index.
                cmbBarcodeSeparate.SelectedIndex = cmbSeparateChar.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparate);
                cmbBarcodeBetweenSeparate.SelectedIndex = cmbSeparateChar.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparate);

                cmbBarcodeSeparateNum.SelectedIndex = cmbBarcodeSeparateNum.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparateNum.ToString());
                cmbBarcodeBetweenSeparateNum.SelectedIndex = cmbBarcodeBetweenSeparateNum.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparateNum.ToString());


                // When a stored separator is not in the list, that separator and its count fall
                // back to fixed indexes. A count that is missing while its separator is found
                // stays at -1.
                if (cmbBarcodeSeparate.SelectedIndex < 0)
                {
                    cmbBarcodeSeparate.SelectedIndex = 0;
                    cmbBarcodeSeparateNum.SelectedIndex = 1;
                }
                if (cmbBarcodeBetweenSeparate.SelectedIndex < 0)
                {
                    cmbBarcodeBetweenSeparate.SelectedIndex = 1;
                    cmbBarcodeBetweenSeparateNum.SelectedIndex = 1;
                }
            }

            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.LogError(ex);
                Boundary.EAI.ClsFormInfo.ShowOPFail(this, ex);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void cmbdefaultComPort_MouseEnter(object sender, EventArgs e)
        {
            // FillComPort rebuilds the port list each time the mouse enters the combo, before the
            // user opens it.
            FillComPort();
        }

        private void gpbCom_Enter(object sender, EventArgs e)
        {

        }

        private void btnSetDBString_Click(object sender, EventArgs e)
        {
            // Adds the SQL settings page back if it has been removed, then selects by position 4
            // rather than by the page itself.
            if (tabControl1.TabPages.IndexOf(tbpg5SQLSetup) < 0)
            {
                tabControl1.TabPages.Add(tbpg5SQLSetup);
            }
            tabControl1.SelectedIndex = 4;
        }

        /// <summary> 
        /// Initialize SerialPort Settings 
        /// </summary> 
        private void InitializeSerialPort()
        {
            // The settings are applied to serialPort1 without opening it; PortName is taken from
            // the combo text at the moment of the call.
            serialPort1.DataBits = 8;
            // Mono 未实现 DiscardNull、ParityReplace 的设置（抛 NotImplementedException），其默认值本就是 false、63
            try { serialPort1.DiscardNull = false; } catch (NotImplementedException) { }
            serialPort1.DtrEnable = false;
            serialPort1.Handshake = Handshake.None;
            serialPort1.Parity = Parity.None;
            try { serialPort1.ParityReplace = Convert.ToByte("63"); } catch (NotImplementedException) { }
            serialPort1.RtsEnable = false;
            serialPort1.StopBits = StopBits.One;
            serialPort1.PortName = cmbdefaultComPort.Text;
            serialPort1.BaudRate = DBAccess.EAI.ClsGlobal.defaultBaudRate;
        }
        /// <summary> 
        /// read the received bytes and pass them on 
        /// </summary> 
        /// <param name="sender"></param> 
        /// <param name="e"></param> 
        public void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                // The first check returns early when the port is already closed, before any bytes
                // are read.
                if (!serialPort1.IsOpen)
                    return;
            }
            catch (Exception ex)
            {
                CloseonError(ex);
            }



            // Waits until BytesToRead stays the same across a 10 ms sleep, so a burst is read as a
            // whole once the sender pauses. Example: counts of 12, 20 and 20 stop the loop with
            // toread 20.
            byte[] data = new byte[ReadLength];
            int toread = ReadLength;
            while (true)
            {
                try
                {
                    toread = serialPort1.BytesToRead;
                    System.Threading.Thread.Sleep(10);
                    if (toread == serialPort1.BytesToRead)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    CloseonError(ex);

                    return;
                }

            }

            try
            {
                // A burst of ReadLength bytes or more is dropped: the first ReadLength bytes go
                // into data, the rest are drained in ReadLength chunks, and nothing reaches
                // receivedata. With ReadLength N and 2N+5 bytes waiting, the reads are N, then N,
                // then 5.
                if (toread >= ReadLength)
                {
                    int tempint = toread;
                    toread = serialPort1.Read(data, 0, ReadLength);

                    tempint -= toread;
                    byte[] tempbyte = new byte[ReadLength];
                    while (tempint > 0)
                    {
                        if (tempint > ReadLength)
                        {
                            serialPort1.Read(tempbyte, 0, ReadLength);
                            tempint -= ReadLength;
                        }
                        else
                        {
                            serialPort1.Read(tempbyte, 0, tempint);
                            tempint = 0;
                        }
                    }
                    // In develop mode the dropped first chunk is shown as ASCII together with its
                    // byte count.
                    if (DBAccess.EAI.ClsGlobal.isDevelop)
                    {
                        ShowTestInfo("丢弃:" + toread.ToString() + ";" + Control.DORREVIK.ClsBitDataControl.GetAsciiString(data, toread));
                    }
                    return;
                }
                else
                {
                    // A shorter burst is read once; Read may return fewer bytes than requested,
                    // and that actual count goes to receivedata along with the buffer.
                    toread = serialPort1.Read(data, 0, toread);
                }
            }
            catch (Exception ex)
            {
                CloseonError(ex);
                return;
            }
            receivedata(data, toread);
        }

        public void SetTextBox(byte[] data)
        {
            try
            {
                // When called from another thread, the method re-invokes itself on the UI thread
                // through Invoke and then sets the box there.
                if (txtbSystemNO.InvokeRequired)
                {
                    textBoxCallback tempcom = new textBoxCallback(SetTextBox);
                    this.Invoke(tempcom, new object[] { data });
                }
                else
                {
                    // Bytes 3 and 4 form a big-endian 16-bit number: data[3]=1 and data[4]=2 give
                    // 258. A buffer shorter than 5 bytes throws into the catch.
                    txtbSystemNO.Text = Convert.ToString(data[3] * 256 + data[4]);
                }
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowError(this, ex.Message);
            }
            // m_nIdle is cleared outside the try, so it is reset even when the update failed.
            m_nIdle = 0;
        }

        public void AlterlistView(byte[] data)
        {
            try
            {
                if (listView1.InvokeRequired)
                {
                    listViewCallback tempcom = new listViewCallback(AlterlistView);
                    this.Invoke(tempcom, new object[] { data });
                }
                else
                {

                    // Channel "0" rebuilds the list from the bytes after index 3 up to the first
                    // zero byte, numbering rows from 1. For example, bytes 5, 9, 0 give the rows
                    // "1 5" and "2 9".
                    if ("0" == txtbChannal.Text)
                    {
                        listView1.Items.Clear();
                        for (int i = 3; i < data.Length; i++)
                        {
                            if (data[i] == 0)
                            {
                                break;
                            }
                            ListViewItem item = new ListViewItem();
                            item.SubItems[0].Text = Convert.ToString(listView1.Items.Count + 1);

                            item.SubItems.Add(Convert.ToString(data[i]));

                            listView1.Items.Add(item);
                        }
                    }
                    else
                    {
                        // In register mode the channel is added once: blexist stays true only when
                        // no row's second column already holds that channel.
                        if (rbnRegister.Checked)
                        {
                            bool blexist = true;
                            for (int j = 0; j < listView1.Items.Count; j++)
                            {
                                if (txtbChannal.Text == listView1.Items[j].SubItems[1].Text)
                                {
                                    blexist = false;
                                    break;
                                }
                            }
                            if (blexist)
                            {
                                ListViewItem item = new ListViewItem();
                                item.SubItems[0].Text = Convert.ToString(listView1.Items.Count + 1);

                                item.SubItems.Add(txtbChannal.Text);

                                listView1.Items.Add(item);
                            }


                        }
                        else
                        {
                            // In unregister mode the matching row is removed and the rows after it
                            // are renumbered, so the numbers stay consecutive from 1.
                            for (int j = 0; j < listView1.Items.Count; j++)
                            {
                                if (txtbChannal.Text == listView1.Items[j].SubItems[1].Text)
                                {
                                    ListViewItem item = listView1.Items[j];
                                    listView1.Items.Remove(item);

                                    for (int k = j; k < listView1.Items.Count; k++)
                                    {
                                        listView1.Items[k].SubItems[0].Text = Convert.ToString(k + 1);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                // Cleared inside the try, so an exception above leaves m_nIdle unchanged.
                m_nIdle = 0;

            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowError(this, ex.Message);
            }
        }

        private void cmbFormatType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Unbinds the grid and hides every column, then shows only the columns for the
            // selected type. Each named column must exist in dgvData, or the indexer returns null
            // and the access throws.
            dgvData.DataSource = null;
            foreach (DataGridViewColumn temp in dgvData.Columns)
            {
                temp.Visible = false;
            }
            string selecttype = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();

            if (selecttype.Equals(Control.DORREVIK.ClsFileFormatControl.FILEGOODS))
            {
                lblCode.Text = "编码/条码";

                // stock_qty is shared by two types: its header reads "库存" for goods and is
                // switched to "数量" for bills.
                dgvData.Columns["stock_qty"].HeaderText = "库存";
                dgvData.Columns["item_no"].Visible = true;
                dgvData.Columns["barcode"].Visible = true;
                dgvData.Columns["goodsname"].Visible = true;
                dgvData.Columns["spec"].Visible = true;
                dgvData.Columns["unit"].Visible = true;
                dgvData.Columns["inprice"].Visible = true;
                dgvData.Columns["outprice"].Visible = true;
                dgvData.Columns["outprice2"].Visible = true;
                dgvData.Columns["vipprice"].Visible = true;
                dgvData.Columns["branch_no"].Visible = true;
                dgvData.Columns["stock_qty"].Visible = true;
                dgvData.Columns["lotno"].Visible = true;
                dgvData.Columns["productDate"].Visible = true;
                dgvData.Columns["ExpirDate"].Visible = true;
                dgvData.Columns["zjf"].Visible = true;
            }
            else if (selecttype.Equals(Control.DORREVIK.ClsFileFormatControl.FILEBILLS))
            {
                lblCode.Text = "单号";

                dgvData.Columns["BillType"].Visible = true;
                dgvData.Columns["BillNo"].Visible = true;
                dgvData.Columns["item_no"].Visible = true;
                dgvData.Columns["barcode"].Visible = true;
                dgvData.Columns["goodsname"].Visible = true;
                dgvData.Columns["spec"].Visible = true;
                dgvData.Columns["unit"].Visible = true;
                dgvData.Columns["price"].Visible = true;
                dgvData.Columns["stock_qty"].Visible = true;
                dgvData.Columns["stock_qty"].HeaderText = "数量";
            }
            else
            {
                // Any type other than goods or bills shows only the code, name and zjf columns.
                lblCode.Text = "编码";

                dgvData.Columns["code"].Visible = true;

                dgvData.Columns["CName"].Visible = true;
                dgvData.Columns["zjf"].Visible = true;
            }
        }

        #endregion
    }
}
