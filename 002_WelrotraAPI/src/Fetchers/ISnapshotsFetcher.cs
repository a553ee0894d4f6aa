using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching snapshot entities from the Welrotra API.
    /// </summary>
    public interface ISnapshotsFetcher
    {
        /// <summary>
        /// Asynchronously fetches all snapshots from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of snapshot entities.</returns>
        Task<IReadOnlyList<SnapshotBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
