// Stands in for the game's web services: starts the server stand-in from the command line.
using System;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: GameServer PORT [appKey [appId [minVersion]]]   (defaults: appKey " +
					Server.DefaultAppKey + ", appId " + Server.DefaultAppId + ", no minimum version)");
				return 2;
			}
			var server = new Server(args.Length > 2 ? args[2] : Server.DefaultAppId, args.Length > 1 ? args[1] : Server.DefaultAppKey);
			if (args.Length > 3)
				server.minVersion = args[3];
			server.log = Console.Out;
			server.Start(port);
			Console.WriteLine("GameServer listening on " + server.Url + " (accounts.php, scores2.php, objects.php), appId " + server.appId);
			var quit = new ManualResetEvent(false);
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
			AppDomain.CurrentDomain.ProcessExit += (s, e) => quit.Set();
			quit.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
