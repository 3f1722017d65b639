///////////////////////////////////////////////////////////////////////////////
//  名前空間の定義
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;

namespace Garmeto.Console
{
    /// <summary>
    /// Runs a Telnet session through the same shared Ssh client that CSsh uses. It selects the
    /// Telnet protocol and connects straight away, with no login prompt.
    /// </summary>
    public class
    CTelnet : CTerminal
    {
        public CTelnet(CConsole Parent) : base(Parent)
        {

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
            m_Parent.Ssh.Protocol    =  Garmeto.Client.SSH.SupportedProtocols.Telnet;
            m_Parent.Ssh.Port        =  m_Parent.Config.Port;
                        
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
            m_Parent.Ssh.Rows       =   m_Parent.Config.Rows;
            m_Parent.Ssh.Columns    =   m_Parent.Config.Cols;
            m_Parent.Ssh.Timeout    =   (short)m_Parent.Config.TimeOut;
            // Rows, columns and timeout are set before Connect. There is no try block, so an
            // exception from Connect reaches the caller of Start.
            m_Parent.Ssh.Connect();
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
            // Disconnect is called only while the client reports Connected.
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
            // Success and failure are handled alike: the timeout is reset to 0 and false is
            // returned, with none of the retries CSsh performs.
            m_Parent.Ssh.Timeout       =   0;
            return false;
        }
    }
}
