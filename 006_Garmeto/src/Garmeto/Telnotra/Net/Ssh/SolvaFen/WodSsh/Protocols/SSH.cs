/*
 * Implements a client session that runs raw TCP, Telnet, or SSH version 1 or 2 over one
 * proxy-capable socket, driven entirely by asynchronous socket callbacks. Connect resets
 * per-session state, starts a one-second timer and begins an asynchronous connect; the connect
 * callback then starts a receive loop in which every ReceiveNotification call processes one chunk
 * and re-arms BeginReceive. For SSH, bytes collect in CipherInbuf, are framed into packets and
 * dispatched to DoSsh1Packet or DoSsh2Packet, which advance m_State through identification, key
 * exchange, authentication and channel opening. Telnet bytes go straight into PlainInbuf once
 * option negotiation has been stripped out. Application data always ends up in PlainInbuf, where
 * the Receive, ReceiveLine and Waitfor methods read it. In blocking mode the caller waits on the
 * m_Done, m_WaitforDone or m_SendDone events, which callbacks and the timer set, and errors are
 * handed back through m_LastException.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols
{
	using System;
	using System.ComponentModel;
	using System.Net.Sockets;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Security.Cryptography;
	using System.Runtime.CompilerServices;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Exceptions.SSH;
	using Buffer = Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util.Buffer;

	internal class SSH
	{
		/// <summary>
		/// Message numbers for SSH version 1. Many values also appear among the SSH2 constants
		/// below, so the meaning of a number depends on which dispatcher handles the packet, and
		/// that choice is made by the packet version.
		/// </summary>
		private const byte SSH_MSG_NONE = 0;
		private const byte SSH_MSG_DISCONNECT = 1;
		private const byte SSH_SMSG_PUBLIC_KEY = 2;
		private const byte SSH_CMSG_SESSION_KEY = 3;
		private const byte SSH_CMSG_USER = 4;
		private const byte SSH_CMSG_AUTH_RHOSTS = 5;
		private const byte SSH_CMSG_AUTH_RSA = 6;
		private const byte SSH_SMSG_AUTH_RSA_CHALLENGE = 7;
		private const byte SSH_CMSG_AUTH_RSA_RESPONSE = 8;
		private const byte SSH_CMSG_AUTH_PASSWORD = 9;
		private const byte SSH_CMSG_REQUEST_PTY = 10;
		private const byte SSH_CMSG_WINDOW_SIZE = 11;
		private const byte SSH_CMSG_EXEC_SHELL = 12;
		private const byte SSH_CMSG_EXEC_CMD = 13;
		private const byte SSH_SMSG_SUCCESS = 14;
		private const byte SSH_SMSG_FAILURE = 15;
		private const byte SSH_CMSG_STDIN_DATA = 16;
		private const byte SSH_SMSG_STDOUT_DATA = 17;
		private const byte SSH_SMSG_STDERR_DATA = 18;
		private const byte SSH_CMSG_EOF = 19;
		private const byte SSH_SMSG_EXITSTATUS = 20;
		private const byte SSH_MSG_CHANNEL_OPEN_CONFIRMATION = 21;
		private const byte SSH_MSG_CHANNEL_OPEN_FAILURE = 22;
		private const byte SSH_MSG_CHANNEL_DATA = 23;
		private const byte SSH_MSG_CHANNEL_CLOSE = 24;
		private const byte SSH_MSG_CHANNEL_CLOSE_CONFIRMATION = 25;
		private const byte SSH_MSG_PORT_OPEN = 29;
		private const byte SSH_MSG_DEBUG = 36;
		/// <summary>
		/// Message numbers for SSH version 2. Some values are shared on purpose (30/31 and 60)
		/// because different key exchange and authentication methods reuse them, so DoSsh2Packet
		/// can name only one constant per value in its switch.
		/// </summary>
		private const byte SSH2_MSG_DISCONNECT = 1;
		private const byte SSH2_MSG_IGNORE = 2;
		private const byte SSH2_MSG_UNIMPLEMENTED = 3;
		private const byte SSH2_MSG_DEBUG = 4;
		private const byte SSH2_MSG_SERVICE_REQUEST = 5;
		private const byte SSH2_MSG_SERVICE_ACCEPT = 6;
		private const byte SSH2_MSG_KEXINIT = 20;
		private const byte SSH2_MSG_NEWKEYS = 21;
		private const byte SSH2_MSG_KEXDH_INIT = 30;
		private const byte SSH2_MSG_KEXDH_REPLY = 31;
		private const byte SSH2_MSG_KEX_DH_GEX_REQUEST_OLD = 30;
		private const byte SSH2_MSG_KEX_DH_GEX_GROUP = 31;
		private const byte SSH2_MSG_KEX_DH_GEX_INIT = 32;
		private const byte SSH2_MSG_KEX_DH_GEX_REPLY = 33;
		private const byte SSH2_MSG_KEX_DH_GEX_REQUEST = 34;
		private const byte SSH2_MSG_USERAUTH_REQUEST = 50;
		private const byte SSH2_MSG_USERAUTH_FAILURE = 51;
		private const byte SSH2_MSG_USERAUTH_SUCCESS = 52;
		private const byte SSH2_MSG_USERAUTH_BANNER = 53;
		/// <summary>
		/// Three names share 60. DoSsh2Packet separates them only through m_IsPubKeyAuth: a 60 that
		/// follows a publickey probe goes to SendPrivSignature, and any other 60 goes to
		/// SendKeyboardAuthResponse.
		/// </summary>
		private const byte SSH2_MSG_USERAUTH_PK_OK = 60;
		private const byte SSH2_MSG_USERAUTH_PASSWD_CHANGEREQ = 60;
		private const byte SSH2_MSG_USERAUTH_INFO_REQUEST = 60;
		private const byte SSH2_MSG_USERAUTH_INFO_RESPONSE = 61;
		private const byte SSH2_MSG_GLOBAL_REQUEST = 80;
		private const byte SSH2_MSG_REQUEST_SUCCESS = 81;
		private const byte SSH2_MSG_REQUEST_FAILURE = 82;
		private const byte SSH2_MSG_CHANNEL_OPEN = 90;
		private const byte SSH2_MSG_CHANNEL_OPEN_CONFIRMATION = 91;
		private const byte SSH2_MSG_CHANNEL_OPEN_FAILURE = 92;
		private const byte SSH2_MSG_CHANNEL_WINDOW_ADJUST = 93;
		private const byte SSH2_MSG_CHANNEL_DATA = 94;
		private const byte SSH2_MSG_CHANNEL_EXTENDED_DATA = 95;
		private const byte SSH2_MSG_CHANNEL_EOF = 96;
		private const byte SSH2_MSG_CHANNEL_CLOSE = 97;
		private const byte SSH2_MSG_CHANNEL_REQUEST = 98;
		private const byte SSH2_MSG_CHANNEL_SUCCESS = 99;
		private const byte SSH2_MSG_CHANNEL_FAILURE = 100;
		/// <summary>
		/// SSH2 disconnect reason codes. In this class only BY_APPLICATION is sent, by _Disconnect
		/// and by the forwarding branch of the channel EOF handling.
		/// </summary>
		private const byte SSH2_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT = 1;
		private const byte SSH2_DISCONNECT_PROTOCOL_ERROR = 2;
		private const byte SSH2_DISCONNECT_KEY_EXCHANGE_FAILED = 3;
		private const byte SSH2_DISCONNECT_HOST_AUTHENTICATION_FAILED = 4;
		private const byte SSH2_DISCONNECT_MAC_ERROR = 5;
		private const byte SSH2_DISCONNECT_COMPRESSION_ERROR = 6;
		private const byte SSH2_DISCONNECT_SERVICE_NOT_AVAILABLE = 7;
		private const byte SSH2_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED = 8;
		private const byte SSH2_DISCONNECT_HOST_KEY_NOT_VERIFIABLE = 9;
		private const byte SSH2_DISCONNECT_CONNECTION_LOST = 10;
		private const byte SSH2_DISCONNECT_BY_APPLICATION = 11;
		private const byte SSH2_DISCONNECT_TOO_MANY_CONNECTIONS = 12;
		private const byte SSH2_DISCONNECT_AUTH_CANCELLED_BY_USER = 13;
		private const byte SSH2_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 14;
		private const byte SSH2_DISCONNECT_ILLEGAL_USER_NAME = 15;
		/// <summary>
		/// Extended data type code that ReceiveChannelData treats as stderr; extended data of any
		/// other type is dropped.
		/// </summary>
		private const byte SSH2_EXTENDED_DATA_STDERR = 1;
		/// <summary>
		/// Receive window of 65535 bytes, advertised when the channel is opened. ReceiveChannelData
		/// restores it to this value each time it sends a window adjust.
		/// </summary>
		internal const int LOCALWINDOWSIZE = 64 * 1024 - 1;
		/// <summary>
		/// Largest packet advertised when the channel is opened. It is also the threshold: once the
		/// remaining local window drops below 32768, ReceiveChannelData tops the window back up.
		/// </summary>
		internal const int LOCALMAXPACKET = 32 * 1024;
		/// <summary>
		/// Telnet option numbers handled by TelnetProcessSpecialCode. MAX_TELOPTS is the size of
		/// the per-option state arrays, so TelnetSendIAC records state only for options below 39.
		/// </summary>
		private const int TELOPT_BINARY = 0;
		private const int TELOPT_ECHO = 1;
		private const int TELOPT_SUPPRESSGOAHEAD = 3;
		private const int TELOPT_TERMINALTYPE = 24;
		private const int TELOPT_NAWS = 31;
		private const int TELOPT_TERMINALSPEED = 32;
		private const int TELOPT_LINEMODE = 34;
		private const int TELOPT_NTLM = 37;
		private const int TELOPT_ENCRYPTION = 38;
		private const int MAX_TELOPTS = 39;

		/// <summary>
		/// Each value is added to 251 to form the Telnet verb byte: WILL gives 251, WONT 252, DO
		/// 253 and DONT 254. TelnetGetSpecialCode reverses this by subtracting 251 from a received
		/// verb, and uses 4 to mean a subnegotiation.
		/// </summary>
		private enum TELOPTS
		{
			WILL = 0,
			WONT = 1,
			DO = 2,
			DONT = 3
		}
		public string LicenseKey = "";
		internal System.ComponentModel.License license;
		/// <summary>
		/// Lock used only by DumpDebug, so that appends from the caller thread, socket callbacks
		/// and the timer do not interleave in the debug file.
		/// </summary>
		internal object m_ForDebug = new object();

		/// <summary>
		/// Appends a line to the file named by m_DebugFile; when that name is empty, logging is off
		/// and the method does nothing.
		/// </summary>
		internal void DumpDebug(string text)
		{
			lock (m_ForDebug)
			{
				if (m_DebugFile != null && m_DebugFile.Length > 0)
				{
					try
					{
						string buff = null;
						// The timestamp has only minutes, seconds and milliseconds without
						// padding, for example "5:7:42 - text", so entries from different hours
						// cannot be told apart.
						DateTime tmp = DateTime.Now;
						buff = tmp.Minute.ToString();
						buff += ":";
						buff += tmp.Second.ToString();
						buff += ":";
						buff += tmp.Millisecond.ToString();
						buff += " - ";
						buff += text;
						// The file is opened in append mode with ReadWrite sharing and closed
						// again on every call, so another process can read it while the session
						// runs. Any I/O error is swallowed so logging can never interrupt the
						// protocol.
						System.IO.FileStream fp = System.IO.File.Open(m_DebugFile, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
						byte[] txtbytes = System.Text.Encoding.ASCII.GetBytes(buff);
						fp.Write(txtbytes, 0, txtbytes.Length);
						fp.Close();
					}
					catch (Exception e)
					{
					}
				}
			}
		}
		internal object m_Owner = null;
		/// <summary>
		/// Filled by ReceiveChannelRequest from an SSH2 exit-signal request, as signal name, core
		/// flag and message separated by spaces. Connect resets it to empty.
		/// </summary>
		internal string m_ExitSignal;
		/// <summary>
		/// Set from the SSH1 EXITSTATUS message or the SSH2 exit-status channel request, and reset
		/// to 0 by Connect.
		/// </summary>
		internal int m_ExitStatus = 0;
		/// <summary>
		/// When false, neither the SSH1 nor the SSH2 path requests a pseudo terminal; the shell or
		/// command is started directly.
		/// </summary>
		internal bool m_AllocatePty = true;
		/// <summary>
		/// True while a Telnet command sequence that began with an IAC byte is still incomplete, so
		/// the receive path keeps reading before it hands any data on.
		/// </summary>
		internal bool m_TelnetSpecialCodeStep = false;
		/// <summary>
		/// Collects the server identification line, which may arrive over several reads, until
		/// ExchangeIdentification finds its line feed.
		/// </summary>
		internal Util.Buffer m_ExchangeBuffer = null;
		/// <summary>
		/// Outgoing application data waiting to be sent. Send appends to it, and the parameterless
		/// Send drains it in chunks limited by the remote window.
		/// </summary>
		internal Util.Buffer m_OutBuffer = null;
		/// <summary>
		/// How many bytes the server may still send on the SSH2 channel before a window adjust is
		/// needed; ReceiveChannelData decreases it.
		/// </summary>
		internal long m_LocalWindowSize = SSH.LOCALWINDOWSIZE;
		/// <summary>
		/// How many bytes this side may still send. For SSH2 it comes from the channel open
		/// confirmation and window adjusts; for SSH1 only the placeholder values 1 and 100 are
		/// used, to keep the send loop running.
		/// </summary>
		internal long m_RemoteWindowSize = 0;
		internal long m_RemoteMaxPacket = 0;
		internal string m_TerminalType = "vt100";
		internal int m_Rows = 24;
		internal int m_Columns = 80;
		internal string m_Host = "127.0.0.1";
		internal int m_Port = 22;
		/// <summary>
		/// Optional prompt pattern. When it is set, FireDataReceivedEvent splits delivered data at
		/// the prompt, and Execute(Command) waits for it.
		/// </summary>
		internal byte[] m_Prompt = null;
		/// <summary>
		/// Seconds of inactivity before TimerTick reports a timeout; 0 turns the check off.
		/// _Waitfor replaces it for the length of one wait.
		/// </summary>
		internal short m_Timeout = 30;
		/// <summary>
		/// SSHAuto is replaced by SSH1 or SSH2 in ExchangeIdentification once the server version is
		/// known.
		/// </summary>
		internal SSH.SupportedProtocols m_Protocol = SSH.SupportedProtocols.SSHAuto;
		/// <summary>
		/// Idle seconds after which TimerTick sends a keepalive; 0 turns keepalives off.
		/// </summary>
		internal short m_KeepAlives = 0;
		/// <summary>
		/// Seconds since the last activity. Timer ticks increment it, and receives, connects and
		/// some sends reset it; both the keepalive and the timeout checks compare against it.
		/// </summary>
		internal short m_LastTimer = 0;
		internal string m_Command = "";
		internal string m_Login = "";
		internal string m_Password = "";
		/// <summary>
		/// True until the first NEWKEYS is processed, so the ssh-userauth service request is sent
		/// only once per connection.
		/// </summary>
		internal bool m_FirstKex = true;
		internal Keys m_Key = new Keys();
		internal Authentications m_Authentication = Authentications.Password;
		internal string m_DebugFile = "";
		/// <summary>
		/// Telnet auto-login progress: 0 waits for a login prompt, 1 waits for a password prompt, 2
		/// waits for the server's verdict, and -1 means done or not used. Incoming data is
		/// delivered only once it is -1.
		/// </summary>
		private short m_AutoLoginStep = 0;
		internal string m_RemoteIdentification;
		/// <summary>
		/// When non-empty, the session opens a forwarding channel to this host and port instead of
		/// a shell, and incoming stdout data is not put in PlainInbuf on the SSH1 path.
		/// </summary>
		internal string m_ForwardHost = "";
		internal int m_ForwardPort;
		/// <summary>
		/// Source of keyboard-interactive answers. SendAuth loads it with the password followed by
		/// a zero byte; the constructor seeds it with a single zero byte.
		/// </summary>
		internal Util.Buffer m_Passwrd = null;
		internal byte[] m_ExIdent = null;
		/// <summary>
		/// Selects synchronous use: while it is true, Connect, Receive, ReceiveLine and SendPacket
		/// wait on events that the callbacks set.
		/// </summary>
		internal bool m_Blocking = false;
		/// <summary>
		/// When true, stderr output is merged into PlainInbuf together with stdout; when false,
		/// stderr is dropped.
		/// </summary>
		internal bool m_ShowDebugMessages = true;
		internal Regex m_Regex = null;
		/// <summary>
		/// Proxy settings are copied onto the new socket in every Connect call, so changing them
		/// affects only the next connection.
		/// </summary>
		internal ProxyTypes ProxyType;
		internal string ProxyHostname = "";
		internal int ProxyPort = 1080;
		internal string ProxyLogin = "";
		internal string ProxyPassword = "";

		/// <summary>
		/// Records the constructing thread as m_MainThread, because ReceiveNotification rethrows
		/// SSH errors only on that thread. m_LastState already starts as Disconnected, so SetState
		/// here fires no event.
		/// </summary>
		internal SSH()
		{
			m_MainThread = Thread.CurrentThread;
			DumpDebug("SSH::Constructor start ----------------------------- NEW SESSION -----\r\n");
			m_Socket = null;
			m_SSHPacket = new SSHPacket();
			SetState(ExtendedStates.Disconnected);
			m_Passwrd = new Buffer();
			// The single zero byte matches the terminator that SendAuth appends after the password
			// for keyboard-interactive authentication.
			m_Passwrd.Append((byte)0);
			DumpDebug("SSH::Constructor end\r\n");
		}

		/// <summary>
		/// The encryption choice lives on the packet object. ExchangeIdentification therefore
		/// copies it into the version-specific packet object it creates in place of the current
		/// one.
		/// </summary>
		internal EncryptionMethods m_Encryption
		{
			get
			{
				return m_SSHPacket.EncryptionMethod;
			}
			set
			{
				m_SSHPacket.EncryptionMethod = value;
			}
		}

		internal States State
		{
			get
			{
				return InternalState(m_State);
			}
		}

		/// <summary>
		/// Collapses the twelve internal states into the four public ones. For example, ChanAuth
		/// maps to Connecting, ChanClosed to Disconnected, and both ChanOpened and Connected to
		/// Connected; any other value falls back to Disconnected.
		/// </summary>
		internal States InternalState(ExtendedStates SomeState)
		{
			switch (SomeState)
			{
				case ExtendedStates.Disconnected:
				case ExtendedStates.ChanClosed:
					return States.Disconnected;

				case ExtendedStates.Connecting:
				case ExtendedStates.ExchangingIdentification:
				case ExtendedStates.Handshaking:
				case ExtendedStates.ChanNegotiating:
				case ExtendedStates.ChanAuth:
				case ExtendedStates.ChanPty:
				case ExtendedStates.ChanOpening:
					return States.Connecting;

				case ExtendedStates.Disconnecting:
					return States.Disconnecting;

				case ExtendedStates.ChanOpened:
				case ExtendedStates.Connected:
					return States.Connected;
			}

			return States.Disconnected;
		}

		internal string StateText()
		{
			return StateText(InternalState(m_State));
		}

		/// <summary>
		/// Turns a public state into its display name, or "Unknown state" for an unmapped value.
		/// </summary>
		internal string StateText(States State)
		{
			switch (State)
			{
				case States.Disconnected:
					return "Disconnected";

				case States.Connecting:
					return "Connecting";

				case States.Connected:
					return "Connected";

				case States.Disconnecting:
					return "Disconnecting";
			}
			return "Unknown state";
		}

		/// <summary>
		/// Always stores the detailed state, but fires StateChanged only when the collapsed public
		/// state changes. Going from Handshaking to ChanAuth raises nothing, while going from
		/// ChanOpening to ChanOpened raises Connecting to Connected.
		/// </summary>
		private void SetState(ExtendedStates NewState)
		{
			string text = NewState.ToString();
			DumpDebug("SetState start: " + text + "\r\n");
			m_State = NewState;
			States s = InternalState(NewState);
			if (s != m_LastState)
			{
				States old = m_LastState;
				m_LastState = s;
				FireStateChangedEvent(s, old);
			}
			DumpDebug("SetState end\r\n");
		}

        /// <summary>
        /// Lets an external worker re-run connect completion using the stored asynchronous result
        /// instead of a socket callback.
        /// </summary>
        public void WorkerConnectNotification()
        {
            ConnectNotification(m_ConnectAsync);
        }
        /// <summary>
        /// Ignores a completion that belongs to an earlier connect attempt. While m_ConnectAsync is
        /// still null, for example when the callback runs before BeginConnect has returned, the
        /// completion is accepted.
        /// </summary>
        private void ConnectNotification(IAsyncResult ar)
        {
            if (ar != m_ConnectAsync && m_ConnectAsync != null)
            {
                return;
            }
            MethodNotification(ar);
        }

		/// <summary>
		/// Completion of one BeginSend. Errors from EndSend are swallowed. The outstanding-send
		/// counter is decremented under the lock, and m_SendDone is set when it reaches zero, which
		/// releases a blocking SendPacket.
		/// </summary>
		private void SendNotification(IAsyncResult ar)
		{
			try
			{
				m_Socket.EndSend(ar);
			}
			catch (Exception e)
			{
			}
			lock (m_SendSyncObject)
			{
				m_SendCount--;
				if (m_SendDone != null && m_SendCount == 0)
				{
					m_SendDone.Set();
				}
			}
			// It also forwards to MethodNotification. That only logs in most states, but in
			// Disconnecting it closes the socket, so finishing the send of a disconnect message
			// completes the shutdown.
			MethodNotification(ar);
		}

		/// <summary>
		/// Telnet and raw handling runs under lock(this) because it changes PlainInbuf and the
		/// auto-login state, which readers also touch under that lock.
		/// </summary>
		private void MethodNotification(IAsyncResult ar)
		{
			switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					lock (this)
					{
						MethodNotificationTelnet(ar);
					}
					break;

				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
					MethodNotificationSSH(ar);
					break;
			}
		}

		/// <summary>
		/// In Connecting, completes the connect. Raw mode is open at once, with auto-login turned
		/// off; Telnet waits in ChanOpening so the login prompts can be answered. In both cases the
		/// first BeginReceive is issued.
		/// </summary>
		private void MethodNotificationTelnet(IAsyncResult ar)
		{
			DumpDebug("MethodNotification:start\r\n");
			m_LastTimer = 0;
			try
			{
				switch (m_State)
				{
					case ExtendedStates.Connecting:
						DumpDebug("MethodNotification:ExtendedStates.Connecting\r\n");
						m_Socket.EndConnect(ar);
						if (m_Protocol == SupportedProtocols.Raw)
						{
							m_AutoLoginStep = -1;
							SetState(ExtendedStates.Connected);
							FireConnectedEvent(null);
							SetState(ExtendedStates.ChanOpened);
						}
						else
						{
							SetState(ExtendedStates.ChanOpening);
						}
						// Start receiving data
						m_ReceiveThread = Thread.CurrentThread;
						m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
						m_LastTimer = 0;
						break;

					case ExtendedStates.Disconnecting:
						DumpDebug("MethodNotification:ExtendedStates.Disconnecting\r\n");
						m_Socket.Close();
						SetState(ExtendedStates.Disconnected);
						break;

					default:
						DumpDebug("MethodNotification:ExtendedStates.Default\r\n");
						break;
				}
			}
			catch (Exception e)
			{
				DumpDebug("MethodNotification:EXCEPTION" + e.Message + "\r\n");
				if (m_Socket != null)
				{
					m_Socket.Close();
				}
				m_LastException = e;
				// The comparison uses the enum order, so every state before Connected, ChanOpened
				// included, takes this path and reports the error through ConnectedEvent rather
				// than DisconnectedEvent.
				if (m_State < ExtendedStates.Connected)
				{
					// Still connecting
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireConnectedEvent(e);
						if (m_Done != null)
						{
							m_Done.Set();
						}
					}
				}
				else
				{
					// Probably disconnected
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					if (m_Done != null)
					{
						m_Done.Set();
						// The exception is rethrown into the callback thread only after the
						// blocked caller has been released.
						throw e;
					}
				}
			}

		}
		/// <summary>
		/// On connect completion the state moves to ExchangingIdentification before receiving
		/// starts, because the first bytes from an SSH server are its identification line.
		/// </summary>
		private void MethodNotificationSSH(IAsyncResult ar)
		{
			DumpDebug("MethodNotification:start\r\n");
			m_LastTimer = 0;
			try
			{
				switch (m_State)
				{
					case ExtendedStates.Connecting:
						DumpDebug("MethodNotification:ExtendedStates.Connecting\r\n");
						m_Socket.EndConnect(ar);
						SetState(ExtendedStates.ExchangingIdentification);

						// Connection done. Start receiving packets
						m_ReceiveThread = Thread.CurrentThread;
						m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);

						break;

					case ExtendedStates.Disconnecting:
						DumpDebug("MethodNotification:ExtendedStates.Disconnecting\r\n");
						try
						{
							m_Socket.Close();
						}
						catch (Exception e)
						{
						}
						SetState(ExtendedStates.Disconnected);
						break;

					default:
						DumpDebug("MethodNotification:ExtendedStates.Default\r\n");
						break;
				}
			}
			catch (Exception e)
			{
				DumpDebug("MethodNotification:EXCEPTION" + e.Message + "\r\n");
				if (m_Socket != null)
				{
					m_Socket.Close();
				}
				m_LastException = e;
				// Here the split point is ChanOpened: any failure before the channel is open is
				// reported as a failed connect, and anything later is reported as a disconnect.
				if (m_State < ExtendedStates.ChanOpened)
				{
					// Still connecting
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireConnectedEvent(e);
						if (m_Done != null)
						{
							m_Done.Set();
						}
					}
				}
				else
				{
					// Probably disconnected
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					if (m_Done != null)
					{
						m_Done.Set();
						throw e;
					}
				}
			}
		}

        /// <summary>
        /// Lets an external worker run receive processing with the stored asynchronous result.
        /// </summary>
        public void WorkerReceiveNotification()
        {
            ReceiveNotification(m_ReceiveAsync);
        }

		/// <summary>
		/// For Telnet, nothing is processed once m_Socket is null, which happens after a failed
		/// auto-login. SSH errors are swallowed on callback threads and rethrown only when the
		/// callback runs on the thread that constructed the object.
		/// </summary>
		private void ReceiveNotification(IAsyncResult ar)
		{
			switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					lock (this)
					{
						if (m_Socket != null)
						{
							ReceiveNotificationTelnet(ar);
						}
					}
					break;

				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
					try
					{
						ReceiveNotificationSSH(ar);
					}
					catch (Exception e)
					{
						if (m_MainThread != null && m_MainThread == Thread.CurrentThread)
						{
							throw e;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Reads one chunk for Telnet or raw mode, strips Telnet commands, drives auto-login,
		/// delivers the data, and then re-arms the receive.
		/// </summary>
		private void ReceiveNotificationTelnet(IAsyncResult ar)
		{
			int bytes = 0;
			try
			{
				bytes = m_Socket.EndReceive(ar);
			}
			catch (Exception e)
			{

			}

			// A waiting Waitfor is woken as soon as any bytes arrive, even before negotiation and
			// auto-login have looked at them.
			if (bytes > 0)
			{
				m_LastTimer = 0;
				PlainInbuf.Append(ref recbuff, 0, bytes);
				if (m_WaitforDone != null)
				{
					m_WaitforDone.Set();
				}
			}
			else if (m_State >= ExtendedStates.ChanOpening)
			{
				// probably disconnected
				if (m_State != ExtendedStates.Disconnected)
				{
					SetState(ExtendedStates.Disconnected);
					FireDisconnectedEvent();
				}
				try
				{
					m_Socket.Close();
				}
				catch (Exception e)
				{
				}
				if (m_Done != null)
				{
					m_Done.Set();
				}
				return;
			}

			string daSomeText = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
			DumpDebug("TelnetReceive after new receive: " + daSomeText + "\r\n");

			if (PlainInbuf.Length > 0)
			{
				if (m_Protocol == SupportedProtocols.Telnet)
				{
					bool flag;
					// While an IAC byte (255) is present, or a sequence is pending from the
					// previous read, TelnetGetSpecialCode strips negotiation out of PlainInbuf. If
					// a sequence is still incomplete, the method re-arms the receive and returns,
					// so no data is delivered until the rest arrives.
					do
					{
						flag = false;
						if (!m_TelnetSpecialCodeStep)
						{
							for (bytes = 0; bytes < PlainInbuf.Length && !flag; bytes++)
							{
                                if (PlainInbuf.buff[bytes] == (byte)255)
                                {
                                    flag = true;
                                }
							}
						}
						if (flag || m_TelnetSpecialCodeStep)
						{
							TelnetGetSpecialCode();
						}
						if (m_TelnetSpecialCodeStep)
						{
							try
							{
								m_ReceiveThread = Thread.CurrentThread;
								m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
							}
							catch (Exception e)
							{
							}
							return;
						}

					} while (flag);
				}

				if (m_AutoLoginStep >= 0)
				{
					// With no login configured, the Telnet session counts as open as soon as the
					// first data arrives, and auto-login is turned off.
					if (m_Login.Length == 0)
					{
						m_AutoLoginStep = -1;
						SetState(ExtendedStates.Connected);
						FireConnectedEvent(null);
						SetState(ExtendedStates.ChanOpened);
					}
				}

				if (PlainInbuf.Length > 0)
				{
					if (m_AutoLoginStep >= 0)
					{
						string Text = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
						switch (m_AutoLoginStep)
						{
							case 0:
								// The first letter is left out, so "Login:" and "login:" both
								// match at index 1. Because the test is > 0, a buffer that begins
								// with the fragment itself does not match.
								if (Text.IndexOf("ogin:") > 0 || Text.IndexOf("sername:") > 0)
								{	// login
									Text = m_Login;
									Text += "\r\n";
									byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(Text);
									PlainInbuf.Clear();
									m_AutoLoginStep++;
									SendPacket(ref bytes2);
									bytes2 = null;
								}
								break;

							case 1:
								// With an empty password, sending the login completes auto-login:
								// the session is opened, the waiter released, and the configured
								// command sent.
								if (m_Password.Length == 0)
								{
									m_AutoLoginStep = -1;
									SetState(ExtendedStates.Connected);
									FireConnectedEvent(null);
									SetState(ExtendedStates.ChanOpened);
									if (m_Done != null)
									{
										m_Done.Set();
									}
									if (m_Command.Length > 0)
									{
										Text = m_Command;
										Text += "\r\n";
										byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(Text);
										PlainInbuf.Clear();
										SendPacket(ref bytes2);
										bytes2 = null;
									}
								}
								else
								{
									if (Text.IndexOf("assword:") > 0)
									{
										Text = m_Password;
										Text += "\r\n";
										byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(Text);
										PlainInbuf.Clear();
										m_AutoLoginStep++;
										SendPacket(ref bytes2);
										bytes2 = null;
									}
								}
								break;

							case 2:
								// Waits for a chunk that holds something besides CR and LF, so
								// that the echoed newline after the password does not count as the
								// server's verdict.
								bool flag = false;
								for (bytes = 0; bytes < PlainInbuf.Length && !flag; bytes++)
								{
									if (PlainInbuf.buff[bytes] != (byte)13 && PlainInbuf.buff[bytes] != (byte)10)
									{
										flag = true;
									}
								}
								if (flag)
								{
									// A verdict holding "nvalid", "ncorrect" or "ailed" (again
									// without first letters, to cover both cases) ends the session
									// with an authorization error; any other text counts as a
									// successful login.
									if (Text.IndexOf("nvalid") > 0 || Text.IndexOf("ncorrect") > 0 || Text.IndexOf("ailed") > 0)
									{
										m_LastException = new Exceptions.SSH.AuthorizationException("Server returned the error: Invalid password!");
										m_Socket.Close();
										m_Socket = null;
										if (m_State != ExtendedStates.Disconnected)
										{
											SetState(ExtendedStates.Disconnected);
											FireDisconnectedEvent();
										}
										if (m_Done != null)
										{
											m_Done.Set();
										}
										return;
									}
									m_AutoLoginStep = -1;
									SetState(ExtendedStates.Connected);
									FireConnectedEvent(null);
									SetState(ExtendedStates.ChanOpened);

									if (m_Done != null)
									{
										m_Done.Set();
									}
									if (m_Command.Length > 0)
									{
										Text = m_Command;
										Text += "\r\n";
										byte[] bytes2 = System.Text.Encoding.ASCII.GetBytes(Text);
										PlainInbuf.Clear();
										SendPacket(ref bytes2);
										bytes2 = null;
									}
								}
								break;

							default:
								break;
						}
					}
					DumpDebug("ReceiveNotificationTelnet:Firing notification that we have data waiting...\r\n");
					// Data is handed on only after auto-login has finished. Without a pending
					// Waitfor, DataReceived is raised and m_Done released; inside Waitfor, only
					// the waiter is woken.
					if (PlainInbuf.Length > 0 && m_AutoLoginStep == -1)
					{
						if (m_WaitforDone == null)
						{
							FireDataReceivedEvent();
							if (m_Done != null)
							{
								m_Done.Set();
							}
						}
						else
						{
							try
							{
								m_WaitforDone.Set();
							}
							catch (Exception e)
							{
							}
						}
					}
				}
			}
			// Re-arming only while not disconnected keeps exactly one receive outstanding on the
			// shared recbuff.
			if (m_State != ExtendedStates.Disconnected)
			{
				// continue Reading
				m_LastTimer = 0;
				try
				{
					m_ReceiveThread = Thread.CurrentThread;
					m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
				}
				catch (Exception e)
				{
				}
			}
		}

		/// <summary>
		/// Removes one Telnet command from PlainInbuf per call and then calls itself on the rebuilt
		/// buffer until none is left. Step 0 looks for IAC and step 1 reads the verb. For example,
		/// "ab" IAC DO 24 "c" yields option 2 (DO) for terminal type, which is answered, and the
		/// buffer becomes "abc".
		/// </summary>
		private void TelnetGetSpecialCode()
		{
			int index, option;
			int step = 0;
			for (index = 0; index < PlainInbuf.Length; index++)
			{
                switch (step)
				{
					case 0:
						if (PlainInbuf.buff[PlainInbuf.start + index] != (byte)255)
						{
							continue;
						}
						step = 1;
						m_TelnetSpecialCodeStep = true;
						continue;

					case 1:
                        switch (PlainInbuf.buff[PlainInbuf.start + index])
						{
							// Two-byte commands (241 to 249) and an escaped 255 are cut out, and
							// the buffer is rebuilt without those two bytes.
							case 241:
							case 242:
							case 243:
							case 244:
							case 245:
							case 246:
							case 247:
							case 248:
							case 249:
							case 255:
								byte[] cmd = new byte[PlainInbuf.length - PlainInbuf.start - 2];
								Array.Copy(PlainInbuf.buff, PlainInbuf.start, cmd, 0, index - 1);
								Array.Copy(PlainInbuf.buff, PlainInbuf.start + index + 1, cmd, index - 1, PlainInbuf.length - (PlainInbuf.start + index + 1));
								PlainInbuf.buff = cmd;
								PlainInbuf.start = 0;
								PlainInbuf.length = cmd.Length;
								PlainInbuf.alloclen = cmd.Length;

								TelnetGetSpecialCode();
								m_TelnetSpecialCodeStep = false;
								return;

							case 251:
							case 252:
							case 253:
							case 254:
								// The verb minus 251 gives 0 to 3, matching the TELOPTS values.
								// The reply is sent before the three bytes (IAC, verb, option) are
								// cut out of the buffer.
								option = PlainInbuf.buff[PlainInbuf.start + index] - 251;
								this.TelnetProcessSpecialCode(option, ref PlainInbuf.buff, PlainInbuf.start + index, 2);

								byte[] data = new byte[PlainInbuf.length - PlainInbuf.start - 3];
								Array.Copy(PlainInbuf.buff, PlainInbuf.start, data, 0, index - 1);
								Array.Copy(PlainInbuf.buff, PlainInbuf.start + index + 2, data, index - 1, PlainInbuf.length - (PlainInbuf.start + index + 2));
								PlainInbuf.buff = null;
								PlainInbuf.buff = data;
								PlainInbuf.start = 0;
								PlainInbuf.length = data.Length;
								PlainInbuf.alloclen = data.Length;
								data = null;
								
								TelnetGetSpecialCode();
								m_TelnetSpecialCodeStep = false;
								return;

							// Subnegotiation: scans forward for SE (240). If it is found, the
							// block is answered with option 4 and removed. If not, the method
							// returns with m_TelnetSpecialCodeStep still true, so the caller reads
							// more before going on.
							case 250:
								option = 0;
								bool flag = false;
								while (((option + index) < PlainInbuf.length) && !flag)
								{
									if (PlainInbuf.buff[(PlainInbuf.start + index) + option]== (byte) 240)
									{
										flag = true;
									}
									option++;
								}
								if (flag)
								{
									this.TelnetProcessSpecialCode(4, ref PlainInbuf.buff,
										PlainInbuf.start + index, 2);

									byte[] bytes = new byte[PlainInbuf.length - (option + 1)];
									Array.Copy(PlainInbuf.buff, 0, bytes, 0, PlainInbuf.start + index - 1);
									Array.Copy(PlainInbuf.buff, PlainInbuf.start + index + option, bytes, PlainInbuf.start,
										PlainInbuf.length - (PlainInbuf.start + index + option));
									PlainInbuf.buff = null;
									PlainInbuf.buff = bytes;
									PlainInbuf.start = 0;
									PlainInbuf.length = bytes.Length;
									PlainInbuf.alloclen = bytes.Length;
									bytes = null;
									
									TelnetGetSpecialCode();
									m_TelnetSpecialCodeStep = false;
									break;
								}
								return;
						}
						break;

					case 2:
						if (PlainInbuf.buff[index] == (byte)240)
						{
							step = 0;
							m_TelnetSpecialCodeStep = false;
							break;
						}
						break;

					default:
						break;
				}
			}
		}

		/// <summary>
		/// Records what this side announced, WILL or WONT in the local table and DO or DONT in the
		/// remote table, then sends IAC verb option. For example, (DO, 31) sends 255 253 31.
		/// </summary>
		private void TelnetSendIAC(TELOPTS cmd, byte opt)
		{
			if (opt < MAX_TELOPTS)
			{
				if (cmd == TELOPTS.WILL || cmd == TELOPTS.WONT)
				{
					m_LocalTelopts[opt] = (int)cmd;
				}
				else
				{
					m_RemoteTelopts[opt] = (int)cmd;
				}
			}
			byte[] bytes = new byte[3];
			bytes[0] = (byte)255;
			bytes[1] = (byte)(251 + ((byte)cmd));
			bytes[2] = opt;
			SendPacket(ref bytes);
			bytes = null;
		}

		/// <summary>
		/// Answers a received DO or DONT with x when nothing is recorded locally for option z, and
		/// a received WILL or WONT with y when nothing is recorded remotely. Every caller passes
		/// WILL or WONT as x and DO or DONT as y, so TelnetSendIAC records the reply. The second
		/// pair of checks then finds the entry set, and later requests for the same option get no
		/// answer.
		/// </summary>
		private void TELOPTDEFINE(TELOPTS option, TELOPTS x, TELOPTS y, byte z)
		{
			bool flag = false;
			bool flag2 = false;

			if (option == TELOPTS.DO || option == TELOPTS.DONT)
			{
				flag = true;
			}

			if (option == TELOPTS.WILL || option == TELOPTS.WONT)
			{
				flag2 = true;
			}

			if (flag && m_LocalTelopts[z] == -1)
			{
				TelnetSendIAC(x, z);
			}
			else if (flag2 && m_RemoteTelopts[z] == -1)
			{
				TelnetSendIAC(y, z);
			}

			if (flag2 && m_RemoteTelopts[z] == -1)
			{
				TelnetSendIAC(y, z);
				return;
			}
			else if (flag && m_LocalTelopts[z] == -1)
			{
				TelnetSendIAC(x, z);
			}

		}

		/// <summary>
		/// The option argument is 0 to 3 for WILL through DONT, or 4 for a subnegotiation;
		/// buffer[start + 1] is the option code. The method always returns 0.
		/// </summary>
		private int TelnetProcessSpecialCode(int option, ref byte[] buffer, int start, int length)
		{
			if (length < 2)
			{
				return 0;
			}

			switch (buffer[start + 1] & 0xff)
			{
				// A received DO gets WILL. A subnegotiation is answered with IAC SB 24 0 followed
				// by the terminal name and IAC SE, so "vt100" gives 11 bytes. With option 4,
				// TELOPTDEFINE sends nothing.
				case TELOPT_TERMINALTYPE:
					this.TELOPTDEFINE((TELOPTS)option, TELOPTS.WILL, TELOPTS.DONT, (byte)24);
					if (option == 4)
					{
						byte[] buffer2 = new byte[1024];
						buffer2[0] = 0xff;
						buffer2[1] = 250;
						buffer2[2] = TELOPT_TERMINALTYPE;
						buffer2[3] = 0;
						System.Text.Encoding.ASCII.GetBytes(m_TerminalType, 0,
							m_TerminalType.Length, buffer2, 4);
						buffer2[4 + m_TerminalType.Length] = 255;
						buffer2[5 + m_TerminalType.Length] = 240;

						this.SendPacket(ref buffer2, 0, 6 + m_TerminalType.Length);
						buffer2 = null;
					}
					break;

				// A server WILL gets DO. A server DO gets WILL plus the window size, with width
				// and height as two big-endian bytes each: 80 columns and 24 rows give 0 80 0 24.
				case TELOPT_NAWS:
					if (option == 0)
					{
						this.TelnetSendIAC(TELOPTS.DO, TELOPT_NAWS);
					}
					else if (option == 2)
					{
						this.TelnetSendIAC(TELOPTS.WILL, TELOPT_NAWS);

						byte[] msg = new byte[9];
						msg[0] = (byte)255;
						msg[1] = (byte)250;
						msg[2] = (byte)TELOPT_NAWS;
						msg[3] = (byte)(m_Columns / 0x100);
						msg[4] = (byte)(m_Columns % 0x100);
						msg[5] = (byte)(m_Rows / 0x100);
						msg[6] = (byte)(m_Rows % 0x100);
						msg[7] = (byte)255;
						msg[8] = (byte)240;
						SendPacket(ref msg, 0, 9);
						msg = null;
					}
					break;

				// A DO gets WILL and a WILL gets DONT. A subnegotiation is answered with the text
				// "38400,38400" in bytes 3 to 13; byte 14 stays zero, and bytes 15 and 16 close
				// the block.
				case TELOPT_TERMINALSPEED:
					if (option == 2)
					{
						this.TelnetSendIAC(TELOPTS.WILL, buffer[start + 1]);
					}
					if (option == 0)
					{
						this.TelnetSendIAC(TELOPTS.DONT, buffer[start + 1]);
					}
					if (option == 4)
					{
						this.TelnetSendIAC(TELOPTS.WILL, TELOPT_TERMINALSPEED);

						byte[] buffer2 = new byte[17];
						buffer2[0] = 255;
						buffer2[1] = 250;
						buffer2[2] = TELOPT_TERMINALSPEED;
						System.Text.Encoding.ASCII.GetBytes("38400,38400", 0, 11, buffer2, 3);
						buffer2[15] = 255;
						buffer2[16] = 240;
						this.SendPacket(ref buffer2, 0, 17);
						buffer2 = null;
					}
					break;

				// This side refuses to echo locally (WONT) and asks the server to echo (DO).
				case TELOPT_ECHO:
					this.TELOPTDEFINE((TELOPTS)option, TELOPTS.WONT, TELOPTS.DO, (byte)1);
					break;

				case TELOPT_SUPPRESSGOAHEAD:
					this.TELOPTDEFINE((TELOPTS)option, TELOPTS.WILL, TELOPTS.DO, (byte)3);
					break;

				// Options not listed above are refused: a DO gets WONT and a WILL gets DONT.
				default:
					if (option == 2)
					{
						TelnetSendIAC(TELOPTS.WONT, buffer[start + 1]);
					}
					if (option == 0)
					{
						TelnetSendIAC(TELOPTS.DONT, buffer[start + 1]);
					}
					break;

			}
			return 0;
		}

		/// <summary>
		/// Packet processing runs under lock(this) so it never overlaps with readers that consume
		/// PlainInbuf under the same lock.
		/// </summary>
		private void ReceiveNotificationSSH(IAsyncResult ar)
		{
			lock (this)
			{
				ReceiveNotificationSSHReal(ar, 1);
			}
		}


		/// <summary>
		/// When doread is 0, EndReceive is skipped and only the bytes already in CipherInbuf are
		/// processed. This is used after the identification line when the server's first packet
		/// came in the same read.
		/// </summary>
		private void ReceiveNotificationSSHReal(IAsyncResult ar, int doread)
		{
			DumpDebug("ReceiveNotification:start\r\n");
			int bytes = 1;
			int ret = 0;
			try
			{
				switch (m_State)
				{
					
					case ExtendedStates.ExchangingIdentification:
					{
						DumpDebug("ReceiveNotification:ExchangingIdentification\r\n");
						try
						{
							bytes = m_Socket.EndReceive(ar);
						}
						catch (Exception e)
						{
							bytes = 0;
						}
						// A zero-byte read before any identification line is treated as a failed
						// connect.
						if (bytes == 0)
						{
							m_LastException = new Exceptions.SSH.ProtocolException("Identification string not received.");
							try
							{
								SetState(ExtendedStates.Disconnected);
								m_Socket.Close();
							}
							catch (Exception e)
							{

							}
							if (m_Done != null)
							{
								m_Done.Set();
							}
							return;
						}
						m_LastTimer = 0;
						// data received
						// check if it is ok
						ret = this.ExchangeIdentification(bytes);
						if (ret != 0)
						{
							// Checked again here because SSHAuto may have just been resolved to
							// SSH1. Enum values above Blowfish are SSH2-only ciphers.
							if (m_Protocol == SupportedProtocols.SSH1 && m_Encryption > EncryptionMethods.Blowfish)
							{
								m_LastException = new Exceptions.SSH.ProtocolException("SSH1 protocol does not support AES ciphers.");
								if (m_Done != null)
								{
									m_Done.Set();
								}
								return;
							}
							SetState(ExtendedStates.Handshaking);
							// Bytes after the identification line were already moved into
							// CipherInbuf, so they are processed at once rather than after the
							// next read.
							if (CipherInbuf.Length > 0)
							{
								ReceiveNotificationSSHReal(ar, 0);
								return;
							}
						}
						break;
					}
					case ExtendedStates.Disconnected:
						DumpDebug("ReceiveNotification:Disconnected\r\n");
						return;

					case ExtendedStates.Disconnecting:
						DumpDebug("ReceiveNotification:Disconnecting\r\n");
						return;
					default:
						DumpDebug("ReceiveNotification:Default\r\n");
						// we should have some data in our buffers
						ExtendedStates OldState;
						if (doread > 0)
						{
							try
							{
								bytes = m_Socket.EndReceive(ar);
							}
							catch (Exception e)
							{
								bytes = 0;
							}
							// A zero-byte or failed read means the peer is gone. DisconnectedEvent
							// fires only if the channel was open; earlier failures are left to the
							// blocked Connect through m_LastException.
							if (bytes == 0 && m_State != ExtendedStates.Disconnecting)
							{
								// something wrong. Probably disconnected
								try
								{
									OldState = m_State;
									SetState(ExtendedStates.Disconnected);
									m_Socket.Close();
									if (OldState == ExtendedStates.ChanOpened)
									{
										FireDisconnectedEvent();
									}
								}
								catch (Exception e)
								{
								}
								m_LastException = new SocketException(10054);
								if (m_Done != null)
								{
									m_Done.Set();
									return;
								}
							}
						}
						else
						{
							bytes = 0;
						}

						if (bytes > 0)
						{
							m_LastTimer = 0;
							try
							{
								// got some real data
								CipherInbuf.Append(ref recbuff, 0, bytes);
							}
							catch (Exception e)
							{
							}
						}

						// Frames as many complete packets as CipherInbuf holds. FromBuffer returns
						// false on a partial packet, and then the remainder is compacted to await
						// more bytes. The first payload byte is the message type, and the packet
						// version chooses the dispatcher.
						while (CipherInbuf.Length > 0)
						{
							bool status = false;
							try
							{
								status = m_SSHPacket.FromBuffer(CipherInbuf);
							}
							catch (Exception e)
							{
								if (m_Done != null)
								{
									m_Done.Set();
								}
								m_LastException = e;
								return;
							}

							if (status)
							{
								int packettype = m_SSHPacket.IncomingPacket.GetByte();
								switch (m_SSHPacket.Version)
								{
									case 1:
										DoSsh1Packet(packettype);
										break;

									case 2:
										DoSsh2Packet(packettype);
										break;

									default:
										m_LastException = new Exceptions.SSH.ProtocolException("Unknown packet version.");
										if (m_Done != null)
										{
											m_Done.Set();
										}
										return;
								}
								continue;
							}
							CipherInbuf.Compact();
							break;
						}
						break;
				}
			}
			catch (Exception e)
			{
				DumpDebug("ReceiveNotification:EXCEPTION " + e.Message + "\r\n");
				if (m_State != ExtendedStates.Disconnected)
				{
					m_LastException = e;
				}
				try
				{
					if (m_Socket != null)
					{
						m_Socket.Close();
					}
				}
				catch (Exception ex)
				{
				}
				if (m_State < ExtendedStates.ChanOpened)
				{
					// Still connecting
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireConnectedEvent(e);
						if (m_Done != null)
						{
							m_Done.Set();
						}
					}
				}
				else
				{
					// Probably disconnected
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					if (m_Done != null)
					{
						m_LastException = e;
						m_Done.Set();
						return;
					}
				}
			}
			if (PlainInbuf != null)
			{
				// Data is handed on only after ChanOpening: to a pending Waitfor if there is one,
				// otherwise through DataReceived followed by releasing m_Done.
				if (PlainInbuf.Length > 0 && m_State > ExtendedStates.ChanOpening)
				{
					DumpDebug("ReceiveDATA:Firing notification that we have data waiting...\r\n");
					if (m_WaitforDone != null)
					{
						m_WaitforDone.Set();
					}
					else
					{
						try
						{
							FireDataReceivedEvent();
						}
						catch (Exception e)
						{
						}
						try
						{
							if (m_Done != null)
							{
								m_Done.Set();
							}
						}
						catch (Exception e)
						{
						}
					}
				}
			}
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastTimer = 0;
				// m_Die is set by an SSH2 DISCONNECT or CHANNEL_CLOSE, so the connection is torn
				// down only after the whole batch of packets in this read has been handled.
				if (m_Die)
				{
					if (m_Socket != null)
					{
						m_Socket.Close();
					}
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					if (m_Done != null)
					{
						m_Done.Set();
						return;
					}
				}
				else
				{
					// continue Reading
					try
					{
						m_ReceiveThread = Thread.CurrentThread;
						m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
					}
					catch (Exception e)
					{
					}
				}
				
			}
		}


		/// <summary>
		/// Each Connect replaces m_Timer. A tick from a timer that has been replaced finds it no
		/// longer current and stops and disposes it. Locking on the timer keeps overlapping ticks
		/// from running TimerTick at the same time.
		/// </summary>
		private void MyTimerCallback(Object state)
		{
			SSH parent = (SSH)state;
			Timer T = parent.m_Timer;
			if (T != null)
			{
				lock (T)
				{
				    if (T == parent.m_Timer)
				    {
				        TimerTick(state);
				    }
				    else
				    {
				        try
				        {
				            T.Change(-1, -1);
				            T.Dispose();
				        }
				        catch (Exception e)
				        {
				        }
				    }
				}
				T = null;
			}
		}

		/// <summary>
		/// Each tick adds one idle second. A keepalive is sent when the counter equals
		/// m_KeepAlives: Telnet sends IAC NOP (255 241), SSH1 a type-0 packet, and SSH2 an IGNORE
		/// message, each only while the channel is open.
		/// </summary>
		private void TimerTick(Object state)
		{
			SSH parent = (SSH)state;
			parent.m_LastTimer++;

			if ((parent.m_KeepAlives > 0) && (parent.m_KeepAlives == parent.m_LastTimer))
			{
				switch (parent.m_Protocol)
				{
					case SupportedProtocols.Raw:
						break;

					case SupportedProtocols.Telnet:
						if (parent.m_State == ExtendedStates.ChanOpened)
						{
							byte[] telnetkeep = new byte[2];
							telnetkeep[0] = 255;
							telnetkeep[1] = 241;
							parent.SendPacket(ref telnetkeep);
							telnetkeep = null;
						}
						break;

					case SupportedProtocols.SSH1:
						if (parent.m_State == ExtendedStates.ChanOpened)
						{
							parent.m_SSHPacket.Start(0);
							byte[] sshkeep = parent.m_SSHPacket.Send();
							parent.SendPacket(ref sshkeep);
							sshkeep = null;
						}
						break;

					case SupportedProtocols.SSH2:
						if (parent.m_State == ExtendedStates.ChanOpened)
						{
							parent.m_SSHPacket.Start(SSH2_MSG_IGNORE);
							byte[] sshkeep2 = parent.m_SSHPacket.Send();
							parent.SendPacket(ref sshkeep2);
							sshkeep2 = null;
						}
						break;
				}
			}
			// The timeout fires only when the counter exceeds m_Timeout, so a value of 30 triggers
			// on the 31st idle tick.
			if (parent.m_Timeout == 0)
			{
				return;
			}
			if (parent.m_LastTimer <= parent.m_Timeout)
			{
				return;
			}
			parent.DumpDebug("MyTimerCallback:start\r\n");
			parent.m_LastException = new Exceptions.SSH.TimeoutException("Timeout occurred due to inactivity.");

			parent.m_LastTimer = 0;
			// Inside Waitfor a timeout only wakes the waiter, which finds the TimeoutException in
			// m_LastException; the session is left as it is.
			if (parent.m_WaitforDone != null)
			{
				parent.m_WaitforDone.Set();
				return;
			}

			// An open channel keeps its socket on timeout; only sessions that are still
			// connecting, or are past ChanOpened, are closed.
			if (parent.m_State != ExtendedStates.ChanOpened)
			{
				try
				{
					parent.m_Socket.Close();
				}
				catch (Exception e)
				{
				}
			}
			// Before ChanOpened, a timeout becomes a failed connect. After ChanOpened it becomes a
			// disconnect and the error is thrown on the timer thread. At exactly ChanOpened, only
			// the blocked caller is woken.
			if (parent.m_State < ExtendedStates.ChanOpened)
			{
				// still connecting
				if (parent.m_State != ExtendedStates.Disconnected)
				{
					parent.SetState(ExtendedStates.Disconnected);
					parent.FireConnectedEvent(parent.m_LastException);
				}
				if (parent.m_Done != null)
				{
					parent.m_Done.Set();
				}
			}
			else if (parent.m_State > ExtendedStates.ChanOpened)
			{
				// Probably disconnected
				if (parent.m_State != ExtendedStates.Disconnected)
				{
					parent.SetState(ExtendedStates.Disconnected);
					parent.FireDisconnectedEvent();
				}
				if (parent.m_Done != null)
				{
					parent.m_Done.Set();
					throw parent.m_LastException;
				}
			}
			else
			{
				if (parent.m_Done != null)
				{
					parent.m_Done.Set();
				}
			}

			if (parent.m_WaitforDone != null)
			{
				parent.m_WaitforDone.Set();
			}
		}

		// Blocking mode methods
		private string _Waitfor(string Command, ref byte[] Pattern, short Timeout)
		{
			m_LastException = null;
			if (m_State < ExtendedStates.ChanOpened)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Not allowed in this state. Connect first.");
				throw m_LastException;
			}

			if (!m_Blocking)
			{
				m_LastException = new Exceptions.SSH.InvalidSettingException("Method only available when Blocking is set to True.");
				throw m_LastException;
			}

			// save current settings
			byte[] oldprompt = this.m_Prompt;
			Regex oldregex = this.m_Regex;
			short oldtimeout = this.m_Timeout;
			byte[] p = Pattern;
			m_Timeout = Timeout;
		
			Regex regex = null;

			if (p == null || p.Length == 0)
			{
				m_LastException = new Exceptions.SSH.InvalidSettingException("You should set pattern/prompt to waitfor.");
				throw m_LastException;
			}
			// Let's turn out notification stuff off in case it was set
			m_Prompt = null;
			m_Regex = null;
			m_Blocking = false;
			// A "regex:" prefix makes the rest a .NET regular expression. If the expression does
			// not compile, regex stays null, and the whole pattern, prefix included, is searched
			// as literal bytes.
			if (p.Length >= 6 && p[0] == (byte) 'r' && p[1] == (byte) 'e' && p[2] == (byte) 'g' && p[3] == (byte) 'e' && p[4] == (byte) 'x' && p[5] == (byte) ':')
			{
				try
				{
					regex = new Regex(new string(System.Text.Encoding.ASCII.GetChars(p, 6, p.Length - 6)));
				}
				catch (Exception e)
				{}
			}

			if (m_WaitforDone != null)
			{
				m_WaitforDone = null;
			}
			m_WaitforDone = new AutoResetEvent(false);

			// lets issue a command (if any)
			if (Command != null && Command.Length > 0)
			{
				Send( ref Command);
			}
			m_LastTimer = 0;
			string waitedbuff = "";

			bool finished = false;

			Exception lastexp = null;
			/* by default, the method first checks for data in the buffer */
			bool checkBufferFirst = true;

			m_LastException = null;

			try
			{
				while (!finished)
				{
					// The first pass checks data that is already buffered without waiting; after
					// that, each pass waits for a wake-up from the receive path or the timer.
					if (PlainInbuf.Length == 0 || !checkBufferFirst)
					{
					    m_WaitforDone.WaitOne();
					}
					checkBufferFirst = false;
                        
					if (m_LastException != null)
					{
						m_WaitforDone = null;
						throw m_LastException;
					}
					lock (this)
					{
						if (PlainInbuf.Length > 0)
						{
							int index = 0;
							if (regex != null)
							{
								try
								{
									string daSomeText = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
									Match mm = regex.Match(daSomeText);
									if (mm.Success)
									{
										index = mm.Index;
									}
									else
									{
										index = -1;
									}
								}
								catch (Exception ex)
								{
									index = -1;
								}
							}
							else
							{
								// The literal search returns an absolute index into the buffer
								// array, while the regex index is relative to start. For example,
								// with start 10 and "$ " found at 25, 15 characters are returned
								// and 17 bytes consumed.
								index = IndexOf(ref PlainInbuf.buff, PlainInbuf.start, PlainInbuf.length, ref p, 0);
							}

							if (index >= 0)
							{
								if (regex != null)
								{
										// In the regex branch only the text before the match is
										// consumed, so the matched text stays in the buffer; the
										// literal branch also consumes the pattern.
										waitedbuff = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, index));
                                        PlainInbuf.Consume(index);
								}
								else
								{
                                    waitedbuff = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, index - PlainInbuf.start));
                                    PlainInbuf.Consume(index - PlainInbuf.start + p.Length);
								}
								finished = true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				m_LastException = e;
				lastexp = e;
			}
			m_LastTimer = 0;

			// restore settings
			m_Timeout = oldtimeout;
			m_Prompt = oldprompt;
			m_Regex = oldregex;
			m_Blocking = true;
			m_WaitforDone = null;

			if (lastexp != null)
			{
				throw lastexp;
			}
			return (waitedbuff);
		}

		internal string Waitfor(string Pattern, short Timeout)
		{
			DumpDebug("Waitfor::waiting for  " + Pattern);
			// Encoding.ASCII turns characters outside ASCII into '?', so such patterns can match
			// only a literal '?'.
			byte[] p = System.Text.Encoding.ASCII.GetBytes(Pattern.ToCharArray());
			return (_Waitfor(null, ref p, Timeout));
		}

		internal string Waitfor(string Pattern)
		{
			return (Waitfor(Pattern, m_Timeout));
		}

		internal string Execute(string Command, string Prompt, short Timeout)
		{
			DumpDebug("Execute::sending " + Command + " and waiting for  " + Prompt);
			byte[] p = System.Text.Encoding.ASCII.GetBytes(Prompt.ToCharArray());
			return (_Waitfor(Command, ref p, Timeout));
		}

		internal string Execute(string Command, string Prompt)
		{
			return (Execute(Command, Prompt, m_Timeout));
		}

		/// <summary>
		/// Uses m_Prompt as the pattern, so it throws unless a prompt has been set.
		/// </summary>
		internal string Execute(string Command)
		{
			return (_Waitfor(Command, ref m_Prompt, m_Timeout));
		}

		internal void About()
		{
		}
		
		/// <summary>
		/// Resets per-session fields, checks the settings, creates a new socket and a new timer,
		/// releases events left over from a previous session, and begins the asynchronous connect.
		/// In blocking mode it then waits until the channel opens or an error is stored.
		/// </summary>
		internal void Connect()
		{
			DumpDebug("Connect::start\r\n");
			m_RemoteIdentification = "";
			m_ExIdent = null;
			m_ExitStatus = 0;
			m_ExitSignal = "";
			m_AutoLoginStep = 0;
			m_FirstKex = true;
			m_SessionID = null;
			m_OutBuffer = new Buffer();

			m_TelnetSpecialCodeStep = false;

            if (m_ExchangeBuffer == null)
            {
                m_ExchangeBuffer = new Buffer();
            }
            else
            {
                m_ExchangeBuffer.Clear();
            }

			if (m_Protocol == SupportedProtocols.SSH1 && m_Encryption > EncryptionMethods.Blowfish)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("SSH1 protocol does not support AES ciphers.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}

			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			if (m_Host.Length == 0)
			{
				m_LastException = new Exceptions.SSH.InvalidSettingException("Please set hostname first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			// SSH needs a login and password for Password or Both, and a private key for PubKey or
			// Both; Authentications.None passes both checks.
			if (m_Protocol != SupportedProtocols.Raw && m_Protocol != SupportedProtocols.Telnet)
			{
				if (m_Authentication == Authentications.Both || m_Authentication == Authentications.Password)
				{
					if (m_Login.Length == 0 || m_Password.Length == 0)
					{
						m_LastException = new Exceptions.SSH.InvalidSettingException("Please set login/password combination first.");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw m_LastException;
					}
				}
				if (m_Authentication == Authentications.Both || m_Authentication == Authentications.PubKey)
				{
					if (m_Key == null || m_Key.m_Key == null)
					{
						m_LastException = new Exceptions.SSH.InvalidSettingException("Please set your private key first.");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw m_LastException;
					}
				}
			}
			// SSH2 authentication always starts with a "none" request so that the server's failure
			// reply lists the methods it accepts.
			m_CanNone = true;

			m_authserviceloop = 0;
			m_LastTimer = 0;

			m_LocalTelopts = new int[MAX_TELOPTS];
			m_RemoteTelopts = new int[MAX_TELOPTS];
			for (int index = 0; index < MAX_TELOPTS; index++)
			{
				// -1 marks an option as not yet negotiated, which TELOPTDEFINE requires before it
				// answers.
				m_LocalTelopts[index] = m_RemoteTelopts[index] = -1;
			}

			// Raw, Telnet and SSH1 get a window of 1 so Send's loop condition holds; SSH2 gets its
			// real window from the channel open confirmation.
			if (m_Protocol < SupportedProtocols.SSH2)
			{
				m_RemoteWindowSize = 1;
			}

			m_LastException = null;
			if (m_Socket != null)
			{
				try
				{
					m_Socket.Close();
				}
				catch (Exception e)
				{
				}
				m_Socket = null;
			}

			m_Socket = new ProxySocket();
			m_Socket.Blocking = false;

			m_HashBuffer = new Buffer();
			m_HashBufferCopy = new Buffer();

			m_SendCount = 0;


			SetState(ExtendedStates.Connecting);
			m_LastTimer = 0;
			m_Die = false;

			if (m_Timer != null)
			{
				m_Timer.Change(-1, -1);
				m_Timer.Dispose();
				m_Timer = null;
			}
			// The first tick comes after one second, then one every second, each driving the idle
			// counter in TimerTick.
			m_Timer = new Timer(new TimerCallback(this.MyTimerCallback), this, 1000, 1000);

			DumpDebug("Connect::BeginConnect\r\n");
			m_Socket.Type = ProxyType;
			m_Socket.Hostname = ProxyHostname;
			m_Socket.Login = ProxyLogin;
			m_Socket.Password = ProxyPassword;
			m_Socket.Port = ProxyPort;

			// Waiters left from an earlier session are released before their events are dropped,
			// so no thread stays blocked on an event nobody will set.
			if (m_Done != null)
			{
				m_Done.Set();
			}
			m_Done = null;
			if (m_WaitforDone != null)
			{
				m_WaitforDone.Set();
			}
			m_WaitforDone = null;
			if (m_SendDone != null)
			{
				m_SendDone = null;
			}

			if (m_Blocking)
			{
				// Created before BeginConnect, so a connect that completes quickly can already
				// signal it.
				m_Done = new AutoResetEvent(false);
			}
			try
			{
				m_ConnectAsync = m_Socket.BeginConnect(m_Host, m_Port, new AsyncCallback(ConnectNotification), this);
			}
			catch (Exception e)
			{
				m_LastException = e;
			}
			if (m_LastException != null)
			{
				if (m_Done != null)
				{
					m_Done.Set();
				}
				m_Done = null;
				throw m_LastException;
			}
			DumpDebug("Connect:end\r\n");
			// if in blocking mode, we should have some data after connection
			if (m_Blocking)
			{
				m_LastException = null;
				// Released when the channel opens or when any callback stores an error; a
				// successful return does not guarantee that the state is ChanOpened.
				m_Done.WaitOne();
				m_Done = null;
				if (m_LastException != null)
				{
					throw m_LastException;
				}
				if (m_State != ExtendedStates.ChanOpened)
				{
					/* it is not considered an error for the connection not to be in a particular
					 * state after completion of the Connect() method in blocking mode.
					 * The state can be checked.
					 */
				}
			}
		}

		/// <summary>
		/// The state is checked before m_Host is overwritten, so the settings of a live session are
		/// not changed.
		/// </summary>
		internal void Connect(string Host)
		{
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			m_Host = Host;
			Connect();
		}

		internal void Connect(string Host, short Port)
		{
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			m_Port = Port;
			Connect(Host);
		}

		/// <summary>
		/// Moves to Disconnecting first, so _Disconnect sends no protocol message; it closes the
		/// socket and raises DisconnectedEvent.
		/// </summary>
		internal void Disconnect()
		{
			if (m_State != ExtendedStates.Disconnected)
			{
				SetState(ExtendedStates.Disconnecting);
			}
			_Disconnect("", false);
		}
		/// <summary>
		/// Always calls _Disconnect with Force set to true, so no disconnect message is sent
		/// whatever the argument is.
		/// </summary>
		internal void Disconnect(bool Force)
		{
			if (m_State == ExtendedStates.Disconnected)
			{
				return;
			}
			m_LastException = null;
			_Disconnect("", true);
			if (Force)
			{
				SetState(ExtendedStates.Disconnected);
			}
		}

		/// <summary>
		/// The only path that can send an SSH disconnect message, and it does so only when the
		/// channel is open and the message is not empty.
		/// </summary>
		internal void Disconnect(string Message)
		{
			_Disconnect(Message, false);
		}

		/// <summary>
		/// Sends an optional disconnect message, raises DisconnectedEvent once, and then resets the
		/// packet object, socket, buffers, session ID and timer, so the next Connect starts clean.
		/// m_Done is set last to release any blocked caller.
		/// </summary>
		internal void _Disconnect(string Message, bool Force)
		{
			m_LastException = null;
			try
			{
				if (!Force && m_State == ExtendedStates.ChanOpened)
				{
					switch (m_Protocol)
					{
						case SupportedProtocols.SSH1:
						case SupportedProtocols.SSH2:
						case SupportedProtocols.SSHAuto:
							if (Message.Length > 0)
							{
								// SSH2 number 1 also equals the SSH1 DISCONNECT number, so one
								// Start call serves both versions. Version 2 adds the reason code
								// before the text and an empty language tag after it.
								m_SSHPacket.Start(SSH2_MSG_DISCONNECT);
								if (m_SSHPacket.Version == 2)
								{
									m_SSHPacket.OutgoingPacket.PutInt(SSH2_DISCONNECT_BY_APPLICATION);
								}
								m_SSHPacket.OutgoingPacket.PutString(Message);
								if (m_SSHPacket.Version == 2)
								{
									m_SSHPacket.OutgoingPacket.PutString("");
								}
								if (m_State != ExtendedStates.Disconnected)
								{
									// Setting Disconnecting before sending sends the packet
									// through SendPacket's first branch, and lets the send
									// completion close the socket.
									SetState(ExtendedStates.Disconnecting);
								}
								byte[] sshpkt = m_SSHPacket.Send();
								SendPacket(ref sshpkt);
								sshpkt = null;
							}
							break;
					}
				}
			}
			catch (Exception e)
			{

			}
			if (m_State != ExtendedStates.Disconnected)
			{
				SetState(ExtendedStates.Disconnected);
				try
				{
					FireDisconnectedEvent();
				}
				catch (Exception e)
				{
				}
			}

			m_SSHPacket = new SSHPacket();

			if (m_Socket != null)
			{
				try
				{
					m_Socket.Shutdown(SocketShutdown.Both);
					m_Socket.Close();
				}
				catch (Exception e)
				{
				}
			}

			m_ConnectAsync = null;
			m_ReceiveAsync = null;
			PlainInbuf = new Buffer();
			CipherInbuf = new Buffer();
			m_HashBuffer = null;
			m_HashBufferCopy = null;
			m_SessionID = null;

			if (m_Timer != null)
			{
				try
				{
					m_Timer.Dispose();
				}
				catch (Exception e)
				{
				}
				m_Timer = null;
			}

			if (m_Done != null)
			{
				m_Done.Set();
			}
		}

		/// <summary>
		/// Works only on an open channel with the protocol already resolved to SSH1 or SSH2. SSH2
		/// sends CHANNEL_EOF and then CHANNEL_CLOSE, both addressed to the server's channel number.
		/// </summary>
		internal void SendEOF()
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			if (m_Protocol != SupportedProtocols.SSH1 && m_Protocol != SupportedProtocols.SSH2)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("Only valid in SSH protocol.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			switch (m_Protocol)
			{
				case SupportedProtocols.SSH1:
					m_SSHPacket.Start(SSH_CMSG_EOF);
					byte[] buff = m_SSHPacket.Send();
					SendPacket(ref buff);

					buff = null;
					break;

				case SupportedProtocols.SSH2:
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_EOF);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					buff = m_SSHPacket.Send();
					SendPacket(ref buff);
					buff = null;

					m_SSHPacket.Start(SSH2_MSG_CHANNEL_CLOSE);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					buff = m_SSHPacket.Send();
					SendPacket(ref buff);
					buff = null;
					break;
			}
		}

		internal void Send(ref string Text, int Offset, int Len)
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			// The substring is converted with Encoding.ASCII, so characters outside ASCII are sent
			// as '?'.
			byte[] outol = System.Text.Encoding.ASCII.GetBytes(Text.Substring(Offset, Len));
			this.Send(ref outol, 0, outol.Length);
			outol = null;
		}

		internal void Send(ref string Text)
		{
			byte[] outol = System.Text.Encoding.ASCII.GetBytes(Text);
			Send(ref outol);
			outol = null;
		}

		internal void Send(ref byte[] Data)
		{
			Send(ref Data, 0, Data.Length);
		}

		/// <summary>
		/// Queues the bytes under the buffer lock. In blocking mode it calls Send repeatedly until
		/// the queue is empty, which for SSH2 depends on window adjusts arriving on the receive
		/// path; otherwise it makes one pass and leaves the rest queued.
		/// </summary>
		internal void Send(ref byte[] Data, int Offset, int Len)
		{
			lock (m_OutBuffer)
			{
				m_OutBuffer.Append(ref Data, Offset, Len);
			}
			if (m_Blocking)
			{
				while (m_OutBuffer.Length > 0)
				{
					Send();
				}
			}
			else
			{
				Send();
			}
		}

		/// <summary>
		/// Drains m_OutBuffer. Raw and Telnet write everything at once. SSH sends chunks while data
		/// and window remain; for example, with 5000 bytes queued and an SSH2 window of 4096, 4096
		/// bytes go out and 904 wait for a window adjust.
		/// </summary>
		internal void Send()
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			int packetlen;
			string txt;

			switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					SendPacket(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.Length);
					lock (m_OutBuffer)
					{
						m_OutBuffer.Clear();
					}
					break;

				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
                    // SSH1 has no windows; a window of 1 keeps the loop condition true, and SSH1
                    // never decrements it.
                    if (m_RemoteWindowSize == 0 && m_SSHPacket.Version == 1)
					{
						m_RemoteWindowSize = 1;
					}
					packetlen = 0;
					while (m_OutBuffer.Length > 0 && m_RemoteWindowSize > 0)
					{
						lock (m_OutBuffer)
						{
							packetlen = m_OutBuffer.Length;
							if (m_Protocol == SupportedProtocols.SSH1)
							{
								// SSH1 chunks are capped at 512 bytes. With forwarding configured
								// they go out as channel data addressed to m_RemoteChan, otherwise
								// as stdin data.
								if (packetlen > 512)
								{
									packetlen = 512;
								}
								if (m_ForwardHost.Length > 0)
								{
									m_SSHPacket.Start(SSH_MSG_CHANNEL_DATA);
									m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
								}
								else
								{
									m_SSHPacket.Start(SSH_CMSG_STDIN_DATA);
								}
							}
							else
							{
								if (m_SSHPacket.Version == 2)
								{
									// SSH2 chunks are limited by both the remaining window and the
									// server's maximum packet size; only SSH2 subtracts what it
									// sends from the window.
									if (packetlen > m_RemoteWindowSize)
									{
										packetlen = (int)m_RemoteWindowSize;
									}
									if (packetlen > m_RemoteMaxPacket)
									{
										packetlen = (int)m_RemoteMaxPacket;
									}
								}
								m_SSHPacket.Start(SSH2_MSG_CHANNEL_DATA);
								m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
							}
							m_SSHPacket.OutgoingPacket.PutInt(packetlen);
							m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, packetlen);
							m_OutBuffer.Consume(packetlen);

                            txt = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
							DumpDebug("SSH2SendData::sending " + txt);
							if (m_SSHPacket.Version == 2)
							{
								m_RemoteWindowSize -= packetlen;
							}

							try
							{
								byte[] data = m_SSHPacket.Send();
								SendPacket(ref data);
								data = null;
							}
							catch (Exception e)
							{
							}
						}
					}

					// Keeps a non-SSH2 window above zero for the next call.
					if (m_RemoteWindowSize == 0 && m_SSHPacket.Version != 2)
					{
						m_RemoteWindowSize = 100;
					}
					break;
			}
		}

		internal byte[] ReceiveData(int BytesCount)
		{
			return _ReceiveData(BytesCount, true);
		}

		/// <summary>
		/// A stored error is thrown once and then cleared. In blocking mode with an empty buffer, a
		/// removing read waits on m_Done; a peek never waits, returns a copy, and returns null when
		/// nothing is buffered.
		/// </summary>
		internal byte[] _ReceiveData(int BytesCount, bool Remove)
		{
			Exception e;
			if (m_LastException != null)
			{
				e = m_LastException;
				m_LastException = null;
				throw e;
			}
			if (m_Blocking && PlainInbuf.Length == 0)
			{
				if (Remove)
				{
					m_Done = new AutoResetEvent(false);
					m_LastException = null;
					if (PlainInbuf.Length == 0)
					{
						m_Done.WaitOne();
					}
				}
			}
			byte[] returnValue = null;
			if (!Remove)
			{
				if (BytesCount > PlainInbuf.Length)
				{
					BytesCount = PlainInbuf.Length;
				}
				if (BytesCount > 0)
				{
					returnValue = PlainInbuf.Copy(BytesCount);
				}
				return (returnValue);
			}

			lock (this)
			{
				returnValue = PlainInbuf.GetBytes(BytesCount);
			}
			return (returnValue);
		}

		/// <summary>
		/// The stored error is cleared first, so a peek never rethrows a callback error.
		/// </summary>
		internal byte[] PeekData()
		{
			m_LastException = null;
			return (_ReceiveData(false));
		}

		internal byte[] ReceiveData()
		{
			return (_ReceiveData(true));
		}

		internal byte[] _ReceiveData(bool Remove)
		{
			return _ReceiveData(PlainInbuf.Length, Remove);
		}

		/// <summary>
		/// GetNextLine returns null until a full line is buffered. Blocking mode waits on m_Done
		/// and retries; non-blocking mode returns null at once.
		/// </summary>
		internal string ReceiveLine()
		{
			string returnValue = "";
			do
			{
				// get what we have up to now, if any
			    returnValue = PlainInbuf.GetNextLine();
			    if (returnValue == null && m_Blocking)
				{
					DumpDebug("Receive:blocking loop entered\r\n");
					m_LastTimer = 0;
					m_Done = new AutoResetEvent(false);
					m_LastException = null;
					DumpDebug("ReceiveLine:BeforeWait\r\n");
					m_Done.WaitOne();
					DumpDebug("ReceiveLine:afterwait\r\n");
					if (m_LastException != null)
					{
						Exception e = m_LastException;
						m_LastException = null;
						throw e;
					}
				}
			}	while (returnValue == null && m_Blocking);
			return (returnValue);
		}

		/// <summary>
		/// The buffer's start is restored after reading, so the line stays in the buffer. The
		/// method throws when no complete line is available.
		/// </summary>
		internal string PeekLine()
		{
			m_LastException = null;
			string returnValue = "";
			int OldPos = PlainInbuf.start;
			returnValue = PlainInbuf.GetNextLine();
			PlainInbuf.start = OldPos;
			if (returnValue == null)
			{
				throw new Exception("None available.");
			}
			return (returnValue);
		}

		internal string Peek()
		{
			/* overwrites previous exception */
			m_LastException = null;
			return (_Receive(false));
		}

		internal string Receive()
		{
			return (_Receive(true));
		}

		internal string _Receive(bool Remove)
		{
			// Int32.MaxValue is reduced below to the buffered length, so this reads everything
			// available.
			return (_Receive(Int32.MaxValue, Remove));
		}

		internal string Receive(int BytesCount)
		{
			return (_Receive(BytesCount, true));
		}

		/// <summary>
		/// A count of 0 means everything buffered, and larger counts are reduced to the buffer
		/// length. Data left over after a disconnect can still be read; the method throws only when
		/// disconnected with an empty buffer.
		/// </summary>
		internal string _Receive(int BytesCount, bool Remove)
		{
			Exception e;
			if (m_LastException != null)
			{
				e = m_LastException;
				m_LastException = null;
				throw e;
			}
			if (m_State == ExtendedStates.Disconnected && PlainInbuf.Length == 0)
			{
				throw new Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
			}
			DumpDebug("Receive:start, InbufLen = " + PlainInbuf.Length + "\r\n");
			if (m_Blocking && PlainInbuf.Length == 0)
			{
				if (Remove)
				{
					DumpDebug("Receive:blocking loop entered\r\n");
					if (PlainInbuf.Length == 0)
					{
						if (Remove && m_State != ExtendedStates.Disconnected)
						{
							m_LastTimer = 0;
							m_Done = new AutoResetEvent(false);
							m_LastException = null;
							DumpDebug("Receive:BeforeWait\r\n");
						}
					}

					if (PlainInbuf.Length == 0 && m_Done != null && m_State != ExtendedStates.Disconnected)
					{
						m_Done.WaitOne();
					}
					DumpDebug("Receive:afterwait\r\n");
					if (m_LastException != null && PlainInbuf.Length == 0)
					{
						e = m_LastException;
						m_LastException = null;
						throw e;
					}
				}
			}

			DumpDebug("Receive:afterblock\r\n");

			string returnValue = null;

			lock (this)
			{
				if (BytesCount == 0)
				{
					BytesCount = PlainInbuf.Length;
				}

				if (BytesCount > PlainInbuf.Length)
				{
					BytesCount = PlainInbuf.Length;
				}

				if (!Remove)
				{
					char[] buf = null;
					if (BytesCount > 0)
					{
						byte[] buf2 = PlainInbuf.Copy(BytesCount);
						buf = new char[buf2.Length];
						buf = System.Text.Encoding.ASCII.GetChars(buf2, 0, buf2.Length);
					}
					// With nothing buffered buf stays null, and new string(null) gives an empty
					// string, so a peek on an empty buffer returns "".
					returnValue = new string(buf);
				}
			
				
				if (returnValue == null)
				{
					byte[] buff = PlainInbuf.GetBytes(BytesCount);
					char[] charsv = System.Text.Encoding.ASCII.GetChars(buff, 0, buff.Length);
					buff = null;
					returnValue = new string(charsv);
				}
			}
			return (returnValue);
		}

		/// <summary>
		/// Collects the server identification line, decides between SSH1 and SSH2, stores both
		/// identification strings for the SSH2 exchange hash, and sends the client line. It returns
		/// 0 while the line is incomplete and 1 when it is done.
		/// </summary>
		private int ExchangeIdentification(int bytes)
		{
			DumpDebug("ExchangeIdentification:start2\r\n");
			m_ExchangeBuffer.Append(ref recbuff, 0, bytes);
			DumpDebug("ExchangeIdentification:received " + new string(System.Text.Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, bytes)) + " \r\n");
			int i, version;
			int oldlen = m_ExchangeBuffer.Length;
			// search for a line feed
			bool found = false;
			// The loop leaves i one past the line feed, so i is the length of the line including
			// its terminator, and bytes from i onward belong to the first packet.
			for (i = 0; i < m_ExchangeBuffer.Length && !found; i++)
			{
				if (m_ExchangeBuffer.buff[i] == (byte)10)
				{
					found = true;
				}
			}
			if (!found)
			{
				// More than 1024 bytes without a line feed is rejected as an invalid
				// identification.
				if (oldlen > 1024)
				{
					m_LastException = new Exceptions.SSH.ProtocolException("Server identification string too long (more than 1024 bytes, possibly invalid).");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw m_LastException;
				}
				return (0);
			}

			if (oldlen > i)
			{
				CipherInbuf.Append(ref m_ExchangeBuffer.buff, i, oldlen - i);
			}

			m_ExIdent = null;

			// After "SSH-", byte 4 is the major version and bytes 6 and 7 the minor version.
			// "SSH-1.99-" gives 1 and 99, "SSH-1.5-" gives 1 and 5, and "SSH-2.0-" gives 2 and 0,
			// because byte 7 is '-' there.
			version = m_ExchangeBuffer.buff[4] - '0';
			i = m_ExchangeBuffer.buff[6] - '0';
			if (m_ExchangeBuffer.buff[7] - '0' >= 0 && m_ExchangeBuffer.buff[7] - '0' <= 9)
			{
				i *= 10;
				i += m_ExchangeBuffer.buff[7] - '0';
			}

			switch (version)
			{
				case 1:
					// 1.99 means the server speaks both versions: SSH2 is used unless SSH1 was
					// forced. Other 1.x servers need 1.3 or later, and are refused when SSH2 was
					// forced.
					if (i == 99)
					{
						if (m_Protocol == SupportedProtocols.SSHAuto || m_Protocol == SupportedProtocols.SSH2)
						{
							m_Protocol = SupportedProtocols.SSH2;
						}
						else
						{
							m_Protocol = SupportedProtocols.SSH1;
						}
					}
					else
					{
						if (m_Protocol != SupportedProtocols.SSH1 && m_Protocol != SupportedProtocols.SSHAuto)
						{
							m_LastException = new Exceptions.SSH.ProtocolException("Version mismatch, server version is SSH1.");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							throw m_LastException;
						}
						if (i < 3)
						{
							m_LastException = new Exceptions.SSH.ProtocolException("Remote server protocol version too old.");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							throw m_LastException;
						}
						m_Protocol = SupportedProtocols.SSH1;
					}
					break;

				case 2:
					if (m_Protocol == SupportedProtocols.SSH2 || m_Protocol == SupportedProtocols.SSHAuto)
					{
						m_Protocol = SupportedProtocols.SSH2;
					}
					else
					{
						m_LastException = new Exceptions.SSH.ProtocolException("Version mismatch, server version is SSH2.");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw m_LastException;
					}
					break;

				default:
					m_LastException = new Exceptions.SSH.ProtocolException("Version mismatch.");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw m_LastException;
			}

			// Save client ident
			string cli_ident = "SSH-";
			if (m_SSHPacket == null)
			{
				m_SSHPacket = new SSHPacket();
			}
			// The client line claims 1.5 or 2.0 to match the chosen protocol, and the packet
			// object is replaced by a version-specific one that keeps the encryption choice.
			if (m_Protocol == SupportedProtocols.SSH1)
			{
				cli_ident += "1.5";
				SSHPacket sshpkt = m_SSHPacket;
				m_SSHPacket = new SSH1Packet();
				m_SSHPacket.EncryptionMethod = sshpkt.EncryptionMethod;
			}
			else
			{
				SSHPacket sshpkt;
				cli_ident += "2.0";
				sshpkt = m_SSHPacket;
				m_SSHPacket = new SSH2Packet();
				m_SSHPacket.EncryptionMethod = sshpkt.EncryptionMethod;
			}

			cli_ident += "-Garmeto.Net\r\n";

			DumpDebug("ExchangeIdentification:sent " + cli_ident + " \r\n");

			// For SSH2, the hash buffer starts with the client and then the server identification,
			// each as a 4-byte length and the text without CR or LF. "SSH-2.0-X\r\n" stops at
			// index 9 and adds length 9 and nine bytes.
			if (m_Protocol == SupportedProtocols.SSH2)
			{
				m_HashBuffer.Clear();
				byte[] identbytes = System.Text.Encoding.UTF8.GetBytes(cli_ident);
				for (i = 0; i < identbytes.Length; i++)
				{
					if (identbytes[i] == 13 || identbytes[i] == 10)
					{
						m_HashBuffer.PutInt(i);
						m_HashBuffer.Append(ref identbytes, 0, i);
						i = identbytes.Length + 1;
					}
				}

				for (i = 0; i < oldlen; i++)
				{
					if (m_ExchangeBuffer.buff[i] == 13 || m_ExchangeBuffer.buff[i] == 10)
					{
						m_HashBuffer.PutInt(i);
						m_HashBuffer.Append(ref m_ExchangeBuffer.buff, 0, i);
						m_RemoteIdentification = new string(System.Text.Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, i));
						i = oldlen + 1;
					}
				}
			}
			else
			{
				for (i = 0; i < bytes; i++)
				{
					if (m_ExchangeBuffer.buff[i] == 13 || m_ExchangeBuffer.buff[i] == 10)
					{
						m_RemoteIdentification = new string(System.Text.Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, i));
						i = bytes + 1;
					}
				}
			}

			
			// Skips to the text after the second '-', the server software version. Versions
			// starting "2.0.", "2.1.", "2.2.0" or "2.3.0" set m_HmacBug; KexInit passes it to the
			// SSH2 packet object. A line too short for Substring leaves the flag false.
			try
			{
				i = 0;
				for (; m_ExchangeBuffer.buff[i] != (byte)'-'; i++)
				{
				}
				if (m_ExchangeBuffer.buff[i] == (byte)'-')
				{
					i++;
					while (m_ExchangeBuffer.buff[i] != (byte)'-')
					{
						i++;
					}
				}
				if (m_ExchangeBuffer.buff[i] == (byte)'-')
				{
					i++;
				}
				string serverDn = System.Text.Encoding.ASCII.GetString(m_ExchangeBuffer.buff).Substring(i);
				i = 0;

				m_HmacBug = false;
				if (serverDn.Substring(0, 5) == "2.1.0" ||
				    serverDn.Substring(0, 4) == "2.0." ||
					serverDn.Substring(0, 5) == "2.3.0" ||
					serverDn.Substring(0, 5) == "2.2.0" ||
					serverDn.Substring(0, 5) == "2.1.")
				{
					m_HmacBug = true;
				}
			}
			catch
			{
			}

			byte[] data = System.Text.Encoding.ASCII.GetBytes(cli_ident);
			// The client identification is sent synchronously, only after the server's line has
			// been parsed.
			m_Socket.Send(data);

			DumpDebug("ExchangeIdentification:end\r\n");
			
			return (1);
		}

		private void SendPacket(ref byte[] data)
		{
			SendPacket(ref data, 0, data.Length);
		}

		/// <summary>
		/// The first branch covers identification, disconnect and Telnet or raw traffic: it resets
		/// the idle counter and stores send errors. The second branch covers SSH packets and
		/// swallows errors. m_SendCount counts outstanding BeginSend calls, and in blocking mode
		/// the caller waits until SendNotification brings it to zero.
		/// </summary>
		private void SendPacket(ref byte[] data, int start, int len)
		{
			DumpDebug("SendPacket:start\r\n");
			if (m_State == ExtendedStates.ExchangingIdentification || m_State == ExtendedStates.Disconnecting || m_Protocol == SupportedProtocols.Telnet || m_Protocol == SupportedProtocols.Raw)
			{
				m_LastTimer = 0;
				try
				{
					lock (m_SendSyncObject)
					{
						if (m_Blocking && m_SendCount == 0)
						{
							m_SendDone = new AutoResetEvent(false);
						}
						m_SendCount++;
					}
					DumpDebug("BeginSend1 start\r\n");
					m_Socket.BeginSend(data, start, len, SocketFlags.None, new AsyncCallback(SendNotification), this);
					if (m_Blocking)
					{
						m_SendDone.WaitOne();
					}
					m_SendDone = null;
					DumpDebug("BeginSend1 end\r\n");
				}
				catch (Exception e)
				{
					m_LastException = e;
				}
				// The caller's reference is cleared, so the array cannot be reused after it has
				// been handed to the socket.
				data = null;
			}
			else
			{
				try
				{
					lock (m_SendSyncObject)
					{
						if (m_SendCount == 0)
						{
							m_SendDone = new AutoResetEvent(false);
						}
						m_SendCount++;
					}
					m_Socket.BeginSend(data, start, len, SocketFlags.None, new AsyncCallback(SendNotification), this);
					if (m_Blocking)
					{
						m_SendDone.WaitOne();
					}
					m_SendDone = null;
				}
				catch (Exception e)
				{
				}
				data = null;
			}
			DumpDebug("SendPacket:end\r\n");
		}

		/// <summary>
		/// Handles the SSH1 public key message. Each number comes as a 2-byte bit count and then
		/// (bits + 7) / 8 bytes; 1023 bits gives 128 bytes. RSA holds the server key and RSAKey the
		/// host key, read in that order between the cookie, the reserved ints and the two masks.
		/// </summary>
		private void GetPublicKey()
		{
			DumpDebug("GetPublicKey:start\r\n");
			byte[] cookie;
			RSAParameters RSA = new RSAParameters();
			RSAParameters RSAKey = new RSAParameters();
			int i;
			Buffer inpkt = m_SSHPacket.IncomingPacket;
			Buffer outkpt = m_SSHPacket.OutgoingPacket;

			cookie = inpkt.GetBytes(8);
			inpkt.GetInt();

			int bits = inpkt.GetByte() * 256 + inpkt.GetByte();
			int len = (bits + 7) / 8;

			RSA.Exponent = inpkt.GetBytes(len);

			bits = inpkt.GetByte() * 256 + inpkt.GetByte();
			len = (bits + 7) / 8;

			RSA.Modulus = inpkt.GetBytes(len);
			inpkt.GetInt();

			bits = inpkt.GetByte() * 256 + inpkt.GetByte();
			len = (bits + 7) / 8;

			RSAKey.Exponent = inpkt.GetBytes(len);

			bits = inpkt.GetByte() * 256 + inpkt.GetByte();
			len = (bits + 7) / 8;

			RSAKey.Modulus = inpkt.GetBytes(len);
			inpkt.GetInt();

			int cipher_mask = (int)inpkt.GetInt();

			// Auto mode picks 3DES first, then Blowfish, then DES, and the first bit found in the
			// server's mask wins. The enum values equal the bit positions, which is why the check
			// below tests 1 << m_Encryption.
			if (m_Encryption == EncryptionMethods.Auto && (cipher_mask & (1 << 3)) > 0)
			{
				DumpDebug("GetPublicKey::Selected 3DES encryption\r\n");
				m_Encryption = EncryptionMethods.TripleDes;
			}

			if (m_Encryption == EncryptionMethods.Auto && (cipher_mask & (1 << 6)) > 0)
			{
				DumpDebug("GetPublicKey::Selected Blowfish encryption\r\n");
				m_Encryption = EncryptionMethods.Blowfish;
			}

			if (m_Encryption == EncryptionMethods.Auto && (cipher_mask & (1 << 2)) > 0)
			{
				DumpDebug("GetPublicKey::Selected DES encryption\r\n");
				m_Encryption = EncryptionMethods.Des;
			}

			if ((cipher_mask & (1 << (int)m_Encryption)) == 0)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("Server does not support any of available algorithms!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}

			int auth_mask = (int)inpkt.GetInt();
			// Bit 3 of the authentication mask must be set, because the SSH1 path only ever
			// authenticates by password.
			if ((auth_mask & (1 << 3)) == 0)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("Server does not support password authentication!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}

			// The fingerprint is MD5 over the host modulus followed by the exponent. A FingerPrint
			// handler can reject it; with no handler the key is accepted.
			byte[] AreWeHappy = CheckHostKey(ref RSAKey.Modulus, ref RSAKey.Exponent);
			if (!FireFingerPrintEvent(ref AreWeHappy, "", true))
			{
				m_LastException = new Exceptions.SSH.ProtocolException("Server key fingerprint mismatch!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			AreWeHappy = null;

			// MD5 of host modulus, server modulus and cookie gives a 16-byte session ID. The first
			// 16 of the 32 random key bytes are XORed with it before encryption.
			byte[] Key = ComputeSessionKey(ref cookie, ref RSAKey.Modulus, ref RSA.Modulus);

			byte[] sessk = new byte[32];

			/* create random session key */
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(sessk);
			}
			byte[] encr = new byte[32];
			for (i = 0; i < 32; i++)
			{
				encr[i] = sessk[i];
				if (i < 16)
				{
					encr[i] ^= Key[i];
				}
			}

			/* encode session key s.t. smallest key encoded first */
			CspParameters cps = new CspParameters();
			cps.Flags = CspProviderFlags.UseMachineKeyStore;
			RSACryptoServiceProvider rsaClientKey = new RSACryptoServiceProvider(cps);
			rsaClientKey.ImportParameters(RSA);
			RSACryptoServiceProvider rsaHostKey = new RSACryptoServiceProvider(cps);
			rsaHostKey.ImportParameters(RSAKey);

			// The session key is encrypted with the key whose modulus is shorter first, then with
			// the longer one, so each step's input fits inside the next modulus.
			if (RSA.Modulus.Length > RSAKey.Modulus.Length)
			{
				encr = rsaHostKey.Encrypt(encr, false);
				encr = rsaClientKey.Encrypt(encr, false);
			}
			else
			{
				encr = rsaClientKey.Encrypt(encr, false);
				encr = rsaHostKey.Encrypt(encr, false);
			}

			m_SSHPacket.Start(SSH_CMSG_SESSION_KEY);

			/* Cipher type */
			outkpt.PutByte((byte)m_Encryption);
			outkpt.Append(ref cookie);

			/* Encrypted key length */

			int bits_ = 1024;

			outkpt.PutByte((byte)((bits_) / 256));
			outkpt.PutByte((byte)((bits_) % 256));

			outkpt.Append(ref encr);

			/* Magic value */
			outkpt.PutInt(3);

			// The packet is built before CipherActive is set, so it goes out unencrypted; the raw
			// 32 random bytes then become the cipher key for all later traffic.
			byte[] keydata = m_SSHPacket.Send();

			m_SSHPacket.CipherActive = true;
			m_SSHPacket.SetCrypto(m_Encryption, sessk, null);
			// A CryptoInformation handler can cancel the session after seeing the negotiated
			// ciphers; the session key is then never sent.
			if (!FireCryptoInformationEvent("SSH1", m_RemoteIdentification, ((SSH1Packet)m_SSHPacket).servercipher.Name, ((SSH1Packet)m_SSHPacket).clientcipher.Name, "ssh-rsa"))
			{
				Disconnect(true);
				return;
			}

			SetState(ExtendedStates.ChanNegotiating);
			m_Socket.Send(keydata);
			DumpDebug("GetPublicKey:end\r\n");
		}

		private byte[] ComputeSessionKey(ref byte[] cookie, ref byte[] hostkey_n, ref byte[] publickey_n)
		{
			DumpDebug("ComputeSessionKey:start\r\n");
			System.Security.Cryptography.MD5CryptoServiceProvider MD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();

			byte[] data = new byte[hostkey_n.Length + publickey_n.Length + cookie.Length];
			System.Array.Copy(hostkey_n, 0, data, 0, hostkey_n.Length);
			System.Array.Copy(publickey_n, 0, data, hostkey_n.Length, publickey_n.Length);
			System.Array.Copy(cookie, 0, data, hostkey_n.Length + publickey_n.Length, cookie.Length);

			DumpDebug("ComputeSessionKey:end\r\n");
			return (MD5.ComputeHash(data));
		}

		private byte[] CheckHostKey(ref byte[] hostkey_n, ref byte[] hostexp_n)
		{
			DumpDebug("CheckHostKey:start\r\n");
			MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();

			byte[] data = new byte[hostkey_n.Length + hostexp_n.Length];
			System.Array.Copy(hostkey_n, 0, data, 0, hostkey_n.Length);
			System.Array.Copy(hostexp_n, 0, data, hostkey_n.Length, hostexp_n.Length);

			DumpDebug("CheckHostKey:end\r\n");
			return (MD5.ComputeHash(data));
		}

		private byte[] CheckHostKey(ref byte[] hostkey)
		{
			DumpDebug("CheckHostKey2:start\r\n");
			MD5CryptoServiceProvider MD5 = new MD5CryptoServiceProvider();
			DumpDebug("CheckHostKey2:end\r\n");
			return (MD5.ComputeHash(hostkey));
		}		

		/// <summary>
		/// Dispatches SSH1 messages. SUCCESS and FAILURE replies drive the chain ChanNegotiating,
		/// ChanAuth, optionally ChanPty, ChanOpening, and ChanOpened, and each step sends the next
		/// request.
		/// </summary>
		private void DoSsh1Packet(int type)
		{
			DumpDebug("DoSSH1Packet:start type=" + type + "\r\n");
			switch (type)
			{
				case SSH_SMSG_PUBLIC_KEY:
					GetPublicKey();
					break;

				case SSH_SMSG_FAILURE:
				case SSH_SMSG_SUCCESS:
					// FAILURE is expected only in ChanAuth, where it answers the USER message when
					// a password is needed. In ChanPty or ChanOpening it is reported as a wrong
					// password, and anywhere else as a generic server error.
					if (type == SSH_SMSG_FAILURE && m_State != ExtendedStates.ChanAuth)
					{
						if (m_State == ExtendedStates.ChanPty || m_State == ExtendedStates.ChanOpening)
						{
							m_LastException = new Exceptions.SSH.AuthorizationException("Server returned the error: Invalid password!");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							throw m_LastException;
						}
						m_LastException = new Exception("Server returned an error!");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw m_LastException;
					}
					switch (m_State)
					{
						case ExtendedStates.ChanNegotiating:
							SetState(ExtendedStates.ChanAuth);
							m_SSHPacket.Start(SSH_CMSG_USER);
							m_SSHPacket.OutgoingPacket.PutString(m_Login);
							m_Socket.Send(m_SSHPacket.Send());
							break;

						case ExtendedStates.ChanAuth:
							if (m_Command.Length > 0 || !m_AllocatePty)
							{
								SetState(ExtendedStates.ChanOpening);
							}
							else
							{
								SetState(ExtendedStates.ChanPty);
							}
							m_SSHPacket.Start(SSH_CMSG_AUTH_PASSWORD);

							// The password field is at least 32 bytes: "abc" gives "abc", a zero
							// byte and 28 random bytes. A password of 32 or more characters gets
							// only its terminator and no padding.
							byte[] pwdata = new byte[Math.Max(32, m_Password.Length + 1)];
							System.Text.Encoding.ASCII.GetBytes(m_Password, 0, m_Password.Length, pwdata, 0);
							pwdata[m_Password.Length] = (byte)0;
							byte[] padding = new byte[32];
							using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
							{
								rng.GetBytes(padding);
							}
							for (int c = m_Password.Length + 1; c < 32; c++)
							{
								pwdata[c] = padding[c];
							}

							m_SSHPacket.OutgoingPacket.PutInt(pwdata.Length);
							m_SSHPacket.OutgoingPacket.Append(ref pwdata);
							m_Socket.Send(m_SSHPacket.Send());
							break;

						case ExtendedStates.ChanPty:
							SetState(ExtendedStates.ChanOpening);
							// Requests a pseudo terminal with type, rows, columns, zero pixel
							// sizes, and mode opcodes 192 and 193, each followed by 38400, with 0
							// ending the list.
							m_SSHPacket.Start(SSH_CMSG_REQUEST_PTY);
							m_SSHPacket.OutgoingPacket.PutString(m_TerminalType);
							m_SSHPacket.OutgoingPacket.PutInt(m_Rows);
							m_SSHPacket.OutgoingPacket.PutInt(m_Columns);
							m_SSHPacket.OutgoingPacket.PutInt(0);
							m_SSHPacket.OutgoingPacket.PutInt(0);
							m_SSHPacket.OutgoingPacket.PutByte(192);
							m_SSHPacket.OutgoingPacket.PutInt(38400);
							m_SSHPacket.OutgoingPacket.PutByte(193);
							m_SSHPacket.OutgoingPacket.PutInt(38400);
							m_SSHPacket.OutgoingPacket.PutByte(0);

							m_Socket.Send(m_SSHPacket.Send());
							break;

						case ExtendedStates.ChanOpening:
							// Sends the command, or a shell when no command is set or when
							// forwarding; the session counts as open right after this request,
							// without waiting for a reply.
							if (m_Command.Length > 0 && m_ForwardHost.Length == 0)
							{
								m_SSHPacket.Start(SSH_CMSG_EXEC_CMD);
								m_SSHPacket.OutgoingPacket.PutString(m_Command);
							}
							else
							{
								m_SSHPacket.Start(SSH_CMSG_EXEC_SHELL);
							}
							SetState(ExtendedStates.ChanOpened);
							m_Socket.Send(m_SSHPacket.Send());
							if (m_ForwardHost.Length > 0) {
								m_SSHPacket.Start(SSH_MSG_PORT_OPEN);
								m_SSHPacket.OutgoingPacket.PutInt(1);
								m_SSHPacket.OutgoingPacket.PutString(m_ForwardHost);
								m_SSHPacket.OutgoingPacket.PutInt(m_ForwardPort);
								m_SSHPacket.OutgoingPacket.PutString("Unnamed connection");

								m_Socket.Send(m_SSHPacket.Send());
							}

							FireConnectedEvent(null);
							if (m_Done != null)
							{
								m_Done.Set();
							}
							break;
					}
					break;

				case SSH_SMSG_STDOUT_DATA:{
					int len = (int)m_SSHPacket.IncomingPacket.GetInt();
					// Lengths of 0x40000 (262144) or more skip the packet. Stdout is buffered only
					// when not forwarding; m_Done is released even when the data is dropped.
					if (len >= 0x40000)
					{
						// ignore packet if it is too long (out of memory exception)
						break;
					}
					byte[] data = m_SSHPacket.IncomingPacket.GetBytes(len);
					DumpDebug("DoSSH1Packet::Stdout text:--------\r\n");
					DumpDebug(new string(System.Text.Encoding.ASCII.GetChars(data)));
					DumpDebug("\r\nDoSSH1Packet::Stdout text end -----\r\n");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					if (m_ForwardHost.Length == 0)
					{
						PlainInbuf.Append(ref data);

						if (m_WaitforDone != null)
						{
							m_WaitforDone.Set();
						}
					}
					break;
				}
				case SSH_SMSG_STDERR_DATA:{
					int len = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (len >= 0x40000)
					{
						// ignore packet if it is too long (out of memory exception)
						break;
					}
					byte[] data = m_SSHPacket.IncomingPacket.GetBytes(len);
					// Stderr is treated like stdout only when m_ShowDebugMessages is true;
					// otherwise it is read and dropped.
					if (m_ShowDebugMessages)
					{
						DumpDebug("DoSSH1Packet::StdErr text:--------\r\n");
						DumpDebug(new string(System.Text.Encoding.ASCII.GetChars(data)));
						DumpDebug("\r\nDoSSH1Packet::StdErr text end -----\r\n");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						if (m_ForwardHost.Length == 0)
						{
							PlainInbuf.Append(ref data);

							if (m_WaitforDone != null)
							{
								m_WaitforDone.Set();
							}
						}
					}
					break;
				}

				case SSH_SMSG_EXITSTATUS:
					m_ExitStatus = (int)m_SSHPacket.IncomingPacket.GetInt();
					break;

				case SSH_MSG_DISCONNECT:
					{
					// The server's reason text is turned into a ProtocolException that ends the
					// session through the receive path's exception handler.
					int len = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (len >= 0x40000)
					{
						break;
					}
						byte[] data = m_SSHPacket.IncomingPacket.GetBytes(len);
						string reason = "Server disconnect: " + new string(System.Text.Encoding.ASCII.GetChars(data, 0, len));

						m_LastException = new Exceptions.SSH.ProtocolException(reason);
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw m_LastException;
					}
					
				case SSH_MSG_CHANNEL_DATA:
					// The channel number is read and skipped; forwarded data always goes into
					// PlainInbuf.
					m_SSHPacket.IncomingPacket.GetInt();
					int len2 = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (len2 >= 0x40000)
					{
						// ignore packet if it is too long (out of memory exception)
						break;
					}
					byte[] data2 = m_SSHPacket.IncomingPacket.GetBytes(len2);
					DumpDebug("DoSSH1Packet::Stdout text:--------\r\n");
					DumpDebug(new string(System.Text.Encoding.ASCII.GetChars(data2)));
					DumpDebug("\r\nDoSSH1Packet::Stdout text end -----\r\n");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					PlainInbuf.Append(ref data2);

					if (m_WaitforDone != null)
					{
						m_WaitforDone.Set();
					}
					break;
					
				case SSH_MSG_CHANNEL_CLOSE:
					// A channel close is answered with a disconnect, and then the socket is closed
					// and the session marked disconnected.
					if (type == SSH_MSG_CHANNEL_CLOSE)
					{
						m_SSHPacket.Start(SSH_MSG_DISCONNECT);
						m_SSHPacket.OutgoingPacket.PutInt(0);
						m_Socket.Send(m_SSHPacket.Send());
					}
					if (m_Socket != null)
					{
						m_Socket.Close();
					}
					m_Socket = null;
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					break;

				case SSH_MSG_DEBUG:
					DumpDebug("DoSSH1Packet:DEBUG reached\r\n");
					break;

				default:
					DumpDebug("DoSSH1Packet:Unknown packet received! In real life I would terminate now\r\n");
					// Unknown packet recvd.
					break;
			}
			DumpDebug("DoSSH1Packet:end\r\n");
		}

		/// <summary>
		/// Dispatches SSH2 messages after they have been decrypted. Most types hand off to a
		/// helper; DISCONNECT and CHANNEL_CLOSE only set m_Die, and unknown types end the session
		/// with a ProtocolException.
		/// </summary>
		private void DoSsh2Packet(int type)
		{
			DumpDebug("DoSSH2Packet:start type=" + type + "\r\n");
			switch (type)
			{
				case SSH2_MSG_KEXINIT:
					KexInit();
					break;

				case SSH2_MSG_KEXDH_REPLY:
					KexReply();
					break;

				case SSH2_MSG_NEWKEYS:
					NewKeys();
					break;

				case SSH2_MSG_SERVICE_ACCEPT:
					SendAuth();
					break;

				case SSH2_MSG_IGNORE:
				case SSH2_MSG_UNIMPLEMENTED:
				case SSH2_MSG_DEBUG:
				// 30 is also the number of KEXDH_INIT, which only a client sends, so it is ignored
				// when it arrives.
				case SSH2_MSG_KEXDH_INIT:
					break;

				case SSH2_MSG_USERAUTH_PK_OK:
					if (m_IsPubKeyAuth)
					{
						SendPrivSignature();
					}
					else
					{
						SendKeyboardAuthResponse();
					}
					break;

				case SSH2_MSG_USERAUTH_FAILURE:
				case SSH2_MSG_USERAUTH_SUCCESS:
				case SSH2_MSG_USERAUTH_BANNER:
					CheckUserAuth(type);
					break;

				case SSH2_MSG_CHANNEL_OPEN_CONFIRMATION:
					SendChanRequest();
					break;

				case SSH2_MSG_CHANNEL_OPEN_FAILURE:
					if (m_ForwardHost.Length > 0)
					{
						m_LastException = new Exceptions.SSH.ProtocolException("Server rejected port forwarding.");
					}
					else
					{
						m_LastException = new Exceptions.SSH.ProtocolException("Invalid data received from remote server. Could not open channel.");
					}
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw m_LastException;

				case SSH2_MSG_CHANNEL_FAILURE:
					// The state tells the two failures apart: before ChanOpening the failed
					// request was the pseudo terminal request; in ChanOpening it was the shell or
					// exec request.
					if (m_State != ExtendedStates.ChanOpening)
					{
						m_LastException = new Exceptions.SSH.ProtocolException("Could not obtain channel pty on remote server.");
					}
					else
					{
						m_LastException = new Exceptions.SSH.ProtocolException("Failed to execute command or shell.");
					}
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw m_LastException;

				case SSH2_MSG_CHANNEL_SUCCESS:
					StartShell();
					break;

				case SSH2_MSG_CHANNEL_WINDOW_ADJUST:
					AdjustWindowSize();
					break;

				case SSH2_MSG_CHANNEL_DATA:
					ReceiveChannelData(false);
					break;

				case SSH2_MSG_CHANNEL_EXTENDED_DATA:
					ReceiveChannelData(true);
					break;

				case SSH2_MSG_CHANNEL_REQUEST:
					ReceiveChannelRequest();
					break;

				case SSH2_MSG_CHANNEL_EOF:
					// A server EOF is echoed back with an EOF. With forwarding, the whole
					// connection is also ended with a disconnect message.
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_EOF);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					byte[] ssh2close = m_SSHPacket.Send();
					SendPacket(ref ssh2close);
					ssh2close = null;
					if (m_ForwardHost.Length > 0)
					{
						m_SSHPacket.Start(SSH2_MSG_DISCONNECT);
						m_SSHPacket.OutgoingPacket.PutInt(SSH2_DISCONNECT_BY_APPLICATION);
						m_SSHPacket.OutgoingPacket.PutString ("Session closed ok");
						m_SSHPacket.OutgoingPacket.PutString ("en");
						ssh2close = m_SSHPacket.Send();
						SendPacket(ref ssh2close);
						ssh2close = null;
					}
					break;

				case SSH2_MSG_DISCONNECT:
				case SSH2_MSG_CHANNEL_CLOSE:
					m_Die = true;
					break;

				case SSH2_MSG_GLOBAL_REQUEST:
					m_SSHPacket.IncomingPacket.GetString();
					// Global requests are never supported; a reply is sent only when the
					// want-reply byte is non-zero.
					if (m_SSHPacket.IncomingPacket.GetByte() != 0)
					{
						m_SSHPacket.Start(SSH2_MSG_REQUEST_FAILURE);
						byte[] reqfail = m_SSHPacket.Send();
						SendPacket(ref reqfail);
						reqfail = null;
					}
					break;

				case SSH2_MSG_REQUEST_SUCCESS:
				case SSH2_MSG_REQUEST_FAILURE:
					break;

				default:
					string exx = "Invalid packet type (";
					exx += type;
					exx += ") received.";
					m_LastException = new Exceptions.SSH.ProtocolException(exx);
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw m_LastException;
			}
			DumpDebug("DoSSH2Packet:end\r\n");
		}

		/// <summary>
		/// Runs when the server's KEXINIT arrives. The remaining payload is kept for the exchange
		/// hash and given to ChooseCrypto. This side's KEXINIT is then built and sent, followed by
		/// the Diffie-Hellman INIT carrying e.
		/// </summary>
		private void KexInit()
		{
			DumpDebug("KexInit:start\r\n");
			byte[] kexinit = m_SSHPacket.IncomingPacket.GetBytes(m_SSHPacket.IncomingPacket.Length);
			m_SSHPacket.Start(SSH2_MSG_KEXINIT);
			((SSH2Packet)m_SSHPacket).m_HmacBug = m_HmacBug;
			((SSH2Packet)m_SSHPacket).ChooseCrypto(kexinit);

			Buffer kexdh = new Buffer();

			byte[] cookie = new byte[16];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(cookie);
			}
			kexdh.Append(ref cookie);

			// The same cipher list is offered for both directions, narrowed to m_Encryption unless
			// it is Auto, which offers every supported cipher.
			kexdh.PutString("diffie-hellman-group14-sha1,diffie-hellman-group1-sha1");
			kexdh.PutString("ssh-rsa,ssh-dss");
			switch (m_Encryption)
			{
				case EncryptionMethods.Blowfish:
					kexdh.PutString("blowfish-cbc");
					break;
				case EncryptionMethods.Des:
				case EncryptionMethods.TripleDes:
					kexdh.PutString("3des-cbc");
					break;
				case EncryptionMethods.Aes128:
					kexdh.PutString("aes128-cbc");
					break;
				case EncryptionMethods.Aes192:
					kexdh.PutString("aes192-cbc");
					break;
				case EncryptionMethods.Aes256:
					kexdh.PutString("aes256-cbc");
					break;
				case EncryptionMethods.Aes:
					kexdh.PutString("aes128-cbc,aes192-cbc,aes256-cbc");
					break;
				case EncryptionMethods.None:
					kexdh.PutString("none");
					break;
				default:
					kexdh.PutString("aes128-cbc,3des-cbc,blowfish-cbc,aes192-cbc,aes256-cbc");
					break;
			}
			switch (m_Encryption)
			{
				case EncryptionMethods.Blowfish:
					kexdh.PutString("blowfish-cbc");
					break;
				case EncryptionMethods.Des:
				case EncryptionMethods.TripleDes:
					kexdh.PutString("3des-cbc");
					break;
				case EncryptionMethods.Aes128:
					kexdh.PutString("aes128-cbc");
					break;
				case EncryptionMethods.Aes192:
					kexdh.PutString("aes192-cbc");
					break;
				case EncryptionMethods.Aes256:
					kexdh.PutString("aes256-cbc");
					break;
				case EncryptionMethods.Aes:
					kexdh.PutString("aes128-cbc,aes192-cbc,aes256-cbc");
					break;
				case EncryptionMethods.None:
					kexdh.PutString("none");
					break;
				default:
					kexdh.PutString("aes128-cbc,3des-cbc,blowfish-cbc,aes192-cbc,aes256-cbc");
					break;
			}
			
			kexdh.PutString("hmac-sha1,hmac-md5,none");
			kexdh.PutString("hmac-sha1,hmac-md5,none");
			kexdh.PutString("none,none");
			kexdh.PutString("none,none");
			// Three zero ints and a zero byte produce the same 13 zero bytes as two empty language
			// lists, the first-kex-follows flag and the reserved word.
			kexdh.PutInt(0);
			kexdh.PutInt(0);
			kexdh.PutInt(0);
			kexdh.PutByte(0);
			byte[] kexdhbytes = kexdh.Copy();
			m_SSHPacket.OutgoingPacket.Append(ref kexdhbytes);

			// A fresh copy of the identification prefix is used for each exchange, so a later key
			// exchange starts again from the client and server identification lines.
			m_HashBufferCopy.Clear();
			byte[] tmp = m_HashBuffer.Copy(0, m_HashBuffer.Length);
			m_HashBufferCopy.Append(ref tmp);
			tmp = null;

			// Both KEXINIT payloads go into the hash as a length, the message type byte and the
			// payload; the + 1 counts that type byte.
			m_HashBufferCopy.PutInt(kexdh.Length + 1);
			m_HashBufferCopy.PutByte(SSH2_MSG_KEXINIT);
			m_HashBufferCopy.Append(ref kexdhbytes);
			kexdhbytes = null;
			m_HashBufferCopy.PutInt(kexinit.Length + 1);
			m_HashBufferCopy.PutByte(SSH2_MSG_KEXINIT);
			m_HashBufferCopy.Append(ref kexinit);
			byte[] send = m_SSHPacket.Send();
			SendPacket(ref send);
			send = null;

			// The group comes from the key exchange method ChooseCrypto selected, and e is sent as
			// an SSH multiple-precision integer.
			m_DH = new Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography.DiffieHellman(((SSH2Packet)m_SSHPacket).m_Group14);

			/* set m_e = g ^ x mod p */
			m_e = m_DH.CreateE((int)448);

			m_SSHPacket.Start(SSH2_MSG_KEXDH_INIT);
			m_SSHPacket.OutgoingPacket.PutBignum(m_e);
			send = m_SSHPacket.Send();
			SendPacket(ref send);
			send = null;
			DumpDebug("KexInit:end\r\n");
		}
		
		/// <summary>
		/// Handles the server's Diffie-Hellman reply. It checks the host key fingerprint, computes
		/// the shared secret K and the exchange hash H, verifies the server's signature over H,
		/// derives the six keys into the pending cipher and MAC objects, and sends NEWKEYS.
		/// </summary>
		private void KexReply()
		{
			byte[] pubkeydata;		/* server host key */
			byte[] signature;		/* sig returned by signing data */
			BigNum f;				/* server public DH value */

			DumpDebug("KexReply:start\r\n");
			int len = (int)m_SSHPacket.IncomingPacket.GetInt();
			pubkeydata = m_SSHPacket.IncomingPacket.GetBytes(len);
			byte[] AreWeHappy = CheckHostKey(ref pubkeydata);
			bool isrsa = false;
			try
			{
				Buffer xxx = new Buffer();
				xxx.Append(ref pubkeydata);
				string keystype = xxx.GetString();
				if (keystype == "ssh-rsa")
				{
					isrsa = true;
				}
			}
			catch (Exception e)
			{
			}
			// The fingerprint is MD5 of the whole host key blob. The handler also receives the
			// blob in base64 and whether its type is ssh-rsa.
			if (!FireFingerPrintEvent(ref AreWeHappy, System.Convert.ToBase64String(pubkeydata), isrsa))
			{
				m_LastException = new Exceptions.SSH.ProtocolException("Server key fingerprint mismatch!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			AreWeHappy = null;

			f = m_SSHPacket.IncomingPacket.GetBignum();

			len = (int)m_SSHPacket.IncomingPacket.GetInt();
			signature = m_SSHPacket.IncomingPacket.GetBytes(len);

			// FindK works in place on a copy of f, so f itself stays available for the hash input.
			m_K = f.Copy();
			m_DH.FindK(ref m_K);

			m_HashBufferCopy.PutInt(pubkeydata.Length);
			m_HashBufferCopy.Append(ref pubkeydata);
			m_HashBufferCopy.PutBignum(m_e);
			m_HashBufferCopy.PutBignum(f);
			m_HashBufferCopy.PutBignum(m_K);

			// H hashes both identifications, both KEXINITs, the host key blob, e, f and K. The
			// first H becomes the session ID and stays fixed for later exchanges.
			byte[] hash = this.CalcSHA(m_HashBufferCopy);
			if (m_SessionID == null) {
				m_SessionID = hash;
			}

			if  (((SSH2Packet)m_SSHPacket).m_KEX == null)
			{
				m_LastException = new Exceptions.SSH.InvalidSettingException("Key exchange algorithm not selected.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			try
			{
				SSH2Kex kex = ((SSH2Packet)m_SSHPacket).m_KEX;
				Buffer xxx = new Buffer();
				xxx.Append(ref pubkeydata);
				if (!kex.FromSSHBlob(ref xxx))
				{
					throw new Exceptions.SSH.ProtocolException("Server signature invalid.");
				}
				if (!kex.Verify(ref hash, ref signature))
				{
					throw new Exceptions.SSH.ProtocolException("Server signature does not match.");
				}
			}
			catch (Exception e)
			{
				// Any error while parsing the key or checking the signature is reported as the
				// same signature mismatch.
				throw new Exceptions.SSH.ProtocolException("Server signature does not match.");
			}

			SSH2Packet kex2 = (SSH2Packet)m_SSHPacket;
			// Letters 'C' and 'D' give the client-to-server and server-to-client cipher keys, 'A'
			// and 'B' the matching IVs, and 'E' and 'F' the MAC keys. Each is cut to the length
			// the algorithm needs after a length check.
			byte[] Key = DeriveKey(ref hash, ref m_SessionID, 'C');
			if (kex2.m_newCScipher.KeyLen > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("CScipher derived key too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			byte[] key = new byte[kex2.m_newCScipher.KeyLen];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newCScipher.SetKey(key);

			Key = DeriveKey(ref hash, ref m_SessionID, 'D');
			if (kex2.m_newSCcipher.KeyLen > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("SCcipher derived key too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			key = new byte[kex2.m_newSCcipher.KeyLen];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newSCcipher.SetKey(key);

			Key = DeriveKey(ref hash, ref m_SessionID, 'A');
			if (kex2.m_newCScipher.BlockSize > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("CScipher derived iv too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			key = new byte[kex2.m_newCScipher.BlockSize];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newCScipher.SetIV(key);

			Key = DeriveKey(ref hash, ref m_SessionID, 'B');
			if (kex2.m_newSCcipher.BlockSize > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("SCcipher derived iv too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			key = new byte[kex2.m_newSCcipher.BlockSize];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newSCcipher.SetIV(key);

			Key = DeriveKey(ref hash, ref m_SessionID, 'E');
			if (kex2.m_newCSmac.KeyLen > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("CScipher derived mac too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			key = new byte[kex2.m_newCSmac.KeyLen];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newCSmac.SetKey(key);

			Key = DeriveKey(ref hash, ref m_SessionID, 'F');
			if (kex2.m_newSCmac.KeyLen > Key.Length)
			{
				m_LastException = new Exceptions.SSH.ProtocolException("SCcipher derived mac too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			key = new byte[kex2.m_newSCmac.KeyLen];
			System.Array.Copy(Key, 0, key, 0, key.Length);
			kex2.m_newSCmac.SetKey(key);

			m_SSHPacket.Start(SSH2_MSG_NEWKEYS);
			byte[] send = m_SSHPacket.Send();
			SendPacket(ref send);
			send = null;
			DumpDebug("KexInit:end\r\n");
		}


		/// <summary>
		/// SHA-1 over a slice of an array; the result is always 20 bytes.
		/// </summary>
		internal static byte[] CalcSHA(ref byte[] buf, int offset, int count)
		{
			System.Security.Cryptography.SHA1CryptoServiceProvider s = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			return (s.ComputeHash(buf, offset, count));
		}

		internal static byte[] CalcSHA(ref byte[] buf)
		{
			return (CalcSHA(ref buf, 0, buf.Length));
		}

		/// <summary>
		/// Reads the buffer's content with GetBytes and hashes it.
		/// </summary>
		internal byte[] CalcSHA(Buffer buf)
		{
			byte[] buf2 = buf.GetBytes(buf.Length);
			return (CalcSHA(ref buf2));
		}

		/// <summary>
		/// Builds 40 key bytes: SHA-1 of K, H, the letter and the session ID gives 20 bytes, and
		/// SHA-1 of K, H and those 20 bytes gives 20 more. This is enough for a 32-byte AES-256
		/// key.
		/// </summary>
		private byte[] DeriveKey(ref byte[] hash, ref byte[] sessid, int id)
		{
			byte[] b;
			Buffer buf = new Buffer();
			buf.PutBignum(m_K);
			buf.Append(ref hash);
			buf.Append((byte)id);
			buf.Append(ref sessid);
			b = CalcSHA(buf);
			buf.Clear();
			buf.PutBignum(m_K);
			buf.Append(ref hash);
			buf.Append(ref b, 0, 20);
			byte[] c = CalcSHA(buf);
			byte[] key = new byte[b.Length + c.Length];
			System.Array.Copy(b, 0, key, 0, b.Length);
			System.Array.Copy(c, 0, key, b.Length, c.Length);

			return (key);
		}

		/// <summary>
		/// Runs on the server's NEWKEYS; this side's NEWKEYS was sent by KexReply. The pending
		/// ciphers and MACs become active before CipherActive is set, so every later packet uses
		/// the new keys.
		/// </summary>
		private void NewKeys()
		{
			/* set the working ciphers */
			DumpDebug("NewKeys:start\r\n");
			SSH2Packet sshkt = (SSH2Packet)m_SSHPacket;
			sshkt.m_CScipher = sshkt.m_newCScipher;
			sshkt.m_newCScipher = null;
			sshkt.m_SCcipher = sshkt.m_newSCcipher;
			sshkt.m_newSCcipher = null;
			sshkt.m_CSmac = sshkt.m_newCSmac;
			sshkt.m_newCSmac = null;
			sshkt.m_SCmac = sshkt.m_newSCmac;
			sshkt.m_newSCmac = null;

			if (!FireCryptoInformationEvent("SSH2", m_RemoteIdentification, sshkt.m_SCcipher.Name, sshkt.m_CScipher.Name, sshkt.m_KEX.Name))
			{
				Disconnect(true);
				return;
			}
			
			sshkt.CipherActive = true;

			// The ssh-userauth service request follows only the first exchange; its SERVICE_ACCEPT
			// reply starts SendAuth.
			if (m_FirstKex)
			{
				m_SSHPacket.Start(SSH2_MSG_SERVICE_REQUEST);
				m_SSHPacket.OutgoingPacket.PutString("ssh-userauth");
				byte[] data = m_SSHPacket.Send();
				SendPacket(ref data);
				data = null;
			}
			m_FirstKex = false;
			DumpDebug("NewKeys:end\r\n");
		}

		/// <summary>
		/// Answers PK_OK by sending the real publickey request, with the flag set to 1 and a
		/// signature. The key type the server echoes must match the local key. Any error counts as
		/// an authentication failure, so the next method is tried.
		/// </summary>
		private void SendPrivSignature()
		{
			try
			{
				string keyType = m_SSHPacket.IncomingPacket.GetString();
				if (keyType != m_Key.m_Key.Name)
				{
					throw new Exceptions.SSH.ProtocolException("Unable to send private signature.");
				}
				int blobLen = (int)m_SSHPacket.IncomingPacket.GetInt();
				byte[] blob = m_SSHPacket.IncomingPacket.GetBytes(blobLen);
				Buffer fromIncomingPacket = new Buffer();
				fromIncomingPacket.Append(ref blob, 0, blobLen);
				Buffer sigData = new Buffer();
				m_SSHPacket.Start(SSH2_MSG_USERAUTH_REQUEST);
				m_SSHPacket.OutgoingPacket.PutString(m_Login);
				m_SSHPacket.OutgoingPacket.PutString("ssh-connection");
				m_SSHPacket.OutgoingPacket.PutString("publickey");
				m_SSHPacket.OutgoingPacket.PutByte(1);
				m_SSHPacket.OutgoingPacket.PutString(m_Key.m_Key.Name);
				// The signed data begins with the session ID as a string (length 20 and 20 bytes),
				// followed by the same request fields as the packet, including the public key
				// blob.
				sigData.PutInt(20);
				sigData.Append(ref m_SessionID, 0, 20);
				sigData.PutByte(SSH2_MSG_USERAUTH_REQUEST);
				sigData.PutString(m_Login);
				sigData.PutString("ssh-connection");
				sigData.PutString("publickey");
				sigData.PutByte(1);
				sigData.PutString(m_Key.m_Key.Name);
				Buffer SSHBlob = m_Key.m_Key.ToSSHBlob();
				m_SSHPacket.OutgoingPacket.PutInt(SSHBlob.Length);
				m_SSHPacket.OutgoingPacket.Append(ref SSHBlob.buff, SSHBlob.start, SSHBlob.length);
				sigData.PutInt(SSHBlob.Length);
				sigData.Append(ref SSHBlob.buff, SSHBlob.start, SSHBlob.length);
				byte[] sign = m_Key.m_Key.Sign(ref sigData.buff, 0, sigData.Length);
				m_SSHPacket.OutgoingPacket.PutInt(sign.Length);
				m_SSHPacket.OutgoingPacket.Append(ref sign, 0, sign.Length);
				byte[] SendBuffer = m_SSHPacket.Send();
				SendPacket(ref SendBuffer);
				SendBuffer = null;
			}
			catch (Exception e)
			{
				CheckUserAuth(SSH2_MSG_USERAUTH_FAILURE);
			}
		}

		/// <summary>
		/// Reads the prompt block's name, instruction and language, then answers each prompt with
		/// the next line of m_Passwrd. When no line is left, the remaining bytes are sent as one
		/// length-prefixed string.
		/// </summary>
		private void SendKeyboardAuthResponse()
		{
			string someString;
			someString = m_SSHPacket.IncomingPacket.GetString();
			someString = m_SSHPacket.IncomingPacket.GetString();
			someString = m_SSHPacket.IncomingPacket.GetString();
			long MaxValue = m_SSHPacket.IncomingPacket.GetInt();
			m_SSHPacket.Start(SSH2_MSG_USERAUTH_INFO_RESPONSE);
			m_SSHPacket.OutgoingPacket.PutInt(MaxValue);
			for (int index = 0; index < MaxValue; index++)
			{
				someString = m_SSHPacket.IncomingPacket.GetString();
				m_SSHPacket.IncomingPacket.GetByte();
				someString = m_Passwrd.GetNextLine();
				if (someString != null)
				{
					m_SSHPacket.OutgoingPacket.PutString(someString);
				}
				else
				{
					m_SSHPacket.OutgoingPacket.PutInt(m_Passwrd.Length);
					for (int byteIndex = 0; byteIndex < m_Passwrd.Length; byteIndex++)
					{
						m_SSHPacket.OutgoingPacket.PutByte(m_Passwrd.buff[m_Passwrd.start + byteIndex]);
					}
				}
			}
			byte[] data = m_SSHPacket.Send();
			SendPacket(ref data);
			data = null;
		}

		/// <summary>
		/// Tries one method per call, in the order none, publickey probe, password,
		/// keyboard-interactive, clearing each flag as it is used. When no flag is left it reports
		/// a final failure through CheckUserAuth.
		/// </summary>
		private void SendAuth()
		{
			DumpDebug("SendAuth:start\r\n");
			m_SSHPacket.Start(SSH2_MSG_USERAUTH_REQUEST);
			m_SSHPacket.OutgoingPacket.PutString(m_Login);
			m_SSHPacket.OutgoingPacket.PutString("ssh-connection");
			if (m_CanNone)
			{
				m_CanNone = false;
				DumpDebug("SendAuth:trying 'none'\r\n");
				m_SSHPacket.OutgoingPacket.PutString("none");
			}
			else if (m_CanPubKey)
			{
				m_IsPubKeyAuth = true;
				m_CanPubKey = false;
				DumpDebug("SendAuth:trying pubkey\r\n");
				m_SSHPacket.OutgoingPacket.PutString("publickey");
				// Flag 0 makes this a probe without a signature; a PK_OK reply leads to
				// SendPrivSignature.
				m_SSHPacket.OutgoingPacket.PutByte(0);
                m_SSHPacket.OutgoingPacket.PutString(m_Key.m_Key.Name);
				Buffer buf = m_Key.m_Key.ToSSHBlob();
				m_SSHPacket.OutgoingPacket.PutInt(buf.Length);
				m_SSHPacket.OutgoingPacket.Append(ref buf.buff, buf.start, buf.length);
				buf = null;
			}
			else if (m_CanPass)
			{
				m_CanPass = false;
				DumpDebug("SendAuth:trying password\r\n");
				m_SSHPacket.OutgoingPacket.PutString("password");
				m_SSHPacket.OutgoingPacket.PutByte(0);
				m_SSHPacket.OutgoingPacket.PutString(m_Password);
			}
			else if (m_CanKeyboardInteractive)
			{
				m_IsPubKeyAuth = false;
				m_CanKeyboardInteractive = false;
				m_Passwrd.Clear();
				m_Passwrd.Append(m_Password);
				m_Passwrd.Append((byte)0);
				m_SSHPacket.OutgoingPacket.PutString("keyboard-interactive");
				m_SSHPacket.OutgoingPacket.PutString("");
				m_SSHPacket.OutgoingPacket.PutString("");
			}
			else
			{
				CheckUserAuth(SSH2_MSG_USERAUTH_FAILURE);
				return;
			}

			byte[] sendbytes = m_SSHPacket.Send();
			SendPacket(ref sendbytes);
			sendbytes = null;
			DumpDebug("SendAuth:end\r\n");
		}

		/// <summary>
		/// On success, opens the channel. Banner text goes into PlainInbuf. On failure, the method
		/// list from the first reply is parsed once, and the next allowed method is tried until
		/// none is left.
		/// </summary>
		private void CheckUserAuth(int type)
		{
			DumpDebug("CheckUserAuth:start\r\n");
			switch (type)
			{
			case SSH2_MSG_USERAUTH_SUCCESS:
				m_SSHPacket.Start(SSH2_MSG_CHANNEL_OPEN);
				if (m_ForwardHost.Length > 0)
				{
					m_SSHPacket.OutgoingPacket.PutString ("direct-tcpip");
					// Forwarding opens a direct-tcpip channel with local channel 1, the target
					// host and port, and an originator of "port-forwarding" with port 0; otherwise
					// a session channel with local channel 0.
					m_SSHPacket.OutgoingPacket.PutInt(1);
					m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE);
					m_SSHPacket.OutgoingPacket.PutInt(LOCALMAXPACKET);
					m_SSHPacket.OutgoingPacket.PutString(m_ForwardHost);
					m_SSHPacket.OutgoingPacket.PutInt(m_ForwardPort);
					m_SSHPacket.OutgoingPacket.PutString ("port-forwarding");
					m_SSHPacket.OutgoingPacket.PutInt(0);
				}
				else
				{
					m_SSHPacket.OutgoingPacket.PutString ("session");
					m_SSHPacket.OutgoingPacket.PutInt(0);
					m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE);
					m_SSHPacket.OutgoingPacket.PutInt(LOCALMAXPACKET);
				}

				byte[] data = m_SSHPacket.Send();
				SendPacket(ref data);
				data = null;
				break;

			case SSH2_MSG_USERAUTH_BANNER:
				{
					string rrr = m_SSHPacket.IncomingPacket.GetString();
					PlainInbuf.Append(rrr);
				}
				break;

			default:
				try
				{
					// The method list is read only on the first failure, since m_authserviceloop
					// then becomes 1. For example, "publickey,password" with
					// Authentications.Password sets only m_CanPass, and a second failure then ends
					// in AuthorizationException.
					if (m_authserviceloop == 0)
					{
						string mypacket = "," + m_SSHPacket.IncomingPacket.GetString();
						if (mypacket.IndexOf("password") >= 0)
						{
							if (m_Authentication == Authentications.Both || m_Authentication == Authentications.Password)
							{
								m_CanPass = true;
							}
						}
						if (mypacket.IndexOf("keyboard-interactive") >= 0)
						{
							if (m_Authentication == Authentications.Both || m_Authentication == Authentications.Password)
							{
	    						m_CanKeyboardInteractive = true;
							}
						}
						if (mypacket.IndexOf("publickey") >= 0)
						{
							if (m_Authentication == Authentications.Both || m_Authentication == Authentications.PubKey)
							{
    							m_CanPubKey = true;
							}
						}
					}
					m_authserviceloop = 1;
					if (m_CanPass || m_CanNone || m_CanPubKey || m_CanKeyboardInteractive)
					{
						SendAuth();
						return;
					}
				}
				catch (Exception e)
				{
				}

				m_LastException = new Exceptions.SSH.AuthorizationException("Authentication with the server failed.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw m_LastException;
			}
			DumpDebug("CheckUserAuth:end\r\n");
		}

        /// <summary>
        /// Handles the open confirmation: the first int is this side's channel and is skipped, then
        /// the server's channel number, window and maximum packet are stored. It then either
        /// requests a pseudo terminal or starts the shell directly.
        /// </summary>
        private void SendChanRequest()
        {
            DumpDebug("SendChanRequest:start\r\n");
            
            m_SSHPacket.IncomingPacket.GetInt();
            m_RemoteChan = (int)m_SSHPacket.IncomingPacket.GetInt();
            m_RemoteWindowSize = (int)m_SSHPacket.IncomingPacket.GetInt();
            m_RemoteMaxPacket = (int)m_SSHPacket.IncomingPacket.GetInt();
            
            if (m_Command.Length > 0 || m_ForwardHost.Length > 0 || !m_AllocatePty)
            {
                if (m_ForwardHost.Length > 0)
                {
                    // Moving to ChanOpening first makes StartShell finish at once, so no shell
                    // request is sent for a forwarding channel.
                    SetState(ExtendedStates.ChanOpening);	/* fake channel for forwarding */
                }

                StartShell();
            }
            else
            {
                m_SSHPacket.Start(SSH2_MSG_CHANNEL_REQUEST);
                m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
                m_SSHPacket.OutgoingPacket.PutString("pty-req");
                m_SSHPacket.OutgoingPacket.PutByte(1);
                m_SSHPacket.OutgoingPacket.PutString(m_TerminalType);
                m_SSHPacket.OutgoingPacket.PutInt(m_Columns);
                m_SSHPacket.OutgoingPacket.PutInt(m_Rows);
                m_SSHPacket.OutgoingPacket.PutInt(0);
                m_SSHPacket.OutgoingPacket.PutInt(0);
                // Terminal modes are sent as one string: 128 and 129, each with 38400, and then 0
                // ends the list, 11 bytes in all.
                Buffer key_tq = new Buffer();
                key_tq.PutByte(128); key_tq.PutInt(38400);
                key_tq.PutByte(129); key_tq.PutInt(38400);
                key_tq.PutByte(0);
                m_SSHPacket.OutgoingPacket.PutInt(key_tq.Length);
                m_SSHPacket.OutgoingPacket.Append(ref key_tq.buff, 0, key_tq.Length);
                byte[] data = m_SSHPacket.Send();
                SendPacket(ref data);
                data = null;
            }
            DumpDebug("SendChanRequest:end\r\n");
        }

        /// <summary>
        /// Called once per CHANNEL_SUCCESS. From Handshaking it sends the exec or shell request
        /// with want-reply and moves to ChanOpening. The next success, in ChanOpening, marks the
        /// channel open and releases the connecting caller.
        /// </summary>
        private void StartShell()
        {
            DumpDebug("StartShell:start\r\n");
            switch (m_State)
            {
                case ExtendedStates.Handshaking:
                case ExtendedStates.ChanNegotiating:
                    m_SSHPacket.Start(SSH2_MSG_CHANNEL_REQUEST);
                    m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
                    if (m_Command.Length > 0)
                    {
                        m_SSHPacket.OutgoingPacket.PutString("exec");
                    }
                    else
                    {
                        m_SSHPacket.OutgoingPacket.PutString("shell");
                    }
                    m_SSHPacket.OutgoingPacket.PutByte(1);
                    if (m_Command.Length > 0)
                    {
                        m_SSHPacket.OutgoingPacket.PutString(m_Command);
                    }
                    SetState(ExtendedStates.ChanOpening);
                    byte[] send = m_SSHPacket.Send();
                    SendPacket(ref send);
                    send = null;
                    break;

                case ExtendedStates.ChanOpening:
                    /* shell started, we are connected */
                    SetState(ExtendedStates.ChanOpened);
                    FireConnectedEvent(null);
                    if (m_Done != null)
                    {
                        m_Done.Set();
                    }
                    break;

                case ExtendedStates.Connected:
                case ExtendedStates.ChanOpened:
                case ExtendedStates.ChanClosed:
                default:
                    break;
            }
            DumpDebug("StartShell:end\r\n");
        }

        /// <summary>
        /// Adds the server's window increment. In non-blocking mode, queued data is flushed right
        /// away; in blocking mode the Send loop picks up the new window itself.
        /// </summary>
        private void AdjustWindowSize()
        {
            DumpDebug("AdjustWindowsSize:start\r\n");
            try
            {
                m_SSHPacket.IncomingPacket.GetInt();
                m_RemoteWindowSize += (int)m_SSHPacket.IncomingPacket.GetInt();
                if (m_OutBuffer.Length > 0)
                {
                    if (!m_Blocking)
                    {
                        Send();
                    }
                }
            }
            catch (Exception e)
            {
                if (m_Done != null)
                {
                    m_Done.Set();
                }
                throw e;
            }
            DumpDebug("AdjustWindowSize:end\r\n");
        }

        /// <summary>
        /// exit-status and exit-signal are stored. Any other request gets CHANNEL_FAILURE when it
        /// asks for a reply.
        /// </summary>
        private void ReceiveChannelRequest()
        {
            DumpDebug("ReceiveChannelRequest:start\r\n");
            byte type = 0;
            m_SSHPacket.IncomingPacket.GetInt();
            string request = m_SSHPacket.IncomingPacket.GetString();
            if (request == "exit-status")
            {
                type = m_SSHPacket.IncomingPacket.GetByte();
                m_ExitStatus = (int)m_SSHPacket.IncomingPacket.GetInt();
            }
            else if (request == "exit-signal")
            {
                type = m_SSHPacket.IncomingPacket.GetByte();
                // The exit signal is built as "name 1|0 message", where 1 means the core-dumped
                // flag was set, and the text is taken back out as one line.
                Buffer tmpbuf = new Buffer();
                string str = m_SSHPacket.IncomingPacket.GetString();
                if (str.Length > 0)
                {
                    tmpbuf.Append(str);
                }
                tmpbuf.Append(" ");
                if (m_SSHPacket.IncomingPacket.GetByte() != 0)
                {
                    tmpbuf.Append("1 ");
                }
                else
                {
                    tmpbuf.Append("0 ");
                }
                str = m_SSHPacket.IncomingPacket.GetString();
                if (str.Length > 0)
                {
                    tmpbuf.Append(str);
                }
                tmpbuf.Append("\r\n");
                m_ExitSignal = tmpbuf.GetNextLine();
            }
            else
            {
                type = m_SSHPacket.IncomingPacket.GetByte();
                if (type != 0)
                {
                    m_SSHPacket.Start(SSH2_MSG_CHANNEL_FAILURE);
                    m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
                    byte[] send = m_SSHPacket.Send();
                    SendPacket(ref send);
                    send = null;
                }
            }
            DumpDebug("ReceiveChannelRequest:end\r\n");
        }

        /// <summary>
        /// Reads channel data or extended data into PlainInbuf and keeps the local window topped
        /// up. Stderr extended data is merged only when m_ShowDebugMessages is true; other extended
        /// types are dropped.
        /// </summary>
        private void ReceiveChannelData(bool extended)
        {
            DumpDebug("ReceiveChannelData:start\r\n");
            int len;
            byte[] Data;
            m_SSHPacket.IncomingPacket.GetInt();
            if (extended)
            {
                int extended_message_type = (int)m_SSHPacket.IncomingPacket.GetInt();
                if (extended_message_type == SSH2_EXTENDED_DATA_STDERR)
                {
                    if (m_ShowDebugMessages)
                    {
                        extended = false;
                    }
                }
            }
            len = (int)m_SSHPacket.IncomingPacket.GetInt();
            Data = m_SSHPacket.IncomingPacket.GetBytes(len);
            // Dropped data still counts against the window. For example, 40000 bytes leave 25535,
            // which is below 32768, so an adjust of 40000 is sent and the window is back at 65535.
            m_LocalWindowSize -= len;
            byte[] windsiz;
            if (m_LocalWindowSize < LOCALMAXPACKET)
            {
                m_SSHPacket.Start(SSH2_MSG_CHANNEL_WINDOW_ADJUST);
                m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
                m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE - m_LocalWindowSize);
                m_LocalWindowSize = LOCALWINDOWSIZE;
                windsiz = m_SSHPacket.Send();
                SendPacket(ref windsiz);
                windsiz = null;
            }
            if (!extended)
            {
                PlainInbuf.Append(ref Data);
                if (m_Done != null)
                {
                    m_Done.Set();
                }
                if (m_WaitforDone != null)
                {
                    m_WaitforDone.Set();
                }
            }
            string Text = new string(System.Text.Encoding.ASCII.GetChars(Data));
            DumpDebug("ReceiveChannelData::received " + Text);
            DumpDebug("ReceiveChannelData:end\r\n");
        }

        #region Events

        internal delegate void ConnectedDelegate(object Sender, ConnectedArgs Args);
		internal delegate void DisconnectedDelegate(object Sender, EventArgs Args);
		internal delegate void DataReceivedDelegate(object Sender, DataReceivedArgs Args);
		internal delegate void FingerPrintDelegate(object Sender, FingerPrintArgs Args);
		internal delegate void StateChangedDelegate(object Sender, StateChangedArgs Args);
		internal delegate void PromptReceivedDelegate(object Sender, EventArgs Args);
		internal delegate void CryptoInformationDelegate(object Sender, CryptoInformationArgs Args);

		internal event ConnectedDelegate ConnectedEvent;
		/// <summary>
		/// Raises Connected with the error, or with null on success. Unlike the other Fire methods,
		/// it does not catch exceptions thrown by the handler.
		/// </summary>
		internal void FireConnectedEvent(Exception e)
		{
			if (ConnectedEvent != null)
			{
				ConnectedArgs args = new ConnectedArgs(e);
				ConnectedEvent(this, args);
			}
		}

		internal event DisconnectedDelegate DisconnectedEvent;
		/// <summary>
		/// Stops the timer and wakes any pending Waitfor with a SocketException before raising
		/// Disconnected. A handler exception releases m_Done and is rethrown.
		/// </summary>
		internal void FireDisconnectedEvent()
		{
			try
			{
				if (m_Timer != null)
				{
					m_Timer.Change(-1, -1);
					m_Timer.Dispose();
					m_Timer = null;
				}
				if (m_WaitforDone != null)
				{
					m_LastException = new SocketException(10054);
					m_WaitforDone.Set();
				}
			}
			catch (Exception e)
			{
			}
			if (DisconnectedEvent != null)
			{
				EventArgs args = new EventArgs();
				try
				{
					DisconnectedEvent(this, args);
				}
				catch(Exception e)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw e;
				}
			}
		}

		internal event DataReceivedDelegate DataReceivedEvent;
		
		
		/// <summary>
		/// Plain byte search over source from sourceoffset up to the exclusive end sourceend. It
		/// returns the absolute index of the first full match or -1, so "ab$ " searched for "$ "
		/// gives 2. Both increment branches step by one.
		/// </summary>
		private int IndexOf(ref byte[] source, int sourceoffset, int sourceend, ref byte[] pattern, int patternoffset)
		{
			int sourcePosition, patternPosition;

			/* for all characters in source */
		    while (sourceoffset < sourceend)
			{
				/* next source position */
			    sourcePosition = sourceoffset;
				/* beginning of pattern */
			    patternPosition = patternoffset;

				/* pattern matching while characters equal and not end of either pattern or source */
			    while (patternPosition < pattern.Length && sourcePosition < sourceend && source[sourcePosition] == pattern[patternPosition])
			    {
				    sourcePosition++;
				    patternPosition++;
			    }

				/* if end of pattern, then we've found it */
			    if (patternPosition == pattern.Length)
			    {
				    return (sourceoffset);
			    }

				/* move source offset over one */
			    if (sourcePosition == sourceoffset)
			    {
				    sourceoffset++;
			    }
			    else
				    sourceoffset++;
			}

		    return (-1);
		}

		/// <summary>
		/// When a prompt is set and no Waitfor is active, the buffer's length field is shortened to
		/// the match index before the handler runs, so the data event covers only text before the
		/// prompt; PromptReceived follows.
		/// </summary>
		internal void FireDataReceivedEvent()
		{
			bool PromptReceived = false;
			if (m_Prompt != null)
			{
				if (m_Prompt.Length != 0 && m_WaitforDone == null)
				{
					int index;
					if (m_Regex != null)
					{
						string daSomeText = new string(System.Text.Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
						Match mm = m_Regex.Match(daSomeText);
						if (mm.Success)
						{
							index = mm.Index;
						}
						else
						{
							index = -1;
						}
					}
					else
					{
						index = IndexOf(ref PlainInbuf.buff, PlainInbuf.start, PlainInbuf.length, ref m_Prompt, 0);
					}

					if (index >= 0)
					{
						// Data was received before the prompt. We should notify about this before
						// the prompt
						PlainInbuf.length = index;
						PromptReceived = true;
					}
				}
			}

			if (PlainInbuf.Length > 0)
			{
				if (DataReceivedEvent != null)
				{
					DataReceivedArgs args = new DataReceivedArgs(PlainInbuf.Length);
					try
					{
						DataReceivedEvent(this, args);
					}
					catch (Exception e)
					{
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw e;
					}
				}
			}

			if (PromptReceived)
			{
				FirePromptReceivedEvent();
			}
		}

		internal event FingerPrintDelegate FingerPrintEvent;
		/// <summary>
		/// Without a handler every key is accepted; otherwise the handler's Accept value decides,
		/// and a handler exception releases m_Done and is rethrown.
		/// </summary>
		internal bool FireFingerPrintEvent(ref byte[] FingerPrint, string Key, bool isRsa)
		{
			if (FingerPrintEvent != null)
			{
				FingerPrintArgs args = new FingerPrintArgs(ref FingerPrint, Key, isRsa);
				try
				{
					FingerPrintEvent(this, args);
				}
				catch (Exception e)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw e;
				}
				return (args.Accept);
			}
			return (true);
		}

		internal event StateChangedDelegate StateChangedEvent;
		internal void FireStateChangedEvent(States NewState, States OldState)
		{
			if (StateChangedEvent != null)
			{
				StateChangedArgs args = new StateChangedArgs(NewState, OldState);
				try
				{
					StateChangedEvent(this, args);
				}
				catch (Exception e)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw e;
				}
			}
		}
		
		internal event PromptReceivedDelegate PromptReceivedEvent;
		internal void FirePromptReceivedEvent()
		{
			if (PromptReceivedEvent != null)
			{
				EventArgs args = new EventArgs();
				PromptReceivedEvent(this, args);
			}
		}

		internal event CryptoInformationDelegate CryptoInformationEvent;
		/// <summary>
		/// Lets a handler veto the negotiated ciphers; with no handler the session always goes on.
		/// </summary>
		internal bool FireCryptoInformationEvent(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys)
		{
			if (CryptoInformationEvent != null)
			{
				CryptoInformationArgs args = new CryptoInformationArgs(Protocol, RemoteName, SCcipher, CScipher, Keys);
				try
				{
					CryptoInformationEvent(this, args);
				}
				catch (Exception e)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw e;
				}
				return (args.Accept);
			}

			return (true);
		}
		#endregion

		//
		// Resize Window
		//
		internal void SResize(int row, int col)
		{
			try
			{
				switch (m_Protocol)
				{
					case SupportedProtocols.Raw:
					case SupportedProtocols.Telnet:
						byte[] msg = new byte[9];
						msg[0] = (byte)255;
						msg[1] = (byte)250;
						msg[2] = (byte)TELOPT_NAWS;
						msg[3] = (byte)(col / 0x100);
						msg[4] = (byte)(col % 0x100);
						msg[5] = (byte)(row / 0x100);
						msg[6] = (byte)(row % 0x100);
						msg[7] = (byte)255;
						msg[8] = (byte)240;
						Send(ref msg);
						break;

					case SupportedProtocols.SSH1:
						SSH1_Size(row, col);
						break;

					case SupportedProtocols.SSH2:
					case SupportedProtocols.SSHAuto:
						SSH2_Size(row, col);
						break;
				}
			}
			catch (Exception e)
			{
			}
		}
		internal static string ComponentName = "GarmetoSSH.NET";
		internal static string ComponentVersion = "1.0.0.0";

		//
		// SSH1 window size change request
		//
		private void SSH1_Size(int row, int col)
		{
			// clear buffer
			m_OutBuffer.Clear();
			try
			{
				m_SSHPacket.Start(SSH_CMSG_WINDOW_SIZE);
				m_SSHPacket.OutgoingPacket.PutInt(row);
				m_SSHPacket.OutgoingPacket.PutInt(col);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.PutInt(0);

				m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.length);
				byte[] data = m_SSHPacket.Send();
				SendPacket(ref data);
				data = null;
			}
			catch (Exception e)
			{
			}
		}

		//
		// SSH2 window size change req... "window-change"
		//
		private void SSH2_Size(int row, int col)
		{
			//clear buffer
			m_OutBuffer.Clear();
			try
			{
				m_SSHPacket.Start(SSH2_MSG_CHANNEL_REQUEST);
				m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
				// want-reply is 0, so no CHANNEL_SUCCESS comes back to disturb StartShell; note
				// that columns come before rows, the reverse of SSH1.
				m_SSHPacket.OutgoingPacket.PutString("window-change");
				m_SSHPacket.OutgoingPacket.PutByte(0);
				m_SSHPacket.OutgoingPacket.PutInt(col);
				m_SSHPacket.OutgoingPacket.PutInt(row);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.PutInt(0);

				m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.length);
				byte[] data = m_SSHPacket.Send();
				SendPacket(ref data);
				data = null;
			}
			catch (Exception e)
			{
			}
		}

		//
		// Internal members (thread & synch stuff)
		//
		private bool m_Die = false;	/* When TRUE the connection is closed after the current packet */
		/// <summary>
		/// The first exchange hash; it keys the derivations in DeriveKey and prefixes the publickey
		/// signature data.
		/// </summary>
		private byte[] m_SessionID = null;
		private ProxySocket m_Socket = null;

		private SSHPacket m_SSHPacket = null;			/* Buffer to store packet until decryption */
		internal Util.Buffer PlainInbuf = new Buffer();		/* Buffer to store packet received */
		/// <summary>
		/// Raw socket bytes waiting to be framed into SSH packets; PlainInbuf holds the application
		/// data taken out of them.
		/// </summary>
		private Util.Buffer CipherInbuf = new Buffer();		/* Buffer to store packet received */

		/// <summary>
		/// Shared by every receive. Only one receive is outstanding at a time because each callback
		/// re-arms only after it has processed the bytes.
		/// </summary>
		private byte[] recbuff = new byte[32768];			/* io */
		//
		// Protocol state var
		//
		private ExtendedStates m_State = ExtendedStates.Disconnected;		/* SSH client state (Disconnected, Connecting, etc) */
		private States m_LastState = States.Disconnected;		/* SSH client state (Disconnected, Connecting, etc) */

		/// <summary>
		/// m_HashBuffer keeps the two identification lines; m_HashBufferCopy is rebuilt from it for
		/// each key exchange and then extended with the KEXINITs and DH values.
		/// </summary>
		private Util.Buffer m_HashBuffer = null;
		private Util.Buffer m_HashBufferCopy = null;
		//
		// DiffieHellman vars
		//
		private Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography.DiffieHellman m_DH = null;
		/// <summary>
		/// m_e is this side's public DH value and m_K the shared secret; both feed the exchange
		/// hash and DeriveKey.
		/// </summary>
		private BigNum m_e;
		private BigNum m_K;
		//
		// synch vars
		//
		internal object m_SendSyncObject = new object();
		/// <summary>
		/// Counts BeginSend calls not yet completed, guarded by m_SendSyncObject; m_SendDone is set
		/// when it returns to zero.
		/// </summary>
		internal int m_SendCount = 0;
        internal IAsyncResult m_ConnectAsync;
        internal IAsyncResult m_ReceiveAsync;

		private Timer m_Timer = null;
		/// <summary>
		/// m_Done releases a blocked Connect or Receive, m_WaitforDone a blocked Waitfor, and
		/// m_SendDone a blocked SendPacket; callbacks and the timer set them.
		/// </summary>
		private AutoResetEvent m_Done = null;
		private AutoResetEvent m_WaitforDone = null;
		private AutoResetEvent m_SendDone = null;
		private Thread m_MainThread = null;
		private Thread m_ReceiveThread = null;
		//
		// For connection
		//
		private int m_RemoteChan;
		/// <summary>
		/// Hands errors from callbacks and the timer to the thread that waits on an event, which
		/// reads and rethrows it.
		/// </summary>
		private Exception m_LastException = null;
		private bool m_HmacBug = false;

		private int[] m_LocalTelopts;
		private int[] m_RemoteTelopts;

		//
		// SSH authentication preferences
		//
		internal bool m_CanNone = false;
		internal bool m_CanPass = false;
		internal bool m_CanPubKey = false;
		internal bool m_CanKeyboardInteractive = false;
		internal bool m_IsPubKeyAuth = false;

		/// <summary>
		/// 0 until the first authentication failure has been parsed; after that, the method list is
		/// no longer read.
		/// </summary>
		internal int m_authserviceloop = 0;

		internal enum Authentications
		{
			None = 0,
			Password = 1,
			PubKey = 2,
			Both = 3
		}

		/// <summary>
		/// Des, TripleDes and Blowfish equal the SSH1 cipher numbers, used both as bit positions in
		/// the server's cipher mask and as the cipher byte sent with the session key. Values above
		/// Blowfish exist only for SSH2.
		/// </summary>
		public enum EncryptionMethods
		{
			Auto = 0,
			Des = 2,
			TripleDes = 3,
			Blowfish = 6,
			Aes = 7,
			Aes128 = 8,
			Aes192 = 9,
			Aes256 = 10,
			None = 11
		}

		/// <summary>
		/// The numeric order matters: code compares states with &lt; and &gt;, for example
		/// everything below ChanOpened counts as still connecting.
		/// </summary>
		internal enum ExtendedStates
		{
			Disconnected = 0,
			Connecting = 1,
			ExchangingIdentification = 2,
			Handshaking = 3,
			ChanNegotiating = 4,
			ChanAuth = 5,
			ChanPty = 6,
			ChanOpening = 7,
			ChanOpened = 8,
			Connected = 9,
			ChanClosed = 10,
			Disconnecting = 11
		}

		public enum States
		{
			Disconnected = 0,
			Connecting = 1,
			Connected = 2,
			Disconnecting = 3
		}

		/// <summary>
		/// The order matters in Connect, where values below SSH2 (raw, Telnet and SSH1) start with
		/// a placeholder remote window.
		/// </summary>
		internal enum SupportedProtocols
		{
			Raw = 0,
			Telnet = 1,
			SSH1 = 2,
			SSH2 = 3,
			SSHAuto = 4
		}
	}
}
