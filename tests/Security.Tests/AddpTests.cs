/*
 * Checks CMAddpSocket at the byte level: MakeMessage output is compared with hand-built frames,
 * ParseMessage decodes a hand-built reply, and a loopback UDP responder answers a real send. Each
 * frame here is four fixed bytes, then two bytes that vary with the message, then a two-byte
 * payload length, then the payload. Reply payloads are entries of a code byte, a length byte and
 * that many value bytes.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CMAddp;
using Xunit;

namespace Security.Tests
{
	// CMAddp as the device menus use it: Probe, Get Parameters, Reboot (ADDP over UDP).
	public class AddpTests
	{
		static readonly byte[] Mac = { 0x00, 0x40, 0x9D, 0x12, 0x34, 0x56 };

		static byte[] Bytes(params int[] b)
		{
			return Array.ConvertAll(b, x => (byte)x);
		}

		static byte[] Concat(params byte[][] parts)
		{
			var ms = new System.IO.MemoryStream();
			foreach (byte[] p in parts)
				ms.Write(p, 0, p.Length);
			return ms.ToArray();
		}

		static PAYLOAD_FORMAT Device(string password)
		{
			var pf = new PAYLOAD_FORMAT();
			pf.Set(ADDP_CODE.ADDP_MAC, Mac);
			if (password != null)
				pf.Set(ADDP_CODE.ADDP_PASSWORD, Encoding.ASCII.GetBytes(password));
			return pf;
		}

		[Fact]
		public void Probe_BuildsDiscoveryRequestForAllDevices()
		{
			byte[] msg = new CMAddpSocket().MakeMessage(ADDP_CMD.ADDP_DISCOVERY_REQ, new PAYLOAD_FORMAT());
			// An empty PAYLOAD_FORMAT gives six 0xFF bytes where a MAC would go.
			Assert.Equal(Bytes(0x44, 0x49, 0x47, 0x49, 0, 1, 0, 6, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF), msg);
		}

		[Fact]
		public void GetParameters_BuildsConfigurationRequestForTheDevicesMac()
		{
			byte[] msg = new CMAddpSocket().MakeMessage(ADDP_CMD.ADDP_CONF_REQ, Device(null));
			Assert.Equal(Concat(Bytes(0x44, 0x49, 0x47, 0x49, 0, 1, 0, 6), Mac), msg);
		}

		[Fact]
		public void ConfigurationReply_IsDecodedIntoFields()
		{
			byte[] tlv = Concat(Bytes(0x01, 6), Mac, Bytes(0x02, 4, 127, 0, 0, 1), Bytes(0x04, 3), Encoding.ASCII.GetBytes("ts1"),
				Bytes(0x0E, 4, 0x00, 0x00, 0x03, 0x03), Bytes(0x12, 1, 16));
			byte[] reply = Concat(Bytes(0x44, 0x49, 0x47, 0x49, 0, 2, 0, tlv.Length), tlv);

			PAYLOAD_FORMAT pf = new CMAddpSocket().ParseMessage(reply);

			Assert.Equal("00-40-9D-12-34-56", pf.Get(ADDP_CODE.ADDP_MAC));
			Assert.Equal("127.0.0.1", pf.Get(ADDP_CODE.ADDP_IPADDR));
			Assert.Equal("ts1", pf.Get(ADDP_CODE.ADDP_NAME));
			// The four value bytes read big-endian: 0x0303 is 3 × 256 + 3 = 771.
			Assert.Equal("771", pf.Get(ADDP_CODE.ADDP_REALPORT));
			Assert.Equal("16", pf.Get(ADDP_CODE.ADDP_PORT_CNT));
		}

		[Fact]
		public void Reboot_SendsMacAndPassword_AndReadsAuthenticationFailed()
		{
			using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				byte[] request = null;
				var thread = new Thread(() =>
				{
					var from = new IPEndPoint(IPAddress.Any, 0);
					request = responder.Receive(ref from);
					byte[] tlv = Concat(Bytes(0x0A, 1, 1, 0x09, 21), Encoding.ASCII.GetBytes("Authentication failed"), Bytes(0x01, 6), Mac);
					byte[] reply = Concat(Bytes(0x44, 0x49, 0x47, 0x49, 0, 6, 0, tlv.Length), tlv);
					responder.Send(reply, reply.Length, from);
				});
				// As a background thread it cannot keep the test process alive if Receive never
				// returns.
				thread.IsBackground = true;
				thread.Start();

				IPEndPoint saved = CMAddpSocket.Destination;
				// Destination is static, so it is saved here and restored in finally for later
				// tests.
				CMAddpSocket.Destination = (IPEndPoint)responder.Client.LocalEndPoint;
				var socket = new CMAddpSocket();
				try
				{
					socket.SendMessage(socket.MakeMessage(ADDP_CMD.ADDP_REBOOT, Device("dbps")));
					// Payload fills in when the reply arrives, so this polls up to 50 × 100 ms = 5
					// s while the result is still empty.
					for (int i = 0; i < 50 && socket.Payload.Get(ADDP_CODE.ADDP_RESULT) == ""; i++)
						Thread.Sleep(100);
				}
				finally
				{
					socket.Close();
					CMAddpSocket.Destination = saved;
				}

				// Length 11 is the 6 MAC bytes, one password length byte and the 4 password bytes;
				// this request payload has no code bytes.
				Assert.Equal(Concat(Bytes(0x44, 0x49, 0x47, 0x49, 0, 5, 0, 11), Mac, Bytes(4), Encoding.ASCII.GetBytes("dbps")), request);
				Assert.Equal("1", socket.Payload.Get(ADDP_CODE.ADDP_RESULT));
				Assert.Equal("Authentication failed", socket.Payload.Get(ADDP_CODE.ADDP_MSG));
			}
		}
	}
}
