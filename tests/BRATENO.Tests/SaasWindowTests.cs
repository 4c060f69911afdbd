/*
 * Opens frmMainSAAS as the program's entry point does, on a fresh unregistered configuration. It
 * then drives receiving, sending, querying, exporting and setup through buttons, private fields
 * and private methods reached by reflection. Open creates a new config, applies optional settings
 * and shows the form while Run hands each modal form to an answer once; by default that answer
 * presses Trial in the register dialog. Run collects message box texts, and Log reads the form's
 * log list, which most tests check last. HANDHELD_USB_DIR and HANDHELD_USB_RECORDS point the USB
 * handheld at files in the config folder, and Dispose clears both after each test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using Xunit;

namespace BRATENO.Tests
{
    public class SaasWindowTests : IClassFixture<LicenceServer>, IDisposable
    {
        /// <summary>
        /// The private text field of the message box form; its declaring type marks which open
        /// forms are message boxes.
        /// </summary>
        private static readonly FieldInfo MessageText = typeof(MessageBox).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
        private readonly LicenceServer server;

        public SaasWindowTests(LicenceServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// xUnit disposes each test's instance, so environment variables set by HandheldDir or by a
        /// test never reach the next test.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HANDHELD_USB_DIR", null);
            Environment.SetEnvironmentVariable("HANDHELD_USB_RECORDS", null);
        }

        private static T Find<T>(System.Windows.Forms.Control form, string name) where T : System.Windows.Forms.Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        private static T Field<T>(Form form, string name)
        {
            // Reads a private instance field of the form's own type, for components and pages that
            // Controls cannot reach.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// 运行 action：其间打开的每个模态窗体交给 answer 一次（返回 None 时由 answer 自己关掉），
        /// 没有 answer 时一律按 OK；返回各消息框的文字。
        /// </summary>
        private static List<string> Run(Action action, Func<Form, DialogResult> answer = null)
        {
            List<string> texts = new List<string>();
            // seen.Add fails for forms already handled. Each form is therefore handed over once,
            // and a form that answer closes itself is not answered again on a later tick.
            HashSet<Form> seen = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Only visible modal forms are taken, so the main window and hidden forms are left
                // alone.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible && seen.Add(f)).ToList())
                {
                    if (f.GetType() == MessageText.DeclaringType)
                        texts.Add((string)MessageText.GetValue(f));
                    // A None result leaves closing to answer, for example through a deferred
                    // button click.
                    DialogResult result = answer == null ? DialogResult.OK : answer(f);
                    if (result != DialogResult.None)
                        f.DialogResult = result;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return texts;
        }

        private static void Pump(Func<bool> done)
        {
            // Pumps messages until done holds or 20 seconds pass, whichever comes first, and does
            // not report which ended the wait.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
                Application.DoEvents();
        }

        /// <summary>
        /// 文件对话框中填入文件名并按打开/保存
        /// </summary>
        private static DialogResult Choose(Form f, FileDialog dialog, string file)
        {
            ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = file;
            // Sets the file name through the dialog's private combo box, then clicks its open/save
            // button later through BeginInvoke, so the dialog's own loop runs the click. Returning
            // None tells Run not to set a result.
            f.BeginInvoke(new Action(((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick));
            return DialogResult.None;
        }

        private static DialogResult Trial(Form f)
        {
            if (!(f is FrmRegister2))
                return DialogResult.OK;
            // Only the register dialog gets Trial. Its button5 click is deferred, and any message
            // box it opens is answered OK on a later tick.
            f.BeginInvoke(new Action(Find<Button>(f, "button5").PerformClick));
            return DialogResult.None;
        }

        /// <summary>
        /// 与 Program.Main 一样打开 frmMainSAAS（未注册：注册对话框中按[试用]），机型取 systemNo；
        /// 调用前可改 ClsParameterControl 中的设置，首次运行写入新配置
        /// </summary>
        private static frmMainSAAS Open(string systemNo, Action settings = null, Func<Form, DialogResult> answer = null, Func<bool> until = null)
        {
            CoreTests.NewConfigPath();
            // The machine type and settings are set before the form exists, so the first run
            // writes them into the new config.
            ClsParameterControl.defaultSystemNo = systemNo;
            if (settings != null)
                settings();
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            frmMainSAAS form = new frmMainSAAS();
            // Show runs inside Run so the register dialog and start-up message boxes are answered.
            // until keeps pumping until a later dialog, such as the connection dialog, has
            // appeared.
            Run(() => { form.Show(); Pump(until ?? (() => true)); }, answer ?? Trial);
            Application.DoEvents();
            return form;
        }

        private static List<string> Log(Form form)
        {
            // The fourth column of each log row holds the message text.
            return Find<ListView>(form, "listView2").Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToList();
        }

        private static void Select(Form form, string page)
        {
            TabControl tabs = Find<TabControl>(form, "tabControl1");
            // Tabs are chosen by page name because page indexes differ between windows. DoEvents
            // runs the page's selection handlers.
            tabs.SelectedTab = tabs.TabPages[page];
            Application.DoEvents();
        }

        private static string HandheldDir()
        {
            string dir = Path.Combine(ClsGlobal.xmlConfigPath, "handheld");
            // Points the USB handheld at a folder inside the config folder, where the files it
            // receives can be checked.
            Environment.SetEnvironmentVariable("HANDHELD_USB_DIR", dir);
            return dir;
        }

        private static int FreePort()
        {
            // Binding to port 0 lets the system pick a free port; stopping the listener frees it
            // again for the form to listen on.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// 与 Program.Main 一样打开 frmMainSAAS（新配置、未注册）：注册对话框出现后按[试用]并关掉它的提示，
        /// 窗口以试用方式打开，Load 留下的页、按钮、列表和状态栏可见。
        /// </summary>
        [Fact]
        public void UnregisteredStartGoesThroughTrialIntoTheWindow()
        {
            using (frmMainSAAS form = Open(string.Empty))
            {
                Assert.True(form.Visible);
                Assert.True(File.Exists(ClsParameterControl.ConfigFile));
                TabControl tabs = Find<TabControl>(form, "tabControl1");
                // The unregistered SAAS window has no goods query tab, so the saved-data tab is
                // index 1 and setup is index 2.
                Assert.Equal(new[] { "tbpg1communication", "tbpg3SaveQuery", "tbpg4Setup" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                Assert.Equal("未注册!", Log(form)[0]);
                Assert.True(Find<Button>(form, "btnDown").Visible);
                Assert.True(Find<Button>(form, "btnStart").Visible && Find<Button>(form, "btnStart").Enabled);
                Assert.False(Find<Button>(form, "btnStop").Enabled);
                ComboBox type = Find<ComboBox>(form, "cmbPDType");
                ComboBox typeValue = Find<ComboBox>(form, "cmbPDTypeValue");
                Assert.Equal(ClsGlobal.defaultSystemNo, typeValue.Items[type.SelectedIndex]);
                StatusStrip status = Find<StatusStrip>(form, "statusStrip1");
                Assert.Equal(type.Text, status.Items["tsslPDType"].Text);
                Assert.StartsWith("  v", status.Items["toolStripStatusLabel4"].Text);

                tabs.SelectedIndex = 1;
                Application.DoEvents();
                Assert.True(Find<Button>(form, "btnSaveQuery").Visible);
                Assert.True(Find<Button>(form, "btnFileSetup").Visible);
                Assert.False(Find<Button>(form, "btnSaveWrite").Visible);
                Assert.False(Find<DataGridView>(form, "dgvSaveData").Columns["Discount"].Visible);
                tabs.SelectedIndex = 2;
                Application.DoEvents();
                // Which group shows depends on the selected type: index 3 or higher shows the WIFI
                // group, 1 or 2 the serial group, and 0 neither.
                bool wifi = type.SelectedIndex >= 3;
                Assert.Equal(wifi, Find<GroupBox>(form, "gpbWIFI").Visible);
                Assert.Equal(!wifi && type.SelectedIndex > 0, Find<GroupBox>(form, "gpbCom").Visible);
                Assert.False(Find<RadioButton>(form, "rbnSAAS").Visible);
                Assert.True(Find<RadioButton>(form, "rbnFile").Checked);
            }
        }

        /// <summary>
        /// WIFI 接收：开始后盘点机上传的记录存入本地库并列在日志中，停止后单号列表更新；
        /// 接收中关窗先停止接收再询问（取消则窗口留下）；端口被占时开始失败，窗口仍可再开始。
        /// </summary>
        [Fact]
        public void WifiReceiveStoresRecordsAndClosingStopsIt()
        {
            int port = FreePort();
            // The WIFI listener is set to loopback and the free port before the form opens, so the
            // first run saves them.
            using (frmMainSAAS form = Open("SAAS", () => { ClsParameterControl.defaultSocketIP = "127.0.0.1"; ClsParameterControl.defaultSocketPort = port; }))
            {
                Button start = Find<Button>(form, "btnStart"), stop = Find<Button>(form, "btnStop");
                start.PerformClick();
                Assert.True(stop.Enabled);
                // The payload is three leading bytes followed by 41 bytes of a sample record from
                // the comm tests, wrapped by WifiFrame.
                byte[] payload = new byte[] { 1, 3, 1 }.Concat(CommTests.Hex(CommTests.Record787).Skip(5).Take(41)).ToArray();
                // The upload runs on a pool thread while the UI thread pumps messages, so the form
                // can serve the connection while the client waits for the 8-byte reply.
                Task<byte[]> upload = Task.Run(() =>
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                        return CommTests.Exchange(client.GetStream(), CommTests.WifiFrame(1, 9, payload), 8);
                });
                Pump(() => upload.IsCompleted);
                // The second byte of the reply must be 0xFA.
                Assert.Equal(0xFA, upload.Result[1]);
                stop.PerformClick();
                DataTable saved = new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true);
                Assert.Equal("6901234567892", saved.Rows.Cast<DataRow>().Single()["Barcode"]);
                // The log text is matched exactly as the form writes it.
                Assert.Contains("WIIF已关闭", Log(form));

                start.PerformClick();
                // Closing while receiving asks once. Cancel keeps the window, and the button
                // states show that receiving had already stopped before the question.
                List<string> asked = Run(form.Close, f => DialogResult.Cancel);
                Assert.Equal(new[] { BRATENO.Properties.CommResource.rsCloseSystem }, asked);
                Assert.True(form.Visible && start.Enabled && !stop.Enabled);

                // Another listener holding the port makes the next start fail; the form logs the
                // error and Start stays usable.
                TcpListener taken = new TcpListener(IPAddress.Loopback, port);
                taken.Start();
                try
                {
                    start.PerformClick();
                    Assert.StartsWith("WIFI 监听打开出错", Log(form).Last());
                    Assert.True(start.Enabled && !stop.Enabled);
                }
                finally
                {
                    taken.Stop();
                    // The shared receive flag is cleared so that no listener thread keeps running
                    // into later tests.
                    ClsWIFIParent.threadrunflag = false;
                }
            }
        }

        /// <summary>
        /// 试用版不能用 433M 接收器接收
        /// </summary>
        [Fact]
        public void SerialReceiveIsRefusedInTrial()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                // X7 receives through the serial receiver. In trial, Start shows the refusal, and
                // the port stays closed.
                List<string> texts = Run(Find<Button>(form, "btnStart").PerformClick);
                Assert.Equal(new[] { "软件未注册，不能使用无线传输。请联系服务商购买版权并注册。" }, texts);
                Assert.False(Field<System.IO.Ports.SerialPort>(form, "serialPort1").IsOpen);
                Assert.False(Find<Button>(form, "btnStop").Enabled);
            }
        }

        /// <summary>
        /// 每小时的重开：timerReset 到时先停止再开始接收（试用版的开始照样被拒）
        /// </summary>
        [Fact]
        public void HourlyResetStopsAndStartsTheReceiveAgain()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Timer reset = Field<Timer>(form, "timerReset");
                // Calling the timer's protected OnTick raises Tick at once instead of waiting for
                // the interval.
                List<string> texts = Run(() => typeof(Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reset, new object[] { EventArgs.Empty }));
                string refused = "软件未注册，不能使用无线传输。请联系服务商购买版权并注册。";
                // The log then holds the start-up entry, the stop report and the start refusal, in
                // that order; only the refusal is a message box.
                Assert.Equal(new[] { "未注册!", "未接收到任何数据。", refused }, Log(form));
                Assert.Equal(new[] { refused }, texts);
            }
        }

        /// <summary>
        /// 接收器设置：没填机器号或接收器号、填的不是数字、打不开串口时提示；接收器的回答填入接收器号和已注册的机器列表
        /// </summary>
        [Fact]
        public void ReceiverAnswersFillTheReceiverNumberAndTerminalList()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Select(form, "tbpg4Setup");
                TextBox channel = Find<TextBox>(form, "txtbChannal");
                channel.Text = string.Empty;
                // An empty machine number and a non-numeric one give the same prompt.
                Assert.Equal(new[] { "请先输入机器号！" }, Run(Find<Button>(form, "btnRegister").PerformClick));
                channel.Text = "x";
                Assert.Equal(new[] { "请先输入机器号！" }, Run(Find<Button>(form, "btnRegister").PerformClick));
                Find<TextBox>(form, "txtbSystemNO").Text = "x";
                Assert.Equal(new[] { "请先输入接收器号！" }, Run(Find<Button>(form, "btnRegSystem").PerformClick));
                channel.Text = "3";
                Run(Find<Button>(form, "btnRegister").PerformClick);
                // A valid number passes the checks and reaches the port, which cannot be opened
                // here; only the log reports this.
                Assert.Equal("无法打开通讯端口！", Log(form).Last());

                MethodInfo receive = typeof(frmMainSAAS).GetMethod("receivedata", BindingFlags.NonPublic | BindingFlags.Instance);
                // Feeds a receiver answer to the private receivedata as if read from the port: the
                // bytes followed by 8 zero bytes, with the count of real bytes.
                Action<string> answer = hex => { byte[] b = CommTests.Hex(hex); receive.Invoke(form, new object[] { b.Concat(new byte[8]).ToArray(), b.Length }); };
                ListView terminals = Find<ListView>(form, "listView1");
                channel.Text = "0";
                // With machine number 0, this answer fills the terminal list with 3 and 7.
                answer("FD FC 03 03 07 00");
                Assert.Equal(new[] { "3", "7" }, terminals.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
                channel.Text = "9";
                answer("FD FC 03 03 07 09 00");
                channel.Text = "3";
                Find<RadioButton>(form, "rbnUnReg").Checked = true;
                // After answers for machine 9 and with the unregistered filter on, the list is
                // renumbered 1 and 2, holding terminals 7 and 9.
                answer("FD FC 04 07 09 00");
                Assert.Equal(new[] { "1 7", "2 9" }, terminals.Items.Cast<ListViewItem>().Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text));
                // This answer fills the receiver number field.
                answer("FD FC 01 00 19");
                Assert.Equal("25", Find<TextBox>(form, "txtbSystemNO").Text);
            }
        }

        /// <summary>
        /// 串口记录和 USB 记录的操作员长度超出了帧，解析失败，不保存
        /// </summary>
        [Fact]
        public void RecordsThatFailToParseAreNotStored()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                MethodInfo receive = typeof(frmMainSAAS).GetMethod("receivedata", BindingFlags.NonPublic | BindingFlags.Instance);
                // Each frame is passed with its full length; both must be rejected, and nothing
                // may be saved.
                foreach (byte[] frame in new[] { CommTests.MalformedRecord787(), CommTests.MalformedUsbRecord787() })
                    receive.Invoke(form, new object[] { frame, frame.Length });
                Assert.Empty(new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true).Rows);
            }
        }

        /// <summary>
        /// USB 发送：选[是]从本地库产生文件，下载设置中只选的几类资料送到盘点机；下载设置不按[确定]关闭则什么也不送
        /// </summary>
        [Fact]
        public void UsbSendsTheChosenMasterDataToTheHandheld()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                string dir = HandheldDir();
                // Master data rows go into the local tables that the send reads from.
                ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_GOODS (barcode,item_no,goodsname) values ('6901234567892','A01','Cola')");
                ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_Branch (code,cname) values ('01','Main')");
                ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_Vendor (code,cname) values ('V1','Vendor')");
                // Cancelling the download selection sends nothing: one message box appears and no
                // goods file is written.
                Assert.Single(Run(Find<Button>(form, "btnDown").PerformClick, f => f is FrmDownloadSelect ? DialogResult.Cancel : DialogResult.Yes));
                Assert.False(File.Exists(Path.Combine(dir, "GOODS.DLF")));
                List<string> texts = Run(Find<Button>(form, "btnDown").PerformClick, f =>
                {
                    if (f is FrmDownloadSelect)
                    {
                        ((FrmDownloadSelect)f).ckbVender.Checked = false;
                        f.BeginInvoke(new Action(Find<Button>(f, "button1").PerformClick));
                        return DialogResult.None;
                    }
                    return f.GetType() == MessageText.DeclaringType && ((string)MessageText.GetValue(f)).StartsWith("机器操作") ? DialogResult.Yes : DialogResult.OK;
                });
                Assert.Equal("发送档案到PDA全部完成。", texts.Last());
                // The goods and branch files reach the handheld folder; the unchecked vendor file
                // does not.
                Assert.True(File.Exists(Path.Combine(dir, "GOODS.DLF")));
                Assert.True(File.Exists(Path.Combine(dir, "v_QR_Branch.DLF")));
                Assert.False(File.Exists(Path.Combine(dir, "v_QR_Vendor.DLF")));
            }
        }

        /// <summary>
        /// 文档方式下选[否]：选中的商品文件导入本地库；选[取消]什么也不做
        /// </summary>
        [Fact]
        public void FileModeImportLoadsTheGoodsFile()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                string file = Path.Combine(ClsGlobal.xmlConfigPath, "goods.txt");
                // Two comma-separated goods lines for the goods import.
                File.WriteAllText(file, "6901234567892,A01,Cola\n6900000000011,A02,Tea\n");
                // Cancel on the first question leaves the database untouched.
                Run(Find<Button>(form, "btnDown").PerformClick, f => DialogResult.Cancel);
                // No on the message box takes the file route, and the open dialog is given the
                // goods file.
                Run(Find<Button>(form, "btnDown").PerformClick, f => f.GetType() == MessageText.DeclaringType ? DialogResult.No : Choose(f, Field<OpenFileDialog>(form, "ofdCommodity"), file));
                Assert.Equal("导入完成,共2条", Log(form).Last());
                // The second line's name is stored under its item number.
                Assert.Equal("Tea", ClsGlobal.objTempDataConnect.DataQuery("select goodsname from v_QR_GOODS where item_no='A02'").Rows[0][0]);
            }
        }

        /// <summary>
        /// 更新盘点机程序：选中的程序文件送到盘点机
        /// </summary>
        [Fact]
        public void ProgramFileGoesToTheHandheld()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                string dir = HandheldDir();
                string file = Path.Combine(ClsGlobal.xmlConfigPath, "update.bin");
                File.WriteAllText(file, "program");
                Select(form, "tbpg4Setup");
                // button4 on the setup tab opens ofdProgram. The chosen file is copied to the
                // handheld folder, and the command log gains a line naming it.
                Run(Find<Button>(form, "button4").PerformClick, f => Choose(f, Field<OpenFileDialog>(form, "ofdProgram"), file));
                Assert.Equal("program", File.ReadAllText(Path.Combine(dir, "update.bin")));
                Assert.Contains("update.bin 146", File.ReadAllText(Path.Combine(dir, "commands.log")));
            }
        }

        /// <summary>
        /// USB 接收：盘点机的记录存入本地库，单号列表更新
        /// </summary>
        [Fact]
        public void UsbUploadStoresTheHandheldRecords()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                HandheldDir();
                string records = Path.Combine(ClsGlobal.xmlConfigPath, "records.txt");
                // Two comma-separated records, each ending in a bill number that later appears in
                // the bill list.
                File.WriteAllText(records, "6901234567892,5,12.34,2,1,PD001\n6900000000011,1.5,3,0,2,PD002\n");
                Environment.SetEnvironmentVariable("HANDHELD_USB_RECORDS", records);
                Find<Button>(form, "btnUp").PerformClick();
                Assert.Equal("接收完成，共接收数据2条;上传出错0条", Log(form).Last());
                // Both rows are stored with Port set to USB.
                Assert.Equal(2, new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true).Select("Port='USB'").Length);
                Assert.Contains("PD002", Find<ComboBox>(form, "cmbBillNo").Items.Cast<string>());
            }
        }

        /// <summary>
        /// 采集数据：各条件查询、按条件删除（确认后）、导出前须先查询、导出到剪贴板；
        /// 切到本页时（有数据库连接）单号列表更新
        /// </summary>
        [Fact]
        public void SavedScansAreFilteredDeletedAndExported()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Select(form, "tbpg3SaveQuery");
                // Exporting before any query only logs a prompt.
                Find<Button>(form, "btnSaveExport").PerformClick();
                Assert.Equal("请先查询!", Log(form).Last());
                ClsDataOPJointControl op = new ClsDataOPJointControl();
                op.insertScanInfo(new ClsScanInfo { nOriginType = 2, cBarcode = "6901", cSelfID = "A01", cBill = "PD1", dtReceive = new DateTime(2024, 1, 5), bUseFlag = "N" }, true);
                op.insertScanInfo(new ClsScanInfo { nOriginType = 0, cBarcode = "6902", cBill = "RK1", dtReceive = new DateTime(2024, 1, 9), bUseFlag = "Y" }, true);
                Select(form, "tbpg1communication");
                // The bill list refreshes on entering the page only when a database connection
                // object is set, so one is set just for the switch and then cleared.
                ClsGlobal.objDataConnect = new ClsDataConnect(null);
                Select(form, "tbpg3SaveQuery");
                ClsGlobal.objDataConnect = null;
                ComboBox bills = Find<ComboBox>(form, "cmbBillNo");
                Assert.Contains("RK1", bills.Items.Cast<string>());

                DataGridView grid = Find<DataGridView>(form, "dgvSaveData");
                Button query = Find<Button>(form, "btnSaveQuery");
                // Presses Query and returns the barcodes shown, in grid order.
                Func<IEnumerable<string>> shown = () => { query.PerformClick(); return grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["cBarcode"].Value); };
                Assert.Equal(new[] { "6901", "6902" }, shown());
                Assert.Equal("盘点", grid.Rows[0].Cells["DataFlag"].Value);
                // Bill type index 3 keeps only the record with origin type 2.
                Find<ComboBox>(form, "cmbBillType").SelectedIndex = 3;
                Assert.Equal(new[] { "6901" }, shown());
                Find<ComboBox>(form, "cmbBillType").SelectedIndex = 0;
                bills.SelectedItem = "RK1";
                Assert.Equal(new[] { "6902" }, shown());
                bills.SelectedIndex = 0;
                Find<TextBox>(form, "txtbSaveCode").Text = "A01";
                Assert.Equal(new[] { "6901" }, shown());
                Find<TextBox>(form, "txtbSaveCode").Text = string.Empty;
                Find<CheckBox>(form, "ckbFrom").Checked = true;
                // With the from-date on, only the later record remains.
                Find<DateTimePicker>(form, "dtpFrom").Value = new DateTime(2024, 1, 6);
                Assert.Equal(new[] { "6902" }, shown());
                Find<CheckBox>(form, "ckbFrom").Checked = false;
                // Use-flag index 2 keeps only the record flagged N.
                Find<ComboBox>(form, "cmbUseFlag").SelectedIndex = 2;
                Assert.Equal(new[] { "6901" }, shown());

                // Delete asks first. Cancel keeps both rows; OK deletes only the rows matching the
                // current filter, here 6901.
                Run(Find<Button>(form, "btnSaveDelete").PerformClick, f => DialogResult.Cancel);
                Assert.Equal(2, op.getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Count);
                Run(Find<Button>(form, "btnSaveDelete").PerformClick);
                Assert.Equal("6902", op.getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Cast<DataRow>().Single()["Barcode"]);

                Find<ComboBox>(form, "cmbUseFlag").SelectedIndex = 0;
                query.PerformClick();
                // The export key is FILEEXPORT plus OUT. Setting clipboard output makes the export
                // put the queried rows on the clipboard.
                new ClsFileFormatControl().updateFileFormatValue(ClsFileFormatControl.FILEEXPORT + "OUT", ClsFileFormatControl.FILETYPE, ClsFileFormatControl.FILETYPECLIPBOARD);
                Find<Button>(form, "btnSaveExport").PerformClick();
                Assert.Contains("6902", Clipboard.GetText());
            }
        }

        /// <summary>
        /// 数据库方式：启动时连不上数据库，取消连接对话框后“数据库”一项标红待重选；写入数据库停在连接失败的提示
        /// </summary>
        [Fact]
        public void DatabaseModeStopsAtTheConnectionMessage()
        {
            bool asked = false;
            // Cancels the connection dialog and records that it appeared, so Open keeps pumping
            // until it has.
            Func<Form, DialogResult> answer = f =>
            {
                asked |= f is FrmDBConnect2;
                return f is FrmDBConnect2 ? DialogResult.Cancel : Trial(f);
            };
            using (frmMainSAAS form = Open("X7", () => ClsParameterControl.isInsertDB = true, answer, () => asked))
            {
                RadioButton database = Find<RadioButton>(form, "rbnSQL");
                Assert.False(database.Checked);
                // The database option stays unchecked and is shown in red so it can be chosen
                // again.
                Assert.Equal(System.Drawing.Color.Red, database.ForeColor);
                Select(form, "tbpg3SaveQuery");
                Find<Button>(form, "btnSaveWrite").PerformClick();
                Assert.Equal("连接数据库失败,请检查数据库连接设置!", Log(form).Last());
            }
        }

        /// <summary>
        /// 系统设置：IP 不对时不保存；保存的设置在新打开的窗口中回来；存的分隔符不在列表中时用默认值，照样能保存
        /// </summary>
        [Fact]
        public void SettingsAreSavedAndComeBack()
        {
            // A stored separator that is not among the list entries must not stop loading or
            // saving.
            using (frmMainSAAS form = Open("SAAS", () => ClsParameterControl.defaultBarcodeSeparate = "x"))
            {
                Select(form, "tbpg4Setup");
                ComboBox ip = Find<ComboBox>(form, "cmbIP");
                // An IP with only three parts is refused with a message, and nothing is saved.
                ip.Text = "1.2.3";
                Assert.Equal(new[] { "IP格式不符，请重新录入或者选择!" }, Run(Find<Button>(form, "btnSetupSave").PerformClick));
                ip.Text = "127.0.0.1";
                Find<TextBox>(form, "txtbPort").Text = "2345";
                Find<ComboBox>(form, "cmbBarcodeBetweenSeparate").SelectedIndex = 3;
                Assert.Empty(Run(Find<Button>(form, "btnSetupSave").PerformClick));
                Assert.Equal("保存成功", Log(form).Last());
            }
            // Reset in memory and then reloaded from the config, so the asserts read what was
            // saved; separator entry 3 is stored as SEPARATERRETURN.
            ClsParameterControl.defaultSocketPort = 0;
            ClsParameterControl.Freshvalues();
            Assert.Equal(2345, ClsParameterControl.defaultSocketPort);
            Assert.Equal(ClsFileFormatControl.SEPARATERRETURN, ClsParameterControl.defaultBarcodeSeparate);
            // A new window on the same config, opened without Open, so it starts from the saved
            // values; type SAAS shows as SAAS8.
            using (frmMainSAAS form = new frmMainSAAS())
            {
                Run(form.Show, Trial);
                Assert.Equal("2345", Find<TextBox>(form, "txtbPort").Text);
                Assert.Equal("127.0.0.1", Find<ComboBox>(form, "cmbIP").Text);
                Assert.Equal(3, Find<ComboBox>(form, "cmbBarcodeBetweenSeparate").SelectedIndex);
                Assert.Equal("SAAS8", Find<ComboBox>(form, "cmbPDType").Text);
            }
        }

        /// <summary>
        /// 启动后最小化到托盘，双击托盘图标恢复窗口
        /// </summary>
        [Fact]
        public void AutoStartGoesToTheTrayAndComesBack()
        {
            using (frmMainSAAS form = Open("X7", () => ClsParameterControl.isAutoRunOnStart = true))
            {
                NotifyIcon tray = Field<NotifyIcon>(form, "notifyIcon1");
                Assert.False(form.Visible);
                Assert.True(tray.Visible);
                // OnDoubleClick is protected, so it is called through reflection to act as a
                // double-click on the tray icon.
                typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tray, new object[] { EventArgs.Empty });
                Assert.True(form.Visible);
                Assert.False(tray.Visible);
            }
        }

        /// <summary>
        /// 数据库设置：按钮打开数据库页，保存连接设置，测试连接报告失败；“数据库”一项打开连接对话框，确认后连的是刚填的连接
        /// </summary>
        [Fact]
        public void DatabaseSetupPageAndConnectionDialog()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Select(form, "tbpg3SaveQuery");
                Find<Button>(form, "btnSetDBString").PerformClick();
                // The database page is read from its private field; the button makes it the
                // selected tab.
                Assert.Same(Field<TabPage>(form, "tbpg5SQLSetup"), Find<TabControl>(form, "tabControl1").SelectedTab);
                Find<TextBox>(form, "txtbServer").Text = "db1";
                Find<Button>(form, "btnDBSetupSave").PerformClick();
                // Cleared and reloaded, to show the server name was saved.
                ClsParameterControl.connectionsoftIP = string.Empty;
                ClsParameterControl.Freshvalues();
                Assert.Equal("db1", ClsParameterControl.connectionsoftIP);
                // No database runs here, so the test reports a failure in its single message box.
                Assert.StartsWith("测试失败", Run(Find<Button>(form, "btnDBSetupTest").PerformClick).Single());

                Select(form, "tbpg4Setup");
                Run(Find<RadioButton>(form, "rbnSQL").PerformClick, f =>
                {
                    FrmDBConnect2 dialog = f as FrmDBConnect2;
                    if (dialog == null) return DialogResult.OK;
                    dialog.txtbServer.Text = "127.0.0.1";
                    dialog.txtbUser.Text = "sa";
                    dialog.cmbDBname.Text = "shopdb";
                    // The fields are filled and OK is pressed later through BeginInvoke. getDBcon
                    // then returns a string built from those fields.
                    f.BeginInvoke(new Action(Find<Button>(f, "btnOK").PerformClick));
                    return DialogResult.None;
                });
                Assert.Contains("Data Source = 127.0.0.1;User ID=sa;Initial Catalog=shopdb", form.getDBcon());
            }
        }

        /// <summary>
        /// 文件格式设置：“文档”一项打开商品导入格式，“导出格式设置”打开导出格式
        /// </summary>
        [Fact]
        public void FileFormatDialogOpensFromBothButtons()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                List<int> formats = new List<int>();
                // Each format dialog records its format type index and is then cancelled.
                Func<Form, DialogResult> read = f => { formats.Add(Find<ComboBox>(f, "cmbFormatType").SelectedIndex); return DialogResult.Cancel; };
                Select(form, "tbpg4Setup");
                Run(Find<RadioButton>(form, "rbnFile").PerformClick, read);
                Select(form, "tbpg3SaveQuery");
                Run(Find<Button>(form, "btnFileSetup").PerformClick, read);
                // The file option opens format type 2, and the export format button opens type 0.
                Assert.Equal(new[] { 2, 0 }, formats);
            }
        }

        /// <summary>
        /// 日志列表：保存为以分号分隔的文本文件，清除后为空
        /// </summary>
        [Fact]
        public void LogListIsSavedAndCleared()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Field<ToolStripMenuItem>(form, "tsmiSave").PerformClick();
                // The save writes one file ending in listview.txt into the config folder: a header
                // row, then one semicolon-separated row per log entry.
                string[] lines = File.ReadAllLines(Directory.GetFiles(ClsGlobal.xmlConfigPath, "*listview.txt").Single());
                Assert.StartsWith("序号;类型;编码;条码", lines[0]);
                Assert.StartsWith("0;;;未注册!;", lines[1]);
                Field<ToolStripMenuItem>(form, "clearToolStripMenuItem").PerformClick();
                Assert.Empty(Log(form));
            }
        }

        /// <summary>
        /// 更新电脑程序：服务器上没有版本文件时报告下载出错，版本不比本机新时报告没有更新，新版的程序文件下载不到时报告下载出错
        /// </summary>
        [Fact]
        public void UpdateCheckAsksTheServer()
        {
            using (frmMainSAAS form = Open("X7"))
            {
                Select(form, "tbpg4Setup");
                Button update = Find<Button>(form, "btnupdateProgram");
                ToolStripItem status = Find<StatusStrip>(form, "statusStrip1").Items["toolStripStatusLabel3"];
                string served = Path.Combine(server.Folder, "Version.txt");
                try
                {
                    // Nothing is served yet, so the version download fails.
                    update.PerformClick();
                    Assert.Equal("从网络下载文件出错,请检查.", status.Text);
                    // Serving the window's own version reports that there is no update.
                    File.WriteAllText(served, "appfilenames=BRATENO.exe\r\nappexe=" + form.AssemblyVersion + "\r\n");
                    update.PerformClick();
                    Assert.Equal("网络程序没有更新.", status.Text);
                    // a newer version whose program file is not served: the update stops there
                    File.WriteAllText(served, "appfilenames=BRATENO.exe\r\nappexe=9.9.9.9\r\n");
                    update.PerformClick();
                    Assert.Equal("从网络下载文件出错,请检查.", status.Text);
                }
                finally
                {
                    // Removes the served and local version files and the tmp folder beside the
                    // program, so a later run starts without them.
                    File.Delete(served);
                    File.Delete(Application.StartupPath + "/Version.txt");
                    Directory.Delete(Application.StartupPath + "/tmp");
                }
            }
        }
    }
}
