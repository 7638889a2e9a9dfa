/*
 * Static coordinator for one game's lifetime: the rules settings, the ClassicGameControl in game,
 * players, the rule mode object and the session. Init resets every setting to its default. Start
 * then shuffles the players and calls StartBasic to build game and mode. It selects the first
 * player, hands out starting units and, with auto setup, claims territories randomly.
 * CheckGameOver asks mode whether the game ended and ranks players through GetPlayerRankingScore.
 * Quit and ConfirmQuit tear down network, UI and saved state. The _gameEnded and
 * isProcessingResults flags keep end-of-game handling from running twice.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;

public class GameManager 
{
	public const int PLAYERS_MAX = 6;

	public enum eTurnTime
	{
		seconds60 = 0,
		seconds90,
		seconds120,
		minutes3,
		minutes5,
		minutes8,
		unlimited,
	}

	public enum eGameMode
	{
		worldDomination = 0,
		rapidRound,
		rapidPercentage,
	}

	public enum eGameType
	{
		tutorial = -1,
		singlePlayer = 0,
		passPlay,
		friends,
		multiplayer
	}

	public static eGameMode 			gameMode; 			// world | round | percentage
	public static AI.Difficulty 		botDifficulty; 		// easy | medium | hard
	public static eTurnTime 			turnTime; 			// 60 seconds | 90 seconds | 120 seconds
	public static bool 					isAutoSetup; 		// auto setup (random distribute owned countries at start)
	public static bool 					isFortifyOnce; 		// fortify once only
	public static bool 					isFixedCardValues; 	// fixed card values
	public static int					roundLimit; 		// 5 - 10 - 20
	public static int 					seed 				= 0; // Seed for random number generator
	public static int					currentRound;
	public static bool 					isProcessingResults = false;

	/// <summary>
	/// Pausing writes Time.timeScale, so time-scaled updates and Time.deltaTime-based animation
	/// stop too.
	/// </summary>
	private static bool							_isPaused 			= false;
	private static bool 						_gameEnded 			= false;
	public static BaseMode						mode;
	public static Player[]						players;
	public static ClassicGameControl			game;
	public static GameSession					session;

	public static bool isTutorialGame
	{
		get
		{
			return Settings.isTutorialGame;
		}
	}

	public static bool isPaused
	{
		get
		{
			return _isPaused;
		}
		set
		{
			Time.timeScale = value ? 0f : 1f;
			_isPaused = value;
		}
	}

	/// <summary>
	/// Init a new game.
	/// </summary>
	public static void Init()
	{
		gameMode 			= eGameMode.worldDomination;
		botDifficulty 		= AI.Difficulty.medium;
		turnTime 			= eTurnTime.seconds60;
		isAutoSetup 		= true;
		isFortifyOnce 		= true;
		isFixedCardValues 	= true;
		roundLimit 			= 5;
		seed 				= 0;
		currentRound 		= -1;
		isProcessingResults = false;

		_isPaused 			= false;
		_gameEnded 			= false;

		// An empty array rather than null, so loops over players run zero times before a game
		// starts.
		players 			= new Player[0];

		session 			= new GameSession();
	}

	/// <summary>
	/// Start a new game.
	/// </summary>
	/// <param name="seed">Seed to make a shuffle of 'players' array.</param>
	/// <param name="doShuffle">If set to <c>true</c> do shuffle; otherwise the array of players won't be changed.</param>
	/// <param name="players">The available players to play the game.</param>
	public static void Start(int seed, bool doShuffle, params Player[] players)
	{
		GameManager.seed = seed;

		if (doShuffle)
		{
			// Reorders the caller's array in place; StartBasic then stores that same array as
			// players.
			Shuffle(seed, players);
		}

		currentRound 	= -1;

		// Must come before SetPlayer, since StartBasic creates the game instance that SetPlayer is
		// called on.
		StartBasic(seed, PackManager.map.countries, players);

		game.SetPlayer(players[0], "Start", "First player in player array");

		// Units are assigned before SetupTerritories, which sizes its claim loop from the largest
		// unit pool.
		SetupPlayerUnits();

		if (isAutoSetup)
		{
			SetupTerritories();
		}

		UIManager.game.OnUpdateState();

		// SETUP ANALYTICS...
		
		Data.achievements.a_sameMap10.AddUniqueItem(PackManager.map.id, DAchievements.UniqueItemAchievementCondition.UseValueOfSingleItem);
		Data.achievements.a_playGames100.IncrementAchievement(1);

		if (Config.setupGameType == Config.eGameSetupType.localSingle || Config.setupGameType == Config.eGameSetupType.onlineJoin)
		{
			Data.achievements.a_playMPgame.IncrementAchievement(1);
		}
		
		int yourUnitsOnMap = game.devicePlayer.Units;

		foreach(var country in game.devicePlayer.countriesOwn)
		{
			yourUnitsOnMap += country.units;
		}

		Data.tracking.t_Game_start.LogEvent
		(
			null, 
			null, 
			DTracking.GameType + ": " + DTracking.CurrentMap, 
			new Dimension[]
			{
				Dimension.Set(DimensionIndexes.USERID, 			DTracking.UserID),
				Dimension.Set(DimensionIndexes.ISPREMIUM, 		DTracking.IsPremium),
				Dimension.Set(DimensionIndexes.GAMEID, 			DTracking.RoomID),
				Dimension.Set(DimensionIndexes.ISHOST, 			DTracking.isHost),
				Dimension.Set(DimensionIndexes.PLAYERPOSITION, 	DTracking.PlayerPosition),
			}, 
			new Metric[]
			{
				Metric.Set(MetricIndexes.CARDCOUNT, 			DTracking.CardCount),
				Metric.Set(MetricIndexes.TERRITORYCOUNT, 		DTracking.CountryCount),
				Metric.Set(MetricIndexes.TROOPCOUNT, 			DTracking.UnitCount),
				Metric.Set(MetricIndexes.TURNCOUNT, 			DTracking.TurnsPassed),
			}

		);
	}

	public static void StartBasic(int seed, Country[] countries, params Player[] players)
	{
		Debug.Log("[GameManager.StartBasic]");

		isProcessingResults = false;
		// Clearing these flags re-enables CheckGameOver for the new game.
		_gameEnded = false;
		GameManager.seed = seed;

		PackManager.Clear();
		// PackManager is cleared before the mode and control are rebuilt for the given countries.
		InitializeMode();

		game = new ClassicGameControl(seed, countries);
		GameManager.players = players;

		foreach (var p in players)
		{
			// Only the first player that matches the local user counts toward the avatar
			// achievement.
			if (p.userId == RiskUser.UserID)
			{
				Data.achievements.a_playDifferentAvatar5.AddUniqueItem(p.avatarIdx.ToString(), DAchievements.UniqueItemAchievementCondition.UseCountOfItems);
				break;
			}
		}

		StartNewsStatisticsAchievements();

		Settings.gamesStarted++;

		Data.tracking.t_Game_start.LogEvent
		(
			null, 
			null, 
			DTracking.GameType + ": " + DTracking.CurrentMap, 
			new Dimension[]
			{
				Dimension.Set(DimensionIndexes.USERID, 			DTracking.UserID),
				Dimension.Set(DimensionIndexes.ISPREMIUM, 		DTracking.IsPremium),
				Dimension.Set(DimensionIndexes.GAMEID, 			DTracking.RoomID),
				Dimension.Set(DimensionIndexes.ISHOST, 			DTracking.isHost),
				Dimension.Set(DimensionIndexes.PLAYERPOSITION, 	DTracking.PlayerPosition),
			}, 
			new Metric[]
			{
				Metric.Set(MetricIndexes.CARDCOUNT, 			DTracking.CardCount),
				Metric.Set(MetricIndexes.TERRITORYCOUNT, 		DTracking.CountryCount),
				Metric.Set(MetricIndexes.TROOPCOUNT, 			DTracking.UnitCount),
				Metric.Set(MetricIndexes.TURNCOUNT, 			DTracking.TurnsPassed),
			}

		);

	}	

	public static void GameStarted()
	{
		CheckRapidRoundRules();

	}

	public static void InitializeMode()
	{
		// Init the game mode 
		if (gameMode == eGameMode.worldDomination)
			mode = new WorldDominationMode();

		else if (gameMode == eGameMode.rapidRound)
			mode = new RapidRoundMode();

		else if (gameMode == eGameMode.rapidPercentage)
			mode = new RapidPercentageMode();
	}

	public static void StartNewsStatisticsAchievements()
	{
		Data.achievements.a_beat5AIsecret.SetAchievementValue(0, true);
		Data.achievements.a_beat5AIcapitals.SetAchievementValue(0, true);
		Data.achievements.a_beat5expertAIclassic.SetAchievementValue(0, true);
		Data.achievements.a_beat5expertAIfrance.SetAchievementValue(0, true);
		Data.achievements.a_beat5expertAIpirate.SetAchievementValue(0, true);

		UIManagerCast.ResetIdleTime();
		NewsStatistics.ResetNewsStats();
	}

	/// <summary>
	/// Start a Tutorial game.
	/// </summary>
	public static void StartTutorial()
	{
		if (NetworkManager.isConnected)
		{
			NetworkManager.Disconnect();
		}

		PackManager.SetPack(Data.packs.classic);
		PackManager.Show(false);

		// Fixed saved state that the tutorial always starts from.
		GameState.complete = "[50]>classic#[51]>easy#[52]>True#[53]>worldDomination#[54]>unlimited#[55]>False#[0]>classic#[1]>A|C|C|C|A|A|joker|B|A|A|B|B|C|B|joker|B|C|A|B|A|B|C|A|B|B|A|C|B|B|B|C|C|C|A|A|B|C|A|A|C|B|C|C#[2]>11|10|4|26|39|17|3|36|0|40|41|7|35|13|3|23|32|18|6|9|34|21|2|5|12|24|8|28|16|19|29|30|27|1|20|25|31|14|15|37|3|22|33#[3]>Eagle Defiance|Bertram Law|Camille Kane#[4]>0|1|5#[5]>4|3|4#[6]>||#[8]>9fc7ec715be23d2291cf9ee184adc032||#[9]>3|0|0#[10]>||3#[11]>||38#[12]>false,,|true,continents,easy|true,continents,easy#[13]>1|1|1|2|2|2|2|2|1|2|2|2|2|2|1|2|1|2|1|2|1|1|1|1|1|1|0|1|1|1|2|1|2|2|1|2|1|1|2|2|2|1#[14]>1|4|3|1|1|1|1|1|1|1|1|1|1|4|1|1|1|1|1|1|1|1|1|1|1|1|47|4|1|4|1|1|1|1|1|1|1|1|1|1|1|1#[100]>0#[101]>deploy#[102]>4";
		Settings.isTutorialGame = true;
		Config.setupGameType 	= Config.eGameSetupType.localSingle;

		// Reset the game tutorial.
		UIManager.game.tutorial.Reset();

		// Setup and refresh the game map.
		UIManager.game.map.OnUpdateState();

		// Assign Player 1 as Device User.
		Player player1 			= players[0];
		// players[0] is given the local user's identity so the tutorial is played as the device
		// user.
		player1.userId 			= RiskUser.UserID;
		player1.name 			= RiskUser.DisplayName;
		player1.deviceId 		= Settings.deviceID;
		player1.serverSession	= Settings.session;
		player1.rank 			= RiskUser.Rank;
		player1.isAdult 		= RiskUser.IsAdult;
		player1.avatarIdx 		= RiskUser.RiskAvatarID;
		player1.avatarUrl 		= RiskUser.avatarUrl;

		// Show tutorial info screen.
		DOVirtual
			.DelayedCall(0.25f, () => UIManager.game.tutorial.Show(Data.tutorial.tutorial_welcome))
		;

		Settings.gamesStarted++;
	}

	/// <summary>
	/// Clears the game data for controller and visual game.
	/// </summary>
	public static void ClearGame()
	{
		if (game != null)
		{
			// AI actions are stopped and per-game conquest lists cleared while game and players
			// still exist.
			game.cards.EndForceTradeCards();

			foreach (var p in players)
			{
				if (p.isAi)
					p.ai.StopAction();

				p.countriesConquered.Clear();
			}
		}

		if (UIManager.current != null && UIManager.current.state == BaseScreen.eState.game)
		{
			UIManager.game.CloseTray(BaseTray.eTray.none);
			UIManager.game.CloseAllAttackUi();
		}

		game = null;

		// Runs even when game was already null.
		UIManager.game.announcement.Reset();
	}

	/// <summary>
	/// Quit the game the game.
	/// </summary>
	public static void Quit()
	{
		// Calls from any screen other than game or game-end are logged and ignored.
		if (UIManager.current.state != BaseScreen.eState.game && UIManager.current.state != BaseScreen.eState.gameEnd)
		{
			Debug.Log("Can not quit, we are not in a game screen: #" + UIManager.current.state);
			return;
		}
		if (UIManager.game.tutorial.IsOpen)
		{
			UIManager.game.tutorial.Hide();
		}

		// Online games wait for the server and finish in the ConfirmQuit callback behind a
		// spinner; offline games finish at once.
		if (NetworkManager.isConnected && Config.SetupIsOnline)
		{
			UIManager.overlay.spinner.Open(true, true, Data.copy.popup_gameOnlinePersonQuitSpinner);
			NetworkRisk.QuitGame(ConfirmQuit);
		}
		else
		{
			ConfirmQuit(true);
		}
	}

	/// <summary>
	/// Any turnTime without a branch, unlimited included, returns the 60-second default; for
	/// example, minutes5 gives 300.
	/// </summary>
	public static float GetTurnTimeSeconds()
	{
		float seconds = 60;

		if (turnTime == eTurnTime.seconds60)
			seconds = 60;
		else if (turnTime == eTurnTime.seconds90)
			seconds = 90f;
		else if (turnTime == eTurnTime.seconds120)
			seconds = 120f;
		else if (turnTime == eTurnTime.minutes3)
			seconds = 60f * 3;
		else if (turnTime == eTurnTime.minutes5)
			seconds = 60f * 5;
		else if (turnTime == eTurnTime.minutes8)
			seconds = 60f * 8;

		return seconds;
	}

	/// <summary>
	/// Checks if the player lost all his territories and reduce his life.
	/// </summary>
	/// <returns><c>true</c>, if player still has lives to fight the game or <c>false</c> if the player lost all his lifes (defeated).</returns>
	/// <param name="player">Player.</param>
	public static bool CheckIfPlayerLost(Player player)
	{
		// Player lost all his territories
		if (player.countriesOwn.Length == 0 && game.mode != ClassicGameControl.eMode.claim)
		{
			player.OnDefeated();

			UIManager.game.announcement.Open(GameAnnouncement.eType.defeated, player);
			NetworkRisk.ShowAnnoucement(GameAnnouncement.eType.defeated, player);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Checks the game over.
	/// </summary>
	/// <returns><c>true</c>, if game was over, <c>false</c> otherwise.</returns>
	public static bool CheckGameOver()
	{
		// Guards: no mode, an end already handled, or a spectating device player outside the claim
		// phase all return false without checking.
		if (mode == null || _gameEnded || isProcessingResults || (game.devicePlayer.isSpectator && game.mode != ClassicGameControl.eMode.claim) )
			return false;

		// All countries must be owned by a player
		foreach (var c in PackManager.map.countries)
		{
			if (c.player == null)
				return false;
		}

		foreach (var p in players)
		{
			if (p.countriesOwn.Length == 0 && p.isSpectator == false)
				p.OnDefeated();
		}

		// Check mode game over event
		if (mode.IsGameOver())
		{
			// Set before the winner is reported, so later calls exit at the guard above.
			isProcessingResults = true;
			_gameEnded = true;

			Player playerWinner = mode.GetWinnerPlayer();

			if (playerWinner != null)
			{
				if (NetworkRisk.isNetGame)
				{
					NetworkRisk.EndGameWinner(playerWinner);
				}
				else
				{
					// Offline games rank everyone with the winner first and close the session
					// before showing the win screen.
					session.End( GetPlayerRanking(playerWinner) );
					UIManager.gameEnd.SetupWinner(playerWinner);
				}
			}

			return true;
		}

		// Count device players that still own countries
		int countPlayersPlaying = 0;

		foreach (var p in players)
		{
			if (p.countriesOwn.Length > 0 && p.isDevice)
				countPlayersPlaying++;
		}

		// When no device player owns countries, the loss screen is shown but false is still
		// returned.
		if (countPlayersPlaying <= 0)
		{
			if (NetworkManager.isConnected)
				NetworkRisk.ShowAnnoucement(GameAnnouncement.eType.defeated, game.devicePlayer);

			UIManager.gameEnd.SetupLost(game.devicePlayer);
		}

		return false;
	}

	public static bool IsGameOver()
	{
		if (mode != null)
			return mode.IsGameOver();
		else 
			return false;
	}

	public static Player[] GetPlayerRanking()
	{
		return GetPlayerRanking(null);
	}

	/// <summary>
	/// The winner is kept out of the scores and put first. The others follow by descending score.
	/// Passing null ranks every player by score alone.
	/// </summary>
	public static Player[] GetPlayerRanking(Player playerWinner)
	{
		List<Player> playerRanking 					= new List<Player>();
		Dictionary<Player, float> scores 			= new Dictionary<Player, float>();

		foreach (var player in players)
		{
			if (player != playerWinner)
				scores.Add(player, GetPlayerRankingScore(player));
		}

		var scoresSorted = from entry in scores orderby entry.Value descending select entry;

		if (playerWinner != null)
			playerRanking.Add(playerWinner);

		foreach (var s in scoresSorted)
		{
			playerRanking.Add(s.Key);
		}

		return playerRanking.ToArray();
	}

	/// <summary>
	/// Saves the game locally if the device was used by an online game.
	/// The game do not have a online session key. The save key is used instead.
	/// </summary>
	public static void SaveGameState()
	{
		if (game == null || UIManager.current.state != BaseScreen.eState.game)
			return;
		
		if (Settings.isTutorialGame)
			return;
		
		// The units panel is force-closed so the snapshot is taken with that panel closed.
		if (UIManager.game.units.isOpen)
			UIManager.game.units.ForceClose(true);
		
		Settings.offlineGameSaveState = GameState.complete;
	}

	public static void LoadGameState()
	{
		GameState.complete = Settings.offlineGameSaveState;

		// Runs after the state is applied, so mode is built from gameMode as it stands then.
		InitializeMode();

		session.ReConnected();
	}

	public static void ClearGameState()
	{
		Settings.Delete("offlineGameSaveState");
		Settings.Delete("offlineGameKey");
	}

	/// <summary>
	/// Setups the player units. Automatic adjust.
	/// </summary>
	private static void SetupPlayerUnits()
	{
		foreach (var p in players)
		{
			// Every player gets the same pool, set by the player count: 36 for two or fewer, 35,
			// 30 and 25 for three to five, and 20 for six; for example, four players get 30 each.
			if (players.Length <= 2)
				p.Units = 36;
			else if (players.Length <= 3)
				p.Units = 35;
			else if (players.Length <= 4)
				p.Units = 30;
			else if (players.Length <= 5)
				p.Units = 25;
			else if (players.Length <= 6)
				p.Units = 20;
		}
	}

	private static void CheckRapidRoundRules()
	{
		if (gameMode == eGameMode.rapidRound)
		{
			// If online, only the host can draw the cards
			if ((Config.SetupIsOnline && NetworkManager.isHost) || !Config.SetupIsOnline)
			{
				// Player owns 1 random card in start of game
				foreach (var p in players)
				{
					var card = game.cards.cardsPool.Draw();
					
					if (card != null)
						p.cards.Add(card);
				}
				
				if (Config.SetupIsOnline == false)
					UIManager.game.OnUpdateState();
				
				if (NetworkManager.isHost)
					NetworkRisk.RefreshPlayers();
			}
		}
	}

	/// <summary>
	/// Setups the territories. All the countries can be owned by the players.
	/// </summary>
	private static void SetupTerritories()
	{
		// Auto setup runs in claim mode: first each empty country is taken at random in turn
		// order, then spare units are placed on owned countries.
		game.mode = ClassicGameControl.eMode.claim;

		var countriesAvailable = new List<Country>(PackManager.map.countries);
		var max = 0;

		for (var i=0; i<players.Length; i++)
		{
			max = Mathf.Max(players[i].Units, max);
		}

		// Upper bound on iterations: every country once plus the largest unit pool for each
		// player. The loop normally stops earlier, when Next fails or no spare units remain.
		for (var i = (PackManager.map.countries.Length + (max * players.Length)) ; i>0 ; i--)
		{
			if (game.countEmptyCountries > 0)
			{
				var randomIndex = Random.Range(0, countriesAvailable.Count);
				var randomCountry = countriesAvailable[randomIndex];

				if (game.Claim(randomCountry))
				{
					// A country leaves the candidate list only when its claim succeeds.
					countriesAvailable.Remove(countriesAvailable[randomIndex]);
				}

				if (!game.Next(true))
				{
					break;
				}
			}
			else
			{
				if (game.mode == ClassicGameControl.eMode.claim && game.countSpareUnits == 0)
				{
					break;
				}
				else if (game.player.Units > 0)
				{
					var possConts = new List<Country>();
					
					for (var j = 0; j < PackManager.map.countries.Length; j++)
					{
						if (PackManager.map.countries[j].player == game.player)
						{
							possConts.Add(PackManager.map.countries[j]);
						}
					}

					// Later claims add units to a random country the current player already owns.
					game.Claim(possConts[Random.Range(0, possConts.Count)]);

					if (!game.Next(true))
					{
						break;
					}
				}
			}
		}
	}

	private static void ConfirmQuit(bool gotoHome = true)
	{
		// The winner is read before ClearGame, while mode still reflects the game.
		var playerWinner = mode.GetWinnerPlayer();

		if (playerWinner != null && playerWinner.isDevice)
			RiskUser.wonLastGame = true;
		else RiskUser.wonLastGame = false;

		Settings.ClearLastOnlineGame();
		
		UIManager.overlay.spinner.Close();
		
		ClearGameState();
		
		Settings.gameInProgress = false;
		ClearGame();
		
		session.Leave();
		
		foreach (var p in players)
		{
			if (p.isAi)
				p.ai.StopAction();
		}
		
		UIManager.game.CloseAllAttackUi();
		UIManager.game.attackDices.go.SetActive(false);
		
		NetworkManager.Leave(false);
		NetworkManager.Disconnect();
		
		game = null;
		
		if (gotoHome) UIManager.Goto(BaseScreen.eState.home, true, true);
	}


	private static float GetPlayerRankingScore(Player player)
	{
		float unitsTotalAll = 0;
		foreach (var p in players)
		{
			unitsTotalAll += p.totalUnits;
		}

		// Weighted score: continents up to 100, countries up to 50, unit share up to 25. For
		// example, 1 of 6 continents, 21 of 42 countries and 30 of 120 units give 16.7 + 25 + 6.25
		// ≈ 47.9.
		float ranking = 0;

		// 100% factor continents
		ranking += 100f * player.continentsOwn.Length / PackManager.map.continents.Length;

		// 50% factor countries
		ranking += 50f * player.countriesOwn.Length / PackManager.map.countries.Length;

		// 25% factor unit count
		ranking += 25f * player.totalUnits / unitsTotalAll;

		// Player lost, use penalty score
		if (game.playersLost.Contains(player))
		{
			var indexInList = game.playersLost.IndexOf(player);
			// Defeated players are overridden by position in playersLost: index 0 gets -2000 and
			// index 1 gets -1900, so they always rank below every surviving player.
			ranking = -2000 + (100 * indexInList);
		}

		return ranking;
	}

	/// <summary>
	/// Seeded in-place shuffle: each position i swaps with a random index from i to n-1. The same
	/// seed gives the same order. For example, n=4, i=0 and NextDouble 0.6 give r = (int)2.4 = 2,
	/// so elements 0 and 2 swap.
	/// </summary>
	private static void Shuffle<T>(int seed, T[] array) 
	{
		var random = new System.Random(seed);
		var n = array.Length;

		for (var i = 0; i < n; i++) 
		{
			// NextDouble returns a random number between 0 and 1.
			var r = i + (int)(random.NextDouble() * (n - i));
			var t = array[r];
			array[r] = array[i];
			array[i] = t;
		}
	}
}
