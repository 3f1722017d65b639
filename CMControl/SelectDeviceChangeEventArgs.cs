/*
 * Raised by the device view when another tree node is selected: Node (its Tag is the
 * DEVICE_INFO), the node's memo, and Reload (the port list is to be read again).
 */
using System;
using System.Windows.Forms;

namespace CMControl
{
	public delegate void SelectDeviceChangeEventHandler(object sender, SelectDeviceChangeEventArgs e);

	public class SelectDeviceChangeEventArgs : EventArgs
	{
		private TreeNode node;
		private string memo;
		private bool reload;

		public SelectDeviceChangeEventArgs(TreeNode node, string memo, bool reload)
		{
			this.node = node;
			this.memo = (memo == null ? "" : memo);
			this.reload = reload;
		}

		public TreeNode Node
		{
			get { return node; }
		}

		public string Memo
		{
			get { return memo; }
		}

		public bool Reload
		{
			get { return reload; }
		}
	}
}
