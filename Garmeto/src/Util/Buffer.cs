/*
 * Keeps a growable byte queue. Appends write at the end index, reads take bytes from the start
 * index, and the unread bytes lie between the two. The indices reset to zero whenever they meet,
 * so an emptied buffer reuses its array from the front. Besides raw bytes, it writes and reads
 * 4-byte values, length-prefixed strings and big numbers, and lines ending in a newline. Growth is
 * checked against alloclen, and Compact shrinks the array after long runs.
 */
using System;

using Garmeto.Math;
namespace Garmeto.Util
{
    internal class Buffer
    {
        /// <summary>
        /// Backing array; it can be longer than alloclen, since AppendSpace sizes it from both.
        /// </summary>
        internal byte[] buff;
        /// <summary>
        /// Index of the next unread byte.
        /// </summary>
        internal int start;
        /// <summary>
        /// Index one past the last written byte, not a count; Length gives the unread count as
        /// length minus start.
        /// </summary>
        internal int length;
        public int Length { get { return length-start; } }
        /// <summary>
        /// Limit for the write end; an append that would pass it makes AppendSpace grow both this
        /// value and the array.
        /// </summary>
        internal int alloclen=32768;

        public Buffer()
        {
            Clear();
        }
        public Buffer(ref byte[] buffer):this(ref buffer,buffer.Length)
        {
        }
        public Buffer(ref byte[] buffer, int len)
        {
            // The array holds at least alloclen bytes, so later appends below alloclen fit without
            // going through AppendSpace.
            buff = new byte[System.Math.Max(len, alloclen)];
            Append(ref buffer,0,len);
        }
        /// <summary>
        /// Skips i unread bytes and throws if i runs past them; once all are consumed, both indices
        /// go back to zero.
        /// </summary>
        public void Consume(int i)
        {
            start += i;
            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            if (start == length)
            {
                start = 0;
                length = 0;
            }
        }
        /// <summary>
        /// Resets both indices once nothing is unread, so the next append writes from the front of
        /// the array.
        /// </summary>
        void CheckLen()
        {
            if (length - start == 0)
            {
                start = length = 0;
            }
        }
        /// <summary>
        /// Keeps an existing array and only resets the indices.
        /// </summary>
        public void Clear()
        {
            start = 0;
            if (buff == null)
            {
                buff = new byte[alloclen];
            }
            length = 0;
        }
        /// <summary>
        /// Each round adds 32768 to alloclen, reallocates to alloclen plus the old array size and
        /// retries until the write end fits. E.g. alloclen 32768, array 32768, length 30000, len
        /// 5000: 35000 exceeds 32768, so alloclen becomes 65536 and the array 98304, and the retry
        /// passes. Returns start, not the write position.
        /// </summary>
        public int AppendSpace(int len)
        {
            if(start == length)
            {
                start=0;
                length=0;
            }

            if (length + len > alloclen)
            {
                alloclen += 32768;

                byte[] tmpbuff = new byte[alloclen+buff.Length];
                buff.CopyTo(tmpbuff,0);
                buff = null;
                buff = tmpbuff;

                AppendSpace(len);
            }

            return start;
        }
        public void Append(string s)
        {
            byte[] b = System.Text.Encoding.ASCII.GetBytes(s);
            Append(ref b,0,b.Length);
        }
        /// <summary>
        /// Copies len bytes from buffer at offset to the write end and advances length; AppendSpace
        /// runs only when the end would pass alloclen.
        /// </summary>
        public void Append(ref byte[] buffer, int offset, int len)
        {
            try
            {
                if (length + len > alloclen)
                {
                    AppendSpace(len);
                }
            }
            catch (Exception)
            {
            }
            System.Array.Copy(buffer, offset, buff, length, len);
            length += len;
            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
        }
        /// <summary>
        /// Only acts when the write end is past 65536. It moves the unread bytes into a new array
        /// with 32768 spare bytes and resets alloclen to 32768, e.g. 70000 unread bytes give a
        /// 102768-byte array; consumed bytes before start are dropped.
        /// </summary>
        public void Compact()
        {
            if (length <= 65536)
            {
                return;
            }
            alloclen = 32768;
            int actual_len = Length;
            byte[] tmpbuff = new byte[32768 + Length];
            System.Array.Copy(buff, start, tmpbuff, 0, Length);
            buff = null;
            buff = tmpbuff;
            start = 0;
            length = actual_len;
        }
        public void Append(ref byte[] buffer)
        {
            Append(ref buffer, 0, buffer.Length);
        }
        public void Append(byte b)
        {
            byte[] buf = new byte[1];
            buf[0] = b;
            Append(ref buf);
        }
        /// <summary>
        /// Copies len bytes from start, then consumes them; Copy throws first if fewer are unread.
        /// </summary>
        public byte[] GetBytes(int len)
        {
            byte[] rval = Copy(0,len);
            start += len;
            if (start > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            CheckLen();
            return rval;
        }
        /// <summary>
        /// offset counts from start; the long sum keeps a large offset plus len from wrapping past
        /// the check.
        /// </summary>
        public byte[] Copy(int offset, int len)
        {
            if ((long)start + offset + len > length)
            {
                throw new Exception("Buffer error: start>end");
            }
            byte[] rval = new byte[len];
            System.Array.Copy(buff, offset + start, rval, 0, len);
            return rval;
        }
        public byte[] Copy()
        {
            return Copy(0, length - start);
        }
        public byte[] Copy(int len)
        {
            return Copy(0, len);
        }
        /// <summary>
        /// Copies from index zero to length, so bytes already consumed before start are included.
        /// </summary>
        public byte[] GetBuffer()
        {
            byte[] tmp = new byte[length];
            System.Array.Copy(buff, 0, tmp, 0, length);
            return tmp;
        }
        /// <summary>
        /// Drops len bytes from the write end, not the read end.
        /// </summary>
        public void ConsumeEnd(int len)
        {
            if (len > length - start)
            {
                throw new Exception("Buffer error: consuming too many bytes");
            }
            length -= len;
            CheckLen();
        }
        public byte GetByte()
        {
            // Checks bounds before reading, so an empty buffer throws without moving start.
            if (start >= length)
            {
                throw new Exception("Buffer error: start>end");
            }
            byte rval = buff[start];
            start++;
            CheckLen();
            return rval;
        }
        public void PutByte(byte b)
        {
            byte[] temp = new byte[1];
            temp[0] = b;
            Append(ref temp);
        }
        public long GetInt()
        {
            byte[] bytes = GetBytes(4);
            CheckLen();
            long value = Garmeto.Math.BitTransform.Get32Bit(bytes);
            bytes = null;
            return value;
        }
        /// <summary>
        /// Writes the low 32 bits most significant byte first, e.g. 0x01020304 gives 01 02 03 04;
        /// higher bits are lost.
        /// </summary>
        public void PutInt(long i)
        {
            byte[] tmp = new byte[4];
            tmp[0] = (byte)((i) >> 24);
            tmp[1] = (byte)((i) >> 16);
            tmp[2] = (byte)((i) >> 8);
            tmp[3] = (byte)((i) & 0xFF);
            Append(ref tmp);
        }
        public string GetString()
        {
            int l = 0;
            return GetString(ref l);
        }
        /// <summary>
        /// Reads a 4-byte length, then that many bytes decoded as UTF-8; len receives the byte
        /// count, not the character count.
        /// </summary>
        public string GetString(ref int len)
        {
            len = (int)GetInt();
            byte[] tmp = GetBytes(len);
            char[] s = System.Text.Encoding.UTF8.GetChars(tmp);
            CheckLen();
            return new string(s);
        }
        public void PutString(string s)
        {
            PutString(s, 0, s.Length);
        }
        public void PutString(string s, int offset, int len)
        {
            // Encodes as UTF-8, as GetString reads, and the prefix is the byte count.
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s.ToCharArray(),offset,len);
            PutInt(b.Length);
            Append(ref b);
            b = null;
        }
        /// <summary>
        /// Writes a 4-byte length, then ByteAt(count-1) down to ByteAt(0) behind one zero byte. The
        /// loop drops leading zeros while the next byte's top bit is clear, so a zero stays only
        /// before a byte with its top bit set. E.g. 00 80 01 keeps all three bytes with length 3,
        /// while 00 05 01 drops the zero for length 2. A zero BitCount writes length 1 and a single
        /// zero byte.
        /// </summary>
        public void PutBignum(BigNum b)
        {
            int count = (b.BitCount() +7) / 8;
            int j;
            byte[] charsUsed = new byte[count+1];
            charsUsed[0] = 0;
            for(j=1;j<=count;j++)
            {
                charsUsed[j] = (byte)b.ByteAt(count-j);
            }
            for(j=0;j<count && charsUsed[j] == 0 && (charsUsed[j+1] & 0x80) == 0;j++);

            int length = count + 1 - j;
            PutInt(length);
            Append(ref charsUsed,j,(count+1-j));
        }
        /// <summary>
        /// Reads a 4-byte count and that many bytes; a count below 1 throws before any bytes are
        /// read.
        /// </summary>
        public BigNum GetBignum()
        {
            int count = (int)GetInt();
            if (count < 1)
            {
                throw new Exception("Bignum < 0 was returned");
            }
            byte[] work = GetBytes(count);
            CheckLen();
            return BigNum.FromBytes(work);
        }
        /// <summary>
        /// Scans unread bytes for a newline, drops a preceding carriage return and consumes through
        /// the newline. E.g. "ab\r\ncd" finds i=3, trims to 2, returns "ab" and leaves "cd".
        /// Returns null without consuming when no newline is present.
        /// </summary>
        public String GetNextLine()
        {
            for (int i = 0; i < Length; i++)
            {
                if (buff[i+start] == '\n')
                {
                    int j=i;
                    if (i>0 && buff[i+start-1] == '\r')
                    {
                        i--;
                    }
                    char[] str = new char[(i)];
                    System.Text.Encoding.ASCII.GetChars(buff, start, i, str, 0);
                    Consume(j+1);
                    return new String(str);
                }
            }
            return null;
        }
    }
}
