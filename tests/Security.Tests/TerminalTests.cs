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
using Garmeto.Console;
using Xunit;

namespace Security.Tests
{
	// The two terminal windows in a session with a local host: what they put on the screen and what
	// they send back. Run under xvfb-run.
	public class TerminalTests
	{
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Stand-in for a telnet host on 127.0.0.1: sends "$ ", echoes what is typed (not escape
		// sequences, such as the terminal's replies) and answers a CR with "\r\n$ ".
		sealed class Host : IDisposable
		{
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			readonly StringBuilder got = new StringBuilder();
			readonly Thread thread;
			TcpClient client;

			public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
			public string Got { get { lock (got) return got.ToString(); } }

			public Host()
			{
				listener.Start();
				thread = new Thread(Serve) { IsBackground = true };
				thread.Start();
			}

			void Serve()
			{
				try
				{
					client = listener.AcceptTcpClient();
					Send("$ ");
					NetworkStream ns = client.GetStream();
					int b;
					bool esc = false;
					while ((b = ns.ReadByte()) >= 0)
					{
						lock (got) got.Append((char)b);
						if (b == 0x1b || esc)
							esc = !(char.IsLetter((char)b) || b == '~');
						else
							Send(b == '\r' ? "\r\n$ " : ((char)b).ToString());
					}
				}
				catch (Exception)
				{
				}
			}

			public void Send(string s)
			{
				byte[] b = Latin1.GetBytes(s);
				client.GetStream().Write(b, 0, b.Length);
			}

			public void Dispose()
			{
				listener.Stop();
				if (client != null)
					client.Close();
				thread.Join(2000);
			}
		}

		static bool Until(Func<bool> done)
		{
			Stopwatch sw = Stopwatch.StartNew();
			while (sw.ElapsedMilliseconds < 10000)
			{
				Application.DoEvents();
				if (done())
					return true;
				Thread.Sleep(20);
			}
			return false;
		}

		// A field or property (any access) of o or of its base classes.
		static object Get(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any | BindingFlags.DeclaredOnly);
				if (f != null)
					return f.GetValue(o);
				PropertyInfo p = t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
				if (p != null)
					return p.GetValue(o, null);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		// Screen row r of the VMTerminal window (its Page below TOP_ROW), without trailing blanks.
		static string Row(VMTerminal.VMTerminal t, int r)
		{
			char[][] page = (char[][])Get(t, "Page");
			return new string(page[(int)Get(t, "TOP_ROW") + r]).TrimEnd('\0', ' ');
		}

		// Screen row r of the CConsole window (its data store below the first screen row), without
		// trailing blanks.
		static string Row(CConsole c, int r)
		{
			object store = Get(c, "DataStore");
			PropertyInfo cell = store.GetType().GetProperties(Any).First(p => p.GetIndexParameters().Length == 2);
			int top = (int)Get(Get(c, "ControlCommand"), "Top");
			StringBuilder sb = new StringBuilder();
			for (int x = 0; x < 80; x++)
			{
				object ch = cell.GetValue(store, new object[] { top + r, x });
				sb.Append(ch == null ? ' ' : (char)Get(ch, "Text"));
			}
			return sb.ToString().TrimEnd(' ', '\0');
		}

		[Fact]
		public void VMTerminal_session_draws_vt100_and_sends_keys()
		{
			using (Host host = new Host())
			{
				VMTerminal.VMTerminal t = new VMTerminal.VMTerminal();
				int closed = 0;
				try
				{
					t.ConsoleColse += (s, e) => closed++;
					t.Init("127.0.0.1", host.Port, "Telnet", "DEV - 1", null);	// no icon: 80 columns
					t.Show();
					Assert.True(Until(() => Row(t, 0) == "$"));

					foreach (char ch in "echo hi\r")
						t.SetKey(ch);
					Assert.True(Until(() => Row(t, 1) == "$"), Row(t, 0));
					Assert.Equal("$ echo hi", Row(t, 0));

					// ED2 clears row 0 too; CUP is 1-based; the 80th character stays on its row.
					host.Send("\x1b[2J\x1b[5;10HX\r\n" + new string('a', 80) + "b\x1b[7mR\x1b[m");
					Assert.True(Until(() => Row(t, 6) == "bR"), Row(t, 6));
					Assert.Equal("", Row(t, 0));
					Assert.Equal(new string('\0', 9) + "X", Row(t, 4));
					Assert.Equal(new string('a', 80), Row(t, 5));
					Assert.Equal(3, ((int[][])Get(t, "Style"))[(int)Get(t, "TOP_ROW") + 6][1] / 100);	// reverse video
					object[] colors = { 325, new SolidBrush(Color.Empty), new SolidBrush(Color.Empty) };
					t.GetType().GetMethod("GetColor", Any).Invoke(t, colors);
					Assert.Equal(Color.Red, ((SolidBrush)colors[1]).Color);	// reverse of red on blue

					// IND at the last row scrolls; CUB stops at the first column.
					int rows = (int)Get(t, "ScreenRow");
					host.Send("\x1b[" + rows + ";1HX\u001bDY\rabc\x1b[9DZ");
					Assert.True(Until(() => Row(t, rows - 1) == "Zbc"), Row(t, rows - 1));
					Assert.Equal("X", Row(t, rows - 2));

					// IL, DL, IND and LF with auto-wrap off move the rows of the scroll region (2-5) only.
					Func<string> screen = () => string.Join("|", Enumerable.Range(0, 6).Select(r => Row(t, r)));
					host.Send("\x1b[2J\x1b[HL1\r\nL2\r\nL3\r\nL4\r\nL5\r\nL6\x1b[2;5r\x1b[2;1H\x1b[1L");
					Assert.True(Until(() => screen() == "L1||L2|L3|L4|L6"), screen());
					host.Send("\x1b[3;1H\x1b[1M");
					Assert.True(Until(() => screen() == "L1||L3|L4||L6"), screen());
					host.Send("\x1b[5;1H\u001bD");
					Assert.True(Until(() => screen() == "L1|L3|L4|||L6"), screen());
					host.Send("\x1b[?7l\x1b[2;1HA\nB\x1b[?7h\x1b[r");
					Assert.True(Until(() => screen() == "L1|A3|LB|||L6"), screen());
					host.Send("\x1b[1;3r\x1b[3;1H" + string.Concat(Enumerable.Repeat("\u001bD", 2100)) + "Z\x1b[r");
					Assert.True(Until(() => Row(t, 2) == "Z"), Row(t, 2));

					t.SetKey((int)Keys.PageUp);
					t.SetKey((int)Keys.Home);
					Assert.True(Until(() => host.Got.EndsWith("\x1b[5~\x1b[1~")));

					t.Close();
					Assert.Equal(1, closed);
				}
				finally
				{
					if (!t.IsDisposed)
						t.Close();
				}
			}
		}

		[Fact]
		public void CConsole_session_draws_vt100_and_answers()
		{
			using (Host host = new Host())
			{
				CConsole c = new CConsole("vt100", "127.0.0.1", host.Port, EProtocol.PROT_TELNET);
				try
				{
					Assert.True(c.Start());
					Assert.True(Until(() => Row(c, 0) == "$"));

					foreach (char ch in "echo hi\r")
						c.SetKey(ch);
					Assert.True(Until(() => Row(c, 1) == "$"), Row(c, 0));
					Assert.Equal("$ echo hi", Row(c, 0));

					// bash's ?2004h and an unsupported CSI final byte leave no trace.
					host.Send("\x1b[?2004hAB\x1b[3GCD\r\nEF");
					Assert.True(Until(() => Row(c, 2) == "EF"), Row(c, 2));
					Assert.Equal("$ ABCD", Row(c, 1));

					// CUP and HVP land where CPR reports them; DSR 5 and DA are answered.
					host.Send("\x1b[5;10H\x1b[6n\x1b[7;3f\x1b[6n\x1b[5n\x1b[c");
					Assert.True(Until(() => host.Got.EndsWith("\x1b[5;10R\x1b[7;3R\x1b[0n\x1b[?1;0c")), host.Got);

					c.SetKey(new KeyEventArgs(Keys.PageUp));
					c.SetKey(new KeyEventArgs(Keys.Home));
					c.SetKey(new KeyEventArgs(Keys.Up));
					Assert.True(Until(() => host.Got.EndsWith("\x1b[5~\x1b[1~\x1b[A")), host.Got);
				}
				finally
				{
					if (!c.IsDisposed)
						c.Close();
				}
			}
		}
	}
}
