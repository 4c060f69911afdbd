/*
 * Handles the saved-data page, the optional database settings page, the status bar and the tray
 * icon of frmMainTool. ProcessData turns the page's filter controls into a query or delete through
 * objOPJointControl, and keeps query results in the shared field dtSaveData. ShowSaveData, the
 * write button and the export button all read that field. The database connection is shared
 * through ClsGlobal.objDataConnect and is needed only when ClsGlobal.isInsertDB is set. Settings
 * changes follow a fixed order: Freshvalues, then assign fields, then Savevalues, then
 * FreshGlobalValues.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Control.DORREVIK;
using DBAccess.EAI;
using Boundary.EAI;
using BRATENO.Properties;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// frmMainTool 只保留"采集数据"页（和可重新打开的数据库设置页）：这里是这些页、窗体和托盘的事件；
    /// 其余页上控件的事件不会发生，只留空方法。
    /// </summary>
    public partial class frmMainTool : System.Windows.Forms.Form
    {
        /// <summary>
        /// 信息写入日志列表和状态栏，可从任何线程调用
        /// </summary>
        private bool ShowInfo(string msg)
        {
            // Invoke runs ShowInfo again on the thread that owns listView2 and waits for it, so
            // worker threads never touch the controls directly.
            if (listView2.InvokeRequired)
                return (bool)Invoke(new ShowInfoCallback(ShowInfo), msg);
            // The first column takes the item count before the add, so rows are numbered 0, 1, 2….
            // The message goes in the fourth column, and the timestamp adds ten-thousandths of a
            // second to dtFormat.
            listView2.Items.Add(new ListViewItem(new string[] { listView2.Items.Count.ToString(), "", "", msg, "", "", "", DateTime.Now.ToString(ClsGlobal.dtFormat + ".ffff"), "" }));
            toolStripStatusLabel3.Text = msg;
            return true;
        }

        /// <summary>
        /// 数据库模式下保证 ClsGlobal.objDataConnect 已连接（reOpen 先关闭旧连接）；文件模式不需要连接
        /// </summary>
        private bool openconnect(bool reOpen)
        {
            // File mode reports success without opening any connection.
            if (!ClsGlobal.isInsertDB) return true;
            try
            {
                // With reOpen, the old connection is closed and discarded so the next steps build
                // one from the current settings.
                if (reOpen && ClsGlobal.objDataConnect != null)
                {
                    ClsGlobal.objDataConnect.getConnection().Close();
                    ClsGlobal.objDataConnect = null;
                }
                // Without reOpen, an existing connection is reused as is.
                if (ClsGlobal.objDataConnect != null) return true;
                string con = getDBcon();
                // An empty connection string means the connection has not been set up. The method
                // then stops here instead of trying to open it.
                if (con.Length == 0)
                {
                    ShowInfo("请先设置数据库连接");
                    return false;
                }
                ShowInfo(Resources.rsConnectDB);
                System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection();
                conn.ConnectionString = con;
                conn.Open();
                ClsGlobal.objDataConnect = new ClsDataConnect(conn);
                ShowInfo(Resources.rsConnectDBSuccess);
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged with its error code and reported only as false plus a
                // status message. Callers decide what else to show.
                ClsGlobal.objErrorControl.WriteErrorLog("EU0001001", "数据库连接出错！", ex.Message, ClsGlobal.ConfigTypeName);
                ShowInfo("连接数据库失败");
                return false;
            }
        }

        /// <summary>
        /// 读取配置，填入本窗体保留的设置：机型（状态栏显示）、数据来源、仓库和数据库连接
        /// </summary>
        void resetsetup()
        {
            // Freshvalues reloads the stored settings. FreshGlobalValues then copies them to the
            // globals read elsewhere, such as ClsGlobal.isInsertDB.
            ClsParameterControl.Freshvalues();
            ClsParameterControl.FreshGlobalValues();
            // cmbPDTypeValue holds the values in the same order as cmbPDType's displayed items. A
            // value found at position 3 selects the fourth machine type. Not found (-1), or beyond
            // cmbPDType's count, falls back to item 0.
            int index = cmbPDTypeValue.Items.IndexOf(ClsParameterControl.defaultSystemNo);
            cmbPDType.SelectedIndex = index >= 0 && index < cmbPDType.Items.Count ? index : 0;
            cmbbranchno.Text = ClsParameterControl.defaultBrandno;
            rbnSQL.Checked = ClsParameterControl.isInsertDB;
            // Only one of these buttons is visible: file settings in file mode, or writing to the
            // database in database mode.
            btnFileSetup.Visible = !ClsParameterControl.isInsertDB;
            btnSaveWrite.Visible = ClsParameterControl.isInsertDB;
            rdnMSSQL.Checked = ClsParameterControl.connectionDBType == 0;
            rdnOracle.Checked = ClsParameterControl.connectionDBType == 1;
            // Stored types above 1 select MySQL, matching how the connection dialog maps them.
            rdnMySQL.Checked = ClsParameterControl.connectionDBType > 1;
            txtbServer.Text = ClsParameterControl.connectionsoftIP;
            rdnWindows.Checked = ClsParameterControl.connectionsoftType == 0;
            rdnSql.Checked = ClsParameterControl.connectionsoftType == 1;
            txtbUser.Text = ClsParameterControl.connectionsoftname;
            txtbPass.Text = ClsParameterControl.connectionsoftPass;
            cmbDBname.Text = ClsParameterControl.connectionDBname;
        }

        /// <summary>
        /// 按页面上的条件查询采集数据（optype 0，结果在 dtSaveData）或删除符合条件的数据（optype 1）
        /// </summary>
        private void ProcessData(int optype)
        {
            // The chosen branch is kept in select_branch_no because the write button passes it to
            // every inserted row.
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
            // An unchecked date box gives an empty string, which is passed on as that bound.
            string fromDate = ckbFrom.Checked ? dtpFrom.Value.ToString(ClsGlobal.dtShortFormat) : "";
            string toDate = ckbTo.Checked ? dtpTo.Value.ToString(ClsGlobal.dtShortFormat) : "";
            // Use-flag item 1 gives "Y" and item 2 gives "N". Item 0, or no selection, gives an
            // empty string.
            string isUse = cmbUseFlag.SelectedIndex == 1 ? "Y" : (cmbUseFlag.SelectedIndex == 2 ? "N" : "");
            //类型列表第0项为全部类型，数据类型 n 在第 n+1 项
            int datatype = cmbBillType.SelectedIndex - 1;
            // A bill number counts only when an entry after the first is selected. Item 0, or
            // typed text with no selection, gives an empty string.
            string billno = cmbBillNo.SelectedIndex > 0 ? cmbBillNo.Text : string.Empty;
            if (optype == 1)
            {
                objOPJointControl.DeleteDB(datatype, billno, txtbSaveCode.Text.Trim(), fromDate, toDate, isUse, -1, !ClsGlobal.isInsertDB);
                return;
            }
            // The result replaces dtSaveData, which ShowSaveData, btnSaveWrite_Click and
            // btnSaveExport_Click read afterwards.
            dtSaveData = objOPJointControl.getSaveDatas(datatype, billno, txtbSaveCode.Text.Trim(), fromDate, toDate, isUse, -1, !ClsGlobal.isInsertDB);
            if (dtSaveData == null) return;
            // Two display columns are added for the grid. Without them, the type name and the
            // yes/no flag would have no column to bind to.
            dtSaveData.Columns.Add("DataFlag");
            dtSaveData.Columns.Add("InsertFlagText");
            foreach (DataRow dr in dtSaveData.Rows)
            {
                // The type's name is read back from cmbBillType with the same +1 offset, so
                // Datatype 2 shows item 3. A non-numeric Datatype makes int.Parse throw.
                dr["DataFlag"] = cmbBillType.Items[int.Parse(dr["Datatype"].ToString()) + 1].ToString();
                string insertFlag = dr["InsertFlag"].ToString();
                // Only "1" or "Y" count as written (是). Anything else, including an empty value,
                // shows 否.
                dr["InsertFlagText"] = insertFlag.Equals("1") || insertFlag.Equals("Y") ? "是" : "否";
            }
        }

        /// <summary>
        /// 重新查询并显示采集数据，状态栏显示条数
        /// </summary>
        private void ShowSaveData()
        {
            // Unbinding first means a failed query (null table) leaves the grid empty rather than
            // showing the previous rows.
            dgvSaveData.DataSource = null;
            ProcessData(0);
            if (dtSaveData == null) return;
            // With AutoGenerateColumns off, only the grid's own columns are shown. They must bind
            // to the table's column names, including DataFlag and InsertFlagText.
            dgvSaveData.AutoGenerateColumns = false;
            dgvSaveData.DataSource = dtSaveData;
            toolStripStatusLabel3.Text = dtSaveData.Rows.Count.ToString();
        }

        private void btnSaveQuery_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            // The finally block restores the cursor even if the query throws. The exception itself
            // is not caught here.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                ShowSaveData();
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        private void btnSaveDelete_Click(object sender, EventArgs e)
        {
            // Nothing is deleted unless the user confirms. The delete uses the same filter
            // controls as the query.
            if (ClsFormInfo.ShowConfirm(this, "删除的数据不能恢复，您确定要删除全部符合查询条件的数据? ") != DialogResult.OK)
                return;
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Deleting and then querying again makes the grid show what is left under the same
                // conditions.
                ProcessData(1);
                ShowSaveData();
                ShowInfo(CommResource.rsDeleteSuccess);
            }
            catch (Exception er)
            {
                // A failure returns here, so FillBill runs only after a successful delete.
                ClsFormInfo.ShowError(this, CommResource.rsDeleteFailLog, er);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            FillBill();
        }

        /// <summary>
        /// 把符合条件的采集数据写入商业数据库（仓库为当前仓库），再重新查询
        /// </summary>
        private void btnSaveWrite_Click(object sender, EventArgs e)
        {
            if (!openconnect())
            {
                ShowInfo("连接数据库失败,请检查数据库连接设置!");
                return;
            }
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The query is rerun so the rows written match the current conditions, not a table
                // shown earlier.
                ProcessData(0);
                ShowInfo("存储到数据库...");
                if (dtSaveData != null)
                {
                    // Rows are inserted one at a time with the branch from ProcessData. If an
                    // exception is thrown, the remaining rows are skipped, and rows already passed
                    // to insertDB are not undone here.
                    foreach (DataRow dr in dtSaveData.Rows)
                        objOPJointControl.insertDB(dr, select_branch_no);
                }
                ShowSaveData();
                // After ShowSaveData, dtSaveData holds the re-queried table, so this count is the
                // number of rows now matching the conditions.
                ShowInfo("存储到数据库完成:" + (dtSaveData == null ? 0 : dtSaveData.Rows.Count));
            }
            catch (Exception er)
            {
                ClsFormInfo.ShowError(this, CommResource.rsSaveDBFail, er);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// 文件模式按"EXPORTOUT"的文件格式导出到剪贴板、光标处或文件；数据库模式导出文本文件
        /// </summary>
        private void btnSaveExport_Click(object sender, EventArgs e)
        {
            // Export works only on a table from an earlier query, because it reads dtSaveData.
            if (dtSaveData == null)
            {
                ShowInfo("请先查询!");
                return;
            }
            // In database mode a text file is written through objJointFileOPControl, and the
            // export format settings are not used.
            if (ClsGlobal.isInsertDB)
            {
                if (saveFileDialog1.ShowDialog() != DialogResult.OK) return;
                if (!objJointFileOPControl.ExportText(saveFileDialog1.FileName, dtSaveData))
                {
                    ClsFormInfo.ShowError(this, CommResource.rsExportFail);
                    return;
                }
                ShowInfo("产生文件完成!");
                return;
            }
            ClsFileFormatControl format = new ClsFileFormatControl();
            ClsFileOPControl fileOP = new ClsFileOPControl();
            string section = ClsFileFormatControl.FILEEXPORT;
            // Format options come from the FILEEXPORT + "OUT" section, while the export calls
            // receive the base FILEEXPORT section.
            string subSection = section + "OUT";
            string filetype = format.getFileFormatValue(subSection, ClsFileFormatControl.FILETYPE);
            // An empty result is blocked unless ALLOWNULL is "Y".
            if (!format.getFileFormatValue(subSection, ClsFileFormatControl.ALLOWNULL).Equals("Y") && dtSaveData.Rows.Count == 0)
            {
                ClsFormInfo.ShowWarning(this, CommResource.rsNoData);
                return;
            }
            char separator = format.getSeparator(format.getFileFormatValue(subSection, ClsFileFormatControl.SEPARATER));
            bool hasTitle = format.getFileFormatValue(subSection, ClsFileFormatControl.HASTITLE).Equals("Y");
            bool done = true;
            if (filetype.Equals(ClsFileFormatControl.FILETYPECLIPBOARD))
                done = fileOP.ExportClipBoard(separator, dtSaveData, section);
            else if (filetype.Equals(ClsFileFormatControl.FILETYPECURSOR))
            {
                //留10秒切换到要输入的窗口
                System.Threading.Thread.Sleep(10000);
                // Output to the cursor starts only after the sleep. Meanwhile this form's UI
                // thread does not respond.
                done = fileOP.ExportCursor(separator, dtSaveData, section);
            }
            else
            {
                //sfdExport 的过滤器依次为 txt、csv、Excel、xml、WPS、dbf
                string[] filters = { ClsFileFormatControl.FILETYPETXT, ClsFileFormatControl.FILETYPECSV, ClsFileFormatControl.FILETYPEEXCEL, ClsFileFormatControl.FILETYPEXML, ClsFileFormatControl.FILETYPEWPSET, ClsFileFormatControl.FILETYPEDBF };
                sfdExport.FileName = "";
                // FilterIndex is 1-based. csv at position 1 gives filter 2, and a file type not in
                // the list gives IndexOf -1, which becomes filter 1.
                sfdExport.FilterIndex = Math.Max(1, Array.IndexOf(filters, filetype) + 1);
                // UTF-8 is used unless the txt dialog below changes it, and only ExportText takes
                // the encoding.
                EncodingType encoding = EncodingType.UTF8;
                string fileName;
                if (filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                {
                    // Only txt uses this dialog, which lets the user pick the encoding, starting
                    // from UTF-8.
                    SaveFileDialogWithEncoding dialog = new SaveFileDialogWithEncoding();
                    dialog.EncodingType = encoding;
                    dialog.Filter = " (*.txt)|*.txt|(*.csv)|*.csv|(*.*)|*.*";
                    if (dialog.ShowDialog() != DialogResult.OK) return;
                    fileName = dialog.FileName;
                    encoding = dialog.EncodingType;
                }
                else
                {
                    if (sfdExport.ShowDialog() != DialogResult.OK) return;
                    fileName = sfdExport.FileName;
                }
                if (filetype.Equals(ClsFileFormatControl.FILETYPEEXCEL))
                    done = fileOP.ExportExcel(fileName, hasTitle, separator, dtSaveData, section);
                else if (filetype.Equals(ClsFileFormatControl.FILETYPEWPSET))
                    done = fileOP.ExportWPSET(fileName, hasTitle, dtSaveData, section);
                else if (filetype.Equals(ClsFileFormatControl.FILETYPECSV) || filetype.Equals(ClsFileFormatControl.FILETYPETXT))
                    done = fileOP.ExportText(fileName, hasTitle, separator, dtSaveData, section, encoding);
                else if (filetype.Equals(ClsFileFormatControl.FILETYPEDBF))
                    done = fileOP.ExportDBF(fileName, dtSaveData, section);
            }
            // Clipboard and cursor exports report only failures. A success message appears only
            // for file exports.
            if (!done)
                ClsFormInfo.ShowError(this, CommResource.rsExportFail);
            else if (!filetype.Equals(ClsFileFormatControl.FILETYPECLIPBOARD) && !filetype.Equals(ClsFileFormatControl.FILETYPECURSOR))
                ShowInfo(CommResource.rsExportSuccess);
        }

        private void cmbBillType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // In database mode the bill list is filled only once a shared connection exists. In
            // file mode it is always filled.
            if (!ClsGlobal.isInsertDB || ClsGlobal.objDataConnect != null)
                FillBill();
        }

        private void ckbFrom_CheckedChanged(object sender, EventArgs e)
        {
            dtpFrom.Enabled = ckbFrom.Checked;
        }

        private void ckbTo_CheckedChanged(object sender, EventArgs e)
        {
            dtpTo.Enabled = ckbTo.Checked;
        }

        private void btnFileSetup_Click(object sender, EventArgs e)
        {
            FrmParameterFile2 frm = new FrmParameterFile2();
            frm.setType(1);
            frm.ShowDialog();
        }

        /// <summary>
        /// 打开数据库设置页（Load 时已移除）
        /// </summary>
        private void btnSetDBString_Click(object sender, EventArgs e)
        {
            // The page is added back only if absent, so repeated clicks never add it twice.
            if (tabControl1.TabPages.IndexOf(tbpg5SQLSetup) < 0)
                tabControl1.TabPages.Add(tbpg5SQLSetup);
            tabControl1.SelectedTab = tbpg5SQLSetup;
        }

        private void rdnWindows_CheckedChanged(object sender, EventArgs e)
        {
            // Windows authentication ignores user name and password, so those boxes are disabled
            // while it is chosen.
            txtbUser.Enabled = !rdnWindows.Checked;
            txtbPass.Enabled = !rdnWindows.Checked;
        }

        private void btnDBSetupTest_Click(object sender, EventArgs e)
        {
            try
            {
                // The test opens and closes its own connection and leaves ClsGlobal.objDataConnect
                // unchanged.
                System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection();
                conn.ConnectionString = getDBcon();
                conn.Open();
                conn.Close();
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowWarning(this, "测试失败" + ex.Message);
                ShowInfo("测试失败");
                return;
            }
            ShowInfo("测试成功");
        }

        private void btnDBSetupSave_Click(object sender, EventArgs e)
        {
            try
            {
                ClsParameterControl.Freshvalues();
                // The radio buttons map to 0, 1 and 2, the same codes resetsetup and the
                // connection dialog read.
                ClsParameterControl.connectionDBType = rdnMSSQL.Checked ? 0 : (rdnOracle.Checked ? 1 : 2);
                ClsParameterControl.connectionsoftIP = txtbServer.Text.Trim();
                ClsParameterControl.connectionsoftType = rdnWindows.Checked ? 0 : 1;
                ClsParameterControl.connectionsoftname = txtbUser.Text.Trim();
                ClsParameterControl.connectionsoftPass = txtbPass.Text.Trim();
                ClsParameterControl.connectionDBname = cmbDBname.Text.Trim();
                ClsParameterControl.Savevalues();
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowSaveFail(this, ex);
                return;
            }
            // The globals are refreshed before reconnecting so openconnect(true) uses the new
            // settings. The save message appears even if the reconnect fails, because openconnect
            // reports its own failure.
            ClsParameterControl.FreshGlobalValues();
            openconnect(true);
            ShowInfo("保存成功");
        }

        /// <summary>
        /// 列出 SQL Server 上的用户数据库
        /// </summary>
        private void cmbDBname_DropDown(object sender, EventArgs e)
        {
            // The typed name is kept and restored after the list is refilled. On an error the list
            // stays cleared.
            string current = cmbDBname.Text;
            cmbDBname.Items.Clear();
            try
            {
                System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection();
                conn.ConnectionString = getDBcon(false);
                conn.Open();
                DataTable dt = new DataTable();
                new System.Data.OleDb.OleDbDataAdapter("select name from sysdatabases where dbid>6 order by name", conn).Fill(dt);
                conn.Close();
                foreach (DataRow dr in dt.Rows)
                    cmbDBname.Items.Add(dr["name"].ToString());
                cmbDBname.Text = current;
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowWarning(this, ex.Message);
            }
        }

        /// <summary>
        /// 在商业数据库中安装接口（执行 File\db.DLF），成功后刷新仓库和单号列表
        /// </summary>
        private void btnSetupDBInterface_Click(object sender, EventArgs e)
        {
            // A fresh connection is forced, and the null check below confirms it opened.
            openconnect(true);
            if (ClsGlobal.objDataConnect == null)
            {
                ShowInfo("连接数据库失败,请检查");
                return;
            }
            ShowInfo("正在设置数据库接口...");
            ClsRunScript.RunDiffCommSQL(ClsGlobal.objDataConnect);
            // A script failure stops here, leaving the settings page open and the lists unchanged.
            if (!ClsRunScript.RunEncryptSqlFile(ClsGlobal.xmlConfigPath + "\\File\\db.DLF", ClsGlobal.objDataConnect))
            {
                ShowInfo("设置数据库接口失败");
                return;
            }
            ClsRunScript.RunDiffCommSQL(ClsGlobal.objDataConnect);
            ShowInfo("设置数据库接口成功");
            FillSTOCK();
            FillBill();
            // The settings page is removed again after success. btnSetDBString_Click can add it
            // back.
            tabControl1.TabPages.Remove(tbpg5SQLSetup);
        }

        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switching to the query page refreshes the bill list, but only when a shared
            // connection exists.
            if (tabControl1.SelectedTab == tbpg3SaveQuery && ClsGlobal.objDataConnect != null)
                FillBill();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Checks for a newer program version and hides the new-version notice.
            ClsWEIXINRunURL.checkProgram(toolStripStatusLabel3, ClsGlobal.defaultSofttype, AssemblyVersion);
            lblShowNewProgram.Visible = false;
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer keeps the status bar clock current in dtFormat.
            toolStripStatusLabel1.Text = DateTime.Now.ToString(ClsGlobal.dtFormat);
        }

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window to the tray only when ClsGlobal.isMinProgram is set.
            if (WindowState == FormWindowState.Minimized && ClsGlobal.isMinProgram)
                MinimizeForm();
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            // Restoring from the tray shows the window again and hides the tray icon until the
            // next minimize.
            Visible = true;
            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
        }

        private void ifrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When closesystemnoquestion is set, the form closes without asking. Otherwise closing
            // is cancelled unless the user confirms.
            if (closesystemnoquestion) return;
            e.Cancel = ClsFormInfo.ShowConfirm(this, CommResource.rsCloseSystem) != DialogResult.OK;
        }

        #region 本窗体不显示的控件
        private void frmMain_Shown(object sender, EventArgs e)
        {
        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void tabControl1_Selecting(object sender, TabControlCancelEventArgs e)
        {
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
        }

        private void cmbBillNo_MouseEnter(object sender, EventArgs e)
        {
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cmbDBname_MouseEnter(object sender, EventArgs e)
        {
        }

        private void serialPort1_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
        }

        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void tsmiSave_Click(object sender, EventArgs e)
        {
        }

        private void listView2_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
        }

        private void btnQuery_Click(object sender, EventArgs e)
        {
        }

        private void cmbFormatType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void ckbShowInprice_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void tbnChangePass_Click(object sender, EventArgs e)
        {
        }

        private void cmbPDType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cmbdefaultComPort_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void cmbdefaultComPort_MouseEnter(object sender, EventArgs e)
        {
        }

        private void gpbCom_Enter(object sender, EventArgs e)
        {
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
        }

        private void btnRegSystem_Click(object sender, EventArgs e)
        {
        }

        private void btnSetupSave_Click(object sender, EventArgs e)
        {
        }

        private void button4_Click(object sender, EventArgs e)
        {
        }

        private void rbnSQL_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void rbnSQL_Click(object sender, EventArgs e)
        {
        }

        private void rbnFile_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void rbnFile_Click(object sender, EventArgs e)
        {
        }

        private void label20_Click(object sender, EventArgs e)
        {
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
