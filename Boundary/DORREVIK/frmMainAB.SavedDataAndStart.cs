/*
 * Handles the stored-data tab and the receiver tab of the main form. On the stored-data tab it
 * queries, deletes, writes to the database and exports stored records. On the receiver tab it
 * starts and stops real-time receiving over WIFI or a serial port, registers channels and system
 * numbers on the serial receiver, and sets up the database interface. ProcessData turns the filter
 * controls into one call that either fills the shared field dtSaveData or deletes the matching
 * rows, so export works only after a query has filled that field. Start and stop share
 * threadrunflag, iocp, serialPort1, the m_nStartFlag and m_nEndFlag flags and a transaction on
 * ClsGlobal.objTempDataConnect. The serial send loops read those flags between
 * Application.DoEvents calls, so a reply handled during those calls can end a loop.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using ZXing;
using System.Diagnostics;
using Control.DORREVIK;
using DBAccess.EAI;
using Boundary.EAI;

namespace Boundary.DORREVIK
{
    public partial class frmMainAB : Form
    {
        /// <summary>
        /// With optype 0 it queries into dtSaveData, and with 1 it deletes the rows matching the
        /// same filters; any other value only reads the filters. The last argument of getSaveDatas
        /// and DeleteDB is always the negation of ClsGlobal.isInsertDB.
        /// </summary>
        private void ProcessData(int optype)
        {
            get_select_branch_no();
            string fromDate = "";
            string toDate = "";

            // An unticked date box leaves that date as an empty string in the calls below; ticked
            // dates are formatted with ClsGlobal.dtShortFormat.
            if (ckbFrom.Checked)
            {
                fromDate = dtpFrom.Value.ToString(ClsGlobal.dtShortFormat);
            }

            if (ckbTo.Checked)
            {
                toDate = dtpTo.Value.ToString(ClsGlobal.dtShortFormat);

            }
            int channel = -1;
            string strchannel = cmbChannel.Text.Trim();
            string IsUse = "";
            int datatype;
            string billno;
            try
            {
                // An empty channel box leaves channel at -1, meaning no channel filter. Text that
                // is not a number aborts the whole operation before any query or delete runs, and
                // clears the last result so that no caller shows, writes or exports it as this one.
                if (strchannel.Length > 0)
                {
                    channel = int.Parse(strchannel);
                }
            }
            catch (Exception)
            {
                ShowInfo("错误的频道号:" + strchannel);
                dtSaveData = null;
                return;
            }
            IsUse = "";
            // Index 1 maps to "Y" and index 2 to "N". Index 0, or -1 when nothing is selected,
            // leaves IsUse empty.
            switch (cmbUseFlag.SelectedIndex)
            {
                case 1:
                    IsUse = "Y";
                    break;
                case 2:
                    IsUse = "N";
                    break;
                default:
                    break;
            }

            // The bill-type combo is one ahead of the stored Datatype: index 0 becomes -1 and
            // index 3 becomes 2. The row loop below adds one back to pick the display text, so a
            // row with Datatype 2 shows combo item 3.
            datatype = cmbBillType.SelectedIndex;
            datatype--;
            billno = string.Empty;
            // Index 0 of the bill-number combo leaves billno empty; only later items pass their
            // text.
            if (cmbBillNo.SelectedIndex > 0)
                billno = cmbBillNo.Text;
            if (optype == 0)
            {
                if (ClsGlobal.isInsertDB)
                    dtSaveData = objOPJointControl.getSaveDatas(datatype, billno, txtbSaveCode.Text.Trim(), fromDate, toDate, IsUse, channel, false);
                else
                    dtSaveData = objOPJointControl.getSaveDatas(datatype, billno, txtbSaveCode.Text.Trim(), fromDate, toDate, IsUse, channel, true);
                if (dtSaveData != null)
                {
                    // Adds two display-only columns to the queried table: DataFlag holds the
                    // bill-type text, and InsertFlagText holds "是" when InsertFlag is "1" or "Y"
                    // and "否" for any other value.
                    DataColumn dc = dtSaveData.Columns.Add("DataFlag");
                    DataColumn dc2 = dtSaveData.Columns.Add("InsertFlagText");
                    int intdatatype = 0;
                    foreach (DataRow dr in dtSaveData.Rows)
                    {
                        // A Datatype that is not an integer, or whose value plus one falls outside
                        // the combo's items, throws out of ProcessData, and the caller's handler
                        // decides what happens next.
                        intdatatype = int.Parse(dr["Datatype"].ToString());
                        intdatatype++;
                        dr["DataFlag"] = cmbBillType.Items[intdatatype].ToString();
                        if (dr["InsertFlag"].ToString().Equals("1") || dr["InsertFlag"].ToString().Equals("Y"))
                            dr["InsertFlagText"] = "是";
                        else
                            dr["InsertFlagText"] = "否";
                    }
                }
            }
            else if (optype == 1)
            {
                // A delete leaves dtSaveData as it was; callers run a query afterwards to show
                // what remains.
                objOPJointControl.DeleteDB(datatype, billno, txtbSaveCode.Text.Trim(), fromDate, toDate,
                    IsUse, channel, !ClsGlobal.isInsertDB);
            }
        }
        /// <summary>
        /// Opens the connection, runs the query and binds the result, then shows the row count in
        /// the status bar. There is no catch here, so an exception from the query propagates after
        /// the finally block has reset the cursor.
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
                Cursor.Current = Cursors.WaitCursor;

                // Unbinds the grid before querying, so an aborted query leaves the grid empty
                // instead of showing the previous table.
                dgvSaveData.DataSource = null;
                ProcessData(0);
                if (dtSaveData != null)
                {
                    // With column generation off, the grid shows only its own designed columns
                    // bound by name, including the DataFlag and InsertFlagText columns added in
                    // ProcessData.
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    toolStripStatusLabel3.Text = dtSaveData.Rows.Count.ToString();
                }
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        private void cmbBillNo_MouseEnter(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Refills the bill and channel lists when a connection object exists or when not in
        /// insert-DB mode.
        /// </summary>
        private void cmbBillType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ClsGlobal.objDataConnect != null || !ClsGlobal.isInsertDB)
            {
                FillBill();
                FillChannel();
            }
        }

        /// <summary>
        /// ProcessData reads the checkbox, not the picker's Enabled state; this handler only keeps
        /// the two in step for the user.
        /// </summary>
        private void ckbFrom_CheckedChanged(object sender, EventArgs e)
        {
            dtpFrom.Enabled = ckbFrom.Checked;
        }

        private void ckbTo_CheckedChanged(object sender, EventArgs e)
        {
            dtpTo.Enabled = ckbTo.Checked;
        }

        /// <summary>
        /// Confirms first, because the delete covers every row matching the current filters, not
        /// just the selected grid rows. It deletes, re-queries with the same filters and refreshes
        /// the lists. If an exception is caught, the handler returns before the lists are
        /// refreshed.
        /// </summary>
        private void btnSaveDelete_Click(object sender, EventArgs e)
        {
            DialogResult dr = ClsFormInfo.ShowConfirm(this, "删除的数据不能恢复，您确定要删除全部符合查询条件的数据? ");
            if (dr != DialogResult.OK)
            {
                return;
            }
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            try
            {
                Cursor.Current = Cursors.WaitCursor;

                dgvSaveData.DataSource = null;
                // The delete must run before the query so the grid shows what remains. If the
                // channel text is not a number, both calls stop early: nothing is deleted,
                // dtSaveData is null and no success message appears.
                ProcessData(1);
                ProcessData(0);
                if (dtSaveData != null)
                {
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    ShowInfo(BRATENO.Properties.CommResource.rsDeleteSuccess);
                }
            }
            catch (Exception er)
            {
                ClsFormInfo.LogError(er);
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsDeleteFailLog, er);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            FillBill();
            FillChannel();

        }

        /// <summary>
        /// Queries with the current filters, passes each row to insertDB with select_branch_no,
        /// then queries again. If an insert throws, the loop stops at that row, the later rows are
        /// not attempted, and the error is logged and shown.
        /// </summary>
        private void btnSaveWrite_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                dgvSaveData.DataSource = null;
                ProcessData(0);
                ShowInfo("存储到数据库...");
                if (dtSaveData != null)
                {
                    foreach (DataRow dr in dtSaveData.Rows)
                    {
                        objOPJointControl.insertDB(dr, select_branch_no);
                    }
                }
                ShowInfo("存储到数据库完成");
                // The second query re-reads the rows so that InsertFlagText reflects the inserts;
                // the count shown is the number of rows matching the filters after the write.
                ProcessData(0);
                if (dtSaveData != null)
                {
                    dgvSaveData.AutoGenerateColumns = false;
                    dgvSaveData.DataSource = dtSaveData;
                    ShowInfo("存储到数据库完成:" + dtSaveData.Rows.Count.ToString());
                }
            }
            catch (Exception er)
            {
                ClsFormInfo.LogError(er);
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsSaveDBFail, er);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Needs a prior query. When not in insert-DB mode, the export format comes from the
        /// FILEEXPORT section's "OUT" subsection: file type, empty-table rule, separator and title
        /// row. The type then picks a writer, and clipboard and cursor types skip the file dialog.
        /// In insert-DB mode a plain text export through objJointFileOPControl is used instead.
        /// </summary>
        private void btnSaveExport_Click(object sender, EventArgs e)
        {
            if (dtSaveData == null)
            {
                ShowInfo("请先查询!");
                return;
            }
            if (!ClsGlobal.isInsertDB)
            {
                ClsFileFormatControl objFileFormatControl = new ClsFileFormatControl();
                Control.DORREVIK.ClsFileOPControl objFileOPControl = new Control.DORREVIK.ClsFileOPControl();
                string strSection = ClsFileFormatControl.FILEEXPORT;
                string strSubSection = strSection + "OUT";
                string filetype = objFileFormatControl.getFileFormatValue(strSubSection, ClsFileFormatControl.FILETYPE);
                string allownull = objFileFormatControl.getFileFormatValue(strSubSection,
                    ClsFileFormatControl.ALLOWNULL);
                // An empty result blocks the export unless ALLOWNULL is "Y".
                if (!allownull.Equals("Y") && dtSaveData.Rows.Count == 0)
                {
                    ClsFormInfo.ShowWarning(this, BRATENO.Properties.CommResource.rsNoData);
                    return;
                }
                // allownull is reused here to hold the raw separator setting, which getSeparator
                // turns into a char.
                allownull = objFileFormatControl.getFileFormatValue(strSubSection, ClsFileFormatControl.SEPARATER);
                char Separator = objFileFormatControl.getSeparator(allownull);

                bool bHasTitle = objFileFormatControl.getFileFormatValue(strSubSection,
                    ClsFileFormatControl.HASTITLE).Equals("Y");
                bool bAllowNull = objFileFormatControl.getFileFormatValue(strSubSection,
                    ClsFileFormatControl.ALLOWNULL).Equals("Y");
                string strFileName = string.Empty;

                #region 过滤条件
                // SaveFileDialog.FilterIndex is one-based. The preselection is TXT 1, CSV 2, Excel
                // 3, the XML types 4, WPSET 5 and DBF 6.
                sfdExport.FileName = "";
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
                if (filetype.Equals(ClsFileFormatControl.FILETYPEXML) ||
                    filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML) ||
                    filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML3) ||
                    filetype.Equals(ClsFileFormatControl.FILETYPEDRUGXML3E))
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
                #endregion


                #region 分类处理
                // Clipboard and cursor exports return straight after their writer, without a file
                // dialog or success message; only a failed write is reported.
                if (filetype.Equals(ClsFileFormatControl.FILETYPECLIPBOARD))
                {
                    if (!objFileOPControl.ExportClipBoard(Separator, dtSaveData, strSection))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }

                    return;
                }
                if (filetype.Equals(ClsFileFormatControl.FILETYPECURSOR))
                {
                    // Waits ten seconds on the UI thread before ExportCursor runs, and the form
                    // does not respond during that time.
                    Thread.Sleep(10000);
                    if (!objFileOPControl.ExportCursor(Separator, dtSaveData, strSection))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }

                    return;
                }
                // et stays UTF8 unless the text-type dialog below returns another encoding.
                EncodingType et = EncodingType.UTF8;
                if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                {
                    sfdExport.FilterIndex = 1;
                    // This dialog lets the user choose an encoding as well as a file name. If
                    // showing it throws, the plain sfdExport dialog is used instead and et keeps
                    // UTF8.
                    SaveFileDialogWithEncoding dgSF = new SaveFileDialogWithEncoding();
                    dgSF.EncodingType = EncodingType.UTF8;
                    dgSF.Filter = " (*.txt)|*.txt|(*.csv)|*.csv|(*.*)|*.*";
                    try
                    {
                        if (dgSF.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        strFileName = dgSF.FileName;
                        et = dgSF.EncodingType;
                    }
                    catch
                    {
                        if (DialogResult.OK != sfdExport.ShowDialog())
                        {
                            return;
                        }
                        strFileName = sfdExport.FileName;
                    }
                }
                else
                {
                    // Any exception from the dialog is logged and shown with its message, and the
                    // export stops.
                    try
                    {
                        if (DialogResult.OK != sfdExport.ShowDialog())
                        {
                            return;
                        }
                        strFileName = sfdExport.FileName;
                    }
                    catch (Exception er)
                    {
                        ClsFormInfo.LogError(er);
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail + er.Message);
                        return;
                    }
                }
                // Each branch checks its own file type. A writer that returns false shows the
                // export error and returns before the success message.
                if (filetype.Equals(ClsFileFormatControl.FILETYPEEXCEL))
                {
                    sfdExport.FilterIndex = 3;
                    if (!objFileOPControl.ExportExcel(strFileName, bHasTitle, Separator, dtSaveData, strSection))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }
                }
                if (filetype.Equals(ClsFileFormatControl.FILETYPEWPSET))
                {
                    sfdExport.FilterIndex = 3;
                    if (!objFileOPControl.ExportWPSET(strFileName, bHasTitle, dtSaveData, strSection))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }
                }
                // CSV and TXT share ExportText with the separator and encoding; for CSV, et is
                // always UTF8 because only the TXT path asks for an encoding.
                if (filetype.Equals(ClsFileFormatControl.FILETYPECSV))
                {
                    sfdExport.FilterIndex = 2;
                    if (!objFileOPControl.ExportText(strFileName, bHasTitle, Separator, dtSaveData, strSection, et))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }
                }
                if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                {
                    sfdExport.FilterIndex = 1;
                    if (!objFileOPControl.ExportText(strFileName, bHasTitle, Separator, dtSaveData, strSection, et))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }
                }
                if (filetype.Equals(ClsFileFormatControl.FILETYPEDBF))
                {
                    sfdExport.FilterIndex = 6;
                    if (!objFileOPControl.ExportDBF(strFileName, dtSaveData, strSection))
                    {
                        ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                        return;
                    }
                }
                #endregion
                ShowInfo(BRATENO.Properties.CommResource.rsExportSuccess);
            }
            else
            {
                // Insert-DB mode uses its own dialog and writer and reads none of the file-format
                // settings above.
                if (DialogResult.OK != saveFileDialog1.ShowDialog())
                {
                    return;
                }
                string strFileName = saveFileDialog1.FileName;
                bool bExported = objJointFileOPControl.ExportText(strFileName, dtSaveData);
                if (!bExported)
                {
                    ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail);
                    return;
                }
                ShowInfo("产生文件完成!");
            }
        }
        /// <summary>
        /// Receive loop for the listener in objWCEFileWIFIControl. It polls every 10 ms until
        /// ClsWIFIParent.threadrunflag is cleared, checks each packet and passes valid ones on to
        /// WIFIMonitor. A socket error 10054 reopens the listener, other socket errors are logged
        /// and the loop continues, and any other exception ends the loop. The listener is closed on
        /// the way out.
        /// </summary>
        private void DoWorkP()
        {
            objWCEFileWIFIControl.setData(select_branch_no);
            objWCEFileWIFIControl.setMessagebox(listView2);
            if (!objWCEFileWIFIControl.openListener())
            {
                return;
            }
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, ClsGlobal.defaultSocketPort);
            string errorstring = string.Empty;
            string str = string.Empty;
            string channel = string.Empty;
            Encoding aEncode = Encoding.UTF8;
            byte[] recvbuf;
            int nDataLength = 0;
            int nPackSerial = 0;
            int endPosid = 0;
            Thread.Sleep(100);
            while (true)
            {
                Thread.Sleep(10);
                if (!Control.DORREVIK.ClsWIFIParent.threadrunflag)
                {
                    break;
                }
                try
                {
                    // Receives only when data is waiting, so the loop does not block in Receive
                    // and still sees threadrunflag cleared within about 10 ms.
                    if (objWCEFileWIFIControl.uselistener.Available > 0)
                    {
                        // Receive(ref ep) fills ep with the sender's address and port, which are
                        // passed on to WIFIMonitor.
                        ep.Address = IPAddress.Any;
                        recvbuf = objWCEFileWIFIControl.uselistener.Receive(ref ep);
                        if (ClsGlobal.isDevelop)
                        {
                            ShowInfo("接收:"+recvbuf.Length.ToString()+" 内容:"+Control.DORREVIK.ClsBitDataControl.GetAsciiString(recvbuf, recvbuf.Length));

                        }

                        int iPackType = 0;
                        // System number "9800" uses the WIFI packet format, which also reports the
                        // data length, packet serial and end position id. Every other system uses the 787
                        // format, and those three values keep whatever they last held.
                        if (ClsGlobal.defaultSystemNo.Equals("9800"))
                        {
                            iPackType = Control.DORREVIK.ClsWIFIRealTimeControl.CheckWIFIData(recvbuf, recvbuf.Length, ref nDataLength,
                                ref nPackSerial, ref endPosid);
                        }
                        else
                        {
                            iPackType = Control.DORREVIK.Cls787RealTimeControl.CheckData(recvbuf, recvbuf.Length);
                        }
                        
                        // Packets that the check rates DATA_ERRFORMAT or DATA_NG are dropped; any
                        // other result is passed on as the packet type, cast to a byte.
                        if (iPackType == ClsWIFIDataControl.DATA_ERRFORMAT || iPackType == ClsWIFIDataControl.DATA_NG)
                        {
                        if (ClsGlobal.isDevelop) ShowTestInfo("验证失败");
                            continue;
                        }
                        objWCEFileWIFIControl.WIFIMonitor(ClsGlobal.defaultSocketPort, recvbuf, (byte)iPackType,
                            ep.Address.ToString(), ep.Port, nDataLength, nPackSerial,
                        endPosid);
                    }
                }
                catch (SocketException er0)
                {
                    ShowInfo(er0.Message);
                    ClsFormInfo.LogError(er0);
                    ClsFormInfo.LogInfo(er0.StackTrace);
                    // 10054 is the Windows Sockets code for a connection reset by the peer. For it
                    // the listener is closed and reopened and the loop continues; if the reopen
                    // fails, the method returns and the listener stays closed.
                    if (er0.ErrorCode == 10054)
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
                catch (Exception er)
                {
                    ShowInfo(er.Message);
                    ClsFormInfo.LogError(er);
                    ClsFormInfo.LogInfo(er.StackTrace);
                    break;
                }
            }
            objWCEFileWIFIControl.closeListener();
        }

        /// <summary>
        /// Refuses to start while isTest is set. Otherwise it resets receivetype to 1 and savecount
        /// to 0. In WIFI mode it validates the IP, opens a transaction on objTempDataConnect and
        /// starts ClsWIFITCPControl. In serial mode it reopens the port and sends the open code
        /// until the receiver answers or three tries are used.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            if (isTest)
            {
                ShowInfo("软件未注册，不能使用无线传输。请联系服务商购买版权并注册。");
                ClsFormInfo.ShowWarning(this, "软件未注册，不能使用无线传输。请联系服务商购买版权并注册。");
                return;
            }
            openconnect();
            get_select_branch_no();
            receivetype = 1; //实时类型
            savecount = 0;
            if (ClsGlobal.COMMUType.Equals("WIFI"))
            {
                if (ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT_LINUX"))
                {
                    // Only for system number SUPERWIFILOT_LINUX: creates the data directory if it
                    // is missing, then starts the TFTP executable under xmlConfigPath if it
                    // exists. A missing executable is only reported, and the start continues.
                    string directory = "D:\\ftpd32data";
                    if (!System.IO.Directory.Exists(directory))
                    {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                    string strfile = ClsGlobal.xmlConfigPath + "\\Tftpd32\\tftpd32.exe";
                    if (System.IO.File.Exists(strfile))
                    {
                        ShowInfo("正在启动tftp:" + strfile + "...");
                        Process mystart = new Process();

                        System.Diagnostics.ProcessStartInfo myPSI = new ProcessStartInfo(strfile);
                        mystart.StartInfo = myPSI;
                        mystart.Start();
                        ShowInfo("启动tftp成功.");
                    }
                    else
                    {
                        ShowInfo("未找到tftp:" + strfile + ".请检查.");
                    }
                }
                IPAddress aclsIPAddress;

                // A bad IP setting stops here, before any transaction is opened or the run flag is
                // set.
                if (!IPAddress.TryParse(ClsGlobal.defaultSocketIP, out aclsIPAddress))
                {
                    ShowInfo("设置的IP:" + ClsGlobal.defaultSocketIP + "不对,请检查设置.");
                    return;
                }
                iocp = new Control.DORREVIK.ClsWIFITCPControl(30, 4096);

                ShowInfo("WIFI打开:" + ClsGlobal.defaultSocketIP);
                ShowInfo("监听Port:" + ClsGlobal.defaultSocketPort.ToString());
                // The transaction opens before the listener starts. It is rolled back if Start
                // throws, and btnStop_Click commits it when WIFI is stopped.
                ClsGlobal.objTempDataConnect.BeginTrans();
                // The run flag is set before Start so the receiving side sees it as running from
                // its first packet.
                Control.DORREVIK.ClsWIFIParent.threadrunflag = true;
                iocp.setData(select_branch_no);
                iocp.setMessagebox(listView2);
                try
                {
                    iocp.Start(aclsIPAddress, ClsGlobal.defaultSocketPort);
                }
                catch (System.Exception er)
                {
                    ClsGlobal.objTempDataConnect.RollBackTrans();
                    ShowInfo("WIFI 监听打开出错:" + er.Message + ".请检查设置.");
                    return;
                }

                setStateMode(true);
                toolStripStatusLabel5.Text = ClsGlobal.defaultSocketIP+":"+ClsGlobal.defaultSocketPort;
            }
            else
            {
                try
                {

                    // Closes the port first because SerialPort does not allow PortName to be
                    // changed while open, so InitializeSerialPort must work on a closed port.
                    if (serialPort1.IsOpen) serialPort1.Close();
                    InitializeSerialPort();
                    serialPort1.RtsEnable = false;
                    if (!serialPort1.IsOpen) serialPort1.Open();
                    m_nStartFlag = 0;
                    serialPort1.RtsEnable = false;
                    // Only the first three of the five bytes are sent. The code is sent three
                    // times, 300 ms apart, and m_nStartFlag is checked only after all three sends.
                    Byte[] sdata = new Byte[5];
                    Cls787RealTimeControl.GetOpenCode(sdata);
                    for (int i = 0; i < 3; i++)
                    {
                        serialPort1.Write(sdata, 0, 3);
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("发送数据:" + Control.DORREVIK.ClsBitDataControl.GetAsciiString(sdata, 3));
                        }
                        Thread.Sleep(300);
                        Application.DoEvents();
                    }

                    if (m_nStartFlag == 0)
                    {
                        ShowInfo(BRATENO.Properties.Resources.rsOpenPortNoRespond);
                        Boundary.EAI.ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsRespond);
                        // With a null sender, btnStop_Click skips setStateMode(false) and the
                        // status-label update.
                        btnStop_Click(null, null);
                        return;
                    }

                    ShowInfo(BRATENO.Properties.Resources.rsOpenPortSuccess);
                    // Switches the UI to running mode only for a real click or on the first run; a
                    // call with a null sender after that leaves the mode as it is.
                    if (sender != null || isFirstRun)
                    {
                        setStateMode(true);
                        isFirstRun = false;
                    }
                    // 3600000 ms is one hour between timerReset ticks.
                    timerReset.Interval = 3600000;
                    timerReset.Enabled = true;

                }
                catch (Exception er)
                {
                    // Any exception while opening or writing the port puts the UI back in stopped
                    // mode and shows the error. errorinsertcount is then reset whether or not the
                    // start worked.
                    setStateMode(false);
                    Boundary.EAI.ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError, er);
                }
                errorinsertcount = 0;
                toolStripStatusLabel1.Text = (errorinsertcount).ToString();
            }
        }

        /// <summary>
        /// Looks up processes by name without the ".exe" extension. CloseMainWindow returns false
        /// when a process has no main window or its window is disabled, and only then is the
        /// process killed. A true result means only that the close message was sent.
        /// </summary>
        private void WinAPICloseExe(string exeName)
        {
           
            Process[] lists = Process.GetProcessesByName(exeName);
            foreach (Process p in lists)
            {
                if (!p.CloseMainWindow())
                    p.Kill();
            }
        }

        /// <summary>
        /// In WIFI mode, after confirmation, it commits the transaction opened by btnStart_Click,
        /// clears ClsWIFIParent.threadrunflag, stops iocp, waits 300 ms and refreshes the lists. In
        /// serial mode it sends the close code and closes the port, clears the form's own
        /// threadrunflag and reports how many records were received.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            if (ClsGlobal.COMMUType.Equals("WIFI"))
            {
                DialogResult dr = ClsFormInfo.ShowConfirm(this, BRATENO.Properties.Resources.rsCloseWIFI);
                if (dr != DialogResult.OK) return;
                // The commit runs before the run flag is cleared and the listener stopped.
                ClsGlobal.objTempDataConnect.CommitTrans();

                ShowInfo("正在关闭WIFI");
                Control.DORREVIK.ClsWIFIParent.threadrunflag = false;
                if(iocp!=null)
                    iocp.Stop();
                
                Thread.Sleep(300);
                ShowInfo("WIFI已关闭");
                toolStripStatusLabel5.Text = "";
                FillBill();
                FillChannel();
                setStateMode(false);
                if (ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT_LINUX"))
                {
                    WinAPICloseExe("tftpd32");
                    ShowInfo("tftp已关闭");
                }
            }
            else
            {
                try
                {
                    if (serialPort1 != null && serialPort1.IsOpen)
                    {
                        // Seven bytes are filled but only three are sent. The loop stops as soon
                        // as m_nEndFlag shows a reply, otherwise after three sends 100 ms apart.
                        Byte[] sdata = new Byte[7];
                        Cls787RealTimeControl.GetCloseCode(sdata);
                        m_nEndFlag = 0;
                        for (int i = 0; i < 3; i++)
                        {
                            serialPort1.Write(sdata, 0, 3);
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("发送数据:" + Control.DORREVIK.ClsBitDataControl.GetAsciiString(sdata, 3));
                            }
                            Thread.Sleep(100);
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

                        // The hourly timer is stopped only when the port was open.
                        timerReset.Enabled = false;
                        try
                        {
                            if (serialPort1.IsOpen)
                            {
                                serialPort1.Close();
                            }
                        }
                        catch (Exception er1)
                        {
                            ShowTestInfo(er1.Message);
                        }
                    }
                }
                catch (Exception er)
                {
                    Boundary.EAI.ClsFormInfo.LogError(er);
                }
                // This is the form's threadrunflag, not ClsWIFIParent.threadrunflag. The 300 ms
                // pause gives whatever reads it time to notice before receivetype is reset.
                if (threadrunflag)
                {
                    threadrunflag = false;
                    Thread.Sleep(300);
                }
                receivetype = 0;
                // savecount was reset to 0 at start, so this reports only what this session
                // received; the lists are refreshed only when something arrived.
                if (savecount > 0)
                {
                    ShowInfo("接收完成，共接收数据" + savecount.ToString() + "条;上传出错" + errorinsertcount.ToString() + "条");
                    FillBill();
                    FillChannel();
                }
                else
                {
                    ShowInfo("未接收到任何数据。");
                }

                // A null sender, as from a failed start, leaves the UI mode and the error-count
                // label untouched.
                if (sender != null)
                {
                    setStateMode(false);
                    toolStripStatusLabel1.Text = (errorinsertcount).ToString();
                }
            }
        }

        /// <summary>
        /// Sends a five-byte frame: FD FC, a command byte (3 to register, 4 to cancel), then the
        /// channel number's high and low bytes. A null sender is always treated as a register and
        /// shows no result message. It returns true only when m_nStartFlag turns nonzero while the
        /// frame is being resent.
        /// </summary>
        private bool Register(object sender)
        {
            if (txtbChannal.Text.Length == 0 || !int.TryParse(txtbChannal.Text, out _))
            {
                ClsFormInfo.ShowWarning(this, "请先输入机器号！");
                return false;
            }
            // The port is closed and reinitialised before each request, so the current port and
            // settings apply.
            if (serialPort1 != null && serialPort1.IsOpen) serialPort1.Close();
            serialPort1.RtsEnable = false;
            try
            {
                InitializeSerialPort();
                serialPort1.Open();
            }
            catch
            {
                Boundary.EAI.ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError2);

                ShowInfo("无法打开通讯端口！");
                return false;
            }
            m_nIdle = 0;
            Byte[] sdata = new Byte[5];
            sdata[0] = 0xFD;
            sdata[1] = 0xFC;
            if (rbnRegister.Checked || sender == null)//注册
            {
                sdata[2] = 0x3;
            }
            else
            {
                sdata[2] = 0x4;//取消注册
            }
            // The text is a number (checked above). Values above 65535 lose their high bits in the
            // byte split.
            int iChannel = System.Convert.ToInt32(txtbChannal.Text);
            // Example: channel 300 gives 300 / 256 = 1 and 300 % 256 = 44, so the bytes sent are
            // 0x01 and 0x2C.
            sdata[3] = (Byte)(iChannel / 256);
            sdata[4] = (Byte)(iChannel % 256);
            if (rbnRegister.Checked || sender == null)//注册
            {
                ShowInfo(BRATENO.Properties.Resources.rsRegistering);
                // m_nFlag records which request is pending: 1 for register, 2 for cancel, 3 for a
                // system number in RegSystem.
                m_nFlag = 1;
            }
            else
            {
                ShowInfo(BRATENO.Properties.Resources.rsCanceling);
                m_nFlag = 2;
            }
            m_nStartFlag = 0;
            for (int i = 0; i < 3; i++)
            {
                // The flag is checked before each send, so a reply during the first 300 ms wait
                // stops the second send; a reply to the third send is not seen inside this loop.
                if (m_nStartFlag > 0)
                {
                    break;
                }
                serialPort1.Write(sdata, 0, 5);
                Thread.Sleep(300);
                Application.DoEvents();
            }
            if (m_nStartFlag == 0)
            {
                // When cancelling channel 0 gets no reply, a silent register runs through
                // btnRegister_Click(null, null). This method still returns false, and a clicked
                // call still shows the failure warning.
                if (rbnUnReg.Checked && iChannel == 0)
                {
                    Thread.Sleep(200);
                    rbnRegister.Checked = true;
                    btnRegister_Click(null, null);
                    // 用户机重新注册
                }
                if (sender != null)
                {
                    Boundary.EAI.ClsFormInfo.ShowWarning(this, BRATENO.Properties.Resources.rsSetupFail);
                    ShowInfo("操作失败!");
                }
                return false;
            }
            if (sender != null) ShowInfo("操作成功!");
            return true;
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            Register(sender);
        }

        /// <summary>
        /// Same frame as Register, with command byte 1 and the system number as the high and low
        /// bytes. For example, 1000 gives 3 and 232. It sets m_nFlag to 3, enables timer1 and
        /// resends up to three times until m_nStartFlag is set. A null sender keeps it silent.
        /// </summary>
        private bool RegSystem(object sender)
        {
            if (txtbSystemNO.Text.Length == 0 || !int.TryParse(txtbSystemNO.Text, out _))
            {
                Boundary.EAI.ClsFormInfo.ShowWarning(this, "请先输入接收器号！");
                return false;
            }
            if (serialPort1 != null && serialPort1.IsOpen) serialPort1.Close();
            serialPort1.RtsEnable = false;
            try
            {
                InitializeSerialPort();
                serialPort1.Open();
            }
            catch
            {
                Boundary.EAI.ClsFormInfo.ShowError(this, BRATENO.Properties.Resources.rsOpenComError2);
                ShowInfo("无法打开通讯端口！");
                return false;
            }

            m_nIdle = 0;
            timer1.Enabled = true;
            Byte[] sdata = new Byte[5];
            sdata[0] = 0xFD;
            sdata[1] = 0xFC;
            sdata[2] = 0x1;
            int iSystemNO = System.Convert.ToInt32(txtbSystemNO.Text);
            sdata[3] = (Byte)(iSystemNO / 256);
            sdata[4] = (Byte)(iSystemNO % 256);
            ShowInfo(BRATENO.Properties.Resources.rsChangeSystemNo);
            m_nFlag = 3;
            m_nStartFlag = 0;
            for (int i = 0; i < 3; i++)
            {
                if (m_nStartFlag > 0)
                {
                    break;
                }
                serialPort1.Write(sdata, 0, 5);
                Thread.Sleep(300);
                Application.DoEvents();
            }
            if (m_nStartFlag == 0)
            {
                if (sender != null)
                {
                    Boundary.EAI.ClsFormInfo.ShowWarning(this, BRATENO.Properties.Resources.rsSetupFail);
                    ShowInfo("操作失败!");
                }

                return false;
            }

            if (sender != null) ShowInfo("操作成功!");
            return true;
        }

        private void btnRegSystem_Click(object sender, EventArgs e)
        {
            RegSystem(sender);
        }

        /// <summary>
        /// Connects with openconnect(true), then runs RunDiffCommSQL, the script file db.DLF under
        /// the config path and, only when that script succeeds, RunDiffCommSQL again. It returns
        /// false if there is no connection object or the script fails.
        /// </summary>
        private bool setupSQL()
        {
            openconnect(true);
            if (ClsGlobal.objDataConnect == null)
            {
                ShowInfo("连接数据库失败,请检查");
                return false;
            }

            ClsGlobal.objDataConnect.OpenConnection();
            ShowInfo("连接数据库成功");
            ShowInfo("正在设置数据库接口...");

            string sqlfile = ClsGlobal.xmlConfigPath + "\\File\\db.DLF";
            ClsRunScript.RunDiffCommSQL(ClsGlobal.objDataConnect);
            if (ClsRunScript.RunEncryptSqlFile(sqlfile, ClsGlobal.objDataConnect))
            {
                ClsRunScript.RunDiffCommSQL(ClsGlobal.objDataConnect);
                ShowInfo("设置数据库接口成功");
                return true;
            }
            ShowInfo("设置数据库接口失败");
            return false;
        }

        /// <summary>
        /// After a successful setup the lists are refilled and the setup tab is removed, so it
        /// cannot be run again from this form.
        /// </summary>
        private void btnSetupDBInterface_Click(object sender, EventArgs e)
        {
            if (setupSQL())
            {
                if (ClsGlobal.objDataConnect != null)
                {
                    FillSTOCK();
                    FillBill();
                    FillChannel();
                }
                tabControl1.TabPages.Remove(tbpg5SQLSetup);
            }
        }
        private void cmbDBname_MouseEnter(object sender, EventArgs e)
        {

        }

        private void frmMain_Shown(object sender, EventArgs e)
        {
            if (ClsGlobal.isAutoRunOnStart)
            {
                
            }
            else
            {
                
            }
        }

        /// <summary>
        /// Changing the port resets both number boxes to "0" and clears listView1. When the serial
        /// group is visible it silently registers channel 0 on the new port and, only if that gets
        /// a reply, sets system number 0.
        /// </summary>
        private void cmbdefaultComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
            txtbChannal.Text = "0";
            txtbSystemNO.Text = "0";

            listView1.Items.Clear();
            if (cmbdefaultComPort.SelectedIndex < 0 ) return;
            if (gpbCom.Visible)
            {
                if (!Register(null))
                    return;
                RegSystem(null);
            }
        }

        /// <summary>
        /// Rebuilds the database-name list each time it drops down. It opens an OleDb connection
        /// from getDBcon(false) and reads the names with dbid above 6 from sysdatabases, sorted by
        /// name. On error it shows a warning and leaves the list empty; finally always closes the
        /// connection.
        /// </summary>
        private void cmbDBname_DropDown(object sender, EventArgs e)
        {
            string oldText= cmbDBname.Text;
            cmbDBname.Items.Clear();
            string con = getDBcon(false);
            System.Data.OleDb.OleDbConnection myconn = null;
            try
            {
                myconn = new System.Data.OleDb.OleDbConnection();

                myconn.ConnectionString = con;
                myconn.Open();
                System.Data.DataTable dt = new System.Data.DataTable();
                System.Data.OleDb.OleDbDataAdapter ad = new System.Data.OleDb.OleDbDataAdapter("select name from sysdatabases where dbid>6 order by name", myconn);
                lock (ad)
                {
                    ad.Fill(dt);
                }
                foreach (DataRow dr in dt.Rows)
                {
                    cmbDBname.Items.Add(dr["name"].ToString());
                }
                // Puts back the text saved before the list was cleared, so opening the list does
                // not change the chosen name.
                cmbDBname.Text = oldText;
                myconn.Close();
            }
            catch (Exception er)
            {
                ClsFormInfo.ShowWarning(this, er.Message);
            }
            finally
            {
                if (myconn != null) myconn.Close();
            }
        }

        private void label20_Click(object sender, EventArgs e)
        {

        }
    }
}
