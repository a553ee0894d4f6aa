using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents the network information of a cluster.
    /// </summary>
    public class ClusterNetwork
    {
        /// <summary>
        /// The external address of the cluster.
        /// </summary>
        [JsonProperty("externalAddress")]
        public ClusterIpAddress ExternalAddress { get; set; }

        /// <summary>
        /// The external data service IP of the cluster.
        /// </summary>
        [JsonProperty("externalDataServiceIp")]
        public ClusterIpAddress ExternalDataServiceIp { get; set; }

        /// <summary>
        /// The NFS subnet whitelist of the cluster.
        /// </summary>
        [JsonProperty("nfsSubnetWhitelist")]
        public List<string> NfsSubnetWhitelist { get; set; }

        /// <summary>
        /// The name server IP list of the cluster.
        /// </summary>
        [JsonProperty("nameServerIpList")]
        public List<ClusterIpAddressOrFqdn> NameServerIpList { get; set; }

        /// <summary>
        /// The NTP server IP list of the cluster.
        /// </summary>
        [JsonProperty("ntpServerIpList")]
        public List<ClusterIpAddressOrFqdn> NtpServerIpList { get; set; }

        /// <summary>
        /// The external subnet of the cluster.
        /// </summary>
        [JsonProperty("externalSubnet")]
        public string ExternalSubnet { get; set; }

        /// <summary>
        /// The internal subnet of the cluster.
        /// </summary>
        [JsonProperty("internalSubnet")]
        public string InternalSubnet { get; set; }
    }
}
