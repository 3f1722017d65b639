using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// SSH-1 "blowfish": Blowfish-CBC (BouncyCastle) with a zero IV over the whole session key.
	/// SSH-1 reads the 32-bit words little-endian, so each word's bytes are swapped before and
	/// after the cipher.
	/// </summary>
	internal class CipherBlowfish : SSH1Cipher
	{
		private CbcBlockCipher enc;
		private CbcBlockCipher dec;

		public CipherBlowfish(byte[] key) : base(key)
		{
			SetKey(key);
			Name			= "blowfish";
		}

		public override void SetKey(byte[] key)
		{
			ParametersWithIV p = new ParametersWithIV(new KeyParameter(key), new byte[8]);
			enc = new CbcBlockCipher(new BlowfishEngine());
			enc.Init(true, p);
			dec = new CbcBlockCipher(new BlowfishEngine());
			dec.Init(false, p);
		}

		private static void Swap(byte[] src, byte[] dst)
		{
			for (int i = 0; i < src.Length; i += 4)
			{
				dst[i] = src[i + 3];
				dst[i + 1] = src[i + 2];
				dst[i + 2] = src[i + 1];
				dst[i + 3] = src[i];
			}
		}

		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			byte[] t = new byte[clearText.Length];
			Swap(clearText, t);
			for (int i = 0; i < t.Length; i += 8)
			{
				enc.ProcessBlock(t, i, t, i);
			}
			Swap(t, cipherText);
		}

		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			byte[] t = new byte[cipherText.Length];
			Swap(cipherText, t);
			for (int i = 0; i < t.Length; i += 8)
			{
				dec.ProcessBlock(t, i, t, i);
			}
			Swap(t, clearText);
		}
	}
}
