/*
 * Raised by the port view when the port selection changes. ItemType: the selected port's
 * PortType (REAL, NTXP, VTAL), MULTI when several ports are selected, "" when none; Item: the
 * selected ListViewItem; PORT: its PORT_INFO (the first one for MULTI).
 */
using System;

namespace CMControl
{
	public delegate void PortChangeEventHandler(object sender, PortChangeEventArgs e);

	public class PortChangeEventArgs : EventArgs
	{
		private string itemType = "";
		private object item = null;
		private string memo = "";
		private PORT_INFO port = null;

		public PortChangeEventArgs()
		{
		}

		public PortChangeEventArgs(string itemType, object item, string memo, PORT_INFO port)
		{
			this.itemType = itemType;
			this.item = item;
			this.memo = (memo == null ? "" : memo);
			this.port = port;
		}

		public string ItemType
		{
			get { return itemType; }
			set { itemType = value; }
		}

		public object Item
		{
			get { return item; }
			set { item = value; }
		}

		public string Memo
		{
			get { return memo; }
			set { memo = value; }
		}

		public PORT_INFO PORT
		{
			get { return port; }
			set { port = value; }
		}
	}
}
