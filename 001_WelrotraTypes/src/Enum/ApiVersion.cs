namespace Welrotra.Types.Enum;

/// <summary>
/// Welrotra API version to use for operations.
/// </summary>
public enum ApiVersion
{
    /// <summary>
    /// Values equal the version numbers and match ApiVersionPreference's ForceV2 and ForceV4.
    /// </summary>
    V1 = 1,
    V2 = 2,
    V4 = 4
}
