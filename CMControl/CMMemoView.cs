/*
 * Memo pane under the views: shows the memo of the selected device or port.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CMControl
{
	public class CMMemoView : UserControl
	{
		private TextBox TxtMemo;

		public CMMemoView()
		{
			this.TxtMemo = new TextBox();
			this.TxtMemo.Dock = DockStyle.Fill;
			this.TxtMemo.Multiline = true;
			this.TxtMemo.ReadOnly = true;
			this.TxtMemo.ScrollBars = ScrollBars.Vertical;
			this.TxtMemo.BackColor = SystemColors.Window;
			this.Controls.Add(this.TxtMemo);
		}

		// editable: the box takes input (the program always shows memos read-only).
		public void SetMemo(string memo, bool editable)
		{
			this.TxtMemo.Text = (memo == null ? "" : memo.Replace("\r\n", "\n").Replace("\n", "\r\n"));
			this.TxtMemo.ReadOnly = !editable;
		}

		public string GetMemo()
		{
			return this.TxtMemo.Text;
		}
	}
}
