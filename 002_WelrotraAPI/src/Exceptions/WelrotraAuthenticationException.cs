using System;

namespace Welrotra.API.Exceptions
{
    /// <summary>
    /// Exception thrown when authentication fails.
    /// </summary>
    public sealed class WelrotraAuthenticationException : WelrotraException
    {
        /// <summary>
        /// May be null, for example when built with the parameterless constructor.
        /// </summary>
        private readonly WelrotraAuthenticationError? _errorInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraAuthenticationException"/> class.
        /// </summary>
        public WelrotraAuthenticationException(
            WelrotraAuthenticationError? errorInfo = null)
            : base()
        {
            // No message is passed, so Message is the default text from Exception.
            _errorInfo = errorInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraAuthenticationException"/> class.
        /// </summary>
        public WelrotraAuthenticationException(
            string message,
            WelrotraAuthenticationError? errorInfo = null)
            : base(message)
        {
            // FromErrorJson always uses this overload, with a non-null message and error info.
            _errorInfo = errorInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraAuthenticationException"/> class.
        /// </summary>
        public WelrotraAuthenticationException(
            string message,
            Exception innerException,
            WelrotraAuthenticationError? errorInfo = null)
            : base(message, innerException)
        {
            // Use this overload when wrapping a lower-level failure so its stack is kept as
            // InnerException.
            _errorInfo = errorInfo;
        }

        /// <summary>
        /// Gets the authentication error details.
        /// </summary>
        public WelrotraAuthenticationError? ErrorInfo => _errorInfo;
    }

    /// <summary>
    /// Authentication error details from API.
    /// </summary>
    public sealed class WelrotraAuthenticationError
    {
        /// <summary>
        /// Gets or sets the error reason.
        /// </summary>
        public string? Reason { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string? Message { get; set; }
    }
}
