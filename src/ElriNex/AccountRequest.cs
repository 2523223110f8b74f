using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

namespace ElriNex
{
	/// <summary>
	/// Base class for requests that pertain to a particular account.
	/// </summary>
	public abstract class AccountRequest : WebApiRequest
	{
		protected AccountRequest() {}

		/// <summary>
		/// If the request results in the creation of a new account
		/// or the login into an existing account, the Session property
		/// is set to the Session resulting from the request.
		/// </summary>
		public Session Session { get; protected set; }

		/// <summary>
		/// Represents the local account that is adding/removing a credential.
		/// </summary>
		public AccountCore LocalAccount { get; protected set; }

		/// <summary>
		/// Represents the account owning the credential as registered with
		/// the server, as of after the request.
		/// </summary>
		public AccountCore ServerAccount { get; protected set; }

		/// <summary>
		/// The local object reference of the caller issuing the request,
		/// if any.
		/// </summary>
		public object LocalObjref { get; protected set; }
		
		/// <summary>
		/// Synchronization state for the local account when making the
		/// request.
		/// <seealso cref="AccountRequest.LocalAccount"/>.
		/// </summary>
		protected AccountCore SyncState { get; set; }

		/// <summary>
		/// If the request has been completed (and regardless of the request's result), the
		/// Callback function is called on the Main thread at once, with this object instance as its
		/// one and only argument.
		/// </summary>
		public WebAccounts.AccountRequestCallback Callback { get; protected set; }

		/// <summary>
		/// Invoke the account request's callback, if any.
		/// </summary>
		protected void InvokeCallback()
		{
			// Each request path ends in exactly one call here. When MakeRequest rejects its
			// inputs, the call happens synchronously inside the constructor, so the callback can
			// run before the caller holds the request object.
			if (Callback != null)
			{
				Callback(this);
			}
		}

		/// <summary>
		/// Add an account id to the local account fields.
		/// </summary>
		protected void AddPrivateId(AccountCore account, Credential addedCred)
		{
			// Only the four listed methods map to an id field, and each overwrites any id of that
			// kind already stored. Any other method leaves the account unchanged.
			switch (addedCred.Method)
			{
			case AuthMethod.EmailAndPassword:
				account.email = addedCred.Id;
				break;
			case AuthMethod.Facebook:
				account.fbId = addedCred.Id;
				break;
			case AuthMethod.GameCenter:
				account.gcId = addedCred.Id;
				break;
			case AuthMethod.GooglePlayGames:
				account.gpgId = addedCred.Id;
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Remove an account id to the local account fields.
		/// </summary>
		protected void RemovePrivateId(AccountCore account, Credential removedCred)
		{
			// A field is cleared only when it holds exactly the removed id, so a different id is
			// never cleared. On a mismatch the error is logged and the field is kept. Unlisted
			// methods do nothing.
			switch (removedCred.Method)
			{
			case AuthMethod.EmailAndPassword:
				if (account.email == removedCred.Id)
				{
					account.email = null;
				}
				else
				{
					Debug.LogError("AccountRequest::RemovePrivateId - account.email '" + account.email +
						"'!='" + removedCred.Id + "' (removedCred.Id)");
				}
				break;
			case AuthMethod.Facebook:
				if (account.fbId == removedCred.Id)
				{
					account.fbId = null;
				}
				else
				{
					Debug.LogError("AccountRequest::RemovePrivateId - account.fbId '" + account.fbId +
						"'!='" + removedCred.Id + "' (removedCred.Id)");
				}
				break;
			case AuthMethod.GameCenter:
				if (account.gcId == removedCred.Id)
				{
					account.gcId = null;
				}
				else
				{
					Debug.LogError("AccountRequest::RemovePrivateId - account.gcId '" + account.gcId +
						"'!='" + removedCred.Id + "' (removedCred.Id)");
				}
				break;
			case AuthMethod.GooglePlayGames:
				if (account.gpgId == removedCred.Id)
				{
					account.gpgId = null;
				}
				else
				{
					Debug.LogError("AccountRequest::RemovePrivateId - account.gpgId '" + account.gpgId +
						"'!='" + removedCred.Id + "' (removedCred.Id)");
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Sets the last sync state of the account.
		/// </summary>
		protected void SetLastSyncState(AccountCore account, AccountCore syncState)
		{
			// The snapshot is stored by reference, so later changes to syncState show up in
			// account.lastSyncState. Clearing its own lastSyncState keeps the chain one level
			// deep. A null syncState throws here.
			account.lastSyncState = syncState;
			account.lastSyncState.lastSyncState = null;
		}

		/// <summary>
		/// Given local server account state and current account state, see if changes made to the server account
		/// since the last sync state are applicable on current account.
		/// </summary>
		/// <returns><c>true</c> if applicable changes were found, <c>false</c> otherwise.</returns>
		protected bool HandleServerChanges(AccountCore localAccount, AccountCore serverAccount)
		{
			// If a previous sync snapshot exists and nothing changed locally since it, the server
			// state replaces the local state and becomes the new snapshot. Otherwise the two are
			// merged. A failed merge returns false so the caller can report it.
			if (LocalAccount.lastSyncState != null)
			{
				if (localAccount.lastSyncState.ChangesTo(localAccount) == null)
				{
					localAccount.ApplyServerState(serverAccount);
					SetLastSyncState(localAccount, serverAccount);
					localAccount.ServerUpdateTime = serverAccount.ServerUpdateTime;
					return true;
				}
			}
			if (localAccount.CombineServerState(serverAccount))
			{
				localAccount.lastSyncState = serverAccount;
				localAccount.ServerUpdateTime = serverAccount.ServerUpdateTime;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Fetches the current server timestamp.
	/// </summary>
	public class ServerTimeRequest : AccountRequest
	{
		/// <summary>
		/// Fetches the current server timestamp.
		/// </summary>
		public ServerTimeRequest(WebAccounts.AccountRequestCallback callback, object localObjref)
		{
			// Callback and LocalObjref must be set before MakeRequest, because the request reports
			// through them.
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}

		/// <summary>
		/// If successful, this property is the current server time.
		/// </summary>
		public DateTime? ServerTime { get; private set; }

		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			// RetryCount grows by one per retry. MakeRequest then builds a new form and WWW and
			// starts a new coroutine.
			RetryCount++;
			MakeRequest();
		}

		/// <summary>
		/// Needs no session or account. Only the app id, version and action go in the URL.
		/// </summary>
		private void MakeRequest()
		{
			ResetRequest();
			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=time";

			WWWForm form = new WWWForm();
			// Include a randomized field in the requests param to force Unity not to use a cached response,
			// and request server to respond with a no-cache header.
			form.AddField("random", UnityEngine.Random.Range(0, 10000));

			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}

		private IEnumerator HandleRequest()
		{
			// WWWRequest is assigned just before this coroutine starts, so null here means
			// MakeRequest did not build it. It is reported as a client error.
			if (WWWRequest == null)
			{
				Debug.LogError("ServerTimeRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}
			yield return WWWRequest;
			
			Dictionary<string, object> responseObject;
			if (!ParseResponseObject(out responseObject))
			{
				InvokeCallback();
				yield break;
			}

			// A missing "t", or one that Times.ParseUTCDateTime turns into no value, both end as
			// InvalidResponse. A non-string "t" throws on the cast.
			ServerTime = responseObject.ContainsKey("t") ?
				Times.ParseUTCDateTime((string)responseObject["t"]) :
				null;
			if (!ServerTime.HasValue)
			{
				Debug.LogError("ServerTimeRequest::HandleRequest - could not unpack server time from response '" +
					WWWRequest.text + "'.");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}

			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
	
	/// <summary>
	/// Account create request.
	///
	/// The LocalAccount must have a null public id and a credential must be provided,
	/// otherwise the request fails with local error.
	///
	/// If the server fails this, reason can be any of these errors:
	/// UnknownCredentialType
	/// InvalidCredential
	/// UnverifiedCredential
	/// CredentialInUse
	/// </summary>
	public class AccountCreateRequest : AccountRequest
	{
		public AccountCreateRequest(AccountCore localAccount, Credential cred, WebAccounts.AccountRequestCallback callback, object localObjref)
		{
			// All fields must be set before MakeRequest. It reads them, and a validation failure
			// calls back before the constructor returns.
			LocalAccount = localAccount;
			// SyncState is built from localAccount once, here. Retry reuses it rather than
			// rebuilding it from the account's current state. It is what gets serialized, and it
			// becomes the last sync state on success.
			SyncState = new AccountCore(localAccount);
			Cred = cred;
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}

		/// <summary>
		/// The Credential provided with the request.
		/// </summary>
		public Credential Cred { get; private set; }
		
		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}
		
		private void MakeRequest()
		{
			ResetRequest();
			
			if (LocalAccount == null)
			{
				Debug.LogError("AccountCreateRequest::MakeRequest - Client Error: provided local account is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			// Creation is only for accounts with no public id. An account that already has one is
			// rejected here.
			if (!string.IsNullOrEmpty(LocalAccount.PublicId))
			{
				Debug.LogError("AccountCreateRequest::MakeRequest - Client Error: public id of local account " +
					LocalAccount + " is not empty!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			if (Cred == null)
			{
				Debug.LogError("AccountCreateRequest::MakeRequest - Client Error: provided credential is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			
			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=create";
			
			WWWForm form = new WWWForm();
			string serializedAccount = Json.Serialize(SerPack.PackPlayerInfo(SyncState, true));
			form.AddField("account", serializedAccount);
			form.AddField("authm", "" + (int)Cred.Method);
			form.AddField("id", Cred.Id);
			if (!string.IsNullOrEmpty(Cred.Key))
				form.AddField("key", Cred.Key);
			// A credential whose method is EmailAndPassword must be an EmailCredential, or this
			// cast throws.
			if (Cred.Method == AuthMethod.EmailAndPassword && ((EmailCredential)Cred).RequireVerification)
			{
				form.AddField("req_verification", "1");
			}
			if (!string.IsNullOrEmpty(acw.osInfo))
				form.AddField("os", acw.osInfo);
			// The hashed text joins appKey, the public name, the method number and the id. With
			// name "Ann", method 2 and id "x" it is appKey + ":Ann,2,x".
			string checksum = Crypt.sha1(acw.appKey + ":" + SyncState.PublicName + "," + (int)Cred.Method + "," + Cred.Id);
			form.AddField("cs", checksum);
			
			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}
		
		private IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("AccountCreateRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			yield return WWWRequest;
			
			Dictionary<string, object> serializedResponse;
			if (!ParseResponseObject(out serializedResponse))
			{
				InvokeCallback();
				yield break;
			}
			
			ServerAccount = serializedResponse.ContainsKey("account") ?
				SerPack.UnpackPlayerInfo((Dictionary<string, object>)serializedResponse["account"], true) : null;
			if (ServerAccount == null)
			{
				Debug.LogError("AccountCreateRequest::HandleRequest - could not unpack account from server response '" + WWWRequest.text + "'.");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}

			// Session is only set when the response holds one. Its absence does not fail the
			// create.
			if (serializedResponse.ContainsKey("session"))
			{
				Session = SerPack.UnpackGameSession((Dictionary<string, object>)serializedResponse["session"], true);
				if (Session == null)
				{
					Debug.LogError("AccountCreateRequest::HandleRequest - could not unpack session from server response " +
						WWWRequest.text + ".");
					Result = RequestResult.InvalidResponse;
					InvokeCallback();
					yield break;
				}
			}
			
			// Ids and update time go to both the live account and the snapshot, so the snapshot
			// stored as last sync state matches what the server returned.
			LocalAccount.CopyIds(ServerAccount);
			LocalAccount.ServerUpdateTime = ServerAccount.ServerUpdateTime;
			
			SyncState.CopyIds(ServerAccount);
			SyncState.ServerUpdateTime = ServerAccount.ServerUpdateTime;
			SetLastSyncState(LocalAccount, SyncState);

			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}

	/// <summary>
	/// Log into an account request. The credential is required, but the LocalAccount can be null. If it
	/// is not null, and it contains a public id, and in the process of login we determine that this local
	/// account does not match the logged into account, the request is considered failure. This is meant for
	/// clients to easily detect there might be an undesired account clash when using multiple account accross
	/// multiple platforms.
	///
	/// For merging state purposes, LocalAccount may have a null lastSyncState, if the local account was logged
	/// in with this credential, or if was modified locally while logged out, which would result in its temporary
	/// publicId being null. To merge state resulting from multiple state changes while offline, caller must
	/// provide the local account holding those changes as well.
	///
	/// If the server fails this request, the error code can be any of the following:
	/// VoidLogin
	/// WrongCredential
	/// CredentialNotFound
	/// </summary>
	public class LoginRequest : AccountRequest
	{
		public LoginRequest(AccountCore localAccount, Credential cred, WebAccounts.AccountRequestCallback callback, object localObjref)
		{
			LocalAccount = localAccount;
			Cred = cred;
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}
		
		/// <summary>
		/// Credential provided with the request.
		/// </summary>
		public Credential Cred { get; private set; }
		
		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}
		
		private void MakeRequest()
		{
			ResetRequest();
			
			if (Cred == null)
			{
				Debug.LogError("LoginRequest::MakeRequest - Client Error: provided credential is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			
			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=login";

			WWWForm form = new WWWForm();
			form.AddField("authm", "" + (int)Cred.Method);
			form.AddField("id", Cred.Id);
			if (!string.IsNullOrEmpty(Cred.Key))
				form.AddField("key", Cred.Key);
			if (LocalAccount != null)
			{
				// "ut" is sent only when an update time is known. With no local account or no
				// update time, the server gets none.
				if (LocalAccount.ServerUpdateTime != null)
					form.AddField("ut", Times.FormatUTCDateTime(LocalAccount.ServerUpdateTime.Value));
			}
			if (!string.IsNullOrEmpty(acw.osInfo))
				form.AddField("os", acw.osInfo);
			// Unlike create, this checksum leaves out the public name. With method 2 and id "x"
			// the hashed text is appKey + ":2,x".
			string checksum = Crypt.sha1(acw.appKey + ":" + (int)Cred.Method + "," + Cred.Id);
			form.AddField("cs", checksum);

			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}
		
		private IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("LoginRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			yield return WWWRequest;
			
			Dictionary<string, object> serializedResponse;
			if (!ParseResponseObject(out serializedResponse))
			{
				InvokeCallback();
				yield break;
			}

			// With no "account" in the response, the conflict check and the merge are skipped, and
			// the login succeeds on the session alone.
			if (serializedResponse.ContainsKey("account"))
			{
				ServerAccount = SerPack.UnpackPlayerInfo((Dictionary<string, object>)serializedResponse["account"], true);
				if (ServerAccount == null)
				{
					Debug.LogError("LoginRequest::HandleRequest - could not unpack account from server response " +
						WWWRequest.text + ".");
					Result = RequestResult.InvalidResponse;
					InvokeCallback();
					yield break;
				}

				if (LocalAccount != null)
				{
					// First detect if local account has a public id, and if that id differs from what is
					// being returned by the server.
					if (!string.IsNullOrEmpty(LocalAccount.PublicId) && LocalAccount.PublicId != ServerAccount.PublicId)
					{
						// Processing goes on after a conflict so the session is still unpacked.
						// The result set here is kept at the end unless the session fails.
						Result = RequestResult.AccountConflict;
					}
					else
					{
						// An empty public id counts as no clash, so a local account without one is
						// merged into the server account.
						if (!HandleServerChanges(LocalAccount, ServerAccount))
						{
							Debug.LogError("LoginRequest::HandleRequest - account " + LocalAccount + " could not handle changes in " +
								" server account " + ServerAccount + ". Reporting result ServerError with value ConcurrentChange.");
							Result = RequestResult.ServerError;
							ServerError = ServerErrorCode.ConcurrentChange;
						}
					}
				}
			}

			// A missing or unreadable session fails the login even after a conflict, replacing
			// that result with InvalidResponse.
			Session = serializedResponse.ContainsKey("session") ? SerPack.UnpackGameSession((Dictionary<string, object>)serializedResponse["session"], true) : null;
			if (Session == null)
			{
				Debug.LogError("LoginRequest::HandleRequest - could not unpack session from server response " +	WWWRequest.text + ".");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			
			// Only an untouched result becomes Ok. AccountConflict or ConcurrentChange set above
			// is reported as is.
			if (Result == RequestResult.Undetermined)
				Result = RequestResult.Ok;
			InvokeCallback();
		}
	}

	/// <summary>
	/// Request multiple accounts. The matching set of accounts per the provided list of filters.
	/// If fetch_data is specified, fetches configuration data for the accounts being returned,
	/// all their public fields at once.
	/// </summary>
	public class AccountsFetchRequest : AccountRequest
	{
		public AccountsFetchRequest(List<WebPlayerFilter> filters, Session session, bool fetchData, WebAccounts.AccountRequestCallback callback, object localObjref)
		{
			Filters = filters;
			Session = session;
			FetchData = fetchData;
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}
		
		/// <summary>
		/// The list of WebPlayerFilers sent with the request.
		/// </summary>
		public List<WebPlayerFilter> Filters { get; private set; }
		
		/// <summary>
		/// The resulting set of matching accounts, upon Ok request result.
		/// </summary>
		public AccountCore[] Accounts { get; private set; }

		/// <summary>
		/// Whether to also fetch full data for each of the matching target accounts.
		/// </summary>
		public bool FetchData { get; private set; }
		
		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}
		
		private void MakeRequest()
		{
			ResetRequest();
			
			if (Session == null)
			{
				Debug.LogError("AccountsFetchRequest::MakeRequest - Client Error: provided session is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			if (Filters == null)
			{
				Debug.LogError("AccountsFetchRequest::MakeRequest - Client Error: provided filters is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}

			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=fetch";

			WWWForm form = new WWWForm();
			form.AddField("sid", Session.SessionId);
			form.AddField("aid", Session.AccountId);
			if (FetchData)
			{
				form.AddField("fd", "1");
			}
			string serializedFilters = MiniJSON.Json.Serialize(WebPlayerFilter.PackPlayerFilters(Filters));
			form.AddField("filters", serializedFilters);
			if (!string.IsNullOrEmpty(acw.osInfo))
				form.AddField("os", acw.osInfo);
			// The checksum covers the exact filters string that is sent, so both must come from
			// this one serialization.
			string checksum = Crypt.sha1(acw.appKey + ":" + serializedFilters);
			form.AddField("cs", checksum);
			
			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}

		private IEnumerator HandleRequest()
		{
			// Cleared first so that no failure path leaves accounts from an earlier attempt.
			Accounts = null;
			
			if (WWWRequest == null)
			{
				Debug.LogError("AccountsFetchRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			yield return WWWRequest;
			
			Dictionary<string, object> serializedResponse;
			if (!ParseResponseObject(out serializedResponse))
			{
				InvokeCallback();
				yield break;
			}

			int accountCount = 0;
			if (serializedResponse.ContainsKey("pc"))
			{
				// MiniJSON yields whole numbers as long, so the boxed value is unboxed to long
				// before narrowing. A "pc" of any other type throws here.
				accountCount = (int)(long)serializedResponse["pc"];
			}
			else
			{
				Debug.LogError("AccountsFetchRequest::HandleRequest - no account count in server response " +
					WWWRequest.text + ".");
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}

			// With a count of zero, Accounts stays null even though the result is Ok.
			if (accountCount > 0)
				Accounts = new AccountCore[accountCount];
			for (int i=0; i<accountCount; i++)
			{
				// Accounts arrive under keys "p0" to "p" + (count - 1); a count of 3 gives p0, p1
				// and p2. One missing or unreadable entry discards the whole array.
				AccountCore account = serializedResponse.ContainsKey("p" + i) ?
					SerPack.UnpackPlayerInfo((Dictionary<string, object>)serializedResponse["p" + i], true) : null;
				Accounts[i] = account;
				if (account == null)
				{
					Debug.LogError("AccountsFetchRequest::HandleRequest - could not unpack account "
						+ i + " from server response " + WWWRequest.text + ".");
					Accounts = null;
					Result = RequestResult.InvalidResponse;
					InvokeCallback();
					yield break;
				}
			}

			if (Result == RequestResult.Undetermined)
				Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
	
	/// <summary>
	/// Adds a new credential to the account. The account can be any of the valid types. The credential id
	/// must be unique among all the valid account type, since the server uses it to associate to a particular
	/// account.
	///
	/// The LocalAccount data must be consistent with what the server has, based on the last SyncState available,
	/// otherwise this request will fail with AccountConflict, meaning that the client attempted to add a credential
	/// from an account that clashes with the current logged in account on the device.
	///
	/// For merging state purposes, LocalAccount may have a null lastSyncState, if the local account was never
	/// saved before on the server (temporary public id is null). To merge state resulting from multiple state
	/// changes while offline, caller must provide the local account holding those changes as well.
	///
	/// If the server fails this request, the error code can be any of the following:
	/// InvalidSession
	/// ConcurrentChange
	/// As well as:
	/// CredentialInUse
	/// </summary>
	public class CredentialAddRequest : AccountRequest
	{
		public CredentialAddRequest(AccountCore localAccount, Session session, Credential cred, WebAccounts.AccountRequestCallback callback,
			object localObjref)
		{
			LocalAccount = localAccount;
			SyncState = new AccountCore(localAccount);
			Session = session;
			Cred = cred;
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}
		
		/// <summary>
		/// The credential provided with the request.
		/// </summary>
		public Credential Cred { get; private set; }
		
		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}
		
		private void MakeRequest()
		{
			ResetRequest();
			
			if (LocalAccount == null)
			{
				Debug.LogError("CredentialAddRequest::MakeRequest - Client Error: provided local account is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			if (Cred == null)
			{
				Debug.LogError("CredentialAddRequest::MakeRequest - Client Error: provided credential is null!");
				Result = RequestResult.ClientError;
				InvokeCallback();
				return;
			}
			
			// Cleared on every attempt so a retry does not report the server account of an earlier
			// conflict.
			ServerAccount = null;
			
			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=credadd";
			
			WWWForm form = new WWWForm();
			
			form.AddField("aid", Session.AccountId);
			form.AddField("sid", Session.SessionId);
			if (LocalAccount != null && LocalAccount.ServerUpdateTime != null)
				form.AddField("ut", Times.FormatUTCDateTime(LocalAccount.ServerUpdateTime.Value));
			else
				Debug.LogError("CredentialAddRequest::MakeRequest - local account '" + LocalAccount +
					"' or its ServerUpdateTime is null.");
			form.AddField("authm", "" + (int)Cred.Method);
			form.AddField("id", Cred.Id);
			if (!string.IsNullOrEmpty(Cred.Key))
				form.AddField("key", Cred.Key);
			if (Cred.Method == AuthMethod.EmailAndPassword && ((EmailCredential)Cred).RequireVerification)
			{
				form.AddField("req_verification", "1");
			}
			if (!string.IsNullOrEmpty(acw.osInfo))
				form.AddField("os", acw.osInfo);
			// hash the appkey with account id, and other immutable data
			// just so that if the checksum is used for another type of request it
			// invalidates it because of the extra content, should never happen.
			string checksum = Crypt.sha1(acw.appKey + ":" + Session.AccountId + "," + (int)Cred.Method + "," + Session.SessionId);
			form.AddField("cs", checksum);
			
			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}
		
		private IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("CredentialAddRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			yield return WWWRequest;
			
			Dictionary<string, object> serializedResponse;
			if (!ParseResponseObject(out serializedResponse))
			{
				// if response has an account, means that ServerError == ConcurrentChange,
				if (ServerError == ServerErrorCode.ConcurrentChange)
				{
					// This reads the dictionary filled by ParseResponseObject even though it
					// returned false, and only on ConcurrentChange. A response without "account"
					// throws here.
					ServerAccount = SerPack.UnpackPlayerInfo((Dictionary<string, object>)serializedResponse["account"], true);
					if (ServerAccount == null)
					{
						Debug.LogError("CredentialAddRequest::HandleRequest - could not unpack account from server response " +
							WWWRequest.text + ".");
						Result = RequestResult.InvalidResponse;
					}
				}
				
				InvokeCallback();
				yield break;
			}

			string serverUpdateTime = serializedResponse.ContainsKey("ut") ? (string)serializedResponse["ut"] : null;
			// A missing "ut" passes null. A false result fails the request before any local id
			// changes.
			if (!ParseServerUpdateTime(serverUpdateTime, LocalAccount))
			{
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			
			// success, assign the id for the new credential to the local account and sync state
			AddPrivateId(SyncState, Cred);
			AddPrivateId(LocalAccount, Cred);
			// Both the snapshot and the account get the new id before the snapshot is stored, so
			// the two agree on it.
			SetLastSyncState(LocalAccount, SyncState);
			
			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
	
	/// <summary>
	/// Removes a credential to the account. The account can be any of the valid types. The credential id
	/// must be unique among all the valid account type, since the server uses it to associate to a particular
	/// account.
	///
	/// The LocalAccount data must be consistent with what the server has, based on the last SyncState available,
	/// otherwise this request will fail with AccountConflict, meaning that the client attempted to add a credential
	/// from an account that clashes with the current logged in account on the device.
	///
	/// For merging state purposes, LocalAccount may have a null lastSyncState, if the local account was never
	/// saved before on the server (temporary public id is null). To merge state resulting from multiple state
	/// changes while offline, caller must provide the local account holding those changes as well.
	///
	/// If the server fails this request, the error code can be any of the following:
	/// InvalidSession
	/// ConcurrentChange
	/// </summary>
	public class CredentialRemoveRequest : AccountRequest
	{
		public CredentialRemoveRequest(AccountCore localAccount, Session session, Credential cred, WebAccounts.AccountRequestCallback callback,
			object localObjref)
		{
			LocalAccount = localAccount;
			SyncState = new AccountCore(localAccount);
			Session = session;
			Cred = cred;
			Callback = callback;
			LocalObjref = localObjref;
			MakeRequest();
		}
		
		/// <summary>
		/// The credential provided with the request.
		/// </summary>
		public Credential Cred { get; private set; }
		
		/// <summary>
		/// Retry a request that might have timed out and notified with the conditions
		/// permitting to do so. Notification is either an ErrorReason of InternalError or
		/// a ServerError of type Timeout.
		/// </summary>
		public override void Retry()
		{
			RetryCount++;
			MakeRequest();
		}
		
		private void MakeRequest()
		{
			ResetRequest();
			
			var acw = Singleton<WebAccounts>.Instance;
			string url = acw.ServerEndPoint + "?gid=" + acw.appId + "&ver=" + acw.appVersion + "&action=credrm";

			WWWForm form = new WWWForm();
			
			form.AddField("aid", Session.AccountId);
			form.AddField("sid", Session.SessionId);
			if (LocalAccount != null && LocalAccount.ServerUpdateTime != null)
				form.AddField("ut", Times.FormatUTCDateTime(LocalAccount.ServerUpdateTime.Value));
			else
				Debug.LogError("CredentialRemoveRequest::MakeRequest - local account '" + LocalAccount +
					"' or its ServerUpdateTime is null.");
			form.AddField("authm", "" + (int)Cred.Method);
			form.AddField("id", Cred.Id);
			if (!string.IsNullOrEmpty(acw.osInfo))
				form.AddField("os", acw.osInfo);
			// hash the appkey with account id, and other immutable data
			// just so that if the checksum is used for another type of request it
			// invalidates it because of the extra content, should never happen.
			string checksum = Crypt.sha1(acw.appKey + ":" + Session.AccountId + "," + (int)Cred.Method + "," + Session.SessionId);
			// The checksum uses the account id, the method number and the session id. With account
			// "a1", method 2 and session "s9" the hashed text is appKey + ":a1,2,s9".
			form.AddField("cs", checksum);
			
			WWWRequest = new WWW(url, form);
			Singleton<WebAccounts>.Instance.StartCoroutine(HandleRequest());
		}
		
		private IEnumerator HandleRequest()
		{
			if (WWWRequest == null)
			{
				Debug.LogError("CredentialRemoveRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				Result = RequestResult.ClientError;
				InvokeCallback();
				yield break;
			}

			yield return WWWRequest;
			
			Dictionary<string, object> serializedResponse;
			if (!ParseResponseObject(out serializedResponse))
			{
				// if response has an account, means that ServerError == ConcurrentChange
				if (ServerError == ServerErrorCode.ConcurrentChange)
				{
					// As in CredentialAddRequest, the account is read from the response even
					// though parsing reported failure, and only on ConcurrentChange.
					ServerAccount = SerPack.UnpackPlayerInfo((Dictionary<string, object>)serializedResponse["account"], true);
					if (ServerAccount == null)
					{
						Debug.LogError("CredentialRemoveRequest::HandleRequest - could not unpack account from server response " +
							WWWRequest.text + ".");
						Result = RequestResult.InvalidResponse;
						InvokeCallback();
						yield break;
					}
				}
				
				InvokeCallback();
				yield break;
			}
			
			// A missing "ut" passes null. A false result fails the request before any local id is
			// removed.
			string serverUpdateTime = serializedResponse.ContainsKey("ut") ? (string)serializedResponse["ut"] : null;
			if (!ParseServerUpdateTime(serverUpdateTime, LocalAccount))
			{
				Result = RequestResult.InvalidResponse;
				InvokeCallback();
				yield break;
			}
			
			// success, remove the id of the credential from the local account and sync state
			RemovePrivateId(SyncState, Cred);
			RemovePrivateId(LocalAccount, Cred);
			// The id is removed from both the snapshot and the account before the snapshot is
			// stored, so the two agree.
			SetLastSyncState(LocalAccount, SyncState);

			Result = RequestResult.Ok;
			InvokeCallback();
		}
	}
}
