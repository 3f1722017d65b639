using System;

namespace Garmeto.Console {
	/// <summary>
	/// 制御シーケンス
	/// </summary>
	internal struct SControlSequence {
		/// <summary>
		/// Bit flags for the current sequence state; 0 means no sequence is in progress.
		/// </summary>
		internal const uint CSQ_NUL		= 0x00;		// none
		internal const uint CSQ_ESC		= 0x01;		// ESC
		internal const uint CSQ_CSI		= 0x02;		// CSI
		/// <summary>
		/// 0x04 is the TEK 4014 attribute sequence.
		/// </summary>
		internal const uint CSQ_ATT		= 0x04;		// TEK 4014
		internal const uint CSQ_G0		= 0x08;		// G0 (Gn)
		internal const uint CSQ_G1		= 0x10;		// G1 (-Gn)
	}
}
