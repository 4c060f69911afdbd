/*
 * Windows Forms main window that prepares the transfer program at start-up and builds database
 * connection strings from its setup controls. On load it copies resource settings into the shared
 * static ClsGlobal fields, derives a software type from the free-version flag and customer code,
 * and fills the device-model list. It then runs the registration checks, possibly through a modal
 * register dialog, and fills the branch, port and bill lists. When the SQL receiver option is
 * checked, the database connection is opened on a later timerSQL tick rather than inside Load.
 * Most methods read or write ClsGlobal, so values set early in Load decide what later steps see.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;


using System.Drawing;

using System.ComponentModel;
using DBAccess.EAI;

namespace Boundary.DORREVIK
{
    public partial class frmMainSAAS : Form
    {
        private Control.DORREVIK.ClsJointFileOPControl objJointFileOPControl = new Control.DORREVIK.ClsJointFileOPControl();
        private Control.DORREVIK.ClsDataOPJointControl objOPJointControl = new Control.DORREVIK.ClsDataOPJointControl();
        /// <summary>
        /// Holds 100 per-device tracking entries. frmMain_Load gives each entry its own index as
        /// cPosID, sets both serial fields and recordno to -1 and zeroes the lengths and record
        /// count.
        /// </summary>
        private sLastSerial[] psLastSerial = new sLastSerial[100];
        private int m_nStartFlag = 0; //用于标记起始位置
        private int m_nEndFlag = 0;
        private int m_nIdle;
        private int m_nFlag;
        private AboutUS pAboutWMS;
        private const int ReadLength = 1024;
        private Boundary.EAI.ClsFormProcess2 pClsFormProcess;
        private const int USBDATALength = 52;
        private Control.DORREVIK.ClsDataQueryControl objDataQueryControl = new Control.DORREVIK.ClsDataQueryControl();
        private bool threadrunflag = false;
        private int languagetype = 0;
        private int receivetype = 0;
        private int insertcount = 0;
        /// <summary>
        /// Set in frmMain_Load to true when none of the registration paths succeeded; a status
        /// message is shown in that case.
        /// </summary>
        private bool isTest = false;
        private int errorinsertcount = 0;
        private bool closesystemnoquestion = false;
        private System.Threading.Thread threadListen = null;
        private Control.DORREVIK.ClsWIFIControl objWCEFileWIFIControl = new Control.DORREVIK.ClsWIFIControl();
        private bool hasConnected = false;
        private string dbffilename = string.Empty;
        private Control.DORREVIK.clsSaveData objDBFData = new Control.DORREVIK.clsSaveData();
        private int savecount = 0;
        private int oldsavecount = 0;
        private Control.DORREVIK.ClsWIFITCPControl iocp = null;
        private System.Data.DataTable dtSaveData;
        private string select_branch_no;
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
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlagText;
        private System.Windows.Forms.DataGridViewTextBoxColumn Memo;
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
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
        private System.Windows.Forms.ComboBox cmbdefaultComPort;
        private System.Windows.Forms.Label label19;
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
        private System.Windows.Forms.CheckBox ckbShowInprice;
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
        private System.Windows.Forms.Label lblWIFISetup;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Label lblwireless;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.CheckBox ckbisOutputCursorKey;
        private System.Windows.Forms.GroupBox gpbCursor;
        private System.Windows.Forms.ComboBox cmbBarcodeSeparateNum;
        private System.Windows.Forms.ComboBox cmbBarcodeBetweenSeparateNum;
        private System.Windows.Forms.ComboBox cmbBarcodeBetweenSeparate;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.ComboBox cmbBarcodeSeparate;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.RadioButton rdnBarcode;
        private System.Windows.Forms.RadioButton rdnBarcodeNum;
        private System.Windows.Forms.ComboBox cmbSeparateChar;
        private System.Windows.Forms.GroupBox gpbWIFI;
        private System.Windows.Forms.Button btnUSBwifi;
        private System.Windows.Forms.Button btnUSB;
        private System.Windows.Forms.PictureBox pictureBox3;
        private System.Windows.Forms.Button btnBarcodewifi;
        private System.Windows.Forms.ComboBox cmbWIFIWlan;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.TextBox txtbwifipass;
        private System.Windows.Forms.Button btnBarcode;
        private System.Windows.Forms.ComboBox cmbIP;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.TextBox txtbPort;
        private System.Windows.Forms.Label lblinfo4;

        public frmMainSAAS()
        {
            this.InitializeComponent();
        }

        public string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Used as the window caption. A missing AssemblyTitle attribute and an empty title both
        /// fall through to the assembly file name without its extension.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] customAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                if (customAttributes.Length > 0)
                {
                    System.Reflection.AssemblyTitleAttribute assemblyTitleAttribute = (System.Reflection.AssemblyTitleAttribute)customAttributes[0];
                    if (!(assemblyTitleAttribute.Title == ""))
                    {
                        return assemblyTitleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Shows the chosen device model in the status bar and sets the shared COMMUType from
        /// ClsGlobal.defaultSystemNo. It must run after defaultSystemNo is assigned, which
        /// frmMain_Load does first.
        /// </summary>
        private void showPDAType()
        {


            tsslPDType.Text = cmbPDType.Text;
            // The three WIFI ids and the SAAS id all give COMMUType "WIFI", with Start and Stop
            // shown.
            if (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI") || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("SUPERWIFI") || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT") || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals(DBAccess.EAI.ClsGlobal.defaultSystemNoSAAS))
            {
                this.btnStart.Visible = true;
                this.btnStop.Visible = true;
                DBAccess.EAI.ClsGlobal.COMMUType = "WIFI";
                lblwireless.Text = "WIFI传输";
            }
            else
            {
                // Any other id gives "433M". For example, "9800" hides Start and Stop and blanks
                // the label, while a non-WIFI id such as "8800" shows both buttons and the
                // wireless-transfer label.
                this.btnStart.Visible = !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800");
                this.btnStop.Visible = !DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800");
                DBAccess.EAI.ClsGlobal.COMMUType = "433M";
                lblwireless.Text = DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("9800") ? "" : "无线传输";
            }


            int i = cmbFormatType.SelectedIndex;
            if (i < cmbFormatType.Items.Count)
            {
            }
            else
            {
                cmbFormatType.SelectedIndex = 0;
            }


        }



        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_Load(object sender, System.EventArgs e)
        {
            Control.DORREVIK.ClsWEIXINRunURL.wechat_accessurl = "http://203.0.113.10:8080/invoice/";
            // The shared globals are assigned before anything else. The software type, the
            // registration checks and showPDAType all read them later in this method.
            DBAccess.EAI.ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            DBAccess.EAI.ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            DBAccess.EAI.ClsGlobal.isFreeVer = BRATENO.Properties.ImgResources.isFreeVer.ToUpper().Equals("Y");

            // Derives the software type that is passed to the registration check and the register
            // dialog. A free build gives 4 for customer "AB", 0 for "ABCF1" and 1 for any other
            // customer. A non-free build always gives 2.
            DBAccess.EAI.ClsGlobal.defaultSofttype = 0;
            if (DBAccess.EAI.ClsGlobal.isFreeVer)
            {
                if (DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("AB"))
                    DBAccess.EAI.ClsGlobal.defaultSofttype = 4;
                else if (DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("ABCF1"))
                    DBAccess.EAI.ClsGlobal.defaultSofttype = 0;
                else
                    DBAccess.EAI.ClsGlobal.defaultSofttype = 1;
            }

            else
                DBAccess.EAI.ClsGlobal.defaultSofttype = 2;
            // Software type 0 also hides the program-update button. The new-program label is
            // hidden just below whatever the type is.
            if (DBAccess.EAI.ClsGlobal.defaultSofttype == 0)
            {
                lblShowNewProgram.Visible = false;
                btnupdateProgram.Visible = false;
            }
            lblShowNewProgram.Visible = false;
            DBAccess.EAI.ClsGlobal.appicon = BRATENO.Properties.ImgResources.form_Icon;
            this.notifyIcon1.Icon = DBAccess.EAI.ClsGlobal.appicon;
            // The form-process helper is created only once, even if Load runs again.
            if (this.pClsFormProcess == null)
            {
                this.pClsFormProcess = new Boundary.EAI.ClsFormProcess2(this, true);
            }
            base.Text = AssemblyTitle;
            // Resets all 100 tracking entries. The index fits in a byte because it stops at 99,
            // and packageType starts at 0xFF.
            int i = 0;
            bool flag;
            while (true)
            {
                flag = i < 100;
                if (!flag)
                {
                    break;
                }
                this.psLastSerial[i].cPosID = (byte)i;
                psLastSerial[i].nLastSerial = -1;
                psLastSerial[i].nLastQuerySerial = -1;
                psLastSerial[i].returnlen = 0;
                psLastSerial[i].querylen = 0;
                psLastSerial[i].packageType = 0xFF;
                psLastSerial[i].recordcount = 0;
                psLastSerial[i].recordno = -1;
                i++;
            }
            // The resource culture is set here so later lookups of localized resources use the
            // application's culture.
            BRATENO.Properties.Resources.Culture = DBAccess.EAI.ClsGlobal.AppCultureInfo;
            this.timerReset.Enabled = false;
            // Parameter and global values are refreshed before the controls below are filled and
            // showPDAType reads ClsGlobal.
            Control.DORREVIK.ClsParameterControl.Freshvalues();
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();

            // Turns each literal "/n" in the designer text into a real CRLF, so the note label can
            // show several lines.
            lblNote.Text = lblNote.Text.Replace("/n", "\r\n");
            // Both pages are only taken off the tab strip. Their controls remain fields of this
            // form: getDBcon still reads the database fields, and setStateMode still toggles
            // tbpg5SQLSetup.
            tabControl1.TabPages.Remove(tbpg5SQLSetup);
            tabControl1.TabPages.Remove(tbpg2Query);
            this.toolStripStatusLabel4.Text = "  v" + this.AssemblyVersion;
            // flag starts as the registration result. A free build sets it true, so no check is
            // made unless the resources require registration; a non-free build starts false.
            flag = false;
            if (DBAccess.EAI.ClsGlobal.isFreeVer)
            {
                // The "AB" and "ABCF1" customers get five AB device models and the AB image lists,
                // with the SAAS option and pnlshow hidden. Other free customers get three generic
                // models and keep the default image lists.
                if (DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("AB") || DBAccess.EAI.ClsGlobal.defaultCustomer.Equals("ABCF1"))
                {
                    cmbPDType.Items.Clear();
                    cmbPDType.Items.Add("ab-8800");
                    cmbPDType.Items.Add("ab-9800");
                    cmbPDType.Items.Add("ab-9800批号版");
                    cmbPDType.Items.Add("ab-8800WIFI标准版");
                    cmbPDType.Items.Add("ab-8800WIFI超强版");
                    this.tabControl1.ImageList = this.imageListTabAB;
                    this.btnDown.ImageList = this.imageListButtonAB;
                    this.btnUp.ImageList = this.imageListButtonAB;
                    this.btnStart.ImageList = this.imageListButtonAB;
                    this.btnStop.ImageList = this.imageListButtonAB;

                    this.rbnSAAS.Visible = false;
                    this.pnlshow.Visible = false;
                }
                else
                {
                    cmbPDType.Items.Clear();
                    cmbPDType.Items.Add("通用版");
                    cmbPDType.Items.Add("标准版");
                    cmbPDType.Items.Add("加强批号版");
                    this.rbnSAAS.Visible = true;
                    this.pnlshow.Visible = true;
                }
                flag = true;
            }
            else
            {
                // A non-free build lists five models, including the WIFI and SAAS8 entries, and
                // uses the standard image lists.
                cmbPDType.Items.Clear();
                cmbPDType.Items.Add("通用版");
                cmbPDType.Items.Add("标准版");
                cmbPDType.Items.Add("加强批号版");
                cmbPDType.Items.Add("标准WIFI版");
                cmbPDType.Items.Add("SAAS8");
                this.tabControl1.ImageList = this.imageListTab;
                this.btnDown.ImageList = this.imageListButton;
                this.btnUp.ImageList = this.imageListButton;
                this.btnStart.ImageList = this.imageListButton;
                this.btnStop.ImageList = this.imageListButton;

                this.rbnSAAS.Visible = true;
                this.pnlshow.Visible = false;
                flag = false;
            }
            // The SAAS radio button ends up hidden in every branch above, whatever each branch
            // set.
            this.rbnSAAS.Visible = false;
       // When the resources say no registration is needed, flag becomes true and every check below
       // is skipped.
       if (!BRATENO.Properties.ImgResources.isNeedReg)

             flag = true;

            // The tabs are disabled while registration is checked and enabled again once the
            // outcome is known.
            this.tabControl1.Enabled = false;
            if (!flag)
            {
                // The two checks run in turn. The second, which takes the software type, runs only
                // when the first returns false.
                flag = ClsRegister.checkRegister(string.Empty);
            }
            if (!flag)
            {
                flag = Control.DORREVIK.ClsRegisterControl.checkRegister(DBAccess.EAI.ClsGlobal.defaultSofttype, string.Empty, string.Empty);
            }
            // Cancel ends the whole process at once, because Environment.Exit stops it instead of
            // letting Load go on. Yes counts as registered. OK or any other result leaves flag
            // false, so the program runs unregistered.
            if (!flag)
            {

                FrmRegister2 frmRegister = new FrmRegister2();
                frmRegister.setSofttye(DBAccess.EAI.ClsGlobal.defaultSofttype);
                // The main form is hidden while the modal register dialog is open.
                this.Hide();
                DialogResult dr = frmRegister.ShowDialog();
                if (dr == DialogResult.Cancel)
                {
                    Application.Exit();
                    Environment.Exit(0);
                } else
                if (dr == DialogResult.Yes)
                {
                    flag = true;
                }
                else
                if (dr == DialogResult.OK)
                {
                    flag = false;
                }
                // Mono 下窗体在 Load 中隐藏后要再显示一次，列表的标题栏才会重画；自动最小化时留给 frmMain_Shown 隐藏
                if (!DBAccess.EAI.ClsGlobal.isAutoRunOnStart) this.Show();
            }
            this.tabControl1.Enabled = true;
            // isTest is true when none of the paths above set flag.
            isTest = !flag;
            if (isTest)
            {
                ShowInfo("未注册!");
            }
            // Ports, setup values and the idle button state are set before the combo defaults and
            // showPDAType, which rely on the filled controls.
            this.FillComPort();
            this.resetsetup();
            this.setStateMode(false);
            DBAccess.EAI.ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            this.dtpFrom.Value = System.DateTime.Now;
            this.dtpTo.Value = System.DateTime.Now;
            if (this.cmbbranchno.Text.Length == 0)
                this.cmbbranchno.SelectedIndex = 0;
            this.cmbFormatType.SelectedIndex = 0;
            this.cmbBillType.SelectedIndex = 0;
            this.cmbUseFlag.SelectedIndex = 0;
            this.showPDAType();
            this.btnSaveWrite.Enabled = DBAccess.EAI.ClsGlobal.isInsertDB;
            // The handlers are called directly with null arguments to apply the current
            // selections. They must therefore not use sender or e.
            this.cmbPDType_SelectedIndexChanged(null, null);
            this.rdnWindows_CheckedChanged(null, null);
            this.timer1.Enabled = true;

             // The file send folder is the config path with "\File" appended.
             DBAccess.EAI.ClsGlobal.ssFileSendDir = DBAccess.EAI.ClsGlobal.xmlConfigPath + "\\File";
             // Opening the connection is left to timerSQL, so it runs on a later tick after Load
             // has returned.
             if (this.rbnSQL.Checked)
             {
                 this.ShowInfo("正在打开数据库连接...");
                 this.timerSQL.Enabled = true;
             }
        
        }





        #region 数据库初始时使用
        /// <summary>
        /// Opens the database once after start-up. If that fails, it asks for connection settings
        /// through FrmDBConnect2, and it ends by refreshing the bill list.
        /// </summary>
        private void timerSQL_Tick(object sender, EventArgs e)
        {
            // The timer turns itself off first, so this handler runs once for each time Load
            // enables it.
            timerSQL.Enabled = false;

            // A set mMySQL flag counts as success even when openconnect returns false.
            if (openconnect() || DBAccess.EAI.ClsGlobal.mMySQL)
            {
                //状态栏提示信息
                toolStripStatusLabel5.Text = "数据库:" + cmbDBname.Text;
            }
            else
            {
 
                    //弹出连接对话框
                    FrmDBConnect2 dbconn =new FrmDBConnect2();
                    System.Windows.Forms.DialogResult fr =   dbconn.ShowDialog();
                    if (fr == System.Windows.Forms.DialogResult.OK)
                    {
                        // The dialog's choices are copied into the setup controls, which
                        // btnDBSetupSave_Click then saves.
                        ClsMainTransfer.setDBConnect(dbconn, rdnWindows, cmbDBname, txtbServer, txtbPass, txtbUser, rdnMySQL, rdnMSSQL, rdnOracle);
                        ShowInfo("Have setup database connect!");
                        this.btnDBSetupSave_Click(null, null);
                        
                        ShowInfo("SQL数据库打开成功!");
                        toolStripStatusLabel5.Text = "数据库:" + cmbDBname.Text;
                    }
                    else
                    {
                        //未打开
                        gpbCom.Enabled = rbnUnReg.Checked == true || (DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("WIFI") || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("SUPERWIFI") || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT")) || DBAccess.EAI.ClsGlobal.defaultSystemNo.Equals(DBAccess.EAI.ClsGlobal.defaultSystemNoSAAS);
                        rbnSQL.Checked = false;
                        rbnSQL.ForeColor = System.Drawing.Color.Red;
                    }

              
            }
            // Runs in every path, so the bill list is refreshed whether or not a connection was
            // made.
            FillBill();

        }
        #endregion



        
        /// <summary>
        /// Rebuilds the bill-number list for the selected bill type. The first entry is always
        /// "全部单号", and the previous selection is kept when it still exists.
        /// </summary>
        private void FillBill()
        {
            // The bill type index is shifted down by one, so index 0 passes -1 and index 2 passes
            // 1. The second argument is the opposite of isInsertDB.
            System.Data.DataTable dataTable = objOPJointControl.getBillNos(cmbBillType.SelectedIndex - 1, !DBAccess.EAI.ClsGlobal.isInsertDB);
            ComboBox comboBox = this.cmbBillNo;
            string oldText = comboBox.Text.Trim();
            comboBox.Items.Clear();
            comboBox.Items.Add("全部单号");
            // A null table leaves only the first entry in the list.
            if (dataTable != null)
            {
                string value;
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    value = dr[0].ToString().Trim();
                    comboBox.Items.Add(value);
                }
            }
            // A blank previous selection is treated as the first entry. A selection that is no
            // longer listed falls back to index 0, which is also that entry.
            if (string.Compare(oldText, "") == 0)
            {
                oldText = "全部单号";
            }
            comboBox.SelectedIndex = comboBox.Items.IndexOf(oldText);
            if (comboBox.SelectedIndex == -1)
            {
                comboBox.SelectedIndex = 0;
            }
        }
      
        
        /// <summary>
        /// Rebuilds the branch list as "code~cname" items. For example, code "01" and cname "Main"
        /// give "01~Main".
        /// </summary>
        private void FillSTOCK()
        {
            System.Data.DataTable dataTable = objOPJointControl.getSTOCK(!DBAccess.EAI.ClsGlobal.isInsertDB);
            ComboBox comboBox = this.cmbbranchno;
            string oldText = comboBox.Text.Trim();
            comboBox.Items.Clear();
            if (dataTable != null)
            {
                string value;
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    value = dr["code"].ToString().Trim() + "~" + dr["cname"].ToString().Trim();
                    comboBox.Items.Add(value);
                }
            }
            // When the query returns nothing or null, a single default item is added, so index 0
            // below is always valid.
            if (comboBox.Items.Count == 0)
                comboBox.Items.Add("00~总部仓库");
            comboBox.SelectedIndex = comboBox.Items.IndexOf(oldText);
            if (comboBox.SelectedIndex == -1)
            {
                comboBox.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Lists the serial ports present now. If the old port is gone, IndexOf gives -1 and the
        /// combo is left with no selection; unlike the other fill methods, there is no fallback.
        /// </summary>
        private void FillComPort()
        {
            string oldText = this.cmbdefaultComPort.Text.Trim();
            this.cmbdefaultComPort.Items.Clear();
            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
            int i = 0;
            while (i < portNames.Length)
            {
                this.cmbdefaultComPort.Items.Add(portNames[i]);
                i++;
            }
            this.cmbdefaultComPort.SelectedIndex = this.cmbdefaultComPort.Items.IndexOf(oldText);
        }
        /// <summary>
        /// isOn true means a transfer is running. Then only Stop is enabled, and the setup pages
        /// are locked so settings cannot change mid-transfer. The progress bar is hidden in both
        /// states.
        /// </summary>
        private void setStateMode(bool isOn)
        {
            btnStart.Enabled = !isOn;
            btnStop.Enabled = isOn;
            btnDown.Enabled = !isOn;
            btnUp.Enabled = !isOn;
            tbpg4Setup.Enabled = !isOn;
            tbpg5SQLSetup.Enabled = !isOn;
            toolStripProgressBar1.Visible = false;



            if (!isOn)
                toolStripStatusLabel3.Text = "ready";
            else
                toolStripStatusLabel3.Text = "start...";
        }

        /// <summary>
        /// Hides the window to the tray icon. The balloon-tip argument is a timeout in
        /// milliseconds.
        /// </summary>
        private void MinimizeForm()
        {
            this.Hide();
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.ShowBalloonTip(30);
        }

        /// <summary>
        /// Same as getDBcon(true), so the chosen database name is included.
        /// </summary>
        public string getDBcon()
        {
            return getDBcon(true);
        }
        /// <summary>
        /// 是否是连接中指定数据库
        /// </summary>
        /// <param name="hasDBName">是否指定数据库</param>
        public string getDBcon(bool hasDBName)
        {
            // Trims the combo text in place, so the visible text changes as well as the returned
            // string.
            cmbDBname.Text = cmbDBname.Text.Trim();

            string strRet = string.Empty;
            string dbname = string.Empty;
            // With hasDBName true, an empty name is replaced by "master" and written back into the
            // combo. With hasDBName false, "master" is used and the combo is not touched.
            if (rdnMSSQL.Checked)
            {
                if (hasDBName)
                {
                    if (cmbDBname.Text.Length == 0)
                        cmbDBname.Text = "master";
                    dbname = cmbDBname.Text;

                }
                else
                {
                    dbname = "master";
                }
                // Windows authentication uses SSPI and sends no password. SQL authentication puts
                // the typed password into the string. For example, server "srv", user "sa" and an
                // empty name with SQL authentication end with "Data Source = srv;User
                // ID=sa;Initial Catalog=master".
                if (rdnWindows.Checked)
                {
                    strRet = "Provider=SQLOLEDB.1;Integrated Security=SSPI;Data Source=" + txtbServer.Text + "; User ID = " + txtbUser.Text + "; Initial Catalog = " + dbname;
                }
                else
                {
                    strRet = "Provider=SQLOLEDB.1;Password=" + txtbPass.Text + ";Persist Security Info=True; Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Initial Catalog=" + dbname;
                }
            }
            // MySQL uses the same name rule with "mysql" as the default. Because the checks are
            // separate ifs, a later checked option would overwrite an earlier result.
            if (rdnMySQL.Checked)
            {
                if (hasDBName)
                {
                    if (cmbDBname.Text.Length == 0)
                        cmbDBname.Text = "mysql";
                    dbname = cmbDBname.Text;
                }
                else
                {
                    dbname = "mysql";
                }
                strRet = "Provider=MySQLProv;Password=" + txtbPass.Text + ";Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Database=" + dbname;
            }

            // Oracle ignores the database name. The provider depends on the process word size,
            // with IntPtr.Size 8 meaning a 64-bit process.
            if (rdnOracle.Checked)
            {
                //选择开发者Oracle连接
                if (IntPtr.Size == 8)
                    strRet = "Provider=OraOLEDB.Oracle.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
                else
                    strRet = "Provider=MSDAORA.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
            }
            // If no database type is checked, the result is an empty string.
            return strRet;
        }

        /// <summary>
        /// Short form used by timerSQL_Tick, which passes false to the overload.
        /// </summary>
        private bool openconnect()
        {
              return openconnect(false);
        }

    }
}
