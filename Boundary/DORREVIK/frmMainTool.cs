/*
 * Main window of the data-transfer tool: it loads startup settings into ClsGlobal, prepares the
 * screen, and connects to the business database. frmMain_Load reads the system number, customer
 * and free-version flag from resources, resets the 100-slot psLastSerial table, removes four tab
 * pages and fills the combo boxes. If rbnSQL is checked it then starts timerSQL. On that later
 * tick the form may check for a newer program, opens the database connection (prompting for
 * settings if it fails), and fills the warehouse and bill lists. getDBcon turns the database setup
 * controls into an OLE DB connection string. Most settings are shared through static ClsGlobal
 * fields, so frmMain_Load must assign them before showPDAType and the fill methods read them.
 */
using DBAccess.EAI;
namespace Boundary.DORREVIK
{
    public partial class frmMainTool : System.Windows.Forms.Form
	{
		private Control.DORREVIK.ClsJointFileOPControl objJointFileOPControl = new Control.DORREVIK.ClsJointFileOPControl();
		/// <summary>
		/// Supplies the bill-number and warehouse tables that FillBill and FillSTOCK turn into
		/// combo box entries.
		/// </summary>
		private Control.DORREVIK.ClsDataOPJointControl objOPJointControl = new Control.DORREVIK.ClsDataOPJointControl();
		private int m_nIdle;
		private int m_nFlag;
		/// <summary>
		/// One slot per position ID from 0 to 99. frmMain_Load resets every slot, so slot i always
		/// holds position i.
		/// </summary>
		private sLastSerial[] psLastSerial = new sLastSerial[100];
        private int m_nStartFlag = 0;
        private int m_nEndFlag = 0;

        Control.DORREVIK.ClsDataQueryControl objDataQueryControl = new Control.DORREVIK.ClsDataQueryControl();
        private AboutUS pAboutWMS;

        private const int ReadLength = 1024;
        private Boundary.EAI.ClsFormProcess2 pClsFormProcess;
        private const int USBDATALength = 52;
        private bool threadrunflag = false;
        int languagetype = 0;

        int receivetype = 0;
        System.Data.DataTable dtSaveData;
        string select_branch_no;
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
        int insertcount = 0;
        bool isTest=false;
        int errorinsertcount = 0;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Timer timerReset;
		private System.Data.OleDb.OleDbConnection oleDbConnection1;
        bool closesystemnoquestion = false;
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
        private System.Windows.Forms.CheckBox ckbisOutputCursorKey;
        private System.Windows.Forms.CheckBox ckbMinProgram;
        private System.Windows.Forms.CheckBox ckbInsertDBScanData;
        private System.Windows.Forms.Button btnSetDBString;
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlagText;
        private System.Windows.Forms.DataGridViewTextBoxColumn Memo;
        private System.Windows.Forms.DataGridViewTextBoxColumn InsertFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataType;
        private System.Windows.Forms.DataGridViewTextBoxColumn DataFlag;
        private System.Windows.Forms.DataGridViewTextBoxColumn sheet_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn cBarcode;
        private System.Windows.Forms.DataGridViewTextBoxColumn item_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn qty;
        private System.Windows.Forms.DataGridViewTextBoxColumn nPrice;
        private System.Windows.Forms.DataGridViewTextBoxColumn pluname;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Discount;
        private System.Windows.Forms.DataGridViewTextBoxColumn OPTime;
        private System.Windows.Forms.DataGridViewTextBoxColumn dtReceive;
        private System.Windows.Forms.DataGridViewTextBoxColumn machine;
        private System.Windows.Forms.DataGridViewTextBoxColumn supcust_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn branch_no_in;
        private System.Windows.Forms.DataGridViewTextBoxColumn oper_id;
        private System.Windows.Forms.DataGridViewTextBoxColumn batch_no;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private System.Windows.Forms.DataGridViewTextBoxColumn ExpireDate;
        private System.Windows.Forms.DataGridViewTextBoxColumn dremark;
        private System.Windows.Forms.DataGridViewTextBoxColumn ID;

        private string dbffilename = string.Empty;

        private Control.DORREVIK.clsSaveData objDBFData = new Control.DORREVIK.clsSaveData();

        private int savecount = 0;

        private int oldsavecount = 0;

        private Control.DORREVIK.ClsWIFITCPControl iocp;

        private System.ComponentModel.IContainer components = null;

        private bool hasConnected = false;
        Control.DORREVIK.ClsWIFIControl objWCEFileWIFIControl = new Control.DORREVIK.ClsWIFIControl();

        private System.Threading.Thread threadListen = null;

        /// <summary>
        /// Designer setup runs first because frmMain_Load and the other methods read and write
        /// these control fields directly.
        /// </summary>
        public frmMainTool()
        {
            InitializeComponent();
        }

        public string AssemblyVersion
        {
            get
            {
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Uses the first AssemblyTitleAttribute if its title is not empty. Otherwise it takes the
        /// assembly's CodeBase file name without the extension, so a path ending in "Tool.exe"
        /// gives "Tool".
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
                if (attributes.Length != 0)
                {
                    System.Reflection.AssemblyTitleAttribute titleAttribute = (System.Reflection.AssemblyTitleAttribute)attributes[0];
                    if (titleAttribute.Title != "")
                        return titleAttribute.Title;
                }
                return System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Makes the screen match ClsGlobal.defaultSystemNo. The three WIFI system numbers set
        /// COMMUType to "WIFI", and every other value sets it to "433M". "9800" also hides Start
        /// and Stop, leaves only the first format type, and renames bill type 4. It can run more
        /// than once, so each branch also undoes what the other one does.
        /// </summary>
        private void showPDAType()
        {
            tsslPDType.Text = cmbPDType.Text;
            if (ClsGlobal.defaultSystemNo.Equals("WIFI") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFI") || ClsGlobal.defaultSystemNo.Equals("SUPERWIFILOT"))
            {
                btnStart.Visible = true;
                btnStop.Visible = true;
                ClsGlobal.COMMUType = "WIFI";
                lblwireless.Text = "WIFI传输";
            }
            else
            {
                bool is9800 = ClsGlobal.defaultSystemNo.Equals("9800");
                btnStart.Visible = !is9800;
                btnStop.Visible = !is9800;
                ClsGlobal.COMMUType = "433M";
                lblwireless.Text = is9800 ? "" : "无线传输";
            }
            // Saved before the list is trimmed or rebuilt, so the check at the end can tell
            // whether the old choice still exists.
            int selectedIndex = cmbFormatType.SelectedIndex;
            if (ClsGlobal.defaultSystemNo.Equals("9800"))
            {
                // Removes items from the end down to index 1, so item 0 is kept and the remaining
                // indexes don't shift during the loop.
                for (int i = cmbFormatType.Items.Count - 1; i > 0; i--)
                    cmbFormatType.Items.RemoveAt(i);
                // cmbBillType must already hold at least five items, or this assignment throws.
                cmbBillType.Items[4] = "无线枪";
            }
            else
            {
                // Rebuilds the full list from cmbFormatTypebakup only when items are missing, so
                // repeated calls in non-9800 mode don't add copies. Copying starts at 1 because
                // item 0 was never removed.
                if (cmbFormatType.Items.Count < cmbFormatTypebakup.Items.Count)
                {
                    for (int i = 1; i < cmbFormatTypebakup.Items.Count; i++)
                        cmbFormatType.Items.Add(cmbFormatTypebakup.Items[i].ToString());
                }
                cmbBillType.Items[4] = "其他操作";
            }
            // Example: index 2 was selected, and the 9800 branch left one item, so 2 >= 1 and the
            // selection goes back to 0.
            if (selectedIndex >= cmbFormatType.Items.Count)
                cmbFormatType.SelectedIndex = 0;
        }

        /// <summary>
        /// Startup order matters here. Resource values go into ClsGlobal first, then come the
        /// serial table, culture, parameters and tab pages. Next the combo boxes and dependent
        /// controls are set up, and last the delayed database connection is started.
        /// </summary>
        private void frmMain_Load(object sender, System.EventArgs e)
        {
            // Sets the base address that ClsWEIXINRunURL.checkNewProgram uses later in
            // timerSQL_Tick.
            Control.DORREVIK.ClsWEIXINRunURL.wechat_accessurl = "http://203.0.113.10:8080/invoice/";
            // These resource values are the only source of the system number and customer code
            // that showPDAType and timerSQL_Tick check later.
            ClsGlobal.defaultSystemNo = BRATENO.Properties.ImgResources.rsSystemNo;
            ClsGlobal.defaultCustomer = BRATENO.Properties.ImgResources.rsSystemCustomer;
            // ToUpper makes both "y" and "Y" mark the free version. Any other value counts as not
            // free.
            ClsGlobal.isFreeVer = BRATENO.Properties.ImgResources.isFreeVer.ToUpper().Equals("Y");
            ClsGlobal.defaultSofttype = 0;
            // Traced mapping: a free build for customer "AB" gets 4, a free build for "ABCF1" gets
            // 0, other free builds get 1, and any non-free build gets 2.
            if (ClsGlobal.isFreeVer)
            {
                if (ClsGlobal.defaultCustomer.Equals("AB"))
                    ClsGlobal.defaultSofttype = 4;
                else if (ClsGlobal.defaultCustomer.Equals("ABCF1"))
                    ClsGlobal.defaultSofttype = 0;
                else
                    ClsGlobal.defaultSofttype = 1;
            }
            else
                ClsGlobal.defaultSofttype = 2;
            // A softtype of 0 also makes timerSQL_Tick skip the new-program check, so the update
            // controls are hidden for that case.
            if (ClsGlobal.defaultSofttype == 0)
            {
                lblShowNewProgram.Visible = false;
                btnupdateProgram.Visible = false;
            }
            lblShowNewProgram.Visible = false;
            ClsGlobal.appicon = BRATENO.Properties.ImgResources.form_Icon;
            notifyIcon1.Icon = ClsGlobal.appicon;
            // Created only once, even if the Load handler runs again.
            if (pClsFormProcess == null)
                pClsFormProcess = new Boundary.EAI.ClsFormProcess2(this, true);
            bool registered;
            // Every one of the 100 slots starts with the same values: -1 for both serial fields
            // and recordno, 0 for the lengths and the record count, and 255 for packageType. The
            // byte cast cannot overflow because i stays below 100.
            for (int i = 0; i < 100; i++)
            {
                psLastSerial[i].cPosID = (byte)i;
                psLastSerial[i].nLastSerial = -1;
                psLastSerial[i].nLastQuerySerial = -1;
                psLastSerial[i].returnlen = 0;
                psLastSerial[i].querylen = 0;
                psLastSerial[i].packageType = 255;
                psLastSerial[i].recordcount = 0;
                psLastSerial[i].recordno = -1;
            }
            // Set before any resource text is read for display, so that text follows
            // ClsGlobal.AppCultureInfo.
            BRATENO.Properties.Resources.Culture = ClsGlobal.AppCultureInfo;
            timerReset.Enabled = false;
            // Parameter and global values are refreshed here, before resetsetup and the ClsGlobal
            // reads further down.
            Control.DORREVIK.ClsParameterControl.Freshvalues();
            Control.DORREVIK.ClsParameterControl.FreshGlobalValues();
            // The label text marks line breaks with the literal "/n", and this turns each one into
            // a real CRLF for display.
            lblNote.Text = lblNote.Text.Replace("/n", "\r\n");
            // 先选中保留的页：Mono 移除当前页后不显示接替它的页
            tabControl1.SelectedTab = tbpg3SaveQuery;
            // Removing a page does not destroy it, so setStateMode can still change tbpg4Setup and
            // tbpg5SQLSetup after they leave the tab control.
            tabControl1.TabPages.Remove(tbpg5SQLSetup);
            tabControl1.TabPages.Remove(tbpg4Setup);
            tabControl1.TabPages.Remove(tbpg2Query);
            tabControl1.TabPages.Remove(tbpg1communication);
            toolStripStatusLabel4.Text = "  v" + AssemblyVersion;
            registered = true;
            rbnSAAS.Visible = false;
            tabControl1.Enabled = false;
            tabControl1.Enabled = true;
            isTest = !registered;
            if (isTest)
            {
                ShowInfo("未注册!");
            }
            // Lists the serial ports present at startup. FillComPort keeps the current choice only
            // if that port still exists.
            FillComPort();
            resetsetup();
            // Starts in the stopped state: Start is enabled, Stop is disabled, and the status
            // shows "ready".
            setStateMode(false);
            // Replaces ClsGlobal.objTempDataConnect with a new SQLite helper each time the form
            // loads.
            ClsGlobal.objTempDataConnect = new ClsSQLiteDataHelper();
            dtpFrom.Value = System.DateTime.Now;
            dtpTo.Value = System.DateTime.Now;
            // Falls back to the first warehouse entry only when nothing is chosen. FillSTOCK
            // rebuilds this list after the database opens.
            if (cmbbranchno.Text.Length == 0)
                cmbbranchno.SelectedIndex = 0;
            // These first-item selections have to come before showPDAType, which reads
            // cmbFormatType.SelectedIndex.
            cmbFormatType.SelectedIndex = 0;
            cmbBillType.SelectedIndex = 0;
            cmbUseFlag.SelectedIndex = 0;
            // Runs after ClsGlobal.defaultSystemNo has been set from resources, so the WIFI, 433M
            // and 9800 choices use the loaded value.
            showPDAType();
            btnSaveWrite.Enabled = ClsGlobal.isInsertDB;
            // The handlers are called directly with null sender and args so that their dependent
            // controls match the loaded settings. This only works while those handlers ignore both
            // arguments.
            cmbPDType_SelectedIndexChanged(null, null);
            rdnWindows_CheckedChanged(null, null);
            timer1.Enabled = true;
            // The file-send folder is the config path plus "\File".
            ClsGlobal.ssFileSendDir = ClsGlobal.xmlConfigPath + "\\File";
            // The database connection is delayed until timerSQL fires, so the form can appear
            // first. Nothing connects unless rbnSQL is checked.
            if (rbnSQL.Checked)
            {
                ShowInfo("正在打开数据库连接...");
                timerSQL.Enabled = true;
            }
        }

        /// <summary>
        /// One-shot handler. It turns off its own timer first, so it cannot fire again while a
        /// confirm box or the connection dialog is open.
        /// </summary>
        private void timerSQL_Tick(object sender, System.EventArgs e)
        {
            timerSQL.Enabled = false;
            // Only softtype 1, 2 or 4 checks for a new program. A free "ABCF1" build has softtype
            // 0, so it only gets the update prompt below when it is not free.
            if (ClsGlobal.defaultSofttype > 0)
            {
                if (Control.DORREVIK.ClsWEIXINRunURL.checkNewProgram(toolStripStatusLabel3, ClsGlobal.defaultSofttype, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    lblShowNewProgram.Visible = true;
                    ShowInfo("后台程序有更新，请到系统设置界面更新");
                    if (ClsGlobal.defaultCustomer.Equals("AB") || ClsGlobal.defaultCustomer.Equals("ABCF1"))
                    {
                        if (Boundary.EAI.ClsFormInfo.ShowConfirm(this, "有新版程序，您确定现在要更新吗？") == System.Windows.Forms.DialogResult.OK)
                        {
                            // Accepting the update returns at once, so no database connection is
                            // opened on this tick.
                            button1_Click(null, null);
                            return;
                        }
                    }
                }
            }
            // If the first attempt fails, the connection dialog opens. Its values are copied into
            // the setup controls only when it returns OK, but the second attempt runs either way.
            bool connected = openconnect();
            if (!connected)
            {
                ShowInfo("自动打开数据库接口设置窗口");
                FrmDBConnect2 frmConnect = new FrmDBConnect2();
                if (frmConnect.ShowDialog() == System.Windows.Forms.DialogResult.OK) ClsMainTransfer.setDBConnect(frmConnect, rdnWindows, cmbDBname, txtbServer, txtbPass, txtbUser, rdnMySQL, rdnMSSQL, rdnOracle);
                connected = openconnect();
                if (!connected)
                {
                    ShowInfo("打开数据库连接失败，请在系统设置检查数据库连接设置！");
                    Boundary.EAI.ClsFormInfo.ShowError(this, "打开数据库连接失败，请在系统设置检查数据库连接设置！");
                    // Selects tab index 3 of the remaining pages and stops before any list is
                    // filled, because there is no usable connection.
                    tabControl1.SelectedIndex = 3;
                    return;
                }
                ShowInfo("设置成功，连接数据库成功.");
                Boundary.EAI.ClsFormInfo.ShowInformation(this, "请到系统设置继续设置，并点击左下角的“保存”按钮，完成设置！");
                tabControl1.SelectedIndex = 3;
            }
            // The warehouse list is filled before the bill list, and only when
            // ClsGlobal.objDataConnect has been created.
            if (ClsGlobal.objDataConnect != null)
            {
                FillSTOCK();
                FillBill();
            }
        }

        /// <summary>
        /// Rebuilds cmbBillNo from the first column of each returned row, with the all-bills entry
        /// always at index 0. It tries to keep the previous choice: if "B7" is selected and still
        /// returned, it stays selected. If it is gone, or the query returns null, index 0 is
        /// selected. When a bill number appears twice, IndexOf matches the first copy.
        /// </summary>
        private void FillBill()
        {
            // The second argument is the opposite of ClsGlobal.isInsertDB. The same flag is passed
            // to getBRTSTOCK.
            System.Data.DataTable dtBills = objOPJointControl.getBRTBillNos(13, !ClsGlobal.isInsertDB);
            System.Windows.Forms.ComboBox combo = cmbBillNo;
            string current = combo.Text.Trim();
            combo.Items.Clear();
            combo.Items.Add("全部单号");
            if (dtBills != null)
            {
                string billNo;
                foreach (System.Data.DataRow row in dtBills.Rows)
                {
                    billNo = row[0].ToString().Trim();
                    combo.Items.Add(billNo);
                }
            }
            // An empty previous choice means the all-bills entry is selected.
            if (string.Compare(current, "") == 0)
                current = "全部单号";
            combo.SelectedIndex = combo.Items.IndexOf(current);
            if (combo.SelectedIndex == -1)
                combo.SelectedIndex = 0;
        }

        /// <summary>
        /// Each row becomes "code~cname", so code "01" and cname "Shop" give "01~Shop". If no rows
        /// come back, or the table is null, the single "00~总部仓库" entry is added so index 0 always
        /// exists. The previous choice is kept if that exact text is still in the list; otherwise
        /// the first entry is selected.
        /// </summary>
        private void FillSTOCK()
        {
            System.Data.DataTable dtStock = objOPJointControl.getBRTSTOCK(!ClsGlobal.isInsertDB);
            System.Windows.Forms.ComboBox combo = cmbbranchno;
            string current = combo.Text.Trim();
            combo.Items.Clear();
            if (dtStock != null)
            {
                string item;
                foreach (System.Data.DataRow row in dtStock.Rows)
                {
                    item = row["code"].ToString().Trim() + "~" + row["cname"].ToString().Trim();
                    combo.Items.Add(item);
                }
            }
            if (combo.Items.Count == 0)
                combo.Items.Add("00~总部仓库");
            combo.SelectedIndex = combo.Items.IndexOf(current);
            if (combo.SelectedIndex == -1)
                combo.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists port names in the order SerialPort.GetPortNames returns them. If the previous port
        /// is gone, IndexOf returns -1 and the box is left with nothing selected.
        /// </summary>
        private void FillComPort()
        {
            string current = cmbdefaultComPort.Text.Trim();
            cmbdefaultComPort.Items.Clear();
            string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
            for (int i = 0; i < portNames.Length; i++)
            {
                cmbdefaultComPort.Items.Add(portNames[i]);
            }
            cmbdefaultComPort.SelectedIndex = cmbdefaultComPort.Items.IndexOf(current);
        }

        /// <summary>
        /// isOn true means a transfer is running. In that state only Stop stays enabled, and Start,
        /// Down, Up and both setup pages are locked. The progress bar is hidden in either state,
        /// and the status text switches between "ready" and "start...".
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
        /// Hides the window and shows the tray icon with a balloon tip. The form object stays alive
        /// and is not closed.
        /// </summary>
        private void MinimizeForm()
        {
            this.Hide();
            notifyIcon1.Visible = true;
            notifyIcon1.ShowBalloonTip(30);
        }

        /// <summary>
        /// Default form that includes the database name from cmbDBname.
        /// </summary>
        public string getDBcon()
        {
            return getDBcon(true);
        }

        /// <summary>
        /// Builds an OLE DB connection string from whichever database-type radio button is checked.
        /// If none is checked, it returns an empty string. The checks are separate ifs, so a later
        /// matching branch would overwrite an earlier one. It always trims cmbDBname.Text. With
        /// hasDBName true and an empty box, it also writes the default database name back into the
        /// box.
        /// </summary>
        public string getDBcon(bool hasDBName)
        {
            cmbDBname.Text = cmbDBname.Text.Trim();
            string connectionString = string.Empty;
            string dbName = string.Empty;
            if (rdnMSSQL.Checked)
            {
                // With hasDBName false, "master" is used without changing the box, so a server can
                // be reached before a database has been chosen.
                if (hasDBName)
                {
                    if (cmbDBname.Text.Length == 0)
                        cmbDBname.Text = "master";
                    dbName = cmbDBname.Text;
                }
                else
                {
                    dbName = "master";
                }
                // rdnWindows chooses integrated security. Otherwise the string uses the password
                // and user from the setup text boxes.
                if (rdnWindows.Checked)
                {
                    connectionString = "Provider=SQLOLEDB.1;Integrated Security=SSPI;Data Source=" + txtbServer.Text + "; User ID = " + txtbUser.Text + "; Initial Catalog = " + dbName;
                }
                else
                {
                    connectionString = "Provider=SQLOLEDB.1;Password=" + txtbPass.Text + ";Persist Security Info=True; Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Initial Catalog=" + dbName;
                }
            }
            // Same pattern as MSSQL, with "mysql" as the default database and the Database keyword
            // instead of Initial Catalog.
            if (rdnMySQL.Checked)
            {
                if (hasDBName)
                {
                    if (cmbDBname.Text.Length == 0)
                        cmbDBname.Text = "mysql";
                    dbName = cmbDBname.Text;
                }
                else
                {
                    dbName = "mysql";
                }
                connectionString = "Provider=MySQLProv;Password=" + txtbPass.Text + ";Data Source = " + txtbServer.Text + ";User ID=" + txtbUser.Text + ";Database=" + dbName;
            }
            // Oracle never uses dbName or cmbDBname. It picks OraOLEDB when IntPtr.Size is 8,
            // which means a 64-bit process, and MSDAORA when it is 4.
            if (rdnOracle.Checked)
            {
                if (System.IntPtr.Size == 8)
                    connectionString = "Provider=OraOLEDB.Oracle.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
                else
                    connectionString = "Provider=MSDAORA.1;Password=" + txtbPass.Text + ";User ID=" + txtbUser.Text + ";Data Source = " + txtbServer.Text + ";Persist Security Info=True";
            }
            return connectionString;
        }

        /// <summary>
        /// Calls the overload with false. timerSQL_Tick relies on this form for both connection
        /// attempts.
        /// </summary>
        private bool openconnect()
        {
            return openconnect(false);
        }
    }
}
