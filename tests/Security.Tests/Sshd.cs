using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Security.Tests
{
	// Debian's OpenSSH sshd on 127.0.0.1 at a free port, from its own temp config with the legacy
	// algorithms the Garmeto library speaks; killed by its pid on Dispose.
	sealed class Sshd : IDisposable
	{
		public const string User = "vtstest", Password = "vtstest1";
		public readonly int Port = FreePort();
		readonly string dir = Path.Combine(Path.GetTempPath(), "sshd_" + Guid.NewGuid().ToString("N"));
		readonly Process proc;

		public Sshd(string hostKey, string cipher, string mac, string extraConfig = "", string kex = "diffie-hellman-group1-sha1")
		{
			Directory.CreateDirectory(dir);
			Directory.CreateDirectory("/run/sshd");
			string key = Path.Combine(dir, hostKey == "ssh-rsa" ? "rsa" : "dsa");
			Run("/usr/bin/ssh-keygen", "-q -N \"\" -t " + (hostKey == "ssh-rsa" ? "rsa -b 2048" : "dsa") + " -f " + key);
			string conf = Path.Combine(dir, "sshd_config");
			File.WriteAllText(conf, "Port " + Port + "\nListenAddress 127.0.0.1\nHostKey " + key +
				"\nPidFile " + dir + "/sshd.pid\nKexAlgorithms " + kex + "\nHostKeyAlgorithms " + hostKey +
				"\nCiphers " + cipher + "\nMACs " + mac + "\nPasswordAuthentication yes\nKbdInteractiveAuthentication no" +
				"\nUsePAM yes\nPermitRootLogin no\nAllowUsers " + User + "\n" + extraConfig);
			// -D keeps sshd in the foreground, so proc is the daemon itself and Kill stops it; -E
			// writes its log to sshd.log in the temp folder.
			proc = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -E " + dir + "/sshd.log -f " + conf) { UseShellExecute = false });
			// Polls up to 100 times, 100 ms apart (about 10 s), until the port accepts a
			// connection.
			for (int i = 0; i < 100; i++)
			{
				try { new TcpClient("127.0.0.1", Port).Close(); return; }
				catch (SocketException) { Thread.Sleep(100); }
			}
			// The caller never receives the instance when the constructor throws, so the process
			// and folder are cleaned up here.
			Dispose();
			throw new Exception("sshd did not start");
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		static void Run(string exe, string args)
		{
			using (Process p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false }))
				p.WaitForExit();
		}

		public void Dispose()
		{
			// Kill throws InvalidOperationException when the process has already exited;
			// swallowing it lets Dispose run twice, once from the constructor's timeout path and
			// once from a using block.
			try { proc.Kill(); proc.WaitForExit(5000); } catch (InvalidOperationException) { }
			try { Directory.Delete(dir, true); } catch (IOException) { }
		}
	}
}
