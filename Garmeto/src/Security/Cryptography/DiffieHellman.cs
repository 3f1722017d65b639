using System;
using System.Security.Cryptography;
using Garmeto.Math;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// diffie-hellman-group1-sha1: the 1024-bit Oakley group 2 of RFC 2409, generator 2;
	/// diffie-hellman-group14-sha1: the 2048-bit MODP group 14 of RFC 3526, generator 2.
	/// </summary>
	internal class DiffieHellman
	{
		static readonly byte[] P = HexToBytes(
			"FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD1" +
			"29024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
			"EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245" +
			"E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE65381" +
			"FFFFFFFFFFFFFFFF");

		static readonly byte[] P14 = HexToBytes(
			"FFFFFFFFFFFFFFFFC90FDAA22168C234C4C6628B80DC1CD1" +
			"29024E088A67CC74020BBEA63B139B22514A08798E3404DD" +
			"EF9519B3CD3A431B302B0A6DF25F14374FE1356D6D51C245" +
			"E485B576625E7EC6F44C42E9A637ED6B0BFF5CB6F406B7ED" +
			"EE386BFB5A899FA5AE9F24117C4B1FE649286651ECE45B3D" +
			"C2007CB8A163BF0598DA48361C55D39A69163FA8FD24CF5F" +
			"83655D23DCA3AD961C62F356208552BB9ED529077096966D" +
			"670C354E4ABC9804F1746C08CA18217C32905E462E36CE3B" +
			"E39E772C180E86039B2783A2EC07A28FB5C55DF06F4C52C9" +
			"DE2BCBF6955817183995497CEA956AE515D2261898FA0510" +
			"15728E5A8AACAA68FFFFFFFFFFFFFFFF");

		private BigNum p;
		private BigNum x;

		public DiffieHellman(bool group14)
		{
			p = BigNum.FromBytes(group14 ? P14 : P);
		}

		static byte[] HexToBytes(string s)
		{
			byte[] b = new byte[s.Length / 2];
			for (int i = 0; i < b.Length; i++)
				b[i] = Convert.ToByte(s.Substring(i * 2, 2), 16);
			return b;
		}

		/// <summary>
		/// Chooses a secret x of the given number of bits and returns e = g^x mod p.
		/// </summary>
		public BigNum CreateE(int bits)
		{
			byte[] r = new byte[bits / 8];
			RandomNumberGenerator.Create().GetBytes(r);
			r[0] |= 0x80;
			x = BigNum.FromBytes(r);
			BigNum e = new BigNum(2);
			e.ModPow(x, p);
			return e;
		}

		/// <summary>
		/// Turns the server's f into the shared secret K = f^x mod p; f must lie in 2..p-2.
		/// </summary>
		public void FindK(ref BigNum f)
		{
			if (f.CompareTo(BigNum.One()) <= 0 || f.bnum >= p.bnum - 1)
				throw new Exception("Invalid DH value f received.");
			f.ModPow(x, p);
		}
	}
}
