/*
 * Runs the menu jobs (weapons, purchases, ads, settings, profile, top lists and prompts) through
 * typed GameRun commands. Each test checks the screen text, the Player state and the accounts and
 * scores kept by GameServer. Boot lets a test share one server across starts or pick the prefs
 * file. Console output is captured where the device calls have to be seen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ElriNex;
using UnityEngine;
using Xunit;

// Jobs 8 to 14 (weapons, purchases, ads, settings and controls, profile and accounts, top lists, prompts), run from the
// start menu on typed commands as src/GameStart.cs runs them, against the web services stand-in.
public class MenuJobTests
{
	/// <summary>
	/// Like GameRun.AtStartMenu, but on a server the caller made. That server is stopped by the
	/// caller, or by disposing the run.
	/// </summary>
	static GameRun Boot(GameServer.Server server, string prefs = null)
	{
		GameRun run = new GameRun(server, prefs);
		run.Do("wait 1", "key Escape", "wait 6");
		return run;
	}

	static Weapon WeaponNamed(string name)
	{
		// Single throws unless exactly one weapon has the name.
		return Dir.gm.allWeapons.Single(w => w.name == name);
	}

	[Fact]
	public void Job8WeaponUnlocksWithDiamondsAndTooFewOpenTheBuyMenu()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			Weapon mg = WeaponNamed("Machine Gun");
			int diamonds = Dir.Player.Diamonds;
			// The message gives the shortfall as the weapon's cost minus the current diamonds.
			Assert.Contains("You need " + (mg.diamondCost - diamonds) + " more diamonds to unlock this weapon.", run.Do("click ShowWeaponInfo Machine Gun", "screen"));
			// With too few diamonds, pressing unlock opens the buy menu and changes nothing.
			Assert.Contains("window BuyMenuController", run.Do("click UnlockWeapon", "wait 1", "screen"));
			Assert.DoesNotContain(mg.weaponId, Dir.Player.UnlockedWeapons);
			Assert.Equal(diamonds, Dir.Player.Diamonds);

			run.Do("click Continue", "wait 1");
			Dir.Player.Diamonds = 60; // won in battles
			string screen = run.Do("click ShowWeaponInfo Machine Gun", "click UnlockWeapon", "wait 2", "screen");
			Assert.Contains("You have unlocked this weapon!", screen);
			// 60 diamonds fall to 40, so the unlock took 20.
			Assert.Equal(40, Dir.Player.Diamonds);
			Assert.Contains(mg.weaponId, Dir.Player.UnlockedWeapons);
			Assert.Contains(mg, Dir.cm.playersTeam.weapons);
			// The server account, found by the player's id, mirrors the new diamonds and the
			// unlocked weapon list.
			GameServer.Server.Account account = run.Server.accounts[Dir.Player.PublicId];
			Assert.Equal("40", account.pubData["dms"].ToString());
			Assert.Contains(mg.weaponId.ToString(), account.pubData["uw"].ToJsonString());
		}
	}

	[Fact]
	public void Job8LobbyAnnouncesWeaponsThatTheDiamondsReachAndTheEnemysNewWeapon()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			Weapon sniper = WeaponNamed("Sniper Rifle");
			Dir.Player.Diamonds = 55;
			string screen = run.Do("click StartQuickMatch", "wait 1", "screen");
			Assert.Contains("New weapon available!", screen);
			// 55 diamonds reach the 50 that the sniper rifle costs, so the lobby offers it, and
			// pressing Unlock leaves 5.
			Assert.Contains("You have enough diamonds to unlock the Sniper Rifle (50 diamonds)!", screen);
			Assert.Contains("window QuickMatchMenuController", run.Do("click Unlock", "wait 1", "screen"));
			Assert.Equal(5, Dir.Player.Diamonds);
			Assert.Contains(sniper.weaponId, Dir.Player.UnlockedWeapons);

			Dir.Player.QMNumber = 6; // the sixth match arms the enemy with the next weapon
			screen = run.Do("click StartMenu", "wait 1", "click StartQuickMatch", "wait 1", "screen");
			Assert.Contains("Chedirrean soldiers now fight with the Assault Rifle.", screen);
			// Continue closes the enemy weapon notice and returns to the lobby.
			Assert.Contains("window QuickMatchMenuController", run.Do("click Continue", "wait 1", "screen"));
		}
	}

	[Fact]
	public void Job9UnpaidPurchaseSaysItFailedAndGivesNothing()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			int diamonds = Dir.Player.Diamonds;
			string screen = run.Do("click ShowWeaponInfo Sniper Rifle", "click UnlockWeapon", "wait 1", "screen");
			// The buy menu lists five products, each at $0.01.
			Assert.Equal(5, Regex.Matches(screen, @"price\d+: \$0\.01").Count);
			screen = run.Do("click Buy500", "wait 1", "screen");
			Assert.Contains("The purchase failed.", screen);
			Assert.Contains("productText: 500 Diamonds", screen);
			// A failed purchase marks no purchase and adds no diamonds.
			Assert.False(Dir.Player.HasPurchases);
			Assert.Equal(diamonds, Dir.Player.Diamonds);

			screen = run.Do("click Continue", "wait 1", "screen");
			// Back in the weapon info, the shortfall is counted from the rifle's 50 diamonds.
			Assert.Contains("You need " + (50 - diamonds) + " more diamonds to unlock this weapon.", screen);
			// The failure is not kept in the list of failed purchases.
			Assert.Empty(Dir.iap.failedPurchases);
		}
	}

	[Fact]
	public void Job10NoAdIsEverReadySoNoVideoIsOfferedAndNoInterstitialShown()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			run.Do("click StartQuickMatch", "wait 1");
			QuickMatchMenuController lobby = (QuickMatchMenuController)Dir.mm.quickMatchMenu;
			int soldiers = Dir.qmm.ArdaleanArmy.SoldierCount;
			run.Do("click WatchAd", "wait 1");
			// No ad is ready, so the ad hire button stays disabled while the gold hire button
			// works, and no soldier is added.
			Assert.False(lobby.hireButtonAd.interactable);
			Assert.True(lobby.hireButtonGold.interactable);
			Assert.Equal(soldiers, Dir.qmm.ArdaleanArmy.SoldierCount);

			// A won battle (the game's own fast simulation) on a later start of a player without purchases: an
			// interstitial is asked for, and the device has none. The device stand-in logs what the game asks of it.
			Assert.False(Dir.Player.HasPurchases);
			// A later start of a player who has battled before is the case in which an
			// interstitial is asked for.
			Dir.gm.gameStartCount = 1;
			Dir.Player.battlesTotal = 1;
			Dir.gm.testMode = GameManager.TestMode.Winning;
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			string screen;
			try
			{
				// Captured around the match, so every device call the game makes is logged.
				screen = run.Do("click StartMatch", "wait 5", "click Continue", "wait 3", "screen");
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("isInterstitialAvailable", log.ToString());
			// Availability was asked, but nothing was displayed.
			Assert.DoesNotContain("displayInterstitial", log.ToString());
			Assert.Contains("window QuickMatchMenuController", screen);
		}
	}

	[Fact]
	public void Job11SoundSettingIsKeptTheFirstBattleAsksForTheControlsAndTheLeftStickMovesTheSoldier()
	{
		// One prefs file is shared by both runs, so the second start sees the settings of the
		// first.
		string prefs = Path.GetTempFileName();
		using (GameRun run = new GameRun(null, prefs))
		{
			run.Do("wait 1", "key Escape", "wait 6");
			Assert.Contains("Turn sounds off", run.Do("click ShowSettingsMenu", "wait 1", "screen"));
			Assert.Contains("Turn sounds on", run.Do("click ToggleSounds", "wait 1", "screen"));
			Assert.Equal(0f, AudioListener.volume);
			// The setting is written into the Config JSON in PlayerPrefs.
			Assert.Contains("\"volume\":0", PlayerPrefs.GetString("Config"));
			Assert.Contains("versionText: " + Dir.gm.GameVersion, run.Do("click GameInfo", "wait 1", "screen"));

			string screen = run.Do("click Continue", "wait 1", "click Continue", "wait 1", "click StartQuickMatch", "wait 1", "click StartMatch", "wait 4", "screen");
			Assert.Contains("window ControlsSelectMenuController", screen);
			// The first battle pauses time until a control type is chosen.
			Assert.Equal(0f, Time.timeScale);
			run.Do("click SelectDualSticks", "wait 1");
			Assert.Equal(FenvizoInputController.ControlType.DualSticks, Dir.ic.InputControlType);
			// Choosing dual sticks sets the type and lets time run again.
			Assert.Equal(1f, Time.timeScale);
			// the left joystick rests in the bottom left corner
			Vector3 start = Dir.ic.Target.transform.position;
			run.Do("swipe 65 65 60 0");
			// The swipe must move the soldier more than half a unit along x.
			Assert.True(Dir.ic.Target.transform.position.x - start.x > 0.5f);
		}
		using (GameRun again = new GameRun(null, prefs))
		{
			again.Do("wait 1", "key Escape", "wait 6");
			// Sound is still off at the next start, and the menu still offers to turn it on.
			Assert.Equal(0f, AudioListener.volume);
			Assert.Contains("Turn sounds on", again.Do("click ShowSettingsMenu", "wait 1", "screen"));
		}
	}

	[Fact]
	public void Job12NameAndCountryReachTheServerAnEmptyNameIsRefusedSocialSignInsFail()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			string guest = Dir.Player.PublicName;
			// "Al" has two letters, which is too short, so a hint appears.
			Assert.Contains("nameHint: Too short name!", run.Do("click ShowSettingsMenu", "wait 1", "click PlayerProfile", "wait 1", "type nameInputField Al", "screen"));
			// An empty name is refused, and the guest name stays.
			Assert.Contains("window SettingsMenuController", run.Do("type nameInputField", "click Continue", "wait 1", "screen"));
			Assert.Equal(guest, Dir.Player.PublicName);

			run.Do("click PlayerProfile", "wait 1", "type nameInputField Bob", "click Continue", "wait 1");
			// Choosing a nationality returns to the profile, and both the name and the country
			// reach the server account.
			Assert.Contains("window PlayerProfileMenuController", run.Do("click PlayerProfile", "wait 1", "click ChooseNationality", "wait 1", "click OnSelect FI", "wait 2", "screen"));
			GameServer.Server.Account account = run.Server.accounts[Dir.Player.PublicId];
			Assert.Equal("Bob", account.name);
			Assert.Equal("FI", account.pubData["country"].ToString());

			Assert.Contains("window PlayerProfileMenuController", run.Do("click LoginFacebook", "click LoginGooglePlayGames", "wait 2", "screen"));
			Assert.Null(Dir.Player.fbId);
			// With the sign-ins failed, no social id is set, neither on the device nor on the
			// server.
			Assert.Null(Dir.Player.gpgId);
			Assert.Null(account.fbId);
		}
	}

	// The sign-ins of the stand-ins fail, so the test signs in as FacebookManager and GPGManager do when they succeed.
	[Fact]
	public void Job12ASocialIdOfAnotherPlayerOffersToCombineThem()
	{
		GameServer.Server server = new GameServer.Server();
		server.Start(0);
		try
		{
			// The first start signs in with Google Play Games as "gpg-other", so the server holds
			// an account with that id.
			Boot(server);
			Dir.am.OnSocialLogin(Dir.Player, AuthMethod.GooglePlayGames, "gpg-other", null);
			// A second start with a fresh prefs file is a different player on the same server.
			GameRun run = Boot(server);
			string other = server.accounts.Values.Single(a => a.gpgId == "gpg-other").id;
			string mine = Dir.Player.PublicId;
			// Combining must add the diamonds of both accounts.
			int diamonds = Dir.Player.Diamonds + server.accounts[other].pubData["dms"].GetValue<int>();
			Dir.am.OnSocialLogin(Dir.Player, AuthMethod.Facebook, "fb-mine", null);
			run.Do("wait 2");
			// The current player now signs in with the other account's id, which brings the offer
			// to combine.
			Dir.am.OnSocialLogin(Dir.Player, AuthMethod.GooglePlayGames, "gpg-other", null);
			string screen = run.Do("wait 2", "screen");
			Assert.Contains("window PlayerCombineMenuController", screen);
			Assert.Contains("Do you want to combine", screen);

			Assert.Contains("window PlayerProfileMenuController", run.Do("click CombinePlayer", "wait 3", "screen"));
			// After combining, the player is the other account, with the summed diamonds. The
			// Facebook id moves to that account and off the old one.
			Assert.Equal(other, Dir.Player.PublicId);
			Assert.Equal(diamonds, Dir.Player.Diamonds);
			Assert.Null(Dir.Player.mvqAuthMethods);
			Assert.Equal("fb-mine", server.accounts[other].fbId);
			Assert.Null(server.accounts[mine].fbId);
			Assert.Equal(diamonds.ToString(), server.accounts[other].pubData["dms"].ToString());
		}
		finally
		{
			// The server is stopped here because this test did not build it through a disposed
			// GameRun.
			server.Stop();
		}
	}

	[Fact]
	public void Job13TopsShowWeeklyAndAllTimeTeamKillsWithThePlayersRank()
	{
		// Ten rivals score 13 to 22 in this week. The first of them also has 100 points from 30
		// days ago, which counts only in the all-time list.
		GameServer.Server server = new GameServer.Server();
		for (int i = 0; i < 10; i++)
		{
			server.scores.Add(new GameServer.Server.Score { playerId = "r" + i, playerName = "Rival" + i, scoreType = "teamkills", value = 13 + i, text = (13 + i).ToString(), performTime = DateTime.UtcNow });
		}
		server.scores.Add(new GameServer.Server.Score { playerId = "r0", playerName = "Rival0", scoreType = "teamkills", value = 100, text = "100", performTime = DateTime.UtcNow.AddDays(-30) });
		server.Start(0);
		using (GameRun run = Boot(server))
		{
			run.Do("click ShowSettingsMenu", "wait 1", "click PlayerProfile", "wait 1", "type nameInputField Bob", "click Continue", "wait 1", "click Continue", "wait 1");
			// 12 kills are set as unsent and then handed to HandleResult to be sent.
			Dir.Player.UnsentTeamKills = 12; // from a battle
			Dir.hsm.HandleResult();
			string screen = run.Do("wait 2", "click StartQuickMatch", "wait 1", "click ShowTops", "wait 1", "screen");
			Assert.Contains("headingText: Weekly Team Kills", screen);
			Assert.Contains("1. Rival9   22", screen);
			// 12 is below all ten rivals, so the player is 11th.
			Assert.Contains("11. Bob   12", screen);
			TopsMenuController tops = (TopsMenuController) Dir.mm.topsMenu; // not signed in: the game's own achievements button only
			Assert.True(tops.achievementsButton.gameObject.activeSelf);
			Assert.False(tops.socialAchievementsButton.gameObject.activeSelf || tops.socialLeaderboardsButton.gameObject.activeSelf);
			screen = run.Do("click NextTop", "wait 1", "screen");
			Assert.Contains("headingText: Alltime Team Kills", screen);
			// The all-time list totals the first rival's scores: 100 + 13 = 113.
			Assert.Contains("1. Rival0   113", screen);
			Assert.Contains("11. Bob   12", screen);
			Assert.Contains("window QuickMatchMenuController", run.Do("click Continue", "wait 1", "screen"));

			// The top lists are opened and closed 0.2 seconds later, while the window is still
			// moving in.
			run.Do("click ShowTops", "wait 0.2");
			tops = (TopsMenuController) Dir.mm.topsMenu;
			run.Do("click Continue", "wait 0.45"); // closed while still moving in: it moves out to the end
			// The close is not lost: the window is in its deactivating state.
			Assert.Equal(WindowController.WindowOperation.deactivating, tops.currentOperation);
		}
	}

	[Fact]
	public void Job14ObsoleteClientIsAskedToUpdate()
	{
		GameServer.Server server = new GameServer.Server();
		// The server requires version 1.7, so this client is asked to update right at the start
		// menu.
		server.minVersion = "1.7";
		server.Start(0);
		using (GameRun run = Boot(server))
		{
			string screen = run.Do("screen");
			Assert.Contains("window UpdateGameMenuController", screen);
			Assert.Contains("A new version of the game is available.", screen);
			screen = run.Do("click Cancel", "wait 2", "screen");
			Assert.Contains("window StartMenuController", screen);
			// Cancel dismisses the prompt, and the start menu is in front.
			Assert.DoesNotContain("UpdateGameMenuController", screen);
		}
	}

	[Fact]
	public void Job14AWonBattleOnALaterStartBringsTheRatingPrompt()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			Assert.Contains("window QuickMatchMenuController", run.Do("click StartQuickMatch", "wait 1", "screen"));
			// A later start of a player who has battled, five minutes of play skipped, a won battle (fast simulation).
			Dir.gm.gameStartCount = 1;
			Dir.Player.battlesTotal = 1;
			// The minimum playing time is set to 0, so the prompt does not wait for real play
			// time.
			Dir.gm.askRatingMinPlayingTimeSeconds = 0;
			Dir.gm.testMode = GameManager.TestMode.Winning;
			Assert.Contains("window AskRatingMenuController", run.Do("click StartMatch", "wait 5", "click Continue", "wait 3", "screen"));
			Assert.Contains("window QuickMatchMenuController", run.Do("click OpenRating", "wait 1", "screen"));
			// Opening the rating returns to the lobby and stops further prompts.
			Assert.False(Dir.gm.askRating);
		}
	}
}
