/*
 * Defines internal enumerations for the stages of a socket connection and for which proxy
 * protocol, if any, is used.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets
{
    internal enum States
	{
		NotConnected,
		Connecting,
		SendingAuth,
		SendingRequest,
		Connected
	};

	internal enum ProxyTypes
	{
		ProxyNone,
		ProxySocks4,
		ProxySocks5,
		ProxyWEBStandard,
		ProxyRelay, 
        /// <summary>
        /// Listed last, so its underlying value is 5, after ProxyRelay.
        /// </summary>
        ProxySocks4a
	};

}
