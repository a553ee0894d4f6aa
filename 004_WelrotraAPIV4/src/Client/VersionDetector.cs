using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Enum;
using log4net;

namespace Welrotra.API.V4.Client;

/// <summary>
/// Detects the available Welrotra API version.
/// </summary>
public class VersionDetector
{
    private readonly HttpClient _httpClient;
    private static readonly ILog _log = LogManager.GetLogger("VersionDetector");

    /// <summary>
    /// Initializes a new instance of the VersionDetector class.
    /// </summary>
    public VersionDetector(HttpClient httpClient)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
    }

    /// <summary>
    /// Detects the highest supported API version.
    /// </summary>
    public async Task<ApiVersion> DetectVersionAsync(CancellationToken cancellationToken = default)
    {
        // First, try to check if V4 is available by querying the capabilities endpoint
        try
        {
            // Probes V4 with a one-row cluster list; the relative URL only resolves when the
            // HttpClient has a BaseAddress set.
            using var v4CapabilityCheck = await _httpClient.GetAsync(
                $"{WelrotraV4Constants.GetClusterMgmtUrl(WelrotraV4Constants.ClusterMgmtEndpoints.Clusters)}?$limit=1",
                cancellationToken).ConfigureAwait(false);

            // Any non-success status, including 401 or 403 from bad credentials, is treated the
            // same as V4 being absent.
            if (v4CapabilityCheck.IsSuccessStatusCode)
            {
                _log.Info("V4 API detected and available");
                return ApiVersion.V4;
            }
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Network errors and timeouts are swallowed here; a cancelled call throws.
            _log.Debug("V4 API not available", ex);
        }

        // Fall back to V2
        _log.Info("V4 API not available, defaulting to V2");
        // Reached on every failure path; V2 is never probed, so this result does not prove V2 is
        // reachable.
        return ApiVersion.V2;
    }

    /// <summary>
    /// Detects API version with additional details.
    /// </summary>
    public async Task<VersionDetectionResult> DetectVersionDetailedAsync(CancellationToken cancellationToken = default)
    {
        // Runs the same probe as DetectVersionAsync, so one HTTP request per call.
        var version = await DetectVersionAsync(cancellationToken).ConfigureAwait(false);
        
        // PrismCentralVersion and AosVersion are never filled in here and stay null.
        var result = new VersionDetectionResult
        {
            DetectedVersion = version,
            IsV4Supported = version == ApiVersion.V4
        };

        if (version == ApiVersion.V4)
        {
            result.Message = "V4 API is available and supported";
        }
        else
        {
            result.Message = "V4 API not available. Using V2 API. V4 requires Prism Central pc.2024.3+ and AOS 7.0+";
        }

        return result;
    }

    /// <summary>
    /// Validates that the authentication method works for the detected version.
    /// </summary>
    public async Task<bool> ValidateAuthenticationAsync(ApiVersion preferredVersion, CancellationToken cancellationToken = default)
    {
        try
        {
            // Try to make a simple authenticated call appropriate for the version
            string testEndpoint;
            // Any version other than v4 uses the v1 cluster endpoint as its test.
            if (preferredVersion == ApiVersion.V4)
            {
                // V4 test - get cluster info
                testEndpoint = WelrotraV4Constants.GetClusterMgmtUrl(WelrotraV4Constants.ClusterMgmtEndpoints.Clusters) + "?$limit=1";
            }
            else
            {
                // V2 test - get cluster info from the v1 endpoint
                testEndpoint = "/PrismGateway/services/rest/v1/cluster";
            }

            using var response = await _httpClient.GetAsync(testEndpoint, cancellationToken).ConfigureAwait(false);
            // Only reports success status; a redirect or error body with a 2xx code counts as
            // valid.
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // Exceptions other than cancellation are logged and reported as false instead of
            // propagating.
            _log.Warn("Authentication validation failed", ex);
            return false;
        }
    }
}

/// <summary>
/// Result of version detection.
/// </summary>
public class VersionDetectionResult
{
    /// <summary>
    /// Gets or sets the detected API version.
    /// </summary>
    public ApiVersion DetectedVersion { get; set; }

    /// <summary>
    /// Gets or sets whether V4 is supported.
    /// </summary>
    public bool IsV4Supported { get; set; }

    /// <summary>
    /// Gets or sets an informational message.
    /// </summary>
    public string? Message { get; set; }

    /// <summary>
    /// Gets or sets the Prism Central version (if available).
    /// </summary>
    public string? PrismCentralVersion { get; set; }

    /// <summary>
    /// Gets or sets the AOS version (if available).
    /// </summary>
    public string? AosVersion { get; set; }
}
