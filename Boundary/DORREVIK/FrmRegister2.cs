/*
 * Runs a modal registration dialog that reports one of three results to the caller:
 * DialogResult.Yes after checkRegister accepts a key from the service, OK from the trial button,
 * and Cancel from the cancel button. Load fills the read-only machine-code box and picks
 * btnBrand's image list by ClsGlobal.defaultCustomer. setSofttye stores softtype and shows
 * btnBrand only for values below 2. The register and activate buttons send the same Base64 machine
 * code to ClsWEIXINRunURL.get_checkcode. Activation writes key.bm and checks it on "success".
 * Registration stops with a warning on "success" or "fail" and opens FrmRegisterOnlineSelf only
 * for any other msg.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DBAccess.EAI;
using Boundary.EAI;
using System.Media;

namespace Boundary.DORREVIK {
	public class FrmRegister2 : Form {
		private ClsFormProcess2 pClsFormProcess = null;
		private Panel panel1;
		private Button button1;
		private GroupBox groupBox1;
		private Button button3;
		private TextBox txtbMachineNO;
		private Label label1;
		private Label label2;
		private Label label3;
		private Button button4;
        private Button button2;
        private Button button5;
        private ImageList imageList2;
        private Button btnBrand;
        private ImageList imageList2WR;
        /// <summary>
        /// Left at 0 when setSofttye is never called; btnBrand then keeps the visibility set in
        /// InitializeComponent.
        /// </summary>
        private int softtype = 0;
        private IContainer components = null;

        public FrmRegister2() {
			InitializeComponent();
		}

        public void setSofttye(int isofttype) {
            softtype = isofttype;
            // The brand button shows only when softtype is below 2. Call this after construction,
            // because InitializeComponent creates btnBrand and Load does not reset its visibility.
            this.btnBrand.Visible = (softtype < 2);
        }
        /// <summary>
        /// Creates the shared ClsFormProcess2 on first use, with the same check Load makes, so
        /// either caller gets one instance.
        /// </summary>
        public ClsFormProcess2 getFormProcess() {
			if (pClsFormProcess == null)
				pClsFormProcess = new ClsFormProcess2(this,true);
			return pClsFormProcess;
		}


        private void button1_Click(object sender, EventArgs e) {
            string machineid = txtbMachineNO.Text;
            byte[] bytes = Encoding.UTF8.GetBytes(machineid);
            // For example, "AB" goes out as "QUI=", the Base64 of its UTF-8 bytes 0x41 0x42.
            machineid = Convert.ToBase64String(bytes);
            bool isok = Control.DORREVIK.ClsWEIXINRunURL.get_checkcode(this.softtype,ref machineid);
            if (!(isok)) {
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            // Same reply handling as the activation in FrmRegister: the ref argument comes back as
            // JSON, and data is Base64 text.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject(machineid, Type.GetType("Entity.STK.ClsMsg"));
            Entity.STK.ClsMsg pMsg = (Entity.STK.ClsMsg)result;
            if (pMsg.data != null && pMsg.data.Length > 0) {
                bytes = Convert.FromBase64String(pMsg.data);
                pMsg.data = Encoding.UTF8.GetString(bytes);
            } else {
                pMsg.data = string.Empty;
            }
            // Only "success" saves and checks a key; any other msg, such as "fail", shows the
            // decoded data as the error.
            if (pMsg.msg.Equals("success")) {
                string strFN = ClsGlobal.xmlConfigPath + "\\key.bm";
                try {
                    // Deleting before creating leaves key.bm holding only the newest key;
                    // File.CreateText writes UTF-8 without a byte-order mark.
                    if (File.Exists(strFN))
                        File.Delete(strFN);
                    StreamWriter sw = File.CreateText(strFN);
                    sw.Write(pMsg.data);
                    sw.Flush();
                    sw.Close();
                } catch (Exception err) {
                    ClsFormInfo.ShowError(this, "产生验证码文件出错:" + err.Message);
                    return;
                }
                // checkRegister gets softtype, an empty string and the decoded key text, not the
                // file path.
                bool isfind = Control.DORREVIK.ClsRegisterControl.checkRegister(this.softtype,string.Empty, pMsg.data);
                if (isfind) {
                    ClsFormInfo.ShowInformation(null, "激活成功!");
                    this.DialogResult = DialogResult.Yes;
                    this.Close();
                } else {
                    ClsFormInfo.ShowWarning(null, "激活失败!");
                }
            }else {
                ClsFormInfo.ShowError(this, pMsg.data);
            }
        }

        private void FrmRegister_Load(object sender, EventArgs e) {
			if (pClsFormProcess == null)
				pClsFormProcess = new ClsFormProcess2(this,true);
			// Each image list holds one image at index 0, matching ImageIndex 0 on btnBrand.
			if (ClsGlobal.defaultCustomer.Equals("WR")) {
				this.btnBrand.ImageList = this.imageList2WR;
			} else {
				this.btnBrand.ImageList = this.imageList2;
			}
			// Read on every Load; the box is read-only, so no other code in this form changes it.
			txtbMachineNO.Text = Control.DORREVIK.ClsRegisterControl.getMacAddrStr();
        }

		private void ckbSelectAll_CheckedChanged(object sender, EventArgs e) {

		}

		/// <summary>
		/// button3 also carries DialogResult.Cancel, so the caller sees Cancel.
		/// </summary>
		private void button3_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Copies to the clipboard only when a machine code is shown.
		/// </summary>
		private void button4_Click(object sender, EventArgs e) {
			if (txtbMachineNO.Text.Length > 0)
				Clipboard.SetDataObject(txtbMachineNO.Text);
		}

		/// <summary>
		/// The service is asked first whether this machine code is registered. The sign-up form
		/// opens only when msg is neither "success" nor "fail".
		/// </summary>
		private void button2_Click(object sender, EventArgs e) {
            string machineid = txtbMachineNO.Text;
            byte[] bytes = Encoding.UTF8.GetBytes(machineid);
            // Encoded exactly as in activation, so both buttons ask the service about the same
            // code.
            machineid = Convert.ToBase64String(bytes);
            bool isok = Control.DORREVIK.ClsWEIXINRunURL.get_checkcode(this.softtype,ref machineid);
            if (!(isok)) {
                // A false return from get_checkcode shows the same log-file error as activation
                // and opens nothing.
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject(machineid, Type.GetType("Entity.STK.ClsMsg"));
            Entity.STK.ClsMsg pMsg = (Entity.STK.ClsMsg)result;
            // "success" means a key already exists for this machine, so the user is sent to the
            // activate button. Data is not decoded here because it is never shown.
            if (pMsg.msg.Equals("success")) {
                ClsFormInfo.ShowWarning(this, "此机器系统码已注册，不能注册，请点激活按钮激活！");
                return;
            }else if (pMsg.msg.Equals("fail")) {
                // Only the "fail" branch shows data, so it is decoded here. An empty field adds
                // nothing to the warning.
                if (pMsg.data != null && pMsg.data.Length > 0) {
                    bytes = Convert.FromBase64String(pMsg.data);
                    pMsg.data = Encoding.UTF8.GetString(bytes);
                } else {
                    pMsg.data = string.Empty;
                }
                 
                // When data decodes to empty, the warning is just the fixed text.
                ClsFormInfo.ShowWarning(this, "此机器系统码已注册，不能注册！" + pMsg.data);
                return;
            }
            // The sign-up form gets this dialog's softtype; its result leaves this dialog open and
            // unchanged.
            FrmRegisterOnlineSelf frmRegister = new FrmRegisterOnlineSelf();
            frmRegister.setSofttye(softtype);
            DialogResult dr = frmRegister.ShowDialog();
        }

        /// <summary>
        /// button5 carries DialogResult.OK, so a trial close reaches the caller as OK. A successful
        /// activation returns Yes and Cancel returns Cancel.
        /// </summary>
        private void button5_Click(object sender, EventArgs e) {
            // Shows the trial warning, then closes; nothing is written to key.bm on this path.
            ClsFormInfo.ShowWarning(null, "试用版只能上传20笔记录!");
            this.Close();
        }

        /// <summary>
        /// components owns imageList2 and imageList2WR, so both are disposed with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmRegister2));
            this.panel1 = new Panel();
            this.button5 = new Button();
            this.button3 = new Button();
            this.groupBox1 = new GroupBox();
            this.btnBrand = new Button();
            this.imageList2 = new ImageList(this.components);
            this.button2 = new Button();
            this.button1 = new Button();
            this.button4 = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtbMachineNO = new TextBox();
            this.label1 = new Label();
            this.imageList2WR = new ImageList(this.components);
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button5);
            this.panel1.Controls.Add(this.button3);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 200);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(390, 35);
            this.panel1.TabIndex = 10;
            // 
            // button5
            // 
            this.button5.DialogResult = DialogResult.OK;
            this.button5.Location = new Point(67, 6);
            this.button5.Name = "button5";
            this.button5.Size = new Size(75, 23);
            this.button5.TabIndex = 13;
            this.button5.Text = "试用";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new EventHandler(this.button5_Click);
            // 
            // button3
            // 
            this.button3.DialogResult = DialogResult.Cancel;
            this.button3.Location = new Point(210, 6);
            this.button3.Name = "button3";
            this.button3.Size = new Size(75, 23);
            this.button3.TabIndex = 12;
            this.button3.Text = "取消";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnBrand);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtbMachineNO);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(390, 200);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            // 
            // btnBrand
            // 
            this.btnBrand.BackColor = Color.Transparent;
            this.btnBrand.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnBrand.FlatAppearance.BorderSize = 0;
            this.btnBrand.FlatStyle = FlatStyle.Flat;
            this.btnBrand.ImageIndex = 0;
            this.btnBrand.ImageList = this.imageList2;
            this.btnBrand.Location = new Point(85, 125);
            this.btnBrand.Margin = new Padding(0);
            this.btnBrand.Name = "btnBrand";
            this.btnBrand.Size = new Size(110, 55);
            this.btnBrand.TabIndex = 34;
            this.btnBrand.UseVisualStyleBackColor = false;
            // 
            // imageList2
            // 
            this.imageList2.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
            this.imageList2.TransparentColor = Color.Transparent;
            this.imageList2.Images.SetKeyName(0, "brand.png");
            // 
            // button2
            // 
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.Image = global::BRATENO.Properties.Resources._6_03;
            this.button2.Location = new Point(232, 76);
            this.button2.Name = "button2";
            this.button2.Size = new Size(45, 23);
            this.button2.TabIndex = 17;
            this.button2.Text = "注册";
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.Image = global::BRATENO.Properties.Resources._6_09;
            this.button1.Location = new Point(232, 98);
            this.button1.Name = "button1";
            this.button1.Size = new Size(45, 29);
            this.button1.TabIndex = 10;
            this.button1.Text = "激活";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // button4
            // 
            this.button4.FlatAppearance.BorderSize = 0;
            this.button4.Image = global::BRATENO.Properties.Resources._6_07;
            this.button4.Location = new Point(268, 29);
            this.button4.Name = "button4";
            this.button4.Size = new Size(45, 23);
            this.button4.TabIndex = 14;
            this.button4.Text = "复制";
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new Point(44, 80);
            this.label2.Name = "label2";
            this.label2.Size = new Size(175, 14);
            this.label2.TabIndex = 4;
            this.label2.Text = "1.点注册按钮提交相关信息";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new Point(44, 105);
            this.label3.Name = "label3";
            this.label3.Size = new Size(147, 14);
            this.label3.TabIndex = 3;
            this.label3.Text = "2.点激活按钮激活使用";
            // 
            // txtbMachineNO
            // 
            this.txtbMachineNO.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.txtbMachineNO.Location = new Point(85, 28);
            this.txtbMachineNO.Name = "txtbMachineNO";
            this.txtbMachineNO.ReadOnly = true;
            this.txtbMachineNO.Size = new Size(179, 23);
            this.txtbMachineNO.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new Point(28, 31);
            this.label1.Name = "label1";
            this.label1.Size = new Size(63, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "机器码：";
            // 
            // imageList2WR
            // 
            this.imageList2WR.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList2WR.ImageStream")));
            this.imageList2WR.TransparentColor = Color.Transparent;
            this.imageList2WR.Images.SetKeyName(0, "WRBrand.png");
            // 
            // FrmRegister2
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(390, 235);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FrmRegister2";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "软件注册";
            this.Load += new EventHandler(this.FrmRegister_Load);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
