/*
 * Maps a power-state string to the PowerState enum, ignoring case, with null, empty and
 * unrecognized text all becoming Unknown.
 */
namespace Welrotra.Types.Enum
{
    public static class PowerStateExtensions
    {
        public static PowerState Parse(string powerState)
        {
            if (string.IsNullOrEmpty(powerState))
            {
                return PowerState.Unknown;
            }

            // Upper-casing with the invariant culture makes "on", "On" and "ON" all match,
            // independent of the current locale.
            switch (powerState.ToUpperInvariant())
            {
                case "ON":
                    return PowerState.On;
                case "OFF":
                    return PowerState.Off;
                case "PAUSED":
                    return PowerState.Paused;
                case "SUSPENDED":
                    return PowerState.Suspended;
                case "UNKNOWN":
                    return PowerState.Unknown;
                default:
                    return PowerState.Unknown;
            }
        }
    }
}
