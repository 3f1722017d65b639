/*
 * Palette indexes in two separate groups whose values overlap. One group picks a modifier:
 * default, bold or dim. The other picks a color slot: the default and cursor slots, then eight
 * named colors.
 */
using System;

namespace Garmeto.Console {
	internal struct SPalette {
		internal const byte PAL_DEF			= 0x00;
		internal const byte PAL_BOLD		= 0x01;
		internal const byte PAL_DIM			= 0x02;
		/// <summary>
		/// One past PAL_DIM, so there are three modifier values, 0 to 2.
		/// </summary>
		internal const byte PAL_MOD_END		= 0x03;
		/// <summary>
		/// The color group starts again at 0, so PAL_FORE_DEF shares its value with PAL_DEF.
		/// </summary>
		internal const byte PAL_FORE_DEF	= 0x00;
		internal const byte PAL_BACK_DEF	= 0x01;
		internal const byte PAL_CUR_FORE	= 0x02;
		internal const byte PAL_CUR_BACK	= 0x03;
		internal const byte PAL_BLACK		= 0x04;
		internal const byte PAL_RED			= 0x05;
		internal const byte PAL_GREEN		= 0x06;
		internal const byte PAL_YELLOW		= 0x07;
		internal const byte PAL_BLUE		= 0x08;
		internal const byte PAL_MAGENTA		= 0x09;
		internal const byte PAL_CYAN		= 0x0a;
		internal const byte PAL_WHITE		= 0x0b;
		/// <summary>
		/// One past PAL_WHITE, so there are twelve color slots, 0 to 11.
		/// </summary>
		internal const byte PAL_COL_END		= 0x0c;
	}
}
