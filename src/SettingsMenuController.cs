/*
 * Runs the settings menu. It shows exactly one of the two sound buttons, chosen by whether the
 * global audio volume is zero, and hides both recording buttons. Each button press sends an
 * analytics design event and then calls the shared Dir menu or game objects. Escape exits the
 * game.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenuController : MenuController
{
    public Button enableSoundsButton;
    public Button disableSoundsButton;

    public Button enableRecordingButton;
    public Button disableRecordingButton;

    public void OnEnable()
    {
        SetMenu();
    }

    private void SetMenu()
    {
        // Both recording buttons are hidden on every refresh, so recording options never show from
        // this menu.
        disableRecordingButton.gameObject.SetActive(false);
        enableRecordingButton.gameObject.SetActive(false);

        // Sound counts as muted only when the volume is exactly 0, so the disable button shows for
        // any nonzero volume.
        disableSoundsButton.gameObject.SetActive(AudioListener.volume != 0.0f);
        enableSoundsButton.gameObject.SetActive(AudioListener.volume == 0.0f);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            ExitGame();
    }

    public void ToggleSounds()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:ToggleSounds");
        // Flips between 0 and 1, so any nonzero volume such as 0.4 becomes 0 rather than 1.
        AudioListener.volume = AudioListener.volume == 0 ? 1 : 0;
        SaveLoad.SaveConfig();
        SetMenu();       
    }


    public void GameInfo()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:GameInfo");
        Dir.mm.ShowGameInfoMenu();
    }

    public void ExitGame()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:ExitGame");
        Dir.gm.QuitApplication();
    }

    public void Continue()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:Continue");
        Dir.mm.ShowStartMenu();
    }

    public void PlayerProfile()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:PlayerProfile");
        Dir.mm.ShowProfileMenu();
    }

    public void LikeUsOnFacebook()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("GameMenu:LikeUsOnFacebook");
        Dir.gm.OpenGameFacebookPage();
    }

    public void RestartCampaign()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("SettingsMenu:RestartCampaign");
        Dir.mm.ShowCampaignRestartMenu();
    }

}
