/*
 * Frames, encrypts and authenticates SSH version 2 binary packets for one connection, and picks
 * the algorithms it uses. FromBuffer pulls one server packet at a time out of an input buffer into
 * IncomingPacket, decrypting and MAC-checking it with the server-to-client cipher and MAC. Start
 * and Send build a client packet in OutgoingPacket, then pad it, MAC it and encrypt it with the
 * client-to-server pair. Each direction keeps its own sequence number, which feeds the MAC and
 * advances once per packet. ChooseCrypto reads the server's algorithm lists and fills the key
 * exchange object and the pending cipher and MAC fields.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols
{
	using System;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;

	class SSH2Packet : SSHPacket   //encryption
	{
		// Mac Globals for current and new keys.
		internal SSH2Mac m_SCmac;	// Server->client.
		internal SSH2Mac m_CSmac;	// Client->server.

		// Crytpto Globals for current and new keys.
		internal SSH2Cipher m_SCcipher;	// Server->client
		internal SSH2Cipher m_CScipher;	// Client->server
		/// <summary>
		/// ChooseCrypto fills these pending fields, but FromBuffer and Send read only the current
		/// pairs above, never these.
		/// </summary>
		internal SSH2Mac m_newSCmac;	// Server->client
		internal SSH2Mac m_newCSmac;	// Client->server
		internal SSH2Cipher m_newSCcipher;	// Server->client
		internal SSH2Cipher m_newCScipher;	// Client->server
    
		internal SSH2Kex m_KEX;	   // SSH2 key exchange algorithm object
		/// <summary>
		/// ChooseCrypto sets this when the server's key exchange list names group14; false means
		/// only group1 was found.
		/// </summary>
		internal bool m_Group14;   // diffie-hellman-group14-sha1 chosen over group1
		
		// Packet sequence numbers.
		int m_InSeqnr;
		/// <summary>
		/// Both counters start at zero and advance once per packet, whether or not a cipher is
		/// active, so they must keep step with the peer's counts for the MAC comparison to match.
		/// </summary>
		int m_OutSeqnr;

		/// <summary>
		/// This stays nonzero between calls while a packet whose first block has been read is still
		/// incomplete. FromBuffer then skips reading the header again, because that block already
		/// sits in IncomingPacket.
		/// </summary>
		long packet_length;
		
		public SSH2Packet()
		{
			Version = 2;
		}

		public SSH2Packet(byte[] buffer)
			: base(buffer, buffer.Length)
		{
			Version = 2;
		}

		public SSH2Packet(byte[] buffer, int len ) : base(buffer, len)
		{
			Version = 2;
		}


		/// <summary>
		/// Returns false when inbuffer lacks the rest of a packet, keeping its state for a later
		/// call. Returns true once a whole packet is read, checked and stripped of its padding. A
		/// bad length, MAC or padding throws.
		/// </summary>
		public override bool FromBuffer(Buffer inbuffer)
		{
			// Choose which keys to work on.  The length of the mac ultimately
			// decides how much we can start consuming the byte stream due
			// to an encrypted packet_length field.
			int d = m_SCmac != null ? m_SCmac.KeyLen : 0;
			int e = m_SCcipher != null ? m_SCcipher.BlockSize : 8;
			
			if(packet_length == 0)   // First pass with this packet.
			{
				// The length field sits in the first block, so nothing is read until a full block
				// is available.
				if(inbuffer.Length < e)
				{
					return false;
				}

				IncomingPacket.Clear();
				if(CipherActive)
				{
					// Extract the first block size and get at the length.
					try
					{
						// Only the first block is decrypted here, which is enough to learn the
						// length. It is kept in IncomingPacket so the rest can be appended after
						// it.
						byte[] tempinarray = inbuffer.GetBytes(e);
						byte[] tempoutarray= new byte[e];
						m_SCcipher.Decrypt(tempinarray, tempoutarray);
						IncomingPacket.Append(ref tempoutarray);
						
						packet_length = BitTransform.Get32Bit(tempoutarray);
					}

					catch(Exception e2)
					{
						throw e2;
					}

				}
				else
				{
					byte[] tempinarray = inbuffer.GetBytes(e);
					IncomingPacket.Append(ref tempinarray);
					packet_length = IncomingPacket.GetInt();
				}
				
				// Rejects a length too short for the padding byte plus 4 bytes of minimum padding,
				// a packet shorter than the block already read, and anything above 262144.
				if(packet_length < 5 || packet_length + 4 < e || packet_length > 262144)
					throw new Exception("Bad packet length");
			}
			

			// Have we read in a complete packet?  The wildcard 4 is a result of
			// excluding the packet length.
			long bytestoconsume = (uint)(4 + packet_length - e);
	
			// bytestoconsume is what remains after the first block. With 16-byte blocks and
			// packet_length 44 the packet is 48 bytes: 16 are already read and 32 are still to
			// come. A MAC adds d more bytes, and nothing is taken until all of them are present.
			if(inbuffer.Length < bytestoconsume + (CipherActive ? d : 0))
			{
				return false;
			}

			// If we are here, we have a complete packet, continue processing.
			if(CipherActive)
			{
				// When the whole packet fit in the first block there is nothing more to decrypt.
				if(bytestoconsume > 0)
				{
					byte[] tempinarray = null;
					byte[] tempoutarray = null;

					try
					{
						tempinarray = inbuffer.GetBytes((int)bytestoconsume);
						tempoutarray= new byte[bytestoconsume];
						m_SCcipher.Decrypt(tempinarray,tempoutarray);
					}

					catch(Exception e2)
					{
						throw e2;
					}

					try
					{
						IncomingPacket.Append(ref tempoutarray);
					}

					catch(Exception e2)
					{
						throw e2;
					}
				}
			}
			else
			{
				byte[] tempinarray = inbuffer.GetBytes((int)bytestoconsume);
				IncomingPacket.Append(ref tempinarray);
			}



			if(m_SCmac != null && m_SCmac.KeyLen > 0 && CipherActive)
			{
				// The MAC covers the incoming sequence number and the whole decrypted packet,
				// length field included. The received bytes are compared one by one, and any
				// mismatch throws.
				byte[] hash = m_SCmac.Compute(m_InSeqnr, IncomingPacket.Copy());
				if(hash == null)
					return false;

				byte[] hcheck = inbuffer.GetBytes(hash.Length);
				for(int p = 0; p < hcheck.Length; p++)
				{
					if(hcheck[p] != hash[p])
						throw new Exception("Corrupted MAC on input.");
				}
				
				// The length field is dropped from IncomingPacket only after the MAC check,
				// because the MAC input includes it.
				IncomingPacket.Consume(4);
			}

			// We have a full good decrypted packet.
			m_InSeqnr++;

			// Next comes the padding-length byte. Padding under 4 bytes throws; otherwise that
			// many bytes are cut from the end.
			byte padlen = IncomingPacket.GetByte();

			if(padlen < 4)
				throw new Exception("Corrupted padlen on input");

			IncomingPacket.ConsumeEnd(padlen);
			// Resetting to zero makes the next call start on a new packet.
			packet_length = 0;
			return true;
		}

		
		/// <summary>
		/// Reserves a 6-byte header and puts the message type in its sixth byte; the payload is
		/// appended after it. The first 4 bytes hold the length and the fifth the padding length,
		/// both filled in later by Send, so Start must precede Send for each packet.
		/// </summary>
		public override void Start(int type)
		{
			int size = 6;


			// Take care that payload is written from the sixth byte offset.

			byte[] temparray = new byte[size];
			temparray[size-1] = (byte)type;
			OutgoingPacket.Clear();
			// Add with no extra char[0] element.
			OutgoingPacket.Append(ref temparray, 0, size);
		}
		
		/// <summary>
		/// Completes the packet built since Start and returns the bytes to write. It pads the
		/// packet, fills in the header, computes the MAC over the plaintext, encrypts the packet
		/// and appends the MAC unencrypted. OutgoingPacket is cleared afterwards.
		/// </summary>
		public override byte[] Send()
		{	
			// This function will prepare the output packet for sending.
			// The foremost objective is to produce a good encrypted
			// packet and a good mac if needed.
			byte type;
			byte[] mac = null;
			byte padlen;
			byte[] padding;
			uint length = 0;

			int c2sbsize = m_CScipher != null && CipherActive ? m_CScipher.BlockSize : 8;

			// Get packet type in the 6th slot.
			type = OutgoingPacket.Copy(5, 1)[0];
      
			int templen = OutgoingPacket.Length;
			// Padding brings the whole packet, length field included, to a multiple of the block
			// size with at least 4 padding bytes. With 8-byte blocks and 30 bytes so far, 30 % 8 =
			// 6 gives 2, which is raised to 10, for 40 bytes in all.
			padlen = (byte)(c2sbsize - templen % c2sbsize);
			if(padlen < 4)
				padlen += (byte)c2sbsize;

			padding = new byte[padlen];
			// In every other case the padding stays as the zero bytes of the new array.
			if(CipherActive || type == (byte)SSH2.Constants.SSH_MSG_NEWKEYS)
			{
				// Random padding once encryption is active and for the newkeys message.
				using(System.Security.Cryptography.RandomNumberGenerator r = System.Security.Cryptography.RandomNumberGenerator.Create())
					r.GetBytes(padding);
			}
		  
			OutgoingPacket.Append(ref padding);

			// The length field counts everything after itself: the padding-length byte, the
			// payload and the padding.
			length = (uint)(OutgoingPacket.Length - 4);
			// Fill in the packet_length field.
			Array.Copy(BitTransform.Put32Bit(length), 0, OutgoingPacket.buff, OutgoingPacket.start, 4);

			// Fill in the padding length byte.
			OutgoingPacket.buff[OutgoingPacket.start + 4] = (byte)(padlen & 0xff);
					 

			if(m_CSmac != null && m_CSmac.KeyLen > 0 && CipherActive)
			{
				// The MAC is computed before encryption, over the plaintext packet and the
				// outgoing sequence number.
				mac = m_CSmac.Compute(m_OutSeqnr, OutgoingPacket.Copy());
			}
			
			// Encryption occurs here.  The cipher.encrypt function takes a seperate input and output
			// buffer.
			Buffer comPacket = new Buffer();

			if(CipherActive)
			{
				byte[] packettemp = OutgoingPacket.GetBytes(OutgoingPacket.Length);
				byte[] encryptemp = new byte[packettemp.Length];
				m_CScipher.Encrypt(packettemp,encryptemp);
				comPacket.Append(ref encryptemp);
			}
			else
			{
				byte[] packettemp = OutgoingPacket.GetBytes(OutgoingPacket.Length);
				comPacket.Append(ref packettemp);
			}

			
			// Mac occurs here.
			if(m_CSmac != null && m_CSmac.KeyLen > 0 && CipherActive)
			{
				comPacket.Append(ref mac,0,mac.Length);
			}

			// The counter advances even when no cipher or MAC is active, so it counts every packet
			// sent.
			m_OutSeqnr++;

			OutgoingPacket.Clear();
			return comPacket.GetBuffer();
		}

		// Worthless...
		public override void SetCrypto(SSH.EncryptionMethods prot, byte[] cskey, byte[] iv)
		{}

		// Parses the algorithm lists sent by the server and chooses
		// the key exchange, ciphers and macs used during this exchange.
		public void ChooseCrypto(byte[] data)
		{
			Buffer sb = new Buffer(ref data);
			// Skips 16 bytes ahead of the name-lists. The lists are then read in order: key
			// exchange, host key, client-to-server cipher, server-to-client cipher,
			// client-to-server MAC, server-to-client MAC.
			sb.Consume(16);
			// Wrapping the list in commas lets a search for a comma-enclosed name match only a
			// whole entry, including the first and last ones.
			string kexList = "," + sb.GetString() + ",";
			string hostkeyList; // not used in the Key Exchange process.
	    
			// diffie-hellman-group14-sha1 is preferred; diffie-hellman-group1-sha1 is the fallback.
			m_Group14 = kexList.IndexOf(",diffie-hellman-group14-sha1,") != -1;
			if(!m_Group14 && kexList.IndexOf(",diffie-hellman-group1-sha1,") == -1)
				throw new Exception("Could not negotiate diffie-hellman-group14-sha1 or diffie-hellman-group1-sha1.");


			hostkeyList = "," + sb.GetString() + ",";
			// The client's order decides here: ssh-rsa wins whenever the server lists it, wherever
			// it sits in the list.
			if(hostkeyList.IndexOf(",ssh-rsa,") != -1)
				m_KEX = new SSH2KexRSA();
			else 
				if(hostkeyList.IndexOf(",ssh-dss,") != -1)
					m_KEX = new SSH2KexDSA();
				else
					throw new Exception("Could not negotiate key exchange algorithm.");


			// The parse scheme is as follows.  The client parses the public cryptography
			// algoritms to see which the server requires.  Client references the list
			// for commonality.  This function enforces encryption strength within client.

			string cipherList = "," + sb.GetString() + ",";

			// Cipher choice walks a fixed order and takes the first name the server lists that
			// EncryptionMethod allows, then narrows EncryptionMethod to that choice. For example,
			// with Aes and a list offering only aes256-cbc, the first two tests fail and Aes256 is
			// chosen.
			if(cipherList.IndexOf(",aes128-cbc,") != -1
				&& (EncryptionMethod == SSH.EncryptionMethods.Aes 
				|| EncryptionMethod == SSH.EncryptionMethods.Aes128
				|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
			{
				m_newCScipher = new CipherAes128();
				EncryptionMethod = SSH.EncryptionMethods.Aes128;
			}
			else
				if(cipherList.IndexOf(",aes192-cbc,") != -1
					&& (EncryptionMethod == SSH.EncryptionMethods.Aes192
					|| EncryptionMethod == SSH.EncryptionMethods.Aes
					|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
				{
					m_newCScipher = new CipherAes192();
					EncryptionMethod = SSH.EncryptionMethods.Aes192;
				}
				else
					if(cipherList.IndexOf(",aes256-cbc,") != -1
						&& (EncryptionMethod == SSH.EncryptionMethods.Aes256 
						|| EncryptionMethod == SSH.EncryptionMethods.Aes
						|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
					{
						m_newCScipher = new CipherAes256();
						EncryptionMethod = SSH.EncryptionMethods.Aes256;
					}
					else
						if(cipherList.IndexOf(",rijndael128-cbc,") != -1
							&& (EncryptionMethod == SSH.EncryptionMethods.Aes128 
							|| EncryptionMethod == SSH.EncryptionMethods.Aes
							|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
						{
							m_newCScipher = new CipherAes128();
							EncryptionMethod = SSH.EncryptionMethods.Aes128;
						}
						else
							if(cipherList.IndexOf(",rijndael192-cbc,") != -1
								&& (EncryptionMethod == SSH.EncryptionMethods.Aes192 
								|| EncryptionMethod == SSH.EncryptionMethods.Aes
								|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
							{
								m_newCScipher = new CipherAes192();
								EncryptionMethod = SSH.EncryptionMethods.Aes192;
							}
							else
								if(cipherList.IndexOf(",rijndael256-cbc,") != -1
									&& (EncryptionMethod == SSH.EncryptionMethods.Aes256
									|| EncryptionMethod == SSH.EncryptionMethods.Aes
									|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
								{
									m_newCScipher = new CipherAes256();
									EncryptionMethod = SSH.EncryptionMethods.Aes256;
								}
								else
									if(cipherList.IndexOf(",rijndael-cbc@lysator.liu.se,") != -1
										&& (EncryptionMethod == SSH.EncryptionMethods.Aes256
										|| EncryptionMethod == SSH.EncryptionMethods.Aes
										|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
									{
										m_newCScipher = new CipherAes256();
										EncryptionMethod = SSH.EncryptionMethods.Aes256;
									}
									else
										if(cipherList.IndexOf(",3des-cbc,") != -1
											&& (EncryptionMethod == SSH.EncryptionMethods.TripleDes
											|| EncryptionMethod == SSH.EncryptionMethods.Des
											|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
										{
											m_newCScipher = new CipherDes3_2();
											EncryptionMethod = SSH.EncryptionMethods.TripleDes;
										}
										else
											if(cipherList.IndexOf(",blowfish-cbc,") != -1
												&& (EncryptionMethod == SSH.EncryptionMethods.Blowfish 
												|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
											{
												m_newCScipher = new CipherBlowfish2();
												EncryptionMethod = SSH.EncryptionMethods.Blowfish;
											}
											else
												if(cipherList.IndexOf(",none,") != -1 && EncryptionMethod == SSH.EncryptionMethods.None)
												{
													m_newCScipher = new SSH2Cipher();
													EncryptionMethod = SSH.EncryptionMethods.None;
												}
												else
													throw new Exception("Could not negotiate encryption algorithm");

			// Because EncryptionMethod was narrowed above, this direction can only pick the same
			// family. After Aes128 only the aes128-cbc or rijndael128-cbc test can pass, and no
			// match throws.
			cipherList = "," + sb.GetString() + ",";
			if(cipherList.IndexOf(",aes128-cbc,") != -1
				&& (EncryptionMethod == SSH.EncryptionMethods.Aes128 
				|| EncryptionMethod == SSH.EncryptionMethods.Aes
				|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
			{
				m_newSCcipher = new CipherAes128();
				EncryptionMethod = SSH.EncryptionMethods.Aes128;
			}
			else
				if(cipherList.IndexOf(",aes192-cbc,") != -1
					&& (EncryptionMethod == SSH.EncryptionMethods.Aes192 
					|| EncryptionMethod == SSH.EncryptionMethods.Aes
					|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
				{
					m_newSCcipher = new CipherAes192();
					EncryptionMethod = SSH.EncryptionMethods.Aes192;
				}
				else
					if(cipherList.IndexOf(",aes256-cbc,") != -1
						&& (EncryptionMethod == SSH.EncryptionMethods.Aes256
						|| EncryptionMethod == SSH.EncryptionMethods.Aes
						|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
					{
						m_newSCcipher = new CipherAes256();
						EncryptionMethod = SSH.EncryptionMethods.Aes256;
					}
					else
						if(cipherList.IndexOf(",rijndael128-cbc,") != -1
							&& (EncryptionMethod == SSH.EncryptionMethods.Aes128 
							|| EncryptionMethod == SSH.EncryptionMethods.Aes
							|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
						{
							m_newSCcipher = new CipherAes128();
							EncryptionMethod = SSH.EncryptionMethods.Aes128;
						}
						else
							if(cipherList.IndexOf(",rijndael192-cbc,") != -1
								&& (EncryptionMethod == SSH.EncryptionMethods.Aes192 
								|| EncryptionMethod == SSH.EncryptionMethods.Aes
								|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
							{
								m_newSCcipher = new CipherAes192();
								EncryptionMethod = SSH.EncryptionMethods.Aes192;
							}
							else
								if(cipherList.IndexOf(",rijndael256-cbc,") != -1
									&& (EncryptionMethod == SSH.EncryptionMethods.Aes256
									|| EncryptionMethod == SSH.EncryptionMethods.Aes
									|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
								{
									m_newSCcipher = new CipherAes256();
									EncryptionMethod = SSH.EncryptionMethods.Aes256;
								}
								else
									if(cipherList.IndexOf(",rijndael-cbc@lysator.liu.se,") != -1
										&& (EncryptionMethod == SSH.EncryptionMethods.Aes256
										|| EncryptionMethod == SSH.EncryptionMethods.Aes
										|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
									{
										m_newSCcipher = new CipherAes256();
										EncryptionMethod = SSH.EncryptionMethods.Aes256;
									}
									else
										if(cipherList.IndexOf(",3des-cbc,") != -1
											&& (EncryptionMethod == SSH.EncryptionMethods.TripleDes
											|| EncryptionMethod == SSH.EncryptionMethods.Des
											|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
										{
											m_newSCcipher = new CipherDes3_2();
											EncryptionMethod = SSH.EncryptionMethods.TripleDes;
										}
										else
											if(cipherList.IndexOf(",blowfish-cbc,") != -1
												&& (EncryptionMethod == SSH.EncryptionMethods.Blowfish 
												|| EncryptionMethod == SSH.EncryptionMethods.Cryptography))
											{
												m_newSCcipher = new CipherBlowfish2();
												EncryptionMethod = SSH.EncryptionMethods.Blowfish;
											}
											else
												if(cipherList.IndexOf(",none,") != -1 && EncryptionMethod == SSH.EncryptionMethods.None)
												{
													m_newSCcipher = new SSH2Cipher();
													EncryptionMethod = SSH.EncryptionMethods.None;
												}
												else
													throw new Exception("Could not negotiate encryption algorithm");
			
			// Negotiate macs.
			cipherList = "," + sb.GetString() + ",";

		
			// hmac-sha1 is preferred over hmac-md5. When m_HmacBug is set, its key length is cut
			// to 16.
			if(cipherList.IndexOf(",hmac-sha1,") != -1)
			{
				m_newCSmac = new MacSHA1();
				// See if we don't have real hmacsha1 support...
				if(m_HmacBug)
				{
					m_newCSmac.KeyLen = 16;
				}
			}
			else
				if(cipherList.IndexOf(",hmac-md5,") != -1)
					m_newCSmac = new MacMD5();
				else
					throw new Exception("Could not negotiate mac algorithm");
	    	
		
			cipherList = "," + sb.GetString() + ",";		
			if(cipherList.IndexOf(",hmac-sha1,") != -1)
			{
				// For this server-to-client MAC, KeyLen is also the byte count FromBuffer waits
				// for after each packet.
				m_newSCmac = new MacSHA1();
				// See if we don't have real hmacsha1 support...
				if(m_HmacBug)
				{
					m_newSCmac.KeyLen = 16;
				}
			}
			else
				if(cipherList.IndexOf(",hmac-md5,") != -1)
					m_newSCmac = new MacMD5();
				else
					throw new Exception("Could not negotiate mac algorithm");
		}
	}
}
