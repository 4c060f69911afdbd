/*
 * Declares helper types nested in frmMainSAAS. There are delegate signatures for callbacks that
 * take scan info, raw byte data or an exception. A struct tracks serial numbers and buffers for
 * each position. Two constant sets hold packet type codes for the USB and XDF paths.
 */
using System;
using System.Windows.Forms;
using DBAccess.EAI;
using Entity.STK;
using BRATENO.Properties;
namespace Boundary.DORREVIK
{
	public partial class frmMainSAAS : Form
	{
		private delegate bool ShowCallback(ClsScanInfo objScanInfo);
		private delegate void textBoxCallback(byte[] data);
		private delegate void listViewCallback(byte[] data);
		/// <summary>
		/// This is a value type, so a copy copies its fields. The SendData and QueryDatas arrays
		/// are still shared by reference between copies.
		/// </summary>
		private struct sLastSerial
		{
			public byte cPosID;
			public int nLastSerial;
			public string sOPTime;
			public int nLastQuerySerial;
			public byte[] SendData;
			public byte[] QueryDatas;
			public byte packageType;
			public int returnlen;
			public int querylen;
			public int recordcount;
			public int recordno;
		}

		private delegate bool CloseonErrorCallback(Exception ex);

		private static class BAGTYPE_USB
		{
			public const int RFID_ELECINF = 1;
			public const int RFID_ELECDIRBESTINF = 2;
			public const int RFID_ELECDIRINF = 3;
			public const int STAU_REQUEST_EXCDATA = 4;
			public const int RFID_ELEC = 17;
			public const int RFID_BAGREADINF = 18;
			public const int RFID_SINGLEDRUGREQEST = 19;
			public const int STAU_EXCDATA = 20;
		}

		/// <summary>
		/// Codes 17 to 20 repeat the USB values under the same names. This set adds 0 and 41 in
		/// place of codes 1 to 4.
		/// </summary>
		private static class BAGTYPE_XDF
		{
			public const int RFID_DEFAULT = 0;
			public const int RFID_ELEC = 17;
			public const int RFID_BAGREADINF = 18;
			public const int RFID_SINGLEDRUGREQEST = 19;
			public const int STAU_EXCDATA = 20;
			public const int RFID_SINGLEDRUG = 41;
		}
	}
}
