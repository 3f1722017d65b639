/*
 * Defines two internal enums: connection stages from not connected through authentication and
 * request to connected, and proxy kinds.
 */
using System.Net.Sockets;

using Garmeto.Util;

namespace Garmeto.Net.Sockets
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
        ProxySocks4a
    };
}//end namespace
