using System.Net.Http;
using System.Threading;
using Welrotra.API.Credentials;
using Welrotra.API.Interfaces;

namespace Welrotra.API.Authentication
{
    /// <summary>
    /// Authentication provider that uses API key-based authentication.
    /// Adds the X-Ntnx-Api-Key header to all outgoing requests.
    /// </summary>
    public sealed class ApiKeyAuthenticationProvider : Interfaces.IAuthenticationProvider
    {
        // Required fields
        private readonly ApiKeyCredential _credential;

        // Configuration fields
        private readonly string _providerId;

        /// <summary>
        /// Removed before each add in ApplyAuthenticationAsync, so the request never carries two
        /// values for this header.
        /// </summary>
        public const string ApiKeyHeaderName = "X-Ntnx-Api-Key";

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiKeyAuthenticationProvider"/> class.
        /// </summary>
        public ApiKeyAuthenticationProvider(ApiKeyCredential credential, string providerId = null)
        {
            // Only null is rejected here. An empty or whitespace key is accepted and surfaces
            // later as false from ValidateAsync.
            _credential = credential ?? throw new System.ArgumentNullException(nameof(credential));
            // Providers built without an explicit id all share "apikey".
            _providerId = providerId ?? "apikey";
        }

        /// <summary>
        /// Gets the provider identifier.
        /// </summary>
        public string ProviderId => _providerId;

        /// <summary>
        /// Gets the authentication type.
        /// </summary>
        public AuthenticationType AuthenticationType => AuthenticationType.ApiKey;

        /// <summary>
        /// Applies API key authentication to the HTTP request.
        /// </summary>
        public System.Threading.Tasks.Task ApplyAuthenticationAsync(
            HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // This check runs before any header is touched, so a null request leaves nothing
            // half-applied.
            if (request == null)
            {
                throw new System.ArgumentNullException(nameof(request));
            }

            // Headers.Add appends rather than replaces. Without this Remove, reapplying
            // authentication to the same request, for example on a retry, would send the key
            // twice.
            request.Headers.Remove(ApiKeyHeaderName);
            request.Headers.Add(ApiKeyHeaderName, _credential.ApiKey);

            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Validates the authentication configuration.
        /// </summary>
        public System.Threading.Tasks.Task<bool> ValidateAsync(CancellationToken cancellationToken)
        {
            // The result depends only on the key text and is completed synchronously; the
            // cancellation token is not consulted.
            return System.Threading.Tasks.Task.FromResult(_credential.IsValid());
        }

        /// <summary>
        /// Refreshes authentication.
        /// </summary>
        public System.Threading.Tasks.Task RefreshAsync(CancellationToken cancellationToken)
        {
            // API key doesn't expire, so no refresh needed
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Hook called after a request completes.
        /// </summary>
        public void OnRequestCompleted(bool authenticationSucceeded)
        {
            // API key auth doesn't require post-request actions
        }

        /// <summary>
        /// Invalidates the current session.
        /// </summary>
        public void InvalidateSession()
        {
            // API key doesn't have sessions to invalidate
        }
    }
}
