/*
 * Port list of the main form: the ports (VTS_PORT rows) of the device selected in the tree.
 * Selection changes raise PortChange, a double click PortSetting. The Port menu reaches
 * ExecMenuItem, which dispatches on the item's text to the connections here, to
 * CMPortView.Edit.cs (rename, remove, memo, settings) and to CMPortView.Device.cs (remote
 * desktop, X-Window manager, port reset).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using CMControl.Library;

namespace CMControl
{
	public partial class CMPortView : UserControl
	{
		public event PortChangeEventHandler PortChange;
		public event PortSettingEventHandler PortSetting;
		public event ConsoleConnectEventHandler ConsoleConnect;

		private const string PORT_COLUMNS =
			"DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL, " +
			"DEST_IP, PORT_MEMO, OWNER_DEVICE_ID, OWNER_PORT_ID";

		private ListView LstPort;
		private DEVICE_INFO currentDevice = null;

		public CMPortView()
		{
			this.LstPort = new ListView();
			this.LstPort.Dock = DockStyle.Fill;
			this.LstPort.View = View.Details;
			this.LstPort.FullRowSelect = true;
			this.LstPort.HideSelection = false;
			this.LstPort.MultiSelect = true;
			this.LstPort.Columns.Add("No", 40, HorizontalAlignment.Right);
			this.LstPort.Columns.Add("Name", 120, HorizontalAlignment.Left);
			this.LstPort.Columns.Add("TCP Port", 60, HorizontalAlignment.Right);
			this.LstPort.Columns.Add("Server", 100, HorizontalAlignment.Left);
			this.LstPort.SelectedIndexChanged += new EventHandler(LstPort_SelectedIndexChanged);
			this.LstPort.DoubleClick += new EventHandler(LstPort_DoubleClick);
			this.Controls.Add(this.LstPort);
		}

		#region List

		// List view of the ports, for the parts in the other files.
		internal ListView List
		{
			get { return LstPort; }
		}

		// Device whose ports are listed, or null.
		public DEVICE_INFO CurrentDevice
		{
			get { return currentDevice; }
		}

		// PORT_INFO of the selected ports.
		public ArrayList SelectedPorts
		{
			get
			{
				ArrayList ports = new ArrayList();
				foreach (ListViewItem item in LstPort.SelectedItems)
				{
					ports.Add(item.Tag);
				}
				return ports;
			}
		}

		// DEVICE_NO of the listed device, or null.
		public object GetSelectedDevice()
		{
			if (currentDevice == null) return null;
			return currentDevice.DeviceNo;
		}

		public void SetDevice(DEVICE_INFO device)
		{
			currentDevice = device;

			LstPort.BeginUpdate();
			LstPort.Items.Clear();
			foreach (PORT_INFO port in GetPorts(device))
			{
				ListViewItem item = new ListViewItem(new string[] {
					(port.PortNo == null ? "" : port.PortNo), port.PortName, port.LocalPort, port.DestIP });
				item.Tag = port;
				LstPort.Items.Add(item);
			}
			LstPort.EndUpdate();

			RaisePortChange();
		}

		public void SetClear()
		{
			currentDevice = null;
			LstPort.Items.Clear();
			RaisePortChange();
		}

		// Lists the device's ports again and selects the port that was selected.
		internal void Reload()
		{
			if (currentDevice == null) return;

			string selected = (LstPort.SelectedItems.Count == 0 ? null : ((PORT_INFO)LstPort.SelectedItems[0].Tag).PortID);
			SetDevice(currentDevice);
			if (selected == null) return;
			foreach (ListViewItem item in LstPort.Items)
			{
				if (((PORT_INFO)item.Tag).PortID.Equals(selected)) item.Selected = true;
			}
		}

		// The ports of a REAL_DEV, NTXP_DEV or VTAL_DEV (none for other nodes), in port order.
		public static ArrayList GetPorts(DEVICE_INFO device)
		{
			ArrayList ports = new ArrayList();
			if (device == null) return ports;

			string portType;
			switch (device.DeviceType)
			{
				case "REAL_DEV": portType = "REAL"; break;
				case "NTXP_DEV": portType = "NTXP"; break;
				case "VTAL_DEV": portType = "VTAL"; break;
				default: return ports;
			}

			ArrayList rows = CMConnection.Select("SELECT " + PORT_COLUMNS + " FROM VTS_PORT WHERE DEVICE_ID = ? AND PORT_TYPE = ?",
				device.DeviceNo, portType);
			if (rows == null) return ports;

			foreach (string[] row in rows)
			{
				PORT_INFO port = ReadPort(row);
				if (portType.Equals("VTAL"))
				{
					if (!ReadOwner(port)) continue;
				}
				else
				{
					port.DeviceName = device.DeviceName;
					port.DeviceIP = device.DeviceIP;
				}
				ports.Add(port);
			}
			ports.Sort(new PortComparer());
			return ports;
		}

		// One VTS_PORT row, or null.
		public static PORT_INFO GetPort(string deviceId, string portId)
		{
			ArrayList rows = CMConnection.Select("SELECT " + PORT_COLUMNS + " FROM VTS_PORT WHERE DEVICE_ID = ? AND PORT_ID = ?",
				deviceId, portId);
			if (rows == null || rows.Count == 0) return null;
			return ReadPort((string[])rows[0]);
		}

		private static PORT_INFO ReadPort(string[] row)
		{
			PORT_INFO port = new PORT_INFO();
			port.DeviceID = row[0];
			port.DeviceType = row[1];
			port.PortID = row[2];
			port.PortType = row[3];
			port.PortNo = (row[4].Length == 0 ? null : row[4]);
			port.PortName = row[5];
			port.LocalPort = row[6];
			port.LocalProtocol = row[7];
			port.DestIP = row[8];
			port.Memo = row[9];
			port.OwnerDeviceID = row[10];
			port.OwnerPortID = row[11];
			return port;
		}

		// A picked (VTAL) port takes the owner port's connection fields and its device;
		// false when the owner is gone.
		private static bool ReadOwner(PORT_INFO port)
		{
			PORT_INFO owner = GetPort(port.OwnerDeviceID, port.OwnerPortID);
			DEVICE_INFO device = CMDeviceView.GetDevice(port.OwnerDeviceID);
			if (owner == null || device == null) return false;

			port.DeviceType = owner.DeviceType;
			port.DeviceName = device.DeviceName;
			port.DeviceIP = device.DeviceIP;
			port.PortNo = owner.PortNo;
			port.PortName = owner.PortName;
			port.LocalPort = owner.LocalPort;
			port.LocalProtocol = owner.LocalProtocol;
			port.DestIP = owner.DestIP;
			return true;
		}

		private class PortComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				PORT_INFO a = (PORT_INFO)x;
				PORT_INFO b = (PORT_INFO)y;
				int na, nb;
				bool ha = Int32.TryParse(a.PortNo, out na);
				bool hb = Int32.TryParse(b.PortNo, out nb);
				if (ha && hb && na != nb) return na.CompareTo(nb);
				if (ha != hb) return (ha ? -1 : 1);
				return String.Compare(a.PortName, b.PortName, StringComparison.OrdinalIgnoreCase);
			}
		}

		private void LstPort_SelectedIndexChanged(object sender, EventArgs e)
		{
			RaisePortChange();
		}

		private void LstPort_DoubleClick(object sender, EventArgs e)
		{
			ExecPortSetting();
		}

		#endregion

		#region Events

		internal void RaisePortChange()
		{
			if (PortChange == null) return;

			if (LstPort.SelectedItems.Count == 0)
			{
				PortChange(this, new PortChangeEventArgs("", null, "", null));
				return;
			}

			ListViewItem item = LstPort.SelectedItems[0];
			PORT_INFO port = (PORT_INFO)item.Tag;
			string itemType = (LstPort.SelectedItems.Count > 1 ? "MULTI" : port.PortType);
			PortChange(this, new PortChangeEventArgs(itemType, item, port.Memo, port));
		}

		internal void RaisePortSetting(PORT_INFO port)
		{
			if (PortSetting != null) PortSetting(this, new PortSettingEventArgs(port));
		}

		internal void RaiseConsoleConnect(ConsoleConnectEventArgs e)
		{
			if (ConsoleConnect != null) ConsoleConnect(this, e);
		}

		#endregion

		#region Menu

		public void ExecMenuItem(MenuItem item)
		{
			switch (item.Text)
			{
				case "&VTS Port":
					ConnectVtsPort();
					break;
				case "Remote Desktop":
					RemoteDesktop();
					break;
				case "X-Window Manager":
					XWindowManager();
					break;
				case "Direct Connect To Server":
					ConnectDirect();
					break;
				case "Port Reset":
					PortReset();
					break;
				case "Rename":
					RenamePort();
					break;
				case "Remove":
					RemovePort();
					break;
				case "Memo...":
					EditPortMemo();
					break;
			}
		}

		// Terminal through the console server: DEVICE_IP:LOCAL_PORT with LOCAL_PROTOCOL.
		public static ConsoleConnectEventArgs MakeVtsConnect(PORT_INFO port)
		{
			int tcpPort, protocol;
			if (!Int32.TryParse(port.LocalPort, out tcpPort)) tcpPort = 7000;
			if (!Int32.TryParse(port.LocalProtocol, out protocol)) protocol = ConsoleConnectEventArgs.PROTOCOL_TELNET;

			ConsoleConnectEventArgs e = new ConsoleConnectEventArgs(port.DeviceName + " - " + port.PortName, port.DeviceIP, tcpPort, protocol);
			e.PortInfo = port;
			return e;
		}

		// "&VTS Port": a terminal for each selected port of a console server.
		private void ConnectVtsPort()
		{
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (!port.DeviceType.Equals("REAL")) continue;
				RaiseConsoleConnect(MakeVtsConnect(port));
			}
		}

		// "Direct Connect To Server": a terminal straight to the port's server (DestIP).
		private void ConnectDirect()
		{
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (port.DestIP.Length == 0) continue;
				ConsoleConnectEventArgs e = new ConsoleConnectEventArgs(port.DeviceName + " - " + port.PortName, port.DestIP, 23, ConsoleConnectEventArgs.PROTOCOL_TELNET);
				e.PortInfo = port;
				RaiseConsoleConnect(e);
			}
		}

		#endregion
	}
}
