using System;
using System.Net;
using Newtonsoft.Json;

namespace Welrotra.API.Exceptions
{
    /// <summary>
    /// Exception thrown when the Welrotra API returns an error response.
    /// </summary>
    public class WelrotraApiException : WelrotraException
    {
        /// <summary>
        /// For 401 and 403 responses FromErrorJson returns a different exception type, so this
        /// status is never Unauthorized or Forbidden when built there.
        /// </summary>
        private readonly HttpStatusCode _statusCode;
        private readonly WelrotraApiError? _apiErrorInfo;
        private readonly string _url;

        /// <summary>
        /// Initializes a new instance of the <see cref="WelrotraApiException"/> class.
        /// </summary>
        public WelrotraApiException(
            string message,
            HttpStatusCode statusCode,
            string url,
            WelrotraApiError? apiErrorInfo = null,
            Exception? innerException = null)
            : base(message, innerException)
        {
            _statusCode = statusCode;
            _apiErrorInfo = apiErrorInfo;
            _url = url;
        }

        /// <summary>
        /// Gets the HTTP status code that was returned.
        /// </summary>
        public HttpStatusCode StatusCode => _statusCode;

        /// <summary>
        /// Gets the API error information parsed from the response.
        /// </summary>
        public WelrotraApiError? ApiErrorInfo => _apiErrorInfo;

        /// <summary>
        /// Gets the URL that was called.
        /// </summary>
        public string Url => _url;

        /// <summary>
        /// Creates an exception from an error response body.
        /// </summary>
        public static WelrotraException FromErrorJson(
            string responseBody,
            HttpStatusCode statusCode,
            string url)
        {
            // Never null. Every path of ParseErrorResponse returns an instance.
            var errorInfo = ParseErrorResponse(responseBody);

            // 401 and 403 become WelrotraAuthenticationException, which keeps neither status code
            // nor URL. Callers catching only WelrotraApiException will miss them, which is why the
            // return type is the shared base.
            return statusCode switch
            {
                HttpStatusCode.Unauthorized => new WelrotraAuthenticationException(
                    errorInfo.Message ?? "Authentication required",
                    new WelrotraAuthenticationError
                    {
                        Reason = errorInfo.Code,
                        Message = errorInfo.Message
                    }),

                HttpStatusCode.Forbidden => new WelrotraAuthenticationException(
                    errorInfo.Message ?? "Access denied",
                    new WelrotraAuthenticationError
                    {
                        Reason = errorInfo.Code,
                        Message = errorInfo.Message
                    }),

                _ => new WelrotraApiException(
                    errorInfo.Message ?? "API error",
                    statusCode,
                    url,
                    errorInfo)
            };
        }

        /// <summary>
        /// Uses only the first entry of message_list. When parsing fails or the list is empty, the
        /// raw body becomes the message.
        /// </summary>
        private static WelrotraApiError ParseErrorResponse(string responseBody)
        {
            // Whitespace-only bodies are not caught here and go on to JSON parsing.
            if (string.IsNullOrEmpty(responseBody))
            {
                return new WelrotraApiError { Message = "Unknown error" };
            }

            try
            {
                // A JSON "null" body yields a null response and falls through to the raw-body
                // result.
                var response = JsonConvert.DeserializeObject<ErrorResponse>(responseBody);

                // If the first entry has no message, Message stays null and FromErrorJson's
                // fallback text is used.
                if (response?.MessageList?.Length > 0)
                {
                    return new WelrotraApiError
                    {
                        Code = response.MessageList[0].Reason,
                        Message = response.MessageList[0].Message
                    };
                }

                return new WelrotraApiError { Message = responseBody };
            }
            catch
            {
                // Any parse failure, including a non-numeric "code" that cannot bind to the int
                // property, ends here rather than throwing from error handling.
                return new WelrotraApiError { Message = responseBody };
            }
        }

        private class ErrorResponse
        {
            /// <summary>
            /// Parsed but not copied into WelrotraApiError. The Code exposed there comes from the
            /// first message's reason.
            /// </summary>
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("message_list")]
            public ErrorMessage[]? MessageList { get; set; }
        }

        private class ErrorMessage
        {
            [JsonProperty("reason")]
            public string? Reason { get; set; }

            [JsonProperty("message")]
            public string? Message { get; set; }
        }
    }

    /// <summary>
    /// Error information parsed from API response.
    /// </summary>
    public class WelrotraApiError
    {
        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public string? Code { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        public string? Message { get; set; }
    }
}
