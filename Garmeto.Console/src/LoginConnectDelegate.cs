/*
 * Handler signature for the login-connect event, passing plain EventArgs with the sender.
 */
using System;

namespace Garmeto.Console {
	internal delegate void LoginConnectDelegate(object sender, EventArgs e);
}
