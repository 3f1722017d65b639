/*
 * Names the AES-CBC variant with 128-bit keys, leaving KeyLen as CipherAes sets it.
 */
using System.Security;
using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography {
	internal class CipherAes128 : CipherAes {
		/// <summary>
		/// 新しいインスタンスを初期化する
		/// </summary>
		public CipherAes128() {
			Name = "aes128-cbc";
		}
	};
}
