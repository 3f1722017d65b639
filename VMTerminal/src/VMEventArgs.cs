/*
 * Plain event-data types with no behaviour of their own. VMTerm reads the data, erase, cursor and
 * save ones in its emulator handlers, and fills MoveCursorRowEventArgs and NewLineEventArgs
 * itself.
 */
using System;

namespace VMTerminal
{
	/// <summary>
	/// Arguments of the delegates declared in Enum.cs. The four mode flags on the emulator's events
	/// copy the emulator's state at the time the event is raised.
	/// </summary>
	internal class GetDataEventArgs : EventArgs
	{
	}

	internal class ReceiveDataEventArgs : EventArgs
	{
		/// <summary>
		/// One byte of host output. VMTerm casts it to char, acts on '\b', '\n' and '\r', and
		/// stores anything else in a cell with Style as its attribute.
		/// </summary>
		internal byte Data;
		internal int Style;
		internal bool IsKeypad;
		internal bool IsApp;
		internal bool IsWrap;
		internal bool IsNewLine;
	}

	internal class EraseScreenEventArgs : EventArgs
	{
		internal EraseMode EraseType;
		internal bool IsKeypad;
		internal bool IsApp;
		internal bool IsWrap;
		internal bool IsNewLine;
	}

	internal class MoveCursorEventArgs : EventArgs
	{
		internal CMoveType Type;
		internal int Postition;
		/// <summary>
		/// For POS, VMTerm reads X as the 1-based row and Y as the 1-based column. For REGION, X is
		/// the top and Y the bottom row, also 1-based.
		/// </summary>
		internal int X;
		internal int Y;
		internal bool IsRegion;
		internal bool IsKeypad;
		internal bool IsApp;
		internal bool IsWrap;
		internal bool IsNewLine;
	}

	public class MoveCursorRowEventArgs : EventArgs
	{
		private int _row;

		public int CursorRow
		{
			get { return this._row; }
			set { this._row = value; }
		}
	}

	internal class LoginGetDataEventArgs : EventArgs
	{
		internal byte[] ReceiveData;
	}

	internal class ConnectLoginEventArgs : EventArgs
	{
		internal string LoginID;
		internal string Password;
	}

	public class DisconnectEventArgs : EventArgs
	{
		private int _index;

		public int ConsoleIndex
		{
			get { return this._index; }
			set { this._index = value; }
		}
	}

	internal class SaveCursorPosEventArgs : EventArgs
	{
		internal bool IsSave;
	}

	internal class NewLineEventArgs : EventArgs
	{
		/// <summary>
		/// These are buffer indexes, not screen rows: the lowest changed row minus one (clamped at
		/// 0) and the highest, as GetValue computes them.
		/// </summary>
		internal int StartRow;
		internal int EndRow;
	}

	internal class SizeIncreEventArgs : EventArgs
	{
	}

	internal class MoveTopPositionEventArgs : EventArgs
	{
	}
}
