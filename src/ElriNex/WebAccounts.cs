/*
 * Keeps a client-side model of web accounts and builds the requests that sync it with an accounts
 * server. WebObject holds public and private data dictionaries, three ACL lists and a snapshot of
 * the last synced state, and local changes are measured against that snapshot. WebAccount keeps
 * friend maps, platform names and flags inside public data through PubDataGet/PubDataSet. It also
 * keeps credential lists, and any non-empty pending list counts as a change still to send.
 * WebAccounts is a singleton holding app settings and building request objects. WebApiRequest
 * turns a finished WWW response into a RequestResult and a ServerErrorCode.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using UnityEngine;
using MiniJSON;
using Object = UnityEngine.Object;


namespace ElriNex
{
	/// <summary>
	/// Friend maps map a key to a public id, and a null value marks an entry that is not resolved
	/// yet. Credentials are matched by Method plus Id throughout, not by object identity.
	/// </summary>
	public class WebAccount : AccountCore
	{
		/// <summary>
		/// May hold an expired session; read ActiveSession to get one that is still valid.
		/// </summary>
		public Session session;
		public List<Credential> effectiveCredentials;
		/// <summary>
		/// addqCredentials and removeqCredentials are pending lists: any entry in them, or in
		/// mvqAuthMethods, makes HasChangesToServer report a change.
		/// </summary>
		public List<Credential> removeqCredentials;
		public List<Credential> addqCredentials;
		/// <summary>
		/// Keyed by another account; AddMvqAuthMethod keeps each AuthMethod at most once per
		/// account.
		/// </summary>
		public Dictionary<WebAccount, List<AuthMethod>> mvqAuthMethods;


		/// <summary>
		/// Marked NonSerialized, so serializers that honour the attribute skip it; the copy
		/// constructor still copies it.
		/// </summary>
		[NonSerialized]
		public List<Credential> invalidCredentials;
		/// <summary>
		/// Filled only through AddConflictingCredential, which creates it on first use.
		/// </summary>
		[NonSerialized]
		public Dictionary<Credential,WebAccount> conflictingCredentials;


		public WebAccount()
		{}


		/// <summary>
		/// Assigning each friend map to itself runs its setter. The setter drops an empty map and
		/// rebuilds the Unresolved list from the null entries now in public data.
		/// </summary>
		public WebAccount(AccountCore pi) : base(pi)
		{
			FacebookFriends = FacebookFriends;
			GameCenterFriends = GameCenterFriends;
			FriendsUpdateTime = DateTime.Now;
		}
		

		/// <summary>
		/// Only the containers are new: Credential objects, the session and the unresolved-friend
		/// lists are shared with the source.
		/// </summary>
		public WebAccount(WebAccount o) : base(o)
		{
			fbName = o.fbName;
			gpgName = o.gpgName;
			gcName = o.gcName;
			_friendsUpdateTime = o._friendsUpdateTime;
			UnresolvedFacebookFriends = o.UnresolvedFacebookFriends;
			UnresolvedGameCenterFriends = o.UnresolvedGameCenterFriends;
			session = o.session;
			if(o.effectiveCredentials != null) { effectiveCredentials = new List<Credential>(o.effectiveCredentials); }
			if(o.invalidCredentials != null) { invalidCredentials = new List<Credential>(o.invalidCredentials); }
			if(o.addqCredentials != null) { addqCredentials = new List<Credential>(o.addqCredentials); }
			if(o.removeqCredentials != null) { removeqCredentials = new List<Credential>(o.removeqCredentials); }
			if(o.conflictingCredentials != null) { conflictingCredentials = new Dictionary<Credential,WebAccount>(o.conflictingCredentials); }
		}


		/// <summary>
		/// Returns the session while ValidTo is not before local DateTime.Now. For example, ValidTo
		/// 10:00 is still returned at exactly 10:00 (Compare gives 0), and null comes back at
		/// 10:01. The session field itself is never cleared here.
		/// </summary>
		public Session ActiveSession
		{
			get
			{
				if(session != null && DateTime.Compare(session.ValidTo, DateTime.Now) >= 0)
					return session;
				return null;
			}
		}


		/// <summary>
		/// fbName, gcName and gpgName live in public data under their own names; the getter casts
		/// the stored object to string, so a non-string value throws InvalidCastException.
		/// </summary>
		public string fbName
		{
			get
			{
				var name = PubDataGet("fbName");
				return name == null ? null : (string)name;
			}
			set { PubDataSet("fbName", value); }
		}


		public string gcName
		{
			get
			{
				var name = PubDataGet("gcName");
				return name == null ? null : (string)name;
			}
			set { PubDataSet("gcName", value); }
		}


		public string gpgName
		{
			get
			{
				var name = PubDataGet("gpgName");
				return name == null ? null : (string)name;
			}
			set { PubDataSet("gpgName", value); }
		}

		/// <summary>
		/// Store the time of the last update (and potential refresh) of the Friend Maps.
		/// </summary>
		private DateTime? _friendsUpdateTime;
		/// <summary>
		/// Kept only in the field, not in public data. The constructors and both friend-map setters
		/// stamp it with local time.
		/// </summary>
		public DateTime? FriendsUpdateTime
		{
			get { return _friendsUpdateTime; }
			set { _friendsUpdateTime = value; }
		}


		/// <summary>
		/// Stored as a UTC string under "gcf_rt". A missing or empty string reads as null, and
		/// assigning null deletes the key.
		/// </summary>
		public DateTime? GCFriendsRefreshTime
		{
			get
			{
				if(!string.IsNullOrEmpty((string)PubDataGet("gcf_rt")))
					return Times.ParseUTCDateTime((string)PubDataGet("gcf_rt"));
				return null;
			}
			set
			{
				if(value == null)
					PubDataDel("gcf_rt");
				else
					PubDataSet("gcf_rt", Times.FormatUTCDateTime((DateTime)value));
			}
		}


		/// <summary>
		/// The setter treats an empty map like null, so the "gcf" key is removed. Every key whose
		/// value is null is collected into UnresolvedGameCenterFriends. For example,
		/// {"a":"p1","b":null} gives ["b"]; with no null values the list stays null.
		/// </summary>
		public Dictionary<string,object> GameCenterFriends
		{
			get { return PubDataGetDict("gcf"); }
			set
			{
				if(value != null && value.Count == 0)
					value = null;
				PubDataSet("gcf", value);
				List<string> unresolved = null;
				if(value != null)
				{
					foreach(var m in value)
					{
						if(m.Value == null)
						{
							if(unresolved == null)
								unresolved = new List<string>();
							unresolved.Add(m.Key);
						}
					}
				}
				UnresolvedGameCenterFriends = unresolved;
				// Set on every assignment, even when the map content is unchanged.
				FriendsUpdateTime = DateTime.Now;
			}
		}


		/// <summary>
		/// Same storage rules as GCFriendsRefreshTime, under "fbf_rt".
		/// </summary>
		public DateTime? FBFriendsRefreshTime
		{
			get
			{
				if(!string.IsNullOrEmpty((string)PubDataGet("fbf_rt")))
					return Times.ParseUTCDateTime((string)PubDataGet("fbf_rt"));
				return null;
			}
			set
			{
				if(value == null)
					PubDataDel("fbf_rt");
				else
				{
					PubDataSet("fbf_rt", Times.FormatUTCDateTime(value.Value));
				}
			}
		}


		/// <summary>
		/// Same rules as GameCenterFriends, under "fbf", feeding UnresolvedFacebookFriends.
		/// </summary>
		public Dictionary<string,object> FacebookFriends
		{
			get { return PubDataGetDict("fbf"); }
			set
			{
				if(value != null && value.Count == 0)
					value = null;
				PubDataSet("fbf", value);
				List<string> unresolved = null;
				if(value != null)
				{
					foreach(var m in value)
					{
						if(m.Value == null)
						{
							if(unresolved == null)
								unresolved = new List<string>();
							unresolved.Add(m.Key);
						}
					}
				}
				UnresolvedFacebookFriends = unresolved;
				FriendsUpdateTime = DateTime.Now;
			}
		}


		/// <summary>
		/// Schedules the Facebook friend map to be updated on the server by:
		/// Creating a copy of the existing friend map, setting all values to null and assigning it again to the map,
		/// causing the server map to be updated.
		/// Additionally sets FBFriendsRefreshTime to DateTime.Now, causing the WAC to request updates from the server 
		/// using the new timestamp.
		/// </summary>
		public void RefreshFacebookFriends()
		{
			// An absent or empty map returns here, so FBFriendsRefreshTime is left untouched.
			var friendMap = FacebookFriends;
			if(friendMap == null || friendMap.Count == 0)
				return;
	
			// create a copy with all values set to null and assign it to the PubData["fbf"]
			Dictionary<string,object> newFriendMap = new Dictionary<string, object>();
			foreach(var entry in friendMap)
			{
				newFriendMap[entry.Key] = null; 
			}
			// Going through the setter puts every key into UnresolvedFacebookFriends, because all
			// values are now null.
			FacebookFriends = newFriendMap;

			// set the timestamp, giving WAC reason to request fresh data from the server
			FBFriendsRefreshTime = DateTime.Now;
		}


		/// <summary>
		/// Schedules the Game Center friend map to be updated on the server by:
		/// Creating a copy of the existing friend map, setting all values to null and assigning it again to the map,
		/// causing the server map to be updated.
		/// Additionally sets GCFriendsRefreshTime to DateTime.Now, causing the WAC to request updates from the server 
		/// using the new timestamp.
		/// </summary>
		public void RefreshGameCenterFriends()
		{
			var friendMap = GameCenterFriends;
			if(friendMap == null || friendMap.Count == 0)
				return;
	
			// create a copy with all values set to null and assign it to the PubData["gcf"]
			Dictionary<string,object> newFriendMap = new Dictionary<string, object>();
			foreach(var entry in friendMap)
			{
				newFriendMap[entry.Key] = null; 
			}
			GameCenterFriends = newFriendMap;

			// set the timestamp, giving WAC reason to request fresh data from the server
			GCFriendsRefreshTime = DateTime.Now;
		}


		/// <summary>
		/// Written only by the FacebookFriends setter and the copy constructor; null rather than
		/// empty when nothing is unresolved.
		/// </summary>
		public List<string> UnresolvedFacebookFriends
		{
			get;
			private set;
		}


		public List<string> UnresolvedGameCenterFriends
		{
			get;
			private set;
		}


		/// <summary>
		/// Builds a new list on each call, Game Center ids first and then Facebook ids. Unresolved
		/// entries are skipped, and an id present in both maps appears twice.
		/// </summary>
		public	List<string> Friends
		{
			get
			{
				var friends = new List<string>();
				if(GameCenterFriends != null)
					foreach(var m in GameCenterFriends)
						if(m.Value != null)
							friends.Add((string)m.Value);
				if(FacebookFriends != null)
					foreach(var m in FacebookFriends)
						if(m.Value != null)
							friends.Add((string)m.Value);
				return friends;
			}
		}


		/**
		 * Friends Property including self.
		 */
		public	List<string> FriendsAndSelf
		{
			get
			{
				// Friends returns a fresh list, so adding PublicId here leaves the stored maps
				// unchanged.
				var friends = Friends;
				friends.Add(PublicId);
				return friends;
			}
		}


		/// <summary>
		/// Compares the publicId against each map value. Because string equality treats two nulls
		/// as equal, a null publicId matches any unresolved entry.
		/// </summary>
		public bool IsFriend(string publicId)
		{
			if(GameCenterFriends != null)
				foreach(var m in GameCenterFriends)
					if(publicId == (string)m.Value)
						return true;
			if(FacebookFriends != null)
				foreach(var m in FacebookFriends)
					if(publicId == (string)m.Value)
						return true;
			return false;
		}


		public bool IsFriendOrSelf(string publicId)
		{
			return publicId == PublicId || IsFriend(publicId);
		}


		/// <summary>
		/// Stored as the int 1 under "Obsoleted". Any non-zero value reads as true; false deletes
		/// the key, and a missing key reads as false.
		/// </summary>
		public bool Obsoleted
		{
			get
			{
				var obsoleted = PubDataGetInt("Obsoleted");
				if(!obsoleted.HasValue)
					return false;
				return obsoleted.Value != 0;
			}
			set
			{
				if(value)
					PubDataSet("Obsoleted", 1);
				else
					PubDataDel("Obsoleted");
				
			}
		}
			


		/// <summary>
		/// Each Effective* property casts the first effective credential with that method. It
		/// returns null when none exists, and throws InvalidCastException if that credential is not
		/// the expected subclass.
		/// </summary>
		public EmailCredential EffectiveEmailCredential
		{
			get { return (EmailCredential)FindCredential(effectiveCredentials, AuthMethod.EmailAndPassword);}
		}


		public FBCredential EffectiveFBCredential
		{
			get { return (FBCredential)FindCredential(effectiveCredentials, AuthMethod.Facebook); }
		}


		public GCCredential EffectiveGCCredential
		{
			get { return (GCCredential)FindCredential(effectiveCredentials, AuthMethod.GameCenter); }
		}


		public GPGCredential EffectiveGPGCredential
		{
			get { return (GPGCredential)FindCredential(effectiveCredentials, AuthMethod.GooglePlayGames); }
		}


		/// <summary>
		/// Matches on Method only and returns the first hit; Id is ignored here, unlike the
		/// Add/Remove helpers.
		/// </summary>
		public Credential FindCredential(List<Credential> creds, AuthMethod authMethod)
		{
			if(creds == null)
				return null;
			foreach(var c in creds)
				if(c.Method == authMethod)
					return c;
			return null;
		}


		/// <summary>
		/// Pending credential work counts as a change even when the base check finds none; empty
		/// lists do not count.
		/// </summary>
		public bool HasChangesToServer()
		{
			if(base.HasChangesToServer())
				return true;
			if(addqCredentials != null && addqCredentials.Count > 0)
				return true;
			if(removeqCredentials != null && removeqCredentials.Count > 0)
				return true;
			if(mvqAuthMethods != null && mvqAuthMethods.Count > 0)
				return true;
			return false;
		}


		/// <summary>
		/// Add a conflicting credential for this account, together with the other account
		/// that the credential caused the conflict with.
		/// </summary>
		public void AddConflictingCredential(Credential cred, WebAccount otherAccount)
		{
			// create the conflicts on demand
			if(conflictingCredentials == null)
				conflictingCredentials = new Dictionary<Credential, WebAccount>();
			// Dictionary.Add throws ArgumentException if an equal Credential key is already
			// present.
			conflictingCredentials.Add(cred, otherAccount);
		}


		/// <summary>
		/// Checks if this account has an effective credential with the same method and id as the passed one.
		/// </summary>
		/// <param name="cred">Passed cred.</param>
		public bool HasEffectiveCredential(Credential cred)
		{
			// A null argument is logged and answered with false instead of throwing.
			if(cred == null)
			{
				Debug.LogError("WebAccount::HasEffectiveCredential - called check with with null parameter!");
				return false;
			}
			if(effectiveCredentials != null)
				foreach(var c in effectiveCredentials)
					if(c.Method == cred.Method && c.Id == cred.Id)
						return true;
			return false;
		}


 
		/// <summary>
		/// Replaces an entry with the same Method and Id and returns early, leaving addqCredentials
		/// alone. Only when the credential is appended are matching entries removed from
		/// addqCredentials.
		/// </summary>
		public void AddEffectiveCredential(Credential cred)
		{
			if(effectiveCredentials == null)
				effectiveCredentials = new List<Credential>();
			for(var i=0; i<effectiveCredentials.Count; i++)
				if(effectiveCredentials[i].Method == cred.Method && effectiveCredentials[i].Id == cred.Id)
				{
					effectiveCredentials[i] = cred;
					return;
				}
			effectiveCredentials.Add(cred);
			if(addqCredentials != null)
			{
				// Matches are collected first and then removed in a single call after the scan.
				List<Credential> doomed = null;
				for(var i=0; i<addqCredentials.Count; i++)
					if(addqCredentials[i].Method == cred.Method && addqCredentials[i].Id == cred.Id)
					{
						if(doomed == null)
							doomed = new List<Credential>();
						doomed.Add(addqCredentials[i]);
					}
				addqCredentials.RemoveAll(doomed);
			}
		}


		/// <summary>
		/// Finds the first entry with the same Method and Id, which may be a different object than
		/// cred, and removes that entry. Returns false when the list is null or nothing matches.
		/// </summary>
		public bool RemoveEffectiveCredential(Credential cred)
		{
			if(effectiveCredentials == null)
				return false;
			Credential match = null;
			for(var i=0; i<effectiveCredentials.Count; i++)
				if(effectiveCredentials[i].Method == cred.Method && effectiveCredentials[i].Id == cred.Id)
				{
					match = effectiveCredentials[i];
					break;
				}
			if(match != null)
				return effectiveCredentials.Remove(match);
			return false;
		}
			
			
		/// <summary>
		/// Updates or inserts by Method and Id, so a later call replaces the earlier entry;
		/// AddRemoveqCredential and AddAddqCredential follow the same rule on their own lists.
		/// </summary>
		public void AddInvalidCredential(Credential cred)
		{
			if(invalidCredentials == null)
				invalidCredentials = new List<Credential>();
			for(var i=0; i<invalidCredentials.Count; i++)
				if(invalidCredentials[i].Method == cred.Method && invalidCredentials[i].Id == cred.Id)
				{
					invalidCredentials[i] = cred;
					return;
				}
			invalidCredentials.Add(cred);
		}


		public void AddRemoveqCredential(Credential cred)
		{
			if(removeqCredentials == null)
				removeqCredentials = new List<Credential>();
			for(var i=0; i<removeqCredentials.Count; i++)
				if(removeqCredentials[i].Method == cred.Method && removeqCredentials[i].Id == cred.Id)
				{
					removeqCredentials[i] = cred;
					return;
				}
			removeqCredentials.Add(cred);
		}


		/// <summary>
		/// Entries added here are removed again once AddEffectiveCredential appends a credential
		/// with the same Method and Id.
		/// </summary>
		public void AddAddqCredential(Credential cred)
		{
			if(addqCredentials == null)
				addqCredentials = new List<Credential>();
			for(var i=0; i<addqCredentials.Count; i++)
				if(addqCredentials[i].Method == cred.Method && addqCredentials[i].Id == cred.Id)
				{
					addqCredentials[i] = cred;
					return;
				}
			addqCredentials.Add(cred);
		}


		/// <summary>
		/// Creates the map and the per-account list on demand; repeating the same account and
		/// method adds nothing.
		/// </summary>
		public void AddMvqAuthMethod(WebAccount player, AuthMethod method)
		{
			if(mvqAuthMethods == null)
				mvqAuthMethods = new Dictionary<WebAccount, List<AuthMethod>>();
			if(!mvqAuthMethods.ContainsKey(player))
				mvqAuthMethods[player] = new List<AuthMethod>();
			if(!mvqAuthMethods[player].Contains(method))
				mvqAuthMethods[player].Add(method);
		}


		public bool HasEffectiveCredentials()
		{
			return effectiveCredentials != null && effectiveCredentials.Count > 0;
		}


		/// <summary>
		/// Each section appears only when its collection is non-null; for mvqAuthMethods only the
		/// count is printed.
		/// </summary>
		public override string ToString()
		{
			return "[WebPlayer: " + base.ToString() +
				(FacebookFriends == null ? String.Empty : " FacebookFriendIds=" + Strings.JoinDict(",", FacebookFriends)) +
				(GameCenterFriends == null ? String.Empty : " GameCenterFriendIds=" + Strings.JoinDict(",", GameCenterFriends)) +
				(effectiveCredentials == null ? String.Empty : " effectiveCredentials=" + Strings.Join(",", effectiveCredentials)) +
				(removeqCredentials == null ? String.Empty : " removeqCredentials=" + Strings.Join(",", removeqCredentials)) +
				(addqCredentials == null ? String.Empty : " addqCredentials=" + Strings.Join(",", addqCredentials)) +
				(mvqAuthMethods == null ? String.Empty : " mvqAuthmethods.Count=" + mvqAuthMethods.Count) +
				"]";
		}
	}



	/// <summary>
	/// Each factory method only constructs a request object from its arguments and returns it; none
	/// of them checks the configuration first.
	/// </summary>
	public class WebAccounts : Singleton<WebAccounts>
	{
		public string serverEndPoint = "https://services.accounts.example/accounts.php";
		public string devServerEndPoint = "https://dev.services.accounts.example/accounts.php";
			
		public delegate void AccountRequestCallback(AccountRequest request);



		public string appKey = String.Empty;
		public string appId = String.Empty;
		public string appVersion;
		public string osInfo;


		/// <summary>
		/// Exposes serverEndPoint only.
		/// </summary>
		public string ServerEndPoint {get {return serverEndPoint;}}


		/// <summary>
		/// Unity calls Start once before the component's first frame update; here the configuration
		/// result is only logged.
		/// </summary>
		void Start()
		{
			this.CheckConfiguration();
		}


		/// <summary>
		/// Checks all four settings and logs each missing one instead of stopping at the first.
		/// Returns false if any of them is empty.
		/// </summary>
		private bool CheckConfiguration()
		{
			var success = true;
			if(string.IsNullOrEmpty(appKey))
			{
				Debug.LogError("WebAccounts::CheckConfiguration - App Key not set! API won't work.");
				success = false;
			}
			if(string.IsNullOrEmpty(appId))
			{
				Debug.LogError("WebAccounts::CheckConfiguration - App Id not set! API won't work.");
				success = false;
			}
			if(string.IsNullOrEmpty(appVersion))
			{
				Debug.LogError("WebAccounts::CheckConfiguration - App Version not set! API won't work.");
				success = false;
			}
			if(string.IsNullOrEmpty(ServerEndPoint))
			{
				Debug.LogError("WebAccounts::CheckConfiguration - ServerEndpoint not set! API won't work.");
				success = false;
			}

			return success;
		}



		public AccountCreateRequest CreateAccount(AccountCore localAccount, Credential cred, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new AccountCreateRequest(localAccount, cred, callback, localObjref);
		}


        public LoginRequest Login(AccountCore localAccount, Credential cred, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new LoginRequest(localAccount, cred, callback, localObjref);
		}


		public AccountUpdateRequest UpdateAccount(AccountCore localAccount, Session session, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new AccountUpdateRequest(localAccount, session, callback, localObjref);
		}


		public CredentialAddRequest AddCredential(AccountCore localAccount, Session session, Credential cred, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new CredentialAddRequest(localAccount, session, cred, callback, localObjref);
		}


		public CredentialRemoveRequest RemoveCredential(AccountCore localAccount, Session session, Credential cred, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new CredentialRemoveRequest(localAccount, session, cred, callback, localObjref);
		}


		public CredentialsManageRequest ManageCredentials(AccountCore localAccount, Session session, List<Credential> remove, List<Credential> add, Dictionary<Session, List<AuthMethod>> move, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new CredentialsManageRequest(localAccount, session, remove, add, move, callback, localObjref);
		}


		public PasswordResetRequest RequestPasswordReset(string email, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new PasswordResetRequest(email, callback, localObjref);
		}


		/// <summary>
		/// The filters are passed to the request constructor before the session.
		/// </summary>
		public AccountsFetchRequest FetchAccounts(Session session, List<WebPlayerFilter> filters, bool fetchData, AccountRequestCallback callback = null, object localObjref = null)
		{
			return new AccountsFetchRequest(filters, session, fetchData, callback, localObjref);
		}
		
		
		public ServerTimeRequest GetServerTime(AccountRequestCallback callback = null, object localObjref = null)
		{
			return new ServerTimeRequest(callback, localObjref);
		}
	}



	/// <summary>
	/// CreatedAt is local time at construction. ActiveSession compares ValidTo with local
	/// DateTime.Now.
	/// </summary>
	public class Session
	{
		public Session(string accountId, string sessionId, DateTime validTo)
		{
			AccountId = accountId;
			SessionId = sessionId;
			CreatedAt = DateTime.Now;
			ValidTo = validTo;
		}

		public string AccountId { get; private set; }

		public string SessionId { get; private set; }

		public DateTime CreatedAt { get; private set; }

		public DateTime ValidTo { get; private set; }


		public override string ToString()
		{
			return "[Session AccountId=" + AccountId + " SessionId=" + SessionId +
				   " CreatedAt=" + CreatedAt + " ValidTo=" + ValidTo + "]";
		}
	}





	/// <summary>
	/// Subclasses own the WWW request, set Result and ServerError through ParseResponseObject, and
	/// implement Retry.
	/// </summary>
	public abstract class WebApiRequest
	{
		public enum RequestResult
		{
			Undetermined,
			Ok,
			AccountConflict,
			ServerError,
			ClientError,
			InvalidResponse,
			RequestError
		};

        /// <summary>
        /// Values come from the numeric "Error" field of a response; None (0) is the default when
        /// no error was read.
        /// </summary>
        public enum ServerErrorCode
        {
            None = 0,

            ObsoleteGameVersion = 100,

            PlayerBanned = 200,
            ClientAddressBanned = 201,

            ReservedCredential = 300,

            InvalidCredentials = 400,
            UnverifiedAuthentication = 401,

            ConcurrentChange = 500,
            TargetNotFound = 600,

			AccessDenied = 700,
        };

		protected WWW WWWRequest { get; set; }
		

		public RequestResult Result
		{
			get { return result; }
			protected set { result = value; }
		}
		

		public ServerErrorCode ServerError
		{
			get { return serverError; }
			protected set { serverError = value; }
		}
		
		
		/// <summary>
		/// Takes the first run of digits in the WWW error text, so "404 Not Found" gives 404. Null
		/// comes back when there is no request, the error is empty or the text has no digits.
		/// </summary>
		public int? HttpError
		{
			get
			{
				if(WWWRequest == null || string.IsNullOrEmpty(WWWRequest.error))
					return null;
				var errCode = System.Text.RegularExpressions.Regex.Match(WWWRequest.error, @"\d+");
				if(errCode.Success)
					return int.Parse(errCode.Value);
				return null;
			}
		}
		
		
		public string RequestErrorMessage
		{
			get
			{
				if(WWWRequest == null)
					return null;
				return WWWRequest.error;
			}
		}
		
		
		public int RetryCount 
		{
			get; protected set;
		}
		
		
		/// <summary>
		/// Puts Result back to Undetermined and drops the request and error code before a retry;
		/// RetryCount is not touched.
		/// </summary>
		protected void ResetRequest()
		{
			Result = RequestResult.Undetermined;
			ServerError = ServerErrorCode.None;
			WWWRequest = null;
		}
		
		
		/// <summary>
		/// WWWRequest must be set. Checks run in order: a transport error gives RequestError, a
		/// body that is not a JSON object gives InvalidResponse, and an "Error" key gives
		/// ServerError. On success Result is not changed here.
		/// </summary>
		protected bool ParseResponseObject(out Dictionary<string,object> responseObject)
		{
			responseObject = null;
			if(!string.IsNullOrEmpty(WWWRequest.error))
			{
				Result = RequestResult.RequestError;
				return false;
			}
			string response = WWWRequest.text;
			responseObject = MiniJSON.Json.Deserialize(response) as Dictionary<string,object>;
			if(responseObject == null)
			{
				Debug.LogError("WebApiRequest::ParseResponseObject - MiniJSON could not parse Dictionary<string,object> from response '" + response + "'");
				Result = RequestResult.InvalidResponse;
				return false;
			}
			if(responseObject.ContainsKey("Error"))
			{
				// MiniJSON returns integers as long, hence the unboxing through long. For example,
				// {"Error":400} becomes InvalidCredentials, and a number outside the enum is kept
				// as a raw value.
				ServerError = (ServerErrorCode)(long)responseObject["Error"];
				Result = RequestResult.ServerError;
				return false;
			}
			return true;
		}
		
		
		/// <summary>
		/// On a parse failure the player's ServerUpdateTime is left unchanged and false is
		/// returned.
		/// </summary>
		protected bool ParseServerUpdateTime(string timeStr, AccountCore localPlayer)
		{
			var time = Times.ParseUTCDateTime(timeStr);
			if(time == null)
			{
				Debug.LogError("WebApiRequest::ParseServerUpdateTime - could not parse DateTime from time string '" + timeStr + "'.");
				return false;
			}
			localPlayer.ServerUpdateTime = time;
			return true;
		}
		
		
		public abstract void Retry();


		RequestResult result = RequestResult.Undetermined;
		ServerErrorCode serverError;
	}




	/// <summary>
	/// Pairs a data key with the filter to apply to it.
	/// </summary>
	public class DataConstraint
	{
		public string dataKey;
		public DataFilter filter;


		public DataConstraint(string dataKey, DataFilter filter)
		{
			this.dataKey = dataKey;
			this.filter = filter;
		}
	}



	/// <summary>
	/// The protected constructor allows only subclasses such as LikeFilter and EqualsFilter to be
	/// created.
	/// </summary>
	public abstract class DataFilter
	{
		protected DataFilter()
		{}
	}


	public class LikeFilter : DataFilter
	{
		public LikeFilter(string match)
		{
			this.Match = match;
		}


		public string Match { get; private set; }
	}


	public class EqualsFilter : DataFilter
	{
		public EqualsFilter(object value)
		{
			this.Value = value;
		}


		public object Value { get; private set; }
	}



	/// <summary>
	/// This class represents objects managed under the Web Accounts API. Any public or private data
	/// you read from the <Data> section of a PlayerRecord is stored in the PubData and PrivData fields.
	/// Whenever you change the individual values, call the PubDataSet/Del and PrivSet/Del methods. Only then
	/// will these changes be seen as valid when you send the object to the server (WAC automatically will
	/// determine what exactly has changed on the server since its last time).
	/// </summary>
	public class WebObject
	{
		#region fields
		/// <summary>
		/// Both data dictionaries stay null until the first non-null value is set.
		/// </summary>
		public Dictionary<string,object> pubData;
		public Dictionary<string,object> privData;
		public List<string> manageACL;
		public List<string> writeACL;
		public List<string> readACL;
		/// <summary>
		/// Snapshot used by LocalChanges and HasLocalChanges as the baseline.
		/// </summary>
		public WebObject lastSyncState;
		#endregion


		public WebObject()
		{}
		
		
		public WebObject(string publicId, string objectType, DateTime? validTo = null)
		{
			PublicId = publicId;
			ObjectType = objectType;
			ValidTo = validTo;
		}

		
		public WebObject(WebObject o)
		{
			SetState(o);
		}
		



		#region properties
		public string PublicId { get; set; }
		public string ObjectType { get; set; }
		public DateTime? ValidTo { get; set; }
		public DateTime? ServerUpdateTime { get; set; }
		#endregion


		#region Public Methods


		/// <summary>
		/// Dictionaries and ACLs get new containers holding the same values, while lastSyncState is
		/// copied recursively through the copy constructor. A null field in the source stays null.
		/// </summary>
		public void SetState(WebObject o)
		{
			PublicId = o.PublicId;
			ObjectType = o.ObjectType;
			ValidTo = o.ValidTo;
			if(o.pubData == null)
				pubData = null;
			else
				pubData = new Dictionary<string, object>(o.pubData);
			if(o.privData == null)
				privData = null;
			else
				privData = new Dictionary<string, object>(o.privData);
			ServerUpdateTime = o.ServerUpdateTime;
			if(o.lastSyncState == null)
				lastSyncState = null;
			else
				lastSyncState = new WebObject(o.lastSyncState);
			if(o.readACL == null)
				readACL = null;
			else
				readACL = new List<string>(o.readACL);				
			if(o.writeACL == null)
				writeACL = null;
			else
				writeACL = new List<string>(o.writeACL);				
			if(o.manageACL == null)
				manageACL = null;
			else
				manageACL = new List<string>(o.manageACL);				
		}


		/// <summary>
		/// Checks if validTo is set and in the past.
		/// </summary>
		/// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
		public bool IsValid()
		{
			// Returns true when ValidTo is unset or local now has not passed it.
			return (!ValidTo.HasValue || DateTime.Now <= ValidTo.Value);
		}


		/// <summary>
		/// Returns null rather than an empty change set, so callers can test for null.
		/// </summary>
		public WebObjectChanges ChangesTo(WebObject o)
		{
			var changes = new WebObjectChanges(this, o);
			if(changes.IsEmpty())
				return null;
			return changes;
		} 


		/// <summary>
		/// Changes are computed from the last synced state toward the current state.
		/// </summary>
		public WebObjectChanges LocalChanges()
		{
			if(lastSyncState == null)
			{
				Debug.LogError("WebObject::LocalChanges - lastSyncState is null, can't determine local changes.");
				return null;
			}
			return lastSyncState.ChangesTo(this);
		}

		 
		public bool HasLocalChanges()
		{
			if(lastSyncState == null)
			{
				Debug.LogError("WebObject::HasLocalChanges - lastSyncState is null, can't determine if we have local changes or not. Returning true.");
				// With no snapshot the state is unknown, so this reports true.
				return true;
			}
			return lastSyncState.ChangesTo(this) != null;
		}


		/// <summary>
		/// Overwrites every field, including lastSyncState, with the server object's values.
		/// </summary>
		public void ApplyServerState(WebObject stateInServer)
		{
			SetState(stateInServer);
		}


		/// <summary>
		/// The base class never merges and returns false; subclasses may override it.
		/// </summary>
		public virtual bool CombineServerState(WebObject stateInServer)
		{
			return false;
		}


		public object PubDataGet(string key)
		{return Collections.GetObject(pubData,key);}


		public object PrivDataGet(string key)
		{return Collections.GetObject(privData,key);}


		public string PubDataGetString(string key)
		{return Collections.GetString(pubData,key);}


		public string PrivDataGetString(string key)
		{return Collections.GetString(privData,key);}


		public float? PubDataGetFloat(string key)
		{return Collections.GetFloat(pubData, key);}


		public float? PrivDataGetFloat(string key)
		{return Collections.GetFloat(privData, key);}


		public int? PubDataGetInt(string key)
		{return Collections.GetInt(pubData, key);}


		public int? PrivDataGetInt(string key)
		{return Collections.GetInt(privData, key);}


		public bool? PubDataGetBool(string key)
		{return Collections.GetBool(pubData, key);}


		public bool? PrivDataGetBool(string key)
		{return Collections.GetBool(privData, key);}


		public T[] PubDataGetArray<T>(string key)
		{return Collections.GetArray<T>(pubData, key);}


		public T[] PrivDataGetArray<T>(string key)
		{return Collections.GetArray<T>(privData, key);}
		
		
		/// <summary>
		/// A null value on a null dictionary does nothing, and a null for an existing key removes
		/// it. A null for a key that is absent is stored as an explicit null entry.
		/// </summary>
		public void PubDataSet(string key, object value)
		{
			if(pubData == null)
			{
				if(value == null)
					return;
				pubData = new Dictionary<string, object>();
			}
			if(value == null && pubData.ContainsKey(key))
				pubData.Remove(key);
			else
				pubData[key] = value;
		}
		

		/// <summary>
		/// Same rules as PubDataSet, applied to privData.
		/// </summary>
		public void PrivDataSet(string key, object value)
		{
			if(privData == null)
			{
				if(value == null)
					return;
				privData = new Dictionary<string,object>();
			}
			if(value == null && privData.ContainsKey(key))
				privData.Remove(key);
			else
				privData[key] = value;
		}


		/// <summary>
		/// Deleting is setting null, so the PubDataSet rules apply, including the no-op on a null
		/// dictionary.
		/// </summary>
		public void PubDataDel(string key)
		{PubDataSet(key, null);}
		

		public void PrivDataDel(string key)
		{PrivDataSet(key, null);}


		public bool ReadACLAdd(string playerId)
		{
			return ACLAdd(ref readACL, playerId);
		}


		public bool ReadACLRemove(string playerId)
		{
			return ACLRemove(this.readACL, playerId);
		}


		public bool WriteACLAdd(string playerId)
		{
			return ACLAdd(ref this.writeACL, playerId);
		}


		public bool WriteACLRemove(string playerId)
		{
			return ACLRemove(this.writeACL, playerId);
		}


		public bool ManageACLAdd(string playerId)
		{
			return ACLAdd(ref this.manageACL, playerId);
		}


		public bool ManageACLRemove(string playerId)
		{
			return ACLRemove(this.manageACL, playerId);
		}


		/// <summary>
		/// Passed by ref so that a list created on demand is stored in the field. A duplicate id
		/// returns false.
		/// </summary>
		private bool ACLAdd(ref List<string> acl, string playerId)
		{
			if(acl == null)
				acl = new List<string>();
			if(acl.Contains(playerId))
				return false;
			acl.Add(playerId);
			return true;
		}


		/// <summary>
		/// Needs no ref because it never creates a list; returns false when the list is null or the
		/// id is absent.
		/// </summary>
		private bool ACLRemove(List<string> acl, string playerId)
		{
			if(acl == null)
				return false;
			return acl.Remove(playerId);
		}


		/// <summary>
		/// ACL sections appear only when their lists are non-null, and the data dictionaries are
		/// not printed.
		/// </summary>
		public override string ToString()
		{
			return "[WebObject:" +
				"PublicId=" + PublicId +
				(!ServerUpdateTime.HasValue ? string.Empty : " ServerUpdateTime=" + ServerUpdateTime) +
				(readACL == null ? string.Empty : " readACL=" + Strings.Join(",", readACL)) +
				(writeACL == null ? string.Empty : " writeACL=" + Strings.Join(",", writeACL)) +
				(manageACL == null ? string.Empty : " manageACL=" + Strings.Join(",", manageACL)) +
				"]";
		}
			#endregion
		}
}
