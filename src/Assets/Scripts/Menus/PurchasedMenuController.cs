/*
 * Shows the result of an in-app purchase by polling the Dir.iap queues each frame, with priority
 * succeeded, failed, pending, cancelled, then a waiting view. Once a succeeded or failed purchase
 * is on screen, Update stops polling until Continue runs. Continue removes that entry from its
 * queue, credits diamonds for a success, and navigates back based on the cancel flag, game mode,
 * wanted weapon and battle state.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class PurchasedMenuController : MenuController 
{
	public Image backgroundImage;
	public Weapon WantedWeapon { get; set; }

	public Text productText;

	public GameObject waitingSection;
	public GameObject pendingSection;
	public GameObject failedSection;
	public GameObject succeededSection;

	PurchaseDef shownPendingPurchase = null;
	PurchaseDef shownFailedPurchase = null;
	PurchaseDef shownSucceededPurchase = null;
	
	public override void ActivateWindow()
	{
		base.ActivateWindow();
		Color colorProper = backgroundImage.color;
		// Fully opaque only in the start menu; any other mode gets alpha 0.75.
		if(Dir.gm.CurrentMode == GameManager.GameMode.StartMenu)
			backgroundImage.canvasRenderer.SetColor(new Color(colorProper.r, colorProper.g, colorProper.b, 1f));
		else
			backgroundImage.canvasRenderer.SetColor(new Color(colorProper.r, colorProper.g, colorProper.b, 0.75f));
	}

	/// <summary>
	/// oldDiamonds holds the purchased amount, so the counters below start from Diamonds minus it:
	/// with 100 diamonds before a 50-diamond purchase, the total becomes 150 and Init(100) starts
	/// from the earlier total.
	/// </summary>
	public void Continue()
	{
		int oldDiamonds = 0;
		if(shownSucceededPurchase != null)
		{
			Dir.iap.succeededPurchases.Remove(shownSucceededPurchase);
			try
			{
				oldDiamonds = (int)shownSucceededPurchase.diamonds;
				Dir.Player.Diamonds = Dir.Player.SafeDiamonds + oldDiamonds;
				Dir.gm.OnPlayerUpdated();
			}
			catch(RenletecException)
			{
				// Let it fail!!
			}
		}
		else if (shownFailedPurchase != null)
		{
			Dir.iap.failedPurchases.Remove(shownFailedPurchase);
			// The failed purchase is removed and the config saved; no diamonds are credited.
			SaveLoad.SaveConfig();
		}

		// Go back to where we came from!
		if (Dir.iap.purchaseCancelled)
		{
			// The flag is cleared before the buy menu reopens for WantedWeapon; this branch is
			// checked before the game mode.
			Dir.iap.purchaseCancelled = false;
			Dir.mm.ShowBuyMenu(WantedWeapon);
		}
		else if(Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch)
		{
			Dir.mm.ShowQuickMatchMenu();
			if(shownSucceededPurchase != null)
			{
				((QuickMatchMenuController)Dir.mm.quickMatchMenu).diamondsCounter.Init(Dir.Player.Diamonds - oldDiamonds);
			}
		}
		else if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu)
		{
			Dir.mm.ShowStartMenu(WantedWeapon);
			if(shownSucceededPurchase != null)
			{
				((StartMenuController)Dir.mm.startMenu).diamondsCounter.Init(Dir.Player.Diamonds - oldDiamonds);
			}
		}
		else if(WantedWeapon != null)
		{
			Dir.mm.ShowWeaponAvailableMenu(WantedWeapon);
			if(shownSucceededPurchase != null)
			{
				((WeaponAvailableMenuController)Dir.mm.weaponAvailableMenu).diamondsAmount.Init(Dir.Player.Diamonds - oldDiamonds);
			}
		}
		else if (Dir.cm.BattleRunning)
		{
			Dir.mm.ShowReinforcementsMenu();
		}
		else
		{
			Dir.mm.DisableMenus();
		}
	}

	void Update()
	{

		// A shown success or failure waits for Continue; Escape is not handled while it is shown.
		if (shownSucceededPurchase != null || shownFailedPurchase != null)
		{
			// We are shown...
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Continue();
			return;
		}
			
		// Check if to show succeeded or failed purchases...
		if(Dir.iap.succeededPurchases.Count > 0)
		{
			// Check if new one to show...
			if(shownSucceededPurchase != Dir.iap.succeededPurchases[0])
			{
				shownSucceededPurchase = Dir.iap.succeededPurchases[0];
				productText.text = Dir.iap.GetProductName(shownSucceededPurchase.productId);

				waitingSection.SetActive(false);
				pendingSection.SetActive(false);
				failedSection.SetActive(false);
				succeededSection.SetActive(true);
			}
		}
		else if(Dir.iap.failedPurchases.Count > 0)
		{
			// Check if new one to show...
			if(shownFailedPurchase != Dir.iap.failedPurchases[0])
			{
				shownFailedPurchase = Dir.iap.failedPurchases[0];
				productText.text = Dir.iap.GetProductName(shownFailedPurchase.productId);

				waitingSection.SetActive(false);
				pendingSection.SetActive(false);
				failedSection.SetActive(true);
				succeededSection.SetActive(false);
			}
		}
		else if(Dir.iap.pendingPurchases.Count > 0)
		{
			// Check if new one to show...
			if(shownPendingPurchase != Dir.iap.pendingPurchases[Dir.iap.pendingPurchases.Count - 1])
			{
				shownPendingPurchase = Dir.iap.pendingPurchases[Dir.iap.pendingPurchases.Count - 1];

				productText.text = Dir.iap.GetProductName(shownPendingPurchase.productId);

				waitingSection.SetActive(false);
				pendingSection.SetActive(true);
				failedSection.SetActive(false);
				succeededSection.SetActive(false);
			}
		}
		else if(Dir.iap.purchaseCancelled)
		{
			// A cancel with nothing queued calls Continue at once, which clears the flag and
			// reopens the buy menu.
			Continue();
		}
		else
		{
			// Nothing to show - can occur if spent a long time on ordering something...
			productText.text = "Waiting For Purchase";

			waitingSection.SetActive(true);
			pendingSection.SetActive(false);
			failedSection.SetActive(false);
			succeededSection.SetActive(false);
		}
	}
	
}
