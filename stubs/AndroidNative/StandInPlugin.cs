// Part of the stand-in for the Android/iOS/Facebook/Google Play native plug-in (no counterpart in
// the plug-in itself): what a device answers later arrives here on the next frame of the player
// loop, and the sign-in settings are read from the environment.
// Account settings (GAME_FACEBOOK_ACCOUNT, GAME_GOOGLE_ACCOUNT) are written "id:name", e.g.
// "1001:Alice"; a value without ':' is both id and name. Friend settings (GAME_FACEBOOK_FRIENDS,
// GAME_GOOGLE_FRIENDS) list ids separated by commas, e.g. "1002,1003".
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal static class StandInPlugin
{
	public static void NextFrame(MonoBehaviour host, Action answer)
	{
		host.StartCoroutine(Answer(answer));
	}

	private static IEnumerator Answer(Action answer)
	{
		yield return null;
		answer();
	}

	public static bool ReadAccount(string variable, out string id, out string name)
	{
		string value = Environment.GetEnvironmentVariable(variable);
		id = string.Empty;
		name = string.Empty;
		if (string.IsNullOrEmpty(value) || value.Trim().Length == 0)
		{
			return false;
		}
		value = value.Trim();
		int colon = value.IndexOf(':');
		id = colon < 0 ? value : value.Substring(0, colon).Trim();
		name = colon < 0 ? value : value.Substring(colon + 1).Trim();
		return id.Length > 0;
	}

	public static List<string> ReadIds(string variable)
	{
		List<string> ids = new List<string>();
		string value = Environment.GetEnvironmentVariable(variable);
		if (string.IsNullOrEmpty(value))
		{
			return ids;
		}
		foreach (string entry in value.Split(','))
		{
			string id = entry.Trim();
			if (id.Length > 0)
			{
				ids.Add(id);
			}
		}
		return ids;
	}
}
