using System;
using Garmeto.Math;

namespace Garmeto.Util
{
    /// <summary>
    /// SSH Buffer
    /// </summary>
    internal class Buffer
    {
        internal byte[] buff;
        internal int start;
        internal int length;

        public int Length
        {
            get
            {
                return length - start;
            }
        }
        internal int alloclen = 32768;

        /// <summary>
        /// Initialisation
        /// </summary>
        public Buffer()
        {
            Clear();
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        /// <param name="buffer">Buffer</param>
        public Buffer(ref byte[] buffer) : this(ref buffer, buffer.Length)
        {
        }

        /// <summary>
        /// Initialisation
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="len">Length</param>
        public Buffer(ref byte[] buffer, int len)
        {
            buff = new byte[len];
            alloclen = len;
            Append(ref buffer, 0, len);
        }


        /// <summary>
        /// Consume
        /// </summary>
        /// <param name="i"></param>
        public void Consume(int i)
        {
            start += i;
            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            if (start == length)
            {
                start = 0; length = 0;
            }
        }

        /// <summary>
        /// Check buffer length, reset buffer if no data present
        /// </summary>
        private void CheckLen()
        {
            if (length - start == 0)
            {
                start = length = 0;
            }
        }


        /// <summary>
        /// Clear buffer
        /// </summary>
        public void Clear()
        {
            start = 0;
            if (buff == null) buff = new byte[alloclen];
            length = 0;
        }


        /// <summary>
        /// Append Space
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public int AppendSpace(int len)
        {
            if (start == length)
            {
                start = 0;
                length = 0;
            }
            if (length + len > alloclen)
            {

                alloclen += 32768;

                byte[] inbuffer = new byte[alloclen + buff.Length];
                buff.CopyTo(inbuffer, 0);
                buff = null;

                buff = inbuffer;
                AppendSpace(len);

            }
            return start;
        }

        /// <summary>
        /// Append string
        /// </summary>
        /// <param name="s">String</param>
        public void Append(string s)
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(s);
            Append(ref b, 0, b.Length);
        }

        /// <summary>
        /// Append Data
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="offset">Offset</param>
        /// <param name="len">Length</param>
        public void Append(ref byte[] buffer, int offset, int len)
        {
            try
            {
                if (length + len > alloclen)
                {
                    AppendSpace(len);
                }
            }
            catch (Exception) { }
            Array.Copy(buffer, offset, buff, length, len);
            length += len;

            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
        }


        /// <summary>
        /// Compact buffer if too big.
        /// </summary>
        public void Compact()
        {
            if (length <= 65536)
            {
                return;
            }
            alloclen = 32768;
            int nlen = Length;
            byte[] b = new byte[32768 + Length];
            Array.Copy(buff, start, b, 0, Length);
            buff = null;
            buff = b;

            start = 0;                          // reset start and length
            length = nlen;
        }

        /// <summary>
        /// Append Data
        /// </summary>
        /// <param name="buffer">Buffer</param>
        public void Append(ref byte[] buffer)
        {
            Append(ref buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Append Data
        /// </summary>
        /// <param name="b">Buffer</param>
        public void Append(byte b)
        {
            byte[] buffer = new byte[1];
            buffer[0] = b;
            Append(ref buffer);
        }

        /// <summary>
        /// Get Bytes
        /// </summary>
        /// <param name="len">Lenght</param>
        /// <returns></returns>
        public byte[] GetBytes(int len)
        {
            byte[] s = Copy(0, len);
            start += len;
            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            CheckLen();
            return s;
        }

        /// <summary>
        /// Copy Data
        /// </summary>
        /// <param name="offset">Offset</param>
        /// <param name="len">Length</param>
        /// <returns>Data</returns>
        public byte[] Copy(int offset, int len)
        {
            if ((long)start + offset + len > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            byte[] b = new byte[len];
            Array.Copy(buff, offset + start, b, 0, len);
            return b;
        }

        /// <summary>
        /// Copy Data
        /// </summary>
        /// <returns></returns>
        public byte[] Copy()
        {
            return Copy(0, length - start);
        }

        /// <summary>
        /// Copy Data
        /// </summary>
        /// <param name="len">Length</param>
        /// <returns></returns>
        public byte[] Copy(int len)
        {
            return Copy(0, len);
        }

        /// <summary>
        /// Gets Data
        /// </summary>
        /// <returns></returns>
        public byte[] GetBuffer()
        {
            byte[] b = new byte[length];
            Array.Copy(buff, 0, b, 0, length);
            return b;
        }

        /// <summary>
        /// Removes data at the end of the buffer
        /// </summary>
        /// <param name="len">Length</param>
        public void ConsumeEnd(int len)
        {
            if (len > (length - start))
            {
                throw new Exception("Buffer error: consuming too many bytes");
            }
            length -= len;
            CheckLen();
        }

        /// <summary>
        /// Gets a single byte from the current position
        /// </summary>
        /// <returns>Byte</returns>
        public byte GetByte()
        {
            byte b;
            if (start >= length)
            {
                throw new Exception("Buffer error: start>end");
            }
            b = buff[start];
            start++;
            CheckLen();
            return b;
        }

        /// <summary>
        /// Append Data
        /// </summary>
        /// <param name="b">Buffer</param>
        public void PutByte(byte b)
        {
            byte[] buffer = new byte[1];
            buffer[0] = b;
            Append(ref buffer);
        }

        /// <summary>
        /// Gets Integer from the current position
        /// </summary>
        /// <returns>Integer</returns>
        public long GetInt()
        {
            byte[] b = GetBytes(4);
            CheckLen();
            long r = BitTransform.Get32Bit(b);
            b = null;
            return r;
        }

        /// <summary>
        /// Adds Integer to the current position
        /// </summary>
        /// <param name="b">Integer</param>
        public void PutInt(long b)
        {
            byte[] buffer = new byte[4];
            buffer[0] = (byte)(b >> 24);
            buffer[1] = (byte)(b >> 16);
            buffer[2] = (byte)(b >> 8);
            buffer[3] = (byte)(b & 0xff);
            Append(ref buffer);
        }

        /// <summary>
        /// Gets string at the current position
        /// </summary>
        /// <returns>String</returns>
        public string GetString()
        {
            int len = 0;
            return GetString(ref len);
        }

        /// <summary>
        /// Gets string at the current position
        /// </summary>
        /// <param name="len">Length</param>
        /// <returns>String</returns>
        public string GetString(ref int len)
        {
            len = (int)GetInt();
            byte[] b = GetBytes(len);
            char[] c = System.Text.Encoding.UTF8.GetChars(b);
            CheckLen();
            return new string(c);
        }

        /// <summary>
        /// Add string
        /// </summary>
        /// <param name="s">String</param>
        public void PutString(string s)
        {
            PutString(s, 0, s.Length);
        }

        /// <summary>
        /// Add string
        /// </summary>
        /// <param name="s">String</param>
        /// <param name="offset">Offset</param>
        /// <param name="len">Length</param>
        public void PutString(string s, int offset, int len)
        {
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s.ToCharArray(), offset, len);
            PutInt(b.Length);
            Append(ref b);
            b = null;
        }

        /// <summary>
        /// Add Bignum to the buffer
        /// </summary>
        /// <param name="b">Bignum</param>
        public void PutBignum(BigNum b)
        {
            byte[] buf;

            int bytes = (b.BitCount() + 7) / 8;

            buf = new byte[bytes + 1];
            buf[0] = 0;

            int k = 1;
            for (; k <= bytes; ++k)
            {
                buf[k] = (byte)b.ByteAt(bytes - k);
            }
            k = 0;

            for (; k < bytes && (buf[k] == 0 && ((buf[k + 1] & 0x80) == 0)); ++k)
                ;
            int len = bytes + 1 - k;
            PutInt(len);
            Append(ref buf, k, bytes + 1 - k);
        }

        /// <summary>
        /// Gets a Bignum  
        /// </summary>
        /// <returns></returns>
        public BigNum GetBignum()
        {
            int len = (int)GetInt();
            if (len < 1)
                throw new Exception("Bignum < 0 was returned");
            byte[] b = GetBytes(len);
            CheckLen();
            return BigNum.FromBytes(b);
        }

        public string GetNextLine()
        {
            for (int i = 0; i < Length; i++)
            {
                if (buff[i + start] == '\n')
                {
                    int start_offset = i + 1;
                    if (i > 0 && buff[i - 1 + start] == '\r')
                    {
                        i--;
                    }
                    char[] cc = new char[i];
                    System.Text.Encoding.ASCII.GetChars(buff, start, i, cc, 0);
                    Consume(start_offset);
                    return new string(cc);
                }
            }
            return null;
        }
    }
}
