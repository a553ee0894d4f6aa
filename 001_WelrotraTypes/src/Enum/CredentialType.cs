/*
 * Two credential kinds: Basic has value zero and ApiKey has value one.
 */
namespace Welrotra.Types.Enum;

public enum CredentialType
{
    Basic,
    ApiKey
}
