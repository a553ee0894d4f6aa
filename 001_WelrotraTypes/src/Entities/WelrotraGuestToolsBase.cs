/*
 * Abstract guest tools state: a nullable Enabled flag and a guest OS version.
 */
namespace Welrotra.Types.Entities
{
    public abstract class WelrotraGuestToolsBase
    {
        public abstract bool? Enabled { get; set; }
        public abstract string GuestOsVersion { get; set; }
    }
}
