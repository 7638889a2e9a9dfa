// Stand-in for the game's REST server: the program. Start with
// `dotnet run --project stubs/GameServer -- [port]`; the port defaults to GAME_SERVER_PORT, else
// 5080. It listens on 127.0.0.1 only and prints one line per call.
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = GameServerStandIn.DefaultPort;
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		if (!string.IsNullOrEmpty(setting) && !int.TryParse(setting, out port))
		{
			Console.WriteLine("Not a port: " + setting);
			Environment.Exit(2);
		}
		GameServerStandIn server = new GameServerStandIn();
		server.Start(port);
		Console.WriteLine("Game server stand-in listening on " + server.Url);
		Thread.Sleep(Timeout.Infinite);
	}
}
