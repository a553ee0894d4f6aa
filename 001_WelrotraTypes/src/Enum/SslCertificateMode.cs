/*
 * Three certificate handling modes; Validate is zero, so it is the default value.
 */
namespace Welrotra.Types.Enum;

public enum SslCertificateMode
{
    Validate,
    TrustAll,
    TrustFingerprint
}
