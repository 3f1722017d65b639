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
		internal const uint CONTROL_C0_NUL		=  1;	// Null					^@
		internal const uint CONTROL_C0_ENQ		=  2;	// Terminal Status 応答	^E
		internal const uint CONTROL_C0_BEL		=  3;	// Bell					^G
		internal const uint CONTROL_C0_BS		=  4;	// Back Space			^H
		internal const uint CONTROL_C0_HT		=  5;	// Horizontal tab		^I
		internal const uint CONTROL_C0_LF		=  6;	// Line Feed			^J
		internal const uint CONTROL_C0_VT		=  7;	// Vertical tab			^K
		internal const uint CONTROL_C0_FF		=  8;	// Form Feed			^L
		internal const uint CONTROL_C0_CR		=  9;	// Carriage return		^M
		internal const uint CONTROL_C0_SO		= 10;	// Shift out			^N
		internal const uint CONTROL_C0_SI		= 11;	// Shift in				^O
		internal const uint CONTROL_C0_DC1		= 12;	// Start Scroll			^Q
		internal const uint CONTROL_C0_DC3	= 13;	// Stop Scroll			^S
		internal const uint CONTROL_C0_CAN		= 14;	// Undo					^X
		internal const uint CONTROL_C0_SUB		= 15;	// Ctl-Z				^Z
		internal const uint CONTROL_C0_ESC		= 16;	// ESC					^[
		internal const uint CONTROL_C0_DEL		= 17;	// DEL
		
		/// <summary>
		/// Cursor movement commands, including save and restore (DECSC/DECRC).
		/// </summary>
		internal const uint CONTROL_CSI_CUU		= 18;
		internal const uint CONTROL_CSI_CUD		= 19;
		internal const uint CONTROL_CSI_CUF		= 20;
		internal const uint CONTROL_CSI_CUB		= 21;
		internal const uint CONTROL_CSI_CUP		= 22;
		internal const uint CONTROL_CSI_HVP		= 23;
		internal const uint CONTROL_CSI_IND		= 24;
		internal const uint CONTROL_CSI_RI		= 25;
		internal const uint CONTROL_CSI_NEL		= 26;
		internal const uint CONTROL_CSI_SC	= 27;
		internal const uint CONTROL_CSI_RC	= 28;
		
		/// <summary>
		/// Insert and delete of lines and characters.
		/// </summary>
		internal const uint CONTROL_CSI_IL		= 29;
		internal const uint CONTROL_CSI_DL		= 30;
		internal const uint CONTROL_CSI_DCH		= 31;
		internal const uint CONTROL_CSI_ICH		= 32;
		
		/// <summary>
		/// Change line size (see SLineSize) and change character attribute (see
		/// SCharacterAttribute).
		/// </summary>
		internal const uint CONTROL_ESC_DECLSZ		= 33;
		internal const uint CONTROL_CSI_SGR		= 34;
		
		/// <summary>
		/// Erase in line (K) and erase in display (J).
		/// </summary>
		internal const uint CONTROL_CSI_EL		= 35;
		internal const uint CONTROL_CSI_ED		= 36;
		
		internal const uint CONTROL_CSI_DECLL		= 37;
		
		/// <summary>
		/// Pick the character set for G0 or G1 (see SCharacterSet).
		/// </summary>
		internal const uint CONTROL_ESC_SCS_G0		= 38;
		internal const uint CONTROL_ESC_SCS_G1		= 39;
		
		internal const uint CONTROL_CSI_DECSTBM	= 40;
		
		/// <summary>
		/// Mode commands 41 to 53 follow the same order as the SMode bits 0x0001 to 0x1000.
		/// </summary>
		internal const uint CONTROL_CSI_CSRM		= 41;	// ANSI
		internal const uint CONTROL_CSI_CRM	= 42;	// ANSI
		internal const uint CONTROL_CSI_ARM	= 43;	// ANSI
		internal const uint CONTROL_CSI_DECCOLM		= 44;	// ANSI
		internal const uint CONTROL_CSI_DECSCLM	= 45;	// ANSI
		internal const uint CCM_MOD_SCREEN		= 46;	// DEC
		internal const uint CONTROL_CSI_DECOM		= 47;	// DEC
		internal const uint CONTROL_CSI_DECAWM	= 48;	// DEC
		internal const uint CONTROL_CSI_DECARM	= 49;	// DEC
		internal const uint CONTROL_CSI_DECSDM	= 50;	// DEC
		internal const uint CONTROL_ESC_DECKPAM= 51;	// SCO
		internal const uint CONTROL_ESC_DECPAM		= 52;	// CONSOLE
		internal const uint CONTROL_CSI_DECTCEM	= 53;	// CONSOLE
		
		/// <summary>
		/// Report requests; the replies use SControlResponse codes.
		/// </summary>
		internal const uint CONTROL_CSI_DSR		= 54;
		internal const uint CONTROL_CSI_DA		= 55;
	}
}
