using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents an FQDN value.
    /// </summary>
    public class FqdnValue
    {
        /// <summary>
        /// The value of the FQDN.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
