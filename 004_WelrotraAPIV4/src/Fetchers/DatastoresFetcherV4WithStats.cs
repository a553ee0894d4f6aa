/*
 * Wraps another datastore fetcher: it awaits the inner fetch, then passes any results that are v4
 * Datastore entities to AiopsStatsClient.ApplyDatastoreStatsAsync, and returns the inner list
 * itself. A null stats client is allowed and turns this wrapper into a pass-through.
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
    public class DatastoresFetcherV4WithStats : IDatastoresFetcher
    {
        private readonly IDatastoresFetcher inner;
        private readonly AiopsStatsClient statsClient;

        public DatastoresFetcherV4WithStats(IDatastoresFetcher innerFetcher, AiopsStatsClient statsClient)
        {
            this.inner = innerFetcher ?? throw new ArgumentNullException(nameof(innerFetcher));
            this.statsClient = statsClient;
        }

        public async Task<IReadOnlyList<DatastoreBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            IReadOnlyList<DatastoreBase> result = await this.inner.FetchAllAsync(cancellationToken).ConfigureAwait(false);

            if (this.statsClient != null)
            {
                // Only v4 Datastore instances go to the stats client; other DatastoreBase entries
                // are returned without stats.
                var v4Datastores = result.OfType<Datastore>().ToList();

                // An empty filtered list means the stats client is not called.
                if (v4Datastores.Count > 0)
                {
                    await this.statsClient.ApplyDatastoreStatsAsync(v4Datastores, cancellationToken).ConfigureAwait(false);
                }
            }

            return result;
        }
    }
}
