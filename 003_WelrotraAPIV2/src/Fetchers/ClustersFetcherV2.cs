/*
 * Fetches all clusters and the HA configuration concurrently through the shared client, then
 * copies the HA state and failover flag onto the first cluster before returning the list. A failed
 * HA request is logged and treated as absent, so clusters still come back without HA data. A
 * failed cluster request is logged and rethrown. A missing or empty cluster list yields an empty
 * result and skips the merge.
 */
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Models.Entities;
using Welrotra.API.V2.Models.Responses;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Welrotra.Types.Entities;
using Welrotra.API.Fetchers;
using log4net;

namespace Welrotra.API.V2.Fetchers
{
    public class ClustersFetcherV2 : IClustersFetcher
    {
        private readonly WelrotraV2Client _client;
        private static readonly ILog Logger = LogManager.GetLogger("ClustersFetcher");

        public ClustersFetcherV2(WelrotraV2Client client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<IReadOnlyList<ClusterBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Both requests start before either is awaited, so they run in parallel instead of
                // adding their latencies.
                var clustersTask = _client.GetClustersAsync(cancellationToken);
                var haTask = FetchHaResponseAsync(_client, cancellationToken);

                // The HA helper swallows its own exceptions, so a fault here comes from the
                // cluster request and reaches the catch below.
                await Task.WhenAll(clustersTask, haTask).ConfigureAwait(false);

                // Both tasks have finished by now, so these awaits only unwrap results.
                var response = await clustersTask.ConfigureAwait(false);
                var haResponse = await haTask.ConfigureAwait(false);

                if (response?.Entities == null || response.Entities.Length == 0)
                {
                    Logger.Warn("Clusters response returned null or empty entities");
                    return Array.Empty<Cluster>();
                }

                // Merge HA data into the first cluster
                if (haResponse != null && response.Entities.Length > 0)
                {
                    // Only entity 0 receives HA data: with three clusters, the first gets HaState
                    // and FailoverEnabled and the other two keep what the response held.
                    MergeHaData(response.Entities[0], haResponse);
                }

                Logger.InfoFormat("Fetched {0} clusters", response.Entities.Length);
                return response.Entities.ToList().AsReadOnly();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to fetch clusters", ex);
                throw;
            }
        }

        /// <summary>
        /// Catches every exception, cancellation included, and returns null so HA trouble never
        /// fails the cluster fetch.
        /// </summary>
        private async Task<HaResponse> FetchHaResponseAsync(WelrotraV2Client client, CancellationToken cancellationToken)
        {
            try
            {
                return await client.GetHaAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Warn("Failed to fetch HA configuration, continuing without HA data", ex);
                return null;
            }
        }

        private void MergeHaData(Cluster cluster, HaResponse haResponse)
        {
            // A null first element is skipped silently rather than throwing.
            if (cluster == null || haResponse == null)
                return;

            cluster.HaState = haResponse.HaState;
            cluster.FailoverEnabled = haResponse.FailoverEnabled;
            Logger.DebugFormat("Merged HA data into cluster: HaState={0}, FailoverEnabled={1}",
                haResponse.HaState, haResponse.FailoverEnabled);
        }
    }
}
