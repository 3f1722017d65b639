using System;

namespace Garmeto.Console {
	/// <summary>
	/// Handler signature for user-received events, carrying UserReceivedEventArgs with the sender.
	/// </summary>
	internal delegate void UserReceivedDelegate(object sender, UserReceivedEventArgs e);
}
