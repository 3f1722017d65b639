using System;

namespace Garmeto.Console {
	/// <summary>
	/// キャラクタセット属性
	/// </summary>
	internal struct SCharacterSet {
		/// <summary>
		/// The set codes sit in the low bits and the G0/G1 flags sit in the high bits, so one byte
		/// can hold both.
		/// </summary>
		internal const byte CST_NUL		= 0x00;		// none
		internal const byte CHARACTER_SET_UNITED_KINGDOM		= 0x01;		// United Kingdom (UK)
		internal const byte CHARACTER_SET_ASCII		= 0x02;		// United States (USASCII)
		internal const byte CHARACTER_SET_SPECIAL		= 0x04;		// Special Character and Line Drawing Set
		internal const byte CHARACTER_SET_ALTERANATE_CHARACTER_ROM_STANDARD_CHARACTERS		= 0x08;		// Alternative Character ROM
		internal const byte CHARACTER_SET_ALTERANATE_CHARACTER_ROM_SPECIAL_CHARACTERS		= 0x10;		// Alternative Character ROM Special Character
		/// <summary>
		/// 0x20 is unused between the set codes and the G0/G1 flags.
		/// </summary>
		internal const byte CHARACTER_SET_G0_ALPHABET		= 0x40;		// G0 (Gn)
		internal const byte CHARACTER_SET_G1_ALPHABET		= 0x80;		// G1 (-Gn)
	}
}
