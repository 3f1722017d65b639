/*
 * Dialog for browsing saved port-liveness HTML reports: choosing a day lists the matching files
 * from the portreport folder under the application path, and selecting a list item shows that file
 * in the embedded browser (on Mono, which has no browser engine, its text in a text box). Each list
 * item's Tag carries the full path, which the selection handler turns into the browser URL.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using CMControl.Controls;


namespace ConsoleManager
{
	/// <summary>
	/// PortLiveCheckReport 포트 라이브 출력보고서에 대한 요약 설명입니다.
	/// </summary>
	public class PortLiveCheckReport : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.DateTimePicker dtpReport;
		private System.Windows.Forms.WebBrowser webReport;
		private System.Windows.Forms.ListView lsvReport;
		private CMControl.Controls.CMBitmapButton btnClose;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.TextBox txtReport;
		private static string[] SEP = new string[]{"/"};

		public PortLiveCheckReport()
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();

			// Mono의 WebBrowser에는 HTML 엔진이 없어(Url = null은 NullReferenceException) 아무것도
			// 보이지 않으므로, 그 자리의 txtReport에 보고서의 글자를 보인다.
			if (Type.GetType("Mono.Runtime") != null)
			{
				txtReport = new System.Windows.Forms.TextBox();
				txtReport.Multiline = txtReport.ReadOnly = true;
				txtReport.WordWrap = false;
				txtReport.ScrollBars = System.Windows.Forms.ScrollBars.Both;
				txtReport.Bounds = webReport.Bounds;
				this.Controls.Add(txtReport);
				txtReport.BringToFront();
			}

			// Setting Value here raises ValueChanged when it differs from the designer value,
			// which fills the list for today as the dialog opens.
			dtpReport.Value = DateTime.Now;
		}

		/// <summary>
		/// 사용 중인 모든 리소스를 정리합니다.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortLiveCheckReport));
			this.lsvReport = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.dtpReport = new System.Windows.Forms.DateTimePicker();
			this.webReport = new System.Windows.Forms.WebBrowser();
			this.btnClose = new CMControl.Controls.CMBitmapButton();
			this.SuspendLayout();
			// 
			// lsvReport
			// 
			this.lsvReport.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.lsvReport.FullRowSelect = true;
			this.lsvReport.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.lsvReport.HideSelection = false;
			this.lsvReport.Location = new System.Drawing.Point(384, 113);
			this.lsvReport.MultiSelect = false;
			this.lsvReport.Name = "lsvReport";
			this.lsvReport.Size = new System.Drawing.Size(291, 70);
			this.lsvReport.TabIndex = 1;
			this.lsvReport.UseCompatibleStateImageBehavior = false;
			this.lsvReport.View = System.Windows.Forms.View.Details;
			this.lsvReport.SelectedIndexChanged += new System.EventHandler(this.lsvReport_SelectedIndexChanged);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Report File";
			this.columnHeader1.Width = 260;
			// 
			// dtpReport
			// 
			this.dtpReport.CustomFormat = "yyyy-MM-dd";
			this.dtpReport.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dtpReport.Location = new System.Drawing.Point(85, 113);
			this.dtpReport.Name = "dtpReport";
			this.dtpReport.Size = new System.Drawing.Size(165, 21);
			this.dtpReport.TabIndex = 0;
			this.dtpReport.Value = new System.DateTime(2011, 2, 22, 0, 0, 0, 0);
			this.dtpReport.ValueChanged += new System.EventHandler(this.dtpReport_ValueChanged);
			// 
			// webReport
			// 
			this.webReport.Location = new System.Drawing.Point(27, 236);
			this.webReport.MinimumSize = new System.Drawing.Size(20, 20);
			this.webReport.Name = "webReport";
			this.webReport.Size = new System.Drawing.Size(674, 376);
			this.webReport.TabIndex = 2;
			// 
			// btnClose
			// 
			this.btnClose.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_close_off;
			this.btnClose.Font = new System.Drawing.Font("굴림", 9F);
			this.btnClose.Location = new System.Drawing.Point(622, 627);
			this.btnClose.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_close_click;
			this.btnClose.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_close_disable;
			this.btnClose.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_close_off;
			this.btnClose.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_close_over;
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(61, 30);
			this.btnClose.TabIndex = 3;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// PortLiveCheckReport
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.ClientSize = new System.Drawing.Size(729, 674);
			this.ControlBox = false;
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.lsvReport);
			this.Controls.Add(this.dtpReport);
			this.Controls.Add(this.webReport);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PortLiveCheckReport";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Port Live Check Report";
			this.ResumeLayout(false);

		}
		#endregion

		private void dtpReport_ValueChanged(object sender, System.EventArgs e)
		{
			ShowReport(null);
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(Program.ApplicationPath).Append("/");
			sb.Append("portreport");
			System.Text.StringBuilder filter = new System.Text.StringBuilder();
			filter.Append("[");
			filter.Append(dtpReport.Value.ToString("yyyyMMdd"));
			// Brackets are not wildcards for GetFiles, so the filter matches names made of a
			// literal open bracket, the day's eight digits, anything, then ]pr.html; before the
			// first round there is no portreport folder and so no report.
			filter.Append("*]pr.html");
			string[] reportfiles = (!System.IO.Directory.Exists(sb.ToString()) ? new string[0] : System.IO.Directory.GetFiles(sb.ToString(),filter.ToString(),
				System.IO.SearchOption.TopDirectoryOnly));
			lsvReport.Items.Clear();
			foreach(string filename in reportfiles)
			{
				string tmpfilename = filename.Replace("\\", "/");
				// Backslashes become forward slashes first so splitting on / yields the bare file
				// name as the last part, used as the display text.
				string[] tmparray = tmpfilename.Split(SEP, StringSplitOptions.RemoveEmptyEntries);
				System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(tmparray[tmparray.Length - 1]);
				lvi.Tag = tmpfilename;
				lsvReport.Items.Add(lvi);
			}
		}

		private void lsvReport_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if(lsvReport.SelectedItems == null || 0 >= lsvReport.SelectedItems.Count
				|| lsvReport.SelectedItems[0] == null)
			{
				ShowReport(null);
				return;
			}
			System.Windows.Forms.ListViewItem selItem = lsvReport.SelectedItems[0];
			string filename = (string)selItem.Tag;
			ShowReport(filename);
		}

		private void ShowReport(string filename)
		{
			if (txtReport == null) webReport.Url = (filename == null ? null : new Uri(filename));
			else txtReport.Text = (filename == null ? "" : ReportText(filename));
		}

		// 보고서 HTML의 글자: 한 행에 한 줄, 칸 사이는 탭
		private static string ReportText(string filename)
		{
			string text = System.Text.RegularExpressions.Regex.Replace(System.IO.File.ReadAllText(filename, System.Text.Encoding.Default),
				"<head>.*</head>|[\r\n\t]", "", System.Text.RegularExpressions.RegexOptions.Singleline);
			text = System.Text.RegularExpressions.Regex.Replace(text, "</tr>|<br>", "\r\n");
			text = System.Text.RegularExpressions.Regex.Replace(text, "</t[dh]>", "\t");
			return System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>|&nbsp;", "");
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

	}
}
