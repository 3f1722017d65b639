using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// AES in CBC mode over .NET's Rijndael. One transform per direction keeps the chaining value
	/// from one call to the next, as the packet stream needs.
	/// </summary>
	internal class CipherAes : SSH2Cipher
	{
		private byte[] key;
		private ICryptoTransform encryptor;
		private ICryptoTransform decryptor;

		public CipherAes()
		{
			KeyLen			= 16;
			BlockSize		= 16;
			Name			= "aes128-cbc";
		}

		public override void SetKey(byte[] key)
		{
			this.key = key;
		}

		/// <summary>
		/// Builds both transforms; SetKey must come first.
		/// </summary>
		public override void SetIV(byte[] IV)
		{
			RijndaelManaged aes = new RijndaelManaged();
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.None;
			aes.BlockSize = 128;
			aes.KeySize = key.Length * 8;
			encryptor = aes.CreateEncryptor(key, IV);
			decryptor = aes.CreateDecryptor(key, IV);
		}

		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			encryptor.TransformBlock(clearText, 0, clearText.Length, cipherText, 0);
		}

		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			decryptor.TransformBlock(cipherText, 0, cipherText.Length, clearText, 0);
		}
	}
}
