using System.Windows.Forms;
using System;
using System.Net.Sockets;
using Entity.STK;
using Entity;
using System.Linq.Expressions;
using ZXing.QrCode;

namespace Boundary.DORREVIK
{
    public partial class frmMainAB : Form
    {
        /// <summary>
        /// 线程安全的委派声明
        /// </summary>
        private delegate bool CloseonErrorCallback(Exception ex);
        /// <summary>
        /// 显示数据
        /// </summary>
        private delegate bool ShowCallback(ClsScanInfo objScanInfo);
        /// <summary>
        /// 显示错误数据
        /// </summary>
        private delegate bool ShowInfoCallback(string msg);

        /// <summary>
        /// 显示错误数据
        /// </summary>
        private delegate bool ShowTestInfoCallback(string msg);
        /// <summary>
        /// 线程安全的委派声明
        /// </summary>
        private delegate void listViewCallback(byte[] data);
        /// <summary>
        /// Takes the raw packet bytes like listViewCallback, so received data can be handed to the
        /// text box without converting it to a string first.
        /// </summary>
        private delegate void textBoxCallback(byte[] data);
        #region 字段
        /// <summary>
        /// 上次操作的序列号
        /// </summary>
        private struct sLastSerial
        {
            /// <summary>
            /// A byte, so this device ID can only hold values from 0 to 255.
            /// </summary>
            public byte cPosID;
            /// <summary>
            /// Serial number of the last operation from this device, kept apart from
            /// nLastQuerySerial, which tracks the last query.
            /// </summary>
            public int nLastSerial;
            /// <summary>
            /// Operation time is stored as a string, so any comparison or ordering on it depends on
            /// the text format it is written in.
            /// </summary>
            public string sOPTime;
            /// <summary>
            /// 最后一次的查询序号
            /// </summary>
            public int nLastQuerySerial;
            /// <summary>
            /// 所发送的信息数据包
            /// </summary>
            public byte[] SendData;
            /// <summary>
            /// 存储返回的信息数据包
            /// </summary>
            public byte[] QueryDatas;
            /// <summary>
            /// 包类型
            /// </summary>
            public byte packageType;
            /// <summary>
            /// 服务器返回数据的长度
            /// </summary>
            public int returnlen;
            /// <summary>
            /// 返回查询的信息长度
            /// </summary>
            public int querylen;
            /// <summary>
            /// 返回的接收数据总记录数(所有分页的总记录数)
            /// </summary>
            public int recordcount;
            /// <summary>
            /// 返回的接收数据记录数(每页的记录数)
            /// </summary>
            public int recordno;
        }
        #endregion
    }
}
