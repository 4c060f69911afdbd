/*
 * Runs the TCP listener for WIFI terminals with a fixed pool of SocketAsyncEventArgs contexts,
 * each owning its own receive buffer and holding its client socket in UserToken. Accepts chain
 * through StartAccept and OnAcceptCompleted. Receives loop through StartReceive,
 * OnReceiveCompleted and ProcessReceive, which cuts the byte stream into frames for ProcessFrame
 * to dispatch to Upload, Query or a direct reply. Per-terminal state (last upload serial, insert
 * count, query buffer) lives in UDPSocketInfos, indexed by the terminal id taken from the frame.
 * Frame handling runs under a lock on this object. Start must run before any traffic; Stop closes
 * the listener and every client.
 */
using System;
using System.Net;
using System.Net.Sockets;
using DBAccess.EAI;

namespace Control.DORREVIK
{
    /// <summary>
    /// WIFI 盘点机连接的 TCP 服务端。请求是 9B 帧(WIFICheckGetMessage)，回复是 FD FA 帧(WIFIPutMessage/WIFIPutMessage2)。
    /// 命令1 上传：数据第一字节是记录数，后面是 USB 格式的记录(从第三字节起)，保存后回复；重复的包序号只回复不保存。
    /// 命令2 查询：数据是查询帧从第三字节起的部分，结果分包回复，不满 SSI_UNIT_SEND_LENGTH 字节的是最后一包。
    /// 命令 0x60 测试，0x50 断开。
    /// </summary>
    public class ClsWIFITCPControl : ClsWIFIParent
    {
        private Socket listenSocket = null;
        /// <summary>
        /// Shared by the accept, receive and stop paths; slot changes are made inside
        /// lock(ioContextPool).
        /// </summary>
        private IoContextPool ioContextPool;
        private int maxConnections;
        private int receiveBufferSize;
        private ClsDataQueryControl objDataQueryControl = new ClsDataQueryControl();

        public ClsWIFITCPControl(int maxConnections, int receiveBufferSize)
            : base()
        {
            this.maxConnections = maxConnections;
            this.receiveBufferSize = receiveBufferSize;
            ioContextPool = new IoContextPool(maxConnections);
            // All contexts are created up front, so maxConnections caps how many terminals can be
            // connected at the same time.
            for (int i = 0; i < maxConnections; i++)
            {
                SocketAsyncEventArgs ioContext = new SocketAsyncEventArgs();
                ioContext.Completed += new EventHandler<SocketAsyncEventArgs>(OnReceiveCompleted);
                ioContext.SetBuffer(new byte[receiveBufferSize], 0, receiveBufferSize);
                ioContextPool.Add(ioContext);
            }
        }

        public void Start(IPAddress ip, int port)
        {
            // Registers this instance with ClsWIFIDataControl before any frame can arrive.
            ClsWIFIDataControl.setWIFIParent(this);
            listenSocket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            listenSocket.Bind(new IPEndPoint(ip, port));
            listenSocket.Listen(maxConnections);
            SocketAsyncEventArgs acceptArgs = new SocketAsyncEventArgs();
            acceptArgs.Completed += new EventHandler<SocketAsyncEventArgs>(OnAcceptCompleted);
            StartAccept(acceptArgs);
        }

        public void Stop()
        {
            if (listenSocket != null)
            {
                // Closing the listener makes the pending AcceptAsync complete with an error, which
                // ends the accept chain.
                listenSocket.Close();
                listenSocket = null;
            }
            lock (ioContextPool)
            {
                for (int i = 0; i < maxConnections; i++)
                {
                    // Free slots have a null UserToken, which CloseSocket skips.
                    CloseSocket(ioContextPool.getContext(i).UserToken as Socket);
                }
                ioContextPool.clear();
            }
            ClearData();
        }

        private void StartAccept(SocketAsyncEventArgs acceptArgs)
        {
            // A non-null AcceptSocket would be used for the incoming connection, so it is reset
            // each time the args object is reused.
            acceptArgs.AcceptSocket = null;
            try
            {
                // A false return means the accept finished synchronously and Completed will not be
                // raised, so the handler is called directly.
                if (!listenSocket.AcceptAsync(acceptArgs))
                    OnAcceptCompleted(listenSocket, acceptArgs);
            }
            catch (Exception)
            {
                // 监听已关闭
            }
        }

        private void OnAcceptCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (e.SocketError != SocketError.Success)
                return;
            Socket s = e.AcceptSocket;
            IPEndPoint remote = (IPEndPoint)s.RemoteEndPoint;
            int index = -1;
            SocketAsyncEventArgs ioContext;
            lock (ioContextPool)
            {
                // Takes a free slot tagged with the remote endpoint text; null means every slot is
                // in use.
                ioContext = ioContextPool.getContext(ref index, remote.ToString());
                if (ioContext != null)
                {
                    ioContext.UserToken = s;
                    // 同一台盘点机重新连接时，关闭它原来的连接
                    ioContextPool.FreeContext(remote.ToString(), remote.Address.ToString());
                }
            }
            if (ioContext == null)
            {
                ShowThreadInfo(remote.ToString() + " 连接数已满");
                CloseSocket(s);
            }
            else
            {
                if (ClsGlobal.isDevelop)
                    ShowThreadInfo(remote.ToString() + " 已连接");
                // Resets offset and count, because a reused context may still carry the offset
                // left by its previous connection's partial frame.
                ioContext.SetBuffer(0, receiveBufferSize);
                StartReceive(ioContext);
            }
            // The same args object is re-armed for the next client whether or not this one got a
            // slot.
            StartAccept(e);
        }

        private void StartReceive(SocketAsyncEventArgs ioContext)
        {
            try
            {
                // A false return means data is already in the buffer and Completed will not fire,
                // so it is processed inline and the loop asks for more; a true return leaves the
                // work to OnReceiveCompleted.
                while (!((Socket)ioContext.UserToken).ReceiveAsync(ioContext))
                {
                    if (!ProcessReceive(ioContext))
                        return;
                }
            }
            catch (Exception)
            {
                // Any failure, such as a socket already closed by CloseClient, releases the slot
                // and the socket.
                CloseClient(ioContext);
            }
        }

        private void OnReceiveCompleted(object sender, SocketAsyncEventArgs e)
        {
            if (ProcessReceive(e))
                StartReceive(e);
        }

        /// <summary>
        /// 按长度切出完整的包处理，不完整的留在缓冲区前部。返回 false 时连接已关闭。
        /// </summary>
        private bool ProcessReceive(SocketAsyncEventArgs e)
        {
            Socket s = e.UserToken as Socket;
            // Zero bytes means the peer closed the connection; a null token means the slot was
            // already released.
            if (s == null || e.BytesTransferred == 0 || e.SocketError != SocketError.Success)
            {
                CloseClient(e);
                return false;
            }
            byte[] buf = e.Buffer;
            // Bytes kept from the previous receive sit at the front of the buffer and the receive
            // offset was placed after them, so offset plus transferred is all the valid data.
            int count = e.Offset + e.BytesTransferred;
            int start = 0;
            while (count - start >= ClsWIFIDataControl.nDataPosition)
            {
                // Bytes before a start byte are skipped one at a time until the stream lines up on
                // a frame again.
                if (buf[start] != ClsWIFIDataControl.SHTP_STX)
                {
                    start++;
                    continue;
                }
                // Bytes 2 and 3 give the data length high byte first; adding the header size and
                // one more byte gives the frame size, e.g. 0x01 0x02 means 258 data bytes plus
                // nDataPosition + 1.
                int length = buf[start + 2] * 256 + buf[start + 3] + ClsWIFIDataControl.nDataPosition + 1;
                // A frame larger than the whole buffer can never be completed, so all buffered
                // data is dropped.
                if (length > buf.Length)
                {
                    start = count;
                    break;
                }
                // A partial frame stays in the buffer for the next receive.
                if (count - start < length)
                    break;
                // The frame is copied out because the buffer is compacted and refilled afterwards.
                byte[] frame = new byte[length];
                Array.Copy(buf, start, frame, 0, length);
                start += length;
                bool isOpen;
                try
                {
                    isOpen = ProcessFrame(s, frame);
                }
                catch (Exception ex)
                {
                    Boundary.EAI.ClsFormInfo.LogError(ex);
                    isOpen = false;
                }
                if (!isOpen)
                {
                    CloseClient(e);
                    return false;
                }
            }
            // Unconsumed bytes move to the front, and the next receive appends after them in the
            // remaining space.
            Array.Copy(buf, start, buf, 0, count - start);
            e.SetBuffer(count - start, buf.Length - (count - start));
            return true;
        }

        private bool ProcessFrame(Socket s, byte[] frame)
        {
            int nDataLength = 0;
            int nPackSerial = 0;
            int posid = 0;
            int command = ClsWIFIRealTimeControl.CheckWIFIData(frame, frame.Length, ref nDataLength, ref nPackSerial, ref posid);
            // Invalid frames and terminal ids outside UDPSocketInfos are ignored, and the
            // connection stays open.
            if (command == ClsWIFIDataControl.DATA_ERRFORMAT || posid >= UDPSocketInfos.Length)
            {
                if (ClsGlobal.isDevelop)
                    ShowThreadInfo("验证失败:" + ClsBitDataControl.GetAsciiString(frame, frame.Length));
                return true;
            }
            // While the run flag is off, frames are read and dropped without a reply.
            if (!threadrunflag)
                return true;
            byte[] message = null;
            // A single lock shared by all connections stops two frames from using UDPSocketInfos
            // or the inserts at once.
            lock (this)
            {
                switch (command)
                {
                    case ClsWIFIDataControl.SHTP_DATAUPLOAD:
                        Upload(s, frame, posid, nPackSerial);
                        break;
                    case ClsWIFIDataControl.SHTP_DATAQUERY:
                        Query(s, frame, posid, nPackSerial, nDataLength);
                        break;
                    case ClsWIFIDataControl.SSI_COMM_TEST:
                        ClsWIFIDataControl.WIFIPutMessage(s, posid, ClsWIFIDataControl.SSI_COMM_TEST, nPackSerial, new byte[0], 0, ref message);
                        break;
                    case ClsWIFIDataControl.SSI_UP_FLAG:
                        // Returning false makes ProcessReceive close this client.
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 一条记录的长度，记录从 USB 格式的第三字节起，长度字节的读法与解析相同
        /// </summary>
        private static int RecordLength(byte[] r, int index, bool is9800)
        {
            // Both layouts add fixed sizes to length bytes; the 0x3F mask keeps only the low six
            // bits of those bytes.
            if (is9800)
                return 25 + r[index + 3] + r[index + 8] * 256 + (r[index + 4] & 0x3F) + (r[index + 5] & 0x3F) + (r[index + 6] & 0x3F) + r[index + 7];
            // Example: bytes 9 and 10 equal to 4 and 2, with masked bytes 3 to 8 summing to 10,
            // give 30 + 4 + 2 + 10 = 46.
            int length = 30 + r[index + 9] + r[index + 10];
            for (int k = 3; k < 9; k++)
                length += r[index + k] & 0x3F;
            return length;
        }

        private void Upload(Socket s, byte[] frame, int posid, int nPackSerial)
        {
            // A serial equal to the last one from this terminal is a resend, which is only
            // acknowledged so that its records are not stored twice.
            if (nPackSerial != UDPSocketInfos[posid].nSERIAL)
            {
                UDPSocketInfos[posid].nSERIAL = nPackSerial;
                bool is9800 = ClsGlobal.defaultSystemNo.Equals("9800") || ClsGlobal.defaultSystemNo.Equals("WIFI");
                // The first data byte is the record count, and the records follow it directly.
                int recordCount = frame[ClsWIFIDataControl.nDataPosition];
                int index = ClsWIFIDataControl.nDataPosition + 1;
                int count = 0;
                // index + 11 keeps the length bytes that RecordLength reads, up to offset 10,
                // inside the frame.
                for (int i = 0; i < recordCount && index + 11 < frame.Length; i++)
                {
                    int recordLength = RecordLength(frame, index, is9800);
                    // A record must end before the frame's last byte; one that reaches it stops
                    // the loop.
                    if (index + recordLength >= frame.Length)
                        break;
                    // Two leading bytes are left empty so the record starts at the third byte, the
                    // position the analysers read from.
                    byte[] record = new byte[recordLength + 2];
                    Array.Copy(frame, index, record, 2, recordLength);
                    index += recordLength;
                    Entity.STK.ClsScanInfo objInfo = new Entity.STK.ClsScanInfo();
                    objInfo.nPort = "WIFI";
                    bool analysed;
                    if (is9800)
                        analysed = ClsRealTimeControl.AnalyseData2(record, record.Length, true, SendData,
                            ref objInfo.cBarcode, ref objInfo.cBatch, ref objInfo.cProductDate,
                            ref objInfo.cExpireDate, ref objInfo.cSelfID, ref objInfo.cBill,
                            ref objInfo.nAmount, ref objInfo.nPrice,
                            ref objInfo.nOriginType, ref objInfo.nChannel, ref objInfo.nSerial,
                            ref objInfo.cOPTime, ref objInfo.cMachineNo, ref objInfo.nStartFlag, ref objInfo.nEndFlag);
                    else
                        analysed = Cls787RealTimeControl.AnalyseData2(record, record.Length, true, SendData,
                            ref objInfo.cBarcode, ref objInfo.cBatch, ref objInfo.cProductDate,
                            ref objInfo.cExpireDate, ref objInfo.cSelfID, ref objInfo.cBill, ref objInfo.cStock, ref objInfo.cComrade,
                            ref objInfo.nAmount, ref objInfo.nPrice,
                            ref objInfo.nOriginType, ref objInfo.nChannel, ref objInfo.nSerial,
                            ref objInfo.cOPTime, ref objInfo.cMachineNo, ref objInfo.cOperator, ref objInfo.nStartFlag, ref objInfo.nEndFlag, ref objInfo.cRemark3);
                    objInfo.dtReceive = DateTime.Now;
                    if (objInfo.nChannel > 99)
                        objInfo.nChannel = 1;
                    // A record that fails to parse is reported and skipped, and later records in
                    // the packet are still stored.
                    if (!analysed)
                    {
                        ShowThreadInfo(BRATENO.Properties.Resources.rsErrorLength);
                        continue;
                    }
                    insertdata(objInfo);
                    count++;
                }
                UDPSocketInfos[posid].insertcount += count;
                Freshdata(count, UDPSocketInfos[posid].insertcount, nPackSerial);
            }
            else if (ClsGlobal.isDevelop)
            {
                ShowThreadInfo(posid.ToString() + "数据重复序号" + nPackSerial.ToString());
            }
            byte[] message = null;
            // An acknowledgement with an empty payload goes out for new and repeated packets
            // alike.
            ClsWIFIDataControl.WIFIPutMessage(s, posid, ClsWIFIDataControl.SHTP_DATAUPLOAD, nPackSerial, new byte[0], 0, ref message);
        }

        private void Query(Socket s, byte[] frame, int posid, int nPackSerial, int nDataLength)
        {
            // The query gets the same two-byte offset as uploads so that AnalyseQueryData3 finds
            // it at the third byte.
            byte[] data = new byte[nDataLength + 2];
            Array.Copy(frame, ClsWIFIDataControl.nDataPosition, data, 2, nDataLength);
            byte[] head = new byte[4];
            int nType = 0, nDataType = 0, nChannel = 0;
            uint nSerial = 0;
            string bill = string.Empty, barcode = string.Empty, selfID = string.Empty;
            // A query that fails to parse gets no reply at all.
            if (Cls787RealTimeControl.AnalyseQueryData3(data, data.Length, head, ref nType, ref nDataType, ref nChannel, ref nSerial, ref bill, ref barcode, ref selfID) < 0)
                return;
            // The result buffer is allocated once per terminal and reused by later queries.
            if (UDPSocketInfos[posid].QueryDatas == null)
                UDPSocketInfos[posid].QueryDatas = new byte[ClsWIFIDataControl.DATA_BLOCK_SAVELENGTH * 32];
            byte[] result = UDPSocketInfos[posid].QueryDatas;
            bool isLocal = !ClsGlobal.isInsertDB;
            int len = 0;
            // Types 0 and 17 use the getconGoodsChar3X7 lookup (the Lot variant for SUPERWIFILOT
            // systems), 18 uses getconLotsChar and 19 uses getconBillsChar; any other type leaves
            // len at 0 and gets one empty packet.
            switch (nType)
            {
                case 0:
                case 17:
                    if (ClsGlobal.defaultSystemNo.StartsWith("SUPERWIFILOT"))
                        len = objDataQueryControl.getconGoodsChar3X7Lot(isLocal, result, 0, barcode, selfID, select_branch_no, 1, true);
                    else
                        len = objDataQueryControl.getconGoodsChar3X7(isLocal, result, 0, barcode, selfID, select_branch_no, 1, true);
                    break;
                case 18:
                    len = objDataQueryControl.getconLotsChar(isLocal, result, 0, barcode, selfID, select_branch_no, true);
                    break;
                case 19:
                    len = objDataQueryControl.getconBillsChar(isLocal, result, 0, bill, barcode, selfID, select_branch_no, true);
                    break;
            }
            UDPSocketInfos[posid].querylen = len;
            UDPSocketInfos[posid].packageindex = 0;
            byte[] message = null;
            int pos = 0;
            while (true)
            {
                // Packets are numbered from 1. With a unit of 100 and len 250, the packets hold
                // 100, 100 and 50 bytes; with len 200, a third empty packet marks the end.
                int n = Math.Min(ClsWIFIDataControl.SSI_UNIT_SEND_LENGTH, len - pos);
                byte[] package = new byte[n];
                Array.Copy(result, pos, package, 0, n);
                pos += n;
                UDPSocketInfos[posid].packageindex++;
                ClsWIFIDataControl.WIFIPutMessage2(s, posid, ClsWIFIDataControl.SHTP_DATAQUERY, (byte)nType, nPackSerial, UDPSocketInfos[posid].packageindex, package, n, ref message);
                if (n < ClsWIFIDataControl.SSI_UNIT_SEND_LENGTH)
                    break;
            }
        }

        private void CloseClient(SocketAsyncEventArgs e)
        {
            Socket s = e.UserToken as Socket;
            lock (ioContextPool)
            {
                // Only the slot holding this args object is freed, and its endpoint tag is
                // cleared.
                for (int i = 0; i < maxConnections; i++)
                {
                    if (ioContextPool.getContext(i) == e)
                        ioContextPool.FreeContext(i, string.Empty);
                }
                // Clearing UserToken inside the lock lets Stop and any later ProcessReceive see
                // the slot as having no socket.
                e.UserToken = null;
            }
            CloseSocket(s);
        }

        private static void CloseSocket(Socket s)
        {
            if (s == null)
                return;
            try
            {
                // Shutdown throws on a socket that is no longer connected; the error is ignored so
                // that Close still runs.
                s.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            s.Close();
        }
    }
}
