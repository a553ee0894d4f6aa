using System;
using System.Collections.Generic;
using System.Linq;
using Welrotra.Monitor.Events;
using Welrotra.Types.Entities;

namespace Welrotra.Monitor.Repository
{
    /// <summary>
    /// In-memory repository that tracks Welrotra entities and records change events.
    /// This is the core data store for all Welrotra entity state.
    /// </summary>
    public class WelrotraRepository
    {
        /// <summary>
        /// Fields are readonly and set once in the constructor, so each collection lives as long as
        /// the repository.
        /// </summary>
        private readonly EntityCollection<VirtualMachineBase> vmCollection;
        private readonly EntityCollection<HostBase> hostCollection;
        private readonly EntityCollection<VDiskBase> vDiskCollection;
        private readonly EntityCollection<DatastoreBase> datastoreCollection;
        private readonly EntityCollection<ClusterBase> clusterCollection;
        private readonly EntityCollection<SnapshotBase> snapshotCollection;

        public WelrotraRepository()
        {
            this.vmCollection = new EntityCollection<VirtualMachineBase>();
            this.hostCollection = new EntityCollection<HostBase>();
            this.vDiskCollection = new EntityCollection<VDiskBase>();
            this.datastoreCollection = new EntityCollection<DatastoreBase>();
            this.clusterCollection = new EntityCollection<ClusterBase>();
            this.snapshotCollection = new EntityCollection<SnapshotBase>();
        }

        /// <summary>Virtual machine entity collection</summary>
        public EntityCollection<VirtualMachineBase> VirtualMachines => this.vmCollection;

        /// <summary>Physical host entity collection</summary>
        public EntityCollection<HostBase> Hosts => this.hostCollection;

        /// <summary>Virtual disk entity collection</summary>
        public EntityCollection<VDiskBase> VDisks => this.vDiskCollection;

        /// <summary>Datastore entity collection</summary>
        public EntityCollection<DatastoreBase> Datastores => this.datastoreCollection;

        /// <summary>Cluster entity collection</summary>
        public EntityCollection<ClusterBase> Clusters => this.clusterCollection;

        /// <summary>Snapshot entity collection</summary>
        public EntityCollection<SnapshotBase> Snapshots => this.snapshotCollection;

        // ---- Convenience accessors ----

        /// <summary>Get the physical host entity for a specific host UUID</summary>
        public HostBase GetHostByUuid(string uuid) => this.Hosts.GetByUuid(uuid);

        /// <summary>Get the virtual machine entity for a specific VM UUID</summary>
        public VirtualMachineBase GetVmByUuid(string uuid) => this.VirtualMachines.GetByUuid(uuid);

        /// <summary>Get the cluster entity for a specific cluster UUID</summary>
        public ClusterBase GetClusterByUuid(string uuid) => this.Clusters.GetByUuid(uuid);

        /// <summary>Get the datastore entity for a specific datastore UUID</summary>
        public DatastoreBase GetDatastoreByUuid(string uuid) => this.Datastores.GetByUuid(uuid);

        /// <summary>Get all VMs running on a specific host</summary>
        public IReadOnlyList<VirtualMachineBase> GetVmsByHost(string hostUuid)
        {
            // A null or empty host ID returns the shared empty array without scanning, so machines
            // whose host ID is empty are never matched. Matching ignores case in ordinal terms, so
            // "AB12" and "ab12" count as the same host.
            if (string.IsNullOrEmpty(hostUuid))
                return Array.Empty<VirtualMachineBase>();
            // ToList copies the matches into a new list, so later changes to the collection do not
            // alter a list already returned.
            return this.VirtualMachines.Entities
                .Where(vm => string.Equals(vm.HostUuid, hostUuid, StringComparison.OrdinalIgnoreCase))
                .ToList().AsReadOnly();
        }

        /// <summary>Get virtual disks attached to a specific VM</summary>
        public IReadOnlyList<VDiskBase> GetVDisksByVm(string vmUuid)
        {
            // Same rules as the host lookup: null or empty gives an empty result, and the ID
            // comparison is ordinal and ignores case.
            if (string.IsNullOrEmpty(vmUuid))
                return Array.Empty<VDiskBase>();
            return this.VDisks.Entities
                .Where(vd => string.Equals(vd.VmUuid, vmUuid, StringComparison.OrdinalIgnoreCase))
                .ToList().AsReadOnly();
        }

        /// <summary>Get snapshots for a specific virtual machine</summary>
        public IReadOnlyList<SnapshotBase> GetSnapshotsByVm(string vmUuid)
        {
            // Null or empty gives an empty result. The ID comparison is ordinal and ignores case.
            if (string.IsNullOrEmpty(vmUuid))
                return Array.Empty<SnapshotBase>();
            return this.Snapshots.Entities
                .Where(s => string.Equals(s.VmUuid, vmUuid, StringComparison.OrdinalIgnoreCase))
                .ToList().AsReadOnly();
        }

        /// <summary>Get the physical hosts that belong to a cluster</summary>
        public IReadOnlyList<HostBase> GetHostsByCluster(string clusterUuid)
        {
            // Null or empty gives an empty result, so hosts with no cluster ID are never listed
            // under any cluster.
            if (string.IsNullOrEmpty(clusterUuid))
                return Array.Empty<HostBase>();
            return this.Hosts.Entities
                .Where(h => string.Equals(h.ClusterUuid, clusterUuid, StringComparison.OrdinalIgnoreCase))
                .ToList().AsReadOnly();
        }

        /// <summary>Clear all collections and return the changes produced by clearing them</summary>
        public IReadOnlyList<EntityChange> Clear()
        {
            // The collections are emptied in place, not replaced, so references taken from the
            // collection properties stay valid after clearing.
            List<EntityChange> events = new List<EntityChange>();
            // Changes come back grouped by collection in this order: machines, hosts, virtual
            // disks, datastores, clusters, snapshots. Reordering these calls reorders the returned
            // list.
            events.AddRange(this.VirtualMachines.Clear());
            events.AddRange(this.Hosts.Clear());
            events.AddRange(this.VDisks.Clear());
            events.AddRange(this.Datastores.Clear());
            events.AddRange(this.Clusters.Clear());
            events.AddRange(this.Snapshots.Clear());
            return events.AsReadOnly();
        }

        /// <summary>Get total entity count across all collections</summary>
        public int TotalEntityCount =>
            this.VirtualMachines.Count + this.Hosts.Count + this.VDisks.Count +
            this.Datastores.Count + this.Clusters.Count + this.Snapshots.Count;
    }
}
