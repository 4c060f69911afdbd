/*
 * Is the transfer side of the main form. It records scans, polls the serial port on a timer, hides
 * to the tray, and asks before closing. Download, upload, branch lookup and version checks are
 * passed to the static ClsMainTransfer. The form hands it its own counters and flags by ref, so
 * the helper's changes land back in the form's state. The form also passes its ShowInfo,
 * ShowTestInfo and CloseonError callbacks.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using ZXing.Common;
using ZXing;  
using Control.DORREVIK;

using Boundary.EAI;
using Boundary.DORREVIK;
using DBAccess.EAI;
using Control;

namespace Boundary.DORREVIK
{
    public partial class frmMainAB : System.Windows.Forms.Form
    {
        private bool insertdata(Entity.STK.ClsScanInfo objScanInfo)
        {
            // Wraps this same method in a delegate and hands it to the helper, so the helper has a
            // way to call back into the form.
            ShowCallback callback = new ShowCallback(this.insertdata);
            // insertcount, errorinsertcount and savecount are passed by ref, so any counts the
            // helper updates persist on the form for later uploads.
            return ClsMainTransfer.insertdata(this, callback, objScanInfo, isTest, ref insertcount, ref errorinsertcount, ref savecount, select_branch_no, objOPJointControl, listView2, ShowInfo, ShowTestInfo, CloseonError);
        }

        /// <summary>
        /// Mono 的 SerialPort 从不发 DataReceived 事件
        /// </summary>
        private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// Updates the status-bar clock on each tick and also drives serial reading when running
        /// under Mono.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = DateTime.Now.ToLocalTime().ToString();
            // Mono 下端口开着且有数据时，由这里交给 DataReceived 的处理方法
            try
            {
                // Calls the handler with null event args, so that handler must not read its
                // EventArgs. Nothing is read if the port is closed or its buffer is empty.
                if (isMono && serialPort1.IsOpen && serialPort1.BytesToRead > 0) serialPort1_DataReceived(serialPort1, null);
            }
            catch (Exception ex)
            {
                // Any exception from the port checks or the handler goes to CloseonError rather
                // than escaping the timer.
                CloseonError(ex);
            }
        }

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            // Minimizing only sends the form to the tray when ClsGlobal.isMinProgram is set;
            // otherwise it stays a normal minimized window.
            if(WindowState == System.Windows.Forms.FormWindowState.Minimized && ClsGlobal.isMinProgram )
            {
                MinimizeForm();       
            }
        }

        /// <summary>
        /// Restores the window from the tray and hides the tray icon again.
        /// </summary>
        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            this.Visible  = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.notifyIcon1.Visible = false; 
        }
 
 

        private void closeform(object sender, EventArgs e)
        {
            Close();
        }

        private void ifrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops a running transfer before asking, so it is stopped even if the user then
            // cancels the close.
            if (btnStop.Enabled) btnStop_Click(null, null);
            // When closesystemnoquestion is set, the form closes with no confirmation.
            if (closesystemnoquestion) return;

            DialogResult dr = ClsFormInfo.ShowConfirm(this, BRATENO.Properties.CommResource.rsCloseSystem);
            // Any answer other than OK keeps the form open.
            e.Cancel = (dr != System.Windows.Forms.DialogResult.OK);
        }

        #region 上下

        private bool AttemptConnection()
        {
            return ClsMainTransfer.AttemptConnection(hasConnected, ShowInfo);
        }
        private void downloadfile(string filename)
        {
            ClsMainTransfer.downloadfile(filename, ShowInfo);
        }

        private void DownloadGoods(bool isLocal , bool isIndex , bool isLot )
        {
            ClsMainTransfer.DownloadGoods(this, objDataQueryControl, select_branch_no, hasConnected, ShowInfo, isLocal, isIndex, isLot);
        }
        #endregion

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Local download with all three of the isLocal, isIndex and isLot flags set to true.
            DownloadGoods(true, true, true);
        }
        private void downloadprogramandlib(int type)
        {
            ClsMainTransfer.downloadprogramandlib(ofdProgram, hasConnected, ShowInfo, type);
        }
        private void ToolStripMenuItem7_Click(object sender, EventArgs e)
        {
            // Opens the connection first, because this download is not local.
            openconnect();
            DownloadGoods(false, true, true);
        }

        private void toolStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void btnDownload_Click(object sender, EventArgs e)
        {

        }

        private void frmMain_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void label1_Click(object sender, EventArgs e)
        {

        }

        private void tableLayoutPanel1_Paint(object sender, PaintEventArgs e)
        {

        }

        private void get_select_branch_no()
        {
            select_branch_no = ClsMainTransfer.get_select_branch_no(cmbbranchno);
        }

        private void btnUp_Click(object sender, EventArgs e)//上传按钮
        {
            // The order matters here: connect, reset the error count and refresh the branch number
            // before UploadData reads them. receivetype 2 is set beforehand as well.
            openconnect();
            errorinsertcount = 0;
            get_select_branch_no();

            receivetype = 2;

            if (ClsMainTransfer.UploadData(hasConnected, ref threadrunflag, ref savecount, ref oldsavecount, ref errorinsertcount, receivedata, ShowInfo, ShowTestInfo))
            {
                // Bills and channels are only refilled when the upload reports success.
                FillBill();
                FillChannel();
            }
        }

        private bool checkBinVer(bool sendCMD)
        {
            return ClsMainTransfer.checkBinVer(sendCMD, hasConnected, ref threadrunflag, ShowInfo, ShowTestInfo);
        }

         
    }

	
	 
}
