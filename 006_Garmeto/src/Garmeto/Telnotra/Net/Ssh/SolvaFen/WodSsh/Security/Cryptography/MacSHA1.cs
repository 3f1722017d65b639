using System.Security.Cryptography;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	class MacSHA1 : SSH2Mac
	{
		/// <summary>
		/// Initializes key size and hash algorithm.
		/// </summary>
		public MacSHA1()
		{
			this.KeyLen = 20;
			this.Hash = new SHA1CryptoServiceProvider();
		}
	}
}
