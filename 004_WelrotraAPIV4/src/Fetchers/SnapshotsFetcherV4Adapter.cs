/*
 * Collects every VM recovery point from the v4.1 client by paging with skip and limit and a
 * valid-only filter, then returns them as base snapshots. Each page request waits for the previous
 * one, because the stop decision depends on the running count. Any page failure is logged and
 * rethrown, so a partly built list is never returned on error.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Models.Responses;
using Welrotra.Types.Entities;
using V4Filter = Welrotra.API.V4.Models.Common.FilterOptions;
using ApiV4 = Welrotra.API.V4.Models.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// Adapts the v4 client's recovery-point listing to the snapshots fetcher interface.
    /// </summary>
    public class SnapshotsFetcherV4Adapter : ISnapshotsFetcher
    {
        private static readonly ILog Logger = LogManager.GetLogger("SnapshotsFetcherV4");
        
        private readonly WelrotraV4Client _client;
        private readonly int _pageSize;
        private readonly int _maxRetries;

        public const int DefaultPageSize = WelrotraV4Constants.MaxPageSize;
        public const int DefaultMaxRetries = 3;

        public SnapshotsFetcherV4Adapter(
            WelrotraV4Client client,
            int pageSize = DefaultPageSize,
            int maxRetries = DefaultMaxRetries)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            // Larger requested sizes are capped at the API maximum. For example, a request for
            // twice the maximum still fetches maximum-sized pages.
            _pageSize = Math.Min(pageSize, DefaultPageSize);
            _maxRetries = maxRetries;
        }

        /// <summary>
        /// Fetches all snapshots (VM recovery points) from the cluster.
        /// </summary>
        public async Task<IReadOnlyList<SnapshotBase>> FetchAllAsync(
            CancellationToken cancellationToken = default)
        {
            var allSnapshots = new List<ApiV4.Snapshot>();
            int page = 0;
            bool hasMore = true;

            Logger.Debug("Starting snapshots fetch from v4.1 API");

            // If cancellation is seen between pages, the loop ends without throwing and whatever
            // has been gathered so far is returned.
            while (hasMore && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The offset is page times page size. With a page size of 100, the third
                    // request (page 2) skips 200 items.
                    ListResponseV4<ApiV4.Snapshot> response = await _client.GetVmRecoveryPointsAsync(
                        filter: V4Filter.ValidOnly(),
                        skip: page * _pageSize,
                        limit: _pageSize,
                        cancellationToken: cancellationToken).ConfigureAwait(false);

                    allSnapshots.AddRange(response.Data);

                    // A positive total from the server drives the stop rule. With a total of 250
                    // and pages of 100, it stops after the third page brings the count to 250.
                    if (response.Metadata?.TotalAvailableResults > 0)
                    {
                        hasMore = allSnapshots.Count < response.Metadata.TotalAvailableResults;
                    }
                    else
                    {
                        // With no usable total, a full page means there may be more. A short or
                        // empty page ends the loop, so an exact multiple of the page size costs
                        // one extra empty request.
                        hasMore = response.Data.Count == _pageSize;
                    }

                    page++;
                }
                catch (Exception ex)
                {
                    // The page index in the message is the one that failed, because page is only
                    // incremented after a successful request.
                    Logger.Warn($"Error fetching snapshots page {page}: {ex.Message}");
                    throw;
                }
            }

            Logger.Info($"Fetched {allSnapshots.Count} snapshots from v4.1 API");

            return allSnapshots;
        }
    }
}
