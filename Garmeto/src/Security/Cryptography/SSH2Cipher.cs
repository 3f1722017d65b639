namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// Base of the SSH-2 ciphers and the "none" cipher itself: the first argument is always the
	/// input, the second the output.
	/// </summary>
	internal class SSH2Cipher
	{
		public string Name = "none";
		public int BlockSize = 8;
		public int KeyLen = 8;

		public SSH2Cipher()
		{
		}

		public virtual void SetIV(byte[] IV)
		{
		}

		public virtual void SetKey(byte[] key)
		{
		}

		public virtual void Encrypt(byte[] clearText, byte[] cipherText)
		{
			System.Array.Copy(clearText, cipherText, clearText.Length);
		}

		public virtual void Decrypt(byte[] cipherText, byte[] clearText)
		{
			System.Array.Copy(cipherText, clearText, cipherText.Length);
		}
	}
}
