/*
 * Restarts the campaign: the coroutine destroys both teams' armies and waits a frame. It then
 * clears teamChedirrean's weapons and the informed triggers, reinitializes the campaign, saves and
 * shows the start menu. Continue and Escape return to settings.
 */
using System.Collections;
using UnityEngine;
using ElriNex;
using GameAnalyticsSDK;

public class CampaignRestartMenuController : MenuController
{

	public void Continue ()
	{	
		MenuManager.Instance.ShowSettingsMenu ();
	}
		
	public void RestartCampaign ()
	{
		GameAnalytics.NewDesignEvent ("CampaignRestartMenu:RestartCampaign");
		StartCoroutine (RestartCampaignRoutine ());
	}

	IEnumerator RestartCampaignRoutine() {
		Dir.gm.teamChedirrean.DestroyArmies ();
		Dir.gm.teamArdalean.DestroyArmies ();

		yield return true;

		GameManager.Instance.teamChedirrean.weapons.Clear ();

		Dir.sic.ClearInformedTriggers ();
		CampaignManager.Instance.InitCampaign (false);
		
		SaveLoad.SaveGame ();


		Dir.mm.ShowStartMenu ();
	}
	
	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
		}
	}
}
