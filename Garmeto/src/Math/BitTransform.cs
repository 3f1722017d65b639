/*
 * Converts between 32-bit values and four-byte arrays: Put32Bit and Get32Bit use big-endian order,
 * To32Bit uses little-endian order, Xor32 reverses four bytes in place, and LShift gives an
 * unsigned right shift on signed integers.
 */
using System;

namespace Garmeto.Math
{
	internal abstract class BitTransform
	{
		public static void Put32Bit(long value,byte[] b,int offset)
		{
			b[offset]=(byte)((value&0xFF000000)>>24);
			b[1+offset]=(byte)((value&0x00FF0000)>>16);
			b[2+offset]=(byte)((value&0x0000FF00)>>8);
			b[3+offset]=(byte)(value&0x000000FF);
		}

		public static byte[] Put32Bit(long value)
		{
			byte[] b=new byte[4];
			b[0]=(byte)((value&0xFF000000)>>24);
			b[1]=(byte)((value&0x00FF0000)>>16);
			b[2]=(byte)((value&0x0000FF00)>>8);
			b[3]=(byte)(value&0x000000FF);
			return b;
		}

		public static void Xor32(byte[] b,int offset)
		{
			byte tmp=b[offset];
			b[offset]=b[3+offset];
			b[3+offset]=tmp;
			tmp=b[1+offset];
			b[1+offset]=b[2+offset];
			b[2+offset]=tmp;
		}

		/// <summary>
		/// Swaps the byte order of the low 32 bits, so 0x11223344 becomes 0x44332211.
		/// </summary>
		public static long Get32Bit(long value)
		{
			return ((value&0xFF000000) >> 24) + ((value&0x00FF0000) >> 8) + ((value&0x0000FF00) << 8) + ((value&0x000000FF) << 24);
		}
		public static void To32Bit(uint value,byte[] b,int offset)
		{
			b[offset+3]=(byte)((value&0xFF000000)>>24);
			b[offset+2]=(byte)((value&0x00FF0000)>>16);
			b[offset+1]=(byte)((value&0x0000FF00)>>8);
			b[offset]=(byte)(value&0x000000FF);
		}
		public static uint To32Bit(byte[] buffer)
		{
			return To32Bit(buffer,0);
		}
		public static uint To32Bit(byte[] buffer,int offset)
		{
			return ((uint)buffer[offset+3]<<24)+((uint)buffer[offset+2]<<16)+((uint)buffer[offset+1]<<8)+(uint)buffer[offset];
		}
		public static long Get32Bit(byte[] buffer,int offset)
		{
			return ((long)buffer[offset]<<24)+((long)buffer[offset+1]<<16)+((long)buffer[offset+2]<<8)+(long)buffer[offset+3];
		}
		public static long Get32Bit(byte[] value)
		{
			return Get32Bit(value,0);
		}
		public static int LShift(int n,int s)
		{
			if( n>=0 )
				return n >> s;
			else
				return (n >> s) + (2<<~s);
		}
		public static long LShift(long n,int s)
		{
			if( n>=0 )
				return n >> s;
			else
				return (n >> s) + (2L<<~s);
		}
	}
}
