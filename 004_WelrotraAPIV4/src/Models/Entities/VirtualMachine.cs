/*
 * Maps a JSON virtual machine record onto the VirtualMachineBase contract using Newtonsoft
 * attributes. Serialized properties such as extId, numSockets, memorySizeBytes and the cluster and
 * host references hold the wire data, while JsonIgnore overrides expose them under the base
 * class's names and units. Live stats arrive separately through ApplyStats, which stores a raw
 * key/value dictionary and then recomputes the CPU, memory and I/O figures; GetStat reads from
 * that dictionary. The disk and CD-ROM classes hold nested device data that is deserialized as is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonPropertyAttribute = Newtonsoft.Json.JsonPropertyAttribute;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;
using Welrotra.API.V4.Models.Common;

namespace Welrotra.API.V4.Models.Entities
{
    public class VirtualMachine : VirtualMachineBase, IEntityIdentifier
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }
        /// <summary>
        /// Uuid is an alias for ExtId, so setting either one changes the same value; JsonIgnore
        /// keeps the id from being written twice.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        override public string Uuid { get => ExtId; set => ExtId = value; }

        [JsonProperty("name")]
        override public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("powerState")]
        override public PowerState PowerState { get; set; }

        [JsonProperty("numSockets")]
        public long NumSockets { get; set; }

        [JsonProperty("numCoresPerSocket")]
        public int NumCoresPerSocket { get; set; }

        /// <summary>
        /// When numThreadsPerCore is absent from the JSON, this defaults to 1 rather than 0.
        /// </summary>
        [JsonProperty("numThreadsPerCore")]
        public int NumThreadsPerCore { get; set; } = 1;

        [JsonProperty("memorySizeBytes")]
        public long MemorySizeBytes { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public long MemoryMb
        {
            // Integer division truncates: 1,610,612,736 bytes gives 1536 MB, and 1,500,000 bytes
            // gives 1 MB. The setter multiplies in long arithmetic, so 1536 gives back
            // 1,610,612,736.
            get => MemorySizeBytes / (1024 * 1024);
            set => MemorySizeBytes = value * (1024 * 1024);
        }

        [Newtonsoft.Json.JsonIgnore]
        override public long NumVcpus
        {
            // NumVcpus maps to the socket count, not the total core count. For example, 2 sockets
            // with 4 cores each gives NumVcpus 2 and TotalCpuCores 8; threads per core are not
            // included in either.
            get => NumSockets;
            set => NumSockets = value;
        }

        [Newtonsoft.Json.JsonIgnore]
        override public long NumCoresPerVcpu => NumCoresPerSocket;

        [Newtonsoft.Json.JsonIgnore]
        override public long TotalCpuCores => NumSockets * NumCoresPerSocket;

        [JsonProperty("cluster")]
        public ClusterReference Cluster { get; set; }
        /// <summary>
        /// This is null when the cluster reference is missing, and the same holds for HostUuid
        /// below.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        override public string ClusterUuid => Cluster?.ExtId;

        [JsonProperty("host")]
        public HostReference Host { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        override public string HostUuid => Host?.ExtId;

        [JsonProperty("nics")]
        public VmNic[] VmNics { get; set; }
        /// <summary>
        /// The setter uses an "as" cast, so assigning an array whose runtime type is not VmNic[]
        /// leaves VmNics null; a VmNic[] passed as VmNicBase[] is kept.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        override public VmNicBase[] Nics { get => VmNics; set => VmNics = value as VmNic[]; }

        [JsonProperty("disks")]
        public List<VmDisk> Disks { get; set; }

        [JsonProperty("cdRoms")]
        public List<VmCdRom> CdRoms { get; set; }

        /// <summary>
        /// Serialized under guestOsName but computed from GuestTools, giving the same value as
        /// GuestOsVersion; it is null when guestTools is absent.
        /// </summary>
        [JsonProperty("guestOsName")]
        override public string GuestOs => GuestTools?.GuestOsVersion;

        [JsonProperty("isBrandingEnabled")]
        public bool? IsBrandingEnabled { get; set; }

        [JsonProperty("isAgentVm")]
        public bool? IsAgentVm { get; set; }
        /// <summary>
        /// A missing isAgentVm is treated as false.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        override public bool IsControllerVm => IsAgentVm ?? false;

        [JsonProperty("guestTools")]
        public WelrotraGuestToolsV4 GuestTools { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public bool? GuestToolsEnabled => GuestTools?.Enabled;
        [Newtonsoft.Json.JsonIgnore]
        override public bool? GuestToolsReachable => GuestTools?.IsReachable;
        [Newtonsoft.Json.JsonIgnore]
        override public bool? GuestToolsInstalled => GuestTools?.IsInstalled;
        [Newtonsoft.Json.JsonIgnore]
        override public string GuestToolsVersion => GuestTools?.Version;
        [Newtonsoft.Json.JsonIgnore]
        override public string GuestToolsAvailableVersion => GuestTools?.AvailableVersion;
        [Newtonsoft.Json.JsonIgnore]
        override public string GuestOsVersion => GuestTools?.GuestOsVersion;

        /// <summary>
        /// This always returns null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        override public bool? FlashModeEnabled => null;

        // ---- Stats ----
        [Newtonsoft.Json.JsonIgnore]
        override public double CpuUsagePercent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double CpuReadyPercent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double MemoryUsagePercent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double ReadRateKBps { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double WriteRateKBps { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double AvgIoLatencyUsecs { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public string HostName { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public string CpuModel { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public long CpuSpeed { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public bool? HasSnapshots { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskReadIops { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskReadLatencyUs { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskReadKbps { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskWriteIops { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskWriteLatencyUs { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public double VDiskWriteKbps { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        override public string[] IpAddresses { get; set; }

        /// <summary>
        /// Computes derived CPU/memory percentages and I/O rates from the applied stats.
        /// </summary>
        protected void OnStatsApplied()
        {
            // The stats are parts per million, and dividing by 10000 gives a percent: 250,000 ppm
            // becomes 25.0. A missing key yields 0.
            CpuUsagePercent = GetStat(StatKeys.CpuUsagePercent) / 10000.0;
            CpuReadyPercent = GetStat(StatKeys.CpuReadyPercent) / 10000.0;
            MemoryUsagePercent = GetStat(StatKeys.MemoryUsagePercent) / 10000.0;
            // Bandwidth and latency values are copied unscaled.
            ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
            AvgIoLatencyUsecs = GetStat(StatKeys.AvgIoLatencyUsecs);
        }

        /// <summary>
        /// These keys must match the names in the dictionary passed to ApplyStats, or the derived
        /// values read 0.
        /// </summary>
        public static class StatKeys
        {
            public const string CpuUsagePercent        = "hypervisor_cpu_usage_ppm";
            public const string CpuReadyPercent        = "hypervisor.cpu_ready_time_ppm";
            public const string MemoryUsagePercent     = "memory_usage_ppm";
            public const string ReadBandwidthKBps      = "controller_read_io_bandwidth_kBps";
            public const string WriteBandwidthKBps     = "controller_write_io_bandwidth_kBps";
            public const string AvgIoLatencyUsecs      = "controller_avg_io_latency_usecs";
        }

        // Holds the raw stat values.
        [Newtonsoft.Json.JsonIgnore]
        public Dictionary<string, double> Stats { get; set; }

        /// <summary>Returns a stat value by key. Returns 0 if not found.</summary>
        override public double GetStat(string keyName)
        {
            // Returns 0 both when Stats is null and when the key is missing, so an absent stat
            // cannot be told apart from a real zero.
            return Stats != null && Stats.TryGetValue(keyName, out double val) ? val : 0;
        }

        /// <summary>Stores live stat values and updates the derived figures.</summary>
        public void ApplyStats(Dictionary<string, double> stats)
        {
            // A null argument becomes an empty dictionary, which resets every derived figure to 0
            // instead of keeping earlier values. The caller's dictionary is kept by reference, so
            // later edits to it show in GetStat but not in the derived properties until ApplyStats
            // runs again.
            Stats = stats ?? new Dictionary<string, double>();
            // This must run after Stats is assigned, because each derived value reads through
            // GetStat.
            OnStatsApplied();
        }
    }

    // ----- Disks -----

    public class VmDisk
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        [JsonProperty("diskAddress")]
        public VmDiskAddress DiskAddress { get; set; }

        [JsonProperty("backingInfo")]
        public DiskBackingInfo BackingInfo { get; set; }
    }

    /// <summary>
    /// Disks and CD-ROMs share this address type; Index defaults to 0 when the JSON omits it.
    /// </summary>
    public class VmDiskAddress
    {
        [JsonProperty("busType")]
        public string BusType { get; set; }

        [JsonProperty("index")]
        public int Index { get; set; }
    }

    public class DiskBackingInfo
    {
        /// <summary>
        /// This is nullable, so a missing size stays null instead of reading as 0 bytes.
        /// </summary>
        [JsonProperty("diskSizeBytes")]
        public long? DiskSizeBytes { get; set; }

        [JsonProperty("storageContainer")]
        public StorageContainerReference StorageContainer { get; set; }

        [JsonProperty("sourceImage")]
        public ImageReference SourceImage { get; set; }

        [JsonProperty("vdiskUuid")]
        public string VdiskUuid { get; set; }
    }

    // ----- CD-ROMs -----

    public class VmCdRom
    {
        /// <summary>
        /// A CD-ROM uses the same address shape as a disk, but it references an ISO image instead
        /// of backing info.
        /// </summary>
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        [JsonProperty("diskAddress")]
        public VmDiskAddress DiskAddress { get; set; }

        [JsonProperty("isoImage")]
        public ImageReference IsoImage { get; set; }
    }
}
