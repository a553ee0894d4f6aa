/*
 * Maps a JSON datastore record onto the DatastoreBase contract and turns a stats dictionary into
 * scalar performance and capacity values. Fields such as containerExtId, clusterExtId and
 * maxCapacityBytes are bound directly, and the base overrides (Uuid, ClusterUuid, MaxCapacity) are
 * JsonIgnore aliases that read and write those same fields, so each value is stored once.
 * Performance figures are not part of the JSON; callers pass a dictionary to ApplyStats, which
 * stores it and recomputes IOPS, latency, bandwidth and UsedBytes from it. FreeBytes and
 * FreeSpaceBytes are computed on every read from MaxCapacityBytes and UsedBytes.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.API.V4.Models.Entities;

using Welrotra.Types.Entities;

public class Datastore : DatastoreBase, IEntityIdentifier
{
    [JsonProperty("containerExtId")]
    public string ExtId { get; set; }

    /// <summary>
    /// Setting Uuid writes ExtId, so the change is serialized under containerExtId.
    /// </summary>
    [JsonIgnore] public override string Uuid { get => ExtId; set => ExtId = value; }

    [JsonProperty("name")]
    public override string Name { get; set; }

    [JsonProperty("clusterExtId")]
    public string ClusterExtId { get; set; }

    [JsonProperty("clusterName")]
    public string ClusterName { get; set; }

    /// <summary>
    /// ClusterUuid shares storage with ClusterExtId in the same way, and only clusterExtId appears
    /// in the JSON.
    /// </summary>
    [JsonIgnore] public override string ClusterUuid { get => ClusterExtId; set => ClusterExtId = value; }

    [JsonProperty("storagePoolExtId")]
    public string StoragePoolExtId { get; set; }

    [JsonProperty("ownerExtId")]
    public string OwnerExtId { get; set; }

    [JsonProperty("maxCapacityBytes")]
    public long MaxCapacityBytes { get; set; }

    [JsonIgnore]
    public override long MaxCapacity { get => MaxCapacityBytes; set => MaxCapacityBytes = value; }

    [JsonProperty("logicalExplicitReservedCapacityBytes")]
    public long LogicalExplicitReservedCapacityBytes { get; set; }

    [JsonProperty("logicalImplicitReservedCapacityBytes")]
    public long LogicalImplicitReservedCapacityBytes { get; set; }

    [JsonProperty("replicationFactor")]
    public int ReplicationFactor { get; set; }

    [JsonProperty("cacheDeduplication")]
    public string CacheDeduplication { get; set; }

    [JsonProperty("onDiskDedup")]
    public override string OnDiskDedup { get; set; }

    // Returns true if either deduplication mode is enabled.
    [JsonIgnore]
    public bool IsDeduplicationEnabled =>
        !string.Equals(CacheDeduplication, "OFF", System.StringComparison.OrdinalIgnoreCase)
        || !string.Equals(OnDiskDedup, "OFF", System.StringComparison.OrdinalIgnoreCase);

    [JsonProperty("erasureCode")]
    public string ErasureCode { get; set; }

    [JsonProperty("isInlineEcEnabled")]
    public bool IsInlineEcEnabled { get; set; }

    // Returns true if ErasureCode is not OFF or inline EC is enabled.
    [JsonIgnore]
    public bool IsErasureCodingEnabled =>
        !string.Equals(ErasureCode, "OFF", System.StringComparison.OrdinalIgnoreCase)
        || IsInlineEcEnabled;

    [JsonProperty("hasHigherEcFaultDomainPreference")]
    public bool HasHigherEcFaultDomainPreference { get; set; }

    [JsonProperty("isInternal")]
    public bool IsInternal { get; set; }

    [JsonProperty("isMarkedForRemoval")]
    public bool IsMarkedForRemoval { get; set; }

    [JsonProperty("isNfsWhitelistInherited")]
    public bool IsNfsWhitelistInherited { get; set; }

    [JsonProperty("isSoftwareEncryptionEnabled")]
    public bool IsSoftwareEncryptionEnabled { get; set; }

    [JsonProperty("compressionDelaySecs")]
    public int CompressionDelaySecs { get; set; }

    // Returns true if compression is enabled (CompressionDelaySecs >= 0).
    [JsonIgnore] public bool IsCompressionEnabled => CompressionDelaySecs >= 0;

    /// <summary>
    /// A delay of 0 counts as enabled and only negative delays count as disabled, so -1 gives false
    /// and 0 gives true.
    /// </summary>
    [JsonIgnore]
    public override bool CompressionEnabled => IsCompressionEnabled;

    /// <summary>
    /// Iops has no JSON binding and is filled in by OnStatsApplied as the sum of read and write
    /// IOPS.
    /// </summary>
    [JsonIgnore]
    public override double Iops { get; set; }

    /// <summary>
    /// Before any stats or UsedBytes are set, UsedBytes is 0 and free space equals full capacity.
    /// For example, 1000 capacity with 400 used gives 600.
    /// </summary>
    [JsonIgnore]
    public override double FreeSpaceBytes => FreeBytes;

    [JsonIgnore]
    public override double ReadIops { get; set; }

    [JsonIgnore]
    public override double WriteIops { get; set; }

    [JsonIgnore]
    public override double ReadLatencyUsecs { get; set; }

    [JsonIgnore]
    public override double WriteLatencyUsecs { get; set; }

    [JsonIgnore]
    public override double ReadRateKBps { get; set; }

    [JsonIgnore]
    public override double WriteRateKBps { get; set; }

    [JsonIgnore]
    public long UsedBytes { get; set; }

    [JsonIgnore]
    public long FreeBytes => MaxCapacityBytes - UsedBytes;

    /// <summary>
    /// The most-recent performance snapshot for this datastore, keyed by StatKeys.
    /// </summary>
    [JsonIgnore]
    public Dictionary<string, double> Stats { get; set; }

    public override double GetStat(string keyName)
    {
        // A null Stats or a missing key reads as 0.0 instead of throwing, so an absent metric
        // looks the same as a zero metric. A null keyName still throws from TryGetValue.
        if (Stats != null && Stats.TryGetValue(keyName, out double value))
            return value;
        return 0.0;
    }

    /// <summary>
    /// Replaces the Stats dict and calls OnStatsApplied() so all the derived
    /// scalar properties (ReadIops, UsedBytes, …) are in sync.
    /// </summary>
    public void ApplyStats(Dictionary<string, double> stats)
    {
        // A null argument becomes an empty dictionary, so every derived property resets to 0
        // instead of keeping stale values.
        Stats = stats ?? new Dictionary<string, double>();
        // Without this call, the scalar properties would still hold the previous snapshot's
        // numbers while Stats held the new one.
        OnStatsApplied();
    }

    /// <summary>
    /// Translates the Stats dictionary into the scalar properties.
    /// </summary>
    protected void OnStatsApplied()
    {
        ReadIops = GetStat(StatKeys.ReadIops);
        WriteIops = GetStat(StatKeys.WriteIops);
        // The sum runs after both reads so that it uses the fresh values; for example, 120 reads
        // and 30 writes give 150.
        Iops = ReadIops + WriteIops;
        ReadLatencyUsecs = GetStat(StatKeys.ReadLatencyUsecs);
        WriteLatencyUsecs = GetStat(StatKeys.WriteLatencyUsecs);
        ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
        WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
        // The cast truncates toward zero, so 1048576.9 becomes 1048576.
        UsedBytes = (long)GetStat(StatKeys.UsedBytes);
    }

    /// <summary>
    /// Known stat keys for a datastore.
    /// </summary>
    public static class StatKeys
    {
        /// <summary>
        /// These are the exact dictionary keys that OnStatsApplied looks up, and a stats source
        /// that uses other names yields zeros.
        /// </summary>
        public const string ReadIops = "controller_num_read_io";
        public const string WriteIops = "controller_num_write_io";
        public const string ReadLatencyUsecs = "controller_avg_read_io_latency_usecs";
        public const string WriteLatencyUsecs = "controller_avg_write_io_latency_usecs";
        public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
        public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
        public const string UsedBytes = "storage.user_unreserved_usage_bytes";
    }
}
