/*
 * Maps a health summary JSON object onto per-entity-type summaries, a health status string and
 * untyped health check summaries.
 */
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Common
{
    public class HealthSummary
    {
        [JsonProperty("entity_type_summaries")]
        public EntityTypeSummary[] EntityTypeSummaries { get; set; }

        /// <summary>
        /// Typed as object, so any JSON shape under this key is accepted without a fixed model.
        /// </summary>
        [JsonProperty("health_check_summaries")]
        public object HealthCheckSummaries { get; set; }

        [JsonProperty("health_status")]
        public string HealthStatus { get; set; }
    }
}
