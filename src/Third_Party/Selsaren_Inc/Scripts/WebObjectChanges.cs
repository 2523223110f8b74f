using System.Collections.Generic;
using System;

namespace ElriNex
{
	// Class representing local changes to object since last sync with server.
	// Contains lists of changes and stuff that should be removed.
	// Removal takes precedence over changes.
	public class WebObjectChanges : WebObject
	{
		// Collections of removals. 
		public Dictionary<string, object> pubDataRemovals;
		public Dictionary<string, object> privDataRemovals;
		public List<string> readACLRemovals;
		public List<string> writeACLRemovals;
		public List<string> manageACLRemovals;
		/// <summary>
		/// These flags record which scalar fields differ. The new value sits in the inherited
		/// property and is applied only when its flag is set.
		/// </summary>
		public bool publicIdChanges;
		public bool objectTypeChanges;
		public bool validToChanges;
		/// <summary>
		/// a is the older state and b the newer one, so every change set describes how to turn a
		/// into b. The public id, sync state and server update time always come from b, whether or
		/// not they differ.
		/// </summary>
		public WebObjectChanges(WebObject a, WebObject b)
			: base ()
		{
			// We take publicId and server update time from b
			// so we have actual up to date info about whether
			// this object exists on server or has been updated
			// since last sync.
			this.PublicId = b.PublicId;
			this.lastSyncState = b.lastSyncState;
			this.ServerUpdateTime = b.ServerUpdateTime;

			// Collect all changes.
			if (b.PublicId != a.PublicId)
				this.publicIdChanges = true; // Generally should never happen.
			if (b.ObjectType != a.ObjectType) {
				this.objectTypeChanges = true;
				this.ObjectType = b.ObjectType; // copy it over
			}
			if (b.ValidTo != a.ValidTo)
			{
				this.validToChanges = true;
				this.ValidTo = b.ValidTo;
			}
			
			// The inherited pubData, privData and ACL lists hold the added or changed entries and
			// pair with the removal fields above. Each stays null when nothing changed.
			CalcDataChanges(a.pubData, b.pubData, out this.pubData, out this.pubDataRemovals);
			CalcDataChanges(a.privData, b.privData, out this.privData, out this.privDataRemovals);
			
			CalcACLChanges(a.readACL, b.readACL, out this.readACL, out this.readACLRemovals);
			CalcACLChanges(a.writeACL, b.writeACL, out this.writeACL, out this.writeACLRemovals);
			CalcACLChanges(a.manageACL, b.manageACL, out this.manageACL, out this.manageACLRemovals);
		}

		/// <summary>
		/// Sets and additions run before removals, so a key or entry present in both ends up
		/// removed; this is how removal takes precedence. Removals are skipped when the target has
		/// no collection to remove from.
		/// </summary>
		public void ApplyChanges(WebObject target)
		{
			if (this.publicIdChanges)
				target.PublicId = this.PublicId;
			if (this.objectTypeChanges)
				target.ObjectType = this.ObjectType;
			if (this.validToChanges)
				target.ValidTo = this.ValidTo;

			if (this.pubData != null)
				foreach (string key in this.pubData.Keys)
					target.PubDataSet(key, this.pubData[key]);
			
			if (this.privData != null)
				foreach (string key in this.privData.Keys)
					target.PrivDataSet(key, this.privData[key]);
			
			if (pubDataRemovals != null && target.pubData != null)
				foreach (string key in pubDataRemovals.Keys)
					target.PubDataDel(key);
			
			if (privDataRemovals != null && target.privData != null)
				foreach (string key in privDataRemovals.Keys)
					target.PrivDataDel(key);
			
			if (readACL != null)
				foreach (string entry in this.readACL)
					target.ReadACLAdd(entry);
			if (writeACL != null)
				foreach (string entry in this.writeACL)
					target.WriteACLAdd(entry);
			if (manageACL != null)
				foreach (string entry in this.manageACL)
					target.ManageACLAdd(entry);

			
			if (readACLRemovals != null && target.readACL != null)
				foreach (string entry in readACLRemovals)
					target.ReadACLRemove(entry);
			if (writeACLRemovals != null && target.writeACL != null)
				foreach (string entry in writeACLRemovals)
					target.WriteACLRemove(entry);
			if (manageACLRemovals != null && target.manageACL != null)
				foreach (string entry in manageACLRemovals)
					target.ManageACLRemove(entry);
		}
		
		/// <summary>
		/// This relies on the Calc methods leaving a collection null, not empty, when they find
		/// nothing.
		/// </summary>
		public bool IsEmpty()
		{
			return !publicIdChanges && !objectTypeChanges && !validToChanges && 
				this.pubData == null && pubDataRemovals == null && privData == null && 
				privDataRemovals == null && readACL == null &&
				readACLRemovals == null && writeACL == null && writeACLRemovals == null &&
				manageACL == null && manageACLRemovals == null;
		}
		
		/// <summary>
		/// A key whose new value is null counts as a removal when it existed in A and is ignored
		/// when it did not. Example: A={x:1, y:2} and B={y:3, z:null} give removals {x:1} and
		/// changes {y:3}. Removals keep A's old values, but only their keys are used when applying.
		/// </summary>
		private void CalcDataChanges(
			Dictionary<string, object> aData,
			Dictionary<string, object> bData,
			out Dictionary<string, object> changes,
			out Dictionary<string, object> removals)
		{
			// Changes are entries in B that are not in A (or are changed).
			// Removals are entries in A that are not in B.
			changes = null;
			removals = null;
			if (aData == null) {
				if (bData != null)
					changes = new Dictionary<string, object>(bData);
				return;
			}
			
			if (bData == null) {
				removals = new Dictionary<string, object>(aData);
				return;
			}
			
			foreach (string key in aData.Keys)
			{
				if (!bData.ContainsKey(key))
				{
					if (removals == null)
						removals = new Dictionary<string, object>();
					removals[key] = aData[key];
				}
			}
			
			foreach (string key in bData.Keys)
			{
				if (aData.ContainsKey(key))
				{
					if (bData[key] == null)
					{
						// This is a remove.
						if (removals == null)
							removals = new Dictionary<string, object>();
						removals[key] = aData[key];
					}
					else if (!SerializedEquals(aData[key], bData[key]))
					{
						// This is a change.
						if(changes == null)
							changes = new Dictionary<string, object>();
						changes[key] = bData[key];
					}
					else
					{}// This is the same value, no need to do anything though..
				}
				else
				{
					if (bData[key] == null)
						continue; // This is a no-op.
					if (changes == null)
						changes = new Dictionary<string, object>();
					changes[key] = bData[key];
				}
			}
		}
		
		/// <summary>
		/// Entries are compared with List.Contains, so the cost grows with the product of the two
		/// list lengths. A duplicate in B that is missing from A is added once per occurrence.
		/// </summary>
		private void CalcACLChanges(
			List<string> aList,
			List<string> bList,
			out List<string> additions,
			out List<string> removals)
		{
			additions = null;
			removals = null;

			if (aList == null)
			{
				if (bList != null)
					additions = new List<string>(bList);
				return;
			}
			if (bList == null)
			{
				removals = new List<string>(aList);
				return;
			}
			
			foreach (string entry in aList)
			{
				if (!bList.Contains(entry))
				{
					if(removals == null)
						removals = new List<string>();
					removals.Add(entry);
				}
			}
			foreach (string entry in bList)
			{
				if (!aList.Contains(entry))
				{
					if (additions == null)
						additions = new List<string>();
					additions.Add(entry);
				}
				else
				{
					// This entry is unchanged. Do nothing.
				}
			}
		}

		// Equals operator in MiniJSON reports whether given numbers has the same
		// type. So 2 (int) != 2.0 (double). Because of that assume, that 
		// changes are equal if JSON representation is the same.
		// It is more expensive computation-wise, but correct equals semantics.
		private bool SerializedLongEquals(object a, object b)
		{
			long longA;
			object other;
			// Callers invoke this only when a or b is a long, so when a is not, the cast of b
			// cannot fail. The same holds for the other Serialized*Equals helpers.
			if (a is long) {
				longA = (long) a;
				other = b;
			} else {
				longA = (long) b;
				other = a;
			}
			long longOther;
			if (other is string) {
				if (long.TryParse((string) other, out longOther))
					return longOther == longA;
				else
					return false; // Given strings is probably from bogus format.
			} else {
				// Currently unsupported number representation type.
				return false;
			}
		}
		
		private bool SerializedIntEquals(object a, object b)
		{
			int intA;
			object other;
			bool result = false;
			if (a is int) {
				intA = (int) a;
				other = b;
			} else {
				intA = (int) b;
				other = a;
			}
			int intOther;
			if (other is string && int.TryParse((string) other, out intOther)) {
				result = intOther == intA;
			}
			return result;
		}
		
		private bool SerializedFloatEquals(object a, object b)
		{
			float floatA;
			object other;
			if (a is float) {
				floatA = (float) a;
				other = b;
			} else {
				floatA = (float) b;
				other = a;
			}
			float floatOther;
			if (other is string) {
				if (float.TryParse((string) other, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out floatOther))
					return floatOther == floatA;
				else
					return false; // Probably bogus string.
			} else {
				return false; // Unsupported number type.
			}
		}
		
		private bool SerializedDoubleEquals(object a, object b)
		{
			double doubleA;
			object other;
			if (a is double) {
				doubleA = (double) a;
				other = b;
			} else {
				doubleA = (double) b;
				other = a;
			}
			double doubleOther;
			if (other is string) {
				if (double.TryParse((string) other, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out doubleOther))
					return doubleOther == doubleA;
				else
					return false; // Probably bogus data.
			} else {
				return false; // Unsupported number type.
			}
		}

		/// <summary>
		/// The order matters. Same-typed scalars use Equals, then numbers are checked against
		/// strings, then JSON text is the fallback. A failed numeric check still falls through to
		/// JSON. Example: int 2 and long 2 fail both numeric helpers because neither side is a
		/// string, but both serialize to "2" and compare equal.
		/// </summary>
		private bool SerializedEquals(object a, object b)
		{
			if (a == null && b == null)
				return true;
			if (a == null || b == null)
				return false;
			// Collections are excluded because List, Dictionary and array Equals compare
			// references, so two equal lists from different parses would look changed.
			if (a.GetType() == b.GetType() && !(a is System.Collections.ICollection))
				return a.Equals(b);
			if (a is int || b is int)
				if (SerializedIntEquals(a, b))
					return true; // If handled by the call above, return.
			if (a is long || b is long)
				if (SerializedLongEquals(a, b))
					return true;
			if (a is float || b is float)
				if (SerializedFloatEquals(a, b))
					return true;
			if (a is double || b is double)
				if (SerializedDoubleEquals(a, b))
					return true;
			string aSerialized = MiniJSON.Json.Serialize(a);
			string bSerialized = MiniJSON.Json.Serialize(b);
			if (aSerialized == bSerialized) {
				return true;
			}
			return false;
		}


		
	}
}
