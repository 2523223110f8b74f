using UnityEngine;
using UnityEngine.UI;

// The start menu's weapon detail panel: name, unlock cost and magazine of the shown weapon.
public class WeaponInfoController : MonoBehaviour {

	public Text nameText;
	public Text costText;
	public Text statsText;

	private Weapon weapon;
	public Weapon Weapon {
		get { return weapon; }
		set {
			weapon = value;
			nameText.text = weapon.name;
			costText.text = weapon.diamondCost + " diamonds";
			statsText.text = "Magazine: " + weapon.magazineSize + " rounds\nRefill: " + weapon.refillMagazines + " magazines" + (weapon.explosiveWeapon ? "\nExplosive" : string.Empty);
		}
	}
}
