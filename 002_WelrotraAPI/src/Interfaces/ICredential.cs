using Welrotra.Types.Enum;

namespace Welrotra.API.Interfaces
{
    /// <summary>
    /// Defines the contract for credential types used in authentication.
    /// Supports both username/password and API key authentication.
    /// </summary>
    public interface ICredential
    {
        /// <summary>
        /// Gets the type of credential (Basic or ApiKey).
        /// </summary>
        CredentialType CredentialType { get; }

        /// <summary>
        /// Validates that the credential has all required properties for its type.
        /// </summary>
        /// <returns>True if credential is valid, false otherwise.</returns>
        bool IsValid();
    }
}
