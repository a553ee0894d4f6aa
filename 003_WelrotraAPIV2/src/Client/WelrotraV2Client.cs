/*
 * Wraps an HttpClient to list VMs, hosts, virtual disks, storage containers, clusters, snapshots
 * and HA data, to change VM power state, and to move hosts in and out of maintenance mode, using
 * endpoints built from GetV1Url, GetV2Url or a literal v3 path. Every public call builds an
 * endpoint string and sends it through GetAsync, PostAsync or SendPostAsync. The call then ends in
 * one of the two HandleResponse overloads, which throw WelrotraApiException for any non-success
 * status and otherwise deserialize JSON with Newtonsoft.Json. Results derived from BaseResponse or
 * BaseResponseV1 get the HTTP status mapped onto their StatusCode. Whether Dispose releases the
 * HttpClient depends on the creation path: the static factories own it, the public constructor
 * does not.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welrotra.API.Credentials;
using Welrotra.API.Exceptions;
using Welrotra.API.Interfaces;
using Welrotra.API.Settings;
using Welrotra.API.V2.Models.Responses;
using Welrotra.Types.Enum;

namespace Welrotra.API.V2.Client
{
    /// <summary>
    /// Main client for interacting with Welrotra Prism REST API (v1 and v2)
    /// </summary>
    public class WelrotraV2Client : IDisposable
    {
        /// <summary>
        /// Every request goes through this one instance, and _ownsHttpClient decides whether
        /// Dispose releases it.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// True only for clients built by CreateWithBasicAuth or CreateWithApiKey; the public
        /// constructor passes false so a caller-supplied HttpClient outlives this object.
        /// </summary>
        private readonly bool _ownsHttpClient;
        /// <summary>
        /// Set by the first Dispose call so that later calls return at once.
        /// </summary>
        private bool _disposed;
        private readonly WelrotraConnectionSettings _settings;
        /// <summary>
        /// Static, so all instances log under the same logger name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("WelrotraV2Client");

        /// <summary>
        /// Connection settings for this client
        /// </summary>
        public WelrotraConnectionSettings Settings => _settings;

        /// <summary>
        /// Gets the underlying HttpClient for advanced operations.
        /// </summary>
        public HttpClient HttpClient => _httpClient;

        /// <summary>
        /// Whether the client is connected and ready to make requests
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Shared by the public constructor and both factories; the null checks guarantee every
        /// instance has an HttpClient and settings, while the ownership flag is only consulted by
        /// Dispose.
        /// </summary>
        private WelrotraV2Client(HttpClient httpClient, WelrotraConnectionSettings settings, bool ownsHttpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _ownsHttpClient = ownsHttpClient;
        }

        /// <summary>
        /// Creates a new V2 client using an existing HttpClient (will not dispose it).
        /// </summary>
        /// <param name="httpClient">Configured HTTP client</param>
        /// <param name="settings">Connection settings</param>
        public WelrotraV2Client(HttpClient httpClient, WelrotraConnectionSettings settings)
            : this(httpClient, settings, false)
        {
        }

        /// <summary>
        /// Creates a new V2 client with basic authentication and owns the HttpClient (will dispose it).
        /// </summary>
        /// <param name="host">Prism Central host</param>
        /// <param name="username">Username</param>
        /// <param name="password">Password</param>
        /// <param name="sslMode">SSL mode</param>
        /// <returns>Configured client</returns>
        public static WelrotraV2Client CreateWithBasicAuth(
            string host,
            string username,
            string password,
            SslCertificateMode sslMode = SslCertificateMode.Validate)
        {
            // Settings are built here rather than passed in, so the returned client's Settings
            // carries the host, SSL mode and Basic credential type given to this call.
            var settings = new WelrotraConnectionSettings
            {
                Host = host,
                SslMode = sslMode,
                CredentialType = CredentialType.Basic
            };

            var credential = new BasicCredential(username, password);
            var httpClient = WelrotraClientFactory.Create(settings, credential, true);

            // Passing true hands the factory-created HttpClient to this client, so disposing the
            // client disposes it too.
            return new WelrotraV2Client(httpClient, settings, true);
        }

        /// <summary>
        /// Creates a new V2 client with API Key authentication and owns the HttpClient (will dispose it).
        /// </summary>
        /// <param name="host">Prism Central host</param>
        /// <param name="apiKey">API key</param>
        /// <param name="sslMode">SSL mode</param>
        /// <returns>Configured client</returns>
        public static WelrotraV2Client CreateWithApiKey(
            string host,
            string apiKey,
            SslCertificateMode sslMode = SslCertificateMode.Validate)
        {
            var settings = new WelrotraConnectionSettings
            {
                Host = host,
                SslMode = sslMode,
                CredentialType = CredentialType.ApiKey
            };

            var credential = new ApiKeyCredential(apiKey);
            var httpClient = WelrotraClientFactory.Create(settings, credential, false);

            // Same as the basic-auth path except for the credential and the factory's third
            // argument; the HttpClient is again owned by the returned client.
            return new WelrotraV2Client(httpClient, settings, true);
        }

        /// <summary>
        /// Tests the connection to Prism Central
        /// </summary>
        /// <returns>HTTP status code returned by the test request</returns>
        public async Task<System.Net.HttpStatusCode> TestConnectionAsync(
            CancellationToken cancellationToken = default)
        {
            // Only a thrown exception escapes; a non-success HTTP status is returned as a value,
            // not raised, so callers must check the returned code themselves.
            try
            {
                // Try to get cluster info as a connectivity test
                var response = await _httpClient.GetAsync(WelrotraV2Constants.GetV1Url("/cluster"), cancellationToken).ConfigureAwait(false);
                // Any 2xx marks the client connected; a 401, for example, returns Unauthorized and
                // sets IsConnected to false.
                if (response.IsSuccessStatusCode)
                {
                    IsConnected = true;
                    Log.Debug($"Connection test successful to {_settings.Host}");
                    return response.StatusCode;
                }

                IsConnected = false;
                Log.Warn($"Connection test failed with status {response.StatusCode}");
                return response.StatusCode;
            }
            catch (Exception ex)
            {
                Log.Error($"Connection test failed to {_settings.Host}: {ex.Message}");
                Log.Error("Exception details:", ex);
                // Rethrowing keeps the original stack; IsConnected is not touched on this path, so
                // it keeps whatever value an earlier test left.
                throw;
            }
        }
        

        /// <summary>
        /// Gets all virtual machines using API v1.
        /// </summary>
        /// <returns>Response containing all VMs</returns>
        public async Task<VmsResponse> GetVmsV1Async(
            int offset = 0,
            int count = WelrotraV2Constants.DefaultPageSize,
            CancellationToken cancellationToken = default)
        {
            // Paging goes in the query string, so offset 20 and count 10 give the v1 VM path
            // followed by ?offset=20&count=10.
            var endpoint = WelrotraV2Constants.GetV1Url("/vms")
                           + $"?offset={offset}"
                           + $"&count={count}";
            return await GetAsync<VmsResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        public async Task<VmsResponse> GetVmsV2Async(
            int offset = 0,
            int count = WelrotraV2Constants.DefaultPageSize,
            CancellationToken cancellationToken = default)
        {
            // Same offset/count paging as GetVmsV1Async but against the v2 path, with two extra
            // flags asking for disk and NIC configuration; both versions deserialize into
            // VmsResponse.
            var endpoint = WelrotraV2Constants.GetV2Url("/vms")
                           + $"?include_vm_disk_config=true&include_vm_nic_config=true" 
                           + $"&offset={offset}"
                           + $"&count={count}";
            return await GetAsync<VmsResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the virtual machines using API v3.
        /// </summary>
        /// <returns>Response containing the VMs from offset on, at most length of them</returns>
        public async Task<VmsV3Response> GetVmsV3Async(
            int offset = 0,
            int length = WelrotraV2Constants.DefaultPageSize,
            CancellationToken cancellationToken = default)
        {
            // A literal path, not built through GetV1Url or GetV2Url, so it is unaffected by
            // anything those helpers add.
            var endpoint = "/api/welrotra/v3/vms/list";
            // v3 listing is a POST whose JSON body carries kind "vm", offset and length.
            // SendPostAsync is called directly because PostAsync discards the body, and this call
            // needs the typed HandleResponse.
            var response = await SendPostAsync(endpoint, new { kind = "vm", offset, length }, cancellationToken).ConfigureAwait(false);
            return await HandleResponse<VmsV3Response>(response, endpoint).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all hosts using API v2.
        /// </summary>
        /// <returns>Response containing all hosts</returns>
        public async Task<HostsResponse> GetHostsAsync(
            CancellationToken cancellationToken = default)
        {
            var endpoint = WelrotraV2Constants.GetV2Url("/hosts");
            return await GetAsync<HostsResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all virtual disks using API v2.
        /// </summary>
        /// <returns>Response containing all virtual disks</returns>
        public async Task<VDisksResponse> GetVirtualDisksAsync(
            int page = 1, 
            int count = WelrotraV2Constants.DefaultPageSize,
            CancellationToken cancellationToken = default)
        {
            // Unlike the VM listings, this one pages by page number starting at 1, so page 2 with
            // count 50 yields ?page=2&count=50.
            var endpoint = WelrotraV2Constants.GetV2Url("/virtual_disks")
                           + $"?page={page}"
                           + $"&count={count}";
            return await GetAsync<VDisksResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all storage containers (datastores) using API v2.
        /// </summary>
        /// <returns>Response containing all storage containers</returns>
        public async Task<DatastoresResponse> GetDatastoresAsync(
            CancellationToken cancellationToken = default)
        {
            // Storage containers are read into DatastoresResponse, and no paging parameters are
            // sent.
            var endpoint = WelrotraV2Constants.GetV2Url("/storage_containers");
            return await GetAsync<DatastoresResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all clusters using API v2.
        /// </summary>
        /// <returns>Response containing all clusters</returns>
        public async Task<ClustersResponse> GetClustersAsync(
            CancellationToken cancellationToken = default)
        {
            var endpoint = WelrotraV2Constants.GetV2Url("/clusters");
            return await GetAsync<ClustersResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all snapshots using API v2.
        /// </summary>
        /// <returns>Response containing all snapshots</returns>
        public async Task<SnapshotsResponse> GetSnapshotsAsync(
            CancellationToken cancellationToken = default)
        {
            var endpoint = WelrotraV2Constants.GetV2Url("/snapshots");
            return await GetAsync<SnapshotsResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets high availability information using API v2.
        /// </summary>
        /// <returns>Response containing HA information</returns>
        public async Task<HaResponse> GetHaAsync(
            CancellationToken cancellationToken = default)
        {
            var endpoint = WelrotraV2Constants.GetV2Url("/ha");
            return await GetAsync<HaResponse>(endpoint, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Validates the UUID, translates the action to the API's transition name, then posts it to
        /// the VM's set_power_state endpoint. A null or empty UUID raises ArgumentNullException,
        /// and an unmapped action raises ArgumentException from GetWelrotraActionName; both happen
        /// before any request is sent.
        /// </summary>
        public async Task ExecuteVmActionAsync(
            string vmUuid,
            WelrotraAction action,
            CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(vmUuid))
                throw new ArgumentNullException(nameof(vmUuid));

            // Map WelrotraAction to actual Welrotra API action name
            var welrotraActionName = GetWelrotraActionName(action);

            // Serializes to a single transition field, so ShutdownGuest, for example, sends
            // transition ACPI_SHUTDOWN.
            var body = new { transition = welrotraActionName };

            var endpoint = WelrotraV2Constants.GetV2Url("/vms")
                           + $"/{vmUuid}/set_power_state";

            // PostAsync throws on a non-success status, so the log line below is reached only
            // after the server accepted the request.
            await PostAsync(endpoint, body, cancellationToken).ConfigureAwait(false);

            Log.Info($"Executed action {action} on VM {vmUuid}");
        }
        
        /// <summary>
        /// Each of the five wrappers below fixes one WelrotraAction and returns the task from
        /// ExecuteVmActionAsync without awaiting it.
        /// </summary>
        public Task PowerOnVmAsync(string vmUuid, CancellationToken cancellationToken = default)
        {
            return ExecuteVmActionAsync(vmUuid, WelrotraAction.PowerOnVm, cancellationToken);
        }

        public Task ForcePowerOffVmAsync(string vmUuid, CancellationToken cancellationToken = default)
        {
            return ExecuteVmActionAsync(vmUuid, WelrotraAction.ForcePowerOffVm, cancellationToken);
        }

        public Task ForceResetVmAsync(string vmUuid, CancellationToken cancellationToken = default)
        {
            return ExecuteVmActionAsync(vmUuid, WelrotraAction.ForceResetVm, cancellationToken);
        }

        public Task ShutdownGuestAsync(string vmUuid, CancellationToken cancellationToken = default)
        {
            return ExecuteVmActionAsync(vmUuid, WelrotraAction.ShutdownGuest, cancellationToken);
        }

        public Task RestartGuestAsync(string vmUuid, CancellationToken cancellationToken = default)
        {
            return ExecuteVmActionAsync(vmUuid, WelrotraAction.RestartGuest, cancellationToken);
        }

        // Helper method to map WelrotraAction to actual Welrotra API action names
        private static string GetWelrotraActionName(WelrotraAction action)
        {
            // Only these five actions have a transition name; any other WelrotraAction value
            // reaches the default branch, so adding an action to the enum also needs a case here.
            switch (action)
            {
                case WelrotraAction.PowerOnVm:
                    return "ON";

                case WelrotraAction.ForcePowerOffVm:
                    return "OFF"; // Hard power off

                case WelrotraAction.ForceResetVm:
                    return "RESET"; // Hard reset

                case WelrotraAction.ShutdownGuest:
                    return "ACPI_SHUTDOWN"; // Soft shutdown

                case WelrotraAction.RestartGuest:
                    return "ACPI_REBOOT"; // Soft reboot

                default:
                    throw new ArgumentException($"Unsupported VM action: {action}", nameof(action));
            }
        }

        /// <summary>
        /// Enter maintenance mode for a host. By default, powered-off VMs are not evacuated.
        /// </summary>
        public async Task EnterMaintenanceModeAsync(string hostUuid, bool evacuatePoweredOffVms = false, CancellationToken cancellationToken = default)
        {
            // An empty UUID is rejected as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(hostUuid))
            {
                throw new ArgumentNullException(nameof(hostUuid));
            }

            var endpoint = $"{WelrotraV2Constants.GetV2Url("/hosts")}/{hostUuid}/enter_maintenance_mode";

            // Migration transition and power-off behavior are fixed strings; only
            // evacuate_powered_off_vms follows the caller's argument. Property names go out
            // exactly as written because the anonymous object is serialized by Newtonsoft.
            var body = new
            {
                vm_migrate_transition = "LIVE_MIGRATE",
                vm_power_off_behavior = "BLOCK",
                evacuate_powered_off_vms = evacuatePoweredOffVms
            };

            await PostAsync(endpoint, body, cancellationToken).ConfigureAwait(false);

            Log.Info($"Host {hostUuid} entering maintenance mode");
        }

        /// <summary>
        /// Exit maintenance mode for a host.
        /// </summary>
        public async Task ExitMaintenanceModeAsync(string hostUuid, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(hostUuid))
            {
                throw new ArgumentNullException(nameof(hostUuid));
            }

            var endpoint = $"{WelrotraV2Constants.GetV2Url("/hosts")}/{hostUuid}/exit_maintenance_mode";

            // new { } serializes to {}, so the request still carries an empty JSON object with a
            // JSON content type.
            await PostAsync(endpoint, new { }, cancellationToken).ConfigureAwait(false);

            Log.Info($"Host {hostUuid} exiting maintenance mode");
        }

        // Internal GET implementation using BaseResponse
        private async Task<T> GetAsync<T>(
            string endpoint,
            CancellationToken cancellationToken = default) where T : class
        {
            Log.Debug($"GET {endpoint}");

            // The response goes straight to the typed HandleResponse, which either returns the
            // deserialized object or throws.
            var response = await _httpClient.GetAsync(endpoint, cancellationToken).ConfigureAwait(false);
            return await HandleResponse<T>(response, endpoint).ConfigureAwait(false);
        }

        private async Task PostAsync(
            string endpoint,
            object body,
            CancellationToken cancellationToken = default)
        {
            // Only the status matters here; on success the response body is never read.
            var response = await SendPostAsync(endpoint, body, cancellationToken).ConfigureAwait(false);

            await HandleResponse(response, endpoint).ConfigureAwait(false);
        }

        private Task<HttpResponseMessage> SendPostAsync(
            string endpoint,
            object body,
            CancellationToken cancellationToken)
        {
            Log.Debug($"POST {endpoint}");

            // The body is serialized with Newtonsoft defaults and sent as UTF-8 application/json.
            var content = new StringContent(
                JsonConvert.SerializeObject(body),
                Encoding.UTF8,
                "application/json");
            // The task is returned without awaiting, so exceptions from the send surface at the
            // caller's await.
            return _httpClient.PostAsync(endpoint, content, cancellationToken);
        }

        private async Task<T> HandleResponse<T>(HttpResponseMessage response, string endpoint) where T : class
        {
            // The body is read before the status check so the same text can feed the error log and
            // exception, or else the deserializer.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.Warn($"Request to {endpoint} failed with {response.StatusCode}: {content}");
                // The exception is thrown, not returned, so a failed call never produces a typed
                // result.
                throw WelrotraApiException.FromErrorJson(content, response.StatusCode, endpoint);
            }

            try
            {
                var result = JsonConvert.DeserializeObject<T>(content);
                // Only the first matching pattern runs; a result that is neither base type, or a
                // null result, passes through unchanged.
                switch (result)
                {
                    case BaseResponse baseResponse:
                        // Failures already threw above, so only 2xx codes reach MapHttpStatusCode
                        // from here, and StatusCode ends up OK, Created or GeneralError.
                        baseResponse.StatusCode = MapHttpStatusCode(response.StatusCode);
                        break;
                    case BaseResponseV1 baseResponseV1:
                        baseResponseV1.StatusCode = MapHttpStatusCode(response.StatusCode);
                        break;
                }
                return result;
            }
            catch (JsonException ex)
            {
                Log.Error($"Failed to deserialize response from {endpoint}: {ex.Message}");
                Log.Error("Exception details:", ex);
                // Only JsonException is wrapped in WelrotraException; other exceptions propagate
                // as they are.
                throw new WelrotraException($"Failed to parse API response: {ex.Message}", ex);
            }
        }

        private async Task HandleResponse(HttpResponseMessage response, string endpoint)
        {
            if (!response.IsSuccessStatusCode)
            {
                // The body is read only on failure, for the log and the exception.
                var errorContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Log.Warn($"Request to {endpoint} failed with {response.StatusCode}: {errorContent}");
                throw WelrotraApiException.FromErrorJson(errorContent, response.StatusCode, endpoint);
            }
        }

        /// <summary>
        /// Collapses HTTP codes into the library's StatusCode: 202 Accepted and 204 NoContent both
        /// become OK, and anything unlisted, such as 206 PartialContent or 409 Conflict, becomes
        /// GeneralError.
        /// </summary>
        private static StatusCode MapHttpStatusCode(HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.OK:
                    return StatusCode.OK;
                case HttpStatusCode.Created:
                    return StatusCode.Created;
                case HttpStatusCode.Accepted:
                    return StatusCode.OK;
                case HttpStatusCode.NoContent:
                    return StatusCode.OK;
                case HttpStatusCode.BadRequest:
                    return StatusCode.BadRequest;
                case HttpStatusCode.Unauthorized:
                    return StatusCode.Unauthorized;
                case HttpStatusCode.Forbidden:
                    return StatusCode.Forbidden;
                case HttpStatusCode.NotFound:
                    return StatusCode.NotFound;
                case HttpStatusCode.InternalServerError:
                    return StatusCode.InternalServerError;
                case HttpStatusCode.ServiceUnavailable:
                    return StatusCode.ServiceUnavailable;
                default:
                    return StatusCode.GeneralError;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer is declared here, so SuppressFinalize matters only for a derived class
            // that adds one.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            // A client built around a caller's HttpClient leaves it open, while the factory-built
            // clients close theirs.
            if (disposing && _ownsHttpClient)
            {
                _httpClient?.Dispose();
            }

            // Set even when nothing was disposed, so a second call is a no-op in both ownership
            // modes.
            _disposed = true;
        }
    }
}
