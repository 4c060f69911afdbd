/*
 * Runs a modal activation dialog. Load fills the read-only machine-code box from
 * ClsRegisterControl.getMacAddrStr and picks button6's image list by ClsGlobal.defaultCustomer.
 * The activate button sends that code through ClsWEIXINRunURL.get_checkcode and reads the JSON
 * reply as Entity.STK.ClsMsg. On "success" it rewrites key.bm under ClsGlobal.xmlConfigPath with
 * the decoded key, then passes that key to ClsRegisterControl.checkRegister. The sign-up button
 * only opens FrmRegisterOnlineSelf with the same softtype.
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
	public class FrmRegister : Form {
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
		private Label label4;
		private Button button2;
		private ImageList imageListWR;
		private ImageList imageList1;
        private Button button6;
        private int softtype = 0;
        private Button button5;
        private IContainer components = null;

        public FrmRegister() {
			InitializeComponent();
		}

        /// <summary>
        /// softtype starts at 0 and is passed to the service and to FrmRegisterOnlineSelf. Set it
        /// before the dialog is shown.
        /// </summary>
        public void setSofttye(int isofttype) {
            softtype = isofttype;
        }
        /// <summary>
        /// The instance is created lazily here or in Load, whichever runs first, so both share one
        /// ClsFormProcess2.
        /// </summary>
        public ClsFormProcess2 getFormProcess() {
			if (pClsFormProcess == null)
				pClsFormProcess = new ClsFormProcess2(this,true);
			return pClsFormProcess;
		}


        private void button1_Click(object sender, EventArgs e) {
            string machineid = txtbMachineNO.Text;
            // Worked example: a machine code "AB" becomes the bytes 0x41 0x42 and is sent as
            // "QUI=".
            byte[] bytes = Encoding.UTF8.GetBytes(machineid);
            machineid = Convert.ToBase64String(bytes);
            // get_checkcode takes the machine code by ref and replaces it with the service reply,
            // which is parsed as JSON below. The code goes out as Base64 of its UTF-8 bytes.
            bool isok = Control.DORREVIK.ClsWEIXINRunURL.get_checkcode(this.softtype,ref machineid);
            if (!(isok)) {
                ClsFormInfo.ShowError(this, "云端应答有误，请查看日志文件！");
                return;
            }
            // Type.GetType with a name that is not assembly-qualified looks only in the calling
            // assembly and mscorlib, and the cast on the next line needs Entity.STK.ClsMsg to be
            // found there.
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject(machineid, Type.GetType("Entity.STK.ClsMsg"));
            Entity.STK.ClsMsg pMsg = (Entity.STK.ClsMsg)result;
            // The reply's data field is Base64 of UTF-8 text. A null or empty field becomes an
            // empty string, so both the key file and the error message get a non-null value.
            if (pMsg.data != null && pMsg.data.Length > 0) {
                // A data field that is not valid Base64 makes FromBase64String throw here, before
                // any message box is shown.
                bytes = Convert.FromBase64String(pMsg.data);
                pMsg.data = Encoding.UTF8.GetString(bytes);
            } else {
                pMsg.data = string.Empty;
            }
            // Only a "success" reply writes and checks a key. Any other msg shows the decoded data
            // as the error text.
            if (pMsg.msg.Equals("success")) {
                // With xmlConfigPath set to C:\cfg the key file is C:\cfg\key.bm.
                string strFN = ClsGlobal.xmlConfigPath + "\\key.bm";
                try {
                    // The key file is deleted and written again, so it holds only the key from the
                    // latest reply.
                    if (File.Exists(strFN))
                        File.Delete(strFN);
                    // File.CreateText writes UTF-8 without a byte-order mark, so the file holds
                    // exactly the decoded key text.
                    StreamWriter sw = File.CreateText(strFN);
                    sw.Write(pMsg.data);
                    sw.Flush();
                    sw.Close();
                } catch (Exception err) {
                    ClsFormInfo.ShowError(this, "产生验证码文件出错:" + err.Message);
                    return;
                }
                // The check is handed the decoded key text itself and an empty second argument,
                // not the path of the file just written.
                bool isfind = Control.DORREVIK.ClsRegisterControl.checkRegister(this.softtype,string.Empty, pMsg.data);
                if (isfind) {
                    ClsFormInfo.ShowInformation(null, "激活成功!");
                    // Yes tells the caller that activation passed. The Cancel button ends the
                    // dialog with Cancel instead.
                    this.DialogResult = DialogResult.Yes;
                    this.Close();
                } else {
                    ClsFormInfo.ShowWarning(null, "激活失败!");
                }
            }else {
                ClsFormInfo.ShowError(this, pMsg.data);
            }
        }

        /// <summary>
        /// Uses the same lazy creation as getFormProcess, so an instance made by an earlier call is
        /// kept.
        /// </summary>
        private void FrmRegister_Load(object sender, EventArgs e) {
			if (pClsFormProcess == null)
				pClsFormProcess = new ClsFormProcess2(this,true);
			// Both image lists hold one image at index 0, which matches ImageIndex 0 on button6.
			if (ClsGlobal.defaultCustomer.Equals("WR")) {
				button6.ImageList = this.imageListWR;
			} else {
				button6.ImageList = this.imageList1;
			}
			// Read on every Load; the box is read-only, so this line and button5 are the only code
			// in this form that sets its text.
			txtbMachineNO.Text = Control.DORREVIK.ClsRegisterControl.getMacAddrStr();
        }

		private void ckbSelectAll_CheckedChanged(object sender, EventArgs e) {

		}

		private void button3_Click(object sender, EventArgs e) {
			Close();
		}

		/// <summary>
		/// Copies only a non-empty code, so an empty box leaves the clipboard as it was.
		/// </summary>
		private void button4_Click(object sender, EventArgs e) {
			if (txtbMachineNO.Text.Length > 0)
				Clipboard.SetDataObject(txtbMachineNO.Text);
		}

		/// <summary>
		/// Opens the sign-up form modally. Its result does not change this dialog.
		/// </summary>
		private void button2_Click(object sender, EventArgs e) {
            FrmRegisterOnlineSelf frmRegister = new FrmRegisterOnlineSelf();
            frmRegister.setSofttye(softtype);
            DialogResult dr = frmRegister.ShowDialog();
        }

        /// <summary>
        /// Re-reads the machine code the same way Load does.
        /// </summary>
        private void button5_Click(object sender, EventArgs e) {
            txtbMachineNO.Text = Control.DORREVIK.ClsRegisterControl.getMacAddrStr();
        }

        /// <summary>
        /// components owns imageList1 and imageListWR, so both are disposed with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The bottom panel, the copy and refresh buttons, and the machine-code label start hidden.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmRegister));
            this.panel1 = new Panel();
            this.button3 = new Button();
            this.groupBox1 = new GroupBox();
            this.button6 = new Button();
            this.imageList1 = new ImageList(this.components);
            this.button2 = new Button();
            this.label4 = new Label();
            this.button1 = new Button();
            this.button4 = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtbMachineNO = new TextBox();
            this.label1 = new Label();
            this.imageListWR = new ImageList(this.components);
            this.button5 = new Button();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button3);
            this.panel1.Dock = DockStyle.Bottom;
            this.panel1.Location = new Point(0, 332);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(352, 35);
            this.panel1.TabIndex = 10;
            this.panel1.Visible = false;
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
            this.groupBox1.Controls.Add(this.button5);
            this.groupBox1.Controls.Add(this.button6);
            this.groupBox1.Controls.Add(this.button2);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.button1);
            this.groupBox1.Controls.Add(this.button4);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.txtbMachineNO);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(352, 332);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            // 
            // button6
            // 
            this.button6.BackColor = Color.Transparent;
            this.button6.BackgroundImageLayout = ImageLayout.Zoom;
            this.button6.FlatAppearance.BorderSize = 0;
            this.button6.FlatStyle = FlatStyle.Flat;
            this.button6.ImageIndex = 0;
            this.button6.ImageList = this.imageList1;
            this.button6.Location = new Point(79, 14);
            this.button6.Margin = new Padding(0);
            this.button6.Name = "button6";
            this.button6.Size = new Size(186, 185);
            this.button6.TabIndex = 31;
            this.button6.UseVisualStyleBackColor = false;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "qrcode.jpg");
            // 
            // button2
            // 
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Image = global::BRATENO.Properties.Resources._6_03;
            this.button2.Location = new Point(232, 238);
            this.button2.Name = "button2";
            this.button2.Size = new Size(45, 23);
            this.button2.TabIndex = 17;
            this.button2.Text = "注册";
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label4.Location = new Point(45, 217);
            this.label4.Name = "label4";
            this.label4.Size = new Size(119, 14);
            this.label4.TabIndex = 16;
            this.label4.Text = "1.关注微信公众号";
            // 
            // button1
            // 
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Image = global::BRATENO.Properties.Resources._6_09;
            this.button1.Location = new Point(232, 261);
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
            this.button4.Location = new Point(251, 342);
            this.button4.Name = "button4";
            this.button4.Size = new Size(45, 23);
            this.button4.TabIndex = 14;
            this.button4.Text = "复制";
            this.button4.Visible = false;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new Point(44, 242);
            this.label2.Name = "label2";
            this.label2.Size = new Size(175, 14);
            this.label2.TabIndex = 4;
            this.label2.Text = "2.点注册按钮提交相关信息";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new Point(44, 268);
            this.label3.Name = "label3";
            this.label3.Size = new Size(147, 14);
            this.label3.TabIndex = 3;
            this.label3.Text = "3.点激活按钮激活使用";
            // 
            // txtbMachineNO
            // 
            this.txtbMachineNO.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.txtbMachineNO.Location = new Point(48, 303);
            this.txtbMachineNO.Name = "txtbMachineNO";
            this.txtbMachineNO.ReadOnly = true;
            this.txtbMachineNO.Size = new Size(143, 23);
            this.txtbMachineNO.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("宋体", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new Point(11, 344);
            this.label1.Name = "label1";
            this.label1.Size = new Size(63, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "机器码：";
            this.label1.Visible = false;
            // 
            // imageListWR
            // 
            this.imageListWR.ImageStream = ((ImageListStreamer)(resources.GetObject("imageListWR.ImageStream")));
            this.imageListWR.TransparentColor = Color.Transparent;
            this.imageListWR.Images.SetKeyName(0, "WR2Barcode.jpg");
            // 
            // button5
            // 
            this.button5.Location = new Point(247, 302);
            this.button5.Name = "button5";
            this.button5.Size = new Size(75, 23);
            this.button5.TabIndex = 32;
            this.button5.Text = "刷新";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Visible = false;
            this.button5.Click += new EventHandler(this.button5_Click);
            // 
            // FrmRegister
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(352, 367);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FrmRegister";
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
