/*
 * Checks the collector settings: a blank host is refused, a credential is needed before validation
 * passes, and the collection interval defaults to 20 seconds and is clamped to between 5 and 3600.
 */
using System;
using Welrotra.Monitor;
using Xunit;

namespace Welrotra.Tests
{
    public class CollectorSettingsTests
    {
        [Fact]
        public void CredentialsAreRequired()
        {
            // A host of only whitespace is refused in the constructor, and the exact exception
            // type expected is ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => new WelrotraDataCollectorSettings(" "));

            var settings = new WelrotraDataCollectorSettings("pc.example") { Username = "admin" };
            // A user name with neither a password nor an API key set makes Validate give false and
            // ValidateOrThrow throw.
            Assert.False(settings.Validate());
            Assert.Throws<InvalidOperationException>(() => settings.ValidateOrThrow());

            // An API key on its own is enough, even with the user name still set and no password.
            settings.ApiKey = "key";
            Assert.True(settings.Validate());
            settings.ValidateOrThrow();
        }

        [Fact]
        public void IntervalIsClampedToItsRange()
        {
            var settings = new WelrotraDataCollectorSettings("pc.example");
            Assert.Equal(TimeSpan.FromSeconds(20), settings.CollectionInterval);

            // 2 seconds is below the floor, so the interval reads back as 5 seconds.
            settings.CollectionIntervalSeconds = 2;
            Assert.Equal(TimeSpan.FromSeconds(5), settings.CollectionInterval);

            // 7200 seconds is above the ceiling, so the interval reads back as 3600 seconds.
            settings.CollectionIntervalSeconds = 7200;
            Assert.Equal(TimeSpan.FromSeconds(3600), settings.CollectionInterval);
        }
    }
}
