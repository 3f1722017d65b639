/*
 * Static helpers move 32-bit values to and from four-byte groups, big-endian in the Put32Bit and
 * Get32Bit buffer methods and little-endian in To32Bit, plus helpers that reverse byte order and
 * shift right with zero fill.
 */
using System;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math
{
	abstract class BitTransform
	{
		/// <summary>
		/// Only the low 32 bits of value are written: 0x12345678 becomes bytes 12 34 56 78 from
		/// offset onward.
		/// </summary>
		public static void Put32Bit(long value, byte[] b, int offset)
		{
			b[offset	 ] = (byte) ((value & 0xff000000) >> 24);
			b[1 + offset] = (byte) ((value & 0x00ff0000) >> 16);
			b[2 + offset] = (byte) ((value & 0x0000ff00) >>  8);
			b[3 + offset] = (byte) ((value & 0x000000ff)	  );
		}

		public static byte[] Put32Bit(long value)
		{
			byte[] b = new byte[4];
			b[0] = (byte) ((value & 0xff000000) >> 24);
			b[1] = (byte) ((value & 0x00ff0000) >> 16);
			b[2] = (byte) ((value & 0x0000ff00) >>  8);
			b[3] = (byte) ((value & 0x000000ff)      );
			return b;
		}

		/// <summary>
		/// Reverses the four bytes in place, turning 12 34 56 78 into 78 56 34 12.
		/// </summary>
		public static void Xor32(byte[] b, int offset)
		{
			byte temp;
			temp		   = b[offset];
			b[offset	]  = b[3 + offset];
			b[3 + offset]  = temp;
			temp		   = b[1 + offset];
			b[1 + offset]  = b[2 + offset];
			b[2 + offset]  = temp;
		}

		public static long Get32Bit(long value)
		{
			return ((value & 0xff000000) >> 24) + ((value & 0x00ff0000) >> 8) + ((value & 0x0000ff00) << 8) + ((value & 0x000000ff) << 24);
		}

		public static void To32Bit(uint value, byte[] b, int offset)
		{
			b[offset + 3] = (byte) ((value & 0xff000000) >> 24);
			b[offset + 2] = (byte) ((value & 0x00ff0000) >> 16);
			b[offset + 1] = (byte) ((value & 0x0000ff00) >>  8);
			b[offset]	  = (byte) ((value & 0x000000ff)      );
		}

		public static uint To32Bit(byte[] buffer)
		{
			return To32Bit(buffer, 0);
		}

		public static uint To32Bit(byte[] buffer, int offset)
		{
			return (uint)((buffer[offset + 3]<<24) + (buffer[offset + 2] << 16) + (buffer[offset + 1] << 8) + buffer[offset]);
		}

		public static long Get32Bit(byte[] buffer, int offset)
		{
			return ((buffer[offset] & 0xffL) << 24)
				+  ((buffer[offset + 1] & 0xffL) << 16)
				+  ((buffer[offset + 2] & 0xffL) <<  8)
				+  ((buffer[offset + 3] & 0xffL)      );
		}

		public static long Get32Bit(byte[] value)
		{
			return Get32Bit(value, 0);
		}

		/// <summary>
		/// For negative n the arithmetic shift copies in sign bits, and adding 2 &lt;&lt; ~s (2 to
		/// the power 32 - s, because the count is masked to five bits) clears them: n = -16, s = 2
		/// gives -4 + 1073741824 = 0x3FFFFFFC.
		/// </summary>
		public static int LShift(int n, int s)
		{
			return n >= 0 ? n >> s : (n >> s) + (2 << ~s);
		}

		public static long LShift(long n, int s)
		{
			return n >= 0 ? n >> s : (n >> s) + (2L << ~s);
		}
	}
}
