// Tests of the port live check: its settings form (Tools > Port Live Check...), the round the main
// form starts (checks, report file, log, mail) and the report viewer (Log > Port Live Check
// Report...). Each test works in its own folder with a fresh data file (as AppTests do); the ports
// are console ports of the console server stand-in (stubs/device/device.py) on 127.0.0.1 and the
// mail goes to a minimal SMTP listener in the test, named by the SmtpServer/SmtpPort/SmtpSsl settings.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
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
	/// <summary>
	/// The form and the device process are made only by the tests that need them, so Dispose checks
	/// each for null.
	/// </summary>
	public class PortLiveTests : IDisposable
	{
		const string Settings = @"Software\SELNONOR\VTSManager";

		readonly ProgramFolder program;
		MainForm cm;
		Process device;

		public PortLiveTests()
		{
			program = new ProgramFolder("pltest_");
			// Tables are set up on this test's new DatabaseManager before the device row is
			// inserted.
			DatabaseManager.Instance.InitTable();
			CMConnection.Execute("INSERT INTO VTS_DEVICE (DEVICE_NO, DEVICE_TYPE, DEVICE_NAME, DEVICE_IP, PARENT_NO) VALUES (?, ?, ?, ?, ?)",
				"1", "REAL_DEV", "vts", "127.0.0.1", "REAL");
		}

		public void Dispose()
		{
			if (cm != null)
			{
				((global::ConsoleManager.PortLive.PortLiveCheckManager)Get(cm, "_portLiveCheckManager")).Stop();
				cm.Dispose();
			}
			if (device != null)
			{
				device.Kill();
				device.WaitForExit();
			}
			// Removes the SMTP values the mail test wrote; OpenSubKey gives null when the key is
			// absent.
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Settings, true))
			{
				foreach (string name in new[] { "SmtpServer", "SmtpPort", "SmtpSsl" })
					if (key != null) key.DeleteValue(name, false);
			}
			program.Dispose();
		}

		static void Call(object o, string name)
		{
			// Runs a private handler by name, with the object itself as sender and empty
			// arguments, as a load or click would.
			o.GetType().GetMethod(name, Any).Invoke(o, new object[] { o, EventArgs.Empty });
		}

		static void AddPort(string id, int tcpPort, string protocol)
		{
			// PORT_NO equals the id, the name is "Port " plus the id, and the protocol code is
			// passed as given.
			CMConnection.Execute("INSERT INTO VTS_PORT (DEVICE_ID, DEVICE_TYPE, PORT_ID, PORT_TYPE, PORT_NO, PORT_NAME, LOCAL_PORT, LOCAL_PROTOCOL) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
				"1", "REAL", id, "REAL", id, "Port " + id, tcpPort.ToString(), protocol);
		}

		// The stand-in's console ports (login root / dbps).
		int[] StartDevice([CallerFilePath] string source = "")
		{
			// CallerFilePath is this source file's path at compile time, so the script is found
			// relative to the source tree and not to the build output.
			string standIn = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "..", "stubs", "device", "device.py"));
			device = Process.Start(new ProcessStartInfo("python3", standIn + " --addp-port -1 --http-port -1 --console-base 0 --ports 2")
				{ UseShellExecute = false, RedirectStandardOutput = true });
			string ready = device.StandardOutput.ReadLine();
			// Reads the first line printed and splits the list after "console=", so
			// "console=4001,4002" gives {4001, 4002}.
			return Regex.Match(ready, @"console=(\S+)").Groups[1].Value.Split(',').Select(int.Parse).ToArray();
		}

		// Turns the check on with the given ports (id, login, password) and runs the main form,
		// whose manager starts one round at once; returns the report file that round writes.
		string Run(bool mail, params string[][] ports)
		{
			// Settings are saved before the form is built, because the form's manager starts a
			// round at once.
			PortLiveConfig config = DatabaseManager.Instance.GetPortLiveConfig();
			config.IsCheck = true;
			config.IsEmail = mail;
			config.AddMail("ops@example.com");
			List<PortLiveDevice> devices = DatabaseManager.Instance.GetPortLiveDevice(false);
			// There must be exactly one device, and each of its ports must match exactly one given
			// entry, or Single throws.
			foreach (PortLivePort port in devices.Single().PortList())
			{
				string[] p = ports.Single(x => x[0] == port.Id);
				port.IsCheck = true;
				port.LoginId = p[1];
				port.LoginPassword = p[2];
				port.Command = "show";
			}
			Assert.True(DatabaseManager.Instance.UpdatePortLiveConfig(config, devices));

			cm = new MainForm();
			string folder = Path.Combine(program.Dir, "portreport");
			// Polls up to 1200 times at 100 ms, about two minutes. It waits 200 ms more before
			// reading so the file can be finished, and expects exactly one report.
			for (int i = 0; i < 1200; i++)
			{
				if (Directory.Exists(folder) && Directory.GetFiles(folder).Length > 0)
				{
					Thread.Sleep(200);
					return File.ReadAllText(Directory.GetFiles(folder).Single());
				}
				Thread.Sleep(100);
			}
			throw new TimeoutException("no report");
		}

		static string Log()
		{
			// Today's log file.
			return File.ReadAllText(CMLogManager.GetInstance().GetLogFile(DateTime.Now));
		}

		[Fact]
		public void SettingsFormSavesTheEditedPortsAndTellsTheManager()
		{
			AddPort("1", 2101, "4");
			AddPort("2", 2102, "4");
			global::ConsoleManager.PortLiveCheck form = new global::ConsoleManager.PortLiveCheck();
			int changed = 0;
			form.PortLiveConfigChangeEvent += delegate { changed++; };
			Call(form, "PortLiveCheck_Load");
			((CheckBox)Get(form, "chkCheckUse")).Checked = true;
			((NumericUpDown)Get(form, "nudCheckHour")).Value = 6;
			((CheckBox)Get(form, "chkMailUse")).Checked = true;
			((TextBox)Get(form, "txtMail")).Text = "ops@example.com";
			Call(form, "btnMailInsert_Click");

			((ComboBox)Get(form, "cboDevice")).SelectedIndex = 0;
			ListView ports = (ListView)Get(form, "lsvPort");
			// Each row shows the port name and its local TCP port.
			Assert.Equal(new[] { "Port 1|2101", "Port 2|2102" }, ports.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text));
			// Only Port 2 is checked, so the modify applies to it alone and it is the only port
			// saved.
			ports.Items[1].Checked = true;
			((CheckBox)Get(form, "chkPortCheckUse")).Checked = true;
			((TextBox)Get(form, "txtPortId")).Text = "root";
			((TextBox)Get(form, "txtPortPassword")).Text = "dbps";
			((TextBox)Get(form, "txtPortCommand")).Text = "show";
			// The modify shows a message box, which AnswerOk closes.
			AnswerOk(() => Call(form, "btnPortModify_Click"));
			Call(form, "btnOK_Click");
			// OK raises the change event exactly once.
			Assert.Equal(1, changed);

			PortLiveConfig config = DatabaseManager.Instance.GetPortLiveConfig();
			Assert.Equal("True|6|True|ops@example.com", config.IsCheck + "|" + config.Hour + "|" + config.IsEmail + "|" + string.Join(",", config.MailList()));
			PortLivePort saved = DatabaseManager.Instance.GetPortLiveDevice(true).Single().PortList().Single();
			Assert.Equal("2|root|dbps|show", saved.Id + "|" + saved.LoginId + "|" + saved.LoginPassword + "|" + saved.Command);
		}

		static void AnswerOk(Action action)
		{
			// A WinForms timer ticks on the UI thread even inside a modal message loop. Every 100
			// ms it answers any visible, unanswered message box with OK, which closes it. The
			// timer is stopped and disposed even when the action throws.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
					if (f.GetType().Name.Contains("MessageBox") && f.Visible && f.DialogResult == DialogResult.None)
						f.DialogResult = DialogResult.OK;
			};
			timer.Start();
			try { action(); }
			finally { timer.Stop(); timer.Dispose(); }
		}

		[Fact]
		public void RoundReportsAnsweringPortOkAndWrongPasswordAndClosedPortFail()
		{
			int[] console = StartDevice();
			AddPort("1", console[0], "0");				// Telnet
			AddPort("2", console[1], "4");				// Raw
			// Nothing listens on this free port, so the check finds it closed.
			AddPort("3", Sshd.FreePort(), "4");
			string report = Run(false, new[] { "1", "root", "dbps" }, new[] { "2", "root", "wrong" }, new[] { "3", "root", "dbps" });

			// The pattern takes the name and status cells of each report row.
			Assert.Equal(new[] { "Port 1|OK", "Port 2|Fail", "Port 3|Fail" },
				Regex.Matches(report, @"<td>(Port \d)</td>\s*<td>\d+</td>\s*<td[^>]*>(\w+)</td>").Cast<Match>().Select(m => m.Groups[1].Value + "|" + m.Groups[2].Value));
			Assert.Contains("[Port Live Check] Start.", Log());
			Assert.Contains("[Port Live Check] Completed.", Log());
		}

		[Fact]
		public void RoundMailsTheReportToTheSmtpServerOfTheSettings()
		{
			// Port 0 picks a free port; the thread serves one session on it.
			TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
			smtp.Start();
			StringBuilder received = new StringBuilder();
			Thread server = new Thread(() => Smtp(smtp, received));
			server.Start();
			// These values make the mail go to the local listener without SSL.
			VMLicense.VMRegistry reg = new VMLicense.VMRegistry("SELNONOR");
			reg["VTSManager\\SmtpServer"] = "127.0.0.1";
			reg["VTSManager\\SmtpPort"] = ((IPEndPoint)smtp.LocalEndpoint).Port.ToString();
			reg["VTSManager\\SmtpSsl"] = "0";
			AddPort("1", Sshd.FreePort(), "4");
			try
			{
				// An empty login on a closed port gives Fail, and the mail is still sent.
				Run(true, new[] { "1", "", "" });
			}
			finally
			{
				smtp.Stop();
				// If no mail came, Stop makes the waiting accept throw, which Smtp catches; Join
				// then waits up to 5 seconds.
				server.Join(5000);
			}

			string message = received.ToString();
			Assert.Contains("[Port Live Check] Send mail successed.", Log());
			Assert.Contains("RCPT TO:<ops@example.com>", message);
			// The body lies between the blank line ending the headers and the lone "." line. It is
			// base64 and is decoded as UTF-8.
			string body = Regex.Match(message, "\r\n\r\n(.*?)\r\n\\.\r\n", RegexOptions.Singleline).Groups[1].Value;
			Assert.Matches(@"<td>Port 1</td>\s*<td>\d+</td>\s*<td class=txt>Fail</td>", Encoding.UTF8.GetString(Convert.FromBase64String(body)));
		}

		// One SMTP session: what the client sent goes to received.
		static void Smtp(TcpListener listener, StringBuilder received)
		{
			// Greets with 220, answers 354 to DATA and 250 to every other command. While in data
			// mode only "." ends it, QUIT closes the session, and every line is recorded.
			try
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (StreamReader r = new StreamReader(client.GetStream(), Encoding.ASCII))
				using (StreamWriter w = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" })
				{
					w.WriteLine("220 localhost");
					bool data = false;
					for (string line; (line = r.ReadLine()) != null; )
					{
						// Locked because the test thread reads the buffer after Join, which may
						// time out while this thread still writes.
						lock (received) received.Append(line).Append("\r\n");
						if (data)
						{
							if (line == ".") { data = false; w.WriteLine("250 OK"); }
						}
						else if (line.StartsWith("DATA")) { data = true; w.WriteLine("354 go on"); }
						else if (line.StartsWith("QUIT")) { w.WriteLine("221 bye"); break; }
						else w.WriteLine("250 OK");
					}
				}
			}
			catch (SocketException) { }
		}

		[Fact]
		public void ReportViewerListsTheChosenDaysReportsAndShowsOne()
		{
			global::ConsoleManager.PortLiveCheckReport viewer = new global::ConsoleManager.PortLiveCheckReport();
			ListView list = (ListView)Get(viewer, "lsvReport");
			// No report folder exists yet, so the list starts empty.
			Assert.Empty(list.Items);

			AddPort("1", 2101, "4");
			List<PortLiveDevice> devices = DatabaseManager.Instance.GetPortLiveDevice(false);
			devices.Single().PortList().Single().Status = PortLiveStatus.SUCCESS;
			// The report is built by the manager itself, so the viewer reads the same format a
			// round writes.
			string html = new global::ConsoleManager.PortLive.PortLiveCheckManager().PortLiveReport(new DateTime(2024, 1, 5, 9, 0, 0), devices);
			Directory.CreateDirectory(Path.Combine(program.Dir, "portreport"));
			// File names carry the date and time in brackets: two on 5 January and one on 6
			// January.
			foreach (string name in new[] { "[20240105 0900]pr.html", "[20240105 1530]pr.html", "[20240106 0900]pr.html" })
				File.WriteAllText(Path.Combine(program.Dir, "portreport", name), html);

			((DateTimePicker)Get(viewer, "dtpReport")).Value = new DateTime(2024, 1, 5);
			// Only the chosen day's two files are listed; they are sorted because their listed
			// order is not asserted.
			Assert.Equal(new[] { "[20240105 0900]pr.html", "[20240105 1530]pr.html" }, list.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s));
			IntPtr handle = list.Handle;	// Mono's ListView has no selection before its handle exists
			list.Items[0].Selected = true;
			// A selected report shows as tab-separated text: device, IP, port name, local port and
			// status.
			Assert.Contains("vts\t127.0.0.1\tPort 1\t2101\tOK", ((TextBox)Get(viewer, "txtReport")).Text);
			viewer.Dispose();
		}
	}
}
