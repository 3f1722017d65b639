using System;
using System.Text;

namespace Garmeto.Security.Cryptography
{
	/// <summary>Internal. CipherDes3 class.</summary>
	internal class CipherDes3 : SSH1Cipher
	{
		//Triple-DES is Single DES used three times
		//with three different keys
		//(64bits) converted from three byte[8] keys
		private CipherDes desA;			//encrypt routine Des
		private CipherDes desB;			//decrypt routine Des
		private CipherDes desC;			//encrypt/decrypt routine Des
		private byte[] keyA = new byte[8];
		private byte[] keyB = new byte[8];
		private byte[] keyC = new byte[8];

		private byte[] temp1 = new byte[8], temp2 = new byte[8];
		private int[] tempInts = new int[2];

		/// <summary>Default constructor (no params).</summary>
		public CipherDes3()
		{
			Name			= "3des-cbc";
		}

		/// <summary>Overridden Constructor(byte[] password)</summary>
		public CipherDes3(byte[] key) : base(key)
		{
			SetKey(key);
			Name			= "3des-cbc";
		}

		/// <summary>
		/// SetKey routine generates the three keys needed.
		/// </summary>
		/// <param name="key">The key data</param>
		public override void SetKey(byte[] key)
		{
			// Information about DES+CBC
			//************************************************
			// 64 bits of information per block
			// key with 8 bytes
			// IV with 8 bytes
			//*************************************************
			// 3des:
			// step1: des encrypt with A key
			// step2: des decrypt with B key
			// step3: des encrypt with C key
			//*************************************************
		
			//Create the three keys to be used to encrypt the block
			Array.Copy(key, 0, keyA, 0, 8);
			// Reads bytes 8 to 15, so the key must hold at least 16 bytes or Array.Copy throws.
			Array.Copy(key, 8, keyB, 0, 8);
			//if there is only 16 bytes password, we need to copy key[0]-key[7]
			if(key.Length <= 16)
				Array.Copy(key, 0, keyC, 0, 8);
			else
				Array.Copy(key, 16, keyC, 0, 8);			

			//we need to create three CipherDes classes, each keys will kept.
			desA = new CipherDes(keyA);
			desB = new CipherDes(keyB);
			desC = new CipherDes(keyC);
		}

		/// <summary>
		/// SetIV sets the initialization vector required by the CBC
		/// algorithm; it is held by the last Des instance.
		/// </summary>
		/// <param name="IV">the initialization vector data</param>
		public virtual void SetIV(byte[] IV)
		{
			// The IV lives inside desC, which exists only after SetKey, so the key must always be
			// set before the IV.
			if (desC==null)
			{
				throw new Exception("Key must be set first in order to initialize algorithm");
			}
			Array.Copy(IV, desC.iv, IV.Length);
		}

		/// <summary>
		/// Encrypt one 8-byte block of the clear text
		/// </summary>
		/// <param name="clearText">The Clear text</param>
		/// <param name="clearOff"></param>
		/// <param name="cipherText">The encoded Cipher</param>
		/// <param name="cipherOff"></param>
		public void encrypt(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			//Triple Des Encoding
			// Encode 1
			desA.encrypt(clearText, clearOff, temp1, 0);

			// Decode
			desB.decrypt(temp1, 0, temp2, 0);

			// Encode 2
			desC.encrypt(temp2, 0, cipherText, cipherOff);
		}

		public void encrypt_cbc(byte[] clearText, int clearOff, byte[] cipherText, int cipherOff)
		{
			//cipher check - cbc
			int i = 0;
			for (; i < 8; i++) 
			{
				// The clear text buffer is modified in place: the caller's input holds the XORed
				// block after this call.
				clearText[i + clearOff] ^= desC.iv[i];
			}

			// Encode 1
			desA.encrypt_cbc(clearText, clearOff, temp1, 0);

			// Decode
			desB.decrypt_cbc(temp1, 0, temp2, 0);

			// Encode 2
			desC.encrypt_cbc(temp2, 0, cipherText, cipherOff);

			// The output block becomes the chaining value for the next block, so blocks must be
			// encrypted in order.
			for (i = 0; i < 8; i++) 
			{
				desC.iv[i] = cipherText[cipherOff + i];
			}
		}

		/// <summary>
		/// Encrypt the clear text in blocks of 8 bytes
		/// </summary>
		public override void Encrypt(byte[] clearText, byte[] cipherText)
		{
			//each 8 bytes of the text have to be encrypted with these keys...
			for (int intCount = 0; intCount < clearText.Length; intCount+=8)
			{
				// The loop steps in 8-byte blocks with no padding, so the length must be a
				// multiple of 8 or the last block reads past the end.
				encrypt(clearText, intCount, cipherText, intCount);
			}
		}

		public void Encrypt_cbc(byte[] clearText, byte[] cipherText)
		{
			//each 8 bytes of the text have to be encrypted with these keys...
			for (int intCount = 0; intCount < clearText.Length; intCount+=8)
			{
				encrypt_cbc(clearText, intCount, cipherText, intCount);
			}
		}

		/// <summary>
		/// Decrypt the Cipherdata in blocks of 8 bytes
		/// </summary>
		/// <param name="cipherText">The Cipher text</param>
		/// <param name="clearText">Decrypted text</param>
		public override void Decrypt(byte[] cipherText, byte[] clearText)
		{
			//each 8 bytes of the text have to be decrypted with these keys...
			for (int intCount = 0; intCount < cipherText.Length; intCount+=8)
			{
				decrypt(cipherText, intCount, clearText, intCount);
			}
		}

		public void Decrypt_cbc(byte[] cipherText, byte[] clearText)
		{
			//each 8 bytes of the text have to be decrypted with these keys...
			for (int intCount = 0; intCount < cipherText.Length; intCount+=8)
			{
				decrypt_cbc(cipherText, intCount, clearText, intCount);
			}
		}

		public void decrypt(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			//decrypt
			// Decode 1
			desC.decrypt(cipherText, cipherOff, temp1, 0);

			// encode
			desB.encrypt(temp1, 0, temp2, 0);

			// Decode 2
			desA.decrypt(temp2, 0, clearText, clearOff);
		}

		public void decrypt_cbc(byte[] cipherText, int cipherOff, byte[] clearText, int clearOff)
		{
			// Decode 1
			desC.decrypt_cbc(cipherText, cipherOff, temp1, 0);

			// encode
			desB.encrypt_cbc(temp1, 0, temp2, 0);

			// Decode 2
			desA.decrypt_cbc(temp2, 0, clearText, clearOff);

			// The IV is XORed into the output before it is replaced with this ciphertext block, so
			// the order of these two lines matters.
			for (int i = 0; i < 8; i++) 
			{
				clearText[clearOff + i] ^= desC.iv[i];
				// The IV is read from the input, so decrypting with cipherText and clearText as
				// the same array would chain on plaintext.
				desC.iv[i] = cipherText[cipherOff + i];
			}
		}
	}
}
