/*
 * Device tree of the main form. Roots: ROOT (the program) holding REAL (console servers),
 * VTAL (groups of picked ports) and NTXP (Windows servers); under them the *_GRP and *_DEV
 * rows of VTS_DEVICE, placed by PARENT_NO. Each node's Tag is its DEVICE_INFO. Selecting a
 * node raises SelectDeviceChange; the Device menu reaches ExecMenuItem, which dispatches on the
 * item's text to the jobs here (connect), in CMDeviceView.Edit.cs (groups, names, memos, added
 * devices, device check) and in CMDeviceView.Addp.cs (discovery, parameters, firmware, reboot,
 * web interface).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using CMControl.Library;

namespace CMControl
{
	public partial class CMDeviceView : UserControl
	{
		public event TermColorChangeEventHandler TermColorChange;
		public event SelectDeviceChangeEventHandler SelectDeviceChange;
		public event ConsoleConnectEventHandler ConsoleConnect;
		public event SaveRegistryEventHandler SaveRegistry;

		public const string ROOT_TEXT = CMMessage.Message.PROGRAM_NAME;
		public const string REAL_TEXT = "Console Servers";
		public const string VTAL_TEXT = "Groups";
		public const string NTXP_TEXT = "Windows";

		private const string DEVICE_COLUMNS =
			"DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, DEVICE_LOGIN_ID, DEVICE_PASSWD, " +
			"PARENT_NO, DEVICE_MEMO, DEVICE_MAC, DEVICE_MODEL";

		private TreeView TreeDevice;

		public CMDeviceView()
		{
			this.TreeDevice = new TreeView();
			this.TreeDevice.Dock = DockStyle.Fill;
			this.TreeDevice.HideSelection = false;
			this.TreeDevice.FullRowSelect = true;
			this.TreeDevice.AfterSelect += new TreeViewEventHandler(TreeDevice_AfterSelect);
			this.TreeDevice.MouseDown += new MouseEventHandler(TreeDevice_MouseDown);
			this.Controls.Add(this.TreeDevice);
		}

		#region Tree

		// Tree view of the devices, for the parts in the other files.
		internal TreeView Tree
		{
			get { return TreeDevice; }
		}

		// DEVICE_INFO of the selected node, or null.
		public DEVICE_INFO SelectedDevice
		{
			get
			{
				if (TreeDevice.SelectedNode == null) return null;
				return (DEVICE_INFO)TreeDevice.SelectedNode.Tag;
			}
		}

		public void InitDeviceTreeView()
		{
			DestoryTreeView();

			if (!CMConnection.IsAlive()) return;

			LoadTree();
			TreeDevice.SelectedNode = TreeDevice.Nodes[0];

			StartDeviceCheck();
		}

		public void DestoryTreeView()
		{
			StopDeviceCheck();
			TreeDevice.Nodes.Clear();
		}

		// Every change is written to the data file when it is made; nothing is pending here.
		public void SaveDeviceInfo()
		{
		}

		// Reads the tree again and selects the node that was selected (type: the root whose
		// part changed; the whole tree is read).
		public void RefreshTreeInformation(string type)
		{
			if (TreeDevice.Nodes.Count == 0) return;

			string selected = (SelectedDevice == null ? type : SelectedDevice.DeviceNo);
			TreeDevice.BeginUpdate();
			TreeDevice.Nodes.Clear();
			LoadTree();
			TreeDevice.EndUpdate();

			TreeNode node = FindNode(selected);
			if (node == null) node = FindNode(type);
			if (node == null) node = TreeDevice.Nodes[0];
			TreeDevice.SelectedNode = null;
			TreeDevice.SelectedNode = node;
		}

		private void LoadTree()
		{
			TreeNode root = new TreeNode(ROOT_TEXT);
			root.Tag = new DEVICE_INFO("ROOT", "ROOT", ROOT_TEXT);
			TreeDevice.Nodes.Add(root);

			Hashtable nodes = new Hashtable();
			nodes["REAL"] = AddNode(root, new DEVICE_INFO("REAL", "REAL", REAL_TEXT));
			nodes["VTAL"] = AddNode(root, new DEVICE_INFO("VTAL", "VTAL", VTAL_TEXT));
			nodes["NTXP"] = AddNode(root, new DEVICE_INFO("NTXP", "NTXP", NTXP_TEXT));

			ArrayList rows = CMConnection.Select("SELECT " + DEVICE_COLUMNS + " FROM VTS_DEVICE ORDER BY DEVICE_NAME");
			if (rows == null) return;

			ArrayList infos = new ArrayList();
			foreach (string[] row in rows)
			{
				DEVICE_INFO info = ReadDevice(row);
				if (nodes.ContainsKey(info.RootType) && !nodes.ContainsKey(info.DeviceNo))
				{
					TreeNode node = new TreeNode(info.DeviceName);
					node.Tag = info;
					nodes[info.DeviceNo] = node;
					infos.Add(info);
				}
			}

			// Groups first, so that their devices follow them in each parent.
			foreach (bool groups in new bool[] { true, false })
			{
				foreach (DEVICE_INFO info in infos)
				{
					if (info.DeviceType.EndsWith("_GRP") != groups) continue;

					TreeNode node = (TreeNode)nodes[info.DeviceNo];
					TreeNode parent = (TreeNode)nodes[info.ParentNo];
					if (parent == null || parent == node || ((DEVICE_INFO)parent.Tag).RootType != info.RootType
						|| IsBelow(parent, node))
					{
						parent = (TreeNode)nodes[info.RootType];
					}
					parent.Nodes.Add(node);
				}
			}

			root.ExpandAll();
		}

		private static bool IsBelow(TreeNode node, TreeNode ancestor)
		{
			for (TreeNode n = node; n != null; n = n.Parent)
			{
				if (n == ancestor) return true;
			}
			return false;
		}

		private static DEVICE_INFO ReadDevice(string[] row)
		{
			DEVICE_INFO info = new DEVICE_INFO(row[0], row[1], row[2]);
			info.DeviceIP = row[3];
			info.LoginID = row[4];
			info.Passwd = row[5];
			info.ParentNo = row[6];
			info.Memo = row[7];
			info.MAC = row[8];
			info.Model = row[9];
			return info;
		}

		// A VTS_DEVICE row, or null.
		public static DEVICE_INFO GetDevice(string deviceNo)
		{
			ArrayList rows = CMConnection.Select("SELECT " + DEVICE_COLUMNS + " FROM VTS_DEVICE WHERE DEVICE_NO = ?", deviceNo);
			if (rows == null || rows.Count == 0) return null;
			return ReadDevice((string[])rows[0]);
		}

		internal TreeNode AddNode(TreeNode parent, DEVICE_INFO info)
		{
			TreeNode node = new TreeNode(info.DeviceName);
			node.Tag = info;
			parent.Nodes.Add(node);
			return node;
		}

		internal TreeNode FindNode(string deviceNo)
		{
			foreach (TreeNode node in TreeDevice.Nodes)
			{
				TreeNode found = FindNode(node, deviceNo);
				if (found != null) return found;
			}
			return null;
		}

		private TreeNode FindNode(TreeNode node, string deviceNo)
		{
			if (((DEVICE_INFO)node.Tag).DeviceNo.Equals(deviceNo)) return node;
			foreach (TreeNode child in node.Nodes)
			{
				TreeNode found = FindNode(child, deviceNo);
				if (found != null) return found;
			}
			return null;
		}

		// REAL_DEV nodes (the device check walks them).
		internal ArrayList GetNodes(string deviceType)
		{
			ArrayList list = new ArrayList();
			foreach (TreeNode node in TreeDevice.Nodes)
			{
				CollectNodes(node, deviceType, list);
			}
			return list;
		}

		private void CollectNodes(TreeNode node, string deviceType, ArrayList list)
		{
			if (((DEVICE_INFO)node.Tag).DeviceType.Equals(deviceType)) list.Add(node);
			foreach (TreeNode child in node.Nodes)
			{
				CollectNodes(child, deviceType, list);
			}
		}

		private void TreeDevice_AfterSelect(object sender, TreeViewEventArgs e)
		{
			RaiseSelectDeviceChange(true);
		}

		// Right click selects the node under the mouse, as a left click does.
		private void TreeDevice_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right) return;
			TreeNode node = TreeDevice.GetNodeAt(e.X, e.Y);
			if (node != null) TreeDevice.SelectedNode = node;
		}

		#endregion

		#region Events

		internal void RaiseSelectDeviceChange(bool reload)
		{
			TreeNode node = TreeDevice.SelectedNode;
			if (SelectDeviceChange == null || node == null) return;
			SelectDeviceChange(this, new SelectDeviceChangeEventArgs(node, ((DEVICE_INFO)node.Tag).Memo, reload));
		}

		internal void RaiseConsoleConnect(ConsoleConnectEventArgs e)
		{
			if (ConsoleConnect != null) ConsoleConnect(this, e);
		}

		internal void RaiseTermColorChange()
		{
			if (TermColorChange != null) TermColorChange(this, EventArgs.Empty);
		}

		internal void RaiseSaveRegistry()
		{
			if (SaveRegistry != null) SaveRegistry(this);
		}

		#endregion

		#region Menu

		public void ExecMenuItem(MenuItem item)
		{
			switch (item.Text)
			{
				case "Connect &All":
					ConnectAll();
					break;
				case "Web Interface HTTP":
					WebInterface(false);
					break;
				case "Web Interface HTTPS":
					WebInterface(true);
					break;
				case "Telnet/SSH/Raw":
					ConnectDevice();
					break;
				case "&Probe...":
					Probe();
					break;
				case "&Get Parameters...":
					GetParameters();
					break;
				case "Upgrade Firmware...":
					UpgradeFirmware();
					break;
				case "Reboot":
					Reboot();
					break;
				case "&New Group":
					NewGroup();
					break;
				case "R&ename":
					RenameNode();
					break;
				case "Re&move":
					RemoveNode();
					break;
				case "&Memo...":
					EditMemo();
					break;
				case "Add Group Device":
					AddGroupDevice();
					break;
				case "Add Port":
					AddGroupPort();
					break;
				case "Add Device":
					AddNTDevice();
					break;
				case "Add Server":
					AddNTServer();
					break;
			}
		}

		// A terminal for every port of the selected REAL_DEV / VTAL_DEV; remote desktop to every
		// server of an NTXP_DEV.
		private void ConnectAll()
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null) return;
			if (device.DeviceType.Equals("NTXP_DEV"))
			{
				foreach (PORT_INFO port in CMPortView.GetPorts(device))
				{
					if (port.DestIP.Length == 0) continue;
					try
					{
						System.Diagnostics.Process.Start(CMSystem.SYSTEM_REMOTE_ACCESS_PATH, port.DestIP);
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, port.PortName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return;
					}
				}
				return;
			}
			if (!device.DeviceType.Equals("REAL_DEV") && !device.DeviceType.Equals("VTAL_DEV")) return;

			foreach (PORT_INFO port in CMPortView.GetPorts(device))
			{
				if (!port.DeviceType.Equals("REAL")) continue;
				RaiseConsoleConnect(CMPortView.MakeVtsConnect(port));
			}
		}

		// A terminal to the console server itself.
		private void ConnectDevice()
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null || !device.DeviceType.Equals("REAL_DEV")) return;

			ConsoleConnectEventArgs e = new ConsoleConnectEventArgs(device.DeviceName, device.DeviceIP, 23, ConsoleConnectEventArgs.PROTOCOL_TELNET);
			e.LoginID = device.LoginID;
			e.Passwd = device.Passwd;
			e.Device = device;
			RaiseConsoleConnect(e);
		}

		#endregion
	}
}
