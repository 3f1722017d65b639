/*
 * Raised by CMSyslogManager when its listening socket has closed.
 */
using System;

namespace CMControl
{
	public delegate void SyslogSocketCloseEventHandler(object sender, SyslogSocketCloseEventArgs e);

	public class SyslogSocketCloseEventArgs : EventArgs
	{
		public SyslogSocketCloseEventArgs()
		{
		}
	}
}
