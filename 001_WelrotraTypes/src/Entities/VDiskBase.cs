using System;
using Newtonsoft.Json;
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    /// <summary>
    /// Entity that represents a Welrotra Virtual Machine Disk
    /// representing a virtual disk
    /// </summary>
    public abstract class VDiskBase : BaseEntity, IEntityIdentifier
    {
        /// <summary>
        /// Entity type for the object
        /// </summary>
        public override EntityType EntityType
        {
            // Always reports VDisk for every instance. The override is not sealed, so a derived
            // type may still replace it.
            get { return EntityType.VDisk; }
        }

        /// <summary>
        /// Uuid of the VM to which this disk belongs
        /// </summary>
        public virtual string VmUuid { get; set; }

        /// <summary>
        /// Uuid of the parent cluster this disk lives on
        /// </summary>
        public virtual string ClusterUuid { get; set; }

        /// <summary>
        /// Virtual Disk Capacity
        /// </summary>
        public virtual long DiskCapacityInBytes { get; set; }

        /// <summary>
        /// StorageContainer (datastore) Uuid that this virtual disk lives on
        /// </summary>
        public virtual string StorageContainerUuid { get; set; }

        /// <summary>
        /// Name of the datastore that this virtual disk lives on
        /// </summary>
        public virtual string DatastoreName { get; set; }

        /// <summary>
        /// Name of the VM that this virtual disk is attached to
        /// </summary>
        public virtual string AttachedVmName { get; set; }

        /// <summary>
        /// Disk device address
        /// </summary>
        public virtual string DiskAddress { get; set; }

        /// <summary>
        /// Summary - Boolean: is Flash Mode Enabled?
        /// </summary>
        public virtual bool? FlashModeEnabled { get; set; }

        /// <summary>
        /// Summary - Read operations per second
        /// </summary>
        public virtual double ReadIops { get; set; }

        /// <summary>
        /// Summary - Write operations per second
        /// </summary>
        public virtual double WriteIops { get; set; }

        /// <summary>
        /// Summary - Read latency per operation (in micro seconds)
        /// </summary>
        public virtual double ReadLatencyUsecs { get; set; }

        /// <summary>
        /// Summary - Write latency per operation (in micro seconds)
        /// </summary>
        public virtual double WriteLatencyUsecs { get; set; }

        /// <summary>
        /// Summary - Read throughput of Kbytes per second
        /// </summary>
        public virtual double ReadBandwidthKBps { get; set; }

        /// <summary>
        /// Summary - Write throughput of Kbytes per second
        /// </summary>
        public virtual double WriteBandwidthKBps { get; set; }

        /// <summary>
        /// Named-statistic lookup for a disk. The summary figures above are separate properties,
        /// and this base version does not read any of them. A derived disk type may override it to
        /// map keys to figures.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            // keyName is never read here, so a null, empty or unknown key gives 0 just as a known
            // one does. A caller cannot tell a missing statistic from a real zero.
            return 0;
        }
    }
}
