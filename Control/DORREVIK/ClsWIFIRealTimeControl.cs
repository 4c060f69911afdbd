/*
 * Validates a received WIFI frame through ClsWIFIDataControl.WIFICheckGetMessage, which also fills
 * in the data length, packet serial and terminal id, and yields the frame's second byte as the
 * command.
 */
namespace Control.DORREVIK
{
    /// <summary>
    /// WIFI 数据包的检查
    /// </summary>
    public class ClsWIFIRealTimeControl
    {
        /// <summary>
        /// 有效时返回命令字节，无效时返回 DATA_ERRFORMAT
        /// </summary>
        public static int CheckWIFIData(byte[] data, int count, ref int nDataLength, ref int nPackSerial, ref int posid)
        {
            if (ClsWIFIDataControl.WIFICheckGetMessage(data, count, ref nDataLength, ref nPackSerial, ref posid) != ClsWIFIDataControl.SHTP_SUCC)
                return ClsWIFIDataControl.DATA_ERRFORMAT;
            return data[1];
        }
    }
}
