/*
 * Describes a player search and packs it for JSON serialization. A filter holds a result limit
 * that defaults to 100, lists of player ids and external account ids, and public-data constraints.
 * Packing turns one filter or a list of filters into dictionaries of plain values, and the
 * constraints are packed through SerPack.
 */
using System.Collections.Generic;

namespace ElriNex
{
	// Filters for player search.
	public class WebPlayerFilter
	{
		public int limit = 100;
		public List<string> pids;
		public List<string> fbIds;
		public List<string> gcIds;
		public List<string> gpgIds;
		public List<DataConstraint> pubDataConstraints;
		
		public WebPlayerFilter()
		{}
		
		// Serialize list of player filters into plain JSON-compatible objects.
		public static List<Dictionary<string, object>> PackPlayerFilters(List<WebPlayerFilter> filters)
		{
			// A null or empty list packs to null rather than to an empty list. Every element must
			// be non-null, because PackPlayerFilter reads its fields directly.
			if (filters == null || filters.Count == 0)
				return null;
			
			List<Dictionary<string, object>> packedFilters = new List<Dictionary<string, object>>();
			foreach (WebPlayerFilter filter in filters)
			{
				Dictionary<string, object> packedFilter = PackPlayerFilter(filter);
				packedFilters.Add(packedFilter);
			}
			return packedFilters;
		}
		
		// Serialize WebPlayerFilter into plain JSON-compatible object.
		public static Dictionary<string, object> PackPlayerFilter(WebPlayerFilter filter)
		{
			// Only non-empty lists and a non-zero limit become keys. An untouched filter packs to
			// just limit 100, and a filter whose limit is set to 0 sends no limit at all. The
			// lists are stored by reference, not copied.
			Dictionary<string, object> packedFilter = new Dictionary<string, object>();

			// pids
			if (filter.pids != null && filter.pids.Count > 0)
				packedFilter["pids"] = filter.pids;
			// fbIds
			if (filter.fbIds != null && filter.fbIds.Count > 0)
				packedFilter["fbIds"] = filter.fbIds;
			// gcIds
			if (filter.gcIds != null && filter.gcIds.Count > 0)
				packedFilter["gcIds"] = filter.gcIds;
			// gpgIds
			if (filter.gpgIds != null && filter.gpgIds.Count > 0)
				packedFilter["gpgIds"] = filter.gpgIds;
			// limit
			if (filter.limit != 0)
				packedFilter["limit"] = filter.limit;
			if (filter.pubDataConstraints != null && filter.pubDataConstraints.Count > 0)
				packedFilter["pubDataConstraints"] = SerPack.PackDataConstraints(filter.pubDataConstraints);

			return packedFilter;
		}
		
		public void AddPubDataConstraint(DataConstraint constraint)
		{
			if (this.pubDataConstraints == null)
				this.pubDataConstraints = new List<DataConstraint>();
			this.pubDataConstraints.Add(constraint);
		}

		public override string ToString()
		{
			// Null lists and a zero limit are left out of the summary, and pubDataConstraints are
			// never shown.
			return "[WebPlayerFilter" + 
				(this.pids == null ? string.Empty : " pids=" + Strings.Join(",", this.pids)) + 
					(this.fbIds == null ? string.Empty : " fbIds=" + Strings.Join(",", this.fbIds)) + 
					(this.gcIds == null ? string.Empty : " gcIds=" + Strings.Join(",", this.gcIds)) + 
					(this.gpgIds == null ? string.Empty : " gpgIds=" + Strings.Join(",", this.gpgIds)) + 
					(this.limit == 0 ? string.Empty : " limit=" + this.limit) +
					"]";
		}
	}
}
