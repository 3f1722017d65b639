/*
 * Probes one console port and reports SUCCESS or FAIL through PortLiveCheckCompleteEvent. It
 * connects with the SSH client object, whose protocol can be SSH, Telnet or Raw, and for Telnet or
 * Raw it may answer login and password prompts itself. It then sends a check command. The steps
 * are driven by three client events and a one-shot five-second timer: the connect handler arms the
 * timer, the data handler appends incoming bytes to a shared buffer, and each tick reads that
 * buffer under its lock to move a Status state machine forward or end the check. Host, Port,
 * Protocol and the credentials must be set before Start. AliveDateTime is refreshed on every event
 * and tick, so it records when this check last showed activity.
 */
using System;
using System.Text;
using ConsoleManager.Database;
using Garmeto.Client;
using System.Threading;
using ConsoleManager.PortLive.EventArguments;

namespace ConsoleManager.PortLive
{
    /// <summary>
    /// PortLiveCheck Class
    /// </summary>
    internal class PortLiveCheck
    {
        /// <summary>
        /// StringToByteArrayCR ends every sent line with CR, and FindCRLF treats either CR or LF in
        /// a reply as a complete response line.
        /// </summary>
        public const byte LF = 0x0A;
        public const byte CR = 0x0D;

        /// <summary>
        /// IDLE means no check is running. The disconnect handler ignores a disconnect while IDLE,
        /// so a check that has already reported does not report a second time.
        /// </summary>
        private enum Status { IDLE, CONNECT, LOGIN, PASSWORD, COMMAND };

        /// <summary>
        /// Passed into every completion event so subscribers can match a result to its check.
        /// </summary>
        private string _id = string.Empty;                      //고유값
        private Status _status = Status.IDLE;                   //체크상태
        /// <summary>
        /// Recomputed on every Start from the Login and Password values.
        /// </summary>
        private bool _isAuth = true;                            //콘솔 로그인사용여부(true:아이디,패스워드 사용, false:사용안함)
        private string _login = string.Empty;                   //콘솔로그인 아이디
        private string _password = string.Empty;                //콘솔로그인 패스워드
        private string _liveCheckCommand = string.Empty;        //라이브체크 명령어
        /// <summary>
        /// Created once in the constructor and never replaced, so the Host, Port, Protocol and
        /// similar properties write straight through to it.
        /// </summary>
        private SSH _ssh = null;                                //SSH Instance
        /// <summary>
        /// Used as a one-shot timer: every Change call passes an infinite period, so each step that
        /// wants another tick must re-arm it.
        /// </summary>
        private Timer _timer = null;                            //타이머
        /// <summary>
        /// Shared between the data-received handler and the timer callback, and also used as the
        /// lock object for both.
        /// </summary>
        private Buffer _buffer = null;                          //버퍼
        /// <summary>
        /// Lets the COMMAND state resend the command only once per Start.
        /// </summary>
        private bool _isRetry = false;                          //Command 재전송여부(in case 무응답)
        private DateTime _aliveDateTime = DateTime.Now;         //생존시간

        #region //Public Property

        /// <summary>
        /// Fixed by the constructor; there is no setter.
        /// </summary>
        public string Id { get { return _id; } }

        /// <summary>
        /// 라이브체크 명령어
        /// </summary>
        public string LiveCheckCommand
        {
            set { _liveCheckCommand = value; }
            get { return _liveCheckCommand; }
        }
        /// <summary>
        /// 콘솔로그인 아이디
        /// </summary>
        public string Login
        {
            set { _login = value; }
            get { return _login; }
        }
        /// <summary>
        /// 콘솔로그인 패스워드
        /// </summary>
        public string Password
        {
            set { _password = value; }
            get { return _password; }
        }
        /// <summary>
        /// 단말IP정보
        /// </summary>
        public string Host
        {
            // Start reads these client values when it logs and connects, so they take effect on
            // the next Start.
            set { _ssh.Hostname = value; }
            get { return _ssh.Hostname; }
        }
        /// <summary>
        /// 단말PORT정보
        /// </summary>
        public int Port
        {
            set { _ssh.Port = value; }
            get { return _ssh.Port; }
        }
        /// <summary>
        /// Protocolel 정보
        /// </summary>
        public SSH.SupportedProtocols Protocol
        {
            set { _ssh.Protocol = value; }
            get { return _ssh.Protocol; }
        }
        /// <summary>
        /// 단말로 전송할 command
        /// </summary>
        public string Command
        {
            set { _ssh.Command = value; }
            get { return _ssh.Command; }
        }
        /// <summary>
        /// Timeout
        /// </summary>
        public short Timeout
        {
            set { _ssh.Timeout = value; }
            get { return _ssh.Timeout; }
        }
        /// <summary>
        /// Message 대기 Timeout
        /// </summary>
        public short KeepAlives
        {
            set { _ssh.KeepAlives = value; }
            get { return _ssh.KeepAlives; }
        }
        public SSH.States State { get { return _ssh.State; } }
        public string TerminalType { get { return _ssh.TerminalType; } }
        public bool ShowStdErrorMessages
        {
            set { _ssh.ShowStdErrorMessages = value; }
            get { return _ssh.ShowStdErrorMessages; }
        }
        public DateTime AliveDateTime
        {
            get{ return _aliveDateTime; }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PortLiveCheck() : this(Guid.NewGuid().ToString())
        {

        }
        /// <summary>
        /// Subscribes the three client handlers once for the life of the object. The
        /// single-argument Timer constructor leaves the timer unarmed until Change is called.
        /// </summary>
        public PortLiveCheck(string id)
        {
            _id = id;
            
            _timer = new Timer(new TimerCallback(TimerCallBack));
            _buffer = new Buffer();
            _ssh = new SSH();
            _ssh.ConnectedEvent += new SSH.ConnectedDelegate(ssh_ConnectedEvent);
            _ssh.DataReceivedEvent += new SSH.DataReceivedDelegate(ssh_DataReceivedEvent);
            _ssh.DisconnectedEvent += new SSH.DisconnectedDelegate(ssh_DisconnectedEvent);
        }
        /// <summary>
        /// Port Live 체크 시작
        /// </summary>
        /// <returns>오류가 발생하지 않을 경우 TRUE</returns>
        public bool Start()
        {
            // Resets all per-run state before connecting, so the same object can be started again.
            // A true result only means Connect returned without throwing; the real outcome arrives
            // later through the completion event.
            try
            {
                _aliveDateTime = DateTime.Now;
                _status = Status.IDLE;
                _isRetry = false;
                _buffer.Clear();
                // Cancels any tick still pending from an earlier run, so it cannot act on the new
                // run's state.
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

                // A login or password made only of whitespace turns authentication off. A null
                // Login or Password makes Trim throw, and Start then returns false.
                if (string.IsNullOrEmpty(_login.Trim()) || string.IsNullOrEmpty(_password.Trim()))
                {
                    _isAuth = false;
                }
                else
                {
                    _isAuth = true;
                }

                // For the SSH protocols the client authenticates with these values itself. For Raw
                // and Telnet they are instead typed into the prompts by TimerCallBack.
                if (( SSH.SupportedProtocols.SSHAuto.Equals(_ssh.Protocol) ||
                    SSH.SupportedProtocols.SSH1.Equals(_ssh.Protocol) ||
                    SSH.SupportedProtocols.SSH2.Equals(_ssh.Protocol)) )
                {
                    if ( _isAuth )
                    {
                        _ssh.Login = _login;
                        _ssh.Password = _password;
                    }
                    else
                    {
                        _ssh.Login = " ";
                        _ssh.Password = " ";
                    }
                }
                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Protocol: " + _ssh.Protocol);
                // The result of the connection attempt comes back through ssh_ConnectedEvent.
                _ssh.Connect();
                return true;
            }
            catch (Exception)
            {
                // On any exception no event is raised; the false result is the only signal.
                return false;
            }
        }
        /// <summary>
        /// Port Live 체크 종료
        /// </summary>
        public void Stop()
        {
            // Clears the event subscribers first, so a later disconnect or tick raises nothing. A
            // caller that reuses the object after Stop must subscribe again before Start.
            // Exceptions are swallowed.
            try
            {
                PortLiveCheckCompleteEvent = null;
                _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                // Disconnect is called only when the client reports Connected.
                if (_ssh != null && SSH.States.Connected.Equals(_ssh.State))
                {
                    _ssh.Disconnect();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Connect 시그널
        /// </summary>
        private void ssh_ConnectedEvent(object Sender, SSH.ConnectedArgs args)
        {
            // A failed connect reports FAIL at once and never arms the timer. A successful connect
            // arms the first tick five seconds later, which gives the device time to send its
            // banner or prompt.
            _aliveDateTime = DateTime.Now;
            if (args.Error != null)
            {
                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Connect fail " + args.Error.Message);
                FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
            }
            else
            {
                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Connect success");
                _ssh.Timeout = 0;
                _status = Status.CONNECT;
                _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
            }
        }
        /// <summary>
        /// Data 수신 시그널
        /// </summary>
        private void ssh_DataReceivedEvent(object Sender, SSH.DataReceivedArgs args)
        {
            // Received bytes are appended under the buffer lock so a tick never reads a
            // half-updated buffer. If reading or appending throws, that chunk is dropped without
            // notice.
            _aliveDateTime = DateTime.Now;
            try
            {
                byte[] recvData = _ssh.ReceiveData();
                lock (_buffer)
                {
                    _buffer.Append(ref recvData);
                }
                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data receive: " + System.Text.Encoding.Default.GetString(recvData));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Connection 해제 시그널
        /// </summary>
        private void ssh_DisconnectedEvent(object Sender, EventArgs args)
        {
            // The timer path always sets IDLE before it calls Disconnect, so the disconnect that
            // follows sees IDLE and returns without a second report. A disconnect in any other
            // state means the peer dropped mid-check, and it is reported as FAIL.
            _aliveDateTime = DateTime.Now;
            lock (_buffer)
            {
                if (Status.IDLE.Equals(_status))
                {
                    return;
                }
                else
                {
                    Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Disconnect");
                    _status = Status.IDLE;
                    _timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                }
            }
        }
        /// <summary>
        /// PortLiveCheck 완료 이벤트
        /// </summary>
        public event EventHandler<PortLiveCheckCompleteEventArgs> PortLiveCheckCompleteEvent;
        /// <summary>
        /// Always passes an empty error string. Nothing happens when there are no subscribers, for
        /// example after Stop.
        /// </summary>
        private void FirePortLiveCheckCompleteEvent(PortLiveStatus portStatus)
        {
            if (PortLiveCheckCompleteEvent != null)
            {
                PortLiveCheckCompleteEvent(this, new PortLiveCheckCompleteEventArgs(_id, portStatus, string.Empty));
            }
        }
        /// <summary>
        /// Timer CallBack Method
        /// </summary>
        private void TimerCallBack(object state)
        {
            // Each tick is one step of the state machine, and the whole step runs under the buffer
            // lock so no data is appended while the buffer is being judged.
            _aliveDateTime = DateTime.Now;
            try
            {
                lock (_buffer)
                {
                    // Raw and Telnet have no built-in authentication, so when credentials are set
                    // the prompts are handled here.
                    if (SSH.SupportedProtocols.Raw.Equals(_ssh.Protocol) || SSH.SupportedProtocols.Telnet.Equals(_ssh.Protocol))
                    {
                        if (_isAuth)
                        {
                            // On the first tick after connect, the prompt must already be in the
                            // buffer. An empty buffer or a buffer without the prompt ends the
                            // check as FAIL.
                            if (Status.CONNECT.Equals(_status))
                            {
                                if (0 < _buffer.Length)
                                {
                                    string str = System.Text.Encoding.Default.GetString(_buffer.GetBytes(true));
                                    // Matches the exact case-sensitive text including the space
                                    // before the colon, so a prompt written as "login:" fails the
                                    // check.
                                    if (-1 != str.IndexOf("Login :"))
                                    {
                                        _status = Status.LOGIN;
                                        // The buffer is cleared before sending, so the next tick
                                        // judges only the reply to this line.
                                        _buffer.Clear();
                                        _ssh.Send(StringToByteArrayCR(_login));
                                        _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                    }
                                    else
                                    {
                                        _status = Status.IDLE;
                                        _ssh.Disconnect();
                                        FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                                    }
                                }
                                else
                                {
                                    _status = Status.IDLE;
                                    _ssh.Disconnect();
                                    FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                                }
                            }
                            else if (Status.LOGIN.Equals(_status))
                            {
                                if (0 < _buffer.Length)
                                {
                                    // After the login is sent, the reply must contain the password
                                    // prompt, again with the exact spacing shown.
                                    string str = System.Text.Encoding.Default.GetString(_buffer.GetBytes(false));
                                    if (-1 != str.IndexOf("Password :"))
                                    {
                                        _status = Status.PASSWORD;
                                        _buffer.Clear();
                                        _ssh.Send(StringToByteArrayCR(_password));
                                        _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                    }
                                    else
                                    {
                                        _status = Status.IDLE;
                                        _ssh.Disconnect();
                                        FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                                    }
                                }
                                else
                                {
                                    _status = Status.IDLE;
                                    _ssh.Disconnect();
                                    FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                                }
                            }
                            else if (Status.PASSWORD.Equals(_status))
                            {
                                // Any reply that lacks "Login incorrect" counts as logged in. No
                                // reply at all also goes on to send the command.
                                if (0 < _buffer.Length)
                                {
                                    string str = System.Text.Encoding.Default.GetString(_buffer.GetBytes(false));
                                    if (-1 != str.IndexOf("Login incorrect"))
                                    {
                                        _status = Status.IDLE;
                                        _ssh.Disconnect();
                                        FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                                    }
                                    else
                                    {
                                        _status = Status.COMMAND;
                                        _buffer.Clear();
                                        _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                        _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                    }
                                }
                                else
                                {
                                    _status = Status.COMMAND;
                                    _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                    _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                }

                            }
                            else if (Status.COMMAND.Equals(_status))
                            {
                                // The first tick in COMMAND that finds no data sends a bare CR
                                // followed by the command once more, then waits another five
                                // seconds. Example: command sent at t, empty buffer at t+5 gives a
                                // retry, still empty at t+10 gives FAIL; a buffer holding "OK\r\n"
                                // at t+5 gives SUCCESS.
                                if (0 >= _buffer.Length && !_isRetry)
                                {
                                    _isRetry = true;
                                    Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: CR");
                                    _ssh.Send(StringToByteArrayCR(string.Empty));
                                    Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: " + _liveCheckCommand);
                                    _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                    _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                }
                                else
                                {
                                    // The status is set to IDLE before Disconnect so the
                                    // disconnect handler does not raise a second event.
                                    _status = Status.IDLE;
                                    _ssh.Disconnect();
                                    PortLiveStatus portStatus = PortLiveStatus.FAIL;
                                    if (0 < _buffer.Length)
                                    {
                                        // Success needs a CR or LF anywhere in the reply. Data
                                        // without either, such as a partial echo, is FAIL.
                                        portStatus = (FindCRLF(_buffer.GetBytes(true)) ? PortLiveStatus.SUCCESS : PortLiveStatus.FAIL);
                                    }
                                    else
                                    {
                                        portStatus = PortLiveStatus.FAIL;
                                    }
                                    FirePortLiveCheckCompleteEvent(portStatus);
                                }
                            }
                            else
                            {
                                // Any other status here ends the check as FAIL.
                                _status = Status.IDLE;
                                _ssh.Disconnect();
                                FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                            }
                        }
                        else
                        {
                            // Without credentials the prompts are skipped, and the first tick
                            // sends the check command directly.
                            if (Status.CONNECT.Equals(_status))
                            {
                                _status = Status.COMMAND;
                                _buffer.Clear();
                                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: " + _liveCheckCommand);
                                _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                            }
                            else if (Status.COMMAND.Equals(_status))
                            {
                                if (0 >= _buffer.Length && !_isRetry)
                                {
                                    _isRetry = true;
                                    Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: CR");
                                    _ssh.Send(StringToByteArrayCR(string.Empty));
                                    Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: " + _liveCheckCommand);
                                    _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                    _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                                }
                                else
                                {
                                    _status = Status.IDLE;
                                    _ssh.Disconnect();
                                    PortLiveStatus portStatus = PortLiveStatus.FAIL;
                                    if (0 < _buffer.Length)
                                    {
                                        // "Port OK" is logged whenever any data arrived, even
                                        // though the reported status still depends on FindCRLF.
                                        Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Port OK");
                                        portStatus = (FindCRLF(_buffer.GetBytes(true)) ? PortLiveStatus.SUCCESS : PortLiveStatus.FAIL);
                                    }
                                    else
                                    {
                                        Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Port Fail");
                                        portStatus = PortLiveStatus.FAIL;
                                    }
                                    FirePortLiveCheckCompleteEvent(portStatus);
                                }
                            }
                            else
                            {
                                _status = Status.IDLE;
                                _ssh.Disconnect();
                                FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                            }
                        }
                    }
                    else
                    {
                        // For the SSH protocols the client has already authenticated, so the first
                        // tick sends the command. The retry and CR/LF rules are the same as above.
                        if (Status.CONNECT.Equals(_status))
                        {
                            _status = Status.COMMAND;
                            _buffer.Clear();
                            _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                            _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                        }
                        else if (Status.COMMAND.Equals(_status))
                        {
                            if (0 >= _buffer.Length && !_isRetry)
                            {
                                _isRetry = true;
                                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: CR");
                                _ssh.Send(StringToByteArrayCR(string.Empty));
                                Console.WriteLine("[" + _ssh.Hostname + ":" + _ssh.Port + "] Data send: " + _liveCheckCommand);
                                _ssh.Send(StringToByteArrayCR(_liveCheckCommand));
                                _timer.Change(5 * 1000, System.Threading.Timeout.Infinite);
                            }
                            else
                            {
                                _status = Status.IDLE;
                                _ssh.Disconnect();
                                PortLiveStatus portStatus = PortLiveStatus.FAIL;
                                if (0 < _buffer.Length)
                                {
                                    portStatus = (FindCRLF(_buffer.GetBytes(true)) ? PortLiveStatus.SUCCESS : PortLiveStatus.FAIL);
                                }
                                else
                                {
                                    portStatus = PortLiveStatus.FAIL;
                                }
                                FirePortLiveCheckCompleteEvent(portStatus);
                            }
                        }
                        else
                        {
                            _status = Status.IDLE;
                            _ssh.Disconnect();
                            FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during a step ends the check as FAIL.
                _status = Status.IDLE;
                _ssh.Disconnect();
                FirePortLiveCheckCompleteEvent(PortLiveStatus.FAIL);
            }
        }
        /// <summary>
        /// 문자열을 바이트배열로 반환하며 동시에 CR문자 추가
        /// </summary>
        /// <param name="str">변환할 문자열</param>
        /// <returns>바이트배열</returns>
        private byte[] StringToByteArrayCR(string str)
        {
            // Encodes with the system default encoding and appends only CR, not CRLF. Null or
            // empty input becomes a single CR. Example: "show" becomes five bytes, s h o w
            // followed by 0x0D.
            byte[] ret = null;
            if (string.IsNullOrEmpty(str))
            {
                ret = new byte[] { CR };
            }
            else
            {
                byte[] temp = System.Text.Encoding.Default.GetBytes(str);
                ret = new byte[temp.Length + 1];
                Array.Copy(temp, ret, temp.Length);
                ret[ret.Length - 1] = CR;
            }
            return ret;
        }
        /// <summary>
        /// 바이트배열에 CR/LF 문자열포함여부를 반환
        /// </summary>
        /// <param name="byteArray">바이트배열</param>
        /// <returns>CR/LF 문자열포함여부</returns>
        private bool FindCRLF(byte[] byteArray)
        {
            // Returns true at the first CR or LF byte found anywhere in the array. An empty array
            // returns false. Example: {0x41, 0x0A} returns true at index 1.
            for (int i = 0; i < byteArray.Length; i++)
            {
                if (CR == byteArray[i] || LF == byteArray[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
