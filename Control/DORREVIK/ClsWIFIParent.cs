/*
 * Serves as the base class for the device communication handlers: it keeps per-slot transfer
 * state, maps received file names to data types through acceptfiletypes, and shows progress and
 * saved scans in a ListView from any thread. Callers set the list view with setMessagebox and
 * reset the 256 SocketInfo slots with setData before receiving, and ClearData closes any file
 * streams the slots still hold. insertdata is the path for a received scan: it moves to the UI
 * thread, cleans and reshapes the record, saves it through ClsDataOPJointControl, and adds a row
 * describing the result. ShowThreadInfo also serves ClsWIFIDataControl, which logs sent frames
 * through it in develop mode.
 */
using DBAccess;
using DBAccess.EAI;
using System;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BRATENO.Properties;

namespace Control.DORREVIK
{
    public class ClsWIFIParent
    {
        /// <summary>
        /// 0=数据库资料传出格式--例如上传,datatype,fiename, fieldlist, wherescence;
        /// 1=从外挂端接收数据格式--例如 datatype,filename
        /// </summary>
        public string[][] sendfiletypes;
        /// <summary>
        /// 接收--datatype, filename
        /// datatype=0 Master
        /// datatype=1 bills
        /// datatype=2 trace
        /// datatype=3 detail
        /// datatype=4 index
        /// datatype=5 lots
        /// datatype=6 user
        /// datatype=7 branch
        /// datatype=8 vendor
        /// datatype=9 customer
        /// </summary>
        public string[][] acceptfiletypes;

        /// <summary>
        /// Set by setData and passed with each scan to insertDB in database mode.
        /// </summary>
        protected string select_branch_no;

        /// <summary>
        /// Target of every display method. ShowThreadInfo returns false while it is null; Freshdata
        /// and insertdata catch the resulting exception and return false.
        /// </summary>
        protected ListView listView2;
        protected UdpClient c = null;
        protected string[] BillTypes = null;
        protected ClsDataControl objdataControl = new ClsDataControl();
        protected ClsDataOPJointControl objOPJointControl = new ClsDataOPJointControl();
        protected byte[] SendData = new byte[10];

        /// <summary>
        /// SocketInfo is a struct, so its fields must be changed through UDPSocketInfos[i]
        /// directly, as setData and ClearData do; changing a copy held in a local would leave the
        /// slot untouched.
        /// </summary>
        protected SocketInfo[] UDPSocketInfos = null;
        protected struct SocketInfo
        {
            public int nPACKCOUNT;
            public int nPACKSERIAL;
            public int nPACKREMAINER;
            public FileStream fs;
            public int nSERIAL;
            public int nREPEATCOUNT;
            public int insertcount;
            public byte[] SendData;
            public byte[] QueryDatas;
            public int packageindex;
            public int returnlen;
            public int querylen;
            public byte Command;
            public byte[] wifivalues;
        }
        protected delegate bool ShowCallback(Entity.STK.ClsScanInfo objScanInfo);
        protected delegate bool ShowFreshCallback(int count, int totalcount, int nPackSerial);
        protected delegate bool ShowThreadInfoCallback(string info);

        protected Encoding encoding = System.Text.Encoding.UTF8;
        protected bool m_bSAVEDBFlag = false;
        protected bool m_Process_Flag = false;
        /// <summary>
        /// Static, so a single flag is shared by every instance.
        /// </summary>
        public static bool threadrunflag = false;

        public ClsWIFIParent()
        {
            // All 256 slots start zeroed, with nSERIAL at 0 until setData sets it to -1.
            UDPSocketInfos = new SocketInfo[256];
            m_bSAVEDBFlag = false;
        }
        /// <summary>
        /// 基类产品线方法。通过save例子名查找文件名例如------3=IDX===成为GOODS_INDEX.dbf--配置文件name=CSVFILENAMES
        /// </summary>
        public string getSaveFileName(int datatype)
        {
            // With no table set, this returns a fixed name. Otherwise it returns column 0 of row
            // datatype, and a datatype outside the array throws.
            if (acceptfiletypes == null)
                return "TESTDATA.DBF";
            else
                return acceptfiletypes[datatype][0];
        }
        /// <summary>
        /// 通过已经收到的文件名找到月type
        /// </summary>
        public int getSavedatatype(string FileName)
        {
            if (acceptfiletypes == null)
                return -1;
            // The scan starts at row 1, so row 0 is never matched. The name is upper-cased but the
            // table entry is not, so entries must be upper case to match. The first row whose
            // entry occurs anywhere in the name wins; e.g. with "GOODS" in row 1 and "GOODS_INDEX"
            // in row 4, "goods_index.dbf" returns 1.
            for (int i = 1; i < acceptfiletypes.GetLength(0); i++)
            {
                if (FileName.ToUpper().IndexOf(acceptfiletypes[i][0]) >= 0)
                    return i;
            }
            return -1;
        }

        public virtual void setMessagebox(ListView lv)
        {
            listView2 = lv;
        }
        /// <summary>
        /// 客户端调用——设置状态。然后正式开始登陆----通讯模块初始化时调用。
        /// </summary>
        public void setData(string branch_no)
        {
            // Resets every slot's counter and serial, so it must run before transfers reuse the
            // slots.
            select_branch_no = branch_no;
            for (int i = 0; i < this.UDPSocketInfos.Length; i++)
            {
                UDPSocketInfos[i].insertcount = 0;
                UDPSocketInfos[i].nSERIAL = -1;
            }
        }
        public void setBillStrings(ComboBox cmbBill)
        {
            // Copies every item except the first. An empty combo box gives a size of -1, and
            // creating the array then throws.
            BillTypes = new string[cmbBill.Items.Count - 1];
            for (int i = 0; i < cmbBill.Items.Count - 1; i++)
            {
                BillTypes[i] = cmbBill.Items[i + 1].ToString();
            }
        }
        #region virtual public methods

        protected void ClearData()
        {
            // Closes and clears each slot's open file stream and leaves slots without one alone,
            // so calling it again is harmless.
            for (int i = 0; i < UDPSocketInfos.Length; i++)
            {
                if (UDPSocketInfos[i].fs != null)
                {
                    UDPSocketInfos[i].fs.Close();
                    UDPSocketInfos[i].fs = null;
                }
            }
        }
        public bool ShowThreadInfo(string info)
        {
            // Returns false without a list view, and also when adding the row throws.
            if (listView2 == null)
                return false;
            try
            {
                // 检查是否必须用 Invoke.
                if (listView2.InvokeRequired)
                {
                    // 在其他线程上调用，交给 UI 线程.
                    ShowThreadInfoCallback d = new ShowThreadInfoCallback(ShowThreadInfo);
                    // Invoke blocks until the UI thread has added the row. The inner result is
                    // dropped, so this branch returns true.
                    listView2.Invoke(d, new object[] { info });
                }
                else
                {
                    // 已在 UI 线程上，直接更新界面.
                    int idx = listView2.Items.Count;
                    ListViewItem newItem = new ListViewItem(
                          new string[] { idx.ToString(), string.Empty, string.Empty, info, string.Empty, string.Empty, string.Empty, DateTime.Now.ToString("HH:mm:ss.ffff") });
                    listView2.Items.Add(newItem);
                    // DoEvents and a 10 ms sleep let the list repaint between rows, at the cost of
                    // pausing the UI thread for each message.
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        protected bool Freshdata(int count, int totalcount, int nPackSerial)
        {
            try
            {
                // 检查是否必须用 Invoke.
                if (listView2.InvokeRequired)
                {
                    // 在其他线程上调用，交给 UI 线程.
                    ShowFreshCallback d = new ShowFreshCallback(Freshdata);
                    listView2.Invoke(d, new object[] { count, totalcount, nPackSerial });
                }
                else
                {
                    // 已在 UI 线程上，直接更新界面.
                    int idx = listView2.Items.Count;
                    ListViewItem newItem = null;
                    // Subtotal row for a package: count goes in column 3, totalcount in column 5,
                    // nPackSerial in column 6, then the time. The new row is scrolled into view
                    // and selected.
                    newItem = new ListViewItem(
                        new string[] {idx.ToString(),"包小计" , string.Empty,
                        count.ToString(),string.Empty,totalcount.ToString(),nPackSerial.ToString(),
                         DateTime.Now.ToString("HH:mm:ss.ffff"),string.Empty,string.Empty });
                    listView2.Items.Add(newItem);
                    listView2.Items[listView2.Items.Count - 1].EnsureVisible();
                    listView2.Items[listView2.Items.Count - 1].Selected = true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        protected virtual bool insertdata(Entity.STK.ClsScanInfo objScanInfo)
        {
            try
            {
                if (listView2.InvokeRequired)
                {
                    // 它位于threads的调函数.Marshal it to the UI thread.
                    ShowCallback d = new ShowCallback(insertdata);
                    // Unlike the other display methods, this passes back the UI-thread result, so
                    // the caller learns whether the save path finished.
                    return (bool)listView2.Invoke(d, new object[] { objScanInfo });
                }
                else
                {
                    // Outside develop mode, an origin type outside 0 to 10 rejects the record; in
                    // develop mode it is only logged and processing goes on.
                    if (objScanInfo.nOriginType < 0 || objScanInfo.nOriginType > 10)
                    {
                        if (ClsGlobal.isDevelop)
                            ShowThreadInfo(Resources.rsIncompleteInfo + objScanInfo.cBarcode);
                        else
                            return false;
                    }
                    // When defaultNumber is set, a barcode counted as 1 carries its amount in its
                    // last defaultNumber characters. With defaultNumber 3, "6901234005" becomes
                    // barcode "6901234" with amount 5. If that suffix is not a number, the amount
                    // stays 1 and the barcode is kept whole, carriage returns included.
                    if (objScanInfo.nAmount == 1 && ClsGlobal.defaultNumber > 0 &&
                        objScanInfo.cBarcode.Length > ClsGlobal.defaultNumber)
                    {
                        string barcode = objScanInfo.cBarcode.Replace("\r", "");
                        string strbarcode = barcode.Substring(0, barcode.Length - ClsGlobal.defaultNumber);
                        string stramount = barcode.Substring(barcode.Length - ClsGlobal.defaultNumber, ClsGlobal.defaultNumber);
                        try
                        {
                            objScanInfo.nAmount = Int16.Parse(stramount);
                            objScanInfo.cBarcode = strbarcode;
                        }
                        catch
                        {
                            objScanInfo.nAmount = 1;
                        }
                    }
                    // Captured before ClsJointScanDataControl.update runs, so the develop-mode
                    // status shows this value as it stood here.
                    string remark1 = objScanInfo.cRemark1;
                    // Strips NUL padding from each text field that is set.
                    if (objScanInfo.cBarcode != null) objScanInfo.cBarcode = objScanInfo.cBarcode.Replace("\0", "");
                    if (objScanInfo.cBatch != null) objScanInfo.cBatch = objScanInfo.cBatch.Replace("\0", "");
                    if (objScanInfo.cSelfID != null) objScanInfo.cSelfID = objScanInfo.cSelfID.Replace("\0", "");
                    if (objScanInfo.cProductDate != null) objScanInfo.cProductDate = objScanInfo.cProductDate.Replace("\0", "");
                    if (objScanInfo.cExpireDate != null) objScanInfo.cExpireDate = objScanInfo.cExpireDate.Replace("\0", "");
                    if (objScanInfo.cMachineNo != null) objScanInfo.cMachineNo = objScanInfo.cMachineNo.Replace("\0", "");
                    if (objScanInfo.cBill != null) objScanInfo.cBill = objScanInfo.cBill.Replace("\0", "");

                    // A machine number whose first byte in the system default encoding falls
                    // outside 32 to 127 is dropped; otherwise it is cut to at most 40 bytes.
                    if (objScanInfo.cMachineNo.Length > 0)
                    {
                        byte[] b2 = Encoding.Default.GetBytes(objScanInfo.cMachineNo);
                        if (b2[0] < 32 || b2[0] > 127)
                        {
                            objScanInfo.cMachineNo = string.Empty;
                        }
                        else
                        {
                            objScanInfo.cMachineNo = Encoding.Default.GetString(b2, 0, Math.Min(40, b2.Length));
                        }
                    }

                    // Under the WIFI system number, origin types 0 to 3 are remapped (0 to 3, 1 to
                    // 0, 3 to 1, 2 unchanged), and other values pass through.
                    if (ClsGlobal.defaultSystemNo.Equals("WIFI"))
                    {
                        switch (objScanInfo.nOriginType)
                        {
                            case 0:
                                objScanInfo.nOriginType = 3;
                                break;
                            case 1:
                                objScanInfo.nOriginType = 0;
                                break;
                            case 2:
                                objScanInfo.nOriginType = 2;
                                break;
                            case 3:
                                objScanInfo.nOriginType = 1;
                                break;
                        }
                    }
                    ClsJointScanDataControl.update(objScanInfo);
                    string strInfo = string.Empty;
                    bool bsuccess = false;
                    int nret = -1;
                    // bUseFlag stays N unless a save reports success below.
                    objScanInfo.bUseFlag = "N";
                    if (ClsGlobal.isInsertDB)
                    {
                        // Database mode writes both the holding table and the main table. bsuccess
                        // ends up as the last result that returned 0 or 2, and any other return
                        // code leaves it unchanged.
                        nret = objOPJointControl.insertScanInfo(objScanInfo, false);
                        switch (nret)
                        {
                            case 0:
                                strInfo += "保存到临时表 ";
                                bsuccess = true;
                                break;
                            case 2:
                                strInfo += "保存到临时表失败　";
                                bsuccess = false;
                                break;
                        }

                        nret = objOPJointControl.insertDB(objScanInfo, select_branch_no);
                        switch (nret)
                        {
                            case 0:
                                strInfo += CommResource.rsSaveDBSuccess;
                                bsuccess = true;
                                break;
                            case 2:
                                strInfo += CommResource.rsSaveDBFail;
                                bsuccess = false;
                                break;
                        }
                    }
                    else
                    {
                        // Local mode saves only through insertScanInfo, with its second argument
                        // true.
                        nret = objOPJointControl.insertScanInfo(objScanInfo, true);
                        switch (nret)
                        {
                            case 0:
                                strInfo += "保存到本地 ";
                                bsuccess = true;
                                break;
                            case 2:
                                strInfo += "保存到本地失败　";
                                bsuccess = false;
                                break;
                        }
                    }
                    if (bsuccess)
                    {
                        objScanInfo.bUseFlag = "Y";
                    }
                    else
                    {
                        objScanInfo.bUseFlag = "N";
                    }
                    // strInfo is empty here only when no save call returned 0 or 2.
                    if (strInfo.Length == 0)
                        strInfo = Resources.rsNoProcess;

                    // Develop mode replaces the save status with the receive time and cRemark1 as
                    // it was before cleaning.
                    if (ClsGlobal.isDevelop)
                        strInfo = objScanInfo.dtReceive.ToString(ClsGlobal.dtFormat + ".ffff") + "," + remark1;
                    else
                        strInfo = objScanInfo.dtReceive.ToString(ClsGlobal.dtFormat + ".ffff") + strInfo;
                    // The row's columns are: index, type, self id, barcode, batch, amount, price,
                    // status text, bill and channel.
                    int idx = listView2.Items.Count;
                    ListViewItem newItem = null;
                    newItem = new ListViewItem(
                        new string[] {idx.ToString(),objScanInfo.nType , objScanInfo.cSelfID ,objScanInfo.cBarcode,objScanInfo.cBatch,
                        objScanInfo.nAmount.ToString(),objScanInfo.nPrice.ToString(), strInfo,objScanInfo.cBill,objScanInfo.nChannel.ToString() });
                    listView2.Items.Add(newItem);

                    // Develop mode also writes the same fields, colon-separated, to the log.
                    if (ClsGlobal.isDevelop)
                    {
                        string info = objScanInfo.nType + ":" + objScanInfo.cBill + ":" + objScanInfo.cSelfID + ":" + objScanInfo.cBarcode + ":"
                             + objScanInfo.nAmount.ToString() + ":" + objScanInfo.nPrice.ToString() + ":" + objScanInfo.nChannel.ToString()
                             + ":" + strInfo;
                        Boundary.EAI.ClsFormInfo.LogInfo(info);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the UI-thread work is reported and becomes false, which the
                // Invoke path passes back to the caller.
                Boundary.EAI.ClsFormInfo.ShowSaveFail(null, ex);
                return false;
            }
            return true;
        }
        #endregion
    }
}
