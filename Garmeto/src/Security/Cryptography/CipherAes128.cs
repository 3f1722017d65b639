using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes128-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </summary>
	/// <remarks>
	///		This is a subclass of SSH2Cipher that implements
	///		the aes128-cbc cipher.  It wraps a .NET Rijndael
	///		cipher.  This really shouldn't be referenced other
	///		than in the SSH2Cipher.SupportedCiphers call, or the
	///		SSH2Cipher.GetByName call.
	/// </remarks>
	internal class CipherAes128 : CipherAes
	{
		/// <summary>
		///		Constructor that does nothing more than initialize
		///		the name.
		/// </summary>
		public CipherAes128()
		{
			// Only the name is set here; the key length stays at the value CipherAes gives it, so
			// this class relies on that default being the 16 bytes aes128 needs.
			Name			= "aes128-cbc";
		}

	}

}
