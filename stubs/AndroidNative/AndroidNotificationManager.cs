// Stand-in for the native plug-in's local notifications (AndroidNotificationManager with
// AndroidNotificationBuilder, LocalNotificationTemplate and AndroidNativeSettings). No device shows
// them here: scheduled notifications are recorded and printed, cancelling removes and prints them,
// and LoadPendingNotifications lists the recorded ones (fired once their time has passed). The app
// was not opened from a notification, so LocadAppLaunchNotificationId answers -1, unless a host set
// LaunchNotificationIdForHost.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
	public event Action<int> OnNotificationIdLoaded;

	private static int launchNotificationIdForHost = -1;
	private readonly List<LocalNotificationTemplate> notifications = new List<LocalNotificationTemplate>();

	/// <summary>
	/// For a host or a test: the id of the notification the app was opened from (-1: none).
	/// </summary>
	public static int LaunchNotificationIdForHost
	{
		get { return launchNotificationIdForHost; }
		set { launchNotificationIdForHost = value; }
	}

	public void ScheduleLocalNotification(AndroidNotificationBuilder builder)
	{
		notifications.RemoveAll(n => n.id == builder.Id);
		notifications.Add(new LocalNotificationTemplate(builder.Id, DateTime.UtcNow.AddSeconds(builder.Time)));
		Debug.Log("Local notification " + builder.Id + " scheduled in " + builder.Time + " s: " + builder.Title + " / " + builder.Message);
	}

	public void CancelLocalNotification(int id, bool clearFromPrefs)
	{
		if (notifications.RemoveAll(n => n.id == id) > 0)
		{
			Debug.Log("Local notification " + id + " cancelled");
		}
	}

	public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll)
	{
		return new List<LocalNotificationTemplate>(notifications);
	}

	public void LocadAppLaunchNotificationId()
	{
		StandInPlugin.NextFrame(this, delegate
		{
			if (OnNotificationIdLoaded != null)
			{
				OnNotificationIdLoaded(launchNotificationIdForHost);
			}
		});
	}
}

public class AndroidNotificationBuilder
{
	internal int Id { get; private set; }
	internal string Title { get; private set; }
	internal string Message { get; private set; }
	internal int Time { get; private set; }
	internal NotificationColor Color { get; private set; }

	public AndroidNotificationBuilder(int id, string title, string message, int time)
	{
		Id = id;
		Title = title;
		Message = message;
		Time = time;
	}

	public void SetColor(NotificationColor color)
	{
		Color = color;
	}

	public class NotificationColor
	{
		internal UnityEngine.Color Value { get; private set; }

		public NotificationColor(UnityEngine.Color color)
		{
			Value = color;
		}
	}
}

public class LocalNotificationTemplate
{
	private readonly DateTime fireDate;

	public int id { get; private set; }

	public LocalNotificationTemplate(int id, DateTime fireDate)
	{
		this.id = id;
		this.fireDate = fireDate;
	}

	public bool IsFired
	{
		get { return DateTime.UtcNow >= fireDate; }
	}
}

public class AndroidNativeSettings
{
	private static readonly AndroidNativeSettings instance = new AndroidNativeSettings();

	public Color LocalNotificationColor = Color.white;

	public static AndroidNativeSettings Instance
	{
		get { return instance; }
	}
}
