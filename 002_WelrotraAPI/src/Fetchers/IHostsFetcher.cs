using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching host entities from the Welrotra API.
    /// </summary>
    public interface IHostsFetcher
    {
        /// <summary>
        /// Asynchronously fetches all hosts from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of host entities.</returns>
        Task<IReadOnlyList<HostBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
