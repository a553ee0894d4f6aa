using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Authentication;
using Welrotra.API.Credentials;
using Welrotra.API.Http;
using Welrotra.API.Interfaces;
using Welrotra.API.Settings;

namespace Welrotra.API
{
    /// <summary>
    /// Creates the HttpClient the Welrotra clients send their requests through: certificate
    /// handling from the settings, and the credential's authentication on every request.
    /// </summary>
    public static class WelrotraClientFactory
    {
        /// <summary>
        /// The port the service listens on.
        /// </summary>
        public const int ServicePort = 9440;

        /// <summary>
        /// Creates an HttpClient for the host in the settings.
        /// </summary>
        /// <param name="settings">Connection settings.</param>
        /// <param name="credential">Basic or API key credential.</param>
        /// <param name="ownsHttpClient">Whether disposing the HttpClient also disposes its handlers.</param>
        /// <returns>An HttpClient whose BaseAddress is the service root.</returns>
        public static HttpClient Create(WelrotraConnectionSettings settings, ICredential credential, bool ownsHttpClient = true)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            if (credential == null) throw new ArgumentNullException(nameof(credential));

            IAuthenticationProvider provider = credential switch
            {
                BasicCredential basic => new BasicAuthenticationProvider(basic, new SessionManager()),
                ApiKeyCredential apiKey => new ApiKeyAuthenticationProvider(apiKey),
                _ => throw new ArgumentException($"Unsupported credential type: {credential.CredentialType}", nameof(credential))
            };

            var handler = new AuthenticationHandler(provider)
            {
                InnerHandler = SslCertificateHandler.CreateHandler(settings.SslMode, settings.SslFingerprint)
            };

            return new HttpClient(handler, ownsHttpClient)
            {
                BaseAddress = new Uri($"https://{settings.Host}:{ServicePort}/")
            };
        }

        /// <summary>
        /// Applies the provider's authentication to each request and reports the outcome back to it.
        /// </summary>
        private sealed class AuthenticationHandler : DelegatingHandler
        {
            private readonly IAuthenticationProvider _provider;

            public AuthenticationHandler(IAuthenticationProvider provider)
            {
                _provider = provider;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (!await _provider.ValidateAsync(cancellationToken).ConfigureAwait(false))
                {
                    await _provider.RefreshAsync(cancellationToken).ConfigureAwait(false);
                }

                await _provider.ApplyAuthenticationAsync(request, cancellationToken).ConfigureAwait(false);

                var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                var authenticated = response.StatusCode != HttpStatusCode.Unauthorized;
                if (!authenticated)
                {
                    _provider.InvalidateSession();
                }
                _provider.OnRequestCompleted(authenticated);
                return response;
            }
        }
    }
}
