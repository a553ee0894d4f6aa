using Welrotra.Types.Enum;

namespace Welrotra.API.Credentials
{
    /// <summary>
    /// Represents API key-based authentication credentials.
    /// </summary>
    public sealed class ApiKeyCredential : Interfaces.ICredential
    {
        /// <summary>
        /// Never null after construction, but may be empty or whitespace.
        /// </summary>
        private readonly string _apiKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApiKeyCredential"/> class.
        /// </summary>
        /// <param name="apiKey">The API key for authentication.</param>
        public ApiKeyCredential(string apiKey)
        {
            // An empty string passes this guard; IsValid is the place that rejects it.
            _apiKey = apiKey ?? throw new System.ArgumentNullException(nameof(apiKey));
        }

        /// <summary>
        /// Gets the API key.
        /// </summary>
        public string ApiKey => _apiKey;

        /// <summary>
        /// Gets the credential type.
        /// </summary>
        public CredentialType CredentialType => CredentialType.ApiKey;

        /// <summary>
        /// Validates that the credential is not null or whitespace.
        /// </summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(ApiKey);
    }
}
