/*
 * Handles the serial link of a Windows Forms data-collection window. It lists serial ports,
 * switches controls between running and stopped states, builds an OLE DB connection string from
 * the database settings and opens one connection shared through DBAccess.EAI.ClsGlobal.
 * receivedata sorts each incoming frame by the value a protocol checker returns. Control frames
 * only bump counters or update the display. Result frames are parsed into a ClsScanInfo record and
 * passed to insertdata, and query frames are answered with paged data. The protocol variant is
 * chosen by the string in ClsGlobal.defaultSystemNo, and the psLastSerial entries for each channel
 * keep the last serials, the cached reply and the query data between calls.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO.Ports;
using DBAccess.EAI;
using Boundary.EAI;
using Control.DORREVIK;
using Entity.STK;

namespace Boundary.DORREVIK
{
	/// <summary>
	/// 入库数据采集
	/// </summary>
    public partial class frmMainAB : System.Windows.Forms.Form
    {
        #region 串口通讯
        /// <summary>
        /// Rebuilds the port list from SerialPort.GetPortNames and keeps the user's choice. The
        /// current text is read before Items.Clear so it can be selected again afterwards. If that
        /// port is no longer present, IndexOf gives -1, and setting SelectedIndex to -1 leaves
        /// nothing selected.
        /// </summary>
        private void FillComPort()//加载端口号
        {
            string sPort = cmbdefaultComPort.Text.Trim();
            cmbdefaultComPort.Items.Clear();

            // Get an array of strings that represent the serial port names, then
            // pass that array to the combo box items property.
            string[] sports = SerialPort.GetPortNames();
            for (int i = 0; i < sports.Length; i++)
            {
                cmbdefaultComPort.Items.Add(sports[i]);
            }

            cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(sPort);
        }
        /// <summary>
        /// 根据当前运行状态启用状态
        /// </summary>
        /// <param name="isOn">是打开状态</param>
        private void setStateMode(bool isOn)
        {
            // Start is the inverse of Stop. Download, upload and both settings tabs are locked
            // while running, so the port and database settings cannot be edited during a live
            // session.
            btnStart.Enabled = !isOn;
            btnStop.Enabled = isOn;
            btnDown.Enabled = !isOn;
            btnUp.Enabled = !isOn;
            tbpg4Setup.Enabled = !isOn;
            tbpg5SQLSetup.Enabled = !isOn;

            // The tray menu entries copy the button states set just above, so these lines must
            // stay after them, or the menu would show the previous state. Show stays visible in
            // both modes, and Exit only while stopped.
            tsmiShow.Visible = true;
            tsmiRun.Visible = btnStart.Enabled;
            tsmiPause.Visible = btnStop.Enabled;
            tsmiAccept.Visible = btnUp.Enabled;
            tsmiDown.Visible = btnDown.Enabled;
            tsmiExit.Visible = !isOn;

            toolStripProgressBar1.Visible = false;

            if (!isOn) toolStripStatusLabel3.Text = "ready";
            else toolStripStatusLabel3.Text = "start...";

        }
        /// <summary>
        /// 最小化窗口方法
        /// </summary>
        private void MinimizeForm()
        {
            // Hides the window and shows the tray icon so the form can be restored from there. The
            // balloon argument is its timeout in milliseconds.
            this.Hide();
            notifyIcon1.Visible = true;
            notifyIcon1.ShowBalloonTip(30);
        }
        //-------------------数据库连接---------------------------------
		/// <summary>
		/// 根据当前输入的数据获取数据库连接字符串
		/// </summary>
		/// <returns>数据库连接字符串</returns>
		public string getDBcon()
		{
			// Uses the database name typed into cmbDBname and falls back to a default when it is
			// empty.
			return getDBcon(true);
		}
        /// <summary>
        /// 根据当前输入的数据获取数据库连接字符串
        /// </summary>
        /// <returns>数据库连接字符串</returns>
        public string getDBcon(bool hasDBName)
        {
            // The trimmed text and the defaults below are written back into the combo box, so
            // calling this also changes what the user sees. Each provider radio button is tested
            // on its own. When none of the three is checked, the result stays empty, and
            // openconnect reports that as missing settings.
            cmbDBname.Text = cmbDBname.Text.Trim();
            string constr = string.Empty;
            string dbname = string.Empty;
            if (rdnMSSQL.Checked)
            {
                if (hasDBName)
                {
                    // With hasDBName the typed name is used, and an empty one becomes master,
                    // which is also written into the combo. Without it, master is used and the
                    // combo is left as it is.
                    if (cmbDBname.Text.Length == 0) cmbDBname.Text = "master";
                    dbname = cmbDBname.Text;
                }
                else
                {
                    dbname = "master";
                }
                // Windows authentication uses SSPI in place of a password. Otherwise the password
                // is put into the string together with Persist Security Info=True.
                if (rdnWindows.Checked)
                {
                    constr = "Provider=SQLOLEDB.1;Integrated Security=SSPI;Data Source=" + txtbServer.Text + "; User ID = " + txtbUser.Text + "; Initial Catalog = " + dbname;
                }
                else
                {
                    constr = "Provider=SQLOLEDB.1;Password=" + txtbPass.Text + ";Persist Security Info=True; Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Initial Catalog=" + dbname;
                }
            }
            if (rdnMySQL.Checked)
            {
                if (hasDBName)
                {
                    // MySQL follows the same defaulting rule, with mysql as the fallback name, and
                    // always carries the password.
                    if (cmbDBname.Text.Length == 0) cmbDBname.Text = "mysql";
                    dbname = cmbDBname.Text;
                }
                else
                {
                    dbname = "mysql";
                }
                constr = "Provider=MySQLProv;Password=" + txtbPass.Text + ";Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Database=" + dbname;
            }
            if (rdnOracle.Checked)
            {
                // IntPtr.Size is 8 in a 64-bit process, which uses the OraOLEDB provider; a 32-bit
                // process uses MSDAORA. The Oracle string has no database name, so hasDBName and
                // cmbDBname make no difference here.
                if (System.IntPtr.Size == 8)
                    constr = "Provider=OraOLEDB.Oracle.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
                else
                    constr = "Provider=MSDAORA.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
            }
            return constr;
        }

        /// <summary>
        /// Keeps an existing shared connection as it is and connects only when none exists yet.
        /// </summary>
        private bool openconnect()//如果存在旧连接则不更新
        {
            return openconnect(false);
        }
		/// <summary>
		/// 连接数据库
		/// </summary>
		/// <param name="reOpen">是否重连</param>
		/// <returns>是否成功连接</returns>
        private bool openconnect(bool reOpen)
        {
            // When ClsGlobal.isInsertDB is false, no database is needed, so this reports success
            // without touching the connection.
            if (!ClsGlobal.isInsertDB) return true;
            // A reconnect first closes any open connection and clears the shared reference, so the
            // block below always builds a new one. A failure while closing is logged and shown,
            // and returns false without trying a new connection.
            if (reOpen)
            {
                try
                {
                    if (DBAccess.EAI.ClsGlobal.objDataConnect != null)
                    {
                        if (DBAccess.EAI.ClsGlobal.objDataConnect.getConnection().State != ConnectionState.Closed)
                        {
                            DBAccess.EAI.ClsGlobal.objDataConnect.getConnection().Close();
                        }
                        DBAccess.EAI.ClsGlobal.objDataConnect = null;
                    }
                }
                catch (Exception exx)
                {
                    DBAccess.EAI.ClsGlobal.objErrorControl.WriteErrorLog("EU0001001", "重新连接数据库失败！", exx.Message, ClsGlobal.ConfigTypeName);
                    ShowInfo("重新连接数据库失败");
                    return false;
                }
            }
            // The new connection is stored in the shared DBAccess.EAI.ClsGlobal.objDataConnect
            // only after Open succeeds. On failure the reference stays null, so the next call
            // tries again.
            if (DBAccess.EAI.ClsGlobal.objDataConnect == null)
            {
                ShowInfo(BRATENO.Properties.Resources.rsConnectDB);
                string conStr = getDBcon();
                // An empty string comes from getDBcon when no provider radio button is checked.
                if (conStr.Length == 0)
                {
                    ShowInfo("请先设置数据库连接");
                    return false;
                }
                try
                {
                    OleDbConnection objOleDbConnection = new OleDbConnection();
                    objOleDbConnection.ConnectionString = conStr;
                    // Open throws on a bad server, bad credentials or a missing provider. The
                    // catch logs this under code EU0001001, shows a message and returns false.
                    objOleDbConnection.Open();
                    DBAccess.EAI.ClsGlobal.objDataConnect = new DBAccess.EAI.ClsDataConnect(objOleDbConnection);
                }
                catch (Exception exx)
                {
                    DBAccess.EAI.ClsGlobal.objErrorControl.WriteErrorLog("EU0001001", "数据库连接出错！", exx.Message, ClsGlobal.ConfigTypeName);
                    ShowInfo("连接数据库失败");

                    return false;
                }
                // Success is announced only after the open connection has been wrapped and stored.
                ShowInfo(BRATENO.Properties.Resources.rsConnectDBSuccess);

                return true;
            }
            else
                return true;
        }

        #region 数据处理
        /// <summary>
        /// 数据收到数据
        /// </summary>
        private void receivedata(byte[] data, int nBytesCount)
        {
            // In development mode, each raw frame is echoed as its length and ASCII text before
            // any parsing.
            if (DBAccess.EAI.ClsGlobal.isDevelop)
            {
                ShowTestInfo("收到数据:" + nBytesCount + ";" + ClsBitDataControl.GetAsciiString(data, nBytesCount));
            }
            byte bStationVal = 0;
            // The checker is picked by ClsGlobal.defaultSystemNo: the value 9800 uses
            // ClsRealTimeControl, and any other value uses Cls787RealTimeControl. Its result is
            // cast to a byte, and up to three switches below test that byte in turn.
            if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800"))//暂时采用新协议
            {
                bStationVal = (byte)ClsRealTimeControl.CheckData(data, nBytesCount);
            }
            else
            {
                bStationVal = (byte)Cls787RealTimeControl.CheckData(data, nBytesCount);
            }
            // The first switch handles control frames, as labelled by their case comments. A
            // handled value returns at the check after the switch; any other value falls through
            // to the packet switches.
            bool isdeal = true;
            switch (bStationVal)
            {
                // m_nStartFlag counts ENQ frames and the frames that carry seat or overwrite data,
                // and m_nEndFlag counts EOT frames. CloseonError resets both.
                case 0xff://ENQ =  10AB0505
                    m_nStartFlag++;
                    break;
                case 0x00://EOT =  10AB0404
                    m_nEndFlag++;
                    if (ClsGlobal.isDevelop)
                    {
                        ShowTestInfo("SHTP_CLOSE:" + m_nEndFlag);
                    }
                    break;
                case 0x01://SEAT = 10AB010195
                    this.SetTextBox(data);
                    m_nStartFlag++;
                    break;
                case 0x03://OVERWRITE,NEW 
                    this.AlterlistView(data);
                    m_nStartFlag++;
                    break;
                case 0x04://OVERWRITE,UPDATE
                    this.AlterlistView(data);
                    m_nStartFlag++;
                    break;
                // A verification error is only reported in development mode. It still counts as
                // handled, so neither later switch sees it.
                case 0xfe://OVERWRITE,ERROR 10AB0101FE8C 验证错误
                    if (ClsGlobal.isDevelop)
                        ShowTestInfo("验证失败");
                    break;
                default:
                    isdeal = false;
                    break;
            }
            if (isdeal) return;
            int datatype = 0;
            int tranType = 0;
            // The second switch flips bit 0x40 with XOR, so a checker result of 0x41 becomes 1
            // (result data) and 0x42 becomes 2 (query). Values without that bit gain it instead
            // and usually match no case, so they reach the third switch.
            byte bPack = bStationVal;
            bPack = (byte)(bPack ^ 0x40);
            isdeal = true;
            int nLength = 0;
            string shopsId = string.Empty;
            string comradeId = string.Empty;
            string selfCode = string.Empty;
            string selfName = string.Empty;
            string billNo = string.Empty;
            string stockCode = string.Empty;

            byte nPacketType = 0;
            int nFrameFlag, nSumFrame, temp;
            switch (bPack)
            {
                case 1://result data
                    // sendData receives the four-byte reply that the parser prepares for the
                    // device.
                    byte[] sendData = new byte[4];
                    ClsScanInfo objResult = new ClsScanInfo();
                    // Records on this path carry the configured COM port name. The 0x80 path
                    // further down stores the string USB instead.
                    objResult.nPort = DBAccess.EAI.ClsGlobal.defaultComPort;

                    bool isAnalyseData = false;
                    // Both parsers fill the ClsScanInfo fields by reference. The 787 variant also
                    // fills stock, comrade, operator and cRemark3. This path passes false as the
                    // third argument, while the 0x80 path passes true.
                    if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800"))//暂时采用新协议
                    {
                        isAnalyseData = ClsRealTimeControl.AnalyseData2(data, nBytesCount, false, sendData, ref objResult.cBarcode
                            , ref objResult.cBatch, ref objResult.cProductDate, ref objResult.cExpireDate
                            , ref objResult.cSelfID, ref objResult.cBill, ref objResult.nAmount, ref objResult.nPrice
                            , ref objResult.nOriginType
                            , ref objResult.nChannel, ref objResult.nSerial, ref objResult.cOPTime, ref objResult.cMachineNo
                            , ref objResult.nStartFlag, ref objResult.nEndFlag);
                    }
                    else
                    {
                        isAnalyseData = Cls787RealTimeControl.AnalyseData2(data, nBytesCount, false, sendData, ref objResult.cBarcode
                             , ref objResult.cBatch, ref objResult.cProductDate, ref objResult.cExpireDate
                             , ref objResult.cSelfID, ref objResult.cBill, ref objResult.cStock, ref objResult.cComrade
                             , ref objResult.nAmount, ref objResult.nPrice
                             , ref objResult.nOriginType
                             , ref objResult.nChannel, ref objResult.nSerial, ref objResult.cOPTime, ref objResult.cMachineNo
                             , ref objResult.cOperator
                             , ref objResult.nStartFlag, ref objResult.nEndFlag, ref objResult.cRemark3);
                    }
                    objResult.UploadType = 1;


                    try
                    {
                        // The reply is written before the channel, duplicate and validity checks,
                        // so the device receives it even when the record is dropped afterwards. A
                        // write failure goes to CloseonError, and processing still continues with
                        // the parsed record.
                        serialPort1.Write(sendData, 0, 4);
                    }
                    catch (Exception exx)
                    {
                        CloseonError(exx);
                    }
                    // nChannel indexes psLastSerial, so it must stay within 0..99, and
                    // psLastSerial needs at least 100 entries. An out-of-range channel is forced
                    // to 1 instead of being rejected, so such frames share channel 1's history.
                    if (objResult.nChannel > 99 || objResult.nChannel < 0)
                    {
                        objResult.nChannel = 1;
                    }
                    objResult.dtReceive = DateTime.Now;

                    // A frame is a duplicate when both its serial and its operation time equal the
                    // last ones stored for its channel. Outside development mode it is dropped by
                    // break. In development mode it is only reported and then processed like a new
                    // frame.
                    if (psLastSerial[objResult.nChannel].nLastSerial == (int)objResult.nSerial
                        && psLastSerial[objResult.nChannel].sOPTime == objResult.cOPTime)
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("重复" + objResult.nSerial);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The serial and time are stored before the validity check, so a frame that
                    // fails parsing still becomes the reference for the next duplicate test.
                    psLastSerial[objResult.nChannel].nLastSerial = (int)objResult.nSerial;
                    psLastSerial[objResult.nChannel].sOPTime = objResult.cOPTime;
                    if (!isAnalyseData)
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo(BRATENO.Properties.Resources.rsErrorLength);
                        }
                        break;
                    }
                    // Only records that passed parsing reach insertdata.
                    this.insertdata(objResult);
                    break;
                case 2://query data
                    tranType = 0;
                    datatype = 0;
                    uint nSerial = 0;
                    int nChannel = 0;
                    sendData = new byte[4];
                    int nPack = 0;
                    // Query frames are answered by this branch for system number X7LOT, or by the
                    // 787 branch for any other value. Both keep each channel's reply in
                    // psLastSerial, so a repeated serial can be answered again without rebuilding
                    // it.
                    if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("X7LOT"))
                    {
                        ClsDataQueryControl objDataQueryControl = new ClsDataQueryControl();
                        nLength = ClsRealTimeControl.AnalyseQueryData3(data, nBytesCount, sendData, ref shopsId, ref comradeId, ref selfCode, ref datatype
                            , ref tranType, ref nChannel, ref nSerial, ref billNo, ref selfName, ref stockCode, ref nPack);
                        if (nChannel > 99 || nChannel < 0)
                        {
                            nChannel = 1;
                        }
                        nPacketType = (byte)tranType;
                        // The same serial as the last query on this channel resends the stored
                        // SendData unchanged. Paged types 17, 18, 19, 20 and 24 are excluded,
                        // because for them a repeated serial moves on to the next frame further
                        // down.
                        if (psLastSerial[nChannel].nLastQuerySerial == (int)nSerial
                            && datatype != 17 && datatype != 18 && datatype != 19 && datatype != 20 && datatype != 24)//序列号未变，重发上次数据
                        {
                            if (ClsGlobal.isDevelop)
                            {
                                ShowInfo(nSerial.ToString());
                                ClsFormInfo.LogInfo("发送保留数据:" + psLastSerial[nChannel].returnlen + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].SendData, psLastSerial[nChannel].returnlen));
                            }
                            serialPort1.Write(psLastSerial[nChannel].SendData, 0, psLastSerial[nChannel].returnlen);
                            break;
                        }
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("包标识:" + nPacketType);
                            ShowTestInfo("序列号:" + nSerial);
                        }
                        // SendData is created once per channel with 128 bytes and then reused. The
                        // parser's header of nLength bytes is copied to its start, and the header,
                        // the three trailer bytes and one frame of data must all fit within those
                        // 128 bytes.
                        if (psLastSerial[nChannel].SendData == null) psLastSerial[nChannel].SendData = new byte[128];
                        for (int i = 0; i < nLength; i++)
                        {
                            psLastSerial[nChannel].SendData[i] = sendData[i];
                        }
                        psLastSerial[nChannel].returnlen = nLength;

                        switch (datatype)
                        {
                            case 17:
                            case 18:
                            case 19:
                            case 20:
                            case 24:
                                // A new serial rebuilds the channel's QueryDatas cache, which is
                                // created once with 2048 bytes, using the builder for the data
                                // type. Each builder's return value is stored as querylen, the
                                // byte count used for framing. Type 20 runs no builder, so
                                // querylen keeps its earlier value. Type 24 reaches the inner
                                // default and returns without a reply.
                                if (psLastSerial[nChannel].nLastQuerySerial != (int)nSerial)
                                {
                                    if (psLastSerial[nChannel].QueryDatas == null) psLastSerial[nChannel].QueryDatas = new byte[2048];
                                    switch (datatype)
                                    {
                                        case 17:
                                            psLastSerial[nChannel].querylen = objDataQueryControl.getconGoodsChar3(!ClsGlobal.isInsertDB, psLastSerial[nChannel].QueryDatas, 0, shopsId, selfCode, nPack, select_branch_no, false);
                                            break;
                                        case 18:
                                            psLastSerial[nChannel].querylen = objDataQueryControl.getconLotsChar(!ClsGlobal.isInsertDB, psLastSerial[nChannel].QueryDatas, 0, shopsId, selfCode, select_branch_no, false);
                                            break;
                                        case 19:
                                            psLastSerial[nChannel].querylen = objDataQueryControl.getconBillsChar(!ClsGlobal.isInsertDB, psLastSerial[nChannel].QueryDatas, 0, stockCode, shopsId, selfCode, select_branch_no, false);
                                            break;
                                        case 20:
                                            break;
                                        default:
                                            return;
                                    }
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("查询数据长度:" + psLastSerial[nChannel].querylen);
                                        ShowTestInfo("查询数据:" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].QueryDatas, psLastSerial[nChannel].querylen));
                                    }
                                    // The frame count is querylen divided by USBDATALength,
                                    // rounded up. The packet type byte holds the total count in
                                    // its high nibble and the frame to send in its low nibble,
                                    // starting at 1. Example with querylen 250 and a frame size of
                                    // 100: 2 remainder 50 gives 3 frames and a packet type of
                                    // 3*16+1 = 0x31. Empty data gives 0. The byte cast keeps eight
                                    // bits, so this layout holds at most 15 frames.
                                    temp = psLastSerial[nChannel].querylen / USBDATALength;
                                    if (psLastSerial[nChannel].querylen % USBDATALength > 0)
                                    {
                                        temp++;
                                    }
                                    if (temp == 0)
                                    {
                                        nPacketType = 0;
                                    }
                                    else
                                    {
                                        nPacketType = (byte)(temp * 16 + 1);//下一个包从1开始
                                    }
                                }
                                else
                                {
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("序列未变，处理后包标识:" + nPacketType);
                                    }
                                    // With a repeated serial, a packet type of 0 from the device
                                    // restarts paging at frame 1 using the cached querylen. Any
                                    // other value names the frame last sent.
                                    if (nPacketType == 0)
                                    {
                                        temp = psLastSerial[nChannel].querylen / USBDATALength;
                                        if (psLastSerial[nChannel].querylen % USBDATALength > 0)
                                        {
                                            temp++;
                                        }
                                        if (temp == 0)
                                        {
                                            nPacketType = 0;
                                        }
                                        else
                                        {
                                            nPacketType = (byte)(temp * 16 + 1);//下一个包从1开始
                                        }
                                    }
                                    else
                                    {
                                        // The byte cast after the left shift drops the high
                                        // nibble, and the right shift then yields the previous
                                        // frame number. Example 0x32: 0x320 becomes 0x20 and then
                                        // 2, while 0x32 >> 4 gives a total of 3. Since 3 > 2, the
                                        // next packet type is 3*16+2+1 = 0x33. Once the previous
                                        // frame has reached the total, the method returns and
                                        // nothing is sent.
                                        temp = (byte)(nPacketType << 4);
                                        temp >>= 4;
                                        int prePage = temp;//上一包
                                        temp = nPacketType;
                                        temp >>= 4;
                                        int page = temp;

                                        
                                        if (page>prePage)//中途更新无按包查询
                                        {
                                            nPacketType = (byte)(page * 16 + prePage + 1);//下一个包
                                        }
                                        else {
                                            return;
                                        }
                                    }

                                }
                                if (ClsGlobal.isDevelop)
                                {
                                    ShowTestInfo("处理后包标识:" + nPacketType);
                                }
                                // The trailer follows the parser header. It holds the data type
                                // byte, with bit 0x80 set when nPack is 1 (17 becomes 0x91), then
                                // the low byte of the serial, then the packet type.
                                nLength = psLastSerial[nChannel].returnlen;
                                if (nPack == 1)
                                {
                                    psLastSerial[nChannel].SendData[nLength] = (byte)datatype;
                                    psLastSerial[nChannel].SendData[nLength] ^= 0x80;
                                }
                                else
                                {
                                    psLastSerial[nChannel].SendData[nLength] = (byte)datatype;
                                }
                                nLength++;
                                psLastSerial[nChannel].SendData[nLength] = (byte)nSerial;

                                nLength++;
                                psLastSerial[nChannel].SendData[nLength] = nPacketType;
                                nLength++;

                                psLastSerial[nChannel].returnlen = nLength;
                                psLastSerial[nChannel].packageType = nPacketType;
                                // The packet type is split again into the frame to send (low
                                // nibble) and the total (high nibble), using the same shifts as
                                // above.
                                temp = (byte)(nPacketType << 4);
                                temp >>= 4;
                                nFrameFlag = temp;
                                temp = nPacketType;
                                temp >>= 4;
                                nSumFrame = temp;
                                // Frame 0 means there is no data, so only the header and trailer
                                // go out. Otherwise frame n starts at byte (n-1)*USBDATALength and
                                // is a full frame unless it is the last one. Example: querylen
                                // 250, frame size 100, frame 3: 250 is not above 300, so len is
                                // 250-200 = 50 and bytes 200..249 are copied.
                                if (nFrameFlag != 0)
                                {
                                    int len = 0;
                                    if (psLastSerial[nChannel].querylen > (nFrameFlag * USBDATALength))//非最后一包
                                    {
                                        len = USBDATALength;
                                    }
                                    else
                                    {
                                        len = psLastSerial[nChannel].querylen - (nFrameFlag - 1) * USBDATALength;
                                    }
                                    for (int i = 0; i < len; i++)
                                    {
                                        psLastSerial[nChannel].SendData[nLength + i] = psLastSerial[nChannel].QueryDatas[(nFrameFlag - 1) * USBDATALength + i];
                                        // returnlen ends up as the trailer end plus the copied
                                        // length. When len is 0 the loop body never runs, and
                                        // returnlen stays at the trailer end.
                                        psLastSerial[nChannel].returnlen = nLength + len;
                                    }
                                }
                                break;
                            // Types 1 to 4 get single replies. Their builders write after the
                            // header at offset nLength, and the value they return becomes the send
                            // length. Any other type returns without replying.
                            case 1:
                                psLastSerial[nChannel].returnlen = objDataQueryControl.getRecordChar(psLastSerial[nChannel].SendData, nLength, !ClsGlobal.isInsertDB);
                                break;
                            case 2:
                            case 3:
                            case 4:
                                psLastSerial[nChannel].returnlen = objDataQueryControl.getTypeRecordChar(psLastSerial[nChannel].SendData, nLength, (byte)tranType, shopsId, billNo, selfName, selfCode, comradeId, !ClsGlobal.isInsertDB);
                                break;
                            default:
                                return;
                        }
                        // A failed write goes to CloseonError, and the serial is still recorded
                        // below.
                        try
                        {
                            serialPort1.Write(psLastSerial[nChannel].SendData, 0, psLastSerial[nChannel].returnlen);
                        }
                        catch (Exception exx)
                        {
                            CloseonError(exx);
                        }
                        if (DBAccess.EAI.ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("发送数据:" + psLastSerial[nChannel].returnlen + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].SendData, psLastSerial[nChannel].returnlen));
                        }
                        // Recording the serial after the reply is built is what sends the next
                        // identical serial down the resend path, or to the next frame for paged
                        // types.
                        psLastSerial[nChannel].nLastQuerySerial = (int)nSerial;
                    }
                    else
                    {
                        // The 787 parser does not fill nPack, so it stays 0 and the data type byte
                        // is never flagged with 0x80 in this branch. Here the types excluded from
                        // a plain resend are 0, 17, 18, 19, 20 and 41.
                        nLength = Cls787RealTimeControl.AnalyseQueryData3(data, nBytesCount, sendData, ref datatype, ref tranType, ref nChannel, ref nSerial, ref stockCode, ref shopsId, ref selfCode);
                        if (nChannel > 99 || nChannel < 0)
                        {
                            nChannel = 1;
                        }
                        nPacketType = (byte)tranType;
                        if (psLastSerial[nChannel].nLastQuerySerial == (int)nSerial
                            && datatype != 17 && datatype != 18 && datatype != 19 && datatype != 20 && datatype != 0 && datatype != 41)//序列号未变，重发上次数据
                        {
                            if (ClsGlobal.isDevelop)
                            {
                                ShowInfo(nSerial.ToString());
                                ClsFormInfo.LogInfo("发送保留数据:" + psLastSerial[nChannel].returnlen + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].SendData, psLastSerial[nChannel].returnlen));
                            }
                            serialPort1.Write(psLastSerial[nChannel].SendData, 0, psLastSerial[nChannel].returnlen);
                            break;
                        }
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("包标识:" + nPacketType);
                            ShowTestInfo("序列号:" + nSerial);
                        }
                        if (psLastSerial[nChannel].SendData == null) psLastSerial[nChannel].SendData = new byte[128];
                        for (int i = 0; i < nLength; i++)
                        {
                            psLastSerial[nChannel].SendData[i] = sendData[i];
                        }
                        psLastSerial[nChannel].returnlen = nLength;

                        // Types 0 and 17 both use the X7 goods builder, and 19 uses the bills
                        // builder. Types 18, 20 and 41 run no builder, so querylen is whatever the
                        // channel held before. Paging, the trailer and the frame copy then follow
                        // the same steps as the X7LOT branch, and any other type returns without a
                        // reply.
                        switch (datatype)
                        {
                            case 0:
                            case 17:
                            case 18:
                            case 19:
                            case 20:
                            case 41:
                                if (psLastSerial[nChannel].nLastQuerySerial != (int)nSerial)
                                {
                                    if (psLastSerial[nChannel].QueryDatas == null) psLastSerial[nChannel].QueryDatas = new byte[2048];
                                    switch (datatype)
                                    {
                                        case 0:
                                        case 17:
                                            psLastSerial[nChannel].querylen = objDataQueryControl.getconGoodsChar3X7(!ClsGlobal.isInsertDB, psLastSerial[nChannel].QueryDatas, 0, shopsId, selfCode, select_branch_no, 1, false);
                                            break;
                                        case 18:
                                            break;
                                        case 19:
                                            psLastSerial[nChannel].querylen = objDataQueryControl.getconBillsChar(!ClsGlobal.isInsertDB, psLastSerial[nChannel].QueryDatas, 0, stockCode, shopsId, selfCode, select_branch_no, false);
                                            break;
                                        case 20:
                                            break;
                                        case 41:
                                            break;
                                        default:
                                            return;
                                    }
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("查询数据长度:" + psLastSerial[nChannel].querylen);
                                        ShowTestInfo("查询数据:" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].QueryDatas, psLastSerial[nChannel].querylen));
                                    }
                                    temp = psLastSerial[nChannel].querylen / USBDATALength;
                                    if (psLastSerial[nChannel].querylen % USBDATALength > 0)
                                    {
                                        temp++;
                                    }
                                    if (temp == 0)
                                    {
                                        nPacketType = 0;
                                    }
                                    else
                                    {
                                        nPacketType = (byte)(temp * 16 + 1);//下一个包从1开始
                                    }
                                }
                                else
                                {                                            
                                    // With a repeated serial, 0 restarts paging at frame 1. Any
                                    // other value asks for the frame after its low nibble, and the
                                    // method returns once all frames have gone out.
                                    if (nPacketType == 0)
                                    {
                                        temp = psLastSerial[nChannel].querylen / USBDATALength;
                                        if (psLastSerial[nChannel].querylen % USBDATALength > 0)
                                        {
                                            temp++;
                                        }
                                        if (temp == 0)
                                        {
                                            nPacketType = 0;
                                        }
                                        else
                                        {
                                            nPacketType = (byte)(temp * 16 + 1);//下一个包从1开始
                                        }
                                    }
                                    else
                                    {
                                        temp = (byte)(nPacketType << 4);
                                        temp >>= 4;
                                        int prePage = temp;//上一包
                                        temp = nPacketType;
                                        temp >>= 4;
                                        int page = temp;

                                        if (page > prePage)//中途更新无按包查询
                                        {
                                            nPacketType = (byte)(page * 16 + prePage + 1);//下一个包
                                        }
                                        else
                                        {
                                            return;
                                        }
                                    }

                                }
                                if (ClsGlobal.isDevelop)
                                {
                                    ShowTestInfo("处理后包标识:" + nPacketType);
                                }
                                nLength = psLastSerial[nChannel].returnlen;
                                if (nPack == 1)
                                {
                                    psLastSerial[nChannel].SendData[nLength] = (byte)datatype;
                                    psLastSerial[nChannel].SendData[nLength] ^= 0x80;
                                }
                                else
                                {
                                    psLastSerial[nChannel].SendData[nLength] = (byte)datatype;
                                }
                                nLength++;
                                psLastSerial[nChannel].SendData[nLength] = (byte)nSerial;

                                nLength++;
                                psLastSerial[nChannel].SendData[nLength] = nPacketType;
                                nLength++;

                                psLastSerial[nChannel].returnlen = nLength;
                                psLastSerial[nChannel].packageType = nPacketType;
                                temp = (byte)(nPacketType << 4);
                                temp >>= 4;
                                nFrameFlag = temp;
                                temp = nPacketType;
                                temp >>= 4;
                                nSumFrame = temp;
                                if (nFrameFlag != 0)
                                {
                                    int len = 0;
                                    if (psLastSerial[nChannel].querylen > (nFrameFlag * USBDATALength))//非最后一包
                                    {
                                        len = USBDATALength;
                                    }
                                    else
                                    {
                                        len = psLastSerial[nChannel].querylen - (nFrameFlag - 1) * USBDATALength;
                                    }
                                    for (int i = 0; i < len; i++)
                                    {
                                        psLastSerial[nChannel].SendData[nLength + i] = psLastSerial[nChannel].QueryDatas[(nFrameFlag - 1) * USBDATALength + i];
                                        psLastSerial[nChannel].returnlen = nLength + len;
                                    }
                                }
                                break;
                           
                            default:
                                return;
                        }
                        try
                        {
                            serialPort1.Write(psLastSerial[nChannel].SendData, 0, psLastSerial[nChannel].returnlen);
                        }
                        catch (Exception exx)
                        {
                            CloseonError(exx);
                        }
                        if (DBAccess.EAI.ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("发送数据:" + psLastSerial[nChannel].returnlen + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nChannel].SendData, psLastSerial[nChannel].returnlen));
                        }
                        psLastSerial[nChannel].nLastQuerySerial = (int)nSerial;
                    }
                    break;
                // These packet codes are accepted without any action. Marking them handled keeps
                // them from reaching the third switch.
                case 3://customer confirm package
                    break;
                case 4://array close
                    break;
                case 0x11:
                    break;
                case 0x12:
                    break;
                case 0x13:
                    break;
                case 0x14:
                    break;
                default:
                    isdeal = false;
                    break;
            }
            if (isdeal) return;
            // The third switch flips bit 0x80, so 0x83 becomes 3, a packet response, and 0x13
            // becomes 0x93, a mid-update response. Both are parsed like result data, but with true
            // as the third argument and USB as the port.
            bPack = bStationVal;
            bPack = (byte)(bPack ^ 0x80);
            isdeal = true;
            switch (bPack)
            {
                case 3://包回应
                case 0x93://中途更新回应
                    byte[] sendData = new byte[4];
                    ClsScanInfo objResult = new ClsScanInfo();
                    objResult.nPort = "USB";
                    bool isAnalyseData = false;
                    if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800"))//暂时采用新协议
                    {
                        isAnalyseData = ClsRealTimeControl.AnalyseData2(data, nBytesCount, true, sendData, ref objResult.cBarcode
                          , ref objResult.cBatch, ref objResult.cProductDate, ref objResult.cExpireDate
                          , ref objResult.cSelfID, ref objResult.cBill, ref objResult.nAmount, ref objResult.nPrice
                          , ref objResult.nOriginType
                          , ref objResult.nChannel, ref objResult.nSerial, ref objResult.cOPTime, ref objResult.cMachineNo
                          , ref objResult.nStartFlag, ref objResult.nEndFlag);
                    }
                    else
                    {
                        isAnalyseData = Cls787RealTimeControl.AnalyseData2(data, nBytesCount, true, sendData, ref objResult.cBarcode
                         , ref objResult.cBatch, ref objResult.cProductDate, ref objResult.cExpireDate
                         , ref objResult.cSelfID, ref objResult.cBill, ref objResult.cStock, ref objResult.cComrade
                         , ref objResult.nAmount, ref objResult.nPrice
                         , ref objResult.nOriginType
                         , ref objResult.nChannel, ref objResult.nSerial, ref objResult.cOPTime, ref objResult.cMachineNo
                         , ref objResult.cOperator
                         , ref objResult.nStartFlag, ref objResult.nEndFlag, ref objResult.cRemark3);
                    }
                    // This path writes nothing to the port. Duplicates and parse failures return
                    // directly instead of breaking out of the switch.
                    objResult.dtReceive = DateTime.Now;
                    if (objResult.nChannel > 99 || objResult.nChannel < 0)
                    {
                        objResult.nChannel = 1;
                    }
                    // The duplicate rules match the result-data path: the same serial and
                    // operation time on a channel are dropped outside development mode. The
                    // channel's history is updated before the validity check.
                    if (psLastSerial[objResult.nChannel].nLastSerial == (int)objResult.nSerial
                        && psLastSerial[objResult.nChannel].sOPTime == objResult.cOPTime)
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("重复" + objResult.nSerial);
                        }
                        else
                        {
                            return;
                        }
                    }
                    psLastSerial[objResult.nChannel].nLastSerial = (int)objResult.nSerial;
                    psLastSerial[objResult.nChannel].sOPTime = objResult.cOPTime;
                    if (!isAnalyseData)
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo(BRATENO.Properties.Resources.rsErrorLength);
                        }
                        return;
                    }
                    this.insertdata(objResult);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the start counter to 0 and the end counter to 1, clears threadrunflag, and always
        /// returns true.
        /// </summary>
        private bool CloseonError(Exception ex)
        {
            m_nStartFlag = 0;
            m_nEndFlag = 1;
            threadrunflag = false;
            return true;
        }


        #endregion
        #endregion
        /// <summary>
        /// When called off the UI thread, listView2 reports InvokeRequired, and the method calls
        /// itself through a delegate on the form's thread; Invoke waits for that call to finish.
        /// The row index is the item count before the add, so rows are numbered from 0. The message
        /// goes into the fourth column and a timestamp with ten-thousandths of a second into the
        /// eighth. The message also becomes the status bar text. Any exception is shown and turns
        /// into false.
        /// </summary>
        private bool ShowInfo(string msg)
        {
            try
            {
                if (listView2.InvokeRequired)
                {
                    ShowInfoCallback sic = new ShowInfoCallback(ShowInfo);
                    this.Invoke(sic, new object[] { msg });
                }
                else
                {
                    int index = listView2.Items.Count;
                    ListViewItem item2 = new ListViewItem(new string[] { index.ToString() 
                            ,string.Empty,string.Empty,msg,string.Empty,string.Empty,string.Empty,DateTime.Now.ToString(ClsGlobal.dtFormat+".ffff"),string.Empty});
                    listView2.Items.Add(item2);
                    this.toolStripStatusLabel3.Text = msg;
                }
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsOPFail, ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Uses the same marshalling as ShowInfo, but tests btnUp, which belongs to the same form.
        /// The row has a fixed label in the fourth column and the message joined with the timestamp
        /// in the ninth, and the status bar is left unchanged.
        /// </summary>
        private bool ShowTestInfo(string msg)
        {
            try
            {
                if (btnUp.InvokeRequired)
                {
                    ShowTestInfoCallback sic = new ShowTestInfoCallback(ShowTestInfo);
                    this.Invoke(sic, new object[] { msg });
                }
                else
                {
                    int index = listView2.Items.Count;
                    ListViewItem item2 = new ListViewItem(new string[] { index.ToString() 
                    ,string.Empty,string.Empty,"收到信息",string.Empty,string.Empty,string.Empty,string.Empty,msg+","+DateTime.Now.ToString(ClsGlobal.dtFormat+".ffff") });
                    listView2.Items.Add(item2);

                }
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowError(this, BRATENO.Properties.CommResource.rsOPFail, ex);
                return false;
            }

            return true;
        }
	}
}
