/*
 * Runs the quick match preparation screen. Here the player grows the Ardalean army before a battle
 * against the Chedirrean one, by hiring with gold, diamonds or a watched video ad, or skips the
 * match. Activation seeds every counter and subscribes to the ad manager's video-finished event,
 * which deactivation removes again. Update then retargets the counters, handles keys and purchase
 * results, and recomputes which buttons can be pressed from the army size, its maximum and the
 * player's funds. A static flag blocks a second ad reward until a match is started or skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex.UI;

public class QuickMatchMenuController : MenuController
{
    public UILevelDisplay ardaleanSkillIndicator;
    public UILevelDisplay chedirreanSkillIndicator;
    public CounterField ardaleanCounter;
    public CounterField chedirreanCounter;
    public CounterField rewardCounter;
    public CounterField goldCounter;
    public CounterField diamondsCounter;
    public Image backgroundImage;
    
    public CounterField skipCostCounter;

    public Button hireButtonGold;
    public Text hireGoldText;
    public Text hireCostGoldText;

    public Button hireButtonDiamonds;
    public Text hireDiamondsText;
    public Text hireCostDiamondsText;

    public Button hireButtonAd;
    public Text adButtonText;

    public Button skipButton;
    public Button startButton;

    public GameObject hireSection;
    public GameObject loadingSection;

    /// <summary>
    /// Static, so it outlasts closing and reopening the menu. It is cleared after a finished video
    /// and set again by StartMatch or SkipMatch.
    /// </summary>
    private static bool videoAdsAllowed = true;

    public override void ActivateWindow()
    {
        ardaleanCounter.Init(Dir.qmm.ArdaleanArmy.SoldierCount);
        chedirreanCounter.Init(Dir.qmm.ChedirreanArmy.SoldierCount);
        rewardCounter.Init(Dir.qmm.GetGoldReward());
        goldCounter.Init(Dir.cm.playersTeam.gold);
        diamondsCounter.Init(Dir.Player.Diamonds);
        skipCostCounter.Init(Dir.qmm.GetSkipCost());

        // Subscribed on each activation and removed in DeactivateWindow, so handlers do not pile
        // up across openings.
        Dir.adm.VideoFinishedHandlers += OnVideoFinished;

        hireSection.SetActive(true);
        loadingSection.SetActive(false);

        base.ActivateWindow();
    }

    void UpdateHireButtons()
    {
        hireGoldText.text = "Hire +" + Dir.qmm.hireSizeGold.ToString("#,##0");
        hireCostGoldText.text = Dir.qmm.soldierHireCostGold.ToString("#,##0");

        hireDiamondsText.text = "Hire +" + Dir.qmm.hireSizeDiamonds.ToString("#,##0");
        hireCostDiamondsText.text = Dir.qmm.soldierHireCostDiamonds.ToString("#,##0");
    }

    public override void DeactivateWindow()
    {
        Dir.adm.VideoFinishedHandlers -= OnVideoFinished;

        base.DeactivateWindow();
    }

    public void StartMatch()
    {
        // An empty Ardalean army cannot start a battle, which matches the start button's
        // interactable rule in Update.
        if(Dir.qmm.ArdaleanArmy.SoldierCount == 0)
            return;

        videoAdsAllowed = true;

        // Swaps the hire controls for the loading section while the battle starts.
        hireSection.SetActive(false);
        loadingSection.SetActive(true);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("QuickMatch:Battle:Start",Dir.gm.gameStartCount);
        Dir.gm.StartQuickMatchBattle(Dir.qmm.ArdaleanArmy, Dir.qmm.ChedirreanArmy);
    }

    /// <summary>
    /// No price check is made here. The gold button is interactable only when Update found the hire
    /// affordable and within the army maximum.
    /// </summary>
    public void GoldHire() { Dir.qmm.DoGoldHire(); }

    public void DiamondsHire()
    {
        // Without enough diamonds, the buy menu opens instead. The diamond button's interactable
        // rule checks only army room, not the price.
        if(Dir.Player.Diamonds >= Dir.qmm.soldierHireCostDiamonds)
            Dir.qmm.DoDiamondsHire();
        else
            Dir.mm.ShowBuyMenu();
    }

    public void WatchAd()
    {
        Dir.adm.ShowVideoAd();
    }

    void OnVideoFinished()
    {
        Dir.qmm.OnVideoFinished();
        videoAdsAllowed = false;
    }

    public void SkipMatch()
    {
        videoAdsAllowed = true;
        Dir.qmm.SkipMatch();
    }

    public void StartMenu()
    {
        Dir.gm.ShowStartMenu();
    }

    public void ShowTops()
    {
        Dir.gm.ShowTops();
    }

    void Update()
    {
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
            return;

        if (Dir.iap.HasPurchaseResults())
            Dir.mm.ShowPurchasedMenu();

        ardaleanCounter.CountTarget = Dir.qmm.ArdaleanArmy.SoldierCount;
        chedirreanCounter.CountTarget = Dir.qmm.ChedirreanArmy.SoldierCount;
        rewardCounter.CountTarget = Dir.qmm.GetGoldReward();
        diamondsCounter.CountTarget = Dir.Player.Diamonds;
        goldCounter.CountTarget = Dir.cm.playersTeam.gold;
        skipCostCounter.CountTarget = Dir.qmm.GetSkipCost();

        if (Input.GetKeyDown(KeyCode.Escape))
            Dir.mm.ShowStartMenu();

        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Space))
            StartMatch();

        // A gold hire needs the cost in gold and room for the whole hire batch. Example: with a
        // maximum of 100, a count of 95 and a hire size of 10, the result is 105, above 100, so
        // the button is disabled.
        bool hireGoldInteractable = Dir.cm.playersTeam.gold >= Dir.qmm.soldierHireCostGold &&
                                    Dir.qmm.ArdaleanArmy.maxSoldiers >= Dir.qmm.ArdaleanArmy.SoldierCount + Dir.qmm.hireSizeGold &&
                                    Dir.qmm.ArdaleanArmy.maxSoldiers > Dir.qmm.ArdaleanArmy.SoldierCount;

        bool hireDiamondsInteractable = Dir.qmm.ArdaleanArmy.maxSoldiers >= Dir.qmm.ArdaleanArmy.SoldierCount + Dir.qmm.hireSizeDiamonds &&
                                        Dir.qmm.ArdaleanArmy.maxSoldiers > Dir.qmm.ArdaleanArmy.SoldierCount;

        // An ad hire needs no funds. It needs an available video, no ad already shown for this
        // match, at least one free slot and the static flag.
        bool adHireInteractable = !Dir.qmm.AdShown && Dir.adm.VideoAvailable                              &&
                                 Dir.qmm.ArdaleanArmy.maxSoldiers > Dir.qmm.ArdaleanArmy.SoldierCount     &&
                                 videoAdsAllowed;

        bool skipInteractable = Dir.cm.playersTeam.gold >= Dir.qmm.GetSkipCost();

        bool startInteractable = Dir.qmm.ArdaleanArmy.SoldierCount > 0;

        // Each interactable property is written only when its value changes.
        if (hireButtonGold.interactable != hireGoldInteractable)
            hireButtonGold.interactable = hireGoldInteractable;

        if (hireButtonDiamonds.interactable != hireDiamondsInteractable)
            hireButtonDiamonds.interactable = hireDiamondsInteractable;

        if (hireButtonAd.interactable != adHireInteractable)
            hireButtonAd.interactable = adHireInteractable;

        // Shows the ad reward, falling back to adFreeSoldiers while AdSoldiers is 0.
        adButtonText.text = "Hire +" + (Dir.qmm.AdSoldiers == 0 ? Dir.qmm.adFreeSoldiers : Dir.qmm.AdSoldiers);

        if (skipButton.interactable != skipInteractable)
            skipButton.interactable = skipInteractable;

        if (startButton.interactable != startInteractable)
            startButton.interactable = startInteractable;

        // Each army's average skill is mapped to a level number for its indicator.
        ardaleanSkillIndicator.Level   = Dir.gm.GetSkillLevelNumber(Dir.qmm.ArdaleanArmy.GetAverageSkill());
        chedirreanSkillIndicator.Level = Dir.gm.GetSkillLevelNumber(Dir.qmm.ChedirreanArmy.GetAverageSkill());

        // Hire labels are rebuilt every frame from the current hire sizes and costs, with
        // thousands separators, so 1500 shows as 1,500.
        UpdateHireButtons();
    }
}
