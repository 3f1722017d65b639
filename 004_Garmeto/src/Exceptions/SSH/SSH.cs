using System;

namespace Garmeto.Exceptions.SSH
{
    /// <summary>
    /// SSH Authorisation Exception
    /// </summary>
    [Serializable()]
    public class SSH : Exception
    {
        /// <summary>
        /// Authorisation Exception
        /// </summary>
        /// <param name="message">Message</param>
        public SSH(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// SSH Protocol Authorisation Exception
    /// </summary>
    public class AuthorizationException : SSH
    {
        /// <summary>
        /// Authorisation Exception
        /// </summary>
        /// <param name="customInfo"></param>
        public AuthorizationException(string customInfo)
            : base(customInfo)
        { }
    }

    /// <summary>
    /// SSH Protocol License Invalid Exception
    /// </summary>
    public class LicenseInvalidException : SSH
    {
        /// <summary>
        /// License Invlalid Exception
        /// </summary>
        /// <param name="customInfo">Message</param>
        public LicenseInvalidException(string customInfo)
            : base(customInfo)
        { }
    }

    /// <summary>
    /// SSH Protocol Exception
    /// </summary>
    public class ProtocolException : SSH
    {
        /// <summary>
        /// Protocol Exception
        /// </summary>
        /// <param name="customInfo">Message</param>
        public ProtocolException(string customInfo)
            : base(customInfo)
        { }
    }

    /// <summary>
    /// SSH Protocol Timeout Exception
    /// </summary>
    public class TimeoutException : SSH
    {
        /// <summary>
        /// Timeout Exception
        /// </summary>
        /// <param name="customInfo">Message</param>
        public TimeoutException(string customInfo)
            : base(customInfo)
        { }
    }

    /// <summary>
    /// SSH Protocol Invalid Setting Exception
    /// </summary>
    public class InvalidSettingException : SSH
    {
        /// <summary>
        /// Invalid Setting Exception
         /// </summary>
        /// <param name="customInfo">Message</param>
        public InvalidSettingException(string customInfo)
            : base(customInfo)
        { }
    }

    /// <summary>
    /// SSH Protocol Invalid State Exception
    /// </summary>
    public class InvalidStateException : SSH
    {
        /// <summary>
        /// Invalid State Exception
        /// </summary>
        /// <param name="customInfo">Message</param>
        public InvalidStateException(string customInfo)
            : base(customInfo)
        { }
    }
}
