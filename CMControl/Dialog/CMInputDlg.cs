/*
 * Text input for the device and port edits: one labelled box per value (a name, a memo, a
 * server's name and address). OK returns the typed values in Values; Esc or Cancel changes
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	public class CMInputDlg : Form
	{
		private TextBox[] TxtValues;
		private Button BtnOK;
		private Button BtnCancel;

		// labels: one box for each; values: their first contents; multiline: one tall box (memo).
		public CMInputDlg(string title, string[] labels, string[] values, bool multiline)
		{
			this.Text = title;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			int y = 12;
			TxtValues = new TextBox[labels.Length];
			for (int i = 0; i < labels.Length; i++)
			{
				Label label = new Label();
				label.Text = labels[i];
				label.Location = new Point(12, y);
				label.Size = new Size(300, 16);
				this.Controls.Add(label);
				y += 18;

				TextBox box = new TextBox();
				box.Name = "TxtValue" + i;
				box.Location = new Point(12, y);
				box.Size = new Size(300, 21);
				if (multiline)
				{
					box.Multiline = true;
					box.AcceptsReturn = true;
					box.ScrollBars = ScrollBars.Vertical;
					box.Height = 120;
				}
				box.Text = (values != null && i < values.Length && values[i] != null ? values[i] : "");
				this.Controls.Add(box);
				TxtValues[i] = box;
				y += box.Height + 10;
			}

			BtnOK = new Button();
			BtnOK.Text = "OK";
			BtnOK.DialogResult = DialogResult.OK;
			BtnOK.Location = new Point(156, y);
			BtnOK.Size = new Size(75, 23);
			this.Controls.Add(BtnOK);

			BtnCancel = new Button();
			BtnCancel.Text = "Cancel";
			BtnCancel.DialogResult = DialogResult.Cancel;
			BtnCancel.Location = new Point(237, y);
			BtnCancel.Size = new Size(75, 23);
			this.Controls.Add(BtnCancel);

			this.AcceptButton = (multiline ? null : BtnOK);
			this.CancelButton = BtnCancel;
			this.ClientSize = new Size(324, y + 35);
		}

		// Contents of the boxes, in the order of the labels.
		public string[] Values
		{
			get
			{
				string[] values = new string[TxtValues.Length];
				for (int i = 0; i < values.Length; i++)
				{
					values[i] = TxtValues[i].Text;
				}
				return values;
			}
		}
	}
}
