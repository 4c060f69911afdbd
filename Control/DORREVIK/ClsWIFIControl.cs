/*
 * Runs a UDP socket and handles received packets for a set of handheld positions, each tracked by
 * an entry in the inherited UDPSocketInfos table. openListener must succeed before WIFIMonitor is
 * called, because every reply goes out through the same UdpClient; closeListener releases it and
 * clears the inherited data. WIFIMonitor checks the position index and drops packets whose serial
 * repeats or lags the last accepted one. It then dispatches on the command byte: uploads are split
 * into records, parsed, passed to insertdata and acknowledged, queries echo their filter text, and
 * test commands get a zero-length reply. Per-position serials and insert counts persist between
 * calls, and setData zeroes the counts.
 */
using System;
using System.Data;
using System.Net.Sockets;
using System.Text;
using DBAccess.EAI;


namespace Control.DORREVIK
{
    public class ClsWIFIControl: ClsWIFIParent
    {
        /// <summary>
        /// The one socket used for all replies; null means closed.
        /// </summary>
        protected UdpClient listener = null;
        public ClsWIFIControl()
            : base()
        {
        }

        /// <summary>
        /// Gives callers the socket itself, which stays null until openListener succeeds.
        /// </summary>
        public UdpClient uselistener
        {
            get
            {
                return listener;
            }
        }
        /// <summary>
        /// Stores the chosen branch and zeroes every position's running insert count, so the totals
        /// passed to Freshdata start again from 0.
        /// </summary>
        public void setData(string branch_no)
        {
           
            select_branch_no = branch_no;
            for (int i = 0; i < UDPSocketInfos.Length; i++)
            {
                this.UDPSocketInfos[i].insertcount = 0;
            }
        }

    
        /// <summary>
        /// If a socket already exists, nothing changes and the method returns true. On any setup
        /// error it reports through ShowThreadInfo, closes a half-built socket and returns false,
        /// leaving listener null.
        /// </summary>
        public bool openListener()
        {
            if (listener == null)
            {
                try
                {
                    // Binds to the configured local port; an error such as the port already being
                    // in use is handled by the catch below.
                    listener = new UdpClient(ClsGlobal.defaultSocketPort);
                    listener.EnableBroadcast = false;

                    listener.Client.ReceiveBufferSize = 4096;

                    //UDP接收数据错误的处理 System.Net.Sockets.SocketException (0x80004005)
                    uint IOC_IN = 0x80000000;
                    uint IOC_VENDOR = 0x18000000;
                    // Builds the Winsock SIO_UDP_CONNRESET control code. Passing false turns off
                    // reporting an ICMP port-unreachable as a connection reset, which would
                    // otherwise make later receives on this socket throw.
                    uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12;
                    listener.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { Convert.ToByte(false) }, null);
                }
                catch (Exception objE)
                {
                    ShowThreadInfo(BRATENO.Properties.CommResource.rsOPFail);
                    ShowThreadInfo(objE.Message);
                    if (listener != null)
                    {
                        listener.Close();
                        listener = null;
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Works even when already closed: ClearData still runs and the result is always true.
        /// </summary>
        public bool closeListener()
        {
            if (listener != null)
            {
                listener.Close();
                this.listener = null;
            }
            ClearData();
            return true;
        }

      
        /// <summary>
        /// Handles one packet for the position endPosid and returns an empty string on every path;
        /// its effects are inserted records, replies and updates to UDPSocketInfos.
        /// </summary>
        public string WIFIMonitor(int listenport, byte[] wifivalues, byte Command, String clientIP, int clientPort, int nDataLength, int nPackSerial, int endPosid)
        {
            this.m_Process_Flag = false;
            Int64 lngD;

            string brch = string.Empty;
            String ssB_no;
            int nPosid = endPosid;
            string account_type = string.Empty;
            String ssACCOUNT_NO;
            String sSMOVE;

            byte[] wifivaluestemp = new byte[1];
            byte[] wifivaluestemp1 = new byte[1];

            string path = ClsGlobal.ssFileSendDir + "\\" + nPosid.ToString();
            // Guards every later UDPSocketInfos[nPosid] access: a null payload or table, or an
            // index outside the table, returns at once.
            if (wifivalues == null || UDPSocketInfos == null || nPosid < 0 || nPosid >= UDPSocketInfos.Length)
            {
                return string.Empty;
            }
            // Counts consecutive calls whose serial equals the stored nPACKSERIAL; any other
            // serial resets the count to 0.
            if (nPackSerial == UDPSocketInfos[nPosid].nPACKSERIAL)
            {
                UDPSocketInfos[nPosid].nREPEATCOUNT++;

            }
            else
            {
                UDPSocketInfos[nPosid].nREPEATCOUNT = 0;
            }
            // Passing 10 repeats only logs in development mode; the packet is still processed.
            if (UDPSocketInfos[nPosid].nREPEATCOUNT > 10)
            {
                if (ClsGlobal.isDevelop)
                    ShowThreadInfo(nPosid.ToString() + "重复" + UDPSocketInfos[nPosid].nREPEATCOUNT.ToString());
            }
            switch (Command)
            {
                case ClsWIFIDataControl.SHTP_DATAUPLOAD:                    
                    {
                        // A packet counts as a duplicate if its serial equals the last accepted
                        // one, or is lower by less than 200. With nSERIAL 500, serial 350 is a
                        // duplicate, but 250 (a gap of 250) is accepted as new.
                        if ((nPackSerial == UDPSocketInfos[nPosid].nSERIAL) ||
                            (nPackSerial < UDPSocketInfos[nPosid].nSERIAL) && (UDPSocketInfos[nPosid].nSERIAL - nPackSerial)<200)
                        {
                            m_bSAVEDBFlag = false;
                            if (ClsGlobal.isDevelop)
                            {
                                ShowThreadInfo(nPosid.ToString() + "数据重复序号" + nPackSerial.ToString());
                            }
                            // The duplicate is still acknowledged with a zero-length reply, but
                            // none of its records are inserted.
                            if (ClsWIFIDataControl.WIFIPutMessage(listener, clientIP, clientPort, nPosid, Command, nPackSerial, ref wifivaluestemp, 0) != 0)
                            {
                                ShowThreadInfo(nPosid.ToString() + "发送回复数据失败");
                            }
                            return string.Empty;
                        }
                        // Accepted serials become the reference for later duplicate checks.
                        UDPSocketInfos[nPosid].nSERIAL = nPackSerial;
                        // Byte 7 holds the record count and records start at byte 8; a payload too
                        // short to have byte 7 yields 0 records, so only the acknowledgement is
                        // sent.
                        int recordCount = wifivalues.Length > 7 ? wifivalues[7] : 0;
                        int index = 8;
                        // One ClsScanInfo is created per packet and reused; each record overwrites
                        // its fields before insertdata receives it.
                        Entity.STK.ClsScanInfo objInfo = new Entity.STK.ClsScanInfo();
                        int recordLength = 0;
                        for (int i = 0; i < recordCount; i++)
                        {
                            // On system 9800 the record length is 25 plus the byte at offset 3
                            // plus the low six bits of the bytes at offsets 4 to 7; on any other
                            // system every record is 23 bytes.
                            if (ClsGlobal.defaultSystemNo.Equals("9800"))
                            {
                                // Makes sure offsets index+3 to index+7 exist before they are
                                // read.
                                if (index + 8 > wifivalues.Length)
                                    break;
                                recordLength = 25;
                                byte btemp;                                
                                btemp = wifivalues[index + 3];
                                recordLength += btemp;
                                btemp = wifivalues[index + 4];
                                // Shifting a byte left then right by 2 drops its top two bits: 197
                                // becomes 20 after the left shift (truncated to a byte), then 5,
                                // which is 197 & 0x3F.
                                btemp <<= 2;
                                btemp >>= 2;
                                recordLength += btemp;
                                btemp = wifivalues[index + 5];
                                btemp <<= 2;
                                btemp >>= 2;
                                recordLength += btemp;
                                btemp = wifivalues[index + 6];
                                btemp <<= 2;
                                btemp >>= 2;
                                recordLength += btemp;
                                btemp = wifivalues[index + 7];
                                btemp <<= 2;
                                btemp >>= 2;
                                recordLength += btemp;
                            }
                            else
                                recordLength = 23;

                            // A record running past the payload ends the loop; records already
                            // inserted stay inserted.
                            if (index + recordLength > wifivalues.Length)
                                break;

                            // The record is copied two bytes in, and the parser is given the
                            // enlarged length recordLength + 2.
                            byte[] record = new byte[recordLength + 2];
                            Array.Copy(wifivalues, index, record, 2, recordLength);
                            // 读取数据                        
                            objInfo.nPort = "USB";
                            bool analysed = false;
                            // The 9800 parser fills fewer fields; the other parser also sets
                            // stock, comrade, operator and cRemark3.
                            if (ClsGlobal.defaultSystemNo.Equals("9800"))
                                analysed = ClsRealTimeControl.AnalyseData2(record, recordLength + 2, true, SendData,
                                                               ref objInfo.cBarcode, ref objInfo.cBatch, ref   objInfo.cProductDate,
                                                               ref  objInfo.cExpireDate, ref objInfo.cSelfID, ref objInfo.cBill,
                                                               ref  objInfo.nAmount, ref  objInfo.nPrice,
                                                               ref  objInfo.nOriginType, ref  objInfo.nChannel, ref  objInfo.nSerial
                                                              ,  ref  objInfo.cOPTime, ref  objInfo.cMachineNo, ref  objInfo.nStartFlag, ref  objInfo.nEndFlag);
                            else
                                analysed = Control.DORREVIK.Cls787RealTimeControl.AnalyseData2(record, recordLength + 2, true, SendData,
                                                              ref objInfo.cBarcode, ref objInfo.cBatch, ref   objInfo.cProductDate,
                                                              ref  objInfo.cExpireDate, ref objInfo.cSelfID, ref objInfo.cBill, ref objInfo.cStock, ref objInfo.cComrade,
                                                              ref  objInfo.nAmount, ref  objInfo.nPrice,
                                                              ref  objInfo.nOriginType, ref  objInfo.nChannel, ref  objInfo.nSerial
                                                             , ref  objInfo.cOPTime, ref  objInfo.cMachineNo, ref objInfo.cOperator, ref  objInfo.nStartFlag, ref  objInfo.nEndFlag, ref objInfo.cRemark3);
                            objInfo.dtReceive = System.DateTime.Now;
                            // Channel numbers above 99 are replaced by 1.
                            if (objInfo.nChannel > 99)
                            {                               
                                   objInfo.nChannel = 1;
                            }
                            // The first record that fails to parse stops the loop; the rest are
                            // skipped, but the packet is still acknowledged below.
                            if (analysed != true)
                            {
                                if (ClsGlobal.isDevelop)
                                {
                                    ShowThreadInfo(BRATENO.Properties.Resources.rsErrorLength);
                                }
                                break;
                            }
                            // The index moves forward only after a successful insert, so the next
                            // record is read right after this one.
                            insertdata(objInfo);
                            index += recordLength;
                        }
                        // Adds the count announced in byte 7, not the number of records actually
                        // parsed, then passes this packet's count, the running total and the
                        // accepted serial to Freshdata.
                        UDPSocketInfos[nPosid].insertcount += recordCount;
                         this.Freshdata(recordCount, UDPSocketInfos[nPosid].insertcount, UDPSocketInfos[nPosid].nSERIAL);
                        // If the acknowledgement fails, the method returns before the
                        // development-mode echo of the sent bytes.
                        if (ClsWIFIDataControl.WIFIPutMessage(listener, clientIP, clientPort, nPosid, Command, nPackSerial, ref wifivaluestemp, 0) != 0)
                        {
                            ShowThreadInfo(nPosid.ToString() + "发送回复数据出错");
                            if (ClsGlobal.isDevelop)
                            {
                                ShowThreadInfo("发送:" + wifivaluestemp.Length.ToString() + " 内容:" + ClsBitDataControl.GetAsciiString(wifivaluestemp, wifivaluestemp.Length));
                            }
                            return string.Empty;
                        }

                        if (ClsGlobal.isDevelop)
                        {
                            ShowThreadInfo("发送:" + wifivaluestemp.Length.ToString() + " 内容:" + ClsBitDataControl.GetAsciiString(wifivaluestemp, wifivaluestemp.Length));
                        }
                    
                    }
                    break;
                case ClsWIFIDataControl.SHTP_DATAQUERY: // 查询指令
                {
                         // Uses the same duplicate rule as uploads, but a duplicate query gets no
                         // reply.
                         if ((nPackSerial == UDPSocketInfos[nPosid].nSERIAL )||
                            (nPackSerial < UDPSocketInfos[nPosid].nSERIAL ) && (UDPSocketInfos[nPosid].nSERIAL - nPackSerial)<200)
                         {
                             m_bSAVEDBFlag = false;
                             if (ClsGlobal.isDevelop)
                             {
                                 ShowThreadInfo(nPosid.ToString() + "数据重复序号" + nPackSerial.ToString());
                             }
                             return string.Empty;
                         }
                        UDPSocketInfos[nPosid].nSERIAL = nPackSerial;

                    // Byte 8 holds the query subcode and the filter text starts at byte 9.
                    if (wifivalues.Length < 9)
                        return string.Empty;
                    byte btemp = wifivalues[8];
                          // The filter is one byte shorter than nDataLength and is capped at the
                          // bytes left: with nDataLength 6 and a 20-byte payload, min(5, 11) gives
                          // 5; a negative result becomes 0.
                          int nFilterLength = Math.Min(nDataLength - 1, wifivalues.Length - 9);
                          if (nFilterLength < 0)
                              nFilterLength = 0;
                          string ssFilter = encoding.GetString(wifivalues, 9, nFilterLength);
                        // Split always returns at least one element, so val[0] exists even for an
                        // empty filter; pstyle stays empty unless a comma is present.
                        string[] val=ssFilter.Split(',');
                        ssACCOUNT_NO = val[0];
                        string pstyle=string.Empty ;
                        if (val.Length>1)
                        pstyle = val[1];
                        System.Data.DataTable date = null;
                            switch (btemp)
                            {
                                case 100: //交班
                                    break;
                                case 99:   //日结  
                                    break;
                                case 98:   //扫描时间
                                    break;
                                case 97:   //联机时间
                                    break;
                            }
                        


                    // The reply carries the filter text, encoded again with the system default
                    // encoding, and uses its byte length as the payload length.
                    wifivaluestemp1 = System.Text.Encoding.Default.GetBytes(ssFilter);
                    if (ClsWIFIDataControl.WIFIPutMessage(listener, clientIP, clientPort, nPosid, Command, nPackSerial, ref wifivaluestemp1, wifivaluestemp1.Length) != 0)
                    {
                        ShowThreadInfo(nPosid.ToString() + "发送回复数据出错");
                    }
                    }
                        break;
                // A test gets a zero-length reply without any serial check, and nSERIAL is left
                // unchanged.
                case ClsWIFIDataControl.SSI_COMM_TEST: // 测试指令
                    {
                        if (ClsWIFIDataControl.WIFIPutMessage(listener, clientIP, clientPort, nPosid, Command, nPackSerial, ref wifivaluestemp, 0) != 0)
                        {
                            ShowThreadInfo(nPosid.ToString() + "测试出错");

                        }
                        break;  
                    }
                    
                
                case 80: //退出指令
                {
                           break;
                }
                case 81: // 文件信息
                    {

                        break;  
                    }
                case 82: // 文件传送
                    {


                         break; 
                    }
                case 83: // 文件传送最后一段
                    {


                        break;  
                    }
                case 84: // 文件传送结束指令
                    {

                        break;  
                    }
                case 85: // 写文件
                    {

                        break;  
                    }

            }

            // Reached after every handled or unhandled command byte.
            return string.Empty;
        }
    }
}
