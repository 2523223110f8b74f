/*
 * Runs one soldier during battle. It builds the soldier's visible figure from a child of its own
 * prefab, keeps a sorted list of carried weapons with reserve ammo, and switches between an
 * upright physics capsule and a ragdoll when the soldier faints or dies. EnableBattleMode creates
 * the figure, picks a weapon and starts a repeating bounds check. OnFaint and OnDeath both switch
 * to the ragdoll; after a faint, Update blends the figure back upright, while after a death the
 * body sinks and the object is deactivated. Each frame, Update also makes the root follow the
 * ragdoll and pushes the soldier back out when recent damage moved it more than a metre through
 * level geometry.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

// Presents a unit of armies fighting during battle mode.
[RequireComponent(typeof(Shooter))]
public class FenvizoSoldier : MonoBehaviour
{
	private Health _health;
	/// <summary>
	/// Looks up Health on the first read and caches it. If the lookup returns null, the check
	/// repeats GetComponent on every later read.
	/// </summary>
	public Health Health
	{
		get
		{
			if (_health == null)
			{
				_health = GetComponent<Health>();
			}
			
			return _health;
		}
	}

	private Shooter _shooter;
	/// <summary>
	/// Same lazy lookup as Health. RequireComponent on the class keeps a Shooter on this
	/// GameObject.
	/// </summary>
	public Shooter Shooter
	{
		get
		{
			if (_shooter == null)
			{
				_shooter = GetComponent<Shooter>();
			}
			
			return _shooter;
		}
    }

    private FreeMovementMotor _motor;
    /// <summary>
    /// Lazy motor lookup. The motor is switched off while fainted and back on in
    /// FaintWakeupCompleted and EnableBattleMode.
    /// </summary>
    public FreeMovementMotor Motor
    {
        get
        {
			if (_motor == null)
			{
                _motor = GetComponent<FreeMovementMotor>();
			}

            return _motor;
        }
    }

    /// <summary>
    /// AddOrRefillWeapon re-sorts this list by prefab order whenever it adds an entry, so
    /// next/previous selection cycles in that order. Each prefab gets at most one entry, because an
    /// existing entry is reused.
    /// </summary>
    private List<WeaponInfo> weapons = new List<WeaponInfo>();
    
    /// <summary>
    /// When set, fainting and death spawn this separate object as the ragdoll. Otherwise the
    /// figure's own child rigidbodies and colliders are switched to ragdoll physics in place.
    /// </summary>
    public GameObject ragdollPrefab = null;
	/// <summary>
	/// InstantiateSoldierFigure copies this prefab's child named ragdollRootName to make the live
	/// figure.
	/// </summary>
	public GameObject ourOwnPrefab = null;
	/// <summary>
	/// Root of the live figure under this object. It is null between DestroySoldierFigure and the
	/// next InstantiateSoldierFigure.
	/// </summary>
	private Transform ourCharacterRoot = null;
    /// <summary>
    /// Holds the spawned ragdollPrefab instance while a separate ragdoll is active. Update and
    /// DisableRagdoll treat a non-null value as ragdoll mode.
    /// </summary>
    private GameObject ragdoll = null;
    private GameObject ragdollPelvis = null;
    /// <summary>
    /// Set in Awake from whichever known figure child exists. It is also the path prefix used to
    /// find bones inside the ragdoll prefab, and stays null when neither child exists.
    /// </summary>
    private string ragdollRootName = null;
    
    public FenvizoArmy army = null;
	/// <summary>
	/// Height the root is snapped to while following the ragdoll, after a wall correction and on
	/// waking up.
	/// </summary>
	public float spawnYOffset = 1.1f;
	/// <summary>
	/// Seconds after death before DisableRagdoll is invoked. ClearDeadSoldier starts sinking the
	/// body five seconds after that.
	/// </summary>
	public float ragdollSimulationTime = 4f;
    
    /// <summary>
    /// Upright body used while standing. DisableTheBigCapsule makes it kinematic and non-colliding
    /// whenever a ragdoll takes over, and EnableTheBigCapsule restores it.
    /// </summary>
    public Rigidbody theBigCapsuleRigidbody = null;
    public Collider theBigCapsuleCollider = null;
    
    /// <summary>
    /// AtPlayableAreaCheck compares only x and z against this box. Height is never checked there.
    /// </summary>
    [HideInInspector]
    public Bounds levelBounds;

    /// <summary>
    /// Indexed by the GameManager skill level number. An index past the end leaves the figure white
    /// with zero alpha.
    /// </summary>
    public Color[] skillLevelMainColors;
    public int playerKillStreak;

    /// <summary>
    /// Null before the first selection, and after SelectWeapon is given an entry that is not in the
    /// list.
    /// </summary>
    private WeaponInfo weaponInHand = null;
    /// <summary>
    /// Weapon attach bone of the live figure. The held weapon is parented here while standing.
    /// </summary>
    private GameObject rightHand = null;
    private GameObject pelvis = null;
    private GameObject shadow = null;
    
    /// <summary>
    /// Time.time when SetDead ran; -1 while alive.
    /// </summary>
    private float deathTime = -1;
    private bool isDead = false;
    private bool isFainted = false;
    /// <summary>
    /// Set when the corpse starts sinking, so FixedUpdate stops pinning it to
    /// ragdollDisablePosition.
    /// </summary>
    private bool clearingDeadSoldier = false;
    
    private Animator animator = null;
    private PlayerAnimatorControlNew animatorControl = null;
    
    public float minRunSpeed = 4.6f;
	public float maxRunSpeed = 6f;

 	/// <summary>
 	/// Passed to Weapon.Reload. Callers set it false for silent refills, and AddBulletsToWeapon
 	/// sets it back to true after each use.
 	/// </summary>
 	private bool playReloadSound = true;
    
    /// <summary>
    /// Wake-up blend data: the start pose is taken from the ragdoll pelvis relative to the root. A
    /// start time above zero means the blend is running.
    /// </summary>
    private Quaternion faintResumeStartRotation;
    private Vector3 faintResumeStartPosition;
    private float faintResumeStartTime = -1;
    private float faintResumeAnimationDuration = 1f;

    private AudioSource damageAudioSource = null;
    
    /// <summary>
    /// Update opens its wall-penetration checks only within 0.3 s (ragdoll) or 0.1 s (standing) of
    /// this time. The initial -10 keeps both windows closed.
    /// </summary>
    private Vector3 lastDamageReceivedPos = Vector3.zero;
    private float lastDamageReceivedTime = -10;
    private float lastWallPenetrationHackExecuted = 0;
    
    /// <summary>
    /// Set in OnDeath and DisableSeparateRagdoll; the latter forces the height to spawnYOffset.
    /// </summary>
    private Vector3 ragdollDisablePosition; // The position that is used from FixedUpdate() so that even non-kinematic ragdoll will be stopped

    /// <summary>
    /// One carried weapon: its prefab, an instance created lazily on first selection, and reserve
    /// bullets not yet loaded into that instance.
    /// </summary>
    private class WeaponInfo
	{
		public int bullets;
		public Weapon weaponPrefab;
		public Weapon weapon;
		
		/// <summary>
		/// Comparison for List.Sort that puts lower prefab order first. Equal orders return 0, and
		/// List.Sort is unstable, so equal-order weapons keep no guaranteed relative position.
		/// </summary>
		public static int CompareByOrder(WeaponInfo a, WeaponInfo b)
		{
			if (a.weaponPrefab.order < b.weaponPrefab.order)
			{
				return -1;
			}
			
			if (a.weaponPrefab.order > b.weaponPrefab.order)
			{
				return 1;
			}
			
			return 0;
		}
	}

	/// <summary>
	/// Finds the optional audio source and removes the figure embedded in the prefab, remembering
	/// its name for later lookups. It then finds the shadow and leaves only the capsule active for
	/// physics.
	/// </summary>
	void Awake()
	{
	    Transform damageAudioSourceTransform = transform.Find("DamageAudioSource");
	    if (damageAudioSourceTransform)
	    {
	    	damageAudioSource = damageAudioSourceTransform.gameObject.GetComponent< AudioSource >();
	    }
	    
        // Only these two figure names are recognised, and the first match wins. With neither
        // present, nothing is destroyed and ragdollRootName stays null.
        if (transform.Find("ardalean_412tri") != null) {
            ragdollRootName = "ardalean_412tri";
            ourCharacterRoot = transform.Find(ragdollRootName);
            // The embedded figure is destroyed here; EnableBattleMode later builds a fresh copy
            // from ourOwnPrefab.
            DestroySoldierFigure();
        } else if (transform.Find("chedirrean1") != null) {
            ragdollRootName = "chedirrean1";
            ourCharacterRoot = transform.Find(ragdollRootName);
            DestroySoldierFigure();
        }

        Transform shadowTransform = transform.Find("Blob");
        shadow = shadowTransform ? shadowTransform.gameObject : null;
        if (shadow == null) {
            Debug.LogWarning("FenvizoSoldier - could not find shadow!");
        }
        
        // The capsule is enabled first. DisableRagdoll, with no separate ragdoll present, then
        // turns off every other child rigidbody and collider while skipping the capsule.
        EnableTheBigCapsule();
	    DisableRagdoll();
	}

    /// <summary>
    /// Each critical lookup failure logs and returns early, leaving ourCharacterRoot unchanged. On
    /// success the figure is tinted, placed at this object's local origin, its hand and pelvis
    /// bones are found, and a held weapon is moved onto the new hand.
    /// </summary>
    private void InstantiateSoldierFigure()
    {
        if (ourOwnPrefab == null)
        {
            Debug.LogError("FenvizoSoldier::InstantiateSoldierFigure - CRITICAL: own prefab is null!");
            return;
        }
        
        Transform tempFigureTransform = ourOwnPrefab.transform.Find(ragdollRootName);
        if (tempFigureTransform == null)
        {
            Debug.LogError("FenvizoSoldier::InstantiateSoldierFigure - CRITICAL: no soldier figure found from our own prefab!");
            return;
        }
        
        GameObject tempFigure = tempFigureTransform.gameObject;
        
        GameObject instantiatedFigure = GameObject.Instantiate(tempFigure);  
        if (instantiatedFigure == null)
        {
            Debug.LogError("FenvizoSoldier::InstantiateSoldierFigure - CRITICAL: could not instantiate soldier figure");
            return;
        }
		
        // Default tint, used when the level number has no colour. For example, with three colours
        // a level number of 3 keeps this default.
        Color mainColor = new Color(1, 1, 1, 0);
        // GetSkill averages the Shooter and Health skill; GameManager turns that value into a
        // level index.
        int skillLevelNumber = ElriNex.Singleton<GameManager>.Instance.GetSkillLevelNumber(GetSkill());
        if (skillLevelNumber < skillLevelMainColors.Length)
        {
            mainColor = skillLevelMainColors[skillLevelNumber];
        }
        
        // Expects a child named mplayerhigh with a Renderer. Renderer.material gives this figure
        // its own material instance, so the tint does not change other soldiers.
        instantiatedFigure.transform.Find("mplayerhigh").GetComponent<Renderer>().material.color = mainColor;

        animator = instantiatedFigure.GetComponent<Animator>();
        animatorControl = instantiatedFigure.GetComponent<PlayerAnimatorControlNew>();
        // The coroutine waits one second before touching the animator, so the reparenting below
        // finishes first.
        StartCoroutine(ForceOneFrameOfAnimation());

        ourCharacterRoot = instantiatedFigure.transform;
        ourCharacterRoot.parent = gameObject.transform;
        ourCharacterRoot.localPosition = Vector3.zero;
        ourCharacterRoot.localRotation = Quaternion.identity;

        // This bone path is fixed. A rig with other bone names leaves rightHand null, and
        // InstantiateWeapon then refuses to create any weapon.
        Transform rightHandTransform = ourCharacterRoot.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/Bip01 R UpperArm/Bip01 R Forearm/Bip01 R Hand/WeaponAttachPoint");
        rightHand = rightHandTransform ? rightHandTransform.gameObject : null;
		Transform pelvisTransform = ourCharacterRoot.Find("Bip01/Bip01 Pelvis");
		pelvis = pelvisTransform ? pelvisTransform.gameObject : null;

        if (rightHand == null)
        {
            Debug.LogWarning("FenvizoSoldier::InstantiateSoldierFigure - could not find right hand!");
        }
        else
        {
            // A weapon that DestroySoldierFigure moved onto this object goes back into the new
            // hand, with identity local rotation.
            if (weaponInHand != null && weaponInHand.weapon != null)
            {
                weaponInHand.weapon.gameObject.transform.parent = rightHand.transform;
                weaponInHand.weapon.transform.localRotation = Quaternion.identity;
                weaponInHand.weapon.transform.localPosition = weaponInHand.weapon.rightHandRelativePosition;
            }
        }
        
        if (pelvis == null)
        {
            Debug.LogWarning("FenvizoSoldier::InstantiateSoldierFigure - could not find pelvis!");
        }
    }

    /// <summary>
    /// Reparents the held weapon to this object first, so it is not destroyed along with the hand
    /// bone. Then it removes the figure and clears all bone references.
    /// </summary>
    public void DestroySoldierFigure()
    {
        if (weaponInHand != null && weaponInHand.weapon)
        {
    		weaponInHand.weapon.transform.parent = transform;
        }
    	
        if (ourCharacterRoot != null)
        {
            Destroy(ourCharacterRoot.gameObject);
        }
        
    	ourCharacterRoot = null;
        rightHand = null;
        pelvis = null;
    }

    /// <summary>
    /// Each frame takes one of three branches: a running wake-up blend, following a separate
    /// ragdoll, or the standing wall-penetration correction.
    /// </summary>
    void Update()
    {
        if (faintResumeStartTime > 0)
        {
            if (Time.time - faintResumeStartTime < faintResumeAnimationDuration)
            {
                // animation not yet complete
                float factor = (Time.time - faintResumeStartTime) / faintResumeAnimationDuration;
                            
                // Example with a duration of 1 s: 0.25 s after the start, the factor is 0.25, so
                // the figure has moved a quarter of the way from its fallen pose to the identity
                // pose.
                ourCharacterRoot.localRotation = Quaternion.Slerp(faintResumeStartRotation, Quaternion.identity, factor);                
                ourCharacterRoot.localPosition = Vector3.Lerp(faintResumeStartPosition, Vector3.zero, factor);                
            }
            else
            {
                // FaintWakeupCompleted resets the start time to -1, ending this branch. If it
                // returns early (dead, or figure or motor missing), the start time stays set and
                // this branch runs again next frame.
                FaintWakeupCompleted();
            }
        } 
        else if (ragdoll != null)
        {
            // The root follows the ragdoll pelvis horizontally at a fixed height, so child objects
            // such as the shadow move with the body.
            Vector3 newPos = ragdollPelvis.transform.position; 
            
            newPos.y = spawnYOffset;
            
            Vector3 diff = newPos - transform.position;
            // Squared distance divided by frame time, not a true speed. At 1/60 s per frame, the
            // threshold of 100 below is crossed by a jump of about 1.3 m (1.3² × 60 ≈ 101).
            float diffSpeed = diff.sqrMagnitude / Time.deltaTime;

            // Check for wall penetration
            // Time.deltaTime == 0 when the game is paused. Wall penetration checks *must* co count when waiting for the game to continue!
            if (Time.deltaTime > 0 && Time.time - lastDamageReceivedTime < 0.3f && diff.sqrMagnitude > 1)
            {
				// Runs only within 0.3 s of damage and when the pelvis is more than 1 m from the
				// root. The ray ignores the Fighters layer, so only level geometry between root
				// and pelvis can block it.
				Vector3 ray = ragdollPelvis.transform.position - transform.position;
                int layerMask = ~(1 << LayerMask.NameToLayer("Fighters"));
                RaycastHit hit;
                // The Raycast result is not used; hit.transform is null when nothing was hit, and
                // the next check relies on that.
                Physics.Raycast(transform.position, ray, out hit, ray.magnitude, layerMask);
                
                if (hit.transform)
                {
                    // The pelvis is moved 1 m from the root along the surface normal that was hit,
                    // keeping its current height.
                    Vector3 traversalPoint = transform.position;
                    traversalPoint += hit.normal.normalized;
                    traversalPoint.y = ragdollPelvis.transform.position.y;                    
                    ragdollPelvis.transform.position = traversalPoint;
                    lastWallPenetrationHackExecuted = Time.time;
                }                
            }

            // Too fast a ragdoll movement or falling below the level is considered a glitch
            if (Time.deltaTime > 0 && !IsDead())
            {
                // A jump or a fall below -0.5 kills a soldier still alive with 200 damage credited
                // to the previous damager. A zero deltaTime (paused game) skips this, because
                // diffSpeed would then come from a division by zero.
                if (diffSpeed > 100)
                {
                    gameObject.GetComponent<Health>().OnDamage(200, 0, 0, transform.forward, gameObject.GetComponent<Health>().lastDamager);
                }
                else if (ragdollPelvis.transform.position.y < -0.5f)
                {
                    gameObject.GetComponent<Health>().OnDamage(200, 0, 0, transform.forward, gameObject.GetComponent<Health>().lastDamager);
                }
            }
            
            // Below -0.5 the shadow is hidden, whether or not the soldier is already dead.
            if (ragdollPelvis.transform.position.y < -0.5f)
            {
                if (shadow != null && shadow.GetComponent<Renderer>().enabled)
                {
                    shadow.GetComponent<Renderer>().enabled = false;
                }
            }
            
            // The root is snapped after the checks, so the next frame's diff is measured from
            // here.
            transform.position = newPos;            
        }
        else
        {
            // Check for wall penetration            
            if (Time.time - lastDamageReceivedTime < 0.1f)
            {
                // Vector from where the damage landed to the current position. Only moves of more
                // than 1 m within 0.1 s of the damage are checked.
                Vector3 ray = transform.position - lastDamageReceivedPos;
                if (ray.sqrMagnitude > 1)
                {
                    int layerMask = ~(1 << LayerMask.NameToLayer("Fighters"));
                    RaycastHit hit;
                    Vector3 rayStart = lastDamageReceivedPos;
                    // The ray is cast at a fixed height of 0.1 from the damage position toward the
                    // current position.
                    rayStart.y = 0.1f;
                    Physics.Raycast(rayStart, ray, out hit, ray.magnitude, layerMask);
					
                    if (hit.transform)
                    {
                        // Places the soldier 1 m past the hit point along the travel direction.
                        // Example: damage at x=0 and a hit at x=3 puts the soldier at x=4, at
                        // spawnYOffset height.
                        Vector3 traversalVector = hit.point - lastDamageReceivedPos;
                        
                        Vector3 traversalPoint = hit.point + traversalVector.normalized;
                        traversalPoint.y = spawnYOffset;
                        transform.position = traversalPoint;
                        lastWallPenetrationHackExecuted = Time.time;
                    }
                }
            }
        }
    }
    
    // The level geometry of some levels is unfortunately so that the battle mix area cannot be kept solid.
    IEnumerator AtPlayableAreaCheck()
	{
		// Checks every 4 s while the object is active and the soldier is alive. Each axis is
		// tested separately, so one pass can start more than one placement coroutine.
		while(gameObject.activeInHierarchy && !IsDead())
        {
		    // The box edges are center ± extents. For example, center.x 0 and extents.x 50 allow x
		    // from -50 to 50.
		    if (transform.position.x > levelBounds.center.x + levelBounds.extents.x)
		    {
                Debug.LogWarning("FenvizoSoldier - was at " + transform.position + ", respawning because x outside " + levelBounds);

                StartCoroutine(army.PlaceSoldierToSpawnArea(this, true));
            }
            
            if (transform.position.x < levelBounds.center.x - levelBounds.extents.x)
            {
                Debug.LogWarning("FenvizoSoldier - was at " + transform.position + ", respawning because x outside " + levelBounds);

                StartCoroutine(army.PlaceSoldierToSpawnArea(this, true));
            }
            
            if (transform.position.z > levelBounds.center.z + levelBounds.extents.z)
            {
                Debug.LogWarning("FenvizoSoldier - was at " + transform.position + ", respawning because z outside " + levelBounds);

                StartCoroutine(army.PlaceSoldierToSpawnArea(this, true));
            }
            
            if (transform.position.z < levelBounds.center.z - levelBounds.extents.z)
            {
                Debug.LogWarning("FenvizoSoldier - was at " + transform.position + ", respawning because z outside " + levelBounds);

                StartCoroutine(army.PlaceSoldierToSpawnArea(this, true));
            }
            
            // The loop ends on death or deactivation; EnableBattleMode starts a new one.
            yield return new WaitForSeconds(4);
        }
    }
    
    /// <summary>
    /// Returns null without a prefab or a right hand. Otherwise it creates the instance at the
    /// hand, using the prefab's configured local rotation and offset, and wires it to this
    /// soldier's Shooter.
    /// </summary>
    private Weapon InstantiateWeapon(Weapon weapon)
    {
        if (weapon == null)
        {
            Debug.LogWarning("FenvizoSoldier::InstantiateWeapon - Weapon is null");
            return null;
        }
        
        if (rightHand == null)
        {
            Debug.LogWarning("FenvizoSoldier::InstantiateWeapon - Right hand is null");
            return null;
        }

        Weapon weaponInstance = Instantiate(weapon, Vector3.zero, Quaternion.identity) as Weapon;
        weaponInstance.transform.parent = rightHand.transform;
        weaponInstance.transform.localRotation = Quaternion.Euler(weaponInstance.rightHandRelativeRotation);
        weaponInstance.transform.localPosition = weaponInstance.rightHandRelativePosition;
        // Aiming follows the Shooter while standing. EnableRagdoll switches it to the weapon's own
        // transform, and FaintWakeupCompleted switches it back.
        weaponInstance.shooter = Shooter;
		weaponInstance.shootRotationTransform = Shooter.transform;
        return weaponInstance;
    }
    
    /// <summary>
    /// The previous weapon is only deactivated, so its instance and loaded bullets are kept for
    /// reuse. An entry not in the list leaves the soldier with nothing selected.
    /// </summary>
    private void SelectWeapon(WeaponInfo weaponInfo)
    {
        if (weaponInHand != null)
        {
            if (weaponInHand.weapon != null)
            {
                weaponInHand.weapon.FiringOff(); 
                weaponInHand.weapon.gameObject.SetActive(false);
            }
            
            weaponInHand = null;
        }
        
        if (!weapons.Contains(weaponInfo))
        {
            return;
        }
        
        weaponInHand = weaponInfo;
        
        if (weaponInHand.weapon == null)
        {
            // InstantiateWeapon returns null without a right hand. The entry is still selected,
            // but AddBulletsToWeapon then does nothing.
            weaponInHand.weapon = InstantiateWeapon(weaponInHand.weaponPrefab);    
        }
        else
        {
            weaponInHand.weapon.gameObject.SetActive(true);
        }
	    
        Shooter.WeaponInUse = weaponInHand.weapon;
        // Each switch loads reserve ammo into the newly selected weapon.
        AddBulletsToWeapon();
        
        // Update weapon button if necessary
        if (Dir.ic.targetSoldier == this)
        {
            Dir.ic.UpdateWeaponButton();
        }
    }
    
    /// <summary>
    /// Returns -1 when no weapon instance is held.
    /// </summary>
    public float GetLastShootTime()
    {
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return -1;
        }
        
        return weaponInHand.weapon.GetLastFireTime();
    }
    
    // Put bullets to weapon until either the ammo in stock runs out or the weapon is full
    private void AddBulletsToWeapon()
    {
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return;
        }

        // All reserve bullets are offered, and only the number Reload reports as taken is removed.
        // For example, if Reload takes 30 of 45 offered, 15 stay in reserve.
        int bulletsToAdd = weaponInHand.bullets;        
        
        if (bulletsToAdd <= 0)
        {
            return;
        }
        
        int bulletsAdded = weaponInHand.weapon.Reload(bulletsToAdd, playReloadSound);
        weaponInHand.bullets -= bulletsAdded;
        
        // Resetting here makes a caller's silent-reload setting last for one reload only.
        playReloadSound = true;
    }
    
    // Called by the weapon(s) when they have been shooting but don't have bullets to load, in order to change to the next weapon
    public void WeaponOutOfAmmo()
    {
        // Does nothing without a held instance.
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return;
        }
        
        // A dead or fainted soldier only stops firing and does not switch weapons.
        if (isDead || isFainted)
        {
            weaponInHand.weapon.FiringOff();
            return;
        }
        
        int bulletsLeft = weaponInHand.bullets;
        
        // Reserve ammo is left, so the same weapon is reloaded instead of switched.
        if (bulletsLeft > 0)
        {
            AddBulletsToWeapon();
            return;
        }
        
        // Preferably use a weapon that has bullets left
        // First loop: use non-explosive weapons
        // Second loop: use explosive weapons
        bool allowExplosive = weaponInHand.weapon.explosiveWeapon;

        // If the current weapon is explosive, one pass allows every weapon. Otherwise the first
        // pass skips explosive weapons and a second pass allows them. Each pass steps
        // weapons.Count times and starts firing the first selected weapon that has bullets.
        int loopCount = 1;
        
        if (!allowExplosive)
        {
            loopCount = 2;
        }
        
        for (int j = 0; j < loopCount; ++j)
        {
            for (int i = 0; i < weapons.Count; ++i)
            {
                // SelectNextWeapon already passes over empty weapons. When none qualifies, the
                // selection stays as it was, and the bullet check below finds nothing.
                SelectNextWeapon(!allowExplosive);
                
                // Counts reserve plus loaded bullets.
                int bulletsInCurrentWeapon = GetWeaponBullets(weaponInHand);
                
                if (bulletsInCurrentWeapon > 0)
                {
                    weaponInHand.weapon.Firing = true;
                    return;   
                }
            }
            
            allowExplosive = true;
        }
    }
	
	/// <summary>
	/// Reserve plus loaded bullets of the selected weapon; 0 with nothing selected.
	/// </summary>
	public int GetWeaponBullets()
	{
        if (weaponInHand == null)
        {
			return 0;
        }
        
        return GetWeaponBullets(weaponInHand);
    }
    
    public float GetWeaponReloadingCompletionPercentage()
    {
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return 0;
        }
        
        return weaponInHand.weapon.GetReloadingPercentage();
    }
    
    /// <summary>
    /// Loaded bullets only. Returns 0 while a reload is in progress.
    /// </summary>
    public int GetBulletsInMagazine()
    {
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return 0;
        }
        
        if (weaponInHand.weapon.IsReloading())
        {
            return 0;
        }
        
        return weaponInHand.weapon.Bullets;
    }
    
    /// <summary>
    /// Read from the prefab, so it works before any instance exists.
    /// </summary>
    public int GetWeaponMagazineSize()
    {
        if (weaponInHand == null)
        {
            return 0;
        }
        
        return weaponInHand.weaponPrefab.magazineSize;
    }
    
    public int GetWeaponRefillMagazines()
    {
        if (weaponInHand == null || weaponInHand.weapon == null)
        {
            return 0;
        }
        
        return weaponInHand.weaponPrefab.refillMagazines;
    }

    /// <summary>
    /// An entry never selected has no instance, so only its reserve counts.
    /// </summary>
    private int GetWeaponBullets(WeaponInfo weaponInfo)
    {
        int bullets = weaponInfo.bullets;

        if (weaponInfo.weapon)
        {
            bullets += weaponInfo.weapon.Bullets;
        }

        return bullets;
    }
    
    /// <summary>
    /// Selects the first weapon in sort order that has any bullets. The selection is left unchanged
    /// when all are empty.
    /// </summary>
    public void SelectFirstWeapon()
    {
        foreach (WeaponInfo wi in weapons)
        {
            if (GetWeaponBullets(wi) > 0)
            {
                SelectWeapon(wi);
                return;
            }
        }
    }
    
    /// <summary>
    /// Needs at least one weapon, because index 0 is read even when the list is empty.
    /// </summary>
    public void SelectRandomWeapon()
    {
        int weaponIndex = UnityEngine.Random.Range(0, weapons.Count);
        WeaponInfo chosenWeaponInfo = weapons[weaponIndex];
        SelectWeapon(chosenWeaponInfo);
        
        // An empty random pick falls through to the next weapon that has bullets.
        if (GetWeaponBullets(weaponInHand) == 0)
        {
            SelectNextWeapon();
        }
    }

	/// <summary>
	/// True while the held weapon is firing or reloading.
	/// </summary>
	public bool IsShooting()
	{
		if (weaponInHand == null)
		{
			return false;
		}
		else if (weaponInHand.weapon)
		{
			return weaponInHand.weapon.IsFiringOrReloading();
		}
		
		return false;
	}

    // Selects the next or previous weapon. Continues the count from current end if end is reached...
    private void SelectNextOrPreviousWeapon(bool chooseOnlyNonExplosiveWeapons, bool selectNext)
    {
		// With nothing selected, falls back to the first weapon that has bullets.
		if (weaponInHand == null)
		{
			SelectFirstWeapon();
			return;
		}

        // find out weapon selected weapon
        int index = -1;
        int count = 0;
        
        // Finds the current entry by reference. An entry no longer in the list falls back to the
        // first weapon.
        foreach (WeaponInfo wi in weapons)
        {
        	if (wi == weaponInHand)
        	{
        		index = count;
        		break;
        	}
        	
        	++count;
        }
        
        if (index < 0)
        {
        	SelectFirstWeapon();
        	return;
        }
        
        // now take next that has ammo
        for (int i = 0, size = weapons.Count; i < size; ++i)
        {
        	// Steps at most size times with wrap-around, so the current weapon is the last
        	// candidate. Example: with 3 weapons and the current one at index 2, stepping forward
        	// visits 0, 1, 2.
        	if (selectNext)
        	{
        		index++;
	        	if (index >= size)
	        	{
	        		index = 0;	
	        	}
        	}
        	else
        	{
        		index--;
        		
        		if (index < 0)
        		{
					index = size - 1;
        		}
        	}
        	
			WeaponInfo wi = weapons[index];
            bool explosive = wi.weaponPrefab.explosiveWeapon;
			
        	if (GetWeaponBullets(wi) > 0)
        	{
        		// With the filter on, explosive weapons that have ammo are skipped. If every
        		// candidate is skipped, the selection is unchanged.
        		if (chooseOnlyNonExplosiveWeapons && explosive)
        		{
					continue;
        		}
        		
        		SelectWeapon(wi);
        		return;
        	}
        }
    }
    
    public void SelectNextWeapon(bool chooseOnlyNonExplosiveWeapons = false)
    {
        SelectNextOrPreviousWeapon(chooseOnlyNonExplosiveWeapons, true);
    }
    
    public void SelectPreviousWeapon(bool chooseOnlyNonExplosiveWeapons = false)
    {
        SelectNextOrPreviousWeapon(chooseOnlyNonExplosiveWeapons, false);
    }

    public void OnLevelWasLoaded()
    {
        // Only a soldier whose component is enabled refreshes the camera transform.
        if (enabled)
        {
            // MonoBehaviours don't get reinit, so if it was active, it's now active - update the camera transform stored in the GlowPlaneAngleFade component
            GlowPlaneAngleFade glowPlaneAngleFade = gameObject.GetComponentInChildren<GlowPlaneAngleFade>();
            if (glowPlaneAngleFade != null)
            {
                glowPlaneAngleFade.UpdateCameraTransform();
            }
        }
    }
    
    /// <summary>
    /// Average of the Shooter and Health skills. For example, 0.6 and 0.8 give 0.7.
    /// </summary>
    public float GetSkill()
    {
        float skill = 0;
        
        skill += gameObject.GetComponent<Shooter>().GetSkill();
        skill += gameObject.GetComponent<Health>().GetSkill();
        
        skill /= 2f;
        return skill;
    }
    
    public bool IsDead()
    {
        return isDead;
    }
    
    public bool IsFainted()
    {
        return isFainted;
    }
    
    public float DeathTime()
    {
        return deathTime;
    }
    
    // The animator doesn't seem to be initialized when initially hidden
    // That would cause null pointer exceptions in AnimatorControl.GetNormalizedTime(), which is called by editor!
    // Do 1 frame of animation to initialize animator, during which animator ticks.
    // Animator might take a while to load (2-5+ seconds) or may even require another kick every once in a while(!!)
    IEnumerator ForceOneFrameOfAnimation()
    {
        // Check and wait. The second time is required because we engage the animator in this clip
        yield return new WaitForSeconds(1);
        
        // The visible and invisible messages go to the figure's animator object one frame apart.
        // DontRequireReceiver avoids errors when nothing handles them.
        if (animatorControl.enabled)
        {
            // yes, animator is enabled! no need to patch!
        }
        else
        {
            // animation is not enabled - assume we just started up the game and animator needs to load
            animator.gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
            yield return new WaitForEndOfFrame();
            animator.gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Credits the kill and reports it, tells the army, stops the AI and the capsule, then either
    /// ragdolls or hides the soldier depending on the time scale. isDead is set last, so the army
    /// callback still sees the soldier as alive.
    /// </summary>
    private void OnDeath()
    {
        // Update kills
        GameObject lastDamager = gameObject.GetComponent<Health>().lastDamager;
        if (lastDamager)
        {
            FenvizoSoldier attackerSoldier = lastDamager.GetComponent<FenvizoSoldier>();
            Shooter s = lastDamager.GetComponent<Shooter>();
            
            if (s)
            {
                // The kill counts for any attacker with a Shooter, whatever its army.
                s.kills++;
                
                // Target better
                if (Dir.ic.Target == attackerSoldier && Dir.ic.Target.army != army)
                {
                    Dir.ic.AddBattleKill(this, attackerSoldier);
                }
                
                // Target worse
                if (Dir.ic.Target == this)
                {
                    Dir.ic.AddBattleDeath();
                }
            }
            else
            {
                Debug.LogError("FenvizoSoldier::OnDeath - lastDamager " + lastDamager.name + " does not have shooter component!");
            }
        }
        else
        {
            Debug.LogError("FenvizoSoldier::OnDeath - " + name + " dying while lastDamager is null");
        }
                
        // Runs before the ragdoll switch and before isDead is set.
        army.OnSoldierDeath(gameObject);
        
        // Make sure that no shooting etc. is done while ragdolling around
        gameObject.GetComponent<SoldierAIController>().enabled = false;
        
        DisableTheBigCapsule();
        
        if (Time.timeScale >= 1) // Death is only logically complete with a ragdoll, in FPS it would be shown even when time is stopped while dead
        {
	        // FixedUpdate pins the root here once the separate ragdoll is gone.
	        ragdollDisablePosition = transform.position;
	        EnableRagdoll();
	        
	        if (ragdoll != null)
	        {
		        // Bodies move to the DeadFighters layer, so the wall rays, which only exclude
		        // Fighters, can hit them.
		        SetLayerRecursively(ragdoll.transform, LayerMask.NameToLayer("DeadFighters"));
	        }
	        
	        animator.enabled = false;
	        // After ragdollSimulationTime, DisableRagdoll copies the ragdoll pose back to the
	        // figure and destroys the ragdoll.
	        Invoke("DisableRagdoll", ragdollSimulationTime);
	        
	        StartCoroutine(ClearDeadSoldier());
			// Kept enabled so Update keeps following the ragdoll.
			enabled = true;
        }
        else
        {
        	// Time is stopped, ragdoll is not used!
	        gameObject.SetActive(false);
        }

		// Time.time at this point becomes the value DeathTime returns.
		SetDead();
    }
    
    /// <summary>
    /// Public, so callers can mark a soldier dead without the ragdoll sequence.
    /// </summary>
    public void SetDead()
    {
        isDead = true;
		deathTime = Time.time;
    }
    
    void FixedUpdate()
    {
		// Prevent non-kinematic ragdoll from sliding down the wall. isKinematic is effectively disabled when the battle is done or time is stopped.
		if (ragdoll == null && isDead && !clearingDeadSoldier)
		{
			// Applies only after a separate ragdoll is gone. It stops once clearingDeadSoldier is
			// set, so the sinking is not undone each physics step.
			transform.position = ragdollDisablePosition;
		}
	}
	
	/// <summary>
	/// Records where and when damage landed; the wall checks in Update measure from these values.
	/// </summary>
	void OnDamageReceived(float amount)
	{
		lastDamageReceivedPos = transform.position;
		lastDamageReceivedTime = Time.time;
    }

    /// <summary>
    /// Waits five seconds past the ragdoll time, turns off the capsule collider, sinks the root and
    /// then deactivates the object.
    /// </summary>
    private IEnumerator ClearDeadSoldier()
    {
	    yield return new WaitForSeconds(ragdollSimulationTime + 5);

		theBigCapsuleCollider.enabled = false;
	    theBigCapsuleRigidbody.isKinematic = false;
	    theBigCapsuleRigidbody.velocity = Vector3.zero;
	    
        clearingDeadSoldier = true;
        float sinkStartTime = Time.time;
        float sinkStartDepth = Mathf.Min(spawnYOffset, transform.position.y);
        // Example: y 1.1 and spawnYOffset 1.1 give a start of 1.1 and an end of min(-2, -0.9) =
        // -2. Lerp aims 0.1 below the end, so the root passes the loop limit before two seconds
        // are up.
        float sinkEndDepth = Mathf.Min(-2, sinkStartDepth - 2);
        Vector3 sinkStartPos = transform.position;
        while (transform.position.y > sinkEndDepth)
        {
            Vector3 newPos = sinkStartPos;
            newPos.y = Mathf.Lerp(sinkStartDepth, sinkEndDepth - 0.1f, (Time.time - sinkStartTime) / 2);
            transform.position = newPos;
            // Yielding any ordinary value waits one frame.
            yield return true;
        }
        gameObject.SetActive(false);
    }

	/// <summary>
	/// Ignored when already dead or fainted. The soldier becomes a ragdoll, its animation, motor
	/// and firing stop, a non-player soldier's AI is reset, and OnFaintResume is scheduled.
	/// </summary>
	void OnFaint()
    {
        if (isDead || isFainted)
        {
            return;
        }
        
        DisableTheBigCapsule();
        EnableRagdoll();
        
        animator.enabled = false;
        animatorControl.enabled = false;
        
        // Random faint duration between 2 and 5 seconds.
        float fauntDuration = UnityEngine.Random.Range(2f, 5f);

        isFainted = true;
        Motor.enabled = false;

        if (weaponInHand != null && weaponInHand.weapon)
        {
            weaponInHand.weapon.FiringOff();
        }

        if (this != army.PlayersSoldier)
        {
            gameObject.GetComponent<SoldierAIController>().ResetState();
        }

        Invoke("OnFaintResume", fauntDuration);
        
        enabled = true; // In case this was on a dead fighter that started reloading.
    }

    /// <summary>
    /// Does nothing if the soldier died while fainted.
    /// </summary>
    private void OnFaintResume()
    {
        if (isDead)
        {
            return;
        }

		// Once the battle is done, the soldier is set upright at once, with no blend.
		if (ElriNex.Singleton< GameManager >.Instance.IsBattleDone())
		{
			FaintWakeupCompleted();
			return;
		}

		// Check that the ragdoll has terrain below it - if not, then enter physics limbo!!
		int layerMask = ~(1 << LayerMask.NameToLayer("Fighters"));
		RaycastHit hit;
		Vector3 rayStart = transform.position;
		rayStart.y = 0.25f;
		// The ray starts at 0.25 and reaches 0.5 down, to -0.25. With no hit below the body, the
		// soldier is killed with 1000 damage instead of getting up.
		Physics.Raycast(rayStart, Vector3.down, out hit, 0.5f, layerMask);
		
		if (!hit.transform)
		{
			Health h = gameObject.GetComponent< Health >();
			
			if (h != null)
			{
				h.OnDamage(1000, 0, 0, transform.forward, h.lastDamager);
			}

			return;
		}
				    
		if (ragdollPelvis == null)
		{
			FaintWakeupCompleted();
			return;
		}
		
		// Multiplying by the inverse root rotation gives the pelvis orientation in the root's
		// local space. That is the starting rotation for the blend in Update.
		faintResumeStartRotation = Quaternion.Inverse(transform.rotation) * ragdollPelvis.transform.rotation;
		faintResumeStartPosition = ragdollPelvis.transform.position - transform.position;

		ourCharacterRoot.localRotation = faintResumeStartRotation;

		EnableTheBigCapsule();
		DisableRagdoll();

		faintResumeStartTime = Time.time;
		enabled = true;

		animator.enabled = true;
    }

    /// <summary>
    /// Returns early when dead, or when the figure or motor is missing; in those cases isFainted
    /// stays true. Otherwise it snaps the root height, resets the figure's local pose, and restores
    /// the weapon's aim transform with its collider off.
    /// </summary>
    void FaintWakeupCompleted()
    {
        if (isDead)
        {
            return;
        }
        
        Vector3 newPos = transform.position;
        newPos.y = spawnYOffset;
        transform.position = newPos;
        
        if (ourCharacterRoot == null || Motor == null)
        {
            // this seemed to happen sometime in end
            return;
        }
        
		ourCharacterRoot.localRotation = Quaternion.identity;
		ourCharacterRoot.localPosition = Vector3.zero;

        Motor.enabled = true;

        isFainted = false;
		faintResumeStartTime = -1f;
		
        if (weaponInHand != null && weaponInHand.weapon != null)
        {
			weaponInHand.weapon.shootRotationTransform = Shooter.transform;

			if (weaponInHand.weapon.GetComponent< Collider >() != null)
			{
				weaponInHand.weapon.GetComponent< Collider >().enabled = false;
			}
        }
    }
    
	/// <summary>
	/// Mirrors EnableRagdoll. With a separate ragdoll, it destroys it and makes the capsule dynamic
	/// again. Otherwise it makes every active child rigidbody except the capsule kinematic and
	/// non-colliding, and disables every active child collider except the capsule's, including a
	/// held weapon's.
	/// </summary>
	private void DisableRagdoll()
	{
		if (ragdoll)
        {
            DisableSeparateRagdoll();

		    // The capsule is left dynamic with zero velocity.
		    theBigCapsuleRigidbody.isKinematic = false;
		    theBigCapsuleRigidbody.velocity = Vector3.zero;
		    
		    return;
        }
        else
        {
            Rigidbody[] components = gameObject.GetComponentsInChildren<Rigidbody>();
    		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
    	    
    		if (components != null)
            {
    		    foreach (Rigidbody component in components)
                {
    				if (component != theBigCapsuleRigidbody)
                    {
    				    component.isKinematic = true;
    				    component.detectCollisions = false;
    				}
    		    }
    	    }
    		
            if (colliders != null)
            {
    		    foreach (Collider coll in colliders)
                {
    				if (coll != theBigCapsuleCollider)
                    {
    				    coll.enabled = false;
    				}
    		    }
    	    }
        }
    }

	/// <summary>
	/// Aiming switches to the weapon's own transform and its collider is enabled. A set
	/// ragdollPrefab chooses a separate ragdoll; otherwise the child bodies and colliders, except
	/// the capsule's, become active physics.
	/// </summary>
	private void EnableRagdoll()
	{
		if (weaponInHand != null && weaponInHand.weapon != null)
		{
			weaponInHand.weapon.shootRotationTransform = weaponInHand.weapon.transform;

			if (weaponInHand.weapon.GetComponent< Collider >() != null)
			{
				weaponInHand.weapon.GetComponent< Collider >().enabled = true;
			}
		}
		
		if (ragdollPrefab)
        {
            EnableSeparateRagdoll();
		    return;
        }
        else
        {
    		Rigidbody[] components = gameObject.GetComponentsInChildren<Rigidbody>();
    		Collider[] colliders = gameObject.GetComponentsInChildren<Collider>();
    		
            if (components != null)
            {
    		    foreach (Rigidbody component in components)
                {
    				if (component != theBigCapsuleRigidbody)
                    {
    				    component.isKinematic = false;
    				    component.detectCollisions = true;
    				}
    		    }
    	    }
    	    
            if (colliders != null)
            {
    		    foreach (Collider coll in colliders)
                {
    				if (coll != theBigCapsuleCollider)
                    {
    				    coll.enabled = true;
    				}
    		    }
    	    }
        }
        
        // Only the in-place path reaches this line; EnableSeparateRagdoll enables the component
        // itself.
        enabled = true;
	}
	
	/// <summary>
	/// The parameter named enabled hides the component's enabled property inside this method. The
	/// shadow renderer gets back its previous state after the loop, so only the other renderers
	/// change.
	/// </summary>
	private void RenderersEnabled(bool enabled = true)
	{
		bool shadowEnabled = false;
		if (shadow != null)
		{
			shadowEnabled = shadow.GetComponent<Renderer>().enabled;
		}
		
		Renderer[] rendererComponents;
		rendererComponents = gameObject.GetComponentsInChildren<Renderer>();
		
		foreach (Renderer component in rendererComponents)
		{
			component.enabled = enabled;
		}
		
		if (shadow != null)
		{
			shadow.GetComponent<Renderer>().enabled = shadowEnabled;
		}
	}

    /// <summary>
    /// Does nothing if a ragdoll already exists. The new ragdoll is tinted like the figure, placed
    /// at the soldier, posed like the figure, and given half this object's Rigidbody velocity.
    /// </summary>
    private void EnableSeparateRagdoll()
    {
        if (ragdoll)
        {
            return;
        }

        ragdoll = Instantiate(ragdollPrefab);
        Transform ragdollPelvisTransform = ragdoll.transform.Find(ragdollRootName + "/Bip01/Bip01 Pelvis");
        ragdollPelvis = ragdollPelvisTransform ? ragdollPelvisTransform.gameObject : null;
        Transform ragdollRightHandTransform = ragdoll.transform.Find(ragdollRootName + "/Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/Bip01 R UpperArm/Bip01 R Forearm/Bip01 R Hand/WeaponAttachPoint");
        GameObject ragdollRightHand = ragdollRightHandTransform ? ragdollRightHandTransform.gameObject : null;
        
        if (ragdollPelvis == null)
        {
            Debug.LogError("FenvizoSoldier - could not find ragdoll pelvis from '" + ragdoll.name + "'.");
        }
		
		if (ragdollRightHand == null)
        {
            Debug.LogError("FenvizoSoldier - could not find ragdoll right hand from '" + ragdoll.name + "'.");
        }
        else
        {
            if (weaponInHand != null && weaponInHand.weapon != null)
            {
                // The weapon moves under the ragdoll, which is not a child of this object, so
                // RenderersEnabled(false) below does not hide it.
                weaponInHand.weapon.gameObject.transform.parent = ragdollRightHand.transform;
                weaponInHand.weapon.transform.localRotation = Quaternion.identity;
                weaponInHand.weapon.transform.localPosition = weaponInHand.weapon.rightHandRelativePosition;
            }
            
        }
        
        Color mainColor = new Color(1, 1, 1, 0);
        int skillLevelNumber = ElriNex.Singleton<GameManager>.Instance.GetSkillLevelNumber(GetSkill());
        if (skillLevelNumber < skillLevelMainColors.Length)
        {
            mainColor = skillLevelMainColors[skillLevelNumber];
        }        
                
        ragdoll.transform.Find(ragdollRootName + "/mplayerhigh").GetComponent<Renderer>().material.color = mainColor;
        
        ragdoll.transform.position = transform.position;
        ragdoll.transform.rotation = transform.rotation;

        // The figure's renderers are hidden while the ragdoll stands in for it.
        RenderersEnabled(false);
        
        if (ragdollRootName != null)
        {
	        Transform ragdollRoot = ragdoll.transform.Find(ragdollRootName);
	        // Copies the figure's current bone pose onto the ragdoll, matching bones by name.
	        SetTransformsRecursively(ourCharacterRoot, ragdollRoot);
        }
        
        Rigidbody[] rigidBodies = ragdoll.GetComponentsInChildren< Rigidbody >();
        
        foreach (Rigidbody rigidBody in rigidBodies)
        {
	        rigidBody.velocity = gameObject.GetComponent< Rigidbody >().velocity / 2;
        }
        
        enabled = true; // Make sure that this script is receiving updates to wall penetration check
    }
    
    /// <summary>
    /// Sets the layer on the target and every descendant.
    /// </summary>
    private void SetLayerRecursively(Transform target, int layernum)
	{
        target.gameObject.layer = layernum;
        
        for (int i = 0; i < target.GetChildCount(); i++)
        {
            Transform child = target.GetChild(i);
            SetLayerRecursively(child, layernum);
        }
    }

    /// <summary>
    /// Copies world rotation and position from source to target, then recurses into children whose
    /// names match.
    /// </summary>
    private void SetTransformsRecursively(Transform source, Transform target)
    {
        target.rotation = source.rotation;
        target.position = source.position;
        
        for (int i = 0; i < source.GetChildCount(); i++)
        {
            Transform child = source.GetChild(i);

            Transform targetChild = target.Find(child.gameObject.name);
            // Transform.Find also accepts paths, so the parent test keeps only direct children.
            // Unmatched children are skipped along with their whole subtrees.
            if (targetChild && targetChild.parent == target)
            {
                SetTransformsRecursively(child, targetChild);
            }
        }
    }
    
    /// <summary>
    /// Local pose of one bone, stored by name.
    /// </summary>
    private class TransformInfo
    {
        public Quaternion rotation;
        public Vector3 position;
    }
    
    Dictionary<string, TransformInfo> preRagdollPose = new Dictionary<string, TransformInfo>();

    /// <summary>
    /// Stores the local pose of every transform in the subtree by name, clearing the dictionary
    /// only at the top call. A repeated name logs an error and keeps the later entry.
    /// </summary>
    private void SavePoseRecursively(Transform source, Dictionary<string, TransformInfo> target, bool atTopLevel = true)
    {
        if (atTopLevel)
        {
            target.Clear();
        }
        
        TransformInfo ti = new TransformInfo();
        ti.rotation = source.localRotation;
        ti.position = source.localPosition;
        
		if (target.ContainsKey(source.gameObject.name))
        {
            Debug.LogError("SavePoseRecursively - transform '" + source.gameObject.name + "' appears twice inside the transform hierarchy! Loading won't work correctly!");
        }

        target[source.gameObject.name] = ti;
        for (int i = 0; i < source.GetChildCount(); i++)
        {
            Transform child = source.GetChild(i);
            SavePoseRecursively(child, target, false);
        }
    }

    /// <summary>
    /// Restores local poses by name. A transform whose name is not stored stops the descent, so its
    /// children are not restored.
    /// </summary>
    private void LoadPoseRecursively(Dictionary<string, TransformInfo> source, Transform target)
    {
        if (!source.ContainsKey(target.gameObject.name))
        {
            return;
        }
        
        TransformInfo ti = source[target.gameObject.name];
        target.localPosition = ti.position;
        target.localRotation = ti.rotation;        
        
        for (int i = 0; i < target.GetChildCount(); i++)
        {
            Transform child = target.GetChild(i);
            LoadPoseRecursively(source, child);
        }
    }

	/// <summary>
	/// Needs a live ragdoll. It copies the ragdoll pose back to the figure, pins the root at
	/// spawnYOffset height, returns the weapon to the figure's hand, destroys the ragdoll and shows
	/// the renderers again.
	/// </summary>
	private void DisableSeparateRagdoll()
	{
        if (ragdollRootName != null)
        {
            Vector3 newOurPos = transform.position;
            newOurPos.y = spawnYOffset;
            ragdollDisablePosition = newOurPos;

	        Transform ragdollRoot = ragdoll.transform.Find(ragdollRootName);
	        SetTransformsRecursively(ragdollRoot, ourCharacterRoot);
        }

        if (weaponInHand != null && weaponInHand.weapon != null)
        {
            weaponInHand.weapon.gameObject.transform.parent = rightHand.transform;
            weaponInHand.weapon.transform.localPosition = weaponInHand.weapon.rightHandRelativePosition;
        }

        // ragdoll is cleared right away, so Update and FixedUpdate switch branches on the next
        // tick.
        GameObject.Destroy(ragdoll);
	    ragdoll = null;
		RenderersEnabled(true);
	}

    /// <summary>
    /// Velocity is zeroed only while the body is still dynamic; it is then made kinematic,
    /// non-colliding and collider-less.
    /// </summary>
    private void DisableTheBigCapsule()
    {
        if (!theBigCapsuleRigidbody.isKinematic)
		{
		    theBigCapsuleRigidbody.velocity = Vector3.zero;
            theBigCapsuleRigidbody.isKinematic = true;
		}
        
		theBigCapsuleRigidbody.detectCollisions = false;
		theBigCapsuleCollider.enabled = false;
    }

    /// <summary>
    /// Restores the upright body with zero velocity.
    /// </summary>
    private void EnableTheBigCapsule()
    {
        theBigCapsuleRigidbody.isKinematic = false;
        theBigCapsuleRigidbody.detectCollisions = true;
        theBigCapsuleRigidbody.velocity = Vector3.zero;
        theBigCapsuleCollider.enabled = true;
    }
    
    /// <summary>
    /// Ends with the ragdoll off and the capsule dynamic, but with no collisions and no enabled
    /// collider.
    /// </summary>
    public void DisableColliders()
    {
        DisableRagdoll();
        EnableTheBigCapsule();
        theBigCapsuleRigidbody.detectCollisions = false;
        theBigCapsuleCollider.enabled = false;
    }

    /// <summary>
    /// Builds the figure, sets standing physics, shows renderers and enables the motor. The
    /// player's soldier keeps a weapon that still has ammo; AI soldiers get a random weapon. Then
    /// damage history is cleared and the bounds check starts.
    /// </summary>
    public void EnableBattleMode()
    {
        InstantiateSoldierFigure();
        
        DisableRagdoll();
        EnableTheBigCapsule();
        
        RenderersEnabled(true);
        
        enabled = true;
        Motor.enabled = true;

        if (this == army.PlayersSoldier)
        {
            // Disable the AI controller also for player's soldier since otherwise we would get an out of sync controller
            gameObject.GetComponent<SoldierAIController>().enabled = false;
            
            // Only a missing or empty weapon is replaced for the player.
            if (weaponInHand == null || GetWeaponBullets(weaponInHand) == 0)
            {
                SelectFirstWeapon();
            }
        }
        else
        {
            gameObject.GetComponent<SoldierAIController>().enabled = true;
            gameObject.GetComponent<SoldierAIController>().ResetState();
            
            SelectRandomWeapon();            
        }
        
        // Clears earlier damage data so the wall checks do not fire at the start of this battle.
        lastDamageReceivedPos = Vector3.zero;
        lastDamageReceivedTime = -10;
        
        StartCoroutine(AtPlayableAreaCheck());
    }
    
    /// <summary>
    /// Falls back to the root position when no shadow was found.
    /// </summary>
    public Vector3 GetShadowPosition()
    {
        if (shadow)
        {
            return shadow.transform.position;
        }
        else
        {
            return transform.position;
        }
    }
    
    public bool HasWeapons()
    {
        return weapons.Count > 0;
    }
    
    public int WeaponCount() { return weapons.Count; }
    
    /// <summary>
    /// Matches by prefab reference.
    /// </summary>
    public bool HasWeapon(Weapon weaponPrefab)
    {
        foreach (WeaponInfo wi in weapons)
        {
            if (wi.weaponPrefab == weaponPrefab)
            {
            	return true;
            }
        }

        return false;   
    }
    
    /// <summary>
    /// Tops up only weapons whose prefab is also in the army team's list. The first such weapon in
    /// sort order gets three times the refill amount, and the held weapon is then reloaded
    /// silently.
    /// </summary>
    public void RefillExistingWeapons()
    {
    	int count = 0;
    	
        foreach (WeaponInfo wi in weapons)
        {
            // Sanity check: Don't add to soldier's weapon slots if army's team isn't
            bool shouldAddToLoadout = false;
            
            foreach (Weapon wp in army.team.weapons)
            {
                if (wi.weaponPrefab == wp)
                {
                    shouldAddToLoadout = true;
                    break;
                }
            }

            if (!shouldAddToLoadout)
            {
		    	continue;
		    }
            
            // Example with refillMagazines 2 and magazineSize 30: the first weapon is topped up to
            // at least 3×2×30 = 180 bullets, each later one to 60.
            int magazinesToGive = 1;
            if (count == 0)
            {
            	magazinesToGive = 3;
            }
            
            ++count;
            
            AddWeaponOrAmmo(wi.weaponPrefab, magazinesToGive);
            
            // playReloadSound is forced false here, overriding what AddWeaponOrAmmo set.
            if (wi == weaponInHand)
            {
            	playReloadSound = false;
            	AddBulletsToWeapon();
            }
        }
    }
    
    /// <summary>
    /// Sets reload sound on for the player's soldier only, then refills using a negative magazine
    /// count.
    /// </summary>
    public void AddWeaponOrAmmo(Weapon weaponPrefab, int ammoMultiplier = 1)
    {
        if (this == army.PlayersSoldier)
        {
			playReloadSound = true;
        }
		else
		{
			playReloadSound = false;
		}
		
        // The sign flip selects refill mode in AddOrRefillWeapon. For example, a multiplier of 3
        // becomes -3.
        AddOrRefillWeapon(weaponPrefab, -1 * ammoMultiplier);
    }
    
    // Positive magazines adds ammo. Negative refills the ammo until it is at least weapon refill/magazine size.
    public void AddOrRefillWeapon(Weapon weaponPrefab, int magazines)
    {
        if (weaponPrefab == null)
        {
            return;
        }
        
        // Finds the existing entry or creates one with zero reserve and no instance, then re-sorts
        // the list.
        WeaponInfo weaponInfo = null;
        foreach (WeaponInfo wi in weapons)
        {
            if (wi.weaponPrefab == weaponPrefab)
	        {
	            weaponInfo = wi;
	            break;
	        }
        }
        
        if (weaponInfo == null)
        {
            weaponInfo = new WeaponInfo();
            weaponInfo.weaponPrefab = weaponPrefab;
            weapons.Add(weaponInfo);
            weapons.Sort(WeaponInfo.CompareByOrder);
        }

        // Add mode adds magazines × magazineSize to the reserve. The held weapon's total is read
        // first, so an empty hand can switch to the weapon just funded.
        if (magazines > 0)
        {
            int bulletsInHand = GetWeaponBullets(weaponInHand);
		    weaponInfo.bullets += weaponInfo.weaponPrefab.magazineSize * magazines;
            
            // Only an empty hand triggers a switch.
            if (bulletsInHand == 0)
            {
                SelectNextWeapon();
            }
        }
        
        // Refill mode never removes ammo. Example: magazines -1, refillMagazines 2 and
        // magazineSize 30 give a minimum of 60; with 25 available, the reserve grows by 35.
        if (magazines < 0)
        {
            int coefficient = -1 * magazines;
            int minAmount = coefficient * weaponPrefab.refillMagazines;
            
            int currentlyAvailable = GetWeaponBullets(weaponInfo);
            
            int minBulletsMagazine = minAmount * weaponInfo.weaponPrefab.magazineSize;
            
            if (currentlyAvailable < minBulletsMagazine)
            {
                int diff = minBulletsMagazine - currentlyAvailable;
                weaponInfo.bullets += diff;   
            }
        }
    }
    
    public void AfterBattleCleanUp(bool wasRealBattle)
    {
        // Health and Shooter are cleaned up before the walking speed is recomputed, because that
        // speed uses their skill. Mathf.Lerp clamps the skill to 0–1, so for example 0.5 gives 5.3
        // with the default speeds.
        Health.AfterBattleCleanUp(wasRealBattle);
        Shooter.AfterBattleCleanUp(wasRealBattle);
        
        // since walkingspeed, fire rate, and health are now dependendent from skill...
		Motor.walkingSpeed = Mathf.Lerp(minRunSpeed, maxRunSpeed, GetSkill());

        // A soldier still fainted is set upright right away.
        if (isFainted)
        {
            FaintWakeupCompleted();        	
        }
	}
	
	/// <summary>
	/// Plays only for the player's soldier, and only when Awake found the DamageAudioSource child.
	/// </summary>
	public void PlayCollectSound(AudioClip collectSound, float volume)
	{
		if (this != army.PlayersSoldier)
		{
			return;
		}
		
		if (damageAudioSource)
		{
			damageAudioSource.PlayOneShot(collectSound, volume);
		}
	}
}
