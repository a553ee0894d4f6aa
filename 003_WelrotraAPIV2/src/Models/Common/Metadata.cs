/*
 * Carries paging and query metadata from JSON with snake_case keys, such as end_index and
 * next_cursor. Each property wraps a private field with no checks, so values come through exactly
 * as read. Keys absent from the payload leave numbers at 0 and strings at null. MetadataV1 has the
 * same fields but camelCase keys, so pick the class whose key style matches the payload.
 */
using System.Net.Http;

using Newtonsoft.Json;

namespace Welrotra.API.V2.Models.Common
{
	public class Metadata
	{
		/// <summary>
		/// Each field is touched only by its property's getter and setter. Negative or mismatched
		/// numbers are stored unchanged.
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

		/// <summary>
		/// Renaming a property keeps the wire format, since the JsonProperty name decides which key
		/// it binds to.
		/// </summary>
		[JsonProperty("count")]
		public long Count { get => _count; set => _count = value; }

		[JsonProperty("end_index")]
		public long EndIndex { get => _endIndex; set => _endIndex = value; }

		[JsonProperty("filter_criteria")]
		public string FilterCriteria { get => _filterCriteria; set => _filterCriteria = value; }

		[JsonProperty("grand_total_entities")]
		public long GrandTotalEntities { get => _grandTotalEntities; set => _grandTotalEntities = value; }

		/// <summary>
		/// Stays null when the key is missing, so test for null before using the cursor.
		/// </summary>
		[JsonProperty("next_cursor")]
		public string NextCursor { get => _nextCursor; set => _nextCursor = value; }

		[JsonProperty("page")]
		public long Page { get => _page; set => _page = value; }

		[JsonProperty("previous_cursor")]
		public string PreviousCursor { get => _previousCursor; set => _previousCursor = value; }

		[JsonProperty("search_string")]
		public string SearchString { get => _searchString; set => _searchString = value; }

		[JsonProperty("sort_criteria")]
		public string SortCriteria { get => _sortCriteria; set => _sortCriteria = value; }

		[JsonProperty("start_index")]
		public long StartIndex { get => _startIndex; set => _startIndex = value; }

		[JsonProperty("total_entities")]
		public long TotalEntities { get => _totalEntities; set => _totalEntities = value; }
	}
}
