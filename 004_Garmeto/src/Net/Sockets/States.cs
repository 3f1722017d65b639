/*
 * Lists the connection stages, from not connected through auth to connected.
 */
using System.Net.Sockets;

namespace Garmeto.Net.Sockets {
	internal enum States {
		NotConnected,
		Connecting, 
		SendingAuth, 
		SendingRequest, 
		Connected
	}
}
