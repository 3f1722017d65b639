/*
 * Exposes a remote-shell session as a designer-friendly component by wrapping one inner
 * Garmeto.Protocols.SSH object that holds all connection state. The constructor creates that
 * object, gives it a back-reference, tries license validation and subscribes wrapper handlers to
 * its seven events. Properties read and write the inner object's fields directly, and methods
 * forward their arguments to its methods. Each handler rebuilds the inner event arguments as the
 * wrapper's nested argument types and re-raises them. The nested enums mirror the inner ones only
 * by numeric casts, so their values have to line up.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.Drawing;

using Garmeto.Net.Sockets;
using Garmeto.Protocols;

namespace Garmeto.Client
{
	/// <summary>
	/// LicenseManager.Validate in the constructor looks up the provider type named in this
	/// attribute. The other attributes only shape how designers show the component.
	/// </summary>
	[LicenseProviderAttribute(typeof(Protocols.bp))]
	[DefaultProperty("Hostname")]
	[DefaultEventAttribute("DataReceivedEvent")]
	[ToolboxBitmap(typeof(System.Drawing.Bitmap))]
	internal class SSH: Component
	{
		/// <summary>
		/// The single inner session object. Every property, method and event handler here goes
		/// through it, so it must be non-null for any of them to work.
		/// </summary>
		internal Garmeto.Protocols.SSH m_SSH;
		internal bool ShowAbout;

		#region Constructor and destructor

		public SSH()
		{
			m_SSH = new Garmeto.Protocols.SSH();
			// Gives the inner object a reference back to this wrapper.
			m_SSH.m_Owner = this;

			// Any exception from this block is caught and discarded, including the
			// LicenseException thrown below. The constructor therefore always goes on to set
			// ShowAbout and wire the events.
			try
			{
				// Validation runs only when the inner object does not already carry a license, so
				// an existing one is kept.
				if (m_SSH.license == null)
				{
					m_SSH.license = LicenseManager.Validate(typeof(SSH), this);
				}
				if(m_SSH.license == null)
				{
					throw new LicenseException(typeof(SSH));
				}
			}
			catch
			{
			}
			ShowAbout = true;
			// Subscribe the child classes events to ours
			m_SSH.ConnectedEvent += new Garmeto.Protocols.SSH.ConnectedDelegate(Connected);
			m_SSH.DisconnectedEvent += new Garmeto.Protocols.SSH.DisconnectedDelegate(Disconnected);
			m_SSH.DataReceivedEvent += new Garmeto.Protocols.SSH.DataReceivedDelegate(DataReceived);
			// The FingerPrint and CryptoInformation handlers also write the subscriber's Accept
			// choice back into the inner arguments. They are not plain re-raises like the other
			// five.
			m_SSH.FingerPrintEvent += new Garmeto.Protocols.SSH.FingerPrintDelegate(FingerPrint);
			m_SSH.StateChangedEvent += new Garmeto.Protocols.SSH.StateChangedDelegate(StateChanged);
			m_SSH.PromptReceivedEvent += new Garmeto.Protocols.SSH.PromptReceivedDelegate(PromptReceived);
			m_SSH.CryptoInformationEvent += new Garmeto.Protocols.SSH.CryptoInformationDelegate(CryptoInformation);
		}
		/// <summary>
		/// Drops the reference to the inner object when the wrapper is finalized. No other cleanup
		/// is done here.
		/// </summary>
		~SSH()
		{
			m_SSH = null;
		}
		#endregion

		#region Component properties
		/// <summary>Get or set the private key.</summary>
		[Category("Identity")]
		[Description("Holds your private key.")]
		[DefaultValue("")]
		public byte[] PrivateKey
		{
			get {
				// Reads through m_Key, so the inner object's key holder must exist before this
				// property is used.
				return m_SSH.m_Key.PrivateKey;
			}
			set {
				m_SSH.m_Key.PrivateKey = value;
			}
		}
		/// <summary> Status code from exit. Do not change.</summary>
		public int ExitStatus
		{
			get {
				// Plain pass-through to the inner field. Writing it changes the value the inner
				// session reports.
				return m_SSH.m_ExitStatus;
			}
			set {
				m_SSH.m_ExitStatus = value;
			}
		}
		/// <summary> Signal from exit. Do not change.</summary>
		public string m_ExitSignal
		{
			get {
				return m_SSH.m_ExitSignal;
			}
			set {
				m_SSH.m_ExitSignal = value;
			}
		}
		/// <summary>Holds the remote SSH server UA.</summary>
		public string RemoteIdentification
		{
			get {
				return m_SSH.m_RemoteIdentification;
			}
		}

		/// <summary>Determines the type of authentication.</summary>
		[Category("Connection")]
		[Description("Determines type of authentication.")]
		[DefaultValue("")]
		public Authentications Authentication
		{
			get {
				// Cast by number between the wrapper and inner Authentications enums. With
				// matching values, Both (3) here is Both (3) there.
				return (Authentications)m_SSH.m_Authentication;
			}
			set {
                m_SSH.m_Authentication = (Garmeto.Protocols.SSH.Authentications)value;
			}
		}

		/// <summary>Host to send tunnel data to.</summary>
		[Category("Connection")]
		[Description("Determines hostname where we forward data with SSH tunnelling.")]
		[DefaultValue("")]
		public string ForwardHost
		{
			get {
				return m_SSH.m_ForwardHost;
			}
			set {
				m_SSH.m_ForwardHost = value;
			}
		}

		/// <summary>Port to send tunnel data to.</summary>
		[Category("Connection")]
		[Description("Determines if wodSSH will only forward data to remote port.")]
		[DefaultValue(0)]
		public int ForwardPort
		{
			get {
				return m_SSH.m_ForwardPort;
			}
			set {
				m_SSH.m_ForwardPort = value;
			}
		}

		/// <summary>Determines the type of terminal used.</summary>
		[Category("Connection")]
		[Description("Name of terminal type that will be requested from server.")]
		[DefaultValue("")]
		public string TerminalType
		{
			get {
				return m_SSH.m_TerminalType;
			}
			set {
				m_SSH.m_TerminalType = value;
			}
		}

		/// <summary>Get / set the number of columns (width of the terminal)</summary> 
		[Category("Connection")]
		[Description("Number of columns reported to server.")]
		[DefaultValue("")]
		public int Columns
		{
			get {
				return m_SSH.m_Columns;
			}
			set {
				m_SSH.m_Columns = value;
			}
		}
		
		/// <summary>Get / set the number of rows (length of the terminal)</summary> 
		[Category("Connection")]
		[Description("Number of rows reported to server.")]
		[DefaultValue("")]
		public int Rows
		{
			get {
				return m_SSH.m_Rows;
			}
			set {
				m_SSH.m_Rows = value;
			}
		}

		/// <summary>Hostname of the remote SSH server.</summary>
		[Category("Connection")]
		[Description("Hostname of server where we will connect.")]
		[DefaultValue("127.0.0.1")]
		public string Hostname
		{
			get {
				return m_SSH.m_Host;
			}
			set {
				m_SSH.m_Host = value;
			}
		}

		/// <summary>Port number on the remote SSH server.</summary>
		[Category("Connection")]
		[Description("Port on the server where we will connect.")]
		[DefaultValue(22)]
		public int Port
		{
			get {
				return m_SSH.m_Port;
			}
			set {
				m_SSH.m_Port = value;
			}
		}

		/// <summary>Determines if the connection should block or work async.</summary>
		[Category("Connection")]
		[Description("Determine if methods are blocking.")]
		[DefaultValue(false)]
		public bool Blocking
		{
			get {
				return m_SSH.m_Blocking;
			}
			set {
				m_SSH.m_Blocking = value;
			}
		}

		/// <summary>The number of bytes that are ready in the queue.</summary>
		[Category("Connection")]
		[DefaultValue(0)]
		public int DataReady
		{
			get {
				// Reports the current length of the inner plain-text input buffer, which is the
				// same data the Receive and Peek methods read from.
				return m_SSH.PlainInbuf.Length;
			}
			set {
				// Setting moves the buffer length to the given value. With 10 bytes buffered,
				// setting 4 calls Consume(6) and setting 0 calls Consume(10). Setting 15 calls
				// AppendSpace(5) instead.
				if(value <= m_SSH.PlainInbuf.Length)
					m_SSH.PlainInbuf.Consume(m_SSH.PlainInbuf.Length - value);
				else
					m_SSH.PlainInbuf.AppendSpace(value - m_SSH.PlainInbuf.Length);
			}
		}

		/// <summary>Connection timeout in seconds.</summary>
		[Category("Connection")]
		[Description("Total number of seconds to expire before we are automatically disconnected from the server.")]
		[DefaultValue(30)]
		public short Timeout
		{
			get {
				return m_SSH.m_Timeout;
			}
			set {
				// Resetting m_LastTimer makes the new timeout apply from a fresh count.
				m_SSH.m_Timeout = value;
				m_SSH.m_LastTimer = 0;
			}
		}

		/// <summary>Define interval to send a keep alive ignore packets.</summary>
		[Category("Connection")]
		[Description("Defines number of seconds of inactivity before KeepAlive ignore packets are sent.")]
		[DefaultValue(20)]
		public short KeepAlives
		{
			get {
				return m_SSH.m_KeepAlives;
			}
			set {
				m_SSH.m_KeepAlives = value;
			}
		}

		/// <summary>Determines the protocol that will be used.</summary>
		[Category("Connection")]
		[Description("Protocol used for the session.")]
		[DefaultValue(SupportedProtocols.SSHAuto)]
		public SupportedProtocols Protocol
		{
			get {
                // Numeric cast to the inner enum, so SSHAuto (4) is passed on as 4.
                return (SupportedProtocols)m_SSH.m_Protocol;
			}
            set {
                m_SSH.m_Protocol = (Garmeto.Protocols.SSH.SupportedProtocols)value;
			}
		}

		/// <summary>SSH command to send after successful connection.</summary>
		[Category("Connection")]
		[Description("Command to be executed immediately after successful connection.")]
		[DefaultValue("")]
		public string Command
		{
			get {
				return m_SSH.m_Command;
			}
			set {
				m_SSH.m_Command = value;
			}
		}
		/// <summary>Determines if a pseudo terminal is allocated.</summary>
		[Category("Connection")]
		[Description("Determines if pseudo terminal is allocated.")]
		[DefaultValue("True")]
		public bool AllocatePty
		{
			get {
				return m_SSH.m_AllocatePty;
			}
			set {
				m_SSH.m_AllocatePty = value;
			}
		}

		/// <summary>Login name to send to the SSH server.</summary>
		[Category("Identity")]
		[Description("Login (username) information that will be sent to the server.")]
		[DefaultValue("")]
		public string Login
		{
			get {
				return m_SSH.m_Login;
			}
			set {
				m_SSH.m_Login = value;
			}
		}
		/// <summary>Password to send to the SSH server.</summary>
		[Category("Identity")]
		[Description("Password that will be sent to the server.")]
		[DefaultValue("")]
		public string Password
		{
			get {
				return m_SSH.m_Password;
			}
			set {
				m_SSH.m_Password = value;
			}
		}

		/// <summary>Determines encryption used.</summary>
		[Category("Connection")]
		[Description("Determines encryption algorithm to be used with SSH.")]
		[DefaultValue(EncryptionMethods.Auto)]
		public EncryptionMethods Encryption
		{
			get {
                // Numeric cast. For example, Aes256 reaches the inner enum as 10, and the gaps at
                // 1, 4 and 5 carry no wrapper name.
                return (EncryptionMethods)m_SSH.m_Encryption;
			}
            set {
                m_SSH.m_Encryption = (Garmeto.Protocols.SSH.EncryptionMethods)value;
			}
		}

		/// <summary>Determine if we want to receive STDERR messages from server.</summary> 
		[Category("Connection")]
		[Description("Determines if server's STDERR messages are received.")]
		[DefaultValue(true)]
		public bool ShowStdErrorMessages
		{
			get {
				return m_SSH.m_ShowDebugMessages;
			}
			set {
				m_SSH.m_ShowDebugMessages = value;
			}
		}

		/// <summary>Get the component state.</summary>
		[Category("Connection")]
		[Description("Read-only property that returns current component state.")]
		[DefaultValue(States.Disconnected)]
		public States State
		{
			get {
                // Read-only. It casts the inner state by number into the wrapper's States enum.
                return (States)m_SSH.State;
			}
		}
		/// <summary>Prompt string to "look" for from the SSH server.</summary>
		[Category("Connection")]
		[Description("Prompt string to expect from server.")]
		[DefaultValue("")]
		public string Prompt
		{
			// Adds the "regex:" prefix back when a regex is active, so a value read from here can
			// be written back unchanged.
			get {
				if(m_SSH.m_Prompt != null) {
					string result = "";
					if(m_SSH.m_Regex != null)
						result = "regex:";
					// The stored bytes are decoded as ASCII. A setter value of "regex:\$ $" is
					// read back as "regex:\$ $", and "# " is read back as "# ".
					result = result + new string(Encoding.ASCII.GetChars(m_SSH.m_Prompt));

					return result;
				} else
					return "";
			}
			set {
				// The old regex is cleared first, so a plain prompt always replaces a previous
				// pattern.
				m_SSH.m_Regex = null;
				// A null value skips this branch and is handled by the null check further down.
				if(value != null && value.StartsWith("regex:") == true) {
					// Text after the 6-character "regex:" prefix is compiled as the pattern and
					// also kept as ASCII bytes for the getter.
					m_SSH.m_Regex = new System.Text.RegularExpressions.Regex(value.Substring(6));
					// Encoding.ASCII stores any non-ASCII character as '?'. The getter returns
					// that '?' rather than the original character.
					m_SSH.m_Prompt = Encoding.ASCII.GetBytes(value.Substring(6).ToCharArray());
					return;
				}

				// Dont convert empty string to a byte
				if(value != "" && value != null)
					m_SSH.m_Prompt = Encoding.ASCII.GetBytes(value.ToCharArray());
				else
					m_SSH.m_Prompt = null;
			}
		}

		/// <summary>Define the name of file where debug will be stored.</summary>
		[Category("Debugging")]
		[Description("Name of file where debug will be dumped, if any.")]
		[DefaultValue("")]
		public string DebugFile
		{
			get {
                return m_SSH.m_DebugFile;
			}
			set {
                m_SSH.m_DebugFile = value;
			}
		}

		/// <summary>Get the component version.</summary>
		[Category("General")]
		[Description("Holds version information.")]
		[DefaultValue("")]
		public string Version
		{
			get {
                // Returns the inner type's static version value, which is the same for every
                // instance.
                return Protocols.SSH.ComponentVersion;
			}
			// Read-only in practice; written values are ignored.
			set {
			}
		}

		/// <summary>Sets the license key</summary>
		[Category("Licensing")]
		[Description("License key to use for retail version of the component.")]
		[DefaultValue("")]
		public string LicenseKey
		{
			get {
				return m_SSH.LicenseKey;
			}
			set {
				m_SSH.LicenseKey = value;
			}
		}

		/// <summary>Set the hostname with which we will communicate.</summary>
		[Category("Proxy")]
		[Description("Specifies the hostname of proxy to use.")]
		[DefaultValue("")]
		public string ProxyHostname
		{
			get {
				return m_SSH.ProxyHostname;
			}
			set {
				m_SSH.ProxyHostname = value;
			}
		}

		/// <summary>Set login for connection to the proxy.</summary>
		[Category("Proxy")]
		[Description("Specifies the login/username to use when connecting to the proxy server.")]
		[DefaultValue("")]
		public string ProxyLogin
		{
			get {
				return m_SSH.ProxyLogin;
			}
			set {
				m_SSH.ProxyLogin = value;
			}
		}

		/// <summary>Set password for connection to the proxy.</summary>
		[Category("Proxy")]
		[Description("Specifies the password to use when connecting to proxy server.")]
		[DefaultValue("")]
		public string ProxyPassword
		{
			get {
				return m_SSH.ProxyPassword;
			}
			set {
				m_SSH.ProxyPassword = value;
			}
		}

		/// <summary>Type of proxy that will be used to connect to the server.</summary>
		[Category("Proxy")]
		[Description("Specifies the type of proxy to use.")]
		[DefaultValue(ProxyTypes.ProxyNone)]
		public ProxyTypes ProxyType
		{
			get {
				return (ProxyTypes)m_SSH.ProxyType;
			}
            set {
                m_SSH.ProxyType = (Garmeto.Net.Sockets.ProxyTypes)value;
            }
        }
		/// <summary>Set the port with which we will communicate.</summary>
		[Category("Proxy")]
		[Description("Specifies the port to use for proxy server.")]
		[DefaultValue(1080)]
		public int ProxyPort
		{
			get {
				return m_SSH.ProxyPort;
			}
			set {
				m_SSH.ProxyPort = value;
			}
		}

		#endregion

		#region Component methods
		/// <summary>
		/// Both overloads forward the pattern unchanged. The one without a timeout leaves the
		/// timeout choice to the inner Waitfor overload.
		/// </summary>
		public string WaitFor(string Pattern, short Timeout)
		{
			return m_SSH.Waitfor(Pattern, Timeout);
		}
		public string WaitFor(string Pattern)
		{
			return m_SSH.Waitfor(Pattern);
		}

		/// <summary>
		/// The three Execute overloads pass through whatever Command, Prompt and Timeout they are
		/// given. The result string comes straight from the inner Execute.
		/// </summary>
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
		// Text for the current state, produced by the inner object.
		return m_SSH.StateText(); 
	}
		
	public string StateText(States StateID)
	{
		// Casts the wrapper state by number to the inner enum before asking for its text.
		return m_SSH.StateText((Garmeto.Protocols.SSH.States)StateID);
	}

		/// <summary>
		/// Forwards to the inner About.
		/// </summary>
		public void About()
		{
			m_SSH.About();
			return;
		}

		public void Connect()
		{
			// Uses the Hostname and Port already set through the properties. The overloads below
			// pass a host, or a host and port, to the inner Connect instead.
			m_SSH.Connect();
			return;
		}

		public void Connect(string Hostname)
		{
			m_SSH.Connect(Hostname);
			return;
		}

		public void Connect(string Hostname, short Port)
		{
			m_SSH.Connect(Hostname, Port);
			return;
		}

		public void Disconnect()
		{
			// The three Disconnect overloads forward with no argument, a Force flag or a Message.
			// The wrapper does not change State itself; state changes arrive through
			// StateChangedEvent.
			m_SSH.Disconnect();
			return;
		}
		public void Disconnect(bool Force)
		{
			m_SSH.Disconnect(Force);
			return;
		}

		public void Disconnect(string Message)
		{
			m_SSH.Disconnect(Message);
			return;
		}

		public void Send(string Text, int Offset, int Len)
		{
			// Text is passed by reference to the inner Send. Because Text is this method's own
			// parameter, any reassignment by the inner method never reaches the caller's variable.
			m_SSH.Send(ref Text, Offset, Len);
			return;
		}

		public void Send(string Text)
		{
			m_SSH.Send(ref Text);
			return;
		}

		public void Send(byte[] Data)
		{
			// The byte-array overloads also pass by reference to the wrapper's parameter copy. The
			// caller's array variable is unaffected by reassignment, though the array contents are
			// shared.
			m_SSH.Send(ref Data);
			return;
		}

		public void Send(byte[] Data, int Offset, int Len)
		{
			m_SSH.Send(ref Data, Offset, Len);
			return;
		}
		
		/// <summary>
		/// Despite the name, this sends no data; it resizes the remote window to the given rows and
		/// columns.
		/// </summary>
		public void Send(int row, int col)
		{
			m_SSH.WindowResize(row, col);
			return;
		}


	/// <summary>
	/// Every Receive, Peek and ReceiveData overload reads through m_SSH. The wrapper keeps no
	/// buffer of its own; DataReady shows the inner buffer's length.
	/// </summary>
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

	/// <summary>
	/// Forwards the end-of-input request to the inner session.
	/// </summary>
	public void SendEOF()
	{
		m_SSH.SendEOF();
	}

		#endregion
		
        #region Component events
        /// <summary>
        /// The seven public events are raised only from the internal handlers below. Each handler
        /// passes the inner sender through unchanged, so subscribers see whichever object the inner
        /// session supplied.
        /// </summary>
        public event ConnectedDelegate ConnectedEvent;

        public event DisconnectedDelegate DisconnectedEvent;

        public event DataReceivedDelegate DataReceivedEvent;

        public event FingerPrintDelegate FingerPrintEvent;

        public event StateChangedDelegate StateChangedEvent;

        public event CryptoInformationDelegate CryptoInformationEvent;

        public event PromptReceivedDelegate PromptReceivedEvent;

        /// <summary>
        /// Rebuilds the argument so subscribers receive the wrapper's ConnectedArgs type carrying
        /// the same Error. The event is raised only when it has a subscriber.
        /// </summary>
        internal void Connected(object sender, Garmeto.Protocols.ConnectedArgs e)
        {
            ConnectedArgs eea = new ConnectedArgs(e.Error);

            if (ConnectedEvent != null)
            {
                ConnectedEvent(sender, eea);
            }
        }
        /// <summary>
        /// Passes the EventArgs through as received, since no wrapper-specific type is needed.
        /// </summary>
        internal void Disconnected(object sender, EventArgs e)
        {
            if (DisconnectedEvent != null)
            {
                DisconnectedEvent(sender, e);
            }
        }
        /// <summary>
        /// Copies only the byte count into the wrapper argument type before raising.
        /// </summary>
        internal void DataReceived(object sender, Garmeto.Protocols.DataReceivedArgs e)
        {
            DataReceivedArgs eea = new DataReceivedArgs(e.BytesCount);

            if (DataReceivedEvent != null)
            {
                DataReceivedEvent(sender, eea);
            }
        }
        internal void StateChanged(object sender, Garmeto.Protocols.StateChangedArgs e)
        {
            // Both states are cast by number from the inner enum into the wrapper enum before
            // raising.
            StateChangedArgs eea = new StateChangedArgs((States)e.NewState, (States)e.OldState);

            if (StateChangedEvent != null)
            {
                StateChangedEvent(sender, eea);
            }
        }
        internal void FingerPrint(object sender, Garmeto.Protocols.FingerPrintArgs e)
        {
#pragma warning disable 618
            // Warning 618 (use of an obsolete member) is silenced around this construction.
            // e.FingerPrint is passed by reference, so it must be a field on the inner arguments,
            // not a property.
            FingerPrintArgs eea = new FingerPrintArgs(
                ref e.FingerPrint,
                e.m_Key,
                e.m_IsRsa
                );
#pragma warning restore 618

            if (FingerPrintEvent != null)
            {
                FingerPrintEvent(sender, eea);
            }
            // The host's decision is always copied back, even with no subscriber; it then keeps
            // whatever default FingerPrintArgs has.
            e.Accept = eea.Accept;
        }

        /// <summary>
        /// Re-raises the prompt notification with its arguments unchanged.
        /// </summary>
        internal void PromptReceived(object sender, EventArgs e)
        {
            if (PromptReceivedEvent != null)
            {
                PromptReceivedEvent(sender, e);
            }
        }

        internal void CryptoInformation(object sender, Garmeto.Protocols.CryptoInformationArgs e)
        {
            // Copies the five negotiation strings into the wrapper type, which exposes them as
            // read-only properties.
            CryptoInformationArgs eea = new CryptoInformationArgs(
                e.Protocol,
                e.RemoteName,
                e.SCcipher,
                e.CScipher,
                e.Keys
                );

            // Accept is copied back only when a handler is attached; otherwise the inner argument
            // keeps its own value.
            if (CryptoInformationEvent != null)
            {
                CryptoInformationEvent(sender, eea);
                e.Accept = eea.Accept;
            }
        }
        #endregion

        #region Defines

        /// <summary>
        /// The delegates match the inner ones but take the wrapper's nested argument types.
        /// Subscribers therefore never handle the Protocols argument classes directly.
        /// </summary>
        public delegate void ConnectedDelegate(object Sender, ConnectedArgs Args);

        public delegate void CryptoInformationDelegate(object Sender, CryptoInformationArgs Args);

        public delegate void DataReceivedDelegate(object Sender, DataReceivedArgs Args);

        public delegate void DisconnectedDelegate(object Sender, EventArgs Args);

        public delegate void FingerPrintDelegate(object Sender, SSH.FingerPrintArgs Args);

        public delegate void PromptReceivedDelegate(object Sender, EventArgs Args);

        public delegate void StateChangedDelegate(object Sender, StateChangedArgs Args);

        /// <summary>
        /// Cast by number to and from the inner Authentications in the Authentication property, so
        /// each value must equal its inner counterpart.
        /// </summary>
        public enum Authentications
        {
            None = 0,
            Password = 1,
            PublicKey = 2,
            Both = 3      
		}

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
        /// Converted by number to Garmeto.Net.Sockets.ProxyTypes in the ProxyType property.
        /// ProxySocks4a is 5 even though it is listed last.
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

        /// <summary>Global state that defines the current SSH connection of the object.</summary>
        public enum States
        {
            Disconnected = 0,
            Connecting = 1,
            Connected = 2,
            Disconnecting = 3
        }

        /// <summary>Protocol types supported.</summary>
        public enum SupportedProtocols
        {
            /// <summary>
            /// Mirrors the inner SupportedProtocols by number. SSHAuto (4) is the designer default
            /// for Protocol.
            /// </summary>
            Raw = 0,
            Telnet = 1,
            SSH1 = 2,
            SSH2 = 3,
            SSHAuto = 4
        }

        /// <summary>
        /// The internal constructor means only this assembly creates it. The hiding Error property
        /// is read-only and returns the base value.
        /// </summary>
        public class ConnectedArgs : Garmeto.Protocols.ConnectedArgs
        {
            internal ConnectedArgs(System.Exception e)
                : base(e)
            {
            }

            public new System.Exception Error
            {
                get
                {
                    return base.Error;
                }
            }
        }

        /// <summary>
        /// The hiding properties read the base fields directly and are read-only. The exception is
        /// Accept, which handlers may set so the Crypto handler can copy it back to the inner
        /// arguments.
        /// </summary>
        public class CryptoInformationArgs : Garmeto.Protocols.CryptoInformationArgs
        {
            internal CryptoInformationArgs(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys)
                : base(Protocol, RemoteName, SCcipher, CScipher, Keys)
            {
            }

            public new string Protocol
            {
                get
                {
                    return m_Protocol;
                }
            }

            public new string RemoteName
            {
                get
                {
                    return m_RemoteName;
                }
            }

            public new string SCcipher
            {
                get
                {
                    return m_SCcipher;
                }
            }

            public new string CScipher
            {
                get
                {
                    return m_CScipher;
                }
            }

            public new string Keys
            {
                get
                {
                    return m_Keys;
                }
            }

            public new bool Accept
            {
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

        /// <summary>
        /// Exposes only the received byte count, read-only, from the base.
        /// </summary>
        public class DataReceivedArgs : Garmeto.Protocols.DataReceivedArgs
        {
            internal DataReceivedArgs(int BytesCount)
                : base(BytesCount)
            {
            }

            public new int BytesCount
            {
                get
                {
                    return base.BytesCount;
                }
            }
        }

        /// <summary>
        /// All four hiding properties read and write the base members. Of these, only Accept is
        /// copied back to the inner arguments by the FingerPrint handler.
        /// </summary>
        public class FingerPrintArgs : Garmeto.Protocols.FingerPrintArgs
        {
            internal FingerPrintArgs(ref System.Byte[] rFingerPrint, string Key, bool isRsa)
                : base(ref rFingerPrint, Key, isRsa)
            {
            }

            public new System.Byte[] FingerPrint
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

            public new bool Accept
            {
                get
                {
                    return base.Accept;
                }
                set
                {
                    base.Accept = value;
                }
            }

			public new string PublicKeyOpenSSH
			{
				get {
					return base.PublicKeyOpenSSH;
				}

				set {
					base.PublicKeyOpenSSH = value;
				}
			}

			public new string PublicKeySSH
			{
				get {
					return base.PublicKeySSH;
				}

				set {
					base.PublicKeySSH = value;
				}
			}
        }

        /// <summary>
        /// NewState and OldState are cast back from the inner States enum, so the two enums must
        /// keep the same numeric values.
        /// </summary>
        public class StateChangedArgs : Garmeto.Protocols.StateChangedArgs
        {
            /// <summary>
            /// Converts both wrapper states to the inner enum for the base constructor. The getters
            /// below cast the stored base fields back to the wrapper enum.
            /// </summary>
            internal StateChangedArgs(SSH.States NewState, SSH.States OldState)
                : base((Garmeto.Protocols.SSH.States)NewState, (Garmeto.Protocols.SSH.States)OldState)
            {
            }

            public new SSH.States NewState
            {
                get
                {
                    return (SSH.States)base.m_State;
                }
            }

            public new SSH.States OldState
            {
                get
                {
                    return (SSH.States)base.m_OldState;
                }
            }
        }

        #endregion
    }
}
