/*
 * Raised by the port view to open the settings of a port (double click on a port).
 */
using System;

namespace CMControl
{
	public delegate void PortSettingEventHandler(object sender, PortSettingEventArgs e);

	public class PortSettingEventArgs : EventArgs
	{
		private PORT_INFO port;

		public PortSettingEventArgs(PORT_INFO port)
		{
			this.port = port;
		}

		public PORT_INFO PORT
		{
			get { return port; }
		}
	}
}
