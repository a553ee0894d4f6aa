using System;
using Welrotra.Types.Entities;
using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Entities
{
    /// <summary>
    /// This entity describes the configuration and information related to Welrotra Guest Tools (NGT) Service/Agent used in REST API v2.0.
    /// </summary>
    public class WelrotraGuestToolsV2: WelrotraGuestToolsBase
    {
        // The ID for the VM. This ID will be in the <cluster_uuid>::<vm_id>
        // format (ex: 000a7571-5899-d4b1-0000-000000003063::3063). It does not get
        // updated if the VM is migrated to another cluster.
        // Read-Only; Ignored on create.

        [JsonProperty("vmId")]
        public String VmId { get; set; }

        // The immutable unique ID for the VM, this is the same as the VM ID for
        // the VM in VMware (ex: ce61186e-a053-4609-88a4-0e0e1a1d82ac). VmId refers to
        // vmId in AHV but for ESX vmUuid is used as vmId.
        // Read-Only; Ignored on create.

        [JsonProperty("vmUuid")]
        public String VmUuid { get; set; }


        // Indicates whether Welrotra Guest Tools capabilities are enabled to
        // utilize in the guest OS.
        // Read-Only.

        [JsonProperty("enabled")]
        public override System.Nullable<Boolean> Enabled { get; set; }

        // Applications of Welrotra Guest Tools in the guest operating system.

        [JsonProperty("applications")]
        public WelrotraGuestToolsApplications Applications { get; set; }

        // Indicates whether Welrotra Guest Tools ISO is mounted in the guest OS.
        // Read-Only.
        [JsonProperty("toolsMounted")]
        public System.Nullable<Boolean> ToolsMounted { get; set; }

        // Version of Welrotra Guest Tools ISO in the guest OS.
        // Read-Only.
        [JsonProperty("installedVersion")]
        public String InstalledVersion { get; set; }

        // Version of Welrotra Guest Tools available on the Cluster.
        // Read-Only.
        [JsonProperty("clusterVersion")]
        public String ClusterVersion { get; set; }

        // Indicates whether Welrotra Guest Tools agent in the guest OS is
        // communicating with the Controller VM.
        // Read-Only.

        [JsonProperty("communicationLinkActive")]
        public System.Nullable<Boolean> CommunicationLinkActive { get; set; }

        // Indicates whether Welrotra Guest Tools is to be uninstalled or not.
        // Read-Only.

        [JsonProperty("toRemove")]
        public System.Nullable<Boolean> ToRemove { get; set; }

        // The vm name.
        // Read-Only.
        [JsonProperty("vmName")]
        public String VmName { get; set; }

        /// <summary>
        /// This field is never set during deserialization, so it stays null until assigned. It is
        /// also not serialized back out.
        /// </summary>
        private string _guestOsVersion;
        /// <summary>
        /// JsonIgnore keeps this override out of both reading and writing. Its value comes only
        /// from code that sets it after loading, never from the REST payload.
        /// </summary>
        [JsonIgnore]
        public override String GuestOsVersion {
          // The getter returns whatever was last assigned, with no default or conversion.
          get
          {
            return _guestOsVersion;
          }
          // The setter stores the value as given, including null or empty, with no validation.
          set
          {
            _guestOsVersion = value;
          }
        }
    }
}
