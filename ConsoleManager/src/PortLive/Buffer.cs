/*
 * Keeps a growable byte queue guarded by lock(this). The Append overloads add single bytes, byte
 * arrays or UTF-8 strings at the end, and the GetBytes and GetString overloads read from the
 * front, optionally dropping what they read. Every overload funnels into Append(ref byte[]) or
 * GetBytes(int, bool), which hold the lock. Capacity grows in 1024-byte blocks, Clear cuts it back
 * to one block and Compact trims spare blocks.
 */
using System;

namespace ConsoleManager.PortLive
{
	/// <summary>
	/// Summary description for Buffer.
	/// </summary>
	public class Buffer
	{
		// Private Variables
		private byte[]	_buffer;
		/// <summary>
		/// Capacity starts at one block, and Append only ever grows it by whole blocks.
		/// </summary>
		private int		_blockSize = 1024;
		/// <summary>
		/// Counts the valid bytes from index 0; anything past it in _buffer is spare capacity.
		/// </summary>
		private int		_length;

		// Public Variables
		public int Length
		{
			get
			{
				return _length;
			}
		}

		// Construction/Destruction
		public Buffer()
		{
			try
			{
				_buffer = new byte[_blockSize];
				_length = 0;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		~Buffer()
		{
			try
			{
				_buffer = null;
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		// Private Functions
		private void IncreaseBuffer(int length)
		{
			try
			{
				lock(this)
				{
					// Adds length bytes of capacity but copies only the _length valid bytes, so
					// the rest of the new array starts as zeros.
					byte[] temp = new byte[_buffer.Length + length];
					Array.Copy(_buffer, 0, temp, 0, _length);
					_buffer = null;
					_buffer = temp;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		// Public Functions
		public void Clear()
		{
			try
			{
				lock(this)
				{
					// A null array is rebuilt at one block and a grown one is replaced to release
					// its capacity. A one-block array is reused as is, its old bytes hidden by
					// _length = 0.
					if(_buffer == null)
					{
						_buffer = new byte[_blockSize];
					}
					else if(_buffer.Length > _blockSize)
					{
						_buffer = null;
						_buffer = new byte[_blockSize];
					}
					
					_length = 0; 
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public void Compact()
		{
			try
			{
				lock(this)
				{
					// Keeps one spare block beyond the data: _length 2500 gives 3 blocks (3072
					// bytes), so a 4096-byte array shrinks; _length 2048 also gives 3 blocks.
					int blocks = _length / _blockSize + 1;

					if(_buffer.Length > blocks * _blockSize)
					{
						byte[] temp = new byte[blocks * _blockSize];
						Array.Copy(_buffer, 0, temp, 0, _length);
						_buffer = null;
						_buffer = temp;
					}
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public void Append(byte b)
		{
			try
			{
				lock(this)
				{
					byte[] temp = new byte[1];
					temp[0] = b;
					
					// The nested lock in Append(ref) is re-entered by the same thread, so it
					// doesn't block.
					Append(ref temp);
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public void Append(ref byte[] b)
		{
			try
			{
				lock(this)
				{
					int increase = 0;

					// Adds whole blocks until the data fits: with _length 1000, capacity 1024 and
					// 2000 new bytes, 3000 are needed, so increase goes to 1024, then 2048, and
					// capacity becomes 3072.
					while(_length + b.Length > (_buffer.Length + increase))
						 increase += _blockSize;

					if(increase > 0)
						IncreaseBuffer(increase);

					Array.Copy(b, 0, _buffer, _length, b.Length);

					_length += b.Length;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public void Append(string s)
		{
			try
			{
				lock(this)
				{
					// A null s throws at ToCharArray before the buffer changes.
					byte[] b = System.Text.Encoding.UTF8.GetBytes(s.ToCharArray());

					Append(ref b);

				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte GetByte()
		{
			try
			{
				return GetByte(false);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte GetByte(bool drop)
		{
			try
			{
				byte[] temp = new byte[1];
				temp = GetBytes(1, drop);

				// On an empty buffer GetBytes returns a zero-length array, so this index throws
				// IndexOutOfRangeException.
				return temp[0];
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte[] GetBytes()
		{
			try
			{
				return GetBytes(this._length);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte[] GetBytes(int length)
		{
			try
			{
				return GetBytes(length, false);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte[] GetBytes(bool drop)
		{
			try
			{
				return GetBytes(_length, drop);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public byte[] GetBytes(int length, bool drop)
		{
			try
			{
				lock(this)
				{
					// Requests past the data are clamped: asking for 10 of 4 stored bytes returns
					// 4. A negative length makes the array allocation throw.
					if(length > _length)
						length = _length;

					byte[] temp = new byte[length];

					Array.Copy(_buffer, 0, temp, 0, length);

					// Dropping moves the unread tail to the front of a new array of the same
					// capacity, so capacity never shrinks here. When nothing remains, only _length
					// is reset.
					if(drop == true)
					{
						byte[] buff = new byte[_buffer.Length];

						if(_length - length > 0)
						{
							Array.Copy(_buffer, length, buff, 0, _length - length);
						
							_buffer = null;
							_buffer = buff;

							_length = _length - length;
						}
						else
							_length = 0;
					}

					return temp;
				}
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string GetString()
		{
			try
			{
				byte[] b = GetBytes();

				char[] c = System.Text.Encoding.UTF8.GetChars(b);

				return new String(c);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string GetString(int length)
		{
			try
			{
				byte[] b = GetBytes(length);

				// length counts bytes, not characters, so a cut through a multi-byte UTF-8
				// sequence decodes to a replacement character.
				char[] c = System.Text.Encoding.UTF8.GetChars(b);

				return new String(c);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string GetString(bool drop)
		{
			try
			{
				byte[] b = GetBytes(drop);

				char[] c = System.Text.Encoding.UTF8.GetChars(b);

				return new String(c);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}

		public string GetString(int length, bool drop)
		{
			try
			{
				byte[] b = GetBytes(length, drop);

				char[] c = System.Text.Encoding.UTF8.GetChars(b);

				return new String(c);
			}
			catch(Exception ex)
			{
				throw ex;
			}
		}
	}
}
