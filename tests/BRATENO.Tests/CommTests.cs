using System;
using System.Linq;
using Control.DORREVIK;
using DBAccess.EAI;
using Entity.STK;
using Xunit;

namespace BRATENO.Tests
{
    public class CommTests
    {
        // 通道1、盘点类型2、条码 6901234567892、流水1、2024-05-06 07:08:09、单价 12.34、数量 5
        const string Record787 = "FD FA 01 2E 01 02 0D 00 00 00 00 00 00 00 00 00 01 24 05 06 07 08 09 A0 00 00 00 04 D2 00 00 01 F4 36 39 30 31 32 33 34 35 36 37 38 39 32 05 A0";
        const string Record9800 = "FD FA 01 29 01 02 0D 00 00 00 00 00 00 01 24 05 06 07 08 09 00 00 04 D2 00 00 01 F4 36 39 30 31 32 33 34 35 36 37 38 39 32 04 FB";

        static byte[] Hex(string s)
        {
            return s.Split(' ').Select(x => Convert.ToByte(x, 16)).ToArray();
        }

        static void AssertRecord(ClsScanInfo o)
        {
            Assert.Equal("6901234567892", o.cBarcode);
            Assert.Equal(5, o.nAmount);
            Assert.Equal(12.34, o.nPrice);
            Assert.Equal(2, o.nOrginType);
            Assert.Equal(1, o.nChannel);
            Assert.Equal(1u, o.nSerial);
            Assert.Equal("2024-05-06 07:08:09", o.cOPTime);
        }

        [Fact]
        public void Serial787RecordIsParsedAndAcknowledged()
        {
            ClsGlobal.defaultSystemNo = "X7";
            byte[] frame = Hex(Record787);
            byte[] ack = new byte[4];
            ClsScanInfo o = new ClsScanInfo();

            Assert.Equal(0x41, Cls787RealTimeControl.CheckData(frame, frame.Length));
            Assert.True(Cls787RealTimeControl.AnalyseData2(frame, frame.Length, false, ack, ref o.cBarcode, ref o.cBatch,
                ref o.cProductDate, ref o.cExpireDate, ref o.cSelfID, ref o.cBill, ref o.cStock, ref o.cComrade,
                ref o.nAmount, ref o.nPrice, ref o.nOrginType, ref o.nChannel, ref o.nSerial, ref o.cOPTime,
                ref o.cMachineNo, ref o.cOperator, ref o.nStartFlag, ref o.nEndFlag, ref o.cRemark3));

            AssertRecord(o);
            Assert.Equal(Hex("FD FA 01 01"), ack);
        }

        [Fact]
        public void Serial9800RecordIsParsedAndAcknowledged()
        {
            ClsGlobal.defaultSystemNo = "9800";
            byte[] frame = Hex(Record9800);
            byte[] ack = new byte[4];
            ClsScanInfo o = new ClsScanInfo();

            Assert.Equal(0x41, ClsRealTimeControl.CheckData(frame, frame.Length));
            Assert.True(ClsRealTimeControl.AnalyseData2(frame, frame.Length, false, ack, ref o.cBarcode, ref o.cBatch,
                ref o.cProductDate, ref o.cExpireDate, ref o.cSelfID, ref o.cBill, ref o.nAmount, ref o.nPrice,
                ref o.nOrginType, ref o.nChannel, ref o.nSerial, ref o.cOPTime, ref o.cMachineNo, ref o.nStartFlag, ref o.nEndFlag));

            AssertRecord(o);
            Assert.Equal(Hex("FD FA 01 01"), ack);
        }

        [Fact]
        public void SerialFramesWithBadChecksumOrUnknownHeadAreRefused()
        {
            byte[] frame = Hex(Record787);
            frame[frame.Length - 1]++;
            Assert.Equal(254, Cls787RealTimeControl.CheckData(frame, frame.Length));
            frame = Hex(Record9800);
            frame[frame.Length - 1]++;
            Assert.Equal(254, ClsRealTimeControl.CheckData(frame, frame.Length));

            Assert.Equal(245, ClsRealTimeControl.CheckData(Hex("FD FB 01"), 3));
            Assert.Equal(0xFF, ClsRealTimeControl.CheckData(Hex("FD FC FF"), 3));
            Assert.Equal(0, Cls787RealTimeControl.CheckData(Hex("FD FC 00"), 3));
        }
    }
}
