using Welrotra.Types.Enum;

namespace Welrotra.API.Settings
{
    /// <summary>
    /// Where and how a client connects to the Welrotra service.
    /// </summary>
    public class WelrotraConnectionSettings
    {
        /// <summary>
        /// Gets or sets the service host (IP or FQDN).
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the SSL certificate validation mode.
        /// </summary>
        public SslCertificateMode SslMode { get; set; }

        /// <summary>
        /// Gets or sets the kind of credential the client authenticates with.
        /// </summary>
        public CredentialType CredentialType { get; set; }

        /// <summary>
        /// Gets or sets the trusted certificate fingerprint (SHA-256), required when SslMode is
        /// TrustFingerprint.
        /// </summary>
        public string SslFingerprint { get; set; }
    }
}
