/*
 * Holds the criteria for an object search: a result limit that defaults to 100, lists of types,
 * ids and excluded ids, and public-data constraints, whose list is created on the first add.
 */
using System.Collections.Generic;

namespace ElriNex
{
	// Filters for object search.
	public class WebObjectFilter
	{
		public int limit = 100;
		public List<string> objectTypes;
		public List<string> objectIds;
		public List<string> excludedObjectIds;
		public List<DataConstraint> pubDataConstraints;

		public WebObjectFilter()
		{}

		public void AddPubDataConstraint(DataConstraint constraint)
		{
			if (this.pubDataConstraints == null)
				this.pubDataConstraints = new List<DataConstraint>();
			this.pubDataConstraints.Add(constraint);
		}
	}
}
