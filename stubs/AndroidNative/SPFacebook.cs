// Stand-in for the native plug-in's Facebook sign-in (SPFacebook with FB_Result, FB_LoginResult and
// FB_UserInfo). Login signs in, on the next frame, the account that the environment variable
// GAME_FACEBOOK_ACCOUNT names, written "id:name" (e.g. "1001:Alice"); with none set it fails. The
// access token is "token-", the account id, ":" and the name. Friends are the ids listed in
// GAME_FACEBOOK_FRIENDS (comma separated; none when unset).
using System;
using System.Collections.Generic;
using UnityEngine;

public class SPFacebook : SA_Singleton<SPFacebook>
{
	public static event Action OnInitCompleteAction;
	public static event Action<FB_LoginResult> OnAuthCompleteAction;
	public static event Action<FB_Result> OnUserDataRequestCompleteAction;
	public static event Action<FB_Result> OnFriendsDataRequestCompleteAction;

	private bool _IsInited;
	private string accountId;
	private string accountName;
	private FB_UserInfo _userInfo;
	private readonly Dictionary<string, FB_UserInfo> _friends = new Dictionary<string, FB_UserInfo>();
	private readonly List<string> _friendsIds = new List<string>();
	private readonly List<FB_UserInfo> _friendsList = new List<FB_UserInfo>();

	public bool IsInited
	{
		get { return _IsInited; }
	}

	public bool IsLoggedIn
	{
		get { return !string.IsNullOrEmpty(accountId); }
	}

	public string AccessToken
	{
		get { return IsLoggedIn ? "token-" + accountId + ":" + accountName : string.Empty; }
	}

	public FB_UserInfo userInfo
	{
		get { return _userInfo; }
	}

	public Dictionary<string, FB_UserInfo> friends
	{
		get { return _friends; }
	}

	public List<string> friendsIds
	{
		get { return _friendsIds; }
	}

	public List<FB_UserInfo> friendsList
	{
		get { return _friendsList; }
	}

	/// <summary>
	/// appId is ignored in this stub; the Facebook SDK needs an app id to initialise.
	/// </summary>
	public void Init(string appId)
	{
		StandInPlugin.NextFrame(this, delegate
		{
			_IsInited = true;
			if (OnInitCompleteAction != null)
			{
				OnInitCompleteAction();
			}
		});
	}

	public void Login()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			string id;
			string name;
			FB_LoginResult result;
			if (StandInPlugin.ReadAccount("GAME_FACEBOOK_ACCOUNT", out id, out name))
			{
				accountId = id;
				accountName = name;
				result = new FB_LoginResult(null);
				Debug.Log("Facebook: signed in as " + name + " (" + id + ")");
			}
			else
			{
				result = new FB_LoginResult("No Facebook account set (GAME_FACEBOOK_ACCOUNT)");
				Debug.Log("Facebook: sign-in failed: " + result.Error);
			}
			if (OnAuthCompleteAction != null)
			{
				OnAuthCompleteAction(result);
			}
		});
	}

	public void Logout()
	{
		accountId = null;
		accountName = null;
		_userInfo = null;
		_friends.Clear();
		_friendsIds.Clear();
		_friendsList.Clear();
		Debug.Log("Facebook: signed out");
	}

	public void LoadUserData()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			FB_Result result;
			if (IsLoggedIn)
			{
				_userInfo = new FB_UserInfo(accountId, accountName);
				result = new FB_Result(null);
			}
			else
			{
				result = new FB_Result("Not logged in");
			}
			if (OnUserDataRequestCompleteAction != null)
			{
				OnUserDataRequestCompleteAction(result);
			}
		});
	}

	public void LoadFrientdsInfo(int limit)
	{
		StandInPlugin.NextFrame(this, delegate
		{
			FB_Result result;
			_friends.Clear();
			_friendsIds.Clear();
			_friendsList.Clear();
			if (IsLoggedIn)
			{
				foreach (string id in StandInPlugin.ReadIds("GAME_FACEBOOK_FRIENDS"))
				{
					if (_friendsList.Count >= limit || _friends.ContainsKey(id))
					{
						continue;
					}
					// Each friend gets an empty name in this stub, unlike Facebook, which gives a
					// friend's name with the id.
					FB_UserInfo friend = new FB_UserInfo(id, string.Empty);
					_friends.Add(id, friend);
					_friendsIds.Add(id);
					_friendsList.Add(friend);
				}
				result = new FB_Result(null);
			}
			else
			{
				result = new FB_Result("Not logged in");
			}
			if (OnFriendsDataRequestCompleteAction != null)
			{
				OnFriendsDataRequestCompleteAction(result);
			}
		});
	}
}

public class FB_Result
{
	public string Error { get; private set; }

	public FB_Result(string error)
	{
		Error = error;
	}

	public bool IsSucceeded
	{
		get { return string.IsNullOrEmpty(Error); }
	}
}

public class FB_LoginResult : FB_Result
{
	public FB_LoginResult(string error) : base(error)
	{
	}
}

public class FB_UserInfo
{
	public string Id { get; private set; }
	public string Name { get; private set; }

	public FB_UserInfo(string id, string name)
	{
		Id = id;
		Name = name;
	}
}
