/*
 * Checks how WelrotraApiException.FromErrorJson turns an error body, an HTTP status and a URL into
 * an exception. 401 and 403 give WelrotraAuthenticationException and other statuses the base type.
 * The message comes from the message_list entry when there is one; otherwise it is the raw body
 * text, or a fixed text when the body is empty.
 */
using System.Net;
using Welrotra.API.Exceptions;
using Xunit;

namespace Welrotra.Tests
{
    public class ErrorMappingTests
    {
        private const string MessageList = "{\"code\":401,\"message_list\":[{\"reason\":\"AUTHENTICATION_REQUIRED\",\"message\":\"Bad credentials\"}]}";

        [Fact]
        public void UnauthorizedAndForbiddenBecomeAuthenticationExceptions()
        {
            var unauthorized = Assert.IsType<WelrotraAuthenticationException>(
                WelrotraApiException.FromErrorJson(MessageList, HttpStatusCode.Unauthorized, "/x"));
            // The message is the entry's message field, not the JSON text, and its reason field
            // becomes ErrorInfo.Reason.
            Assert.Equal("Bad credentials", unauthorized.Message);
            Assert.Equal("AUTHENTICATION_REQUIRED", unauthorized.ErrorInfo.Reason);

            var forbidden = Assert.IsType<WelrotraAuthenticationException>(
                WelrotraApiException.FromErrorJson("{}", HttpStatusCode.Forbidden, "/x"));
            // With no message_list the whole body becomes the message, so a 403 with "{}" reads
            // "{}".
            Assert.Equal("{}", forbidden.Message);
        }

        [Fact]
        public void OtherStatusBecomesApiExceptionWithTheServiceMessage()
        {
            var body = "{\"message_list\":[{\"reason\":\"ENTITY_NOT_FOUND\",\"message\":\"VM x not found\"}]}";

            var ex = Assert.IsType<WelrotraApiException>(
                WelrotraApiException.FromErrorJson(body, HttpStatusCode.NotFound, "/vms/x"));

            Assert.Equal("VM x not found", ex.Message);
            Assert.Equal(HttpStatusCode.NotFound, ex.StatusCode);
            // For the base type the entry's reason surfaces as ApiErrorInfo.Code.
            Assert.Equal("ENTITY_NOT_FOUND", ex.ApiErrorInfo.Code);
            Assert.Equal("/vms/x", ex.Url);
        }

        [Fact]
        public void PlainOrEmptyBodyStillGivesAMessage()
        {
            var plain = WelrotraApiException.FromErrorJson("Service down for upgrade", HttpStatusCode.ServiceUnavailable, "/x");
            var empty = WelrotraApiException.FromErrorJson("", HttpStatusCode.InternalServerError, "/x");

            Assert.Equal("Service down for upgrade", plain.Message);
            // A body that is not JSON passes through as the message, while an empty one falls back
            // to "Unknown error".
            Assert.Equal("Unknown error", empty.Message);
        }
    }
}
