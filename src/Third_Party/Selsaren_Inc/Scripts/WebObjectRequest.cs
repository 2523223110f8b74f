/*
 * Sends create, update and fetch calls for web objects to the server and reports each outcome
 * through a callback. Each request checks its inputs in MakeRequest, builds a POST form with the
 * session's pid and sid plus a SHA-1 checksum, and starts HandleRequest as a coroutine on the
 * WebObjects singleton. Retry runs MakeRequest again. Create and update requests copy the object
 * into SyncState when constructed, and on success they store a snapshot as the object's
 * lastSyncState so that later edits can be measured against it.
 */
using System;
using MiniJSON;
using UnityEngine;

namespace ElriNex
{
	// Request from WebObject API.
	public abstract class WebObjectRequest : WebApiRequest
	{
		protected WebObjectRequest ()
		{
			
		}
		
		// Player requesting the operation.
		public Session Session { get; protected set; }

		// Any object reference that needs to be attached to the request.
		public object LocalObjref { get; protected set; }

		// WebObject used to synchronize changes to server.
		protected WebObject SyncState { get; set; }

		// Callback to be called when request completes.
		public WebObjects.WebObjectRequestCallback Callback { get; protected set; }
		
		/// <summary>
		/// Completion and failure paths report through here. With no callback set, the outcome can
		/// only be read from the request's own Result and ServerError fields.
		/// </summary>
		protected void InvokeCallback()
		{
			if (this.Callback != null)
				Callback(this);
		}

		/// <summary>
		/// Stores the reference, not a copy, so the snapshot passed in becomes the baseline and is
		/// itself modified: its own lastSyncState is cleared, which stops baselines from chaining
		/// to older ones. Passing a server object therefore mutates that server object.
		/// </summary>
		protected void SetLastSyncState(WebObject obj, WebObject syncState)
		{
			obj.lastSyncState = syncState;
			// The whole state can't take local changes to itself because
			// it has a reference to itself. Fix that by nullifying it.
			obj.lastSyncState.lastSyncState = null;
		}
		
		/// <summary>
		/// Returns false and logs when there is no baseline. Otherwise, if the object has no edits
		/// since its baseline, the server state replaces the local one. If it has edits, the object
		/// is asked to combine them, and on success the server's update time and state become the
		/// new baseline.
		/// </summary>
		protected bool HandleServerChanges(WebObject localObj, WebObject serverObj)
		{
			if (localObj.lastSyncState == null) {
				Debug.LogError("WebObjectRequest::HandleServerChanges - " + 
					"local object " + localObj + " has null " +
					"lastSyncState and object's state has been updated " + 
					"in server! Seems like this information was lost locally. Don't know " + 
					"whether to ask local object to apply or combine changes. Reporting " + 
					"error.");
				return false;
			}

			// A null diff means no edits since the last sync, so nothing needs merging.
			WebObjectChanges localChanges = localObj.lastSyncState.ChangesTo(localObj);
			if (localChanges == null) {
				localObj.ApplyServerState(serverObj);
				SetLastSyncState(localObj, serverObj);
				return true;
			}

			// If combining fails, the baseline and update time stay as they were and the caller
			// gets false.
			bool changesApplied = localObj.CombineServerState(serverObj);
			if (changesApplied) {
				localObj.ServerUpdateTime = serverObj.ServerUpdateTime;
				SetLastSyncState(localObj, serverObj);
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The request starts inside the constructor, so a validation failure can invoke the callback
	/// before the caller even holds the request reference.
	/// </summary>
	public class WebObjectCreateRequest : WebObjectRequest
	{
		// Request constructor. Calling this initiates request.
		public WebObjectCreateRequest(
			WebObject localObject,
			Session session,
			WebObjects.WebObjectRequestCallback callback,
			object localObjref)
		{
			// The creator is added to the manage ACL before the snapshot is taken, so that right
			// is part of what gets sent.
			if (localObject != null && session != null) {
				localObject.ManageACLAdd(session.AccountId);
			}
			this.LocalObject = localObject;
			// SyncState is copied once, here. Retry resends this same copy, and edits made to
			// LocalObject afterwards are not sent.
			this.SyncState = localObject == null ? null : new WebObject(localObject);
			this.Session = session;
			this.Callback = callback;
			this.LocalObjref = localObjref;
			MakeRequest();
		}
		
		public WebObject LocalObject { get; private set; }

		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}

		//=== Implementation details ===

		private void MakeRequest()
		{
			ResetRequest();

			// Do parameter checks.
			if (this.Session == null) {
				Debug.LogError("WebObjectCreateRequest::MakeRequest - Client Error: session is null" +
					" while requesting create for " + LocalObject + ".");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			if (LocalObject == null) {
				Debug.LogError("WebObjectCreateRequest::MakeRequest - Client Error: provided local object is null!");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			// A non-empty public id means the object already has a server identity, so creating it
			// again is rejected.
			if (!string.IsNullOrEmpty(LocalObject.PublicId)) {
				Debug.LogError("WebObjectCreateRequest::MakeRequest - Client Error: public id of " +
					"local object " + LocalObject + " is not empty!");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			if (string.IsNullOrEmpty(LocalObject.ObjectType)) {
				Debug.LogError("WebObjectCreateRequest::MakeRequest - Client Error: ObjectType of " +
					"local object " + LocalObject + " is empty!");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			WebObjects webObjects = WebObjects.Instance;

			// Setup request.
			string url = webObjects.ServerEndPoint +
				"?gid=" + webObjects.appId +
				"&ver=" + webObjects.appVersion +
				"&action=create";

			// The form carries the packed snapshot as JSON, pid and sid identifying the session,
			// and an os field when one is configured.
			WWWForm form = new WWWForm();
			// Pass object to create.
			form.AddField("object", Json.Serialize(
				SerPack.PackWebObject(SyncState, true)));
			// Pass data required for request authentication.
			form.AddField("pid", this.Session.AccountId);
			form.AddField("sid", this.Session.SessionId);
			if (!string.IsNullOrEmpty(webObjects.osInfo))
				form.AddField("os", webObjects.osInfo);
			// The checksum is SHA-1 over the app key, a colon, the account id, a comma and the
			// session id; for example, key K, pid P and sid S hash the string K:P,S.
			string cs = Crypt.sha1(webObjects.appKey + ":" + 
				this.Session.AccountId + "," + this.Session.SessionId);
			form.AddField("cs", cs);

			WWWRequest = new WWW(url, form);
			// HandleRequest yields on the WWW object until the response has arrived.
			WebObjects.Instance.StartCoroutine(this.HandleRequest());
		}

		private System.Collections.IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("WebObjectCreateRequest::HandleRequest - www request" +
					" is null! This is unexpected, reporting internal failure.");
				this.Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			yield return WWWRequest;
			System.Collections.Generic.Dictionary<string,object> responseObject;
			if (!ParseResponseObject(out responseObject))
			{
				// Error already reported by ParseResponseObject.
				InvokeCallback();
				yield break;
			}
			// The server returns the new id under "id" and its update time under "ut". A missing
			// or empty id, or a time that does not parse, gives InvalidResponse and leaves
			// LocalObject untouched.
			string publicId = responseObject.ContainsKey("id") ? 
				(string) responseObject["id"] : null;
			if (string.IsNullOrEmpty(publicId))
			{
				Debug.LogError("WebObjectCreateRequest::HandleRequest - " + 
					"no id in server response '" + WWWRequest.text + "'.");
				this.Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			DateTime? serverUpdateTime = responseObject.ContainsKey("ut") ? 
				Times.ParseUTCDateTime((string) responseObject["ut"]) : null;
			if (!serverUpdateTime.HasValue) 
			{
				Debug.LogError("WebObjectCreateRequest::HandleRequest - " +
					"could parse update time from server response '" + WWWRequest.text + "'.");
				this.Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}

			// The object gets its server identity only after both values parse. The
			// construction-time snapshot becomes its baseline, so edits made while the request was
			// in flight remain pending as local changes.
			LocalObject.PublicId = publicId;
			LocalObject.ServerUpdateTime = serverUpdateTime;
			SetLastSyncState(LocalObject, SyncState);

			this.Result = RequestResult.Ok;
			this.InvokeCallback();

			yield break;
		}
	}

	/// <summary>
	/// The changes to send and the SyncState copy are captured once, in the constructor, and the
	/// request starts immediately.
	/// </summary>
	public class WebObjectUpdateRequest : WebObjectRequest 
	{
		public WebObjectUpdateRequest(
			WebObject localObject,
			Session session,
			WebObjects.WebObjectRequestCallback callback,
			object localObjref)
		{
			this.LocalObject = localObject;
			this.SyncState = new WebObject(LocalObject);
			this.Session = session;
			this.Callback = callback;
			this.LocalObjref = localObjref;
			// A null from LocalChanges leaves Changes null, which MakeRequest turns into a
			// ClientError, so nothing is sent when there is nothing to change.
			if (LocalObject != null)
				Changes = LocalObject.LocalChanges();
			MakeRequest();
		}

		public WebObject LocalObject { get; private set; }

		public WebObjectChanges Changes { get; private set; }

		public WebObject ServerObject { get; private set; }

		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}

		//=== Implementation details ===

		private void MakeRequest()
		{
			ResetRequest();

			// Do parameter checks.
			if (LocalObject == null) {
				Debug.LogError("WebObjectUpdateRequest::MakeRequest - Client Error: supplied local object is null.");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			if (this.Session == null) {
				Debug.LogError("WebObjectUpdateRequest::MakeRequest - Client Error: session is null" +
					" while updating " + LocalObject + ".");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			if (this.Changes == null) {
				Debug.LogError("WebObjectUpdateRequest::MakeRequest - Client Error: no changes for " +
					LocalObject + ".");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			// Cleared so that a retry does not expose the server object from a previous attempt.
			this.ServerObject = null;
			WebObjects webObjects = WebObjects.Instance;

			// Setup request.
			string url = webObjects.ServerEndPoint +
				"?gid=" + webObjects.appId +
				"&ver=" + webObjects.appVersion +
				"&action=update";

			WWWForm form = new WWWForm();
			// Pass data required for request authentication.
			form.AddField("sid", this.Session.SessionId);
			form.AddField("pid", this.Session.AccountId);
			// The baseline's update time lets the server detect a concurrent modification. If it
			// is missing, the request is still sent, with an error logged.
			if (SyncState.ServerUpdateTime.HasValue)
			{
				// Pass server update time to let server checking for concurrent modification.
				form.AddField("ut", Times.FormatUTCDateTime(SyncState.ServerUpdateTime.Value));
			}
			else
			{
				Debug.LogError("WebObjectUpdateRequest::MakeRequest - server update time of '" + 
					SyncState + "' is null. Seems like it was lost locally. Losing this info " + 
					"generates A LOT of unnecessary traffic.");
			}
			// Only the diff is sent, not the whole object.
			string changesstr = Json.Serialize(SerPack.PackWebObjectChanges(Changes, true));
			form.AddField("objchanges", changesstr);
			if (!string.IsNullOrEmpty(webObjects.osInfo))
				form.AddField("os", webObjects.osInfo);
			string cs = Crypt.sha1(webObjects.appKey + ":" + this.Session.AccountId + 
				"," + this.Session.SessionId);
			form.AddField("cs", cs);
			
			WWWRequest = new WWW(url, form);
			WebObjects.Instance.StartCoroutine(this.HandleRequest());
		}

		private System.Collections.IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("WebObjectUpdateRequest::HandleRequest - www request" +
					" is null! This is unexpected, reporting internal failure.");
				this.Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			yield return WWWRequest;
			System.Collections.Generic.Dictionary<string,object> responseObject;
			// A failed parse is split by ServerError. ConcurrentChange and AccessDenied both carry
			// the server's copy under "object"; any other error goes straight to the callback.
			if (!ParseResponseObject(out responseObject))
			{
				// Check whether object has been changed remotely.
				if (this.ServerError == ServerErrorCode.ConcurrentChange)
				{
					// A null unpack result means the payload could not be turned into a WebObject,
					// and the response is treated as invalid.
					this.ServerObject = SerPack.UnpackWebObject((System.Collections.Generic.Dictionary<string, object>)responseObject["object"]);
					if (this.ServerObject == null)
					{
						// Bad data. Report error and come out.
						Debug.LogError("WebObjectUpdateRequest::HandleRequest - could not unpack object " +
							"from server response " + WWWRequest.text + ".");
						this.Result = RequestResult.InvalidResponse;
						InvokeCallback();
						yield break;
					}
					// Apply server changes.
					if (!HandleServerChanges(SyncState, this.ServerObject))
					{
						// Couldn't apply changes.
						Debug.LogError("WebObjectUpdateRequest::HandleRequest - local object " + 
							SyncState + " could not handle changed state " + this.ServerObject + 
							" from server.");
						// Result is not changed on this path, so the callback sees the value left
						// by ParseResponseObject, together with the ConcurrentChange error.
						InvokeCallback();
						yield break;
					}
					// Changes were applied. See if there is anything new to send to server.
					Changes = this.ServerObject.ChangesTo(SyncState);
					// After reconciling, the diff from the server state to the merged SyncState
					// decides the outcome. If there is no diff, the server already holds
					// everything: the server object becomes LocalObject's baseline, its update
					// time is copied over, and the error is reset to None.
					if (Changes == null) {
						// Nope. Change were applied successfully.
						SetLastSyncState(LocalObject, this.ServerObject);
						LocalObject.ServerUpdateTime = this.ServerObject.ServerUpdateTime;
						this.Result = RequestResult.Ok;
						ServerError = ServerErrorCode.None;
						InvokeCallback();
						yield break;
					}else 
					{
						// Retry with new changes.
						Retry();
						yield break;
					}
				}
				// On access denied, the server's version is exposed in ServerObject and the
				// decision to accept it is left to the callback. Result changes to InvalidResponse
				// only when that version cannot be unpacked.
				if (this.ServerError == ServerErrorCode.AccessDenied)
				{
					// Server has overwritten object with its own version. Want to accept it?
					this.ServerObject = SerPack.UnpackWebObject((System.Collections.Generic.Dictionary<string, object>)responseObject["object"]);
					if (this.ServerObject == null)
					{
						// Bad data. Just report error.
						Debug.LogError("WebObjectUpdateRequest::HandleRequest - could not unpack object " +
							"from server response " + WWWRequest.text + ".");
						this.Result = RequestResult.InvalidResponse;
					}
					// Otherwise, leave it to the user to decide what to do.
					InvokeCallback();
					yield break;
				}
				// Error was common one, like bad keys or sid/pid mismatch. Just report it outward.
				InvokeCallback();
				yield break;
			}
			// A successful update must report a new "ut". Without it the result is InvalidResponse
			// and the baseline does not move.
			DateTime? serverUpdateTime = responseObject.ContainsKey("ut") ? 
				Times.ParseUTCDateTime((string) responseObject["ut"]) : null;
			if (!serverUpdateTime.HasValue) 
			{
				Debug.LogError("WebObjectUpdateRequest::HandleRequest - could not parse server " +
					"update time from server response " + WWWRequest.text + ".");
				this.Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			// The construction-time snapshot becomes LocalObject's baseline, while the new server
			// time is written to LocalObject itself. Edits made after construction still count as
			// local changes.
			SetLastSyncState(LocalObject, SyncState);
			LocalObject.ServerUpdateTime = serverUpdateTime;
			this.Result = RequestResult.Ok;
			InvokeCallback();
			yield break;
		}
	}

	/// <summary>
	/// Fetches the objects that match one or more filters, placing them in Objects in the order the
	/// server numbers them.
	/// </summary>
	public class WebObjectFetchRequest : WebObjectRequest
	{
		public WebObjectFetchRequest(
			System.Collections.Generic.List<WebObjectFilter> filters,
			Session session,
			WebObjects.WebObjectRequestCallback callback, 
			object localObjref)
		{
			this.Filters = filters;
			this.Session = session;
			this.Callback = callback;
			this.LocalObjref = localObjref;
			MakeRequest();
		}

		public System.Collections.Generic.List<WebObjectFilter> Filters { get; private set; }

		public WebObject[] Objects {get; private set;}

		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}

		//=== Implementation details ===

		private void MakeRequest()
		{
			ResetRequest();
			
			// Do parameter checks.
			if (this.Session == null) {
				Debug.LogError("WebObjectFetchRequest::MakeRequest - Client Error: session is null" +
					" while trying to fetch WebObjects.");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			// At least one filter is required; a null or empty list fails before any network call.
			if (this.Filters == null || this.Filters.Count == 0) {
				Debug.LogError("WebObjectFetchRequest::MakeRequest - Client Error: " +
					"no filters while trying to fetch WebObjects. At least 1 filter must be present.");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}
			// Cleared so that a retry never leaves results from an earlier attempt visible.
			this.Objects = null;
			WebObjects webObjects = WebObjects.Instance;
			
			// Setup request.
			string url = webObjects.ServerEndPoint +
				"?gid=" + webObjects.appId +
				"&ver=" + webObjects.appVersion +
				"&action=fetch";
			
			WWWForm form = new WWWForm();
			// Pass data required for request authentication.
			form.AddField("sid", this.Session.SessionId);
			form.AddField("pid", this.Session.AccountId);
			string filters = Json.Serialize(SerPack.PackWebObjectFilters(this.Filters));
			form.AddField("filters", filters);
			if (!string.IsNullOrEmpty(webObjects.osInfo))
				form.AddField("os", webObjects.osInfo);
			string cs = Crypt.sha1(webObjects.appKey + ":" + this.Session.AccountId + "," + 
				this.Session.SessionId);
			form.AddField("cs", cs);
			
			WWWRequest = new WWW(url, form);
			WebObjects.Instance.StartCoroutine(this.HandleRequest());
		}

		private System.Collections.IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("WebObjectFetchRequest::HandleRequest - www request" +
					" is null! This is unexpected, reporting internal failure.");
				this.Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			yield return WWWRequest;
			System.Collections.Generic.Dictionary<string,object> responseObject;
			if (!ParseResponseObject(out responseObject))
			{
				InvokeCallback();
				yield break;
			}
			// The response must carry an object count under "oc"; without it the response is
			// invalid.
			int objectCount = -1;
			if (responseObject.ContainsKey("oc"))
			{
				// The boxed count is unboxed as long and narrowed to int. A boxed value of any
				// other numeric type would throw InvalidCastException.
				objectCount = (int) (long) responseObject["oc"];
			}
			else
			{
				Debug.LogError("WebObjectFetchRequest::HandleRequest - no object count in " +
					"server response " + WWWRequest.text + ".");
				this.Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			// Objects are keyed o0, o1 and so on up to the count; for example, oc = 3 reads o0, o1
			// and o2. The array is allocated on the first pass, so a count of zero leaves Objects
			// null while Result is still Ok.
			for (int i = 0; i < objectCount; i++) {
				if (this.Objects == null)
					this.Objects = new WebObject[objectCount];
				WebObject obj = responseObject.ContainsKey("o" + i) ? 
					SerPack.UnpackWebObject((System.Collections.Generic.Dictionary<string, object>) responseObject["o" + i]) : null;
				this.Objects[i] = obj;
				if (obj == null) {
					Debug.LogError("WebObjectFetchRequest::HandleRequest - could not " +
						"unpack object " + i + " from server response " + 
						WWWRequest.text + ".");
					// A single missing or unpackable entry discards the partial array, so callers
					// get either every object or none.
					this.Objects = null;
					this.Result = RequestResult.InvalidResponse;
					InvokeCallback();
					yield break;
				}	
			}

			this.Result = RequestResult.Ok;
			InvokeCallback();
			yield break;
		}
	}
}
