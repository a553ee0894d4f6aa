/*
 * Maps one storage container record from the API onto the DatastoreBase shape, using
 * Newtonsoft.Json attribute names for the fields that come straight from JSON. Raw statistics
 * arrive as two string dictionaries, stats and usage_stats. After deserialization a callback reads
 * fixed keys from them and stores the parsed numbers in the typed free-space and performance
 * properties. Those typed properties are set only by that callback, so changing Stats or
 * UsageStats later does not update them.
 */
using Welrotra.Types.Entities;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Welrotra.API.V2.Models.Entities
{
    public class Datastore : DatastoreBase, IEntityIdentifier
    {
        public Datastore() { }

        // Special case, the UUID is actually named differently in the API,
        // however we mirror it as the "Uuid" in our objects
        [JsonProperty("storage_container_uuid")]
        public override string Uuid { get; set; }

        [JsonProperty("name")]
        public override string Name { get; set; }

        [JsonProperty("cluster_uuid")]
        public override string ClusterUuid { get; set; }

        [JsonProperty("max_capacity")]
        public override long MaxCapacity { get; set; }

        [JsonProperty("compression_enabled")]
        public override bool CompressionEnabled { get; set; }

        [JsonProperty("on_disk_dedup")]
        public override string OnDiskDedup { get; set; }

        // The 'id' from Prism which refers to the datastore UUID
        [JsonProperty("id")]
        public string Id { get; set; }

        // Statistics
        [JsonProperty("stats")]
        public Dictionary<string, string> Stats { get; set; }

        [JsonProperty("usage_stats")]
        public Dictionary<string, string> UsageStats { get; set; }

        /// <summary>
        /// Has no JSON mapping of its own; SetValuesOnDeserialized fills it from UsageStats under
        /// UsageStatKeys.FreeBytes.
        /// </summary>
        public override double FreeSpaceBytes { get; set; }

        // Performance
        public override double Iops { get; set; }
        /// <summary>
        /// Like Iops, these have no JSON mapping and get their values from Stats in
        /// SetValuesOnDeserialized.
        /// </summary>
        public override double ReadIops { get; set; }
        public override double WriteIops { get; set; }
        public override double ReadLatencyUsecs { get; set; }
        public override double WriteLatencyUsecs { get; set; }
        public override double ReadRateKBps { get; set; }
        public override double WriteRateKBps { get; set; }

        /// <summary>
        /// Keys looked up in Stats; the two bandwidth keys feed ReadRateKBps and WriteRateKBps even
        /// though their names differ.
        /// </summary>
        public static class StatKeys
        {
            public const string Iops = "controller_num_iops";
            public const string ReadIops = "controller_num_read_iops";
            public const string WriteIops = "controller_num_write_iops";
            public const string ReadLatencyUsecs = "controller_avg_read_io_latency_usecs";
            public const string WriteLatencyUsecs = "controller_avg_write_io_latency_usecs";
            public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
            public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
        }

        public static class UsageStatKeys
        {
            public const string FreeBytes = "storage.user_free_bytes";
        }

        /// <summary>
        /// Reads only from Stats; usage figures such as free bytes live in UsageStats and go
        /// through GetUsageStat instead.
        /// </summary>
        public override double GetStat(string keyName)
        {
            return ParseStat(Stats, keyName);
        }

        public double GetUsageStat(string keyName)
        {
            return BaseEntity.ParseStat(UsageStats, keyName);
        }

        /// <summary>
        /// Newtonsoft.Json calls this once all JSON properties are assigned, so Stats and
        /// UsageStats are already populated when these lookups run.
        /// </summary>
        [OnDeserialized]
        internal void SetValuesOnDeserialized(StreamingContext context)
        {
            // We have to manually set some values as we grab them from other
            // places than the API represented by JSON
            FreeSpaceBytes = GetUsageStat(UsageStatKeys.FreeBytes);
            // Each performance property takes exactly one key from Stats, matched one to one with
            // StatKeys.
            Iops = GetStat(StatKeys.Iops);
            ReadIops = GetStat(StatKeys.ReadIops);
            WriteIops = GetStat(StatKeys.WriteIops);
            ReadLatencyUsecs = GetStat(StatKeys.ReadLatencyUsecs);
            WriteLatencyUsecs = GetStat(StatKeys.WriteLatencyUsecs);
            ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
        }
    }
}
