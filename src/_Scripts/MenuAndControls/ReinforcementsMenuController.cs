/*
 * Lets the player buy extra soldiers for the army in the current battle at one diamond per
 * soldier, in packs of 10 to 50. A pack's button is interactable only while the player's army
 * would stay at or below 100 soldiers and the player owns the pack's diamond price. Update
 * refreshes that state and the counters every frame. A purchase subtracts the diamonds, adds the
 * soldiers and then notifies Dir.gm that the player changed.
 */
using UnityEngine;
using UnityEngine.UI;
using ElriNex;

public class ReinforcementsMenuController : MenuController
{
    public Image backgroundImage;
    public CounterField leftSoldiers;
    public CounterField rightSoldiers;
    public CounterField diamondsOwned;
    public Button reinfButton1;
    public Button reinfButton2;
    public Button reinfButton3;
    public Button reinfButton4;
    public Button reinfButton5;
    public Weapon WantedWeapon { get; set; }

    public override void ActivateWindow()
    {
        base.ActivateWindow();

        Color bgColor = backgroundImage.color;

        // The background is opaque in campaign strategy mode and 75% opaque elsewhere. It is set
        // after the base activation.
        if(Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
            backgroundImage.canvasRenderer.SetColor(new Color(bgColor.r, bgColor.g, bgColor.b, 1.0f));
        else
            backgroundImage.canvasRenderer.SetColor(new Color(bgColor.r, bgColor.g, bgColor.b, 0.75f));


        diamondsOwned.Init(Dir.Player.Diamonds);
        leftSoldiers.Init(Dir.cm.playersTeam.ArmyInBattle.SoldierCount);
        rightSoldiers.Init(Dir.cm.GetOpposingTeam().ArmyInBattle.SoldierCount);

    }

    public void Continue()
    {
        Dir.mm.ShowBattleStartingMenu();
    }

    public void Reinf10()
    {
        Reinf(10);
    }
    public void Reinf20()
    {
        Reinf(20);
    }
    public void Reinf30()
    {
        Reinf(30);
    }
    public void Reinf40()
    {
        Reinf(40);
    }
    public void Reinf50()
    {
        Reinf(50);
    }

    /// <summary>
    /// The amount is both the soldier count and the diamond price. Example: with 35 diamonds,
    /// Reinf(40) logs an error and changes nothing, while Reinf(30) leaves 5 diamonds.
    /// </summary>
    void Reinf(int amount)
    {

        if(Dir.Player.Diamonds < amount)
        {
            Debug.LogError("ReinforcementsMenuController::Reinf - tried to add " + amount +" soldiers while player has " + Dir.Player.Diamonds + " diamonds.");
            return;
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Reinforcements:Hire" + amount, amount);
        Dir.Player.Diamonds -= amount;
        Dir.cm.playersTeam.ArmyInBattle.AddSoldiers(amount);
        Dir.gm.OnPlayerUpdated();
    }

    public void Diamonds()
    {
        Dir.mm.ShowBuyMenu();
    }

    void Update()
    {
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
            return;

        FenvizoArmy playersArmy = Dir.cm.playersTeam.ArmyInBattle;
        FenvizoArmy enemysArmy = Dir.cm.GetOpposingTeam().ArmyInBattle;
        OurPlayerInfo pInfo = Dir.Player;

        // Pack thresholds keep the army at 100 soldiers at most: the 50-pack is offered only at up
        // to 50 soldiers, and the 10-pack at up to 90.
        if(reinfButton5.interactable != (playersArmy.SoldierCount <= 50 && pInfo.Diamonds >= 50))
            reinfButton5.interactable = playersArmy.SoldierCount <= 50 && pInfo.Diamonds >= 50;

        if (reinfButton4.interactable != (playersArmy.SoldierCount <= 60 && pInfo.Diamonds >= 40))
            reinfButton4.interactable = playersArmy.SoldierCount <= 60 && pInfo.Diamonds >= 40;

        if (reinfButton3.interactable != (playersArmy.SoldierCount <= 70 && pInfo.Diamonds >= 30))
            reinfButton3.interactable = playersArmy.SoldierCount <= 70 && pInfo.Diamonds >= 30;

        if (reinfButton2.interactable != (playersArmy.SoldierCount <= 80 && pInfo.Diamonds >= 20))
            reinfButton2.interactable = playersArmy.SoldierCount <= 80 && pInfo.Diamonds >= 20;

        if (reinfButton1.interactable != (playersArmy.SoldierCount <= 90 && pInfo.Diamonds >= 10))
            reinfButton1.interactable = playersArmy.SoldierCount <= 90 && pInfo.Diamonds >= 10;


        diamondsOwned.CountTarget = pInfo.Diamonds;
        leftSoldiers.CountTarget = playersArmy.SoldierCount;
        rightSoldiers.CountTarget = enemysArmy.SoldierCount;

        // A pending purchase result switches to the purchased menu even while this menu is open.
        if(Dir.iap.HasPurchaseResults())
            Dir.mm.ShowPurchasedMenu();
    }
}
