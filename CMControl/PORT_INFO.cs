/*
 * One port of the port list (a VTS_PORT row). PortType: REAL (a serial port of a console
 * server), NTXP (a Windows server of an NTXP_DEV) or VTAL (a port picked into a VTAL_DEV; it names
 * its owner port, and DeviceType is the owner's type, REAL or NTXP). For a VTAL port the
 * connection fields (DeviceIP, LocalPort, LocalProtocol, DestIP) are read from the owner.
 */
namespace CMControl
{
	public class PORT_INFO
	{
		public string DeviceID = "";		// VTS_PORT.DEVICE_ID: the device the row belongs to
		public string DeviceType = "";		// REAL or NTXP (for VTAL rows the owner's type)
		public string DeviceName = "";		// name of the device that owns the port
		public string DeviceIP = "";		// address of that device
		public string PortID = "";
		public string PortType = "";		// REAL, NTXP or VTAL
		public string PortNo = null;		// serial port number (text)
		public string PortName = "";
		public string LocalPort = "";		// TCP port on the console server
		public string LocalProtocol = "";	// 3 SSH, 4 Raw, otherwise Telnet
		public string DestIP = "";			// address of the server behind the port
		public string Memo = "";
		public string OwnerDeviceID = "";	// VTAL rows: the picked port's device
		public string OwnerPortID = "";		// VTAL rows: the picked port

		public PORT_INFO()
		{
		}

		public override string ToString()
		{
			return PortName;
		}
	}
}
