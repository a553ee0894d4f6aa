namespace Welrotra.API.V4.Client;

/// <summary>
/// Constants for Welrotra V4 API.
/// </summary>
public static class WelrotraV4Constants
{
    /// <summary>
    /// API namespaces.
    /// </summary>
    public static class Namespaces
    {
        public const string Vmm = "vmm";
        public const string ClusterMgmt = "clustermgmt";
        public const string Storage = "storage";
        public const string AiOps = "aiops";
        public const string DataProtection = "dataprotection";
    }

    /// <summary>
    /// API version for namespace-based services.
    /// </summary>
    public const string ApiVersion = "v4.0";

    /// <summary>
    /// API version for Storage API.
    /// </summary>
    public const string StorageApiVersion = "v4.0.a3";

    /// <summary>
    /// API endpoint prefix.
    /// </summary>
    public const string ApiPrefix = "/api";

    /// <summary>
    /// Gets the full API URL for a namespace-based endpoint.
    /// </summary>
    public static string GetV4Url(string @namespace, string endpoint)
    {
        // The endpoint is appended as is, so it must start with "/"; for example GetV4Url("vmm",
        // "/images") gives "/api/vmm/v4.0/images". An empty endpoint yields the bare versioned
        // root.
        return $"{ApiPrefix}/{@namespace}/{ApiVersion}{endpoint}";
    }

    /// <summary>
    /// Gets the VMM API URL.
    /// </summary>
    public static string GetVmmUrl(string endpoint)
    {
        return GetV4Url(Namespaces.Vmm, endpoint);
    }

    /// <summary>
    /// Gets the Cluster Management API URL.
    /// </summary>
    public static string GetClusterMgmtUrl(string endpoint)
    {
        return GetV4Url(Namespaces.ClusterMgmt, endpoint);
    }

    /// <summary>
    /// Gets the Storage API URL.
    /// </summary>
    public static string GetStorageUrl(string endpoint)
    {
        // Storage uses its own version string instead of ApiVersion, so this does not go through
        // GetV4Url; "/config/volume-groups" becomes "/api/storage/v4.0.a3/config/volume-groups".
        return $"{ApiPrefix}/storage/{StorageApiVersion}{endpoint}";
    }

    /// <summary>
    /// Gets the Data Protection API URL.
    /// </summary>
    public static string GetDataProtectionUrl(string endpoint)
    {
        return GetV4Url(Namespaces.DataProtection, endpoint);
    }

    /// <summary>
    /// Gets the AIOps API URL.
    /// </summary>
    public static string GetAiOpsUrl(string endpoint)
    {
        return GetV4Url(Namespaces.AiOps, endpoint);
    }

    /// <summary>
    /// AIOps endpoints.
    /// </summary>
    public static class AiOpsEndpoints
    {
        public const string StatsSources = "/stats/sources";
        public const string EntityStats = "/stats/entities";
    }

    /// <summary>
    /// VMM endpoints.
    /// </summary>
    public static class VmmEndpoints
    {
        /// <summary>
        /// Each endpoint value begins with "/" because the URL helpers concatenate it directly
        /// after the version segment.
        /// </summary>
        public const string Vms = "/ahv/config/vms";
        public const string VmStats = "/ahv/stats/vms";
        public const string Images = "/images";
    }

    /// <summary>
    /// Cluster Management endpoints.
    /// </summary>
    public static class ClusterMgmtEndpoints
    {
        public const string Clusters = "/config/clusters";
        public const string Hosts = "/config/hosts";
        public const string ClusterStats = "/stats/clusters";
        public const string HostStats = "/stats/hosts";
    }

    /// <summary>
    /// Storage endpoints.
    /// </summary>
    public static class StorageEndpoints
    {
        public const string StorageContainers = "/config/storage-containers";
        public const string VolumeGroups = "/config/volume-groups";
    }

    /// <summary>
    /// Data Protection endpoints.
    /// </summary>
    public static class DataProtectionEndpoints
    {
        public const string VmRecoveryPoints = "/config/vm-recovery-points";
    }

    /// <summary>
    /// Headers.
    /// </summary>
    public static class Headers
    {
        public const string IfMatch = "If-Match";
        /// <summary>
        /// Request id header sent under the service's own name rather than a standard HTTP header.
        /// </summary>
        public const string RequestId = "NTNX-Request-Id";
        public const string ETag = "ETag";
    }

    /// <summary>
    /// Pagination defaults.
    /// </summary>
    public const int DefaultPageSize = 50;
    /// <summary>
    /// Upper bound for page size values; DefaultPageSize must stay at or below it.
    /// </summary>
    public const int MaxPageSize = 100;

    /// <summary>
    /// Query parameters.
    /// </summary>
    public static class QueryParams
    {
        /// <summary>
        /// The parameter names include the leading "$", so callers append them verbatim as query
        /// keys.
        /// </summary>
        public const string Filter = "$filter";
        public const string Select = "$select";
        public const string OrderBy = "$orderby";
        public const string Top = "$top";
        public const string Skip = "$skip";
        public const string Limit = "$limit";
        public const string StartTime = "$startTime";
        public const string EndTime = "$endTime";
        public const string SamplingInterval = "$samplingInterval";
        public const string StatType = "$statType";
    }
}
