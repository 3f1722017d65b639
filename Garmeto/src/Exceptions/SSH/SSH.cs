namespace Garmeto.Exceptions.SSH
{
    using System;

    /// <summary>
    /// This is the top of the SSH exceptions hierarchy. It derives from System.Exception.
    /// </summary>
    [Serializable]
	public class SSH : Exception
	{
        /// <summary>
        /// Default constructor which accepts a protocol exception message to pass to
        /// Exception constructor as custom information.
        /// </summary>
        /// <param name="message">Exception message to be passed to the System.Exception 
        /// handler.</param>
        public SSH(string message): base(message)
        {
        }
	}

    /// <summary>
    /// AuthorizationException indicates an authorization problem, note this is
    /// distinct from logins/password failures.
    /// </summary>
	public class AuthorizationException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the
        /// exception raised indicating an authorization problem.
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public AuthorizationException(string customInfo): base(customInfo)
        {
        }
    }

    /// <summary>
    /// LicenseInvalidException indicates if the license for the DLL is invalid.
    /// </summary>
    public class LicenseInvalidException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the 
        /// exception raised indicating a license problem.
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public LicenseInvalidException(string customInfo): base(customInfo)
        {
        }
    }

    /// <summary>
    /// ProtocolException indicates the protocol used is invalid for the stream.
    /// </summary>
    public class ProtocolException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the 
        /// exception raised indicating a protocol problem.
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public ProtocolException(string customInfo): base(customInfo)
        {
        }
    }

    /// <summary>
    /// TimeoutException, is also used for connection timeouts.
    /// </summary>
    public class TimeoutException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the 
        /// exception raised indicating that there was a timeout during a
        /// read/write (or connect.)
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public TimeoutException(string customInfo): base(customInfo)
        {
        }
    }

    /// <summary>
    /// InvalidSettingException - if a user sets an invalid setting, or a setting which
    /// is not initialized this exception is raised. 
    /// </summary>
    public class InvalidSettingException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the 
        /// exception raised indicating a setting/option problem.
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public InvalidSettingException(string customInfo): base(customInfo)
        {
        }
    }

    /// <summary>
    /// InvalidStateException - if a user calls a method of a user interface
    /// when it is not allowed to, or some other condition the programmer
    /// can expect when using this API but running in the wrong state.
    /// </summary>
    public class InvalidStateException : SSH
    {
        /// <summary>
        /// Default constructor which accepts custom information about the 
        /// exception raised indicating a problem with the state.
        /// </summary>
        /// <param name="customInfo">A custom error string describing the
        /// cause for the exception.</param>
        public InvalidStateException(string customInfo): base(customInfo)
        {
        }
    }
}
