// Tests of the ConsoleManager program and its CMControl library: the data file behind the
// port live settings, login, password change, import/export and the device tree with its ports.
// Each test works in its own folder (the program's folder and current directory) with a fresh
// data file made from CM_DATA.sql. Needs MONO_IOMAP=all (CMBackupDlg's backslash paths).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CMControl;
using CMControl.Library;
using ConsoleManager.Database;
using Xunit;
using static Security.Tests.ProgramFolder;
using MainForm = global::ConsoleManager.ConsoleManager;

namespace Security.Tests
{
	/// <summary>
	/// xUnit creates a new instance for each test, so the constructor and Dispose bracket every
	/// single test.
	/// </summary>
	public class AppTests : IDisposable
	{
		readonly ProgramFolder program;
		readonly List<MainForm> forms = new List<MainForm>();

		public AppTests()
		{
			program = new ProgramFolder("apptest_");
		}

		public void Dispose()
		{
			// Each form's port-live check manager is stopped through reflection even if the form
			// is already disposed, and a logged-in form is logged out before it is disposed.
			foreach (MainForm cm in forms)
			{
				((global::ConsoleManager.PortLive.PortLiveCheckManager)Get(cm, "_portLiveCheckManager")).Stop();
				if (!cm.IsDisposed)
				{
					if (cm.LoginStatus) cm.LoginStatus = false;
					cm.Dispose();
				}
			}
			program.Dispose();
		}

		MainForm NewForm()
		{
			MainForm cm = new MainForm();
			forms.Add(cm);
			return cm;
		}

		static void Call(object o, string name, params object[] args)
		{
			// Looks the method up by name alone: a missing name gives null and a
			// NullReferenceException, an overloaded one AmbiguousMatchException, and whatever the
			// method throws arrives wrapped in TargetInvocationException.
			o.GetType().GetMethod(name, Any).Invoke(o, args);
		}

		static void SetText(object o, string field, string text)
		{
			((Control)Get(o, field)).Text = text;
		}

		// Runs action, answering every message box it shows with OK; returns how many were shown.
		static int AnswerOk(Action action)
		{
			int shown = 0;
			// A Windows Forms Timer ticks on the UI thread, and a modal message box runs its own
			// message loop, so ticks keep arriving while action is blocked in the box.
			Timer timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					// Only boxes still without a DialogResult are counted, so a box seen again
					// before it closes counts once; setting DialogResult closes the modal box.
					if (f.GetType().Name.Contains("MessageBox") && f.Visible && f.DialogResult == DialogResult.None)
					{
						shown++;
						f.DialogResult = DialogResult.OK;
					}
				}
			};
			timer.Start();
			// Stopping the timer in finally keeps it from answering boxes after a throwing action;
			// an action that shows no box returns 0.
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
			return shown;
		}

		static void AddDevice(string no, string type, string name, string ip, string parent)
		{
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, PARENT_NO) VALUES (?, ?, ?, ?, ?)",
				no, type, name, ip, parent);
		}

		static void AddPort(string device, string deviceType, string id, string type, string name, string ownerDevice, string ownerPort)
		{
			// PORT_NO repeats PORT_ID and LOCAL_PORT is "700" + id, so port "1" gets local port
			// "7001".
			CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL, OWNER_DEVICE_ID, OWNER_PORT_ID) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
				device, deviceType, id, type, id, name, "700" + id, "0", ownerDevice, ownerPort);
		}

		[Fact]
		public void InitTableMakesPortLiveRowAndConfigRoundTrips()
		{
			DatabaseManager.Instance.InitTable();
			ArrayList rows = CMConnection.Select("SELECT EX1, EX2, EX4 FROM CONFIG_INFO WHERE NAME = ?", "PORT_LIVE");
			// Select gives one string[] per row; InitTable must leave exactly one PORT_LIVE row,
			// with EX1, EX2 and EX4 at N, 24 and N.
			Assert.Equal(new[] { "N", "24", "N" }, (string[])Assert.Single(rows));

			AddDevice("1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
			AddPort("1", "REAL", "1", "REAL", "p1", "", "");

			PortLiveConfig config = DatabaseManager.Instance.GetPortLiveConfig();
			config.IsCheck = true;
			config.Hour = 6;
			config.AddMail("ops@127.0.0.1");
			List<PortLiveDevice> devices = DatabaseManager.Instance.GetPortLiveDevice(false);
			PortLivePort port = devices.Single().PortList().Single();
			port.IsCheck = true;
			port.LoginId = "admin";
			Assert.True(DatabaseManager.Instance.UpdatePortLiveConfig(config, devices));

			PortLiveConfig again = DatabaseManager.Instance.GetPortLiveConfig();
			Assert.True(again.IsCheck);
			Assert.Equal(6, again.Hour);
			Assert.Equal(new[] { "ops@127.0.0.1" }, again.MailList());
			PortLivePort checkedPort = DatabaseManager.Instance.GetPortLiveDevice(true).Single().PortList().Single();
			Assert.Equal("admin", checkedPort.LoginId);
			// PortNo is 7001, the LOCAL_PORT built from "700" + "1", not the PORT_NO of 1.
			Assert.Equal(7001, checkedPort.PortNo);
		}

		[Fact]
		public void LoginNeedsThePasswordFromTheDataFile()
		{
			MainForm cm = NewForm();
			global::ConsoleManager.CMLoginDlg dlg = new global::ConsoleManager.CMLoginDlg();
			dlg.Owner = cm;
			// The dialog is never shown, so Load is invoked by reflection; Owner is the main form
			// whose LoginStatus the check sets.
			Call(dlg, "CMLoginDlg_Load", dlg, EventArgs.Empty);

			SetText(dlg, "TxtPasswd", "VTSADMIN");
			// The stored password is vtsadmin, so its upper-case form is refused with one box, no
			// login and an emptied password box.
			Assert.Equal(1, AnswerOk(() => Call(dlg, "PasswordCheck")));
			Assert.False(cm.LoginStatus);
			Assert.Equal("", ((Control)Get(dlg, "TxtPasswd")).Text);

			SetText(dlg, "TxtPasswd", "vtsadmin");
			Assert.Equal(0, AnswerOk(() => Call(dlg, "PasswordCheck")));
			Assert.True(cm.LoginStatus);

			string log = File.ReadAllText(CMLogManager.GetInstance().GetLogFile(DateTime.Now));
			Assert.Contains("VTS Manager Login failure", log);
			// The trailing newline singles out the success line, since "VTS Manager Login" alone
			// also matches the failure line.
			Assert.Contains("VTS Manager Login" + Environment.NewLine, log);
		}

		[Fact]
		public void ChangePasswordChecksOldMatchAndLength()
		{
			Action<string, string, string> change = (oldPwd, newPwd, retype) =>
			{
				global::ConsoleManager.CMChangePwdDlg dlg = new global::ConsoleManager.CMChangePwdDlg();
				SetText(dlg, "TxtOldPwd", oldPwd);
				SetText(dlg, "TxtNewPwd", newPwd);
				SetText(dlg, "TxtRetypePwd", retype);
				// Every attempt, refused or accepted, shows exactly one box.
				Assert.Equal(1, AnswerOk(() => Call(dlg, "BtnLogin_Click", dlg, EventArgs.Empty)));
			};

			// Refused in turn: a wrong old password, a retype that differs and a five-character
			// new password, so the password stays vtsadmin; six characters then pass.
			change("vtsadmin1", "secret1", "secret1");
			change("vtsadmin", "secret1", "secret2");
			change("vtsadmin", "abc12", "abc12");
			Assert.Equal("vtsadmin", CMSystem.GetInstance().GetSystemPassword());

			change("vtsadmin", "abc123", "abc123");
			Assert.Equal("abc123", CMSystem.GetInstance().GetSystemPassword());
		}

		[Fact]
		public void ImportSwapsTheDataFileButKeepsThePassword()
		{
			MainForm cm = NewForm();
			string export = Path.Combine(program.Dir, "export.vme");

			global::ConsoleManager.CMBackupDlg dlg = new global::ConsoleManager.CMBackupDlg();
			dlg.Owner = cm;
			((RadioButton)Get(dlg, "ChkExport")).Checked = true;
			SetText(dlg, "TxtPath", export);
			AnswerOk(() => Call(dlg, "BtnExport_Click", dlg, EventArgs.Empty));
			Assert.True(File.Exists(export));

			// Both changes come after the export, so the import must drop the device while the
			// password keeps its new value.
			CMSystem.GetInstance().SetSystemPassword("changed1");
			AddDevice("1", "REAL_DEV", "after export", "127.0.0.1", "REAL");

			((RadioButton)Get(dlg, "ChkImport")).Checked = true;
			SetText(dlg, "TxtPath", export);
			// The import shows two boxes and ends the dialog with OK.
			Assert.Equal(2, AnswerOk(() => Call(dlg, "BtnImport_Click", dlg, EventArgs.Empty)));
			Assert.Equal(DialogResult.OK, dlg.DialogResult);	// the main form then closes

			Assert.Equal("changed1", CMSystem.GetInstance().GetSystemPassword());
			Assert.Empty(CMConnection.Select("SELECT DEVICE_NO FROM VTS_DEVICE"));
			// Exactly one file matching BD_*.vme is left in the data folder.
			Assert.Single(Directory.GetFiles(Path.Combine(program.Dir, "data"), "BD_*.vme"));
		}

		[Fact]
		public void TreeHoldsTheRowsAndSelectingADeviceListsItsPorts()
		{
			// Group 1 under REAL holds device 2, device 3 sits under VTAL and group 4 under NTXP;
			// device 2's ports go in as 2 then 1, and device 3's nameless port points to device 2,
			// port 2.
			AddDevice("1", "REAL_GRP", "seoul", "", "REAL");
			AddDevice("2", "REAL_DEV", "vts", "127.0.0.1", "1");
			AddDevice("3", "VTAL_DEV", "web", "", "VTAL");
			AddDevice("4", "NTXP_GRP", "office", "", "NTXP");
			AddPort("2", "REAL", "2", "REAL", "p2", "", "");
			AddPort("2", "REAL", "1", "REAL", "p1", "", "");
			AddPort("3", "VTAL", "1", "VTAL", "", "2", "2");

			MainForm cm = NewForm();
			cm.Show();
			cm.LoginStatus = true;
			CMDeviceView deviceView = (CMDeviceView)Get(cm, "DeviceView");
			CMPortView portView = (CMPortView)Get(cm, "PortView");
			TreeView tree = (TreeView)deviceView.Controls[0];
			ListView list = (ListView)portView.Controls[0];
			Func<TreeNode, string> type = n => ((DEVICE_INFO)n.Tag).DeviceType;

			TreeNode root = tree.Nodes.Cast<TreeNode>().Single();
			Assert.Equal("ROOT", type(root));
			Assert.Equal(new[] { "REAL", "VTAL", "NTXP" }, root.Nodes.Cast<TreeNode>().Select(type));
			TreeNode group = root.Nodes[0].Nodes.Cast<TreeNode>().Single();
			Assert.Equal("REAL_GRP", type(group));
			TreeNode device = group.Nodes.Cast<TreeNode>().Single();
			Assert.Equal("REAL_DEV", type(device));
			Assert.Equal("VTAL_DEV", type(root.Nodes[1].Nodes[0]));
			Assert.Equal("NTXP_GRP", type(root.Nodes[2].Nodes[0]));

			tree.SelectedNode = device;
			// Listed p1, p2 although p2 went in first; subitem 1 holds the port name.
			Assert.Equal(new[] { "p1", "p2" }, list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
			List<PortChangeEventArgs> changes = new List<PortChangeEventArgs>();
			portView.PortChange += (s, e) => changes.Add(e);
			// Selecting an item raises PortChange at once, carrying that item's port.
			list.Items[1].Selected = true;
			Assert.Equal("REAL", changes.Last().ItemType);
			Assert.Equal("p2", changes.Last().PORT.PortName);

			// The virtual device lists the real port it points to: named p2, typed REAL.
			tree.SelectedNode = root.Nodes[1].Nodes[0];
			ListViewItem picked = list.Items.Cast<ListViewItem>().Single();
			Assert.Equal("p2", picked.SubItems[1].Text);
			Assert.Equal("REAL", ((PORT_INFO)picked.Tag).DeviceType);
		}
	}
}
