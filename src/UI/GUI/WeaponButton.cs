using UnityEngine;

// The HUD button that shows the picture of the weapon in the hand of the player's soldier.
[RequireComponent(typeof(GUITexture))]
public class WeaponButton : MonoBehaviour
{
	public GUITextureButton weaponTextureButton;	// pressed along with the next/previous weapon arrows

	private FenvizoSoldier targetSoldier;
	private bool visible = true;

	public bool Visible
	{
		get { return visible; }
		set
		{
			visible = value;
			GetComponent<GUITexture>().enabled = visible;
		}
	}

	public FenvizoSoldier TargetSoldier
	{
		set
		{
			targetSoldier = value;
			UpdateWeapon();
		}
	}

	public void UpdateWeapon()
	{
		if (targetSoldier == null || targetSoldier.Shooter.WeaponInUse == null)
		{
			return;
		}

		GetComponent<GUITexture>().texture = targetSoldier.Shooter.WeaponInUse.texture;
	}
}
