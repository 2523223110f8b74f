/*
 * Keeps one team's armies, each keyed to a reserve number, together with its gold, weapon lists
 * and battle statistics. CreateArmy builds armies from the prefab and numbers them, and the two
 * InitSelfAs methods use it to replace the current armies with a fixed starting roster and claim
 * areas through Dir.map. Each day DayEndUpdates first books income minus salary spending, then
 * runs each army's day-end tasks. Statistic totals add up the live armies plus running sums banked
 * by DestroyArmy, so destroyed armies still count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FenvizoTeam : MonoBehaviour {
	// In the inspector, assign a template Army prefab
	// that will be used to instantiate this team's Armies.
	public FenvizoArmy armyPrefab;
	public List<Weapon> weapons;
	public List<Weapon> initialWeapons;

	public int diamondKillScore;

	public float initGold;
	/// <summary>
	/// Both InitSelfAs methods overwrite this with initGold, so this default only holds until one
	/// of them runs.
	/// </summary>
	public float gold = 1000f;
	// negative if costs should increase
	public float goldExpenseDiscountFactor = 0f;

	/// <summary>
	/// Maps each army to its reserve number. Numbers start at 1, and CreateArmy treats 0 as a
	/// request for the lowest free number.
	/// </summary>
	public Dictionary<FenvizoArmy, int> armies = new Dictionary<FenvizoArmy, int>();
	public string teamName;
	public Color ownershipColor;
	
	/// <summary>
	/// Null means no army of this team is fighting, which the ArmyInBattle property calls the peace
	/// state.
	/// </summary>
	private FenvizoArmy armyInBattle;
	/// <summary>
	/// These totals are added to by DestroyArmy before an army is removed, so the BattlesWon-style
	/// sums never lose its record.
	/// </summary>
	private int battlesWonDestroyedArmies;
	private int battlesLostDestroyedArmies;
	private int battlesTotalDestroyedArmies;
	private int killsTotalDestroyedArmies;
	private int casualtiesTotalDestroyedArmies;
	private int ardaleanMinStartSoldiers = 20;
	private int ardaleanMaxStartSoldiers = 20;
	private int chedirreanEasyMinStartSoldiers = 3;
	private int chedirreanEasyMaxStartSoldiers = 10;
	private int chedirreanHardMinStartSoldiers = 1;
	private int chedirreanHardMaxStartSoldiers = 2;
	
	/// <summary>
	/// Returns at the first army that has non-persistent commands, and gives false for a team with
	/// no armies.
	/// </summary>
	public bool ArmiesHaveCommands(){
		foreach(FenvizoArmy army in armies.Keys){
			if(army.HasNonPersistentCommands()){
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Counts upward from 1 and returns the first number no army holds. For example, with numbers
	/// {1, 2, 4} it returns 3. The loop always ends because only finitely many numbers are taken.
	/// </summary>
	private int GetLowestFreeArmyNumber(){
		if(armies.Count == 0){
			return 1;
		}
		int retNumber = 1;
		while(true){
			bool taken = false;
			foreach(FenvizoArmy army in armies.Keys){
				if(armies[army] == retNumber){
					taken = true;
				}
			}
			if(!taken){
				return retNumber;
			}
			retNumber++;
		}
	}
	
	public void LoadInitialWeapons(){
		foreach(Weapon weapon in initialWeapons){
			if(!weapons.Contains(weapon)){
				weapons.Add(weapon);
			}
		}
	}
	
	public void FirstDeliverWeapons(Weapon weapon){
		foreach(FenvizoArmy army in armies.Keys){
			army.FirstDeliverWeapons(weapon);
		}
	}
	
	// retrieves the army with the lowest non-zero reservenumber
	// if prevArmy is given, 
	// retrieves the army with the next higher number greater than prevArmy's reservenumber
	public FenvizoArmy GetNextArmy(FenvizoArmy prevArmy = null, bool nonAssignedTimecheck = false){
		// prevArmy must belong to this team, otherwise there is no reserve number to continue
		// from.
		if(prevArmy != null && !armies.ContainsKey(prevArmy)){
			Debug.LogError("FenvizoArmy::GetNextArmy - armies did not contain given army! Returning null.");
			return null;
		}
		
		// With no prevArmy the minimum is 0, so the search starts at the lowest positive reserve
		// number.
		int minimum = 0;
		if(prevArmy != null){
			minimum = armies[prevArmy];
		}
		
		int nextNumber = 0;
		FenvizoArmy retArmy = null;
		FenvizoArmy retArmyNoWaste = null;
		foreach(FenvizoArmy army in armies.Keys){
			if(armies[army] > minimum){
				if(nextNumber == 0 || armies[army] < nextNumber){
					// Armies in an area named "QuickMatch" are skipped. For example, with numbers
					// 1, 2 and 3 and prevArmy at 1, this returns 2, or 3 if army 2 is in
					// QuickMatch.
					if(army.GetCurrentArea() == null || army.GetCurrentArea().name != "QuickMatch"){
						nextNumber = armies[army];
						retArmy = army;
					}
				}
				// When nonAssignedTimecheck is set, this also tracks the lowest-numbered army
				// above the minimum that still has unassigned day time. That army wins over
				// retArmy, which is only the fallback.
				if(nonAssignedTimecheck && army.NonAssignedDayTime() > 0f && (retArmyNoWaste == null || armies[army] < armies[retArmyNoWaste]) &&
						(army.GetCurrentArea() == null || army.GetCurrentArea().name != "QuickMatch")){
					retArmyNoWaste = army;
				}
			}
		}
		if(nonAssignedTimecheck && retArmyNoWaste != null){
			return retArmyNoWaste;
		}
		return retArmy;
	}
	
	// army may be null, it then represents the peace state
	public FenvizoArmy ArmyInBattle {
		get {
			return armyInBattle;
		}
		set {
			armyInBattle = value;
		}
	}
	
	// param reserveNumber may be 0
	// in which case it gets the lowest free
	public FenvizoArmy CreateArmy(int reserveNumber = 0){
		// The team and reserve number are set before EnableStrategicPresentation runs. The object
		// name joins teamName, "Army" and the final number.
		FenvizoArmy army = Instantiate(armyPrefab);
		army.RegisterCallbacks();
		army.team = this;
		if(reserveNumber == 0){
			reserveNumber = GetLowestFreeArmyNumber();
			armies[army] = reserveNumber;
		}else{
			armies[army] = reserveNumber;
		}
		army.EnableStrategicPresentation();
		army.gameObject.name = teamName + "Army" + reserveNumber;
		return army;
	}
	
	public void InitSelfAsArdalean(){
		gold = initGold;
		goldExpenseDiscountFactor = 0f;
		
		// Clearing first lets the new armies take numbers from 1 upward, while the old armies'
		// statistics stay banked.
		DestroyArmies();
		
		for(int i = 0; i < 3; i++){
			FenvizoArmy army = CreateArmy();
			if(i == 0){
				army.AddSoldiers(25);
				army.EnterArea("Delm");
				army.SetTargetLocation("Drad");
			}else if(i == 1){
				army.AddSoldiers(15);
				army.EnterArea("Delm");
				army.SetTargetLocation("Estal");
			}else if(i == 2){
				army.AddSoldiers(40);
				army.EnterArea("Ardalean Mainland");
				army.SetTargetLocation("Delm");
			}
		}
		
		Dir.map.ObtainOwnership(Dir.map.GetArea("Ardalean Mainland"), this);
	}
	
	public void InitSelfAsChedirrean(){
		gold = initGold;
		// A factor of -0.3 makes GetDailyGoldSpend multiply salaries by 1.3, so costs rise by
		// thirty percent.
		goldExpenseDiscountFactor = -0.3f;
		
		DestroyArmies();
		
		for(int i = 0; i < 10; i++){
			FenvizoArmy army = CreateArmy();
			// Each starting army gets uncontrollableForAITillDay set to 10.
			army.uncontrollableForAITillDay = 10;
			if(i == 0){
				army.AddSoldiers(10);
				army.EnterArea("Drad");
			}else if(i == 1){
				army.AddSoldiers(2);
				army.EnterArea("Estal");
			}else if(i == 2){
				army.AddSoldiers(10);
				army.EnterArea("Echtiadel");
			}else if(i == 3){
				army.AddSoldiers(20);
				army.EnterArea("Quenysia");
			}else if(i == 4){
				army.AddSoldiers(3);
				army.EnterArea("Ildas");
			}else if(i == 5){
				army.AddSoldiers(11);
				army.EnterArea("Anghatia");
			}else if(i == 6){
				army.AddSoldiers(5);
				army.EnterArea("Sulon");
			}else if(i == 7){
				army.AddSoldiers(20);
				army.EnterArea("Eneent'o");
			}else if(i == 8){
				army.AddSoldiers(20);
				army.EnterArea("Sul'ranu");
			}else if(i == 9){
				army.AddSoldiers(5);
				army.EnterArea("Chedirrean Mainland");
			}
		}
		
		Dir.map.ObtainOwnership(Dir.map.GetArea("Chedirrean Mainland"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Chedirrean Mainland 2"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Achleras"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Augh'bur"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Eneent'o"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Enghard"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Worhin"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Nalir"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Sul'ranu"), this);
		Dir.map.ObtainOwnership(Dir.map.GetArea("Vorckin"), this);
	}
	
	public void DestroyArmies(){
		// Iterates over a copy because DestroyArmy removes keys from armies. Changing a dictionary
		// while enumerating it throws InvalidOperationException.
		Dictionary<FenvizoArmy, int> cloneForRemoval =
			new Dictionary<FenvizoArmy, int>(armies);
		foreach(FenvizoArmy army in cloneForRemoval.Keys){
			DestroyArmy(army);
		}
	}
	
	/// <summary>
	/// Each of these sums adds the live armies' counters to the matching banked total.
	/// </summary>
	public int BattlesWon(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.battlesWon;
		}
		return retVal + battlesWonDestroyedArmies;
	}
	public int BattlesLost(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.battlesLost;
		}
		return retVal + battlesLostDestroyedArmies;
	}
	public int BattlesTotal(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.battlesTotal;
		}
		return retVal + battlesTotalDestroyedArmies;
	}
	public int KillsTotal(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.killsTotal;
		}
		return retVal + killsTotalDestroyedArmies;
	}
	public int CasualtiesTotal(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.casualtiesTotal;
		}
		return retVal + casualtiesTotalDestroyedArmies;
	}
	
	public void DestroyArmy(FenvizoArmy army){
		// Stats are banked before removal. Unity's Destroy runs at the end of the frame, but the
		// dictionary entry goes at once.
		if(armies.ContainsKey(army)){
			battlesWonDestroyedArmies += army.battlesWon;
			battlesLostDestroyedArmies += army.battlesLost;
			battlesTotalDestroyedArmies += army.battlesTotal;
			killsTotalDestroyedArmies += army.killsTotal;
			casualtiesTotalDestroyedArmies += army.casualtiesTotal;
			Destroy(army.gameObject);
			armies.Remove(army);
		}else{
			Debug.LogWarning("FenvizoTeam::DestroyArmy - armies did not contain " +
					army.gameObject.name + ", not destroying!");
		}
	}
	
	public void SuppressBattleMode(){
		// A destroyed Unity object also tests false here, so a removed army is skipped.
		if(armyInBattle){
			armyInBattle.SoldiersActive = false;
		}
	}
	
	public void EnableBattleMode(){
		if(armyInBattle){
			armyInBattle.EnableBattleMode();
		}else{
			Debug.LogError("FenvizoTeam:EnableBattleMode - Tried to enable battle while " +
					 teamName + " has no army in battle!");
		}
	}

	public void DisableStrategicObjects(){
		foreach(FenvizoArmy army in armies.Keys){
			army.DisableStrategicPresentation();
		}
	}
	
	public void DayEndUpdates(){
		// Gold is settled before the armies run their day-end tasks.
		DailyCapitalManagement();
		
		foreach(FenvizoArmy army in armies.Keys){
			army.UpdateConnectionsToProviderAreas();
			army.DayEndUpdateTasks();
		}
	}

	public void PerformAssignedTasks(){
		foreach(FenvizoArmy army in armies.Keys){
			army.PerformAssignedTasks();
		}
	}
	
	public void DailyCapitalManagement(){
		gold += GetDailyGoldIncome();
		gold -= GetDailyGoldSpend();
	}
	
	public float GetDailyGoldSpend(){
		float retVal = 0f;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.GetTotalGoldSalary();
		}
		// For example, salaries totalling 100 cost 100 at factor 0, 130 at factor -0.3 and 80 at
		// factor 0.2.
		return retVal * (1-goldExpenseDiscountFactor);
	}
	
	public bool TasksCompleted(){
		foreach(FenvizoArmy army in armies.Keys){
			if(!army.TasksCompleted()){
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Callers may pass their own ownership map. Without one, Dir.map.owners is used, and only
	/// areas owned by this team add their gold yield.
	/// </summary>
	public float GetDailyGoldIncome(Dictionary<StrategicArea, FenvizoTeam> areaOwnership = null){
		float retVal = 0f;
		if(areaOwnership == null){
			areaOwnership = Dir.map.owners;
		}
		
		foreach(StrategicArea area in areaOwnership.Keys){
			if(areaOwnership[area] == this){
				retVal += area.GetGoldYield();
			}
		}
		return retVal;
	}
	
	public List<StrategicArea> GetProviderAreas(Dictionary<StrategicArea, FenvizoTeam> areaOwnership = null){
		if(areaOwnership == null){
			areaOwnership = Dir.map.owners;
		}
		
		List<StrategicArea> retList = new List<StrategicArea>();
		foreach(StrategicArea area in areaOwnership.Keys){
			// A provider area is one this team owns that yields more than zero soldiers.
			if(areaOwnership[area] == this && area.GetSoldierYield() > 0){
				retList.Add(area);
			}
		}
		return retList;
	}
	
	public int GetSoldierCount(){
		int retVal = 0;
		foreach(FenvizoArmy army in armies.Keys){
			retVal += army.SoldierCount;
		}
		return retVal;
	}
}
