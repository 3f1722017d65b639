/*
 * Drives a short SSH session that checks, and in one mode switches, the on/off state of two
 * numbered ports. The constructor wires the SSH events and starts a 3-second timer. Once the
 * session reaches the connected state a "Status 0" request is sent, and incoming text collects in
 * a locked buffer. Each tick parses that buffer and decides the next command. When the work
 * finishes or a tick fails, the session is dropped, and the disconnect or failed-connect path
 * raises Endconnect with the outcome flag and the final port numbers.
 */
using System;
using System.Text;
using Garmeto.Client;
using System.Timers;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CMControl")]

namespace VMTerminal {
	public class VMChecker {
		/// <summary>
		/// ログインID
		/// </summary>
		private string _loginid;
		/// <summary>
		/// パスワード
		/// </summary>
		private string _password;
	
		/// <summary>
		/// Both port fields hold 1-based port numbers as text; each tick parses them with int.Parse
		/// and reads the status list at number minus one.
		/// </summary>
		private string _offPort;
		
		private string _onPort;
		
		private string _console_name;
		
		private int _port_no = 22;
				
		private bool _bManager;
		
		/// <summary>
		/// Progress flags for switching mode: bOff is set once the off port reads OFF, and bOn once
		/// the on port then reads ON.
		/// </summary>
		private bool bOn;

		private bool bOff;
		
		/// <summary>
		/// Reported as IsExecute in Endconnect: true when a tick finished the work, false when a
		/// tick threw.
		/// </summary>
		private bool isEnd;
		
		private System.Timers.Timer RevTimer;
		
		/// <summary>
		/// Stays -1 until the session connects, so early ticks do nothing; 0 means a status reply
		/// is awaited, and 1 means an Off or On command goes out on this tick.
		/// </summary>
		private int CmdIdx;

		private int cnt;
		
		/// <summary>
		/// 取得した文字列を格納する一時的なバッファー
		/// </summary>
		private System.Text.StringBuilder List = new System.Text.StringBuilder();
		
		private SSH Checker; 

		private EndconnectEventHandler EndconnectHandler;
		
		internal string LoginID {
			get { return _loginid; }
			set	{ _loginid = value; }
		}
		
		internal string Password {
			get { return _password; }
			set	{ _password = value; }
		}

		internal string HostName {
			get { return _console_name; }
			set { _console_name = value; }
		}

		internal int Port {
			get { return _port_no; }
			set { _port_no = value; }
		}
		
		internal string OffPort {
			get { return _offPort; }
			set { _offPort = value; }
		}

		internal string OnPort {
			get { return _onPort; }
			set { _onPort = value; }
		}

		internal bool bManager {
			get { return _bManager; }
			set { _bManager = value; }
		}
	
		public VMChecker() {
			this.Checker = new SSH();
			Checker.ConnectedEvent += new SSH.ConnectedDelegate(this.Checker_ConnectedEvent);
			Checker.DataReceivedEvent += new SSH.DataReceivedDelegate(this.Checker_DataReceivedEvent);
			Checker.DisconnectedEvent += new SSH.DisconnectedDelegate(this.Checker_DisconnectedEvent);
			Checker.StateChangedEvent += new SSH.StateChangedDelegate(this.Checker_StateChangedEvent);
			RevTimer = new System.Timers.Timer();
			RevTimer.Elapsed += new System.Timers.ElapsedEventHandler(RevTimer_Tick);
			// The timer runs from construction on and raises Elapsed on a thread-pool thread, so
			// it shares List with the data handler only under lock(this).
			RevTimer.Interval = 3000;
			RevTimer.Start();
			this.CmdIdx = -1;
		}

		/// <summary>
		/// リモートコンソールに接続します。
		/// </summary>
		public void InitialChecker(bool flag) {
			this.Checker.Login    = this.LoginID;
			this.Checker.Password = this.Password;
			this.Checker.Hostname = this.HostName;
			this.Checker.Protocol = SSH.SupportedProtocols.SSHAuto;
			this.Checker.Port     = this.Port;
			this.Checker.Rows = 30;
			this.Checker.Columns = 100;
			this.Checker.Timeout = 20;
			this.Checker.Connect(this.HostName);
		}

		// 接続の確認のための文字列を送る。
		public void SendMessage(string msg) {
			this.Checker.Send(msg);
			this.Checker.Send("\r\n");
		}

		// リモート接続の確認を行います。
		private void Checker_ConnectedEvent(
										   object Sender,
										   SSH.ConnectedArgs Args
										   ) {
			if(Args.Error != null) {
				Console.Write(Args.Error.Message);
				this.ExecDisconnect();	// a failed login or connect ends here, without a Disconnected event
			}
		}

		/// <summary>
		/// 受信した文字列を取得してバッファーをクリアします。
		/// </summary>
		public string ShowData() {
			// Takes everything received so far, drops characters with code 0 and empties the
			// buffer, so each call returns only text that arrived after the previous call; an
			// empty buffer yields an empty string.
			lock(this) {
			char[] buffer =  (this.List.ToString()).ToCharArray();
			string result = "";
			for (int i=0;i<buffer.Length;i++) {
				if (buffer[i] >= 1 )
					result += buffer[i];
			}
			this.List = new System.Text.StringBuilder();
			return result;
			}
		}

		// サーバーからData受信の確認を行います。
		private void Checker_DataReceivedEvent(
											  object Sender ,
											  SSH.DataReceivedArgs Args
											  ) {
			try {
				byte[] b = this.Checker.ReceiveData();
				string temp = Encoding.Default.GetString(b);
				lock(this) {
					this.List.Append(temp);
				}
			} catch(Exception ) {
			}
		} 

		// リモート接続が切れた時（切断またはタイムアウトなど）に実行されます。
		private void Checker_DisconnectedEvent(
											  object Sender,
											  EventArgs Args
											  ) {
			this.ExecDisconnect();
		}

		/// <summary>
		/// リモート接続が切れた時に発生します。
		/// </summary>
		public event EndconnectEventHandler Endconnect
		{ // Start Endconnect()
			add
			{ // Start add
				lock(this)
				{ // Start lock
					this.EndconnectHandler += value;
				} // End lock
			} // End add

			remove
			{ // Start remove
				lock(this)
				{ // Start lock
					this.EndconnectHandler -= value;
				} // End lock
			} // End remove
		} // End Endconnect

		private void ExecDisconnect() {
			if(this.EndconnectHandler != null)
			{ // Start if
				EndconnectEventArgs Args = new EndconnectEventArgs();
				Args.IsExecute = this.isEnd;
				Args.OnPort = this.OnPort;
				Args.OffPort = this.OffPort;
				this.EndconnectHandler(this , Args );
			} // End if
		}

		// リモートコンソールに接続（ログイン）したら実行される。
		private void Checker_StateChangedEvent(
											  object Sender,
											  SSH.StateChangedArgs Args
											  ) {
			if( Args.NewState.ToString().Trim().ToUpper().Equals("CONNECTED")) {
				this.CmdIdx = 0;
				this.SendMessage("Status 0");
			}
		}
		
		private void RevTimer_Tick(Object sender,ElapsedEventArgs e) {
			try {
			if(this.CmdIdx==0) {
				// When the accumulated text does not parse, the status request is sent again and
				// the next tick parses what has arrived since.
				if(VMMessageParser.ParseStatusMsg(this.ShowData())) {
					if(this.bManager){
						// Manager mode only reads the state: whichever of the two ports reads ON
						// becomes OnPort, and whichever reads OFF becomes OffPort, with OnPort
						// checked first. Example: OnPort "2", OffPort "5", MsgList[1] OFF and
						// MsgList[4] ON gives OnPort "5" and OffPort "2". The session is then
						// closed.
						int onPortNo = int.Parse(this.OnPort);
						int offPortNo = int.Parse(this.OffPort);
						if(((string)VMMessageParser.MsgList[onPortNo-1]).Trim().ToUpper().Equals("ON"))
							this.OnPort = ""+onPortNo;
						else if(((string)VMMessageParser.MsgList[offPortNo-1]).Trim().ToUpper().Equals("ON"))
							this.OnPort = ""+offPortNo;
						if(((string)VMMessageParser.MsgList[onPortNo-1]).Trim().ToUpper().Equals("OFF"))
							this.OffPort = ""+onPortNo;
						else if(((string)VMMessageParser.MsgList[offPortNo-1]).Trim().ToUpper().Equals("OFF"))
							this.OffPort = ""+offPortNo;
						this.RevTimer.Stop();
						this.Checker.Disconnect();
						isEnd = true;
						return;
					}else{
						// Switching mode needs the off port to read OFF first, then the on port to
						// read ON; a wrong reading sets CmdIdx to 1 so the block below sends Off
						// or On for that port. Each match breaks out, so the final disconnect
						// happens on a later tick that parses a non-empty list.
						for(int i=0;i<VMMessageParser.MsgList.Count;i++) {
							int j = i+1;
							string temp = ((string)VMMessageParser.MsgList[i]).Trim().ToUpper();
							if(!this.bOff) {
								if( (j==int.Parse(this.OffPort)) && ( temp.Equals("OFF") ) ) {
									this.bOff = true;
									this.CmdIdx = 0;
									break;
								} else if((j==int.Parse(this.OffPort)) && temp.Equals("ON")) {
									this.CmdIdx = 1;
									break;
								}
							}
							if(this.bOff && !this.bOn) {
								if( (j==int.Parse(this.OnPort)) && ( temp.Equals("ON") ) ) {
									this.bOn = true;
									this.CmdIdx = 0;
									break;
								} else if((j==int.Parse(this.OnPort)) && temp.Equals("OFF")) {
									this.CmdIdx = 1;
									break;
								}
							}
							if(this.bOff && this.bOn){
								this.RevTimer.Stop();
								isEnd = true;
								this.Checker.Disconnect();
								break;
							} 
						}
					}
				}else
					this.SendMessage("Status 0");
			}
			if(this.CmdIdx > 0) {
				if(!this.bOff) {
					this.SendMessage("Off 0 "+this.OffPort);
					this.CmdIdx = 0;
				}
				if(this.bOff && !this.bOn) {
					this.SendMessage("On 0 "+this.OnPort);
					this.CmdIdx = 0;
				}
			}
			}catch(Exception) {
				// Any exception, such as a port number that does not parse, ends the session with
				// isEnd false.
				this.RevTimer.Stop();
				this.Checker.Disconnect();
				isEnd = false;
			}
		}
	}
}
