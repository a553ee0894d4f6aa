namespace Welrotra.API.V2.Client
{
    /// <summary>
    /// Contains various constant values used for Welrotra V2 API, such as the base API path,
    /// version information, and any other relevant constant values that are used throughout
    /// the Welrotra V2 API client implementation. These constants help ensure consistency and
    /// reduce the risk of errors when working with the API, as they provide a single source
    /// of truth for these important values.
    /// </summary>
    public static class WelrotraV2Constants
    {
        /// <summary>
        /// The base path for V1 API endpoints, which is used when constructing request URLs for V1 API operations.
        /// </summary>
        public const string V1ApiBasePath = "/PrismGateway/services/rest/v1";

        /// <summary>
        /// The base path for V2 API endpoints, which is used when constructing request URLs for V2 API operations.
        /// </summary>
        public const string V2ApiBasePath = "/PrismGateway/services/rest/v2.0";  
        
        /// <summary>
        ///  The default number of items to return per page when paginating through API responses.
        /// </summary>
        public const int DefaultPageSize = 500;

        /// <summary>
        /// Strips any leading slashes so the join adds exactly one separator, e.g. "/vms" and "vms"
        /// both give "/PrismGateway/services/rest/v1/vms". A null endpoint yields the base path
        /// with a trailing slash.
        /// </summary>
        public static string GetV1Url(string endpoint) => $"{V1ApiBasePath}/{endpoint?.TrimStart('/') ?? string.Empty}";

        /// <summary>
        /// Same rule as GetV1Url against the v2.0 base, so the endpoint constants below can keep
        /// their leading slash.
        /// </summary>
        public static string GetV2Url(string endpoint) => $"{V2ApiBasePath}/{endpoint?.TrimStart('/') ?? string.Empty}";

        public static class HostActions
        {
            public const string EnterMaintenanceMode = "enter_maintenance_mode";
            public const string ExitMaintenanceMode = "exit_maintenance_mode";
        }

        public static class QueryParams
        {
            /// <summary>
            /// Unlike the other members, this is a complete name=value pair joined by '&amp;', so
            /// it is appended to a query string as is rather than used as a parameter name.
            /// </summary>
            public const string IncludeStats = "include_vm_disk_config=true&include_vm_nic_config=true";
            /// <summary>
            /// Offset, Page and Count are parameter names only; the caller supplies the values,
            /// e.g. count=500 from DefaultPageSize.
            /// </summary>
            public const string Offset = "offset";
            public const string Page = "page";
            public const string Count = "count";
        }

        /// <summary>
        /// The endpoints used for V1 API operations, which are appended to the base API path when making requests.
        /// </summary>
        public static class V1Endpoints
        {
            /// <summary>
            /// The leading slash is removed by GetV1Url, so the path can be passed with or without
            /// it.
            /// </summary>
            public const string Vms = "/vms";
            public const string Cluster = "/cluster";
        }

        /// <summary>
        /// The endpoints used for V2 API operations, which are appended to the base API path when making requests.
        /// </summary>
        public static class V2Endpoints
        {
            public const string Vms = "/vms";
            public const string Hosts = "/hosts";
            public const string VirtualDisks = "/virtual_disks";
            public const string StorageContainers = "/storage_containers";
            public const string Clusters = "/clusters";
            public const string Snapshots = "/snapshots";
            public const string Ha = "/ha";
        }

        /// <summary>
        /// The actions that can be performed on a VM using the V2 API, which are specified in the request body or query parameters when making requests related to VM power management.
        /// </summary>
        public static class VmActions
        {
            /// <summary>
            /// Values are case-sensitive as written: the lowercase "on"/"off" differ from the
            /// uppercase "OFF" and ACPI/RESET values.
            /// </summary>
            public const string PowerOn = "on";
            public const string PowerOff = "off";
            public const string ForcePowerOff = "OFF";
            public const string GuestShutdown = "ACPI_SHUTDOWN";
            public const string GuestReboot = "ACPI_REBOOT";
            public const string ForceReset = "RESET";
        }
    }   
}
