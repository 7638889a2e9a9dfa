// Stand-in for the game's REST server: the session calls. Sessions and sign-in (by name and
// password, or by a social account), the user record that RiskUser.UpdateUserInfo reads, tokens,
// reported purchases, codes, language, push token, the change times and notifications that
// RiskUser polls, the news (GAME_SERVER_NEWS, posts separated by ";", each "title|text" with an
// optional "|critical"; none when unset: the user record counts the posts the user has not read
// and tells whether one of them is critical, and newsList lists every post and marks them read
// for the user) and the cast exclusion list (GAME_SERVER_CAST_EXCLUSIONS, device models
// separated by commas; empty when unset). Premium and play with strangers follow only from
// recorded purchases; no setting unlocks them.
using System;
using System.Collections.Generic;
using System.Linq;

public static class SessionCalls
{
	// Social network ids as the client numbers them (RiskUser.SocialNetworkID).
	public const int RiskNoPassword = 1;
	public const int Risk = 2;
	public const int Facebook = 3;
	public const int GooglePlay = 4;
	public const int GameCenter = 6;

	public static void Register(Dictionary<string, CallHandler> handlers)
	{
		handlers["sessionInit"] = Init;
		handlers["sessionWhoAmI"] = delegate(Call call) { return UserData(call, false); };
		handlers["sessionLogin"] = Login;
		handlers["sessionLogout"] = Logout;
		handlers["sessionNewUser"] = NewUser;
		handlers["sessionRedeemCode"] = RedeemCode;
		handlers["sessionSetLanguage"] = SetLanguage;
		handlers["sessionSetPushToken"] = SetPushToken;
		handlers["sessionSetPurchases"] = SetPurchases;
		handlers["sessionRefundToken"] = RefundToken;
		handlers["sessionSpendToken"] = SpendToken;
		handlers["sessionUpdateTimes"] = UpdateTimes;
		handlers["sessionGetNotifications"] = GetNotifications;
		handlers["sessionFacebookExists"] = delegate(Call call) { return SocialExists(call, Facebook, TokenOwner(call.Text("token"), 923)); };
		handlers["sessionFacebookLogin"] = delegate(Call call) { return SocialLogin(call, Facebook, TokenOwner(call.Text("token"), 923), TokenName(call.Text("token"))); };
		handlers["sessionFacebookLogout"] = delegate(Call call) { return SocialLogout(call, Facebook); };
		handlers["sessionGoogleExists"] = delegate(Call call) { return SocialExists(call, GooglePlay, TokenOwner(call.Text("token"), 924)); };
		handlers["sessionGoogleLogin"] = delegate(Call call) { return SocialLogin(call, GooglePlay, TokenOwner(call.Text("token"), 924), TokenName(call.Text("token"))); };
		handlers["sessionGoogleLogout"] = delegate(Call call) { return SocialLogout(call, GooglePlay); };
		handlers["sessionAppleExists"] = delegate(Call call) { return SocialExists(call, GameCenter, PlayerId(call)); };
		handlers["sessionAppleLogin"] = delegate(Call call) { return SocialLogin(call, GameCenter, PlayerId(call), call.Text("alias", string.Empty)); };
		handlers["sessionAppleLogout"] = delegate(Call call) { return SocialLogout(call, GameCenter); };
		handlers["newsList"] = NewsList;
		handlers["chromecastExclusions"] = CastExclusions;
		handlers["chromecastReport"] = CastReport;
	}

	/// <summary>
	/// The user record the client reads after every sign-in call; a session without a user gets
	/// the record of a guest.
	/// </summary>
	public static Dictionary<string, object> UserData(Call call, bool newUser)
	{
		Session session = call.session;
		User user = session.user;
		if (user == null)
		{
			user = new User();
			user.language = session.language;
			user.gameRequests = 4;
			user.friendRequests = 3;
			user.discoverGames = 2;
			user.tokens = ServerStore.MaxTokens;
			user.refillFrom = ServerStore.Now();
		}
		Dictionary<string, object> data = TokenInfo(user);
		data["userID"] = user.id;
		data["displayName"] = ServerStore.DisplayName(user);
		data["isRestricted"] = user.restricted ? 1L : 0L;
		data["rank"] = user.rank;
		data["gamesWon"] = user.gamesWon;
		data["hasUserName"] = user.hasName ? 1L : 0L;
		data["hasUserPass"] = user.password.Length > 0 ? 1L : 0L;
		data["hasFacebook"] = user.facebookId;
		data["hasGoogle"] = user.googleId;
		data["hasApple"] = user.appleId;
		data["language"] = user.language;
		data["nameSource"] = (long)user.nameSource;
		List<NewsPost> unread = call.store.News().FindAll(p => !user.newsRead.Contains(p.title));
		data["newsUnread"] = (long)unread.Count;
		data["hasCriticalNews"] = unread.Exists(p => p.critical) ? 1L : 0L;
		data["avatarSource"] = (long)user.avatarSource;
		data["avatar"] = (long)user.avatar;
		data["image"] = string.Empty;
		data["pollInterval"] = (long)ServerStore.PollInterval;
		data["userSettingsPushNotifications"] = (long)user.pushNotifications;
		data["userSettingsLocalSearch"] = (long)user.discoverGames;
		data["userSettingsGameRequests"] = (long)user.gameRequests;
		data["userSettingsFriendRequests"] = (long)user.friendRequests;
		data["ip"] = session.ip;
		data["rankLevels"] = ServerStore.rankLevels.Cast<object>().ToList();
		data["automatch"] = 1L;
		data["canPlayStrangers"] = ServerStore.CanPlayStrangers(user) ? 1L : 0L;
		data["purchases"] = user.purchases.Keys.Cast<object>().ToList();
		data["newUser"] = newUser ? 1L : 0L;
		// No maintenance is planned: it would start at 0, before the server's time.
		data["maintenanceStarts"] = 0L;
		data["time"] = ServerStore.Now();
		return data;
	}

	public static Dictionary<string, object> TokenInfo(User user)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["tokensPerSingle"] = (long)ServerStore.CostCreate;
		data["tokensPerPassPlay"] = (long)ServerStore.CostCreate;
		data["tokensPerFriendsStart"] = (long)ServerStore.CostCreate;
		data["tokensPerFriendsOther"] = (long)ServerStore.CostJoin;
		data["tokensPerStrangersStart"] = (long)ServerStore.CostCreate;
		data["tokensPerStrangersOther"] = (long)ServerStore.CostJoin;
		data["tokenUseStatus"] = ServerStore.IsPremium(user) ? 2L : 1L;
		data["maxTokens"] = (long)ServerStore.MaxTokens;
		data["tokenGenerationPeriod"] = (long)ServerStore.TokenGenerationPeriod;
		data["tokensPerPeriod"] = (long)ServerStore.TokensPerPeriod;
		long timeToNextToken = ServerStore.TimeToNextToken(user);
		data["tokens"] = (long)user.tokens;
		data["timeToNextToken"] = timeToNextToken;
		return data;
	}

	static Dictionary<string, object> Init(Call call)
	{
		string language = call.Text("l", string.Empty);
		if (ServerStore.languages.Contains(language))
		{
			call.session.language = language;
			if (call.user != null)
			{
				call.user.language = language;
			}
		}
		call.session.pushToken = call.Text("p", string.Empty);
		call.session.version = call.Text("v", string.Empty);
		if (call.user != null && call.session.pushToken.Length > 0)
		{
			call.user.pushToken = call.session.pushToken;
		}
		return UserData(call, false);
	}

	static Dictionary<string, object> Login(Call call)
	{
		string name = call.Text("name");
		string password = call.Text("password");
		if (call.user != null)
		{
			throw new CallError(21, "Already logged in");
		}
		User user = call.store.FindByName(name);
		if (user == null)
		{
			throw new CallError(111, "Login incorrect");
		}
		if (user.password.Length == 0)
		{
			throw new CallError(113, "Login incorrect");
		}
		if (user.password != password)
		{
			throw new CallError(112, "Login incorrect");
		}
		call.session.user = user;
		return UserData(call, false);
	}

	static Dictionary<string, object> Logout(Call call)
	{
		call.session.user = null;
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> NewUser(Call call)
	{
		if (call.user != null)
		{
			throw new CallError(21, "Already logged in");
		}
		string name = ProfileCalls.ChosenName(call);
		long age = call.Long("age");
		string password = call.Text("password", string.Empty);
		User user = call.store.NewUser(age < 13);
		user.hasName = true;
		user.riskName = name;
		user.password = password;
		user.nameSource = password.Length > 0 ? Risk : RiskNoPassword;
		user.language = call.session.language;
		user.pushToken = call.session.pushToken;
		call.session.user = user;
		call.store.ReleaseNames(call.session);
		return UserData(call, true);
	}

	static Dictionary<string, object> RedeemCode(Call call)
	{
		call.Text("code");
		throw new CallError(404, "Code not valid");
	}

	static Dictionary<string, object> SetLanguage(Call call)
	{
		string language = call.Text("language");
		if (!ServerStore.languages.Contains(language))
		{
			throw new CallError(20, "Language not known");
		}
		call.session.language = language;
		if (call.user != null)
		{
			call.user.language = language;
		}
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> SetPushToken(Call call)
	{
		call.session.pushToken = call.Text("pushToken");
		if (call.user != null)
		{
			call.user.pushToken = call.session.pushToken;
		}
		return GameServerStandIn.Status();
	}

	/// <summary>
	/// Records the products the client reports bought, product id to receipt. Only products the
	/// server sells count, with a receipt; promotional receipts do not, as this server runs no
	/// promotions.
	/// </summary>
	static Dictionary<string, object> SetPurchases(Call call)
	{
		User user = call.RequireUser();
		Dictionary<string, object> purchases = call.Has("purchases") ? call.args["purchases"] as Dictionary<string, object> : null;
		if (purchases == null)
		{
			throw new CallError(20, "Parameter 'purchases' missing");
		}
		foreach (KeyValuePair<string, object> purchase in purchases)
		{
			string receipt = purchase.Value == null ? string.Empty : purchase.Value.ToString();
			if (ServerStore.products.Contains(purchase.Key) && receipt.Length > 0 && !receipt.StartsWith("promo_", StringComparison.Ordinal))
			{
				user.purchases[purchase.Key] = receipt;
			}
		}
		return UserData(call, false);
	}

	/// <summary>
	/// Gives back the tokens charged for the user's last game when it never ended and the user
	/// never left it (the app stopped during the game).
	/// </summary>
	static Dictionary<string, object> RefundToken(Call call)
	{
		User user = call.RequireUser();
		Game game;
		if (!call.store.games.TryGetValue(user.lastChargedGame, out game) || game.completed || !game.charged.ContainsKey(user.id) || game.Member(user) == null)
		{
			throw new CallError(929, "Nothing to refund");
		}
		ServerStore.Refill(user);
		user.tokens = Math.Min(ServerStore.MaxTokens, user.tokens + game.charged[user.id]);
		game.charged.Remove(user.id);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["timeToNextToken"] = ServerStore.TimeToNextToken(user);
		data["tokens"] = (long)user.tokens;
		return data;
	}

	static Dictionary<string, object> SpendToken(Call call)
	{
		User user = call.RequireUser();
		long tokens = call.Long("tokens");
		if (tokens < 0)
		{
			throw new CallError(401, "Tokens are not given back");
		}
		if (!ServerStore.IsPremium(user))
		{
			ServerStore.Spend(user, (int)Math.Min(tokens, int.MaxValue));
		}
		return TokenInfo(user);
	}

	static Dictionary<string, object> UpdateTimes(Call call)
	{
		User user = call.RequireUser();
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["newNotifications"] = user.notificationsChanged;
		data["friendsChanged"] = user.friendsChanged;
		data["friendRequestsChanged"] = user.requestsChanged;
		data["invitesChanged"] = user.invitesChanged;
		data["pollInterval"] = (long)ServerStore.PollInterval;
		return data;
	}

	static Dictionary<string, object> GetNotifications(Call call)
	{
		User user = call.RequireUser();
		List<object> results = new List<object>();
		foreach (string text in user.notifications)
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["data"] = text;
			results.Add(entry);
		}
		user.notifications.Clear();
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = results;
		return data;
	}

	/// <summary>
	/// The sign-in stand-ins hand out tokens "token-", the account id, ":" and the account's name;
	/// the server reads the account from its token as it would ask the network. Any other token is
	/// refused.
	/// </summary>
	static string TokenOwner(string token, int refusal)
	{
		int colon = token.IndexOf(':');
		string id = token.StartsWith("token-", StringComparison.Ordinal) ? token.Substring("token-".Length, (colon < 0 ? token.Length : colon) - "token-".Length) : string.Empty;
		if (id.Length == 0)
		{
			throw new CallError(refusal, "Sign-in not valid");
		}
		return id;
	}

	static string TokenName(string token)
	{
		int colon = token.IndexOf(':');
		return colon < 0 ? string.Empty : token.Substring(colon + 1);
	}

	static string PlayerId(Call call)
	{
		string playerId = call.Text("playerId");
		if (playerId.Length == 0)
		{
			throw new CallError(925, "Sign-in not valid");
		}
		return playerId;
	}

	/// <summary>
	/// "YES" when the social account belongs to a user other than the one signed in.
	/// </summary>
	static Dictionary<string, object> SocialExists(Call call, int network, string socialId)
	{
		User owner = call.store.FindBySocial(network, socialId);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = owner != null && owner != call.user ? "YES" : "NO";
		return data;
	}

	/// <summary>
	/// Signs in the user the social account belongs to; an account nobody has is linked to the
	/// signed-in user, or makes a new user for a guest. With updateOnly it only links. The name is
	/// the account's name on the network (the alias for Game Center).
	/// </summary>
	static Dictionary<string, object> SocialLogin(Call call, int network, string socialId, string alias)
	{
		bool updateOnly = call.Long("updateOnly", 0) == 1;
		User owner = call.store.FindBySocial(network, socialId);
		if (owner != null)
		{
			if (owner != call.user && updateOnly)
			{
				throw new CallError(141, "Account already linked to another user");
			}
			call.session.user = owner;
			SetSocialName(owner, network, alias);
			return UserData(call, false);
		}
		if (updateOnly && call.user == null)
		{
			throw new CallError(401, "Not logged in");
		}
		bool isNew = call.user == null;
		User user = isNew ? call.store.NewUser(false) : call.user;
		switch (network)
		{
			case Facebook: user.facebookId = socialId; break;
			case GooglePlay: user.googleId = socialId; break;
			case GameCenter: user.appleId = socialId; break;
		}
		SetSocialName(user, network, alias);
		if (user.nameSource == 0)
		{
			user.nameSource = network;
		}
		if (isNew)
		{
			user.language = call.session.language;
			user.pushToken = call.session.pushToken;
			call.session.user = user;
		}
		return UserData(call, isNew);
	}

	static Dictionary<string, object> SocialLogout(Call call, int network)
	{
		User user = call.RequireUser();
		switch (network)
		{
			case Facebook: user.facebookId = string.Empty; break;
			case GooglePlay: user.googleId = string.Empty; break;
			case GameCenter: user.appleId = string.Empty; break;
		}
		SetSocialName(user, network, string.Empty);
		if (user.nameSource == network)
		{
			user.nameSource = !user.hasName ? 0 : user.password.Length > 0 ? Risk : RiskNoPassword;
		}
		if (user.avatarSource == network)
		{
			user.avatarSource = 0;
		}
		return UserData(call, false);
	}

	static void SetSocialName(User user, int network, string name)
	{
		switch (network)
		{
			case Facebook: user.facebookName = name; break;
			case GooglePlay: user.googleName = name; break;
			case GameCenter: user.appleAlias = name; break;
		}
	}

	/// <summary>
	/// Every news post, and from now on the user has read them.
	/// </summary>
	static Dictionary<string, object> NewsList(Call call)
	{
		User user = call.RequireUser();
		List<object> results = new List<object>();
		foreach (NewsPost post in call.store.News())
		{
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["title"] = post.title;
			entry["text"] = post.text;
			results.Add(entry);
			user.newsRead.Add(post.title);
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = results;
		return data;
	}

	static Dictionary<string, object> CastExclusions(Call call)
	{
		List<object> exclusions = new List<object>();
		string setting = call.store.Setting("GAME_SERVER_CAST_EXCLUSIONS");
		if (!string.IsNullOrEmpty(setting))
		{
			foreach (string model in setting.Split(','))
			{
				if (model.Trim().Length > 0)
				{
					exclusions.Add(model.Trim());
				}
			}
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["exclusions"] = exclusions;
		return data;
	}

	static Dictionary<string, object> CastReport(Call call)
	{
		call.store.castReports.Add(call.Text("deviceInfo"));
		return GameServerStandIn.Status();
	}
}
