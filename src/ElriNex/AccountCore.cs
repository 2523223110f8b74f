/*
 * AccountCore holds an account's identity fields, two string-keyed data dictionaries (public and
 * private) and a snapshot of the state last synced with the server. Typed getters hand the
 * dictionaries to Collections helpers, while the setters create a dictionary lazily and treat a
 * null value as a deletion. AccountCoreChanges compares two states field by field and key by key.
 * HasChangesToServer uses it to test the current object against lastSyncState, and ApplyChanges
 * replays such a difference onto another account.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {
	
public class AccountCore


{

	public string email;
	
	public string fbId;
	
	public string gcId;
	
	public string gpgId;
	
	public Dictionary<string,object> pubData;
	
	public Dictionary<string,object> privData;
	
	/// <summary>
	/// Snapshot that HasChangesToServer compares against; null means no snapshot exists, which
	/// counts as having changes.
	/// </summary>
	public AccountCore lastSyncState;
	
	
public AccountCore() { }
	
public AccountCore(string publicId, string publicName, System.DateTime? serverUpdateTime = null)
{
	PublicId = publicId;
	PublicName = publicName;
	ServerUpdateTime = serverUpdateTime;

}


public AccountCore(AccountCore o)
{
	SetState(o);

}

	
public string PublicId { get; set; }
	
public string PublicName { get; set; }
	
public System.DateTime? ServerUpdateTime { get; set; }


/// <summary>
/// Each dictionary is a new instance, so adding or removing keys on one side does not affect the
/// other, but the stored values are shared references. The snapshot is copied through the copy
/// constructor, which calls SetState again, so a chain of snapshots is copied down to the first
/// null.
/// </summary>
public void SetState(AccountCore o)
{
	CopyIds(o);

	if (o.pubData != null)
		pubData = new Dictionary<string,object>(o.pubData);
	else
		pubData = null;
		
	if (o.privData != null)
		privData = new Dictionary<string,object>(o.privData);
	else
		privData = null;

	ServerUpdateTime = o.ServerUpdateTime;

	if (o.lastSyncState != null) {
		lastSyncState = new AccountCore(o.lastSyncState);
	} else {
		lastSyncState = null;
	}
}


public object PubDataGet(string key) 
{ 
	return Collections.GetObject(pubData, key); 
}

public object PrivDataGet(string key) 
{
	return Collections.GetObject(privData, key); 
}

public string PubDataGetString(string key)
{
	return Collections.GetString(pubData, key);
}

public string PrivDataGetString(string key)
{
	return Collections.GetString(privData, key);
}

public float? PubDataGetFloat(string key)
{
	return Collections.GetFloat(pubData, key);
}

public float? PrivDataGetFloat(string key)
{
	return Collections.GetFloat(privData, key);
}

public int? PubDataGetInt(string key)
{
	return Collections.GetInt(pubData, key);
}

public int? PrivDataGetInt(string key)
{
	return Collections.GetInt(privData, key);
}

public T[] PubDataGetArray<T>(string key)
{
	return Collections.GetArray<T>(pubData, key);
}

public T[] PrivDataGetArray<T>(string key)
{
	return Collections.GetArray<T>(privData, key);
}

public Dictionary<string,object> PubDataGetDict(string key) 
{
	return Collections.GetDictionary<string, object>(pubData, key);
}

public Dictionary<string,object> PrivDataGetDict(string key) 
{
	return Collections.GetDictionary<string, object>(privData, key);
}

/// <summary>
/// A null value means delete. With no dictionary, a null value returns early instead of allocating
/// an empty one, so pubData stays null until the first non-null value. Removing the last key leaves
/// an empty dictionary, not null.
/// </summary>
public void PubDataSet(string key, object value)
{
	if (pubData == null) 
	{
		if (value == null)
			return;
		pubData = new Dictionary<string,object>();
	}

	if (value == null && pubData.ContainsKey(key))
		pubData.Remove(key);
	else if (value != null)
		pubData[key] = value;
}

/// <summary>
/// Same rules as PubDataSet, applied to privData.
/// </summary>
public void PrivDataSet(string key, object value)
{
	if (privData == null) 
	{
		if (value == null)
			return;
		privData = new Dictionary<string,object>();
	}
	
	if (value == null && privData.ContainsKey(key))
		privData.Remove(key);
	else if (value != null)
		privData[key] = value;
}


public void PubDataDel(string key)
{
	PubDataSet(key, null);
}

public void PrivDataDel(string key)
{
	PrivDataSet(key, null);
}


public void CopyIds(AccountCore o)
{
	if (PublicId != o.PublicId)
		PublicId = o.PublicId;
		
	if (PublicName != o.PublicName)
		PublicName = o.PublicName;
	
	if (fbId != o.fbId)
		fbId = o.fbId;
	if (gcId != o.gcId)
		gcId = o.gcId;
	if (gpgId != o.gpgId)
		gpgId = o.gpgId;
	if (email != o.email)
		email = o.email;
}


/// <summary>
/// Returns a difference from this state to o, or null instead of an empty difference, so callers
/// only need a null test.
/// </summary>
public AccountCoreChanges ChangesTo (AccountCore o)
{
	var accChange = new AccountCoreChanges (this, o);
	if (accChange.IsEmpty ())
		return null;
	return accChange;
}

/// <summary>
/// Compares the snapshot to this object, so any edit since the last sync, including a data key set
/// or deleted, reports true.
/// </summary>
public bool HasChangesToServer()
{
	if (lastSyncState == null)
		return true;

	if (lastSyncState.ChangesTo (this) != null)
		return true;
	return false;
}


public void ApplyServerState (AccountCore stateInServer)
{ 
	SetState (stateInServer); 
}

	
/// <summary>
/// The base version merges nothing and reports false.
/// </summary>
public virtual bool CombineServerState (AccountCore stateInServer)
{ 
	return false; 
}

public override string ToString()
{
	// Empty fields are left out, so an account with only PublicId "p1" and gcId "g7" prints
	// "[AccountCore:PublicId=p1 gcId=g7]".
	return string.Format ("[AccountCore:PublicId={0}{1}{2}{3}{4}{5}{6}]",
		                      PublicId,
		string.IsNullOrEmpty (PublicName) ? string.Empty: " PublicName=" + PublicName,
		!ServerUpdateTime.HasValue ? string.Empty : " ServerUpdateTime=" + ServerUpdateTime,
		string.IsNullOrEmpty (email) ? string.Empty: " email=" + email,
		string.IsNullOrEmpty (fbId) ? string.Empty: " fbId=" + fbId,
		string.IsNullOrEmpty (gcId) ? string.Empty: " gcId=" + gcId,
		string.IsNullOrEmpty (gpgId) ? string.Empty: " gpgId=" + gpgId
	);
}

}


// This just keeps track of what local state has changed from the last time it was
// synced with the server
	
public class AccountCoreChanges : AccountCore
{
	public Dictionary<string,object> pubDataRemovals;
	
	public Dictionary<string,object> privDataRemovals;


	/// <summary>
	/// These flags record which id fields differ, because a null field in the difference cannot
	/// tell "unchanged" apart from "changed to null".
	/// </summary>
	bool publicIdChanges;
	bool publicNameChanges;
	bool fbIdChanges;
	bool gcIdChanges;
	bool gpgIdChanges;
	bool emailChanges;


public AccountCoreChanges (AccountCore a, AccountCore b)
{
	// These three are always taken from b; publicIdChanges separately records whether PublicId
	// actually differed.
	PublicId = b.PublicId;
	lastSyncState = b.lastSyncState;
	ServerUpdateTime = b.ServerUpdateTime;
	
	if (b.PublicId != a.PublicId) publicIdChanges = true;
	if (b.PublicName != a.PublicName) { PublicName = b.PublicName; publicNameChanges = true; }
	if (b.fbId != a.fbId) { fbId = b.fbId; fbIdChanges = true; }
	if (b.gcId != a.gcId) { gcId = b.gcId; gcIdChanges = true; }
	if (b.gpgId != a.gpgId) { gpgId = b.gpgId; gpgIdChanges = true; }
	if (b.email != a.email) { email = b.email; emailChanges = true; }
	
	// Compute differences between the key/value pairs of a's Dictionary and b's
	CalcDataChanges(a.pubData, b.pubData, out pubData, out pubDataRemovals);
	// After this, pubData and privData hold only added or changed entries, and the removal
	// dictionaries hold keys that are gone from b.
	CalcDataChanges(a.privData, b.privData, out privData, out privDataRemovals);
}

public void ApplyChanges (AccountCore target)
{
	if (publicIdChanges)
		target.PublicId = PublicId;
	if (publicNameChanges)
		target.PublicName = PublicName;
	if (fbIdChanges)
		target.fbId = fbId;
	if (gcIdChanges)
		target.gcId = gcId;
	if (gpgIdChanges)
		target.gpgId = gpgId;
	if (emailChanges)
		target.email = email;

	// Sets run before removals. A key never appears in both sets, because CalcDataChanges puts
	// each key in at most one of them.
	if (pubData != null)
		foreach (string key in pubData.Keys)
			target.PubDataSet(key, pubData[key]);

	if (privData != null)
		foreach (string key in privData.Keys)
			target.PrivDataSet(key, privData[key]);

	// Removals
	if (pubDataRemovals != null && target.pubData != null)
		foreach (string key in pubDataRemovals.Keys)
			target.PubDataDel(key);

	// When the target has no dictionary there is nothing to delete, so the loop is skipped.
	if (privDataRemovals != null && target.privData != null)
		foreach (string key in privDataRemovals.Keys)
			target.PrivDataDel(key);
}

/// <summary>
/// This relies on CalcDataChanges leaving dictionaries null when nothing differs. A null dictionary
/// compared with an empty one still produces an empty but non-null changes dictionary, so that
/// difference is not empty.
/// </summary>
public bool IsEmpty() 
{
	return !publicIdChanges && !publicNameChanges && !fbIdChanges && !gcIdChanges && !gpgIdChanges && !emailChanges
			&& pubData == null && pubDataRemovals == null && privData == null && privDataRemovals == null;
}


// Compute two Dictionaries: changes and removals
// (a + changes - removals = b)
void CalcDataChanges (Dictionary<string,object> aData, Dictionary<string,object> bData,
							out Dictionary<string,object> changes, out Dictionary<string,object> removals)
{
	// Example: a={x:1,y:2}, b={x:1,y:null,z:3}. x is equal and ignored, y's null value turns it
	// into the removal {y:2}, and z gives the change {z:3}.
	changes = null;
	removals = null;
	
	// One side has no data, so everything on the other side is changed or removed
	if (aData == null) {
		if (bData != null)
			changes = new Dictionary<string, object>(bData);
		return;
	} else if (bData == null) {
		removals = new Dictionary<string, object>(aData);
		return;
	}
		
	// Removals
	foreach (string key in aData.Keys) {
		if (! bData.ContainsKey(key)) {
			if (removals == null) removals = new Dictionary<string,object>();
			// The removal dictionary stores a's old value; ApplyChanges only uses its keys.
			removals[key] = aData[key];
		}
	}
	
	// Changes
	foreach (string key in bData.Keys) {
		if (aData.ContainsKey(key)) {

			if (bData[key] == null) {
				if (removals == null) removals = new Dictionary<string,object>();
				removals[key] = aData[key];
			} else if (! SerializedEquals(aData[key], bData[key])) {
				if (changes == null) changes = new Dictionary<string,object>();
				changes[key] = bData[key];
			} else {
				// Ignore - value hasn't changed
			}
		} else {
			// Don't add null
			if (bData [key] == null) continue;

			if (changes == null) changes = new Dictionary<string,object>();
			changes[key] = bData[key];
		}
	}
}

/// <summary>
/// Compares values that may have come through serialization with different runtime types. For
/// example, a=(long)5 and b=(int)5 have different types, so b is converted to long and then
/// compared equal. If the conversion throws, the values count as unequal.
/// </summary>
bool SerializedEquals (object a, object b)
{ 
	if (object.ReferenceEquals (a, b))
		return true;
	if (a == null || b == null)
		return false;
	
	if (a is System.Array && b is System.Array)
	{
		// Arrays, lists and dictionaries are compared by contents, so a copied collection with
		// equal items counts as unchanged.
		return ElriNex.Collections.SameContents((System.Array)a, (System.Array)b);
	} 
	else if (a is IList<object> && b is IList<object>)
	{
		return ElriNex.Collections.SameContents((IList<object>)a, (IList<object>)b);
	}
	else if (a is Dictionary<string,object> && b is Dictionary<string,object>) 
	{
		return ElriNex.Collections.SameContents((Dictionary<string,object>)a, (Dictionary<string,object>)b);
	} 
	else if (a.GetType () == b.GetType ())
	{
		return a.Equals (b);
	}
	else // Different types: try converting b to a's type
	{
		try{
			var bConv = System.Convert.ChangeType(b, a.GetType());
			return a.Equals(bConv);
		} catch(System.Exception ) {}
	}
	return false;
}

}
}
