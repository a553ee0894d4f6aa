/*
 * Maps one JSON entity-type summary onto properties through Newtonsoft.Json attributes. Three
 * values stay typed as object, so callers must inspect their runtime type.
 */
using System.Net.Http;

using Newtonsoft.Json;




namespace Welrotra.API.V2.Models.Common
{
	public class EntityTypeSummary
    {

    
        [JsonProperty("checks_in_error")]
		public  object ChecksInError { get; set; }
    
        [JsonProperty("detailed_check_summary")]
		public  object DetailedCheckSummary { get; set; }
    
    
        [JsonProperty("entity_type")]
		public  string EntityType { get; set; }
    
    
        [JsonProperty("filter_criteria")]
		public  string FilterCriteria { get; set; }
    
    
        /// <summary>
        /// The attribute binds this property to the health_summary key, not its C# name.
        /// </summary>
        [JsonProperty("health_summary")]
		public  object HealthSummaryData { get; set; }
    
    }
}
