/*
 * When loaded, fills a list box with the configured about text split at semicolons, with empty
 * pieces dropped. For example, "A;;B" gives the two lines A and B. The program URL is added as the
 * last line.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Control.DORREVIK;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// 软件信息：配置中的关于信息与网址
    /// </summary>
    public class FrmInfo : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.Button button1;
        private int softtype = 0;

        public FrmInfo()
        {
            InitializeComponent();
        }

        public void setSofttye(int isofttype)
        {
            softtype = isofttype;
        }

        private void FrmInfo_Load(object sender, EventArgs e)
        {
            listBox1.Items.AddRange(ClsParameterControl.defaultAboutUs.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            listBox1.Items.Add(ClsWEIXINRunURL.show_url);
        }

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Location = new System.Drawing.Point(12, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(360, 160);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(155, 182);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 25);
            this.button1.Text = "确定";
            // 
            // FrmInfo
            // 
            this.AcceptButton = this.button1;
            this.ClientSize = new System.Drawing.Size(384, 218);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "软件信息";
            this.Load += new System.EventHandler(this.FrmInfo_Load);
            this.ResumeLayout(false);
        }
    }
}
