using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

using Garmeto.Net;
using Garmeto.Net.Sockets;
using Garmeto.Protocols;

namespace Garmeto.Client
{
	/// <summary>
	/// Secure Shell Version 2 (SSH2) Protocol Class
	/// </summary>
	/// <remarks>
	/// <para>
	/// The SSH class allows you to connect to a SSH server. 
	/// </para>
	/// <para>
	/// Before you may connect to a server, you must define login credentials and authentication type. If you use password authentication, assigning password is all that is needed, otherwise you must supply your private key as well.
	/// </para>
	/// <para>
	/// Once connected, you interact with server by Send'ing and Receive'ing messages. If you connect to the remote shell, Send method is usually called with a command, and then Receive method is called to retrieve the data send back by the server. Perhaps a more useful way to use this class, allows immediate executing of a command on remote server, and receiving the result as soon as it is available. This can be done thanks to Execute method.
	/// </para>
	/// <para>
	/// The "FingerPrint"/"FingerPrintEvent" contains and passes, in addition to the fingerprint document, the public key in both openssh and ssh2 formatting (user can display them directly in dialogbox, as needed by the application).
	/// </para>
	/// </remarks>
	[DefaultProperty("Hostname")]
	[DefaultEvent("DataReceivedEvent")]
	[ToolboxBitmap(typeof(Bitmap))]
	public class SSH : Component
	{
		/// <summary>Specifies the type of authentication to use when connecting to a server.</summary>
		/// <remarks>
		/// If you set Authentication property to None, any value set with the PublicKey property has no effect. If you set Authentication to Password, PublicKey property should be clear, in other words, do not call the SetPublicKey method. Otherwise, your private key may be used for authentication. If you choose Both, both PublicKey and Password should be set.
		/// </remarks>
		public enum Authentications : int
		{
			/// <summary>No authentication method is used. If any value set with the SetPublicKey method is cleared. If you do not want to receive the "empy password/no authentication" warning to be thrown, simply set AddNoneAuthentication to False.</summary>
			None = 0,
			/// <summary>Authentication via password. You do not call SetPublicKey before choosing password authentication method.</summary>
			Password,
			/// <summary>Authentication via keys. You must call SetPublicKey method to set your key.</summary>
			PublicKey,
			/// <summary>First, try to authenticate automatically via keys, if this fails, send password. You must first call SetPublicKey and Password properties, otherwise automatic fallback to the next method will not work.</summary>
			Both
		}

		/// <summary>Specifies the type of encryption algorithm to use when connecting to a server.</summary>
		public enum EncryptionMethods : int
		{
            /// <summary>Specifies that any encryption method available to the components will try to connect to the server. This is the default value and will result in connection to the server if server accepts any of the algorithms specified.</summary>
            Auto = 0,
            /// <summary>Single DES algorithm, uses a 8 byte key, equals (~nothing) to encrypt.</summary>
			Des = 2,
            /// <summary>Triple DES encryption algorithm, uses a 24 byte long key (8 leading bytes duplicated), equals (low) to encrypt.</summary>
			TripleDes,
            /// <summary>Unsupported due to reported problems. Blowfish block cipher encryption algorithm, uses a 56 byte long key, equals (very high) to encrypt.</summary>
			Blowfish = 6,
            /// <summary>Advanced Encryption Standard (AES) (former Rijndael) block cypher, this is the "common AES" cookie, sets key length serverside and determines encryption method. equals (highest) to encrypt.</summary>
			Aes,
            /// <summary>Advanced Encryption Standard (AES) (former Rijndael) block cypher, key length is 128 bit, equals (highest) to encrypt.</summary>
			Aes128,
            /// <summary>Advanced Encryption Standard (AES) (former Rijndael) block cypher, key length is 192 bit, equals (highest) to encrypt.</summary>
			Aes192,
            /// <summary>Advanced Encryption Standard (AES) (former Rijndael) block cypher, key length is 256 bit, equals (highest) to encrypt.</summary>
			Aes256,
			/// <summary>No encryption. There are cases when no encryption is performed, yet user still wants to use the component.</summary>
			None
		}

		/// <summary>Specifies the type of proxy settings used when connection is open.</summary>
		public enum ProxyTypes : int
		{
			///<summary>No proxy used for the connection.</summary>
			ProxyNone = 0,
			///<summary>Specify Socks 4 used for proxying.</summary>
			ProxySocks4,
			///<summary>Specify Socks 5 used for proxying.</summary>
			ProxySocks5,
			///<summary>Specify Web Standard (RFC) mechanism for proxying.</summary>
			ProxyWEBStandard,
			///<summary>Specify Relay mechanism for proxying.</summary>
			ProxyRelay,
			///<summary>Specify Socks 4A used for proxying.</summary>
			ProxySocks4a
		}

		/// <summary>Specifies the supported protocols to connect to a server.</summary>
		/// <remarks>
		/// SSH protocol allows only SSH1 and SSH2 mode of connection. The other (Raw, Telnet and SSHAuto) are used to specify backward compatibility with old SSH server implementations.
		/// </remarks>
		public enum SupportedProtocols : int
		{
			/// <summary>Not meant for SSH1/SSH2 connections. Raw protocol mode. Provided for possible custom protocol implementations.</summary>
			Raw = 0,
			/// <summary>Unsupported. Do not use with SSH.</summary>
			Telnet,
			/// <summary>Specify that only SSH1 protocol layer is used to connect to the server (not recommended due to security issues).</summary>
			SSH1,
			/// <summary>Specify that only SSH2 protocol layer is used to connect to the server (recommended).</summary>
			SSH2,
			/// <summary>Try auto-detection on the server which protocol it supports. If SSH2 fails, SSH1 is used.</summary>
			SSHAuto
		}

		/// <summary>Specifies the current state of the Secure Shell (SSH) communication.</summary>
		public enum States : int
		{
			/// <summary>Connection is closed. Any call to the Connect method will open connection procedure.</summary>
			Disconnected = 0,
			/// <summary>Connecting in progress. Attempting to establish a connection to a server.</summary>
			Connecting,
			/// <summary>Connection is open. The component is currently connected to a server. Once connected, full interaction with the sever and other commands can be issued.</summary>
			Connected,
			/// <summary>Disconnect in progress.</summary>
			Disconnecting
		}
		
		/// <summary>
		/// ConnectedEvent is fired after a connection has completed (or error has occured)
		/// </summary>
		public delegate void ConnectedDelegate(object Sender, ConnectedArgs Args);
		/// <summary>
		/// CryptoInformationEvent returns protocols and algorithms in use
		/// </summary>
		public delegate void CryptoInformationDelegate(object Sender, CryptoInformationArgs Args);
		/// <summary>
		/// DataReceivedEvent is fired by the component as soon as there is some data to be retrieved on the connection
		/// </summary>
		public delegate void DataReceivedDelegate(object Sender, DataReceivedArgs Args);
		/// <summary>
		/// DisconnectedEvent is fired after the connection has been closed (prior to this all pending data is processed).
		/// </summary>
		public delegate void DisconnectedDelegate(object Sender, EventArgs Args);
		/// <summary>
		/// FingerPrintEvent is fired when a SSH (v1/v2) server sends its fingerprint
		/// </summary>
		public delegate void FingerPrintDelegate(object Sender, FingerPrintArgs Args);
		/// <summary>
		/// PromptReceivedEvent is fired when a prompt has been recieved
		/// </summary>
		public delegate void PromptReceivedDelegate(object Sender, EventArgs Args);
		/// <summary>
		/// StateChangedEvent returns notification which state has changed into another, form the list in States
		/// </summary>
		public delegate void StateChangedDelegate(object Sender, StateChangedArgs Args);

		internal Garmeto.Protocols.SSH	m_SSH;
		internal bool					ShowAbout;

		public SSH()
		{
			m_SSH = new Garmeto.Protocols.SSH();

			m_SSH.m_Owner = this;

			m_SSH.ConnectedEvent += new Garmeto.Protocols.SSH.ConnectedDelegate(Connected);
			m_SSH.DisconnectedEvent += new Garmeto.Protocols.SSH.DisconnectedDelegate(Disconnected);
			m_SSH.DataReceivedEvent += new Garmeto.Protocols.SSH.DataReceivedDelegate(DataReceived);
			m_SSH.FingerPrintEvent += new Garmeto.Protocols.SSH.FingerPrintDelegate(FingerPrint);
			m_SSH.StateChangedEvent += new Garmeto.Protocols.SSH.StateChangedDelegate(StateChanged);
			m_SSH.PromptReceivedEvent += new Garmeto.Protocols.SSH.PromptReceivedDelegate(PromptReceived);
			m_SSH.CryptoInformationEvent += new Garmeto.Protocols.SSH.CryptoInformationDelegate(CryptoInformation);
		}

		~SSH()
		{
			m_SSH = null;
		}


		[
		Category("Identity"),
		Description("Holds your private key."),
		DefaultValue("")
		]
		public byte[] PrivateKey
		{
			get { return m_SSH.m_Key.PrivateKey; }
			set { m_SSH.m_Key.PrivateKey = value; }
		}

		
		/// <summary>
		/// Exit status code returned by server
		/// </summary>
		public int ExitStatus
		{
			get {return m_SSH.m_ExitStatus;}
			set {m_SSH.m_ExitStatus = value;}
		}

		/// <summary>Exit signal code return by server when disconnecting</summary>
		public string m_ExitSignal
		{
			get {return m_SSH.m_ExitSignal;}
			set {m_SSH.m_ExitSignal = value;}
		}


		/// <summary>
		/// Receives and returns server identification
		/// </summary>
		public string RemoteIdentification
		{
			get {return m_SSH.m_RemoteIdentification;}
		}



        /// <summary>
        /// Determines type of authentication.
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="Authentications"/>
        [
        Description("Determines type of authentication."),
        Category("Connection"),
        DefaultValue("")
        ]
		public Authentications Authentication
		{
			get { return (Authentications)m_SSH.m_Authentication; }
			set { m_SSH.m_Authentication = (Garmeto.Protocols.SSH.Authentications)value; }
		}

		/// <summary>
		/// Determines hostname where we forward data with SSH tunnelling.
		/// </summary>
		/// <category>Connection</category>
		/// <see cref="ForwardHost"/>
		[
		Category("Connection"),
		Description("Determines hostname where we forward data with SSH tunnelling."),
		DefaultValue("")
		]
		public string ForwardHost
		{
			get { return m_SSH.m_ForwardHost; }
			set { m_SSH.m_ForwardHost = value; }
		}

		/// <summary>
		/// Determines if the component will only forward data to remote port.
		/// </summary>
		/// <category>Connection</category>
		/// <see cref="ForwardPort"/>
		[
		Description("Determines if wodSSH will only forward data to remote port."),
		DefaultValue(0),
		Category("Connection")
		]
		public int ForwardPort
		{
			get { return m_SSH.m_ForwardPort; }
			set { m_SSH.m_ForwardPort = value; }
		}

		/// <summary>
		/// The type of the terminal we request to the server (i.e. VT100).
		/// </summary>
		[
		Description("Name of terminal type that will be requested from server."),
		DefaultValue(""),
		Category("Connection")
		]
		public string TerminalType
		{
			get {return m_SSH.m_TerminalType;}
			set {m_SSH.m_TerminalType = value;}
		}

		/// <summary>
		/// Sets the number of columns we request from server.
		/// </summary>
		/// <category>Connection</category>
		/// <see cref="Columns"/>
		[
		Category("Connection"),
		Description("Number of columns reported to server."),
		DefaultValue("")
		]
		public int Columns
		{
			get { return m_SSH.m_Columns; }
			set { m_SSH.m_Columns = value; }
		}

		/// <summary>
		/// Sets the number of rows we request from server.
		/// </summary>
		/// <category>Connection</category>
		/// <see cref="Rows"/>
		[
		Category("Connection"),
		Description("Number of rows reported to server."),
		DefaultValue("")
		]
		public int Rows
		{
			get { return m_SSH.m_Rows; }
			set { m_SSH.m_Rows = value; }
		}



        /// <summary>
        /// Hostname of server where we will connect.
        /// </summary>
        /// <category>Connection</category>  
        /// <see cref="Hostname"/>  
        [
        DefaultValue("127.0.0.1"),
        Description("Hostname of server where we will connect."),
        Category("Connection")
        ]
		public string Hostname
		{
			get { return m_SSH.m_Host; }
			set { m_SSH.m_Host = value; }
		}

        /// <summary>
        /// Port on the server where we will connect.
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="Port"/>
        [
        Description("Port on the server where we will connect."),
        DefaultValue(22),
        Category("Connection")
        ]
		public int Port
		{
			get { return m_SSH.m_Port; }
			set { m_SSH.m_Port = value; }
		}

		/// <summary>
		/// Determines if methods will block. Default is false. 
		/// </summary>
		/// <category>Connection</category>
		/// <see cref="Blocking"/>
		[
		Category("Connection"),
		Description("Determine if methods are blocking."),
		DefaultValue(false)
		]
		public bool Blocking
		{
			get { return m_SSH.m_Blocking; }
			set { m_SSH.m_Blocking = value; }
		}

		/// <summary>
		/// If the component is in non-blocking mode, this gets number of bytes ready in the plain text input buffer. It is ensured that this number of bytes can be retrieved (with Receive(Bytes.ReadyCount)) without blocking. To resize the buffer's value, call this property and set the new value.
		/// </summary>
		[
		DefaultValue(0),
		Category("Connection")
		]
		public int DataReady
		{
			get {return m_SSH.PlainInbuf.Length;}
			set
			{
				if (value <= m_SSH.PlainInbuf.Length)
					m_SSH.PlainInbuf.Consume(m_SSH.PlainInbuf.Length - value);
				else
					m_SSH.PlainInbuf.AppendSpace(value - m_SSH.PlainInbuf.Length);
			}
		}

        /// <summary>
        /// Total number of seconds to expire before we are automatically disconnected from the server.
        /// </summary>
        /// <category>Connection</category>       
        /// <see cref="Timeout"/>
        [
        Description("Total number of seconds to expire before we are automatically disconnected from the server."),
        Category("Connection"),
        DefaultValue(30)
        ]
		public short Timeout
		{
			get { return m_SSH.m_Timeout; }
			set
			{
				m_SSH.m_Timeout = value;
				m_SSH.m_LastTimer = 0;
			}
		}

        /// <summary>
        /// Defines number of seconds of inactivity before KeepAlive ignore packets are sent.
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="KeepAlives"/>
        [
        Description("Defines number of seconds of inactivity before KeepAlive ignore packets are sent."),
        DefaultValue(20),
        Category("Connection")
        ]
		public short KeepAlives
		{
			get { return m_SSH.m_KeepAlives; }
			set { m_SSH.m_KeepAlives = value; }
		}

        /// <summary>
        /// Protocol used for the session.
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="Protocol"/>
        [
        Category("Connection"),
        Description("Protocol used for the session."),
        DefaultValue(SupportedProtocols.SSHAuto)
        ]
		public SupportedProtocols Protocol
		{
			get { return (SupportedProtocols)m_SSH.m_Protocol; }
			set { m_SSH.m_Protocol = (Garmeto.Protocols.SSH.SupportedProtocols)value; }
		}

		/// <summary>
		/// Command to be executed upon successful logon
		/// </summary>
		[
		DefaultValue(""),
		Category("Connection"),
		Description("Command to be executed immediately after successful connection.")
		]
		public string Command
		{
			get {return m_SSH.m_Command;}
			set {m_SSH.m_Command = value;}
		}


		/// <summary>
		/// Use pseudo terminal for command execution.
		/// </summary>
		[
		Category("Connection"),
		Description("Determines if pseudo terminal is allocated."),
		DefaultValue("True")
		]
		public bool AllocatePty
		{
			get { return m_SSH.m_AllocatePty; }
			set { m_SSH.m_AllocatePty = value; }
		}

		/// <summary>
		/// The username (login) for authentication. It is essential that you assign correct login information before connecting to the server.
		/// </summary>
		[
		Category("Identity"),
		DefaultValue(""),
		Description("Login (username) information that will be sent to the server.")
		]
		public string Login
		{
			get { return m_SSH.m_Login; }
			set { m_SSH.m_Login = value; }
		}

		/// <summary>
		/// Password used for authentication.
		/// </summary>
		[
		DefaultValue(""),
		Description("Password that will be sent to the server."),
		Category("Identity")
		]
		public string Password
		{
			get { return m_SSH.m_Password; }
			set { m_SSH.m_Password = value; }
		}

        /// <summary>
        /// Determines encryption algorithm to be used with SSH.
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="EncryptionMethods"/>
        [
        Description("Determines encryption algorithm to be used with SSH."),
        DefaultValue(EncryptionMethods.Auto),
        Category("Connection")
        ]
		public EncryptionMethods Encryption
		{
			get { return (EncryptionMethods)m_SSH.m_Encryption; }
			set { m_SSH.m_Encryption = (Garmeto.Protocols.SSH.EncryptionMethods)value; }
		}

		/// <summary>
		/// Set to true to indicate if server messages sent via STDERR should be received.
		/// </summary>
		[
		Category("Connection"),
		Description("Determines if server's STDERR messages are received."),
		DefaultValue(true)
		]
		public bool ShowStdErrorMessages
		{
			get { return m_SSH.m_ShowDebugMessages; }
			set { m_SSH.m_ShowDebugMessages = value; }
		}

        /// <summary>
        /// Current state. 
        /// </summary>
        /// <category>Connection</category>
        /// <see cref="States"/>
        [
        DefaultValue(States.Disconnected),
        Description("Read-only property that returns current component state."),
        Category("Connection")
        ]
		public States State
		{
			get { return (States)m_SSH.State; }
		}

		/// <summary>
		/// Specifies the (string) to expect when prompt has arrived from server, this can be a function or an action prompt.
		/// </summary>
		[
		Description("Prompt string to expect from server."),
		DefaultValue(""),
		Category("Connection")
		]
		public string Prompt
		{
			get
			{
				if (m_SSH.m_Prompt != null)
				{
					string Res = "";
					// check for regex
					if (m_SSH.m_Regex != null)
						Res = "regex:";

					Res += new String(System.Text.Encoding.ASCII.GetChars(m_SSH.m_Prompt));
					return Res;
				}
				else
					return "";
			}
			set
			{
				m_SSH.m_Regex = null;
				if (value != null && value.StartsWith("regex:"))
				{
					// create regex
					m_SSH.m_Regex = new Regex(value.Substring(6));
					m_SSH.m_Prompt = System.Text.Encoding.ASCII.GetBytes(value.Substring(6).ToCharArray());
				}
				else if (value != "" && value != null)
					m_SSH.m_Prompt = System.Text.Encoding.ASCII.GetBytes(value.ToCharArray());
				else
					m_SSH.m_Prompt = null;
			}
		}



		/// <summary>Obsolete</summary>
		/// <remarks>Provided for backward compatibility with versions 4.x.</remarks>
		[
		DefaultValue(""),
		Category("Debugging"),
		Description("Name of file where debug will be dumped, if any.")
		]
		public string DebugFile
		{
			get { return m_SSH.m_DebugFile; }
			set { m_SSH.m_DebugFile = value; }
		}

		/// <summary>
		/// Returns current version of the component.
		/// </summary>
		[
		Category("General"),
		Description("Holds version information."),
		DefaultValue("")
		]
		public string Version
		{
			get {return Garmeto.Protocols.SSH.ComponentVersion;}
			set {}
		}

		/// <summary>
		/// Returns or sets the currently used proxy hostname or IP address.
		/// </summary>
		[
		Category("Proxy"),
		DefaultValue(""),
		Description("Specifies the hostname of proxy to use.")
		]
		public string ProxyHostname
		{
			get { return m_SSH.ProxyHostname; }
			set { m_SSH.ProxyHostname = value; }
		}

		/// <summary>
		/// Returns and sets the login/username to use when connecting to the proxy server.
		/// </summary>
		[
		Category("Proxy"),
		Description("Specifies the login/username to use when connecting to the proxy server."),
		DefaultValue("")
		]
		public string ProxyLogin
		{
			get { return m_SSH.ProxyLogin; }
			set { m_SSH.ProxyLogin = value; }
		}

		/// <summary>
		/// Returns and sets the password to use when connecting to proxy server.
		/// </summary>
		[
		DefaultValue(""),
		Description("Specifies the password to use when connecting to proxy server."),
		Category("Proxy")
		]
		public string ProxyPassword
		{
			get { return m_SSH.ProxyPassword; }
			set { m_SSH.ProxyPassword = value; }
		}

        /// <summary>
        /// Returns and sets the type of proxy to use when connecting.
        /// </summary>
        /// <category>Proxy</category>
        /// <see cref="ProxyTypes"/>
        [
        Description("Specifies the type of proxy to use."),
        Category("Proxy"),
        DefaultValue(Garmeto.Client.SSH.ProxyTypes.ProxyNone)
        ]
		public ProxyTypes ProxyType
		{
			get { return (ProxyTypes)m_SSH.ProxyType; }
			set { m_SSH.ProxyType = (Garmeto.Net.Sockets.ProxyTypes)value; }
		}

        /// <summary>
        /// Returns and sets the port to use when connecting to proxy server.
        /// </summary>
        /// <category>Proxy</category>
        /// <see cref="ProxyPort"/>
        [
        Description("Specifies the port to use for proxy server."),
        Category("Proxy"),
        DefaultValue(1080)
        ]
		public int ProxyPort
		{
			get { return m_SSH.ProxyPort; }
			set { m_SSH.ProxyPort = value; }
		}


		/// <summary>
		/// Waits (blocking) for a pattern to arrive from the server
		/// </summary>
		/// <param name="Pattern">Text to wait for which will signal completion</param>
		/// <param name="Timeout">Time to wait before timeout event occurs</param>
		/// <returns>String containing data retrieved</returns>
		public string WaitFor(string Pattern, short Timeout)
		{
			return m_SSH.Waitfor(Pattern, Timeout);
		}


		
        /// <summary>
        /// Waits (blocking) for a pattern to arrive from the server
        /// </summary>
        /// <param name="Pattern">Text to wait for which will signal completion</param>
        /// <returns>String containing data retrieved</returns>
        /// <exclude />
        public string WaitFor(string Pattern)
		{
			return m_SSH.Waitfor(Pattern);
		}



		/// <summary>
		/// Execute a command on the remote server and return output.
		/// </summary>
		/// <param name="Command">Command to be executed</param>
		/// <param name="Prompt">Prompt string to expect after the command finished executing. This is necessary for determining if the result is fully received</param>
		/// <param name="Timeout">
		/// Timeout in seconds before the timeout event occured. Be careful with this value, because method is synchronous.
		/// </param>
		/// <returns>The data retrieved from the server.</returns>
		public string Execute(string Command, string Prompt, short Timeout)
		{
			return m_SSH.Execute(Command, Prompt, Timeout);
		}

		
        /// <summary>
        /// Execute a command on the remote server and return output.
        /// </summary>
        /// <param name="Command">Command to be executed</param>
        /// <param name="Prompt">Prompt string to expect after the command finished executing. This is necessary for determining if the result is fully received</param>
        /// <returns>The data retrieved from the server.</returns>
        /// <exclude />
        public string Execute(string Command, string Prompt)
		{
			return m_SSH.Execute(Command, Prompt);
		}


		
        /// <summary>
        /// Execute a command on the remote server and return output.
        /// </summary>
        /// <param name="Command">Command to be executed</param>
        /// <returns>The data retrieved from the server.</returns>
        /// <exclude />
        public string Execute(string Command)
		{
			return m_SSH.Execute(Command);
		}


		
		/// <summary>
		/// Returns the name of the current state as string.
		/// </summary>
		/// <remarks>This function returns string representation of the current state. For example, if state is 1 (States.Connecting) then StateText() will return "Connecting".</remarks>
		public string StateText()
		{
			return m_SSH.StateText();
		}


		
        /// <summary>
        /// Returns the name of requested state as string.
        /// </summary>
        /// <remarks>This function returns string representation of the requested state. For example, if StateID is 1 then StateText(StateID) will return "Connecting".</remarks>
        /// <param name="StateID">Id of the state for which we are requesting representation. Use any of the item from the States enumeration.</param>
        public string StateText(States StateID)
		{
			return m_SSH.StateText((Garmeto.Protocols.SSH.States)StateID);
		}


		
		/// <summary>
		/// About this vendor and version dialog
		/// </summary>
		public void About()
		{
			m_SSH.About();
		}


		
        /// <summary>
        /// Open connection to the server.
        /// </summary>
		public void Connect()
		{
			m_SSH.Connect();
		}

		/// <summary>
		/// Open connection to the server.
		/// </summary>
		/// <param name="Hostname">Hostname of the server where we will connect to.</param>
		public void Connect(string Hostname)
		{
			m_SSH.Connect(Hostname);
		}


		
		/// <summary>
		/// Open connection to the server.
		/// </summary>
		/// <param name="Hostname">Hostname of the server where we will connect to.</param>
		/// <param name="Port">Port number on the server that we will attempt to connect to.</param>
		public void Connect(string Hostname, short Port)
		{
			m_SSH.Connect(Hostname, Port);
		}


		
		/// <summary>
		/// Closes the current connection.
		/// </summary>
		public void Disconnect()
		{
			m_SSH.Disconnect();
		}


		
		/// <summary>
		/// Disconnects from the remote service and option is given whether to perform in "nice" or forcible connection closure
		/// </summary>
		/// <param name="Force">If set to true, the connection is forceably shutdown.</param>
		public void Disconnect(bool Force)
		{
			m_SSH.Disconnect(Force);
		}


		
        /// <summary>
        /// Closes the current connection.
        /// </summary>
        /// <param name="Message">Messsage sent to remote side as reason for disconnect.</param>
        /// <exclude />
        public void Disconnect(string Message)
		{
			m_SSH.Disconnect(Message);
		}



		/// <summary>
		/// Send string to the server
		/// </summary>
		/// <param name="Text">Text string which will be sent to the server</param>
		/// <param name="Offset">Number of first chars of "Text" that is skipped before sending</param>
		/// <param name="Len">Number of chars of "Text" following Offset chars that shall be sent</param>
		public void Send(string Text, int Offset, int Len)
		{
			m_SSH.Send(ref Text, Offset, Len);
		}


		
        /// <summary>
        /// Send string to the server
        /// </summary>
        /// <param name="Text">Text string which will be sent to the server</param>
        /// <exclude />
        public void Send(string Text)
		{
			m_SSH.Send(ref Text);
		}


		
        /// <summary>
        /// Send binary data to the server
        /// </summary>
        /// <param name="Data">Array of bytes which will be sent to the server</param>
        /// <exclude />
        public void Send(byte[] Data)
		{
			m_SSH.Send(ref Data);
		}

		/// <summary>
		/// Send binary data to the server
		/// </summary>
		/// <param name="Data">Array of bytes which will be sent to the server</param>
		/// <param name="Offset">Number of first bytes of "Data" that is skipped before sending</param>
		/// <param name="Len">Number of bytes of "Data" following Offset bytes that shall be sent</param>
		public void Send(byte[] Data, int Offset, int Len)
		{
			m_SSH.Send(ref Data, Offset, Len);
		}



		/// <summary>
		/// Send terminal resize notification to the server
		/// </summary>
		/// <param name="row"></param>
		/// <param name="col"></param>
		public void Send(int row, int col)
		{
			m_SSH.SResize(row, col);
		}



		/// <summary>
		/// Receive binary data from the server.
		/// </summary>
		/// <param name="BytesCount">Number of bytes we will retrieve from the server.</param>
		/// <returns>Array of bytes retrieved from the server upon successful method call.</returns>
		public byte[] ReceiveData(int BytesCount)
		{
			return m_SSH.ReceiveData(BytesCount);
		}


		
        /// <summary>
        /// Receive binary data from the server.
        /// </summary>
        /// <returns>Array of bytes retrieved from the server upon successful method call.</returns>
        /// <exclude />
        public byte[] ReceiveData()
		{
			return m_SSH.ReceiveData();
		}


		
		/// <summary>
		/// Peek binary data from the server
		/// </summary>
		public byte[] PeekData()
		{
			return m_SSH.PeekData();
		}


		
        /// <summary>
        /// Receive string from the server
        /// </summary>
        /// <returns>String retrieved from the server.</returns>
        /// <exclude />
        public string Receive()
		{
			return m_SSH.Receive();
		}


		
		/// <summary>
		/// Peek string from the server
		/// </summary>
		public string Peek()
		{
			return m_SSH.Peek();
		}


		
        /// <summary>
        /// Receive string from the server.
        /// </summary>
        /// <param name="BytesCount">Number of bytes to be received from the server.</param>
        /// <returns>String retrieved from the server.</returns>
        /// <exclude />
        public string Receive(int BytesCount)
		{
			return m_SSH.Receive(BytesCount);
		}


		
        /// <summary>
        /// Receive a line of text from the server terminated by LF/RC.
        /// </summary>
        /// <returns>Line of text without ending terminator.</returns>
        /// <exclude />
        public string ReceiveLine()
		{
			return m_SSH.ReceiveLine();
		}

		
		
        /// <summary>
        /// Peek at a line of text from the input data (no data is extracted).
        /// </summary>
        /// <returns>Line of text</returns>
        /// <exclude />
        public string PeekLine()
		{
			return m_SSH.PeekLine();
		}


		
		/// <summary>
		/// Signal that no further data is to be sent, by sending EOF
		/// </summary>
		public void SendEOF()
		{
			m_SSH.SendEOF();
		}


		/// <summary>
		/// ConnectedEvent is fired after a connection has completed (or error has occured)
		/// </summary>
		public event ConnectedDelegate ConnectedEvent;
		/// <summary>
		/// CryptoInformationEvent returns protocols and algorithms in use
		/// </summary>
		public event CryptoInformationDelegate CryptoInformationEvent;
		/// <summary>
		/// DataReceivedEvent is fired by the component as soon as there is some data to be retrieved on the connection
		/// </summary>
		public event DataReceivedDelegate DataReceivedEvent;
		/// <summary>
		/// DisconnectedEvent is fired after the connection has been closed (prior to this all pending data is processed).
		/// </summary>
		public event DisconnectedDelegate DisconnectedEvent;
		/// <summary>
		/// FingerPrintEvent is fired when a SSH (v1/v2) server sends its fingerprint
		/// </summary>
		public event FingerPrintDelegate FingerPrintEvent;
		/// <summary>
		/// PromptReceivedEvent is fired when a prompt has been recieved
		/// </summary>
		public event PromptReceivedDelegate PromptReceivedEvent;
		/// <summary>
		/// StateChangedEvent returns notification which state has changed into another, form the list in States
		/// </summary>
		public event StateChangedDelegate StateChangedEvent;


		// receive connected event from SSH class and repeat it here as public
		internal void Connected(object sender, Garmeto.Protocols.ConnectedArgs e)
		{
			ConnectedArgs args = new ConnectedArgs(e.Error);

			if (ConnectedEvent != null)
				ConnectedEvent(sender, args);
		}



        /// <summary>
        /// Returned in ConnectedEvent() when the connection attempt has completed.
        /// </summary>
        /// <exclude />
        public class ConnectedArgs : Garmeto.Protocols.ConnectedArgs
        {
            /// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.ConnectedArgs.Internal/*' />
            internal ConnectedArgs(Exception e): base(e)
        {
			
        }
			
            /// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.ConnectedArgs.Error/*' />
            public new Exception Error
        {
            get {return base.Error;}
        }
		}

		// receive disconnect event from SSH class and repeat it here as public
		internal void Disconnected(object sender, EventArgs e)
		{
			if (DisconnectedEvent != null)
				DisconnectedEvent(sender, e);
		}


		// receive data received event from SSH class and repeat it here as public
		internal void DataReceived(object sender, Garmeto.Protocols.DataReceivedArgs e)
		{
			DataReceivedArgs args = new DataReceivedArgs(e.BytesCount);

			if (DataReceivedEvent != null)
				DataReceivedEvent(sender, args);
		}

		// Returned in DataReceivedEvent() to signal Data availability.
		/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.DataReceivedArgs/*' />
		public class DataReceivedArgs : Garmeto.Protocols.DataReceivedArgs
		{
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.EventArgsInternal/*' />
			internal DataReceivedArgs(int BytesCount) : base(BytesCount)
			{
			}

			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.DataReceivedArgs.BytesCount/*' />
			public new int BytesCount
			{
				get {return base.BytesCount;}
			}
		}



		// receive fingerprint event from SSH class and repeat it here as public
		internal void FingerPrint(object sender, Garmeto.Protocols.FingerPrintArgs e)
		{
			FingerPrintArgs args = new FingerPrintArgs(ref e.FingerPrint, e.m_Key, e.m_IsRsa);

			if (FingerPrintEvent != null)
				FingerPrintEvent(sender, args);

			e.Accept = args.Accept;
		}

        /// <summary>
        /// Includes information about server key fingerprint. It is the callee's responsibility to decide whether or not connection should continue. To determine whether to continue connecting set Accept to false or true.
        /// </summary>
        /// <exclude />
        public class FingerPrintArgs : Garmeto.Protocols.FingerPrintArgs
        {
            /// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.FingerPrintArgs.Internal/*' />
            internal FingerPrintArgs(ref byte[] rFingerPrint, string Key, bool isRsa) :
            base(ref rFingerPrint, Key, isRsa)
        {

        }
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.FingerPrintArgs.FingerPrint/*' />
			public new byte[] FingerPrint
			{
				get {return base.FingerPrint;}
				set {base.FingerPrint = value;}
			}

			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.FingerPrintArgs.Accept/*' />
			public new bool Accept
			{
				get {return base.Accept;}
				set {base.Accept = value;}
			}

			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.FingerPrintArgs.PublicKeyOpenSSH/*' />
			public new string PublicKeyOpenSSH
			{
				get {return base.PublicKeyOpenSSH;}
				set {base.PublicKeyOpenSSH = value;}
			}

			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.FingerPrintArgs.PublicKeySSH/*' />
			public new string PublicKeySSH
			{
				get {return base.PublicKeySSH;}
				set {base.PublicKeySSH = value;}
			}
		}



		// receive state changed event from SSH class and repeat it here as public
		internal void StateChanged(object sender, Garmeto.Protocols.StateChangedArgs e)
		{
			StateChangedArgs args = new StateChangedArgs((States)e.NewState, (States)e.OldState);

			if (StateChangedEvent != null)
				StateChangedEvent(sender, args);
		}

		// Returned in StateChanged() to notify user of changes.
		/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.StateChangedArgs/*' />
		public class StateChangedArgs : Garmeto.Protocols.StateChangedArgs
		{
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.StateChangedArgs.Internal/*' />
			internal StateChangedArgs(States NewState, States OldState) :
				base((Garmeto.Protocols.SSH.States)NewState, (Garmeto.Protocols.SSH.States)OldState)
			{

			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.StateChangedArgs.NewState/*' />
			public new States NewState
			{
				get {return (States)m_State;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.StateChangedArgs.OldState/*' />
			public new States OldState
			{
				get {return (States)m_OldState;}
			}
		}



		// receive prompt received event from SSH class and repeat it here as public
		internal void PromptReceived(object sender, EventArgs e)
		{
			if (PromptReceivedEvent != null)
				PromptReceivedEvent(sender, e);
		}



		// receive crypto information event from SSH class and repeat it here as public
		internal void CryptoInformation(object sender, Garmeto.Protocols.CryptoInformationArgs e)
		{
			CryptoInformationArgs args = new CryptoInformationArgs(e.Protocol, e.RemoteName, e.SCcipher, e.CScipher, e.Keys);

			if (CryptoInformationEvent != null)
			{
				CryptoInformationEvent(sender, args);
				e.Accept = args.Accept;
			}
		}



		// provides crypto/engine information to user
		/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs/*' />
		public class CryptoInformationArgs : Garmeto.Protocols.CryptoInformationArgs
		{
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.Internal/*' />
			internal CryptoInformationArgs(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys) :
				base(Protocol, RemoteName, SCcipher, CScipher, Keys)
			{

			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.Protocol/*' />
			public new string Protocol
			{
				get {return m_Protocol;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.RemoteName/*' />
			public new string RemoteName
			{
				get {return m_RemoteName;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.SCcipher/*' />
			public new string SCcipher
			{
				get {return m_SCcipher;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.CScipher/*' />
			public new string CScipher
			{
				get {return m_CScipher;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.Keys/*' />
			public new string Keys
			{
				get {return m_Keys;}
			}
			
			/// <include file='..\docs\Client.SSH.docs.xml' path='doc/Client/SSH.CryptoInformationArgs.Accept/*' />
			public new bool Accept
			{
				get {return base.Accept;}
				set {base.Accept = value;}
			}
		}
	}
}
