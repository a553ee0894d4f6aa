/*
 * Plain Newtonsoft.Json models for API replies: a list envelope with a "data" array and
 * "metadata", a single-item envelope, and an error envelope holding a code, a message and
 * per-field details. StatusCode is marked JsonIgnore, so deserialization never fills it. The list
 * envelope derives a total that prefers the metadata count.
 */
using Welrotra.API.V4.Models.Common;
using Welrotra.Types.Enum;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Welrotra.API.V4.Models.Responses
{
    public class ListResponseV4<T>
    {
        [JsonProperty("data")]
        public List<T> Data { get; set; }

        [JsonProperty("metadata")]
        public ResponseMetadata Metadata { get; set; }

        [JsonIgnore]
        public int TotalCount => Metadata?.TotalAvailableResults ?? (Data?.Count ?? 0);

        [JsonIgnore]
        public StatusCode StatusCode { get; set; }
    }

    public class SingleResponseV4<T>
    {
        [JsonProperty("data")]
        public T Data { get; set; }

        [JsonIgnore]
        public StatusCode StatusCode { get; set; }
    }

    public class ErrorResponseV4
    {
        [JsonProperty("error")]
        public ErrorDetails Error { get; set; }
    }

    public class ErrorDetails
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("details")]
        public List<ErrorDetail> Details { get; set; }
    }

    public class ErrorDetail
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("field")]
        public string Field { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
