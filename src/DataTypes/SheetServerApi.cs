namespace DataTypes {
	/// <summary>
	/// The game server's endpoints. Call(values) names the values after paramters and then
	/// optionalParamters, in order; a call given a dictionary sends its keys as they are, and those
	/// keys are listed here. cacheOffline tells what ServerSession keeps of a call that failed.
	/// </summary>
	public class SheetServerApi : Sheet<DServerApi> {
		public DServerApi sessionInit;
		public DServerApi sessionWhoAmI;
		public DServerApi sessionLogin;
		public DServerApi sessionLogout;
		public DServerApi sessionNewUser;
		public DServerApi sessionRedeemCode;
		public DServerApi sessionSetLanguage;
		public DServerApi sessionSetPushToken;
		public DServerApi sessionSetPurchases;
		public DServerApi sessionRefundToken;
		public DServerApi sessionSpendToken;
		public DServerApi sessionUpdateTimes;
		public DServerApi sessionGetNotifications;
		public DServerApi sessionFacebookExists;
		public DServerApi sessionFacebookLogin;
		public DServerApi sessionFacebookLogout;
		public DServerApi sessionGoogleExists;
		public DServerApi sessionGoogleLogin;
		public DServerApi sessionGoogleLogout;
		public DServerApi sessionAppleExists;
		public DServerApi sessionAppleLogin;
		public DServerApi sessionAppleLogout;
		public DServerApi profileSetName;
		public DServerApi profileSetPassword;
		public DServerApi profileSetAvatar;
		public DServerApi profileSetAvatarConnection;
		public DServerApi profileGetConnections;
		public DServerApi profileSettings;
		public DServerApi nameReserve;
		public DServerApi friendsList;
		public DServerApi friendsRequests;
		public DServerApi friendsAdd;
		public DServerApi friendsRemove;
		public DServerApi friendsUpdate;
		public DServerApi gameCreate;
		public DServerApi gameJoin;
		public DServerApi gameStart;
		public DServerApi gameUpdate;
		public DServerApi gameLeave;
		public DServerApi gameTakeControl;
		public DServerApi gameInvite;
		public DServerApi gameInviteDecline;
		public DServerApi gameGetInvites;
		public DServerApi gameRemoveUser;
		public DServerApi statsUser;
		public DServerApi statsUserPosn;
		public DServerApi statsLeaderboard;
		public DServerApi newsList;
		public DServerApi chromecastExclusions;
		public DServerApi chromecastReport;

		public override void Init() {
			DServerApi.eCacheOffline never = DServerApi.eCacheOffline.Never;
			string[] none = new string[0];

			// by dictionary: o (opcode), l (language), p (push token), v (version)
			sessionInit = Api("sessionInit", never, new string[] { "o", "l", "p", "v" }, none);
			sessionWhoAmI = Api("sessionWhoAmI", never, none, none);
			// name, password
			sessionLogin = Api("sessionLogin", never, new string[] { "name", "password" }, none);
			sessionLogout = Api("sessionLogout", never, none, none);
			// firstNameId, secondNameId, versionId, age, password
			sessionNewUser = Api("sessionNewUser", never, new string[] { "firstNameId", "secondNameId", "versionId", "age", "password" }, none);
			// code
			sessionRedeemCode = Api("sessionRedeemCode", never, new string[] { "code" }, none);
			// language
			sessionSetLanguage = Api("sessionSetLanguage", never, new string[] { "language" }, none);
			// pushToken
			sessionSetPushToken = Api("sessionSetPushToken", never, new string[] { "pushToken" }, none);
			// purchases (product id to receipt)
			sessionSetPurchases = Api("sessionSetPurchases", never, new string[] { "purchases" }, none);
			sessionRefundToken = Api("sessionRefundToken", never, none, none);
			// tokens (spent, or given back when negative)
			sessionSpendToken = Api("sessionSpendToken", never, new string[] { "tokens" }, none);
			sessionUpdateTimes = Api("sessionUpdateTimes", never, none, none);
			sessionGetNotifications = Api("sessionGetNotifications", never, none, none);
			// token
			sessionFacebookExists = Api("sessionFacebookExists", never, new string[] { "token" }, none);
			// token, updateOnly
			sessionFacebookLogin = Api("sessionFacebookLogin", never, new string[] { "token", "updateOnly" }, none);
			sessionFacebookLogout = Api("sessionFacebookLogout", never, none, none);
			// token
			sessionGoogleExists = Api("sessionGoogleExists", never, new string[] { "token" }, none);
			// token, updateOnly
			sessionGoogleLogin = Api("sessionGoogleLogin", never, new string[] { "token", "updateOnly" }, none);
			sessionGoogleLogout = Api("sessionGoogleLogout", never, none, none);
			// playerId
			sessionAppleExists = Api("sessionAppleExists", never, new string[] { "playerId" }, none);
			// alias, playerId
			sessionAppleLogin = Api("sessionAppleLogin", never, new string[] { "alias", "playerId" }, none);
			sessionAppleLogout = Api("sessionAppleLogout", never, none, none);

			// firstNameId, secondNameId, versionId
			profileSetName = Api("profileSetName", never, new string[] { "firstNameId", "secondNameId", "versionId" }, none);
			// newPassword, oldPassword
			profileSetPassword = Api("profileSetPassword", never, new string[] { "newPassword", "oldPassword" }, none);
			// avatar
			profileSetAvatar = Api("profileSetAvatar", DServerApi.eCacheOffline.Special, new string[] { "avatar" }, none);
			// avatarSource
			profileSetAvatarConnection = Api("profileSetAvatarConnection", DServerApi.eCacheOffline.Special, new string[] { "avatarSource" }, none);
			profileGetConnections = Api("profileGetConnections", never, none, none);
			// pushNotifications, gameRequests, friendRequests, language, discoverGames; optional nameSource
			profileSettings = Api("profileSettings", never, new string[] { "pushNotifications", "gameRequests", "friendRequests", "language", "discoverGames" }, new string[] { "nameSource" });
			// page
			nameReserve = Api("nameReserve", never, new string[] { "page" }, none);

			friendsList = Api("friendsList", never, none, none);
			friendsRequests = Api("friendsRequests", never, none, none);
			// friendId (0 to go by name); optional friendName
			friendsAdd = Api("friendsAdd", never, new string[] { "friendId" }, new string[] { "friendName" });
			// friendId (0 to go by name); optional friendName
			friendsRemove = Api("friendsRemove", never, new string[] { "friendId" }, new string[] { "friendName" });
			// network, batchId, ids, isLast
			friendsUpdate = Api("friendsUpdate", never, new string[] { "network", "batchId", "ids", "isLast" }, none);

			// by dictionary: key, map, type, mode, cardLevel, AILevel, timer
			gameCreate = Api("gameCreate", DServerApi.eCacheOffline.Always, new string[] { "key", "map", "type", "mode", "cardLevel", "AILevel", "timer" }, none);
			// by dictionary: key
			gameJoin = Api("gameJoin", never, new string[] { "key" }, none);
			// by dictionary: key, then per player n: playerType_n with playerSession_n and playerID_n, or playerName_n and playerAvatar_n
			gameStart = Api("gameStart", DServerApi.eCacheOffline.Always, new string[] { "key" }, none);
			// by dictionary: key, then per player n as gameStart and playerOnline_n, playerAutomated_n, rolled_1_n..rolled_6_n,
			// timePlayed_n, totalMoves_n, automatedMoves_n, offlineMoves_n, troopsLost_n, troopsDefeated_n, position_n; optional completed
			gameUpdate = Api("gameUpdate", DServerApi.eCacheOffline.Special, new string[] { "key" }, new string[] { "completed" });
			// by dictionary: key
			gameLeave = Api("gameLeave", never, new string[] { "key" }, none);
			// key
			gameTakeControl = Api("gameTakeControl", never, new string[] { "key" }, none);
			// userId (0 to go by name); optional userName
			gameInvite = Api("gameInvite", never, new string[] { "userId" }, new string[] { "userName" });
			// key
			gameInviteDecline = Api("gameInviteDecline", never, new string[] { "key" }, none);
			gameGetInvites = Api("gameGetInvites", never, none, none);
			// user (a user id, or the device id a lobby player goes by)
			gameRemoveUser = Api("gameRemoveUser", never, new string[] { "user" }, none);

			// userId
			statsUser = Api("statsUser", never, new string[] { "userId" }, none);
			// userId
			statsUserPosn = Api("statsUserPosn", never, new string[] { "userId" }, none);
			// page, entriesPerPage
			statsLeaderboard = Api("statsLeaderboard", never, new string[] { "page", "entriesPerPage" }, none);

			newsList = Api("newsList", never, none, none);

			chromecastExclusions = Api("chromecastExclusions", never, none, none);
			// deviceInfo
			chromecastReport = Api("chromecastReport", never, new string[] { "deviceInfo" }, none);

			SetRows(a => a.id,
				sessionInit, sessionWhoAmI, sessionLogin, sessionLogout, sessionNewUser, sessionRedeemCode,
				sessionSetLanguage, sessionSetPushToken, sessionSetPurchases, sessionRefundToken, sessionSpendToken,
				sessionUpdateTimes, sessionGetNotifications,
				sessionFacebookExists, sessionFacebookLogin, sessionFacebookLogout,
				sessionGoogleExists, sessionGoogleLogin, sessionGoogleLogout,
				sessionAppleExists, sessionAppleLogin, sessionAppleLogout,
				profileSetName, profileSetPassword, profileSetAvatar, profileSetAvatarConnection, profileGetConnections,
				profileSettings, nameReserve,
				friendsList, friendsRequests, friendsAdd, friendsRemove, friendsUpdate,
				gameCreate, gameJoin, gameStart, gameUpdate, gameLeave, gameTakeControl,
				gameInvite, gameInviteDecline, gameGetInvites, gameRemoveUser,
				statsUser, statsUserPosn, statsLeaderboard,
				newsList,
				chromecastExclusions, chromecastReport);
		}

		static DServerApi Api(string id, DServerApi.eCacheOffline cacheOffline, string[] paramters, string[] optionalParamters) {
			DServerApi a = new DServerApi();
			a.id = id;
			a.paramters = paramters;
			a.optionalParamters = optionalParamters;
			a.cacheOffline = cacheOffline;
			return a;
		}
	}
}
