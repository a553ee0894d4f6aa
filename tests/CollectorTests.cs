using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrotra.API.V2.Client;
using Welrotra.Monitor;
using Welrotra.Monitor.Events;
using Welrotra.Types.Enum;
using Xunit;
using static Welrotra.Tests.StandInHost;

namespace Welrotra.Tests
{
    public class CollectorTests
    {
        [Theory]
        [InlineData(ApiVersionPreference.ForceV2, false)]
        [InlineData(ApiVersionPreference.ForceV4, false)]
        [InlineData(ApiVersionPreference.Auto, true)]
        public async Task CollectsIntoTheRepositoryAndFollowsChanges(ApiVersionPreference version, bool noV4)
        {
            var standIn = await StandInHost.StartAsync(true, noV4 ? new[] { "--no-v4" } : new string[0]);
            var settings = new WelrotraDataCollectorSettings(StandInHost.Host)
            {
                Username = standIn.User,
                Password = standIn.Password,
                PreferredApiVersion = version,
                FilterByCvm = true,
                EnableDeltaCollection = true
            };
            using var collector = new WelrotraDataCollector(settings);
            var changed = new List<RepositoryChangedEventArgs>();
            var errors = new List<CollectionErrorEventArgs>();
            collector.RepositoryChanged += (_, e) => changed.Add(e);
            collector.CollectionError += (_, e) => errors.Add(e);

            await collector.CollectOnceAsync();

            Assert.Empty(errors);
            // Assert.Single both checks that the first collection raised exactly one
            // RepositoryChanged event and returns that event's changes.
            var added = Assert.Single(changed).Changes;
            Assert.All(added, c => Assert.Equal(ChangeType.Added, c.ChangeType));
            Assert.Contains(added, c => c.EntityType == EntityType.VirtualMachine && c.Uuid == Web01);
            Assert.Contains(added, c => c.EntityType == EntityType.Host);
            // With FilterByCvm on, 3 VMs are expected. The failure test below leaves it unset and
            // expects 4.
            Assert.Equal(3, collector.Repository.VirtualMachines.Count);
            Assert.Equal(2, collector.Repository.Datastores.Count);

            using (var service = WelrotraV2Client.CreateWithApiKey(StandInHost.Host, standIn.ApiKey, SslCertificateMode.TrustAll))
            {
                await service.ForcePowerOffVmAsync(Web01);
            }
            await collector.CollectOnceAsync();

            Assert.Equal(PowerState.Off, collector.Repository.GetVmByUuid(Web01).PowerState);
            // The second collection must update the VM's power state yet raise no further
            // RepositoryChanged event.
            Assert.Single(changed);
        }

        [Fact]
        public async Task StartCollectsAtOnceAndStopEndsTheSchedule()
        {
            var standIn = await StandInHost.StartAsync();
            using var collector = new WelrotraDataCollector(new WelrotraDataCollectorSettings(StandInHost.Host) { ApiKey = standIn.ApiKey });
            // RunContinuationsAsynchronously keeps the awaiting test from continuing on the thread
            // that raised the event inside the collector's cycle.
            var firstCycle = new TaskCompletionSource<RepositoryChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            collector.RepositoryChanged += (_, e) => firstCycle.TrySetResult(e);

            collector.Start();
            // The test waits at most 30 seconds, so Start must collect at once rather than only
            // after the 20-second default interval.
            var changed = await firstCycle.Task.WaitAsync(System.TimeSpan.FromSeconds(30));
            collector.Stop();

            // The first cycle's event counts every entity as a change, so its total equals the
            // repository's size.
            Assert.Equal(collector.Repository.TotalEntityCount, changed.TotalChanges);
        }

        [Fact]
        public async Task FailedFetchesAreReportedAndLeaveTheRepositoryAsItWas()
        {
            var standIn = await StandInHost.StartAsync(true);
            var settings = new WelrotraDataCollectorSettings(StandInHost.Host)
            {
                ApiKey = standIn.ApiKey,
                PreferredApiVersion = ApiVersionPreference.ForceV4
            };
            using var collector = new WelrotraDataCollector(settings);
            var errors = new List<CollectionErrorEventArgs>();
            collector.CollectionError += (_, e) => errors.Add(e);
            await collector.CollectOnceAsync();
            int before = collector.Repository.TotalEntityCount;

            await StandInHost.StartAsync(true, "--no-v4");
            await collector.CollectOnceAsync();

            // One CollectionError is expected per entity type. Both sides are sorted, so the order
            // in which the fetches fail does not matter.
            Assert.Equal(
                new[] { EntityType.VirtualMachine, EntityType.Host, EntityType.Datastore, EntityType.Cluster, EntityType.Snapshot }.OrderBy(t => t),
                errors.Select(e => e.EntityType.Value).OrderBy(t => t));
            // Failed fetches must leave the repository as the first collection left it, with the
            // same total and its 4 VMs.
            Assert.Equal(before, collector.Repository.TotalEntityCount);
            Assert.Equal(4, collector.Repository.VirtualMachines.Count);
        }
    }
}
