/*
 * Drives the registration, password, update-check, file-format, connection and input dialogs
 * through their controls, then checks what each one reports or saves. For the whole class, a
 * LicenceServer fixture runs a local Python server that serves files from its Folder on the port
 * named by the wechat_accessurl setting, so the update check has something to download. Answer
 * runs an action while a Windows Forms timer closes every message box the action opens, and
 * returns the texts of those boxes. Most tests then reload settings from the config folder, which
 * proves the values were written to disk and not only kept in memory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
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
    /// The licence and update server stand-in, on the port the tests' setting (App.config) names.
    /// </summary>
    public class LicenceServer : IDisposable
    {
        /// <summary>
        /// A new folder under the temp path for each fixture; the server serves whatever the tests
        /// write here, such as Version.txt.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "brateno-web-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public LicenceServer()
        {
            Directory.CreateDirectory(Folder);
            // Only the port is taken from the URL, so the server listens where the update code
            // will connect.
            int port = new Uri(ConfigurationManager.AppSettings["wechat_accessurl"]).Port;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test binaries folder through its parent folders until one of them
            // holds stubs/licence_server.py.
            while (!File.Exists(Path.Combine(root, "stubs", "licence_server.py")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            process = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(root, "stubs", "licence_server.py") + "\" " + port + " \"" + Folder + "\"") { UseShellExecute = false });
            // Tries to connect up to 50 times, 100 ms apart (about five seconds), and stops at the
            // first connect that succeeds.
            for (int i = 0; i < 50; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            // Fails if the server process has already ended within 300 ms; the assert message
            // reads that as the port being held by another server.
            Assert.False(process.WaitForExit(300), "port " + port + " is taken by another server");
        }

        public void Dispose()
        {
            // xUnit disposes a class fixture once, after the last test of the class, so the server
            // lives for all of them.
            process.Kill();
        }
    }

    /// <summary>
    /// xUnit builds one LicenceServer for the class and passes it to each test instance through
    /// this constructor.
    /// </summary>
    public class DialogTests : IClassFixture<LicenceServer>
    {
        private readonly LicenceServer server;

        public DialogTests(LicenceServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Runs the action, answers every message box it shows (with the given answers in turn, then OK)
        /// and returns their texts.
        /// </summary>
        internal static List<string> Answer(Action action, Action<Form> other = null, params DialogResult[] answers)
        {
            List<string> texts = new List<string>();
            Queue<DialogResult> queue = new Queue<DialogResult>(answers);
            // Reflection finds the private text field of the message box form; its declaring type
            // also tells message boxes apart from the other open forms.
            FieldInfo text = typeof(MessageBox).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm").GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A Windows Forms timer ticks on the UI thread, and a modal dialog runs its own
            // message loop. The ticks therefore still arrive while action is blocked inside
            // ShowDialog or MessageBox.Show.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Takes a snapshot of the open forms, because forms open and close while they are
                // being answered.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A box that already has a result is skipped until it closes, so no box is
                    // answered or counted twice.
                    if (f.GetType() == text.DeclaringType && f.DialogResult == DialogResult.None)
                    {
                        texts.Add((string)text.GetValue(f));
                        // Example: with answers {Yes} and two boxes shown, the first box gets Yes
                        // and the second gets OK.
                        f.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.OK;
                    }
                    else if (other != null && f.Modal && f.GetType() != text.DeclaringType)
                        other(f);
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
            return texts;
        }

        private static T Find<T>(Form form, string name) where T : System.Windows.Forms.Control
        {
            // Returns the first control with that name anywhere in the form's tree; throws if
            // there is none.
            return (T)form.Controls.Find(name, true)[0];
        }

        private static string KeyFile
        {
            // Location of the key file inside the current config folder.
            get { return ClsGlobal.xmlConfigPath + "\\key.bm"; }
        }

        [Fact]
        public void CheckRegisterRefusesWithoutKeyAndWithMalformedKeys()
        {
            CoreTests.NewConfigPath();
            // With no key file, both checks must refuse.
            Assert.False(ClsRegister.checkRegister(""));
            Assert.False(ClsRegisterControl.checkRegister(2, "", ""));

            // This machine's code with a wrong checksum, and text that is no Base64 at all.
            string wrongSum = ClsRegisterControl.getMacAddrStr() + ",A,B,C,D,0123456789ABCDEF0123456789ABCDEF";
            // Each key gets its own config folder. It is read from key.bm, and in the last call it
            // is also passed directly.
            foreach (string key in new[] { Convert.ToBase64String(Encoding.UTF8.GetBytes(wrongSum)), "#not-base64#not-base64#not-base64#" })
            {
                CoreTests.NewConfigPath();
                File.WriteAllText(KeyFile, key);
                Assert.False(ClsRegister.checkRegister(""));
                Assert.False(ClsRegisterControl.checkRegister(2, "", ""));
                Assert.False(ClsRegisterControl.checkRegister(2, "", key));
            }
        }

        [Fact]
        public void ActivationAndSignUpAreRefusedAndWriteNoKey()
        {
            string dir = CoreTests.NewConfigPath();
            FrmRegister2 register = new FrmRegister2();
            register.setSofttye(2);
            register.Show();

            // button1 activates. Its only message box is the refusal, and the dialog keeps
            // DialogResult None, so no caller sees a success.
            List<string> activation = Answer(() => Find<Button>(register, "button1").PerformClick());
            Assert.Equal(new[] { "本机未注册，不能激活（本地替身服务器不发放注册码）" }, activation);
            Assert.Equal(DialogResult.None, register.DialogResult);

            // The sign-up button opens the online sign-up form for this machine; its register call is refused.
            Form signUpForm = null;
            // The callback fills the sign-up form only once, marking it through Tag; Tag also
            // keeps the system code the form displays.
            List<string> signUp = Answer(() => Find<Button>(register, "button2").PerformClick(), f =>
            {
                if (!(f is FrmRegisterOnlineSelf) || f.Tag != null) return;
                f.Tag = Find<TextBox>(f, "txtbSysCode").Text;
                Find<TextBox>(f, "txtbCompany").Text = "测试公司";
                Find<TextBox>(f, "txtbPhone").Text = "13800000000";
                Find<TextBox>(f, "txtbtrade").Text = "零售";
                Find<TextBox>(f, "txtWeiXin").Text = "wx";
                Find<TextBox>(f, "txtbModelNo").Text = "X7";
                // The click is deferred with BeginInvoke so it runs from the message loop after
                // the callback returns. A later tick answers its message box, and then the form is
                // closed.
                f.BeginInvoke(new Action(() => { Find<Button>(f, "button4").PerformClick(); f.Close(); }));
                signUpForm = f;
            });
            Assert.Equal(new[] { "注册被拒绝（本地替身服务器不接受注册）" }, signUp);
            // The code shown on the sign-up form is this machine's own code.
            Assert.Equal(ClsRegisterControl.getMacAddrStr(), signUpForm.Tag);
            register.Close();

            // Neither activation nor sign-up may leave a key file, under that name or any other
            // name containing key.
            Assert.False(File.Exists(KeyFile));
            Assert.Empty(Directory.GetFiles(dir, "*key*"));
            Assert.False(ClsRegisterControl.checkRegister(2, "", ""));
        }

        [Fact]
        public void ChangePasswordNeedsTheOldOneAndStoresTheNewHashed()
        {
            CoreTests.NewConfigPath();
            // The stored password is the 16-character MD5 form of the plain text.
            // FreshGlobalValues copies it into ClsGlobal, where the dialog's result is read back.
            ClsParameterControl.defaultFZTitle = ClsEncryption.StringToMD5Hash16("old");
            ClsParameterControl.Savevalues();
            ClsParameterControl.FreshGlobalValues();

            // Opens a new dialog, types the old password and the new one twice, presses Done, and
            // returns the texts of the message boxes.
            Func<string, List<string>> change = old =>
            {
                FrmChangePassword form = new FrmChangePassword();
                form.Show();
                Find<TextBox>(form, "txtOldPassword").Text = old;
                Find<TextBox>(form, "txtNewPassword").Text = "new";
                Find<TextBox>(form, "txtPasswordAgain").Text = "new";
                List<string> texts = Answer(() => Find<Button>(form, "btnDone").PerformClick());
                form.Dispose();
                return texts;
            };
            Assert.Equal(new[] { "旧密码验证失败！" }, change("wrong"));
            // A failed check leaves the stored hash unchanged.
            Assert.Equal(ClsEncryption.StringToMD5Hash16("old"), ClsGlobal.defaultFZTitle);

            Assert.Equal(new[] { "修改密码成功！" }, change("old"));
            // Clears the in-memory value and reloads from the config file; this shows the new hash
            // was saved and matches the global one.
            ClsParameterControl.defaultFZTitle = string.Empty;
            ClsParameterControl.Freshvalues();
            Assert.Equal(ClsGlobal.defaultFZTitle, ClsParameterControl.defaultFZTitle);

            // The query tab hashes what FrmInputBox returns and compares it with defaultFZTitle.
            FrmInputBox box = new FrmInputBox();
            box.Show();
            Find<TextBox>(box, "textBox1").Text = "new";
            Find<Button>(box, "button4").PerformClick();
            // Hashing the typed text gives the stored value, so the stored value is the hash of
            // new.
            Assert.Equal(ClsGlobal.defaultFZTitle, ClsEncryption.StringToMD5Hash16(box.inputvalue));
            box.Dispose();
        }

        [Fact]
        public void UpdateCheckReportsOnlyANewerServedVersion()
        {
            CoreTests.NewConfigPath();
            // The Version.txt in the startup folder is deleted in finally, together with the
            // served copy.
            string local = Application.StartupPath + "/Version.txt";
            string served = Path.Combine(server.Folder, "Version.txt");
            ToolStripLabel label = new ToolStripLabel();
            string cwd = Environment.CurrentDirectory;
            try
            {
                // Nothing is served yet, so the download fails, the result is false and the label
                // shows the download error.
                Assert.False(ClsWEIXINRunURL.checkNewProgram(label, 2, "1.0.0.0"));
                Assert.Equal("从网络下载文件出错,请检查.", label.Text);

                File.WriteAllText(served, "appfilenames=BRATENO.exe\r\nappexe=1.0.0.1\r\n");
                Assert.True(ClsWEIXINRunURL.checkNewProgram(label, 2, "1.0.0.0"));
                File.WriteAllText(served, "appfilenames=BRATENO.exe\r\nappexe=1.0.0.0\r\n");
                Assert.False(ClsWEIXINRunURL.checkNewProgram(label, 2, "1.0.0.0"));
                Assert.Equal("检查完成.", label.Text);
                // without a version given, the program file in the program's folder tells it, whatever the working folder
                File.WriteAllText(served, "appfilenames=" + Path.GetFileName(Application.ExecutablePath) + "\r\nappexe=" + AssemblyName.GetAssemblyName(Application.ExecutablePath).Version + "\r\n");
                // With an empty version, the running executable's assembly version is used. Moving
                // the working folder shows the file is found through the program's own path.
                Environment.CurrentDirectory = Path.GetTempPath();
                Assert.False(ClsWEIXINRunURL.checkNewProgram(label, 2, ""));

                File.WriteAllText(served, "appfilenames=BRATENO.exe\r\nappexe=1.0.0.10\r\n");
                Assert.True(ClsWEIXINRunURL.checkNewProgram(label, 2, "1.0.0.9"));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                File.Delete(served);
                File.Delete(local);
            }
        }

        [Fact]
        public void SavedFileFormatIsWhatTheExportUses()
        {
            CoreTests.NewConfigPath();
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            ClsDataOPJointControl op = new ClsDataOPJointControl();
            // The row read by the export below: barcode 6901, amount 3, price 1.5.
            Assert.Equal(0, op.insertScanInfo(new Entity.STK.ClsScanInfo { cBarcode = "6901", nAmount = 3, nPrice = 1.5, cOPTime = "2024-01-05 10:00:00", dtReceive = DateTime.Now }, true));

            FrmParameterFile2 form = new FrmParameterFile2();
            form.setType(1);
            form.Show();
            // Export settings: CSV, the second separator entry, no title line, and the Price field
            // excluded.
            Find<ComboBox>(form, "cmbFileFormatto").SelectedItem = ClsFileFormatControl.FILETYPECSV;
            Find<ComboBox>(form, "cmbSeparateCharto").SelectedIndex = 1;
            Find<CheckBox>(form, "ckbhasTitleto").Checked = false;
            DataGridView grid = Find<DataGridView>(form, "dgFields");
            DataGridViewRow price = grid.Rows.Cast<DataGridViewRow>().First(r => "Price".Equals(r.Cells["cfieldName"].Value));
            price.Cells["bexportFlag"].Value = "N";
            // button4 saves the settings; its only message is the success text.
            Assert.Equal(new[] { "修改成功！" }, Answer(() => Find<Button>(form, "button4").PerformClick()));
            form.Dispose();

            // The export reads the settings and fields the way the main window's export button does.
            ClsFileFormatControl format = new ClsFileFormatControl();
            // The saved values are read back under the EXPORTOUT key, the same way the main
            // window's export reads them.
            Assert.Equal(ClsFileFormatControl.FILETYPECSV, format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.FILETYPE));
            string file = Path.Combine(ClsGlobal.xmlConfigPath, "out.csv");
            Assert.True(new ClsFileOPControl().ExportText(file, format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.HASTITLE).Equals("Y"),
                format.getSeparator(format.getFileFormatValue("EXPORTOUT", ClsFileFormatControl.SEPARATER)), op.getSaveDatas(-1, "", "", "", "", "", -1, true),
                ClsFileFormatControl.FILEEXPORT, EncodingType.UTF8));
            // With no title line, the single record is the only line. Separator entry 1 gives the
            // semicolon in 6901;3, and the excluded price 1.5 is absent. The byte order mark is
            // trimmed in case it survives the read.
            string[] lines = File.ReadAllLines(file, Encoding.UTF8);
            Assert.Single(lines);
            Assert.StartsWith("6901;3", lines[0].TrimStart('\uFEFF'));
            Assert.DoesNotContain("1.5", lines[0]);
        }

        [Fact]
        public void ConnectionDialogSavesIntoTheSettings()
        {
            CoreTests.NewConfigPath();
            FrmDBConnect2 form = new FrmDBConnect2();
            form.setSofttye(2);
            form.Show();
            // The Oracle driver with SQL login (Windows authentication off) is expected to be
            // stored as database type 1 and login type 1.
            form.cmbDriver.Text = ClsGlobal.DRIVN_ORACLE;
            form.txtbServer.Text = "db1";
            form.rdnWindows.Checked = false;
            form.txtbUser.Text = "sa";
            form.txtbPass.Text = "pw";
            form.cmbDBname.Text = "shop";
            Find<Button>(form, "btnOK").PerformClick();
            Assert.Equal(DialogResult.OK, form.DialogResult);
            form.Dispose();

            // Cleared before reloading, so the asserts read what the dialog saved rather than what
            // is in memory.
            ClsParameterControl.connectionsoftIP = string.Empty;
            ClsParameterControl.Freshvalues();
            Assert.Equal(1, ClsParameterControl.connectionDBType);
            Assert.Equal("db1", ClsParameterControl.connectionsoftIP);
            Assert.Equal(1, ClsParameterControl.connectionsoftType);
            Assert.Equal("sa", ClsParameterControl.connectionsoftname);
            Assert.Equal("pw", ClsParameterControl.connectionsoftPass);
            Assert.Equal("shop", ClsParameterControl.connectionDBname);
        }

        [Fact]
        public void InputDialogsHandOnWhatWasTyped()
        {
            FrmInputText text = new FrmInputText();
            text.Show();
            // The spaces around the code are trimmed, and the brand radio button gives input type
            // 3.
            Find<TextBox>(text, "textBox1").Text = " 01 ";
            Find<RadioButton>(text, "rbnBrandno").Checked = true;
            Find<Button>(text, "button4").PerformClick();
            Assert.Equal("01", text.inputvalue);
            Assert.Equal(3, text.inputtype);
            text.Dispose();

            // SelectDataTypeValue is shared static state, so it is reset before and after, and
            // other tests see it empty.
            ClsGlobal.SelectDataTypeValue = string.Empty;
            FrmDownloadABSelect bills = new FrmDownloadABSelect();
            bills.Show();
            Find<TextBox>(bills, "textBox1").Text = "PO-7";
            Find<Button>(bills, "button4").PerformClick();
            bills.Close();
            Assert.Equal("PO-7", ClsGlobal.SelectDataTypeValue);
            ClsGlobal.SelectDataTypeValue = string.Empty;
        }
    }
}
