using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

/// <summary>
/// The game as a user starts it: the example (the start) in a process of its own, with its own
/// settings folder, given input lines, against a game server stand-in that the test hosts.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
	public readonly GameServerStandIn server;
	readonly bool ownServer;

	/// <summary>A new adult signs up: age, a randomised name, the first avatar, the welcome screens, home.</summary>
	public static readonly string[] SignUp = {
		"wait 6", "type age/ageScroller 20", "click age/btnOk", "wait 3",
		"click createProfile/Over13/btnSignUp", "wait 3",
		"click createProfileName/btnRandomise", "wait 2", "click createProfileName/NameBtnContainer/btnName1", "wait 1", "click overlay/btnNext", "wait 4",
		"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
		"click overlay/btnNext", "wait 3", "click overlay/btnNext", "wait 5"
	};

	public GameRun(GameServerStandIn shared = null)
	{
		Directory.CreateDirectory(dataDir);
		ownServer = shared == null;
		server = shared ?? new GameServerStandIn();
		if (ownServer) server.Start(0);
	}

	/// <summary>Starts the game, types the lines, and returns what it printed once it has quit.</summary>
	public string Play(params string[] lines)
	{
		string dir = AppContext.BaseDirectory;
		string config = new DirectoryInfo(dir).Parent.Name;
		string example = Path.GetFullPath(Path.Combine(dir, "..", "..", "..", "..", "example", "bin", config, "net10.0", "Example.dll"));
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + example + "\"");
		start.RedirectStandardInput = true;
		start.RedirectStandardOutput = true;
		start.RedirectStandardError = true;
		start.Environment["GAME_DATA_DIR"] = dataDir;
		start.Environment["GAME_SERVER_URL"] = server.Url;
		StringBuilder output = new StringBuilder();
		using (Process game = Process.Start(start))
		{
			game.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			game.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			game.BeginOutputReadLine();
			game.BeginErrorReadLine();
			foreach (string line in lines) game.StandardInput.WriteLine(line);
			game.StandardInput.WriteLine("quit");
			game.StandardInput.Close();
			Assert.True(game.WaitForExit(600000), "the game did not quit");
			game.WaitForExit();
		}
		lock (output) return output.ToString();
	}

	public void Dispose()
	{
		if (ownServer) server.Stop();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}
