/*
 * Sets up the MAC to use MD5 with a 16-byte key.
 */
using System.Security.Cryptography;
using Garmeto.Math;

namespace Garmeto.Security.Cryptography
{
	internal class MacMD5 : SSH2Mac
	{
		public MacMD5()
		{
			KeyLen=16;
			Hash=new MD5CryptoServiceProvider();
		}
	}
}
