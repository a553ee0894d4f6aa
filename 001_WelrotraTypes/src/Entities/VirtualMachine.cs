/*
 * Describes a virtual machine record: an abstract base with identity, placement, sizing, guest
 * tools state and performance figures, plus classes that Newtonsoft.Json fills from snake_case
 * keys for disks, disk addresses, features and guest tool applications. VmDiskInfo nests a
 * DiskAddress, and VirtualMachineBase holds an array of the abstract VmNicBase. Apart from
 * GetStat, every member is a settable property with no logic.
 */
using Welrotra.Types.Enum;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.Types.Entities
{
    /// <summary>
    /// Every property is virtual and has no JsonProperty attribute here, so a derived type can
    /// override any of them.
    /// </summary>
    public abstract class VirtualMachineBase : BaseEntity, IEntityIdentifier
    {
        /// <summary>
        /// Fixed per type: every virtual machine reports EntityType.VirtualMachine.
        /// </summary>
        public override EntityType EntityType => EntityType.VirtualMachine;
        public virtual string Name { get; set; }
        /// <summary>
        /// Stays PowerState.Unknown, the value 0, until set.
        /// </summary>
        public virtual PowerState PowerState { get; set; }
        public virtual string HostUuid { get; set; }
        public virtual string ClusterUuid { get; set; }
        public virtual long NumVcpus { get; set; }              
        public virtual long NumCoresPerVcpu { get; set; }       
        public virtual long MemoryMb { get; set; }              
        public virtual string GuestOs { get; set; }             
        public virtual string[] IpAddresses { get; set; }           
        public virtual VmNicBase[] Nics { get; set; }               
        public virtual string HostName { get; set; }                
        /// <summary>
        /// Nullable flags keep null for "not reported", apart from an explicit false;
        /// IsControllerVm is a plain bool and defaults to false.
        /// </summary>
        public virtual bool? GuestToolsEnabled { get; set; }       
        public virtual bool? GuestToolsReachable { get; set; }  
        public virtual bool? GuestToolsInstalled { get; set; }    
        public virtual string GuestToolsVersion { get; set; }   
        public virtual string GuestToolsAvailableVersion { get; set; }  
        public virtual string GuestOsVersion { get; set; }      
        public virtual bool IsControllerVm { get; set; }          
        public virtual bool? FlashModeEnabled { get; set; }         
        public virtual long TotalCpuCores { get; set; }         
        public virtual double CpuUsagePercent { get; set; }     
        public virtual double CpuReadyPercent { get; set; }     
        public virtual double MemoryUsagePercent { get; set; }  
        public virtual double AvgIoLatencyUsecs { get; set; }   
        public virtual double ReadRateKBps { get; set; }        
        public virtual double WriteRateKBps { get; set; }       
        public virtual string CpuModel { get; set; }            
        public virtual long CpuSpeed { get; set; }              
        public virtual bool? HasSnapshots { get; set; }          
        public virtual double VDiskReadIops { get; set; }       
        public virtual double VDiskReadLatencyUs { get; set; }  
        public virtual double VDiskReadKbps { get; set; }       
        public virtual double VDiskWriteIops { get; set; }      
        public virtual double VDiskWriteLatencyUs { get; set; } 
        public virtual double VDiskWriteKbps { get; set; }      
        /// <summary>
        /// Returns 0 for any key, including null, unless a derived type overrides it, so a zero
        /// does not show whether the key was known.
        /// </summary>
        public virtual double GetStat(string keyName)
        {
            return 0;
        }
    }

    /// <summary>
    /// Nullable members stay null when their key is absent from the JSON, so a missing size reads
    /// as null rather than 0.
    /// </summary>
    public class VmDiskInfo
    {
        [JsonProperty("flash_mode_enabled")]
        public bool? FlashModeEnabled { get; set; }
        [JsonProperty("disk_address")]
        public DiskAddress DiskAddress { get; set; }
        [JsonProperty("is_cdrom")]
        public bool? IsCdrom { get; set; }
        [JsonProperty("size")]
        public long? SizeBytes { get; set; }
        [JsonProperty("storage_container_uuid")]
        public string StorageContainerUuid { get; set; }
    }

    public class DiskAddress
    {
        [JsonProperty("device_bus")]
        public string DeviceBus { get; set; }
        [JsonProperty("device_index")]
        public int DeviceIndex { get; set; }
        [JsonProperty("vmdisk_uuid")]
        public string VmDiskUuid { get; set; }
    }

    public class VmFeatures
    {
        /// <summary>
        /// Maps an upper-case key, unlike the snake_case keys elsewhere.
        /// </summary>
        [JsonProperty("FLASH_MODE")]
        public bool? FlashMode { get; set; }
    }

    public class WelrotraGuestToolsApplications
    {
        [JsonProperty("vss_snapshot")]
        public bool? VssSnapshot { get; set; }
        [JsonProperty("file_level_restore")]
        public bool? FileLevelRestore { get; set; }
    }

    /// <summary>
    /// Abstract, so Newtonsoft.Json cannot create it by itself; filling Nics from JSON needs a
    /// concrete subclass or a converter.
    /// </summary>
    public abstract class VmNicBase
    {
        public virtual string MacAddress { get; set; }
        public virtual string NetworkUuid { get; set; }
        public virtual string Model { get; set; }
        public virtual List<string> IpAddresses { get; set; }
    }
}
