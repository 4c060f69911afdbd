/*
 * Decodes frames that a device sends over the serial port or over USB, and answers them.
 * receivedata classifies each frame with the configured real-time parser and counts start and end
 * markers. It acknowledges scan records and passes them to insertdata. It answers query requests
 * with results from ClsDataQueryControl, split into numbered packets. Per-channel state in
 * psLastSerial holds the last scan serial and operation time, the last query serial, the reply
 * buffer SendData with its length, and the cached query result QueryDatas. With that state, a
 * repeated serial can be ignored, replayed or answered with the next packet. openconnect manages
 * the shared OleDb connection in ClsGlobal.objDataConnect. ShowInfo and ShowTestInfo marshal
 * status rows onto the UI thread. CloseonError resets the marker counters and clears
 * threadrunflag; receivedata calls it when a serial write fails, and it is also handed to
 * ClsMainTransfer.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using Control.DORREVIK;
using Entity.STK;
using Boundary.EAI;
using DBAccess.EAI;
using BRATENO.Properties;
using System.IO.Ports;
namespace Boundary.DORREVIK
{
    public partial class frmMainSAAS : System.Windows.Forms.Form
    {
        /// <summary>
        /// Ensures ClsGlobal.objDataConnect holds an open OleDb connection and returns whether the
        /// caller may go on. With reOpen true, any existing connection is torn down first, so a
        /// fresh one is always built from getDBcon().
        /// </summary>
        bool openconnect(bool reOpen)
        {       
            // When database inserts are switched off, success is reported without touching any
            // connection; the query calls below pass !ClsGlobal.isInsertDB for the same mode.
            if (!ClsGlobal.isInsertDB) return true;
            // A forced reconnect first closes and drops the current object, so that the block at
            // the null check below builds a new one.
            if (reOpen)
            {
                try
                {
                    if (ClsGlobal.objDataConnect != null)
                    {
                        // Close is only called on a connection that is not already Closed.
                        if (ClsGlobal.objDataConnect.getConnection().State != System.Data.ConnectionState.Closed)
                        {
                            ClsGlobal.objDataConnect.getConnection().Close();
                        }
                        // Setting the global to null is what makes the following null check open a
                        // new connection.
                        ClsGlobal.objDataConnect = null;
                    }
                }
                catch (Exception ex)
                {
                    // If closing throws before the global is cleared, the old object stays
                    // assigned and false is returned without trying to reconnect.
                    DBAccess.EAI.ClsGlobal.objErrorControl.WriteErrorLog("EU0001001", "重新连接数据库失败！", ex.Message, ClsGlobal.ConfigTypeName );
                    ShowInfo("重新连接数据库失败");
                    return false;
                }
            }
            // Without reOpen, an existing object is accepted as it is; its connection state is not
            // checked.
            if (ClsGlobal.objDataConnect == null)
            {
                ShowInfo(Resources.rsConnectDB);
                string con = getDBcon();
                // An empty connection string stops here with a prompt, before any OleDb object is
                // created.
                if (con.Length == 0)
                {
                    ShowInfo("请先设置数据库连接");
                    return false;
                }
                try
                {
                    // The connection is opened before it is wrapped, so the global is only
                    // assigned once Open succeeds; on failure it stays null and the next call
                    // tries again.
                    System.Data.OleDb.OleDbConnection conn = new System.Data.OleDb.OleDbConnection();
                    conn.ConnectionString = con;
                    conn.Open();
                    ClsGlobal.objDataConnect = new ClsDataConnect(conn);
                }
                catch (Exception ex)
                {
                    ClsGlobal.objErrorControl.WriteErrorLog("EU0001001", "数据库连接出错！", ex.Message, ClsGlobal.ConfigTypeName );
                    ShowInfo("连接数据库失败");
                    return false;
                }
                // The success message is shown only after a new connection was opened; the plain
                // else below returns true silently.
                ShowInfo(Resources.rsConnectDBSuccess);
                return true;
            }
            else
                return true;
        }
        /// <summary>
        /// Handles one received frame of nBytesCount bytes. The parser's return code is tried
        /// against three successive switches: control codes, then the code XOR 0x40 (scan records
        /// and query requests), then the code XOR 0x80 (USB scan records). Each switch sets bFlag
        /// when it matched, and the method returns as soon as one of them has handled the frame.
        /// </summary>
        void receivedata(byte[] data, int nBytesCount)//收到数据
        {
            #region 测试
            // In develop mode every raw frame is dumped as ASCII into the list before it is
            // parsed.
            if (ClsGlobal.isDevelop)
            {
                ShowTestInfo("收到数据:" + nBytesCount.ToString() + ";" + ClsBitDataControl.GetAsciiString(data, nBytesCount));
            }
            #endregion
            int nRet = 0;
            // System number "9800" selects ClsRealTimeControl for validation; every other system
            // number uses Cls787RealTimeControl.
            if (ClsGlobal.defaultSystemNo.Equals("9800"))
            {
                nRet = ClsRealTimeControl.CheckData(data, nBytesCount);
            }
            else //X7
            {
                nRet = Cls787RealTimeControl.CheckData(data, nBytesCount);
            }
            bool bFlag = true;
            // Only the low byte of the parser's code is compared here.
            switch ((byte)nRet)
            {
                // 0xFF counts a start marker only.
                case 0xFF:
                    ++m_nStartFlag;
                    break;
                // 0x00 counts an end marker; m_nEndFlag is also forced to 1 by CloseonError.
                case 0x00:
                    ++m_nEndFlag;

                    #region 测试
                    if (ClsGlobal.isDevelop)
                    {
                        ShowTestInfo("SHTP_CLOSE:" + m_nEndFlag.ToString());
                    }
                    #endregion
                    break;
                // 0x01 updates the text boxes from the frame and counts it as a start.
                case 0x01:
                    SetTextBox(data);
                    ++m_nStartFlag;
                    break;
                // 0x03 and 0x04 both update the list view from the frame and count as a start.
                case 0x03:
                    AlterlistView(data);
                    ++m_nStartFlag;
                    break;
                case 0x04:
                    AlterlistView(data);
                    ++m_nStartFlag;
                    break;
                // 0xFE is a failed validation; outside develop mode it is dropped without any
                // trace.
                case 0xFE:
                    if (ClsGlobal.isDevelop)
                        ShowTestInfo("验证失败");
                    break;
                // Any other code is left for the next two switches.
                default:
                    bFlag = false;
                    break;
            }
            // Control codes end processing here.
            if (bFlag) return;
            int nRetCount = 0;//转发返回数据长度
            byte nStreamNo = 0;//包标识
            // XOR with 0x40 maps the code to a frame type: for example, 0x41 becomes 0x01 (scan
            // record) and 0x42 becomes 0x02 (query request). The codes 0x43, 0x44 and 0x51 to 0x54
            // map to types that are accepted and ignored.
            int nBagType = (byte)nRet;
            nBagType ^= 0x40;
            bFlag = true;
            // These locals receive the fields of a query request from the query parsers by
            // reference.
            string sBarcode = string.Empty, sLotNo = string.Empty, sSelfID = string.Empty, sStartTime = string.Empty, sEndTime = string.Empty, sBill = string.Empty;
            int cPackageSize = 0;
            switch (nBagType)
            {
                //扫描数据
                case 0x01:
                    // The parser fills these four bytes, and they are written back to the port as
                    // the acknowledgement. A new array is zeroed, so any byte the parser leaves
                    // untouched goes out as zero.
                    byte[] bResponse = new byte [4]; //四个应答字节
                    ClsScanInfo psRealTimeData = new Entity.STK.ClsScanInfo();
                    psRealTimeData.nPort = ClsGlobal.defaultComPort;
                    bool bRet = false;
                    if (ClsGlobal.defaultSystemNo.Equals("9800"))
                    {
                        // The third argument is false on this serial path and true on the USB path
                        // further down.
                        bRet = ClsRealTimeControl.AnalyseData2(data, nBytesCount, false, bResponse, ref psRealTimeData.cBarcode, ref psRealTimeData.cBatch, ref psRealTimeData.cProductDate, ref psRealTimeData.cExpireDate, ref psRealTimeData.cSelfID, ref psRealTimeData.cBill,
                        ref psRealTimeData.nAmount, ref psRealTimeData.nPrice, ref psRealTimeData.nOriginType, ref psRealTimeData.nChannel, ref psRealTimeData.nSerial, ref psRealTimeData.cOPTime,
                        ref psRealTimeData.cMachineNo, ref psRealTimeData.nStartFlag, ref psRealTimeData.nEndFlag);
                    }
                    else // X7
                    {
                        bRet=Cls787RealTimeControl.AnalyseData2(data,
                     nBytesCount,
                     false,
                     bResponse,
                        ref psRealTimeData.cBarcode,
                        ref psRealTimeData.cBatch,
                        ref psRealTimeData.cProductDate,
                        ref psRealTimeData.cExpireDate,
                        ref psRealTimeData.cSelfID,
                        ref psRealTimeData.cBill,
                        ref psRealTimeData.cStock, //库房
                        ref psRealTimeData.cComrade,//同事
                        ref psRealTimeData.nAmount,
                        ref psRealTimeData.nPrice,
                        ref psRealTimeData.nOriginType,
                        ref psRealTimeData.nChannel,
                        ref psRealTimeData.nSerial,
                        ref psRealTimeData.cOPTime,
                        ref psRealTimeData.cMachineNo,
                        ref psRealTimeData.cOperator ,//操作员
                        ref psRealTimeData.nStartFlag,
                        ref psRealTimeData.nEndFlag ,
                        ref psRealTimeData.cRemark3//产地
                        );

                    }
                    //发送应答数据
                    try
                    {
                        // The acknowledgement is sent before the duplicate and parse checks, so
                        // the device gets a reply even for frames that are then discarded.
                        serialPort1.Write(bResponse, 0, 4);
                    }
                    catch (Exception ex)
                    {
                        // A failed write stops the receive loop through threadrunflag, but this
                        // frame is still processed and may still be inserted.
                        CloseonError(ex);
                    }

                    // Channels above 99 are folded into channel 1 before psLastSerial is indexed,
                    // which keeps the index at most 99.
                    if (psRealTimeData.nChannel > 99)
                    {
                        psRealTimeData.nChannel = 1;
                    }
                    // The receive time is taken from the local clock, not from the frame.
                    psRealTimeData.dtReceive = System.DateTime.Now;
                    // A scan counts as a duplicate when both the serial and the operation time
                    // match the last record on its channel. In develop mode a duplicate is only
                    // reported and is then stored again.
                    if (psLastSerial[psRealTimeData.nChannel].nLastSerial == (int)psRealTimeData.nSerial && psLastSerial[psRealTimeData.nChannel].sOPTime == psRealTimeData.cOPTime)//防止重复
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo("重复" + psRealTimeData.nSerial.ToString());
                        }
                        else
                        {
                            // This break leaves the frame-type switch; bFlag is still true, so the
                            // method returns without inserting.
                            break;
                        }
                    }
                    // The dedupe state is updated before the parse result is checked, so a frame
                    // that fails to parse still becomes the last one for its channel.
                    psLastSerial[psRealTimeData.nChannel].nLastSerial = (int)psRealTimeData.nSerial;
                    psLastSerial[psRealTimeData.nChannel].sOPTime = psRealTimeData.cOPTime;

                    // A frame that failed to parse is dropped after its acknowledgement has been
                    // sent.
                    if (!bRet)//解析数据失败
                    {
                        if (ClsGlobal.isDevelop)
                        {
                            ShowTestInfo(Resources.rsErrorLength);
                        }
                        break;
                    }
                    // Only records that parsed and were not duplicates reach the database path
                    // through insertdata.
                    insertdata(psRealTimeData);//保存数据

                    break;
                //请求数据
                case 0x02:
                    {
                        // Query-request state starts from zero for every frame; the parsers
                        // overwrite it through ref arguments.
                        cPackageSize = 0;
                        nStreamNo = 0;
                        uint nQueryNo = 0;
                        int nQueryNoChannel = 0;

                        bResponse = new byte[4]; //四个应答字节
                        int nDataType = 0;//为1：入格位 2:药品信息

                        // Only "X7LOT" uses the ClsRealTimeControl query parser with lot-number
                        // and time-range fields. All other systems use the shorter
                        // Cls787RealTimeControl form.
                        if (ClsGlobal.defaultSystemNo.Equals("X7LOT"))
                        {
                            // This query-control instance exists only inside the X7LOT branch. The
                            // other branch refers to the form member of the same name.
                            ClsDataQueryControl objDataQueryControl = new ClsDataQueryControl();

                            // The parser returns the reply header length, writes those header
                            // bytes into bResponse, and replaces nBagType with the requested query
                            // type. cPackageSize carries the stream byte from the request and
                            // nQueryNo the request serial.
                            nRetCount = ClsRealTimeControl.AnalyseQueryData3(
                                                                    data,
                                                                    nBytesCount,
                                                                    bResponse,
                                                                    ref sBarcode,
                                                                    ref sLotNo,
                                                                     ref sSelfID,
                                                                    ref nBagType,
                                                                    ref cPackageSize,
                                                                    ref nQueryNoChannel,
                                                                    ref nQueryNo,
                                                                    ref sStartTime,
                                                                    ref sEndTime,
                                                                    ref sBill,
                                                                    ref nDataType);

                            // Channels above 99 are folded into 1, as on the scan path.
                            if (nQueryNoChannel > 99)
                            {
                                nQueryNoChannel = 1;
                            }
                            // nStreamNo starts as the stream byte the device sent with this
                            // request.
                            nStreamNo = (byte)cPackageSize;

                            // A repeated query serial on the same channel is either a request for
                            // the next packet or a resend.
                            if (psLastSerial[nQueryNoChannel].nLastQuerySerial == (int)nQueryNo)//防止重复
                            {
                                // The paged query types fall through to the packet logic below.
                                // Every other type gets the previously built reply again.
                                switch (nBagType)
                                {
                                    case BAGTYPE_USB.RFID_ELEC:
                                    case BAGTYPE_USB.RFID_BAGREADINF:
                                    case BAGTYPE_USB.RFID_SINGLEDRUGREQEST:
                                    case BAGTYPE_USB.STAU_EXCDATA:
                                    case 0x18:
                                        break;
                                    default:
                                        {
                                            if (ClsGlobal.isDevelop)
                                            {
                                                ShowInfo(nQueryNo.ToString());
                                                Boundary.EAI.ClsFormInfo.LogInfo("发送保留数据:" + psLastSerial[nQueryNoChannel].returnlen.ToString() + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].SendData, psLastSerial[nQueryNoChannel].returnlen));
                                            }
                                            // The cached reply is replayed byte for byte and
                                            // nothing else on the channel changes. This write has
                                            // no try block, so a port error escapes the method.
                                            serialPort1.Write(psLastSerial[nQueryNoChannel].SendData, 0, psLastSerial[nQueryNoChannel].returnlen);
                                            return;
                                        }
                                }

                            }
                            #region 测试
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("包标识:" + nStreamNo.ToString());
                                ShowTestInfo("序列号:" + nQueryNo.ToString());
                            }
                            #endregion 测试
                            // The reply buffer is allocated once per channel at 128 bytes. The
                            // header, three added bytes and at most USBDATALength payload bytes
                            // must fit in it.
                            if (psLastSerial[nQueryNoChannel].SendData == null) psLastSerial[nQueryNoChannel].SendData = new byte[128];
                            // The header is copied from bResponse, so nRetCount must not exceed
                            // its 4 bytes.
                            for (int i = 0; i < nRetCount; i++)
                            {
                                psLastSerial[nQueryNoChannel].SendData[i] = bResponse[i];
                            }
                            // From this point the cached reply holds only the fresh header; a type
                            // that returns below without sending leaves it in that state.
                            psLastSerial[nQueryNoChannel].returnlen = nRetCount;
                            // The paged types build a packetised reply from cached query results.
                            // RFID_ELECINF and the directory or exception requests build their
                            // reply directly after the header.
                            switch (nBagType)
                            {
                                case BAGTYPE_USB.RFID_ELEC:
                                case BAGTYPE_USB.RFID_BAGREADINF:
                                case BAGTYPE_USB.RFID_SINGLEDRUGREQEST:
                                case BAGTYPE_USB.STAU_EXCDATA:
                                case 0x18:
                                    // A new serial runs the query again and restarts packeting. A
                                    // repeated serial reuses QueryDatas and querylen from the
                                    // earlier request.
                                    if (psLastSerial[nQueryNoChannel].nLastQuerySerial != (int)nQueryNo)//重新查询数据
                                    {
                                        // Query results are cached per channel in a 2048-byte
                                        // buffer that is allocated on first use.
                                        if (psLastSerial[nQueryNoChannel].QueryDatas == null) psLastSerial[nQueryNoChannel].QueryDatas = new byte[2048];
                                        // Each query method fills QueryDatas from offset 0 and
                                        // returns the number of bytes written as querylen.
                                        switch (nBagType)
                                        {
                                            case BAGTYPE_USB.RFID_ELEC:
                                                psLastSerial[nQueryNoChannel].querylen = objDataQueryControl.getconGoodsChar3(!ClsGlobal.isInsertDB, psLastSerial[nQueryNoChannel].QueryDatas, 0, sBarcode, sSelfID, nDataType, select_branch_no, false);
                                                break;
                                            case BAGTYPE_USB.RFID_BAGREADINF:
                                                psLastSerial[nQueryNoChannel].querylen = objDataQueryControl.getconLotsChar(!ClsGlobal.isInsertDB, psLastSerial[nQueryNoChannel].QueryDatas, 0, sBarcode, sSelfID, select_branch_no, false);
                                                break;
                                            case BAGTYPE_USB.RFID_SINGLEDRUGREQEST:
                                                psLastSerial[nQueryNoChannel].querylen = objDataQueryControl.getconBillsChar(!ClsGlobal.isInsertDB, psLastSerial[nQueryNoChannel].QueryDatas, 0, sBill, sBarcode, sSelfID, select_branch_no, false);
                                                break;
                                            // STAU_EXCDATA runs no query, so querylen keeps
                                            // whatever the channel's previous query left in it.
                                            case BAGTYPE_USB.STAU_EXCDATA:
                                                break;
                                            // A type listed in the outer case but without a branch
                                            // here returns without sending anything.
                                            default:
                                                return;
                                        }

                                        #region 测试
                                        if (ClsGlobal.isDevelop)
                                        {
                                            ShowTestInfo("查询数据长度:" + psLastSerial[nQueryNoChannel].querylen.ToString());
                                            ShowTestInfo("查询数据:" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].QueryDatas, psLastSerial[nQueryNoChannel].querylen));
                                        }
                                        #endregion
                                        //包数
                                        int nPackCount = psLastSerial[nQueryNoChannel].querylen / USBDATALength;
                                        // The packet count is querylen divided by USBDATALength,
                                        // rounded up. With a length of 100, a querylen of 200
                                        // gives exactly 2 packets, and 0 gives none.
                                        if (psLastSerial[nQueryNoChannel].querylen % USBDATALength > 0)
                                        {
                                            nPackCount++;
                                        }
                                        // An empty result is sent as a single reply with stream
                                        // byte 0 and no payload.
                                        if (nPackCount == 0)
                                        {
                                            nStreamNo = 0;
                                        }
                                        else
                                        {
                                            // The stream byte for the first packet is the total
                                            // count in the high nibble and index 1 in the low
                                            // nibble. For example, if USBDATALength were 100 and
                                            // querylen 250, nPackCount is 3 and nStreamNo is 0x31. A
                                            // total above 15 does not fit in the high nibble, and
                                            // the (byte) cast drops the excess.
                                            nStreamNo = (byte)(nPackCount * 16 + 1);
                                        }


                                    }
                                    else//重新发送
                                    {
                                        // A repeat that carries stream byte 0 restarts at packet 1
                                        // of the cached result without querying again.
                                        if (nStreamNo == 0)
                                        {
                                            int nPackCount = psLastSerial[nQueryNoChannel].querylen / USBDATALength;
                                            if (psLastSerial[nQueryNoChannel].querylen % USBDATALength > 0)
                                            {
                                                nPackCount++;
                                            }
                                            if (nPackCount == 0)
                                            {
                                                nStreamNo = 0;
                                            }
                                            else
                                            {
                                                nStreamNo = (byte)(nPackCount * 16 + 1);
                                            }
                                        }
                                        else
                                        {

                                            byte nHexNo;
                                            int nPackCount;
                                            int nPackIndex;

                                            // The compound shifts on a byte keep only 8 bits, so
                                            // shifting left then right by 4 isolates the low
                                            // nibble. For example, 0x32 becomes 0x20 and then
                                            // 0x02, giving index 2, and 0x32 shifted right by 4
                                            // gives count 3.
                                            nHexNo = nStreamNo;
                                            nHexNo <<= 4;
                                            nHexNo >>= 4;
                                            nPackIndex = nHexNo;
                                            nHexNo = nStreamNo;
                                            nHexNo >>= 4;
                                            nPackCount = nHexNo;
                                            // The device echoes the stream byte of the packet it
                                            // has, and the next one is sent: 0x32 becomes 0x33.
                                            // With 0x33 the count no longer exceeds the index, so
                                            // nothing is sent and the method returns.
                                            if (nPackCount > nPackIndex)
                                            {
                                                nPackIndex++;
                                                nStreamNo = (byte)(nPackCount * 16 + nPackIndex);
                                            }
                                            else
                                                return;
                                        }
                                    }
                                    #region 测试
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("处理后包标识:" + nStreamNo.ToString());
                                    }
                                    #endregion 测试

                                    // Three bytes are appended after the header: the query type,
                                    // the low byte of the query serial and the stream byte.
                                    nRetCount = psLastSerial[nQueryNoChannel].returnlen;
                                    // When the parser reports data type 1, the type byte goes out
                                    // with bit 0x80 toggled.
                                    if (nDataType == 1)
                                    {
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] = ((byte)nBagType);
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] ^= 0x80;
                                    }
                                    else
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] = ((byte)nBagType);
                                    // Only the low 8 bits of the query serial fit in this byte.
                                    psLastSerial[nQueryNoChannel].SendData[++nRetCount] = (byte)nQueryNo;
                                    psLastSerial[nQueryNoChannel].SendData[++nRetCount] = nStreamNo;
                                    ++nRetCount;
                                    psLastSerial[nQueryNoChannel].returnlen = nRetCount;
                                    // The stream byte that was sent is remembered in packageType.
                                    psLastSerial[nQueryNoChannel].packageType = nStreamNo;
                                    {
                                        // The stream byte is decoded again with the same nibble
                                        // split as above to find which slice of QueryDatas goes
                                        // out.
                                        byte nNo, nPackCount, nPackIndex;
                                        nNo = nStreamNo;
                                        nNo <<= 4;
                                        nNo >>= 4;
                                        nPackIndex = nNo;
                                        nNo = nStreamNo;
                                        nNo >>= 4;
                                        nPackCount = nNo;


                                        #region 包型为02,只有前8位

                                        // Index 0 means an empty result, so the reply is the
                                        // header and the three added bytes only.
                                        if (nPackIndex == 0)
                                        {
                                        }
                                        else//包数不等于00
                                        {
                                            int nDataCount = 0;
                                            // Every packet except the last carries USBDATALength
                                            // bytes. With a length of 100 and a querylen of 250,
                                            // index 2 sends 100 bytes from offset 100, and index 3
                                            // sends 250 - 200 = 50 bytes from offset 200.
                                            if (psLastSerial[nQueryNoChannel].querylen > nPackIndex * USBDATALength)
                                            {
                                                nDataCount = USBDATALength;
                                            }
                                            else
                                            {
                                                nDataCount = (psLastSerial[nQueryNoChannel].querylen - (nPackIndex - 1) * USBDATALength);
                                            }
                                            for (int i = 0; i < nDataCount; i++)
                                            {
                                                // returnlen is set to the same total on every pass;
                                                // if no byte is copied, it keeps the header length.
                                                psLastSerial[nQueryNoChannel].SendData[nRetCount + i] = psLastSerial[nQueryNoChannel].QueryDatas[(nPackIndex - 1) * USBDATALength + i];
                                                psLastSerial[nQueryNoChannel].returnlen = (nRetCount + nDataCount);
                                            }
                                        }
                                        #endregion
                                    }
                                    break;
                                case BAGTYPE_USB.RFID_ELECINF:
                                    // The record reply is written directly after the header, and
                                    // the method's return value becomes the full reply length.
                                    psLastSerial[nQueryNoChannel].returnlen = objDataQueryControl.getRecordChar(psLastSerial[nQueryNoChannel].SendData, nRetCount, !ClsGlobal.isInsertDB);
                                    break;
                                case BAGTYPE_USB.RFID_ELECDIRBESTINF:
                                case BAGTYPE_USB.RFID_ELECDIRINF:
                                case BAGTYPE_USB.STAU_REQUEST_EXCDATA:
                                    // These requests pass the raw stream byte from the request and
                                    // the parsed barcode, time range, identifiers and lot number
                                    // to build the reply after the header.
                                    psLastSerial[nQueryNoChannel].returnlen = objDataQueryControl.getTypeRecordChar(psLastSerial[nQueryNoChannel].SendData, nRetCount, (byte)cPackageSize, sBarcode, sStartTime, sEndTime, sSelfID, sLotNo, !ClsGlobal.isInsertDB);
                                    break;
                                // Unknown query types get no reply, and the serial is not
                                // recorded.
                                default:
                                    return;
                            }
                            try
                            {
                                // A write failure goes through CloseonError and the serial is
                                // still recorded below, so a repeat of this serial is handled as a
                                // resend.
                                serialPort1.Write(psLastSerial[nQueryNoChannel].SendData, 0, psLastSerial[nQueryNoChannel].returnlen);//同步
                            }
                            catch (Exception ex)
                            {
                                CloseonError(ex);
                            }

                            #region 测试
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("发送数据:" + psLastSerial[nQueryNoChannel].returnlen.ToString() + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].SendData, psLastSerial[nQueryNoChannel].returnlen));
                            }
                            #endregion
                            // The serial is recorded only after a reply was built, so the next
                            // request with this serial goes down the duplicate path.
                            psLastSerial[nQueryNoChannel].nLastQuerySerial = (int)nQueryNo;
                        }
                        else//787
                        {

                            // The shorter parser yields no lot number, time range or data type, so
                            // nDataType stays 0 in this branch.
                            nRetCount = Cls787RealTimeControl.AnalyseQueryData3(
                                                                                    data,
                                                                                    nBytesCount,
                                                                                    bResponse,
                                                                                    ref nBagType,
                                                                                    ref cPackageSize,
                                                                                    ref nQueryNoChannel,
                                                                                    ref nQueryNo,
                                                                                    ref sBill,
                                                                                    ref sBarcode,
                                                                                    ref sSelfID);

                            // Channels above 99 are folded into 1, as in the other branch.
                            if (nQueryNoChannel > 99)
                            {
                                nQueryNoChannel = 1;
                            }
                            nStreamNo = (byte)cPackageSize;
                            // Repeat handling matches the X7LOT branch, with the BAGTYPE_XDF type
                            // list.
                            if (psLastSerial[nQueryNoChannel].nLastQuerySerial == (int)nQueryNo)//防止重复
                            {
                                switch (nBagType)
                                {
                                    // These six XDF types are the paged ones; a repeated serial
                                    // for them advances or restarts the packet stream.
                                    case BAGTYPE_XDF.RFID_DEFAULT:
                                    case BAGTYPE_XDF.RFID_ELEC:
                                    case BAGTYPE_XDF.RFID_BAGREADINF:
                                    case BAGTYPE_XDF.RFID_SINGLEDRUGREQEST:
                                    case BAGTYPE_XDF.STAU_EXCDATA:
                                    case BAGTYPE_XDF.RFID_SINGLEDRUG:
                                        break;
                                    default:
                                        {
                                            if (ClsGlobal.isDevelop)
                                            {
                                                ShowInfo(nQueryNo.ToString());
                                                Boundary.EAI.ClsFormInfo.LogInfo("发送保留数据:" + psLastSerial[nQueryNoChannel].returnlen.ToString() + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].SendData, psLastSerial[nQueryNoChannel].returnlen));
                                            }
                                            // As in the other branch, this replay write is outside
                                            // any try block.
                                            serialPort1.Write(psLastSerial[nQueryNoChannel].SendData, 0, psLastSerial[nQueryNoChannel].returnlen);
                                            return;
                                        }
                                }

                            }
                            #region 测试
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("包标识:" + nStreamNo.ToString());
                                ShowTestInfo("序列号:" + nQueryNo.ToString());
                            }
                            #endregion 测试

                            // The same 128-byte per-channel reply buffer and header copy apply as
                            // in the X7LOT branch.
                            if (psLastSerial[nQueryNoChannel].SendData == null) psLastSerial[nQueryNoChannel].SendData = new byte[128];
                            for (int i = 0; i < nRetCount; i++)
                            {
                                psLastSerial[nQueryNoChannel].SendData[i] = bResponse[i];
                            }
                            psLastSerial[nQueryNoChannel].returnlen = nRetCount;
                            // In this branch only the six paged types are answered; every other
                            // type returns without a reply.
                            switch (nBagType)
                            {
                                case BAGTYPE_XDF.RFID_DEFAULT:
                                case BAGTYPE_XDF.RFID_ELEC:
                                case BAGTYPE_XDF.RFID_BAGREADINF:
                                case BAGTYPE_XDF.RFID_SINGLEDRUGREQEST:
                                case BAGTYPE_XDF.STAU_EXCDATA:
                                case BAGTYPE_XDF.RFID_SINGLEDRUG://服务器查询请求
                                    // A new serial triggers a fresh query; a repeat reuses the
                                    // cached QueryDatas and querylen.
                                    if (psLastSerial[nQueryNoChannel].nLastQuerySerial != (int)nQueryNo)//重新查询数据
                                    {
                                        if (psLastSerial[nQueryNoChannel].QueryDatas == null) psLastSerial[nQueryNoChannel].QueryDatas = new byte[2048];
                                        switch (nBagType)
                                        {
                                            // RFID_DEFAULT and RFID_ELEC share one goods query.
                                            case BAGTYPE_XDF.RFID_DEFAULT:
                                            case BAGTYPE_XDF.RFID_ELEC:
                                                // This call uses the form member
                                                // objDataQueryControl, not the local created in the
                                                // X7LOT branch.
                                                psLastSerial[nQueryNoChannel].querylen = objDataQueryControl.getconGoodsChar3X7(!ClsGlobal.isInsertDB, psLastSerial[nQueryNoChannel].QueryDatas, 0, sBarcode, sSelfID, select_branch_no, 1, false);
                                                break;
                                            // RFID_BAGREADINF, STAU_EXCDATA and RFID_SINGLEDRUG
                                            // run no query here, so querylen stays as the
                                            // channel's last query left it.
                                            case BAGTYPE_XDF.RFID_BAGREADINF:
                                                break;
                                            case BAGTYPE_XDF.RFID_SINGLEDRUGREQEST:
                                                psLastSerial[nQueryNoChannel].querylen = objDataQueryControl.getconBillsChar(!ClsGlobal.isInsertDB, psLastSerial[nQueryNoChannel].QueryDatas, 0, sBill, sBarcode, sSelfID, select_branch_no, false);
                                                break;
                                            case BAGTYPE_XDF.STAU_EXCDATA:
                                                break;
                                            case BAGTYPE_XDF.RFID_SINGLEDRUG://服务器查询请求
                                                break;
                                            default:
                                                // Unreachable for the listed types; any other type
                                                // returns without a reply.
                                                return;
                                        }

                                        #region 测试
                                        if (ClsGlobal.isDevelop)
                                        {
                                            ShowTestInfo("查询数据长度:" + psLastSerial[nQueryNoChannel].querylen.ToString());
                                            ShowTestInfo("查询数据:" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].QueryDatas, psLastSerial[nQueryNoChannel].querylen));
                                        }
                                        #endregion
                                        //包数
                                        int nPackCount = psLastSerial[nQueryNoChannel].querylen / USBDATALength;
                                        // Packet count is querylen divided by USBDATALength,
                                        // rounded up, as in the X7LOT branch.
                                        if (psLastSerial[nQueryNoChannel].querylen % USBDATALength > 0)
                                        {
                                            nPackCount++;
                                        }
                                        if (nPackCount == 0)
                                        {
                                            nStreamNo = 0;
                                        }
                                        else
                                        {
                                            nStreamNo = (byte)(nPackCount * 16 + 1);
                                        }


                                    }
                                    else//重新发送
                                    {
                                        // A repeat with stream byte 0 restarts at packet 1 of the
                                        // cached result.
                                        if (nStreamNo == 0)
                                        {
                                            int nPackCount = psLastSerial[nQueryNoChannel].querylen / USBDATALength;
                                            if (psLastSerial[nQueryNoChannel].querylen % USBDATALength > 0)
                                            {
                                                nPackCount++;
                                            }
                                            if (nPackCount == 0)
                                            {
                                                nStreamNo = 0;
                                            }
                                            else
                                            {
                                                nStreamNo = (byte)(nPackCount * 16 + 1);
                                            }
                                        }
                                        else
                                        {

                                            byte nHexNo;
                                            int nPackCount;
                                            int nPackIndex;

                                            // Low nibble gives the packet index and high nibble
                                            // the packet count, through the same 8-bit truncation
                                            // as in the X7LOT branch.
                                            nHexNo = nStreamNo;
                                            nHexNo <<= 4;
                                            nHexNo >>= 4;
                                            nPackIndex = nHexNo;
                                            nHexNo = nStreamNo;
                                            nHexNo >>= 4;
                                            nPackCount = nHexNo;
                                            // The next packet is sent only while the count exceeds
                                            // the index; after the last one the method returns
                                            // silently.
                                            if (nPackCount > nPackIndex)
                                            {
                                                nPackIndex++;
                                                nStreamNo = (byte)(nPackCount * 16 + nPackIndex);
                                            }
                                            else
                                                return;
                                        }
                                    }
                                    #region 测试
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("处理后包标识:" + nStreamNo.ToString());
                                    }
                                    #endregion 测试

                                    // The type, serial and stream bytes are appended after the
                                    // header, exactly as in the X7LOT branch.
                                    nRetCount = psLastSerial[nQueryNoChannel].returnlen;

                                    if (nDataType == 1)
                                    {
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] = ((byte)nBagType);
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] ^= 0x80;
                                    }
                                    else
                                        psLastSerial[nQueryNoChannel].SendData[nRetCount] = ((byte)nBagType);

                                    // The low byte of the query serial echoes the request.
                                    psLastSerial[nQueryNoChannel].SendData[++nRetCount] = (byte)nQueryNo;
                                    psLastSerial[nQueryNoChannel].SendData[++nRetCount] = nStreamNo;
                                    ++nRetCount;
                                    psLastSerial[nQueryNoChannel].returnlen = nRetCount;
                                    psLastSerial[nQueryNoChannel].packageType = nStreamNo;
                                    {
                                        byte nNo, nPackCount, nPackIndex;
                                        nNo = nStreamNo;
                                        nNo <<= 4;
                                        nNo >>= 4;
                                        nPackIndex = nNo;
                                        nNo = nStreamNo;
                                        nNo >>= 4;
                                        nPackCount = nNo;


                                        #region 包型为02,只有前8位

                                        // Stream byte 0 sends the header and three bytes only,
                                        // with no payload.
                                        if (nPackIndex == 0)
                                        {
                                        }
                                        else//包数不等于00
                                        {
                                            int nDataCount = 0;
                                            // Full packets carry USBDATALength bytes; the last one
                                            // carries what remains of querylen.
                                            if (psLastSerial[nQueryNoChannel].querylen > nPackIndex * USBDATALength)
                                            {
                                                nDataCount = USBDATALength;
                                            }
                                            else
                                            {
                                                nDataCount = (psLastSerial[nQueryNoChannel].querylen - (nPackIndex - 1) * USBDATALength);
                                            }
                                            for (int i = 0; i < nDataCount; i++)
                                            {
                                                psLastSerial[nQueryNoChannel].SendData[nRetCount + i] = psLastSerial[nQueryNoChannel].QueryDatas[(nPackIndex - 1) * USBDATALength + i];
                                                psLastSerial[nQueryNoChannel].returnlen = (nRetCount + nDataCount);
                                            }
                                        }
                                        #endregion
                                        // Here the write sits inside the paged block, since this
                                        // branch's outer switch has only this case.
                                        try
                                        {
                                            serialPort1.Write(psLastSerial[nQueryNoChannel].SendData, 0, psLastSerial[nQueryNoChannel].returnlen);//同步
                                        }
                                        catch (Exception ex)
                                        {
                                            CloseonError(ex);
                                        }
                                    }

                                    #region 测试
                                    if (ClsGlobal.isDevelop)
                                    {
                                        ShowTestInfo("发送数据:" + psLastSerial[nQueryNoChannel].returnlen.ToString() + ";" + ClsBitDataControl.GetAsciiString(psLastSerial[nQueryNoChannel].SendData, psLastSerial[nQueryNoChannel].returnlen));
                                    }
                                    #endregion
                                    // The serial is recorded after the write, even when the write
                                    // failed.
                                    psLastSerial[nQueryNoChannel].nLastQuerySerial = (int)nQueryNo;
                                    break;
                                // Non-paged XDF types leave SendData holding only the header and
                                // send nothing.
                                default:
                                    return;
                            }
                        }

                    }
                    // A handled query request ends here through bFlag.
                    break;
                // These frame types are recognised but need no action; the method returns after
                // the switch.
                case 0x03:
                    break;
                case 0x04:
                    break;
                case 0x11:
                    break;
                case 0x12:
                    break;
                case 0x13:
                    break;
                case 0x14:
                    break;
                // Unmatched types go on to the 0x80 pass.
                default:
                    bFlag = false;
                    break;
            }
            if (bFlag) return;
            // Second decoding pass for codes that matched nothing above. Toggling bit 0x80 maps
            // the codes 0x83 and 0x13 (USB frames whose third byte is 0x03 or 0x93) to the scan
            // records handled here. Anything else is dropped.
            nBagType = (byte)nRet;
            nBagType ^= 0x80;
            bFlag = true;
            switch (nBagType)
            {
                case 0x03:
                case 0x93:
                    {
                        // The USB scan path mirrors the serial one, except that the parser is told
                        // it is parsing a USB frame and the four acknowledgement bytes are not
                        // written anywhere.
                        byte[] bResponse = new byte[4]; //四个应答字节
                        ClsScanInfo psRealTimeData = new ClsScanInfo();
                        // USB records are tagged with the literal port name "USB" instead of the
                        // configured COM port.
                        psRealTimeData.nPort = "USB";
                        bool bRet = false;
                        if (ClsGlobal.defaultSystemNo.Equals("9800"))
                        {
                            // The third argument true selects the USB frame layout in the parser.
                            bRet = ClsRealTimeControl.AnalyseData2(data, nBytesCount, true, bResponse, ref psRealTimeData.cBarcode, ref psRealTimeData.cBatch, ref psRealTimeData.cProductDate, ref psRealTimeData.cExpireDate, ref psRealTimeData.cSelfID, ref psRealTimeData.cBill,
                                                        ref psRealTimeData.nAmount, ref psRealTimeData.nPrice, ref psRealTimeData.nOriginType, ref psRealTimeData.nChannel, ref psRealTimeData.nSerial, ref psRealTimeData.cOPTime,
                                                        ref psRealTimeData.cMachineNo, ref psRealTimeData.nStartFlag, ref psRealTimeData.nEndFlag);
                        }
                        else//---x7
                        {
                            bRet = Cls787RealTimeControl.AnalyseData2(data, nBytesCount, true, bResponse, ref psRealTimeData.cBarcode, ref psRealTimeData.cBatch, ref psRealTimeData.cProductDate, ref psRealTimeData.cExpireDate, ref psRealTimeData.cSelfID, ref psRealTimeData.cBill
                                                        , ref psRealTimeData.cStock, //库房
                                                        ref psRealTimeData.cComrade,//同事
                                                        ref psRealTimeData.nAmount,
                                                        ref psRealTimeData.nPrice,
                                                        ref psRealTimeData.nOriginType,
                                                        ref psRealTimeData.nChannel,
                                                        ref psRealTimeData.nSerial,
                                                        ref psRealTimeData.cOPTime,
                                                        ref psRealTimeData.cMachineNo,
                                                        ref psRealTimeData.cOperator ,//操作员
                                                        ref psRealTimeData.nStartFlag,
                                                        ref psRealTimeData.nEndFlag ,
                                                        ref psRealTimeData.cRemark3//产地
                                                        );
                        }
                        // The receive time is taken from the local clock when the frame is
                        // handled.
                        psRealTimeData.dtReceive = System.DateTime.Now;
                        // Channels above 99 are folded into 1 before psLastSerial is indexed.
                        if (psRealTimeData.nChannel > 99)
                        {
                            psRealTimeData.nChannel = 1;
                        }
                        // The duplicate key is the same channel, serial and operation time as on
                        // the serial path; in develop mode duplicates are reported and then
                        // stored.
                        if (psLastSerial[psRealTimeData.nChannel].nLastSerial == (int)psRealTimeData.nSerial && psLastSerial[psRealTimeData.nChannel].sOPTime == psRealTimeData.cOPTime)
                        {
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo("重复" + psRealTimeData.nSerial.ToString());
                            }
                            else
                            {
                                // Outside develop mode a duplicate is dropped without updating the
                                // dedupe state.
                                return;
                            }
                        }
                        // Dedupe state is updated before the parse result is checked.
                        psLastSerial[psRealTimeData.nChannel].nLastSerial = (int)psRealTimeData.nSerial;
                        psLastSerial[psRealTimeData.nChannel].sOPTime = psRealTimeData.cOPTime;
                        // A frame that failed to parse is dropped after it was recorded as the
                        // channel's last serial.
                        if (!bRet)//解析数据失败
                        {
                            if (ClsGlobal.isDevelop)
                            {
                                ShowTestInfo(Resources.rsErrorLength);
                            }
                            return;
                        }
                        // Parsed, non-duplicate USB records take the same insert path as serial
                        // ones.
                        insertdata(psRealTimeData);//保存数据
                    }
                    break;
                default:
                    // Codes that match none of the three switches are ignored.
                    return;
            }
        }

        /// <summary>
        /// Used as the write-failure handler here and passed to ClsMainTransfer. It resets the
        /// start counter to 0, sets the end counter to 1 and clears threadrunflag. The exception is
        /// not inspected, and the method always returns true.
        /// </summary>
        private bool CloseonError(System.Exception ex)
        {
            m_nStartFlag = 0;
            m_nEndFlag = 1;
            threadrunflag = false;
            return true;
        }
        /// <summary>
        /// Hands the record to ClsMainTransfer.insertdata together with this form and the branch
        /// and joint-control objects. It also passes the display and error callbacks. The three
        /// counters are passed by reference so that call can update them.
        /// </summary>
        private bool insertdata(ClsScanInfo objScanInfo)
        {
            // The callback wraps this same method, which lets ClsMainTransfer call back into the
            // form.
            ShowCallback callback = new ShowCallback(this.insertdata);
            return ClsMainTransfer.insertdata(this, callback, objScanInfo, isTest, ref insertcount, ref errorinsertcount, ref savecount, select_branch_no, objOPJointControl, listView2, ShowInfo, ShowTestInfo, CloseonError);
        }
        private delegate bool ShowInfoCallback(string msg);
        /// <summary>
        /// Appends a status row to listView2 and shows the message in the status bar. Calls from
        /// other threads are marshalled through Invoke, which waits for the UI thread; the
        /// marshalled call's result is dropped and true is returned.
        /// </summary>
        private bool ShowInfo(string msg)
        {
            try
            {
                // The check is made on listView2, the control that is updated.
                if (listView2.InvokeRequired)
                {
                    ShowInfoCallback d = new ShowInfoCallback(ShowInfo);
                    this.Invoke(d, new object[] { msg });
                }
                else
                {
                    // The row number is the list's current count, so rows are numbered from 0 in
                    // order of arrival.
                    int j = listView2.Items.Count;
                    System.Windows.Forms.ListViewItem item =
                     new ListViewItem(new string[] { j.ToString(), string.Empty, string.Empty, msg, string.Empty, string.Empty, string.Empty, DateTime.Now.ToString(ClsGlobal.dtFormat + ".ffff"), string.Empty });
                    // The message goes in the fourth column and a timestamp with four
                    // fractional-second digits in the eighth.
                    listView2.Items.Add(item);

                    // Only ShowInfo updates the status bar; ShowTestInfo writes to the list alone.
                    this.toolStripStatusLabel3.Text = msg;
                }
            }
            catch (System.Exception ex)
            {
                // Any UI failure is reported in a dialog and gives false instead of an exception.
                ClsFormInfo.ShowError(this, CommResource.rsOPFail, ex);
                return false;
            }
            return true;
        }
        private delegate bool ShowTestInfoCallback(string msg);
        /// <summary>
        /// Appends a diagnostic row to listView2; receivedata calls it mostly in develop mode.
        /// Cross-thread calls are marshalled with Invoke, using btnUp for the thread check.
        /// </summary>
        private bool ShowTestInfo(string msg)
        {
            try
            {
                if (btnUp.InvokeRequired)
                {
                    ShowTestInfoCallback d = new ShowTestInfoCallback(ShowTestInfo);
                    this.Invoke(d, new object[] { msg });
                }
                else
                {
                    // Diagnostic rows share the numbering of ShowInfo rows because both use
                    // listView2's count.
                    int j = listView2.Items.Count;
                    System.Windows.Forms.ListViewItem item =
                     new ListViewItem(new string[] { j.ToString(), string.Empty, string.Empty, "收到信息", string.Empty, string.Empty, string.Empty, string.Empty, msg + "," + System.DateTime.Now.ToString(ClsGlobal.dtFormat + ".ffff") });
                    // The fourth column holds a fixed label, and the message plus its timestamp go
                    // together in the ninth column.
                    listView2.Items.Add(item);
                }
            }
            catch (System.Exception ex)
            {
                // Failures are shown in a dialog and false is returned, as in ShowInfo.
                ClsFormInfo.ShowError(this, CommResource.rsOPFail, ex);
                return false;
            }
            return true ;
        }
    }
}
