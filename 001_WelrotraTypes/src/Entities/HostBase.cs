using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Welrotra.Types.Enum;

namespace Welrotra.Types.Entities
{
    /// <summary>
    /// Entity that represents Host
    /// representing a Welrotra Hypervisor Host
    /// </summary>
    public abstract class HostBase : BaseEntity, IEntityIdentifier
    {
        /// <summary>
        /// Entity type for the object
        /// </summary>
        public override EntityType EntityType
        {
            // Always reports Host for every instance. The override is not sealed, so a derived
            // type may still replace it.
            get { return EntityType.Host; }
        }

        /// <summary>
        /// Host Name
        /// </summary>
        public virtual string Name { get; set; }

        /// <summary>
        /// Number of CPU cores
        /// </summary>
        public virtual long? NumCpuCores { get; set; }

        /// <summary>
        /// Number of CPU threads
        /// </summary>
        public virtual long NumCpuThreads { get; set; }

        /// <summary>
        /// Number of CPU sockets
        /// </summary>
        public virtual long? NumCpuSockets { get; set; }

        /// <summary>
        /// CPU model
        /// </summary>
        public virtual string CpuModel { get; set; }

        /// <summary>
        /// CPU frequency in Hertz
        /// </summary>
        public virtual long CpuFrequencyInHz { get; set; }

        /// <summary>
        /// Memory capacity in bytes
        /// </summary>
        public virtual long? MemoryCapacityInBytes { get; set; }

        /// <summary>
        /// Cluster UUID, which host is a part of
        /// </summary>
        public virtual string ClusterUuid { get; set; }

        /// <summary>
        /// True if this host is in maintenance mode
        /// </summary>
        public virtual bool? HostInMaintenanceMode { get; set; }

        /// <summary>
        /// Hypervisor type
        /// </summary>
        public virtual string HypervisorType { get; set; }

        /// <summary>
        /// Host maintenance mode reason
        /// </summary>
        public virtual string HostMaintenanceModeReason { get; set; }

        /// <summary>
        /// Hypervisor's full name
        /// </summary>
        public virtual string HypervisorFullName { get; set; }

        /// <summary>
        /// Hypervisor's address
        /// </summary>
        public virtual string HypervisorAddress { get; set; }

        /// <summary>
        /// Block serial number
        /// </summary>
        public virtual string BlockSerial { get; set; }

        /// <summary>
        /// Block model name
        /// </summary>
        public virtual string BlockModelName { get; set; }

        /// <summary>
        /// Boot time in usecs
        /// </summary>
        public virtual long? BootTimeInUsecs { get; set; }

        /// <summary>
        /// BIOS Version
        /// </summary>
        public virtual string BiosVersion { get; set; }

        /// <summary>
        /// BIOS Model
        /// </summary>
        public virtual string BiosModel { get; set; }

        /// <summary>
        /// Number of VMs
        /// </summary>
        public virtual int NumVms { get; set; }

        /// <summary>
        /// Hyper-threading enabled
        /// </summary>
        public virtual bool HyperThreadingEnabled { get; set; }
        
        /// <summary>
        /// CPU Usage in PERCENT
        /// </summary>
        public virtual double CpuUsagePercent { get; set; }

        /// <summary>
        /// Memory Usage in PERCENT
        /// </summary>
        public virtual double MemoryUsagePercent { get; set; }

        /// <summary>
        /// Avg. Latency in USECS
        /// </summary>
        public virtual double AvgIoLatencyUsecs { get; set; }

        /// <summary>
        /// Read rate in KBps
        /// </summary>
        public virtual double ReadRateKBps { get; set; }

        /// <summary>
        /// Write rate in KBps
        /// </summary>
        public virtual double WriteRateKBps { get; set; }

        /// <summary>
        /// NTP Server List
        /// </summary>
        public virtual string[] NtpServers { get; set; }

        /// <summary>
        /// Base lookup for a named statistic. The method is virtual, so a derived host type may
        /// override it to map a key to a figure.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            // keyName is never read here, so a null, empty or unrecognised key gives 0 just as a
            // known one does. A caller cannot tell a missing statistic from a real zero.
            return 0;
        }
    }
}
