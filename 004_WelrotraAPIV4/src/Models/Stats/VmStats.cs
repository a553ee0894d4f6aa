/*
 * Newtonsoft.Json models for per-VM statistics: an external id plus a list of sample tuples, each
 * holding nullable counters. Convenience properties marked JsonIgnore sit on top of the raw fields
 * and are never serialized. The CPU and memory properties turn parts-per-million into percentages.
 * The bandwidth and latency properties take the controller figure first, fall back to the
 * hypervisor figure, and end at 0.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.API.V4.Models.Stats
{
    public class VmStats
    {
        [JsonProperty("extId")]
        public string ExtId { get; set; }

        [JsonProperty("stats")]
        public List<VmStatsTuple> Stats { get; set; }

        [JsonIgnore]
        public VmStatsTuple LatestStats => Stats?.Count > 0 ? Stats[Stats.Count - 1] : null;
    }

    public class VmStatsTuple
    {
        [JsonProperty("timestamp")]
        public string Timestamp { get; set; }

        [JsonProperty("hypervisorCpuUsagePpm")]
        public long? HypervisorCpuUsagePpm { get; set; }

        [JsonProperty("hypervisorCpuReadyTimePpm")]
        public long? HypervisorCpuReadyTimePpm { get; set; }

        [JsonProperty("hypervisorMemoryUsagePpm")]
        public long? HypervisorMemoryUsagePpm { get; set; }

        [JsonProperty("guestMemoryUsagePpm")]
        public long? GuestMemoryUsagePpm { get; set; }

        [JsonProperty("controllerAvgIoLatencyMicros")]
        public long? ControllerAvgIoLatencyMicros { get; set; }

        [JsonProperty("controllerAvgReadIoLatencyMicros")]
        public long? ControllerAvgReadIoLatencyMicros { get; set; }

        [JsonProperty("controllerAvgWriteIoLatencyMicros")]
        public long? ControllerAvgWriteIoLatencyMicros { get; set; }

        [JsonProperty("controllerReadIoBandwidthKbps")]
        public long? ControllerReadIoBandwidthKbps { get; set; }

        [JsonProperty("controllerWriteIoBandwidthKbps")]
        public long? ControllerWriteIoBandwidthKbps { get; set; }

        [JsonProperty("controllerIoBandwidthKbps")]
        public long? ControllerIoBandwidthKbps { get; set; }

        [JsonProperty("hypervisorReadIoBandwidthKbps")]
        public long? HypervisorReadIoBandwidthKbps { get; set; }

        [JsonProperty("hypervisorWriteIoBandwidthKbps")]
        public long? HypervisorWriteIoBandwidthKbps { get; set; }

        [JsonProperty("hypervisorIoBandwidthKbps")]
        public long? HypervisorIoBandwidthKbps { get; set; }

        [JsonProperty("hypervisorAvgIoLatencyMicros")]
        public long? HypervisorAvgIoLatencyMicros { get; set; }

        [JsonProperty("controllerNumIops")]
        public long? ControllerNumIops { get; set; }

        [JsonProperty("controllerNumReadIops")]
        public long? ControllerNumReadIops { get; set; }

        [JsonProperty("controllerNumWriteIops")]
        public long? ControllerNumWriteIops { get; set; }

        [JsonProperty("hypervisorNumIops")]
        public long? HypervisorNumIops { get; set; }

        [JsonProperty("hypervisorNumReadIops")]
        public long? HypervisorNumReadIops { get; set; }

        [JsonProperty("hypervisorNumWriteIops")]
        public long? HypervisorNumWriteIops { get; set; }

        // Computed properties
        [JsonIgnore]
        public double CpuUsagePercent => (HypervisorCpuUsagePpm ?? 0) / 10000.0;

        [JsonIgnore]
        public double CpuReadyPercent => (HypervisorCpuReadyTimePpm ?? 0) / 10000.0;

        [JsonIgnore]
        public double MemoryUsagePercent => (HypervisorMemoryUsagePpm ?? 0) / 10000.0;

        [JsonIgnore]
        public double ReadRateKBps => ControllerReadIoBandwidthKbps ?? HypervisorReadIoBandwidthKbps ?? 0;

        [JsonIgnore]
        public double WriteRateKBps => ControllerWriteIoBandwidthKbps ?? HypervisorWriteIoBandwidthKbps ?? 0;

        [JsonIgnore]
        public double AvgIoLatencyUsecs => ControllerAvgIoLatencyMicros ?? HypervisorAvgIoLatencyMicros ?? 0;
    }
}
