using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents the fault tolerance state of a cluster.
    /// </summary>
    public class FaultToleranceState
    {
        /// <summary>
        /// The current maximum fault tolerance of the cluster.
        /// </summary>
        [JsonProperty("currentMaxFaultTolerance")]
        public int CurrentMaxFaultTolerance { get; set; }

        /// <summary>
        /// The desired maximum fault tolerance of the cluster.
        /// </summary>
        [JsonProperty("desiredMaxFaultTolerance")]
        public int? DesiredMaxFaultTolerance { get; set; }

        /// <summary>
        /// The domain awareness level of the cluster.
        /// </summary>
        [JsonProperty("domainAwarenessLevel")]
        public string DomainAwarenessLevel { get; set; }
    }
}
