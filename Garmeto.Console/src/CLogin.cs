/*
 * Runs a local login prompt in two input steps. Logining prints the prompt, with an error line on
 * retries, and clears the input; SetKey then takes one byte per keystroke, echoing the login name
 * and masking each password character with an asterisk. Enter in the password step sets Step to 2
 * and raises LoginConnectEvent, whose handler can read Login and Password. Every byte shown on the
 * terminal goes out through ExecUserReceived as a UserReceivedEvent.
 */
namespace Garmeto.Console
{
	using System;
	using System.Text;

	public class CLogin
	{
		private CConsole	m_Parent;

		/// <summary>
		/// Init sets this to -1, so the first Logining call shows only the prompt and raises it to
		/// 0; each later call counts one failed attempt.
		/// </summary>
		private int		m_nRetry;
		private int		m_nStep;
		private string	m_strLogin;
		private string	m_strPassword;
		private string	m_strTermName;
		private string	m_strPort;
		internal event LoginConnectDelegate LoginConnectEvent;
		internal event UserReceivedDelegate UserReceivedEvent;

		internal int		Retry    {get {return m_nRetry;}}
		internal int		Step     {get {return m_nStep;}}
		internal string	Login    {get {return m_strLogin;}}
		internal string	Password {get {return m_strPassword;}}
		internal string    TermName {set {m_strTermName = value;}}
		internal int     Port     {set {m_strPort = value.ToString();}}      

		private string[] strServerMessage = new string[]{
															"Login : ",
															"Password : ",
															"Incorrect Password!"
														};
		/// <summary>
		/// Backspace, space, backspace erases the last echoed character on the screen.
		/// </summary>
		private char[] BS  = new char[]{'\b', ' ', '\b'};
		private char[] NL  = new char[]{'\r', '\n'};
		private char[] BEL = new char[]{'\a'};

		internal CLogin(CConsole Parent)
		{
			m_Parent = Parent;
		}

		internal void Init()
		{
			m_strTermName = "Untitled";
			m_strPort     = "??";
			m_nRetry = -1;
			m_nStep  = 0;
			m_strLogin    = "";
			m_strPassword = "";
		}

		internal void Logining()
		{
			// display messages
			if(m_nRetry == -1){
				ExecUserReceived(Encoding.Default.GetBytes(strServerMessage[0]));
			}else{
				ExecUserReceived(Encoding.Default.GetBytes(NL));
				ExecUserReceived(Encoding.Default.GetBytes(strServerMessage[2]));
				ExecUserReceived(Encoding.Default.GetBytes(NL));
				ExecUserReceived(Encoding.Default.GetBytes(NL));
				ExecUserReceived(Encoding.Default.GetBytes(NL));
				ExecUserReceived(Encoding.Default.GetBytes(strServerMessage[0]));
			}
			m_nRetry++;
			m_nStep		  = 0;
			m_strLogin    = "";
			m_strPassword = "";
		}
		internal void SetKey(byte key)
		{
			// The cast maps the byte straight to a char code from 0 to 255.
			char c = (char)key;
			// The first switch stores and echoes ordinary characters and returns; only Enter and
			// backspace reach the second switch.
			if(Step == 0){		// Input loginname
				switch(c){
					case '\n':
					case '\r':
					case '\b':
						break;
					default:
						m_strLogin += c;
						ExecUserReceived(Encoding.Default.GetBytes(c + ""));
						return;
				}
				switch(c){
					case '\n':
					case '\r':
						m_nStep = 1;
						ExecUserReceived(Encoding.Default.GetBytes(NL));
						ExecUserReceived(Encoding.Default.GetBytes(strServerMessage[1]));
						break;
					case '\b':
						// Backspace on an empty name rings the bell instead of erasing anything.
						if(Login.Length > 0){
							m_strLogin = m_strLogin.Substring(0, Login.Length - 1);
							ExecUserReceived(Encoding.Default.GetBytes(BS));
						}else{
							ExecUserReceived(Encoding.Default.GetBytes(BEL));
						}
						break;
				}
			}else if(Step == 1){	// Input password
				switch(c){
					case '\n':
					case '\r':
					case '\b':
						break;
					default:
						m_strPassword += c;
						ExecUserReceived(Encoding.Default.GetBytes("*"));
						return;
				}
				switch(c){
					case '\n':
					case '\r':
						// Once Step is 2, SetKey ignores every key until Logining resets the step;
						// the event fires after the newline has been echoed.
						m_nStep = 2;
						ExecUserReceived(Encoding.Default.GetBytes(NL));
						if(LoginConnectEvent != null){
							EventArgs e = new EventArgs();
							LoginConnectEvent(this, e);
						}
						break;
					case '\b':
						if(m_strPassword.Length > 0){
							m_strPassword = m_strPassword.Substring(0, m_strPassword.Length - 1);
							ExecUserReceived(Encoding.Default.GetBytes(BS));
						}else{
							ExecUserReceived(Encoding.Default.GetBytes(BEL));
						}
						break;
				}
			}
		}
		/// <summary>
		/// With no handler attached, the data is dropped.
		/// </summary>
		internal void ExecUserReceived(byte[] data)
		{
			if(UserReceivedEvent != null){
				UserReceivedEventArgs e = new UserReceivedEventArgs();
				e.ReceiveData = data;
				UserReceivedEvent(this, e);
			}
		}
	}
}
