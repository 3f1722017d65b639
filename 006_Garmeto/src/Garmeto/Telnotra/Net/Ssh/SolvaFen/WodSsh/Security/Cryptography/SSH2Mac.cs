/*
 * Computes an HMAC over a packet sequence number and data, with the hash algorithm set by
 * subclasses through Hash. SetKey must run before Compute to fill the padded keys.
 */
using System;
using System.Security.Cryptography;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography {
	internal class SSH2Mac {
		private byte[] k_ipad;
		private byte[] k_opad;

		public int KeyLen;
		protected HashAlgorithm Hash;

		public SSH2Mac() {
			KeyLen = 0;
			k_ipad = new byte[64 + 1];
			k_opad = new byte[64 + 1];
		}

		public virtual void SetKey(byte[] Key) {
			// Longer keys are hashed first. Shorter ones leave zero bytes, which the XOR turns
			// into plain pad bytes.
			if(Key.Length > 64) {
				Key = ComputeHash(Key);
			}

			Array.Copy(Key, k_ipad, Key.Length);
			Array.Copy(Key, k_opad, Key.Length);

			for(int i = 0; i < 64; i++) {
				k_ipad[i] ^= 0x36;
				k_opad[i] ^= 0x5c;
			}
		}

		public virtual byte[] Compute(int seqno, byte[] data) {
			byte[] b;

			// The inner input is ipad, the 4-byte sequence number, then data. The outer input is
			// opad followed by the inner digest.
			b = new byte[data.Length + 64 + 4];
			Array.Copy(k_ipad, b, 64);
			byte[] seq_b = BitTransform.Put32Bit(seqno);
			Array.Copy(seq_b, 0, b, 64, 4);
			Array.Copy(data, 0, b, 68, data.Length);

			byte[] temp = ComputeHash(b);

			b = new byte[64 + temp.Length];

			Array.Copy(k_opad, b, 64);
			Array.Copy(temp, 0, b, 64, temp.Length);

			return ComputeHash(b);
		}

		public virtual byte[] ComputeHash(byte[] data) {
			return Hash.ComputeHash(data);
		}
	}
}
