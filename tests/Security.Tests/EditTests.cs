// Tests of the Device and Port menu edits (groups, names, memos, removal, group devices and their
// picked ports, Windows devices and servers) and of the device check, driven through the main
// form's own views and menu items as the user drives them. Each test works in its own folder with
// a fresh data file made from CM_DATA.sql (as AppTests do); the dialogs are answered through
// CMDeviceView.DialogAnswer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CMControl;
using CMControl.Dialog;
using CMControl.Library;
using ConsoleManager.Database;
using Xunit;
using static Security.Tests.ProgramFolder;
using MainForm = global::ConsoleManager.ConsoleManager;

namespace Security.Tests
{
	/// <summary>
	/// Each test gets its own instance, since xUnit builds the class anew per test, so the
	/// constructor gives every test a fresh program folder, data file and main form, and Dispose
	/// tears them down.
	/// </summary>
	public class EditTests : IDisposable
	{
		readonly ProgramFolder program;
		readonly MainForm cm;
		readonly CMDeviceView deviceView;
		readonly CMPortView portView;
		readonly TreeView tree;
		readonly ListView list;

		// Answers of the next dialogs, in turn: "a|b" = typed into the input dialog's boxes (or
		// the names of the ports to check in the port picker) and OK; null = Cancel; bool = the
		// answer to a remove question. shown: the first values of each input dialog, "|"-joined.
		readonly Queue<object> answers = new Queue<object>();
		readonly List<string> shown = new List<string>();

		public EditTests()
		{
			// The folder and its new DatabaseManager are set up before the main form is built, so
			// the form works on this test's data file.
			program = new ProgramFolder("edittest_");

			// The hook is set before the form is made, so every dialog the views open is answered
			// by Answer instead of waiting for a user; Dispose clears it because it is static.
			CMDeviceView.DialogAnswer = Answer;
			cm = new MainForm();
			// Get reads the form's private fields by reflection with the Any flags imported from
			// ProgramFolder.
			deviceView = (CMDeviceView)Get("DeviceView");
			portView = (CMPortView)Get("PortView");
			// The tree and list are the first child controls of the two views; Node, Select,
			// SelectPort and Ports all work on them.
			tree = (TreeView)deviceView.Controls[0];
			list = (ListView)portView.Controls[0];
			IntPtr handle = list.Handle;	// Mono's ListView has no selection before its handle exists
		}

		public void Dispose()
		{
			CMDeviceView.DialogAnswer = null;
			// The device check test changes this static port for the whole process, so it is put
			// back here.
			CMDeviceView.DEVICE_CHECK_PORT = 80;
			((global::ConsoleManager.PortLive.PortLiveCheckManager)Get("_portLiveCheckManager")).Stop();
			// A logged-in form is logged out before it is disposed.
			if (cm.LoginStatus) cm.LoginStatus = false;
			cm.Dispose();
			program.Dispose();
		}

		/// <summary>
		/// Takes one queued answer per dialog. A string dialog is a question and gets Yes or No
		/// from a bool. An input dialog gets its boxes filled. Any other dialog is treated as the
		/// port picker.
		/// </summary>
		DialogResult Answer(object dlg)
		{
			// An empty queue makes Dequeue throw, so a dialog the test did not expect fails it.
			object answer = answers.Dequeue();
			if (dlg is string) return ((bool)answer ? DialogResult.Yes : DialogResult.No);
			// The values are recorded before the answer is read, so a cancelled input dialog still
			// leaves its starting values in shown.
			if (dlg is CMInputDlg) shown.Add(string.Join("|", ((CMInputDlg)dlg).Values));
			if (answer == null) return DialogResult.Cancel;
			string[] values = ((string)answer).Split('|');
			if (dlg is CMInputDlg)
			{
				// Value i goes into box TxtValue i; a single answer such as "rack" fills only
				// TxtValue0.
				for (int i = 0; i < values.Length; i++)
					((Form)dlg).Controls["TxtValue" + i].Text = values[i];
			}
			else
			{
				// Each item is checked only when its port name is among the values, so "p2|mail"
				// checks those two and unchecks the rest.
				foreach (ListViewItem item in ((ListView)((Form)dlg).Controls["LstPort"]).Items)
					item.Checked = values.Contains(((PORT_INFO)item.Tag).PortName);
			}
			return DialogResult.OK;
		}

		object Get(string field)
		{
			return typeof(MainForm).GetField(field, Any).GetValue(cm);
		}

		// Runs a menu item of the main form with the given answers to its dialogs.
		void Menu(string item, params object[] dialogAnswers)
		{
			// Names starting with Mnu_Port run through the port view and all others through the
			// device view. The closing Assert.Empty fails when the item used fewer dialogs than
			// answers were given.
			foreach (object a in dialogAnswers) answers.Enqueue(a);
			MenuItem menu = (MenuItem)Get(item);
			if (item.StartsWith("Mnu_Port")) portView.ExecMenuItem(menu);
			else deviceView.ExecMenuItem(menu);
			Assert.Empty(answers);
		}

		/// <summary>
		/// Walks depth first, each node before its children.
		/// </summary>
		IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode n in nodes)
			{
				yield return n;
				foreach (TreeNode c in Nodes(n.Nodes)) yield return c;
			}
		}

		TreeNode Node(string name)
		{
			// Returns null when no node has the text, and throws when two have it.
			return Nodes(tree.Nodes).SingleOrDefault(n => n.Text == name);
		}

		void Select(string node)
		{
			tree.SelectedNode = Node(node);
		}

		void SelectPort(string name)
		{
			// Every item's Selected is set, so all others are deselected; column 1 holds the port
			// name.
			foreach (ListViewItem item in list.Items) item.Selected = (item.SubItems[1].Text == name);
		}

		// Names of the listed ports, "|"-joined.
		string Ports()
		{
			return string.Join("|", list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
		}

		static string[] Row(string sql, params object[] values)
		{
			// Returns the columns of the only row, or null when there is none; more than one row
			// throws.
			return (string[])CMConnection.Select(sql, values).Cast<object>().SingleOrDefault();
		}

		static void AddDevice(string no, string type, string name, string ip, string parent)
		{
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, PARENT_NO) VALUES (?, ?, ?, ?, ?)",
				no, type, name, ip, parent);
		}

		static void AddPort(string device, string deviceType, string id, string type, string name, string destIP)
		{
			// PORT_NO is the id only for REAL ports and NULL otherwise; LOCAL_PORT is "700" plus
			// the id, so id "1" gives "7001".
			CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL, DEST_IP) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)",
				device, deviceType, id, type, (type == "REAL" ? id : null), name, "700" + id, "0", destIP);
		}

		void Relogin()
		{
			// Logging out and back in rebuilds the views, so later asserts check what was stored
			// rather than only what was shown.
			cm.LoginStatus = false;
			cm.LoginStatus = true;
		}

		[Fact]
		public void NewGroupRenameMemoAndRemoveAreStoredAndShown()
		{
			cm.LoginStatus = true;
			Select("Console Servers");
			// " lab " is stored trimmed as "lab", and a second new group goes under the selected
			// one.
			Menu("Mnu_DeviceNewGroup", " lab ");
			Assert.Equal("lab", tree.SelectedNode.Text);
			Assert.Equal("REAL_GRP", ((DEVICE_INFO)tree.SelectedNode.Tag).DeviceType);
			Menu("Mnu_DeviceNewGroup", "rack");
			Assert.Equal("lab", tree.SelectedNode.Parent.Text);

			Menu("Mnu_DeviceRename", "rack 1");
			Menu("Mnu_DeviceMemo", "row 3\r\nleft");
			Assert.Equal("rack 1", tree.SelectedNode.Text);
			Assert.Equal("row 3\r\nleft", ((CMMemoView)Get("MemoView")).GetMemo());

			Relogin();
			TreeNode rack = Node("rack 1");
			Assert.Equal("lab", rack.Parent.Text);
			Assert.Equal("row 3\r\nleft", ((DEVICE_INFO)rack.Tag).Memo);

			// The device's parent is the nested group's number, so removing "lab" must reach it
			// two levels down.
			AddDevice("9", "REAL_DEV", "vts", "127.0.0.1", ((DEVICE_INFO)rack.Tag).DeviceNo);
			AddPort("9", "REAL", "1", "REAL", "p1", "");
			Relogin();
			Select("lab");
			// Answering no keeps everything. Yes removes the group, its subgroup, the device and
			// its port rows, and selects the root.
			Menu("Mnu_DeviceRemove", false);
			Assert.NotNull(Node("vts"));
			Menu("Mnu_DeviceRemove", true);
			Assert.Null(Node("lab"));
			Assert.Null(Node("vts"));
			Assert.Equal("Console Servers", tree.SelectedNode.Text);
			Assert.Empty(CMConnection.Select("SELECT DEVICE_NO FROM VTS_DEVICE"));
			Assert.Empty(CMConnection.Select("SELECT PORT_ID FROM VTS_PORT"));
		}

		[Fact]
		public void EmptyOrCancelledRenameChangesNothing()
		{
			AddDevice("1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
			AddPort("1", "REAL", "1", "REAL", "p1", "");
			cm.LoginStatus = true;
			Select("vts");
			// A blank name and a Cancel both leave the name; the last dialog shown was prefilled
			// with "vts".
			Menu("Mnu_DeviceRename", "  ");
			Menu("Mnu_DeviceRename", (object)null);
			Assert.Equal("vts", shown.Last());
			SelectPort("p1");
			Menu("Mnu_PortRename", "");
			Menu("Mnu_PortRename", (object)null);

			Assert.Equal("vts", Row("SELECT DEVICE_NAME FROM VTS_DEVICE")[0]);
			Assert.Equal("p1", Row("SELECT PORT_NAME FROM VTS_PORT")[0]);
			Assert.NotNull(Node("vts"));
			Assert.Equal("p1", Ports());
		}

		[Fact]
		public void GroupDeviceTakesPickedPortsThatKeepTheirOwnersType()
		{
			AddDevice("1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
			AddPort("1", "REAL", "1", "REAL", "p1", "");
			AddPort("1", "REAL", "2", "REAL", "p2", "");
			AddDevice("2", "NTXP_DEV", "office", "", "NTXP");
			AddPort("2", "NTXP", "1", "NTXP", "mail", "127.0.0.1");
			cm.LoginStatus = true;

			Select("Groups");
			Menu("Mnu_DeviceAddGroupDevice", "web");
			Assert.Equal("VTAL_DEV", ((DEVICE_INFO)tree.SelectedNode.Tag).DeviceType);
			// p2, picked twice, is listed once. The list order p1, p2, mail is not the order in
			// which the ports were picked.
			Menu("Mnu_DeviceAddGroupPort", "p2|mail");
			Menu("Mnu_DeviceAddGroupPort", "p2|p1");
			Relogin();
			Select("web");
			Assert.Equal("p1|p2|mail", Ports());
			Assert.Equal("REAL|REAL|NTXP", string.Join("|", list.Items.Cast<ListViewItem>().Select(i => ((PORT_INFO)i.Tag).DeviceType)));

			SelectPort("mail");
			// A group port keeps its owner's NTXP type, so it offers a remote connection and not a
			// VTS one.
			Assert.True(((MenuItem)Get("Mnu_PortConnectRemote")).Enabled);
			Assert.False(((MenuItem)Get("Mnu_PortConnectVts")).Enabled);
			Menu("Mnu_PortRemove", true);
			Assert.Equal("p1|p2", Ports());
			// Three stored ports plus three group entries, less the removed one, leaves 5 rows;
			// only the group entry went.
			Assert.Equal(5, CMConnection.Select("SELECT PORT_ID FROM VTS_PORT").Count);
		}

		[Fact]
		public void WindowsDeviceGetsServersAndAServersSettingsEditIt()
		{
			cm.LoginStatus = true;
			Select("Windows");
			Menu("Mnu_DeviceAddNTDevice", "office");
			Assert.Equal("NTXP_DEV", ((DEVICE_INFO)tree.SelectedNode.Tag).DeviceType);
			Menu("Mnu_DeviceAddNTServer", "mail|127.0.0.1");
			// A server with an empty address is not added, so only "mail" is listed.
			Menu("Mnu_DeviceAddNTServer", "web|");
			Assert.Equal("mail", Ports());
			Assert.Equal("127.0.0.1", ((PORT_INFO)list.Items[0].Tag).DestIP);

			SelectPort("mail");
			answers.Enqueue("mail2|127.0.0.2");
			// The settings dialog starts with the port's current name and address.
			portView.ExecPortSetting();
			Assert.Equal("mail|127.0.0.1", shown.Last());
			Relogin();
			Select("office");
			Assert.Equal("mail2", Ports());
			Assert.Equal("127.0.0.2", ((PORT_INFO)list.Items[0].Tag).DestIP);
		}

		[Fact]
		public void PortRenameMemoAndRemoveAreStoredAndShown()
		{
			AddDevice("1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
			AddPort("1", "REAL", "1", "REAL", "p1", "");
			AddDevice("2", "NTXP_DEV", "office", "", "NTXP");
			AddPort("2", "NTXP", "1", "NTXP", "mail", "127.0.0.1");
			AddDevice("3", "VTAL_DEV", "web", "", "VTAL");
			// A group entry in "web" that points at port 1 of device 2, the "mail" server.
			CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, OWNER_DEVICE_ID, OWNER_PORT_ID) VALUES ('3', 'VTAL', '1', 'VTAL', '2', '1')");
			cm.LoginStatus = true;

			Select("vts");
			SelectPort("p1");
			Menu("Mnu_PortRename", "router");
			Menu("Mnu_PortMemo", "core");
			Assert.Equal("router", Ports());
			Assert.Equal("core", ((CMMemoView)Get("MemoView")).GetMemo());
			// Removing a console server's port opens no dialog and keeps its row, which the last
			// assert reads back.
			Menu("Mnu_PortRemove");

			Select("office");
			SelectPort("mail");
			// Removing "mail" also removes its group entry in "web", leaving one row in VTS_PORT.
			Menu("Mnu_PortRemove", true);
			Assert.Equal("", Ports());
			Relogin();
			Select("web");
			Assert.Equal("", Ports());
			Assert.Equal("router|core", string.Join("|", Row("SELECT PORT_NAME, PORT_MEMO FROM VTS_PORT")));
		}

		[Fact]
		public void DeviceCheckShowsWhetherTheDeviceAnswered()
		{
			AddDevice("1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
			cm.LoginStatus = true;
			// Port 0 lets the system choose a free port; the listener is stopped at once, so
			// nothing answers there until later in the test.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			CMDeviceView.DEVICE_CHECK_PORT = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// Turns the periodic device check on with an interval of 1000.
			CMSystem.SYSTEM_CHECK_DEVICE = true;
			CMSystem.SYSTEM_CHECK_INTERVAL = 1000;
			IntPtr handle = deviceView.Handle;
			deviceView.InitDeviceTreeView();

			// Pumps messages every 20 ms for up to 10 seconds, and is true once the node shows the
			// color: Red while nothing answers, Color.Empty once the listener does.
			Func<Color, bool> shows = color =>
			{
				for (DateTime end = DateTime.Now.AddSeconds(10); DateTime.Now < end; Thread.Sleep(20))
				{
					Application.DoEvents();
					if (Node("vts").ForeColor == color) return true;
				}
				return false;
			};
			Assert.True(shows(Color.Red));
			TcpListener device = new TcpListener(IPAddress.Loopback, CMDeviceView.DEVICE_CHECK_PORT);
			device.Start();
			// The listener is stopped even when the assert fails.
			try { Assert.True(shows(Color.Empty)); }
			finally { device.Stop(); }
		}
	}
}
