using System;

namespace Garmeto.Console {
	/// <summary>
	/// 行画面サイズ
	/// </summary>
	internal struct SLineSize {
		/// <summary>
		/// These are plain values, not flags; a line has exactly one size.
		/// </summary>
		internal const uint LSZ_NUL			= 0x00;
		internal const uint LINE_ATTRIBUTE_DOUBLE_TOP	= 0x01;		// ダブルハイトライン (上半分)
		internal const uint LINE_ATTRIBUTE_DOUBLE_BOTTOM	= 0x02;		// ダブルハイトライン (下半分)
		internal const uint LINE_ATTRIBUTE_SINGLE		= 0x03;		// シングルウィドスライン
		internal const uint LINE_ATTRIBUTE_DOUBLE_WIDTH		= 0x04;		// ダブルウィドスライン
	}
}
