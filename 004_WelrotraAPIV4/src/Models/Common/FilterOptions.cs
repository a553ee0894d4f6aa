namespace Welrotra.API.V4.Models.Common
{
    /// <summary>
    /// OData $filter expressions passed to the v4 listings.
    /// </summary>
    public static class FilterOptions
    {
        /// <summary>
        /// Keeps only entities that carry an identifier, as entities without one are dropped anyway.
        /// </summary>
        public static string ValidOnly() => "extId ne null";
    }
}
