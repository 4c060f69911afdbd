/*
 * Event handlers of the main receiving form: they move received records from the database into a
 * grid, into the database or into an export file, and they start and stop receiving over either a
 * WIFI listener or a serial port. Both serial handlers and the device setup routines send a short
 * command and then poll flags such as m_nStartFlag, m_nEndFlag and m_nIdle. Those flags are shared
 * with the rest of the form, and Application.DoEvents gives other handlers a chance to run before
 * each flag is read. Start and stop must be paired. In WIFI mode, start opens a transaction on
 * objTempDataConnect and stop commits it. In serial mode, start arms an hourly timer that runs
 * stop and then start again. Database setup, connection dialogs, branch selection and tab changes
 * mostly end by reloading the bill list through FillBill or FillSTOCK.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Media;
using System.IO.Ports;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using Boundary;
using Boundary.EAI;
using DBAccess;
using DBAccess.EAI;
using Control.DORREVIK;
using BRATENO.Properties;


namespace Boundary.DORREVIK
{
    /// <summary>
    /// 中草药接口系统
    /// </summary>
    public partial class frmMainSAAS : Form
    {
        void cmbBillType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The bill list is reloaded straight away unless ClsParameterControl.isInsertDB is
            // set. When it is set, the reload waits until objDataConnect exists, so choosing a
            // bill type before any connection is opened does nothing. This flag is a different one
            // from ClsGlobal.isInsertDB, which the export handler checks.
            if (!ClsParameterControl.isInsertDB)
                FillBill();
            else
                if (DBAccess.EAI.ClsGlobal.objDataConnect != null)   FillBill();
        }

        void ckbFrom_CheckedChanged(object sender, EventArgs e)
        {
            // Each date picker is usable only while its matching check box is ticked, so an
            // unticked bound is left out of the selection.
            this.dtpFrom.Enabled = ckbFrom.Checked;
        }

        void ckbTo_CheckedChanged(object sender, EventArgs e)
        {
            this.dtpTo.Enabled = ckbTo.Checked;
        }

        /// <summary>
        /// 保存到文件并删除
        /// </summary>
        void btnSaveDelete_Click(object sender, EventArgs e)
        {
            // Nothing happens unless the user confirms, and nothing happens if the database
            // connection cannot be opened. Both checks come before the wait cursor is shown and
            // before the grid is cleared.
            DialogResult result = ClsFormInfo.ShowConfirm(this, BRATENO.Properties.CommResource.rsConfirmDeleteAll);
            if (result != DialogResult.OK)
                return;
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // The main grid is detached before processing. ProcessData(1) runs first and
                // ProcessData(0) second. The result grid is shown only when dtSaveData exists
                // afterwards.
                dgvData.DataSource = null;
                ProcessData(1);
                ProcessData(0);

                if (dtSaveData != null)
                {
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    ShowInfo(BRATENO.Properties.CommResource.rsDeleteSuccess);
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsDeleteFailLog, exp);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            // The bill list is reloaded only on success, because the catch block returns before
            // reaching this line.
            FillBill();
        }

        /// <summary>
        /// 只在保存到数据库
        /// </summary>
        void btnSaveWrite_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                dgvData.DataSource = null;
                // ProcessData(0) fills dtSaveData before the loop. Each row is then inserted one
                // at a time under the selected branch number. If an insert throws, the loop stops
                // at that row and the error is reported. Rows handled earlier in the loop have
                // already gone to insertDB by then.
                ProcessData(0);
                ShowInfo("存储到数据库...");
                if (dtSaveData != null)
                {
                    foreach (DataRow row in dtSaveData.Rows)
                    {
                        objOPJointControl.insertDB(row,select_branch_no);
                    }
                }
                ShowInfo("存储到数据库完成");
                // ProcessData(0) runs a second time so that the grid and the count in the message
                // reflect the data after the inserts rather than before them.
                ProcessData(0);
                if (dtSaveData != null)
                {
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    ShowInfo("存储到数据库完成:"+dtSaveData.Rows.Count.ToString());
                }
            }
            catch (Exception exp)
            {
                ClsFormInfo.LogError(exp);
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsSaveDBFail, exp);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// 导出险文本
        /// </summary>
        void btnSaveExport_Click(object sender, EventArgs e)
        {
            // Export needs a prior query, because every path below reads dtSaveData.
            if (dtSaveData == null)
            {
                ShowInfo("请先查询!");
                return;
            }

            // When ClsGlobal.isInsertDB is false, the export is driven by the FILEEXPORT+"OUT"
            // section of the file-format settings, which supplies the file type, separator, title
            // flag and empty-data rule. When it is true, the whole table goes to
            // objJointFileOPControl.ExportText through saveFileDialog1 instead.
            if (!DBAccess.EAI.ClsGlobal.isInsertDB)
            {
                ClsFileFormatControl f = new ClsFileFormatControl();
                ClsFileOPControl fop = new ClsFileOPControl();
                string strrule = ClsFileFormatControl.FILEEXPORT;
                string strpart = strrule + "OUT";
                string filetype = f.getFileFormatValue(strpart, ClsFileFormatControl.FILETYPE);
                string strValue = f.getFileFormatValue(strpart, ClsFileFormatControl.ALLOWNULL);
                // An empty table is refused only when ALLOWNULL is not "Y". With ALLOWNULL set to
                // "Y", zero rows still go on to export and may produce an empty file.
                if (!strValue.Equals("Y") && dtSaveData.Rows.Count == 0)
                {
                    ClsFormInfo.ShowWarning(this, BRATENO.Properties.CommResource.rsNoData);
                }
                else
                {
                    strValue = f.getFileFormatValue(strpart, ClsFileFormatControl.SEPARATER);
                    char sep = f.getSeparator(strValue);
                    bool title = f.getFileFormatValue(strpart, ClsFileFormatControl.HASTITLE).Equals("Y");
                    bool bAllowNull = f.getFileFormatValue(strpart, ClsFileFormatControl.ALLOWNULL).Equals("Y");
                    string fileName = string.Empty;
                    sfdExport.FileName = "";
                    // The file type selects which filter the save dialog opens with: TXT gives 1,
                    // CSV gives 2, Excel gives 3, the XML variants give 4, WPSET gives 5 and DBF
                    // gives 6. Clipboard and cursor exports never show this dialog, so the index
                    // matters only for file targets.
                    if (filetype.Equals(ClsFileFormatControl.FILETYPEEXCEL))
                    {
                        sfdExport.FilterIndex = 3;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPECSV))
                    {
                        sfdExport.FilterIndex = 2;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                    {
                        sfdExport.FilterIndex = 1;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPEXML)
                        || filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML)
                        || filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML3)
                        || filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML3E)
                        )
                    {
                        sfdExport.FilterIndex = 4;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPEWPSET))
                    {
                        sfdExport.FilterIndex = 5;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPEDBF))
                    {
                        sfdExport.FilterIndex = 6;
                    }
                    if (filetype.Equals(ClsFileFormatControl.FILETYPECLIPBOARD))
                    {
                        // Clipboard and cursor exports write dtSaveData without asking for a file
                        // name. A failure is reported, but the export success message is not shown
                        // on either path.
                        if (!fop.ExportClipBoard(sep, dtSaveData, strrule) )
                        {
                            ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        }
                    }
                    else
                        if (filetype.Equals(ClsFileFormatControl.FILETYPECURSOR))
                        {
                            Thread.Sleep(10000);
                            if (!fop.ExportCursor(sep, dtSaveData, strrule))
                            {
                                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                            }
                        }
                        else
                        {
                            //GB2312_036A,加入读写文件编码
                            EncodingType encodingType = EncodingType.GB2312;
                            if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                            {
                                sfdExport.FilterIndex = 1;
                                // TXT export first tries the dialog that also lets the user choose
                                // an encoding. If that dialog throws, the catch falls back to the
                                // plain sfdExport dialog and keeps GB2312. Cancelling either
                                // dialog leaves the handler without exporting anything.
                                SaveFileDialogWithEncoding saveFileDialogWithEncoding = new SaveFileDialogWithEncoding();
                                saveFileDialogWithEncoding.EncodingType = EncodingType.GB2312;//设置编码类型
                                saveFileDialogWithEncoding.Filter = " (*.txt)|*.txt|(*.csv)|*.csv|(*.*)|*.*";
                                try
                                {
                                    if (saveFileDialogWithEncoding.ShowDialog() != DialogResult.OK)
                                    {
                                        return;
                                    }
                                    fileName = saveFileDialogWithEncoding.FileName;
                                    encodingType = saveFileDialogWithEncoding.EncodingType;
                                }
                                catch
                                {
                                    if (DialogResult.OK != this.sfdExport.ShowDialog())
                                    {
                                        return;
                                    }
                                    fileName = sfdExport.FileName;
                                }
                            }
                            else
                            {
                                if (DialogResult.OK != this.sfdExport.ShowDialog())
                                {
                                    return;
                                }
                                fileName = sfdExport.FileName;
                            }
                            // After a file name is chosen, only the block whose file type matches
                            // runs. The XML types set a filter index above but have no block here,
                            // so for them no export call is made before the success message.
                            if (filetype.Equals(ClsFileFormatControl.FILETYPEEXCEL))
                            {
                                sfdExport.FilterIndex = 3;
                                if (!fop.ExportExcel(fileName, title, sep, dtSaveData, strrule))
                                {
                                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                                    return;
                                }
                            }
                            if (filetype.Equals(ClsFileFormatControl.FILETYPEWPSET))
                            {
                                sfdExport.FilterIndex = 3;
                                if (!fop.ExportWPSET(fileName, title, dtSaveData, strrule))
                                {
                                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                                    return;
                                }
                            }
                            if (filetype.Equals(ClsFileFormatControl.FILETYPECSV))
                            {
                                sfdExport.FilterIndex = 2;
                                // CSV and TXT both go through ExportText with the configured
                                // separator and the encoding chosen above. They differ only in the
                                // filter index set.
                                if (!fop.ExportText(fileName, title, sep, dtSaveData, strrule, encodingType))
                                {
                                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                                    return;
                                }
                            }
                            if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                            {
                                sfdExport.FilterIndex = 1;
                                if (!fop.ExportText(fileName, title, sep, dtSaveData, strrule, encodingType))
                                {
                                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                                    return;
                                }
                            }
                            if (filetype.Equals(ClsFileFormatControl.FILETYPEDBF))
                            {
                                sfdExport.FilterIndex = 6;
                                if (!fop.ExportDBF(fileName, dtSaveData, strrule))
                                {
                                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                                    return;
                                }
                            }
                            // This line is reached only when no export call returned false,
                            // because every failure path returns early.
                            ShowInfo(BRATENO.Properties.CommResource.rsExportSuccess);
                        }
                }
            }
            else
            {
                // In this mode the file-format settings are not used at all. The user picks a file
                // in saveFileDialog1 and the table is written with the joint file control.
                if (DialogResult.OK != this.saveFileDialog1.ShowDialog())
                {
                    return;
                }
                string fileName = saveFileDialog1.FileName;

                bool blnResult = objJointFileOPControl.ExportText(fileName,dtSaveData);
                if (!blnResult)
                {
                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                    return;
                }
                ShowInfo("产生文件完成!");
            }
        }

        /// <summary>
        /// Runs a polling receive loop on objWCEFileWIFIControl's UDP listener. It keeps going
        /// until ClsWIFIParent.threadrunflag is cleared or an exception other than a
        /// SocketException occurs, and the listener is closed whenever the loop ends.
        /// </summary>
        private void DoWorkP()
        {
            // The branch number and the message list are passed to the control before the listener
            // opens, so any packets handled later are tagged and logged with them.
            objWCEFileWIFIControl.setData(select_branch_no);
            objWCEFileWIFIControl.setMessagebox(listView2);

            if (!objWCEFileWIFIControl.openListener())
            {
                return;
            }

            // ipend is reused for every Receive. Its address is reset to Any before each call, and
            // Receive then overwrites it with the sender's address and port, which are passed on
            // to WIFIMonitor.
            IPEndPoint ipend = new IPEndPoint(IPAddress.Any, DBAccess.EAI.ClsGlobal.defaultSocketPort);
            string senderip = string.Empty;
            string clientID = string.Empty;
            string clientIP = string.Empty;
            Encoding ed = Encoding.UTF8;
            byte[] ret;
            int packageCount = 0;
            int packageModel = 0;
            int remotePort = 0;
            Thread.Sleep(100);
            // The loop sleeps 10 ms on each pass and reads only when Available is above zero, so
            // it never blocks inside Receive. This lets a cleared threadrunflag stop it within
            // about one pass.
            while (true)
            {
                Thread.Sleep(10);
                if (!ClsWIFIParent.threadrunflag)
                {
                    break;
                }
                try
                {
                    if (objWCEFileWIFIControl.uselistener.Available > 0)
                    {
                        ipend.Address = IPAddress.Any;
                        ret = objWCEFileWIFIControl.uselistener.Receive(ref ipend);

                        if (DBAccess.EAI.ClsGlobal.isDevelop)
                        {
                            ShowInfo("接收:" + ret.Length.ToString() + " 内容:" + ClsBitDataControl.GetAsciiString(ret, ret.Length));
                        }
                        int checkresult = 0;
                        // The check routine depends on the configured system number. For "9800",
                        // ClsWIFIRealTimeControl.CheckWIFIData also fills packageCount,
                        // packageModel and remotePort through its ref parameters. For any other
                        // number, Cls787RealTimeControl.CheckData returns only a code and those
                        // three values keep whatever they last held.
                        if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800"))
                        {
                            checkresult = ClsWIFIRealTimeControl.CheckWIFIData(ret, ret.Length, ref packageCount, ref packageModel,
                ref remotePort);
                        }
                        else
                        {
                            checkresult = Cls787RealTimeControl.CheckData(ret, ret.Length);
                        }

                        // Check codes 254 and 245 cause the packet to be dropped without reaching
                        // WIFIMonitor. Every other code is passed on as a byte.
                        if (checkresult == 254 || checkresult == 245)
                        {
                            if (DBAccess.EAI.ClsGlobal.isDevelop) ShowTestInfo("验证失败");
                            continue;
                        }
                        objWCEFileWIFIControl.WIFIMonitor(DBAccess.EAI.ClsGlobal.defaultSocketPort, ret, (byte)checkresult, ipend.Address.ToString(),
                            ipend.Port, packageCount, packageModel, remotePort);
                    }
                }
                catch (System.Net.Sockets.SocketException exp)
                {
                    //对方关闭异常
                    ShowInfo(exp.Message);
                    ClsFormInfo.LogError(exp);
                    ClsFormInfo.LogInfo(exp.StackTrace);
                    // A connection reset closes and reopens the listener, and the loop then
                    // continues. If the reopen fails, the handler returns straight away and skips
                    // the closeListener call at the end. Other socket errors are only logged, and
                    // the loop keeps going.
                    if (exp.ErrorCode == (int)SocketError.ConnectionReset)
                    {
                        ClsFormInfo.LogInfo("重新打开连接");
                        objWCEFileWIFIControl.closeListener();
                        if (!objWCEFileWIFIControl.openListener())
                        {
                            ShowInfo("restart error");
                            return;
                        }
                    }
                }
                catch (Exception exp)
                {
                    ShowInfo(exp.Message);
                    ClsFormInfo.LogError(exp);
                    ClsFormInfo.LogInfo(exp.StackTrace);
                    break;
                }
            }
            objWCEFileWIFIControl.closeListener();
        }

        /// <summary>
        /// 开始接收数据
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // The result of openconnect is ignored here. The branch number and counters are set
            // before the mode check, so they are reset in WIFI mode, in serial mode and even when
            // an unregistered copy is refused.
            openconnect();
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);

            receivetype = 1;
            savecount = 0;
            if (DBAccess.EAI.ClsGlobal.COMMUType.Equals("WIFI"))
            {
                IPAddress ip;
                // An unparsable IP address stops the start before any transaction is opened or the
                // listener object is created.
                if (IPAddress.TryParse(DBAccess.EAI.ClsGlobal.defaultSocketIP, out ip))
                {
                }
                else {
                    ShowInfo("设置的IP:"+ DBAccess.EAI.ClsGlobal.defaultSocketIP+"不对,请检查设置.");
                    return;
                }
                iocp = new ClsWIFITCPControl(20, 4096);
                ShowInfo("WIFI打开:" + DBAccess.EAI.ClsGlobal.defaultSocketIP);
                ShowInfo("监听Port:" + DBAccess.EAI.ClsGlobal.defaultSocketPort.ToString());
                // The transaction is begun before the listener starts. It is rolled back if Start
                // throws and committed by btnStop_Click, so a WIFI start that succeeds must always
                // be matched by a stop.
                DBAccess.EAI.ClsGlobal.objTempDataConnect.BeginTrans();
                // The shared run flag is set before Start, so receive threads that check
                // ClsWIFIParent.threadrunflag do not exit as soon as they begin.
                ClsWIFIParent.threadrunflag = true;
                
                iocp.setData(select_branch_no);
                iocp.setBillStrings(cmbBillType);
                iocp.setMessagebox(listView2);

                try
                {
                    iocp.Start(ip, DBAccess.EAI.ClsGlobal.defaultSocketPort);
                }
                catch (Exception er)
                {
                    DBAccess.EAI.ClsGlobal.objTempDataConnect.RollBackTrans();
                    ShowInfo("WIFI 监听打开出错:" + er.Message + ".请检查设置.");
                    return;
                }

                this.setStateMode(true);
                toolStripStatusLabel5.Text = DBAccess.EAI.ClsGlobal.defaultSocketIP + ":" + DBAccess.EAI.ClsGlobal.defaultSocketPort.ToString();
            }
            else if (isTest)
            {
                ShowInfo("软件未注册，不能使用无线传输。请联系服务商购买版权并注册。");
                ClsFormInfo.ShowWarning(this, "软件未注册，不能使用无线传输。请联系服务商购买版权并注册。");
                return;
            }
            else
            {
                try
                {
                    // The port is closed before InitializeSerialPort so that settings are applied
                    // to a closed port, and then reopened. m_nStartFlag is cleared before the open
                    // command is sent, so only a reply that arrives after this point counts.
                    if (serialPort1.IsOpen)
                        serialPort1.Close();
                    InitializeSerialPort();
                    serialPort1.RtsEnable = false;
                    if (!serialPort1.IsOpen)
                        serialPort1.Open();
                    m_nStartFlag = 0;
                    serialPort1.RtsEnable = false;
                    byte[] cmd = new byte[5];
                    Cls787RealTimeControl.GetOpenCode(cmd);
                    //给设备发命令指令信号
                    for (int i = 0; i < 3; i++)
                    {
                        // Only the first 3 bytes of the 5-byte open code are written. They are
                        // sent three times, 300 ms apart, with no early exit. Start therefore
                        // always takes about 0.9 s, and a reply during any of the waits leaves
                        // m_nStartFlag nonzero.
                        serialPort1.Write(cmd, 0, 3);
                        if (DBAccess.EAI.ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("发送数据:" + ClsBitDataControl.GetAsciiString(cmd, 3));
                        }
                        System.Threading.Thread.Sleep(300);
                        //此处让线程自身休眠300毫秒，让监控函数继续检查，只有当别的线程正在运行时才有用
                        Application.DoEvents();
                    }
                    if (m_nStartFlag == 0)
                    {
                        ShowInfo(BRATENO.Properties.Resources.rsOpenPortNoRespond);
                        ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsRespond);
                        // With no reply, btnStop_Click is called with a null sender. That sends
                        // the close command and releases the port without changing the button
                        // state.
                        btnStop_Click(null, null);
                        return;
                    }

                    ShowInfo(BRATENO.Properties.Resources.rsOpenPortSuccess);
                    // setStateMode runs only for a real click. Hourly restarts from timerReset
                    // pass a null sender and leave the buttons as they are.
                    if (sender != null)
                    {
                        this.setStateMode(true);
                    }
                    // 60 * 60 * 1000 is 3,600,000 ms, which is one hour between timerReset ticks.
                    timerReset.Interval = 60 * 60 * 1000;
                    timerReset.Enabled = true;
                }
                catch (Exception ex)
                {
                    this.setStateMode(false);
                    ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError, ex);
                }
                // The error counter and its status label are reset after the try block, so they
                // are cleared even when opening the port failed.
                errorinsertcount = 0;
                toolStripStatusLabel1.Text = errorinsertcount.ToString();
            }
        }

        /// <summary>
        /// 停止接收
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (DBAccess.EAI.ClsGlobal.COMMUType.Equals("WIFI"))
            {
                // The commit closes the transaction begun in btnStart_Click. The run flag is
                // cleared before iocp.Stop, so receive loops can see the flag and leave as the
                // listener shuts down.
                DBAccess.EAI.ClsGlobal.objTempDataConnect.CommitTrans();
                ShowInfo("正在关闭WIIF");
                ClsWIFIParent.threadrunflag = false;//停止接收数据线程
                if(iocp!=null)iocp.Stop();
                FillBill();
                this.setStateMode(false);
                Thread.Sleep(300);
                ShowInfo("WIIF已关闭");
                toolStripStatusLabel5.Text = "";

            }
            else
            {
                try
                {
                    if (serialPort1 != null && serialPort1.IsOpen)
                    {
                        // The close code buffer has 7 bytes, but only the first 3 are written.
                        // Unlike start, the loop breaks as soon as m_nEndFlag becomes nonzero
                        // after a DoEvents, so stopping takes between about 0.1 s and 0.3 s.
                        byte[] cmd = new byte[7];
                        Cls787RealTimeControl.GetCloseCode(cmd);
                        m_nEndFlag = 0;
                        //给设备发命令指令信号
                        for (int i = 0; i < 3; i++)
                        {
                            serialPort1.Write(cmd, 0, 3);
                            if (DBAccess.EAI.ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("发送数据:" + ClsBitDataControl.GetAsciiString(cmd, 3));
                            }
                            System.Threading.Thread.Sleep(100);
                            //此处让线程自身休眠100毫秒，让监控函数继续检查，只有当别的线程正在运行时才有用
                            Application.DoEvents();
                            if (m_nEndFlag > 0)
                            {
                                break;
                            }
                        }
                        if (m_nEndFlag == 0)
                        {
                            ShowInfo(BRATENO.Properties.Resources.rsOpenPortNoRespond);
                        }

                        // The hourly reset timer is disabled before the port closes, so no restart
                        // is queued after a stop. A failure while closing the port is only shown
                        // as test information.
                        this.timerReset.Enabled = false;
                        try
                        {
                            if (serialPort1.IsOpen)
                            {
                                serialPort1.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            ShowTestInfo(ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ClsFormInfo.LogError(ex);
                }
                // This is the form's own threadrunflag, not ClsWIFIParent.threadrunflag. After
                // clearing it, the handler waits 300 ms before summarising the counts.
                if (threadrunflag)
                {
                    threadrunflag = false;//停止接收数据线程
                    System.Threading.Thread.Sleep(300);
                }
                receivetype = 0;
                // savecount is zeroed in btnStart_Click, so the summary covers only records
                // received since the last start. The bill list is reloaded only when something
                // arrived.
                if (savecount > 0)
                {
                    ShowInfo("接收完成，共接收数据" + savecount.ToString() + "条;上传出错" + errorinsertcount.ToString() + "条");
                    FillBill();
                }
                else
                {
                    ShowInfo("未接收到任何数据。");
                }
                if (sender != null)
                {
                    this.setStateMode(false);
                    toolStripStatusLabel1.Text = errorinsertcount.ToString();
                }
            }
        }

        /// <summary>
        /// 注册机器
        /// </summary>
        private bool Register(object sender)
        {
            // The channel must be a non-empty integer. Because it is validated here, the
            // Convert.ToInt32 call further down cannot fail on format.
            if (txtbChannal.Text.Length == 0 || !int.TryParse(txtbChannal.Text, out _))
            {
                ClsFormInfo.ShowWarning(this, "请先输入机器号！");
                return false;
            }
            // Register reopens the port with fresh settings and clears m_nIdle before sending
            // anything. A port that cannot be opened ends the call with false.
            if (serialPort1 != null && serialPort1.IsOpen)
                serialPort1.Close(); 

            serialPort1.RtsEnable = false;
            try
            {
                InitializeSerialPort();
                serialPort1.Open();
            }
            catch
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError2);
                ShowInfo("无法打开通讯端口！");
                return false;
            }
            m_nIdle = 0;
            byte[] buff = new byte[5] { 253, 252, 0, 0, 1 };
            // The third byte selects the operation: 3 for register, which includes every call with
            // a null sender, and 4 for cancel. m_nFlag is set to 1 or 2 in the same way.
            if (rbnRegister.Checked || sender == null)
            {
                buff[2] = 3;
            }
            else
            {
                buff[2] = 4;
            }

            int llChannel = System.Convert.ToInt32(txtbChannal.Text);
            // The channel is split into a high byte and a low byte. For example, 300 gives 300/256
            // = 1 and 300%256 = 44. Values above 65535 lose their upper bits in the byte cast:
            // 70000/256 is 273, which becomes 17.
            buff[3] = (byte)((llChannel) / 0x100);
            buff[4] = (byte)((llChannel) % 0x100);
            if (rbnRegister.Checked || sender == null)
            {
                ShowInfo(BRATENO.Properties.Resources.rsRegistering);
                m_nFlag = 1;
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsCanceling);
                m_nFlag = 2;
            }
            m_nStartFlag = 0;
            // Up to three writes of all 5 bytes are sent, 300 ms apart. The loop stops before the
            // next write once m_nStartFlag is nonzero after DoEvents has run.
            for (int i = 0; i < 3; i++)
            {
                if (m_nStartFlag > 0)
                {
                    break;
                }
                serialPort1.Write(buff, 0, 5);
                System.Threading.Thread.Sleep(300);
                Application.DoEvents();
            }
            if (m_nStartFlag == 0)
            {
                // If cancelling channel 0 gets no reply, the handler switches to register mode and
                // registers through btnRegister_Click with a null sender. The outer call still
                // returns false.
                if (rbnUnReg.Checked && llChannel == 0)
                {
                    System.Threading.Thread.Sleep(200);
                    rbnRegister.Checked = true;
                    btnRegister_Click(null,null);
                }

                // With a null sender, used by the port-change handler and the fallback above,
                // failure and success messages are suppressed and only the return value reports
                // the outcome.
                if (sender != null)
                {
                    ClsFormInfo.ShowInformation(this, BRATENO.Properties.Resources.rsSetupFail);
                    ShowInfo("操作失败!");
                }
                return false;
            }
            else
            {
                if (sender != null)  ShowInfo("操作成功!");
                return true;
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            Register(sender);
        }


        /// <summary>
        /// 设置系统编号
        /// </summary>
        private bool RegSystem(object sender)
        {
            // The receiver number must be a non-empty integer before the port is touched.
            if (txtbSystemNO.Text.Length == 0 || !int.TryParse(txtbSystemNO.Text, out _))
            {
                ClsFormInfo.ShowWarning(this, "请先输入接收器号！");
                return false;
            }
            if (serialPort1 != null && serialPort1.IsOpen)
                serialPort1.Close(); 

            serialPort1.RtsEnable = false;
            try
            {
                InitializeSerialPort();
                serialPort1.Open();
            }
            catch
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError2);
                ShowInfo("无法打开通讯端口！");
                return false;
            }
            m_nIdle = 0;
            // Unlike Register, this routine also enables timer1, which on Mono is what passes
            // incoming port bytes to the data handler.
            timer1.Enabled = true;

            // The last two bytes are overwritten below with the high and low bytes of the receiver
            // number. For example, 513 gives 2 and 1. m_nFlag is set to 3 for this operation.
            byte[] buff = new byte[5] { 253, 252, 1, 0, 2 };

            int llSystemNO = System.Convert.ToInt32(txtbSystemNO.Text);
            buff[3] = (byte)((llSystemNO) / 0x100);
            buff[4] = (byte)((llSystemNO) % 0x100);
            ShowInfo(BRATENO.Properties.Resources.rsChangeSystemNo);
            m_nFlag = 3;
            m_nStartFlag = 0;
            for (int i = 0; i < 3; i++)
            {
                if (m_nStartFlag > 0)
                {
                    break;
                }
                serialPort1.Write(buff, 0, 5);
                System.Threading.Thread.Sleep(300);
                Application.DoEvents();
            }
            if (m_nStartFlag == 0)
            {
                if (sender != null)
                {
                    ClsFormInfo.ShowInformation(this, BRATENO.Properties.Resources.rsSetupFail);
                    ShowInfo("操作失败!");
                }
                return false;
            }
            else
            {
                if(sender!=null)ShowInfo("操作成功!");
                return true;
            }
        }

        private void btnRegSystem_Click(object sender, EventArgs e)
        {
            RegSystem(sender);
        }

        /// <summary>
        /// 配置MSSQL
        /// </summary>
        private bool setupSQL()
        {
            // openconnect(true) is expected to leave objDataConnect set. A null value ends setup
            // before any script runs.
            openconnect(true);
            if (DBAccess.EAI.ClsGlobal.objDataConnect == null)
            {
                ShowInfo("连接数据库失败,请检查");
                return false;
            }
            DBAccess.EAI.ClsGlobal.objDataConnect.OpenConnection();
            ShowInfo("连接数据库成功");
            ShowInfo("正在设置数据库接口...");
            string dbfname = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File\\db.DLF";
            //替换数据脚本文件
            ClsRunScript.RunDiffCommSQL(DBAccess.EAI.ClsGlobal.objDataConnect);
            if (ClsRunScript.RunEncryptSqlFile(dbfname, DBAccess.EAI.ClsGlobal.objDataConnect))
            {
                ClsRunScript.RunDiffCommSQL(DBAccess.EAI.ClsGlobal.objDataConnect);
                ShowInfo("设置数据库接口成功");
                return true;
            }
            else
            {
                ShowInfo("设置数据库接口失败");
                return false;
            }
        }

        /// <summary>
        /// 自动配置数据库接口
        /// </summary>
        private void btnSetupDBInterface_Click(object sender, EventArgs e)
        {

            // Once setup succeeds, the stock and bill lists are filled and the setup tab is
            // removed, so it cannot be used again until the form is recreated.
            if (setupSQL())
            {
                if (DBAccess.EAI.ClsGlobal.objDataConnect != null)
                {
                    FillSTOCK();
                    FillBill();
                }
                tabControl1.TabPages.Remove(tbpg5SQLSetup);
            }
        }

        private void cmbDBname_MouseEnter(object sender, System.EventArgs e)
        {
        }

        private void frmMain_Shown(object sender, EventArgs e)
        {
            // With auto-run on start, the form minimises as soon as it is first shown.
            if (DBAccess.EAI.ClsGlobal.isAutoRunOnStart)
            {
                this.MinimizeForm();
            }
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking the tray icon makes the form visible and normal-sized again, and
            // hides the tray icon.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            this.notifyIcon1.Visible = false;
        }

        private void ifrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // If receiving is active, it is stopped with a null sender before closing, which in
            // WIFI mode commits the open transaction. When closesystemnoquestion is set, the form
            // closes without asking for confirmation.
            if (btnStop.Enabled) btnStop_Click(null, null);
            if (closesystemnoquestion) return;
            e.Cancel = ClsFormInfo.ShowConfirm(this, CommResource.rsCloseSystem) != DialogResult.OK;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = DateTime.Now.ToLocalTime().ToString();
            // Mono 的 SerialPort 从不发 DataReceived 事件：端口开着且有数据时由这里交给它的处理方法
            try
            {
                if (serialPort1.IsOpen && serialPort1.BytesToRead > 0 && Type.GetType("Mono.Runtime") != null) serialPort1_DataReceived(serialPort1, null);
            }
            catch (Exception exe)
            {
                // Any exception from the port check or from the data handler goes to CloseonError
                // instead of escaping the timer.
                CloseonError(exe);
            }
        }

        private void timerReset_Tick(object sender, EventArgs e)
        {
            // 每小时内部重开一次接收器：停止再开始（sender 为 null，界面状态不变）
            btnStop_Click(null, null);
            btnStart_Click(null, null);
        }

        /// <summary>
        /// USB 接收盘点机数据
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            // USB upload uses receivetype 2 and resets the error count. The counters and run flag
            // are passed by reference, so ClsMainTransfer.UploadData updates the form's own fields
            // directly. The bill list is reloaded only when UploadData returns true.
            openconnect();
            errorinsertcount = 0;
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
            receivetype = 2;
            if (ClsMainTransfer.UploadData(hasConnected, ref threadrunflag, ref savecount, ref oldsavecount, ref errorinsertcount, receivedata, ShowInfo, ShowTestInfo))
                FillBill();
        }

        /// <summary>
        /// 检查并下载新版电脑端程序
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // checkProgram is given the status label, software type and current assembly version.
            // The new-program label is then hidden regardless of the result.
            ClsWEIXINRunURL.checkProgram(toolStripStatusLabel3, DBAccess.EAI.ClsGlobal.defaultSofttype, AssemblyVersion);
            lblShowNewProgram.Visible = false;
        }

        void cmbdefaultComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Changing the port resets both numbers to "0" and clears listView1 first. When the
            // COM group is visible, it registers channel 0 silently and sets the system number
            // only if that registration succeeded.
            txtbChannal.Text = "0";
            txtbSystemNO.Text = "0";
            listView1.Items.Clear();
            if (cmbdefaultComPort.SelectedIndex < 0) return;
            if (gpbCom.Visible)
            {
                if(!Register(null))return;
                RegSystem(null);
                return;
            }
        }

        private void cmbDBname_DropDown(object sender, EventArgs e)
        {
            string oldvalue = cmbDBname.Text;
            cmbDBname.Items.Clear();
            // A connection string built with getDBcon(false) is used to list database names from
            // sysdatabases with dbid above 6, in name order. The text typed before the drop-down
            // opened is put back after the reload.
            string constr = getDBcon(false);
            OleDbConnection conn = null;
            try
            {
                conn = new OleDbConnection();
                conn.ConnectionString = constr;
                conn.Open();
                DataTable dt = new DataTable();
                OleDbDataAdapter da = new OleDbDataAdapter("select name from sysdatabases where dbid>6 order by name", conn);
                lock (da)
                {
                    da.Fill(dt);
                }
                foreach (DataRow row in dt.Rows)
                {
                    cmbDBname.Items.Add(row["name"].ToString());
                }
                cmbDBname.Text = oldvalue;
                conn.Close();
            }
            catch (System.Exception ex)
            {
                ClsFormInfo.ShowWarning(this, ex.Message);
            }
            finally
            {
                // The connection is also closed here, so it is released even when Open or Fill
                // throws. Errors are shown as a warning and leave the list empty.
                if (conn != null) conn.Close();
            }

        }

        private void label20_Click(object sender, EventArgs e)
        {

        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            listView2.Items.Clear();
        }

        private void rbnSQL_Click(object sender, EventArgs e)
        {
            FrmDBConnect2 f = new FrmDBConnect2();
            f.setSofttye(DBAccess.EAI.ClsGlobal.defaultSofttype);
            DialogResult d = f.ShowDialog();
            // The settings are applied only when the dialog returns OK. The branch text is reset
            // and a connection attempt is made either way, and FillSTOCK runs only when a
            // connection object exists.
            if (d == DialogResult.OK) ClsMainTransfer.setDBConnect(f, rdnWindows, cmbDBname, txtbServer, txtbPass, txtbUser, rdnMySQL, rdnMSSQL, rdnOracle);
            cmbbranchno.Text = DBAccess.EAI.ClsGlobal.defaultBrandno;
            bool r = openconnect();
            if (!r)
            {
                ClsFormInfo.ShowError(this, "打开数据库连接失败，请检查数据库连接设置！");
            }
            else
            {
                if (DBAccess.EAI.ClsGlobal.objDataConnect != null)
                {
                    FillSTOCK();
                }
            }
        }

        private void rbnFile_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void tsmiSave_Click(object sender, EventArgs e)
        {
            string foldername = DBAccess.EAI.ClsGlobal.ssFileSaveDir;
            if (foldername.Trim().Length == 0) foldername = DBAccess.EAI.ClsGlobal.xmlConfigPath;
            // The file goes into ssFileSaveDir, or into xmlConfigPath when that setting is blank.
            // It is named with a yyyyMMddHHmmss timestamp followed by listview.txt, so each save
            // creates a new file.
            string filename = foldername + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + "listview.txt";
            StreamWriter file = new StreamWriter(filename, false);
            try
            {
                string tmpstr = string.Empty;
                string allstr = string.Empty;
                // The column headers and then each row's sub-items are joined with ";" into one
                // line each. A cell that contains ";" will therefore shift the columns when the
                // file is read back.
                for (int i = 0; i < listView2.Columns.Count;i++ )
                {
                    tmpstr = listView2.Columns[i].Text;
                    if (allstr.Length == 0) allstr = tmpstr;
                    else allstr = allstr + ";" + tmpstr;
                }
                file.WriteLine(allstr);
                foreach (ListViewItem lv in listView2.Items)
                {
                    allstr = string.Empty;
                    for (int i = 0; i < lv.SubItems.Count; i++)
                    {
                        tmpstr = lv.SubItems[i].Text;
                        if (allstr.Length == 0) allstr = tmpstr;
                        else allstr = allstr + ";" + tmpstr;
                    }
                    file.WriteLine(allstr);
                }
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail, ex);
                return;
            }
            finally
            {
                // The writer is flushed and closed in finally, so lines written before an error
                // are kept on disk.
                file.Flush();
                file.Close();
            }
        }

        private void rbnFile_Click(object sender, EventArgs e)
        {
            FrmParameterFile2 f = new FrmParameterFile2();
            // The same parameter dialog is opened with type 0 from the file option and with type 1
            // from the setup button.
            f.setType(0);
            f.ShowDialog();
        }

        private void btnFileSetup_Click(object sender, EventArgs e)
        {
            FrmParameterFile2 f = new FrmParameterFile2();
            f.setType(1);
            f.ShowDialog();
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting the second tab (index 1) reloads the bill list, but only once a database
            // connection object exists.
            switch (tabControl1.SelectedIndex)
            {
                case 1:
                    if (DBAccess.EAI.ClsGlobal.objDataConnect != null) FillBill();
                    break;
            }
        }

    }
}
