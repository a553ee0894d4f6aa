/*
 * Maps a snapshot record from JSON through Newtonsoft attributes and exposes it through the
 * SnapshotBase members. The identifier, VM id and creation time are derived from the deserialized
 * fields instead of being stored separately.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Welrotra.Types.Entities;
using Welrotra.API.V4.Models.Common;

namespace Welrotra.API.V4.Models.Entities
{
    public class Snapshot : SnapshotBase , IEntityIdentifier
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        /// <summary>
        /// Reads and writes ExtId, so the snapshot has one identifier under two names.
        /// </summary>
        [JsonIgnore]
        public override string Uuid
        {
            get => ExtId;
            set => ExtId = value;
        }

        [JsonProperty("name")]
        public override string Name { get; set; }

        [JsonProperty("vmReference")]
        public EntityReference VmReference { get; set; }

        /// <summary>
        /// This is null when the VM reference is absent from the JSON.
        /// </summary>
        [JsonIgnore]
        public override string VmUuid => VmReference?.ExtId;

        [JsonIgnore]
        public override string GroupUuid => string.Empty;

        [JsonProperty("creationTime")]
        public DateTime? CreationTime { get; set; }

        public override Int64 CreatedTimeUsecs
        {
            get
            {
                // A missing creation time yields 0 rather than an error.
                if (!CreationTime.HasValue)
                    return 0;
                
                // Subtraction ignores kind, so a CreationTime parsed as local time (from a time
                // with an offset) is turned to UTC first.
                DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime creationTime = CreationTime.Value.Kind == DateTimeKind.Local ? CreationTime.Value.ToUniversalTime() : CreationTime.Value;
                TimeSpan timeSpan = creationTime - epoch;
                // The value is truncated to whole microseconds. For example, 1970-01-01T00:00:01Z
                // gives 1000 ms, which is 1,000,000. A value of Unspecified kind is treated as
                // UTC.
                return (Int64)(timeSpan.TotalMilliseconds * 1000);
            }
        }

        [JsonProperty("expirationTime")]
        public DateTime? ExpirationTime { get; set; }

        [JsonProperty("recoveryPointType")]
        public string RecoveryPointType { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("locationReference")]
        public ClusterReference LocationReference { get; set; }

        /// <summary>
        /// This is null when no location reference was deserialized.
        /// </summary>
        [JsonIgnore]
        public string ClusterUuid => LocationReference?.ExtId;

        [JsonProperty("sizeBytes")]
        public long? SizeBytes { get; set; }

        [JsonIgnore]
        public string VmName { get; set; }
        
    }
}
