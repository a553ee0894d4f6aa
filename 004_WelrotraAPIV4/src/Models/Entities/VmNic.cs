using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Welrotra.API.V4.Models.Common;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// VM NIC representation from the v4 API.
    /// This class wraps the proper v4 API structure and exposes v3-compatible properties
    /// through computed properties for backward compatibility.
    /// </summary>
    public class VmNic : VmNicBase
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        [JsonProperty("networkInfo")]
        public NicNetworkInfo NetworkInfo { get; set; }

        [JsonProperty("backingInfo")]
        public NicBackingInfo BackingInfo { get; set; }

        /// <summary>
        /// MAC address for backward compatibility with v3 models.
        /// Returns the MAC address from BackingInfo.
        /// </summary>
        [JsonIgnore]
        public override string MacAddress
        {
            // Null when BackingInfo is absent; callers get null rather than an exception.
            get { return BackingInfo?.MacAddress; }
            // Assignments are silently dropped, so v3-style writes never reach the serialized NIC;
            // set BackingInfo.MacAddress instead.
            set { /* Read-only - set on backingInfo */ }
        }

        /// <summary>
        /// Network UUID for backward compatibility with v3 models.
        /// Returns the subnet external ID from NetworkInfo.
        /// </summary>
        [JsonIgnore]
        public override string NetworkUuid
        {
            // Either level may be missing in a response, so both are null-conditional and the
            // result is null if either is.
            get { return NetworkInfo?.Subnet?.ExtId; }
            set { /* Read-only - set on networkInfo */ }
        }

        /// <summary>
        /// Model/NIC type for backward compatibility with v3 models.
        /// Returns the model from BackingInfo.
        /// </summary>
        [JsonIgnore]
        public override string Model
        {
            // The setter discards writes; changing the model means setting BackingInfo.Model.
            get { return BackingInfo?.Model; }
            set { /* Read-only - set on backingInfo */ }
        }

        /// <summary>
        /// IP addresses for backward compatibility with v3 models.
        /// Returns learned IP addresses from NetworkInfo.Ipv4Info.
        /// </summary>
        [JsonIgnore]
        public override List<string> IpAddresses
        {
            get
            {
                // A new list is built on every read, so adding to the returned list does not
                // change the NIC.
                var addresses = new List<string>();
                // Only learned addresses are reported; configured ones in Ipv4Config.IpAddresses
                // are not included.
                if (NetworkInfo?.Ipv4Info?.LearnedIpAddresses != null)
                {
                    foreach (var ip in NetworkInfo.Ipv4Info.LearnedIpAddresses)
                    {
                        // Entries with null or empty values are skipped, so the list may be
                        // shorter than LearnedIpAddresses and is empty, never null, when nothing
                        // is learned.
                        if (!string.IsNullOrEmpty(ip.Value))
                        {
                            addresses.Add(ip.Value);
                        }
                    }
                }
                return addresses;
            }
            // Writes are ignored; addresses come only from NetworkInfo.
            set { /* Read-only - set on networkInfo */ }
        }
    }

    /// <summary>
    /// Network information for VM NIC in v4 API.
    /// </summary>
    public class NicNetworkInfo
    {
        [JsonProperty("subnet")]
        public Common.SubnetReference Subnet { get; set; }

        [JsonProperty("ipv4Config")]
        public Ipv4Config Ipv4Config { get; set; }

        [JsonProperty("ipv4Info")]
        public Ipv4Info Ipv4Info { get; set; }
    }

    /// <summary>
    /// IPv4 configuration for NIC.
    /// </summary>
    public class Ipv4Config
    {
        [JsonProperty("shouldAssignIp")]
        public bool? ShouldAssignIp { get; set; }

        /// <summary>
        /// Configured addresses, distinct from the learned ones exposed through VmNic.IpAddresses.
        /// </summary>
        [JsonProperty("ipAddresses")]
        public List<IpAddress> IpAddresses { get; set; }
    }

    /// <summary>
    /// IP address representation.
    /// </summary>
    public class IpAddress
    {
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("prefixLength")]
        public int? PrefixLength { get; set; }
    }

    /// <summary>
    /// Learned IPv4 information for NIC.
    /// </summary>
    public class Ipv4Info
    {
        [JsonProperty("learnedIpAddresses")]
        public List<IpAddress> LearnedIpAddresses { get; set; }
    }

    /// <summary>
    /// Backing info for NIC (MAC address and model).
    /// </summary>
    public class NicBackingInfo
    {
        [JsonProperty("macAddress")]
        public string MacAddress { get; set; }

        [JsonProperty("model")]
        public string Model { get; set; }

        [JsonProperty("isMacLearningEnabled")]
        public bool? IsMacLearningEnabled { get; set; }
    }
}
