/*
 * Models one army on the strategic map and in battle: it owns a list of soldier components, a list
 * of day tasks that share one day of time, and its place on an area or route. On the map, tasks
 * are added through AddTask or SetTargetLocation, then PerformAssignedTasks starts training or
 * travel, and Update moves the army along its route while the day simulation runs, entering the
 * target area once the route is fully covered; DayEndUpdateTasks then drops finished one-day
 * tasks. In battle, EnableBattleMode refreshes provider routes and activates soldiers, and
 * PlaceSoldiersToSpawnAreas spreads soldiers and weapon boxes over the given spawn areas.
 * OnSoldierDeath keeps the live counters that AfterBattleCleanUp later resets. The provider route
 * table built by UpdateConnectionsToProviderAreas feeds salary, hiring prices and the number of
 * weapon boxes.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ElriNex;

/// <summary>
/// The AudioSource is what PlayWaitforCommandSound and PlayAgreeSound play their clips through.
/// </summary>
[RequireComponent (typeof (AudioSource))]
public class FenvizoArmy : MonoBehaviour 
{
	/// <summary>
	/// Height given to the army's transform whenever it is placed on the strategic map, in
	/// EnterArea, SetTravelLocation, Update and EnableStrategicPresentation.
	/// </summary>
	public float strategicPosY;

    [HideInInspector]
    public FenvizoTeam team;

    public float armyPresentationMinScale = 1.0f;
    public float armyPresentationMaxScale = 3.0f;
    /// <summary>
    /// Sideways offset per army index when several armies stand in one area, and also the distance
    /// under which two armies on the same route push each other apart in Update.
    /// </summary>
    public float armySpacing = 5.0f;

    /// <summary>
    /// Task costs are fractions of one day; CanReorganize, DetachSoldiers and MergeWithArmy need at
    /// least 0.35 of the day unassigned, and hiring needs 0.3.
    /// </summary>
    private float reorganizingTaskCost = 0.35f;
    private float hiringTaskCost = 0.3f;
    private int minLiveSoldiersOnField = 20;

	/// <summary>
	/// Inputs of GetTotalGoldSalary: a flat cost per army plus a cost per soldier, scaled by the
	/// provider connection factor, plus a skill extra of up to 10 per soldier.
	/// </summary>
	private float armyDailySalary = 100.0f;
	private float soldierDailySalary = 30.0f;
	/// <summary>
	/// Multiplied by the cheapest provider route cost, so a route cost of 5 gives a factor of 0.55;
	/// the result is capped at noProviderConnectionCostFactor, which is also what an army with no
	/// provider route pays.
	/// </summary>
	private float providerConnectionCostFactor = 0.11f;
	private float noProviderConnectionCostFactor = 2.0f;
    private float skillMaxSalaryExtra = 10.0f;

    /// <summary>
    /// Used by GetCountOfAvailableSoldiers: a provider at route cost 3.5 or less gives its full
    /// yield, and past that the yield is scaled by 3.5 / cost, so a yield of 10 at cost 7 gives 5
    /// soldiers.
    /// </summary>
    private float soldierAvailabilityRate = 3.5f; // routecost when soldier supply drops to 50%
    /// <summary>
    /// A soldier hired from a provider at route cost 2 costs 100 + 10 * 2 = 120 gold, before the
    /// team discount is applied in HireSoldiers.
    /// </summary>
    private float baseSoldierHireCost = 100.0f;
    private float soldierHireRouteCost = 10.0f;

    /// <summary>
    /// Only counts up, so the names given in AddSoldier stay unique within this army even after
    /// soldiers are removed.
    /// </summary>
    private int createdSoldiers = 0;
    /// <summary>
    /// Checked by AddSoldier, HireSoldiers, MergeWithArmy and GetMergeAlternatives.
    /// </summary>
    public int maxSoldiers = 100;
    /// <summary>
    /// Carries the hero flag; PlaceSoldiersToSpawnAreas moves it to index 0 so it spawns first, and
    /// AfterBattleCleanUp clears it once the soldier is dead.
    /// </summary>
    private FenvizoSoldier playersSoldier;
    /// <summary>
    /// Holds dead soldiers too until AfterBattleCleanUp removes them, so SoldierCount minus
    /// LiveSoldiers gives the current casualties.
    /// </summary>
    private List<FenvizoSoldier> soldiers = new List<FenvizoSoldier>();
    /// <summary>
    /// Raised by AddSoldier and MergeWithArmy, lowered by OnSoldierDeath, and recounted from the
    /// survivor list in AfterBattleCleanUp.
    /// </summary>
    private int liveSoldiers;
    /// <summary>
    /// Soldiers currently placed on the battlefield; PlaceSoldierToSpawnArea raises it and
    /// OnSoldierDeath lowers it.
    /// </summary>
    private int liveSoldiersOnField;
    /// <summary>
    /// Starts at LiveSoldiers when spawning begins and drops by one for each soldier that is
    /// activated on the field.
    /// </summary>
    private int soldiersToSpawn;
    /// <summary>
    /// New soldiers from AddSoldier take this active state, so soldiers hired on the map stay
    /// hidden until SoldiersActive is set.
    /// </summary>
    private bool soldiersActive = false;

    /// <summary>
    /// The proportionTime values are meant to add up to at most 1.0; AddTask clamps new tasks to
    /// the time that is still unassigned.
    /// </summary>
    public List<FenvizoArmyTask> assignedTasks;
    /// <summary>
    /// Created by EnableStrategicPresentation and destroyed by DisableStrategicPresentation or
    /// OnDestroy.
    /// </summary>
    private ArmyStrategicPresentation strategicPresentation;

    [HideInInspector]
    public int battlesWon;
    [HideInInspector]
    public int battlesLost;
    [HideInInspector]
    public int battlesTotal;
    [HideInInspector]
    public int killsTotal;
    [HideInInspector]
    public int casualtiesTotal;

    /// <summary>
    /// The Travel task whose daily distance Update is working through; cleared only when the army
    /// arrives.
    /// </summary>
    private FenvizoArmyTask currentTravelTask = null;
    private Vector3 currentTravelStartPos;
    /// <summary>
    /// Gates the route movement in Update; set by StartTravel and cleared when the day's travel
    /// distance is used up.
    /// </summary>
    private bool currentlyTraveling = false;
    /// <summary>
    /// Both are in route-cost units: the total is the day's travel budget from StartTravel, and the
    /// done value grows each frame until it reaches the total.
    /// </summary>
    private float todaysTotalTravelDistance;
    private float todaysDoneTravelDistance;
    private StrategicRoute currentTravelingRoute;
    private StrategicArea currentTravelingTarget;
	/// <summary>
	/// Fraction from 0 to 1 of the route covered, measured from the start position toward
	/// currentTravelingTarget; reversing direction replaces it with 1 minus itself.
	/// </summary>
	private float currentRouteTraveled;
    /// <summary>
    /// Null while the army is on a route; most queries branch on this field versus
    /// currentTravelingRoute.
    /// </summary>
    private StrategicArea currentArea;

    /// <summary>
    /// Boxes placed in the current battle; AddWeaponBoxes reads them to count health boxes and
    /// avoid overlaps, and the collect listener removes them.
    /// </summary>
    private List<WeaponBox> weaponBoxes = new List<WeaponBox>();
    public WeaponBox healtBoxPrefab;
    private float weaponBoxRespawnSeconds = -1; // -1 = not used.
    /// <summary>
    /// Set by PlaceSoldiersToSpawnAreas; PlaceSoldierToSpawnArea and AddWeaponBoxes pick random
    /// entries from it, so they rely on it being set first.
    /// </summary>
    private GameObject[] spawnAreas;
    /// <summary>
    /// Rebuilt at each battle from the weaponBox of every available weapon that has one.
    /// </summary>
    private List<WeaponBox> weaponBoxPrefabs = new List<WeaponBox>();
    /// <summary>
    /// Sets the health box quota in AddWeaponBoxes (target / 3 + 1).
    /// </summary>
    private int targetWeaponBoxCountInMatch; // used at match, used to find out if we need to add a health box

	#region getters

    public FenvizoSoldier PlayersSoldier
    {
        get { return playersSoldier; }
    }

    /// <summary>
    /// Reads this army's entry in team.armies, so the army has to be registered with its team
    /// before this is used.
    /// </summary>
    public int ArmyNumber
    {
        get { return team.armies[this]; }
    }

	/// <summary>
	/// The getter is false whenever there is no presentation; the setter logs an error and ignores
	/// a true value in that case, while false is quietly accepted.
	/// </summary>
	public bool ShowArmyNumber {
		get {
			if (strategicPresentation == null || (strategicPresentation != null && !strategicPresentation.ShowArmyNumber)) {
				return false;
			}
			return true;
		} set {
			if (strategicPresentation == null && value) {
				Debug.LogError("FenvizoArmy::ShowArmyNumber - called with true value for " + name + " while strategicPresentation is null");
				return;
			}
			if (strategicPresentation != null) strategicPresentation.ShowArmyNumber = value;
		}
	}

    /// <summary>
    /// Has to be called for OnMenuEvent to run; OnDestroy removes the handler again when Dir.mm
    /// still exists.
    /// </summary>
    public void RegisterCallbacks()
    {
        Dir.mm.EventCallbacks += OnMenuEvent;
    }

    /// <summary>
    /// Ignores the event type and menu and only makes the presentation match
    /// Dir.gm.StrategicObjectsEnabled, creating or destroying it as needed.
    /// </summary>
    private void OnMenuEvent(MenuManager.EventType type, MenuController menu)
    {
        if (Dir.gm.StrategicObjectsEnabled && strategicPresentation == null)
        {
            EnableStrategicPresentation();
        }
        else if (!Dir.gm.StrategicObjectsEnabled && strategicPresentation != null)
        {
            DisableStrategicPresentation();
        }
    }

    /// <summary>
    /// Counts dead soldiers as well as live ones.
    /// </summary>
    public int SoldierCount
    {
        get
        {
            if (soldiers == null)
                return 0;
            return soldiers.Count;
        }
    }

    public FenvizoSoldier GetSoldier(int index)
    {
        return soldiers[index];
    }

    public int GetLiveSoldiersOnField()
    {
        return liveSoldiersOnField;
    }

    public int GetSoldiersToSpawn()
    {
        return soldiersToSpawn;
    }

    public StrategicArea GetCurrentArea()
    {
        return currentArea;
    }

    public StrategicRoute GetCurrentRoute()
    {
        return currentTravelingRoute;
    }

    public float GetCurrentRouteTraveled()
    {
        return currentRouteTraveled;
    }

    public int LiveSoldiers
    {
		get { return liveSoldiers; }
        private set { liveSoldiers = value; }
    }

	/// <summary>
	/// The setter toggles each non-null soldier's GameObject and calls DestroySoldierFigure on it
	/// in both directions, then stores the flag used for new soldiers.
	/// </summary>
	public bool SoldiersActive
	{
		get { return soldiersActive; }
		set {
			for (int i = 0; i < soldiers.Count; ++i) {
				if (soldiers[i] != null) {
					soldiers[i].gameObject.SetActive(value);
					soldiers[i].DestroySoldierFigure();
				}
			}
			soldiersActive = value;
		}
	}

	/// <summary>
	/// True as soon as any task is a one-day task, such as Hiring or Reorganizing, which
	/// DayEndUpdateTasks will drop.
	/// </summary>
	public bool HasNonPersistentCommands() {
		foreach (FenvizoArmyTask task in assignedTasks) {
			if (task.isPersistentTask == false) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The player's soldier, or else the best soldier, gets the weapon with an ammo multiplier of
	/// 3; then every soldier, including that one, has about an even chance of one more copy.
	/// </summary>
	public void FirstDeliverWeapons(Weapon weapon) {
		FenvizoSoldier soldier = PlayersSoldier; // we want to have players
		if (soldier == null) {
			soldier = GetBestSoldier();
		}
		if (soldier != null) {
			int ammoMultiplier = 3; // this makes (with no upgrades) 12 bullets. which is enough for probably any weapon player has at the start
			soldier.AddWeaponOrAmmo(weapon, ammoMultiplier);
		}
		foreach (FenvizoSoldier s in soldiers) { // remaining 50% of the army gets one rifle also
			// Random.Range with floats returns a value in [0, Count], compared with Count / 2
			// rounded down: with 10 soldiers a draw above 5 gives a weapon, about half the time.
			if (UnityEngine.Random.Range(0.0f, soldiers.Count) > soldiers.Count / 2) {
				s.AddWeaponOrAmmo(weapon);
			}
		}
	}

    #endregion 

    /// <summary>
    /// The army outlives scene loads, and since its soldiers are its children they go with it;
    /// Update stays off until StartTravel or EnableBattleMode enables the component.
    /// </summary>
    void Awake() 
    {
        DontDestroyOnLoad(gameObject);

        enabled = false;

        assignedTasks = new List<FenvizoArmyTask>();
        // One random speaker index drawn from agreeSounds is also used for waitForCommandSounds,
        // which is why both play methods check the index against their array length.
        speakerNumber = UnityEngine.Random.Range(0, agreeSounds.Length);
    }

    /// <summary>
    /// Prefers the travel task already under way; otherwise takes the first Travel task not flagged
    /// for deletion, and returns null when there is none.
    /// </summary>
    public StrategicArea GetCurrentDestination()
    {
        FenvizoArmyTask task = currentTravelTask;
        if (task == null) {
            foreach (FenvizoArmyTask t in assignedTasks) {
                if (t.taskType == FenvizoArmyTask.TaskType.Travel) {
                    if (!t.delete) {
                        task = t;
                        break;
                    } else {
                        continue;
                    }
                }
            }
        }
        
        if (task == null)
        {
            return null;
        }
        else
        {
            return task.taskTarget.GetComponent<StrategicArea>();
        }
    }

    /// <summary>
    /// Destroys soldiers and the presentation, then leaves any area or route so they no longer list
    /// this army, removes the menu handler and unregisters from the team.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < SoldierCount; ++i)
        {
            if (soldiers != null && soldiers[i] != null) Destroy(soldiers[i].gameObject);
        }

        soldiers.Clear();

        if (strategicPresentation != null)
        {
            Destroy(strategicPresentation.gameObject);
        }

        // assume we don't need to care about soldiers
        // since we don't want to clear them when changing levels
        if (currentArea)
        {
            LeaveCurrentArea();
        }
        if (currentTravelingRoute)
        {
            LeaveCurrentTravelingRoute();
        }

        if (Dir.mm != null)
        {
            Dir.mm.EventCallbacks -= OnMenuEvent;
        }

        if (team != null && team.armies.ContainsKey(this)) team.armies.Remove(this);
    }

    /// <summary>
    /// CancelInvoke also drops pending AddWeaponBox calls set by WeaponBoxCollectedListener. Dead
    /// soldiers are destroyed, survivors get their own cleanup, and the list and live count are
    /// rebuilt from the survivors, which is why DetachSoldiers calls this to recount after moving
    /// soldiers out.
    /// </summary>
    public void AfterBattleCleanUp()
    {
        CancelInvoke(); // cancel recreation of soldiers
        if (playersSoldier != null && playersSoldier.IsDead()) {
            playersSoldier = null;
        }
        List<FenvizoSoldier> survivors = new List<FenvizoSoldier>(); // live soldiers here
        for (int i = 0; i < SoldierCount; ++i) {
            if (soldiers[i].IsDead()) {
                Destroy(soldiers[i].gameObject);
            } else {
                survivors.Add(soldiers[i]);
                soldiers[i].AfterBattleCleanUp(false);
            }
        }
        soldiers = survivors;
        liveSoldiers = survivors.Count;
    }

    /// <summary>
    /// When maxSoldiers is reached, AddSoldier returns null and the rest of the loop adds nothing.
    /// </summary>
    public void AddSoldiers(int count, List<Weapon> availableWeapons = null) {
        for (int i = 0; i < count; ++i) {
            AddSoldier(availableWeapons);
        }
    }

	/// <summary>
	/// Scores each live soldier as skill times health fraction, so skill 0.8 at 50 health scores
	/// 0.4. With &gt;=, a later soldier wins a tie, and the start value of -100 lets any live
	/// soldier be picked even with a negative score. Returns null when all are dead, inactive when
	/// that is required, or the list is empty.
	/// </summary>
	public FenvizoSoldier GetBestSoldier(bool mustBeActive = false)
	{
		FenvizoSoldier bestsoldier = null;
		float bestskill = -100.0f;
		for (int k = 0; k < SoldierCount; k++) {
			FenvizoSoldier soldier = soldiers[k];						
			Health health = soldiers[k].gameObject.GetComponent<Health>();
			float skill = soldier.GetSkill() * (health.health / 100.0f);
			if (!soldier.IsDead() && skill >= bestskill) {
				if (mustBeActive == true && soldier.gameObject.activeInHierarchy == false) {
					continue;
				}
				bestsoldier = soldier;
				bestskill = skill;
			}
		}
        if (bestsoldier == null)
        {
            return null;
        }
        return bestsoldier;
    }

    /// <summary>
    /// Unity message; each soldier gets it through this call, whether or not it was active.
    /// </summary>
    void OnLevelWasLoaded(int level)
    {
        for (int i = 0; i < SoldierCount; ++i)
        {
            soldiers[i].OnLevelWasLoaded();
        }
    }

	/// <summary>
	/// Creates a soldier as a child of this army, names it with the running counter, counts it as
	/// live when it isn't dead, and can arm it from availableWeapons. Returns null without adding
	/// when the army is full.
	/// </summary>
	public FenvizoSoldier AddSoldier(List<Weapon> availableWeapons = null)
	{
		if (SoldierCount >= maxSoldiers) // check for max soldier count here too so in live game it can't get exceeded
		{
			Debug.LogWarning("FenvizoArmy::AddSoldier - maximum " + SoldierCount + " soldiers reached in " + gameObject.name + ". Ignoring addition.");
			return null;
		}

		FenvizoSoldier soldier = Instantiate(soldierPrefab, Vector3.zero, Quaternion.identity) as FenvizoSoldier;
		soldier.gameObject.name = "S" + ++createdSoldiers + "_" + gameObject.name;
		// Parenting keeps the soldier with the army across scene loads and lets OnDestroy and
		// DetachSoldiers move or remove it with the army's transform.
		soldier.transform.parent = transform;

		soldier.ourOwnPrefab = soldierPrefab.gameObject;
		soldier.transform.Translate(new Vector3(0.0f, soldier.spawnYOffset, 0.0f));
		soldier.gameObject.SetActive(soldiersActive);

		soldier.army = this;
		soldiers.Add(soldier);

		if (!soldier.IsDead()) { liveSoldiers++; }

		// Up to 20 random picks fill at most 3 different weapons; the first new weapon gets 4
		// times the ammo, and picks of a weapon already held are skipped, so a list with only one
		// weapon gives one weapon after 20 tries.
		if (availableWeapons != null && availableWeapons.Count > 0) {
			int i = 0;
			for (int a = 0; a < 20; ++a) { // just to ensure we don't lock ourselves in here if weapons list is fucked up
				Weapon weapon = ElriNex.Collections.RandomSelect(availableWeapons);
				if (soldier.HasWeapon(weapon)) {
					continue;
				}
				int ammoMultiplier = 1;
				if (i == 0) {
					ammoMultiplier = 4; // if we are having only one weapon, give that one more!
				}
				soldier.AddWeaponOrAmmo(weapon, ammoMultiplier);
				i++;
				if (i >= 3) { // soldiers get up to 3 weapons to start with
					break;
				}
			}			
		}
		
		return soldier;
    }

    int speakerNumber;
    
    public AudioClip[] waitForCommandSounds;
    public AudioClip[] agreeSounds;

    public ArmyStrategicPresentation strategicPresentationPrefab;
    public FenvizoSoldier soldierPrefab;
    public GameObject respawnEffectPrefab;
    public GameObject boxSpawnEffectPrefab;
    public int uncontrollableForAITillDay;

    /// <summary>
    /// Coroutine that spawns the army for a battle: it places weapon boxes, moves the player's
    /// soldier to index 0, deactivates everyone, then starts one PlaceSoldierToSpawnArea coroutine
    /// per soldier, pausing later ones until GameManager allows another spawn. It stops whenever
    /// the battle is done.
    /// </summary>
    public IEnumerator PlaceSoldiersToSpawnAreas(GameObject[] spawnAreas)
    {
        this.spawnAreas = spawnAreas;
        liveSoldiersOnField = 0;
        soldiersToSpawn = LiveSoldiers;
		bool initSpawnDone = false;
		float armySpawnStartTime = Time.time;
		ClearWeaponBoxes(); // removes box objects
		PlaceWeaponsToSpawnAreas();
        // Swapping the player's soldier to index 0 makes it the first one placed.
        if (playersSoldier != null)
        {
            for (int i = 0; i < SoldierCount; ++i)
            {
                if (soldiers[i] == playersSoldier)
                {
                    soldiers[i] = soldiers[0];
                    soldiers[0] = playersSoldier;
                    break;
                }
            }
        }
		// All soldiers start inactive so PlaceSoldierToSpawnArea can tell placed soldiers from
		// waiting ones by their active state.
		for (int i = 0; i < SoldierCount; ++i) {
			soldiers[i].gameObject.SetActive(false); // disable all so they won't shoot while placing new instances
		}
        for (int i = 0; i < SoldierCount; ++i)
        {
			// Once the first wave is placed, each further soldier waits, polling about every 2
			// seconds, until CanSpawnSoldier allows it.
			if (initSpawnDone == true) {
				while (GameManager.Instance.CanSpawnSoldier(this) == false) {
					yield return new WaitForSeconds(2.0f + UnityEngine.Random.Range(0.0f, 0.1f));
					if (GameManager.Instance.IsBattleDone()) {
						yield break;
					}
				}
			}
			// The respawn effect is used only for later spawns, more than 10 seconds after
			// spawning began; the first wave appears without it.
			bool makeSpawnEffect = initSpawnDone && Time.time - armySpawnStartTime > 10.0f;
			StartCoroutine(PlaceSoldierToSpawnArea(soldiers[i], makeSpawnEffect));
			// When no effect is made, the started coroutine has no yield before it activates the
			// soldier, so liveSoldiersOnField is already raised here; the first wave ends once it
			// passes InitialSpawnSoldiers, and later spawns are spaced 0.1 seconds apart.
			if (liveSoldiersOnField > GameManager.Instance.InitialSpawnSoldiers() || initSpawnDone == true) {
				initSpawnDone = true; // check only once
				yield return new WaitForSeconds(0.1f);
			}
            if (GameManager.Instance.IsBattleDone())
            {
                yield break;
            }
        }
    }

    /// <summary>
    /// Picks a random point inside the bounds of a random spawn area's collider, optionally shows
    /// the respawn effect for a second first, arms the soldier, and activates it. The y position is
    /// the soldier's own spawnYOffset, not the area's height.
    /// </summary>
    public IEnumerator PlaceSoldierToSpawnArea(FenvizoSoldier soldier, bool makeRespawnEffect)
    {
		soldier.gameObject.GetComponent<SoldierAIController>().ResetState(); // ensure this guy calculates route to battle in soon
        int areaNum = UnityEngine.Random.Range(0, spawnAreas.Length);
        GameObject selectedSpawnArea = spawnAreas[areaNum];
        Collider area = selectedSpawnArea.GetComponent<Collider>();
        Vector3 extents = area.bounds.extents;
        float randX = UnityEngine.Random.Range(-extents.x, extents.x);
        float randZ = UnityEngine.Random.Range(-extents.z, extents.z);
        Vector3 spawnAreaPos = selectedSpawnArea.transform.position;
        Vector3 spawnPos = new Vector3(spawnAreaPos.x + randX, soldier.spawnYOffset, spawnAreaPos.z + randZ);
        
        GameObject respawnEffect = null;

		if (makeRespawnEffect == true && respawnEffectPrefab != null) {
	        respawnEffect = Instantiate(respawnEffectPrefab, spawnPos, Quaternion.identity) as GameObject;
	        yield return new WaitForSeconds(1.0f);
		}

        if (GameManager.Instance.IsBattleDone()) {
            yield break;
        }

        soldier.transform.position = spawnPos;

        // In a quick game battle, a team other than the player's uses the quick match enemy
        // weapons rather than its own.
        List<Weapon> availableWeapons = team.weapons;
        if (Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle && team != Dir.cm.playersTeam) {
            availableWeapons = Dir.qmm.CurrentEnemyWeapons;
        }

		// A soldier already holding several weapons only gets ammo refilled; one with zero or one
		// weapon is topped up to 3 with the same random pick rule as in AddSoldier.
		int weaponCount = soldier.WeaponCount(); // can be more than one!
		if (weaponCount > 1) {
			soldier.RefillExistingWeapons(); // all given at spawn area, so just refill
		} else {
			int addedWeapons = weaponCount;
			for (int i = 0; i < 20; ++i) { // just to ensure we don't lock ourselves in here if weapons list is fucked up
				Weapon weapon = ElriNex.Collections.RandomSelect(availableWeapons);
				if (soldier.HasWeapon(weapon)) {
					continue;
				}
				int ammoMultiplier = 1;
				if (addedWeapons == 0) {
					ammoMultiplier = 4; // if we are having only one weapon, give that one more!
				}
				soldier.AddWeaponOrAmmo(weapon, ammoMultiplier);
				addedWeapons++;
				if (addedWeapons >= 3) { // soldiers get up to 3 weapons to start with
					break;
				}
			}
		}
        
        soldier.levelBounds = GameManager.Instance.levelBounds; // set the level bounds to soldier to prevent going off field

        if (soldier.gameObject.activeInHierarchy == false) // else check needed so we don't increment liveSoldiersOnField if head was shot while placing.
        {
            soldier.gameObject.SetActive(true);
            ++liveSoldiersOnField;
            --soldiersToSpawn;
        }
        soldier.EnableBattleMode(); // enable other stuff than just showing soldier

        // Emission is switched off so no new particles start, and the object is destroyed after
        // the longest system duration so the particles already shown can finish.
        if (respawnEffect != null)
        {
            ParticleSystem[] particleSystems = respawnEffect.GetComponentsInChildren<ParticleSystem>();
            float maxDuration = 0.0f;
            foreach(ParticleSystem particleSystem in particleSystems)
            {
                particleSystem.enableEmission = false;
                if (particleSystem.duration > maxDuration)
                {
                    maxDuration = particleSystem.duration;
                }
            }

            yield return new WaitForSeconds(maxDuration);
            Destroy(respawnEffect);
        }
    }

    /// <summary>
    /// Only empties the list, so health box counts and overlap checks in AddWeaponBoxes start from
    /// zero for the new battle.
    /// </summary>
    private void ClearWeaponBoxes() // called before soldier placement
    {
        weaponBoxes.Clear();
    }

    /// <summary>
    /// Works out how many weapon boxes to place from supply along the provider routes and starts
    /// AddWeaponBoxes; nothing is placed when no available weapon has a box.
    /// </summary>
    private void PlaceWeaponsToSpawnAreas()
    {
        weaponBoxPrefabs.Clear();
        List<Weapon> availableWeapons = team.weapons;
        if (Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle && team != Dir.cm.playersTeam) {
            availableWeapons = Dir.qmm.CurrentEnemyWeapons;
        }
        foreach (Weapon weapon in availableWeapons) { // fill up prefabs
            if (weapon.weaponBox != null) {
                weaponBoxPrefabs.Add(weapon.weaponBox);
            }
        }
        if (weaponBoxPrefabs.Count == 0) { // if no weapon boxes given, no boxes
            return;
        }

        // calculate supply (it's bad)
        int sum = 0;
        // Supply per provider: yield / 3 when its route cost is under 5, else yield * 2 / cost;
        // for example yield 9 at cost 3 gives 3 and yield 9 at cost 6 gives 3, so the sum is 6
        // boxes.
        foreach (StrategicArea area in connectionsToProviderAreas.Keys) {
            MultiStepRoute route = connectionsToProviderAreas[area];
            int supply = 0; // area supply
            if (route.GetRouteCost() < 5.0f) {
                supply = route.toArea.GetSoldierYield() / 3; // soldier yield divided by 3 is just a random number
            } else {
                supply = (int)(route.toArea.GetSoldierYield() * 2 / route.GetRouteCost());
            }
            sum += supply;
        }
        
        // Zero supply stays zero, so AddWeaponBoxes runs with no boxes; quick game modes always
        // use 7.
        int weaponBoxesToCreate = Mathf.Min(10, sum); // cap to 10 boxes
        if (Dir.gm.CurrentMode == GameManager.GameMode.QuickGameBattle || Dir.gm.CurrentMode == GameManager.GameMode.QuickMatch) {
            weaponBoxesToCreate = 7; // something to start with. - if we have 6, one is added based on usage distribution
        }
        if (weaponBoxesToCreate == 1) weaponBoxesToCreate = 2; // if only one is to be created, add two so we got an extra box for front line
		targetWeaponBoxCountInMatch = weaponBoxesToCreate;
        StartCoroutine(AddWeaponBoxes(weaponBoxesToCreate)); // use coroutine because this needs to wait while CanSpawnSoldier returns true
	}

    /// <summary>
    /// Called by name through Invoke from WeaponBoxCollectedListener, so the method name and that
    /// string have to stay the same.
    /// </summary>
    private void AddWeaponBox() // to add just one
    {
        StartCoroutine(AddWeaponBoxes(1, true));
    }

	/// <summary>
	/// Coroutine that places boxes one after another: health boxes first until the quota is met,
	/// then random weapon boxes, each at a random point in a random spawn area that avoids
	/// overlapping existing boxes, with an optional spawn effect.
	/// </summary>
	private IEnumerator AddWeaponBoxes(int boxes, bool makeRespawnEffect = false) {
		for (int b = 0; b < boxes; ++b) {
			int areaNum = UnityEngine.Random.Range(0, spawnAreas.Length);
			GameObject spawnArea = spawnAreas[areaNum];

			WeaponBox box = null;
			int healthBoxesInArmy = 0;
			int weaponBoxesInArmy = 0;
			foreach(WeaponBox weaponBox in weaponBoxes) {
				if (weaponBox.health > 0) {
					++healthBoxesInArmy;
				} else {
					++weaponBoxesInArmy;
				}
			}

			// With a target of 7, the quota is 7 / 3 + 1 = 3, so the first three boxes of a match
			// are health boxes; with a target of 2 the quota is 1.
			if (healthBoxesInArmy < targetWeaponBoxCountInMatch / 3 + 1) {
				box = healtBoxPrefab;
			}

			if (box == null) {
				int boxNum = UnityEngine.Random.Range (0, weaponBoxPrefabs.Count);
				// check so we have less healt boxes (there is one health box percentage hardcoded to SoldierAIController)
				int tryNum = 0;
				// Re-rolls up to 10 times while the pick is the health box prefab; after that the
				// last pick is used even if it is the health box.
				while (weaponBoxPrefabs[boxNum] == healtBoxPrefab && tryNum++ < 10) { // try at most N times.
					boxNum = UnityEngine.Random.Range (0, weaponBoxPrefabs.Count);
				}
				box = weaponBoxPrefabs [boxNum];
			}

			Collider area = spawnArea.GetComponent<Collider> ();
			Vector3 extents = area.bounds.extents;
			float randX = UnityEngine.Random.Range (-extents.x, extents.x);
			float randZ = UnityEngine.Random.Range (-extents.z, extents.z);
			Vector3 spawnAreaPos = spawnArea.transform.position;
			Vector3 spawnPos = Vector3.zero;

			WeaponBox weaponBoxInstance = Instantiate (box, Vector3.zero, Quaternion.identity) as WeaponBox;

			// make sure boxes won't spawn on top of each other
			int attempt = 0;
			while (attempt < 10) { // ensure no endless loops
				spawnPos = new Vector3 (spawnAreaPos.x + randX, 0.0f, spawnAreaPos.z + randZ);
				weaponBoxInstance.transform.position = spawnPos;
				BoxCollider boxCollider = weaponBoxInstance.GetComponentInChildren<BoxCollider> ();
				Bounds bounds = boxCollider.bounds;
				bool boxIntersects = false;
				foreach (WeaponBox wb in weaponBoxes) {
					Collider wbCollider = wb.GetComponentInChildren<Collider> ();
					if (bounds.Intersects (wbCollider.bounds)) {
						boxIntersects = true;
						break;
					}
				}
				if (!boxIntersects) {
					break;
				}
				randX = UnityEngine.Random.Range (-extents.x, extents.x);
				randZ = UnityEngine.Random.Range (-extents.z, extents.z);
				++attempt;
			}

			// The box stays inactive while a spawn effect may be shown, and is only activated when
			// the battle is still running.
			weaponBoxInstance.gameObject.SetActive (false);

			GameObject respawnEffect = null;

			if (makeRespawnEffect == true && boxSpawnEffectPrefab != null) {
				respawnEffect = Instantiate (boxSpawnEffectPrefab, spawnPos, Quaternion.identity) as GameObject;
			}

			if (GameManager.Instance.IsBattleDone ()) {
				yield break;
			}

			weaponBoxInstance.transform.position = spawnPos; // assign the correct position before activating
			weaponBoxInstance.gameObject.SetActive (true);
			weaponBoxes.Add (weaponBoxInstance);
			// Each box reports its own pickup, which removes it from the list and schedules a
			// replacement.
			weaponBoxInstance.CollectEvent += WeaponBoxCollectedListener;
			// Waits one frame between boxes, and before the effect cleanup below.
			yield return true; // we have waited enough of "GameManager was ready"

			if (respawnEffect != null) {
				ParticleSystem[] particleSystems = respawnEffect.GetComponentsInChildren<ParticleSystem> ();
				float maxDuration = 0.0f;
				foreach (ParticleSystem particleSystem in particleSystems) {
					particleSystem.enableEmission = false;
					if (particleSystem.duration > maxDuration) {
						maxDuration = particleSystem.duration;
					}
				}

				yield return new WaitForSeconds (maxDuration);
				Destroy (respawnEffect);
			}
		}
	}

    /// <summary>
    /// Removes the collected box and schedules one new box 2 to 10 seconds later; the CancelInvoke
    /// in AfterBattleCleanUp drops the ones still pending.
    /// </summary>
    void WeaponBoxCollectedListener(WeaponBox wb, FenvizoSoldier soldier)
    {
        weaponBoxes.Remove(wb);
		float interval = UnityEngine.Random.Range(2.0f, 10.0f);
        Invoke("AddWeaponBox", interval);
    }

    /// <summary>
    /// Creates the map presentation when missing, moves the army to its slot in the current area
    /// (index 2 with spacing 5 is 10 to the right of the area), puts the presentation on the army,
    /// and turns on the army's collider.
    /// </summary>
    public void EnableStrategicPresentation()
    {
        if (strategicPresentation == null)
        {
            strategicPresentation = Instantiate(strategicPresentationPrefab);
            strategicPresentation.gameObject.name = gameObject.name + "_Presentation";
            strategicPresentation.transform.parent = Dir.sic.transform; // use regions pivot so resizes are scaled
            strategicPresentation.Army = this;
        }
        Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
        int squadNumInCurrentArea = 0;
        if (currentArea)
        {
            pos = currentArea.transform.position;
            squadNumInCurrentArea = currentArea.presentArmies.IndexOf(this);
            pos.x += squadNumInCurrentArea * armySpacing;
            pos.y = strategicPosY;
            transform.position = pos;
        }
        else
        {
            pos = transform.position;
            pos.y = strategicPosY;
            transform.position = pos;
        }

        strategicPresentation.transform.position = transform.position;
        GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// The collider is disabled as well, so the army can't be hit on the map once it has no
    /// presentation.
    /// </summary>
    public void DisableStrategicPresentation()
    {
        if (strategicPresentation == null)
        {
            return;
        }
        Destroy(strategicPresentation.gameObject);
        GetComponent<Collider>().enabled = false;
    }

    /// <summary>
    /// Lowers both live counters by one per death; when the last live soldier dies, the team loss
    /// is sent to GameManager, after 3 seconds at normal time scale or at once when time is slowed.
    /// </summary>
    public void OnSoldierDeath(GameObject soldier)
    {
        liveSoldiers -= 1;
        liveSoldiersOnField -= 1;

		if (Time.timeScale >= 1.0f) {
			if (liveSoldiers == 0) {
				GameManager.Instance.Invoke("OnTeamLost", 3);
			}
		} else { // if time scale is less than 1, call directly (screen shake fucks up otherwise)
			if (liveSoldiers == 0) {
				GameManager.Instance.OnTeamLost();
			}
		}
    }

    /// <summary>
    /// Moves the army into the named area: it leaves any route, takes its slot position, and then
    /// either queues an ownership battle when opposing armies are present or claims the area when
    /// another team owns it. Provider routes are refreshed last, except in the QuickMatch area,
    /// which returns earlier.
    /// </summary>
    public void EnterArea(string areaName)
    {
        StrategicArea area = Dir.map.GetArea(areaName);
        if (area == null)
        {
            Debug.LogError("FenvizoArmy:EnterArea - " + name + " tried to enter " + areaName + " but it was not found!!!");
            return;
        }

        if (currentTravelingRoute)
        {
            LeaveCurrentTravelingRoute();
        }

        area.Enter(this);
        Vector3 pos = area.transform.position;
        int squadNumInCurrentArea = area.presentArmies.IndexOf(this);
        pos.x += squadNumInCurrentArea*armySpacing;
        pos.y = strategicPosY;
        transform.position = pos;
        // currentArea must be set before ClaimCurrentArea, which reads it.
        currentArea = area;

        if (area.name == "QuickMatch")
        { // do not make ownership battles, handled elsewhere in code.
            return;
        }

        if (area.HasOpposingArmies(team))
        {
            Dir.cm.EnqueueOwnershipBattle(area, this);
        }
        else if (Dir.map.GetAreaOwner(area) != team)
        {
            ClaimCurrentArea();
        }

        UpdateConnectionsToProviderAreas();
    }

	public void LeaveCurrentTravelingRoute() {
        if (currentTravelingRoute) {
            currentTravelingRoute.Leave(this);
            currentTravelingRoute = null;
        } else {
			Debug.LogWarning("LeaveCurrentTravelingRoute - tried to leave while current traveling route is null");
		}
    }

	/// <summary>
	/// Leaving and entering again reruns the battle and claim checks and recomputes the slot
	/// position; currentArea has to be non-null here.
	/// </summary>
	public void ReEnterCurrentArea()
	{
		StrategicArea reEnterArea = currentArea;
		LeaveCurrentArea();
		EnterArea(reEnterArea.name);
	}

	public void ClaimArea(string areaName) {
        StrategicArea area = Dir.map.GetArea(areaName);
        if (area == null)
        {
            Debug.LogError("FenvizoArmy:ClaimArea - " + team + "/" + team.armies[this] + " tried to claim " + name + " but it was not found!");
            return;
        }

        Dir.map.ObtainOwnership(area, team);
    }
    public void ClaimCurrentArea()
    {
        ClaimArea(currentArea.gameObject.name);
    }

    public void LeaveCurrentArea()
    {
        if (currentArea != null)
        {
            currentArea.Leave(this);
            currentArea = null;
        }
        else
        {
            Debug.LogWarning("FenvizoArmy::LeaveCurrentArea - current area for " + name + " is null!");
        }
    }

    /// <summary>
    /// Puts the army back onto a route part-way along it, e.g. travelDone 0.25 places it a quarter
    /// of the way from fromArea to toArea. It does not clear currentArea or start the movement in
    /// Update.
    /// </summary>
    public void SetTravelLocation(StrategicArea fromArea, StrategicArea toArea, float travelDone)
    {
        currentTravelingRoute = Dir.map.GetDirectRoute(fromArea, toArea);
		if (currentTravelingRoute == null) {
			Debug.LogWarning("FenvizoArmy::SetTravelLocation - no route from " + fromArea.name + " to " + toArea.name);
			return;
		}
        currentTravelingRoute.Enter(this);
        currentRouteTraveled = travelDone;
        currentTravelingTarget = toArea;
		Vector3 curStartPos = fromArea.transform.position;
		curStartPos.y = strategicPosY;
		currentTravelStartPos = curStartPos;
        Vector3 pos = Vector3.Lerp(fromArea.transform.position, toArea.transform.position, travelDone);
        pos.y = strategicPosY;
        transform.position = pos;
    }

    /// <summary>
    /// Replaces the army's travel order: the first Travel task is marked done and deleted with its
    /// time set to zero so that time counts as free again, and a new persistent Travel task takes
    /// all the unassigned time. With Travel 0.65 and Hiring 0.3, the new task gets 0.7.
    /// </summary>
    public void SetTargetLocation(string locationName)
    {
        StrategicArea targetLocation = Dir.map.GetArea(locationName);
        if (targetLocation == null)
        {
            Debug.LogError("FenvizoArmy:SetTargetLocation - '" + locationName + "' not found.");
            return;
        }

        if (GetRouteTo(targetLocation) == null)
        {
            Debug.LogError("FenvizoArmy:SetTargetLocation - '" + locationName + "' not reachable from current location.");
            return;
        }

        foreach (FenvizoArmyTask t in assignedTasks)
        {
            if (t.taskType == FenvizoArmyTask.TaskType.Travel)
            {
                t.proportionTime = 0.0f;
                t.done = true;
                t.delete = true;
                break;
            }
        }

        AddTask(FenvizoArmyTask.TaskType.Travel, NonAssignedDayTime(), true, false, targetLocation.gameObject);
    }

    /// <summary>
    /// In an area, the target must have a direct route and no Travel task may exist yet; on a
    /// route, only the end other than the current target is allowed, which turns the army back.
    /// </summary>
    public bool AssignableTravelTarget(StrategicArea area)
    {
        if (currentArea != null)
        {
	        foreach (FenvizoArmyTask t in assignedTasks)
	        {
	            if (t.taskType == FenvizoArmyTask.TaskType.Travel)
	            {
	                return false;
	            }
	        }
            if (GetRouteTo(area) == null)
            {
                return false;
            }
            return true;
        }
        
        if (currentTravelingRoute != null && currentTravelingTarget != area)
        {
            if (currentTravelingRoute.toArea == area || currentTravelingRoute.fromArea == area)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsInStrategicArea()
    {
        if (currentArea != null)
        {
            return true;
        }
        return false;
    }

    public void AssignBestSoldierForPlayer()
    {
        FenvizoSoldier best = GetBestSoldier();
        if (best != null)
        {
            AssignPlayersSoldier(best);
        }
    }

    /// <summary>
    /// Logs an error for a soldier from another army but still makes it the player's soldier and
    /// sets its hero flag.
    /// </summary>
    public void AssignPlayersSoldier(FenvizoSoldier soldier)
    {
        if (!soldiers.Contains(soldier))
        {
            Debug.LogError("FenvizoArmy::AssignPlayersSoldier - tried to assign " + soldier + " but it's not contained in " + gameObject.name);
        }

        playersSoldier = soldier;
        soldier.Health.hero = true;
    }

    /// <summary>
    /// One minus the sum of all task shares; with Reorganizing 0.35 and Hiring 0.3 it returns 0.35.
    /// </summary>
    public float NonAssignedDayTime()
    {
        float assignedTime = 0.0f;
        foreach (FenvizoArmyTask t in assignedTasks)
        {
            assignedTime += t.proportionTime;
        }
        return (1.0f - assignedTime);
    }
	
	/// <summary>
	/// A task larger than the free time is shrunk to the free time with a warning, e.g. 0.5 asked
	/// with 0.35 free becomes 0.35; when the free time is exactly zero, nothing is added.
	/// </summary>
	public void AddTask(FenvizoArmyTask.TaskType taskType, float proportionTime, bool isPersistentTask = false, bool isDone = false, GameObject taskTarget = null)
	{
		if (proportionTime > NonAssignedDayTime()) {
			Debug.LogWarning("FenvizoArmy:AddTask - tried to assign too heavy task " + proportionTime + ", max is " + NonAssignedDayTime() + " for " + name);
			proportionTime = NonAssignedDayTime(); // At least we give the task part
			if (proportionTime == 0.0f) { // if nothing can be added, we don't add. - Required for AI training in the end
				return;
			}
		}

		FenvizoArmyTask task = new FenvizoArmyTask ();
		task.taskType = taskType;
		task.proportionTime = proportionTime;
		task.isPersistentTask = isPersistentTask;
		task.done = isDone;
		task.taskTarget = taskTarget;
		
		assignedTasks.Add (task);
	}

    // Update is called once per frame
    void Update()
    {
		if (Dir.cm.BattleRunning) {
			return; // do nothing while battle is active
		}
        if (currentlyTraveling && Dir.cm.IsDaySimulationRunning()) // currently between areas!
        {
            if (todaysDoneTravelDistance < todaysTotalTravelDistance)
            {
				// The day's budget is covered in about 3 seconds whatever its size: a budget of
				// 1.2 moves at 0.4 per second, about 0.0067 in a 60 fps frame.
				float travelSpeed = todaysTotalTravelDistance / 3.0f; // 3.0 is relatively arbitrary value
				float dailyDelta = travelSpeed * Time.deltaTime;
				todaysDoneTravelDistance += dailyDelta;
				if (todaysDoneTravelDistance > todaysTotalTravelDistance) { // above only checks the first condition
					float overSpeed = todaysDoneTravelDistance - todaysTotalTravelDistance;
					todaysDoneTravelDistance -= overSpeed;
					dailyDelta -= overSpeed;
				}
				// Distance becomes route progress by dividing by the route cost, so 0.0067 on a
				// route of cost 2 adds about 0.0033.
				currentRouteTraveled += dailyDelta / (currentTravelingRoute.routeCost);
				if (currentRouteTraveled > 1.0f) {
					currentRouteTraveled = 1.0f; // otherwise reaches 1.0499999999999996
					// Setting the total equal to the done distance makes the next frame go to the
					// arrival branch below.
					todaysTotalTravelDistance = todaysDoneTravelDistance; // overwrite todays travel distance to calculate correctly on next frame
				}

				Vector3 fromPos = currentTravelStartPos;
				Vector3 toPos = currentTravelingTarget.gameObject.transform.position;
				// The end point is the next free slot in the target area, one spacing per army
				// already present there.
				toPos.x += currentTravelingTarget.presentArmies.Count * armySpacing;
				toPos.y = strategicPosY;
				Vector3 desiredPos = Vector3.Lerp(fromPos, toPos, currentRouteTraveled);

				// Moving halfway toward the target position each frame smooths the motion, and the
				// side pushes below also wear off this way.
				Vector3 newPos = Vector3.Lerp(gameObject.transform.position, desiredPos, 0.5f);

				gameObject.transform.position = newPos;

				Vector3 dir = currentTravelingRoute.toArea.transform.position - currentTravelingRoute.fromArea.transform.position;

				Vector3 normal = Vector3.Cross(Vector3.up, dir).normalized;

				List<FenvizoArmy> otherGroups = currentTravelingRoute.presentArmies;

                foreach (FenvizoArmy otherArmy in otherGroups)
                {
                    if (otherArmy == this)
                    {
                        // well this is obvious
                    } else {
						float dist = (otherArmy.transform.position - transform.position).magnitude;
						if (dist < armySpacing) {
							Vector3 pos = gameObject.transform.position;
							if (currentTravelingRoute.presentArmies.IndexOf(otherArmy) < currentTravelingRoute.presentArmies.IndexOf(this)) // one on one
							{
								// Push grows linearly from 0 at full spacing to spacing / 2 when
								// the armies touch, e.g. spacing 5 at distance 2.5 gives 1.25. The
								// army listed earlier on the route pushes one way and the later
								// one the other.
								pos += normal * Mathf.Lerp(armySpacing/2.0f, 0.0f, dist/armySpacing);
							} else {
								pos -= normal * Mathf.Lerp(armySpacing/2.0f, 0.0f, dist/armySpacing);
							}
							gameObject.transform.position = pos;							
						}
						
                        // Both progress values are turned into fractions from the route's
                        // fromArea, so armies going opposite ways can be compared; a gap under 0.1
                        // route-cost units between armies of different teams queues a route
                        // battle.
                        float routeOtherTraveled = (otherArmy.currentTravelingTarget == currentTravelingRoute.toArea) ? otherArmy.currentRouteTraveled : 1.0f - otherArmy.currentRouteTraveled;
                        float routeThisTraveled = (currentTravelingTarget == currentTravelingRoute.toArea) ? currentRouteTraveled : 1.0f - currentRouteTraveled;
                        if (otherArmy.team != team && Mathf.Abs((routeOtherTraveled - routeThisTraveled)*currentTravelingRoute.routeCost) < 0.1f) // opposing armies meet on the route
                        {
                            CampaignManager.Instance.EnqueueRouteBattle(currentTravelingRoute, otherArmy, this);
                        }
                    }
                }
            }
            else
            {
                // The task counts as done for today; if the route is not finished it stays in
                // place, and DayEndUpdateTasks keeps it for the next day when it is persistent.
                currentlyTraveling = false;
                currentTravelTask.done = true;
                if (currentRouteTraveled == 1.0f)
                {
                    EnterArea(currentTravelingTarget.name);
                    currentTravelTask.delete = true;
                    currentTravelTask = null;
                    currentTravelingTarget = null;
                }
            }
        }
        else if (currentArea)
        {
            // Glides to the army's slot at 4/3 units per second and stops within 0.1 of it, so
            // slots reorder smoothly when other armies leave.
            Vector3 desiredPos = currentArea.transform.position;
            int index = currentArea.presentArmies.IndexOf(this);
            desiredPos.x += index * armySpacing;
            desiredPos.y = strategicPosY;
            Vector3 posDelta = desiredPos - transform.position;
            if (posDelta.magnitude > 0.1f)
            {
                float speed = 4.0f / 3.0f; // approx 2 seconds to travel the army distance (more than one area currently)
                float dailyDelta = speed * Time.deltaTime;

                transform.position += posDelta.normalized * dailyDelta;
            }

        }
    }

    

    #region Assigning commands
    
    public StrategicArea[] GetPossibleTravelDestinations()
    {
        if (currentArea)
        {
            
            return Dir.map.GetDirectConnections(currentArea);
        }
        else
        {
            Debug.LogWarning("FenvizoArmy::GetPossibleTravelDestinations - current area not defined, returning null");
            return null;
        }
    }

    /// <summary>
    /// Returns null for the current area itself; in an area it asks the map for a direct route, and
    /// on a route only the current route counts, for either of its ends.
    /// </summary>
    public StrategicRoute GetRouteTo(StrategicArea toArea)
    {
		if (currentArea == toArea) { // prevent return traveling route from 
            return null;
        }

        if (currentArea) return Dir.map.GetDirectRoute(currentArea, toArea);

        if (currentTravelingRoute != null) {
            if (currentTravelingRoute.toArea == toArea || currentTravelingRoute.fromArea == toArea) {
                return currentTravelingRoute;
            } else {
                return null;
            }
        }

        Debug.LogWarning("FenvizoArmy::GetRouteTo - current area not defined, returning null");
        return null;
    }
    #endregion

    /// <summary>
    /// Provider routes are refreshed before the battle so PlaceWeaponsToSpawnAreas sees current
    /// supply; enabling the component lets Update run.
    /// </summary>
    public void EnableBattleMode()
    {
        UpdateConnectionsToProviderAreas(); // soldier count has most likely changed - also, provider may have disappeared
        SoldiersActive = true;
        enabled = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Null soldiers are skipped in the sum but still counted in the divisor, so skills 0.6, 0.2
    /// and one null give 0.8 / 3; a negative sum is raised to 0.
    /// </summary>
    public float GetAverageSkill()
    {
		if (SoldierCount == 0) {
			return 0.0f;
		}
        float sum = 0;
        for (int i = 0; i < SoldierCount; ++i)
        {
            if (soldiers[i] == null)
            {
                Debug.LogError("FenvizoArmy::GetAverageSkill - soldier " + i + " of " + name + " is null!");                
                continue;
            }
            sum += soldiers[i].GetSkill();
        }
        if (sum < 0.0f)
        {
            sum = 0;
        }
        return sum / soldiers.Count;
    }

	/// <summary>
	/// Keeps only persistent tasks not marked for deletion and resets them for the next day. If
	/// anything was dropped, surviving Travel tasks take the freed time, so Travel 0.65 plus a
	/// dropped Hiring 0.35 leaves Travel at 1.0.
	/// </summary>
	public void DayEndUpdateTasks()
	{
		List<FenvizoArmyTask> remainingTasks = new List<FenvizoArmyTask>();
		bool taskDeleted = false;
		foreach (FenvizoArmyTask task in assignedTasks) {
			if (task.isPersistentTask && task.delete == false) {
				task.done = false; // prepare for next day
				remainingTasks.Add (task);
			} else {
				taskDeleted = true; // if we delete a task, we must add new ones for remaining day
			}
		}
		assignedTasks = remainingTasks;

		if (taskDeleted == true) {
			foreach (FenvizoArmyTask task in assignedTasks) {
				if (task.taskType == FenvizoArmyTask.TaskType.Travel) {
					task.proportionTime += NonAssignedDayTime();
				}
			}
		}
	}

	/// <summary>
	/// Free time is first filled with a Training task, then each task not yet done is started.
	/// Travel stays not done until Update finishes the day's distance, while Hiring and
	/// Reorganizing tasks are added already done and are skipped.
	/// </summary>
	public void PerformAssignedTasks() {
        if (NonAssignedDayTime() > 0.0f) {
            AddTrainingTask();
        }

		foreach (FenvizoArmyTask task in assignedTasks) {

			if (task.done == true) {
				continue;
			}
			switch (task.taskType) {
				case FenvizoArmyTask.TaskType.Travel:{
					StartTravel(task);
				}
				break;
				case FenvizoArmyTask.TaskType.Rest: {
					task.done = true;
				}
				break;
				case FenvizoArmyTask.TaskType.GainIntel: {
					task.done = true;
				}
				break;
				case FenvizoArmyTask.TaskType.Training: {
					StartTraining(task);
				}
				break;
				default: {
                    Debug.LogWarning("FenvizoArmy - Tried to handle task of type " + task.taskType + " but handling not implemented. Marking it done to prevent lockup.");
                    task.done = true;
				}
				break;
			}
		}
	}

    /// <summary>
    /// Each soldier's Shooter gets 48 shots per full day of training, e.g. a 0.35 share adds 16
    /// after the int cast, and each Health gets the share as training days; both then update their
    /// skill.
    /// </summary>
    private void StartTraining(FenvizoArmyTask trainingTask)
    {
        for (int i = 0; i < SoldierCount; ++i)
        {
            FenvizoSoldier soldier = soldiers[i];
            Shooter shooter = soldier.gameObject.GetComponent<Shooter>();
            if (shooter)
            {
                shooter.shotsFired += (int)(48.0f * trainingTask.proportionTime);
                shooter.UpdateSkill();
            }
            else
            {
                Debug.LogWarning("FenvizoArmy::StartTraining - could not find Shooter component from soldier!");
            }
            Health health = soldier.gameObject.GetComponent<Health>();
            if (health)
            {
                health.trainingDaysDone += trainingTask.proportionTime;
                health.UpdateSkill();
            }
            else
            {
                Debug.LogWarning("FenvizoArmy::StartTraining - could not find Health component from soldier!");
            }
        }
        trainingTask.done = true;
    }

	/// <summary>
	/// True for an empty task list; a Travel task keeps it false until Update finishes the day's
	/// movement.
	/// </summary>
	public bool TasksCompleted()
	{
        foreach (FenvizoArmyTask task in assignedTasks)
        {
			if (task.done == false) {
                return false;
			}
		}
        return true;
    }
    
    /// <summary>
    /// Returns null when no cost applies. In an area it is 0 for that area or the direct route's
    /// cost. On a route of cost 4 that is 0.25 done, it is 3 toward the current target and 1 back
    /// to the other end.
    /// </summary>
    public float? GetCurrentRouteCostTo(StrategicArea toArea)
    {
        if (currentArea)
        {
            if (currentArea == toArea)
            {
                return 0.0f;
            }
            StrategicRoute route = GetRouteTo(toArea);
			if (route) {
				return route.routeCost;

            }
			Debug.LogError("FenvizoArmy:GetCurrentRouteCost - no direct route between " + currentArea.name + " and " + toArea.name + ", returning null.");
			return null;
        }
        else
        {
            if (currentTravelingRoute)
            {
				
                if (currentTravelingRoute.toArea == toArea || currentTravelingRoute.fromArea == toArea)
                {
					float cost = currentTravelingRoute.routeCost * ((currentTravelingTarget == toArea) ? 1.0f - currentRouteTraveled : currentRouteTraveled);
                    return cost;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Starts or continues today's travel for the task: off-route it enters the route to the
    /// target; on a route toward the other end it reverses; toward the same target it keeps going.
    /// It then sets the day's distance budget and turns on Update.
    /// </summary>
    private void StartTravel(FenvizoArmyTask travelTask)
	{
		if (travelTask.taskTarget == null)
        {
            Debug.LogError("FenvizoArmy:DoTravel - target not defined in the task!");
            return;
		}
        
		StrategicArea target = travelTask.taskTarget.GetComponent<StrategicArea>();
		if (target == null)
        {
            Debug.LogError("FenvizoArmy:DoTravel - target " + target.name + " does not contain StrategicArea component!");
            return;
		}
        
		if (currentTravelingTarget == null)
        {
			EnterRouteTo(target); // passed by is set there, but we can't know who blocks it
			if (currentTravelingTarget == null) {
				Debug.LogError("FenvizoArmy:DoTravel - " + team.teamName + "/" + team.armies[this] + " could not enter route to " + target.name);
				return;
			}
		} else if (currentTravelingTarget != target)
        {
            if (currentTravelingRoute.toArea != target && currentTravelingRoute.fromArea != target)
            {
                Debug.LogError("FenvizoArmy:StartTravel - current route " + currentTravelingRoute.gameObject.name + " does not lead to " + target.gameObject.name + "!");
                return;
            }
			
			Debug.LogWarning("FenvizoArmy:DoTravel - " + team.teamName + "/" + team.armies[this] + " reversing travel direction");
			// To reverse, the start point becomes the old target's next slot and progress is
			// flipped, so 0.3 done becomes 0.7 from the new start.
			Vector3 curStartPos = currentTravelingTarget.transform.position;
			curStartPos.y = strategicPosY;
			curStartPos.x += currentTravelingTarget.presentArmies.Count * armySpacing;
			currentTravelStartPos = curStartPos;
			currentTravelingTarget = target; // hack to reverse direction, just set the target, currentarea is deduced from the route
			currentRouteTraveled = 1.0f - currentRouteTraveled; // hack to reverse direction
        }
    
        currentTravelTask = travelTask;
        // calculate how much time soldier can use for traveling (travelTask.proportionTime) * soldier move speed (?)
        todaysTotalTravelDistance = travelTask.proportionTime * (1.1f + 1.6f * GetAverageSkill());
        todaysDoneTravelDistance = 0.0f;
        currentlyTraveling = true;
        enabled = true;
    } 

    /// <summary>
    /// Remaining route cost divided by the speed of a full day: route cost 4, 0.25 done and average
    /// skill 0.5 give 3 / 1.9, about 1.58 days. In an area it uses the route to the first Travel
    /// task's target.
    /// </summary>
    public float TravelDaysLeft()
    {
		StrategicRoute currentRoute = null;
		if (currentTravelingRoute != null) {
			currentRoute = currentTravelingRoute;
        }
        if (currentRoute == null && currentArea) {
			
			FenvizoArmyTask travelTask = null;
			
			foreach (FenvizoArmyTask task in assignedTasks) {
				if (task.taskType == FenvizoArmyTask.TaskType.Travel) {
					travelTask = task;
					break;
				}
			}
			
			if (travelTask == null) {
                Debug.LogWarning("FenvizoArmy::TravelDaysLeft - called while not traveling");
                return 0.0f;
            }
            
			StrategicArea target = travelTask.taskTarget.GetComponent<StrategicArea>();
			if (target == null)
	        {
	            Debug.LogError("FenvizoArmy:TravelDaysLeft - target " + target.name + " does not contain StrategicArea component!");
	            return 0.0f;
			}
            
			currentRoute = Dir.map.GetDirectRoute(currentArea, target);
			if (currentRoute == null) {
				Debug.LogError("FenvizoArmy:TravelDaysLeft - target " + target.name + " not reachable from " + currentArea.name + "!");
				return 0.0f;
			}
        }
        float t = currentRoute.routeCost * (1.0f - currentRouteTraveled);
        t /= (1.1f + 1.6f * GetAverageSkill());
        return t;
    }

    /// <summary>
    /// Travel starts from where the army stands; it leaves the area before joining the route with
    /// zero progress.
    /// </summary>
    private void EnterRouteTo(StrategicArea target)
    {
        if (currentArea)
        {
            StrategicRoute routeToTarget = Dir.map.GetDirectRoute(currentArea, target);
            if (routeToTarget)
            {
                currentTravelStartPos = transform.position;

                LeaveCurrentArea();
                currentTravelingRoute = routeToTarget;
				currentRouteTraveled = 0.0f;
				currentTravelingTarget = target;
                currentTravelingRoute.Enter(this);
            }
            else
            {
                Debug.LogError("FenvizoArmy:EnterRouteTo - Area " + currentArea.name + " does not have route to " + target.name + "!");
            }
        }
        else
        {
            Debug.LogError("FenvizoArmy:EnterRouteTo - Tried to enter route to " + target.name + " but current area is null!");
        }
    }

    /// <summary>
    /// Uses the cheapest route among all provider connections; with no connections the army pays
    /// the full factor of 2.0, and otherwise route cost times 0.11 up to that cap.
    /// </summary>
    public float GetProviderConnectionCostFactor()
    {
        float cheapestProtectedRoute = -1;
		foreach (StrategicArea area in connectionsToProviderAreas.Keys) {
			MultiStepRoute route = connectionsToProviderAreas[area];
            if (cheapestProtectedRoute < 0 || route.GetRouteCost() < cheapestProtectedRoute) // only for color protected routes - either route back to home or protected route to supply
                cheapestProtectedRoute = route.GetRouteCost();
        }
        if (cheapestProtectedRoute < 0) { // No provider connection available
            return noProviderConnectionCostFactor;
        }
        // cost factor as percentage [0.0f - 1.00f] = ROUTECOST * rate of cost increase
        float outPercentage = cheapestProtectedRoute * providerConnectionCostFactor;
        return Mathf.Min(outPercentage, noProviderConnectionCostFactor);
    }

    public void AddTrainingTask()
    {
        AddTask(FenvizoArmyTask.TaskType.Training, NonAssignedDayTime());
    }

    /// <summary>
    /// With 10 soldiers, factor 0.5 and average skill 0.5: (100 + 10 * 30) * 1.5 = 600, plus 10 *
    /// 0.5 * 10 = 50, gives 650 gold a day.
    /// </summary>
    public float GetTotalGoldSalary()
    {
        float goldCost = armyDailySalary + SoldierCount * soldierDailySalary;
        float connectionCostFactor = GetProviderConnectionCostFactor(); // percentage from previous is 0.0f - 1.00f so we add one

        goldCost = goldCost * (1.0f + connectionCostFactor);

        float skillFactor = GetAverageSkill(); // 0-1
        goldCost = goldCost + (SoldierCount * skillFactor * skillMaxSalaryExtra);

        return goldCost;
    }

    /// <summary>
    /// Provider area to the shortest route from the army's position; filled by
    /// UpdateConnectionsToProviderAreas and read by salary, hiring and weapon box supply.
    /// </summary>
    public Dictionary<StrategicArea, MultiStepRoute> connectionsToProviderAreas = new Dictionary<StrategicArea, MultiStepRoute>();

    /// <summary>
    /// Rebuilds the provider routes from the current area, or while traveling from the route end
    /// the army left, adding an extra cost of twice the distance covered: 0.5 done on a route of
    /// cost 4 adds 4. A provider at the source gets a route from the area to itself.
    /// </summary>
    public void UpdateConnectionsToProviderAreas()
    {
        connectionsToProviderAreas.Clear();
        List<StrategicArea> providers = team.GetProviderAreas(null);
		if (providers.Count == 0) {
			return;
		}
        StrategicArea source = currentArea;
		float extraCost = 0.0f; // no extra cost if in area
		if (source == null) { // or in travel route
			if (currentTravelingTarget) {
				source = currentTravelingTarget == currentTravelingRoute.toArea ? currentTravelingRoute.fromArea : currentTravelingRoute.toArea;
				extraCost = currentRouteTraveled * currentTravelingRoute.routeCost * 2.0f; // x 2 to "ensure" the army rushes back.
			} else {
				Debug.LogError("FenvizoArmy:UpdateConnectionsToProviderAreas - current area & travel target both null, emptied connections only!");
				return;
			}
		}
        int connectionCount = 0;
		foreach (StrategicArea provider in providers) {
			if (source == provider) { // if any provider is right here at this region, we just set the value to low and stop
				MultiStepRoute stayRoute = new MultiStepRoute(source, source, null);
				stayRoute.extraCost = extraCost;
				connectionsToProviderAreas[provider] = stayRoute;
				++connectionCount;
			} else {
				MultiStepRoute route = Dir.map.GetShortestRoute(source, provider, team, 0.0f, null, null, false); // no weapon, no color
				if (route != null) {
					route.extraCost = extraCost; // army going towards supply shall have extra cost
					connectionsToProviderAreas[provider] = route;
					++connectionCount;
                }
			}
		}
	}

    /// <summary>
    /// Zero off-area; otherwise the availability summed over every connected provider.
    /// </summary>
    public int GetCountOfAvailableSoldiers()
    {
        if (!currentArea) {
            return 0;
        }

        int hireableSoldiers = 0;
        foreach (StrategicArea provider in connectionsToProviderAreas.Keys) {
            hireableSoldiers += GetCountOfAvailableSoldiers(provider);
        }
        return hireableSoldiers;
    }

    /// <summary>
    /// Average price weighted by how many soldiers each provider offers: 10 soldiers at route cost
    /// 2 (120 each) and 4 at cost 5 (150 each) give 1800 / 14, about 128.6. Returns 0 when none are
    /// available.
    /// </summary>
    public float GetCostOfHiredSoldier() {
        int hireableSoldiers = 0;
        float sum = 0.0f;
        foreach (StrategicArea provider in connectionsToProviderAreas.Keys) {
            MultiStepRoute route = connectionsToProviderAreas[provider];
            int availableSoldiers = GetCountOfAvailableSoldiers(provider);
            if (availableSoldiers > 0) {
                hireableSoldiers += availableSoldiers;
                float candidateCost = (baseSoldierHireCost + soldierHireRouteCost * route.GetRouteCost()) * availableSoldiers;
                sum += candidateCost;
            }
        }
        if (hireableSoldiers == 0) return 0.0f;
        return sum / hireableSoldiers;
    }

    /// <summary>
    /// Zero off-area or for a provider without a stored route; otherwise the provider's yield,
    /// scaled down past soldierAvailabilityRate.
    /// </summary>
    public int GetCountOfAvailableSoldiers(StrategicArea provider)
    {
        if (currentArea == null) {
            return 0;
        }
        if (!connectionsToProviderAreas.ContainsKey(provider))
        {
            Debug.LogError("FenvizoArmy:GetCountOfAvailableSoldiers - can't hire soldiers from " + provider.gameObject.name + " as route don't exist");
            return 0;
        }
        MultiStepRoute route = connectionsToProviderAreas[provider];
        if (route.GetRouteCost() <= soldierAvailabilityRate) {
            return route.toArea.GetSoldierYield();
        } else {
            return (int)((route.toArea.GetSoldierYield() * soldierAvailabilityRate) / route.GetRouteCost());
        }
    }

    /// <summary>
    /// Hiring needs an area, 0.3 of the day free, no Hiring or Reorganizing task yet, at least one
    /// soldier available, and gold for one soldier at the undiscounted price.
    /// </summary>
    public bool CanHireSoldiers()
    {
        if (currentArea == null) {
            return false;
        }
        if (NonAssignedDayTime() < hiringTaskCost) {
            return false;
        }
        foreach (FenvizoArmyTask task in assignedTasks) {
            if (task.taskType == FenvizoArmyTask.TaskType.Hiring || task.taskType == FenvizoArmyTask.TaskType.Reorganizing) {
                return false;
            }
        }
        if (GetCountOfAvailableSoldiers() < 1) { // let's order at least one for hiring...
            return false;
        }
        if (team.gold < GetCostOfHiredSoldier()) {
            return false;
        }
        return true;
    }
    
    /// <summary>
    /// The amount is cut to what providers offer, what fits under maxSoldiers and what the gold
    /// pays for after discount: 1000 gold at price 125 with discount 0.2 pays 100 each, so at most
    /// 10. An already-done Hiring task uses the time, gold is charged and unarmed soldiers are
    /// added.
    /// </summary>
    public void HireSoldiers(int amount)
    {
        if (!CanHireSoldiers()) {
            Debug.LogWarning("FenvizoArmy::HireSoldiers - " + team.teamName + "/" + team.armies[this] + " was given order to hire but it is not possible");
            return;
        }
		
        int availableSoldiers = GetCountOfAvailableSoldiers();
        if (availableSoldiers < amount) {
            Debug.LogWarning("FenvizoArmy::HireSoldiers - " + team.teamName + "/" + team.armies[this] + " was given order to hire " + amount + " but only " + availableSoldiers + " is available.");
            amount = availableSoldiers;
        }
		
        if (SoldierCount + amount > maxSoldiers) {
            int soldierMaxHire = maxSoldiers - SoldierCount;
            Debug.LogWarning("FenvizoArmy::HireSoldiers - " + team.teamName + "/" + team.armies[this] + " was given order to hire " + amount + " but only " + soldierMaxHire + " fits.");
            amount = soldierMaxHire;
        }
        amount = Mathf.Min(amount, (int)(team.gold / (GetCostOfHiredSoldier() * (1.0f - team.goldExpenseDiscountFactor))));
        
		if (NonAssignedDayTime() < hiringTaskCost) {
			Debug.LogError("FenvizoArmy:HireSoldiers - can't hire soldiers as we don't have enough unassigned daytime left");
			return;
		}
		AddTask(FenvizoArmyTask.TaskType.Hiring, hiringTaskCost, false, true);
		team.gold -= amount * GetCostOfHiredSoldier() * (1.0f - team.goldExpenseDiscountFactor);
        AddSoldiers(amount);
    }

    /// <summary>
    /// The diamonds are taken as given; AddSoldiers stops adding once maxSoldiers is reached.
    /// </summary>
    public void OrderReinforcementsSoldiers(int amount, int diamonds)
    {
        Dir.Player.Diamonds -= diamonds;
        AddSoldiers(amount);
    }

    /// <summary>
    /// Plays the clip at this army's speaker index, and only warns when that index is past the
    /// array's end.
    /// </summary>
    public void PlayWaitforCommandSound() {
        if (GetComponent<AudioSource>() != null && waitForCommandSounds.Length > 0) {
            if (waitForCommandSounds.Length > speakerNumber) {
                GetComponent<AudioSource>().PlayOneShot(waitForCommandSounds[speakerNumber]);
            } else {
                Debug.LogWarning("FenvizoArmy::PlayWaitforCommandSound - speaker number " + speakerNumber + " N/A in waitforcommandsounds!");
            }
        }
    }

    public void PlayAgreeSound() {
        if (GetComponent<AudioSource>() != null && agreeSounds.Length > 0) {
            if (agreeSounds.Length > speakerNumber) {
                GetComponent<AudioSource>().PlayOneShot(agreeSounds[speakerNumber]);
            } else {
                Debug.LogWarning("FenvizoArmy::PlayAgreeSound - speaker number " + speakerNumber + " N/A in agreesounds!");
            }
        }
    }
    
    /// <summary>
    /// Same task and time rules that DetachSoldiers and MergeWithArmy use, without the soldier
    /// count checks.
    /// </summary>
    public bool CanReorganize() {
        foreach (FenvizoArmyTask task in assignedTasks) {
            if (task.taskType == FenvizoArmyTask.TaskType.Hiring || task.taskType == FenvizoArmyTask.TaskType.Reorganizing) {
                return false;
            }
        }
        return (NonAssignedDayTime() >= reorganizingTaskCost);
    }
    
    /// <summary>
    /// Moves count soldiers from the end of the list into a new army of the same team, skipping the
    /// player's soldier, and puts the new army where this one is. At least one soldier must stay.
    /// This army pays up to 0.35 of its free day and the new army a full 0.35.
    /// </summary>
    public FenvizoArmy DetachSoldiers(int count, bool ensureTaskTime = true)
    {
        if (count >= SoldierCount) {
            Debug.LogError("FenvizoArmy:DetachSoldiers - tried to detach " + count + "/" + SoldierCount + " soldiers, returning null.");
            return null;
        }

        if (ensureTaskTime && NonAssignedDayTime() < reorganizingTaskCost) {
            Debug.LogWarning("FenvizoArmy::DetachSoldiers - reorganizing requires " + reorganizingTaskCost + " days but " + team.teamName + "/" + team.armies[this] + " has " + NonAssignedDayTime() + ". Returning.");
            return null;
        }

        FenvizoArmy newArmy = team.CreateArmy(0);
        int i = SoldierCount - 1; // reverse to position army from last to first - difference if they are in strategic army group.
        for (int c = 0; c < count; c++) {
			FenvizoSoldier soldier = soldiers[i];
			if (soldier == playersSoldier) {
				soldier = soldiers[--i];
			}
			
			newArmy.soldiers.Add(soldier);
			soldier.army = newArmy;
			soldier.transform.parent = newArmy.transform;
			if (!soldier.IsDead()) {
                newArmy.liveSoldiers++; // add to live soldiers.
			} else {
				Debug.LogError("FenvizoArmy:DetachSoldiers - dead soldier detached!");
			}
            i--;
        }

        // After the moved soldiers leave this list, AfterBattleCleanUp below rebuilds liveSoldiers
        // from what remains.
        ElriNex.Collections.RemoveAll(soldiers, newArmy.soldiers);
		
        if (currentArea) {
            newArmy.EnterArea(currentArea.name);
        } else if (currentTravelingRoute) {
            Debug.LogError("FenvizoArmy::DetachSoldiers - detach from " + gameObject.name + " happened while traveling!");
            currentTravelingRoute.Enter(newArmy);
            newArmy.currentTravelingRoute = currentTravelingRoute;
            newArmy.currentRouteTraveled = currentRouteTraveled;
            newArmy.currentTravelingTarget = currentTravelingTarget;
            newArmy.currentTravelStartPos = currentTravelStartPos;
            // SetTargetLocation gives the new army its own Travel task toward the same target.
            newArmy.SetTargetLocation(currentTravelingTarget.name); // this duplicates the task too
        } else {
            Debug.LogError("FenvizoArmy::DetachSoldiers - detach from " + gameObject.name + " happened while neither in an area nor traveling.");
        }
		if (strategicPresentation != null) {
			newArmy.EnableStrategicPresentation();
		}
        AfterBattleCleanUp();
		// add here the task usage to this division: it takes for a day!
		float time = Mathf.Min(reorganizingTaskCost, NonAssignedDayTime());
		if (time > 0.0f) {
			AddTask(FenvizoArmyTask.TaskType.Reorganizing, time, false, true);
		}
		// this will allow dividing exactly same amount if both have no task assigned
		newArmy.AddTask(FenvizoArmyTask.TaskType.Reorganizing, reorganizingTaskCost, false, true);
        return newArmy;
    }

    /// <summary>
    /// Moves every soldier of the other army here and keeps one player's soldier: the one with more
    /// kills, this army's on a tie, with the other losing its hero flag. Both armies need 0.35 of
    /// the day free unless ensureTaskTime is false, and the total may not exceed maxSoldiers.
    /// </summary>
    public void MergeWithArmy(FenvizoArmy otherArmy, bool ensureTaskTime = true)
    {
        if (ensureTaskTime) {
            if (NonAssignedDayTime() < reorganizingTaskCost || otherArmy.NonAssignedDayTime() < reorganizingTaskCost) {
                Debug.LogWarning("FenvizoArmy::MergeWithArmy - reorganizing requires " + reorganizingTaskCost + " days from both but " + team.teamName + "/" + team.armies[this] + " has " + NonAssignedDayTime() + " and " + team.armies[otherArmy] + " has " + otherArmy.NonAssignedDayTime() + ". Returning.");
                return;
            }
        }
        int totalSoldiers = SoldierCount + otherArmy.SoldierCount;
        if (totalSoldiers > maxSoldiers) {
            Debug.LogWarning("FenvizoArmy::MergeWithArmy - merge of " + team.teamName + "/" + team.armies[this] + " and " + team.armies[otherArmy] + " would have " + totalSoldiers + " soldiers. Max is " + maxSoldiers + ". Returning.");
            return;
        }

        otherArmy.DisableStrategicPresentation();
        for (int i = 0; i < otherArmy.SoldierCount; ++i) {
            FenvizoSoldier soldier = otherArmy.soldiers[i];
            soldiers.Add(soldier);
            soldier.army = this;
            soldier.transform.parent = transform;
            if (!soldier.IsDead()) {
                liveSoldiers++;
            } else {
                Debug.LogError("FenvizoArmy:MergeWithArmy - dead soldier merged from " + otherArmy.gameObject.name + " to " + gameObject.name + "!");
            }
        }
        FenvizoSoldier otherPlayersSoldier = otherArmy.playersSoldier;
        if (playersSoldier == null) {
            playersSoldier = otherPlayersSoldier;
        } else if (otherPlayersSoldier != null) { // if both have none, skip all
            Shooter thisPlayersShooters = playersSoldier.gameObject.GetComponent<Shooter>();
            Shooter otherPlayersShooters = otherPlayersSoldier.gameObject.GetComponent<Shooter>();
            if (thisPlayersShooters.kills < otherPlayersShooters.kills) { // move new army soldier as players soldier, as he's the instructor
                playersSoldier.Health.hero = false;
                playersSoldier = otherPlayersSoldier;
            } else { // this players soldier stays - change right value to false
                otherPlayersSoldier.Health.hero = false;
            }
        }
        // Emptying the other list first means that, when the other army's GameObject is destroyed,
        // its OnDestroy, which destroys each soldier still listed, leaves the moved soldiers
        // alone.
        otherArmy.soldiers.Clear();
        team.DestroyArmy(otherArmy);
		// add here the task usage to this division!
		float time = Mathf.Min(reorganizingTaskCost, NonAssignedDayTime());
		if (time > 0.0f) {
			AddTask(FenvizoArmyTask.TaskType.Reorganizing, time, false, true);
		}
    }

    /// <summary>
    /// Lists same-team armies in the current area that have the reorganizing time free and together
    /// have fewer than maxSoldiers soldiers; returns null rather than an empty list when there are
    /// none.
    /// </summary>
    public List<FenvizoArmy> GetMergeAlternatives()
    {
        if (!CanReorganize()) {
            return null;
        }
        List<FenvizoArmy> targets = null;
        if (currentArea != null && NonAssignedDayTime() >= reorganizingTaskCost) {
        	foreach (FenvizoArmy otherArmy in currentArea.presentArmies) {
                if (otherArmy != this &&
					otherArmy.NonAssignedDayTime() >= reorganizingTaskCost && 
					otherArmy.team == team &&
                        otherArmy.SoldierCount + SoldierCount < maxSoldiers) {
                    if (targets == null) {
                        targets = new List<FenvizoArmy>();
                    }
                    targets.Add(otherArmy);
                }
            }
        }
        return targets;
    }

    /// <summary>
    /// Returns the index-th soldier not dead, counting in list order, so index 0 is the first live
    /// soldier even when dead ones come before it.
    /// </summary>
    public FenvizoSoldier GetLiveSoldier(int index)
    {
        if (index >= liveSoldiers)
        {
            Debug.LogWarning("FenvizoArmy::GetLiveSoldier - tried to get live soldier " + index + " while we have " + liveSoldiers + " live soldiers");
            return null;
        }

        int livesFound = 0;
        for (int i = 0; i < SoldierCount; ++i)
        {
            if (!soldiers[i].IsDead())
            {
                if (livesFound == index)
                {
                    return soldiers[i];
                }
                livesFound++;
            }
        }

        Debug.LogError("FenvizoArmy::GetLiveSoldier - found only " + livesFound + " live soldiers while we should have " + liveSoldiers + "!! Could not find live soldier " + index + ".");
        return null;
    }

    /// <summary>
    /// Dead soldiers stay in the list until AfterBattleCleanUp, so this is only meaningful before
    /// that call.
    /// </summary>
    public int GetCurrentCasualties()
    {
        return SoldierCount - LiveSoldiers;
    }

    /// <summary>
    /// Runs each live soldier's AfterBattleCleanUp with true, while the army's own
    /// AfterBattleCleanUp passes false.
    /// </summary>
    public void UpdateSoldierSkills()
    {
        for (int i = 0; i < SoldierCount; ++i)
        {
            if (!soldiers[i].IsDead())
            {
                soldiers[i].AfterBattleCleanUp(true);
            }
        }
    }
}   
