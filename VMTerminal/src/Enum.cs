/*
 * Declares the delegate types for the terminal's events; each takes the sending object and an
 * arguments object, mostly a type named after the event. Several share argument types:
 * LocationIncreEventHandler takes SizeIncreEventArgs, RepaintEventHandler takes NewLineEventArgs,
 * and four take plain EventArgs.
 */
using System;


namespace VMTerminal
{
    internal delegate void GetDataEventHandler(object sender,GetDataEventArgs Args);
    internal delegate void ReceiveDataEventHandler(object sender,ReceiveDataEventArgs e);
    internal delegate void EraseScreenEventHandler(object sender,EraseScreenEventArgs e);
    internal delegate void MoveCursorEventHandler(object sender,MoveCursorEventArgs e);
    /// <summary>
    /// Public, like DisconnectEventHandler, EndconnectEventHandler and
    /// ConsoleDisconnectEventHandler, so code outside the assembly can use these; the rest are
    /// internal.
    /// </summary>
    public delegate void MoveCursorRowEventHandler(object sender, MoveCursorRowEventArgs Args);
    internal delegate void LoginGetDataEventHandler(object sender,LoginGetDataEventArgs e);
	internal delegate void ConnectLoginEventHandler(object sender,ConnectLoginEventArgs e);
	internal delegate void ConnectedEventHandler(object sender,EventArgs Args);
	public delegate void DisconnectEventHandler(object sender, DisconnectEventArgs e);
    public delegate void EndconnectEventHandler(object sender, EndconnectEventArgs Args);
	internal delegate void SaveCursorPosEventHandler(object sender,SaveCursorPosEventArgs Args);
	internal delegate void NewLineEventHandler(object sender,NewLineEventArgs Args);
	internal delegate void LocationIncreEventHandler(object sender,SizeIncreEventArgs Args);
	internal delegate void MoveTopPostitionEventHandler(object sender,MoveTopPositionEventArgs Args);
    internal delegate void ReceiveEndEventHandler(object sender, EventArgs args);
    internal delegate void RepaintEventHandler( object sender, NewLineEventArgs Args );
    internal delegate void RetryOverEventHandler(object sender, EventArgs Args);
    public delegate void ConsoleDisconnectEventHandler(object sender, EventArgs e);
}//end namespace 
