/*
 * Triple DES for the SSH layers. CipherDes3 splits one key into three single-DES engines and runs
 * each 8-byte block through them encrypt-decrypt-encrypt. CipherDes3_2 exposes the same engine
 * through the SSH2 cipher interface using the CBC routines. SetKey must run before SetIV, and the
 * CBC methods keep their chaining value in the third engine's iv between calls.
 */
namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
	using System;

	/// <summary>
	/// Provides a Triple DES cipher for SSH1 protocol.
	/// </summary>
	internal class CipherDes3 : SSH1Cipher
	{

		private byte[] keyA = new byte[8];
		private byte[] keyB = new byte[8];
		private byte[] keyC = new byte[8];
		private CipherDes desA;
		private CipherDes desB;
		private CipherDes desC;
		private byte[] temp1 = new byte[8];
		private byte[] temp2 = new byte[8];
		private int[] tempInts = new int[2];

		public CipherDes3() { Name = "3des-cbc"; }
		public CipherDes3(byte[] key)
			: base(key)
		{
			SetKey(key);
			Name = "3des-cbc";
		}

		/// <summary>
		/// Bytes 0-7 key the first engine and bytes 8-15 the second. A key of 16 bytes or fewer
		/// reuses bytes 0-7 for the third, so a 16-byte key gives two-key 3DES with keyA equal to
		/// keyC. A key shorter than 16 bytes makes the second Array.Copy throw.
		/// </summary>
		public override void SetKey(byte[] key)
		{
			//	Get 3 8-byte keys from the 24-byte key:
			Array.Copy(key, 0, keyA, 0, 8);
			Array.Copy(key, 8, keyB, 0, 8);
			if (key.Length <= 16)
				Array.Copy(key, 0, keyC, 0, 8);
			else
				Array.Copy(key, 16, keyC, 0, 8);

			//	Setup  3 DES objects.

			desA = new CipherDes(keyA);
			desB = new CipherDes(keyB);
			desC = new CipherDes(keyC);
		}

		/// <summary>
		/// Sets up the initialization vector (IV).
		/// </summary>
		public virtual void SetIV(byte[] IV)
		{
			// desC is created only in SetKey, and its iv array holds the CBC chaining value.
			if (null == desC)
				throw new Exception("Key must be set first in order to initialize algorithm");
			Array.Copy(IV, desC.iv, IV.Length);
		}

		public void encrypt(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			desA.encrypt(clearText, clearOff, temp1, 0);
			desB.decrypt(temp1, 0, temp2, 0);
			desC.encrypt(temp2, 0, cipherText, cipherOff);
		}

		/// <summary>
		/// The caller's clearText block is XORed with the chaining value in place, so that input
		/// buffer is modified. Afterwards the new ciphertext block becomes the next chaining value.
		/// </summary>
		public void encrypt_cbc(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			for (int i = 0; i < 8; i++)
				clearText[i + clearOff] ^= desC.iv[i];

			desA.encrypt_cbc(clearText, clearOff, temp1, 0);
			desB.decrypt_cbc(temp1, 0, temp2, 0);
			desC.encrypt_cbc(temp2, 0, cipherText, cipherOff);

			for (int i = 0; i < 8; i++)
				desC.iv[i] = cipherText[cipherOff + i];
		}

		/// <summary>
		/// Each 8-byte block is handled on its own with no chaining, so lengths are expected to be
		/// multiples of 8.
		/// </summary>
		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			for (int i = 0; i < clearText.Length; i += 8)
				encrypt(clearText, i, cipherText, i);
		}

		public void Encrypt_cbc(byte[] clearText, byte[] cipherText)
		{
			for (int i = 0; i < clearText.Length; i += 8)
				encrypt_cbc(clearText, i, cipherText, i);
		}

		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			for (int i = 0; i < cipherText.Length; i += 8)
				decrypt(cipherText, i, clearText, i);
		}

		public void Decrypt_cbc(byte[] cipherText, byte[] clearText)
		{
			for (int i = 0; i < cipherText.Length; i += 8)
				decrypt_cbc(cipherText, i, clearText, i);
		}

		public void decrypt(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			desC.decrypt(cipherText, cipherOff, temp1, 0);
			desB.encrypt(temp1, 0, temp2, 0);
			desA.decrypt(temp2, 0, clearText, clearOff);
		}

		/// <summary>
		/// After the three stages, the result is XORed with the previous ciphertext block. The
		/// current ciphertext block is then stored as the chaining value for the next call.
		/// </summary>
		public void decrypt_cbc(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			desC.decrypt_cbc(cipherText, cipherOff, temp1, 0);
			desB.encrypt_cbc(temp1, 0, temp2, 0);
			desA.decrypt_cbc(temp2, 0, clearText, clearOff);

			for (int i = 0; i < 8; i++)
			{
				clearText[clearOff + i] ^= desC.iv[i];
				desC.iv[i] = cipherText[cipherOff + i];
			}
		}
	}

	/// <summary>
	/// <para>SSH2 implementation to the <see cref="CipherDes3"/> class.</para>
	/// </summary>
	/// This class provides SSH2 validation methods and passes all crypto work
	///   to the implementation class.
	internal class CipherDes3_2 : SSH2Cipher
	{
		CipherDes3 bc = new CipherDes3();	// The encryption engine is the SSH1 version.

		/// <summary>
		/// A 24-byte key is split by SetKey into three 8-byte DES keys.
		/// </summary>
		public CipherDes3_2() { KeyLen = 24; BlockSize = 8; Name = "3des-cbc"; }

		/// <summary>
		/// Sets up the initialization vector (IV).
		/// </summary>
		public override void SetIV(byte[] IV)
		{
			bc.SetIV(IV);
		}

		/// <summary>
		/// Sets up the cryptographic key.
		/// </summary>
		public override void SetKey(byte[] key)
		{
			bc.SetKey(key);
		}

		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			bc.Encrypt_cbc(clearText, cipherText);
		}

		/// <summary>
		/// The first argument is used as the ciphertext input and the second receives the
		/// plaintext, because Decrypt_cbc takes them by position.
		/// </summary>
		public override void Decrypt(byte[] clearText, byte[] cipherText)
		{
			bc.Decrypt_cbc(clearText, cipherText);
		}
	}
}
