/*
 * Defines thirteen single-bit console mode flags, from 0x0001 to 0x1000, each double the one
 * before, so one uint can hold any mix of them and each mode is tested with AND.
 */
using System;

namespace Garmeto.Console {
	internal struct SMode {
		/// <summary>
		/// Bit flags combined with OR; MOD_NUL means no mode is set.
		/// </summary>
		internal const uint MOD_NUL			= 0x0000;
		internal const uint CONSOLE_MODE_LMN		= 0x0001;
		internal const uint CONSOLE_MODE_CKM	= 0x0002;
		internal const uint CONSOLE_MODE_ANM	= 0x0004;
		internal const uint CONSOLE_MODE_COLM		= 0x0008;
		internal const uint CONSOLE_MODE_SCLM	= 0x0010;
		internal const uint MOD_SCREEN		= 0x0020;
		internal const uint MOD_ORIGIN		= 0x0040;
		internal const uint MOD_WRAPAROUND	= 0x0080;
		internal const uint MOD_AUTO_REPEAT	= 0x0100;
		internal const uint MOD_INTERLACE	= 0x0200;
		internal const uint CONSOLE_MODE_KPM= 0x0400;
		internal const uint CONSOLE_MODE_DECPAM		= 0x0800;
		/// <summary>
		/// The bits run with no gaps from the first flag to here, so a new flag would take 0x2000.
		/// </summary>
		internal const uint CONSOLE_MODE_DECTCEM	= 0x1000;
	}
}
