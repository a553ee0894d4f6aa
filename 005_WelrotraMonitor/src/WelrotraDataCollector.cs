/*
 * Keeps a local repository in step with the service. The first cycle connects and picks V4 or V2
 * fetchers. Each cycle runs the switched-on fetches side by side, bounded by
 * MaxConcurrentRequests, passes each result to its collection's Update, and raises
 * RepositoryChanged with the combined changes. Start runs cycles on a PeriodicTimer in a
 * background task, and Stop cancels the timer and waits for the loop. CollectOnceAsync may also be
 * called directly, and _cycleLock keeps any two cycles from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API;
using Welrotra.API.Credentials;
using Welrotra.API.Fetchers;
using Welrotra.API.Interfaces;
using Welrotra.API.Settings;
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Fetchers;
using Welrotra.API.V4.Stats;
using Welrotra.Monitor.Events;
using Welrotra.Monitor.Repository;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;

namespace Welrotra.Monitor
{
    /// <summary>
    /// Collects the service's entities into a <see cref="WelrotraRepository"/> on a schedule, as its
    /// <see cref="WelrotraDataCollectorSettings"/> say, and raises change and error events.
    /// </summary>
    public class WelrotraDataCollector : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger("WelrotraDataCollector");

        private readonly WelrotraDataCollectorSettings _settings;
        /// <summary>
        /// Held for a whole cycle, including ConnectAsync, so two first cycles cannot both build a
        /// client.
        /// </summary>
        private readonly SemaphoreSlim _cycleLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Assigned only at the end of ConnectAsync, so null means there are no fetchers yet and a
        /// failed connect is retried on the next cycle.
        /// </summary>
        private HttpClient _httpClient;
        private IVmsFetcher _vmsFetcher;
        private IHostsFetcher _hostsFetcher;
        private IVDisksFetcher _vDisksFetcher;
        private IDatastoresFetcher _datastoresFetcher;
        private IClustersFetcher _clustersFetcher;
        private ISnapshotsFetcher _snapshotsFetcher;
        /// <summary>
        /// MinValue makes the first cycle a full refresh, since now minus MinValue exceeds any
        /// interval.
        /// </summary>
        private DateTime _lastFullRefresh = DateTime.MinValue;
        /// <summary>
        /// _stop and _loop are non-null only between Start and Stop.
        /// </summary>
        private CancellationTokenSource _stop;
        private Task _loop;

        /// <summary>
        /// Creates a collector; the settings must hold a host and credentials.
        /// </summary>
        public WelrotraDataCollector(WelrotraDataCollectorSettings settings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            _settings.ValidateOrThrow();
        }

        /// <summary>
        /// The monitored copy the collector keeps.
        /// </summary>
        public WelrotraRepository Repository { get; } = new WelrotraRepository();

        /// <summary>
        /// Raised once per cycle with that cycle's changes, when there are any.
        /// </summary>
        public event EventHandler<RepositoryChangedEventArgs> RepositoryChanged;

        /// <summary>
        /// Raised for each fetch that fails, with its entity type, and for a cycle that fails as a whole.
        /// </summary>
        public event EventHandler<CollectionErrorEventArgs> CollectionError;

        /// <summary>
        /// Runs a collection cycle now and then every CollectionInterval until Stop or Dispose.
        /// </summary>
        public void Start()
        {
            if (_loop != null)
                return;

            _stop = new CancellationTokenSource();
            // Task.Run returns at once; RunAsync runs its first cycle before waiting on the timer.
            _loop = Task.Run(() => RunAsync(_stop.Token));
        }

        /// <summary>
        /// Stops the schedule, letting a cycle under way finish.
        /// </summary>
        public void Stop()
        {
            if (_loop == null)
                return;

            // Cancelling reaches only the timer wait, so a running cycle completes. GetResult then
            // blocks the caller until the loop has ended.
            _stop.Cancel();
            _loop.GetAwaiter().GetResult();
            _stop.Dispose();
            // Clearing _loop lets a later Start begin a new loop.
            _loop = null;
        }

        /// <summary>
        /// Runs one collection cycle: fetches every kind switched on into the repository.
        /// </summary>
        public async Task CollectOnceAsync(CancellationToken cancellationToken = default)
        {
            await _cycleLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await ConnectAsync(cancellationToken).ConfigureAwait(false);

                var now = DateTime.UtcNow;
                // With delta collection on and FullRefreshIntervalSeconds 300, a full cycle at
                // 12:00:00 makes a cycle at 12:04:00 a delta one (240 s) and one at 12:05:10 full
                // again (310 s). With delta collection off, every cycle is full.
                bool fullRefresh = !_settings.EnableDeltaCollection
                    || now - _lastFullRefresh >= TimeSpan.FromSeconds(_settings.FullRefreshIntervalSeconds);

                // Math.Max keeps a zero or negative setting from giving a semaphore that makes
                // every fetch wait forever or that throws on construction. Each cycle gets a new
                // throttle.
                using var throttle = new SemaphoreSlim(Math.Max(1, _settings.MaxConcurrentRequests));
                var collections = new List<Task<IReadOnlyList<EntityChange>>>();
                // Each switched-on kind starts its fetch now, waiting on the throttle; kinds
                // switched off are neither fetched nor updated. FilterByCvm drops controller VMs
                // before Update, so they never reach the repository.
                if (_settings.CollectVirtualMachines)
                    collections.Add(CollectAsync(EntityType.VirtualMachine, _vmsFetcher.FetchAllAsync, vms => Repository.VirtualMachines.Update(
                        _settings.FilterByCvm ? vms.Where(vm => !vm.IsControllerVm) : vms), throttle, cancellationToken));
                if (_settings.CollectHosts)
                    collections.Add(CollectAsync(EntityType.Host, _hostsFetcher.FetchAllAsync, Repository.Hosts.Update, throttle, cancellationToken));
                if (_settings.CollectVDisks)
                    collections.Add(CollectAsync(EntityType.VDisk, _vDisksFetcher.FetchAllAsync, Repository.VDisks.Update, throttle, cancellationToken));
                if (_settings.CollectDatastores)
                    collections.Add(CollectAsync(EntityType.Datastore, _datastoresFetcher.FetchAllAsync, Repository.Datastores.Update, throttle, cancellationToken));
                if (_settings.CollectClusters)
                    collections.Add(CollectAsync(EntityType.Cluster, _clustersFetcher.FetchAllAsync, Repository.Clusters.Update, throttle, cancellationToken));
                if (_settings.CollectSnapshots)
                    collections.Add(CollectAsync(EntityType.Snapshot, _snapshotsFetcher.FetchAllAsync, Repository.Snapshots.Update, throttle, cancellationToken));

                // CollectAsync turns a failed kind into an empty list, so the other kinds still
                // count. Cancellation propagates through WhenAll, skipping the event and the
                // refresh time. On a delta cycle, Updated changes are already applied by Update
                // but left out of the event.
                var changes = (await Task.WhenAll(collections).ConfigureAwait(false))
                    .SelectMany(c => c)
                    .Where(c => fullRefresh || c.ChangeType != ChangeType.Updated)
                    .ToList();
                // Set even when some kinds failed in this cycle.
                if (fullRefresh)
                    _lastFullRefresh = now;

                Log.DebugFormat("Collection cycle done: {0} changes", changes.Count);
                if (changes.Count > 0)
                    RepositoryChanged?.Invoke(this, new RepositoryChangedEventArgs(changes));
            }
            finally
            {
                // Released in finally so a failed or cancelled cycle does not block later ones.
                _cycleLock.Release();
            }
        }

        /// <summary>
        /// Fetches one kind and updates its collection; a failure is reported and leaves the
        /// collection as it was.
        /// </summary>
        private async Task<IReadOnlyList<EntityChange>> CollectAsync<TEntity>(
            EntityType entityType,
            Func<CancellationToken, Task<IReadOnlyList<TEntity>>> fetch,
            Func<IEnumerable<TEntity>, IReadOnlyList<EntityChange>> update,
            SemaphoreSlim throttle,
            CancellationToken cancellationToken)
        {
            // Waited before the try so a cancelled wait, which takes no slot, releases none.
            await throttle.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Exceptions from fetch or update are caught below unless cancellation was
                // requested. CollectionError may be raised by several fetches at the same time.
                var entities = await fetch(cancellationToken).ConfigureAwait(false);
                return update(entities);
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                Log.Warn($"Failed to collect {entityType}", ex);
                CollectionError?.Invoke(this, new CollectionErrorEventArgs(ex, entityType));
                return Array.Empty<EntityChange>();
            }
            finally
            {
                throttle.Release();
            }
        }

        /// <summary>
        /// Connects on the first cycle and chooses the fetchers for the API version.
        /// </summary>
        private async Task ConnectAsync(CancellationToken cancellationToken)
        {
            if (_httpClient != null)
                return;

            // The credential type picks the factory's authentication provider: API key, or basic
            // with a SessionManager.
            ICredential credential = _settings.UseApiKey
                ? new ApiKeyCredential(_settings.ApiKey)
                : new BasicCredential(_settings.Username, _settings.Password);
            var connection = new WelrotraConnectionSettings
            {
                Host = _settings.Host,
                SslMode = _settings.SslMode,
                SslFingerprint = _settings.SslFingerprint,
                CredentialType = credential.CredentialType
            };
            // true hands the handlers to the HttpClient, so disposing _httpClient also disposes
            // the authentication and certificate handlers.
            var httpClient = WelrotraClientFactory.Create(connection, credential, true);
            var v4Client = new WelrotraV4Client(httpClient, connection);

            // ForceV2 and ForceV4 skip detection; any other preference asks the v4 client for the
            // version.
            var version = _settings.PreferredApiVersion switch
            {
                ApiVersionPreference.ForceV2 => ApiVersion.V2,
                ApiVersionPreference.ForceV4 => ApiVersion.V4,
                _ => await v4Client.DetectAndConnectAsync(cancellationToken).ConfigureAwait(false)
            };
            Log.InfoFormat("Collecting from {0} through API {1}", _settings.Host, version);

            // On V4, VMs, hosts, datastores and clusters are wrapped with the stats client,
            // snapshots use the plain adapter, and VDisksFetcherV4 is built with no client.
            if (version == ApiVersion.V4)
            {
                var stats = new AiopsStatsClient(v4Client.HttpClient);
                _vmsFetcher = new VmsFetcherV4WithStats(new VmsFetcherV4Adapter(v4Client), stats);
                _hostsFetcher = new HostsFetcherV4WithStats(new HostsFetcherV4Adapter(v4Client), stats);
                _vDisksFetcher = new VDisksFetcherV4();
                _datastoresFetcher = new DatastoresFetcherV4WithStats(new DatastoresFetcherV4Adapter(v4Client), stats);
                _clustersFetcher = new ClustersFetcherV4WithStats(new ClustersFetcherV4Adapter(v4Client), stats);
                _snapshotsFetcher = new SnapshotsFetcherV4Adapter(v4Client);
            }
            else
            {
                // All six V2 fetchers share one V2 client over the same HttpClient.
                var v2Client = new WelrotraV2Client(httpClient, connection);
                _vmsFetcher = new VmsFetcherV2(v2Client);
                _hostsFetcher = new HostsFetcherV2(v2Client);
                _vDisksFetcher = new VDisksFetcherV2(v2Client);
                _datastoresFetcher = new DatastoresFetcherV2(v2Client);
                _clustersFetcher = new ClustersFetcherV2(v2Client);
                _snapshotsFetcher = new SnapshotsFetcherV2(v2Client);
            }
            _httpClient = httpClient;
        }

        private async Task RunAsync(CancellationToken stop)
        {
            // PeriodicTimer coalesces ticks missed during a long cycle, so a cycle longer than
            // CollectionInterval is followed by one more at once, not by a backlog.
            using var timer = new PeriodicTimer(_settings.CollectionInterval);
            do
            {
                try
                {
                    // No stop token is passed, so Stop never interrupts a cycle. A cycle's
                    // exception, such as a failed connect, is logged and reported, and the loop
                    // goes on.
                    await CollectOnceAsync().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error("Collection cycle failed", ex);
                    CollectionError?.Invoke(this, new CollectionErrorEventArgs(ex));
                }
            }
            while (await NextTickAsync(timer, stop).ConfigureAwait(false));
        }

        private static async Task<bool> NextTickAsync(PeriodicTimer timer, CancellationToken stop)
        {
            try
            {
                // A cancelled stop token becomes false, so the loop ends normally and Stop's
                // GetResult does not throw.
                return await timer.WaitForNextTickAsync(stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the schedule and releases the connection.
        /// </summary>
        public void Dispose()
        {
            // Stop comes first so the background loop has ended before its HttpClient is disposed.
            Stop();
            _httpClient?.Dispose();
            _cycleLock.Dispose();
        }
    }
}
