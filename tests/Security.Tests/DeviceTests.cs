// Tests of the Device menu's network jobs (Probe, Get Parameters, Upgrade Firmware, Reboot) and
// of Port Reset, driven through the main form's views and menu items against the console server
// stand-in (stubs/device/device.py) on 127.0.0.1 at free ports, and for Port Reset Debian's sshd
// whose forced command is the stand-in's command loop. Each test works in its own folder with a
// fresh data file (as AppTests do); the dialogs are answered through CMDeviceView.DialogAnswer.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using CMControl;
using CMControl.Library;
using ConsoleManager.Database;
using Xunit;
using static Security.Tests.ProgramFolder;
using MainForm = global::ConsoleManager.ConsoleManager;

namespace Security.Tests
{
	public class DeviceTests : IDisposable
	{
		const string Mac = "00-40-9D-00-00-01";

		readonly ProgramFolder program;
		/// <summary>
		/// SYSTEM_ADDP_ADDRESS is static; its value from before the test is put back in Dispose.
		/// </summary>
		readonly string oldAddp;
		readonly MainForm cm;
		readonly CMDeviceView deviceView;
		readonly CMPortView portView;
		readonly TreeView tree;
		readonly ListView list;
		readonly Process device;
		readonly string addp;
		readonly int http;
		string firmware;

		// Rows of the list dialogs shown, each "cell|cell|...", one array per dialog.
		readonly List<string[]> shown = new List<string[]>();

		public DeviceTests()
		{
			program = new ProgramFolder("devtest_");

			device = Process.Start(new ProcessStartInfo("python3", StandIn() + " --addp-port 0 --http-port 0 --console-base 0")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			string ready = device.StandardOutput.ReadLine();
			addp = Regex.Match(ready, @"addp=(\S+)").Groups[1].Value;
			http = int.Parse(Regex.Match(ready, @"http=[^:]+:(\d+)").Groups[1].Value);

			CMDeviceView.DialogAnswer = Answer;
			cm = new MainForm();
			oldAddp = CMSystem.SYSTEM_ADDP_ADDRESS;
			deviceView = (CMDeviceView)Get("DeviceView");
			portView = (CMPortView)Get("PortView");
			tree = (TreeView)deviceView.Controls[0];
			list = (ListView)portView.Controls[0];
			IntPtr handle = list.Handle;	// Mono's ListView has no selection before its handle exists
		}

		public void Dispose()
		{
			// Statics outlive this instance, so DialogAnswer, both ports and the ADDP address are
			// reset here.
			CMDeviceView.DialogAnswer = null;
			CMDeviceView.DEVICE_CHECK_PORT = 80;
			CMPortView.PORT_RESET_SSH_PORT = 22;
			CMSystem.SYSTEM_ADDP_ADDRESS = oldAddp;
			((global::ConsoleManager.PortLive.PortLiveCheckManager)Get("_portLiveCheckManager")).Stop();
			if (cm.LoginStatus) cm.LoginStatus = false;
			cm.Dispose();
			device.Kill();
			device.WaitForExit();
			program.Dispose();
		}

		// The stand-in in the source tree beside this file's folder.
		static string StandIn([CallerFilePath] string source = "")
		{
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs", "device", "device.py"));
		}

		DialogResult Answer(object dlg)
		{
			// A file dialog gets the firmware path; any other dialog must be a Form with a
			// ListView named LstDevice, whose rows are recorded; every answer is OK.
			if (dlg is OpenFileDialog)
			{
				((OpenFileDialog)dlg).FileName = firmware;
				return DialogResult.OK;
			}
			ListView rows = (ListView)((Form)dlg).Controls["LstDevice"];
			shown.Add(rows.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());
			return DialogResult.OK;
		}

		object Get(string field)
		{
			return typeof(MainForm).GetField(field, Any).GetValue(cm);
		}

		// Logs in (again); the login reads the settings, so the ADDP address is set after it.
		void Login()
		{
			if (cm.LoginStatus) cm.LoginStatus = false;
			cm.LoginStatus = true;
			CMSystem.SYSTEM_ADDP_ADDRESS = addp;
		}

		void Menu(string item)
		{
			MenuItem menu = (MenuItem)Get(item);
			// Items named Mnu_Port... go to the port view, all others to the device view.
			if (item.StartsWith("Mnu_Port")) portView.ExecMenuItem(menu);
			else deviceView.ExecMenuItem(menu);
		}

		void Select(string name)
		{
			// Searches the whole tree depth first; Single throws unless exactly one node has that
			// text.
			tree.SelectedNode = Nodes(tree.Nodes).Single(n => n.Text == name);
		}

		static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode n in nodes)
			{
				yield return n;
				foreach (TreeNode c in Nodes(n.Nodes)) yield return c;
			}
		}

		static void AddDevice(string ip, string login, string passwd)
		{
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, DEVICE_LOGIN_ID, DEVICE_PASSWD, PARENT_NO, DEVICE_MAC) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
				"1", "REAL_DEV", "vts", ip, login, passwd, "REAL", Mac);
		}

		[Fact]
		public void ProbeAddsTheFoundDeviceWithItsPortsOnce()
		{
			Login();
			Select("Console Servers");
			Menu("Mnu_DeviceProbe");
			Assert.Equal(new[] { Mac + "|127.0.0.1|VTS-STUB|PortServer TS 4|82000747_K|4" }, shown.Single());

			Select("VTS-STUB");
			Assert.Equal("Console Servers", tree.SelectedNode.Parent.Text);
			Assert.Equal(new[] { "1|Port 1|2101|", "2|Port 2|2102|", "3|Port 3|2103|", "4|Port 4|2104|" },
				list.Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
			DEVICE_INFO info = (DEVICE_INFO)tree.SelectedNode.Tag;
			Assert.Equal("REAL_DEV|127.0.0.1|" + Mac + "|PortServer TS 4", string.Join("|", info.DeviceType, info.DeviceIP, info.MAC, info.Model));

			// A second probe of the same device adds nothing: still one device row and four port
			// rows.
			Menu("Mnu_DeviceProbe");
			Assert.Single(CMConnection.Select("SELECT DEVICE_NO FROM VTS_DEVICE"));
			Assert.Equal(4, CMConnection.Select("SELECT PORT_ID FROM VTS_PORT").Count);
		}

		[Fact]
		public void GetParametersShowsTheDevicesConfiguration()
		{
			AddDevice("127.0.0.1", "", "");
			Login();
			Select("Console Servers");
			Menu("Mnu_DeviceGetParameter");
			Assert.Equal(new[] { "vts|127.0.0.1|255.255.255.0|0.0.0.0|" + Mac + "|VTS-STUB|PortServer TS 4|82000747_K|4" }, shown.Single());
		}

		[Fact]
		public void UpgradeFirmwareReportsTheBytesTheDeviceReceived()
		{
			firmware = Path.Combine(program.Dir, "fw.bin");
			File.WriteAllBytes(firmware, new byte[123456]);
			CMDeviceView.DEVICE_CHECK_PORT = http;
			AddDevice("127.0.0.1", "", "");
			Login();
			Select("Console Servers");
			Menu("Mnu_DeviceFirmware");
			// The 123456 zero bytes written above must come back as the received count.
			Assert.Equal(new[] { "vts|127.0.0.1|Firmware upload received: 123456 bytes" }, shown.Single());
		}

		[Fact]
		public void RebootReportsOkOrAuthenticationFailure()
		{
			AddDevice("127.0.0.1", "root", "dbps");
			Login();
			Select("vts");
			Menu("Mnu_DeviceCommandReboot");
			// DBPS differs from the working dbps only in case, and the second reboot must fail
			// with Authentication failed.
			CMConnection.Execute("UPDATE VTS_DEVICE SET DEVICE_PASSWD = ?", "DBPS");
			Login();
			Select("vts");
			Menu("Mnu_DeviceCommandReboot");

			Assert.Equal(new[] { "vts|" + Mac + "|OK|Operation Successful" }, shown[0]);
			Assert.Equal(new[] { "vts|" + Mac + "|Authentication failed|Authentication failed" }, shown[1]);
		}

		[Fact]
		public void PortResetSwitchesThePortOffAndOnThroughSshd()
		{
			string work = Path.Combine(program.Dir, "cmd");
			Directory.CreateDirectory(work);
			Process.Start("chmod", "777 " + program.Dir + " " + work).WaitForExit();	// the forced command runs as the test user
			using (Sshd sshd = new Sshd("ssh-rsa", "aes128-cbc", "hmac-sha1",
				"ForceCommand /usr/bin/python3 " + StandIn() + " --command-loop --state " + work + "/state --log " + work + "/log\n"))
			{
				CMPortView.PORT_RESET_SSH_PORT = sshd.Port;
				// The login id is the sshd user but the password is wrong, so the first reset must
				// report Failed.
				AddDevice("127.0.0.1", Sshd.User, "wrong");
				CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME) VALUES (?, ?, ?, ?, ?, ?)",
					"1", "REAL", "2", "REAL", "2", "p2");
				Login();
				Select("vts");
				list.Items[0].Selected = true;
				foreach (int answers in new[] { 1, 2 })
				{
					Menu("Mnu_PortPortReset");
					// Waits up to 1200 × 50 ms = 60 s for the next dialog, pumping the message
					// loop with DoEvents so work queued for the UI thread can run.
					for (int i = 0; i < 1200 && shown.Count < answers; i++)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
					// After the first attempt this stores the right password for the second.
					CMConnection.Execute("UPDATE VTS_DEVICE SET DEVICE_PASSWD = ?", Sshd.Password);
				}
			}

			Assert.Equal(new[] { "vts - p2|Failed" }, shown[0]);
			Assert.Equal(new[] { "vts - p2|Off 0 2, On 0 2: done" }, shown[1]);
			// Status lines are dropped; what remains must be Off 0 2 then On 0 2.
			string[] commands = File.ReadAllLines(Path.Combine(work, "log")).Where(l => !l.Contains("Status")).ToArray();
			Assert.Equal(new[] { "command Off 0 2", "command On 0 2" }, commands);
		}
	}
}
