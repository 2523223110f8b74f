/*
 * Runs the start screen, where a basic menu and a weapon info panel share one window. They are
 * swapped by toggling each CanvasGroup's interactable and raycast flags. Activation fades the
 * background in and finishes the base activation only after that fade, unless a deactivation has
 * started in the meantime. Each frame, Update keeps the gold and diamond counters on their live
 * values and maps Escape and Return/Space to whichever panel is in front. It also reacts to
 * pending purchase results or an outdated client, and cross-fades the two panels from the time of
 * the last panel switch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ElriNex;

public class StartMenuController : MenuController
{
    public CounterField goldCounter;
    public CounterField diamondsCounter;

    public CanvasGroup basicMenuCG;
    public CanvasGroup weaponInfoMenuCG;
    public MenuWeaponList weaponList;
    public WeaponInfoController weaponInfoController;
    public WeaponMenuItemController weaponMenuItemPrefab;
    public Image backgroundImage;

    public Text weaponUnlockInfoText;
    public Text weaponUnlockButtonText;
    public Button weaponUnlockButton;
    public AudioClip weaponUnlockedAudio;

    /// <summary>
    /// Real time of the last switch between the basic menu and the weapon info panel. Update
    /// computes both panel fades from this moment.
    /// </summary>
    private float menuContentChangeTime;

    /// <summary>
    /// Set by DeactivateWindow so that a pending ActivateRoutine does not finish activating a
    /// window that is already closing, and so repeated deactivation calls run only once.
    /// </summary>
    bool deactivating = false;

    /// <summary>
    /// Marks that a weapon was unlocked while the info panel was open. CloseWeaponInfo then
    /// rebuilds the start menu instead of only hiding the panel.
    /// </summary>
    private bool unlockedDone = false;

    public override void ActivateWindow()
    {
        deactivating = false;
        gameObject.SetActive(true);
        SetPosition(InactivatedTargetPosition);
        // Puts the basic menu in front each time the window opens.
        CloseWeaponInfo();

        StartCoroutine(ActivateRoutine());
        goldCounter.Init(Dir.cm.playersTeam.gold);
        diamondsCounter.Init(Dir.Player.Diamonds);
        basicMenuCG.gameObject.SetActive(true);
    }

    IEnumerator ActivateRoutine()
    {
        Color bgColor = backgroundImage.color;
        // Alpha is forced to 0 on the renderer first, so CrossFadeAlpha fades in from fully
        // transparent over moveAnimationTime.
        backgroundImage.canvasRenderer.SetColor(new Color(bgColor.r, bgColor.g, bgColor.b, 0.0f));
        backgroundImage.CrossFadeAlpha(1.0f, moveAnimationTime, true);
        yield return new WaitForSeconds(moveAnimationTime);

        if (!deactivating)
            base.ActivateWindow();
    }

    public override void DeactivateWindow()
    {
        if (deactivating)
            return;

        deactivating = true;

        backgroundImage.CrossFadeAlpha(0.0f, moveAnimationTime, true);
        base.DeactivateWindow();
    }

    public void StartCampaign()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StartMenu:StartCampaign");
        Dir.gm.StartCampaign();
    }

    public void StartQuickMatch()
    {
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("StartMenu:StartQuickMatch");
        Dir.gm.StartQuickMatch();
    }

    public void ExitGame()
    {
        Dir.gm.QuitApplication();
    }

    public void ShowSettingsMenu()
    {
        Dir.mm.ShowSettingsMenu();
    }


    public void UnlockWeapon()
    {
        // The unlock happens here only if the player can afford it. Otherwise the buy menu opens
        // for the same weapon.
        if(Dir.Player.Diamonds >= weaponInfoController.Weapon.diamondCost)
        {
            Dir.gm.UnlockWeapon(weaponInfoController.Weapon);
            // Refreshes the info texts for the newly unlocked weapon and rebuilds the list so its
            // items reflect the new state.
            ShowWeaponInfo(weaponInfoController.Weapon);
            weaponList.SetItems();
            unlockedDone = true;
	        GetComponent<AudioSource>().PlayOneShot(weaponUnlockedAudio);
        }
        else
        {
            Dir.mm.ShowBuyMenu(weaponInfoController.Weapon);
        }
    }

    public void ShowWeaponInfo(Weapon weapon)
    {
        // The timestamp resets only when switching in from the basic menu, so picking another
        // weapon while the panel is already open does not restart the fade.
        if(!weaponInfoMenuCG.interactable)
            menuContentChangeTime = Time.realtimeSinceStartup;

        weaponInfoController.Weapon = weapon;
        weaponInfoMenuCG.interactable = true;
        weaponInfoMenuCG.blocksRaycasts = true;

        basicMenuCG.interactable = false;
        basicMenuCG.blocksRaycasts = false;

        // For an unlocked weapon the button text is left unchanged, because Update makes the
        // button non-interactable instead.
        if(ElriNex.Collections.Contains(Dir.Player.UnlockedWeapons, weapon.weaponId))
            weaponUnlockInfoText.text = "You have unlocked this weapon!";
        else if(Dir.Player.Diamonds >= weapon.diamondCost)
        {
            weaponUnlockInfoText.text = "You have enough diamonds to unlock this weapon!";
            weaponUnlockButtonText.text = "Unlock";
        }
        else
        {
            // Example: a cost of 50 with 35 diamonds gives "You need 15 more diamonds".
            weaponUnlockInfoText.text = "You need " + (weapon.diamondCost - Dir.Player.Diamonds) + " more diamonds to unlock this weapon.";
            weaponUnlockButtonText.text = "Get 'em!";
        }
    }

    public void CloseWeaponInfo()
    {

        // After an unlock, the whole start menu is rebuilt through Dir.mm instead of the panels
        // being swapped back.
        if(unlockedDone)
        {
            unlockedDone = false;
            Dir.mm.DisableMenus();
            Dir.mm.ShowStartMenu();
            return;
        }

        if(weaponInfoMenuCG.interactable)
            menuContentChangeTime = Time.realtimeSinceStartup;

        weaponInfoMenuCG.interactable = false;
        weaponInfoMenuCG.blocksRaycasts = false;

        basicMenuCG.interactable = true;
        basicMenuCG.blocksRaycasts = true;

    }

    void Update()
    {
        // Counters, keys and fades are left alone while the window is sliding out.
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
            return;

        diamondsCounter.CountTarget = Dir.Player.Diamonds;
        goldCounter.CountTarget = Dir.cm.playersTeam.gold;

        if(Input.GetKeyDown(KeyCode.Escape))
        {
            if(weaponInfoMenuCG.interactable)
                CloseWeaponInfo();
            else
                ShowSettingsMenu();

            return;
        }

        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
        {
            if(weaponInfoMenuCG.interactable)
                UnlockWeapon();
            else
                StartQuickMatch();
        }

        // Purchase results take priority. The update prompt appears only in a frame with no
        // pending purchase result, and only until the client has been notified.
        if(Dir.iap.HasPurchaseResults())
            Dir.mm.ShowPurchasedMenu(weaponInfoController.Weapon);
        else   if(Dir.gm.ObsoleteClient && !Dir.gm.ObsoleteClientNotified)
            Dir.mm.ShowUpdateGameMenu();


        // With t as the seconds since the last panel switch, inAlpha falls from 1 to 0 over 0.5 s
        // and outAlpha rises from 0 to 1 over about 0.67 s, both clamped by Mathf.Lerp. Example:
        // at t = 0.3 s, inAlpha is 0.4 and outAlpha is 0.45.
        float inAlpha = Mathf.Lerp(1.0f, 0.0f, 2.0f * (Time.realtimeSinceStartup-menuContentChangeTime));
        float outAlpha = Mathf.Lerp(0.0f, 1.0f, 1.5f * (Time.realtimeSinceStartup-menuContentChangeTime));

        // Both panels get the fading-out value first, then the panel in front is overwritten with
        // the fading-in value.
        weaponInfoMenuCG.alpha = inAlpha;
        basicMenuCG.alpha = inAlpha;

        if(weaponInfoMenuCG.interactable) 
        {
            weaponInfoMenuCG.alpha = outAlpha;
            var unlocked = ElriNex.Collections.Contains(Dir.Player.UnlockedWeapons, weaponInfoController.Weapon.weaponId);

            // The property is written only when it must change, and the button is usable only
            // while the shown weapon is still locked.
            if(weaponUnlockButton.interactable == unlocked)
                weaponUnlockButton.interactable = !unlocked;
        }
        else
            basicMenuCG.alpha = outAlpha;
    }
}
