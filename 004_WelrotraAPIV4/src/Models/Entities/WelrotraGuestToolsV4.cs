/*
 * Carries a VM's guest tools status from JSON, overriding GuestOsVersion and Enabled from the
 * base; nullable booleans keep absent fields distinct from false.
 */
using Welrotra.Types.Entities;
using Newtonsoft.Json;

namespace Welrotra.API.V4.Models.Entities;

public class WelrotraGuestToolsV4 : WelrotraGuestToolsBase
{
    [JsonProperty("version")]
    public string? Version { get; set; }

    [JsonProperty("isInstalled")]
    public bool? IsInstalled { get; set; }

    [JsonProperty("isIsoInserted")]
    public bool? IsIsoInserted { get; set; }

    [JsonProperty("availableVersion")]
    public string? AvailableVersion { get; set; }

    [JsonProperty("guestOsVersion")]
    public override string? GuestOsVersion { get; set; }

    [JsonProperty("isReachable")]
    public bool? IsReachable { get; set; }

    [JsonProperty("isEnabled")]
    public override bool? Enabled { get; set; }
}
