using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Welrotra.API;
using Welrotra.API.Credentials;
using Welrotra.API.Exceptions;
using Welrotra.API.Settings;
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.Types.Enum;
using Xunit;

namespace Welrotra.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public async Task BasicCredentialsAndApiKeyBothConnect()
        {
            var standIn = await StandInHost.StartAsync();

            using var basic = WelrotraV2Client.CreateWithBasicAuth(StandInHost.Host, standIn.User, standIn.Password, SslCertificateMode.TrustAll);
            using var apiKey = WelrotraV2Client.CreateWithApiKey(StandInHost.Host, standIn.ApiKey, SslCertificateMode.TrustAll);

            // IsConnected is checked after TestConnectionAsync, which is expected to set it when
            // the connection succeeds.
            Assert.Equal(HttpStatusCode.OK, await basic.TestConnectionAsync());
            Assert.True(basic.IsConnected);
            Assert.Equal(HttpStatusCode.OK, await apiKey.TestConnectionAsync());
        }

        [Fact]
        public async Task FingerprintIsTrustedAndValidationRefusesTheSelfSignedCertificate()
        {
            var standIn = await StandInHost.StartAsync();
            var credential = new ApiKeyCredential(standIn.ApiKey);
            var pinned = new WelrotraConnectionSettings
            {
                Host = StandInHost.Host,
                SslMode = SslCertificateMode.TrustFingerprint,
                SslFingerprint = standIn.Fingerprint,
                CredentialType = CredentialType.ApiKey
            };
            // With SslMode unset, ordinary validation is expected, and the self-signed certificate
            // fails it.
            var validating = new WelrotraConnectionSettings { Host = StandInHost.Host, CredentialType = CredentialType.ApiKey };
            var otherPin = new WelrotraConnectionSettings
            {
                Host = StandInHost.Host,
                SslMode = SslCertificateMode.TrustFingerprint,
                SslFingerprint = new string('A', 64)
            };

            using var pinnedClient = new WelrotraV2Client(WelrotraClientFactory.Create(pinned, credential, true), pinned);
            using var validatingClient = new WelrotraV2Client(WelrotraClientFactory.Create(validating, credential, true), validating);
            using var otherPinClient = new WelrotraV2Client(WelrotraClientFactory.Create(otherPin, credential, true), otherPin);
            // Both factories called without a certificate mode are expected to validate by default
            // and so fail the handshake, like the validating client.
            using var v2ByDefault = WelrotraV2Client.CreateWithApiKey(StandInHost.Host, standIn.ApiKey);
            using var v4ByDefault = WelrotraV4Client.CreateWithBasicAuth(StandInHost.Host, standIn.User, standIn.Password);

            Assert.Equal(HttpStatusCode.OK, await pinnedClient.TestConnectionAsync());
            // A refused certificate surfaces as HttpRequestException from TestConnectionAsync
            // rather than as a status code.
            await Assert.ThrowsAsync<HttpRequestException>(() => validatingClient.TestConnectionAsync());
            await Assert.ThrowsAsync<HttpRequestException>(() => otherPinClient.TestConnectionAsync());
            await Assert.ThrowsAsync<HttpRequestException>(() => v2ByDefault.TestConnectionAsync());
            await Assert.ThrowsAsync<HttpRequestException>(() => v4ByDefault.TestConnectionAsync());
        }

        [Fact]
        public async Task WrongPasswordGivesAnAuthenticationException()
        {
            var standIn = await StandInHost.StartAsync();
            using var client = WelrotraV2Client.CreateWithBasicAuth(StandInHost.Host, standIn.User, "wrong", SslCertificateMode.TrustAll);

            Assert.Equal(HttpStatusCode.Unauthorized, await client.TestConnectionAsync());
            // A fetcher turns the same 401 into WelrotraAuthenticationException instead of
            // returning a status.
            await Assert.ThrowsAsync<WelrotraAuthenticationException>(() => new HostsFetcherV2(client).FetchAllAsync());
        }
    }
}
