/*
 * Loads the stored database connection settings from ClsParameterControl into the controls when
 * the dialog opens, and writes them back when OK is pressed. Both paths call Freshvalues first, so
 * they work on the latest stored values. On OK the values are overwritten, Savevalues persists
 * them, and FreshGlobalValues runs before the dialog closes. Cancel closes through the button's
 * DialogResult without saving anything.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Boundary.EAI;
using Control.DORREVIK;
using DBAccess.EAI;

namespace Boundary.DORREVIK
{
    /// <summary>
    /// 门店数据库连接设置，保存到配置文件
    /// </summary>
    public class FrmDBConnect2 : System.Windows.Forms.Form
    {
        public System.Windows.Forms.ComboBox cmbDriver;
        public System.Windows.Forms.TextBox txtbServer;
        public System.Windows.Forms.RadioButton rdnWindows;
        private System.Windows.Forms.RadioButton rdnSql;
        public System.Windows.Forms.TextBox txtbUser;
        public System.Windows.Forms.TextBox txtbPass;
        public System.Windows.Forms.ComboBox cmbDBname;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private int softtype = 0;

        public FrmDBConnect2()
        {
            InitializeComponent();
        }

        public void setSofttye(int isofttype)
        {
            softtype = isofttype;
        }

        private void FrmDBConnect2_Load(object sender, EventArgs e)
        {
            ClsParameterControl.Freshvalues();
            //数据库类型：0 MSSQL，1 Oracle，其余 MySQL
            int dbtype = ClsParameterControl.connectionDBType;
            // Items are added in the order MSSQL, Oracle, MySQL, so the stored type equals the
            // item index. Any other stored value, such as -1 or 5, selects index 2. This avoids
            // the ArgumentOutOfRangeException that an invalid SelectedIndex would raise.
            cmbDriver.SelectedIndex = (dbtype == 0 || dbtype == 1) ? dbtype : 2;
            txtbServer.Text = ClsParameterControl.connectionsoftIP;
            rdnWindows.Checked = ClsParameterControl.connectionsoftType == 0;
            // Setting rdnSql to the opposite of rdnWindows means every stored value other than 0
            // leaves SQL authentication checked.
            rdnSql.Checked = !rdnWindows.Checked;
            txtbUser.Text = ClsParameterControl.connectionsoftname;
            txtbPass.Text = ClsParameterControl.connectionsoftPass;
            cmbDBname.Text = ClsParameterControl.connectionDBname;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                ClsParameterControl.Freshvalues();
                // The type is stored as the item index, so it reads back through the mapping in
                // Load. Because the list is DropDownList, this is 0, 1 or 2.
                ClsParameterControl.connectionDBType = cmbDriver.SelectedIndex;
                ClsParameterControl.connectionsoftIP = txtbServer.Text.Trim();
                ClsParameterControl.connectionsoftType = rdnWindows.Checked ? 0 : 1;
                ClsParameterControl.connectionsoftname = txtbUser.Text.Trim();
                ClsParameterControl.connectionsoftPass = txtbPass.Text.Trim();
                ClsParameterControl.connectionDBname = cmbDBname.Text.Trim();
                // If this save throws, the form shows the error and stays open. The global values
                // are then not refreshed.
                ClsParameterControl.Savevalues();
            }
            catch (Exception ex)
            {
                ClsFormInfo.ShowSaveFail(this, ex);
                return;
            }
            ClsParameterControl.FreshGlobalValues();
            // Setting DialogResult closes a modal form. The caller therefore sees OK only after a
            // successful save.
            this.DialogResult = DialogResult.OK;
        }

        private Label newLabel(string text, int y)
        {
            Label label = new Label();
            label.AutoSize = true;
            // Text starts at x 20. The 4-pixel drop lines the label text up with the control at
            // the same y, to its right at x 110.
            label.Location = new Point(20, y + 4);
            label.Text = text;
            return label;
        }

        private void InitializeComponent()
        {
            this.label1 = newLabel("数据库类型：", 15);
            this.label2 = newLabel("服务器：", 45);
            this.label3 = newLabel("用户名：", 105);
            this.label4 = newLabel("密码：", 135);
            this.label5 = newLabel("数据库名：", 165);
            this.cmbDriver = new System.Windows.Forms.ComboBox();
            this.txtbServer = new System.Windows.Forms.TextBox();
            this.rdnWindows = new System.Windows.Forms.RadioButton();
            this.rdnSql = new System.Windows.Forms.RadioButton();
            this.txtbUser = new System.Windows.Forms.TextBox();
            this.txtbPass = new System.Windows.Forms.TextBox();
            this.cmbDBname = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmbDriver
            // 
            this.cmbDriver.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDriver.Items.AddRange(new object[] { ClsGlobal.DRIVN_MSSQL, ClsGlobal.DRIVN_ORACLE, ClsGlobal.DRIVN_MYSQL });
            this.cmbDriver.Location = new System.Drawing.Point(110, 15);
            this.cmbDriver.Name = "cmbDriver";
            this.cmbDriver.Size = new System.Drawing.Size(200, 20);
            // 
            // txtbServer
            // 
            this.txtbServer.Location = new System.Drawing.Point(110, 45);
            this.txtbServer.Name = "txtbServer";
            this.txtbServer.Size = new System.Drawing.Size(200, 21);
            // 
            // rdnWindows
            // 
            this.rdnWindows.AutoSize = true;
            this.rdnWindows.Location = new System.Drawing.Point(110, 75);
            this.rdnWindows.Name = "rdnWindows";
            this.rdnWindows.Text = "Windows验证";
            // 
            // rdnSql
            // 
            this.rdnSql.AutoSize = true;
            this.rdnSql.Location = new System.Drawing.Point(215, 75);
            this.rdnSql.Name = "rdnSql";
            this.rdnSql.Text = "数据库验证";
            // 
            // txtbUser
            // 
            this.txtbUser.Location = new System.Drawing.Point(110, 105);
            this.txtbUser.Name = "txtbUser";
            this.txtbUser.Size = new System.Drawing.Size(200, 21);
            // 
            // txtbPass
            // 
            this.txtbPass.Location = new System.Drawing.Point(110, 135);
            this.txtbPass.Name = "txtbPass";
            this.txtbPass.PasswordChar = '*';
            this.txtbPass.Size = new System.Drawing.Size(200, 21);
            // 
            // cmbDBname
            // 
            this.cmbDBname.Location = new System.Drawing.Point(110, 165);
            this.cmbDBname.Name = "cmbDBname";
            this.cmbDBname.Size = new System.Drawing.Size(200, 20);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(80, 205);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 25);
            this.btnOK.Text = "确定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(185, 205);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.Text = "取消";
            // 
            // FrmDBConnect2
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(340, 245);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.label1, this.cmbDriver, this.label2, this.txtbServer, this.rdnWindows, this.rdnSql,
                this.label3, this.txtbUser, this.label4, this.txtbPass, this.label5, this.cmbDBname, this.btnOK, this.btnCancel });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FrmDBConnect2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "数据库连接设置";
            this.Load += new System.EventHandler(this.FrmDBConnect2_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
