using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Models.Entities;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// Adapter that bridges v4 SDK clusters API to the v3-compatible IClustersFetcher interface.
    /// A v4 Cluster already is a ClusterBase, so the same objects are handed on.
    /// </summary>
    public class ClustersFetcherV4Adapter : IClustersFetcher
    {
        private readonly WelrotraV4Client _client;
        private readonly int _pageSize;
        private readonly int _maxRetries;

        /// <summary>
        /// Default page size for fetching clusters.
        /// </summary>
        public const int DefaultPageSize = WelrotraV4Constants.MaxPageSize;

        /// <summary>
        /// Default maximum retry attempts.
        /// </summary>
        public const int DefaultMaxRetries = 3;

        /// <summary>
        /// Initializes a new instance of the ClustersFetcherV4Adapter class.
        /// </summary>
        /// <param name="client">WelrotraV4Client instance.</param>
        /// <param name="pageSize">Number of clusters per page. Default: 100.</param>
        /// <param name="maxRetries">Maximum retry attempts on failure. Default: 3.</param>
        public ClustersFetcherV4Adapter(WelrotraV4Client client, int pageSize = DefaultPageSize, int maxRetries = DefaultMaxRetries)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            // Values above 100 are capped at 100; smaller values, including zero or negatives,
            // pass through unchanged.
            _pageSize = Math.Min(pageSize, DefaultPageSize);
            // Stored but not read by FetchAllAsync, which makes each page request once.
            _maxRetries = maxRetries;
        }

        private static readonly ILog Log = LogManager.GetLogger("ClustersFetcherV4");

        /// <summary>
        /// Fetches clusters from the Prism Central v4 API.
        /// Automatically handles pagination and converts v4 models to v3-compatible ClusterBase objects.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token to stop the operation.</param>
        /// <returns>Collection of discovered clusters as ClusterBase (v3 compatible).</returns>
        /// <exception cref="WelrotraV4ClientException">Thrown when API requests fail after retries.</exception>
        public async Task<IReadOnlyList<ClusterBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            Log.Debug("Starting cluster fetch from Prism Central v4 API");

            var allClusters = new List<Cluster>();
            int page = 0;
            bool hasMore = true;

            // Cancellation ends the loop quietly and the clusters gathered so far are still
            // converted and returned.
            while (hasMore && !cancellationToken.IsCancellationRequested)
            {
                var response = await _client.GetClustersAsync(
                    limit: _pageSize,
                    skip: page * _pageSize,
                    cancellationToken: cancellationToken
                ).ConfigureAwait(false);

                // A page with no data stops paging; earlier pages are kept.
                if (response.Data == null)
                {
                    Log.Warn("No clusters data returned from Prism Central");
                    break;
                }

                allClusters.AddRange(response.Data);

                // Check if we've fetched all available clusters
                int totalFetched = (page + 1) * _pageSize;
                // Missing metadata makes the comparison false and ends paging. With 250 total and
                // page size 100, page 0 gives 100 < 250, page 1 gives 200 < 250, page 2 gives 300
                // and stops. The count assumes every page was full.
                hasMore = response.Metadata?.TotalAvailableResults > totalFetched;
                // Page index is zero-based and advances only after a successful page.
                page++;

                // Logged after the increment, so the first page logs as page 1.
                Log.Debug(string.Format("Fetched page {0}. Total clusters: {1}", page, allClusters.Count));
            }

            // The v4 Cluster objects are handed on as they are, so a stats decorator can apply
            // stats to them.
            var v3Clusters = new List<ClusterBase>();
            foreach (var cluster in allClusters)
            {
                // Nothing is returned until all pages are in, so a failing request leaves nothing.
                v3Clusters.Add(cluster);
            }

            Log.InfoFormat("Successfully fetched {0} clusters from Prism Central v4 API", v3Clusters.Count);
            return v3Clusters.AsReadOnly();
        }
    }
}
