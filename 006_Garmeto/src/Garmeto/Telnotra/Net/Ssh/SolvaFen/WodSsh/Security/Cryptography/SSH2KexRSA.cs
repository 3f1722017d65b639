/*
 * Implements the ssh-rsa host-key algorithm. Key parts are read from and written to Buffers in two
 * public layouts and one private layout, all sharing the Key struct. Sign pads a 20-byte hash into
 * a block and raises it to d. Verify raises a signature to e and checks the same layout. A public
 * blob must be loaded before Verify, and before Sign a private blob as well, since Sign also needs
 * the modulus.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols;
using Buffer = Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util.Buffer;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography {
	internal class SSH2KexRSA : SSH2Kex {
		private struct RSAKey {
			public BigNum exponent;		// e
			public BigNum modulus;		// n
			// private key components
			public BigNum d;			// the private exponent
			public BigNum p;
			public BigNum q;
			public BigNum dmp1;			// d mod p-1             
			public BigNum dmq1;			// d mod q-1             
			public BigNum iqmp;			// (inverse of q) mod p  
		}

		private RSAKey Key;
		private int ASN1_LEN;

		/// <summary>
		/// These sixteen bytes sit between the 0xff padding and the 20-byte hash in both Sign and
		/// Verify.
		/// </summary>
		private static byte[] asn1_codes = new byte[] {
			0x00, 0x30, 0x21, 0x30, 0x09, 0x06, 0x05, 0x2b,
			0x0e, 0x03, 0x02, 0x1a, 0x05, 0x00, 0x04, 0x14
		};

		public SSH2KexRSA() : base() { 
			Name = "ssh-rsa";
			ASN1_LEN = asn1_codes.Length;
		}

		/// <summary>
		/// Reads the modulus before the exponent, the reverse of FromSSHBlob. Each reader therefore
		/// matches only its own writer, ToBlob or ToSSHBlob.
		/// </summary>
		internal override bool FromBlob(ref Buffer b) {
			String tmp;

			tmp = b.GetString();
			if(tmp != "ssh-rsa") {
				return false;
			}

			Key.modulus = b.GetBignum();
			Key.exponent = b.GetBignum();
			if(Key.exponent == null || Key.modulus == null) {
				return false;
			}

			return true;
		}

		internal override bool FromSSHBlob(ref Buffer b) {
			String tmp;
            
			tmp = b.GetString();
			if(tmp != "ssh-rsa") {
				return false;
			}

			Key.exponent = b.GetBignum();
			Key.modulus = b.GetBignum();

			if(Key.exponent == null || Key.modulus == null) {
				return false;
			}

			return true;
		}
    
		/// <summary>
		/// Reads only the private parts; the public ones come from another blob. Parts read before
		/// a null one stay set when this returns false.
		/// </summary>
		internal override bool FromPrivateBlob(ref Buffer b) {
			Key.d = b.GetBignum();
			Key.p = b.GetBignum();
			Key.q = b.GetBignum();
			Key.dmp1 = b.GetBignum();
			Key.dmq1 = b.GetBignum();
			Key.iqmp = b.GetBignum();

			if(Key.d == null || Key.p == null || Key.q == null ||
				Key.dmp1 == null || Key.dmq1 == null || Key.iqmp == null) {
				return false;
			}
			return true;
		}

		internal override Buffer ToBlob() {
			Buffer buffer = new Buffer();

			buffer.PutString("ssh-rsa");
			buffer.PutBignum(Key.modulus);
			buffer.PutBignum(Key.exponent);

			return buffer;
		}

		internal override Buffer ToSSHBlob() {
			Buffer buffer = new Buffer();

			buffer.PutString("ssh-rsa");
			buffer.PutBignum(Key.exponent);
			buffer.PutBignum(Key.modulus);

			return buffer;
		}

		internal override Buffer ToPrivateBlob() {
			Buffer buffer = new Buffer();

			buffer.PutBignum(Key.d);
			buffer.PutBignum(Key.p);
			buffer.PutBignum(Key.q);
			buffer.PutBignum(Key.dmp1);
			buffer.PutBignum(Key.dmq1);
			buffer.PutBignum(Key.iqmp);
    
			return buffer;
		}

		internal override bool Verify(
			ref byte[] data, 
			ref byte[] signature
		) {
			Buffer buf = new Buffer();
			BigNum n;
            
			if(Key.modulus.BitCount() < 768) {
				/* Size does not match */
				return false;
			}

			// The signature is itself a blob: a type string, then the signature number.
			buf.Append(ref signature);

			/* Blob is in signature */
			String type = buf.GetString();
			if(type != Name) {
				return false;
			}
			n = buf.GetBignum();
			if(n == null) {
				return false;
			}
		    
			/* Do the RSA magic */
			n.ModPow(Key.exponent, Key.modulus);

			// Checks only clear valid and never return early, so a mismatch in any byte gives
			// false.
			bool valid = true;
			// ByteAt(0) is the lowest byte. For a 1024-bit modulus, len is 128: byte 127 must be
			// 0, byte 126 must be 1, bytes 125 to 36 must be 0xff, bytes 35 to 20 the table and
			// bytes 19 to 0 the hash.
			int len = (Key.modulus.BitCount()+7)/8;
			int j; int i;

			if(n.ByteAt(len - 1) != 0) {
				valid = false;
			}
			if(n.ByteAt(len - 2) != 1) {
				valid = false;
			}

			for(j = len - 3; j >= 20 + ASN1_LEN; j--) {
				if(n.ByteAt(j) != 0xff) {
					valid = false;
				}
			}

			for(j = 20 + ASN1_LEN - 1, i = 0; j >= 20; j--, i++) {
				if(n.ByteAt(j) != asn1_codes[i]) {
					valid = false;
				}
			}

			SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
			byte[] hash = sha.ComputeHash(data, 0, data.Length);

			// hash[0] is compared with ByteAt(19), so the hash is stored most significant first.
			for(j = 19; j >= 0; j--) {
				if(n.ByteAt(19 - j) != hash[j]) {
					valid = false;
				}
			}

			return valid;
		}

		internal override byte[] Sign(ref byte[] data, int start, int len) {
			RSAKey key = Key;
			byte[] block;
			int size, i, j;
			BigNum input = null;
			BigNum output = null;

			byte[] hash = SSH.CalcSHA(ref data, start, len);

			// The block is one byte shorter than the modulus, which keeps it below n. For 1024
			// bits, size is 127: block[0]=1, 0xff at 1 to 90, the table at 91 to 106 and the hash
			// at 107 to 126.
			size = (key.modulus.BitCount() - 1) / 8;
			block = new byte[size];
			block[0] = 1;

			for(i = 1; i < size - 20 - ASN1_LEN; i++) {
				block[i] = 0xff;
			}

			for(i = size - 20 - ASN1_LEN, j = 0; i < size - 20; i++, j++) {
				block[i] = asn1_codes[j];
			}

			for(i = size - 20, j = 0; i < size; i++, j++) {
				block[i] = hash[j];
			}

			input = BigNum.FromBytes(block);
			output = input.Copy();
			output.ModPow(key.d, key.modulus);

			// The result is wrapped as a blob: length 7, "ssh-rsa", the signature length, then its
			// bytes most significant first. size comes from the bit count, so leading zero bytes
			// are dropped.
			size = (output.BitCount() + 7) / 8;
			block = new byte[15 + size];
			BitTransform.Put32Bit(7L, block, 0);
			Encoding.ASCII.GetBytes("ssh-rsa", 0, 7, block, 4);
			BitTransform.Put32Bit((long)size, block, 11);

			for(i = 0; i < size; i++) {
				block[15 + i] = (byte)output.ByteAt(size - 1 - i);
			}

			return block;
		}
	}
}
