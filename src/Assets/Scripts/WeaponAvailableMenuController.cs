/*
 * Shows one of two notices about a weapon: that the player can now reach it with diamonds, or that
 * the enemy has it. SetWeapon or SetEnemyUnlockedWeapon must be called first, as Unlock and
 * Continue read the weapon and the enemyWeapon flag they set. Unlock either spends diamonds
 * through the game manager and continues, or opens the buy menu; Continue returns to the menu that
 * fits the current game mode.
 */
using UnityEngine;
using UnityEngine.UI;

// Tells that the player's diamonds now reach a new weapon (unlock it or get more diamonds), or that the enemy has a new weapon.
public class WeaponAvailableMenuController : MenuController
{
	public Text headingText;
	public Text infoText;
	public Text unlockButtonText;
	public Button unlockButton;
	public CounterField diamondsAmount;

	Weapon weapon;
	bool enemyWeapon;

	public void SetWeapon(Weapon weapon)
	{
		this.weapon = weapon;
		enemyWeapon = false;
		headingText.text = "New weapon available!";
		if (Dir.Player.Diamonds >= weapon.diamondCost)
		{
			infoText.text = "You have enough diamonds to unlock the " + weapon.name + " (" + weapon.diamondCost + " diamonds)!";
			unlockButtonText.text = "Unlock";
		}
		else
		{
			// For example, cost 50 with 35 diamonds reads "You need 15 more diamonds".
			infoText.text = "You need " + (weapon.diamondCost - Dir.Player.Diamonds) + " more diamonds to unlock the " + weapon.name + ".";
			unlockButtonText.text = "Get 'em!";
		}
		unlockButton.gameObject.SetActive(true);
		diamondsAmount.Init(Dir.Player.Diamonds);
	}

	public void SetEnemyUnlockedWeapon(Weapon weapon)
	{
		this.weapon = weapon;
		enemyWeapon = true;
		headingText.text = "The enemy has a new weapon!";
		infoText.text = "Chedirrean soldiers now fight with the " + weapon.name + ".";
		unlockButton.gameObject.SetActive(false);
		diamondsAmount.Init(Dir.Player.Diamonds);
	}

	public void Unlock()
	{
		if (enemyWeapon)
		{
			return;
		}
		if (Dir.Player.Diamonds >= weapon.diamondCost)
		{
			GameAnalyticsSDK.GameAnalytics.NewDesignEvent("WeaponAvailableMenu:Unlock");
			Dir.gm.UnlockWeapon(weapon);
			Continue();
		}
		else
		{
			Dir.mm.ShowBuyMenu(weapon);
		}
	}

	public void Continue()
	{
		if (enemyWeapon)
		{
			Dir.sic.RemoveWeaponTrigger(weapon);
		}

		if (Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch)
		{
			Dir.mm.ShowQuickMatchMenu();
		}
		else if (Dir.gm.CurrentMode == GameManager.GameMode.CampaignStrategy)
		{
			Dir.mm.DisableMenus();
		}
		else
		{
			Dir.mm.ShowStartMenu();
		}
	}

	void Update()
	{
		if (currentOperation == WindowOperation.deactivating)
		{
			return;
		}

		// Moves the counter toward the current diamonds each frame, so any change to the player's
		// diamonds while the menu is open shows on the counter.
		diamondsAmount.CountTarget = Dir.Player.Diamonds;

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Continue();
		}
	}
}
