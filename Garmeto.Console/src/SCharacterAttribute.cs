/*
 * Text attribute bits, one bit per flag, so they combine with OR and test with AND.
 */
using System;

namespace Garmeto.Console {
	/// <summary>
	/// 文字属性
	/// </summary>
	internal struct SCharacterAttribute {
		/// <summary>
		/// Zero means no bit is set, so this value clears every attribute.
		/// </summary>
		internal const byte CAT_OFF			= 0x00;
		internal const byte CHARACTER_ATTRIBUTE_BOLD		= 0x01;		// bold
		internal const byte CHARACTER_ATTRIBUTE_DIM			= 0x02;		// dim
		internal const byte CHARACTER_ATTRIBUTE_UNDERSCORE	= 0x04;		// underscore
		internal const byte CHARACTER_ATTRIBUTE_BLINK		= 0x08;		// blink
		internal const byte CHARACTER_ATTRIBUTE_REVER		= 0x10;		// reverse
		internal const byte CHARACTER_ATTRIBUTE_CONCEAL		= 0x20;		// hidden
	}
}
