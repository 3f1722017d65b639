/*
 * Console LED bits, one per lamp, so several can be lit at once.
 */
using System;

namespace Garmeto.Console {
	/// <summary>
	/// LED
	/// </summary>
	internal struct SLED {
		/// <summary>
		/// Zero means no bit is set, so every LED is off.
		/// </summary>
		internal const uint LED_OFF	= 0x00;
		internal const uint CONSOLE_LED_L1	= 0x01;
		internal const uint CONSOLE_LED_L2	= 0x02;
		internal const uint CONSOLE_LED_L3	= 0x04;
		internal const uint CONSOLE_LED_L4	= 0x08;
	}
}
