/*
 * Raised by the device view when the preferences change the terminal colours or font.
 */
using System;

namespace CMControl
{
	public delegate void TermColorChangeEventHandler(object sender, EventArgs e);
}
