using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// SSH-2 blowfish-cbc (128-bit key) over BouncyCastle's Blowfish; the CBC state carries over
	/// from one call to the next.
	/// </summary>
	internal class CipherBlowfish2 : SSH2Cipher
	{
		private byte[] key;
		private CbcBlockCipher enc;
		private CbcBlockCipher dec;

		public CipherBlowfish2()
		{
			KeyLen			= 16;
			BlockSize		= 8;
			Name			= "blowfish-cbc";
		}

		public override void SetKey(byte[] key)
		{
			this.key = key;
		}

		/// <summary>
		/// Builds both directions; SetKey must come first.
		/// </summary>
		public override void SetIV(byte[] IV)
		{
			ParametersWithIV p = new ParametersWithIV(new KeyParameter(key), IV);
			enc = new CbcBlockCipher(new BlowfishEngine());
			enc.Init(true, p);
			dec = new CbcBlockCipher(new BlowfishEngine());
			dec.Init(false, p);
		}

		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			for (int i = 0; i < clearText.Length; i += 8)
			{
				enc.ProcessBlock(clearText, i, cipherText, i);
			}
		}

		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			for (int i = 0; i < cipherText.Length; i += 8)
			{
				dec.ProcessBlock(cipherText, i, clearText, i);
			}
		}
	}
}
