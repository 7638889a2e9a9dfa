// Stand-in for the game's REST server: the profile calls. Name pages to choose from (nameReserve),
// the chosen name, password, avatar, the linked accounts and the user's settings.
using System;
using System.Collections.Generic;
using System.Linq;

public static class ProfileCalls
{
	public static void Register(Dictionary<string, CallHandler> handlers)
	{
		handlers["nameReserve"] = NameReserve;
		handlers["profileSetName"] = SetName;
		handlers["profileSetPassword"] = SetPassword;
		handlers["profileSetAvatar"] = SetAvatar;
		handlers["profileSetAvatarConnection"] = SetAvatarConnection;
		handlers["profileGetConnections"] = GetConnections;
		handlers["profileSettings"] = SetSettings;
	}

	/// <summary>
	/// The name made of the first word, second word and version the call sends, when nobody else
	/// has it or has been offered it.
	/// </summary>
	public static string ChosenName(Call call)
	{
		long first = call.Long("firstNameId");
		long second = call.Long("secondNameId");
		long version = call.Long("versionId");
		if (first < 0 || first >= ServerStore.firstWords.Length || second < 0 || second >= ServerStore.secondWords.Length || version < 1 || version > int.MaxValue)
		{
			throw new CallError(20, "Name not known");
		}
		string name = ServerStore.NameOf((int)first, (int)second, (int)version);
		User owner = call.store.FindByName(name);
		if (owner != null && owner != call.user)
		{
			throw new CallError(100, "Name in use");
		}
		if (call.store.IsNameTaken(name, call.session))
		{
			throw new CallError(107, "Name reserved by another player");
		}
		return name;
	}

	static Dictionary<string, object> NameReserve(Call call)
	{
		call.Long("page");
		if (++call.session.namePages > ServerStore.MaxNamePages)
		{
			throw new CallError(105, "Too many attempts");
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = call.store.ReserveNames(call.session);
		return data;
	}

	static Dictionary<string, object> SetName(Call call)
	{
		User user = call.RequireUser();
		user.riskName = ChosenName(call);
		user.hasName = true;
		if (user.nameSource == 0)
		{
			user.nameSource = user.password.Length > 0 ? SessionCalls.Risk : SessionCalls.RiskNoPassword;
		}
		call.store.ReleaseNames(call.session);
		return SessionCalls.UserData(call, false);
	}

	static Dictionary<string, object> SetPassword(Call call)
	{
		User user = call.RequireUser();
		string newPassword = call.Text("newPassword");
		string oldPassword = call.Text("oldPassword", string.Empty);
		if (newPassword.Trim().Length == 0)
		{
			throw new CallError(251, "Password not valid");
		}
		if (user.password.Length > 0 && oldPassword != user.password)
		{
			throw new CallError(252, "Old password incorrect");
		}
		user.password = newPassword;
		if (user.nameSource == SessionCalls.RiskNoPassword)
		{
			user.nameSource = SessionCalls.Risk;
		}
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> SetAvatar(Call call)
	{
		User user = call.RequireUser();
		long avatar = call.Long("avatar");
		if (avatar < 1 || avatar > int.MaxValue)
		{
			throw new CallError(233, "Avatar not valid");
		}
		user.avatar = (int)avatar;
		user.avatarSource = SessionCalls.Risk;
		return GameServerStandIn.Status();
	}

	static Dictionary<string, object> SetAvatarConnection(Call call)
	{
		User user = call.RequireUser();
		long source = call.Long("avatarSource");
		if (source > int.MaxValue || ServerStore.SocialId(user, (int)source).Length == 0)
		{
			throw new CallError(233, "No image from that account");
		}
		user.avatarSource = (int)source;
		return GameServerStandIn.Status();
	}

	/// <summary>
	/// The user's own account and each linked social account, with the account's name as its
	/// sign-in gave it. The server knows no picture of a social account.
	/// </summary>
	static Dictionary<string, object> GetConnections(Call call)
	{
		User user = call.RequireUser();
		List<object> results = new List<object>();
		if (user.hasName)
		{
			results.Add(Connection(user.password.Length > 0 ? SessionCalls.Risk : SessionCalls.RiskNoPassword, user.riskName));
		}
		if (user.facebookId.Length > 0)
		{
			results.Add(Connection(SessionCalls.Facebook, user.facebookName));
		}
		if (user.googleId.Length > 0)
		{
			results.Add(Connection(SessionCalls.GooglePlay, user.googleName));
		}
		if (user.appleId.Length > 0)
		{
			results.Add(Connection(SessionCalls.GameCenter, user.appleAlias));
		}
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["results"] = results;
		return data;
	}

	static Dictionary<string, object> Connection(int typeId, string display)
	{
		Dictionary<string, object> connection = new Dictionary<string, object>();
		connection["typeID"] = (long)typeId;
		connection["display"] = display;
		connection["image"] = string.Empty;
		return connection;
	}

	/// <summary>
	/// Push notifications and game discovery (1 on, 2 off), who may send game and friend
	/// requests, the language, and the name source when the user has that account.
	/// </summary>
	static Dictionary<string, object> SetSettings(Call call)
	{
		User user = call.RequireUser();
		string language = call.Text("language");
		if (!ServerStore.languages.Contains(language))
		{
			throw new CallError(20, "Language not known");
		}
		user.pushNotifications = (int)call.Long("pushNotifications");
		user.gameRequests = (int)call.Long("gameRequests");
		user.friendRequests = (int)call.Long("friendRequests");
		user.discoverGames = (int)call.Long("discoverGames");
		user.language = language;
		call.session.language = language;
		int nameSource = (int)call.Long("nameSource", 0);
		bool hasSource = nameSource == SessionCalls.RiskNoPassword || nameSource == SessionCalls.Risk ? user.hasName : ServerStore.SocialId(user, nameSource).Length > 0;
		if (hasSource)
		{
			user.nameSource = nameSource == SessionCalls.RiskNoPassword || nameSource == SessionCalls.Risk ? (user.password.Length > 0 ? SessionCalls.Risk : SessionCalls.RiskNoPassword) : nameSource;
		}
		return GameServerStandIn.Status();
	}
}
