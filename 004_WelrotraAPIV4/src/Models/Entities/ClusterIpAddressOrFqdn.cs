using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents an IP address or FQDN of a cluster.
    /// </summary>
    public class ClusterIpAddressOrFqdn
    {
        /// <summary>
        /// The IPv4 address of the cluster, if applicable.
        /// </summary>
        [JsonProperty("ipv4")]
        public IpAddressValue Ipv4 { get; set; }

        /// <summary>
        /// The IPv6 address of the cluster, if applicable.
        /// </summary>
        [JsonProperty("ipv6")]
        public IpAddressValue Ipv6 { get; set; }

        /// <summary>
        /// The FQDN of the cluster, if applicable.
        /// </summary>
        [JsonProperty("fqdn")]
        public FqdnValue Fqdn { get; set; }

        /// <summary>
        /// Returns the IPv4, IPv6, or FQDN value if available; otherwise, returns null.
        /// </summary>
        [JsonIgnore]
        public string Value => Ipv4?.Value ?? Ipv6?.Value ?? Fqdn?.Value;
    }
}
