using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GCManager : Singleton<GCManager>
{
    public LoginStatus LoginStatus { get; private set; }

    public DataFetchStatus BasicInfoFetchStatus { get; private set; }
    public WebAccount Player { get; private set; }

    public string UserId { get; private set; }
    public string UserName { get; private set; }

    public List<string> FriendIds { get; private set; }
    public int LoginRetryCount { get; private set; }

    float timescaleBeforeSuspend;

    string alltimeKillsLeaderboardId = "fenvizo.alltimekills";
    int scoreLieutenant = 500;
    int scoreCaptain = 2500;
    int scoreMajor = 10000;
    int scoreColonel = 25000;
    int scoreGeneral = 100000;
    string achievementIdLieutenant = "fenvizo.lieutenant";
    string achievementIdCaptain = "fenvizo.captain";
    string achievementIdMajor = "fenvizo.major";
    string achievementIdColonel = "fenvizo.colonel";
    string achievementIdGeneral = "fenvizo.general";

    public void RegisterCallbacks()
    {
        Dir.am.CredAddedCallbacks += OnSomeCredAdded;
    }

    void OnSomeCredAdded(WebAccount account, Credential cred)
    {
        // If this is not us, or this is not GameCenter credential, bail out.
        if (account != Player || cred.Method != AuthMethod.GameCenter)
        {
            return;
		}

        UpdatePlayerBasicInfo(account);
    }

    public void UpdatePlayerBasicInfo(WebAccount account)
    {
        // If the basic info fetch hasn't yet been done, bail out.
        if (BasicInfoFetchStatus != DataFetchStatus.Fetched)
        {
            return;
        }

        account.gcName = UserName;

        UpdateFriends(account);
    }

    void UpdateFriends(WebAccount account)
    {
        if (FriendIds == null || FriendIds.Count == 0)
        {
#if UNITY_EDITOR
            Debug.LogError("GCManager::UpdatePlayerBasicInfo - we don't have friend list defined!");
#endif
            account.GameCenterFriends = null;
            return;
        }

        // Do not update the whole friend list if there exists one that was downloaded not more than three days ago.
		if (!account.GCFriendsRefreshTime.HasValue || 
            (DateTime.Now - account.GCFriendsRefreshTime.Value).TotalDays > 3.0)
        {
		    account.RefreshGameCenterFriends();
		}

        // Set friends list to those in the synced friendlist, but also preserve friend profiles we already have.
		Dictionary<string, object> newGameCenterFriends = new Dictionary<string, object>();
        foreach(string gcId in FriendIds)
        {
            if (account.GameCenterFriends != null && account.GameCenterFriends.ContainsKey(gcId))
            {
                newGameCenterFriends[gcId] = account.GameCenterFriends[gcId];
            }
            else
            {
                newGameCenterFriends[gcId] = null;
            }
        }
        account.GameCenterFriends = newGameCenterFriends;
    }

    public void Login(WebAccount account, bool isRetry = false)
    {
		if (!isRetry)
		{
			if (LoginStatus == LoginStatus.LoggingIn || LoginStatus == LoginStatus.Initializing)
			{
#if UNITY_EDITOR
				Debug.LogWarning("GCManager::Login called while we are already executing login, ignoring call.");
#endif
				return;
			}
		}


        if (account == null)
        {
            Debug.LogError("GCManager::Login - tried to login with null player! Returning.");
            return;
        }

        // Increase the loginretrycount if this is a retry, otherwise reset it back to zero.
        if (isRetry)
        {
            LoginRetryCount++;
        }
        else
        {
            LoginRetryCount = 0;
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GCManager:Login:GooglePlayGames", Time.realtimeSinceStartup);
	    
	    Player = account;
	    LoginStatus = LoginStatus.Initializing;
	    Social.localUser.Authenticate(InitCallback);
    }

    void InitCallback(bool authenticated)
    {
        if (!authenticated)
        {
            Debug.LogError("GCManager::InitCallback - did not get authentication.");
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GCManager:LoginFailed");
			LoginStatus = LoginStatus.LoginFailed;
            return;
        }

        UserId = Social.localUser.id;
        UserName = Social.localUser.userName;

        LoginStatus = LoginStatus.LoggedIn;

	    Dir.am.OnSocialLogin(Player, AuthMethod.GameCenter, UserId, null); 

        GetBasicInfo();
    }

    IEnumerator RetryLoginRoutine()
    {
        yield return new WaitForSeconds(0.33f);
        Login(Player, true);
    }

    public void Logout()
    {
        LoginStatus = LoginStatus.None;
    }

    void GetBasicInfo()
    {
        if (BasicInfoFetchStatus == DataFetchStatus.Fetching)
        {
            return;
        }

        FriendIds = null;
        BasicInfoFetchStatus = DataFetchStatus.Fetching;
        Social.Active.LoadFriends(Social.localUser, FetchFriendsCallback);
    }

    void FetchFriendsCallback(bool success)
    {
        if (success)
        {
            FriendIds = new List<string>();
            foreach (IUserProfile profile in Social.localUser.friends)
            {
                FriendIds.Add(profile.id);
            }
            BasicInfoFetchStatus = DataFetchStatus.Fetched;

            // If we have GameCenter linked to the account already, update the player without the need for cred to be added.
            if (Player.EffectiveGCCredential != null && Player.EffectiveGCCredential.Id == UserId)
            {
                UpdatePlayerBasicInfo(Player);
            }
        }
        else
        {
            Debug.LogError("GCManager::FetchFriendsCallback - loading friends failed.");
            BasicInfoFetchStatus = DataFetchStatus.Failed;
        }
    }

    public bool IsLoggedIn()
    {
        if (LoginStatus == LoginStatus.LoggedIn)
        {
            return true;
        }
        return false;
    }
    
    public void ShowSocialAchievements()
    {
        Social.ShowAchievementsUI();
    }

    public void ShowSocialLeaderboards()
    {
        Social.ShowLeaderboardUI();
    }

    public void SendSocialAchievements()
    {
        OurPlayerInfo p = Dir.Player;
        if (p.gcId != UserId)
        {
            Debug.LogError("GCManager::SendSocialAchievements - our user id " + UserId + " does not match gcId in player " + p + ", not sending achievements.");
            return;
        }

		float? alltimeBestScore = Dir.hsm.AlltimeTeamKillsTop.GetBestScore(p.PublicId);
		if (!alltimeBestScore.HasValue)
        {
			return;
		}
		int kills = (int)alltimeBestScore.Value;

        if (kills >= scoreLieutenant)
        {
            SendAchievement(achievementIdLieutenant);
        }
        if (kills >= scoreCaptain)
        {
            SendAchievement(achievementIdCaptain);
        }
        if (kills >= scoreMajor)
        {
            SendAchievement(achievementIdMajor);
        }
        if (kills >= scoreColonel)
        {
            SendAchievement(achievementIdColonel);
        }
        if (kills >= scoreGeneral)
        {
            SendAchievement(achievementIdGeneral);
        }

        Social.ReportScore(kills, alltimeKillsLeaderboardId, (bool success) => { });
    }

    void SendAchievement(string achievementId)
    {
        if (!string.IsNullOrEmpty(achievementId))
        {
		    Social.ReportProgress(achievementId, 100.0, delegate(bool success) { });
        }
        else
        {
            Debug.LogError("GCManager::SendAchievement - tried to send empty achievement!");
        }
    }
}
