/*
 * Base type for SSH packets that holds incoming and outgoing buffers and cipher settings; the
 * byte-array constructors wrap the bytes in a Buffer and pass it to the virtual FromBuffer, and
 * the other virtual hooks do nothing here.
 */
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Crypto;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols
{
	internal class SSHPacket
	{
		internal int Version;
		internal Buffer IncomingPacket=new Buffer();
		internal Buffer OutgoingPacket=new Buffer();
		internal bool CipherActive;
		internal SSH.EncryptionMethods EncryptionMethod;
		internal bool m_HmacBug;

		public SSHPacket()
		{
			Buffer outBuffer=new Buffer();
		}

		protected void Dispose(bool disposing)
		{
		}

		/// <summary>
		/// Uses the whole array length.
		/// </summary>
		public SSHPacket(byte[] buffer) : this(buffer, buffer.Length)
		{
		}

		public SSHPacket(byte[] buffer, int len)
		{
			Buffer inBuffer=new Buffer(ref buffer, len);
			// A derived override runs here, before the derived constructor body.
			FromBuffer(inBuffer);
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
			return (null);
		}

		public virtual void SetCrypto(SSH.EncryptionMethods prot, byte[] cskey, byte[] iv)
		{
		}
	}
}
