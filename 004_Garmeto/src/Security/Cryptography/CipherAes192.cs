/*
 * Sets a 24-byte key, which is 192 bits, and the matching cipher name.
 */
using System.Security;
using System.Security.Cryptography;

namespace Garmeto.Security.Cryptography {
	internal class CipherAes192 : CipherAes {
		/// <summary>
		/// 新しいインスタンスを初期化する
		/// </summary>
		public CipherAes192() {
			KeyLen = 24;
			Name = "aes192-cbc";
		}
	};
}
