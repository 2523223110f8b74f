/*
 * Shows the pre-battle panel as a three-screen state machine chosen by menuMode. The start screen
 * shows army sizes, average skills, the player's soldier record and the Start Battle and Order
 * Reinforcements buttons. The second screen offers reinforcement tiers priced in diamonds, and the
 * third reports a shortfall with an option to buy diamonds. Every screen re-targets strategic
 * input and the map camera on the player's army each time it is drawn. After a purchase, all tiers
 * cost 2.5 diamonds per soldier until Reset restores the tiered prices.
 */
using UnityEngine;

public class BattleStartingMenu : Singleton<BattleStartingMenu>
{
    /// <summary>
    /// Picks which screen OnGUI draws; buttons move between the screens by setting this.
    /// </summary>
    private enum MenuMode
    {
        BattleStartMenu,
        OrderSoldiersMenu,
        OrderSoldiersNotEnoughDiamonds
    }

    public GUISkin menuSkin;
	public int rowSpacing = 20;
	
	/// <summary>
	/// Setting the area clears the route, so at most one of the two is set at a time.
	/// </summary>
	public StrategicArea BattleArea
	{
	    get {return battleArea;}
	       
	    set 
	    {
	       battleArea = value;
	       battleRoute = null;
	    }
	}
	
	/// <summary>
	/// Mirror of BattleArea: setting the route clears the area.
	/// </summary>
	public StrategicRoute BattleRoute
	{
	    get {return battleRoute;}
	       
	    set 
	    {
	       battleRoute = value;
	       battleArea = null;
	    }
	}
	
	private int boxWidth = 400;
	private int boxHeight = 380;
	
	/// <summary>
	/// Per-soldier diamond price override; any value of 0 or below keeps the tiered prices. Set to
	/// 2.5 after a purchase and back to -1 by Reset.
	/// </summary>
	private float diamondSoldierMultilier = -1;
	
	/// <summary>
	/// Top edge of the panel, recomputed in OnEnable.
	/// </summary>
	private int menuStartY = 100;
	
	[HideInInspector]
	private StrategicArea battleArea;
	[HideInInspector]
	private StrategicRoute battleRoute;

	/// <summary>
	/// Shortfall shown on the not-enough-diamonds screen, set when an order costs more than the
	/// team holds.
	/// </summary>
	private int diamondsMissing;
	[HideInInspector]
	public bool battleLoading;
	private MenuMode menuMode = MenuMode.BattleStartMenu;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		
		// The menu starts hidden after Awake.
		BattleStartingMenu menu = Singleton<BattleStartingMenu>.Instance;
		menu.gameObject.SetActive(false);
	}
	
	void OnGUI()
	{
		// Draws nothing while GameManager reports another menu as active.
		if(Singleton<GameManager>.Instance.IsMenuActive())
		{
			return;
		}
		
		GUISkin previousSkin = GUI.skin;
		GUI.skin = menuSkin;
		
		switch(menuMode)
		{
		    case MenuMode.BattleStartMenu:
		        ShowBattleStartMenu();
		        break;
		    case MenuMode.OrderSoldiersMenu:
		        ShowOrderSoldiersMenu();
		        break;
		    case MenuMode.OrderSoldiersNotEnoughDiamonds:
		        ShowOrderSoldiersNotEnoughDiamondsMenu();
		        break;
		}

        GUI.skin = previousSkin;
	}

    void ShowBattleStartMenu()
	{
		FenvizoArmy playerArmy = Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
		FenvizoArmy opposingArmy = Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;
		
		// Without both armies the panel is not drawn at all.
		if(playerArmy == null)
		{
			Debug.LogError("Players army in battle not found.");
			return;
		}
		if(opposingArmy == null)
		{
			Debug.LogError("Players army in battle not found.");
			return;
		}
		
		// Box
		GUI.BeginGroup(new Rect((Screen.width / 2) - 200, menuStartY, boxWidth, boxHeight));
		GUI.Box(new Rect(0, 0, boxWidth, boxHeight), "Battle Starting");
		
		GUIStyle style = GUI.skin.GetStyle("Label");
		int fontSize = 16;
		style.fontSize = fontSize;
		
		// Location.
		string locationDesc = string.Empty;
		if(BattleArea)
		{
			locationDesc += " at " + BattleArea.name;
		}
		if(BattleRoute)
		{
			locationDesc += " at " + BattleRoute.name;
		}
		
		style.alignment = TextAnchor.UpperCenter;
		
		// Focus on the players army.
		Singleton<StrategicInputController>.Instance.Target = playerArmy;
		Singleton<StrategicInputController>.Instance.allowAutofocusOnNextArmy = false;
		Singleton<StrategicInputController>.Instance.armyControlMode = StrategicInputController.ArmyControlMode.NoControl;
		Singleton<MapCameraController>.Instance.SetTarget(playerArmy.gameObject.transform);

		int row = 40;
		
		GameManager gm = Singleton<GameManager>.Instance;
		
		GameObject playerSoldier = playerArmy.playersSoldier;
			
		// Army Sizes
		string msg = playerArmy.SoldierCount + " VS " + opposingArmy.SoldierCount;
		GUI.Label(new Rect(10, row, 400, 50), msg, style);
		// Rows run 40, 68, 88, 128 with the default spacing of 20.
		row += (int)(1.4 * rowSpacing);
		
		// Player skill
		msg = "Your army: " + gm.GetSkillDescription(playerArmy.GetAverageSkill());
		GUI.Label(new Rect(10, row, 400, 50), msg, style);
		row += rowSpacing;
		
		// Enemy skill
		msg = "Enemy army: " + gm.GetSkillDescription(opposingArmy.GetAverageSkill());
		GUI.Label(new Rect(10, row, 400, 50), msg, style);
		row += rowSpacing;
		
		row += rowSpacing;
		
		// Player soldier.
		float skill = playerSoldier.GetComponent<FenvizoSoldier>().GetSkill();
		msg = "Your soldier: " + gm.GetSkillDescription(skill) + " after "
		        + playerSoldier.GetComponent<Shooter>().kills + " kills in "
		        + playerSoldier.GetComponent<Health>().battlesSurvived + " battles";
		GUI.Label(new Rect(10, row, 400, 50), msg, style);
		row += rowSpacing;
		
		row += 4 * rowSpacing;
		
		if(battleLoading)
		{
			GUI.Label(new Rect(10, row, 400, 50), "Loading ...", style);
		}
		else
		{
			// Buttons are placed from the box bottom: y 230 and 300 in the 380 px box.
			if(GUI.Button(
				new Rect(50, boxHeight - 150, boxWidth - 100, 50),
				"Start Battle"))
			{
			    battleLoading = true;
		      	Singleton<StrategicInputController>.Instance.HideArmyPointer();
			    // InitBattle on CampaignManager runs 0.1 s later through Invoke; until then
			    // battleLoading shows Loading and hides the buttons.
			    Singleton<CampaignManager>.Instance.Invoke("InitBattle", 0.1f);
			}

            // Reinforcements are offered only while the army is below its maximum size.
            if(playerArmy.SoldierCount < playerArmy.maxSoldiers)
            {
                if(GUI.Button(
                   new Rect(50, boxHeight - 150 + 70, boxWidth - 100, 50),
                   "Order Reinforcements"))
                {
                    menuMode = MenuMode.OrderSoldiersMenu;
                }
            }
		}
		
		GUI.EndGroup();
	}

    void ShowOrderSoldiersMenu()
    {
        int fontSize = 16;
        GUIStyle style = GUI.skin.GetStyle("Label");
        style.alignment = TextAnchor.UpperCenter;
        style.fontSize = fontSize;

        // Box
        GUI.BeginGroup(new Rect((Screen.width / 2) - 200, menuStartY, boxWidth, boxHeight));

        // Location.
        string locationDesc = string.Empty;
        if (BattleArea)
        {
            locationDesc += " at " + BattleArea.name;
        }
        if (BattleRoute)
        {
            locationDesc += " at " + BattleRoute.name;
        }

        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), "Order Reinforcements");

        FenvizoArmy playerArmy = Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
        FenvizoArmy opposingArmy = Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;

        // Focus on the players army.
        Singleton<StrategicInputController>.Instance.Target = playerArmy;
        Singleton<StrategicInputController>.Instance.allowAutofocusOnNextArmy = false;
        Singleton<StrategicInputController>.Instance.armyControlMode = StrategicInputController.ArmyControlMode.NoControl;
        Singleton<MapCameraController>.Instance.SetTarget(playerArmy.gameObject.transform);

        int row = 35;
        // This local rowSpacing shadows the public field within this method.
        int rowSpacing = 20;

        // Army Sizes
        string msg = playerArmy.SoldierCount + " VS " + opposingArmy.SoldierCount;
        GUI.Label(new Rect(10, row, 400, 50), msg, style);
        row += rowSpacing + 10;

        int soldiers = playerArmy.SoldierCount;
        int maxSoldiers = playerArmy.maxSoldiers;
        int col = 40;
        GUIStyle buttonStyle = Singleton<GameManager>.Instance.GetSmallButtonStyle();
        // Offers up to five tiers of 10, 20, 30, 40 and 50 soldiers, each clipped to the room
        // left. With 35 of 60 soldiers the offers are 10 and 20, then 30 clipped to 25, and the
        // loop ends there.
        for (int i = 0; i < 5; ++i)
        {
            int startSoldiers = (i + 1) * 10;
            int soldierCount = startSoldiers;
            if (soldierCount + soldiers > maxSoldiers)
            {
                soldierCount = maxSoldiers - soldiers;
            }

            // A negative count happens only when the army is already over its maximum; no tiers
            // are offered then.
            if (soldierCount < 0)
            {
                break;
            }

            // Tier prices per soldier are 1.5, 1.75, 2.0, 2.25 and 2.5, unless an override is set.
            float multiplier = 1.5f + (i * 0.25f);
            if (diamondSoldierMultilier > 0)
            {
                multiplier = diamondSoldierMultilier;
            }
            // The cast truncates, so 1.75 * 10 = 17.5 costs 17 diamonds.
            int cost = (int)((multiplier) * soldierCount);

            if (GUI.Button(
                new Rect(col, row, boxWidth - (col * 2), 40),
                "" + soldierCount + " soldiers for " + cost + " diamonds",
                buttonStyle))
            {
                // The check is against the diamonds held by the army's team.
                int diamonds = playerArmy.team.diamonds;
                if (cost > diamonds)
                {
                    diamondsMissing = cost - diamonds;
                    menuMode = MenuMode.OrderSoldiersNotEnoughDiamonds;
                }
                else
                {
                    playerArmy.OrderReinforcementsSoldiers(soldierCount, cost);
                    playerArmy.PlayAgreeSound();
                    // After a purchase, every tier costs 2.5 per soldier until Reset.
                    this.diamondSoldierMultilier = 2.5f;
                    menuMode = MenuMode.BattleStartMenu;
                }
            }
            row += 47;

            // Stops after a clipped offer, so at most one partial tier is shown.
            if (soldierCount != startSoldiers)
            {
                break;
            }
        }

        // Back button.
        if (GUI.Button(
            new Rect(col, boxHeight - 70, boxWidth - (col * 2), 50),
            "Back"))
        {
            menuMode = MenuMode.BattleStartMenu;
        }

        GUI.EndGroup();
    }

    void ShowOrderSoldiersNotEnoughDiamondsMenu()
    {
        int fontSize = 16;
        GUIStyle style = GUI.skin.GetStyle("Label");
        style.alignment = TextAnchor.UpperCenter;
        style.fontSize = fontSize;

        // Box
        GUI.BeginGroup(new Rect((Screen.width / 2) - 200, menuStartY, boxWidth, boxHeight));

        // Location.
        string locationDesc = string.Empty;
        if (BattleArea)
        {
            locationDesc += " at " + BattleArea.name;
        }
        if (BattleRoute)
        {
            locationDesc += " at " + BattleRoute.name;
        }

        GUI.Box(new Rect(0, 0, boxWidth, boxHeight), "Order Reinforements");

        FenvizoArmy playerArmy = Singleton<CampaignManager>.Instance.playersTeam.ArmyInBattle;
        FenvizoArmy opposingArmy = Singleton<CampaignManager>.Instance.GetOpposingTeam().ArmyInBattle;

        // Focus on the players army.
        Singleton<StrategicInputController>.Instance.Target = playerArmy;
        Singleton<StrategicInputController>.Instance.allowAutofocusOnNextArmy = false;
        Singleton<StrategicInputController>.Instance.armyControlMode = StrategicInputController.ArmyControlMode.NoControl;
        Singleton<MapCameraController>.Instance.SetTarget(playerArmy.gameObject.transform);

        int row = 40;
        // This local rowSpacing shadows the public field within this method.
        int rowSpacing = 15;

        // Messsage.
        GUI.Label(new Rect(10, row, 400, 50), "You need " + diamondsMissing + " more diamonds.", style);
        row += rowSpacing;

        int col = 100;

        // Buy Diamonds
        if (GUI.Button(
            new Rect(col, boxHeight - 150, boxWidth - (col * 2), 50),
            "Buy Diamonds"))
        {
            // Opens GameManager's buy-diamonds menu and returns this panel to the order screen.
            ShowBuyDiamondsMenu();
            menuMode = MenuMode.OrderSoldiersMenu;
        }

        if (GUI.Button(
            new Rect(col, boxHeight - 150 + 70, boxWidth - (col * 2), 50),
            "Back"))
        {
            menuMode = MenuMode.OrderSoldiersMenu;
        }

        GUI.EndGroup();
    }

    public void OnEnable()
    {
        // Centres the panel vertically. With ads, it is pushed below the ad if it would overlap:
        // height 480 gives 50, and with a 90 px ad it becomes 94.
        menuStartY = (Screen.height / 2) - (boxHeight / 2);
        if (Singleton<GameManager>.Instance.Ads)
        {
            int adHeight = Singleton<GameManager>.Instance.GetAdHeight();
            if (menuStartY < adHeight)
            {
                menuStartY = adHeight + 4;
            }
        }
    }

    void ShowBuyDiamondsMenu()
    {
        Singleton<GameManager>.Instance.ShowBuyDiamondsMenuFromBattleStart();
    }

    public void Reset()
    {
        // Restores the tiered reinforcement prices.
        diamondSoldierMultilier = -1;
    }
}
