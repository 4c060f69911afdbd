namespace Control.DORREVIK
{
    /// <summary>
    /// 433M 通讯数据的固定值
    /// </summary>
    public class ClsComData
    {
        /// <summary>
        /// 数据帧头 FD FA
        /// </summary>
        public const byte HEAD_250 = 0xFA;
        /// <summary>
        /// 接收器命令与应答帧头 FD FC
        /// </summary>
        public const byte HEAD_252 = 0xFC;
        /// <summary>
        /// 查询类型
        /// </summary>
        public const byte QUERY_DATA_TYPE_24 = 24;
        public const byte QUERY_DATE_TYPE_41 = 41;
    }
}
