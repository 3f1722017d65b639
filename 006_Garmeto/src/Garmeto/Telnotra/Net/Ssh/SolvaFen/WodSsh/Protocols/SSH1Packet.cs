namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols
{
	using System;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;
	using Buffer = Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util.Buffer;

	/// <summary>
	/// Implements the SSH1 binary protocol on top of the generic <see cref="SSHPacket"/> class.
	/// </summary>
	internal class SSH1Packet : SSHPacket
	{
		/// <summary>
		/// The cipher used by the server for its communications.
		/// </summary>
		internal SSH1Cipher servercipher = null;

		/// <summary>
		/// The cipher used to send packets to the server.
		/// </summary>
		internal SSH1Cipher clientcipher = null;

		/// <summary>
		/// Creates a new empty packet for sending with the SSH1 protocol.
		/// </summary>
		public SSH1Packet() { Version = 1; }

		/// <summary>
		/// Creates a new initialized packet for recieving with the SSH1 protocol.
		/// </summary>
		/// <param name="buffer">The data to fill the buffer with.</param>
		public SSH1Packet(byte[] buffer)
			: base(buffer, buffer.Length) { Version = 1; }

		/// <summary>
		/// Creates a new initialized packet for recieving with the SSH1 protocol.
		/// </summary>
		/// <param name="buffer">The data to fill the buffer with.</param>
		/// <param name="len">The length of the data.</param>
		public SSH1Packet(byte[] buffer, int len)
			: base(buffer, len) { Version = 1; }

		/// <summary>
		/// Extracts the next packet from the given buffer. Returns false if the
		/// buffer does not yet hold a complete packet.
		/// </summary>
		/// <param name="inbuffer">The data buffer containing the incoming packet.</param>
		public override bool FromBuffer(Buffer inbuffer)
		{
			if (inbuffer.Length < 12)	// 4 + 8 bytes or over is minimum size of ssh1 packet
				return false;

			long length = 
				(long)BitTransform.Get32Bit(inbuffer.Copy(0, 4));
			if (length < 5 || length > 262144)
				throw new Exception("Bad packet length");
			int aLength = (int)((length + 8) & -8); // account for padding
			if (inbuffer.Length < 4 + aLength)
				return false;

			inbuffer.Consume(4);
			IncomingPacket.Clear();
			if (CipherActive)
			{
				byte[] cdata = inbuffer.GetBytes(aLength);
				byte[] data = new byte[aLength];
				servercipher.Decrypt(cdata, data);
				IncomingPacket.Append(ref data);
			}
			else
			{
				byte[] data = inbuffer.GetBytes(aLength);
				IncomingPacket.Append(ref data);
			}

			long ourCRC =
				CRC.CRC32(
							IncomingPacket.Copy(0, IncomingPacket.Length - 4));


			IncomingPacket.Consume(8 - ((int)length % 8));

			if (length != IncomingPacket.Length)
				throw new Exception("Invalid packet length");

			long respCRC =
				BitTransform.Get32Bit(
										IncomingPacket.Copy((int)length - 4, 4)
									);

			if (ourCRC != respCRC)
				throw new Exception("Corrupted check bytes on input");

			IncomingPacket.ConsumeEnd(4);
			return true;
		}

		/// <summary>
		/// Initialize the packet for transmittion.
		/// This initializes the packet with the type only. Other variables have
		/// to be added after calling this function.
		/// </summary>
		/// <param name="type">The command type of the packet.</param>
		public override void Start(int type)
		{
			int bufferlen = 9;
			byte[] newbuf = new byte[bufferlen];
			newbuf[bufferlen - 1] = (byte)type;

			OutgoingPacket.Clear();
			OutgoingPacket.Append(ref newbuf, 0, bufferlen);
		}

		/// <summary>
		/// This function will send the packet.
		/// </summary>
		public override byte[] Send()
		{
			byte[] tlength = new byte[8];
			int i, padlen;
			int aLength = OutgoingPacket.Length - 4;
			padlen = 8 - aLength % 8;

			if (CipherActive)
			{
				Random r = new Random();
				for (i = 0; i < padlen; i++)
					OutgoingPacket.buff[OutgoingPacket.start + 7 - i] = (byte)r.Next();
			}
			OutgoingPacket.Consume(8 - padlen);

			long tcrc = CRC.CRC32(OutgoingPacket.Copy());
			byte[] crc32 = BitTransform.Put32Bit(tcrc);
			OutgoingPacket.Append(ref crc32);
			tlength = BitTransform.Put32Bit((long)aLength);

			Buffer fulloutput = new Buffer();
			fulloutput.Append(ref tlength);
			fulloutput.start += tlength.Length;


			if (CipherActive)
			{
				byte[] data = OutgoingPacket.GetBytes(OutgoingPacket.Length);
				byte[] cdata = new byte[data.Length];
				clientcipher.Encrypt(data, cdata);

				fulloutput.Append(ref cdata);
			}
			else
			{
				byte[] dataout = OutgoingPacket.GetBytes(OutgoingPacket.Length);
				fulloutput.Append(ref dataout);
			}

			OutgoingPacket.Clear();
			return fulloutput.GetBuffer();
		}

		/// <summary>
		/// Sets up the cryptographic subsystem.
		/// </summary>
		/// <param name="Protocol">The protocol to be used for encryption (3DES, Blowfish, DES).</param>
		/// <param name="cskey">The session key.</param>
		/// <param name="iv">The initialization vector.</param>
		public override void SetCrypto(SSH.EncryptionMethods Protocol, byte[] cskey, byte[] iv)
		{
			switch (Protocol)
			{
				case SSH.EncryptionMethods.Blowfish:
					servercipher = new CipherBlowfish(cskey);
					clientcipher = new CipherBlowfish(cskey);
					break;
				case SSH.EncryptionMethods.TripleDes:
					servercipher = new CipherDes3(cskey);
					clientcipher = new CipherDes3(cskey);
					break;
				case SSH.EncryptionMethods.Des:
					servercipher = new CipherDes(cskey);
					clientcipher = new CipherDes(cskey);
					break;
				default:
					throw new Exception("Unsupported protocol selected");
			}
		}
	}
}
