using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes256-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </summary>
	/// <remarks>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes256-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </remarks>
	internal class CipherAes256 : CipherAes
	{
		/// <summary>
		///		Constructor that does nothing more than initialize
		///		the name and key length.
		/// </summary>
		public CipherAes256()
		{
			// Key length in bytes: 32 bytes is 256 bits; the name below must stay matched to this
			// length.
			KeyLen			= 32;
			Name			= "aes256-cbc";
		}

	}
}
