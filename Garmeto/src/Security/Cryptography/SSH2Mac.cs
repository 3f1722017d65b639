/*
 * Computes an HMAC-style tag for each packet. SetKey builds the inner and outer padded keys.
 * Compute hashes the inner key, the sequence number and the data, then hashes the outer key with
 * that result. A subclass must set Hash, and SetKey must run before Compute.
 */
using System;
using System.Security.Cryptography;
using Garmeto.Math;

namespace Garmeto.Security.Cryptography
{
	internal class SSH2Mac
	{
		private byte[] k_ipad;
		private byte[] k_opad;
		public int KeyLen;

		protected HashAlgorithm Hash;

		public SSH2Mac()
		{
			KeyLen=0;
			k_ipad=new byte[65];
			k_opad=new byte[65];
		}

		public virtual void SetKey(byte[] Key)
		{
			if( Key.Length>64 )
			{
				Key=ComputeHash(Key);
			}
			Array.Copy(Key,k_ipad,Key.Length);
			Array.Copy(Key,k_opad,Key.Length);
			for( int i=0;i<64;i++ )
			{
				k_ipad[i]^=0x36;
				k_opad[i]^=0x5c;
			}
		}

		public virtual byte[] Compute(int seqno,byte[] data)
		{
			byte[] tmp=new byte[data.Length+68];
			Array.Copy(k_ipad,tmp,64);
			// The sequence number goes in big-endian order at bytes 64 to 67.
			byte[] pSeq=BitTransform.Put32Bit(seqno);
			Array.Copy(pSeq,0,tmp,64,4);
			Array.Copy(data,0,tmp,68,data.Length);
			byte[] hash=ComputeHash(tmp);
			tmp=new byte[64+hash.Length];
			Array.Copy(k_opad,tmp,64);
			Array.Copy(hash,0,tmp,64,hash.Length);
			return ComputeHash(tmp);
		}

		public virtual byte[] ComputeHash(byte[] data)
		{
			return Hash.ComputeHash(data);
		}
	}
}
