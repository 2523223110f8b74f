/*
 * Area names set in the inspector are turned into StrategicArea references lazily, on the first
 * ShouldBeFired call, through Dir.map. ShouldBeFired checks same-day and re-fire limits, area
 * ownership, soldier caps and the fired days of other triggers, then rolls the daily probability.
 * Fire applies each configured effect to the two teams and the player and records the day, which
 * other triggers read through firedAtDay. Fire uses the resolved create and travel areas, so it
 * must follow a ShouldBeFired call. ShouldInformPlayer reads the unlocked weapons that Fire sets.
 */
using UnityEngine;
using System.Collections.Generic;




/// <summary>
/// Campaign trigger that checks its conditions daily and, when fired, applies its effects to the teams.
/// </summary>
public class FenvizoCampaignTrigger : MonoBehaviour {
    public string triggerName;
    /// <summary>
    /// Empty or null if condition is not in effect.
    /// </summary>
    public string[] conditionArdaleanOwnsAnyAreaNames;
    /// <summary>
    /// Empty or null if condition is not in effect.
    /// </summary>
    public string[] conditionChedirreanOwnsAnyAreaNames;
    /// <summary>
    /// Empty or null if condition is not in effect.
    /// </summary>
    public string[] conditionArdaleanOwnsAllAreasNames;
    /// <summary>
    /// Empty or null if condition is not in effect.
    /// </summary>
    public string[] conditionChedirreanOwnsAllAreasNames;
    
    /// <summary>
    /// Not necessary to set. It will be resolved from names.
    /// </summary>
    private StrategicArea[] conditionArdaleanOwnsAnyArea;
    /// <summary>
    /// Not necessary to set. It will be resolved from names.
    /// </summary>
    private StrategicArea[] conditionChedirreanOwnsAnyArea;
    /// <summary>
    /// Not necessary to set. It will be resolved from names.
    /// </summary>
    private StrategicArea[] conditionArdaleanOwnsAllAreas;
    /// <summary>
    /// Not necessary to set. It will be resolved from names.
    /// </summary>
    private StrategicArea[] conditionChedirreanOwnsAllAreas;
    /// <summary>
    /// Day on which the probability roll failed; ShouldBeFired returns false for the rest of that
    /// day, so the roll is made at most once per day.
    /// </summary>
    private int probabilityTestFailedDay = 0;

    /// <summary>
    /// The trigger's precondition triggers must have fired with this amount of time elapsed before this trigger
    /// gets to fire (if conditions are satisified).
    /// </summary>
    public List<FenvizoCampaignTrigger> preconditionTriggers;
    /// <summary>
    /// List of FenvizoCampaignTrigger s that must NOT fire, for this trigger to take action.
    /// </summary>
    public List<FenvizoCampaignTrigger> preconditionNotFiredTriggers;
    /// <summary>
    /// Minimum days since each precondition trigger fired; 0 lets this trigger fire on the same day
    /// as its precondition.
    /// </summary>
    public int triggerDelayAfterPreconditionsMet = 0;
    /// <summary>
    /// When positive, a precondition counts only if it fired at most this many days ago, and a
    /// not-fired trigger blocks only within that window; 0 or less means no window.
    /// </summary>
    public int triggerPreconditionsAcceptPeriod = 0;
    /// <summary>
    /// Days that must pass after firing before the trigger may fire again; 0 or less stops any
    /// re-fire once firedAtDay is positive.
    /// </summary>
    public int reFireDelayDays = 0;
    /// <summary>
    /// Negative disables the cap; otherwise the trigger waits until the team has at most this many
    /// soldiers.
    /// </summary>
    public int conditionArdaleanMaxSoldiers = -1;
    public int conditionChedirreanMaxSoldiers = -1;
    /// <summary>
    /// Chance per day, from 0 to 1, that the trigger fires once every other condition passes.
    /// </summary>
    public float fireDailyProbability = 1;
    /// <summary>
    /// Campaign day of the last Fire; -1 means never fired. Other triggers read it for their
    /// preconditions.
    /// </summary>
    public int firedAtDay = -1;


    /// <summary>
    /// Soldier and diamond ranges go to the int Random.Range, so the max is exclusive; a max of 0
    /// or less skips the effect.
    /// </summary>
    public int addArdaleanSoldiersMin;
    public int addArdaleanSoldiersMax;
    public int addChedirreanSoldiersMin;
    public int addChedirreanSoldiersMax;
    public int addArdaleanDiamondsMin;
    public int addArdaleanDiamondsMax;
    public int addChedirreanDiamondsMin;
    public int addChedirreanDiamondsMax;
    /// <summary>
    /// Gold ranges use the float Random.Range, where the max is inclusive.
    /// </summary>
    public float addArdaleanGoldMin;
    public float addArdaleanGoldMax;
    public float addChedirreanGoldMin;
    public float addChedirreanGoldMax;
    /// <summary>
    /// AddGold raises gold to at least this value; a non-zero value above the team's current gold
    /// makes Fire run AddGold even with no addition.
    /// </summary>
    public float setArdaleanGoldMin;
    public float setChedirreanGoldMin;
    public string ardaleanArmyCreateAreaName;
    public string chedirreanArmyCreateAreaName;
    /// <summary>
    /// Not necessary to set. It will be resolved from name.
    /// </summary>
    private StrategicArea ardaleanArmyCreateArea;
    /// <summary>
    /// Not necessary to set. It will be resolved from name.
    /// </summary>
    private StrategicArea chedirreanArmyCreateArea;
    public string ardaleanArmyTravelTargetAreaName;
    public string chedirreanArmyTravelTargetAreaName;
    /// <summary>
    /// Not necessary to set. It will be resolved from name.
    /// </summary>
    private StrategicArea ardaleanArmyTravelTargetArea;
    /// <summary>
    /// Not necessary to set. It will be resolved from name.
    /// </summary>
    private StrategicArea chedirreanArmyTravelTargetArea;
    public string focusCameraOnAreaName;
    public StrategicArea FocusCameraOnArea {
        get;private set;
    }
    public SubtitlesContainer triggerSubtitles;
    public GUITexture triggerInfoBackgroundPicture;
    /// <summary>
    /// Negative leaves the team's discount factor unchanged; 0 or more replaces it in Fire.
    /// </summary>
    public float setArdaleanGoldExpenseDiscountFactor = -1;
    public float setChedirreanGoldExpenseDiscountFactor = -1;
    /// <summary>
    /// When set, Fire gives the team the first weapon in GameManager.allWeapons order that it lacks
    /// and stores it in ardaleanUnlockedWeapon, which stays null if none was left.
    /// </summary>
    public bool ardaleanUnlockNextWeapon;

    [HideInInspector]
    public Weapon ardaleanUnlockedWeapon;
    public bool chedirreanUnlockNextWeapon;
    [HideInInspector]
    public Weapon chedirreanUnlockedWeapon;
    public PlayerMerit givePlayerMerit;

    /// <summary>
    /// When true, armies are created only if the team owns the create area at fire time.
    /// </summary>
    public bool checkArmyCreateAreaOwnership = true;
    private bool initialized = false;

    /// <summary>
    /// Runs once, from ShouldBeFired; the condition arrays, army areas and camera area stay null
    /// until it has run.
    /// </summary>
    private void Init() {
        ResolveAreas(conditionArdaleanOwnsAllAreasNames, ref conditionArdaleanOwnsAllAreas);
        ResolveAreas(conditionArdaleanOwnsAnyAreaNames, ref conditionArdaleanOwnsAnyArea);
        ResolveAreas(conditionChedirreanOwnsAllAreasNames, ref conditionChedirreanOwnsAllAreas);
        ResolveAreas(conditionChedirreanOwnsAnyAreaNames, ref conditionChedirreanOwnsAnyArea);
        ardaleanArmyCreateArea = ResolveArea(ardaleanArmyCreateAreaName);
        chedirreanArmyCreateArea = ResolveArea(chedirreanArmyCreateAreaName);
        ardaleanArmyTravelTargetArea = ResolveArea(ardaleanArmyTravelTargetAreaName);
        chedirreanArmyTravelTargetArea = ResolveArea(chedirreanArmyTravelTargetAreaName);
        FocusCameraOnArea = ResolveArea(focusCameraOnAreaName);
        initialized = true;
    }

    /// <summary>
    /// Leaves areas untouched when names is null or empty, so the array stays null and the
    /// ownership checks treat the condition as off; an unresolved name leaves a null entry.
    /// </summary>
    private void ResolveAreas(string[] names, ref StrategicArea[] areas) {
        if (names == null || names.Length == 0) return;
        areas = new StrategicArea[names.Length];
        for (int i = 0;i < names.Length;i++) areas[i] = ResolveArea(names[i]);
    }

    /// <summary>
    /// An empty name means no area; an unknown name is logged as an error and yields null.
    /// </summary>
    private StrategicArea ResolveArea(string areaName) {
        if (string.IsNullOrEmpty(areaName)) return null;
        StrategicArea area = Dir.map.GetArea(areaName);
        if(area == null)
            Debug.LogError("FenvizoCampaignTrigger::ResolveArea - area name " + areaName + " in trigger " + gameObject.name + " did not resolve.");
        return area;
    }

    /// <summary>
    /// A null or empty list counts as satisfied, so an unused condition never blocks firing.
    /// </summary>
    private bool OwnsAllAreas(FenvizoTeam team, StrategicArea[] areas) {
        if (areas == null || areas.Length == 0) return true;
        foreach (StrategicArea area in areas)
            if (Dir.map.GetAreaOwner(area) != team) return false;
        return true;
    }

    /// <summary>
    /// A null or empty list returns true here too, so the condition is treated as absent rather
    /// than as failed.
    /// </summary>
    private bool OwnsAnyArea(FenvizoTeam team, StrategicArea[] areas) {
        if (areas == null || areas.Length == 0) return true;
        foreach (StrategicArea area in areas)
            if (Dir.map.GetAreaOwner(area) == team) return true;
        return false;
    }

    /// <summary>
    /// Tests whether the trigger can be fired. Note: There is a daily probability test.
    /// </summary>
    public bool ShouldBeFired() {
        if (!initialized) Init();
        CampaignManager cm = ElriNex.Singleton<CampaignManager>.Instance;
        GameManager gm = ElriNex.Singleton<GameManager>.Instance;
        // Rejects a second fire on the same day and any recheck after a failed probability roll
        // that day.
        if (firedAtDay == cm.dayNumber || probabilityTestFailedDay == cm.dayNumber) return false;
        // A positive firedAtDay means the trigger fired before; e.g. fired on day 10 with
        // reFireDelayDays 5, it may fire again from day 15.
        if (firedAtDay > 0) {
            if (reFireDelayDays <= 0 || cm.dayNumber - firedAtDay < reFireDelayDays) {
                return false;
            }
        }
        if (!OwnsAllAreas(gm.teamArdalean, conditionArdaleanOwnsAllAreas)) return false;
        if (!OwnsAnyArea(gm.teamArdalean, conditionArdaleanOwnsAnyArea)) return false;
        if (!OwnsAllAreas(gm.teamChedirrean, conditionChedirreanOwnsAllAreas)) return false;
        if (!OwnsAnyArea(gm.teamChedirrean, conditionChedirreanOwnsAnyArea)) return false;

        // A count above the cap blocks firing; e.g. cap 50 with 51 soldiers fails, with 50 passes.
        if (conditionArdaleanMaxSoldiers >= 0 && gm.teamArdalean.GetSoldierCount() > conditionArdaleanMaxSoldiers) return false;
        if (conditionChedirreanMaxSoldiers >= 0 && gm.teamChedirrean.GetSoldierCount() > conditionChedirreanMaxSoldiers) return false;

        // Each precondition must have fired at least triggerDelayAfterPreconditionsMet days ago
        // and, with an accept period, at most that many days ago; e.g. delay 2, period 5, fired on
        // day 10: passes on days 12 through 15.
        for (int i = 0;i < preconditionTriggers.Count;i++) {
            FenvizoCampaignTrigger trigger = preconditionTriggers[i];
            if (trigger.firedAtDay < 0 || cm.dayNumber - trigger.firedAtDay < triggerDelayAfterPreconditionsMet
                || (triggerPreconditionsAcceptPeriod > 0 && cm.dayNumber - trigger.firedAtDay > triggerPreconditionsAcceptPeriod))
                return false;
        }

        // Any listed trigger that fired blocks this one, but only within the accept period when
        // one is set.
        for (int i = 0;i < preconditionNotFiredTriggers.Count;i++) {
            FenvizoCampaignTrigger trigger = preconditionNotFiredTriggers[i];
            if (trigger.firedAtDay > 0 && (triggerPreconditionsAcceptPeriod <= 0 || cm.dayNumber - trigger.firedAtDay <= triggerPreconditionsAcceptPeriod))
                return false;
        }


        // The roll comes after every deterministic check, so it is spent only when they all hold;
        // e.g. probability 0.25 fails whenever the roll exceeds 0.25.
        float rnd = Random.Range(0, 1f);
        if (rnd > fireDailyProbability) {
            probabilityTestFailedDay = cm.dayNumber;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Executes the trigger.
    /// </summary>
    public void Fire() {
        // Area fields used below were resolved by Init inside ShouldBeFired.
        GameManager gm = ElriNex.Singleton<GameManager>.Instance;
        if (addArdaleanSoldiersMax > 0)
            AddArmies(gm.teamArdalean, addArdaleanSoldiersMin, addArdaleanSoldiersMax, ardaleanArmyCreateArea, ardaleanArmyTravelTargetArea);

        if (addChedirreanSoldiersMax > 0)
            AddArmies(gm.teamChedirrean, addChedirreanSoldiersMin, addChedirreanSoldiersMax, chedirreanArmyCreateArea, chedirreanArmyTravelTargetArea);

        if (addArdaleanDiamondsMax > 0)
            AddDiamonds(gm.teamArdalean, addArdaleanDiamondsMin, addArdaleanDiamondsMax);

        if (addChedirreanDiamondsMax > 0)
            AddDiamonds(gm.teamChedirrean, addChedirreanDiamondsMin, addChedirreanDiamondsMax);

        // Runs when there is an addition or when the floor is above current gold; e.g. floor 100,
        // gold 40, no addition: Random.Range(0, 0) adds 0, then gold is set to 100.
        if (addArdaleanGoldMax > 0 || (setArdaleanGoldMin != 0 && setArdaleanGoldMin > gm.teamArdalean.gold))
            AddGold(gm.teamArdalean, addArdaleanGoldMin, addArdaleanGoldMax, setArdaleanGoldMin);

        if (addChedirreanGoldMax > 0 || (setChedirreanGoldMin != 0 && setChedirreanGoldMin > gm.teamChedirrean.gold))
            AddGold(gm.teamChedirrean, addChedirreanGoldMin, addChedirreanGoldMax, setChedirreanGoldMin);

        if (givePlayerMerit != null)
            Dir.Player.AddMerit(givePlayerMerit.meritId);

        // The weapon is cleared first, so a fire that finds nothing new leaves it null and
        // ShouldInformPlayer ignores it.
        if (ardaleanUnlockNextWeapon) {
            ardaleanUnlockedWeapon = null;
            foreach (Weapon wpn in gm.allWeapons) {
                if (!gm.teamArdalean.weapons.Contains(wpn)) {
                    gm.teamArdalean.weapons.Add(wpn);
                    ardaleanUnlockedWeapon = wpn;
                    break;
                }
            }
        }

        if (chedirreanUnlockNextWeapon) {
            chedirreanUnlockedWeapon = null;
            foreach (Weapon wpn in gm.allWeapons) {
                if (!gm.teamChedirrean.weapons.Contains(wpn)) {
                    gm.teamChedirrean.weapons.Add(wpn);
                    chedirreanUnlockedWeapon = wpn;
                    break;
                }
            }
        }

        if (setArdaleanGoldExpenseDiscountFactor >= 0)
            gm.teamArdalean.goldExpenseDiscountFactor = setArdaleanGoldExpenseDiscountFactor;
        if (setChedirreanGoldExpenseDiscountFactor >= 0)
            gm.teamChedirrean.goldExpenseDiscountFactor = setChedirreanGoldExpenseDiscountFactor;

        // Recorded last, so re-fire checks and other triggers' preconditions see this day.
        firedAtDay = ElriNex.Singleton<CampaignManager>.Instance.dayNumber;
    }

    /// <summary>
    /// True when there is something to show the player; the unlocked weapons are set only by Fire,
    /// so call this after Fire.
    /// </summary>
    public bool ShouldInformPlayer() {
        return triggerSubtitles != null || triggerInfoBackgroundPicture != null || givePlayerMerit != null || ardaleanUnlockedWeapon != null || chedirreanUnlockedWeapon != null;
    }

    /// <summary>
    /// Adds a value from the inclusive range, then clamps up to minGold; a negative minimum add can
    /// lower gold, but not below minGold.
    /// </summary>
    private void AddGold(FenvizoTeam team, float minAdd, float maxAdd, float minGold) {
        team.gold += Random.Range(minAdd, maxAdd);
        if (team.gold < minGold) team.gold = minGold;
    }

    private void AddDiamonds(FenvizoTeam team, int minAdd, int maxAdd) {
        // Diamonds belong to the player, so only the player's team receives them.
        if (team != Dir.cm.playersTeam) return;
        Dir.Player.Diamonds += Random.Range(minAdd, maxAdd);
    }

    /// <summary>
    /// Without a configured create area, picks a random provider area of the team; logs an error
    /// and adds nothing when there is none.
    /// </summary>
    private void AddArmies(FenvizoTeam team, int minAdd, int maxAdd, StrategicArea createAtArea, StrategicArea travelTargetArea) {
        if (createAtArea == null) {
            List<StrategicArea> providers = team.GetProviderAreas(null);
            if (providers.Count == 0) {
                Debug.LogError("FenvizoCampaignTrigger::ExecuteTrigger - " + name + " cannot add soldiers for " + team.teamName + " as there are no provider areas");
            }
            else createAtArea = providers[Random.Range(0, providers.Count)];
        }

        if (createAtArea) {
            // Returns without creating armies when the ownership check is on and the team does not
            // own the area.
            if (checkArmyCreateAreaOwnership && Dir.map.GetAreaOwner(createAtArea) != team) return;
            int count = Random.Range(minAdd, maxAdd);
            // Splits the count into armies of at most maxSoldiers each; e.g. 250 soldiers with
            // maxSoldiers 100 gives armies of 100, 100 and 50, each entering the create area and
            // heading to the travel target if one is set.
            while (count > 0) {
                FenvizoArmy army = team.CreateArmy(0);
                int armySize = Mathf.Min(count, army.maxSoldiers);
                army.AddSoldiers(armySize, null);
                army.EnterArea(createAtArea.name);
                count -= armySize;
                if (travelTargetArea) army.SetTargetLocation(travelTargetArea.name);
            }
        }
    }

    /// <summary>
    /// The added trigger is checked under the same timing rules as the inspector list.
    /// </summary>
    public void AddPreCondition(FenvizoCampaignTrigger precondition) {
        preconditionTriggers.Add(precondition);
    }

}
