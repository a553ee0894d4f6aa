/*
 * Holds an alert summary read from JSON with Newtonsoft.Json: an untyped alert_summaries value and
 * a count.
 */
using System.Net.Http;

using Newtonsoft.Json;




namespace Welrotra.API.V2.Models.Common
{
	public class AlertSummary
    {

    
        [JsonProperty("alert_summaries")]
		public  object AlertSummaries { get; set; }
    
    
        [JsonProperty("count")]
		public  long Count { get; set; }
    
    }
}
