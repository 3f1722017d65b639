/*
 * Exposes a network terminal client (raw, Telnet or SSH, per the Protocol property) as a designer
 * component, forwarding its properties and public methods to an internal Protocols.SSH engine that
 * holds the connection state. The constructor creates the engine, gives it a back-reference and
 * subscribes to its seven events. Each handler wraps the engine's arguments in a public nested
 * type and raises the matching public event. Enum values pass between the two layers by casting
 * through uint. For host-key and cipher checks, the subscriber's Accept answer is written back to
 * the engine.
 */
using System;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Drawing;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Client
{

	/// <summary>
	/// Tells the forms designer which property and event to select by default; the toolbox image
	/// comes from the Bitmap type.
	/// </summary>
	[DefaultProperty("Hostname"), DefaultEvent("DataReceivedEvent"), ToolboxBitmap(typeof(Bitmap))]
	public class SSH : System.ComponentModel.Component
	{
		/// <summary>
		/// The protocol engine behind this component; each property below reads or writes its
		/// members directly, with no local copy or validation in between.
		/// </summary>
		internal Protocols.SSH m_SSH;

		internal bool ShowAbout = false;

		public SSH()
		{
			m_SSH = new Protocols.SSH();
			// Gives the engine a reference back to this component.
			m_SSH.m_Owner = this;
			// Each subscription routes one engine event to the handler below that raises it again
			// publicly.
			m_SSH.ConnectedEvent += new Protocols.SSH.ConnectedDelegate(Connected);
			m_SSH.DisconnectedEvent += new Protocols.SSH.DisconnectedDelegate(Disconnected);
			m_SSH.DataReceivedEvent += new Protocols.SSH.DataReceivedDelegate(DataReceived);
			m_SSH.FingerPrintEvent += new Protocols.SSH.FingerPrintDelegate(FingerPrint);
			m_SSH.StateChangedEvent += new Protocols.SSH.StateChangedDelegate(StateChanged);
			m_SSH.PromptReceivedEvent += new Protocols.SSH.PromptReceivedDelegate(PromptReceived);
			m_SSH.CryptoInformationEvent += new Protocols.SSH.CryptoInformationDelegate(CryptoInformation);
		}
		
		~SSH()
		{
			// Only drops the reference to the engine; no disconnect is issued here.
			m_SSH = null;
		}

		#region "Properties"
		[Category("Identity"), Description("Holds your private key."), System.ComponentModel.DefaultValue("")]
public byte[] PrivateKey
		{ // used for SSH authentication with public keys
			get
			{
				return m_SSH.m_Key.PrivateKey;
			}
			set
			{
				m_SSH.m_Key.PrivateKey = value;
			}
		}

		public int ExitStatus
		{
			get
			{
				return m_SSH.m_ExitStatus;
			}
			set
			{ 
				m_SSH.m_ExitStatus = value;
			}
		}

		public string m_ExitSignal
		{
			get
			{
				return m_SSH.m_ExitSignal;
			}
			set
			{
				m_SSH.m_ExitSignal = value;
			}
		}

		public string RemoteIdentification
		{
			get
			{
				return m_SSH.m_RemoteIdentification;
			}
		}

		[Description("Determines type of authentication."), DefaultValue(""), Category("Connection")]
public Authentications Authentication
		{ // determines which authentication method should be used
			get
			{
				// The conversion goes by number, not by name: Both (3) reaches the engine as its
				// Authentications value 3.
				return (Authentications)((uint)m_SSH.m_Authentication);
			}
			set
			{
				m_SSH.m_Authentication = (Protocols.SSH.Authentications)((uint)value);
			}
		}

		/// <summary>
		/// Values must stay equal to the engine's Authentications values, because Authentication
		/// casts through uint.
		/// </summary>
		public enum Authentications
		{
			None = 0,
			Password = 1,
			PublicKey = 2,
			Both = 3
		}

		[Category("Connection"), DefaultValue(""), Description("Determines hostname where we forward data with SSH tunnelling.")]
public string ForwardHost
		{
			get
			{
				return m_SSH.m_ForwardHost;
			}
			set
			{
				m_SSH.m_ForwardHost = value;
			}
		}

		[Description("Determines if wodSSH will only forward data to remote port."), DefaultValue(0), Category("Connection")]
public int ForwardPort
		{ // instructs SSHClient to connect to specified ForwardHost and send all data there
			get
			{
				return m_SSH.m_ForwardPort;
			}
			set
			{
				m_SSH.m_ForwardPort = value;
			}
		}

		[Category("Connection"), Description("Name of terminal type that will be requested from server."), DefaultValue("")]
public string TerminalType
		{
			get
			{
				return m_SSH.m_TerminalType;
			}
			set
			{
				m_SSH.m_TerminalType = value;
			}
		}

		[DefaultValue(""), Category("Connection"), Description("Number of columns reported to server.")]
public int Columns
		{
			get
			{
				return m_SSH.m_Columns;
			}
			set
			{
				m_SSH.m_Columns = value;
			}
		}

		[DefaultValue(""), Category("Connection"), Description("Number of rows reported to server.")]
public int Rows
		{
			get
			{
				return m_SSH.m_Rows;
			}
			set
			{
				m_SSH.m_Rows = value;
			}
		}

		[DefaultValue("127.0.0.1"), Category("Connection"), Description("Hostname of server where we will connect.")]
public string Hostname
		{
			get
			{
				return m_SSH.m_Host;
			}
			set
			{
				m_SSH.m_Host = value;
			}
		}

		[Category("Connection"), DefaultValue(22), Description("Port on the server where we will connect.")]
public int Port
		{
			get
			{
				return m_SSH.m_Port;
			}
			set
			{
				m_SSH.m_Port = value;
			}
		}

		[Category("Connection"), Description("Determine if methods are blocking."), DefaultValue(false)]
public bool Blocking
		{
			get
			{
				return m_SSH.m_Blocking;
			}
			set
			{
				m_SSH.m_Blocking = value;
			}
		}


		/// <summary>
		/// Reading gives the number of bytes currently held in the engine's PlainInbuf.
		/// </summary>
		[Category("Connection"), DefaultValue(0)]
public int DataReady
		{
			get
			{
				return (int)(m_SSH.PlainInbuf.Length);
			}
			// Assigning resizes PlainInbuf to the given length: a smaller value consumes the
			// difference and a larger one appends that much space. Example: with 10 bytes
			// buffered, setting 4 calls Consume(6), setting 15 calls AppendSpace(5), and setting 0
			// consumes all 10.
			set
			{
				if (value <= m_SSH.PlainInbuf.Length)
				{
					m_SSH.PlainInbuf.Consume((int)(m_SSH.PlainInbuf.Length - value));
				}
				else
				{
					m_SSH.PlainInbuf.AppendSpace((int)(value - m_SSH.PlainInbuf.Length));
				}
			}
		}

		[DefaultValue(30), Category("Connection"), Description("Total number of seconds to expire before we are automatically disconnected from the server.")]
public short Timeout
		{
			get
			{
				return m_SSH.m_Timeout;
			}
			set
			{
				m_SSH.m_Timeout = value;
				// Every assignment also zeroes the engine's m_LastTimer, even when the timeout
				// value is unchanged.
				m_SSH.m_LastTimer = 0;
			}
		}

		[Description("Defines number of seconds of inactivity before KeepAlive ignore packets are sent."), DefaultValue(20), Category("Connection")]
public short KeepAlives
		{
			get
			{
				return m_SSH.m_KeepAlives;
			}
			set
			{
				m_SSH.m_KeepAlives = value;
			}
		}

		[Category("Connection"), Description("Protocol used for the session."), DefaultValue(SupportedProtocols.SSHAuto)]
public SupportedProtocols Protocol
		{
			get
			{
				// Uses the same by-number cast as Authentication; SSHAuto (4) maps to the engine's
				// value 4.
				return (SupportedProtocols)((uint)m_SSH.m_Protocol);
			}
			set
			{
				m_SSH.m_Protocol = (Protocols.SSH.SupportedProtocols)((uint)value);
			}
		}

		/// <summary>
		/// Numbers must match the engine's SupportedProtocols, since Protocol casts by value.
		/// </summary>
		public enum SupportedProtocols
		{
			Raw = 0,
			Telnet = 1,
			SSH1 = 2,
			SSH2 = 3,
			SSHAuto = 4
		}

		[DefaultValue(""), Category("Connection"), Description("Command to be executed immediately after successful connection.")]
public string Command
		{ // if specified, after connecting command will be executed on the server
			get
			{
				return m_SSH.m_Command;
			}
			set
			{
				m_SSH.m_Command = value;
			}
		}

		[Category("Connection"), Description("Determines if pseudo terminal is allocated."), DefaultValue(true)]
public bool AllocatePty
		{ // determines if pseudo terminal will be allocated after connection or not
			get
			{
				return m_SSH.m_AllocatePty;
			}
			set
			{
				m_SSH.m_AllocatePty = value;
			}
		}

		[Category("Identity"), DefaultValue(""), Description("Login (username) information that will be sent to the server.")]
public string Login
		{
			get
			{
				return m_SSH.m_Login;
			}
			set
			{
				m_SSH.m_Login = value;
			}
		}


		[Category("Identity"), Description("Password that will be sent to the server."), DefaultValue("")]
public string Password
		{
			get
			{
				return m_SSH.m_Password;
			}
			set
			{
				m_SSH.m_Password = value;
			}
		}

		[DefaultValue(EncryptionMethods.Auto), Category("Connection"), Description("Determines encryption algorithm to be used with SSH.")]
public EncryptionMethods Encryption
		{
			get
			{
				return (EncryptionMethods)((uint)m_SSH.m_Encryption);
			}
			set
			{
				m_SSH.m_Encryption = (Protocols.SSH.EncryptionMethods)((uint)value);
			}
		}

		/// <summary>
		/// The numbers have gaps (no 1, 4 or 5) and must equal the engine's EncryptionMethods
		/// values, because Encryption casts through uint. A new member needs the engine's number,
		/// not the next free one.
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

		[DefaultValue(true), Description("Determines if server's STDERR messages are received."), Category("Connection")]
public bool ShowStdErrorMessages
		{
			get
			{
				// Backed by the engine's m_ShowDebugMessages flag.
				return m_SSH.m_ShowDebugMessages;
			}
			set
			{
				m_SSH.m_ShowDebugMessages = value;
			}
		}

		[Category("Connection"), Description("Read-only property that returns current component state."), DefaultValue(States.Disconnected)]
public States State
		{ // returns the current state of connection
			get
			{
				// Read-only; the engine's state is cast by number into States, whose four values
				// must match the engine's.
				return (States)((uint)m_SSH.State);
			}
		}

		public enum States
		{
			Disconnected = 0,
			Connecting = 1,
			Connected = 2,
			Disconnecting = 3
		}

		[DefaultValue(""), Category("Connection"), Description("Prompt string to expect from server.")]
public string Prompt
		{
			get
			{
				// Returns "" when no prompt is set. Otherwise it returns the stored bytes decoded
				// as ASCII, prefixed with "regex:" when a compiled pattern exists, so a value read
				// back can be assigned again with the same meaning.
				if (m_SSH.m_Prompt != null)
				{
					string strPrompt = "";
					if (m_SSH.m_Regex != null)
					{
						strPrompt = "regex:";
					}
					strPrompt += new string(System.Text.Encoding.ASCII.GetChars(m_SSH.m_Prompt));
					return strPrompt;
				}
				return "";
			}
			set
			{
				// Cleared first so that a plain prompt assigned after a regex one does not keep
				// the old pattern. If the Regex constructor throws on a bad pattern, the regex
				// stays cleared and m_Prompt keeps its previous bytes.
				m_SSH.m_Regex = null;
				if (value != null && value.StartsWith("regex:"))
				{
					// Substring(6) drops the six-character "regex:" prefix; for example "regex:\$
					// $" compiles the pattern "\$ $" and also stores its bytes in m_Prompt.
					m_SSH.m_Regex = new Regex(value.Substring(6));
					m_SSH.m_Prompt = System.Text.Encoding.ASCII.GetBytes(value.Substring(6).ToCharArray());
				}
				else if (value != "" && value != null)
				{
					// ASCII encoding turns each non-ASCII character into '?', so such a prompt
					// does not read back unchanged.
					m_SSH.m_Prompt = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				}
				else
				{
					// Both null and "" clear the prompt; the getter then returns "".
					m_SSH.m_Prompt = null;
				}
			}
		}

		[Category("Debugging"), DefaultValue(""), Description("Name of file where debug will be dumped, if any.")]
public string DebugFile
		{
			get
			{
				return m_SSH.m_DebugFile;
			}
			set
			{
				m_SSH.m_DebugFile = value;
			}
		}

		[Category("General"), DefaultValue(""), Description("Holds version information.")]
public string Version
		{
			get
			{
				// Read from a static engine member, so it is the same for every instance; the
				// setter below discards any value.
				return Protocols.SSH.ComponentVersion;
			}
			set
			{ // readonly so that user can not change it ...
			}
		}

		[Category("Proxy"), Description("Specifies the hostname of proxy to use."), DefaultValue("")]
public string ProxyHostname
		{
			get
			{
				return m_SSH.ProxyHostname;
			}
			set
			{
				m_SSH.ProxyHostname = value;
			}
		}

		[Category("Proxy"), Description("Specifies the login/username to use when connecting to the proxy server."), DefaultValue("")]
public string ProxyLogin
		{
			get
			{
				return m_SSH.ProxyLogin;
			}
			set
			{
				m_SSH.ProxyLogin = value;
			}
		}

		[Category("Proxy"), DefaultValue(""), Description("Specifies the password to use when connecting to proxy server.")]
public string ProxyPassword
		{
			get
			{
				return m_SSH.ProxyPassword;
			}
			set
			{
				m_SSH.ProxyPassword = value;
			}
		}

		[Category("Proxy"), Description("Specifies the type of proxy to use."), DefaultValue(SSH.ProxyTypes.ProxyNone)]
public ProxyTypes ProxyType
		{
			get
			{
				return (ProxyTypes)((uint)m_SSH.ProxyType);
			}
			set
			{
				// Cast by number into the socket layer's ProxyTypes, so the ProxyTypes enum below
				// must keep the same numbering.
				m_SSH.ProxyType = (Net.Sockets.ProxyTypes)((uint)value);
			}
		}

		[DefaultValue(1080), Category("Proxy"), Description("Specifies the port to use for proxy server.")]
public int ProxyPort
		{
			get
			{
				return m_SSH.ProxyPort;
			}
			set
			{
				m_SSH.ProxyPort = value;
			}
		}

		#endregion
		#region "Methods"
		public string WaitFor(string Pattern, short Timeout)
		{
			// The Timeout argument is passed straight to the engine for this call and does not
			// change the Timeout property.
			return m_SSH.Waitfor(Pattern, Timeout);
		}

		public string WaitFor(string Pattern)
		{
			return m_SSH.Waitfor(Pattern);
		}

		public string Execute(string Command, string Prompt, short Timeout)
		{
			return m_SSH.Execute(Command, Prompt, Timeout);
		}

		public string Execute(string Command, string Prompt)
		{
			return m_SSH.Execute(Command, Prompt);
		}

		public string Execute(string Command)
		{
			return m_SSH.Execute(Command);
		}

		public string StateText()
		{
			return m_SSH.StateText();
		}

		public string StateText(States StateID)
		{
			return m_SSH.StateText((Protocols.SSH.States)((uint)StateID));
		}

		public void About()
		{
			m_SSH.About();
		}

		public void Connect()
		{
			m_SSH.Connect();
		}

		public void Connect(string Hostname)
		{
			m_SSH.Connect(Hostname);
		}

		public void Connect(string Hostname, short Port)
		{
			m_SSH.Connect(Hostname, Port);
		}

		public void Disconnect()
		{
			m_SSH.Disconnect();
		}

		public void Disconnect(bool Force)
		{
			m_SSH.Disconnect(Force);
		}

		public void Disconnect(string Message)
		{
			m_SSH.Disconnect(Message);
		}

		/// <summary>
		/// Text goes to the engine by ref, but the ref binds only this method's parameter, so a
		/// change the engine makes to it never reaches the caller's variable.
		/// </summary>
		public void Send(string Text, int Offset, int Len)
		{
			m_SSH.Send(ref Text, Offset, Len);
		}

		public void Send(string Text)
		{
			m_SSH.Send(ref Text);
		}

		public void Send(byte[] Data)
		{
			// The ref binds only this parameter, while the array contents themselves are shared
			// with the caller.
			m_SSH.Send(ref Data);
		}

		public void Send(byte[] Data, int Offset, int Len)
		{
			m_SSH.Send(ref Data, Offset, Len);
		}

		/// <summary>
		/// Despite its name, this overload sends no data: it passes row and column to the engine's
		/// SResize.
		/// </summary>
		public void Send(int row, int col)
		{
			m_SSH.SResize(row, col);
		}

		public byte[] ReceiveData(int BytesCount)
		{
			return m_SSH.ReceiveData(BytesCount);
		}

		public byte[] ReceiveData()
		{
			return m_SSH.ReceiveData();
		}

		public byte[] PeekData()
		{
			return m_SSH.PeekData();
		}

		public string Receive()
		{
			return m_SSH.Receive();
		}

		public string Peek()
		{
			return m_SSH.Peek();
		}

		public string Receive(int BytesCount)
		{
			return m_SSH.Receive(BytesCount);
		}

		public string ReceiveLine()
		{
			return m_SSH.ReceiveLine();
		}

		public string PeekLine()
		{
			return m_SSH.PeekLine();
		}

		public void SendEOF()
		{
			m_SSH.SendEOF();
		}
		#endregion
		#region "Events"
		public delegate void ConnectedDelegate(object Sender, ConnectedArgs args);
		public delegate void DisconnectedDelegate(object Sender, EventArgs args);
		public delegate void DataReceivedDelegate(object Sender, DataReceivedArgs args);
		public delegate void FingerPrintDelegate(object Sender, FingerPrintArgs args);
		public delegate void StateChangedDelegate(object Sender, StateChangedArgs args);
		public delegate void CryptoInformationDelegate(object Sender, CryptoInformationArgs args);
		public delegate void PromptReceivedDelegate(object Sender, EventArgs args);
		/// <summary>
		/// Handlers are kept in explicit delegate fields so the internal handlers below can invoke
		/// them directly.
		/// </summary>
		private ConnectedDelegate ConnectedEventDelegate;

		public event ConnectedDelegate ConnectedEvent
		{
			// Synchronized locks on this component instance, so concurrent subscribe and
			// unsubscribe calls run one at a time; raising the event does not take this lock.
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				ConnectedEventDelegate = (ConnectedDelegate)System.Delegate.Combine(ConnectedEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				ConnectedEventDelegate = (ConnectedDelegate)System.Delegate.Remove(ConnectedEventDelegate, value);
			}
		}

		private DisconnectedDelegate DisconnectedEventDelegate;

		public event DisconnectedDelegate DisconnectedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				DisconnectedEventDelegate = (DisconnectedDelegate)System.Delegate.Combine(DisconnectedEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				DisconnectedEventDelegate = (DisconnectedDelegate)System.Delegate.Remove(DisconnectedEventDelegate, value);
			}
		}

		private DataReceivedDelegate DataReceivedEventDelegate;

		public event DataReceivedDelegate DataReceivedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				DataReceivedEventDelegate = (DataReceivedDelegate)System.Delegate.Combine(DataReceivedEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				DataReceivedEventDelegate = (DataReceivedDelegate)System.Delegate.Remove(DataReceivedEventDelegate, value);
			}
		}

		private FingerPrintDelegate FingerPrintEventDelegate;

		public event FingerPrintDelegate FingerPrintEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				FingerPrintEventDelegate = (FingerPrintDelegate)System.Delegate.Combine(FingerPrintEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				FingerPrintEventDelegate = (FingerPrintDelegate)System.Delegate.Remove(FingerPrintEventDelegate, value);
			}
		}

		private StateChangedDelegate StateChangedEventDelegate;

		public event StateChangedDelegate StateChangedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				StateChangedEventDelegate = (StateChangedDelegate)System.Delegate.Combine(StateChangedEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				StateChangedEventDelegate = (StateChangedDelegate)System.Delegate.Remove(StateChangedEventDelegate, value);
			}
		}

		private CryptoInformationDelegate CryptoInformationEventDelegate;

		public event CryptoInformationDelegate CryptoInformationEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				CryptoInformationEventDelegate = (CryptoInformationDelegate)System.Delegate.Combine(CryptoInformationEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				CryptoInformationEventDelegate = (CryptoInformationDelegate)System.Delegate.Remove(CryptoInformationEventDelegate, value);
			}
		}

		private PromptReceivedDelegate PromptReceivedEventDelegate;

		public event PromptReceivedDelegate PromptReceivedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add
			{
				PromptReceivedEventDelegate = (PromptReceivedDelegate)System.Delegate.Combine(PromptReceivedEventDelegate, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove
			{
				PromptReceivedEventDelegate = (PromptReceivedDelegate)System.Delegate.Remove(PromptReceivedEventDelegate, value);
			}
		}

		internal void Connected(object sender, Protocols.ConnectedArgs e)
		{
			// The wrapper args are built even with no subscribers, and sender is passed on
			// unchanged from the engine's event rather than replaced by this component.
			ConnectedArgs args = new ConnectedArgs(e.Error);
			if (ConnectedEventDelegate != null)
				ConnectedEventDelegate(sender, args);
		}

		internal void Disconnected(object sender, EventArgs e)
		{
			if (DisconnectedEventDelegate != null)
				DisconnectedEventDelegate(sender, e);
		}

		internal void DataReceived(object sender, Protocols.DataReceivedArgs e)
		{
			DataReceivedArgs args = new DataReceivedArgs(e.BytesCount);
			if (DataReceivedEventDelegate != null)
				DataReceivedEventDelegate(sender, args);
		}

		internal void StateChanged(object sender, Protocols.StateChangedArgs e)
		{
			// Converts both states by number into the public States enum; the StateChangedArgs
			// constructor converts them back for its base.
			StateChangedArgs args = new StateChangedArgs((States)((uint)e.NewState), (States)((uint)e.OldState));
			if (StateChangedEventDelegate != null)
				StateChangedEventDelegate(sender, args);
		}

		internal void FingerPrint(object sender, Protocols.FingerPrintArgs e)
		{
			// The new args' base constructor rebuilds PublicKeyOpenSSH and PublicKeySSH from the
			// key text and RSA flag, so subscribers see the same strings the engine's args hold.
			FingerPrintArgs args = new FingerPrintArgs(ref e.FingerPrint, e.m_Key, e.m_IsRsa);
			if (FingerPrintEventDelegate != null)
				FingerPrintEventDelegate(sender, args);
			// Copied back even with no subscribers; since Accept starts true, the engine then sees
			// the key accepted. A subscriber that sets Accept to false rejects it.
			e.Accept = args.Accept;
		}

		internal void PromptReceived(object sender, EventArgs e)
		{
			if (PromptReceivedEventDelegate != null)
				PromptReceivedEventDelegate(sender, e);
		}

		internal void CryptoInformation(object sender, Protocols.CryptoInformationArgs e)
		{
			CryptoInformationArgs args = new CryptoInformationArgs(e.Protocol, e.RemoteName, e.SCcipher, e.CScipher, e.Keys);
			// Unlike FingerPrint, Accept is copied back only when someone has subscribed;
			// otherwise e.Accept keeps whatever value the engine gave it.
			if (CryptoInformationEventDelegate != null)
			{
				CryptoInformationEventDelegate(sender, args);
				e.Accept = args.Accept;
			}
		}

		/// <summary>
		/// Numbers must match the socket layer's ProxyTypes, which ProxyType casts into by value.
		/// </summary>
		public enum ProxyTypes
		{
			ProxyNone = 0,
			ProxySocks4 = 1,
			ProxySocks5 = 2,
			ProxyWEBStandard = 3,
			ProxyRelay = 4,
			ProxySocks4a = 5
		}

		public class ConnectedArgs : Protocols.ConnectedArgs
		{
			internal ConnectedArgs(Exception e) : base(e)
			{
			}

			/// <summary>
			/// The base Error is internal; this new member hides it and exposes the same value
			/// publicly. The other nested args types follow the same pattern.
			/// </summary>
			new public Exception Error
			{
				get
				{
					return base.Error;
				}
			}
		}

		public class DataReceivedArgs : Protocols.DataReceivedArgs
		{
			internal DataReceivedArgs(int BytesCount) : base(BytesCount)
			{
			}

			new public int BytesCount
			{
				get
				{
					return base.BytesCount;
				}
			}
		}

		/// <summary>
		/// The base already has public fields with these names; these properties hide them but read
		/// and write the same fields. A handler's Accept therefore reaches the engine through
		/// FingerPrint's copy-back.
		/// </summary>
		public class FingerPrintArgs : Protocols.FingerPrintArgs
		{
			internal FingerPrintArgs(ref byte[] rFingerPrint, string Key, bool isRsa) : base(ref rFingerPrint, Key, isRsa)
			{
			}

			new public byte[] FingerPrint
			{
				get
				{
					return base.FingerPrint;
				}
				set
				{
					base.FingerPrint = value;
				}
			}

			new public bool Accept
			{ // accept user or not based on host's key fingerprint
				get
				{
					return base.Accept;
				}
				set
				{
					base.Accept = value;
				}
			}

			new public string PublicKeyOpenSSH
			{
				get
				{
					return base.PublicKeyOpenSSH;
				}
				set
				{
					base.PublicKeyOpenSSH = value;
				}
			}

			new public string PublicKeySSH
			{
				get
				{
					return base.PublicKeySSH;
				}
				set
				{
					base.PublicKeySSH = value;
				}
			}
		}

		public class StateChangedArgs : Protocols.StateChangedArgs
		{
			/// <summary>
			/// Converts the public States to the engine's States by number before the base stores
			/// them.
			/// </summary>
			internal StateChangedArgs(States NewState, States OldState) : base((Protocols.SSH.States)((uint)NewState), (Protocols.SSH.States)((uint)OldState))
			{
			}

			new public States NewState
			{
				get
				{
					// Reads the base field directly and casts it back to the public enum.
					return (States)((uint)m_State);
				}
			}

			new public States OldState
			{
				get
				{
					return (States)((uint)m_OldState);
				}
			}
		}

		public class CryptoInformationArgs : Protocols.CryptoInformationArgs
		{
			internal CryptoInformationArgs(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys) : base(Protocol, RemoteName, SCcipher, CScipher, Keys)
			{
			}

			new public string Protocol
			{
				get
				{
					return m_Protocol;
				}
			}

			new public string RemoteName
			{
				get
				{
					return m_RemoteName;
				}
			}

			new public string SCcipher
			{
				get
				{
					return m_SCcipher;
				}
			}

			new public string CScipher
			{
				get
				{
					return m_CScipher;
				}
			}

			new public string Keys
			{
				get
				{
					return m_Keys;
				}
			}

			/// <summary>
			/// The base Accept is an internal field; this property lets a subscriber set it, and
			/// CryptoInformation copies it to the engine's args.
			/// </summary>
			new public bool Accept
			{ // accept connection or not (based on cipher info)
				get
				{
					return base.Accept;
				}
				set
				{
					base.Accept = value;
				}
			}
		}
		#endregion
	}

} // Client
