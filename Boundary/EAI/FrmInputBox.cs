/*
 * Modal masked-text prompt whose OK button copies the trimmed text into inputvalue. Enter raises
 * the same click through AcceptButton, while Cancel or Escape leaves inputvalue as it was, empty
 * on a new form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Boundary.EAI
{
    /// <summary>
    /// 输入查询密码
    /// </summary>
    public class FrmInputBox : System.Windows.Forms.Form
    {
        public string inputvalue = string.Empty;
        protected System.Windows.Forms.Label label1;
        protected System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;

        public FrmInputBox()
        {
            InitializeComponent();
        }

        private void button4_Click(object sender, System.EventArgs e)
        {
            inputvalue = textBox1.Text.Trim();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 18);
            this.label1.Name = "label1";
            this.label1.Text = "请输入查询密码：";
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(20, 42);
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new System.Drawing.Size(280, 21);
            this.textBox1.TabIndex = 0;
            // 
            // button4
            // 
            this.button4.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button4.Location = new System.Drawing.Point(70, 80);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 25);
            this.button4.TabIndex = 1;
            this.button4.Text = "确定";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // button3
            // 
            this.button3.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button3.Location = new System.Drawing.Point(175, 80);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 25);
            this.button3.TabIndex = 2;
            this.button3.Text = "取消";
            // 
            // FrmInputBox
            // 
            this.AcceptButton = this.button4;
            this.CancelButton = this.button3;
            this.ClientSize = new System.Drawing.Size(320, 120);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmInputBox";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "查询密码";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
