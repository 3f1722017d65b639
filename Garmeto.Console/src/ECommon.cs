/*
 * Console constants: the wheel notch, the tab width, and grid and scrollback limits.
 */
using System;

namespace Garmeto.Console {
	internal enum ECommon {
		/// <summary>
		/// One mouse wheel notch reports a delta of 120.
		/// </summary>
		WHEEL_DELTA = 120,
		TAB_SIZE = 8,
		MAX_ROW = 255,
		MAX_COL = 255,
		MIN_ROW = 1,
		MIN_COL = 11,
		MIN_SAVELINE = 200,
		MAX_SAVELINE = 9999
	};
}
