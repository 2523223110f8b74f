/*
 * Plays the campaign through typed GameRun commands and checks the results against the game
 * objects reached through Dir. PlayDay advances one day and answers each window until the strategy
 * map is idle again. Order cycles the armies and presses an order's first button. Owners,
 * ArmyLabels and Campaign reduce the map and armies to strings, so that two states can be
 * compared. The save tests take such a string and then build a second GameRun on the same server
 * and prefs file, which acts as the next start of the game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 6 and 7, the campaign and its save, load and restart, run from the start on typed commands; and the rules under
// them: save then load, the enemy AI's orders, the rewards and costs of the campaign.
public class CampaignTests
{
	// Next day, then the day played out as a player would: battles started and continued, triggers read.
	static string PlayDay(GameRun run)
	{
		// seen gathers every screen dump of the day, so callers can search it for windows that
		// appeared and closed again, such as the battle start menu.
		string seen = run.Do("click NextDay", "wait 5");
		// Each round answers the window in front. After 80 rounds without getting back to an idle
		// map, the method throws instead of hanging the test.
		for (int i = 0; i < 80; i++)
		{
			string screen = run.Do("screen");
			seen += screen;
			// When no "window" line matches, Groups[1].Value is the empty string, and that case
			// falls through to "click Continue" below.
			string front = Regex.Match(screen, "window (\\w+)").Groups[1].Value;
			// Done only when the map is in front and neither a day simulation nor a battle is
			// running, because the HUD also shows between the steps of a day.
			if (front == "StrategyHUD" && !Dir.cm.IsDaySimulationRunning() && !Dir.cm.BattleRunning) return seen;
			// Running HUDs are waited out, trigger notes are closed with Return, and any other
			// window gets Continue. The battle start menu also gets an Escape after its Continue;
			// the empty second command covers the other windows.
			run.Do(front == "BattleHUD" || front == "StrategyHUD" ? "wait 5" : front == "TriggerInfoMenuController" ? "key Return" : "click Continue",
				front == "BattleStartingMenuController" ? "key Escape" : "", "wait 2");
		}
		throw new Exception("the day did not end");
	}

	// Selects the armies in turn with the Next army button until one can take the order, then presses the order's
	// button and the first of the IMGUI buttons that it opens.
	static string Order(GameRun run, Func<FenvizoArmy, bool> can, string order, string buttons)
	{
		// At most 8 presses of Next army. If no army passes can, the order goes to whichever army
		// is selected last.
		for (int i = 0; i < 8 && (Dir.sic.Target == null || !can(Dir.sic.Target)); i++) run.Do("click NextArmy", "wait 1");
		// Takes the first bracketed label that matches the buttons pattern. For example, "[5 for
		// 100 gold]" with "\d+ for \d+ gold" gives "5 for 100 gold", which callers then split to
		// read the numbers.
		string label = Regex.Match(run.Do("click " + order, "screen"), "\\[(" + buttons + ")\\]").Groups[1].Value;
		run.Do("click " + label, "wait 1");
		return label;
	}

	static string Owners()
	{
		// Sorted "area=team" pairs, so the string does not depend on dictionary order, and equal
		// strings mean equal ownership.
		return string.Join(",", Dir.map.owners.Select(o => o.Key.name + "=" + o.Value.teamName).OrderBy(s => s));
	}

	// The soldier counts that the map shows on the armies, in order of size.
	static string ArmyLabels(string screen)
	{
		// ".*" stops at the end of the line, so only the "gui" line is read. Only the pieces that
		// are a bare number count. For example, "gui Back| 10 |Next| 2" gives "2 10".
		return string.Join(" ", Regex.Match(screen, "gui (.*)").Groups[1].Value.Split('|').Where(s => Regex.IsMatch(s, "^ *\\d+ *$")).Select(int.Parse).OrderBy(n => n));
	}

	/// <summary>
	/// Counts scene loads through Unity's OnLevelWasLoaded message. A load of CampaignMenu counts
	/// as a return to the map, and any other level counts as a battle.
	/// </summary>
	class LevelLoads : MonoBehaviour
	{
		public int battles, maps;
		void OnLevelWasLoaded(int level) { if (Application.loadedLevelName == "CampaignMenu") maps++; else battles++; }
	}

	/// <summary>
	/// Runs the first days as a player would, checking the battles, ownership, travel, attack,
	/// hire, split and merge orders, and the skill growth.
	/// </summary>
	[Fact]
	public void CampaignDaysWithOrdersBattlesOwnershipAndTriggers()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			Assert.Contains("Select an army and tell it where to travel", run.Do("click StartCampaign", "wait 5", "screen"));
			// The thirteen army sizes shown on the first day, sorted in ascending order.
			Assert.Equal("2 3 5 5 10 10 11 15 20 20 20 25 40", ArmyLabels(run.Do("key Return", "wait 2", "screen")));
			FenvizoTeam ardalean = Dir.gm.teamArdalean;
			Assert.Equal(ardalean, Dir.map.GetAreaOwner(Dir.map.GetArea("Delm")));
			Assert.Equal(Dir.gm.teamChedirrean, Dir.map.GetAreaOwner(Dir.map.GetArea("Drad")));

			// each battle is loaded once, though Escape follows the press of its start
			LevelLoads loads = Dir.gm.gameObject.AddComponent<LevelLoads>();
			// The first day brings a battle of 25 against 10.
			Assert.Contains("window BattleStartingMenuController\n  leftCount: 25\n  rightCount: 10", PlayDay(run));
			// Equal counts mean every battle load was followed by exactly one load back to the
			// map.
			Assert.Equal(loads.maps, loads.battles);
			Assert.Equal(2, Dir.cm.dayNumber);
			// After the day, each of these areas holds a single army, and that army's team owns
			// the area.
			foreach (string name in new[] { "Drad", "Estal" })
			{
				StrategicArea area = Dir.map.GetArea(name);
				Assert.Single(area.presentArmies);
				Assert.Equal(area.presentArmies[0].team, Dir.map.GetAreaOwner(area));
			}

			// The travel-to menu of an army chosen with Next army: the destination pressed is the one the army is sent to.
			run.Do("click NextArmy", "wait 1");
			// Switched to TravelTo directly, so the menu that lists the destinations is on screen.
			Dir.sic.armyControlMode = StrategicInputController.ArmyControlMode.TravelTo;
			// Reads the first destination button after the "Travel To" label.
			string destination = Regex.Match(run.Do("wait 1", "screen"), "Travel To \\| \\[([^\\]]+)\\] \\| \\[").Groups[1].Value;
			Assert.Matches("\\[(To|Attack) " + destination + "\\]", run.Do("click " + destination, "wait 1", "screen"));
			run.Do("click Back", "wait 1");

			// The army that carries number 1 in the team's number table.
			FenvizoArmy first = ardalean.armies.First(a => a.Value == 1).Key;
			StrategicArea echtiadel = Dir.map.GetArea("Echtiadel");
			Assert.Contains("[Attack Echtiadel]", run.Do("tap ArdaleanArmy1", "wait 1", "tap Echtiadel", "wait 1", "screen"));
			run.Do("click Attack Echtiadel", "wait 1");
			Assert.Equal(echtiadel, first.GetCurrentDestination());

			float gold = ardalean.gold;
			int soldiers = ardalean.GetSoldierCount();
			// For example, a label of "5 for 100 gold" must add 5 soldiers and take 100 gold,
			// within 0.5 gold.
			string hire = Order(run, a => a.CanHireSoldiers(), "Hire", "\\d+ for \\d+ gold");
			Assert.Equal(soldiers + int.Parse(hire.Split(' ')[0]), ardalean.GetSoldierCount());
			Assert.Equal(gold - int.Parse(hire.Split(' ')[2]), ardalean.gold, 0.5);
			int armies = ardalean.armies.Count;
			// A split needs an army that may reorganize and has at least 2 soldiers; it must add
			// exactly one army.
			Order(run, a => a.CanReorganize() && a.SoldierCount >= 2, "Split", "\\d+ to \\d+");
			Assert.Equal(armies + 1, ardalean.armies.Count);

			// Skills are taken before the day, so that at least one army that survives it can be
			// shown to have improved.
			Dictionary<FenvizoArmy, float> skills = ardalean.armies.Keys.ToDictionary(a => a, a => a.GetAverageSkill());
			gold = ardalean.gold;
			PlayDay(run);
			Assert.Contains(ardalean.armies.Keys, a => skills.ContainsKey(a) && a.GetAverageSkill() > skills[a]);
			// The army arrived, is on its way, or fell in the battle for Echtiadel.
			Assert.True(first == null || first.GetCurrentArea() == echtiadel || first.GetCurrentDestination() == echtiadel && first.GetCurrentRouteTraveled() > 0);
			Assert.NotEqual(gold, ardalean.gold);
			armies = ardalean.armies.Count;
			// A merge joins two armies, so the count drops by one.
			Order(run, a => a.GetMergeAlternatives() != null, "Merge", "With Army \\d+");
			Assert.Equal(armies - 1, ardalean.armies.Count);
		}
	}

	/// <summary>
	/// Checks the daily save, its restore at the next start, and the restart that returns the
	/// campaign to its first day.
	/// </summary>
	[Fact]
	public void CampaignIsSavedEachDayRestoredAtTheNextStartAndRestartBeginsANewOne()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			run.Do("click StartCampaign", "wait 5", "key Return", "wait 2");
			// Ownership of a fresh campaign, used after the restart for comparison.
			string newCampaign = Owners();
			PlayDay(run);
			string map = ArmyLabels(run.Do("wait 2", "screen"));
			float gold = Dir.cm.playersTeam.gold;
			string owners = Owners();

			// Same server and prefs file: the next start of the game sees the saved campaign.
			GameRun again = new GameRun(run.Server, run.Prefs);
			again.Do("wait 1", "key Escape", "wait 6");
			// The map shows the same army sizes as before, and the day, owners, gold and fired
			// triggers are all restored.
			Assert.Equal(map, ArmyLabels(again.Do("click StartCampaign", "wait 5", "screen")));
			Assert.Equal(2, Dir.cm.dayNumber);
			Assert.Equal(owners, Owners());
			Assert.Equal(gold, Dir.cm.playersTeam.gold);
			Assert.Equal(1, Dir.cm.GetCurrentTriggerByName("Welcome").firedAtDay);

			// After returning to the map, the settings are opened and RestartCampaign is pressed
			// twice.
			again.Do("key Escape", "wait 1", "click ShowSettingsMenu", "wait 1", "click RestartCampaign", "wait 1", "click RestartCampaign", "wait 2");
			Assert.Equal(1, Dir.cm.dayNumber);
			Assert.Equal(newCampaign, Owners());
			// No trigger may keep a firing day from the restored campaign.
			Assert.All(Dir.cm.currentTriggers, t => Assert.True(t.firedAtDay <= 1));
			Assert.Equal(new[] { 1, 2, 3 }, Dir.gm.teamArdalean.armies.Values.OrderBy(n => n));
			Assert.Equal(80, Dir.gm.teamArdalean.GetSoldierCount());
			// The restart also rewrites the saved campaign in PlayerPrefs.
			Assert.Contains("\"dayNumber\":1,", PlayerPrefs.GetString("Campaign"));

			// Restarted again in the same frame: the destroyed armies leave their numbers and soldiers at once.
			Dir.cm.InitCampaign(false);
			// The same numbers and soldier count show that the armies of the previous campaign
			// left nothing behind.
			Assert.Equal(new[] { 1, 2, 3 }, Dir.gm.teamArdalean.armies.Values.OrderBy(n => n));
			Assert.Equal(80, Dir.gm.teamArdalean.GetSoldierCount());
		}
	}

	// The campaign as plain text: the day, the gold, the owners, and each army's place, tasks and soldiers.
	static string Campaign()
	{
		// The whole text must match before and after a load, so every field that a save should
		// keep is included here.
		string text = "day " + Dir.cm.dayNumber + " " + Owners();
		foreach (FenvizoTeam team in new[] { Dir.gm.teamArdalean, Dir.gm.teamChedirrean })
		{
			text += "\n" + team.teamName + " gold " + team.gold;
			foreach (FenvizoArmy a in team.armies.Keys.OrderBy(a => a.name))
			{
				StrategicRoute route = a.GetCurrentRoute();
				// An army on the move has no current area, so its route ends, its destination and
				// the distance traveled stand in place of the area.
				text += "\n" + a.name + " at " + (a.GetCurrentArea() != null ? a.GetCurrentArea().name
					: route.fromArea.name + "-" + route.toArea.name + " to " + a.GetCurrentDestination().name + " " + a.GetCurrentRouteTraveled());
				// Tasks marked delete are left out, since they are no longer part of the army's
				// orders.
				text += " tasks " + string.Join(",", a.assignedTasks.Where(t => !t.delete).Select(t => t.taskType + " " + t.proportionTime + " " + t.isPersistentTask + " " + t.done + " " + (t.taskTarget == null ? "-" : t.taskTarget.name)));
				// Dead soldiers are dropped, so only the living soldiers must survive the load.
				List<FenvizoSoldier> soldiers = Enumerable.Range(0, a.SoldierCount).Select(a.GetSoldier).Where(s => !s.IsDead()).ToList();
				text += " soldiers " + soldiers.Count + ": " + string.Join(" ", soldiers.Select(s =>
					s.Shooter.GetSkill() + "/" + s.Health.GetSkill() + "/" + s.Health.health + "/" + s.Health.maxHealth + "/" + s.Health.wounds + "/" + s.Motor.walkingSpeed));
			}
		}
		return text;
	}

	/// <summary>
	/// Saves in the middle of a day and checks that a new start restores the same campaign, routes
	/// and wounds included.
	/// </summary>
	[Fact]
	public void SaveThenLoadGivesBackTheSameCampaign()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			run.Do("click StartCampaign", "wait 5", "key Return", "wait 2");
			PlayDay(run);
			// NextDay is followed by only one second of waiting, so the save falls in the middle
			// of the day.
			run.Do("tap ArdaleanArmy1", "wait 1", "tap Echtiadel", "wait 1", "click Attack Echtiadel", "wait 1", "click NextDay", "wait 1");
			// These two checks make sure the save covers an army on a route and a wounded soldier,
			// not just idle, healthy armies.
			Assert.Contains(Dir.gm.teamArdalean.armies.Keys, a => a.GetCurrentRoute() != null);
			Assert.Contains(Dir.gm.teamArdalean.armies.Keys, a => Enumerable.Range(0, a.SoldierCount).Any(i => a.GetSoldier(i).Health.wounds > 0));
			SaveLoad.SaveGame();
			string saved = Campaign();

			GameRun again = new GameRun(run.Server, run.Prefs);
			again.Do("wait 1", "key Escape", "wait 6");
			Assert.Equal(saved, Campaign());

			// A saved route between areas that the map does not join is not entered.
			FenvizoArmy army = Dir.gm.teamArdalean.armies.Keys.First(a => a.GetCurrentArea() != null);
			// The route is built with half of it traveled.
			army.SetTravelLocation(army.GetCurrentArea(), Dir.map.GetArea("Vorckin"), 0.5f);
			Assert.Null(army.GetCurrentRoute());
		}
	}

	/// <summary>
	/// Lets the enemy AI give orders, then simulates a day and checks that the armies accepted
	/// those orders.
	/// </summary>
	[Fact]
	public void TheEnemyAIsOrdersAreAcceptedByTheArmies()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			FenvizoTeam team = Dir.gm.teamChedirrean;
			// Each enemy army is set to 0, so the AI may order all of them right away.
			foreach (FenvizoArmy army in team.armies.Keys) army.uncontrollableForAITillDay = 0;
			// The console is captured, and then restored in finally even if the coroutine or the
			// simulation throws.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try
			{
				Dir.cm.StartCoroutine(team.GetComponent<FenvizoTeamAI>().ControlArmies());
				run.Do("wait 1");
				Dir.cm.SimulateDay();
			}
			finally
			{
				Console.SetOut(console);
			}
			// No log line may name FenvizoArmy, the sign that an army refused or failed an order.
			Assert.DoesNotContain("FenvizoArmy", log.ToString());
			List<FenvizoArmy> ordered = team.armies.Keys.Where(a => a.GetCurrentDestination() != null).ToList();
			Assert.NotEmpty(ordered);
			// Every ordered army is heading to one end of its current route.
			Assert.All(ordered, a => Assert.Contains(a.GetCurrentDestination(), new[] { a.GetCurrentRoute().fromArea, a.GetCurrentRoute().toArea }));
		}
	}

	/// <summary>
	/// Checks the battle rewards and the daily budget against their formulas, using two armies
	/// built for the test.
	/// </summary>
	[Fact]
	public void BattleRewardsAndDailyCostsFollowTheirFormulas()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			CampaignManager cm = Dir.cm;
			FenvizoTeam ardalean = Dir.gm.teamArdalean, chedirrean = Dir.gm.teamChedirrean;
			// Six soldiers win against ten: the winner loses 2 and the loser loses all 10.
			FenvizoArmy winner = ardalean.CreateArmy(), loser = chedirrean.CreateArmy();
			winner.AddSoldiers(6);
			loser.AddSoldiers(10);
			ardalean.ArmyInBattle = winner;
			chedirrean.ArmyInBattle = loser;
			for (int i = 0; i < 2; i++) winner.OnSoldierDeath(null);
			for (int i = 0; i < 10; i++) loser.OnSoldierDeath(null);

			// Gold reward = 10 killed × 25 × (1 + the loser's average skill). At skill 0 that
			// would be 250.
			Assert.Equal(10 * 25f * (1 + loser.GetAverageSkill()), cm.GetGoldRewardFromBattle(), 3);
			ardalean.diamondKillScore = 15;
			Assert.Equal(1, cm.GetDiamondRewardFromBattle(true));   // (15 + 10 killed - 2 lost) / 20
			// Of the 23 points, 20 buy one diamond, and the remaining 3 stay in the kill score.
			Assert.Equal(3, ardalean.diamondKillScore);
			Assert.Equal(0, cm.GetDiamondRewardFromBattle());
			Dir.ic.BattleKills = 3;
			Dir.ic.BattleDeaths = 0;
			// With 3 kills and no deaths, the survival bonus is 400 gold.
			Assert.Equal(400f, cm.GetSurvivalBonusGoldRewardFromBattle());
			winner.AssignBestSoldierForPlayer();
			// Skill is pushed from 0 to its top through huge kill and training counts, so the
			// soldier jumps the full range of levels.
			Dir.ic.battleStartSkill = 0f;
			winner.PlayersSoldier.Shooter.kills = 1000000;
			winner.PlayersSoldier.Shooter.UpdateSkill();
			winner.PlayersSoldier.Health.trainingDaysDone = 1000000;
			winner.PlayersSoldier.Health.UpdateSkill();
			Assert.Equal(5, cm.GetLevelUpBonusDiamondRewardFromBattle());   // rookie to hero
			Dir.ic.BattleDeaths = 1;
			// A single death takes away both the survival bonus and the level-up bonus.
			Assert.Equal(0f, cm.GetSurvivalBonusGoldRewardFromBattle());
			Assert.Equal(0, cm.GetLevelUpBonusDiamondRewardFromBattle());

			// Daily income per owned area = wellfare × 10 × population × 1000 / 365.
			float income = Dir.map.owners.Where(o => o.Value == chedirrean).Sum(o => o.Key.wellfare * 10f * o.Key.population * 1000 / 365);
			// Per army: (100 + 30 per soldier) × (1 + connection cost factor) + soldiers × average
			// skill × 10. With 10 soldiers, a factor of 0 and skill 0, that is 400.
			float salaries = chedirrean.armies.Keys.Sum(a => (100 + 30 * a.SoldierCount) * (1 + a.GetProviderConnectionCostFactor()) + a.SoldierCount * a.GetAverageSkill() * 10);
			float gold = chedirrean.gold;
			chedirrean.DailyCapitalManagement();
			// Income minus the discounted salaries, compared with no decimal places.
			Assert.Equal(gold + income - salaries * (1 - chedirrean.goldExpenseDiscountFactor), chedirrean.gold, 0);
		}
	}
}
