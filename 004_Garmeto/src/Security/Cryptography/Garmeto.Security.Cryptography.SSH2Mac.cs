/*
 * Computes an RFC 2104 HMAC over a 64-byte block with the HashAlgorithm a subclass puts in Hash.
 * SetKey must run first to build the padded keys, then Compute hashes each message with its
 * sequence number.
 */
using System;
using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>	
	/// Message Authentication Codeの実装。RFC2104
	/// </summary>		
	internal class SSH2Mac
	{
		private byte[] k_ipad;
		private byte[] k_opad;
		public int KeyLen;

		protected HashAlgorithm Hash;

		public SSH2Mac()
		{
			KeyLen = 0;
			k_ipad = new byte[65];
			k_opad = new byte[65]; 
		}

		public virtual void SetKey(byte[] Key)
		{
			// Keys over 64 bytes are hashed first. On a fresh instance, shorter keys leave the
			// remaining bytes zero.
			if (Key.Length > 64)
				Key = this.ComputeHash(Key);

			Array.Copy(Key, k_ipad, Key.Length);
			Array.Copy(Key, k_opad, Key.Length);
			for (int i = 0; i < 64; i++)
			{
				k_ipad[i] ^= 0x36;
				k_opad[i] ^= 0x5c;
			}
		}

		public virtual byte[] Compute(int seqno, byte[] data)
		{			
			// Inner input is 64 ipad bytes, 4 sequence bytes, then data, so 10 data bytes give 78.
			byte[] buf = new byte[data.Length + 68];

			Array.Copy(k_ipad, buf, 64);
			byte[] tmpbuf = Garmeto.Math.BitTransform.Put32Bit((long)seqno);
			Array.Copy(tmpbuf, 0, buf, 64, 4);
			Array.Copy(data, 0, buf, 68, data.Length);

			byte[] res1 = ComputeHash(buf);

			buf = new byte[64 + res1.Length];
			Array.Copy(k_opad, buf, 64);
			Array.Copy(res1, 0, buf, 64, res1.Length);

			byte[] res2 = ComputeHash(buf);

			return res2;
		}

		public virtual byte[] ComputeHash(byte[] data)
		{
			return this.Hash.ComputeHash(data);
		}
	}
}
