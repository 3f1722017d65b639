/*
 * Drives CMTerminalView on a shown form, with a small TCP server per console port on loopback.
 * ConsoleConnect opens a VMTerminal as a form owned by the host form, and the tests read its
 * screen rows through reflection. Menu commands are passed to ExecMenuItem. Modal dialogs are
 * handled from a WinForms timer. Closing a server's connection ends its session and its window.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CMControl;
using CMControl.Dialog;
using Xunit;

namespace Security.Tests
{
	// The terminal area of the main form (CMTerminalView) as the form drives it: ConsoleConnect with
	// the port view's event data, and the Terminal menu items. Run under xvfb-run.
	public class TerminalViewTests
	{
		/// <summary>
		/// Tiling splits this 600 by 400 area, so two terminals get 300-wide halves at x = 100 and
		/// x = 400.
		/// </summary>
		static readonly Rectangle Area = new Rectangle(100, 80, 600, 400);

		// A console port on 127.0.0.1: prompts "Login :" and records what it gets.
		sealed class Port : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			readonly StringBuilder got = new StringBuilder();
			TcpClient client;

			public int Number { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
			public string Got { get { lock (got) return got.ToString(); } }

			public Port()
			{
				listener.Start();
				new Thread(Serve) { IsBackground = true }.Start();
			}

			void Serve()
			{
				try
				{
					client = listener.AcceptTcpClient();
					NetworkStream ns = client.GetStream();
					// Sends the 7 bytes of "Login :" as soon as the terminal connects.
					ns.Write(Encoding.ASCII.GetBytes("Login :"), 0, 7);
					int b;
					// Every received byte is recorded until the stream ends; the catch absorbs the
					// exception raised when Dispose stops the listener or closes the client.
					while ((b = ns.ReadByte()) >= 0)
						lock (got) got.Append((char)b);
				}
				catch (Exception)
				{
				}
			}

			public void Dispose()
			{
				listener.Stop();
				if (client != null)
					client.Close();
			}
		}

		/// <summary>
		/// Returns false on timeout instead of asserting, so callers can attach the screen contents
		/// as the message; Until(() =&gt; false, 1000) just pumps for one second.
		/// </summary>
		static bool Until(Func<bool> done, int ms = 10000)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < ms)
			{
				Application.DoEvents();
				if (done())
					return true;
				Thread.Sleep(20);
			}
			return false;
		}

		// The main form with its terminal view.
		static Form Main(out CMTerminalView view)
		{
			// The view is placed on a shown form so that the terminals it opens become owned forms
			// of that form.
			Form main = new Form();
			view = new CMTerminalView();
			main.Controls.Add(view);
			main.Show();
			return main;
		}

		// Opens a terminal as the port view's "&VTS Port" asks for it.
		static void Connect(CMTerminalView view, string device, string port, Port server)
		{
			PORT_INFO info = new PORT_INFO();
			info.DeviceType = "REAL";
			info.PortType = "REAL";
			info.DeviceName = device;
			info.DeviceIP = "127.0.0.1";
			info.PortName = port;
			info.LocalPort = server.Number.ToString();
			info.LocalProtocol = "0";
			view.ConsoleConnect(CMPortView.MakeVtsConnect(info), Area);
		}

		// Screen row r of a VMTerminal window.
		static string Row(Form t, int r)
		{
			BindingFlags any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
			// Page and TOP_ROW are read through the VMTerm type, where they are declared; the
			// windows passed in are VMTerminal instances.
			Type vt = typeof(VMTerminal.VMTerm);
			char[][] page = (char[][])vt.GetField("Page", any).GetValue(t);
			int top = (int)vt.GetProperty("TOP_ROW", any).GetValue(t, null);
			// Rows are counted from TOP_ROW, and trailing NULs and blanks are cut so that "Login
			// :" compares exactly.
			return new string(page[top + r]).TrimEnd('\0', ' ');
		}

		[Fact]
		public void VtsPort_opens_an_owned_terminal_in_the_area_showing_the_port()
		{
			CMTerminalView view;
			using (Port port = new Port())
			using (Form main = Main(out view))
			{
				Connect(view, "VTS1", "Port1", port);
				// Exactly one owned window is expected for one connect.
				Form t = Assert.Single(main.OwnedForms);
				Assert.IsType<VMTerminal.VMTerminal>(t);
				Assert.Equal("VTS1 - Port1", t.Text);
				Assert.True(Area.Contains(t.Bounds), t.Bounds.ToString());
				Assert.True(Until(() => Row(t, 0) == "Login :"), Row(t, 0));
				Until(() => false, 1000);	// the window's resize timer must leave the line alone
				Assert.Equal("Login :", Row(t, 0));
				// Disposing the server closes the connection, which is expected to close the
				// window without any call on it.
				port.Dispose();		// the session ends: the window closes
				Assert.True(Until(() => t.IsDisposed));
			}
		}

		[Fact]
		public void CommandSender_sends_the_command_to_the_ticked_terminals()
		{
			CMTerminalView view;
			using (Port a = new Port())
			using (Port b = new Port())
			using (Form main = Main(out view))
			{
				Connect(view, "VTS1", "Port1", a);
				Connect(view, "VTS1", "Port2", b);
				Assert.True(Until(() => main.OwnedForms.All(t => Row(t, 0) == "Login :")));

				Color box = Color.Empty;
				// The command sender dialog blocks ExecMenuItem, so the timer ticks in its loop,
				// ticks every terminal in the list, types and sends, then closes the dialog.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += delegate
				{
					CMCommandSenderDlg dlg = Application.OpenForms.OfType<CMCommandSenderDlg>().FirstOrDefault();
					if (dlg == null)
						return;
					timer.Stop();
					CheckedListBox list = dlg.Controls.OfType<CheckedListBox>().Single();
					for (int i = 0; i < list.Items.Count; i++)
						list.SetItemChecked(i, true);
					TextBox text = dlg.Controls.OfType<TextBox>().Single();
					// The text box colour is read before typing and checked against
					// CMTerminalView.CommandBGC.
					box = text.BackColor;
					text.Text = "admin";
					dlg.Controls.OfType<Button>().Single(x => x.Text == "Send").PerformClick();
					dlg.Close();
				};
				timer.Start();
				view.ExecMenuItem(new MenuItem("Command Sender"), Area);
				timer.Dispose();

				Assert.Equal(CMTerminalView.CommandBGC.Color, box);
				// Each ticked terminal is expected to send the text followed by a CR.
				Assert.True(Until(() => a.Got.EndsWith("admin\r") && b.Got.EndsWith("admin\r")), a.Got + "|" + b.Got);
				view.ConsoleClear();
			}
		}

		[Fact]
		public void TileVertical_puts_the_terminals_side_by_side_and_CloseAll_closes_them()
		{
			CMTerminalView view;
			using (Port a = new Port())
			using (Port b = new Port())
			using (Form main = Main(out view))
			{
				Connect(view, "VTS1", "Port1", a);
				Connect(view, "VTS1", "Port2", b);
				Assert.Equal(2, main.OwnedForms.Length);

				view.ExecMenuItem(new MenuItem("Tile Vertical"), Area);
				// A pump lets the new bounds take effect before they are compared.
				Application.DoEvents();
				Assert.Equal(new Rectangle(100, 80, 300, 400), main.OwnedForms[0].Bounds);
				Assert.Equal(new Rectangle(400, 80, 300, 400), main.OwnedForms[1].Bounds);

				view.ExecMenuItem(new MenuItem("Close All"), Area);
				// Windows close once messages are pumped, so the test waits until none remain
				// owned.
				Assert.True(Until(() => main.OwnedForms.Length == 0));
			}
		}
	}
}
