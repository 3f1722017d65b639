///////////////////////////////////////////////////////////////////////////////
//  名前空間の定義
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;

namespace Garmeto.Console
{
    /// <summary>
    /// Drives an SSH session for the console. Init copies host, protocol and port from Config into
    /// the parent's shared Ssh client, and Start runs the login prompt. LoginConnectEvent then
    /// connects with the entered credentials, and UserDataReceivedEvent feeds received bytes
    /// through the parser to the screen. While m_Login is non-null, key presses go to the login
    /// prompt.
    /// </summary>
    public class
    CSsh : CTerminal
    {
        // プライベート変数定義
        private CLogin                 m_Login;          //  ログイン

        //  --------------------------------------------
        //  機能：コンストラクタ
        //  引数：Parent        親クラスポインタ
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        public CSsh(CConsole Parent) : base(Parent)
        {
            m_Login         =   new CLogin(Parent);
        }

        //  --------------------------------------------
        //  機能：初期化
        //  引数：なし
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool Init()
        {
            m_Parent.Ssh.Hostname    =  m_Parent.Config.HostName;
            // PROT_SSH1 and PROT_SSH2 select that protocol, and any other Config value falls back
            // to SSHAuto.
            if (m_Parent.Config.Protocol == EProtocol.PROT_SSH1)
            {
                m_Parent.Ssh.Protocol    =  Garmeto.Client.SSH.SupportedProtocols.SSH1;
            }
            else if (m_Parent.Config.Protocol == EProtocol.PROT_SSH2)
            {
                m_Parent.Ssh.Protocol    =  Garmeto.Client.SSH.SupportedProtocols.SSH2;
            }
            else
            {
                m_Parent.Ssh.Protocol = Garmeto.Client.SSH.SupportedProtocols.SSHAuto;
            }

            m_Parent.Ssh.Port        =  m_Parent.Config.Port;
            // Only Start calls Logining, so Init alone does not begin the prompt.
            m_Login.Init();
            return true;
        }

        //  --------------------------------------------
        //  機能：スタート
        //  引数：なし
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool Start()
        {
            m_Login.TermName            =  m_Parent.Config.TermName;
            m_Login.Port                =  m_Parent.Config.Port;
            // Both login events are subscribed before Logining is called, so the handlers are in
            // place when the prompt completes.
            m_Login.LoginConnectEvent   += new Garmeto.Console.LoginConnectDelegate(LoginConnectEvent);
            m_Login.UserReceivedEvent   += new Garmeto.Console.UserReceivedDelegate(UserDataReceivedEvent);
            m_Login.Logining();
            return true;
        }
        
        //  --------------------------------------------
        //  機能：終了
        //  引数：なし
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal override void Exit()
        {
            // Disconnect is called only while the client reports Connected, and other states are
            // left alone.
            if (m_Parent.Ssh.State == Garmeto.Client.SSH.States.Connected)
                m_Parent.Ssh.Disconnect();
        }

        //  --------------------------------------------
        //  機能：接続成功受信
        //  引数：bSuccess　成功かどうか
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool Connected(bool bSuccess)
        {
            if (!bSuccess && m_Login != null)
            {
                // A failed attempt is retried only while Config.Retry exceeds m_Login.Retry. With
                // Config.Retry 3 and m_Login.Retry 1, the prompt restarts and true is returned.
                if (m_Parent.Config.Retry > m_Login.Retry)
                {
                    m_Login.Logining();
                    return true;
                }
            }

            // Success, or a failure with no retries left, drops the login object, so later key
            // presses return false. It also resets the client timeout to 0, and false is returned
            // in both cases.
            m_Login = null;
            m_Parent.Ssh.Timeout       =   0;
            return false;
        }
        
        //  --------------------------------------------
        //  機能：キー押下受信
        //  引数：e　キー
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool KeyPress(KeyPressEventArgs e)
        {
            if (null != m_Login)
            {
                // The key is narrowed to a byte, so a character above 255 loses its high bits.
                m_Login.SetKey((byte)e.KeyChar);
                return true;
            }
            return false;
        }

        //  --------------------------------------------
        //  機能：ログイン情報受信
        //  引数：sender  送信元
        //  　    e       パラメータ
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal void LoginConnectEvent(Object sender, EventArgs e)
        {
            m_Parent.Ssh.Timeout    =   (short)m_Parent.Config.TimeOut;
            m_Parent.Ssh.Rows       =   m_Parent.Config.Rows;
            m_Parent.Ssh.Columns    =   m_Parent.Config.Cols;
            // A login or password that is empty or only whitespace becomes a single space. Any
            // other value is passed untrimmed.
            m_Parent.Ssh.Login      =   (String.IsNullOrEmpty(m_Login.Login.Trim())) ? " " : m_Login.Login;
            m_Parent.Ssh.Password   =   (String.IsNullOrEmpty(m_Login.Password.Trim())) ? " " : m_Login.Password;
            try
            {
                m_Parent.Ssh.Connect();
            }
            catch(Exception)
            {
                // If Connect throws, the retry rule in Connected applies, and once retries are
                // used up the parent console is closed.
                if (Connected(false))
                    return;
                m_Parent.Close();
            }
            
        }

        //  --------------------------------------------
        //  機能：ユーザデータ受信
        //  引数：sender  送信元
        //  　    e       パラメータ
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal void UserDataReceivedEvent(Object sender, UserReceivedEventArgs e)
        {
            try
            {   
                // The whole batch is bracketed by ReceiveStart and ReceiveEnd, and every command
                // runs between those two calls.
                byte[] Data =   ((Garmeto.Console.UserReceivedEventArgs)(e)).ReceiveData;

                // 制御文字コマンド受信開始
                m_Parent.ControlCommand.ReceiveStart();
                // Bytes are handled one at a time, and an exception on one byte is swallowed so
                // the rest of the batch still runs.
                for (int i=0; i < Data.Length; i++)
                {
                    try
                    {
                        // Zero bytes are skipped. When Decode returns true, a sequence is complete
                        // and runs with the parser's command and parameters. Otherwise the byte is
                        // stored as a character and command 20 runs with parameter 1.
                        if (Data[i] != 0)
                        {
                            // パース要求
                            if (m_Parent.Parser.Decode((char)Data[i]) == true)
                            {
                                //   制御文字実行
                                m_Parent.ControlCommand.Execute(m_Parent.Parser.ContronCommand, m_Parent.Parser.CommandParameter);
                            }
                            else
                            {
                                //　文字を格納
                                m_Parent.ControlCommand.AddChar(Data[i]);

                                //   制御文字実行
                                m_Parent.ControlCommand.Execute(20, new int[]{1});
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // 制御文字コマンド受信終了
                m_Parent.ControlCommand.ReceiveEnd();
                
                // セルブロック格納ブロック初期化
                m_Parent.CellBlock.Clear();
                // The cell block is cleared and the screen drawn once per batch, after ReceiveEnd,
                // rather than once per byte.
                m_Parent.Draw();
            }
            catch (Exception)
            {
            }
        }

        
    }

}
