using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents an IP address of a cluster.
    /// </summary>
    public class ClusterIpAddress
    {
        /// <summary>
        /// The IPv4 address of the cluster.
        /// </summary>
        [JsonProperty("ipv4")]
        public IpAddressValue Ipv4 { get; set; }

        /// <summary>
        /// The IPv6 address of the cluster.
        /// </summary>
        [JsonProperty("ipv6")]
        public IpAddressValue Ipv6 { get; set; }

        /// <summary>
        /// Returns the IPv4 or IPv6 address value if available; otherwise, returns null.
        /// </summary>
        [JsonIgnore]
        public string Value => Ipv4?.Value ?? Ipv6?.Value;
    }
}
