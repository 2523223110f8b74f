/*
 * Holds a unit's weapon, forwards fire start and stop to it, and turns experience from shots,
 * kills and battles into a skill value. Setting WeaponInUse also finds the weapon's bullet spawn
 * point. AfterBattleCleanUp stops firing, counts real battles and recomputes skill.
 */
using System;
using UnityEngine;

public class Shooter : MonoBehaviour {
	
	Weapon weaponInUse;
	public Weapon WeaponInUse {
		get {
			return weaponInUse;
		}
		set {
		
			weaponInUse = value;
			
			if (weaponInUse == null) {
				weaponBulletSpawnPoint = null;
			}
			else {
				// If no transform named BulletSpawn is found, the weapon's own transform is used
				// so callers still get a point.
				weaponBulletSpawnPoint = FindTransform(weaponInUse.transform, "BulletSpawn");
				if (weaponBulletSpawnPoint == null) {
					Debug.LogError("Shooter::WeaponInUse/Set - weapon's bullet spawn point not found for " + weaponInUse.name);
					weaponBulletSpawnPoint = weaponInUse.transform;
				}
			}
		}
	}

	Transform weaponBulletSpawnPoint;		

	public int baseExperience;
	public int experiencePerShotFired = 1;
	public int experiencePerKill = 50;
	public int experiencePerBattle = 50;
	[HideInInspector]
	public int shotsFired;
	[HideInInspector]
	public int kills;
	[HideInInspector]
	public int battlesSurvived;
	
	public int baseExperienceMin = 200;
	public int baseExperienceMax = 300;
	
	float skill;

	static Transform FindTransform(Transform parent, String name) {
		
		if (parent.name == name) {
			return parent;
		}
		
		// GetComponentsInChildren also returns the parent and by default skips inactive children,
		// so an inactive BulletSpawn is not found.
		var transforms = parent.GetComponentsInChildren<Transform>();
		foreach (var transform in transforms) {
			if (transform.name == name) {
				return transform;
			}
		}
		
		return null;
	}
	
	public Transform GetWeaponBulletSpawnPoint() {
		return weaponBulletSpawnPoint;
	}		

	void Awake() {
		// Integer Range excludes the maximum, so with the defaults the base is 200 to 299.
		baseExperience = UnityEngine.Random.Range(baseExperienceMin, baseExperienceMax);
	}

	public float GetSkill() {
		// Stays 0 until UpdateSkill has run.
		return skill;
	}
	
	public void UpdateSkill() {
		
		int totalExperience = experiencePerShotFired * shotsFired + experiencePerKill * kills + experiencePerBattle * battlesSurvived;
		// Together these reduce to total / (base + total), a value from 0 toward 1; e.g. base 250
		// with 100 shots, 2 kills and 1 battle gives total 250 and skill 0.5.
		float progress = 1f / (baseExperience + totalExperience);
		skill = (1f / baseExperience - progress) * baseExperience;
	}

	public bool IsShooting() {
		
		if (weaponInUse == null) {
		    return false;
		}
		
		return weaponInUse.Firing;	
	}

	public void StartShooting() {
		
		if (weaponInUse == null) {
			return;
		}
		
		weaponInUse.Firing = true;
	}

	public void StopShooting() {
		
		if (weaponInUse == null) {
			return;
		}
		
		weaponInUse.Firing = false;
	}

	public void OutOfAmmo() {
		SendMessage("WeaponOutOfAmmo", null, SendMessageOptions.DontRequireReceiver);
	}

	public void AfterBattleCleanUp(bool wasRealBattle) {
		
		StopShooting ();
		
		if (wasRealBattle) {
			battlesSurvived++;
		}
		
		UpdateSkill();
	}
}
