using System;
using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography
{
	/// <summary>
	/// Single DES for SSH-1. encrypt/decrypt work in CBC mode chained on the object's own iv
	/// (SSH-1 "des", and the inner-CBC stages of SSH-1 "3des"); encrypt_cbc/decrypt_cbc are one raw
	/// DES block, CipherDes3 doing the outer CBC itself (3des-cbc of SSH-2).
	/// </summary>
	internal class CipherDes : SSH1Cipher
	{
		public byte[] iv = new byte[8];
		private ICryptoTransform enc;
		private ICryptoTransform dec;
		private byte[] temp = new byte[8];

		public CipherDes(byte[] key) : base(key)
		{
			SetKey(key);
			Name			= "des";
		}

		public override void SetKey(byte[] key)
		{
			byte[] k = new byte[8];
			Array.Copy(key, 0, k, 0, 8);
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			des.Mode = CipherMode.ECB;
			des.Padding = PaddingMode.None;
			enc = des.CreateEncryptor(k, null);
			dec = des.CreateDecryptor(k, null);
		}

		public void encrypt_cbc(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			enc.TransformBlock(clearText, clearOff, 8, cipherText, cipherOff);
		}

		public void decrypt_cbc(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			dec.TransformBlock(cipherText, cipherOff, 8, clearText, clearOff);
		}

		public void encrypt(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			xorBlock(clearText, clearOff, iv, 0, temp, 0, 8);
			enc.TransformBlock(temp, 0, 8, cipherText, cipherOff);
			copyBlock(cipherText, cipherOff, iv, 0, 8);
		}

		public void decrypt(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			dec.TransformBlock(cipherText, cipherOff, 8, temp, 0);
			xorBlock(temp, 0, iv, 0, temp, 0, 8);
			copyBlock(cipherText, cipherOff, iv, 0, 8);
			copyBlock(temp, 0, clearText, clearOff, 8);
		}

		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			for (int i = 0; i < clearText.Length; i += 8)
			{
				encrypt(clearText, i, cipherText, i);
			}
		}

		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			for (int i = 0; i < cipherText.Length; i += 8)
			{
				decrypt(cipherText, i, clearText, i);
			}
		}
	}
}
