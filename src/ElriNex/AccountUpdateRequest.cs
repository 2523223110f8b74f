/*
 * Sends the local account's unsynced changes to the server as a "plrupdate" call and reconciles
 * the result. The constructor computes the changes from the account's lastSyncState to its current
 * state and immediately calls MakeRequest. MakeRequest validates the inputs, builds the form and
 * starts HandleRequest as a coroutine on the WebAccounts instance. HandleRequest waits for the
 * response. On a concurrent-change error it merges the server's account, recomputes the changes
 * and retries; on success it records SyncState as the account's last synced state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

using ElriNex;





namespace ElriNex
{
	public class AccountUpdateRequest : AccountRequest
	{
		
		public
		AccountUpdateRequest(
			AccountCore						localAccount,
			Session							session,
			WebAccounts.AccountRequestCallback		callback,
			System.Object					localObjref)
		{
			this.LocalAccount	= localAccount;
			// SyncState is built from the account as it is when the request is created, and it is
			// what gets recorded as the last sync state on success.
			this.SyncState		= new AccountCore(localAccount);
			this.Session		= session;
			this.Callback		= callback;
			this.LocalObjref	= localObjref;
			
			
			//	Scope the required changes:
			if(localAccount != null && localAccount.lastSyncState != null)
			{
				// The changes are the diff from the last synced state to the current local
				// account. With no lastSyncState there is no baseline, so AccountChanges stays
				// null and MakeRequest then reports ClientError.
				this.AccountChanges = localAccount.lastSyncState.ChangesTo(localAccount);
			}
			else
			{
				this.AccountChanges = null;
				Debug.LogError("AccountUpdateRequest - Client Error: can't determine required changes for account '" +localAccount+ "' as account's lastSyncState is null.");
			}
			
			
			//	Do make request:
			this.MakeRequest();		
		}
		
		
		
		public
		AccountCoreChanges			AccountChanges
		{
			get; private set;
		}
		

		public override void
		Retry()
		{
			// Retry reuses the current AccountChanges and SyncState. After a concurrent change,
			// HandleRequest replaces both before calling this.
			this.RetryCount++;
			this.MakeRequest();
		}
		
		
		
		private void
		MakeRequest()
		{
			this.ResetRequest();
			
			
			//	Sanity checks:
			if(this.LocalAccount == null)
			{
				Debug.LogError("AccountUpdateRequest::MakeRequest - Client Error: supplied local account is null.");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}
			
			if(this.AccountChanges == null)
			{
				Debug.LogError("AccountUpdateRequest::MakeRequest - Client Error: changes to be made is null for " + this.LocalAccount + ".");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}

			if(this.Session == null)
			{
				Debug.LogError("AccountUpdateRequest::MakeRequest - Client Error: session is null for " + this.LocalAccount + ".");
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;			
			}
			
			
			// Cleared so that a retry does not carry over the server account from the previous
			// attempt.
			this.ServerAccount = null;
			
			
			//	Prepare form data:
			WebAccounts		wa			= WebAccounts.Instance;
			string			sUrl		= wa.ServerEndPoint + "?gid=" + wa.appId + "&ver=" + wa.appVersion + "&" + "action=" + "plrupdate";
			WWWForm			wwwForm		= new WWWForm();
			
			wwwForm.AddField("sid",	this.Session.SessionId);
			
			// "ut" carries the last known server update time of the account. When it is unknown
			// the field is left out and an error is logged.
			if(this.LocalAccount.ServerUpdateTime != null)
			{
				wwwForm.AddField("ut", Times.FormatUTCDateTime(this.LocalAccount.ServerUpdateTime.Value));
			}
			else
				Debug.LogError("AccountUpdateRequest::MakeRequest - server update time of account '" + this.LocalAccount + "' is null. Losing this info generates A LOT of unnecessary traffic.");

			
			string	sPlrChanges			= MiniJSON.Json.Serialize(SerPack.PackPlayerInfoChanges(AccountChanges, true));
			wwwForm.AddField("plrchanges", sPlrChanges);
			
			
			if(!string.IsNullOrEmpty(wa.osInfo))
			{
				wwwForm.AddField("os", wa.osInfo);
			}
			
			// The checksum is sha1 over "appKey:publicId,sessionId", tying the request to this
			// account and session.
			string	sCheckSum				= Crypt.sha1(wa.appKey + ":" + AccountChanges.PublicId + "," + this.Session.SessionId);
			wwwForm.AddField("cs", sCheckSum);
			
			
			//	Start request:
			this.WWWRequest = new WWW(sUrl, wwwForm);
			WebAccounts.Instance.StartCoroutine(HandleRequest());
		}
		
		
		
		private IEnumerator
		HandleRequest()
		{			
			if(this.WWWRequest == null)
			{
				Debug.LogError("AccountUpdateRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				yield break;
			}
		
		
			// Suspends the coroutine until the WWW request completes.
			yield return this.WWWRequest;


			
			Dictionary<string, System.Object>	responseObject;
			
			if(!ParseResponseObject(out responseObject))
			{
				if(this.ServerError == ServerErrorCode.ConcurrentChange)
				{
					// On a concurrent change, the response carries the server's current account
					// under "account".
					this.ServerAccount = SerPack.UnpackPlayerInfo((Dictionary<string, System.Object>)responseObject["account"], true);
					
					if(this.ServerAccount == null)
					{
						Debug.LogError("AccountUpdateRequest::HandleRequest - could not unpack account from server response " +this.WWWRequest.text+ ".");
					
						this.Result = RequestResult.InvalidResponse;
						this.InvokeCallback();
						yield break;
					}
					
					// If the merge fails, the callback fires with whatever Result and ServerError
					// ParseResponseObject left.
					if(!this.HandleServerChanges(this.LocalAccount, this.ServerAccount))
					{
						Debug.LogError("AccountUpdateRequest::HandleRequest - local account "+this.LocalAccount+" could not handle account state from server "+this.ServerAccount);
						this.InvokeCallback();
						yield break;
					}
					
					
					// Diffs the server state against the merged local account. A null result means
					// nothing remains to send.
					this.AccountChanges = this.ServerAccount.ChangesTo(this.LocalAccount);
					
					if(this.AccountChanges == null)
					{
						// Nothing is left to send, so the server version becomes the last sync
						// state. The concurrent-change error is cleared so that the caller sees
						// success.
						SetLastSyncState(this.LocalAccount, this.ServerAccount);
						this.Result			= RequestResult.Ok;
						this.ServerError	= ServerErrorCode.None;
						this.InvokeCallback();
						yield break;
					}
					
					
					
					// Takes a new snapshot of the merged account to record once the retried update
					// succeeds.
					this.SyncState = new AccountCore(this.LocalAccount);
					this.Retry();
					yield break;
				}
				
				this.InvokeCallback();
				yield break;
			}
		
			
			string	serverUpdateTime	= responseObject.ContainsKey("ut")		? ((string)responseObject["ut"])	: null;
			
			// A missing or unparsable "ut" counts as an invalid response, and the sync state is
			// left unchanged.
			if(!ParseServerUpdateTime(serverUpdateTime, LocalAccount))
			{
				this.Result = RequestResult.InvalidResponse;
				this.InvokeCallback();
				yield break;
			}
			
			
			SetLastSyncState(LocalAccount, SyncState);
			this.Result = RequestResult.Ok;
			this.InvokeCallback();
			
			yield break;
		}
	}
}
