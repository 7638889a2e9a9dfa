// Stand-in for the native plug-in's Google Play Games services (GooglePlayManager with
// GooglePlayResult, GooglePlayerTemplate and GPAchievement) for the account GooglePlayConnection
// signed in. The OAuth token is "token-", the account id, ":" and the name. Friends are the ids
// listed in the environment variable GAME_GOOGLE_FRIENDS (comma separated; none when unset).
// Achievement unlocks are recorded and printed; an achievement reads unlocked once recorded,
// revealed before.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the signed-in player, which GooglePlayConnection sets through SignIn and clears through
/// SignOut. The load methods check the connection state only when their next-frame callback runs,
/// and report through static events. Unlocks are kept once per id, and SignOut does not clear them.
/// GetAchievement answers a null or empty id with null, and an unknown id with a new REVEALED entry
/// that is not stored.
/// </summary>
public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	public static event Action<GooglePlayResult> ActionAchievementsLoaded;
	public static event Action<GooglePlayResult> ActionFriendsListLoaded;
	public static event Action<string> ActionOAuthTokenLoaded;

	private string playerId;
	private GooglePlayerTemplate _player;
	private string _loadedAuthToken = string.Empty;
	private readonly List<string> _friendsList = new List<string>();
	private readonly List<GPAchievement> _achievements = new List<GPAchievement>();

	public GooglePlayerTemplate player
	{
		get { return _player; }
	}

	public string loadedAuthToken
	{
		get { return _loadedAuthToken; }
	}

	public List<string> friendsList
	{
		get { return _friendsList; }
	}

	public List<GPAchievement> Achievements
	{
		get { return _achievements; }
	}

	private static bool IsConnected
	{
		get { return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED; }
	}

	internal void SignIn(string id, string name)
	{
		playerId = id;
		_player = new GooglePlayerTemplate(name);
	}

	internal void SignOut()
	{
		playerId = null;
		_player = null;
		_loadedAuthToken = string.Empty;
		_friendsList.Clear();
	}

	public void LoadToken()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			_loadedAuthToken = IsConnected ? "token-" + playerId + ":" + _player.name : string.Empty;
			if (ActionOAuthTokenLoaded != null)
			{
				ActionOAuthTokenLoaded(_loadedAuthToken);
			}
		});
	}

	public void LoadAchievements()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			if (ActionAchievementsLoaded != null)
			{
				ActionAchievementsLoaded(IsConnected ? new GooglePlayResult(true, "Achievements loaded") : new GooglePlayResult(false, "Not connected"));
			}
		});
	}

	public void LoadFriends()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			_friendsList.Clear();
			if (IsConnected)
			{
				_friendsList.AddRange(StandInPlugin.ReadIds("GAME_GOOGLE_FRIENDS"));
			}
			if (ActionFriendsListLoaded != null)
			{
				ActionFriendsListLoaded(IsConnected ? new GooglePlayResult(true, "Friends loaded") : new GooglePlayResult(false, "Not connected"));
			}
		});
	}

	public GPAchievement GetAchievement(string achievementId)
	{
		if (string.IsNullOrEmpty(achievementId))
		{
			return null;
		}
		foreach (GPAchievement achievement in _achievements)
		{
			if (achievement.Id == achievementId)
			{
				return achievement;
			}
		}
		return new GPAchievement(achievementId, GPAchievementState.STATE_REVEALED);
	}

	public void UnlockAchievementById(string achievementId)
	{
		Debug.Log("Google Play: achievement unlocked: " + achievementId);
		foreach (GPAchievement achievement in _achievements)
		{
			if (achievement.Id == achievementId)
			{
				return;
			}
		}
		_achievements.Add(new GPAchievement(achievementId, GPAchievementState.STATE_UNLOCKED));
	}

	public void ShowAchievementsUI()
	{
		List<string> ids = new List<string>();
		foreach (GPAchievement achievement in _achievements)
		{
			ids.Add(achievement.Id);
		}
		Debug.Log("Google Play: achievements screen, unlocked: " + (ids.Count > 0 ? string.Join(", ", ids.ToArray()) : "none"));
	}
}

public class GooglePlayResult
{
	public bool isSuccess { get; private set; }
	public string message { get; private set; }

	public GooglePlayResult(bool isSuccess, string message)
	{
		this.isSuccess = isSuccess;
		this.message = message;
	}
}

public class GooglePlayerTemplate
{
	public string name { get; private set; }

	public GooglePlayerTemplate(string name)
	{
		this.name = name;
	}
}

public class GPAchievement
{
	internal string Id { get; private set; }
	public GPAchievementState state { get; private set; }

	public GPAchievement(string id, GPAchievementState state)
	{
		Id = id;
		this.state = state;
	}
}
