/*
 * Syslog listener (Log > Syslog > Start / Stop): writes the lines the console servers send to
 * files under CMSystem.SYSTEM_LOG_PATH and raises SyslogPatternDect for lines holding a pattern
 * of CMSystem.PatternList, SyslogSocketClose when the socket closes.
 *
 * Each datagram (UDP, port Port, 514 by default) is one line, appended to
 * <SYSTEM_LOG_PATH><device>/LOG_SYS_yyyyMMdd.log (the file is opened for each line only), where
 * <device> is the name of the VTS_DEVICE row with the sender's address, or the address. The events
 * are raised through the SynchronizationContext of the thread that called StartThread (the UI
 * thread), so their handlers may touch the forms.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using CMControl.Library;

namespace CMControl
{
	public class CMSyslogManager
	{
		public const string FILE_PREFIX = "LOG_SYS_";
		public const string FILE_EXT = ".log";

		private static CMSyslogManager instance = null;

		public event SyslogPatternDectEventHandler SyslogPatternDect;
		public event SyslogSocketCloseEventHandler SyslogSocketClose;

		// UDP port listened to by the next StartThread.
		public int Port = 514;

		private volatile UdpClient socket = null;
		private Thread thread = null;
		private SynchronizationContext context = null;

		private CMSyslogManager()
		{
		}

		public static CMSyslogManager GetInstance()
		{
			if (instance == null)
			{
				instance = new CMSyslogManager();
			}
			return instance;
		}

		public void StartThread()
		{
			if (isAlive()) return;

			context = SynchronizationContext.Current;
			try
			{
				socket = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
			}
			catch (Exception e)
			{
				// Not listening: the recovery timer of the main form tries again.
				socket = null;
				CMLogManager.GetInstance().SetLog("Syslog : UDP " + Port + " - " + e.Message);
				return;
			}

			thread = new Thread(new ParameterizedThreadStart(Run));
			thread.IsBackground = true;
			thread.Start(socket);
		}

		// Closes the socket; SyslogSocketClose follows once the caller has returned to the message loop.
		public void StopThread()
		{
			if (SynchronizationContext.Current != null) context = SynchronizationContext.Current;
			UdpClient client = socket;
			socket = null;
			if (client != null) client.Close();
			if (thread != null)
			{
				thread.Join(3000);
				thread = null;
			}
			Post(new SendOrPostCallback(RaiseSyslogSocketClose), new SyslogSocketCloseEventArgs());
		}

		public bool isAlive()
		{
			return (thread != null && thread.IsAlive);
		}

		private void Run(object state)
		{
			UdpClient client = (UdpClient)state;
			IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				while (true)
				{
					byte[] data = client.Receive(ref remote);
					try
					{
						Receive(remote.Address.ToString(), Encoding.UTF8.GetString(data));
					}
					catch (Exception e)
					{
						Console.WriteLine(e.Message);
					}
				}
			}
			catch (Exception e)
			{
				if (socket != client) return;		// closed by StopThread
				Console.WriteLine(e.Message);
			}

			// The socket failed by itself.
			socket = null;
			client.Close();
			Post(new SendOrPostCallback(RaiseSyslogSocketClose), new SyslogSocketCloseEventArgs());
		}

		// Writes one received line and raises SyslogPatternDect when it holds a pattern.
		private void Receive(string address, string text)
		{
			string line = text.Replace("\r", "").Replace("\n", " ").TrimEnd(' ', '\0');
			DateTime now = DateTime.Now;

			string deviceName = GetDeviceName(address);
			string directory = CMSystem.SYSTEM_LOG_PATH;
			if (directory.Length > 0 && !directory.EndsWith("\\") && !directory.EndsWith("/")) directory += Path.DirectorySeparatorChar;
			directory += GetFolderName(deviceName) + Path.DirectorySeparatorChar;
			string file = FILE_PREFIX + now.ToString("yyyyMMdd") + FILE_EXT;

			Directory.CreateDirectory(directory);
			File.AppendAllText(directory + file, now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + line + Environment.NewLine, new UTF8Encoding(false));

			if (!CMSystem.SYSTEM_USE_PATTERN_DLG.Equals("YES")) return;

			ArrayList patterns = CMSystem.PatternList;
			foreach (string pattern in patterns)
			{
				if (pattern.Length == 0 || line.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) < 0) continue;

				SyslogPatternDectEventArgs e = new SyslogPatternDectEventArgs();
				e.DeviceName = deviceName;
				e.PortName = GetTag(line);
				e.PatternString = pattern;
				e.DectDate = now.ToString("yyyy-MM-dd HH:mm:ss");
				e.SysDirectory = directory;
				e.SysFile = file;
				Post(new SendOrPostCallback(RaiseSyslogPatternDect), e);
				break;
			}
		}

		// Name of the device with this address (VTS_DEVICE.DEVICE_IP), or the address.
		private static string GetDeviceName(string address)
		{
			ArrayList rows = CMConnection.Select("SELECT DEVICE_NAME FROM VTS_DEVICE WHERE DEVICE_IP = ?", address);
			if (rows != null)
			{
				foreach (string[] row in rows)
				{
					if (row[0].Trim().Length > 0) return row[0].Trim();
				}
			}
			return address;
		}

		private static string GetFolderName(string name)
		{
			StringBuilder folder = new StringBuilder();
			foreach (char c in name)
			{
				folder.Append((c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0) ? '_' : c);
			}
			return folder.ToString();
		}

		// The sending program (the port) of a line: TAG of "<PRI>Mmm dd hh:mm:ss HOST TAG[pid]: text"
		// (RFC 3164) or APP-NAME of "<PRI>1 TIMESTAMP HOST APP-NAME ..." (RFC 5424); "" when none.
		private static string GetTag(string line)
		{
			Match m = Regex.Match(line, @"^<\d{1,3}>(?:1 \S+ \S+ (\S+)|[A-Za-z]{3} [ \d]\d \d\d:\d\d:\d\d \S+ ([^:\[\s]+))");
			if (!m.Success) return "";
			string tag = (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
			return (tag.Equals("-") ? "" : tag);
		}

		private void Post(SendOrPostCallback callback, object state)
		{
			SynchronizationContext target = context;
			if (target != null)
			{
				target.Post(callback, state);
			}
			else
			{
				callback(state);
			}
		}

		private void RaiseSyslogPatternDect(object state)
		{
			SyslogPatternDectEventHandler handler = SyslogPatternDect;
			if (handler != null) handler(this, (SyslogPatternDectEventArgs)state);
		}

		private void RaiseSyslogSocketClose(object state)
		{
			SyslogSocketCloseEventHandler handler = SyslogSocketClose;
			if (handler != null) handler(this, (SyslogSocketCloseEventArgs)state);
		}
	}
}
