/*
 * Newtonsoft target for the v3 VM list, nested as the body sends it. FromV3 reads the uuid from
 * metadata, the name and cluster reference from status, and the power state, sizes and host
 * reference from status.resources.
 */
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Responses
{
    /// <summary>
    /// The v3 VM list: each entity's identity in metadata and its state in status.
    /// </summary>
    public class VmsV3Response : BaseResponse
    {
        /// <summary>
        /// Null when the body lacks entities, which FetchV3VmsAsync treats as the end of the list.
        /// </summary>
        [JsonProperty("entities")]
        public VmV3[] Entities { get; set; }
    }

    public class VmV3
    {
        [JsonProperty("metadata")]
        public VmV3Metadata Metadata { get; set; }

        [JsonProperty("status")]
        public VmV3Status Status { get; set; }
    }

    public class VmV3Metadata
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
    }

    public class VmV3Status
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("resources")]
        public VmV3Resources Resources { get; set; }

        [JsonProperty("cluster_reference")]
        public V3Reference ClusterReference { get; set; }
    }

    public class VmV3Resources
    {
        [JsonProperty("power_state")]
        public string PowerState { get; set; }

        /// <summary>
        /// The counts are plain longs, so a field missing from resources reads as 0. FromV3's
        /// fallback to 0 covers only a missing resources object.
        /// </summary>
        [JsonProperty("num_sockets")]
        public long NumSockets { get; set; }

        [JsonProperty("num_vcpus_per_socket")]
        public long NumVcpusPerSocket { get; set; }

        [JsonProperty("memory_size_mib")]
        public long MemorySizeMib { get; set; }

        [JsonProperty("host_reference")]
        public V3Reference HostReference { get; set; }
    }

    public class V3Reference
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; }
    }
}
