/*
 * Exercises the handheld communication layer end to end. Hex frames built here go to the serial
 * parsers for both record layouts, and over loopback TCP and UDP to the WIFI receivers. The rows
 * those receivers write are then read back from the local SQLite store. StartServer, and the UDP
 * test by hand, set the shared ClsGlobal settings and open a fresh store before any receiver runs,
 * and each WIFI test clears ClsWIFIParent.threadrunflag when it ends. Hex, WifiFrame and Exchange
 * build frames and run a blocking request and reply over a stream.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using Xunit;

namespace BRATENO.Tests
{
    public class CommTests
    {
        // 通道1、盘点类型2、条码 6901234567892、流水1、2024-05-06 07:08:09、单价 12.34、数量 5
        internal const string Record787 = "FD FA 01 2E 01 02 0D 00 00 00 00 00 00 00 00 00 01 24 05 06 07 08 09 A0 00 00 00 04 D2 00 00 01 F4 36 39 30 31 32 33 34 35 36 37 38 39 32 05 A0";
        /// <summary>
        /// The same record in the 9800 layout, 43 bytes against the 787 layout's 48; the WIFI tests
        /// slice each with Skip(5) and a length that stops two bytes short of the frame's end.
        /// </summary>
        const string Record9800 = "FD FA 01 29 01 02 0D 00 00 00 00 00 00 01 24 05 06 07 08 09 00 00 04 D2 00 00 01 F4 36 39 30 31 32 33 34 35 36 37 38 39 32 04 FB";

        /// <summary>
        /// Expects hex pairs separated by single spaces; a doubled, leading or trailing space
        /// yields an empty piece and Convert.ToByte throws on it.
        /// </summary>
        internal static byte[] Hex(string s)
        {
            return s.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();
        }

        /// <summary>
        /// Record787 的操作员长度写成 5，帧里却没有操作员(校验和已改)
        /// </summary>
        internal static byte[] MalformedRecord787()
        {
            byte[] frame = Hex(Record787);
            // Byte 13 is 00 in Record787, so the final checksum byte is raised by the same 5 that
            // byte 13 gains.
            frame[13] = 5;
            frame[frame.Length - 1] += 5;
            return frame;
        }

        /// <summary>
        /// 同一条记录的 USB 帧(01 00 03 通道，然后从类型字节起)，流水号 2
        /// </summary>
        internal static byte[] MalformedUsbRecord787()
        {
            // The 4-byte USB head takes the place of the first five serial bytes, and Take(41)
            // ends at the last barcode digit: 48 − 5 − 41 = 2 trailing bytes are left out.
            byte[] usb = new byte[] { 1, 0, 3, 1 }.Concat(MalformedRecord787().Skip(5).Take(41)).ToArray();
            // With the 4-byte head in front, usb[15] is body byte 11, the same byte the TCP test
            // changes in its second record.
            usb[15] = 2;
            return usb;
        }

        /// <summary>
        /// 9B 命令 长度 包序号 终端号1 数据 异或
        /// </summary>
        internal static byte[] WifiFrame(byte command, int serial, byte[] payload)
        {
            // Payload length and serial are written high byte first; a 300-byte payload gives
            // length bytes 01 2C. The trailing zero byte is a placeholder that the loop below
            // fills.
            byte[] f = new byte[] { 0x9B, command, (byte)(payload.Length >> 8), (byte)payload.Length, (byte)(serial >> 8), (byte)serial, 0, 1 }
                .Concat(payload).Concat(new byte[1]).ToArray();
            // The check byte ends up as the XOR of every byte before it; for 9B 60 00 00 00 05 00
            // 01 that is FF, the value CheckWIFIData accepts in the refusal test.
            for (int i = 0; i < f.Length - 1; i++)
                f[f.Length - 1] ^= f[i];
            return f;
        }

        internal static byte[] Exchange(NetworkStream s, byte[] frame, int replyLength)
        {
            s.Write(frame, 0, frame.Length);
            byte[] reply = new byte[replyLength];
            // NetworkStream.Read may return fewer bytes than asked for, so the loop keeps reading
            // until replyLength bytes have arrived, blocking while the peer has sent less.
            for (int n = 0; n < replyLength; )
                n += s.Read(reply, n, replyLength - n);
            return reply;
        }

        /// <summary>
        /// Finds a free loopback port by binding a listener to port 0 and stopping it. It then
        /// starts the WIFI TCP receiver on that port with system number X7, the 787 layout,
        /// database insert off, and a new SQLite store in a fresh config folder.
        /// </summary>
        static ClsWIFITCPControl StartServer(out int port)
        {
            CoreTests.NewConfigPath();
            ClsGlobal.defaultSystemNo = "X7";
            ClsGlobal.isInsertDB = false;
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ClsWIFITCPControl server = new ClsWIFITCPControl(2, 4096);
            server.setData("00");
            server.setMessagebox(new ListView());
            // Set before Start; each test that calls StartServer resets it to false in its finally
            // block.
            ClsWIFIParent.threadrunflag = true;
            server.Start(IPAddress.Parse("127.0.0.1"), port);
            return server;
        }

        /// <summary>
        /// UDP 的 WIFI 接收，回复从自己的端口发出
        /// </summary>
        class UdpProbe : ClsWIFIControl
        {
            internal UdpProbe()
            {
                // Port 0 lets the system choose; the UDP test reads the chosen port back and
                // passes it as both the source and the reply port.
                listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            }
        }

        /// <summary>
        /// Derives from ClsWIFIParent only so a test can call its insertdata.
        /// </summary>
        class InsertProbe : ClsWIFIParent
        {
            internal bool Insert(ClsScanInfo o)
            {
                return insertdata(o);
            }
        }

        [Fact]
        public void SerialRecordsOfBothLayoutsAreParsedAndAcknowledged()
        {
            // X7 routes the 48-byte frame to Cls787RealTimeControl, and 9800 routes the 43-byte
            // frame to ClsRealTimeControl; both must yield the same field values and the same
            // four-byte ack.
            foreach (string systemNo in new string[] { "X7", "9800" })
            {
                // 串口收到的帧按系统类型交给 787 或 9800 的解析，并回复 FD FA 通道 01
                ClsGlobal.defaultSystemNo = systemNo;
                byte[] frame = Hex(systemNo == "9800" ? Record9800 : Record787);
                byte[] ack = new byte[4];
                ClsScanInfo o = new ClsScanInfo();
                if (systemNo == "9800")
                {
                    // 0x41 is what CheckData returns for a well-formed record; the next test shows
                    // the codes for refused frames.
                    Assert.Equal(0x41, ClsRealTimeControl.CheckData(frame, frame.Length));
                    Assert.True(ClsRealTimeControl.AnalyseData2(frame, frame.Length, false, ack, ref o.cBarcode, ref o.cBatch,
                        ref o.cProductDate, ref o.cExpireDate, ref o.cSelfID, ref o.cBill, ref o.nAmount, ref o.nPrice,
                        ref o.nOriginType, ref o.nChannel, ref o.nSerial, ref o.cOPTime, ref o.cMachineNo, ref o.nStartFlag, ref o.nEndFlag));
                }
                else
                {
                    Assert.Equal(0x41, Cls787RealTimeControl.CheckData(frame, frame.Length));
                    Assert.True(Cls787RealTimeControl.AnalyseData2(frame, frame.Length, false, ack, ref o.cBarcode, ref o.cBatch,
                        ref o.cProductDate, ref o.cExpireDate, ref o.cSelfID, ref o.cBill, ref o.cStock, ref o.cComrade,
                        ref o.nAmount, ref o.nPrice, ref o.nOriginType, ref o.nChannel, ref o.nSerial, ref o.cOPTime,
                        ref o.cMachineNo, ref o.cOperator, ref o.nStartFlag, ref o.nEndFlag, ref o.cRemark3));
                }
                Assert.Equal("6901234567892", o.cBarcode);
                Assert.Equal(5, o.nAmount);
                Assert.Equal(12.34, o.nPrice);
                Assert.Equal(2, o.nOriginType);
                Assert.Equal(1, o.nChannel);
                Assert.Equal(1u, o.nSerial);
                Assert.Equal("2024-05-06 07:08:09", o.cOPTime);
                Assert.Equal(Hex("FD FA 01 01"), ack);
            }
        }

        [Fact]
        public void SerialFramesWithBadChecksumOrUnknownHeadAreRefused()
        {
            byte[] frame = Hex(Record787);
            // Raising the last byte by one breaks the checksum, and both parsers then return 254.
            frame[frame.Length - 1]++;
            Assert.Equal(254, Cls787RealTimeControl.CheckData(frame, frame.Length));
            frame = Hex(Record9800);
            frame[frame.Length - 1]++;
            Assert.Equal(254, ClsRealTimeControl.CheckData(frame, frame.Length));

            // Frames that are too short or have other heads get their own codes: 245 for FD FB, FF
            // from ClsRealTimeControl for FD FC FF, and 0 from the 787 parser for FD FC 00.
            Assert.Equal(245, ClsRealTimeControl.CheckData(Hex("FD FB 01"), 3));
            Assert.Equal(0xFF, ClsRealTimeControl.CheckData(Hex("FD FC FF"), 3));
            Assert.Equal(0, Cls787RealTimeControl.CheckData(Hex("FD FC 00"), 3));

            int length = 0, serial = 0, posid = 0;
            // The zero bytes drop out of the XOR, so 9B ^ 60 ^ 05 ^ 01 = FF is the right check
            // byte. CheckWIFIData returns the command byte 60 and reads serial 5 from bytes 4 and
            // 5.
            byte[] test = Hex("9B 60 00 00 00 05 00 01 FF");
            Assert.Equal(0x60, ClsWIFIRealTimeControl.CheckWIFIData(test, test.Length, ref length, ref serial, ref posid));
            Assert.Equal(5, serial);
            // FE differs from that XOR by one bit, so the frame is reported as DATA_ERRFORMAT.
            test = Hex("9B 60 00 00 00 05 00 01 FE");
            Assert.Equal((int)ClsWIFIDataControl.DATA_ERRFORMAT, ClsWIFIRealTimeControl.CheckWIFIData(test, test.Length, ref length, ref serial, ref posid));
        }

        [Fact]
        public void WifiServerStoresUploadedRecordsOnceAndAcknowledgesEachPacket()
        {
            int port;
            ClsWIFITCPControl server = StartServer(out port);
            try
            {
                // 记录为 USB 格式从第三字节起：03 通道，然后与串口帧第5字节起相同
                byte[] body = Hex(Record787).Skip(5).Take(41).ToArray();
                // The second record is a copy of the first that differs only in byte 11, the
                // serial that MalformedUsbRecord787 also sets to 2.
                byte[] second = (byte[])body.Clone();
                second[11] = 2;
                byte[] payload = new byte[] { 2, 3, 1 }.Concat(body).Concat(new byte[] { 3, 1 }).Concat(second).ToArray();
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream s = client.GetStream();
                    // The identical frame, serial 5 again, is sent twice and gets the same reply
                    // both times; the count of two saved rows below shows that the repeat added
                    // none.
                    Assert.Equal(Hex("FD FA 01 05 00 08 00 0E"), Exchange(s, WifiFrame(1, 5, payload), 8));
                    Assert.Equal(Hex("FD FA 01 05 00 08 00 0E"), Exchange(s, WifiFrame(1, 5, payload), 8));
                }
                // -1 and empty strings leave every filter open, as the filter cases in DataTests
                // show, and true reads the local store.
                DataTable saved = new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true);
                Assert.Equal(2, saved.Rows.Count);
                Assert.All(saved.Rows.Cast<DataRow>(), r => Assert.Equal("6901234567892", r["Barcode"]));
                Assert.Equal(5.0, Convert.ToDouble(saved.Rows[0]["Amount"]));
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start with the receiver
                // stopped and the flag cleared.
                server.Stop();
                ClsWIFIParent.threadrunflag = false;
            }
        }

        [Fact]
        public void UdpUploadStopsAtARecordThatFailsToParse()
        {
            CoreTests.NewConfigPath();
            // The same global setup as StartServer, but with the 9800 layout, because these
            // records come from Record9800.
            ClsGlobal.defaultSystemNo = "9800";
            ClsGlobal.isInsertDB = false;
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            UdpProbe probe = new UdpProbe();
            try
            {
                probe.setData("00");
                probe.setMessagebox(new ListView());
                // 两条 9800 记录：第二条的机号长度写成 0x41，只带了一个字节
                byte[] body = Hex(Record9800).Skip(5).Take(36).ToArray();
                byte[] bad = (byte[])body.Clone();
                // body[5] is byte 10 of the serial frame.
                bad[5] = 0x41;
                // The header's 00 4D and 00 05 are passed again below to WIFIMonitor as 77 and 5.
                byte[] packet = Hex("9B 01 00 4D 00 05 00 02 03 01").Concat(body).Concat(new byte[] { 3, 1 }).Concat(bad).Concat(new byte[] { 0x4D }).ToArray();
                int port = ((IPEndPoint)probe.uselistener.Client.LocalEndPoint).Port;
                Assert.Empty(DialogTests.Answer(() => probe.WIFIMonitor(port, packet, 1, "127.0.0.1", port, 77, 5, 1)));
                // Exactly one row is stored: the first record is saved, and processing stops at
                // the record that fails to parse.
                Assert.Equal(1, new ClsDataOPJointControl().getSaveDatas(-1, "", "", "", "", "", -1, true).Rows.Count);
            }
            finally
            {
                // Releases the UDP socket even when an assertion fails.
                probe.closeListener();
            }
        }

        [Fact]
        public void InsertFromAWorkerThreadReportsARejectedRecord()
        {
            using (ListView list = new ListView())
            {
                // Reading Handle creates the ListView's window on the test thread, which then owns
                // it.
                Assert.NotEqual(IntPtr.Zero, list.Handle);
                InsertProbe probe = new InsertProbe();
                probe.setMessagebox(list);
                bool? result = null;
                System.Threading.Thread worker = new System.Threading.Thread(() => result = probe.Insert(new ClsScanInfo { nOriginType = 11, cBarcode = "6901234567892" }));
                worker.Start();
                // DoEvents keeps the owning thread handling window messages while the worker runs;
                // a Join would block without processing them.
                while (worker.IsAlive)
                    Application.DoEvents();
                // result stays null if the worker throws, and null fails this check as well.
                Assert.False(result);
            }
        }

        [Fact]
        public void WifiServerAnswersGoodsQueryFromLocalStore()
        {
            int port;
            ClsWIFITCPControl server = StartServer(out port);
            try
            {
                ClsGlobal.objTempDataConnect.DataExecute("insert into v_QR_GOODS (barcode,item_no,goodsname,stock_qty,outprice,lotno) values (?,?,?,?,?,?)",
                    "6901234567892", "A01", "Cola", 10, 2.5, "L1");
                // 查询帧从第三字节起：通道 0 02 类型17 序号 包标识 单号长 条码长 自编码长 0 条码
                byte[] payload = Hex("01 00 02 11 01 00 00 0D 00 00").Concat(Hex(Record787).Skip(33).Take(13)).ToArray();
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream s = client.GetStream();
                    // Only the 10-byte head is read first; its bytes 4 and 5 hold the whole reply
                    // length, high byte first.
                    byte[] head = Exchange(s, WifiFrame(2, 6, payload), 10);
                    Assert.Equal(Hex("FD FA 01 06"), head.Take(4).ToArray());
                    Assert.Equal(Hex("02 11 00 01"), head.Skip(6).ToArray());
                    // For a head with 01 20 in bytes 4 and 5, the reply is 256 + 32 = 288 bytes,
                    // and 278 remain to read.
                    byte[] rest = new byte[head[4] * 256 + head[5] - 10];
                    for (int n = 0; n < rest.Length; )
                        n += s.Read(rest, n, rest.Length - n);
                    Assert.Equal(1, rest[7]);
                    string text = System.Text.Encoding.UTF8.GetString(rest);
                    // The goods fields come back NUL-separated, in the order barcode, item number,
                    // name.
                    Assert.Contains("6901234567892\0A01\0Cola\0", text);
                }
            }
            finally
            {
                server.Stop();
                ClsWIFIParent.threadrunflag = false;
            }
        }

        [Fact]
        public void GoodsReplyWithoutSpecAndUnitCountsThemEmpty()
        {
            byte[] data = new byte[64];
            // A01, 690 and Cola count 4, 4 and 5, each text's length plus one, while the empty
            // spec counts 0 rather than 1.
            Assert.Equal(30, ClsRealTimeControl.ReturnGoodsInfo2(data, 0, "A01", "690", "Cola", "", "", 10, 1.5, 2.5, 0));
            Assert.Equal(new byte[] { 4, 4, 5, 0 }, data.Take(4).ToArray());
        }

        [Fact]
        public void SetupQrCodeHoldsTheText()
        {
            // The text is drawn into a bitmap of the requested 300 by 120 and read back with
            // ZXing, so the QR code must survive that width.
            System.Drawing.Bitmap image = ClsBarcodeImage.CreateImage("2;店内WIFI;pass", 300, 120);
            Assert.Equal(300, image.Width);
            Assert.Equal("2;店内WIFI;pass", new ZXing.BarcodeReader().Decode(image).Text);
        }
    }
}
