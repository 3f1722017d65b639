/*
 * Handler signature for console close events, carrying ConsoleCloseEventArgs with the sender.
 */
using System;

namespace Garmeto.Console {
	public delegate void ConsoleCloseDelegate(object sender, ConsoleCloseEventArgs e);
}
