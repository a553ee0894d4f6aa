namespace Welrotra.API.V4.Client
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using log4net;

    using Newtonsoft.Json;

    using Welrotra.API.Exceptions;
    using Welrotra.API.Settings;
    using Welrotra.API.V4.Models.Entities;
    using Welrotra.API.V4.Models.Responses;
    using Welrotra.API.V4.Models.Stats;
    using Welrotra.Types.Enum;

    /// <summary>
    /// Main V4 API client for Welrotra Prism Central.
    /// Provides access to the Welrotra V4 REST APIs.
    /// </summary>
    /// <example>
    /// <code>
    /// var settings = new WelrotraConnectionSettings
    /// {
    ///     Host = "prismcentral.example.com",
    ///     CredentialType = CredentialType.Basic
    /// };
    ///
    /// var httpClient = WelrotraClientFactory.Create(
    ///     settings,
    ///     new BasicCredential("admin", "password")
    /// );
    ///
    /// using var client = new WelrotraV4Client(httpClient, settings);
    ///
    /// // List all VMs
    /// var vms = await client.GetVmsAsync();
    /// foreach (var vm in vms.Data)
    /// {
    ///     Console.WriteLine($"VM: {vm.Name}, State: {vm.PowerState}");
    /// }
    /// </code>
    /// </example>
    public class WelrotraV4Client : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger("WelrotraV4Client");

        private readonly HttpClient _httpClient;
        private readonly bool _ownsHttpClient;
        private readonly VersionDetector _versionDetector;
        private bool _disposed;
        private readonly WelrotraConnectionSettings _settings;
        private bool _isConnected;
        private ApiVersion _detectedVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraV4Client"/> class.
        /// </summary>
        /// <param name="httpClient">Configured HttpClient with authentication.</param>
        /// <param name="settings">Connection settings.</param>
        /// <param name="ownsHttpClient">Whether this client owns the HttpClient and should dispose it.</param>
        private WelrotraV4Client(
            HttpClient httpClient,
            WelrotraConnectionSettings settings,
            bool ownsHttpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _ownsHttpClient = ownsHttpClient;
            // The detector uses the same HttpClient, so disposing an owned client also affects
            // detection.
            _versionDetector = new VersionDetector(httpClient);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraV4Client"/> class.
        /// The HttpClient must be provided and will not be disposed by this client.
        /// </summary>
        /// <param name="httpClient">Configured HttpClient with authentication.</param>
        /// <param name="settings">Connection settings.</param>
        public WelrotraV4Client(HttpClient httpClient, WelrotraConnectionSettings settings)
            : this(httpClient, settings, false)
        {
        }

        /// <summary>
        /// Creates a new V4 client with basic authentication.
        /// The client owns the HttpClient and will dispose it when the client is disposed.
        /// </summary>
        /// <param name="host">Prism Central hostname or IP.</param>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        /// <param name="sslMode">SSL certificate handling mode.</param>
        /// <returns>Configured client with owned HttpClient.</returns>
        public static WelrotraV4Client CreateWithBasicAuth(
            string host,
            string username,
            string password,
            SslCertificateMode sslMode = SslCertificateMode.Validate)
        {
            var settings = new WelrotraConnectionSettings
            {
                Host = host,
                SslMode = sslMode,
                CredentialType = CredentialType.Basic
            };

            var httpClient = WelrotraClientFactory.Create(
                settings,
                new Credentials.BasicCredential(username, password),
                ownsHttpClient: true);

            // Passing true makes Dispose release the HttpClient created just above.
            return new WelrotraV4Client(httpClient, settings, true);
        }

        /// <summary>
        /// Creates a new V4 client with API key authentication.
        /// </summary>
        /// <param name="host">Prism Central hostname or IP.</param>
        /// <param name="apiKey">API key.</param>
        /// <param name="sslMode">SSL certificate handling mode.</param>
        /// <returns>Configured client with owned HttpClient.</returns>
        public static WelrotraV4Client CreateWithApiKey(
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

            var httpClient = WelrotraClientFactory.Create(
                settings,
                new Credentials.ApiKeyCredential(apiKey),
                ownsHttpClient: false);

            return new WelrotraV4Client(httpClient, settings, true);
        }

        #region Properties

        /// <summary>
        /// Gets the current connection settings.
        /// </summary>
        public WelrotraConnectionSettings Settings => _settings;

        /// <summary>
        /// Gets whether the client has been connected successfully.
        /// </summary>
        public bool IsConnected
        {
            // Only DetectAndConnectAsync and TestConnectionAsync change this value.
            get => _isConnected;
            private set => _isConnected = value;
        }

        /// <summary>
        /// Gets the detected API version.
        /// </summary>
        public ApiVersion DetectedVersion
        {
            // This holds the default enum value until detection or a successful connection test
            // sets it.
            get => _detectedVersion;
            private set => _detectedVersion = value;
        }

        /// <summary>
        /// Gets the underlying HttpClient for advanced operations.
        /// </summary>
        public HttpClient HttpClient => _httpClient;

        #endregion

        #region Public Methods

        /// <summary>
        /// Tests the connection and detects supported API versions.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The detected API version.</returns>
        public async Task<ApiVersion> DetectAndConnectAsync(
            CancellationToken cancellationToken = default)
        {
            // Each call overwrites the version found by any earlier detection or connection test.
            DetectedVersion = await _versionDetector.DetectVersionAsync(cancellationToken)
                .ConfigureAwait(false);

            if (DetectedVersion != ApiVersion.V4)
            {
                Log.Warn("V4 API not available. Use WelrotraV2Client for this endpoint.");
            }

            // IsConnected becomes true whenever detection returns, even when the version is not
            // V4. In that case only a warning is logged.
            IsConnected = true;
            return DetectedVersion;
        }

        /// <summary>
        /// Tests the connection to the Prism Central server.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The HTTP status code returned by the server.</returns>
        public async Task<HttpStatusCode> TestConnectionAsync(CancellationToken cancellationToken = default)
        {
            // Exceptions, including cancellation, are logged and rethrown with their stack kept.
            // IsConnected and DetectedVersion then keep their previous values.
            try
            {
                // Try to get the cluster info as a simple test
                var response = await _httpClient.GetAsync(
                    WelrotraV4Constants.GetClusterMgmtUrl("/config/clusters") + "?$limit=1",
                    cancellationToken).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    IsConnected = true;
                    DetectedVersion = ApiVersion.V4;
                    Log.DebugFormat("V4 connection test successful to {0}", Settings.Host);
                }
                else
                {
                    // A failed status clears IsConnected but leaves DetectedVersion untouched. The
                    // status code is returned rather than thrown.
                    IsConnected = false;
                    Log.WarnFormat("V4 connection test failed with status {0}", response.StatusCode);
                }
                return response.StatusCode;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("V4 connection test failed to {0}: {1}", Settings.Host, ex.Message);
                Log.Error("Exception details:", ex);
                throw;
            }
        }

        #endregion

        #region VM Methods

        /// <summary>
        /// These fields are requested whenever the caller passes null for selectFields.
        /// </summary>
        private static readonly string[] DefaultVmStatsFields = new[]
        {
            "hypervisorCpuUsagePpm",
            "hypervisorCpuReadyTimePpm",
            "hypervisorMemoryUsagePpm",
            "controllerReadIoBandwidthKbps",
            "controllerWriteIoBandwidthKbps",
            "controllerAvgIoLatencyMicros"
        };

        /// <summary>
        /// Lists all VMs in the cluster.
        /// </summary>
        /// <param name="limit">Maximum number of VMs to return.</param>
        /// <param name="skip">Number of VMs to skip for pagination.</param>
        /// <param name="filter">OData filter expression.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>List of VMs.</returns>
        public async Task<ListResponseV4<VirtualMachine>> GetVmsAsync(
            int limit = WelrotraV4Constants.DefaultPageSize,
            int skip = 0,
            string filter = null,
            CancellationToken cancellationToken = default)
        {
            var url = BuildUrl(
                WelrotraV4Constants.GetVmmUrl("/ahv/config/vms"),
                limit,
                skip,
                filter);

            return await GetAsync<ListResponseV4<VirtualMachine>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a specific VM by external ID.
        /// </summary>
        /// <param name="extId">VM UUID.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>VM details.</returns>
        public async Task<SingleResponseV4<VirtualMachine>> GetVmAsync(
            string extId,
            CancellationToken cancellationToken = default)
        {
            var url = $"{WelrotraV4Constants.GetVmmUrl("/ahv/config/vms")}/{extId}";
            return await GetAsync<SingleResponseV4<VirtualMachine>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets VM statistics.
        /// </summary>
        /// <param name="startTime">Start time for stats.</param>
        /// <param name="endTime">End time for stats.</param>
        /// <param name="samplingIntervalSeconds">Sampling interval.</param>
        /// <param name="statType">Type of statistics (AVG, MIN, MAX).</param>
        /// <param name="selectFields">Fields to include.</param>
        /// <param name="limit">Maximum number of results.</param>
        /// <param name="skip">Number of results to skip for pagination.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>VM statistics.</returns>
        public async Task<ListResponseV4<VmStats>> GetVmStatsAsync(
            DateTime startTime,
            DateTime endTime,
            int? samplingIntervalSeconds = null,
            string statType = "AVG",
            string[] selectFields = null,
            int limit = WelrotraV4Constants.MaxPageSize,
            int skip = 0,
            CancellationToken cancellationToken = default)
        {
            var url = BuildStatsUrl(
                WelrotraV4Constants.GetVmmUrl("/ahv/stats/vms"),
                startTime,
                endTime,
                samplingIntervalSeconds,
                statType,
                selectFields ?? DefaultVmStatsFields,
                limit,
                skip);

            return await GetAsync<ListResponseV4<VmStats>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion

        #region Host Methods

        /// <summary>
        /// Lists all hosts in the cluster.
        /// </summary>
        public async Task<ListResponseV4<Host>> GetHostsAsync(
            int limit = WelrotraV4Constants.DefaultPageSize,
            int skip = 0,
            string filter = null,
            CancellationToken cancellationToken = default)
        {
            var url = BuildUrl(
                WelrotraV4Constants.GetClusterMgmtUrl("/config/hosts"),
                limit,
                skip,
                filter);

            return await GetAsync<ListResponseV4<Host>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a specific host by external ID.
        /// </summary>
        /// <param name="extId">Host UUID.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Host details.</returns>
        public async Task<SingleResponseV4<Host>> GetHostAsync(
            string extId,
            CancellationToken cancellationToken = default)
        {
            var url = $"{WelrotraV4Constants.GetClusterMgmtUrl("/config/hosts")}/{extId}";
            return await GetAsync<SingleResponseV4<Host>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion

        #region Cluster Methods

        /// <summary>
        /// Lists all clusters.
        /// </summary>
        public async Task<ListResponseV4<Cluster>> GetClustersAsync(
            int limit = WelrotraV4Constants.DefaultPageSize,
            int skip = 0,
            string filter = null,
            CancellationToken cancellationToken = default)
        {
            var url = BuildUrl(
                WelrotraV4Constants.GetClusterMgmtUrl("/config/clusters"),
                limit,
                skip,
                filter);

            return await GetAsync<ListResponseV4<Cluster>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Gets a specific cluster by external ID.
        /// </summary>
        /// <param name="extId">Cluster UUID.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Cluster details.</returns>
        public async Task<SingleResponseV4<Cluster>> GetClusterAsync(
            string extId,
            CancellationToken cancellationToken = default)
        {
            var url = $"{WelrotraV4Constants.GetClusterMgmtUrl("/config/clusters")}/{extId}";
            return await GetAsync<SingleResponseV4<Cluster>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion

        #region Storage Methods

        /// <summary>
        /// Lists storage containers (datastores).
        /// </summary>
        public async Task<ListResponseV4<Datastore>> GetStorageContainersAsync(
            int limit = WelrotraV4Constants.DefaultPageSize,
            int skip = 0,
            string filter = null,
            CancellationToken cancellationToken = default)
        {
            var url = BuildUrl(
                WelrotraV4Constants.GetStorageUrl("/config/storage-containers"),
                limit,
                skip,
                filter);

            return await GetAsync<ListResponseV4<Datastore>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion

        #region Data Protection Methods

        /// <summary>
        /// Lists VM recovery points (snapshots).
        /// </summary>
        public async Task<ListResponseV4<Snapshot>> GetVmRecoveryPointsAsync(
            int limit = WelrotraV4Constants.DefaultPageSize,
            int skip = 0,
            string filter = null,
            CancellationToken cancellationToken = default)
        {
            var url = BuildUrl(
                WelrotraV4Constants.GetDataProtectionUrl("/config/vm-recovery-points"),
                limit,
                skip,
                filter);

            return await GetAsync<ListResponseV4<Snapshot>>(url, cancellationToken)
                .ConfigureAwait(false);
        }

        #endregion

        #region Helper Methods

        private async Task<T> GetAsync<T>(
            string url,
            CancellationToken cancellationToken)
            where T : class
        {
            // The full URL is logged, including any filter values.
            Log.DebugFormat("GET {0}", url);

            var response = await _httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false);

            return await ProcessResponseAsync<T>(response, url).ConfigureAwait(false);
        }

        /// <summary>
        /// $limit is always emitted, even for zero or negative values. Skip appears only when
        /// positive, and the filter only when non-empty. For example, limit 50, skip 100 and filter
        /// "name eq 'a'" give "?$limit=50&amp;$skip=100&amp;$filter=name%20eq%20%27a%27".
        /// </summary>
        private static string BuildUrl(string baseUrl, int limit, int skip, string filter)
        {
            var url = new StringBuilder(baseUrl);
            // The '?' is safe to add unconditionally because $limit always follows it.
            url.Append('?');
            url.Append($"$limit={limit}");

            if (skip > 0)
            {
                url.Append($"&$skip={skip}");
            }

            if (!string.IsNullOrEmpty(filter))
            {
                // Only the value is escaped. The "$filter=" name is written literally.
                url.Append($"&$filter={Uri.EscapeDataString(filter)}");
            }

            return url.ToString();
        }

        private static string BuildStatsUrl(
            string baseUrl,
            DateTime startTime,
            DateTime endTime,
            int? samplingIntervalSeconds,
            string statType,
            string[] selectFields,
            int limit,
            int skip)
        {
            var url = new StringBuilder(baseUrl);
            url.Append('?');
            url.Append($"$limit={limit}");

            if (skip > 0)
            {
                url.Append($"&$skip={skip}");
            }

            // The "o" round-trip format depends on DateTime.Kind. Utc ends in "Z", Local ends in
            // an offset, and Unspecified has no zone suffix. The colons are escaped as %3A.
            url.Append($"&$startTime={Uri.EscapeDataString(startTime.ToString("o"))}");
            url.Append($"&$endTime={Uri.EscapeDataString(endTime.ToString("o"))}");

            // The interval is omitted when null, and the server then chooses the sampling.
            if (samplingIntervalSeconds.HasValue)
            {
                url.Append($"&$samplingInterval={samplingIntervalSeconds.Value}");
            }

            // A null or empty statType omits the parameter instead of sending "AVG".
            if (!string.IsNullOrEmpty(statType))
            {
                url.Append($"&$statType={Uri.EscapeDataString(statType)}");
            }

            // Null or empty arrays omit $select entirely. GetVmStatsAsync replaces null with the
            // default fields, so a caller must pass an empty array to omit the parameter.
            if (selectFields != null && selectFields.Length > 0)
            {
                // The names are joined before escaping, so the commas are escaped too. For
                // example, {"a","b"} becomes "$select=a%2Cb".
                url.Append($"&$select={Uri.EscapeDataString(string.Join(",", selectFields))}");
            }

            return url.ToString();
        }

        private async Task<T> ProcessResponseAsync<T>(
            HttpResponseMessage response,
            string requestUrl)
            where T : class
        {
            // The body is read before the status check so that a failed request can log it and
            // build the API exception from its error JSON.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                Log.WarnFormat("Request to {0} failed with {1}: {2}",
                    requestUrl, response.StatusCode, content);
                throw WelrotraApiException.FromErrorJson(content, response.StatusCode, requestUrl);
            }

            try
            {
                // A body of JSON "null" yields null. None of the type tests below match, so null
                // is returned to the caller without an exception.
                var result = JsonConvert.DeserializeObject<T>(content);

                // Set status code in response
                if (result is ListResponseV4<VirtualMachine> vmList)
                {
                    vmList.StatusCode = MapStatusCode(response.StatusCode);
                }
                else if (result is ListResponseV4<Host> hostList)
                {
                    hostList.StatusCode = MapStatusCode(response.StatusCode);
                }
                else if (result is ListResponseV4<Cluster> clusterList)
                {
                    clusterList.StatusCode = MapStatusCode(response.StatusCode);
                }
                else if (result is ListResponseV4<Datastore> dsList)
                {
                    dsList.StatusCode = MapStatusCode(response.StatusCode);
                }
                else if (result is ListResponseV4<Snapshot> snapList)
                {
                    snapList.StatusCode = MapStatusCode(response.StatusCode);
                }

                return result;
            }
            catch (JsonException ex)
            {
                Log.ErrorFormat("Failed to deserialize V4 response from {0}: {1}", requestUrl, ex.Message);
                Log.Error("Exception details:", ex);
                throw new WelrotraException($"Failed to parse V4 API response: {ex.Message}", ex);
            }
        }

        private static Types.Enum.StatusCode MapStatusCode(HttpStatusCode code)
        {
            // Only success responses reach this mapping, because failures throw earlier. Accepted
            // and NoContent collapse to OK, and any other 2xx code, for example 206
            // PartialContent, becomes GeneralError.
            return code switch
            {
                HttpStatusCode.OK => Types.Enum.StatusCode.OK,
                HttpStatusCode.Created => Types.Enum.StatusCode.Created,
                HttpStatusCode.Accepted => Types.Enum.StatusCode.OK,
                HttpStatusCode.NoContent => Types.Enum.StatusCode.OK,
                HttpStatusCode.BadRequest => Types.Enum.StatusCode.BadRequest,
                HttpStatusCode.Unauthorized => Types.Enum.StatusCode.Unauthorized,
                HttpStatusCode.Forbidden => Types.Enum.StatusCode.Forbidden,
                HttpStatusCode.NotFound => Types.Enum.StatusCode.NotFound,
                HttpStatusCode.InternalServerError => Types.Enum.StatusCode.InternalServerError,
                HttpStatusCode.ServiceUnavailable => Types.Enum.StatusCode.ServiceUnavailable,
                _ => Types.Enum.StatusCode.GeneralError
            };
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Disposes the client and optionally the HttpClient if owned.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This lets a derived class that adds a finalizer skip it after explicit disposal.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the client and optionally the HttpClient if owned.
        /// </summary>
        /// <param name="disposing">Whether to dispose managed resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here, so an owned HttpClient is disposed at most once.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // An HttpClient supplied through the public constructor is never disposed here.
                if (_ownsHttpClient)
                {
                    _httpClient?.Dispose();
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
