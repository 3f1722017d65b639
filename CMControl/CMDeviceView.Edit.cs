/*
 * Device tree editing (Device menu): groups, names, removal and memos of group and device nodes,
 * the VTAL group devices and their picked ports, the Windows devices and servers, and the
 * periodic reachability check of the console servers. Each change is written to VTS_DEVICE /
 * VTS_PORT at once and shown in the tree.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

using CMControl.Dialog;
using CMControl.Library;

namespace CMControl
{
	public partial class CMDeviceView
	{
		// Answers the edit dialogs and the remove questions instead of the user when set (tests):
		// it gets the dialog (a Form, not yet shown) or the question (a string) and returns the answer.
		public static Func<object, DialogResult> DialogAnswer = null;

		// TCP port the device check tries on each console server: its web interface.
		public static int DEVICE_CHECK_PORT = 80;
		private const int DEVICE_CHECK_TIMEOUT = 3000;

		private System.Windows.Forms.Timer checkTimer = null;
		private Hashtable checkResults = new Hashtable();	// DEVICE_NO -> bool (answered)
		private int checkRound = 0;							// a later Start/Stop drops older answers
		private bool checkRunning = false;

		#region Dialogs

		internal static DialogResult ShowEditDialog(Control view, Form dlg)
		{
			if (DialogAnswer != null) return DialogAnswer(dlg);
			return dlg.ShowDialog(view.FindForm());
		}

		// The values typed into a CMInputDlg, or null when it was cancelled.
		internal static string[] AskValues(Control view, string title, string[] labels, string[] values, bool multiline)
		{
			CMInputDlg dlg = new CMInputDlg(title, labels, values, multiline);
			try
			{
				if (ShowEditDialog(view, dlg) != DialogResult.OK) return null;
				return dlg.Values;
			}
			finally
			{
				dlg.Dispose();
			}
		}

		// A typed name, or null when cancelled or empty.
		internal static string AskName(Control view, string title, string name)
		{
			string[] values = AskValues(view, title, new string[] { "Name" }, new string[] { name }, false);
			if (values == null || values[0].Trim().Length == 0) return null;
			return values[0].Trim();
		}

		internal static bool Confirm(Control view, string question)
		{
			if (DialogAnswer != null) return (DialogAnswer(question) == DialogResult.Yes);
			return (MessageBox.Show(view.FindForm(), question, CMMessage.Message.PROGRAM_NAME, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
		}

		#endregion

		#region Edit

		// REAL, VTAL, NTXP and the *_GRP nodes hold groups and devices.
		private static bool IsFolder(DEVICE_INFO info)
		{
			return (info != null && (info.DeviceType.EndsWith("_GRP") ||
				(!info.DeviceType.Equals("ROOT") && info.DeviceType.Equals(info.RootType))));
		}

		// The *_GRP and *_DEV nodes are rows of VTS_DEVICE.
		private static bool IsRow(DEVICE_INFO info)
		{
			return (info != null && (info.DeviceType.EndsWith("_GRP") || info.DeviceType.EndsWith("_DEV")));
		}

		// Reads the tree again after a change of the data file, keeps the open nodes open and
		// selects selectNo (when given and found).
		private void ShowChange(string type, string selectNo)
		{
			ArrayList expanded = new ArrayList();
			foreach (string deviceType in new string[] { "ROOT", "REAL", "VTAL", "NTXP", "REAL_GRP", "VTAL_GRP", "NTXP_GRP" })
			{
				foreach (TreeNode node in GetNodes(deviceType))
				{
					if (node.IsExpanded) expanded.Add(((DEVICE_INFO)node.Tag).DeviceNo);
				}
			}

			RefreshTreeInformation(type);

			foreach (string deviceNo in expanded)
			{
				TreeNode node = FindNode(deviceNo);
				if (node != null) node.Expand();
			}
			if (selectNo != null)
			{
				TreeNode node = FindNode(selectNo);
				if (node != null && node != TreeDevice.SelectedNode)
				{
					TreeDevice.SelectedNode = node;
				}
				if (node != null) node.EnsureVisible();
			}
			ShowDeviceCheck();
		}

		// A new VTS_DEVICE row (a group or a device) under parent; shown and selected.
		private void InsertDevice(DEVICE_INFO parent, string deviceType, string name)
		{
			string deviceNo = CMConnection.GetNewNo("VTS_DEVICE", "DEVICE_NO");
			if (CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, PARENT_NO) VALUES (?, ?, ?, ?)",
				deviceNo, deviceType, name, parent.DeviceNo) <= 0) return;
			ShowChange(parent.RootType, deviceNo);
		}

		// "&New Group": a *_GRP node under the selected root or group.
		private void NewGroup()
		{
			DEVICE_INFO parent = SelectedDevice;
			if (!IsFolder(parent)) return;

			string name = AskName(this, "New Group", "");
			if (name == null) return;
			InsertDevice(parent, parent.RootType + "_GRP", name);
		}

		// "R&ename" (F2): the selected group or device.
		private void RenameNode()
		{
			DEVICE_INFO device = SelectedDevice;
			if (!IsRow(device)) return;

			string name = AskName(this, "Rename", device.DeviceName);
			if (name == null || name.Equals(device.DeviceName)) return;
			if (CMConnection.Execute("UPDATE VTS_DEVICE SET DEVICE_NAME = ? WHERE DEVICE_NO = ?", name, device.DeviceNo) <= 0) return;
			ShowChange(device.RootType, device.DeviceNo);
		}

		// "Re&move" (Del): the selected group or device, with what it holds: the groups and devices
		// below it, their ports, and the ports picked from them into group devices.
		private void RemoveNode()
		{
			DEVICE_INFO device = SelectedDevice;
			TreeNode node = TreeDevice.SelectedNode;
			if (!IsRow(device)) return;

			string question = "Remove \"" + device.DeviceName + "\"" + (node.Nodes.Count > 0 ? " and everything in it" : "") + "?";
			if (!Confirm(this, question)) return;

			ArrayList nodes = new ArrayList();
			nodes.Add(node);
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes.AddRange(((TreeNode)nodes[i]).Nodes);
			}
			foreach (TreeNode removed in nodes)
			{
				string deviceNo = ((DEVICE_INFO)removed.Tag).DeviceNo;
				CMConnection.Execute("DELETE FROM VTS_PORT WHERE DEVICE_ID = ?", deviceNo);
				CMConnection.Execute("DELETE FROM VTS_PORT WHERE PORT_TYPE = ? AND OWNER_DEVICE_ID = ?", "VTAL", deviceNo);
				CMConnection.Execute("DELETE FROM VTS_DEVICE WHERE DEVICE_NO = ?", deviceNo);
			}
			ShowChange(device.RootType, ((DEVICE_INFO)node.Parent.Tag).DeviceNo);
		}

		// "&Memo...": the memo of the selected group or device.
		private void EditMemo()
		{
			DEVICE_INFO device = SelectedDevice;
			if (!IsRow(device)) return;

			string[] values = AskValues(this, "Memo - " + device.DeviceName, new string[] { "Memo" }, new string[] { device.Memo }, true);
			if (values == null) return;
			if (CMConnection.Execute("UPDATE VTS_DEVICE SET DEVICE_MEMO = ? WHERE DEVICE_NO = ?", values[0], device.DeviceNo) <= 0) return;
			ShowChange(device.RootType, device.DeviceNo);
		}

		// "Add Group Device": a VTAL_DEV under VTAL / a VTAL_GRP.
		private void AddGroupDevice()
		{
			DEVICE_INFO parent = SelectedDevice;
			if (parent == null || !(parent.DeviceType.Equals("VTAL") || parent.DeviceType.Equals("VTAL_GRP"))) return;

			string name = AskName(this, "Add Group Device", "");
			if (name == null) return;
			InsertDevice(parent, "VTAL_DEV", name);
		}

		// "Add Port": picks existing ports (of console servers and Windows devices) into the
		// selected VTAL_DEV; a VTAL row names its owner port, whose type the port keeps.
		private void AddGroupPort()
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null || !device.DeviceType.Equals("VTAL_DEV")) return;

			ArrayList present = new ArrayList();
			foreach (PORT_INFO port in CMPortView.GetPorts(device))
			{
				present.Add(port.OwnerDeviceID + "/" + port.OwnerPortID);
			}
			ArrayList ports = new ArrayList();
			foreach (string deviceType in new string[] { "REAL_DEV", "NTXP_DEV" })
			{
				foreach (TreeNode node in GetNodes(deviceType))
				{
					foreach (PORT_INFO port in CMPortView.GetPorts((DEVICE_INFO)node.Tag))
					{
						if (!present.Contains(port.DeviceID + "/" + port.PortID)) ports.Add(port);
					}
				}
			}

			CMPortSelectDlg dlg = new CMPortSelectDlg(ports);
			try
			{
				if (ShowEditDialog(this, dlg) != DialogResult.OK) return;
				ports = dlg.CheckedPorts;
			}
			finally
			{
				dlg.Dispose();
			}
			if (ports.Count == 0) return;

			foreach (PORT_INFO port in ports)
			{
				CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, OWNER_DEVICE_ID, OWNER_PORT_ID) VALUES (?, ?, ?, ?, ?, ?)",
					device.DeviceNo, "VTAL", CMConnection.GetNewNo("VTS_PORT", "PORT_ID", "DEVICE_ID = ?", device.DeviceNo), "VTAL", port.DeviceID, port.PortID);
			}
			ShowChange(device.RootType, device.DeviceNo);
		}

		// "Add Device" (Windows...): an NTXP_DEV under NTXP / an NTXP_GRP.
		private void AddNTDevice()
		{
			DEVICE_INFO parent = SelectedDevice;
			if (parent == null || !(parent.DeviceType.Equals("NTXP") || parent.DeviceType.Equals("NTXP_GRP"))) return;

			string name = AskName(this, "Add Device", "");
			if (name == null) return;
			InsertDevice(parent, "NTXP_DEV", name);
		}

		// "Add Server" (Windows...): a server (an NTXP port: a name and an address) of the
		// selected NTXP_DEV. Opened for the settings of one of its servers (double click on
		// it), it edits that server.
		private void AddNTServer()
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null || !device.DeviceType.Equals("NTXP_DEV")) return;

			PORT_INFO server = CMPortView.SettingPort;
			if (server != null && !(server.PortType.Equals("NTXP") && server.DeviceID.Equals(device.DeviceNo))) server = null;

			string[] values = AskValues(this, (server == null ? "Add Server" : "Server - " + server.PortName),
				new string[] { "Name", "Address" }, (server == null ? null : new string[] { server.PortName, server.DestIP }), false);
			if (values == null) return;
			string name = values[0].Trim();
			string address = values[1].Trim();
			if (name.Length == 0 || address.Length == 0) return;

			if (server == null)
			{
				CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NAME, DEST_IP) VALUES (?, ?, ?, ?, ?, ?)",
					device.DeviceNo, "NTXP", CMConnection.GetNewNo("VTS_PORT", "PORT_ID", "DEVICE_ID = ?", device.DeviceNo), "NTXP", name, address);
			}
			else
			{
				CMConnection.Execute("UPDATE VTS_PORT SET PORT_NAME = ?, DEST_IP = ? WHERE DEVICE_ID = ? AND PORT_ID = ?",
					name, address, server.DeviceID, server.PortID);
			}
			ShowChange(device.RootType, device.DeviceNo);
		}

		#endregion

		#region Device Check

		// Device check (SYSTEM_CHECK_DEVICE, every SYSTEM_CHECK_INTERVAL ms): started when the
		// tree is loaded or the preferences are saved, stopped when it is cleared. Each REAL_DEV is
		// tried with a TCP connect to DEVICE_IP:DEVICE_CHECK_PORT; a device that did not answer is
		// shown in red.
		internal void StartDeviceCheck()
		{
			StopDeviceCheck();
			if (!CMSystem.SYSTEM_CHECK_DEVICE) return;

			checkTimer = new System.Windows.Forms.Timer();
			checkTimer.Interval = Math.Max(1000, CMSystem.SYSTEM_CHECK_INTERVAL);
			checkTimer.Tick += new EventHandler(CheckTimer_Tick);
			checkTimer.Start();
			CheckDevices();
		}

		private void StopDeviceCheck()
		{
			checkRound++;
			checkRunning = false;
			checkResults.Clear();
			if (checkTimer != null)
			{
				checkTimer.Stop();
				checkTimer.Dispose();
				checkTimer = null;
			}
		}

		private void CheckTimer_Tick(object sender, EventArgs e)
		{
			CheckDevices();
		}

		// Tries the devices on a worker thread; the answers are shown on the UI thread.
		private void CheckDevices()
		{
			if (checkRunning) return;

			ArrayList nodes = GetNodes("REAL_DEV");
			string[] deviceNos = new string[nodes.Count];
			string[] addresses = new string[nodes.Count];
			for (int i = 0; i < nodes.Count; i++)
			{
				DEVICE_INFO info = (DEVICE_INFO)((TreeNode)nodes[i]).Tag;
				deviceNos[i] = info.DeviceNo;
				addresses[i] = info.DeviceIP;
			}

			int round = checkRound;
			checkRunning = true;
			Thread thread = new Thread(delegate()
			{
				Hashtable results = new Hashtable();
				for (int i = 0; i < deviceNos.Length; i++)
				{
					results[deviceNos[i]] = TryConnect(addresses[i]);
				}
				try
				{
					BeginInvoke(new MethodInvoker(delegate() { EndCheck(round, results); }));
				}
				catch (Exception)
				{
					checkRunning = false;
				}
			});
			thread.IsBackground = true;
			thread.Start();
		}

		private void EndCheck(int round, Hashtable results)
		{
			if (round != checkRound) return;
			checkRunning = false;
			foreach (DictionaryEntry entry in results)
			{
				checkResults[entry.Key] = entry.Value;
			}
			ShowDeviceCheck();
		}

		// Colours the REAL_DEV nodes by the last answers.
		private void ShowDeviceCheck()
		{
			foreach (TreeNode node in GetNodes("REAL_DEV"))
			{
				object answered = checkResults[((DEVICE_INFO)node.Tag).DeviceNo];
				if (answered == null) continue;
				node.ForeColor = ((bool)answered ? Color.Empty : Color.Red);
			}
		}

		private static bool TryConnect(string address)
		{
			if (address == null || address.Trim().Length == 0) return false;
			try
			{
				using (TcpClient client = new TcpClient())
				{
					IAsyncResult result = client.BeginConnect(address.Trim(), DEVICE_CHECK_PORT, null, null);
					if (!result.AsyncWaitHandle.WaitOne(DEVICE_CHECK_TIMEOUT)) return false;
					client.EndConnect(result);
					return true;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion
	}
}
