/*
 * Declares the delegate signatures frmMainTool uses for callbacks, which take an exception, a scan
 * record, message text or raw bytes. It also declares sLastSerial, a struct holding per-device
 * serial numbers, send and query buffers, and record counters.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

using DBAccess.EAI;

using Entity;

using Boundary.EAI;
using System.Net.Sockets;

namespace Boundary.DORREVIK
{
    public partial class frmMainTool : System.Windows.Forms.Form
    {
        private delegate bool CloseonErrorCallback(Exception ex);

        private delegate bool ShowCallback(Entity.STK.ClsScanInfo objScanInfo);

        private delegate bool ShowInfoCallback(string msg);
        private delegate bool ShowTestInfoCallback(string msg);
        /// <summary>
        /// These two byte-array callbacks return nothing, unlike the bool-returning delegates
        /// above.
        /// </summary>
        private delegate void listViewCallback(byte[] data);
        private delegate void textBoxCallback(byte[] data);
        /// <summary>
        /// Per-device state kept between exchanges with a scanning device.
        /// </summary>
        private struct sLastSerial
        {
            //上次的流水号
            public byte cPosID;                   //当前机台
            public int nLastSerial;              //当前流水号+序列号
            public string sOPTime;               //最后一次操作时间
            public int nLastQuerySerial;         //当前流水号+序列号
            public byte[] SendData;
            public byte[] QueryDatas;            //查询通讯流水号
            public byte packageType;
            public int returnlen;
            public int querylen;

            public int recordcount;
            public int recordno;
        } 
    }
}
