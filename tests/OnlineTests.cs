extern alias Relay;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static GameRun;

/// <summary>
/// Online games: one game process per player, all against one server stand-in and one Photon
/// relay stand-in that the test hosts. The players' scripts run at once, so their waits line them
/// up. Each kind of game is a class of its own, so that they run side by side.
/// </summary>
public abstract class OnlineTests : IDisposable
{
	protected const string Friends = "click home/Buttons Over 13/btnFriends";
	protected const string Online = "click home/Buttons Over 13/btnOnline";
	protected const string Ok = "click overlay/groupPopup/groupButtons/btnOk";
	protected const string No = "click overlay/groupPopup/groupButtons/btnNo";
	protected const string Next = "click overlay/btnNext";
	protected const string Confirm = "click game/Announcement/groupConfirmation/Confirm Button";
	// The first visit of the games screen asks about the tutorial (no) and games nearby (yes).
	protected static readonly string[] FirstVisit = { "wait 3", No, "wait 2", Ok, "wait 3" };

	protected readonly GameServerStandIn server = new GameServerStandIn();
	protected readonly Relay::PhotonRelayStandIn relay = new Relay::PhotonRelayStandIn();
	readonly List<GameRun> runs = new List<GameRun>();

	protected OnlineTests()
	{
		server.Start(0);
		relay.Start(0);
	}

	public void Dispose()
	{
		foreach (GameRun run in runs) run.Dispose();
		relay.Stop();
		server.Stop();
	}

	/// <summary>The server's record of each user: bought play with strangers (the store stand-in sells nothing).</summary>
	protected void MayPlayStrangers()
	{
		foreach (User user in server.store.users.Values) user.purchases["playStrangers"] = "test-receipt";
	}

	/// <summary>New adults, signed up at once, each with a data folder of its own.</summary>
	protected GameRun[] SignUp(int count)
	{
		GameRun[] players = new GameRun[count];
		for (int i = 0; i < count; i++)
		{
			players[i] = new GameRun(server);
			players[i].settings["GAME_PHOTON_RELAY"] = "127.0.0.1:" + relay.Port;
			runs.Add(players[i]);
		}
		foreach (string output in Together(players, Enumerable.Repeat(GameRun.SignUp, count).ToArray()))
		{
			Assert.Contains("screen: home", output);
		}
		return players;
	}

	/// <summary>Plays each player's script at once, one process each, and returns what each printed.</summary>
	protected static string[] Together(GameRun[] players, params string[][] scripts)
	{
		Task<string>[] plays = new Task<string>[players.Length];
		for (int i = 0; i < players.Length; i++)
		{
			GameRun player = players[i];
			string[] script = scripts[i];
			plays[i] = Task.Run(() => player.Play(script));
		}
		return plays.Select(play => play.Result).ToArray();
	}

	/// <summary>The name the player signed up with, as the game keeps it.</summary>
	protected static string Name(GameRun player)
	{
		return player.Prefs("string").GetProperty("riskName").GetString();
	}
}

public sealed class FriendsGameTests : OnlineTests
{
	[Fact]
	public void FriendsGameFromInviteToGameEndWhereTheHostAddsTheOtherPlayerToFriends()
	{
		GameRun[] players = SignUp(2);
		// The host makes a rapid round game (closing the map screen's two tips leaves its options
		// open), invites the other player by name (who takes the invite on coming home) and starts
		// once they are in, with a robot; both confirm they are ready, then pass every phase of their
		// turns until the game ends. On the game end screen the host adds the other player.
		string[] output = Together(players,
			Lines("wait 8", Friends, FirstVisit, "click multiplayerGames/btnCreateGame", "wait 3", "click overlay/groupTooltip/tip", "wait 2", "click overlay/groupTooltip/tip", "wait 2",
				"click settingsMap/moduleSettingsMap/Container/GameMode/Controls/btnNext", "click settingsMap/moduleSettingsMap/Container/btnClose", "wait 1", Next, "wait 2", Ok, "wait 5",
				"click settingsPlayers/sectionHost/btnInvite", "wait 2", "click settingsPlayers/moduleFriendsManager/scrollPanel/Content/AddFriendsCard/btnAdd", "wait 2",
				"type settingsPlayers/moduleInviteFriends/Container/inputField " + Name(players[1]), "wait 2", Ok, "wait 1",
				"click settingsPlayers/moduleInviteFriends/Container/btnClose", "wait 1", "click settingsPlayers/moduleFriendsManager/scrollPanel/btnClose",
				"wait 30", "click settingsPlayers/sectionHost/btnAddRobot", "wait 1", Next, "until screen: game", "wait 3", Confirm, Passes(),
				"until screen: gameEnd", "wait 15", Next, "wait 3", "show gameEnd/moduleEndFriends", "click gameEnd/moduleEndFriends/scrollContent/player0/buddyRequest/panel/btnInvite", "wait 3", Ok, "wait 1"),
			Lines("wait 8", Friends, FirstVisit, "wait 27", "click overlay/btnBack", "wait 4", "click overlay/groupPopup/contentFriends/btnOk", "wait 4", Ok,
				"until screen: game", "wait 3", Confirm, "wait 2", Confirm, Passes(), "until screen: gameEnd", "wait 30"));

		Assert.Contains("Setup Type: friendsJoin", output[1]);
		Assert.Contains("[NetworkRisk.Start] Host | Start Multiplayer | Total Players: 3", output[0]);
		foreach (string one in output) Assert.Contains("screen: gameEnd", one.Substring(one.IndexOf("screen: game")));
		string joiner = Name(players[1]);
		Assert.Contains("text gameEnd/moduleEndFriends/scrollContent/player0/bkgName/txtName: " + joiner, output[0]);
		Assert.Contains("popup: popup_requestRiskFriend", output[0]);
		Game game = server.store.games.Values.Single();
		Assert.Equal(new[] { ServerStore.TypeFriends, (int)GameManager.eGameMode.rapidRound + 1 }, new[] { game.type, game.mode });
		Assert.True(game.completed);
		Assert.Equal(2, game.members.Count);
		User host = server.store.users.Values.Single(u => u.riskName == Name(players[0]));
		User other = server.store.users.Values.Single(u => u.riskName == joiner);
		Assert.All(new[] { host, other }, u => Assert.Equal(1, u.stats[ServerStore.TypeFriends - 1].gamesCompleted));
		Assert.Equal(new[] { host.id }, other.requestsIn);
		Assert.Empty(host.friends);
	}

	/// <summary>Passes, one about every 9 seconds, more than the five rounds need.</summary>
	static string[] Passes()
	{
		string[] pass = PassTurn();
		return Enumerable.Repeat(pass, 45).SelectMany(p => p).ToArray();
	}
}

public sealed class StrangersGameTests : OnlineTests
{
	[Fact]
	public void StrangersGameIsLockedUntilThePlayerMayPlayStrangersThenJoinedFromTheList()
	{
		GameRun[] players = SignUp(2);
		string locked = players[0].Play("wait 8", Online, "wait 4");
		Assert.Contains("screen: store", locked);
		Assert.DoesNotContain("screen: multiplayerGames", locked);

		MayPlayStrangers();
		string[] output = Together(players,
			Lines("wait 8", Online, "wait 3", No, "wait 3", "click multiplayerGames/btnCreateGame", "wait 3", Next, "wait 2", Ok, "wait 25"),
			Lines("wait 8", Online, "wait 3", No, "wait 14", Next, "wait 2", Ok, "wait 10"));

		Assert.Contains("Setup Type: onlineHost", output[0]);
		Assert.Contains("Setup Type: onlineJoin", output[1]);
		Game game = server.store.games.Values.Single(g => g.type == ServerStore.TypeStrangers);
		Assert.Equal(2, game.members.Count);
	}
}

public sealed class JoinByShareKeyTests : OnlineTests
{
	[Fact]
	public async Task JoinByShareKeyAfterTheFiltersHideTheGame()
	{
		GameRun[] players = SignUp(2);
		Task<string> host = Task.Run(() => players[0].Play(Lines("wait 8", Friends, FirstVisit, "click multiplayerGames/btnCreateGame", "wait 3", Next, "wait 2", Ok, "wait 45")));
		// The share key is the server's, once the host has made the game there.
		string shareKey = null;
		while (shareKey == null && !host.IsCompleted)
		{
			await Task.Delay(500);
			try { shareKey = server.store.games.Values.Select(g => g.shareKey).FirstOrDefault(k => !string.IsNullOrEmpty(k)); }
			catch (InvalidOperationException) { }
		}
		// The rapid round filter hides the host's world domination game: Next joins nothing. The
		// share key still finds it, and costs a token as the other joins do.
		string joiner = players[1].Play(Lines("wait 8", Friends, FirstVisit, "wait 3", "click multiplayerGames/btnFilters", "wait 2",
			"click multiplayerGames/moduleFilters/Container/GameMode/Controls/btnNext", "click multiplayerGames/moduleFilters/Container/GameMode/Controls/btnNext",
			"click multiplayerGames/moduleFilters/Container/btnClose", "wait 2", Next, "wait 2", "click multiplayerGames/btnFindGame", "wait 2",
			"type multiplayerGames/moduleFindGame/Container/inputField " + shareKey.ToLower(), "wait 2", Ok, "wait 8"));
		await host;

		Assert.Single(Regex.Matches(joiner, "popup: popup_tokensJoinOk"));
		Assert.Contains("Setup Type: friendsJoin", joiner);
		Assert.Equal(2, server.store.games.Values.Single().members.Count);
	}
}

public sealed class AutomatchTests : OnlineTests
{
	[Fact]
	public async Task AutomatchStartsAGameWithThreePlayers()
	{
		GameRun[] players = SignUp(3);
		MayPlayStrangers();
		// One after another: the first finds no room and hosts, the others join it. Each starts
		// once the server holds the room with every player before it, and goes online once home
		// has the user's data from the server (its review check follows the stats), as a fixed
		// wait may not.
		Task<string>[] plays = new Task<string>[players.Length];
		for (int i = 0; i < players.Length; i++)
		{
			while (i > 0 && Members() < i && !plays[0].IsCompleted) await Task.Delay(500);
			GameRun player = players[i];
			plays[i] = Task.Run(() => player.Play(Lines("until OPEN REVIEW POPUP?", "wait 6", Online, "wait 3", No, "wait 3", "click multiplayerGames/btnAutomatch", "wait 2", Ok,
				"until screen: game", "wait 3", Confirm, "wait 2", Confirm, "wait 5")));
		}
		string[] output = await Task.WhenAll(plays);

		Assert.Contains("[NetworkRisk.Start] Host | Start Multiplayer | Total Players: 3", output[0]);
		foreach (string one in output) Assert.Contains("screen: game", one);
		Game game = server.store.games.Values.Single();
		Assert.Equal(ServerStore.TypeStrangers, game.type);
		Assert.Equal(3, game.members.Count);
	}

	int Members()
	{
		try { return server.store.games.Values.Sum(g => g.members.Count); }
		catch (InvalidOperationException) { return 0; }
	}
}

public sealed class UpkeepTests : OnlineTests
{
	[Fact]
	public async Task UpkeepReconnectInactivityAndTheHostLeaving()
	{
		GameRun[] players = SignUp(2);
		// The other player joins from the list; after the drop both stay idle, and the host quits.
		// Whoever rejoins the relay first is its master; once the host has quit, the other player
		// holds the game either way.
		Task<string[]> play = Task.Run(() => Together(players,
			Lines("wait 8", Friends, FirstVisit, "click multiplayerGames/btnCreateGame", "wait 3", Next, "wait 2", Ok, "wait 20",
				"click settingsPlayers/sectionHost/btnAddRobot", "wait 1", Next, "until screen: game", "wait 3", Confirm, "wait 2", Confirm,
				"until [BaseScreen.Reconnect_Succeeded]", "wait 50", "click game/Footer/btnMore", "wait 1", "click game/Settings/Container/btnQuit", "wait 1", Ok, "wait 10"),
			Lines("wait 8", Friends, FirstVisit, "wait 10", Next, "wait 2", Ok, "until screen: game", "wait 3", Confirm, "wait 2", Confirm, "wait 2", Confirm,
				"until [BaseScreen.Reconnect_Succeeded]", "wait 70")));
		// Once the game runs, the relay drops every connection; the room waits for its players.
		for (bool started = false; !started && !play.IsCompleted; await Task.Delay(1000))
		{
			try { started = server.store.games.Values.Any(g => g.started); }
			catch (InvalidOperationException) { }
		}
		await Task.Delay(10000);
		relay.Stop();
		await Task.Delay(2000);
		relay.Start(relay.Port);
		string[] output = await play;

		foreach (string one in output) Assert.Contains("[BaseScreen.Reconnect_Succeeded]", one);
		Assert.Contains("popup: popup_gameInactiveWarningFromHost", output[0] + output[1]);
		string joiner = Name(players[1]);
		Assert.Equal(joiner, server.store.games.Values.Single().controller.riskName);
	}
}
