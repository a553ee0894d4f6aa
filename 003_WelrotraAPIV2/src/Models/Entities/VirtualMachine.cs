using Newtonsoft.Json;
using Welrotra.Types.Entities;
using System.Linq;
using System.Collections.Generic;
using Welrotra.Types.Enum;
using System;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// Represents virtual machine details from Welrotra REST API v2.0.
    /// </summary>
    public class VirtualMachine : VirtualMachineBase, IEntityIdentifier
    {
        #region Properties V2-specific overrides

        /// <summary>
        /// Virtual machine UUID.
        /// </summary>
        [JsonProperty("uuid")]
        public override string Uuid { get; set; }

        /// <summary>
        /// Virtual machine name.
        /// </summary>
        [JsonProperty("vmName")]
        public override string Name { get; set; }

        /// <summary>
        /// Power state of physical machine instance of virtual machine.
        /// </summary>
        [JsonProperty("powerState")]
        public override PowerState PowerState { get; set; }

        /// <summary>
        /// Current hypervisor host UUID.
        /// </summary>
        [JsonProperty("hostUuid")]
        public override string HostUuid { get; set; }

        /// <summary>
        /// Current hypervisor host name.
        /// </summary>
        [JsonProperty("hostName")]
        public override string HostName { get; set; }

        /// <summary>
        /// Current cluster UUID.
        /// </summary>
        [JsonProperty("clusterUuid")]
        public override string ClusterUuid { get; set; }

        /// <summary>
        /// Hypervisor type where the VM is running.
        /// </summary>
        [JsonProperty("hypervisor_type")]
        public string HypervisorPlatform { get; set; }

        /// <summary>
        /// Memory allocated for this virtual machine in bytes.
        /// </summary>
        [JsonProperty("memoryCapacityInBytes")]
        public long MemoryCapacityInBytes
        {
            // Both directions go through MemoryMb, so byte values are truncated to whole
            // megabytes: setting 1,500,000 bytes stores 1 MB, and the getter then reports
            // 1,048,576 bytes.
            get { return this.MemoryMb * 1024 * 1024; }
            // Writing this property replaces MemorySizeBytes through MemoryMb, so whichever of the
            // two JSON fields is read last decides the stored size.
            set { this.MemoryMb = value / 1048576; }
        }

        /// <summary>
        /// Indicates if this virtual machine run from Welrotra image repository (NFS datastore).
        /// </summary>
        [JsonProperty("runningOnNdfs")]
        public override bool IsControllerVm { get; set; }

        /// <summary>
        /// Memory allocated for this virtual machine in bytes.
        /// </summary>
        [JsonProperty("memorySizeBytes")]
        public long MemorySizeBytes { get; set; }

        /// <summary>
        /// Memory allocated for this virtual machine in MB.
        /// Not serialized/deserialized automatically.
        /// </summary>
        [JsonIgnore]
        public override long MemoryMb
        {
            // Integer division truncates, so 1,572,864 bytes reads as 1 MB and anything under
            // 1,048,576 bytes reads as 0.
            get { return this.MemorySizeBytes / 1024 / 1024; }
            // No overflow check; a value above long.MaxValue / 1,048,576 wraps to a wrong byte
            // count.
            set { this.MemorySizeBytes = value * 1024 * 1024; } 
        }
        
        /// <summary>
        /// Number of virtual CPUs.
        /// </summary>
        [JsonProperty("num_vcpus")]
        public override long NumVcpus { get; set; }

        /// <summary>
        /// Number of CPU cores per vCPU.
        /// </summary>
        [JsonProperty("num_cores_per_vcpu")]
        public override long NumCoresPerVcpu { get; set; }

        /// <summary>
        /// Name of the operating system running on VM.
        /// </summary>
        [JsonProperty("guestOsName")]
        public override string GuestOs
        {
            // The name from JSON when one is given, else the guest tools OS version.
            get { return base.GuestOs ?? this.GuestTools?.GuestOsVersion; }
            set { base.GuestOs = value; }
        }

        /// <summary>
        /// List of IP addresses assigned to virtual machine.
        /// </summary>
        public override string[] IpAddresses { get; set; }

        /// <summary>
        /// Flash mode enabled on at least one drive.
        /// Not serialized/deserialized automatically.
        /// </summary>
        [JsonIgnore]
        public override bool? FlashModeEnabled
        {
            get
            {
                // Null rather than false signals that no disk data is present, so callers can tell
                // "unknown" from "disabled".
                if (this.DiskInfo == null || this.DiskInfo.Length == 0)
                {
                    return null;
                }

                // The VM-wide feature flag only counts when at least one disk entry exists,
                // because the empty check above returns first.
                return this.DiskInfo.Any(disk => disk.FlashModeEnabled.GetValueOrDefault()) ||
                       this.Features?.FlashMode == true;
            }
        }

        /// <summary>
        /// Details about Welrotra guest tools.
        /// </summary>
        [JsonProperty("welrotraGuestTools")]
        public WelrotraGuestToolsV2 GuestTools { get; set; }

        #endregion

        #region Properties from VirtualMachineBase

        /// <summary>
        /// Indicates if Welrotra guest tools are installed on the particular virtual machine.
        /// </summary>
        public override bool? GuestToolsEnabled
        {
            get { return this.GuestTools?.Enabled; }
        }

        /// <summary>
        /// Whether guest tools are reachable.
        /// </summary>
        public override bool? GuestToolsReachable
        {
            get { return this.GuestTools?.CommunicationLinkActive; }
        }

        /// <summary>
        /// Installed version of Welrotra guest tools.
        /// </summary>
        public override string GuestToolsVersion
        {
            get { return this.GuestTools?.InstalledVersion; }
        }

        /// <summary>
        /// Available version of Welrotra guest tools.
        /// </summary>
        public override string GuestToolsAvailableVersion
        {
            get { return this.GuestTools?.ClusterVersion; }
        }

        /// <summary>
        /// Full version name of the operating system running on VM.
        /// </summary>
        public override string GuestOsVersion
        {
            get { return this.GuestTools?.GuestOsVersion; }
        }

        #endregion

        /// <summary>
        /// Helper method to populate the properties from dynamic data.
        /// Should only be used with API V2 data.
        /// </summary>
        /// <param name="targetEntity">Entity to apply the values calculated from the statistics to.</param>
        private void UpdateFromDynamicData(VirtualMachine targetEntity)
        {
            // Stats are in parts per million; dividing by 10,000 gives a percentage, e.g. 250,000
            // ppm becomes 25.0.
            double hypervisorCpuUsage = GetStat(StatKeys.CpuUsagePpm) / 10000.0D;
            // Zero also means missing, unparsable or absent stats, so only positive values
            // overwrite the target and a real reading of 0 is never applied.
            if (hypervisorCpuUsage > 0)
            {
                targetEntity.CpuUsagePercent = hypervisorCpuUsage;
            }

            // Same ppm-to-percent scaling: 50,000 ppm becomes 5.0 percent ready time.
            double cpuReadyTimePct = GetStat(StatKeys.CpuReadyTimePpm) / 10000.0D;
            if (cpuReadyTimePct > 0)
            {
                targetEntity.CpuReadyPercent = cpuReadyTimePct;
            }

            // Same ppm-to-percent scaling: 600,000 ppm becomes 60.0 percent memory usage.
            double memoryUsage = GetStat(StatKeys.MemoryUsagePpm) / 10000.0D;
            if (memoryUsage > 0)
            {
                targetEntity.MemoryUsagePercent = memoryUsage;
            }

            // Bandwidth and latency stats are taken as reported, with no unit scaling.
            double readRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            if (readRateKBps > 0)
            {
                targetEntity.ReadRateKBps = readRateKBps;
            }

            double writeRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
            if (writeRateKBps > 0)
            {
                targetEntity.WriteRateKBps = writeRateKBps;
            }

            double ioLatency = GetStat(StatKeys.AvgIoLatencyUsecs);
            if (ioLatency > 0)
            {
                targetEntity.AvgIoLatencyUsecs = ioLatency;
            }

            // Uses this entity's counts, not the target's; for example 4 vCPUs with 2 cores each
            // gives 8. The cast to int truncates products beyond int range.
            int totalCpuCores = (int)(this.NumVcpus * this.NumCoresPerVcpu);
            if (totalCpuCores > 0)
            {
                targetEntity.TotalCpuCores = totalCpuCores;
            }
        }

        #region Properties V2-specific

        /// <summary>
        /// Details about VM NICs from API v2.
        /// </summary>
        [JsonProperty("vm_nics")]
        public VmNic[] VmNics { get; set; }

        /// <summary>
        /// Details about NICs supplied with dependent class.
        /// </summary>
        [JsonIgnore]
        public override VmNicBase[] Nics
        {
            get { return this.VmNics; }
            // Only an actual VmNic[] is kept; any other VmNicBase array type makes the cast yield
            // null and clears VmNics.
            set { this.VmNics = value as VmNic[]; }
        }

        /// <summary>
        /// List of disks attached to VM.
        /// </summary>
        [JsonProperty("vm_disk_info")]
        public VmDiskInfo[] DiskInfo { get; set; }

        /// <summary>
        /// Enabled VM features.
        /// </summary>
        [JsonProperty("vmFeatures")]
        public VmFeatures Features { get; set; }

        /// <summary>
        /// Dictionary of various statistics.
        /// </summary>
        [JsonProperty("stats")]
        public Dictionary<string, string> Stats { get; set; }

        #endregion

        #region Properties from VirtualMachine

        /// <summary>
        /// Current CPU utilization as percentage.
        /// </summary>
        public override double CpuUsagePercent { get; set; }

        /// <summary>
        /// An average CPU ready time in percents.
        /// </summary>
        public override double CpuReadyPercent { get; set; }

        /// <summary>
        /// Gets current memory utilization as percentage.
        /// </summary>
        public override double MemoryUsagePercent { get; set; }

        /// <summary>
        /// Current speed of reading from all virtual disks combined, KBps.
        /// </summary>
        public override double ReadRateKBps { get; set; }

        /// <summary>
        /// Current speed of writing to all virtual disks combined, KBps.
        /// </summary>
        public override double WriteRateKBps { get; set; }

        /// <summary>
        /// Average I/O latency in microseconds across all virtual disks.
        /// </summary>
        public override double AvgIoLatencyUsecs { get; set; }

        /// <summary>
        /// Model of CPUs inside instance.
        /// </summary>
        public override string CpuModel { get; set; }

        /// <summary>
        /// Clock frequency of virtual CPU cores.
        /// </summary>
        public override long CpuSpeed { get; set; }

        /// <summary>
        /// IOPS from all VM disks.
        /// </summary>
        public override double VDiskReadIops { get; set; }

        /// <summary>
        /// Latency of reads from all VM disks measured in microseconds.
        /// </summary>
        public override double VDiskReadLatencyUs { get; set; }

        /// <summary>
        /// Reads from all VM disks in kilobytes per second.
        /// </summary>
        public override double VDiskReadKbps { get; set; }

        /// <summary>
        /// IOPS written to all VM disks.
        /// </summary>
        public override double VDiskWriteIops { get; set; }

        /// <summary>
        /// Latency of writes from all VM disks measured in microseconds.
        /// </summary>
        public override double VDiskWriteLatencyUs { get; set; }

        /// <summary>
        /// Data written to all VM disks.
        /// </summary>
        public override double VDiskWriteKbps { get; set; }

        #endregion

        /// <summary>
        /// Obtains stat value by its name.
        /// </summary>
        /// <param name="keyName">Name of the stat value to look for.</param>
        /// <returns>Value of the found stat.</returns>
        public override double GetStat(string keyName)
        {
            return ParseStat(Stats, keyName);
        }

        /// <summary>
        /// Updates non-null values of the current entity to another.
        /// Safe for controller VM entities.
        /// </summary>
        /// <param name="target">Entity to apply the properties to.</param>
        public void ApplyTo(VirtualMachine target)
        {
            // Each field is filled only when the source has a value and the target lacks one; the
            // target's existing data always wins.
            if (!string.IsNullOrEmpty(this.Uuid))
            {
                if (string.IsNullOrEmpty(target.Uuid))
                {
                    target.Uuid = this.Uuid;
                }
            }

            if (!string.IsNullOrEmpty(this.Name))
            {
                if (string.IsNullOrEmpty(target.Name))
                {
                    target.Name = this.Name;
                }
            }

            if (this.PowerState != PowerState.Unknown)
            {
                if (target.PowerState == PowerState.Unknown)
                {
                    target.PowerState = this.PowerState;
                }
            }

            if (!string.IsNullOrEmpty(this.HostUuid))
            {
                if (string.IsNullOrEmpty(target.HostUuid))
                {
                    target.HostUuid = this.HostUuid;
                }
            }

            if (!string.IsNullOrEmpty(this.ClusterUuid))
            {
                if (string.IsNullOrEmpty(target.ClusterUuid))
                {
                    target.ClusterUuid = this.ClusterUuid;
                }
            }

            if (!string.IsNullOrEmpty(this.HostName))
            {
                if (string.IsNullOrEmpty(target.HostName))
                {
                    target.HostName = this.HostName;
                }
            }

            // Once either side marks the VM as a controller VM, the target keeps that flag; it is
            // never cleared here.
            if (!target.IsControllerVm)
            {
                target.IsControllerVm = this.IsControllerVm;
            }

            // Memory and CPU counts are copied for every VM but controller VMs, and only into
            // zeroed target fields.
            if (!target.IsControllerVm)
            {
                if (this.MemorySizeBytes > 0)
                {
                    if (target.MemorySizeBytes == 0)
                    {
                        target.MemorySizeBytes = this.MemorySizeBytes;
                    }
                }

                if (this.NumVcpus > 0)
                {
                    if (target.NumVcpus == 0)
                    {
                        target.NumVcpus = this.NumVcpus;
                    }
                }

                if (this.NumCoresPerVcpu > 0)
                {
                    if (target.NumCoresPerVcpu == 0)
                    {
                        target.NumCoresPerVcpu = this.NumCoresPerVcpu;
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.GuestOs))
            {
                if (string.IsNullOrEmpty(target.GuestOs))
                {
                    target.GuestOs = this.GuestOs;
                }
            }

            if (!string.IsNullOrEmpty(this.HypervisorPlatform))
            {
                if (string.IsNullOrEmpty(target.HypervisorPlatform))
                {
                    target.HypervisorPlatform = this.HypervisorPlatform;
                }
            }

            if (this.GuestTools != null)
            {
                if (target.GuestTools == null)
                {
                    // Reference assignments here and below share the same objects between source
                    // and target, so later edits to one are seen through the other.
                    target.GuestTools = this.GuestTools;
                }
            }

            if (this.DiskInfo != null && this.DiskInfo.Length > 0)
            {
                if (target.DiskInfo == null || target.DiskInfo.Length == 0)
                {
                    target.DiskInfo = this.DiskInfo;
                }
            }

            if (this.Features != null)
            {
                if (target.Features == null)
                {
                    target.Features = this.Features;
                }
            }

            if (this.VmNics != null && this.VmNics.Length > 0)
            {
                if (target.VmNics == null || target.VmNics.Length == 0)
                {
                    target.VmNics = this.VmNics;
                }
            }

            if (this.Stats != null && this.Stats.Count > 0)
            {
                if (target.Stats == null || target.Stats.Count == 0)
                {
                    target.Stats = this.Stats;
                }
            }

            if (this.IpAddresses != null && this.IpAddresses.Length > 0)
            {
                if (target.IpAddresses == null || target.IpAddresses.Length == 0)
                {
                    target.IpAddresses = this.IpAddresses;
                }
            }

            // Must run after the merge so the target holds its final values; the stats are still
            // read from this source, not from the merged target.
            this.UpdateFromDynamicData(target);
        }

        /// <summary>
        /// Various stat item names for virtual machines.
        /// </summary>
        public static class StatKeys
        {
            /// <summary>
            /// Percentage CPU usage of this VM. Specified in parts per million (ppm) 
            /// with 1000000 ppm signifying that all available CPU resources are consumed.
            /// </summary>
            public const string CpuUsagePpm = "hypervisor_cpu_usage_ppm";

            /// <summary>
            /// The percentage CPU ready of this VM. Specified in parts per million (ppm) 
            /// with 1000000 ppm signifying all the CPU is ready.
            /// </summary>
            public const string CpuReadyTimePpm = "hypervisor.cpu_ready_time_ppm";

            /// <summary>
            /// Percentage memory usage of this VM. Specified in parts per million (ppm) 
            /// with 1000000 ppm signifying that all available memory is consumed.
            /// </summary>
            public const string MemoryUsagePpm = "guest.memory_usage_ppm";

            /// <summary>
            /// Information is collected either every 90 sec or when the value changes. Both sampling and emitting is done every 90 sec.
            /// Total bytes read in kilobytes per second from the virtual disks of this VM.
            /// </summary>
            public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";

            /// <summary>
            /// Information is collected either every 90 sec or when the value changes. Both sampling and emitting is done every 90 sec.
            /// Total bytes written in kilobytes per second to the virtual disks of this VM.
            /// </summary>
            public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";

            /// <summary>
            /// Information is collected either every 90 sec or when the value changes.  Both sampling and emitting is done every 90 sec.
            /// Average I/O latency in micro seconds across virtual disks of this VM.
            /// </summary>
            public const string AvgIoLatencyUsecs = "controller_avg_io_latency_usecs";
        }
    }
}
