/*
 * Sends one "credmg" request that removes, adds and moves login credentials for the session's
 * account. On success it mirrors the removals and additions into both the local account and its
 * sync snapshot. The constructor stores the lists and calls MakeRequest. MakeRequest encodes each
 * change as indexed form fields, refuses an empty change set with ClientError, and starts
 * HandleRequest as a coroutine on the WebAccounts instance. HandleRequest parses the server's "ut"
 * and then records SyncState as the last sync state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ElriNex;
using MiniJSON;


namespace ElriNex
{
	public class CredentialsManageRequest : AccountRequest
	{
		public
		CredentialsManageRequest(
			AccountCore			localAccount, 
			Session				session,
			List<Credential>	removedCredentials,
			List<Credential>	addCredentials,
			Dictionary<Session, List<AuthMethod>> moveMethods,
			WebAccounts.AccountRequestCallback	callback,
			System.Object		localObjref)
		{
			this.LocalAccount		= localAccount;
			this.SyncState			= new AccountCore(localAccount);
			this.Session			= session;
			this.RemoveCredentials	= removedCredentials;
			this.AddCredentials		= addCredentials;
			this.MoveMethods		= moveMethods;
			this.Callback			= callback;
			this.LocalObjref			= localObjref;
			this.MakeRequest();
		}




		public
		List<Credential>	RemoveCredentials
		{
			get; private set;
		}


		public
		List<Credential>	AddCredentials
		{
			get; private set;
		}

		public
		Dictionary<Session, List<AuthMethod>>	MoveMethods
		{
			get; private set;
		}
		
		
		
		public override void Retry()
		{
			this.RetryCount++;
			this.MakeRequest();
		}
		
		
		
		private void MakeRequest()
		{
			this.ResetRequest();
			
			
			//	Construct url and form:
			WebAccounts		wa			= WebAccounts.Instance;
			string			sUrl		= wa.ServerEndPoint + "?gid=" + wa.appId + "&ver=" + wa.appVersion + "&" + "action=" + "credmg";
			WWWForm			wwwForm		= new WWWForm();
			
			wwwForm.AddField("aid", this.Session.AccountId);
			wwwForm.AddField("sid", this.Session.SessionId);
				
			if(this.LocalAccount != null && this.LocalAccount.ServerUpdateTime != null)
			{
				wwwForm.AddField("ut", Times.FormatUTCDateTime(LocalAccount.ServerUpdateTime.Value));
			}
			else
				Debug.LogError("CredentialsManageRequest::MakeRequest - local account '" +LocalAccount+ "' or its ServerUpdateTime is null.");
			
			
			//	Add credential information if any:
			int	nChangeCount	= 0;
			
			// Each removed credential i becomes rm{i} (method as int) and rid{i} (id). Added
			// credentials use am, aid and ak with their own index starting at 0. So two removals
			// and one addition produce rm0, rid0, rm1, rid1, am0 and aid0.
			if(this.RemoveCredentials != null)
			{
				for(int iCredential=0; iCredential<this.RemoveCredentials.Count; iCredential++)
				{
					wwwForm.AddField("rm"+iCredential,	"" + (int)this.RemoveCredentials[iCredential].Method);
					wwwForm.AddField("rid"+iCredential,	this.RemoveCredentials[iCredential].Id);
				}
				
				nChangeCount += this.RemoveCredentials.Count;
			}
			
			if(this.AddCredentials != null)
			{
				for(int iCredential=0; iCredential<this.AddCredentials.Count; iCredential++)
				{
					wwwForm.AddField("am"+iCredential,	"" + (int)this.AddCredentials[iCredential].Method);
					wwwForm.AddField("aid"+iCredential, this.AddCredentials[iCredential].Id);
					// The key is optional; a credential without one sends no ak field.
					if(this.AddCredentials[iCredential].Key != null)
						wwwForm.AddField("ak"+iCredential,	this.AddCredentials[iCredential].Key);
					
					// The cast is only reached for EmailAndPassword, which EmailCredential sets.
					// req_verification{i} is sent only when verification was requested.
					if(	this.AddCredentials[iCredential].Method == AuthMethod.EmailAndPassword &&
						((EmailCredential)this.AddCredentials[iCredential]).RequireVerification)
					{
						wwwForm.AddField("req_verification"+iCredential, "1");
					}
				}
				
				nChangeCount += this.AddCredentials.Count;
			}
			
			if(this.MoveMethods != null)
			{
				// Move fields share a single index across all sessions. Two methods from session X
				// and one from session Y produce mvm0 and mvm1 with X's ids, then mvm2 with Y's.
				int iCredential = 0;
				foreach(KeyValuePair<Session, List<AuthMethod>> mvSession in MoveMethods)
				{
					Session			session			= mvSession.Key;
					List<AuthMethod>	credentialTypes	= mvSession.Value;
					
					foreach(AuthMethod type in credentialTypes)
					{
						wwwForm.AddField("mvm"+iCredential,		(int)type);
						wwwForm.AddField("mvaid"+iCredential,	session.AccountId);
						wwwForm.AddField("mvsid"+iCredential,	session.SessionId);
						
						iCredential++;
						nChangeCount++;
					}
				}
			}
			
			// When there is nothing to remove, add or move, no request is sent.
			if(nChangeCount == 0)
			{
				Debug.LogError("CredentialsManageRequest::MakeRequest - no changes to make, reporting client error.");
				
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				return;
			}
			
			
			if(!String.IsNullOrEmpty(wa.osInfo))
			{
				wwwForm.AddField("os", wa.osInfo);
			}
			
			// The checksum is sha1 over "appKey:accountId,sessionId".
			string	sCheckSum	= Crypt.sha1(wa.appKey + ":" + this.Session.AccountId + "," + this.Session.SessionId);
			wwwForm.AddField("cs", sCheckSum);
			
			//	Start request:
			this.WWWRequest = new WWW(sUrl, wwwForm);
			WebAccounts.Instance.StartCoroutine(HandleRequest());
		}




		private IEnumerator HandleRequest()
		{			
			if(this.WWWRequest == null)
			{
				Debug.LogError("CredentialsManageRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure.");
				
				this.Result = RequestResult.ClientError;
				this.InvokeCallback();
				yield break;
			}
		
			yield return this.WWWRequest;

			
			Dictionary<string, System.Object>	responseObject;
			
			if(!ParseResponseObject(out responseObject))
			{
				// On a concurrent change, the server account is unpacked into ServerAccount for
				// the caller. No merge or retry happens here, and the callback reports the error.
				if(this.ServerError == ServerErrorCode.ConcurrentChange)
				{
					this.ServerAccount = SerPack.UnpackPlayerInfo((Dictionary<string, System.Object>)responseObject["account"], true);
					
					if(this.ServerAccount == null)
					{
						Debug.LogError("CredentialsManageRequest::HandleRequest - could not unpack account from server response " +this.WWWRequest.text+ ".");
					
						this.Result = RequestResult.InvalidResponse;
						this.InvokeCallback();
						yield break;
					}
				}
				
				this.InvokeCallback();
				yield break;
			}


			
			
			
			string	serverUpdateTime	= responseObject.ContainsKey("ut")		? ((string)responseObject["ut"])	: null;
			// A missing or unparsable "ut" counts as an invalid response, and neither account
			// record is touched.
			if(!ParseServerUpdateTime(serverUpdateTime, LocalAccount))
			{
				this.Result = RequestResult.InvalidResponse;
				this.InvokeCallback();
				yield break;
			}
		
			//	Update local account record:
			if(this.RemoveCredentials != null)
			{
				// SyncState and LocalAccount receive the same edits, so the recorded sync state
				// includes the credential changes the server just accepted.
				for(int i=0; i<this.RemoveCredentials.Count; i++)
				{
					RemovePrivateId(SyncState,		this.RemoveCredentials[i]);
					RemovePrivateId(LocalAccount,	this.RemoveCredentials[i]);
				}
			}
			
			if(this.AddCredentials != null)
			{
				for(int i=0; i<this.AddCredentials.Count; i++)
				{
					AddPrivateId(SyncState,		this.AddCredentials[i]);
					AddPrivateId(LocalAccount,	this.AddCredentials[i]);
				}
			}
			
			SetLastSyncState(LocalAccount, SyncState);
			
			this.Result = RequestResult.Ok;
			this.InvokeCallback();
		}

	}
}
