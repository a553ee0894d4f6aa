/*
 * Lists virtual machine power states; Newtonsoft.Json writes them as the upper-case EnumMember
 * strings, and Unknown, being 0, is the value of any unset field.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Welrotra.Types.Enum
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PowerState
    {
        [EnumMember(Value = "UNKNOWN")]
        Unknown = 0,
        [EnumMember(Value = "ON")]
        On = 1,
        [EnumMember(Value = "OFF")]
        Off =2,
        [EnumMember(Value = "PAUSED")]
        Paused = 3,
        [EnumMember(Value = "SUSPENDED")]
        Suspended = 4
    }

}
