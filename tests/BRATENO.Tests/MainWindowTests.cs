/*
 * Opens the main window on a fresh configuration, as the program starts it, and checks what the
 * first run produces. The config file and the local database must be created, and each of the four
 * tabs must show its expected buttons, list columns, combo items and status texts. Each tab is
 * selected and the message loop pumped, so the tab's selection handlers run before the checks.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Xunit;

namespace BRATENO.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Requires exactly one control with that name in the form's tree; none or several throws.
        /// </summary>
        private static T Find<T>(System.Windows.Forms.Control form, string name) where T : System.Windows.Forms.Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// 与 Program.Main 一样打开 frmMainAB（新配置，默认机型 X7 综合版）：首次运行建立配置和本地库，
        /// Load 留下四页，各页的按钮、列表、下拉项和状态栏可见。
        /// </summary>
        [Fact]
        public void FreshStartOpensWithItsTabsButtonsAndStatusBar()
        {
            string path = CoreTests.NewConfigPath();
            // Cleared so that no stored machine type overrides the default chosen during load.
            ClsParameterControl.defaultSystemNo = string.Empty;
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            System.Exception error = null;
            // Application.ThreadException receives exceptions left unhandled on the UI thread, so
            // a failure during Load is recorded instead of lost. The handler is removed right
            // after Show.
            System.Threading.ThreadExceptionEventHandler handler = (s, e) => error = e.Exception;
            Application.ThreadException += handler;
            using (frmMainAB form = new frmMainAB())
            {
                form.Show();
                Application.ThreadException -= handler;
                Assert.Null(error);

                Assert.True(form.Visible);
                Assert.True(File.Exists(ClsParameterControl.ConfigFile));
                // The local database file is created in the new config folder.
                Assert.True(File.Exists(Path.Combine(path, "BRATENO.db")));
                TabControl tabs = Find<TabControl>(form, "tabControl1");
                Assert.Equal(new[] { "tbpg1communication", "tbpg2Query", "tbpg3SaveQuery", "tbpg4Setup" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                Assert.True(Find<ListView>(form, "listView2").Visible);
                Assert.True(Find<Button>(form, "btnDown").Visible && Find<Button>(form, "btnUp").Visible);
                Assert.True(Find<Button>(form, "btnStart").Visible && Find<Button>(form, "btnStart").Enabled);
                Assert.False(Find<Button>(form, "btnStop").Enabled);
                ComboBox type = Find<ComboBox>(form, "cmbPDType");
                Assert.Equal(7, type.Items.Count);
                // cmbPDTypeValue holds, at the same index, the code for each entry of cmbPDType;
                // the selected entry must map to X7.
                Assert.Equal("X7", Find<ComboBox>(form, "cmbPDTypeValue").Items[type.SelectedIndex]);
                StatusStrip status = Find<StatusStrip>(form, "statusStrip1");
                // The status bar repeats the selected machine type's text.
                Assert.Equal(type.Text, status.Items["tsslPDType"].Text);
                Assert.Equal("ready", status.Items["toolStripStatusLabel3"].Text);
                Assert.StartsWith("  v", status.Items["toolStripStatusLabel4"].Text);

                tabs.SelectedIndex = 1;
                // DoEvents lets the tab-change handlers run before the checks.
                Application.DoEvents();
                DataGridView goods = Find<DataGridView>(form, "dgvData");
                Assert.True(goods.Columns["barcode"].Visible && goods.Columns["zjf"].Visible);
                Assert.False(goods.Columns["BillNo"].Visible);
                Assert.Equal("编码/条码", Find<Label>(form, "lblCode").Text);

                tabs.SelectedIndex = 2;
                Application.DoEvents();
                Assert.True(Find<Button>(form, "btnSaveQuery").Visible && Find<Button>(form, "btnFileSetup").Visible);
                Assert.False(Find<Button>(form, "btnSaveWrite").Visible);
                Assert.Equal("其他操作", Find<ComboBox>(form, "cmbBillType").Items[4]);
                Assert.Equal("全部单号", Find<ComboBox>(form, "cmbBillNo").Text);

                tabs.SelectedIndex = 3;
                Application.DoEvents();
                Assert.True(Find<GroupBox>(form, "gpbCom").Visible);
                Assert.False(Find<GroupBox>(form, "gpbWIFI").Visible || Find<Panel>(form, "pnlCursor").Visible);
                Assert.True(Find<RadioButton>(form, "rbnFile").Checked);
                Assert.Equal("00~总部仓库", Find<ComboBox>(form, "cmbbranchno").Text);
                Assert.StartsWith("4.", Find<Label>(form, "lblinfo4").Text);
            }
        }
    }
}
