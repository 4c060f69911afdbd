/*
 * Registers this machine's system code with a cloud service and writes the returned registration
 * data to a local key file. On load the system code box is filled from
 * ClsRegisterControl.getMacAddrStr(). The radio buttons pick a software type, which getSofttype
 * turns into an integer; changing the selection shows or hides the agent, model and package
 * fields, and that visibility decides which fields the online register button validates. Both the
 * register button and the register-file button first send the Base64 system code to
 * ClsWEIXINRunURL.get_checkcode and read a ClsMsg reply whose msg value decides what happens next.
 * When another registration window opens this form, setSofttye preselects the type and locks the
 * form to this machine.
 */
using Boundary.EAI;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Control.DORREVIK;
using DBAccess.EAI;
using Newtonsoft.Json;
using Entity.STK;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// 在线注册
    /// </summary>
    public class FrmRegisterOnlineSelf : System.Windows.Forms.Form
    {
        /// <summary>
        /// Holds the system code. It is sent Base64-encoded to the status check, and it is stored
        /// as both regcode and machinecode when registering.
        /// </summary>
        private System.Windows.Forms.TextBox txtbSysCode;
        private System.Windows.Forms.Label label3;
        private System.ComponentModel.IContainer components;

        private MD5cry objMD5cry = new MD5cry();        
        private System.Windows.Forms.TextBox txtbSmsCode;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtbCompany;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtbPhone;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.TextBox textBox6;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbnYSKP;
        private System.Windows.Forms.RadioButton rbnBRT;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtbtrade;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtWeiXin;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtbEmail;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblhint;
        private System.Windows.Forms.RadioButton rbnjion;
        private System.Windows.Forms.RadioButton rbnJionfree;
        private System.Windows.Forms.Label lblAgentName;
        private System.Windows.Forms.TextBox txtbAgentName;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.ImageList imageListWR;
        private System.Windows.Forms.RadioButton rbnBRTPhone;
        private System.Windows.Forms.RadioButton rbnTM;
        private Button button6;
        /// <summary>
        /// Model and package version are required only while their boxes are visible, so any
        /// software type other than 0 needs them.
        /// </summary>
        private TextBox txtbModelNo;
        private Label lblModelNo;
        /// <summary>
        /// The designer pre-fills this box with "supbrt2", so the package version check passes
        /// unless the user clears the box.
        /// </summary>
        private TextBox txtbSoft;
        private Label lblSoft;

        public FrmRegisterOnlineSelf()
        {
            //
            // Windows Form 设计器支持所必需的
            //
            InitializeComponent();
        }

        /// <summary>
        /// 由注册窗口打开：选定软件类型，只为本机在线注册
        /// </summary>
        public void setSofttye(int isofttype)
        {
            // The codes match getSofttype, so a type set here reads back the same. Code 5, or any
            // unlisted value, leaves the current selection unchanged, which is rbnYSKP (type 0)
            // right after construction. Checking a button unchecks the previous one in the group,
            // and that button's CheckedChanged handler updates which fields are shown.
            switch (isofttype)
            {
                case 0: rbnYSKP.Checked = true; break;
                case 1: rbnJionfree.Checked = true; break;
                case 2: rbnjion.Checked = true; break;
                case 3: rbnBRT.Checked = true; break;
                case 4: rbnTM.Checked = true; break;
                case 6: rbnBRTPhone.Checked = true; break;
            }
            this.Text = "在线注册";
            // Hiding the selector and making the system code read-only stop the user from changing
            // the type or registering another machine's code. Hiding button6 removes the
            // register-file action in this mode.
            groupBox1.Visible = false;
            button6.Visible = false;
            txtbSysCode.ReadOnly = true;
        }

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form 设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要使用代码编辑器 
        /// 修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmRegisterOnlineSelf));
            this.txtbSysCode = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtbSmsCode = new System.Windows.Forms.TextBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.txtbCompany = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtbPhone = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.textBox6 = new System.Windows.Forms.TextBox();
            this.button5 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbnTM = new System.Windows.Forms.RadioButton();
            this.rbnBRTPhone = new System.Windows.Forms.RadioButton();
            this.rbnjion = new System.Windows.Forms.RadioButton();
            this.rbnJionfree = new System.Windows.Forms.RadioButton();
            this.rbnYSKP = new System.Windows.Forms.RadioButton();
            this.rbnBRT = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtbtrade = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtWeiXin = new System.Windows.Forms.TextBox();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.label4 = new System.Windows.Forms.Label();
            this.txtbEmail = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.lblhint = new System.Windows.Forms.Label();
            this.button6 = new System.Windows.Forms.Button();
            this.lblAgentName = new System.Windows.Forms.Label();
            this.txtbAgentName = new System.Windows.Forms.TextBox();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.imageListWR = new System.Windows.Forms.ImageList(this.components);
            this.button7 = new System.Windows.Forms.Button();
            this.txtbModelNo = new System.Windows.Forms.TextBox();
            this.lblModelNo = new System.Windows.Forms.Label();
            this.txtbSoft = new System.Windows.Forms.TextBox();
            this.lblSoft = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtbSysCode
            // 
            this.txtbSysCode.Location = new System.Drawing.Point(107, 83);
            this.txtbSysCode.Name = "txtbSysCode";
            this.txtbSysCode.Size = new System.Drawing.Size(264, 21);
            this.txtbSysCode.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(19, 83);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 21);
            this.label3.TabIndex = 4;
            this.label3.Text = "*系 统 码：";
            // 
            // txtbSmsCode
            // 
            this.txtbSmsCode.Location = new System.Drawing.Point(118, 410);
            this.txtbSmsCode.Name = "txtbSmsCode";
            this.txtbSmsCode.Size = new System.Drawing.Size(350, 21);
            this.txtbSmsCode.TabIndex = 7;
            this.txtbSmsCode.Visible = false;
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(12, 410);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(90, 21);
            this.button2.TabIndex = 8;
            this.button2.Text = "产生激活码";
            this.button2.Visible = false;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(19, 114);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(82, 21);
            this.label5.TabIndex = 10;
            this.label5.Text = "*公司名称：";
            // 
            // txtbCompany
            // 
            this.txtbCompany.Location = new System.Drawing.Point(107, 114);
            this.txtbCompany.Name = "txtbCompany";
            this.txtbCompany.Size = new System.Drawing.Size(264, 21);
            this.txtbCompany.TabIndex = 9;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(19, 145);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(82, 21);
            this.label6.TabIndex = 12;
            this.label6.Text = "*手机号码：";
            // 
            // txtbPhone
            // 
            this.txtbPhone.Location = new System.Drawing.Point(107, 145);
            this.txtbPhone.Name = "txtbPhone";
            this.txtbPhone.Size = new System.Drawing.Size(264, 21);
            this.txtbPhone.TabIndex = 11;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(474, 410);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(57, 21);
            this.button3.TabIndex = 13;
            this.button3.Text = "复制";
            this.button3.Visible = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(67, 368);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(131, 23);
            this.button4.TabIndex = 14;
            this.button4.Text = "在线注册";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // textBox6
            // 
            this.textBox6.Location = new System.Drawing.Point(149, 442);
            this.textBox6.Name = "textBox6";
            this.textBox6.Size = new System.Drawing.Size(319, 21);
            this.textBox6.TabIndex = 15;
            this.textBox6.Visible = false;
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(474, 436);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(57, 21);
            this.button5.TabIndex = 16;
            this.button5.Text = "test";
            this.button5.Visible = false;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbnTM);
            this.groupBox1.Controls.Add(this.rbnBRTPhone);
            this.groupBox1.Controls.Add(this.rbnjion);
            this.groupBox1.Controls.Add(this.rbnJionfree);
            this.groupBox1.Controls.Add(this.rbnYSKP);
            this.groupBox1.Controls.Add(this.rbnBRT);
            this.groupBox1.Location = new System.Drawing.Point(13, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(585, 37);
            this.groupBox1.TabIndex = 17;
            this.groupBox1.TabStop = false;
            // 
            // rbnTM
            // 
            this.rbnTM.AutoSize = true;
            this.rbnTM.Location = new System.Drawing.Point(425, 15);
            this.rbnTM.Name = "rbnTM";
            this.rbnTM.Size = new System.Drawing.Size(47, 16);
            this.rbnTM.TabIndex = 5;
            this.rbnTM.TabStop = true;
            this.rbnTM.Text = "天美";
            this.rbnTM.UseVisualStyleBackColor = true;
            // 
            // rbnBRTPhone
            // 
            this.rbnBRTPhone.AutoSize = true;
            this.rbnBRTPhone.Location = new System.Drawing.Point(484, 15);
            this.rbnBRTPhone.Name = "rbnBRTPhone";
            this.rbnBRTPhone.Size = new System.Drawing.Size(95, 16);
            this.rbnBRTPhone.TabIndex = 4;
            this.rbnBRTPhone.TabStop = true;
            this.rbnBRTPhone.Text = "百软通手机版";
            this.rbnBRTPhone.UseVisualStyleBackColor = true;
            // 
            // rbnjion
            // 
            this.rbnjion.AutoSize = true;
            this.rbnjion.Location = new System.Drawing.Point(244, 15);
            this.rbnjion.Name = "rbnjion";
            this.rbnjion.Size = new System.Drawing.Size(95, 16);
            this.rbnjion.TabIndex = 3;
            this.rbnjion.Text = "嵌入式百软通";
            this.rbnjion.UseVisualStyleBackColor = true;
            this.rbnjion.CheckedChanged += new System.EventHandler(this.rbnYSKP_CheckedChanged);
            // 
            // rbnJionfree
            // 
            this.rbnJionfree.AutoSize = true;
            this.rbnJionfree.Location = new System.Drawing.Point(101, 15);
            this.rbnJionfree.Name = "rbnJionfree";
            this.rbnJionfree.Size = new System.Drawing.Size(131, 16);
            this.rbnJionfree.TabIndex = 2;
            this.rbnJionfree.Text = "嵌入式百软通免费版";
            this.rbnJionfree.UseVisualStyleBackColor = true;
            this.rbnJionfree.CheckedChanged += new System.EventHandler(this.rbnYSKP_CheckedChanged);
            // 
            // rbnYSKP
            // 
            this.rbnYSKP.AutoSize = true;
            this.rbnYSKP.Checked = true;
            this.rbnYSKP.Location = new System.Drawing.Point(20, 15);
            this.rbnYSKP.Name = "rbnYSKP";
            this.rbnYSKP.Size = new System.Drawing.Size(71, 16);
            this.rbnYSKP.TabIndex = 1;
            this.rbnYSKP.TabStop = true;
            this.rbnYSKP.Text = "易扫开票";
            this.rbnYSKP.UseVisualStyleBackColor = true;
            this.rbnYSKP.CheckedChanged += new System.EventHandler(this.rbnYSKP_CheckedChanged);
            // 
            // rbnBRT
            // 
            this.rbnBRT.AutoSize = true;
            this.rbnBRT.Location = new System.Drawing.Point(353, 15);
            this.rbnBRT.Name = "rbnBRT";
            this.rbnBRT.Size = new System.Drawing.Size(59, 16);
            this.rbnBRT.TabIndex = 0;
            this.rbnBRT.Text = "百软通";
            this.rbnBRT.UseVisualStyleBackColor = true;
            this.rbnBRT.CheckedChanged += new System.EventHandler(this.rbnYSKP_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(19, 177);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 21);
            this.label1.TabIndex = 19;
            this.label1.Text = "*行业类型：";
            // 
            // txtbtrade
            // 
            this.txtbtrade.Location = new System.Drawing.Point(107, 177);
            this.txtbtrade.Name = "txtbtrade";
            this.txtbtrade.Size = new System.Drawing.Size(264, 21);
            this.txtbtrade.TabIndex = 18;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(19, 207);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 21);
            this.label2.TabIndex = 21;
            this.label2.Text = "注册微信号：";
            // 
            // txtWeiXin
            // 
            this.txtWeiXin.Location = new System.Drawing.Point(107, 207);
            this.txtWeiXin.Name = "txtWeiXin";
            this.txtWeiXin.Size = new System.Drawing.Size(264, 21);
            this.txtWeiXin.TabIndex = 20;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1});
            this.statusStrip1.Location = new System.Drawing.Point(0, 494);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(610, 22);
            this.statusStrip1.TabIndex = 22;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(172, 17);
            this.toolStripStatusLabel1.Text = "                                         ";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(19, 237);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 21);
            this.label4.TabIndex = 24;
            this.label4.Text = " 电子邮箱：";
            // 
            // txtbEmail
            // 
            this.txtbEmail.Location = new System.Drawing.Point(107, 237);
            this.txtbEmail.Name = "txtbEmail";
            this.txtbEmail.Size = new System.Drawing.Size(264, 21);
            this.txtbEmail.TabIndex = 23;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(391, 368);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(131, 23);
            this.button1.TabIndex = 25;
            this.button1.Text = "关闭";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblhint
            // 
            this.lblhint.AutoSize = true;
            this.lblhint.Font = new System.Drawing.Font("宋体", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblhint.ForeColor = System.Drawing.Color.Blue;
            this.lblhint.Location = new System.Drawing.Point(16, 50);
            this.lblhint.Name = "lblhint";
            this.lblhint.Size = new System.Drawing.Size(558, 14);
            this.lblhint.TabIndex = 27;
            this.lblhint.Text = "注意:必须关注微信公众号,并在公众号中发信息\"wx\"或者“微信”取得注册微信号!";
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(229, 368);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(131, 21);
            this.button6.TabIndex = 28;
            this.button6.Text = "产生注册文件";
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // lblAgentName
            // 
            this.lblAgentName.Location = new System.Drawing.Point(19, 264);
            this.lblAgentName.Name = "lblAgentName";
            this.lblAgentName.Size = new System.Drawing.Size(89, 21);
            this.lblAgentName.TabIndex = 31;
            this.lblAgentName.Text = "中间商名称：";
            this.lblAgentName.Visible = false;
            // 
            // txtbAgentName
            // 
            this.txtbAgentName.Location = new System.Drawing.Point(107, 264);
            this.txtbAgentName.Name = "txtbAgentName";
            this.txtbAgentName.Size = new System.Drawing.Size(264, 21);
            this.txtbAgentName.TabIndex = 30;
            this.txtbAgentName.Visible = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "qrcode.jpg");
            // 
            // imageListWR
            // 
            this.imageListWR.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListWR.ImageStream")));
            this.imageListWR.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListWR.Images.SetKeyName(0, "WR2Barcode.jpg");
            // 
            // button7
            // 
            this.button7.BackColor = System.Drawing.Color.Transparent;
            this.button7.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.button7.FlatAppearance.BorderSize = 0;
            this.button7.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button7.ImageIndex = 0;
            this.button7.ImageList = this.imageList1;
            this.button7.Location = new System.Drawing.Point(380, 81);
            this.button7.Margin = new System.Windows.Forms.Padding(0);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(194, 189);
            this.button7.TabIndex = 32;
            this.button7.UseVisualStyleBackColor = false;
            // 
            // txtbModelNo
            // 
            this.txtbModelNo.Location = new System.Drawing.Point(107, 295);
            this.txtbModelNo.Name = "txtbModelNo";
            this.txtbModelNo.Size = new System.Drawing.Size(264, 21);
            this.txtbModelNo.TabIndex = 33;
            this.txtbModelNo.Visible = false;
            // 
            // lblModelNo
            // 
            this.lblModelNo.Location = new System.Drawing.Point(19, 295);
            this.lblModelNo.Name = "lblModelNo";
            this.lblModelNo.Size = new System.Drawing.Size(89, 21);
            this.lblModelNo.TabIndex = 34;
            this.lblModelNo.Text = "*型号：";
            this.lblModelNo.Visible = false;
            // 
            // txtbSoft
            // 
            this.txtbSoft.Location = new System.Drawing.Point(107, 322);
            this.txtbSoft.Name = "txtbSoft";
            this.txtbSoft.Size = new System.Drawing.Size(264, 21);
            this.txtbSoft.TabIndex = 35;
            this.txtbSoft.Text = "supbrt2";
            this.txtbSoft.Visible = false;
            // 
            // lblSoft
            // 
            this.lblSoft.Location = new System.Drawing.Point(19, 322);
            this.lblSoft.Name = "lblSoft";
            this.lblSoft.Size = new System.Drawing.Size(89, 21);
            this.lblSoft.TabIndex = 36;
            this.lblSoft.Text = "*打包版本：";
            this.lblSoft.Visible = false;
            // 
            // FrmRegisterOnlineSelf
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(610, 516);
            this.Controls.Add(this.txtbSoft);
            this.Controls.Add(this.lblSoft);
            this.Controls.Add(this.txtbModelNo);
            this.Controls.Add(this.lblModelNo);
            this.Controls.Add(this.txtWeiXin);
            this.Controls.Add(this.txtbAgentName);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.lblAgentName);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.lblhint);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtbEmail);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtbtrade);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.textBox6);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtbPhone);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtbCompany);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.txtbSmsCode);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtbSysCode);
            this.Name = "FrmRegisterOnlineSelf";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "内部用在线注册";
            this.Load += new System.EventHandler(this.FrmEncrypt_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        
        }
        #endregion        

        #region 事件
        /// <summary>
        /// 窗口加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmEncrypt_Load(object sender, EventArgs e)
        {
            // Fills the system code from this machine. In setSofttye mode the box is read-only, so
            // this value is what gets sent.
            txtbSysCode.Text = ClsRegisterControl.getMacAddrStr();
        }

        /// <summary>
        /// 参数加密
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button2_Click(object sender, System.EventArgs e)
        {
            //检验
            if (this.txtbCompany.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "公司名必须输入!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.txtbCompany.Focus();
                return;
            }
            if (this.txtbPhone.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "手机号必须输入!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.txtbPhone.Focus();
                return;
            }
            // The else-if makes no difference here, because every failed check returns before the
            // next one runs.
            if (this.txtWeiXin.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "微信号必须输入!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.txtWeiXin.Focus();
                return;
            }
            else if (this.txtbtrade.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "行业必须输入!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                this.txtbtrade.Focus();
                return;
            }
            //执行计算
            string str = this.txtbSysCode.Text.Trim() + this.txtbCompany.Text.Trim() + this.txtbPhone.Text.Trim() + "brt";
            // The default string is systemcode+company+phone+"brt". For example, "A", "B" and "1"
            // give "AB1brt". Type 0 (易扫开票) instead appends trade, WeChat ID and "INVOICE". The MD5
            // hash of the string goes into the hidden activation-code box.
            if (this.rbnYSKP.Checked)
                str = this.txtbSysCode.Text.Trim() + this.txtbCompany.Text.Trim() + this.txtbPhone.Text.Trim() + this.txtbtrade.Text.Trim() + this.txtWeiXin.Text.Trim() + "INVOICE";
            this.txtbSmsCode.Text = ClsEncryption.StringToMD5Hash(str);
        }

        /// <summary>
        /// 复制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button3_Click(object sender, System.EventArgs e)
        {
            // Copies to the clipboard only when a code has been generated, so an empty box leaves
            // the clipboard unchanged.
            if (this.txtbSmsCode.Text.Length > 0)
                System.Windows.Forms.Clipboard.SetDataObject(this.txtbSmsCode.Text);
        }

        private void ShowInfo(string info)
        {
            this.toolStripStatusLabel1.Text = info;
        }

        /// <summary>
        /// 获取选择软件类型
        /// </summary>
        /// <returns></returns>
        private int getSofttype()
        {
            // Checks the buttons in order, and a later match overwrites an earlier one. If none is
            // checked, the result stays 0. Value 5 is never produced.
            int softtype = 0;
            if (this.rbnYSKP.Checked)
                softtype = 0;
            if (this.rbnJionfree.Checked) //2014-08-09 添加免费嵌入式版
                softtype = 1;
            if (this.rbnjion.Checked)
                softtype = 2;    
            if (this.rbnBRT.Checked)
                softtype = 3;
            if (this.rbnTM.Checked)
                softtype = 4;
            if (this.rbnBRTPhone.Checked)
                softtype = 6;
            return softtype;
        }

        /// <summary>
        /// 在线注册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button4_Click(object sender, System.EventArgs e)
        {
            if (this.txtbSysCode.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "系统码必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.txtbSysCode.Focus();
                return;
            }
            // The system code is UTF-8 encoded and then Base64 encoded. js is passed by ref, and
            // the reply JSON is read back from it after the call.
            string js = this.txtbSysCode.Text;
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(js);
            js = Convert.ToBase64String(plainTextBytes);
            bool n = ClsWEIXINRunURL.get_checkcode(getSofttype(), ref js); //检查此机器码是否已注册
            if (!n) //执行出错
            {
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            object obj = JsonConvert.DeserializeObject(js, Type.GetType("Entity.STK.ClsMsg"));
            ClsMsg cms = (ClsMsg)obj;
            // "success" means the code is already registered, so the user is told to generate the
            // register file instead. "fail" also stops and shows the server's text. Any other msg
            // value lets registration go ahead.
            if (cms.msg.Equals("success"))
            {
                ClsFormInfo.ShowWarning(this, "此机器系统码已注册，不能注册，可直接产生注册文件！");
                return;
            }
            else if (cms.msg.Equals("fail"))
            {
                if (cms.data != null && cms.data.Length > 0)
                {
                    // The reply's data field is Base64 over UTF-8 text. When data is missing or
                    // empty it becomes an empty string, so the message can still be appended.
                    plainTextBytes = Convert.FromBase64String(cms.data);
                    cms.data = System.Text.Encoding.UTF8.GetString(plainTextBytes);
                }
                else
                    cms.data = string.Empty;
                ClsFormInfo.ShowWarning(this, "此机器系统码已注册，不能注册！" + cms.data);
                return;
            }

            // Field checks run only after the cloud status check. A code that is already
            // registered is rejected before the user is asked to fill in missing fields.
            if (this.txtbCompany.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "公司名必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.txtbCompany.Focus();
                return;
            }
            if (this.txtbPhone.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "手机号必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.txtbPhone.Focus();
                return;
            }
            if (this.txtWeiXin.Visible == true)
            {
                if (this.txtWeiXin.Text.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show(this, "微信号必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    this.txtWeiXin.Focus();
                    return;
                }
            }
            if (this.txtbtrade.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "行业必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.txtbtrade.Focus();
                return;
            }
            if (this.txtbModelNo.Visible == true)
            {
                if (this.txtbModelNo.Text.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show(this, "型号必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    this.txtbModelNo.Focus();
                    return;
                }
            }
            if (this.txtbSoft.Visible == true)
            {
                if (this.txtbSoft.Text.Trim().Length == 0)
                {
                    System.Windows.Forms.MessageBox.Show(this, "打包版本必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    this.txtbSoft.Focus();
                    return;
                }
            }
            // The agent name is trimmed only while its box is visible. When it is hidden its text
            // is used as it stands.
            if (this.txtbAgentName.Visible == true)
            {
                this.txtbAgentName.Text = this.txtbAgentName.Text.Trim();
            }
            Entity.STK.ClsRegister reg = new Entity.STK.ClsRegister();
            reg.agentid = 0;
            // An empty agent name is sent as "obm".
            reg.agentname = this.txtbAgentName.Text.Length > 0 ? this.txtbAgentName.Text : "obm";
            reg.softtype = getSofttype();
            reg.status = 0;
            // The same system code fills both regcode and machinecode.
            reg.regcode = this.txtbSysCode.Text;
            reg.machinecode = this.txtbSysCode.Text;
            reg.companyname = this.txtbCompany.Text;
            reg.phone = this.txtbPhone.Text;
            reg.weixin = this.txtWeiXin.Text;
            reg.trade = this.txtbtrade.Text;
            reg.email = this.txtbEmail.Text;
            reg.modelno = this.txtbModelNo.Text;
            reg.soft = this.txtbSoft.Text;
            // ischangephone is 1 only for type 6 (百软通手机版) and 0 for all other types.
            if (reg.softtype == 6)
                reg.ischangephone = 1;
            else
                reg.ischangephone = 0;
            // Encoding order: JSON, then String2Unicode, then UTF-8 bytes, then Base64. The
            // encoded string and the reg object are both passed to register, and js comes back
            // holding the reply JSON.
            js = JsonConvert.SerializeObject(reg);
            js = ClsRunService.String2Unicode(js);
            plainTextBytes = System.Text.Encoding.UTF8.GetBytes(js);
            js = Convert.ToBase64String(plainTextBytes);
            bool f = ClsWEIXINRunURL.register(reg, ref js);
            if (!f) //执行出错
            {
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            obj = JsonConvert.DeserializeObject(js, Type.GetType("Entity.STK.ClsMsg"));
            cms = (ClsMsg)obj;
            // Decodes the reply text the same way as in the status check. It is shown in the
            // status bar whatever the result, then in an information dialog on "success" or an
            // error dialog otherwise.
            if (cms.data != null && cms.data.Length > 0)
            {
                plainTextBytes = Convert.FromBase64String(cms.data);
                cms.data = System.Text.Encoding.UTF8.GetString(plainTextBytes);
            }
            else
                cms.data = string.Empty;
            ShowInfo(cms.data);
            if (cms.msg.Equals("success"))
            {
                ClsFormInfo.ShowInformation(this, cms.data);
            }
            else
            {
                ClsFormInfo.ShowError(this, cms.data);
            }
        }

        /// <summary>
        /// Base64解码测试
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button5_Click(object sender, System.EventArgs e)
        {
            // A hidden test button decodes the Base64 text in the activation-code box. It uses the
            // system default code page, not the UTF-8 used elsewhere in this form.
            byte[] plainTextBytes = Convert.FromBase64String(this.txtbSmsCode.Text);
            textBox6.Text = System.Text.Encoding.Default.GetString(plainTextBytes);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Produces the register file. It repeats the cloud status check, but here "success" is the
        /// case that goes ahead, because the file content is the decoded data of that reply.
        /// </summary>
        private void button6_Click(object sender, EventArgs e)
        {
            if (this.txtbSysCode.Text.Trim().Length == 0)
            {
                System.Windows.Forms.MessageBox.Show(this, "系统码必须输入!", "提示", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                this.txtbSysCode.Focus();
                return;
            }
            string js = this.txtbSysCode.Text;
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(js);
            js = Convert.ToBase64String(plainTextBytes);
            bool n = ClsWEIXINRunURL.get_checkcode(getSofttype(), ref js);
            if (!n) //执行出错
            {
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            object obj = JsonConvert.DeserializeObject(js, Type.GetType("Entity.STK.ClsMsg"));
            ClsMsg cms = (ClsMsg)obj;
            if (cms.data != null && cms.data.Length > 0)
            {
                plainTextBytes = Convert.FromBase64String(cms.data);
                cms.data = System.Text.Encoding.UTF8.GetString(plainTextBytes);
            }
            else
                cms.data = string.Empty;
            // Any msg other than "success" shows the decoded data as an error, and no file is
            // written.
            if (cms.msg.Equals("success"))
            {
                // Type 4 (天美) writes key.tm. Every other type writes key.bm. Both files go in
                // ClsGlobal.xmlConfigPath.
                string strFilePath = ClsGlobal.xmlConfigPath + "\\key.bm";
                if(getSofttype() == 4)
                {
                    strFilePath = ClsGlobal.xmlConfigPath + "\\key.tm";
                }
                try
                {
                    // Any existing key file is deleted first, so the file holds only the latest
                    // reply data. An I/O error is caught and reported, and no success message
                    // appears.
                    if (File.Exists(strFilePath))
                        File.Delete(strFilePath);
                    StreamWriter logFile = File.CreateText(strFilePath);
                    logFile.Write(cms.data);
                    logFile.Flush();
                    logFile.Close();
                }
                catch (Exception ex)
                {
                    ClsFormInfo.ShowError(this, "产生注册文件出错:" + ex.Message);
                    return;
                }
                // This success message is shown with a null owner, unlike the other dialogs, which
                // pass the form.
                ClsFormInfo.ShowInformation(null, "产生注册文件成功!");
            }
            else
            {
                ClsFormInfo.ShowError(this, cms.data);
            }
        }
        
        /// <summary>
        /// Shared by four of the radio buttons. rbnTM and rbnBRTPhone are not wired, but selecting
        /// one of them unchecks a wired button whose handler then runs. Switching between those two
        /// changes nothing, since both are above 0.
        /// </summary>
        private void rbnYSKP_CheckedChanged(object sender, EventArgs e)
        {
            int iv = getSofttype();
            // Type 0 hides the agent, model and package fields and shows the WeChat hint. Every
            // other type shows those fields and hides the hint.
            if (iv > 0)
            {
                this.lblAgentName.Visible = true;
                this.txtbAgentName.Visible = true;
                this.lblModelNo.Visible = true;
                this.txtbModelNo.Visible = true;
                this.lblSoft.Visible = true;
                this.txtbSoft.Visible = true;
                this.lblhint.Visible = false;
            }
            else
            {
                this.lblAgentName.Visible = false;
                this.txtbAgentName.Visible = false;
                this.lblModelNo.Visible = false;
                this.txtbModelNo.Visible = false;
                this.lblSoft.Visible = false;
                this.txtbSoft.Visible = false;
                this.lblhint.Visible = true;
            }
        }
        #endregion        
    }
}
