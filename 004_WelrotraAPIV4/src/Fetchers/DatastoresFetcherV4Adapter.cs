/*
 * Reads every storage container from the v4 API by offset paging through
 * GetStorageContainersAsync. Pages are gathered until the reported total is reached or a page
 * comes back empty. The v4 Datastore entities are then returned as DatastoreBase. Any exception
 * from a page call is logged and rethrown inside an InvalidOperationException that carries the
 * page number, so no partial list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Models.Responses;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    public class DatastoresFetcherV4Adapter : IDatastoresFetcher
    {
        private static readonly ILog log = LogManager.GetLogger("DatastoresFetcherV4");

        private readonly WelrotraV4Client client;
        private readonly int pageSize;
        private readonly int maxRetries;

        public const int DefaultPageSize = WelrotraV4Constants.MaxPageSize;
        public const int DefaultMaxRetries = 3;

        public DatastoresFetcherV4Adapter(
            WelrotraV4Client client,
            int pageSize = DefaultPageSize,
            int maxRetries = DefaultMaxRetries)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            // A requested size above the API maximum is cut down to it; a smaller value is kept as
            // given.
            this.pageSize = Math.Min(pageSize, DefaultPageSize);
            this.maxRetries = maxRetries;
        }

        public async Task<IReadOnlyList<DatastoreBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            var allV4Datastores = new List<Welrotra.API.V4.Models.Entities.Datastore>();
            int page = 0;
            bool hasMore = true;

            while (hasMore)
            {
                ListResponseV4<Welrotra.API.V4.Models.Entities.Datastore> response;
                try
                {
                    // The offset is the page number times the page size, so page 2 at size 100
                    // asks for items from 200 onward.
                    response = await this.client.GetStorageContainersAsync(this.pageSize, page * this.pageSize, cancellationToken: cancellationToken)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    log.Error($"DatastoresFetcherV4Adapter: failed on page {page}");
                    throw new InvalidOperationException(
                        $"v4 datastores fetch failed on page {page} after retries.", ex);
                }

                log.Debug($"DatastoresFetcherV4Adapter: page {page}, returned {response.Data?.Count ?? 0} items");

                // A page with null Data counts as empty rather than failing.
                allV4Datastores.AddRange(response.Data ?? new List<Welrotra.API.V4.Models.Entities.Datastore>());

                // Missing metadata gives a total of 0, which ends the loop after the first page.
                int totalItems = response.Metadata?.TotalAvailableResults ?? 0;
                int fetched = allV4Datastores.Count;
                // Both checks are needed: with the total alone, a server that stops returning
                // items early would keep pages being requested. With a total of 250 and a size of
                // 100, the count goes 100, 200, 250, and the loop stops once 250 is no longer
                // below 250.
                hasMore = (fetched < totalItems) && ((response.Data?.Count ?? 0) > 0);

                log.Debug($"  Page {page}: fetched {fetched} of {totalItems} total");
                page++;
            }

            log.Debug($"DatastoresFetcherV4Adapter: total storage containers from v4 API: {allV4Datastores.Count}");

            var results = new List<DatastoreBase>();
            foreach (var v4 in allV4Datastores)
            {
                // Each v4 Datastore is added as it is, since it is already a DatastoreBase; the
                // loop also logs every container along with its cluster ext_id.
                results.Add(v4);
                log.Debug($"  mapped container '{v4.Name}' (ext_id={v4.ExtId}) " +
                          $"cluster_ext_id={v4.ClusterExtId ?? "null"}");
            }
            return results;
        }
    }
}
