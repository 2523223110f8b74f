/*
 * Keeps one instance slot per menu type, each filled from an inspector prefab, and keeps only one
 * menu up at a time. Every Show method goes through ShowMenu. If that menu is already enabled,
 * ShowMenu does nothing; otherwise it disables the others, instantiates a fresh copy, activates it
 * and fires the enable callbacks. DisableMenu destroys an inactive menu at once; an active menu
 * goes through DisableMenuRoutine, which deactivates it, notifies subscribers and destroys it
 * after its move animation. A new menu type needs a prefab and instance pair listed in
 * DisableMenus, IsAnyMenuActive and GetActiveMenus.
 */
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

public class MenuManager : Singleton<MenuManager> {

	/// <summary>
	/// Enabled comes from ShowMenu, Disabled from DisableMenuRoutine, and Moved when a menu's
	/// OnMoved fires.
	/// </summary>
	public enum EventType { Enabled, Disabled, Moved };
	public delegate void MenuCallback(MenuController menu);
	public delegate void EventCallback(EventType menuEvent, MenuController menu);
	/// <summary>
	/// Multicast delegates that are null with no subscribers, so every invocation below is
	/// null-checked first.
	/// </summary>
	public MenuCallback EnableMenuCallbacks;
	public MenuCallback DisableMenuCallbacks;
	public EventCallback EventCallbacks;

	public StartMenuController startMenuPrefab;
	/// <summary>
	/// The prefab is set in the inspector and the instance is filled by ShowMenu; once the copy is
	/// destroyed, Unity's overloaded null check treats this field as null.
	/// </summary>
	[HideInInspector] public MenuController startMenu;
	
	public InGameMenuController inGameMenuPrefab;
	[HideInInspector] public MenuController inGameMenu;
	
	public BattleFinishedMenuController battleFinishedMenuPrefab;
	[HideInInspector] public MenuController battleFinishedMenu;
	
	public BattleStartingMenuController battleStartingMenuPrefab;
	[HideInInspector] public MenuController battleStartingMenu;
	
	public SettingsMenuController settingsMenuPrefab;
	[HideInInspector] public MenuController settingsMenu;
	
	public GameInfoMenuController gameInfoMenuPrefab;
	[HideInInspector] public MenuController gameInfoMenu;
	
	public PlayerProfileMenuController profileInfoMenuPrefab;
	[HideInInspector] public MenuController profileInfoMenu;
	
	public AccountIssueMenuController accountIssueMenuPrefab;
	[HideInInspector] public MenuController accountIssueMenu;
	
	public NationalityMenuController nationalitySelectionMenuPrefab;
	[HideInInspector] public MenuController nationalitySelectionMenu;
	
	public UpdateGameMenuController updateGameMenuPrefab;
	[HideInInspector] public MenuController updateGameMenu;
	
	public WeaponAvailableMenuController weaponAvailableMenuPrefab;
	[HideInInspector] public MenuController weaponAvailableMenu;
	
	public TriggerInfoMenuController triggerInfoMenuPrefab;
	[HideInInspector] public MenuController triggerInfoMenu;
	
	public BuyMenuController buyMenuPrefab;
	[HideInInspector] public MenuController buyMenu;
	
	public PurchasedMenuController purchasedMenuPrefab;
	[HideInInspector] public MenuController purchasedMenu;
	
	public ReinforcementsMenuController reinforcementsMenuPrefab;
	[HideInInspector] public MenuController reinforcementsMenu;
	
	public QuickMatchMenuController quickMatchMenuPrefab;
	[HideInInspector] public MenuController quickMatchMenu;
	
	public TopsMenuController topsMenuPrefab;
	[HideInInspector] public MenuController topsMenu;
	
	public PlayerCombineMenuController playerCombineMenuPrefab;
	[HideInInspector] public MenuController playerCombineMenu;
	
	
	public ControlsSelectMenuController controlsSelectMenuPrefab;
	[HideInInspector] public MenuController controlsSelectMenu;
	
	public AskRatingMenuController askRatingMenuPrefab;
	[HideInInspector] public MenuController askRatingMenu;
	
	public CampaignRestartMenuController campaignRestartMenuPrefab;
	[HideInInspector] public MenuController campaignRestartMenu;

	
	public void ShowStartMenu(Weapon showWeapon = null) {
		ShowMenu(startMenuPrefab, ref startMenu);
		if (showWeapon != null) {
			// The cast holds because the slot only ever receives copies of startMenuPrefab, a
			// StartMenuController.
			StartMenuController smc = (StartMenuController) startMenu;
			smc.ShowWeaponInfo(showWeapon);
		}
	}
	
	public void ShowInGameMenu() {
		ShowMenu(inGameMenuPrefab, ref inGameMenu);
	}
	
	public void ShowBattleStartingMenu() {
		ShowMenu(battleStartingMenuPrefab, ref battleStartingMenu);
	}
	public void ShowBattleFinishedMenu() {
		ShowMenu(battleFinishedMenuPrefab, ref battleFinishedMenu);
	}
	
	public void ShowSettingsMenu() {
		ShowMenu(settingsMenuPrefab, ref settingsMenu);
	}
	
	public void ShowGameInfoMenu() {
		ShowMenu(gameInfoMenuPrefab, ref gameInfoMenu);
	}
	
	public void ShowProfileMenu() {
		ShowMenu(profileInfoMenuPrefab, ref profileInfoMenu);
	}
	
	public void ShowAccountIssueMenu() {
		ShowMenu(accountIssueMenuPrefab, ref accountIssueMenu);
	}
	
	public void ShowNationalitySelectionMenu() {
		ShowMenu(nationalitySelectionMenuPrefab, ref nationalitySelectionMenu);
	}
	
	public void ShowUpdateGameMenu() {
		ShowMenu(updateGameMenuPrefab, ref updateGameMenu);
	}
	
	public void ShowWeaponAvailableMenu(Weapon weapon) {
		ShowMenu(weaponAvailableMenuPrefab, ref weaponAvailableMenu);
		// If the menu was already up, ShowMenu returned early and the existing copy receives the
		// new weapon.
		WeaponAvailableMenuController waimc = (WeaponAvailableMenuController) weaponAvailableMenu;
		waimc.SetWeapon(weapon);
	}
	
	public void ShowEnemyUnlockedWeaponMenu(Weapon weapon) {
		// Shares the slot and prefab with ShowWeaponAvailableMenu; the two differ only in which
		// setter configures the menu.
		ShowMenu(weaponAvailableMenuPrefab, ref weaponAvailableMenu);
		WeaponAvailableMenuController waimc = (WeaponAvailableMenuController) weaponAvailableMenu;
		waimc.SetEnemyUnlockedWeapon(weapon);
	}
	
	public void ShowTriggerInfoMenu(FenvizoCampaignTrigger trigger) {
		ShowMenu(triggerInfoMenuPrefab, ref triggerInfoMenu);
		TriggerInfoMenuController tim = (TriggerInfoMenuController) triggerInfoMenu;
		tim.Trigger = trigger;
	}
	
	public void ShowBuyMenu(Weapon wantedWeapon = null) {
		ShowMenu(buyMenuPrefab, ref buyMenu);
		BuyMenuController bmc = (BuyMenuController) buyMenu;
		bmc.WantedWeapon = wantedWeapon;
	}
	
	public void ShowPurchasedMenu(Weapon wantedWeapon = null) {
		ShowMenu(purchasedMenuPrefab, ref purchasedMenu);
		PurchasedMenuController pmc = (PurchasedMenuController) purchasedMenu;
		pmc.WantedWeapon = wantedWeapon;
	}
	
	public void ShowReinforcementsMenu() {
		ShowMenu(reinforcementsMenuPrefab, ref reinforcementsMenu);
	}
	
	public void ShowQuickMatchMenu() {
		ShowMenu(quickMatchMenuPrefab, ref quickMatchMenu);
	}
	
	public void ShowTopsMenu() {
		ShowMenu(topsMenuPrefab, ref topsMenu);
	}
	
	public void ShowControlsSelectMenu() {
		ShowMenu(controlsSelectMenuPrefab, ref controlsSelectMenu);
	}
	
	public void ShowPlayerCombineMenu(OurPlayerInfo localPlayer, Credential cred, OurPlayerInfo remotePlayer) {
		
		ShowMenu(playerCombineMenuPrefab, ref playerCombineMenu);
		PlayerCombineMenuController pcmc = (PlayerCombineMenuController) playerCombineMenu;
		
		// The credential's auth method picks the setter; any other method logs an error and leaves
		// the menu shown but unconfigured.
		if (cred.Method == AuthMethod.Facebook) {
			pcmc.SetMenuFB(localPlayer, remotePlayer);
		} else if (cred.Method == AuthMethod.GameCenter) {
			pcmc.SetMenuGC(localPlayer, remotePlayer);
		} else if (cred.Method == AuthMethod.GooglePlayGames) {
			pcmc.SetMenuGPG(localPlayer, remotePlayer);
		} else {
			Debug.LogError("MenuManager::ShowPlayerCombineMenu - setting combine menu for auth method " + cred.Method + " not implemented!");
		}
	}
	
	public void ShowAskRatingMenu() {
		ShowMenu(askRatingMenuPrefab, ref askRatingMenu);
	}
	
	public void ShowCampaignRestartMenu() {
		ShowMenu(campaignRestartMenuPrefab, ref campaignRestartMenu);
	}
	
	
	public void DisableMenus() {
		
		// Returns without touching any slot when every menu is null, inactive or already
		// deactivating.
		if (! IsAnyMenuActive()) {
			return;
		}
		
		// DisableMenu skips null slots, destroys inactive copies and animates active ones out, so
		// each slot can be listed without checks.
		DisableMenu(startMenu);
		DisableMenu(inGameMenu);
		DisableMenu(battleStartingMenu);
		DisableMenu(battleFinishedMenu);
		DisableMenu(settingsMenu);
		DisableMenu(gameInfoMenu);
		DisableMenu(profileInfoMenu);
		DisableMenu(accountIssueMenu);
		DisableMenu(nationalitySelectionMenu);
		DisableMenu(updateGameMenu);
		DisableMenu(weaponAvailableMenu);
		DisableMenu(triggerInfoMenu);
		DisableMenu(buyMenu);
		DisableMenu(purchasedMenu);
		DisableMenu(reinforcementsMenu);
		DisableMenu(quickMatchMenu);
		DisableMenu(topsMenu);
		DisableMenu(playerCombineMenu);
		DisableMenu(controlsSelectMenu);
		DisableMenu(askRatingMenu);
		DisableMenu(campaignRestartMenu);
	}
	
	
	public bool IsAnyMenuActive() {
		return IsMenuEnabled(startMenu) || IsMenuEnabled(inGameMenu) || IsMenuEnabled(battleStartingMenu) || 
			IsMenuEnabled(battleFinishedMenu) || IsMenuEnabled(settingsMenu) || IsMenuEnabled(gameInfoMenu) || 
			IsMenuEnabled(profileInfoMenu) || IsMenuEnabled(accountIssueMenu) || IsMenuEnabled(nationalitySelectionMenu) || 
			IsMenuEnabled(updateGameMenu) || IsMenuEnabled(weaponAvailableMenu) || IsMenuEnabled(triggerInfoMenu) || 
			IsMenuEnabled(buyMenu) || IsMenuEnabled(purchasedMenu) || IsMenuEnabled(reinforcementsMenu) || IsMenuEnabled(quickMatchMenu) || 
			IsMenuEnabled(topsMenu) || IsMenuEnabled(playerCombineMenu) || IsMenuEnabled(controlsSelectMenu) || 
			IsMenuEnabled(askRatingMenu) || IsMenuEnabled(campaignRestartMenu);
	}
	
	/// <summary>
	/// Menus are collected in field order, and null is returned instead of an empty list, so
	/// callers must check for null.
	/// </summary>
	public List<MenuController> GetActiveMenus() {
		List<MenuController> ret = new List<MenuController>();
    
		AddIfEnabled(ret, startMenu);
		AddIfEnabled(ret, inGameMenu);
		AddIfEnabled(ret, battleStartingMenu);
		AddIfEnabled(ret, battleFinishedMenu);
		AddIfEnabled(ret, settingsMenu);
		AddIfEnabled(ret, gameInfoMenu);
		AddIfEnabled(ret, profileInfoMenu);
		AddIfEnabled(ret, accountIssueMenu);
		AddIfEnabled(ret, nationalitySelectionMenu);
		AddIfEnabled(ret, updateGameMenu);
		AddIfEnabled(ret, weaponAvailableMenu);
		AddIfEnabled(ret, triggerInfoMenu);
		AddIfEnabled(ret, buyMenu);
		AddIfEnabled(ret, purchasedMenu);
		AddIfEnabled(ret, reinforcementsMenu);
		AddIfEnabled(ret, quickMatchMenu);
		AddIfEnabled(ret, topsMenu);
		AddIfEnabled(ret, playerCombineMenu);
		AddIfEnabled(ret, controlsSelectMenu);
		AddIfEnabled(ret, askRatingMenu);
		AddIfEnabled(ret, campaignRestartMenu);

		if (ret.Count == 0) {
			return null;
		}
		
		return ret;
	}
	
	private void AddIfEnabled(List<MenuController> list, MenuController menu)
	{
		if (IsMenuEnabled(menu))
		{
			list.Add(menu);
		}
	}
	
	private void DisableMenu(MenuController menu) {
		if (menu == null) {
			return;
		}
		
		// An inactive menu has no exit animation to wait for, so it is destroyed immediately.
		if (!menu.gameObject.activeInHierarchy)
		{
			Destroy(menu.gameObject);
		}
		else
		{
			StartCoroutine(DisableMenuRoutine(menu));
		}
	}
	
	/// <summary>
	/// Runs on the manager, not the menu, and waits moveAnimationTime plus 0.2 seconds, so a 0.5
	/// second animation means destruction after 0.7 seconds.
	/// </summary>
	private IEnumerator DisableMenuRoutine(MenuController menu)
	{
		if (menu == null) 
		{
			yield break;
		}
		if (menu.gameObject.activeInHierarchy)
		{
			menu.DeactivateWindow();
			if (DisableMenuCallbacks != null)
			{
				DisableMenuCallbacks(menu);
			}
			if (EventCallbacks != null)
			{
				EventCallbacks(EventType.Disabled, menu);
			}
			yield return new WaitForSeconds(menu.moveAnimationTime + 0.2f);
		}
		
		// Checked again after the wait, because the menu may already be destroyed; a menu that is
		// still active is kept.
		if (menu != null && !menu.gameObject.activeInHierarchy)
		{
			Destroy(menu.gameObject);
		}
	}
	
	
	
	/// <summary>
	/// A deactivating menu counts as not enabled, so ShowMenu will build a new copy instead of
	/// treating the leaving one as visible.
	/// </summary>
	public bool IsMenuEnabled(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && 
			menu.currentOperation != WindowController.WindowOperation.deactivating) 
		{
			return true;
		}
		
		return false;
	}
	
	public bool IsMenuActivating(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && 
			menu.currentOperation == WindowController.WindowOperation.activating) 
		{
			return true;
		}
		return false;
	}
	
	public bool IsMenuDeactivating(MenuController menu) {
		if (menu != null && menu.gameObject.activeInHierarchy && 
			menu.currentOperation == WindowController.WindowOperation.deactivating) 
		{
			return true;
		}
		return false;
	}
	
	
	
	//==== All instantiations of MenuControllers are done from here ======

	private void ShowMenu(MenuController prefab, ref MenuController instance) {
		
		// A menu that is already enabled is left as it is, with no new copy and no callbacks.
		if (instance != null && instance.gameObject.activeInHierarchy && 
			instance.currentOperation != WindowController.WindowOperation.deactivating) 
		{
			return;
		}
		
		// Other enabled menus are taken down first, which keeps at most one menu enabled.
		DisableMenus();
		// Overwrites the slot; a previous copy that is still deactivating is then reached only by
		// its own running coroutine.
		instance = Instantiate(prefab);
		// Keeps the menu alive across scene loads, so destruction happens only through
		// DisableMenu.
		DontDestroyOnLoad(instance);
		// Subscribing before ActivateWindow means a move raised during activation still produces a
		// Moved event.
		instance.OnMoved += OnMenuMoveComplete;
		instance.gameObject.SetActive(false);
		instance.ActivateWindow();
		if (EnableMenuCallbacks != null)
		{
			EnableMenuCallbacks(instance);
		}
		if (EventCallbacks != null)
		{
			EventCallbacks(EventType.Enabled, instance);
		}
	}

	/// <summary>
	/// Forwards a menu's OnMoved to subscribers as a Moved event.
	/// </summary>
	void OnMenuMoveComplete(MenuController instance)
	{
		if (EventCallbacks != null)
		{
			EventCallbacks(EventType.Moved, instance);
		}
	}
}
