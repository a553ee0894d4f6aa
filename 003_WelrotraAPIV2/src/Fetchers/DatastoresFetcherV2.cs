/*
 * Requests all datastores through the client and returns them as a read-only list, logging how
 * many arrived. A missing entity array becomes an empty list, while any request failure is logged
 * and then rethrown unchanged.
 */
using Welrotra.API.V2.Client;
using Welrotra.API.V2.Models.Entities;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Welrotra.Types.Entities;
using Welrotra.API.Fetchers;
using log4net;

namespace Welrotra.API.V2.Fetchers
{
    public class DatastoresFetcherV2 : IDatastoresFetcher
    {
        private readonly WelrotraV2Client _client;
        private static readonly ILog Logger = LogManager.GetLogger("DatastoresFetcher");

        public DatastoresFetcherV2(WelrotraV2Client client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        public async Task<IReadOnlyList<DatastoreBase>> FetchAllAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _client.GetDatastoresAsync(cancellationToken).ConfigureAwait(false);

                // Only a null response or null array counts as empty here; a zero-length array
                // passes through and logs "Fetched 0 datastores".
                if (response?.Entities == null)
                {
                    Logger.Warn("Datastores response returned null entities");
                    return Array.Empty<Datastore>();
                }

                Logger.InfoFormat("Fetched {0} datastores", response.Entities.Length);
                // The copy into a new list detaches the result from the response array, and the
                // wrapper blocks changes through the returned list.
                return response.Entities.ToList().AsReadOnly();
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to fetch datastores", ex);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
