/*
 * Maps a cluster's encryption settings from JSON; a missing isEnabled key leaves IsEnabled false.
 */
using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    public class EncryptionConfig
    {
        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("encryptionType")]
        public string EncryptionType { get; set; }
    }
}
