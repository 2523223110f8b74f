using UnityEngine;

// A gun: the prefab holds its shop and combat stats, the instance sits in the soldier's right hand.
// It fires bullets from its "BulletSpawn" child while Firing, empties its magazine, reloads from the soldier's ammo
// and tells the shooter when the magazine is empty.
public class Weapon : MonoBehaviour {

	public int weaponId;
	public int diamondCost;
	public int order;
	public WeaponBox weaponBox;

	public string textureResourceName;
	public int textureWidth = 256;
	public int textureHeight = 128;
	[HideInInspector]
	public Texture2D texture;

	public int magazineSize = 30;
	public int refillMagazines = 3;
	public float frequency = 10f;	// shots per second
	public float skillFireRateFactor = 0.5f;	// a fully skilled shooter fires this much faster
	public float coneAngle = 1.5f;
	public float reloadTime = 2f;
	public float range = 50f;
	public OrdinaryBullet bulletPrefab;
	public bool explosiveWeapon;
	public AudioClip reloadAudio;

	public Vector3 rightHandRelativePosition;
	public Vector3 rightHandRelativeRotation;

	[System.NonSerialized]
	public Shooter shooter;
	[System.NonSerialized]
	public Transform shootRotationTransform;

	private bool firing = false;
	private int bullets = 0;
	private float lastFireTime = -10;
	private float reloadStartTime = -1;

	public static int CompareByOrder(Weapon a, Weapon b) {
		return a.order.CompareTo(b.order);
	}

	public void LoadTexture() {

		if (string.IsNullOrEmpty(textureResourceName)) {
			return;
		}

		TextAsset textAsset = Resources.Load(textureResourceName) as TextAsset;
		if (textAsset == null) {
			Debug.LogError("Weapon::LoadTexture - texture resource " + textureResourceName + " not found for " + name);
			return;
		}

		texture = new Texture2D(textureWidth, textureHeight, GameManager.GetResourceTextureFormat(), false);
		texture.name = "Weapon-" + textureResourceName;
		texture.LoadImage(textAsset.bytes);
	}

	public int Bullets {
		get {
			return bullets;
		}
	}

	public bool Firing {
		get {
			return firing;
		}
		set {
			firing = value;

			if (firing && bullets == 0 && !IsReloading()) {
				shooter.OutOfAmmo();
			}
		}
	}

	public void FiringOff() {
		firing = false;
	}

	// Loads the magazine from the given ammo; returns how many bullets were taken. Shooting waits until the reload is done.
	public int Reload(int bulletsAvailable, bool playSound) {

		int bulletsLoaded = Mathf.Min(magazineSize - bullets, bulletsAvailable);
		if (bulletsLoaded <= 0) {
			return 0;
		}

		bullets += bulletsLoaded;
		reloadStartTime = Time.time;

		if (playSound && reloadAudio != null && GetComponent<AudioSource>() != null) {
			GetComponent<AudioSource>().PlayOneShot(reloadAudio);
		}

		return bulletsLoaded;
	}

	public bool IsReloading() {
		return reloadStartTime >= 0 && Time.time - reloadStartTime < reloadTime;
	}

	public bool IsFiringOrReloading() {
		return firing || IsReloading();
	}

	public float GetReloadingPercentage() {
		if (!IsReloading()) {
			return 0;
		}

		return (Time.time - reloadStartTime) / reloadTime;
	}

	public float GetLastFireTime() {
		return lastFireTime;
	}

	void Update() {

		if (!firing || bullets == 0 || IsReloading()) {
			return;
		}

		float fireInterval = 1f / (frequency * (1f + skillFireRateFactor * shooter.GetSkill()));
		if (Time.time - lastFireTime < fireInterval) {
			return;
		}

		Fire();
	}

	void Fire() {

		lastFireTime = Time.time;
		bullets--;
		shooter.shotsFired++;

		Transform spawnPoint = shooter.GetWeaponBulletSpawnPoint();
		Quaternion coneRandomRotation = Quaternion.Euler(Random.Range(-coneAngle, coneAngle), Random.Range(-coneAngle, coneAngle), 0);
		OrdinaryBullet bullet = Instantiate(bulletPrefab, spawnPoint.position, shootRotationTransform.rotation * coneRandomRotation) as OrdinaryBullet;
		bullet.Shooter = shooter;
		bullet.Range = range;

		if (bullets == 0) {
			shooter.OutOfAmmo();
		}
	}
}
