using UnityEngine;

// A soldier's hit points. Damage makes him faint or die (sent as OnDamageReceived, OnFaint and OnDeath to the soldier);
// the survival skill grows with training days and battles survived, and with it the maximum health.
public class Health : MonoBehaviour {

	public float minMaxHealth = 100f;
	public float maxMaxHealth = 150f;
	public float maxHealth = 100f;
	public float health = 100f;
	public float faintLimit = 1f;	// faint damage of one hit that knocks the soldier out

	public int baseExperienceMin = 200;
	public int baseExperienceMax = 300;
	public int experiencePerTrainingDay = 10;
	public int experiencePerBattle = 50;
	public int baseExperience;
	[HideInInspector]
	public float trainingDaysDone;
	[HideInInspector]
	public int battlesSurvived;
	[HideInInspector]
	public float wounds;	// lasting part of the damage: taken off the health that the soldier has after the battle
	[HideInInspector]
	public bool hero;
	[System.NonSerialized]
	public GameObject lastDamager;

	float skill;

	void Awake() {
		baseExperience = Random.Range(baseExperienceMin, baseExperienceMax);
	}

	public float GetSkill() {
		return skill;
	}

	public void UpdateSkill() {
		float totalExperience = experiencePerTrainingDay * trainingDaysDone + experiencePerBattle * battlesSurvived;
		skill = totalExperience / (baseExperience + totalExperience);
	}

	public void OnDamage(float amount, float woundsDamage, float faintDamage, Vector3 direction, GameObject damager) {

		if (health <= 0) {
			return;
		}

		lastDamager = damager;
		health -= amount;
		wounds += woundsDamage;

		SendMessage("OnDamageReceived", amount, SendMessageOptions.DontRequireReceiver);

		if (health <= 0) {
			SendMessage("OnDeath", null, SendMessageOptions.DontRequireReceiver);
		}
		else if (faintDamage >= faintLimit) {
			SendMessage("OnFaint", null, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void AfterBattleCleanUp(bool wasRealBattle) {

		if (wasRealBattle) {
			battlesSurvived++;
		}

		UpdateSkill();

		maxHealth = Mathf.Lerp(minMaxHealth, maxMaxHealth, skill);
		health = maxHealth - wounds;
		if (health < 1) {
			health = 1;
		}
	}
}
