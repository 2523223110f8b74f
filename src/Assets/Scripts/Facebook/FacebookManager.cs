using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;
using ElriNex;

/// <summary>
/// Class for handling Facebook integration and operations.
/// </summary>
public class FacebookManager : ElriNex.Singleton<FacebookManager>
{
	/// <summary>
	/// Internal: timescale before suspending the game due to FB dialog becoming active.
	/// </summary>
	float timescaleBeforeSuspend = 0f; 

	/// <summary>
	/// Gets a value indicating whether login status of Facebook connection.
	/// </summary>
	/// <value><c>true</c> if logged in; otherwise, <c>false</c>.</value>
	public LoginStatus LoginStatus { get; private set; }

	/// <summary>
	/// Gets a value indicating whether basic info fetch status (name and friends list, FB equivalent of given name
	/// and family name).
	/// </summary>
	/// <value><c>true</c> if basic info fetched; otherwise, <c>false</c>.</value>
	public DataFetchStatus BasicInfoFetchStatus { get; private set; }

	/// <summary>
	/// Gets the player.
	/// </summary>
	/// <value>The player.</value>
	public WebAccount Player { get; private set; }

	/// <summary>
	/// Gets the user identifier.
	/// </summary>
	/// <value>The user identifier.</value>
	public string UserId { get; private set; }

	/// <summary>
	/// Gets the name of the user.
	/// </summary>
	/// <value>The name of the user.</value>
	public string UserName { get; private set; }

	/// <summary>
	/// Gets the friend identifiers.
	/// </summary>
	/// <value>The friend identifiers.</value>
	public List<string> FriendIds { get; private set; }

	/// <summary>
	/// Gets the login retry count.
	/// </summary>
	/// <value>The login retry count.</value>
	public int LoginRetryCount { get; private set; }

	/// <summary>
	/// Register needed callbacks
	/// </summary>
	public void RegisterCallbacks()
	{
		// Each call adds another subscription, so calling this twice runs OnSomeCredAdded twice
		// per event.
		Dir.am.CredAddedCallbacks += OnSomeCredAdded;
	}
	#region Account client management
	/// <summary>
	/// Called when some cred added.
	/// 
	/// Used to fill in account for given social account if needed.
	/// </summary>
	/// <param name="account">Player with which the credential was associated.</param>
	/// <param name="cred">The Credential.</param>
	private void OnSomeCredAdded(WebAccount account, Credential cred)
	{
		// Only Facebook credentials added to the current Player are handled.
		if (account != Player || cred.Method != AuthMethod.Facebook)
		{
			return;
		}
		UpdatePlayerBasicInfo(account);
	}
	#endregion

	#region Login Logic
	/// <summary>
	/// Updates the player basic info.
	/// </summary>
	/// <param name="player">Player.</param>
	public void UpdatePlayerBasicInfo(WebAccount player)
	{
		// Returns early until the basic info fetch completes. FetchBasicInfoCallback calls this
		// again once it has.
		if (BasicInfoFetchStatus != DataFetchStatus.Fetched)
		{
			return;
		}
		// Set name
		player.fbName = UserName;
		// Update friends list
		UpdateFriends(player);
	}

	/// <summary>
	/// Updates the friends list.
	/// The friend data is kept for all current friends of given account. Others are erased from store.
	/// </summary>
	/// <param name="account">Account for which the friends are updated.</param>
	public void UpdateFriends(WebAccount account)
	{
		// If we don't have friends defined, just set to null
		if (FriendIds == null || FriendIds.Count == 0)
		{
			// Stored friends become null, not an empty dictionary.
			account.FacebookFriends = null;
			return;
		}
		// If data has not refreshed, refresh it
		if (account.FBFriendsRefreshTime == null || (DateTime.Now - account.FBFriendsRefreshTime.Value).TotalDays > 3.0)
		{
			// Refreshes when never refreshed or when the last refresh is older than three days.
			account.RefreshFacebookFriends();
		}
		
		// Copy stale data into new friend dictionary
		var newFriends = new Dictionary<string, object>();
		// Ids no longer in FriendIds are dropped, and new ids get null until data arrives.
		foreach (var friendId in FriendIds)
		{
			if (account.FacebookFriends != null && account.FacebookFriends.ContainsKey(friendId))
			{
				newFriends[friendId] = account.FacebookFriends[friendId];
			}
			else
			{
				newFriends[friendId] = null;
			}
		}
		account.FacebookFriends = newFriends;
	}
	
	/// <summary>
	/// Logins to Facebook.
	/// </summary>
	public void Login(WebAccount account, bool isRetry = false)
	{
		// Fresh calls are ignored while an init or login is under way. Retries skip this check
		// because they start in that state.
		if (! isRetry)
		{
			if (LoginStatus == LoginStatus.LoggingIn || LoginStatus == LoginStatus.Initializing)
			{
				return;
			}
		}
		if (account == null)
		{
			Debug.LogError("FacebookManager::Login - tried to login with null player! Returning.");
		}
		// The counter resets on every fresh login and grows by one per retry.
		if (isRetry)
		{
			LoginRetryCount++;
		}
		else
		{
			LoginRetryCount = 0;
		}
		Player = account;
		
		LoginStatus = LoginStatus.Initializing;
		// If the SDK is already initialized, InitCallback runs at once on this call stack.
		if (FB.IsInitialized)
		{
			InitCallback();
		}
		else
		{
			FB.Init(this.InitCallback, OnHideUnity);
		}
	}
	
	/// <summary>
	/// Init Facebook SDK callback.
	/// </summary>
	private void InitCallback()
	{
		if (FB.IsInitialized)
		{
			FB.ActivateApp();
		}
		else
		{
			// A fresh attempt plus three retries spaced 0.33 s apart gives four init tries before
			// giving up.
			if (LoginRetryCount >= 3)
			{
				LoginStatus = LoginStatus.LoginFailed;
				Debug.LogError("FacebookManager::InitCallback - Facebook SDK initialization failed after " + LoginRetryCount 
							 	+ " retries. Setting login status to failed and giving up.");
			}
			else
			{
				StartCoroutine(RetryLoginRoutine());
			}
			return;
		}
		LoginStatus = LoginStatus.LoggingIn;
		if (!FB.IsLoggedIn)
		{
			List<string> permissions = new List<string>() { "public_profile", "user_friends" };
			FB.LogInWithReadPermissions(permissions, this.LoginCallback);
		}
		else
		{
			// Already logged in: a null result skips the failure check below.
			LoginCallback(null);
		}
	}

	/// <summary>
	/// Routine which retries facebook login.
	/// </summary>
	/// <returns>Unity coroutine enumerator</returns>
	System.Collections.IEnumerator RetryLoginRoutine()
	{
		yield return new WaitForSeconds(0.33f);
		Login(Player, true);
	}

	/// <summary>
	/// Login callback
	/// </summary>
	/// <param name="result">Result.</param>
	private void LoginCallback(ILoginResult result)
	{
		// Parse login result
		if (result != null && (result.AccessToken == null || string.IsNullOrEmpty(result.AccessToken.UserId)))
		{
			LoginStatus = LoginStatus.LoginFailed;
			return;
		}
		
		LoginStatus = LoginStatus.LoggedIn;
		// Read from the current token rather than from result, so the null-result path works too.
		UserId = AccessToken.CurrentAccessToken.UserId;

		// Add Facebook authorization to account
		Dir.am.OnSocialLogin(Player, AuthMethod.Facebook, UserId, null);
		
		// Now fetch user permissions which are available
		FB.API("/me/permissions", Facebook.Unity.HttpMethod.GET, permResult => 
		 {
		});
		

		GetBasicInfo();
	}

	/// <summary>
	/// Logout.
	/// </summary>
	public void Logout()
	{
		FB.LogOut();
		LoginStatus = LoginStatus.None;
	}
	#endregion
	
	#region Data retrieval
	/// <summary>
	/// Gets the basic info.
	/// </summary>
	private void GetBasicInfo()
	{
		// If we are already fetching, why do it again?
		if (BasicInfoFetchStatus == DataFetchStatus.Fetching)
		{
			return;
		}
		
		// Cleared first so that a failed fetch leaves no earlier name or friend list behind.
		FriendIds = null;
		UserName = null;
		BasicInfoFetchStatus = DataFetchStatus.Fetching; 
		// Get basic info for currently logged in user
		FB.API("/me?fields=id,name,location,hometown,friends.limit(2000).fields(id)", HttpMethod.GET, this.FetchBasicInfoCallback);
	}

	/// <summary>
	/// Fetches the basic info callback.
	/// </summary>
	/// <param name="result">Result.</param>
	private void FetchBasicInfoCallback(IGraphResult result)
	{
		// Is there an error?
		if (!string.IsNullOrEmpty(result.Error))
		{
			BasicInfoFetchStatus = DataFetchStatus.Failed;
			Debug.LogError("FacebookManager::FetchBasicInfoCallback - got error from Facebook: " + result.Error);
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FacebookManager::FetchFailed:" + result.Error);
			return;
		}

		// Was the operation cancelled?
		if (result.Cancelled)
        {
			BasicInfoFetchStatus = DataFetchStatus.Failed;
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FacebookManager::FetchCancelled");
            return;
        }

		// Data command dictionary
		var outputRaw = result.RawResult;
		IDictionary<string, object> output = result.ResultDictionary;

		// Valid response received?
		if (output == null)
		{
			// A response that could not be parsed counts as a failed fetch.
			BasicInfoFetchStatus = DataFetchStatus.Failed;
			Debug.LogError("FacebookManager::FetchBasicInfoCallback - response was not deserializable: " + outputRaw);
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FacebookManager:FetchFailed:InvalidResponse");
			return;
        }


        // Extract data. We should have name at minimum
        if (! output.ContainsKey("name"))
		{
			// Output result dictionary is invalid. Report error.
			BasicInfoFetchStatus = DataFetchStatus.Failed;
			Debug.LogError("FacebookManager::FetchBasicInfoCallback - INVALID RESPONSE, could not extract name from it. Response text: " + outputRaw);
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("FacebookManager:FetchFailed:InvalidResponse");
			return;
        }

		// This is the username
		UserName = Strings.TrimName((string)output["name"]);

		// Iterate on friends, if somewhere in the data design there are any.
		object res;
		// If friends is absent, FriendIds stays null and UpdateFriends will clear the account's
		// friends.
		output.TryGetValue("friends", out res);
        if (res != null)
		{
			// Expects friends to be a dictionary holding a "data" list of dictionaries. Another
			// shape throws here.
			var friendList = (List<object>)((Dictionary<string, object>)res)["data"];
			FriendIds = new List<string>();
			foreach (var friend in friendList)
			{
				var friendInfo = (Dictionary<string,object>)friend;
				if (friendInfo.ContainsKey("id"))
				{
					FriendIds.Add((string)friendInfo["id"]);
				}
			}
		}
		
		// Set before the update call, because UpdatePlayerBasicInfo returns early unless the
		// status is Fetched.
		BasicInfoFetchStatus = DataFetchStatus.Fetched;
		// Update player
		if (Player.EffectiveFBCredential != null && Player.EffectiveFBCredential.Id == UserId)
		{
			// Runs only when the player's effective Facebook credential belongs to the logged-in
			// user.
			UpdatePlayerBasicInfo(Player);
		}
	}
	#endregion

	public void InviteFBFriends()
	{
		// Invites require a completed login.
		if(LoginStatus != LoginStatus.LoggedIn)
		{
			Debug.LogError($"FacebookManager::InviteFBFriends - LoginStatus: {LoginStatus} -> abort");
			return;
		}
		
		FB.AppRequest(
			"Try Sled or Cry!"
		);
	}

	private void OnHideUnity(bool isGameShown)
	{
		// A second hide without a show in between would store 0 as the timescale to restore.
		if (!isGameShown)
		{
			// Store timescale - pause game
			timescaleBeforeSuspend = Time.timeScale;
			Time.timeScale = 0;
		}
		else
		{
			// Restore game timescale
			Time.timeScale = timescaleBeforeSuspend;
		}
	}
}
