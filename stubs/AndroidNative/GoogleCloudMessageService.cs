// Stand-in for the native plug-in's push messages (GoogleCloudMessageService and
// GP_GCM_RegistrationResult). RgisterDevice gives, on the next frame, a registration id made from
// the data folder (Application.persistentDataPath), so it stays the same for one data folder. No
// push service is reached: a message arrives only when a host or a test hands one in with
// DeliverForHost; LoadLastMessage then reports it, and nothing otherwise.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
	public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;
	public static event Action<string> ActionCouldMessageLoaded;

	private string _registrationId = string.Empty;
	private string _lastMessage = string.Empty;

	public string registrationId
	{
		get { return _registrationId; }
	}

	public string lastMessage
	{
		get { return _lastMessage; }
	}

	public void InitPushNotifications()
	{
		Debug.Log("Push: notifications initialised");
	}

	public void RgisterDevice()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			byte[] hash;
			using (SHA256 sha = SHA256.Create())
			{
				hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
			}
			_registrationId = "reg-" + BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty).ToLowerInvariant();
			Debug.Log("Push: device registered: " + _registrationId);
			if (ActionCMDRegistrationResult != null)
			{
				ActionCMDRegistrationResult(new GP_GCM_RegistrationResult(true, _registrationId));
			}
		});
	}

	public void LoadLastMessage()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			if (ActionCouldMessageLoaded != null)
			{
				ActionCouldMessageLoaded(_lastMessage);
			}
		});
	}

	public void RemoveLastMessageInfo()
	{
		_lastMessage = string.Empty;
	}

	/// <summary>
	/// For a host or a test: a push message arrives with this text.
	/// </summary>
	public void DeliverForHost(string message)
	{
		_lastMessage = message;
		Debug.Log("Push: message received: " + message);
	}
}

public class GP_GCM_RegistrationResult
{
	public bool isSuccess { get; private set; }
	public string RegistrationDeviceId { get; private set; }

	public GP_GCM_RegistrationResult(bool isSuccess, string registrationDeviceId)
	{
		this.isSuccess = isSuccess;
		RegistrationDeviceId = registrationDeviceId;
	}
}
