/*
 * Shows a password box and compares what is typed with the system password read from CMSystem when
 * the form loads. A match closes the dialog, sets LoginStatus on the owning ConsoleManager form
 * and logs the login. A mismatch shows a message, clears and refocuses the box, and logs the
 * failure. Esc closes the dialog, and Enter or the login button runs the check.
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
	/// CMLoginDlg에 대한 요약 설명입니다.
	/// </summary>
	public class CMLoginDlg : CMControl.Controls.FormEx
	{
		private string SystemPasswd;
		
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private CMControl.Controls.CMBitmapButton BtnLogin;
		private CMControl.Controls.CMBitmapButton BtnCancel;
		private System.Windows.Forms.TextBox TxtPasswd;

		public CMLoginDlg()
		{
			// Windows Forms 디자이너에 필요합니다.
			InitializeComponent();
		}

		#region Window Event Handler

		private void CMLoginDlg_Load(object sender, System.EventArgs e)
		{
			// Read once per showing, so PasswordCheck compares against the value from load time.
			SystemPasswd = CMControl.CMSystem.GetInstance().GetSystemPassword();
		}

		private void CMLoginDlg_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if(e.KeyChar == (char)27)
			{
				this.Close();
			}
		}

		private void PasswordCheck()
		{
			string passwd = TxtPasswd.Text;

			// Exact, case-sensitive comparison; if GetSystemPassword gave null, Equals returns
			// false and every attempt fails.
			if(passwd.Equals(SystemPasswd)) 
			{
				// Owner is read before Close. The cast throws unless the owner is a
				// ConsoleManager, and with no owner, setting LoginStatus throws after the dialog
				// has closed.
				ConsoleManager frm = (ConsoleManager)this.Owner;
				this.Close();
				
				frm.LoginStatus = true;				
				CMLogManager.GetInstance().SetLog("VTS Manager Login");
			}
			else
			{				
				MessageBox.Show("입력한 암호가 잘못되었습니다. 암호를 다시 입력하십시오.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Information);
				TxtPasswd.Text = string.Empty;
				TxtPasswd.Focus();
				CMLogManager.GetInstance().SetLog("VTS Manager Login failure");
			}
		}

		private void BtnLogin_Click(object sender, System.EventArgs e)
		{
			PasswordCheck();			
		}

		private void BtnCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void TxtPasswd_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			int keyasc = e.KeyChar;

			switch (keyasc)
			{
				// 27 is Esc.
				case 27:
					this.Close();
					break;
				// 13 is Enter and 10 is line feed; either runs the same check as the login button.
				case 13:
				case 10:
					PasswordCheck();
					break;
					
			}
		}

		#endregion

		/// <summary>
		/// 사용중인 모든 리소스를 정리합니다.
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
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMLoginDlg));
			this.BtnLogin = new CMControl.Controls.CMBitmapButton();
			this.BtnCancel = new CMControl.Controls.CMBitmapButton();
			this.TxtPasswd = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// BtnLogin
			// 
			this.BtnLogin.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.Font = new System.Drawing.Font("굴림", 9F);
			this.BtnLogin.Location = new System.Drawing.Point(210, 134);
			this.BtnLogin.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_ok_click;
			this.BtnLogin.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
			this.BtnLogin.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_ok_over;
			this.BtnLogin.Name = "BtnLogin";
			this.BtnLogin.Size = new System.Drawing.Size(61, 30);
			this.BtnLogin.TabIndex = 1;
			this.BtnLogin.Click += new System.EventHandler(this.BtnLogin_Click);
			// 
			// BtnCancel
			// 
			this.BtnCancel.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.Font = new System.Drawing.Font("굴림", 9F);
			this.BtnCancel.Location = new System.Drawing.Point(289, 134);
			this.BtnCancel.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_cancel_click;
			this.BtnCancel.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
			this.BtnCancel.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_cancel_over;
			this.BtnCancel.Name = "BtnCancel";
			this.BtnCancel.Size = new System.Drawing.Size(61, 30);
			this.BtnCancel.TabIndex = 2;
			this.BtnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
			// 
			// TxtPasswd
			// 
			this.TxtPasswd.Location = new System.Drawing.Point(246, 97);
			this.TxtPasswd.Name = "TxtPasswd";
			this.TxtPasswd.PasswordChar = '●';
			this.TxtPasswd.Size = new System.Drawing.Size(104, 21);
			this.TxtPasswd.TabIndex = 0;
			this.TxtPasswd.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.TxtPasswd_KeyPress);
			// 
			// CMLoginDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(374, 187);
			this.Controls.Add(this.TxtPasswd);
			this.Controls.Add(this.BtnCancel);
			this.Controls.Add(this.BtnLogin);
			this.Name = "CMLoginDlg";
			this.Text = "Login";
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CMLoginDlg_KeyPress);
			this.Load += new System.EventHandler(this.CMLoginDlg_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
