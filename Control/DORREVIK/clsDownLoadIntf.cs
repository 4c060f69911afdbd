/*
 * Declares entry points of a native library so managed code can call them. Every member is a
 * static extern bound through EntryPoint, so the C# name can differ from the exported one, as
 * listener does from Listener.
 */
using System.Runtime.InteropServices;

namespace Control.DORREVIK
{
	/// <summary>
	/// Holds no instance state; the members are called through the class name.
	/// </summary>
	public class clsDownLoadIntf
	{
		/// <summary>
		/// No CharSet or CallingConvention is set, so strings cross as ANSI text and the platform's
		/// default calling convention applies to every entry point here.
		/// </summary>
		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="USB_Close")]
		public static extern void USB_Close();

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="AttemptConnection")]
		public static extern int AttemptConnection();

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="BillDataDownloadCMD")]
		public static extern int BillDataDownloadCMD(string filename);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="LotDownloadCMD")]
		public static extern int LotDownloadCMD(string filename);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="IndexDownloadCMD")]
		public static extern int IndexDownloadCMD(string filename);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="ItemDownloadCMD")]
		public static extern int ItemDownloadCMD(string filename);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="FIREDownloadCMD")]
		public static extern int FIREDownloadCMD(string filename);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="DownloadCMD")]
		public static extern int DownloadCMD(string filename, byte CMD_TYPE);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="ItemUploadCMD")]
		public static extern int ItemUploadCMD();

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="UploadCMD")]
		public static extern int UploadCMD(byte CMD_TYPE);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="DownloadDATABILL")]
		public static extern int DownloadDATABILL(int length);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="DownloadDATAMACHINE")]
		public static extern int DownloadDATAMACHINE(int length);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="DownloadDATACOMPANY")]
		public static extern int DownloadDATACOMPANY(int length);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="DownloadDATA")]
		public static extern int DownloadDATA(int length, byte CMD_TYPE);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="Transferfile")]
		public static extern int Transferfile(string filename);

		/// <summary>
		/// A byte[] reaches native code as a pointer with no length, so the buffer's size must
		/// match what the library expects.
		/// </summary>
		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="Listener")]
		public static extern int listener(byte[] data);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="Listener2")]
		public static extern int listener2(byte[] data);

		[DllImport("OBMSLABHIDDevice.dll",EntryPoint="ListenerPOS")]
		public static extern int ListenerPOS(byte[] data,int serialpos);

		[DllImport("OBMSLABHIDDevice.dll",EntryPoint="ListenerUSBCMD")]
		public static extern int ListenerUSBCMD(byte[] data);
		
		/// <summary>
		/// The array carries no length across the call, so nBytesCount supplies it.
		/// </summary>
		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="TransmitToDevice")]
		public static extern int TransmitToDevice(byte[] data,int nBytesCount);

		/// <summary>
		/// The declared types set how each argument is marshaled: hastitle as a 32-bit int,
		/// CMD_TYPE as a single byte, and filename and strSeparator as ANSI strings.
		/// </summary>
		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="ImportTextBase")]
		public static extern int ImportTextBase(string filename, int hastitle, string strSeparator, byte CMD_TYPE);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="ImportTextBill")]
		public static extern int ImportTextBill(string filename, int hastitle, string strSeparator, byte CMD_TYPE, byte BILL_TYPE);

		[DllImport("OBMSLABHIDDevice.dll", EntryPoint="ImportTextCMDX7")]
		public static extern int ImportTextCMDX7(string filename, int hastitle, string strSeparator, byte CMD_ITEM, byte CMD_INDX);
		

		/// <summary>
		/// Empty, because there is nothing to set up for static members.
		/// </summary>
		public clsDownLoadIntf()
		{
		}
	}
}
