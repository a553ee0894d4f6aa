/*
 * Adds the v3 and v4 VM lists to a VM fetch. Each method pulls its generation's VMs through the
 * class's client, converts them with FromV3 or FromV4, and hands the batch to MergeVms with the
 * vmMap the caller shares. An error that marks a list as unavailable is logged and skipped. Any
 * other error is logged and rethrown.
 */
using Welrotra.API.Exceptions;
using Welrotra.API.V2.Models.Entities;
using Welrotra.API.V2.Models.Responses;
using Welrotra.API.V4.Client;
using Welrotra.API.V4.Fetchers;
using Welrotra.Types.Entities;
using Welrotra.Types.Enum;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Welrotra.API.V2.Fetchers;

/// <summary>
/// The later API generations of the VM fetch, merged after V1 and V2.
/// </summary>
public partial class VmsFetcherV2
{
    /// <summary>
    /// Pages already merged stay in vmMap when a later page fails, is skipped, or comes back null.
    /// </summary>
    async Task FetchV3VmsAsync(
        Dictionary<string, VirtualMachine> vmMap,
        CancellationToken cancellationToken)
    {
        try
        {
            // The v3 list reports no total here, so pages are requested until one comes back short.
            int offset = 0;
            VmsV3Response? resp;
            // With pageSize 100 and 237 VMs, the offsets are 0, 100 and 200, and the third page of
            // 37 ends the loop. With exactly 200 VMs, a third request returns an empty page, which
            // merges nothing and fails the Length > 0 test.
            do
            {
                resp = await client.GetVmsV3Async(offset, pageSize, cancellationToken).ConfigureAwait(false);
                // A null response or entity array ends the fetch without an error.
                if (resp?.Entities == null)
                {
                    log.Warn("V3 VM response returned null entities");
                    return;
                }

                MergeVms(resp.Entities.Select(FromV3), vmMap);

                log.DebugFormat("Fetched {0} VMs from V3 API", resp.Entities.Length);
                // Advances by the count actually returned, not by pageSize.
                offset += resp.Entities.Length;
            }
            while (resp.Entities.Length > 0 && resp.Entities.Length == pageSize);
        }
        catch (WelrotraApiException ex) when (IsV3PcUnsupported(ex))
        {
            log.Warn("V3 VM list is not supported by this service, skipping it", ex);
        }
        catch (Exception ex)
        {
            log.Error("Failed to fetch V3 VM data", ex);
            throw;
        }
    }

    async Task FetchV4VmsAsync(
        Dictionary<string, VirtualMachine> vmMap,
        CancellationToken cancellationToken)
    {
        try
        {
            using var v4Client = new WelrotraV4Client(client.HttpClient, client.Settings);
            IReadOnlyList<VirtualMachineBase> vms = await new VmsFetcherV4Adapter(v4Client)
                .FetchAllAsync(cancellationToken).ConfigureAwait(false);

            MergeVms(vms.Select(FromV4), vmMap);

            log.DebugFormat("Fetched {0} VMs from V4 API", vms.Count);
        }
        catch (WelrotraApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            log.Warn("V4 VM list is not available on this service, skipping it", ex);
        }
        catch (Exception ex)
        {
            log.Error("Failed to fetch V4 VM data", ex);
            throw;
        }
    }

    /// <summary>
    /// Sockets become NumVcpus and vCPUs per socket become NumCoresPerVcpu, so 2 sockets of 4 give
    /// NumVcpus 2 and NumCoresPerVcpu 4. A missing metadata, status or resources part gives null
    /// text and zero sizes. IsControllerVm and IpAddresses are not set.
    /// </summary>
    static VirtualMachine FromV3(VmV3 entity)
    {
        VmV3Resources? resources = entity.Status?.Resources;
        return new VirtualMachine
        {
            Uuid = entity.Metadata?.Uuid,
            Name = entity.Status?.Name,
            PowerState = PowerStateExtensions.Parse(resources?.PowerState),
            NumVcpus = resources?.NumSockets ?? 0,
            NumCoresPerVcpu = resources?.NumVcpusPerSocket ?? 0,
            MemoryMb = resources?.MemorySizeMib ?? 0,
            HostUuid = resources?.HostReference?.Uuid,
            ClusterUuid = entity.Status?.ClusterReference?.Uuid
        };
    }

    /// <summary>
    /// Unlike FromV3, this also fills IsControllerVm and IpAddresses.
    /// </summary>
    static VirtualMachine FromV4(VirtualMachineBase vm)
    {
        return new VirtualMachine
        {
            Uuid = vm.Uuid,
            Name = vm.Name,
            PowerState = vm.PowerState,
            NumVcpus = vm.NumVcpus,
            NumCoresPerVcpu = vm.NumCoresPerVcpu,
            MemoryMb = vm.MemoryMb,
            HostUuid = vm.HostUuid,
            ClusterUuid = vm.ClusterUuid,
            IsControllerVm = vm.IsControllerVm,
            IpAddresses = vm.IpAddresses
        };
    }
}
