/*
 * Port editing (Port menu and double click): name, removal, memo and settings of the selected
 * port, written to VTS_PORT at once and shown in the list.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using CMControl.Library;

namespace CMControl
{
	public partial class CMPortView
	{
		// The port whose settings are being opened (while PortSetting is raised), else null:
		// Add Server, which the main form opens for a Windows server, edits that server.
		private static PORT_INFO settingPort = null;

		internal static PORT_INFO SettingPort
		{
			get { return settingPort; }
		}

		// First selected port if its PortType is one of types, else null.
		private PORT_INFO GetSelectedPort(params string[] types)
		{
			if (LstPort.SelectedItems.Count == 0) return null;
			PORT_INFO port = (PORT_INFO)LstPort.SelectedItems[0].Tag;
			return (Array.IndexOf(types, port.PortType) < 0 ? null : port);
		}

		// "Rename" (REAL, NTXP ports).
		private void RenamePort()
		{
			PORT_INFO port = GetSelectedPort("REAL", "NTXP");
			if (port == null) return;

			string name = CMDeviceView.AskName(this, "Rename", port.PortName);
			if (name == null || name.Equals(port.PortName)) return;
			if (CMConnection.Execute("UPDATE VTS_PORT SET PORT_NAME = ? WHERE DEVICE_ID = ? AND PORT_ID = ?",
				name, port.DeviceID, port.PortID) <= 0) return;
			Reload();
		}

		// "Remove" (NTXP servers, VTAL picked ports); a removed server leaves the group devices
		// it was picked into.
		private void RemovePort()
		{
			ArrayList ports = new ArrayList();
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (port.PortType.Equals("NTXP") || port.PortType.Equals("VTAL")) ports.Add(port);
			}
			if (ports.Count == 0) return;

			string question = (ports.Count == 1 ? "Remove \"" + ((PORT_INFO)ports[0]).PortName + "\"?" : "Remove " + ports.Count + " ports?");
			if (!CMDeviceView.Confirm(this, question)) return;

			foreach (PORT_INFO port in ports)
			{
				CMConnection.Execute("DELETE FROM VTS_PORT WHERE DEVICE_ID = ? AND PORT_ID = ?", port.DeviceID, port.PortID);
				if (port.PortType.Equals("NTXP"))
				{
					CMConnection.Execute("DELETE FROM VTS_PORT WHERE PORT_TYPE = ? AND OWNER_DEVICE_ID = ? AND OWNER_PORT_ID = ?",
						"VTAL", port.DeviceID, port.PortID);
				}
			}
			Reload();
		}

		// "Memo..." (REAL, NTXP ports).
		private void EditPortMemo()
		{
			PORT_INFO port = GetSelectedPort("REAL", "NTXP");
			if (port == null) return;

			string[] values = CMDeviceView.AskValues(this, "Memo - " + port.PortName, new string[] { "Memo" }, new string[] { port.Memo }, true);
			if (values == null) return;
			if (CMConnection.Execute("UPDATE VTS_PORT SET PORT_MEMO = ? WHERE DEVICE_ID = ? AND PORT_ID = ?",
				values[0], port.DeviceID, port.PortID) <= 0) return;
			Reload();
		}

		// Settings of the selected port: raises PortSetting (the main form opens the
		// preferences' port page, or Add Server for an NTXP port).
		public void ExecPortSetting()
		{
			if (LstPort.SelectedItems.Count == 0) return;

			settingPort = (PORT_INFO)LstPort.SelectedItems[0].Tag;
			try
			{
				RaisePortSetting(settingPort);
			}
			finally
			{
				settingPort = null;
			}
		}
	}
}
