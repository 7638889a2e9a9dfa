// Stand-in for Photon's cloud servers: the relay program. Start with
// `dotnet run --project stubs/PhotonRelay -- [port]`; the port defaults to GAME_PHOTON_PORT, else
// 5055. It listens on 127.0.0.1 only; the game's processes reach it through their setting
// GAME_PHOTON_RELAY=127.0.0.1:<port>.
using System;
using System.Threading;

public static class Program
{
	public static void Main(string[] args)
	{
		int port = PhotonRelayStandIn.DefaultPort;
		string setting = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_PHOTON_PORT");
		if (!string.IsNullOrEmpty(setting) && !int.TryParse(setting, out port))
		{
			Console.WriteLine("Not a port: " + setting);
			Environment.Exit(2);
		}
		PhotonRelayStandIn relay = new PhotonRelayStandIn();
		relay.Start(port);
		Console.WriteLine("Photon relay stand-in listening on 127.0.0.1:" + relay.Port);
		Thread.Sleep(Timeout.Infinite);
	}
}
