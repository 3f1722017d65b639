/*
 * Configures CipherAes for a 32-byte (256-bit) key and the SSH algorithm name aes256-cbc, both set
 * in the constructor.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	using System.Security;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;

	/// <summary>
	/// Summary description for CipherAes256.
	/// </summary>
	internal class CipherAes256: CipherAes
	{
		public CipherAes256()
		{
			KeyLen = 32;
			Name =	"aes256-cbc";
		}

	}
}
