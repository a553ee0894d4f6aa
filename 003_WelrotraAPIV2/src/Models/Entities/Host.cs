using System;
using System.Runtime.Serialization;
using Welrotra.Types.Entities;
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Information about an instance of running hypervisor. It gets listed as a compute only node (i.e. a host) in the prism UI.
    /// Use this entity to get information about the host, managed by the cluster.
    /// Used in REST API v2.0 calls starting from /hosts.
    /// </summary>
    public class Host: HostBase, IEntityIdentifier
    {
        // Stat key names used in the stat map for hosts.
        public static class StatKeys
        {
            /// <summary>
            /// These keys index Stats, not UsageStats. The "ppm" values are parts per million and
            /// are divided by 10000 to give percent.
            /// </summary>
            public const string CpuUsagePpm = "hypervisor_cpu_usage_ppm";
            public const string MemoryUsagePpm = "hypervisor_memory_usage_ppm";
            public const string AvgIoLatencyUsecs = "controller_avg_io_latency_usecs";
            public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
            public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
            public const string TransmittedBytes = "hypervisor_num_transmitted_bytes";
            public const string ReceivedBytes = "hypervisor_num_received_bytes";
        }

        /// <summary>
        /// Hypervisor maintenance mode.
        /// </summary>
        private const string ENTERED_MAINTENANCE_MODE = "kEnteredMaintenanceMode";

        // Unique identifier for the host.
        // Read-only.

        [JsonProperty("uuid")]
        public override String Uuid { get; set; }

        // Hostname.
        // Read-only.

        [JsonProperty("name")]
        public override String Name { get; set; }

        // Number of CPU cores.
        // Read-only.

        [JsonProperty("num_cpu_cores")]
        public override long? NumCpuCores { get; set; }

        // Memory size in bytes.
        // Read-only.

        [JsonProperty("memory_capacity_in_bytes")]
        public override long? MemoryCapacityInBytes { get; set; }

        // Total number of vms on this host, may or may not be running.
        // Read-only.

        [JsonProperty("num_vms")]
        public override Int32 NumVms { get; set; }

        // CPU model for example Intel(R) Xeon(R) CPU E5-2620 v2 @ 2.10GHz.
        // Read-only.

        [JsonProperty("cpu_model")]
        public override String CpuModel { get; set; }

        // Total number of CPU threads
        // Read-only.
        [JsonProperty("num_cpu_threads")]
        public override long NumCpuThreads { get; set; }

        // Total number of physical CPU sockets.
        // Read-only.
        [JsonProperty("num_cpu_sockets")]
        public override long? NumCpuSockets { get; set; }

        // Frequency of CPU(s) in Hz.
        // Read-only.

        [JsonProperty("cpu_frequency_in_hz")]
        public override long CpuFrequencyInHz { get; set; }

        // Amount of CPU available in HZ.
        // Read-only.

        [JsonProperty("cpu_capacity_in_hz")]
        public long CpuCapacityInHz { get; set; }

        // BIOS version.
        // Read-only.

        [JsonProperty("bios_version")]
        public override String BiosVersion { get; set; }

        // BIOS model.
        // Read-only.

        [JsonProperty("bios_model")]
        public override String BiosModel { get; set; }

        // Block serial.
        // Read-only.

        [JsonProperty("block_serial")]
        public override String BlockSerial { get; set; }

        /// <summary>
        /// Unlike BlockModelName, this is not an override, so it exists only on this type.
        /// </summary>
        [JsonProperty("block_model")]
        public String BlockModel { get; set; }

        // Block model name.
        // Read-only.

        [JsonProperty("block_model_name")]
        public override String BlockModelName { get; set; }

        // Time when the host last boot in microseconds.
        // Read-only.

        [JsonProperty("boot_time_in_usecs")]
        public override long? BootTimeInUsecs { get; set; }

        // Hypervisor address of the host.
        // Read-only.

        [JsonProperty("hypervisor_address")]
        public override String HypervisorAddress { get; set; }

        // Complete version of the hypervisor.
        // Read-only.

        [JsonProperty("hypervisor_full_name")]
        public override String HypervisorFullName { get; set; }

        // Hypervisor type.
        [JsonProperty("hypervisor_type")]
        public override String HypervisorType { get; set; }

        // Hypervisor state.
        [JsonProperty("hypervisor_state")]
        public String HypervisorState { get; set; }

        // be it normal | entered_maintenance_mode | preparing_to_enter_maintenance_mode etc.

        // State of the host.
        // Read-only.

        [JsonProperty("state")]
        public String State { get; set; }

        // Host maintenance mode reason (if any).
        // Read-only.

        [JsonProperty("host_maintenance_mode_reason")]
        public override String HostMaintenanceModeReason { get; set; }

        // Host maintenance mode state.
        // Read-only.

        [JsonProperty("host_in_maintenance_mode")]
        public override System.Nullable<Boolean> HostInMaintenanceMode { get; set; }

        // The universally unique identifier associated with the cluster
        // composed of all the nodes in this host.
        [JsonProperty("cluster_uuid")]
        public override String ClusterUuid { get; set; }

        // Describes various counter stats about the host like those
        // objects outlined in the APIMap_Object_Description 

        [JsonProperty("stats")]
        public System.Collections.Generic.Dictionary<String,String> Stats { get; set; }


        // Describes resource usage statistics. Ex: CPU usage, memory usage is
        // reflected in this parameter.

        [JsonProperty("usage_stats")]
        public System.Collections.Generic.Dictionary<String,String> UsageStats { get; set; }

        // Percent of physical cpu being used by the hypervisor.

        public override double CpuUsagePercent { get; set; }

        // Percent of physical memory being used by the hypervisor itself.

        public override double MemoryUsagePercent { get; set; }

        // Avg. latency of I/Os on this controller.

        public override double AvgIoLatencyUsecs { get; set; }

        // Read I/O bandwidth of this controller.

        public override double ReadRateKBps { get; set; }

        // Write I/O bandwidth of this controller.

        public override double WriteRateKBps  { get; set; }

        // Network throughput in bytes/sec.

        public double NetworkThroughputBytes  { get; set; }

        // True if hyper-threading is enabled.
        public override bool HyperThreadingEnabled { get; set; }

        // List of ntp servers.
        public override String[] NtpServers { get; set; }


        /// <summary>
        /// Returns 0.0 when Stats is null, the key is missing, or the text does not parse, so
        /// callers cannot tell an absent stat from a real zero. The text is parsed with the invariant
        /// culture's number format.
        /// </summary>
        public override double GetStat(String keyName)
        {
            return ParseStat(Stats, keyName);
        }

        /// <summary>
        /// Runs after Json.NET has filled the properties. It derives the unannotated figures from
        /// Stats and turns zero counters into null, meaning "unknown". Those derived properties
        /// carry no JsonProperty, so they come only from this step.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // ppm == 1/1000000
            // Convert the cpu usage to percents, e.g. 250000 ppm becomes 25.0 percent.
            CpuUsagePercent = GetStat(StatKeys.CpuUsagePpm)/10000;
            // Convert the memory usage to percents.
            MemoryUsagePercent = GetStat(StatKeys.MemoryUsagePpm)/10000;
            // Update io latency.
            AvgIoLatencyUsecs = GetStat(StatKeys.AvgIoLatencyUsecs);
            // Update read rate.
            ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            // Update write rate.
            WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
            // Update network throughput, e.g. transmitted 1000 plus received 500 gives 1500.
            NetworkThroughputBytes = GetStat(StatKeys.TransmittedBytes) + GetStat(StatKeys.ReceivedBytes);
            // Update hyper-threading. A null or zero core count falls back to 0, so any positive
            // thread count then reports hyper-threading enabled.
            HyperThreadingEnabled = NumCpuThreads > (NumCpuCores ?? 0);
            // Update maintenance mode
            if (!String.IsNullOrEmpty(HypervisorState))
            {
                // This only runs when HypervisorState is non-empty. Otherwise the deserialized
                // host_in_maintenance_mode value is kept. Any non-empty state other than the
                // maintenance constant sets false, overriding the JSON value.
                HostInMaintenanceMode = (HypervisorState == ENTERED_MAINTENANCE_MODE);
            }
            // Update boot time.
            if (BootTimeInUsecs == 0)
            {
                // Zero boot time means "not reported" and becomes null.
                BootTimeInUsecs = null;
            }
            // Update num CPU cores.
            if (NumCpuCores == 0)
            {
                // Nulling zero cores after HyperThreadingEnabled is computed leaves that flag
                // unaffected. Code that reads NumCpuCores later must handle null.
                NumCpuCores = null;
            }
            // Update memory capacity.
            if (MemoryCapacityInBytes == 0)
            {
                // Zero memory capacity is treated as unknown, the same as a zero boot time.
                MemoryCapacityInBytes = null;
            }
        }
    }
}
