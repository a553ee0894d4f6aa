using Newtonsoft.Json;
using Welrotra.Types.Entities;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Model of a cluster as read from the API JSON; only the attributed properties are filled by
    /// deserialization.
    /// </summary>
    public class Cluster : ClusterBase, IEntityIdentifier
    {
        public Cluster() : base() { }

        [JsonProperty("uuid")]
        public override string Uuid { get; set; }

        // This is a modified UUID containing values representing
        // the hypervisor in it, and the cluster relates to this uuid
        // therefore be careful of, and avoid overwriting than when possible
        [JsonProperty("cluster_uuid")]
        public string ClusterUuid { get; set; }

        [JsonProperty("name")]
        public override string Name { get; set; }

        // The 'id' from internal
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("cluster_external_ipaddress")]
        public override string ExternalIpAddress { get; set; }

        [JsonProperty("full_version")]
        public override string FullVersion { get; set; }

        [JsonProperty("version")]
        public override string Version { get; set; }

        [JsonProperty("num_nodes")]
        public long NumNodesLong { get; set; }

        /// <summary>
        /// Narrowing cast; a node count above int.MaxValue would wrap rather than fail.
        /// </summary>
        public override int NumNodes => (int)NumNodesLong;

        [JsonProperty("name_servers")]
        public override string[] NameServers { get; set; }

        [JsonProperty("ntp_servers")]
        public override string[] NtpServers { get; set; }

        /// <summary>
        /// No JsonProperty, so this and HaState stay null unless set after reading.
        /// </summary>
        public override bool? FailoverEnabled { get; set; }

        public string HaState { get; set; }

        /// <summary>
        /// Clusters carry no stats map here, so every key yields 0.0.
        /// </summary>
        public override double GetStat(string keyName)
        {
            return 0.0;
        }
    }
}
