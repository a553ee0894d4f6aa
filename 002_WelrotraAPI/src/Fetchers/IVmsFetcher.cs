using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.Types.Entities;

namespace Welrotra.API.Fetchers
{
    /// <summary>
    /// Defines the contract for fetching virtual machine entities from the Welrotra API.
    /// </summary>
    public interface IVmsFetcher
    {
        /// <summary>
        /// Asynchronously fetches all virtual machines from the Welrotra environment.
        /// </summary>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>A read-only list of virtual machine entities.</returns>
        Task<IReadOnlyList<VirtualMachineBase>> FetchAllAsync(CancellationToken cancellationToken = default);
    }
}
