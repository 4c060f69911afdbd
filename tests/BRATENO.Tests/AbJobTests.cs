using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Xunit;

namespace BRATENO.Tests
{
    /// <summary>
    /// The jobs of frmMainAB, each run through the handlers of the loaded window.
    /// </summary>
    public class AbJobTests
    {
        /// <summary>
        /// Opens the window on a fresh config holding the given model and settings, as Program.Main does.
        /// </summary>
        private static frmMainAB Open(string systemNo, Action settings = null)
        {
            CoreTests.NewConfigPath();
            ClsGlobal.objDataConnect = null;
            ClsParameterControl.defaultSystemNo = systemNo;
            if (settings != null) settings();
            ClsParameterControl.Savevalues();
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            frmMainAB form = new frmMainAB();
            form.Show();
            return form;
        }

        private static object Call(frmMainAB form, string method, params object[] args)
        {
            return typeof(frmMainAB).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// A button's or menu's handler, called as its click calls it.
        /// </summary>
        private static void Click(frmMainAB form, string handler)
        {
            Call(form, handler, form, EventArgs.Empty);
        }

        private static T Get<T>(frmMainAB form, string field)
        {
            return (T)typeof(frmMainAB).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static List<string> Log(frmMainAB form)
        {
            return Get<ListView>(form, "listView2").Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToList();
        }

        private static DataTable Saved()
        {
            return new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true);
        }

        private static IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control c)
        {
            foreach (System.Windows.Forms.Control x in c.Controls)
            {
                yield return x;
                foreach (System.Windows.Forms.Control y in All(x))
                    yield return y;
            }
        }

        /// <summary>
        /// Answers the file dialogs in turn: a file name is typed and taken, null cancels.
        /// </summary>
        internal static Action<Form> Files(params string[] files)
        {
            Queue<string> queue = new Queue<string>(files);
            HashSet<Form> done = new HashSet<Form>();
            return f =>
            {
                if (f.GetType().Name != "DialogForm" || !done.Add(f)) return;
                string file = queue.Dequeue();
                if (file != null)
                    All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                Button button = (Button)(file != null ? f.AcceptButton : f.CancelButton);
                f.BeginInvoke(new Action(button.PerformClick));
            };
        }

        /// <summary>
        /// A folder the USB library stand-in plays the handheld in (null: no handheld on the cable),
        /// with two scan records for it to upload.
        /// </summary>
        private static string Handheld(bool connected)
        {
            string dir = Path.Combine(ClsGlobal.xmlConfigPath, "handheld");
            string records = Path.Combine(ClsGlobal.xmlConfigPath, "records.txt");
            File.WriteAllLines(records, new[] { "6901234567892,5,12.34,2,1,PD001", "6923450657713,12,8.5,1,1,CK002" });
            Environment.SetEnvironmentVariable("HANDHELD_USB_DIR", connected ? dir : null);
            Environment.SetEnvironmentVariable("HANDHELD_USB_RECORDS", records);
            return dir;
        }

        /// <summary>
        /// USB upload: without a handheld the connection fails, with one its records are listed and stored.
        /// </summary>
        [Fact]
        public void UsbUploadStoresTheHandheldsRecords()
        {
            using (frmMainAB form = Open("X7"))
            {
                Handheld(false);
                Click(form, "btnUp_Click");
                Assert.Equal(BRATENO.Properties.Resources.rsOpenUSBFail, Log(form).Last());
                Handheld(true);
                Click(form, "btnUp_Click");
                Assert.Equal("接收完成，共接收数据2条;上传出错0条", Log(form).Last());
                Assert.Equal(new[] { "6901234567892", "6923450657713" }, Saved().Rows.Cast<DataRow>().Select(r => r["Barcode"]));
            }
        }

        /// <summary>
        /// File mode's download button: [No] imports a goods file (nothing when no file is chosen),
        /// [Yes] sends the goods files of the types picked in FrmDownloadSelect to the handheld.
        /// </summary>
        [Fact]
        public void DownloadButtonImportsAGoodsFileOrSendsTheChosenTypes()
        {
            using (frmMainAB form = Open("X7"))
            {
                string goods = Path.Combine(ClsGlobal.xmlConfigPath, "goods.txt");
                File.WriteAllLines(goods, new[] { "6901234567892,A01,可乐,330ml,瓶,1.5,2.5,2.3,5", "6923450657713,B07,饼干,500g,包,3,5,4.5,20" });
                DialogTests.Answer(() => Click(form, "btnDown_Click"), Files(null, goods), DialogResult.No);
                Assert.DoesNotContain(BRATENO.Properties.Resources.rsImportStart, Log(form));
                DialogTests.Answer(() => Click(form, "btnDown_Click"), Files(goods), DialogResult.No);
                Assert.Equal("导入完成,共2条", Log(form).Last());

                string dir = Handheld(true);
                List<string> boxes = DialogTests.Answer(() => Click(form, "btnDown_Click"), f =>
                {
                    FrmDownloadSelect select = f as FrmDownloadSelect;
                    if (select == null || !select.ckbUser.Checked) return;
                    foreach (CheckBox c in new[] { select.ckbBills, select.ckbVender, select.ckbCustomer, select.ckbStock, select.ckbUser })
                        c.Checked = false;
                    f.BeginInvoke(new Action(f.Close));
                }, DialogResult.Yes);
                Assert.Equal(new[] { "发送档案到PDA全部完成。" }, boxes.Skip(1));
                Assert.Contains("6901234567892", File.ReadAllText(Path.Combine(dir, "GOODS.DLF")));
                Assert.Equal(new[] { "1", "4" }, File.ReadAllLines(Path.Combine(dir, "commands.log")).Select(l => l.Split(' ').Last()));
            }
        }

        /// <summary>
        /// Settings tab: the model reshapes the window, a malformed IP is refused, the saved settings
        /// come back in a new window.
        /// </summary>
        [Fact]
        public void SettingsAreSavedReloadedAndTheModelReshapesTheWindow()
        {
            using (frmMainAB form = Open("X7"))
            {
                Get<TabControl>(form, "tabControl1").SelectedIndex = 3;
                Get<ComboBox>(form, "cmbPDType").SelectedIndex = 4;
                Assert.True(Get<GroupBox>(form, "gpbWIFI").Visible && Get<Panel>(form, "pnlCursor").Visible);
                Assert.False(Get<GroupBox>(form, "gpbCom").Visible);

                Get<ComboBox>(form, "cmbIP").Text = "127.0.0.x";
                Assert.Equal(new[] { "IP格式不符，请重新录入或者选择!" }, DialogTests.Answer(() => Click(form, "btnSetupSave_Click")));
                ClsParameterControl.Freshvalues();
                Assert.Equal("X7", ClsParameterControl.defaultSystemNo);

                Get<ComboBox>(form, "cmbIP").Text = "127.0.0.1";
                Get<TextBox>(form, "txtbPort").Text = "x";
                Get<CheckBox>(form, "ckbisAutoRunOnStart").Checked = true;
                Get<CheckBox>(form, "ckbisOutputCursorKey").Checked = true;
                Get<ComboBox>(form, "cmbBarcodeBetweenSeparate").SelectedIndex = 2;
                Get<TextBox>(form, "txtbQueryChannal").Text = "3";
                Click(form, "btnSetupSave_Click");
                Assert.Equal("保存成功", Log(form).Last());
                Assert.Equal("2137", Get<TextBox>(form, "txtbPort").Text);
            }
            using (frmMainAB form = new frmMainAB())
            {
                form.Show();
                Assert.Equal("超强WIFI版", Get<ComboBox>(form, "cmbPDType").Text);
                Assert.Equal("WIFI传输", Get<Label>(form, "lblwireless").Text);
                Assert.Equal("127.0.0.1", Get<ComboBox>(form, "cmbIP").Text);
                Assert.True(Get<CheckBox>(form, "ckbisAutoRunOnStart").Checked && Get<CheckBox>(form, "ckbisOutputCursorKey").Checked);
                Assert.Equal(";", ClsGlobal.defaultBarcodeBetweenSeparate);
                Assert.Equal("3", Get<ComboBox>(form, "cmbChannel").Text);
            }
        }

        /// <summary>
        /// WIFI: auto start opens the TCP server, an uploaded record is listed, stop commits it into the store.
        /// </summary>
        [Fact]
        public void WifiAutoStartListsUploadedRecordsAndStopStoresThem()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (frmMainAB form = Open("SUPERWIFI", () =>
            {
                ClsParameterControl.defaultSocketIP = "127.0.0.1";
                ClsParameterControl.defaultSocketPort = port;
                ClsParameterControl.isAutoRunOnStart = true;
            }))
            {
                Call(form, "timerAuto_Tick", null, EventArgs.Empty);
                Assert.True(Get<Button>(form, "btnStop").Enabled);
                byte[] payload = new byte[] { 1, 3, 1 }.Concat(CommTests.Hex(CommTests.Record787).Skip(5).Take(41)).ToArray();
                byte[] reply = null;
                Thread handheld = new Thread(() =>
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                        reply = CommTests.Exchange(client.GetStream(), CommTests.WifiFrame(1, 5, payload), 8);
                });
                handheld.Start();
                while (handheld.IsAlive)
                    Application.DoEvents();
                Assert.Equal(0xFD, reply[0]);
                Assert.Contains("6901234567892", Log(form));

                Assert.Equal(new[] { BRATENO.Properties.Resources.rsCloseWIFI }, DialogTests.Answer(() => Click(form, "btnStop_Click")));
                Assert.True(Get<Button>(form, "btnStart").Enabled);
                Assert.Equal("6901234567892", Saved().Rows.Cast<DataRow>().Single()["Barcode"]);
            }
        }

        /// <summary>
        /// 433M receiver: the port settings Mono lacks are skipped, the open answer and a record are taken
        /// in, the hourly timerReset stops and starts the receiver again.
        /// </summary>
        [Fact]
        public void SerialRecordsAreListedStoredAndTheReceiverRestartsHourly()
        {
            using (frmMainAB form = Open("X7"))
            {
                ComboBox port = Get<ComboBox>(form, "cmbdefaultComPort");
                port.SelectedIndex = port.Items.Add("/dev/ttyS99");
                Call(form, "InitializeSerialPort");
                Assert.Equal("/dev/ttyS99", Get<System.IO.Ports.SerialPort>(form, "serialPort1").PortName);
                Call(form, "receivedata", CommTests.Hex("FD FC FF"), 3);
                Assert.Equal(1, Get<int>(form, "m_nStartFlag"));
                byte[] frame = CommTests.Hex(CommTests.Record787);
                Call(form, "receivedata", frame, frame.Length);
                Assert.Contains("6901234567892", Log(form));
                Assert.Equal(1, Saved().Rows.Count);

                System.Windows.Forms.Timer reset = Get<System.Windows.Forms.Timer>(form, "timerReset");
                List<string> boxes = DialogTests.Answer(() => typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reset, new object[] { EventArgs.Empty }));
                Assert.StartsWith("接收完成，共接收数据1条", Log(form).Last());
                Assert.StartsWith(BRATENO.Properties.Resources.rsOpenComError, boxes.Single());
            }
        }
    }
}
