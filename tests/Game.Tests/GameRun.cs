using System;
using System.IO;
using System.Text;

// Runs the game as src/GameStart.cs does, on typed commands, against the web services stand-in on a free port.
public sealed class GameRun : IDisposable
{
	public readonly GameServer.Server Server;
	public readonly string Prefs;

	public GameRun(GameServer.Server server = null, string prefs = null)
	{
		Server = server ?? new GameServer.Server();
		// A server passed in must already be running. Dispose stops the server either way,
		// including one the caller made.
		if (server == null) Server.Start(0);
		Prefs = prefs ?? Path.GetTempFileName();
		GameStart.Boot(new string[] { "--server", Server.Url, "--prefs", Prefs });
	}

	// The intro skipped, the start menu open.
	public static GameRun AtStartMenu()
	{
		GameRun run = new GameRun();
		run.Do("wait 1", "key Escape", "wait 6");
		return run;
	}

	public string Do(params string[] commands)
	{
		StringBuilder output = new StringBuilder();
		foreach (string command in commands) output.Append(GameStart.Command(command));
		return output.ToString();
	}

	public void Dispose()
	{
		Server.Stop();
	}
}
