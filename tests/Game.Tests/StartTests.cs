/*
 * Drives the whole game through GameRun on typed commands such as "wait", "key" and "screen",
 * where Do runs them in order and returns the text of the last screen dump. One test follows the
 * intro's subtitles and its skip into GameStart. The other starts at the start menu and checks the
 * menu's counters against Dir's team and player, and the one account the server recorded.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 1 and 2: the intro, then the boot to the start menu, run from the start on typed commands.
public class StartTests
{
	[Fact]
	public void IntroSubtitlesAdvanceAndAKeySkipsToGameStart()
	{
		using (GameRun run = new GameRun())
		{
			Assert.Contains("Tap to skip", run.Do("wait 1", "screen"));
			Assert.Contains("The Ardalean lands have lived in peace", run.Do("wait 2.5", "screen"));
			// Space only advances to the next subtitle; the level is still Intro after it, which
			// the next assert checks.
			Assert.Contains("Then the Chedirrean armies crossed the border", run.Do("key Space", "wait 1", "screen"));
			Assert.Equal("Intro", Application.loadedLevelName);
			// Escape is the key that leaves the intro, and two seconds are enough for GameStart to
			// load.
			run.Do("key Escape", "wait 2");
			Assert.Equal("GameStart", Application.loadedLevelName);
		}
	}

	[Fact]
	public void BootRegistersTheGuestAndOpensTheStartMenuWithItsCounters()
	{
		using (GameRun run = GameRun.AtStartMenu())
		{
			string screen = run.Do("screen");
			Assert.Contains("window StartMenuController", screen);
			Assert.Contains("goldCounter: " + Dir.cm.playersTeam.gold, screen);
			Assert.Contains("diamondsCounter: " + Dir.Player.Diamonds, screen);
			// Single throws unless the boot registered exactly one account on the server.
			GameServer.Server.Account account = run.Server.accounts.Values.Single();
			Assert.StartsWith("Guest ", account.name);
			Assert.Equal(Dir.Player.PublicName, account.name);
			Assert.True(Dir.Player.HasEffectiveCredentials());
		}
	}
}
