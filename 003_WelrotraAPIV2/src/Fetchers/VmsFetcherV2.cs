/*
 * Collects virtual machines from several API versions into one list with a single entry per UUID.
 * FetchAllAsync creates a case-insensitive map and runs the V1, V2, V3 and V4 fetches one after
 * another, each writing into that same map. V1 and V2 share FetchVmPagesAsync, which requests
 * pages through the client and passes each page to MergeVms. MergeVms gives each UUID its own
 * stored VirtualMachine and lets every incoming record apply itself onto it.
 */
using Welrotra.API.Exceptions;
using Welrotra.API.Fetchers;
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Models.Responses;
using Welrotra.Types.Entities;
using log4net;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.V2.Models.Entities;

namespace Welrotra.API.V2.Fetchers;

public partial class VmsFetcherV2(
    WelrotraV2Client client,
    int pageSize = VmsFetcherV2.DefaultPageSize,
    int maxRetries = VmsFetcherV2.DefaultMaxRetries)
    : IVmsFetcher

{
    public async Task<IReadOnlyList<VirtualMachineBase>> FetchAllAsync(CancellationToken cancellationToken = default)
    {
        // Keys ignore case, so records whose UUIDs differ only in letter case land in the same
        // entry.
        Dictionary<string, VirtualMachine> result = new Dictionary<string, VirtualMachine>(StringComparer.OrdinalIgnoreCase);

        // Fetch from all APIs (additive)
        // 1. V1 API data
        await FetchV1VmsAsync(result, cancellationToken).ConfigureAwait(false);

        // 2. V2 API data
        await FetchV2VmsAsync(result, cancellationToken).ConfigureAwait(false);

        // V3 and V4 run after V1 and V2 and write into the same map, so their records are applied
        // onto any entries already there.
        await FetchV3VmsAsync(result, cancellationToken).ConfigureAwait(false);

        await FetchV4VmsAsync(result, cancellationToken).ConfigureAwait(false);

        log.InfoFormat("Fetched {0} VMs", result.Count);
        // The returned list holds one VirtualMachine per distinct non-empty UUID found in any
        // source.
        return result.Values.ToList().AsReadOnly();
    }

    /// <summary>
    /// A null client fails at construction instead of at the first fetch.
    /// </summary>
    readonly WelrotraV2Client client = client ?? throw new ArgumentNullException(nameof(client));
    readonly int pageSize = pageSize;
    readonly int maxRetries = maxRetries;

    public const int DefaultPageSize = WelrotraV2Constants.DefaultPageSize;
    public const int DefaultMaxRetries = 3;

    static readonly ILog log = LogManager.GetLogger("VmsFetcher");

    Task FetchV1VmsAsync(
        Dictionary<string, VirtualMachine> vmMap,
        CancellationToken cancellationToken)
    {
        return FetchVmPagesAsync("V1", client.GetVmsV1Async, vmMap, cancellationToken);
    }

    Task FetchV2VmsAsync(
        Dictionary<string, VirtualMachine> vmMap,
        CancellationToken cancellationToken)
    {
        return FetchVmPagesAsync("V2", client.GetVmsV2Async, vmMap, cancellationToken);
    }

    /// <summary>
    /// Reads the v1 or v2 VM list page by page and merges each page into the map.
    /// </summary>
    async Task FetchVmPagesAsync(
        string api,
        Func<int, int, CancellationToken, Task<VmsResponse>> getPage,
        Dictionary<string, VirtualMachine> vmMap,
        CancellationToken cancellationToken)
    {
        try
        {
            // Pages of the configured pageSize are requested until the reported total is reached
            // and a page comes back short, or a page comes back empty.
            int offset = 0;
            VmsResponse? resp;
            do
            {
                // With pageSize 100 and a reported total of 250, offset goes 0, 100, 200, 250. The
                // third page has 50 entries, and 250 is not below 250, so the loop stops. With no
                // metadata the total counts as 0, and paging continues while pages come back full.
                resp = await getPage(offset, pageSize, cancellationToken).ConfigureAwait(false);
                if (resp?.Entities == null)
                {
                    log.WarnFormat("{0} VM response returned null entities", api);
                    // A missing page ends this source quietly, and pages already merged stay in
                    // the map.
                    return;
                }

                MergeVms(resp.Entities, vmMap);

                log.DebugFormat("Fetched {0} VMs from {1} API", resp.Entities.Length, api);
                offset += resp.Entities.Length;
            }
            while (resp.Entities.Length > 0 && (offset < (resp.Metadata?.TotalEntities ?? 0) || resp.Entities.Length == pageSize));
        }
        catch (Exception ex)
        {
            log.Error($"Failed to fetch {api} VM data", ex);
            // Rethrowing stops FetchAllAsync, so later sources are not fetched.
            throw;
        }
    }

    void MergeVms(
        IEnumerable<VirtualMachine> vms,
        Dictionary<string, VirtualMachine> vmMap)
    {
        foreach (VirtualMachine vm in vms)
        {
            // Records without a UUID have no key and are skipped.
            if (string.IsNullOrEmpty(vm.Uuid))
                continue;

            if (!vmMap.TryGetValue(vm.Uuid, out VirtualMachine? existing))
            {
                // The map stores its own instance rather than the incoming record, and each record
                // is applied onto that instance.
                existing = new VirtualMachine();
                vmMap[vm.Uuid] = existing;
            }

            vm.ApplyTo(existing);
        }
    }

    private static bool IsV3PcUnsupported(WelrotraApiException ex)
    {
        // Only HTTP 412 qualifies. The phrase is matched ignoring case, and a null message counts
        // as empty.
        if (ex.StatusCode != HttpStatusCode.PreconditionFailed)
            return false;

        return (ex.Message ?? string.Empty).IndexOf("not supported on Prism Central", StringComparison.OrdinalIgnoreCase) >= 0;
    }

}
