/*
 * Shows one of two team-kill highscore tables, chosen by a static mode that survives between
 * openings of the menu and resets to weekly on Continue. Switching tables closes all menus and
 * reopens this one, so SetMenu rebuilds the list and heading for the new mode. The achievements
 * buttons and rows depend on whether Dir.gpgm exists and reports a login. In campaign strategy
 * mode, the background fades in to 0.75 alpha before the base activation runs.
 */
using UnityEngine;
using System.Collections;
using ElriNex.UI;
using System.Collections.Generic;
using UnityEngine.UI;

public class TopsMenuController : MenuController
{
    public enum TopMenuMode { AlltimeTeamKills, WeeklyTeamKills }

    /// <summary>
    /// Static, so the chosen table is still known after NextTop disables the menus and reopens this
    /// one.
    /// </summary>
    static TopMenuMode CurrentMode = TopMenuMode.WeeklyTeamKills;
    public Text headingText;
    public MenuHighscoreList menuHighscoreList;
    public Image backgroundImage;
    public GameObject withAchievementsRow;
    public GameObject noAchievementsRow;
    public Button socialAchievementsButton;
    public Button socialLeaderboardsButton;
    public Button achievementsButton;

    public override void ActivateWindow()
    {
        SetMenu();
        gameObject.SetActive(true);
        SetPosition(InactivatedTargetPosition);
        
        // The background is made transparent first only in campaign strategy mode. ActivateRoutine
        // then fades it to 0.75.
        if(Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
        {
            Color bgColor = backgroundImage.color;
            backgroundImage.canvasRenderer.SetColor(new Color(bgColor.r, bgColor.g, bgColor.b, 0.0f));
        }

        StartCoroutine(ActivateRoutine());
    }

    IEnumerator ActivateRoutine()
    {
        // In any other mode, the base activation runs at once without waiting.
        if(Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
        {
            backgroundImage.CrossFadeAlpha(0.75f, moveAnimationTime, true);
            yield return new WaitForSeconds(moveAnimationTime);
        }

        base.ActivateWindow();
    }

    public override void DeactivateWindow()
    {
        backgroundImage.CrossFadeAlpha(0.0f, moveAnimationTime, true);
        base.DeactivateWindow();
    }

    private void SetMenu()
    {
        ElriNex.HighScoreList list = null;
        switch(CurrentMode)
        {
            case TopMenuMode.AlltimeTeamKills:
                list                = Dir.hsm.AlltimeTeamKillsTop;
                headingText.text    = "Alltime Team Kills";
                break;

            case TopMenuMode.WeeklyTeamKills:
                list = Dir.hsm.WeeklyTeamKillsTop;
                headingText.text    = "Weekly Team Kills";
                break;

        }

        
        int newIndex       = 0;
        string newPlayerNm = string.Empty;

        menuHighscoreList.SetHighscoreList(list, newIndex, newPlayerNm);

        // The enum name is appended to the event, for example TopsMenu:WeeklyTeamKills.
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TopsMenu:" + CurrentMode);
        // The default layout shows the plain achievements button and hides the social ones. The
        // login branch below swaps them.
        achievementsButton.gameObject.SetActive(true);

        socialAchievementsButton.gameObject.SetActive(false);
        socialLeaderboardsButton.gameObject.SetActive(false);

        // The first check guards against Dir.gpgm being absent before its login state is asked
        // for.
        if(Dir.gpgm && Dir.gpgm.IsLoggedIn())
        {
            achievementsButton.gameObject.SetActive(false);
            socialAchievementsButton.gameObject.SetActive(true);
            socialLeaderboardsButton.gameObject.SetActive(true);

            withAchievementsRow.SetActive(true);
            noAchievementsRow.SetActive(false);
        }
        else
        {
            withAchievementsRow.SetActive(false);
            noAchievementsRow.SetActive(true);

        }
    
    }

    IEnumerator UpdateMenuRoutine()
    {
        // Slides the window out and waits slightly longer than the animation. It then rebuilds the
        // content and slides back in, so the change happens while the window is off screen.
        MoveWindow(activatedTargetPosition, inactivatedTargetPosition, true, moveAnimationTime);
        yield return new WaitForSeconds(moveAnimationTime + 0.05f);
        SetMenu();
        MoveWindow(inactivatedTargetPosition, activatedTargetPosition, true, moveAnimationTime);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
            Continue();
    }

    public void Continue()
    {
        // Returns according to the game mode. Any mode other than campaign strategy or quick match
        // logs an error and falls back to the start menu.
        if(Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
            Dir.mm.DisableMenus();
        else if(Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch)
            Dir.mm.ShowQuickMatchMenu();
        else
        {
            Debug.LogError("TopsMenuController::Continue - game mode is " + Dir.gm.CurrentMode + "!! Can't continue properly, showing start menu!");
            Dir.mm.ShowStartMenu();
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TopsMenu:Continue");
        // Reset so the next opening starts on the weekly table.
        CurrentMode = TopMenuMode.WeeklyTeamKills;
    }

    public void NextTop()
    {
        // Toggles between the two modes, and a mode not listed in the switch keeps the current
        // one.
        TopMenuMode newMode = CurrentMode;

        switch(CurrentMode)
        {
            case TopMenuMode.AlltimeTeamKills:
                newMode = TopMenuMode.WeeklyTeamKills;
                break;
            case TopMenuMode.WeeklyTeamKills:
                newMode = TopMenuMode.AlltimeTeamKills;
                break;
        }

        // Menus are disabled before the mode changes, and the tops menu is shown afterwards, so
        // SetMenu in ActivateWindow reads the new mode.
        Dir.mm.DisableMenus();
        CurrentMode = newMode;
        Dir.mm.ShowTopsMenu();
    }

    public void ShowSocialLeaderboards()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TopsMenu:ShowSocialLeaderboards");
        Dir.gpgm.ShowSocialLeaderboards();
    }

    public void ShowSocialAchievements()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("TopsMenu:ShowSocialAchievements");
        Social.ShowAchievementsUI();
    }
}
