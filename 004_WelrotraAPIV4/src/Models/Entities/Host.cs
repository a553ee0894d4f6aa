/*
 * Maps a JSON host record onto the HostBase contract using Newtonsoft attributes. Properties
 * marked with JSON names hold the raw wire values, and [JsonIgnore] overrides adapt them: int
 * counts are exposed as long, the maintenance string becomes booleans, and nested hypervisor
 * objects supply the address and name. Usage figures are not read from JSON; ApplyStats stores a
 * metric dictionary, and OnStatsApplied copies known keys into those properties, which stay zero
 * until it runs. After deserialization, a boot time of zero is turned into null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Welrotra.API.V4.Models.Common;
using Welrotra.Types.Entities;
using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities;

public class Host : HostBase, IEntityIdentifier
{
    [JsonProperty("extId")]
    public string? ExtId { get; set; }

    [JsonIgnore]
    public override string Uuid { get => ExtId!; set => ExtId = value; }

    [JsonProperty("hostName")]
    public override string Name { get; set; }

    [JsonProperty("cluster")]
    public ClusterReference? Cluster { get; set; }

    [JsonIgnore]
    public override string ClusterUuid => Cluster?.ClusterId!;

    [JsonProperty("hypervisor")]
    public HostHypervisor? Hypervisor { get; set; }

    [JsonProperty("controllerVm")]
    public ControllerVmInfo? ControllerVm { get; set; }

    [JsonProperty("cpuModel")]
    public override string? CpuModel { get; set; }

    [JsonProperty("numberOfCpuSockets")]
    public int NumCpuSocketsInt { get; set; }

    /// <summary>
    /// The getter never returns null and gives 0 when the field was absent. The setter requires a
    /// value, because .Value on null throws InvalidOperationException.
    /// </summary>
    public override long? NumCpuSockets { get => NumCpuSocketsInt; set => NumCpuSocketsInt = (int)value!.Value; }

    [JsonProperty("numberOfCpuCores")]
    public int NumCpuCoresInt { get; set; }

    public override long? NumCpuCores { get => NumCpuCoresInt; set => NumCpuCoresInt = (int)value!.Value; }

    [JsonProperty("numberOfCpuThreads")]
    public int NumCpuThreadsInt { get; set; }

    public override long NumCpuThreads { get => NumCpuThreadsInt; set => NumCpuThreadsInt = (int)value; }

    [JsonProperty("cpuFrequencyHz")]
    public long CpuFrequencyHz { get; set; }

    [JsonIgnore]
    public override long CpuFrequencyInHz { get => CpuFrequencyHz; set => CpuFrequencyHz = value; }

    [JsonProperty("memorySizeBytes")]
    public long MemorySizeBytes { get; set; }

    [JsonIgnore]
    public override long? MemoryCapacityInBytes { get => MemorySizeBytes; set => MemorySizeBytes = value!.GetValueOrDefault(); }

    [JsonProperty("maintenanceState")]
    public string? MaintenanceState { get; set; }

    [JsonIgnore]
    public bool IsInMaintenanceMode => !string.IsNullOrEmpty(MaintenanceState) &&
                                       !string.Equals(MaintenanceState, "normal", StringComparison.OrdinalIgnoreCase);

    [JsonIgnore]
    public override bool? HostInMaintenanceMode { get => string.IsNullOrEmpty(MaintenanceState) ? null : IsInMaintenanceMode; set { } }

    [JsonIgnore]
    public bool IsHyperthreadingEnabled => NumCpuThreadsInt > NumCpuCoresInt;

    [JsonIgnore]
    public override bool HyperThreadingEnabled => IsHyperthreadingEnabled;

    [JsonProperty("serialNumber")]
    public string? SerialNumber { get; set; }

    [JsonProperty("blockSerial")]
    public override string? BlockSerial { get; set; }

    [JsonProperty("blockModel")]
    public override string? BlockModelName { get; set; }

    [JsonProperty("biosVersion")]
    public override string? BiosVersion { get; set; }

    [JsonProperty("biosModel")]
    public override string? BiosModel { get; set; }

    [JsonProperty("bootTimeUsecs")]
    public long? BootTimeUsecs { get; set; }

    [JsonIgnore]
    public override long? BootTimeInUsecs => BootTimeUsecs;

    [JsonProperty("ipAddresses")]
    public List<HostIpAddress>? IpAddresses { get; set; }

    [JsonIgnore]
    public override string? HypervisorAddress => Hypervisor?.IpAddress;

    [JsonIgnore]
    public override string? HypervisorFullName => Hypervisor?.FullName;

    [JsonIgnore]
    public override string? HypervisorType { get; set; }

    [JsonIgnore]
    public override string? HostMaintenanceModeReason { get; set; }

    /// <summary>
    /// This and the following usage properties are filled by OnStatsApplied or by callers, never
    /// from JSON.
    /// </summary>
    [JsonIgnore]
    public override double CpuUsagePercent { get; set; }

    [JsonIgnore]
    public override double MemoryUsagePercent { get; set; }

    [JsonIgnore]
    public override double ReadRateKBps { get; set; }

    [JsonIgnore]
    public override double WriteRateKBps { get; set; }

    [JsonIgnore]
    public override double AvgIoLatencyUsecs { get; set; }

    [JsonIgnore]
    public override int NumVms { get; set; }

    [JsonIgnore]
    public Dictionary<string, double> Stats { get; set; }

    /// <summary>
    /// A missing dictionary or key yields 0, so an absent metric cannot be told apart from a real
    /// zero.
    /// </summary>
    public override double GetStat(string keyName) =>
        Stats != null && Stats.TryGetValue(keyName, out double value)
            ? value
            : default;

    /// <summary>
    /// Well-known stat key names for typical Welrotra host metrics.
    /// </summary>
    public static class StatKeys
    {
        /// <summary>
        /// Both usage keys carry parts-per-million values, which OnStatsApplied divides by 10000 to
        /// get percent.
        /// </summary>
        public const string CpuUsagePercent = "hypervisor_cpu_usage_ppm";
        public const string MemoryUsagePercent = "hypervisor_memory_usage_ppm";
        public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
        public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
        public const string AvgIoLatencyUsecs = "controller_avg_io_latency_usecs";
        public const string NumVms = "num_vms";
    }

    public void ApplyStats(Dictionary<string, double> stats)
    {
        // Null is replaced by an empty dictionary, so every derived figure becomes 0 instead of
        // failing.
        Stats = stats ?? new Dictionary<string, double>();
        OnStatsApplied();
    }

    protected void OnStatsApplied()
    {
        // For example, 250000 ppm / 10000 = 25.0 percent.
        CpuUsagePercent =  GetStat(StatKeys.CpuUsagePercent) / 10000;
        MemoryUsagePercent =  GetStat(StatKeys.MemoryUsagePercent)  /10000;
        ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
        WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
        AvgIoLatencyUsecs = GetStat(StatKeys.AvgIoLatencyUsecs);
        // The cast drops any fraction, so 12.9 becomes 12.
        NumVms = (int)GetStat(StatKeys.NumVms);
    }

    [OnDeserialized]
    internal void PostprocessOnDeserialized(StreamingContext sc)
    {
        // A zero boot time is treated as unset, so BootTimeInUsecs reports null instead of the
        // epoch.
        if (BootTimeUsecs == 0)
            BootTimeUsecs = null;
    }
}

public class HostHypervisor
{
    [JsonProperty("type")]
    public string? HypervisorType { get; set; }

    [JsonProperty("fullName")]
    public string? FullName { get; set; }

    [JsonProperty("externalAddress")]
    public HypervisorAddress? ExternalAddress { get; set; }

    [JsonProperty("state")]
    public string? State { get; set; }

    [JsonProperty("numberOfVms")]
    public int? NumberOfVms { get; set; }

    /// <summary>
    /// Returns the full name string unchanged; no version is parsed out of it.
    /// </summary>
    [JsonIgnore]
    public string? Version => FullName;

    /// <summary>
    /// Null when either the external address or its IPv4 entry is missing.
    /// </summary>
    [JsonIgnore]
    public string? IpAddress => ExternalAddress?.Ipv4?.Value;
}

public class HypervisorAddress
{
    [JsonProperty("ipv4")]
    public IpAddressValue? Ipv4 { get; set; }
}

public class ControllerVmInfo
{
    [JsonProperty("extId")]
    public string? ExtId { get; set; }

    [JsonProperty("ipAddress")]
    public string? IpAddress { get; set; }
}

/// <summary>
/// Either family may be absent, so callers check both.
/// </summary>
public class HostIpAddress
{
    [JsonProperty("ipv4")]
    public IpAddressValue? Ipv4 { get; set; }

    [JsonProperty("ipv6")]
    public IpAddressValue? Ipv6 { get; set; }
}

public class IpAddressValue
{
    [JsonProperty("value")]
    public string? Value { get; set; }

    [JsonProperty("prefixLength")]
    public int? PrefixLength { get; set; }
}
