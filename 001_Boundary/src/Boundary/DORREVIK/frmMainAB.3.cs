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
        private bool insertdata(Entity.STK.ClsScanInfo Aobj)
        {
            ShowCallback callback = new ShowCallback(this.insertdata);
            return ClsMainTransfer.insertdata(this, callback, Aobj, isTest, ref insertcount, ref errorinsertcount, ref savecount, select_branch_no, objOPJointControl, listView2, ShowInfo, ShowTestInfo, CloseonError);
        }

        /// <summary>
        /// Mono 的 SerialPort 从不发 DataReceived 事件
        /// </summary>
        private static readonly bool isMono = Type.GetType("Mono.Runtime") != null;

        private void timer1_Tick(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = DateTime.Now.ToLocalTime().ToString();
            // Mono 下端口开着且有数据时，由这里交给 DataReceived 的处理方法
            if (isMono && serialPort1.IsOpen && serialPort1.BytesToRead > 0) serialPort1_DataReceived(serialPort1, null);
        }

        private void frmMain_SizeChanged(object sender, EventArgs e)
        {
            if(WindowState == System.Windows.Forms.FormWindowState.Minimized && ClsGlobal.isMinProgram )
            {
                MinimizeForm();       
            }
        }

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
            // Any running transfer is stopped before closing. When closesystemnoquestion is set,
            // the form closes without asking for confirmation.
            if (btnStop.Enabled) btnStop_Click(null, null);
            if (closesystemnoquestion) return;

            DialogResult dr = ClsFormInfo2.ShowConfirm(this, BRATENO.Properties.CommResource.rsCloseSystem);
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
            DownloadGoods(true, true, true);
        }
        private void downloadprogramnadlib(int type)
        {
            ClsMainTransfer.downloadprogramnadlib(ofdProgram, hasConnected, ShowInfo, type);
        }
        private void ToolStripMenuItem7_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// Sends the upload command, then polls the device in the UI thread until 5 s pass with no
        /// data or threadrunflag is cleared. Every received record is saved inside a single
        /// temporary-data transaction.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)//上传按钮
        {
            openconnect();
            errorinsertcount = 0;
            get_select_branch_no();

            receivetype = 2;

            // The free version checks the device's program version, and that check also opens the
            // connection. Other versions connect directly.
            if (ClsGlobal.isFreeVer)
            {
                if (!checkBinVer(true))
                {
                    return;
                }
            }
            else
            {
                if (!AttemptConnection())
                    return;
                Application.DoEvents(); 
                Thread.Sleep(500);
            }

            int iTemp = -1;
            // Under "9800" the upload command is byte 147 with 11-byte listener reads. Other
            // systems use ItemUploadCMD with 14-byte reads.
            if (ClsGlobal.defaultSystemNo.Equals("9800"))
            {
                iTemp = clsDownLoadIntf.UploadCMD(147);
            }
            else
            {
                iTemp = clsDownLoadIntf.ItemUploadCMD();
            }

            if (iTemp != 0)
            {
                ShowInfo(BRATENO.Properties.Resources.rsErrorRespond);
                return;
            }
            threadrunflag = true;
            ShowInfo("开始接收数据...");
            savecount = 0;
            this.oldsavecount = 0;
            int cntRefresh = 0;
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
            int lintret = 0;
            byte[] bytReceive = new byte[ReadLength];
            DateTime LastlReceiveTime = DateTime.Now;
            // The transaction is committed once after the loop ends, including when the loop ends
            // on a listener exception, so records received up to that point are kept.
            ClsGlobal.objTempDataConnect.BeginTrans();
            do
            {
                Application.DoEvents();
                if (!threadrunflag)
                {
                    break;
                }
                DateTime dd = DateTime.Now;
                dd = dd.AddSeconds(-5);
                // This idle timeout is measured from the last non-empty read, not from the start
                // of the upload.
                if (dd.CompareTo(LastlReceiveTime) > 0)
                {
                    break;
                }

                try
                {
                    Array.Clear(bytReceive, 0, bytReceive.Length);
                    if (ClsGlobal.defaultSystemNo.Equals("9800"))
                    {
                        lintret = clsDownLoadIntf.ListenerPOS(bytReceive, 11);
                    }
                    else
                    {
                        lintret = clsDownLoadIntf.ListenerPOS(bytReceive, 14);
                    }
                }
                catch (System.Exception ex)
                {
                    ClsFormInfo2.LogError(ex);
                    break;
                }
                if (lintret > 0)
                {
                    LastlReceiveTime = DateTime.Now;
                    receivedata(bytReceive, lintret);
                }
                cntRefresh++;
                // Progress is shown only when savecount is a non-zero multiple of 10 that has not
                // been shown yet.
                if ((savecount % 10) == 0)
                {
                    if (savecount > oldsavecount)
                    {
                        ShowInfo("已接收数据" + savecount.ToString() + "条，还在继续，请等待...");
                        oldsavecount = savecount;
                    }
                }
            }
            while (true);
            ClsGlobal.objTempDataConnect.CommitTrans();
            if (savecount > 0)
            {
                ShowInfo("接收完成，共接收数据" + savecount.ToString() + "条;上传出错" + errorinsertcount.ToString() + "条");
                FillBill();
                FillChannel();
            }
            else
            {
                ShowInfo("未接收到任何数据。");
            }
        }

        private bool checkBinVer(bool sendCMD)
        {
            return ClsMainTransfer.checkBinVer(sendCMD, hasConnected, ref threadrunflag, ShowInfo, ShowTestInfo);
        }

         
    }

	
	 
}
