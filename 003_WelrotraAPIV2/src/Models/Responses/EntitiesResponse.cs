/*
 * Shared shape of the v2 list bodies: Newtonsoft reads the entities array and the metadata object.
 * Each empty subclass only fixes the entity type, so a call can name its response class for
 * deserialization.
 */
using Newtonsoft.Json;
using Welrotra.API.V2.Models.Common;
using Welrotra.API.V2.Models.Entities;

namespace Welrotra.API.V2.Models.Responses
{
    /// <summary>
    /// A list response: the entities and the paging metadata.
    /// </summary>
    public abstract class EntitiesResponse<TEntity> : BaseResponse
    {
        /// <summary>
        /// Left null when the body has no entities field.
        /// </summary>
        [JsonProperty("entities")]
        public TEntity[] Entities { get; set; }

        [JsonProperty("metadata")]
        public Metadata Metadata { get; set; }
    }

    public class VmsResponse : EntitiesResponse<VirtualMachine> { }

    public class HostsResponse : EntitiesResponse<Host> { }

    public class VDisksResponse : EntitiesResponse<VDisk> { }

    public class DatastoresResponse : EntitiesResponse<Datastore> { }

    public class ClustersResponse : EntitiesResponse<Cluster> { }

    public class SnapshotsResponse : EntitiesResponse<Snapshot> { }

    /// <summary>
    /// High-availability settings as the /ha call returns them.
    /// </summary>
    public class HaResponse : BaseResponse
    {
        [JsonProperty("ha_state")]
        public string HaState { get; set; }

        /// <summary>
        /// Nullable, so a body without failover_enabled stays null rather than reading as false.
        /// </summary>
        [JsonProperty("failover_enabled")]
        public bool? FailoverEnabled { get; set; }
    }
}
