/*
 * Event handlers for one part of the main form. They open the database-connection and parameter
 * dialogs, export listView2 to a semicolon-separated text file, and reload lists or demand a
 * password when tabs change. They also save the show-in-price setting and build short setup
 * strings that are either drawn as a barcode image or sent through clsDownLoadIntf. Each setup
 * string has the form "kind;value;value". Kind 1 carries the address text and port, kind 2 the
 * wireless name and password, and kind 10 the receiver number and channel. The barcode buttons
 * pass the string to ClsBarcodeImage, and the USB buttons pass it to DownloadsetupData.
 */
using System;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.IO;
using DBAccess;
using DBAccess.EAI;
using Boundary.EAI;
using Control.DORREVIK;

namespace Boundary.DORREVIK
{
	public partial class frmMainAB : System.Windows.Forms.Form
	{
        private void clearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            listView2.Items.Clear();
        }

        private void rbnSQL_Click(object sender, System.EventArgs e)
        {
            // Connection settings are copied to the form controls only when the dialog returns OK.
            // The branch number reset and the reconnect attempt below run whatever the dialog
            // result.
            FrmDBConnect2 FrmDBconnect = new FrmDBConnect2();
            FrmDBconnect.setSofttye(ClsGlobal.defaultSofttype);
            System.Windows.Forms.DialogResult dialog = FrmDBconnect.ShowDialog();
            if (dialog == System.Windows.Forms.DialogResult.OK) ClsMainTransfer.setDBConnect(FrmDBconnect, rdnWindows, cmbDBname, txtbServer, txtbPass, txtbUser, rdnMySQL, rdnMSSQL, rdnOracle);
            cmbbranchno.Text = ClsGlobal.defaultBrandno;
            // Stock is filled only when openconnect succeeds and a connection object exists.
            // Otherwise an error message is shown and nothing is loaded.
            bool bres = openconnect();
            if (!bres)
            {
                ClsFormInfo.ShowError(this, "打开数据库连接失败，请检查数据库连接设置！");
            }
            else
            {
                if (ClsGlobal.objDataConnect != null)
                {
                    FillSTOCK();
                }
            }
        }

        private void rbnFile_CheckedChanged(object sender, System.EventArgs e)
        {
        }


        private void tsmiSave_Click(object sender, System.EventArgs e)
        {
            // A blank or all-space save directory falls back to the config path.
            string sPath = ClsGlobal.ssFileSaveDir;
            if (sPath.Trim().Length == 0)
                sPath = ClsGlobal.xmlConfigPath;
            // The name is a 14-digit timestamp followed by listview.txt, and append is false. Two
            // saves within the same second therefore write to the same file, and the later save
            // replaces the earlier one.
            string sFileName = sPath + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + "listview.txt";
            // The writer is created before the try block, so the finally block's Flush and Close
            // only run once the file has been opened.
            StreamWriter swf = new StreamWriter(sFileName, false);
            try
            {
                string strcolumnname = string.Empty;
                string strcolumnvalue = string.Empty;
                // Column headers are joined with ';'. The empty-string check keeps a separator off
                // the front, so columns A, B and C give "A;B;C".
                for (int i = 0; i < this.listView2.Columns.Count; i++)
                {
                    strcolumnname = this.listView2.Columns[i].Text;
                    if (strcolumnvalue.Length == 0)
                        strcolumnvalue = strcolumnname;
                    else
                        strcolumnvalue = strcolumnvalue + ";" + strcolumnname;
                }
                swf.WriteLine(strcolumnvalue);
                //内容
                foreach (ListViewItem item in this.listView2.Items)
                {
                    strcolumnvalue = string.Empty;
                    // SubItems[0] is the item's own text in WinForms, so each row starts with the
                    // first column and then adds the rest, in the same order as the header.
                    for (int i = 0; i < item.SubItems.Count; i++)
                    {
                        strcolumnname = item.SubItems[i].Text;
                        if (strcolumnvalue.Length == 0)
                            strcolumnvalue = strcolumnname;
                        else
                            strcolumnvalue = strcolumnvalue + ";" + strcolumnname;
                    }
                    swf.WriteLine(strcolumnvalue);
                }
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsExportFail, ex);
            }
            finally
            {
                swf.Flush();
                swf.Close();
            }
        }

        private void rbnFile_Click(object sender, System.EventArgs e)
        {
            FrmParameterFile2 frm = new FrmParameterFile2();
            frm.setType(0);
            frm.ShowDialog();
        }

        private void btnFileSetup_Click(object sender, System.EventArgs e)
        {
            FrmParameterFile2 frm = new FrmParameterFile2();
            frm.setType(1);
            frm.ShowDialog();
        }


        private void tabControl1_Selected(object sender, System.Windows.Forms.TabControlEventArgs e)
        {
        }

        private void tabControl1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only tab 2 does any work here. Tab 1 is gated in tabControl1_Selecting instead.
            switch (this.tabControl1.SelectedIndex)
            {
                case 1:
                    break;
                case 2:
                    // The bill and channel lists reload on every visit to tab 2: from the local store
                    // in file mode, from the database once a connection exists.
                    if (ClsGlobal.objDataConnect != null || !ClsGlobal.isInsertDB)
                    {
                        FillBill();
                        FillChannel();
                    }
                    break;
                default:
                    break;
            }
        }

        private void tabControl1_Selecting(object sender, System.Windows.Forms.TabControlCancelEventArgs e)
        {
            // Tab 1 is locked only when defaultFZTitle is non-empty. The typed text is hashed with
            // StringToMD5Hash16 and compared with that stored value. Only a match returns without
            // cancelling. Empty input or a mismatch shows a warning, a dismissed dialog cancels
            // silently, and in both cases the tab stays unchanged.
            if (e.TabPageIndex == 1)
            {
                if (ClsGlobal.defaultFZTitle.Length > 0)
                {
                    FrmInputBox inputbox = new FrmInputBox();
                    inputbox.ShowDialog();
                    if (inputbox.DialogResult == System.Windows.Forms.DialogResult.OK)
                    {
                        if (inputbox.inputvalue.Length > 0 && DBAccess.EAI.ClsEncryption.StringToMD5Hash16(inputbox.inputvalue).Equals(ClsGlobal.defaultFZTitle))
                        {
                            return;
                        }
                        else
                            ClsFormInfo.ShowWarning(this, "密码错误，无法查询！");
                    }
                    e.Cancel = true;
                }
            }

        }

        private void tbnChangePass_Click(object sender, EventArgs e)
        {
            FrmChangePassword frm = new FrmChangePassword();
            frm.ShowDialog();

        }
        private void ckbShowInprice_CheckedChanged(object sender, EventArgs e)
        {
            try
            {

                // The stored parameters are reloaded, only this flag is changed, and the set is
                // saved and then pushed to the globals. The finally block restores the cursor even
                // when the catch returns early.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                Control.DORREVIK.ClsParameterControl.Freshvalues();
                //是否显示进价
                Control.DORREVIK.ClsParameterControl.isShowInPrice = ckbShowInprice.Checked;
                Control.DORREVIK.ClsParameterControl.Savevalues();
                Control.DORREVIK.ClsParameterControl.FreshGlobalValues();
            }
            catch (Exception e1)
            {
                ClsFormInfo.ShowSaveFail(this, e1);
                return;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }


        }


        private void pictureBox1_Click(object sender, EventArgs e)
        {

        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            FrmInfo frm = new FrmInfo();
            frm.setSofttye(ClsGlobal.defaultSofttype);
            frm.ShowDialog();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // The running assembly's version is passed to the update check, and the new-program
            // label is hidden afterwards.
            ClsWEIXINRunURL.checkProgram(toolStripStatusLabel3, ClsGlobal.defaultSofttype, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            this.lblShowNewProgram.Visible = false;
        }

        private void rbnSQL_CheckedChanged(object sender, EventArgs e)
        {
            // The insert-scan-data option is only visible while SQL mode is selected.
            ckbInsertDBScanData.Visible = rbnSQL.Checked;
        }

        private void listView2_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void ckbisOutputCursorKey_CheckedChanged(object sender, EventArgs e)
        {
            gpbCursor.Enabled = ckbisOutputCursorKey.Checked;
        }

        private void rdnBarcodeNum_CheckedChanged(object sender, EventArgs e)
        {
            // Both separator boxes are enabled only while their group box is enabled and the
            // barcode-number option is checked.
            cmbBarcodeBetweenSeparate.Enabled = groupBox2.Enabled && rdnBarcodeNum.Checked;
            cmbBarcodeBetweenSeparateNum.Enabled = groupBox2.Enabled && rdnBarcodeNum.Checked;
        }

        private void btnBarcode_Click(object sender, EventArgs e)
        {
            this.cmbIP.Text = this.cmbIP.Text.Trim();
            // Text from the first '(' onward is cut off, so "abc(x)" becomes "abc". A '(' at
            // position 0 gives index 0, which fails the > 0 test, so the text is kept as it is.
            // The cleaned text is written back into the combo box.
            if (this.cmbIP.Text.IndexOf("(") > 0)
            {
                this.cmbIP.Text = this.cmbIP.Text.Substring(0, this.cmbIP.Text.IndexOf("("));
            }
            // Example: address text "abc" and port "9100" give "1;abc;9100".
            string strvalue = "1;" + this.cmbIP.Text + ";" + this.txtbPort.Text.Trim();
            // The image is 300 by 120 and is placed at a fixed spot over the form. Clicking it
            // hides it again.
            Bitmap bitmap = ClsBarcodeImage.CreateImage(strvalue, 300, 120);
            if (bitmap != null)
            {
                this.pictureBox3.Top = 25;
                this.pictureBox3.Left = 20;
                this.pictureBox3.Image = bitmap;
                this.pictureBox3.Visible = true;
            }
        }

        private void pictureBox3_Click(object sender, EventArgs e)
        {
            this.pictureBox3.Visible = false;
        }

        private void btnBarcodewifi_Click(object sender, EventArgs e)
        {
            this.cmbWIFIWlan.Text = this.cmbWIFIWlan.Text.Trim();

            // Unlike the address, the wireless name is only trimmed; no parenthesised suffix is
            // removed.
            string strvalue = "2;" + this.cmbWIFIWlan.Text + ";" + this.txtbwifipass.Text.Trim();
            Bitmap bitmap = ClsBarcodeImage.CreateImage(strvalue, 300, 120);
            if (bitmap != null)
            {
                this.pictureBox3.Top = 25;
                this.pictureBox3.Left = 20;
                this.pictureBox3.Image = bitmap;
                this.pictureBox3.Visible = true;
            }
        }

        /// <summary>
        /// Sends a setup string in two steps. First it connects, then it announces the payload
        /// length with code 21. If the response is not zero, it stops and shows an error. Otherwise
        /// it transmits the bytes. If AttemptConnection fails, the method returns after the
        /// "starting" message without any further status.
        /// </summary>
        private void DownloadsetupData(string data)
        {
            ShowInfo("开始设置...");
            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            // The length sent is the UTF-8 byte count, not the character count. For example,
            // "2;网;1" is 5 characters but 7 bytes, because 网 takes 3 bytes.
            Byte[] vsData = encoding.GetBytes(data);

            if (!AttemptConnection())
                return;
            // DoEvents lets the status text repaint before the UI thread blocks. The 2000 ms and
            // 500 ms sleeps freeze the form while they run.
            Application.DoEvents();
            System.Threading.Thread.Sleep(2000);
            int response = clsDownLoadIntf.DownloadDATA(vsData.Length, 21);
            if (response != 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return;
            }
            Application.DoEvents();
            System.Threading.Thread.Sleep(500);
            clsDownLoadIntf.TransmitToDevice(vsData, vsData.Length);
            ShowInfo("设置完成");
        }

        private void btnUSB_Click(object sender, EventArgs e)
        {
            this.cmbIP.Text = this.cmbIP.Text.Trim();
            if (this.cmbIP.Text.IndexOf("(") > 0)
            {
                this.cmbIP.Text = this.cmbIP.Text.Substring(0, this.cmbIP.Text.IndexOf("("));
            }
            string strvalue = "1;" + this.cmbIP.Text + ";" + this.txtbPort.Text.Trim();
            DownloadsetupData(strvalue);
        }

        private void btnUSBwifi_Click(object sender, EventArgs e)
        {
            this.cmbWIFIWlan.Text = this.cmbWIFIWlan.Text.Trim();

            string strvalue = "2;" + this.cmbWIFIWlan.Text + ";" + this.txtbwifipass.Text.Trim();
            DownloadsetupData(strvalue);
        }

        private void btnCOMUSBSetup_Click(object sender, EventArgs e)
        {
            // Three checks come first: at least one registered channel, a selected row, and a
            // receiver number other than "0". The channel is read from the selected row's second
            // column. Only the exact text "0" is rejected, so an empty receiver number still
            // passes.
            if (listView1.Items.Count < 1)
            {
                ShowInfo("还未注册频道号");
                return;
            }
            if (listView1.SelectedItems.Count < 1)
            {
                ShowInfo("未选择频道号");
                return;
            }
            string channelNo = listView1.SelectedItems[0].SubItems[1].Text;
            this.txtbSystemNO.Text = this.txtbSystemNO.Text.Trim();
            if (this.txtbSystemNO.Text.Equals("0"))
            {
                ShowInfo("接收器号不能为0，请点设置接收器号进行查询");
                return;
            }
            // Example: receiver 5 and channel 3 give "10;5;3".
            string strvalue = "10;" + this.txtbSystemNO.Text + ";" + channelNo;
            DownloadsetupData(strvalue);
        }
        /// <summary>
        /// Disposes the designer's component container only on an explicit dispose, then defers to
        /// the Form base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
