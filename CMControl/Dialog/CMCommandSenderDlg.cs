/*
 * Terminal > Command Sender (F12): the open terminals with a tick each and one command box
 * (CommandFGC on CommandBGC). Send (or Enter) types the command and Enter into every ticked
 * terminal and empties the box; Close ends the dialog.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	public class CMCommandSenderDlg : Form
	{
		private CheckedListBox LstTerminal;
		private TextBox TxtCommand;
		private Button BtnSend;
		private Button BtnClose;
		private ArrayList terminals;

		// terms: the open terminal windows.
		public CMCommandSenderDlg(ArrayList terms)
		{
			this.terminals = terms;
			this.Text = "Command Sender";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			LstTerminal = new CheckedListBox();
			LstTerminal.CheckOnClick = true;
			LstTerminal.Location = new Point(12, 12);
			LstTerminal.Size = new Size(360, 130);
			foreach (Form term in terms)
			{
				LstTerminal.Items.Add(term.Text, false);
			}
			this.Controls.Add(LstTerminal);

			TxtCommand = new TextBox();
			TxtCommand.Location = new Point(12, 152);
			TxtCommand.Size = new Size(360, 21);
			TxtCommand.ForeColor = CMTerminalView.CommandFGC.Color;
			TxtCommand.BackColor = CMTerminalView.CommandBGC.Color;
			this.Controls.Add(TxtCommand);

			BtnSend = new Button();
			BtnSend.Text = "Send";
			BtnSend.Location = new Point(216, 184);
			BtnSend.Size = new Size(75, 23);
			BtnSend.Click += new EventHandler(BtnSend_Click);
			this.Controls.Add(BtnSend);

			BtnClose = new Button();
			BtnClose.Text = "Close";
			BtnClose.DialogResult = DialogResult.Cancel;
			BtnClose.Location = new Point(297, 184);
			BtnClose.Size = new Size(75, 23);
			this.Controls.Add(BtnClose);

			this.AcceptButton = BtnSend;
			this.CancelButton = BtnClose;
			this.ClientSize = new Size(384, 219);
			this.ActiveControl = TxtCommand;
		}

		private void BtnSend_Click(object sender, EventArgs e)
		{
			foreach (int index in LstTerminal.CheckedIndices)
			{
				Form term = (Form)terminals[index];
				if (term.IsDisposed) continue;
				CMTerminalView.SendCommand(term, TxtCommand.Text);
			}
			TxtCommand.Text = "";
			TxtCommand.Focus();
		}
	}
}
