using System;
using Welrotra.Types.Entities;
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Entity that describes a snapshot taken of a virtual machine.
    /// </summary>
    public class Snapshot: SnapshotBase, IEntityIdentifier
    {
        // ID of the snapshot.
        //
        // This parameter is 'required' for DELETE method.

        [JsonProperty("uuid")]
        public override String Uuid { get; set; }

        // Name of the snapshot.
        //
        // This parameter is 'required' for PUT and DELETE methods.

        [JsonProperty("snapshot_name")]
        public override String Name { get; set; }

        // UUID of the Vm this snapshot is associated with.

        [JsonProperty("vm_uuid")]
        public override String VmUuid { get; set; }

        // ID of the snapshot tree that this snapshot resides in.
        // The snapshot ID is a sequential number of the form: <deployment_id>-<10_digit_sequence_number>
        // Is deployment_id is configured in the cluster. It can also be a GUID.

        [JsonProperty("group_uuid")]
        public override String GroupUuid { get; set; }

        // Time when this snapshot was created in micro seconds.

        [JsonProperty("created_time")]
        public override long CreatedTimeUsecs { get; set; }

        // A monotonically increasing sequence number, per-Vm.

        [JsonProperty("logical_timestamp")]
        public int LogicalTimestamp { get; set; }

        // Flag that indicates whether or not this snaphot was deleted.

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }

        // The specification used to create the VM that owns this snapshot.

        [JsonProperty("vm_create_spec")]
        public VmCreateSpec VmCreateSpec { get; set; }
    }
}
