using System;

namespace Garmeto.Console
{
	/// <summary>
	/// Names the screen and the cell block use for values kept in the S* structs.
	/// </summary>
	internal struct CControl
	{
		internal const char CR = SControlCharacter.CCH_CR;
		internal const char LF = SControlCharacter.CCH_LF;
	}

	/// <summary>
	/// CHAR_HIGH and CHAR_LOW are attribute bits (bold and dim pick the palette row). CHAR_G1 marks
	/// cells drawn as line graphics: the special set, invoked through G0 or G1.
	/// </summary>
	internal struct CHAR_CHARSET
	{
		internal const byte CHAR_HIGH = SCharacterAttribute.CHARACTER_ATTRIBUTE_BOLD;
		internal const byte CHAR_LOW = SCharacterAttribute.CHARACTER_ATTRIBUTE_DIM;
		internal const byte CHAR_G1 = SCharacterSet.CHARACTER_SET_SPECIAL;
	}

	internal struct CHAR_ATTRIBUTE
	{
		internal const byte CHARATTR_REVERSE = SCharacterAttribute.CHARACTER_ATTRIBUTE_REVER;
		internal const byte CHARATTR_CONCEAL = SCharacterAttribute.CHARACTER_ATTRIBUTE_CONCEAL;
		internal const byte CHARATTR_UNDERLINE = SCharacterAttribute.CHARACTER_ATTRIBUTE_UNDERSCORE;
	}

	/// <summary>
	/// Mode groups set by CMode.ResetMode(0).
	/// </summary>
	internal enum ModeCtrl
	{
		eBuffer,
		eCursor,
		eDisplayWindow,
		eMargins,
		eOrigin,
		eParameter,
		eReverse,
		eSetCharPitch,
		eSetLineAlign,
		eSetLineHeight,
		eSetTextAlign,
		eWraparound
	}
}
