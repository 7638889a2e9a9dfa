// Stand-in for the game's REST server: games and stats. A game is made under the key the client
// sends (gameCreate), joined (gameJoin), started with its players (gameStart, which charges the
// players' tokens: the creator the cost to create, the others the cost to join), updated by the
// player in control (gameUpdate) and, when completed, counted in each signed-up player's stats
// and, for online games, rank. Stats and the leaderboard are read from those records.
using System;
using System.Collections.Generic;
using System.Linq;

public static class GameCalls
{
	// The per-player values that gameStart and gameUpdate send as <name>_<player number>.
	static readonly string[] playerValues = new string[] {
		"playerType", "playerAvatar", "playerOnline", "playerAutomated", "rolled_1", "rolled_2", "rolled_3", "rolled_4", "rolled_5", "rolled_6",
		"timePlayed", "totalMoves", "automatedMoves", "offlineMoves", "troopsLost", "troopsDefeated", "position" };

	public static void Register(Dictionary<string, CallHandler> handlers)
	{
		handlers["gameCreate"] = Create;
		handlers["gameJoin"] = Join;
		handlers["gameStart"] = Start;
		handlers["gameUpdate"] = Update;
		handlers["gameLeave"] = Leave;
		handlers["gameTakeControl"] = TakeControl;
		handlers["gameRemoveUser"] = RemoveUser;
		handlers["statsUser"] = StatsUser;
		handlers["statsUserPosn"] = StatsUserPosn;
		handlers["statsLeaderboard"] = Leaderboard;
	}

	static Game FindGame(Call call)
	{
		Game game;
		if (!call.store.games.TryGetValue(call.Text("key"), out game) || game.deleted)
		{
			throw new CallError(944, "Game not found");
		}
		return game;
	}

	static void CheckTokens(User user, int cost)
	{
		if (ServerStore.IsPremium(user))
		{
			return;
		}
		ServerStore.Refill(user);
		if (user.tokens < cost)
		{
			throw new CallError(619, "Not enough tokens");
		}
	}

	static void AddMember(Call call, Game game)
	{
		GameMember member = new GameMember();
		member.user = call.user;
		member.sessionId = call.session.id;
		member.deviceId = call.session.deviceId;
		game.members.Add(member);
	}

	/// <summary>
	/// A new game under the key, or the creator's game under that key made anew (a replay).
	/// </summary>
	static Dictionary<string, object> Create(Call call)
	{
		User user = call.RequireUser();
		string key = call.Text("key");
		int type = (int)call.Long("type");
		if (key.Length == 0 || type < ServerStore.TypeSingle || type > ServerStore.TypeStrangers)
		{
			throw new CallError(20, "Request invalid");
		}
		Game game;
		if (call.store.games.TryGetValue(key, out game) && !game.deleted && game.creator != user)
		{
			throw new CallError(667, "Game key taken");
		}
		if (type == ServerStore.TypeStrangers && !ServerStore.CanPlayStrangers(user))
		{
			throw new CallError(401, "Play with strangers not unlocked");
		}
		game = new Game();
		game.key = key;
		game.type = type;
		Game elsewhere = call.store.OnlineGameElsewhere(user, call.session);
		if (game.isOnline && elsewhere != null && elsewhere.key != key)
		{
			throw new CallError(698, "Already in an online game on another device");
		}
		CheckTokens(user, ServerStore.CostCreate);
		game.shareKey = call.store.NewShareKey();
		game.ip = call.session.ip;
		game.map = (int)call.Long("map", 0);
		game.mode = (int)call.Long("mode", 0);
		game.cardLevel = (int)call.Long("cardLevel", 0);
		game.aiLevel = (int)call.Long("AILevel", 0);
		game.timer = (int)call.Long("timer", 0);
		game.creator = user;
		game.controller = user;
		AddMember(call, game);
		call.store.games[key] = game;
		Dictionary<string, object> data = GameServerStandIn.Status();
		data["shareKey"] = game.shareKey;
		data["Ip"] = game.ip;
		return data;
	}

	static Dictionary<string, object> Join(Call call)
	{
		User user = call.RequireUser();
		Game game;
		if (!call.store.games.TryGetValue(call.Text("key"), out game) || game.deleted || game.completed)
		{
			throw new CallError(668, "Game no longer exists");
		}
		if (game.cancelled)
		{
			throw new CallError(665, "Game cancelled by its host");
		}
		GameMember member = game.Member(user);
		if (member != null)
		{
			member.sessionId = call.session.id;
			member.deviceId = call.session.deviceId;
			return GameServerStandIn.Status();
		}
		if (game.started || game.members.Count(m => !m.left) >= ServerStore.MaxPlayers)
		{
			throw new CallError(667, "Game full");
		}
		if (game.type == ServerStore.TypeStrangers && !ServerStore.CanPlayStrangers(user))
		{
			throw new CallError(401, "Play with strangers not unlocked");
		}
		if (call.store.OnlineGameElsewhere(user, call.session) != null)
		{
			throw new CallError(670, "Already in an online game on another device");
		}
		CheckTokens(user, ServerStore.CostJoin);
		AddMember(call, game);
		if (user.invites.Remove(game.key))
		{
			user.invitesChanged = call.store.Stamp();
		}
		return GameServerStandIn.Status();
	}

	/// <summary>
	/// Reads the players: a signed-up player by id and session (kept as that user only when the
	/// session is theirs), any other by name; and the values sent for each.
	/// </summary>
	static void ReadPlayers(Call call, Game game)
	{
		for (int n = 1; call.Has("playerType_" + n); n++)
		{
			if (game.players.Count < n)
			{
				game.players.Add(new GamePlayer());
			}
			GamePlayer player = game.players[n - 1];
			if (call.Has("playerID_" + n))
			{
				Session session;
				call.store.sessions.TryGetValue(call.Text("playerSession_" + n, string.Empty), out session);
				player.user = session != null && session.user != null && session.user.id == call.Long("playerID_" + n) ? session.user : null;
				player.name = player.user != null ? ServerStore.DisplayName(player.user) : string.Empty;
			}
			else
			{
				player.user = null;
				player.name = call.Text("playerName_" + n, string.Empty);
			}
			foreach (string value in playerValues)
			{
				if (call.Has(value + "_" + n))
				{
					player.values[value] = call.Long(value + "_" + n);
				}
			}
		}
	}

	static void Charge(Game game, User user, int cost)
	{
		if (game.charged.ContainsKey(user.id) || ServerStore.IsPremium(user))
		{
			return;
		}
		ServerStore.Spend(user, cost);
		game.charged[user.id] = cost;
		user.lastChargedGame = game.key;
	}

	static Dictionary<string, object> Start(Call call)
	{
		User user = call.RequireUser();
		Game game = FindGame(call);
		if (game.controller != user)
		{
			throw new CallError(791, "Not in control of this game");
		}
		if (game.completed)
		{
			return GameServerStandIn.Status();
		}
		ReadPlayers(call, game);
		game.started = true;
		Charge(game, user, user == game.creator ? ServerStore.CostCreate : ServerStore.CostJoin);
		foreach (GamePlayer player in game.players)
		{
			if (player.user != null)
			{
				Charge(game, player.user, player.user == game.creator ? ServerStore.CostCreate : ServerStore.CostJoin);
			}
		}
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> Update(Call call)
	{
		User user = call.RequireUser();
		Game game = FindGame(call);
		if (game.controller != user)
		{
			throw new CallError(791, "Not in control of this game");
		}
		if (game.completed)
		{
			return GameServerStandIn.Status();
		}
		ReadPlayers(call, game);
		if (call.Long("completed", 0) == 1)
		{
			Complete(game);
		}
		return GameServerStandIn.Status();
	}

	static long Value(GamePlayer player, string name)
	{
		long value;
		return player.values.TryGetValue(name, out value) ? value : 0;
	}

	/// <summary>
	/// Counts a completed game for each signed-up player: position 1 wins. In an online game each
	/// gains 10 rank points for every player placed below them.
	/// </summary>
	static void Complete(Game game)
	{
		game.completed = true;
		int count = game.players.Count;
		foreach (GamePlayer player in game.players)
		{
			User user = player.user;
			if (user == null)
			{
				continue;
			}
			TypeStats stats = user.stats[game.type - 1];
			long position = Value(player, "position");
			long time = Value(player, "timePlayed");
			long moves = Value(player, "totalMoves");
			stats.gamesCompleted++;
			stats.timePlayed += time;
			stats.troopsDefeated += Value(player, "troopsDefeated");
			stats.troopsLost += Value(player, "troopsLost");
			for (int face = 0; face < 6; face++)
			{
				stats.rolled[face] += Value(player, "rolled_" + (face + 1));
			}
			if (position == 1)
			{
				stats.gamesWon++;
				user.gamesWon++;
				user.winStreak++;
				user.lossStreak = 0;
				stats.fastestWinTime = stats.fastestWinTime == 0 ? time : Math.Min(stats.fastestWinTime, time);
				stats.slowestWinTime = Math.Max(stats.slowestWinTime, time);
				stats.fastestWinMoves = stats.fastestWinMoves == 0 ? moves : Math.Min(stats.fastestWinMoves, moves);
				stats.slowestWinMoves = Math.Max(stats.slowestWinMoves, moves);
			}
			else
			{
				user.lossStreak++;
				user.winStreak = 0;
			}
			if (game.isOnline && position >= 1 && position <= count)
			{
				user.rank += 10 * (count - position);
			}
		}
	}

	static Dictionary<string, object> Leave(Call call)
	{
		User user = call.RequireUser();
		Game game = FindGame(call);
		GameMember member = game.Member(user);
		if (member != null)
		{
			member.left = true;
		}
		if (user == game.creator && !game.started)
		{
			game.cancelled = true;
		}
		if (game.members.All(m => m.left))
		{
			game.deleted = true;
		}
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> TakeControl(Call call)
	{
		User user = call.RequireUser();
		Game game = FindGame(call);
		if (game.Member(user) == null)
		{
			throw new CallError(401, "Not in this game");
		}
		game.controller = user;
		return GameServerStandIn.Status();
	}

	/// <summary>
	/// The player in control removes a player from the open game, by user id or by device id.
	/// </summary>
	static Dictionary<string, object> RemoveUser(Call call)
	{
		User user = call.RequireUser();
		Game game = call.store.CurrentGame(user);
		if (game == null)
		{
			throw new CallError(944, "Game not found");
		}
		if (game.controller != user)
		{
			throw new CallError(791, "Not in control of this game");
		}
		string removed = call.Text("user");
		foreach (GameMember member in game.members)
		{
			if (member.user != user && (member.user.id.ToString() == removed || member.deviceId == removed))
			{
				member.left = true;
			}
		}
		return GameServerStandIn.Status();
	}

	static long Position(Call call, User user)
	{
		return user.restricted ? 0 : call.store.Leaderboard().IndexOf(user) + 1;
	}

	static Dictionary<string, object> StatsUser(Call call)
	{
		call.RequireUser();
		User user;
		if (!call.store.users.TryGetValue(call.Long("userId"), out user))
		{
			throw new CallError(320, "User not found");
		}
		Dictionary<string, object> gametypes = new Dictionary<string, object>();
		long completed = 0;
		for (int type = 0; type < 4; type++)
		{
			TypeStats stats = user.stats[type];
			Dictionary<string, object> entry = new Dictionary<string, object>();
			entry["category"] = ServerStore.categories[type];
			entry["gamesWon"] = stats.gamesWon;
			entry["gamesCompleted"] = stats.gamesCompleted;
			entry["timePlayed"] = stats.timePlayed;
			entry["troopsDefeated"] = stats.troopsDefeated;
			entry["troopsLost"] = stats.troopsLost;
			entry["fastestWinTime"] = stats.fastestWinTime;
			entry["slowestWinTime"] = stats.slowestWinTime;
			entry["fastestWinMoves"] = stats.fastestWinMoves;
			entry["slowestWinMoves"] = stats.slowestWinMoves;
			for (int face = 0; face < 6; face++)
			{
				entry["rolled_" + (face + 1)] = stats.rolled[face];
			}
			gametypes[(type + 1).ToString()] = entry;
			completed += stats.gamesCompleted;
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["rank"] = user.rank;
		data["gamesWon"] = user.gamesWon;
		data["gamesCompleted"] = completed;
		data["winStreak"] = user.winStreak;
		data["lossStreak"] = user.lossStreak;
		long position = Position(call, user);
		if (position > 0)
		{
			data["posn"] = position;
		}
		data["gametypes"] = gametypes;
		return data;
	}

	static Dictionary<string, object> StatsUserPosn(Call call)
	{
		call.RequireUser();
		User user;
		call.store.users.TryGetValue(call.Long("userId"), out user);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["posn"] = user == null ? 0L : Position(call, user);
		return data;
	}

	/// <summary>
	/// A page (from 1) of the adults by rank; a page past the end has no entries (946).
	/// </summary>
	static Dictionary<string, object> Leaderboard(Call call)
	{
		User user = call.RequireUser();
		if (user.restricted)
		{
			throw new CallError(401, "Leaderboard is for adults");
		}
		long page = call.Long("page");
		long size = call.Long("entriesPerPage");
		if (page < 1 || size < 1 || size > 100)
		{
			throw new CallError(20, "Request invalid");
		}
		List<object> results = call.store.Leaderboard().Skip((int)Math.Min((page - 1) * size, int.MaxValue)).Take((int)size).Select(u => (object)FriendCalls.Entry(u)).ToList();
		if (results.Count == 0)
		{
			throw new CallError(946, "No more entries");
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = results;
		return data;
	}
}
