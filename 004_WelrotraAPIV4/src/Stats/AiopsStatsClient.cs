/*
 * AiopsStatsClient.cs
 *
 * Client for fetching entity stats via POST /api/welrotra/v3/groups.
 *
 * Stats are fetched per entity type; for each metric the latest sample
 * of the returned time series is used.
 */

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Welrotra.API.V4;
using Welrotra.API.V4.Models.Entities;
using Welrotra.Types.Enum;
using Newtonsoft.Json;

namespace Welrotra.API.V4.Stats
{
    /// <summary>
    /// Client for fetching entity stats from the v3 groups API (/api/welrotra/v3/groups)
    /// </summary>
    public class AiopsStatsClient
    {
        /// <summary>
        /// Fetches the latest metric values for VMs, hosts, clusters and datastores with one JSON
        /// POST per entity type and writes them onto the matching entity objects. Each public Apply
        /// method collects the non-empty external IDs of its entities, calls the matching Fetch
        /// method, and hands each entity the metric map keyed by its ID. Each Fetch method supplies
        /// a fixed list of metric names to FetchStatsAsync, which builds the request, flattens the
        /// nested response into ID → metric name → value, and keeps only the newest sample of each
        /// series. FetchStatsAsync logs errors instead of throwing, so callers get an empty or
        /// partial map when a call fails.
        /// </summary>
        private readonly HttpClient _httpClient;
        private static readonly ILog Log = LogManager.GetLogger("AiopsStatsClient");

        /// <summary>
        /// Default sampling interval in seconds
        /// </summary>
        public const int DefaultSamplingIntervalSecs = 30;

        /// <summary>
        /// The HttpClient is not created here, so relative endpoints such as
        /// "/api/welrotra/v3/groups" only resolve if the caller has set its BaseAddress.
        /// </summary>
        public AiopsStatsClient(HttpClient httpClient)
        {
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        /// <summary>
        /// Fetch stats for VMs by external IDs
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, double>>> FetchVmStatsAsync(
            IEnumerable<string> vmExtIds,
            CancellationToken cancellationToken = default)
        {
            // Keys in the returned inner maps are the names reported back in each data item's
            // "name", so ApplyStats on the entity has to look values up by these same strings.
            var metricNames = new[] {
                "hypervisor_cpu_usage_ppm",
                "hypervisor.cpu_ready_time_ppm",
                "memory_usage_ppm",
                "controller_read_io_bandwidth_kBps",
                "controller_write_io_bandwidth_kBps",
                "controller_avg_io_latency_usecs"
            };

            // No empty-input check here; ApplyVmStatsAsync only calls this after confirming at
            // least one ID, but a direct caller with no IDs still sends a request.
            return await FetchStatsAsync(EntityType.VirtualMachine, vmExtIds, metricNames, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetch stats for hosts by external IDs
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, double>>> FetchHostStatsAsync(
            IEnumerable<string> hostExtIds,
            CancellationToken cancellationToken = default)
        {
            // "num_vms" is returned as a double like every other metric, so a count of 12 arrives
            // as 12.0.
            var metricNames = new[] {
                "hypervisor_cpu_usage_ppm",
                "hypervisor_memory_usage_ppm",
                "controller_read_io_bandwidth_kBps",
                "controller_write_io_bandwidth_kBps",
                "controller_avg_io_latency_usecs",
                "num_vms"
            };

            return await FetchStatsAsync(EntityType.Host, hostExtIds, metricNames, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetch stats for clusters by external IDs
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, double>>> FetchClusterStatsAsync(
            IEnumerable<string> clusterExtIds,
            CancellationToken cancellationToken = default)
        {
            // These are capacity and count metrics, so the newest sample is taken as the value
            // just as for the rate metrics of other types.
            var metricNames = new[] {
                "total_cpu_capacity_hz",
                "total_memory_capacity_bytes",
                "total_storage_capacity_bytes",
                "num_hosts",
                "num_vms"
            };

            return await FetchStatsAsync(EntityType.Cluster, clusterExtIds, metricNames, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Fetch storage container (datastore) stats
        /// </summary>
        public async Task<Dictionary<string, Dictionary<string, double>>> FetchDatastoreStatsAsync(
            IEnumerable<string> datastoreExtIds,
            CancellationToken cancellationToken = default)
        {
            // Unlike the other Fetch methods, this one checks for an empty ID list itself and
            // returns an empty map without sending any request.
            var metricNames = new[]
            {
                "controller_num_read_io",
                "controller_num_write_io",
                "controller_avg_read_io_latency_usecs",
                "controller_avg_write_io_latency_usecs",
                "controller_read_io_bandwidth_kBps",
                "controller_write_io_bandwidth_kBps",
                "storage.user_unreserved_usage_bytes"
            };

            // The sequence is materialised once so it can be counted and then serialised without
            // being enumerated a second time.
            var idsList = datastoreExtIds as IList<string> ?? new List<string>(datastoreExtIds);
            if (idsList.Count == 0)
                return new Dictionary<string, Dictionary<string, double>>();

            return await FetchStatsAsync(EntityType.Datastore, idsList, metricNames, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Apply stats to VM entities
        /// </summary>
        public async Task ApplyVmStatsAsync(IEnumerable<VirtualMachine> vms, CancellationToken cancellationToken = default)
        {
            // Materialising the input lets it be walked twice, once to collect IDs and once to
            // apply results, even if it is a lazy sequence.
            var vmList = vms as IList<VirtualMachine> ?? new List<VirtualMachine>(vms);
            if (vmList.Count == 0) return;

            // Entities with a null or empty ExtId are left out of the request and keep their
            // current values; duplicate IDs are sent as given.
            var vmExtIds = new List<string>();
            foreach (var vm in vmList)
            {
                if (!string.IsNullOrEmpty(vm.ExtId))
                    vmExtIds.Add(vm.ExtId);
            }

            // If every VM lacks an ExtId, no request is made at all.
            if (vmExtIds.Count == 0) return;

            var statsMap = await FetchVmStatsAsync(vmExtIds, cancellationToken).ConfigureAwait(false);

            foreach (var vm in vmList)
            {
                // The map returned by FetchStatsAsync ignores case, so an ExtId of "ABC" matches a
                // result keyed "abc"; VMs absent from the response are skipped rather than
                // cleared.
                if (!string.IsNullOrEmpty(vm.ExtId) && statsMap.TryGetValue(vm.ExtId, out var stats))
                {
                    vm.ApplyStats(stats);
                }
            }

            // The logged count is every VM passed in, including those that had no ID or received
            // no stats.
            Log.DebugFormat("Applied stats to {0} VMs", vmList.Count);
        }

        /// <summary>
        /// Apply stats to host entities
        /// </summary>
        public async Task ApplyHostStatsAsync(IEnumerable<Host> hosts, CancellationToken cancellationToken = default)
        {
            // Same two-pass pattern as ApplyVmStatsAsync: collect non-empty IDs, fetch once, then
            // apply per host.
            var hostList = hosts as IList<Host> ?? new List<Host>(hosts);
            if (hostList.Count == 0) return;

            var hostExtIds = new List<string>();
            foreach (var host in hostList)
            {
                if (!string.IsNullOrEmpty(host.ExtId))
                    hostExtIds.Add(host.ExtId);
            }

            if (hostExtIds.Count == 0) return;

            var statsMap = await FetchHostStatsAsync(hostExtIds, cancellationToken).ConfigureAwait(false);

            foreach (var host in hostList)
            {
                // Two hosts sharing an ExtId both receive the same metrics dictionary instance.
                if (!string.IsNullOrEmpty(host.ExtId) && statsMap.TryGetValue(host.ExtId, out var stats))
                {
                    host.ApplyStats(stats);
                }
            }

            Log.DebugFormat("Applied stats to {0} hosts", hostList.Count);
        }

        /// <summary>
        /// Apply stats to cluster entities
        /// </summary>
        public async Task ApplyClusterStatsAsync(IEnumerable<Cluster> clusters, CancellationToken cancellationToken = default)
        {
            // Same two-pass pattern as the VM and host methods, applied to clusters.
            var clusterList = clusters as IList<Cluster> ?? new List<Cluster>(clusters);
            if (clusterList.Count == 0) return;

            var clusterExtIds = new List<string>();
            foreach (var cluster in clusterList)
            {
                if (!string.IsNullOrEmpty(cluster.ExtId))
                    clusterExtIds.Add(cluster.ExtId);
            }

            if (clusterExtIds.Count == 0) return;

            var statsMap = await FetchClusterStatsAsync(clusterExtIds, cancellationToken).ConfigureAwait(false);

            foreach (var cluster in clusterList)
            {
                if (!string.IsNullOrEmpty(cluster.ExtId) && statsMap.TryGetValue(cluster.ExtId, out var stats))
                {
                    cluster.ApplyStats(stats);
                }
            }

            Log.DebugFormat("Applied stats to {0} clusters", clusterList.Count);
        }

        /// <summary>
        /// Apply stats to datastore entities
        /// </summary>
        public async Task ApplyDatastoreStatsAsync(IEnumerable<Datastore> datastores, CancellationToken cancellationToken = default)
        {
            // Datastores follow the same collect, fetch, apply sequence; the empty check here
            // means the later check inside FetchDatastoreStatsAsync is never reached from this
            // path.
            var dsList = datastores as IList<Datastore> ?? new List<Datastore>(datastores);
            if (dsList.Count == 0) return;

            var dsExtIds = new List<string>();
            foreach (var ds in dsList)
            {
                if (!string.IsNullOrEmpty(ds.ExtId))
                    dsExtIds.Add(ds.ExtId);
            }

            if (dsExtIds.Count == 0) return;

            var statsMap = await FetchDatastoreStatsAsync(dsExtIds, cancellationToken).ConfigureAwait(false);

            foreach (var ds in dsList)
            {
                if (!string.IsNullOrEmpty(ds.ExtId) && statsMap.TryGetValue(ds.ExtId, out var stats))
                {
                    ds.ApplyStats(stats);
                }
            }

            Log.DebugFormat("Applied stats to {0} datastores", dsList.Count);
        }

        // ========================================================================
        // Internal implementation
        // ========================================================================

        private async Task<Dictionary<string, Dictionary<string, double>>> FetchStatsAsync(
            EntityType entityType,
            IEnumerable<string> entityIds,
            string[] metricNames,
            CancellationToken cancellationToken)
        {
            // Case-insensitive keys let callers match entity IDs regardless of the casing the
            // server returns.
            var groupResults = new Dictionary<string, Dictionary<string, double>>(StringComparer.OrdinalIgnoreCase);

            // Every failure inside this block, including cancellation and JSON errors, is caught
            // and logged below, so callers always receive a dictionary, possibly empty or partly
            // filled, and never an exception.
            try
            {
                // Build metrics as a list of objects: [{ metric_name = "metric1" }, ...]
                var metricNameList = new List<object>();
                foreach (var metricName in metricNames)
                {
                    // Anonymous objects serialise to {"metric_name": "..."}, so the property name
                    // here is the wire field name.
                    metricNameList.Add(new { metric_name = metricName });
                }

                // entity_ids is serialised by enumerating the sequence as a JSON array; the entity
                // type string comes from GetAiopsEntityType.
                var requestObj = new
                {
                    entity_type = GetAiopsEntityType(entityType),
                    entity_ids = entityIds,
                    metrics = metricNameList
                };

                var jsonPayload = JsonConvert.SerializeObject(requestObj);
                var endpoint = "/api/welrotra/v3/groups";

                Log.DebugFormat("POST {0} - Fetching stats for {1} entities", endpoint, entityType);

                // Both the content and the response are disposed when the try block ends, after
                // the body has been read and parsed.
                using var content = new StringContent(jsonPayload, Encoding.UTF8, "application/json");
                using var response = await _httpClient.PostAsync(endpoint, content, cancellationToken)
                    .ConfigureAwait(false);

                // The body is read before checking the status so that an error response text can
                // be included in the warning.
                var responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (!response.IsSuccessStatusCode)
                {
                    Log.WarnFormat("Stats request failed with {0}: {1}", response.StatusCode, responseText);
                    // A non-success status yields an empty map, indistinguishable to callers from
                    // a response that listed no entities.
                    return groupResults;
                }

                // Only group_results → entity_results → data → values is read; any other fields in
                // the response are ignored.
                var statResponse = JsonConvert.DeserializeObject<AiopsStatsResponse>(responseText);

                if (statResponse?.GroupResults != null)
                {
                    foreach (var groupResult in statResponse.GroupResults)
                    {
                        if (groupResult.EntityResults != null)
                        {
                            foreach (var entityResult in groupResult.EntityResults)
                            {
                                // Results without an entity ID cannot be matched to an entity, so
                                // they are dropped.
                                if (string.IsNullOrEmpty(entityResult.EntityId)) continue;

                                // An entity that is present but has no parsable metrics still gets
                                // an entry with an empty dictionary.
                                var metrics = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

                                // Response shape: "data": [{"name": "metric_name", "values": [{"values": ["123"], "time": ...}, ...]}]
                                if (entityResult.Data != null)
                                {
                                    // If the same metric name appears twice for one entity, the
                                    // later item overwrites the earlier one.
                                    foreach (var dataItem in entityResult.Data)
                                    {
                                        if (string.IsNullOrEmpty(dataItem.Name)) continue;

                                        // Take the LAST value from the time series
                                        // Values are returned as strings in the "values" field
                                        if (dataItem.Values != null && dataItem.Values.Count > 0)
                                        {
                                            // The newest sample is taken by position, not by
                                            // comparing Time; for values
                                            // [{"values":["10"],"time":1},{"values":["42"],"time":2}]
                                            // the result is 42.
                                            var lastPoint = dataItem.Values[dataItem.Values.Count - 1];
                                            if (lastPoint.ValueList != null && lastPoint.ValueList.Count > 0)
                                            {
                                                // Only the first string of the point is parsed,
                                                // using invariant culture with thousands separators
                                                // allowed, so "1,234.5" becomes 1234.5; unparsable
                                                // text leaves the metric out instead of failing the
                                                // entity.
                                                if (double.TryParse(lastPoint.ValueList[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val))
                                                {
                                                    metrics[dataItem.Name] = val;
                                                }
                                            }
                                        }
                                    }
                                }

                                // If an entity ID appears in more than one group result, the last
                                // occurrence replaces the earlier metrics.
                                groupResults[entityResult.EntityId] = metrics;
                            }
                        }
                    }
                }

                // The count reflects entities in the response, which may differ from the number of
                // IDs requested.
                Log.DebugFormat("Retrieved stats for {0} entities", groupResults.Count);
            }
            catch (Exception ex)
            {
                // Only the message goes in this line; the full exception with stack trace is
                // logged separately below.
                Log.ErrorFormat("Failed to fetch {0} stats: {1}", entityType, ex.Message);
                Log.Error("Exception details:", ex);
            }

            return groupResults;
        }

        /// <summary>
        /// Converts the internal enum to the entity type name expected in the request body.
        /// </summary>
        private static string GetAiopsEntityType(EntityType entityType)
        {
            // Map entity types to Prism v3 entity type names.
            switch (entityType)
            {
                case EntityType.VirtualMachine: return "mh_vm";
                case EntityType.Host: return "host";
                case EntityType.Cluster: return "cluster";
                case EntityType.Datastore: return "storage_container";
                case EntityType.VDisk: return "virtual_disk";
                // Any other enum value falls back to its own name in lower case, for example a
                // value named Network would become "network".
                default: return entityType.ToString().ToLowerInvariant();
            }
        }

        // ========================================================================
        // Request / response models
        // ========================================================================

        private class AiopsStatsRequest
        {
            /// <summary>
            /// Field names here are camelCase, unlike the snake_case names used by the request
            /// built in FetchStatsAsync.
            /// </summary>
            [JsonProperty("entityType")]
            public string EntityType { get; set; }

            [JsonProperty("entityIds")]
            public List<string> EntityIds { get; set; }

            [JsonProperty("metricNames")]
            public List<string> MetricNames { get; set; }

            [JsonProperty("samplingIntervalSecs")]
            public int SamplingIntervalSecs { get; set; }

            [JsonProperty("downSamplingOperator")]
            public string DownSamplingOperator { get; set; }
        }

        /// <summary>
        /// Shape with a flat "data" list of per-entity series, each holding numeric values.
        /// </summary>
        private class AiopsEntityStatsResponse
        {
            [JsonProperty("data")]
            public List<AiopsEntityStats> Data { get; set; }
        }

        /// <summary>
        /// Pairs an entity ID with its list of metric series.
        /// </summary>
        private class AiopsEntityStats
        {
            [JsonProperty("entityId")]
            public string EntityId { get; set; }

            [JsonProperty("metricDataPoints")]
            public List<AiopsMetricDataPoints> MetricDataPoints { get; set; }
        }

        /// <summary>
        /// One named metric series whose values are numbers rather than strings.
        /// </summary>
        private class AiopsMetricDataPoints
        {
            [JsonProperty("metricName")]
            public string MetricName { get; set; }

            [JsonProperty("values")]
            public List<double> Values { get; set; }
        }

        /// <summary>
        /// Root of the response that FetchStatsAsync deserialises; a missing "group_results" leaves
        /// GroupResults null, which the parser checks for.
        /// </summary>
        private class AiopsStatsResponse
        {
            [JsonProperty("group_results")]
            public List<GroupResult> GroupResults { get; set; }
        }

        /// <summary>
        /// One group in the response; its entity_results may be null, and FetchStatsAsync skips
        /// such groups.
        /// </summary>
        private class GroupResult
        {
            [JsonProperty("entity_results")]
            public List<EntityResult> EntityResults { get; set; }
        }

        /// <summary>
        /// Per-entity block matched back to callers by entity_id; data holds one item per requested
        /// metric.
        /// </summary>
        private class EntityResult
        {
            [JsonProperty("entity_id")]
            public string EntityId { get; set; }

            [JsonProperty("data")]
            public List<MetricData> Data { get; set; }
        }

        /// <summary>
        /// One metric series: its name becomes the key in the inner result map, and Values holds
        /// the samples in the order the server sent them.
        /// </summary>
        private class MetricData
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("values")]
            public List<MetricValue> Values { get; set; }
        }

        /// <summary>
        /// A single sample; the JSON key "values" appears here as a list of strings, and only its
        /// first element is parsed.
        /// </summary>
        private class MetricValue
        {
            [JsonProperty("values")]
            public List<string> ValueList { get; set; }

            /// <summary>
            /// Time is deserialised but not consulted when choosing the latest sample.
            /// </summary>
            [JsonProperty("time")]
            public long Time { get; set; }
        }
    }
}
