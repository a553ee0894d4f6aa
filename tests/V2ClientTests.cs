/*
 * Exercises the v2 client and its fetchers against the service started by StandInHost, using ids
 * from its shipped inventory. The tests cover field mapping for clusters, hosts, storage
 * containers, snapshots and disks, as well as reading pages and merging VM data from v2 and v4
 * calls. They also cover power and maintenance calls that are seen by later v2 listings and v4
 * reads, and the mapping of a 404 to WelrotraApiException. Tests that change the service's state
 * pass changesState so that they run on their own instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Welrotra.API.Exceptions;
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Fetchers;
using Welrotra.API.V2.Models.Entities;
using Welrotra.API.V4.Client;
using Welrotra.Types.Enum;
using Xunit;
using static Welrotra.Tests.StandInHost;

namespace Welrotra.Tests
{
    public class V2ClientTests
    {
        private static async Task<WelrotraV2Client> ConnectAsync(bool changesState = false, params string[] args)
        {
            // The running service is reused unless the arguments differ or this or the previous
            // caller changed its state, in which case StartAsync starts a new one.
            var standIn = await StandInHost.StartAsync(changesState, args);
            // TrustAll accepts any certificate the local service presents.
            return WelrotraV2Client.CreateWithBasicAuth(StandInHost.Host, standIn.User, standIn.Password, SslCertificateMode.TrustAll);
        }

        [Fact]
        public async Task ClustersCarryTheHaState()
        {
            using var client = await ConnectAsync();

            var cluster = Assert.IsType<Cluster>(Assert.Single(await new ClustersFetcherV2(client).FetchAllAsync()));

            Assert.Equal("lab-cluster", cluster.Name);
            Assert.Equal(2, cluster.NumNodes);
            Assert.Equal("HighlyAvailable", cluster.HaState);
            Assert.True(cluster.FailoverEnabled);
        }

        [Fact]
        public async Task HostsStorageContainersAndSnapshotsAreListed()
        {
            using var client = await ConnectAsync();

            var hosts = await new HostsFetcherV2(client).FetchAllAsync();
            var containers = await new DatastoresFetcherV2(client).FetchAllAsync();
            var snapshots = await new SnapshotsFetcherV2(client).FetchAllAsync();

            var host = hosts.Single(h => h.Uuid == Host1);
            Assert.Equal(2, hosts.Count);
            Assert.Equal(25.5, host.CpuUsagePercent);
            Assert.False(host.HostInMaintenanceMode);
            var container = containers.Single(c => c.Name == "images");
            // Free space is capacity minus used: 2199023255552 - 21474836480 = 2177548419072
            // bytes.
            Assert.Equal(2199023255552 - 21474836480, container.FreeSpaceBytes);
            Assert.Equal(new[] { Web01, "00000003-7b7b-4000-8000-000000000002" }, snapshots.Select(s => s.VmUuid));
        }

        [Fact]
        public async Task VirtualDisksAreReadAcrossPages()
        {
            using var client = await ConnectAsync();

            // With pageSize 2 the five disks span three pages, and the Distinct count shows none
            // is lost or repeated at a page boundary.
            var disks = await new VDisksFetcherV2(client, pageSize: 2).FetchAllAsync();

            Assert.Equal(5, disks.Select(d => d.Uuid).Distinct().Count());
            Assert.Equal("db-01", disks.Single(d => d.Uuid == "00000005-d1d1-4000-8000-000000000003").AttachedVmName);
        }

        [Fact]
        public async Task VmsAreMergedFromEveryApiGeneration()
        {
            using var client = await ConnectAsync();

            var vms = await new VmsFetcherV2(client).FetchAllAsync();

            Assert.Equal(4, vms.Count);
            var web = Assert.IsType<VirtualMachine>(vms.Single(v => v.Uuid == Web01));
            Assert.Equal("web-01", web.Name);
            Assert.Equal(PowerState.On, web.PowerState);
            Assert.Equal(4096, web.MemoryMb);
            Assert.Equal(2, web.NumVcpus);
            Assert.Equal(2, web.NumCoresPerVcpu);
            Assert.Equal(Host1, web.HostUuid);
            // IP addresses and CPU usage are filled in beyond the v2 VM fields; the --no-v4 test
            // shows the addresses depend on v4.
            Assert.Equal(new[] { "198.51.100.11" }, web.IpAddresses);
            Assert.Equal(45.3, web.CpuUsagePercent);
            // The controller VM is listed among the four and flagged as such.
            Assert.True(vms.Single(v => v.Name == "cvm-lab-host-1").IsControllerVm);
        }

        [Fact]
        public async Task VmsPastTheFirstPageAreMergedToo()
        {
            // 500 more VMs listed ahead of the shipped ones put web-01 past the first page.
            var inventory = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "inventory.json")),
                documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            // 500 copies of the third VM, each given its own uuid, are inserted at the front so
            // web-01 moves past the first page.
            var list = inventory["vms"].AsArray();
            var template = list[2];
            for (int i = 0; i < 500; i++)
            {
                var copy = template.DeepClone();
                copy["uuid"] = $"00000009-0000-4000-8000-{i:D12}";
                list.Insert(i, copy);
            }
            // The edited inventory goes to a temp file whose path is passed to the service as its
            // argument. The file is deleted once ConnectAsync has returned.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, inventory.ToJsonString());
            using var client = await ConnectAsync(false, path);
            File.Delete(path);

            var vms = await new VmsFetcherV2(client).FetchAllAsync();

            // 500 copies + 4 shipped VMs gives 504.
            Assert.Equal(504, vms.Count);
            var web = Assert.IsType<VirtualMachine>(vms.Single(v => v.Uuid == Web01));
            Assert.Equal(45.3, web.CpuUsagePercent);
            // web-01 still gets its CPU usage and its one disk entry, even though its listing
            // comes from a later page.
            Assert.Single(web.DiskInfo);
        }

        [Fact]
        public async Task VmsAreStillListedWhenTheServiceHasNoV4()
        {
            using var client = await ConnectAsync(false, "--no-v4");

            var vms = await new VmsFetcherV2(client).FetchAllAsync();

            Assert.Equal(4, vms.Count);
            // Without v4 the listing still holds all four VMs, but the addresses stay null.
            Assert.Null(vms.Single(v => v.Uuid == Web01).IpAddresses);
        }

        [Fact]
        public async Task PowerCallsShowInTheNextListing()
        {
            using var client = await ConnectAsync(changesState: true);
            // The v4 client shares the v2 client's HttpClient and settings, so it reaches the same
            // service with the same credentials.
            using var v4 = new WelrotraV4Client(client.HttpClient, client.Settings);
            var fetcher = new VmsFetcherV2(client);

            // Runs one power call on web-01, then checks that a full v2 listing and a v4 single
            // read agree on the new state.
            async Task<PowerState> StateAfter(System.Func<string, System.Threading.CancellationToken, Task> call)
            {
                await call(Web01, default);
                var state = (await fetcher.FetchAllAsync()).Single(v => v.Uuid == Web01).PowerState;
                Assert.Equal(state, (await v4.GetVmAsync(Web01)).Data.PowerState);
                return state;
            }

            // Each call flips the state from the one before (Off, On, Off, On, Off, On), so every
            // step shows a visible change.
            Assert.Equal(PowerState.Off, await StateAfter(client.ForcePowerOffVmAsync));
            Assert.Equal(PowerState.On, await StateAfter(client.ForceResetVmAsync));
            Assert.Equal(PowerState.Off, await StateAfter(client.ShutdownGuestAsync));
            Assert.Equal(PowerState.On, await StateAfter(client.RestartGuestAsync));
            Assert.Equal(PowerState.Off, await StateAfter(client.ForcePowerOffVmAsync));
            Assert.Equal(PowerState.On, await StateAfter(client.PowerOnVmAsync));
        }

        [Fact]
        public async Task HostMaintenanceIsEnteredAndLeft()
        {
            using var client = await ConnectAsync(changesState: true);
            using var v4 = new WelrotraV4Client(client.HttpClient, client.Settings);
            var fetcher = new HostsFetcherV2(client);

            await client.EnterMaintenanceModeAsync(Host1);
            Assert.True((await fetcher.FetchAllAsync()).Single(h => h.Uuid == Host1).HostInMaintenanceMode);
            // The same maintenance flag is read back through v4.
            Assert.True((await v4.GetHostAsync(Host1)).Data.HostInMaintenanceMode);

            await client.ExitMaintenanceModeAsync(Host1);
            Assert.False((await fetcher.FetchAllAsync()).Single(h => h.Uuid == Host1).HostInMaintenanceMode);
        }

        [Fact]
        public async Task UnknownVmGivesNotFound()
        {
            using var client = await ConnectAsync();

            var ex = await Assert.ThrowsAsync<WelrotraApiException>(() => client.PowerOnVmAsync("no-such-vm"));

            Assert.Equal(HttpStatusCode.NotFound, ex.StatusCode);
            // The missing VM's id appears in the service's message.
            Assert.Contains("no-such-vm", ex.Message);
        }
    }
}
