using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Xunit;
using static GameRun;

/// <summary>
/// The local games (single player against bots, the tutorial, pass and play, saved games), each
/// run from the start as a user types it, against the server stand-in that the test hosts.
/// </summary>
public class LocalGameTests
{
	const string Popup = "overlay/groupPopup/groupButtons/";
	const string MapSettings = "settingsMap/moduleSettingsMap/Container/";
	const string Ring = "game/Status/player/imgButtonRing/";
	const string Map = "map_classic(Clone)/countries/";

	/// <summary>From home to the lobby: the map screen (the first-time popup answered no), the options
	/// tray as the lines between set it, the token confirm.</summary>
	static string[] ToLobby(string homeButton, params string[] options)
	{
		return Lines("click home/Buttons Over 13/" + homeButton, "wait 2", "click " + Popup + "btnNo", "wait 1",
			"click settingsMap/btnOptions", "wait 1", options, "click " + MapSettings + "btnClose", "wait 1",
			"click overlay/btnNext", "wait 2", "click " + Popup + "btnOk", "wait 3");
	}

	/// <summary>The game's save of the run's local game, as its settings file holds it.</summary>
	static string SavedGame(GameRun run)
	{
		JsonElement save;
		return run.Prefs("string").TryGetProperty("offlineGameSaveState", out save) ? save.GetString() : null;
	}

	/// <summary>One variable of a save, read by the game's own reader of its save format.</summary>
	static string[] Saved(string save, GameState.eVariable variable)
	{
		GameStateData data = (GameStateData)typeof(GameState).GetMethod("Unpack", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { save });
		return data.Get(variable);
	}

	[Fact]
	public void ARapidRoundWhereTheHumanSkipsEveryPhaseIsLostToTwoEasyBots()
	{
		// Each pass: speed up a bot's turn, then pass the human's turn.
		string[] pass = Lines("click " + Ring + "btnSkip", "wait 2.5", PassTurn());

		using (GameRun run = new GameRun())
		{
			string output = run.Play(Lines(GameRun.SignUp,
				ToLobby("btnSingle", "click " + MapSettings + "GameMode/Controls/btnNext", "click " + MapSettings + "AIDifficulty/Controls/btnPrevious"),
				"click overlay/btnNext", "wait 8", Enumerable.Repeat(pass, 22).SelectMany(p => p), "click overlay/btnNext", "wait 3"));

			Assert.Contains("screen: game", output);
			Assert.Contains("screen: gameEnd", output.Substring(output.IndexOf("screen: game")));
			Assert.Contains("screen: home", output.Substring(output.IndexOf("screen: gameEnd")));
			Game game = run.server.store.games.Values.Single();
			// The server keeps the options as the game sends them, counted from 1.
			Assert.Equal(new[] { ServerStore.TypeSingle, (int)GameManager.eGameMode.rapidRound + 1, (int)AI.Difficulty.easy + 1 }, new[] { game.type, game.mode, game.aiLevel });
			TypeStats single = run.server.store.users.Values.Single().stats[ServerStore.TypeSingle - 1];
			Assert.Equal(1, single.gamesCompleted);
			Assert.Equal(0, single.gamesWon);
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void TheTargetTappedAfterTheCameraFramedTheAttackerOpensTheBattle()
	{
		using (GameRun run = new GameRun())
		{
			// To the human's first turn (the bots' turns sped up); leaving the game saves it.
			run.Play(Lines(GameRun.SignUp, ToLobby("btnSingle"), "click overlay/btnNext", "wait 8",
				"click " + Ring + "btnSkip", "wait 3", "click " + Ring + "btnSkip", "wait 3", "click " + Ring + "btnSkip", "wait 3"));
			string before = SavedGame(run);
			string me = Array.IndexOf(Saved(before, GameState.eVariable.players_names), ServerStore.DisplayName(run.server.store.users.Values.Single())).ToString();
			Assert.Equal(me, Saved(before, GameState.eVariable.selection_player)[0]);
			string[] owners = Saved(before, GameState.eVariable.players_countryPlayer);
			string[] territories = Territories();
			JsonElement[] countries = Countries();
			// An attacker of the human's beside an enemy territory, as the map's data links them.
			string attacker = null, target = null;
			for (int i = 0; i < countries.Length && attacker == null; i++)
			{
				if (owners[i] != me) continue;
				target = countries[i].GetProperty("components")[0].GetProperty("fields").GetProperty("links").EnumerateArray()
					.Select(l => l.GetProperty("ref").GetString().Substring("countries/".Length))
					.FirstOrDefault(l => owners[Array.IndexOf(territories, l)] != me);
				if (target != null) attacker = territories[i];
			}

			// The game comes back; every troop to the attacker, on to the attack, then the attacker
			// (the camera frames it) and the target.
			run.Play("until popup: popup_gameLocalContinue", "wait 0.5", "click " + Popup + "btnOk", "wait 3", "tap " + Map + attacker, "click game/Units/unitsScroller/btnOk", "wait 1",
				"click " + Ring + "btnNext", "wait 1", "tap " + Map + attacker, "wait 1", "tap " + Map + target, "wait 1",
				"click game/Attack Tray/container/hoverSelect/btnAttack", "wait 6");
			string after = SavedGame(run);

			int at = Array.IndexOf(territories, target);
			Assert.NotEqual(owners[at] + ":" + Saved(before, GameState.eVariable.players_countryUnits)[at],
				Saved(after, GameState.eVariable.players_countryPlayer)[at] + ":" + Saved(after, GameState.eVariable.players_countryUnits)[at]);
		}
	}

	[Fact]
	public void TheFirstTimePopupsYesStartsTheTutorialWithoutAServerGame()
	{
		using (GameRun run = new GameRun())
		{
			string output = run.Play(Lines(GameRun.SignUp, "click home/Buttons Over 13/btnSingle", "wait 2", "click " + Popup + "btnOk", "wait 4",
				"show game/Tutorial/tutorialContent/speechBubble/txtTitle", "click game/Tutorial/ButtonBlocker", "wait 2",
				"show game/Tutorial/tutorialContent/speechBubble/txtTitle"));

			DTutorial welcome = Data.tutorial.tutorial_welcome;
			DTutorial next = Data.tutorial.tutorial_gameObjective;
			Assert.Contains("popup: popup_firstTimePlayer", output);
			Assert.Contains("screen: game", output);
			Assert.Contains("txtTitle: " + welcome.copy.Substring(0, welcome.copy.IndexOf('\n')), output);
			Assert.Contains("txtTitle: " + next.copy.Substring(0, next.copy.IndexOf('\n')), output);
			Assert.DoesNotContain("screen: settingsPlayers", output);
			// No game on the server: a gameStart would name none, and its error would show.
			Assert.Empty(run.server.store.games);
			Assert.DoesNotContain("'gameStart'", output);
		}
	}

	[Fact]
	public void PassAndPlayNeedsTwoHumansAndThenHandsTheDeviceOn()
	{
		const string Players = "settingsPlayers/groupPlayers/";
		using (GameRun run = new GameRun())
		{
			string output = run.Play(Lines(GameRun.SignUp, ToLobby("btnPassPlay"),
				"click " + Players + "player2/btnRemove", "wait 1", "click " + Players + "player1/btnRemove", "wait 1",
				"click settingsPlayers/sectionHost/btnAddRobot", "wait 1", "click settingsPlayers/sectionHost/btnAddRobot", "wait 1",
				"click overlay/btnNext", "wait 2", "click " + Popup + "btnOk", "wait 1",
				"click " + Players + "player2/btnRemove", "wait 1", "click settingsPlayers/sectionHost/btnAddHuman", "wait 1",
				"click overlay/btnNext", "wait 14", "show game/Announcement/txtTitle"));

			Assert.Contains("popup: popup_gameNotEnoughHumanPlayers", output);
			Assert.Equal(1, output.Split('\n').Count(l => l.StartsWith("screen: game", StringComparison.Ordinal)));
			Assert.Contains("text game/Announcement/txtTitle: " + Data.copy.ui_game_annoucement_nextPlayerTitle.copy, output);
			Assert.Equal(ServerStore.TypePassPlay, run.server.store.games.Values.Single().type);
		}
	}

	[Fact]
	public void ALocalGameLeftMidwayIsOfferedAtHomeAndComesBackWithTheSameBoard()
	{
		using (GameRun run = new GameRun())
		{
			run.Play(Lines(GameRun.SignUp, ToLobby("btnSingle"), "click overlay/btnNext", "wait 3"));
			string left = SavedGame(run);
			Assert.NotNull(left);
			// The next visit home is the fifth, the one that also shows the profile tip.
			string prefs = Path.Combine(run.dataDir, "PlayerPrefs.json");
			System.Text.Json.Nodes.JsonNode settings = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(prefs));
			settings["int"]["homeProfileTipCounter"] = 4;
			File.WriteAllText(prefs, settings.ToJsonString());

			string output = run.Play("until popup: popup_gameLocalContinue", "wait 0.5", "click " + Popup + "btnOk", "wait 0.5");
			string again = SavedGame(run);

			Assert.Contains("popup: popup_gameLocalContinue", output);
			Assert.Contains("screen: game", output);
			Assert.Equal(Saved(left, GameState.eVariable.players_names), Saved(again, GameState.eVariable.players_names));
			Assert.Equal(Saved(left, GameState.eVariable.players_countryPlayer), Saved(again, GameState.eVariable.players_countryPlayer));
			Assert.Equal(Saved(left, GameState.eVariable.players_countryUnits), Saved(again, GameState.eVariable.players_countryUnits));
		}
	}

	[Fact]
	public void ATurnBringsATroopPerThreeTerritoriesAndTheBonusOfEachContinentHeld()
	{
		// Pass and play, three humans, territories claimed by hand: taps go round the players, so the
		// first player takes every third territory of this order, all of Australia among them, and
		// then each player adds its spare troops one at a time to its own territories in the same
		// order.
		string[] territories = Territories();
		string[] australia = { "Indonesia", "New Guinea", "Western Australia", "Eastern Australia" };
		Queue<string> others = new Queue<string>(territories.Except(australia));
		List<string> order = new List<string>();
		for (int i = 0; i < territories.Length; i++) order.Add(i % 3 == 0 && i / 3 < australia.Length ? australia[i / 3] : others.Dequeue());
		List<string> claims = new List<string>();
		for (int i = 0; i < 3 * 35; i++) claims.AddRange(new[] { "tap " + Map + order[i % order.Count], "wait 0.15" });

		using (GameRun run = new GameRun())
		{
			string output = run.Play(Lines(GameRun.SignUp, ToLobby("btnPassPlay", "click " + MapSettings + "AutoSetup/Toggle"),
				"click overlay/btnNext", "wait 12", claims, "wait 2", "click overlay/btnNext", "wait 2",
				"show game/Announcement/groupUnitsReceived"));

			// 14 territories give 4 troops, Australia 2 more.
			Assert.Contains("groupUnitsReceived/txtUnits: 6", output);
			Assert.Contains("Australia", output.Substring(output.IndexOf("groupUnitsReceived/txtDetails")));
		}
	}
}
