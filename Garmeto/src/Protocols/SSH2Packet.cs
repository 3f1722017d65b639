/*
 * Frames, pads, encrypts and authenticates SSH version 2 binary packets, and picks algorithms from
 * a list of offered names. Send turns the payload built after Start into a length-prefixed, padded
 * packet, encrypted with m_CScipher when CipherActive and followed by an m_CSmac tag. FromBuffer
 * does the reverse with m_SCcipher and m_SCmac, and uses packet_length to rebuild a packet that
 * arrives over several calls. Each direction keeps its own sequence number, which feeds the MAC
 * and advances once per packet. ChooseCrypto only fills m_KEX, m_Group14 and the m_new fields,
 * while the ciphers and MACs in use are the other four fields.
 */
using Garmeto.Math;
using Garmeto.Security.Cryptography;
using Garmeto.Util;
using System;
using Buffer=Garmeto.Util.Buffer;
namespace Garmeto.Protocols
{
	internal class SSH2Packet : SSHPacket
	{
		/// <summary>
		/// Only FromBuffer uses the SC pair, to decrypt and check incoming data, and only Send uses
		/// the CS pair, for outgoing data. A null cipher makes both fall back to an 8-byte block
		/// size, and a null MAC skips the tag.
		/// </summary>
		internal SSH2Mac m_SCmac;
		internal SSH2Mac m_CSmac;
		internal SSH2Cipher m_SCcipher;
		internal SSH2Cipher m_CScipher;
		/// <summary>
		/// ChooseCrypto sets these four fields, and FromBuffer and Send never read them.
		/// </summary>
		internal SSH2Mac m_newSCmac=null;
		internal SSH2Mac m_newCSmac=null;
		internal SSH2Cipher m_newSCcipher=null;
		internal SSH2Cipher m_newCScipher=null;
		/// <summary>
		/// ChooseCrypto sets this to an RSA or a DSA key exchange object, depending on which host
		/// key name the offered list contains.
		/// </summary>
		internal SSH2Kex m_KEX;
		/// <summary>
		/// True when the first name-list contains diffie-hellman-group14-sha1, which ChooseCrypto
		/// prefers over group1.
		/// </summary>
		internal bool m_Group14;

		/// <summary>
		/// Counters for each direction that are passed to the MAC. Every packet read or sent
		/// increments its counter, whether or not a MAC is active.
		/// </summary>
		private int m_InSeqnr=0;
		private int m_OutSeqnr=0;
		/// <summary>
		/// Length field of the packet being read. A value of 0 means no header has been read yet.
		/// Any other value means the first block has already been taken from the input, and the
		/// next call resumes with the rest.
		/// </summary>
		private Int64 packet_length=0;

		public SSH2Packet():base()
		{
			Version=2;
		}

		public SSH2Packet(byte []buffer):base(buffer,buffer.Length)
		{
			Version=2;
		}

		public SSH2Packet(byte []buffer,int len):base(buffer,len)
		{
			Version=2;
		}

		/// <summary>
		/// Returns false when inbuffer does not yet hold the next needed part. Returns true once a
		/// whole packet is read, leaving only its payload in IncomingPacket. Reading happens in two
		/// stages, first the opening block and then the rest plus the MAC. A bad length, MAC or
		/// padding throws.
		/// </summary>
		public override bool FromBuffer(Buffer inbuffer)
		{
			Int64 PaddingLength;
			Int64 PayloadLen;
			byte [] mymac;
			int mlen=(m_SCmac!=null)?(m_SCmac.KeyLen):0;
			// The first read is one cipher block, or 8 bytes with no cipher, so that the length
			// field can be decoded before the size of the rest is known.
			int blklen=(m_SCcipher!=null)?(m_SCcipher.BlockSize):8;
			if (packet_length==0)
			{
				if (inbuffer.Length<blklen)
				{
					return false;
				}
				IncomingPacket.Clear();
				// When encrypted, the decrypted length bytes stay in IncomingPacket so the MAC
				// below covers them. When not encrypted, GetInt reads them off at once.
				if (CipherActive)
				{
					try
					{
						byte [] encdata=inbuffer.GetBytes(blklen);
						byte [] decdata=new byte[blklen];
						m_SCcipher.Decrypt(encdata,decdata);
						IncomingPacket.Append(ref decdata);
						packet_length=BitTransform.Get32Bit(decdata);
						encdata=null;
						decdata=null;
					}
					catch(Exception e)
					{
						throw e;
					}
				}
				else
				{
					byte [] encdata=inbuffer.GetBytes(blklen);
					IncomingPacket.Append(ref encdata);
					encdata=null;
					packet_length=IncomingPacket.GetInt();
				}
				// Accepts only lengths from 5 to 262144 where the whole packet, length field
				// included, covers at least the block already read.
				if (packet_length<5 || packet_length+4<blklen || packet_length>262144)
				{
					throw new Exception("Bad packet length");
				}
			}
			// Bytes still to read after the first block. With blklen 16 and packet_length 28, the
			// packet is 32 bytes, so 16 remain. With packet_length 12, the total is exactly one
			// block, so 0 remain and no decryption is done.
			PayloadLen=(UInt32)(0+4+packet_length-blklen);
			// If the rest, plus mlen tag bytes when encrypted, has not arrived, the method returns
			// and keeps packet_length. The next call then continues here instead of rereading a
			// header.
			if (inbuffer.Length<PayloadLen+((CipherActive==true)?(mlen):0))
			{
				return false;
			}
			if (CipherActive)
			{
				if (PayloadLen>0)
				{
					byte [] decdata=null;
					try
					{
						byte [] encdata=inbuffer.GetBytes((int)PayloadLen);
						decdata=new byte[PayloadLen];
						m_SCcipher.Decrypt(encdata,decdata);
						encdata=null;
					}
					catch(Exception e)
					{
						throw e;
					}
					try
					{
						IncomingPacket.Append(ref decdata);
					}
					catch(Exception e)
					{
						throw e;
					}
					decdata=null;
				}
			}
			else
			{
				byte [] buf=inbuffer.GetBytes((int)PayloadLen);
				IncomingPacket.Append(ref buf);
				buf=null;
			}

			// The MAC is computed over the sequence number and the whole decrypted packet, length
			// field included. It is then compared byte by byte with the tag that follows the
			// ciphertext in inbuffer.
			if (m_SCmac!=null && m_SCmac.KeyLen>0 && CipherActive==true)
			{
				//mac stuff
				mymac=m_SCmac.Compute(m_InSeqnr,IncomingPacket.Copy());
				if (mymac==null)
				{
					return false;
				}
				byte []rmac=inbuffer.GetBytes(mymac.Length);
				for (int p=0;p<rmac.Length;p++)
				{
					if (rmac[p]!=mymac[p])
					{
						throw new Exception("Corrupted MAC on input.");
					}
				}
				// Drops the length field that was kept for the MAC, so in both paths the next byte
				// read is the padding length.
				IncomingPacket.Consume(4);
			}
			m_InSeqnr++;
			// The padding-length byte must be at least 4. That many bytes are cut from the end,
			// leaving just the payload.
			PaddingLength=IncomingPacket.GetByte();
			if (PaddingLength<4)
			{
				throw new Exception("Corrupted padlen on input");
			}
			IncomingPacket.ConsumeEnd((int)PaddingLength);
			// Reset so the next call starts a new packet.
			packet_length=0;
			return true;
		}
		/// <summary>
		/// Reserves 4 bytes for the packet length and 1 for the padding length, both zero until
		/// Send fills them, and puts the message type at offset 5. Callers then append the payload.
		/// </summary>
		public override void Start(int type)
		{
			byte [] buf;
			int len=6;
			buf=new byte[6];
			buf[len-1]=(byte)(type);
			OutgoingPacket.Clear();
			OutgoingPacket.Append(ref buf,0,len);
		}

		/// <summary>
		/// Completes the packet begun by Start and returns the bytes to write. It fills the length
		/// and padding fields, appends the padding, encrypts the whole packet when CipherActive,
		/// then appends the tag. Because OutgoingPacket is cleared afterwards, Start must be called
		/// before each Send.
		/// </summary>
		public override byte [] Send()
		{
			int t;
			byte [] mymac=null;
			byte paddinglen;
			byte [] padding;
			UInt32 packet_len=0;
			int blocksize=((m_CScipher!=null) && (CipherActive==true))?(m_CScipher.BlockSize):8;
			// Reads back the message type that Start wrote at offset 5.
			t=OutgoingPacket.Copy(5,1)[0];
			int len=OutgoingPacket.Length;
			// Padding makes the total, length field included, a multiple of the block size, with
			// at least 4 padding bytes. With blocksize 16 and 22 bytes, 16-6 gives 10. With
			// blocksize 8 and 29 bytes, 8-5 gives 3, which is raised to 11 for 40 bytes in all.
			paddinglen=(byte)(blocksize-(len%blocksize));
			if (paddinglen<4)
			{
				paddinglen+=(byte)blocksize;
			}
			padding=new byte[paddinglen];
			// Padding is random when encrypting or for message type 21, and otherwise stays
			// zero-filled.
			if ((CipherActive) || (t==21))
			{
				System.Security.Cryptography.RandomNumberGenerator r=System.Security.Cryptography.RandomNumberGenerator.Create();
				r.GetBytes(padding);
			}
			OutgoingPacket.Append(ref padding);

			// The length field does not count itself, so a 40-byte packet stores 36.
			packet_len=(UInt32)(OutgoingPacket.Length - 4);
			System.Array.Copy(BitTransform.Put32Bit(packet_len),0,OutgoingPacket.buff,OutgoingPacket.start,4);
			OutgoingPacket.buff[OutgoingPacket.start+4]=(byte)(paddinglen & 0xff);

			// The tag covers the sequence number and the unencrypted packet, so it must be
			// computed before OutgoingPacket is drained and encrypted.
			if (m_CSmac!=null && m_CSmac.KeyLen>0 && CipherActive==true)
			{
				mymac=m_CSmac.Compute(m_OutSeqnr,OutgoingPacket.Copy());
			}
			Buffer retbuf=new Buffer();
			if (CipherActive)
			{
				byte [] buf=OutgoingPacket.GetBytes(OutgoingPacket.Length);
				byte [] encbuf=new byte[buf.Length];
				m_CScipher.Encrypt(buf,encbuf);
				retbuf.Append(ref encbuf);
			}
			else
			{
				byte [] buf=OutgoingPacket.GetBytes(OutgoingPacket.Length);
				retbuf.Append(ref buf);
				buf=null;
			}
			if (m_CSmac!=null && m_CSmac.KeyLen>0 && CipherActive==true)
			{
				retbuf.Append(ref mymac,0,mymac.Length);
			}
			m_OutSeqnr++;
			OutgoingPacket.Clear();
			return retbuf.GetBuffer();
		}

		public override void SetCrypto(SSH.EncryptionMethods prot,byte [] cskey,byte []iv)
		{
		}
		/// <summary>
		/// Reads the name-lists in data in this order: key exchange, host key, a cipher for each
		/// direction, then a MAC for each direction. It throws when a list offers nothing
		/// acceptable. The choice follows this code's fixed order of preference, not the order of
		/// the list.
		/// </summary>
		public void ChooseCrypto(byte [] data)
		{
			Buffer inbuffer=new Buffer(ref data);
			// Skips the 16 bytes that come before the first name-list.
			inbuffer.Consume(16);
			// The surrounding commas make IndexOf match whole names only, so ",ssh-rsa," is found
			// in ",ssh-dss,ssh-rsa," but not inside a longer name that starts with ssh-rsa.
			string remoteguess="," + inbuffer.GetString() + ",";
			m_Group14 = remoteguess.IndexOf(",diffie-hellman-group14-sha1,")!=-1;
			if (!m_Group14 && remoteguess.IndexOf(",diffie-hellman-group1-sha1,")==-1)
			{
				throw new Exception("Could not negotiate diffie-hellman-group14-sha1 or diffie-hellman-group1-sha1.");
			}
			remoteguess="," + inbuffer.GetString() + ",";			
			if (remoteguess.IndexOf(",ssh-rsa,")!=-1)
			{
				m_KEX=new SSH2KexRSA();
			}
			else if (remoteguess.IndexOf(",ssh-dss,")!=-1)
			{
				m_KEX=new SSH2KexDSA();
			}
			else
			{
				throw new Exception("Could not negotiate key exchange algorithm.");
			}
			remoteguess="," + inbuffer.GetString() + ",";
			// The first entry in this order that the list contains and that fits the current
			// EncryptionMethod wins, and EncryptionMethod is narrowed to the chosen cipher. The
			// name none is accepted only when EncryptionMethod is already None.
			if (remoteguess.IndexOf(",aes128-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Aes128 || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherAes128();						
				EncryptionMethod=SSH.EncryptionMethods.Aes128;
			}
			else if (remoteguess.IndexOf(",aes192-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes192 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newCScipher=new CipherAes192();						
				EncryptionMethod=SSH.EncryptionMethods.Aes192;
			}
			else if (remoteguess.IndexOf(",aes256-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherAes256();						
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",rijndael128-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes128 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherAes128();					
				EncryptionMethod=SSH.EncryptionMethods.Aes128;
			}
			else if (remoteguess.IndexOf(",rijndael192-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes192 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newCScipher=new CipherAes192();					
				EncryptionMethod=SSH.EncryptionMethods.Aes192;
			}
			else if (remoteguess.IndexOf(",rijndael256-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherAes256();					
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",rijndael-cbc@lysator.liu.se,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherAes256();						
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",3des-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.TripleDes || EncryptionMethod==SSH.EncryptionMethods.Des || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newCScipher=new CipherDes3_2();						
				EncryptionMethod=SSH.EncryptionMethods.TripleDes;
			}
			else if (remoteguess.IndexOf(",blowfish-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Blowfish || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newCScipher=new CipherBlowfish2();						
				EncryptionMethod=SSH.EncryptionMethods.Blowfish;
			}
			else if (remoteguess.IndexOf(",none,")!=-1 && EncryptionMethod==SSH.EncryptionMethods.None)
			{	
				m_newCScipher=new SSH2Cipher();						
				EncryptionMethod=SSH.EncryptionMethods.None;
			}
			else
			{
				throw new Exception("Could not negotiate encryption algorithm");
			}
			// Because EncryptionMethod was narrowed above, this list must match the same family.
			// For example, if aes128-cbc was chosen above starting from Unknown, only aes128-cbc
			// or rijndael128-cbc can match here.
			remoteguess="," + inbuffer.GetString() + ",";
			if (remoteguess.IndexOf(",aes128-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes128 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherAes128();						
				EncryptionMethod=SSH.EncryptionMethods.Aes128;
			}
			else if (remoteguess.IndexOf(",aes192-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes192 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newSCcipher=new CipherAes192();						
				EncryptionMethod=SSH.EncryptionMethods.Aes192;
			}
			else if (remoteguess.IndexOf(",aes256-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherAes256();						
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",rijndael128-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes128 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherAes128();					
				EncryptionMethod=SSH.EncryptionMethods.Aes128;
			}
			else if (remoteguess.IndexOf(",rijndael192-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes192 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newSCcipher=new CipherAes192();					
				EncryptionMethod=SSH.EncryptionMethods.Aes192;
			}
			else if (remoteguess.IndexOf(",rijndael256-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherAes256();					
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",rijndael-cbc@lysator.liu.se,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Aes256 || EncryptionMethod==SSH.EncryptionMethods.Aes || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherAes256();						
				EncryptionMethod=SSH.EncryptionMethods.Aes256;
			}
			else if (remoteguess.IndexOf(",3des-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.TripleDes || EncryptionMethod==SSH.EncryptionMethods.Des || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{			
				m_newSCcipher=new CipherDes3_2();						
				EncryptionMethod=SSH.EncryptionMethods.TripleDes;
			}
			else if (remoteguess.IndexOf(",blowfish-cbc,")!=-1 && (EncryptionMethod==SSH.EncryptionMethods.Blowfish || EncryptionMethod==SSH.EncryptionMethods.Unknown))
			{		
				m_newSCcipher=new CipherBlowfish2();						
				EncryptionMethod=SSH.EncryptionMethods.Blowfish;
			}
			else if (remoteguess.IndexOf(",none,")!=-1 && EncryptionMethod==SSH.EncryptionMethods.None)
			{	
				m_newSCcipher=new SSH2Cipher();						
				EncryptionMethod=SSH.EncryptionMethods.None;
			}
			else
			{
				throw new Exception("Could not negotiate encryption algorithm");
			}
			remoteguess="," + inbuffer.GetString() + ",";
			// hmac-sha1 is preferred over hmac-md5 for each direction. When m_HmacBug is set, the
			// SHA-1 MAC's KeyLen is forced to 16, and FromBuffer also uses KeyLen as the number of
			// tag bytes to wait for.
			if (remoteguess.IndexOf(",hmac-sha1,")!=-1)
			{
				m_newCSmac=new MacSHA1();
				if (m_HmacBug)
					m_newCSmac.KeyLen=16;
			}
			else if (remoteguess.IndexOf(",hmac-md5,")!=-1)
			{
				m_newCSmac=new MacMD5();
			}
			else
			{
				throw new Exception("Could not negotiate mac algorithm");
			}
			remoteguess="," + inbuffer.GetString() + ",";
			if (remoteguess.IndexOf(",hmac-sha1,")!=-1)
			{
				m_newSCmac=new MacSHA1();
				if (m_HmacBug)
					m_newSCmac.KeyLen=16;
			}
			else if (remoteguess.IndexOf(",hmac-md5,")!=-1)
			{
				m_newSCmac=new MacMD5();
			}
			else
			{
				throw new Exception("Could not negotiate mac algorithm");
			}
		}
	}

}
