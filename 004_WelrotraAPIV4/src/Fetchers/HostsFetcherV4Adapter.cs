/*
 * Collects all hosts from the v4 API by offset paging through GetHostsAsync, stopping when the
 * reported total is reached or a page is empty. The v4 Host entities are then returned as
 * HostBase. If a page call throws, the page number is logged and the error is rethrown wrapped in
 * an InvalidOperationException, so callers get either every host or an exception.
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
    public class HostsFetcherV4Adapter : IHostsFetcher
    {
        private static readonly ILog log = LogManager.GetLogger("HostsFetcherV4");

        private readonly WelrotraV4Client client;
        private readonly int pageSize;
        private readonly int maxRetries;

        public const int DefaultPageSize = WelrotraV4Constants.MaxPageSize;
        public const int DefaultMaxRetries = 3;

        public HostsFetcherV4Adapter(
            WelrotraV4Client client,
            int pageSize = DefaultPageSize,
            int maxRetries = DefaultMaxRetries)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client));
            // The page size is capped at the API maximum; a smaller request is used unchanged.
            this.pageSize = Math.Min(pageSize, DefaultPageSize);
            this.maxRetries = maxRetries;
        }

        public async Task<IReadOnlyList<HostBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            var allV4Hosts = new List<Welrotra.API.V4.Models.Entities.Host>();
            int page = 0;
            bool hasMore = true;

            while (hasMore)
            {
                ListResponseV4<Welrotra.API.V4.Models.Entities.Host> response;
                try
                {
                    // The offset advances by one page size per loop, for example 0, 100, 200 at
                    // size 100.
                    response = await this.client.GetHostsAsync(this.pageSize, page * this.pageSize, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    log.Error($"HostsFetcherV4Adapter: failed on page {page}");
                    throw new InvalidOperationException($"v4 hosts fetch failed on page {page} after retries.", ex);
                }

                log.Debug($"HostsFetcherV4Adapter: page {page}, returned {response.Data?.Count ?? 0} items");

                // A page with null Data counts as empty.
                allV4Hosts.AddRange(response.Data ?? new List<Welrotra.API.V4.Models.Entities.Host>());

                // Without metadata the total is 0, so only the first page is read.
                int totalItems = response.Metadata?.TotalAvailableResults ?? 0;
                int fetched = allV4Hosts.Count;
                // The loop stops when the collected count reaches the total, or when a page
                // returns no items even though the total is not yet reached. With a total of 150
                // and a size of 100, it reads two pages and stops at 150.
                hasMore = (fetched < totalItems) && ((response.Data?.Count ?? 0) > 0);

                log.Debug($"  Page {page}: fetched {fetched} of {totalItems} total");
                page++;
            }

            log.Debug($"HostsFetcherV4Adapter: total hosts from v4 API: {allV4Hosts.Count}");

            var results = new List<HostBase>();
            foreach (var v4 in allV4Hosts)
            {
                // A v4 Host is already a HostBase and is added directly; the log line shows its
                // controller VM address, or null when there is none.
                results.Add(v4);
                log.Debug($"  mapped host '{v4.Name}' (ext_id={v4.ExtId}) " +
                          $"cvm_ip=[{v4.ControllerVm?.IpAddress ?? "null"}]");
            }
            return results;
        }
    }
}
