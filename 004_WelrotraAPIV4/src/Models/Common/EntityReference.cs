using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Common
{
    /// <summary>
    /// Base reference to an entity in v4 API.
    /// </summary>
    public class EntityReference
    {
        /// <summary>
        /// Subclasses add no fields of their own, so all references deserialize from this one key.
        /// </summary>
        [JsonProperty("extId")]
        public string ExtId { get; set; }
    }
}
