/*
 * Form base that tracks whether a user is logged in and notifies subscribers through
 * ChangeLoginStatus whenever LoginStatus is assigned.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using CMControl;


namespace ConsoleManager
{
	public class CMManager : System.Windows.Forms.Form
	{
		public static string		VTS_VERSION = "v2.1.2";
		public static string		VTS_TYPE	= "SELNONOR Technology";
		private			bool		isLogin		= false;
		private System.ComponentModel.IContainer components;

		public CMManager()
		{
			//
			// 디자이너 지원에 필요한 초기화
			//
			InitializeComponent();
		}

		#region Member Property
		public bool LoginStatus
		{
			set 
			{
				// The field is set before the event fires, so handlers reading LoginStatus see the
				// new value, and every assignment raises the event, even when the value is
				// unchanged.
				this.isLogin = value;
				ChangeLogin();
			}
			get
			{
				return this.isLogin;
			}
		}
		#endregion

		#region Event Handling
		/// <summary>
		/// Backing delegate for ChangeLoginStatus, which the explicit add and remove accessors
		/// combine into and remove from.
		/// </summary>
		private LoginStatusChangeEventHandler loginStatusChanged;

		public event LoginStatusChangeEventHandler ChangeLoginStatus
		{
			add 
			{
				loginStatusChanged += value;
			}
			remove 
			{
				loginStatusChanged -= value;
			}
		}

		private void ChangeLogin()
		{
			// With no subscribers the delegate is null and nothing is raised.
			if(loginStatusChanged != null)
			{
				LoginStatusChangeEventArgs e = new LoginStatusChangeEventArgs();
				e.LoginStatus = this.LoginStatus;
				loginStatusChanged(this, e);
			}
		}
		#endregion


		/// <summary>
		/// 사용 중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );			
		}

		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다.
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "CMManager";
			this.Text = "CMManager";
			this.ResumeLayout(false);

		}
	}
}
