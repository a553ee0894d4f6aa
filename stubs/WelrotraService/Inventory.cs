// Stand-in for the Welrotra management service: the inventory it serves, read from a JSON file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace WelrotraService;

/// <summary>
/// Everything the stand-in serves, as read from the inventory file; power and maintenance states
/// change as calls are made.
/// </summary>
public sealed class Inventory
{
    public static readonly JsonSerializerOptions FileOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    public List<ClusterItem> Clusters { get; set; } = new();
    public List<HostItem> Hosts { get; set; } = new();
    public List<VmItem> Vms { get; set; } = new();
    public List<ContainerItem> StorageContainers { get; set; } = new();
    public List<VDiskItem> VirtualDisks { get; set; } = new();
    public List<SnapshotItem> Snapshots { get; set; } = new();

    public static Inventory Load(string path) =>
        JsonSerializer.Deserialize<Inventory>(File.ReadAllText(path), FileOptions);

    /// <summary>
    /// The entity's own stats from the file, plus the figures that follow from the inventory.
    /// </summary>
    public Dictionary<string, double> HostStats(HostItem host)
    {
        var stats = new Dictionary<string, double>(host.Stats ?? new());
        stats["num_vms"] = VmCount(host);
        return stats;
    }

    public Dictionary<string, double> ClusterStats(ClusterItem cluster)
    {
        var hosts = HostsIn(cluster);
        var stats = new Dictionary<string, double>(cluster.Stats ?? new())
        {
            ["num_hosts"] = hosts.Count,
            ["num_vms"] = VmCount(cluster),
            ["total_cpu_capacity_hz"] = hosts.Sum(h => (double)h.NumCpuCores * h.CpuFrequencyHz),
            ["total_memory_capacity_bytes"] = hosts.Sum(h => (double)h.MemoryBytes),
            ["total_storage_capacity_bytes"] = StorageContainers.Where(c => c.ClusterUuid == cluster.Uuid).Sum(c => (double)c.MaxCapacity)
        };
        return stats;
    }

    public Dictionary<string, double> ContainerStats(ContainerItem container)
    {
        var stats = new Dictionary<string, double>(container.Stats ?? new());
        stats["storage.user_unreserved_usage_bytes"] = UsedBytes(container);
        return stats;
    }

    public List<HostItem> HostsIn(ClusterItem cluster) => Hosts.Where(h => h.ClusterUuid == cluster.Uuid).ToList();

    public int VmCount(HostItem host) => Vms.Count(v => v.HostUuid == host.Uuid);

    public int VmCount(ClusterItem cluster) => Vms.Count(v => v.ClusterUuid == cluster.Uuid);

    /// <summary>
    /// A container's used bytes: the capacity of the virtual disks that live on it.
    /// </summary>
    public long UsedBytes(ContainerItem container) =>
        VirtualDisks.Where(d => d.StorageContainerUuid == container.Uuid).Sum(d => d.CapacityBytes);
}

public sealed class ClusterItem
{
    public string Uuid { get; set; }
    public string Name { get; set; }
    public string Version { get; set; }
    public string FullVersion { get; set; }
    public string ExternalIp { get; set; }
    public List<string> NameServers { get; set; } = new();
    public List<string> NtpServers { get; set; } = new();
    public string HaState { get; set; }
    public bool FailoverEnabled { get; set; }
    public int FaultTolerance { get; set; }
    public Dictionary<string, double> Stats { get; set; }
}

public sealed class HostItem
{
    public string Uuid { get; set; }
    public string Name { get; set; }
    public string ClusterUuid { get; set; }
    public string CpuModel { get; set; }
    public int NumCpuSockets { get; set; }
    public int NumCpuCores { get; set; }
    public int NumCpuThreads { get; set; }
    public long CpuFrequencyHz { get; set; }
    public long MemoryBytes { get; set; }
    public string HypervisorAddress { get; set; }
    public string HypervisorFullName { get; set; }
    public string ControllerVmIp { get; set; }
    public bool InMaintenance { get; set; }
    public Dictionary<string, double> Stats { get; set; }
}

public sealed class VmItem
{
    public string Uuid { get; set; }
    public string Name { get; set; }
    public string PowerState { get; set; }
    public string HostUuid { get; set; }
    public string ClusterUuid { get; set; }
    public int NumVcpus { get; set; }
    public int NumCoresPerVcpu { get; set; }
    public long MemoryMb { get; set; }
    public bool ControllerVm { get; set; }
    public List<string> IpAddresses { get; set; } = new();
    public Dictionary<string, double> Stats { get; set; }
}

public sealed class ContainerItem
{
    public string Uuid { get; set; }
    public string Name { get; set; }
    public string ClusterUuid { get; set; }
    public long MaxCapacity { get; set; }
    public bool CompressionEnabled { get; set; }
    public string OnDiskDedup { get; set; }
    public Dictionary<string, double> Stats { get; set; }
}

public sealed class VDiskItem
{
    public string Uuid { get; set; }
    public string VmUuid { get; set; }
    public string StorageContainerUuid { get; set; }
    public long CapacityBytes { get; set; }
    public string DiskAddress { get; set; }
    public Dictionary<string, double> Stats { get; set; }
}

public sealed class SnapshotItem
{
    public string Uuid { get; set; }
    public string Name { get; set; }
    public string VmUuid { get; set; }
    public string GroupUuid { get; set; }
    public long CreatedTimeUsecs { get; set; }
}
