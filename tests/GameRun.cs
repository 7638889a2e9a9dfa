using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Text;
using System.Text.Json;
using Xunit;

/// <summary>
/// The game as a user starts it: the example (the start) in a process of its own, with its own
/// settings folder, given input lines, against a game server stand-in that the test hosts.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
	public readonly GameServerStandIn server;
	/// <summary>More settings (environment variables) of the game's process.</summary>
	public readonly Dictionary<string, string> settings = new Dictionary<string, string>();
	readonly bool ownServer;

	/// <summary>A new adult signs up: age, a randomised name, the first avatar, the welcome screens, home.</summary>
	public static readonly string[] SignUp = {
		"wait 6", "type age/ageScroller 20", "click age/btnOk", "wait 3",
		"click createProfile/Over13/btnSignUp", "wait 3",
		"click createProfileName/btnRandomise", "wait 2", "click createProfileName/NameBtnContainer/btnName1", "wait 1", "click overlay/btnNext", "wait 4",
		"click createProfileAvatar/scrollPanel/Content/AvatarCard(Clone)/Toggle", "wait 1", "click overlay/btnNext", "wait 4",
		"click overlay/btnNext", "wait 3", "click overlay/btnNext", "wait 5"
	};

	/// <summary>Input lines from lines and sequences of lines.</summary>
	public static string[] Lines(params object[] parts)
	{
		List<string> lines = new List<string>();
		foreach (object part in parts)
		{
			if (part is string) lines.Add((string)part);
			else lines.AddRange((IEnumerable<string>)part);
		}
		return lines.ToArray();
	}

	/// <summary>The territories of the classic map, as its data file holds them, in its order.</summary>
	public static JsonElement[] Countries()
	{
		using (JsonDocument map = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "map_classic.json"))))
		{
			JsonElement countries = map.RootElement.GetProperty("children").EnumerateArray().First(e => e.GetProperty("name").GetString() == "countries");
			return countries.GetProperty("children").EnumerateArray().Select(e => e.Clone()).ToArray();
		}
	}

	/// <summary>The territories of the classic map, as its data file names them.</summary>
	public static string[] Territories()
	{
		return Countries().Select(e => e.GetProperty("name").GetString()).ToArray();
	}

	/// <summary>
	/// A human's turn passed: every territory is tapped and its troops confirmed (the first one the
	/// human holds takes them all), then no attack, no move. Out of the player's turn it changes nothing.
	/// </summary>
	public static string[] PassTurn()
	{
		List<string> pass = new List<string>();
		foreach (string territory in Territories()) pass.AddRange(new[] { "tap map_classic(Clone)/countries/" + territory, "click game/Units/unitsScroller/btnOk" });
		pass.AddRange(new[] { "wait 0.5", "click game/Status/player/imgButtonRing/btnNext", "wait 0.5", "click overlay/groupPopup/groupButtons/btnOk",
			"wait 0.5", "click game/Status/player/imgButtonRing/btnNext", "wait 0.5", "click overlay/groupPopup/groupButtons/btnOk", "wait 1" });
		return pass.ToArray();
	}

	public GameRun(GameServerStandIn shared = null)
	{
		Directory.CreateDirectory(dataDir);
		ownServer = shared == null;
		server = shared ?? new GameServerStandIn();
		if (ownServer) server.Start(0);
	}

	/// <summary>
	/// Starts the game, types the lines, and returns what it printed once it has quit. A line
	/// "until TEXT" is not typed: the lines after it wait until the game has printed TEXT.
	/// </summary>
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
		foreach (KeyValuePair<string, string> setting in settings) start.Environment[setting.Key] = setting.Value;
		StringBuilder output = new StringBuilder();
		using (Process game = Process.Start(start))
		{
			game.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			game.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			game.BeginOutputReadLine();
			game.BeginErrorReadLine();
			try
			{
				foreach (string line in lines)
				{
					if (!line.StartsWith("until ", StringComparison.Ordinal)) game.StandardInput.WriteLine(line);
					else for (int i = 0; i < 3000 && !game.HasExited && !Printed(output, line.Substring(6)); i++) System.Threading.Thread.Sleep(200);
				}
				game.StandardInput.WriteLine("quit");
				game.StandardInput.Close();
			}
			catch (IOException)
			{
				// The game has quit by itself (as its quit popup does): it takes no more lines.
			}
			Assert.True(game.WaitForExit(600000), "the game did not quit");
			game.WaitForExit();
		}
		lock (output) return output.ToString();
	}

	/// <summary>The settings the game keeps on the device, by kind ("int", "float", "string").</summary>
	public JsonElement Prefs(string kind)
	{
		using (JsonDocument prefs = JsonDocument.Parse(File.ReadAllText(Path.Combine(dataDir, "PlayerPrefs.json"))))
		{
			return prefs.RootElement.GetProperty(kind).Clone();
		}
	}

	static bool Printed(StringBuilder output, string text)
	{
		lock (output) return output.ToString().Contains(text);
	}

	public void Dispose()
	{
		if (ownServer) server.Stop();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}

/// <summary>
/// Another player on the same server stand-in, whose device speaks the game's protocol to it
/// straight away: the other side of what a test runs through the game.
/// </summary>
public sealed class OtherPlayer
{
	static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient();
	readonly string url;
	readonly string device = Guid.NewGuid().ToString("N");
	string session = string.Empty;
	public readonly long id;
	public readonly string name;

	/// <summary>Signs up a new player of that age with the first name the server offers.</summary>
	public OtherPlayer(GameServerStandIn server, int age, string password = "")
	{
		url = server.Url;
		Call("sessionInit", "v", "1.17.54.419");
		Dictionary<string, object> offered = (Dictionary<string, object>)((List<object>)Call("nameReserve", "page", 1L)["results"])[0];
		Dictionary<string, object> user = Call("sessionNewUser", "firstNameId", offered["firstID"], "secondNameId", offered["lastID"], "versionId", offered["versionID"], "age", (long)age, "password", password);
		id = (long)user["userID"];
		name = (string)user["displayName"];
	}

	/// <summary>The lines with which an adult logs in to this account on a new device, to home.</summary>
	public string[] LogIn(string password)
	{
		string login = "createProfile/moduleLogin/Container/";
		return new string[] { "wait 4", "type age/ageScroller 20", "click age/btnOk", "wait 2", "click createProfile/Over13/btnLogin", "wait 1",
			"type " + login + "inputName " + name, "type " + login + "inputPass " + password, "click " + login + "btnConfirm", "wait 4" };
	}

	/// <summary>Calls the endpoint with the parameters given as name, value, ...; fails on an error.</summary>
	public Dictionary<string, object> Call(string endpoint, params object[] parameters)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		for (int i = 0; i < parameters.Length; i += 2) args[(string)parameters[i]] = parameters[i + 1];
		args["c"] = device;
		System.Net.Http.HttpRequestMessage request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, url + "/call/" + endpoint);
		request.Headers.Add("X-Risk-Session", session);
		request.Content = new System.Net.Http.StringContent(Des56Bit.Encrypt(MiniJSON.Json.Serialize(args), session));
		Dictionary<string, object> reply = (Dictionary<string, object>)MiniJSON.Json.Deserialize(http.Send(request).Content.ReadAsStringAsync().Result);
		Assert.False(reply.ContainsKey("error"), endpoint + ": " + MiniJSON.Json.Serialize(reply));
		session = (string)((Dictionary<string, object>)reply["s"])["s"];
		return (Dictionary<string, object>)MiniJSON.Json.Deserialize(Des56Bit.Decrypt((string)reply["p"], session));
	}
}
