/*
 * Maps a virtual disk from JSON and exposes it through the VDiskBase members. The performance
 * metrics are not deserialized. ApplyStats stores a stats dictionary, and OnStatsApplied then
 * copies the values found under the StatKeys names into the metric properties. Until ApplyStats
 * runs, the metrics keep their defaults of 0.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Welrotra.Types.Entities;
using Welrotra.API.V4.Models.Common;

namespace Welrotra.API.V4.Models.Entities
{
    public class VDisk : VDiskBase , IEntityIdentifier
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        /// <summary>
        /// Reads and writes ExtId, so setting either name changes the same value.
        /// </summary>
        [JsonIgnore]
        public override string Uuid
        {
            get => ExtId;
            set => ExtId = value;
        }

        [JsonProperty("diskSizeBytes")]
        public long DiskSizeBytes { get; set; }

        /// <summary>
        /// DiskSizeBytes is not nullable, so a size missing from the JSON reads as 0.
        /// </summary>
        [JsonIgnore]
        public override long DiskCapacityInBytes
        {
            get => DiskSizeBytes;
            set => DiskSizeBytes = value;
        }

        [JsonProperty("storageContainer")]
        public StorageContainerReference StorageContainer { get; set; }

        [JsonIgnore]
        public override string StorageContainerUuid => StorageContainer?.ExtId;

        /// <summary>
        /// VmUuid and ClusterUuid are skipped by deserialization and stay null until they are
        /// assigned.
        /// </summary>
        [JsonIgnore]
        public override string VmUuid { get; set; }

        [JsonIgnore]
        public override string ClusterUuid { get; set; }

        [JsonProperty("diskDataSourceReference")]
        public EntityReference DiskDataSourceReference { get; set; }

        [JsonProperty("index")]
        public int? Index { get; set; }

        [JsonProperty("isFlashModeEnabled")]
        public bool IsFlashModeEnabled { get; set; }

        /// <summary>
        /// This is never null here, and an absent JSON field reads as false.
        /// </summary>
        [JsonIgnore]
        public override bool? FlashModeEnabled => IsFlashModeEnabled;

        // Performance metrics (set from stats rather than properties)

        [JsonIgnore]
        public override double ReadIops { get; set; }

        [JsonIgnore]
        public override double WriteIops { get; set; }

        /// <summary>
        /// This is the sum of the two rates, so 120 read and 80 write IOPS give 200.
        /// </summary>
        [JsonIgnore]
        public double TotalIops => ReadIops + WriteIops;

        [JsonIgnore]
        public override double ReadLatencyUsecs { get; set; }

        [JsonIgnore]
        public override double WriteLatencyUsecs { get; set; }

        [JsonIgnore]
        public double ReadRateKBps { get; set; }

        /// <summary>
        /// These bandwidth properties are aliases, so ApplyStats setting ReadRateKBps also changes
        /// ReadBandwidthKBps.
        /// </summary>
        [JsonIgnore]
        public override double ReadBandwidthKBps
        {
            get => ReadRateKBps;
            set => ReadRateKBps = value;
        }

        [JsonIgnore]
        public double WriteRateKBps { get; set; }

        [JsonIgnore]
        public override double WriteBandwidthKBps
        {
            get => WriteRateKBps;
            set => WriteRateKBps = value;
        }

        [JsonIgnore]
        public override string AttachedVmName { get; set; }

        [JsonIgnore]
        public string AttachedVmUuid { get; set; }

        /// <summary>
        /// Stats dictionary populated by ApplyStats
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, double> Stats { get; set; }

        /// <summary>
        /// Returns 0 when no stats have been applied or the key is absent, so a missing metric
        /// looks the same as a measured zero.
        /// </summary>
        public override double GetStat(string keyName)
        {
            if (Stats != null && Stats.TryGetValue(keyName, out double value))
                return value;
            return 0;
        }

        /// <summary>
        /// Apply parsed stats dictionary and update properties
        /// </summary>
        public void ApplyStats(Dictionary<string, double> stats)
        {
            // A null argument becomes an empty dictionary, so every metric is reset to 0 instead
            // of left stale.
            Stats = stats ?? new Dictionary<string, double>();
            OnStatsApplied();
        }

        /// <summary>
        /// Runs only after Stats is assigned and overwrites all six metrics, so values set by hand
        /// earlier are lost. It is virtual, which lets a subclass read further keys.
        /// </summary>
        protected virtual void OnStatsApplied()
        {
            ReadIops = GetStat(StatKeys.ReadIops);
            WriteIops = GetStat(StatKeys.WriteIops);
            ReadLatencyUsecs = GetStat(StatKeys.ReadLatencyUsecs);
            WriteLatencyUsecs = GetStat(StatKeys.WriteLatencyUsecs);
            ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
        }

        /// <summary>
        /// Known V4 stat key names for vDisk performance metrics
        /// </summary>
        public static class StatKeys
        {
            /// <summary>
            /// OnStatsApplied looks these names up with the dictionary's comparer, so incoming keys
            /// must match them exactly or the metric reads as 0.
            /// </summary>
            public const string ReadIops = "controller_num_read_iops";
            public const string WriteIops = "controller_num_write_iops";
            public const string ReadLatencyUsecs = "controller_avg_read_io_latency_usecs";
            public const string WriteLatencyUsecs = "controller_avg_write_io_latency_usecs";
            public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
            public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
        }
    }
}
