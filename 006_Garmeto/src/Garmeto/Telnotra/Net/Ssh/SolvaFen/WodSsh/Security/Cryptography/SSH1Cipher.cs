/*
 * Base class for SSH1 block ciphers. Subclasses supply SetKey, Encrypt and Decrypt. The protected
 * helpers convert between big-endian bytes and 32-bit ints, and the public ones copy or XOR byte
 * ranges.
 */
using System;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography {
	internal abstract class SSH1Cipher {
		public string Name;

		public SSH1Cipher(byte[] Key) {}
		public SSH1Cipher() {}

		public abstract void SetKey(byte[] key);
		public abstract void Encrypt(byte[] clearText, byte[] cipherText);
		public abstract void Decrypt(byte[] clearText, byte[] cipherText);

		/// <summary>
		/// Reads four bytes as a big-endian int. For example, bytes 12 34 56 78 give 0x12345678.
		/// The buffer needs offset+3 in range.
		/// </summary>
		protected static int ToInt(byte[] buffer, int offset)
		{
			return ((((int)buffer[offset]) & 0xff) << 24) 
				| ((((int)buffer[offset+1]) & 0xff) << 16)
				| ((((int)buffer[offset+2]) & 0xff) << 8)
				| (((int)buffer[offset+3]) & 0xff);
		}

		/// <summary>
		/// Splits an 8-byte block at offset into two big-endian ints, high half first.
		/// </summary>
		protected static int[] ToInts(byte[] buffer, int offset)
		{
			int[] values = { ToInt(buffer, offset), ToInt(buffer, offset + 4) };
			return values;
		}

        /// <summary>
        /// Inverse of ToInt: 0x12345678 gives the bytes 12 34 56 78.
        /// </summary>
        protected static byte[] ToByte(int value)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)((value & 0xFF000000) >> 24);
            bytes[1] = (byte)((value & 0x00FF0000) >> 16);
            bytes[2] = (byte)((value & 0x0000FF00) >> 8);
            bytes[3] = (byte)(value & 0x000000FF);
            return bytes;
        }

        protected static byte[] ToBytes(int[] values)
        {
            byte[] bytes = new byte[8];
            ToByte(values[0]).CopyTo(bytes, 0);
            ToByte(values[1]).CopyTo(bytes, 4);
            return bytes;
        }

		public static void copyBlock(byte[] src, int srcOff, byte[] dst, 
		int dstOff, int len) {
			for(int i = 0; i < len; i++) {
				dst[dstOff + i] = src[srcOff + i];
			}
		}

		/// <summary>
		/// Each byte is read before it is written, so dst may be a or b at the same offset.
		/// </summary>
		public static void xorBlock(byte[] a, int aOff, byte[] b, int bOff, 
		byte[] dst, int dstOff, int len) {
			for(int i = 0; i < len; i++) {
				dst[dstOff + i] = (byte)(a[aOff + i] ^ b[bOff + i]);
			}
		}
	}
}
