/*
 * Satisfies the virtual disk fetcher interface by returning an already-completed task with an
 * empty list. It makes no calls and never looks at the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Fetchers;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// v4.1 Virtual Disks fetcher.
    /// </summary>
    public class VDisksFetcherV4 : IVDisksFetcher
    {
        public VDisksFetcherV4()
        {
        }

        public Task<IReadOnlyList<VDiskBase>> FetchAllAsync(
            CancellationToken cancellationToken = default)
        {
            return Task.FromResult<IReadOnlyList<VDiskBase>>(Array.Empty<VDiskBase>());
        }
    }
}
