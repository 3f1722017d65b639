using System;
using System.Net;
using System.Net.Sockets;
using Garmeto.Util;

namespace Garmeto.Net.Sockets
{
	/// <summary>
	/// El tipo s de proxy.
	/// </summary>
	internal enum ProxyTypes{
		/// <summary>
		/// Sin proxy
		/// </summary>
		ProxyNone,
		/// <summary>
		/// proxy Socks4
		/// </summary>
		ProxySocks4,
		/// <summary>
		/// proxy Socks4a
		/// </summary>
		ProxySocks4a,
		/// <summary>
		/// proxy Socks5
		/// </summary>
		ProxySocks5,
		/// <summary>
		/// proxy web relay. (not for ssh)
		/// </summary>
		ProxyRelay,
		/// <summary>
		/// Standard web proxy
		/// </summary>
		ProxyWEBStandard
	}

	/// <summary>
	/// Proxy socket, soporta socks4, socks4a and socks5 proxy.
	/// </summary>
	internal class ProxySocket : Socket
	{
		internal ProxySocket() : this(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
		{
		}

		internal string Hostname = "";				// Our proxy server.
		internal int Port = 1080;						// Default port, mostly for socks.
		internal string Login = "";					// Username for proxy.
		internal string Password = "";				// Password for proxy servers that support it.
		internal ProxyTypes Type;					// Specifies proxy type to be used on this connection.

		/// <summary>
		/// Estados del proxy
		/// </summary>
		private enum States {
			NotConnected,
			Connected,
			Connecting,
			SendingAuth,
			SendingRequest
		}

		private States		State; // Current proxy state (used internally for processing authentication)
		private Exception	LastException; // Most recent exception; if set gets thrown.
		private AsyncCallback	m_ConnectCallback; // Caller's async connect callback
		private object			m_ConnectObject;   // Caller's async connect state object
		private Garmeto.Util.Buffer	IncomingBuffer = new Garmeto.Util.Buffer(); // For buffering incoming data
		private IPEndPoint	m_ConnectEndPoint;
		private string	OriginalHost = "";
		private int		OriginalPort;

		private byte[]	recbuff = new byte[32800];
		private byte[]	transpbuff;
		private int		transpoffset;
		private int		transpsize;
		private AsyncCallback m_ReceiveCallback;
		private AsyncCallback m_SendCallback;

		internal ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType)
		{
		}

		internal IAsyncResult BeginConnect(string Hostname, int Port, AsyncCallback callback, Object state)
		{
			m_ConnectEndPoint = null;
			OriginalHost = Hostname;
			OriginalPort = Port;

			// Only direct and SOCKS4 connections need the target resolved locally, since SOCKS4
			// carries the raw IPv4 address; the other proxy types send the hostname to the proxy.
			switch (Type) {
			case ProxyTypes.ProxyNone:
			case ProxyTypes.ProxySocks4:
				// First try to parse as an IP address
				bool	isIP = true;
				// Only digits and dots count as an IP literal; anything else, including IPv6 text,
				// goes through DNS and takes the first IPv4 address returned.
				foreach (char c in Hostname.ToCharArray())
					if ((c<'0' || c>'9') && c!='.') isIP = false;
				if (isIP) {
					m_ConnectEndPoint = new IPEndPoint(IPAddress.Parse(Hostname), OriginalPort);
				}else {
					IPAddress	ipaddress = Array.Find(Dns.GetHostEntry(OriginalHost).AddressList, a => a.AddressFamily == AddressFamily.InterNetwork);
					m_ConnectEndPoint = new IPEndPoint(ipaddress, OriginalPort);
				}
				break;
			}
			IAsyncResult	ret = null;
			if (Type == ProxyTypes.ProxyNone) {
				State = States.Connected;
				try {
					ret = base.BeginConnect(m_ConnectEndPoint, callback, state);
				} catch (Exception) {
					throw;
				}
			}else {
				// With no proxy Hostname set, the target host and port themselves are used as the
				// proxy endpoint.
				string	strProxyHost = string.IsNullOrEmpty(this.Hostname) ? Hostname : this.Hostname;
				int		nProxyPort = string.IsNullOrEmpty(this.Hostname) ? OriginalPort : this.Port;
				bool	isIP = true;
				foreach (char c in strProxyHost.ToCharArray())
					if ((c<'0' || c>'9') && c!='.') isIP = false;
				IPEndPoint	remoteep;
				if (isIP) {
					remoteep = new IPEndPoint(IPAddress.Parse(strProxyHost), nProxyPort);
				}else {
					IPAddress	ipaddress = Dns.GetHostEntry(strProxyHost).AddressList[0];
					remoteep = new IPEndPoint(ipaddress, nProxyPort);
				}
				// The caller's callback is held back and only invoked from Finish, after the proxy
				// handshake completes or fails.
				m_ConnectCallback = callback;
				m_ConnectObject = state;

				State = States.Connecting;
				try {
					// Exceptions from BeginConnect are reported through Finish, so the method can return
					// null.
					ret = base.BeginConnect(remoteep, new AsyncCallback(ConnectNotification), state);
				} catch (Exception e) {
					Finish(e, new AsyncResult(callback, state));
				}
			}

			return ret;
		}

		internal void EndConnect(IAsyncResult ar)
		{
			if (Type==ProxyTypes.ProxyNone) {
				base.EndConnect(ar);
				return;
			}
			// In proxy mode the base EndConnect was already called in ConnectNotification; here
			// only the handshake outcome stored by Finish is reported.
			if (LastException!=null) throw(LastException);
		}

		internal void ConnectNotification(IAsyncResult ar)
		{
			try {
				base.EndConnect(ar);
			} catch (Exception e) {
				Finish(e, ar);
				return;
			}
			State = States.Connecting;

			string	strAuth = "";
			byte[]	Buffer = null;
			switch (Type) {
			case ProxyTypes.ProxyWEBStandard:
				strAuth = "CONNECT ";
				strAuth += OriginalHost;
				strAuth += ":";
				strAuth += OriginalPort.ToString();
				strAuth += " HTTP/1.0\r\n";
				if (Login.Length>0 || Password.Length>0) {
					strAuth += "Proxy-Authorization: Basic ";
					strAuth += Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Login + ":" + Password));
					strAuth += "\r\n";
				}
				strAuth += "\r\n";
				Buffer = System.Text.Encoding.ASCII.GetBytes(strAuth);
				break;
			case ProxyTypes.ProxySocks4:
			case ProxyTypes.ProxySocks4a:
#pragma warning disable 219
				// The SOCKS4 request is version, command, port high and low byte, four address
				// bytes, user id and a terminating zero byte. Port 22 gives bytes 0 and 22.
				if (Type==ProxyTypes.ProxySocks4 && State==States.Connecting) {
					Buffer = new byte[9+Login.Length];
					Buffer[0] = 4; // socks version
					Buffer[1] = 1; // type (1=connect, 2=bind)
					Buffer[2] = (byte)(OriginalPort/256);
					Buffer[3] = (byte)(OriginalPort%256);
					// GetAddressBytes returns four bytes only for IPv4; this path assumes an IPv4
					// endpoint.
					byte[]	b = m_ConnectEndPoint.Address.GetAddressBytes();
					Array.Copy(b, 0, Buffer, 4, 4);
					if (Login.Length>0)
						System.Text.Encoding.ASCII.GetBytes(this.Login, 0, this.Login.Length, Buffer, 8);
				}
				if (Type==ProxyTypes.ProxySocks4a && State==States.Connecting) {
					// SOCKS4a appends the hostname after the user id, each followed by a zero
					// byte, which is why the buffer has ten fixed bytes.
					Buffer = new byte[10+Login.Length+OriginalHost.Length];
					Buffer[0] = 4; // socks version
					Buffer[1] = 1; // type (1=connect, 2=bind)
					Buffer[2] = (byte)(OriginalPort/256);
					Buffer[3] = (byte)(OriginalPort%256);
					Buffer[4] = 0; // socks4a identifies itself with an IP address of 0.0.0.x where x != 0
					Buffer[5] = 0;
					Buffer[6] = 0;
					Buffer[7] = 1;
					if (Login.Length>0)
						System.Text.Encoding.ASCII.GetBytes(this.Login, 0, this.Login.Length, Buffer, 8);
					System.Text.Encoding.ASCII.GetBytes(this.OriginalHost, 0, this.OriginalHost.Length, Buffer, this.Login.Length+9);
				}
				break;
			case ProxyTypes.ProxySocks5:
				// socks5 over TCP/IP so we can use domain names to identify connections
				Buffer = new byte[7];
				Buffer[0] = 5; // version
				Buffer[1] = 5; // nmethods (5 supported methods)
				Buffer[2] = 0; // we don't need no stinking authentication
				Buffer[3] = 1; // GSSAPI
				Buffer[4] = 2; // username / password
				Buffer[5] = 3; // Challenge-Handshake Authentication Protocol
				Buffer[6] = 128;
				break;
			// A relay proxy needs no handshake, so the connection is reported complete at once.
			case ProxyTypes.ProxyRelay:
				Finish(null, ar);
				return;
			}
			if (Buffer!=null) base.BeginSend(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(SendNotification), this);
			// The handshake reply is read into recbuff and processed in ReceiveNotification.
			base.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
		}

		internal void ReceiveNotification(IAsyncResult ar)
		{
			// Once the handshake is over, receives are passed straight to the stored callback.
			if (State==States.Connected) {
				if (m_ReceiveCallback!=null) m_ReceiveCallback(ar);
				return;
			}
			int	nRecv = 0;
			try {
				nRecv = base.EndReceive(ar);
				// Zero bytes means the peer closed; it is reported as error 10054 so the caller
				// sees a connection reset.
				if (nRecv==0) {
					Close();
					throw(new SocketException(10054));
				}
			} catch (Exception e) {
				Finish(e, ar);
				return;
			}
			// Bytes are buffered because a proxy reply may carry application data after the
			// handshake, which EndReceive hands out first.
			IncomingBuffer.Append(ref recbuff, 0, nRecv);

			byte[]	Buffer = null;
			try {
				switch (Type) {
				case ProxyTypes.ProxyWEBStandard:
					string	strLine = IncomingBuffer.GetNextLine();
					// The status code is read from fixed columns 9 to 11, as in "HTTP/1.0 200
					// ...". Lines shorter than 12 characters throw and end up in Finish as an
					// error.
					if (strLine.Substring(0, 4).CompareTo("HTTP")==0) {
						if (strLine.Substring(9, 3).CompareTo("200")==0) {
							// Finish setting up connection.
							while (!string.IsNullOrWhiteSpace(IncomingBuffer.GetNextLine())) {
							}
							Finish(null, ar);
						}else {
							throw new Exception("Invalid response received from proxy server.");
						}
					}else {
						throw new Exception("Remote server returned invalid response.");
					}
					break;
				case ProxyTypes.ProxySocks4:
				case ProxyTypes.ProxySocks4a:
					// Only response is 8 bytes of binary
					nRecv = 0;
					try {
						IncomingBuffer.GetByte();
						nRecv = IncomingBuffer.GetByte();
						if (nRecv!=90)
							throw new Exception("");
					} catch (Exception) {
						Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
						return;
					}
					IncomingBuffer.Consume(6);
					Finish(null, ar);
					break;
				case ProxyTypes.ProxySocks5:
					// handshaking
					if (State==States.Connecting) {
						// socks 5 greeting was empty
						IncomingBuffer.GetByte();
						// greetings from the proxy server
						nRecv = IncomingBuffer.GetByte();
						// 255 means the proxy accepted none of the offered methods.
						if (nRecv==255) {
							Finish(new Exception("Proxy server has closed the connection."), ar);
							return;
						}
						// Methods other than 0 and 2 are not handled and end the connect with an
						// error.
						if (nRecv==0) {
							// no authentication required
							Buffer = new byte[7+OriginalHost.Length];
							Buffer[0] = 5; // socks version
							Buffer[1] = 1; // establish a TCP/IP connection
							Buffer[2] = 0; // reserved (do not use)
							Buffer[3] = 3; // Hostname as determined by local proxy (dns query)
							// Host name and user fields carry a one-byte length, so values longer
							// than 255 characters do not fit.
							Buffer[4] = (byte)OriginalHost.Length;
							System.Text.Encoding.ASCII.GetBytes(this.OriginalHost, 0, this.OriginalHost.Length, Buffer, 5);
							Buffer[5+this.OriginalHost.Length] = (byte)(this.OriginalPort/256);
							Buffer[6+this.OriginalHost.Length] = (byte)(this.OriginalPort%256);
							State = States.SendingRequest;
						}else if (nRecv==2) {
							// Username/password sub-negotiation: version 1, then each field as a
							// length byte followed by its text.
							Buffer = new byte[3+Login.Length+Password.Length];
							Buffer[0] = 1; // Identify version 1
							Buffer[1] = (byte)Login.Length; // Username
							System.Text.Encoding.ASCII.GetBytes(this.Login, 0, this.Login.Length, Buffer, 2);
							Buffer[2+Login.Length] = (byte)Password.Length; // Password
							System.Text.Encoding.ASCII.GetBytes(this.Password, 0, this.Password.Length, Buffer, 3+Login.Length);
							State = States.SendingAuth;
						}else {
							Finish(new Exception("Proxy server selected an unsupported authentication method."), ar);
							return;
						}
					}
					else if (State==States.SendingAuth) {
						// receive authentication response
						IncomingBuffer.GetByte();
						nRecv = IncomingBuffer.GetByte();
						if (nRecv!=0) {
							Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
							return;
						}
						// now send the connection type
						Buffer = new byte[7+OriginalHost.Length];
						Buffer[0] = 5; // socks version
						Buffer[1] = 1; // establish a TCP/IP connection
						Buffer[2] = 0; // reserved (do not use)
						Buffer[3] = 3; // Hostname as determined by client
						Buffer[4] = (byte)OriginalHost.Length;
						System.Text.Encoding.ASCII.GetBytes(this.OriginalHost, 0, this.OriginalHost.Length, Buffer, 5);
						Buffer[5+this.OriginalHost.Length] = (byte)(this.OriginalPort/256);
						Buffer[6+this.OriginalHost.Length] = (byte)(this.OriginalPort%256);
						State = States.SendingRequest;
					}else if (State==States.SendingRequest) {
						// verify access
						IncomingBuffer.GetByte();
						nRecv = IncomingBuffer.GetByte();
						if (nRecv!=0) {
							Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
							return;
						}
						IncomingBuffer.GetByte();
						int atyp = IncomingBuffer.GetByte();
						IncomingBuffer.Consume((atyp == 1 ? 4 : (atyp == 4 ? 16 : IncomingBuffer.GetByte())) + 2);
						Finish(null, ar);
					}
					break;
				}
			} catch (Exception e) {
				Finish(e, ar);
				return;
			}
			// Each reply is followed by the next request and a new receive until Finish ends the
			// handshake.
			if (Buffer!=null) {
				base.BeginSend(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(SendNotification), this);
				base.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(ReceiveNotification), this);
			}
		}
		internal void SendNotification(IAsyncResult ar)
		{
			if (State==States.Connected) {
				if (m_SendCallback!=null) m_SendCallback(ar);
				return;
			}
			try {
				base.EndSend(ar);
			} catch (Exception e) {
				Finish(e, ar);
			}
		}

		/// <summary>
		/// Bytes left over from the handshake are returned before the socket is read again, capped
		/// at the size the caller asked for.
		/// </summary>
		internal int EndReceive(IAsyncResult asyncResult)
		{
			if (LastException!=null) throw(LastException);
			if (IncomingBuffer.Length>0) {
				int	len = IncomingBuffer.Length;
				if (len>transpsize) len = transpsize;
				Array.Copy(IncomingBuffer.buff, IncomingBuffer.start, transpbuff, transpoffset, len);
				IncomingBuffer.Consume(len);
				return len;
			}
			return base.EndReceive(asyncResult);
		}

		internal IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
		{
			switch (State) {
			case States.Connected:
				// When buffered bytes exist, the callback runs synchronously on the caller's
				// thread with a local AsyncResult, so EndReceive serves them from IncomingBuffer.
				if (IncomingBuffer.Length>0) {
					transpbuff = buffer;
					transpoffset = offset;
					transpsize = size;
					IAsyncResult ar = new AsyncResult(callback, state);
					callback(ar);
					return ar;
				}
				return base.BeginReceive(buffer, offset, size, socketFlags, callback, state);
			default:
				// The error is also stored, so later EndConnect and EndReceive calls throw it
				// again.
				LastException = new Exception("Not connected to the server.");
				throw(LastException);
			}
			return null;
		}

		private void Finish(Exception e, IAsyncResult ar)
		{
			// State becomes Connected even on failure, so later notifications go to the user
			// callbacks; e carries the result.
			State = States.Connected;
			LastException = e;
			if (m_ConnectCallback!=null) m_ConnectCallback(ar);
		}
	}
}
