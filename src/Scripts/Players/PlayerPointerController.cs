/*
 * Drives a soldier marker built from scaled planes: a health bar, a shared magazine or reload bar,
 * and a rotating circle. Start records each bar's full X scale; the minimum scales are never
 * assigned, so they stay 0. Each setter caches the last value and skips unchanged updates. The
 * bullet and reload setters each clear the other's cache, so switching modes always redraws and
 * swaps the bar's material.
 */
using UnityEngine;

public class PlayerPointerController : MonoBehaviour
{
	public GameObject circlePlane;
	public GameObject healthBarPlane;
	public GameObject bulletsBarPlane;
	public Material weaponReloadingMaterial;
	Material bulletBarMaterial;

	float healthBarMinXscale;
	float bulletsBarMinXscale;
	float healthBarMaxXscale = -1;
	float bulletsBarMaxXscale = -1;

	int healthValue = -1;
	int bulletsValue = -1;
	int magazineValue = -1;
	int reloadingValue = -1;

	void Start()
	{
		healthBarMaxXscale = healthBarPlane.transform.localScale.x;
		bulletsBarMaxXscale = bulletsBarPlane.transform.localScale.x;
		bulletBarMaterial = bulletsBarPlane.GetComponent<Renderer>().material;
	}

	public void SetHealth(int health, int maxHealth){
		if(health == healthValue)
			return;
		healthValue = health;
		// With the minimum at 0, health 50 of 100 on a bar of full scale 2 gives 1.
		float newXscale = (float)health / maxHealth * (healthBarMaxXscale - healthBarMinXscale);
		Vector3 oldScale = healthBarPlane.transform.localScale;
		healthBarPlane.transform.localScale = new Vector3(newXscale, oldScale.y, oldScale.z);
	}

	public float GetHealth(){
		// This returns the last value set, or -1 before the first SetHealth.
		return healthValue;
	}

	public void SetBulletsInMagazine(int bullets, int magazineSize){
		reloadingValue = -1;
		int newValue = bullets * magazineSize;
		if(newValue == bulletsValue && magazineSize == magazineValue)
			return;
		bulletsValue = newValue;
		magazineValue = magazineSize;

		float newXscale = 0f;
		if(bullets > magazineSize)
			bullets = magazineSize; //clamp weapons with more bullets than magazine
		if(magazineSize > 0)
			newXscale = (float)bullets / magazineSize * (bulletsBarMaxXscale - bulletsBarMinXscale);
		Vector3 oldScale = bulletsBarPlane.transform.localScale;
		bulletsBarPlane.transform.localScale = new Vector3(newXscale, oldScale.y, oldScale.z);

		if(bulletsBarPlane.GetComponent<Renderer>().material != bulletBarMaterial)
			bulletsBarPlane.GetComponent<Renderer>().material = bulletBarMaterial;
	}

	public void SetReloading(float percentage){
		bulletsValue = -1;
		// The cache key is the whole percent rounded up, so 0.421 and 0.429 both give 43 and the
		// second call returns early.
		int newValue = (int)Mathf.Ceil(percentage * 100);
		if(newValue == reloadingValue)
			return;
		reloadingValue = newValue;

		if(percentage > 1)
			percentage = 1;
		float newXscale = percentage * (bulletsBarMaxXscale - bulletsBarMinXscale);
		Vector3 oldScale = bulletsBarPlane.transform.localScale;
		bulletsBarPlane.transform.localScale = new Vector3(newXscale, oldScale.y, oldScale.z);

		if(bulletsBarPlane.GetComponent<Renderer>().material != weaponReloadingMaterial)
			bulletsBarPlane.GetComponent<Renderer>().material = weaponReloadingMaterial;
	}

	public void SetCircleRotation(Vector3 rot)
	{
		circlePlane.transform.Rotate(rot);
	}

}
