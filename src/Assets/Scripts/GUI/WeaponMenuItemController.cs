using UnityEngine;
using UnityEngine.UI;

// One weapon tile in the start menu's weapon list; its button opens the weapon info panel.
public class WeaponMenuItemController : MonoBehaviour {

	public Text nameText;
	public Text costText;

	private Weapon weapon;
	public Weapon Weapon {
		get { return weapon; }
		set {
			weapon = value;
			nameText.text = weapon.name;
			if (ElriNex.Collections.Contains(Dir.Player.UnlockedWeapons, weapon.weaponId)) {
				costText.text = "Unlocked";
			} else {
				costText.text = weapon.diamondCost + " diamonds";
			}
		}
	}

	public void ShowWeaponInfo() {
		StartMenuController smc = (StartMenuController) Dir.mm.startMenu;
		if (smc == null) {
			Debug.LogError("WeaponMenuItemController::ShowWeaponInfo - start menu is not open, can't show " + weapon.name);
			return;
		}
		smc.ShowWeaponInfo(weapon);
	}
}
