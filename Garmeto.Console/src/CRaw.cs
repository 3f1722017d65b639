/*
 * Runs a raw-protocol session through the parent console's Ssh client. Init copies the host,
 * protocol and port from the configuration, and Start adds rows, columns and timeout before
 * connecting. Exit disconnects, and Connected clears the timeout.
 */
using System;
using System.Windows.Forms;

namespace Garmeto.Console
{
    /// <summary>
    /// Garmeto Console for Raw.
    /// </summary>
    public class CRaw : CTerminal
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CRaw (CConsole Parent)
            : base(Parent)
        {
        }

        internal override bool Init ()
        {
            m_Parent.Ssh.Hostname = m_Parent.Config.HostName;
            m_Parent.Ssh.Protocol = Client.SSH.SupportedProtocols.Raw;
            m_Parent.Ssh.Port = m_Parent.Config.Port;
            return true;
        }

        internal override bool Start ()
        {
            m_Parent.Ssh.Rows = m_Parent.Config.Rows;
		    m_Parent.Ssh.Columns = m_Parent.Config.Cols;
		    // The cast narrows the configured timeout to a short.
		    m_Parent.Ssh.Timeout = (short)m_Parent.Config.TimeOut;
		    m_Parent.Ssh.Connect();
            return true;
        }
        
        internal override void Exit ()
        {
            // Disconnect is called only in the Connected state, so Exit does nothing before a
            // connection exists.
            if (m_Parent.Ssh.State == Client.SSH.States.Connected)
            {
                m_Parent.Ssh.Disconnect();
            }
        }

        /// <summary>
        /// Clears the timeout when the connection callback arrives, whatever bSuccess holds, and
        /// always returns false.
        /// </summary>
        internal override bool Connected (bool bSuccess)
        {
            m_Parent.Ssh.Timeout = 0;
            return false;
        }
    }
}
