using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Welrotra.API.Interfaces
{
    /// <summary>
    /// Defines the authentication type for HTTP requests.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// HTTP Basic Authentication (username:password encoded in Authorization header).
        /// </summary>
        BasicAuth,

        /// <summary>
        /// API Key authentication (x-api-key header, no session management needed).
        /// </summary>
        ApiKey
    }

    /// <summary>
    /// Defines the contract for providing authentication for Welrotra API requests.
    /// Implementations handle different authentication mechanisms (Basic Auth, API Key, etc.).
    /// </summary>
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Gets the unique identifier for this authentication provider.
        /// </summary>
        string ProviderId { get; }

        /// <summary>
        /// Gets the type of authentication this provider uses.
        /// </summary>
        AuthenticationType AuthenticationType { get; }

        /// <summary>
        /// Applies authentication to the specified HTTP request message.
        /// </summary>
        /// <param name="request">The HTTP request to apply authentication to.</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A task that completes when authentication has been applied.</returns>
        Task ApplyAuthenticationAsync(HttpRequestMessage request, CancellationToken cancellationToken);

        /// <summary>
        /// Validates whether the current authentication credentials are valid.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>True if credentials are valid, false otherwise.</returns>
        Task<bool> ValidateAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Refreshes authentication if needed (for session-based auth).
        /// Not used for API Key authentication as it's stateless.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A task that completes when refresh is complete.</returns>
        Task RefreshAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Called after an API request is completed to record authentication activity.
        /// 401 responses are handled as authentication failures, not session timeouts.
        /// </summary>
        /// <param name="authenticationSucceeded">
        /// True if the request authenticated successfully. False if a 401 response
        /// indicated an authentication failure.
        /// </param>
        void OnRequestCompleted(bool authenticationSucceeded);

        /// <summary>
        /// Invalidates the current session (forces re-authentication on next request).
        /// Not applicable for API Key authentication.
        /// </summary>
        void InvalidateSession();
    }
}
