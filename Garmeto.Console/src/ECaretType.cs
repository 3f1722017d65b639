using System;

namespace Garmeto.Console {
	/// <summary>
	/// Caret shape drawn at the cursor; CTYP_NONE draws no caret.
	/// </summary>
	public enum ECaretType {
		CTYP_NONE,		// ▯ none
		CTYP_BLOCK,		// █ block
		CTYP_UNDERLINE,	// _ underline
		CTYP_VERTICAL	// | vertical bar
	};
}
