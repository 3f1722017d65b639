/*
 * Holds one SSH key pair in m_Key, loaded from a file, a stream or a byte array and read back
 * through PrivateKey. Import reads the leading type string to choose an RSA or DSA key, then
 * parses the public blob and the private blob from the same buffer. Export writes them back in
 * that same order.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	using System;
	using System.IO;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;

	/// <summary>
	/// Summary description for Keys.
	/// </summary>
	internal class Keys
	{
		internal SSH2Kex	m_Key;
		public Keys()
		{
		}

		internal void Empty()
		{
			m_Key = null;
		}

		internal void Load(string Filename)
		{
			FileStream	fs;

			fs = new FileStream(Filename, FileMode.Open);
			try
			{
				Load(fs);
			}
			finally
			{
				fs.Close();
			}
		}

		private void Import(Buffer buffer)
		{
			try
			{
				string type = buffer.GetString();
			
				if(type == "ssh-rsa")
				{
					m_Key = new SSH2KexRSA();

					// Rewinds start to zero so FromBlob reads the blob from its beginning, type
					// string included, after GetString has moved past it.
					buffer.start = 0;

					if(false == m_Key.FromBlob(ref buffer))
					{
						throw new Exception(""); 
					}

					m_Key.FromPrivateBlob(ref buffer);
				}
				else if(type == "ssh-dss")
				{
					m_Key = new SSH2KexDSA();

					buffer.start = 0;

					if(false == m_Key.FromBlob(ref buffer))
					{
						throw new Exception("");
					}

					m_Key.FromPrivateBlob(ref buffer);
				}
				else
				{
					throw new Exception("");
				}
			}
			catch(Exception)
			{
				// Every failure, including an unknown type or a parse error in FromPrivateBlob,
				// clears m_Key and surfaces as the one message "Invalid key format."
				m_Key = null;
				throw new Exception("Invalid key format.");
			}
		}

		private Buffer Export()
		{
			if(m_Key == null)
			{
				throw new Exception("No key loaded.");
			}

			Buffer b = m_Key.ToBlob();
			Buffer x = m_Key.ToPrivateBlob();
            
			// Public blob first, then the private blob, which is the order Import reads them in.
			b.Append(ref x.buff, 0, x.Length);

			return b;
		}

		internal void Load(Stream KeyStream)
		{
			Buffer	buffer = new Buffer();
			byte[]	buff = new byte[8192];
			int		read;

			try
			{
				// Only one Read of at most 8192 bytes is made, so a longer key, or one delivered
				// over several reads, is cut short. Read errors are swallowed and then show up
				// from Import as an invalid format.
				if( (read = KeyStream.Read(buff, 0, 8192)) > 0) buffer.Append(ref buff, 0, read);
			}
			catch(Exception)
			{
				
			}

			Import(buffer);
		}

		public byte[] PrivateKey
		{
			get
			{
				// With no key loaded the getter returns null rather than letting Export throw.
				if(m_Key == null)	return null;

				Buffer b = Export();

				byte[] buff = new byte[b.Length];
				Array.Copy(b.buff, buff, b.Length);

				return buff;
			}
			set
			{
				if(value == null)
				{
					Empty();
				}
				else
				{
					Buffer buffer = new Buffer();

					buffer.Append(ref value);
					Import(buffer);
				}
			}
		}
	}
}
