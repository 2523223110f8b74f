/*
 * Runs a repeating quick-match loop between the player's Ardalean army and a generated Chedirrean
 * army. Init builds both armies from counts stored on Dir.Player or from random counts. Hiring
 * with gold, diamonds or a finished video adds trained soldiers to the player's army, and
 * SkipMatch pays gold to replace the enemy. ProcessBattleEndSituation updates the army stats and
 * pays the reward on a player win. It then replaces the enemy army, and the player's army too
 * unless it won, stores both counts on the player and restarts the match.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using ElriNex;
using UnityEngine;
using Random = UnityEngine.Random;

public class QuickMatchManager : MonoBehaviour {
    private int _hireSizeGold = 10;
    /// <summary>
    /// The hire size is capped by the free slots: with a maximum of 50 and 45 present it is 5. At
    /// exactly full the cap is 0 and the full 10 is returned, which the hire check then rejects.
    /// </summary>
    public int hireSizeGold { get { int toMax = Mathf.Min(_hireSizeGold, ArdaleanArmy.maxSoldiers - ArdaleanArmy.SoldierCount); return toMax != 0 ? toMax : _hireSizeGold; } }

    private int _soldierHireCostGoldPerSoldier = 100;
    /// <summary>
    /// The cost follows the capped size, so hiring 5 soldiers costs 500 gold.
    /// </summary>
    public int soldierHireCostGold { get { return _soldierHireCostGoldPerSoldier * hireSizeGold; } }

    private int _hireSizeDiamonds = 10;
    public int hireSizeDiamonds { get { int toMax = Mathf.Min(_hireSizeDiamonds, ArdaleanArmy.maxSoldiers - ArdaleanArmy.SoldierCount); return toMax != 0 ? toMax : _hireSizeDiamonds; } }

    public int _soldierHireCostDiamondsPerSoldier = 1;
    public int soldierHireCostDiamonds { get { return _soldierHireCostDiamondsPerSoldier * hireSizeDiamonds; } }

    public int adFreeSoldiers = 7;
    public float skipSoldierBaseCost = 20f;
    public int baseGoldReward = 120;
    public float maxTrainingLevel = 10f;
    public float minRewardLuckFactor = 0.8f;
    public float maxRewardLuckFactor = 1.2f;
    public bool testFullWeapons = true;

    public List<Weapon> CurrentEnemyWeapons { get; private set; }

    public bool AdShown { get; set; }
    // army parameters
    public FenvizoArmy ArdaleanArmy { get; set; }
    public FenvizoArmy ChedirreanArmy { get; set; }
    public int AdSoldiers { get { return Mathf.Min(adFreeSoldiers, ArdaleanArmy.maxSoldiers - ArdaleanArmy.SoldierCount); } }
    public float RewardLuckFactor { get; set; }

    public void Init() {
        if (ArdaleanArmy == null) {
            int soldiers = 0;
            // A stored count that cannot be read falls back to 1 soldier (100 for enemies). A
            // missing count picks 10 to 19, since the integer upper bound of Random.Range is
            // exclusive.
            if (Dir.Player.QMSoldiers != null) {
                soldiers = 1;
                try { soldiers = Dir.Player.QMSoldiers.ReadValue(); }
                catch (RenletecException) {
                }
            }
            else {
                soldiers = Random.Range(10, 20);
            }
            ArdaleanArmy = CreateArmy(Dir.gm.teamArdalean, soldiers);
        }
        if (ChedirreanArmy == null) {
            int soldiers = 0;
            if (Dir.Player.QMEnemies != null) {
                soldiers = 100;
                try { soldiers = Dir.Player.QMEnemies.ReadValue(); }
                catch (RenletecException) {
                }
            }
            else {
                soldiers = Random.Range(10, 20);
            }
            ChedirreanArmy = CreateArmy(Dir.gm.teamChedirrean, soldiers);
            // The luck factor and AdShown reset only when a new enemy army is created.
            RewardLuckFactor = Random.Range(minRewardLuckFactor, maxRewardLuckFactor);
            AdShown = false;
        }
    }

    private FenvizoArmy CreateArmy(FenvizoTeam team, int soldiers) {
        FenvizoArmy army = team.CreateArmy(1000);
        // make world to know 
        army.EnterArea("QuickMatch");
        // add soldiers
        if (team == Dir.cm.playersTeam) army.AddSoldiers(soldiers, Dir.cm.playersTeam.weapons);
        else {
            CurrentEnemyWeapons = GetEnemyWeapons(Dir.Player.QMNumber);
            army.AddSoldiers(soldiers, CurrentEnemyWeapons);
        }
        TrainArmy(army);

        return army;
    }

    public List<Weapon> GetEnemyWeapons(int matchNumber){
		List<Weapon> enemyWeapons = new List<Weapon>();
		for(int i = 0; i < Dir.gm.allWeapons.Count; ++i)
		{
			// Weapon i unlocks when (5 + i) * i reaches at most matchNumber, giving thresholds of
			// 0, 6, 14, 24 and so on. Match 14 therefore gets the first three weapons, and the
			// loop stops at the first threshold not reached.
			if((5 + i) * i <= matchNumber)
				enemyWeapons.Add(Dir.gm.allWeapons[i]);
			else
				break;
		}
		return enemyWeapons;
	}

    public void SkipMatch() {
        // The skip cost is the player's soldiers times 20 by default, so 12 soldiers cost 240
        // gold.
        if (Dir.cm.playersTeam.gold < GetSkipCost()) return;
        
        GameAnalytics.NewDesignEvent("QuickMatch:SkipMatch", Dir.gm.TeamChedirrean.GetSoldierCount() - Dir.gm.TeamArdalean.GetSoldierCount());
        Dir.cm.playersTeam.gold -= GetSkipCost();
        Dir.gm.TeamChedirrean.DestroyArmy(ChedirreanArmy);
        ChedirreanArmy = CreateArmy(Dir.gm.teamChedirrean, Random.Range(10, 100));
        RewardLuckFactor = Random.Range(minRewardLuckFactor, maxRewardLuckFactor);
        AdShown = false;
    }
    
    public void DoGoldHire() {
        if (Dir.cm.playersTeam.gold < soldierHireCostGold ||
            ArdaleanArmy.SoldierCount + hireSizeGold > ArdaleanArmy.maxSoldiers) return;
        Dir.cm.playersTeam.gold -= soldierHireCostGold;
        GameAnalytics.NewDesignEvent("QuickMatch:DoGoldHire", hireSizeGold);
        // The size is captured before adding because hireSizeGold depends on SoldierCount.
        // TrainArmy then starts at the first new soldier and trains only the hires.
        int hireSize = hireSizeGold;
        ArdaleanArmy.AddSoldiers(hireSizeGold, Dir.cm.playersTeam.weapons);
        TrainArmy(ArdaleanArmy, ArdaleanArmy.SoldierCount - hireSize);
    }

    public void DoDiamondsHire() {
        if (Dir.Player.Diamonds < soldierHireCostDiamonds ||
            ArdaleanArmy.SoldierCount + hireSizeDiamonds > ArdaleanArmy.maxSoldiers) return;
        Dir.Player.Diamonds -= soldierHireCostDiamonds;
        GameAnalytics.NewDesignEvent("QuickMatch:DoDiamondsHire", hireSizeDiamonds);
        int hireSize = hireSizeDiamonds;
        ArdaleanArmy.AddSoldiers(hireSizeDiamonds, Dir.cm.playersTeam.weapons);
        TrainArmy(ArdaleanArmy, ArdaleanArmy.SoldierCount - hireSize);
    }

    public void OnVideoFinished() {
        // The count is captured before adding, since AdSoldiers shrinks as the army grows.
        int adSoldiers = AdSoldiers;
        GameAnalytics.NewDesignEvent("QuickMatch:VideoAdHire", adSoldiers);
        ArdaleanArmy.AddSoldiers(adSoldiers, Dir.cm.playersTeam.weapons);
        TrainArmy(ArdaleanArmy, ArdaleanArmy.SoldierCount - adSoldiers);
    }

    public int GetGoldReward() {
        if (ChedirreanArmy == null) return 0;
        // For example, 20 enemies times 120 times a luck factor of 1.1 gives 2640 gold.
        return (int)(ChedirreanArmy.SoldierCount * baseGoldReward * RewardLuckFactor);
    }

    public int GetSkipCost() {
        return (int)(ArdaleanArmy.SoldierCount * skipSoldierBaseCost);
    }

    public void ProcessBattleEndSituation() {
        FenvizoTeam winner = Dir.gm.GetWinningTeam();
        string battleResult = "Tie";
        if (winner != null) {
            if (winner.teamName == Dir.cm.playersTeam.teamName) {
                battleResult = "Won";
            }
            else {
                battleResult = "Lost";
            }
        }
        GameAnalytics.NewDesignEvent("QuickMatch:Battle:" + battleResult, Dir.gm.gameStartCount);
        // stats
        ArdaleanArmy.battlesTotal++;
        ChedirreanArmy.battlesTotal++;
        // Each side's kills are the other side's casualties. This tally must run before the
        // cleanup and the destruction below.
        ArdaleanArmy.killsTotal += ChedirreanArmy.GetCurrentCasualties();
        ArdaleanArmy.casualtiesTotal += ArdaleanArmy.GetCurrentCasualties();
        ChedirreanArmy.killsTotal += ArdaleanArmy.GetCurrentCasualties();
        ChedirreanArmy.casualtiesTotal += ChedirreanArmy.GetCurrentCasualties();
        // reward
        int goldReward = 0;
        int diamondReward = 0;
        // update wuns/losses counter
        if (winner != null) {
            FenvizoArmy winnerArmy = winner.ArmyInBattle;
            FenvizoArmy loserArmy = winnerArmy == ArdaleanArmy ? ChedirreanArmy : ArdaleanArmy;
            winnerArmy.battlesWon++;
            loserArmy.battlesLost++;
            // A reward is paid only when the player's team wins; a tie pays nothing.
            if (winner == Dir.gm.teamArdalean) {
                // give reward
                goldReward = GetGoldReward();
                diamondReward = Dir.cm.GetDiamondRewardFromBattle(false);
                Dir.gm.teamArdalean.gold += goldReward;
                Dir.Player.Diamonds += diamondReward;
            }
        }
        // cleanup for old ardales army
        AfterBattleCleanUp(ArdaleanArmy);
        // setup enemy
        Destroy(ChedirreanArmy);
        ChedirreanArmy = CreateArmy(Dir.gm.teamChedirrean, Random.Range(10, 100));
        RewardLuckFactor = Random.Range(minRewardLuckFactor, maxRewardLuckFactor);
        AdShown = false;
        // if player won, use old army, else setup new army
        if (winner != Dir.gm.teamArdalean) {
            // After a loss or a tie, the player restarts with a fresh army of one soldier.
            ArdaleanArmy = CreateArmy(Dir.gm.teamArdalean, 1);
        }
        // Storing the counts lets Init rebuild the same army sizes later.
        Dir.Player.QMSoldiers = (AntiRenletecInt)ArdaleanArmy.SoldierCount;
        Dir.Player.QMEnemies = (AntiRenletecInt)ChedirreanArmy.SoldierCount;
        // restart game & resume
        Dir.gm.StartQuickMatch();
        QuickMatchMenuController quickMatchMenu = (QuickMatchMenuController)Dir.mm.quickMatchMenu;
        if (quickMatchMenu != null) {
            // The counters start from the totals before this battle's reward was added.
            quickMatchMenu.goldCounter.Init(Dir.gm.teamArdalean.gold - goldReward);
            quickMatchMenu.diamondsCounter.Init(Dir.Player.Diamonds - diamondReward);
        }
        Dir.gm.OnPlayerUpdated();
        StartCoroutine(Dir.cm.ResumeStrategyRoutine());
    }

    private void AfterBattleCleanUp(FenvizoArmy army) {
        // An army with no live soldiers is destroyed; otherwise it is cleaned up and deactivated.
        if (army.LiveSoldiers == 0) army.team.DestroyArmy(army);
        else {
            army.AfterBattleCleanUp();
            army.SoldiersActive = false;
        }
    }

    private void TrainArmy(FenvizoArmy army, int startSoldierIndex = 0) {
        // A single random level is shared by every soldier trained in this call; a level of 3.7
        // adds 370 shots fired and 37 training days.
        float level = Random.Range(0f, maxTrainingLevel);
        for (int i = startSoldierIndex; i < army.SoldierCount; i++) {
            FenvizoSoldier soldier = army.GetSoldier(i);
            soldier.Shooter.shotsFired += (int)(level * 100);
            soldier.Health.trainingDaysDone += (int)(level * 10);
            soldier.AfterBattleCleanUp(false);
        }
    }
}
