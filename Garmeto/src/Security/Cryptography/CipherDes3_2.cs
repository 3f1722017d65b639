namespace Garmeto.Security.Cryptography
{
	/// <summary>
	///		This class derives from SSH2Cipher and implements 3des-cbc
	///		using the CipherDes3 class in this library.  This one is
	///		here for use with an SSH-2 server.  This should only be
	///		referenced other than in the call SSH2Cipher.SupportedCiphers
	///		and the call to SSH2Cipher.GetByName
	/// </summary>
	/// <remarks>
	///		This class derives from SSH2Cipher and implements 3des-cbc
	///		using the CipherDes3 class in this library.  This one is
	///		here for use with an SSH-2 server.  This should only be
	///		referenced other than in the call SSH2Cipher.SupportedCiphers
	///		and the call to SSH2Cipher.GetByName
	/// </remarks>
	internal class CipherDes3_2 : SSH2Cipher
	{
		/// <summary>
		/// The inner cipher is built with no key; SetKey must reach it before SetIV, or SetIV
		/// throws.
		/// </summary>
		private CipherDes3 bc = new CipherDes3();
	
		/// <summary>
		/// Constructor that defaults the Key length and Block length.  The other
		/// variables defined in the parent are used just to fill in the request for
		/// SupportedCiphers sent to the server and the representation of the cipher
		/// in the session.  And that's about it.
		/// </summary>
		public CipherDes3_2()
		{
			// 24 bytes gives three separate 8-byte DES keys, so the third key is never a copy of
			// the first.
			KeyLen			= 24;
			BlockSize		= 8;
			Name			= "3des-cbc";
		}	

	
		/// <summary>
		/// This derived class sends the SetIV to the inner class
		/// </summary>
		/// <param name="IV">Initialization Vector</param>
		public override void SetIV(byte[] IV)
		{	
			bc.SetIV(IV);
		}

		/// <summary>
		/// This derived class sends the SetKey to the inner class
		/// </summary>
		/// <param name="key">Key</param>
		public override void SetKey(byte[] key)
		{
			bc.SetKey(key);
		}

		/// <summary>
		/// This derived class sends the data down to 
		/// a CipherDes3 class for actual use in the encryption process.
		/// typical intance is to encrypt buffer for wire
		/// </summary>
		/// <param name="clearText">cleartext raw data</param>
		/// <param name="cipherText">ciphertext manufacture</param>
		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			bc.Encrypt_cbc(clearText, cipherText);
		}

		/// <summary>
		/// This derived class sends the data down to
		/// a CipherDes3 class for CBC decryption.
		/// </summary>
		/// <param name="clearText">ciphertext input</param>
		/// <param name="cipherText">decrypted output</param>
		public override void Decrypt(byte[] clearText, byte[] cipherText)
		{
			bc.Decrypt_cbc(clearText, cipherText);
		}
	}
}
