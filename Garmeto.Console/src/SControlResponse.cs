/*
 * Identifiers for terminal replies and for keys the parser encodes into outgoing sequences. Reply
 * identifiers start at 1001, and key identifiers reuse the Windows Forms Keys codes. So one int
 * can name either kind without the two ranges clashing. The file depends on System.Windows.Forms,
 * since every key constant is cast from that enum.
 */
using System;

namespace Garmeto.Console {
	/// <summary>
	/// 応答コントロールシーケンス (RES)
	/// </summary>
	internal struct SControlResponse {
		/// <summary>
		/// The reply identifiers run from 1001 to 1011, one apart, above every key code in this
		/// struct.
		/// </summary>
		internal const int IDENT_CSI_REPORT_LINE_COL_NUMBER	= 1001;	// 端末カーソル位置応答
		internal const int IDENT_DSR_REPORT_OP	= 1002;	// 端末ステータスレポート
		internal const int IDENT_DSR_REPORT_NO_MALFUNCTION	= 1003;	// 端末ステータスレポートへの応答
		internal const int IDENT_DA_VT100_WITH_NO_OPTIONS	= 1004;
		internal const int IDENT_DA_NO_PRINTER	= 1005;
		internal const int IDENT_DA_UDK_LOCKED	= 1006;
		internal const int IDENT_DA_UDK_UNLOCKED	= 1007;
		internal const int IDENT_DA_US_NRCS	= 1008;
		internal const int IDENT_DA_UK_NRCS	= 1009;
		internal const int IDENT_DA_SGR_REPORT	= 1010;	// 応答：端末プロパティ (DA0)
		internal const int IDENT_DA_AM_REPORT	= 1011;	// 応答：端末プロパティ応答要求 (TDPD0)
		/// <summary>
		/// Keys that CParser.Encode turns into sequences, identified by their Keys code (the
		/// KeyValue of a KeyDown), which stays below 1001.
		/// </summary>
		internal const int IDENT_KEYPAD_LEFT	= (int)System.Windows.Forms.Keys.Left;
		/// <summary>
		/// Keys.Left, Up, Right and Down are 37 to 40, and F1 to F12 are 112 to 123.
		/// </summary>
		internal const int IDENT_KEYPAD_UP		= (int)System.Windows.Forms.Keys.Up;
		internal const int IDENT_KEYPAD_RIGHT	= (int)System.Windows.Forms.Keys.Right;
		internal const int IDENT_KEYPAD_DOWN	= (int)System.Windows.Forms.Keys.Down;
		internal const int IDENT_KEYPAD_F1		= (int)System.Windows.Forms.Keys.F1;
		internal const int IDENT_KEYPAD_F2		= (int)System.Windows.Forms.Keys.F2;
		internal const int IDENT_KEYPAD_F3		= (int)System.Windows.Forms.Keys.F3;
		internal const int IDENT_KEYPAD_F4		= (int)System.Windows.Forms.Keys.F4;
		internal const int IDENT_KEYPAD_F5		= (int)System.Windows.Forms.Keys.F5;
		internal const int IDENT_KEYPAD_F6		= (int)System.Windows.Forms.Keys.F6;
		internal const int IDENT_KEYPAD_F7		= (int)System.Windows.Forms.Keys.F7;
		internal const int IDENT_KEYPAD_F8		= (int)System.Windows.Forms.Keys.F8;
		internal const int IDENT_KEYPAD_F9		= (int)System.Windows.Forms.Keys.F9;
		internal const int IDENT_KEYPAD_F10		= (int)System.Windows.Forms.Keys.F10;
		internal const int IDENT_KEYPAD_F11		= (int)System.Windows.Forms.Keys.F11;
		internal const int IDENT_KEYPAD_F12		= (int)System.Windows.Forms.Keys.F12;
	}
}
