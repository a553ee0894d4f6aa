/*
 * Wraps another VM fetcher and returns the same list it produced, after passing any v4
 * VirtualMachine entities in it to an AIOPS stats client when one was supplied. Without a stats
 * client the result matches the inner fetcher's output. The inner fetch always finishes before
 * stats are requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Welrotra.API.Fetchers;
using Welrotra.API.V4.Stats;
using Welrotra.Types.Entities;

namespace Welrotra.API.V4.Fetchers
{
    /// <summary>
    /// v4.1 VMs fetcher with stats support.
    /// Wraps base fetcher and adds AIOPS statistics.
    /// </summary>
    public class VmsFetcherV4WithStats : IVmsFetcher
    {
        private readonly IVmsFetcher _innerFetcher;
        /// <summary>
        /// May be null, which turns off the stats step.
        /// </summary>
        private readonly AiopsStatsClient? _statsClient;

        public VmsFetcherV4WithStats(
            IVmsFetcher innerFetcher,
            AiopsStatsClient? statsClient)
        {
            _innerFetcher = innerFetcher ?? throw new ArgumentNullException(nameof(innerFetcher));
            _statsClient = statsClient;
        }

        /// <summary>
        /// Fetches all VMs with statistics.
        /// </summary>
        public async Task<IReadOnlyList<VirtualMachineBase>> FetchAllAsync(
            CancellationToken cancellationToken = default)
        {
            var vms = await _innerFetcher.FetchAllAsync(cancellationToken).ConfigureAwait(false);

            if (_statsClient != null)
            {
                // OfType drops nulls and VMs of any other concrete type, so only v4 VirtualMachine
                // items reach the stats client.
                var typedVms = vms.OfType<Models.Entities.VirtualMachine>().ToList();
                // An empty result, or one with no v4 VMs, makes no stats call.
                if (typedVms.Count > 0)
                {
                    await _statsClient.ApplyVmStatsAsync(typedVms, cancellationToken).ConfigureAwait(false);
                }
            }

            return vms;
        }
    }
}
