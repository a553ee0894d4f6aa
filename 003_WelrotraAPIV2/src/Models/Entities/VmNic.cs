using Newtonsoft.Json;
using Welrotra.Types.Entities;
using System.Linq;
using System.Collections.Generic;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Represents VM network interface details as obtained from Welrotra REST API v2.0.
    /// </summary>
    public class VmNic : VmNicBase
    {
        /// <summary>
        /// Hardware MAC address.
        /// </summary>
        [JsonProperty("mac_address")]
        public override string MacAddress { get; set; }

        /// <summary>
        /// UUID of particular network interface.
        /// </summary>
        [JsonProperty("network_uuid")]
        public override string NetworkUuid { get; set; }

        /// <summary>
        /// Interface model.
        /// </summary>
        [JsonProperty("model")]
        public override string Model { get; set; }

        /// <summary>
        /// IP addresses assigned to particular interface.
        /// </summary>
        [JsonProperty("ip_address")]
        public string IpAddressesStr { get; set; }

        /// <summary>
        /// IP addresses assigned to particular interface.
        /// </summary>
        public override List<string> IpAddresses
        {
            // Splits on commas only; spaces around entries are kept, and an empty string yields
            // one empty entry.
            get { return IpAddressesStr == null ? new List<string>() : IpAddressesStr.Split(',').ToList(); }
        }
    }
}
