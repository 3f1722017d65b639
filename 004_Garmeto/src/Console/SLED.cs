using System;

namespace Garmeto.Console {
	/// <summary>
	/// LED
	/// </summary>
	internal struct SLED {
		/// <summary>
		/// One bit per LED, so they combine with OR; LED_OFF (0) turns them all off.
		/// </summary>
		internal const uint LED_OFF	= 0x00;
		internal const uint LED_1	= 0x01;
		internal const uint LED_2	= 0x02;
		internal const uint LED_3	= 0x04;
		internal const uint LED_4	= 0x08;
	}
}
