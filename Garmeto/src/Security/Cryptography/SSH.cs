/*
 * Holds SSH public-key material and DSA signing and verification. SSH2Kex declares blob
 * conversion, Sign and Verify with defaults that return false or null, and SSH2KexDSA implements
 * them over p, q, g, y and private x. Keys reads a key blob from a file, stream or byte array,
 * picks the key class from its leading type string, and parses the public part and then the
 * private part. Export writes them in the same order, so the PrivateKey getter and setter
 * round-trip.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.IO;
using Garmeto.Protocols;
using Garmeto.Util;
using Garmeto.Math;
using Buffer = Garmeto.Util.Buffer;
namespace Garmeto.Security.Cryptography
{
	internal abstract class SSH2Kex
	{
		internal string Name;
		internal SSH2Kex()
		{
			Name = "none";
		}
		internal virtual bool Verify(ref byte[] hash,ref byte[] signature)
		{
			return false;
		}
		internal virtual bool FromBlob(ref Buffer b)
		{
			return false;
		}
		internal virtual bool FromSSHBlob(ref Buffer b)
		{
			return false;
		}
		internal virtual bool FromPrivateBlob(ref Buffer b)
		{
			return false;
		}
		internal virtual Buffer ToBlob()
		{
			return null;
		}
		internal virtual Buffer ToSSHBlob()
		{
			return null;
		}
		internal virtual Buffer ToPrivateBlob()
		{
			return null;
		}
		internal virtual byte[] Sign(ref byte[] data,int start,int len)
		{
			return null;
		}
	}
	internal class SSH2KexDSA : SSH2Kex
	{
		struct DSAKey
		{
			public BigNum p;
			public BigNum q;
			public BigNum g;
			public BigNum y;
			public BigNum x;
		}
		DSAKey Key;
		public SSH2KexDSA() 
		{
			Name = "ssh-dss";
		}
		internal override bool FromSSHBlob(ref Buffer b)
		{
			return FromBlob(ref b);
		}
		internal override bool FromBlob(ref Buffer b)
		{
			string type = b.GetString();
			// The blob must start with the type string, and any other name fails before the
			// numbers are read.
			if (type!="ssh-dss")
				return false;
			Key.p = b.GetBignum();
			Key.q = b.GetBignum();
			Key.g = b.GetBignum();
			Key.y = b.GetBignum();

			if (Key.p==null || Key.q==null || Key.g==null || Key.y==null)
				return false;
			return true;
		}

		internal override bool FromPrivateBlob(ref Buffer b)
		{
			Key.x = b.GetBignum();
			if (Key.x==null)
				return false;
			return true;
		}
		internal override Buffer ToSSHBlob()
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
		internal override bool Verify(ref byte[] data,ref byte[] signature)
		{
			DSAKey dsaKey = Key;
			if (dsaKey.p==null) return false;
			Buffer buf = new Buffer();
			buf.Append(ref signature);
			// A bare 40-byte signature is two 20-byte numbers; any other length must carry the
			// ssh-dss name, and four more bytes are skipped before the numbers.
			if (buf.Length!=40)
			{
				int sigOffset=0;
				string str;
				str=buf.GetString(ref sigOffset);
				if (str==null || str=="" || sigOffset!=7 || str!="ssh-dss")
				{
					return false;
				}
				buf.Consume(4);
			}
			
					// s from signature
			BigNum s = BigNum.FromBytes(buf.buff, buf.start, 20);
			if (s==null) 
				return false;
			buf.Consume(20);
			BigNum r = BigNum.FromBytes(buf.buff, buf.start, 20);
			if (r==null) 
				return false;
			buf.Consume(20);
			
			// Both numbers must lie between 1 and q-1, or the signature is rejected before any
			// modular arithmetic.
			if (s.CompareTo(BigNum.One()) < 0 || s.CompareTo(dsaKey.q) >= 0 ||
				r.CompareTo(BigNum.One()) < 0 || r.CompareTo(dsaKey.q) >= 0)
				return false;
			
			// Computes w as the inverse of r mod q, u2 = hash*w and u1 = s*w mod q, then (g^u2 *
			// y^u1 mod p) mod q, which must equal s.
			BigNum w = r.Copy();
			w.ModInv(dsaKey.q);
			
			byte [] sha = SSH.CalcSHA(ref data);
			BigNum hash = BigNum.FromBytes(sha);
			BigNum u2 =hash.Copy();
			
			u2.ModMult(u2, w, dsaKey.q);
			BigNum u1 = s.Copy();
			u1.ModMult(u1, w, dsaKey.q);
			
			BigNum XX = dsaKey.g.Copy();
			XX.ModPow(u2, dsaKey.p);
			
			BigNum YY = dsaKey.y.Copy();
			YY.ModPow(u1, dsaKey.p);
			
			BigNum XXXX = XX.Copy();
			XXXX.ModMult(XXXX, YY, dsaKey.p);
			
			BigNum rr  = XXXX.Copy();
			rr.ModMult(XXXX, BigNum.One(), dsaKey.q);
			if (rr.CompareTo(s)==0) // rr == s, therefore good sig
			{
				return true;
			}
			return false;
		}
		internal static byte[] CalcSHA512(ref byte[] buf,int offset, int count)
		{
			SHA512 alg = new SHA512Managed();
			return alg.ComputeHash(buf,offset,count);
		}

		internal override byte[] Sign(ref byte[] data,int start,int len)
		{
			byte[] sha = SSH.CalcSHA(ref data,start,len);
			RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider();
			
			// The nonce k comes from 64 random bytes hashed with SHA-512 and then reduced modulo
			// q.
			byte [] nonce = new byte[64];
			rand.GetBytes(nonce);
			nonce = CalcSHA512(ref nonce,0,nonce.Length); 
			
			BigNum x = BigNum.FromBytes(nonce, 0, 64);
			BigNum k = BigNum.bigmod(x, Key.q); 
			
			BigNum r = Key.g.Copy();
			r.ModPow(k, Key.p); 
			
			BigNum r2 = r.Copy();
			
			// r2, the first signature number, is g^k mod p reduced mod q.
			r2 = BigNum.bigmod(r, Key.q);
			BigNum s1 = BigNum.FromBytes(sha, 20);
			
			BigNum k2 = k.Copy();
			k2.ModInv(Key.q);
			
			// The second number combines x, r2 and the hash s1 through bigmuladd, then multiplies
			// the result by the inverse of k modulo q.
			BigNum ss = BigNum.bigmuladd(Key.x.bnum, r2.bnum, s1.bnum); 
			
			BigNum sss = BigNum.modmul(k2.bnum, ss.bnum, Key.q.bnum);  
			
			// The 55 bytes are a 4-byte length 7, the ASCII name at bytes 4 to 10, a 4-byte length
			// 40 at byte 11, r2 at bytes 15 to 34 and the second number at 35 to 54, each written
			// from ByteAt(19) down, so offset 0 puts ByteAt(19) at byte 15.
			byte[] retbuf = new byte[55];
			int offset;
			for(offset = 0; offset < 20; offset++)
			{
				retbuf[15+offset] = (byte)r2.ByteAt(19-offset);
				retbuf[35+offset] = (byte)sss.ByteAt(19-offset);
			}
			BitTransform.Put32Bit(7, retbuf, 0);
			Encoding.ASCII.GetBytes("ssh-dss", 0, 7, retbuf, 4);
			BitTransform.Put32Bit(40, retbuf, 11);
			return retbuf;
		} 
	}
	internal class Keys 
	{
		internal SSH2Kex m_Key;
		public Keys()
		{
		}
		internal void Empty()
		{
			m_Key = null;
		}
		
		internal void Load(string Filename)
		{
			// The finally block closes the file even when parsing throws.
			FileStream fs = new FileStream(Filename, FileMode.Open);
			try
			{
				Load(fs);
			}
			finally
			{
				fs.Close();
			}
		}
		private void Import(Buffer buffer)
		{
			try
			{
				string keytype = buffer.GetString();
				if (keytype=="ssh-rsa")
				{
					m_Key = new SSH2KexRSA();
					// Rewinds so FromBlob reads and checks the type string itself; the private
					// part is then read from where FromBlob stopped.
					buffer.start = 0; // quick hack
					if (!m_Key.FromBlob(ref buffer))
						throw new Exception("");
					m_Key.FromPrivateBlob(ref buffer);
				}
				else
				{
					if (keytype=="ssh-dss")
					{
						m_Key = new SSH2KexDSA();
						buffer.start = 0; // quick hack
						if (!m_Key.FromBlob(ref buffer))
							throw new Exception("");
						m_Key.FromPrivateBlob(ref buffer);
					}
					else
						throw new Exception("");
				}

			}
			catch (Exception)
			{
				// Any failure, an unknown type included, leaves no key loaded and surfaces as a
				// single format error.
				m_Key = null;
				throw new Exception("Invalid key format.");
			}
		}
		private Buffer Export()
		{
			Buffer r;
			if (m_Key == null) 
				throw new Exception("No key loaded.");
			r = m_Key.ToBlob();
			Buffer c;
			c = m_Key.ToPrivateBlob();
			
			// Public blob first, then private blob, the order Import reads them in.
			r.Append(ref c.buff, 0, c.Length);
			return r;
		}
		internal void Load(Stream KeyStream)
		{
			Buffer buffer = new Buffer();
			byte[] readbuffer = new byte[8192];
			try
			{
				// Takes a single Read of at most 8192 bytes and swallows read errors, so Import
				// gets whatever was appended, possibly nothing.
				int read = KeyStream.Read(readbuffer, 0, 8192);
				if (read > 0)
				{
					buffer.Append(ref readbuffer, 0, read);
				}
			}
			catch (Exception) {}
			Import(buffer);
		}
		
		public byte[] PrivateKey
		{
			get
			{
				byte[] ret;
				if (m_Key==null)
					return null;
				Buffer buffer = Export();
				ret = new byte[buffer.Length];
				Array.Copy(buffer.buff, ret, buffer.Length);
				return ret;
			}
			set
			{
				// Assigning null clears the key instead of parsing anything.
				if (value==null)
				{
					Empty();
					return;
				}
				Buffer b = new Buffer();
				b.Append(ref value);
				Import(b);
			}
		}
	}
}
