using System;

namespace Welrotra.API.Exceptions
{
    /// <summary>
    /// Base exception for all Welrotra API-related exceptions.
    /// </summary>
    public class WelrotraException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraException"/> class.
        /// </summary>
        public WelrotraException() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraException"/> class.
        /// </summary>
        public WelrotraException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraException"/> class.
        /// </summary>
        public WelrotraException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    /// <summary>
    /// Exception thrown when a session has expired.
    /// </summary>
    public sealed class SessionExpiredException : WelrotraException
    {
        /// <summary>
        /// Used only by the parameterless constructor; the string overload replaces it entirely.
        /// </summary>
        private const string DefaultMessage = "Session has expired. Re-authentication required.";

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionExpiredException"/> class.
        /// </summary>
        public SessionExpiredException() : base(DefaultMessage) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionExpiredException"/> class.
        /// </summary>
        public SessionExpiredException(string message) : base(message) { }
    }
}
