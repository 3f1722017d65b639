using System;
using System.Numerics;

namespace Garmeto.Math
{
	/// <summary>
	/// Non-negative big number over System.Numerics.BigInteger. The Mod* methods change the number
	/// in place; bytes are read as an unsigned big-endian magnitude.
	/// </summary>
	internal class BigNum
	{
		internal BigInteger bnum;

		internal BigNum(BigInteger v)
		{
			bnum = v;
		}

		public static BigNum FromBytes(byte[] b)
		{
			return FromBytes(b, 0, b.Length);
		}

		public static BigNum FromBytes(byte[] b, int len)
		{
			return FromBytes(b, 0, len);
		}

		public static BigNum FromBytes(byte[] b, int offset, int len)
		{
			// little-endian with a zero top byte, so the value stays positive
			byte[] le = new byte[len + 1];
			for (int i = 0; i < len; i++)
			{
				le[i] = b[offset + len - 1 - i];
			}
			return new BigNum(new BigInteger(le));
		}

		public static BigNum One()
		{
			return new BigNum(BigInteger.One);
		}

		public BigNum Copy()
		{
			return new BigNum(bnum);
		}

		public int CompareTo(BigNum b)
		{
			return bnum.CompareTo(b.bnum);
		}

		public void ModPow(BigNum e, BigNum m)
		{
			bnum = BigInteger.ModPow(bnum, e.bnum, m.bnum);
		}

		public void ModMult(BigNum a, BigNum b, BigNum m)
		{
			bnum = (a.bnum * b.bnum) % m.bnum;
		}

		/// <summary>
		/// this = this^-1 mod m (extended Euclid).
		/// </summary>
		public void ModInv(BigNum m)
		{
			BigInteger r0 = m.bnum, r1 = bnum % m.bnum, t0 = 0, t1 = 1;
			while (r1 != 0)
			{
				BigInteger q = r0 / r1, t;
				t = r0 - q * r1; r0 = r1; r1 = t;
				t = t0 - q * t1; t0 = t1; t1 = t;
			}
			if (t0 < 0)
				t0 += m.bnum;
			bnum = t0;
		}

		public static BigNum bigmod(BigNum a, BigNum m)
		{
			return new BigNum(a.bnum % m.bnum);
		}

		public static BigNum bigmuladd(BigInteger a, BigInteger b, BigInteger c)
		{
			return new BigNum(a * b + c);
		}

		public static BigNum modmul(BigInteger a, BigInteger b, BigInteger m)
		{
			return new BigNum((a * b) % m);
		}

		/// <summary>
		/// Number of significant bits.
		/// </summary>
		public int BitCount()
		{
			byte[] le = bnum.ToByteArray();
			int top = le.Length - 1;
			while (top >= 0 && le[top] == 0)
				top--;
			if (top < 0)
				return 0;
			int bits = top * 8;
			for (int v = le[top]; v != 0; v >>= 1)
				bits++;
			return bits;
		}

		/// <summary>
		/// Byte i counted from the least significant end; 0 past the top.
		/// </summary>
		public int ByteAt(int i)
		{
			byte[] le = bnum.ToByteArray();
			if (i < 0 || i >= le.Length)
				return 0;
			return le[i];
		}
	}
}
