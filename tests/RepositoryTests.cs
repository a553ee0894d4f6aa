/*
 * Checks that WelrotraRepository's entity collections report Added, Updated and Removed changes
 * when a new batch replaces the stored one, matching ids without regard to case. It also covers
 * the repository's cross-entity lookups, the count summed over every collection, and Clear, which
 * reports each stored entity as removed.
 */
using System.Linq;
using Welrotra.API.V2.Models.Entities;
using Welrotra.Monitor.Repository;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;
using Xunit;

namespace Welrotra.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// Builds a VM with only its id and, optionally, its host id set.
        /// </summary>
        private static VirtualMachine Vm(string uuid, string host = null) => new VirtualMachine { Uuid = uuid, HostUuid = host };

        [Fact]
        public void UpdateReportsAddedUpdatedAndRemoved()
        {
            var repository = new WelrotraRepository();
            // The VM with a null id and the null entry are dropped, so four inputs give only two
            // Added changes.
            var first = repository.VirtualMachines.Update(new VirtualMachineBase[] { Vm("a"), Vm("b"), Vm(null), null });
            Assert.All(first, c => Assert.Equal(ChangeType.Added, c.ChangeType));
            Assert.Equal(2, first.Count);

            // "B" matches the stored "b" despite the case, so it counts as an update rather than
            // an add plus a remove. "a" is absent from this batch, so it is removed.
            var second = repository.VirtualMachines.Update(new VirtualMachineBase[] { Vm("B"), Vm("c") });

            // Updates and adds come in input order, then removals, and an update reports the id as
            // given in the new batch ("B").
            Assert.Equal(new[] { (ChangeType.Updated, "B"), (ChangeType.Added, "c"), (ChangeType.Removed, "a") },
                second.Select(c => (c.ChangeType, c.Uuid)));
            Assert.Equal(EntityType.VirtualMachine, second[0].EntityType);
            Assert.Equal(2, repository.VirtualMachines.Count);

            // A null batch reports nothing and leaves the two stored VMs in place, as the count
            // check after it shows.
            Assert.Empty(repository.VirtualMachines.Update(null));
            Assert.Equal(2, repository.VirtualMachines.Count);
        }

        [Fact]
        public void LookupsMatchIdsIgnoringCase()
        {
            var repository = new WelrotraRepository();
            repository.Hosts.Update(new HostBase[] { new Host { Uuid = "h1", ClusterUuid = "c1" }, new Host { Uuid = "h2", ClusterUuid = "c2" } });
            // v2's host id "H1" differs in case from h1, yet both v1 and v2 count as VMs on h1.
            repository.VirtualMachines.Update(new VirtualMachineBase[] { Vm("v1", "h1"), Vm("v2", "H1"), Vm("v3", "h2") });
            repository.VDisks.Update(new VDiskBase[] { new VDisk { Uuid = "d1", VmUuid = "V1" } });
            repository.Snapshots.Update(new SnapshotBase[] { new Snapshot { Uuid = "s1", VmUuid = "v3" } });
            repository.Clusters.Update(new ClusterBase[] { new Cluster { Uuid = "c1" } });

            Assert.Equal(new[] { "v1", "v2" }, repository.GetVmsByHost("H1").Select(v => v.Uuid));
            Assert.Equal("h2", repository.GetHostsByCluster("C2").Single().Uuid);
            Assert.Equal("d1", repository.GetVDisksByVm("v1").Single().Uuid);
            Assert.Equal("s1", repository.GetSnapshotsByVm("V3").Single().Uuid);
            // The lookup returns the very instance the collection holds, not a copy.
            Assert.Same(repository.GetClusterByUuid("c1"), repository.Clusters.Single());
            Assert.Empty(repository.GetVmsByHost(null));
            // 2 hosts + 3 VMs + 1 vdisk + 1 snapshot + 1 cluster gives 8.
            Assert.Equal(8, repository.TotalEntityCount);
        }

        [Fact]
        public void ClearReportsEveryEntityRemoved()
        {
            var repository = new WelrotraRepository();
            repository.VirtualMachines.Update(new VirtualMachineBase[] { Vm("v1") });
            repository.Hosts.Update(new HostBase[] { new Host { Uuid = "h1" } });

            var changes = repository.Clear();

            // VM changes come before host changes, and EntityType is nullable, hence .Value.
            Assert.Equal(new[] { EntityType.VirtualMachine, EntityType.Host }, changes.Select(c => c.EntityType.Value));
            Assert.All(changes, c => Assert.Equal(ChangeType.Removed, c.ChangeType));
            Assert.Equal(0, repository.TotalEntityCount);
        }
    }
}
