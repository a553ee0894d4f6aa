namespace Welrotra.Types.Enum;

/// <summary>
/// Preference for which Welrotra API version to use.
/// </summary>
public enum ApiVersionPreference
{
    /// <summary>
    /// Automatically detect the best API version for each operation.
    /// </summary>
    Auto = 0,
    
    /// <summary>
    /// Force all operations to use v2 API.
    /// </summary>
    ForceV2 = 2,
    
    /// <summary>
    /// Force all operations to use v4 API.
    /// </summary>
    ForceV4 = 4
}
