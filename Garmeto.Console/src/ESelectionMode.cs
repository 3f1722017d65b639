/*
 * Text selection runs either along whole lines or as a rectangular block.
 */
using System;

namespace Garmeto.Console {
	public enum ESelectionMode {
		SMOD_NORMAL, 
		SMOD_BLOCK,
	};
}
