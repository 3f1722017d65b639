/*
 * List of devices or results for the device jobs: the devices found by Probe (with check boxes;
 * OK returns the checked rows), the parameters of Get Parameters, the answers to Upgrade Firmware
 * and Reboot, the result of Port Reset. One row per device, the columns given by the caller.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	public class CMDeviceListDlg : Form
	{
		private ListView LstDevice;
		private Button BtnOK;
		private Button BtnCancel;

		// checkBoxes: rows to pick (OK and Cancel), else a result to read (OK only).
		public CMDeviceListDlg(string title, string[] columns, bool checkBoxes)
		{
			this.Text = title;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(784, 277);

			LstDevice = new ListView();
			LstDevice.Name = "LstDevice";
			LstDevice.Location = new Point(12, 12);
			LstDevice.Size = new Size(760, 218);
			LstDevice.View = View.Details;
			LstDevice.CheckBoxes = checkBoxes;
			LstDevice.FullRowSelect = true;
			foreach (string column in columns)
			{
				LstDevice.Columns.Add(column, TextWidth(column), HorizontalAlignment.Left);
			}
			this.Controls.Add(LstDevice);

			BtnOK = new Button();
			BtnOK.Text = "OK";
			BtnOK.DialogResult = DialogResult.OK;
			BtnOK.Location = new Point(checkBoxes ? 616 : 697, 242);
			BtnOK.Size = new Size(75, 23);
			this.Controls.Add(BtnOK);
			this.AcceptButton = BtnOK;
			this.CancelButton = BtnOK;

			if (checkBoxes)
			{
				BtnCancel = new Button();
				BtnCancel.Text = "Cancel";
				BtnCancel.DialogResult = DialogResult.Cancel;
				BtnCancel.Location = new Point(697, 242);
				BtnCancel.Size = new Size(75, 23);
				this.Controls.Add(BtnCancel);
				this.CancelButton = BtnCancel;
			}
		}

		// One row (checked when the list has check boxes); tag is returned by CheckedTags.
		public void AddRow(string[] values, object tag)
		{
			ListViewItem item = new ListViewItem(values);
			item.Tag = tag;
			item.Checked = true;
			LstDevice.Items.Add(item);

			// Each column as wide as its header or its widest cell.
			for (int i = 0; i < values.Length && i < LstDevice.Columns.Count; i++)
			{
				LstDevice.Columns[i].Width = Math.Max(LstDevice.Columns[i].Width, TextWidth(values[i]) + (i == 0 && LstDevice.CheckBoxes ? 20 : 0));
			}
		}

		private int TextWidth(string text)
		{
			return TextRenderer.MeasureText(text, LstDevice.Font).Width + 10;
		}

		// Tags of the checked rows.
		public ArrayList CheckedTags
		{
			get
			{
				ArrayList tags = new ArrayList();
				foreach (ListViewItem item in LstDevice.Items)
				{
					if (item.Checked) tags.Add(item.Tag);
				}
				return tags;
			}
		}
	}
}
