// Tests of the Tools and Log jobs: preferences (settings to CMSystem and the registry, a port's
// page), the program's log dialog, the syslog listener with pattern detection, the clean-up of old
// syslog files and the syslog viewer. Each test works in its own folder with a fresh data file
// made from CM_DATA.sql (as AppTests do); syslog is sent to 127.0.0.1 on a free UDP port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CMControl;
using CMControl.Dialog;
using CMControl.Library;
using ConsoleManager.Database;
using Microsoft.Win32;
using Xunit;
using static Security.Tests.ProgramFolder;
using MainForm = global::ConsoleManager.ConsoleManager;

namespace Security.Tests
{
	/// <summary>
	/// Each test builds a new program folder and main form, and Dispose tears down the shared
	/// singletons those tests touch, so tests do not see each other's state.
	/// </summary>
	public class SyslogTests : IDisposable
	{
		readonly ProgramFolder program;
		readonly string logDir;
		/// <summary>
		/// Captured before the constructor replaces the thread's context, so that Dispose can put
		/// it back.
		/// </summary>
		readonly SynchronizationContext oldContext = SynchronizationContext.Current;
		MainForm cm;

		public SyslogTests()
		{
			program = new ProgramFolder("syslogtest_");
			// The path keeps a trailing separator because CMSystem.SYSTEM_LOG_PATH is joined by
			// plain concatenation; the syslog test checks SysDirectory + SysFile against a
			// Path.Combine path.
			logDir = Path.Combine(program.Dir, "log") + Path.DirectorySeparatorChar;

			// The main form's thread: events posted by the syslog listener run when it pumps.
			SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
			cm = new MainForm();
			CMSystem.SYSTEM_LOG_PATH = logDir;
		}

		public void Dispose()
		{
			// CMSyslogManager is a process-wide instance: its listener is stopped and its port
			// reset to 514 because the syslog test moves it to a random port.
			CMSyslogManager.GetInstance().StopThread();
			CMSyslogManager.GetInstance().Port = 514;
			((global::ConsoleManager.PortLive.PortLiveCheckManager)Get(cm, "_portLiveCheckManager")).Stop();
			cm.Dispose();
			SynchronizationContext.SetSynchronizationContext(oldContext);
			program.Dispose();
		}

		static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		static void WaitFor(Func<bool> done)
		{
			// Pumps messages every 20 ms for up to 10 s, then asserts the condition one last time,
			// so a timeout fails the test instead of returning quietly.
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(done());
		}

		static void AddDevice(string no, string name, string ip)
		{
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, PARENT_NO) VALUES (?, 'REAL_DEV', ?, ?, 'REAL')", no, name, ip);
		}

		[Fact]
		public void PreferenceStoresSettingsInSystemAndRegistry()
		{
			CMDeviceView deviceView = (CMDeviceView)Get(cm, "DeviceView");
			const string key = @"HKEY_CURRENT_USER\Software\SELNONOR\VTSManager";
			// This is null when the value is absent; the finally block writes back whatever was
			// read.
			object oldKeep = Registry.GetValue(key, "LogKeepCycle", null);
			bool recolored = false;
			deviceView.TermColorChange += delegate { recolored = true; };
			try
			{
				CMConfigureDlg dlg = new CMConfigureDlg(deviceView);
				dlg.Show();
				Find<NumericUpDown>(dlg, "NumLogKeep").Value = 45;
				Find<Button>(dlg, "BtnOK").PerformClick();

				Assert.Equal(45, CMSystem.SYSTEM_LOG_KEEP_CYCLE);
				Assert.Equal(45, Registry.GetValue(key, "LogKeepCycle", null));
				Assert.True(recolored);
				Assert.True(dlg.IsDisposed);
			}
			finally
			{
				Registry.SetValue(key, "LogKeepCycle", oldKeep);
			}
		}

		[Fact]
		public void PortSettingStoresThePortPage()
		{
			AddDevice("1", "vts1", "127.0.0.1");
			CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL) VALUES ('1', 'REAL', '1', 'REAL', '1', 'p1', '7001', '0')");
			CMDeviceView deviceView = (CMDeviceView)Get(cm, "DeviceView");
			deviceView.InitDeviceTreeView();
			CMPortView portView = (CMPortView)Get(cm, "PortView");
			TreeView tree = (TreeView)deviceView.Controls[0];
			// The node three levels below the first root is selected so that the port view fills
			// its list; list.Items[0] below depends on that.
			tree.SelectedNode = tree.Nodes[0].Nodes[0].Nodes[0];
			ListView list = (ListView)portView.Controls[0];
			IntPtr handle = list.Handle;	// Mono's ListView has no selection before its handle exists
			list.Items[0].Selected = true;

			string page = null;
			// ExecPortSetting does not return until its dialog closes, so a WinForms timer ticking
			// inside that dialog's message loop fills in the fields and clicks OK.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				// Ticks do nothing until a visible dialog exists; the timer is then stopped so
				// that the dialog is driven exactly once.
				CMConfigureDlg dlg = Application.OpenForms.OfType<CMConfigureDlg>().FirstOrDefault(f => f.Visible);
				if (dlg == null) return;
				timer.Stop();
				page = Find<TabControl>(dlg, "TabMain").SelectedTab.Text;
				Find<TextBox>(dlg, "TxtPortName").Text = "router";
				Find<NumericUpDown>(dlg, "NumLocalPort").Value = 7010;
				// Index 1 is stored as LOCAL_PROTOCOL "3" (see the expected row), so the combo
				// index is not saved as is.
				Find<ComboBox>(dlg, "CboProtocol").SelectedIndex = 1;
				Find<TextBox>(dlg, "TxtDestIP").Text = "127.0.0.1";
				Find<Button>(dlg, "BtnOK").PerformClick();
			};
			timer.Start();
			portView.ExecPortSetting();
			timer.Dispose();

			Assert.Equal("Port", page);
			// Single fails unless the table holds exactly one port row.
			string[] row = (string[])CMConnection.Select("SELECT PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL, DEST_IP FROM VTS_PORT").Cast<object>().Single();
			Assert.Equal(new[] { "router", "7010", "3", "127.0.0.1" }, row);
			Assert.Equal("router", list.Items[0].SubItems[1].Text);
		}

		[Fact]
		public void ManagerLogShowsTheLinesSetLogWrote()
		{
			// The dialog text carries two leading spaces before the message, as the Contains check
			// expects.
			CMLogManager.GetInstance().SetLog("Export Data : test.vme");
			using (CMManagerLogDlg dlg = new CMManagerLogDlg())
			{
				Assert.Contains("  Export Data : test.vme", Find<TextBox>(dlg, "TxtLog").Text);
			}
		}

		[Fact]
		public void SyslogWritesTheDeviceFileAndRaisesPatternDetect()
		{
			AddDevice("1", "vts1", "127.0.0.1");
			// The pattern is lower case but the second packet says "LINK DOWN", so detection is
			// expected to ignore case.
			CMSystem.PatternList = new ArrayList { "link down" };
			CMSystem.SYSTEM_USE_PATTERN_DLG = "YES";
			CMSyslogManager syslog = CMSyslogManager.GetInstance();
			// Binding port 0 lets the OS pick a free UDP port; the socket is closed before the
			// listener starts on that number.
			using (UdpClient free = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				syslog.Port = ((IPEndPoint)free.Client.LocalEndPoint).Port;
			}
			List<SyslogPatternDectEventArgs> found = new List<SyslogPatternDectEventArgs>();
			SyslogPatternDectEventHandler handler = (s, e) => found.Add(e);
			syslog.SyslogPatternDect += handler;
			MenuItem exec = (MenuItem)Get(cm, "Mnu_LogSyslogExec");
			try
			{
				// The menu item toggles the listener: this click starts it, and the second click
				// stops it, which turns the text back to "Start".
				exec.PerformClick();
				Assert.True(syslog.isAlive());
				using (UdpClient client = new UdpClient())
				{
					// Both packets name vts1 and port3, and only the second contains the pattern,
					// so exactly one detection and two file lines are expected.
					foreach (string line in new[] { "<14>Dec 18 10:00:00 vts1 port3: login ok", "<11>Dec 18 10:00:01 vts1 port3: eth0 LINK DOWN" })
					{
						byte[] data = Encoding.UTF8.GetBytes(line);
						client.Send(data, data.Length, "127.0.0.1", syslog.Port);
					}
				}
				// One file per device per day, e.g. LOG_SYS_20240101.log under log/vts1/.
				string file = Path.Combine(logDir, "vts1", "LOG_SYS_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
				WaitFor(() => found.Count == 1 && File.Exists(file) && File.ReadAllLines(file).Length == 2);
				// A further pause and pump gives any extra detection time to arrive, so Single
				// below would catch a duplicate.
				Thread.Sleep(200);
				Application.DoEvents();

				SyslogPatternDectEventArgs dect = found.Single();
				Assert.Equal(new[] { "vts1", "port3", "link down" }, new[] { dect.DeviceName, dect.PortName, dect.PatternString });
				Assert.Equal(file, dect.SysDirectory + dect.SysFile);
				Assert.Contains("login ok", File.ReadAllLines(file)[0]);

				exec.PerformClick();
				WaitFor(() => exec.Text == "Start");
				Assert.False(syslog.isAlive());
			}
			finally
			{
				syslog.SyslogPatternDect -= handler;
			}
		}

		[Fact]
		public void RecoveryTimerDeletesOnlyOldSyslogFiles()
		{
			// With a 30-day cycle, a file dated 31 days back is past the cycle and one dated 29
			// days back is within it.
			CMSystem.SYSTEM_LOG_KEEP_CYCLE = 30;
			string old = Path.Combine(logDir, "vts1", "LOG_SYS_" + DateTime.Now.AddDays(-31).ToString("yyyyMMdd") + ".log");
			string kept = Path.Combine(logDir, "vts1", "LOG_SYS_" + DateTime.Now.AddDays(-29).ToString("yyyyMMdd") + ".log");
			Directory.CreateDirectory(Path.GetDirectoryName(old));
			File.WriteAllText(old, "old");
			File.WriteAllText(kept, "kept");

			// The tick handler is invoked directly through reflection, so the test does not wait
			// for the timer.
			cm.GetType().GetMethod("SyslogRecoveryTimer_Tick", Any).Invoke(cm, new object[] { cm, EventArgs.Empty });

			Assert.False(File.Exists(old));
			Assert.True(File.Exists(kept));
		}

		[Fact]
		public void SyslogViewListsTheFilesAndShowsTheChosenOne()
		{
			string file = Path.Combine(logDir, "vts1", "LOG_SYS_20240101.log");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "eth0 link down\n");

			using (CMSyslogViewDlg dlg = new CMSyslogViewDlg())
			{
				dlg.Show();
				TreeView tree = Find<TreeView>(dlg, "TreeFile");
				TreeNode device = tree.Nodes.Cast<TreeNode>().Single();
				Assert.Equal("vts1", device.Text);
				// Selecting the file's node under the device loads its text into TxtLog.
				tree.SelectedNode = device.Nodes.Cast<TreeNode>().Single();
				Assert.Contains("eth0 link down", Find<TextBox>(dlg, "TxtLog").Text);
			}
		}
	}
}
