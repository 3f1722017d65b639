/*
 * Drives the SSH client type through Connect, its events, Send and ReceiveData, against a local
 * SSH server and a one-connection TCP server. It checks SSH2 password login and terminal size, a
 * refused password, Telnet option replies and Raw passthrough. Session sets a signal and keeps the
 * error when ConnectedEvent fires, and pulls received bytes into a shared buffer that WaitFor
 * polls. TinyServer records, on its own thread, the bytes the client sends until the test asks for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Garmeto.Client;
using Xunit;

namespace Security.Tests
{
	// Garmeto.Client.SSH as the terminals drive it: Connect, events, Send, ReceiveData.
	public class SshTests
	{
		/// <summary>
		/// Code page 28591 maps each byte 0 to 255 to the same char, so byte strings survive the
		/// round trip.
		/// </summary>
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

		sealed class Session : IDisposable
		{
			public readonly SSH Ssh = new SSH();
			public readonly ManualResetEvent Connected = new ManualResetEvent(false);
			public Exception Error;
			readonly StringBuilder text = new StringBuilder();

			public Session(SSH.SupportedProtocols protocol, int port, string login, string password)
			{
				Ssh.ConnectedEvent += (s, a) => { Error = a.Error; Connected.Set(); };
				// The bytes are pulled inside the event; the buffer is locked because WaitFor
				// reads it.
				Ssh.DataReceivedEvent += (s, a) => { byte[] b = Ssh.ReceiveData(); lock (text) text.Append(Latin1.GetString(b)); };
				Ssh.Protocol = protocol;
				Ssh.Port = port;
				Ssh.Hostname = "127.0.0.1";
				Ssh.Rows = 24;
				Ssh.Columns = 80;
				Ssh.Timeout = 20;
				// Telnet and Raw sessions pass null and leave Login and Password unset.
				if (login != null)
				{
					Ssh.Login = login;
					Ssh.Password = password;
				}
				Ssh.Connect("127.0.0.1");
			}

			/// <summary>
			/// Polls up to 200 times at 50 ms, about 10 seconds, and returns all text so far even
			/// when s never came, so the caller's assert shows what arrived.
			/// </summary>
			public string WaitFor(string s)
			{
				for (int i = 0; i < 200; i++)
				{
					lock (text)
						if (text.ToString().Contains(s))
							return text.ToString();
					Thread.Sleep(50);
				}
				lock (text)
					return text.ToString();
			}

			public void Dispose()
			{
				// Errors on disconnect are ignored, so a failed session still disposes.
				try { Ssh.Disconnect(); } catch (Exception) { }
			}
		}

		// A one-connection TCP server that sends `greeting` and records what the client sends.
		sealed class TinyServer : IDisposable
		{
			public readonly int Port;
			readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			readonly List<byte> got = new List<byte>();
			TcpClient client;

			public TinyServer(byte[] greeting)
			{
				listener.Start();
				Port = ((IPEndPoint)listener.LocalEndpoint).Port;
				new Thread(() =>
				{
					try
					{
						client = listener.AcceptTcpClient();
						NetworkStream ns = client.GetStream();
						ns.Write(greeting, 0, greeting.Length);
						byte[] buf = new byte[1024];
						int n;
						while ((n = ns.Read(buf, 0, buf.Length)) > 0)
							lock (got)
								for (int i = 0; i < n; i++) got.Add(buf[i]);
					}
					catch (Exception) { }
				}) { IsBackground = true }.Start();
			}

			/// <summary>
			/// Waits up to 100 times at 50 ms for count bytes, then 200 ms more, so any extra bytes
			/// also land and fail an exact comparison.
			/// </summary>
			public byte[] WaitFor(int count)
			{
				for (int i = 0; i < 100; i++)
				{
					lock (got)
						if (got.Count >= count)
							break;
					Thread.Sleep(50);
				}
				Thread.Sleep(200);
				lock (got)
					return got.ToArray();
			}

			public void Dispose()
			{
				listener.Stop();
				if (client != null) client.Close();
			}
		}

		[Theory]
		[InlineData("ssh-rsa", "aes128-cbc", "hmac-sha1", "diffie-hellman-group14-sha1")]
		[InlineData("ssh-dss", "3des-cbc", "hmac-md5", "diffie-hellman-group1-sha1")]
		public void Ssh2PasswordLoginRunsCommand(string hostKey, string cipher, string mac, string kex)
		{
			using (Sshd sshd = new Sshd(hostKey, cipher, mac, "", kex))
			using (Session s = new Session(SSH.SupportedProtocols.SSHAuto, sshd.Port, Sshd.User, Sshd.Password))
			{
				Assert.True(s.Connected.WaitOne(20000), "no ConnectedEvent");
				Assert.Null(s.Error);
				// Resizes the terminal to 40 rows by 100 columns, which stty size then reports.
				s.Ssh.Send(40, 100);
				s.Ssh.Send("echo $((6*7))ok; stty size\n");
				string output = s.WaitFor("40 100");
				Assert.Contains("42ok", output);
				Assert.Contains("40 100", output);
			}
		}

		[Fact]
		public void Ssh2WrongPasswordFails()
		{
			using (Sshd sshd = new Sshd("ssh-rsa", "aes128-cbc", "hmac-sha1"))
			using (Session s = new Session(SSH.SupportedProtocols.SSH2, sshd.Port, Sshd.User, "wrong"))
			{
				Assert.True(s.Connected.WaitOne(20000), "no ConnectedEvent");
				Assert.IsType<Garmeto.Exceptions.SSH.AuthorizationException>(s.Error);
				// A refused password shows up as an AuthorizationException in the ConnectedEvent,
				// and the state is not Connected.
				Assert.NotEqual(SSH.States.Connected, s.Ssh.State);
			}
		}

		[Fact]
		public void TelnetNegotiatesAndKeepsTextAroundCommands()
		{
			// text, IAC GA, IAC DO NAWS, IAC SB TSPEED SEND IAC SE, prompt: all in one write
			byte[] greeting = Latin1.GetBytes("Welcome\r\n\u00ff\u00f9\u00ff\u00fd\u001f\u00ff\u00fa\u0020\u0001\u00ff\u00f0login: ");
			using (TinyServer server = new TinyServer(greeting))
			using (Session s = new Session(SSH.SupportedProtocols.Telnet, server.Port, null, null))
			{
				Assert.True(s.Connected.WaitOne(10000), "no ConnectedEvent");
				// The negotiation bytes are removed from the text the session receives.
				Assert.Equal("Welcome\r\nlogin: ", s.WaitFor("login: "));
				s.Ssh.Send("root\r\n");
				// WILL NAWS, NAWS 80x24, WILL TSPEED, TSPEED IS "38400,38400", then the text
				byte[] expect = Latin1.GetBytes("\u00ff\u00fb\u001f\u00ff\u00fa\u001f\0P\0\u0018\u00ff\u00f0" +
					"\u00ff\u00fb\u0020\u00ff\u00fa\u0020\u000038400,38400\u00ff\u00f0root\r\n");
				Assert.Equal(expect, server.WaitFor(expect.Length));
			}
		}

		[Fact]
		public void RawPassesBytesUnchangedAndResizeSendsNothing()
		{
			using (TinyServer server = new TinyServer(Latin1.GetBytes("\u00ff\u00fd\u001f>")))
			using (Session s = new Session(SSH.SupportedProtocols.Raw, server.Port, null, null))
			{
				Assert.True(s.Connected.WaitOne(10000), "no ConnectedEvent");
				Assert.Equal("\u00ff\u00fd\u001f>", s.WaitFor(">"));
				// In Raw mode the greeting's bytes arrive unchanged as text and the resize sends
				// nothing, so only 'x' reaches the server.
				s.Ssh.Send(40, 100);
				s.Ssh.Send("x");
				Assert.Equal(new byte[] { (byte)'x' }, server.WaitFor(1));
			}
		}
	}
}
