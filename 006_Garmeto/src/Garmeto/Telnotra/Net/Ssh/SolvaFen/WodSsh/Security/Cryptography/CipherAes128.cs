/*
 * Gives the CipherAes cipher the SSH name aes128-cbc and, unlike the 192 and 256 variants, leaves
 * KeyLen as CipherAes sets it.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	using System.Security;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
	using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;

	/// <summary>
	/// Summary description for CipherAes128.
	/// </summary>
	internal class CipherAes128: CipherAes
	{
		public CipherAes128()
		{
			Name =	"aes128-cbc";
           
		}

	}
}
