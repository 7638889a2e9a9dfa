/*
 * Checks that Settings keeps its values in PlayerPrefs rather than only in memory, and that it
 * maps setup types to token costs and times out the last online game. Each persistence test writes
 * values, calls Restart to drop PlayerPrefs' in-memory cache, and reads them back, so a pass means
 * the value was read from storage. The tests change statics of Settings, GameManager and
 * PlayerPrefs, so they join the in-process collection and run one at a time.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

[Collection(TestSetup.InProcess)]
public class SettingsTests
{
	/// <summary>What a restart does to the settings: PlayerPrefs forgets what it holds in memory and reads its file again.</summary>
	static void Restart()
	{
		// Setting the private static s_Values to null empties the cache, so the next read loads
		// the file again; if that field is ever renamed, GetField returns null and SetValue throws
		// a NullReferenceException.
		typeof(PlayerPrefs).GetField("s_Values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	[Fact]
	public void SettingsSurviveARestart()
	{
		Settings.name = "Ada Lovelace";
		Settings.userID = 4200000001L;
		Settings.turnTime = GameManager.eTurnTime.minutes3;
		Settings.territoryNames = true;
		Settings.rpcBuffer = new[] { "a1", "b2" };
		// deviceID is read before the restart so the test can check afterwards that it is kept,
		// not generated again.
		string device = Settings.deviceID;

		Restart();

		Assert.Equal("Ada Lovelace", Settings.name);
		Assert.Equal(4200000001L, Settings.userID);
		Assert.Equal(GameManager.eTurnTime.minutes3, Settings.turnTime);
		Assert.True(Settings.territoryNames);
		Assert.Equal(new[] { "a1", "b2" }, Settings.rpcBuffer);
		Assert.Equal(device, Settings.deviceID);
	}

	[Fact]
	public void LoadGameSettingsGivesTheGameWhatSaveGameSettingsStored()
	{
		GameManager.gameMode = GameManager.eGameMode.rapidPercentage;
		GameManager.botDifficulty = AI.Difficulty.hard;
		GameManager.turnTime = GameManager.eTurnTime.minutes3;
		GameManager.isAutoSetup = false;
		GameManager.isFixedCardValues = true;
		Settings.SaveGameSettings();

		// Every field gets a value different from the one saved, so each assertion below passes
		// only if LoadGameSettings restored it.
		GameManager.gameMode = GameManager.eGameMode.worldDomination;
		GameManager.botDifficulty = AI.Difficulty.easy;
		GameManager.turnTime = GameManager.eTurnTime.unlimited;
		GameManager.isAutoSetup = true;
		GameManager.isFixedCardValues = false;
		Restart();
		Settings.LoadGameSettings();

		Assert.Equal(GameManager.eGameMode.rapidPercentage, GameManager.gameMode);
		Assert.Equal(AI.Difficulty.hard, GameManager.botDifficulty);
		Assert.Equal(GameManager.eTurnTime.minutes3, GameManager.turnTime);
		Assert.False(GameManager.isAutoSetup);
		Assert.True(GameManager.isFixedCardValues);
	}

	[Fact]
	public void EachSetupTypeCostsTheTokensTheServerSetForIt()
	{
		// The six costs are all different, so mapping one setup type to another's cost makes an
		// assertion fail.
		Settings.tokenCostSingle = 1;
		Settings.tokenCostPassPlay = 2;
		Settings.tokensCostFriendsCreate = 3;
		Settings.tokensCostFriendsJoin = 4;
		Settings.tokensCostStrangersCreate = 5;
		Settings.tokensCostStrangersJoin = 6;

		Assert.Equal(1, Settings.GetTokenCost(Config.eGameSetupType.localSingle));
		Assert.Equal(2, Settings.GetTokenCost(Config.eGameSetupType.localGroup));
		Assert.Equal(3, Settings.GetTokenCost(Config.eGameSetupType.friendsHost));
		Assert.Equal(4, Settings.GetTokenCost(Config.eGameSetupType.friendsJoin));
		Assert.Equal(5, Settings.GetTokenCost(Config.eGameSetupType.onlineHost));
		Assert.Equal(6, Settings.GetTokenCost(Config.eGameSetupType.onlineJoin));
	}

	[Fact]
	public void TheLastOnlineGameCanBeRejoinedOnlyUntilItsTimeRunsOut()
	{
		Settings.ClearLastOnlineGame();
		Assert.False(Settings.IsLastOnlineGameValid);

		Settings.lastOnlineGameId = "room-1";
		Settings.StoreLastOnlineGame();
		Assert.True(Settings.IsLastOnlineGameValid);

		// The stored time is one second past the validity window: for a window of N seconds it is
		// now minus N+1 seconds, in UTC ticks, written under the key the test expects
		// StoreLastOnlineGame to use.
		long stored = DateTime.UtcNow.AddSeconds(-Settings.lastOnlineGameValidSeconds - 1).Ticks;
		Settings.Set("lastOnlineGameTime", stored);
		Assert.False(Settings.IsLastOnlineGameValid);
	}
}
