/*
 * Device > Connect > Telnet/SSH/Raw: the protocol and TCP port for a terminal to the console
 * server itself. Telnet and SSH fill in their ports (23, 22); for Raw the user types the port.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Garmeto.Console;

namespace CMControl.Dialog
{
	/// <summary>
	/// Asks for a protocol and TCP port before a terminal opens. The constructor shows the caller's
	/// port with Telnet ticked, and picking Telnet or SSH rewrites the port box. BtnOK_Click checks
	/// that the port lies in 1-65535 before closing with OK, and the caller then reads Protocol and
	/// Port.
	/// </summary>
	public class CMConnectDlg : Form
	{
		private RadioButton RdoTelnet;
		private RadioButton RdoSSH;
		private RadioButton RdoRaw;
		private TextBox TxtPort;
		private Button BtnOK;
		private Button BtnCancel;

		public CMConnectDlg(string title, int port)
		{
			this.Text = title;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			RdoTelnet = AddRadio("Telnet", 12);
			RdoSSH = AddRadio("SSH", 84);
			RdoRaw = AddRadio("Raw", 156);
			RdoTelnet.Checked = true;

			Label label = new Label();
			label.Text = "Port";
			label.Location = new Point(12, 44);
			label.Size = new Size(60, 16);
			this.Controls.Add(label);

			TxtPort = new TextBox();
			TxtPort.Location = new Point(84, 42);
			TxtPort.Size = new Size(80, 21);
			TxtPort.Text = port.ToString();
			this.Controls.Add(TxtPort);

			// Hooked only after Telnet is ticked, so the caller's port survives opening; hooked
			// earlier, it would be replaced with 23.
			RdoTelnet.CheckedChanged += new EventHandler(Protocol_CheckedChanged);
			// Raw has no handler: picking it unchecks the other radio, whose handler matches
			// neither branch, so the box keeps the last port, e.g. 22 after SSH.
			RdoSSH.CheckedChanged += new EventHandler(Protocol_CheckedChanged);

			BtnOK = new Button();
			BtnOK.Text = "OK";
			BtnOK.Location = new Point(72, 78);
			BtnOK.Size = new Size(75, 23);
			BtnOK.Click += new EventHandler(BtnOK_Click);
			this.Controls.Add(BtnOK);

			BtnCancel = new Button();
			BtnCancel.Text = "Cancel";
			BtnCancel.DialogResult = DialogResult.Cancel;
			BtnCancel.Location = new Point(153, 78);
			BtnCancel.Size = new Size(75, 23);
			this.Controls.Add(BtnCancel);

			this.AcceptButton = BtnOK;
			this.CancelButton = BtnCancel;
			this.ClientSize = new Size(240, 113);
		}

		private RadioButton AddRadio(string text, int x)
		{
			RadioButton radio = new RadioButton();
			radio.Text = text;
			radio.Location = new Point(x, 12);
			radio.Size = new Size(70, 20);
			this.Controls.Add(radio);
			return radio;
		}

		private void Protocol_CheckedChanged(object sender, EventArgs e)
		{
			if (RdoTelnet.Checked) TxtPort.Text = "23";
			if (RdoSSH.Checked) TxtPort.Text = "22";
		}

		private void BtnOK_Click(object sender, EventArgs e)
		{
			int port;
			// TryParse rejects empty or non-numeric text; on any failure the dialog stays open
			// with focus on the box.
			if (!Int32.TryParse(TxtPort.Text.Trim(), out port) || port <= 0 || port > 65535)
			{
				MessageBox.Show("Port : 1 - 65535", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				TxtPort.Focus();
				return;
			}
			this.DialogResult = DialogResult.OK;
		}

		public EProtocol Protocol
		{
			get
			{
				if (RdoSSH.Checked) return EProtocol.PROT_SSHAUTO;
				if (RdoRaw.Checked) return EProtocol.PROT_RAW;
				return EProtocol.PROT_TELNET;
			}
		}

		public int Port
		{
			// Throws on text that is not a number, so read it only after the dialog ended with OK,
			// when BtnOK_Click has checked it.
			get { return Int32.Parse(TxtPort.Text.Trim()); }
		}
	}
}
