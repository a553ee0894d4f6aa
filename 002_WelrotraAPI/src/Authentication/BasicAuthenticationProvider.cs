using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Welrotra.API.Credentials;
using Welrotra.API.Interfaces;

namespace Welrotra.API.Authentication
{
    /// <summary>
    /// Authentication provider that uses HTTP Basic authentication.
    /// Adds the Authorization header with username:password base64-encoded.
    /// </summary>
    public sealed class BasicAuthenticationProvider : Interfaces.IAuthenticationProvider
    {
        // Required fields
        private readonly BasicCredential _credential;
        /// <summary>
        /// Required, not optional. Validation, refresh, activity tracking and invalidation all go
        /// through it.
        /// </summary>
        private readonly ISessionManager _sessionManager;

        // Configuration fields
        private readonly string _providerId;

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicAuthenticationProvider"/> class.
        /// </summary>
        public BasicAuthenticationProvider(
            BasicCredential credential,
            ISessionManager sessionManager,
            string providerId = null)
        {
            _credential = credential ?? throw new System.ArgumentNullException(nameof(credential));
            _sessionManager = sessionManager ?? throw new System.ArgumentNullException(nameof(sessionManager));
            // Providers built without an explicit id all share "basic-auth".
            _providerId = providerId ?? "basic-auth";
        }

        /// <summary>
        /// Gets the provider identifier.
        /// </summary>
        public string ProviderId => _providerId;

        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        public AuthenticationType AuthenticationType => AuthenticationType.BasicAuth;

        /// <summary>
        /// Applies basic authentication to the HTTP request.
        /// </summary>
        public System.Threading.Tasks.Task ApplyAuthenticationAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            // Assigning Authorization replaces any previous value, so applying twice to the same
            // request still yields one header.
            request.Headers.Authorization =
                new AuthenticationHeaderValue("Basic", _credential.ToBase64());

            // The header is built from the credential alone and does not depend on the session
            // state.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Validates the authentication configuration.
        /// </summary>
        public System.Threading.Tasks.Task<bool> ValidateAsync(CancellationToken cancellationToken)
        {
            // Check if we have credentials and an active session
            return System.Threading.Tasks.Task.FromResult(
                _credential.IsValid() && _sessionManager.HasActiveSession);
        }

        /// <summary>
        /// Refreshes authentication by establishing a new session.
        /// </summary>
        public System.Threading.Tasks.Task RefreshAsync(CancellationToken cancellationToken)
        {
            // For basic auth with sessions, we need to create a new session
            _sessionManager.StartSession();
            // StartSession is called synchronously, so the task is already complete when returned.
            // The credential used in the header is unchanged.
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Hook called after a request completes.
        /// </summary>
        public void OnRequestCompleted(bool authenticationSucceeded)
        {
            // Update last activity time to keep session alive
            if (authenticationSucceeded)
            {
                // Failed requests leave the last recorded activity untouched.
                _sessionManager.RecordActivity();
            }
        }

        /// <summary>
        /// Invalidates the current session.
        /// </summary>
        public void InvalidateSession()
        {
            // This affects only the session manager; the next request still carries the same Basic
            // header.
            _sessionManager.InvalidateSession();
        }
    }
}
