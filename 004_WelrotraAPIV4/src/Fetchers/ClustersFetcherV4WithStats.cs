/*
 * Wraps another cluster fetcher: it awaits the inner fetch, then passes any results that are v4
 * Cluster entities to AiopsStatsClient.ApplyClusterStatsAsync, and returns the same list it got
 * from the inner fetcher. A null stats client is accepted and skips the stats step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Models.Entities;
using Welrotra.API.V4.Stats;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    public class ClustersFetcherV4WithStats : IClustersFetcher
    {
        private readonly IClustersFetcher inner;
        private readonly AiopsStatsClient statsClient;

        public ClustersFetcherV4WithStats(IClustersFetcher innerFetcher, AiopsStatsClient statsClient)
        {
            this.inner = innerFetcher ?? throw new ArgumentNullException(nameof(innerFetcher));
            this.statsClient = statsClient;
        }

        public async Task<IReadOnlyList<ClusterBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            IReadOnlyList<ClusterBase> result = await this.inner.FetchAllAsync(cancellationToken).ConfigureAwait(false);

            if (this.statsClient != null)
            {
                // Entries of other ClusterBase types are left out of the stats call but still stay
                // in the returned list.
                var v4Clusters = result.OfType<Cluster>().ToList();

                // When nothing matches, the stats client is not called at all.
                if (v4Clusters.Count > 0)
                {
                    await this.statsClient.ApplyClusterStatsAsync(v4Clusters, cancellationToken).ConfigureAwait(false);
                }
            }

            return result;
        }
    }
}
