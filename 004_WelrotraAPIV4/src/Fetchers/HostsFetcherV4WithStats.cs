/*
 * Wraps another hosts fetcher and returns the same list it produced, after passing any v4 Host
 * entities in it to an AIOPS stats client when one was supplied. Without a stats client the result
 * matches the inner fetcher's output. The inner fetch always finishes before stats are requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Stats;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// v4.1 Hosts fetcher with stats support.
    /// Wraps base fetcher and adds AIOPS statistics.
    /// </summary>
    public class HostsFetcherV4WithStats : IHostsFetcher
    {
        private readonly IHostsFetcher _innerFetcher;
        /// <summary>
        /// May be null, which turns off the stats step entirely.
        /// </summary>
        private readonly AiopsStatsClient? _statsClient;

        public HostsFetcherV4WithStats(
            IHostsFetcher innerFetcher,
            AiopsStatsClient? statsClient)
        {
            _innerFetcher = innerFetcher ?? throw new ArgumentNullException(nameof(innerFetcher));
            _statsClient = statsClient;
        }

        /// <summary>
        /// Fetches all hosts with statistics.
        /// </summary>
        public async Task<IReadOnlyList<HostBase>> FetchAllAsync(
            CancellationToken cancellationToken = default)
        {
            var hosts = await _innerFetcher.FetchAllAsync(cancellationToken).ConfigureAwait(false);

            if (_statsClient != null)
            {
                // OfType drops null entries and hosts of any other concrete type, so only v4 Host
                // items reach the stats client.
                var typedHosts = hosts.OfType<Models.Entities.Host>().ToList();
                // An empty inner result, or one with no v4 hosts, makes no stats call.
                if (typedHosts.Count > 0)
                {
                    await _statsClient.ApplyHostStatsAsync(typedHosts, cancellationToken).ConfigureAwait(false);
                }
            }

            return hosts;
        }
    }
}
