// Stand-in for the native plug-in's Google Play Games sign-in (GooglePlayConnection and
// GooglePlayConnectionResult). Connect signs in, on the next frame, the account that the environment
// variable GAME_GOOGLE_ACCOUNT names, written "id:name" (e.g. "g1001:Alice"); with none set the
// connection fails.
using System;
using UnityEngine;

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
	public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

	private static GPConnectionState _State = GPConnectionState.STATE_UNCONFIGURED;

	public static GPConnectionState State
	{
		get { return _State; }
	}

	public static GPConnectionState state
	{
		get { return _State; }
	}

	public void Connect()
	{
		_State = GPConnectionState.STATE_CONNECTING;
		StandInPlugin.NextFrame(this, delegate
		{
			string id;
			string name;
			bool success = StandInPlugin.ReadAccount("GAME_GOOGLE_ACCOUNT", out id, out name);
			if (success)
			{
				_State = GPConnectionState.STATE_CONNECTED;
				GooglePlayManager.Instance.SignIn(id, name);
				Debug.Log("Google Play: signed in as " + name + " (" + id + ")");
			}
			else
			{
				_State = GPConnectionState.STATE_DISCONNECTED;
				Debug.Log("Google Play: sign-in failed, no account set (GAME_GOOGLE_ACCOUNT)");
			}
			if (ActionConnectionResultReceived != null)
			{
				ActionConnectionResultReceived(new GooglePlayConnectionResult(success));
			}
		});
	}

	public void disconnect()
	{
		_State = GPConnectionState.STATE_DISCONNECTED;
		GooglePlayManager.Instance.SignOut();
		Debug.Log("Google Play: signed out");
	}
}

public class GooglePlayConnectionResult
{
	public bool IsSuccess { get; private set; }

	public GooglePlayConnectionResult(bool isSuccess)
	{
		IsSuccess = isSuccess;
	}
}
