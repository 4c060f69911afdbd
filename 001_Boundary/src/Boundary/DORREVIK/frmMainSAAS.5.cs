using System;
using System.Windows.Forms;
using DBAccess.EAI;
using Entity.STK;
using BRATENO.Properties;
namespace Boundary.DORREVIK
{
	public partial class frmMainSAAS : Form
	{
		private delegate bool ShowCallback(ClsScanInfo Aobj);
		private delegate void textBoxCallback(byte[] data);
		private delegate void listViewCallback(byte[] data);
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
