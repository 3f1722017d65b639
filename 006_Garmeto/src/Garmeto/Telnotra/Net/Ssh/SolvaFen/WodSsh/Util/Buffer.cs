/*
 * Growable byte queue for SSH packet data: appends write at the end index and reads advance a
 * start index, so unread bytes always sit between the two. Integers are four bytes with the most
 * significant byte first, and strings and big numbers carry a four-byte length prefix. Whenever
 * reads catch up with writes, both indices return to zero so later appends reuse the array from
 * its front.
 */
using System;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util
{
	internal class Buffer
	{
		internal byte[] buff = null;
		internal int start;
		/// <summary>
		/// Index one past the last written byte, while start is the read index and Length is their
		/// difference.
		/// </summary>
		internal int length;

		public int Length
		{
			get { return length - start; }
		}

		public Buffer()
		{
			Clear();
		}

		public Buffer(ref byte[] buffer) : this(ref buffer, buffer.Length)
		{
		}

		public Buffer(ref byte[] buffer, int len)
		{
			buff = new byte[len];
			alloclen = len;
			Append(ref buffer, 0, len);
		}

		public void Consume(int i)
		{
			start += i;

			if (start > length)
				throw (new Exception("Buffer error: start>end"));

			if (start == length)
			{
				start = 0;
				length = 0;
			}
		}

		void CheckLen()
		{
			if (length - start == 0)
				start = length = 0;
		}

		public void Clear()
		{
			start = 0;

			if (buff == null)
				buff = new byte [alloclen];

			length = 0;
		}

		internal int alloclen = 32768;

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
				// Example: with 30000 bytes written and 5000 more requested, alloclen becomes
				// 65536 and the new array 98304 bytes, and the recursive call then finds room and
				// stops.
				byte[] tmp = new byte [alloclen + buff.Length];
				buff.CopyTo(tmp, 0);
				buff = null;
				buff = tmp;
				AppendSpace(len);
			}
			return start;
		}

		public void Append(string s)
		{
			byte[] b = System.Text.Encoding.ASCII.GetBytes(s);
			Append(ref b, 0, b.Length);
		}

		public void Append(ref byte[] buffer, int offset, int len)
		{
			try
			{
				if (length + len > alloclen)
					AppendSpace(len);
			}
			catch (Exception ) {}

			Array.Copy(buffer, offset, buff, length, len);
			length += len;

			if (start > length)
				throw (new Exception("Buffer error: start>end"));
		}

		public void Compact()
		{
			// Reallocates only when the end index is past 65536, moving unread bytes to the front
			// of a new array with 32768 bytes of headroom, so start 60000 and end 70000 become
			// start 0 and end 10000.
			if (length <= 65536)
				return;
			else
				alloclen = 32768;
			int newlen = Length;
			byte[] tmp = new byte [32768 + Length];
			Array.Copy(buff, start, tmp, 0, Length);
			buff = null;
			buff = tmp;
			start = 0;
			length = newlen;
		}

		public void Append(ref byte[] buffer)
		{
			Append(ref buffer, 0, buffer.Length);
		}

		public void Append(byte b)
		{
			byte[] buffer = new byte[1];
			buffer[0] = b;
			Append(ref buffer);
		}

		public byte[] GetBytes(int len)
		{
			byte[] buffer = Copy(0, len);
			start += len;
			if (start > length)
				throw (new Exception("Buffer error: start>end"));
			CheckLen();
			return buffer;
		}

		public byte[] Copy(int offset, int len)
		{
			if (offset < 0 || len < 0 || len > length - start - offset)
				throw (new Exception("Buffer error: start>end"));
			byte[] buffer = new byte[len];
			Array.Copy(buff, offset+start, buffer, 0, len);
			return buffer;
		}

		public byte[] Copy()
		{
			return Copy(0, length-start);
		}

		public byte[] Copy(int len)
		{
			return Copy(0, len);
		}

		public byte[] GetBuffer()
		{
			// Copies from index zero, so consumed bytes before start are included, unlike Copy(),
			// which returns only unread data.
			byte[] tmp = new byte[length];
			Array.Copy(buff, 0, tmp, 0, length);
			return tmp;
		}

		public void ConsumeEnd(int len)
		{
			if (len > length - start)
				throw (new Exception ("Buffer error: consuming too many bytes"));

			length -= len;
			CheckLen();
		}

		public byte GetByte()
		{
			if (start >= length)
				throw (new Exception ("Buffer error: start>end"));
			byte b = buff[start]; start++;
			CheckLen();
			return b;
		}

		public void PutByte(byte b)
		{
			byte[] buffer = new byte[1];
			buffer[0] = b;
			Append(ref buffer);
		}

		public long GetInt()
		{
			byte[] t = GetBytes(4);
			CheckLen();
			long val = Math.BitTransform.Get32Bit(t);
			t = null;
			return val;
		}

		public void PutInt(long val)
		{
			byte[] tmp = new byte [4];
			// Writes the low 32 bits most significant first, so 300 becomes 00 00 01 2C.
			tmp[0] = (byte) ((val & 0xff000000) >> 24);
			tmp[1] = (byte) ((val & 0x00ff0000) >> 16);
			tmp[2] = (byte) ((val & 0x0000ff00) >> 8);
			tmp[3] = (byte) (val & 0x000000ff);

			Append(ref tmp);
		}

		public string GetString()
		{
			int strLen = 0;
			return GetString(ref strLen);
		}

		public string GetString(ref int len)
		{
			len = (int)GetInt();
			byte[] str = GetBytes(len);
			char[] ret = System.Text.Encoding.UTF8.GetChars(str);
			CheckLen();
			return new string(ret);
		}

		public void PutString(string s)
		{
			PutString(s, 0, s.Length);
		}

		public void PutString(string s, int offset, int len)
		{
			// The length prefix is the byte count of the UTF-8 encoding, which may exceed the
			// character count.
			byte[] tmp = System.Text.Encoding.UTF8.GetBytes(s.ToCharArray(), offset, len);
			PutInt(tmp.Length);
			Append(ref tmp);
			tmp = null;
		}

		public void PutBignum(Math.BigNum b)
		{
			int bytes = (b.BitCount()+7) / 8, i;
			byte[] tmp = new byte[bytes+1];
			tmp[0] = 0;
			for(i=1; i<=bytes; i++)
				tmp[i] = (byte)(b.ByteAt(bytes-i));
			// Drops leading zero bytes but keeps one when the next byte has its top bit set: a
			// one-byte value 80 is written as 00 80, while 00 7F shrinks to 7F.
			for (i=0; i<bytes && tmp[i]==0 && (tmp[i+1]&0x80)==0; i++);
			int len = bytes+1-i;
			PutInt(len);
			Append(ref tmp, i, bytes+1-i);
		}

		public Math.BigNum GetBignum()
		{
			int len = (int)GetInt();
			if (len < 1)
				throw (new Exception("Bignum < 0 was returned"));

			byte[] b = GetBytes(len);
			CheckLen();
			return Math.BigNum.FromBytes(b);
		}

		public string GetNextLine()
		{
			for (int p=0; p<Length; p++)
			{
				if (buff[p+start] == 10)
				{
					int c = p;
					// A carriage return just before the line feed is left out of the returned text
					// but still consumed, so unread ab CR LF c returns ab, consumes four bytes and
					// leaves c.
					if (p > 0 && buff[p+start-1] == 13)
						p--;

					char [] tmpLine = new char[p];
					System.Text.Encoding.ASCII.GetChars(buff, start, p, tmpLine, 0);
					Consume(c+1);
					return new string(tmpLine);
				}
			}

			return null;
		}
	}
}
