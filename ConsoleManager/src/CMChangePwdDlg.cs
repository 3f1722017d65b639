/*
 * Dialog that replaces the system password held by CMSystem. The OK handler checks the typed
 * current password against the stored one. It then requires the two new entries to match and to be
 * at least six characters long before it saves, logs and closes. Each failed check shows an error,
 * clears only the fields that must be retyped and puts focus back on the first of them, leaving
 * the dialog open.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CMControl;
using CMControl.Controls;

namespace ConsoleManager
{
	/// <summary>
	/// CMChangePwdDlg에 대한 요약 설명입니다.
	/// </summary>
	public class CMChangePwdDlg : CMControl.Controls.FormEx
	{
		private System.Windows.Forms.TextBox TxtOldPwd;
		private System.Windows.Forms.TextBox TxtNewPwd;
		private System.Windows.Forms.TextBox TxtRetypePwd;
		private CMControl.Controls.CMBitmapButton BtnLogin;
		private CMControl.Controls.CMBitmapButton BtnCancel;

		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CMChangePwdDlg()
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
		}

		/// <summary>
		/// 사용하고 있는 모든 리소스를 정리합니다.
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

		#region Windows Form 디자이너에서 생성한 코드
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMChangePwdDlg));
			this.TxtOldPwd = new System.Windows.Forms.TextBox();
			this.TxtNewPwd = new System.Windows.Forms.TextBox();
			this.TxtRetypePwd = new System.Windows.Forms.TextBox();
			this.BtnLogin = new CMControl.Controls.CMBitmapButton();
			this.BtnCancel = new CMControl.Controls.CMBitmapButton();
			this.SuspendLayout();
			// 
			// TxtOldPwd
			// 
			this.TxtOldPwd.Location = new System.Drawing.Point(206, 63);
			this.TxtOldPwd.Name = "TxtOldPwd";
			this.TxtOldPwd.PasswordChar = '●';
			this.TxtOldPwd.Size = new System.Drawing.Size(129, 21);
			this.TxtOldPwd.TabIndex = 0;
			// 
			// TxtNewPwd
			// 
			this.TxtNewPwd.Location = new System.Drawing.Point(206, 86);
			this.TxtNewPwd.Name = "TxtNewPwd";
			this.TxtNewPwd.PasswordChar = '●';
			this.TxtNewPwd.Size = new System.Drawing.Size(129, 21);
			this.TxtNewPwd.TabIndex = 1;
			// 
			// TxtRetypePwd
			// 
			this.TxtRetypePwd.Location = new System.Drawing.Point(206, 110);
			this.TxtRetypePwd.Name = "TxtRetypePwd";
			this.TxtRetypePwd.PasswordChar = '●';
			this.TxtRetypePwd.Size = new System.Drawing.Size(129, 21);
			this.TxtRetypePwd.TabIndex = 2;
			// 
			// BtnLogin
			// 
			this.BtnLogin.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.Font = new System.Drawing.Font("굴림", 9F);
			this.BtnLogin.Location = new System.Drawing.Point(112, 151);
			this.BtnLogin.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_ok_click;
			this.BtnLogin.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_ok_over;
			this.BtnLogin.Name = "BtnLogin";
			this.BtnLogin.Size = new System.Drawing.Size(61, 30);
			this.BtnLogin.TabIndex = 3;
			this.BtnLogin.Click += new System.EventHandler(this.BtnLogin_Click);
			// 
			// BtnCancel
			// 
			this.BtnCancel.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.Font = new System.Drawing.Font("굴림", 9F);
			this.BtnCancel.Location = new System.Drawing.Point(197, 151);
			this.BtnCancel.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_cancel_click;
			this.BtnCancel.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_cancel_over;
			this.BtnCancel.Name = "BtnCancel";
			this.BtnCancel.Size = new System.Drawing.Size(61, 30);
			this.BtnCancel.TabIndex = 4;
			this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
			// 
			// CMChangePwdDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(371, 189);
			this.Controls.Add(this.BtnCancel);
			this.Controls.Add(this.BtnLogin);
			this.Controls.Add(this.TxtRetypePwd);
			this.Controls.Add(this.TxtNewPwd);
			this.Controls.Add(this.TxtOldPwd);
			this.Name = "CMChangePwdDlg";
			this.Text = "Change Password...";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Checks run in a fixed order, so a wrong current password is reported before any problem
		/// with the new one, and all comparisons are exact, case-sensitive string equality.
		/// </summary>
		private void BtnLogin_Click(object sender, System.EventArgs e)
		{
			string oldPwd = CMSystem.GetInstance().GetSystemPassword();
			if(oldPwd.Equals(TxtOldPwd.Text) == true)
			{
				if(TxtNewPwd.Text.Equals(TxtRetypePwd.Text) == true)
				{
					// Length is tested only after the two entries match, so a five-character entry
					// such as abc12 typed twice is rejected here and both new fields are cleared.
					if(TxtNewPwd.Text.Length >= 6)
					{
						CMSystem.GetInstance().SetSystemPassword(TxtNewPwd.Text);
						CMLogManager.GetInstance().SetLog("Password was exchanged ");
						MessageBox.Show("암호가 변경되었습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
						this.Close();
					}
					else
					{
						MessageBox.Show("새로운 암호는 6문자 이상이어야 합니다. 두 입력란에 새 암호를 다시 입력하십시오.", 
							"VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
						TxtNewPwd.Text = string.Empty;
						TxtRetypePwd.Text = string.Empty;
						TxtNewPwd.Focus();
					}
				}
				else
				{
					MessageBox.Show("입력한 암호가 일치하지 않습니다. 두 입력란에 새 암호를 다시 입력하십시오.", 
						"VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Error);
					TxtNewPwd.Text = string.Empty;
					TxtRetypePwd.Text = string.Empty;
					TxtNewPwd.Focus();
				}
			}
			else
			{
				MessageBox.Show("입력한 암호가 잘못되었습니다. 현재 암호를 다시 입력하십시오.", "VTS Manager", 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				TxtOldPwd.Text = string.Empty;
				TxtOldPwd.Focus();
			}


		}

		private void BtnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
	}
}
