/*
 * Main window of a data-collector transfer tool: it loads settings, picks an edition and device
 * list, checks registration, then prepares receiving, querying and setup tabs. frmMain_Load does
 * the setup in a fixed order. Globals from resources come first, then config values, then edition
 * lists and the registration dialog, and last the UI defaults and timers. In SQL mode the database
 * work is handed to the one-shot timerSQL so the form can appear first; in file mode the bill and
 * channel lists are filled at once. showPDAType switches between WIFI and 433M behaviour from
 * ClsGlobal.defaultSystemNo, and the Fill methods rebuild combo boxes while keeping the user's
 * earlier choice where they can.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Threading;
using DBAccess.EAI;
using BRATENO.Properties;
using Boundary.EAI;
using System.Resources;
using Control.DORREVIK;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Management;
using System.Data.SQLite;
using System.Data.OleDb;

namespace Boundary.DORREVIK
{
    public partial class frmMainAB : System.Windows.Forms.Form
    {
        /// <summary>
        /// Only builds the designer controls; globals, lists and timers are prepared later in
        /// frmMain_Load.
        /// </summary>
        public frmMainAB()
        {
            InitializeComponent();
        }
        #region auto Get Version
        #endregion
        /// <summary>
        /// Counters and flags kept on the form between events; the ones set in the shown code are
        /// isTest, pClsFormProcess and psLastSerial.
        /// </summary>
        private int m_nIdle;
        private int m_nFlag;
        private AboutUS pAboutWMS;
        private const int ReadLength = 1024;
        private ClsFormProcess2 pClsFormProcess;
        private const int USBDATALength = 52;
        private DataTable dtSaveData;
        private string select_branch_no;

        private ClsJointFileOPControl objJointFileOPControl = new ClsJointFileOPControl();
        private ClsDataOPJointControl objOPJointControl = new ClsDataOPJointControl();
        /// <summary>
        /// One tracking entry per position id, 0 to 99. frmMain_Load fills every slot, setting
        /// cPosID to the slot index and the serial fields to -1.
        /// </summary>
        private sLastSerial[] psLastSerial = new sLastSerial[100];
        private ClsDataQueryControl objDataQueryControl = new ClsDataQueryControl();
        private int m_nStartFlag = 0;
        private int m_nEndFlag = 0;
        private bool threadrunflag = false;

        private int languagetype = 0;

        /// <summary>
        /// The existing comment lists the codes 0 to 4 for the receive source; none of the shown
        /// methods set it.
        /// </summary>
        private int receivetype = 0;       //0-txt;1-rdt;2-db;3-ddt;4-wifi

        private int insertcount = 0;
        /// <summary>
        /// True when the registration check ends unregistered; frmMain_Load then shows a notice and
        /// the program keeps running in that mode.
        /// </summary>
        private bool isTest = false;

        private int errorinsertcount = 0;
        private bool closesystemnoquestion = false;

        private bool isFirstRun = true;

        Thread threadListen = null;

        /// <summary>
        /// WIFI controller object created with the form, separate from the iocp TCP control below,
        /// which starts as null.
        /// </summary>
        private ClsWIFIControl objWCEFileWIFIControl = new ClsWIFIControl();
        private bool hasConnected = false;

        private string dbffilename = string.Empty;
        private clsSaveData objDBFData = new clsSaveData();

        private int savecount = 0;
        private int oldsavecount = 0;

        Thread ThreadUpload = null;

        ClsWIFITCPControl iocp = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem clearToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ToolStripMenuItem clearAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel3;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.ToolStripMenuItem disableToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem enableToolStripMenuItem2;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ToolStripMenuItem tsmiSave;
        private System.Windows.Forms.OpenFileDialog ofdCommodity;
        private System.Windows.Forms.OpenFileDialog ofdProgram;
        private System.Windows.Forms.SaveFileDialog sfdGoods;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Timer timerReset;
        private System.Data.OleDb.OleDbConnection oleDbConnection1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tbpg1communication;
        private System.Windows.Forms.TabPage tbpg2Query;
        private System.Windows.Forms.TabPage tbpg3SaveQuery;
        private System.Windows.Forms.TabPage tbpg4Setup;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox txtbCode;
        private System.Windows.Forms.Label lblCode;
        private System.Windows.Forms.ComboBox cmbFileTypeParams;
        private System.Windows.Forms.ComboBox cmbFormatType;
        private System.Windows.Forms.Button btnQuery;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.ComboBox cmbBillType;
        private System.Windows.Forms.Button btnSaveQuery;
        private System.Windows.Forms.TextBox txtbSaveCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.TabPage tbpg5SQLSetup;
        private System.Windows.Forms.ComboBox cmbPDType;
        private System.Windows.Forms.Label lblInterfaceType;
        private System.Windows.Forms.GroupBox gpbCom;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbnUnReg;
        private System.Windows.Forms.RadioButton rbnRegister;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.Button btnRegSystem;
        private System.Windows.Forms.Button btnRegister;
        private System.Windows.Forms.TextBox txtbSystemNO;
        private System.Windows.Forms.TextBox txtbChannal;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.ImageList imageList2;
        private System.Windows.Forms.ComboBox cmbbranchno;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Button btnSetDBString;
        private System.Windows.Forms.CheckBox ckbisAutoRunOnStart;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rdnSql;
        private System.Windows.Forms.RadioButton rdnWindows;
        private System.Windows.Forms.Button btnDBSetupTest;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbDriver;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtbPass;
        private System.Windows.Forms.TextBox txtbUser;
        private System.Windows.Forms.TextBox txtbServer;
        private System.Windows.Forms.Button btnSetupDBInterface;
        private System.Windows.Forms.Button btnDBSetupSave;
        private System.Windows.Forms.ComboBox cmbBillNo;
        private System.Windows.Forms.Button btnSaveDelete;
        private System.Windows.Forms.Button btnSaveExport;
        private System.Windows.Forms.DateTimePicker dtpTo;
        private System.Windows.Forms.DateTimePicker dtpFrom;
        private System.Windows.Forms.CheckBox ckbTo;
        private System.Windows.Forms.CheckBox ckbFrom;
        private System.Windows.Forms.Label lblActualDate;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Button btnSaveWrite;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.ComboBox cmbUseFlag;
        private System.Windows.Forms.ComboBox cmbPDTypeValue;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Button btnSetupSave;
        private System.Windows.Forms.DataGridView dgvData;
        private System.Windows.Forms.DataGridView dgvSaveData;
        private System.Windows.Forms.ComboBox cmbDBname;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.DataGridViewTextBoxColumn BillType;
        private System.Windows.Forms.DataGridViewTextBoxColumn BillNO;
        private System.Windows.Forms.DataGridViewTextBoxColumn item_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn Barcode;
        private System.Windows.Forms.DataGridViewTextBoxColumn Goodsname;
        private System.Windows.Forms.DataGridViewTextBoxColumn spec;
        private System.Windows.Forms.DataGridViewTextBoxColumn unit;
        private System.Windows.Forms.DataGridViewTextBoxColumn price;
        private System.Windows.Forms.DataGridViewTextBoxColumn branch_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn stock_qty;
        private System.Windows.Forms.DataGridViewTextBoxColumn inprice;
        private System.Windows.Forms.DataGridViewTextBoxColumn outprice;
        private System.Windows.Forms.DataGridViewTextBoxColumn outprice2;
        private System.Windows.Forms.DataGridViewTextBoxColumn vipprice;
        private System.Windows.Forms.DataGridViewTextBoxColumn lotno;
        private System.Windows.Forms.DataGridViewTextBoxColumn ProductDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn ExpirDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn remark;
        private System.Windows.Forms.DataGridViewTextBoxColumn code;
        private System.Windows.Forms.DataGridViewTextBoxColumn CName;
        private System.Windows.Forms.DataGridViewTextBoxColumn ZJF;
        private System.Windows.Forms.ComboBox cmbdefaultComPort;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblwireless;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.ImageList imageList3;
        private System.Windows.Forms.RadioButton rbnSQL;
        private System.Windows.Forms.RadioButton rbnFile;
        private System.Windows.Forms.Label lblNote;
        private System.Windows.Forms.Label lblReceiverSetup;
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.ColumnHeader chSeqno;
        private System.Windows.Forms.ColumnHeader chDataType;
        private System.Windows.Forms.ColumnHeader chbm;
        private System.Windows.Forms.ColumnHeader chBarcode;
        private System.Windows.Forms.ColumnHeader cSLot;
        private System.Windows.Forms.ColumnHeader chQty;
        private System.Windows.Forms.ColumnHeader chPrice;
        private System.Windows.Forms.ColumnHeader chPosId;
        private System.Windows.Forms.ColumnHeader Flag;
        private System.Windows.Forms.ColumnHeader cBill;
        private System.Windows.Forms.ImageList imageListTabAB;
        private System.Windows.Forms.ListView listView2;
        private System.Windows.Forms.Button btnFileSetup;
        private System.Windows.Forms.SaveFileDialog sfdExport;
        private System.Windows.Forms.Button tbnChangePass;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel4;
        private System.Windows.Forms.ImageList imageListTab;
        private System.Windows.Forms.ImageList imageListButtonAB;
        private System.Windows.Forms.ImageList imageListButton;
        private System.Windows.Forms.Panel pnlshow;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Button btnupdateProgram;
        private System.Windows.Forms.RadioButton rbnSAAS;
        private System.Windows.Forms.Timer timerSQL;
        private System.Windows.Forms.ComboBox cmbFormatTypebakup;
        private System.Windows.Forms.Label lblShowNewProgram;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel5;
        private System.Windows.Forms.GroupBox gpbDBType;
        private System.Windows.Forms.RadioButton rdnMySQL;
        private System.Windows.Forms.RadioButton rdnOracle;
        private System.Windows.Forms.RadioButton rdnMSSQL;
        private System.Windows.Forms.ToolStripStatusLabel tsslPDType;
        private System.Windows.Forms.GroupBox gpbWIFI;
        private System.Windows.Forms.TextBox txtbPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbIP;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label lblWIFISetup;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton rdbPFPrice;
        private System.Windows.Forms.RadioButton rdbSalePrice;
        private System.Windows.Forms.CheckBox ckbSelectDataonDown;
        private System.Windows.Forms.CheckBox ckbShowStockqty;
        private System.Windows.Forms.CheckBox ckbMinProgram;
        private System.Windows.Forms.CheckBox ckbInsertDBScanData;
        private System.Windows.Forms.Label lblinfo4;
        private System.Windows.Forms.Panel pnlCursor;
        private System.Windows.Forms.GroupBox gpbCursor;
        private System.Windows.Forms.ComboBox cmbBarcodeSeparateNum;
        private System.Windows.Forms.ComboBox cmbBarcodeBetweenSeparateNum;
        private System.Windows.Forms.ComboBox cmbBarcodeBetweenSeparate;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.ComboBox cmbBarcodeSeparate;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.RadioButton rdnBarcode;
        private System.Windows.Forms.RadioButton rdnBarcodeNum;
        private System.Windows.Forms.ComboBox cmbSeparateChar;
        private System.Windows.Forms.CheckBox ckbisOutputCursorKey;
        private System.Windows.Forms.Button btnBarcode;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Button btnBarcodewifi;
        private System.Windows.Forms.ComboBox cmbWIFIWlan;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.TextBox txtbwifipass;
        private System.Windows.Forms.Button btnUSBwifi;
        private System.Windows.Forms.Button btnUSB;
        private System.Windows.Forms.Button btnCOMUSBSetup;
        private System.Windows.Forms.CheckBox ckbShowInprice;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip2;
        private System.Windows.Forms.ToolStripMenuItem tsmiShow;
        private System.Windows.Forms.ToolStripMenuItem tsmiRun;
        private System.Windows.Forms.ToolStripMenuItem tsmiPause;
        private System.Windows.Forms.ToolStripMenuItem tsmiAccept;
        private System.Windows.Forms.ToolStripMenuItem tsmiExit;
        private System.Windows.Forms.ToolStripMenuItem tsmiDown;
        private System.Windows.Forms.Timer timerAuto;
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlagText;
        private System.Windows.Forms.DataGridViewTextBoxColumn channel;
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn Memo;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn BillNo2;
        private System.Windows.Forms.DataGridViewTextBoxColumn cBarcode;
        private System.Windows.Forms.DataGridViewTextBoxColumn selfID;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn qty;
        private System.Windows.Forms.DataGridViewTextBoxColumn nPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn pluname;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Discount;
        private System.Windows.Forms.DataGridViewTextBoxColumn OPTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn dtReceive;
        private System.Windows.Forms.DataGridViewTextBoxColumn machine;
        private System.Windows.Forms.DataGridViewTextBoxColumn Comrade;
        private System.Windows.Forms.DataGridViewTextBoxColumn stock;
        private System.Windows.Forms.DataGridViewTextBoxColumn oper;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn ExpireDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.ComboBox cmbChannel;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.TextBox txtbQueryChannal;

        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Used as the window caption in frmMain_Load.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // Get all Title attributes on this assembly
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                // If there is at least one Title attribute
                if (attributes.Length > 0)
                {
                    // Select the first one
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // If it is not an empty string, return it
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                // If there was no Title attribute, or if the Title attribute was the empty string, return the .exe name
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Copies the device type text into the status strip, then sets the transfer mode and the
        /// format list from ClsGlobal.defaultSystemNo. It also rewrites entry 4 of cmbBillType, so
        /// cmbBillType must hold at least five items.
        /// </summary>
        private void showPDAType()
        {
            tsslPDType.Text = cmbPDType.Text;
            // Any of the four WIFI system numbers sets COMMUType to "WIFI" and always shows both
            // Start and Stop.
            if (ClsGlobal.defaultSystemNo.Equals("WIFI") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFI") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT_LINUX"))
            {
                btnStart.Visible = true;
                btnStop.Visible = true;
                ClsGlobal.COMMUType = "WIFI";
                lblwireless.Text = "WIFI传输";
            }
            else
            {
                // Every other system number uses "433M". Only "9800" hides Start/Stop and blanks
                // the wireless label. For example, "8800" would show both buttons with the
                // wireless label.
                btnStart.Visible = !ClsGlobal.defaultSystemNo.Equals("9800");
                btnStop.Visible = !ClsGlobal.defaultSystemNo.Equals("9800");

                ClsGlobal.COMMUType = "433M";
                lblwireless.Text = ClsGlobal.defaultSystemNo.Equals("9800") ? string.Empty : "无线传输";
            }

            // The old index is saved before the list changes so it can be checked against the new
            // item count at the end.
            int iSelectedIndex = cmbFormatType.SelectedIndex;
            //CLear Format Items When "ab-9800"
            if (ClsGlobal.defaultSystemNo.Equals("9800"))
            {
                // Removes items from the end down to index 1, so only item 0 is left. Counting
                // down keeps the lower indices valid; with 5 items it removes 4, 3, 2 and then 1.
                for (int i = cmbFormatType.Items.Count - 1; i > 0; i--)
                    cmbFormatType.Items.RemoveAt(i);
                cmbBillType.Items[4] = "无线枪";
            }
            else
            {
                //Add Format Items Other "ab-9800"
                if (cmbFormatType.Items.Count < cmbFormatTypebakup.Items.Count)
                {
                    for (int i = 1; i < cmbFormatTypebakup.Items.Count; i++)
                        cmbFormatType.Items.Add(cmbFormatTypebakup.Items[i].ToString());
                }
                cmbBillType.Items[4] = "其他操作";
            }
            // If the trimmed list no longer holds the old selection, for example index 3 with one
            // item left, it falls back to item 0. A selection that is still in range is kept.
            if (iSelectedIndex >= cmbFormatType.Items.Count)
            {
                cmbFormatType.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// The order of the steps matters. Globals from resources decide the soft type, which
        /// decides the device list, the registration path and whether the update check in
        /// timerSQL_Tick runs at all.
        /// </summary>
        private void frmMain_Load(object sender, EventArgs e)
        {
            // Set before any later call into ClsWEIXINRunURL, such as checkNewProgram in
            // timerSQL_Tick.
            Control.DORREVIK.ClsWEIXINRunURL.wechat_accessurl = "http://203.0.113.10/invoice/";
            // System number, customer and free flag come from embedded resources, and showPDAType
            // and every edition check below read them.
            ClsGlobal.defaultSystemNo = ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = ImgResources.rsSystemCustomer;
            // The comparison ignores case through ToUpper, so "y" and "Y" both mark a free build.
            ClsGlobal.isFreeVer = ImgResources.isFreeVer.ToUpper().Equals("Y");
            ClsGlobal.defaultSofttype = 0;
            // Soft type mapping: free with customer "AB" gives 4, free with "ABCF1" gives 0, any
            // other free customer gives 1, and a non-free build gives 2.
            if (ClsGlobal.isFreeVer)
            {
                if(ClsGlobal.defaultCustomer.Equals("AB"))
                    ClsGlobal.defaultSofttype = 4;
                else if (ClsGlobal.defaultCustomer.Equals("ABCF1"))
                    ClsGlobal.defaultSofttype = 0;
                else
                    ClsGlobal.defaultSofttype = 1;
            }
            else
                ClsGlobal.defaultSofttype = 2;

            // Soft type 0 hides the update button. timerSQL_Tick also runs its update check only
            // when the soft type is above 0.
            if (ClsGlobal.defaultSofttype == 0)
            {
                lblShowNewProgram.Visible = false;
                btnupdateProgram.Visible = false;
            }
            lblShowNewProgram.Visible = false;
            ClsGlobal.appicon = ImgResources.form_Icon;
            notifyIcon1.Icon = ClsGlobal.appicon;

            // The form process helper is created only once, even if this handler runs again.
            if (pClsFormProcess == null)
                pClsFormProcess = new ClsFormProcess2(this, true);

            this.Text = AssemblyTitle;
            // The byte counter runs from 0 to 99, matching the 100-slot array. Serials of -1 mean
            // nothing has been received yet for that position, and 0xFF is the starting package
            // type.
            for (byte i = 0; i < 100; i++)
            {
                psLastSerial[i].cPosID = i;
                psLastSerial[i].nLastSerial = -1;
                psLastSerial[i].nLastQuerySerial = -1;
                psLastSerial[i].returnlen = 0;
                psLastSerial[i].querylen = 0;
                psLastSerial[i].packageType = 0xFF;
                psLastSerial[i].recordcount = 0;
                psLastSerial[i].recordno = -1;
            }

            // The resource culture is set before any localized text is read.
            Resources.Culture = ClsGlobal.AppCultureInfo;
            timerReset.Enabled = false;

            //***************************Create xml config file**************************start
            //创建 Config.Xml
            ClsParameterControl.Freshvalues();
            // Config values are loaded into ClsGlobal before any control reads settings such as
            // isInsertDB or isAutoRunOnStart.
            ClsParameterControl.FreshGlobalValues();
            // The note text stores line breaks as the two characters "/n", which are turned into
            // real CR/LF here.
            lblNote.Text = lblNote.Text.Replace("/n", "\r\n");
            //==================================== 暂时不用SQL 数据库 2014-03-19 ==========================
            tabControl1.TabPages.Remove(tbpg5SQLSetup);
            //***************************Create xml config file**************************end
            toolStripStatusLabel4.Text = "  v" + AssemblyVersion + (ClsGlobal.isFreeVer ? "免费版" : "综合版");
            // Holds whether the program counts as registered. It decides isTest and whether the
            // registration dialog is shown.
            bool resultFlag = false;

            //check register
            resultFlag = false;
            // Free builds for the customers "AB" and "ABCF1" get five device types and their own
            // tab and button images. Other free builds get three generic types. Non-free builds
            // get seven, including the WIFI variants.
            if (ClsGlobal.isFreeVer)
            {
                if (ClsGlobal.defaultCustomer.Equals("AB") || ClsGlobal.defaultCustomer.Equals("ABCF1"))
                {
                    cmbPDType.Items.Clear();
                    cmbPDType.Items.Add("ab-8800");
                    cmbPDType.Items.Add("ab-9800");
                    cmbPDType.Items.Add("ab-9800批号版");
                    cmbPDType.Items.Add("ab-8800WIFI标准版");
                    cmbPDType.Items.Add("ab-8800WIFI超强版");

                    tabControl1.ImageList = imageListTabAB;
                    btnDown.Image = global::BRATENO.Properties.Resources.AB3;
                    btnUp.Image = global::BRATENO.Properties.Resources.AB4;
                    btnStart.Image = global::BRATENO.Properties.Resources.AB1;
                    btnStop.Image = global::BRATENO.Properties.Resources.AB2;
                    rbnSAAS.Visible = false;
                    pnlshow.Visible = false;
                }
                else
                {
                    cmbPDType.Items.Clear();
                    cmbPDType.Items.Add("通用版");
                    cmbPDType.Items.Add("标准版");
                    cmbPDType.Items.Add("加强批号版");

                    tabControl1.ImageList = imageListTab;
                    rbnSAAS.Visible = true;
                    pnlshow.Visible = true;
                }
                resultFlag = true;
            }
            else
            {
                cmbPDType.Items.Clear();
                cmbPDType.Items.Add("通用版");
                cmbPDType.Items.Add("标准版");
                cmbPDType.Items.Add("加强批号版");
                cmbPDType.Items.Add("简化WIFI版");
                cmbPDType.Items.Add("超强WIFI版");
                cmbPDType.Items.Add("加强批号WIFI版");
                cmbPDType.Items.Add("加强批号WIFI版_LINUX");

                tabControl1.ImageList = imageListTab;
                rbnSAAS.Visible = true;
                pnlshow.Visible = false;

                resultFlag = false;
                resultFlag = true;
            }
            
            rbnSAAS.Visible = false;
            // Tabs stay disabled while registration is decided and are enabled again just after,
            // whatever the dialog result.
            tabControl1.Enabled = false;
            if (!resultFlag)
            {
                resultFlag = ClsRegister.checkRegister(string.Empty);
            }
            if (!resultFlag)
            {
                resultFlag = ClsRegisterControl.checkRegister(ClsGlobal.defaultSofttype, string.Empty, string.Empty);
            }
            // Registration dialog results: Cancel ends the process, calling Environment.Exit(0)
            // right after Application.Exit so nothing else in this handler runs. Yes counts as
            // registered. OK, or any other result, leaves the program unregistered.
            if (!resultFlag)
            {
                FrmRegister2 pFrmRegister2 = new FrmRegister2();

                pFrmRegister2.setSofttye(ClsGlobal.defaultSofttype);

                // The main window is hidden while the modal registration dialog is open.
                this.Hide();
                DialogResult d = pFrmRegister2.ShowDialog();
                if (d == DialogResult.Cancel)
                {
                    Application.Exit();
                    Environment.Exit(0);
                }
                else if (d == DialogResult.Yes)
                {
                    resultFlag = true;
                }
                else if (d == DialogResult.OK)
                {
                    resultFlag = false;
                }
            }
            tabControl1.Enabled = true;

            // Unregistered runs are marked as test runs and shown a notice; later code may read
            // isTest.
            isTest = !resultFlag;

            if (isTest)
            {
                ShowInfo("未注册!");
            }
            // Port list and saved settings are filled before setStateMode(false) disables the
            // controls that need a running receiver.
            FillComPort();
            resetsetup();
            //***************************disable control**************************start
            setStateMode(false);
            //***************************disable control**************************end

            //***************************class init**************************start
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();

            //***************************class init**************************end

            dtpFrom.Value = DateTime.Now;
            // Both date filters start at the current date and time.
            dtpTo.Value = DateTime.Now;

            // A default branch is chosen only when none was restored from settings.
            if (cmbbranchno.Text.Length == 0) cmbbranchno.SelectedIndex = 0;
            // Format, bill type and use flag start at their first entries. showPDAType then reads
            // this format index when it checks the range against the rebuilt list.
            cmbFormatType.SelectedIndex = 0;
            cmbBillType.SelectedIndex = 0;
            cmbUseFlag.SelectedIndex = 0;
            showPDAType();
            // Writing saved data is offered only when database insert is turned on in the
            // settings.
            btnSaveWrite.Enabled = ClsGlobal.isInsertDB;
            // The handlers are called directly with null arguments so their side effects match the
            // current control state without a user click.
            cmbPDType_SelectedIndexChanged(null, null);
            rdnWindows_CheckedChanged(null, null);

            // timer1 is started here once setup is done.
            timer1.Enabled = true;

            // Outgoing files go to a File subfolder of the config directory.
            ClsGlobal.ssFileSendDir = ClsGlobal.xmlConfigPath + "\\File";
            // SQL mode hands the update check and database connection to timerSQL so the form can
            // show first. File mode fills the bill and channel lists straight away.
            if (rbnSQL.Checked)
            {
                ShowInfo("正在打开数据库连接...");
                timerSQL.Enabled = true;
            }
            else
            {
                FillBill();
                FillChannel();
            }


            // Auto-start is armed only when the Start button is visible; timerAuto_Tick still
            // checks isAutoRunOnStart.
            if (btnStart.Visible)
                timerAuto.Enabled = true;

        }

        /// <summary>
        /// Fires once: the timer turns itself off first, then starts receiving only if the auto-run
        /// setting is on.
        /// </summary>
        private void timerAuto_Tick(object sender, EventArgs e)
        {
            timerAuto.Enabled = false;
            if (ClsGlobal.isAutoRunOnStart)
            {
                btnStart_Click(null, null);
            }
        }

        /// <summary>
        /// Handles a reset tick by running the same Stop and Start handlers the buttons use, with a
        /// null sender.
        /// </summary>
        private void timerReset_Tick(object sender, EventArgs e)
        {
            // 每小时内部重开一次接收器：停止再开始（sender 为 null，界面状态不变）
            btnStop_Click(null, null);
            // Stop runs first so Start begins from a stopped state.
            btnStart_Click(null, null);
        }

        /// <summary>
        /// Fires once. It checks for a newer build, then opens the database, and if that fails it
        /// offers the connection dialog and tries once more.
        /// </summary>
        private void timerSQL_Tick(object sender, EventArgs e)
        {
            timerSQL.Enabled = false;
            // The update check is skipped for soft type 0. This if has no braces and governs only
            // the if on the next line.
            if (ClsGlobal.defaultSofttype > 0)
            if (ClsWEIXINRunURL.checkNewProgram(toolStripStatusLabel3, ClsGlobal.defaultSofttype, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()))
            {
                lblShowNewProgram.Visible = true;
                ShowInfo("后台程序有更新，请到系统设置界面更新");
                // Only the "AB" and "ABCF1" customers are asked to update now. If they confirm,
                // button1_Click runs and the handler returns before any database connection is
                // attempted.
                if (ClsGlobal.defaultCustomer.Equals("AB") || ClsGlobal.defaultCustomer.Equals("ABCF1"))
                {
                    if (ClsFormInfo.ShowConfirm(this, "有新版程序，您确定现在要更新吗？") == DialogResult.OK)
                    {
                        button1_Click(null, null);
                        return;
                    }
                }
            }

            // On failure the connection dialog opens. Only an OK result copies its values into the
            // setup controls, but the second openconnect runs either way.
            bool bFlag = openconnect();
            if (!bFlag)
            {
                ShowInfo("自动打开数据库接口设置窗口");
                FrmDBConnect2 pFrmDBConnect2 = new FrmDBConnect2();

                DialogResult d = pFrmDBConnect2.ShowDialog();
                if (d == DialogResult.OK) ClsMainTransfer.setDBConnect(pFrmDBConnect2, rdnWindows, cmbDBname, txtbServer, txtbPass, txtbUser, rdnMySQL, rdnMSSQL, rdnOracle);
                bFlag = openconnect();
                // After a second failure the user is sent to tab index 3 and the stock list is not
                // filled. After success they also go to tab index 3 to finish and save the setup.
                if (!bFlag)
                {
                    ShowInfo("打开数据库连接失败，请在系统设置检查数据库连接设置！");
                    ClsFormInfo.ShowError(this, "打开数据库连接失败，请在系统设置检查数据库连接设置！");
                    tabControl1.SelectedIndex = 3;
                    return;
                }
                else
                {
                    ShowInfo("设置成功，连接数据库成功.");
                    ClsFormInfo.ShowInformation(this, "请到系统设置继续设置，并点击左下角的“保存”按钮，完成设置！");
                    tabControl1.SelectedIndex = 3;
                }
            }

            // The stock list is filled only when a global connection object exists.
            if (ClsGlobal.objDataConnect != null)
            {
                FillSTOCK();
            }

        }

        /// <summary>
        /// Rebuilds the bill number list for the selected bill type, with a placeholder first item
        /// meaning all bills, and keeps the earlier choice if it is still listed.
        /// </summary>
        private void FillBill()
        {
            DataTable dt;
            // The bill type index is shifted down by one, so the first bill type entry passes -1.
            // The second argument is the inverse of isInsertDB.
            dt = objOPJointControl.getBillNos(cmbBillType.SelectedIndex-1, !ClsGlobal.isInsertDB);
            ComboBox c0 = cmbBillNo;
            string oldText = c0.Text.Trim();
            c0.Items.Clear();
            c0.Items.Add("全部单号");
            if (dt != null)
            {
                string st1;
                foreach (DataRow rod in dt.Rows)
                {
                    st1 = rod[0].ToString().Trim();
                    c0.Items.Add(st1);
                }
            }
            // An empty earlier text is treated as the placeholder, so the list starts on the
            // all-bills item.
            if (string.Compare(oldText, "") == 0) oldText = "全部单号";
            // IndexOf returns -1 when the old number is gone, for example "B001" no longer
            // returned. That clears the selection, and the next line then moves it to the
            // placeholder.
            c0.SelectedIndex = c0.Items.IndexOf(oldText);
            if (c0.SelectedIndex == -1) c0.SelectedIndex = 0;
        }

        /// <summary>
        /// Rebuilds the channel list with an empty first item, using the same bill type shift and
        /// isInsertDB inverse as FillBill.
        /// </summary>
        private void FillChannel()
        {
            DataTable dt;
            dt = objOPJointControl.getChannels(cmbBillType.SelectedIndex-1, !ClsGlobal.isInsertDB);
            ComboBox c0 = cmbChannel;
            string oldText = c0.Text.Trim();
            c0.Items.Clear();
            c0.Items.Add("");
            if (dt != null)
            {
                string st1;
                foreach (DataRow rod in dt.Rows)
                {
                    st1 = rod[0].ToString().Trim();
                    c0.Items.Add(st1);
                }
            }
            // The old text is put back directly rather than looked up, so there is no fallback to
            // the first item.
            c0.Text = oldText;
        }

        /// <summary>
        /// Rebuilds the branch list from the stock query, one "code~cname" item per row. For
        /// example, code "01" with name "Main" becomes "01~Main".
        /// </summary>
        private void FillSTOCK()
        {
            DataTable dt;
            dt = objOPJointControl.getSTOCK(!ClsGlobal.isInsertDB);
            ComboBox c0 = cmbbranchno;
            string oldText = c0.Text.Trim();
            c0.Items.Clear();
            if (dt != null)
            {
                string st1;
                foreach (DataRow rod in dt.Rows)
                {
                    st1 = rod["code"].ToString().Trim() + "~" + rod["cname"].ToString().Trim();
                    c0.Items.Add(st1);
                }
            }
            // When the query gives no rows or null, a fixed default branch is added, so index 0
            // always exists for the fallback below.
            if (c0.Items.Count == 0) c0.Items.Add("00~总部仓库");
            // The earlier branch text is restored if it is still listed; otherwise the first
            // branch is selected.
            c0.SelectedIndex = c0.Items.IndexOf(oldText);
            if (c0.SelectedIndex == -1) c0.SelectedIndex = 0;
        }
    }
}
