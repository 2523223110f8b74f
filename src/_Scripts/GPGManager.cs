using System.Collections;
using System.Collections.Generic;
using GooglePlayGames;
using ElriNex;

#if UNITY_ANDROID

using UnityEngine;

public class GPGManager : Singleton<GPGManager>
{
    public LoginStatus LoginStatus { get; private set; }

    public DataFetchStatus BasicInfoFetchStatus { get; private set; }
    public WebAccount Account { get; private set; }

    public string UserId { get; private set; }
    public string UserName { get; private set; }

    public List<string> FriendIds { get; private set; }
    public int LoginRetryCount { get; private set; }

    float timescaleBeforeSuspend;

    string alltimeKillsLeaderboardId = "CgkIh_COyYMbEAIQAg";
    int scoreLieutenant = 500;
    int scoreCaptain = 2500;
    int scoreMajor = 10000;
    int scoreColonel = 25000;
    int scoreGeneral = 100000;
    string achievementIdLieutenant = "CgkIh_COyYMbEAIQAw";
    string achievementIdCaptain = "CgkIh_COyYMbEAIQBA";
    string achievementIdMajor = "CgkIh_COyYMbEAIQBQ";
    string achievementIdColonel = "CgkIh_COyYMbEAIQBg";
    string achievementIdGeneral = "CgkIh_COyYMbEAIQBw";

    public void RegisterCallbacks()
    {
        Dir.am.CredAddedCallbacks += OnSomeCredAdded;
    }

    void OnSomeCredAdded(WebAccount account, Credential cred)
    {
        // If this is not us, or this is not Google Play Games credential, bail out.
        if (account != Account || cred.Method != AuthMethod.GooglePlayGames)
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

        account.gpgName = UserName;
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

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GPGManager:Login:GooglePlayGames", Time.realtimeSinceStartup);
	    
        PlayGamesPlatform.Activate();
	    
	    Account = account;
	    LoginStatus = LoginStatus.Initializing;
	    Social.localUser.Authenticate(InitCallback);
    }

    void InitCallback(bool authenticated)
    {
        if (!authenticated)
        {
            Debug.LogError("GPGManager::InitCallback - did not get authentication.");
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GPGManager:LoginFailed");
			LoginStatus = LoginStatus.LoginFailed;
            return;
        }

        UserId = Social.localUser.id;
        UserName = Strings.TrimName(Social.localUser.userName);
        LoginStatus = LoginStatus.LoggedIn;
        BasicInfoFetchStatus = DataFetchStatus.Fetched;

	    Dir.am.OnSocialLogin(Account, AuthMethod.GooglePlayGames, UserId, null); 
    }

    IEnumerator RetryLoginRoutine()
    {
        yield return new WaitForSeconds(0.33f);
        Login(Account, true);
    }

    public void Logout()
    {
        ((PlayGamesPlatform)Social.Active).SignOut();
		LoginStatus = LoginStatus.None;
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
        if (p.gpgId != UserId)
        {
            Debug.LogError("GPGManager::SendSocialAchievements - our user id " + UserId + " does not match gpgId in player " + p + ", not sending achievements.");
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
            Debug.LogError("GPGManager::SendAchievement - tried to send empty achievement!");
        }
    }
}
#endif
