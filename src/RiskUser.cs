/*
 * Keeps the signed-in player's profile as static state, most of it stored through Settings, and
 * drives its server and social-SDK exchanges. A public call stores a callback in a shared slot,
 * usually genericCallback, and then makes a Data.serverApi call or an SDK request. The reply
 * reaches a static handler, which updates state, raises OnRiskUserChanged or
 * OnFriendsOrNotificationsChanged and calls the stored callback. Error codes follow one rule: -1
 * means success, and zero or above is a failure code. InitUserAndServer must run first, because it
 * creates the friend, request and invite lists that lookups and reset use. Login, friend polling,
 * friend discovery and avatar loading each run as a chain of callbacks in which one step starts
 * the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// All state here is static, so there is one copy per app. When two operations that share a
/// callback slot overlap, the callback stored last is the one called for both replies.
/// </summary>
public static class RiskUser
{

    #region Public Stuff
    /// <summary>
    /// The numeric values travel to and from the server as name source, avatar source, connection
    /// typeID and friend batch network, so this order is part of the wire format. Code also
    /// compares by order: values below Facebook count as Risk-side sources in usesRiskAvatar,
    /// GetProfileAvatar and DestroySocialAvatar.
    /// </summary>
    public enum SocialNetworkID
    {
        None = 0,
        RiskNoPassword,
        Risk,
        Facebook,
        GooglePlay,
        Twitter,
        GameCenter,
    }

    /// <summary>
    /// Exchanged with the server as an int. UpdateUserInfo casts the server's
    /// userSettingsGameRequests number to this type, and UpdateUserSettings sends the int back, so
    /// the numbers must match the server's.
    /// </summary>
    public enum GameRequestSettings
    {
        Uninitialized = 0,
        All = 1,
        FriendsAndSimilarRank = 2,
        FriendsOnly = 3,
        Off = 4
    }

    /// <summary>
    /// Exchanged as an int in the same way, through userSettingsFriendRequests and
    /// UpdateUserSettings.
    /// </summary>
    public enum FriendRequestSettings
    {
        Uninitialized = 0,
        All = 1,
        SimilarRank = 2,
        Off = 3
    }

    /// <summary>
    /// As with every callback here, error is -1 on success and zero or above on failure.
    /// friendsAdded is the server's added count on success and 0 otherwise.
    /// </summary>
    public delegate void FindFriendsCallback(int error, int friendsAdded);
    /// <summary>
    /// item is the server reply, and friend is the pendingAddBlockFriend entry the operation worked
    /// on.
    /// </summary>
    public delegate void FindRiskFriendCallback(DServerApi item, int error, RiskFriend friend);
    /// <summary>
    /// entries is null on failure and a freshly built list on success.
    /// </summary>
    public delegate void LoadLeaderboardCallback(int error, List<RiskFriend> entries);

    /// <summary>
    /// Raised after login, refresh, logout and connection replies so that listeners can re-read the
    /// static profile.
    /// </summary>
    public static System.Action OnRiskUserChanged;
    /// <summary>
    /// Raised after friend discovery, add, block and each successful polling pass.
    /// </summary>
    public static System.Action OnFriendsOrNotificationsChanged;

    /// <summary>
    /// Batch size for sending social friend IDs. OnFindingFriendsProcessing sends at most this many
    /// IDs per friendsUpdate request.
    /// </summary>
    const int FindLoadFriendsStep = 500;
    /// <summary>
    /// Shared callback slot. Most public methods overwrite it, and reply handlers and SDK callbacks
    /// read it later, so it must still hold the right callback when the reply arrives.
    /// </summary>
    static DServerApi.delegateLoaded genericCallback;
    static bool getConnectionWithImages;
    /// <summary>
    /// Connections reply held while Facebook user data loads, then replayed into
    /// OnConnectionsReturned.
    /// </summary>
    static DServerApi connectionData;
    /// <summary>
    /// Keeps the caller's checkAccountExists across SDK round trips, so the re-entered
    /// LoginFacebook or LoginGooglePlay makes the same choice.
    /// </summary>
    static bool lastLoginCheckAccountExists;
    /// <summary>
    /// Set once a connections reply is handled. Until then GetUserNames always asks the server, and
    /// ResetUserAndProgress clears it again.
    /// </summary>
    static bool gotUsernames;
    static bool checkValidNamesInConnections;
    static DServerApi.delegateLoaded GetConnectionsCallback;
    /// <summary>
    /// Avatar choice held until profileSetAvatar or profileSetAvatarConnection succeeds.
    /// OnAvatarSet then copies these values into the stored avatar state.
    /// </summary>
    static int pendingRiskAvatar;
    static SocialNetworkID pendingAvatarSource;
    static Texture2D pendingAvatarTexture;
    /// <summary>
    /// In-memory copy of the current avatar. GetProfileAvatar returns it directly while it is set,
    /// and DestroySocialAvatar nulls it so the next call rebuilds it.
    /// </summary>
    static Texture2D profileAvatar;
    static DServerApi.delegateLoaded recentPurchasesCallback;
    /// <summary>
    /// When true, OnGotPushToken sends settings even if neither the token nor the push flag has
    /// changed.
    /// </summary>
    static bool alwaysSendPushSettingsToserver;
    static FindRiskFriendCallback findFriendCallback;
    static FindRiskFriendCallback inviteFriendCallback;
    static FindFriendsCallback findFriendsCallback;
    static DServerApi.delegateLoaded loadFriendsCallback;
    /// <summary>
    /// Makes CheckForFriendAndInviteChanges run one polling pass at a time; FinishedLoadingFriends
    /// clears it.
    /// </summary>
    static bool checkingFriendsChanges;
    /// <summary>
    /// Per-pass flags set by OnIsFriendsUpdated. They choose which steps of the load chain call the
    /// server and which are skipped.
    /// </summary>
    static bool loadFriends;
    static bool loadRequests;
    static bool loadInvites;
    static bool loadNotifications;
    /// <summary>
    /// False makes the next poll reset all change times to zero, so every list with a nonzero
    /// server time reloads. Connecting or disconnecting a network sets it false.
    /// </summary>
    static bool initialFriendsLoad;
    /// <summary>
    /// Last change times reported by the server. A list reloads only when the newly reported time
    /// is nonzero and greater than the stored one.
    /// </summary>
    static long friendsLastChanged;
    static long requestsLastChanged;
    static long invitesLastChanged;
    static long notificationsLastChanged;
    /// <summary>
    /// One slot shared by add, block and invite. The reply handlers update the lists with this
    /// entry and report it, so a second such call before the first reply replaces it.
    /// </summary>
    static RiskFriend pendingAddBlockFriend;
    /// <summary>
    /// Friend discovery state: the IDs, the network they come from and the index of the next batch.
    /// Any network other than None marks a discovery as sending batches, and the Find*Friends
    /// methods then reject new calls.
    /// </summary>
    static string[] pendingFindFriendsIDs;
    static SocialNetworkID pendingFindFriendsNetwork;
    static int pendingFindFriendsCounter;
    static LoadLeaderboardCallback loadLeaderboardCallback;

    /// <summary>
    /// Set when a reply carries newUser 1, and cleared by SetRegistrationComplete and on reset. It
    /// is an auto-property, not a Settings value, so it lasts only while the app runs.
    /// </summary>
    public static bool NewUser { get; private set; }

    public static string DisplayName { get { return Settings.name; } private set { Settings.name = value; } }
    public static long UserID { get { return Settings.userID; } private set { Settings.userID = value; } }
    public static int LeaderboardPos { get { return Settings.leaderboardPos; } set { Settings.leaderboardPos = value; } }
    public static int Rank { get { return Settings.rank; } private set { Settings.rank = value; } }
    public static string GetRating() { return DPlayerRating.GetRatingFromRank(Rank, IsAdult).GetCopy(); }
    public static int Age { get { return Settings.age; } private set { Settings.age = value; } }
    /// <summary>
    /// This class sets Age only to 0 on reset, 10 when the server reports isRestricted 1, or 20
    /// otherwise. The threshold of 13 therefore splits restricted accounts from the rest.
    /// </summary>
    public static bool IsAdult { get { return Age >= 13; } }

    static string FacebookID { 
        get { return Settings.facebookID; }
        set { Settings.facebookID = value; }
    }
    static string GoogelPlayID { 
        get { return Settings.googlePlayID; }
        set { Settings.googlePlayID = value; }
    }
    static string GameCenterID { 
        get { return Settings.gamecenterID; }
        set { Settings.gamecenterID = value; }
    }
    public static bool HasRiskAccount { 
        get { return Settings.hasRiskAccount; }
        set { Settings.hasRiskAccount = value; }
    }
    public static bool HasRiskPassword { 
        get { return Settings.hasRiskPassword; }
        set { Settings.hasRiskPassword = value; }
    }
    /// <summary>
    /// A network counts as linked when its stored ID is nonempty. UpdateUserInfo fills these IDs
    /// from the server, and disconnect, logout and reset empty them.
    /// </summary>
    public static bool HasFacebook { get { return !string.IsNullOrEmpty(FacebookID); } }
    public static bool HasGooglePlay { get { return !string.IsNullOrEmpty(GoogelPlayID); } }
    public static bool HasGameCenter { get { return !string.IsNullOrEmpty(GameCenterID); } }
    /// <summary>
    /// Logged in means the server has given a positive userID; reset sets it to 0.
    /// </summary>
    public static bool isLoggedIn { get { return UserID > 0L; } }

    /// <summary>
    /// Chooses which network's saved name is shown. ChangeNameSource copies the matching
    /// per-network name into DisplayName, and UpdateUserInfo saves DisplayName under the matching
    /// network.
    /// </summary>
    public static SocialNetworkID nameSource { 
        get { return Settings.Get<SocialNetworkID>("nameSource", SocialNetworkID.None); }
        private set { Settings.Set("nameSource", value); }
    }
    public static string RiskUserName {
        get { return Settings.Get<string>("riskName", string.Empty); }
        private set { Settings.Set("riskName", value); }
    }
    public static string FacebookUserName {
        get { return Settings.Get<string>("facebookName", string.Empty); }
        private set { Settings.Set("facebookName", value); }
    }
    public static string GooglePlayUserName {
        get { return Settings.Get<string>("googleName", string.Empty); }
        private set { Settings.Set("googleName", value); }
    }
    public static string GameCenterUserName {
        get { return Settings.Get<string>("gamecenterName", string.Empty); }
        private set { Settings.Set("gamecenterName", value); }
    }
    /// <summary>
    /// True for None, RiskNoPassword or Risk sources with an avatar id of 1 or more. Reset sets the
    /// id to -1, which makes it false.
    /// </summary>
    public static bool usesRiskAvatar { get { return avatarSource < SocialNetworkID.Facebook && RiskAvatarID >= 1; } }

    public static SocialNetworkID avatarSource {
        get { return Settings.avatarSource; }
        set { Settings.avatarSource = value; }
    }
    public static int RiskAvatarID {
        get { return Settings.avatarID; }
        private set { Settings.avatarID = value; }
    }
    /// <summary>
    /// URL of the social avatar image. GetProfileAvatar compares it with cachedAvatarURL to decide
    /// whether the file on disk still matches.
    /// </summary>
    public static string avatarUrl {
        get { return Settings.avatarUrl; }
        private set { Settings.avatarUrl = value; }
    }
    /// <summary>
    /// Image URLs last seen for each network in the connections reply. OnAvatarSet copies the
    /// chosen one into avatarUrl and cachedAvatarURL.
    /// </summary>
    public static string FacebookUrl { get; private set; }
    public static string GooglePlayUrl { get; private set; }
    public static string GameCenterUrl { get; private set; }

    public static bool wonLastGame {
        get { return Settings.Get("wonLastGame", false); }
        set { Settings.Set("wonLastGame", value); }
    }

    public static bool hasReviewed {
        get { return Settings.Get<bool>("hasReviewed", false); }
        set { Settings.Set("hasReviewed", value); }
    }
    public static bool seenInitialReviewPopup {
        get { return Settings.Get<bool>("seenInitialReviewPopup", false); }
        set { Settings.Set("seenInitialReviewPopup", value); }
    }
    public static long lastReviewGamesPlayed {
        get { return Settings.Get("lastReviewGamesPlayed", 0L); }
        set { Settings.Set("lastReviewGamesPlayed", value); }
    }

    // Cache save for social avatars
    static string cachedAvatarURL {
        get { return Settings.Get("cachedAvatarURL", string.Empty); }
        set { Settings.Set("cachedAvatarURL", value); }
    }
    /// <summary>
    /// Folder for the single cachedAvatar.png file. Only one social avatar is cached at a time, and
    /// cachedAvatarURL records the URL it came from.
    /// </summary>
    static string cachedAvatarPath = Application.persistentDataPath + "/risk/";
    static bool canCacheAvatars = true;
    /// <summary>
    /// Per-network avatar textures, filled by ProcessConnections when images are requested. Reset
    /// destroys them unless they are the shared AvatarMissing asset.
    /// </summary>
    public static Texture2D facebookAvatar { get; private set; }
    public static Texture2D googlePlayAvatar { get; private set; } 
    public static Texture2D gameCenterAvatar { get; private set; }

    public static bool IsPremium { get { return Settings.isPremium; } }
    public static bool pushNotifications { 
        get { return Settings.pushNotifications; }
        set { Settings.pushNotifications = value; }
    }
    public static string pushNotificationToken {
        get { return Settings.pushNotificationToken; }
        private set { Settings.pushNotificationToken = value; }
    }
    /// <summary>
    /// True once UpdateUserSettings has run with pushNotifications on, and cleared for a new
    /// account. While it is false, GetPushToken reports success without registering the device.
    /// </summary>
    public static bool hasRequestedNotifications {
        get { return Settings.Get("canRequestNotifications", false); }
        set { Settings.Set("canRequestNotifications", value); }
    }
    /// <summary>
    /// Reads false for restricted accounts whatever is stored; the setter still stores the value.
    /// </summary>
    public static bool discoverGames { 
        get { return IsAdult && Settings.discoverGames; }
        set { Settings.discoverGames = value; }
    }
    public static GameRequestSettings gameRequestSettings { 
        get { return Settings.gameRequests; }
        set { Settings.gameRequests = value; }
    }
    public static FriendRequestSettings friendRequestSettings {
        get { return Settings.friendRequests; }	
        set { Settings.friendRequests = value; }
    }
    /// <summary>
    /// Keeps the stored setting and the active DTranslation language in step.
    /// </summary>
    public static DTranslation.eLanguage language 
    { 
        get { return Settings.language; }
        set { 
            Settings.language = value;
            DTranslation.language = value;
        }
    }

    /// <summary>
    /// Comes from the server's pollInterval. A zero from the server becomes float.MaxValue, and
    /// reset sets 30.
    /// </summary>
    public static float FriendsChangedPollInterval { get; private set; }
    /// <summary>
    /// Created by InitUserAndServer and refilled in place by the polling chain; entries are reused
    /// by index rather than replaced.
    /// </summary>
    public static List<RiskFriend> friends { get; private set; }
    public static List<RiskFriend> friendRequests { get; private set; }
    /// <summary>
    /// Game keys of the open invites, in server order.
    /// </summary>
    public static List<string> gameInvites { get; private set; }

    public static int lastOfferCount {
        get { return Settings.Get("lastOfferCount", -1); }
        set { Settings.Set("lastOfferCount", value); }
    }
    public static long lastOfferTimeStarted { 
        get { return Settings.Get("lastOfferTimeStarted", 0L); }
        set { Settings.Set("lastOfferTimeStarted", value); }
    }
    public static bool lastOfferRemind { 
        get { return Settings.Get("lastOfferRemind", false); }
        set { Settings.Set("lastOfferRemind", value); }
    }

    /// <summary>
    /// Holds DateTime.UtcNow ticks from when stats last arrived. UpdateUserStats asks the server
    /// only when this value is earlier than now.
    /// </summary>
    static long timeToUpdateStats {
        get { return Settings.Get("stats_updateTime", 0L); }
        set { Settings.Set("stats_updateTime", value); }
    }
    /// <summary>
    /// OnUserStatsReturned rebuilds these totals from the server on each successful stats reply.
    /// </summary>
    public static long gamesPlayed {
        get { return Settings.Get("stats_gamesPlayed", 0L); }
        set { Settings.Set("stats_gamesPlayed", value); }
    }
    public static long hoursPlayed {
        get { return Settings.Get("stats_hoursPlayed", 0L); }
        set { Settings.Set("stats_hoursPlayed", value); }
    }
    public static long winsOnline {
        get { return Settings.Get("stats_winsOnline", 0L); }
        set { Settings.Set("stats_winsOnline", value); }
    }
    public static long winsFriends {
        get { return Settings.Get("stats_winsFriends", 0L); }
        set { Settings.Set("stats_winsFriends", value); }
    }
    public static long winsSingleplayer {
        get { return Settings.Get("stats_winsSingleplayer", 0L); }
        set { Settings.Set("stats_winsSingleplayer", value); }
    }
    public static long winsPassAndPlay {
        get { return Settings.Get("stats_winsPassAndPlay", 0L); }
        set { Settings.Set("stats_winsPassAndPlay", value); }
    }
    public static long lossesOnline {
        get { return Settings.Get("stats_lossesOnline", 0L); }
        set { Settings.Set("stats_lossesOnline", value); }
    }
    public static long lossesFriends {
        get { return Settings.Get("stats_lossesFriends", 0L); }
        set { Settings.Set("stats_lossesFriends", value); }
    }
    public static long lossesSingleplayer {
        get { return Settings.Get("stats_lossesSingleplayer", 0L); }
        set { Settings.Set("stats_lossesSingleplayer", value); }
    }
    public static long lossesPassAndPlay {
        get { return Settings.Get("stats_lossesPassAndPlay", 0L); }
        set { Settings.Set("stats_lossesPassAndPlay", value); }
    }
    public static long soldiersDefeated {
        get { return Settings.Get("stats_soldiersDefeated", 0L); }
        set { Settings.Set("stats_soldiersDefeated", value); }
    }
    public static long soldiersLost {
        get { return Settings.Get("stats_soldiersLost", 0L); }
        set { Settings.Set("stats_soldiersLost", value); }
    }
    public static int winStreak {
        get { return Settings.Get("stats_winStreak", 0); }
        set { Settings.Set("stats_winStreak", value); }
    }
    public static int loseStreak {
        get { return Settings.Get("stats_loseStreak", 0); }
        set { Settings.Set("stats_loseStreak", value); }
    }
    public static int fastestWin {
        get { return Settings.Get("stats_fastestWin", 0); }
        set { Settings.Set("stats_fastestWin", value); }
    }
    public static int slowestWin {
        get { return Settings.Get("stats_slowestWin", 0); }
        set { Settings.Set("stats_slowestWin", value); }
    }
    public static int leastMoves {
        get { return Settings.Get("stats_leastMoves", 0); }
        set { Settings.Set("stats_leastMoves", value); }
    }
    public static int mostMoves {
        get { return Settings.Get("stats_mostMoves", 0); }
        set { Settings.Set("stats_mostMoves", value); }
    }
    /// <summary>
    /// After a stats reply, each value is that face's share of all rolls, not a count. For example,
    /// 20 ones out of 120 rolls stores 20/120, about 0.167.
    /// </summary>
    public static float diceRolls1 {
        get { return Settings.Get("stats_rolls1", 0f); }
        set { Settings.Set("stats_rolls1", value); }
    }
    public static float diceRolls2 {
        get { return Settings.Get("stats_rolls2", 0f); }
        set { Settings.Set("stats_rolls2", value); }
    }
    public static float diceRolls3 {
        get { return Settings.Get("stats_rolls3", 0f); }
        set { Settings.Set("stats_rolls3", value); }
    }
    public static float diceRolls4 {
        get { return Settings.Get("stats_rolls4", 0f); }
        set { Settings.Set("stats_rolls4", value); }
    }
    public static float diceRolls5 {
        get { return Settings.Get("stats_rolls5", 0f); }
        set { Settings.Set("stats_rolls5", value); }
    }
    public static float diceRolls6 {
        get { return Settings.Get("stats_rolls6", 0f); }
        set { Settings.Set("stats_rolls6", value); }
    }

    /// <summary>
    /// Index 0 is face one and 5 is face six; any other index returns 0.
    /// </summary>
    public static float GetDiceRoll(int index)
    {
        switch (index)
        {
            case 0: return diceRolls1;
            case 1: return diceRolls2;
            case 2: return diceRolls3;
            case 3: return diceRolls4;
            case 4: return diceRolls5;
            case 5: return diceRolls6;
        }
        return 0;
    }
    /// <summary>
    /// Averages the six face shares, or the five left after leaving out the given index. Because
    /// the shares sum to 1 after a stats reply, the full average is 1/6. Leaving out face six with
    /// a share of 0.2 gives (1 - 0.2) / 5 = 0.16.
    /// </summary>
    public static float GetDiceAverage(int exclude = -1)
    {
        return ((exclude != 0 ? diceRolls1 : 0) +
                (exclude != 1 ? diceRolls2 : 0) +
                (exclude != 2 ? diceRolls3 : 0) +
                (exclude != 3 ? diceRolls4 : 0) +
                (exclude != 4 ? diceRolls5 : 0) +
                (exclude != 5 ? diceRolls6 : 0)) / (exclude != -1 ? 5 : 6);
    }
    #endregion

    #region Init and Login
    /// <summary>
    /// Must run before anything touches friends, friendRequests or gameInvites, because those lists
    /// are created here. It starts the Facebook SDK init, which completes in FacebookInitComplete,
    /// then picks a language, clears the maintenance flag and opens a session. The reply reaches
    /// callback through OnUserDataReturned.
    /// </summary>
    public static void InitUserAndServer(DServerApi.delegateLoaded callback)
    {
        // Subscribing before Init means the handler is attached even if Init completes before it
        // returns.
        SPFacebook.OnInitCompleteAction += FacebookInitComplete;
        SA_Singleton<SPFacebook>.Instance.Init("YOUR_FACEBOOK_APP_ID");

        friends = new List<RiskFriend>();
        friendRequests = new List<RiskFriend>();
        gameInvites = new List<string>();
        genericCallback = callback;

        Settings.isMaintenanceMode = false;
        InitializeLanguage();

        Data.serverApi.sessionInit.Call(OnUserDataReturned, Server.initVars);
    }

    /// <summary>
    /// On first run, the device language picks English, French, German or Spanish, and anything
    /// else falls back to English. A saved Italian choice is replaced by English; any other saved
    /// choice is kept. Both paths write through the language property, which also updates
    /// DTranslation.
    /// </summary>
    static void InitializeLanguage()
    {
        if (!Settings.hasLanguageSet)
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.English:
                    language = DTranslation.eLanguage.en;
                    break;
                case SystemLanguage.French:
                    language = DTranslation.eLanguage.fr;
                    break;
                case SystemLanguage.German:
                    language = DTranslation.eLanguage.de;
                    break;
                case SystemLanguage.Spanish:
                    language = DTranslation.eLanguage.es;
                    break;
                default:
                    language = DTranslation.eLanguage.en;
                    break;
            }
        }
        else if (language == DTranslation.eLanguage.it)
        {
            language = DTranslation.eLanguage.en;
        }
    }

    /// <summary>
    /// Unsubscribes itself so the handler does not run again on a later init, then reports the app
    /// activation to Facebook.
    /// </summary>
    static void FacebookInitComplete()
    {
        SPFacebook.OnInitCompleteAction -= FacebookInitComplete;
        Facebook.Unity.FB.ActivateApp();
    }

    /// <summary>
    /// Clears NewUser only; nothing is sent to the server.
    /// </summary>
    public static void SetRegistrationComplete()
    {
        NewUser = false;
    }

    /// <summary>
    /// Logout of the server and all social networks
    /// </summary>
    public static void Logout(DServerApi.delegateLoaded callback)
    {
        // callback is answered from OnLogout after the server replies. The SDK logouts and ID
        // clearing happen at once, so HasFacebook and the other link checks read false before the
        // reply.
        genericCallback = callback;
        Data.serverApi.sessionLogout.Call(OnLogout);

        LogoutOfFacebook();
        LogoutOfGooglePlay();
        LogoutOfGameCenter();

        FacebookID = string.Empty;
        GoogelPlayID = string.Empty;
        GameCenterID = string.Empty;
    }

    /// <summary>
    /// Log in with a risk account
    /// </summary>
    public static void LoginRisk(string name, string pass, DServerApi.delegateLoaded callback)
    {
        // The reply goes through OnUserDataReturned, which resets all local progress first when
        // the returned userID differs from the stored one.
        genericCallback = callback;
        Data.serverApi.sessionLogin.Call(OnUserDataReturned, name, pass);
    }

    /// <summary>
    /// Create a new risk account
    /// </summary>
    public static void CreateRiskAccount(object firstNameID, object secondNameID, object versionID, object password, DServerApi.delegateLoaded callback)
    {
        genericCallback = callback;
        // Sends the currently stored Age along with the name parts and password. The reply logs
        // the new account in through OnUserDataReturned.
        Data.serverApi.sessionNewUser.Call(OnUserDataReturned, firstNameID, secondNameID, versionID, Age, password);
    }

    /// <summary>
    /// Set the name of the risk account
    /// </summary>
    public static void SetRiskName(object firstNameID, object secondNameID, object versionID, DServerApi.delegateLoaded callback)
    {
        genericCallback = callback;
        // The reply is handled as a user object, so the new name arrives through UpdateUserInfo
        // and is not set here.
        Data.serverApi.profileSetName.Call(OnUserDataReturned, firstNameID, secondNameID, versionID);
    }

    /// <summary>
    /// Change the password of the risk account
    /// </summary>
    public static void ChangePassword(string oldPass, string newPass, DServerApi.delegateLoaded callback)
    {
        genericCallback = callback;
        // The server call takes the new password before the old one. On success,
        // OnChangePasswordCallback marks the account as having a password.
        Data.serverApi.profileSetPassword.Call(OnChangePasswordCallback, newPass, oldPass);
    }

    /// <summary>
    /// Login with Facebook
    /// </summary>
    public static void LoginFacebook(DServerApi.delegateLoaded callback, bool checkAccountExists = true, bool updateInsteadOfLogin = true)
    {
        // Facebook login is a loop that re-enters this method after each SDK step. If the SDK is
        // not logged in, it logs in and calls back in here once user data loads. Once the SDK is
        // logged in, an already linked account reports success. Otherwise checkAccountExists first
        // asks the server whether this Facebook account is in use, and false links it straight
        // away through ConnectFacebook.
        genericCallback = callback;
        lastLoginCheckAccountExists = checkAccountExists;


        // A refused permission logs out of the server when logged in and sends
        // CANCELLED_PERMISSION to the callback argument directly, not through genericCallback.
        RequestPermission.RequestPermissionIfRequired(AN_ManifestPermission.READ_CONTACTS, Data.copy.androidPermissions_contactsInfo, Data.copy.androidPermissions_contactsDenied, (result, success) => {
            if (!success) {
                if (isLoggedIn) Logout(null);					
                if (callback != null)
                    callback(null, (int)RiskErrorCode.CANCELLED_PERMISSION);
                return;
                }

                Debug.Log("SUCCESS");

                if (!SA_Singleton<SPFacebook>.instance.IsLoggedIn)
                {
                    Debug.Log("SPFB LOGIN");
                    SPFacebook.OnAuthCompleteAction += OnPluginFacebookLogin;
                    SA_Singleton<SPFacebook>.instance.Login();
                }
                else
                {
                    if (HasFacebook)
                {
                        Debug.Log("HAS FB");
                        if (genericCallback != null)
                            genericCallback((DServerApi)null, -1);
                        Data.achievements.a_connectSocialProfiles2.AddUniqueItem("Facebook", DAchievements.UniqueItemAchievementCondition.UseCountOfItems, false);
                }
                else if (checkAccountExists)
                    {
                        Debug.Log("IS CORRECT FB ACCOUNT");
                        // Asks the server about the SDK's token. OnIsCorrectFacebookAccount then
                        // either links the account or reports INCORRECT_FACEBOOK_ACCOUNT.
                        IsCorrectFacebookAccount();
                }
                else
                    {
                        Debug.Log("CONNECT FB ACCOUNT");
                        ConnectFacebook(updateInsteadOfLogin);
                    }
                }


            });

    }

        /// <summary>
        /// Login with Google Play
        /// </summary>
    public static void LoginGooglePlay(DServerApi.delegateLoaded callback, bool checkAccountExists = true, bool updateInsteadOfLogin=false)
    {
        // A connection already in progress ends the call at once. The user is logged out of the
        // server and GOOGLEPLAY_ALREADY_CONNECTING goes to this callback before genericCallback is
        // replaced.
        if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTING)
        {
            if (isLoggedIn) Logout(null);
            if(callback != null)
                callback((DServerApi)null, (int)RiskErrorCode.GOOGLEPLAY_ALREADY_CONNECTING);
            return;
        }

        // Google Play login re-enters this method after each SDK step. It connects, then loads an
        // OAuth token, then reports success for a linked account, checks the account with the
        // server, or links it.
        genericCallback = callback;
        lastLoginCheckAccountExists = checkAccountExists;


        RequestPermission.RequestPermissionIfRequired(AN_ManifestPermission.READ_CONTACTS,Data.copy.androidPermissions_contactsInfo ,Data.copy.androidPermissions_contactsDenied,(result,success) => {
            // Unlike the Facebook path, a refused permission here leaves the server session alone
            // and only reports CANCELLED_PERMISSION.
            if (!success) {
                if (callback != null)
                    callback((DServerApi)null, (int)RiskErrorCode.CANCELLED_PERMISSION);
                return;
            }
            if (GooglePlayConnection.State != GPConnectionState.STATE_CONNECTED)
            {
                GooglePlayConnection.ActionConnectionResultReceived += OnPluginGPGConnectionResult;
                SA_Singleton<GooglePlayConnection>.Instance.Connect();
            }
            else if (string.IsNullOrEmpty (SA_Singleton<GooglePlayManager>.Instance.loadedAuthToken) ) {
                GooglePlayManager.ActionOAuthTokenLoaded += OnPluginGPGAuthTokenLoaded;
                SA_Singleton<GooglePlayManager>.Instance.LoadToken ();
            } 
            else if (HasGooglePlay)
            {
                if (genericCallback != null)
                    genericCallback((DServerApi)null, -1);
                Data.achievements.a_connectSocialProfiles2.AddUniqueItem("GooglePlay", DAchievements.UniqueItemAchievementCondition.UseCountOfItems, false);
                // For a linked account, local achievements are compared with Google Play's once
                // they load, in OnAchievementsLoaded.
                GooglePlayManager.ActionAchievementsLoaded += OnAchievementsLoaded;
                SA_Singleton<GooglePlayManager>.Instance.LoadAchievements();
            }
            else if (checkAccountExists)
                IsCorrectGooglePlayAccount();
            else
                ConnectGooglePlay(updateInsteadOfLogin);
        });
    }


    /// <summary>
    /// Log in with Apple Game Center
    /// </summary>
    public static void LoginGameCenter(DServerApi.delegateLoaded callback, bool checkAccountExists = true)
    {
        // Game Center login always reports PLATFORM_NEEDS_BE_IOS through
        // CallbackInternalUnityError; no request is made.
        CallbackInternalUnityError(RiskErrorCode.PLATFORM_NEEDS_BE_IOS);
    }

    /// <summary>
    /// Redeems an alphanumerical code serverside
    /// </summary>
    /// <param name="code">An alphanumerical code</param>
    public static void RedeemCode(string code, DServerApi.delegateLoaded callback)
    {
        // The reply is treated as a user object, so redeemed items arrive through UpdateUserInfo
        // and DIap.SetPurchasesFromServer.
        genericCallback = callback;
        Data.serverApi.sessionRedeemCode.Call(OnUserDataReturned, code);
    }

    /// <summary>
    /// After Google play Login, if all achievements checks out, update server
    /// </summary>
    public static void OnAchievementsLoaded(GooglePlayResult result)
    {
        // Unsubscribes first, so each LoadAchievements call is handled once.
        GooglePlayManager.ActionAchievementsLoaded -= OnAchievementsLoaded;
        if (result.isSuccess)
        {
            foreach (DataTypes.Achievements a in Data.achievements)
            {
                GPAchievement newA = SA_Singleton<GooglePlayManager>.instance.GetAchievement(a.idGooglePlay);
                // Calls UnlockOnServer for each achievement that is unlocked locally but not
                // unlocked on Google Play. Achievements that Google Play returns as null are
                // skipped.
                if (newA != null && a.IsUnlocked () && newA.state != GPAchievementState.STATE_UNLOCKED)
                {
                    a.UnlockOnServer();
                }
            }
            Debug.Log("Total GPG Achievements downloaded:" + SA_Singleton<GooglePlayManager>.Instance.Achievements.Count);
        }
        else
            Debug.LogError ("Achievements Loaded error: "+ result.message);
        
    }

    /// <summary>
    /// After Game Center Login, if all achievements checks out, update server
    /// </summary>
    public static void OnAchievementsLoadedGameCenter(ISN_Result result)
    {
        // Unsubscribes first, so each load is handled once.
        GameCenterManager.OnAchievementsLoaded -= OnAchievementsLoadedGameCenter;
        if (result.IsSucceeded)
        {
            foreach (GK_AchievementTemplate newAchievement in GameCenterManager.Achievements)
            {
                // Only Game Center entries below 100 percent progress are checked. For each one,
                // any local achievement with the same Apple id that is unlocked locally is
                // unlocked on the server.
                if (newAchievement.Progress < 100f)
                {
                    foreach (DataTypes.Achievements a in Data.achievements)
                    {
                        if (a.idApple == newAchievement.Id && a.IsUnlocked())
                        {
                            a.UnlockOnServer();
                        }
                    }
                }
            }
            Debug.Log("Total GC Achievements downloaded:" + GameCenterManager.Achievements.Count);
        }
        else
            Debug.LogError("Achievements Loaded error: " + result.Error.Code);
    }
    #endregion

    #region Account Management

    #region Status Functions

    /// <summary>
    /// Logout loses the account only when no network is linked and it is a Risk account without a
    /// password. For example, a passwordless Risk account with Facebook linked returns false.
    /// </summary>
    public static bool WillLogoutDestroyAccount()
    {
        if (HasFacebook || HasGooglePlay || HasGameCenter) 
            return false;
        return HasRiskAccount && !HasRiskPassword;
    }

    /// <summary>
    /// A Risk account with a password always survives. Otherwise, disconnecting destroys the
    /// account unless a Risk account or another network remains. For example, with only Facebook
    /// linked and no Risk account, disconnecting Facebook returns true. Any other network id
    /// returns true.
    /// </summary>
    public static bool WillDisconnectDestroyAccount(SocialNetworkID toDisconnect)
    {
        if (HasRiskAccount && HasRiskPassword) 
            return false;
        switch(toDisconnect)
        {
            case SocialNetworkID.Facebook: return !(HasRiskAccount || HasGooglePlay || HasGameCenter);
            case SocialNetworkID.GooglePlay: return !(HasRiskAccount || HasFacebook || HasGameCenter);
            case SocialNetworkID.GameCenter: return !(HasRiskAccount || HasFacebook || HasGooglePlay);
        }
        return true;
    }

    /// <summary>
    /// Removes Facebook Connect and logs out of the Facebook SDK
    /// </summary>
    public static void DisconnectFacebook() {
        // Clearing the callback stops the server reply, handled by OnUserDataReturned, from
        // answering an earlier caller.
        genericCallback = null;
        // The server is told only when a Facebook link is stored; the SDK logout and local
        // clearing happen in every case.
        if (HasFacebook)
        {
            Data.serverApi.sessionFacebookLogout.Call(OnUserDataReturned);
        }

        LogoutOfFacebook();
        // Makes the next friends poll treat every list as changed.
        initialFriendsLoad = false;
        FacebookID = string.Empty;
    }

    /// <summary>
    /// Removes Google Play Connect and disconnects from Google Play
    /// </summary>
    public static void DisconnectGooglePlay() {
        // Same steps as DisconnectFacebook, for Google Play.
        genericCallback = null;
        if (HasGooglePlay)
        {
            Data.serverApi.sessionGoogleLogout.Call(OnUserDataReturned);
        }

        LogoutOfGooglePlay();
        initialFriendsLoad = false;
        GoogelPlayID = string.Empty;
    }

    /// <summary>
    /// Removes Apple Game Center Connect, but does not Login or Logout from Apple Game Center
    /// </summary>
    public static void DisconnectGameCenter() {
        // Same steps for Game Center; LogoutOfGameCenter has an empty body, so only the server
        // link and the stored ID are cleared.
        genericCallback = null;
        if (HasGameCenter)
        {
            Data.serverApi.sessionAppleLogout.Call(OnUserDataReturned);
        }

        LogoutOfGameCenter();
        initialFriendsLoad = false;
        GameCenterID = string.Empty;
    }

    /// <summary>
    /// Re-initialise the server session.
    /// </summary>
    public static void SecurityReInit(DServerApi.delegateLoaded callback)
    {
        // Opens a new session with the same init values as InitUserAndServer, without touching the
        // SDKs or the friend lists.
        genericCallback = callback;
        Data.serverApi.sessionInit.Call(OnUserDataReturned, Server.initVars);
    }

    public static void RefreshUserInfo(DServerApi.delegateLoaded callback)
    {
        genericCallback = callback;
        // Fetches the current user again; a changed userID triggers a full local reset in
        // OnUserDataReturned.
        Data.serverApi.sessionWhoAmI.Call(OnUserDataReturned);
    }

    /// <summary>
    /// Get the name from each social network that is connected
    /// </summary>
    public static void GetUserNames(DServerApi.delegateLoaded callback)
    {
        // Asks the server for connections only when a name may be missing: on the first call, or
        // when the Risk account or a linked network has an empty saved name. Otherwise it answers
        // success at once and raises OnRiskUserChanged. This path downloads no images.
        GetConnectionsCallback = callback;
        getConnectionWithImages = false;
        checkValidNamesInConnections = true;

        if (!gotUsernames)
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasRiskAccount && string.IsNullOrEmpty(RiskUserName))
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasFacebook && string.IsNullOrEmpty(FacebookUserName))
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasGooglePlay && string.IsNullOrEmpty(GooglePlayUserName))
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasGameCenter && string.IsNullOrEmpty(GameCenterUserName))
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else
        {
            if (callback != null)
                callback(null, -1);
            if (OnRiskUserChanged != null)
                OnRiskUserChanged();
        }
    }

    /// <summary>
    /// Load all avatars that are connected
    /// </summary>
    /// <param name="callback">Callback</param>
    public static void LoadAllSocialAvatars(DServerApi.delegateLoaded callback, bool loadGamecenterImageIfRequired)
    {
        // Downloads avatars only when a linked network has no texture yet. When all textures are
        // present, it answers success at once and, unlike GetUserNames, raises no
        // OnRiskUserChanged.
        genericCallback = null;
        GetConnectionsCallback = callback;
        getConnectionWithImages = true;
        checkValidNamesInConnections = true;

        if (HasFacebook && facebookAvatar == null)
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasGooglePlay && googlePlayAvatar == null)
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else if (HasGameCenter && gameCenterAvatar == null)
            Data.serverApi.profileGetConnections.Call(OnConnectionsReturned);
        else
        {
            if (callback != null)
                callback(null, -1);
        }
    }

    /// <summary>
    /// Gets the current avatar being used, whether it's a Risk avatar or a social network avatar
    /// </summary>
    /// <param name="imageCallback">Image callback.</param>
    public static void GetProfileAvatar(System.Action<Texture2D> imageCallback)
    {
        // Lookup order: the in-memory texture, then a Risk avatar thumbnail, then the disk cache
        // when its stored URL matches avatarUrl. After that comes a download, and finally the
        // AvatarMissing asset when no URL is known.
        if (profileAvatar != null)
        {
            if (imageCallback != null)
                imageCallback(profileAvatar);
            return;
        }
        // risk avatar
        if (avatarSource <= SocialNetworkID.Risk)
        {
            profileAvatar = Data.avatars[RiskAvatarID].GetThumbnail();
            if (imageCallback != null)
                imageCallback(profileAvatar);
        }
        // social network avatar
        else 
        {
            if (profileAvatar != null)
            {
                if (imageCallback != null)
                    imageCallback(profileAvatar);
            }
            // Setup cache for saving
            else 
            {
                // Creates the cache folder on first use so that later file writes have a folder to
                // go into.
                if (canCacheAvatars && !Directory.Exists(cachedAvatarPath))
                    Directory.CreateDirectory(cachedAvatarPath);

                // Try to load the cached avatar if possible
                if (canCacheAvatars && cachedAvatarURL == avatarUrl && File.Exists(cachedAvatarPath + "cachedAvatar.png"))
                {
                    // LoadImage replaces the 2x2 size with the PNG's own dimensions.
                    if (profileAvatar == null)
                        profileAvatar = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                    profileAvatar.LoadImage (File.ReadAllBytes(cachedAvatarPath + "cachedAvatar.png"));
                    Debug.Log("CACHE: Avatar loaded from cache");
                    if (imageCallback != null)
                        imageCallback(profileAvatar);
                }
                // Load from the server if no cache available
                else if (!string.IsNullOrEmpty(avatarUrl))
                {
                    // The stored URL is cleared before downloading so the old file no longer
                    // counts as a match. It is set again just before the new file is written.
                    cachedAvatarURL = string.Empty;
                    // Loads asynchronously. If the download yields null, imageCallback is never
                    // invoked and profileAvatar stays null, so a later call tries again.
                    ToolsWWW.LoadImageFromUrl(avatarUrl, delegate(Texture2D tex) {
                        if (tex != null)
                        {
                            if (canCacheAvatars)
                            {
                                try {
                                    cachedAvatarURL = avatarUrl;
                                    File.WriteAllBytes(cachedAvatarPath + "cachedAvatar.png", tex.EncodeToPNG());
                                    Debug.Log("CACHE: Server avatar saved to cache");
                                }
                                catch (UnityException)
                                {
                                    Debug.Log("CACHE: Saving cache failed");
                                }
                            }
                            profileAvatar = tex;
                            if (imageCallback != null)
                                imageCallback(profileAvatar);
                        }
                    });
                }
                else
                {
                    // With no URL there is nothing to fetch, so the shared AvatarMissing asset is
                    // used. DestroySocialAvatar and reset both skip this asset when destroying
                    // textures.
                    profileAvatar = Assets.Get<Texture2D>("AvatarMissing");
                    if (imageCallback != null)
                        imageCallback(profileAvatar);
                }
            }
        }
    }

    /// <summary>
    /// Set the Risk user avatar id
    /// </summary>
    public static void SetAvatar(int riskAvatarID, DServerApi.delegateLoaded OnAvatarSetComplete)
    {
        // Stores the choice as pending; OnAvatarSet applies it only after the server accepts. The
        // cached social avatar file is deleted right away, before the reply.
        genericCallback = OnAvatarSetComplete;
        pendingRiskAvatar = riskAvatarID;
        pendingAvatarSource = SocialNetworkID.Risk;
        pendingAvatarTexture = null;
        Data.serverApi.profileSetAvatar.Call(OnAvatarSet, riskAvatarID);
        // Clear cache path if using custom image now
        if (canCacheAvatars && Directory.Exists(cachedAvatarPath) && File.Exists(cachedAvatarPath + "cachedAvatar.png"))
            File.Delete(cachedAvatarPath + "cachedAvatar.png");
    }
    /// <summary>
    /// Set the social network avatar
    /// </summary>
    public static void SetAvatar(SocialNetworkID socialProfileAvatar, Texture2D socialTexture, DServerApi.delegateLoaded OnAvatarSetComplete)
    {
        // This error goes straight to OnAvatarSetComplete.
        if (socialTexture == null || socialTexture == Assets.Get<Texture2D>("AvatarMissing"))
        {
            // A null or AvatarMissing texture is refused before any server call. The error goes to
            // this callback, and genericCallback keeps its old value.
            if (OnAvatarSetComplete != null)
                OnAvatarSetComplete(null, (int)RiskErrorCode.NO_TEXTURE_TO_SET);
            return;
        }

        genericCallback = OnAvatarSetComplete;
        // -1 marks the pending change as social, so OnAvatarSet keeps the given texture instead of
        // loading a Risk thumbnail.
        pendingRiskAvatar = -1;
        pendingAvatarSource = socialProfileAvatar;
        pendingAvatarTexture = socialTexture;
        Data.serverApi.profileSetAvatarConnection.Call(OnAvatarSet, (int)socialProfileAvatar);
    }


    /// <summary>
    /// Fills the token from the GCM service if none is stored, then takes one of three paths. If
    /// push was never requested, it reports success with no token. If a token is stored, it is
    /// checked against the current settings. Otherwise the device registers and handling continues
    /// in OnPluginGCMSRegistractionRecieved.
    /// </summary>
    public static void GetPushToken(bool alwaysSendSettingsToServer, DServerApi.delegateLoaded pushTokenRecievedCallback)
    {
        genericCallback = pushTokenRecievedCallback;
        alwaysSendPushSettingsToserver = alwaysSendSettingsToServer;
        if (string.IsNullOrEmpty(Settings.pushNotificationToken) && !string.IsNullOrEmpty(SA_Singleton<GoogleCloudMessageService>.Instance.registrationId))
            Settings.pushNotificationToken = SA_Singleton<GoogleCloudMessageService>.Instance.registrationId;
        if (!hasRequestedNotifications)
        {
            Debug.Log ("!hasRequestedNotifications");
            OnGotPushToken(string.Empty, pushTokenRecievedCallback);
        }
        else if (!string.IsNullOrEmpty(Settings.pushNotificationToken))
        {
            Debug.Log ("!string.IsNullOrEmpty(Settings.pushNotificationToken)");
            OnGotPushToken(Settings.pushNotificationToken, pushTokenRecievedCallback);
        }
        else
        {
            GoogleCloudMessageService.ActionCMDRegistrationResult += OnPluginGCMSRegistractionRecieved;
            SA_Singleton<GoogleCloudMessageService>.instance.RgisterDevice ();
            
        }
    }

    #region Friends

    /// <summary>
    /// Starts a polling pass. sessionUpdateTimes returns change times, and OnIsFriendsUpdated
    /// decides which of notifications, friends, requests and invites to fetch. The chain runs in
    /// that fixed order, each step calling the next, and always ends in FinishedLoadingFriends.
    /// </summary>
    public static void CheckForFriendAndInviteChanges(DServerApi.delegateLoaded callback = null)
    {
        // Only one check runs at a time. A second caller gets success at once through its own
        // callback.
        if (checkingFriendsChanges)
        {
            if (callback != null) callback(null, -1);
            return;
        }

        loadFriendsCallback = callback;
        checkingFriendsChanges = true;

        // On the first pass after start-up or a network change, zero times make any nonzero server
        // time count as newer, so everything reloads.
        if (!initialFriendsLoad)
        {
            notificationsLastChanged = 0L;
            friendsLastChanged = 0L;
            requestsLastChanged = 0L;
            invitesLastChanged = 0L;
            initialFriendsLoad = true;
        }
        Data.serverApi.sessionUpdateTimes.Call(OnIsFriendsUpdated);
    }

    /// <summary>
    /// First step of the chain. Each step either calls the server and continues from its handler,
    /// or skips straight to the next step when its flag is false.
    /// </summary>
    static void LoadUnseenNotifications()
    {
        if (loadNotifications)
            Data.serverApi.sessionGetNotifications.Call(OnUnseenNotificationsReturned);
        else
            LoadFriends();
    }

    /// <summary>
    /// Second step; its handler continues with LoadFriendRequests.
    /// </summary>
    static void LoadFriends()
    {
        if (loadFriends)
            Data.serverApi.friendsList.Call(OnFriendsLoaded);
        else
            LoadFriendRequests();
    }

    static void LoadFriendRequests()
    {
        if (loadRequests)
            Data.serverApi.friendsRequests.Call(OnFriendRequestsLoaded);
        else
            LoadGameInvites();
    }

    /// <summary>
    /// Last step; with nothing to load, the pass finishes as a success with no item.
    /// </summary>
    static void LoadGameInvites()
    {
        if (loadInvites)
            Data.serverApi.gameGetInvites.Call(OnInvitesLoaded);
        else
            FinishedLoadingFriends(null, -1);
    }

    /// <summary>
    /// Get a list of riskfriends that represent the players sorted by their RANK score (according to the server)
    /// </summary>
    public static void GetLeaderboardEntries(LoadLeaderboardCallback callback, int page, int entriesPerPage)
    {
        // If a second call arrives before the first reply, both replies go to the second callback.
        loadLeaderboardCallback = callback;
        Data.serverApi.statsLeaderboard.Call(OnLeaderboardPageLoaded, page, entriesPerPage);
    }

    /// <summary>
    /// Searches for a friend by id, checks if he's a mutual friend or a friend request.
    /// </summary>
    public static RiskFriend GetFriendData(long id)
    {
        // Mutual friends are searched before requests. An unknown id yields a new RiskFriend with
        // that id and an empty name, and that object is not added to any list.
        RiskFriend friend = friends.Find(f => f.UserID == id);
        if (friend == null)
            friend = friendRequests.Find(f => f.UserID == id);
        if (friend == null)
        {
            friend = new RiskFriend();
            friend.Init(id, string.Empty, 0, false, 0, string.Empty);
        }
        return friend;
    }
    /// <summary>
    /// 	Searches for a friend by name, checks if he's a mutual friend or a friend request.
    /// </summary>
    public static RiskFriend GetFriendData(string userName)
    {
        // Matching ignores case by upper-casing both sides, and userName must not be null. An
        // unknown name yields a new RiskFriend with id 0 and the upper-cased name.
        userName = userName.ToUpper();
        RiskFriend friend = friends.Find(f => f.Name.ToUpper() == userName);
        if (friend == null)
            friend = friendRequests.Find(f => f.Name.ToUpper() == userName);
        if (friend == null)
        {
            friend = new RiskFriend();
            friend.Init(0, userName, 0, false, 0, string.Empty);
        }
        return friend;
    }

    /// <summary>
    /// Searches mutual friends for a playername
    /// </summary>
    public static bool IsRiskUserAFriend(string userName)
    {
        // Case is ignored by comparing upper-cased names.
        userName = userName.ToUpper();
        return friends.Find(f => f.Name.ToUpper() == userName) != null;
    }

    /// <summary>
    /// Searches mutual friends for an id. The id is the server ID.
    /// </summary>
    public static bool IsRiskUserAFriend(long id)
    {
        return friends.Find(f => f.UserID == id) != null;
    }

    /// <summary>
    /// Searches friend requests for a playername
    /// </summary>
    public static bool IsFriendRequest(string userName)
    {
        userName = userName.ToUpper();
        return friendRequests.Find(f => f.Name.ToUpper() == userName) != null;
    }

    /// <summary>
    /// Searches friend requests for an id. The id is the server ID.
    /// </summary>
    public static bool IsFriendRequest(long id)
    {
        return friendRequests.Find(f => f.UserID == id) != null;
    }

    /// <summary>
    /// Add a friend with the userName
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friendName">Friend name to add</param>
    public static void AddToFriends(FindRiskFriendCallback callback, string friendName)
    {
        // The looked-up entry becomes pendingAddBlockFriend so that OnFriendAdded can move it into
        // friends.
        findFriendCallback = callback;
        pendingAddBlockFriend = GetFriendData(friendName);
        // The server call sends 0 followed by the name. The achievement count goes up as soon as
        // the request is sent, whatever the server answers.
        Data.serverApi.friendsAdd.Call(OnFriendAdded, 0, friendName);
        // Make MP Friend Achievement
        Data.achievements.a_makeMPfriend.IncrementAchievement(1, true);
    }

    /// <summary>
    /// Add a friend with the userID
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friendID">Friend id to add</param>
    public static void AddToFriends(FindRiskFriendCallback callback, long friendID)
    {
        findFriendCallback = callback;
        // An id found in neither list gives a friend with an empty name, so OnFriendAdded leaves
        // both lists unchanged.
        pendingAddBlockFriend = GetFriendData(friendID);
        Data.serverApi.friendsAdd.Call(OnFriendAdded, friendID);
        // Make MP Friend Achievement
        Data.achievements.a_makeMPfriend.IncrementAchievement(1, true);
    }

    /// <summary>
    /// Add a friend with the RiskFriend
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friend">Friend to add</param>
    public static void AddToFriends(FindRiskFriendCallback callback, RiskFriend friend)
    {
        findFriendCallback = callback;
        pendingAddBlockFriend = friend;
        Data.serverApi.friendsAdd.Call(OnFriendAdded, friend.UserID);
        // Make MP Friend Achievement
        Data.achievements.a_makeMPfriend.IncrementAchievement(1, true);
    }

    /// <summary>
    /// Find Facebook friends that has risk accounts. Send the ids of the facebook friends to the server.
    /// </summary>
    public static void FindFacebookFriends(FindFriendsCallback callback)
    {
        // Rejects the call while an earlier discovery is still sending batches, or when Facebook
        // is not linked. With the SDK ready, it loads user data and the friends list. Otherwise it
        // logs in first and continues in OnPluginFacebookLoginLoadFriends. Both routes end in
        // StartFindingFriends.
        findFriendsCallback = callback;
        if (pendingFindFriendsNetwork != SocialNetworkID.None)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.ALREADY_LOADING_FRIENDS, 0);
            return;
        }

        if (!HasFacebook)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.NOT_CONNECTED_TO_FACEBOOK, 0);
            return;
        }

        if (SA_Singleton<SPFacebook>.Instance.IsInited && SA_Singleton<SPFacebook>.instance.IsLoggedIn)
        {
            SA_Singleton<SPFacebook>.Instance.LoadUserData();
            SPFacebook.OnFriendsDataRequestCompleteAction += OnPluginFacebookFriendsLoaded;
            SA_Singleton<SPFacebook>.instance.LoadFrientdsInfo (1000000);
        }
        else
        {
            SPFacebook.OnAuthCompleteAction += OnPluginFacebookLoginLoadFriends;
            SA_Singleton<SPFacebook>.Instance.Login();
        }
    }

    /// <summary>
    /// Find Google Play friends that has risk accounts. Send the ids of the Google Play friends to the server.
    /// </summary>
    public static void FindGooglePlayFriends(FindFriendsCallback callback)
    {
        // Same pattern for Google Play. It checks the busy and linked states, connects if needed,
        // then loads friends and passes the ID list to StartFindingFriends.
        findFriendsCallback = callback;
        if (pendingFindFriendsNetwork != SocialNetworkID.None)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.ALREADY_LOADING_FRIENDS, 0);
            return;
        }

        if (!HasGooglePlay)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.NOT_CONNECTED_TO_GOOGLEPLAY, 0);
            return;
        }

        if (GooglePlayConnection.state == GPConnectionState.STATE_CONNECTED)
        {
            GooglePlayManager.ActionFriendsListLoaded += OnPluginGPGFriendsLoaded;
            SA_Singleton<GooglePlayManager>.instance.LoadFriends();
        }
        else
        {
            GooglePlayConnection.ActionConnectionResultReceived += OnPluginGPGConnectionResultLoadFriends;
            SA_Singleton<GooglePlayConnection>.Instance.Connect();
        }
    }

    /// <summary>
    /// Find Apple Game Center friends that has risk accounts. Send the ids of the Apple Game Center friends to the server.
    /// </summary>
    public static void FindGameCenterFriends(FindFriendsCallback callback)
    {
        // Game Center discovery checks the busy and linked states, then always ends in
        // PLATFORM_NEEDS_BE_IOS through CallbackInternalUnityError.
        findFriendsCallback = callback;
        if (pendingFindFriendsNetwork != SocialNetworkID.None)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.ALREADY_LOADING_FRIENDS, 0);
            return;
        }

        if (!HasGameCenter)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.NOT_CONNECTED_TO_GAMECENTER, 0);
            return;
        }

        CallbackInternalUnityError(RiskErrorCode.PLATFORM_NEEDS_BE_IOS);
    }

    /// <summary>
    /// Block a friend with the userName
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friendName">Friend name to block</param>
    public static void BlockFriend(FindRiskFriendCallback callback, string friendName)
    {
        // The wrapper reads pendingAddBlockFriend when the reply arrives, so it reports the entry
        // set on the next line.
        genericCallback = (item, error) => { if (callback != null) callback(item, error, pendingAddBlockFriend); };
        pendingAddBlockFriend = GetFriendData(friendName);
        Data.serverApi.friendsRemove.Call(OnFriendBlocked, 0, friendName);
    }

    /// <summary>
    /// Block a friend with the userID
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friendID">Friend id to block</param>
    public static void BlockFriend(FindRiskFriendCallback callback, long friendID)
    {
        genericCallback = (item, error) => { if (callback != null) callback(item, error, pendingAddBlockFriend); };
        pendingAddBlockFriend = GetFriendData(friendID);
        Data.serverApi.friendsRemove.Call(OnFriendBlocked, friendID);
    }

    /// <summary>
    /// Block a friend with the RiskFriend
    /// </summary>
    /// <param name="callback">Callback</param>
    /// <param name="friend">Friend to block</param>
    public static void BlockFriend(DServerApi.delegateLoaded callback, RiskFriend friend)
    {
        // This overload passes the plain callback on, so the caller gets no friend argument.
        genericCallback = callback;
        pendingAddBlockFriend = friend;
        Data.serverApi.friendsRemove.Call(OnFriendBlocked, friend.UserID);
    }

    public static void InviteRiskUserToGame(FindRiskFriendCallback callback, string userName)
    {
        // Invites share pendingAddBlockFriend with add and block. The invite reply reports that
        // entry but never changes the lists.
        inviteFriendCallback = callback;
        pendingAddBlockFriend = GetFriendData(userName);
        
        Data.serverApi.gameInvite.Call(OnFriendInvitedToGame, 0, userName);
    }

    public static void InviteFriendToGame(FindRiskFriendCallback callback, RiskFriend user)
    {
        inviteFriendCallback = callback;
        pendingAddBlockFriend = user;
        Data.serverApi.gameInvite.Call(OnFriendInvitedToGame, user.UserID);
    }

    public static void RejectGameInvite(DServerApi.delegateLoaded callback, string gameKey)
    {
        // Passes the caller's callback straight to the server. Nothing local changes, and
        // gameInvites is updated only by a later polling pass.
        Data.serverApi.gameInviteDecline.Call(callback, gameKey);
    }

    #endregion

    public static void UpdateUserStats(DServerApi.delegateLoaded callback)
    {
        genericCallback = callback;
        // Asks the server only when logged in and the stored tick value is earlier than now.
        // Otherwise it answers success at once with no item.
        if (UserID > 0 && timeToUpdateStats < System.DateTime.UtcNow.Ticks)
            Data.serverApi.statsUser.Call(OnUserStatsReturned, UserID);
        else if (genericCallback != null)
            genericCallback(null, -1);
    }

    public static void ChangeNameSource(SocialNetworkID newNameSource)
    {
        // Changes only local state. The choice is stored, and DisplayName is copied from that
        // network's saved name. UpdateUserSettings with alsoIncludeName sends the choice to the
        // server. None shows the fixed text Logged Out.
        nameSource = newNameSource;

        switch (nameSource)
        {
            case SocialNetworkID.None: DisplayName = "Logged Out"; break;
            case SocialNetworkID.Facebook: DisplayName = FacebookUserName; break;
            case SocialNetworkID.GameCenter: DisplayName = GameCenterUserName; break;
            case SocialNetworkID.GooglePlay: DisplayName = GooglePlayUserName; break;
            case SocialNetworkID.RiskNoPassword:
            case SocialNetworkID.Risk: DisplayName = RiskUserName; break;
        }
    }

    public static void SendRecentPurchasesToServer(DServerApi.delegateLoaded callback, Dictionary<string, string> recentPurchases)
    {
        // Uses its own callback slot, so a purchase report does not replace genericCallback.
        recentPurchasesCallback = callback;
        Data.serverApi.sessionSetPurchases.Call(OnRecentPurchasesReturned, recentPurchases);
    }

    #endregion

    #endregion

    #region Callbacks
    /// <summary>
    /// Only a success marks the account as having a password, which WillLogoutDestroyAccount and
    /// WillDisconnectDestroyAccount read.
    /// </summary>
    static void OnChangePasswordCallback(DServerApi item, int error)
    {
        if (error == -1)
            HasRiskPassword = true;
        if (genericCallback != null)
            genericCallback(item, error);
    }

    /// <summary>
    /// Any result other than YES calls LoginFacebook again with the account check off, which links
    /// this Facebook account through ConnectFacebook. YES reports INCORRECT_FACEBOOK_ACCOUNT
    /// instead.
    /// </summary>
    static void OnIsCorrectFacebookAccount(DServerApi item, int error)
    {
        bool isNew = item.GetItem<string>("results") != "YES";
        if (isNew)
            LoginFacebook(genericCallback, false, true);
        else
        {
            if (genericCallback != null)
                genericCallback(item, (int)RiskErrorCode.INCORRECT_FACEBOOK_ACCOUNT);
        }
    }
    /// <summary>
    /// Same decision for Google Play. Any result other than YES re-enters LoginGooglePlay without
    /// the check, and YES reports INCORRECT_GOOGLEPLAY_ACCOUNT.
    /// </summary>
    static void OnIsCorrectGooglePlayAccount(DServerApi item, int error)
    {
        bool isNew = item.GetItem<string>("results") != "YES";
        if (isNew)
            LoginGooglePlay(genericCallback, false);
        else
        {
            if (genericCallback != null)
                genericCallback(item, (int)RiskErrorCode.INCORRECT_GOOGLEPLAY_ACCOUNT);
        }
    }
    /// <summary>
    /// Same decision for Game Center; the re-entered LoginGameCenter reports PLATFORM_NEEDS_BE_IOS.
    /// </summary>
    static void OnIsCorrectGameCenterAccount(DServerApi item, int error)
    {
        bool isNew = item.GetItem<string>("results") != "YES";
        if (isNew)
            LoginGameCenter(genericCallback, false);
        else
        {
            if (genericCallback != null)
                genericCallback(item, (int)RiskErrorCode.INCORRECT_GAMECENTER_ACCOUNT);
        }
    }

    /// <summary>
    /// Reset runs before the callback, so the caller already sees the logged-out state. It also
    /// runs when the server call failed.
    /// </summary>
    static void OnLogout(DServerApi item, int error)
    {
        ResetUserAndProgress();
        if (genericCallback != null)
            genericCallback(item, error);
        if (OnRiskUserChanged != null)
            OnRiskUserChanged();
    }

    /// <summary>
    /// Returns every per-user value to its logged-out default. DestroySocialAvatar runs before
    /// avatarSource is cleared, because it destroys the texture only while the source is still a
    /// social network. Clearing the friend lists requires InitUserAndServer to have run.
    /// </summary>
    static void ResetUserAndProgress()
    {
        NewUser = false;
        UserID = 0L;
        DisplayName = string.Empty;
        Age = 0;
        Rank = 0;
        RiskUserName = string.Empty;
        FacebookUserName = string.Empty;
        GooglePlayUserName = string.Empty;
        GameCenterUserName = string.Empty;
        gotUsernames = false;
        HasRiskAccount = false;
        HasRiskPassword = false;
        FacebookID = string.Empty;
        GoogelPlayID = string.Empty;
        GameCenterID = string.Empty;
        nameSource = SocialNetworkID.None;
        DestroySocialAvatar();
        avatarSource = SocialNetworkID.None;
        RiskAvatarID = -1;
        avatarUrl = string.Empty;
        FacebookUrl = string.Empty;
        GooglePlayUrl = string.Empty;
        GameCenterUrl = string.Empty;
        cachedAvatarURL = string.Empty;
        Texture2D missing = Assets.Get<Texture2D>("AvatarMissing");
        // Skipping the shared AvatarMissing asset keeps it from being destroyed while other code
        // still uses it.
        if (facebookAvatar != null && facebookAvatar != missing)
            Object.Destroy(facebookAvatar);
        if (googlePlayAvatar != null && googlePlayAvatar != missing)
            Object.Destroy(googlePlayAvatar);
        if (gameCenterAvatar != null && gameCenterAvatar != missing)
            Object.Destroy(gameCenterAvatar);
        pushNotifications = false;
        friends.Clear();
        friendRequests.Clear();
        gameInvites.Clear();
        LeaderboardPos = 0;
        friendsLastChanged = 0L;
        invitesLastChanged = 0L;
        requestsLastChanged = 0L;
        FriendsChangedPollInterval = 30f;
        gameRequestSettings = GameRequestSettings.Off;
        friendRequestSettings = FriendRequestSettings.Off;
        discoverGames = false;

        Settings.ResetUserProgress();
        DIap.ClearRecentPurchases();
    }

    /// <summary>
    /// Generic callback for anything that returns a user object back
    /// </summary>
    static void UpdateUserInfo(DServerApi item, int error)
    {
        // Runs only for success codes, which are below zero; a failure leaves all stored state
        // unchanged.
        if (error < 0)
        {
            UserID = item.GetItem<long>("userID");
            DisplayName = item.GetItem<string>("displayName");
            // Restricted accounts get age 10 and all others get 20, so IsAdult follows the
            // server's isRestricted flag alone. Rank then holds the rank score for adults, and
            // games won (or 0 when absent) for others.
            Age = item.GetItem<long>("isRestricted") == 1L ? 10 : 20;
            if (IsAdult)
                Rank = (int)item.GetItem<long>("rank");
            else if (item.ContainsKey("gamesWon"))
                Rank = (int)item.GetItem<long>("gamesWon");
            else
                Rank = 0;
            HasRiskAccount = item.GetItem<long>("hasUserName") == 1L;
            HasRiskPassword = item.GetItem<long>("hasUserPass") == 1L;
            // Each network ID is whatever string the server sends; an empty or null value means
            // the network is not linked.
            FacebookID = item.GetItem<string>("hasFacebook");
            GoogelPlayID = item.GetItem<string>("hasGoogle");
            GameCenterID = item.GetItem<string>("hasApple");
            // Enum.Parse throws when the server's language string is not an eLanguage name.
            language = (DTranslation.eLanguage)System.Enum.Parse (typeof(DTranslation.eLanguage), item.GetItem<string>("language"));
            nameSource = (SocialNetworkID)item.GetItem<long>("nameSource");

            if (item.ContainsKey("newsUnread") && item.GetItem<long>("newsUnread") > 0)
            {
                Debug.Log("Unread news items: " + item.GetItem<long>("newsUnread") + "x");
                Settings.newsUnreadCount = (int)item.GetItem<long>("newsUnread");
            }
            if (item.ContainsKey("hasCriticalNews"))
                Settings.newsHasCritical = item.GetItem<long>("hasCriticalNews") == 1L ? true : false;

            wonLastGame = false;
            // Save name for every source
            switch (nameSource)
            {
                // The display name is also saved under the network it came from, so
                // ChangeNameSource can switch back later without a server call.
                case SocialNetworkID.RiskNoPassword:
                case SocialNetworkID.Risk: RiskUserName = DisplayName; break;
                case SocialNetworkID.Facebook: FacebookUserName = DisplayName; break;
                case SocialNetworkID.GooglePlay: GooglePlayUserName = DisplayName; break;
                case SocialNetworkID.GameCenter: GameCenterUserName = DisplayName; break;
            }

            avatarSource = (SocialNetworkID)item.GetItem<long>("avatarSource");
            // Risk-side sources use a built-in avatar id, set to 1 when it is 0, negative or past
            // the end. With 20 avatars, 0, 20 and 25 all become 1. Social sources keep the image
            // URL instead and preload the texture.
            if (avatarSource == SocialNetworkID.None || avatarSource == SocialNetworkID.RiskNoPassword || avatarSource == SocialNetworkID.Risk)
            {
                RiskAvatarID = (int)item.GetItem<long>("avatar");
                if (RiskAvatarID >= Data.avatars.Length || RiskAvatarID <= 0)
                    RiskAvatarID = 1;
            }
            else
            {
                avatarUrl = item.GetItem<string>("image");
                if (avatarUrl == null)
                    avatarUrl = string.Empty;
                RiskAvatarID = -1;
                // Passing null preloads the texture into profileAvatar. If profileAvatar already
                // holds a texture, it is kept as is.
                GetProfileAvatar(null);
            }

            // A zero interval from the server becomes float.MaxValue.
            FriendsChangedPollInterval = item.GetItem<long>("pollInterval");
            if (FriendsChangedPollInterval == 0f) 
                FriendsChangedPollInterval = float.MaxValue;
            pushNotifications = item.GetItem<long>("userSettingsPushNotifications") == 1L;
            discoverGames = item.GetItem<long>("userSettingsLocalSearch") == 1L;
            gameRequestSettings = (GameRequestSettings)item.GetItem<long>("userSettingsGameRequests");
            friendRequestSettings = (FriendRequestSettings)item.GetItem<long>("userSettingsFriendRequests");
            Settings.ip = item.GetItem<string>("ip");

            // Server rank thresholds arrive in reverse order relative to Data.playerRating. With 5
            // ratings, the list [a, b, c] sets indexes 4, 3 and 2. Entries beyond the table length
            // are ignored.
            List<object> serverRankLevels = item.GetList("rankLevels");
            for (int i = 0; i < serverRankLevels.Count; i++)
            {
                if (i >= Data.playerRating.Length)
                    break;
                Data.playerRating[Data.playerRating.Length - i - 1].rank = (int)(long)serverRankLevels[i];
            }
            Settings.allowAutomatch = item.GetItem<long>("automatch") == 1L;
            Settings.canPlayStrangers = item.GetItem<long>("canPlayStrangers") == 1L;
            DIap.SetPurchasesFromServer(item);
            UIManager.overlay.tokens.UpdateTokenInfo(item);

            if (item.ContainsKey("isTvosReleased_b"))
                Settings.isTvosReleased = item.GetItem<long>("isTvosReleased_b") == 1L;
        }
    }

    /// <summary>
    /// Shared handler for every reply that returns a user object. On success it resets local
    /// progress if the account changed, records new-user and maintenance data, applies the user
    /// fields, and takes names from logged-in SDKs. While IAP is not ready, a logged-in reply
    /// starts IAP setup and resumes in OnIapPluginsInited. Otherwise ProcessPostUserDataReturned
    /// runs now.
    /// </summary>
    static void OnUserDataReturned(DServerApi item, int error)
    {
        if (error == -1)
        {
            // A missing userID keeps the current state. Only a different one triggers a reset, so
            // one account's stored progress is not kept for another.
            if (item.ContainsKey("userID") && UserID != item.GetItem<long>("userID"))
                ResetUserAndProgress();

            if (item.GetItem<long>("newUser") == 1L)
            {
                NewUser = true;
                hasRequestedNotifications = false;
                Settings.hasSeenStrangersModeMessage = true;
            }

            if (item.ContainsKey("maintenanceStarts") && item.ContainsKey("time"))
            {
                Settings.showedMaintenanceModeAlert = false;
                // Stores the difference of the two server values as the time left: a start of 1000
                // and a time of 400 give 600. A start that is not after the time gives -1, and so
                // does a reply without both keys.
                long maintenanceStarts = item.GetItem<long>("maintenanceStarts");
                long time = item.GetItem<long>("time");
                if (maintenanceStarts > time)
                    Settings.maintenanceStarts = maintenanceStarts - time;
                else
                    Settings.maintenanceStarts = -1;
            }
            else
                Settings.maintenanceStarts = -1;

            UpdateUserInfo(item, error);

            if (isLoggedIn)
            {
                // Delegate facebook user name
                if (HasFacebook && SA_Singleton<SPFacebook>.Instance.IsInited && SA_Singleton<SPFacebook>.Instance.IsLoggedIn &&
                    SA_Singleton<SPFacebook>.Instance.userInfo != null)
                    FacebookUserName = SA_Singleton<SPFacebook>.Instance.userInfo.Name;

                // Delegate google play user name
                if (HasGooglePlay && GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
                    GooglePlayUserName = SA_Singleton<GooglePlayManager>.Instance.player.name;

                // The rest of the handling waits for IAP setup. OnIapPluginsInited resumes with a
                // null item, so the callback then receives null instead of this reply.
                if (!DIap.isInited)
                {
                    DIap.InitPlugins(OnIapPluginsInited);
                    return;
                }
            }
        }
        ProcessPostUserDataReturned(item, error);
    }

    /// <summary>
    /// Raises the change event and answers the caller, then brings the SDK state in line with the
    /// server. A Facebook link with a logged-out SDK starts LoginFacebook with the same callback,
    /// which is called again when that flow ends; no link disconnects Facebook. For Google Play, a
    /// linked but idle connection starts LoginGooglePlay with a null callback, which also empties
    /// genericCallback; no link disconnects it.
    /// </summary>
    static void ProcessPostUserDataReturned(DServerApi item, int error)
    {
        if (OnRiskUserChanged != null)
            OnRiskUserChanged();
        if (genericCallback != null)
            genericCallback(item, error);

        if (isLoggedIn && error == -1)
        {
            if (HasFacebook)
            {
                if (!SA_Singleton<SPFacebook>.Instance.IsLoggedIn)
                    LoginFacebook(genericCallback);
                else
                    Data.achievements.a_connectSocialProfiles2.AddUniqueItem("Facebook", DAchievements.UniqueItemAchievementCondition.UseCountOfItems, false);
            }
            else 
                DisconnectFacebook();
            
            if (HasGooglePlay)
            {
                if (GooglePlayConnection.State != GPConnectionState.STATE_CONNECTED && GooglePlayConnection.State != GPConnectionState.STATE_CONNECTING)
                    LoginGooglePlay(null);
            }
            else 
                DisconnectGooglePlay();
        }
    }

    /// <summary>
    /// UpdateUserInfo ignores failures itself, so the reply can be passed on unchanged.
    /// </summary>
    static void OnRecentPurchasesReturned(DServerApi item, int error)
    {
        UpdateUserInfo(item, error);
        if (recentPurchasesCallback != null)
            recentPurchasesCallback(item, error);
    }


    /// <summary>
    /// success is not checked; processing continues either way.
    /// </summary>
    static void OnIapPluginsInited(bool success)
    {
        ProcessPostUserDataReturned(null, -1);
    }

    /// <summary>
    /// Sets the avatars to the one the user chose, nulling the pre-existing social network ones if required
    /// </summary>
    static void OnAvatarSet(DServerApi item, int error)
    {
        // On success the old social texture is freed first, then the pending id, source and
        // texture become current.
        if (error == -1)
        {
            // Destroy social avatar before setting new one
            DestroySocialAvatar();
            RiskAvatarID = pendingRiskAvatar;
            avatarSource = pendingAvatarSource;
            profileAvatar = pendingAvatarTexture;

            if (pendingAvatarSource != SocialNetworkID.Risk || pendingAvatarSource != SocialNetworkID.RiskNoPassword)
            {
                // A given texture is written to the single cache file. Its network's last URL
                // becomes both avatarUrl and cachedAvatarURL, so GetProfileAvatar later finds a
                // match.
                if (canCacheAvatars && pendingAvatarTexture != null)
                {
                    if (!Directory.Exists(cachedAvatarPath))
                        Directory.CreateDirectory(cachedAvatarPath);
                    try
                    {
                        switch (pendingAvatarSource)
                        {
                            case SocialNetworkID.Facebook: avatarUrl = cachedAvatarURL = FacebookUrl; break;
                            case SocialNetworkID.GooglePlay: avatarUrl = cachedAvatarURL = GooglePlayUrl; break;
                            case SocialNetworkID.GameCenter: avatarUrl = cachedAvatarURL = GameCenterUrl; break;
                        }
                        File.WriteAllBytes(cachedAvatarPath + "cachedAvatar.png", pendingAvatarTexture.EncodeToPNG());
                        Debug.Log("CACHE: New avatar saved to cache");
                    }
                    catch (UnityException)
                    {
                        Debug.Log("CACHE: Saving cache failed");
                    }
                }
            }
            // When a Risk avatar is chosen, profileAvatar is set to its thumbnail.
            if (pendingRiskAvatar != -1 && pendingAvatarTexture == null)
            {
                pendingAvatarTexture = Assets.Get<Texture2D>("AvatarMissing");
                profileAvatar = Data.avatars[pendingRiskAvatar].GetThumbnail();
            }
        }
        // The callback also runs on failure, with no state changed.
        if (genericCallback != null)
            genericCallback(item, error);
    }

    /// <summary>
    /// Rebuilds every stat from the server's per-game-type data instead of adding to old values.
    /// Totals are zeroed, the four game types keyed 1 to 4 are summed, extremes are picked, and
    /// dice counts become shares.
    /// </summary>
    static void OnUserStatsReturned(DServerApi item, int error)
    {
        Debug.Log("Updating user stats " + item.id);
        if (error == -1)
        {
            // Stamps the current time in ticks; UpdateUserStats compares this value with the
            // clock.
            timeToUpdateStats = System.DateTime.UtcNow.Ticks;

            hoursPlayed = 0L;
            gamesPlayed = 0L;
            soldiersDefeated = 0L;
            soldiersLost = 0L;
            fastestWin = 0;
            slowestWin = 0;
            leastMoves = 0;
            mostMoves = 0;
            diceRolls1 = 0f;
            diceRolls2 = 0f;
            diceRolls3 = 0f;
            diceRolls4 = 0f;
            diceRolls5 = 0f;
            diceRolls6 = 0f;
            // Same rule as UpdateUserInfo: the rank score for adults, games won for others.
            if (IsAdult)
                Rank = (int)item.GetItem<long>("rank");
            else
                Rank = (int)item.GetItem<long>("gamesWon");
            
            if (item.ContainsKey("posn"))
                LeaderboardPos = (int)item.GetItem<long>("posn");
            else
                LeaderboardPos = 0;
            winStreak = (int)item.GetItem<long>("winStreak");
            loseStreak = (int)item.GetItem<long>("lossStreak");

            Dictionary<string, object> winsAndLosses = item.GetItem<Dictionary<string, object>>("gametypes");
            // Each of the four game types must be present in gametypes under the keys 1 to 4, or
            // the lookup throws.
            for (int gametype = 0; gametype < 4; gametype++)
            {
                Dictionary<string, object> winsLossesInGametype = (Dictionary<string, object>)winsAndLosses[(gametype + 1).ToString()];
                string category = (string)winsLossesInGametype["category"];
                long gamesWon = (long)winsLossesInGametype["gamesWon"];
                // Losses are gamesCompleted minus gamesWon when the top-level reply has
                // gamesCompleted. Otherwise they are gamesLost when the reply has gamesLost, and 0
                // otherwise. For example, 12 completed and 5 won gives 7.
                long gamesLost = 0;
                if (item.ContainsKey("gamesCompleted"))
                    gamesLost = (long)winsLossesInGametype["gamesCompleted"] - gamesWon;
                else if (item.ContainsKey("gamesLost"))
                    gamesLost = (long)winsLossesInGametype["gamesLost"];
                else
                    gamesLost = 0;
                
                // The category text decides which mode stores these wins and losses. An unknown
                // category still adds to the totals below.
                switch (category)
                {
                    case "Multiplayer (With Strangers)":
                        winsOnline = gamesWon;
                        lossesOnline = gamesLost;
                        break;
                    case "Multiplayer (With Friends)":
                        winsFriends = gamesWon;
                        lossesFriends = gamesLost;
                        break;
                    case "Pass and Play":
                        winsPassAndPlay = gamesWon;
                        lossesPassAndPlay = gamesLost;
                        break;
                    case "Single Player":
                        winsSingleplayer = gamesWon;
                        lossesSingleplayer = gamesLost;
                        break;
                }

                gamesPlayed += gamesWon;
                gamesPlayed += gamesLost;
                // Each type's seconds are rounded to whole hours before adding. 5400 s is 1.5 h,
                // plus 0.5 gives 2; 3000 s is about 0.83 h, which gives 1.
                hoursPlayed += (long)(System.TimeSpan.FromSeconds((long)winsLossesInGametype["timePlayed"]).TotalHours + 0.5);
                soldiersDefeated += (long)winsLossesInGametype["troopsDefeated"];
                soldiersLost += (long)winsLossesInGametype["troopsLost"];

                // 0 means no recorded win, both in the data and in the stored value. The first
                // nonzero value is taken, and later values replace it only when they are faster,
                // so types reporting 300, 0 and 200 leave 200.
                int val = (int)(long)winsLossesInGametype["fastestWinTime"];
                if (val != 0 && (fastestWin == 0 || val < fastestWin))
                    fastestWin = val;

                // Same rule, keeping the largest value.
                val = (int)(long)winsLossesInGametype["slowestWinTime"];
                if (val != 0 && (slowestWin == 0 || val > slowestWin))
                    slowestWin = val;

                val = (int)(long)winsLossesInGametype["fastestWinMoves"];
                if (val != 0 && (leastMoves == 0 || val < leastMoves))
                    leastMoves = val;

                val = (int)(long)winsLossesInGametype["slowestWinMoves"];
                if (val != 0 && (mostMoves == 0 || val > mostMoves))
                    mostMoves = val;

                diceRolls1 += (long)winsLossesInGametype["rolled_1"];
                diceRolls2 += (long)winsLossesInGametype["rolled_2"];
                diceRolls3 += (long)winsLossesInGametype["rolled_3"];
                diceRolls4 += (long)winsLossesInGametype["rolled_4"];
                diceRolls5 += (long)winsLossesInGametype["rolled_5"];
                diceRolls6 += (long)winsLossesInGametype["rolled_6"];
            }

            // Counts become shares of the total. Counts of 10, 20, 30, 20, 10 and 10 (total 100)
            // store 0.1, 0.2, 0.3, 0.2, 0.1 and 0.1.
            int diceTotal = (int)(diceRolls1 + diceRolls2 + diceRolls3 + diceRolls4 + diceRolls5 + diceRolls6);
            // Make sure we don't divide by 0 
            if (diceTotal == 0)
            {
                diceRolls1 = diceRolls2 = diceRolls3 = diceRolls4 = diceRolls5 = diceRolls6 = 0;
            }
            else
            {
                diceRolls1 = diceRolls1 / diceTotal;
                diceRolls2 = diceRolls2 / diceTotal;
                diceRolls3 = diceRolls3 / diceTotal;
                diceRolls4 = diceRolls4 / diceTotal;
                diceRolls5 = diceRolls5 / diceTotal;
                diceRolls6 = diceRolls6 / diceTotal;
            }
        }
        if (genericCallback != null)
            genericCallback(item, error);
    }

    /// <summary>
    /// Booleans go to the server as 1 for on and 2 for off, the language as its enum name, and the
    /// name source only when asked. The reply goes straight to callback, and no local state is
    /// updated from it.
    /// </summary>
    public static void UpdateUserSettings(DServerApi.delegateLoaded callback, bool alsoIncludeName = false)
    {
        if (pushNotifications)
        {
            hasRequestedNotifications = true;
        }
        if (alsoIncludeName)
            Data.serverApi.profileSettings.Call(callback, pushNotifications ? 1 : 2, (int)gameRequestSettings, (int)friendRequestSettings, System.Enum.GetName(typeof(DTranslation.eLanguage), language), discoverGames ? 1 : 2, (int)nameSource);
        else
            Data.serverApi.profileSettings.Call(callback, pushNotifications ? 1 : 2, (int)gameRequestSettings, (int)friendRequestSettings, System.Enum.GetName(typeof(DTranslation.eLanguage), language), discoverGames ? 1 : 2);
    }
    #endregion

    #region Helper Functions
    /// <summary>
    /// Sends the SDK's current access token; OnIsCorrectFacebookAccount handles the answer.
    /// </summary>
    static void IsCorrectFacebookAccount()
    {
        Data.serverApi.sessionFacebookExists.Call (OnIsCorrectFacebookAccount, SA_Singleton<SPFacebook>.instance.AccessToken);
    }

    static void IsCorrectGooglePlayAccount()
    {
        Data.serverApi.sessionGoogleExists.Call (OnIsCorrectGooglePlayAccount, SA_Singleton<GooglePlayManager>.instance.loadedAuthToken);
    }

    static void IsCorrectGameCenterAccount()
    {
        Data.serverApi.sessionAppleExists.Call (OnIsCorrectGameCenterAccount, GameCenterManager.Player.Id);
    }

    /// <summary>
    /// Links the account or logs in with the SDK's token, and the reply is a user object.
    /// initialFriendsLoad is cleared so the next poll reloads every list.
    /// </summary>
    static void ConnectFacebook(bool updateOnly = false)
    {
        Debug.Log ("Connect to Facebook");
        initialFriendsLoad = false;
        Data.serverApi.sessionFacebookLogin.Call (OnUserDataReturned, SA_Singleton<SPFacebook>.instance.AccessToken, 0);
    }

    /// <summary>
    /// Same for Google Play, using the token loaded by the manager.
    /// </summary>
    static void ConnectGooglePlay(bool updateOnly = false)
    {
        Debug.Log ("Connect to Googleplay");
        initialFriendsLoad = false;
        Data.serverApi.sessionGoogleLogin.Call (OnUserDataReturned, SA_Singleton<GooglePlayManager>.Instance.loadedAuthToken, 0);
    }

    static void ConnectGameCenter()
    {
        Debug.Log ("Connect to Gamecenter");
        initialFriendsLoad = false;
        Data.serverApi.sessionAppleLogin.Call (OnUserDataReturned, GameCenterManager.Player.Alias, GameCenterManager.Player.Id);
    }

    static void LogoutOfFacebook()
    {
        // FB.LogOut only works if we've called FB.Init yet
        if (SA_Singleton<SPFacebook>.Instance.IsInited)
            SA_Singleton<SPFacebook>.instance.Logout();
    }

    static void LogoutOfGooglePlay()
    {
        SA_Singleton<GooglePlayConnection>.instance.disconnect();
    }

    static void LogoutOfGameCenter()
    {
    }

    /// <summary>
    /// Handles a connections reply. If Facebook is linked and logged in but its user info has not
    /// loaded yet on the first fetch, the reply is kept and replayed once the SDK loads user data.
    /// Processing also continues now, so that reply is handled twice. Success runs
    /// ProcessConnections as a coroutine, which calls GetConnectionsCallback later; failure calls
    /// it at once.
    /// </summary>
    static void OnConnectionsReturned(DServerApi item, int error)
    {
        if (error == -1 && !gotUsernames && HasFacebook && SA_Singleton<SPFacebook>.Instance.IsLoggedIn &&
            SA_Singleton<SPFacebook>.Instance.userInfo == null)
        {
            Debug.Log("Getting facebook user info");
            connectionData = item;
            SPFacebook.OnUserDataRequestCompleteAction += OnPluginFacebookUserInfoLoadedConnectionsReturned;
            SA_Singleton<SPFacebook>.Instance.LoadUserData();
        }
        gotUsernames = true;
        if (item != null && error == -1)
            Main.CoroutineStart(ProcessConnections(item, error));
        else
        {
            if (GetConnectionsCallback != null)
                GetConnectionsCallback(item, error);
            if (OnRiskUserChanged != null)
                OnRiskUserChanged();
        }
    }

    /// <summary>
    /// Coroutine that waits one frame, then walks the connection list and stores each network's
    /// name and URL. When images were requested, it downloads each avatar in turn, yielding the
    /// loader's result before reading the next connection. After a 0.25 s wait it calls
    /// GetConnectionsCallback and raises OnRiskUserChanged.
    /// </summary>
    static IEnumerator ProcessConnections(DServerApi item, int error)
    {
        List<object> connections = item.GetList("results");
        bool needToUpdateFacebookToken = false, needToUpdateGoogleToken = false;
        yield return 0;
        for (int i = 0; i < connections.Count; i++)
        {
            Dictionary<string, object> data = connections[i] as Dictionary<string, object>;
            // typeID uses SocialNetworkID numbering, so the enum order must match the server's.
            SocialNetworkID typeID = (SocialNetworkID)(int)(long)data["typeID"];
            string name = (string)data["display"];
            string imageUrl = (string)data["image"];
            switch (typeID)
            {
                // Risk account, same as FacebookUserName etc, but belongs to the RiskAccount
                case SocialNetworkID.RiskNoPassword:
                case SocialNetworkID.Risk:
                    RiskUserName = name;
                    break;

                case SocialNetworkID.Facebook:
                    FacebookUserName = name;
                    if (string.IsNullOrEmpty(name))
                    {
                        if (HasFacebook)
                            needToUpdateFacebookToken = true;
                    }
                
                    Debug.Log("Facebook connection: " + imageUrl);
                    // A download happens only for a nonempty URL that has changed or has no
                    // texture yet.
                    if (!string.IsNullOrEmpty(imageUrl) && (FacebookUrl != imageUrl || facebookAvatar == null))
                    {
                        FacebookUrl = imageUrl;
                            
                        if (getConnectionWithImages)
                            yield return ToolsWWW.LoadImageFromUrl(imageUrl, delegate(Texture2D tex)
                            {
                                facebookAvatar = tex;
                            });
                    }
                    break;

                case SocialNetworkID.GooglePlay:
                    GooglePlayUserName = name;
                    if (string.IsNullOrEmpty(name))
                    {
                        if (HasGooglePlay)
                            needToUpdateGoogleToken = true;
                    }

                    Debug.Log("Google connection: " + imageUrl);
                    if (!string.IsNullOrEmpty(imageUrl) && (GooglePlayUrl != imageUrl || googlePlayAvatar == null))
                    {
                        GooglePlayUrl = imageUrl;

                        if (getConnectionWithImages)
                            yield return ToolsWWW.LoadImageFromUrl(imageUrl, delegate(Texture2D tex)
                            {
                                googlePlayAvatar = tex;
                            });
                    }
                    break;

                    case SocialNetworkID.GameCenter:
                    GameCenterUserName = name;
                    Debug.Log("Apple connection: " + imageUrl);
                    if (!string.IsNullOrEmpty(imageUrl) && (GameCenterUrl != imageUrl || gameCenterAvatar == null))
                        GameCenterUrl = imageUrl;

                    if (getConnectionWithImages)
                    {
                        yield return ToolsWWW.LoadImageFromUrl(imageUrl, delegate (Texture2D tex)
                        {
                            gameCenterAvatar = tex;
                        });
                    }

                    break;
            }
        }
        yield return new WaitForSeconds(0.25f);
        if (GetConnectionsCallback != null)
            GetConnectionsCallback(item, error);
        if (OnRiskUserChanged != null)
            OnRiskUserChanged();
    }

    /// <summary>
    /// Destroys profileAvatar only when it came from a social network download: it is not null, not
    /// the shared missing asset, its source is Facebook or later, and it has a URL. profileAvatar
    /// is nulled in every case, so GetProfileAvatar rebuilds it.
    /// </summary>
    static void DestroySocialAvatar()
    {
        if (profileAvatar != null && profileAvatar != Assets.Get<Texture2D>("AvatarMissing") && avatarSource >= SocialNetworkID.Facebook && !string.IsNullOrEmpty(avatarUrl))
        {
            Debug.Log("Destroying social avatar");
            Debug.Log("source:"+avatarSource);
            Debug.Log("url: "+avatarUrl);
            Object.Destroy(profileAvatar);
            avatarUrl = string.Empty;
        }
        profileAvatar = null;
    }
    #endregion

    #region Finding Friends

    /// <summary>
    /// A null or empty ID list ends at once with NO_SOCIAL_FRIENDS and leaves discovery idle.
    /// Otherwise the state is stored and the first batch goes out through
    /// OnFindingFriendsProcessing with a null item.
    /// </summary>
    static void StartFindingFriends(string[] friendIDs, SocialNetworkID socialNetwork)
    {
        if (friendIDs == null || friendIDs.Length == 0)
        {
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.NO_SOCIAL_FRIENDS, 0);
            return;
        }
        Debug.Log("Starting updating friends. Count = " + friendIDs.Length);
        pendingFindFriendsIDs = friendIDs;
        pendingFindFriendsNetwork = socialNetwork;
        pendingFindFriendsCounter = 0;
        OnFindingFriendsProcessing(null, -1);
    }

    /// <summary>
    /// Sends the next batch of up to 500 IDs as one comma-joined string, passing back the batch
    /// number from the previous reply (0 at the start). Batches with 500 or more IDs remaining
    /// continue here with flag 0. When fewer than 500 remain, that batch is the last and goes with
    /// flag 1 to OnFindFriendsFinished. With 1200 IDs the batches are 0-499, 500-999 and 1000-1199.
    /// With exactly 1000 IDs, the last batch is empty. A failure ends discovery.
    /// </summary>
    static void OnFindingFriendsProcessing(DServerApi item, int error)
    {
        Debug.Log("Continuing updating friends. Index = " + pendingFindFriendsCounter);
        if (error < 0)
        {
            int batchID = 0;
            string friendsToLoad = string.Empty;

            bool isLastEntry = pendingFindFriendsIDs.Length - pendingFindFriendsCounter < FindLoadFriendsStep;

            if (item != null)
                batchID = (int)item.GetItem<long>("batch");

            if (isLastEntry)
                friendsToLoad = string.Join(",", pendingFindFriendsIDs, pendingFindFriendsCounter, pendingFindFriendsIDs.Length - pendingFindFriendsCounter);
            else
                friendsToLoad = string.Join(",", pendingFindFriendsIDs, pendingFindFriendsCounter, FindLoadFriendsStep);
            pendingFindFriendsCounter += FindLoadFriendsStep;

            if (isLastEntry)
                Data.serverApi.friendsUpdate.Call(OnFindFriendsFinished, (int)pendingFindFriendsNetwork, batchID, friendsToLoad, 1);
            else
                Data.serverApi.friendsUpdate.Call(OnFindingFriendsProcessing, (int)pendingFindFriendsNetwork, batchID, friendsToLoad, 0);
        }
        else
            OnFindFriendsFinished(item, error);
    }

    static void OnFindFriendsFinished(DServerApi item, int error)
    {
        Debug.Log("Finished updating friends. Index = " + pendingFindFriendsCounter);
        // Discovery state is cleared first, so the callback can start a new search.
        pendingFindFriendsIDs = null;
        pendingFindFriendsCounter = 0;
        pendingFindFriendsNetwork = SocialNetworkID.None;
        if (error >= 0)
        {
            if (findFriendsCallback != null)
                findFriendsCallback(error, 0);
        }
        else
        {
            if (findFriendsCallback != null)
            {
                // On success the reply's added count is passed on.
                findFriendsCallback(error, (int)item.GetItem<long>("added"));
            }
        }
        if (OnFriendsOrNotificationsChanged != null)
            OnFriendsOrNotificationsChanged();
    }

    /// <summary>
    /// Compares each reported change time with the stored one. A stored 100 and a reported 150
    /// loads that list, while a reported 0 never does. The new times are stored even when nothing
    /// loads, and with nothing to load the pass ends as a success.
    /// </summary>
    static void OnIsFriendsUpdated(DServerApi item, int error)
    {
        if (error >= 0)
        {
            FinishedLoadingFriends(item, error);
            return;
        }
        
        long newNotifications = item.GetItem<long>("newNotifications");
        long isFriendsChangedTest = item.GetItem<long>("friendsChanged");
        long isRequestsChangedTest = item.GetItem<long>("friendRequestsChanged");
        long isInvitesChangedTest = item.GetItem<long>("invitesChanged");

        FriendsChangedPollInterval = item.GetItem<long>("pollInterval");
        if (FriendsChangedPollInterval == 0f) 
            FriendsChangedPollInterval = float.MaxValue;

        loadNotifications = newNotifications != 0L && newNotifications > notificationsLastChanged;
        loadFriends = isFriendsChangedTest != 0L && isFriendsChangedTest > friendsLastChanged;
        loadRequests = isRequestsChangedTest != 0 && isRequestsChangedTest > requestsLastChanged;
        loadInvites = isInvitesChangedTest != 0 && isInvitesChangedTest > invitesLastChanged;

        notificationsLastChanged = newNotifications;
        friendsLastChanged = isFriendsChangedTest;
        requestsLastChanged = isRequestsChangedTest;
        invitesLastChanged = isInvitesChangedTest;

        if (loadNotifications || loadFriends || loadRequests || loadInvites)
            LoadUnseenNotifications();
        else
            FinishedLoadingFriends(null, -1);
    }

    static void OnUnseenNotificationsReturned(DServerApi item, int error)
    {
        if (error >= 0)
        {
            FinishedLoadingFriends(item, error);
            return;
        }

        // Process all unread notifications into the queue to be processed.
        List<object> notifications = item.GetList("results");
        for (int j = 0; j < notifications.Count; j++)
        {
            Dictionary<string, object> notif = notifications[j] as Dictionary<string, object>;
            if (notif != null && notif.ContainsKey("data"))
                PushNotificationManager.SetUnseenNotification(notif["data"] as string);
        }

        // After all unseen notifications are queued, the manager is asked for the next one, and
        // the chain moves on to friends.
        PushNotificationManager.GetNextNotification();
        LoadFriends();
    }

    static void OnFriendsLoaded(DServerApi item, int error)
    {
        if (error >= 0)
        {
            FinishedLoadingFriends(item, error);
            return;
        }

        // Entries are updated in place by index, and extra ones are trimmed: 5 stored and 3 from
        // the server updates the first 3 and removes 2. A RiskFriend held elsewhere can therefore
        // show another user's data after a poll.
        List<object> serverFriends = item.GetList("results");
        for (int i = 0; i < serverFriends.Count; i++)
        {
            Dictionary<string, object> friend = (Dictionary<string, object>)serverFriends[i];
            if (friends.Count <= i) 
                friends.Add(new RiskFriend());

            friends[i].Init(
                (long)friend["userID"], 
                (string)friend["displayName"], 
                (long)friend["rank"], 
                (long)friend["online"] == 1L, 
                (long)friend["avatar"], 
                (string)friend["image"]
            );
        }
        if (friends.Count > serverFriends.Count)
            friends.RemoveRange(serverFriends.Count, friends.Count - serverFriends.Count);

        LoadFriendRequests();
    }

    static void OnFriendRequestsLoaded(DServerApi item, int error)
    {
        if (error >= 0)
        {
            FinishedLoadingFriends(item, error);
            return;
        }

        // Same in-place refresh as for friends, then the chain moves on to invites.
        List<object> serverFriendRequests = item.GetList("results");
        for (int i = 0; i < serverFriendRequests.Count; i++)
        {
            Dictionary<string, object> friend = (Dictionary<string, object>)serverFriendRequests[i];
            if (friendRequests.Count <= i) 
                friendRequests.Add(new RiskFriend());

            Debug.Log ("friendRequests[i].Init( " +
                "userID: "+friend["userID"]+
                " , displayName: "+friend["displayName"]+
                " , rank: "+friend["rank"]);
            friendRequests[i].Init(
                (long)friend["userID"], 
                (string)friend["displayName"], 
                (long)friend["rank"],
                (long)friend["online"] == 1L, 
                (long)friend["avatar"],
                (string)friend["image"]
            );

        }
        if (friendRequests.Count > serverFriendRequests.Count)
            friendRequests.RemoveRange(serverFriendRequests.Count, friendRequests.Count - serverFriendRequests.Count);

        LoadGameInvites();
    }

    static void OnInvitesLoaded(DServerApi item, int error)
    {
        if (error >= 0)
        {
            FinishedLoadingFriends(item, error);
            return;
        }
        
        // Same in-place refresh, storing only each invite's Key.
        List<object> serverInvites = item.GetList("results");
        Dictionary<string, object> data = null;
        for (int i = 0; i < serverInvites.Count; i++)
        {
            data = serverInvites[i] as Dictionary<string, object>;
            if (gameInvites.Count <= i)
                gameInvites.Add((string)data["Key"]);
            else
                gameInvites[i] = (string)data["Key"];
        }
        if (gameInvites.Count > serverInvites.Count)
            gameInvites.RemoveRange(serverInvites.Count, gameInvites.Count - serverInvites.Count);

        FinishedLoadingFriends(null, -1);
    }

    /// <summary>
    /// The flags and the busy marker clear before the callback, so the callback can start the next
    /// pass. The change event fires only on success.
    /// </summary>
    static void FinishedLoadingFriends(DServerApi item, int error)
    {
        loadFriends = loadRequests = loadInvites = loadNotifications = checkingFriendsChanges = false;
        if (loadFriendsCallback != null)
            loadFriendsCallback(item, error);
        if (error == -1)
        {
            if (OnFriendsOrNotificationsChanged != null)
                OnFriendsOrNotificationsChanged();
        }
    }

    static void OnLeaderboardPageLoaded(DServerApi item, int error)
    {
        if (error >= 0)
        {
            if (loadLeaderboardCallback != null)
                loadLeaderboardCallback(error, null);
        }
        else
        {
            List<object> serverLeaderboard = item.GetList("results");
            Dictionary<string, object> data;

            // Builds a fresh list for each page, so leaderboard entries are not shared with
            // friends.
            List<RiskFriend> entries = new List<RiskFriend>(serverLeaderboard.Count);
            for (int i = 0; i < serverLeaderboard.Count; i++)
            {
                data = (Dictionary<string, object>)serverLeaderboard[i];
                entries.Add(new RiskFriend());
                entries[i].Init(
                    (long)data["userID"], 
                    (string)data["displayName"], 
                    (long)data["rank"],
                    (long)data["online"] == 1L,
                    (long)data["avatar"],
                    (string)data["image"]
                );
            }

            if (loadLeaderboardCallback != null)
                loadLeaderboardCallback(error, entries);
        }
    }

    /// <summary>
    /// Server codes 313, 318 and 319 count as success. When the pending entry has a name, an
    /// inFriendsList value in the reply decides membership. Without that value, any status other
    /// than added inserts the entry at the front, and added removes it. The entry always leaves
    /// friendRequests.
    /// </summary>
    static void OnFriendAdded(DServerApi item, int error)
    {
        if (error >= 0)
        {
            //  These are ignorable errors 
            if (error == 313 || error == 318 || error == 319) 
                error = -1;
        }
        if (error == -1)
        {
            // An entry with no name, such as one built for an unknown id, leaves both lists
            // untouched.
            if (pendingAddBlockFriend != null && !string.IsNullOrEmpty(pendingAddBlockFriend.Name))
            {
                if (item.ContainsKey("inFriendsList"))
                {
                    if (item.GetItem<long>("inFriendsList") == 1L)
                    {
                        if (!friends.Contains(pendingAddBlockFriend))
                            friends.Insert(0, pendingAddBlockFriend);
                    }
                    else if (friends.Contains(pendingAddBlockFriend))
                        friends.Remove(pendingAddBlockFriend);
                }
                else if (item.GetItem<string>("status") != "added")
                {
                    if (!friends.Contains(pendingAddBlockFriend))
                        friends.Insert(0, pendingAddBlockFriend);
                }
                else if (friends.Contains(pendingAddBlockFriend))
                    friends.Remove(pendingAddBlockFriend);

                if (friendRequests.Contains(pendingAddBlockFriend))
                    friendRequests.Remove(pendingAddBlockFriend);
            }
        }
        
        if (findFriendCallback != null)
            findFriendCallback(item, error, pendingAddBlockFriend);
        if (OnFriendsOrNotificationsChanged != null)
            OnFriendsOrNotificationsChanged();
    }

    /// <summary>
    /// On success the entry is removed from both friends and friendRequests, then the answer goes
    /// out through genericCallback.
    /// </summary>
    static void OnFriendBlocked(DServerApi item, int error)
    {
        if (error == -1)
        {
            if (friends.Contains(pendingAddBlockFriend))
                friends.Remove(pendingAddBlockFriend);
            if (friendRequests.Contains(pendingAddBlockFriend))
                friendRequests.Remove(pendingAddBlockFriend);
        }
        if (genericCallback != null)
            genericCallback(item, error);
        if (OnFriendsOrNotificationsChanged != null)
            OnFriendsOrNotificationsChanged();
    }

    /// <summary>
    /// Codes 652 to 655 count as success; nothing local changes.
    /// </summary>
    static void OnFriendInvitedToGame(DServerApi item, int error)
    {
        if (error >= 0)
        {
            //  These are all ignoreable errors
            if (error == 652 || error == 653 || error == 654 || error == 655)
                error = -1;
        }
        if (inviteFriendCallback != null)
            inviteFriendCallback(item, error, pendingAddBlockFriend);
    }
    #endregion
    /// <summary>
    /// Sends settings only for a nonempty token, and only when forced, when it differs from the
    /// stored token, or when pushNotifications disagrees with whether a token is stored. In that
    /// case pushNotifications turns on, and the answer arrives through genericCallback after
    /// OnPushSettingsSentToServer. Otherwise callback gets success at once.
    /// </summary>
    static void OnGotPushToken(string newToken, DServerApi.delegateLoaded callback= null)
    {
        if (newToken == null) newToken = string.Empty;
        Debug.Log("OnGotPushToken = " + newToken);
        if (!string.IsNullOrEmpty(newToken) && (alwaysSendPushSettingsToserver || Settings.pushNotificationToken != newToken || pushNotifications != !string.IsNullOrEmpty(Settings.pushNotificationToken)))
        {
            Settings.pushNotificationToken = newToken;
            pushNotifications = !string.IsNullOrEmpty(Settings.pushNotificationToken);
            UpdateUserSettings(OnPushSettingsSentToServer);
        }
        else if(callback != null)
            callback(null,-1);
    }

    /// <summary>
    /// Runs after the settings are saved. A failure is passed on; on success the token is sent with
    /// sessionSetPushToken when one is stored.
    /// </summary>
    static void OnPushSettingsSentToServer(DServerApi item, int error)
    {
        if (error >= 0)
            OnPushTokenSentToServer(item, error);
        else if (!string.IsNullOrEmpty(pushNotificationToken))
            Data.serverApi.sessionSetPushToken.Call(OnPushTokenSentToServer, Settings.pushNotificationToken);
        else
            OnPushTokenSentToServer(null, -1);
    }

    static void OnPushTokenSentToServer(DServerApi item, int error)
    {
        Debug.Log("Push token sent to server. Error? " + (error != -1));
        if (genericCallback != null)
            genericCallback(item, error);
    }
    #region Social network sdk callbacks

    /// <summary>
    /// Logs the code and sends it to genericCallback as the error, with no item.
    /// </summary>
    static void CallbackInternalUnityError(RiskErrorCode errorCode)
    {
        Debug.LogError("An internal Unity error occured in RiskUser. Error code: "+errorCode);
        if (genericCallback != null)
            genericCallback(null, (int)errorCode);
    }

    /// <summary>
    /// A logged-in SDK continues by loading user data. A failure logs out of the SDK and reports
    /// FACEBOOK_CONNECTION_ERROR.
    /// </summary>
    static void OnPluginFacebookLogin(FB_LoginResult result)
    {
        SPFacebook.OnAuthCompleteAction -= OnPluginFacebookLogin;
        if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
        {
            Debug.Log("FB Logged in");
            SPFacebook.OnUserDataRequestCompleteAction += OnPluginFacebookUserInfoLoaded;
            SA_Singleton<SPFacebook>.Instance.LoadUserData();
            // LoginFacebook is called again after the user data loads. It re-checks the state and
            // picks the next step.
        }
        else
        {
            Debug.Log("FB Not logged in: "+result.Error);
            SA_Singleton<SPFacebook>.Instance.Logout();
            CallbackInternalUnityError(RiskErrorCode.FACEBOOK_CONNECTION_ERROR);
        }

    }


    static void OnPluginFacebookUserInfoLoaded(FB_Result result)
    {
        SPFacebook.OnUserDataRequestCompleteAction -= OnPluginFacebookUserInfoLoaded;
        // Re-enters LoginFacebook with the saved check flag; the SDK is now logged in, so the next
        // branch runs.
        LoginFacebook(genericCallback, lastLoginCheckAccountExists, true);
    }

    /// <summary>
    /// Login step of the friend discovery route. On success it loads user data and then the friends
    /// list.
    /// </summary>
    static void OnPluginFacebookLoginLoadFriends(FB_Result result)
    {
        SPFacebook.OnAuthCompleteAction -= OnPluginFacebookLoginLoadFriends;
        if (SA_Singleton<SPFacebook>.instance.IsLoggedIn)
        {
            Debug.Log("FB Logged in");
            SPFacebook.OnUserDataRequestCompleteAction += OnPluginFacebookUserInfoLoadedLoadFriends;
            SA_Singleton<SPFacebook>.Instance.LoadUserData();
        }
        else
        {
            Debug.Log("FB Not logged in: "+result.Error);
            SA_Singleton<SPFacebook>.Instance.Logout();
            CallbackInternalUnityError(RiskErrorCode.FACEBOOK_CONNECTION_ERROR);
        }
    }

    static void OnPluginFacebookUserInfoLoadedLoadFriends(FB_Result result)
    {
        SPFacebook.OnUserDataRequestCompleteAction -= OnPluginFacebookUserInfoLoadedLoadFriends;
        SPFacebook.OnFriendsDataRequestCompleteAction += OnPluginFacebookFriendsLoaded;
        SA_Singleton<SPFacebook>.instance.LoadFrientdsInfo (1000000);
    }

    static void OnPluginFacebookFriendsLoaded(FB_Result result)
    {
        SPFacebook.OnFriendsDataRequestCompleteAction -= OnPluginFacebookFriendsLoaded;
        if (result.IsSucceeded)
        {
            Debug.Log("Facebook friends loaded. Friends Count: " + SA_Singleton<SPFacebook>.instance.friends.Count);
            Debug.Log("Facebook friends loaded. Friend IDs Count: " + SA_Singleton<SPFacebook>.instance.friendsIds.Count);
            Debug.Log("Facebook friends loaded. Friendslist Count: " + SA_Singleton<SPFacebook>.instance.friendsList.Count);
            // Only the friendsList IDs are sent; the other counts are only logged.
            string[] ids = new string[SA_Singleton<SPFacebook>.instance.friendsList.Count];
            for(int i = 0; i < SA_Singleton<SPFacebook>.instance.friendsList.Count; i++)
            {
                ids[i] = SA_Singleton<SPFacebook>.instance.friendsList[i].Id;
            }
            StartFindingFriends(ids, SocialNetworkID.Facebook);
        }
        else
        {
            Debug.Log("Facebook get friends error: "+result.Error);
            if (findFriendsCallback != null) findFriendsCallback((int)RiskErrorCode.FAILED_TO_FIND_FACEBOOK_FRIENDS, 0);
        }
    }

    static void OnPluginFacebookUserInfoLoadedConnectionsReturned(FB_Result result)
    {
        SPFacebook.OnUserDataRequestCompleteAction -= OnPluginFacebookUserInfoLoadedConnectionsReturned;
        // Replays the saved connections reply. gotUsernames is now true, so the reply is not held
        // back again.
        OnConnectionsReturned(connectionData, -1);
    }

    /// <summary>
    /// A successful connect re-enters LoginGooglePlay, which then loads the token or carries on.
    /// </summary>
    static void OnPluginGPGConnectionResult(GooglePlayConnectionResult result)
    {
        GooglePlayConnection.ActionConnectionResultReceived -= OnPluginGPGConnectionResult;
        if (result.IsSuccess)
            LoginGooglePlay(genericCallback, lastLoginCheckAccountExists, false);
        else
            CallbackInternalUnityError(RiskErrorCode.GOOGLEPLAY_CONNECTION_ERROR);
    }

    /// <summary>
    /// The manager's loadedAuthToken decides the outcome: empty gives GOOGLEPLAY_TOKEN_ERROR,
    /// otherwise LoginGooglePlay runs again.
    /// </summary>
    static void OnPluginGPGAuthTokenLoaded (string token) {
        GooglePlayManager.ActionOAuthTokenLoaded -= OnPluginGPGAuthTokenLoaded;

        if (string.IsNullOrEmpty(SA_Singleton<GooglePlayManager>.instance.loadedAuthToken))
        {

            CallbackInternalUnityError(RiskErrorCode.GOOGLEPLAY_TOKEN_ERROR);
        }
        else
        {
            LoginGooglePlay(genericCallback, lastLoginCheckAccountExists, false);
        }
    }

    static void OnPluginGPGConnectionResultLoadFriends(GooglePlayConnectionResult result)
    {
        GooglePlayConnection.ActionConnectionResultReceived -= OnPluginGPGConnectionResultLoadFriends;
        if (result.IsSuccess)
        {
            GooglePlayManager.ActionFriendsListLoaded += OnPluginGPGFriendsLoaded;
            SA_Singleton<GooglePlayManager>.instance.LoadFriends();
        }
        else
            CallbackInternalUnityError(RiskErrorCode.GOOGLEPLAY_CONNECTION_ERROR);
    }

    /// <summary>
    /// Google Play friend IDs go straight to StartFindingFriends; a failure reports
    /// FAILED_TO_FIND_GOOGLEPLAY_FRIENDS.
    /// </summary>
    static void OnPluginGPGFriendsLoaded(GooglePlayResult result)
    {
        GooglePlayManager.ActionFriendsListLoaded -= OnPluginGPGFriendsLoaded;
        if (result.isSuccess)
        {
            Debug.Log("Google friends loaded. Count: " + SA_Singleton<GooglePlayManager>.instance.friendsList.Count);
            StartFindingFriends(SA_Singleton<GooglePlayManager>.instance.friendsList.ToArray(), SocialNetworkID.GooglePlay);
        }
        else
        {
            Debug.Log("Google get friends error: "+result.message);
            if (findFriendsCallback != null)
                findFriendsCallback((int)RiskErrorCode.FAILED_TO_FIND_GOOGLEPLAY_FRIENDS, 0);
        }
    }

    /// <summary>
    /// Takes the token from the result when it succeeded or carries an ID, otherwise the service's
    /// registrationId, otherwise an empty string, which OnGotPushToken treats as no token.
    /// </summary>
    static void OnPluginGCMSRegistractionRecieved(GP_GCM_RegistrationResult result)
    {
        GoogleCloudMessageService.ActionCMDRegistrationResult -= OnPluginGCMSRegistractionRecieved;

        Debug.Log("Android push token returned - Token: '" + result.RegistrationDeviceId + "' - reg = '" + SA_Singleton<GoogleCloudMessageService>.Instance.registrationId + "'");
        if (result.isSuccess || !string.IsNullOrEmpty(result.RegistrationDeviceId))
            OnGotPushToken(result.RegistrationDeviceId, genericCallback);
        else if (!string.IsNullOrEmpty(SA_Singleton<GoogleCloudMessageService>.Instance.registrationId))
            OnGotPushToken(SA_Singleton<GoogleCloudMessageService>.Instance.registrationId, genericCallback);
        else
            OnGotPushToken(string.Empty, genericCallback);
    }
    #endregion

}
