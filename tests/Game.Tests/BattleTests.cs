/*
 * Each test opens a fresh GameRun at the start menu and drives the game through run.Do, which
 * takes typed commands such as click, wait, key, swipe, tap and screen. The tests check the text
 * that the screen command returns, together with game state read through the static Dir,
 * Time.timeScale and Share.Instance. The assembly runs the tests one after another, since all of
 * them share this static game state. StartBattle brings a test to the first battle's controls
 * menu. Soldiers and OnField list soldiers lazily, so each enumeration reads the armies as they
 * are at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ElriNex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Jobs 3, 4, 5 and 15 (quick match lobby, real-time battle, battle result, screenshot and share) run from the start menu
// on typed commands; the battle rules (damage, magazine, pickups) and the quick match reward and cost formulas.
public class BattleTests
{
	/// <summary>
	/// These are the scenes a quick match may load; Job3 requires the loaded level to be one of
	/// them.
	/// </summary>
	static readonly string[] Levels = { "BorderArea2", "IndustrialStreet1", "HighTechBase1", "ArdaleanForest1", "CountrySide2",
		"HighTechBase3", "HighTechBase2", "country-2vs1", "CrossRoads" };

	// The lobby, the match started, the first battle's controls menu open (the game paused there).
	static void StartBattle(GameRun run)
	{
		run.Do("click StartQuickMatch", "wait 1", "click StartMatch", "wait 4");
	}

	/// <summary>
	/// Lazy, and it includes dead and inactive soldiers; SoldierCount is read again on each step.
	/// </summary>
	static IEnumerable<FenvizoSoldier> Soldiers(FenvizoArmy army)
	{
		for (int i = 0; i < army.SoldierCount; i++) yield return army.GetSoldier(i);
	}

	/// <summary>
	/// Dir.qmm and each soldier's state are read only when the result is enumerated, so every call
	/// reflects the field at that moment.
	/// </summary>
	static IEnumerable<FenvizoSoldier> OnField()
	{
		return Soldiers(Dir.qmm.ArdaleanArmy).Concat(Soldiers(Dir.qmm.ChedirreanArmy)).Where(s => s.gameObject.activeInHierarchy && !s.IsDead());
	}

	[Fact]
	public void Job3LobbyHiresWithGoldAndDiamondsSkipsTheOpponentAndStartsTheMatch()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			string screen = run.Do("click StartQuickMatch", "wait 2", "screen");
			QuickMatchManager qmm = Dir.qmm;
			int soldiers = qmm.ArdaleanArmy.SoldierCount;
			float gold = Dir.cm.playersTeam.gold;
			Assert.Contains("ardaleanCounter: " + soldiers, screen);
			Assert.Contains("chedirreanCounter: " + qmm.ChedirreanArmy.SoldierCount, screen);
			Assert.Contains("goldCounter: " + gold, screen);

			// One GoldHire adds 10 soldiers for 1000 gold, the defaults that the formula test
			// checks.
			run.Do("click GoldHire", "wait 1");
			Assert.Equal(soldiers + 10, qmm.ArdaleanArmy.SoldierCount);
			Assert.Equal(gold - 1000, Dir.cm.playersTeam.gold);

			// With 25 diamonds, one hire costs 10 and leaves 15.
			Dir.Player.Diamonds = 25;
			run.Do("click DiamondsHire", "wait 1");
			Assert.Equal(soldiers + 20, qmm.ArdaleanArmy.SoldierCount);
			Assert.Equal(15, Dir.Player.Diamonds);
			// Nine diamonds are fewer than the 10 needed, so the buy window opens instead and the
			// army stays the same.
			Dir.Player.Diamonds = 9;
			Assert.Contains("window BuyMenuController", run.Do("click DiamondsHire", "wait 1", "screen"));
			Assert.Equal(soldiers + 20, qmm.ArdaleanArmy.SoldierCount);
			Assert.Contains("window QuickMatchMenuController", run.Do("key Escape", "wait 1", "screen"));

			// This keeps the old opponent so that the test can see it destroyed; the == comparison
			// lets UnityEngine.Object's operator count a destroyed object as null, which
			// Assert.Null would not.
			FenvizoArmy enemy = qmm.ChedirreanArmy;
			int skipCost = qmm.GetSkipCost();
			gold = Dir.cm.playersTeam.gold;
			screen = run.Do("click SkipMatch", "wait 2", "screen");
			Assert.True(enemy == null);
			Assert.Equal(gold - skipCost, Dir.cm.playersTeam.gold);
			Assert.InRange(qmm.ChedirreanArmy.SoldierCount, 10, 99);
			Assert.Contains("chedirreanCounter: " + qmm.ChedirreanArmy.SoldierCount, screen);

			run.Do("click StartMatch", "wait 2");
			Assert.Contains(Application.loadedLevelName, Levels);
			Assert.Equal(GameManager.GameMode.QuickGameBattle, Dir.gm.CurrentMode);
			Assert.Equal(1, Dir.Player.QMNumber);
		}
	}

	[Fact]
	public void Job4SoldiersSpawnFightAndPickUpBoxesThePlayerWalksBySwipeAndShootsByTapThePauseMenuResumesAndAborts()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			run.Do("click StartQuickMatch", "wait 1", "click GoldHire", "wait 1", "click StartMatch");
			// StartMatch is sent with no wait, then the test polls at most 20 times, every 0.1 s,
			// until a soldier appears.
			for (int i = 0; i < 20 && !OnField().Any(); i++) run.Do("wait 0.1");
			GameObject[] spawns = GameObject.FindGameObjectsWithTag("Respawn");
			foreach (FenvizoSoldier s in OnField())
			{
				Vector3 p = s.transform.position;
				// Only x and z are compared, each within the Respawn collider's extent plus a
				// margin of 1 unit; y is ignored.
				Assert.Contains(spawns, a => Math.Abs(p.x - a.GetComponent<Collider>().bounds.center.x) <= a.GetComponent<Collider>().bounds.extents.x + 1
					&& Math.Abs(p.z - a.GetComponent<Collider>().bounds.center.z) <= a.GetComponent<Collider>().bounds.extents.z + 1);
			}
			// This snapshot lets a later check tell reinforcements apart from the first wave.
			HashSet<FenvizoSoldier> spawnedFirst = new HashSet<FenvizoSoldier>(OnField());

			Assert.Contains("window ControlsSelectMenuController", run.Do("wait 3", "screen"));
			Assert.Equal(0f, Time.timeScale);
			run.Do("click Continue", "wait 0.5");
			FenvizoSoldier player = Dir.ic.Target;
			// a swipe towards the nearest enemy walks the soldier that way (screen x and y are the ground's x and z)
			Func<Vector3> towardsEnemy = () => OnField().Where(s => s.army == Dir.qmm.ChedirreanArmy).Select(s => s.transform.position - player.transform.position)
				.Select(d => new Vector3(d.x, 0, d.z)).OrderBy(d => d.sqrMagnitude).First().normalized;
			// The offsets are 400 pixels times the unit direction's x and z, truncated; a
			// direction of (0.6, 0, 0.8) gives "swipe 640 360 240 320".
			Func<Vector3, string> swipe = way => "swipe 640 360 " + (int) (400 * way.x) + " " + (int) (400 * way.z);
			Vector3 start = player.transform.position, firstWay = towardsEnemy();
			run.Do(swipe(firstWay), "wait 1");
			// The soldier must have moved more than 1.5 units along the first direction in one
			// second.
			Assert.True(Vector3.Dot(player.transform.position - start, firstWay) > 1.5f);
			int shots = player.Shooter.shotsFired;
			// on until the camera sees an enemy, who is tapped
			for (int i = 0; i < 20 && !OnField().Any(s => s.army == Dir.qmm.ChedirreanArmy && run.Do("tap " + s.name) == ""); i++) run.Do(swipe(towardsEnemy()), "wait 0.5");
			run.Do("wait 2");
			Assert.True(player.Shooter.shotsFired > shots);

			Assert.Contains("ardaleanCount: " + Dir.qmm.ArdaleanArmy.LiveSoldiers, run.Do("screen"));
			Assert.Contains("window InGameMenuController", run.Do("click ShowInGameMenu", "wait 0.5", "screen"));
			Assert.Equal(0f, Time.timeScale);
			run.Do("click Continue", "wait 0.5");
			Assert.Equal(1f, Time.timeScale);

			// The loop runs at most 60 rounds of 2 s. The flags are OR-ed, so each event only has
			// to happen once. A box counts as collected once a tracked WeaponBox compares equal to
			// null, meaning it was destroyed.
			HashSet<WeaponBox> boxes = new HashSet<WeaponBox>();
			bool aiKilled = false, boxCollected = false, reinforced = false;
			for (int i = 0; i < 60 && !(aiKilled && boxCollected && reinforced); i++)
			{
				run.Do("wait 2");
				boxCollected |= boxes.Any(b => b == null);
				boxes.UnionWith(Object.FindObjectsOfType<WeaponBox>());
				aiKilled |= Soldiers(Dir.qmm.ArdaleanArmy).Concat(Soldiers(Dir.qmm.ChedirreanArmy)).Any(s => s != player && s.Shooter.kills > 0);
				reinforced |= OnField().Any(s => !spawnedFirst.Contains(s));
			}
			Assert.True(aiKilled && boxCollected && reinforced);

			// Aborting counts as a loss and removes every live Ardalean soldier.
			string screen = run.Do("click ShowInGameMenu", "wait 0.5", "click AbortBattle", "wait 5", "screen");
			Assert.Contains("window BattleFinishedMenuController", screen);
			Assert.Contains("headingText: Ardalean LOST!", screen);
			Assert.Equal(0, Dir.qmm.ArdaleanArmy.LiveSoldiers);
		}
	}

	[Fact]
	public void Job5TheBattleEndsWithTheWinnerItsRecordAndRewardsAndContinueReturnsToTheLobby()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			// Three soldiers on each side keep the battle short.
			Dir.Player.QMSoldiers = (AntiRenletecInt)3;
			Dir.Player.QMEnemies = (AntiRenletecInt)3;
			StartBattle(run);
			run.Do("click Continue");
			FenvizoArmy own = Dir.qmm.ArdaleanArmy, enemy = Dir.qmm.ChedirreanArmy;
			Assert.Equal(3, own.SoldierCount);
			string screen = "";
			// The test polls for up to 60 × 5 s for the end window, then waits 2 s more before
			// reading the final screen.
			for (int i = 0; i < 60 && !screen.Contains("window BattleFinishedMenuController"); i++) screen = run.Do("wait 5", "screen");
			run.Do("wait 2");
			screen = run.Do("screen");

			bool won = own.LiveSoldiers > 0;
			// Exactly one side must have survivors.
			Assert.True(won != (enemy.LiveSoldiers > 0));
			Assert.Equal(won ? Dir.gm.teamArdalean : Dir.gm.teamChedirrean, Dir.gm.GetWinningTeam());
			// Both counts come from soldier totals; for example, 3 enemies with 1 still alive give
			// killed = 2.
			int killed = enemy.SoldierCount - enemy.LiveSoldiers, lost = own.SoldierCount - own.LiveSoldiers;
			Assert.Contains("headingText: Ardalean " + (won ? "WON!" : "LOST!"), screen);
			Assert.Contains("killsCounter: " + killed, screen);
			Assert.Contains("lossesCounter: " + lost, screen);
			// On a loss the rewards are taken as 0, so the gold and diamond checks after Continue
			// hold for either outcome.
			int goldReward = won ? Dir.qmm.GetGoldReward() : 0, diamondReward = won ? Dir.cm.GetDiamondRewardFromBattle(false) : 0;
			if (won)
			{
				Assert.Contains("goldLootCounter: " + goldReward, screen);
				Assert.Contains("diamondLootCounter: " + diamondReward, screen);
			}
			Assert.Equal(1, Dir.Player.battlesTotal);
			Assert.Equal(won ? 1 : 0, Dir.Player.battlesWon);
			Assert.Equal(killed, Dir.Player.TeamKills);
			// A score is checked only when there were kills, and Single requires exactly one score
			// on the server.
			if (killed > 0)
			{
				Assert.Equal(killed, run.Server.scores.Single().value);
			}

			float gold = Dir.cm.playersTeam.gold;
			int diamonds = Dir.Player.Diamonds;
			screen = run.Do("click Continue", "wait 3", "screen");
			Assert.Contains("window QuickMatchMenuController", screen);
			Assert.Equal(gold + goldReward, Dir.cm.playersTeam.gold);
			Assert.Equal(diamonds + diamondReward, Dir.Player.Diamonds);
			// After a loss the army is reset to one soldier, and in either case the saved
			// QMSoldiers must match the new count.
			Assert.Equal(won ? own.LiveSoldiers : 1, Dir.qmm.ArdaleanArmy.SoldierCount);
			Assert.Equal(Dir.qmm.ArdaleanArmy.SoldierCount, Dir.Player.QMSoldiers.ReadValue());
			Assert.True(enemy == null);
			Assert.Contains("ardaleanCounter: " + Dir.qmm.ArdaleanArmy.SoldierCount, screen);
		}
	}

	[Fact]
	public void Job15TheBattleEndScreenshotIsCapturedAndSharingFailsCleanlyOnTheDevice()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			StartBattle(run);
			run.Do("click Continue", "wait 1");
			int count = Share.Instance.battleScreenshotsCount;
			// The second request comes while the first is still in progress, and both must be
			// counted.
			Share.Instance.CaptureBattleScreenshot(); // asked while the first one is still being taken
			Share.Instance.CaptureBattleScreenshot();
			run.Do("wait 0.5");
			Assert.Equal(count + 2, Share.Instance.battleScreenshotsCount);
			Assert.Contains("window BattleFinishedMenuController", run.Do("click ShowInGameMenu", "wait 0.5", "click AbortBattle", "wait 5", "screen"));
			Assert.True(Share.Instance.battleScreenshotsCount >= 1);
			Assert.True(Share.Instance.activeBattleTexture.IsCreated());

			string png = Path.Combine(Application.persistentDataPath, "fenvizo.png");
			// Deleting the old file first means the size check proves that a new file was written.
			File.Delete(png);
			Share.Instance.watermark = new Texture2D(8, 8, TextureFormat.RGBA32, false);
			Share.Instance.watermark.SetPixels(Enumerable.Repeat(Color.white, 64).ToArray(), 0);
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			// Debug output goes to Console, so it is captured here; finally restores the console
			// even if the command throws.
			Console.SetOut(log);
			try { run.Do("click ShareScreenshot", "wait 1"); }
			finally { Console.SetOut(console); }
			Assert.True(new FileInfo(png).Length > 0);
			// The data after the first 41 bytes is inflated as one zlib stream into Screen.height
			// rows, each one filter byte followed by three bytes per pixel.
			byte[] file = File.ReadAllBytes(png), rows = new byte[Screen.height * (1 + Screen.width * 3)];
			using (ZLibStream z = new ZLibStream(new MemoryStream(file, 41, file.Length - 41), CompressionMode.Decompress)) z.ReadExactly(rows);
			// PNG rows run from the top, so row height − 16 is screen y 15 counted from the
			// bottom, and byte 1 + 15 × 3 is the red value of pixel x 15.
			Assert.Equal(255, rows[(Screen.height - 16) * (1 + Screen.width * 3) + 1 + 15 * 3]); // the white logo over the black screenshot, at (15, 15)
			Assert.Contains("LaunchShare", log.ToString());
			Assert.DoesNotContain("Exception", log.ToString());
			BattleFinishedMenuController menu = (BattleFinishedMenuController) Dir.mm.battleFinishedMenu;
			Assert.True(menu.continueButton.gameObject.activeSelf);
			Assert.Contains("window QuickMatchMenuController", run.Do("click Continue", "wait 3", "screen"));
		}
	}

	/// <summary>
	/// This counts the OnDamageReceived messages that reach its object.
	/// </summary>
	class DamageCounter : MonoBehaviour
	{
		public int calls;
		void OnDamageReceived(float amount) { calls++; }
	}

	[Fact]
	public void DamageMakesASoldierFaintThenDieAndTheArmyCountsTheDeadAndTheKiller()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			Dir.Player.QMEnemies = (AntiRenletecInt)5;
			StartBattle(run);
			run.Do("click Continue", "wait 0.5");
			FenvizoSoldier victim = OnField().First(s => s.army == Dir.qmm.ChedirreanArmy && !s.IsFainted());
			FenvizoSoldier killer = OnField().First(s => s.army == Dir.qmm.ArdaleanArmy);
			int live = victim.army.LiveSoldiers, kills = killer.Shooter.kills;
			float health = victim.Health.health;

			// With the third argument equal to the victim's faintLimit, 10 damage makes the
			// soldier faint but not die, and the live count stays the same.
			victim.Health.OnDamage(10, 0, victim.Health.faintLimit, Vector3.forward, killer.gameObject);
			Assert.True(victim.IsFainted());
			Assert.False(victim.IsDead());
			Assert.Equal(health - 10, victim.Health.health);
			Assert.Equal(live, victim.army.LiveSoldiers);

			victim.Health.OnDamage(1000, 0, 0, Vector3.forward, killer.gameObject);
			Assert.True(victim.IsDead());
			Assert.Equal(live - 1, victim.army.LiveSoldiers);
			Assert.Equal(kills + 1, killer.Shooter.kills);
			// A second lethal hit on a dead soldier must not lower the live count again.
			victim.Health.OnDamage(1000, 0, 0, Vector3.forward, killer.gameObject);
			Assert.Equal(live - 1, victim.army.LiveSoldiers);

			// An explosion hurts a soldier once, though he carries two colliders.
			FenvizoSoldier hurt = OnField().First(s => s.army == victim.army);
			// The added BoxCollider gives the soldier a second collider for the explosion to find.
			hurt.gameObject.AddComponent<BoxCollider>();
			DamageCounter hits = hurt.gameObject.AddComponent<DamageCounter>();
			// The Rocket Launcher's explosion is spawned 3.5 units above the soldier and credited
			// to the killer's Shooter.
			ExplosionAffector explosion = (ExplosionAffector) Object.Instantiate(Dir.gm.allWeapons.Single(w => w.name == "Rocket Launcher").bulletPrefab.explosionPrefab,
				hurt.transform.position + 3.5f * Vector3.up, Quaternion.identity);
			explosion.shooter = killer.Shooter;
			run.Do("wait 0.1");
			Assert.Equal(1, hits.calls);

			// An enemy where the pause button covers the ground disables it until he dies; he stays where he fell.
			FenvizoSoldier near = victim.army.GetLiveSoldier(victim.army.LiveSoldiers - 1);
			// The pause button's world position is projected to the screen, and a ray through that
			// point meets the y = 0 plane; spawnYOffset then lifts the soldier back onto the
			// ground.
			Ray ray = Dir.Cam.ScreenPointToRay(Dir.Cam.WorldToScreenPoint(Dir.bhud.pauseButton.transform.position));
			float distance;
			new Plane(Vector3.up, Vector3.zero).Raycast(ray, out distance);
			near.transform.position = ray.GetPoint(distance) + near.spawnYOffset * Vector3.up;
			run.Do("wait 0.1");
			Assert.False(Dir.bhud.pauseButton.interactable);
			Vector3 fell = near.transform.position;
			near.Health.OnDamage(1000, 0, 0, Vector3.forward, killer.gameObject);
			run.Do("wait 0.2");
			Assert.True(Dir.bhud.pauseButton.interactable);
			Assert.Equal(fell, near.transform.position);
		}
	}

	class OutOfAmmoCounter : MonoBehaviour
	{
		public int calls;
		void WeaponOutOfAmmo() { calls++; }
	}

	[Fact]
	public void MagazineEmptiesByFiringReloadsFromTheAmmoGivenAndRunsOut()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			// This is a bare holder outside any army, so only the weapon's own timing drives the
			// shots.
			GameObject holder = new GameObject("Holder");
			Shooter shooter = holder.AddComponent<Shooter>();
			OutOfAmmoCounter counter = holder.AddComponent<OutOfAmmoCounter>();
			Weapon weapon = (Weapon) Object.Instantiate(Dir.gm.allWeapons.Single(w => w.name == "Pistol"));
			weapon.shooter = shooter;
			weapon.shootRotationTransform = weapon.transform;
			shooter.WeaponInUse = weapon;

			// Reload(100) fills one magazine and returns the number of bullets loaded,
			// magazineSize.
			Assert.Equal(weapon.magazineSize, weapon.Reload(100, false));
			Assert.True(weapon.IsReloading());
			weapon.Firing = true;
			// While reloading, a weapon set to fire shoots nothing.
			run.Do("wait " + (weapon.reloadTime - 0.2f));
			Assert.Equal(0, shooter.shotsFired);
			// A full magazine empties at frequency shots per second; a magazine of 12 at frequency
			// 4 would take 3 s, and 0.5 s more is added as a margin.
			run.Do("wait " + (0.5f + weapon.magazineSize / weapon.frequency));
			Assert.Equal(weapon.magazineSize, shooter.shotsFired);
			Assert.Equal(0, weapon.Bullets);
			Assert.Equal(1, counter.calls);

			// Given less than a magazine, Reload loads only what it is given and returns that
			// amount.
			Assert.Equal(5, weapon.Reload(5, false));
			run.Do("wait " + (weapon.reloadTime + 5 / weapon.frequency + 0.5f));
			Assert.Equal(weapon.magazineSize + 5, shooter.shotsFired);
			Assert.Equal(2, counter.calls);
			// With no ammo, setting Firing sends WeaponOutOfAmmo at once, without any wait.
			Assert.Equal(0, weapon.Reload(0, false));
			weapon.Firing = true;
			Assert.Equal(3, counter.calls);
		}
	}

	[Fact]
	public void AHealthBoxGivesItsHealthToTheSoldierWhoComesToIt()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			StartBattle(run);
			// The game is paused in the controls menu: nobody moves; the player's soldier is taken to the corner farthest from the others.
			FenvizoSoldier player = Dir.ic.Target;
			Bounds level = Dir.gm.levelBounds;
			// Of the four corners, each inset 2 units from the level bounds, the test picks the
			// one whose nearest other soldier is farthest away.
			player.transform.position = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.Select(z => new Vector3(level.center.x + x * (level.extents.x - 2), player.spawnYOffset, level.center.z + z * (level.extents.z - 2))))
				.OrderByDescending(corner => OnField().Where(s => s != player).Min(s => (s.transform.position - corner).magnitude)).First();
			Assert.DoesNotContain(OnField(), s => s != player && (s.transform.position - player.transform.position).magnitude < 5);

			player.Health.health = 20;
			WeaponBox healthBox = (WeaponBox) Object.Instantiate(player.army.healtBoxPrefab, player.transform.position, Quaternion.identity);
			run.Do("wait 0.1");
			Assert.True(healthBox == null);
			// Health is capped at maxHealth; for example, 20 plus a 50-point box under a cap of
			// 100 gives 70.
			Assert.Equal(Mathf.Min(20 + player.army.healtBoxPrefab.health, player.Health.maxHealth), player.Health.health);
		}
	}

	[Fact]
	public void QuickMatchHireSkipRewardAndEnemyWeaponFormulas()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			run.Do("click StartQuickMatch", "wait 1");
			QuickMatchManager qmm = Dir.qmm;
			FenvizoArmy own = qmm.ArdaleanArmy;
			Assert.Equal(10, qmm.hireSizeGold);
			Assert.Equal(1000, qmm.soldierHireCostGold);
			Assert.Equal(10, qmm.soldierHireCostDiamonds);
			// The skip cost is 20 gold for each own soldier.
			Assert.Equal(own.SoldierCount * 20, qmm.GetSkipCost());
			qmm.RewardLuckFactor = 1.1f;
			// The reward is 120 gold per enemy soldier times the luck factor, truncated; 10
			// enemies give 10 × 120 × 1.1, about 1320 before truncation.
			Assert.Equal((int) (qmm.ChedirreanArmy.SoldierCount * 120 * 1.1f), qmm.GetGoldReward());
			Assert.InRange(qmm.ChedirreanArmy.SoldierCount, 10, 19);

			// hired up to the cap: the new soldiers are all trained alike, and the others are not trained again
			own.AddSoldiers(own.maxSoldiers - own.SoldierCount - 14, Dir.cm.playersTeam.weapons);
			run.Do("click GoldHire", "wait 1");
			List<int> shots = Soldiers(own).Select(s => s.Shooter.shotsFired).ToList();
			// The 10 soldiers just hired must all show the same shotsFired.
			Assert.All(shots.Skip(shots.Count - 10), n => Assert.Equal(shots.Last(), n));
			Assert.Equal(4, qmm.hireSizeGold);
			Assert.Equal(400, qmm.soldierHireCostGold);
			Assert.Equal(4, qmm.soldierHireCostDiamonds);
			Dir.Player.Diamonds = 4;
			run.Do("click DiamondsHire", "wait 1");
			Assert.Equal(own.maxSoldiers, own.SoldierCount);
			// Soldiers hired earlier keep their shot counts when more are hired.
			Assert.Equal(shots, Soldiers(own).Take(shots.Count).Select(s => s.Shooter.shotsFired));

			List<Weapon> all = Dir.gm.allWeapons;
			// The enemy weapon count is checked at these points only: 0 and 5 give one weapon, 6
			// and 13 give two, 14 gives three, and 1000 gives at most six.
			Assert.Equal(all.Take(1), qmm.GetEnemyWeapons(0));
			Assert.Equal(all.Take(1), qmm.GetEnemyWeapons(5));
			Assert.Equal(all.Take(2), qmm.GetEnemyWeapons(6));
			Assert.Equal(all.Take(2), qmm.GetEnemyWeapons(13));
			Assert.Equal(all.Take(3), qmm.GetEnemyWeapons(14));
			Assert.Equal(all.Take(Math.Min(6, all.Count)), qmm.GetEnemyWeapons(1000));
		}
	}
}
