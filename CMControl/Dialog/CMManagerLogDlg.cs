/*
 * The program's own log (Log > VTS Manager Log...): the lines CMLogManager.SetLog wrote, one day
 * at a time (the day is picked above the text; today when the dialog opens).
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	/// <summary>
	/// Keeps no log text of its own: each change of the day picker reads that day's file again
	/// through ShowDay, replacing whatever the text box showed before.
	/// </summary>
	public class CMManagerLogDlg : Form
	{
		private DateTimePicker DtpDay;
		private TextBox TxtLog;
		private Button BtnClose;

		public CMManagerLogDlg()
		{
			this.Text = CMMessage.Message.PROGRAM_NAME + " Log";
			this.ClientSize = new Size(640, 420);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			this.DtpDay = new DateTimePicker();
			this.DtpDay.Name = "DtpDay";
			this.DtpDay.Format = DateTimePickerFormat.Custom;
			this.DtpDay.CustomFormat = "yyyy-MM-dd";
			this.DtpDay.Location = new Point(8, 8);
			this.DtpDay.Size = new Size(140, 21);
			// Set before ValueChanged is hooked up on the next line, so this assignment raises no
			// event; the constructor loads today's file itself at the end.
			this.DtpDay.Value = DateTime.Today;
			this.DtpDay.ValueChanged += new EventHandler(DtpDay_ValueChanged);

			this.TxtLog = new TextBox();
			this.TxtLog.Name = "TxtLog";
			this.TxtLog.Multiline = true;
			this.TxtLog.ReadOnly = true;
			this.TxtLog.WordWrap = false;
			this.TxtLog.ScrollBars = ScrollBars.Both;
			// A read-only text box takes the grey control colour by default; Window keeps the
			// usual text background.
			this.TxtLog.BackColor = SystemColors.Window;
			this.TxtLog.Location = new Point(8, 36);
			this.TxtLog.Size = new Size(624, 344);
			this.TxtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.BtnClose = new Button();
			this.BtnClose.Name = "BtnClose";
			this.BtnClose.Text = "Close";
			this.BtnClose.DialogResult = DialogResult.Cancel;
			this.BtnClose.Location = new Point(552, 388);
			this.BtnClose.Size = new Size(80, 24);
			this.BtnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.Controls.Add(this.DtpDay);
			this.Controls.Add(this.TxtLog);
			this.Controls.Add(this.BtnClose);
			// Close returns Cancel, and as CancelButton it also closes the form on Esc.
			this.CancelButton = this.BtnClose;

			ShowDay(this.DtpDay.Value);
		}

		private void DtpDay_ValueChanged(object sender, EventArgs e)
		{
			ShowDay(this.DtpDay.Value);
		}

		// The day's log file, or nothing when there is none.
		private void ShowDay(DateTime day)
		{
			string file = CMLogManager.GetInstance().GetLogFile(day);
			// Stays empty when the day has no file, so the box is cleared instead of still showing
			// the previous day's lines.
			string text = "";
			try
			{
				if (File.Exists(file))
				{
					// FileShare.ReadWrite lets the open succeed while another handle has the file
					// open for writing; a stricter share mode would fail with a sharing error
					// then.
					using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
					{
						text = reader.ReadToEnd();
					}
				}
			}
			catch (Exception e)
			{
				// Any failure (rights, path, sharing) shows the exception message in place of the
				// log.
				text = e.Message;
			}
			// The multiline box breaks lines only on CRLF: turning CRLF into LF first and then
			// every LF into CRLF makes "a\nb" and "a\r\nb" both "a\r\nb", with no doubled CR.
			this.TxtLog.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
		}
	}
}
