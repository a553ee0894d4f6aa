/*
 * Collects every VM from the v4.1 client by paging with skip and limit and a valid-only filter.
 * After all pages are in, it fills each VM's flat IP address list from its NICs and returns the
 * VMs as the base type. Pages are requested one at a time, because the stop decision depends on
 * the running count. A page failure is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Models.Entities;
using Welrotra.API.V4.Models.Responses;
using Welrotra.Types.Entities;
using V4Filter = Welrotra.API.V4.Models.Common.FilterOptions;
using ApiV4 = Welrotra.API.V4.Models.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// Adapts the v4 client's VM listing to the VM fetcher interface and adds derived IP addresses.
    /// </summary>
    public class VmsFetcherV4Adapter : IVmsFetcher
    {
        private static readonly ILog Logger = LogManager.GetLogger("VmsFetcherV4");
        
        private readonly WelrotraV4Client _client;
        private readonly int _pageSize;
        private readonly int _maxRetries;

        public const int DefaultPageSize = WelrotraV4Constants.MaxPageSize;
        public const int DefaultMaxRetries = 3;

        public VmsFetcherV4Adapter(
            WelrotraV4Client client,
            int pageSize = DefaultPageSize,
            int maxRetries = DefaultMaxRetries)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            // Requested sizes above the API maximum are reduced to that maximum.
            _pageSize = Math.Min(pageSize, DefaultPageSize);
            _maxRetries = maxRetries;
        }

        /// <summary>
        /// Fetches all VMs from the cluster with full field population.
        /// </summary>
        public async Task<IReadOnlyList<VirtualMachineBase>> FetchAllAsync(
            CancellationToken cancellationToken = default)
        {
            var allVms = new List<ApiV4.VirtualMachine>();
            int page = 0;
            bool hasMore = true;

            Logger.Debug("Starting VM fetch from v4.1 API");

            // If cancellation is seen between pages, the loop exits quietly and the VMs fetched so
            // far are still processed and returned.
            while (hasMore && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // The offset is page times page size. With pages of 100, page 3 skips 300.
                    ListResponseV4<ApiV4.VirtualMachine> response = await _client.GetVmsAsync(
                        filter: V4Filter.ValidOnly(),
                        skip: page * _pageSize,
                        limit: _pageSize,
                        cancellationToken: cancellationToken).ConfigureAwait(false);

                    allVms.AddRange(response.Data);

                    // With a positive server total, paging stops once the count reaches it.
                    // Otherwise a short page ends it, so an exact multiple of the page size needs
                    // one extra empty request.
                    if (response.Metadata?.TotalAvailableResults > 0)
                    {
                        hasMore = allVms.Count < response.Metadata.TotalAvailableResults;
                    }
                    else
                    {
                        hasMore = response.Data.Count == _pageSize;
                    }

                    page++;
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Error fetching VMs page {page}: {ex.Message}");
                    throw;
                }
            }

            // This runs only after paging completes, so each VM that was collected is processed
            // exactly once.
            foreach (var vm in allVms)
            {
                PopulateIpAddresses(vm);
            }

            Logger.Info($"Fetched {allVms.Count} VMs from v4.1 API");

            return allVms;
        }

        /// <summary>
        /// Replaces vm.IpAddresses with the IPv4 addresses from each NIC in NIC order: configured
        /// addresses first, then learned ones. Null or empty values are skipped, and duplicates are
        /// kept. An address that is both configured and learned appears twice.
        /// </summary>
        private void PopulateIpAddresses(ApiV4.VirtualMachine vm)
        {
            // A VM with no NICs gets an empty array rather than null, so callers can enumerate the
            // list without a check.
            if (vm.VmNics == null || vm.VmNics.Length == 0)
            {
                vm.IpAddresses = Array.Empty<string>();
                return;
            }

            var ips = new List<string>();
            foreach (VmNic nic in vm.VmNics)
            {
                // Get IPs from NetworkInfo
                if (nic.NetworkInfo?.Ipv4Config?.IpAddresses != null)
                {
                    foreach (IpAddress ip in nic.NetworkInfo.Ipv4Config.IpAddresses)
                    {
                        if (!string.IsNullOrEmpty(ip.Value))
                        {
                            ips.Add(ip.Value);
                        }
                    }
                }
                // Also check learned IPs
                if (nic.NetworkInfo?.Ipv4Info?.LearnedIpAddresses != null)
                {
                    // Learned addresses are read even when the configured list is missing, because
                    // the two checks are independent.
                    foreach (IpAddress ip in nic.NetworkInfo.Ipv4Info.LearnedIpAddresses)
                    {
                        if (!string.IsNullOrEmpty(ip.Value))
                        {
                            ips.Add(ip.Value);
                        }
                    }
                }
            }

            // Any earlier value of IpAddresses is overwritten, even when the new list is empty.
            vm.IpAddresses = ips.ToArray();
        }
    }
}
