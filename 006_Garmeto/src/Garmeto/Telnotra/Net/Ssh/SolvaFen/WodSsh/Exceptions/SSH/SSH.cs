namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Exceptions.SSH
{
	using System;

	/// <summary>
	/// SSHLibrary base exception.
	/// </summary>
	[Serializable]
	public class SSH : Exception
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="message">A message for this exception.</param>
		public SSH(string message) : base(message) { }
	}

	/// <summary>
	/// The authorization account or password is not valid.
	/// </summary>
	public class AuthorizationException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public AuthorizationException(string customInfo) : base(customInfo) { }
	}

	/// <summary>
	/// The license is not valid.
	/// </summary>
	public class LicenseInvalidException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public LicenseInvalidException(string customInfo) : base(customInfo) { }
	}

	/// <summary>
	/// An incorrect frame was sent by the host.
	/// </summary>
	public class ProtocolException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public ProtocolException(string customInfo) : base(customInfo) { }
	}

	/// <summary>
	/// The host did not send a reply withn a predetermined time.
	/// </summary>
	public class TimeoutException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public TimeoutException(string customInfo) : base(customInfo) { }
	}

	/// <summary>
	/// A setting is not valid.
	/// </summary>
	public class InvalidSettingException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public InvalidSettingException(string customInfo) : base(customInfo) { }
	}

	/// <summary>
	/// The operation is not valid in the current state.
	/// </summary>
	public class InvalidStateException : SSH
	{
		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		/// <param name="customInfo">A message for this exception.</param>
		public InvalidStateException(string customInfo) : base(customInfo) { }
	}
}
