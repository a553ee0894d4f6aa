using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Common
{
    /// <summary>
    /// Reference to a cluster in v4 API.
    /// </summary>
    public class ClusterReference : EntityReference
    {
        /// <summary>
        /// UUID of the cluster (legacy field, may be same as ExtId).
        /// </summary>
        [JsonProperty("uuid")]
        public string Uuid { get; set; }

        /// <summary>
        /// Gets the cluster ExtId, preferring ExtId over Uuid.
        /// </summary>
        [JsonIgnore]
        public string ClusterId => !string.IsNullOrEmpty(ExtId) ? ExtId : Uuid;
    }

    /// <summary>
    /// Reference to a host in v4 API.
    /// </summary>
    public class HostReference : EntityReference
    {
    }

    /// <summary>
    /// Reference to a subnet/network in v4 API.
    /// </summary>
    public class SubnetReference : EntityReference
    {
    }

    /// <summary>
    /// Reference to a storage container in v4 API.
    /// </summary>
    public class StorageContainerReference : EntityReference
    {
    }

    /// <summary>
    /// Reference to an image in v4 API.
    /// </summary>
    public class ImageReference : EntityReference
    {
    }
}
