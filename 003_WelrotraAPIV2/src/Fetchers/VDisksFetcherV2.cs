using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.Fetchers;
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Models.Entities;
using Welrotra.API.V2.Models.Responses;
using Welrotra.Types.Entities;

namespace Welrotra.API.V2.Fetchers;

/// <summary>
/// Fetches v2.0 virtual disks with configurable page size and retry logic.
/// Implements deduplication (disks can appear on multiple page boundaries).
/// </summary>
public class VDisksFetcherV2 : IVDisksFetcher
{
    private static readonly ILog Logger = LogManager.GetLogger("VDisksFetcher");

    private readonly WelrotraV2Client _client;
    private readonly int _pageSize;
    private readonly int _maxRetries;

    public const int DefaultPageSize = 3000;
    public const int DefaultMaxRetries = 3;

    /// <summary>
    /// Initializes a new instance of the <see cref="VDisksFetcherV2"/> class.
    /// </summary>
    /// <param name="client">The WelrotraV2 API client.</param>
    /// <param name="pageSize">Number of disks per page.</param>
    /// <param name="maxRetries">Maximum retry attempts per page on transient failure.</param>
    public VDisksFetcherV2(
        WelrotraV2Client client,
        int pageSize = DefaultPageSize,
        int maxRetries = DefaultMaxRetries)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _pageSize = pageSize;
        _maxRetries = maxRetries;
    }

    /// <summary>
    /// Fetches all virtual disks from the cluster via v2.0 API with pagination.
    /// Deduplicates disks that may appear on multiple page boundaries.
    /// </summary>
    public async Task<IReadOnlyList<VDiskBase>> FetchAllAsync(
        CancellationToken cancellationToken = default)
    {
        var allDisks = new List<VDisk>();
        var offset = 0;
        long totalCount = -1;

        while (totalCount == -1 || offset < totalCount)
        {
            VDisksResponse response = null;

            // Allows _maxRetries + 1 calls per page; with the default of 3 that is four tries.
            for (int attempt = 0; attempt <= _maxRetries; attempt++)
            {
                try
                {
                    response = await _client
                        .GetVirtualDisksAsync(offset / _pageSize + 1, _pageSize, cancellationToken)
                        .ConfigureAwait(false);
                    break;
                }
                catch (Exception ex) when (attempt < _maxRetries &&
                    (ex is TaskCanceledException ||
                     ex is TimeoutException))
                {
                    Logger.Warn(
                        $"Transient error on vdisk page at offset {offset} " +
                        $"(attempt {attempt + 1}/{_maxRetries + 1}): {ex.Message}");

                    // Pause doubles each retry: 2s, 4s, then 8s with the defaults, 14s at most
                    // before the fourth try.
                    var delaySeconds = (int)Math.Pow(2, attempt + 1);
                    Logger.Warn(
                        $"Retry {attempt + 1}/{_maxRetries} for vdisk page at offset {offset} " +
                        $"(delay: {delaySeconds}s)");

                    // Passing the token lets cancellation end a pause early instead of waiting it
                    // out.
                    await Task.Delay(
                        TimeSpan.FromSeconds(delaySeconds),
                        cancellationToken).ConfigureAwait(false);
                }
            }

            // Reaching here with null means the service returned no entities, since an exhausted
            // retry would have thrown; the disks gathered so far are still returned.
            if (response?.Entities == null)
            {
                Logger.Warn($"v2.0 Vdisk response at offset {offset} was null. Ending pagination.");
                break;
            }

            allDisks.AddRange(response.Entities);
            // A missing total becomes 0, which ends the loop after this page.
            totalCount = Convert.ToInt64(response.Metadata?.TotalEntities ?? 0);

            Logger.Info(
                $"Fetched {response.Entities.Length} v2.0 vdisks (offset: {offset}, " +
                $"total: {totalCount}, actual: {allDisks.Count})");

            // A short page is taken as the end even if the reported total is larger.
            if (response.Entities.Length < _pageSize)
                break; // Last page

            offset += _pageSize;
        }

        // Deduplicate by UUID (pagination boundaries can produce overlaps)
        var dedupedDisks = DeduplicateDisks(allDisks);

        Logger.Info(
            $"v2.0 vdisks fetch complete: {dedupedDisks.Count} unique disks " +
            $"(total fetched before dedup: {allDisks.Count})");

        return dedupedDisks;
    }

    /// <summary>
    /// Keeps the first disk for each UUID, compared without regard to case; disks with a null or
    /// empty UUID are dropped, so the result can be smaller than the fetched count even without
    /// overlaps.
    /// </summary>
    private static IReadOnlyList<VDisk> DeduplicateDisks(List<VDisk> disks)
    {
        var seen = new Dictionary<string, VDisk>(StringComparer.OrdinalIgnoreCase);

        foreach (var disk in disks)
        {
            if (string.IsNullOrEmpty(disk.Uuid))
                continue;

            if (!seen.ContainsKey(disk.Uuid))
                seen[disk.Uuid] = disk;
            // Keep first occurrence (no update if duplicate)
        }

        return seen.Values.ToList().AsReadOnly();
    }
}
