using System;

namespace Garmeto.Console {
	/// <summary>
	/// 制御シーケンス
	/// </summary>
	internal struct SControlSequence {
		/// <summary>
		/// Bit flags for the current sequence state; 0 means no sequence is in progress.
		/// </summary>
		internal const uint CONTROL_SEQUENCE_SEQ_IDLE		= 0x00;		// none
		internal const uint CONTROL_SEQUENCE_SEQ_ESC		= 0x01;		// ESC
		internal const uint CONTROL_SEQUENCE_SEQ_CSI		= 0x02;		// CSI
		/// <summary>
		/// 0x04 is the TEK 4014 attribute sequence.
		/// </summary>
		internal const uint CONTROL_SEQUENCE_SEQ_LINE_ATT		= 0x04;		// TEK 4014
		internal const uint CONTROL_SEQUENCE_SEQ_G0_CS		= 0x08;		// G0 (Gn)
		internal const uint CONTROL_SEQUENCE_SEQ_G1_CS		= 0x10;		// G1 (-Gn)
	}
}
