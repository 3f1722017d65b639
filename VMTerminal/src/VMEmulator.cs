/*
 * Bridges a remote shell connection to a terminal window. It opens a Telnet connection directly,
 * or for SSH first runs a login console that collects credentials and then connects. It turns key
 * presses into the byte sequences a vt100 host expects and parses what the host sends. Received
 * bytes are marshalled to the owner window's thread and pass one at a time through DoChar, a state
 * machine over escape and CSI sequences whose State, Args and mode flags persist between calls and
 * across buffers. Plain characters come out as ReceiveData events, while control sequences come
 * out as MoveCursor, EraseScreen and SaveCursorPos events or as changes to Style and the mode
 * flags. The connection's connect, disconnect and data events drive bConnected and UseLogin, which
 * decide where Send and SetKey deliver input.
 */
using System;
using System.Collections;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Garmeto.Client;
using System.Text;


namespace VMTerminal
{
	/// <summary>
	/// Console Emulator Class
	/// </summary>
	internal class VMEmulator : VMEmul
	{
		/// <summary>
		/// Takes input before an SSH session exists: it receives keystrokes, supplies the login ID
		/// and password through ConnectLogin, and is asked to retry when connecting fails.
		/// </summary>
		VMLoginEmulator				LoginConsole;

		/// <summary>
		/// The connection object; every send, resize and disconnect goes through it, and it is null
		/// after ExecDisconnect.
		/// </summary>
		Garmeto.Client.SSH			Console;

		/// <summary>
		/// True while input belongs to the login console: InitConsole sets it for SSH and a
		/// successful connect clears it. Send and SetKey check it before anything else.
		/// </summary>
		bool UseLogin = false;

		bool bThread = true;

		/// <summary>
		/// Set only on a successful connect and cleared by ExecDisconnect; Send and SetKey drop
		/// input while it is false.
		/// </summary>
		public bool	  bConnected{
			get{ return	 _bConnected;}
			set{_bConnected = value;}
		}

		private	bool _bConnected = false;

		/// <summary>
		/// Packed attribute and colour value built by SetStyleColor and attached to each
		/// ReceiveData event; it stays 0 until the first CSI m arrives.
		/// </summary>
		private int	Style = 0;

		/// <summary>
		/// Defaults to 23, the Telnet port, until InitConsole sets it.
		/// </summary>
		private int	_port_no = 23;

		/// <summary>
		/// Stored here only; the SSH login uses the ID and password carried by the ConnectLogin
		/// event, not these properties.
		/// </summary>
		internal	string LoginID
		{
			get{ return	 _loginid;}
			set{_loginid = value;}
		}

		private	string _loginid = "";


		internal	string	Password
		{
			get{ return	 _password;}
			set{_password = value;}
		}

		private	string _password = "";

		internal	string	HostName
		{
			get{ return	 _console_name;}
			set{_console_name = value;}
		}

		private	string _console_name = "";

		internal	int	Port
		{
			get{ return	 _port_no;}
			set{_port_no = value;}
		}

		internal	string	 Protocol
		{
			get{ return	 protocol;}
			set{protocol = value;}
		}

		/// <summary>
		/// InitConsole compares this with "SSH" exactly; any other value, including this default,
		/// takes the Telnet path.
		/// </summary>
		private string protocol = "TELNET";

		internal	int	Column
		{
			get{ return	 _Column;}
			// Setting Column or Row pushes both sizes to the connection at once, so Console must
			// not be null at that time.
			set{_Column = value; SetSize();}
		}

		private	int	 _Column = 0;

		internal	int	Row
		{
			get{ return	 _Row;}
			set{_Row = value; SetSize();}
		}

		private	int	 _Row = 0;

		/// <summary>
		/// Also called from each setter, so between setting Row and Column the connection briefly
		/// holds the new row count with the old column count.
		/// </summary>
		internal void SetSize()
		{
			Console.Rows = Row;
			Console.Columns = Column;
		}

		/// <summary>
		/// While true, every received buffer is also echoed to standard output as text before it is
		/// parsed.
		/// </summary>
		bool DEBUG			 = true;

		ArrayList BufList = new ArrayList();

		// The window that shows this console: what the connection raises on its own thread is
		// handed on, in order, to the window's thread, the only one that may touch its controls.
		Control Owner;

		/// <summary>
		/// Needs the window that displays the console, because connection events are marshalled
		/// through it. All four connection events are subscribed here, so the handlers are in place
		/// before InitConsole can connect.
		/// </summary>
		public VMEmulator(Control owner)
		{
			Owner		 = owner;
			LoginConsole = new VMLoginEmulator();
			Console		 = new Garmeto.Client.SSH();
			Console.TerminalType = "vt100";
			Console.Timeout	 = 120;	// 2 min

			Console.ConnectedEvent += new Garmeto.Client.SSH.ConnectedDelegate(Console_ConnectedEvent);
			Console.DisconnectedEvent += new Garmeto.Client.SSH.DisconnectedDelegate(Console_DisconnectedEvent);
			Console.DataReceivedEvent += new Garmeto.Client.SSH.DataReceivedDelegate(Console_DataReceivedEvent);
			Console.StateChangedEvent += new Garmeto.Client.SSH.StateChangedDelegate(Console_StateChangedEvent);
		}

		/// <summary>
		/// For "SSH" this only arms the login console and waits for ConnectLogin to supply
		/// credentials before connecting; otherwise it connects over Telnet at once. Row and Column
		/// should be set first, since they are copied to the connection here. Exceptions are
		/// printed and swallowed, so a failure in this call leaves bConnected false and raises no
		/// event.
		/// </summary>
		internal void InitConsole(string host, int port, string protocol, string console_name)
		{
			HostName = host;
			Port = port;
			Protocol = protocol;

			try
			{
				// Equals is case-sensitive, so "ssh" in lower case takes the Telnet branch.
				if(Protocol.Equals("SSH"))
				{

					LoginConsole.ConsoleName = console_name;
					LoginConsole.PortNum = port+"";
					UseLogin = true;

					LoginConsole.LoginGetData += new LoginGetDataEventHandler(LoginConsole_LoginGetData);
					LoginConsole.ConnectLogin += new ConnectLoginEventHandler(LoginConsole_ConnectLogin);
					LoginConsole.OverRetry += new RetryOverEventHandler(LoginConsole_OverRetry);
					// Init runs after the three handlers are attached, so anything the login
					// console raises during Init already has a receiver.
					LoginConsole.Init();

				}
				else
				{
					// UseLogin is false on this path, so typed characters go straight to the
					// connection once it reports connected.
					Console.Protocol = Garmeto.Client.SSH.SupportedProtocols.Telnet;
					Console.Port	 = Port;
					Console.Hostname = HostName;

					UseLogin = false;

					Console.Rows	 = Row;
					Console.Columns	 = Column;
					Console.Connect(HostName);
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.StackTrace);
			}

		}

		/// <summary>
		/// Forwards a new size to the open connection; Console must still be non-null.
		/// </summary>
		internal	void WindowResize(int row, int col)
		{
			Console.Send(row, col);
		}

		/// <summary>
		/// Scratch buffer for Send; it is filled and emptied in the same call, so it holds nothing
		/// between calls.
		/// </summary>
		string keyChar = "";

		/// <summary>
		/// During login the character goes to the login console as a single byte, and characters
		/// above 255 lose their high bits in the cast. Once connected, it is encoded with the
		/// system default code page and sent. Before a connection it is dropped.
		/// </summary>
		internal	void Send(char c)
		{
			if( UseLogin ) {
				LoginConsole.SetKey((byte)c);
				return;
			}
			try
			{
				if(bConnected)
				{
					keyChar += c;
					if (keyChar.Length > 0) {
						Console.Send(System.Text.Encoding.Default.GetBytes(keyChar));
						keyChar = "";
					}
				}
			}
			catch (Exception e)
			{
				System.Console.WriteLine(e.StackTrace);
			}
		}

		/// <summary>
		/// Handles non-character keys by their Keys code; nothing is sent while the login console
		/// owns input or before bConnected is set. With IS_APP set by CSI ?1h, arrows go as ESC O
		/// plus a letter, otherwise as ESC [ plus the same letter. Every other key is looked up in
		/// GetAppKeyCode in both modes.
		/// </summary>
		public	void SetKey(int Key)
		{
			if( UseLogin ) 
			{
			}
			else
			{

				byte[] write_data = null;
				if(bConnected)
				{
					if (IS_APP)
					{
						switch (Key) {
							// For a given arrow the third byte is the same in both modes; only the
							// second byte selects the mode.
							case (int)Keys.Left:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x4f;
								write_data[2] = 0x44;
								Console.Send(write_data);
								return;
							case (int)Keys.Down:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x4f;
								write_data[2] = 0x42;
								Console.Send(write_data);
								return;
							case (int)Keys.Up:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x4f;
								write_data[2] = 0x41;
								Console.Send(write_data);
								return;
							case (int)Keys.Right:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x4f;
								write_data[2] = 0x43;
								Console.Send(write_data);
								return;
							default:
								write_data = GetAppKeyCode(Key);
								Console.Send(write_data);
								return;
						}
					}
					else
					{
						switch (Key) {
							case (int)Keys.Left:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x5b;
								write_data[2] = 0x44;
								Console.Send(write_data);
								return;
							case (int)Keys.Down:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x5b;
								write_data[2] = 0x42;
								Console.Send(write_data);
								return;
							case (int)Keys.Up:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x5b;
								write_data[2] = 0x41;
								Console.Send(write_data);
								return;
							case (int)Keys.Right:
								write_data = new Byte[3];
								write_data[0] = 0x1b;
								write_data[1] = 0x5b;
								write_data[2] = 0x43;
								Console.Send(write_data);
								return;
						}
						write_data = GetAppKeyCode(Key);
						Console.Send(write_data);
					}
				}
			}

		}

		/// <summary>
		/// Starts from a four-byte ESC [ buffer that the six editing keys complete with a digit and
		/// '~'. F1 to F4 replace it with a three-byte ESC O sequence, F5 to F12 with a five-byte
		/// ESC [ two-digit '~' sequence, and code 127 with the single byte 0x7f. For example,
		/// PageUp gives ESC [ 5 ~ and F10 gives ESC [ 2 0 ~. Codes 124 to 126 and unlisted keys
		/// return the four-byte buffer with only its first two bytes set.
		/// </summary>
		private	byte[] GetAppKeyCode(int key)
		{
			byte[] keycode = new byte[4];
			keycode[0] = 0x1b;
			keycode[1] = 0x5b;
			switch(key)
			{
				case (int)Keys.Home:
					keycode[2] = 0x31;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.Insert:
					keycode[2] = 0x32;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.Delete:
					keycode[2] = 0x33;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.End:
					keycode[2] = 0x34;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.PageUp:
					keycode[2] = 0x35;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.PageDown:
					keycode[2] = 0x36;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.F1:
					keycode = new Byte[3];
					keycode[0] = 0x1b;
					keycode[1] = 0x4f;
					keycode[2] = 0x50;
					break;
				case (int)Keys.F2:
					keycode = new Byte[3];
					keycode[0] = 0x1b;
					keycode[1] = 0x4f;
					keycode[2] = 0x51;
					break;
				case (int)Keys.F3:
					keycode = new Byte[3];
					keycode[0] = 0x1b;
					keycode[1] = 0x4f;
					keycode[2] = 0x52;
					break;
				case (int)Keys.F4:
					keycode = new Byte[3];
					keycode[0] = 0x1b;
					keycode[1] = 0x4f;
					keycode[2] = 0x53;
					break;
				case (int)Keys.F5:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x35;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F6:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x36;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F7:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x37;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F8:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x38;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F9:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x39;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F10:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x30;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F11:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x31;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F12:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x32;
					keycode[4] = 0x7E;
					break;
				case 127:
					keycode = new Byte[1];
					keycode[0] = 0x7f;
					break;
				case 124:
				case 125:
				case 126:
					break;
			}
			return keycode;
		}

		/// <summary>
		/// Same layout as GetAppKeyCode, except that F1 to F4 use the five-byte forms ESC [ 1 1 ~
		/// to ESC [ 1 4 ~, and there is no case for code 127.
		/// </summary>
		private	byte[] GetGenKeyCode(int key)
		{
			byte[] keycode = new byte[4];
			keycode[0] = 0x1b;
			keycode[1] = 0x5b;
			switch(key)
			{
				case (int)Keys.Home:
					keycode[2] = 0x31;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.Insert:
					keycode[2] = 0x32;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.Delete:
					keycode[2] = 0x33;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.End:
					keycode[2] = 0x34;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.PageUp:
					keycode[2] = 0x35;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.PageDown:
					keycode[2] = 0x36;
					keycode[3] = 0x7E;
					break;
				case (int)Keys.F1:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x31;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F2:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x32;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F3:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x33;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F4:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x34;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F5:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x35;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F6:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x36;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F7:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x37;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F8:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x38;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F9:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x31;
					keycode[3] = 0x39;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F10:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x30;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F11:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x31;
					keycode[4] = 0x7E;
					break;
				case (int)Keys.F12:
					keycode = new Byte[5];
					keycode[0] = 0x1b;
					keycode[1] = 0x5b;
					keycode[2] = 0x32;
					keycode[3] = 0x32;
					keycode[4] = 0x7E;
					break;
			}
			return keycode;
		}

		/// <summary>
		/// Only logs the old and new state to standard output.
		/// </summary>
		private void Console_StateChangedEvent(object Sender, Garmeto.Client.SSH.StateChangedArgs Args)
		{
			System.Console.WriteLine(Args.OldState + "  " + Args.NewState);
		}

		/// <summary>
		/// A call arriving off the window's thread re-queues itself through BeginInvoke with the
		/// same arguments and returns, so the rest always runs on the window's thread. A failed SSH
		/// connect hands control back to the login console to retry, while a failed Telnet connect
		/// disconnects. On success, input stops going to the login console and Connected is raised.
		/// </summary>
		private	void Console_ConnectedEvent(object Sender, Garmeto.Client.SSH.ConnectedArgs Args)
		{
			if (Owner.InvokeRequired)
			{
				Owner.BeginInvoke(new Garmeto.Client.SSH.ConnectedDelegate(Console_ConnectedEvent), Sender, Args);
				return;
			}
			if (Args.Error != null)
			{
				// LoginConsole_ConnectLogin sets the protocol to SSHAuto and InitConsole sets it
				// to Telnet, so this test tells the two paths apart.
				if ((Console.Protocol == Garmeto.Client.SSH.SupportedProtocols.SSHAuto) || (Console.Protocol == Garmeto.Client.SSH.SupportedProtocols.SSH1) || (Console.Protocol == Garmeto.Client.SSH.SupportedProtocols.SSH2))
				{
					LoginConsole.RetryConnection();
					return;
				}

				ExecDisconnect();				
				return;
			}

			// Send and SetKey test UseLogin before bConnected, so it must be cleared here or keys
			// would keep going to the login console.
			UseLogin = false;
			bConnected = true;

			ExecConnected();
		}

		/// <summary>
		/// Raised once per parsed buffer, after the final EOR cursor move.
		/// </summary>
		internal	event ReceiveEndEventHandler ReceiveEnd;

		private	void ExecReceiveEnd()
		{
			if( ReceiveEnd != null ) {
				EventArgs e = new EventArgs();
				ReceiveEnd(this, e);
			}
		}

		/// <summary>
		/// Raised only from Console_ConnectedEvent on success, on the window's thread.
		/// </summary>
		internal	event ConnectedEventHandler Connected;
		private	void ExecConnected()
		{
			if( Connected != null ) {
				Connected(this, new EventArgs());
			}
		}
		/// <summary>
		/// Detaches the connection's handlers before disconnecting, so no further connect, data or
		/// disconnect event calls back into this object; Disconnect is still raised to listeners.
		/// </summary>
		internal	void ClosedWindow()
		{
			if(Console!= null)
			{
				// StateChangedEvent stays attached after this.
				Console.ConnectedEvent -= new Garmeto.Client.SSH.ConnectedDelegate(Console_ConnectedEvent);
				Console.DataReceivedEvent -= new Garmeto.Client.SSH.DataReceivedDelegate(Console_DataReceivedEvent);
				Console.DisconnectedEvent -= new Garmeto.Client.SSH.DisconnectedDelegate(Console_DisconnectedEvent);
				ExecDisconnect();
			}

		}

		/// <summary>
		/// Marshalled to the window's thread like the connect handler; it then runs the same
		/// teardown that raises Disconnect.
		/// </summary>
		private void Console_DisconnectedEvent(object Sender, EventArgs Args)
		{
			if (Owner.InvokeRequired)
			{
				Owner.BeginInvoke(new Garmeto.Client.SSH.DisconnectedDelegate(Console_DisconnectedEvent), Sender, Args);
				return;
			}
			bThread = false;
			ExecDisconnect();
		}

		int rev_cnts = 0;

		/// <summary>
		/// Raised on the connection's thread. BeginInvoke queues the parse and returns, so the
		/// connection is not blocked and queued buffers run in the order they were posted. Any
		/// exception from reading or queuing is printed and dropped.
		/// </summary>
		private	void Console_DataReceivedEvent(object Sender, Garmeto.Client.SSH.DataReceivedArgs Args)
		{
			try{
			// ReceiveData is read from the connection object, not from Args, on the connection's
			// thread; the window's thread parses it.
			Owner.BeginInvoke(new Action<byte[]>(Console_DataReceived), Console.ReceiveData());
			} catch (Exception err) {
				System.Console.WriteLine(err.StackTrace);
			}
		}

		/// <summary>
		/// Parser state lives in fields, so a sequence split across two buffers continues where it
		/// stopped. After the loop, an EOR cursor move and ReceiveEnd give listeners one signal per
		/// buffer rather than one per byte.
		/// </summary>
		private	void Console_DataReceived(byte[] data)
		{
			try{
			// NUL bytes are skipped before parsing.
			if(DEBUG)
			{
					string rec_data = VMCommand.GetString(data);
					System.Console.Write(rec_data);
			}

			for(int i=0;i<data.Length;i++)
			{
				if( data[i] != 0 )
				{
					ExecReceiveData(data[i]);
				}
			}
			// Raised even for a buffer made only of control sequences or NUL bytes.
			ExecMoveCursor(CMoveType.EOR);
			ExecReceiveEnd();

			} catch (Exception err) {
				System.Console.WriteLine(err.StackTrace);
			}
		}

		/// <summary>
		/// Same parse loop as Console_DataReceived, for text that the login console produces. It is
		/// called directly, with no marshalling to the window's thread and no exception handling.
		/// </summary>
		private	void LoginConsole_LoginGetData(object sender, LoginGetDataEventArgs e)
		{
			byte[] data = e.ReceiveData;

			if(DEBUG)
			{
				string rec_data = VMCommand.GetString(data);
				System.Console.Write(rec_data);
			}

			for(int i=0;i<data.Length;i++)
			{
				if( data[i] != 0 )
				{
					ExecReceiveData(data[i]);
				}
			}
			ExecMoveCursor(CMoveType.EOR);
			ExecReceiveEnd();
		}

		/// <summary>
		/// Receives credentials from the login console and configures the connection for SSHAuto
		/// with the stored host, port and size before connecting. A Connect that throws goes
		/// straight back to the login console for another try; a failure reported later through
		/// Console_ConnectedEvent is retried the same way.
		/// </summary>
		private	void LoginConsole_ConnectLogin(object sender, ConnectLoginEventArgs e)
		{
			Console.Protocol = Garmeto.Client.SSH.SupportedProtocols.SSHAuto;
			Console.Port	 = Port;
			Console.Hostname = HostName;
			Console.Login	 = e.LoginID;
			Console.Password = e.Password;

			Console.Rows	 = Row;
			Console.Columns	 = Column;
			try{
				Console.Connect(HostName);
			}
			catch (Exception)
			{
				LoginConsole.RetryConnection();
			}
		}

		internal	event ReceiveDataEventHandler ReceiveData;

		/// <summary>
		/// Only bytes that DoChar reports as text continue. BEL, VT and FF are then dropped as
		/// well, and every other byte is raised with the current mode flags and Style, so each
		/// character carries the attributes in force when it arrived.
		/// </summary>
		private	void ExecReceiveData(byte data)
		{
			if( !DoChar((char)data) ) {
				return;
			}
			switch( (char)data ) {
				case '\u0007':	// BEL
				case '\u000B':	// VT
				case '\u000C':	// FF
					return;
			}
			if( ReceiveData != null ) {
				ReceiveDataEventArgs ne = new ReceiveDataEventArgs();
				ne.Data	= data;
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsWrap	= IS_WRAP;
				ne.IsNewLine = NEW_LINE_MODE;
				ne.Style = Style;
				ReceiveData(this, ne);
			}
		}

		internal	event MoveCursorEventHandler MoveCursor;

		/// <summary>
		/// Sends Postition 1 whatever the Type; used for single-step moves and for EOR, HOME and
		/// INIT.
		/// </summary>
		private	void ExecMoveCursor(CMoveType Type)
		{
			if( MoveCursor != null ) {
				MoveCursorEventArgs ne = new MoveCursorEventArgs();
				ne.Type = Type;
				ne.Postition = 1;
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsWrap	= IS_WRAP;
				ne.IsNewLine = NEW_LINE_MODE;
				MoveCursor(this, ne);
			}
		}

		/// <summary>
		/// Count form used by CSI A to D, L, M, @ and P, with the count parsed from Args.
		/// </summary>
		private	void ExecMoveCursor(CMoveType Type, int pos)
		{
			if( MoveCursor != null ) {
				MoveCursorEventArgs ne = new MoveCursorEventArgs();
				ne.Type = Type;
				ne.Postition = pos;
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsWrap	= IS_WRAP;
				ne.IsNewLine = NEW_LINE_MODE;
				MoveCursor(this, ne);
			}
		}

		/// <summary>
		/// Used for CSI H, CSI f and CSI r: X gets the first parameter and Y the second, in that
		/// order.
		/// </summary>
		private	void ExecMoveCursor(CMoveType Type, int x, int y)
		{
			if( MoveCursor != null ) {
				MoveCursorEventArgs ne = new MoveCursorEventArgs();
				ne.Type = Type;
				ne.X = x;
				ne.Y = y;
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsWrap	= IS_WRAP;
				ne.IsNewLine = NEW_LINE_MODE;
				MoveCursor(this, ne);
			}
		}

		/// <summary>
		/// flag true gives IDX and false gives REVERSE_IDX, with IsRegion always false.
		/// </summary>
		private	void ExecMoveCursor(bool flag, int idx)
		{
			if( MoveCursor != null ) {
				MoveCursorEventArgs ne = new MoveCursorEventArgs();
				if( flag ) {
					ne.Type = CMoveType.IDX;
				}
				else {
					ne.Type = CMoveType.REVERSE_IDX;
				}
				ne.IsRegion = false;
				ne.Postition = idx;
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsWrap	= IS_WRAP;
				ne.IsNewLine = NEW_LINE_MODE;
				MoveCursor(this, ne);
			}
		}

		internal	event EraseScreenEventHandler EraseScreen;

		/// <summary>
		/// Passed to the reverse-index event on each ESC M and incremented afterwards.
		/// </summary>
		int pos_idx = 0;

		/// <summary>
		/// Maps the argument of CSI K (line) or CSI J (screen) to an erase mode, as VT100 defines
		/// them: 0 from the cursor to the end, 1 from the start to the cursor, 2 all of it. A value
		/// outside 0 to 2 leaves EraseType as a new EraseScreenEventArgs holds it.
		/// </summary>
		private	void ExecEraseScreen(char type, char[] Args)
		{
			if( EraseScreen != null ) {
				EraseScreenEventArgs ne = new EraseScreenEventArgs();
				int o = VMCommand.GetIntParam(Args);

				if( type == 'K' ) {
					switch( o ) {
						case 0 : ne.EraseType = EraseMode.EOL; break;
						case 1 : ne.EraseType = EraseMode.BOL; break;
						case 2 : ne.EraseType = EraseMode.AOL; break;
					}
				}
				else if( type == 'J' ) {
					switch( o ) {
						case 0 : ne.EraseType = EraseMode.EOS; break;
						case 1 : ne.EraseType = EraseMode.BOS; break;
						case 2 : ne.EraseType = EraseMode.AOS; break;
					}
				}
				ne.IsKeypad	= IS_KEYPAD;
				ne.IsApp	= IS_APP;
				ne.IsNewLine = NEW_LINE_MODE;
				ne.IsWrap	= IS_WRAP;

				EraseScreen(this, ne);
			}
		}

		internal	event DisconnectEventHandler Disconnect;

		/// <summary>
		/// Tears down in a fixed order: disconnect and drop the connection, clear bConnected, then
		/// raise Disconnect. Disconnect is raised on every call, even when Console was already
		/// null.
		/// </summary>
		private	void ExecDisconnect()
		{
			try{
				Console.Disconnect();
				// Console is set to null after disconnecting, and bConnected is cleared below so that
				// keys and resizes no longer reach it; the catch here swallows a second disconnect.
				Console = null;
			}catch (Exception )
			{
			}
			bConnected = false;

			if( Disconnect != null ) {
				DisconnectEventArgs e = new DisconnectEventArgs();
				Disconnect(this, e);
			}
		}

		/// <summary>
		/// Public entry to the same teardown for callers outside the class.
		/// </summary>
		public	void ExecuteDisconnect()
		{
			ExecDisconnect();
		}

		internal	event RetryOverEventHandler OverRetry;
		/// <summary>
		/// Relays LoginConsole's OverRetry to this object's listeners, with this object as sender.
		/// </summary>
		private void LoginConsole_OverRetry(object sender, EventArgs Args)
		{
			ExecOverRetry();
		}

		internal	void ExecOverRetry()
		{
			if( OverRetry != null ) {
				EventArgs ne = new EventArgs();
				OverRetry(this, ne);
			}
		}

		internal	event SaveCursorPosEventHandler	SaveCursorPos;

		/// <summary>
		/// flag true asks listeners to save the cursor (ESC 7), and false asks them to restore it
		/// (ESC 8).
		/// </summary>
		private	void ExecSaveCursorPos(bool flag)
		{
			if( SaveCursorPos != null ) {
				SaveCursorPosEventArgs ne = new SaveCursorPosEventArgs();
				ne.IsSave	= flag;
				SaveCursorPos(this, ne);
			}
		}


		/// <summary>
		/// Returns true only when the character should be shown as text. State 0 is plain text; ESC
		/// moves to 1, where SetState reads the next character. ESC [ or the single byte 0x9B moves
		/// to 2, which collects CSI parameters until a final character. 3 and 4 consume a
		/// character-set designator, 6 consumes the character after ESC #, and 7 handles private
		/// modes. CAN and SUB call Reset and are dropped, and ESC calls Reset before the state
		/// switch handles it.
		/// </summary>
		public	bool DoChar(char c)
		{
			// CAN, SUB
			if( (c == '\u0018') || (c == '\u001A') ) {
				Reset();
				return false;
			}
			// ESC
			if( c == '\u001B' ) {
				Reset();
			}
			// SO, SI, DC1, DC3, DEL
			else if( (c == '\u000E') || (c == '\u000F') || (c == '\u0011') || (c == '\u0013') || (c == '\u007F') ) {
				return false;
			}
			switch( State ) {
				case 0:
					// VT, FF
					if( (c == '\u000B') || (c == '\u000C') ) {
						return false;
					}
					// ESC
					else if( c == '\u001B' ) {
						State = 1;
						return false;
					}
					// CSI
					else if( c == '\u009B' ) {
						State = 2;
						return false;
					}
					return true;
				case 1:		SetState(c);return false;
				// '?' at any point in state 2 switches to private-mode parsing in state 7, keeping
				// any digits already stored in Args.
				case 2:		if( c=='?' ) {State=7; return false;}	DoCommand(c);return false;
				case 3:case 4:	DoCharSet(c);return false;
				case 6:		DoAttribute(c);return false;
				case 7:		DoOnOff(c);return false;
			}
			// States without a case, such as 5, let the character through as text.
			return true;
		}

		/// <summary>
		/// Consumes the designator after ESC ( or ESC ) without changing any character set, then
		/// ends the sequence.
		/// </summary>
		private	void DoCharSet(char c)
		{
			switch( c ) {
				case '0':break;
				case 'A':break;
				case 'B':break;
			}
			Reset();
		}

		/// <summary>
		/// Digits and ';' are stored in Args and return without Reset, so parameters build up over
		/// several calls, and characters past the end of Args are dropped. Any other character is
		/// the final one: it is dispatched, then Reset ends the sequence whether or not it was
		/// recognised. For example, ESC [ 1 2 ; 5 H stores "12;5" and raises an XY move with the
		/// two values GetParam parses from it.
		/// </summary>
		private	void DoCommand(char c)
		{
			if( ((c>='0')&&(c<='9')) || (c == ';') ) {
				HasArgs = true;
				if( ArgIndex >= 0 && ArgIndex < Args.Length ) {
					Args[ArgIndex] = c;
					ArgIndex++;
				}
				return;
			}
			switch( c ) {
				case 'A':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.UP, VMCommand.GetParam(Args));
					}
					else {
						ExecMoveCursor(CMoveType.UP, 1);
					}
					break;
				case 'B':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.DOWN, VMCommand.GetParam(Args));
					}
					else {
						ExecMoveCursor(CMoveType.DOWN, 1);
					}
					break;
				case 'C':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.RIGHT, VMCommand.GetParam(Args));
					}
					else {
						ExecMoveCursor(CMoveType.RIGHT, 1);
					}
					break;
				case 'D':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.LEFT, VMCommand.GetParam(Args));
					}
					else {
						ExecMoveCursor(CMoveType.LEFT, 1);
					}
					break;
				// HOME is raised only with arguments; a bare CSI E does nothing.
				case 'E':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.HOME);
					}
					break;
				case 'H':
					if( HasArgs ) {
						int o=0;
						int[] data = VMCommand.GetParam(Args, out o);
						ExecMoveCursor(CMoveType.XY, data[0], data[1]);
					}
					else {
						ExecMoveCursor(CMoveType.INIT);
					}
					break;
				case 'K':
					ExecEraseScreen('K', Args);
					break;
				case 'J':
					ExecEraseScreen('J', Args);
					break;
				case 'f':
					if( HasArgs ) {
						int o=0;
						int[] data = VMCommand.GetParam(Args, out o);
						ExecMoveCursor(CMoveType.XY, data[0], data[1]);
					}
					else {
						ExecMoveCursor(CMoveType.INIT);
					}
					break;
				// Only parameter 20 is handled: CSI 20 h turns NEW_LINE_MODE on and CSI 20 l turns
				// it off.
				case 'h':
					if( HasArgs ) {
						int o = VMCommand.GetIntParam(Args);
						if(o == 20)
							NEW_LINE_MODE = true;
					}
					break;
				case 'L':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.INS_LINE, VMCommand.GetParam(Args));
					}
					break;
				case 'M':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.DEL_LINE, VMCommand.GetParam(Args));
					}
					break;
				case '@':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.INS_CHAR, VMCommand.GetParam(Args));
					}
					break;
				case 'P':
					if( HasArgs ) {
						ExecMoveCursor(CMoveType.DEL_CHAR, VMCommand.GetParam(Args));
					}
					break;
				case 'l':
					if( HasArgs ) {
						int o = VMCommand.GetIntParam(Args);
						if(o == 20)
							NEW_LINE_MODE = false;
					}
					break;

				// Runs with or without arguments, so a bare CSI m applies whatever GetParam
				// returns for empty Args. Each parameter goes through SetStyleColor in order, so
				// later codes override earlier ones.
				case 'm':
					if( HasArgs || (!HasArgs) ) {
						int cnts=0;
						// 画面情報のセット
						int[] a = VMCommand.GetParam(Args, out cnts);
						for(int i=0;i<a.Length;i++)
						{
							SetStyleColor(a[i]);
						}
					}
					break;
				case 'r':
					if( HasArgs ) {
						int o=0;
						int[] data = VMCommand.GetParam(Args, out o);
						ExecMoveCursor(CMoveType.REG, data[0], data[1]);
					}
					else {
						// A scroll region with no arguments is the full screen height.
						ExecMoveCursor(CMoveType.REG, 1, Row);
					}
					break;
				// These finals are recognised and dropped, and they still end the sequence through
				// Reset.
				case 'F':	break;
				case 'G':	break;
				case 'I':	break;
				case 'N':	break;
				case 'O':	break;
				case 'Q':	break;
				case 'R':	break;
				case 'c':	break;
				case 'd':	break;
				case 'e':	break;
				case 'g':	break;
				case 'i':	break;
				case 'j':	break;
				case 'k':	break;
				case 'n':	break;
				case 'o':	break;
				case 'p':	break;
				case 'q':	break;
				case 'y':	break;
			}
			Reset();
		}

		/// <summary>
		/// Style packs attributes into three decimal digits: the hundreds digit is the attribute (1
		/// normal, 2 bold, 3 reverse for code 7, 4 for code 8), the tens digit is the foreground (1-8
		/// for codes 30-37) and the units digit is the background (1-8 for codes 40-47). For example,
		/// starting from 100, the codes 1, 31 and 44 give 200, 220 and 225.
		/// </summary>
		private	void SetStyleColor(int s)
		{
			// Style 0 becomes "0", whose length is not 3, so the first call always starts from
			// "100".
			string buf = Style+"";
			// Code 0 returns to normal with default colours. An unlisted code still leaves 100
			// when Style was not yet three digits; for example, code 5 from Style 0 gives 100.
			if(s==0 || buf.Length != 3)
				buf = "100";

			switch(s)
			{
				case 1:
					buf = "2" + buf.Substring(1,2);
					break;
				case 7:
					buf = "3" + buf.Substring(1,2);
					break;
				case 8:
					buf = "4" + buf.Substring(1,2);
					break;
				case 30: // 色1
					buf = buf.Substring(0,1) + 1 +buf.Substring(2,1);
					break;
				case 31: // 色2
					buf = buf.Substring(0,1) + 2+buf.Substring(2,1);
					break;
				case 32: // 色3
					buf = buf.Substring(0,1) + 3+buf.Substring(2,1);
					break;
				case 33: // 色4
					buf = buf.Substring(0,1) + 4+buf.Substring(2,1);
					break;
				case 34: // 色5
					buf = buf.Substring(0,1) + 5+buf.Substring(2,1);
					break;
				case 35: // 色6
					buf = buf.Substring(0,1) + 6+buf.Substring(2,1);
					break;
				case 36: // 色7
					buf = buf.Substring(0,1) + 7+buf.Substring(2,1);
					break;
				case 37: // 色8
					buf = buf.Substring(0,1) + 8+buf.Substring(2,1);
					break;
				case 40: // 色1
					buf = buf.Substring(0,2) + 1;
					break;
				case 41: // 色2
					buf = buf.Substring(0,2) + 2;
					break;
				case 42: // 色3
					buf = buf.Substring(0,2) + 3;
					break;
				case 43: // 色4
					buf = buf.Substring(0,2) + 4;
					break;
				case 44: // 色5
					buf = buf.Substring(0,2) + 5;
					break;
				case 45: // 色6
					buf = buf.Substring(0,2) + 6;
					break;
				case 46: // 色7
					buf = buf.Substring(0,2) + 7;
					break;
				case 47: // 色8
					buf = buf.Substring(0,2) + 8;
					break;
			}
			// Every path leaves a three-digit string with a first digit of 1 to 4 and other digits
			// of 0 to 8, so Style ends between 100 and 488.
			Style = int.Parse(buf);
		}

		/// <summary>
		/// Consumes the character after ESC # with no effect, then ends the sequence.
		/// </summary>
		private	void DoAttribute(char c)
		{
			switch( c ) {
				case '3':break;
				case '4':break;
				case '5':break;
				case '6':break;
				case '7':break;
				case '8':break;
			}
			Reset();
		}

		/// <summary>
		/// Collects parameters for CSI ? private modes the same way DoCommand does. Mode 1 sets or
		/// clears IS_APP, which SetKey reads to choose the arrow-key encoding. Mode 7 sets or
		/// clears IS_WRAP. Other modes and finals are dropped, and the sequence ends.
		/// </summary>
		private	void DoOnOff(char c)
		{
			if( ((c>='0')&&(c<='9')) || (c == ';') ) {
				HasArgs = true;
				if( ArgIndex >= 0 && ArgIndex < Args.Length ) {
					Args[ArgIndex] = c;
					ArgIndex++;
				}
				return;
			}
			switch( c ) {
				case 'h':
					if( HasArgs ) {
						int cmd = VMCommand.GetIntParam(Args);
						if( cmd == 1 ) {
							IS_APP = true;
						}
						else if( cmd == 7 ) {
							IS_WRAP = true;
						}
					}
					break;
				case 'l':
					if( HasArgs ) {
						int cmd = VMCommand.GetIntParam(Args);
						if( cmd == 1 ) {
							IS_APP = false;
						}
						else if( cmd == 7 ) {
							IS_WRAP = false;
						}
					}
					break;
				case 'c':break;
				case 'i':break;
				case 'j':break;
				case 'k':break;
				case 'm':break;
				case 'n':break;
			}
			Reset();
		}

		/// <summary>
		/// Most cases return to state 0 after acting: D and M raise index and reverse index, E
		/// raises a home move, 7 and 8 save and restore the cursor, and = and &gt; set and clear
		/// IS_KEYPAD. ( ) and # move to states that consume one more character, and [ starts a CSI.
		/// A character with no assignment to State, including F, G, ';', ':' and '9', leaves State
		/// at 1, so the next character is also read as an ESC final.
		/// </summary>
		private	void SetState(char c)
		{
			switch( c ) {
				case 'D':State = 0; ExecMoveCursor(true, 99999999);break;// IND
				case 'M':State = 0; ExecMoveCursor(false, pos_idx); pos_idx++;break;// RI
				case 'E':State = 0; ExecMoveCursor(CMoveType.HOME);break;
				case '7':State = 0; ExecSaveCursorPos(true);break;// 保存
				case '8':State = 0; ExecSaveCursorPos(false);break;
				case '=':State = 0; IS_KEYPAD = true;break;
				case '>':State = 0; IS_KEYPAD = false;break;
				case '(':State = 3;break;
				case ')':State = 4;break;
				case '[':State = 2;break;
				case 'Z':State = 0; break;
				case 'N':State = 0; break;
				case 'O':State = 0; break;
				case '#':State = 6;break;
				case 'c':State = 0;break;
				case 'H':State = 0;break;
				case '<':State = 0;break;

				case 'F':
				case 'G':
				case ';':
				case ':':
				case '9':break;
			}
			return;
		}
	}
}
