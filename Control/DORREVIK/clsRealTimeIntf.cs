/*
 * Declares entry points of a native device library and wraps some of them in managed methods. Each
 * Analyse wrapper allocates a 256-byte output buffer and passes it, with the caller's data and
 * send buffer, to its native call, returning early when the native result is negative. Otherwise
 * it walks the buffer byte by byte: byte 1 closes a field, byte 0 ends the reply, and each closed
 * field is decoded as UTF-8 and stored by its position. The ReturnGoodsInfo and ReturnLotInfo
 * wrappers turn their double arguments into strings and forward everything to the matching native
 * call.
 */
using System;

namespace Control.DORREVIK
{
    /// <summary>
    /// Has only static members and keeps no state between calls; every wrapper works on fresh local
    /// buffers.
    /// </summary>
    public class clsRealTimeIntf
    {
        /// <summary>
        /// A byte[] argument is marshalled as a pointer to the array's first element with no length
        /// beside it, so the native code writes straight into the caller's array.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll")]
        public extern static void GetOpenCode(byte[] data);
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll")]
        public extern static void GetCloseCode(byte[] data);
        //返回0-表示数据错误
        //返回1-明码数据
        //返回2-9，暗码
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll")]
        public extern static int CheckData(byte[] data, int nBytesCount);
        /*
         -1 USB 加载失败
         -2 数据长度错误
         -3 USB缓冲区写入发错
         -4 USB缓冲区读取发错
         -5 数据包的长度错
         -20 扫描的药品信息查询返回的长度错误
         -21 产生随机数失败，随机数的范围太小
         -22 效验码出字
         -23 从USB缓冲区读数据出错
         -24 读USB缓冲区溢出
         -25 数据效检错误
         */
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "AnalyseData")]
        public extern static int AnalyseData_1(byte[] data, int nBytesCount, int isUSBUPLoad, byte[] sendData, byte[] outData);
        /// <summary>
        /// Same parameter shape as AnalyseData_1 but bound to the AnalyseData2 entry point. It is
        /// used by AnalyseData2 below, whose reply has thirteen fields instead of nine.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "AnalyseData2")]
        public extern static int AnalyseData_2(byte[] data, int nBytesCount, int isUSBUPLoad, byte[] sendData, byte[] outData);
        /// <summary>
        /// Query variant without the upload flag; AnalyseQueryData3 hands its result code back to
        /// the caller instead of turning it into a bool.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "AnalyseQueryData")]
        public extern static int AnalyseQueryData_2(byte[] data, int nBytesCount, byte[] sendData, byte[] outData);
        /// <summary>
        /// Strings go through the default DllImport string marshalling, which is ANSI when no
        /// CharSet is given. Non-ASCII text such as goods names is therefore converted to the
        /// system code page on the way in.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ReturnGoodsInfo")]
        public extern static int ReturnGoodsInfo_2(byte[] data, int start, string strGoodname, string strSpec, string strUnit, string strStockQty, string strInPrice, string strOutPrice);
        /// <summary>
        /// The numeric values arrive as strings; ReturnGoodsInfo3 below builds them with
        /// double.ToString, while lotcount is passed as an int.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ReturnGoodsInfo3")]
        public extern static int ReturnGoodsInfo_3(byte[] data, int start, string strbm, string strBarcode, string strGoodname, string strSpec, string strUnit, string strStockQty, string strInPrice, string strOutPrice, string strOutPrice2, int lotcount);
        /// <summary>
        /// The lot and date strings go to the native side exactly as given; only the stock quantity
        /// is produced by a conversion, in ReturnLotInfo2.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ReturnLotInfo2")]
        public extern static int ReturnLotInfo_2(byte[] data, int start, string strLot, string strProductDate, string strExpireDate, string strStockQty);
        /// <summary>
        /// The import entry points have no managed wrapper in this class. Callers pass the header
        /// flag hastitle as an int and the separator as a string.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ImportText")]
        public extern static int ImportText(string filename, int hastitle, string strSeparator);
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ImportText2")]
        public extern static int ImportText2(string filename, int hastitle, string strSeparator);
        /// <summary>
        /// Adds three single-byte command values to the ImportText parameters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ImportTextCMD")]
        public extern static int ImportTextCMD(string filename, int hastitle, string strSeparator, byte CMD_ITEM, byte CMD_INDX, byte CMD_LOT);
        /// <summary>
        /// Takes one command byte instead of the three taken by ImportTextCMD.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "ImportTextBase")]
        public extern static int ImportTextBase(string filename, int hastitle, string strSeparator, byte CMD_TYPE);
        /// <summary>
        /// Bound to the AnalyseDataX7 entry point and wrapped by AnalyseDataX7 below, which fills a
        /// ClsScanInfo instead of ref parameters.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OBMSLABHIDDevice.dll", EntryPoint = "AnalyseDataX7")]
        public extern static int AnalyseData_X7(byte[] data, int nBytesCount, int isUSBUPLoad, byte[] sendData, byte[] outData);

        /// <summary>
        /// Fills objScanInfo from the native reply and returns false only when the native call
        /// reports a negative code. Fields by position: 0 cBarcode, 1 cSelfID, 2 cBatch, 3
        /// cProductDate, 4 cExpireDate, 5 cBill, 6 cStock, 7 cComrade, 8 cMachineNo, 9 cOperator,
        /// 10 nAmount, 11 nPrice, 12 nOriginType, 13 nChannel, 14 nSerial, 15 cOPTime, 16 cRemark3.
        /// Members whose field is absent keep their earlier values, and a null objScanInfo throws
        /// at the first stored field, after the native call.
        /// </summary>
        public static bool AnalyseDataX7(byte[] data, int nBytesCount, bool isUSBUPLoad,
            byte[] SendData, Entity.STK.ClsScanInfo objScanInfo)
        {
            int rev = 0;
            // The new array is all zeros, so if the native side writes less than 256 bytes, the
            // first untouched byte ends the loop. If no 0 byte appears at all, the loop stops at
            // the end of the array.
            byte[] barc = new byte[256];
            // Holds the bytes of the field being gathered. A field longer than 128 bytes before
            // its separator makes the copy at the bottom of the loop throw
            // IndexOutOfRangeException.
            byte[] temp_bytes = new byte[128];
            int tflag = 0;
            // The native side takes the upload flag as an int: true becomes 1, false 0.
            if (isUSBUPLoad) tflag = 1;
            rev = AnalyseData_X7(data, nBytesCount, tflag, SendData, barc);
            // On a negative code, objScanInfo is left untouched.
            if (rev < 0) return false;
            // step is the position of the next field to store; count is how many bytes of it have
            // been gathered so far.
            int step = 0;
            int count = 0;
            // The variable named unicode holds UTF-8, so field bytes are decoded as UTF-8 text.
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;
            for (int i = 0; i < barc.Length; i++)
            {
                // A zero byte ends the reply, and bytes gathered since the last separator are
                // dropped, so a field is stored only if byte 1 follows it. Example:
                // 'A','B',1,'7',1,0 stores cBarcode "AB" and cSelfID "7".
                if (barc[i] == 0)
                {
                    break;
                }
                // Byte 1 closes the current field, which is stored according to how many fields
                // came before it.
                if (barc[i] == 1)
                {
                    switch (step)
                    {
                        case 0:
                            {
                                // GetString reads only the first count bytes, so bytes left in
                                // temp_bytes from a longer earlier field are ignored.
                                objScanInfo.cBarcode = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cBarcode = objScanInfo.cBarcode.Trim();
                            }
                            break;
                        case 1:
                            {
                                objScanInfo.cSelfID = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cSelfID = objScanInfo.cSelfID.Trim();
                            }
                            break;
                        case 2:
                            {
                                objScanInfo.cBatch = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cBatch = objScanInfo.cBatch.Trim();
                            }
                            break;
                        case 3:
                            {
                                objScanInfo.cProductDate = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cProductDate = objScanInfo.cProductDate.Trim();
                            }
                            break;
                        case 4:
                            {
                                objScanInfo.cExpireDate = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cExpireDate = objScanInfo.cExpireDate.Trim();
                            }
                            break;
                        case 5:
                            {
                                objScanInfo.cBill = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cBill = objScanInfo.cBill.Trim();
                            }
                            break;
                        case 6:
                            {
                                objScanInfo.cStock = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cStock = objScanInfo.cStock.Trim();
                            }
                            break;
                        case 7:
                            {
                                objScanInfo.cComrade = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cComrade = objScanInfo.cComrade.Trim();
                            }
                            break;
                        case 8:
                            {
                                objScanInfo.cMachineNo = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cMachineNo = objScanInfo.cMachineNo.Trim();
                            }
                            break;
                        case 9:
                            {
                                objScanInfo.cOperator = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cOperator = objScanInfo.cOperator.Trim();
                            }
                            break;
                        case 10:
                            {
                                try
                                {
                                    // Double.Parse uses the current culture and throws on empty or
                                    // malformed text. The catch turns any failure into 0, so both
                                    // an empty field and "abc" give 0.0.
                                    objScanInfo.nAmount = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    objScanInfo.nAmount = 0.0;
                                }
                            }
                            break;
                        case 11:
                            {
                                try
                                {
                                    objScanInfo.nPrice = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    objScanInfo.nPrice = 0.0;
                                }
                            }
                            break;
                        case 12:
                            {
                                try
                                {
                                    // Text such as "3.5", or a number outside the Int32 range,
                                    // fails to parse and gives 0.
                                    objScanInfo.nOriginType = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    objScanInfo.nOriginType = 0;
                                }
                            }
                            break;
                        case 13:
                            {
                                try
                                {
                                    objScanInfo.nChannel = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    objScanInfo.nChannel = 0;
                                }
                            }
                            break;
                        case 14:
                            {
                                try
                                {
                                    // UInt32.Parse rejects negative text such as "-1", which
                                    // therefore also gives 0.
                                    objScanInfo.nSerial = UInt32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    objScanInfo.nSerial = 0;
                                }
                            }
                            break;
                        case 15:
                            {
                                objScanInfo.cOPTime = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cOPTime = objScanInfo.cOPTime.Trim();
                            }
                            break;
                        case 16:
                            {
                                objScanInfo.cRemark3 = unicode.GetString(temp_bytes, 0, count);
                                objScanInfo.cRemark3 = objScanInfo.cRemark3.Trim();
                            }
                            break;
                        // Fields after position 16 are consumed but not stored.
                        default:
                            break;
                    }
                    // Resets for the next field; the separator byte itself is never copied into
                    // temp_bytes.
                    count = 0;
                    step++;
                    continue;
                }
                temp_bytes[count] = barc[i];
                count++;
            }
            // True once the native call succeeded, whether or not every field was present.
            return true;
        }
        /// <summary>
        /// PDA返回消息分析
        /// </summary>
        /// <param name="data"></param>
        /// <param name="nBytesCount"></param>
        /// <param name="isUSBUPLoad"></param>
        /// <param name="SendData"></param>
        /// <param name="barcode"></param>
        /// <param name="lotno"></param>
        /// <param name="selfID"></param>
        /// <param name="qty"></param>
        /// <param name="price">进价</param>
        /// <param name="nType">数据类别ITEM，NOITEM,ACCEPT,DELIVERY,RETEIL，CHECKING</param>
        /// <param name="nChannel">http(UDP)des(TCP)http_des(tcp)des_http(udp)</param>
        /// <param name="nSerial"></param>
        /// <param name="cOPTime"></param>
        /// <returns></returns>
        public static bool AnalyseData(byte[] data, int nBytesCount, bool isUSBUPLoad,
            byte[] SendData, ref string barcode, ref string lotno, ref string selfID, ref double qty, ref double price,
            ref int nType, ref int nChannel, ref uint nSerial, ref string cOPTime)
        {
            // Same parsing as AnalyseDataX7, but it writes nine fields into ref parameters: 0
            // barcode, 1 selfID, 2 lotno, 3 qty, 4 price, 5 nType, 6 nChannel, 7 nSerial, 8
            // cOPTime. lotno comes before selfID in the parameter list but after it in the reply.
            int rev = 0;
            byte[] barc = new byte[256];
            byte[] temp_bytes = new byte[128];
            int tflag = 0;
            if (isUSBUPLoad) tflag = 1;
            rev = AnalyseData_1(data, nBytesCount, tflag, SendData, barc);
            // When false is returned, every ref argument still holds the value the caller passed
            // in.
            if (rev < 0) return false;
            int step = 0;
            int count = 0;
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;
            for (int i = 0; i < barc.Length; i++)
            {
                // Fields missing from the reply leave their ref arguments at the caller's values,
                // so their initial values matter.
                if (barc[i] == 0)
                {
                    break;
                }
                if (barc[i] == 1)
                {
                    switch (step)
                    {
                        case 0:
                            {
                                barcode = unicode.GetString(temp_bytes, 0, count);
                                barcode = barcode.Trim();
                            }
                            break;
                        case 1:
                            {
                                selfID = unicode.GetString(temp_bytes, 0, count);
                                selfID = selfID.Trim();
                            }
                            break;
                        case 2:
                            {
                                lotno = unicode.GetString(temp_bytes, 0, count);
                                lotno = lotno.Trim();
                            }
                            break;
                        case 3:
                            {
                                try
                                {
                                    // qty and price fall back to 0.0 when their text does not
                                    // parse, for example an empty field between two separators.
                                    qty = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    qty = 0.0;
                                }
                            }
                            break;
                        case 4:
                            {
                                try
                                {
                                    price = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    price = 0.0;
                                }
                            }
                            break;
                        case 5:
                            try
                            {
                                nType = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                            }
                            catch
                            {
                                nType = 0;
                            }
                            break;
                        case 6:
                            {
                                try
                                {
                                    nChannel =Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nChannel = 0;
                                }
                            }
                            break;
                        case 7:
                            {
                                try
                                {
                                    // Negative or non-numeric serial text becomes 0.
                                    nSerial =UInt32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nSerial = 0;
                                }
                            }
                            break;
                        case 8:
                            {
                                cOPTime = unicode.GetString(temp_bytes, 0, count);
                                cOPTime = cOPTime.Trim();
                            }
                            break;
                    }
                    // No default case is needed: fields past position 8 match no case, are
                    // skipped, and only advance step.
                    count = 0;
                    step++;
                    continue;
                }
                temp_bytes[count] = barc[i];
                count++;
            }
            return true;
        }

        public static bool AnalyseData2(byte[] data, int nBytesCount, bool isUSBUPLoad,
           byte[] SendData, ref string barcode, ref string lotno, ref string productDate,ref string expireDate, ref string selfID,ref string cBill,ref double qty, ref double price,
           ref int nType, ref int nChannel, ref uint nSerial, ref string cOPTime,ref string cmachine)
        {
            // Thirteen fields in this order: 0 barcode, 1 selfID, 2 lotno, 3 productDate, 4
            // expireDate, 5 cBill, 6 cmachine, 7 qty, 8 price, 9 nType, 10 nChannel, 11 nSerial,
            // 12 cOPTime. cmachine is last in the parameter list but seventh in the reply.
            int rev = 0;
            byte[] barc = new byte[256];
            byte[] temp_bytes = new byte[128];
            int tflag = 0;
            if (isUSBUPLoad) tflag = 1;
            // Fields are matched purely by position, so this order must agree with what the
            // AnalyseData2 entry point writes into barc.
            rev = AnalyseData_2(data, nBytesCount, tflag, SendData, barc);
            if (rev < 0) return false;
            int step = 0;
            int count = 0;
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;
            for (int i = 0; i < barc.Length; i++)
            {
                // As in the other wrappers, a trailing field without a following byte 1 is
                // dropped.
                if (barc[i] == 0)
                {
                    break;
                }
                if (barc[i] == 1)
                {
                    switch (step)
                    {
                        case 0:
                            {
                                barcode = unicode.GetString(temp_bytes, 0, count);
                                barcode = barcode.Trim();
                            }
                            break;
                        case 1:
                            {
                                selfID = unicode.GetString(temp_bytes, 0, count);
                                selfID = selfID.Trim();
                            }
                            break;
                        case 2:
                            {
                                lotno = unicode.GetString(temp_bytes, 0, count);
                                lotno = lotno.Trim();
                            }
                            break;
                        case 3:
                            {
                                productDate = unicode.GetString(temp_bytes, 0, count);
                                productDate = productDate.Trim();
                            }
                            break;
                        case 4:
                            {
                                expireDate = unicode.GetString(temp_bytes, 0, count);
                                expireDate = expireDate.Trim();
                            }
                            break;
                        case 5:
                            {
                                cBill = unicode.GetString(temp_bytes, 0, count);
                                cBill = cBill.Trim();
                            }
                            break;
                        case 6:
                            {
                                cmachine = unicode.GetString(temp_bytes, 0, count);
                                cmachine = cmachine.Trim();
                            }
                            break;
                        case 7:
                            {
                                try
                                {
                                    // An unparsable quantity or price becomes 0.0 rather than
                                    // failing the whole call.
                                    qty = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    qty = 0.0;
                                }
                            }
                            break;
                        case 8:
                            {
                                try
                                {
                                    price = Double.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    price = 0.0;
                                }
                            }
                            break;
                        case 9:
                            try
                            {
                                nType = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                            }
                            catch
                            {
                                nType = 0;
                            }
                            break;
                        case 10:
                            {
                                try
                                {
                                    nChannel = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nChannel = 0;
                                }
                            }
                            break;
                        case 11:
                            {
                                try
                                {
                                    nSerial = UInt32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nSerial = 0;
                                }
                            }
                            break;
                        case 12:
                            {
                                cOPTime = unicode.GetString(temp_bytes, 0, count);
                                cOPTime = cOPTime.Trim();
                            }
                            break;
                    }
                    count = 0;
                    step++;
                    continue;
                }
                temp_bytes[count] = barc[i];
                count++;
            }
            // True whenever the native code was not negative, even if some fields were missing.
            return true;
        }

        public static int AnalyseQueryData3(byte[] data, int nBytesCount, byte[] SendData,
             ref string barcode, ref string lotno, ref string selfID,ref int nType,ref int nDataType, ref int nChannel, ref uint nSerial, ref string starttime,ref string endtime,ref string cBill)
        {
            // Returns the native code itself instead of a bool. A negative value comes straight
            // back with no ref argument changed; any other value is returned after parsing. Order:
            // 0 barcode, 1 selfID, 2 lotno, 3 nType, 4 nDataType, 5 nChannel, 6 nSerial, 7
            // starttime, 8 endtime, 9 cBill.
            int rev = 0;
            byte[] barc = new byte[256];
            byte[] temp_bytes = new byte[128];
            // Unlike the other Analyse wrappers, this one takes no upload flag.
            rev = AnalyseQueryData_2(data, nBytesCount, SendData, barc);
            if (rev < 0) return rev;
            int step = 0;
            int count = 0;
            System.Text.Encoding unicode = System.Text.Encoding.UTF8;
            for (int i = 0; i < barc.Length; i++)
            {
                if (barc[i] == 0)
                {
                    break;
                }
                if (barc[i] == 1)
                {
                    switch (step)
                    {
                        case 0:
                            {
                                barcode = unicode.GetString(temp_bytes, 0, count);
                                barcode = barcode.Trim();
                            }
                            break;
                        case 1:
                            {
                                selfID = unicode.GetString(temp_bytes, 0, count);
                                selfID = selfID.Trim();
                            }
                            break;
                        case 2:
                            {
                                lotno = unicode.GetString(temp_bytes, 0, count);
                                lotno = lotno.Trim();
                            }
                            break;
                        case 3:
                            try
                            {
                                nType = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                            }
                            catch
                            {
                                nType = 0;
                            }
                            break;
                        case 4:
                            try
                            {
                                // A non-numeric data type field becomes 0, the same fallback used
                                // for nType.
                                nDataType = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                            }
                            catch
                            {
                                nDataType = 0;
                            }
                            break;
                        case 5:
                            {
                                try
                                {
                                    nChannel = Int32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nChannel = 0;
                                }
                            }
                            break;
                        case 6:
                            {
                                try
                                {
                                    nSerial = UInt32.Parse(unicode.GetString(temp_bytes, 0, count));
                                }
                                catch
                                {
                                    nSerial = 0;
                                }
                            }
                            break;
                        case 7:
                            {
                                // starttime and endtime stay text; no date parsing is done here.
                                starttime = unicode.GetString(temp_bytes, 0, count);
                                starttime =starttime.Trim();
                            }
                            break; 
                       case 8:
                            {
                                endtime = unicode.GetString(temp_bytes, 0, count);
                                endtime =endtime.Trim();
                            }
                            break;
                       case 9:
                            {
                                cBill = unicode.GetString(temp_bytes, 0, count);
                                cBill = cBill.Trim();
                            }
                            break;
                    }
                    count = 0;
                    step++;
                    continue;
                }
                temp_bytes[count] = barc[i];
                count++;
            }
            // rev still holds the native result, because parsing the fields does not change it.
            return rev;
        }
        /// <summary>
        /// double.ToString() without a format uses the current culture, so 12.5 is sent as "12.5"
        /// or "12,5" depending on the machine's settings. The native side receives whatever text
        /// results.
        /// </summary>
        public static int ReturnGoodsInfo(byte[] data, int start, string strgoodname, string strspec,
            string strunit, double stockqty, double inprice, double outprice)
        {
            return ReturnGoodsInfo_2(data, start, strgoodname, strspec, strunit, stockqty.ToString(),
                inprice.ToString(), outprice.ToString());
        }

        /// <summary>
        /// The stock quantity and the three prices are converted the same culture-dependent way;
        /// lotcount goes through unchanged as an int.
        /// </summary>
        public static int ReturnGoodsInfo3(byte[] data, int start,string strbm,string strbarcode, string strgoodname, string strspec,
           string strunit, double stockqty, double inprice, double outprice,double outprice2,int lotcount)
        {
            return ReturnGoodsInfo_3(data, start,strbm,strbarcode, strgoodname, strspec, strunit, stockqty.ToString(),
                inprice.ToString(), outprice.ToString(), outprice2.ToString(), lotcount);
        }

        /// <summary>
        /// Only stockqty is converted; the lot and date strings are forwarded as given.
        /// </summary>
        public static int ReturnLotInfo2(byte[] data, int start, string strLot, string strProductDate,
            string strExpireDate, double stockqty)
        {
            return ReturnLotInfo_2(data, start,
                strLot, strProductDate, strExpireDate, stockqty.ToString());
        }
    }
}
