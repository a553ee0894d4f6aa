using Newtonsoft.Json;
using Welrotra.Types.Entities;


namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Adapts the service's cluster entity to ClusterBase, exposing nested config and network
    /// values as flat members that tolerate missing sections.
    /// </summary>
    public class Cluster : ClusterBase
    {
        /// <summary>
        /// System generated unique identifier of an object.
        /// </summary>
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        /// <summary>
        /// System generated unique identifier of an object.
        /// </summary>
        [JsonIgnore]  // ignore on serialization
        public override string Uuid
        {
            // Uuid is an alias over ExtId, so setting either changes both and only "extId" appears
            // in JSON.
            get => ExtId;
            set => ExtId = value;
        }

        /// <summary>
        /// Name of the cluster.
        /// </summary>
        [JsonProperty("name")]
        public override string Name { get; set; }

        /// <summary>
        /// Cluster configuration.
        /// </summary>
        [JsonProperty("config")]
        public ClusterConfig Config { get; set; }

        /// <summary>
        /// Cluster network configuration.
        /// </summary>
        [JsonProperty("network")]
        public ClusterNetwork Network { get; set; }

        /// <summary>
        /// Node configuration for the cluster.
        /// </summary>
        [JsonProperty("nodes")]
        public ClusterNodes Nodes { get; set; }

        [JsonIgnore]  // ignore on serialization
        public override string Version
        {
            get => Config?.BuildInfo?.Version;
            // A set is dropped silently when Config or BuildInfo is null; no build section is
            // created to hold the value.
            set
            {
                if (Config?.BuildInfo != null)
                    Config.BuildInfo.Version = value;
            }
        }

        [JsonIgnore]  // ignore on serialization
        public override string FullVersion => Config?.BuildInfo?.FullVersion;

        [JsonProperty("vmCount")]
        public int VmCount { get; set; } = 0;

        /// <summary>
        /// Reports 0 when the nodes section is absent, so zero can mean either no nodes or no data.
        /// </summary>
        public override int NumNodes => Nodes?.NumberOfNodes ?? 0;

        public override string ExternalIpAddress => Network?.ExternalAddress?.Value;

        /// <summary>
        /// Always returns an array, empty when the list is missing; null or empty entries are
        /// skipped, so a list of three with one blank yields two names.
        /// </summary>
        public override string[] NameServers
        {
            get
            {
                if (Network?.NameServerIpList == null)
                    return new string[0];

                var list = new System.Collections.Generic.List<string>();

                foreach (var ip in Network.NameServerIpList)
                {
                    if (!string.IsNullOrEmpty(ip?.Value))
                        list.Add(ip.Value);
                }

                return list.ToArray();
            }
        }

        /// <summary>
        /// Same filtering as NameServers: never null, and blank entries are dropped.
        /// </summary>
        public override string[] NtpServers
        {
            get
            {
                if (Network?.NtpServerIpList == null)
                    return new string[0];

                var list = new System.Collections.Generic.List<string>();

                foreach (var ip in Network.NtpServerIpList)
                {
                    if (!string.IsNullOrEmpty(ip?.Value))
                        list.Add(ip.Value);
                }

                return list.ToArray();
            }
        }

        public const string ClusterFunctionPrismCentral = "PRISM_CENTRAL";

        /// <summary>
        /// True only when some cluster function equals PRISM_CENTRAL ignoring case; a null function
        /// list gives false.
        /// </summary>
        [JsonIgnore]  // ignore on serialization
        public override bool IsPrismCentral
            => Config?.ClusterFunction?.Exists(
                   c => string.Equals(c, ClusterFunctionPrismCentral, System.StringComparison.OrdinalIgnoreCase)) == true;

        /// <summary>
        /// Indicates whether the cluster is in an available state.
        /// </summary>
        [JsonIgnore]  // ignore on serialization
        public bool IsAvailable
        {
            get => Config?.IsAvailable ?? false;
            // Like Version, the value is discarded when Config is null, and the getter then stays
            // false.
            set
            {
                if (Config != null)
                    Config.IsAvailable = value;
            }
        }

        /// <summary>
        /// Allows us to store upgrade status info if cluster is being
        /// primed by the server
        /// </summary>
        [JsonIgnore] // ignore on serialization
        public string UpgradeStatus { get; set; }
        
        /// <summary>
        /// Failover enabled based on whether current max fault tolerance is greater than 0.
        /// </summary>
        public override bool? FailoverEnabled =>
            (Config?.FaultToleranceState?.CurrentMaxFaultTolerance ?? 0) > 0;

        /// <summary>
        /// Raw stats from the cluster:
        /// https://localhost:9440/PrismGateway/services/rest/v1/cluster/stats
        /// </summary>
        public static class StatKeys
        {
            public const string TotalCpuCapacityHz = "total_cpu_capacity_hz";
            public const string TotalMemoryCapacityBytes = "total_memory_capacity_bytes";
            public const string TotalStorageCapacityBytes = "total_storage_capacity_bytes";
            public const string NumHosts = "num_hosts";
            public const string NumVms = "num_vms";
        }
        [JsonIgnore]  // ignore on serialization
        public long TotalCpuCapacityHz { get; set; } = 0;

        [JsonIgnore]  // ignore on serialization
        public long TotalMemoryCapacityBytes { get; set; } = 0;

        [JsonIgnore]  // ignore on serialization
        public long TotalStorageCapacityBytes { get; set; } = 0;

        [JsonIgnore]  // ignore on serialization
        public int NumHosts { get; set; } = 0;

        [JsonIgnore]  // ignore on serialization
        public int NumVms { get; set; } = 0;

        public string ClusterVersion { set; get; }

        /// <summary>
        /// Missing stats or an unknown key both give 0.0, so zero cannot tell "absent" from
        /// "measured zero".
        /// </summary>
        public override double GetStat(string keyName)
        {
            if (Stats != null && Stats.TryGetValue(keyName, out double _value))
                return _value;

            return 0.0;
        }

        [JsonIgnore]  // ignore on serialization
        public System.Collections.Generic.Dictionary<string, double> Stats { get; set; }

        /// <summary>
        /// A null argument is replaced by an empty dictionary so GetStat and the typed stat
        /// properties all reset to 0.
        /// </summary>
        public void ApplyStats(System.Collections.Generic.Dictionary<string, double> stats)
        {
            Stats = stats ?? new System.Collections.Generic.Dictionary<string, double>();
            OnStatsApplied();
        }

        /// <summary>
        /// Hook for setting the various known cluster stats after a refresh.
        /// </summary>
        protected void OnStatsApplied()
        {
            // Casts truncate toward zero, so 2.9 hosts becomes 2; values beyond the int or long
            // range give an unspecified result in an unchecked context.
            TotalCpuCapacityHz = (long)GetStat(StatKeys.TotalCpuCapacityHz);
            TotalMemoryCapacityBytes = (long)GetStat(StatKeys.TotalMemoryCapacityBytes);
            TotalStorageCapacityBytes = (long)GetStat(StatKeys.TotalStorageCapacityBytes);
            NumHosts = (int)GetStat(StatKeys.NumHosts);
            NumVms = (int)GetStat(StatKeys.NumVms);
        }
    }
}
