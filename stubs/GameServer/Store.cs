// Stand-in for the game's REST server: the in-memory store. Sessions, accounts, names, friends,
// invites, notifications, games, stats, tokens and the news posts each user has read, all kept
// while the program runs. Everything in it comes from what clients sent; the fixed data is the
// server's own (name words, rank levels, token rules and the product ids it knows), and the news
// posts come from its settings (GAME_SERVER_NEWS).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

public class Session
{
	public string id;
	public string deviceId;
	public User user;
	public string language = "en";
	public string pushToken = string.Empty;
	public string version = string.Empty;
	public string ip = string.Empty;
	public int namePages;
	public long friendsBatch;
	public HashSet<long> batchFound = new HashSet<long>();
}

public class TypeStats
{
	public long gamesWon;
	public long gamesCompleted;
	public long timePlayed;
	public long troopsDefeated;
	public long troopsLost;
	public long fastestWinTime;
	public long slowestWinTime;
	public long fastestWinMoves;
	public long slowestWinMoves;
	public long[] rolled = new long[6];
}

public class User
{
	public long id;
	public bool hasName;
	public string riskName = string.Empty;
	public string password = string.Empty;
	public bool restricted;
	public long rank;
	public long gamesWon;
	public long winStreak;
	public long lossStreak;
	public int avatar = 1;
	public int avatarSource;
	public int nameSource;
	public string facebookId = string.Empty;
	public string googleId = string.Empty;
	public string appleId = string.Empty;
	public string appleAlias = string.Empty;
	public string facebookName = string.Empty;
	public string googleName = string.Empty;
	public string language = "en";
	public string pushToken = string.Empty;
	public int pushNotifications = 2;
	public int gameRequests;
	public int friendRequests;
	public int discoverGames;
	public Dictionary<string, string> purchases = new Dictionary<string, string>();
	public int tokens;
	public long refillFrom;
	public string lastChargedGame = string.Empty;
	public TypeStats[] stats = new TypeStats[] { new TypeStats(), new TypeStats(), new TypeStats(), new TypeStats() };
	public HashSet<long> friends = new HashSet<long>();
	public HashSet<long> requestsIn = new HashSet<long>();
	public HashSet<long> blocked = new HashSet<long>();
	public List<string> invites = new List<string>();
	public List<string> notifications = new List<string>();
	public HashSet<string> newsRead = new HashSet<string>();
	public long friendsChanged;
	public long requestsChanged;
	public long invitesChanged;
	public long notificationsChanged;
	public long lastSeen;
}

public class NewsPost
{
	public string title;
	public string text;
	public bool critical;
}

public class GameMember
{
	public User user;
	public string sessionId;
	public string deviceId;
	public bool left;
}

public class GamePlayer
{
	public User user;
	public string name = string.Empty;
	public Dictionary<string, long> values = new Dictionary<string, long>();
}

public class Game
{
	public string key;
	public string shareKey;
	public string ip;
	public int map;
	public int type;
	public int mode;
	public int cardLevel;
	public int aiLevel;
	public int timer;
	public User creator;
	public User controller;
	public List<GameMember> members = new List<GameMember>();
	public List<GamePlayer> players = new List<GamePlayer>();
	public Dictionary<long, int> charged = new Dictionary<long, int>();
	public bool started;
	public bool completed;
	public bool cancelled;
	public bool deleted;

	public bool isOnline { get { return type == ServerStore.TypeFriends || type == ServerStore.TypeStrangers; } }

	public bool isOpen { get { return !started && !completed && !cancelled && !deleted; } }

	public GameMember Member(User user)
	{
		return members.Find(m => m.user == user && !m.left);
	}
}

public class ServerStore
{
	/// <summary>
	/// The server's settings: the environment variables of its process, unless the program that
	/// hosts it set one here.
	/// </summary>
	public readonly Dictionary<string, string> settings = new Dictionary<string, string>();

	public string Setting(string name)
	{
		string value;
		return settings.TryGetValue(name, out value) ? value : Environment.GetEnvironmentVariable(name);
	}

	/// <summary>
	/// The news posts of GAME_SERVER_NEWS: posts separated by ";", each "title|text" with an
	/// optional "|critical"; a user's read posts are kept by title. None when unset.
	/// </summary>
	public List<NewsPost> News()
	{
		List<NewsPost> news = new List<NewsPost>();
		string setting = Setting("GAME_SERVER_NEWS");
		if (string.IsNullOrEmpty(setting))
		{
			return news;
		}
		foreach (string entry in setting.Split(';'))
		{
			string[] parts = entry.Split('|');
			if (parts[0].Trim().Length == 0)
			{
				continue;
			}
			NewsPost post = new NewsPost();
			post.title = parts[0].Trim();
			post.text = parts.Length > 1 ? parts[1].Trim() : string.Empty;
			post.critical = parts.Length > 2 && parts[2].Trim() == "critical";
			news.Add(post);
		}
		return news;
	}

	// Game types as the client sends them (its eGameType + 1), and their stats categories.
	public const int TypeSingle = 1;
	public const int TypePassPlay = 2;
	public const int TypeFriends = 3;
	public const int TypeStrangers = 4;
	public static readonly string[] categories = new string[] { "Single Player", "Pass and Play", "Multiplayer (With Friends)", "Multiplayer (With Strangers)" };

	// The token trial: a cap, a refill of tokensPerPeriod every tokenGenerationPeriod seconds,
	// and a cost per game type to create and to join.
	public const int MaxTokens = 5;
	public const int TokenGenerationPeriod = 3600;
	public const int TokensPerPeriod = 1;
	public const int CostCreate = 1;
	public const int CostJoin = 1;

	public const int MaxPlayers = 6;
	public const int PollInterval = 30;
	public const int NamesPerPage = 15;
	public const int MaxNamePages = 100;
	public const int MaxPendingRequests = 50;

	// Rank points at which each rating level starts, highest first, as the client reads them.
	public static readonly long[] rankLevels = new long[] { 3000, 1500, 700, 300, 100, 0 };

	// The products the server knows. A premium offer is premium sold at a lower price.
	public static readonly string[] products = new string[] { "premium", "playStrangers", "packFrance", "packPirate", "packDoom", "premiumOffer20", "premiumOffer35", "premiumOffer50" };

	public static readonly string[] languages = new string[] { "en", "fr", "de", "es", "it" };

	// The words that names are made of: a first word, a second word and a free version number.
	public static readonly string[] firstWords = new string[] {
		"Bold", "Brave", "Calm", "Clever", "Daring", "Eager", "Fierce", "Gallant", "Grand", "Hardy",
		"Iron", "Keen", "Loyal", "Mighty", "Noble", "Proud", "Quick", "Royal", "Silent", "Steady",
		"Swift", "Valiant", "Wise", "Young" };
	public static readonly string[] secondWords = new string[] {
		"Admiral", "Archer", "Captain", "Cavalry", "Colonel", "Commander", "Eagle", "Falcon", "General", "Guard",
		"Hawk", "Knight", "Lancer", "Lion", "Major", "Marshal", "Ranger", "Scout", "Sentinel", "Soldier",
		"Strategist", "Tiger", "Warden", "Wolf" };

	public Dictionary<string, Session> sessions = new Dictionary<string, Session>();
	public Dictionary<long, User> users = new Dictionary<long, User>();
	public Dictionary<string, Game> games = new Dictionary<string, Game>();
	public Dictionary<string, string> nameReservations = new Dictionary<string, string>();
	public List<string> castReports = new List<string>();

	long nextUserId = 1;
	long lastStamp;
	Random random = new Random();

	public static long Now()
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>
	/// A time stamp in milliseconds that grows with every change, for sessionUpdateTimes.
	/// </summary>
	public long Stamp()
	{
		lastStamp = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastStamp + 1);
		return lastStamp;
	}

	public static string RandomText(int length, string chars)
	{
		StringBuilder text = new StringBuilder();
		for (int i = 0; i < length; i++)
		{
			text.Append(chars[RandomNumberGenerator.GetInt32(chars.Length)]);
		}
		return text.ToString();
	}

	public Session NewSession(string deviceId)
	{
		Session session = new Session();
		session.id = RandomText(24, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789");
		session.deviceId = deviceId;
		sessions[session.id] = session;
		return session;
	}

	public User NewUser(bool restricted)
	{
		User user = new User();
		user.id = nextUserId++;
		user.restricted = restricted;
		user.gameRequests = restricted ? 4 : 1;
		user.friendRequests = restricted ? 3 : 1;
		user.discoverGames = restricted ? 2 : 1;
		user.tokens = MaxTokens;
		user.refillFrom = Now();
		users[user.id] = user;
		return user;
	}

	public User FindByName(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		foreach (User user in users.Values)
		{
			if (user.hasName && string.Equals(user.riskName, name, StringComparison.OrdinalIgnoreCase))
			{
				return user;
			}
		}
		return null;
	}

	public User FindBySocial(int network, string socialId)
	{
		if (string.IsNullOrEmpty(socialId))
		{
			return null;
		}
		foreach (User user in users.Values)
		{
			if (SocialId(user, network) == socialId)
			{
				return user;
			}
		}
		return null;
	}

	public static string SocialId(User user, int network)
	{
		switch (network)
		{
			case SessionCalls.Facebook: return user.facebookId;
			case SessionCalls.GooglePlay: return user.googleId;
			case SessionCalls.GameCenter: return user.appleId;
		}
		return string.Empty;
	}

	public static string DisplayName(User user)
	{
		string social = SocialName(user, user.nameSource);
		return social.Length > 0 ? social : user.riskName;
	}

	/// <summary>
	/// The name of the user's account on a social network, as its sign-in gave it.
	/// </summary>
	public static string SocialName(User user, int network)
	{
		switch (network)
		{
			case SessionCalls.Facebook: return user.facebookName;
			case SessionCalls.GooglePlay: return user.googleName;
			case SessionCalls.GameCenter: return user.appleAlias;
		}
		return string.Empty;
	}

	public static string NameOf(int first, int second, int version)
	{
		return firstWords[first] + secondWords[second] + version;
	}

	/// <summary>
	/// True when the name belongs to another user, or is offered to another session.
	/// </summary>
	public bool IsNameTaken(string name, Session asker)
	{
		User owner = FindByName(name);
		if (owner != null && owner != asker.user)
		{
			return true;
		}
		string reservedBy;
		return nameReservations.TryGetValue(name.ToUpperInvariant(), out reservedBy) && reservedBy != asker.id;
	}

	/// <summary>
	/// A page of names: random first and second words, each with the lowest version number that
	/// nobody has or is offered. The names are reserved for the asking session.
	/// </summary>
	public List<object> ReserveNames(Session session)
	{
		List<object> page = new List<object>();
		for (int i = 0; i < NamesPerPage; i++)
		{
			int first = random.Next(firstWords.Length);
			int second = random.Next(secondWords.Length);
			int version = 1;
			while (FindByName(NameOf(first, second, version)) != null || nameReservations.ContainsKey(NameOf(first, second, version).ToUpperInvariant()))
			{
				version++;
			}
			string name = NameOf(first, second, version);
			nameReservations[name.ToUpperInvariant()] = session.id;
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["display"] = name;
			entry["firstID"] = (long)first;
			entry["lastID"] = (long)second;
			entry["versionID"] = (long)version;
			page.Add(entry);
		}
		return page;
	}

	public void ReleaseNames(Session session)
	{
		foreach (string name in nameReservations.Where(r => r.Value == session.id).Select(r => r.Key).ToList())
		{
			nameReservations.Remove(name);
		}
	}

	public static bool IsPremium(User user)
	{
		return user.purchases.Keys.Any(id => id == "premium" || id.StartsWith("premiumOffer", StringComparison.Ordinal));
	}

	public static bool CanPlayStrangers(User user)
	{
		return !user.restricted && (IsPremium(user) || user.purchases.ContainsKey("playStrangers"));
	}

	public static bool IsOnline(User user)
	{
		return Now() - user.lastSeen <= 2 * PollInterval;
	}

	/// <summary>
	/// Adds the tokens of every refill period that has passed.
	/// </summary>
	public static void Refill(User user)
	{
		long now = Now();
		if (user.tokens >= MaxTokens)
		{
			user.refillFrom = now;
			return;
		}
		long periods = (now - user.refillFrom) / TokenGenerationPeriod;
		if (periods > 0)
		{
			user.tokens = (int)Math.Min(MaxTokens, user.tokens + periods * TokensPerPeriod);
			user.refillFrom += periods * TokenGenerationPeriod;
		}
		if (user.tokens >= MaxTokens)
		{
			user.refillFrom = now;
		}
	}

	public static long TimeToNextToken(User user)
	{
		Refill(user);
		return user.tokens >= MaxTokens ? 0 : TokenGenerationPeriod - (Now() - user.refillFrom);
	}

	public static void Spend(User user, int tokens)
	{
		Refill(user);
		if (user.tokens >= MaxTokens)
		{
			user.refillFrom = Now();
		}
		user.tokens = Math.Max(0, user.tokens - tokens);
	}

	public static int LevelOf(long rank)
	{
		for (int i = 0; i < rankLevels.Length; i++)
		{
			if (rank >= rankLevels[i])
			{
				return i;
			}
		}
		return rankLevels.Length - 1;
	}

	/// <summary>
	/// Adults by rank, highest first; equal ranks by who signed up first.
	/// </summary>
	public List<User> Leaderboard()
	{
		return users.Values.Where(u => !u.restricted).OrderByDescending(u => u.rank).ThenBy(u => u.id).ToList();
	}

	/// <summary>
	/// A short code for finding a game, unique among the games that are open.
	/// </summary>
	public string NewShareKey()
	{
		string key;
		do
		{
			key = RandomText(5, "ABCDEFGHJKLMNPQRSTUVWXYZ23456789");
		}
		while (games.Values.Any(g => g.isOpen && g.shareKey == key));
		return key;
	}

	/// <summary>
	/// The open or running online game that the user plays from another device, if any.
	/// </summary>
	public Game OnlineGameElsewhere(User user, Session session)
	{
		foreach (Game game in games.Values)
		{
			if (!game.isOnline || game.completed || game.cancelled || game.deleted)
			{
				continue;
			}
			GameMember member = game.Member(user);
			if (member != null && member.deviceId != session.deviceId)
			{
				return game;
			}
		}
		return null;
	}

	/// <summary>
	/// The newest open game that the user is in, which invites and removals are about.
	/// </summary>
	public Game CurrentGame(User user)
	{
		Game current = null;
		foreach (Game game in games.Values)
		{
			if (game.isOpen && game.Member(user) != null)
			{
				current = game;
			}
		}
		return current;
	}

	public void Notify(User to, string type, User from, string gameKey)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["t"] = type;
		data["u"] = from.id.ToString();
		data["a"] = from.avatar.ToString();
		data["i"] = string.Empty;
		data["dN"] = DisplayName(from);
		if (gameKey != null)
		{
			data["gK"] = gameKey;
		}
		to.notifications.Add(MiniJSON.Json.Serialize(data));
		to.notificationsChanged = Stamp();
	}
}
