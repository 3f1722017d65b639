namespace Garmeto.Math
{
	using System;

	abstract internal class BitTransform
	{
                                                        
		/// <summary>
		/// Escribir un entero de 32 bit en 4 bytes
		/// </summary>
		/// <param name="value">Entero de 32 bits</param>
		/// <param name="b">Buffer para escribir los datos</param>
		/// <param name="offset">Relativo al inicio del buffer</param>
		public static void Put32Bit (long value, byte[] b, int offset)
		{
			// Writes the value's low 32 bits big-endian: 0x01020304 gives 01 02 03 04.
			b[offset] = (byte)((value & 0xFF000000) >> 24);
			b[1 + offset] = (byte)((value & 0xFF0000) >> 16);
			b[2 + offset] = (byte)((value & 0xFF00) >> 8);
			b[3 + offset] = (byte)(value & 0xFF);
		} 
	
		/// <summary>
		/// Escribir un entero de 32 bit en 4 bytes.
		/// </summary>
		/// <param name="value">Entero de 32 bits</param>
		/// <returns>Un array de bytes con 4 bytes</returns> 
		public static byte[] Put32Bit (long value)
		{
			byte[] b = new byte[4];
			b[0] = (byte)((value & 0xFF000000) >> 24);
			b[1] = (byte)((value & 0xFF0000) >> 16);
			b[2] = (byte)((value & 0xFF00) >> 8);
			b[3] = (byte)(value & 0xFF);
			return b;
		} // put32Bit

		/// <summary>
		/// Invertir los valores almacenados en 4 bytes
		/// </summary>
		/// <param name="b">Buffer con los datos</param>
		/// <param name="offset">Relativo al inicio del buffer</param>
		public static void Xor32 (byte[] b, int offset)
		{
			byte tmp = b[offset];
			b[offset] = b[3 + offset];
			b[3 + offset] = tmp;
			tmp = b[1 + offset];
			b[1 + offset] = b[2 + offset];
			b[2 + offset] = tmp;
		} // xor32

		/// <summary>
		/// Obtener un entero de 32 bits. No usar para reordering de bytes
		/// </summary>
		/// <param name="value">Entero de 32 bits</param>
		/// <returns>Entero de 32 bits</returns>
		public static long Get32Bit (long value)
		{
			// Swaps the byte order of the low 32 bits: 0x11223344 gives 0x44332211.
			return ((value & 0xFF000000) >> 24) + ((value & 0xFF0000) >> 8) + ((value & 0xFF00) << 8) + ((value & 0xFF) << 24);
		} // get32Bit
      
		//// put a 32-bit (unsigned) number into 4 bytes (serializing 32 bits number)
		/// <summary>
		/// Escribir un entero largo en 4 bytes
		/// </summary>
		/// <param name="value">Entero largo</param>
		/// <param name="b">Buffer de los datos</param>
		/// <param name="offset">Relativo al inicio del buffer</param>
		public static void To32Bit (uint value, byte[] b, int offset)
		{
			// Little-endian counterpart of Put32Bit: 0x01020304 is written as 04 03 02 01.
			b[offset + 3] = (byte)((value & 0xFF000000) >> 24);
			b[offset + 2] = (byte)((value & 0xFF0000) >> 16);
			b[offset + 1] = (byte)((value & 0xFF00) >> 8);
			b[offset] = (byte)(value & 0xFF);
		}

		/// <summary>
		/// Obtener un entero de 4 bytes
		/// </summary>
		/// <param name="buffer">Buffer de datas</param>
		/// <returns>Entero largo</returns>
		public static uint To32Bit (byte[] buffer)
		{
			return To32Bit (buffer, 0);
		} // get32Bit


		/// <summary>
		/// Obtener un entero de 4 bytes
		/// </summary>
		/// <param name="buffer">Buffer de datas</param>
		/// <param name="offset">Relativo al inicio del buffer</param>
		/// <returns>Entero largo</returns>
		public static uint To32Bit (byte[] buffer, int offset)
		{
			return (uint)((((uint)buffer[offset + 3]) << 24) + (((uint)buffer[offset + 2]) << 16) + (((uint)buffer[offset + 1]) << 8) + buffer[offset]);
		} // get32Bit

		public static long Get32Bit (byte[] buffer, int offset)
		{
			// Reads four bytes big-endian; the result always lies between 0 and 0xFFFFFFFF.
			return (((long)buffer[offset]) << 24) + (((long)buffer[offset + 1]) << 16) + (((long)buffer[offset + 2]) << 8) + buffer[offset + 3];
		}

		public static long Get32Bit (byte[] value)
		{
			return Get32Bit (value, 0);
		}
		//   read byte[] as big-endian integer , 32 bit, value may negative or positive.
		//   find byte[] in big-ending and convert it to little endian

		public static int LShift (int n, int s)
		{
			// For negative n this adds a correction term to the arithmetic shift to approximate a
			// logical right shift.
			if (n >= 0)
				return n >> s;

			return (n >> s) + (2 << ~s);
		}

		public static long LShift (long n, int s)
		{
			if (n >= 0)
				return n >> s;

			return (n >> s) + (2L << ~s);
		}

	} // BitTransform

}
