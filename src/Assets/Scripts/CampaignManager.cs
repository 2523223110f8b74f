/*
 * Runs a campaign between the two teams held by GameManager. InitCampaign either restores a save
 * or builds a fresh campaign, picking the player's team and cloning trigger prefabs whose
 * preconditions are rewired to the clones. After SimulateDay, Update polls each frame and sets up
 * one queued battle at a time. When both teams finish their tasks with nothing queued, it calls
 * ProgressToNextDay, whose DayStart coroutine scores map ownership, fires triggers and saves.
 * After a battle, ProcessBattleEndSituation updates army statistics, pays out the reward getters
 * through GiveLoot, removes wiped-out armies and resumes the map. BattleRunning,
 * daySimulationRunning and attackQueue are the shared state that gates these steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

public class CampaignManager : Singleton<CampaignManager> {
  /// <summary>
  /// Set on a fresh campaign from initPlayersTeam; GetOpposingTeam, the battle setups and the loot
  /// code all compare against it.
  /// </summary>
  public FenvizoTeam playersTeam;
  /// <summary>
  /// Only the exact string "Ardalean" selects teamArdalean in InitCampaign; any other value selects
  /// teamChedirrean.
  /// </summary>
  public string initPlayersTeam = "Ardalean";
  
  public List<TacticalObjective> playersCurrentObjectives = new List<TacticalObjective>();
  
  /// <summary>
  /// Net kills needed for one diamond in GetDiamondRewardFromBattle; leftover kills carry over in
  /// the winning team's diamondKillScore.
  /// </summary>
  public int killScorePerDiamond = 20;
  
  /// <summary>
  /// Reset to 1 by a fresh campaign and incremented once per ProgressToNextDay.
  /// </summary>
  public int dayNumber;
  
  /// <summary>
  /// When true, DayStart skips processing game state, saving and starting the AI. A successful load
  /// sets it; ProgressToNextDay clears it.
  /// </summary>
  public bool dayStartupOperationsDone;
  
  /// <summary>
  /// Only ever set to true, at the end of DayStart.
  /// </summary>
  public bool campaingStartupOperationsDone;

  /// <summary>
  /// Live trigger instances parented to this manager; InitTriggers rebuilds them and
  /// ProcessGameState fires them.
  /// </summary>
  public List<FenvizoCampaignTrigger> currentTriggers = new List<FenvizoCampaignTrigger>();
  public FenvizoCampaignTrigger emptyTriggerPrefab;
  
  // For player guidance
  public int prevShownWeaponDiamonds;

  /// <summary>
  /// True from a battle setup until ResumeStrategyRoutine clears it; while true, Update neither
  /// dequeues battles nor ends the day.
  /// </summary>
  public bool BattleRunning { get; private set; }

  /// <summary>
  /// True only across the one-frame wait and state processing inside DayStart.
  /// </summary>
  public bool DayInitializing { get; private set; }

  public FenvizoCampaignTrigger[] playerArdaleanInitTriggers;
  public FenvizoCampaignTrigger[] playerChedirreanInitTriggers;

  /// <summary>
  /// Running sum added to by every ProcessGameState call, signed from the player's side.
  /// </summary>
  float playersConquerPerformancePoints;
  /// <summary>
  /// Only the latest ProcessGameState call's difference, not a running sum.
  /// </summary>
  float currentConquerPerformance;

  /// <summary>
  /// Set by SimulateDay and cleared by Update once the day is finished.
  /// </summary>
  bool daySimulationRunning;

  /// <summary>
  /// Battles reported during simulation, handled first-in first-out, one per frame, only while no
  /// battle runs; emptied by InitCampaign.
  /// </summary>
  Queue<AttackInfo> attackQueue = new Queue<AttackInfo>();
  
  bool battleStartMenuVisible;

  /// Show menus showing initial/mission choices. Should be called when campaign menu is loaded. 
  public void ShowMenus() {
    if (battleStartMenuVisible) {
      Dir.mm.ShowBattleStartingMenu();
    }
  }

  /// Initializes campaign manager.
  public void Init() {
    // Uses the default tryLoadGame, so a saved game is tried before a fresh campaign.
    InitCampaign();
  }

  /// Return if the day simulation is still running.
  public bool IsDaySimulationRunning() {
    // Reports false while a battle has the simulation paused, even though the day is still in
    // progress.
    return daySimulationRunning && !BattleRunning;
  }
  
  public FenvizoCampaignTrigger CreateNewTrigger() {
    // The new trigger is parented like the InitTriggers copies but not added to currentTriggers,
    // so ProcessGameState won't fire it unless a caller adds it.
    FenvizoCampaignTrigger trigger = Instantiate(emptyTriggerPrefab);
    trigger.transform.parent = transform;
    return trigger;
  }

  // Set up triggers for current player's team
  public void InitTriggers() {
    // Destroy any triggers
    foreach (FenvizoCampaignTrigger t in currentTriggers) {
      Destroy(t.gameObject);
    }

    // Unity's Destroy takes effect later in the frame; clearing the list right away stops anything
    // here from reading the old triggers.
    currentTriggers.Clear();

    if (playersTeam == null) {
      SLogger.e("CampaignManager::InitTriggers playersTeam is null.");
    }

    if (playersTeam.teamName == null) {
      SLogger.e("CampaignManager::InitTriggers playersTeam.teamName is null.");
    }

    // Set list of trigger prefabs to use for initialization from the right list
    FenvizoCampaignTrigger[] triggerPrefabs;
    // Only these two names pick a prefab list; any other name returns with currentTriggers left
    // empty.
    if (playersTeam.teamName.CompareTo("Ardalean") == 0) {
      triggerPrefabs = playerArdaleanInitTriggers;
    } else if (playersTeam.teamName.CompareTo("Chedirrean") == 0) {
      triggerPrefabs = playerChedirreanInitTriggers;
    } else {
      Debug.LogWarning("CampaignManager - playersTeam name not Ardalean or Chedirrean, cannot initialize triggers!");
      return;
    }

    // Instantiate a copy from each initial trigger into the current list.
    // Also collect them to dictionary for easy lookup; use trigger name as key.
    Dictionary<string, FenvizoCampaignTrigger> allTriggersByName = new Dictionary<string, FenvizoCampaignTrigger>();
    for (int i = 0; i < triggerPrefabs.Length; ++i) {
      // Working on instantiated copies keeps fired state off the prefab assets.
      FenvizoCampaignTrigger t = Instantiate(triggerPrefabs[i]);
      if (t == null) {
        Debug.LogError("CampaignManager::InitTriggers - could not instantiate copy of a trigger!");
        continue;
      }
      
      t.transform.parent = transform;
      currentTriggers.Add(t);
      
      // Check that the name is unique
      if (allTriggersByName.ContainsKey(t.triggerName)) {
        FenvizoCampaignTrigger t2 = allTriggersByName[t.triggerName];
        Debug.LogError("CampaignManager::InitTriggers - " + t.name + " and " + t2.name + " have same triggerName " + t.triggerName);
      } else {
        allTriggersByName[t.triggerName] = t;
      }
    }
    
    // Check preconditions for current triggers and replace them with the right instances.
    foreach (FenvizoCampaignTrigger t in currentTriggers) {
      for (int i = 0; i < t.preconditionTriggers.Count; ++i) {
        FenvizoCampaignTrigger currentTrigger = GetCurrentTriggerByName(t.preconditionTriggers[i].triggerName);
        if (currentTrigger != null) {
          t.preconditionTriggers[i] = currentTrigger;
        } else {
          Debug.LogError("CampaignManager::InitTriggers - could not set precondition " + t.preconditionTriggers[i].triggerName +
                         " for " + t.triggerName + " correctly. Precondition not found from current triggers.");
        }
      }

      // Same rewiring for the triggers that must not yet have fired.
      for (int i = 0; i < t.preconditionNotFiredTriggers.Count; ++i) {
        FenvizoCampaignTrigger currentTrigger = GetCurrentTriggerByName(t.preconditionNotFiredTriggers[i].triggerName);
        if (currentTrigger != null) {
          t.preconditionNotFiredTriggers[i] = currentTrigger;
        } else {
          Debug.LogError("CampaignManager::InitTriggers - could not set not fired precondition " +
                         t.preconditionNotFiredTriggers[i].triggerName +
                         " for " + t.triggerName + " correctly. Precondition not found from current triggers.");
        }
      }
    }
  }

  /// <summary>
  /// Finds the instance from current triggers with given name, or null if not found.
  /// </summary>
  /// <param name="name">Name of the trigger in question.</param>
  /// <returns>Instance with name parameter name, or null if not found.</returns>
  public FenvizoCampaignTrigger GetCurrentTriggerByName(string name) {
    // Linear search returning the first match in list order.
    foreach (FenvizoCampaignTrigger t in currentTriggers) {
      if (t.triggerName.CompareTo(name) == 0) {
        return t;
      }
    }
    return null;
  }

  /// <summary>
  /// Armies are destroyed, the queue cleared and initial weapons loaded before branching, so both
  /// the load and the fresh path start from empty armies. Passing false forces a fresh campaign.
  /// </summary>
  public void InitCampaign(bool tryLoadGame = true) {
      Dir.gm.teamArdalean.DestroyArmies();
      Dir.gm.teamChedirrean.DestroyArmies();
      attackQueue.Clear();
      BattleRunning = false;
      
      Dir.gm.teamArdalean.LoadInitialWeapons();
      Dir.gm.teamChedirrean.LoadInitialWeapons();

      // If can succesfully enter here, the operations below are not necessary - only the other AI team needs to be initiated with ControlArmies().	
      if (tryLoadGame && SaveLoad.LoadGame()) {
      	if (SaveLoad.LoadedPlayer == null) {
      		Dir.sm.EnableGPG(Dir.Player);
      	}
      	// After a load, only the opposing AI is restarted and day startup is marked done. The
      	// fresh-campaign steps below, including InitTriggers and ProcessGameState, are skipped.
      	StartCoroutine(GetOpposingTeam().gameObject.GetComponent<FenvizoTeamAI>().ControlArmies());
          dayStartupOperationsDone = true;
      }
      else {
          Dir.gm.teamArdalean.InitSelfAsArdalean();
          Dir.gm.teamChedirrean.InitSelfAsChedirrean();

          if (initPlayersTeam == "Ardalean") {
              playersTeam = Singleton<GameManager>.Instance.teamArdalean;
          } else {
              playersTeam = Singleton<GameManager>.Instance.teamChedirrean;
          }

          // Call this to get default weapons if any
          Dir.Player.UnlockedWeapons = Dir.Player.UnlockedWeapons;
          
          // Ensure AntiRenletecInt got replaced properly
          if (!tryLoadGame) {
            // Only when loading was not attempted: gold is re-read and clamped at zero, so -15
            // becomes 0. A RenletecException from ReadValue resets it to 0.
            try {
              int newGold = Dir.Player.Gold.ReadValue();
              int goldClampedToNonnegativeValue = Mathf.Max(0, newGold);
              Dir.Player.Gold = (AntiRenletecInt) goldClampedToNonnegativeValue;
            } catch(RenletecException) {
              Dir.Player.Gold = (AntiRenletecInt) 0;
            }
          }
          
          // Try to login to GPG.
          if (SaveLoad.LoadedPlayer == null) {
            Dir.sm.EnableGPG(Dir.Player);
          } else {
            try {
              playersTeam.gold = Dir.Player.Gold.ReadValue();
            } catch (RenletecException) {}
            if (!string.IsNullOrEmpty(Dir.Player.gpgId))
              Dir.sm.EnableGPG(Dir.Player);
            if (!string.IsNullOrEmpty(Dir.Player.fbId))
              Dir.sm.EnableFB(Dir.Player);
          }
          
          // Triggers must exist before ProcessGameState fires them for day 1. This path doesn't
          // save or set dayStartupOperationsDone.
          InitTriggers();
          dayNumber = 1;
          prevShownWeaponDiamonds = 0;
          ProcessGameState();
        }
  }

  void Update() {
    // Check if simulation is running and the AI has movements/assignments and ongoing actions
    if (daySimulationRunning && !BattleRunning && !Dir.mm.IsAnyMenuActive()) {
      // Check if day simulation should finish and day end actions should be taken
      bool ardaleanTasksCompleted = Singleton<GameManager>.Instance.teamArdalean.TasksCompleted();
      bool chedirreanTasksCompleted = Singleton<GameManager>.Instance.teamChedirrean.TasksCompleted();
      // The day ends only when both teams report their tasks complete and no battle is still
      // queued.
      if ((ardaleanTasksCompleted && chedirreanTasksCompleted) && attackQueue.Count == 0) {
        daySimulationRunning = false;
        ProgressToNextDay();
      }
      
      // Check if some armies are engaged into battle and requires user interaction
      if (!BattleRunning && attackQueue.Count > 0) {
        // At most one entry per frame. A setup that starts a battle sets BattleRunning, so the
        // rest wait for ResumeStrategyRoutine. An entry with an area wins over one with a route. A
        // setup that finds no opponent starts nothing, and the next entry follows a frame later.
        AttackInfo info = attackQueue.Dequeue();
        if (info.area) {
          SetupOwnershipBattle(info.area, info.attacker);
        } else if (info.route) {
          SetupRouteBattle(info.route, info.attackee, info.attacker);
        }
      }
    }
    
    // Check if purchases were made outside game, eg in CampaignMenu
    if (!daySimulationRunning && !BattleRunning && !Dir.mm.IsAnyMenuActive() && Dir.iap.HasPurchaseResults()) {
      // Purchase results appear only when idle: no simulation, no battle and no active menu.
      Dir.mm.ShowPurchasedMenu();
    }
  }

  public FenvizoTeam GetOpposingTeam() {
    if (playersTeam == Singleton<GameManager>.Instance.teamArdalean) {
      return Singleton<GameManager>.Instance.teamChedirrean;
    }
    if (playersTeam == Singleton<GameManager>.Instance.teamChedirrean) {
      return Singleton<GameManager>.Instance.teamArdalean;
    }
    // Null when playersTeam matches neither team, for example before a campaign has set it.
    return null;
  }

  /// Prepares data from battle level cleanly if ever needed! But remember to store it beforehand.
  public void ProcessBattleEndSituation() {
    GameManager man = Singleton<GameManager>.Instance;
    // Both teams' ArmyInBattle must be set. Each army's killsTotal grows by the other army's
    // casualties in this battle.
    FenvizoTeam winner = man.GetWinningTeam();

    FenvizoArmy aArmy = man.teamArdalean.ArmyInBattle;
    FenvizoArmy cArmy = man.teamChedirrean.ArmyInBattle;
    aArmy.battlesTotal += 1;
    cArmy.battlesTotal += 1;
    aArmy.killsTotal += cArmy.GetCurrentCasualties();
    aArmy.casualtiesTotal += aArmy.GetCurrentCasualties();
    cArmy.killsTotal += aArmy.GetCurrentCasualties();
    cArmy.casualtiesTotal += cArmy.GetCurrentCasualties();
    
    // Whichever side the player is on, the opposing army's casualties go first and the player's
    // army's casualties second.
    int playersKills = (aArmy.team == playersTeam) ? aArmy.GetCurrentCasualties() : cArmy.GetCurrentCasualties();
    int opponentsKills = (cArmy.team != playersTeam) ? cArmy.GetCurrentCasualties() : aArmy.GetCurrentCasualties();
    GetOpposingTeam().gameObject.GetComponent<FenvizoTeamAI>().UpdateKillingEfficiency(opponentsKills, playersKills);

    // With no winner, neither army's win or loss counts change and no loot is given.
    if (winner != null) {
      FenvizoArmy winningArmy = winner.ArmyInBattle;
      FenvizoArmy losingArmy = winningArmy == aArmy ? cArmy : aArmy;
      
      winningArmy.battlesWon += 1;
      losingArmy.battlesLost += 1;
      // This runs before AfterBattleCleanUp because the reward getters read both armies in battle
      // and their soldier counts, which cleanup may destroy.
      GiveLoot(winningArmy, losingArmy);
      
      if (winningArmy.IsInStrategicArea()) {
        winningArmy.ReEnterCurrentArea();
      }
    }

    // Cleanup comes after the winner re-enters its area.
    AfterBattleCleanUp(aArmy);
    AfterBattleCleanUp(cArmy);

    // Resume AFTER the tastks cleaned armies above - eg battle momentum
    StartCoroutine(ResumeStrategyRoutine());
  }

  void AfterBattleCleanUp(FenvizoArmy army) {
    // Nothing left, army has to go!
    if (army.LiveSoldiers == 0) {
      // Cleared so Dir.sic.Target is not left pointing at the army about to be destroyed.
      if (Dir.sic.Target == army) {
        Dir.sic.Target = null;
      }
      army.team.DestroyArmy(army);
      return;
    }

    army.AfterBattleCleanUp();
    // Surviving armies stay on the map with their soldiers inactive.
    army.SoldiersActive = false;
  }

  public IEnumerator ResumeStrategyRoutine() {
    // Each yield of a plain value waits one frame, so the reset below happens two frames after the
    // call.
    yield return true;
    yield return true;
    BattleRunning = false;
    Singleton<GameManager>.Instance.ResumeSimulation();
    
    // Ensure screenshot is nulled after battle is over
    Singleton<Share>.Instance.ClearBattleScreenshots();
    
    // Loading CampaignMenu here means the next DayStart finds the level already loaded.
    Singleton<GameManager>.Instance.LoadLevel("CampaignMenu");
  }

  public float GetSurvivalBonusGoldRewardFromBattle() {
    FenvizoTeam winningTeam = Singleton<GameManager>.Instance.GetWinningTeam();
    // Zero for a draw or a missing army on either side.
    if (winningTeam == null) {
      return 0f;
    }

    FenvizoArmy winningArmy = winningTeam.ArmyInBattle;
    if (winningArmy == null) {
      Debug.LogWarning("CampaignManager::GetSurvivalBonusGoldRewardFromBattle - winning team " + winningTeam.name +
                       " has no army in battle, return 0.");
      return 0f;
    }
    
    FenvizoTeam losingTeam = Singleton<GameManager>.Instance.GetLosingTeam();
    FenvizoArmy losingArmy = losingTeam.ArmyInBattle;
    if (losingArmy == null) {
      Debug.LogWarning("CampaignManager::GetSurvivalBonusGoldRewardFromBattle - losing team " + losingTeam.name +
                       " has no army in battle, return 0.");
      return 0f;
    }

    float reward = 0f;
    int playersDeaths = Dir.ic.BattleDeaths;
    int playersKills = Dir.ic.BattleKills;
    // Paid only when the player died zero times: 100 plus 100 per kill, so 3 kills give 400.
    // GiveLoot adds it only when the player's team wins.
    if (playersDeaths == 0) {
      reward = 100f + 100f*playersKills;
    }

    return reward;
  }

  public int GetLevelUpBonusDiamondRewardFromBattle() {
    int reward = 0;
    int playersDeaths = Dir.ic.BattleDeaths;
    // Needs zero player deaths and the player's soldier in the player's army in battle.
    if (playersDeaths == 0) {
      FenvizoArmy playersArmy = playersTeam.ArmyInBattle;
      if (!playersArmy) {
        return 0;
      }

      FenvizoSoldier s = playersArmy.PlayersSoldier;
      if (s == null) {
        return 0;
      }
      
      float playerSkill = s.GetSkill();
      float playerBattleEndLevel = Singleton<GameManager>.Instance.GetSkillLevel(playerSkill);
      float playerBattleStartSkill = Dir.ic.battleStartSkill;
      float playerBattleStartLevel = Singleton<GameManager>.Instance.GetSkillLevel(playerBattleStartSkill);
      
      // Paid only when the skill level changed during the battle, by the level reached: Veteran 1,
      // Elite 2, Commando 3, Hero 5, any other 0. For example, a climb that ends at Elite gives 2.
      if (playerBattleStartLevel != playerBattleEndLevel) {
        if (playerBattleEndLevel == Singleton<GameManager>.Instance.SkillLevelVeteran) {
          reward = 1;
        } else if (playerBattleEndLevel == Singleton<GameManager>.Instance.SkillLevelElite) {
          reward = 2;
        } else if (playerBattleEndLevel == Singleton<GameManager>.Instance.SkillLevelCommando) {
          reward = 3;
        } else if (playerBattleEndLevel == Singleton<GameManager>.Instance.SkillLevelHero) {
          reward = 5;
        }
      }
    }

    return reward;
  }

  public float GetGoldRewardFromBattle() {
    FenvizoTeam winningTeam = Singleton<GameManager>.Instance.GetWinningTeam();
    if (winningTeam == null) {
      return 0f;
    }

    FenvizoArmy winningArmy = winningTeam.ArmyInBattle;
    if (winningArmy == null) {
      Debug.LogWarning("CampaignManager::GetGoldRewardFromBattle - winning team " + winningTeam.name +
                       " has no army in battle, return 0.");
      return 0f;
    }
    
    FenvizoTeam losingTeam = Singleton<GameManager>.Instance.GetLosingTeam();
    FenvizoArmy losingArmy = losingTeam.ArmyInBattle;
    if (losingArmy == null) {
      Debug.LogWarning("CampaignManager::GetGoldRewardFromBattle - losing team " + losingTeam.name +
                       " has no army in battle, return 0.");
      return 0f;
    }

    // Flat reward + skill factor
    float goldRewardForKillingOneSoldier = 25f;
    // Based on the losing army's total SoldierCount, not its casualties. Ten soldiers with average
    // skill 0.4 give 10 × 25 × 1.4 = 350.
    float reward = losingArmy.SoldierCount * goldRewardForKillingOneSoldier * (1 + losingArmy.GetAverageSkill());
    return reward;
  }

  /// <summary>
  /// Calculates the number of diamonds a player will receive for killing all the opponent soldiers.
  /// </summary>
  /// <param name="adjustScore">If set to <c>true</c> modifies the criteria to receive new diamond based on the result.</param>
  /// <returns>Number of diamonds to award, or 0 if no army in battle or winning team cannot be found.</returns>
  public int GetDiamondRewardFromBattle(bool adjustScore = false) {
    FenvizoTeam winningTeam = Singleton<GameManager>.Instance.GetWinningTeam();
    if (winningTeam == null) {
      Debug.LogWarning("CampaignManager::GetDiamondRewardFromBattle - no winning team in battle, return 0.");
      return 0;
    }

    FenvizoArmy winningArmy = winningTeam.ArmyInBattle;
    if (winningArmy == null) {
      Debug.LogWarning("CampaignManager::GetDiamondRewardFromBattle - winning team " + winningTeam.name +
                       " has no army in battle, return 0.");
      return 0;
    }
    
    FenvizoTeam losingTeam = Singleton<GameManager>.Instance.GetLosingTeam();
    FenvizoArmy losingArmy = losingTeam.ArmyInBattle;
    if (losingArmy == null) {
      Debug.LogWarning("CampaignManager::GetDiamondRewardFromBattle - losing team " + losingTeam.name +
                       " has no army in battle, return 0.");
      return 0;
    }

    // Net kills are the loser's dead minus the winner's dead; 12 lost against 5 gives 7. A result
    // of zero or less pays nothing and leaves the carried score unchanged.
    int numberOfLostSoldiers = losingArmy.SoldierCount - losingArmy.LiveSoldiers;
    int numberOfLostSoldiersByWinningTeam = winningArmy.SoldierCount - winningArmy.LiveSoldiers;
    
    int clippedKills = numberOfLostSoldiers - numberOfLostSoldiersByWinningTeam;
    if (clippedKills <= 0) {
      return 0;
    }
    
    // Carried score plus net kills, divided by killScorePerDiamond. With 20 per diamond, a carry
    // of 15 and 7 kills, 22 / 20 = 1 diamond and the new carry is 2. Without adjustScore the carry
    // is untouched, so a preview doesn't use it up.
    int reward = (winningTeam.diamondKillScore + clippedKills) / killScorePerDiamond;
    if (adjustScore) {
      winningTeam.diamondKillScore = (winningTeam.diamondKillScore + clippedKills) % killScorePerDiamond;
    }

    return reward;
  }

  private void GiveLoot(FenvizoArmy winningArmy, FenvizoArmy losingArmy) {
    // The winner gets battle gold whichever side it is on. The survival bonus and the diamonds go
    // only to the player's team, and the diamond call uses up the carried kill score.
    winningArmy.team.gold += GetGoldRewardFromBattle() + (winningArmy.team == playersTeam ? GetSurvivalBonusGoldRewardFromBattle() : 0f);
    if (winningArmy.team == playersTeam) {
      Dir.Player.Diamonds += GetDiamondRewardFromBattle(adjustScore : true) + GetLevelUpBonusDiamondRewardFromBattle();
    }
  }

  private void SetupOwnershipBattle(StrategicArea area, FenvizoArmy attacker) {
    FenvizoArmy defender = null;
    // The last opposing army in presentArmies that still has live soldiers becomes the defender.
    foreach (FenvizoArmy a in area.presentArmies) {
      if (a.team != attacker.team) {
        if (a.LiveSoldiers == 0) {
          continue;
        }
        defender = a;
      }
    }
    
    // Assert that there is really some opposing forces
    if (defender) {
      // Pause simulation, set up battle and show menu where players begin battle
      attacker.team.ArmyInBattle = attacker;
      defender.team.ArmyInBattle = defender;
      BattleRunning = true;
      
      // The player is given a soldier in their army in battle before the menu is shown.
      if (playersTeam.ArmyInBattle.PlayersSoldier == null) {
        playersTeam.ArmyInBattle.AssignBestSoldierForPlayer();
      }
      BattleStartingMenuController.FreeSoldiersFlipDone = false;
      Dir.mm.ShowBattleStartingMenu();
    } else {
      // With no live opponent in the area, no battle starts and the attacker re-enters its area.
      attacker.ReEnterCurrentArea();
      return;
    }
  }

  private void SetupRouteBattle(StrategicRoute route, FenvizoArmy attackee, FenvizoArmy attacker) {
    // Check enemy still there
    if (attackee.LiveSoldiers > 0 && attacker.LiveSoldiers > 0 &&
        attacker.team.armies.ContainsKey(attacker) && attackee.team.armies.ContainsKey(attackee)) {
      // Pause simulation, set up battle and show menu where players begin battle
      attacker.team.ArmyInBattle = attacker;
      attackee.team.ArmyInBattle = attackee;
      BattleRunning = true;
      
      if (playersTeam.ArmyInBattle.PlayersSoldier == null) {
        playersTeam.ArmyInBattle.AssignBestSoldierForPlayer();
      }
      BattleStartingMenuController.FreeSoldiersFlipDone = false;
      Dir.mm.ShowBattleStartingMenu();
    } else {
      Debug.LogWarning("SetupRouteBattle - ignoring battle at " + route.name + " as either army has vanished");
    }
  }

  public void EnqueueOwnershipBattle(StrategicArea area, FenvizoArmy attacker) {
    AttackInfo info = new AttackInfo();
    info.area = area;
    info.attacker = attacker;
    // Setting area rather than route decides which setup Update calls for this entry.
    attackQueue.Enqueue(info);
  }

  public void EnqueueRouteBattle(StrategicRoute route, FenvizoArmy attackee, FenvizoArmy attacker) {
    AttackInfo info = new AttackInfo();
    info.route = route;
    info.attackee = attackee;
    info.attacker = attacker;
    attackQueue.Enqueue(info);
  }

  public void InitBattle() {
    // Basic stuff
    int availableLevels = 10;
    int totalSoldierCount = Singleton<GameManager>.Instance.teamArdalean.ArmyInBattle.SoldierCount + Singleton<GameManager>.Instance.teamChedirrean.ArmyInBattle.SoldierCount;
    // Ifthere are only a few soldiers, use a small level.
    if (totalSoldierCount < 25) {
      availableLevels = 8;
    }
    
    // Random.Range with integers excludes its upper bound, so the draw is 1 to 9, or 1 to 7 below
    // 25 soldiers in total. For example, 12 + 10 soldiers give 1 to 7, ruling out the last two
    // scenes.
    int level = UnityEngine.Random.Range(1, availableLevels);
        
    if (level == 1) {
      Singleton<GameManager>.Instance.LoadLevel("BorderArea2");
    } else if (level == 2) {
      Singleton<GameManager>.Instance.LoadLevel("IndustrialStreet1");
    } else if (level == 3) {
      Singleton<GameManager>.Instance.LoadLevel("HighTechBase1");
    } else if (level == 4) {
      Singleton<GameManager>.Instance.LoadLevel("ArdaleanForest1");
    } else if (level == 5) {
      Singleton<GameManager>.Instance.LoadLevel("CountrySide2");
    } else if (level == 6) {
      Singleton<GameManager>.Instance.LoadLevel("HighTechBase3");
    } else if (level == 7) {
      Singleton<GameManager>.Instance.LoadLevel("HighTechBase2");
    } else if (level == 8) {
      Singleton<GameManager>.Instance.LoadLevel("country-2vs1");
    } else if (level == 9) {
      Singleton<GameManager>.Instance.LoadLevel("CrossRoads");
    }
  }

  public void SimulateDay() {
    Singleton<GameManager>.Instance.teamArdalean.PerformAssignedTasks();
    Singleton<GameManager>.Instance.teamChedirrean.PerformAssignedTasks();
    // Enabling the component lets Update poll for the end of the day and for queued battles.
    daySimulationRunning = true;
    enabled = true;
  }

  public void ProgressToNextDay() {
    Singleton<GameManager>.Instance.teamArdalean.DayEndUpdates();
    Singleton<GameManager>.Instance.teamChedirrean.DayEndUpdates();
    // Day-end updates for both teams run before the counter advances, and the new day's startup is
    // marked as not yet done.
    ++dayNumber;
    dayStartupOperationsDone = false;
    StartCoroutine(DayStart());
  }
  
  public IEnumerator DayStart() {
    if (Application.loadedLevelName.CompareTo("CampaignMenu") != 0) {
      Singleton<GameManager>.Instance.LoadLevel("CampaignMenu");
    }

    if (!dayStartupOperationsDone) {
      DayInitializing = true;
      // The state is processed and saved after this frame, so the save includes the triggers just
      // fired. The AI is started only if the opposing armies have no commands yet.
      yield return true; // Let level load 
      
      ProcessGameState();
      SaveLoad.SaveGame();
      DayInitializing = false;
      
      if (!GetOpposingTeam().ArmiesHaveCommands()) {
        StartCoroutine(GetOpposingTeam().gameObject.GetComponent<FenvizoTeamAI>().ControlArmies());
      }
    }
    
    if (NewAvailableWeapons.Count > 0) {
      // Only the last qualifying weapon in allWeapons order is announced. Raising
      // prevShownWeaponDiamonds to its cost then filters out qualifying weapons that cost no more
      // on later checks.
      EnableWeaponAvailableMenu(NewAvailableWeapons[NewAvailableWeapons.Count-1]);
    }

    if (Dir.sic.Target == null) {
      // The named method is called on Dir.sic after one second, only when nothing is focused.
      Dir.sic.Invoke("ForceFocusOnFirstArmy", 1f);
    }
    campaingStartupOperationsDone = true;
  }

  public List<Weapon> NewAvailableWeapons {
	  get {
        GameManager man = Singleton<GameManager>.Instance;
        // Builds a new list on every read. A weapon needs to be unowned by the player's team, cost
        // more than the last one shown and be affordable.
        List<Weapon> newWeapons = new List<Weapon>();
        for (int i = 0; i < man.allWeapons.Count; ++i) {
          if (!playersTeam.weapons.Contains(man.allWeapons[i]) &&
              (man.allWeapons[i].diamondCost > prevShownWeaponDiamonds) &&
              man.allWeapons[i].diamondCost <= Dir.Player.Diamonds) {
            newWeapons.Add(man.allWeapons[i]);
          }
        }
        return newWeapons;
	  }
  }

  public void EnableWeaponAvailableMenu(Weapon newWeapon) {
    prevShownWeaponDiamonds = newWeapon.diamondCost;
    Dir.mm.ShowWeaponAvailableMenu(newWeapon);
  }

  private void ProcessGameState() {
      float ardaleanPointsFromCurrentMap = 0;
      float chedirreanPointsFromCurrentMap = 0;
      // Each owned area adds the indicator of its owner's side; areas owned by neither team add
      // nothing.
      foreach (StrategicArea t in Dir.map.owners.Keys)
      {
          FenvizoTeam team = Dir.map.owners[t];
          if (team == Singleton<GameManager>.Instance.teamArdalean)
          {
              ardaleanPointsFromCurrentMap += t.ardaleanConquerSuccessIndicator;
          }
          else if (team == Singleton<GameManager>.Instance.teamChedirrean)
          {
              chedirreanPointsFromCurrentMap += t.chedirreanConquerSuccessIndicator;
          }
      }

      // For an Ardalean player with 5 points against 3, the current performance is 2 and the
      // running total grows by 2.
      if (playersTeam == Singleton<GameManager>.Instance.teamArdalean)
      {
          playersConquerPerformancePoints += ardaleanPointsFromCurrentMap;
          playersConquerPerformancePoints -= chedirreanPointsFromCurrentMap;
          currentConquerPerformance = ardaleanPointsFromCurrentMap - chedirreanPointsFromCurrentMap;
      }
      else
      {
          playersConquerPerformancePoints -= ardaleanPointsFromCurrentMap;
          playersConquerPerformancePoints += chedirreanPointsFromCurrentMap;
          currentConquerPerformance = chedirreanPointsFromCurrentMap - ardaleanPointsFromCurrentMap;
      }

      // Resolvse mission triggering precedences
      bool firedNewTriggers = false;
      int whileLoopSafeties = 0;
      // A fired trigger can satisfy another trigger's preconditions, so whole passes repeat until
      // one fires nothing, up to 20 passes. ShouldBeFired must turn false after Fire, or every
      // pass fires again.
      do {
          firedNewTriggers = false;
          foreach (FenvizoCampaignTrigger t in currentTriggers) {
              if (t.ShouldBeFired()) {
                t.Fire();
                firedNewTriggers = true;
                if (t.ShouldInformPlayer()) {
                  Dir.sic.AddInformedTrigger(t);
                }
              }
          }

          if (!firedNewTriggers) {
            break;
          }
          whileLoopSafeties++;
      } while (whileLoopSafeties < 20);
      
      // A count of 20 means 20 passes in a row each fired at least one trigger.
      if (whileLoopSafeties == 20) {
          Debug.LogError("CampaignManager::ProcessGameState - trigger livelock detected after 20 iterations!");
      }
  }

  public void QuickBattle(int ardaleanSoldiers, int chedirreanSoldiers) {
    // Each team gets a new army with the given soldier count, placed in a fixed area by name. The
    // battle then goes to the start menu directly, without the attack queue.
    FenvizoArmy ardaleanArmy = Singleton<GameManager>.Instance.teamArdalean.CreateArmy(0);
    ardaleanArmy.AddSoldiers(ardaleanSoldiers);
    // Area Far Harad
    ardaleanArmy.EnterArea("Area Far Harad");
      
    FenvizoArmy chedirreanArmy = Singleton<GameManager>.Instance.teamChedirrean.CreateArmy(0);
    chedirreanArmy.AddSoldiers(chedirreanSoldiers);
    chedirreanArmy.EnterArea("Area Chedirrean Battle Centre");
      
      // Pause simulation, set up battle and show menu where players begin battle
      ardaleanArmy.team.ArmyInBattle = ardaleanArmy;
      chedirreanArmy.team.ArmyInBattle = chedirreanArmy;
      BattleRunning = true;
      
      if (playersTeam.ArmyInBattle.PlayersSoldier == null) {
        playersTeam.ArmyInBattle.AssignBestSoldierForPlayer();
      }
      BattleStartingMenuController.FreeSoldiersFlipDone = false;
      Dir.mm.ShowBattleStartingMenu();
  }

  public void StartQuickBattle(FenvizoArmy ardaleanArmy, FenvizoArmy chedirreanArmy) {
      Dir.gm.teamArdalean.ArmyInBattle = ardaleanArmy;
      Dir.gm.teamChedirrean.ArmyInBattle = chedirreanArmy;
      BattleRunning = true;
      
      if (playersTeam.ArmyInBattle.PlayersSoldier == null) {
        playersTeam.ArmyInBattle.AssignBestSoldierForPlayer();
      }
      
      // Stops battle starting menu from being visible. Disables the main menu.
      Dir.mm.DisableMenus();
      // Invoke calls the method by its name after 0.1 seconds, so renaming InitBattle would
      // silently break this.
      Invoke("InitBattle", 0.1f);
  }
}

public class TacticalObjective {
  int deadlineDay;

  public StrategicArea targetConquestArea;

  float targetConquestPerformance;

  float targetConquestPoints;
}
