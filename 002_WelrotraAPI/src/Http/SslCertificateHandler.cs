using System;
using System.Net.Http;
using Welrotra.Types.Enum;

namespace Welrotra.API.Http
{
    /// <summary>
    /// Handles SSL/TLS certificate validation based on configuration.
    /// </summary>
    public static class SslCertificateHandler
    {
        /// <summary>
        /// Creates an HttpClientHandler configured with the specified certificate validation mode.
        /// </summary>
        /// <param name="mode">The certificate validation mode to use.</param>
        /// <param name="trustedFingerprint">The trusted certificate fingerprint (required when mode is TrustFingerprint).</param>
        /// <returns>A configured HttpClientHandler.</returns>
        public static HttpClientHandler CreateHandler(
            SslCertificateMode mode,
            string? trustedFingerprint = null)
        {
            // Returned to the caller, who owns it and must dispose it, typically by handing it to
            // an HttpClient.
            var handler = new HttpClientHandler();

            switch (mode)
            {
                // No callback is set, so the platform's chain and host-name checks apply.
                case SslCertificateMode.Validate:
                    // Default behavior - rely on .NET certificate validation
                    break;

                case SslCertificateMode.TrustAll:
                    // WARNING: This is insecure and should only be used for testing
                    handler.ServerCertificateCustomValidationCallback =
                        (request, cert, chain, errors) => true;
                    // Every certificate is accepted, including a missing one.
                    break;

                case SslCertificateMode.TrustFingerprint:
                    // Checked when the handler is created, so a missing fingerprint fails at
                    // configuration time rather than on the first request.
                    if (string.IsNullOrEmpty(trustedFingerprint))
                    {
                        throw new ArgumentException(
                            "Certificate fingerprint is required for TrustFingerprint mode",
                            nameof(trustedFingerprint));
                    }

                    // This callback replaces the platform validation. The chain and errors
                    // arguments are ignored, so only the fingerprint match decides.
                    handler.ServerCertificateCustomValidationCallback =
                        (request, cert, chain, errors) => ValidateFingerprint(cert, trustedFingerprint);
                    break;

                default:
                    // Also reached for integer values cast to SslCertificateMode that match no
                    // defined member.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown SSL certificate mode");
            }

            return handler;
        }

        /// <summary>
        /// The expected fingerprint is the SHA-256 of the certificate's raw bytes, which is 64 hex
        /// characters. A 40-character SHA-1 thumbprint never matches.
        /// </summary>
        private static bool ValidateFingerprint(
            System.Security.Cryptography.X509Certificates.X509Certificate2? cert,
            string? trustedFingerprint)
        {
            // Rejects a handshake that presents no certificate.
            if (cert == null)
                return false;

            var actualFingerprint = GetCertificateFingerprint(cert);
            // Separators are stripped, so "ab:cd ef" and "ABCDEF" compare equal. A whitespace-only
            // fingerprint passes the creation check but normalizes to "" and never matches.
            var normalizedTrusted = trustedFingerprint?.Replace(":", "").Replace(" ", "");

            return string.Equals(actualFingerprint, normalizedTrusted, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetCertificateFingerprint(
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            var hash = sha256.ComputeHash(cert.RawData);
            // BitConverter gives "AB-CD-..."; removing the dashes leaves uppercase hex, which is
            // why the comparison ignores case.
            return BitConverter.ToString(hash).Replace("-", "");
        }
    }
}
