/*
 * Abstract base for SSH1 block ciphers. Subclasses supply SetKey, Encrypt and Decrypt. The static
 * helpers split an 8-byte block into two big-endian ints and join them back, and copy or XOR byte
 * ranges.
 */
using System;

namespace Garmeto.Security.Cryptography
{
	/// <summary>	
	/// SSH1の暗号の基底クラス（共通部分）
	/// </summary>
	internal abstract class SSH1Cipher
	{
		public string Name;

		public abstract void SetKey(byte[] key);
		public abstract void Encrypt(byte[] clearText, byte[] cipherText);
		public abstract void Decrypt(byte[] clearText, byte[] cipherText);

		public SSH1Cipher(byte[] Key)
		{
		}

		public SSH1Cipher()
		{
		}

		protected static int ToInt(byte[] buffer, int offset)
		{
			// Bytes widen to int without sign extension, so 01 02 03 04 gives 0x01020304. A first
			// byte of 0x80 or more makes the result negative.
			return ((((buffer[offset + 0] << 24) + (buffer[offset + 1] << 16)) + (buffer[offset + 2] << 8)) + buffer[offset + 3]);
		}

		protected static int[] ToInts(byte[] buffer, int offset)
		{
			int[] v = new int[2];
			v[0] = ToInt(buffer, offset);
			v[1] = ToInt(buffer, offset + 4);
			return v;
		}

		protected static byte[] ToByte(int value)
		{
			byte[] buffer = new byte[4];
			// The long mask keeps only bits 24 to 31 of the sign-extended value, so -1 still
			// yields 0xFF here.
			buffer[0] = (byte) ((value & 0xff000000L) >> 0x18);
			buffer[1] = (byte) ((value & 0xff0000) >> 0x10);
			buffer[2] = (byte) ((value & 0xff00) >> 8);
			buffer[3] = (byte) (value & 0xff);
			return buffer;
		}

		protected static byte[] ToBytes(int[] values)
		{
			byte[] buffer = new byte[8];
			ToByte(values[0]).CopyTo(buffer, 0);
			ToByte(values[1]).CopyTo(buffer, 4);
			return buffer;
		}

		public static void copyBlock(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			for (int i = 0; i < len; i++)
			{
				dst[dstOff + i] = src[srcOff + i];
			}
		}

		public static void xorBlock(byte[] a, int aOff, byte[] b, int bOff, byte[] dst, int dstOff, int len)
		{
			// Each byte is read before it is written, so dst may be a or b at the same offset for
			// an in-place XOR.
			for (int i = 0; i < len; i++)
			{
				dst[dstOff + i] = (byte) (a[aOff + i] ^ b[bOff + i]);
			}
		}
	}
}
