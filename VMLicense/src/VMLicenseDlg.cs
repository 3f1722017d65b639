/*
 * Two fixed-size license dialogs that share no state with each other. VMEvaluationDlg, on load,
 * reads the end date from static fields shared within the module and computes the whole days left.
 * It then either shows that count or marks the period expired and disables the agree button. Its
 * buttons carry the DialogResult values OK, Cancel and Ignore, so a caller using ShowDialog learns
 * which one was pressed. VMLicenseInfoDlg is a fixed information panel whose two buttons return OK
 * or Cancel; VMLicenseKeyDlg is the same panel under the name the main form uses. VMLicenseDlg shows
 * the request key and takes a registration code, which it saves only when it verifies.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace VMLicense
{
	///////////////////////////////////////////////////////////////////////////
	// VMEvaluationDlg Class
	public class VMEvaluationDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Date strings shared across the module; the load handler parses them as yyyyMMdd, so each
		/// needs at least eight leading digits.
		/// </summary>
		internal static string	StartDate = "";
		internal static string	EndDate = "";
		/// <summary>
		/// Both load handlers call VMLicenseManager.GetLicensePeriod before reading the date
		/// fields. VMLicenseDlg's load handler calls VMLicenseManager.GetLicenseKey only while this
		/// key is still empty. CheckLicenseCode passes the key to GetLicenseDecodeKey to recover an
		/// end date from a registration code.
		/// </summary>
		internal static string	LicenseKey = "";
		internal static string	UseType = "";
		/// <summary>
		/// An empty SerialNo is what picks the trial-ended message over the registered-period-ended
		/// one once the date has passed.
		/// </summary>
		internal static string	SerialNo = "";

		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label Label_01;
		private System.Windows.Forms.Label Label_02;
		private System.Windows.Forms.Label Label_03;
		private System.Windows.Forms.Label Label_04;
		private System.Windows.Forms.Label Label_05;
		private System.Windows.Forms.Label Label_06;
		private System.Windows.Forms.Button BtnLicenseInfo;
		private System.Windows.Forms.Button BtnLicenseInsert;
		private System.Windows.Forms.Button BtnLicenseClose;
		private System.Windows.Forms.Button BtnLicenseAgree;
		private System.Windows.Forms.GroupBox GrpLicense;
		private System.Windows.Forms.PictureBox PicVTS;
		private System.Windows.Forms.Label LabPeriod;
		///////////////////////////////////////////////////////////////////////
		// Constructor
		public VMEvaluationDlg()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Frees the designer-held components only on explicit disposal, then lets the base form
		/// release its controls.
		/// </summary>
		protected override void Dispose ( bool disposing )
		{
			if ( disposing )
			{
				if(components != null)
                {
					components.Dispose();
				}
            }
            base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// The label and the two buttons at the bottom are children of GrpLicense, so their
		/// locations are relative to the group box and not to the form. Load is wired to Form1_Load
		/// at the end, so the period check runs each time the dialog is shown.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VMEvaluationDlg));
			this.PicVTS = new System.Windows.Forms.PictureBox();
			this.Label_01 = new System.Windows.Forms.Label();
			this.Label_02 = new System.Windows.Forms.Label();
			this.Label_03 = new System.Windows.Forms.Label();
			this.Label_04 = new System.Windows.Forms.Label();
			this.Label_05 = new System.Windows.Forms.Label();
			this.Label_06 = new System.Windows.Forms.Label();
			this.BtnLicenseInfo = new System.Windows.Forms.Button();
			this.BtnLicenseInsert = new System.Windows.Forms.Button();
			this.GrpLicense = new System.Windows.Forms.GroupBox();
			this.LabPeriod = new System.Windows.Forms.Label();
			this.BtnLicenseClose = new System.Windows.Forms.Button();
			this.BtnLicenseAgree = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.PicVTS)).BeginInit();
			this.GrpLicense.SuspendLayout();
			this.SuspendLayout();
			// 
			// PicVTS
			// 
			this.PicVTS.Image = (System.Drawing.Image)(resources.GetObject("PicVTS.Image"));
			this.PicVTS.Location = new System.Drawing.Point(24, 24);
			this.PicVTS.Name = "PicVTS";
			this.PicVTS.Size = new System.Drawing.Size(40, 32);
			this.PicVTS.TabIndex = 0;
			this.PicVTS.TabStop = false;
			// 
			// Label_01
			// 
			this.Label_01.Location = new System.Drawing.Point(80, 23);
			this.Label_01.Name = "Label_01";
			this.Label_01.Size = new System.Drawing.Size(184, 17);
			this.Label_01.TabIndex = 0;
			this.Label_01.Text = "VTS Manager v2.1.0";
			// 
			// Label_02
			// 
			this.Label_02.Location = new System.Drawing.Point(80, 48);
			this.Label_02.Name = "Label_02";
			this.Label_02.Size = new System.Drawing.Size(248, 17);
			this.Label_02.TabIndex = 1;
			this.Label_02.Text = "Copyright ⓒ 2007 SELNONOR Technologies.Inc";
			// 
			// Label_03
			// 
			this.Label_03.Location = new System.Drawing.Point(80, 66);
			this.Label_03.Name = "Label_03";
			this.Label_03.Size = new System.Drawing.Size(248, 17);
			this.Label_03.TabIndex = 2;
			this.Label_03.Text = "All rights reserved.";
			// 
			// Label_04
			// 
			this.Label_04.Location = new System.Drawing.Point(16, 86);
			this.Label_04.Name = "Label_04";
			this.Label_04.Size = new System.Drawing.Size(352, 17);
			this.Label_04.TabIndex = 3;
			this.Label_04.Text = "----------------------------------------------------------------------";
			// 
			// Label_05
			// 
			this.Label_05.Location = new System.Drawing.Point(52, 103);
			this.Label_05.Name = "Label_05";
			this.Label_05.Size = new System.Drawing.Size(304, 17);
			this.Label_05.TabIndex = 4;
			this.Label_05.Text = "VTS Manager을 사용해 주셔서 감사합니다.";
			// 
			// Label_06
			// 
			this.Label_06.Location = new System.Drawing.Point(96, 128);
			this.Label_06.Name = "Label_06";
			this.Label_06.Size = new System.Drawing.Size(176, 17);
			this.Label_06.TabIndex = 5;
			this.Label_06.Text = "이 복사본은 비등록판 입니다.";
			// 
			// BtnLicenseInfo
			// 
			this.BtnLicenseInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseInfo.Location = new System.Drawing.Point(112, 168);
			this.BtnLicenseInfo.Name = "BtnLicenseInfo";
			this.BtnLicenseInfo.Size = new System.Drawing.Size(136, 24);
			this.BtnLicenseInfo.TabIndex = 6;
			this.BtnLicenseInfo.Text = "등록안내 ...";
			this.BtnLicenseInfo.Click += new System.EventHandler(this.BtnLicenseInfo_Click);
			// 
			// BtnLicenseInsert
			// 
			this.BtnLicenseInsert.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BtnLicenseInsert.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseInsert.Location = new System.Drawing.Point(112, 200);
			this.BtnLicenseInsert.Name = "BtnLicenseInsert";
			this.BtnLicenseInsert.Size = new System.Drawing.Size(136, 24);
			this.BtnLicenseInsert.TabIndex = 7;
			this.BtnLicenseInsert.Text = "등록코드 입력 ...";
			this.BtnLicenseInsert.Click += new System.EventHandler(this.BtnLicenseInsert_Click);
			// 
			// GrpLicense
			// 
			this.GrpLicense.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.LabPeriod,
																					 this.BtnLicenseClose,
																					 this.BtnLicenseAgree});
			this.GrpLicense.Location = new System.Drawing.Point(16, 240);
			this.GrpLicense.Name = "GrpLicense";
			this.GrpLicense.Size = new System.Drawing.Size(336, 96);
			this.GrpLicense.TabIndex = 0;
			this.GrpLicense.TabStop = false;
			// 
			// LabPeriod
			// 
			this.LabPeriod.Location = new System.Drawing.Point(72, 24);
			this.LabPeriod.Name = "LabPeriod";
			this.LabPeriod.Size = new System.Drawing.Size(208, 17);
			this.LabPeriod.TabIndex = 0;
			this.LabPeriod.Text = "30일 평가기간중 ??일 남았습니다.";
			// 
			// BtnLicenseClose
			// 
			this.BtnLicenseClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnLicenseClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseClose.Location = new System.Drawing.Point(200, 56);
			this.BtnLicenseClose.Name = "BtnLicenseClose";
			this.BtnLicenseClose.Size = new System.Drawing.Size(88, 24);
			this.BtnLicenseClose.TabIndex = 0;
			this.BtnLicenseClose.Text = "종료";
			this.BtnLicenseClose.Click += new System.EventHandler(this.BtnLicenseClose_Click);
			// 
			// BtnLicenseAgree
			// 
			this.BtnLicenseAgree.DialogResult = System.Windows.Forms.DialogResult.Ignore;
			this.BtnLicenseAgree.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseAgree.Location = new System.Drawing.Point(56, 56);
			this.BtnLicenseAgree.Name = "BtnLicenseAgree";
			this.BtnLicenseAgree.Size = new System.Drawing.Size(88, 24);
			this.BtnLicenseAgree.TabIndex = 1;
			this.BtnLicenseAgree.Text = "동의함";
			this.BtnLicenseAgree.Click += new System.EventHandler(this.BtnLicenseAgree_Click);
			// 
			// VMEvaluationDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(368, 350);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.GrpLicense,
																		  this.BtnLicenseInsert,
																		  this.BtnLicenseInfo,
																		  this.Label_06,
																		  this.Label_05,
																		  this.Label_04,
																		  this.Label_03,
																		  this.Label_02,
																		  this.Label_01,
																		  this.PicVTS});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "VMEvaluationDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "30day-Evaluation";
			this.Load += new System.EventHandler(this.Form1_Load);
			((System.ComponentModel.ISupportInitialize)(this.PicVTS)).EndInit();
			this.GrpLicense.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		///////////////////////////////////////////////////////////////////////
		private void Form1_Load(object sender, System.EventArgs e)
		{
			//Check Period
			VMLicenseManager.GetLicensePeriod();

			//Check 30Day Evaluation
			DateTime	dStartDate = new DateTime(System.Int32.Parse(StartDate.Substring(0,4)), System.Int32.Parse(StartDate.Substring(4,2)), System.Int32.Parse(StartDate.Substring(6,2)));
			// Needs at least eight digits here too, or Substring or Parse throws and the form
			// fails to load.
			DateTime	dEndDate = new DateTime(System.Int32.Parse(EndDate.Substring(0,4)), System.Int32.Parse(EndDate.Substring(4,2)), System.Int32.Parse(EndDate.Substring(6,2)));
			// Subtracts the current time, not today's date, and Days truncates toward zero. An end
			// date of today, seen at 10:00, gives minus ten hours, so Days is 0 and the last day
			// still shows 0 days left. At the same hour the next day it gives minus 34 hours, so
			// Days is -1 and the expired branch runs.
			TimeSpan	dPeriod = dEndDate.Subtract(System.DateTime.Now);
			// Days goes out as a string and is parsed straight back, so the test below sees the
			// same integer that is displayed.
			string		strPeriod = dPeriod.Days.ToString();

			// The test is greater than -1, so zero counts as still inside the period and only
			// negative day counts expire.
			if ( (int)(System.Int32.Parse(strPeriod)) > -1 )
			{
				// For example, five whole days left puts "5" into the placeholder, replacing the
				// designer's "??" text.
				LabPeriod.Text = string.Format("30일 평가기간중 {0}일 남았습니다.", strPeriod);
			}
			else
			{
				// The red colour and the disabled button are set only on this branch. Each new
				// dialog instance starts from the designer's defaults.
				LabPeriod.ForeColor = Color.Red;
				// With agree disabled, the Ignore result can no longer be returned from this
				// dialog.
				BtnLicenseAgree.Enabled = false;
				if ( SerialNo.Equals("") )
				{
					LabPeriod.Text = "30일 평가기간이 종료되었습니다.";
				}
				else
				{
					LabPeriod.Text = "등록 사용기간이 만료되었습니다.";
				}
			}
		}
		///////////////////////////////////////////////////////////////////////
		private void BtnLicenseInfo_Click(object sender, System.EventArgs e)
		{
			string  StartupPath = "http://www.selnonor.com/";
			// Starts the browser executable by name with the address as its argument;
			// Process.Start throws if that executable cannot be found.
			ProcessStartInfo	CurProcInfo = new ProcessStartInfo("IEXPLORE.EXE");
			CurProcInfo.WindowStyle = ProcessWindowStyle.Normal;
			CurProcInfo.Arguments = StartupPath;
			// BtnLicenseInfo has no DialogResult, so opening the browser leaves this dialog open
			// and waiting.
			System.Diagnostics.Process.Start(CurProcInfo);
		}
		private void BtnLicenseInsert_Click(object sender, System.EventArgs e)
		{
			// The button's DialogResult is already OK, so a ShowDialog caller receives OK once the
			// form closes.
			Close();
		}
		/// <summary>
		/// The button's DialogResult is Ignore, so a ShowDialog caller receives Ignore from this
		/// click. That is only possible while the period has not expired.
		/// </summary>
		private void BtnLicenseAgree_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// The button's DialogResult is Cancel, which a ShowDialog caller receives once the form
		/// closes.
		/// </summary>
		private void BtnLicenseClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// VMLicenseInfoDlg Class
	public class VMLicenseInfoDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button BtnLicenseClose;
		private System.Windows.Forms.Button BtnLicenseInsert;
		private System.Windows.Forms.Label Label_06;
		private System.Windows.Forms.Label Label_05;
		private System.Windows.Forms.Label Label_04;
		private System.Windows.Forms.Label Label_03;
		private System.Windows.Forms.Label Label_02;
		private System.Windows.Forms.Label Label_01;
		private System.Windows.Forms.PictureBox PicVTS;

		private System.ComponentModel.Container components = null;
		///////////////////////////////////////////////////////////////////////
		// Constructor
		public VMLicenseInfoDlg()
		{
			InitializeComponent();
		}
		protected override void Dispose ( bool disposing )
		{
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
            base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Lays out the fixed panel. Load is wired to a handler that does nothing, so the designer
		/// texts are all the panel ever shows.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VMLicenseInfoDlg));
			this.BtnLicenseClose = new System.Windows.Forms.Button();
			this.BtnLicenseInsert = new System.Windows.Forms.Button();
			this.Label_06 = new System.Windows.Forms.Label();
			this.Label_05 = new System.Windows.Forms.Label();
			this.Label_04 = new System.Windows.Forms.Label();
			this.Label_03 = new System.Windows.Forms.Label();
			this.Label_02 = new System.Windows.Forms.Label();
			this.Label_01 = new System.Windows.Forms.Label();
			this.PicVTS = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.PicVTS)).BeginInit();
			this.SuspendLayout();
			// 
			// BtnLicenseClose
			// 
			this.BtnLicenseClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnLicenseClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseClose.Location = new System.Drawing.Point(240, 176);
			this.BtnLicenseClose.Name = "BtnLicenseClose";
			this.BtnLicenseClose.Size = new System.Drawing.Size(88, 24);
			this.BtnLicenseClose.TabIndex = 0;
			this.BtnLicenseClose.Text = "종료";
			this.BtnLicenseClose.Click += new System.EventHandler(this.BtnLicenseClose_Click);
			// 
			// BtnLicenseInsert
			// 
			this.BtnLicenseInsert.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.BtnLicenseInsert.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseInsert.Location = new System.Drawing.Point(88, 176);
			this.BtnLicenseInsert.Name = "BtnLicenseInsert";
			this.BtnLicenseInsert.Size = new System.Drawing.Size(136, 24);
			this.BtnLicenseInsert.TabIndex = 17;
			this.BtnLicenseInsert.Text = "등록코드 안내 ...";
			this.BtnLicenseInsert.Click += new System.EventHandler(this.BtnLicenseInsert_Click);
			// 
			// Label_06
			// 
			this.Label_06.Location = new System.Drawing.Point(88, 120);
			this.Label_06.Name = "Label_06";
			this.Label_06.Size = new System.Drawing.Size(176, 17);
			this.Label_06.TabIndex = 15;
			this.Label_06.Text = "이 복사본은 비등록판 입니다.";
			// 
			// Label_05
			// 
			this.Label_05.Location = new System.Drawing.Point(52, 97);
			this.Label_05.Name = "Label_05";
			this.Label_05.Size = new System.Drawing.Size(268, 16);
			this.Label_05.TabIndex = 14;
			this.Label_05.Text = "VTS Manager을 사용해 주셔서 감사합니다.";
			// 
			// Label_04
			// 
			this.Label_04.Location = new System.Drawing.Point(8, 80);
			this.Label_04.Name = "Label_04";
			this.Label_04.Size = new System.Drawing.Size(352, 17);
			this.Label_04.TabIndex = 13;
			this.Label_04.Text = "----------------------------------------------------------------------";
			// 
			// Label_03
			// 
			this.Label_03.Location = new System.Drawing.Point(72, 64);
			this.Label_03.Name = "Label_03";
			this.Label_03.Size = new System.Drawing.Size(248, 17);
			this.Label_03.TabIndex = 12;
			this.Label_03.Text = "All rights reserved.";
			// 
			// Label_02
			// 
			this.Label_02.Location = new System.Drawing.Point(72, 40);
			this.Label_02.Name = "Label_02";
			this.Label_02.Size = new System.Drawing.Size(248, 17);
			this.Label_02.TabIndex = 11;
			this.Label_02.Text = "Copyright ⓒ 2007 SELNONOR Technologies.Inc";
			// 
			// Label_01
			// 
			this.Label_01.Location = new System.Drawing.Point(72, 16);
			this.Label_01.Name = "Label_01";
			this.Label_01.Size = new System.Drawing.Size(184, 17);
			this.Label_01.TabIndex = 8;
			this.Label_01.Text = "VTS Manager v2.1.0";
			// 
			// PicVTS
			// 
			this.PicVTS.Image = (System.Drawing.Image)(resources.GetObject("PicVTS.Image"));
			this.PicVTS.Location = new System.Drawing.Point(16, 16);
			this.PicVTS.Name = "PicVTS";
			this.PicVTS.Size = new System.Drawing.Size(40, 32);
			this.PicVTS.TabIndex = 9;
			this.PicVTS.TabStop = false;
			// 
			// VMLicenseInfoDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(352, 222);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.BtnLicenseInsert,
																		  this.Label_06,
																		  this.Label_05,
																		  this.Label_04,
																		  this.Label_03,
																		  this.Label_02,
																		  this.Label_01,
																		  this.PicVTS,
																		  this.BtnLicenseClose});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "VMLicenseInfoDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "License";
			this.Load += new System.EventHandler(this.VMLicenseInfoDlg_Load);
			((System.ComponentModel.ISupportInitialize)(this.PicVTS)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion /////////////////////////////////////////////////////////////
		/// <summary>
		/// Returns OK to a ShowDialog caller through the button's DialogResult; nothing else
		/// happens here.
		/// </summary>
		private void BtnLicenseInsert_Click(object sender, System.EventArgs e)
		{
			Close();
		}
		/// <summary>
		/// The button's DialogResult is Cancel, so a ShowDialog caller receives Cancel.
		/// </summary>
		private void BtnLicenseClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Wired to Load but empty, so every label keeps its designer text.
		/// </summary>
		private void VMLicenseInfoDlg_Load(object sender, System.EventArgs e)
		{
		}
	}

	///////////////////////////////////////////////////////////////////////////
	// VMLicenseKeyDlg Class
	public class VMLicenseKeyDlg : VMLicenseInfoDlg
	{
	}

	///////////////////////////////////////////////////////////////////////////
	// VMLicenseDlg Class
	public class VMLicenseDlg : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label Label_01;
		private System.Windows.Forms.Label Label_02;
		private System.Windows.Forms.Label Label_03;
		private System.Windows.Forms.TextBox TxtLicenseKey;
		private System.Windows.Forms.TextBox TxtLicenseCode;
		private System.Windows.Forms.Label LabPeriod;
		private System.Windows.Forms.Label LabMessage;
		private System.Windows.Forms.Button BtnLicenseOK;
		private System.Windows.Forms.Button BtnLicenseClose;
		///////////////////////////////////////////////////////////////////////
		// Constructor
		public VMLicenseDlg()
		{
			InitializeComponent();
		}
		protected override void Dispose ( bool disposing )
		{
			if ( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.Label_01 = new System.Windows.Forms.Label();
			this.Label_02 = new System.Windows.Forms.Label();
			this.Label_03 = new System.Windows.Forms.Label();
			this.TxtLicenseKey = new System.Windows.Forms.TextBox();
			this.TxtLicenseCode = new System.Windows.Forms.TextBox();
			this.LabPeriod = new System.Windows.Forms.Label();
			this.LabMessage = new System.Windows.Forms.Label();
			this.BtnLicenseOK = new System.Windows.Forms.Button();
			this.BtnLicenseClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// Label_01
			// 
			this.Label_01.Location = new System.Drawing.Point(16, 16);
			this.Label_01.Name = "Label_01";
			this.Label_01.Size = new System.Drawing.Size(184, 17);
			this.Label_01.TabIndex = 0;
			this.Label_01.Text = "VTS Manager v2.1.0";
			// 
			// Label_02
			// 
			this.Label_02.Location = new System.Drawing.Point(16, 44);
			this.Label_02.Name = "Label_02";
			this.Label_02.Size = new System.Drawing.Size(336, 17);
			this.Label_02.TabIndex = 1;
			this.Label_02.Text = "등록코드를 받으려면 아래의 요청키를 보내 주십시오.";
			// 
			// TxtLicenseKey
			// 
			this.TxtLicenseKey.Location = new System.Drawing.Point(16, 64);
			this.TxtLicenseKey.Name = "TxtLicenseKey";
			this.TxtLicenseKey.ReadOnly = true;
			this.TxtLicenseKey.Size = new System.Drawing.Size(336, 21);
			this.TxtLicenseKey.TabIndex = 2;
			// 
			// Label_03
			// 
			this.Label_03.Location = new System.Drawing.Point(16, 96);
			this.Label_03.Name = "Label_03";
			this.Label_03.Size = new System.Drawing.Size(336, 17);
			this.Label_03.TabIndex = 3;
			this.Label_03.Text = "등록코드";
			// 
			// TxtLicenseCode
			// 
			this.TxtLicenseCode.Location = new System.Drawing.Point(16, 116);
			this.TxtLicenseCode.Name = "TxtLicenseCode";
			this.TxtLicenseCode.Size = new System.Drawing.Size(336, 21);
			this.TxtLicenseCode.TabIndex = 4;
			// 
			// LabPeriod
			// 
			this.LabPeriod.Location = new System.Drawing.Point(16, 148);
			this.LabPeriod.Name = "LabPeriod";
			this.LabPeriod.Size = new System.Drawing.Size(336, 17);
			this.LabPeriod.TabIndex = 5;
			// 
			// LabMessage
			// 
			this.LabMessage.ForeColor = System.Drawing.Color.Red;
			this.LabMessage.Location = new System.Drawing.Point(16, 168);
			this.LabMessage.Name = "LabMessage";
			this.LabMessage.Size = new System.Drawing.Size(336, 17);
			this.LabMessage.TabIndex = 6;
			// 
			// BtnLicenseOK
			// 
			this.BtnLicenseOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseOK.Location = new System.Drawing.Point(88, 196);
			this.BtnLicenseOK.Name = "BtnLicenseOK";
			this.BtnLicenseOK.Size = new System.Drawing.Size(88, 24);
			this.BtnLicenseOK.TabIndex = 7;
			this.BtnLicenseOK.Text = "등록";
			this.BtnLicenseOK.Click += new System.EventHandler(this.BtnLicenseOK_Click);
			// 
			// BtnLicenseClose
			// 
			this.BtnLicenseClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BtnLicenseClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.BtnLicenseClose.Location = new System.Drawing.Point(192, 196);
			this.BtnLicenseClose.Name = "BtnLicenseClose";
			this.BtnLicenseClose.Size = new System.Drawing.Size(88, 24);
			this.BtnLicenseClose.TabIndex = 8;
			this.BtnLicenseClose.Text = "종료";
			this.BtnLicenseClose.Click += new System.EventHandler(this.BtnLicenseClose_Click);
			// 
			// VMLicenseDlg
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(368, 236);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.BtnLicenseClose,
																		  this.BtnLicenseOK,
																		  this.LabMessage,
																		  this.LabPeriod,
																		  this.TxtLicenseCode,
																		  this.Label_03,
																		  this.TxtLicenseKey,
																		  this.Label_02,
																		  this.Label_01});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "VMLicenseDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Registration";
			this.Load += new System.EventHandler(this.VMLicenseDlg_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		///////////////////////////////////////////////////////////////////////
		private void VMLicenseDlg_Load(object sender, System.EventArgs e)
		{
			// Refreshes the shared date fields before the period label below reads them. The label
			// shows the raw strings, without parsing them.
			VMLicenseManager.GetLicensePeriod();
			if ( VMEvaluationDlg.LicenseKey.Equals("") )
			{
				VMLicenseManager.GetLicenseKey();
			}
			LabPeriod.Text = string.Format("사용기간 : {0} ~ {1}", VMEvaluationDlg.StartDate, VMEvaluationDlg.EndDate);
			try
			{
				// The request key is shown read-only. If building it throws, the box stays empty
				// and only the red message line explains why.
				TxtLicenseKey.Text = VMLicenseManager.BuildLicenseKey(VMEvaluationDlg.LicenseKey);
			}
			catch (Exception)
			{
				// 디스크 일련번호를 읽지 못하면 (Linux 등) 요청키를 만들 수 없다.
				LabMessage.Text = "이 컴퓨터의 요청키를 만들 수 없습니다.";
			}
		}
		private void BtnLicenseOK_Click(object sender, System.EventArgs e)
		{
			// The code is trimmed and upper-cased so that it can match the uppercase hex produced
			// by the X12 format in CheckLicenseCode. For example, " 0a1bc-…" becomes "0A1BC-…".
			string	code = TxtLicenseCode.Text.Trim().ToUpper();
			string	enddate = CheckLicenseCode(code);

			// A null result covers a malformed code, a code for another machine, or a date already
			// past. The form stays open so the user can correct the code and retry.
			if ( enddate == null )
			{
				LabMessage.Text = "등록코드가 올바르지 않습니다.";
				return;
			}
			// The normalized code is saved together with its decoded end date, and only after it
			// has verified.
			VMLicenseManager.SetEndDate(enddate, code);
			// BtnLicenseOK has no DialogResult in the designer, so OK is set here. The early
			// return above never sets it.
			this.DialogResult = DialogResult.OK;
			Close();
		}
		/// <summary>
		/// 등록코드는 HasLicense와 같은 형식 "XXXYY-XXXYY-XXXYY-XXXYY": X는 이 컴퓨터의 디스크
		/// 일련번호(+seed) 12자리, Y는 LicenseKey로 감춘 종료일. 맞으면 종료일, 아니면 null.
		/// </summary>
		private string CheckLicenseCode(string code)
		{
			try
			{
				// The prefix loop runs before the count and length checks. Any group shorter than
				// three characters makes Substring throw, and the catch turns that into null.
				string[]	part = code.Split('-');
				string		hdd = "";
				for ( int i = 0; i < part.Length; i++ )
				{
					hdd += part[i].Substring(0, 3);
				}
				// A length of 23 is four five-character groups plus three dashes. The first three
				// characters of each group are concatenated and compared with the disk serial plus
				// the constant, formatted as 12 zero-padded uppercase hex digits. For example, a
				// sum of 0x1A2B gives "000000001A2B", so the groups must begin "000", "000", "000"
				// and "1A2".
				if ( part.Length != 4 || code.Length != 23 ||
					!hdd.Equals(String.Format("{0:X12}", VMLicenseManager.GetHddSerial() + 0x26434A5)) )
				{
					return null;
				}
				string		enddate = VMLicenseManager.GetLicenseDecodeKey(code, VMEvaluationDlg.LicenseKey);
				// An end date of today is accepted, since only dates strictly before today fail. A
				// decoded value that is not eight digits in yyyyMMdd form makes ParseExact throw,
				// and the catch returns null.
				if ( DateTime.ParseExact(enddate, "yyyyMMdd", null) < DateTime.Today )
				{
					return null;
				}
				return enddate;
			}
			catch (Exception)
			{
				// Every failure inside the check, including exceptions from the license manager
				// calls, ends as null. The caller therefore reports all of them with the same
				// invalid-code message.
				return null;
			}
		}
		/// <summary>
		/// The button's DialogResult is Cancel, so the caller receives Cancel whether or not a code
		/// was tried first.
		/// </summary>
		private void BtnLicenseClose_Click(object sender, System.EventArgs e)
		{
			Close();
		}
	}
}
