using System;
using Newtonsoft.Json;
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    /// <summary>
    /// Entity that represents a Snapshot of a Welrotra VM
    /// </summary>
    public abstract class SnapshotBase : BaseEntity, IEntityIdentifier
    {
        /// <summary>
        /// Entity type for the object
        /// </summary>
        public override EntityType EntityType
        {
            // Always reports Snapshot for every instance. The override is not sealed, so a derived
            // type may still replace it.
            get { return EntityType.Snapshot; }
        }

        /// <summary>
        /// Snapshot name
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Uuid of the VM that this snapshot belongs to
        /// </summary>
        public virtual string VmUuid { get; set; }

        /// <summary>
        /// Snapshot creation time in micro seconds since epoch
        /// </summary>
        public virtual long CreatedTimeUsecs { get; set; }

        /// <summary>
        /// Uuid of the Snapshot group that this snapshot belongs to
        /// </summary>
        public virtual string GroupUuid { get; set; }

        /// <summary>
        /// Snapshot creation time in UTC, if available
        /// </summary>
        public virtual DateTime? CreatedTimeUtc
        {
            get
            {
                // A zero or negative timestamp is treated as unknown, so the result is null rather
                // than the epoch or a date before 1970.
                if (this.CreatedTimeUsecs <= 0)
                    return null;

                // Kind is Utc, and AddTicks keeps it, so the result is marked as UTC.
                var epochUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                // One tick is 100 ns, so 1 µs is 10 ticks. For example, 1,500,000 µs becomes
                // 15,000,000 ticks, which is 1970-01-01 00:00:01.5 UTC. The value is recomputed on
                // every read, so it follows any change to CreatedTimeUsecs.
                return epochUtc.AddTicks(this.CreatedTimeUsecs * 10);
            }
        }

        /// <summary>
        /// Virtual, so a derived snapshot type may override it. The base version ignores keyName.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            // Any key, including null or empty, gives 0, so a missing statistic looks the same as
            // a real zero.
            return 0;
        }
    }
}
