/*
 * Port jobs that start outside programs or talk to the console server: remote desktop to a
 * Windows server, the X-Window manager at the port's server, and the reset of a serial port.
 * Port Reset logs in to the console server over SSH (DEVICE_IP:PORT_RESET_SSH_PORT with
 * DEVICE_LOGIN_ID / DEVICE_PASSWD); VMChecker switches the serial port off and on there
 * ("Status 0", "Off 0 n", "On 0 n") and reports in its Endconnect event.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

using CMControl.Dialog;
using CMControl.Library;
using VMTerminal;

namespace CMControl
{
	public partial class CMPortView
	{
		// SSH port of the console servers for Port Reset.
		public static int PORT_RESET_SSH_PORT = 22;

		// Starts program with the address; a missing program is reported.
		private void StartProgram(string program, string address, string title)
		{
			try
			{
				Process.Start(program, address);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message + " (" + program + ")", title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		// "Remote Desktop": SYSTEM_REMOTE_ACCESS_PATH with the server's address.
		private void RemoteDesktop()
		{
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (port.DestIP.Length == 0) continue;
				StartProgram(CMSystem.SYSTEM_REMOTE_ACCESS_PATH, port.DestIP, "Remote Desktop");
			}
		}

		// "X-Window Manager": SYSTEM_XMANGER_PATH with the port's DestIP.
		private void XWindowManager()
		{
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (port.DestIP.Length == 0) continue;
				StartProgram(CMSystem.SYSTEM_XMANGER_PATH, port.DestIP, "X-Window Manager");
			}
		}

		// "Port Reset": switches the serial port off and on through the console server.
		private void PortReset()
		{
			foreach (PORT_INFO port in SelectedPorts)
			{
				if (!port.PortType.Equals("REAL") || port.PortNo == null) continue;
				DEVICE_INFO device = CMDeviceView.GetDevice(port.DeviceID);
				if (device == null) continue;

				VMChecker checker = new VMChecker();
				checker.HostName = device.DeviceIP;
				checker.Port = PORT_RESET_SSH_PORT;
				checker.LoginID = device.LoginID;
				checker.Password = device.Passwd;
				checker.OffPort = port.PortNo;
				checker.OnPort = port.PortNo;
				checker.bManager = false;
				string title = port.DeviceName + " - " + port.PortName;
				checker.Endconnect += delegate(object sender, EndconnectEventArgs e)
				{
					BeginInvoke(new MethodInvoker(delegate { ShowPortReset(title, e); }));
				};
				checker.InitialChecker(false);
			}
		}

		private void ShowPortReset(string title, EndconnectEventArgs e)
		{
			CMDeviceListDlg dlg = new CMDeviceListDlg("Port Reset", new string[] { "Port", "Result" }, false);
			dlg.AddRow(new string[] { title, (e.IsExecute ? "Off 0 " + e.OffPort + ", On 0 " + e.OnPort + ": done" : "Failed") }, null);
			CMDeviceView.ShowEditDialog(this, dlg);
		}
	}
}
