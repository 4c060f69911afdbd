using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Boundary.DORREVIK;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using Xunit;

namespace BRATENO.Tests
{
    public class ToolWindowTests
    {
        private static T Field<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// 与 Program.Main 一样：取资源中的机型和客户，新配置目录，创建并显示窗体
        /// </summary>
        private static frmMainTool OpenTool()
        {
            CoreTests.NewConfigPath();
            ClsParameterControl.defaultSystemNo = string.Empty;
            ClsParameterControl.isInsertDB = false;
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            frmMainTool form = new frmMainTool();
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void ToolOpensOnTheSavedDataTabOnly()
        {
            using (frmMainTool form = OpenTool())
            {
                TabControl tabs = Field<TabControl>(form, "tabControl1");
                Assert.Equal(1, tabs.TabCount);
                Assert.Same(Field<TabPage>(form, "tbpg3SaveQuery"), tabs.SelectedTab);
                foreach (string name in new[] { "dgvSaveData", "cmbBillType", "cmbBillNo", "txtbSaveCode", "cmbUseFlag", "dtpFrom", "dtpTo", "btnSaveQuery", "btnSaveDelete", "btnSaveExport", "btnFileSetup", "btnSetDBString" })
                    Assert.True(Field<System.Windows.Forms.Control>(form, name).Visible, name);
                //文件模式：不显示写入数据库
                Assert.False(Field<Button>(form, "btnSaveWrite").Visible);
                Assert.Equal("其他操作", Field<ComboBox>(form, "cmbBillType").Items[4]);
                Assert.NotEqual("", Field<ToolStripStatusLabel>(form, "tsslPDType").Text);
                Assert.Equal(Field<ComboBox>(form, "cmbPDType").Text, Field<ToolStripStatusLabel>(form, "tsslPDType").Text);
                Assert.StartsWith("  v", Field<ToolStripStatusLabel>(form, "toolStripStatusLabel4").Text);
                Assert.True(File.Exists(ClsParameterControl.ConfigFile));
            }
        }

        [Fact]
        public void SavedScansAreQueriedIntoTheGrid()
        {
            using (frmMainTool form = OpenTool())
            {
                for (int type = 0; type < 3; type += 2)
                {
                    ClsScanInfo scan = new ClsScanInfo();
                    scan.cBarcode = "690123456789" + type;
                    scan.nOrginType = type;
                    scan.cBill = "PD00" + type;
                    Assert.Equal(0, new ClsDataOPJointControl().insertScanInfo(scan, true));
                }
                //类型列表第0项为全部，第3项为盘点（数据类型2）
                Field<ComboBox>(form, "cmbBillType").SelectedIndex = 3;
                Field<Button>(form, "btnSaveQuery").PerformClick();
                DataGridView grid = Field<DataGridView>(form, "dgvSaveData");
                Assert.Equal(1, grid.Rows.Count);
                Assert.Equal("盘点", grid.Rows[0].Cells["DataFlag"].Value);
                Assert.Equal("否", grid.Rows[0].Cells["InsertFlagText"].Value);
                Assert.Equal("PD002", grid.Rows[0].Cells["sheet_no"].Value);
                Assert.Equal("6901234567892", grid.Rows[0].Cells["cBarcode"].Value);
            }
        }

        [Fact]
        public void DatabaseSetupButtonOpensTheRemovedPage()
        {
            using (frmMainTool form = OpenTool())
            {
                Field<Button>(form, "btnSetDBString").PerformClick();
                TabControl tabs = Field<TabControl>(form, "tabControl1");
                Assert.Equal(2, tabs.TabCount);
                Assert.Same(Field<TabPage>(form, "tbpg5SQLSetup"), tabs.SelectedTab);
                Assert.True(Field<TextBox>(form, "txtbUser").Enabled);
            }
        }
    }
}
