/*
 * Small modal input dialog that hands back a trimmed text in inputvalue and a search kind in
 * inputtype: 2 for rbnClsNo, 3 for rbnBrandno, 4 for rbnSupno. Clicking button4, or pressing Enter
 * anywhere on the form, copies both values and sets DialogResult to OK, which closes the dialog.
 * button3 carries DialogResult Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Boundary.EAI
{
	/// <summary>
	/// FrmInputText 的摘要说明。
	/// </summary>
	public class FrmInputText : System.Windows.Forms.Form
	{
        public string inputvalue = string.Empty;
        /// <summary>
        /// Starts at 2, which matches rbnClsNo, the radio that Load checks by default.
        /// </summary>
        public int inputtype = 2;
		private System.Windows.Forms.Timer timer1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rbnSupno;
        private System.Windows.Forms.RadioButton rbnBrandno;
        private System.Windows.Forms.RadioButton rbnClsNo;

		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public FrmInputText()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}


        private void button3_Click(object sender, System.EventArgs e)
        {
            Close();
		}

		private void FrmInputText_Load(object sender, System.EventArgs e)
		{
			
            // Cleared on each load, so a cancelled dialog leaves an empty inputvalue rather than
            // an earlier entry.
            inputvalue = string.Empty;
			// KeyPreview lets FrmInputText_KeyDown see Enter even while textBox1 has the focus.
			this.KeyPreview=true;
            rbnClsNo.Checked = true;
            // Focus may not take before the form is visible, so the Shown handler repeats the
            // call.
            textBox1.Focus();
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
            inputvalue = textBox1.Text.Trim();
            // If no radio is checked, inputtype keeps whatever value it already had.
            if (rbnClsNo.Checked) inputtype = 2;
            else if (rbnBrandno.Checked) inputtype = 3;
            else if (rbnSupno.Checked) inputtype = 4;
            // Setting DialogResult on a modal form closes it, which is why Enter alone is enough
            // to finish the dialog.
            this.DialogResult = DialogResult.OK;
        }

		private void FrmInputText_Shown(object sender, System.EventArgs e)
		{
            textBox1.Focus();
		}

		private void FrmInputText_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyValue==(int)System.Windows.Forms.Keys.Return)
			{
				// Called with a null sender and null args; button4_Click uses neither.
				button4_Click(null,null);				
			}
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmInputText));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbnSupno = new System.Windows.Forms.RadioButton();
            this.rbnBrandno = new System.Windows.Forms.RadioButton();
            this.rbnClsNo = new System.Windows.Forms.RadioButton();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button3);
            this.panel1.Controls.Add(this.button4);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // button3
            // 
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources(this.button3, "button3");
            this.button3.Name = "button3";
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button4
            // 
            this.button4.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.button4, "button4");
            this.button4.Name = "button4";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbnSupno);
            this.groupBox1.Controls.Add(this.rbnBrandno);
            this.groupBox1.Controls.Add(this.rbnClsNo);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // rbnSupno
            // 
            resources.ApplyResources(this.rbnSupno, "rbnSupno");
            this.rbnSupno.Name = "rbnSupno";
            this.rbnSupno.UseVisualStyleBackColor = true;
            // 
            // rbnBrandno
            // 
            resources.ApplyResources(this.rbnBrandno, "rbnBrandno");
            this.rbnBrandno.Name = "rbnBrandno";
            this.rbnBrandno.UseVisualStyleBackColor = true;
            // 
            // rbnClsNo
            // 
            resources.ApplyResources(this.rbnClsNo, "rbnClsNo");
            this.rbnClsNo.Checked = true;
            this.rbnClsNo.Name = "rbnClsNo";
            this.rbnClsNo.TabStop = true;
            this.rbnClsNo.UseVisualStyleBackColor = true;
            // 
            // FrmInputText
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmInputText";
            this.Load += new System.EventHandler(this.FrmInputText_Load);
            this.Shown += new System.EventHandler(this.FrmInputText_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmInputText_KeyDown);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
		#endregion
	}
}
