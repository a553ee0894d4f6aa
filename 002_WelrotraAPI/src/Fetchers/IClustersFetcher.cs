using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching cluster entities from the Welrotra API.
    /// </summary>
    public interface IClustersFetcher
    {
        /// <summary>
        /// Asynchronously fetches all clusters from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of cluster entities.</returns>
        Task<IReadOnlyList<ClusterBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
