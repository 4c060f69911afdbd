/*
 * Drives the main form's device transfers and settings: it sends goods and other base data to a
 * handheld device, imports a goods file, queries stored data, saves connection and device
 * settings, and reads the serial port. Download actions pass through openconnect and
 * ClsMainTransfer checks, then DownloadBaseData builds a file in the send directory through
 * objDataQueryControl and pushes it with clsDownLoadIntf.DownloadCMD and
 * ClsMainTransfer.downloadfile. Both settings handlers follow one order: Freshvalues, assign
 * ClsParameterControl fields, Savevalues, then FreshGlobalValues; resetsetup maps the stored
 * values back into the controls. Serial bytes gathered in serialPort1_DataReceived go to
 * receivedata, while SetTextBox and AlterlistView marshal updates onto the UI thread and reset
 * m_nIdle. Several combo boxes work in pairs, where one list's SelectedIndex indexes a second list
 * of stored values.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

using System.Windows.Forms;

using ZXing;


namespace Boundary.DORREVIK
{
    public partial class frmMainSAAS : System.Windows.Forms.Form
    {

        /// <summary>
        /// Sends data to the device. When ClsGlobal.isInsertDB is false and the file option is
        /// checked, a three-way prompt picks the route: Cancel stops, No imports a chosen goods
        /// file and ends, and Yes falls through to the database-driven download below. When
        /// isInsertDB is true, the prompt and the file import are skipped entirely.
        /// </summary>
        private void btnDown_Click(object sender, EventArgs e)
        {
            if (!DBAccess.EAI.ClsGlobal.isInsertDB)
            {
                if (rbnFile.Checked)
                {
                    //data download
                    DialogResult dr;
                    // Only Cancel and No are tested, so Yes reaches the shared download path that
                    // starts at openconnect.
                    dr = MessageBox.Show(this, "机器操作：盘点机连接好USB数据线，再到数据下载界面；\r电脑端操作：数据库获取并发送请点[是]；文档导入请点[否]；\r想关闭此窗口请点[取消]。", BRATENO.Properties.CommResource.rsConfirmation, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dr == DialogResult.Cancel)
                    { return; }
                    else if (dr == DialogResult.No)
                    {
                        string file = string.Empty;
                        // Closing the file dialog without OK returns before any data is deleted.
                        if (DialogResult.OK == ofdCommodity.ShowDialog())
                        {
                            file = ofdCommodity.FileName;
                        }
                        else
                        {
                            return;
                        }

                        this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
                        Control.DORREVIK.ClsDataControl clsDataControl = new Control.DORREVIK.ClsDataControl();
                        // The goods data is deleted before importdata runs, so the imported file
                        // is loaded after the deletion; swapping these two calls would delete what
                        // was just imported.
                        clsDataControl.DeleteData(Control.DORREVIK.ClsFileFormatControl.FILEGOODS);

                        ShowInfo(BRATENO.Properties.Resources.rsImportStart);
                        // importdata returns a message string, which is shown to the user as-is
                        // whether the import succeeded or failed.
                        string info = clsDataControl.importdata(Control.DORREVIK.ClsFileFormatControl.FILEGOODS, file);
                        ShowInfo(info);
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        return;
                    }
                }
                // The SAAS option only posts a status line and then continues into the same
                // database download path as the Yes answer.
                if (rbnSAAS.Checked)
                {
                    ShowInfo("正在从网站上下载商品资料.");
                }
            }


            /////
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            // A false result from checkBinVer ends the download before the selection dialog or any
            // transfer; threadrunflag is passed by ref, so the call can change this form's copy.
            if (!ClsMainTransfer.checkBinVer(true, hasConnected, ref threadrunflag, ShowInfo, ShowTestInfo))
            {
                return;
            }


            // select_branch_no is a form field that DownloadBaseData reads later, so it must be
            // set here before any category is downloaded.
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
            // Every category starts as true, but only the goods download is outside the later
            // system-number test. For system numbers 9800 and WIFI, no dialog is shown and only
            // goods are sent.
            bool downgoods = true;
            bool downvender = true;
            bool downcustomer = true;
            bool downstock = true;
            bool downuser = true;
            bool downbills = true;
            if (!DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800")
                && !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI"))
            {
                FrmDownloadSelect frmSelect = new FrmDownloadSelect();
                // Closing the selection dialog with anything but OK cancels the whole download;
                // otherwise each checkbox decides whether its category runs.
                if (frmSelect.ShowDialog() != DialogResult.OK) return;
                downgoods = frmSelect.ckbGoods.Checked;
                downbills = frmSelect.ckbBills.Checked;
                downvender = frmSelect.ckbVender.Checked;
                downcustomer = frmSelect.ckbCustomer.Checked;
                downstock = frmSelect.ckbStock.Checked;
                downuser = frmSelect.ckbUser.Checked;
            }
            if (downgoods)
                ClsMainTransfer.DownloadGoods(this, objDataQueryControl, select_branch_no, hasConnected, ShowInfo, !DBAccess.EAI.ClsGlobal.isInsertDB, true, true);
            if (!DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800")
                && !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI"))
            {
                // The categories run one after another on the UI thread, in the order storage,
                // vendor, customer, user, then bills. Each first sleeps briefly and pumps messages
                // with DoEvents so the status text repaints between steps.
                if (downstock)
                {

                    System.Threading.Thread.Sleep(100);
                    System.Windows.Forms.Application.DoEvents();
                    ShowInfo("正在下载仓库");
                    // Each category passes the same SHTP constant as both command and data type,
                    // and names its file after its file-format constant plus ".DLF".
                    DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNSTORAGE, Control.DORREVIK.ClsFileFormatControl.FILESTOCK, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNSTORAGE, Control.DORREVIK.ClsFileFormatControl.FILESTOCK + ".DLF");
                    ShowInfo("下载仓库完成");
                }
                if (downvender)
                {
                    System.Threading.Thread.Sleep(20);
                    System.Windows.Forms.Application.DoEvents();
                    ShowInfo("正在下载供应商");
                    DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNVENDER, Control.DORREVIK.ClsFileFormatControl.FILEVENDOR, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNVENDER, Control.DORREVIK.ClsFileFormatControl.FILEVENDOR + ".DLF");
                    ShowInfo("下载供应商完成");
                }

                if (downcustomer)
                {
                    System.Threading.Thread.Sleep(20);
                    System.Windows.Forms.Application.DoEvents();
                    ShowInfo("正在下载客户");
                    DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNCUSTOMER, Control.DORREVIK.ClsFileFormatControl.FILECUSTOMER, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNCUSTOMER, Control.DORREVIK.ClsFileFormatControl.FILECUSTOMER + ".DLF");
                    ShowInfo("下载客户完成");
                }
                if (downuser)
                {
                    System.Threading.Thread.Sleep(20);
                    System.Windows.Forms.Application.DoEvents();
                    ShowInfo("正在下载操作员");
                    DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNUSER, Control.DORREVIK.ClsFileFormatControl.FILEUSERS, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNUSER, Control.DORREVIK.ClsFileFormatControl.FILEUSERS + ".DLF");
                    ShowInfo("下载操作员完成");
                }
                //单据
                if (downbills)
                {
                    System.Threading.Thread.Sleep(20);
                    System.Windows.Forms.Application.DoEvents();
                    ShowInfo("正在下载订单");
                    DownloadBaseData(Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL, Control.DORREVIK.ClsFileFormatControl.FILEBILLS, !DBAccess.EAI.ClsGlobal.isInsertDB, Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL, Control.DORREVIK.ClsFileFormatControl.FILEBILLS + ".DLF");
                    ShowInfo("下载订单完成");
                }
            }
            // Reached whenever the earlier checks pass, even if a category reported no data or an
            // error inside DownloadBaseData, since that method returns no result.
            ShowInfo("下载完成");
            Boundary.EAI.ClsFormInfo.ShowInformation(this, "发送档案到PDA全部完成。");
        }

        /// <summary>
        /// Runs in two stages. First it builds a file for one data type in the send directory; then
        /// it commands the device and transfers that file. Any failure is reported through ShowInfo
        /// and ends the method quietly, so the caller continues with the next category.
        /// </summary>
        private void DownloadBaseData(byte CMD_TYPE, string filetype, bool isLocal, byte DATA_TYPE, string sfilename)
        {

            string sdir = DBAccess.EAI.ClsGlobal.ssFileSendDir;
            // Example: with a send directory of "D:\cfg\File" and sfilename "X.DLF", ssfile
            // becomes "D:\cfg\File\X.DLF". The same path is given to the builder, to DownloadCMD
            // and to downloadfile.
            string ssfile = sdir + "\\" + sfilename;
            int iSuccess = -1;
            // Bills are built by get_BillFile, and every other type by get_BaseFile; both use the
            // branch number set by the caller.
            if (DATA_TYPE == Control.DORREVIK.ClsWIFIDataControl.SHTP_DOWNBILL)
            {
                iSuccess = objDataQueryControl.get_BillFile(DATA_TYPE, filetype,
                    select_branch_no, isLocal, sdir, ssfile);
            }
            else
            {
                iSuccess = objDataQueryControl.get_BaseFile(DATA_TYPE, filetype,
                    select_branch_no, isLocal, sdir, ssfile);
            }

            // The builder's count decides the path: above zero continues to the transfer, zero
            // reports no data and stops, and a negative value reports a file error and stops.
            if (iSuccess > 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileSuccess);
            }
            else if (iSuccess == 0)
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                return;
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsCreateFileError);
                return;
            }

            // The fixed pauses of 1000 ms here and 2000 ms before the command block the UI thread;
            // DoEvents in between keeps the status text current.
            System.Threading.Thread.Sleep(1000);
            ShowInfo(BRATENO.Properties.Resources.rsDownloadStart);

            // If no device connection can be made, the built file stays in the send directory and
            // nothing is sent.
            if (!ClsMainTransfer.AttemptConnection(hasConnected, ShowInfo))
                return;


            System.Windows.Forms.Application.DoEvents();

            System.Threading.Thread.Sleep(2000);

            // DownloadCMD's result chooses the outcome: -2 is reported as no data, 0 starts the
            // file transfer after a 500 ms pause, and any other value is reported as a device
            // response error.
            int sendresult = Control.DORREVIK.clsDownLoadIntf.DownloadCMD(ssfile, CMD_TYPE);
            if (sendresult == -2)
            {
                ShowInfo(BRATENO.Properties.CommResource.rsNoData);
                return;
            }
            else if (sendresult == 0)
            {
                //下载
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(500);
                ClsMainTransfer.downloadfile(ssfile, ShowInfo);
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return;
            }
        }

        /// <summary>
        /// Queries stored records of the chosen file type, filtered by the code box and the
        /// selected branch, and binds them to dgvData. The wait cursor is restored in the finally
        /// block even if the query throws.
        /// </summary>
        private void btnQuery_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }

            // cmbFileTypeParams holds the stored type value at the same index as the visible entry
            // in cmbFormatType, so the two lists must keep the same order.
            string formattype = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                System.Data.DataTable dtj;
                // Both branches differ only in the last argument, which is the inverse of
                // isInsertDB.
                if (DBAccess.EAI.ClsGlobal.isInsertDB)
                    dtj = objOPJointControl.getDatas(formattype, txtbCode.Text.Trim(), string.Empty, string.Empty, select_branch_no,
                    false);
                else
                    dtj = objOPJointControl.getDatas(formattype, txtbCode.Text.Trim(), string.Empty, string.Empty, select_branch_no,
                    true);
                // A null result leaves the grid and row-count label as they were.
                if (dtj != null)
                {
                    // With AutoGenerateColumns off, only the designer-defined columns show, and
                    // cmbFormatType_SelectedIndexChanged controls which of those are visible.
                    dgvData.AutoGenerateColumns = false;
                    dgvData.DataSource = dtj;
                    toolStripStatusLabel3.Text = dtj.Rows.Count.ToString();
                }
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void button4_Click(object sender, EventArgs e)
        {
            //网口连接
            ClsMainTransfer.downloadprogramandlib(ofdProgram, hasConnected, ShowInfo, 0);
        }

        /// <summary>
        /// Switches the settings panels by device type index: 0 hides both connection groups, 1 and
        /// 2 show the serial group, and 3 and 4 show the network group. The comment on each case
        /// names the device kind.
        /// </summary>
        private void cmbPDType_SelectedIndexChanged(object sender, EventArgs e)
        {
            switch (cmbPDType.SelectedIndex)
            {
                case 0://9800
                    gpbCom.Visible = false;
                    gpbWIFI.Visible = false;
                    lblReceiverSetup.Visible = false;
                    lblWIFISetup.Visible = false;
                    break;
                case 1://COM 或 蓝牙
                case 2://WIFI
                    gpbCom.Visible = true;
                    gpbWIFI.Visible = false;
                    lblReceiverSetup.Visible = true;
                    lblWIFISetup.Visible = false;
                    // IndexOf gives -1 when the saved port is not in the list, which clears the
                    // selection. The handler is then called directly so its logic runs even when
                    // the index did not change.
                    cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(DBAccess.EAI.ClsGlobal.defaultComPort);
                    cmbdefaultComPort_SelectedIndexChanged(null, null);
                    break;
                case 3://隔行/无线枪
                case 4://隔行/WIFI/无线枪
                    gpbCom.Visible = false;
                    gpbWIFI.Visible = true;
                    lblReceiverSetup.Visible = false;
                    lblWIFISetup.Visible = true;
                    // Replaces the label of entry 4 in cmbBillType, which ProcessData later uses
                    // both as a filter index and as the DataFlag text.
                    cmbBillType.Items[4] = "无线枪";
                    // The IP list is filled only when it is empty, so switching type repeatedly
                    // does not add the same entries again.
                    if (cmbIP.Items.Count == 0)
                    {
                        Control.DORREVIK.ClsWIFIDataControl.setIPs(cmbIP);
                    }
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Windows authentication needs no user name or password, so both boxes are disabled while
        /// it is selected.
        /// </summary>
        private void rdnWindows_CheckedChanged(object sender, EventArgs e)
        {
            txtbUser.Enabled = !rdnWindows.Checked;
            txtbPass.Enabled = !rdnWindows.Checked;
        }

        /// <summary>
        /// Tests the connection string from getDBcon by opening and closing an OleDb connection.
        /// Nothing is saved here.
        /// </summary>
        private void btnDBSetupTest_Click(object sender, EventArgs e)
        {
            string connectString = getDBcon();
            try
            {
                System.Data.OleDb.OleDbConnection con = new System.Data.OleDb.OleDbConnection();
                con.ConnectionString = connectString;
                con.Open();
                con.Close();
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowWarning(this, "测试失败" + ex.Message);
                // The regex masks any password or pwd value before logging. For example, "Data
                // Source=s;Password=abc;User ID=u" is logged as "Data Source=s;Password=***;User
                // ID=u".
                Boundary.EAI.ClsFormInfo.LogInfo(System.Text.RegularExpressions.Regex.Replace(connectString ?? string.Empty,
                    @"(?i)(password|pwd)\s*=[^;]*", "$1=***"));
                ShowInfo("测试失败");
                return;
            }

            ShowInfo("测试成功");

        }

        /// <summary>
        /// Saves the database connection fields. Freshvalues runs before the fields are assigned
        /// and Savevalues after, so any values not edited here keep their stored state.
        /// </summary>
        private void btnDBSetupSave_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Control.DORREVIK.ClsParameterControl.Freshvalues();
                // The database type is stored as 0 for MSSQL and 1 for Oracle; any other choice is
                // stored as 2.
                Control.DORREVIK.ClsParameterControl.connectionDBType =
                    rdnMSSQL.Checked == true ? 0 :
                    rdnOracle.Checked == true ? 1 : 2;
                Control.DORREVIK.ClsParameterControl.connectionsoftIP = txtbServer.Text.Trim();
                // The authentication type is stored as 0 for Windows and 1 otherwise; resetsetup
                // reads the same codes back.
                Control.DORREVIK.ClsParameterControl.connectionsoftType = rdnWindows.Checked == true ? 0 : 1;
                Control.DORREVIK.ClsParameterControl.connectionsoftname = txtbUser.Text.Trim();
                Control.DORREVIK.ClsParameterControl.connectionsoftPass = txtbPass.Text.Trim();
                Control.DORREVIK.ClsParameterControl.connectionDBname = cmbDBname.Text.Trim();

                Control.DORREVIK.ClsParameterControl.Savevalues();

            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowSaveFail(this, ex);
                return;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // Runs only after a successful save, because the catch block returns. The globals are
            // refreshed before openconnect, so the reconnect uses the new values.
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();
            DBAccess.EAI.ClsGlobal.ssFileSendDir = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File";
            openconnect(true);
            ShowInfo("保存成功");
        }

        /// <summary>
        /// Saves device, port, socket and barcode settings. When the network group is visible, the
        /// address is first normalised and validated.
        /// </summary>
        private void btnSetupSave_Click(object sender, EventArgs e)
        {
            cmbIP.Text = cmbIP.Text.Trim();
            // Drops a trailing label in parentheses, so a list entry like "host(name)" becomes
            // "host". Text that starts with "(" is kept, because the test needs an index above 0.
            if (cmbIP.Text.IndexOf("(") > 0)
            {
                cmbIP.Text = cmbIP.Text.Substring(0, cmbIP.Text.IndexOf("("));
            }
            if (gpbWIFI.Visible)
            {
                bool check = Control.DORREVIK.ClsWIFIDataControl.IsIPAddress(cmbIP.Text);
                if (check == false)
                {
                    Boundary.EAI.ClsFormInfo.ShowWarning(this, "IP格式不符，请重新录入或者选择!");
                    return;
                }
            }
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Control.DORREVIK.ClsParameterControl.Freshvalues();
                // cmbPDTypeValue holds the stored system number at the same index as the visible
                // cmbPDType entry; resetsetup reverses this lookup.
                Control.DORREVIK.ClsParameterControl.defaultSystemNo = cmbPDTypeValue.Items[cmbPDType.SelectedIndex].ToString();
                Control.DORREVIK.ClsParameterControl.defaultComPort = cmbdefaultComPort.Text;

                Control.DORREVIK.ClsParameterControl.defaultBrandno = cmbbranchno.Text.Trim();
                Control.DORREVIK.ClsParameterControl.isInsertDB = rbnSQL.Checked;
                Control.DORREVIK.ClsParameterControl.isAutoRunOnStart = ckbisAutoRunOnStart.Checked;

                // If the port text does not parse, 2137 is used and written back into the box, so
                // the screen shows the value actually saved.
                int port = 2137;
                txtbPort.Text = txtbPort.Text.Trim();
                try
                {
                    port = Int32.Parse(txtbPort.Text.Trim());
                }
                catch
                {
                    port = 2137;
                    txtbPort.Text = port.ToString();
                }
                Control.DORREVIK.ClsParameterControl.defaultSocketIP = cmbIP.Text.Trim();
                Control.DORREVIK.ClsParameterControl.defaultSocketPort = port;

                Control.DORREVIK.ClsParameterControl.isOutputCursorKey = ckbisOutputCursorKey.Checked;
                Control.DORREVIK.ClsParameterControl.defaultOutputCursorKeyType =
                    rdnBarcodeNum.Checked == true ? 0 : 1;

                // The separator combo boxes show choices, but the stored character comes from
                // cmbSeparateChar at the same index. A SelectedIndex of -1 here throws, and the
                // catch below reports a save failure.
                Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparate = cmbSeparateChar.Items[cmbBarcodeSeparate.SelectedIndex].ToString();
                Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparate = cmbSeparateChar.Items[cmbBarcodeBetweenSeparate.SelectedIndex].ToString();
                // Convert.ToInt32 throws on non-numeric text; the outer catch then shows the
                // failure and skips the global refresh.
                Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparateNum = Convert.ToInt32(cmbBarcodeSeparateNum.Text);
                Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparateNum = Convert.ToInt32(cmbBarcodeBetweenSeparateNum.Text);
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
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

            // After a successful save, the globals are refreshed, the device type label is
            // updated, and the file-setup and save-write buttons are switched to match the
            // insert-DB mode.
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();
            ShowInfo("保存成功");
            showPDAType();
            btnFileSetup.Visible = !Control.DORREVIK.ClsParameterControl.isInsertDB;
            btnSaveWrite.Visible = Control.DORREVIK.ClsParameterControl.isInsertDB;
            btnSaveWrite.Enabled = Control.DORREVIK.ClsParameterControl.isInsertDB;
            DBAccess.EAI.ClsGlobal.ssFileSendDir = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File";
        }

        /// <summary>
        /// Loads the stored parameters into every settings control, which is the reverse of the two
        /// save handlers. Any exception is logged and shown, and the wait cursor is restored in the
        /// finally block.
        /// </summary>
        private void resetsetup()
        {
            try
            {
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                Control.DORREVIK.ClsParameterControl.Freshvalues();
                Control.DORREVIK.ClsParameterControl.FreshGlobalValues();

                // If the stored system number is missing from the value list, or lies past the end
                // of the visible list, the first device type is selected instead.
                if (cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo) < 0 || cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo) >= cmbPDType.Items.Count)
                    cmbPDType.SelectedIndex = 0;
                else
                    cmbPDType.SelectedIndex = cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo);


                cmbPDTypeValue.SelectedIndex = cmbPDTypeValue.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultSystemNo);


                // A saved port that is no longer present gives index -1, which leaves no port
                // selected.
                cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultComPort);

                cmbbranchno.Text = Control.DORREVIK.ClsParameterControl.defaultBrandno;

                rbnSQL.Checked = Control.DORREVIK.ClsParameterControl.isInsertDB;
                ckbisAutoRunOnStart.Checked = Control.DORREVIK.ClsParameterControl.isAutoRunOnStart;
                btnFileSetup.Visible = !Control.DORREVIK.ClsParameterControl.isInsertDB;
                btnSaveWrite.Visible = Control.DORREVIK.ClsParameterControl.isInsertDB;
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

                //port
                cmbIP.Text = Control.DORREVIK.ClsParameterControl.defaultSocketIP;
                txtbPort.Text = Control.DORREVIK.ClsParameterControl.defaultSocketPort.ToString();
                ckbShowInprice.Checked = Control.DORREVIK.ClsParameterControl.isShowInPrice;
                ckbisOutputCursorKey.Checked = Control.DORREVIK.ClsParameterControl.isOutputCursorKey;
                listBox1.Items.Clear();
                // The about text is split on ';', one list item per part; for example, "A;B;"
                // gives three items: "A", "B" and an empty one.
                string[] aboutlist = Control.DORREVIK.ClsParameterControl.defaultAboutUs.Split(';');
                for (int i = 0; i < aboutlist.Length; i++)
                    listBox1.Items.Add(aboutlist[i]);

                if (Control.DORREVIK.ClsParameterControl.defaultOutputCursorKeyType == 0)
                    rdnBarcodeNum.Checked = true;
                else
                    rdnBarcode.Checked = true;

                // The stored separator characters are looked up in cmbSeparateChar, and the index
                // found selects the matching entry in each visible separator box.
                cmbBarcodeSeparate.SelectedIndex = cmbSeparateChar.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparate);

                cmbBarcodeBetweenSeparate.SelectedIndex = cmbSeparateChar.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparate);

                cmbBarcodeSeparateNum.SelectedIndex = cmbBarcodeSeparateNum.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeSeparateNum.ToString());

                cmbBarcodeBetweenSeparateNum.SelectedIndex = cmbBarcodeBetweenSeparateNum.Items.IndexOf(Control.DORREVIK.ClsParameterControl.defaultBarcodeBetweenSeparateNum.ToString());

                // When a stored separator is not found, fixed defaults apply: index 0 with count
                // index 1 for the first separator, and index 1 with count index 1 for the between
                // separator.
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
            }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

        }


        /// <summary>
        /// The port list is rebuilt each time the mouse enters the box, so ports added after
        /// start-up appear without a restart.
        /// </summary>
        private void cmbdefaultComPort_MouseEnter(object sender, EventArgs e)
        {
            FillComPort();
        }

        private void gpbCom_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The SQL setup tab is added back only if it is not already in the tab control, then
        /// selected.
        /// </summary>
        private void btnSetDBString_Click(object sender, EventArgs e)
        {
            if (tabControl1.TabPages.IndexOf(tbpg5SQLSetup) < 0)
            {
                tabControl1.TabPages.Add(tbpg5SQLSetup);
            }
            tabControl1.SelectedTab = tbpg5SQLSetup;
        }

        #region Serial com port read
        /// <summary>
        /// 初始化串口
        /// </summary>
        private void InitializeSerialPort()
        {
            //设置serialPort
            serialPort1.DataBits = 8;
            try { serialPort1.DiscardNull = false; } catch (NotImplementedException) { } //False 不替换空值（Mono 未实现此设置，默认即 false）
            serialPort1.DtrEnable = false; //True 使能数据终端准备好信号
            serialPort1.Handshake = System.IO.Ports.Handshake.None; //握手模式
            serialPort1.Parity = System.IO.Ports.Parity.None; //奇偶校验
            try { serialPort1.ParityReplace = Convert.ToByte("63"); } catch (NotImplementedException) { } //奇偶校验错误时被替代的字节（Mono 未实现此设置，默认即 63）
            serialPort1.RtsEnable = false; //使能请求发送信号
            serialPort1.StopBits = System.IO.Ports.StopBits.One; //停止位
            // The port name is read from the combo box text when this method runs, so the port
            // must be selected before this is called.
            serialPort1.PortName = cmbdefaultComPort.Text; //端口号（串口号）
            serialPort1.BaudRate = DBAccess.EAI.ClsGlobal.defaultBaudRate; //波特率
        }

        /// <summary>
        /// serialPort串口通信接收处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                if (!serialPort1.IsOpen) return;
            }
            catch (Exception exe)
            {
                CloseonError(exe);
            }

            // Reads are limited to ReadLength bytes; a burst of that size or larger is drained and
            // discarded instead of processed.
            byte[] readBuffer = new byte[ReadLength];

            int icount = ReadLength;

            // Polls BytesToRead until it stays the same across a 10 ms sleep, so a frame arriving
            // in several pieces is read as one.
            while (true)
            {
                try
                {
                    icount = serialPort1.BytesToRead;
                    Thread.Sleep(10);
                    if (icount == serialPort1.BytesToRead)
                    {
                        break;
                    }
                    else
                        continue;
                }
                catch (Exception exe)
                {
                    CloseonError(exe);
                    return;
                }
            }
            try
            {
                // Oversize input is drained: the first read takes up to ReadLength bytes, and the
                // rest is read in chunks into a scratch buffer. With ReadLength 64 and 150 bytes
                // waiting, the reads are 64, 64 and then 22.
                if (icount >= ReadLength)
                {
                    int kLength = icount;
                    icount = serialPort1.Read(readBuffer, 0, ReadLength);

                    kLength = kLength - icount;

                    byte[] redates = new byte[ReadLength];
                    while (kLength > 0)
                    {
                        if (kLength > ReadLength)
                        {
                            serialPort1.Read(redates, 0, ReadLength);
                            kLength -= ReadLength;
                        }
                        else
                        {
                            serialPort1.Read(redates, 0, kLength);
                            kLength = 0;
                        }
                    }

                    if (DBAccess.EAI.ClsGlobal.isDevelop)
                    {
                        // In develop mode, the discarded bytes are shown as ASCII, limited to what
                        // the first read returned.
                        ShowTestInfo("丢弃:" + icount.ToString() + ";" + Control.DORREVIK.ClsBitDataControl.GetAsciiString(readBuffer, icount));
                    }
                    return;
                }
                // icount becomes the number of bytes actually read, and receivedata receives the
                // buffer together with that count.
                icount = serialPort1.Read(readBuffer, 0, icount);
            }
            catch (Exception exx)
            {
                CloseonError(exx);
                return;
            }

            receivedata(readBuffer, icount);
        }
        /// <summary>
        /// Shows a 16-bit value from bytes 3 and 4 of a received frame in txtbSystemNO. When called
        /// off the UI thread, it re-invokes itself through the form's Invoke.
        /// </summary>
        public void SetTextBox(byte[] data)
        {
            try
            {
                if (this.txtbSystemNO.InvokeRequired)//判断txkdata的访问是不是来自用户界面线程
                {
                    textBoxCallback tBoxCallback = new textBoxCallback(SetTextBox);
                    this.Invoke(tBoxCallback, new object[] { data });//必须显示调用窗体的Invoke方法，只有这样才是线程安全的。
                }
                else
                {
                    // Byte 3 is the high byte; for example, bytes 0x01 and 0x02 give 1*256+2 =
                    // 258.
                    this.txtbSystemNO.Text = Convert.ToString(data[3] * 256 + data[4]);
                }
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowError(this, ex.Message);
            }
            // m_nIdle is reset even when the update failed, and on both the calling thread and the
            // invoked UI-thread call.
            m_nIdle = 0;
        }
        /// <summary>
        /// Updates the channel list on the UI thread. Channel "0" rebuilds the list from the frame;
        /// any other channel is added or removed depending on the register option.
        /// </summary>
        public void AlterlistView(byte[] data)
        {
            try
            {
                if (this.listView1.InvokeRequired)
                {
                    listViewCallback lViewCallback = new listViewCallback(AlterlistView);
                    this.Invoke(lViewCallback, new object[] { data });
                }
                else
                {
                    if ("0" == txtbChannal.Text)
                    {
                        listView1.Items.Clear();
                        // Values start at byte 3 and stop at the first zero byte. For example,
                        // bytes 5, 9, 0 after the header give rows "1,5" and "2,9".
                        for (int i = 3; i < data.Length; i++)
                        {
                            if (data[i] == 0x00)
                            {
                                break;
                            }
                            else
                            {
                                ListViewItem lv = new ListViewItem();
                                lv.SubItems[0].Text = Convert.ToString(listView1.Items.Count + 1);
                                lv.SubItems.Add(Convert.ToString(data[i]));
                                listView1.Items.Add(lv);
                            }
                        }
                    }
                    else
                    {
                        if (rbnRegister.Checked == true)
                        {
                            // Register mode adds the channel only if no row already has it in
                            // column 1, so duplicates are ignored.
                            bool isAdd = true;
                            for (int i = 0; i < listView1.Items.Count; i++)
                            {
                                if (txtbChannal.Text == listView1.Items[i].SubItems[1].Text)
                                {
                                    isAdd = false;
                                    break;
                                }
                            }
                            if (isAdd == true)
                            {
                                ListViewItem lv = new ListViewItem();
                                lv.SubItems[0].Text = Convert.ToString(listView1.Items.Count + 1);
                                lv.SubItems.Add(txtbChannal.Text);
                                listView1.Items.Add(lv);
                            }
                        }
                        else
                        {
                            // In remove mode, the first matching row is removed and every later
                            // row is renumbered; removing row 2 of 4 makes the old rows 3 and 4
                            // become 2 and 3.
                            for (int i = 0; i < listView1.Items.Count; i++)
                            {
                                if (txtbChannal.Text == listView1.Items[i].SubItems[1].Text)
                                {
                                    ListViewItem lv = new ListViewItem();
                                    lv = listView1.Items[i];
                                    listView1.Items.Remove(lv);
                                    for (int j = i; j < listView1.Items.Count; j++)
                                    {
                                        listView1.Items[j].SubItems[0].Text = Convert.ToString(j + 1);
                                    }
                                    break;
                                }
                            }
                        }
                    }

                }
                // Unlike SetTextBox, m_nIdle is reset here only when no exception was thrown.
                m_nIdle = 0;
            }
            catch (Exception ex)
            {

                Boundary.EAI.ClsFormInfo.ShowError(this, ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Clears the grid, hides every column, then shows only the columns for the chosen type:
        /// goods, bills, or a code and name layout for the rest. The column names must exist in
        /// dgvData.
        /// </summary>
        private void cmbFormatType_SelectedIndexChanged(object sender, EventArgs e)
        {
            dgvData.DataSource = null;
            foreach (DataGridViewColumn dc in dgvData.Columns)
            {
                dc.Visible = false;
            }
            string fileType = cmbFileTypeParams.Items[cmbFormatType.SelectedIndex].ToString();
            if (fileType.Equals(Control.DORREVIK.ClsFileFormatControl.FILEGOODS))
            {
                lblCode.Text = "编码/条码";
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
            else if (fileType.Equals(Control.DORREVIK.ClsFileFormatControl.FILEBILLS))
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
                // The shared stock_qty column is relabelled as quantity for bills; the goods
                // branch sets the stock label back, so switching types keeps the header correct.
                dgvData.Columns["stock_qty"].HeaderText = "数量";
            }
            else
            {
                lblCode.Text = "编码";
                dgvData.Columns["code"].Visible = true;
                dgvData.Columns["CName"].Visible = true;
                dgvData.Columns["zjf"].Visible = true;
            }
        }


        /// <summary>
        /// Builds one filter set from the save-data controls. optype 0 loads the matching rows into
        /// dtSaveData, and optype 1 deletes them through DeleteDB; any other value only sets
        /// select_branch_no.
        /// </summary>
        private void ProcessData(int optype)
        {
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
            string dtffrom = "";
            string dtfto = "";

            // An unchecked date box leaves its bound as an empty string.
            if (ckbFrom.Checked)
            {
                dtffrom = dtpFrom.Value.ToString(DBAccess.EAI.ClsGlobal.dtShortFormat);
            }

            if (ckbTo.Checked)
            {
                dtfto = dtpTo.Value.ToString(DBAccess.EAI.ClsGlobal.dtShortFormat);
            }

            string flaguse = "";
            // Index 1 filters on "Y" and index 2 on "N"; index 0 leaves the flag empty.
            switch (cmbUseFlag.SelectedIndex)
            {
                case 1:
                    flaguse = "Y";
                    break;
                case 2:
                    flaguse = "N";
                    break;
            }

            // Bill type index 0 becomes -1, and index 3 becomes 2; the DataFlag lookup below adds
            // 1 back.
            int datatype = cmbBillType.SelectedIndex - 1;

            string billno = string.Empty;
            // Entry 0 of cmbBillNo gives an empty bill number; any later entry uses its text.
            if (cmbBillNo.SelectedIndex > 0)
                billno = cmbBillNo.Text;
            if (optype == 0)
            {
                if (DBAccess.EAI.ClsGlobal.isInsertDB)
                    dtSaveData = objOPJointControl.getSaveDatas(datatype, billno, txtbSaveCode.Text.Trim(), dtffrom, dtfto, flaguse, -1,
                    false);
                else
                    dtSaveData = objOPJointControl.getSaveDatas(datatype, billno, txtbSaveCode.Text.Trim(), dtffrom, dtfto, flaguse, -1,
                    true);
                if (dtSaveData != null)
                {
                    // The display columns are added to the table just fetched, so each query gets
                    // them exactly once.
                    DataColumn dataFlag = dtSaveData.Columns.Add("DataFlag");
                    DataColumn insertFlag = dtSaveData.Columns.Add("InsertFlagText");
                    int ndatatype = 0;
                    foreach (DataRow dtrow in dtSaveData.Rows)
                    {
                        ndatatype = int.Parse(dtrow["Datatype"].ToString());
                        // Inverse of the filter mapping: a Datatype of 2 shows cmbBillType item 3.
                        // An InsertFlag of "1" or "Y" shows the yes text, and anything else shows
                        // the no text.
                        dtrow["DataFlag"] = cmbBillType.Items[ndatatype + 1].ToString();
                        if (dtrow["InsertFlag"].ToString().Equals("1") || dtrow["InsertFlag"].ToString().Equals("Y"))
                            dtrow["InsertFlagText"] = "是";
                        else
                            dtrow["InsertFlagText"] = "否";
                    }

                }
            }
            else if (optype == 1)
            {
                // The delete uses the same filters as the query; its last argument is the inverse
                // of isInsertDB.
                objOPJointControl.DeleteDB(datatype, billno, txtbSaveCode.Text.Trim(), dtffrom, dtfto,
                    flaguse, -1, !DBAccess.EAI.ClsGlobal.isInsertDB);
            }


        }

        /// <summary>
        /// Runs the save-data query and binds dtSaveData to dgvSaveData, showing the row count. The
        /// grid is unbound first, so a null result leaves it empty rather than showing stale rows.
        /// </summary>
        private void btnSaveQuery_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            try
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                dgvSaveData.DataSource = null;

                ProcessData(0);
                if (dtSaveData != null)
                {
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    toolStripStatusLabel3.Text = dtSaveData.Rows.Count.ToString();
                }
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }

        }
     
        private void cmbBillNo_MouseEnter(object sender, EventArgs e)
        {

        }
    }

}
