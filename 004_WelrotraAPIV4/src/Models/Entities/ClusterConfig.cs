/*
 * Holds cluster settings deserialized by Newtonsoft.Json from the camelCase keys in each
 * JsonProperty attribute. Cluster reads these settings to report availability, version and Prism
 * Central status, returning false or null when a nested object is absent.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    public class ClusterConfig
    {
        [JsonProperty("isAvailable")]
        public bool IsAvailable { get; set; }

        /// <summary>
        /// Cluster.IsPrismCentral compares each entry with PRISM_CENTRAL, ignoring case. The list
        /// is null when the JSON omits the key.
        /// </summary>
        [JsonProperty("clusterFunction")]
        public List<string> ClusterFunction { get; set; }

        /// <summary>
        /// Nullable, so a missing key stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("redundancyFactor")]
        public int? RedundancyFactor { get; set; }

        [JsonProperty("encryption")]
        public EncryptionConfig Encryption { get; set; }

        [JsonProperty("faultToleranceState")]
        public FaultToleranceState FaultToleranceState { get; set; }

        [JsonProperty("operationMode")]
        public string OperationMode { get; set; }

        [JsonProperty("timezone")]
        public string Timezone { get; set; }

        [JsonProperty("buildInfo")]
        public BuildInfo BuildInfo { get; set; }
    }

    public class BuildInfo
    {
        [JsonProperty("buildType")]
        public string BuildType { get; set; }

        /// <summary>
        /// Cluster.Version writes here only when BuildInfo is non-null.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("fullVersion")]
        public string FullVersion { get; set; }

        [JsonProperty("commitId")]
        public string CommitId { get; set; }

        [JsonProperty("shortCommitId")]
        public string ShortCommitId { get; set; }
    }
}
