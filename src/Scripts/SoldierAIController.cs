/*
 * Runs one soldier's AI as a state machine that Update advances every frame. Observing scans
 * nearby soldiers. Spotting a visible enemy schedules an attack, and otherwise a new movement
 * target is chosen; Running steers toward movementTarget, and Attacking aims, shoots and strafes
 * while a periodic raycast confirms line of sight. Delayed transitions go through Invoke while the
 * state is Invoking, which Update ignores until the invoked method sets a new state. Enemy
 * sightings and hits are written to the shared static PointsOfInterest, and a remembered threat
 * position and time let the soldier react within two seconds.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Acts on whatever GameObject is assigned to Target, which Start sets to this component's own
/// object; most methods dereference target, motor, shooter and targetSoldier without checks.
/// </summary>
public class SoldierAIController : MonoBehaviour
{
    public float targetReachedDistanceSquare = 0.09f;
    /// <summary>
    /// DoObserve compares a uniform roll in [0,1] against this value, so at 1.0 it nearly always
    /// waits before choosing a movement target instead of running at once.
    /// </summary>
    public float observeYieldProbability = 1.0f;
    /// <summary>
    /// Range in seconds for that wait, drawn with Random.Range.
    /// </summary>
    public float observeYieldMinDelay = 2.5f;
    public float observeYieldMaxDelay = 5.0f;
    /// <summary>
    /// Seconds DoRun keeps heading for one movementTarget before giving up and returning to
    /// Observing.
    /// </summary>
    public float maxMoveTargetPursueTime = 2.0f;
    /// <summary>
    /// Radius of the OverlapSphere scan and the length of sight and movement raycasts; an
    /// unobstructed random move also travels this far.
    /// </summary>
    public float agentObserveRadius = 20.0f;
    /// <summary>
    /// Ray length DoAttack uses to check that the selected enemy is still visible; if the enemy is
    /// farther than this, the attack ends.
    /// </summary>
    public float targetedAgentObserveRadius = 25.0f;
    /// <summary>
    /// These two counts size the trackedFriends and trackedEnemies arrays allocated in Start.
    /// </summary>
    public int maxTrackedFriends = 4;
    public int maxTrackedEnemies = 4;
    /// <summary>
    /// Delay range in seconds before an attack, a cover fire or a run toward a threat begins, and
    /// while it lasts the state is Invoking.
    /// </summary>
    public float attackNewTargetMinDelay = 0.2f;
    public float attackNewTargetMaxDelay = 1.0f;
    /// <summary>
    /// Chance that SelectAttackStrategy picks standing JustShoot over strafing, and that
    /// StartCoverFire stands still instead of moving.
    /// </summary>
    public float shootAttackProbability = 0.1f;
    /// <summary>
    /// Strafe points are placed at a random distance between these two values from the soldier's
    /// own position.
    /// </summary>
    public float strafeMinTargetDist = 2.0f;
    public float strafeMaxTargetDist = 5.0f;
    /// <summary>
    /// Seconds an attack phase lasts before DoAttack re-picks the strategy or, for cover fire,
    /// schedules StopAttack.
    /// </summary>
    public float maxAttackTargetPursueTime = 1.5f;
    /// <summary>
    /// Minimum seconds between line-of-sight raycasts in DoAttack.
    /// </summary>
    public float attackRaycastInterval = 0.1f;
    /// <summary>
    /// Delay range before StopAttack runs once a target has died or cover fire has timed out.
    /// </summary>
    public float minTimeShootDeadTarget = 0.2f;
    public float maxTimeShootDeadTarget = 3.0f;
    /// <summary>
    /// Number of random candidate directions tried each time a movement target is chosen, both in
    /// the random search and when following a friend.
    /// </summary>
    public int movementTargetRaycasts = 6;
    /// <summary>
    /// Chance per SelectMovementTarget call of starting a NavMesh path to the team's closest point
    /// of interest, taken only when no path is active and no friend is being followed.
    /// </summary>
    public float pointOfInterestNavProbability = 0.22f;
    /// <summary>
    /// Rolled once per observation scan; only on success are visible friends considered for
    /// following.
    /// </summary>
    public float friendFollowSelectProbability = 0.1f;

    /// <summary>
    /// Invoking is a waiting state that has no case in Update's switch. None appears only in
    /// nextState, where it means no state is queued.
    /// </summary>
    enum AIState { Observing, Running, Attacking, Invoking, None };
    /// <summary>
    /// State that StopAttack switches to before resetting this to None. DoAttack also checks for
    /// None so it schedules the delayed StopAttack only once.
    /// </summary>
    AIState nextState = AIState.None;

    /// <summary>
    /// JustShoot stands still, StrafeAndShoot moves between random points near the soldier, and
    /// CoverFire aims at notifiedThreatPos and ends on a timer.
    /// </summary>
    enum AIAttackStrategy { JustShoot, StrafeAndShoot, CoverFire };

    GameObject target;

    /// <summary>
    /// Cached by the Target setter from the controlled object; they are null when a component is
    /// missing or Target is null.
    /// </summary>
    FenvizoSoldier targetSoldier;
    MovementMotor motor;
    Shooter shooter;
    Health health;

    /// <summary>
    /// True between shooter.StartShooting and the matching StopShooting, so each is called only on
    /// a change.
    /// </summary>
    bool shooting;
    /// <summary>
    /// Recomputed by CheckForFriendsInLineOfFire on every DoAttack frame.
    /// </summary>
    bool friendsInLineOfFire;

    /// <summary>
    /// Rebuilt by each DoObserveNearbySoldiers call; while attacking, the line-of-fire checks read
    /// the list from the last observation.
    /// </summary>
    List<FenvizoSoldier> nearbySoldiers = new List<FenvizoSoldier>();

    AIState currentState = AIState.Observing;
    AIAttackStrategy currentAttackStrategy = AIAttackStrategy.JustShoot;

    /// <summary>
    /// Makes DoRun test for being stuck only once per run; every method that starts a new run
    /// clears it.
    /// </summary>
    bool beingStuckChecked;
    /// <summary>
    /// Position when the current run began; DoRun compares against it one second later.
    /// </summary>
    Vector3 movementStartPos;
    /// <summary>
    /// Destination of Running, and the strafe or cover point while Attacking.
    /// </summary>
    Vector3 movementTarget;
    /// <summary>
    /// The time starts at -10 so that Time.time minus it already exceeds DoObserve's 2-second
    /// window at startup; writing -10 later cancels a notification the same way.
    /// </summary>
    Vector3 notifiedThreatPos = Vector3.zero;
    float notifiedThreatTime = -10.0f;
    /// <summary>
    /// Start time of the current run or attack phase, used for the stuck check and both pursue
    /// timeouts.
    /// </summary>
    float startTimeForPursuingTarget;

    /// <summary>
    /// Time of the last attack raycast; setting it to Time.time postpones the next check by
    /// attackRaycastInterval.
    /// </summary>
    float lastRaycastTime = 0.0f;
    float attackShouldEndAt;

    /// <summary>
    /// Soldier last recorded as the threat; DoAttack's cover-fire check and ReactToNotifiedThreat
    /// compare ray hits against its transform.
    /// </summary>
    FenvizoSoldier notifiedThreatSoldier;
    /// <summary>
    /// Enemy being attacked; while it is non-null, DoObserveNearbySoldiers does not pick another
    /// enemy.
    /// </summary>
    GameObject selectedEnemyObj;
    FenvizoSoldier selectedEnemySoldier;

    /// <summary>
    /// Friend whose position and facing steer SelectMovementTarget, or null when no friend is
    /// followed.
    /// </summary>
    GameObject selectedFollowFriendObj;
    FenvizoSoldier selectedFollowFriendSoldier;

    GameObject[] trackedFriends;
    GameObject[] trackedEnemies;

    /// <summary>
    /// Index of the next corner of currentPath to run to; -1 means no path is active.
    /// </summary>
    int navPathTargetCornerIndex = -1;
    NavMeshPath currentPath;

    void Awake()
    {
        // Allocated once and reused; EnterPathToClosestPointOfInterest clears its corners before
        // every calculation.
        currentPath = new NavMeshPath();
    }

    // Use this for initialization
    void Start()
    {
        // Sized from the inspector values as they stand when Start runs.
        trackedFriends = new GameObject[maxTrackedFriends];
        trackedEnemies = new GameObject[maxTrackedEnemies];

        // sets Target to self to init some internal members...
        Target = gameObject;
        // Runs after Target is assigned so motor and shooter are cached; since nextState is
        // cleared first, the StopAttack inside leaves the state at Observing.
        ResetState();
    }

    /// <summary>
    /// Cancels pending delayed calls, stops movement and shooting, and returns the soldier to
    /// Observing with the JustShoot strategy.
    /// </summary>
    public void ResetState()
    {
        // Without arguments this cancels every pending Invoke on this component, so a queued
        // SelectMovementTarget, SelectAttackStrategy or StopAttack cannot fire later.
        CancelInvoke();

        // Cleared before StopAttack so that StopAttack falls through to Observing.
        nextState = AIState.None;

        currentAttackStrategy = AIAttackStrategy.JustShoot;
        if (motor)
        {
            motor.movementDirection = Vector3.zero;
        }

        StopAttack();
        // Zero lets the first raycast of the next attack run on its first frame.
        lastRaycastTime = 0.0f;
    }

    /// <summary>
    /// Reads the damager from the controlled object's Health instead of a parameter. If the damager
    /// is an enemy soldier, its position becomes a team point of interest, and if it is visible it
    /// is also stored as the notified threat. A running soldier then drops back to Observing so the
    /// next Update can react.
    /// </summary>
    void OnDamageReceived(float amount)
    {
        GameObject damageSource = null;
        // Both Target and its Health must be present; otherwise damageSource stays null and only
        // the state change below happens.
        if (Target != null && Target.gameObject.GetComponent<Health>() != null)
        {
            damageSource = Target.gameObject.GetComponent<Health>().lastDamager;
        }

        if (damageSource != null && damageSource.GetComponent<FenvizoSoldier>() != null)
        {
            FenvizoSoldier damageSourceSoldier = damageSource.GetComponent<FenvizoSoldier>();

            if (damageSourceSoldier.army.team != targetSoldier.army.team)
            {
                // Added for the whole team; PointsOfInterest.Add merges it into an existing point
                // closer than minDistanceBetweenPoints.
                PointsOfInterest.Add(targetSoldier.army.team, damageSource.transform.position);

                // Let the other soldiers know; but not everyone at once.
                if (Time.time - notifiedThreatTime > 2.0f || notifiedThreatSoldier == damageSourceSoldier )
                {
                    // The ray starts 0.4 units above the soldier's position, and the threat is
                    // recorded only when the first thing hit is the shooter itself. A shooter
                    // behind cover, or no hit at all, leaves the old notification unchanged.
                    RaycastHit hit;
                    Vector3 targetPos = target.transform.position;
                    Vector3 myHeadPos = new Vector3(targetPos.x, targetPos.y + 0.4f, targetPos.z);

                    // The ray uses no layer mask and ignores the bool result; any collider on the
                    // way is enough to block it.
                    Physics.Raycast(myHeadPos, damageSourceSoldier.transform.position - myHeadPos, out hit, 100.0f);
                    if (hit.transform == damageSourceSoldier.transform)
                    {
                        // Recording the time opens DoObserve's 2-second window, in which
                        // ReactToNotifiedThreat runs.
                        notifiedThreatPos = damageSourceSoldier.transform.position;
                        notifiedThreatTime = Time.time;
                        notifiedThreatSoldier = damageSourceSoldier;
                    }
                }
            }
        }

        // Running is cut short, but an attack in progress and any pending Invoke are left alone.
        if (currentState != AIState.Attacking && currentState != AIState.Invoking)
        {
            currentState = AIState.Observing;
        }

    }

    public GameObject Target
    {
        get { return target; }

        set
        {
            // For each missing component the setter logs an error but still stores the null it
            // got.
            target = value;

            if (value != null)
            {
                targetSoldier = value.GetComponent<FenvizoSoldier>();
                if (targetSoldier == null)
                {
                    Debug.LogError("SoldierAIController: target does not have FenvizoSoldier component!");
                }

                motor = value.GetComponent<MovementMotor>();
                if (motor == null)
                {
                    Debug.LogError("SoldierAIController: target does not have MovementMotor component!");
                }

                shooter = value.GetComponent<Shooter>();
                if (shooter == null)
                {
                    Debug.LogError("SoldierAIController: target does not have Shooter component!");
                }

                health = value.GetComponent<Health>();
                if (health == null)
                {
                    Debug.LogError("SoldierAIController: target does not have Health component!");
                }
            }
            else
            {
                // A null Target clears motor, so Update returns early until a new Target is set.
                motor = null;
                shooter = null;
                health = null;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // A timeScale of zero means the game is paused, so no AI decisions are made.
        if (Time.timeScale == 0.0f)
        {
            return;
        }

        // A missing motor or a fainted soldier skips the frame.
        if (motor == null || targetSoldier.IsFainted())
        { 
            return;
        }

        // Invoking and None fall through the switch, so the soldier only waits for a pending
        // Invoke to set the next state.
        switch (currentState)
        {
            case AIState.Running:
                DoRun();
                break;
            case AIState.Observing:
                DoObserve();
                break;
            case AIState.Attacking:
                DoAttack();
                break;
        }
    }

    /// <summary>
    /// Ends an attack by clearing the selected enemy, moving to the queued nextState or else to
    /// Observing, and stopping the shooter. DoAttack also calls it by name through Invoke, so
    /// renaming it breaks those delayed calls.
    /// </summary>
    void StopAttack()
    {
        // Target will surely be destroyed eventually.
        selectedEnemyObj = null;
        // Both are cleared so that the next observation scan can select a new enemy.
        selectedEnemySoldier = null;

        // A queued state is consumed once and nextState goes back to None.
        if (nextState != AIState.None)
        {
            currentState = nextState;
            nextState = AIState.None;
        }
        else
        {
            currentState = AIState.Observing;
        }

        // Checked because ResetState can call this before a shooter has been cached.
        if (shooter)
        {
            shooter.StopShooting();
        }
        shooting = false;
    }

    /// <summary>
    /// Every frame, builds an aim vector to the selected enemy, or to notifiedThreatPos when none
    /// is set, and toggles shooting from the facing angle and friendly line of fire. At intervals
    /// it raycasts to confirm the target is still visible. It then turns toward the aim vector,
    /// schedules the end of the attack after a kill or a cover-fire timeout, and moves for the
    /// current strategy.
    /// </summary>
    void DoAttack()
    {
        // Take care of shooting.
        // If we have a selected enemy, shoot at it; otherwise, just shoot for the sake of shooting.
        Vector3 myPosition = target.transform.position;

        // Despite its name this holds a direction from the soldier to the aim point, not a world
        // position.
        Vector3 targetPosition = new Vector3();

        if (selectedEnemyObj != null)
        {
            targetPosition = selectedEnemyObj.transform.position - myPosition;
        }
        else
        {
            // With no selected enemy, as in cover fire, the soldier aims at the last notified
            // threat position.
            targetPosition = notifiedThreatPos - myPosition;
        }

        // Refreshes friendsInLineOfFire from nearbySoldiers before the shooting decision.
        CheckForFriendsInLineOfFire();

        if (!shooting && !friendsInLineOfFire)
        {
            // Firing starts only once the soldier's forward is within 5 degrees of the aim vector;
            // facingDirection is set to that vector further down.
            if (Vector3.Angle(targetPosition, target.transform.forward) < 5.0f)
            {
                shooter.StartShooting();
                shooting = true;
            }
        }
        else if (shooting)
        {
            // Stops when the aim drifts past 5 degrees or a friend comes into the line of fire.
            if (Vector3.Angle(targetPosition, target.transform.forward) > 5.0f || friendsInLineOfFire)
            {
                shooter.StopShooting();
                shooting = false;
            }
        }

        // Raycast at interval only to check reaction to attack action.
        if (Time.time > lastRaycastTime + attackRaycastInterval)
        {
            // No raycast is made once the selected enemy is dead, so the soldier keeps shooting at
            // the body until the scheduled StopAttack.
            if (selectedEnemySoldier == null || !selectedEnemySoldier.IsDead())
            {
                RaycastHit hit;
                Transform weaponBulletSpawnPoint = shooter.GetWeaponBulletSpawnPoint();
                // The ray starts at the weapon's bullet height but at the soldier's own horizontal
                // position.
                Vector3 raycastOrigin = new Vector3(myPosition.x, weaponBulletSpawnPoint.position.y, myPosition.z);

                // Inverts the bits of these three named layers, so the ray passes through
                // colliders on them and can hit anything else.
                int layerMask = ~( (1 << LayerMask.NameToLayer("SoldierWalkthruPreventLayer")) |
                                   (1 << LayerMask.NameToLayer("LiveSoldierPassthruPreventLayer")) |
                                   (1 << LayerMask.NameToLayer("Ignore Raycast")) );

                // The cover-fire ray is exactly as long as the distance to the threat point, and
                // any hit other than the threat soldier ends the attack and cancels the
                // notification with -10. If nothing is hit, for instance because the threat has
                // moved, cover fire continues.
                if ( currentAttackStrategy == AIAttackStrategy.CoverFire )
                {
                    Physics.Raycast(raycastOrigin, targetPosition, out hit, targetPosition.magnitude, layerMask);
                    if (hit.transform != null && hit.transform != notifiedThreatSoldier.transform)
                    {
                        nextState = AIState.Observing;
                        notifiedThreatTime = -10.0f;
                        StopAttack();
                        return;
                    }
                }
                else
                {
                    // When the closest hit within targetedAgentObserveRadius is not the selected
                    // enemy, whether because of an obstacle, a miss or range, the attack ends with
                    // Observing queued.
                    Physics.Raycast(raycastOrigin, targetPosition, out hit, targetedAgentObserveRadius, layerMask);

                    if (selectedEnemyObj == null || hit.transform != selectedEnemyObj.transform)
                    {
                        nextState = AIState.Observing;

                        StopAttack();
                        return;
                    }
                    else
                    {
                        // While the enemy stays visible its position and the current time are
                        // refreshed. After sight is lost, DoObserve therefore reacts to the last
                        // seen spot for up to 2 seconds.
                        notifiedThreatPos = selectedEnemyObj.transform.position;
                        notifiedThreatTime = Time.time;
                        notifiedThreatSoldier = selectedEnemySoldier;
                    }
                }
            }
        }

        // The soldier turns toward the aim vector on every attack frame, whatever the strategy.
        motor.facingDirection = targetPosition;

        // If our target dies, shoot at it for a bit to be cool and then search again!
        if ( selectedEnemySoldier != null && selectedEnemySoldier.IsDead() && nextState == AIState.None )
        {
            // Checking nextState for None means this Invoke is scheduled once, and setting
            // Observing first lets StopAttack pick it up after the random delay of between 0.2 and
            // 3 seconds at the defaults.
            var shWait = Random.Range(minTimeShootDeadTarget, maxTimeShootDeadTarget);
            nextState = AIState.Observing;
            Invoke("StopAttack", shWait);
        }

        // Also end attack if we have pursued for too long!
        if (Time.time > startTimeForPursuingTarget + maxAttackTargetPursueTime)
        {
            // Cover fire ends after a random wait once its phase times out, while other strategies
            // pick a new strategy, which also restarts the timer, so a new choice is made every
            // maxAttackTargetPursueTime.
            if (currentAttackStrategy == AIAttackStrategy.CoverFire && nextState == AIState.None)
            {
                var shWait = Random.Range(minTimeShootDeadTarget, maxTimeShootDeadTarget);
                nextState = AIState.Observing;
                Invoke("StopAttack", shWait);
            }
            else if (currentAttackStrategy != AIAttackStrategy.CoverFire)
            {
                // Re-Strafe.
                SelectAttackStrategy();
            }
        }

        // Once the strafe point is within the square root of 0.5, about 0.71 units, a new strategy
        // is picked, and that pick may be JustShoot; until then the soldier moves along the unit
        // direction toward the point.
        if (currentAttackStrategy == AIAttackStrategy.StrafeAndShoot)
        {
            Vector3 strafeDir = movementTarget - target.transform.position;
            float sqrDist = strafeDir.sqrMagnitude;
            if (sqrDist < 0.5f)
            {
                SelectAttackStrategy();
            }
            else
            {
                strafeDir = strafeDir.normalized;
                motor.movementDirection = strafeDir;
            }
        }
        else if (currentAttackStrategy == AIAttackStrategy.CoverFire)
        {
            // Cover fire moves toward its single chosen point while it is farther than about 0.71
            // units, and no new point is picked on arrival.
            Vector3 strafeDir = movementTarget - target.transform.position;
            float sqrDist = strafeDir.sqrMagnitude;
            if (sqrDist >= 0.5f)
            {
                strafeDir = strafeDir.normalized;
                motor.movementDirection = strafeDir;
            }
        }
    }

    /// <summary>
    /// Steers toward movementTarget, checks once after one second whether the soldier has moved at
    /// all, and ends the run on arrival or on timeout by returning to Observing.
    /// </summary>
    void DoRun()
    {
        // Stop shooting if pursueing!
        if (shooting)
        {
            shooting = false;
            shooter.StopShooting();
        }

        Vector3 moveDir = movementTarget - target.transform.position;
        float sqrDist = moveDir.sqrMagnitude;

        // Only one check is made per run because the flag is set before the test.
        if (Time.time > startTimeForPursuingTarget + 1.0f && !beingStuckChecked)
        {
            // Being stuck?
            beingStuckChecked = true;

            Vector3 deltaPosition = target.transform.position - movementStartPos;
            // Less than one unit moved in the first second counts as stuck.
            if (deltaPosition.sqrMagnitude < 1.0f)
            {

                // Any active path is dropped, so the next SelectMovementTarget picks from random
                // directions instead.
                if (navPathTargetCornerIndex > 0)
                {
                    // Abort nav mesh path running just to be sure the AI can maneuver.
                    navPathTargetCornerIndex = -1;
                }

                // Move away from stuck object!
                var retreatDist = Random.Range(1.5f, 2.5f);
                // The retreat point lies 1.5 to 2.5 units behind, opposite the blocked direction;
                // when heading along +x with a distance of 2, the new target is 2 units toward -x.
                var retreatTarget = target.transform.position - moveDir.normalized * retreatDist;

                movementTarget = retreatTarget;
                // Restarting the timer gives the retreat the full pursue time, and because the
                // flag stays set the retreat itself is never checked for being stuck.
                startTimeForPursuingTarget = Time.time;

                // negate move direction to ensure we run away, unless some crazy stuck happens.
                moveDir = -moveDir;
            }
        }

        // sqrDist was measured before any retreat, so on that one frame the arrival test still
        // uses the distance to the old target.
        if (sqrDist < 0.5f)
        {
            currentState = AIState.Observing;
            motor.movementDirection = Vector3.zero;
        }
        else if (Time.time > startTimeForPursuingTarget + maxMoveTargetPursueTime)
        {
            // On timeout the target becomes the current position, and the next observation chooses
            // a new one.
            currentState = AIState.Observing;
            movementTarget = target.transform.position;
        }
        else
        {
            moveDir = moveDir.normalized;
            motor.movementDirection = moveDir;
            motor.facingDirection = moveDir;
        }
    }

    /// <summary>
    /// Scans nearby soldiers first and stops if that started an attack. Within 2 seconds of a
    /// notified threat it reacts to that threat. Otherwise it either waits a random time before
    /// choosing a movement target or chooses one immediately.
    /// </summary>
    void DoObserve()
    {
        DoObserveNearbySoldiers();

        // A visible enemy sets Invoking in DoObserveNearbySoldiers, which also stops this method.
        if (currentState != AIState.Observing)
        {
            // Some state change happened as a result from the observation, do not continue!
            return;
        }

        // Are we reacting to the pursue event?
        if (Time.time - notifiedThreatTime < 2.0f)
        {
            // This may set Invoking, or cancel the notification when the threat is not visible.
            ReactToNotifiedThreat();

            if (currentState != AIState.Observing)
            {
                // Some state change happened as a result from the reaction, do not continue!
                return;
            }
        }

        float randNeed = Random.Range(0.0f, 1.0f);
        if (randNeed < observeYieldProbability)
        {
            // Observe for a moment...
            float observeDelay = Random.Range(observeYieldMinDelay, observeYieldMaxDelay);

            // ...then search closest enemy!
            currentState = AIState.Invoking;
            // The method is invoked by name. Every branch of SelectMovementTarget ends in Running,
            // so the Invoking wait always ends when it fires.
            Invoke("SelectMovementTarget", observeDelay);
        }
        else
        {
            currentState = AIState.Running;
            SelectMovementTarget();
        }
    }


    /// <summary>
    /// Collects the living, non-fainted soldiers on the fighter layer within agentObserveRadius
    /// into nearbySoldiers. The first enemy in clear sight becomes the selected enemy, and an
    /// attack is scheduled after a random delay. If the follow roll succeeded, a visible friend of
    /// equal or higher skill who follows nobody becomes the friend to follow.
    /// </summary>
    void DoObserveNearbySoldiers()
    {
        Collider[] nearbyGos = Physics.OverlapSphere(target.transform.position, agentObserveRadius, GameManager.fighterLayerMask);

        // One roll decides for the whole scan, not once per friend.
        bool foundFriendToFollow = Random.Range(0.0f, 1.0f) < friendFollowSelectProbability;

        nearbySoldiers.Clear();
        foreach (Collider col in nearbyGos)
        {
            GameObject go = col.gameObject;

            if (go == target)
            {
                continue;
            }

            // Every collider on the fighter mask is expected to carry a FenvizoSoldier, since the
            // result is used without a null check.
            FenvizoSoldier soldier = go.GetComponent<FenvizoSoldier>();

            if (soldier.IsDead() || soldier.IsFainted())
            {
                continue;
            }

            nearbySoldiers.Add(soldier);

            // Here enemy means a different army object, while other methods compare army.team.
            if (selectedEnemyObj == null && soldier.army != targetSoldier.army)
            {
                RaycastHit hit;
                Vector3 targetPos = target.transform.position;
                Vector3 myHeadPos = new Vector3(targetPos.x, targetPos.y + 0.4f, targetPos.z);

                Physics.Raycast(myHeadPos, soldier.transform.position - myHeadPos, out hit, agentObserveRadius);
                // Once an enemy is selected, later enemies in this loop are skipped, but the loop
                // keeps going so nearbySoldiers is complete.
                if (hit.transform == soldier.transform)
                {
                    selectedEnemyObj = go;
                    selectedEnemySoldier = soldier;

                    currentState = AIState.Invoking;
                    float attackStartDelay = Random.Range(attackNewTargetMinDelay, attackNewTargetMaxDelay);
                    lastRaycastTime = Time.time;
                    // The spotted enemy's position is shared with the whole team.
                    PointsOfInterest.Add(targetSoldier.army.team, go.transform.position);
                    Invoke("SelectAttackStrategy", attackStartDelay);
                }
            }
            else if (soldier.army == targetSoldier.army && selectedFollowFriendObj == null && foundFriendToFollow)
            {
                RaycastHit hit;
                Vector3 targetPos = target.transform.position;
                Vector3 myHeadPos = new Vector3(targetPos.x, targetPos.y + 0.4f, targetPos.z);

                Physics.Raycast(myHeadPos, soldier.transform.position - myHeadPos, out hit, agentObserveRadius);
                if (hit.transform == soldier.transform)
                {
                    // Only friends with at least this soldier's skill are followed.
                    if (soldier.GetSkill() >= targetSoldier.GetSkill())
                    {
                        SoldierAIController aiController = go.GetComponent<SoldierAIController>();
                        // The friend must not be following anyone itself, so a chain of followers
                        // starts from a soldier who is leading.
                        if (aiController.selectedFollowFriendObj == null)
                        {
                            // Follow!
                            selectedFollowFriendObj = go;
                            selectedFollowFriendSoldier = soldier;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Checks each nearby soldier against three cones in front: 12 degrees at any range, 35 degrees
    /// within 6 units and 50 degrees within 3 units. It keeps the nearest friend and nearest enemy
    /// inside any cone. Both start at 100, so a friend in a cone with no enemy in one gives true,
    /// and an empty cone gives 100 &lt; 100, which is false. A friend 8 units away at 20 degrees
    /// falls outside every cone.
    /// </summary>
    bool CheckForFriendsInLineOfFire()
    {
        // Returns false without updating friendsInLineOfFire, which keeps its previous value.
        if (targetSoldier == null)
            return false;

        float closestEnemyDistance = 100.0f;
        float closestFriendDistance = 100.0f;

        foreach (var soldier in nearbySoldiers)
        {
            Vector3 otherSoldierPosition = soldier.transform.position - target.transform.position;
            float angleInFront = Vector3.Angle(target.transform.forward, otherSoldierPosition);
            bool isEnemy = soldier.army.team != targetSoldier.army.team;
            float distance = otherSoldierPosition.magnitude;
            // Within 12 degrees in front means direct line of fire.
            if (angleInFront < 12.0f)
            {
                if (!isEnemy && distance < closestFriendDistance)
                    closestFriendDistance = distance;

                if (isEnemy && distance < closestEnemyDistance)
                    closestEnemyDistance = distance;

                continue;
            }

            // Within 6 units, a wider cone of 35 degrees counts.
            if (otherSoldierPosition.magnitude < 6.0f && angleInFront < 35.0f)
            {
                if (!isEnemy && distance < closestFriendDistance)
                    closestFriendDistance = distance;

                if (isEnemy && distance < closestEnemyDistance)
                    closestEnemyDistance = distance;

                continue;
            }

            // Within 3 units, a cone of 50 degrees counts.
            if (otherSoldierPosition.magnitude < 3.0f && angleInFront < 50.0f)
            {
                if (!isEnemy && distance < closestFriendDistance)
                    closestFriendDistance = distance;

                if (isEnemy && distance < closestEnemyDistance)
                    closestEnemyDistance = distance;

                continue;
            }
        }

        friendsInLineOfFire = closestFriendDistance < closestEnemyDistance;
        return friendsInLineOfFire;
    }

    /// <summary>
    /// Works in each relevant friend's local frame, where x points right and z forward. The move
    /// counts as crossing unless this soldier and the target are both more than 2 units behind that
    /// friend, or the target stays on the same side as this soldier with at least 2 units to spare.
    /// With a friend facing +z and this soldier at local x 3, a target at x 1 crosses and one at x
    /// 4 does not. A soldier at exactly x 0 always counts as crossing unless both points are
    /// behind.
    /// </summary>
    bool CrossingFriendLineOfFire(Vector3 movementTarget, bool battleOn)
    {
        // Find all friendly soldiers that are shooting/ have shot around us and make sure the movement vector we select
        // does not move between us and them.
        foreach (var soldier in nearbySoldiers)
        {
            // Only allow friends
            if (soldier.army.team != targetSoldier.army.team)
                continue;

            // See if the other soldier is currently in a battle or just blowing in the wind.
            if(!battleOn)
                if( Time.time - soldier.GetLastShootTime() > 3.0f)
                    continue; // Skip for now.

            // InverseTransformDirection applies only rotation, so both vectors are first made
            // relative to the friend's position.
            Vector3 otherPos = soldier.transform.InverseTransformDirection(target.transform.position - soldier.transform.position);
            Vector3 moveToPos = soldier.transform.InverseTransformDirection(movementTarget - soldier.transform.position);

            // If either position is far behind, then skip test.
            if (otherPos.z < -2.0f && moveToPos.z < -2.0f)
                continue;

            // If any 2 forward and not crossing over h-line, ignore.
            if (otherPos.x > 0 && moveToPos.x > 2.0f)
                continue;
            // As above, but for negative x halfplane.
            if (otherPos.x < 0 && moveToPos.x < -2.0f)
                continue;

            // The first crossing friend decides the result, and the rest are not checked.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unless the threat is dead, this checks whether the remembered threat position is visible. A
    /// blocking hit cancels the notification. Otherwise, after a random attack delay, there is a 30
    /// percent chance of cover fire and a 70 percent chance of running toward the threat.
    /// </summary>
    void ReactToNotifiedThreat()
    {
        // If the threat is dead, do nothing.
        if (notifiedThreatSoldier != null && notifiedThreatSoldier.IsDead())
            return;

        RaycastHit hit;
        Vector3 targetPos = target.transform.position;
        Vector3 myHeadPos = new Vector3(targetPos.x, targetPos.y + 0.4f, targetPos.z);

        Vector3 direction = notifiedThreatPos - myHeadPos;
        // The ray is only as long as the distance to the stored position, so if nothing is hit
        // there, for instance because the threat has moved, the reaction still goes ahead.
        Physics.Raycast(myHeadPos, direction, out hit, direction.magnitude);
        if (hit.transform != null && hit.transform != notifiedThreatSoldier.transform)
        {
            // Setting -10 closes DoObserve's 2-second window, so this threat is not re-tested on
            // later frames.
            notifiedThreatTime = -10.0f;
            return;
        }

        bool isCoward = Random.Range(0.0f, 1.0f) < 0.3f;

        if (isCoward)
        {
            currentState = AIState.Invoking;
            float attackStartDelay = Random.Range(attackNewTargetMinDelay, attackNewTargetMaxDelay);
            lastRaycastTime = Time.time;
            Invoke("StartCoverFire", attackStartDelay);
        }
        else
        {
            currentState = AIState.Invoking;
            float attackStartDelay = Random.Range(attackNewTargetMinDelay, attackNewTargetMaxDelay);
            lastRaycastTime = Time.time;

            Invoke("StartRunningTowardsThreat", attackStartDelay);
        }
    }

    /// <summary>
    /// Starts a run to the last known threat position, resetting the stuck-check baseline and the
    /// pursue timer.
    /// </summary>
    void StartRunningTowardsThreat()
    {
        movementStartPos = target.transform.position;
        beingStuckChecked = false;
        movementTarget = notifiedThreatPos;
        currentState = AIState.Running;
        startTimeForPursuingTarget = Time.time;
    }

    /// <summary>
    /// Enters Attacking and restarts the phase timer. JustShoot clears movement, while
    /// StrafeAndShoot tries up to 6 random points around the soldier and keeps the first one that
    /// does not cross an active friend's line of fire; if all 6 cross, the last one is used.
    /// </summary>
    void SelectAttackStrategy()
    {
        currentState = AIState.Attacking;
        float shootProbRand = Random.Range(0.0f, 1.0f);
        startTimeForPursuingTarget = Time.time;
        if (shootProbRand < shootAttackProbability)
        {
            currentAttackStrategy = AIAttackStrategy.JustShoot;
            movementTarget = target.transform.position;
            motor.movementDirection = Vector3.zero;
        }
        else
        {
            currentAttackStrategy = AIAttackStrategy.StrafeAndShoot;

            movementTarget = target.transform.position;

            for (int i = 0; i < 6; ++i)
            {
                // The direction is random in the horizontal plane; if both components came out
                // zero it would normalize to zero, leaving the target at the soldier's feet, and
                // DoAttack would then re-pick on its next frame.
                Vector3 dir = new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f));
                float strafeDist = Random.Range(strafeMinTargetDist, strafeMaxTargetDist);

                // A direction of (0.5, 0, -0.5) normalizes to about (0.707, 0, -0.707), and with a
                // strafe distance of 3 the offset is about (2.12, 0, -2.12).
                movementTarget = target.transform.position + strafeDist * dir.normalized;

                // With battleOn true, every friend counts, not just those that have recently shot.
                if (!CrossingFriendLineOfFire(movementTarget, true))
                    break;
            }
        }
    }

    /// <summary>
    /// Switches to CoverFire with one random point, or stands still, and with no friendly
    /// line-of-fire test; DoAttack then aims at the selected enemy if there is one, otherwise at
    /// notifiedThreatPos.
    /// </summary>
    void StartCoverFire()
    {
        currentState = AIState.Attacking;
        currentAttackStrategy = AIAttackStrategy.CoverFire;
        float shootProbRand = Random.Range(0.0f, 1.0f);
        startTimeForPursuingTarget = Time.time;

        if (shootProbRand < shootAttackProbability)
        {
            movementTarget = target.transform.position;
            motor.movementDirection = Vector3.zero;
        }
        else
        {
            Vector3 dir = new Vector3(Random.Range(-1.0f, 1.0f), 0.0f, Random.Range(-1.0f, 1.0f));
            float strafeDist = Random.Range(strafeMinTargetDist, strafeMaxTargetDist);

            movementTarget = target.transform.position + strafeDist * dir.normalized;
        }
    }

    /// <summary>
    /// GetClosest also purges expired points for the team. Both path endpoints are flattened to y
    /// 0, and on success corner index 0 makes SelectMovementTarget follow the path corner by
    /// corner. On failure, or with no points, the index keeps its previous value.
    /// </summary>
    void EnterPathToClosestPointOfInterest()
    {
        var targetPos = Target.transform.position;
        var pointOfInterest = PointsOfInterest.GetClosest(targetSoldier.army.team, targetPos);

        if (pointOfInterest != null)
        {
            Vector3 startPos = Target.transform.position;
            Vector3 endPos = pointOfInterest.position;
            startPos.y = 0.0f;
            endPos.y = 0.0f;

            if (pointOfInterest != null)
            {
                currentPath.ClearCorners();

                // An area mask of -1 allows every NavMesh area.
                var pathSuccess = NavMesh.CalculatePath(startPos, endPos, -1, currentPath);

                if (pathSuccess)
                {
                    navPathTargetCornerIndex = 0;
                }
            }
        }
    }

    /// <summary>
    /// If the followed friend is following someone else, switches to that soldier, one step only;
    /// if the friend follows this soldier, it stops following and returns false. The candidates are
    /// points 8 to 16 units ahead of the friend, offset 4 to 6 units toward this soldier's side, or
    /// within 4 units either side when this soldier is behind the friend. The first unobstructed
    /// ray wins. The run is accepted only if the move is longer than 1.5 units.
    /// </summary>
    bool SelectMovementTargetFollowingFriend()
    {
        Vector3 myPos = target.transform.position;
        Vector3 moveDir = new Vector3(0,0,0);

        SoldierAIController friendAIController = selectedFollowFriendObj.GetComponent<SoldierAIController>();
        if (friendAIController.selectedFollowFriendObj != null)
        {
            // If my best friend is not looking at me as a friend, skip to better friend!
            if (friendAIController.selectedFollowFriendObj != target)
            {
                selectedFollowFriendObj = friendAIController.selectedFollowFriendObj;
                selectedFollowFriendSoldier = friendAIController.selectedFollowFriendSoldier;
            }
            else
            {
                // Else, I'm only a close second; do nothing.
                selectedFollowFriendObj = null;
                selectedFollowFriendSoldier = null;
                return false;
            }
        }

        for (int i = 0; i < movementTargetRaycasts; ++i)
        {
            Vector3 towardsFriendRawDir = target.transform.position - selectedFollowFriendObj.transform.position;
            Vector3 towardsFriendDir = selectedFollowFriendObj.transform.InverseTransformDirection(towardsFriendRawDir);
            bool isTargetRight = true;

            // The soldier's side of the friend comes from the sign of x in the friend's local
            // frame.
            if (towardsFriendDir.x < 0.0f)
            {
                isTargetRight = false;
            }

            float xOffsetFromFriend;
            if (towardsFriendDir.z < 0.0f)
            {
                xOffsetFromFriend = Random.Range(-4.0f, 4.0f);
            }
            else if (isTargetRight)
            {
                xOffsetFromFriend = Random.Range(4.0f, 6.0f);
            }
            else
            {
                xOffsetFromFriend = -Random.Range(4.0f, 6.0f);
            }

            Vector3 towardsDir = selectedFollowFriendObj.transform.TransformDirection(Vector3.forward);

            // With the friend at the origin facing +z and this soldier on the right, a forward
            // distance of 10 and an offset of 5 give a destination of (5, 0, 10).
            Vector3 targetDestination = selectedFollowFriendObj.transform.position + Random.Range(8.0f, 16.0f) * (towardsDir.normalized) + xOffsetFromFriend * selectedFollowFriendObj.transform.TransformDirection(Vector3.right);

            Vector3 desiredMoveDir = targetDestination - myPos;

            // Movement rays start 0.4 units below the soldier's position.
            Vector3 raycastOrigin = new Vector3(myPos.x, myPos.y - 0.4f, myPos.z);
            RaycastHit hit;

            Physics.Raycast(raycastOrigin, desiredMoveDir, out hit, agentObserveRadius);

            // With no hit within agentObserveRadius, the whole vector to the destination is taken
            // and the search stops.
            if (!hit.transform)
            {
                moveDir = desiredMoveDir;
                break;
            }
            else if (hit.distance > moveDir.magnitude)
            {
                // Keeps the farthest blocked candidate, stopping 80 to 90 percent of the way to
                // the hit; since moveDir starts at zero, the first hit is always taken, and a hit
                // at 10 units gives a move of 8 to 9.
                moveDir = desiredMoveDir.normalized * hit.distance * Random.Range(0.8f, 0.9f);
            }
        }

        if (moveDir.magnitude > 1.5f)
        {
            movementStartPos = myPos;
            beingStuckChecked = false;
            movementTarget = moveDir + myPos;
            currentState = AIState.Running;
            startTimeForPursuingTarget = Time.time;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Chooses where to run next, first from an active NavMesh path, then by following a friend,
    /// then from random forward directions, and as a last resort from random backward ones. Every
    /// branch sets Running and restarts the pursue timer.
    /// </summary>
    void SelectMovementTarget()
    {
        Vector3 myPos = target.transform.position;
        Vector3 moveDir = new Vector3(0,0,0);

        // Determine if a path is already taken.  If not, take it with a bit of probability.
        // This allows the AI to bypass "stuck" issues due to generating bad movement targets.
        // If some surface-badness is due to unverified movement targets.
        if (navPathTargetCornerIndex < 0 && selectedFollowFriendObj == null && Random.Range(0.0f, 1.0f) < pointOfInterestNavProbability)
        {
            EnterPathToClosestPointOfInterest();
        }

        if (navPathTargetCornerIndex >= 0)
        {
            movementStartPos = myPos;
            beingStuckChecked = false;
            // Takes one corner per call and advances the index. Each run ends on arrival or
            // timeout, and the next observation comes back here for the following corner.
            movementTarget = currentPath.corners[navPathTargetCornerIndex++];
            currentState = AIState.Running;
            startTimeForPursuingTarget = Time.time;

            // To indicate end of nav corners.
            if (navPathTargetCornerIndex >= currentPath.corners.Length)
            {
                // Setting -1 after the last corner hands later calls back to the other strategies.
                navPathTargetCornerIndex = -1;
            }
        }
        else
        {
            if (selectedFollowFriendObj != null)
            {
                // Is friend dead?
                if (!selectedFollowFriendSoldier.IsDead())
                {
                    // Following a friend is tried only while that friend is alive; otherwise, or
                    // if no move is found, the friend is dropped below.
                    bool foundPath = SelectMovementTargetFollowingFriend();
                    if (foundPath)
                        return;
                }

                // If friend is dead or wedged, just go back to random.
                selectedFollowFriendObj = null;
                selectedFollowFriendSoldier = null;
            }

            for (int i = 0; i < movementTargetRaycasts; ++i)
            {
                // The forward factor ranges from -0.1 to 1 and the sideways factor from -0.4 to
                // 0.4, so the candidate points mostly ahead. The vector is at most about 1.08
                // units long, and the line-of-fire test checks that nearby point, not the final
                // destination.
                Vector3 desiredMoveDir = Random.Range(-0.1f, 1.0f) * target.transform.TransformDirection(Vector3.forward) + Random.Range(-0.4f, 0.4f) * target.transform.TransformDirection(Vector3.right);
                Vector3 raycastOrigin = new Vector3(myPos.x, myPos.y - 0.4f, myPos.z);

                // With battleOn false, only friends who shot within the last 3 seconds matter; a
                // candidate that crosses one is skipped without a raycast.
                if (CrossingFriendLineOfFire(myPos + desiredMoveDir, false))
                    continue;

                RaycastHit hit;

                Physics.Raycast(raycastOrigin, desiredMoveDir, out hit, agentObserveRadius);

                // There is no break here, so a later clear candidate replaces an earlier one, and
                // a blocked candidate never beats a clear one because its hit distance is shorter
                // than the ray.
                if (!hit.transform)
                {
                    moveDir = desiredMoveDir.normalized * agentObserveRadius;
                }
                else if (hit.distance > moveDir.magnitude)
                {
                    moveDir = desiredMoveDir.normalized * hit.distance * Random.Range(0.8f, 0.9f);
                }
            }

            // If every candidate was skipped or blocked closer than about 0.6 units, moveDir stays
            // at or below 0.5 and the backward search runs.
            if (moveDir.magnitude > 0.5f)
            {
                movementStartPos = myPos;
                beingStuckChecked = false;
                movementTarget = moveDir + myPos;
                currentState = AIState.Running;
                startTimeForPursuingTarget = Time.time;
            }
            else
            {
                // Unable to find path!  Cut losses and move *behind* me instead!
                for (int i = 0; i < movementTargetRaycasts; ++i)
                {
                    // The forward factor ranges from -1 to 0, so candidates point behind or to the
                    // side, and no line-of-fire test is made.
                    Vector3 desiredMoveDir = Random.Range(-1.0f, 0.0f) * target.transform.TransformDirection(Vector3.forward) + Random.Range(-0.4f, 0.4f) * target.transform.TransformDirection(Vector3.right); // Try to go behind me first instead.
                    Vector3 raycastOrigin = new Vector3(myPos.x, myPos.y - 0.4f, myPos.z);

                    RaycastHit hit;

                    Physics.Raycast(raycastOrigin, desiredMoveDir, out hit, agentObserveRadius);

                    if (!hit.transform)
                    {
                        moveDir = desiredMoveDir.normalized * agentObserveRadius;
                    }
                    else if (hit.distance > moveDir.magnitude)
                    {
                        moveDir = desiredMoveDir.normalized * hit.distance * Random.Range(0.8f, 0.9f);
                    }
                }

                // The run is set up even if moveDir is still zero; the target is then the
                // soldier's own position, and DoRun's arrival check returns it to Observing on the
                // next frame.
                movementStartPos = myPos;
                beingStuckChecked = false;
                movementTarget = moveDir + myPos;
                currentState = AIState.Running;
                startTimeForPursuingTarget = Time.time;
            }
        }
    }
}
