/*
 * Abstract datastore entity that fixes EntityType to Datastore and declares overridable properties
 * for identity, owning cluster, capacity, compression and dedup settings, and performance figures
 * such as free space, IOPS, latency and read and write rates.
 */
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    public abstract class DatastoreBase : BaseEntity, IEntityIdentifier
    {
        protected DatastoreBase() { }
        public override EntityType EntityType => EntityType.Datastore;
        public virtual string Name { get; set; }
        public virtual string ClusterUuid { get; set; }
        public virtual long MaxCapacity { get; set; }
        public virtual bool CompressionEnabled { get; set; }
        /// <summary>
        /// Held as text, unlike the boolean compression flag.
        /// </summary>
        public virtual string OnDiskDedup { get; set; }
        public virtual double FreeSpaceBytes { get; set; }
        public virtual double Iops { get; set; }
        public virtual double ReadIops { get; set; }
        public virtual double WriteIops { get; set; }
        public virtual double ReadLatencyUsecs { get; set; }
        public virtual double WriteLatencyUsecs { get; set; }
        public virtual double ReadRateKBps { get; set; }
        public virtual double WriteRateKBps { get; set; }

        /// <summary>
        /// Returns 0 for every key unless a subclass overrides it.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            return 0;
        }
    }
}
