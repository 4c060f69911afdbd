namespace Boundary.DORREVIK
{
    partial class FrmDownloadSelect
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.button1 = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.ckbBills = new System.Windows.Forms.CheckBox();
            this.ckbCustomer = new System.Windows.Forms.CheckBox();
            this.ckbSelectAll = new System.Windows.Forms.CheckBox();
            this.ckbStock = new System.Windows.Forms.CheckBox();
            this.ckbUser = new System.Windows.Forms.CheckBox();
            this.ckbVender = new System.Windows.Forms.CheckBox();
            this.ckbGoods = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.button1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 197);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(307, 41);
            this.panel1.TabIndex = 10;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(111, 6);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 10;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.ckbBills);
            this.groupBox1.Controls.Add(this.ckbCustomer);
            this.groupBox1.Controls.Add(this.ckbSelectAll);
            this.groupBox1.Controls.Add(this.ckbStock);
            this.groupBox1.Controls.Add(this.ckbUser);
            this.groupBox1.Controls.Add(this.ckbVender);
            this.groupBox1.Controls.Add(this.ckbGoods);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(307, 197);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Enter += new System.EventHandler(this.groupBox1_Enter);
            // 
            // ckbBills
            // 
            this.ckbBills.AutoSize = true;
            this.ckbBills.Location = new System.Drawing.Point(181, 31);
            this.ckbBills.Name = "ckbBills";
            this.ckbBills.Size = new System.Drawing.Size(60, 16);
            this.ckbBills.TabIndex = 6;
            this.ckbBills.Text = "订单表";
            this.ckbBills.UseVisualStyleBackColor = true;
            // 
            // ckbCustomer
            // 
            this.ckbCustomer.AutoSize = true;
            this.ckbCustomer.Location = new System.Drawing.Point(181, 69);
            this.ckbCustomer.Name = "ckbCustomer";
            this.ckbCustomer.Size = new System.Drawing.Size(48, 16);
            this.ckbCustomer.TabIndex = 5;
            this.ckbCustomer.Text = "客户";
            this.ckbCustomer.UseVisualStyleBackColor = true;
            // 
            // ckbSelectAll
            // 
            this.ckbSelectAll.AutoSize = true;
            this.ckbSelectAll.Location = new System.Drawing.Point(47, 164);
            this.ckbSelectAll.Name = "ckbSelectAll";
            this.ckbSelectAll.Size = new System.Drawing.Size(78, 16);
            this.ckbSelectAll.TabIndex = 4;
            this.ckbSelectAll.Text = "全选/全清";
            this.ckbSelectAll.UseVisualStyleBackColor = true;
            this.ckbSelectAll.CheckedChanged += new System.EventHandler(this.ckbSelectAll_CheckedChanged);
            // 
            // ckbStock
            // 
            this.ckbStock.AutoSize = true;
            this.ckbStock.Location = new System.Drawing.Point(181, 107);
            this.ckbStock.Name = "ckbStock";
            this.ckbStock.Size = new System.Drawing.Size(60, 16);
            this.ckbStock.TabIndex = 3;
            this.ckbStock.Text = "仓库表";
            this.ckbStock.UseVisualStyleBackColor = true;
            // 
            // ckbUser
            // 
            this.ckbUser.AutoSize = true;
            this.ckbUser.Location = new System.Drawing.Point(47, 107);
            this.ckbUser.Name = "ckbUser";
            this.ckbUser.Size = new System.Drawing.Size(60, 16);
            this.ckbUser.TabIndex = 2;
            this.ckbUser.Text = "用户表";
            this.ckbUser.UseVisualStyleBackColor = true;
            // 
            // ckbVender
            // 
            this.ckbVender.AutoSize = true;
            this.ckbVender.Location = new System.Drawing.Point(47, 69);
            this.ckbVender.Name = "ckbVender";
            this.ckbVender.Size = new System.Drawing.Size(72, 16);
            this.ckbVender.TabIndex = 1;
            this.ckbVender.Text = "供应商表";
            this.ckbVender.UseVisualStyleBackColor = true;
            // 
            // ckbGoods
            // 
            this.ckbGoods.AutoSize = true;
            this.ckbGoods.Location = new System.Drawing.Point(47, 31);
            this.ckbGoods.Name = "ckbGoods";
            this.ckbGoods.Size = new System.Drawing.Size(60, 16);
            this.ckbGoods.TabIndex = 0;
            this.ckbGoods.Text = "商品表";
            this.ckbGoods.UseVisualStyleBackColor = true;
            // 
            // FrmDownloadSelect
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(307, 238);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.panel1);
            this.Name = "FrmDownloadSelect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "下载设置";
            this.Load += new System.EventHandler(this.FrmDownloadSelect_Load);
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button button1;
        public System.Windows.Forms.CheckBox ckbStock;
        public System.Windows.Forms.CheckBox ckbUser;
        public System.Windows.Forms.CheckBox ckbVender;
        public System.Windows.Forms.CheckBox ckbGoods;
        public System.Windows.Forms.CheckBox ckbCustomer;
        public System.Windows.Forms.CheckBox ckbBills;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox ckbSelectAll;
    }
}
