using Newtonsoft.Json;
using Welrotra.Types.Enum;

namespace Welrotra.API.V2.Models.Responses
{
    /// <summary>
    /// Base of the v2 responses; StatusCode is not part of the body and is set from the HTTP
    /// response.
    /// </summary>
    public abstract class BaseResponse
    {
        [JsonIgnore]
        public StatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Base of the v1 responses; StatusCode is set from the HTTP response.
    /// </summary>
    public abstract class BaseResponseV1
    {
        [JsonIgnore]
        public StatusCode StatusCode { get; set; }
    }
}
