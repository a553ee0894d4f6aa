using System.Collections.Generic;
using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Common
{
    /// <summary>
    /// Metadata about the response from the v4 API (pagination info, flags, etc.)
    /// </summary>
    public class ResponseMetadata
    {
        /// <summary>
        /// Total number of results available (for pagination).
        /// </summary>
        [JsonProperty("totalAvailableResults")]
        public int TotalAvailableResults { get; set; }

        /// <summary>
        /// Links for pagination (next, prev).
        /// </summary>
        [JsonProperty("links")]
        public List<Link> Links { get; set; }

        /// <summary>
        /// Flags associated with the response.
        /// </summary>
        [JsonProperty("flags")]
        public List<Flag> Flags { get; set; }
    }

    /// <summary>
    /// Link for pagination navigation.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// Relation name such as next or prev; the cluster fetcher pages by count and does not read
        /// these links.
        /// </summary>
        [JsonProperty("rel")]
        public string Rel { get; set; }

        [JsonProperty("href")]
        public string Href { get; set; }
    }

    /// <summary>
    /// Flag in API response metadata.
    /// </summary>
    public class Flag
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Non-nullable, so a flag missing its value deserializes as false.
        /// </summary>
        [JsonProperty("value")]
        public bool Value { get; set; }
    }

    /// <summary>
    /// Entity metadata common to all v4 API resources.
    /// </summary>
    public class EntityMetadata
    {
        /// <summary>
        /// Creation time of the entity.
        /// </summary>
        [JsonProperty("createTime")]
        public System.DateTime? CreateTime { get; set; }

        /// <summary>
        /// Last update time of the entity.
        /// </summary>
        [JsonProperty("updateTime")]
        public System.DateTime? UpdateTime { get; set; }

        /// <summary>
        /// Owner reference (typically the cluster).
        /// </summary>
        [JsonProperty("ownerReference")]
        public EntityReference OwnerReference { get; set; }

        /// <summary>
        /// Categories associated with the entity.
        /// </summary>
        [JsonProperty("categories")]
        public List<CategoryReference> Categories { get; set; }
    }

    /// <summary>
    /// Reference to a category in v4 API.
    /// </summary>
    public class CategoryReference
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Category value paired with Key; ExtId identifies the category itself.
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("extId")]
        public string ExtId { get; set; }
    }
}
