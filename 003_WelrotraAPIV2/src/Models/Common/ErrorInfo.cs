/*
 * Carries an error payload read from JSON by Newtonsoft.Json, mapping each snake_case key onto a
 * property.
 */
using System;
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Common
{
    public class ErrorInfo
    {
        [JsonProperty("count")]
        public Int64 Count { get; set; }

        [JsonProperty("entity_list")]
        public string[] EntityList { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
