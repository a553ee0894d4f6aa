/*
 * Maps a virtual disk's JSON, read through Newtonsoft.Json, onto the overrides of VDiskBase, plus
 * a raw Stats dictionary of string counters. When deserialization finishes, the OnDeserialized
 * hook reads six counters from Stats through GetStat and stores them as doubles in the IOPS,
 * latency and rate properties. The read and write bandwidth overrides are views over the two rate
 * properties, so they share one value each.
 */
using System.Collections.Generic;
using Welrotra.Types.Entities;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Welrotra.API.V2.Models.Entities
{
    public class VDisk : VDiskBase, IEntityIdentifier
    {
        [JsonProperty("uuid")]
        public override string Uuid { get; set; }
        [JsonProperty("welrotra_nfsfile_path")]
        public string NfsFilePath { get; set; }
        [JsonProperty("attached_vmname")]
        public override string AttachedVmName { get; set; }
        [JsonProperty("attached_vm_uuid")]
        public override string VmUuid { get; set; }
        [JsonProperty("cluster_uuid")]
        public override string ClusterUuid { get; set; }
        [JsonProperty("disk_address")]
        public override string DiskAddress { get; set; }
        [JsonProperty("disk_capacity_in_bytes")]
        public override long DiskCapacityInBytes { get; set; }
        [JsonProperty("flash_mode_enabled")]
        public override bool? FlashModeEnabled { get; set; }
        [JsonProperty("storage_container_id")]
        public string StorageContainerId { get; set; }
        [JsonProperty("storage_container_uuid")]
        public override string StorageContainerUuid { get; set; }
        [JsonProperty("virtual_disk_id")]
        public string VirtualDiskId { get; set; }
        [JsonProperty("stats")]
        public Dictionary<string, string> Stats { get; set; }
        /// <summary>
        /// With no JsonProperty, these properties bind under their own member names, and any JSON
        /// values for the six metrics below are overwritten by OnDeserializedMethod.
        /// </summary>
        public override string DatastoreName { get; set; }
        public override double ReadIops { get; set; }
        public override double WriteIops { get; set; }
        public override double ReadLatencyUsecs { get; set; }
        public override double WriteLatencyUsecs { get; set; }
        public double ReadRateKBps { get; set; }
        /// <summary>
        /// Both getter and setter forward to ReadRateKBps, so setting either name changes the value
        /// seen through the other.
        /// </summary>
        public override double ReadBandwidthKBps
        {
            get { return ReadRateKBps; }
            set { ReadRateKBps = value; }
        }

        public double WriteRateKBps { get; set; }
        /// <summary>
        /// Shares its value with WriteRateKBps in the same way the read pair does.
        /// </summary>
        public override double WriteBandwidthKBps
        {
            get { return WriteRateKBps; }
            set { WriteRateKBps = value; }
        }

        /// <summary>
        /// A missing dictionary, a missing key or an unparsable value all give 0, so an absent
        /// counter cannot be told apart from a true zero. Parsing uses the invariant culture, so
        /// "1.5" reads the same on every locale.
        /// </summary>
        public override double GetStat(string keyName)
        {
            return ParseStat(Stats, keyName);
        }

        /// <summary>
        /// Newtonsoft runs this after every JSON property is assigned, so Stats is already filled
        /// when the counters are copied out of it.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            ReadIops = GetStat(StatKeys.ReadIops);
            WriteIops = GetStat(StatKeys.WriteIops);
            ReadLatencyUsecs = GetStat(StatKeys.ReadLatencyUsecs);
            WriteLatencyUsecs = GetStat(StatKeys.WriteLatencyUsecs);
            // The rate properties are set here, and the bandwidth overrides read these same
            // values.
            ReadRateKBps = GetStat(StatKeys.ReadBandwidthKBps);
            WriteRateKBps = GetStat(StatKeys.WriteBandwidthKBps);
        }

        /// <summary>
        /// These strings are the lookup keys into Stats, so changing one changes which counter
        /// fills the matching property.
        /// </summary>
        public static class StatKeys
        {
            public const string ReadIops = "controller_num_read_iops";
            public const string WriteIops = "controller_num_write_iops";
            public const string ReadLatencyUsecs = "controller_avg_read_io_latency_usecs";
            public const string WriteLatencyUsecs = "controller_avg_write_io_latency_usecs";
            public const string ReadBandwidthKBps = "controller_read_io_bandwidth_kBps";
            public const string WriteBandwidthKBps = "controller_write_io_bandwidth_kBps";
        }
    }
}
