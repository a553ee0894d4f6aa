using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities
{
    /// <summary>
    /// Represents the nodes of a cluster.
    /// </summary>
    public class ClusterNodes
    {
        /// <summary>
        /// The number of nodes in the cluster.
        /// </summary>
        [JsonProperty("numberOfNodes")]
        public int NumberOfNodes { get; set; }
    }
}
