using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Applies one explosion at Start: damage to Health components in line of sight, impulses one frame
/// later, optional spawned bullets, then a short flickering light.
/// </summary>
public class ExplosionAffector : MonoBehaviour {
	
	/// <summary>
	/// Shared by all instances. It counts explosions whose light is animating, and Start stops a
	/// new light from animating once two are active.
	/// </summary>
	public static int							activeExplosionLightCount = 0;
	
	[HideInInspector] public Shooter                  shooter;
    public float 	                                  nearMaxImpulse = 2000.0f;	   //Max and min affect the explosions has on rigid bodys.
	public float 		                              nearMinImpulse = 1000.0f;
	public float 	                                  normalNearMaxDamage = 100.0f;  //Max and min damages the explosion has.
	public float 		                              normalNearMinDamage = 40.0f;
	public float 	                                  criticalNearMaxDamage = 140.0f;
	public float 		                              criticalNearMinDamage = 90.0f;
	public float 		                              woundsMinFraction = 0.0f;
	public float 		                              woundsMaxFraction = 0.02f;
	public float 	                                  criticalDamageProbability = 0.05f;
	public float 	                                  targetHealthSkillFactor = 0.02f;
	public float 		                              faintMin = 0.0f;
	public float 		                              faintMax = 0.0f;
	public float 	                                  affectRadius = 3.5f;
	
	public float 		                              lightIntensityStartMin = 2.0f;  //Max and min explosion light intensities.
	public float 		                              lightIntensityStartMax = 4.0f;  
	public float 		                              lightAnimationTimeMin = 0.1f;       //Max and min explosion light animation time times.
	public float 		                              lightAnimationTimeMax = 0.2f;       
	public float 		                              frameIntensityFactorMin = 0.5f;     //A lights intensity is multipled by this random value whenenver it is animated.
	public float 		                              frameIntensityFactorMax = 1.5f;     
	
	private Light 		                              managedLight;
	private float 	                                  lightIntensityStart;
	private float 	                                  lightAnimationTime;
	private float 	                                  lightAnimationStartTime;	
	
	//Animation curves for damage and impulse. X-axis is normalized from 0 (rigidbody in the center) to 1 (rigidbody in the outer area of effect)
	public AnimationCurve                             impulseDampeningCurve;
	public AnimationCurve                             damageDampeningCurve;

	//Bullets spawned by the explosion.
	public int 		                              spawnBulletMinCount;
	public int 		                              spawnBulletMaxCount;
	
	public OrdinaryBullet[]        	                  spawnBulletTypes;

	private bool                                      hasLightOn = false;

	// Use this for initialization
	void Start () {
	

		// The damage pass runs only if some maximum is above zero, so an explosion with only light
		// or bullets does no sphere query.
		if(this.nearMaxImpulse  > 0.0f      || 
           this.normalNearMaxDamage  > 0.0f || 
           this.criticalNearMaxDamage > 0.0f|| 
           this.faintMax > 0.0f
        )
		{	
			ApplyDamageAndImpulses();
        }

		if (this.spawnBulletMaxCount > 0)
		{
			SpawnBullets();
		}

		// The light is turned off at Normal graphics level or when two lights already animate.
		// Disabling this component also stops Update.
		if (ElriNex.Singleton<GameManager>.Instance.GraphicsLevel == GameManager.GraphicsLevelType.Normal || activeExplosionLightCount >= 2)
		{
            // deactive effects
            if (gameObject.GetComponent<Light>())
            {
                gameObject.GetComponent<Light>().enabled = false;
            }

			this.enabled = false;
		}
		else
		{
			//Set everything up for the explosion light animations with random values between the review field values.
			if(gameObject.GetComponent<Light>())
				{
					this.managedLight = gameObject.GetComponent<Light>();
					lightIntensityStart = Random.Range(lightIntensityStartMin, lightIntensityStartMax);
					lightAnimationTime = Random.Range(lightAnimationTimeMin, lightAnimationTimeMax);
					lightAnimationStartTime = Time.time;
					// The counter goes up only together with hasLightOn. Whichever of Update or
					// OnDestroy runs first decrements it and clears the flag, so it is decremented
					// once.
					activeExplosionLightCount++;
					hasLightOn = true;
					this.enabled = true;
                }
			else
			{
				this.enabled = false;
			}
		}
		
	}
	
    public void OnEnable()
    {
	}

	void ApplyDamageAndImpulses()
	{
	
		//Spherial raycast, about any ray starting at this point can hit any collider within the effect radius.
		Collider[] PotentiallyAffectedColliders = Physics.OverlapSphere(transform.position, affectRadius);
		// Keyed by GameObject so that an object with several colliders takes damage once. Only the
		// presence of a key is used.
		Dictionary<GameObject,int> handled = new Dictionary<GameObject, int>();

		foreach(Collider collider in PotentiallyAffectedColliders)
		{
			GameObject currentPlayer = collider.gameObject;
            
			if (handled.ContainsKey(currentPlayer))
			{
				continue;
			}

			//Vector towards the players echo--> behind cover objects dont get hit etc.
			Vector3 vectorToPlayer = currentPlayer.transform.position - transform.position;
			float distance = vectorToPlayer.magnitude;
				
			//RaycastHit structure is used to testify the sight against obsticles between the explosion and the hit target.
			RaycastHit hit;
            Physics.Raycast(transform.position, vectorToPlayer, out hit, distance);
			// A null hit means nothing blocked the ray to the object's pivot.
			if(hit.transform == currentPlayer.transform || hit.transform == null)
			{
				Health currHealth = currentPlayer.GetComponent<Health>();
			 if (currHealth != null)
				 {	

						 ApplyDamage(currHealth, vectorToPlayer, distance);
				}
				// Blocked objects are not marked, so another of their colliders still gets its own
				// raycast.
				handled[currentPlayer] = 1;
            }
        }

		// Impulses are queued only if at least one object was in line of sight.
		if (handled.Count > 0)
			StartCoroutine(ApplyImpulses());
	}

	void SpawnBullets()
	{
		if (spawnBulletTypes.Length == 0)
		{
			Debug.LogError("OrdinaryBullet - " + this.name + " should spawn up to " + this.spawnBulletMaxCount + " bullets but no types assigned to SpawnBulletTypes");
			return;
		}
	
		// Integer Random.Range excludes its maximum, hence the +1. For example, min 2 and max 4
		// spawn 2, 3 or 4 bullets.
		for(int i = Random.Range(this.spawnBulletMinCount, this.spawnBulletMaxCount+1); i > 0; i--)
		{
			int randomBullet = Random.Range(0, this.spawnBulletTypes.Length);
			var instance = Instantiate(this.spawnBulletTypes[randomBullet], transform.position, Quaternion.identity) as OrdinaryBullet;
			instance.transform.Rotate(new Vector3(0, Random.Range(0f, 360f), 0));
			instance.Shooter = this.shooter;
			instance.Range = Random.Range(5f, 50f);
        }
	}

	/// <summary>
	/// Waits one frame after the damage pass, then queries the sphere again instead of reusing the
	/// damage results.
	/// </summary>
	IEnumerator ApplyImpulses()
	{
		yield return true;

		Collider[] PotentiallyAffectedColliders = Physics.OverlapSphere(transform.position, affectRadius);
		Dictionary<GameObject,int> handled = new Dictionary<GameObject, int>(); // It appears that for some reason there can be multiple colliders on the same object.

		foreach(Collider collider in PotentiallyAffectedColliders)
		{
			GameObject currentPlayer = collider.gameObject;
            
			// A collider not on a FenvizoSoldier is grouped under its root object, so a body made
			// of several parts is pushed once as a whole.
			if (currentPlayer.GetComponent<FenvizoSoldier>() == null)
			{
				currentPlayer = currentPlayer.transform.root.gameObject;
			}

			if (handled.ContainsKey(currentPlayer))
			{
				continue;
			}

			Rigidbody[] goRigidBodies = currentPlayer.GetComponentsInChildren<Rigidbody>();
			int countOfActuallyAffectedRigidbodies = 0;
			foreach (Rigidbody rb in goRigidBodies)
			{
				if (! rb.isKinematic)
				{
					countOfActuallyAffectedRigidbodies++;
				}
			}

			// Objects whose rigidbodies are all kinematic are marked and never pushed.
			if (countOfActuallyAffectedRigidbodies == 0)
			{
				// This is the case for objects which are ordinary colliders and not rigidbodies
				handled.Add(currentPlayer, 1);
				continue;
            }

			//Vector towards the players echo--> behind cover objects dont get hit etc.
			Vector3 vectorToCollider = collider.transform.position - transform.position;
			float distance = vectorToCollider.magnitude;
				
			//RaycastHit structure is used to testify the sight against obsticles between the explosion and the hit target.
			RaycastHit hit;
			// Line of sight is tested to this collider's position, not to the root's.
			Physics.Raycast(transform.position, vectorToCollider, out hit, distance);
			
			// The path is clear if nothing was hit or if the hit target is our current collider's transform.
			bool hasClearPath =
				hit.transform == null // Hit nothing
					|| hit.transform == collider.transform; // Hit directly our collider

			if (!hasClearPath)
			{
				continue;
			}
			
			handled.Add(currentPlayer, 1);

			Vector3 vectorToPlayer = currentPlayer.transform.position - transform.position;

			//Dependent on the distance, random jump upwards and rounding of x and z floats, apply a impulse force.
			Vector3 pushDir =  Vector3.Normalize(new Vector3(
				vectorToPlayer.x, 
				Random.Range(0.0f, 0.3f), 
				vectorToPlayer.z));

			// The impulse is split across the non-kinematic bodies so the total push does not grow
			// with the number of parts. For example, 1500 over 3 bodies at half radius with a
			// curve value of 0.5 gives 250 each.
			float impulseRandomized = Random.Range(this.nearMinImpulse, this.nearMaxImpulse) / countOfActuallyAffectedRigidbodies;
			float impulseFactor = impulseDampeningCurve.Evaluate(distance / affectRadius);
			float impulse = impulseRandomized * impulseFactor;


			if (impulse > 0)
			{
				FreeMovementMotor movementMotor = currentPlayer.GetComponent<FreeMovementMotor>();
				if (movementMotor != null)
				{
					// Motor-driven objects get velocity instead of force, which needs a Rigidbody
					// on the object itself. For example, impulse 250 and mass 50 give 4*250/50 =
					// 20.
					Vector3 addedVelocity = Vector3.Normalize(pushDir) * (4 * impulse / currentPlayer.GetComponent<Rigidbody>().mass);
					movementMotor.externallyAddedVelocity += addedVelocity;
				}
				else
				{
					foreach (var rb in goRigidBodies)
					{
						if (!rb.isKinematic)
						{
							Vector3 force = pushDir * impulse;
							rb.AddForceAtPosition(force, rb.transform.position, ForceMode.Impulse);
						}
					}
				}
			}
		}
	}
	

	void ApplyDamage(Health target, Vector3 damageDirection, float distance)
	{
		// Each skill point lowers the critical chance by targetHealthSkillFactor. For example,
		// 0.05 - 0.02*2 = 0.01, and skill 2.5 or more gives no chance at all.
		bool critical = Random.Range(0.0f, 1.0f) < criticalDamageProbability - targetHealthSkillFactor * target.GetSkill();

		// The curve input runs from 0 at the centre to 1 at affectRadius.
		float damageFactor = damageDampeningCurve.Evaluate(distance / affectRadius);
		float damage;
		if (critical)
		{
            damage = Random.Range(criticalNearMinDamage, criticalNearMaxDamage) * damageFactor;
        }
		else
		{
            damage = Random.Range(normalNearMinDamage, normalNearMaxDamage) * damageFactor;
        }
		
		if (damage > 0)
		{
			// Wounds come from the unscaled damage, while OnDamage receives 1.5 times it. For
			// example, damage 50 with fraction 0.02 gives wounds 1 and a passed damage of 75.
			float woundsDamage = damage * Random.Range(woundsMinFraction, woundsMaxFraction);
			// Faint scales with the distance factor only, not with the damage roll.
			float faintDamage = damageFactor * Random.Range(faintMin, faintMax);            
			// Requires shooter to be set before Start, since its gameObject is read here.
			target.OnDamage(damage * 1.5f, woundsDamage, faintDamage, damageDirection, shooter.gameObject);
		}
	}
	
	
	void Update()
	{	
		// Skip while game time is slowed or paused
		if (Time.timeScale < 1.0f)
			return;
	
		//Animate explosion light if it has been requested upon instanciation of the module.
		if (managedLight != null)
			{
				//Lerp towards the start value based on the pace of time.
				float timeWork = Time.time - lightAnimationStartTime;
				if(timeWork > lightAnimationTime)
				{
					this.managedLight.intensity = 0.0f; //Force it sure, at the end of the animation, nasty light artifacts are removed.
					this.enabled = false;
                    activeExplosionLightCount--;
					hasLightOn = false;
					return;
				}
			
				// Fades linearly from the start value to zero over lightAnimationTime, then
				// flickers each frame. For example, start 3 at halfway gives 1.5, which becomes
				// 0.75 to 2.25 after the factor.
				float tempIntensity = Mathf.Lerp(lightIntensityStart, 0.0f, timeWork/lightAnimationTime);
				tempIntensity *= Random.Range(this.frameIntensityFactorMin, this.frameIntensityFactorMax);
				this.managedLight.intensity = tempIntensity;
			}
	
	}

	private void OnDestroy(){
		if(hasLightOn){
			activeExplosionLightCount--;
		}
	}
}
