/*
 * Checks the lifecycle of SessionManager: a session is started, kept alive by activity, needs
 * refresh as it nears expiry, and lapses or is invalidated. It then checks that
 * BasicAuthenticationProvider relies on that manager, validating only while a session is active
 * and adding a Basic Authorization header to requests.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Authentication;
using Welrotra.API.Credentials;
using Xunit;

namespace Welrotra.Tests
{
    public class SessionManagerTests
    {
        [Fact]
        public void StartedSessionIsActiveUntilInvalidated()
        {
            var manager = new SessionManager();
            Assert.False(manager.HasActiveSession);
            // With no session at all a refresh is always asked for.
            Assert.True(manager.NeedsRefresh());

            manager.StartSession();
            Assert.True(manager.HasActiveSession);
            Assert.False(manager.NeedsRefresh());

            manager.InvalidateSession();
            Assert.False(manager.HasActiveSession);
            // After invalidation there is no expiry time to report, so it is null rather than
            // zero.
            Assert.Null(manager.TimeUntilExpiration);
            Assert.True(manager.NeedsRefresh());
        }

        [Fact]
        public void SessionNeedsRefreshInsideTheWindowAndLapsesAfterTheTimeout()
        {
            var closeToExpiry = new SessionManager(TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2));
            closeToExpiry.StartSession();
            Assert.True(closeToExpiry.HasActiveSession);
            // These two spans put a fresh session inside the refresh window at once, so it is
            // active yet already asks for refresh.
            Assert.True(closeToExpiry.NeedsRefresh());

            var expired = new SessionManager(TimeSpan.Zero);
            // A zero timeout makes any recorded activity expire at once.
            expired.RecordActivity();
            Assert.False(expired.HasActiveSession);
            // The remaining time bottoms out at zero instead of going negative.
            Assert.Equal(TimeSpan.Zero, expired.TimeUntilExpiration);
        }

        [Fact]
        public async Task BasicProviderRefreshesAnInactiveSessionAndDropsItOnFailure()
        {
            var manager = new SessionManager();
            var provider = new BasicAuthenticationProvider(new BasicCredential("admin", "secret"), manager);
            // The shared manager has no session yet, so validation fails until a refresh starts
            // one.
            Assert.False(await provider.ValidateAsync(CancellationToken.None));

            await provider.RefreshAsync(CancellationToken.None);
            Assert.True(await provider.ValidateAsync(CancellationToken.None));

            var request = new HttpRequestMessage(HttpMethod.Get, "https://localhost/");
            await provider.ApplyAuthenticationAsync(request, CancellationToken.None);
            // Only the scheme is checked; the encoded credential is not.
            Assert.Equal("Basic", request.Headers.Authorization.Scheme);

            // Invalidating through the provider ends the session in the manager that Validate
            // reads.
            provider.InvalidateSession();
            Assert.False(await provider.ValidateAsync(CancellationToken.None));
        }
    }
}
