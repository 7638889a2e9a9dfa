// Stand-in for the native plug-in's Game Center service (GameCenterManager with
// GK_AchievementTemplate, GK_Player, ISN_Result and ISN_Error). Game Center is not on this
// platform: no player is signed in, no achievements load, and a submitted achievement is refused.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameCenterManager
{
	public static event Action<ISN_Result> OnAchievementsLoaded;
	public static event Action OnGameCenterViewDismissed;

	private static readonly List<GK_AchievementTemplate> _achievements = new List<GK_AchievementTemplate>();

	public static bool IsPlayerAuthenticated
	{
		get { return false; }
	}

	public static GK_Player Player
	{
		get { return null; }
	}

	public static List<GK_AchievementTemplate> Achievements
	{
		get { return _achievements; }
	}

	public static void SubmitAchievement(float percent, string achievementId, bool isCompleteNotification)
	{
		Debug.Log("Game Center: not on this platform, achievement " + achievementId + " not submitted");
	}
}

public class GK_AchievementTemplate
{
	public string Id;

	public float Progress { get; private set; }

	public GK_AchievementTemplate(string id, float progress)
	{
		Id = id;
		Progress = progress;
	}
}

public class GK_Player
{
	public string Id { get; private set; }
	public string Alias { get; private set; }

	public GK_Player(string id, string alias)
	{
		Id = id;
		Alias = alias;
	}
}

public class ISN_Error
{
	public int Code { get; private set; }

	public ISN_Error(int code)
	{
		Code = code;
	}
}

public class ISN_Result
{
	public ISN_Error Error { get; private set; }

	public ISN_Result(ISN_Error error)
	{
		Error = error;
	}

	public bool IsSucceeded
	{
		get { return Error == null; }
	}
}
