using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives the main menu and its overlays: the weapon gallery, weapon info, buy, settings, info,
/// rate, connection and daily limit menus. Overlays slide in from 25 units above
/// menuItemsTargetPosition and leave by moving 25 units up. Many iTween oncomplete and onupdate
/// callbacks name private methods by string, so renaming those methods breaks them without a
/// compile error.
/// </summary>
public class MainMenuController : Singleton<MainMenuController> 
{
	private MenuItemController[] menuItems
	; 
	
	// This script is a component of a gameobject 
	// which needs to have the TouchScreenGestureReader
	// script as a component too.
	private TouchScreenGestureReader touchScreenGestureReader;
	/// <summary>
	/// Latest gesture from the reader. Update consumes it and sets it to null at the end of the
	/// frame.
	/// </summary>
	private GestureInfo lastMove = null;
	/// <summary>
	/// Holds the gesture that entered the scroll area until that gesture ends, even if the finger
	/// leaves the area.
	/// </summary>
	private GestureInfo scrollMove = null;
	
	private Camera menuCamera = null;
	
	public GameObject mainMenuGameObject;
	public GameObject mainMenuItemsGameObject;
	
	public GameObject weaponInfoMenuGameObject;
	
	private Vector3 menuItemsTargetPosition = Vector3.zero;
	
	private float lastTouchTime = -1.0f;
	
	private Texture2D cameraFadeTexture = null;
	private float alphaFadeValue = 0.0f;
	
	private List<WeaponItem> weaponItems = new List<WeaponItem>();
	
	private Vector3 weaponListSelectedPosition;
	/// <summary>
	/// Local x spacing between neighbouring weapon items. It also converts an item index into the
	/// list offset.
	/// </summary>
	private float weaponItemXdiff = 8.45f;
	
	/// <summary>
	/// World position of the template at load time. Snapping centres whichever item is closest to
	/// this x.
	/// </summary>
	private Vector3 weaponItemChosenWorldPosition;
	private WeaponItem chosenWeaponItem;
	
	private Transform weapons;
	private Vector3 weaponsOrigo;
	
	private bool weaponsScrollAnimationRunning;
	
	public TextMesh fenvizoTitleBGText;
	
	private WeaponItem weaponInfoItem = null;
	
	public TextMesh notEnoughDiamondsText;
	public TextMesh weaponInfoUnlock;
	public TextMesh weaponInfoCancel;
	public TextMesh weaponInfoBack;
	public TextMesh weaponInfoBuyDiamonds;
	
	public GameObject weaponInfoStats;
	public TextMesh weaponInfoStatsType;
	public TextMesh weaponInfoStatsValue;
	
	public Color disabledTextColor;
	
	public GUITextNumber diamondsText;
	
	public BoxCollider weaponsScrollArea;
	
	private Vector3? scrollStartTouchpoint = null;
	private Vector3? scrollTouchpoint = null;
	private Vector3? scrollPrevTouchpoint = null;
	private float scrollDistance = 0;
	private bool kineticScroll = false;
	/// <summary>
	/// Frame of the last non-zero drag movement, used to tell a fling from a slow release.
	/// </summary>
	private int kineticScrollSetFrame = 0;
	private bool snapScrollAllowed = false;
	private float scrollSpeed = 0;
	private float prevScrollDistance = 0;
	/// <summary>
	/// Bounds the weapons local x is checked against. With the template at x 0 and 4 weapons, items
	/// sit at 0, 8.45, 16.9 and 25.35, so scrollMaxX is 0 and scrollMinX is -25.35.
	/// </summary>
	private float scrollMinX=0, scrollMaxX=0;
	
	private float diamondsGameY;	// Y-coordinate when diamonds gui is showing on the main menu
	private float diamondsHideY;	// Y-coordinate when diamonds gui is hidden

	public GameObject mainMenuDirectionalLight;
	
	public GameObject buyMenu;
	
	public enum BuyMenuReturnMode
	{
		None,
		MainMenu,
		WeaponInfo,
		BattleStart
	}
	/// <summary>
	/// Decides where BackFromBuyMenu2 returns.
	/// </summary>
	private BuyMenuReturnMode buyMenuReturnMode = BuyMenuReturnMode.MainMenu;
	
	public enum WeaponInfoReturnMode
	{
		MainMenu,
		Game
	}
	/// <summary>
	/// Game makes closing weapon info return to the game.
	/// </summary>
	private WeaponInfoReturnMode weaponInfoReturnMode = WeaponInfoReturnMode.MainMenu;
	
	public GameObject settingsMenu;
	public TextMesh settingsMusic;
	
	public TextMesh settingsBattleScreenshotMode;
	
	public TextMesh settingsGraphics;
	
	public TextMesh settingsControls;
	public TextMesh settingsFullReset;
	
	public GameObject infoMenu;
	public TextMesh versionInfoText;
	
	public TextMesh creditRolesInfoText;
	public TextMesh creditNamesInfoText;
	
	public GameObject connectionMenu;
	public TextMesh connectionInfoText;
	
	public GameObject dailyLimitMenu;
	public TextMesh dailyLimitInfoText;
	public TextMesh dailyLimitTimeInfoText;
	public TextMesh buyStatusInfoText;
	
	public TextMesh buyDiamondsTip;
	public TextMesh buyDiamondsBack;
	public GameObject buyDiamondItems;
	
	private bool ratingDisabled = false;
	private float diamondCount = 0.0f;
	
	public GameObject rateMenu;
	
	public Color infoTextColor;
	
	private enum ConnectionReturnMode
	{
		TryAgain,
		BuyDiamonds,
		Exit
	}
	
	private enum DailyLimitReturnMode
	{
		BuyDiamonds,
		Exit,
		BreakOver
	}
	
	private ConnectionReturnMode connectionReturnMode;
	
	private DailyLimitReturnMode dailyLimitReturnMode = DailyLimitReturnMode.Exit;
	
	/// <summary>
	/// Gates all touch handling in Update while menus animate.
	/// </summary>
	private bool menuItemsActive = false;


	void Awake() 
	{
		// If an old demo scene exists remove it.
		GameObject democamera = GameObject.Find("/DemoCamera");
		if(democamera!=null)
		{
			Destroy(democamera);
		}
		
		// Make sure the menuitems-gameobject is enabled while initializing.
		mainMenuItemsGameObject.SetActive(true);	
		
		DontDestroyOnLoad(mainMenuGameObject);
		
		GameObject cameraGameObject = GameObject.Find("/MainMenu/MainMenuCamera");
		if(cameraGameObject == null)
		{
			Debug.LogError("Cannot find mainmenu camera");
			return;
		}
		menuCamera = cameraGameObject.GetComponent<Camera>();
		
		if(settingsMenu==null)
		{
			Debug.LogError("SettingsMenu not set.");
		}
		if(settingsMusic==null)
		{
			Debug.LogError("Settings music text not set.");
		}
		if(settingsGraphics==null)
		{
			Debug.LogError("Settings graphics text not set.");
		}
		if(settingsControls==null)
		{
			Debug.LogError("Settings controls text not set.");
		}
		if(settingsFullReset==null)
		{
			Debug.LogError("Settings full-reset text not set.");
		}
		if(settingsBattleScreenshotMode==null)
		{
			Debug.LogError("Settings battle-screenshot text not set.");
		}

		if(infoMenu==null)
		{
			Debug.LogError("Info menu not set.");
		}
		
		if(connectionMenu==null)
		{
			Debug.LogError("Connection menu not set.");
		}
		if(dailyLimitMenu==null)
		{
			Debug.LogError("Daily limit menu not set.");
		}
				
		if(buyDiamondItems==null)
		{
			Debug.LogError("Buy diamond items not set.");
		}
		if(buyStatusInfoText==null)
		{
			Debug.LogError("Buy status info text not set.");
		}
		if(buyDiamondsTip==null)
		{
			Debug.LogError("Buy tip text not set.");
		}
		
		if(rateMenu==null)
		{
			Debug.LogError("Rate menu not set.");
		}
		
		// Every menu is switched on before GetComponentsInChildren runs below, because that call
		// skips inactive objects. Their MenuItemControllers would otherwise never get the select
		// listener. The menus are switched off again further down.
		weaponInfoMenuGameObject.SetActive(true);	// "Back"-button is almost always enabled
		weaponInfoBack.gameObject.SetActive(true);
		
		buyMenu.SetActive(true);
		
		infoMenu.SetActive(true);
		
		connectionMenu.SetActive(true);
		
		dailyLimitMenu.SetActive(true);
		
		settingsMenu.SetActive(true);
		
		rateMenu.SetActive(true);
		
		LoadWeaponItems();
		
		// Get list of all menu items from mainmenu
		// so all possible menu items object is on the list
		menuItems = gameObject.GetComponentsInChildren<MenuItemController>();
		
		// Get reference to gestureReader and
		// initialize it and register movehandler.
		touchScreenGestureReader = gameObject.GetComponent<TouchScreenGestureReader>();
		if(touchScreenGestureReader == null)
		{
			Debug.LogWarning("MainMenuController - gameobject doesn't contain gesture reader.");
		}
		else
		{
			// Add handler method from this class 
			// to the gesturereader so we will get
			// notified when user moves their fingers. 
			touchScreenGestureReader.RegisterPressHandler(new TouchScreenGestureReader.PressHandler(MoveHandler));
			touchScreenGestureReader.RegisterReleaseHandler(new TouchScreenGestureReader.ReleaseHandler(MoveHandler));
			touchScreenGestureReader.RegisterMoveHandler(new TouchScreenGestureReader.MoveHandler(MoveHandler));
		}
		
		// Register select-event to all menuItems (they just have set-unset-event by default)
		foreach(MenuItemController menuItem in menuItems)
		{
			menuItem.SelectedEvent += new MenuItemController.EventHandler(menuItemSelectedListener);
		}
		
		// Rest position that every overlay slides into.
		menuItemsTargetPosition = mainMenuItemsGameObject.transform.localPosition;
		
		// Set all menu items to their start positions.
		foreach(MenuItemController item in menuItems)
		{
			item.SetStartPosition();
		}
		
		Transform rateInfo = rateMenu.transform.Find("RateInfo");
		if(rateInfo)
		{
			rateInfo.gameObject.renderer.material.color = infoTextColor;
		}
		
		
		if(weaponInfoStats==null)
		{
			Debug.LogError("Weapon stats not set");
		}
		
		if(fenvizoTitleBGText==null)
		{
			Debug.LogError("fenvizoTitleBGText not set");
		}
		fenvizoTitleBGText.gameObject.renderer.material.color = new Color(1f, 1f, 1f, 0.5f);

		if(weaponInfoStatsType==null)
		{
			Debug.LogError("Weapon stats type not set");
		}
		weaponInfoStatsType.gameObject.renderer.material.color = infoTextColor;
		
		if(weaponInfoStatsValue==null)
		{
			Debug.LogError("Weapon stats value not set");
		}
		weaponInfoStatsValue.gameObject.renderer.material.color = infoTextColor;
		
		if(versionInfoText==null)
		{
			Debug.LogError("Version info text not set.");
		}
		if(dailyLimitTimeInfoText==null)
		{
			Debug.LogError("Daily limit time info text not set.");
		}
		if(dailyLimitInfoText==null)
		{
			Debug.LogError("Daily limit info text not set.");
		}
		dailyLimitTimeInfoText.gameObject.renderer.material.color
			= infoTextColor;
		dailyLimitInfoText.gameObject.renderer.material.color
			= infoTextColor;
		
		connectionInfoText.gameObject.renderer.material.color
			= infoTextColor;
		
		buyStatusInfoText.gameObject.renderer.material.color
			= infoTextColor;
		buyStatusInfoText.gameObject.SetActive(false);
		
		buyDiamondsTip.gameObject.renderer.material.color
			= infoTextColor;
		
		versionInfoText.text = "Version "+Singleton<GameManager>.Instance.GetFullVersion();
		UpdateCreditText();
		creditRolesInfoText.gameObject.renderer.material.color
			= infoTextColor;
		creditNamesInfoText.gameObject.renderer.material.color
			= infoTextColor;
		
		weaponInfoMenuGameObject.SetActive(false);
		weaponInfoBack.gameObject.SetActive(false);
		
		if(mainMenuDirectionalLight==null)
		{
			Debug.LogError("Light not set.");
			return;
		}
		
		
		mainMenuDirectionalLight.SetActive(true);	// Always enabled
		
		buyMenu.SetActive(false);	
		
		infoMenu.SetActive(false);		
		
		rateMenu.SetActive(false);	
		
		connectionMenu.SetActive(false);	
		
		dailyLimitMenu.SetActive(false);
		
		settingsMenu.SetActive(false);
		
		
		// Other stuff
		diamondsGameY = diamondsText.guiText.pixelOffset.y;
		// The hidden position is 160 pixels above the shown one.
		diamondsHideY = diamondsGameY+160.0f;
	}
	
	/// <summary>
	/// Makes one clone of the template per weapon, in allWeapons order. weaponNumber equals the
	/// clone's list index, and SetSelectedWeapon uses it to compute the scroll offset.
	/// </summary>
	private void LoadWeaponItems()
	{
		// Find direct-child
		weapons = mainMenuItemsGameObject.transform.Find("Weapons");
		if(weapons==null)
		{
			Debug.LogError("Cannot find weapons gameobject");
			return;
		}
		
		weaponsOrigo = weapons.transform.localPosition;
		
		// Find direct-child
		Transform weaponItemTemplate = weapons.Find("WeaponItemTemplate");
		if(weaponItemTemplate==null)
		{
			Debug.LogError("Cannot find weaponItemTemplate gameobject");
			return;
		}
		
		int weaponIndex = 0;
		float weaponPositionX = 0;
		scrollMaxX =  weaponItemTemplate.transform.localPosition.x;
		weaponItemChosenWorldPosition = weaponItemTemplate.gameObject.transform.position;
		foreach(Weapon weapon in Singleton<GameManager>.Instance.allWeapons)
		{
			GameObject weaponItemObject = Instantiate(weaponItemTemplate.gameObject) as GameObject;
			weaponItemObject.SetActive(true);
			weaponItemObject.transform.parent = weapons;
			Vector3 weaponItemTemplateTransform = weaponItemTemplate.transform.localPosition;
			// Item x is the template x plus index times 8.45. For example, index 3 gives templateX
			// + 25.35.
			weaponPositionX = weaponItemTemplateTransform.x+weaponIndex*weaponItemXdiff;
			weaponItemObject.transform.localPosition = new Vector3(weaponPositionX, weaponItemTemplateTransform.y, weaponItemTemplateTransform.z);
			
			// Overwritten on every pass, so after the loop it holds the negated x of the last
			// item.
			scrollMinX = -1f*weaponPositionX;
			
			WeaponItem weaponItem = weaponItemObject.GetComponent<WeaponItem>();
			if(weaponItem==null)
			{
				Debug.LogError("weapon item component missing.");
				return;
			}
			
			// Set properties
			weaponItem.Weapon = weapon;
			
			bool weaponAvailable = IsWeaponAvailable(weapon);
			
			// Add weapon to list
			weaponItems.Add(weaponItem);
			
			weaponItem.SetWeaponAvailable(weaponAvailable);
			weaponItem.weaponNumber = weaponIndex;
			
			// Rename unique
			weaponItemObject.name = "WeaponItem_"+weapon.name;
			
			weaponIndex++;
		}
		
		// Adjust scroll area size
		weaponsScrollArea.size = new Vector3(weaponsScrollArea.size.x*(weaponIndex+1), weaponsScrollArea.size.y, weaponsScrollArea.size.z);
		// The size above is widened to (count + 1) times the template width. Here the centre moves
		// by half of first x plus last x, putting it over the middle of the row. For example, the
		// span 0..25.35 moves it by 12.675.
		Vector3 swp = weaponsScrollArea.transform.localPosition;
		weaponsScrollArea.transform.localPosition
			= new Vector3(swp.x+0.5f*(weaponItemTemplate.transform.localPosition.x+weaponPositionX), swp.y, swp.z);

		// Set weapon info as copy of the weapon item template
		Transform weaponInfoWeaponPosition = weaponInfoMenuGameObject.transform.Find("WeaponInfo_WeaponPosition"); 
		if(weaponInfoWeaponPosition==null)
		{
			Debug.LogError("Could not find weapon position");
			return;
		}
		GameObject weaponInfoWeaponPositionObject = weaponInfoWeaponPosition.gameObject;
		
		
		// Weapon info shows its own copy of the template, named "WeaponInfoItem". That name does
		// not match the "WeaponItem_" prefix, and the copy is made not pressable.
		GameObject weaponInfoObject = Instantiate(weaponItemTemplate.gameObject) as GameObject;
		weaponInfoObject.transform.parent = weaponInfoWeaponPositionObject.transform;
		weaponInfoObject.transform.localPosition = Vector3.zero;
		
		weaponInfoItem = weaponInfoObject.GetComponent<WeaponItem>();
		if(weaponInfoItem==null)
		{
			Debug.LogError("weapon item component missing.");
			return;
		}
		weaponInfoItem.gameObject.name = "WeaponInfoItem";
		weaponInfoItem.gameObject.SetActive(true);
		weaponInfoItem.isPresseable = false;	// Disable pressing
		
		// Disable original weapon item template
		weaponItemTemplate.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Compares by reference against the team's weapon list.
	/// </summary>
	private bool IsWeaponAvailable(Weapon weapon)
	{
		FenvizoTeam playerTeam = Singleton<CampaignManager>.Instance.playersTeam;
		if(playerTeam==null)
		{
			Debug.LogError("Players team is null");
			return false;
		}
		foreach(Weapon teamWeapon in playerTeam.weapons)
		{
			if(weapon==teamWeapon)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Each frame the shown count eases toward the team's diamonds, and the rounded value is
	/// displayed.
	/// </summary>
	private void UpdateDiamonds()
	{
		if(diamondsText)
		{
			if(diamondCount!=Singleton<CampaignManager>.Instance.playersTeam.diamonds)
			{
				diamondCount = iTween.FloatUpdate(diamondCount, Singleton<CampaignManager>.Instance.playersTeam.diamonds, 1.0f); 
			}
			diamondsText.Number = Mathf.RoundToInt(diamondCount);
		}
	}
	
	private void UpdateWeaponList(bool updateDefaultWeapon = true)
	{
		// Set images on/off depending are weapons available or not
		bool setFirstAsSelected = false;
		if(updateDefaultWeapon && chosenWeaponItem==null)
		{
			setFirstAsSelected = true;
		}
		foreach(WeaponItem weaponItem in weaponItems)
		{
			bool weaponAvailable = IsWeaponAvailable(weaponItem.Weapon);
			weaponItem.SetWeaponAvailable(weaponAvailable);
			
			weaponItem.gameObject.SetActive(true);
			
			// Set default weapon selection (latest available weapon)
			if(setFirstAsSelected)
			{
				if(weaponAvailable)
				{
					chosenWeaponItem = weaponItem;
				}
			}
		}
		
		// Move default selection to the next locked weapon
		if(setFirstAsSelected)
		{
			// Second pass: moves the default from the last available weapon to the first locked
			// weapon after it. If no locked weapon follows, it takes the last locked weapon before
			// it. For example, availability [yes, yes, no, no] chooses index 2, and [no, yes, yes]
			// chooses index 0.
			bool previousWasChosen = false;
			WeaponItem previousAvailableWeapon = null;
			foreach(WeaponItem weaponItem in weaponItems)
			{
				if(previousWasChosen && !IsWeaponAvailable(weaponItem.Weapon))
				{
					previousAvailableWeapon = weaponItem;
					previousWasChosen = false;
					break;
				}
				if(weaponItem==chosenWeaponItem)
				{
					previousWasChosen = true;
				}
			}
			if(previousAvailableWeapon==null)	// Could not find it after the chosen one, search from beginning
			{
				bool previousWasChosen2 = false;
				WeaponItem previousAvailableWeapon2 = null;
				foreach(WeaponItem weaponItem in weaponItems)
				{
					if(weaponItem==chosenWeaponItem)
					{
						// Exit loop since we passed first-chosen item
						previousAvailableWeapon = previousAvailableWeapon2;
						break;
					}
					if(!IsWeaponAvailable(weaponItem.Weapon))
					{	// Set as latest locked weapon, will be used after loop
						previousAvailableWeapon2 = weaponItem;
					}
				}
			}
			
			// If every weapon is available, the default stays on the last one. If none is
			// available, chosenWeaponItem stays null.
			if(previousAvailableWeapon!=null)
			{
				chosenWeaponItem = previousAvailableWeapon;
			}
		}
	}
	
	/* Updates weapon-list selected and also corrects origo position. */
	private	void SetSelectedWeapon(WeaponItem weaponItem, bool animate = true)
	{
		if(weapons==null)
		{
			Debug.LogError("weapons transform not set.");
			return;
		}
		
		chosenWeaponItem = weaponItem;
		int chosenWeaponItemIndex = weaponItem.weaponNumber;
		// Moves the list left by one spacing per index. For example, item 3 puts the list at origo
		// x - 25.35.
		float scrollXdiff = -1.0f*weaponItemXdiff*chosenWeaponItemIndex;
		Vector3 targetPosition = new Vector3(weaponsOrigo.x+scrollXdiff, weaponsOrigo.y, weaponsOrigo.z);
		if(!animate)
		{
			weapons.transform.localPosition = targetPosition;
			return;
		}

		// Stops the running named tween first, so two MoveTo calls never pull the list toward
		// different targets.
		if(weaponsScrollAnimationRunning)
		{
			iTween.StopByName(weapons.gameObject, "WeaponsScrollAnimation");
			weaponsScrollAnimationRunning = false;
		}
		
		weaponsScrollAnimationRunning = true;
		Hashtable animArgs = new Hashtable();
		animArgs.Add("name", "WeaponsScrollAnimation");
		animArgs.Add("position", targetPosition);
		animArgs.Add("time", 0.3f);
		animArgs.Add("islocal", true);
		animArgs.Add("easetype", "easeInOutQuad");
		animArgs.Add("oncompletetarget", this.gameObject);
		animArgs.Add("oncomplete", "WeaponsScrollAnimationCompleted");
		iTween.MoveTo(weapons.gameObject, animArgs);
	}
	
	
	public void ShowWeaponInfo(WeaponItem weapon, bool animate = false, bool animateFromTop = false)
	{
		chosenWeaponItem = weapon;
		if(chosenWeaponItem==null)
		{
			Debug.LogError("ShowWeaponInfo - weapon not chosen");
			return;
		}
		

		weaponInfoMenuGameObject.transform.localPosition = menuItemsTargetPosition;
		
		bool weaponAvailable = chosenWeaponItem.IsWeaponAvailable();
		int playersDiamonds = Singleton<CampaignManager>.Instance.playersTeam.diamonds;
		int weaponCost = chosenWeaponItem.Weapon.diamondCost;
		// Positive means the player is short. For example, a cost of 50 with 48 diamonds gives
		// "You need 2 more diamonds".
		int diamondDiff = weaponCost - playersDiamonds;
		
		if(!weaponAvailable)
		{
			weaponInfoBack.gameObject.SetActive(false);
			
			weaponInfoCancel.gameObject.SetActive(true);
			weaponInfoUnlock.gameObject.SetActive(true);
			
			if(diamondDiff>0)	// Not enough diamonds, unlocking disabled.
			{
				notEnoughDiamondsText.gameObject.SetActive(true);
				if(diamondDiff==1)
				{
					notEnoughDiamondsText.text = "You need "+diamondDiff+" more diamond!";
				}
				else
				{
					notEnoughDiamondsText.text = "You need "+diamondDiff+" more diamonds";
				}
				notEnoughDiamondsText.gameObject.renderer.material.color = chosenWeaponItem.costTextColor;
				
				// Disable "Unlock" menu button
				MenuItemController weaponInfoMenu = weaponInfoUnlock.gameObject.GetComponent<MenuItemController>();
				weaponInfoMenu.isPresseable = false;
				weaponInfoMenu.gameObject.renderer.material.color = disabledTextColor;
				
				weaponInfoBuyDiamonds.gameObject.SetActive(true);
			}
			else	// Enough diamonds, "Not enough diamonds" not shown, "Unlock" enabled
			{
				notEnoughDiamondsText.gameObject.SetActive(false);
				weaponInfoUnlock.gameObject.SetActive(true);
				weaponInfoBuyDiamonds.gameObject.SetActive(false);
				
				// Enable "Unlock" menu button
				MenuItemController weaponInfoMenu = weaponInfoUnlock.gameObject.GetComponent<MenuItemController>();
				weaponInfoMenu.isPresseable = true;
				// The enabled Unlock text takes the Cancel text's colour, which undoes the
				// disabled colour set on an earlier visit.
				weaponInfoMenu.gameObject.renderer.material.color = weaponInfoCancel.gameObject.renderer.material.color;
			}
		}
		else
		{	// Weapon is already unlocked. Back-button
			
			// Hide all unlocking texts and show "Back"
			notEnoughDiamondsText.gameObject.SetActive(false);
			weaponInfoUnlock.gameObject.SetActive(false);
			weaponInfoCancel.gameObject.SetActive(false);
			weaponInfoBack.gameObject.SetActive(true);
			weaponInfoBuyDiamonds.gameObject.SetActive(false);
		}
		
		weaponInfoItem.gameObject.SetActive(true);
		weaponInfoItem.Weapon = chosenWeaponItem.Weapon;
		weaponInfoItem.SetWeaponAvailable(IsWeaponAvailable(chosenWeaponItem.Weapon));
		
		// Update stats
		Translation translation = Singleton<GameManager>.Instance.translation;
		string statsHeader = "Firepower";
		string statsValue = ": ";
		// Only the values are localized; the "Firepower" and "Fire speed" headers are not.
		switch(chosenWeaponItem.Weapon.firePower)
		{
			case Weapon.FirePowerType.Low:
				statsValue += translation.Localize("low");
				break;
			case Weapon.FirePowerType.Medium:
				statsValue += translation.Localize("medium");
				break;
			case Weapon.FirePowerType.High:
				statsValue += translation.Localize("high");
				break;
			case Weapon.FirePowerType.Extreme:
				statsValue += translation.Localize("extreme");
				break;
		}
		
		statsHeader+="\nFire speed";
		statsValue+="\n: "+chosenWeaponItem.Weapon.GetFireSpeedPerSeconds().ToString("0.0")+" rounds/second";
		
		weaponInfoStatsType.text = statsHeader;
		weaponInfoStatsValue.text = statsValue;
		
		mainMenuItemsGameObject.SetActive(false);
		weaponInfoMenuGameObject.SetActive(true);

		// From the top, the whole info menu slides down and input is re-enabled when it finishes.
		// Otherwise only the weapon copy flies in from the gallery item's world position while the
		// stats fade in, and input is left as it was.
		if(animate)
		{
			if(animateFromTop)
			{
				weaponInfoMenuGameObject.transform.localPosition = menuItemsTargetPosition;
				Vector3 p = menuItemsTargetPosition;
				Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
				Hashtable menuItemsArgs = new Hashtable();
				menuItemsArgs.Add("position", targetPosition);
				menuItemsArgs.Add("time", 0.4f);
				menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
				menuItemsArgs.Add("oncompletetarget", this.gameObject);
				menuItemsArgs.Add("islocal", true);
				menuItemsArgs.Add("easetype", "easeOutSine");
				iTween.MoveFrom(weaponInfoMenuGameObject, menuItemsArgs);
				
				ShowDiamondsText();
			}
			else
			{
				Hashtable weaponInfoArgs = new Hashtable();
				weaponInfoArgs.Add("name", "WeaponInfoAnimation");
				weaponInfoArgs.Add("position", chosenWeaponItem.gameObject.transform.position);
				weaponInfoArgs.Add("time", 0.3f);
				weaponInfoArgs.Add("delay", 0.0f);
				weaponInfoArgs.Add("islocal", false);
				weaponInfoArgs.Add("easetype", "easeOutQuad");
				weaponInfoArgs.Add("oncompletetarget", this.gameObject);
				weaponInfoArgs.Add("oncomplete", "ShowWeaponInfoCompleted");
				iTween.MoveFrom(weaponInfoItem.gameObject, weaponInfoArgs);
				
				iTween.FadeFrom(weaponInfoStats, 
					0f, // from
					0.5f //time
					);
			}
			chosenWeaponItem.StopAnimations();
		}
	}
	
	private void ShowWeaponInfoCompleted()
	{
		weaponInfoStatsType.gameObject.SetActive(true);
		weaponInfoStatsValue.gameObject.SetActive(true);
	}

	public void ShowWeaponInfoFromGame(Weapon weapon)
	{
		WeaponItem weaponItem = null;
		foreach(WeaponItem item in weaponItems)
		{
			if(item.Weapon==weapon)
			{
				weaponItem = item;
				break;
			}
		}
		if(weaponItem==null)
		{
			Debug.LogError("Could not find weaponItem by weapon: "+weapon.name);
			return;
		}
		
		weaponInfoMenuGameObject.SetActive(true);
		weaponInfoReturnMode = WeaponInfoReturnMode.Game;
		ShowWeaponInfo(weaponItem, true, true);
	}
	
	private void HideShowWeaponInfo(bool animateToTop = false)
	{
		if(animateToTop)
		{
			HideDiamondsText();
			HideMenu(weaponInfoMenuGameObject, "HideShowWeaponInfoCompleted");
		}
		else
		{
			HideShowWeaponInfoCompleted();
		}
	}
	
	private void HideShowWeaponInfoCompleted()
	{
		weaponInfoMenuGameObject.SetActive(false);
		mainMenuItemsGameObject.SetActive(true);
		// ShowBuyDiamondsMenu sets buyMenuReturnMode to WeaponInfo before it closes weapon info.
		// This check keeps that close from dropping back to the game while the buy menu opens.
		if(weaponInfoReturnMode==WeaponInfoReturnMode.Game 
			&& buyMenuReturnMode!=BuyMenuReturnMode.WeaponInfo)	// Animation return to game when closing weapon info
		{	// Back to game
			Singleton<GameManager>.Instance.BackToGameFromMainmenu();	// Return to game
		}
	}
	
	private void WeaponsScrollAnimationCompleted()
	{
		weaponsScrollAnimationRunning = false;
	}
	
	/// <summary>
	/// Checks run in order: enough diamonds, a team exists, the weapon is not already owned. Only
	/// then are the weapon added, the cost deducted and the config saved.
	/// </summary>
	private void UnlockWeapon()
	{
		if(chosenWeaponItem==null)
		{
			Debug.LogError("Weapon not chosen.");
			return;
		}
		
		int playersDiamonds = Singleton<CampaignManager>.Instance.playersTeam.diamonds;
		int weaponCost = chosenWeaponItem.Weapon.diamondCost;
		int diamondDiff = weaponCost - playersDiamonds;
		
		if(diamondDiff>0)
		{
			Debug.LogError("Not enougn diamonds to unlock weapon.");
			return;
		}
		
		FenvizoTeam playersTeam = Singleton<CampaignManager>.Instance.playersTeam;
		if(playersTeam==null)
		{
			Debug.LogError("Players team is null");
			return;
		}

		Weapon weapon = chosenWeaponItem.Weapon;
		if(playersTeam.weapons.Contains(weapon))
		{
			Debug.LogError("UnlockWeapon - Players team already has weapon: "+weapon.name);
			return;
		}
		playersTeam.weapons.Add(weapon);
		
		Singleton<CampaignManager>.Instance.playersTeam.diamonds -= weaponCost;
		
		// Weapon unlocking audio from full-reload-audio
		if(audio && weapon.reloadAudio)
		{
			audio.PlayOneShot(weapon.reloadAudio);
		}

		SaveLoad.SaveConfig();
		
		// Give weapons to soldiers in army
		if(playersTeam.armies!=null)
		{
			// Each army gives the weapon to its player soldier, or to its best soldier if there is
			// none.
			foreach(FenvizoArmy army in playersTeam.armies.Keys)
			{
				// Use the players soldier or the best soldier of the army.
				GameObject soldierObject = army.playersSoldier;
				if(soldierObject==null)
				{
					soldierObject = army.GetBestSoldier(false);
				}
				if(soldierObject!=null)
				{
					FenvizoSoldier soldier = soldierObject.GetComponent<FenvizoSoldier>();
					if(soldier!=null)
					{
						int ammoCount = 1;	// We don't add extra ammo for soldiers to jump to battle
						soldier.AddWeaponOrAmmo(weapon, ammoCount);
					}
				}
			}
		}
		
		UpdateWeaponList(true);
		
		bool moveToTop = false;
		if(weaponInfoReturnMode==WeaponInfoReturnMode.Game)
		{
			moveToTop = true;
		}
		HideShowWeaponInfo(moveToTop);
	}
	
	
	// Use this for initialization
	void Start()
	{
		// If some other gameobject has fade texture, don't set new.
		if(cameraFadeTexture==null)
		{
			cameraFadeTexture = iTween.CameraTexture(Color.black);
		}
		
		// Move copyright text so that it will appear in the bottom of the screen regardless of aspect-ratio.
		GameObject copyrightObject = GameObject.Find("/MainMenu/Copyright");
		if(copyrightObject==null)
		{
			Debug.LogError("copyright text not found");
		}
		else
		{
			copyrightObject.transform.localPosition = new Vector3(0.5f, -1f*copyrightObject.transform.parent.position.y, 0f);
		}
		
		// Move also the diamond text to top of the screen.
		diamondsText.gameObject.transform.localPosition = new Vector3(0f, -1f*copyrightObject.transform.parent.position.y+1f, 0f);
		
		// Copyright is now hidden
		copyrightObject.SetActive(false);
		
		// Hide full reset button always unless developement-version is done.
		if(!Singleton<GameManager>.Instance.IsDevelopmentVersion())
		{
			settingsFullReset.gameObject.SetActive(false);
		}
		
		UpdateWeaponList(true);
		
		// Placed without animation, so the gallery opens centred on the default weapon.
		SetSelectedWeapon(chosenWeaponItem, false);

		if(Application.loadedLevelName=="MainMenu")
		{	// Opening menu manually in editor
			ShowMainMenu();
		}
	}
		
	/// <summary>
	/// Runs after Awake, so the list already exists. Passing false refreshes the lock states but
	/// keeps the user's selection.
	/// </summary>
	public void OnEnable()
	{
		UpdateWeaponList(false);
	}
	
	// Update is called once per frame
	void Update()
	{
		// Menu key is sent by scripts when 'escape'-key is pressed
		// in the main screen. User is expected to exit the game.
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// The checks go from overlays to weapon info to main items, with the rate menu last.
			// The first active one handles Escape.
			if(buyMenu.activeInHierarchy)
			{	// Go back to main menu
				BackFromBuyMenu();
			}
			else if(infoMenu.activeInHierarchy)
			{	// Go back to main menu
				BackFromInfo();
			}
			else if(connectionMenu.activeInHierarchy)
			{	// Go back (auto-choose exit)
				HideConnectionMenu(ConnectionReturnMode.Exit);
			}
			else if(dailyLimitMenu.activeInHierarchy)
			{	// Go back (auto-choose exit)
				HideDailyLimitMenu(DailyLimitReturnMode.Exit);
			}
			else if(settingsMenu.activeInHierarchy)
			{
				BackFromSettingsMenu();
			}
			else if(weaponInfoMenuGameObject.activeInHierarchy)
			{	// Close weapon info
				HideShowWeaponInfo();
			}
			else if(mainMenuItemsGameObject.activeInHierarchy)
			{
				ExitGame();
			}
			else if(rateMenu.activeInHierarchy)
			{	// Didn't answer
				HandleRate(false, true);
			}
			else
			{
				Debug.LogError("Unknown escape mode");
				ExitGame();
			}
			return;
		}
		
		
		// Update diamonds must be before menuItemsActive-return
		UpdateDiamonds();
		
		// Return if menu items are not usable (animation running)
		if(!menuItemsActive)
		{
			return;
		}
		
		// Get touch-point from the active scroll gesture or from the last gesture.
		Vector3? touchPoint = null;
		// An ongoing scroll gesture wins over the last gesture. Once a drag has started inside the
		// scroll area, it can continue with the finger outside it.
		if(scrollMove!=null && !scrollMove.endTime.HasValue)
		{	// With weapongallery, want to allow scrolling without moving inside scroll-area
			touchPoint = scrollMove.lastTouch.position;
		}
		else if(lastMove!=null && !lastMove.endTime.HasValue)
		{
			touchPoint = lastMove.lastTouch.position;
		}
		
		// Check hit of scrollable area
		if(mainMenuItemsGameObject.activeInHierarchy)
		{	// Support weapon scrolling only in normal weapon items view
			if(touchPoint!=null)
			{
				Ray ray = menuCamera.ScreenPointToRay((Vector3)touchPoint);
				RaycastHit hit;
				if(weaponsScrollArea.Raycast(ray, out hit, 1000f))
				{	// Hit scroll area
					
					if(scrollMove==null)	// Use last move as scroll move
					{
						scrollMove = lastMove;
					}
					// On the first hit of a drag, the list position and the hit point become the
					// reference. Any leftover kinetic scroll or pending snap is cancelled.
					if(scrollStartTouchpoint==null)
					{
						kineticScroll = false;
						snapScrollAllowed = false;
						weaponListSelectedPosition = weapons.transform.localPosition;
						scrollStartTouchpoint = hit.point;
					}
					else
					{
						scrollPrevTouchpoint = scrollTouchpoint;
						scrollTouchpoint = hit.point;
						
						if(scrollStartTouchpoint==null)
						{
							Debug.LogError("start touchpoint not set.");
							return;
						}
						Vector3 dragPoint1 = (Vector3)scrollStartTouchpoint;
						Vector3 dragPoint2 = (Vector3)scrollTouchpoint;
						
						float oldX = weapons.transform.position.x;
						scrollDistance = dragPoint2.x - dragPoint1.x;
						// The list position is the position at drag start plus the total x
						// distance from the first hit point, not a sum of per-frame steps, so
						// rounding never builds up over a long drag. For example, a start of 2.0
						// and a finger now 1.5 units left of where it began gives 0.5.
						weapons.transform.localPosition = weaponListSelectedPosition	
							+ new Vector3(scrollDistance, 0f, 0f);
						
						float diffX = weapons.transform.position.x - oldX;
						// scrollSpeed keeps the last non-zero frame delta, and
						// kineticScrollSetFrame marks when it was taken. A finger held still for a
						// few frames therefore does not zero the fling speed, but the 5-frame
						// check on release still rules it out.
						if(diffX==0)	// Scroll didn't move, don't use latest diff for speed-calculations
						{
						}
						else
						{
							scrollSpeed = diffX;
							kineticScrollSetFrame = Time.frameCount;
						}
						prevScrollDistance = scrollDistance;
					}
				}
			}
			else
			{
				if(scrollStartTouchpoint!=null && scrollTouchpoint!=null)
				{	// Kinetic scroll if player flung the screen, allow kinetic only once.
					// A release within 5 frames of the last real movement counts as a fling and
					// starts kinetic scrolling. A slower release only snaps, and only when the
					// list ended up outside scrollMinX..scrollMaxX.
					if((Time.frameCount - kineticScrollSetFrame)<=5)
					{
						kineticScroll = true;
					}
					else
					{
						float pos = weapons.gameObject.transform.localPosition.x;
						if(pos>scrollMaxX || pos<scrollMinX)
						{
							snapScrollAllowed = true;
						}
					}
				}
				if(kineticScroll)
				{
					// Each frame the speed is multiplied by 0.94. Past either limit it is
					// multiplied by 0.75 instead, and once it is under 0.05 the scroll stops and
					// snaps. For example, 1.0 falls below 0.05 after about 11 out-of-range frames,
					// since 0.75^11 is about 0.042.
					float fric = 0.94f;
					float newPos = weapons.gameObject.transform.localPosition.x;
					if(newPos>scrollMaxX || newPos<scrollMinX)
					{	// Stronger friction if limits was exceeded
						fric = 0.75f;
						if(Mathf.Abs(scrollSpeed)<0.05f)
						{
							snapScrollAllowed = true;
							kineticScroll = false;
						}
					}
					scrollSpeed*=fric;
					weapons.transform.localPosition += new Vector3(scrollSpeed, 0f, 0f);
				}
				else
				{
					kineticScroll = false;
				}
				
				if(!kineticScroll && snapScrollAllowed)
				{	// Force snap-scroll if needed
					float weaponXq = 0f;
					float shortestDiff = -1;
					WeaponItem shortestDiffWeaponItem = null;
					// Snap picks the item whose world x is nearest the template's original world
					// x, then centres it through SetSelectedWeapon. The first item is always taken
					// when nothing is chosen yet, so the -1 start value is never compared.
					foreach(WeaponItem weaponItem in weaponItems)
					{
						float weaponXdiff = weaponItem.gameObject.transform.position.x + weaponXq 
							- weaponItemChosenWorldPosition.x;
						if(weaponXdiff<0)
						{
							weaponXdiff*=-1f;
						}
						
						if(shortestDiffWeaponItem==null || weaponXdiff<shortestDiff)
						{
							shortestDiff = weaponXdiff;
							shortestDiffWeaponItem = weaponItem;
						}
					}
					SetSelectedWeapon(shortestDiffWeaponItem, true);
					snapScrollAllowed = false;
				}
				
				// Cleared on every frame without a touch, so the next touch in the scroll area
				// starts a new drag and re-reads the list position.
				scrollStartTouchpoint = null;
				scrollTouchpoint = null;
				scrollPrevTouchpoint = null;
			}
		} // /activeinhierarchy
		
		// Remove scroll-move if scroll is over
		if(scrollMove!=null && scrollMove.endTime.HasValue)
		{
			// A scroll gesture is dropped only once it has ended, so it outlives frames without a
			// touch point.
			scrollMove = null;
		}
		
		// Menuitem update
		if(lastMove!=null)
		{
			// On release, only an item that is still pressed under the finger gets released. On
			// touch, the item under the finger is pressed and every other item is unpressed, so
			// sliding the finger moves the press.
			if(lastMove.endTime.HasValue)
			{	// Touch up, release menu item
				MenuItemController releasedMenuItem = GetMenuItemController(lastMove.lastTouch.position);
				if(releasedMenuItem!=null && releasedMenuItem.IsPressed())
				{	
					releasedMenuItem.SetReleased();
				}
			}
			else
			{	// Touch down, mark menu item pressed
				MenuItemController pressedItem = GetMenuItemController(lastMove.lastTouch.position);
				if(pressedItem!=null)
				{
					// Animate sound, animation and other effects
					if(!pressedItem.IsPressed())
					{
						pressedItem.SetPressed();
					}
				}
				
				// Make sure only current menu item is currently pressed
				foreach(MenuItemController menuItemController in menuItems)
				{
					if(menuItemController!=pressedItem && menuItemController.IsPressed())
					{
						menuItemController.SetUnPressed();
					}
				}
			}
			
			// Consumed here, so each press, move or release event is handled once and the next one
			// comes from MoveHandler.
			lastMove = null;
		}
	}
	
	/// <summary>
	/// Looks for MenuItemController on the hit object and then on its direct parent only.
	/// </summary>
	private MenuItemController GetMenuItemController(Vector3 screenPosition)
	{
		// Raycast to see what was touched.
		Ray ray = menuCamera.ScreenPointToRay(screenPosition);
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit))
		{
			// Get component of this object.
			MenuItemController menuItemcontroller = hit.transform.gameObject.GetComponent<MenuItemController>();
			if(menuItemcontroller==null && hit.transform.parent!=null)
			{	// Object doesn't have component, search from parent.
				menuItemcontroller = hit.transform.parent.gameObject.GetComponent<MenuItemController>();
			}
			return menuItemcontroller;
		}
		
		return null;
	}
	
	/// <summary>
	/// Registered for press, release and move alike. Only the latest gesture is kept, and a set
	/// endTime marks a release.
	/// </summary>
	public void MoveHandler(int fingerId, GestureInfo gesture) 
	{
		lastMove = gesture;
	}
	
	// Method to call when user selects a menu item (animations already done).
	private void menuItemSelectedListener(MenuItemController menuItemController)
	{
		// Dispatch is by GameObject name, so renaming a menu object in the scene silently
		// disconnects its action.
		if(menuItemController.gameObject.name=="MenuItem_Start")
		{	//////////////////////////// Start
			HideMainMenu("StartGame");			
		}
		else if(menuItemController.gameObject.name=="MenuItem_Exit")
		{	//////////////////////////// Exit
			ExitGame();
		}
		else if(menuItemController.gameObject.name=="WeaponInfo_Cancel"
			|| menuItemController.gameObject.name=="WeaponInfo_Back")
		{	//////////////////////////// Weapon exit
			
			// Something makes cancel and back stuck to pressed state.
			menuItemController.StopAnimations();
			
			bool moveToTop = false;
			if(weaponInfoReturnMode==WeaponInfoReturnMode.Game)
			{
				moveToTop = true;
			}
			HideShowWeaponInfo(moveToTop);
		}
		else if(menuItemController.gameObject.name=="MenuItem_Buy")
		{	//////////////////////////// Buy
			ShowBuyDiamondsMenu();
		}
		else if(menuItemController.gameObject.name=="WeaponInfo_Buy")
		{	//////////////////////////// Weapon-info - Buy diamonds
			HideMenu(weaponInfoMenuGameObject, "ShowBuyDiamondsMenuWithDefaultParameter");
			HideDiamondsText();
		}
		else if(menuItemController.gameObject.name=="MenuItem_Settings")
		{	/////////////////////////// Settings
			HideMainMenu("ShowSettingsMenu");
		}
		else if(menuItemController.gameObject.name=="Settings_Back")
		{	/////////////////////////// Settings back
			BackFromSettingsMenu();
		}
		else if(menuItemController.gameObject.name=="Settings_Restart_Campaign")
		{	/////////////////////////// Settings - Campaign restart
			RestartCampaign();
		}
		else if(menuItemController.gameObject.name=="Settings_Music")
		{	/////////////////////////// Setting - Toggle music
			ToggleMusic();
		}
		else if(menuItemController.gameObject.name=="Settings_Graphics")
		{	/////////////////////////// Setting - Toggle graphics
			ToggleGraphicsLevel();
		}
		else if(menuItemController.gameObject.name=="Settings_Controls")
		{	/////////////////////////// Setting - Toggle controls
			ToggleControls();
		}
		else if(menuItemController.gameObject.name=="Settings_Screenshots")
		{	/////////////////////////// Setting - Change battle screenshot mode
			ChangeSettingsBattleScreenshotMode();
		}
		else if(menuItemController.gameObject.name=="Settings_Full_Reset")
		{	/////////////////////////// Setting - full reset
			FullResetGame();
		}
		else if(menuItemController.gameObject.name=="Rate_Yes")
		{	/////////////////////////// Rate - Yes-option
			HandleRate(true, false);
		}
		else if(menuItemController.gameObject.name=="Rate_No")
		{	/////////////////////////// Rate - No-option
			HandleRate(false, true);
		}
		else if(menuItemController.gameObject.name=="Rate_Never")
		{	/////////////////////////// Rate - Never-option
			HandleRate(false, false);
		}
		else if(menuItemController.gameObject.name=="Connection_Exit")
		{	/////////////////////////// Connection - exit ie. "no"
			HideConnectionMenu(ConnectionReturnMode.Exit);
		}
		else if(menuItemController.gameObject.name=="Connection_TryAgain")
		{	/////////////////////////// Connection - exit ie. "retry"
			HideConnectionMenu(ConnectionReturnMode.TryAgain);
		}
		else if(menuItemController.gameObject.name=="Connection_BuyDiamonds")
		{	/////////////////////////// Connection - buy diamonds
			HideConnectionMenu(ConnectionReturnMode.BuyDiamonds);
		}
		else if(menuItemController.gameObject.name=="DailyLimit_Exit")
		{	/////////////////////////// Daily limit - exit ie. "no"
			HideDailyLimitMenu(DailyLimitReturnMode.Exit);
		}
		else if(menuItemController.gameObject.name=="DailyLimit_BuyDiamonds")
		{	/////////////////////////// Daily limit - buy diamonds
			HideDailyLimitMenu(DailyLimitReturnMode.BuyDiamonds);
		}
		else if(menuItemController.gameObject.name=="MenuItem_Info")
		{	/////////////////////////// Info
			HideMainMenu("ShowInfo");
		}
		else if(menuItemController.gameObject.name=="MenuItem_Facebook")
		{	/////////////////////////// Facebook
			Singleton<Share>.Instance.LaunchFacebook();
		}
		else if(menuItemController.gameObject.name=="WeaponInfo_Unlock")
		{	//////////////////////////// Weapon-info - unlock weapon
			UnlockWeapon();
		}
		else if(menuItemController.gameObject.name=="Info_Back")
		{	//////////////////////////// Info exit
			BackFromInfo();
		}
		else if(menuItemController.gameObject.name.StartsWith("WeaponItem_"))
		{	//////////////////////////// Weapon item selected
			
			WeaponItem weaponItem = menuItemController.gameObject.GetComponent<WeaponItem>();
			if(weaponItem==null)
			{
				Debug.LogError("Cannot find weapon item component.");
			}
			else
			{
				// A weapon item opens info only for a tap: less than 0.3 units of scroll and a
				// press no longer than the reader's single-tap limit. Anything else is treated as
				// the end of a drag.
				if(scrollDistance>-0.3f && scrollDistance<0.3f
					&& (Time.time - weaponItem.pressTime) <=touchScreenGestureReader.singleTapTimeLimit)
				{
					chosenWeaponItem.StopAnimations();
					weaponInfoReturnMode = WeaponInfoReturnMode.MainMenu;
					ShowWeaponInfo(weaponItem, true, false);
					kineticScroll = false;
				}
				else
				{	// Distance of scroll.. don't show weapon, just release item.
					weaponItem.SetUnPressed();
				}
			}
		}
		else if(menuItemController.gameObject.name=="BuyDiamondsCancel")
		{	//////////////////////////// Buy diamonds cancel
			BackFromBuyMenu();
		}
		else if(menuItemController.gameObject.name=="BuyStatus_Ok")
		{	//////////////////////////// Buy diamonds diamonds OK (hide buy status info)
			HideBuyStatusMenu();
		}
		else if(menuItemController.gameObject.name.StartsWith("BuyDiamonds_"))
		{	//////////////////////////// Buy diamonds items

			BuyDiamonds buyComponent 
				= menuItemController.gameObject.GetComponent<BuyDiamonds>();
			if(buyComponent==null)
			{
				Debug.LogError("Buy-component not found.");
				return;
			}
			
			BuyDiamonds(buyComponent);
			
		}
	}
	
	/// <summary>
	/// Music fades only when the app will quit straight away, that is when the rating question is
	/// not asked. The rate menu fades music itself.
	/// </summary>
	private void ExitGame()
	{
		// Animate menuitems to disappear
		HideMainMenu("ExitGame2");
		
		// If quitting, fade out music
		if(ratingDisabled || !Singleton<GameManager>.Instance.AskAppRating())
		{
			Singleton<MusicPlayer>.Instance.FadeOut(0.85f);
		}
	}
	
	/// <summary>
	/// ratingDisabled is set by the connection and daily limit menus, and makes exit skip the
	/// rating question.
	/// </summary>
	private void ExitGame2()
	{
		if(ratingDisabled)
		{
			Application.Quit();
			return;
		}
		
		if(Singleton<GameManager>.Instance.AskAppRating())
		{	// Show rating dialog
			ShowRateMenu();
		}
		else
		{	// Rating is not asked. Save configuration anyway if rating is still enabled.
			if(Singleton<GameManager>.Instance.askRating)
				SaveLoad.SaveConfig();
			
			Application.Quit();
		}
	}
	
	private void StartGame()
	{
		Singleton<GameManager>.Instance.StartGame();
	}
	
	
	/** 
	 * Show main menu with a slide-in animation.
	 */
	public void ShowMainMenu()
	{
		// Input stays blocked until the slide-in finishes and SetMenuItemsActive runs.
		kineticScroll = false;
		
		// Menuitems become active when the animation is completed
		menuItemsActive = false;
		
		mainMenuGameObject.SetActive(true);	// Show main menu object.
		mainMenuItemsGameObject.SetActive(true);	// Show main menu items.
		
		mainMenuItemsGameObject.transform.localPosition = menuItemsTargetPosition;
		
		// Animate menu slide from top		
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(mainMenuItemsGameObject, menuItemsArgs);	
		
		// The count is set straight to the real value, so opening the menu shows no count-up
		// animation.
		diamondCount = Singleton<CampaignManager>.Instance.playersTeam.diamonds;
		diamondsText.Number = Mathf.RoundToInt(diamondCount);
		ShowDiamondsText();
		
		UpdateWeaponList(true);	// Show correct status in case campaign has started
	}
	
	private void ShowDiamondsText()
	{
		Hashtable ht = new Hashtable();
		ht.Add("from", 0f);
		ht.Add("to", 1f);
		ht.Add("easetype", "easeOutSine");
		ht.Add("time", 0.4f);
		ht.Add("onupdate", "SetDiamondsY");
		
		iTween.ValueTo(this.gameObject, ht);
	}
	
	/// <summary>
	/// t = 0 is the hidden Y and t = 1 the shown Y. Lerp at t = 0 returns diamondsHideY exactly,
	/// which the equality check in HideDiamondsText relies on.
	/// </summary>
	private void SetDiamondsY(float t)
	{
		//===== set diamonds y
		float diamondsX = diamondsText.guiText.pixelOffset.x;
		float diamondsY = Mathf.Lerp(diamondsHideY, diamondsGameY, t);
		diamondsText.guiText.pixelOffset = new Vector2(diamondsX, diamondsY);
	}
	
	private void SetMenuItemsActive()
	{
		menuItemsActive = true;
	}


	public void HideMainMenu(string oncompletefunction)
	{
		HideMenu(mainMenuItemsGameObject, oncompletefunction);
		
		HideDiamondsText();
	}
	
	/** In the main menu screen, hide diamonds gui. */
	private void HideDiamondsText()
	{
		// Skipped when already at the hidden Y or inactive, so a second hide does not replay the
		// animation.
		if(diamondsText==null 
			|| !diamondsText.gameObject.activeInHierarchy
			|| diamondsText.guiText.pixelOffset.y==diamondsHideY)
		{	// Already hidden
			return;
		}
		
		// Animate diamonds gui to hide.
		Hashtable ht = new Hashtable();
		ht.Add("from", 1f);
		ht.Add("to", 0f);
		ht.Add("easetype", "easeOutSine");
		ht.Add("time", 0.4f);
		ht.Add("delay", 0.1f);
		ht.Add("onupdate", "SetDiamondsY");
		
		iTween.ValueTo(this.gameObject, ht);
	}
	
	/// <summary>
	/// Moves the menu 25 units up relative to where it is, and leaves input blocked until a show
	/// animation calls SetMenuItemsActive. It never deactivates the menu; the named callback has to
	/// do that.
	/// </summary>
	private void HideMenu(GameObject menuObject, string oncompletefunction)
	{
		// When animation is done, set menu items again active
		menuItemsActive = false;
		
		// Animate menu to hide
		Hashtable animArgs = new Hashtable();
		animArgs.Add("y", 25f);
		animArgs.Add("islocal", true);
		animArgs.Add("time", 0.9f);
		animArgs.Add("oncomplete", oncompletefunction);
		animArgs.Add("oncompletetarget", this.gameObject);
		animArgs.Add("easetype", "easeInOutQuad");
		iTween.MoveAdd(menuObject, animArgs);
	}
	
	
	/// <summary>
	/// iTween calls oncomplete methods by name without arguments, so this wrapper supplies the
	/// default return mode.
	/// </summary>
	private void ShowBuyDiamondsMenuWithDefaultParameter()
	{
		ShowBuyDiamondsMenu();
	}
	
	/// <summary>
	/// From weapon info, that menu is closed at once and the buy menu shows right away. With an
	/// explicit mode, the buy menu shows right away with that mode. Otherwise the main menu slides
	/// out first.
	/// </summary>
	public void ShowBuyDiamondsMenu(BuyMenuReturnMode returningMode = BuyMenuReturnMode.None)
	{
		// Show-items, hide-info
		buyDiamondItems.SetActive(true);
		buyStatusInfoText.gameObject.SetActive(false);
		
		// Cancel is always shown.
		buyDiamondsBack.text = "Cancel";
		buyDiamondsTip.gameObject.SetActive(true);
		
		// Hide previous menus
		if(weaponInfoMenuGameObject.activeInHierarchy)
		{	/* WeaponInfo opened first than BuyMenu */ 
			buyMenuReturnMode = BuyMenuReturnMode.WeaponInfo;
			HideShowWeaponInfo(false);
			ShowBuyDiamondsMenu2();
		}
		else if(returningMode!=BuyMenuReturnMode.None)
		{	/* When opening buyItem-menu in this menu, behave same way than when it's called
			in some other context.. however setting correct returning mode. */
			buyMenuReturnMode = returningMode;
			ShowBuyDiamondsMenu2();
		}
		else 
		{	/* BuyItem-menu starts as main-menu item, Hide main-menu */
			buyMenuReturnMode = BuyMenuReturnMode.MainMenu;
			HideMainMenu("ShowBuyDiamondsMenu2");
		}
	}
	
	private void BackFromBuyMenu()
	{
		HideMenu(buyMenu, "BackFromBuyMenu2");
		
		HideDiamondsText();
	}
	
	/// <summary>
	/// Where this goes depends on buyMenuReturnMode. HideBuyStatusMenu also ends here.
	/// </summary>
	private void BackFromBuyMenu2()
	{
		buyMenu.SetActive(false);
		if(buyMenuReturnMode==BuyMenuReturnMode.WeaponInfo)
		{
			// Reset to None before weapon info reopens, so closing it afterwards can return to the
			// game when it was opened from there.
			buyMenuReturnMode = BuyMenuReturnMode.None;
			weaponInfoMenuGameObject.SetActive(true);
			ShowWeaponInfo(chosenWeaponItem, true, true);
			SetMenuItemsActive();						// Make menu items active again
		}
		else if(buyMenuReturnMode==BuyMenuReturnMode.BattleStart)
		{	// Back to game
			buyMenuReturnMode = BuyMenuReturnMode.None;
			Singleton<GameManager>.Instance.BackToGameFromMainmenu();
		}
		else
		{	// Default - Back to main-menu
			mainMenuItemsGameObject.SetActive(true);
			ShowMainMenu();
		}
	}
	
	private void ShowBuyDiamondsMenu2()
	{
		// Hide possible other menu
		mainMenuItemsGameObject.SetActive(false);
		weaponInfoMenuGameObject.SetActive(false);
		
		// Show menu items
		buyMenu.SetActive(true);
		
		// Move menuitems to right position
		buyMenu.transform.localPosition = menuItemsTargetPosition;
				
		// Animate menu slide from top		
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(buyMenu, menuItemsArgs);	
		
		ShowDiamondsText();
	}
	
	/// <summary>
	/// ShowBuyStatusMenu clears the status text before the purchase starts. One second later the
	/// waiting message is written only if no result has replaced that text yet.
	/// </summary>
	public void BuyDiamonds(BuyDiamonds buyComponent)
	{
		int diamonds = buyComponent.diamonds;
		if(diamonds<=0)
		{
			Debug.LogError("diamonds not set.");
			return;
		}
		string id = buyComponent.ItemId;
		
		ShowBuyStatusMenu();
		
		// After the purchase is made (or user cancels it),
		// BuyDiamondsCompleted (or ...Failed) is called by IAPManager.
		
		// Start IAP purchase
		Singleton<IAPManager>.Instance.StartPurchase(id);
		
		// Show waiting info after a while
		Invoke("UpdateBuyWaitingInfoText", 1f);
	}
	
	public void ShowSettingsMenu()
	{
		mainMenuItemsGameObject.SetActive(false);
		
		settingsMenu.SetActive(true);
		
		UpdateMusicText();
		
		UpdateGraphicsText();
		
		UpdateControlsText();
		
		UpdateSettingsBattleScreenshotText();
		
		// Animate menu slide from top		
		settingsMenu.transform.localPosition = menuItemsTargetPosition;
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(settingsMenu, menuItemsArgs);
	}
	
	private void BackFromSettingsMenu()
	{
		HideMenu(settingsMenu, "BackFromSettingsMenu2");
	}
	
	private void BackFromSettingsMenu2()
	{
		settingsMenu.SetActive(false);
		
		mainMenuItemsGameObject.SetActive(true);
		ShowMainMenu();
	}
	
	private void ShowInfo()
	{
		UpdateCreditText();
		
		mainMenuItemsGameObject.SetActive(false);
		
		infoMenu.SetActive(true);
		
		// Animate menu slide from top		
		infoMenu.transform.localPosition = menuItemsTargetPosition;
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(infoMenu, menuItemsArgs);
	}
	
	private void BackFromInfo()
	{
		HideMenu(infoMenu, "BackFromInfo2");
	}
	
	private void BackFromInfo2()
	{
		infoMenu.SetActive(false);
		
		mainMenuItemsGameObject.SetActive(true);
		ShowMainMenu();
	}
	
	/**
	 * Restart campaign, but keep the profile.
	 */
	private void RestartCampaign()
	{
		// Only teamChedirrean's weapons are cleared here. FullResetGame also clears teamArdalean
		// and restores diamonds and gold.
		Singleton<GameManager>.Instance.teamChedirrean.weapons.Clear();
		Singleton<CampaignManager>.Instance.InitCampaign(false);
		
		SaveLoad.SaveGame();
		
		BackFromSettingsMenu();
	}
	
	/**
	 * Empty the profile completely, removing settings
	 * and starting campaign from beginning.
	 */
	private void FullResetGame()
	{
		// Checked again here even though the button is hidden outside development versions.
		if(!Singleton<GameManager>.Instance.IsDevelopmentVersion())
		{	// Shouldn't get here since button is hidden
			Debug.LogError("Trying to do full reset from normal version. Ignoring.");
			return;
		}
		
		// Reset Data-container
		Singleton<GameManager>.Instance.teamArdalean.weapons.Clear();
		Singleton<GameManager>.Instance.teamChedirrean.weapons.Clear();
		Singleton<CampaignManager>.Instance.InitCampaign(false);

		// Reset values
		Singleton<GameManager>.Instance.teamArdalean.diamonds
			= Singleton<GameManager>.Instance.teamArdalean.initDiamonds;
		Singleton<GameManager>.Instance.teamArdalean.gold
			= Singleton<GameManager>.Instance.teamArdalean.initGold;
		Singleton<GameManager>.Instance.teamChedirrean.diamonds
			= Singleton<GameManager>.Instance.teamChedirrean.initDiamonds;
		Singleton<GameManager>.Instance.teamChedirrean.gold
			= Singleton<GameManager>.Instance.teamChedirrean.initGold;
		
		Singleton<GameManager>.Instance.askRating = true;
		Singleton<GameManager>.Instance.gameStartCount = 0;
		Singleton<GameManager>.Instance.Ads = true;
		
		Singleton<GameManager>.Instance.dailyLimitCount = 0;
		Singleton<GameManager>.Instance.dailyLimitWaitingStartTimeSeconds = -1;
		
		SaveLoad.SaveGame();
		
		BackFromSettingsMenu();		// Hide settings overlay
	}
	
	private void UpdateMusicText()
	{
		float musicState = Singleton<MusicPlayer>.Instance.MusicVolume;
		string newText = "Music: ";
		if(musicState>0.0f)
		{
			newText+="On";
		}
		else
		{
			newText+="Off";
		}
		
		settingsMusic.text = newText;
	}
	
	private void UpdateControlsText()
	{
		string newText = "Controls: ";
		if(Singleton<FenvizoInputController>.Instance.InputControlType==FenvizoInputController.ControlType.GestureUI)
		{
			newText += "Swipe+Tap";			
		}
		else
		{
			newText += "Dual sticks";
		}

		settingsControls.text = newText;
	}
	
	private void UpdateGraphicsText()
	{
		string newText = "Graphics: ";
		if(Singleton<GameManager>.Instance.GraphicsLevel==GameManager.GraphicsLevelType.High)
		{
			newText += "High";
		}
		else
		{
			newText += "Normal";
		}

		settingsGraphics.text = newText;
	}
	
	private void UpdateSettingsBattleScreenshotText()
	{
		string newText = "Battle Screenshots: ";
		switch(Singleton<GameManager>.Instance.settingsBattleScreenshotMode)
		{
			case GameManager.BattleScreenshotMode.Auto:
				newText+="Auto";
				break;
			case GameManager.BattleScreenshotMode.On:
				newText+="On";
				break;
			case GameManager.BattleScreenshotMode.Off:
				newText+="Off";
				break;
		}
		settingsBattleScreenshotMode.text = newText;
	}
	
	private void ChangeSettingsBattleScreenshotMode()
	{
		// Cycles Auto, On, Off and back to Auto. autoBattleScreenshots is true for Auto and On.
		switch(Singleton<GameManager>.Instance.settingsBattleScreenshotMode)
		{
			case GameManager.BattleScreenshotMode.Auto:
				Singleton<GameManager>.Instance.settingsBattleScreenshotMode = GameManager.BattleScreenshotMode.On;
				Singleton<GameManager>.Instance.autoBattleScreenshots = true;
				break;
			case GameManager.BattleScreenshotMode.On:
				Singleton<GameManager>.Instance.settingsBattleScreenshotMode = GameManager.BattleScreenshotMode.Off;
				Singleton<GameManager>.Instance.autoBattleScreenshots = false;
				break;
			case GameManager.BattleScreenshotMode.Off:
				Singleton<GameManager>.Instance.settingsBattleScreenshotMode = GameManager.BattleScreenshotMode.Auto;
				Singleton<GameManager>.Instance.autoBattleScreenshots = true;
				break;
		}
		UpdateSettingsBattleScreenshotText();
		
		SaveLoad.SaveConfig();
	}
	
	private void ToggleMusic()
	{
		Singleton<MusicPlayer>.Instance.ToggleMusic(true);
		
		UpdateMusicText();
		
		SaveLoad.SaveConfig();
	}
	
	private void ToggleGraphicsLevel()
	{
		Singleton<GameManager>.Instance.ToggleGraphicsLevel();
		
		UpdateGraphicsText();
		
		SaveLoad.SaveConfig();
	}
	
	private void ToggleControls()
	{
		if(Singleton<FenvizoInputController>.Instance.InputControlType==FenvizoInputController.ControlType.GestureUI)
		{
			Singleton<FenvizoInputController>.Instance.InputControlType = FenvizoInputController.ControlType.DualSticks;
		}
		else
		{
			Singleton<FenvizoInputController>.Instance.InputControlType = FenvizoInputController.ControlType.GestureUI;
		}
		
		UpdateControlsText();
		
		SaveLoad.SaveConfig();
	}
	
	/**
	 * Ask user if should rate the app now.
	 * In menu.
	 */
	private void ShowRateMenu()
	{
		mainMenuItemsGameObject.SetActive(false);
		
		rateMenu.SetActive(true);
		
		// Animate menu slide from top		
		rateMenu.transform.localPosition = menuItemsTargetPosition;
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(rateMenu, menuItemsArgs);
	}
	
	/**
	 * Handle the answer of the rating question.
	 */
	private void HandleRate(bool openRating, bool askAgain)
	{
		// Yes saves "don't ask again", opens the rating and quits. No keeps asking and quits after
		// the hide animation. Never saves "don't ask again" and quits the same way.
		if(openRating)
		{
			// When returning user won't be asked again
			Singleton<GameManager>.Instance.askRating = false;
			SaveLoad.SaveConfig();
				
			// Open the rating in app-store
			Singleton<GameManager>.Instance.OpenRating();
			Application.Quit();
		}
		else
		{
			// When returning user won't be asked again
			if(!askAgain)
			{
				Singleton<GameManager>.Instance.askRating = false;
				SaveLoad.SaveConfig();
			}
			
			HideMenu(rateMenu, "QuitApp");
			
			// Fade out musics
			Singleton<MusicPlayer>.Instance.FadeOut(0.85f);
		}
	}
	
	private void QuitApp()
	{
		Application.Quit();
	}
	
	private void UpdateCreditText()
	{
		// The first two names swap order at random on each call. Roles and names are separate
		// texts whose lines must stay aligned; the blank line after "Game Design:" matches the
		// second name.
		string roles = "Game Design:\n";
		string names = string.Empty;
		string name1 = "Alex Example ";
		string name2 = "Sam Sample ";
		
		if(Random.Range(0,2)==0)
		{
			names = name1+"\n"+name2;
		}
		else
		{
			names = name2+"\n"+name1;
		}
		roles+="\nMusic:\n";
		names+="\nJordan Placeholder\n";
		
		roles+="Illustrations:\n";
		names+="Casey Demo\n";
		
		roles+="3D models:\n";
		names+="Robin Testname\n";
		
		creditRolesInfoText.text = roles;
		creditNamesInfoText.text = names;
	}
	
	/** Animate and show the daily limit menu. */
	public void ShowDailyLimitMenu()
	{
		// Also keeps a later exit from showing the rating question.
		ratingDisabled = true;
		
		mainMenuItemsGameObject.SetActive(false);
		
		dailyLimitMenu.SetActive(true);
		
		// Animate menu slide from top		
		dailyLimitMenu.transform.localPosition = menuItemsTargetPosition;
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(dailyLimitMenu, menuItemsArgs);
		
		UpdateDailyLimitTimeInfo();	// Setting the right value now.
		StartCoroutine(UpdateDailyLimitTimeInfoRoutine());	// Updating value every second as long as the menu is displayed.
	}
	
	/** Updates the timer showing the time-left in the break (once a second) */
	private IEnumerator UpdateDailyLimitTimeInfoRoutine()
	{
		// Ends when the break is over or the menu is no longer shown.
		while(UpdateDailyLimitTimeInfo() && dailyLimitMenu.activeInHierarchy)
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		// The break-over actions run only if the menu is still shown, so closing it earlier does
		// not start the game.
		if(dailyLimitMenu.activeInHierarchy)	// Break over and menu is active
		{
			Singleton<GameManager>.Instance.DailyLimitBreakOver();
			HideDailyLimitMenu(DailyLimitReturnMode.BreakOver);
		}
	}
	
	/** @return true if still updateable, false if over. */
	private bool UpdateDailyLimitTimeInfo()
	{
		// Negative means the break is over. For example, 125 seconds shows "2:05".
		int seconds = Singleton<GameManager>.Instance.GetBreakSecondsLeft();
		if(seconds<0)
		{
			return false;
		}
		
		int minutes = seconds/60;
		int remainingSeconds = seconds - (minutes*60);
		
		string timeInfoText = "Game continues in ";
		timeInfoText+=minutes+":"+remainingSeconds.ToString("D2");
		timeInfoText+=" minutes.";
		
		dailyLimitTimeInfoText.text = timeInfoText;
		
		return true;
	}
	
	/** Animate and show the connection menu. */
	public void ShowConnectionMenu()
	{
		// Also keeps a later exit from showing the rating question.
		ratingDisabled = true;
		
		mainMenuItemsGameObject.SetActive(false);
		
		connectionMenu.SetActive(true);
		
		// Animate menu slide from top		
		connectionMenu.transform.localPosition = menuItemsTargetPosition;
		Vector3 p = menuItemsTargetPosition;
		Vector3 targetPosition = new Vector3(p.x, p.y+25, p.z);
		Hashtable menuItemsArgs = new Hashtable();
		menuItemsArgs.Add("position", targetPosition);
		menuItemsArgs.Add("time", 0.4f);
		menuItemsArgs.Add("oncomplete", "SetMenuItemsActive");
		menuItemsArgs.Add("oncompletetarget", this.gameObject);
		menuItemsArgs.Add("islocal", true);
		menuItemsArgs.Add("easetype", "easeOutSine");
		iTween.MoveFrom(connectionMenu, menuItemsArgs);
	}
	
	private void HideConnectionMenu(ConnectionReturnMode returnMode)
	{
		connectionReturnMode = returnMode;
		
		HideMenu(connectionMenu, "HideConnectionMenu2");
		
		// Music fades only for Exit, since only Exit quits after the animation.
		if(connectionReturnMode==ConnectionReturnMode.Exit)
		{
			Singleton<MusicPlayer>.Instance.FadeOut(0.85f);
		}
	}
	
	private void HideConnectionMenu2()
	{
		// Do menu position stuff
		connectionMenu.SetActive(false);
		mainMenuItemsGameObject.SetActive(true);
		
		// Actions with a networkcheck
		switch(connectionReturnMode)
		{
		case ConnectionReturnMode.TryAgain:
			// Check network, fallback to this menu if cancelled
			Singleton<AdManager>.Instance.IsNetworkAvailable(true);
			
			// Return to Battle
			Singleton<GameManager>.Instance.BackToGameFromMainmenu();
			
			break;
		case ConnectionReturnMode.Exit:
			Application.Quit();
			
			break;
		case ConnectionReturnMode.BuyDiamonds:
			ShowBuyDiamondsMenu();	// Must be done in main-menu
			break;
		}
	}
	
	private void HideDailyLimitMenu(DailyLimitReturnMode returnMode)
	{
		dailyLimitReturnMode = returnMode;
		
		// Hide Interstitial Ad (player can't view it anymore)
		if(Singleton<GameManager>.Instance.Ads)
		{
			Singleton<AdManager>.Instance.HideAds();
		}
		
		HideMenu(dailyLimitMenu, "HideDailyLimitMenu2");
		
		if(dailyLimitReturnMode==DailyLimitReturnMode.Exit)
		{
			Singleton<MusicPlayer>.Instance.FadeOut(0.85f);
		}
	}
	
	private void HideDailyLimitMenu2()
	{
		// Do menu position stuff
		dailyLimitMenu.SetActive(false);
		mainMenuItemsGameObject.SetActive(true);
		
		switch(dailyLimitReturnMode)
		{
		case DailyLimitReturnMode.Exit:
			Application.Quit();
			break;
		case DailyLimitReturnMode.BuyDiamonds:
			ShowBuyDiamondsMenu();	// Must be done in main-menu
			break;
		case DailyLimitReturnMode.BreakOver:
			Singleton<GameManager>.Instance.StartGame();
			break;
		}
	}
	
	private void ShowBuyStatusMenu()
	{
		// Show-info, hide-items
		buyDiamondItems.SetActive(false);
		buyDiamondsTip.gameObject.SetActive(false);
		buyStatusInfoText.gameObject.SetActive(true);
		
		string info = string.Empty;
		
		buyStatusInfoText.text = info;
		
		
	}
	
	private void UpdateBuyWaitingInfoText()
	{
		// A result from IAPManager that arrived within the first second is kept and not
		// overwritten.
		if(buyStatusInfoText.text!=string.Empty)	// Already replaced by call from IAPManager
		{
			return;
		}
		
		string info = "Waiting purchase to complete..\n\n\n";
		info+="Google processes purchases.\nUsually they are processed immediately but\nsometimes it may take up to several hours.\n\n";
		info+="You can continue playing.";
		
		buyStatusInfoText.text = info;
		
		buyDiamondsBack.text = "Skip Waiting";
		
	}
	
	private void HideBuyStatusMenu()
	{
		HideMenu(buyMenu, "BackFromBuyMenu2");
	}
	
	/**
	 * Due to internal asynchronicity, this may or may not work all the time.
	 * Called by IAPManager.
	 */
	public bool BuyDiamondsCompleted(int newDiamonds, bool succeeded)
	{
		// Returns false when the status text is not showing, meaning the result message was not
		// displayed.
		if(!buyStatusInfoText.gameObject.activeInHierarchy)
		{	// Buy status is not shown.
			return false;
		}
		
		string info = "Purchase completed! Thank you!\nYou got ";
		info+=newDiamonds;
		info+=" new diamonds.";
		
		buyStatusInfoText.text = info;
		
		buyDiamondsBack.text = "Continue";
		
		return true;
	}
	
	/**
	 * Due to internal asynchronicity, this may or may not work all the time.
	 * Called by IAPManager.
	 */
	public bool BuyDiamondsFailed(bool cancelledByUser)
	{
		if(!buyStatusInfoText.gameObject.activeInHierarchy)
		{	// Buy status is not shown.
			return false;
		}
		
		buyDiamondsBack.text = "Back";
		
		if(cancelledByUser)
		{
			buyStatusInfoText.text = "Purchace cancelled.";
			return true;
		}
		
		string info = string.Empty;
		
		if(!Singleton<IAPManager>.Instance.IsInitialized())
		{
			info+="Sorry, could not connect to payment service.\n";
			info += "\n\nPlease try again later.";
		}
		else
		{
			info+="Purchase failed.";
		}
		
		buyStatusInfoText.text = info;
		
		return true;
	}
}
