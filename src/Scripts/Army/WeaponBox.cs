using UnityEngine;

// A crate on the battlefield: the first live soldier who comes within pickUpRadius gets its weapon (or ammo for it) or its health,
// and the crate is gone. Contact is checked against the fighters' colliders each frame.
public class WeaponBox : MonoBehaviour
{
	public delegate void CollectEventHandler(WeaponBox weaponBox, FenvizoSoldier soldier);
	public event CollectEventHandler CollectEvent;

	public Weapon weapon;
	public int ammoMultiplier = 1;
	public int health = 0;	// > 0: a health box
	public float pickUpRadius = 1.5f;
	public AudioClip collectSound;
	public float collectSoundVolume = 1f;

	void Update()
	{
		// Only colliders on the fighter layers are considered.
		Collider[] colliders = Physics.OverlapSphere(transform.position, pickUpRadius, GameManager.fighterLayerMask);
		foreach (Collider collider in colliders)
		{
			FenvizoSoldier soldier = collider.gameObject.GetComponent<FenvizoSoldier>();
			if (soldier != null && !soldier.IsDead())
			{
				Collect(soldier);
				// Only one soldier collects; returning right away stops a second collection in
				// this frame.
				return;
			}
		}
	}

	void Collect(FenvizoSoldier soldier)
	{
		if (health > 0)
		{
			// Capped at maxHealth: 80 + 50 with a maximum of 100 gives 100.
			soldier.Health.health = Mathf.Min(soldier.Health.health + health, soldier.Health.maxHealth);
		}
		else
		{
			soldier.AddWeaponOrAmmo(weapon, ammoMultiplier);
		}

		soldier.PlayCollectSound(collectSound, collectSoundVolume);

		// The pick-up text is shown only for the soldier the input controller follows.
		if (soldier == Dir.ic.Target && Dir.ic.weaponBoxPickUpTextPrefab != null)
		{
			PickupTextController pickupText = Instantiate(Dir.ic.weaponBoxPickUpTextPrefab).GetComponent<PickupTextController>();
			pickupText.SetText(health > 0 ? "+" + health : weapon.name);
			pickupText.StartAnimation(soldier);
		}

		if (CollectEvent != null)
		{
			CollectEvent(this, soldier);
		}

		// Destroy takes effect at the end of the frame; the return in Update keeps this from
		// running twice.
		Destroy(gameObject);
	}
}
