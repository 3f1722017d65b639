/*
 * Handles RSA keys for SSH: it reads and writes public keys in two field orders, reads and writes
 * the private components, checks PKCS#1 SHA-1 signatures and makes them. All methods share the
 * single Key struct, so a public blob must be loaded before Verify, and d and modulus before Sign.
 * Verify raises the signature to the public exponent and checks the result byte by byte, from the
 * top marker bytes down to the digest.
 */
using System;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using Garmeto.Net.Sockets;
using Garmeto.Util;
using Garmeto.Protocols;
using Garmeto.Math;

namespace Garmeto.Security.Cryptography
{
	/// <summary>RSA public key algorithm.</summary> 
	internal class SSH2KexRSA:SSH2Kex
	{
		RSAKey Key;

		// ASN1 DigestInfo prefix of SHA1
		static byte[] asn1_codes = {0, 0x30, 0x21, 0x30, 0x9, 0x6, 0x5, 0x2B, 0xE, 0x3, 0x2, 0x1A, 0x5, 0x0, 0x4, 0x14};
		/// <summary>
		/// Length of the prefix above (16 bytes); its leading zero serves as the separator byte
		/// that ends the 0xFF run.
		/// </summary>
		int ASN1_LEN;

		private struct RSAKey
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

		public SSH2KexRSA()
		{
			Name = "ssh-rsa";
			ASN1_LEN = asn1_codes.Length;
		}

		/// <summary>
		/// Reads the modulus before the exponent, the reverse of FromSSHBlob. A wrong name or a
		/// missing number returns false, but fields read before the failure stay in Key.
		/// </summary>
		internal override bool FromBlob(ref Garmeto.Util.Buffer b)
		{
			string s = b.GetString();
			if(s != "ssh-rsa")
				return false;

			Key.modulus = b.GetBignum();
			Key.exponent = b.GetBignum();
			if(Key.exponent == null || Key.modulus == null)
				return false;
			
			return true;
		}

		internal override bool FromSSHBlob(ref Garmeto.Util.Buffer b)
		{
			string s = b.GetString();
			if(s != "ssh-rsa")
				return false;

			Key.exponent = b.GetBignum();
			Key.modulus = b.GetBignum();
			if(Key.exponent == null || Key.modulus == null)
				return false;
			
			return true;
		}

		/// <summary>
		/// No name prefix here; the six numbers come in the same order ToPrivateBlob writes them.
		/// </summary>
		internal override bool FromPrivateBlob(ref Garmeto.Util.Buffer b)
		{
			Key.d = b.GetBignum();
			Key.p = b.GetBignum();
			Key.q = b.GetBignum();
			Key.dmp1 = b.GetBignum();
			Key.dmq1 = b.GetBignum();
			Key.iqmp = b.GetBignum();
			if(Key.d == null || Key.p == null || Key.q == null || Key.dmp1 == null || Key.dmq1 == null || Key.iqmp == null)
				return false;
			
			return true;
		}

		/// <summary>Returns the public key blob for this key.</summary>
		internal override Garmeto.Util.Buffer ToBlob()
		{
			Garmeto.Util.Buffer pubkeyblob = new Garmeto.Util.Buffer();

			pubkeyblob.PutString("ssh-rsa");
			pubkeyblob.PutBignum(Key.modulus);
			pubkeyblob.PutBignum(Key.exponent);
			return pubkeyblob;
		}

		internal override Garmeto.Util.Buffer ToSSHBlob()
		{
			Garmeto.Util.Buffer b = new Garmeto.Util.Buffer();

			b.PutString("ssh-rsa");
			b.PutBignum(Key.exponent);
			b.PutBignum(Key.modulus);
			return b;
		}

		internal override Garmeto.Util.Buffer ToPrivateBlob()
		{
			Garmeto.Util.Buffer b = new Garmeto.Util.Buffer();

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
		// Verify the signature, PKCS#1
			Garmeto.Util.Buffer b = new Garmeto.Util.Buffer();
			int i, j;

			// Moduli under 768 bits are refused before the signature is parsed.
			if(Key.modulus.BitCount() < 768)
				return false;
		
			b.Append(ref signature);
			string s = b.GetString();
			if(s != "ssh-rsa")
				return false;

			BigNum string_n = b.GetBignum();
			if(string_n == null)
				return false;

			// The result is read back from string_n itself.
			string_n.ModPow(Key.exponent, Key.modulus);
			bool correct = true;
			// x is the modulus length in bytes, and ByteAt counts from the least significant byte.
			// For a 1024-bit modulus, x is 128: byte 127 must be 0, byte 126 must be 1, bytes 125
			// to 36 must be 0xFF, bytes 35 to 20 must match the prefix, and bytes 19 to 0 hold the
			// digest.
			int x = ((Key.modulus.BitCount()+7)/8);
			if(string_n.ByteAt(x - 1) != 0)
				correct = false;
			if(string_n.ByteAt(x - 2) != 1) 
				correct = false;
			for(i = x - 3; i >= 20 + ASN1_LEN; i--) 
				if(string_n.ByteAt(i) != (byte)0xFF) 
					correct = false;

			for(i = 20 +(ASN1_LEN - 1), j = 0; i >= 20;--i, ++j) 
				if(string_n.ByteAt(i) != asn1_codes[j]) 
					correct = false;

			SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
			byte[] digest = sha1.ComputeHash(data, 0, data.Length);
			// digest[19] is compared with byte 0, so the digest sits big-endian at the low end.
			for(i = 19; i >= 0; i--)
				if (string_n.ByteAt(19 - i) != digest[i])
					correct = false;

			return correct;
		}

		/// <summary>
		/// Only len bytes starting at index start are hashed. Requires d and modulus
		/// to be loaded.
		/// </summary>
		internal override byte[] Sign(ref byte[] data, int start, int len)
		{
			RSAKey k = this.Key;
			byte[] padded;
			int i, j, padded_len;
			BigNum num = null, sig_num = null;

			byte[] digest = Protocols.SSH.CalcSHA(ref data, start, len);

			// add padding 0x01FF..FF0<ASN1 payload><SHA1>
			padded_len = (k.modulus.BitCount()-1) / 8;
			padded = new byte[padded_len] ;
			padded[0] = 0x01;
			
			for(i = 1; i < padded_len - 20 - ASN1_LEN; i++) 
				padded[i] = 0xFF;

			i=padded_len - 20 - ASN1_LEN;
			j=0;
			while(i < padded_len - 20) {
				padded[i] = asn1_codes[j];
				i=i+1;
				j=j+1;
			}
			i = padded_len - 20;
			j = 0;
			while(i < padded_len) {
				padded[i] = digest[j];
				i=i+1;
				j=j+1;
			}
			num = BigNum.FromBytes(padded);
			
			// sign
			sig_num = num.Copy();
			sig_num.ModPow(k.d, k.modulus);

			//make result
			padded_len = (sig_num.BitCount() + 7) / 8;
			// 15 header bytes: the 4-byte length 7, the text "ssh-rsa", and the 4-byte signature
			// length; the signature bytes then follow, most significant first.
			padded = new byte[15 + padded_len];
			
			BitTransform.Put32Bit(7, padded, 0);
			Encoding.ASCII.GetBytes("ssh-rsa", 0, 7, padded, 4);
			
			BitTransform.Put32Bit(padded_len, padded, 4 + 7);
			for(i = 0; i < padded_len; i++) {
				padded[15 + i] = (byte)sig_num.ByteAt(padded_len-1-i);
			}
			
			return padded;
		}
	}
}
