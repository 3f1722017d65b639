/*
 * Runs one client session over Raw TCP, Telnet, SSH1 or SSH2 on a ProxySocket, driven by
 * asynchronous socket callbacks. Connect validates settings and starts BeginConnect. The connect
 * callback arms BeginReceive, and each receive callback advances the ExtendedStates handshake
 * (identification, key exchange, authentication, channel and pty setup), appends application data
 * to PlainInbuf and re-arms itself. Callers read PlainInbuf through Receive, ReceiveLine, Waitfor
 * or Execute, and write through Send, which frames m_OutBuffer within the remote window. Blocking
 * callers wait on AutoResetEvents that the callbacks and a one-second idle timer signal, and
 * errors reach them through m_LastException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using Garmeto.Net.Sockets;
using Garmeto.Util;
using Garmeto.Math;
using Garmeto.Security.Cryptography;
using Buffer = Garmeto.Util.Buffer;
using Keys = Garmeto.Security.Cryptography.Keys;

namespace Garmeto.Protocols
{
	/// <summary>
	/// Holds one session's settings and live state. Socket callbacks, the timer thread and caller
	/// threads all touch the same fields, coordinated by lock(this), m_SendSyncObject and the
	/// wake-up events.
	/// </summary>
	internal class SSH 
	{
		#region "Constants"
		/// <summary>
		/// SSH1 message numbers. The note after each constant names the payload fields of that
		/// message.
		/// </summary>
		const byte SSH_MSG_NONE						=	0;	// no message
		const byte SSH_MSG_DISCONNECT				=	1;	// cause (string)
		const byte SSH_SMSG_PUBLIC_KEY				=	2;	// ck,msk,srvkey,hostkey
		const byte SSH_CMSG_SESSION_KEY			=	3;	// key (BIGNUM)
		const byte SSH_CMSG_USER					=	4;	// user (string)
		const byte SSH_CMSG_AUTH_RHOSTS			=	5;	// user (string)
		const byte SSH_CMSG_AUTH_RSA				=	6;	// modulus (BIGNUM)
		const byte SSH_SMSG_AUTH_RSA_CHALLENGE		=	7;	// int (BIGNUM)
		const byte SSH_CMSG_AUTH_RSA_RESPONSE		=	8;	// int (BIGNUM)
		const byte SSH_CMSG_AUTH_PASSWORD			=	9;	// pass (string)
		const byte SSH_CMSG_REQUEST_PTY			=	10;	// TERM, tty modes
		const byte SSH_CMSG_WINDOW_SIZE			=	11;	// row,col,xpix,ypix
		const byte SSH_CMSG_EXEC_SHELL				=	12;	// 
		const byte SSH_CMSG_EXEC_CMD				=	13;	// cmd (string)
		const byte SSH_SMSG_SUCCESS				=	14;	// 
		const byte SSH_SMSG_FAILURE				=	15;	// 
		const byte SSH_CMSG_STDIN_DATA				=	16;	// len,data
		const byte SSH_SMSG_STDOUT_DATA			=	17;	// len,data
		const byte SSH_SMSG_STDERR_DATA			=	18;	// len,data
		const byte SSH_CMSG_EOF					=	19;	// 
		const byte SSH_SMSG_EXITSTATUS				=	20;	// status
		const byte SSH_MSG_CHANNEL_OPEN_CONFIRMATION	=	21;	// channel
		const byte SSH_MSG_CHANNEL_OPEN_FAILURE		=	22;	// channel
		const byte SSH_MSG_CHANNEL_DATA			=	23;	// channel,data
		const byte SSH_MSG_CHANNEL_CLOSE			=	24;	// channel
		const byte SSH_MSG_CHANNEL_CLOSE_CONFIRMATION	=	25;	// channel
		const byte SSH_MSG_PORT_OPEN				=	29;	// ready
		const byte SSH_MSG_DEBUG					=	36;	// ready
		/// <summary>
		/// SSH2 message numbers follow. SSH2_MSG_DISCONNECT shares the value 1 with
		/// SSH_MSG_DISCONNECT, so _Disconnect can start one packet type for either protocol
		/// version.
		/// </summary>
		const byte SSH2_MSG_DISCONNECT				=	1;
	
		const byte SSH2_MSG_IGNORE					=	2 ;
		const byte SSH2_MSG_UNIMPLEMENTED			=	3 ;
		const byte SSH2_MSG_DEBUG					=	4 ;
		const byte SSH2_MSG_SERVICE_REQUEST			=	5 ;
		const byte SSH2_MSG_SERVICE_ACCEPT			=	6 ;
		const byte SSH2_MSG_KEXINIT					=	20;
		const byte SSH2_MSG_NEWKEYS					=	21;
		const byte SSH2_MSG_KEXDH_INIT				=	30;
		const byte SSH2_MSG_KEXDH_REPLY				=	31;

		/// <summary>
		/// The group-exchange numbers reuse 30 and 31 from the fixed-group KEXDH messages.
		/// DoSsh2Packet matches only the KEXDH names.
		/// </summary>
		const byte SSH2_MSG_KEX_DH_GEX_REQUEST_OLD   = 30;
		const byte SSH2_MSG_KEX_DH_GEX_GROUP         = 31;
		const byte SSH2_MSG_KEX_DH_GEX_INIT          = 32;
		const byte SSH2_MSG_KEX_DH_GEX_REPLY         = 33;
		const byte SSH2_MSG_KEX_DH_GEX_REQUEST       = 34;

		const byte SSH2_MSG_USERAUTH_REQUEST		=	50;
		const byte SSH2_MSG_USERAUTH_FAILURE		=	51;
		const byte SSH2_MSG_USERAUTH_SUCCESS		=	52;
		const byte SSH2_MSG_USERAUTH_BANNER			=	53;
		/// <summary>
		/// Three names share 60, because the meaning depends on which authentication method is
		/// pending. DoSsh2Packet handles 60 in one case and uses m_IsPubKeyAuth to tell a
		/// public-key acceptance from a keyboard-interactive info request.
		/// </summary>
		const byte SSH2_MSG_USERAUTH_PK_OK			=	60;
		const byte SSH2_MSG_USERAUTH_PASSWD_CHANGEREQ	=	60;
		const byte SSH2_MSG_USERAUTH_INFO_REQUEST = 60;
		const byte SSH2_MSG_USERAUTH_INFO_RESPONSE = 61;

		const byte SSH2_MSG_GLOBAL_REQUEST          = 80;
		const byte SSH2_MSG_REQUEST_SUCCESS         = 81;
		const byte SSH2_MSG_REQUEST_FAILURE         = 82;
		const byte SSH2_MSG_CHANNEL_OPEN			=	90;
		const byte SSH2_MSG_CHANNEL_OPEN_CONFIRMATION	=	91;
		const byte SSH2_MSG_CHANNEL_OPEN_FAILURE	=	92;
		const byte SSH2_MSG_CHANNEL_WINDOW_ADJUST	=	93;
		const byte SSH2_MSG_CHANNEL_DATA			=	94;
		const byte SSH2_MSG_CHANNEL_EXTENDED_DATA	=	95;
		const byte SSH2_MSG_CHANNEL_EOF				=	96 ;
		const byte SSH2_MSG_CHANNEL_CLOSE			=	97 ;
		const byte SSH2_MSG_CHANNEL_REQUEST			=	98 ;
		const byte SSH2_MSG_CHANNEL_SUCCESS			=	99 ;
		const byte SSH2_MSG_CHANNEL_FAILURE			=	100;

		/// <summary>
		/// Disconnect reason codes. _Disconnect and the CHANNEL_EOF handler send
		/// SSH2_DISCONNECT_BY_APPLICATION.
		/// </summary>
		const byte SSH2_DISCONNECT_HOST_NOT_ALLOWED_TO_CONNECT    = 1;
		const byte SSH2_DISCONNECT_PROTOCOL_ERROR                 = 2;
		const byte SSH2_DISCONNECT_KEY_EXCHANGE_FAILED            = 3;
		const byte SSH2_DISCONNECT_HOST_AUTHENTICATION_FAILED     = 4;
		const byte SSH2_DISCONNECT_MAC_ERROR                      = 5;
		const byte SSH2_DISCONNECT_COMPRESSION_ERROR              = 6;
		const byte SSH2_DISCONNECT_SERVICE_NOT_AVAILABLE          = 7;
		const byte SSH2_DISCONNECT_PROTOCOL_VERSION_NOT_SUPPORTED = 8;
		const byte SSH2_DISCONNECT_HOST_KEY_NOT_VERIFIABLE        = 9;
		const byte SSH2_DISCONNECT_CONNECTION_LOST                = 10;
		const byte SSH2_DISCONNECT_BY_APPLICATION                 = 11;
		const byte SSH2_DISCONNECT_TOO_MANY_CONNECTIONS           = 12;
		const byte SSH2_DISCONNECT_AUTH_CANCELLED_BY_USER         = 13;
		const byte SSH2_DISCONNECT_NO_MORE_AUTH_METHODS_AVAILABLE = 14;
		const byte SSH2_DISCONNECT_ILLEGAL_USER_NAME              = 15;

		/// <summary>
		/// Extended-data type code that ReceiveChannelData treats as standard error.
		/// </summary>
		const byte SSH2_EXTENDED_DATA_STDERR        = 1;
	          
		/// <summary>
		/// LOCALWINDOWSIZE is the receive window advertised when a channel opens, and
		/// ReceiveChannelData refills to it. LOCALMAXPACKET is both the advertised maximum packet
		/// size and the refill threshold, and recbuff is sized to it.
		/// </summary>
		internal const int LOCALWINDOWSIZE			= 65535;
		internal const int LOCALMAXPACKET			= 32768;
		#endregion "Constants"

		#region "Enums"
		/// <summary>
		/// Coarse public states. InternalState folds every ExtendedStates value into one of these.
		/// </summary>
		public enum States
		{
			Disconnected,
			Connecting,
			Connected,
			Disconnecting
		}
		
		/// <summary>
		/// Decides which methods CheckUserAuth may enable. Password also covers
		/// keyboard-interactive, and Both allows all three.
		/// </summary>
		internal enum Authentications
		{
			None,
			Password,
			PubKey,
			Both
		}
		
		/// <summary>
		/// The order matters. TelnetSendIAC adds the value to 251 and TelnetGetSpecialCode
		/// subtracts 251, so WILL, WONT, DO and DONT map to command bytes 251 to 254.
		/// </summary>
		enum TELOPTS
		{
			WILL,
			WONT,
			DO,
			DONT
		}

		/// <summary>
		/// Declaration order is relied on. The callbacks compare states with &lt; and &gt;=:
		/// anything below ChanOpened still counts as connecting, and ChanClosed and Disconnecting
		/// sort after Connected.
		/// </summary>
		internal enum ExtendedStates
		{
			Disconnected,
			Connecting,
			ExchangingIdentification,
			Handshaking,
			ChanNegotiating,
			ChanAuth,
			ChanPty,
			ChanOpening,
			ChanOpened,
			Connected,
			ChanClosed,
			Disconnecting
		}
		
		/// <summary>
		/// Auto and Unknown both equal 0. For SSH1 the value is sent as the cipher number and used
		/// as a bit position in the server's cipher mask. Every value from Aes upward, None
		/// included, is refused for SSH1.
		/// </summary>
		public enum EncryptionMethods
		{
			Auto = 0,
			Unknown = 0,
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
		/// ExchangeIdentification resolves SSHAuto to SSH1 or SSH2 from the server's version
		/// string. Connect treats every value below SSH2 as having no channel window.
		/// </summary>
		internal enum SupportedProtocols
		{
			Raw,
			Telnet,
			SSH1,
			SSH2,
			SSHAuto
		}

#endregion

		#region "Delegates"
		internal delegate void ConnectedDelegate(object Sender, ConnectedArgs Args);
		internal delegate void CryptoInformationDelegate(object Sender, CryptoInformationArgs Args);
		internal delegate void DataReceivedDelegate(object Sender, DataReceivedArgs Args);
		internal delegate void DisconnectedDelegate(object Sender, EventArgs Args);
		internal delegate void FingerPrintDelegate(object Sender, FingerPrintArgs Args);
		internal delegate void PromptReceivedDelegate(object Sender, EventArgs Args);
		internal delegate void StateChangedDelegate(object Sender, StateChangedArgs Args);
		#endregion

		/// <summary>
		/// Telnet option codes this class answers. MAX_TELOPTS sizes the per-option negotiation
		/// arrays, so TelnetSendIAC sends codes at or above it but does not record them.
		/// </summary>
		const int TELOPT_BINARY			=	0;
		const int TELOPT_ECHO			=	1;
		const int TELOPT_SUPPRESSGOAHEAD	=	3;
		const int TELOPT_TERMINALTYPE		=	24;
		const int TELOPT_NAWS				=	31;
		const int TELOPT_TERMINALSPEED	=	32;
		const int TELOPT_LINEMODE			=	34;
		const int TELOPT_NTLM				=	37;
		const int TELOPT_ENCRYPTION		=	38;
		const int MAX_TELOPTS				=	39;

		internal static string ComponentName = "SSH.NET";
		internal static string ComponentVersion = "2.2.1.50";

		internal System.ComponentModel.License license = null;

	    public string LicenseKey = "";

	    /// <summary>
	    /// Appends a line stamped with minute:second:millisecond to m_DebugFile, opening the file
	    /// in append mode on each call; an empty path disables logging. The m_ForDebug monitor
	    /// serializes writers from the callback, timer and caller threads, and every failure is
	    /// swallowed so logging cannot break a session. Example: minute 5, second 7 and millisecond
	    /// 42 give the prefix "5:7:42 - ".
	    /// </summary>
	    internal void DumpDebug(string text)
	    {
	        System.Threading.Monitor.Enter(m_ForDebug);
	        try
	        {
	            if (m_DebugFile != null && m_DebugFile.Length > 0)
	            {
	                DateTime CurTime = System.DateTime.Now;

	                String s = CurTime.Minute.ToString();
	                s += ":";
	                s += CurTime.Second.ToString();
	                s += ":";
	                s += CurTime.Millisecond.ToString();
	                s += " - ";
	                s += text;
	                System.IO.FileStream F =
	                    System.IO.File.Open(m_DebugFile, System.IO.FileMode.Append, System.IO.FileAccess.Write,
	                                        System.IO.FileShare.ReadWrite);
	                byte[] by = System.Text.Encoding.ASCII.GetBytes(s);
	                F.Write(by, 0, by.Length);
	                F.Close();
	            }
	        }
	        catch (Exception ex)
	        {
	            // Dump must work without error
	            // All errors must be catched and ignored
	        }
	        finally
	        {
	            System.Threading.Monitor.Exit(m_ForDebug);
	        }
	    }
		
		
		/// <summary>
		/// When false, SSH2 skips pty-req and SSH1 skips REQUEST_PTY, going straight to the shell.
		/// </summary>
		internal bool m_AllocatePty = true;
		/// <summary>
		/// Bytes the server may still send before ReceiveChannelData advertises more. It is
		/// refilled to LOCALWINDOWSIZE.
		/// </summary>
		internal long m_LocalWindowSize = LOCALWINDOWSIZE;

		internal string m_TerminalType = "vt100";
		internal int m_Rows = 25, m_Columns = 80;
		internal string m_Host = "127.0.0.1";
		internal int m_Port = 22;
		/// <summary>
		/// Inactivity limit in timer ticks, one tick per second; 0 disables the check in TimerTick.
		/// _Waitfor swaps in its own value while a wait runs.
		/// </summary>
		internal short m_Timeout = 30;
        internal SupportedProtocols m_Protocol = SupportedProtocols.SSHAuto;
		internal string m_Command = "";
		internal string m_Login = "", m_Password = "";
		/// <summary>
		/// Selects synchronous mode, in which Connect, Send, SendPacket and the Receive family wait
		/// on events instead of returning at once. _Waitfor requires it and clears it while
		/// waiting.
		/// </summary>
		internal bool m_Blocking;
		/// <summary>
		/// True until the first NEWKEYS. Only that exchange requests the ssh-userauth service, so
		/// later re-keys do not restart authentication.
		/// </summary>
		internal bool m_FirstKex = true;
		internal object m_ForDebug = new object();
		internal string m_DebugFile = "";
		/// <summary>
		/// When non-empty, the session opens a forwarding channel to m_ForwardHost:m_ForwardPort
		/// instead of a shell, and SSH1 stdout data is not buffered.
		/// </summary>
		internal string m_ForwardHost = "";
		internal int m_ForwardPort;
		internal bool m_ShowDebugMessages = true;
		/// <summary>
		/// Optional regex form of the prompt, checked by FireDataReceivedEvent.
		/// </summary>
		internal Regex m_Regex;

        internal ProxyTypes ProxyType;
        internal string ProxyHostname = "";
        internal int ProxyPort = 1080;
        internal string ProxyLogin = "";
        internal string ProxyPassword = "";

        internal object m_Owner;
		internal string m_ExitSignal;
		internal int m_ExitStatus;
		/// <summary>
		/// Set while a Telnet command has arrived only in part. The receive callback then re-arms
		/// and delivers nothing until the rest arrives.
		/// </summary>
		internal bool m_TelnetSpecialCodeStep = false;
		
		/// <summary>
		/// Collects the server identification line across receives until a newline is seen.
		/// </summary>
		internal Buffer m_ExchangeBuffer;
		/// <summary>
		/// Bytes queued by Send and not yet framed. Send locks it while appending and while cutting
		/// chunks.
		/// </summary>
		internal Buffer m_OutBuffer;
		/// <summary>
		/// Bytes the server will still accept on the channel. SSH1 has no flow control, so Connect
		/// and Send keep this at a nonzero placeholder.
		/// </summary>
		internal long m_RemoteWindowSize;
		internal long m_RemoteMaxPacket;
		internal Keys m_Key = new Keys();
		internal byte[] m_Prompt;
		/// <summary>
		/// Idle seconds after which TimerTick sends a keep-alive; 0 disables keep-alives.
		/// </summary>
		internal short m_KeepAlives ;
		/// <summary>
		/// Seconds since the last activity. TimerTick increments it; receive callbacks,
		/// SendPacket's first branch and blocking waits reset it to 0.
		/// </summary>
		internal short m_LastTimer;
		internal Authentications m_Authentication = Authentications.Password;
		/// <summary>
		/// Decrypted application data waiting for the caller. The receive path appends to it and
		/// the Receive/Waitfor family consume it, both taking lock(this) at key points.
		/// </summary>
		internal Buffer PlainInbuf = new Buffer();
		internal IAsyncResult m_ConnectAsync, m_ReceiveAsync;
		/// <summary>
		/// Number of BeginSend calls whose SendNotification has not yet run. Guarded by
		/// m_SendSyncObject.
		/// </summary>
		internal int m_SendCount;
		internal object m_SendSyncObject = new object();
		
		/// <summary>
		/// Raw SSH bytes not yet parsed into a packet, including bytes that arrived in the same
		/// read after the identification line.
		/// </summary>
		Buffer CipherInbuf = new Buffer();
		/// <summary>
		/// Telnet auto-login progress: 0 waits for a login prompt, 1 for a password prompt, 2 for
		/// the first reply after the password, and -1 means finished or not used.
		/// </summary>
		short m_AutoLoginStep;
		/// <summary>
		/// Set by an SSH2 DISCONNECT or CHANNEL_CLOSE. The receive callback then closes the session
		/// after delivering the current data instead of re-arming.
		/// </summary>
		bool m_Die;
		/// <summary>
		/// Thread that constructed the object. ReceiveNotification rethrows SSH errors only when it
		/// runs on this thread.
		/// </summary>
		Thread m_MainThread, m_ReceiveThread;
		internal string m_RemoteIdentification;
		/// <summary>
		/// Exchange hash of the first SSH2 key exchange. It is kept across re-keys and feeds key
		/// derivation and public-key signatures.
		/// </summary>
		byte[] m_SessionID;
		ProxySocket m_Socket;
		/// <summary>
		/// Framing and cipher state. It is replaced by an SSH1Packet or SSH2Packet once the version
		/// is known, and by a fresh SSHPacket on disconnect.
		/// </summary>
		SSHPacket m_SSHPacket;
		/// <summary>
		/// Detailed state. Only SetState writes it, which keeps StateChangedEvent in step.
		/// </summary>
		ExtendedStates m_State;
		States m_LastState;
		
		
		// added variables for authentication
		internal Buffer m_Passwrd;
		internal byte[] m_ExIdent;
		/// <summary>
		/// Methods still to try in SendAuth, each cleared once tried. Connect sets m_CanNone; the
		/// others come from the server's first failure list.
		/// </summary>
		internal bool m_CanNone = false;
		internal bool m_CanPass = false;
		internal bool m_CanPubKey = false;
		internal bool m_CanKeyboardInteractive = false;
		/// <summary>
		/// Records SendAuth's last choice so that message 60 is read as PK_OK or as INFO_REQUEST.
		/// </summary>
		internal bool m_IsPubKeyAuth = false;
		/// <summary>
		/// Stays 0 until the server's method list has been read once. Later failures only move on
		/// to the next method.
		/// </summary>
		internal int m_authserviceloop = 0;
		
		/// <summary>
		/// m_HashBuffer keeps the length-prefixed client and server version strings. KexInit copies
		/// it into m_HashBufferCopy and appends both KEXINIT payloads, and KexReply completes the
		/// copy before hashing.
		/// </summary>
		Buffer m_HashBuffer, m_HashBufferCopy;
		System.Threading.Timer m_Timer;
		/// <summary>
		/// m_Done wakes a caller blocked in Connect or a Receive method, m_WaitforDone wakes
		/// _Waitfor, and m_SendDone is set when every outstanding send has completed.
		/// </summary>
		AutoResetEvent m_Done, m_WaitforDone, m_SendDone;
		DiffieHellman m_DH;
		/// <summary>
		/// m_e is the client's public Diffie-Hellman value and m_K the shared secret, which
		/// DeriveKey mixes into every key.
		/// </summary>
		BigNum m_e, m_K;
		/// <summary>
		/// Server-side channel number from CHANNEL_OPEN_CONFIRMATION. Every channel message the
		/// client sends carries it.
		/// </summary>
		int m_RemoteChan;
		internal Exception m_LastException;
		/// <summary>
		/// Set for the server versions matched in ExchangeIdentification, and passed to SSH2Packet
		/// before KexInit chooses crypto.
		/// </summary>
		bool m_HmacBug;
		
		/// <summary>
		/// Stored on m_SSHPacket, so the choice lives with the packet object.
		/// ExchangeIdentification copies it to the version-specific packet it creates.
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

		/// <summary>
		/// Per-option Telnet negotiation state. -1 means not yet answered; otherwise it holds the
		/// TELOPTS value last sent. The local array records WILL/WONT and the remote array records
		/// DO/DONT.
		/// </summary>
		private int[] m_LocalTelopts;
		private int[] m_RemoteTelopts;

		internal States State
		{
			get
			{
				return InternalState(m_State);
			}
		}

		/// <summary>
		/// Maps the detailed state to the public one. Every state from Connecting through ChanPty
		/// reports Connecting, and ChanClosed reports Disconnected.
		/// </summary>
		internal States InternalState(ExtendedStates SomeState) 
		{
			switch (SomeState)
			{
				case ExtendedStates.Disconnected:
				case ExtendedStates.ChanClosed:
					return States.Disconnected;
				
				case ExtendedStates.ChanAuth:
				case ExtendedStates.ChanNegotiating:
				case ExtendedStates.ChanOpening:
				case ExtendedStates.ChanPty:
				case ExtendedStates.Connecting:
				case ExtendedStates.ExchangingIdentification:
				case ExtendedStates.Handshaking:
					return States.Connecting;
				
				case ExtendedStates.Disconnecting:
					return States.Disconnecting;
				
				case ExtendedStates.ChanOpened:
				case ExtendedStates.Connected:
					return States.Connected;
				
				default:
					return States.Disconnected;
			}
		}
		
		internal string StateText()
		{
			return StateText(InternalState(m_State));
		}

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
				
				default:
					return "Unknown state";
			}
		}
		
		/// <summary>
		/// Always stores the new detailed state, but fires StateChangedEvent only when the coarse
		/// state changes. For example, Connecting → ExchangingIdentification → Handshaking raises a
		/// single Disconnected→Connecting event. A handler exception propagates out of this call
		/// after m_Done is set.
		/// </summary>
		void SetState(ExtendedStates NewState)
		{
			string sf;
			sf = NewState.ToString();

			DumpDebug("SetState start: " + sf + "\r\n");
			m_State = NewState;

			States ns = InternalState(NewState);
			if (ns != m_LastState)
			{
                States OldState = m_LastState;
                m_LastState = ns;
				FireStateChangedEvent(ns, OldState);
			}
			DumpDebug("SetState end\r\n");
		}
		
		/// <summary>
		/// m_Passwrd starts as a single zero byte, the same terminator SendAuth adds after the
		/// password for keyboard-interactive.
		/// </summary>
		internal SSH()
		{
			m_MainThread = System.Threading.Thread.CurrentThread;
			DumpDebug("SSH::Constructor start ----------------------------- NEW SESSION -----\r\n");
			m_Socket = null;
			m_SSHPacket = new SSHPacket();
			SetState(ExtendedStates.Disconnected);
			m_Passwrd = new Buffer();
			m_Passwrd.Append((byte)0);
			DumpDebug("SSH::Constructor end\r\n");
		}

		protected void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (license != null)
				{
					license.Dispose();
					license = null;
				}
			}
		}

		/// <summary>
		/// Replays the stored connect result through the normal callback path, for a worker that
		/// completes the operation itself.
		/// </summary>
		public void WorkerConnectNotification()
		{
			ConnectNotification(m_ConnectAsync);
		}

		void ConnectNotification(IAsyncResult ar)
		{
			// Ignores a completion from an earlier connect attempt. When no attempt is recorded,
			// any result goes through.
			if (ar != m_ConnectAsync && m_ConnectAsync != null)
				return;
			MethodNotification(ar);
		}

		/// <summary>
		/// Completion callback for every BeginSend; errors from EndSend are dropped.
		/// </summary>
		void SendNotification(IAsyncResult ar)
		{
			try
			{
				m_Socket.EndSend(ar);
			}
			catch (Exception ex)
			{
			}
			
			// Counts outstanding sends down under the same lock SendPacket uses to count them up,
			// so m_SendDone fires only when the last one finishes.
			lock (m_SendSyncObject)
			{
				m_SendCount--;
				if (m_SendDone != null && m_SendCount == 0)
					m_SendDone.Set();
			}
			// In Disconnecting, MethodNotification closes the socket and settles the state at
			// Disconnected, so completing a disconnect-message send finishes the teardown. In
			// other states it only logs.
			MethodNotification(ar);
		}
		
		/// <summary>
		/// Telnet and Raw handling runs under lock(this), like their receive path. SSH handling
		/// takes no lock here.
		/// </summary>
		void MethodNotification(IAsyncResult ar)
		{
			switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					lock(this)
					MethodNotificationTelnet(ar);
					break;
				    
				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
					MethodNotificationSSH(ar);
					break;
			}
		}

        /// <summary>
        /// Handles the connect completion for Raw and Telnet. Raw is connected at once with
        /// auto-login disabled, while Telnet waits in ChanOpening for negotiation and login
        /// prompts. In both cases the first BeginReceive is armed here.
        /// </summary>
        void MethodNotificationTelnet(IAsyncResult ar)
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
                            // no processing needed
                            m_AutoLoginStep = -1;
                            SetState(ExtendedStates.Connected);
                            FireConnectedEvent(null);
                            SetState(ExtendedStates.ChanOpened);
                        }
                        else
                            SetState(ExtendedStates.ChanOpening);

                        m_ReceiveThread = Thread.CurrentThread;
                        m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None,
                                                               new AsyncCallback(ReceiveNotification), this);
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
            catch (Exception ex1)
            {
                DumpDebug("MethodNotification:EXCEPTION" + ex1.Message + "\r\n");
                if (m_Socket != null)
                {
                    m_Socket.Close();
                }
                m_LastException = ex1;
                // Errors before Connected are reported as a failed connect through ConnectedEvent;
                // later ones are reported as a disconnect, and the error is rethrown when a
                // blocking waiter exists.
                if (m_State < ExtendedStates.Connected)
                {
                    if (m_State != ExtendedStates.Disconnected)
                    {
                        SetState(ExtendedStates.Disconnected);
                        FireConnectedEvent(ex1);
                        if (m_Done != null)
                        {
                            m_Done.Set();
                        }
                    }

                }
                else
                {
                    if (m_State != ExtendedStates.Disconnected)
                    {
                        SetState(ExtendedStates.Disconnected);
                        FireDisconnectedEvent();
                    }
                    if (m_Done != null)
                    {
                        m_Done.Set();
                        throw (ex1);
                    }
                }
            }
        }


		/// <summary>
		/// Finishes the TCP connect and moves to ExchangingIdentification. The server speaks first,
		/// so the client only arms a receive and answers in ExchangeIdentification.
		/// </summary>
		void MethodNotificationSSH(IAsyncResult ar)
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
						m_ReceiveThread = System.Threading.Thread.CurrentThread;
						m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
						break;
                        
					case ExtendedStates.Disconnecting:
						DumpDebug("MethodNotification:ExtendedStates.Disconnecting\r\n");
						try
						{
							m_Socket.Close();
						}
						catch (Exception ex2)
						{
							// silent
						}
						SetState(ExtendedStates.Disconnected);
						break;
					default:
						DumpDebug("MethodNotification:ExtendedStates.Default\r\n");
						break;
				}
			}
			catch (Exception ex1)
			{
				DumpDebug("MethodNotification:EXCEPTION" + ex1.Message + "\r\n");				
				if (m_Socket != null)
				{
					m_Socket.Close();					
				}
				m_LastException = ex1;
				// Here the dividing line is ChanOpened, so a failure anywhere in the handshake
				// counts as a failed connect.
				if (m_State < ExtendedStates.ChanOpened)
				{
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireConnectedEvent(ex1);
						if (m_Done!=null)
						{
							m_Done.Set();
						}
					}
					
				}
				else
				{
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					if (m_Done != null)
					{
						m_Done.Set();
						throw(ex1);
					}
				}
			}
		}

        /// <summary>
        /// Replays the stored receive result through ReceiveNotification.
        /// </summary>
        public void WorkerReceiveNotification()
        {
            ReceiveNotification(m_ReceiveAsync);
        }


		void ReceiveNotification(IAsyncResult ar)
		{
            switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					lock(this)
					{
						if (m_Socket != null)
						ReceiveNotificationTelnet(ar);
					}
					break;
				    
				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
					// try to handle only SSH Exceptions - the rest will cause crash
					// this is a bit tricky
					try
					{
						// Exceptions are rethrown only on the thread that constructed the object;
						// on other threads they are dropped. The inner catch blocks store the
						// error in m_LastException and signal m_Done.
						ReceiveNotificationSSH(ar);
					}
					catch (Exception ex)
					{
						// this is a temporary solution as we cannot handle exceptions in bg thread now
						if ((m_MainThread != null) && (m_MainThread == System.Threading.Thread.CurrentThread))
						{
							throw(ex);
						}
					}
					break;
					
			}
		}

		/// <summary>
		/// Receive callback for Raw and Telnet. It appends the bytes to PlainInbuf, strips Telnet
		/// commands, runs auto-login, reports data and re-arms the receive. Zero bytes after
		/// ChanOpening mean the server closed the connection.
		/// </summary>
		void ReceiveNotificationTelnet(IAsyncResult ar)
		{
			int rec = 0;
			try
			{
				rec = m_Socket.EndReceive(ar);
			}
			catch (Exception ex)
			{
				// silent because of socket receive returns false when the remote server closed connection
			}
			
			if (rec > 0)
			{
				m_LastTimer = 0;
				PlainInbuf.Append(ref recbuff, 0, rec);

				// add a shortcut when we are in Waitfor function - because of speed
				if (m_WaitforDone != null)
					m_WaitforDone.Set();
			}
			else
			{
				// did we receive 0 octets? remote server closed connection
				// but all is OK with connection - it is expected
				if (m_State >= ExtendedStates.ChanOpening)
				{
					if (m_State != ExtendedStates.Disconnected)
					{
						SetState(ExtendedStates.Disconnected);
						FireDisconnectedEvent();
					}
					try 
					{
						m_Socket.Close();
					}
					catch (Exception ex)
					{
					}
					if (m_Done != null)
						m_Done.Set();


					return ;
				}
			}
			
			string ss;
			ss = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
			DumpDebug("TelnetReceive after new receive: " + ss + "\r\n");
			
			if (PlainInbuf.Length > 0)
			{
				if (m_Protocol == SupportedProtocols.Telnet)
				{
					bool IAC_found;
					
					// Strips Telnet commands one at a time until no IAC (255) byte remains. A
					// command that has arrived only in part stops processing and re-arms the
					// receive so the rest can complete it.
					do
					{
						IAC_found = false;
						if (!m_TelnetSpecialCodeStep)
						{
							for (rec = 0; (rec < PlainInbuf.Length) && !IAC_found; rec++)
								if (PlainInbuf.buff[rec] == 255)
									IAC_found = true;
						}
						
						if (IAC_found || m_TelnetSpecialCodeStep)
							TelnetGetSpecialCode();
						
						if (m_TelnetSpecialCodeStep)
						{
							try
							{
								// Pass this to the input
								m_ReceiveThread = System.Threading.Thread.CurrentThread;
								m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None,
								                                       new AsyncCallback(ReceiveNotification), this);
							}
							catch (Exception ex)
							{
								// silent
							}
							return ;
						}
					}
					while (IAC_found);
				}
				
				// With no login configured, the first data completes the connect and auto-login is
				// skipped.
				if (m_AutoLoginStep >= 0 && m_Login.Length == 0)
				{
					m_AutoLoginStep = -1;
					SetState(ExtendedStates.Connected);
					FireConnectedEvent(null);
					SetState(ExtendedStates.ChanOpened);
				}
				
				if (PlainInbuf.Length > 0)
				{
					if (m_AutoLoginStep >= 0)
					{
						string ss1;
						byte[] data;
						ss1 =
							new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
						switch (m_AutoLoginStep)
						{
							case 0:
								// IndexOf > 0 matches the prompt text anywhere except at the first
								// character. The first letter is left out so that both Login: and
								// login: match.
								if (ss1.IndexOf("ogin:") > 0 || ss1.IndexOf("sername:") > 0)
								{
									ss1 = m_Login;
									ss1 += "\r\n";
									data = Encoding.ASCII.GetBytes(ss1);
									PlainInbuf.Clear();
									m_AutoLoginStep++;
									SendPacket(ref data);
									data = null;
								}
								break;
								
							case 1:
								// No password configured: the first reply after the login name
								// completes the connect, and the optional command is sent.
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
										ss1 = m_Command;
										ss1 += "\r\n";
										data = Encoding.ASCII.GetBytes(ss1);
										PlainInbuf.Clear();
										SendPacket(ref data);
										data = null;
									}
								}
								else if (ss1.IndexOf("assword:") > 0)
								{
									ss1 = m_Password;
									ss1 += "\r\n";
									data = Encoding.ASCII.GetBytes(ss1);
									PlainInbuf.Clear();
									m_AutoLoginStep++;
									SendPacket(ref data);
									data = null;
								}
								break;
								
							case 2:
								// Waits for a reply containing something other than CR and LF, so
								// the echoed line break after the password does not count as the
								// answer.
								bool ok;
								ok = false;
								for (rec = 0; (rec < PlainInbuf.Length) && !ok; rec++)
								{
									if (PlainInbuf.buff[rec] != 13)
									{
										if (PlainInbuf.buff[rec] != 10)
											ok = true;
									}
								}
								if (ok)
								{
									// if the server returned something very soon - it's an error message
									if (ss1.IndexOf("nvalid") > 0 || ss1.IndexOf("ncorrect") > 0 ||
									    ss1.IndexOf("ailed") > 0)
									{
										m_LastException =
											new Garmeto.Exceptions.SSH.AuthorizationException(
												"Server returned the error: Invalid password!");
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
										return ;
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
										ss1 = m_Command;
										ss1 += "\r\n";
										data = Encoding.ASCII.GetBytes(ss1);
										PlainInbuf.Clear();
										SendPacket(ref data);
										data = null;
									}
								}
								break;
						}
					}
					
					// notify that data is waiting
					DumpDebug("ReceiveNotificationTelnet:Firing notification that we have data waiting...\r\n");
					
					// Data reaches the caller only once auto-login is over. While _Waitfor runs,
					// its event is signalled instead of raising DataReceivedEvent.
					if (PlainInbuf.Length > 0 && m_AutoLoginStep == -1)
					{
						// if we're in waitfor, dont disturb the user - use shortcut
						// otherwise inform the user about received data that he can obtain using Receive
						if (m_WaitforDone == null)
						{
							FireDataReceivedEvent();
							if (m_Done!=null)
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
							catch (Exception ex)
							{
								// silent
							}
						}
					}
				}
			}
			
			// Keeps one receive outstanding for as long as the session is alive.
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastTimer = 0;
				try
				{
					m_ReceiveThread = System.Threading.Thread.CurrentThread;
					m_ReceiveAsync = m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
				}
				catch (Exception ex)
				{
					// silent
				}
			}
		}
		
		/// <summary>
		/// Scans PlainInbuf for IAC (255) and acts on the byte after it. Bytes 241–249 and 255 are
		/// removed without a reply, 251–254 are option requests answered through
		/// TelnetProcessSpecialCode, and 250 starts a subnegotiation that runs to the next 240.
		/// After each removal the buffer is rebuilt and the method calls itself to rescan, so
		/// several commands in one read are all handled. m_TelnetSpecialCodeStep stays true when
		/// the buffer ends inside a command.
		/// </summary>
		void TelnetGetSpecialCode()
		{
			int l, o;
			int TelnetStep = 0;
			
			for (l = 0; l < PlainInbuf.Length; l++)
			{
				byte[] b;
				bool found;
				switch (TelnetStep)
				{
					case 0:
						if (PlainInbuf.buff[PlainInbuf.start + l] == 255)
						{
							TelnetStep = 1;
							m_TelnetSpecialCodeStep = true;
						}
						break;
					    
					case 1:
						switch (PlainInbuf.buff[PlainInbuf.start + l])
						{
							case (241):
							case (242):
							case (243):
							case (244):
							case (245):
							case (246):
							case (247):
							case (248):
							case (249):
							case (255):
								b = new byte[PlainInbuf.length - PlainInbuf.start - 2];
								Array.Copy(PlainInbuf.buff, PlainInbuf.start, b, 0, l - 1);
								Array.Copy(PlainInbuf.buff, PlainInbuf.start + l + 1, b, l - 1,
								           PlainInbuf.length - (PlainInbuf.start + l + 1));
								PlainInbuf.buff = b;
								PlainInbuf.start = 0;
								PlainInbuf.length = b.Length;
								PlainInbuf.alloclen = b.Length;
								TelnetGetSpecialCode();
								m_TelnetSpecialCodeStep = false;
								return;
							    
							case (251):
							case (252):
							case (253):
							case (254):
								// o becomes the TELOPTS value of the request: 251 (WILL) gives 0,
								// and 253 (DO) gives 2.
								o = PlainInbuf.buff[PlainInbuf.start + l] - 251;
								TelnetProcessSpecialCode(o, ref PlainInbuf.buff, PlainInbuf.start + l, 2);
								b = new byte[PlainInbuf.length - 3];
								Array.Copy(PlainInbuf.buff, 0, b, 0, PlainInbuf.start + l - 1);
								Array.Copy(PlainInbuf.buff, PlainInbuf.start + l + 2, b, PlainInbuf.start + l - 1,
								           PlainInbuf.length - (PlainInbuf.start + l + 2));
								PlainInbuf.buff = null;
								PlainInbuf.buff = b;
								PlainInbuf.start = 0;
								PlainInbuf.length = b.Length;
								PlainInbuf.alloclen = b.Length;
								b = null;
								TelnetGetSpecialCode(); 
								m_TelnetSpecialCodeStep = false;
								return;
								
							case (250):
								o = 0;
								found = false;
								// Looks for the SE byte (240) that closes the subnegotiation.
								// Without it the command is incomplete, and the method returns
								// with the pending flag still set.
								for (; (o + l) < PlainInbuf.length && !found; o++)
								{
									if (PlainInbuf.buff[PlainInbuf.start + l + o] == 240)
										found = true;
								}
								if (found)
								{
									// Option 4 tells TelnetProcessSpecialCode that this is a
									// subnegotiation rather than a WILL/WONT/DO/DONT.
									TelnetProcessSpecialCode(4, ref PlainInbuf.buff, PlainInbuf.start + l, 2);
									b = new byte[PlainInbuf.length - (o + 1)];
									Array.Copy(PlainInbuf.buff, 0, b, 0, PlainInbuf.start + l - 1);
									Array.Copy(PlainInbuf.buff, PlainInbuf.start + l + o, b, PlainInbuf.start + l - 1,
									           PlainInbuf.length - (PlainInbuf.start + l + o));
									PlainInbuf.buff = null;
									PlainInbuf.buff = b;
									PlainInbuf.start = 0;
									PlainInbuf.length = b.Length;
									PlainInbuf.alloclen = b.Length;
									b = null;
									TelnetGetSpecialCode();
									m_TelnetSpecialCodeStep = false;
								}
								else
									return;
								break;
								
							default:
								break;
						}
						break;
					    
					case 2:
						if (PlainInbuf.buff[l] == 240)
						{
							TelnetStep = 0;
							m_TelnetSpecialCodeStep = false;
						}
						break;
				}
			}
		}

		/// <summary>
		/// Sends IAC, 251+cmd, opt and records the answer so TELOPTDEFINE does not repeat it.
		/// Example: DO for NAWS (31) sends 255, 253, 31 and sets m_RemoteTelopts[31] to 2.
		/// </summary>
		void TelnetSendIAC(TELOPTS cmd, byte opt)
		{
			if (opt < MAX_TELOPTS)
			{
				if (cmd == TELOPTS.WILL || cmd == TELOPTS.WONT)
				{
					m_LocalTelopts[opt] = (int) cmd;
				}
				else
				{
					m_RemoteTelopts[opt] = (int) cmd;
				}
			}
			
			byte[] b;
			
			b = new byte[3];
			b[0] = 255;
			b[1] = (byte) (251 + (byte) cmd);
			b[2] = opt ;
			SendPacket(ref b);
			b = null;
		}
		
		/// <summary>
		/// Answers an option request at most once per direction. x is the reply to DO/DONT about
		/// our side, and y the reply to WILL/WONT about the server. Example: the server sends DO
		/// ECHO; with m_LocalTelopts[1] still -1, the call sends WONT ECHO and records it, and the
		/// second pair of checks then finds nothing left to send.
		/// </summary>
		void TELOPTDEFINE(TELOPTS option, TELOPTS x, TELOPTS y, byte z)
		{
			bool a, b;
			a = false;
			b = false;
			if (option == TELOPTS.DO || option == TELOPTS.DONT)
				a = true;
			if (option == TELOPTS.WILL || option == TELOPTS.WONT)
				b = true;
			if (a && m_LocalTelopts[z] == -1)
				TelnetSendIAC(x, z);
			else
				if (b && m_RemoteTelopts[z] == -1)
					TelnetSendIAC(y, z);
			
			if (b && m_RemoteTelopts[z] == -1)
				TelnetSendIAC(y, z);
			else
				if (a && m_LocalTelopts[z] == -1)
					TelnetSendIAC(x, z);
		}
		
		/// <summary>
		/// option is the received command as a TELOPTS value, or 4 for a subnegotiation. start
		/// points at the command byte, and start+1 at the option code. Options without a case are
		/// refused with WONT or DONT.
		/// </summary>
		int TelnetProcessSpecialCode(int option, ref byte[] buffer, int start, int length)
		{
			if (length < 2)
				return 0;

			switch (buffer[start + 1])
			{
				case TELOPT_TERMINALTYPE: 
					TELOPTDEFINE((TELOPTS) option, TELOPTS.WILL, TELOPTS.DONT, TELOPT_TERMINALTYPE);
					// subnegotiation
					if (option == 4)
					{
						// Replies IAC SB TERMINAL-TYPE 0, then the name, then IAC SE. With vt100
						// that is 6+5 = 11 bytes taken from the 1024-byte scratch array.
						byte[] a;
						a = new byte[1024];
						a[0] = (byte) 255;
						a[1] = (byte) (250);
						a[2] = TELOPT_TERMINALTYPE;
						a[3] = (byte) 0;
						Encoding.ASCII.GetBytes(m_TerminalType, 0, m_TerminalType.Length, a, 4);
						a[m_TerminalType.Length + 4] = (byte) 255;
						a[m_TerminalType.Length + 5] = (byte) 240;
						SendPacket(ref a, 0, 6 + m_TerminalType.Length);
						a = null;
					}
					break;
				    
				case TELOPT_NAWS:
					if ((TELOPTS) option == TELOPTS.WILL)
					{
						TelnetSendIAC(TELOPTS.DO, TELOPT_NAWS);
					}
					else if ((TELOPTS) option == TELOPTS.DO)
					{
						TelnetSendIAC(TELOPTS.WILL, TELOPT_NAWS);
						// Announces the window as 16-bit big-endian columns, then rows: 80×25
						// gives 0,80,0,25, and 300 columns would give 1,44.
						byte[] a;
						a = new byte[9];
						a[0] = (byte) 255;
						a[1] = (byte) (250);
						a[2] = TELOPT_NAWS;
						a[3] = (byte) (m_Columns / 256);
						a[4] = (byte) (m_Columns % 256);
						a[5] = (byte) (m_Rows / 256);
						a[6] = (byte) (m_Rows % 256);
						a[7] = (byte) 255;
						a[8] = (byte) 240;
						SendPacket(ref a, 0, 9);
						a = null;
					}
					break;
				    
				case TELOPT_TERMINALSPEED:
					if ((TELOPTS) option == TELOPTS.DO)
					{
						TelnetSendIAC(TELOPTS.WILL, (byte) buffer[start + 1]);
					}
					if ((TELOPTS) option == TELOPTS.WILL)
					{
						TelnetSendIAC(TELOPTS.DONT, (byte) buffer[start + 1]);
					}
					
					// subnegotiation
					if (option == 4)
					{
						TelnetSendIAC(TELOPTS.WILL, TELOPT_TERMINALSPEED);
						// Byte 3 stays 0 from the allocation, and bytes 4 to 14 hold the
						// 11-character speed text, so the reply is 17 bytes ending in IAC SE.
						byte[] a;
						a = new byte[17];
						a[0] = (byte) 255;
						a[1] = (byte) (250);
						a[2] = TELOPT_TERMINALSPEED;
						Encoding.ASCII.GetBytes("38400,38400", 0, 11, a, 4);
						a[15] = (byte) 255;
						a[16] = (byte) 240;
						SendPacket(ref a, 0, 17);
						a = null;
					}
					break;
				    
				case TELOPT_ECHO:
					TELOPTDEFINE((TELOPTS) option, TELOPTS.WONT, TELOPTS.DO, (byte) (TELOPT_ECHO));
					break;
				    
				case TELOPT_SUPPRESSGOAHEAD: 
					TELOPTDEFINE((TELOPTS) option, TELOPTS.WILL, TELOPTS.DO, (byte) (TELOPT_SUPPRESSGOAHEAD));
					break;
				    
				default:
					if ((TELOPTS) option == TELOPTS.DO)
					{
						TelnetSendIAC(TELOPTS.WONT, (byte) buffer[start + 1]);
					}
					if ((TELOPTS) option == TELOPTS.WILL)
					{
						TelnetSendIAC(TELOPTS.DONT, (byte) buffer[start + 1]);
					}
					
					break;
			}
			
			return 0;
		}

        /// <summary>
        /// Single receive buffer shared by every BeginReceive. Only one receive is outstanding at a
        /// time, and each callback copies its bytes out before re-arming.
        /// </summary>
        private byte[] recbuff = new byte[LOCALMAXPACKET];

		/// <summary>
		/// All SSH packet handling runs under lock(this), which the Receive and Waitfor methods
		/// also take while touching PlainInbuf.
		/// </summary>
		void ReceiveNotificationSSH(IAsyncResult ar)
		{
			lock (this)
			{
				ReceiveNotificationSSHReal(ar, 1);
			}
		}
        
        /// <summary>
        /// doread is 0 when this is called again to process bytes already in CipherInbuf, so
        /// EndReceive is not called twice for one completion.
        /// </summary>
        void ReceiveNotificationSSHReal(IAsyncResult ar, int doread)
		{

		    DumpDebug("ReceiveNotification:start\r\n");
		    int rec = 1;
		    int i = 0;
		    try
		    {
		        switch (m_State)
		        {
		            case ExtendedStates.ExchangingIdentification:
		                DumpDebug("ReceiveNotification:ExchangingIdentification\r\n");

		                try
		                {
		                    rec = m_Socket.EndReceive(ar);
		                }
		                catch (Exception ex)
		                {
		                    //silent
		                    rec = 0;
		                }

		                // Zero bytes or a failed receive before the identification line ends the
		                // attempt. m_Done wakes a blocked Connect, which then throws the stored
		                // exception.
		                if (rec == 0)
		                {
		                    m_LastException = new Garmeto.Exceptions.SSH.ProtocolException(
		                        "Identification string not received.");
		                    try
		                    {
		                        SetState(ExtendedStates.Disconnected);
		                        m_Socket.Close();
		                    }
		                    catch (Exception ex1)
		                    {
		                        // silent
		                    }

		                    if (m_Done != null)
		                    {
		                        m_Done.Set();
		                    }
		                    return;
		                }

		                m_LastTimer = 0;
		                // Returns 0 while the line is incomplete, leaving the state unchanged so
		                // the next receive adds to m_ExchangeBuffer.
		                i = ExchangeIdentification(rec);
		                if (i != 0)
		                {
		                    // choose AES ciphers only for ssh2, and not "none"
		                    if (m_Protocol == SupportedProtocols.SSH1 && (m_Encryption >= EncryptionMethods.Aes))
		                    {
		                        m_LastException =
		                            new Garmeto.Exceptions.SSH.ProtocolException(
		                                "SSH1 protocol does not support AES ciphers.");
		                        if (m_Done != null)
		                        {
		                            m_Done.Set();
		                        }
		                        return;
		                    }

		                    SetState(ExtendedStates.Handshaking);

		                    // Bytes that followed the identification line in the same read are
		                    // already in CipherInbuf. The recursive call parses them and arms the
		                    // next receive itself, hence the return.
		                    if (CipherInbuf.Length > 0)
		                    {
		                        ReceiveNotificationSSHReal(ar, 0);
		                        return;
		                    }
		                }
		                break;
		            case ExtendedStates.Disconnected:
		                DumpDebug("ReceiveNotification:Disconnected\r\n");
		                return;
		            case ExtendedStates.Disconnecting:
		                DumpDebug("ReceiveNotification:Disconnecting\r\n");
		                return;
		            default:
		                DumpDebug("ReceiveNotification:Default\r\n");
		                if (doread > 0)
		                {
		                    try
		                    {
		                        rec = m_Socket.EndReceive(ar);
		                    }
		                    catch (Exception ex)
		                    {
		                        //silent
		                        rec = 0;
		                    }

		                    // Zero bytes means the server closed the connection. DisconnectedEvent
		                    // is raised only if the channel had been open, and a blocked caller is
		                    // woken with a stored SocketException(10054).
		                    if (rec == 0 && m_State != ExtendedStates.Disconnecting)
		                    {
		                        try
		                        {
		                            ExtendedStates OldState = m_State;
		                            SetState(ExtendedStates.Disconnected);
		                            m_Socket.Close();

		                            if (OldState == ExtendedStates.ChanOpened)
		                            {
		                                FireDisconnectedEvent();
		                            }
		                        }
		                        catch (Exception ex1)
		                        {
		                            // silent
		                        }
		                        // exception 10054, connection closed by server
		                        m_LastException = new SocketException(10054);
		                        if (m_Done != null)
		                        {
		                            m_Done.Set();
		                            return;
		                        }
		                    }
		                }
		                else
		                    rec = 0;

		                if (rec > 0)
		                {
		                    m_LastTimer = 0;
		                    try
		                    {
		                        CipherInbuf.Append(ref recbuff, 0, rec);
		                    }
		                    catch (Exception ex)
		                    {
		                        // silent
		                    }
		                }

		                // Parses as many complete packets as the buffer holds. FromBuffer returns
		                // false on a partial packet, which is kept (after Compact) for the next
		                // read.
		                while (CipherInbuf.Length > 0)
		                {
		                    bool r = false;
		                    try
		                    {
		                        r = m_SSHPacket.FromBuffer(CipherInbuf);
		                    }
		                    catch (Exception ex1)
		                    {
		                        if (m_Done != null)
		                        {
		                            m_Done.Set();
		                        }
		                        m_LastException = ex1;
		                        return;
		                    }

		                    if (r)
		                    {
		                        // The first payload byte is the message type. Each handler reads
		                        // the rest of the message from IncomingPacket.
		                        int t = m_SSHPacket.IncomingPacket.GetByte();
		                        switch (m_SSHPacket.Version)
		                        {
		                            case 1:
		                                DoSsh1Packet(t);
		                                break;
		                            case 2:
		                                DoSsh2Packet(t);
		                                break;
		                            default:
		                                m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Unknown packet version.");
		                                if (m_Done != null)
		                                {
		                                    m_Done.Set();
		                                }
		                                return;
		                        }
		                    }
		                    else
		                    {
		                        CipherInbuf.Compact();
		                        break;
		                    }
		                }
		                break;
		        }
		    }
		    catch (Exception ex1)
		    {
		        DumpDebug("ReceiveNotification:EXCEPTION " + ex1.Message + "\r\n");

		        if (m_State != ExtendedStates.Disconnected)
		        {
		            m_LastException = ex1;
		        }
		        try
		        {
		            if (m_Socket != null)
		            {
		                m_Socket.Close();
		            }
		        }
		        catch (Exception ex2)
		        {
		            // silent
		        }
		        // Before ChanOpened the error is reported as a failed connect; afterwards it is
		        // reported as a disconnect.
		        if (m_State < ExtendedStates.ChanOpened)
		        {
		            if (m_State != ExtendedStates.Disconnected)
		            {
		                SetState(ExtendedStates.Disconnected);
		                FireConnectedEvent(ex1);
		                if (m_Done != null)
		                {
		                    m_Done.Set();
		                }
		            }
		        }
		        else
		        {
		            if (m_State != ExtendedStates.Disconnected)
		            {
		                SetState(ExtendedStates.Disconnected);
		                FireDisconnectedEvent();
		            }
		            if (m_Done != null)
		            {
		                m_LastException = ex1;
		                m_Done.Set();
		                return;
		            }
		        }
		    }


            // Data is delivered only once the state is past ChanOpening, so early data waits until
            // the connect has completed.
            if (PlainInbuf != null && PlainInbuf.Length > 0 && m_State > ExtendedStates.ChanOpening)
			{
				// notify that data is waiting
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
					catch (Exception ex1)
					{
						// if an exception occur, just go further and ignore, the user should
						// check the LastException property
					}

					try
					{
						if (m_Done != null)
						{
							m_Done.Set();
						}
					}
					catch (Exception ex1)
					{
						// silent
					}
				}
			}
			
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastTimer = 0;
				// A close requested by the server ends the session here, after the data above has
				// been handed over.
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
						return ;
					}
				}
				else
				{
				    try
                    {
                        m_ReceiveThread = System.Threading.Thread.CurrentThread;
                        m_ReceiveAsync =
                        m_Socket.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
                    }
                    catch (Exception ex)
                    {
                        // silent
                    }
                    
				}
			}
		}

		/// <summary>
		/// Runs every second on a pool thread. A timer that is no longer m_Timer disposes itself on
		/// its tick instead of acting. Locking on the timer keeps that timer's ticks from
		/// overlapping.
		/// </summary>
		void MyTimerCallback(object state)
		{
			SSH ses = (SSH) state;
		    System.Threading.Timer t = ses.m_Timer;
		    if (t != null)
			{
                lock (t)
                {
                    if (t == ses.m_Timer)
                    {
                        TimerTick(state);
                    }
                    else
                    {
                        try
                        {
                            t.Change(-1, -1);
                            t.Dispose();
                        }
                        catch (Exception ex1)
                        {
                            // silent
                        }
                    }
                }
				t = null;
			}
		}

		/// <summary>
		/// Counts idle seconds in m_LastTimer. When the count equals m_KeepAlives and the channel
		/// is open, a keep-alive is sent: IAC NOP for Telnet, an empty SSH_MSG_NONE for SSH1, or
		/// SSH2_MSG_IGNORE for SSH2. The Telnet one goes through SendPacket, which resets the
		/// count. Example for SSH2 with m_KeepAlives 10, m_Timeout 30 and a silent server: a
		/// keep-alive on tick 10 and a timeout on tick 31.
		/// </summary>
		void TimerTick(object state)
		{
			SSH ses = (SSH) state;
			
			ses.m_LastTimer++;
			if (ses.m_KeepAlives > 0 && ses.m_KeepAlives == ses.m_LastTimer)
			{
				switch (ses.m_Protocol)
				{
					case SupportedProtocols.Raw:
						break;
					    
					case SupportedProtocols.Telnet:
						if (ses.m_State == ExtendedStates.ChanOpened)
						{
							byte[] b;
							b = new byte[2];
							b[0] = 255;
							b[1] = 241;
							ses.SendPacket(ref b);
							b = null;
						}
						break;
					    
					case SupportedProtocols.SSH1:
						if (ses.m_State == ExtendedStates.ChanOpened)
						{
							// send a message with length zero - and some problems can occur
							// because of some random bytes that would be returned
							ses.m_SSHPacket.Start(SSH_MSG_NONE);
							byte[] b;
							b = ses.m_SSHPacket.Send();
							ses.SendPacket(ref b);
							b = null;
						}
						break;
					    
					case SupportedProtocols.SSH2:
						if (ses.m_State == ExtendedStates.ChanOpened)
						{
							ses.m_SSHPacket.Start(SSH2_MSG_IGNORE);
							byte[] b;
							b = ses.m_SSHPacket.Send();
							ses.SendPacket(ref b);
							b = null;
						}
						break;
					    
					default:
						break;
				}
			}
			
			// A zero timeout disables the inactivity check; otherwise the check fires on the first
			// tick past m_Timeout.
			if (ses.m_Timeout == 0)
				return ;
			if (ses.m_LastTimer <= ses.m_Timeout)
				return ;
			
			ses.DumpDebug("MyTimerCallback:start\r\n");
			
			ses.m_LastException = new Garmeto.Exceptions.SSH.TimeoutException("Timeout occurred due to inactivity.");
			ses.m_LastTimer = 0;
			// add a shortcut when we are in Waitfor function - because of speed
			if (ses.m_WaitforDone != null)
			{
				ses.m_WaitforDone.Set();
				return ;
			}
			// An open channel keeps its socket, and the timeout is then only reported to a blocked
			// caller through m_Done.
			if (ses.m_State != ExtendedStates.ChanOpened)
			{
				try
				{
					ses.m_Socket.Close();
				}
				catch (Exception ex)
				{
					// silent
				}
			}
			if (ses.m_State < ExtendedStates.ChanOpened)
			{
				if (ses.m_State != ExtendedStates.Disconnected)
				{
					ses.SetState(ExtendedStates.Disconnected);
					ses.FireConnectedEvent(ses.m_LastException);
				}
				if (ses.m_Done != null)
				{
					ses.m_Done.Set();
				}
			}
				
			else if (ses.m_State > ExtendedStates.ChanOpened)
			{
				// States above ChanOpened are ChanClosed and Disconnecting; a timeout there
				// settles the session as Disconnected.
				if (ses.m_State != ExtendedStates.Disconnected)
				{
					ses.SetState(ExtendedStates.Disconnected);
					ses.FireDisconnectedEvent();
				}
				if (ses.m_Done != null)
				{
					ses.m_Done.Set();
					throw(ses.m_LastException);
				}
			}
			else
			{
				if (ses.m_Done != null)
				{
					ses.m_Done.Set();
				}
			}
            
			if (ses.m_WaitforDone != null)
			{
				ses.m_WaitforDone.Set();
			}
		}

		/// <summary>
		/// Sends Command (if any) and waits until PlainInbuf holds Pattern, returning the text
		/// before it. A pattern starting with "regex:" is compiled from the rest. A plain pattern
		/// is consumed along with the returned text, while a regex match stays at the front of the
		/// buffer. Example: buffer "total 4\r\n$ " with pattern "$ " returns "total 4\r\n" and
		/// empties the buffer. Prompt, regex, timeout and blocking are saved and restored around
		/// the wait.
		/// </summary>
		string _Waitfor(string Command, ref byte[] Pattern, short Timeout)
		{
			m_LastException = null;
			
			if (m_State < ExtendedStates.ChanOpened)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Not allowed in this state. Connect first.");
				throw(m_LastException);
			}
            
			if (m_Blocking != true)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidSettingException("Method only available when Blocking is set to True.");
				throw (m_LastException);
			}

			byte[] Prompt = m_Prompt;
			Regex Regex = m_Regex;
			short Time = m_Timeout;
			
			byte[] Pat = Pattern;
			m_Timeout = Timeout;
            Regex regex = null;
			if (Pat == null || Pat.Length == 0)
			{
				m_LastException =
					new Garmeto.Exceptions.SSH.InvalidSettingException("You should set pattern/prompt to waitfor.");
				throw (m_LastException);
			}

			// With m_Prompt and m_Regex cleared, FireDataReceivedEvent does no prompt cutting
			// during the wait.
			m_Prompt = null;
			m_Regex = null;
			m_Blocking = false;
            if (Pat.Length >= 6 && Pat[0] == 'r' && Pat[1] == 'e' && Pat[2] == 'g' &&
                    Pat[3] == 'e' && Pat[4] == 'x' && Pat[5] == ':')
            {
                try
                {
                    // An invalid regex leaves regex null, so the pattern is then searched
                    // literally, "regex:" included.
                    regex = new Regex(new string(Encoding.ASCII.GetChars(Pat, 6, Pat.Length - 6)));
                }
                catch (Exception ex)
                {
                    // silent
                }
            }

			if (m_WaitforDone != null)
			{
				m_WaitforDone = null;
			}
			m_WaitforDone = new AutoResetEvent(false);
            
			// if command is null, no line should be exported from the bottom - this means it was
			// Receive call, not Execute
			
			if (Command != null && Command.Length > 0)
				Send(ref Command);
			
			m_LastTimer = 0;
			String s = "";
			bool found = false;
			Exception waitError = null;
			
			bool status = true;
			m_LastException = null;
			try
			{
				while (!found)
				{
					// Waits when nothing is buffered or the last look found no match. The receive
					// path, the timer and the disconnect handler set m_WaitforDone, and the latter
					// two store an error first.
					if (PlainInbuf.Length == 0 || !status)
						m_WaitforDone.WaitOne();
					
					status = false;
					if (m_LastException != null)
					{
						m_WaitforDone = null;
						throw (m_LastException);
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
	                                string st = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
	                                Match m = regex.Match(st);
	                                if (m.Success)
	                                {
	                                    index = m.Index;
	                                }
	                                else
	                                    index = -1;
	                            }
	                            catch (Exception ex)
	                            {
	                                index = -1;
	                                // silent, wrong regex
	                            }
	                        }
	                        else
	                            index = IndexOf(ref PlainInbuf.buff, PlainInbuf.start, PlainInbuf.length, ref Pat, 0);

							if (index >= 0)
							{
							    if (regex != null)
							    {
	                                s = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, index));
							        PlainInbuf.Consume(index);
	                            }
							        else
							    {
							        // IndexOf returns a position in buff itself, so start is
							        // subtracted to get the text length, and the pattern length is
							        // added to consume the pattern too.
							        s = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, index - PlainInbuf.start));
							        PlainInbuf.Consume(index - PlainInbuf.start + Pat.Length);
							    }
								found = true;
							}
						}
					}
				}
			}
			catch (Exception ex1)
			{
				// The failure is kept until the settings are restored, then rethrown.
				m_LastException = ex1;
				waitError = ex1;
			}
			
			m_LastTimer = 0;
			m_Timeout = Time;
			
			m_Prompt = Prompt;
			m_Regex = Regex;
			m_Blocking = true;
			m_WaitforDone = null;
            
			if (waitError != null)
			{
				throw (waitError);
			}
			return s;
		}

		internal string Waitfor(string Pattern, short Timeout)
		{
			DumpDebug("Waitfor::waiting for  " + Pattern);
			
			byte[] b = Encoding.ASCII.GetBytes(Pattern.ToCharArray());
			return _Waitfor(null, ref b, Timeout);
		}

		internal string Waitfor(string Pattern)
		{
			return Waitfor(Pattern, m_Timeout);
		}

		internal string Execute(string Command, string Prompt, short Timeout)
		{
			DumpDebug("Execute::sending " + Command + " and waiting for  " + Prompt);
			
			byte[] b = Encoding.ASCII.GetBytes(Prompt.ToCharArray());
			return _Waitfor(Command, ref b, Timeout);
		}

		internal string Execute(string Command, string Prompt)
		{
			return Execute(Command, Prompt, m_Timeout);
		}

		/// <summary>
		/// Uses the configured prompt as the pattern.
		/// </summary>
		internal string Execute(string Command)
		{
			return _Waitfor(Command, ref m_Prompt, m_Timeout);
		}

		internal void About()
		{
		}

		/// <summary>
		/// Optionally sends a disconnect message, then tears everything down regardless of errors:
		/// state Disconnected with DisconnectedEvent, a new SSHPacket, a closed socket, fresh input
		/// buffers, cleared hashes and session id, a disposed timer, and a final m_Done signal so
		/// no caller stays blocked.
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
							// The message is sent only when not forced, with the channel open and
							// Message non-empty. SSH2 adds reason 11 (by application) before the
							// text and an empty language tag after it.
							if (Message.Length > 0)
							{
								m_SSHPacket.Start(SSH2_MSG_DISCONNECT);
								if (m_SSHPacket.Version == 2)
									m_SSHPacket.OutgoingPacket.PutInt(SSH2_DISCONNECT_BY_APPLICATION);
								m_SSHPacket.OutgoingPacket.PutString(Message);
								if (m_SSHPacket.Version == 2)
									m_SSHPacket.OutgoingPacket.PutString("");
								if (m_State != ExtendedStates.Disconnected)
								{
									SetState(ExtendedStates.Disconnecting);
								}
								byte[] b;
								b = m_SSHPacket.Send();
								SendPacket(ref b);
								b = null;
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				// silent
			}
			
			if (m_State != ExtendedStates.Disconnected)
			{
				SetState(ExtendedStates.Disconnected);
				try
				{
					FireDisconnectedEvent();
				}
				catch (Exception ex)
				{
					// silent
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
				catch (Exception ex)
				{
					// silent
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
				catch (Exception ex)
				{
					// silent - object disposed
				}
				m_Timer = null;
			}
			if (m_Done != null)
				m_Done.Set();
		}
        
		/// <summary>
		/// Moves to Disconnecting before calling _Disconnect, so the ChanOpened check there fails
		/// and no disconnect message is sent.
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
		/// Does nothing when already disconnected, and always skips the disconnect message.
		/// </summary>
		internal void Disconnect(bool Force)
		{
			if (m_State == ExtendedStates.Disconnected)
				return;

            m_LastException = null;
		    _Disconnect("", true);
			
			if (Force)
				SetState(ExtendedStates.Disconnected);
		}

		/// <summary>
		/// The only overload that can send a message, and only while the channel is open.
		/// </summary>
		internal void Disconnect(string Message)
		{
			_Disconnect(Message, false);
		}

        /// <summary>
        /// Checks the settings, resets per-session state, and starts a one-second timer and
        /// BeginConnect. In blocking mode it then waits on m_Done, which the callbacks set when the
        /// channel opens or the attempt fails, and rethrows m_LastException. Each validation
        /// failure also sets m_Done before throwing.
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

            // choose AES ciphers only for ssh2
            if (m_Protocol == SupportedProtocols.SSH1 && (m_Encryption >= EncryptionMethods.Aes))
            {
                m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("SSH1 protocol does not support AES ciphers.");
                if (m_Done != null)
                {
                    m_Done.Set();
                }
                throw (m_LastException);
            }

            if (m_State != ExtendedStates.Disconnected)
            {
                m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");
                if (m_Done != null)
                {
                    m_Done.Set();
                }
                throw (m_LastException);
            }

            if (m_Host.Length == 0)
            {
                m_LastException = new Garmeto.Exceptions.SSH.InvalidSettingException("Please set hostname first.");
                if (m_Done != null)
                {
                    m_Done.Set();
                }
                throw (m_LastException);
            }

            if (m_Protocol != SupportedProtocols.Raw && m_Protocol != SupportedProtocols.Telnet)
            {
                // Raw and Telnet skip the credential checks, since Telnet login is optional
                // auto-login.
                if (m_Authentication == Authentications.Both ||
                    m_Authentication == Authentications.Password)
                {
                    if (m_Login.Length == 0 || m_Password.Length == 0)
                    {
                        m_LastException =
                            new Garmeto.Exceptions.SSH.InvalidSettingException(
                                "Please set login/password combination first.");
                        if (m_Done != null)
                        {
                            m_Done.Set();
                        }
                        throw (m_LastException);
                    }
                }

                if (m_Authentication == Authentications.Both ||
                    m_Authentication == Authentications.PubKey)
                {
                    if (m_Key == null || m_Key.m_Key == null)
                    {
                        m_LastException = new Garmeto.Exceptions.SSH.InvalidSettingException("Please set your private key first.");
                        if (m_Done != null)
                        {
                            m_Done.Set();
                        }
                        throw (m_LastException);
                    }
                }
            }
            // The first SSH2 request always tries method none, and the server's failure reply
            // lists the methods it accepts.
            m_CanNone = true;
            m_authserviceloop = 0;

            m_LastTimer = 0;
            m_LocalTelopts = new int[MAX_TELOPTS];
            m_RemoteTelopts = new int[MAX_TELOPTS];
            for (int i = 0; i < MAX_TELOPTS; i++)
            {
                m_LocalTelopts[i] = m_RemoteTelopts[i] = -1;
            }

            // Raw, Telnet and SSH1 have no channel window, so a nonzero value lets Send's window
            // loop run.
            if (m_Protocol < SupportedProtocols.SSH2)
                m_RemoteWindowSize = 1;

            m_LastException = null;

            if (m_Socket != null)
            {
                try
                {
                    m_Socket.Close();
                }
                catch (Exception ex)
                {
                    // silent
                }
                m_Socket = null;
            }
            m_Socket = new ProxySocket();
            // The socket is non-blocking; all progress arrives through the Begin/End callbacks.
            m_Socket.Blocking = false;

            m_HashBuffer = new Buffer();
            m_HashBufferCopy = new Buffer();

            m_SendCount = 0;

            SetState(ExtendedStates.Connecting);
            m_LastTimer = 0;
            m_Die = false;

            // The old timer is stopped and disposed before a new one starts ticking every 1000 ms,
            // one second from now.
            if (m_Timer != null)
            {
                m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
                m_Timer.Dispose();
                m_Timer = null;
            }
            m_Timer = new System.Threading.Timer(new TimerCallback(MyTimerCallback), this, 1000, 1000);

            DumpDebug("Connect::BeginConnect\r\n");

            m_Socket.Type = ProxyType;
            m_Socket.Hostname = ProxyHostname;
            m_Socket.Login = ProxyLogin;
            m_Socket.Password = ProxyPassword;
            m_Socket.Port = ProxyPort;

            // Releases any caller still blocked on the previous session's events before they are
            // replaced.
            if (m_Done != null)
                m_Done.Set();

            m_Done = null;

            if (m_WaitforDone != null)
                m_WaitforDone.Set();
            m_WaitforDone = null;

            if (m_SendDone != null)
                m_SendDone = null;
            // Only blocking mode gets a connect event; non-blocking callers learn the result from
            // ConnectedEvent.
            if (m_Blocking)
                m_Done = new AutoResetEvent(false);

            try
            {
                m_ConnectAsync = m_Socket.BeginConnect(m_Host, m_Port, new AsyncCallback(ConnectNotification), this);
            }
            catch (Exception ex)
            {
                m_LastException = ex;
            }
            if (m_LastException != null)
            {
                if (m_Done != null)
                    m_Done.Set();
                m_Done = null;

                throw (m_LastException);
            }
            DumpDebug("Connect:end\r\n");

            if (m_Blocking)
            {
                m_LastException = null;

                m_Done.WaitOne();
                m_Done = null;

                if (m_LastException != null)
                {
                    throw (m_LastException);
                }
            }
        }
        
		/// <summary>
		/// Performs the same state check as Connect, before m_Host is overwritten.
		/// </summary>
		internal void Connect(string Host)
		{
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			m_Host = Host;
			Connect();
		}

		/// <summary>
		/// Port is a short, so values above 32767 cannot be passed here.
		/// </summary>
		internal void Connect(string Host, short Port)
		{
			if (m_State != ExtendedStates.Disconnected)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Disconnect first.");				
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			m_Port = Port;
			Connect(Host);
		}

		/// <summary>
		/// For SSH2, EOF is followed by CHANNEL_CLOSE on the server's channel. SSHAuto is refused,
		/// but after ExchangeIdentification m_Protocol is already SSH1 or SSH2.
		/// </summary>
		internal void SendEOF()
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
            
			if (m_Protocol != SupportedProtocols.SSH1 && m_Protocol != SupportedProtocols.SSH2)
			{
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Only valid in SSH protocol.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			byte[] b;
			switch (m_Protocol)
			{
				case SupportedProtocols.SSH1:
					m_SSHPacket.Start(SSH_CMSG_EOF);
					b = m_SSHPacket.Send();
					SendPacket(ref b);
					b = null;
					break;
				    
				case SupportedProtocols.SSH2:
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_EOF);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					b = m_SSHPacket.Send();
					SendPacket(ref b);
					b = null;
					
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_CLOSE);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					b = m_SSHPacket.Send();
					SendPacket(ref b);
					b = null;
					break;
			}
		}

		internal void Send(ref string Text, int Offset, int Len)
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			byte[] b;
			// Text is encoded as ASCII, so characters outside that range become '?'.
			b = Encoding.ASCII.GetBytes(Text.Substring(Offset, Len));
			Send(ref b, 0, b.Length);
			b = null;
		}

		internal void Send(ref string Text)
		{
			byte[] b;
			b = Encoding.ASCII.GetBytes(Text);
			Send(ref b);
			b = null;
		}

		internal void Send(ref byte[] Data)
		{
			Send(ref Data, 0, Data.Length);
		}

		/// <summary>
		/// Queues the bytes, then frames as much as the remote window allows. In blocking mode
		/// Send() repeats until the queue is empty, while the receive callback raises the window as
		/// adjustments arrive. In non-blocking mode, AdjustWindowSize calls Send() for leftover
		/// bytes.
		/// </summary>
		internal void Send(ref byte[] Data, int Offset, int Len)
		{
			lock (m_OutBuffer)
			{
				m_OutBuffer.Append(ref Data, Offset, Len);
			}
			
			if (m_Blocking == true)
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

		internal void SResize(int row, int col)
		{
			try
			{
				switch (m_Protocol)
				{
					case SupportedProtocols.Telnet:
						byte[] b;
						b = new byte[9];
						b[0] = 255;
						b[1] = 250;
						b[2] = TELOPT_NAWS;
						b[3] = (byte) (col / 256);
						b[4] = (byte) (col % 256);
						b[5] = (byte) (row / 256);
						b[6] = (byte) (row % 256);
						b[7] = 255;
						b[8] = 240;
						Send(ref b);
						break;
					    
					case SupportedProtocols.SSH1:
						SSH1_WindowResize(row, col);
						break;
					    
					case SupportedProtocols.SSH2:
					case SupportedProtocols.SSHAuto:
						SSH2_WindowResize(row, col);
						break;
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// SSH1 window-size message: rows, columns, then zero pixel sizes. Unsent data in
		/// m_OutBuffer is cleared first.
		/// </summary>
		void SSH1_WindowResize(int row, int col)
		{
			m_OutBuffer.Clear();
			
			try
			{
				m_SSHPacket.Start(SSH_CMSG_WINDOW_SIZE);
				m_SSHPacket.OutgoingPacket.PutInt(row);
				m_SSHPacket.OutgoingPacket.PutInt(col);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.length);
				
				byte[] b;
				b = m_SSHPacket.Send();
				SendPacket(ref b);
				b = null;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.StackTrace);
			}
		}

		/// <summary>
		/// Sends a window-change request with want-reply 0: columns before rows, then zero pixel
		/// sizes. Unsent output is cleared first.
		/// </summary>
		void SSH2_WindowResize(int row, int col)
		{
			m_OutBuffer.Clear();
			try
			{
				m_SSHPacket.Start(SSH2_MSG_CHANNEL_REQUEST);
				m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
				m_SSHPacket.OutgoingPacket.PutString("window-change");
				m_SSHPacket.OutgoingPacket.PutByte(0);
				m_SSHPacket.OutgoingPacket.PutInt(col);
				m_SSHPacket.OutgoingPacket.PutInt(row);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.PutInt(0);
				m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.length);
				
				byte[] b;
				b = m_SSHPacket.Send();
				SendPacket(ref b);
				b = null;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.StackTrace);
			}
		}
        
		/// <summary>
		/// Frames m_OutBuffer into data messages. Telnet and Raw send the whole buffer as it is.
		/// SSH1 sends stdin or forwarded-channel data in pieces of at most 512 bytes. SSH2 caps
		/// each piece by the remote window and the maximum packet, and subtracts it from the
		/// window. Example: 100000 queued bytes with window 65536 and max packet 32768 give two
		/// 32768-byte messages, leaving the window at 0 and 34464 bytes queued.
		/// </summary>
		internal void Send()
		{
			if (m_State != ExtendedStates.ChanOpened)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidStateException("Invalid state. Connect first.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
            
			byte[] b;
			int rem;
			String s;
			
			switch (m_Protocol)
			{
				case SupportedProtocols.Raw:
				case SupportedProtocols.Telnet:
					SendPacket(ref m_OutBuffer.buff, m_OutBuffer.start, m_OutBuffer.Length);
					lock(m_OutBuffer)
						m_OutBuffer.Clear();
					break;
				    
				case SupportedProtocols.SSH1:
				case SupportedProtocols.SSH2:
				case SupportedProtocols.SSHAuto:
					// SSH1 has no window, so 0 is raised back to 1 to let the loop run.
					if (m_RemoteWindowSize == 0 && m_SSHPacket.Version == 1)
						m_RemoteWindowSize = 1;
                    
					rem = 0;
					while (m_OutBuffer.Length > 0 && m_RemoteWindowSize > 0)
					{
						lock (m_OutBuffer)
						{
							rem = m_OutBuffer.Length;
							
							if (m_Protocol == SupportedProtocols.SSH1)
							{
								if (rem > 512)
								{
									rem = 512;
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
									if (rem > m_RemoteWindowSize)
									{
										rem = (int) m_RemoteWindowSize;
									}
									if (rem > m_RemoteMaxPacket)
									{
										rem = (int) m_RemoteMaxPacket;
									}
								}
								
								m_SSHPacket.Start(SSH2_MSG_CHANNEL_DATA);
								m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
							}
							m_SSHPacket.OutgoingPacket.PutInt(rem);
							m_SSHPacket.OutgoingPacket.Append(ref m_OutBuffer.buff, m_OutBuffer.start, rem);
							m_OutBuffer.Consume(rem);

						    s = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
							DumpDebug("SSH2SendData::sending " + s);

							if (m_SSHPacket.Version == 2)
								m_RemoteWindowSize -= (long) rem;
							
							try
							{
								b = m_SSHPacket.Send();
								SendPacket(ref b);
								b = null;
							}
							catch (Exception ex)
							{
								// silent, remote server probably closed the connection
							}
						}
					}
					
					// workaround to quickly determine that server closed connection
					if (m_RemoteWindowSize == 0 && m_SSHPacket.Version != 2)
						m_RemoteWindowSize = 100;
					break;
			}
		}

		internal byte[] ReceiveData(int BytesCount)
		{
			return _ReceiveData(BytesCount, true);
		}


		/// <summary>
		/// A stored error is thrown once and then cleared. In blocking mode with an empty buffer, a
		/// removing read waits on a new m_Done, which data arrival sets; a peek never waits. With
		/// Remove false, up to BytesCount bytes are copied without being consumed, and null is
		/// returned when nothing is buffered.
		/// </summary>
		internal byte[] _ReceiveData(int BytesCount, bool Remove)
		{
		    Exception ex;
		    if (m_LastException != null)
			{
				ex = m_LastException;
				m_LastException = null;
				throw (ex);
			}

            if (m_Blocking == true)
            {
                if (PlainInbuf.Length == 0)
                {
                    if (Remove == true)
                    {
                        m_Done = new AutoResetEvent(false);
                        m_LastException = null;

                        if (PlainInbuf.Length == 0)
                            m_Done.WaitOne();
                    }
                }
            }

			byte[] b = null;
			if (Remove == false)
			{
				if (BytesCount > PlainInbuf.Length)
				{
					BytesCount = PlainInbuf.Length;
				}
				
				if (BytesCount > 0)
				{
					b = PlainInbuf.Copy(BytesCount);
				}
				
				return b;
			}
			else
			{
				lock (this)
				{
					b = PlainInbuf.GetBytes(BytesCount);
				}
				return b;
			}
		}

		internal byte[] PeekData()
		{
			m_LastException = null;
			return _ReceiveData(false);
		}

		internal byte[] ReceiveData()
		{
			return _ReceiveData(true);
		}

		internal byte[] _ReceiveData(bool Remove)
		{
			return ReceiveData(PlainInbuf.Length);
		}

		/// <summary>
		/// GetNextLine returns null until a complete line is buffered. In blocking mode each miss
		/// waits on m_Done for more data and rethrows any error stored meanwhile.
		/// </summary>
		internal string ReceiveLine()
		{
			string s;
			do
			{
				s = PlainInbuf.GetNextLine();
				if (s == null && m_Blocking)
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
                        Exception ex = m_LastException;
						m_LastException = null;
						throw (ex);
					}
				}
			}
			while (s == null && m_Blocking);
			
			return s;
		}

		/// <summary>
		/// Restores start after reading, so the line stays in the buffer. Throws when no complete
		/// line is available.
		/// </summary>
		internal string PeekLine()
		{
			m_LastException = null;
			string s = "";

			int o = PlainInbuf.start;
			s = PlainInbuf.GetNextLine();
			PlainInbuf.start = o;
			if (s == null)
			{
				throw new Exception("None available.");
			}

			return s;
		}
            
		internal string Peek()
		{
			m_LastException = null;
			return _Receive(false);
		}

		internal string Receive()
		{
			return _Receive(true);
		}

		/// <summary>
		/// int.MaxValue is clamped to the buffered length in _Receive, so this reads everything
		/// available.
		/// </summary>
		internal string _Receive(bool Remove)
		{	
			return _Receive(2147483647, Remove);
		}

		internal string Receive(int BytesCount)
		{
			return _Receive(BytesCount, true);
		}

		/// <summary>
		/// Waits like _ReceiveData, but not once disconnected, and after the wait it rethrows a
		/// stored error only if no data arrived. BytesCount 0 or larger than the buffer means all
		/// buffered bytes. A peek of an empty buffer returns an empty string, which also keeps the
		/// consuming branch below from running.
		/// </summary>
		internal string _Receive(int BytesCount, bool Remove)
		{
		    Exception ex;
		    if (m_LastException != null)
			{
				ex = m_LastException;
				m_LastException = null;
				throw (ex);
			}

            if (m_Blocking == true)
            {
                if (PlainInbuf.Length == 0)
                {
                    if (Remove == true)
                    {
                        DumpDebug("Receive:blocking loop entered\r\n");

                        if (PlainInbuf.Length == 0)
                        {
                            if (Remove == true && m_State != ExtendedStates.Disconnected)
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
                            Exception ex1 = m_LastException;
                            m_LastException = null;

                            throw (ex1);
                        }
                    }
                }
            }

			DumpDebug("Receive:afterblock\r\n");
            
            string Result = null;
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
				
				if (Remove == false)
				{
					char[] Chars = null;
                    if (BytesCount > 0)
					{
						byte[] Bytes = PlainInbuf.Copy(BytesCount);
						Chars = new char[Bytes.Length];
						Chars = Encoding.ASCII.GetChars(Bytes, 0, Bytes.Length);
					}
					Result = new string(Chars);
				}
				
				if (Result == null)
				{
					byte[] Bytes = PlainInbuf.GetBytes(BytesCount);
					char[] Chars = Encoding.ASCII.GetChars(Bytes, 0, Bytes.Length);
					Bytes = null;
					Result = new string(Chars);
				}
            }
            return Result;
        }

		/// <summary>
		/// Collects the server's identification line, picks the protocol version from it and
		/// switches m_SSHPacket to the matching packet class. For SSH2 it records both version
		/// strings in m_HashBuffer. It sets m_HmacBug for matching server versions and sends the
		/// client line. Returns 0 while no newline has arrived and 1 when done; mismatches throw.
		/// </summary>
		int ExchangeIdentification(int bytes)
		{
			DumpDebug("ExchangeIdentification:start2\r\n");
			
			m_ExchangeBuffer.Append(ref recbuff, 0, bytes);
            
			DumpDebug("ExchangeIdentification:received " + new string(Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, bytes)) + " \r\n");
            
			int i, j;
			int tmp = m_ExchangeBuffer.Length;
			bool found = false;
			for (i = 0; i < m_ExchangeBuffer.Length && (!found); i++)
			{
			    if (m_ExchangeBuffer.buff[i] == (byte)'\n')
			    {
			        found = true;
			    }
			}

            if (!found)
			{
				// Without a newline within 1024 bytes the line is rejected, so it cannot grow
				// without limit.
				if (tmp > 1024)
				{
					m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server identification string too long (more than 1024 bytes, possibly invalid).");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (m_LastException);
				}
				return 0;
			}
            
			// Bytes after the newline already belong to the binary packet stream.
			if (tmp > i)
			{
				CipherInbuf.Append(ref m_ExchangeBuffer.buff, i, tmp - i);
			}

			m_ExIdent = null;

			// Reads the digits after "SSH-": j is the major version at index 4, and i is the minor
			// version at index 6, extended by index 7 when that byte is a digit. "SSH-1.99-x"
			// gives 1 and 99 (SSH2 unless SSH1 was forced), "SSH-1.5-x" gives 1 and 5, and
			// "SSH-2.0-x" gives 2 and 0, since '-' is not a digit.
			j = m_ExchangeBuffer.buff[4] - 48;
			i = m_ExchangeBuffer.buff[6] - 48;
			if (m_ExchangeBuffer.buff[7] - 48 >= 0 && m_ExchangeBuffer.buff[7] - 48 <= 9)
			{
				i *= 10;
				i += m_ExchangeBuffer.buff[7] - 48;
			}
			switch (j)
			{
				case 1:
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
					else if (m_Protocol == SupportedProtocols.SSH1 || m_Protocol == SupportedProtocols.SSHAuto)
					{
						// SSH1 servers need minor version 3 or later.
						if (i >= 3)
						{
							m_Protocol = SupportedProtocols.SSH1;
						}
						else
						{
                            m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Remote server protocol version too old.");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							throw (m_LastException);
						}
					}
					else
					{
						m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Version mismatch, server version is SSH1.");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw (m_LastException);
					}
					break;
				case 2:
					if (m_Protocol == SupportedProtocols.SSH2 || m_Protocol == SupportedProtocols.SSHAuto)
					{
                        m_Protocol = SupportedProtocols.SSH2;
					}
					else
					{
						m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Version mismatch, server version is SSH2.");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw (m_LastException);
					}
					break;
				default:
					m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Version mismatch.");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (m_LastException);
			}
            
			String clientVersion;
			clientVersion = "SSH-";
			if (m_SSHPacket == null)
			{
				m_SSHPacket = new SSHPacket();
			}
            
			// The configured cipher is carried over to the new packet object.
			if (m_Protocol == SupportedProtocols.SSH1)
			{
				clientVersion += "1.5";
				SSHPacket B;
				B = m_SSHPacket;
				m_SSHPacket = new SSH1Packet();
				m_SSHPacket.EncryptionMethod = B.EncryptionMethod;
			}
			else
			{
				clientVersion += "2.0";
				SSHPacket B;
				B = m_SSHPacket;
				m_SSHPacket = new SSH2Packet();
				m_SSHPacket.EncryptionMethod = B.EncryptionMethod;
			}
			
			clientVersion += "-Garmeto.Net\r\n";
            
			DumpDebug("ExchangeIdentification:sent " + clientVersion + " \r\n");

			if (m_Protocol == SupportedProtocols.SSH2)
			{
				// Builds the start of the exchange hash: client version, then server version, each
				// as a length-prefixed string without CR/LF. Example: "SSH-2.0-Garmeto.Net" is
				// stored as length 19 followed by those bytes. Setting i past the end stops each
				// loop at the first line break.
				m_HashBuffer.Clear();
				byte[] versionBytes;
				versionBytes = Encoding.UTF8.GetBytes(clientVersion);
				for (i = 0; i < versionBytes.Length; i++)
				{
					if (versionBytes[i] == '\r' || versionBytes[i] == '\n')
					{
						m_HashBuffer.PutInt(i);
						m_HashBuffer.Append(ref versionBytes, 0, i);
						i = versionBytes.Length + 1;
					}
				}
				for (i = 0; i < tmp; i++)
				{
					if (m_ExchangeBuffer.buff[i] == '\r' || m_ExchangeBuffer.buff[i] == '\n')
					{
						m_HashBuffer.PutInt(i);
						m_HashBuffer.Append(ref m_ExchangeBuffer.buff, 0, i);
                        m_RemoteIdentification = new string(Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, i));
						i = tmp + 1;
					}
				}
			}
            else
            {
                for (i = 0; i < bytes; i++)
                {
                    if (m_ExchangeBuffer.buff[i] == '\r' || m_ExchangeBuffer.buff[i] == '\n')
                    {
                        m_RemoteIdentification = new string(Encoding.ASCII.GetChars(m_ExchangeBuffer.buff, 0, i));
                        i = bytes + 1;
                    }
                }
            }


			// Skips past the second '-' to reach the server software version, and sets m_HmacBug
			// for the listed prefixes. Failures on short text are swallowed by the empty catch.
			try
			{
				i = 0;
				while (m_ExchangeBuffer.buff[i] != '-')
				{
					i++;
				}
				if (m_ExchangeBuffer.buff[i] == '-')
				{
					i++;
				}
				while (m_ExchangeBuffer.buff[i] != '-')
				{
					i++;
				}
				if (m_ExchangeBuffer.buff[i] == '-')
				{
					i++;
				}
				string s0 = System.Text.Encoding.ASCII.GetString(m_ExchangeBuffer.buff, 0, m_ExchangeBuffer.buff.Length).Substring(i);
				i = 0;
				m_HmacBug = false;
				if (s0.Substring(0, 5) == "2.1.0" || s0.Substring(0, 4) == "2.0." ||
				    s0.Substring(0, 5) == "2.3.0" || 
					s0.Substring(0, 5) == "2.2.0" || 
					s0.Substring(0, 5) == "2.1.")
				{
					m_HmacBug = true;
				}
			}
            catch { 
            }
            
            byte[] ss = System.Text.Encoding.ASCII.GetBytes(clientVersion);
			// Sent synchronously, bypassing SendPacket and its counters.
			m_Socket.Send(ss);

			DumpDebug("ExchangeIdentification:end\r\n");

			return 1;
		}

		void SendPacket(ref byte[] data)
		{
			SendPacket(ref data, 0, data.Length);
		}
		
		/// <summary>
		/// Starts an asynchronous send and counts it; in blocking mode it waits on m_SendDone until
		/// every outstanding send has completed. The first branch (identification, disconnecting,
		/// Telnet, Raw) also resets the idle counter and stores send errors in m_LastException,
		/// while SSH packet traffic drops them. data is set to null on return.
		/// </summary>
		void SendPacket(ref byte[] data, int start, int len)
		{
			DumpDebug("SendPacket:start\r\n");
            
			if (m_State == ExtendedStates.ExchangingIdentification ||
				m_State == ExtendedStates.Disconnecting ||
				m_Protocol == SupportedProtocols.Telnet ||
                m_Protocol == SupportedProtocols.Raw)
			{
				// we are sending an identification, there cannot be any outstanding
				// send operations
				m_LastTimer = 0;
				
				try
				{
					lock (m_SendSyncObject)
					{
						// Only the first of several overlapping sends creates the event, so a
						// blocking caller waits for all of them.
						if (m_Blocking && m_SendCount == 0)
						{
							m_SendDone = new AutoResetEvent(false);
						}

                        m_SendCount++;
					}
                    DumpDebug("BeginSend1 start\r\n");
                    m_Socket.BeginSend(data, start, len, SocketFlags.None, new AsyncCallback(SendNotification), this);

					if (m_Blocking)
						m_SendDone.WaitOne(); // wait for BeginSend to complete

					m_SendDone = null;
                    DumpDebug("BeginSend1 end\r\n");
				}
				catch (Exception ex)
				{
					m_LastException = ex;
				}
				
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
						m_SendDone.WaitOne();	// wait for BeginSend to complete
					
					m_SendDone = null;
				}
				catch (Exception ex)
				{
					// silent
				}
				
				data = null;
			}
			DumpDebug("SendPacket:end\r\n");
		}

		/// <summary>
		/// Handles SSH1 PUBLIC_KEY. It reads two RSA keys, picks a cipher from the server's mask,
		/// checks the fingerprint, sends the session key encrypted under both keys, turns
		/// encryption on and moves to ChanNegotiating.
		/// </summary>
		void GetPublicKey()
		{
			DumpDebug("GetPublicKey:start\r\n");
			
			byte[] cookie;
			cookie = null;
			
			RSAParameters hostpub;
			
			RSAParameters servpub;
			
			hostpub = new RSAParameters();
			servpub = new RSAParameters();

			int i;

			Buffer b = m_SSHPacket.IncomingPacket;
			Buffer c = m_SSHPacket.OutgoingPacket;
			
			cookie = b.GetBytes(8);     // cookie - 8 bytes
			b.GetInt();                     // server key
			
			// process public host key
			int s = b.GetByte() * 256 + b.GetByte();
			// Each number is a 16-bit bit count followed by (bits+7)/8 bytes: 1024 bits take 128
			// bytes, and a 17-bit exponent takes 3.
			int r = (s + 7) / 8;
			hostpub.Exponent = b.GetBytes(r);       // public exponent - bignum
			s = b.GetByte() * 256 + b.GetByte();
			r = (s + 7) / 8;
			hostpub.Modulus = b.GetBytes(r);      // public modulus - bignum
			// process public server key
			b.GetInt();                     // server keylen - not used really
			s = b.GetByte() * 256 + b.GetByte(); // server keylen
			r = (s + 7) / 8;
			servpub.Exponent = b.GetBytes(r);       // public exponent - bignum
			s = b.GetByte() * 256 + b.GetByte(); // server keylen
			r = (s + 7) / 8;
			servpub.Modulus = b.GetBytes(r);      // public modulus - bignum
			
			// process protocol flags byte
			b.GetInt();                     // protocol flags (ignored)
			// With Auto, the first supported cipher of 3DES, Blowfish and DES wins. The enum value
			// is the bit position, so 3DES tests 1<<3 = 8, Blowfish 64 and DES 4.
			int cipher_mask  = (int)b.GetInt();
			
			// we support only 3DES, Blowfish and DES cipher
			// choose in the correct order of preference
			if (m_Encryption == EncryptionMethods.Auto && ((cipher_mask & (1 << (int)EncryptionMethods.TripleDes)) > 0))
			{
				DumpDebug("GetPublicKey::Selected 3DES encryption\r\n");
				m_Encryption = EncryptionMethods.TripleDes;
			}
			
			if (m_Encryption == EncryptionMethods.Auto && ((cipher_mask & (1 << (int)EncryptionMethods.Blowfish)) > 0))
			{
				DumpDebug("GetPublicKey::Selected Blowfish encryption\r\n");
				m_Encryption = EncryptionMethods.Blowfish;
			}
			
			if (m_Encryption == EncryptionMethods.Auto && ((cipher_mask & (1 << (int)EncryptionMethods.Des)) > 0))
			{
				DumpDebug("GetPublicKey::Selected DES encryption\r\n");
				m_Encryption = EncryptionMethods.Des;
			}
			
			// An explicit choice the server lacks, or Auto with none of the three offered (bit 0
			// is then tested), ends the connect.
			if ((cipher_mask & (1 << (int)m_Encryption)) == 0)
			{
				// disconnect - could not find a suitable cipher 
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server does not support any of available algorithms!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}                
			
			// process authentication mask
			int auth_mask = (int)b.GetInt();
			// Bit 3 of the authentication mask must be set, because only password login follows.
			if ((auth_mask & 8) == 0)
			{
				// disconnect - password authentication not supported
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server does not support password authentication!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
            
			// check host key fingerprint
			byte[] fp = CheckHostKey(ref servpub.Modulus, ref servpub.Exponent);
			// The fingerprint is MD5 over the modulus and exponent of the second key read above.
			if (FireFingerPrintEvent(ref fp, "", true) == false)
			{
				// do not accept
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server key fingerprint mismatch!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			fp = null;
            
			// calculate session key 
			// the client generates RANDKEY what will be the session key
			byte[] psk;
			// The session id is MD5 of the two moduli and the cookie. The first 16 of the 32
			// random key bytes are XORed with it before encryption, while the cipher itself uses
			// the unmixed key.
			psk = ComputeSessionKey(ref cookie, ref servpub.Modulus, ref hostpub.Modulus);
            
			// generate random key bytes
			byte[] rndkey;
            rndkey = new byte[32];
            RandomNumberGenerator rnd = RandomNumberGenerator.Create();
            rnd.GetBytes(rndkey);
			
			// xor with first 16 bytes
			byte[] kk = new byte[32];
			for (i = 0; i < 32; i++)
			{
				kk[i] = rndkey[i];
				if (i < 16)
				{
					kk[i] ^= psk[i];
				}
			}

            // modulus with rsa crypto
		    CspParameters csp = new CspParameters();
		    csp.Flags = CspProviderFlags.UseMachineKeyStore;

		    RSACryptoServiceProvider rsa1 = new RSACryptoServiceProvider(csp);
		    RSACryptoServiceProvider rsa2 = new RSACryptoServiceProvider(csp);

		    rsa1.ImportParameters(hostpub);
		    rsa2.ImportParameters(servpub);

		    // The key with the smaller modulus encrypts first, so the larger one can hold the
		    // result. false selects PKCS#1 v1.5 padding.
		    if (hostpub.Modulus.Length > servpub.Modulus.Length)
			{
			    kk = rsa2.Encrypt(kk, false);
                kk = rsa1.Encrypt(kk, false);
            }
			else
			{
			    kk = rsa1.Encrypt(kk, false);
                kk = rsa2.Encrypt(kk, false);
            }

			// Layout: cipher number, cookie, a 16-bit bit count of 1024 (bytes 4, 0), the
			// encrypted key, and a 32-bit flags value of 3.
			m_SSHPacket.Start(SSH_CMSG_SESSION_KEY);
			c.PutByte((byte)m_Encryption);
			c.Append(ref cookie);
			int G = 1024;
			c.PutByte((byte)(G / 256));
			c.PutByte((byte)(G % 256));
			c.Append(ref kk);
			c.PutInt(3L);

			byte[] bt;
			// The packet is built before CipherActive is set, so it goes out in clear and only
			// later traffic is encrypted.
			bt = m_SSHPacket.Send();
			m_SSHPacket.CipherActive = true;
			m_SSHPacket.SetCrypto(m_Encryption, rndkey, null);

			// A handler that rejects the algorithms ends the session before the key is sent.
			if (FireCryptoInformationEvent("SSH1", m_RemoteIdentification, ((SSH1Packet)m_SSHPacket).servercipher.Name, ((SSH1Packet)m_SSHPacket).clientcipher.Name, "ssh-rsa") == false)
			{
				Disconnect(true);
				return ;
			}
			
			SetState(ExtendedStates.ChanNegotiating);
            
            m_Socket.Send(bt);
            DumpDebug("GetPublicKey:end\r\n");
		}
        
		/// <summary>
		/// MD5 over hostkey_n, publickey_n and cookie, in that order, giving 16 bytes.
		/// </summary>
		byte[] ComputeSessionKey(ref byte[] cookie, ref byte[] hostkey_n, ref byte[] publickey_n)
		{
			DumpDebug("ComputeSessionKey:start\r\n");
			
			MD5CryptoServiceProvider MD5CSP = new MD5CryptoServiceProvider();
			byte[] buffer = new byte[hostkey_n.Length + publickey_n.Length + cookie.Length];
			
			Array.Copy(hostkey_n, 0, buffer, 0, hostkey_n.Length);
			Array.Copy(publickey_n, 0, buffer, hostkey_n.Length, publickey_n.Length);
			Array.Copy(cookie, 0, buffer, hostkey_n.Length + publickey_n.Length, cookie.Length);
			
			DumpDebug("ComputeSessionKey:end\r\n");
			return MD5CSP.ComputeHash(buffer);
		}

		/// <summary>
		/// MD5 over the modulus followed by the exponent.
		/// </summary>
		byte[] CheckHostKey(ref byte[] hostkey_n, ref byte[] hostexp_n)
		{
			DumpDebug("CheckHostKey:start\r\n");
			
			MD5CryptoServiceProvider MD5CSP = new MD5CryptoServiceProvider();
			byte[] b = new byte[hostkey_n.Length + hostexp_n.Length];
			
			Array.Copy(hostkey_n, 0, b, 0, hostkey_n.Length);
			Array.Copy(hostexp_n, 0, b, hostkey_n.Length, hostexp_n.Length);
			
			DumpDebug("CheckHostKey:end\r\n");
			return MD5CSP.ComputeHash(b);
		}

		/// <summary>
		/// MD5 over the whole SSH2 host key blob.
		/// </summary>
		byte[] CheckHostKey(ref byte[] hostkey)
		{
			DumpDebug("CheckHostKey2:start\r\n");

			MD5CryptoServiceProvider MD5CSP = new MD5CryptoServiceProvider();
			DumpDebug("CheckHostKey2:end\r\n");
			return MD5CSP.ComputeHash(hostkey);
		}

		/// <summary>
		/// Dispatches one SSH1 message. SUCCESS and FAILURE replies drive the login chain
		/// ChanNegotiating → ChanAuth → ChanPty → ChanOpening → ChanOpened, each reply triggering
		/// the next request. Data messages go to PlainInbuf, and close or disconnect messages end
		/// the session.
		/// </summary>
		void DoSsh1Packet(int type)
		{
			DumpDebug("DoSSH1Packet:start type=" + type.ToString() + "\r\n");

			switch (type)
			{
				case SSH_SMSG_PUBLIC_KEY:
					GetPublicKey();
					break;
                    
				case SSH_SMSG_SUCCESS:
				case SSH_SMSG_FAILURE:
					// FAILURE is expected in ChanAuth, where the server asks for a password after
					// the user name. Elsewhere it ends the connect; in ChanPty or ChanOpening it
					// follows the password and is reported as a wrong password.
					if (type == SSH_SMSG_FAILURE && m_State != ExtendedStates.ChanAuth)
					{
						if (m_State == ExtendedStates.ChanPty || m_State == ExtendedStates.ChanOpening)
						{
							m_LastException = new Garmeto.Exceptions.SSH.AuthorizationException("Server returned the error: Invalid password!");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							throw (m_LastException);
						}
						
						m_LastException = new Exception("Server returned an error!");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						throw (m_LastException);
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
							if (m_Command.Length > 0 || m_AllocatePty == false)
							{
								SetState(ExtendedStates.ChanOpening);
							}
							else
							{
								SetState(ExtendedStates.ChanPty);
							}
                            
							m_SSHPacket.Start(SSH_CMSG_AUTH_PASSWORD);
							byte[] MyBytes;
							// The password is NUL-terminated and padded with random bytes to at
							// least 32 bytes: "abc" becomes 3 letters, a 0 and 28 random bytes,
							// sent as a 32-byte string.
							MyBytes = new byte[System.Math.Max(32, m_Password.Length + 1)];
							Encoding.ASCII.GetBytes(m_Password, 0, m_Password.Length, MyBytes, 0);
							MyBytes[m_Password.Length] = (byte) 0;
							Random rngPass = new Random();
                            for (int k = m_Password.Length + 1; k < 32; k++)
							{
                                MyBytes[k] = (byte)rngPass.Next();
							}
							
							m_SSHPacket.OutgoingPacket.PutInt(MyBytes.Length);
							m_SSHPacket.OutgoingPacket.Append(ref MyBytes);
							m_Socket.Send(m_SSHPacket.Send());
							break;
						    
						case ExtendedStates.ChanPty:
							SetState(ExtendedStates.ChanOpening);
							// Pty request: terminal type, rows, columns, zero pixel sizes, then
							// mode bytes 192 and 193, each with 38400, and a closing 0.
							m_SSHPacket.Start(SSH_CMSG_REQUEST_PTY);
							m_SSHPacket.OutgoingPacket.PutString(m_TerminalType);
							m_SSHPacket.OutgoingPacket.PutInt(m_Rows);
							m_SSHPacket.OutgoingPacket.PutInt(m_Columns);
							m_SSHPacket.OutgoingPacket.PutInt(0);
							m_SSHPacket.OutgoingPacket.PutInt(0);
							m_SSHPacket.OutgoingPacket.PutByte(192);
							m_SSHPacket.OutgoingPacket.PutInt(38400L);
							m_SSHPacket.OutgoingPacket.PutByte(193);
							m_SSHPacket.OutgoingPacket.PutInt(38400L);
							m_SSHPacket.OutgoingPacket.PutByte(0);
							m_Socket.Send(m_SSHPacket.Send());
							break;
						    
						case ExtendedStates.ChanOpening:
							// A command runs through EXEC_CMD unless forwarding. A forward instead
							// opens a shell and then asks for a port connection.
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
							
							if (m_ForwardHost.Length > 0)
							{
								// Channel to forward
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

				case SSH_SMSG_STDOUT_DATA:
					int i1;
					i1 = (int)m_SSHPacket.IncomingPacket.GetInt();
					// Lengths of 262144 or more are dropped without reading the data.
					if (i1 < 262144)
					{
						byte[] b1;
						b1 = m_SSHPacket.IncomingPacket.GetBytes(i1);
						DumpDebug("DoSSH1Packet::Stdout text:--------\r\n");
						DumpDebug(new string(Encoding.ASCII.GetChars(b1)));
						DumpDebug("\r\nDoSSH1Packet::Stdout text end -----\r\n");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						
						if (m_ForwardHost.Length == 0)
						{
							PlainInbuf.Append(ref b1);
							if (m_WaitforDone != null)
							{
								m_WaitforDone.Set();
							}
						}
					}
					break;


				case SSH_SMSG_STDERR_DATA:
					int i;
					i = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (i < 262144)
					{
						byte[] b;
						b = m_SSHPacket.IncomingPacket.GetBytes(i);
						
						// Standard error is delivered, mixed into PlainInbuf, only when
						// m_ShowDebugMessages is set.
						if (m_ShowDebugMessages)
						{
							DumpDebug("DoSSH1Packet::StdErr text:--------\r\n");
							DumpDebug(new string(Encoding.ASCII.GetChars(b)));
							DumpDebug("\r\nDoSSH1Packet::StdErr text end -----\r\n");
							if (m_Done != null)
							{
								m_Done.Set();
							}
							
							if (m_ForwardHost.Length == 0)
							{
								PlainInbuf.Append(ref b);
								if (m_WaitforDone != null)
								{
									m_WaitforDone.Set();
								}
							}
						}
					}
					break;

				case SSH_MSG_CHANNEL_CLOSE:
					if (type == SSH_MSG_CHANNEL_CLOSE)
					{
						// send disconnect message
						m_SSHPacket.Start(SSH_MSG_DISCONNECT);
						// An empty reason string, encoded as length 0.
						m_SSHPacket.OutgoingPacket.PutInt(0L);
						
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

				case SSH_MSG_DISCONNECT:
					int reason;
					// The reason is a length-prefixed string, and it becomes the text of the
					// exception thrown to the receive callback.
					reason = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (reason < 262144)
					{
						byte[] b;
						b = m_SSHPacket.IncomingPacket.GetBytes(reason);
						
						string reasonText = "Server disconnect: " + new string(Encoding.ASCII.GetChars(b, 0, reason));
                        m_LastException = new Garmeto.Exceptions.SSH.ProtocolException(reasonText);
						if (m_Done != null)
						{
							m_Done.Set();
						}
                        
						throw (m_LastException);
					}
					break;


                case SSH_MSG_CHANNEL_DATA:
					// Skips the channel number.
					m_SSHPacket.IncomingPacket.GetInt();
					int len = (int)m_SSHPacket.IncomingPacket.GetInt();
					if (len < 262144)
					{
						byte[] b;
						b = m_SSHPacket.IncomingPacket.GetBytes(len);
						
						DumpDebug("DoSSH1Packet::Stdout text:--------\r\n");
						DumpDebug(new string(Encoding.ASCII.GetChars(b)));
						DumpDebug("\r\nDoSSH1Packet::Stdout text end -----\r\n");
						if (m_Done != null)
						{
							m_Done.Set();
						}
						
						PlainInbuf.Append(ref b);
						if (m_WaitforDone != null)
						{
							m_WaitforDone.Set();
						}
					}
					break;

				case SSH_SMSG_EXITSTATUS:
					m_ExitStatus = (int)m_SSHPacket.IncomingPacket.GetInt();
					break;
                
                case SSH_MSG_DEBUG:
			        DumpDebug("DoSSH1Packet:DEBUG reached\r\n");
                    break;
                    
				default:
					DumpDebug("DoSSH1Packet:Unknown packet received! In real life I would terminate now\r\n");
					break;
			}
			DumpDebug("DoSSH1Packet:end\r\n");
		}

		/// <summary>
		/// Dispatches one SSH2 message to its handler. Key exchange, authentication and channel
		/// setup each continue in the handler for the message that answers the previous step.
		/// Unknown types end the session with a ProtocolException.
		/// </summary>
		void DoSsh2Packet(int type)
		{
			DumpDebug("DoSSH2Packet:start type=" + type.ToString() + "\r\n");

            switch (type)
			{
				case SSH2_MSG_IGNORE:
				case SSH2_MSG_UNIMPLEMENTED:
				case SSH2_MSG_DEBUG:
				case SSH2_MSG_KEXDH_INIT:
					break;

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
					
				case SSH2_MSG_DISCONNECT:
				case SSH2_MSG_CHANNEL_CLOSE:
                    // Only marks the session; ReceiveNotificationSSHReal closes it after
                    // delivering buffered data.
                    m_Die = true;
					break;

                case SSH2_MSG_CHANNEL_EOF:
					// Answers the server's EOF with our own, and a forwarding session then
					// disconnects outright.
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_EOF);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
					byte[] Reply = m_SSHPacket.Send();
					SendPacket(ref Reply);
					Reply = null;

					if (m_ForwardHost.Length > 0)
					{
						m_SSHPacket.Start(SSH2_MSG_DISCONNECT);
						m_SSHPacket.OutgoingPacket.PutInt(SSH2_DISCONNECT_BY_APPLICATION);
						m_SSHPacket.OutgoingPacket.PutString("Session closed ok");
						m_SSHPacket.OutgoingPacket.PutString("en");
						Reply = m_SSHPacket.Send();
						SendPacket(ref Reply);
						Reply = null;
					}
					break;
					
				case SSH2_MSG_USERAUTH_PK_OK:
					// Message 60 means PK_OK after a public-key query and INFO_REQUEST after
					// keyboard-interactive.
					if (m_IsPubKeyAuth)
						SendPrivSignature();
					else
						SendKeyboardAuthResponse();
					break;

				case SSH2_MSG_USERAUTH_FAILURE:
				case SSH2_MSG_USERAUTH_SUCCESS:
				case SSH2_MSG_USERAUTH_BANNER:
					CheckUserAuth(type);
					break;

				case SSH2_MSG_CHANNEL_OPEN_FAILURE:
                    if (m_ForwardHost.Length > 0)
                        m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server rejected port forwarding.");
                    else
					    m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Invalid data received from remote server. Could not open channel.");
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (m_LastException);
					
				case SSH2_MSG_CHANNEL_OPEN_CONFIRMATION:
					SendChanRequest();					
					break;
					
				case SSH2_MSG_CHANNEL_FAILURE:
					// In ChanOpening the failure answers the shell or exec request; before that it
					// answers pty-req.
					if (m_State != ExtendedStates.ChanOpening)
					{
						m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Could not obtain channel pty on remote server.");
					}
					else
					{
						m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Failed to execute command or shell.");
					}
					if (m_Done != null)
					{
						m_Done.Set();
					}
					
					throw (m_LastException);
					
				case SSH2_MSG_CHANNEL_SUCCESS:
					// Each CHANNEL_SUCCESS advances StartShell one step: after pty-req it sends
					// the shell request, and after that it opens the session.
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

				case SSH2_MSG_GLOBAL_REQUEST:
					// Global requests are refused only when the server wants a reply.
					m_SSHPacket.IncomingPacket.GetString();
					if (m_SSHPacket.IncomingPacket.GetByte() != 0)
					{
						m_SSHPacket.Start(SSH2_MSG_REQUEST_FAILURE);
						byte[] Failure = m_SSHPacket.Send();
						SendPacket(ref Failure);
					}
					break;
					
				default:
					String s;
					s = "Invalid packet type (";
					s += type;
					s += ") received.";
					
					m_LastException = new Garmeto.Exceptions.SSH.ProtocolException(s);
					
					if (m_Done != null)
					{
						m_Done.Set();
					}
					
					throw (m_LastException);
			}
			
			DumpDebug("DoSSH2Packet:end\r\n");
		}

		/// <summary>
		/// Answers the server's KEXINIT. It takes the rest of the payload for the hash, lets
		/// SSH2Packet choose algorithms from the server's lists, sends the client's KEXINIT and
		/// adds both KEXINIT payloads to the exchange-hash buffer. It then sends KEXDH_INIT with a
		/// fresh e at once, without waiting.
		/// </summary>
		void KexInit()
		{
			DumpDebug("KexInit:start\r\n");

            
			// process incoming KEXINIT
			byte[] payload = m_SSHPacket.IncomingPacket.GetBytes(m_SSHPacket.IncomingPacket.Length);// get payload length
            
			// prepare outcoming KEXINIT - continues on end of this function
			m_SSHPacket.Start(SSH2_MSG_KEXINIT);
            
			// preferred algorithms
			
			((SSH2Packet)m_SSHPacket).m_HmacBug = m_HmacBug;
			((SSH2Packet)m_SSHPacket).ChooseCrypto(payload);
						
			// first, sent an offer
			// if a single cipher is set, offer only that one
			
			Buffer b1 = new Buffer();
			// 16-byte cookie from System.Random, followed by the name-lists for key exchange, host
			// key, the two cipher directions, the two MAC directions and the two compression
			// directions, then zero-filled trailing fields.
			byte[] b2 = new byte[16];
            Random rngKex = new Random();
			rngKex.NextBytes(b2);
			b1.Append(ref b2);             // cookie
			b1.PutString("diffie-hellman-group14-sha1,diffie-hellman-group1-sha1");
			b1.PutString("ssh-rsa,ssh-dss");
			
			// The cipher list is written twice, once per direction. A specific choice offers only
			// that cipher, and Des is offered as 3des-cbc.
			switch (m_Encryption)
			{
				case EncryptionMethods.Blowfish:
					b1.PutString("blowfish-cbc");
					break;

				case EncryptionMethods.Des:
				case EncryptionMethods.TripleDes:
					b1.PutString("3des-cbc");
					break;

				case EncryptionMethods.Aes128:
					b1.PutString("aes128-cbc");
					break;

				case EncryptionMethods.Aes192:
					b1.PutString("aes192-cbc");
					break;

				case EncryptionMethods.Aes256:
					b1.PutString("aes256-cbc");
					break;

				case EncryptionMethods.Aes:
					b1.PutString("aes128-cbc,aes192-cbc,aes256-cbc");
					break;

				case EncryptionMethods.None:
					b1.PutString("none");
					break;

				default:
					b1.PutString("aes128-cbc,3des-cbc,blowfish-cbc,aes192-cbc,aes256-cbc");
					break;
			}

			switch (m_Encryption)
			{
				case EncryptionMethods.Blowfish:
					b1.PutString("blowfish-cbc");
					break;

				case EncryptionMethods.Des:
				case EncryptionMethods.TripleDes:
					b1.PutString("3des-cbc");
					break;

				case EncryptionMethods.Aes128:
					b1.PutString("aes128-cbc");
					break;

				case EncryptionMethods.Aes192:
					b1.PutString("aes192-cbc");
					break;

				case EncryptionMethods.Aes256:
					b1.PutString("aes256-cbc");
					break;

				case EncryptionMethods.Aes:
					b1.PutString("aes128-cbc,aes192-cbc,aes256-cbc");
					break;

				case EncryptionMethods.None:
					b1.PutString("none");
					break;

                default:
					b1.PutString("aes128-cbc,3des-cbc,blowfish-cbc,aes192-cbc,aes256-cbc");
					break;
			}

            b1.PutString("hmac-sha1,hmac-md5,none");

			b1.PutString("hmac-sha1,hmac-md5,none");

			b1.PutString("none,none");

			b1.PutString("none,none");

			b1.PutInt((long)(0)); // languages _must_ be empty
			b1.PutInt((long)(0)); // languages _must_ be empty
			b1.PutInt((long)(0)); // no first_kex_packet_follow
			b1.PutByte((byte)(0));// reserved for future extension
			
			byte[] b0 = b1.Copy();
			m_SSHPacket.OutgoingPacket.Append(ref b0);
			
			// create the hashbuffer copy
			byte[] by;
			// m_HashBuffer holds only the version strings, so every key exchange rebuilds the copy
			// from them. Each KEXINIT goes in as a string whose length counts the type byte (+1).
			m_HashBufferCopy.Clear();
			by = m_HashBuffer.Copy(0, m_HashBuffer.Length);
			m_HashBufferCopy.Append(ref by);            // partial
			by = null;
			m_HashBufferCopy.PutInt(b1.Length + 1);
			m_HashBufferCopy.PutByte(SSH2_MSG_KEXINIT);
			m_HashBufferCopy.Append(ref b0);            // outgoing
			b0 = null;
			m_HashBufferCopy.PutInt(payload.Length + 1);
			m_HashBufferCopy.PutByte(SSH2_MSG_KEXINIT);
			m_HashBufferCopy.Append(ref payload);       // incoming
			
            byte[] Reply = m_SSHPacket.Send();
			SendPacket(ref Reply);
            Reply = null;

			// DiffieHellman is built from SSH2Packet's m_Group14.
			m_DH = new DiffieHellman(((SSH2Packet) m_SSHPacket).m_Group14);
			m_e = m_DH.CreateE(448);
			
			m_SSHPacket.Start(SSH2_MSG_KEXDH_INIT);
			m_SSHPacket.OutgoingPacket.PutBignum(m_e);
			
			Reply = m_SSHPacket.Send();
			SendPacket(ref Reply);
            Reply = null;
            
            DumpDebug("KexInit:end\r\n");
		}
        
		/// <summary>
		/// Completes the key exchange: checks the host key with FingerPrintEvent, computes K from
		/// f, and hashes V_C, V_S, I_C, I_S, K_S, e, f and K into H. It then verifies the server's
		/// signature over H, derives keys, IVs and MAC keys into the pending slots, and sends
		/// NEWKEYS. The new algorithms take effect only when NewKeys swaps them in.
		/// </summary>
		void KexReply()
		{
			DumpDebug("KexReply:start\r\n");
			
			//got server host key
			int j = (int)m_SSHPacket.IncomingPacket.GetInt();
			byte[] b = m_SSHPacket.IncomingPacket.GetBytes(j);
			
			// fingerprint
			byte[] fp = CheckHostKey(ref b);
			
			// isrsa is true when the blob's first string, the key type, is ssh-rsa.
			bool isrsa = false;
			try
			{
                Buffer b1;
			    b1 = new Buffer();
                b1.Append(ref b);
			    string s = b1.GetString();
			    if (s == "ssh-rsa")
			    {
			        isrsa = true;
			    }
			}
			catch (Exception ex)
			{
			    // silent
			}

			// The fingerprint is MD5 of the whole host key blob, and the blob itself is also
			// passed in Base64.
			if (FireFingerPrintEvent(ref fp, Convert.ToBase64String(b), isrsa) == false)
			{
				// do not accept
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("Server key fingerprint mismatch!");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			fp = null;
            
			// got f from server
			BigNum F = m_SSHPacket.IncomingPacket.GetBignum();
			j = (int)m_SSHPacket.IncomingPacket.GetInt();
			byte[] signature = m_SSHPacket.IncomingPacket.GetBytes(j);
            
			// FindK works on a copy, so F stays intact for the hash.
			m_K = F.Copy();
			m_DH.FindK(ref m_K);
            
			m_HashBufferCopy.PutInt(b.Length);
			m_HashBufferCopy.Append(ref b); // K_S
			m_HashBufferCopy.PutBignum(m_e);// e
			m_HashBufferCopy.PutBignum(F);// f
			m_HashBufferCopy.PutBignum(m_K);// k
            byte[] exchangeHash = this.CalcSHA(m_HashBufferCopy);

			// Only the first exchange hash becomes the session id; re-keys keep it.
			if (m_SessionID == null)
				m_SessionID = exchangeHash;
            
			if (((SSH2Packet) m_SSHPacket).m_KEX == null)
			{
				m_LastException = new Garmeto.Exceptions.SSH.InvalidSettingException("Key exchange algorithm not selected.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}

			// verify received signature (sig) covering last hash (h)


			try
			{
				SSH2Kex kex = ((SSH2Packet) m_SSHPacket).m_KEX;

			    Buffer b1;
                b1 = new Buffer();
                b1.Append(ref b);

                if (!kex.FromSSHBlob(ref b1))
				    throw new Garmeto.Exceptions.SSH.ProtocolException("Server signature invalid.");

				if (!kex.Verify(ref exchangeHash, ref signature))
					throw new Garmeto.Exceptions.SSH.ProtocolException("Server signature does not match.");

			}
			catch
			{
				// Any failure, including an exception while parsing, surfaces as the same mismatch
				// error.
				throw new Garmeto.Exceptions.SSH.ProtocolException("Server signature does not match.");
			}

			// derive cipher keys, IVs and MAC keys
			SSH2Packet m = (SSH2Packet) m_SSHPacket;
			// The letter selects the material: A and B are the client-to-server and
			// server-to-client IVs, C and D the cipher keys, and E and F the MAC keys. DeriveKey
			// yields 40 bytes, each cut to the needed length, so a 32-byte AES-256 key fits, but a
			// need above 40 fails here.
			byte[] Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'C');
			if (m.m_newCScipher.KeyLen > Key.Length)
			{
				// derived key too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("CScipher derived key too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			byte[] keyMaterial;
			keyMaterial = new byte[m.m_newCScipher.KeyLen];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newCScipher.SetKey(keyMaterial);
			Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'D');
			if (m.m_newSCcipher.KeyLen > Key.Length)
			{
				// derived key too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("SCcipher derived key too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			keyMaterial = new byte[m.m_newSCcipher.KeyLen];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newSCcipher.SetKey(keyMaterial);
			Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'A');
			if (m.m_newCScipher.BlockSize > Key.Length)
			{
				// derived iv too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("CScipher derived iv too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			keyMaterial = new byte[m.m_newCScipher.BlockSize];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newCScipher.SetIV(keyMaterial);
			Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'B');
			if (m.m_newSCcipher.BlockSize > Key.Length)
			{
				// derived iv too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("SCcipher derived iv too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}

			keyMaterial = new byte[m.m_newSCcipher.BlockSize];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newSCcipher.SetIV(keyMaterial);
			Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'E');
			if (m.m_newCSmac.KeyLen > Key.Length)
			{
				// derived mac too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("CScipher derived mac too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			
			keyMaterial = new byte[m.m_newCSmac.KeyLen];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newCSmac.SetKey(keyMaterial);
			Key = DeriveKey(ref exchangeHash, ref m_SessionID, 'F');
			if (m.m_newSCmac.KeyLen > Key.Length)
			{
				// derived mac too short
				m_LastException = new Garmeto.Exceptions.SSH.ProtocolException("SCcipher derived mac too short.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}

			keyMaterial = new byte[m.m_newSCmac.KeyLen];
			Array.Copy(Key, 0, keyMaterial, 0, keyMaterial.Length);
			m.m_newSCmac.SetKey(keyMaterial);

			// we are done   
			m_SSHPacket.Start(SSH2_MSG_NEWKEYS);

			byte[] Reply = m_SSHPacket.Send();
			SendPacket(ref Reply);
            Reply = null;
            
			DumpDebug("KexInit:end\r\n");
		}

		/// <summary>
		/// SHA-1, returning 20 bytes.
		/// </summary>
		internal static byte[] CalcSHA(ref byte[] buf, int offset, int count)
		{
			SHA1CryptoServiceProvider SHACSP = new SHA1CryptoServiceProvider();
			return SHACSP.ComputeHash(buf, offset, count);
        }

		/// <summary>
		/// Hashes all bytes read out of the buffer.
		/// </summary>
		internal byte[] CalcSHA(Buffer buf)
		{
			byte[] b = buf.GetBytes(buf.Length);
			return CalcSHA(ref b);
		}

		internal static byte[] CalcSHA(ref byte[] buf)
		{
			return CalcSHA(ref buf, 0, buf.Length);
		}

		/// <summary>
		/// Returns 40 bytes: d1 = SHA1(K ‖ H ‖ id ‖ session id) and d2 = SHA1(K ‖ H ‖ d1). Example:
		/// for id 'C' and a cipher needing 24 bytes, KexReply uses d1's 20 bytes plus the first 4
		/// of d2.
		/// </summary>
		byte[] DeriveKey(ref byte[] hash, ref byte[] sessid, int id)
		{
			Buffer b = new Buffer();
            
			b.PutBignum(m_K);
			b.Append(ref hash);
			b.Append((byte)id);
			b.Append(ref sessid);
			byte[] d1 = this.CalcSHA(b);
            
			b.Clear();
			b.PutBignum(m_K);
			b.Append(ref hash);
			b.Append(ref d1, 0, 20);
			byte[] d2 = this.CalcSHA(b);
            
			byte[] rv = new byte[d1.Length + d2.Length];
			Array.Copy(d1, 0, rv, 0, d1.Length);
			Array.Copy(d2, 0, rv, d1.Length, d2.Length);
            
			return rv;
		}

		/// <summary>
		/// Swaps the pending ciphers and MACs into use and sets CipherActive. After the first
		/// exchange only, it requests the ssh-userauth service, whose SERVICE_ACCEPT starts
		/// SendAuth.
		/// </summary>
		void NewKeys()
		{
			DumpDebug("NewKeys:start\r\n");
            
			SSH2Packet m = (SSH2Packet) m_SSHPacket;
            
			m.m_CScipher = m.m_newCScipher;
			m.m_newCScipher = null;
			m.m_SCcipher = m.m_newSCcipher;
			m.m_newSCcipher = null;
			m.m_CSmac = m.m_newCSmac;
			m.m_newCSmac = null;
			m.m_SCmac = m.m_newSCmac;
			m.m_newSCmac = null;
			
			// Rejecting the algorithms in CryptoInformationEvent disconnects before they are
			// activated.
			if (FireCryptoInformationEvent("SSH2", m_RemoteIdentification, ((SSH2Packet)m_SSHPacket).m_SCcipher.Name, ((SSH2Packet)m_SSHPacket).m_CScipher.Name, m.m_KEX.Name) == false)
			{
				Disconnect(true);
				return ;
			}
            
			m.CipherActive = true;
			
			if (m_FirstKex)
			{
				m_SSHPacket.Start(SSH2_MSG_SERVICE_REQUEST);
				m_SSHPacket.OutgoingPacket.PutString("ssh-userauth");
				
                byte[] Reply = m_SSHPacket.Send();
				SendPacket(ref Reply);
                Reply = null;
            }
			
			m_FirstKex = false;
			DumpDebug("NewKeys:end\r\n");
		}

		/// <summary>
		/// Answers PK_OK with a signed public-key request. The signed data is the session id as a
		/// 20-byte string, message type 50, user, service, "publickey", true, key name and key
		/// blob, i.e. the request body prefixed by the session id. Any failure moves on to the next
		/// method.
		/// </summary>
		void SendPrivSignature()
		{
			try
			{
				string s;
				s = m_SSHPacket.IncomingPacket.GetString();
				
				// The server must echo the key algorithm that was offered.
				if (s != m_Key.m_Key.Name)
				{
					throw new Garmeto.Exceptions.SSH.ProtocolException("Unable to send private signature.");
				}
				
				int keylen = (int)m_SSHPacket.IncomingPacket.GetInt();
				byte[] parray = m_SSHPacket.IncomingPacket.GetBytes(keylen);
				Buffer pbuf = new Buffer();
				pbuf.Append(ref parray, 0, keylen);
				
				Buffer sbuf;
				sbuf = new Buffer();
				
				m_SSHPacket.Start(SSH2_MSG_USERAUTH_REQUEST);
				m_SSHPacket.OutgoingPacket.PutString(m_Login);
				m_SSHPacket.OutgoingPacket.PutString("ssh-connection");
				m_SSHPacket.OutgoingPacket.PutString("publickey");
				m_SSHPacket.OutgoingPacket.PutByte((byte)(1));
				m_SSHPacket.OutgoingPacket.PutString(m_Key.m_Key.Name);
				
				sbuf.PutInt(20);
				sbuf.Append(ref m_SessionID, 0, 20);
				sbuf.PutByte(SSH2_MSG_USERAUTH_REQUEST);
				sbuf.PutString(m_Login);
				sbuf.PutString("ssh-connection");
				sbuf.PutString("publickey");
				sbuf.PutByte((byte)(1));
				sbuf.PutString(m_Key.m_Key.Name);
				Buffer buf = m_Key.m_Key.ToSSHBlob();
				m_SSHPacket.OutgoingPacket.PutInt(buf.Length);
				m_SSHPacket.OutgoingPacket.Append(ref buf.buff, buf.start, buf.length);
				sbuf.PutInt(buf.Length);
				sbuf.Append(ref buf.buff, buf.start, buf.length);
				byte[] digest = m_Key.m_Key.Sign(ref sbuf.buff, 0, sbuf.Length);
				m_SSHPacket.OutgoingPacket.PutInt(digest.Length);
				m_SSHPacket.OutgoingPacket.Append(ref digest, 0, digest.Length);
				
                byte[] Reply = m_SSHPacket.Send();
				SendPacket(ref Reply);
                Reply = null;
			}
			catch (Exception ex)
			{
				CheckUserAuth(SSH2_MSG_USERAUTH_FAILURE);
			}
		}

		/// <summary>
		/// Reads the INFO_REQUEST header (name, instruction, language, prompt count) and answers
		/// every prompt from m_Passwrd, which SendAuth filled with the password and a trailing 0.
		/// Each answer is the next line GetNextLine yields or, when there is none, the remaining
		/// raw bytes.
		/// </summary>
		void SendKeyboardAuthResponse()
		{
			string name;
			name = m_SSHPacket.IncomingPacket.GetString(); // name
			name = m_SSHPacket.IncomingPacket.GetString();
			name = m_SSHPacket.IncomingPacket.GetString();
			long num = m_SSHPacket.IncomingPacket.GetInt();
			
			m_SSHPacket.Start(SSH2_MSG_USERAUTH_INFO_RESPONSE);
			m_SSHPacket.OutgoingPacket.PutInt(num);
			int k, l;
			for (k = 0; k < num; k++)
			{
				name = m_SSHPacket.IncomingPacket.GetString(); // password_prompt
				m_SSHPacket.IncomingPacket.GetByte();          // echo_response
				name = m_Passwrd.GetNextLine();
				if (name != null)
				{
					m_SSHPacket.OutgoingPacket.PutString(name);
				}
				else
				{
					m_SSHPacket.OutgoingPacket.PutInt(m_Passwrd.Length);
					for (l = 0; l < m_Passwrd.Length; l++)
					{
						m_SSHPacket.OutgoingPacket.PutByte(m_Passwrd.buff[m_Passwrd.start + l]);
					}
				}
			}
            
            byte[] Reply = m_SSHPacket.Send();
			SendPacket(ref Reply);
            Reply = null;
		}

		/// <summary>
		/// Sends the next userauth request in the order none, public-key query, password,
		/// keyboard-interactive. Each flag is cleared as its method is tried, so every method is
		/// tried at most once. With nothing left it reports failure, which throws
		/// AuthorizationException.
		/// </summary>
		void SendAuth()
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
				// Flag 0 only asks whether the key is acceptable; SendPrivSignature sends the
				// signature once PK_OK arrives.
				m_SSHPacket.OutgoingPacket.PutByte((byte) (0));
				m_SSHPacket.OutgoingPacket.PutString(m_Key.m_Key.Name);
				Buffer b;
				b = m_Key.m_Key.ToSSHBlob();
				m_SSHPacket.OutgoingPacket.PutInt(b.Length);
				m_SSHPacket.OutgoingPacket.Append(ref b.buff, b.start, b.length);
				b = null;
			}
			else if (m_CanPass)
			{
				m_CanPass = false;
				DumpDebug("SendAuth:trying password\r\n");
				m_SSHPacket.OutgoingPacket.PutString("password");
				m_SSHPacket.OutgoingPacket.PutByte((byte) (0));
				m_SSHPacket.OutgoingPacket.PutString(m_Password);
			}
			else if (m_CanKeyboardInteractive)
			{
			    m_IsPubKeyAuth = false;
                m_CanKeyboardInteractive = false;
				m_Passwrd.Clear();
				m_Passwrd.Append(m_Password);
				m_Passwrd.Append((byte) 0);
				m_SSHPacket.OutgoingPacket.PutString("keyboard-interactive");
                // Empty language tag and empty submethods.
                m_SSHPacket.OutgoingPacket.PutString("");
                m_SSHPacket.OutgoingPacket.PutString("");
			}
			else
			{
				CheckUserAuth(SSH2_MSG_USERAUTH_FAILURE);
				return;
			}

            byte[] Send = m_SSHPacket.Send();
			SendPacket(ref Send);
            Send = null;
			DumpDebug("SendAuth:end\r\n");
		}

		/// <summary>
		/// On success, opens the channel. On a banner, appends its text to PlainInbuf as ordinary
		/// data. On failure, reads the server's method list the first time only, enables the
		/// methods m_Authentication allows, and tries the next one. Example: Password with server
		/// list "publickey,password,keyboard-interactive" enables password, then
		/// keyboard-interactive; once both have failed, AuthorizationException is thrown.
		/// </summary>
		void CheckUserAuth(int type)
		{
			DumpDebug("CheckUserAuth:start\r\n");

            if (type == SSH2_MSG_USERAUTH_SUCCESS)
			{
				m_SSHPacket.Start(SSH2_MSG_CHANNEL_OPEN);

			    // direct-tcpip uses local channel 1 and reports originator "port-forwarding", port
			    // 0; a session uses channel 0. Both advertise a window of 65535 bytes and 32768
			    // bytes per packet.
			    if (m_ForwardHost.Length > 0)
			    {
			        m_SSHPacket.OutgoingPacket.PutString("direct-tcpip");
			        m_SSHPacket.OutgoingPacket.PutInt(1);
			        m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE);
			        m_SSHPacket.OutgoingPacket.PutInt(LOCALMAXPACKET);
			        m_SSHPacket.OutgoingPacket.PutString(m_ForwardHost);
			        m_SSHPacket.OutgoingPacket.PutInt(m_ForwardPort);
			        m_SSHPacket.OutgoingPacket.PutString("port-forwarding");
			        m_SSHPacket.OutgoingPacket.PutInt(0);
			    }
			    else
			    {
                    m_SSHPacket.OutgoingPacket.PutString("session");
                    m_SSHPacket.OutgoingPacket.PutInt(0);
                    m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE);
                    m_SSHPacket.OutgoingPacket.PutInt(LOCALMAXPACKET);
			    }

                byte[] Send = m_SSHPacket.Send();
				SendPacket(ref Send);
                Send = null;
            }
			else if (type == SSH2_MSG_USERAUTH_BANNER)
			{
				string banner = m_SSHPacket.IncomingPacket.GetString();
				PlainInbuf.Append(banner);
			}
			else
			{
				try
				{
					if (m_authserviceloop == 0)
					{
        				string temp = "," + m_SSHPacket.IncomingPacket.GetString();
        				if (temp.IndexOf("password") >= 0)
        				{
        					if (m_Authentication == Authentications.Both || m_Authentication == Authentications.Password)
        					{
        				    m_CanPass = true;
        					}
        				}
        				if (temp.IndexOf("keyboard-interactive") >= 0)
        				{
        					if (m_Authentication == Authentications.Both || m_Authentication == Authentications.Password)
        					{
        				    m_CanKeyboardInteractive = true;
        					}
        				}
        				if (temp.IndexOf("publickey") >= 0)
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
						return ;
					}
				}
				catch (Exception ex)
				{
					// silent
				}
                
				// Reached when nothing is left to try or the list could not be read.
				m_LastException = new Garmeto.Exceptions.SSH.AuthorizationException("Authentication with the server failed.");
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (m_LastException);
			}
			DumpDebug("CheckUserAuth:end\r\n");
		}

		/// <summary>
		/// Handles CHANNEL_OPEN_CONFIRMATION: stores the server's channel number, window and packet
		/// limit, then either starts the command or shell directly or first requests a pty.
		/// </summary>
		void SendChanRequest()
		{
			DumpDebug("SendChanRequest:start\r\n");
            
			m_SSHPacket.IncomingPacket.GetInt();
			m_RemoteChan = (int)m_SSHPacket.IncomingPacket.GetInt();
			m_RemoteWindowSize = (int)m_SSHPacket.IncomingPacket.GetInt();
			m_RemoteMaxPacket = (int)m_SSHPacket.IncomingPacket.GetInt();
			
			// Forwarding jumps to ChanOpening, so StartShell completes the connect without a shell
			// request. A command or the no-pty setting sends exec or shell from Handshaking.
			if (m_Command.Length > 0 || m_ForwardHost.Length > 0 || m_AllocatePty == false)
			{
                if (m_ForwardHost.Length > 0)
                {
                    SetState(ExtendedStates.ChanOpening);
                }

				StartShell();
				return ;
			}
			
			m_SSHPacket.Start(SSH2_MSG_CHANNEL_REQUEST);
			m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
			m_SSHPacket.OutgoingPacket.PutString("pty-req");
			// want-reply is 1, so CHANNEL_SUCCESS or CHANNEL_FAILURE follows. The modes are an
			// 11-byte encoded string: opcodes 128 and 129, each with 38400, then 0.
			m_SSHPacket.OutgoingPacket.PutByte(1);
			m_SSHPacket.OutgoingPacket.PutString(m_TerminalType);
			m_SSHPacket.OutgoingPacket.PutInt(m_Columns);
			m_SSHPacket.OutgoingPacket.PutInt(m_Rows);
			m_SSHPacket.OutgoingPacket.PutInt(0);
			m_SSHPacket.OutgoingPacket.PutInt(0);
			Buffer b = new Buffer();
			b.PutByte(128);
			b.PutInt(38400L);
			b.PutByte(129);
			b.PutInt(38400L);
			b.PutByte(0);
			m_SSHPacket.OutgoingPacket.PutInt(b.Length);
			m_SSHPacket.OutgoingPacket.Append(ref b.buff, 0, b.Length);

            byte[] Send = m_SSHPacket.Send();
			SendPacket(ref Send);
            Send = null;

            DumpDebug("SendChanRequest:end\r\n");
		}

		/// <summary>
		/// Works in two steps. From Handshaking or ChanNegotiating it sends exec (when m_Command is
		/// set) or shell with want-reply, and enters ChanOpening. From ChanOpening, reached on that
		/// reply's CHANNEL_SUCCESS or directly for forwarding, it opens the session, raises
		/// ConnectedEvent and wakes a blocked Connect. Other states are ignored.
		/// </summary>
		void StartShell()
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
						m_SSHPacket.OutgoingPacket.PutByte(1);
						m_SSHPacket.OutgoingPacket.PutString(m_Command);
					}
					else
					{
						m_SSHPacket.OutgoingPacket.PutString("shell");
						m_SSHPacket.OutgoingPacket.PutByte(1);
					}
					
					SetState(ExtendedStates.ChanOpening);

                    byte[] Send = m_SSHPacket.Send();
					SendPacket(ref Send);
                    Send = null;
					break;
                    
				case ExtendedStates.ChanOpening:
					SetState(ExtendedStates.ChanOpened);
					FireConnectedEvent(null);
					if (m_Done != null)
					{
						m_Done.Set();
					}
					break;
			}
            
			DumpDebug("StartShell:end\r\n");
		}

		/// <summary>
		/// Adds the server's increment to the remote window and, in non-blocking mode, flushes
		/// queued output; blocking senders are already looping in Send.
		/// </summary>
		void AdjustWindowSize()
		{
			DumpDebug("AdjustWindowsSize:start\r\n");
            
			try
			{
				m_SSHPacket.IncomingPacket.GetInt();
				m_RemoteWindowSize += (int)m_SSHPacket.IncomingPacket.GetInt();
				if (m_OutBuffer.Length > 0 && m_Blocking == false)
				{
					Send();
				}
			}
			catch (Exception ex)
			{
				if (m_Done != null)
				{
					m_Done.Set();
				}
				throw (ex);
			}
			DumpDebug("AdjustWindowSize:end\r\n");
		}

		/// <summary>
		/// Stores exit-status in m_ExitStatus and exit-signal in m_ExitSignal; any other request is
		/// refused when the server wants a reply. exit-signal becomes the line before CRLF built
		/// from the name, 1 or 0 for the core-dump flag, and the message, e.g. "TERM 0 " for a TERM
		/// with no message.
		/// </summary>
		void ReceiveChannelRequest()
		{
			DumpDebug("ReceiveChannelRequest:start\r\n");
			
			byte type = 0;
			m_SSHPacket.IncomingPacket.GetInt();
			String t = m_SSHPacket.IncomingPacket.GetString();
            
			if (t == "exit-status")
			{
				type = m_SSHPacket.IncomingPacket.GetByte();
				m_ExitStatus = (int)m_SSHPacket.IncomingPacket.GetInt();
			}
			else if (t == "exit-signal")
			{
				type = m_SSHPacket.IncomingPacket.GetByte();
				Buffer B = new Buffer();
				String ss = m_SSHPacket.IncomingPacket.GetString();
				if (ss.Length > 0)
				{
					B.Append(ss);
				}
				B.Append(" ");
				if (m_SSHPacket.IncomingPacket.GetByte() != 0)
				{
					B.Append("1 ");
				}
				else
				{
					B.Append("0 ");
				}
				ss = m_SSHPacket.IncomingPacket.GetString();
				if (ss.Length > 0)
				{
					B.Append(ss);
				}
				B.Append("\r\n");
				m_ExitSignal = B.GetNextLine();
			}
			else
			{
				type = m_SSHPacket.IncomingPacket.GetByte();
				if (type != 0)
				{
					m_SSHPacket.Start(SSH2_MSG_CHANNEL_FAILURE);
					m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);

                    byte[] Send = m_SSHPacket.Send();
					SendPacket(ref Send);
                    Send = null;
				}
			}
			DumpDebug("ReceiveChannelRequest:end\r\n");
		}

		/// <summary>
		/// Reads channel data or extended data, charges it to the local window, and tops the window
		/// up once it falls below LOCALMAXPACKET. Example: after 40000 bytes the window is 25535,
		/// so an adjust of 40000 restores 65535. Ordinary data, and stderr when m_ShowDebugMessages
		/// is set, goes to PlainInbuf; other extended data is dropped.
		/// </summary>
		void ReceiveChannelData(bool extended)
		{
			DumpDebug("ReceiveChannelData:start\r\n");
			m_SSHPacket.IncomingPacket.GetInt();
            
			if (extended)
			{
				int e;
				e = (int)m_SSHPacket.IncomingPacket.GetInt();
                
				if (e == SSH2_EXTENDED_DATA_STDERR)
				{
					if (m_ShowDebugMessages == true)
					{
						extended = false;
					}
				}
			}
			
			int len;
			len = (int)m_SSHPacket.IncomingPacket.GetInt();
			byte[] bytes;
			bytes = m_SSHPacket.IncomingPacket.GetBytes(len);
			m_LocalWindowSize -= (long) len;
			if (m_LocalWindowSize < LOCALMAXPACKET)
			{
				m_SSHPacket.Start(SSH2_MSG_CHANNEL_WINDOW_ADJUST);
				m_SSHPacket.OutgoingPacket.PutInt(m_RemoteChan);
				m_SSHPacket.OutgoingPacket.PutInt(LOCALWINDOWSIZE - m_LocalWindowSize);
				m_LocalWindowSize = LOCALWINDOWSIZE;

				byte[] Send = m_SSHPacket.Send();
				SendPacket(ref Send);
                Send = null;
			}
            
			if (!extended)
			{
				PlainInbuf.Append(ref bytes);
				if (m_Done != null)
				{
					m_Done.Set();
				}
				
				// quick event for Waitfor and others
				if (m_WaitforDone != null)
				{
					m_WaitforDone.Set();
				}
			}
			String s;
            s = new string(Encoding.ASCII.GetChars(bytes));
			DumpDebug("ReceiveChannelData::received " + s);
			DumpDebug("ReceiveChannelData:end\r\n");
		}

		#region "Events"
		internal event ConnectedDelegate ConnectedEvent;

		/// <summary>
		/// Handler exceptions are not caught here.
		/// </summary>
		internal void FireConnectedEvent(Exception e)
		{
			if (ConnectedEvent != null)
			{
				ConnectedArgs Args = new ConnectedArgs(e);
				ConnectedEvent(this, Args);
			}
		}

		internal event DisconnectedDelegate DisconnectedEvent;

		/// <summary>
		/// Stops the idle timer and wakes a pending _Waitfor with a connection-reset
		/// SocketException before raising the event. A handler exception releases m_Done and is
		/// rethrown.
		/// </summary>
		internal void FireDisconnectedEvent()
		{
			try
			{
				if (m_Timer != null)
				{
					m_Timer.Change(Timeout.Infinite, Timeout.Infinite);
					m_Timer.Dispose();
					m_Timer = null;
				}
				// wake up a waiting Waitfor with connection reset
				if (m_WaitforDone != null)
				{
					m_LastException = new SocketException(10054);
					m_WaitforDone.Set();
				}
			}
			catch (Exception ex)
			{
				// silent
			}

			if (DisconnectedEvent != null)
			{
				EventArgs Args = new EventArgs();
				try
				{
					DisconnectedEvent(this, Args);
				}
				catch (Exception ex)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (ex);
				}
			}
		}

		internal event DataReceivedDelegate DataReceivedEvent;

		/// <summary>
		/// Brute-force search for pattern in source from sourceoffset to sourceend. It returns the
		/// position in source, not relative to sourceoffset, or -1. Example: with start 10, buffer
		/// text "ab$ " and pattern "$ ", it returns 12.
		/// </summary>
		private int IndexOf(ref byte[] source, int sourceoffset, int sourceend, ref byte[] pattern, int patternoffset)
		{
			while (sourceoffset < sourceend)
			{
				int s = sourceoffset;
				int p = patternoffset;
				while (p < pattern.Length && s < sourceend && source[s] == pattern[p])
				{
					p++;
					s++;
				}
				if (p == pattern.Length)
				{
					return sourceoffset;
				}
				sourceoffset++;
			}
			return -1;
		}

		/// <summary>
		/// Outside _Waitfor, when a prompt is set and found, sets the buffer's length field to the
		/// match index before the data event reports the count, then raises PromptReceivedEvent.
		/// </summary>
		internal void FireDataReceivedEvent()
		{
			bool PromptFound = false;
			if (m_Prompt != null && m_Prompt.Length != 0 && m_WaitforDone == null)
			{
				int index;
				if (m_Regex != null)
				{
					string st = new string(Encoding.ASCII.GetChars(PlainInbuf.buff, PlainInbuf.start, PlainInbuf.Length));
					Match m = m_Regex.Match(st);
					if (m.Success)
					{
						index = m.Index;
					}
					else
						index = -1;
				}
				else
					index = IndexOf(ref PlainInbuf.buff, PlainInbuf.start, PlainInbuf.length, ref m_Prompt, 0);

				if (index >= 0)
				{
					PlainInbuf.length = index;
					PromptFound = true;
				}
			}

			if (PlainInbuf.Length > 0 && DataReceivedEvent != null)
			{
				DataReceivedArgs Args = new DataReceivedArgs(PlainInbuf.Length);
				try
				{
					DataReceivedEvent(this, Args);
				}
				catch (Exception ex)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (ex);
				}
			}

			if (PromptFound)
			{
				FirePromptReceivedEvent();
			}
		}

		internal event FingerPrintDelegate FingerPrintEvent;

		/// <summary>
		/// With no handler the key is accepted; otherwise the handler's Accept decides.
		/// </summary>
		internal bool FireFingerPrintEvent(ref byte[] FingerPrint, string Key, bool isRsa)
		{
			if (FingerPrintEvent != null)
			{
				FingerPrintArgs Args = new FingerPrintArgs(ref FingerPrint, Key, isRsa);
				try
				{
					FingerPrintEvent(this, Args);
				}
				catch (Exception ex)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (ex);
				}
				return Args.Accept;
			}
			return true;
		}

		internal event StateChangedDelegate StateChangedEvent;

		internal void FireStateChangedEvent(States NewState, States OldState)
		{
			if (StateChangedEvent != null)
			{
				StateChangedArgs Args = new StateChangedArgs(NewState, OldState);
				try
				{
					StateChangedEvent(this, Args);
				}
				catch (Exception ex)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (ex);
				}
			}
		}

		internal event PromptReceivedDelegate PromptReceivedEvent;

		internal void FirePromptReceivedEvent()
		{
			if (PromptReceivedEvent != null)
			{
				EventArgs Args = new EventArgs();
				PromptReceivedEvent(this, Args);
			}
		}

		internal event CryptoInformationDelegate CryptoInformationEvent;

		/// <summary>
		/// As with the fingerprint event, acceptance defaults to true without a handler, and false
		/// makes the caller disconnect.
		/// </summary>
		internal bool FireCryptoInformationEvent(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys)
		{
			if (CryptoInformationEvent != null)
			{
				CryptoInformationArgs Args = new CryptoInformationArgs(Protocol, RemoteName, SCcipher, CScipher, Keys);
				try
				{
					CryptoInformationEvent(this, Args);
				}
				catch (Exception ex)
				{
					if (m_Done != null)
					{
						m_Done.Set();
					}
					throw (ex);
				}
				return Args.Accept;
			}
			return true;
		}
		#endregion
}
}
