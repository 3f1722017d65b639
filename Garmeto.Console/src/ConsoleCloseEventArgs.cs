using System;

namespace Garmeto.Console
{
	/// <summary>
	/// GUID and Name are filled through the internal fields by the code that raises the event.
	/// </summary>
	public class ConsoleCloseEventArgs : EventArgs
	{
		internal Guid	guid;
		internal string	strName;
		/// <summary>
		/// Connection ID of the connection that the close event occurred on.
		/// </summary>
		public Guid GUID   { get {return guid;} }
		/// <summary>
		/// Name of the connection that the close event occurred on.
		/// </summary>
		public string Name { get {return strName;} }

		/// <summary>
		/// Clase de evento contiene la información que se muestra al cerrar la consola.
		/// </summary>
		public ConsoleCloseEventArgs() : base()
		{
		}
	}
	/// <summary>
	/// Carries bytes to be shown on the console as if they came from the remote side.
	/// </summary>
	internal class UserReceivedEventArgs : EventArgs
	{
		private byte[]	byReceiveData;
		internal byte[] ReceiveData {
			get {return byReceiveData;} set {byReceiveData = value;}
		}

		public UserReceivedEventArgs() : base()
		{
		}
	}
}
