/*
 * Dialog that replaces the stored query password once the old one is confirmed. The OK handler
 * trims the three text boxes and checks that the new password is present and typed twice alike. It
 * then hashes the old entry with ClsEncryption.StringToMD5Hash16 and compares the result with
 * ClsGlobal.defaultFZTitle. On a match it calls Freshvalues, stores the hash of the new password
 * in ClsParameterControl.defaultFZTitle, saves, refreshes global values, clears the boxes and
 * closes. The cancel button only closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DBAccess.EAI;
using Control.DORREVIK;

namespace Boundary.EAI
{
	/// <summary>
	/// FrmChangePassword 的摘要说明。
	/// </summary>
	public class FrmChangePassword : System.Windows.Forms.Form
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtOldPassword;
		private System.Windows.Forms.TextBox txtNewPassword;
		private System.Windows.Forms.TextBox txtPasswordAgain;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button btnDone;
		/// <summary>
		/// Stays null because InitializeComponent in this form never assigns it, so Dispose skips
		/// it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public FrmChangePassword()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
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
            this.btnClose = new System.Windows.Forms.Button();
            this.btnDone = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtOldPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtNewPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtPasswordAgain = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnClose.Location = new System.Drawing.Point(194, 119);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(90, 22);
            this.btnClose.TabIndex = 11;
            this.btnClose.Text = "取消";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnDone
            // 
            this.btnDone.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.btnDone.Location = new System.Drawing.Point(79, 119);
            this.btnDone.Name = "btnDone";
            this.btnDone.Size = new System.Drawing.Size(90, 22);
            this.btnDone.TabIndex = 10;
            this.btnDone.Text = "确定";
            this.btnDone.Click += new System.EventHandler(this.btnDone_Click);
            // 
            // label2
            // 
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(29, 21);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(106, 14);
            this.label2.TabIndex = 9;
            this.label2.Text = "旧密码";
            // 
            // txtOldPassword
            // 
            this.txtOldPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtOldPassword.Location = new System.Drawing.Point(141, 15);
            this.txtOldPassword.Name = "txtOldPassword";
            this.txtOldPassword.PasswordChar = '*';
            this.txtOldPassword.Size = new System.Drawing.Size(144, 21);
            this.txtOldPassword.TabIndex = 7;
            // 
            // label1
            // 
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(29, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 15);
            this.label1.TabIndex = 13;
            this.label1.Text = "新密码";
            // 
            // txtNewPassword
            // 
            this.txtNewPassword.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtNewPassword.Location = new System.Drawing.Point(141, 45);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.PasswordChar = '*';
            this.txtNewPassword.Size = new System.Drawing.Size(144, 21);
            this.txtNewPassword.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(29, 80);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(106, 15);
            this.label3.TabIndex = 15;
            this.label3.Text = "新密码确认";
            // 
            // txtPasswordAgain
            // 
            this.txtPasswordAgain.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.txtPasswordAgain.Location = new System.Drawing.Point(141, 75);
            this.txtPasswordAgain.Name = "txtPasswordAgain";
            this.txtPasswordAgain.PasswordChar = '*';
            this.txtPasswordAgain.Size = new System.Drawing.Size(144, 21);
            this.txtPasswordAgain.TabIndex = 9;
            // 
            // FrmChangePassword
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
            this.ClientSize = new System.Drawing.Size(312, 173);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtPasswordAgain);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtNewPassword);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnDone);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtOldPassword);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "FrmChangePassword";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "更改查询密码";
            this.Load += new System.EventHandler(this.FrmChangePassword_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
		}
		#endregion

		private void FrmChangePassword_Load(object sender, System.EventArgs e)
		{

		}

		private void btnDone_Click(object sender, System.EventArgs e)
		{

            //检查旧密码是否正确
            txtOldPassword.Text = txtOldPassword.Text.Trim();
            // Each trim writes back into its box, so leading and trailing spaces never become part
            // of a password: " ab " is checked and hashed as "ab".
            txtNewPassword.Text = txtNewPassword.Text.Trim();
            // The old password is trimmed above but not required here, because an empty old entry
            // is valid when no password is stored yet (see the check below).
            if (txtNewPassword.Text.Equals(""))
            {
                ClsFormInfo.ShowWarning(this, "新密码必须输入！");
                txtNewPassword.Focus();
                return;
            }
            txtPasswordAgain.Text = txtPasswordAgain.Text.Trim();
            if (txtPasswordAgain.Text.Equals(""))
            {
                ClsFormInfo.ShowWarning(this, "新密码确认必须输入！");
                txtPasswordAgain.Focus();
                return; 
            }
            // Compared after both trims, so "ab" and "ab " count as equal.
            if (txtNewPassword.Text !=txtPasswordAgain.Text)
            {
                ClsFormInfo.ShowWarning(this, "两次密码输入必须一致！");
                txtNewPassword.Focus();
                return;
            }
            // Passes when the hash of the old entry equals the stored value, or when both the old
            // entry and the stored value are empty. With nothing stored, an empty old box is
            // accepted; otherwise any mismatch stops here without saving.
            if (!DBAccess.EAI.ClsEncryption.StringToMD5Hash16(txtOldPassword.Text).Equals(DBAccess.EAI.ClsGlobal.defaultFZTitle)
                && !(txtOldPassword.Text.Length == 0 && DBAccess.EAI.ClsGlobal.defaultFZTitle.Length == 0))        //表示密码不是之前没有设置密码的情况下通过验证
            {
                ClsFormInfo.ShowWarning(this, "旧密码验证失败！");
                return;
            }
            
			try
			{
				Cursor.Current=Cursors.WaitCursor;
				// Freshvalues, the assignment of the new hash and Savevalues sit in one try. An
				// exception from any of them shows the error and returns before the success
				// message and before the boxes are cleared.
				ClsParameterControl.Freshvalues();
                ClsParameterControl.defaultFZTitle = DBAccess.EAI.ClsEncryption.StringToMD5Hash16(txtNewPassword.Text);
				ClsParameterControl.Savevalues();
                
			}
			catch (System.Exception ex)
			{
				ClsFormInfo.ShowError(this, "修改密码失败！", ex);
				return;
			}
			finally
			{
				// Runs on both success and the error return, so the wait cursor never stays on.
				Cursor.Current = Cursors.Default;
			}
			//报错成功信息
			ClsParameterControl.FreshGlobalValues();
			ClsFormInfo.ShowInformation(this, "修改密码成功！" );
            txtOldPassword.Clear();
            txtNewPassword.Clear();
            txtPasswordAgain.Clear();
			Close();

		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		
	}
}
