// Stand-in for the game's REST server: friends and game invites. A friend request becomes a
// friendship when the other user adds back; removing a friend or a request also blocks further
// requests from that user. Friends found through a social network (friendsUpdate) become friends
// at once. Each change stamps the change times and leaves a notification that RiskUser polls.
using System;
using System.Collections.Generic;
using System.Linq;

public static class FriendCalls
{
	public static void Register(Dictionary<string, CallHandler> handlers)
	{
		handlers["friendsList"] = delegate(Call call) { return Entries(call, call.RequireUser().friends); };
		handlers["friendsRequests"] = delegate(Call call) { return Entries(call, call.RequireUser().requestsIn); };
		handlers["friendsAdd"] = Add;
		handlers["friendsRemove"] = Remove;
		handlers["friendsUpdate"] = Update;
		handlers["gameInvite"] = Invite;
		handlers["gameInviteDecline"] = InviteDecline;
		handlers["gameGetInvites"] = GetInvites;
	}

	/// <summary>
	/// A user as friend lists and the leaderboard show one. Restricted users show games won in
	/// place of a rank, as they see it themselves.
	/// </summary>
	public static Dictionary<string, object> Entry(User user)
	{
		Dictionary<string, object> entry = new Dictionary<string, object>();
		entry["userID"] = user.id;
		entry["displayName"] = ServerStore.DisplayName(user);
		entry["rank"] = user.restricted ? user.gamesWon : user.rank;
		entry["online"] = ServerStore.IsOnline(user) ? 1L : 0L;
		entry["avatar"] = (long)user.avatar;
		entry["image"] = string.Empty;
		return entry;
	}

	static Dictionary<string, object> Entries(Call call, IEnumerable<long> ids)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = ids.Select(id => (object)Entry(call.store.users[id])).ToList();
		return data;
	}

	/// <summary>
	/// The user a call names by id, or by name when the id is 0.
	/// </summary>
	static User Target(Call call, string idKey, string nameKey)
	{
		long id = call.Long(idKey, 0);
		User target = null;
		if (id != 0)
		{
			call.store.users.TryGetValue(id, out target);
		}
		else
		{
			target = call.store.FindByName(call.Text(nameKey, string.Empty));
		}
		if (target == null)
		{
			throw new CallError(320, "User not found");
		}
		return target;
	}

	static bool SimilarRank(User a, User b)
	{
		return Math.Abs(ServerStore.LevelOf(a.rank) - ServerStore.LevelOf(b.rank)) <= 1;
	}

	// Friend requests: 1 from all, 2 from similar rank, 3 from nobody.
	static bool TakesFriendRequest(User to, User from)
	{
		return !to.blocked.Contains(from.id) && (to.friendRequests == 1 || (to.friendRequests == 2 && SimilarRank(to, from)));
	}

	// Game requests: 1 from all, 2 from friends and similar rank, 3 from friends, 4 from nobody.
	static bool TakesGameRequest(User to, User from)
	{
		bool friend = to.friends.Contains(from.id);
		return !to.blocked.Contains(from.id) && (to.gameRequests == 1 || (to.gameRequests == 2 && (friend || SimilarRank(to, from))) || (to.gameRequests == 3 && friend));
	}

	static void MakeFriends(ServerStore store, User a, User b)
	{
		a.friends.Add(b.id);
		b.friends.Add(a.id);
		a.requestsIn.Remove(b.id);
		b.requestsIn.Remove(a.id);
		a.blocked.Remove(b.id);
		b.blocked.Remove(a.id);
		a.friendsChanged = b.friendsChanged = store.Stamp();
		a.requestsChanged = b.requestsChanged = a.friendsChanged;
	}

	static Dictionary<string, object> AddResult(string status, bool inFriendsList)
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["status"] = status;
		data["inFriendsList"] = inFriendsList ? 1L : 0L;
		return data;
	}

	/// <summary>
	/// "friends" when they already are, "confirmed" when this accepts their request, "added" when
	/// a request is sent (or would be: a user who takes no requests from the sender is not told).
	/// </summary>
	static Dictionary<string, object> Add(Call call)
	{
		User me = call.RequireUser();
		User target = Target(call, "friendId", "friendName");
		if (target == me)
		{
			throw new CallError(321, "That is you");
		}
		if (me.friends.Contains(target.id))
		{
			return AddResult("friends", true);
		}
		if (me.requestsIn.Contains(target.id))
		{
			MakeFriends(call.store, me, target);
			call.store.Notify(target, "friendAccept", me, null);
			return AddResult("confirmed", true);
		}
		me.blocked.Remove(target.id);
		if (target.requestsIn.Contains(me.id))
		{
			return AddResult("added", false);
		}
		if (call.store.users.Values.Count(u => u.requestsIn.Contains(me.id)) >= ServerStore.MaxPendingRequests)
		{
			throw new CallError(316, "Too many friend requests");
		}
		if (TakesFriendRequest(target, me))
		{
			target.requestsIn.Add(me.id);
			target.requestsChanged = call.store.Stamp();
			call.store.Notify(target, "friend", me, null);
		}
		return AddResult("added", false);
	}

	static Dictionary<string, object> Remove(Call call)
	{
		User me = call.RequireUser();
		User target = Target(call, "friendId", "friendName");
		me.friends.Remove(target.id);
		target.friends.Remove(me.id);
		me.requestsIn.Remove(target.id);
		target.requestsIn.Remove(me.id);
		me.blocked.Add(target.id);
		me.friendsChanged = target.friendsChanged = call.store.Stamp();
		me.requestsChanged = target.requestsChanged = me.friendsChanged;
		return GameServerStandIn.Status();
	}

	/// <summary>
	/// Friends from a social network, in batches of ids; the last batch makes the users found
	/// friends and tells how many were added.
	/// </summary>
	static Dictionary<string, object> Update(Call call)
	{
		User me = call.RequireUser();
		int network = (int)call.Long("network");
		if (network != SessionCalls.Facebook && network != SessionCalls.GooglePlay && network != SessionCalls.GameCenter)
		{
			throw new CallError(20, "Network not known");
		}
		if (ServerStore.SocialId(me, network).Length == 0)
		{
			throw new CallError(network == SessionCalls.Facebook ? 947 : network == SessionCalls.GooglePlay ? 948 : 949, "Not connected to that network");
		}
		Session session = call.session;
		long batch = call.Long("batchId");
		if (batch == 0 || batch != session.friendsBatch)
		{
			session.friendsBatch = call.store.Stamp();
			session.batchFound.Clear();
		}
		foreach (string id in call.Text("ids").Split(','))
		{
			User found = call.store.FindBySocial(network, id.Trim());
			if (found != null && found != me)
			{
				session.batchFound.Add(found.id);
			}
		}
		long added = 0;
		if (call.Long("isLast") == 1)
		{
			if (session.batchFound.Count == 0)
			{
				throw new CallError(941, "No friends found");
			}
			foreach (long id in session.batchFound)
			{
				User found = call.store.users[id];
				if (!me.friends.Contains(id) && !me.blocked.Contains(id) && !found.blocked.Contains(me.id))
				{
					MakeFriends(call.store, me, found);
					added++;
				}
			}
			session.batchFound.Clear();
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["batch"] = session.friendsBatch;
		data["added"] = added;
		return data;
	}

	/// <summary>
	/// Invites a user to the open game the caller is in. A user who takes no game requests from
	/// the caller is not told (653); one already invited (652) or in the game (654) needs nothing.
	/// </summary>
	static Dictionary<string, object> Invite(Call call)
	{
		User me = call.RequireUser();
		User target = Target(call, "userId", "userName");
		if (target == me)
		{
			throw new CallError(645, "That is you");
		}
		Game game = call.store.CurrentGame(me);
		if (game == null)
		{
			throw new CallError(644, "No open game to invite to");
		}
		if (target.invites.Contains(game.key))
		{
			throw new CallError(652, "Already invited");
		}
		if (game.Member(target) != null)
		{
			throw new CallError(654, "Already in the game");
		}
		if (!TakesGameRequest(target, me))
		{
			throw new CallError(653, "Invite not delivered");
		}
		target.invites.Add(game.key);
		target.invitesChanged = call.store.Stamp();
		call.store.Notify(target, "invite", me, game.key);
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> InviteDecline(Call call)
	{
		User me = call.RequireUser();
		if (me.invites.Remove(call.Text("key")))
		{
			me.invitesChanged = call.store.Stamp();
		}
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> GetInvites(Call call)
	{
		User me = call.RequireUser();
		Game game;
		me.invites.RemoveAll(key => !call.store.games.TryGetValue(key, out game) || !game.isOpen);
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = me.invites.Select(key => (object)new Dictionary<string, object> { { "Key", key } }).ToList();
		return data;
	}
}
