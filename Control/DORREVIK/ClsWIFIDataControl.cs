/*
 * Builds and checks the byte frames exchanged with handheld devices over UDP and TCP sockets, and
 * holds the command bytes and table names both ends use. Outgoing frames come in two shapes. One
 * has a 0xFD 0xFA header and a 16-bit additive checksum, built by WIFIPutMessage, the socket
 * WIFIPutMessage2 and WIFITFTPPutMessage0. The other has an SHTP_STX header and an XOR checksum,
 * built by the UdpClient WIFIPutMessage2, and it is the shape WIFICheckGetMessage validates on
 * receipt. getFiletype turns a download command byte into one of the FILE* table names. The static
 * objWIFIParent, set through setWIFIParent, is shared state: in develop mode the socket send
 * methods log each frame through it, and they skip logging while it is null.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Control.DORREVIK
{
    public class ClsWIFIDataControl
    {
        #region Define Constant Value for SSI

        public const int DATA_BLOCK_SAVELENGTH = 2048;
        /// <summary>
        /// Fixes the UdpClient WIFIPutMessage2 buffer at 1040 bytes (this plus 16), so that frame
        /// holds at most 1031 payload bytes after its 8 header bytes and before its 1 checksum
        /// byte.
        /// </summary>
        public const int SSI_WIFI_UNIT_LENGTH = 1024;
        /// <summary>
        /// Used as the byte radix when WIFICheckGetMessage decodes two-byte fields as high*256+low.
        /// </summary>
        public const int SSI_MAX_POSCOUNT = 256;
        public const int nDataPosition = 8;
        public const int SSI_UNIT_SEND_LENGTH = 1000;

        public static char SSI_Separator = ',';
        /// <summary>
        /// 表单文件名配置初始值，可以在PDAServer.exe.config中修改。重名可以重新编译。
        /// </summary>
        public static string FILEBILLS = "v_QR_Bills";
        /// <summary>
        ///<add key="FILEGOODS" value="v_QR_GOODS"/>
        ///<add key="FILEINDEX" value="v_QR_GOODS_INDEX"/>
        ///<add key="FILELOTS" value="v_QR_GOODS_LOTS"/>
        ///<add key="FILEUSERS" value="v_QR_User"/>
        ///<add key="FILESTOCK" value="v_QR_Branch"/>
        ///<add key="FILEVENDOR" value="v_QR_Vendor"/>
        ///<add key="FILECUSTOMER" value="v_QR_Customer"/>
        ///<add key="FILESAVEDATA" value="t_QR_ScanInfo"/>
        /// </summary>
        public static string FILEGOODS = "v_QR_GOODS";
        public static string FILEINDEX = "v_QR_GOODS_INDEX";
        public static string FILELOTS = "v_QR_GOODS_LOTS";
        public static string FILEUSERS = "v_QR_User";
        public static string FILESTOCK = "v_QR_Branch";
        public static string FILEVENDOR = "v_QR_Vendor";
        public static string FILECUSTOMER = "v_QR_Customer";
        public static string FILESAVEDATA = "t_QR_ScanInfo";

        #region Command Type
        /// <summary>
        /// First byte of every XOR-checked frame; a checksum that comes out equal to this value is
        /// sent, and expected, as 185 instead.
        /// </summary>
        public const byte SHTP_STX = 0x9B;
        public const byte SHTP_TIMES = 3;
        /// <summary>
        /// SHTP_SUCC and SHTP_ERR are the only codes WIFICheckGetMessage returns, and every put
        /// method returns SHTP_SUCC.
        /// </summary>
        public const byte SHTP_SUCC = 0;		// success
        public const byte SHTP_START = 5;		// start
        public const byte SHTP_END = 6;		// end
        public const byte SHTP_ERR = 255;	// error
        public const byte SHTP_RETRY = 2;		// break

        public const byte MAX_PKT_LENGTH = 240;
        public const byte SHTP_POS_ACK = 7;
        #endregion
        /// <summary>
        /// ACK Command Type
        /// </summary>
        public const byte SSI_ACK = 0x07;
        public const byte SSI_NAK = 0x15;

        public const int SSI_USER_SECTOR = 4;
        public const int SSI_CLIENT_SECTOR = 10;
        public const int SSI_RATE_SECTOR = 5;
        public const int SSI_READDATA_SECTOR = 5;
        #region Message Flag
        //upload data to PDA
        public const byte SHTP_DATAUPLOAD = 0x01;
        public const byte SHTP_DATAQUERY = 0x02;
        public const byte SHTP_DATAFILE = 0x03;
        public const byte SHTP_DATEMODIFY = 0x04;

        /// <summary>
        /// Download command bytes that getFiletype maps to table names; SHTP_DOWNGOODS shares 0x01
        /// with SHTP_DATAUPLOAD, and SHTP_DOWNSTORAGE shares 0x9B with SHTP_STX.
        /// </summary>
        public const byte SHTP_DOWNGOODS = 0x01;
        public const byte SHTP_DOWNIDX = 0x04;
        public const byte SHTP_DOWNLOT = 0x05;
        public const byte SHTP_DOWNUSER = 0x9A;
        public const byte SHTP_DOWNCUSTOMER = 0x9C;
        public const byte SHTP_DOWNVENDER = 0x9D;
        public const byte SHTP_DOWNSTORAGE = 0x9B;
        public const byte SHTP_DOWNBILL = 0x9E;

        public const byte DATA_OK = 0xF7;
        public const byte DATA_NG = 0xF5;
        public const byte DATA_ERRFORMAT = 0xFE;
        //upload data to server

        public const byte SHTP_DATACOMMQUERY = 0x11;
        public const byte SHTP_DATALOTQUERY = 0x12;
        public const byte SHTP_DATABILLQUERY = 0x13;
        public const byte SHTP_DATABILLLOTQUERY = 0x14;

        /// <summary>
        /// These reuse 0x11 to 0x14 from the query group above, so the byte value alone does not
        /// tell which of the two groups is meant.
        /// </summary>
        public const byte SHTP_DATADOWNGOODS = 0x11;
        public const byte SHTP_DATAPROCEDURE = 0x12;
        public const byte SHTP_DATEOPENICON = 0x13;
        public const byte SHTP_DATECLOSEICON = 0x14;

        public const byte SSI_UP_FLAG = 0x50;
        public const byte SSI_UP_MASTER = 0x51;
        public const byte SSI_UP_DETAIL = 0x52;

        public const byte SSI_DOWN_FLAG = 0x53;
        public const byte SSI_DOWN_MASTER = 0x54;
        public const byte SSI_DOWN_DETAIL = 0x55;

        public const byte SSI_ONLINE_QUERY = 0x56;
        public const byte SSI_ONLINE_INFO = 0x57;

        public const byte SSI_ONLINE_GOODS = 0x64;
        public const byte SSI_ONLINE_BILLS = 0x63;
        public const byte SSI_ONLINE_DATA = 0x62;
        public const byte SSI_ONLINE_LOGIN = 0x61;

        public const byte SSI_COMM_TEST = 0x60;
        public const byte SSI_COMM_EXCEPT = 0x69;

        public const byte SSI_UPLOAD_FILE = 0x70;
        public const byte SSI_DOWNLOAD_FILE = 0x71;
        #endregion
        #endregion
        #region Static Methods
        public static bool IsIPAddress(string ip)
        {
            if (string.IsNullOrEmpty(ip) || ip.Length < 7 || ip.Length > 15) return false;
            string regformat = @"^(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])\.(\d{1,2}|1\d\d|2[0-4]\d|25[0-5])$";
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(regformat, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return regex.IsMatch(ip);
        }
        /// <summary>
        /// Refills the combo box with at most one entry per network interface, shown as
        /// "address(interface name)". The entry is the interface's first IPv4 unicast address, and
        /// it is added only when the interface's first DNS server address also passes IsIPAddress.
        /// Interfaces with no DNS servers or no IPv4 address add nothing.
        /// </summary>
        public static void setIPs(ComboBox cmbIPs)
        {
            NetworkInterface[] fNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            int cnt = fNetworkInterfaces.Length;
            cmbIPs.Items.Clear();
            string ipAddress;
            for (int i = 0; i < cnt; i++)
            {
                NetworkInterface ni = fNetworkInterfaces[i];
                IPInterfaceProperties ip = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation ipAddr in ip.UnicastAddresses)
                {
                    if (ipAddr.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        //Dns address information.
                        if (ip.DnsAddresses.Count > 0 && IsIPAddress(ip.DnsAddresses[0].ToString()))
                        {
                            ipAddress = ipAddr.Address.ToString();
                            cmbIPs.Items.Add(ipAddr.Address.ToString() + "(" + ni.Name + ")");
                            // Leaving the loop after the first match keeps an interface with
                            // several IPv4 addresses to a single entry.
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Must run before the socket send methods can log in develop mode; until then
        /// objWIFIParent is null and their logging is skipped.
        /// </summary>
        public static void setWIFIParent(ClsWIFIParent wifiParent)
        {
            objWIFIParent = wifiParent;
        }
        #endregion
        /// <summary>
        /// Static, so one handler is shared by every caller and thread, and the send methods read
        /// it without locking.
        /// </summary>
        public static ClsWIFIParent objWIFIParent = null;
        /// <summary>
        /// Communication Data File Type
        /// </summary>
        public static string getFiletype(int ctype)
        {
            string FileName = string.Empty;
            switch (ctype)
            {
                case SHTP_DOWNGOODS:
                    FileName = FILEGOODS;
                    break;
                case SHTP_DOWNIDX:
                    FileName = FILEINDEX;
                    break;
                case SHTP_DOWNLOT:
                    FileName = FILELOTS;
                    break;
                case SHTP_DOWNUSER:
                    FileName = FILEUSERS;
                    break;
                case SHTP_DOWNCUSTOMER:
                    FileName = FILECUSTOMER;
                    break;
                case SHTP_DOWNVENDER:
                    FileName = FILEVENDOR;
                    break;
                case SHTP_DOWNSTORAGE:
                    FileName = FILESTOCK;
                    break;
                case SHTP_DOWNBILL:
                    FileName = FILEBILLS;
                    break;
                // Query and file commands map to no table and return the empty string, the same as
                // the default case.
                case SHTP_DATAQUERY:
                    break;
                case SHTP_DATAFILE:
                    break;
                default:
                    break;
            }
            return FileName;
        }
        /// <summary>
        /// Fill or Cat the String
        /// </summary>
        public static string FillString(string inputstr, int len)
        {
            return ClsBitDataControl.FillString(inputstr, len);
        }

        /// <summary>
        /// Reads one byte from the port by way of a one-element buffer.
        /// </summary>
        private static byte readbyte(SerialPort serialPort1)
        {
            byte[] buf = new byte[1];
            serialPort1.Read(buf, 0, 1);
            return buf[0];
        }
        /// <summary>
        /// 验证收到的数据是否有效
        /// </summary>
        public static byte WIFICheckGetMessage(byte[] data, int count, ref int nLength, ref int nPackSerial,
            ref int endPosid)
        {

            // Expects data[0] to be SHTP_STX, data[2..3] the big-endian payload length, data[4..5]
            // the pack serial, data[6..7] the end position id, the payload from index 8, and one
            // XOR checksum byte right after the payload. A buffer shorter than 8 bytes, or one
            // without the start byte, fails at once.
            if (data.Length < 8 || SHTP_STX != data[0]) return SHTP_ERR;
            int checksum = 0;
            int i = 0;
            nLength = data[2] * 256 + data[3];
            // The checksum sits at index nLength+8, so the buffer needs at least nLength+9 bytes;
            // e.g. nLength=3 puts the checksum at index 11 and needs a length of 12 or more.
            // nLength has already been written to the caller even when this returns SHTP_ERR.
            if (nLength + 8 >= data.Length) return SHTP_ERR;

            checksum = 0;
            // XOR of every byte from the start byte through the last payload byte, the same value
            // the UdpClient WIFIPutMessage2 builds in bcheck.
            for (i = 0; i < nLength + 8; i++)
            {
                checksum ^= data[i];
            }
            // Mirrors the sender's swap of 0x9B for 185, so a checksum equal to the start byte is
            // compared as 185.
            if (SHTP_STX == checksum)
                checksum = 185;
            if (checksum == data[nLength + 8])
            {
                // On success the checksum byte is overwritten with 0 in the caller's buffer, and
                // only then are the serial and end position id outputs set. On failure those two
                // keep their old values.
                data[nLength + 8] = 0;
                nPackSerial = data[4] * SSI_MAX_POSCOUNT + data[5];
                endPosid = data[6] * SSI_MAX_POSCOUNT + data[7];
                return SHTP_SUCC;
            }
            else
            {
                return SHTP_ERR;
            }
        }

        private static string GetAsciiString(byte[] b2, int length)
        {
            return ClsBitDataControl.GetAsciiString(b2, length);
        }
        /// <summary>
        /// 初始化和数据块的收到确认时发送数据使用
        /// </summary>
        public static byte WIFIPutMessage(UdpClient listener, string ip, int port, int posid, byte nMessageFlag,
            int nPackSerial, ref byte[] pszMessage, int nDataLength)
        {
            int i = 0;
            // Frame layout: 0xFD 0xFA, the low byte of posid, the low byte of nPackSerial, a
            // big-endian length, the payload, then a two-byte checksum. The length is
            // nDataLength+8, which is the whole frame (6 header bytes, the payload and 2 checksum
            // bytes); e.g. 10 payload bytes give 0x00 0x12 and an 18-byte send.
            byte[] szSendBuf = new byte[nDataLength + 16];
            Array.Clear(szSendBuf, 0, szSendBuf.Length);

            int n = 0;
            szSendBuf[n++] = 0xfd;    // 固定头
            szSendBuf[n++] = 0xfa;    // 固定头

            szSendBuf[n++] = (byte)posid;
            szSendBuf[n++] = (byte)nPackSerial;
            szSendBuf[n++] = (byte)((nDataLength + 8) / 256);
            szSendBuf[n++] = (byte)((nDataLength + 8) % 256);

            for (i = 0; i < nDataLength; i++)
                szSendBuf[n++] = pszMessage[i];
            //checksum
            long checksum = 0;
            // Additive checksum over everything after the two fixed header bytes, kept as its low
            // 16 bits with the high byte first; a sum of 300 is sent as 0x01 0x2C.
            for (int j = 2; j < n; j++)
            {
                checksum += szSendBuf[j];
            }
            byte chksum1 = (byte)(checksum % 65536 / 256);
            byte chksum2 = (byte)(checksum % 65536 % 256);
            szSendBuf[n++] = chksum1;
            szSendBuf[n++] = chksum2;

            listener.Send(szSendBuf, n, ip, port);

            // Gives the caller the full buffer, which is nDataLength+16 long and holds zeros past
            // the n bytes actually sent.
            pszMessage = szSendBuf;

            return (SHTP_SUCC);
        }
        /// <summary>
        /// 初始化和数据块的收到确认时发送数据使用
        /// </summary>
        public static byte WIFIPutMessage(Socket s, int posid, byte nMessageFlag,
            int nPackSerial, byte[] data, int nDataLength, ref byte[] pszMessage)
        {
            int i = 0;
            // Builds the same 0xFD 0xFA frame as the UdpClient overload, but reads the payload
            // from data; pszMessage here only receives the built buffer.
            byte[] szSendBuf = new byte[nDataLength + 16];
            Array.Clear(szSendBuf, 0, szSendBuf.Length);

            int n = 0;
            szSendBuf[n++] = 0xfd;    // 固定头
            szSendBuf[n++] = 0xfa;    // 固定头

            szSendBuf[n++] = (byte)posid;
            szSendBuf[n++] = (byte)nPackSerial;
            szSendBuf[n++] = (byte)((nDataLength + 8) / 256);
            szSendBuf[n++] = (byte)((nDataLength + 8) % 256);

            for (i = 0; i < nDataLength; i++)
                szSendBuf[n++] = data[i];
            //checksum
            long checksum = 0;
            for (int j = 2; j < n; j++)
            {
                checksum += szSendBuf[j];
            }
            byte chksum1 = (byte)(checksum % 65536 / 256);
            byte chksum2 = (byte)(checksum % 65536 % 256);
            szSendBuf[n++] = chksum1;
            szSendBuf[n++] = chksum2;
            if (DBAccess.EAI.ClsGlobal.isDevelop && objWIFIParent != null)
            {
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 检验和：" + checksum.ToString());
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 完整发送:" + n.ToString()
                           + " 内容:" + ClsBitDataControl.GetAsciiString(szSendBuf, n));
            }
            SocketAsyncEventArgs socketAsyncArgs = new SocketAsyncEventArgs();
            socketAsyncArgs.SetBuffer(szSendBuf, 0, n);
            // SendAsync only starts the send and no completion handler is attached, so SHTP_SUCC
            // comes back without waiting and does not report whether the bytes went out.
            s.SendAsync(socketAsyncArgs);

            pszMessage = szSendBuf;
            return (SHTP_SUCC);
        }
        /// <summary>
        /// 初始化和数据块的收到确认时发送数据使用
        /// </summary>
        public static byte WIFIPutMessage2(Socket s, int posid, byte nMessageFlag, byte nSubcommand,
            int nPackSerial, int nPackageIndex, byte[] data, int nDataLength, ref byte[] pszMessage)
        {
            int i = 0;
            // Puts four extra bytes after the length: nMessageFlag, nSubcommand and a big-endian
            // nPackageIndex. This raises the length field to nDataLength+12, again the full frame
            // size; e.g. 20 data bytes and package index 300 give length bytes 0x00 0x20 and index
            // bytes 0x01 0x2C.
            byte[] szSendBuf = new byte[nDataLength + 16];
            Array.Clear(szSendBuf, 0, szSendBuf.Length);

            int n = 0;
            szSendBuf[n++] = 0xfd;    // 固定头
            szSendBuf[n++] = 0xfa;    // 固定头

            szSendBuf[n++] = (byte)posid;
            szSendBuf[n++] = (byte)nPackSerial;
            szSendBuf[n++] = (byte)((nDataLength + 12) / 256);
            szSendBuf[n++] = (byte)((nDataLength + 12) % 256);

            szSendBuf[n++] = nMessageFlag;
            szSendBuf[n++] = nSubcommand;
            szSendBuf[n++] = (byte)(nPackageIndex / 256);
            szSendBuf[n++] = (byte)(nPackageIndex % 256);

            for (i = 0; i < nDataLength; i++)
                szSendBuf[n++] = data[i];
            //checksum
            long checksum = 0;
            // The checksum also covers the flag, subcommand and index bytes, because it runs from
            // index 2 to the end of the data.
            for (int j = 2; j < n; j++)
            {
                checksum += szSendBuf[j];
            }
            byte chksum1 = (byte)(checksum % 65536 / 256);
            byte chksum2 = (byte)(checksum % 65536 % 256);
            szSendBuf[n++] = chksum1;
            szSendBuf[n++] = chksum2;
            if (DBAccess.EAI.ClsGlobal.isDevelop && objWIFIParent != null)
            {
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 检验和：" + checksum.ToString());
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 完整发送:" + n.ToString()
                           + " 内容:" + ClsBitDataControl.GetAsciiString(szSendBuf, n));
            }
            SocketAsyncEventArgs socketAsyncArgs = new SocketAsyncEventArgs();
            socketAsyncArgs.SetBuffer(szSendBuf, 0, n);
            s.SendAsync(socketAsyncArgs);

            pszMessage = szSendBuf;
            return (SHTP_SUCC);
        }
        /// <summary>
        /// 初始化和数据块的收到确认时发送数据使用
        /// </summary>
        public static byte WIFIPutMessage2(UdpClient listener, int posid, byte nMessageFlag,
            int nPackSerial, byte[] pszMessage, int nDataLength)
        {
            int i;
            //upload file
            byte bcheck = 0;
            byte[] szSendBuf = new byte[SSI_WIFI_UNIT_LENGTH + 16];


            // Builds the XOR frame that WIFICheckGetMessage validates: the start byte, the flag,
            // then the data length, pack serial and posid as big-endian pairs, the payload, and
            // one checksum byte. Unlike the 0xFD 0xFA frames, this length field counts only the
            // payload.
            int sprIndex = 0;
            //install command head
            szSendBuf[sprIndex++] = SHTP_STX;
            szSendBuf[sprIndex++] = nMessageFlag;
            // bcheck starts from the start byte and takes in each byte as it is written, so it
            // ends as the XOR of the whole frame before the checksum.
            bcheck = SHTP_STX;
            bcheck ^= nMessageFlag;
            //install data length
            szSendBuf[sprIndex++] = (byte)(nDataLength / 256);
            bcheck ^= (byte)(nDataLength / 256);
            szSendBuf[sprIndex++] = (byte)(nDataLength % 256);
            bcheck ^= (byte)(nDataLength % 256);
            //install package serial
            szSendBuf[sprIndex++] = (byte)(nPackSerial / 256);
            bcheck ^= (byte)(nPackSerial / 256);
            szSendBuf[sprIndex++] = (byte)(nPackSerial % 256);
            bcheck ^= (byte)(nPackSerial % 256);
            //install packege num	  
            szSendBuf[sprIndex++] = (byte)(posid / 256);
            bcheck ^= (byte)(posid / 256);
            szSendBuf[sprIndex++] = (byte)(posid % 256);
            bcheck ^= (byte)(posid % 256);
            //install data
            for (i = 0; i < nDataLength; i++)
            {
                szSendBuf[sprIndex++] = pszMessage[i];
                bcheck ^= pszMessage[i];
            }
            // The same 0x9B-to-185 swap the receiver expects.
            if (SHTP_STX == bcheck) bcheck = 185;
            szSendBuf[sprIndex++] = bcheck;

            // The two-argument UdpClient.Send names no destination, so the client must already be
            // connected to its remote host.
            listener.Send(szSendBuf, sprIndex);

            return SHTP_SUCC;
        }

        /// <summary>
        /// Works like the socket WIFIPutMessage but with a single length byte that holds
        /// nDataLength cast to a byte, not the frame size. So 300 payload bytes are announced as
        /// 44, and the frame is nDataLength+7 bytes long.
        /// </summary>
        public static byte WIFITFTPPutMessage0(Socket s, int posid, byte nMessageFlag, int nPackSerial, byte[] data, int nDataLength, ref byte[] pszMessage)
        {
            int i = 0;
            byte[] szSendBuf = new byte[nDataLength + 16];
            Array.Clear(szSendBuf, 0, szSendBuf.Length);

            int n = 0;
            szSendBuf[n++] = 0xfd;    // 固定头
            szSendBuf[n++] = 0xfa;    // 固定头

            szSendBuf[n++] = (byte)posid;
            szSendBuf[n++] = (byte)nPackSerial;
            szSendBuf[n++] = (byte)nDataLength;

            for (i = 0; i < nDataLength; i++)
                szSendBuf[n++] = data[i];
            //checksum
            long checksum = 0;
            for (int j = 2; j < n; j++)
            {
                checksum += szSendBuf[j];
            }
            byte chksum1 = (byte)(checksum % 65536 / 256);
            byte chksum2 = (byte)(checksum % 65536 % 256);
            szSendBuf[n++] = chksum1;
            szSendBuf[n++] = chksum2;
            if (DBAccess.EAI.ClsGlobal.isDevelop && objWIFIParent != null)
            {
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 检验和：" + checksum.ToString());
                objWIFIParent.ShowThreadInfo("POSID:" + posid.ToString() + " 完整发送:" + n.ToString()
                           + " 内容:" + ClsBitDataControl.GetAsciiString(szSendBuf, n));
            }
            SocketAsyncEventArgs socketAsyncArgs = new SocketAsyncEventArgs();
            socketAsyncArgs.SetBuffer(szSendBuf, 0, n);
            s.SendAsync(socketAsyncArgs);

            pszMessage = szSendBuf;
            return (SHTP_SUCC);
        }
    }
}
