/*
 * Holds one scan record in public mutable fields. Text fields start empty, numbers start at zero,
 * bUseFlag starts as "Y", and dtReceive holds the local time at which the object was constructed.
 */
using System;

namespace Entity.STK
{
    /// <summary>
    /// 盘点机上传的一条扫描记录
    /// </summary>
    public class ClsScanInfo
    {
        public string cSelfID = string.Empty;
        public string cBarcode = string.Empty;
        public string cBatch = string.Empty;
        public string cProductDate = string.Empty;
        public string cExpireDate = string.Empty;
        public string cMachineNo = string.Empty;
        public string cOPTime = string.Empty;
        public string cBill = string.Empty;
        public string cOperator = string.Empty;
        public string cStock = string.Empty;
        public string cComrade = string.Empty;
        public string cRemark1 = string.Empty;
        public string cRemark2 = string.Empty;
        public string cRemark3 = string.Empty;
        /// <summary>
        /// Amounts and prices are doubles, so decimal quantities are stored as binary floating
        /// point.
        /// </summary>
        public double nAmount = 0;
        public double nPrice = 0;
        public double nSumAmount = 0;
        public int nOriginType = 0;
        public int nChannel = 0;
        public int nStartFlag = 0;
        public int nEndFlag = 0;
        public uint nSerial = 0;
        /// <summary>
        /// "USB"、"WIFI" 或串口名
        /// </summary>
        public string nPort = string.Empty;
        public string nType = string.Empty;
        public string nSubType = string.Empty;
        public string bUseFlag = "Y";
        public int UploadType = 0;
        /// <summary>
        /// DateTime.Now is evaluated in the field initializer. It records construction time, not
        /// the time the fields are later filled in.
        /// </summary>
        public DateTime dtReceive = DateTime.Now;
    }
}
