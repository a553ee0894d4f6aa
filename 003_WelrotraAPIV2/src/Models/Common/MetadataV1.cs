/*
 * Carries the same paging and query metadata as Metadata, but with camelCase JSON keys such as
 * endIndex and nextCursor. The field names, types and plain get and set behaviour match Metadata
 * one for one. Only count and page are spelled the same in both classes. A snake_case payload read
 * into this class fills just those two and leaves the rest at 0 or null.
 */
using System.Net.Http;

using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Common
{
	public class MetadataV1
	{
		/// <summary>
		/// Missing keys leave these fields at their defaults: 0 for numbers and null for strings.
		/// </summary>
		private long _count;
		private long _endIndex;
		private string _filterCriteria;
		private long _grandTotalEntities;
		private string _nextCursor;
		private long _page;
		private string _previousCursor;
		private string _searchString;
		private string _sortCriteria;
		private long _startIndex;
		private long _totalEntities;

		[JsonProperty("count")]
		public long Count { get => _count; set => _count = value; }

		/// <summary>
		/// The underscore in end_index keeps it from matching this key, so the two classes are not
		/// interchangeable.
		/// </summary>
		[JsonProperty("endIndex")]
		public long EndIndex { get => _endIndex; set => _endIndex = value; }

		[JsonProperty("filterCriteria")]
		public string FilterCriteria { get => _filterCriteria; set => _filterCriteria = value; }

		[JsonProperty("grandTotalEntities")]
		public long GrandTotalEntities { get => _grandTotalEntities; set => _grandTotalEntities = value; }

		[JsonProperty("nextCursor")]
		public string NextCursor { get => _nextCursor; set => _nextCursor = value; }

		[JsonProperty("page")]
		public long Page { get => _page; set => _page = value; }

		[JsonProperty("previousCursor")]
		public string PreviousCursor { get => _previousCursor; set => _previousCursor = value; }

		[JsonProperty("searchString")]
		public string SearchString { get => _searchString; set => _searchString = value; }

		[JsonProperty("sortCriteria")]
		public string SortCriteria { get => _sortCriteria; set => _sortCriteria = value; }

		[JsonProperty("startIndex")]
		public long StartIndex { get => _startIndex; set => _startIndex = value; }

		[JsonProperty("totalEntities")]
		public long TotalEntities { get => _totalEntities; set => _totalEntities = value; }
	}
}
