/*
 * Sets a 32-byte key, which is 256 bits, and the matching cipher name.
 */
using System.Security;
using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography {
	internal class CipherAes256 : CipherAes {
		/// <summary>
		/// 新しいインスタンスを初期化する
		/// </summary>
		public CipherAes256() {
			KeyLen = 32;
			Name = "aes256-cbc";
		}
	};
}
