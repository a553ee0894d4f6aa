using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Request body for creating a VM; the property names follow the service's snake_case JSON keys
    /// through JsonProperty.
    /// </summary>
    public class VmCreateSpec
    {
        /// <summary>
        /// VM name.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// VM description. Maximum length is 1023 bytes.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// VM memory in MiB.
        /// Default: 4096
        /// Minimum: 128
        /// Maximum: 249856
        /// </summary>
        [JsonProperty("memory_mb")]
        public int MemoryMb { get; set; }

        /// <summary>
        /// Number of vCPUs allocated to this virtual machine.
        /// Default: 1
        /// Minimum: 1
        /// Maximum: 64
        /// </summary>
        [JsonProperty("num_vcpus")]
        public int NumVcpus { get; set; }

        /// <summary>
        /// Number of cores allocated to each vCPU.
        /// Default: 1
        /// Minimum: 1
        /// Maximum: 10
        /// </summary>
        [JsonProperty("num_cores_per_vcpu")]
        public int NumCoresPerVcpu { get; set; }

        /// <summary>
        /// VM logical timestamp.
        /// </summary>
        [JsonProperty("vm_logical_timestamp")]
        public int VmLogicalTimestamp { get; set; }

        /// <summary>
        /// Virtual disks associated with this virtual machine.
        /// The number of VM disks should not exceed 256.
        /// </summary>
        [JsonProperty("vm_disks")]
        public List<SnapshotVmDisk> VmDisks { get; set; }

        /// <summary>
        /// Virtual network interfaces associated with this virtual machine.
        /// </summary>
        [JsonProperty("vm_nics")]
        public List<SnapshotVmNic> VmNics { get; set; }

        /// <summary>
        /// Int members start at zero, not at the documented defaults, so MemoryMb, NumVcpus and
        /// NumCoresPerVcpu must be set before sending, or zero is serialized.
        /// </summary>
        public VmCreateSpec() { }
    }

    /// <summary>
    /// One disk entry in a create request; choose one of three forms: an empty drive, a CD-ROM, or
    /// a clone via VmDiskClone.
    /// </summary>
    public class SnapshotVmDisk
    {
        /// <summary>
        /// Disk address where this disk should be attached.
        /// If not specified, this disk will be attached to the address where it was attached when the snapshot was taken.
        /// If this is a clone, the disk will be attached to the next available location on one of the available adapter types.
        /// Specifying the disk address is required when cloning a VM that has more than one disk.
        /// </summary>
        [JsonProperty("disk_address")]
        public SnapshotDiskAddress DiskAddress { get; set; }

        /// <summary>
        /// If it is a CD-ROM. Only supported when disk_address was set.
        /// </summary>
        [JsonProperty("is_cdrom")]
        public bool IsCdrom { get; set; }

        /// <summary>
        /// Serialized even when false, since bool has no unset state; the service forbids combining
        /// it with vm_disk_clone.
        /// </summary>
        [JsonProperty("is_empty")]
        public bool IsEmpty { get; set; }

        /// <summary>
        /// Clone a new disk from this disk.
        /// Cannot co-exist with is_cdrom and is_empty.
        /// </summary>
        [JsonProperty("vm_disk_clone")]
        public VmDiskClone VmDiskClone { get; set; }
    }

    /// <summary>
    /// DeviceIndex is an int and is always sent, so an address given without an explicit index goes
    /// out with index 0.
    /// </summary>
    public class SnapshotDiskAddress
    {
        /// <summary>
        /// Device bus of the disk.
        /// Required if using src_path to disables (CD-ROM) 
        /// </summary>
        [JsonProperty("device_bus")]
        public string DeviceBus { get; set; }

        /// <summary>
        /// Device index of the disk.
        /// Required if using src_path to disables (CD-ROM)
        /// </summary>
        [JsonProperty("device_index")]
        public int DeviceIndex { get; set; }
    }

    /// <summary>
    /// Names the source disk to clone and, optionally, a different target storage container.
    /// </summary>
    public class VmDiskClone
    {
        /// <summary>
        /// Points at an existing disk by UUID rather than by bus and index.
        /// </summary>
        [JsonProperty("disk_address")]
        public VmDiskCloneAddress DiskAddress { get; set; }

        /// <summary>
        /// Only Needed if choosing to change the Storage Container of the imported disk
        /// </summary>
        [JsonProperty("storage_container_uuid")]
        public string StorageContainerUuid { get; set; }
    }

    /// <summary>
    /// Holds only the UUID of the disk to copy.
    /// </summary>
    public class VmDiskCloneAddress
    {
        [JsonProperty("vmdisk_uuid")]
        public string VmDiskUuid { get; set; }
    }

    /// <summary>
    /// Network interface for the new VM; a null MAC is sent as null unless serializer settings drop
    /// nulls.
    /// </summary>
    public class SnapshotVmNic
    {
        /// <summary>
        /// MAC address of this network interface.
        /// For vm create, it defaults to system assigned MAC address.
        /// </summary>
        [JsonProperty("mac_address")]
        public string MacAddress { get; set; }

        /// <summary>
        /// Subnet reference/UUID.
        /// </summary>
        [JsonProperty("network_uuid")]
        public string NetworkUuid { get; set; }
    }
}
