/*
 * Exercises the v4 client against the service started by StandInHost. The tests cover API version
 * detection with its v2 fallback and fetcher adapters that read small pages. They also cover the
 * WithStats wrappers, which add figures from AiopsStatsClient over the same HttpClient, recovery
 * point time conversion, and single-entity reads plus a VM stats series.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Fetchers;
using Welrotra.API.V4.Models.Entities;
using Welrotra.API.V4.Stats;
using Welrotra.Types.Enum;
using Xunit;
using static Welrotra.Tests.StandInHost;

namespace Welrotra.Tests
{
    public class V4ClientTests
    {
        private static async Task<WelrotraV4Client> ConnectAsync(params string[] args)
        {
            var standIn = await StandInHost.StartAsync(false, args);
            return WelrotraV4Client.CreateWithBasicAuth(StandInHost.Host, standIn.User, standIn.Password, SslCertificateMode.TrustAll);
        }

        [Fact]
        public async Task VersionIsDetectedWithFallbackToV2()
        {
            using (var client = await ConnectAsync())
            {
                // Detection reports V4 and leaves the client connected; with --no-v4 it reports V2
                // instead.
                Assert.Equal(ApiVersion.V4, await client.DetectAndConnectAsync());
                Assert.True(client.IsConnected);
            }

            using (var older = await ConnectAsync("--no-v4"))
            {
                Assert.Equal(ApiVersion.V2, await older.DetectAndConnectAsync());
            }
        }

        [Fact]
        public async Task VmsCarryStatsAndIpAddresses()
        {
            using var client = await ConnectAsync();
            // The adapter reads the four VMs in pages of three, and the wrapper adds CPU, memory
            // and read-rate figures to each VM.
            var fetcher = new VmsFetcherV4WithStats(new VmsFetcherV4Adapter(client, pageSize: 3), new AiopsStatsClient(client.HttpClient));

            var vms = await fetcher.FetchAllAsync();

            Assert.Equal(4, vms.Count);
            var web = Assert.IsType<VirtualMachine>(vms.Single(v => v.Uuid == Web01));
            Assert.Equal(45.3, web.CpuUsagePercent);
            Assert.Equal(60, web.MemoryUsagePercent);
            Assert.Equal(250, web.ReadRateKBps);
            Assert.Equal(new[] { "198.51.100.11" }, web.IpAddresses);
            Assert.Equal(4096, web.MemoryMb);
            Assert.Equal(ClusterId, web.ClusterUuid);
        }

        [Fact]
        public async Task HostsAndClustersCarryStats()
        {
            using var client = await ConnectAsync();
            var stats = new AiopsStatsClient(client.HttpClient);

            // pageSize 1 puts each host on its own page.
            var hosts = await new HostsFetcherV4WithStats(new HostsFetcherV4Adapter(client, pageSize: 1), stats).FetchAllAsync();
            var clusters = await new ClustersFetcherV4WithStats(new ClustersFetcherV4Adapter(client), stats).FetchAllAsync();

            Assert.Equal(2, hosts.Count);
            var host = hosts.Single(h => h.Uuid == Host1);
            Assert.Equal(25.5, host.CpuUsagePercent);
            Assert.Equal(2, host.NumVms);
            Assert.Equal(ClusterId, host.ClusterUuid);
            var cluster = Assert.IsType<Cluster>(Assert.Single(clusters));
            Assert.Equal(2, cluster.NumHosts);
            Assert.Equal(4, cluster.NumVms);
            // Total memory capacity is expected to be two times 274877906944 bytes.
            Assert.Equal(2 * 274877906944L, cluster.TotalMemoryCapacityBytes);
            Assert.True(cluster.FailoverEnabled);
        }

        [Fact]
        public async Task StorageContainersCarryUsedBytesAndRecoveryPointsAreListed()
        {
            using var client = await ConnectAsync();

            var containers = await new DatastoresFetcherV4WithStats(new DatastoresFetcherV4Adapter(client), new AiopsStatsClient(client.HttpClient)).FetchAllAsync();
            var snapshots = await new SnapshotsFetcherV4Adapter(client, pageSize: 1).FetchAllAsync();

            var container = Assert.IsType<Datastore>(containers.Single(c => c.Name == "default-container"));
            // UsedBytes is expected to equal the sum of four byte counts.
            Assert.Equal(53687091200L + 107374182400L + 536870912000L + 32212254720L, container.UsedBytes);
            // Free space is derived as capacity minus used.
            Assert.Equal(container.MaxCapacityBytes - container.UsedBytes, container.FreeSpaceBytes);
            Assert.Equal(2100, container.Iops);
            Assert.Equal(new[] { Web01, "00000003-7b7b-4000-8000-000000000002" }, snapshots.Select(s => s.VmUuid));
        }

        [Fact]
        public void RecoveryPointTimeWithAnOffsetGivesUtcMicroseconds()
        {
            string zone = Environment.GetEnvironmentVariable("TZ");
            // A zone that is not UTC makes a conversion through local time show up as a wrong
            // result. ClearCachedData makes TimeZoneInfo re-read TZ.
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            try
            {
                var snapshot = JsonConvert.DeserializeObject<Snapshot>("{\"creationTime\":\"1970-01-01T02:00:01+02:00\"}");

                // 02:00:01 at +02:00 is 00:00:01 UTC, one second after the epoch, which is
                // 1,000,000 microseconds.
                Assert.Equal(1000000, snapshot.CreatedTimeUsecs);
            }
            finally
            {
                // The old TZ value is restored and the cache cleared again, so that later tests
                // see the real zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public async Task SingleEntitiesAndVmStatSeriesAreRead()
        {
            using var client = await ConnectAsync();

            var vm = (await client.GetVmAsync(Web01)).Data;
            var host = (await client.GetHostAsync(Host1)).Data;
            var cluster = (await client.GetClusterAsync(ClusterId)).Data;
            // The stats series covers the last five minutes up to now.
            var stats = await client.GetVmStatsAsync(DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);

            Assert.Equal("web-01", vm.Name);
            Assert.Equal("lab-host-1", host.Name);
            Assert.Equal("192.0.2.31", host.ControllerVm.IpAddress);
            Assert.Equal("lab-cluster", cluster.Name);
            // The series holds one entry per VM, found by ExtId, and LatestStats carries web-01's
            // current CPU usage.
            Assert.Equal(45.3, stats.Data.Single(s => s.ExtId == Web01).LatestStats.CpuUsagePercent);
        }
    }
}
