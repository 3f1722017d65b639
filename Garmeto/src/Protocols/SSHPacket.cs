/*
 * Base SSH packet holding a version, incoming and outgoing buffers and cipher state. The
 * byte-array constructors wrap the data in a Buffer and pass it to the virtual FromBuffer, whose
 * base version, like Start, Send and SetCrypto, only returns false or null or does nothing.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using Garmeto.Util;
using Garmeto.Math;
using Garmeto.Security.Cryptography;
using Buffer = Garmeto.Util.Buffer;
namespace Garmeto.Protocols
{
	internal class SSHPacket
	{
		internal int Version;
		internal Buffer IncomingPacket = new Buffer();
		internal Buffer OutgoingPacket = new Buffer();
		internal bool CipherActive = false;
		internal SSH.EncryptionMethods EncryptionMethod;
		internal bool m_HmacBug = false;
		public SSHPacket() 
		{
			Buffer buffer;
			buffer = new Buffer();
		}
		protected void Dispose(bool disposing) 
		{
		}
		public SSHPacket(byte[] buffer) : this(buffer, buffer.Length)
		{
		}
		public SSHPacket(byte[] buffer, int len) 
		{
			Buffer b = new Buffer(ref buffer, len);
			// FromBuffer is virtual, so an override runs here before any derived constructor body.
			FromBuffer(b);
		}
		public virtual bool FromBuffer(Buffer inbuffer)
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
}
