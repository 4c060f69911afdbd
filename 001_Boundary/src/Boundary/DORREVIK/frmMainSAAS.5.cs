using System;
using System.Windows.Forms;
using DBAccess.EAI;
using DBAccess.MELTARAJiont;
using DBAccess.DORREVIK;
using Entity.DORREVIK;
using BRATENO.Properties;
namespace Boundary.DORREVIK
{
	public partial class frmMainSAAS : Form
	{
		private delegate bool ShowCallback(ClsScanInfo Aobj);
		private delegate void textBoxCallback(byte[] data);
		private delegate void listViewCallback(byte[] data);
		private delegate bool ShowInfoCallback(string msg);
		private delegate bool ShowTestInfoCallback(string msg);
		private struct sLastSerial
		{
			public byte cPosID;
			public int nLaseSerial;
			public string sOPTime;
			public int nLaseQuerySerial;
			public byte[] SendData;
			public byte[] QueryDatas;
			public byte packageType;
			public int returnlen;
			public int querylen;
			public int recordcount;
			public int recordno;
		}

		private delegate bool CloseonErrorCallback(Exception ex);
	}
}
