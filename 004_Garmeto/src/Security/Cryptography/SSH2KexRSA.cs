/*
 * Implements the ssh-rsa key type on top of SSH2Kex. It loads and saves public and private RSA
 * values as Buffer blobs, verifies signatures and creates them. There are two public-key layouts
 * that differ only in field order: ToBlob/FromBlob put the modulus first, and
 * ToSSHBlob/FromSSHBlob put the exponent first. A blob must therefore be read with the method that
 * matches its writer. Sign and Verify share the asn1_codes table, whose length is held in
 * ASN1_LEN, and build or check the same padded block around a 20-byte digest.
 */
using System;
using Garmeto.Math;
using Garmeto.Protocols;
using Garmeto.Util;
using Buffer = Garmeto.Util.Buffer;

namespace Garmeto.Security.Cryptography
{
	class SSH2KexRSA : SSH2Kex
	{
		public SSH2KexRSA()
		{
			Name = "ssh-rsa";
			ASN1_LEN = asn1_codes.Length;
		}
		static byte[] asn1_codes = { 0, 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b, 0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14 };

		struct RSAKey
		{
			public BigNum exponent;
			public BigNum modulus;
			public BigNum d;
			public BigNum p;
			public BigNum q;
			public BigNum dmp1;
			public BigNum dmq1;
			public BigNum iqmp;
		}
		RSAKey Key;
		int ASN1_LEN;

		internal override bool FromBlob(ref Buffer b)
		{
			string Type = b.GetString();
			if (Type != "ssh-rsa")
				return false;
			Key.modulus = b.GetBignum();
			Key.exponent = b.GetBignum();
			if (Key.exponent == null || Key.modulus == null)
				return false;
			return true;
		}
		internal override bool FromSSHBlob(ref Buffer b)
		{
			string Type = b.GetString();
			if (Type != "ssh-rsa")
				return false;
			Key.exponent = b.GetBignum();
			Key.modulus = b.GetBignum();
			if (Key.exponent == null || Key.modulus == null)
				return false;
			return true;
		}
		/// <summary>
		/// Reads only the six private values. The public fields must already come from FromBlob or
		/// FromSSHBlob. Returns false if any of the six is missing.
		/// </summary>
		internal override bool FromPrivateBlob(ref Buffer b)
		{
			Key.d = b.GetBignum();
			Key.p = b.GetBignum();
			Key.q = b.GetBignum();
			Key.dmp1 = b.GetBignum();
			Key.dmq1 = b.GetBignum();
			Key.iqmp = b.GetBignum();
			if (Key.d == null || Key.p == null || Key.q == null || Key.dmp1 == null || Key.dmq1 == null || Key.iqmp == null)
				return false;
			return true;
		}
		internal override Buffer ToBlob()
		{
			Buffer b = new Buffer();
			b.PutString("ssh-rsa");
			b.PutBignum(Key.modulus);
			b.PutBignum(Key.exponent);
			return b;
		}
		internal override Buffer ToSSHBlob()
		{
			Buffer b = new Buffer();
			b.PutString("ssh-rsa");
			b.PutBignum(Key.exponent);
			b.PutBignum(Key.modulus);
			return b;
		}
		internal override Buffer ToPrivateBlob()
		{
			Buffer b = new Buffer();
			b.PutBignum(Key.d);
			b.PutBignum(Key.p);
			b.PutBignum(Key.q);
			b.PutBignum(Key.dmp1);
			b.PutBignum(Key.dmq1);
			b.PutBignum(Key.iqmp);
			return b;
		}
		internal override bool Verify(ref byte[] data, ref byte[] signature)
		{
			int i, j;
			bool ZP = true;
			Buffer b = new Buffer();
			// Moduli under 768 bits are rejected before the signature is parsed.
			if (Key.modulus.BitCount() < 768)
				return false;
			b.Append(ref signature);
			string Type = b.GetString();
			if (Type != "ssh-rsa")
				return false;
			BigNum s = b.GetBignum();
			if (s == null)
				return false;
			// Raising the signature to the public exponent mod the modulus recovers the padded
			// block, and s is read as that block from here on.
			s.ModPow(Key.exponent, Key.modulus);

			// With a 1024-bit modulus nBytes is 128. Byte 127 must be 0 and byte 126 must be 1.
			// Bytes 125 down to 36 must be 0xff, bytes 35 to 20 must match asn1_codes, and bytes
			// 19 to 0 must match the digest. Every check runs, and a mismatch only clears ZP.
			int nBytes = (Key.modulus.BitCount() + 7) / 8;
			if (s.ByteAt(nBytes - 1) != 0)
				ZP = false;
			if (s.ByteAt(nBytes - 2) != 1)
				ZP = false;
			for (i = nBytes - 3; i >= 20 + ASN1_LEN; i--)
				if (s.ByteAt(i) != 0xff)
					ZP = false;
			i = 20 + ASN1_LEN - 1;
			j = 0;
			while (i >= 20)
			{
				if (s.ByteAt(i) != asn1_codes[j])
					ZP = false;
				i--;
				j++;
			}
			System.Security.Cryptography.SHA1CryptoServiceProvider sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
			byte[] hash = sha.ComputeHash(data, 0, data.Length);
			// hash[0] is compared with byte 19, so the digest sits most significant byte first.
			for (i = 19; i >= 0; i--)
				if (s.ByteAt(19 - i) != hash[i])
					ZP = false;
			return ZP;
		}
		internal override byte[] Sign(ref byte[] data, int start, int len)
		{
			RSAKey priv = Key;
			byte[] ret;
			int i, j, nBytes;
			BigNum s = null, m = null;

			byte[] received = SSH.CalcSHA(ref data, start, len);
			// For a 1024-bit modulus nBytes is 127. ret[0] is 1, ret[1..90] are 0xff, ret[91..106]
			// hold the table and ret[107..126] hold the digest.
			nBytes = (priv.modulus.BitCount() - 1) / 8;
			ret = new byte[nBytes];
			ret[0] = 0x01;
			for (i = 1; i < nBytes - 20 - ASN1_LEN; i++)
				ret[i] = 0xff;
			for (i = nBytes - 20 - ASN1_LEN, j = 0; i < nBytes - 20; i++, j++)
				ret[i] = asn1_codes[j];
			for (i = nBytes - 20, j = 0; i < nBytes; i++, j++)
				ret[i] = received[j];
			m = BigNum.FromBytes(ret);
			s = m.Copy();

			s.ModPow(priv.d, priv.modulus);
			nBytes = (s.BitCount() + 7) / 8;
			// The output is a 4-byte length of 7, the ASCII bytes of ssh-rsa, a 4-byte length of
			// s, and then s most significant byte first: 15 + nBytes bytes in all.
			ret = new byte[15 + nBytes];
			BitTransform.Put32Bit(7, ret, 0);
			System.Text.Encoding.ASCII.GetBytes("ssh-rsa", 0, 7, ret, 0x04);
			BitTransform.Put32Bit(nBytes, ret, 0x0b);
			for (i = 0; i < nBytes; i++)
				ret[0x0f + i] = (byte)s.ByteAt(nBytes - 1 - i);
			return ret;
		}
	}
}
