/*
 * Builds and parses the byte frames exchanged with a device over a serial or socket link.
 * CheckData sorts a received frame by its lead bytes, and for one header it also verifies a 16-bit
 * additive checksum. AnalyseData2 unpacks a record frame into separate fields and writes a reply
 * header. AnalyseQueryData3 unpacks a query frame according to its query type. The ReturnGoodsInfo
 * variants and ReturnLotInfo2 write one record into a caller-supplied buffer from a start offset
 * and return the next free offset, so calls can be chained to pack several records. Multi-byte
 * numbers are read and written high byte first, and amounts are scaled by 100.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using DBAccess.EAI;

namespace Control.DORREVIK
{
    /// <summary>
    /// All members shown are static helpers that work only on the arrays and values passed in, plus
    /// the ClsGlobal settings they read.
    /// </summary>
    public class ClsRealTimeControl : ClsCOMMonitorControl
    {
        /// <summary>
        /// Returns 245 when the frame is too short or not recognised and 254 when a HEAD_250 frame
        /// fails its checksum. Otherwise it returns a value taken from the frame's command byte.
        /// nBytesCount must be the number of valid bytes in data, because the length checks rely on
        /// it and not on data.Length.
        /// </summary>
        public static int CheckData(byte[] data, int nBytesCount)
        {
            //检查

            int intReturn = 245;

            // Fewer than three bytes cannot hold the lead byte, header byte and third byte that
            // the branches below index.
            if (nBytesCount < 3)
                return intReturn;

            // A frame that starts with 0x01 and has 0x03 or 0x93 at index 2 is accepted without a
            // checksum. The result is 0x80 XOR that byte, so 0x03 gives 0x83 and 0x93 gives 0x13.
            if (data[0] == 0x01 && (data[2] == 0x03 || data[2] == 0x93))
            {
                byte check = 0x80;

                check ^= data[2];

                return check;
            }

            // Every other frame this method recognises starts with 0xFD, and data[1] then selects
            // the header branch.
            if (data[0] != 0xFD)
                return intReturn;

            switch (data[1])
            {
                // A HEAD_250 frame needs at least 8 bytes, and byte 4 must be one of 0x01 to 0x04
                // or 0x11 to 0x14. Any other value returns the default 245 before the checksum is
                // computed.
                case ClsComData.HEAD_250:
                    //检查长度
                    if (nBytesCount < 8 ||
                        (data[4] != 0x01 &&
                            data[4] != 0x02
                            && data[4] != 0x03 &&
                            data[4] != 0x04
                            && data[4] != 0x11 &&
                            data[4] != 0x12
                            && data[4] != 0x13
                            && data[4] != 0x14))

                    {
                        return intReturn;
                    }


                    byte ch1;
                    byte ch2;
                    byte fh1;
                    byte fh2;
                    byte ch;

                    // data[3] gives the checksum position. The bytes from index 2 up to but not
                    // including that position are summed. The byte at that position must hold the
                    // high byte of the sum modulo 65536, and the byte after it must hold the low
                    // byte. If data[3] is 2 or less, the loop adds nothing and the expected sum is
                    // 0.
                    int i = 2;
                    long nSum = 0;

                    ch1 = data[i + 1];

                    // The checksum's low byte at ch1 + 1 must lie inside both the received count
                    // and the array, otherwise the default 245 is returned.
                    if (ch1 + 1 >= nBytesCount || ch1 + 1 >= data.Length)
                    {
                        return intReturn;
                    }

                    ch2 = data[ch1];

                    fh1 = data[ch1 + 1];

                    for (; i < ch1; i++)
                    {
                        nSum += data[i];
                    }

                    // Example: if the bytes sum to 4660 (0x1234), fh2 is 0x12 and ch is 0x34. If
                    // they sum to 70000, the value wraps to 4464 (0x1170), giving 0x11 and 0x70.
                    fh2 = (byte)((nSum % 65536) / 256);
                    ch = (byte)((nSum % 65536) % 256);

                    //核对
                    if (ch2 != fh2 || fh1 != ch)
                    {
                        intReturn = 254;
                        return intReturn;
                    }

                    // After a good checksum the result is 0x40 XOR byte 4, so 0x01 gives 0x41 and
                    // 0x12 gives 0x52. The break then falls through to the final return.
                    intReturn = 0x40 ^ data[4];



                    break;

                // A HEAD_252 frame is accepted when MemoryCompare433MRespond approves it, and the
                // result is byte 2 itself: 0xFF or a value from 0 to 4.
                case ClsComData.HEAD_252:

                    if (MemoryCompare433MRespond(data, nBytesCount))
                    {
                        return data[2];
                    }

                    return intReturn;
                // Any other header byte after 0xFD leaves the default 245 in place.
                default:

                    break;
            }

            return intReturn;
        }

        /// <summary>
        /// Returns true only for at least three bytes that start with 0xFD and HEAD_252 and carry
        /// 0xFF or 0 to 4 as the third byte. The frames built by GetOpenCode (0xFF) and
        /// GetCloseCode (0x00) both pass this test.
        /// </summary>
        public static bool MemoryCompare433MRespond(byte[] b2, int length)
        {
            if (length < 3) return false;

            if (b2[0] != 0xFD || b2[1] != ClsComData.HEAD_252)
                return false;

            if (b2[2] != 0xFF && b2[2] != 0 && b2[2] != 1 && b2[2] != 2 && b2[2] != 3 && b2[2] != 4)
                return false;

            return true;
        }

        /// <summary>
        /// 发送开锁指令
        /// </summary>
        /// <param name="SendData"></param>
        public static void GetOpenCode(byte[] SendData)
        {
            // Writes only the first three bytes, which are the same as the close frame apart from
            // the last one. SendData must hold at least three bytes, and the bytes after them are
            // left as the caller set them.
            SendData[0] = 0xFD;
            SendData[1] = ClsComData.HEAD_252;

            SendData[2] = 0xFF;
        }

        /// <summary>
        /// Same three-byte layout as GetOpenCode, with 0x00 as the third byte.
        /// </summary>
        public static void GetCloseCode(byte[] SendData)
        {
            SendData[0] = 0xFD;
            SendData[1] = ClsComData.HEAD_252;

            SendData[2] = 0x00;
        }

        /// <summary>
        /// Reads a record frame in this order: channel, type byte, five length bytes (barcode,
        /// selfID, lot, bill, machine code), a flags byte, a two-byte serial, six date bytes, a
        /// four-byte price, a four-byte quantity, then the text fields in the order of the length
        /// bytes. Any exception, such as a length that runs past the array, is logged and returns
        /// false. barcode, selfID and the other text outputs keep whatever was assigned before the
        /// failure.
        /// </summary>
        public static bool AnalyseData2(byte[] data, int nBytesCount, bool isUSBUPLoad, byte[] SendData,
                                       ref string barcode, ref string lotno, ref string productDate, ref string expireDate, ref string selfID, ref string BillNo,
                                       ref double qty, ref double price, ref int nType, ref int nChannel, ref uint nSerial, ref string cOPTime, ref string cmachine, 
                                        ref int nStartFlag, ref int nEndFlag)
        {
            try
            {

                // For USB uploads the channel is read from data[3]; otherwise it is read from
                // data[2].
                int offset = 1;

                if (isUSBUPLoad)
                    offset = 1;
                else
                    offset = 0;

                int channel = data[2 + offset];


                if (isUSBUPLoad)
                    offset = -2;
                else
                    offset = 0;

                byte ch = data[3 + offset];

                int Barcode_length = 0;
                int BillNo_length = 0;
                int selfID_length = 0;
                int Mcode_length = 0;
                int lot_length = 0;

                // The offset of -1 for USB uploads moves the type byte from data[5] to data[4] and
                // shifts every later field one byte earlier.
                if (isUSBUPLoad)
                    offset = -1;
                else
                    offset = 0;

                nSerial = 0;
                double douQty;
                double douPrice;
                byte bchType;
                byte bch;

                int i = 5 + offset;
                byte chh = data[i];
                bchType = chh;

                // Each shift on a byte is cast back to byte, so the high nibble is dropped and
                // only the low nibble remains. For example, 0x3A becomes 0xA0 and then 0x0A.
                bchType <<= 4;
                bchType >>= 4;

                i++;
                bch = data[i];

                Barcode_length = bch;

                // For system "9800" or "WIFI", the barcode length is 16 bits. The low byte is
                // here, and the high byte comes from five positions later, which is the same flags
                // byte that gives the start and end flags. For example, 0x10 with 0x01 gives 272.
                if (ClsGlobal.defaultSystemNo.Equals("9800") || ClsGlobal.defaultSystemNo.Equals("WIFI"))
                {
                    Barcode_length = bch + (data[i + 5]) * 256;
                }

                i++;
                bch = data[i];

                // Shifting left and then right by two keeps the low six bits, so this length
                // ranges from 0 to 63. For example, 0xC5 gives 0x05.
                bch <<= 2;
                bch >>= 2;

                selfID_length = bch;

                i++;
                bch = data[i];

                bch <<= 2;
                bch >>= 2;

                lot_length = bch;

                i++;
                bch = data[i];

                bch <<= 2;
                bch >>= 2;

                BillNo_length = bch;

                i++;
                bch = data[i];

                // The machine-code length uses all eight bits, unlike the three masked lengths
                // before it.
                Mcode_length = bch;



                i++;
                bch = data[i];

                // The high nibble stays in place, so 0x37 gives nStartFlag 0x30. The low nibble of
                // the same byte, 0x07, becomes nEndFlag.
                bch >>= 4;
                bch <<= 4;

                nStartFlag = bch;

                bch = data[i];
                bch <<= 4;
                bch >>= 4;

                nEndFlag = bch;

                i++;
                // Only the first four reply bytes are set: 0xFD, HEAD_250, the received channel
                // and 0x01.
                SendData[0] = 0xFD;
                SendData[1] = ClsComData.HEAD_250;
                SendData[2] = (byte)channel;
                SendData[3] = 0x01;

                // The serial is big-endian, so bytes 0x01 0x02 give 258.
                nSerial = (uint)data[i] * 256 + data[i + 1];
                i += 2;
                // Each date byte is printed as two hex digits, so 0x09 prints as "09". Bytes that
                // hold decimal digits in each nibble therefore read as decimal. The "20" prefix
                // turns the first byte into a four-digit year.
                string cDate = "20" + data[i].ToString("X2") + "-" + data[i + 1].ToString("X2") + "-" + data[i + 2].ToString("X2") + " "
                        + data[i + 3].ToString("X2") + ":" + data[i + 4].ToString("X2") + ":" + data[i + 5].ToString("X2");
                i += 6;

                // Big-endian 32-bit value divided by 100. Bytes 00 00 04 D2 give 1234, which
                // becomes 12.34. The sum is computed in int, so a lead byte of 0x80 or more
                // produces a negative value.
                douPrice = (data[i] * 256 * 256 * 256 + data[i + 1] * 256 * 256 + data[i + 2] * 256 + data[i + 3]) / 100.0;
                i += 4;
                douQty = (data[i] * 256 * 256 * 256 + data[i + 1] * 256 * 256 + data[i + 2] * 256 + data[i + 3]) / 100.0;
                i += 4;

                //数据分段处理
                var encoding = System.Text.Encoding.Default;

                // Each text field is read only when its length is positive and moves i forward by
                // that many bytes. The fields must therefore follow in exactly this order:
                // barcode, selfID, lot, bill, machine code.
                if (Barcode_length > 0)
                {
                    barcode = encoding.GetString(data, i, Barcode_length);

                    barcode = barcode.Trim();

                    i += Barcode_length;
                }
                else
                    barcode = string.Empty;

                if (selfID_length > 0)
                {
                    selfID = encoding.GetString(data, i, selfID_length);

                    selfID = selfID.Trim();

                    i += selfID_length;
                }
                else
                    selfID = string.Empty;
                // The dates are cleared first so that a missing lot field or a missing
                // tab-separated part leaves them empty.
                productDate = string.Empty;
                expireDate = string.Empty;
                if (lot_length > 0)
                {
                    lotno = encoding.GetString(data, i, lot_length);
                    lotno = lotno.Trim();
                    string[] strLots = lotno.Split('\t');
                    lotno = string.Empty;
                    // The raw first byte is checked because Trim has already removed a leading
                    // tab. For example, "\tA\tB" trims to "A\tB", so A is the product date and B
                    // is the expire date. "L\tA\tB" instead gives lot L, product date A and expire
                    // date B.
                    if (data[i] == 9)
                    {
                        if (strLots.Length > 0)
                            productDate = strLots[0];
                        if (strLots.Length > 1)
                            expireDate = strLots[1];
                    }
                    else
                    {
                        if (strLots.Length > 0)
                            lotno = strLots[0];
                        if (strLots.Length > 1)
                            productDate = strLots[1];
                        if (strLots.Length > 2)
                            expireDate = strLots[2];
                    }

                    i += lot_length;
                }
                else
                {

                    lotno = string.Empty;
                }

                if (BillNo_length > 0)
                {
                    BillNo = encoding.GetString(data, i, BillNo_length);
                    BillNo = BillNo.Trim();
                    i += BillNo_length;
                }
                else
                    BillNo = string.Empty;

                if (Mcode_length > 0)
                {
                    cmachine = encoding.GetString(data, i, Mcode_length);

                    cmachine = cmachine.Trim();
                    i += Mcode_length;
                }
                else
                    cmachine = string.Empty;

                // These outputs are assigned only after every field has been parsed, so on an
                // exception they keep the caller's values.
                nType = bchType;
                qty = douQty;
                price = douPrice;
                nChannel = channel;
                cOPTime = cDate;

            }
            catch (Exception exc)
            {
               

                // Any parsing exception is logged here and reported to the caller as false.
                Boundary.EAI.ClsFormInfo.LogError(exc);

                return false;
            }

            return true;

        }

        /// <summary>
        /// Writes the name-plus-spec length byte, the unit length byte, then in price, out price
        /// and stock as four-byte big-endian values times 100. After these come the name (cut to
        /// MaxGoodsNameLen bytes), a space, byte 0x07 and the spec, ending with a zero, then the
        /// unit ending with a zero. Returns the index just past the last byte written.
        /// </summary>
        public static int ReturnGoodsInfo(byte[] data, int start, string strgoodname, string strspec, string strunit, double stockqty
            , double inprice, double outprice)
        {
            int i = start;

            int good_si;//商品了名称+规格数据个数指针
            int unit_i;//单位+换算数据个数指针

            int pos = 0;
            // The limit is 36 unless ClsGlobal.defaultGoodsNameLen is positive, in which case that
            // value is used.
            int MaxGoodsNameLen = 36;

            if (ClsGlobal.defaultGoodsNameLen > 0)
                MaxGoodsNameLen = ClsGlobal.defaultGoodsNameLen;

            pos = strgoodname.Length + strspec.Length;

            // This first value is a character count, cut to its low 8 bits (300 becomes 44). It is
            // replaced with the encoded byte count once the text has been written.
            data[i] = (byte)pos;//商品名称+规格文本长度


            good_si = i;

            data[++i] = (byte)strunit.Length;
            unit_i = i;


            int iValue;
            byte[] bytes;
            ++i;
            // Convert.ToInt32 rounds to the nearest integer, so 12.34 * 100, which may come out
            // slightly below 1234, still gives 1234 (00 00 04 D2). Values outside the int range
            // throw OverflowException, and negative values are written as two's complement.
            iValue = Convert.ToInt32(inprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            // BitConverter uses the machine's byte order. On a little-endian machine bytes[3] is
            // the most significant byte, so these four copies put the value high byte first.
            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            // pos is positive when the name or the spec has at least one character, so a record
            // with only a spec still writes the separator bytes.
            if (pos > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strgoodname);

                // The cut counts bytes, so a multi-byte character that straddles the limit is
                // split.
                if (bytes.Length > MaxGoodsNameLen)
                {
                    for (int j = 0; j < MaxGoodsNameLen; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    pos = MaxGoodsNameLen;

                    i += MaxGoodsNameLen;
                }
                else
                {
                    for (int j = 0; j < bytes.Length; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    pos = bytes.Length;

                    i += bytes.Length;
                }




                // Two separator bytes, a space and 0x07, go between the name and the spec, and pos
                // counts both of them.
                data[i++] = (byte)' ';
                pos++;
                data[i++] = 0x07;


                pos++;
                bytes = System.Text.Encoding.Default.GetBytes(strspec);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;


                // The stored length is name bytes + 2 separators + spec bytes + 1 for the trailing
                // zero. For example, a 4-byte name and a 3-byte spec give pos 9 and a stored value
                // of 10.
                data[good_si] = (byte)(pos + 1);

                data[i++] = 0x00;

            }

            // When the unit is empty, nothing is written for it and its length byte keeps the
            // earlier 0.
            if (strunit.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strunit);
                data[unit_i] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }







            // Callers pass this value as start for the next record in the same buffer.
            return i;
        }

        /// <summary>
        /// The header holds five bytes: code, barcode, name, spec-plus-unit and lot count. It is
        /// followed by in price, out price and stock, then the code, barcode and name, each ending
        /// with a zero, and finally spec, a tab and unit ending with a zero. Empty fields are
        /// skipped, and their length bytes keep the character count, which is 0.
        /// </summary>
        public static int ReturnGoodsInfo2(byte[] data, int start, string strbm, string strbarcode, string strgoodname, string strspec, string strunit, double stockqty
                        , double inprice, double outprice, int lotcount)
        {
            int i = start;

            int good_si;//商品了名称+规格数据个数指针
            int unit_i;//单位+换算数据个数指针
            int barcode_si;
            int bm_si;

            int pos = 0;

            int MaxGoodsNameLen = 36;

            if (ClsGlobal.defaultGoodsNameLen > 0)
                MaxGoodsNameLen = ClsGlobal.defaultGoodsNameLen;


            data[i] = (byte)strbm.Length;
            bm_si = i;

            data[++i] = (byte)strbarcode.Length;
            barcode_si = i;

            data[++i] = (byte)strgoodname.Length;
            good_si = i;

            // This placeholder is the combined character count of spec and unit. When either is
            // present, it is replaced by the encoded total further down.
            pos = strspec.Length + strunit.Length;

            data[++i] = (byte)pos;
            unit_i = i;


            data[++i] = (byte)lotcount;

            int iValue;
            byte[] bytes;
            ++i;
            iValue = Convert.ToInt32(inprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;

            // Each present text field overwrites its header byte with encoded bytes + 1, which
            // includes the trailing zero.
            if (strbm.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbm);

                data[bm_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }

            if (strbarcode.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbarcode);

                data[barcode_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }


            if (strgoodname.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strgoodname);

                // Names longer than the limit are cut, and the header then records MaxGoodsNameLen
                // + 1.
                if (bytes.Length > MaxGoodsNameLen)
                {
                    for (int j = 0; j < MaxGoodsNameLen; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    data[good_si] = (byte)(MaxGoodsNameLen + 1);

                    i += MaxGoodsNameLen;
                }
                else
                {
                    for (int j = 0; j < bytes.Length; ++j)
                    {
                        data[i + j] = bytes[j];
                    }
                    data[good_si] = (byte)(bytes.Length + 1);

                    i += bytes.Length;

                }

                data[i++] = 0x00;

            }
            // Spec and unit share one field joined by a tab. For example, a 3-byte spec and a
            // 2-byte unit give pos 6, stored as 7 including the trailing zero. The unit-only value
            // written first is replaced by this total.
            if (pos > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strspec);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos = bytes.Length;

                i += bytes.Length;

                data[i++] = 0x09;


                pos++;
                bytes = System.Text.Encoding.Default.GetBytes(strunit);

                data[unit_i] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;


                data[unit_i] = (byte)(pos + 1);

                data[i++] = 0x00;

            }








            return i;
        }

        /// <summary>
        /// The layout is the same as ReturnGoodsInfo2, with two differences. A second out price
        /// follows the first, before stock. The text starts with the barcode and then the code, so
        /// a reader must know which variant wrote the record. The code's header byte also adds
        /// lotmanage.
        /// </summary>
        public static int ReturnGoodsInfo3(byte[] data, int start, string strbm, string strbarcode, string strgoodname, string strspec, string strunit, double stockqty
                   , double inprice, double outprice, double outprice2, int lotcount,int lotmanage)
        {
            int i = start;

            int good_si;//商品了名称+规格数据个数指针
            int unit_i;//单位+换算数据个数指针
            int barcode_si;
            int bm_si;

            int pos = 0;

            int MaxGoodsNameLen = 36;

            if (ClsGlobal.defaultGoodsNameLen > 0)
                MaxGoodsNameLen = ClsGlobal.defaultGoodsNameLen;

            // lotmanage is added to the code length in the same byte. For example, lotmanage 16
            // with a 5-byte code gives 16 + 5 + 1 = 22 once the code is written. The sum is cut to
            // 8 bits.
            data[i] =(byte)(lotmanage + strbm.Length);
            bm_si = i;

            data[++i] = (byte)strbarcode.Length;
            barcode_si = i;

            data[++i] = (byte)strgoodname.Length;
            good_si = i;

            pos = strspec.Length + strunit.Length;

            data[++i] = (byte)pos;
            unit_i = i;


            data[++i] = (byte)lotcount;

            int iValue;
            byte[] bytes;
            ++i;
            iValue = Convert.ToInt32(inprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            // The second out price sits between the first out price and stock, so this record's
            // amounts take 16 bytes instead of 12.
            iValue = Convert.ToInt32(outprice2 * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            if (strbarcode.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbarcode);

                data[barcode_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }

            // The code comes after the barcode in this variant. With an empty code, the header
            // byte holds lotmanage alone.
            if (strbm.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbm);

                data[bm_si] = (byte)(lotmanage + bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }



            if (strgoodname.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strgoodname);

                if (bytes.Length > MaxGoodsNameLen)
                {
                    for (int j = 0; j < MaxGoodsNameLen; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    data[good_si] = (byte)(MaxGoodsNameLen + 1);

                    i += MaxGoodsNameLen;
                }
                else
                {
                    for (int j = 0; j < bytes.Length; ++j)
                    {
                        data[i + j] = bytes[j];
                    }
                    data[good_si] = (byte)(bytes.Length + 1);

                    i += bytes.Length;

                }

                data[i++] = 0x00;

            }
            // Spec and unit are joined with a tab, and the length is counted the same way as in
            // ReturnGoodsInfo2.
            if (pos > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strspec);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos = bytes.Length;

                i += bytes.Length;

                data[i++] = 0x09;


                pos++;
                bytes = System.Text.Encoding.Default.GetBytes(strunit);

                data[unit_i] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;


                data[unit_i] = (byte)(pos + 1);

                data[i++] = 0x00;

            }








            return i;
        }

        /// <summary>
        /// The header holds eight bytes: code plus lotmanage, barcode, name, spec, unit, origin
        /// area, remark and lot count. Four amounts follow (in price, out price, out price 2,
        /// stock). Then come barcode, code, name, spec, unit, origin area and remark, each ending
        /// with its own zero. Spec and unit have separate length bytes here instead of a shared
        /// tab-joined field.
        /// </summary>
        public static int ReturnGoodsInfo4(byte[] data, int start, string strbm, string strbarcode, string strgoodname, string strspec, string strunit, double stockqty
                  , double inprice, double outprice, double outprice2,string strprodarea,string strRemark, int lotcount, int lotmanage)
        {
            int i = start;

            int good_si;//商品了名称
            int spec_si;//规格
            int unit_si;//单位
            int barcode_si;//条码
            int bm_si;//编码
            int prodarea_si;//产地
            int Remark_si;//备注

            int MaxGoodsNameLen = 36;

            if (ClsGlobal.defaultGoodsNameLen > 0)
                MaxGoodsNameLen = ClsGlobal.defaultGoodsNameLen;

            data[i] = (byte)(lotmanage + strbm.Length);
            bm_si = i;

            data[++i] = (byte)strbarcode.Length;//i暂存
            barcode_si = i;

            data[++i] = (byte)strgoodname.Length;//i+1暂存
            good_si = i;

            data[++i] = (byte)strspec.Length;
            spec_si = i;

            data[++i] = (byte)strunit.Length;
            unit_si = i;

            data[++i] = (byte)strprodarea.Length;
            prodarea_si = i;

            data[++i] = (byte)strRemark.Length;
            Remark_si = i;

            // The byte after the remark slot holds the lot count; the values start after it.
            data[++i] = (byte)lotcount;

            int iValue;
            byte[] bytes;
            ++i;
            iValue = Convert.ToInt32(inprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice2 * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            // As in the other variants, each present field replaces its header byte with encoded
            // bytes + 1, and empty fields leave 0 there.
            if (strbarcode.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbarcode);

                data[barcode_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }

            if (strbm.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbm);

                data[bm_si] = (byte)(lotmanage+bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }



            // The name is cut to MaxGoodsNameLen bytes in the same way as in the earlier variants.
            if (strgoodname.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strgoodname);

                if (bytes.Length > MaxGoodsNameLen)
                {
                    for (int j = 0; j < MaxGoodsNameLen; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    data[good_si] = (byte)(MaxGoodsNameLen + 1);

                    i += MaxGoodsNameLen;
                }
                else
                {
                    for (int j = 0; j < bytes.Length; ++j)
                    {
                        data[i + j] = bytes[j];
                    }
                    data[good_si] = (byte)(bytes.Length + 1);

                    i += bytes.Length;

                }

                data[i++] = 0x00;

            }

            // The spec gets its own zero-ended field and length byte, with no tab separator.
            if (strspec.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strspec);
                data[spec_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;

                data[i++] = 0x00;



            }

            if (strunit.Length > 0)
            {

                bytes = System.Text.Encoding.Default.GetBytes(strunit);

                data[unit_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;

                data[i++] = 0x00;

            }

            // The origin area and the remark follow the unit in the same zero-ended form, and each
            // is skipped when empty.
            if (strprodarea.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strprodarea);

                data[prodarea_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;

                data[i++] = 0x00;

            }

            if (strRemark.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strRemark);

                data[Remark_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;

                data[i++] = 0x00;

            }





            return i;
        }




        /// <summary>
        /// Writes the same header, amounts and text order as ReturnGoodsInfo3. The difference is
        /// that the spec-and-unit block is written whenever either one is present, and its length
        /// byte counts the tab and the trailing zero directly.
        /// </summary>
        public static int ReturnGoodsInfo4Lot(byte[] data, int start, string strbm, string strbarcode, string strgoodname, string strspec, string strunit, double stockqty
                  , double inprice, double outprice, double outprice2, string strprodarea, string strRemark, int lotcount, int lotmanage)
        {
            int i = start;

            int good_si;//商品了名称+规格数据个数指针
            int unit_i;//单位+换算数据个数指针
            int barcode_si;
            int bm_si;


            int pos = 0;

            int MaxGoodsNameLen = 36;

            if (ClsGlobal.defaultGoodsNameLen > 0)
                MaxGoodsNameLen = ClsGlobal.defaultGoodsNameLen;


            data[i] = (byte)(lotmanage + strbm.Length);
            bm_si = i;

            data[++i] = (byte)strbarcode.Length;
            barcode_si = i;

            data[++i] = (byte)strgoodname.Length;
            good_si = i;

            // The placeholder adds 1 for the tab. If spec and unit are both empty, the block below
            // is skipped, this byte stays 1 and no bytes follow for it.
            pos = strspec.Length + 1 + strunit.Length;

            data[++i] = (byte)pos;
            unit_i = i;


            data[++i] = (byte)lotcount;

            int iValue;
            byte[] bytes;
            ++i;
            iValue = Convert.ToInt32(inprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(outprice2 * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;
            if (strbarcode.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbarcode);

                data[barcode_si] = (byte)(bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }

            if (strbm.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strbm);

                data[bm_si] = (byte)(lotmanage + bytes.Length + 1);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;
                data[i++] = 0x00;
            }



            if (strgoodname.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strgoodname);

                if (bytes.Length > MaxGoodsNameLen)
                {
                    for (int j = 0; j < MaxGoodsNameLen; ++j)
                    {
                        data[i + j] = bytes[j];
                    }

                    data[good_si] = (byte)(MaxGoodsNameLen + 1);

                    i += MaxGoodsNameLen;
                }
                else
                {
                    for (int j = 0; j < bytes.Length; ++j)
                    {
                        data[i + j] = bytes[j];
                    }
                    data[good_si] = (byte)(bytes.Length + 1);

                    i += bytes.Length;

                }

                data[i++] = 0x00;

            }
            // For a 3-byte spec and a 2-byte unit, pos is 3 + 1 tab + 2 + 1 zero = 7. This matches
            // what ReturnGoodsInfo3 stores for the same input.
            if (strspec.Length > 0 || strunit.Length > 0)
            {
                bytes = System.Text.Encoding.Default.GetBytes(strspec);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                i += bytes.Length;

                pos = bytes.Length;

                data[i++] = 0x09;


                pos++;
                bytes = System.Text.Encoding.Default.GetBytes(strunit);

                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;

                data[i++] = 0x00;
                pos++;

                data[unit_i] = (byte)pos;


            }


            return i;
        }



        /// <summary>
        /// Writes a length byte, the stock as four big-endian bytes times 100, then lot, tab,
        /// product date, tab, expire date, with no trailing zero. Returns the index past the last
        /// byte.
        /// </summary>
        public static int ReturnLotInfo2(byte[] data, int start, string strLot, string strProductDate, string strExpireDate, double stockqty)
        {
            int i = start;

            int SI;//商品了名称+规格数据个数指针
            int pos;

            //数据分段处理
            var encoding = System.Text.Encoding.Default;
            // This character count is always replaced by the encoded length once the text has been
            // written.
            data[i] = (byte)(strLot.Length);
            SI = i;



            int iValue;
            byte[] bytes;
            ++i;

            iValue = Convert.ToInt32(stockqty * 100);
            bytes = BitConverter.GetBytes(iValue);

            data[i] = bytes[3];
            data[i + 1] = bytes[2];
            data[i + 2] = bytes[1];
            data[i + 3] = bytes[0];

            i += 4;


           

            bytes = encoding.GetBytes(strLot);

            for (int j = 0; j < bytes.Length; ++j)
            {
                data[i + j] = bytes[j];
            }

            pos = bytes.Length;

            i += bytes.Length;

            // The tab is written even when the lot is empty, so the two dates always stay in the
            // second and third positions.
            data[i++] = 0x09;


            pos++;
            bytes = encoding.GetBytes(strProductDate);

            // An empty date writes nothing, but the tab that follows it is still written. Two
            // empty dates therefore give a length equal to the lot bytes + 2.
            if (bytes.Length != 0)
            {
                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;
            }

             data[i++] = 0x09;


            pos++;
            bytes = encoding.GetBytes(strExpireDate);

            if (bytes.Length != 0)
            {
                for (int j = 0; j < bytes.Length; ++j)
                {
                    data[i + j] = bytes[j];
                }

                pos += bytes.Length;

                i += bytes.Length;
            }


            // For example, a 4-byte lot with two 10-byte dates gives 4 + 1 + 10 + 1 + 10 = 26. No
            // trailing zero is counted because none is written.
            data[SI] = (byte)(pos);







            return i;
        }


        /// <summary>
        /// Reads the channel at index 2, the query type at index 5 and a one-byte serial at index
        /// 6, then reads type-specific fields from index 7 onward. Text here is decoded as UTF-8,
        /// not with the default encoding used in AnalyseData2. Returns 4 on success, -2 for an
        /// unknown type, and -1 after logging an exception.
        /// </summary>
        public static int AnalyseQueryData3(byte[] data, int nBytesCount, byte[] SendData,
                                         ref string barcode, ref string lotno, ref string selfID, ref int nType, ref int nDataType
                                        , ref int nChannel, ref uint nSerial, ref string starttime, ref string endtime,ref string bill, ref int isBlurQuery)
        {
            // offset is 0, so every index in this method is the absolute position in data.
            int offset = 0;

            try
            {
                nChannel = data[2 + offset];

                byte ch = data[3 + offset];

                nSerial = 0;
                byte b;
                int i = 6 + offset;
                int j = 6 + offset;
                // barcode, lotno and selfID are cleared first. bill, starttime and endtime are
                // changed only by the types that carry them and otherwise keep the caller's
                // values.
                barcode = string.Empty;
                lotno = string.Empty;
                selfID = string.Empty;

                b = data[5 + offset];
                isBlurQuery = 0;
                // Values above 128 set isBlurQuery and drop the high bit, so 0x90 (144) becomes
                // type 16. A value of exactly 128 is not flagged and stays 128.
                if (b > 128)
                {
                    isBlurQuery = 1;
                    b ^= 128;
                }

                // The reply copies bytes 0 to 2 of the request and uses byte 4 as its fourth byte.
                for (int k = 0; k < 3; k++)
                {
                    SendData[k] = data[k + offset];
                }

                SendData[3] = data[4 + offset];

                j = i;
                // The serial here is a single byte, not the two-byte value read by AnalyseData2.
                nSerial = data[j];

                j++;

                byte iDataType = 0;
                int Barcode_length = 0;
                int lot_length = 0;

                int selfID_length = 0;

                //数据分段处理
                var encoding = System.Text.Encoding.UTF8;

                // Most types start with a data-type byte, then give their length bytes, then the
                // texts in the same order as those lengths.
                switch (b)
                {
                    case ClsComData.QUERY_DATA_TYPE_24:
                        iDataType = data[j];
                        j++;

                        break;
                    case ClsComData.QUERY_DATE_TYPE_41:

                        iDataType = data[j];
                        j++;



                        // Type QUERY_DATE_TYPE_41 carries only a data type and a length-prefixed
                        // bill number.
                        int bill_length = 0;
                        bill_length = data[j];
                        ++j;

                        if (bill_length > 0)
                        {
                            bill = encoding.GetString(data, j, bill_length);

                            bill = bill.Trim();

                            j += bill_length;
                        }

                        break;
                    // Type 16 carries three lengths, for barcode, selfID and lot, followed by
                    // those three texts.
                    case 16:

                        iDataType = data[j];
                        j++;

                        Barcode_length = data[j];
                        ++j;

                        selfID_length = data[j];
                        ++j;

                        lot_length = data[j];
                        ++j;

                        if (Barcode_length > 0)
                        {
                            barcode = encoding.GetString(data, j, Barcode_length);

                            barcode = barcode.Trim();

                            j += Barcode_length;
                        }

                        if (selfID_length > 0)
                        {
                            selfID = encoding.GetString(data, j, selfID_length);

                            selfID = selfID.Trim();

                            j += selfID_length;
                        }

                        if (lot_length > 0)
                        {
                            lotno = encoding.GetString(data, j, lot_length);
                            lotno = lotno.Trim();
                            j += lot_length;
                        }


                        break;

                    // Types 17 and 18 share one layout with only barcode and selfID.
                    case 17:
                    case 18:
                        iDataType = data[j];
                        j++;

                        Barcode_length = data[j];
                        ++j;

                        selfID_length = data[j];
                        ++j;

                        if (Barcode_length > 0)
                        {
                            barcode = encoding.GetString(data, j, Barcode_length);

                            barcode = barcode.Trim();

                            j += Barcode_length;
                        }

                        if (selfID_length > 0)
                        {
                            selfID = encoding.GetString(data, j, selfID_length);

                            selfID = selfID.Trim();

                            j += selfID_length;
                        }

                        break;
                    // Types 19 and 20 put the bill length before the barcode and selfID lengths,
                    // and the bill text comes first to match.
                    case 19:
                    case 20:

                        iDataType = data[j];
                        j++;

                        int BillNo_length = 0;

                        BillNo_length = data[j];
                        ++j;

                        Barcode_length = data[j];
                        ++j;


                        selfID_length = data[j];
                        ++j;

                        if (BillNo_length > 0)
                        {
                            bill = encoding.GetString(data, j, BillNo_length);

                            bill = bill.Trim();

                            j += BillNo_length;
                        }


                        if (Barcode_length > 0)
                        {
                            barcode = encoding.GetString(data, j, Barcode_length);

                            barcode = barcode.Trim();

                            j += Barcode_length;
                        }

                        if (selfID_length > 0)
                        {
                            selfID = encoding.GetString(data, j, selfID_length);

                            selfID = selfID.Trim();

                            j += selfID_length;
                        }
                        break;

                    // Type 1 has no fields, so the data type stays 0.
                    case 1:

                        break;
                    case 2:

                        iDataType = data[j];
                        j++;

                        Barcode_length = data[j];
                        ++j;

                        // The barcode is read even when its length is 0, which gives an empty
                        // string. Unlike the other branches, it is not trimmed here.
                        barcode = encoding.GetString(data, j, Barcode_length);

                        j += Barcode_length;
                        break;

                    case 3:

                        // Two six-byte timestamps are formatted the same way as the date in
                        // AnalyseData2, and the data type and barcode follow them.
                        starttime = "20" + data[j].ToString("X2") + "-" + data[j + 1].ToString("X2") + "-" + data[j + 2].ToString("X2") + " "
                                  + data[j + 3].ToString("X2") + ":" + data[j + 4].ToString("X2") + ":" + data[j + 5].ToString("X2");
                        j += 6;

                        endtime = "20" + data[j].ToString("X2") + "-" + data[j + 1].ToString("X2") + "-" + data[j + 2].ToString("X2") + " "
                                  + data[j + 3].ToString("X2") + ":" + data[j + 4].ToString("X2") + ":" + data[j + 5].ToString("X2");
                        j += 6;


                        iDataType = data[j];
                        j++;

                        Barcode_length = data[j];
                        ++j;

                        barcode = encoding.GetString(data, j, Barcode_length);

                        j += Barcode_length;


                        break;
                    case 4:

                        // Two timestamps are followed by the same data-type byte and three-length
                        // block used by type 16.
                        starttime = "20" + data[j].ToString("X2") + "-" + data[j + 1].ToString("X2") + "-" + data[j + 2].ToString("X2") + " "
                                  + data[j + 3].ToString("X2") + ":" + data[j + 4].ToString("X2") + ":" + data[j + 5].ToString("X2");
                        j += 6;

                        endtime = "20" + data[j].ToString("X2") + "-" + data[j + 1].ToString("X2") + "-" + data[j + 2].ToString("X2") + " "
                                  + data[j + 3].ToString("X2") + ":" + data[j + 4].ToString("X2") + ":" + data[j + 5].ToString("X2");
                        j += 6;


                        iDataType = data[j];
                        j++;

                        Barcode_length = data[j];
                        ++j;

                        selfID_length = data[j];
                        ++j;

                        lot_length = data[j];
                        ++j;

                        if (Barcode_length > 0)
                        {
                            barcode = encoding.GetString(data, j, Barcode_length);

                            barcode = barcode.Trim();

                            j += Barcode_length;
                        }

                        if (selfID_length > 0)
                        {
                            selfID = encoding.GetString(data, j, selfID_length);

                            selfID = selfID.Trim();

                            j += selfID_length;
                        }

                        if (lot_length > 0)
                        {
                            lotno = encoding.GetString(data, j, lot_length);
                            lotno = lotno.Trim();
                            j += lot_length;
                        }


                        
                        break;



                    default:
                        // An unknown type returns before nType and nDataType are assigned.
                        return -2;


                }

                nType = b;
                nDataType = iDataType;
                // Trim does not remove NUL characters, so zero padding inside the fields is
                // stripped here.
                barcode =barcode.Replace("\0","");
                selfID = selfID.Replace("\0", "");
                lotno = lotno.Replace("\0", "");

            }
            catch (Exception exc)
            {
               

                Boundary.EAI.ClsFormInfo.LogError(exc);

                return -1;
            }

            // Callers treat 4 as success, as opposed to the -1 and -2 returned above.
            return 4;

        }

    }
}
