using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching virtual disk entities from the Welrotra API.
    /// </summary>
    public interface IVDisksFetcher
    {
        /// <summary>
        /// Asynchronously fetches all virtual disks from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of virtual disk entities.</returns>
        Task<IReadOnlyList<VDiskBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
