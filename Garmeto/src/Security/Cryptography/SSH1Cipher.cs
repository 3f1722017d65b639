/*
 * Base for the SSH1 block ciphers that SSH1Packet drives through Encrypt and Decrypt, plus static
 * helpers that convert between bytes and big-endian 32-bit words and copy or XOR byte ranges. In
 * SSH1Packet, the first array passed to either method is the input and the second, of equal
 * length, receives the output.
 */
namespace Garmeto.Security.Cryptography
{
    using System;

    /// <summary>
    /// SSH1 Cipher class, used as an abstract class.
    /// </summary>
	internal abstract class SSH1Cipher
	{
        public string Name;

        public SSH1Cipher(byte[] Key)
        {
        }

        public SSH1Cipher()
        {
        }

        public abstract void SetKey(byte[] key);

        public abstract void Encrypt(byte[] clearText, byte[] cipherText);
        public abstract void Decrypt(byte[] clearText, byte[] cipherText);

        protected static int ToInt(byte[] buffer, int offset)
        {
            // Big-endian: bytes 01 02 03 04 give 0x01020304. A first byte of 0x80 or more makes
            // the int negative, and adding instead of ORing is still correct because the shifted
            // parts never overlap.
            return ((buffer[offset] << 24) + (buffer[offset + 1] << 16) +
                    (buffer[offset + 2] << 8) + (buffer[offset + 3]));
        }

        protected static int[] ToInts(byte[] buffer, int offset)
        {
            int[] a = new int[2];

            a[0] = ToInt(buffer, offset);
            a[1] = ToInt(buffer, offset + 4);

            return a;
        }
        
        protected static byte[] ToByte(int value)
        {
            byte[] a = new byte[4];

            // The uint mask promotes the expression to long, so each shift sees a masked,
            // non-negative value and yields 0..255 even for negative ints; ToByte(ToInt(b, 0))
            // reproduces b's first four bytes.
            a[0] = (byte)((value & 0xff000000) >> 24);
            a[1] = (byte)((value & 0x00ff0000) >> 16);
            a[2] = (byte)((value & 0x0000ff00) >> 8);
            a[3] = (byte)((value & 0x000000ff));
            
            return a;
        }

        protected static byte[] ToBytes(int[] values)
        {
            byte[] a=new byte[8];
            ToByte(values[0]).CopyTo(a, 0);
            ToByte(values[1]).CopyTo(a,4);

            return a;
        }

        public static void copyBlock(
            byte[]  src,
            int     srcOff,
            byte[]  dst,
            int     dstOff,
            int     len)
        {
            // Only the array indexer checks bounds, so a range that overruns either array throws
            // IndexOutOfRangeException partway through the copy.
            for(int n=0;n<len;n++)
            {
                dst[dstOff+n]=src[srcOff+n];
            }
        }

		public static void xorBlock(
                byte[]  a,
                int     aOff, 
                byte[]  b,
                int     bOff,
                byte[]  dst,
                int     dstOff,
                int     len)
		{
            for(int n=0;n<len;n++)
            {
                // Each position is read before it is written, so dst may be the same array and
                // offset as a or b.
                dst[dstOff+n]=(byte) (a[aOff+n]^b[bOff+n]);
            }
		}
	}
}
// End of file.
