/*
 * Raised by the device and port views to open a terminal: Title ("<device> - <port>"), Host,
 * Port (TCP) and Protocol (the LOCAL_PROTOCOL code: 3 SSH, 4 Raw, otherwise Telnet), with the
 * DEVICE_INFO and PORT_INFO it came from (either may be null).
 */
using System;

namespace CMControl
{
	public delegate void ConsoleConnectEventHandler(object sender, ConsoleConnectEventArgs e);

	public class ConsoleConnectEventArgs : EventArgs
	{
		public const int PROTOCOL_TELNET = 0;
		public const int PROTOCOL_SSH = 3;
		public const int PROTOCOL_RAW = 4;

		public string Title = "";
		public string Host = "";
		public int Port = 23;
		public int Protocol = PROTOCOL_TELNET;
		public string LoginID = "";
		public string Passwd = "";
		public DEVICE_INFO Device = null;
		public PORT_INFO PortInfo = null;

		public ConsoleConnectEventArgs()
		{
		}

		public ConsoleConnectEventArgs(string title, string host, int port, int protocol)
		{
			this.Title = title;
			this.Host = host;
			this.Port = port;
			this.Protocol = protocol;
		}
	}
}
