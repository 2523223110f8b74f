/*
 * Fills the info screen each time it is enabled: the version text and the two designer credits, in
 * one of two orders chosen with equal chance. Continue and Escape return to settings; the other
 * buttons call GameManager to open outside pages.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using GameAnalyticsSDK;

public class GameInfoMenuController : MenuController
{
	public Text versionText;
	public Text designer1Text;
	public Text designer2Text;

	void OnEnable ()
	{
		versionText.text = GameManager.Instance.GameVersion;  

		// Randomize the list slightly so the names won't look like promotional in case of reviews
		if (Random.Range (0.0f, 1.0f) < 0.5f) {
			designer1Text.text = "Jordan Example";
			designer2Text.text = "Casey Sample";
		} else {
			designer1Text.text = "Casey Sample";
			designer2Text.text = "Jordan Example";
		}
	}
	
	public void Continue ()
	{
		MenuManager.Instance.ShowSettingsMenu ();
	}

	public void MoreGames ()
	{
		GameManager.Instance.OpenSelsarenGames();
	}

	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
		}
	}

	public void LikeUsOnFacebook ()
	{
        Dir.gm.OpenGameFacebookPage();
    }

	public void PrivacyPolicy()
	{
		Dir.gm.OpenPrivacyPolicy();
	}
}
