/*
 * Base of the program's skinned dialogs: a fixed frame without control box or maximize button,
 * centred on its owner; the dialog's look comes from its BackgroundImage.
 */
using System.Windows.Forms;

namespace CMControl.Controls
{
	public class FormEx : Form
	{
		public FormEx()
		{
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.KeyPreview = true;
			this.StartPosition = FormStartPosition.CenterParent;
			this.BackgroundImageLayout = ImageLayout.None;
		}
	}
}
