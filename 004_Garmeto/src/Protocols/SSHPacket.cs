using System;
using System.Security.Cryptography;
using Garmeto.Util;
using Buffer = Garmeto.Util.Buffer;

namespace Garmeto.Protocols
{
	/// <summary>
	/// A generic SSH packet
	/// </summary>
	internal class SSHPacket
	{	
		internal int        Version;
		internal bool       CipherActive = false;
		internal Buffer     IncomingPacket=new Buffer();
		internal Buffer     OutgoingPacket=new Buffer();
		internal SSH.EncryptionMethods EncryptionMethod;
		internal bool       m_HmacBug;

		/// <summary>
		/// Initialisation
		/// </summary>
		public SSHPacket()
		{
			Buffer temp=new Buffer();
		}

		protected void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Initialises with Byte buffer and the length of the byte buffer
		/// </summary>
		/// <param name="buffer">Byte buffer stream</param>
		public SSHPacket(byte[] buffer) : this(buffer,buffer.Length)
		{
		}

        public SSHPacket(byte[] buffer, int len)
        {
            Buffer temp = new Buffer(ref buffer, len);
            this.FromBuffer(temp);
        }

		public virtual bool FromBuffer(Buffer  inbuffer)
		{
			return false;
		}

        public virtual void Start(int type)
        {

        }

		public virtual byte[] Send()
		{
			return null;
		}

		public virtual void SetCrypto(SSH.EncryptionMethods prot, byte[] cskey, byte[] iv)
		{
		}
	}

	/// <summary>
	/// SSH1 Packets
	/// </summary>
	internal class SSH1Packet:SSHPacket
	{
		/// <summary>
		/// Server Cypher
		/// </summary>
		internal Garmeto.Security.Cryptography.SSH1Cipher servercipher;

		/// <summary>
		/// Client Cypher
		/// </summary>
		internal Garmeto.Security.Cryptography.SSH1Cipher clientcipher;


		/// <summary>
		/// Initialisation
		/// </summary>
		public SSH1Packet()
		{
			Version=1;
		}

		/// <summary>
		/// Initialisation
		/// </summary>
		/// <param name="buffer">Buffer</param>
		public SSH1Packet(byte[] buffer):base(buffer,buffer.Length)
		{
			Version=1;
		}

		/// <summary>
		/// Initialisation
		/// </summary>
		public SSH1Packet(byte[] buffer, int len):base(buffer,len)
		{
			Version=1;
		}

		public override bool FromBuffer(Buffer inbuffer)
		{
			if(inbuffer.Length<12) return false;
			byte[] lenb =inbuffer.Copy(0,4);
			long len=Garmeto.Math.BitTransform.Get32Bit(lenb);
			if(len<5 || len>262144) throw new Exception("Bad packet length");
			int padded_len =(int) (((len+8) & (~7)));
			if(inbuffer.Length<(4+padded_len)) return false;   //extra bytes are padding
			inbuffer.Consume(4);
			
						
			IncomingPacket.Clear();
			if(CipherActive)
			{
				byte[] buf1=inbuffer.GetBytes(padded_len);
				byte[] buf2=new byte[padded_len];
				servercipher.Decrypt(buf1,buf2);
				IncomingPacket.Append(ref buf2);
			}
			else
			{
				byte[] buf=inbuffer.GetBytes(padded_len);
				IncomingPacket.Append(ref buf);
				buf=null;
			}
			
			// Compute Incoming Check bytes
			long check;
			check=Garmeto.Math.CRC.CRC32(IncomingPacket.Copy(0,IncomingPacket.Length-4));

			// Skip to real data after the padding
			IncomingPacket.Consume((int)(8-len % 8));
			
			if(len!=IncomingPacket.Length) throw new Exception("Invalid packet length");
			// Get Received Check Bytes
			long check2;
			check2=Garmeto.Math.BitTransform.Get32Bit(IncomingPacket.Copy((int)len-4,4));
			
			// Throw an error if the Check Bytes do not match the computed bytes
            if (check != check2) throw new Exception("Corrupted check bytes on input");

			//Remove check bytes from message
			IncomingPacket.ConsumeEnd(4);
			return true;
        }


        public override void Start(int type)
        {
			int offset=8+1;  //reserve space for length and pad
            byte[] buf = new byte[offset];
            buf[offset-1]=(byte)type;
            OutgoingPacket.Clear();
            OutgoingPacket.Append(ref buf, 0, offset);
        }


        public override byte[] Send()
		{
			// Add random padding
			byte[] LenB=new byte[8];
			int pad,check_chars;
			int len=OutgoingPacket.Length-4;
			check_chars=8-(len % 8);
			if(CipherActive)
			{
				RandomNumberGenerator rand=RandomNumberGenerator.Create();
				byte[] padBytes=new byte[check_chars];
				rand.GetBytes(padBytes);
				for(pad=0;pad<check_chars;pad++)
					OutgoingPacket.buff[OutgoingPacket.start+7-pad]=padBytes[pad];
				
			}
			// Skip the bytes we don't need in for checking
	
			OutgoingPacket.Consume(8-check_chars);
			// Compute the Check bytes
			long check;
			
			check=Garmeto.Math.CRC.CRC32(OutgoingPacket.Copy());
			
			byte[] Arc=Garmeto.Math.BitTransform.Put32Bit(check);
			OutgoingPacket.Append(ref Arc);
			Arc=null;
			
			// Set the length
			LenB=Garmeto.Math.BitTransform.Put32Bit(len);
			

			// copy in the length into the buffer
			Buffer outb=new Buffer();
			outb.Append(ref LenB);
			outb.start+=LenB.Length;
			if(CipherActive)
			{
				// Encrypt the buffer using the algorithm specified
				byte[] inp=OutgoingPacket.GetBytes(OutgoingPacket.Length);
				byte[] outp=new byte[inp.Length];
				clientcipher.Encrypt(inp,outp);
			outb.Append(ref outp);
			}
			else
			{
				byte[] olm=OutgoingPacket.GetBytes(OutgoingPacket.Length);
				outb.Append(ref olm);
				olm=null;
			}
			
			OutgoingPacket.Clear();
			return outb.GetBuffer();
		}


		/// <summary>
		/// Supported Method for SSH1 Packets
		/// </summary>
		/// <param name="Protocol">Encryption method</param>
		public override void SetCrypto(SSH.EncryptionMethods Protocol,byte[] cskey, byte[] iv)
		{
			switch(Protocol)
			{
				case SSH.EncryptionMethods.Blowfish:
					servercipher=new Garmeto.Security.Cryptography.CipherBlowfish(cskey);
					clientcipher=new Garmeto.Security.Cryptography.CipherBlowfish(cskey);
					break;
				case SSH.EncryptionMethods.TripleDes:
					servercipher=new Garmeto.Security.Cryptography.CipherDes3(cskey);
					clientcipher=new Garmeto.Security.Cryptography.CipherDes3(cskey);
					break;
				case SSH.EncryptionMethods.Des:
					servercipher=new Garmeto.Security.Cryptography.CipherDes(cskey);
					clientcipher=new Garmeto.Security.Cryptography.CipherDes(cskey);
					break;
				default:
					throw new System.Exception("Unsupported protocol selected"); 
			}
		}
	}
}
