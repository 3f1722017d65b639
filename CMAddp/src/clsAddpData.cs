/*
 * Builds ADDP request datagrams, sends them over UDP and decodes the replies into PAYLOAD_FORMAT
 * values. CMAddpSocket.MakeMessage lays out a command, a length and a body, and AddHeader puts the
 * four-byte magic in front. SendMessage hands the bytes to a background thread that sends them to
 * Destination, joins the group when that address is multicast, and then parses each datagram it
 * receives until an exception or Close ends it. Configuration messages collect in PayloadList,
 * while other replies overwrite Payload. CMAddpNonSyncSocket is a separate unicast path: it sends
 * one datagram with asynchronous socket calls and stores the raw replies, with their sender
 * address, in a list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Collections;

namespace CMAddp
{
	/// <summary>
	/// if a new setting is added, it should be added to here
	/// Payload Format Structure contains all the information that can be found in ADDP protocol
	/// </summary>
	public struct PAYLOAD_FORMAT
	{
		/// <summary>
		/// Fields keep text already decoded by Set, not raw bytes, so numbers and addresses are
		/// read back as strings.
		/// </summary>
		string ADDP_PAD;
		string ADDP_MAC;
		string ADDP_IPADDR;
		string ADDP_SUBMASK;
		string ADDP_NAME;
		string ADDP_DOMAIN;
		string ADDP_HWTYPE;
		string ADDP_HWREV;
		string ADDP_FEPREV;
		string ADDP_MSG;
		string ADDP_RESULT;
		string ADDP_GATEWAY;
		string ADDP_ADVISORY;
		string ADDP_HWNAME;
		string ADDP_REALPORT;
		string ADDP_DNS;
		string ADDP_DHCP;
		string ADDP_ERRCODE;
		string ADDP_PORT_CNT;
		string ADDP_SECURE_REALPORT;
		string ADDP_VERSION;
		string ADDP_VENDOR_GUID;
		string ADDP_IF_TYPE;
		string ADDP_CHALLENGE;
		string ADDP_VENDOR_DATA;
		string ADDP_WL_SSID;		//for wireless setting
		string ADDP_WL_AUTO_SSID;
		string ADDP_WL_TX_ENH_POWER;
		string ADDP_WL_AUTH_MODE;
		string ADDP_WL_ENC_MODE;
		string ADDP_WL_ENC_KEY;
		string ADDP_WL_CUR_COUNTRY;
		string ADDP_WL_COUNTRY_LIST;
		string ADDP_WL_ENC_KEY_ID;
		string ADDP_PASSWORD;
		ADDP_CMD cmd;

        /// <summary>
        /// return the data with key value
        /// </summary>
        /// <param name="code">ADDP_CODE</param>
        /// <returns>string</returns>
		public string Get( ADDP_CODE code )
		{
			// Maps a code to its field; a code with no case of its own leaves ret as an empty
			// string.
			string ret = "";
			switch( code ) {
				case ADDP_CODE.ADDP_PAD:
					ret = ADDP_PAD;
					break;
				case ADDP_CODE.ADDP_MAC:
					ret = ADDP_MAC;
					break;
				case ADDP_CODE.ADDP_IPADDR:
					ret = ADDP_IPADDR;
					break;
				case ADDP_CODE.ADDP_SUBMASK:
					ret = ADDP_SUBMASK;
					break;
				case ADDP_CODE.ADDP_NAME:
					ret = ADDP_NAME;
					break;
				case ADDP_CODE.ADDP_DOMAIN:
					ret = ADDP_DOMAIN;
					break;
				case ADDP_CODE.ADDP_HWTYPE:
					ret = ADDP_HWTYPE;
					break;
				case ADDP_CODE.ADDP_HWREV:
					ret = ADDP_HWREV;
					break;
				case ADDP_CODE.ADDP_FEPREV:
					ret = ADDP_FEPREV;
					break;
				case ADDP_CODE.ADDP_MSG:
					ret = ADDP_MSG;
					break;
				case ADDP_CODE.ADDP_RESULT:
					ret = ADDP_RESULT;
					break;
				case ADDP_CODE.ADDP_GATEWAY:
					ret = ADDP_GATEWAY;
					break;
				case ADDP_CODE.ADDP_ADVISORY:
					ret = ADDP_ADVISORY;
					break;
				case ADDP_CODE.ADDP_HWNAME:
					ret = ADDP_HWNAME;
					break;
				case ADDP_CODE.ADDP_REALPORT:
					ret = ADDP_REALPORT;
					break;
				case ADDP_CODE.ADDP_DNS:
					ret = ADDP_DNS;
					break;
				case ADDP_CODE.ADDP_DHCP:
					ret = ADDP_DHCP;
					break;
				case ADDP_CODE.ADDP_ERRCODE:
					ret = ADDP_ERRCODE;
					break;
				case ADDP_CODE.ADDP_PORT_CNT:
					ret = ADDP_PORT_CNT;
					break;
				case ADDP_CODE.ADDP_SECURE_REALPORT:
					ret = ADDP_SECURE_REALPORT;
					break;
				case ADDP_CODE.ADDP_VERSION:
					ret = ADDP_VERSION;
					break;
				case ADDP_CODE.ADDP_VENDOR_GUID:
					ret = ADDP_VENDOR_GUID;
					break;
				case ADDP_CODE.ADDP_IF_TYPE:
					ret = ADDP_IF_TYPE;
					break;
				case ADDP_CODE.ADDP_CHALLENGE:
					ret = ADDP_CHALLENGE;
					break;
				case ADDP_CODE.ADDP_VENDOR_DATA:
					ret = ADDP_VENDOR_DATA;
					break;
				case ADDP_CODE.ADDP_WL_SSID:
					ret = ADDP_WL_SSID;
					break;
				case ADDP_CODE.ADDP_WL_AUTO_SSID:
					ret = ADDP_WL_AUTO_SSID;
					break;
				case ADDP_CODE.ADDP_WL_TX_ENH_POWER:
					ret = ADDP_WL_TX_ENH_POWER;
					break;
				case ADDP_CODE.ADDP_WL_AUTH_MODE:
					ret = ADDP_WL_AUTH_MODE;
					break;
				case ADDP_CODE.ADDP_WL_ENC_MODE:
					ret = ADDP_WL_ENC_MODE;
					break;
				case ADDP_CODE.ADDP_WL_ENC_KEY:
					ret = ADDP_WL_ENC_KEY;
					break;
				case ADDP_CODE.ADDP_WL_CUR_COUNTRY:
					ret = ADDP_WL_CUR_COUNTRY;
					break;
				case ADDP_CODE.ADDP_WL_COUNTRY_LIST:
					ret = ADDP_WL_COUNTRY_LIST;
					break;
				case ADDP_CODE.ADDP_WL_ENC_KEY_ID:
					ret = ADDP_WL_ENC_KEY_ID;
					break;
				case ADDP_CODE.ADDP_PASSWORD:
					ret = ADDP_PASSWORD;
					break;
				default:
					break;
			}
			// A field that Set never filled is still null in a default struct, so
			// Get(ADDP_CODE.ADDP_NAME) on new PAYLOAD_FORMAT() yields "" rather than null.
			if( ret == null )
				return "";

			return ret;
		}

        /// <summary>
        /// declaring paylod structure
        /// </summary>
        /// <param name="code"></param>
        /// <param name="value"></param>
		public void Set( ADDP_CODE code, byte[] value )
		{
			// Picks a decoder from the code. Addresses become dotted text, the MAC becomes
			// hyphenated hex, numeric fields become a decimal string, and everything else becomes
			// text in the default encoding. A code with no case is ignored, and a code that
			// appears twice keeps the later value. Because PAYLOAD_FORMAT is a struct, calling Set
			// on a copy, such as the value returned by CMAddpSocket.Payload, leaves the original
			// unchanged.
			switch( code ) {
				case ADDP_CODE.ADDP_PAD:
					ADDP_PAD = GetString( value );
					break;
				case ADDP_CODE.ADDP_MAC:
					ADDP_MAC = GetMac( value );
					break;
				case ADDP_CODE.ADDP_IPADDR:
					ADDP_IPADDR = GetIP( value );
					break;
				case ADDP_CODE.ADDP_SUBMASK:
					ADDP_SUBMASK = GetIP( value );
					break;
				case ADDP_CODE.ADDP_NAME:
					ADDP_NAME = GetString( value );
					break;
				case ADDP_CODE.ADDP_DOMAIN:
					ADDP_DOMAIN = GetString( value );
					break;
				case ADDP_CODE.ADDP_HWTYPE:
					ADDP_HWTYPE = GetInt( value );
					break;
				case ADDP_CODE.ADDP_HWREV:
					ADDP_HWREV = GetString( value );
					break;
				case ADDP_CODE.ADDP_FEPREV:
					ADDP_FEPREV = GetString( value );
					break;
				case ADDP_CODE.ADDP_MSG:
					ADDP_MSG = GetString( value );
					break;
				case ADDP_CODE.ADDP_RESULT:
					ADDP_RESULT = GetInt( value );
					break;
				case ADDP_CODE.ADDP_GATEWAY:
					ADDP_GATEWAY = GetIP( value );
					break;
				case ADDP_CODE.ADDP_ADVISORY:
					ADDP_ADVISORY = GetString( value );
					break;
				case ADDP_CODE.ADDP_HWNAME:
					ADDP_HWNAME = GetString( value );
					break;
				case ADDP_CODE.ADDP_REALPORT:
					ADDP_REALPORT = GetInt( value );
					break;
				case ADDP_CODE.ADDP_DNS:
					ADDP_DNS = GetIP( value );
					break;
				case ADDP_CODE.ADDP_DHCP:
					ADDP_DHCP = GetString( value );
					break;
				case ADDP_CODE.ADDP_ERRCODE:
					ADDP_ERRCODE = GetInt( value );
					break;
				case ADDP_CODE.ADDP_PORT_CNT:
					ADDP_PORT_CNT = GetInt( value );
					break;
				case ADDP_CODE.ADDP_SECURE_REALPORT:
					ADDP_SECURE_REALPORT = GetString( value );
					break;
				case ADDP_CODE.ADDP_VERSION:
					ADDP_VERSION = GetString( value );
					break;
				case ADDP_CODE.ADDP_VENDOR_GUID:
					ADDP_VENDOR_GUID = GetString( value );
					break;
				case ADDP_CODE.ADDP_IF_TYPE:
					ADDP_IF_TYPE = GetInt( value );
					break;
				case ADDP_CODE.ADDP_CHALLENGE:
					ADDP_CHALLENGE = GetString( value );
					break;
				case ADDP_CODE.ADDP_VENDOR_DATA:
					ADDP_VENDOR_DATA = GetString( value );
					break;
				case ADDP_CODE.ADDP_WL_SSID:
					ADDP_WL_SSID = GetString( value );
					break;
				case ADDP_CODE.ADDP_WL_AUTO_SSID:
					ADDP_WL_AUTO_SSID = GetInt( value );
					break;
				case ADDP_CODE.ADDP_WL_TX_ENH_POWER:
					ADDP_WL_TX_ENH_POWER = GetInt( value );
					break;
				case ADDP_CODE.ADDP_WL_AUTH_MODE:
					ADDP_WL_AUTH_MODE = GetInt( value );
					break;
				case ADDP_CODE.ADDP_WL_ENC_MODE:
					ADDP_WL_ENC_MODE = GetInt( value );
					break;
				case ADDP_CODE.ADDP_WL_ENC_KEY:
					ADDP_WL_ENC_KEY = GetString( value );
					break;
				case ADDP_CODE.ADDP_WL_CUR_COUNTRY:
					ADDP_WL_CUR_COUNTRY = GetString( value );
					break;
				case ADDP_CODE.ADDP_WL_COUNTRY_LIST:
					ADDP_WL_COUNTRY_LIST = GetString( value );
					break;
				case ADDP_CODE.ADDP_WL_ENC_KEY_ID:
					ADDP_WL_ENC_KEY_ID = GetString( value );
					break;
				case ADDP_CODE.ADDP_PASSWORD:
					ADDP_PASSWORD = GetString( value );
					break;
				default:
					break;
			}
		}

		#region parse function

        /// <summary>
        /// parsing IP address
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetIP( byte[] data )
		{
			string ret = "";
			for( int i = 0; i < data.Length; i++ )
				ret += ( int )data[i]+".";

			return ret.Substring( 0, ret.Length - 1 );
		}

        /// <summary>
        /// parsing string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetString( byte[] data )
		{
			// Text fields use the system default code page, the same encoding MakeMessage uses for
			// the password.
			return Encoding.Default.GetString( data );
		}

        /// <summary>
        /// parsing string 1 value
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetString( byte  data )
		{
			return (int) data + "";
		}

        /// <summary>
        /// parsing multy type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetInt( byte[] data )
		{
			long val = 0;

			// Reads the bytes as one unsigned big-endian number: {0x01, 0x2C} gives 1*256 + 44 =
			// 300, returned as "300"; an empty array gives "0".
			for( int i = 0; i < data.Length; i++ )
				val = val * 256 + data[i];
			
			return val +"";
		}

        /// <summary>
        /// parsing 1 type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetInt( byte data )
		{
			return (int)data + "";
		}

        /// <summary>
        /// parsing mac address
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private string GetMac( byte[] data )
		{
			string temp = "";
			for( int i = 0; i < data.Length; i++ )
			{
				// Each byte is written as uppercase hex padded to two digits, so {0x00, 0x40,
				// 0x9D, 0x12, 0x34, 0x56} becomes "00-40-9D-12-34-56", a form that
				// PhysicalAddress.Parse in MakeMessage reads back into bytes.
				string tmp = GetFormat( 2, string.Format("{0:X}",(int)data[i]));
				temp += (tmp + "-");
			}

			return temp.Substring( 0, temp.Length - 1 );
		}

        /// <summary>
        /// parsing 
        /// </summary>
        /// <param name="size"></param>
        /// <param name="val"></param>
        /// <returns></returns>
		private string GetFormat( int size, string val )
		{
			char[] value = val.ToCharArray();

			// Left-pads val with zeros up to size characters: "A" with size 2 becomes "0A", and a
			// string already that long is returned as is.
			if( value.Length < size )
				for( int i = 0; i < size - value.Length; i++ )
					val = "0"+ val;

			return val;
		}

		#endregion
	}

	/// <summary>
	/// ADDP Socket Class
	/// you can use this class if you want to get device list or something
	/// 
	/// sample code
	/// CMAddpSocket ads = new CMAddpSocket();
	/// byte[] data = ads.MakeMessage( ADDP_CMD.ADDP_CONF_REQ , ADDP_INFOs );
	/// ads.SendMessage( data );
	/// Thread.Sleep( 2000 );		// replies are received until Close
	/// ads.Close();
	/// ArrayList List = ads.PayloadList;
	/// </summary>
	public class CMAddpSocket
	{
		/// <summary>
		/// Receiver thread started by SendMessage; Close aborts it and clears the reference.
		/// </summary>
		System.Threading.Thread GetMessage;
		bool _receive;
		/// <summary>
		/// Each SendMessage call replaces this with a new empty list, which the receiver thread
		/// fills with one PAYLOAD_FORMAT per configuration message it decodes; it is null before
		/// the first send.
		/// </summary>
		public System.Collections.ArrayList PayloadList;
		/// <summary>
		/// where requests go: the ADDP multicast group, or a unicast address (no group is joined)
		/// </summary>
		public static IPEndPoint Destination = new IPEndPoint( IPAddress.Parse( "224.0.5.128" ), 2362 );
        /// <summary>
        /// Last decoded reply other than a configuration message; each such reply replaces the
        /// whole value.
        /// </summary>
        PAYLOAD_FORMAT _pf;
        /// <summary>
        /// Bytes handed from SendMessage to the receiver thread, which sends them once.
        /// </summary>
        byte[] Message;

		/// <summary>
		/// constructor
		/// </summary>
		public CMAddpSocket()
		{
		}

		/// <summary>
		/// True from SendMessage until the receiver thread ends with an exception or Close runs.
		/// </summary>
		internal bool IsReceive
		{
			get
			{
				return _receive;
			}
			set
			{
				_receive = value;
			}
		}

		/// <summary>
		/// The getter returns a copy of the struct, so Payload.Set(...) changes only that copy;
		/// assign a whole PAYLOAD_FORMAT to change the stored value.
		/// </summary>
		public PAYLOAD_FORMAT Payload
		{
			get
			{
				return _pf;
			}
			set
			{
				_pf = value;
			}
		}

		/// <summary>
		/// make message for multi-cast
		/// </summary>
		/// <param name="cmd"></param>
		/// <param name="pf"></param>
		/// <returns></returns>
		public byte[] MakeMessage( ADDP_CMD cmd, PAYLOAD_FORMAT pf)
		{
			// The command selects the body layout. Only the configuration request, reboot and
			// discovery are built; every other command gives null. Passing that null to
			// SendMessage makes the receiver thread stop at once with an exception.
			switch( cmd )
			{
				case ADDP_CMD.ADDP_CONF_REQ:				// payload: MAC
				case ADDP_CMD.ADDP_REBOOT:					// payload: MAC, password length, password
				{
					// The MAC is parsed from the text Set stores for ADDP_MAC, so pf needs a MAC
					// in that hyphenated form, such as one taken from an entry of PayloadList.
					byte[] mac = System.Net.NetworkInformation.PhysicalAddress.Parse( pf.Get( ADDP_CODE.ADDP_MAC ) ).GetAddressBytes();
					byte[] pw = Encoding.Default.GetBytes( pf.Get( ADDP_CODE.ADDP_PASSWORD ) );
					// The body length counts the MAC and, for reboot, a one-byte password length
					// plus the password: a 6-byte MAC and a 3-byte password give 6 + 1 + 3 = 10,
					// so the array is 14 bytes, or 18 after AddHeader.
					int len = ( cmd == ADDP_CMD.ADDP_REBOOT ) ? mac.Length + 1 + pw.Length : mac.Length;
					byte[] PAYLOADS = new byte[4 + len];
					// Bytes 0–1 hold the command big-endian; byte 0 stays zero because every
					// ADDP_CMD value fits in one byte.
					PAYLOADS[1] = ( byte )cmd;
					// Bytes 2–3 hold the body length big-endian, so 10 is written as 0x00 0x0A.
					PAYLOADS[2] = ( byte )( len >> 8 );
					PAYLOADS[3] = ( byte )len;
					mac.CopyTo( PAYLOADS, 4 );
					if( cmd == ADDP_CMD.ADDP_REBOOT )
					{
						// The password length byte sits right after the MAC, at index 10 for a
						// 6-byte MAC, and the password follows from index 11.
						PAYLOADS[4 + mac.Length] = ( byte )pw.Length;
						pw.CopyTo( PAYLOADS, 5 + mac.Length );
					}
					return AddHeader( PAYLOADS );
				}
				case ADDP_CMD.ADDP_CONF_REPLY:
				case ADDP_CMD.ADDP_SET_ADDR:
				case ADDP_CMD.ADDP_SET_ADDR_REPLY:
				case ADDP_CMD.ADDP_REBOOT_REPLY:
				case ADDP_CMD.ADDP_SET_DHCP:
				case ADDP_CMD.ADDP_DHCP_REPLY:
				case ADDP_CMD.ADDP_SET_WL:
				case ADDP_CMD.ADDP_SET_WL_REPLY:
				case ADDP_CMD.ADDP_COUNTRY_LIST_REQ:
				default:
				{
					return null;
				}
					//broadcast
				case ADDP_CMD.ADDP_DISCOVERY_REQ:
				{
					// These bytes give command 0x0001, the same value as ADDP_CONF_REQ, with a
					// 6-byte body of all 0xff in place of a device MAC; the 0xee of
					// ADDP_DISCOVERY_REQ itself is not written.
					byte[] PAYLOADS = new byte[10]{ 0x00, 0x01, 0x00, 0x06, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
					return AddHeader( PAYLOADS );
				}
			}
		}

		/// <summary>
		/// header of addp protocol
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private byte[] AddHeader( byte[] data )
		{
			// The result is four bytes longer than data. The magic occupies bytes 0–3 and data is
			// copied from index 4, which is where SetMessageParse and ParseMessage expect the
			// command to start.
			byte[] ret = new byte[data.Length + 4];
			byte[] header = new byte[4] { 0x44, 0x49, 0x47, 0x49 }; // 'D' 'I' 'G' 'I'
			System.Array.Copy( header, 0, ret, 0, 4 );
			System.Array.Copy( data, 0, ret, 4, data.Length );

			return ret;
		}

		/// <summary>
		/// sending message
		/// </summary>
		/// <param name="data"></param>
		public void SendMessage( byte[] data )
		{
			// Each call starts a new list, so replies gathered by an earlier call are no longer
			// reachable through PayloadList.
			PayloadList = new System.Collections.ArrayList();
			Message = data;
			GetMessage = new System.Threading.Thread( new System.Threading.ThreadStart( SendMessage ) );
			// As a background thread, the blocking receive loop does not keep the process alive at
			// exit.
			GetMessage.IsBackground = true;
			// Set before Start, so IsReceive already reads true when this method returns.
			IsReceive = true;
			GetMessage.Start();
		}

        /// <summary>
        /// sending message function
        /// </summary>
		private void SendMessage()
		{
			try
			{
				IPAddress _IPAddress = Destination.Address;
				int _Port = Destination.Port;

				// No local port is given: the first Send binds an ephemeral port, and replies are
				// read from that same socket.
				UdpClient udpClient = new UdpClient( );
				IPEndPoint point = new IPEndPoint( _IPAddress, _Port );
				udpClient.Send( Message, Message.Length, point );			// if sending message was to long, erro would be occured.
				// The first octet's top four bits are 1110 only for 224–239, so a multicast
				// Destination joins its group, while a unicast one just waits for replies.
				if( ( _IPAddress.GetAddressBytes()[0] & 0xf0 ) == 0xe0 )		// 224.0.0.0/4 only
					udpClient.JoinMulticastGroup( _IPAddress );

				// The loop has no exit condition; it ends only when an exception leaves it. Each
				// datagram is parsed on this thread, so PayloadList and Payload change here while
				// the caller may be reading them.
				while( true )
				{
					System.Threading.Thread.Sleep( 100 );
					// Receive blocks until a datagram arrives from any sender and overwrites point
					// with that sender's endpoint.
					byte[] b = udpClient.Receive( ref point );
					SetMessageParse( b );
				}
			}
			catch( System.Exception ex )
			{
				// Each way out of the loop, including the abort from Close, passes through here
				// and clears IsReceive.
				System.Console.WriteLine( ex.ToString() );
				IsReceive = false;
			}
		}

		/// <summary>
		/// socket close, if not, socket couldn't be close
		/// </summary>
		public void Close()
		{
			// Calling Close twice, or before SendMessage, skips the abort because the thread
			// reference is null or the thread is no longer alive.
			if( GetMessage != null && GetMessage.IsAlive )
			{
				GetMessage.Abort();
				GetMessage = null;
			}
			// Cleared here as well, without waiting for the receiver thread to finish.
			IsReceive = false;
		}


        /// <summary>
        /// messgae parsing
        /// </summary>
        /// <param name="data"></param>
		private void SetMessageParse( byte[] data )
		{
			int idx = 0;

			// Datagrams that are shorter than the magic, or that do not start with it, are dropped
			// without notice, so unrelated traffic on the port or group is ignored.
			if( data.Length < 4 )
				return;

			string header = Encoding.Default.GetString( data, 0, 4 );
			if( !header.Equals( "DIGI" ) )				// header == 'D' 'I' 'G' 'I'
				return;
			
			idx += 4;

			// Only the bytes after the magic are passed on, so ExecCommand finds the command in
			// its bytes 0–1.
			ExecCommand( CutByte( data, 4 ) );
		}

		#region information for EXEC

        /// <summary>
        /// excuting command 
        /// </summary>
        /// <param name="data"></param>
		private void ExecCommand( byte[] data )
		{
			if( data.Length < 2 )
				return;

			// GetCmd joins the decimal text of the two command bytes: 0x00 0x02 gives "02", that
			// is 2, or ADDP_CONF_REPLY.
			ADDP_CMD cmd = GetCmd( CutByte( data, 0, 2 ) );

			// Configuration requests and replies are appended to PayloadList, one entry per
			// datagram. Other replies overwrite Payload, so only the last one is kept. Requests
			// other than configuration are ignored.
			switch( cmd ) {
				case ADDP_CMD.ADDP_CONF_REQ:
					ExecConf( data );
					break;
				case ADDP_CMD.ADDP_CONF_REPLY:
					ExecConf( data );
					break;
				case ADDP_CMD.ADDP_REBOOT:
					break;
				case ADDP_CMD.ADDP_REBOOT_REPLY:
					ExecReboot( data );
					break;
				case ADDP_CMD.ADDP_SET_ADDR:
					break;
				case ADDP_CMD.ADDP_SET_ADDR_REPLY:
					ExecSetAddr( data );
					break;
				case ADDP_CMD.ADDP_SET_DHCP:
					break;
				case ADDP_CMD.ADDP_DHCP_REPLY:
					ExecSetDHCP( data );
					break;
				case ADDP_CMD.ADDP_SET_WL:
					break;
				case ADDP_CMD.ADDP_SET_WL_REPLY:
					ExecSetWire( data );
					break;
				case ADDP_CMD.ADDP_COUNTRY_LIST_REQ:
					break;
				case ADDP_CMD.ADDP_COUNTRY_LIST_REPLY:
					ExecCountry( data );
					break;
				default:
					break;
			}
		}

        /// <summary>
        /// get all the information from addp packet
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		public PAYLOAD_FORMAT ParseMessage( byte[] data )
		{
			// Works like SetMessageParse but does not dispatch on the command: any datagram with
			// the magic is decoded into fields and returned. Short or foreign data gives an empty
			// struct whose Get returns "" for every code.
			if( data.Length < 4 )
				return new PAYLOAD_FORMAT();

			string header = Encoding.Default.GetString( data, 0, 4 );
			PAYLOAD_FORMAT pfFormat;

			if( !header.Equals( "DIGI" ) )				// header == 'D' 'I' 'G' 'I'
				return new PAYLOAD_FORMAT();

			pfFormat = GetFormat( CutByte( data, 4 ) );
			return pfFormat;
		}

        /// <summary>
        /// get reboot result
        /// </summary>
        /// <param name="data"></param>
		private void ExecReboot( byte[] data )
		{
			Payload = GetFormat( data );
		}

        /// <summary>
        /// get payload format setting
        /// </summary>
        /// <param name="data"></param>
		private void ExecSetAddr( byte[] data )
		{
			Payload = GetFormat( data );
		}

        /// <summary>
        /// get dhcp setting
        /// </summary>
        /// <param name="data"></param>
		private void ExecSetDHCP( byte[] data )
		{
			Payload = GetFormat( data );
		}

        /// <summary>
        /// get wireless setting
        /// </summary>
        /// <param name="data"></param>
		private void ExecSetWire( byte[] data )
		{
			Payload = GetFormat( data );
		}

        /// <summary>
        /// get country list
        /// </summary>
        /// <param name="data"></param>
		private void ExecCountry( byte[] data )
		{
			Payload = GetFormat( data );
		}

        /// <summary>
        /// execute configuration check
        /// </summary>
        /// <param name="data"></param>
		private void ExecConf( byte[] data )
		{
			PAYLOAD_FORMAT payload = GetFormat( data );
			// PayloadList is never null here, because SendMessage creates it before the receiver
			// thread starts.
			PayloadList.Add( payload );
		}

		#endregion

		#region parse

        /// <summary>
        /// get format
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private PAYLOAD_FORMAT GetFormat( byte[] data )
		{
			bool bchk = true;
			PAYLOAD_FORMAT pf = new PAYLOAD_FORMAT();
			// data starts with the two-byte command and the two-byte length. Both are skipped, and
			// fields are read to the end of the array, not up to the declared length.
			if( data.Length < 4 )
				return pf;
			byte[] cut = CutByte( data, 4 );

			// The loop ends only through its two breaks: when fewer than two bytes remain, or when
			// a field is cut short.
			while( bchk )
			{
				if( cut.Length < 2 )
					break;

				ADDP_CODE key = GetCode( cut[0] );
				int Length = GetLength( cut[1] );
				// A field whose declared length runs past the data ends parsing; the fields read
				// before it are kept.
				if( Length > cut.Length - 2 )
					break;
				pf.Set( key, CutByte( cut, 2, Length ) );
				cut = CutByte( cut, 2 + Length );
			}
			return pf;
		}

        /// <summary>
        /// get command
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private ADDP_CMD GetCmd( byte[] data )
		{
			string val = "";
			// Concatenates the decimal value of each byte: 0x00 0xEE gives "0238", which parses to
			// 238, that is ADDP_DISCOVERY_REQ.
			for( int i = 0; i < data.Length; i++ )
				val += ( int )data[i];
			int ret = int.Parse(val);
			return ( ADDP_CMD ) ret;
		}

        /// <summary>
        /// get code , return enum type
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
		private ADDP_CODE GetCode( byte data )
		{
			// Any byte is accepted; values without a named member reach the default branch of Set
			// and are skipped.
			return ( ADDP_CODE ) data;
		}

		/// <summary>
		/// get length
		/// </summary>
		/// <param name="tmp"></param>
		/// <returns></returns>
		private int GetLength( byte tmp )
		{
			return (int)tmp;
		}

		/// <summary>
		/// string divider 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="sidx"></param>
		/// <returns></returns>
		private byte[] CutByte( byte[] data, int sidx )
		{
			// Copies from sidx to the end into a new array; sidx equal to data.Length gives an
			// empty array, which ends the loop in GetFormat.
			int length = data.Length - sidx;
			byte[] ret = new byte[length];
			int j = 0;
			for( int i = sidx; i < data.Length; i++ )
			{
				ret[j] = data[i];
				j++;
			}

			return ret;
		}

		/// <summary>
		/// length divider of string
		/// </summary>
		/// <param name="data"></param>
		/// <param name="sidx"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		private byte[] CutByte( byte[] data, int sidx, int length )
		{
			// sidx + length must stay within data, otherwise indexing throws; GetFormat checks
			// this before each call.
			byte[] ret = new byte[length];
			int j = 0;
			for( int i = sidx; i < sidx + length; i++ )
			{
				ret[j] = data[i];
				j++;
			}

			return ret;
		}

		#endregion
	}

	/// <summary>
	/// none blocking client socket
	/// this socket is working for callback function
	/// 
	/// instance url : http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpguide/html/cpcondataflowdiagram.asp
	/// </summary>
    public class CMAddpNonSyncSocket {
        /// <summary>
        /// ReceiveCallback fills this with one SocketData per datagram across all StartClient
        /// calls; GetList returns this same list, not a copy.
        /// </summary>
        private System.Collections.ArrayList List;

        public CMAddpNonSyncSocket() {
            List = new System.Collections.ArrayList();
        }

        public ArrayList GetList() {
            return List;
        }

        /// <summary>
        /// The three events turn the callback chain into sequential steps inside StartClient:
        /// connect, then send, then receive.
        /// </summary>
        private System.Threading.ManualResetEvent connectDone =
            new System.Threading.ManualResetEvent(false);

        private System.Threading.ManualResetEvent sendDone =
            new System.Threading.ManualResetEvent(false);

        private System.Threading.ManualResetEvent receiveDone =
            new System.Threading.ManualResetEvent(false);

        public void StartClient(string host, byte[] data, int lengths) {

            // The lock stops two StartClient calls on one instance from using the events at the
            // same time.
            lock (this) {
                try {
                    // The port is always 2362, and host must be an IP address literal, since
                    // IPAddress.Parse does no name lookup.
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(host), 2362);

                    Socket client = new Socket(AddressFamily.InterNetwork,
                        SocketType.Dgram, ProtocolType.Udp);

                    // For UDP, connecting only fixes the default remote endpoint, so Send needs no
                    // address and only that host's datagrams are received.
                    client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                    connectDone.WaitOne();

                    Send(client, data, lengths);
                    sendDone.WaitOne();

                    Receive(client);
                    // Waits at most one second for replies; datagrams that arrive in that time are
                    // added to List before the socket is shut down.
                    receiveDone.WaitOne(1000, false);

                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
                catch (Exception e) {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        private void ConnectCallback(IAsyncResult ar) {
            try {
                Socket client = (Socket)ar.AsyncState;

                client.EndConnect(ar);

                connectDone.Set();
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }

        private void Receive(Socket client) {
            try {
                StateObject state = new StateObject();
                state.workSocket = client;

                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }

        private void ReceiveCallback(IAsyncResult ar) {
            try {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                int bytesRead = client.EndReceive(ar);

                // A zero-byte result signals receiveDone and stops the chain; any datagram with
                // content re-arms the receive.
                if (bytesRead > 0) {
                    SocketData sd = new SocketData();
                    // RemoteEndPoint is the connected host, so ip holds that host's address for
                    // every entry.
                    sd.ip = ((IPEndPoint)client.RemoteEndPoint).Address.ToString();
                    byte[] received = new byte[bytesRead];
                    // The bytes are copied out because the next BeginReceive reuses state.buffer.
                    Array.Copy(state.buffer, received, bytesRead);
                    sd.data = received;
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(ReceiveCallback), state);
                    Console.WriteLine( Encoding.Default.GetString( state.buffer ) );
                    List.Add(sd);
                }
                else {
                    receiveDone.Set();
                }
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }

        private void Send(Socket client, byte[] SendDatas, int lengths) {
            // The datagram is made of the first lengths bytes of SendDatas.
            client.BeginSend(SendDatas, 0, lengths, 0, 
                new AsyncCallback(SendCallback), client);
        }

        private void SendCallback(IAsyncResult ar) {
            try {
                Socket client = (Socket)ar.AsyncState;

                int bytesSent = client.EndSend(ar);
                // sendDone is set only after EndSend returns; an exception from EndSend goes to
                // the catch instead.
                sendDone.Set();
            }
            catch (Exception e) {
                Console.WriteLine(e.ToString());
            }
        }


    }

    /// <summary>
    /// internal socket state
    /// </summary>
    internal class StateObject {
        public Socket workSocket = null;
        /// <summary>
        /// Each receive reads at most this many bytes into buffer.
        /// </summary>
        public const int BufferSize = 1024;
        public byte[] buffer = new byte[BufferSize];
        public StringBuilder sb = new StringBuilder();
    }

	/// <summary>
	/// socket data
	/// </summary>
	internal class SocketData
	{
		byte[] _data;
		public string ip;

		public SocketData()
		{
		}

		public byte[] data
		{
			get
			{
				// Returns a fresh copy on each read, so changing the result does not alter the
				// stored bytes; the setter keeps the caller's array itself.
				int length = _data.Length;

				// cut data
				byte[] ret = new byte[length];
				for( int i = 0; i < length; i++ )
				{
					ret[i] = _data[i];
				}

				return ret;
			}
			set
			{
				_data = value;
			}
		}
	}

	/// <summary>
	/// ADDP Command code
	/// </summary>
	public enum ADDP_CMD : byte
	{
		/// <summary>
		/// Each value is the command number carried in bytes 0–1 after the magic; MakeMessage
		/// writes it as one byte and GetCmd reads it back.
		/// </summary>
		ADDP_NULL = 0,
		ADDP_CONF_REQ,
		ADDP_CONF_REPLY,
		ADDP_SET_ADDR,
		ADDP_SET_ADDR_REPLY,
		ADDP_REBOOT,
		ADDP_REBOOT_REPLY,
		ADDP_SET_DHCP,
		ADDP_DHCP_REPLY,
		ADDP_SET_WL,
		ADDP_SET_WL_REPLY,
		ADDP_COUNTRY_LIST_REQ,
		ADDP_COUNTRY_LIST_REPLY,
		/// <summary>
		/// Equals 13, one past the last sequential command.
		/// </summary>
		ADDP_CMD_CNT,
		/// <summary>
		/// Used only to choose the body MakeMessage builds; that body carries command 1.
		/// </summary>
		ADDP_DISCOVERY_REQ = 0xee,
	}

	/// <summary>
	/// ADDP Message code
	/// </summary>
	public enum ADDP_CODE : byte
	{
		/// <summary>
		/// Each value is the code byte that starts a field in a payload, read by GetCode.
		/// </summary>
		ADDP_PAD = 0,
		ADDP_MAC,
		ADDP_IPADDR,
		ADDP_SUBMASK,
		ADDP_NAME,
		ADDP_DOMAIN,
		ADDP_HWTYPE,
		ADDP_HWREV,
		ADDP_FEPREV,
		ADDP_MSG,
		ADDP_RESULT,
		ADDP_GATEWAY,
		ADDP_ADVISORY,
		ADDP_HWNAME,
		ADDP_REALPORT,
		ADDP_DNS,
		ADDP_DHCP,
		ADDP_ERRCODE,
		ADDP_PORT_CNT,
		ADDP_SECURE_REALPORT,
		ADDP_VERSION,
		ADDP_VENDOR_GUID,
		ADDP_IF_TYPE,
		ADDP_CHALLENGE,
		ADDP_VENDOR_DATA,
		ADDP_WL_SSID = 0xe0,		//for wireless setting
		/// <summary>
		/// The wireless codes run on from 0xe0, so bytes 0x19–0xdf have no member and Set skips
		/// them.
		/// </summary>
		ADDP_WL_AUTO_SSID,
		ADDP_WL_TX_ENH_POWER,
		ADDP_WL_AUTH_MODE,
		ADDP_WL_ENC_MODE,
		ADDP_WL_ENC_KEY,
		ADDP_WL_CUR_COUNTRY,
		ADDP_WL_COUNTRY_LIST,
		ADDP_WL_ENC_KEY_ID,
		ADDP_PASSWORD = 0xff,		// not sent as a code: the device password MakeMessage puts into ADDP_REBOOT
	}

	/// <summary>
	/// RESULT_CODE ADDP Result Type
	/// </summary>
	internal enum RESULT_CODE : byte { 
		ADDP_NO_ERROR = 0,			/// ADDP operation successful
		ADDP_AUTH_FAIL,				/// Invalid username and/or password
		ADDP_UNIT_HAS_ADDR,			/// Unit IP address cannot be changed using DHCP or RARP
		ADDP_INVALID_VALUE,			/// Parameter value not valid for that particular code
		ADDP_INVALID_DATA,			/// Invalid payload data or data length
		ADDP_UNSUPPORTED_CMD,		/// Command not supported
		ADDP_DB_FAIL,				/// Database operation (setting value) failed
		/// <summary>
		/// Equals 7, one past the last result value.
		/// </summary>
		ADDP_MAX_ERRS
	};
}
