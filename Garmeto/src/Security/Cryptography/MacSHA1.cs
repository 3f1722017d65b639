using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	///		This is a subclass of SSH2Mac and implements the
	///		Hmac algorithm backed by a SHA-1 hash algorithm.  The
	///		Hash is defined in SSH2Mac.  It really shouldn't be
	///		referenced other than in the SSH2Mac.SupportedMacs call,
	///		or the SSH2Mac.GetByName call.
	/// </summary>
	/// <remarks>
	///		This is a subclass of SSH2Mac and implements the
	///		Hmac algorithm backed by a SHA-1 hash algorithm.  The
	///		Hash is defined in SSH2Mac.  It really shouldn't be
	///		referenced other than in the SSH2Mac.SupportedMacs call,
	///		or the SSH2Mac.GetByName call.
	/// </remarks>
	internal class MacSHA1 : SSH2Mac
	{
		/// <summary>
		///		Constructor that does nothing more than initialize
		///		the key length and hash variables.
		/// </summary>
		public MacSHA1()
		{
			// 20 bytes matches the SHA-1 digest length, the key size used for this HMAC.
			KeyLen			= 20;
			Hash			= new System.Security.Cryptography.SHA1CryptoServiceProvider();
		}
	}
}
