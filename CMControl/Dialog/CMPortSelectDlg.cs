/*
 * Port picker for Groups > Add Port: lists the given ports (console server ports and Windows
 * servers) with their devices; OK returns the checked ones in CheckedPorts.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	/// <summary>
	/// Lists the caller's ports unchecked; the caller reads CheckedPorts after ShowDialog returns
	/// OK.
	/// </summary>
	public class CMPortSelectDlg : Form
	{
		private ListView LstPort;
		private Button BtnOK;
		private Button BtnCancel;

		// ports: PORT_INFO of REAL or NTXP ports, DeviceName filled in.
		public CMPortSelectDlg(ArrayList ports)
		{
			this.Text = "Add Port";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(424, 317);

			LstPort = new ListView();
			LstPort.Name = "LstPort";
			LstPort.Location = new Point(12, 12);
			LstPort.Size = new Size(400, 258);
			LstPort.View = View.Details;
			// Rows start unchecked (the ListViewItem default), unlike CMDeviceListDlg, which
			// checks each row it adds.
			LstPort.CheckBoxes = true;
			LstPort.FullRowSelect = true;
			LstPort.Columns.Add("Device", 130, HorizontalAlignment.Left);
			LstPort.Columns.Add("No", 40, HorizontalAlignment.Right);
			LstPort.Columns.Add("Name", 130, HorizontalAlignment.Left);
			LstPort.Columns.Add("Type", 70, HorizontalAlignment.Left);
			// Each element is cast to PORT_INFO; any other type throws InvalidCastException here.
			foreach (PORT_INFO port in ports)
			{
				// A null PortNo (its default) shows as empty; PortType "NTXP" shows as Windows and
				// every other type as Console.
				ListViewItem item = new ListViewItem(new string[] {
					port.DeviceName, (port.PortNo == null ? "" : port.PortNo), port.PortName,
					(port.PortType.Equals("NTXP") ? "Windows" : "Console") });
				// The Tag keeps the caller's own PORT_INFO, so CheckedPorts hands back those
				// objects.
				item.Tag = port;
				LstPort.Items.Add(item);
			}
			this.Controls.Add(LstPort);

			BtnOK = new Button();
			BtnOK.Text = "OK";
			BtnOK.DialogResult = DialogResult.OK;
			BtnOK.Location = new Point(256, 282);
			BtnOK.Size = new Size(75, 23);
			this.Controls.Add(BtnOK);

			BtnCancel = new Button();
			BtnCancel.Text = "Cancel";
			BtnCancel.DialogResult = DialogResult.Cancel;
			BtnCancel.Location = new Point(337, 282);
			BtnCancel.Size = new Size(75, 23);
			this.Controls.Add(BtnCancel);

			this.AcceptButton = BtnOK;
			this.CancelButton = BtnCancel;
		}

		// PORT_INFO of the checked rows.
		public ArrayList CheckedPorts
		{
			get
			{
				ArrayList ports = new ArrayList();
				foreach (ListViewItem item in LstPort.Items)
				{
					// Checked rows in list order; an empty list when nothing is checked.
					if (item.Checked) ports.Add(item.Tag);
				}
				return ports;
			}
		}
	}
}
