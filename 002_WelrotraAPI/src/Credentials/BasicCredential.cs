using System;
using System.Text;
using Welrotra.Types.Enum;

namespace Welrotra.API.Credentials
{
    /// <summary>
    /// Represents username and password (basic authentication) credentials.
    /// </summary>
    public sealed class BasicCredential : Interfaces.ICredential
    {
        /// <summary>
        /// Sent as-is before the colon. Basic authentication splits on the first colon, so a
        /// username containing one is read differently by the server.
        /// </summary>
        private readonly string _username;
        private readonly string _password;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicCredential"/> class.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        public BasicCredential(string username, string password)
        {
            // Null is rejected here, while empty or whitespace values are only caught by IsValid.
            _username = username ?? throw new System.ArgumentNullException(nameof(username));
            _password = password ?? throw new System.ArgumentNullException(nameof(password));
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string Username => _username;

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password => _password;

        /// <summary>
        /// Gets the credential type.
        /// </summary>
        public CredentialType CredentialType => CredentialType.Basic;

        /// <summary>
        /// Validates that the credential is not null or whitespace.
        /// </summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(Password);

        /// <summary>
        /// Gets the base64-encoded credentials for Basic authentication header.
        /// </summary>
        public string ToBase64() => Convert.ToBase64String(Encoding.ASCII.GetBytes($"{Username}:{Password}"));
    }
}
