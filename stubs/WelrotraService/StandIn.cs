// Stand-in for the Welrotra management service: serves the paths the clients call, from an
// inventory file, over HTTPS on localhost:9440. It is not the service and has no feature beyond
// what the clients call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace WelrotraService;

/// <summary>
/// One running stand-in: start it with the command-line arguments, stop it by disposing it.
/// </summary>
public sealed class StandIn : IAsyncDisposable
{
    public const int Port = 9440;
    public const string DefaultUser = "admin";
    public const string DefaultPassword = "standin-password";
    public const string DefaultApiKey = "standin-api-key";
    const string ApiKeyHeader = "X-Ntnx-Api-Key";
    const string V1 = "/PrismGateway/services/rest/v1";
    const string V2 = "/PrismGateway/services/rest/v2.0";

    static readonly JsonSerializerOptions WireOptions = new() { PropertyNamingPolicy = null };

    /// <summary>The v4 VM stats fields and the inventory stat each one reads.</summary>
    static readonly Dictionary<string, string> VmStatFields = new()
    {
        ["hypervisorCpuUsagePpm"] = "hypervisor_cpu_usage_ppm",
        ["hypervisorCpuReadyTimePpm"] = "hypervisor.cpu_ready_time_ppm",
        ["hypervisorMemoryUsagePpm"] = "memory_usage_ppm",
        ["controllerReadIoBandwidthKbps"] = "controller_read_io_bandwidth_kBps",
        ["controllerWriteIoBandwidthKbps"] = "controller_write_io_bandwidth_kBps",
        ["controllerAvgIoLatencyMicros"] = "controller_avg_io_latency_usecs"
    };

    readonly WebApplication app;
    readonly Inventory inventory;
    readonly object gate = new();
    readonly bool noV4;

    public string User { get; }
    public string Password { get; }
    public string ApiKey { get; }

    /// <summary>SHA-256 fingerprint of the certificate made at start, in hex.</summary>
    public string Fingerprint { get; }

    StandIn(string[] args)
    {
        string inventoryPath = Path.Combine(AppContext.BaseDirectory, "inventory.json");
        User = DefaultUser;
        Password = DefaultPassword;
        ApiKey = DefaultApiKey;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--no-v4": noV4 = true; break;
                case "--user": User = args[++i]; break;
                case "--password": Password = args[++i]; break;
                case "--api-key": ApiKey = args[++i]; break;
                default: inventoryPath = args[i]; break;
            }
        }
        inventory = Inventory.Load(inventoryPath);

        var certificate = CreateCertificate();
        Fingerprint = Convert.ToHexString(SHA256.HashData(certificate.RawData));

        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(o => o.ListenLocalhost(Port, l => l.UseHttps(certificate)));
        app = builder.Build();
        app.Use(async (context, next) =>
        {
            if (!Authorized(context.Request))
                await Error(context, 401, "AUTHENTICATION_REQUIRED", "Authentication required");
            else if (noV4 && context.Request.Path.Value.Contains("/v4."))
                await Error(context, 404, "NOT_FOUND", "This service has no v4 API");
            else
                await next(context);
        });
        MapV1AndV2();
        MapV3();
        MapV4();
        app.MapFallback(context => Error(context, 404, "NOT_FOUND", $"No such path: {context.Request.Path}"));
    }

    public static async Task<StandIn> StartAsync(string[] args)
    {
        var standIn = new StandIn(args);
        await standIn.app.StartAsync();
        return standIn;
    }

    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }

    static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        names.AddIpAddress(IPAddress.Loopback);
        request.CertificateExtensions.Add(names.Build());
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }

    bool Authorized(HttpRequest request)
    {
        if (request.Headers.TryGetValue(ApiKeyHeader, out var key))
            return key.ToString() == ApiKey;
        string authorization = request.Headers.Authorization.ToString();
        if (!authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            return false;
        try
        {
            string pair = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            return pair == $"{User}:{Password}";
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>An error in the message_list form the clients parse.</summary>
    static Task Error(HttpContext context, int status, string reason, string message)
    {
        context.Response.StatusCode = status;
        return context.Response.WriteAsJsonAsync(
            new { code = status, message_list = new[] { new { reason, message } } }, WireOptions);
    }

    static IResult Json(object body) => Results.Json(body, WireOptions);

    static IResult NotFound(string kind, string id) =>
        Results.Json(new { code = 404, message_list = new[] { new { reason = "ENTITY_NOT_FOUND", message = $"{kind} {id} not found" } } },
            WireOptions, statusCode: 404);

    static IResult BadRequest(string message) =>
        Results.Json(new { code = 400, message_list = new[] { new { reason = "INVALID_ARGUMENT", message } } },
            WireOptions, statusCode: 400);

    static int Query(HttpRequest request, string name, int fallback) =>
        int.TryParse(request.Query[name], out int value) ? value : fallback;

    static Dictionary<string, string> AsText(Dictionary<string, double> stats) =>
        stats.ToDictionary(s => s.Key, s => s.Value.ToString(CultureInfo.InvariantCulture));

    // ---- v1 and v2.0 ----

    void MapV1AndV2()
    {
        MapRead(V1 + "/cluster", _ =>
        {
            var cluster = inventory.Clusters.First();
            return new { uuid = cluster.Uuid, name = cluster.Name, version = cluster.Version };
        });

        MapRead(V1 + "/vms", request => Page(inventory.Vms, Query(request, "offset", 0), Query(request, "count", 500), vm => new
        {
            uuid = vm.Uuid,
            vmName = vm.Name,
            powerState = vm.PowerState,
            hostUuid = vm.HostUuid,
            hostName = inventory.Hosts.FirstOrDefault(h => h.Uuid == vm.HostUuid)?.Name,
            clusterUuid = vm.ClusterUuid,
            memoryCapacityInBytes = vm.MemoryMb * 1024 * 1024,
            runningOnNdfs = vm.ControllerVm,
            stats = AsText(vm.Stats ?? new())
        }));

        MapRead(V2 + "/vms", request => Page(inventory.Vms, Query(request, "offset", 0), Query(request, "count", 500), vm => new
        {
            uuid = vm.Uuid,
            powerState = vm.PowerState,
            num_vcpus = vm.NumVcpus,
            num_cores_per_vcpu = vm.NumCoresPerVcpu,
            memorySizeBytes = vm.MemoryMb * 1024 * 1024,
            runningOnNdfs = vm.ControllerVm,
            vm_disk_info = inventory.VirtualDisks.Where(d => d.VmUuid == vm.Uuid).Select(d => new
            {
                size = d.CapacityBytes,
                storage_container_uuid = d.StorageContainerUuid,
                disk_address = new { device_bus = d.DiskAddress.Split('.')[0], device_index = int.Parse(d.DiskAddress.Split('.')[1]), vmdisk_uuid = d.Uuid }
            })
        }));

        MapRead(V2 + "/hosts", _ => Entities(inventory.Hosts.Select(host => new
        {
            uuid = host.Uuid,
            name = host.Name,
            cluster_uuid = host.ClusterUuid,
            cpu_model = host.CpuModel,
            num_cpu_sockets = host.NumCpuSockets,
            num_cpu_cores = host.NumCpuCores,
            num_cpu_threads = host.NumCpuThreads,
            cpu_frequency_in_hz = host.CpuFrequencyHz,
            cpu_capacity_in_hz = host.CpuFrequencyHz * host.NumCpuCores,
            memory_capacity_in_bytes = host.MemoryBytes,
            num_vms = inventory.VmCount(host),
            hypervisor_address = host.HypervisorAddress,
            hypervisor_full_name = host.HypervisorFullName,
            hypervisor_state = host.InMaintenance ? "kEnteredMaintenanceMode" : "kAcropolisNormal",
            host_in_maintenance_mode = host.InMaintenance,
            stats = AsText(inventory.HostStats(host))
        })));

        MapRead(V2 + "/virtual_disks", request =>
        {
            int page = Math.Max(1, Query(request, "page", 1));
            int count = Math.Max(1, Query(request, "count", 500));
            return Page(inventory.VirtualDisks, (page - 1) * count, count, disk => new
            {
                uuid = disk.Uuid,
                attached_vm_uuid = disk.VmUuid,
                attached_vmname = inventory.Vms.FirstOrDefault(v => v.Uuid == disk.VmUuid)?.Name,
                cluster_uuid = inventory.StorageContainers.FirstOrDefault(c => c.Uuid == disk.StorageContainerUuid)?.ClusterUuid,
                disk_address = disk.DiskAddress,
                disk_capacity_in_bytes = disk.CapacityBytes,
                storage_container_uuid = disk.StorageContainerUuid,
                stats = AsText(disk.Stats ?? new())
            });
        });

        MapRead(V2 + "/storage_containers", _ => Entities(inventory.StorageContainers.Select(container => new
        {
            storage_container_uuid = container.Uuid,
            name = container.Name,
            cluster_uuid = container.ClusterUuid,
            max_capacity = container.MaxCapacity,
            compression_enabled = container.CompressionEnabled,
            on_disk_dedup = container.OnDiskDedup,
            stats = AsText(inventory.ContainerStats(container)),
            usage_stats = AsText(new Dictionary<string, double>
            {
                ["storage.user_free_bytes"] = container.MaxCapacity - inventory.UsedBytes(container)
            })
        })));

        MapRead(V2 + "/clusters", _ => Entities(inventory.Clusters.Select(cluster => new
        {
            uuid = cluster.Uuid,
            name = cluster.Name,
            version = cluster.Version,
            full_version = cluster.FullVersion,
            cluster_external_ipaddress = cluster.ExternalIp,
            num_nodes = inventory.HostsIn(cluster).Count,
            name_servers = cluster.NameServers,
            ntp_servers = cluster.NtpServers
        })));

        MapRead(V2 + "/ha", _ =>
        {
            var cluster = inventory.Clusters.First();
            return new { ha_state = cluster.HaState, failover_enabled = cluster.FailoverEnabled };
        });

        MapRead(V2 + "/snapshots", _ => Entities(inventory.Snapshots.Select(snapshot => new
        {
            uuid = snapshot.Uuid,
            snapshot_name = snapshot.Name,
            vm_uuid = snapshot.VmUuid,
            group_uuid = snapshot.GroupUuid,
            created_time = snapshot.CreatedTimeUsecs
        })));

        app.MapPost(V2 + "/vms/{uuid}/set_power_state", async (string uuid, HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            string transition = body?["transition"]?.GetValue<string>();
            lock (gate)
            {
                var vm = inventory.Vms.FirstOrDefault(v => v.Uuid == uuid);
                if (vm == null) return NotFound("VM", uuid);
                switch (transition)
                {
                    case "ON": case "RESET": case "ACPI_REBOOT": vm.PowerState = "ON"; break;
                    case "OFF": case "ACPI_SHUTDOWN": vm.PowerState = "OFF"; break;
                    default: return BadRequest($"Unknown transition: {transition}");
                }
                return Json(new { task_uuid = Guid.NewGuid().ToString() });
            }
        });

        app.MapPost(V2 + "/hosts/{uuid}/{action}", (string uuid, string action) =>
        {
            lock (gate)
            {
                var host = inventory.Hosts.FirstOrDefault(h => h.Uuid == uuid);
                if (host == null) return NotFound("Host", uuid);
                switch (action)
                {
                    case "enter_maintenance_mode": host.InMaintenance = true; break;
                    case "exit_maintenance_mode": host.InMaintenance = false; break;
                    default: return BadRequest($"Unknown host action: {action}");
                }
                return Json(new { task_uuid = Guid.NewGuid().ToString() });
            }
        });
    }

    /// <summary>A read-only GET whose answer is computed under the gate.</summary>
    void MapRead(string path, Func<HttpRequest, object> answer) =>
        app.MapGet(path, (HttpRequest request) =>
        {
            lock (gate)
            {
                return Json(answer(request));
            }
        });

    static object Entities<T>(IEnumerable<T> entities)
    {
        var list = entities.ToList();
        return new { metadata = new { total_entities = list.Count, count = list.Count }, entities = list };
    }

    static object Page<TItem, TOut>(List<TItem> items, int offset, int count, Func<TItem, TOut> shape) => new
    {
        metadata = new { total_entities = items.Count, count = Math.Max(0, Math.Min(count, items.Count - offset)) },
        entities = items.Skip(offset).Take(count).Select(shape).ToList()
    };

    // ---- v3 ----

    void MapV3()
    {
        app.MapPost("/api/welrotra/v3/vms/list", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            int offset = body?["offset"]?.GetValue<int>() ?? 0;
            int length = body?["length"]?.GetValue<int>() ?? 20;
            lock (gate)
            {
                return Json(new
                {
                    metadata = new { kind = "vm", total_matches = inventory.Vms.Count, offset, length },
                    entities = inventory.Vms.Skip(offset).Take(length).Select(vm => new
                    {
                        metadata = new { uuid = vm.Uuid, kind = "vm" },
                        status = new
                        {
                            name = vm.Name,
                            cluster_reference = new { kind = "cluster", uuid = vm.ClusterUuid },
                            resources = new
                            {
                                power_state = vm.PowerState,
                                num_sockets = vm.NumVcpus,
                                num_vcpus_per_socket = vm.NumCoresPerVcpu,
                                memory_size_mib = vm.MemoryMb,
                                host_reference = new { kind = "host", uuid = vm.HostUuid }
                            }
                        }
                    }).ToList()
                });
            }
        });

        app.MapPost("/api/welrotra/v3/groups", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            string entityType = body?["entity_type"]?.GetValue<string>();
            var ids = body?["entity_ids"]?.AsArray().Select(n => n.GetValue<string>()).ToList() ?? new List<string>();
            var metrics = body?["metrics"]?.AsArray().Select(n => n["metric_name"].GetValue<string>()).ToList() ?? new List<string>();
            long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 1000;
            lock (gate)
            {
                Func<string, Dictionary<string, double>> statsOf = entityType switch
                {
                    "mh_vm" => id => inventory.Vms.FirstOrDefault(v => v.Uuid == id)?.Stats ?? new(),
                    "host" => id => inventory.Hosts.Where(h => h.Uuid == id).Select(inventory.HostStats).FirstOrDefault(),
                    "cluster" => id => inventory.Clusters.Where(c => c.Uuid == id).Select(inventory.ClusterStats).FirstOrDefault(),
                    "storage_container" => id => inventory.StorageContainers.Where(c => c.Uuid == id).Select(inventory.ContainerStats).FirstOrDefault(),
                    "virtual_disk" => id => inventory.VirtualDisks.FirstOrDefault(d => d.Uuid == id)?.Stats ?? new(),
                    _ => null
                };
                if (statsOf == null) return BadRequest($"Unknown entity type: {entityType}");

                var results = new List<object>();
                foreach (string id in ids)
                {
                    var stats = statsOf(id);
                    if (stats == null) continue;
                    results.Add(new
                    {
                        entity_id = id,
                        data = metrics.Where(stats.ContainsKey).Select(m => new
                        {
                            name = m,
                            values = new[] { new { values = new[] { stats[m].ToString(CultureInfo.InvariantCulture) }, time = now } }
                        }).ToList()
                    });
                }
                return Json(new { group_results = new[] { new { entity_results = results } } });
            }
        });
    }

    // ---- v4 ----

    void MapV4()
    {
        MapV4List("/api/vmm/v4.0/ahv/config/vms", _ => inventory.Vms.Select(V4Vm));
        MapV4Get("/api/vmm/v4.0/ahv/config/vms/{extId}", "VM", id => inventory.Vms.Where(v => v.Uuid == id).Select(V4Vm));
        MapV4List("/api/clustermgmt/v4.0/config/clusters", _ => inventory.Clusters.Select(V4Cluster));
        MapV4Get("/api/clustermgmt/v4.0/config/clusters/{extId}", "Cluster", id => inventory.Clusters.Where(c => c.Uuid == id).Select(V4Cluster));
        MapV4List("/api/clustermgmt/v4.0/config/hosts", _ => inventory.Hosts.Select(V4Host));
        MapV4Get("/api/clustermgmt/v4.0/config/hosts/{extId}", "Host", id => inventory.Hosts.Where(h => h.Uuid == id).Select(V4Host));
        MapV4List("/api/storage/v4.0.a3/config/storage-containers", _ => inventory.StorageContainers.Select(container => (object)new
        {
            containerExtId = container.Uuid,
            name = container.Name,
            clusterExtId = container.ClusterUuid,
            clusterName = inventory.Clusters.FirstOrDefault(c => c.Uuid == container.ClusterUuid)?.Name,
            maxCapacityBytes = container.MaxCapacity,
            onDiskDedup = container.OnDiskDedup,
            cacheDeduplication = "OFF",
            erasureCode = "OFF",
            compressionDelaySecs = container.CompressionEnabled ? 0 : -1
        }));
        MapV4List("/api/dataprotection/v4.0/config/vm-recovery-points", _ => inventory.Snapshots.Select(snapshot => (object)new
        {
            extId = snapshot.Uuid,
            name = snapshot.Name,
            vmReference = new { extId = snapshot.VmUuid },
            locationReference = new { extId = inventory.Vms.FirstOrDefault(v => v.Uuid == snapshot.VmUuid)?.ClusterUuid },
            creationTime = DateTimeOffset.FromUnixTimeMilliseconds(snapshot.CreatedTimeUsecs / 1000).UtcDateTime,
            recoveryPointType = "CRASH_CONSISTENT",
            status = "COMPLETE"
        }));
        MapV4List("/api/vmm/v4.0/ahv/stats/vms", request =>
        {
            var fields = ((string)request.Query["$select"] ?? string.Join(",", VmStatFields.Keys)).Split(',');
            string timestamp = DateTime.TryParse(request.Query["$endTime"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var end)
                ? end.ToString("o") : DateTime.UtcNow.ToString("o");
            return inventory.Vms.Select(vm => (object)new
            {
                extId = vm.Uuid,
                stats = new[]
                {
                    new Dictionary<string, object> { ["timestamp"] = timestamp }
                        .Concat(fields.Where(f => VmStatFields.ContainsKey(f) && (vm.Stats?.ContainsKey(VmStatFields[f]) ?? false))
                            .Select(f => new KeyValuePair<string, object>(f, (long)vm.Stats[VmStatFields[f]])))
                        .ToDictionary(p => p.Key, p => p.Value)
                }
            });
        });
    }

    object V4Vm(VmItem vm) => new
    {
        extId = vm.Uuid,
        name = vm.Name,
        powerState = vm.PowerState,
        numSockets = vm.NumVcpus,
        numCoresPerSocket = vm.NumCoresPerVcpu,
        numThreadsPerCore = 1,
        memorySizeBytes = vm.MemoryMb * 1024 * 1024,
        isAgentVm = vm.ControllerVm,
        cluster = new { extId = vm.ClusterUuid },
        host = new { extId = vm.HostUuid },
        nics = new[]
        {
            new
            {
                networkInfo = new { ipv4Info = new { learnedIpAddresses = vm.IpAddresses.Select(ip => new { value = ip }).ToList() } }
            }
        }
    };

    object V4Cluster(ClusterItem cluster) => new
    {
        extId = cluster.Uuid,
        name = cluster.Name,
        config = new
        {
            isAvailable = true,
            buildInfo = new { version = cluster.Version, fullVersion = cluster.FullVersion },
            faultToleranceState = new { currentMaxFaultTolerance = cluster.FaultTolerance }
        },
        network = new
        {
            externalAddress = new { ipv4 = new { value = cluster.ExternalIp } },
            nameServerIpList = cluster.NameServers.Select(ip => new { ipv4 = new { value = ip } }).ToList(),
            ntpServerIpList = cluster.NtpServers.Select(ip => new { ipv4 = new { value = ip } }).ToList()
        },
        nodes = new { numberOfNodes = inventory.HostsIn(cluster).Count },
        vmCount = inventory.VmCount(cluster)
    };

    object V4Host(HostItem host) => new
    {
        extId = host.Uuid,
        hostName = host.Name,
        cluster = new { extId = host.ClusterUuid },
        hypervisor = new
        {
            fullName = host.HypervisorFullName,
            externalAddress = new { ipv4 = new { value = host.HypervisorAddress } },
            numberOfVms = inventory.VmCount(host)
        },
        controllerVm = new { extId = inventory.Vms.FirstOrDefault(v => v.ControllerVm && v.HostUuid == host.Uuid)?.Uuid, ipAddress = host.ControllerVmIp },
        cpuModel = host.CpuModel,
        numberOfCpuSockets = host.NumCpuSockets,
        numberOfCpuCores = host.NumCpuCores,
        numberOfCpuThreads = host.NumCpuThreads,
        cpuFrequencyHz = host.CpuFrequencyHz,
        memorySizeBytes = host.MemoryBytes,
        maintenanceState = host.InMaintenance ? "in_maintenance_mode" : "normal"
    };

    void MapV4List(string path, Func<HttpRequest, IEnumerable<object>> source)
    {
        app.MapGet(path, (HttpRequest request) =>
        {
            int limit = Query(request, "$limit", 50);
            int skip = Query(request, "$skip", 0);
            string filter = request.Query["$filter"];
            var match = filter == null ? null : Regex.Match(filter, @"^\s*(\w+)\s+(eq|ne)\s+(.+?)\s*$");
            if (match is { Success: false }) return BadRequest($"Unsupported $filter: {filter}");
            lock (gate)
            {
                var items = source(request).Select(item => JsonSerializer.SerializeToNode(item, WireOptions)).Where(node => Matches(node, match)).ToList();
                return Json(new
                {
                    data = items.Skip(skip).Take(limit).ToList(),
                    metadata = new { totalAvailableResults = items.Count }
                });
            }
        });
    }

    void MapV4Get(string path, string kind, Func<string, IEnumerable<object>> find)
    {
        app.MapGet(path, (string extId) =>
        {
            lock (gate)
            {
                object item = find(extId).FirstOrDefault();
                return item == null ? NotFound(kind, extId) : Json(new { data = item });
            }
        });
    }

    /// <summary>Applies a $filter of the form <c>field eq|ne value</c>; no filter keeps every item.</summary>
    static bool Matches(JsonNode node, Match filter)
    {
        if (filter == null) return true;
        string actual = node[filter.Groups[1].Value]?.ToString();
        string wanted = filter.Groups[3].Value.Trim('\'');
        if (wanted == "null") wanted = null;
        return (filter.Groups[2].Value == "eq") == (actual == wanted);
    }
}
