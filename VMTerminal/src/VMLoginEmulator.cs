/*
 * Runs a text login prompt one byte at a time. Init prints the banner and the login prompt. SetKey
 * echoes typed login characters and shows each password character as '*'; Enter in the password
 * step raises ConnectLogin with both values. All output leaves through the LoginGetData event.
 * RetryConnection resets the prompt after a failed attempt and raises OverRetry once the counter
 * passes 3. Init must run before SetKey, since SetKey appends to LoginID and Password, which Init
 * sets to empty strings.
 */
using System;

namespace VMTerminal
{
	/// <summary>
	/// 로그인 입력시 문자열을 표시하는 클래스이다.
	/// </summary>
	internal class VMLoginEmulator
	{
		private string _loginid;
		private string _password;
		private string _console_name;
		private string _port_no;

		/// <summary>
		/// 로그인 아이디를 가지고 온다.
		/// </summary>
		internal string LoginID
		{
			get{return _loginid;}
			set{_loginid = value;} 
		}

		/// <summary>
		/// 패스워드를 가지고 온다.
		/// </summary>
		internal string Password
		{
			get{return _password;}
			set{_password = value;}
		}

		/// <summary>
		/// 콘솔 이름을 가지고 온다.
		/// </summary>
		internal string ConsoleName
		{
			get{return _console_name;}
			set{_console_name = value;}
		}

		/// <summary>
		/// 콘솔의 포트 번호를 가지고 온다.
		/// </summary>
		internal string PortNum
		{
			get{return _port_no;}
			set{_port_no = value;}
		}

		//패스워드 틀렸을 때, "\r\nIncorrect Password!\r\n\r\nLogin ID : " 가 보여줘



		private string[] ServerMessage = new string[]{
														 "VTS Manager SSH Shell V1.0.0(Build 1) " + '\r' + '\n' + "SSH - ",
														 "\r\n\r\nLogin ID : ",
														 "\r\nPassword : ",
														 "\r\nIncorrect Password!\r\n",
														 "\r\n"
													 };


		/// <summary>
		/// Erases one echoed character on the terminal: move back, print a space over it, move back
		/// again.
		/// </summary>
		private char[] back_space = new char[]{'\b', ' ', '\b'};

		/// <summary>
		/// 클래스의 초기화를 수행한다.
		/// </summary>
		internal void Init()
		{
			RetryConnect = 1;

			LoginID  = "";
			Password = "";
			// ServerMessage[0] is changed in place, so each further Init call appends the console
			// name and port once more.
			ServerMessage[0] = ServerMessage[0] + " " + ConsoleName + " (" + PortNum + ")";
			ExecLoginData(ServerMessage[0]);
			ExecLoginData(ServerMessage[1]);
			Step = 0;
		}

		int RetryConnect;

		/// <summary>
		/// 재접속 작업을 수행한다.
		/// </summary>
		internal void RetryConnection()
		{
			// Init starts the count at 1. The first and second failures raise it to 2 and 3 and
			// show the prompt again; the third raises it to 4 and fires OverRetry instead.
			RetryConnect++;
			if(RetryConnect > 3)
			{
				ExecOverRetry();
				return;
			}

			ExecLoginData(ServerMessage[3]);
			LoginID  = "";
			Password = "";
			ExecLoginData(ServerMessage[1]);
			Step = 0;
		}

		/// <summary>
		/// Step 0 collects the login ID and step 1 the password. Step 2 is set once ConnectLogin
		/// fires, and SetKey then ignores keys until Init or RetryConnection resets it to 0.
		/// </summary>
		int Step;
		char LastKey;

		/// <summary>
		/// 키를 설정한다.
		/// </summary>
		/// <param name="key">키 값</param>
		internal void SetKey(byte key)
		{
			char temp_key = (char)key;
			// With a CR LF pair after the login ID, the CR moves Step to 1. The LF then arrives in
			// step 1 and is dropped because after_cr is true.
			bool after_cr = LastKey == '\r';
			LastKey = temp_key;
			if(Step == 0)
			{
				switch(temp_key)
				{
					case '\n': goto case '\r';
					case '\r':
					{
						Step = 1;
						ExecLoginData(ServerMessage[2]);
						return;
					}
					case '\b':
					{
						if(LoginID.Length > 0)
						{
							LoginID = LoginID.Substring(0, LoginID.Length - 1); 
							ExecLoginData(back_space);
						}
						return;
					}
					default: break;
				}
				// Any other byte, including other control characters, is appended and echoed
				// unchanged.
				LoginID = LoginID + temp_key;

				ExecLoginData(temp_key + "");
			}
			else if(Step == 1)
			{
				switch(temp_key)
				{
					case '\n': if(after_cr) return; goto case '\r';
					case '\r':
					{
						Step = 2;

						ExecLoginData(ServerMessage[4]);
						ExecConnectLogin();
						return;
					}
					case '\b':
					{
						if(Password.Length > 0)
						{
							Password = Password.Substring(0, Password.Length - 1); 
							ExecLoginData(back_space);
						}
						return;
					}
					default: break;
				}
				Password = Password + temp_key;

				ExecLoginData('*' + "");
			}
		}


		//------------------------------------------------------
		// Event: 로그인 입력시 문자열을 보여준다.
		//------------------------------------------------------

		public event LoginGetDataEventHandler LoginGetData;

		internal void ExecLoginData(string data)
		{
			// With no handler attached, the output is discarded.
			if(LoginGetData != null)
			{
				LoginGetDataEventArgs el = new LoginGetDataEventArgs();
				el.ReceiveData = VMCommand.GetArrayBytes(data);
				LoginGetData(this, el);
			}
		}

		internal void ExecLoginData(char[] data)
		{
			if(LoginGetData != null)
			{
				LoginGetDataEventArgs el = new LoginGetDataEventArgs();
				el.ReceiveData = VMCommand.GetArrayBytes(data);
				LoginGetData(this, el);
			}
		}

		public event ConnectLoginEventHandler ConnectLogin;

		internal void ExecConnectLogin()
		{
			if(ConnectLogin != null)
			{
				ConnectLoginEventArgs el = new ConnectLoginEventArgs();
				el.LoginID = LoginID;
				el.Password = Password;
				ConnectLogin(this, el);
			}
		}

		internal event RetryOverEventHandler OverRetry;

		internal void ExecOverRetry()
		{
			if(OverRetry != null)
			{
				System.EventArgs el = new EventArgs();
				OverRetry(this, el);
			}
		}
	}
}
