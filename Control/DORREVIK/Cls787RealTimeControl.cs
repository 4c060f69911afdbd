/*
 * Checks, decodes and builds byte frames for a device protocol. Received frames start with 0xFD
 * and a head byte, or with 1. Each decoder reads fixed offsets from there, followed by length
 * bytes and then the text they measure. Numbers go out as big-endian integers scaled by 100.
 * Outgoing goods records use the same shape: length bytes first, then NUL-terminated text. The
 * decoders fill caller-supplied ref outputs and a reply buffer. If an exception occurs, they log
 * it and return a failure value.
 */
using System;
using System.Data;
using System.Text;
using System.Globalization;
using System.IO.Ports;
using DBAccess.EAI;
using Boundary.EAI;
using Boundary;
using System.Security.Cryptography;
using System.Net.Security;
namespace Control.DORREVIK
{
    /// <summary>
    /// Holds only static frame helpers and keeps no instance state; its constructor does nothing.
    /// </summary>
    public class Cls787RealTimeControl : ClsCOMMonitorControl
    {
        /// <summary>
        /// Returns a code that classifies a received frame. 245 means rejected and 254 means a
        /// checksum mismatch. Frames with head 250 return data[4] XOR 64, so types 1 to 4 give 65
        /// to 68 and types 17 to 20 give 81 to 84. Frames starting with 1 return 131 or 19, and
        /// accepted head-252 frames return their command byte.
        /// </summary>
        public static int CheckData(byte[] data, int nBytesCount)
        {
            // With fewer than three bytes, the tests on data[2] below would read past the received
            // count.
            if (nBytesCount < 3)
                return 245;
            // The third byte is flipped by XOR 128, so 3 gives 131 and 147 (0x93) gives 19 (0x13).
            if (data[0] == 1 && (data[2] == 3 || data[2] == 147))
            {
                byte code = 128; code ^= data[2];
                return code;
            }
            // Apart from the two-form reply above, every frame must start with 0xFD.
            if (0xFD != data[0])
                return 245;
            switch (data[1])
            {
                // A head-250 frame needs at least eight bytes, and its type byte at index 4 must
                // be 1 to 4 or 17 to 20.
                case ClsComData.HEAD_250:
                    //数据
                    if (nBytesCount < 8 || (1 != data[4] && 2 != data[4] && 3 != data[4] && 4 != data[4]
                        && 17 != data[4] && 18 != data[4] && 19 != data[4] && 20 != data[4] && 2 != data[4]))
                        return 245;
                    // Summing starts at index 2, so the 0xFD byte and the head byte are left out
                    // of the checksum.
                    int nDataStart = 2;
                    byte nSumBack; byte nCheckSumBack; byte nLowBack;
                    byte nSum; byte nCheckSum; long nValue = 0;
                    nSumBack = data[nDataStart + 1];
                    // data[3] holds the offset of the two checksum bytes. Bytes from index 2 up to
                    // just before that offset are summed, and the high and low bytes of the sum
                    // modulo 65536 must match data[off] and data[off+1]. For example, a sum of
                    // 0x11234 becomes 0x1234, so 0x12 and 0x34 are expected. Both checksum bytes
                    // must lie inside the received count.
                    if (nSumBack + 1 >= nBytesCount || nSumBack + 1 >= data.Length)
                        return 245;
                    nCheckSumBack = data[nSumBack];
                    nLowBack = data[nSumBack+1];
                    // The loop stops before the checksum offset. If data[3] is 2 or less, nothing
                    // is added, the sum is 0, and both checksum bytes must be 0.
                    for (int i = nDataStart; i < nSumBack; i++)
                    {
                        nValue += data[i];
                    }
                    nSum = (byte)((nValue % 65536) / 256);
                    nCheckSum = (byte)((nValue % 65536) % 256);
                    if (nCheckSumBack != nSum || nLowBack != nCheckSum)
                    {
                        return 254;
                    }
                    // For example, type byte 3 returns 67 and type byte 18 returns 82.
                    byte code = 64; code ^= data[4]; return code;
                case ClsComData.HEAD_252:
                    // Accepted replies return their command byte unchanged, so the result is 0 to
                    // 4 or 255.
                    if (MemoryCompare433MRespond(data, nBytesCount))
                    {
                        return data[2];
                    }
                    return 245;
                default:
                    break;
            }
            return 245;
        }
	        /// <summary>
	        /// Accepts a frame of 0xFD, HEAD_252, and a third byte of 0xFF or 0 to 4. The length is
	        /// only used to require at least three bytes.
	        /// </summary>
	        public static bool MemoryCompare433MRespond(byte[] b2, int length)
        {

            if (length < 3) return false; return b2[0] == 0xFD && b2[1] == ClsComData.HEAD_252 && (b2[2] == 0xff || b2[2] ==0 || b2[2] == 1 || b2[2] == 2 || b2[2] == 3 || b2[2] == 0x04);
        }
        /// <summary>
        /// Writes a three-byte command into SendData: 0xFD, HEAD_252, 0xFF. The array needs at
        /// least three elements, and later bytes are left as they are.
        /// </summary>
        public static void GetOpenCode(byte[] SendData)
        {
            SendData[0] = 0xFD;
            SendData[1] = ClsComData.HEAD_252;
            SendData[2] = 0xFF;
        }
        /// <summary>
        /// Same frame as GetOpenCode but with 0x00 as the third byte. Both values are among those
        /// MemoryCompare433MRespond accepts.
        /// </summary>
        public static void GetCloseCode(byte[] SendData)
        {
            SendData[0] = 0xFD;
            SendData[1] = ClsComData.HEAD_252;
            SendData[2] = 0x00;
        }
        /// <summary>
        /// Decodes one upload record into the ref outputs and writes a four-byte reply header into
        /// SendData. Some header positions move with isUSBUPLoad: the channel is at index 3 instead
        /// of 2, and the field-size block starts at 4 instead of 5. Returns false after logging if
        /// any read fails, for example when a length byte points past the end of the array.
        /// </summary>
        public static bool AnalyseData2(byte[] data, int nBytesCount, bool isUSBUPLoad, byte[] SendData,
            ref string barcode, ref string lotno,ref string productDate, ref string expireDate, ref string selfID,
            ref string BillNo, ref string stock, ref string comrade, ref double qty,
            ref double price, ref int nType, ref int nChannel, ref uint nSerial,ref string cOPTime,
            ref string cmachine, ref string oper,ref int nStartFlag,ref int nEndFlag,ref string Encrypt)
        {
            try
            {
                int nD2 = 1;
                // The channel is read from index 3 in USB mode and from index 2 otherwise.
                if (isUSBUPLoad) nD2 = 1; else nD2 = 0;
                int channel = data[2 +nD2];
                // With the -2 shift, the data type is read from index 1 in USB mode and from index
                // 3 otherwise.
                if (isUSBUPLoad) nD2 = -2;else nD2 = 0;
                byte datatype=data[3 + nD2];
                int lBarcodeSize = 0, lLotNoSize = 0, lBillNoSize = 0, lMADataSize = 0, lStockSize = 0, lComradeSize = 0, lIDSize=0,lOperSize=0;
                // The -1 shift puts the type byte at index 4 in USB mode and at 5 otherwise. Every
                // later offset follows from this position.
                if (isUSBUPLoad) nD2= -1; else nD2 = 0;
                nSerial = 0;
                double dQty, dPrice; byte btVal;
                int nIndex =5 + nD2;
                byte btTemp = data[nIndex];
                // Shifting left by 4 inside a byte and then right by 4 keeps the low nibble, so
                // 0xA3 gives 3.
                btVal = (byte)((byte)(btTemp << 4) >> 4);

                String strDate;
                Encoding encoding;

                btTemp = data[++nIndex];
                // The same trick with 2 keeps the low six bits, so each of these six sizes is at
                // most 63. For example, 0xC5 becomes 0x14 after the cast and 5 after the shift.
                lBarcodeSize = (byte)(btTemp << 2) >> 2;
                btTemp = data[++nIndex];
                lIDSize = (byte)(btTemp << 2) >> 2;
                btTemp = data[++nIndex];
                lLotNoSize = (byte)(btTemp << 2) >> 2;
                btTemp = data[++nIndex];
                lBillNoSize = (byte)(btTemp << 2) >> 2;
                btTemp = data[++nIndex];
                lStockSize = (byte)(btTemp << 2) >> 2;                
                btTemp = data[++nIndex];
                lComradeSize = (byte)(btTemp << 2) >> 2;
                btTemp = data[++nIndex];
                // The machine and operator sizes use the whole byte, so they can be up to 255.
                lMADataSize = btTemp;
                btTemp = data[++nIndex];
                lOperSize = btTemp;
                nIndex++;

                // The second increment skips one byte after the operator size. The serial then
                // sits at indices 15 and 16 in serial mode, or 14 and 15 in USB mode.
                nIndex++;
                // The reply echoes the channel. Only SendData[0..3] are written.
                SendData[0] = 0xFD;
                SendData[1] = ClsComData.HEAD_250;
                SendData[2] = (byte)channel;
                SendData[3] = 1;
                // The serial is a big-endian 16-bit value: bytes 0x01 0x2C give 300.
                nSerial = (uint)(data[nIndex] * 256 + data[nIndex + 1]);
                nIndex += 2;
                // Each of the six bytes prints as two hex digits. A byte 0x12 becomes "12", so the
                // digits of each part are packed two per byte. "20" is put in front of the
                // two-digit year.
                strDate = "20" + data[nIndex].ToString("X2") + "-" + data[nIndex + 1].ToString("X2") + "-" + data[nIndex + 2].ToString("X2") + " " + data[nIndex + 3].ToString("X2") + ":" + data[nIndex + 4].ToString("X2") + ":" + data[nIndex + 5].ToString("X2");
                nIndex += 6;
                // Only 0xA1 gives nEndFlag 0, and any other value gives 1. The index then moves
                // past this flag and one more byte.
                if (data[nIndex] == 0xA1) nEndFlag = 0; else nEndFlag = 1;
                nIndex += 2;

                // Four big-endian bytes divided by 100: 00 00 04 D2 is 1234, which becomes 12.34.
                // Quantity uses the same layout.
                dPrice = data[nIndex] * 256 * 256 * 256 + data[nIndex + 1] * 256 * 256 + data[nIndex + 2] * 256 + data[nIndex + 3]; dPrice /= 100;
                nIndex+=4;
                dQty = data[nIndex] * 256 * 256 * 256 + data[nIndex + 1] * 256 * 256 + data[nIndex + 2] * 256 + data[nIndex + 3]; dQty /= 100;
                nIndex += 4;

                // Text fields follow in a fixed order: barcode, ID, lot, bill, stock, comrade,
                // machine, operator. Each takes the size read from the header. A size of 0 gives
                // an empty string and uses up no bytes.
                encoding = Encoding.Default;
                if (lBarcodeSize > 0)
                {
                    barcode = encoding.GetString(data, nIndex, lBarcodeSize); barcode = barcode.Trim(); nIndex += lBarcodeSize;
                }
                else barcode = string.Empty;
                if (lIDSize > 0)
                {
                    selfID = encoding.GetString(data, nIndex, lIDSize); selfID = selfID.Trim(); nIndex += lIDSize;
                }
                else selfID = string.Empty;
                productDate = string.Empty; expireDate = string.Empty;
                // The lot field holds tab-separated parts. Trim() removes a leading tab, so the
                // raw first byte is tested instead. With a leading tab there is no lot number, and
                // the parts are product date and expire date. Otherwise "L1\tP\tE" gives lot "L1",
                // product date "P" and expire date "E".
                if (lLotNoSize > 0)
                {
                    lotno = encoding.GetString(data, nIndex, lLotNoSize); lotno = lotno.Trim();
                    string[] strsplit = lotno.Split('\t');
                    lotno = string.Empty;
                    if (data[nIndex] == 0x09)
                    {
                        if (strsplit.Length != 0) productDate = strsplit[0];
                        if (strsplit.Length > 1) expireDate = strsplit[1];
                    }
                    else
                    {
                        if (strsplit.Length != 0) lotno = strsplit[0];
                        if (strsplit.Length > 1) productDate = strsplit[1];
                        if (strsplit.Length > 2) expireDate = strsplit[2];
                    }
                    // When ClsGlobal.ProcessLotDateLine is set, each date of at least six
                    // characters has its NULs removed. It is then reformatted from yyyyMMdd to
                    // yyyy-MM-dd. A value that does not parse stays as it was, because the
                    // exception is ignored.
                    if (ClsGlobal.ProcessLotDateLine)
                    {
                        DateTime dtTemp;
                        if (productDate.Length >= 6)
                        {
                            productDate = productDate.Replace("\0","");
                            try
                            {
                                dtTemp = DateTime.ParseExact(productDate, "yyyyMMdd", CultureInfo.CurrentCulture);
                                productDate = dtTemp.ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (expireDate.Length >= 6)
                        {
                            expireDate = expireDate.Replace("\0", "");
                            try
                            {
                                dtTemp = DateTime.ParseExact(expireDate, "yyyyMMdd", CultureInfo.CurrentCulture);
                                expireDate = dtTemp.ToString("yyyy-MM-dd");
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    // The index moves by the full field size, whatever the splitting found.
                    nIndex += lLotNoSize;
                }
                else
                {
                        lotno = string.Empty;
                }

                if (lBillNoSize > 0)
                {
                    BillNo = encoding.GetString(data, nIndex, lBillNoSize); BillNo = BillNo.Trim(); nIndex += lBillNoSize;
                }
                else BillNo = string.Empty;

                if (lStockSize > 0)
                {
                    stock = encoding.GetString(data, nIndex, lStockSize); stock = stock.Trim(); nIndex += lStockSize;
                }
                else stock = string.Empty;

                if (lComradeSize > 0)
                {
                    comrade = encoding.GetString(data, nIndex, lComradeSize); comrade = comrade.Trim(); nIndex += lComradeSize;
                }
                else comrade = string.Empty;

                Encrypt = string.Empty;
                // Uses the same tab rule as the lot field. A leading tab means the field holds
                // only the Encrypt value; otherwise the first part is the machine and the second
                // is Encrypt.
                if (lMADataSize > 0)
                {
                    cmachine = encoding.GetString(data, nIndex, lMADataSize); cmachine = cmachine.Trim();
                    string[] strsplit = cmachine.Split('\t');
                    cmachine = string.Empty;
                    if (data[nIndex] == 0x09)
                    {
                        if (strsplit.Length != 0) Encrypt = strsplit[0];
                    }
                    else
                    {
                        if (strsplit.Length != 0) cmachine = strsplit[0];
                        if (strsplit.Length > 1) Encrypt = strsplit[1];
                    }
                    nIndex += lMADataSize;
                }
                else
                {
                    cmachine = string.Empty;
                }
                if (lOperSize  > 0)
                {
                    oper = encoding.GetString(data, nIndex, lOperSize); oper = oper.Trim(); nIndex += lOperSize;
                }
                else oper = string.Empty;
                // These outputs are assigned only here. If an exception occurs earlier, they keep
                // the caller's values, while string outputs already decoded stay changed.
                nType = btVal; qty = dQty; price = dPrice;
                nChannel = channel; cOPTime = strDate;
                
            }
            catch (Exception ex)
            {
                // Any read past the buffer ends up here. The record is reported as not decoded.
                ClsFormInfo.LogError(ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes one goods record starting at start. The layout is: name-length byte, unit-length
        /// byte, purchase price, sale price and stock as big-endian values times 100, then name
        /// bytes, 0x20, 0x07, spec bytes and NUL, then unit bytes and NUL. Returns the index just
        /// after the last byte written.
        /// </summary>
        public static int ReturnGoodsInfo(byte[] data, int start,
            string strgoodname, string strspec, string strunit,
            double stockqty, double inprice, double outprice)
        {
            int nIndex = start;
            int nPointGName, nPointUnit;
            byte[] bytetmp; int itmp;

            int nSize = 0;
            // The name is cut to 36 bytes unless ClsGlobal.defaultGoodsNameLen is positive, in
            // which case that value is the limit.
            int nDefaultGoodsNameLen = 36;
            if (ClsGlobal.defaultGoodsNameLen > 0)
                nDefaultGoodsNameLen = ClsGlobal.defaultGoodsNameLen;

            // This first value is a character count. When there is a name or spec, it is
            // overwritten below with the byte count. If both strings are empty, the byte stays 0
            // and no name section is written.
            nSize = (strgoodname.Length + strspec.Length);
            data[nIndex] = (byte)(nSize);
            nPointGName = nIndex;
            data[++nIndex] = (byte)(strunit.Length);
            nPointUnit = nIndex;

            // Multiplying by 100 and converting rounds to the nearest integer, so 12.34 gives
            // 1234. On a little-endian machine, writing GetBytes indices 3 down to 0 sends it as
            // 00 00 04 D2.
            itmp = Convert.ToInt32(inprice * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            itmp = Convert.ToInt32(outprice * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            itmp = Convert.ToInt32(stockqty * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            if (nSize > 0)
            {
                bytetmp = System.Text.Encoding.Default.GetBytes(strgoodname);
                // The limit counts encoded bytes, not characters.
                if (bytetmp.Length > nDefaultGoodsNameLen)
                {
                    for (int i = 0; i < nDefaultGoodsNameLen; i++)
                    {
                        data[++nIndex] = bytetmp[i];
                    }
                    nSize = nDefaultGoodsNameLen;
                }
                else
                {
                    for (int i = 0; i < bytetmp.Length; i++)
                    {
                        data[++nIndex] = bytetmp[i];
                    }
                    nSize = bytetmp.Length;
                }
                // A space and 0x07 separate the name from the spec. Both count toward the length
                // byte.
                data[++nIndex] = 0x20;
                nSize = nSize + 1;
                data[++nIndex] = 0x07;
                nSize = nSize + 1;

                bytetmp = System.Text.Encoding.Default.GetBytes(strspec);
                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                nSize += bytetmp.Length;
                // The length covers name bytes, the two separators, spec bytes and one for the
                // closing NUL. A 4-byte name and a 3-byte spec give 10. The cast keeps only the
                // low byte of larger totals.
                data[nPointGName] = (byte)(nSize + 1);

                data[++nIndex] = 0;
            }
            if (strunit.Length > 0)
            {
                bytetmp = System.Text.Encoding.Default.GetBytes(strunit);
                // The unit length counts its bytes plus the NUL written after them.
                data[nPointUnit] = (byte)(bytetmp.Length + 1);

                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                data[++nIndex] = 0;
            }

            // The return value is the next free index, so the caller can append further records
            // there.
            return nIndex + 1;
        }
        /// <summary>
        /// Writes an extended goods record. It starts with five header bytes: code length (plus
        /// lotmanage), barcode length, name length, spec+unit length and lotcount. Next come
        /// purchase price, two sale prices and stock as big-endian values times 100. The text
        /// follows in the order barcode, code, name, spec-tab-unit, each ending in NUL. This order
        /// differs from the header order. Returns the next free index.
        /// </summary>
        public static int ReturnGoodsInfo3(byte[] data, int start,
            string strbm,string strbarcode,string strgoodname, string strspec, string strunit,
            double stockqty, double inprice, double outprice,double outprice2,int lotcount,int lotmanage)
        {
            int nIndex = start;
            int nPointBM,nPointBarcode, nPointGName, nPointUnit;
            byte[] bytetmp; int itmp;

            int nSize = 0;
            int nDefaultGoodsNameLen = 36;
            if (ClsGlobal.defaultGoodsNameLen > 0)
                nDefaultGoodsNameLen = ClsGlobal.defaultGoodsNameLen;

            // lotmanage is added to the length in the same byte. For example, lotmanage 0x80 and a
            // 5-byte code give 0x86 once the NUL is counted below.
            data[nIndex] = (byte)(lotmanage+strbm.Length);
            nPointBM = nIndex;
            data[++nIndex] = (byte)(strbarcode.Length);
            nPointBarcode = nIndex;
            data[++nIndex] = (byte)(strgoodname.Length);
            nPointGName = nIndex;
            // Spec and unit share one length byte. If both are empty, it stays 0 and that section
            // is skipped.
            nSize = (strspec.Length + strunit.Length);
            data[++nIndex] = (byte)(nSize);
            nPointUnit = nIndex;
            data[++nIndex] = (byte)lotcount;

            itmp = Convert.ToInt32(inprice * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            itmp = Convert.ToInt32(outprice * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            itmp = Convert.ToInt32(outprice2 * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            itmp = Convert.ToInt32(stockqty * 100);
            bytetmp = BitConverter.GetBytes(itmp);
            data[++nIndex] = bytetmp[3];
            data[++nIndex] = bytetmp[2];
            data[++nIndex] = bytetmp[1];
            data[++nIndex] = bytetmp[0];

            // An empty barcode keeps a length byte of 0 and writes no bytes, not even a NUL. The
            // code and name fields follow the same rule.
            if (strbarcode.Length > 0)
            {
                bytetmp = System.Text.Encoding.Default.GetBytes(strbarcode);
                data[nPointBarcode] = (byte)(bytetmp.Length + 1);

                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                data[++nIndex] = 0;
            }
            if (strbm.Length > 0)
            {
                bytetmp = System.Text.Encoding.Default.GetBytes(strbm);
                data[nPointBM] = (byte)(lotmanage+bytetmp.Length + 1);

                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                data[++nIndex] = 0;
            }
            if (strgoodname.Length > 0)
            {
                bytetmp = System.Text.Encoding.Default.GetBytes(strgoodname);
                // A long name is cut to the limit. In both cases the length byte is the bytes
                // written plus one for the NUL.
                if (bytetmp.Length > nDefaultGoodsNameLen)
                {
                    for (int i = 0; i < nDefaultGoodsNameLen; i++)
                    {
                        data[++nIndex] = bytetmp[i];
                    }
                    data[nPointGName] =(byte)(nDefaultGoodsNameLen + 1);
                }
                else
                {
                    for (int i = 0; i < bytetmp.Length; i++)
                    {
                        data[++nIndex] = bytetmp[i];
                    }
                    data[nPointGName] = (byte)(bytetmp.Length+1);
                }

                data[++nIndex] = 0x00;
            }
            if (nSize > 0)
            {
                // Writes spec bytes, a tab, unit bytes and a NUL. The tab is written even when the
                // spec is empty.
                bytetmp = System.Text.Encoding.Default.GetBytes(strspec);
                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                nSize = bytetmp.Length;
                data[++nIndex] = 0x09;
                ++nSize;

                bytetmp = System.Text.Encoding.Default.GetBytes(strunit);
                data[nPointUnit] = (byte)(bytetmp.Length + 1);
                for (int i = 0; i < bytetmp.Length; i++)
                {
                    data[++nIndex] = bytetmp[i];
                }
                nSize += bytetmp.Length;
                // This replaces the value just set at 459. A 3-byte spec and a 2-byte unit give 3
                // + 1 + 2 + 1 = 7.
                data[nPointUnit] = (byte)(nSize + 1);

                data[++nIndex] = 0;
            }

            return nIndex + 1;
        }
        /// <summary>
        /// Decodes a query frame. The channel is at index 2, the type at 5, the serial byte at 6
        /// and the data type at 7. Bill, barcode and ID lengths are at 8 to 10, index 11 is
        /// skipped, and UTF-8 text starts at 12. Returns 4, the number of reply bytes placed in
        /// SendData, or -1 after logging a failed read.
        /// </summary>
        public static int AnalyseQueryData3(
            byte[] data, int nBytesCount, byte[] SendData,
            ref int nType, ref int nDataType, ref int nChannel,
            ref uint nSerial,ref string bill, ref string barcode, ref string selfID)
        {
            int nD2 = 0;//0 USB,1是串口
            int nPosition = 4;
            try
            {
                nChannel = data[2 + nD2];   //对应的货柜
                byte operatortype = data[3 + nD2];
                nSerial = 0;
                byte btType;
                nPosition = 6+nD2;
                int recordindex = 6 + nD2;
                barcode = string.Empty;selfID = string.Empty;
                btType = data[5 + nD2];
                int nDataVersion = 0;
                // A type above 0x80 is flagged and has that bit cleared, so 0x85 gives 5. The
                // value 0x80 itself is left unchanged.
                if (btType > 0x80)
                {
                    nDataVersion = 1;
                    btType ^= 0x80;
                }
                byte btTmp;
                int lbarcodesize, lbillnosize,lselfidsize;
                Encoding encoding;
                for (int i = 0; i < 3; ++i)
                {
                    // The reply copies bytes 0 to 2 and puts byte 4 at index 3. Byte 3 of the
                    // frame is not copied.
                    SendData[i] = data[i + nD2];
                }
                SendData[3] = data[4 + nD2];
                recordindex = nPosition;
                nSerial = data[recordindex];
                ++recordindex;
                btTmp = 0;
                lbarcodesize=0;lbillnosize=0;lselfidsize = 0;
                nPosition = 4;
                encoding = Encoding.UTF8;
                btTmp = data[recordindex];
                ++recordindex;

                lbillnosize = data[recordindex];
                ++recordindex;
                lbarcodesize = data[recordindex];
                ++recordindex;
                lselfidsize = data[recordindex];
                ++recordindex;
                ++recordindex;
                if (lbillnosize > 0)
                {
                    // When the bill length is 0, bill keeps the caller's value. Barcode and selfID
                    // are cleared to empty beforehand.
                    bill = encoding.GetString(data, recordindex, lbillnosize);
                    bill = bill.Trim();
                    recordindex += lbillnosize;
                }
                if (lbarcodesize > 0)
                {
                    barcode = encoding.GetString(data, recordindex, lbarcodesize);
                    barcode = barcode.Trim();
                    recordindex += lbarcodesize;
                }
                if (lselfidsize > 0)
                {
                    selfID = encoding.GetString(data, recordindex, lselfidsize);
                    selfID = selfID.Trim();
                    recordindex += lselfidsize;
                }
                nType = btType; nDataType = btTmp;
                // NULs are removed only from barcode and selfID; bill keeps any it had.
                barcode = barcode.Replace("\0", ""); selfID = selfID.Replace("\0", "");
            }
            catch (Exception ex)
            {
                ClsFormInfo.LogError(ex);
                return -1;
            }
            return nPosition;
        }

        /// <summary>
        /// Decodes a query frame with a record number and four parameters. The header and reply
        /// echo are the same as in AnalyseQueryData3. The serial byte is at 6, the data type at 7,
        /// a big-endian record number at 8 and 9, and four length bytes at 10 to 13. UTF-8 text
        /// starts at 14. Returns 4, or -1 after logging.
        /// </summary>
        public static int AnalyseQueryData(
         byte[] data, int nBytesCount, byte[] SendData,
         ref int nType, ref int nDataType, ref int nChannel,
         ref uint nSerial, ref int recordno, ref string strparam1, ref string strparam2, ref string strparam3, ref string strparam4)
        {
            int nD2 = 0;//0 USB,1是串口
            int nPosition = 4;
            try
            {
                nChannel = data[2 + nD2];   //对应的货柜
                byte operatortype = data[3 + nD2];
                nSerial = 0;
                byte btType;
                nPosition = 6 + nD2;
                int recordindex = 6 + nD2;
                btType = data[5 + nD2];
                byte btTmp;
                int lparam1size, lparam2size, lparam3size, lparam4size;
                Encoding encoding;
                for (int i = 0; i < 3; ++i)
                {
                    SendData[i] = data[i + nD2];
                }
                SendData[3] = data[4 + nD2];
                recordindex = nPosition;
                nSerial = data[recordindex];
                ++recordindex;
                btTmp = 0;
                lparam1size = 0; lparam2size = 0; lparam3size = 0; lparam4size = 0;
                nPosition = 4;
                encoding = Encoding.UTF8;
                btTmp = data[recordindex];
                ++recordindex;
                // Big-endian: 0x00 0x0A gives record 10.
                recordno = data[recordindex] * 256 + data[recordindex + 1];
                recordindex+=2;

                nType = btType;
                nDataType = btTmp;

                lparam1size = data[recordindex];
                ++recordindex;
                lparam2size = data[recordindex];
                ++recordindex;
                lparam3size = data[recordindex];
                ++recordindex;
                lparam4size = data[recordindex];
                ++recordindex;
                // All four parameters are always assigned. A length of 0 gives an empty string,
                // and each one is trimmed and has its NULs removed.
                strparam1 = encoding.GetString(data, recordindex, lparam1size);
                strparam1 = strparam1.Trim();
                strparam1 = strparam1.Replace("\0", "");
                recordindex += lparam1size;
                strparam2 = encoding.GetString(data, recordindex, lparam2size);
                strparam2 = strparam2.Trim();
                strparam2 = strparam2.Replace("\0", "");
                recordindex += lparam2size;
                strparam3 = encoding.GetString(data, recordindex, lparam3size);
                strparam3 = strparam3.Trim();
                strparam3 = strparam3.Replace("\0", "");
                recordindex += lparam3size;
                strparam4 = encoding.GetString(data, recordindex, lparam4size);
                strparam4 = strparam4.Trim();
                strparam4 = strparam4.Replace("\0", "");
                recordindex += lparam4size;
            }
            catch (Exception ex)
            {
                // Outputs assigned before the failing read keep their new values.
                ClsFormInfo.LogError(ex);
                return -1;
            }
            return nPosition;
        }
        #region Constructors

        /// <summary>
        /// Constructor, initialization variables
        /// </summary>
        public Cls787RealTimeControl()
        {
        }

        #endregion Constructors
    }
}
