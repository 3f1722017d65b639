using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes192-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </summary>
	/// <remarks>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes192-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </remarks>
	internal class CipherAes192 : CipherAes
	{
		/// <summary>
		///		Constructor that does nothing more than initialize
		///		the name and key length.
		/// </summary>
		public CipherAes192()
		{
			// Key length in bytes: 24 bytes is 192 bits, overriding whatever default CipherAes
			// sets.
			KeyLen			= 24;
			Name			= "aes192-cbc";
		}

	}

}
