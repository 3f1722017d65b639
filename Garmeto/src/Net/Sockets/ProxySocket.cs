/*
 * Connects a stream socket to a target host, either directly or through a SOCKS4, SOCKS4a, SOCKS5
 * or HTTP CONNECT proxy, and runs the proxy handshake asynchronously before the caller is told the
 * connection is ready. BeginConnect resolves the addresses, stores the caller's callback and
 * starts a base connect whose completion lands in ConnectNotification, which sends the first
 * handshake message and starts a receive. ReceiveNotification and SendNotification advance the
 * handshake through the State field until Finish marks the socket connected, records any error in
 * LastException and invokes the stored callback, after which EndConnect rethrows that error.
 * Handshake bytes build up in IncomingBuffer, and BeginReceive and EndReceive hand out any bytes
 * left there before reading from the socket again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Garmeto.Net.Sockets {
	internal class ProxySocket : Socket {
		
		internal String   Hostname = "";
		internal Int32    Port     = 1080;
		/// <summary>
		/// Selects which handshake ConnectNotification and ReceiveNotification run; with ProxyNone
		/// the proxy Hostname and Port are not used.
		/// </summary>
		internal ProxyTypes Type;
		
		internal String   Login    = "";
		internal String   Password = "";
		
		/// <summary>
		/// Collects every byte read during the handshake; bytes that arrive after the proxy's reply
		/// stay here and are handed out first by BeginReceive and EndReceive.
		/// </summary>
		Garmeto.Util.Buffer IncomingBuffer   = new Garmeto.Util.Buffer();
		
		/// <summary>
		/// Connecting until the first proxy reply, then SendingAuth or SendingRequest for SOCKS5,
		/// and Connected once Finish runs, whether the handshake succeeded or failed.
		/// </summary>
		private States          State;
		/// <summary>
		/// Null after a successful handshake; EndConnect and EndReceive rethrow it.
		/// </summary>
		private Exception       LastException;
		
		/// <summary>
		/// The destination the caller asked for, as opposed to the proxy in Hostname and Port; it
		/// is written into the proxy requests.
		/// </summary>
		private String          OriginalHost = "";
		private int             OriginalPort;
		
		
		private AsyncCallback   m_ConnectCallback;
		private Object          m_ConnectObject;
		/// <summary>
		/// Set only for ProxyNone and ProxySocks4, the two cases that need the target's numeric
		/// address.
		/// </summary>
		private IPEndPoint      m_ConnectEndPoint;
		
		
		/// <summary>
		/// The caller's buffer, offset and size, remembered by BeginReceive so that EndReceive can
		/// copy buffered bytes into them.
		/// </summary>
		private byte[]          transpbuff;
		private int             transpoffset;
		private int             transpsize;
		private byte[]          recbuff = new byte[32800];
		private AsyncCallback   m_ReceiveCallback;
		private AsyncCallback   m_SendCallback;
		
		
	    internal ProxySocket() : this(AddressFamily.InterNetwork, SocketType.Stream , ProtocolType.Tcp) {}
		internal ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType , protocolType) {}
		
		/// <summary>
		/// For proxy types the caller's callback is not passed to the base connect; it is kept in
		/// m_ConnectCallback and fired by Finish after the handshake.
		/// </summary>
		internal IAsyncResult BeginConnect(String Hostname,int Port,AsyncCallback callback, Object state) {
			IAsyncResult    ar;
			
			m_ConnectEndPoint = null;
			
			OriginalHost = Hostname;
			OriginalPort = Port;

			switch(Type) {
				case ProxyTypes.ProxyNone:
				case ProxyTypes.ProxySocks4: {
					bool   isIP     = true;
					char[] hostchar = Hostname.ToCharArray();
					
					for(int i = 0; i < hostchar.Length && isIP != false; i++) {
						if(hostchar[i] < '0' || hostchar[i] > '9') {
							if(hostchar[i] != '.') {
								isIP = false;
							}
						}
					}
					if(isIP) {
						m_ConnectEndPoint = new IPEndPoint(IPAddress.Parse(Hostname),OriginalPort);
					} else {
						IPAddress host = Dns.Resolve(OriginalHost).AddressList[0];
						m_ConnectEndPoint = new IPEndPoint(host, OriginalPort);
					}
					break;
				}
				default:
					break;
			}
				

			ar = null;
			
			if(this.Type == ProxyTypes.ProxyNone) {
				// With no proxy the state is Connected at once, so BeginReceive accepts calls
				// after the connect completes.
				State = States.Connected;
				try
				{
				
				    // Exceptions are passed on to the caller.
				    ar = base.BeginConnect(m_ConnectEndPoint,callback,state);
				}
				catch(Exception)
				{
				    throw;
				}
			} else {
				// The same digits-and-dots test decides how the proxy's own address is obtained.
				bool   isIP     = true;
				char[] hostchar = this.Hostname.ToCharArray();
				IPEndPoint endPoint;
					
				for(int i = 0; i < hostchar.Length && isIP != false; i++) {
					if(hostchar[i] < '0' || hostchar[i] > '9') {
						if(hostchar[i] != '.') {
							isIP = false;
						}
					}
				}
				if(isIP) {
					endPoint = new IPEndPoint(IPAddress.Parse(this.Hostname),this.Port);
				} else {
					IPAddress host = Dns.Resolve(this.Hostname).AddressList[0];
					endPoint = new IPEndPoint(host, this.Port);
				}
			
				m_ConnectCallback = callback;
				m_ConnectObject   = state;
				State = States.Connecting;
				
				try
				{
				    ar = base.BeginConnect(endPoint, new AsyncCallback(ConnectNotification),state);
				}
				catch(Exception)
				{
				    throw;
				}
				
			}
			return ar;
		}

		/// <summary>
		/// For a direct connection the base result is ended here; for proxies the base connect was
		/// already ended in ConnectNotification, so only a recorded handshake error is surfaced.
		/// </summary>
		internal void EndConnect(IAsyncResult ar) {
			if(Type == ProxyTypes.ProxyNone) {
				base.EndConnect(ar);
				return;
			}
			if(LastException != null) {
				throw LastException;
			}
		}
		
		/// <summary>
		/// Runs when the TCP connection to the proxy completes; a failure there goes straight to
		/// Finish, so the caller sees it through EndConnect.
		/// </summary>
		internal void ConnectNotification(IAsyncResult ar) {
			try {
				base.EndConnect(ar);
			} catch(Exception e) {
				Finish(e,ar);

				return;
			}
			State = States.Connecting;
			
			byte[] request = null;
			
			switch(Type) {
				case ProxyTypes.ProxySocks4:
				case ProxyTypes.ProxySocks4a: {
					
					if(State == States.Connecting)
					{
						if(Type == ProxyTypes.ProxySocks4) {
							// A SOCKS4 request is an 8-byte header, the login and a zero byte;
							// SOCKS4a adds the hostname and a second zero, so login "bob" with
							// host "example.org" gives 10+3+11 = 24 bytes.
							request    = new byte[9 + Login.Length];
						}
						else {
							request    = new byte[10 + Login.Length + OriginalHost.Length];
						}

						
						request[0] = 4;
						request[1] = 1;
						
						// The port goes out high byte first: 1080 becomes 4 and 56, since 4*256+56
						// = 1080.
						request[2] = (byte) (OriginalPort/256);
						request[3] = (byte) (OriginalPort%256);
						if(Type == ProxyTypes.ProxySocks4) {
							byte[] ipaddr = m_ConnectEndPoint.Address.GetAddressBytes();
							Array.Copy(ipaddr,0,request,4,4);
						} else {
							request[4] = 0;
							request[5] = 0;
							request[6] = 0;
							request[7] = 1;
						}

						if(Login.Length > 0) {
							Encoding.ASCII.GetBytes(Login,0,Login.Length,request,8);
						}
						if(Type == ProxyTypes.ProxySocks4a) {
							Encoding.ASCII.GetBytes(OriginalHost,0,OriginalHost.Length,request, Login.Length + 9);
						}
					}
					break;
				}
				case ProxyTypes.ProxySocks5:
				{
					// The SOCKS5 greeting is version 5, the count of methods, then five method
					// codes; ReceiveNotification handles the proxy choosing method 0 or 2.
					request = new byte[7];
					request[0] = 5;
					request[1] = 5;
					request[2] = 0;
					request[3] = 1;
					request[4] = 2;
					request[5] = 3;
					request[6] = 128;
					break;
				}
				case ProxyTypes.ProxyWEBStandard:
				{
					String Request = "CONNECT ";
					Request += OriginalHost;
					Request += ":";
					Request += OriginalPort.ToString();
					Request += " HTTP/1.0\r\n";
					// Basic credentials are Base64 of "login:password" and are sent when either
					// part is nonempty.
					if((Login.Length > 0) || (Password.Length > 0)) {
						Request += "Proxy-Authorization: Basic ";
						Request += Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Login+":"+Password));
						Request += "\r\n";
					}
					Request += "\r\n";
					request = System.Text.Encoding.ASCII.GetBytes(Request);
					
					break;
				}
				// A relay gets no handshake, so the connection is reported complete right after
				// the TCP connect.
				case ProxyTypes.ProxyRelay:
					Finish(null,ar);
					return;
				default:
					break;
			}
				
			// The receive starts even when no request was built, so the proxy's first bytes still
			// reach ReceiveNotification.
			if(request != null) {
				BeginSend(request,0,request.Length,SocketFlags.None,new AsyncCallback(SendNotification),this);
			}
			base.BeginReceive(recbuff,0,recbuff.Length,SocketFlags.None,new AsyncCallback(ReceiveNotification),this);
		}
		
		/// <summary>
		/// Drives the handshake; once Finish has run it only forwards completions to
		/// m_ReceiveCallback.
		/// </summary>
		internal void ReceiveNotification(IAsyncResult ar) {
			if(States.Connected == State) {
				if(m_ReceiveCallback != null) {
					m_ReceiveCallback(ar);
				}
				return;
			}
			int received=0;
			try
			{
				
				received = base.EndReceive(ar);
				// Zero bytes means the proxy closed the connection, which is reported as a socket
				// error through Finish.
				if(received == 0) {
					Close();
					throw new SocketException(10054);
				}
			}
			catch(Exception e)
			{
				Finish(e,ar);
				return;
				
			}
			
			
			IncomingBuffer.Append(ref recbuff,0,received);
			
			byte[] request = null;
			
			try
			{	
				switch(Type) 
				{
				    case ProxyTypes.ProxyWEBStandard:
					{
					    string line = IncomingBuffer.GetNextLine();
					    // Only the status line is checked. "HTTP/1.0 200" has the code at offset
					    // 9, and the header lines after it are skipped up to the blank line.
					    if(line.Substring(0,4).CompareTo("HTTP") == 0)
					    {	
						    if(line.Substring(9,3).CompareTo("200") == 0)
						    {
							    string header;
							    do {
								    header = IncomingBuffer.GetNextLine();
							    } while(header != null && header.Trim().Length > 0);
							    Finish(null,ar);
						    } else {
							    Exception e = new Exception("Invalid response received from proxy server.");
							    throw e;
						    }
					    } else {
						    Exception e = new Exception("Remote server returned invalid response.");

						    throw e;
					    }
					    break;
					}
				    case ProxyTypes.ProxySocks4:
				    case ProxyTypes.ProxySocks4a:
					{
					received = 0;
					try
					{
						// The SOCKS4 reply is 8 bytes: a version byte that is skipped, a status
						// where 90 grants the request, then six port and address bytes consumed
						// unread. Any other status or any read failure ends in the credentials
						// error.
						IncomingBuffer.GetByte(); 
						received = IncomingBuffer.GetByte();
						if(received != 90) throw new Exception("");
					} 
					catch(Exception) {
						Exception e = new Exception("Proxy server rejected supplied login credentials.");
						Finish(e,ar);
						return;
					}
					IncomingBuffer.Consume(6);
					Finish(null,ar);
					break;
					}
				    case ProxyTypes.ProxySocks5:
					{
						if(State == States.Connecting)
						{
							// The second byte of the SOCKS5 method reply is the method the proxy
							// chose; 255 means none of the offered ones.
							IncomingBuffer.GetByte();
							received = IncomingBuffer.GetByte();
							if(received == 255)
							{
								Exception e2 = new Exception("Proxy server has closed the connection.");
								Finish(e2,ar);
								return;
							}

							// Method 0 needs no authentication, so the connect request goes out
							// directly: version 5, command 1, reserved 0, address type 3 with a
							// length-prefixed name, then the port. For "example.org" on port 443
							// that is 7+11 = 18 bytes ending in 1 and 187.
							if(received == 0)
							{
								request = new byte[7 + this.OriginalHost.Length];
								request[0] = 5;
								request[1] = 1;
								request[2] = 0;
								request[3] = 3;
								request[4] = (byte) this.OriginalHost.Length;
								
								Encoding.ASCII.GetBytes(this.OriginalHost, 0, this.OriginalHost.Length, request, 5);
								request[5 + this.OriginalHost.Length] = (byte) (this.OriginalPort / 0x100);
								
								request[6 + this.OriginalHost.Length] = (byte) (this.OriginalPort % 0x100);
								this.State = States.SendingRequest;
								break;
							}
							if(received == 2)
							{
								// Username/password sub-negotiation: version 1, then the
								// length-prefixed login and the length-prefixed password.
								request = new byte[3 + this.Login.Length + this.Password.Length];
								request[0] = 1;

								request[1] = (byte) this.Login.Length;
								Encoding.ASCII.GetBytes(this.Login, 0, this.Login.Length, request, 2);
								request[2 + this.Login.Length] = (byte) this.Password.Length;
								Encoding.ASCII.GetBytes(this.Password, 0, this.Password.Length, request, 3 + this.Login.Length);
								this.State = States.SendingAuth;
								break;
							}
						}
						// The reply to the credentials has a status in its second byte, and 0
						// means accepted.
						if(this.State == States.SendingAuth)
						{
							this.IncomingBuffer.GetByte();
							received = this.IncomingBuffer.GetByte();
							if(received != 0)
							{
								Exception e3 = new Exception("Proxy server rejected supplied login credentials.");
								Finish(e3,ar);
								return;
							}
							
							request = new byte[7 + this.OriginalHost.Length];
							request[0] = 5;
							request[1] = 1;
							request[2] = 0;
							request[3] = 3;
							request[4] = (byte) this.OriginalHost.Length;
							Encoding.ASCII.GetBytes(this.OriginalHost, 0, this.OriginalHost.Length, request, 5);
						
							request[5 + this.OriginalHost.Length] = (byte) (this.OriginalPort / 0x100);
						
							request[6 + this.OriginalHost.Length] = (byte) (this.OriginalPort % 0x100);
			                this.State = States.SendingRequest;
						} 
						else if(this.State == States.SendingRequest)
						{
							// The connect reply is version, status, reserved, address type, bound
							// address and port. The address is 4 bytes for type 1, 16 for type 4,
							// or otherwise a length byte followed by a name, so an 11-character
							// name consumes 11+2 bytes after that length byte.
							this.IncomingBuffer.GetByte();
							received = this.IncomingBuffer.GetByte();
							if(received != 0)
							{
								Exception e4 = new Exception("Proxy server rejected supplied login credentials.");
								Finish(e4,ar);
								return;
							}
							this.IncomingBuffer.GetByte();
							int atyp = this.IncomingBuffer.GetByte();
							this.IncomingBuffer.Consume((atyp == 1 ? 4 : (atyp == 4 ? 16 : this.IncomingBuffer.GetByte())) + 2);
							Finish(null, ar);
						} else {
							Exception e6 = new Exception("Proxy server selected an unsupported authentication method.");
							Finish(e6,ar);
							return;
						}
					break;
					}
				}
			}
			catch(Exception e5) 
			{
				Finish(e5,ar);
				return;
			}
			// Each new request is paired with a fresh receive for the proxy's answer; a null
			// request means the handshake has finished or failed, and no further read is started.
			if(null != request) 
			{
				base.BeginSend(request,0,request.Length,SocketFlags.None,new AsyncCallback(SendNotification),this);
				base.BeginReceive(recbuff,0,recbuff.Length,SocketFlags.None,new AsyncCallback(ReceiveNotification),this);
			}
				
		}
		
		/// <summary>
		/// During the handshake this only ends the send and reports a failure; after connecting it
		/// forwards to m_SendCallback.
		/// </summary>
		internal void SendNotification(IAsyncResult ar) {
			States state = this.State;
			if(States.Connected == state)
			{
				if(null != this.m_SendCallback)
				{
				    this.m_SendCallback(ar);
				}
				return;
			} 
			try
			{
				base.EndSend(ar);
			}
			catch(Exception e) 
			{
				Finish(e,ar);
			}
		}
		
		/// <summary>
		/// Buffered bytes are served first, up to the size given to BeginReceive: with 100 bytes
		/// buffered and a size of 64, it copies 64 and leaves 36 for the next call.
		/// </summary>
		internal int EndReceive(IAsyncResult asyncResult) 
		{
			if(null != this.LastException) 
			{
				throw this.LastException;
			}
			if (this.IncomingBuffer.Length > 0)
			{
				int length;
				if (this.IncomingBuffer.Length < this.transpsize)
				{
					length = this.IncomingBuffer.Length;
				} else {
					length = this.transpsize;
				}

				Array.Copy(this.IncomingBuffer.buff, this.IncomingBuffer.start, this.transpbuff, this.transpoffset, length);
			    this.IncomingBuffer.Consume(length);
				return length;
			}
		    return base.EndReceive(asyncResult);
		}
		
		/// <summary>
		/// When bytes are buffered, the callback runs synchronously before this returns, so the
		/// caller's EndReceive copies from IncomingBuffer; otherwise a real socket receive is
		/// started. Before Connected, any call throws and records the error in LastException.
		/// </summary>
		internal IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, Object state) 
		{
			switch(State) {
				case States.Connected: {
					if(IncomingBuffer.Length > 0) {
						transpbuff   = buffer;
						transpoffset = offset;
						transpsize   = size;
						AsyncResult pseudoResult = new AsyncResult(callback,state);
						callback(pseudoResult);
						return pseudoResult;
					} else {
						return base.BeginReceive(buffer,offset,size,socketFlags,callback,state);
					}
					break;
				}
				default:
				{
					LastException = new Exception("Not connected to the server.");
					throw LastException;
				}
				
			}
				
			return null;
		}
		
		/// <summary>
		/// Sets Connected even on failure, so later notifications take the forwarding paths; e is
		/// null on success.
		/// </summary>
		private void Finish(Exception e,IAsyncResult ar) {
			this.State = States.Connected;
			this.LastException = e;
			if(null != this.m_ConnectCallback) 
			{
				this.m_ConnectCallback.Invoke(ar);
			}
		}
		
	}
	
}
