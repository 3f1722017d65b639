/*
 * Configures CipherAes for a 24-byte (192-bit) key and the SSH algorithm name aes192-cbc, both set
 * in the constructor.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	using System.Security;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;
	/// <summary>
	/// Summary description for CipherAes192.
	/// </summary>
	internal class CipherAes192: CipherAes
	{
		public CipherAes192()
		{
			KeyLen = 24;
			Name =	"aes192-cbc";
		}

	}
}
