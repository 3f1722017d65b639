/*
 * Raised by CMSyslogManager when a received syslog line holds one of CMSystem.PatternList:
 * where it came from, the pattern, when, and the file it was written to
 * (SysDirectory ends with a separator; SysDirectory + SysFile is the full path).
 */
using System;

namespace CMControl
{
	public delegate void SyslogPatternDectEventHandler(object sender, SyslogPatternDectEventArgs e);

	public class SyslogPatternDectEventArgs : EventArgs
	{
		public string DeviceName = "";
		public string PortName = "";
		public string PatternString = "";
		public string DectDate = "";
		public string SysDirectory = "";
		public string SysFile = "";

		public SyslogPatternDectEventArgs()
		{
		}
	}
}
