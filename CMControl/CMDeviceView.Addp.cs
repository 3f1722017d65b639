/*
 * Device jobs over the network (Device menu): ADDP discovery of console servers, their
 * parameters, firmware upgrade, reboot, and the device's web interface.
 * ADDP requests go to CMSystem.SYSTEM_ADDP_ADDRESS ("address" or "address:port", port 2362 by
 * default; the multicast group 224.0.5.128 unless set). Firmware goes to the device's web
 * interface, http://DEVICE_IP:DEVICE_CHECK_PORT/upload. Dialogs are answered by DialogAnswer
 * when it is set (CMDeviceView.Edit.cs).
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using CMAddp;
using CMControl.Dialog;
using CMControl.Library;

namespace CMControl
{
	public partial class CMDeviceView
	{
		private const int ADDP_PORT = 2362;
		private const int ADDP_WAIT = 2000;			// ms to wait for the devices' replies
		private const int ADDP_REBOOT_WAIT = 5000;	// ms to wait for a reboot reply

		// A console server found by Probe is stored with its factory login (DEVICE_LOGIN_ID,
		// DEVICE_PASSWD: also the ADDP reboot password) and one VTS_PORT row per serial port n:
		// "Port n", LOCAL_PORT 2100 + n with LOCAL_PROTOCOL 4 (Raw), the device's raw TCP port of
		// serial port n (the stand-in's console ports sit at its base + n, base 2100).
		private const string FACTORY_LOGIN_ID = "root";
		private const string FACTORY_PASSWD = "dbps";
		private const int RAW_PORT_BASE = 2100;
		private const string RAW_PROTOCOL = "4";

		private const string FIRMWARE_URL = "http://{0}:{1}/upload";

		// CMAddpSocket.Destination from the setting "address[:port]".
		private static void SetAddpDestination()
		{
			string[] parts = CMSystem.SYSTEM_ADDP_ADDRESS.Trim().Split(':');
			IPAddress address;
			int port;
			if (!IPAddress.TryParse(parts[0], out address)) address = IPAddress.Parse("224.0.5.128");
			if (parts.Length < 2 || !Int32.TryParse(parts[1], out port)) port = ADDP_PORT;
			CMAddpSocket.Destination = new IPEndPoint(address, port);
		}

		// A file dialog, answered by DialogAnswer when it is set.
		internal static DialogResult ShowFileDialog(Control view, CommonDialog dlg)
		{
			if (DialogAnswer != null) return DialogAnswer(dlg);
			return dlg.ShowDialog(view.FindForm());
		}

		// ADDP payload naming the device by its MAC (and the password for a reboot); false when
		// the device has no MAC.
		private static bool MakeDevicePayload(DEVICE_INFO device, bool password, out PAYLOAD_FORMAT pf)
		{
			pf = new PAYLOAD_FORMAT();
			if (device.MAC.Trim().Length == 0) return false;
			try
			{
				pf.Set(ADDP_CODE.ADDP_MAC, PhysicalAddress.Parse(device.MAC.Trim().ToUpper()).GetAddressBytes());
			}
			catch (FormatException)
			{
				return false;
			}
			if (password) pf.Set(ADDP_CODE.ADDP_PASSWORD, Encoding.Default.GetBytes(device.Passwd));
			return true;
		}

		// DEVICE_INFO of the REAL_DEV nodes at or below the selected node.
		private ArrayList GetSelectedRealDevices()
		{
			ArrayList devices = new ArrayList();
			if (Tree.SelectedNode == null) return devices;

			ArrayList nodes = new ArrayList();
			CollectNodes(Tree.SelectedNode, "REAL_DEV", nodes);
			foreach (TreeNode node in nodes)
			{
				devices.Add(node.Tag);
			}
			return devices;
		}

		// "&Probe...": finds console servers and adds the chosen ones as REAL_DEV.
		private void Probe()
		{
			SetAddpDestination();
			Cursor = Cursors.WaitCursor;
			CMAddpSocket socket = new CMAddpSocket();
			socket.SendMessage(socket.MakeMessage(ADDP_CMD.ADDP_DISCOVERY_REQ, new PAYLOAD_FORMAT()));
			Thread.Sleep(ADDP_WAIT);
			socket.Close();
			Cursor = Cursors.Default;

			CMDeviceListDlg dlg = new CMDeviceListDlg("Probe", new string[] { "MAC", "IP", "Name", "Model", "Firmware", "Ports" }, true);
			Hashtable found = new Hashtable();
			foreach (PAYLOAD_FORMAT pf in socket.PayloadList.ToArray())
			{
				string mac = pf.Get(ADDP_CODE.ADDP_MAC);
				if (mac.Length == 0 || found.ContainsKey(mac)) continue;
				found[mac] = pf;
				dlg.AddRow(new string[] { mac, pf.Get(ADDP_CODE.ADDP_IPADDR), pf.Get(ADDP_CODE.ADDP_NAME),
					pf.Get(ADDP_CODE.ADDP_HWNAME), pf.Get(ADDP_CODE.ADDP_FEPREV), pf.Get(ADDP_CODE.ADDP_PORT_CNT) }, pf);
			}
			if (ShowEditDialog(this, dlg) != DialogResult.OK) return;

			// New devices go into the selected group (or the selected device's group).
			string parentNo = "REAL";
			DEVICE_INFO selected = SelectedDevice;
			if (selected != null && selected.DeviceType.Equals("REAL_GRP")) parentNo = selected.DeviceNo;
			if (selected != null && selected.DeviceType.Equals("REAL_DEV")) parentNo = selected.ParentNo;

			foreach (PAYLOAD_FORMAT pf in dlg.CheckedTags)
			{
				AddProbedDevice(pf, parentNo);
			}
			RefreshTreeInformation("REAL");
		}

		// One found device and its ports; a device whose MAC is already stored is not added again.
		private static void AddProbedDevice(PAYLOAD_FORMAT pf, string parentNo)
		{
			string mac = pf.Get(ADDP_CODE.ADDP_MAC);
			ArrayList known = CMConnection.Select("SELECT DEVICE_NO FROM VTS_DEVICE WHERE DEVICE_MAC = ?", mac);
			if (known == null || known.Count > 0) return;

			string ip = pf.Get(ADDP_CODE.ADDP_IPADDR);
			string name = pf.Get(ADDP_CODE.ADDP_NAME);
			string deviceNo = CMConnection.GetNewNo("VTS_DEVICE", "DEVICE_NO");
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, DEVICE_LOGIN_ID, DEVICE_PASSWD, " +
				"PARENT_NO, DEVICE_MEMO, DEVICE_MAC, DEVICE_MODEL) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				deviceNo, "REAL_DEV", (name.Length == 0 ? ip : name), ip, FACTORY_LOGIN_ID, FACTORY_PASSWD,
				parentNo, "", mac, pf.Get(ADDP_CODE.ADDP_HWNAME));

			int count;
			Int32.TryParse(pf.Get(ADDP_CODE.ADDP_PORT_CNT), out count);
			for (int n = 1; n <= count; n++)
			{
				CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, " +
					"LOCAL_PROTOCOL, DEST_IP, PORT_MEMO, OWNER_DEVICE_ID, OWNER_PORT_ID) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
					deviceNo, "REAL", n.ToString(), "REAL", n.ToString(), "Port " + n, (RAW_PORT_BASE + n).ToString(),
					RAW_PROTOCOL, "", "", "", "");
			}
		}

		// "&Get Parameters...": the parameters of the selected device(s).
		private void GetParameters()
		{
			ArrayList devices = GetSelectedRealDevices();
			if (devices.Count == 0) return;

			SetAddpDestination();
			Cursor = Cursors.WaitCursor;
			CMAddpSocket[] sockets = new CMAddpSocket[devices.Count];
			for (int i = 0; i < devices.Count; i++)
			{
				PAYLOAD_FORMAT pf;
				if (!MakeDevicePayload((DEVICE_INFO)devices[i], false, out pf)) continue;
				sockets[i] = new CMAddpSocket();
				sockets[i].SendMessage(sockets[i].MakeMessage(ADDP_CMD.ADDP_CONF_REQ, pf));
			}
			for (int waited = 0; waited < ADDP_WAIT && !AllReplied(sockets); waited += 100)
			{
				Thread.Sleep(100);
			}
			Cursor = Cursors.Default;

			CMDeviceListDlg dlg = new CMDeviceListDlg("Get Parameters",
				new string[] { "Device", "IP", "Mask", "Gateway", "MAC", "Name", "Model", "Firmware", "Ports" }, false);
			for (int i = 0; i < devices.Count; i++)
			{
				DEVICE_INFO device = (DEVICE_INFO)devices[i];
				if (sockets[i] != null) sockets[i].Close();
				if (sockets[i] == null || sockets[i].PayloadList.Count == 0)
				{
					dlg.AddRow(new string[] { device.DeviceName, (sockets[i] == null ? "No MAC" : "No reply") }, device);
					continue;
				}
				PAYLOAD_FORMAT pf = (PAYLOAD_FORMAT)sockets[i].PayloadList[0];
				dlg.AddRow(new string[] { device.DeviceName, pf.Get(ADDP_CODE.ADDP_IPADDR), pf.Get(ADDP_CODE.ADDP_SUBMASK),
					pf.Get(ADDP_CODE.ADDP_GATEWAY), pf.Get(ADDP_CODE.ADDP_MAC), pf.Get(ADDP_CODE.ADDP_NAME),
					pf.Get(ADDP_CODE.ADDP_HWNAME), pf.Get(ADDP_CODE.ADDP_FEPREV), pf.Get(ADDP_CODE.ADDP_PORT_CNT) }, device);
			}
			ShowEditDialog(this, dlg);
		}

		private static bool AllReplied(CMAddpSocket[] sockets)
		{
			foreach (CMAddpSocket socket in sockets)
			{
				if (socket != null && socket.PayloadList.Count == 0) return false;
			}
			return true;
		}

		// "Upgrade Firmware...": sends a firmware file to the selected device(s).
		private void UpgradeFirmware()
		{
			ArrayList devices = GetSelectedRealDevices();
			if (devices.Count == 0) return;

			OpenFileDialog open = new OpenFileDialog();
			open.Title = "Upgrade Firmware";
			open.Filter = "All files (*.*)|*.*";
			if (ShowFileDialog(this, open) != DialogResult.OK) return;

			Cursor = Cursors.WaitCursor;
			CMDeviceListDlg dlg = new CMDeviceListDlg("Upgrade Firmware", new string[] { "Device", "IP", "Answer" }, false);
			foreach (DEVICE_INFO device in devices)
			{
				string answer;
				try
				{
					using (WebClient web = new WebClient())
					{
						answer = Encoding.UTF8.GetString(web.UploadFile(String.Format(FIRMWARE_URL, device.DeviceIP, DEVICE_CHECK_PORT), "POST", open.FileName)).Trim();
					}
				}
				catch (Exception ex)
				{
					answer = ex.Message;
				}
				dlg.AddRow(new string[] { device.DeviceName, device.DeviceIP, answer }, device);
			}
			Cursor = Cursors.Default;
			ShowEditDialog(this, dlg);
		}

		// "Reboot": reboots the selected REAL_DEV.
		private void Reboot()
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null || !device.DeviceType.Equals("REAL_DEV")) return;

			string result = "No MAC";
			string message = "";
			PAYLOAD_FORMAT pf;
			if (MakeDevicePayload(device, true, out pf))
			{
				SetAddpDestination();
				Cursor = Cursors.WaitCursor;
				CMAddpSocket socket = new CMAddpSocket();
				socket.SendMessage(socket.MakeMessage(ADDP_CMD.ADDP_REBOOT, pf));
				for (int waited = 0; waited < ADDP_REBOOT_WAIT && socket.Payload.Get(ADDP_CODE.ADDP_RESULT) == ""; waited += 100)
				{
					Thread.Sleep(100);
				}
				socket.Close();
				Cursor = Cursors.Default;

				switch (socket.Payload.Get(ADDP_CODE.ADDP_RESULT))
				{
					case "": result = "No reply"; break;
					case "0": result = "OK"; break;
					case "1": result = "Authentication failed"; break;
					default: result = "Error " + socket.Payload.Get(ADDP_CODE.ADDP_RESULT); break;
				}
				message = socket.Payload.Get(ADDP_CODE.ADDP_MSG);
			}

			CMDeviceListDlg dlg = new CMDeviceListDlg("Reboot", new string[] { "Device", "MAC", "Result", "Message" }, false);
			dlg.AddRow(new string[] { device.DeviceName, device.MAC, result, message }, device);
			ShowEditDialog(this, dlg);
		}

		// "Web Interface HTTP" / "HTTPS": the browser at the selected REAL_DEV's address.
		private void WebInterface(bool https)
		{
			DEVICE_INFO device = SelectedDevice;
			if (device == null || !device.DeviceType.Equals("REAL_DEV")) return;

			ProcessStartInfo startInfo = new ProcessStartInfo("IEXPLORE.EXE");
			startInfo.WindowStyle = ProcessWindowStyle.Normal;
			startInfo.Arguments = (https ? "https://" : "http://") + device.DeviceIP;
			try
			{
				Process.Start(startInfo);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, device.DeviceName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}
	}
}
