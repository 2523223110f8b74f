/*
 * Wraps two ad sources. Interstitials go through an Android Java plugin object, created only for
 * players without purchases; rewarded videos go through Unity Ads. Showing an interstitial starts
 * a coroutine that polls the plugin for up to a second to learn whether it appeared, then updates
 * counters and timestamps and fires the shown or failed handlers. Video results arrive through a
 * callback that counts finished views and fires VideoFinishedHandlers. Each of these steps also
 * sends a GameAnalytics design event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using UnityEngine.Advertisements;

public class AdManager : Singleton<AdManager>
{
	public Action VideoFinishedHandlers;
	public Action InterstitialShownHandlers;
	public Action InterstitialShowFailedHandlers;

	private int videoAdDisplayCount;
	private float lastInterstitialShowTime;
	private int interstitialDisplayCount;
	private bool interstitialsInitialized;

	private AndroidJavaObject admobJavaObject;
	private string rewardVideoAdZoneId = "rewardedVideo";
	
	public float LastVideoFinishedTime { get; private set; }
	public bool BannersInitialized {get; private set;}

	private void Start()
	{
		if (Dir.Player.HasPurchases)
		{
		}
		else
		{
			InitializeInterstitials();
		}

		var appId = "YOUR_UNITY_ADS_GAME_ID";
		var testMode = false;
		var debugMode = false;

		Advertisement.debugMode = debugMode;
		if (Advertisement.isSupported && !Advertisement.isInitialized)
		{
			Advertisement.Initialize(appId, testMode);
		}
	}

	/// <summary>
	/// The flag ensures the plugin object is created once. Until it exists, InterstitialAvailable
	/// reports false and no interstitial is shown.
	/// </summary>
	void InitializeInterstitials()
	{
		if (interstitialsInitialized)
		{
			return;
		}
		var testMode = false;
		admobJavaObject = new AndroidJavaObject("com.selsaren.admob.AdMob", testMode);
		interstitialsInitialized = true;
	}

	public float LastInterstitialShowTime
	{
		get { return lastInterstitialShowTime; }
	}

	public void ShowInterstitialAd()
	{
		GameAnalytics.NewDesignEvent("Ads:ShowInterstitialAd", interstitialDisplayCount);
		if (InterstitialAvailable)
		{
			if (admobJavaObject != null)
			{
				admobJavaObject.CallStatic("displayInterstitial");
			}
			StartCoroutine(ManageInterstitial());
		}
		else
		{
		}
	}

	/// <summary>
	/// Checks every 0.1 s, roughly ten times within the one-second window, before counting a
	/// failure. A null plugin object is logged and treated as displayed, which ends the loop on the
	/// shown path.
	/// </summary>
	private IEnumerator ManageInterstitial()
	{
		bool displayed = false;
		float startTime = Time.time;

		while (!displayed && Time.time - startTime < 1f)
		{
			if (admobJavaObject != null)
			{
				displayed = admobJavaObject.CallStatic<bool>("isInterstitialDisplayed");
			}
			else
			{
				Debug.LogError("AdManager::WaitForInterstitialPlayed - admobJavaObject is null.");
				displayed = true;
			}
			if (!displayed)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}

		if (displayed)
		{
			interstitialDisplayCount++;
			lastInterstitialShowTime = Time.time;
			GameAnalytics.NewDesignEvent("Ads:InterstitialAdShown", interstitialDisplayCount);
			if (InterstitialShownHandlers != null)
			{
				InterstitialShownHandlers();
			}
		}
		else
		{
			GameAnalytics.NewDesignEvent("Ads:InterstitialAdFailed", interstitialDisplayCount);
			if (InterstitialShowFailedHandlers != null)
			{
				InterstitialShowFailedHandlers();
			}
		}
	}

	public bool InterstitialAvailable
	{
		get
		{
			var result = false;
			if (admobJavaObject != null)
			{
				result = admobJavaObject.CallStatic<bool>("isInterstitialAvailable");
			}
			return result;
		}
	}

	public bool VideoAvailable
	{
		get
		{
			if (!Advertisement.isSupported)
			{
				return false;
			}
			if (!Advertisement.IsReady(rewardVideoAdZoneId))
			{
				return false;
			}
			return true;
		}
	}

	public void ShowVideoAd()
	{
		if (Advertisement.IsReady(rewardVideoAdZoneId))
		{
			Advertisement.Show(rewardVideoAdZoneId, new ShowOptions()
			{
				resultCallback = OnVideoAdResult	
			});
		}
		else
		{
		}
	}

	private void OnVideoAdResult(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Finished:
			// Uses real time since startup, so the stamp keeps advancing while the game is paused.
			LastVideoFinishedTime = Time.realtimeSinceStartup;
			videoAdDisplayCount++;
			GameAnalytics.NewDesignEvent("Ads:VideoAdFinished", videoAdDisplayCount);
			if (VideoFinishedHandlers != null)
			{
				VideoFinishedHandlers();
			}
			break;
		// Skipped and failed results only send an analytics event; no handler is called.
		default:
			GameAnalytics.NewDesignEvent("Ads:VideoAdNotFinished", videoAdDisplayCount);
			break;
		}
	}
}
