/*
 * Shows the diamond purchase menu. On activation it fills each pack's price string, falling back
 * to "AVAILABLE" when a string is null, and computes each larger pack's discount against the
 * 100-diamond price. Buy buttons start a purchase and move on to the purchased menu; Continue
 * returns to the menu that fits the mode or WantedWeapon.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class BuyMenuController : MenuController
{
	/// <summary>
	/// Passed on to the purchased menu and used by Continue to return to the weapon menu.
	/// </summary>
	public Weapon WantedWeapon { get; set; }

	public Text price100;
	public Text price500;
	public Text discount500;
	public Text price1500;
	public Text discount1500;
	public Text price3000;
	public Text discount3000;
	public Text price5000;
	public Text discount5000;

	public Image backgroundImage;

	public override void ActivateWindow ()
	{
		base.ActivateWindow ();

		var og = backgroundImage.color;
		// Opaque background in the start menu and quick game modes, 75% alpha elsewhere.
		if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu 
			|| Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch
			|| Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle) {
			backgroundImage.canvasRenderer.SetColor (new Color (og.r, og.g, og.b, 1.0f));
		} else {
			backgroundImage.canvasRenderer.SetColor (new Color (og.r, og.g, og.b, 0.75f));
		}

		price100.text = Dir.iap.GetPriceString100 () ?? "AVAILABLE";
		price500.text = Dir.iap.GetPriceString500 () ?? "AVAILABLE";
		price1500.text = Dir.iap.GetPriceString1500 () ?? "AVAILABLE";
		price3000.text = Dir.iap.GetPriceString3000() ?? "AVAILABLE";
		price5000.text = Dir.iap.GetPriceString5000 () ?? "AVAILABLE";

		decimal base100Ratio = Dir.iap.GetPrice100 ();
		if (base100Ratio == 0) {
			// Prices not loaded
			discount500.text = string.Empty;
			discount1500.text = string.Empty;
			discount3000.text = string.Empty;
			discount5000.text = string.Empty;
		} else {
			// The saving against buying the same diamonds as 100-packs, rounded to a whole
			// percent: 0.99 per 100 and 3.99 per 500 gives 3.99 / 4.95 ≈ 0.806, shown as "-19%".
			discount500.text = "-" + (100 * (1 - (Dir.iap.GetPrice500 () / (base100Ratio * 5)))).ToString ("F0") + "%";
			discount1500.text = "-" + (100 * (1 - (Dir.iap.GetPrice1500 () / (base100Ratio * 15)))).ToString ("F0") + "%";
			discount3000.text = "-" + (100 * (1 - (Dir.iap.GetPrice3000 () / (base100Ratio * 30)))).ToString ("F0") + "%";
			discount5000.text = "-" + (100 * (1 - (Dir.iap.GetPrice5000 () / (base100Ratio * 50)))).ToString ("F0") + "%";
		}
	}

	public void Continue ()
	{
		// The quick match and start menu modes are checked before WantedWeapon; the reinforcements
		// menu is the fallback.
		if (Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch) {
			Dir.mm.ShowQuickMatchMenu ();
		} else if (Dir.gm.CurrentMode == GameManager.GameMode.StartMenu) {
			Dir.mm.ShowStartMenu ();
		} else if (WantedWeapon != null) {		// Weapon Available affects this menu
			Dir.mm.ShowWeaponAvailableMenu (WantedWeapon);
		} else {
			Dir.mm.ShowReinforcementsMenu ();
		}
	}


	void Update ()
	{
		if (Input.GetKeyDown (KeyCode.Escape)) {
			Continue ();
		}
	}

	/// <summary>
	/// Each Buy method shows the purchased menu straight after starting the purchase, without
	/// waiting for its result here.
	/// </summary>
	public void Buy100 ()
	{
		ElriNex.Singleton<IAPManager>.Instance.Buy100Diamonds ();
		Dir.mm.ShowPurchasedMenu (WantedWeapon);
	}

	public void Buy500 ()
	{
		ElriNex.Singleton<IAPManager>.Instance.Buy500Diamonds ();
		Dir.mm.ShowPurchasedMenu (WantedWeapon);
	}

	public void Buy1500 ()
	{
		ElriNex.Singleton<IAPManager>.Instance.Buy1500Diamonds ();
		Dir.mm.ShowPurchasedMenu (WantedWeapon);
	}

	public void Buy3000 ()
	{
		ElriNex.Singleton<IAPManager>.Instance.Buy3000Diamonds ();
		Dir.mm.ShowPurchasedMenu (WantedWeapon);
	}

	public void Buy5000 ()
	{
		ElriNex.Singleton<IAPManager>.Instance.Buy5000Diamonds ();
		Dir.mm.ShowPurchasedMenu (WantedWeapon);
	}
}
