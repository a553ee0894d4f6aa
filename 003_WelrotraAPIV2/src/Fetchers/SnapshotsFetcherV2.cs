/*
 * Fetches all snapshots with a single client call and returns them as a read-only list, logging
 * how many arrived. If the response or its entities are null, it logs a warning and returns an
 * empty array; any exception is logged and rethrown.
 */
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

public class SnapshotsFetcherV2 : ISnapshotsFetcher
{
    private static readonly ILog Logger = LogManager.GetLogger("SnapshotsFetcher");
    private readonly WelrotraV2Client _client;

    public SnapshotsFetcherV2(
        WelrotraV2Client client)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
    }

    public async Task<IReadOnlyList<SnapshotBase>> FetchAllAsync(
        CancellationToken cancellationToken = default)
    {
        try
        {
            var response = await _client
                .GetSnapshotsAsync(cancellationToken)
                .ConfigureAwait(false);

            // The null-conditional covers both a missing response and a response without an
            // entities array.
            if (response?.Entities == null)
            {
                Logger.Warn("Snapshots response returned null entities");
                return Array.Empty<Snapshot>();
            }

            Logger.InfoFormat(
                "Fetched {0} snapshots", response.Entities.Length);

            return response.Entities.ToList().AsReadOnly();
        }
        catch (Exception ex)
        {
            Logger.Error("Failed to fetch snapshots", ex);
            // A bare throw keeps the original stack trace for the caller.
            throw;
        }
    }
}
