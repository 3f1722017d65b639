/*
 * Wraps a TCP Socket so that BeginConnect reaches a host either directly or through an HTTP
 * CONNECT, SOCKS4, SOCKS4a or SOCKS5 proxy chosen by Type. For proxy types, ConnectNotification
 * finishes the TCP connect and sends the first handshake message. ReceiveNotification then parses
 * each reply, sends the next message and posts another receive until Finish marks the socket
 * Connected and calls the caller's connect callback. Bytes that arrive with the replies stay in
 * IncomingBuffer and are handed out first by BeginReceive and EndReceive.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets
{
	using System;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;

	/// <summary>
	/// The Begin/End members hide Socket's with new, so the proxy logic runs only when the object
	/// is used through a ProxySocket reference.
	/// </summary>
	internal class ProxySocket : Socket 
	{
		internal ProxyTypes Type;
		internal string Hostname = "";
		internal int Port = 1080;
		/// <summary>
		/// Login and Password, when non-empty, go into the HTTP Basic header, the SOCKS4 user id or
		/// the SOCKS5 username/password message.
		/// </summary>
		internal string Login = "";
		internal string Password = "";

		/// <summary>
		/// Moves from Connecting, through SendingAuth or SendingRequest for SOCKS5, to Connected.
		/// Finish sets Connected on success and failure alike.
		/// </summary>
		private States State;
		/// <summary>
		/// Once set by Finish or BeginReceive, EndConnect and EndReceive throw it.
		/// </summary>
		private Exception LastException;
		private AsyncCallback m_ConnectCallback;
		private object m_ConnectObject;
		private IPEndPoint m_ConnectEndPoint;
		/// <summary>
		/// Collects proxy replies; bytes still queued after the handshake are what EndReceive hands
		/// out first.
		/// </summary>
		private Buffer IncomingBuffer = new Buffer();
		private string OriginalHost = "";
		private int OriginalPort;

		private byte[] recbuff = new byte[32800];
		/// <summary>
		/// Destination of the last BeginReceive served from IncomingBuffer; EndReceive copies into
		/// it.
		/// </summary>
		private byte[] transpbuff;
		private int transpoffset;
		private int transpsize;

		private AsyncCallback m_ReceiveCallback;
		private AsyncCallback m_SendCallback;

		internal ProxySocket():this(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
		{
			
		}

		internal ProxySocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType)
		{
            
		}

		internal IAsyncResult BeginConnect(string Hostname, int Port, AsyncCallback callback, object state)
		{
			m_ConnectEndPoint = null;
			OriginalHost = Hostname;
			OriginalPort = Port;

			// Only the direct and SOCKS4 cases resolve the target here, since SOCKS4 sends the
			// target's 4-byte IPv4 address while SOCKS4a and SOCKS5 send its name.
			switch(Type)
			{
				case ProxyTypes.ProxyNone:
				case ProxyTypes.ProxySocks4:
				{
					// check if hostname is in IP address format
					bool	ip = true;
					char[]	cc = Hostname.ToCharArray();
					int		i;

					for(i=0; i<cc.Length && ip != false; i++)
					{
						if(cc[i] >= '0' && cc[i] <= '9');
						else if(cc[i] == '.');
						else ip = false;
					}

					if(ip)
						m_ConnectEndPoint = new IPEndPoint(IPAddress.Parse(Hostname), OriginalPort);
					else
					{
						IPAddress a = Dns.Resolve(OriginalHost).AddressList[0];
						m_ConnectEndPoint = new IPEndPoint(a, OriginalPort);
					}

					break;
				}
			}

			IAsyncResult res = null;

			if(Type == ProxyTypes.ProxyNone)
			{
				// A direct connect marks Connected at once and gives the caller's callback
				// straight to the base socket. If BeginConnect throws, the error is passed on to
				// the caller.
				State = States.Connected;

				try
				{
					res =  base.BeginConnect(m_ConnectEndPoint, callback, state);
				}
				catch(Exception)
				{
					throw;
				}

				return res;
			}

			// check if hostname is in IP address format
			bool	ip2 = true;
			char[]	cc2 = this.Hostname.ToCharArray();
			int		i2;

			for(i2=0; i2<cc2.Length && ip2 != false; i2++)
			{
				if(cc2[i2] >= '0' && cc2[i2] <= '9');
				else if(cc2[i2] == '.');
				else ip2 = false;
			}

			IPEndPoint ep;

			if(ip2)
				ep = new IPEndPoint(IPAddress.Parse(this.Hostname), this.Port);
			else
			{
				IPAddress a = Dns.Resolve(this.Hostname).AddressList[0];
				ep = new IPEndPoint(a, this.Port);
			}

			// Saved so that Finish can complete the caller's connect once the handshake ends.
			m_ConnectCallback = callback;
			m_ConnectObject = state;

			State = States.Connecting;

			try
			{
				// The caller's callback is held back; ConnectNotification runs first and starts
				// the handshake.
				res = base.BeginConnect(ep, new AsyncCallback(ConnectNotification), state);
			}
			catch(Exception)
			{
				throw;
			}

			return res;
		}

		internal void EndConnect(IAsyncResult ar)
		{
			// Proxy connects were already ended in ConnectNotification, so only the stored error
			// is reported and ar is ignored.
			if(Type == ProxyTypes.ProxyNone)
			{
				base.EndConnect(ar);
				return;
			}

			if(LastException != null)
			{
				throw LastException;	
			}
		}

		internal void ConnectNotification(IAsyncResult ar)
		{
			try
			{
				base.EndConnect(ar);
			}
			catch(Exception e)
			{
				// A failed TCP connect still reaches the caller's callback through Finish, and
				// EndConnect then throws the error.
				Finish(e, ar);
				return;
			}

			State = States.Connecting;

			string	str = "";
			byte[]	bytes = null;

			switch(Type)
			{
				case ProxyTypes.ProxyWEBStandard:
					// Builds, for example, "CONNECT host:22 HTTP/1.0". With credentials it adds a
					// Basic Proxy-Authorization header holding the base64 of "login:password",
					// then an empty line.
					str = "CONNECT ";
					str += OriginalHost;
					str += ":";
					str += OriginalPort.ToString();
					str += " HTTP/1.0\r\n";

					if(Login.Length > 0 || Password.Length > 0)
					{
						str += "Proxy-Authorization: Basic ";
						str += Convert.ToBase64String(Encoding.ASCII.GetBytes(Login + ":" + Password));
						str += "\r\n";
					}
					str += "\r\n";
	
					bytes = Encoding.ASCII.GetBytes(str);
					break;

				case ProxyTypes.ProxySocks4:
				case ProxyTypes.ProxySocks4a:
					if(State == States.Connecting)
					{
						// Layout: version 4, command 1, port, four address bytes and the user id,
						// followed by a zero byte left from array initialisation. SOCKS4a writes
						// the host name after that zero.
						if(Type == ProxyTypes.ProxySocks4)
							bytes = new byte[9 + Login.Length];
						else
							bytes = new byte[10 + Login.Length + OriginalHost.Length];

						bytes[0] = 0x04;
						bytes[1] = 0x01;
						// Port in network byte order: 8080 becomes 0x1F, 0x90.
						bytes[2] = (byte)(OriginalPort / 0x100);
						bytes[3] = (byte)(OriginalPort % 0x100);
						
						if(Type == ProxyTypes.ProxySocks4)
						{
							byte[] ip = m_ConnectEndPoint.Address.GetAddressBytes();

							Array.Copy(ip, 0, bytes, 4, 4);
						}
						else
						{
							bytes[4] = 0; bytes[5] = 0; bytes[6] = 0; bytes[7] = 1;
						}
						
						if(Login.Length > 0)
							Encoding.ASCII.GetBytes(Login, 0, Login.Length, bytes, 8);

						if(Type == ProxyTypes.ProxySocks4a)
							Encoding.ASCII.GetBytes(OriginalHost, 0, OriginalHost.Length, bytes, Login.Length + 9);
					}
					break;

				case ProxyTypes.ProxySocks5:
					// Greeting with version 5 and five method codes. The reply handling fails on
					// 0xFF and only proceeds on 0x00 or 0x02.
					bytes = new byte[7];
					bytes[0] = 0x05;
					bytes[1] = 0x05;
					bytes[2] = 0x00;
					bytes[3] = 0x01;
					bytes[4] = 0x02;
					bytes[5] = 0x03;
					bytes[6] = 0x80;
					break;
				case ProxyTypes.ProxyRelay:
					// A relay needs no handshake, so the connect completes as soon as TCP does.
					Finish(null, ar);
					return;
			}

			if(bytes != null)
				BeginSend(bytes, 0, bytes.Length, SocketFlags.None, new AsyncCallback(this.SendNotification), this);

			// The first receive is posted alongside the send; ReceiveNotification matches replies
			// by Type and State.
			base.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(this.ReceiveNotification), this);
		}

		internal void ReceiveNotification(IAsyncResult ar)
		{
			// if we are in a connected state then pass the notification on up to the user.
			if(State == States.Connected)
			{
				// Completions that arrive after Finish skip the handshake parsing and go to
				// m_ReceiveCallback when it is set.
				if(m_ReceiveCallback != null)
					m_ReceiveCallback(ar);

				return;
			}

			int rec = 0;

			try 
			{
				rec = base.EndReceive(ar);

				if(rec == 0)
				{
					// The socket is closed before the error reaches Finish through the catch
					// below.
					Close();
					throw new SocketException(10054); // Remote host closed the connection.
				}
			}
			catch(Exception e)
			{
				Finish(e, ar);
				return;
			}

			// Only rec bytes are appended; anything beyond the proxy reply stays queued for
			// EndReceive.
			IncomingBuffer.Append(ref recbuff, 0, rec);

			byte[] bytes = null;

			try
			{
				switch(Type)
				{
					case ProxyTypes.ProxyWEBStandard:
					{
						string line = IncomingBuffer.GetNextLine();

						// Expects a status line such as "HTTP/1.0 200 Connection established",
						// where characters 9 to 11 hold the code. A line shorter than 12
						// characters throws, and the catch below reports it through Finish.
						if(line.Substring(0,4).CompareTo("HTTP") == 0)
						{
							if(line.Substring(9,3).CompareTo("200") == 0)
							{
								line = IncomingBuffer.GetNextLine();
								while(line != null && line.Length > 0)
									line = IncomingBuffer.GetNextLine();

								Finish(null, ar);
							}
							else
								throw new Exception("Invalid response received from proxy server.");
						}
						else
							throw new Exception("Remote server returned invalid response.");

						break;
					}
					case ProxyTypes.ProxySocks4:
					case ProxyTypes.ProxySocks4a:
					{
						int response = 0;

						try
						{
							// The first reply byte is skipped and the second must be 0x5A. Any
							// other value, or an exception while reading, is reported as rejected
							// credentials.
							IncomingBuffer.GetByte();
							response = IncomingBuffer.GetByte();
							
							if(response != 0x5A) throw new Exception("");
						}
						catch(Exception)
						{
							Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
							return;
						}

						// Consumes the rest of the eight-byte reply; data after it stays for the caller.
						IncomingBuffer.Consume(6);
						Finish(null, ar);
						break;
					}
					case ProxyTypes.ProxySocks5:
					{
						// SOCKS5 runs one step per reply: the method choice in Connecting, the
						// auth result in SendingAuth and the connect result in SendingRequest.
						if(State == States.Connecting)
						{
							IncomingBuffer.GetByte();
							int result = IncomingBuffer.GetByte();

							if(result == 0xFF)
							{
								Finish(new Exception("Proxy server has closed the connection."), ar);
								return;
							}
							else if(result == 0x00)
							{
								// Connect request by domain name: version 5, command 1, reserved
								// 0, type 3, name length, name, then the port high byte and low
								// byte. "example.org" on port 22 makes 18 bytes.
								bytes = new byte[7 + OriginalHost.Length];
								bytes[0] = 0x05;
								bytes[1] = 0x01;
								bytes[2] = 0x00;
								bytes[3] = 0x03;
								bytes[4] = (byte)OriginalHost.Length;
								Encoding.ASCII.GetBytes(OriginalHost, 0, OriginalHost.Length, bytes, 5);
								bytes[5 + OriginalHost.Length] = (byte)(OriginalPort / 0x100);
								bytes[6 + OriginalHost.Length] = (byte)(OriginalPort % 0x100);
								State = States.SendingRequest;
								// This break leaves the switch, so the request is sent and a
								// receive is posted below.
								break;
							}
							else if(result == 0x02)
							{
								// Username/password message: version 1, login length, login,
								// password length, password. Login "a" with password "bc" gives 6
								// bytes.
								bytes = new byte[3 + Login.Length + Password.Length];

								bytes[0] = 0x01;
								bytes[1] = (byte)Login.Length;
								Encoding.ASCII.GetBytes(Login, 0, Login.Length, bytes, 2);
								bytes[2 + Login.Length] = (byte)Password.Length;
								Encoding.ASCII.GetBytes(Password, 0, Password.Length, bytes, 3 + Login.Length);
								State = States.SendingAuth;
								break;
							}
							else
							{
								Finish(new Exception("Proxy server selected an unsupported authentication method."), ar);
								return;
							}
						}

						if(State == States.SendingAuth)
						{
							IncomingBuffer.GetByte();
							int result = IncomingBuffer.GetByte();

							if(result != 0x00)
							{
								Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
								return;
							}
							else
							{
								bytes = new byte[7 + OriginalHost.Length];
								bytes[0] = 0x05;
								bytes[1] = 0x01;
								bytes[2] = 0x00;
								bytes[3] = 0x03;
								bytes[4] = (byte)OriginalHost.Length;
								Encoding.ASCII.GetBytes(OriginalHost, 0, OriginalHost.Length, bytes, 5);
								bytes[5+OriginalHost.Length] = (byte)(OriginalPort / 0x100);
								bytes[6+OriginalHost.Length] = (byte)(OriginalPort % 0x100);
								State = States.SendingRequest;
								break;
							}
						}
						else if(State == States.SendingRequest)
						{
							IncomingBuffer.GetByte();
							int response = IncomingBuffer.GetByte();

							// The second reply byte is the status; only 0x00 completes the
							// connect.
							if(response != 0x00)
							{
								Finish(new Exception("Proxy server rejected supplied login credentials."), ar);
								return;
							}

							IncomingBuffer.GetByte();
							int atyp = IncomingBuffer.GetByte();
							int addrlen = atyp == 0x01 ? 4 : (atyp == 0x04 ? 16 : IncomingBuffer.GetByte());
							IncomingBuffer.Consume(addrlen + 2);

							Finish(null, ar);
						}
		
						// Reached when no next message was built, so nothing is sent.
						return;
					}
				}
			}
			catch(Exception e)
			{
				Finish(e, ar);
				return;
			}

			if(bytes != null)
			{
				// Each step posts exactly one new receive, so ReceiveNotification runs once per
				// reply.
				BeginSend(bytes, 0, bytes.Length, SocketFlags.None, new AsyncCallback(this.SendNotification), this);
				base.BeginReceive(recbuff, 0, recbuff.Length, SocketFlags.None, new AsyncCallback(this.ReceiveNotification), this);
			}		
		}

		internal void SendNotification(IAsyncResult ar)
		{
			// During the handshake, sends are ended here and their errors go to Finish. Once
			// connected, the completion goes to m_SendCallback.
			switch(State)
			{
				case States.Connected:
					if(m_SendCallback != null)
						m_SendCallback(ar);
					break;
				default:
					try
					{
						EndSend(ar);
					}
					catch(Exception e)
					{
						Finish(e, ar);
					}
					break;
			}
		}

		internal new int EndReceive(IAsyncResult asyncResult)
		{
			if(LastException != null) throw LastException;

			if(IncomingBuffer.Length > 0)
			{
				// Serves queued bytes first, capped at the size given to BeginReceive: with 100
				// queued and size 64, it copies 64 and leaves 36 for the next call.
				int consume = IncomingBuffer.Length;

				if(consume > transpsize)
					consume = transpsize;
			

				Array.Copy(IncomingBuffer.buff, IncomingBuffer.start, transpbuff, transpoffset, consume);

				IncomingBuffer.Consume(consume);

				return consume;
			}

			return base.EndReceive(asyncResult);
		}

		internal new IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags, AsyncCallback callback, object state)
		{
			switch(State)
			{
				case States.Connected:
					if(IncomingBuffer.Length > 0)
					{
						transpbuff = buffer;
						transpoffset = offset;
						transpsize = size;

						// Queued bytes complete the receive at once: the callback runs on this
						// thread, before BeginReceive returns.
						IAsyncResult result = new AsyncResult(callback, state);
					
						callback(result);

						return result;
					}
					else
						base.BeginReceive(buffer, offset, size, socketFlags, callback, state);

					// On the socket path the base IAsyncResult is not kept, so callers get null.
					return null;

				default:
					// Stored as well as thrown, so a later EndConnect or EndReceive throws it too.
					LastException = new Exception("Not connected to the server.");
					throw LastException;
			}
		}

		private void Finish(Exception e, IAsyncResult ar)
		{
			// Success and failure both end in Connected; e is null on success.
			State = States.Connected;
			LastException = e;

			// The callback gets ar of the operation that ended the handshake, not the connect
			// result; EndConnect ignores ar for proxy types.
			if(m_ConnectCallback != null)
				m_ConnectCallback(ar);
		}
	}
}
