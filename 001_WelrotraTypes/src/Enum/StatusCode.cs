/*
 * Result codes with readable Description text; 200 to 503 equal the standard HTTP status numbers,
 * and GeneralError takes 600, outside that range.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace Welrotra.Types.Enum
{
    /// <summary>
    /// Has no converter, so Newtonsoft.Json writes these as numbers.
    /// </summary>
    public enum StatusCode
    {
        [Description("Ok")]
        OK = 200,
        [Description("Created")]
        Created = 201,
        [Description("Bad request")]
        BadRequest = 400,
        [Description("Unauthorized")]
        Unauthorized = 401,
        [Description("Forbidden")]
        Forbidden = 403,
        [Description("Not Found")]
        NotFound = 404,
        [Description("Internal Server Error")]
        InternalServerError = 500,
        [Description("Service Unavailable")]
        ServiceUnavailable = 503,
        [Description("General Error")]
        GeneralError = 600
    }
}
