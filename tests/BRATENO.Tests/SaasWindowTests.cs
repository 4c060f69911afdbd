using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Xunit;

namespace BRATENO.Tests
{
    public class SaasWindowTests
    {
        private static T Find<T>(System.Windows.Forms.Control form, string name) where T : System.Windows.Forms.Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// 与 Program.Main 一样打开 frmMainSAAS（新配置、未注册）：注册对话框出现后按[试用]并关掉它的提示，
        /// 窗口以试用方式打开，Load 留下的页、按钮、列表和状态栏可见。
        /// </summary>
        [Fact]
        public void UnregisteredStartGoesThroughTrialIntoTheWindow()
        {
            CoreTests.NewConfigPath();
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            bool registerShown = false;
            Timer timer = new Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    if (f is FrmRegister2 && !registerShown)
                    {
                        registerShown = true;
                        Button trial = Find<Button>(f, "button5");
                        f.BeginInvoke(new Action(trial.PerformClick));
                    }
                    else if (f.GetType().Name.Contains("MessageBox"))
                    {
                        f.Close();
                    }
                }
            };
            timer.Start();
            using (frmMainSAAS form = new frmMainSAAS())
            {
                form.Show();
                timer.Dispose();

                Assert.True(registerShown);
                Assert.True(form.Visible);
                Assert.True(File.Exists(ClsParameterControl.ConfigFile));
                TabControl tabs = Find<TabControl>(form, "tabControl1");
                Assert.Equal(new[] { "tbpg1communication", "tbpg3SaveQuery", "tbpg4Setup" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                ListView log = Find<ListView>(form, "listView2");
                Assert.Equal("未注册!", log.Items[0].SubItems[3].Text);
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
                tabs.SelectedIndex = 2;
                Application.DoEvents();
                bool wifi = type.SelectedIndex >= 3;
                Assert.Equal(wifi, Find<GroupBox>(form, "gpbWIFI").Visible);
                Assert.Equal(!wifi && type.SelectedIndex > 0, Find<GroupBox>(form, "gpbCom").Visible);
                Assert.False(Find<RadioButton>(form, "rbnSAAS").Visible);
                Assert.False(Find<Label>(form, "lblShowNewProgram").Visible);
                Assert.True(Find<RadioButton>(form, "rbnFile").Checked);
            }
        }
    }
}
