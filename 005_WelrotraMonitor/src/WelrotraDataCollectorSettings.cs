using System;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;

namespace Welrotra.Monitor
{
    /// <summary>
    /// Settings for configuring a Welrotra data collector.
    /// </summary>
    public class WelrotraDataCollectorSettings
    {
        // Default values
        public const int DefaultIntervalSeconds = 20;
        public const int MinIntervalSeconds = 5;
        public const int MaxIntervalSeconds = 3600;

        /// <summary>
        /// Creates new collector settings for the specified Prism Central host.
        /// </summary>
        public WelrotraDataCollectorSettings(string host)
        {
            // Whitespace-only hosts are rejected as well as null or empty ones, and Host has no
            // setter, so a constructed instance always has a non-blank Host.
            if (string.IsNullOrWhiteSpace(host))
                throw new ArgumentNullException(nameof(host));

            Host = host;
            // Only the interval and SSL mode are set here; the other defaults come from the
            // property initializers.
            CollectionIntervalSeconds = DefaultIntervalSeconds;
            SslMode = SslCertificateMode.TrustAll;
        }

        /// <summary>
        /// Prism Central host (IP or FQDN).
        /// </summary>
        public string Host { get; }

        /// <summary>
        /// Username for authentication. Required for basic auth.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password for authentication. Required for basic auth.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// API key for authentication. Alternative to username/password.
        /// </summary>
        public string ApiKey { get; set; }

        /// <summary>
        /// SSL certificate validation mode.
        /// Default: TrustAll.
        /// </summary>
        public SslCertificateMode SslMode { get; set; }

        /// <summary>
        /// Expected certificate fingerprint (SHA256) for pinned mode.
        /// </summary>
        public string SslFingerprint { get; set; }

        /// <summary>
        /// Collection interval in seconds (5-3600).
        /// Default: 20 seconds.
        /// </summary>
        public int CollectionIntervalSeconds { get; set; }

        /// <summary>
        /// Whether to collect virtual machine data.
        /// Default: true.
        /// </summary>
        public bool CollectVirtualMachines { get; set; } = true;

        /// <summary>
        /// Whether to collect host data.
        /// Default: true.
        /// </summary>
        public bool CollectHosts { get; set; } = true;

        /// <summary>
        /// Whether to collect VDisk data.
        /// Default: true.
        /// </summary>
        public bool CollectVDisks { get; set; } = true;

        /// <summary>
        /// Whether to collect datastore data.
        /// Default: true.
        /// </summary>
        public bool CollectDatastores { get; set; } = true;

        /// <summary>
        /// Whether to collect cluster data.
        /// Default: true.
        /// </summary>
        public bool CollectClusters { get; set; } = true;

        /// <summary>
        /// Whether to collect snapshot data.
        /// Default: true.
        /// </summary>
        public bool CollectSnapshots { get; set; } = true;

        /// <summary>
        /// Whether to filter out CVM (Controller VM) VMs.
        /// Default: false.
        /// </summary>
        public bool FilterByCvm { get; set; }

        /// <summary>
        /// Preferred API version for v4 vs v2.
        /// </summary>
        public ApiVersionPreference PreferredApiVersion { get; set; }

        /// <summary>
        /// Maximum concurrent API requests.
        /// Default: 5.
        /// </summary>
        public int MaxConcurrentRequests { get; set; } = 5;

        /// <summary>
        /// Whether to enable delta collection (only send changes).
        /// Default: false.
        /// </summary>
        public bool EnableDeltaCollection { get; set; }

        /// <summary>
        /// Interval in seconds for full refresh (when delta is enabled).
        /// Default: 600 (10 minutes).
        /// </summary>
        public int FullRefreshIntervalSeconds { get; set; } = 600;

        /// <summary>
        /// Gets the collection interval as a TimeSpan.
        /// </summary>
        public TimeSpan CollectionInterval
        {
            get
            {
                // Out-of-range values are clamped, not rejected. For example, 2 becomes 5 seconds
                // and 7200 becomes 3600 seconds. CollectionIntervalSeconds itself keeps the raw
                // value.
                var seconds = CollectionIntervalSeconds;
                if (seconds < MinIntervalSeconds) seconds = MinIntervalSeconds;
                if (seconds > MaxIntervalSeconds) seconds = MaxIntervalSeconds;
                return TimeSpan.FromSeconds(seconds);
            }
        }

        /// <summary>
        /// Gets whether basic authentication is configured.
        /// </summary>
        public bool UseBasicAuth => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);

        /// <summary>
        /// Gets whether API key authentication is configured.
        /// </summary>
        public bool UseApiKey => !string.IsNullOrEmpty(ApiKey);

        /// <summary>
        /// Validates the settings.
        /// </summary>
        /// <returns>True if settings are valid.</returns>
        public bool Validate()
        {
            if (string.IsNullOrWhiteSpace(Host))
                return false;

            // Either credential kind is enough, and having both also passes. A Username without a
            // Password does not count as basic auth.
            if (!UseBasicAuth && !UseApiKey)
                return false;

            return true;
        }

        /// <summary>
        /// Throws an exception if settings are invalid.
        /// </summary>
        public void ValidateOrThrow()
        {
            if (string.IsNullOrWhiteSpace(Host))
                throw new InvalidOperationException("Host is required.");

            // Applies the same two rules as Validate, but reports which one failed. Keep the two
            // methods in step.
            if (!UseBasicAuth && !UseApiKey)
                throw new InvalidOperationException("Either basic authentication (Username/Password) or API key is required.");
        }
    }
}
