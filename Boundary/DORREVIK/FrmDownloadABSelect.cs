/*
 * Reuses the FrmInputBox prompt to ask for a bill number. When it closes with OK, it publishes the
 * typed value to ClsGlobal.SelectDataTypeValue.
 */
using System.Windows.Forms;
using DBAccess.EAI;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// 下载或查询单据前输入单据号（客户ABCF1），空为全部单据
    /// </summary>
    public class FrmDownloadABSelect : Boundary.EAI.FrmInputBox
    {
        public FrmDownloadABSelect()
        {
            this.Text = "选择单据";
            this.label1.Text = "请输入单据号（空为全部单据）：";
            // '\0' turns off the inherited password masking, so the bill number is shown as typed.
            this.textBox1.PasswordChar = '\0';
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Cancel or any other close result leaves the previous SelectDataTypeValue unchanged.
            if (this.DialogResult == DialogResult.OK)
                ClsGlobal.SelectDataTypeValue = inputvalue;
            base.OnFormClosed(e);
        }
    }
}
