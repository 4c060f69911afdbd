/*
 * Tests start the main tool form the way the program does and then drive its private controls
 * through reflection. OpenTool resets the static globals and gives each test a fresh config
 * directory. It can run a callback that stores parameters and local scan records before the form
 * is built, because the form reads them when it loads. Queries run by clicking the query button
 * and reading bill numbers from the grid. Dialogs are answered through DialogTests.Answer, which
 * also returns the messages shown. The shared licence server fixture supplies the folder the
 * update check reads its version file from.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using Xunit;

namespace BRATENO.Tests
{
    public class ToolWindowTests : IClassFixture<LicenceServer>
    {
        private readonly LicenceServer server;

        public ToolWindowTests(LicenceServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Looks up a private instance field by name on the form's concrete type. A misspelt or
        /// renamed control makes GetField return null and this throws, and a wrong T throws
        /// InvalidCastException, so such mistakes only show up when the tests run.
        /// </summary>
        private static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// PerformClick raises the button's Click handler synchronously, so any query, save or
        /// dialog the handler starts has finished when this returns.
        /// </summary>
        private static void Click(Form form, string button)
        {
            Field<Button>(form, button).PerformClick();
        }

        /// <summary>
        /// The form reports results in this status label, for example the row count "2" after a
        /// query or a message after export or save.
        /// </summary>
        private static string Status(Form form)
        {
            return Field<ToolStripStatusLabel>(form, "toolStripStatusLabel3").Text;
        }

        /// <summary>
        /// 与 Program.Main 一样：取资源中的机型和客户，新配置目录（可先存入设置），创建并显示窗体
        /// </summary>
        private static frmMainTool OpenTool(Action settings = null)
        {
            // A new config directory keeps one test's saved settings and local records out of the
            // next test.
            CoreTests.NewConfigPath();
            ClsGlobal.objDataConnect = null;
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            ClsParameterControl.defaultSystemNo = ClsGlobal.defaultSystemNo;
            // The callback runs after the globals point at the new directory, so the scans it
            // inserts and the parameters it sets land there.
            if (settings != null) settings();
            // The values are saved before the form is constructed because the form reads them on
            // load; the X7 system number check depends on this.
            ClsParameterControl.Savevalues();
            frmMainTool form = new frmMainTool();
            // Showing the form runs its load logic, and the Visible checks on its controls depend
            // on that.
            form.Show();
            return form;
        }

        /// <summary>
        /// 本地库中的一条采集记录：条码、自编码、数量5、几天前接收、是否已使用
        /// </summary>
        private static void Scan(int type, string bill, string barcode = "6901234567892", string selfID = "1001", int daysAgo = 0, string used = "N")
        {
            ClsScanInfo scan = new ClsScanInfo();
            scan.nOriginType = type;
            scan.cBill = bill;
            scan.cBarcode = barcode;
            scan.cSelfID = selfID;
            scan.nAmount = 5;
            // The receive time is now minus daysAgo, so daysAgo 5 gives a record five days old,
            // which the date-range tests rely on.
            scan.dtReceive = DateTime.Now.AddDays(-daysAgo);
            scan.bUseFlag = used;
            // A result other than 0 from the insert fails the test during setup, before the form
            // is opened.
            Assert.Equal(0, new ClsDataOPJointControl().insertScanInfo(scan, true));
        }

        private static string[] Bills(Form form)
        {
            Click(form, "btnSaveQuery");
            // Returns sheet_no in grid order, and the tests compare ordered arrays, so a change in
            // the query's sort order breaks them.
            return Field<DataGridView>(form, "dgvSaveData").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["sheet_no"].Value).ToArray();
        }

        [Fact]
        public void ToolOpensOnTheSavedDataTabWithItsSettingsAndBillList()
        {
            using (frmMainTool form = OpenTool(() =>
            {
                ClsParameterControl.defaultSystemNo = "X7";
                // Types 0, 2 and 3 are stored, and the type 3 record has an empty bill number.
                Scan(0, "PI001");
                Scan(2, "PD002");
                Scan(3, "");
            }))
            {
                TabControl tabs = Field<TabControl>(form, "tabControl1");
                // At start only the saved-data page exists; the database page is added later by
                // btnSetDBString.
                Assert.Equal(1, tabs.TabCount);
                Assert.Same(Field<TabPage>(form, "tbpg3SaveQuery"), tabs.SelectedTab);
                foreach (string name in new[] { "dgvSaveData", "cmbBillType", "cmbBillNo", "txtbSaveCode", "cmbUseFlag", "dtpFrom", "dtpTo", "btnSaveQuery", "btnSaveDelete", "btnSaveExport", "btnFileSetup", "btnSetDBString" })
                    Assert.True(Field<System.Windows.Forms.Control>(form, name).Visible, name);
                //文件模式：不显示写入数据库
                Assert.False(Field<Button>(form, "btnSaveWrite").Visible);
                Assert.Equal("其他操作", Field<ComboBox>(form, "cmbBillType").Items[4]);
                //保存的机型X7在机型列表第1项
                Assert.Equal("标准版", Field<ToolStripStatusLabel>(form, "tsslPDType").Text);
                // The version label text begins with two spaces followed by "v".
                Assert.StartsWith("  v", Field<ToolStripStatusLabel>(form, "toolStripStatusLabel4").Text);
                //单号列表取自本地库，无单号的记录不列出
                Assert.Equal(new object[] { "全部单号", "PD002", "PI001" }, Field<ComboBox>(form, "cmbBillNo").Items.Cast<object>());
            }
        }

        [Fact]
        public void QueryFiltersPickTheMatchingScansIntoTheGrid()
        {
            using (frmMainTool form = OpenTool(() =>
            {
                // PI001 is marked used and received today, PD002 has its own barcode and self code
                // and is five days old, and PD003 is a default type 2 record from today.
                Scan(0, "PI001", used: "Y");
                Scan(2, "PD002", "6901234567893", "1002", 5);
                Scan(2, "PD003");
            }))
            {
                ComboBox type = Field<ComboBox>(form, "cmbBillType");
                ComboBox bill = Field<ComboBox>(form, "cmbBillNo");
                //类型列表第0项为全部，第3项为盘点（数据类型2）
                type.SelectedIndex = 3;
                // Index 3 picks data type 2, so PD002 and PD003 match while PI001 (type 0) does
                // not, and PD002 comes first.
                Assert.Equal(new[] { "PD002", "PD003" }, Bills(form));
                DataGridViewRow row = Field<DataGridView>(form, "dgvSaveData").Rows[0];
                Assert.Equal("盘点", row.Cells["DataFlag"].Value);
                // PD002 kept the default used flag N, which the grid shows as the not-used text.
                Assert.Equal("否", row.Cells["InsertFlagText"].Value);
                Assert.Equal("6901234567893", row.Cells["cBarcode"].Value);
                Assert.Equal("1002", row.Cells["item_id"].Value);
                // The amount was stored as the int 5 but the grid cell holds a double, so the
                // expected value is 5.0.
                Assert.Equal(5.0, row.Cells["qty"].Value);
                // The status label shows the number of rows the query returned, here 2.
                Assert.Equal("2", Status(form));
                bill.SelectedIndex = bill.Items.IndexOf("PD003");
                Assert.Equal(new[] { "PD003" }, Bills(form));
                type.SelectedIndex = 0;
                bill.SelectedIndex = 0;
                //条码框也按自编码查
                Field<TextBox>(form, "txtbSaveCode").Text = "1002";
                Assert.Equal(new[] { "PD002" }, Bills(form));
                Field<TextBox>(form, "txtbSaveCode").Text = "";
                Field<CheckBox>(form, "ckbFrom").Checked = true;
                // With only the From date on, at its default value, the five-day-old PD002 drops
                // out and the two records from today remain.
                Assert.Equal(new[] { "PI001", "PD003" }, Bills(form));
                Field<CheckBox>(form, "ckbFrom").Checked = false;
                Field<CheckBox>(form, "ckbTo").Checked = true;
                // An upper bound three days back keeps only PD002, received five days ago.
                Field<DateTimePicker>(form, "dtpTo").Value = DateTime.Now.AddDays(-3);
                Assert.Equal(new[] { "PD002" }, Bills(form));
                Field<CheckBox>(form, "ckbTo").Checked = false;
                //已使用：第1项为是
                Field<ComboBox>(form, "cmbUseFlag").SelectedIndex = 1;
                // Only PI001 was stored with used flag Y.
                Assert.Equal(new[] { "PI001" }, Bills(form));
            }
        }

        [Fact]
        public void DeleteAsksThenRemovesTheMatchingScans()
        {
            using (frmMainTool form = OpenTool(() =>
            {
                Scan(0, "PI001");
                Scan(2, "PD002");
            }))
            {
                Field<ComboBox>(form, "cmbBillType").SelectedIndex = 3;
                Assert.Equal(new[] { "PD002" }, Bills(form));
                // Cancelling the confirmation deletes nothing, and an unfiltered getSaveDatas
                // still finds both records.
                DialogTests.Answer(() => Click(form, "btnSaveDelete"), null, DialogResult.Cancel);
                Assert.Equal(2, new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Count);
                // Confirming deletes only the scans matching the current type filter, so PI001
                // survives.
                DialogTests.Answer(() => Click(form, "btnSaveDelete"));
                Assert.Equal("PI001", new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Cast<System.Data.DataRow>().Single()["Bill"]);
                Assert.Empty(Bills(form));
                // After the delete the bill list is rebuilt from the local store, and PD002 is no
                // longer listed.
                Assert.Equal(new object[] { "全部单号", "PI001" }, Field<ComboBox>(form, "cmbBillNo").Items.Cast<object>());
            }
        }

        [Fact]
        public void ExportWritesTheQueriedScansInTheSavedFileFormat()
        {
            using (frmMainTool form = OpenTool(() => Scan(0, "PI001")))
            {
                Click(form, "btnSaveExport");
                // Exporting before any query only sets a status message and writes no file.
                Assert.Equal("请先查询!", Status(form));
                new ClsFileFormatControl().updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.FILETYPE, ClsFileFormatControl.FILETYPECSV);
                // The code 0000 matches no record, so the following export reports that there is
                // no data.
                Field<TextBox>(form, "txtbSaveCode").Text = "0000";
                Bills(form);
                Assert.Equal(new[] { "没有数据" }, DialogTests.Answer(() => Click(form, "btnSaveExport")));
                Field<TextBox>(form, "txtbSaveCode").Text = "";
                Bills(form);
                string file = Path.Combine(ClsGlobal.xmlConfigPath, "out.csv");
                // AbJobTests.Files answers the save dialog with this path, and no message box may
                // appear on success.
                Assert.Empty(DialogTests.Answer(() => Click(form, "btnSaveExport"), AbJobTests.Files(file)));
                string[] lines = File.ReadAllLines(file);
                Assert.Equal("条码,数量,价格,单号,操作时间,机号", lines[0]);
                // The amount 5 and the zero price are written with two decimals, followed by the
                // bill number.
                Assert.StartsWith("6901234567892,5.00,0.00,PI001", lines[1]);
                Assert.Equal("导出成功", Status(form));
            }
        }

        /// <summary>
        /// 数据库模式：启动时先查更新（替身服务器上有新版本），连接失败时打开连接设置（再试的是刚确认的连接），再失败则提示；
        /// 列表不填，写入数据库也停在连接失败
        /// </summary>
        [Fact]
        public void DatabaseModeStartChecksForUpdatesThenAsksForTheConnection()
        {
            File.WriteAllText(Path.Combine(server.Folder, "Version.txt"), "appfilenames=BRATENO.exe\nappexe=9.9.9.9\n");
            frmMainTool form = null;
            bool asked = false;
            Assert.Equal(new[] { "打开数据库连接失败，请在系统设置检查数据库连接设置！" }, DialogTests.Answer(() =>
            {
                form = OpenTool(() =>
                {
                    ClsParameterControl.isInsertDB = true;
                    ClsParameterControl.connectionsoftIP = "127.0.0.1";
                });
                // The startup steps run on timerSQL ticks, so messages are pumped until the timer
                // stops, keeping the update check, connection attempt and dialogs inside Answer.
                while (Field<Timer>(form, "timerSQL").Enabled)
                    Application.DoEvents();
            }, AbJobTests.Once<FrmDBConnect2>(f =>
            {
                asked = true;
                // The dialog is handled once: it gets a new server address and OK is clicked, so
                // the retry uses this address.
                f.txtbServer.Text = "10.0.0.99";
            }, "btnOK")));
            using (form)
            {
                Assert.True(asked);
                // The connection string now carries the address entered in the dialog, which shows
                // the confirmed setting was kept.
                Assert.Contains("Data Source = 10.0.0.99;", form.getDBcon());
                // Log messages are read from the fourth column (index 3) of the log list.
                string[] log = Field<ListView>(form, "listView2").Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToArray();
                Assert.Contains("后台程序有更新，请到系统设置界面更新", log);
                Assert.Contains("自动打开数据库接口设置窗口", log);
                Assert.Empty(Field<ComboBox>(form, "cmbBillNo").Items);
                Assert.True(Field<Button>(form, "btnSaveWrite").Visible);
                Assert.False(Field<Button>(form, "btnFileSetup").Visible);
                Click(form, "btnSaveWrite");
                Assert.Equal("连接数据库失败,请检查数据库连接设置!", Status(form));
            }
            // The static flags are restored so later tests start in file mode.
            ClsParameterControl.isInsertDB = false;
            ClsParameterControl.FreshGlobalValues();
        }

        [Fact]
        public void DatabasePageShowsSavesAndTestsTheConnection()
        {
            using (frmMainTool form = OpenTool(() =>
            {
                ClsParameterControl.connectionsoftIP = "dbhost";
                ClsParameterControl.connectionsoftname = "sa";
            }))
            {
                Click(form, "btnSetDBString");
                TabControl tabs = Field<TabControl>(form, "tabControl1");
                // Opening the database settings adds a second page and selects it.
                Assert.Equal(2, tabs.TabCount);
                Assert.Same(Field<TabPage>(form, "tbpg5SQLSetup"), tabs.SelectedTab);
                Assert.Equal("dbhost", Field<TextBox>(form, "txtbServer").Text);
                Assert.True(Field<TextBox>(form, "txtbUser").Enabled);
                Field<RadioButton>(form, "rdnMySQL").Checked = true;
                Field<TextBox>(form, "txtbServer").Text = "db2";
                Click(form, "btnDBSetupSave");
                Assert.Equal("保存成功", Status(form));
                ClsParameterControl.Freshvalues();
                // Choosing MySQL is saved as database type 2, and Freshvalues reloads the stored
                // values so the saved server can be checked.
                Assert.Equal(2, ClsParameterControl.connectionDBType);
                Assert.Equal("db2", ClsParameterControl.connectionsoftIP);
                // Nothing answers at db2, so the test connection shows one message that starts
                // with the failure text.
                Assert.StartsWith("测试失败", DialogTests.Answer(() => Click(form, "btnDBSetupTest")).Single());
            }
        }

        [Fact]
        public void ClosingAsksFirst()
        {
            using (frmMainTool form = OpenTool())
            {
                // Cancelling the exit question keeps the form open and shows exactly that one
                // question.
                Assert.Equal(new[] { "确定要退出系统吗？" }, DialogTests.Answer(form.Close, null, DialogResult.Cancel));
                Assert.True(form.Visible);
                // Accepting the question closes the form, and it is no longer visible.
                DialogTests.Answer(form.Close);
                Assert.False(form.Visible);
            }
        }
    }
}
