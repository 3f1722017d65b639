/*
 * Lists the proxy kinds a socket connection can be configured with.
 */
using System.Net.Sockets;

namespace Garmeto.Net.Sockets {
	internal enum ProxyTypes {
		ProxyNone,
        ProxySocks4,
        ProxySocks5,
        ProxyWEBStandard,
        ProxyRelay,
        ProxySocks4a
	}
}
