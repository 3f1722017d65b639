using System;

namespace Garmeto.Console {
	/// <summary>
	/// コントロールキャラクター
	/// </summary>
	internal struct SControlCharacter {
		/// <summary>
		/// These chars hold the raw C0 codes plus DEL; SControlCommand has a matching CONTROL_C0_
		/// value for each one.
		/// </summary>
		internal const char CCH_NUL		= '\x00';	// Null					^@
		internal const char CCH_ENQ		= '\x05';	// Terminal Status		^E
		internal const char CCH_BEL		= '\x07';	// Bell					^G
		internal const char CCH_BS		= '\x08';	// Back Space			^H
		internal const char CCH_HT		= '\x09';	// Horizontal tab		^I
		internal const char CCH_LF		= '\x0a';	// New Line				^J
		internal const char CCH_VT		= '\x0b';	// Vertical tab			^K
		internal const char CCH_FF		= '\x0c';	// New Page				^L
		internal const char CCH_CR		= '\x0d';	// Carriage return		^M
		internal const char CCH_SO		= '\x0e';	// Shift out			^N
		internal const char CCH_SI		= '\x0f';	// Shift in				^O
		internal const char CCH_XON		= '\x11';	// Start Scroll			^Q
		internal const char CCH_XOFF	= '\x13';	// Stop Scroll			^S
		internal const char CCH_CAN		= '\x18';	// Undo					^X
		internal const char CCH_SUB		= '\x1a';	// Ctl-Z				^Z
		/// <summary>
		/// ESC starts escape and CSI sequences, so it must not be printed as text.
		/// </summary>
		internal const char CCH_ESC		= '\x1b';	// ESC					^[
		internal const char CCH_DEL		= '\x7f';	// DEL
	}
}
