using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



namespace ElriNex
{
	/// <summary>
	/// The last and highest level manager for accounts and account related requests locally.
	/// Takes care of automatically syncing locally made changes to also apply to the remote server states.
	/// </summary>
	public class AccountManager : Singleton<AccountManager>
	{
		
		/// <summary>
		/// The delegate fields are multicast and are invoked only when non-null.
		/// </summary>
		public delegate void CredentialDelegate( WebAccount localPlayer, Credential credential );
		public CredentialDelegate CredAddedCallbacks; // local player, new credential as parameter
		public CredentialDelegate WrongSomeCredCallbacks; // local player, the wrong credential
		
		public Action ObsoleteClientCallbacks; // no args
		
		public delegate void PlayerDelegate( WebAccount player );
		public PlayerDelegate LoginCallbacks;
		public PlayerDelegate PlayerUpdatedCallbacks;

		public delegate void PlayerRequestDelegate( AccountRequest request );
		public PlayerRequestDelegate CredentialAddFailedCallbacks;
		public PlayerRequestDelegate LoginFailedCallbacks;
		
		public delegate void AnotherPlayerDelegate(WebAccount localPlayer, Credential cred, WebAccount remotePlayer);
		public AnotherPlayerDelegate AnotherPlayerCallbacks;

		/// <summary>
		/// Friends are re-fetched only when the last refresh is more than this many days old.
		/// </summary>
		public int friendsRefreshInterval = 3; // refresh at MOST this amount of days interval

		private List<WebAccount> activePlayers;

		/// <summary>
		/// Shared by the create and add-credential flows and reset to 0 on success. A reserved
		/// secret key is retried with a new random key at most 3 times before giving up.
		/// </summary>
		private int secretKeyRetryCount;

		private WebAccounts _webAccountsApi;
		public WebAccounts WebAccountsApi {
			get {
				if(_webAccountsApi == null) { _webAccountsApi = Singleton<WebAccounts>.Instance; }
				return _webAccountsApi;
			}
		}
		//

		public string FormatAuthMethod( AuthMethod method ) {
			if( method == AuthMethod.Facebook ) return "Facebook";
			if( method == AuthMethod.GameCenter ) return "Game Center";
			if( method == AuthMethod.GooglePlayGames ) return "Google Play Games";
			if( method == AuthMethod.EmailAndPassword ) return "eMail and Password";
			Debug.LogError( "AccountManager::FormatAuthMethod - can not format auth method '"+method+"'.");
			return "" + method;
		}
		//

		/// <summary>
		/// Automatically creates a new remote account with the supplied local account data. 
		/// SecretKey authentication is automatically added if it's missing. 
		/// Any currently set PublicId will be set to null, so the server will assign a new one.
		/// Will result in CreatePlayerCallback() being called on completion.
		/// </summary>
		/// <param name="localPlayer">Local player.</param>
		public void RegisterAccount( WebAccount localPlayer ) {
			// Clearing the id makes the server assign a new one instead of reusing a local one.
			if( !string.IsNullOrEmpty(localPlayer.PublicId) ) localPlayer.PublicId = null; // make sure new player gets a new public ID
			// Each registration uses a fresh random secret key. A collision comes back as
			// ReservedCredential and is retried in CreatePlayerCallback.
			Credential secretKeyCred = SecretKeyCredential.Randomized; // generate a new randomized secret key cred
			WebAccountsApi.CreateAccount( localPlayer, secretKeyCred, CreatePlayerCallback );
		}
		//

		/// <summary>
		/// Automatically syncs local changes to a logged in local WebAccount to the server 
		/// if no conflicts with the remotely saved server state are detected.
		/// </summary>
		public void SyncUpdatesToServer(WebAccount player) {

			StartCoroutine( PlayerSyncRoutine(player) );

		}
		//

		public IEnumerator ObsoleteRoutine(WebAccount obsoletedPlayer) {
			// Order matters: mark the account obsolete, queue removal of its social ids, sync, and
			// only then drop it from the active list.
			obsoletedPlayer.Obsoleted = true; // set to obsolete
			// remove current facebook account id
			if(obsoletedPlayer.fbId != null) {
				obsoletedPlayer.AddRemoveqCredential(new FBCredential(obsoletedPlayer.fbId));
			}
			// remove game center id
			if(obsoletedPlayer.gcId != null) {
				obsoletedPlayer.AddRemoveqCredential(new GCCredential(obsoletedPlayer.gcId));
			}
			// remove google play games id
			if(obsoletedPlayer.gpgId != null) {
				obsoletedPlayer.AddRemoveqCredential(new GPGCredential(obsoletedPlayer.gpgId));
			}
			if(obsoletedPlayer.removeqCredentials != null && obsoletedPlayer.removeqCredentials.Count > 0) {
			}
			// The account is removed only after the sync finishes. Its session and friends
			// routines stop at their next loop check.
			yield return StartCoroutine( PlayerSyncRoutine(obsoletedPlayer) );
			RemoveActivePlayer(obsoletedPlayer);
			yield break;
		}
		//


		/// <summary>
		/// Logs the in local player with a given credential on the server. 
		/// The credential can be removed from the supplied account object if the credential is not known by the server account.
		/// </summary>
		/// <param name="localPlayer">Local player.</param>
		/// <param name="cred">Cred.</param>
		public void LoginPlayer( WebAccount localPlayer, Credential cred ) {
			// The result goes through a coroutine so a request error can wait before retrying.
			WebAccountsApi.Login(localPlayer, cred, LoginRequestHandler);
		}
		//

		/// <summary>
		/// Removes the credential from the supplied local WebAccount and immediately updates the server.
		/// </summary>
		/// <param name="localPlayer">Local player.</param>
		/// <param name="cred">Cred.</param>
		public void RemoveCred( WebAccount localPlayer, Credential cred ) {
			WebAccountsApi.RemoveCredential(localPlayer, localPlayer.session, cred, RemoveCredCallback);
		}
		//

		/// <summary>
		/// Registers account objects that have local modfifications to keep an eye on.
		/// If any changes to these WebAccounts are detected, they are applied to the server automatically.
		/// </summary>
		/// <param name="player">Player.</param>
		public void AddActivePlayer(WebAccount player) {
			// The list is created lazily. Adding the same account again starts no second pair of
			// maintenance routines.
			if(activePlayers == null) { activePlayers = new List<WebAccount>(); }
			if(!activePlayers.Contains(player)) {
				activePlayers.Add(player);
				StartCoroutine(MaintainSessionRoutine(player));
				StartCoroutine(MaintainFriendsRoutine(player));
			} else {

			}
		}
		//

		/// <summary>
		/// Stops fetching friends for, syncing changes to and renewing the session for a given WebAccount object.
		/// Use this method when you're logging out of an account/session.
		/// </summary>
		/// <param name="player">Player.</param>
		public void RemoveActivePlayer(WebAccount player) {
			if(activePlayers == null) {
				Debug.LogError("AccountManager::RemoveActivePlayer - trying to remove active player "+player+" while active players is null.");
				return;
			}
			// The maintenance routines notice this only at their next loop check, so a wait
			// already in progress finishes first.
			activePlayers.Remove(player);
		}
		//


		private void CreatePlayerCallback( AccountRequest req ) {
			AccountCreateRequest creq = (AccountCreateRequest)req;
			if(req.Result == WebApiRequest.RequestResult.Ok) {
				WebAccount newLocalPlayer = (WebAccount)creq.LocalAccount;
				// new session given?
				if(creq.Session != null) {
					newLocalPlayer.session = creq.Session;
				}
				// add the secret key cred that must have been generated when not supplied
				Credential wasCredToUse = creq.Cred;
				// The credential the account was created with becomes effective locally.
				newLocalPlayer.AddEffectiveCredential(wasCredToUse);

				// Reset after success so a later reserved-key problem gets the full 3 retries.
				secretKeyRetryCount = 0;
				// Listeners get PlayerUpdated before Login.
				if(PlayerUpdatedCallbacks != null) { PlayerUpdatedCallbacks(newLocalPlayer); }
				if(LoginCallbacks != null) { LoginCallbacks(newLocalPlayer); }
				// check if we have some effective credential and session to use to add the missing secret key cred back to account
				if(wasCredToUse.Method != AuthMethod.SecretKey 
				   && newLocalPlayer.ActiveSession != null) {
					// add secret key cred to addqCredentials
					newLocalPlayer.AddAddqCredential(SecretKeyCredential.Randomized);
				}
				// are there any changes since the server returned the last copy? sync if some
				if(newLocalPlayer.HasChangesToServer()) {
					SyncUpdatesToServer(newLocalPlayer);
				}
	
			} else if(req.Result == WebApiRequest.RequestResult.RequestError) {
				// retry after some delay
				float retryDelay = 30 + (req.RetryCount * 60); // 30 seconds + 60 seconds per retry
				StartCoroutine(RetryFailedRequest(req, retryDelay));
			} else if(req.Result == WebApiRequest.RequestResult.ServerError) {
				switch(req.ServerError) {
					// server error handling
					case WebApiRequest.ServerErrorCode.ObsoleteGameVersion:
						if(ObsoleteClientCallbacks != null) { ObsoleteClientCallbacks(); }
						break;
					case WebApiRequest.ServerErrorCode.ClientAddressBanned:
						break;
					case WebApiRequest.ServerErrorCode.ReservedCredential:
						// for SecretKey we create a new key randomly and retry
						if(creq.Cred.Method == AuthMethod.SecretKey) {
							if(secretKeyRetryCount < 3) {
								// generate a new randomized credential
								Credential secretKeyCred = SecretKeyCredential.Randomized;
								// use it and retry
								WebAccountsApi.CreateAccount( req.LocalAccount, secretKeyCred, req.Callback, req.LocalObjref );
								secretKeyRetryCount++;
							} else {
								Debug.LogError("AccountManager::CreatePlayerCallback - secret key reserved after "+secretKeyRetryCount+" retries. Something is wrong here -> giving up player creation.");
							}

						} else {
							Debug.LogError("AccountManager::CreatePlayerCallback - Reserved Authentication with auth " + creq.Cred+". Cannot recover from this.");
						}
						break;
					default:
						Debug.LogError("AccountManager::CreatePlayerCallback - server error " + req.ServerError+ " with auth " + creq.Cred + ". Cannot recover from this.");
						break;
				}
			} else {
				Debug.LogError("AccountManager::CreatePlayerCallback - no handling implemented for result " + req.Result);
			}

		}
		//

		public IEnumerator PlayerSyncRoutine(WebAccount player) {
			// A sync needs both a baseline to diff against and a session. Without either, nothing
			// is sent.
			if(player.lastSyncState == null) {
				Debug.LogError("AccountManager::PlayerSyncRoutine - FATAL: latestSyncState of player "+player+" is null! Can't determine changes.");
				yield break;
			}
			if(player.ActiveSession == null) {
				Debug.LogError("AccountManager::PlayerSyncRoutine - FATAL: player "+player+" does not have active session! Can't sync changes to server.");
				yield break;
			}

			// first, check and line up for client side changes
			if(player.lastSyncState.ChangesTo(player) != null) {
				AccountUpdateRequest request = WebAccountsApi.UpdateAccount(player, player.session);
				while(request.Result == WebApiRequest.RequestResult.Undetermined) yield return new WaitForSeconds(0.1f);
				if(request.Result != WebApiRequest.RequestResult.Ok) {
					Debug.LogError("AccountManager::ServerSyncRoutine - player update request result: " + request.Result+". Stopping sync here.");
					yield break;
				}

				// update successful
				if(PlayerUpdatedCallbacks != null) { PlayerUpdatedCallbacks(player); }

				// Short pause between the data request and the credentials request.
				yield return new WaitForSeconds(0.33f);

			}

			// credential manage request is required?
			if(!Collections.IsNullOrEmpty(player.removeqCredentials)
				|| !Collections.IsNullOrEmpty(player.addqCredentials)
				|| !Collections.IsNullOrEmpty(player.mvqAuthMethods)) {
				// Snapshots of the queues are sent. Afterwards only snapshot entries are removed,
				// so items queued while the request was in flight stay queued.
				List<Credential> removeqCredentials = Collections.IsNullOrEmpty(player.removeqCredentials) ? null : new List<Credential>(player.removeqCredentials);
				List<Credential> addqCredentials = Collections.IsNullOrEmpty(player.addqCredentials) ? null : new List<Credential>(player.addqCredentials);
				Dictionary<WebAccount, List<AuthMethod>> mvqAuthMethods = Collections.IsNullOrEmpty(player.mvqAuthMethods) ? null : new Dictionary<WebAccount, List<AuthMethod>>(player.mvqAuthMethods);
				Dictionary<Session, List<AuthMethod>> sessionMvqAuthMethods = null;
				// convert the mvqAuthMethods from dict(WebAccount, List<AuthMethod>) to dict(Session, List<AuthMethod>)
				int mvqSourceAccounts = 0; int mvqAuthMethodsNum = 0;
				if(mvqAuthMethods != null) {
					sessionMvqAuthMethods = new Dictionary<Session, List<AuthMethod>>();
					foreach(KeyValuePair<WebAccount, List<AuthMethod>> sourceAccount in mvqAuthMethods) {
						WebAccount acc = sourceAccount.Key;
						List<AuthMethod> authMethods = sourceAccount.Value;
						// Moving auth methods needs the source account's session. Any source
						// without one aborts the whole sync before a request is sent.
						if(acc.ActiveSession != null) {
							sessionMvqAuthMethods[acc.ActiveSession] = authMethods;
							mvqSourceAccounts++;
							mvqAuthMethodsNum += authMethods.Count;
						} else {
							Debug.LogError("AccountManager::PlayerSyncRoutine - trying to move auth methods "+Strings.Join(",", authMethods)+" from "+acc+" but source player doesn't have active session! Stopping sync here.");
							yield break;
						}
					}
				}


				CredentialsManageRequest manageRequest = WebAccountsApi.ManageCredentials(player, player.session, removeqCredentials, addqCredentials, sessionMvqAuthMethods);
				while(manageRequest.Result == WebApiRequest.RequestResult.Undetermined) yield return new WaitForSeconds(0.1f);
				if(manageRequest.Result != WebApiRequest.RequestResult.Ok) {
					Debug.LogError("AccountManager::ServerSyncRoutine - credentials manage request result: " + manageRequest.Result + ". Request Error: "+manageRequest.RequestErrorMessage+", Server Error: "+manageRequest.ServerError+". Stopping sync here.");
					yield break;
				}

				// now apply the queued up local changes to the player object
				if(player.removeqCredentials != null && player.removeqCredentials.Count > 0) {
					Collections.RemoveAll(player.effectiveCredentials, removeqCredentials);
					Collections.RemoveAll(player.removeqCredentials, removeqCredentials);
				}
				if(player.addqCredentials != null && player.addqCredentials.Count > 0) {
					if(player.effectiveCredentials == null) { player.effectiveCredentials = new List<Credential>(); }
					Collections.AddRange(player.effectiveCredentials, addqCredentials);
					Collections.RemoveAll(player.addqCredentials, addqCredentials);
				}
				if(mvqAuthMethods != null && player.mvqAuthMethods != null && player.mvqAuthMethods.Count > 0) {
					foreach(KeyValuePair<WebAccount, List<AuthMethod>> sourceAccount in mvqAuthMethods) {
						WebAccount acc = sourceAccount.Key;
						List<AuthMethod> authMethods = sourceAccount.Value;
						foreach(AuthMethod authMethod in authMethods) {
							// see if the source WebAccount has the credential and can be added to the target credential (player)
							foreach(Credential credential in acc.effectiveCredentials) {
								if(authMethods.Contains(credential.Method)) {
									// add it for the target player
									player.AddEffectiveCredential(credential);
								}
							}
							// don't forget PIDs here
							// facebook id
							if(authMethod == AuthMethod.Facebook && acc.fbId != null) {
								player.fbId = acc.fbId;
								acc.fbId = null;
							} else 
							// gamecenter id
							if(authMethod == AuthMethod.GameCenter && acc.gcId != null) {
								player.gcId = acc.gcId;
								acc.gcId = null;
							} else 
							// gpg id
							if(authMethod == AuthMethod.GooglePlayGames && acc.gpgId != null) {
								player.gpgId = acc.gpgId;
								acc.gpgId = null;
							} else
							// email
							if(authMethod == AuthMethod.EmailAndPassword && acc.email != null) {
								player.email = acc.email;
								acc.email = null;
							}
							// remove all new credentials from the source WebAccounts effective credentials list
							foreach(Credential credential in player.effectiveCredentials) {
								acc.effectiveCredentials.Remove(credential);
							}
						}
					}
					// finally remove al mvqAuthMethds that are in the response
					foreach(WebAccount acc in new List<WebAccount>(player.mvqAuthMethods.Keys)) {
						if(mvqAuthMethods.ContainsKey(acc)) {
							player.mvqAuthMethods[acc].RemoveAll(new List<AuthMethod>(mvqAuthMethods[acc]));
							// if it's now empty, remove the whole account entirely
							if(player.mvqAuthMethods[acc].Count == 0) {
								player.mvqAuthMethods.Remove(acc);
							}
						}
					}
					// Stored as null rather than empty when nothing remains.
					if(player.mvqAuthMethods.Count == 0) {
						player.mvqAuthMethods = null;
					}

				} 

				// update callbacks on credentials manage request handled
				if(PlayerUpdatedCallbacks != null) { PlayerUpdatedCallbacks(player); }
			}

			yield break;
		}
		//

		private IEnumerator RetryFailedRequest(AccountRequest request, float retryDelay) {
			yield return new WaitForSeconds(retryDelay);
			request.Retry();
		}
		//


		private void LoginRequestHandler(AccountRequest req) {
			StartCoroutine(HandleLoginRequestRoutine(req));
		}
		//

		private IEnumerator HandleLoginRequestRoutine(AccountRequest req) {
			LoginRequest request = (LoginRequest)req;
			switch(request.Result) {
				case WebApiRequest.RequestResult.Ok:
					WebAccount localPlayer = (WebAccount)request.LocalAccount;
					// The session is replaced on every successful login.
					localPlayer.session = request.Session;					
					// The credential is added and CredAddedCallbacks fires only if the account did
					// not already have it.
					if(!localPlayer.HasEffectiveCredential(request.Cred)) {
						localPlayer.AddEffectiveCredential(request.Cred);
						if(CredAddedCallbacks != null) { CredAddedCallbacks(localPlayer, request.Cred); }
					}
					if(LoginCallbacks != null) { LoginCallbacks(localPlayer); }
					break;
				case WebApiRequest.RequestResult.RequestError:
					// retry after some delay
					float retryDelay = 30 + (request.RetryCount * 60); // 30 seconds + 60 seconds per retry
					yield return new WaitForSeconds(retryDelay);
					request.Retry();
					break;
				case WebApiRequest.RequestResult.ServerError:
					// Every server error reaches LoginFailedCallbacks. ObsoleteGameVersion also
					// fires ObsoleteClientCallbacks first.
					switch(request.ServerError) {
						// server error handling
						case WebApiRequest.ServerErrorCode.ObsoleteGameVersion:
							if(ObsoleteClientCallbacks != null) { ObsoleteClientCallbacks(); }
							break;
						case WebApiRequest.ServerErrorCode.ClientAddressBanned:
							break;
						case WebApiRequest.ServerErrorCode.PlayerBanned:
							break;
						case WebApiRequest.ServerErrorCode.ConcurrentChange:
							break;
						case WebApiRequest.ServerErrorCode.InvalidCredentials:
							break;
					}
					if(LoginFailedCallbacks != null) { LoginFailedCallbacks(request); }
					break;
				default:
					if(LoginFailedCallbacks != null) { LoginFailedCallbacks(request); }
					break;
			}
			yield break;
		}


		//
		private void RemoveCredCallback(AccountRequest req) {
			CredentialRemoveRequest request = (CredentialRemoveRequest)req;
			switch(request.Result) {
				case WebApiRequest.RequestResult.Ok:
					// do any of our local accounts have this credential?
					WebAccount player = (WebAccount)request.LocalAccount;
					// The credential is removed locally, and listeners told, only if the account
					// still had it.
					if(player.HasEffectiveCredential(request.Cred)) {
						player.RemoveEffectiveCredential(request.Cred);
						if(PlayerUpdatedCallbacks != null) { PlayerUpdatedCallbacks(player); }
					}
					break;
				case WebApiRequest.RequestResult.ServerError:
					Debug.LogError("AccountManager::RemoveCredCallback - received server error '"+request.ServerError+"' while removing auth. Handling not implemented.");
					break;
				case WebApiRequest.RequestResult.RequestError:
					Debug.LogError("AccountManager::RemoveCredCallback - request error '"+request.RequestErrorMessage+"' while removing auth. Handling not implemented.");
					break;
				default:
					Debug.LogError("AccountManager::RemoveCredCallback - handling result '"+request.Result+"' not implemented.");
					break;
			}
		}
		//

		public void OnSocialFriendsUpdated(WebAccount player, AuthMethod authMethod, List<string> newFriendIds) {
			Dictionary<string, object> existingFriends = null;
			if(authMethod == AuthMethod.Facebook) {
				// A null or empty id list clears the friends for that network and skips the
				// refresh.
				if(newFriendIds == null || newFriendIds.Count == 0) {
					player.FacebookFriends = null; return;
				}
				// Refreshes when never refreshed or when older than the interval. For example, 3.5
				// days since the last refresh with an interval of 3 triggers one.
				if(player.FBFriendsRefreshTime == null || (DateTime.Now - (DateTime)player.FBFriendsRefreshTime).TotalDays > friendsRefreshInterval) {
					player.RefreshFacebookFriends();
				}
				existingFriends = player.FacebookFriends;
			} else if(authMethod == AuthMethod.GameCenter) {
				if(newFriendIds == null || newFriendIds.Count == 0) {
					player.GameCenterFriends = null; return;
				}
				if(player.GCFriendsRefreshTime == null || (DateTime.Now - (DateTime)player.GCFriendsRefreshTime).TotalDays > friendsRefreshInterval) {
					player.RefreshGameCenterFriends();
				}
				existingFriends = player.GameCenterFriends;
			}
			// The friend list is rebuilt from the incoming ids. Friends missing from newFriendIds
			// are dropped, known ones keep their resolved public id, and new ones are null until
			// MaintainFriendsRoutine resolves them.
			Dictionary<string, object> newFriends = new Dictionary<string, object>();
			foreach(string newFriendId in newFriendIds) {
				if(existingFriends != null && existingFriends.ContainsKey(newFriendId)) {
					// keep the public id of a friend resolved earlier
					newFriends[newFriendId] = existingFriends[newFriendId];
				} else {
					// friend id will be resolved later
					newFriends[newFriendId] = null;
				}
			}
			if(authMethod == AuthMethod.Facebook) {
				player.FacebookFriends = newFriends;
			} else if(authMethod == AuthMethod.GameCenter) {
				player.GameCenterFriends = newFriends;
			}
		}
		//

		public void OnSocialLogin(WebAccount localPlayer, AuthMethod authMethod, string socialId, string authToken) {
			Credential cred = null;
			string alreadyExistingId = null;
			if(authMethod == AuthMethod.Facebook) {
				cred = new FBCredential(socialId, authToken);
				alreadyExistingId = localPlayer.fbId;
			} else if(authMethod == AuthMethod.GameCenter) {
				cred = new GCCredential(socialId, authToken);
				alreadyExistingId = localPlayer.gcId;
			} else if(authMethod == AuthMethod.GooglePlayGames) {
				cred = new GPGCredential(socialId, authToken);
				alreadyExistingId = localPlayer.gpgId;
			} else {
				Debug.LogError("AccountManager::OnSocialLogin - not implemented for auth method "+authMethod);
				return;
			}
			// trying to login to a different social network account?
			if(alreadyExistingId == socialId) {
				localPlayer.AddEffectiveCredential(cred);
				if(CredAddedCallbacks != null) { CredAddedCallbacks(localPlayer, cred); }
			} else if(string.IsNullOrEmpty(alreadyExistingId)) {
				WebAccountsApi.AddCredential(localPlayer, localPlayer.session, cred, AddCredCallback);
			} else if(WrongSomeCredCallbacks != null) {
				WrongSomeCredCallbacks(localPlayer, cred);
			} else {

			}
		}
		//

		private void AddCredCallback(AccountRequest request) {
			CredentialAddRequest req = (CredentialAddRequest)request;
			WebAccount localPlayer = (WebAccount)req.LocalAccount;
			switch(req.Result) {
				case WebApiRequest.RequestResult.Ok:
					localPlayer.AddEffectiveCredential(req.Cred);
					secretKeyRetryCount = 0;
					if(CredAddedCallbacks != null) { CredAddedCallbacks(localPlayer, req.Cred); } else {

					}
					// sync changes to the server
					SyncUpdatesToServer(localPlayer);
					break;
				case WebApiRequest.RequestResult.ServerError:
					switch(req.ServerError) {
						case WebApiRequest.ServerErrorCode.ReservedCredential:
							// SecretKey Cred repetition will be problem with random SecretKey Cred, so generate a new one and retry!
							if(req.Cred.Method == AuthMethod.SecretKey) {
								if(secretKeyRetryCount < 3) {
									// generate a new randomized credential
									Credential secretKeyCred = SecretKeyCredential.Randomized;
									WebAccountsApi.AddCredential(req.LocalAccount, req.Session, secretKeyCred, req.Callback, req.LocalObjref );
									secretKeyRetryCount++;
									Debug.LogError("AccountManager::AddCredCallback - secret key reserved. Retry "+secretKeyRetryCount+" with another one.");
								} else {
									Debug.LogError("AccountManager::AddCredCallback - secret key reserved after "+secretKeyRetryCount+" retries. Giving up.");
								}
							} else {
								// A reserved non-secret-key credential belongs to another server
								// account. Logging in with it identifies that account.
								WebAccount player = (WebAccount)req.LocalAccount;
								StartCoroutine(HandleReservedSomeCredential(player, req.Cred));
							}
							break;
						case WebApiRequest.ServerErrorCode.ConcurrentChange:
							// the local WebAccount changed after the query object was created: combine with the server state and retry
							localPlayer.CombineServerState(req.ServerAccount);
							WebAccountsApi.AddCredential(localPlayer, localPlayer.session, req.Cred, AddCredCallback);
							break;
						default:
							if(CredentialAddFailedCallbacks != null) { CredentialAddFailedCallbacks(req); } else {

							}
							break;
					}
					break;
				case WebApiRequest.RequestResult.RequestError:
					// retry after some delay on timeout or HTTP 5xx
					if(request.HttpError == null || (request.HttpError >= 500 && request.HttpError < 600)) {
						float retryDelay = 30 + (request.RetryCount * 60); // 30 seconds + 60 seconds per retry
						StartCoroutine(RetryFailedRequest(request, retryDelay));
					} else {
						Debug.LogError("AccountManager::AddCredCallback - request error: "+request.RequestErrorMessage+" and HttpError "+request.HttpError+". Cannot recover from this.");
					}

					break;
				default:
					if(CredentialAddFailedCallbacks != null) { CredentialAddFailedCallbacks(req); } else {

					}
					break;
			}
		}
		//

		private IEnumerator HandleReservedSomeCredential(WebAccount localPlayer, Credential cred) {
			// implicit login here to identify the remote account
			LoginRequest loginreq = WebAccountsApi.Login(null, cred, null, null);
			while(loginreq.Result == WebApiRequest.RequestResult.Undetermined) yield return true;
			switch(loginreq.Result) {
				case WebApiRequest.RequestResult.Ok:
					// The remote account gets the reserved credential and its session.
					// AnotherPlayerCallbacks then decides whether to swap or combine the accounts.
					WebAccount remotePlayer = new WebAccount(loginreq.ServerAccount);
					remotePlayer.AddEffectiveCredential(loginreq.Cred);
					remotePlayer.session = loginreq.Session;
					if(AnotherPlayerCallbacks != null) { AnotherPlayerCallbacks(localPlayer, cred, remotePlayer); } else {
						Debug.LogError("AccountManager::HandleReservedSomeCredential - FATAL: "+localPlayer+" could be swapped or combined with with "+remotePlayer+" after login with credential "+cred+" but AnotherPlayerCallbacks haven't been registered!");
					}
					break;
				default:
					Debug.LogError("AccountManager::HandleReservedSomeCredential - login with reserved credential "+cred+" failed with result "+loginreq.Result+" and server error "+loginreq.ServerError+". The credential was not added to "+localPlayer+".");
					break;
			}
		}
		//


		private IEnumerator MaintainSessionRoutine(WebAccount player) {
			// The loop ends once the account leaves activePlayers. This is checked only between
			// waits, so one more login may happen after removal.
			while(player != null && activePlayers.Contains(player)) {
				Session session = player.ActiveSession;
				if(session == null) {
					// Without a session, renewal continues only if some credential exists. The
					// login always uses the first effective credential.
					if(!player.HasEffectiveCredentials()) {
						Debug.LogError("AccountManager::MaintainSessionRoutine - player "+player+" doesn't have effective credentials or session. Can't continue maintaining session -> Exiting routine!");
						yield break;
					}
				} else {
					// Example: a 3600 s session with 2000 s left gives a renewal window of 720 s,
					// so the routine sleeps 1280 s and renews with 720 s left. Inside the window
					// it renews at once.
					int sessionLength = (int)(session.ValidTo - session.CreatedAt).TotalSeconds;
					int sessionLeft = (int)(session.ValidTo - DateTime.Now).TotalSeconds;
					float renewPeriod = sessionLength*0.2f;
					// sleep until 20% before session expires before renewing it
					if(sessionLeft > renewPeriod) {
						float sleepTime = sessionLeft - renewPeriod;
						yield return new WaitForSeconds(sleepTime);
					}
				}
				// we either have no existing session, wait time is up or session renewal timestamp -> (re)new
				LoginRequest request = WebAccountsApi.Login(player, player.effectiveCredentials[0]);
				while(request.Result == WebApiRequest.RequestResult.Undetermined) yield return new WaitForSeconds(1.0f);
				switch(request.Result) {
					case WebApiRequest.RequestResult.Ok:
						// Failures wait 60 s and loop. The next pass with a still-valid session
						// may sleep again or renew straight away.
						player.session = request.Session;
						break;
					case WebApiRequest.RequestResult.ServerError:
						// wait a minute
						yield return new WaitForSeconds(60.0f);
						break;
					case WebApiRequest.RequestResult.RequestError:
						// something went wrong, there was probably no connection so wait a while
						yield return new WaitForSeconds(60.0f);
						break;
					default:
						yield return new WaitForSeconds(60.0f);
						break;
				}
			}
		}
		//

		private IEnumerator MaintainFriendsRoutine(WebAccount player) {
			while(player != null && activePlayers.Contains(player)) {
				Session session = player.ActiveSession;
				if(session == null) {
					// Without a session, this checks again every 10 s.
					yield return new WaitForSeconds(10.0f);
					continue;
				}
				// resolve friend public id if something is unknown
				List<WebPlayerFilter> filters = null;
				// Builds one filter per network, each holding a copy of that network's unresolved
				// ids.
				if(!Collections.IsNullOrEmpty(player.UnresolvedFacebookFriends)) {
					WebPlayerFilter filter = new WebPlayerFilter();
					filter.fbIds = new List<string>(player.UnresolvedFacebookFriends);
					if(filters == null) { filters = new List<WebPlayerFilter>(); }
					filters.Add(filter);
				}
				if(!Collections.IsNullOrEmpty(player.UnresolvedGameCenterFriends)) {
					WebPlayerFilter filter = new WebPlayerFilter();
					filter.gcIds = new List<string>(player.UnresolvedGameCenterFriends);
					if(filters == null) { filters = new List<WebPlayerFilter>(); }
					filters.Add(filter);
				}
				if(filters == null) {
					yield return new WaitForSeconds(10.0f);
					continue;
				}
				AccountsFetchRequest request = WebAccountsApi.FetchAccounts(player.session, filters, false);
				while(request.Result == WebApiRequest.RequestResult.Undetermined) yield return new WaitForSeconds(1.0f);
				switch(request.Result) {
					case WebApiRequest.RequestResult.Ok:

						if(request.Accounts != null) {
							// Friend lists are copied lazily and assigned only if some account
							// matched. A response that matches nothing leaves them untouched.
							Dictionary<string, object> fbfriends = null;
							Dictionary<string, object> gcfriends = null;
							foreach(AccountCore acc in request.Accounts) {
								if(!String.IsNullOrEmpty(acc.fbId)) {
									if(fbfriends == null) { 
										if(player.FacebookFriends == null) { 
											fbfriends = new Dictionary<string, object>();
										} else {
											fbfriends = new Dictionary<string, object>(player.FacebookFriends);
										}
									}
									fbfriends[acc.fbId] = acc.PublicId;
								}
								if(!String.IsNullOrEmpty(acc.gcId)) {
									if(gcfriends == null) { 
										if(player.GameCenterFriends == null) { 
											gcfriends = new Dictionary<string, object>(); 
										} else {
											gcfriends = new Dictionary<string, object>(player.GameCenterFriends);
										}
									}
									gcfriends[acc.gcId] = acc.PublicId;
								}
								// this should not be the case
								if(String.IsNullOrEmpty(acc.fbId) && String.IsNullOrEmpty(acc.gcId)) {

								}
							}
							// update friend lists for the player
							// unresolvable contacts will be left as 'null' pid in the occurence, so they won't appear in the game but their presence is still known
							if(fbfriends != null){player.FacebookFriends = fbfriends;}
							if(gcfriends != null){player.GameCenterFriends = gcfriends;}
						}

						// remove all the resolved and retry friend ids
						foreach(WebPlayerFilter f in request.Filters) {
							if(f.fbIds != null && player.UnresolvedFacebookFriends != null) { player.UnresolvedFacebookFriends.RemoveAll(f.fbIds); }
							if(f.gcIds != null && player.UnresolvedGameCenterFriends != null) { player.UnresolvedGameCenterFriends.RemoveAll(f.gcIds); }
						}

						break;
					case WebApiRequest.RequestResult.ServerError:
						// wait a minute
						yield return new WaitForSeconds(60.0f);
						break;
					case WebApiRequest.RequestResult.RequestError:
						// something went wrong, there was probably no connection so wait a while
						yield return new WaitForSeconds(60.0f);
						break;
					default:
						yield return new WaitForSeconds(60.0f);
						break;
				}
				// wait before the next check
				yield return new WaitForSeconds(10.0f);

			}
		}
		//

	}
}
