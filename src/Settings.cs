using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// User, device and game settings, each kept in PlayerPrefs under its own name as key. Numbers,
/// flags and enums (by value) are stored as ints, longs and string arrays as strings.
/// </summary>
public static class Settings
{
	/// <summary>
	/// An online game can be rejoined for as long as Photon keeps its empty room alive
	/// (NetworkManager sets EmptyRoomTtl to 300000 ms), counted from the last StoreLastOnlineGame.
	/// </summary>
	public const float lastOnlineGameValidSeconds = 300f;

	const char rpcBufferSplitChar = ',';

	#region Store
	public static void Init()
	{
		// The device id is made on the first start and kept from then on.
		string id = deviceID;
		if (PlayerPrefs.HasKey("language"))
			DTranslation.language = language;
	}

	public static T Get<T>(string key)
	{
		return Get<T>(key, default(T));
	}

	/// <summary>
	/// Returns defaultValue when the key was never set.
	/// </summary>
	public static T Get<T>(string key, T defaultValue)
	{
		if (!PlayerPrefs.HasKey(key))
			return defaultValue;

		Type type = typeof(T);
		if (type == typeof(int))
			return (T)(object)PlayerPrefs.GetInt(key);
		if (type == typeof(float))
			return (T)(object)PlayerPrefs.GetFloat(key);
		if (type == typeof(bool))
			return (T)(object)(PlayerPrefs.GetInt(key) != 0);
		if (type.IsEnum)
			return (T)Enum.ToObject(type, PlayerPrefs.GetInt(key));
		if (type == typeof(string))
			return (T)(object)PlayerPrefs.GetString(key);
		return (T)System.Convert.ChangeType(PlayerPrefs.GetString(key), type, CultureInfo.InvariantCulture);
	}

	public static void Set<T>(string key, T value)
	{
		object o = value;
		if (o is int)
			PlayerPrefs.SetInt(key, (int)o);
		else if (o is float)
			PlayerPrefs.SetFloat(key, (float)o);
		else if (o is bool)
			PlayerPrefs.SetInt(key, (bool)o ? 1 : 0);
		else if (o is Enum)
			PlayerPrefs.SetInt(key, System.Convert.ToInt32(o));
		else if (o == null)
			PlayerPrefs.SetString(key, string.Empty);
		else
			PlayerPrefs.SetString(key, System.Convert.ToString(o, CultureInfo.InvariantCulture));
	}

	public static void Delete(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	/// <summary>
	/// Reads a value written with ToString, as in a game state string: enums by name or number,
	/// flags as true/false or 1/0. An empty value gives the default of T (an empty string for
	/// strings).
	/// </summary>
	public static T Convert<T>(string value)
	{
		Type type = typeof(T);
		if (type == typeof(string))
			return (T)(object)(value ?? string.Empty);
		if (string.IsNullOrEmpty(value))
			return default(T);
		value = value.Trim();
		if (type.IsEnum)
			return (T)Enum.Parse(type, value, true);
		if (type == typeof(bool))
			return (T)(object)(value == "1" || (value != "0" && bool.Parse(value)));
		return (T)System.Convert.ChangeType(value, type);
	}
	#endregion

	#region Game settings
	/// <summary>
	/// Keeps the options of GameManager as the user's choice for the next game.
	/// </summary>
	public static void SaveGameSettings()
	{
		gameMode = GameManager.gameMode;
		botDifficulty = GameManager.botDifficulty;
		turnTime = GameManager.turnTime;
		isAutoSetup = GameManager.isAutoSetup;
		isFixedCardValues = GameManager.isFixedCardValues;
	}

	/// <summary>
	/// Gives GameManager the stored options, including a turn time the home screen chose.
	/// </summary>
	public static void LoadGameSettings()
	{
		GameManager.gameMode = gameMode;
		GameManager.botDifficulty = botDifficulty;
		GameManager.turnTime = turnTime;
		GameManager.isAutoSetup = isAutoSetup;
		GameManager.isFixedCardValues = isFixedCardValues;
	}

	/// <summary>
	/// The fixed options of an automatch game, the same the automatch host creates its room with.
	/// </summary>
	public static void AutoMatchGameSettings()
	{
		GameManager.gameMode = GameManager.eGameMode.worldDomination;
		GameManager.isAutoSetup = true;
		GameManager.isFixedCardValues = false;
		GameManager.isFortifyOnce = true;
		GameManager.turnTime = GameManager.eTurnTime.minutes3;
	}

	public static GameManager.eGameMode gameMode {
		get { return Get("gameMode", GameManager.eGameMode.worldDomination); }
		set { Set("gameMode", value); }
	}
	public static AI.Difficulty botDifficulty {
		get { return Get("botDifficulty", AI.Difficulty.medium); }
		set { Set("botDifficulty", value); }
	}
	public static GameManager.eTurnTime turnTime {
		get { return Get("turnTime", GameManager.eTurnTime.seconds60); }
		set { Set("turnTime", value); }
	}
	public static bool isAutoSetup {
		get { return Get("isAutoSetup", true); }
		set { Set("isAutoSetup", value); }
	}
	public static bool isFixedCardValues {
		get { return Get("isFixedCardValues", true); }
		set { Set("isFixedCardValues", value); }
	}
	public static int lastMapPlayed {
		get { return Get("lastMapPlayed", 0); }
		set { Set("lastMapPlayed", value); }
	}
	public static MultiplayerFilters.FilterSetup filterSetup {
		get { return Get("filterSetup", MultiplayerFilters.FilterSetup.All); }
		set { Set("filterSetup", value); }
	}
	public static MultiplayerFilters.FilterGameMode filterGameMode {
		get { return Get("filterGameMode", MultiplayerFilters.FilterGameMode.All); }
		set { Set("filterGameMode", value); }
	}
	public static MultiplayerFilters.FilterCardBonus filterCardBonus {
		get { return Get("filterCardBonus", MultiplayerFilters.FilterCardBonus.All); }
		set { Set("filterCardBonus", value); }
	}
	public static MultiplayerFilters.FilterDifficulty filterDifficulty {
		get { return Get("filterDifficulty", MultiplayerFilters.FilterDifficulty.All); }
		set { Set("filterDifficulty", value); }
	}
	public static MultiplayerFilters.FilterTurnTimer filterTurnTime {
		get { return Get("filterTurnTime", MultiplayerFilters.FilterTurnTimer.All); }
		set { Set("filterTurnTime", value); }
	}
	public static bool territoryNames {
		get { return Get("territoryNames", true); }
		set { Set("territoryNames", value); }
	}
	public static bool turnVibration {
		get { return Get("turnVibration", true); }
		set { Set("turnVibration", value); }
	}
	public static bool confirmEndPhase {
		get { return Get("confirmEndPhase", true); }
		set { Set("confirmEndPhase", value); }
	}
	public static DTranslation.eLanguage language {
		get { return Get("language", DTranslation.eLanguage.en); }
		set { Set("language", value); }
	}
	public static bool hasLanguageSet {
		get { return Get("hasLanguageSet", false); }
		set { Set("hasLanguageSet", value); }
	}
	public static float CCInsetAmount {
		get { return Get("CCInsetAmount", 0f); }
		set { Set("CCInsetAmount", value); }
	}
	#endregion

	#region Games in progress
	public static bool isTutorialGame {
		get { return Get("isTutorialGame", false); }
		set { Set("isTutorialGame", value); }
	}
	/// <summary>
	/// Still set at the next start when the app ended during a game; the home screen then asks the
	/// server to refund the tokens spent on it.
	/// </summary>
	public static bool gameInProgress {
		get { return Get("gameInProgress", false); }
		set { Set("gameInProgress", value); }
	}
	public static string offlineGameSaveState {
		get { return Get("offlineGameSaveState", string.Empty); }
		set { Set("offlineGameSaveState", value); }
	}
	public static bool hasOfflineGameSaved {
		get { return !string.IsNullOrEmpty(offlineGameSaveState); }
	}
	public static string lastOnlineGameId {
		get { return Get("lastOnlineGameId", string.Empty); }
		set { Set("lastOnlineGameId", value); }
	}
	public static Config.eGameSetupType lastOnlineGameSetupType {
		get { return Get("lastOnlineGameSetupType", Config.eGameSetupType.onlineJoin); }
		private set { Set("lastOnlineGameSetupType", value); }
	}

	/// <summary>
	/// Remembers the joined room, its setup type and the time, so the game can be rejoined after
	/// a drop or a restart. The game screen calls this every few seconds while playing.
	/// </summary>
	public static void StoreLastOnlineGame()
	{
		if (NetworkManager.room != null)
			lastOnlineGameId = NetworkManager.room.name;
		lastOnlineGameSetupType = Config.setupGameType;
		Set("lastOnlineGameTime", DateTime.UtcNow.Ticks);
	}

	public static bool IsLastOnlineGameValid {
		get {
			if (string.IsNullOrEmpty(lastOnlineGameId) || !PlayerPrefs.HasKey("lastOnlineGameTime"))
				return false;
			double seconds = (DateTime.UtcNow - new DateTime(Get("lastOnlineGameTime", 0L))).TotalSeconds;
			return seconds >= 0 && seconds < lastOnlineGameValidSeconds;
		}
	}

	public static void ClearLastOnlineGame()
	{
		Delete("lastOnlineGameId");
		Delete("lastOnlineGameSetupType");
		Delete("lastOnlineGameTime");
	}

	/// <summary>
	/// Keys of the buffered RPCs already run in the current room, oldest first.
	/// </summary>
	public static string[] rpcBuffer {
		get {
			string s = Get("rpcBuffer", string.Empty);
			if (s.Length == 0)
				return new string[0];
			return s.Split(rpcBufferSplitChar);
		}
		set { Set("rpcBuffer", value == null ? string.Empty : string.Join(rpcBufferSplitChar.ToString(), value)); }
	}
	#endregion

	#region User
	public static long userID {
		get { return Get("userID", -1L); }
		set { Set("userID", value); }
	}
	/// <summary>
	/// A random id made on first use and kept for good; it names this device to the server and in
	/// online rooms.
	/// </summary>
	public static string deviceID {
		get {
			string id = Get("deviceID", string.Empty);
			if (id.Length == 0) {
				id = Guid.NewGuid().ToString("N");
				Set("deviceID", id);
			}
			return id;
		}
	}
	public static string name {
		get { return Get("name", string.Empty); }
		set { Set("name", value); }
	}
	public static string session {
		get { return Get("session", string.Empty); }
		set { Set("session", value); }
	}
	public static int age {
		get { return Get("age", 0); }
		set { Set("age", value); }
	}
	public static int rank {
		get { return Get("rank", 0); }
		set { Set("rank", value); }
	}
	public static int skill {
		get { return Get("skill", 0); }
		set { Set("skill", value); }
	}
	public static int leaderboardPos {
		get { return Get("leaderboardPos", 0); }
		set { Set("leaderboardPos", value); }
	}
	public static int avatarID {
		get { return Get("avatarID", -1); }
		set { Set("avatarID", value); }
	}
	public static RiskUser.SocialNetworkID avatarSource {
		get { return Get("avatarSource", RiskUser.SocialNetworkID.None); }
		set { Set("avatarSource", value); }
	}
	public static string avatarUrl {
		get { return Get("avatarUrl", string.Empty); }
		set { Set("avatarUrl", value); }
	}
	public static string facebookID {
		get { return Get("facebookID", string.Empty); }
		set { Set("facebookID", value); }
	}
	public static string googlePlayID {
		get { return Get("googlePlayID", string.Empty); }
		set { Set("googlePlayID", value); }
	}
	public static string gamecenterID {
		get { return Get("gamecenterID", string.Empty); }
		set { Set("gamecenterID", value); }
	}
	public static bool hasRiskAccount {
		get { return Get("hasRiskAccount", false); }
		set { Set("hasRiskAccount", value); }
	}
	public static bool hasRiskPassword {
		get { return Get("hasRiskPassword", false); }
		set { Set("hasRiskPassword", value); }
	}
	public static bool pushNotifications {
		get { return Get("pushNotifications", false); }
		set { Set("pushNotifications", value); }
	}
	public static string pushNotificationToken {
		get { return Get("pushNotificationToken", string.Empty); }
		set { Set("pushNotificationToken", value); }
	}
	public static bool discoverGames {
		get { return Get("discoverGames", false); }
		set { Set("discoverGames", value); }
	}
	public static RiskUser.GameRequestSettings gameRequests {
		get { return Get("gameRequests", RiskUser.GameRequestSettings.Off); }
		set { Set("gameRequests", value); }
	}
	public static RiskUser.FriendRequestSettings friendRequests {
		get { return Get("friendRequests", RiskUser.FriendRequestSettings.Off); }
		set { Set("friendRequests", value); }
	}
	public static string ip {
		get { return Get("ip", string.Empty); }
		set { Set("ip", value); }
	}
	/// <summary>
	/// Premium is what the store says: the premium in-app purchase is owned.
	/// </summary>
	public static bool isPremium {
		get { return Data.iap.premium.IsPurchased; }
	}
	public static bool canPlayStrangers {
		get { return Get("canPlayStrangers", false); }
		set { Set("canPlayStrangers", value); }
	}
	public static bool allowAutomatch {
		get { return Get("allowAutomatch", false); }
		set { Set("allowAutomatch", value); }
	}
	public static bool isTvosReleased {
		get { return Get("isTvosReleased", false); }
		set { Set("isTvosReleased", value); }
	}

	/// <summary>
	/// Clears what belongs to the user's play: stats, achievement progress, tokens and saved or
	/// running games. Device settings and tips seen stay.
	/// </summary>
	public static void ResetUserProgress()
	{
		string[] keys = new string[] {
			"wins", "losses", "gamesStarted", "ratedGame", "lastSeenPremiumAdGames", "premiumAdNoTokens",
			"tokens", "tokenRefreshTime", "gameInProgress", "isTutorialGame", "offlineGameSaveState", "offlineGameKey",
			"newsUnreadCount", "newsHasCritical", "newsHasPlayedGame",
			"stats_updateTime", "stats_gamesPlayed", "stats_hoursPlayed",
			"stats_winsOnline", "stats_winsFriends", "stats_winsSingleplayer", "stats_winsPassAndPlay",
			"stats_lossesOnline", "stats_lossesFriends", "stats_lossesSingleplayer", "stats_lossesPassAndPlay",
			"stats_soldiersDefeated", "stats_soldiersLost", "stats_winStreak", "stats_loseStreak",
			"stats_fastestWin", "stats_slowestWin", "stats_leastMoves", "stats_mostMoves",
			"stats_rolls1", "stats_rolls2", "stats_rolls3", "stats_rolls4", "stats_rolls5", "stats_rolls6"
		};
		for (int i = 0; i < keys.Length; i++)
			Delete(keys[i]);

		foreach (DAchievements achievement in Data.achievements) {
			Delete("ach_" + achievement.id);
			Delete("ach_" + achievement.id + "_UniqueItemDictionary");
		}

		ClearLastOnlineGame();
		rpcBuffer = new string[0];
	}
	#endregion

	#region Tokens
	public static TokensState tokensState {
		get { return Get("tokensState", TokensState.Hide); }
		set { Set("tokensState", value); }
	}
	public static int tokens {
		get { return Get("tokens", 0); }
		set { Set("tokens", value); }
	}
	public static int maxTokens {
		get { return Get("maxTokens", 0); }
		set { Set("maxTokens", value); }
	}
	/// <summary>
	/// UTC ticks of the next token.
	/// </summary>
	public static long tokenRefreshTime {
		get { return Get("tokenRefreshTime", 0L); }
		set { Set("tokenRefreshTime", value); }
	}
	/// <summary>
	/// Seconds per refill period.
	/// </summary>
	public static int tokenGenerationPeriod {
		get { return Get("tokenGenerationPeriod", 0); }
		set { Set("tokenGenerationPeriod", value); }
	}
	public static int tokensPerPeriod {
		get { return Get("tokensPerPeriod", 0); }
		set { Set("tokensPerPeriod", value); }
	}
	public static bool goToTokensRestored {
		get { return Get("goToTokensRestored", false); }
		set { Set("goToTokensRestored", value); }
	}

	// Costs per game as the server sends them; one token each until it has.
	public static int tokenCostSingle {
		get { return Get("tokenCostSingle", 1); }
		set { Set("tokenCostSingle", value); }
	}
	public static int tokenCostPassPlay {
		get { return Get("tokenCostPassPlay", 1); }
		set { Set("tokenCostPassPlay", value); }
	}
	public static int tokensCostFriendsCreate {
		get { return Get("tokensCostFriendsCreate", 1); }
		set { Set("tokensCostFriendsCreate", value); }
	}
	public static int tokensCostFriendsJoin {
		get { return Get("tokensCostFriendsJoin", 1); }
		set { Set("tokensCostFriendsJoin", value); }
	}
	public static int tokensCostStrangersCreate {
		get { return Get("tokensCostStrangersCreate", 1); }
		set { Set("tokensCostStrangersCreate", value); }
	}
	public static int tokensCostStrangersJoin {
		get { return Get("tokensCostStrangersJoin", 1); }
		set { Set("tokensCostStrangersJoin", value); }
	}

	public static int GetTokenCost(Config.eGameSetupType setupType)
	{
		switch (setupType) {
			case Config.eGameSetupType.localSingle: return tokenCostSingle;
			case Config.eGameSetupType.localGroup: return tokenCostPassPlay;
			case Config.eGameSetupType.friendsHost: return tokensCostFriendsCreate;
			case Config.eGameSetupType.friendsJoin: return tokensCostFriendsJoin;
			case Config.eGameSetupType.onlineHost: return tokensCostStrangersCreate;
			case Config.eGameSetupType.onlineJoin: return tokensCostStrangersJoin;
		}
		return tokenCostSingle;
	}
	#endregion

	#region Cast
	/// <summary>
	/// True from a cast connection until it has shown to work. Still set at the next start, it
	/// means the app died while connecting, and the loading screen reports this device.
	/// </summary>
	public static bool attemptingToConnectToCC {
		get { return Get("attemptingToConnectToCC", false); }
		set { Set("attemptingToConnectToCC", value); }
	}
	public static bool loadedDeviceExclusionList {
		get { return Get("loadedDeviceExclusionList", false); }
		set { Set("loadedDeviceExclusionList", value); }
	}
	public static bool deviceExcludedFromCC {
		get { return Get("deviceExcludedFromCC", false); }
		private set { Set("deviceExcludedFromCC", value); }
	}
	/// <summary>
	/// What the exclusion list knows a device by: its model.
	/// </summary>
	public static string deviceExclusionInfo {
		get { return SystemInfo.deviceModel; }
	}

	/// <summary>
	/// Takes the server's list of devices that cannot cast. An entry is a device model, or a
	/// record holding one; this device is excluded when one of them names its model.
	/// </summary>
	public static void ProcessExclusionList(List<object> exclusions)
	{
		bool excluded = false;
		string device = deviceExclusionInfo;
		if (exclusions != null && !string.IsNullOrEmpty(device)) {
			foreach (object entry in exclusions) {
				IDictionary record = entry as IDictionary;
				if (record != null) {
					foreach (object value in record.Values)
						excluded |= IsDevice(value, device);
				}
				else excluded |= IsDevice(entry, device);
			}
		}
		deviceExcludedFromCC = excluded;
	}

	static bool IsDevice(object value, string device)
	{
		return value != null && string.Equals(value.ToString().Trim(), device, StringComparison.OrdinalIgnoreCase);
	}
	#endregion

	#region Counters and flags
	public static bool appRunning {
		get { return Get("appRunning", false); }
		set { Set("appRunning", value); }
	}
	public static bool hasAppCrashedEver {
		get { return Get("hasAppCrashedEver", false); }
		set { Set("hasAppCrashedEver", value); }
	}
	public static bool isMaintenanceMode {
		get { return Get("isMaintenanceMode", false); }
		set { Set("isMaintenanceMode", value); }
	}
	/// <summary>
	/// Seconds until maintenance starts, -1 when none is planned.
	/// </summary>
	public static long maintenanceStarts {
		get { return Get("maintenanceStarts", -1L); }
		set { Set("maintenanceStarts", value); }
	}
	/// <summary>
	/// Seconds the running maintenance lasts, -1 when unknown.
	/// </summary>
	public static long maintenanceDuration {
		get { return Get("maintenanceDuration", -1L); }
		set { Set("maintenanceDuration", value); }
	}
	public static bool showedMaintenanceModeAlert {
		get { return Get("showedMaintenanceModeAlert", false); }
		set { Set("showedMaintenanceModeAlert", value); }
	}
	public static int newsUnreadCount {
		get { return Get("newsUnreadCount", 0); }
		set { Set("newsUnreadCount", value); }
	}
	public static bool newsHasCritical {
		get { return Get("newsHasCritical", false); }
		set { Set("newsHasCritical", value); }
	}
	public static bool newsHasPlayedGame {
		get { return Get("newsHasPlayedGame", false); }
		set { Set("newsHasPlayedGame", value); }
	}
	public static int gamesStarted {
		get { return Get("gamesStarted", 0); }
		set { Set("gamesStarted", value); }
	}
	public static int wins {
		get { return Get("wins", 0); }
		set { Set("wins", value); }
	}
	public static int losses {
		get { return Get("losses", 0); }
		set { Set("losses", value); }
	}
	public static bool ratedGame {
		get { return Get("ratedGame", false); }
		set { Set("ratedGame", value); }
	}
	public static int storeItemsLastVisitedShop {
		get { return Get("storeItemsLastVisitedShop", 0); }
		set { Set("storeItemsLastVisitedShop", value); }
	}
	public static bool premiumAdNoTokens {
		get { return Get("premiumAdNoTokens", false); }
		set { Set("premiumAdNoTokens", value); }
	}
	public static int lastSeenPremiumAdGames {
		get { return Get("lastSeenPremiumAdGames", 0); }
		set { Set("lastSeenPremiumAdGames", value); }
	}

	public static bool hasSeenIntro {
		get { return Get("hasSeenIntro", false); }
		set { Set("hasSeenIntro", value); }
	}
	public static bool hasSeenTryOfflineFirstMessage {
		get { return Get("hasSeenTryOfflineFirstMessage", false); }
		set { Set("hasSeenTryOfflineFirstMessage", value); }
	}
	public static bool hasSeenStrangersModeMessage {
		get { return Get("hasSeenStrangersModeMessage", false); }
		set { Set("hasSeenStrangersModeMessage", value); }
	}
	public static bool hasSeenLocalDiscoveryMessage {
		get { return Get("hasSeenLocalDiscoveryMessage", false); }
		set { Set("hasSeenLocalDiscoveryMessage", value); }
	}
	public static bool hasSeenCastMessage {
		get { return Get("hasSeenCastMessage", false); }
		set { Set("hasSeenCastMessage", value); }
	}
	public static bool hasSeenMapSettingsTip {
		get { return Get("hasSeenMapSettingsTip", false); }
		set { Set("hasSeenMapSettingsTip", value); }
	}
	public static bool hasSeenhomeCanAddNameTip {
		get { return Get("hasSeenhomeCanAddNameTip", false); }
		set { Set("hasSeenhomeCanAddNameTip", value); }
	}
	public static bool hasSeenCreateAccountTip {
		get { return Get("hasSeenCreateAccountTip", false); }
		set { Set("hasSeenCreateAccountTip", value); }
	}
	public static bool hasSeenTvOSDiceTip {
		get { return Get("hasSeenTvOSDiceTip", false); }
		set { Set("hasSeenTvOSDiceTip", value); }
	}

	// Tip counters count up to a showing and are then parked at 10.
	public static int diceArrowTipCounter {
		get { return Get("diceArrowTipCounter", 0); }
		set { Set("diceArrowTipCounter", value); }
	}
	public static int mapScrollingTipCounter {
		get { return Get("mapScrollingTipCounter", 0); }
		set { Set("mapScrollingTipCounter", value); }
	}
	public static int profileScrollingTipCounter {
		get { return Get("profileScrollingTipCounter", 0); }
		set { Set("profileScrollingTipCounter", value); }
	}
	public static int settingsScrollingTipCounter {
		get { return Get("settingsScrollingTipCounter", 0); }
		set { Set("settingsScrollingTipCounter", value); }
	}
	public static int homeProfileTipCounter {
		get { return Get("homeProfileTipCounter", 0); }
		set { Set("homeProfileTipCounter", value); }
	}
	#endregion
}
