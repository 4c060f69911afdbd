/*
 * Lets the user choose which of six items to include, kept as a six-character string of "1"/"0"
 * flags in ClsParameterControl.defaultShowFileSetting. Load ticks each box whose position holds
 * "1". The OK button rebuilds the string in the same fixed order (goods, bills, vender, user,
 * stock, customer), saves it, and copies it to ClsGlobal. Load and save must keep the same
 * character order.
 */
using System;
using System.Windows.Forms;

namespace Boundary.DORREVIK
{
    public partial class FrmDownloadSelect : Form
    {
        private Boundary.EAI.ClsFormProcess2 pClsFormProcess;
        /// <summary>
        /// Creates the helper on first use. Load does the same, so whichever runs first creates it.
        /// </summary>
        public Boundary.EAI.ClsFormProcess2 getFormProcess()
        {
            if (pClsFormProcess == null)
                pClsFormProcess = new EAI.ClsFormProcess2(this, true);
            return pClsFormProcess;
        }

        public FrmDownloadSelect()
        {
            InitializeComponent();
        }
  
        private void button1_Click(object sender, EventArgs e)
        {
            Control.DORREVIK.ClsParameterControl.Freshvalues();
            string fileSetting = string.Empty;

            // Each box adds one character, in the order Load reads them. For example, only goods
            // and stock ticked gives "100010".
            fileSetting += ckbGoods.Checked ? "1" : "0";
            fileSetting += ckbBills.Checked ? "1" : "0";
            fileSetting += ckbVender.Checked ? "1" : "0";
            fileSetting += ckbUser.Checked ? "1" : "0";
            fileSetting += ckbStock.Checked ? "1" : "0";
            fileSetting += ckbCustomer.Checked ? "1" : "0";

            Control.DORREVIK.ClsParameterControl.defaultShowFileSetting = fileSetting;

            try
            {
                Control.DORREVIK.ClsParameterControl.Savevalues();
                // ClsGlobal is updated only after Savevalues succeeds. On failure the error is
                // shown and the form stays open, but ClsParameterControl already holds the new
                // string.
                DBAccess.EAI.ClsGlobal.defaultShowFileSetting = fileSetting;
            }
            catch (Exception ex)
            {
                Boundary.EAI.ClsFormInfo.ShowSaveFail(this, ex);
                return;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            this.Close();
        }

        private void FrmDownloadSelect_Load(object sender, EventArgs e)
        {
            if (pClsFormProcess == null)
                pClsFormProcess = new EAI.ClsFormProcess2(this, true);

            Int32 i = 0;
            // The length check leaves missing positions unticked. For example, "101" ticks goods
            // and vender only, and an empty string ticks nothing.
            ckbGoods.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            ckbBills.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            ckbVender.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            ckbUser.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            ckbStock.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            ckbCustomer.Checked = Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Length > i && Control.DORREVIK.ClsParameterControl.defaultShowFileSetting.Substring(i, 1).Equals("1"); i++;
            // This raises CheckedChanged only when the value goes from unticked to ticked, which
            // happens when all six are already ticked. So the handler does not disturb the loaded
            // state.
            ckbSelectAll.Checked = ckbGoods.Checked && ckbBills.Checked && ckbVender.Checked && ckbUser.Checked && ckbStock.Checked && ckbCustomer.Checked;
        }

        private void ckbSelectAll_CheckedChanged(object sender, EventArgs e)
        {
            // This copies the select-all state onto every box, overriding any individual choices.
            ckbGoods.Checked = ckbSelectAll.Checked;
            ckbBills.Checked = ckbSelectAll.Checked;
            ckbVender.Checked = ckbSelectAll.Checked;
            ckbCustomer.Checked = ckbSelectAll.Checked;
            ckbUser.Checked = ckbSelectAll.Checked;
            ckbStock.Checked = ckbSelectAll.Checked;
        }

        private void groupBox1_Enter(object sender, EventArgs e)
        {

        }
    }
}
