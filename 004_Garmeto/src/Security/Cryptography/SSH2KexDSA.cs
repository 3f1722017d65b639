/*
 * Holds a DSA key as p, q, g, y and an optional x, reads and writes it in the ssh-dss blob layout,
 * and checks and makes ssh-dss signatures. FromBlob fills the public part and FromPrivateBlob adds
 * x, so both must run before Sign, while Verify needs only the public part. The SSH blob methods
 * pass straight through to the plain blob methods.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Garmeto.Util;
using Garmeto.Protocols;
using Garmeto.Math;
using Buffer = Garmeto.Util.Buffer;

namespace Garmeto.Security.Cryptography
{
    internal class SSH2KexDSA : SSH2Kex
	{
		public SSH2KexDSA()
		{
			Name = "ssh-dss";
		}

		internal override bool FromSSHBlob(ref Garmeto.Util.Buffer b)
		{
			return FromBlob(ref b);
		}

		/// <summary>
		/// Reads the type string, then four bignums in the order p, q, g, y. It returns false on
		/// another type or on any missing value, and values already read stay set in Key.
		/// </summary>
		internal override bool FromBlob(ref Buffer b)
		{
			string name = b.GetString();

            if (name != "ssh-dss") return false;

            Key.p = b.GetBignum();
            Key.q = b.GetBignum();
            Key.g = b.GetBignum();
            Key.y = b.GetBignum();

            if (Key.p == null ||
                Key.q == null ||
                Key.g == null ||
                Key.y == null)
            {
                return false;
            }

			return true;
		}

		/// <summary>
		/// Reads only x, so p, q and g must already come from FromBlob before Sign can use this
		/// key.
		/// </summary>
		internal override bool FromPrivateBlob(ref Buffer b)
		{
			Key.x = b.GetBignum();
			if (Key.x == null) return false;
			return true;
		}

		internal override Garmeto.Util.Buffer ToSSHBlob()
		{
			return ToBlob();
		}

		internal override Buffer ToBlob()
		{
			Buffer b = new Buffer();
			b.PutString("ssh-dss");
			b.PutBignum(Key.p);
			b.PutBignum(Key.q);
			b.PutBignum(Key.g);
			b.PutBignum(Key.y);
			return b;
		}

		internal override Buffer ToPrivateBlob()
		{
			Buffer b = new Buffer();
			b.PutBignum(Key.x);
			return b;
		}

		/// <summary>
		/// Takes either a bare 40-byte signature or one led by the ssh-dss tag, then runs the DSA
		/// check: w = s^-1 mod q, u1 = h·w, u2 = r·w, v = (g^u1 · y^u2 mod p) mod q. It succeeds
		/// only when v equals r.
		/// </summary>
		internal override bool Verify(ref byte[] data, ref byte[] signature)
		{
			DSAKey dsaKey = Key;
			if (dsaKey.p == null) return false;

			Garmeto.Util.Buffer sigbuff = new Garmeto.Util.Buffer();
            sigbuff.Append(ref signature);

			if (sigbuff.Length != 40) {
				int pos = 0;
				string tag = sigbuff.GetString(ref pos);
				if((tag == null) || (tag == "") || (pos != 7) || (tag != "ssh-dss"))
					return false;
				sigbuff.Consume(4);
			}

			BigNum R = Garmeto.Math.BigNum.FromBytes(sigbuff.buff, sigbuff.start, 20); 
			if (R == null) return false;
			sigbuff.Consume(20);

			BigNum S = Garmeto.Math.BigNum.FromBytes(sigbuff.buff, sigbuff.start, 20);
			if (S == null) return false;
			sigbuff.Consume(20);

			BigNum ws = S.Copy();
			ws.ModInv(dsaKey.q);
  
			byte[] h = Garmeto.Protocols.SSH.CalcSHA(ref data);
			BigNum hb = Garmeto.Math.BigNum.FromBytes(h);

			BigNum u1 = hb.Copy();            
			u1.ModMult(u1, ws, dsaKey.q);

			BigNum u2 = R.Copy();
			u2.ModMult(u2, ws, dsaKey.q);

			BigNum expu1 = dsaKey.g.Copy(); 
			expu1.ModPow(u1, dsaKey.p);
			BigNum expu2 = dsaKey.y.Copy();
			expu2.ModPow(u2, dsaKey.p);
			
			BigNum tv = expu1.Copy();
			tv.ModMult(tv, expu2, dsaKey.p);

			BigNum v = tv.Copy();
			// Multiplying by one modulo q reduces the product, already taken mod p, into the range
			// r lives in.
			v.ModMult(tv, Garmeto.Math.BigNum.One(), dsaKey.q);

			if (v.CompareTo(R) == 0) return true;

			return false; 
		}

		/// <summary>
		/// Public values p, q, g, y and private x; each stays null until a blob reader sets it.
		/// </summary>
		private struct DSAKey
		{
			public BigNum p;
			public Garmeto.Math.BigNum q;
			public BigNum g;
			public BigNum y;
			public BigNum x;
		}
		private DSAKey Key;

		internal static byte[] CalcSHA512(ref byte[] buf, int offset, int count)
		{
			SHA512 sha = new SHA512Managed();
			return sha.ComputeHash(buf, offset, count);
		}

		/// <summary>
		/// Draws k from 64 random bytes hashed with SHA-512 and reduced mod q. It puts r = (g^k mod
		/// p) mod q in s, then combines x, r and the hash with the inverse of k modulo q to form
		/// the second value S.
		/// </summary>
		internal override byte[] Sign(ref byte[] data, int start, int len)
		{
			byte[] H = Garmeto.Protocols.SSH.CalcSHA(ref data, start, len);  

			RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
			byte[] randBytes = new byte[64];
			provider.GetBytes(randBytes);
			randBytes = CalcSHA512(ref randBytes, 0, randBytes.Length);

			BigNum kp = BigNum.FromBytes(randBytes, 0, 64);
			BigNum k = BigNum.bigmod(kp, Key.q);

			BigNum R = Key.g.Copy();  
			R.ModPow(k, Key.p);

			BigNum s = BigNum.bigmod(R, Key.q);

			BigNum hb = BigNum.FromBytes(H, 20);

			BigNum wk = k.Copy();
			wk.ModInv(Key.q);

			BigNum v1x = BigNum.bigmuladd(Key.x.bnum, s.bnum, hb.bnum);

			BigNum S = BigNum.modmul(wk.bnum, v1x.bnum, Key.q.bnum);

			// The output is 4 + 7 + 4 + 20 + 20 = 55 bytes: length 7, the ASCII tag, length 40,
			// then r and S, each written from ByteAt(19) down to ByteAt(0).
			byte[] list = new byte[55];
			for (int ii = 0; ii < 20; ii++) 
			{
				list[15 + ii] = (byte)s.ByteAt(19-ii);
				list[35 + ii] = (byte)S.ByteAt(19-ii);
			}

			BitTransform.Put32Bit(7, list, 0);
			Encoding.ASCII.GetBytes("ssh-dss", 0, 7, list, 4);
			BitTransform.Put32Bit(40, list, 11);
			return list;
		}
	}
}
