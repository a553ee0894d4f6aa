using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching datastore entities from the Welrotra API.
    /// </summary>
    public interface IDatastoresFetcher
    {
        /// <summary>
        /// Asynchronously fetches all datastores from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of datastore entities.</returns>
        Task<IReadOnlyList<DatastoreBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
