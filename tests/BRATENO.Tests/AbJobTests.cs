/*
 * Runs each job of frmMainAB in a loaded window by calling its private handlers and fields through
 * reflection, then checks the window's log list, its grids, the dialogs shown and the stored
 * scans. Open builds each window from settings written to a fresh config, so every test starts
 * from saved values rather than from fields set on the form. Files and Once return per-form
 * callbacks that answer file dialogs and typed dialogs one time each; they are passed to
 * DialogTests.Answer together with the action that opens the dialogs. Settings in
 * ClsParameterControl and ClsGlobal are static and shared, and so are the environment variables
 * Handheld sets, so each test sets what it needs before it opens a window or clicks.
 */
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
using Boundary.EAI;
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
            // The config is made fresh first, so the settings that Savevalues writes below start
            // from that config and not from what an earlier test saved.
            CoreTests.NewConfigPath();
            // The shared connection object is static, so it is cleared here; otherwise the new
            // window could pick up a connection left by the previous test.
            ClsGlobal.objDataConnect = null;
            // The model is set before the settings callback runs, so a test can override other
            // values on top of it; Savevalues then writes both.
            ClsParameterControl.defaultSystemNo = systemNo;
            if (settings != null) settings();
            // Savevalues must come before the form is built.
            // SettingsAreSavedReloadedAndTheModelReshapesTheWindow opens a second window without
            // Open and still expects the saved model, IP and channel, so the form takes its
            // settings from what is saved.
            ClsParameterControl.Savevalues();
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            frmMainAB form = new frmMainAB();
            // Show raises Load, so the controls, lists and timers a handler reads are set up
            // before any test calls the handler.
            form.Show();
            return form;
        }

        private static object Call(frmMainAB form, string method, params object[] args)
        {
            // NonPublic | Instance is what reaches private handlers. A misspelt name makes
            // GetMethod return null, and the call then throws. An exception thrown inside the
            // handler reaches the test wrapped in TargetInvocationException.
            return typeof(frmMainAB).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// A button's or menu's handler, called as its click calls it.
        /// </summary>
        private static void Click(frmMainAB form, string handler)
        {
            // The form is passed as sender with EventArgs.Empty, which fits the (object,
            // EventArgs) signature every click handler here has.
            Call(form, handler, form, EventArgs.Empty);
        }

        private static T Get<T>(frmMainAB form, string field)
        {
            // The cast unboxes value-type fields too, as with Get<int> on m_nStartFlag. A wrong T
            // throws InvalidCastException rather than returning a default.
            return (T)typeof(frmMainAB).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private static List<string> Log(frmMainAB form)
        {
            // Only sub-item 3 of each row is read. The saved log's header is 序号;类型;编码;条码;…, and a
            // message such as 还未注册频道号 lands in that fourth column, as the line "0;;;还未注册频道号;"
            // shows.
            return Get<ListView>(form, "listView2").Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text).ToList();
        }

        private static DataTable Saved()
        {
            // The arguments stay the same on every call, and the tests compare whole row sets
            // against them: two scans on channels 1 and 2 both come back, so these arguments must
            // not narrow the result.
            return new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true);
        }

        private static IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control c)
        {
            // Walks the control tree depth-first and lazily, yielding each parent before its
            // children, so controls nested in panels or group boxes are found too.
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
            // File names are used in the order the dialogs appear, one per dialog; a dialog that
            // comes after the queue is empty makes Dequeue throw.
            Queue<string> queue = new Queue<string>(files);
            // The callback can be called more than once for the same open dialog, so the set makes
            // sure each dialog takes exactly one file from the queue.
            HashSet<Form> done = new HashSet<Form>();
            return f =>
            {
                // Only forms whose runtime type is named DialogForm count; matching by name avoids
                // referring to that type directly. Add returns false for a dialog already
                // answered.
                if (f.GetType().Name != "DialogForm" || !done.Add(f)) return;
                string file = queue.Dequeue();
                if (file != null)
                    All(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                // null picks the cancel button. Files(null, goods) therefore cancels the first
                // dialog and accepts goods.txt in the second.
                Button button = (Button)(file != null ? f.AcceptButton : f.CancelButton);
                // The click is posted with BeginInvoke instead of being performed at once, so it
                // runs from the message queue after this callback returns.
                f.BeginInvoke(new Action(button.PerformClick));
            };
        }

        /// <summary>
        /// A folder the USB library stand-in plays the handheld in (null: no handheld on the cable),
        /// with two scan records for it to upload.
        /// </summary>
        private static string Handheld(bool connected)
        {
            // The folder lives under the test's config path, so each fresh config gets its own
            // handheld folder.
            string dir = Path.Combine(ClsGlobal.xmlConfigPath, "handheld");
            string records = Path.Combine(ClsGlobal.xmlConfigPath, "records.txt");
            // Two records, one per line; the first field of each is the barcode that the USB
            // upload test later finds in the store.
            File.WriteAllLines(records, new[] { "6901234567892,5,12.34,2,1,PD001", "6923450657713,12,8.5,1,1,CK002" });
            // Setting the variable to null removes it, and that is how Handheld(false) leaves no
            // handheld on the cable.
            Environment.SetEnvironmentVariable("HANDHELD_USB_DIR", connected ? dir : null);
            Environment.SetEnvironmentVariable("HANDHELD_USB_RECORDS", records);
            // The folder is returned even when nothing is connected, so callers can check for
            // files that must not appear there.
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
                // With no handheld, the first click has to end at the USB open failure message.
                Handheld(false);
                Click(form, "btnUp_Click");
                Assert.Equal(BRATENO.Properties.Resources.rsOpenUSBFail, Log(form).Last());
                Handheld(true);
                Click(form, "btnUp_Click");
                // The count 2 matches the two lines Handheld wrote, and no record fails.
                Assert.Equal("接收完成，共接收数据2条;上传出错0条", Log(form).Last());
                Assert.Equal(new[] { "6901234567892", "6923450657713" }, Saved().Rows.Cast<DataRow>().Select(r => r["Barcode"]));
            }
        }

        /// <summary>
        /// A goods download from the shop database first asks for the category filter (FrmInputText);
        /// here the files then fail at the missing connection.
        /// </summary>
        [Fact]
        public void DatabaseGoodsDownloadAsksForTheCategoryFilter()
        {
            // With isSelectDataonDown saved as true, DownloadGoods opens FrmInputText before it
            // writes any file.
            using (frmMainAB form = Open("X7", () => ClsParameterControl.isSelectDataonDown = true))
            {
                // The filter 01 is typed and the brand radio chosen, then button4 confirms the
                // dialog.
                DialogTests.Answer(() => Call(form, "DownloadGoods", false, true, true), Once<FrmInputText>(f =>
                {
                    Find<TextBox>(f, "textBox1").Text = "01";
                    Find<RadioButton>(f, "rbnBrandno").Checked = true;
                }, "button4"));
                Assert.Equal("01", ClsGlobal.SelectDataTypeValue);
                // Picking rbnBrandno gives SelectDataType 3, stored next to the typed value 01.
                Assert.Equal(3, ClsGlobal.SelectDataType);
                Assert.Equal(BRATENO.Properties.Resources.rsCreateFileError, Log(form).Last());
                // SelectDataTypeValue is static, so it is reset here or later downloads would
                // still filter on 01.
                ClsGlobal.SelectDataTypeValue = string.Empty;
            }
        }

        /// <summary>
        /// File mode's download button: [No] imports a goods file (nothing when no file is chosen),
        /// [Yes] sends the goods files of the types picked in FrmDownloadSelect to the handheld
        /// (nothing when that dialog is closed without [确定]).
        /// </summary>
        [Fact]
        public void DownloadButtonImportsAGoodsFileOrSendsTheChosenTypes()
        {
            using (frmMainAB form = Open("X7"))
            {
                string goods = Path.Combine(ClsGlobal.xmlConfigPath, "goods.txt");
                // Two goods lines, which is why the completed import below reports 共2条.
                File.WriteAllLines(goods, new[] { "6901234567892,A01,可乐,330ml,瓶,1.5,2.5,2.3,5", "6923450657713,B07,饼干,500g,包,3,5,4.5,20" });
                // The dialog result No answers the question the button asks and chooses import.
                // The first file dialog is cancelled, so no import may start.
                DialogTests.Answer(() => Click(form, "btnDown_Click"), Files(null, goods), DialogResult.No);
                Assert.DoesNotContain(BRATENO.Properties.Resources.rsImportStart, Log(form));
                // The second pass accepts goods.txt, and the last log line reports the two
                // imported rows.
                DialogTests.Answer(() => Click(form, "btnDown_Click"), Files(goods), DialogResult.No);
                Assert.Equal("导入完成,共2条", Log(form).Last());

                string dir = Handheld(true);
                // FrmDownloadSelect is closed without 确定, so the only dialog text is the first
                // question and nothing is sent: commands.log must not exist.
                Assert.Single(DialogTests.Answer(() => Click(form, "btnDown_Click"), Once<FrmDownloadSelect>(), DialogResult.Yes));
                Assert.False(File.Exists(Path.Combine(dir, "commands.log")));
                // The callback acts only while ckbUser is still checked. After it clears the five
                // boxes, later calls for the same dialog return early, so 确定 is clicked once, with
                // the boxes left unticked still chosen.
                List<string> boxes = DialogTests.Answer(() => Click(form, "btnDown_Click"), f =>
                {
                    FrmDownloadSelect select = f as FrmDownloadSelect;
                    if (select == null || !select.ckbUser.Checked) return;
                    foreach (CheckBox c in new[] { select.ckbBills, select.ckbVender, select.ckbCustomer, select.ckbStock, select.ckbUser })
                        c.Checked = false;
                    f.BeginInvoke(new Action(Find<Button>(f, "button1").PerformClick));
                }, DialogResult.Yes);
                // The first text is the Yes/No question, so it is skipped, and the rest must be
                // the single completion message.
                Assert.Equal(new[] { "发送档案到PDA全部完成。" }, boxes.Skip(1));
                Assert.Contains("6901234567892", File.ReadAllText(Path.Combine(dir, "GOODS.DLF")));
                // The last space-separated word of each commands.log line is compared, here 1 and
                // then 4.
                Assert.Equal(new[] { "1", "4" }, File.ReadAllLines(Path.Combine(dir, "commands.log")).Select(l => l.Split(' ').Last()));
            }
        }

        private static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control
        {
            // The search covers nested controls; if nothing matches, the [0] index throws.
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// Answers the first dialog of type T: fills it in, then presses its button (or closes it).
        /// </summary>
        internal static Action<Form> Once<T>(Action<T> fill = null, string button = null) where T : Form
        {
            return f =>
            {
                // Tag marks a dialog as handled. Any form of type T with a Tag already set is
                // skipped, so each dialog is filled and closed once.
                if (!(f is T) || f.Tag != null) return;
                f.Tag = f;
                if (fill != null) fill((T)f);
                // With no button name the dialog is closed, which gives the same result as leaving
                // it without confirming.
                f.BeginInvoke(new Action(button == null ? (Action)f.Close : Find<Button>(f, button).PerformClick));
            };
        }

        /// <summary>
        /// USB: a program file goes to the handheld, so do the WIFI setup; the QR code shows the WIFI setup.
        /// </summary>
        [Fact]
        public void ProgramFileAndWifiSetupReachTheHandheldAndTheQrCodeShowsTheSetup()
        {
            using (frmMainAB form = Open("SUPERWIFI"))
            {
                string dir = Handheld(true);
                string bin = Path.Combine(ClsGlobal.xmlConfigPath, "prog.bin");
                // Three known bytes, so the copy on the handheld can be compared byte for byte.
                File.WriteAllBytes(bin, new byte[] { 1, 2, 3 });
                DialogTests.Answer(() => Click(form, "button4_Click"), Files(bin));
                // The program file arrives in the handheld folder under its own name.
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dir, "prog.bin")));

                Get<ComboBox>(form, "cmbIP").Text = "127.0.0.1(lo)";
                Click(form, "btnUSB_Click");
                // 2137 is the port the window falls back to, the same value the settings test sees
                // after typing x as the port.
                Assert.Equal("1;127.0.0.1;2137", File.ReadAllText(Path.Combine(dir, "DATA21.dat")));
                Get<ComboBox>(form, "cmbWIFIWlan").Text = "shop";
                Get<TextBox>(form, "txtbwifipass").Text = "pw";
                Click(form, "btnBarcodewifi_Click");
                PictureBox qr = Get<PictureBox>(form, "pictureBox3");
                // ZXing reads the rendered code back, and it has to give the network name shop and
                // the password pw, after a leading 2.
                Assert.Equal("2;shop;pw", new ZXing.BarcodeReader().Decode((System.Drawing.Bitmap)qr.Image).Text);
                Click(form, "pictureBox3_Click");
                // Clicking the code image hides it again.
                Assert.False(qr.Visible);
                Click(form, "btnCOMUSBSetup_Click");
                Assert.Equal("还未注册频道号", Log(form).Last());
            }
        }

        /// <summary>
        /// Query tab: the window changes the password, entering the tab asks for it (leaving does not),
        /// the goods are browsed, the purchase-price switch is saved at once.
        /// </summary>
        [Fact]
        public void MasterDataIsBrowsedBehindThePasswordTheWindowChanges()
        {
            using (frmMainAB form = Open("X7"))
            {
                string goods = Path.Combine(ClsGlobal.xmlConfigPath, "goods.txt");
                File.WriteAllLines(goods, new[] { "6901234567892,A01,可乐", "6923450657713,B07,饼干" });
                // The goods are imported straight through ClsDataControl, so the query below has
                // two rows to find.
                new ClsDataControl().importdata(ClsFileFormatControl.FILEGOODS, goods);
                // The password is changed to abc through FrmChangePassword, and the only dialog
                // text is the success message.
                Assert.Equal(new[] { "修改密码成功！" }, DialogTests.Answer(() => Click(form, "tbnChangePass_Click"), Once<FrmChangePassword>(f =>
                {
                    Find<TextBox>(f, "txtNewPassword").Text = "abc";
                    Find<TextBox>(f, "txtPasswordAgain").Text = "abc";
                }, "btnDone")));

                TabControl tabs = Get<TabControl>(form, "tabControl1");
                // Builds an answer for the password box that types p and confirms with button4.
                Func<string, Action<Form>> password = p => Once<FrmInputBox>(f => Find<TextBox>(f, "textBox1").Text = p, "button4");
                // A wrong password shows the error message, and the tab change is undone to index
                // 0.
                Assert.Equal(new[] { "密码错误，无法查询！" }, DialogTests.Answer(() => tabs.SelectedIndex = 1, password("xyz")));
                Assert.Equal(0, tabs.SelectedIndex);
                DialogTests.Answer(() => tabs.SelectedIndex = 1, password("abc"));
                Assert.Equal(1, tabs.SelectedIndex);
                bool asked = false;
                // The flag builds up over every form the callback sees, so it is true if any
                // FrmInputBox shows while leaving the tab.
                DialogTests.Answer(() => tabs.SelectedIndex = 2, f => asked |= f is FrmInputBox);
                Assert.False(asked);

                Get<TextBox>(form, "txtbCode").Text = "B07";
                Click(form, "btnQuery_Click");
                // The code B07 matches only the second goods line, so exactly one row is left and
                // its name is 饼干.
                Assert.Equal("饼干", Get<DataGridView>(form, "dgvData").Rows.Cast<DataGridViewRow>().Single().Cells["Goodsname"].Value);
                Get<CheckBox>(form, "ckbShowInprice").Checked = true;
                // Freshvalues reads the saved settings back. The switch is true there without any
                // save button, so ticking the checkbox saves it right away.
                ClsParameterControl.Freshvalues();
                Assert.True(ClsParameterControl.isShowInPrice);
            }
        }

        private static void Scan(int type, string barcode, string bill, int channel, string use)
        {
            // Amount and operation time are fixed, and the receive time is now, so a From date of
            // tomorrow rules the scan out whichever time the filter reads.
            new ClsDataOPJointControl().insertScanInfo(new Entity.STK.ClsScanInfo { nOriginType = type, cBarcode = barcode, cBill = bill, nChannel = channel, bUseFlag = use, nAmount = 1, cOPTime = "2024-01-05 10:00:00", dtReceive = DateTime.Now }, true);
        }

        /// <summary>
        /// Saved data: each filter narrows the query; the bill list follows the bill type in file mode.
        /// </summary>
        [Fact]
        public void SavedScansAreQueriedByEachFilter()
        {
            using (frmMainAB form = Open("X7"))
            {
                // Two scans that differ in origin type, barcode, bill, channel and use flag, so
                // each filter below picks out just one of them.
                Scan(0, "111", "B1", 1, "Y");
                Scan(2, "222", "B2", 2, "N");
                DataGridView grid = Get<DataGridView>(form, "dgvSaveData");
                Func<string[]> query = () =>
                {
                    Click(form, "btnSaveQuery_Click");
                    return grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["cBarcode"].Value.ToString()).ToArray();
                };
                Assert.Equal(new[] { "111", "222" }, query());
                ComboBox bills = Get<ComboBox>(form, "cmbBillNo");
                // Bill type index 3 stands for origin type 2. The bill list then holds only B2
                // under 全部单号, and its row is labelled 盘点.
                Get<ComboBox>(form, "cmbBillType").SelectedIndex = 3;
                Assert.Equal(new[] { "全部单号", "B2" }, bills.Items.Cast<string>());
                Assert.Equal(new[] { "222" }, query());
                Assert.Equal("盘点", grid.Rows[0].Cells["DataFlag"].Value);
                Get<ComboBox>(form, "cmbBillType").SelectedIndex = 0;
                bills.SelectedItem = "B1";
                Assert.Equal(new[] { "111" }, query());
                bills.SelectedIndex = 0;
                // A channel that is not a number gives an empty result and a log line that names
                // the text typed.
                Get<ComboBox>(form, "cmbChannel").Text = "x";
                Assert.Empty(query());
                Assert.Equal("错误的频道号:x", Log(form).Last());
                Get<ComboBox>(form, "cmbChannel").Text = "2";
                Assert.Equal(new[] { "222" }, query());
                Get<ComboBox>(form, "cmbChannel").Text = "";
                // Use flag index 1 keeps only 111, the scan saved with flag Y.
                Get<ComboBox>(form, "cmbUseFlag").SelectedIndex = 1;
                Assert.Equal(new[] { "111" }, query());
                Get<ComboBox>(form, "cmbUseFlag").SelectedIndex = 0;
                Get<TextBox>(form, "txtbSaveCode").Text = "222";
                Assert.Equal(new[] { "222" }, query());
                Get<TextBox>(form, "txtbSaveCode").Text = "";
                Get<CheckBox>(form, "ckbFrom").Checked = true;
                // The From date is enabled and set to tomorrow, which excludes both scans.
                Get<DateTimePicker>(form, "dtpFrom").Value = DateTime.Now.AddDays(1);
                Assert.Empty(query());
            }
        }

        /// <summary>
        /// Saved data: the delete asks first, removes what the filters match and shows what is left
        /// in the saved-data grid (the query tab's grid stays).
        /// </summary>
        [Fact]
        public void DeleteRemovesTheFilteredScansAfterConfirming()
        {
            using (frmMainAB form = Open("X7"))
            {
                Scan(0, "111", "B1", 1, "N");
                Scan(0, "222", "B2", 2, "N");
                // Channel 2 is set as the filter, so only 222 is meant to be deleted.
                Get<ComboBox>(form, "cmbChannel").Text = "2";
                // Cancelling the question leaves both scans stored.
                DialogTests.Answer(() => Click(form, "btnSaveDelete_Click"), null, DialogResult.Cancel);
                Assert.Equal(2, Saved().Rows.Count);
                DataGridView goods = Get<DataGridView>(form, "dgvData");
                // The query grid gets a table of its own here, so the delete can be shown to leave
                // it alone.
                goods.DataSource = new DataTable();
                DialogTests.Answer(() => Click(form, "btnSaveDelete_Click"));
                Assert.Equal("111", Saved().Rows.Cast<DataRow>().Single()["Barcode"]);
                Assert.Equal(BRATENO.Properties.CommResource.rsDeleteSuccess, Log(form).Last());
                // After the delete, the saved-data grid is queried again with channel 2, which now
                // matches nothing.
                Assert.Empty(Get<DataGridView>(form, "dgvSaveData").Rows);
                Assert.NotNull(goods.DataSource);
                // The bill list is rebuilt from what is left, so B2 is gone.
                Assert.Equal(new[] { "全部单号", "B1" }, Get<ComboBox>(form, "cmbBillNo").Items.Cast<string>());
            }
        }

        /// <summary>
        /// Saved data: the export needs a query first, then writes the target the file format names:
        /// text with the encoding dialog, CSV, Excel, DBF, the clipboard.
        /// </summary>
        [Fact]
        public void ExportWritesEachTargetOfTheFileFormat()
        {
            using (frmMainAB form = Open("X7"))
            {
                Scan(0, "6901", "单1", 1, "N");
                // The export reads the queried grid, so it refuses to run before a query.
                Click(form, "btnSaveExport_Click");
                Assert.Equal("请先查询!", Log(form).Last());
                Click(form, "btnSaveQuery_Click");
                string dir = ClsGlobal.xmlConfigPath;
                // One callback answers both dialogs: the file dialog through Files, and the
                // encoding dialog, found by its title and handled once through Tag.
                Action<Form> text = Files(Path.Combine(dir, "out.txt"));
                DialogTests.Answer(() => Click(form, "btnSaveExport_Click"), f =>
                {
                    text(f);
                    if (f.Text != "选择文件编码" || f.Tag != null) return;
                    f.Tag = f;
                    // The encoding dialog has exactly one ComboBox, and its first entry is chosen.
                    f.Controls.OfType<ComboBox>().Single().SelectedIndex = 0;
                    f.BeginInvoke(new Action(((Button)f.AcceptButton).PerformClick));
                });
                Assert.Contains("6901", File.ReadAllText(Path.Combine(dir, "out.txt"), System.Text.Encoding.GetEncoding("GB2312")));
                // The check on 单1 needs the file to read back as GB2312; 6901 would pass under
                // almost any encoding.
                Assert.Contains("单1", File.ReadAllText(Path.Combine(dir, "out.txt"), System.Text.Encoding.GetEncoding("GB2312")));

                ClsFileFormatControl format = new ClsFileFormatControl();
                foreach (string type in new[] { ClsFileFormatControl.FILETYPECSV, ClsFileFormatControl.FILETYPEEXCEL, ClsFileFormatControl.FILETYPEDBF })
                {
                    // The export format is changed in saved settings, and the next click picks up
                    // that target.
                    format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.FILETYPE, type);
                    // Spaces in the type are dropped from the extension, so a type written with a
                    // space still gives a plain file name.
                    string file = Path.Combine(dir, "out." + type.Replace(" ", ""));
                    DialogTests.Answer(() => Click(form, "btnSaveExport_Click"), Files(file));
                    // The type is passed as the message, so a failing assertion names the format
                    // that wrote nothing.
                    Assert.True(new FileInfo(file).Length > 0, type);
                }
                format.updateFileFormatValue("EXPORTOUT", ClsFileFormatControl.FILETYPE, ClsFileFormatControl.FILETYPECLIPBOARD);
                // The clipboard target opens no file dialog, so no answer is needed.
                Click(form, "btnSaveExport_Click");
                Assert.Contains("6901", Clipboard.GetText());
            }
        }

        /// <summary>
        /// Shop-database mode: the start-up check, the saved-data query and write, the setup tab and
        /// the database radio follow the code to its connection messages (OLE DB is not there on Mono);
        /// after the connection dialog is confirmed, the connection tried is the one just entered.
        /// </summary>
        [Fact]
        public void ShopDatabaseModeEndsAtTheConnectionMessages()
        {
            using (frmMainAB form = Open("X7", () => ClsParameterControl.isInsertDB = true))
            {
                TabControl tabs = Get<TabControl>(form, "tabControl1");
                // The start-up tick fails to connect, shows FrmDBConnect2, and the server typed
                // there is then tried; the message that follows is the only dialog text.
                Assert.Equal(new[] { "打开数据库连接失败，请在系统设置检查数据库连接设置！" }, DialogTests.Answer(() => Call(form, "timerSQL_Tick", null, EventArgs.Empty), Once<FrmDBConnect2>(f => f.txtbServer.Text = "10.0.0.99", "btnOK")));
                // The connection string afterwards holds the server just typed, not the one saved
                // before.
                Assert.Contains("Data Source = 10.0.0.99;", form.getDBcon());
                // After the failed check the window moves to tab 3.
                Assert.Equal(3, tabs.SelectedIndex);
                foreach (string button in new[] { "btnSaveQuery_Click", "btnSaveWrite_Click" })
                {
                    Click(form, button);
                    Assert.Equal("连接数据库失败,请检查数据库连接设置!", Log(form).Last());
                }

                Click(form, "btnSetDBString_Click");
                Assert.Equal("tbpg5SQLSetup", tabs.SelectedTab.Name);
                Get<TextBox>(form, "txtbServer").Text = "db1";
                // With server db1 the test fails, and its message begins with 测试失败.
                Assert.StartsWith("测试失败", DialogTests.Answer(() => Click(form, "btnDBSetupTest_Click")).Single());
                Click(form, "btnDBSetupSave_Click");
                Assert.Equal("保存成功", Log(form).Last());
                ClsParameterControl.Freshvalues();
                // The saved settings now hold db1 as the server.
                Assert.Equal("db1", ClsParameterControl.connectionsoftIP);
                Assert.Single(DialogTests.Answer(() => Click(form, "cmbDBname_DropDown")));
                Click(form, "btnSetupDBInterface_Click");
                Assert.Equal("连接数据库失败,请检查", Log(form).Last());
                // The database radio goes through the same dialog, and its message differs
                // slightly from the start-up one.
                Assert.Equal(new[] { "打开数据库连接失败，请检查数据库连接设置！" }, DialogTests.Answer(() => Click(form, "rbnSQL_Click"), Once<FrmDBConnect2>(f => f.txtbServer.Text = "10.0.0.7", "btnOK")));
                Assert.Contains("Data Source = 10.0.0.7;", form.getDBcon());
            }
        }

        /// <summary>
        /// The file-format dialog opens on the goods import format from the file radio and on the
        /// export format from the saved-data tab's button.
        /// </summary>
        [Fact]
        public void FileFormatDialogOpensOnImportAndExportFormats()
        {
            using (frmMainAB form = Open("X7"))
            {
                List<string> types = new List<string>();
                // Records the format name that the dialog has selected when it opens, looked up by
                // the selected index in the type list.
                Action<Form> read = Once<FrmParameterFile2>(f => types.Add(Find<ComboBox>(f, "cmbFileTypeParams").Items[Find<ComboBox>(f, "cmbFormatType").SelectedIndex].ToString()));
                DialogTests.Answer(() => Click(form, "rbnFile_Click"), read);
                DialogTests.Answer(() => Click(form, "btnFileSetup_Click"), Once<FrmParameterFile2>(f => types.Add(Find<ComboBox>(f, "cmbFileTypeParams").Items[Find<ComboBox>(f, "cmbFormatType").SelectedIndex].ToString())));
                // The file radio opens the goods import format and the button opens the export
                // format, in that order.
                Assert.Equal(new[] { ClsFileFormatControl.FILEGOODS, ClsFileFormatControl.FILEEXPORT }, types);
            }
        }

        /// <summary>
        /// The log list's menu saves it into a ';'-separated file with the column titles, and clears it.
        /// </summary>
        [Fact]
        public void LogListIsSavedToAFileAndCleared()
        {
            using (frmMainAB form = Open("X7"))
            {
                // This click leaves one log line, 还未注册频道号, so the saved file has one data row.
                Click(form, "btnCOMUSBSetup_Click");
                Click(form, "tsmiSave_Click");
                // Exactly one file ending in listview.txt is written to the config folder.
                string[] lines = File.ReadAllLines(Directory.GetFiles(ClsGlobal.xmlConfigPath, "*listview.txt").Single());
                Assert.Equal("序号;类型;编码;条码;批号;数量;价格;状态;单号;频道", lines[0]);
                // The first data row starts at index 0, and the message sits in the fourth column
                // after two empty ones.
                Assert.StartsWith("0;;;还未注册频道号;", lines[1]);
                Click(form, "clearToolStripMenuItem_Click");
                Assert.Empty(Log(form));
            }
        }

        /// <summary>
        /// The update button asks the update server for its version file; the about link opens FrmInfo.
        /// </summary>
        [Fact]
        public void UpdateCheckAsksTheServerAndTheAboutLinkOpensTheInfoDialog()
        {
            using (LicenceServer web = new LicenceServer())
            using (frmMainAB form = Open("X7"))
            {
                ToolStripItem status = Get<StatusStrip>(form, "statusStrip1").Items["toolStripStatusLabel3"];
                // With no Version.txt on the server, the download error shows in the status bar.
                Click(form, "button1_Click");
                Assert.Equal("从网络下载文件出错,请检查.", status.Text);
                File.WriteAllText(Path.Combine(web.Folder, "Version.txt"), "appfilenames=BRATENO.exe\r\nappexe=0.0.0.1\r\n");
                Click(form, "button1_Click");
                Assert.Equal("网络程序没有更新.", status.Text);
                // The Version.txt the check left in the startup folder is removed, so no later run
                // sees it.
                File.Delete(Path.Combine(Application.StartupPath, "Version.txt"));

                bool shown = false;
                // The link handler is called with a null event argument, since it is invoked
                // directly.
                DialogTests.Answer(() => Call(form, "linkLabel1_LinkClicked", form, null), Once<FrmInfo>(f => shown = true));
                Assert.True(shown);
            }
        }

        /// <summary>
        /// Minimised with the tray option (what SizeChanged calls then; a bare Xvfb has no window manager
        /// to minimise) the window goes to the tray icon and comes back from it; closing asks first.
        /// </summary>
        [Fact]
        public void WindowGoesToTheTrayAndBackAndClosingAsksFirst()
        {
            using (frmMainAB form = Open("X7", () => ClsParameterControl.isMinProgram = true))
            {
                NotifyIcon tray = Get<NotifyIcon>(form, "notifyIcon1");
                // MinimizeForm is called directly instead of minimising the window.
                Call(form, "MinimizeForm");
                Assert.False(form.Visible);
                Assert.True(tray.Visible);
                Click(form, "notifyIcon1_DoubleClick");
                // A double click on the tray icon shows the window again, hides the icon and
                // restores Normal state.
                Assert.True(form.Visible && !tray.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);

                // Cancel on the close question keeps the window open and undisposed; closing again
                // with the default answer disposes it.
                Assert.Equal(new[] { BRATENO.Properties.CommResource.rsCloseSystem }, DialogTests.Answer(form.Close, null, DialogResult.Cancel));
                Assert.False(form.IsDisposed);
                DialogTests.Answer(form.Close);
                Assert.True(form.IsDisposed);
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
                // Model index 4 is the 超强WIFI版 model: it shows the WIFI group and the cursor panel
                // and hides the serial group.
                Get<ComboBox>(form, "cmbPDType").SelectedIndex = 4;
                Assert.True(Get<GroupBox>(form, "gpbWIFI").Visible && Get<Panel>(form, "pnlCursor").Visible);
                Assert.False(Get<GroupBox>(form, "gpbCom").Visible);

                Get<ComboBox>(form, "cmbIP").Text = "127.0.0.x";
                // The malformed IP is refused. The saved model stays X7, which shows that nothing
                // was saved.
                Assert.Equal(new[] { "IP格式不符，请重新录入或者选择!" }, DialogTests.Answer(() => Click(form, "btnSetupSave_Click")));
                ClsParameterControl.Freshvalues();
                Assert.Equal("X7", ClsParameterControl.defaultSystemNo);

                Get<ComboBox>(form, "cmbIP").Text = "127.0.0.1";
                // A port that is not a number does not stop the save; the box shows the default
                // 2137 afterwards.
                Get<TextBox>(form, "txtbPort").Text = "x";
                Get<CheckBox>(form, "ckbisAutoRunOnStart").Checked = true;
                Get<CheckBox>(form, "ckbisOutputCursorKey").Checked = true;
                // Separator index 2 is saved as the separator ;.
                Get<ComboBox>(form, "cmbBarcodeBetweenSeparate").SelectedIndex = 2;
                Get<TextBox>(form, "txtbQueryChannal").Text = "3";
                Click(form, "btnSetupSave_Click");
                Assert.Equal("保存成功", Log(form).Last());
                Assert.Equal("2137", Get<TextBox>(form, "txtbPort").Text);
            }
            // A second window without Open reads only what the first one saved.
            using (frmMainAB form = new frmMainAB())
            {
                form.Show();
                Assert.Equal("超强WIFI版", Get<ComboBox>(form, "cmbPDType").Text);
                Assert.Equal("WIFI传输", Get<Label>(form, "lblwireless").Text);
                Assert.Equal("127.0.0.1", Get<ComboBox>(form, "cmbIP").Text);
                Assert.True(Get<CheckBox>(form, "ckbisAutoRunOnStart").Checked && Get<CheckBox>(form, "ckbisOutputCursorKey").Checked);
                Assert.Equal(";", ClsGlobal.defaultBarcodeBetweenSeparate);
                // The query channel 3 saved above comes back as the channel filter.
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
            // Starting a listener on port 0 makes the system pick a free port. It is stopped at
            // once so the window can bind the same port.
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
                // The auto-start timer's tick is raised by hand, and it must start the server and
                // enable Stop.
                Call(form, "timerAuto_Tick", null, EventArgs.Empty);
                Assert.True(Get<Button>(form, "btnStop").Enabled);
                // The payload is three header bytes followed by 41 bytes of the 433M record,
                // starting at offset 5.
                byte[] payload = new byte[] { 1, 3, 1 }.Concat(CommTests.Hex(CommTests.Record787).Skip(5).Take(41)).ToArray();
                byte[] reply = null;
                Thread handheld = new Thread(() =>
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                        reply = CommTests.Exchange(client.GetStream(), CommTests.WifiFrame(1, 5, payload), 8);
                });
                handheld.Start();
                // The UI thread keeps pumping messages while the client runs, so the window can
                // handle the record; a plain Join would block it.
                while (handheld.IsAlive)
                    Application.DoEvents();
                // The reply the client receives begins with the byte FD.
                Assert.Equal(0xFD, reply[0]);
                Assert.Contains("6901234567892", Log(form));

                Assert.Equal(new[] { BRATENO.Properties.Resources.rsCloseWIFI }, DialogTests.Answer(() => Click(form, "btnStop_Click")));
                Assert.True(Get<Button>(form, "btnStart").Enabled);
                // Stopping the server saves the listed record, so one row holds its barcode.
                Assert.Equal("6901234567892", Saved().Rows.Cast<DataRow>().Single()["Barcode"]);
            }
        }

        /// <summary>
        /// 433M receiver: the port settings Mono lacks are skipped, a terminal or receiver number that is
        /// not a number is asked for again, the open answer and a record are taken in, the hourly
        /// timerReset stops and starts the receiver again.
        /// </summary>
        [Fact]
        public void SerialRecordsAreListedStoredAndTheReceiverRestartsHourly()
        {
            using (frmMainAB form = Open("X7"))
            {
                ComboBox port = Get<ComboBox>(form, "cmbdefaultComPort");
                // Items.Add returns the new index, so the added port becomes the selected one.
                port.SelectedIndex = port.Items.Add("/dev/ttyS99");
                Call(form, "InitializeSerialPort");
                Assert.Equal("/dev/ttyS99", Get<System.IO.Ports.SerialPort>(form, "serialPort1").PortName);
                Get<TextBox>(form, "txtbChannal").Text = "x";
                Get<TextBox>(form, "txtbSystemNO").Text = "x";
                // Both numbers are x, so each button asks again for its number, in click order.
                Assert.Equal(new[] { "请先输入机器号！", "请先输入接收器号！" }, DialogTests.Answer(() => { Click(form, "btnRegister_Click"); Click(form, "btnRegSystem_Click"); }));
                // An FD FC frame is the receiver's answer; FC is HEAD_252 in ClsComData. Receiving
                // it sets m_nStartFlag to 1.
                Call(form, "receivedata", CommTests.Hex("FD FC FF"), 3);
                Assert.Equal(1, Get<int>(form, "m_nStartFlag"));
                byte[] frame = CommTests.Hex(CommTests.Record787);
                // A whole record frame is listed in the log and saved as a single row.
                Call(form, "receivedata", frame, frame.Length);
                Assert.Contains("6901234567892", Log(form));
                Assert.Equal(1, Saved().Rows.Count);

                System.Windows.Forms.Timer reset = Get<System.Windows.Forms.Timer>(form, "timerReset");
                // Timer.OnTick is protected, so it is invoked through reflection to raise Tick the
                // way the hourly interval would.
                List<string> boxes = DialogTests.Answer(() => typeof(System.Windows.Forms.Timer).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(reset, new object[] { EventArgs.Empty }));
                // The stop reports one received record. The restart then fails to open
                // /dev/ttyS99, and that failure is the only dialog text.
                Assert.StartsWith("接收完成，共接收数据1条", Log(form).Last());
                Assert.StartsWith(BRATENO.Properties.Resources.rsOpenComError, boxes.Single());
            }
        }

        /// <summary>
        /// A serial record and a USB record whose operator length runs past the frame are not stored.
        /// </summary>
        [Fact]
        public void RecordsThatFailToParseAreNotStored()
        {
            using (frmMainAB form = Open("X7"))
            {
                byte[] frame = CommTests.MalformedRecord787();
                // Both malformed frames go through the same receive path, and neither may leave a
                // row behind.
                Call(form, "receivedata", frame, frame.Length);
                byte[] usb = CommTests.MalformedUsbRecord787();
                Call(form, "receivedata", usb, usb.Length);
                Assert.Empty(Saved().Rows);
            }
        }

        /// <summary>
        /// A record saved from a worker thread hands the UI thread's result back: a rejected type gives false.
        /// </summary>
        [Fact]
        public void InsertFromAWorkerThreadReportsARejectedRecord()
        {
            using (frmMainAB form = Open("X7"))
            {
                object result = null;
                // Origin type 11 is rejected. insertdata is called from a worker thread so the
                // result has to come back from the UI thread.
                Thread worker = new Thread(() => result = Call(form, "insertdata", new Entity.STK.ClsScanInfo { nOriginType = 11, cBarcode = "6901234567892" }));
                worker.Start();
                // Messages are pumped so the UI thread can run the insert that the worker waits
                // on.
                while (worker.IsAlive)
                    Application.DoEvents();
                // The result is a boxed bool, so the expected value is written as false to match
                // it.
                Assert.Equal(false, result);
            }
        }
    }
}
