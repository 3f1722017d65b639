using System;

namespace Garmeto.Console {
	internal struct SControlCommand {
		/// <summary>
		/// These are plain ordinals, not bit flags; each command has exactly one value.
		/// </summary>
		internal const uint CCM_NONE		= 0;	// 指定なし
		
		/// <summary>
		/// Values 1 to 17 follow the same order as the SControlCharacter constants.
		/// </summary>
		internal const uint CCM_CCH_NUL		=  1;	// Null					^@
		internal const uint CCM_CCH_ENQ		=  2;	// Terminal Status 応答	^E
		internal const uint CCM_CCH_BEL		=  3;	// Bell					^G
		internal const uint CCM_CCH_BS		=  4;	// Back Space			^H
		internal const uint CCM_CCH_HT		=  5;	// Horizontal tab		^I
		internal const uint CCM_CCH_LF		=  6;	// Line Feed			^J
		internal const uint CCM_CCH_VT		=  7;	// Vertical tab			^K
		internal const uint CCM_CCH_FF		=  8;	// Form Feed			^L
		internal const uint CCM_CCH_CR		=  9;	// Carriage return		^M
		internal const uint CCM_CCH_SO		= 10;	// Shift out			^N
		internal const uint CCM_CCH_SI		= 11;	// Shift in				^O
		internal const uint CCM_CCH_XON		= 12;	// Start Scroll			^Q
		internal const uint CCM_CCH_XOFF	= 13;	// Stop Scroll			^S
		internal const uint CCM_CCH_CAN		= 14;	// Undo					^X
		internal const uint CCM_CCH_SUB		= 15;	// Ctl-Z				^Z
		internal const uint CCM_CCH_ESC		= 16;	// ESC					^[
		internal const uint CCM_CCH_DEL		= 17;	// DEL
		
		/// <summary>
		/// Cursor movement commands, including save and restore (DECSC/DECRC).
		/// </summary>
		internal const uint CCM_CMV_CUU		= 18;
		internal const uint CCM_CMV_CUD		= 19;
		internal const uint CCM_CMV_CUF		= 20;
		internal const uint CCM_CMV_CUB		= 21;
		internal const uint CCM_CMV_CUP		= 22;
		internal const uint CCM_CMV_HVP		= 23;
		internal const uint CCM_CMV_IND		= 24;
		internal const uint CCM_CMV_RI		= 25;
		internal const uint CCM_CMV_NEL		= 26;
		internal const uint CCM_CMV_DECSC	= 27;
		internal const uint CCM_CMV_DECRC	= 28;
		
		/// <summary>
		/// Insert and delete of lines and characters.
		/// </summary>
		internal const uint CCM_EDT_IL		= 29;
		internal const uint CCM_EDT_DL		= 30;
		internal const uint CCM_EDT_DCH		= 31;
		internal const uint CCM_EDT_ICH		= 32;
		
		/// <summary>
		/// Change line size (see SLineSize) and change character attribute (see
		/// SCharacterAttribute).
		/// </summary>
		internal const uint CCM_LSZ_CHG		= 33;
		internal const uint CCM_CAT_CHG		= 34;
		
		/// <summary>
		/// Erase in line (K) and erase in display (J).
		/// </summary>
		internal const uint CCM_ERS_K		= 35;
		internal const uint CCM_ERS_J		= 36;
		
		internal const uint CCM_LED_CHG		= 37;
		
		/// <summary>
		/// Pick the character set for G0 or G1 (see SCharacterSet).
		/// </summary>
		internal const uint CCM_CST_G0		= 38;
		internal const uint CCM_CST_G1		= 39;
		
		internal const uint CCM_SCR_DECSTBM	= 40;
		
		/// <summary>
		/// Mode commands 41 to 53 follow the same order as the SMode bits 0x0001 to 0x1000.
		/// </summary>
		internal const uint CCM_MOD_NEWLINE		= 41;	// ANSI
		internal const uint CCM_MOD_CURSOR_KEY	= 42;	// ANSI
		internal const uint CCM_MOD_ANSI_VT52	= 43;	// ANSI
		internal const uint CCM_MOD_COLUMN		= 44;	// ANSI
		internal const uint CCM_MOD_SCROLLING	= 45;	// ANSI
		internal const uint CCM_MOD_SCREEN		= 46;	// DEC
		internal const uint CCM_MOD_ORIGIN		= 47;	// DEC
		internal const uint CCM_MOD_WRAPAROUND	= 48;	// DEC
		internal const uint CCM_MOD_AUTO_REPEAT	= 49;	// DEC
		internal const uint CCM_MOD_INTERLACE	= 50;	// DEC
		internal const uint CCM_MOD_GRAPHIC_PROC= 51;	// SCO
		internal const uint CCM_MOD_KEYPAD		= 52;	// CONSOLE
		internal const uint CCM_MOD_CURSOR_VIS	= 53;	// CONSOLE
		
		/// <summary>
		/// Report requests; the replies use SControlResponse codes.
		/// </summary>
		internal const uint CCM_RPT_PRT		= 54;
		internal const uint CCM_RPT_DA		= 55;
	}
}
