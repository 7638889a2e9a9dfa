using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// LocalNotificationManager uses the Stan's Assets Android Native plugin's AndroidNotificationManager
/// to schedule and cancel local Android device notifications.
/// </summary>
public class LocalNotificationManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so every static entry point assumes an instance already exists in the scene
    /// and throws a NullReferenceException if called before that.
    /// </summary>
    private static LocalNotificationManager instance = null;

    private bool startupNotificationProcessed;
    private Action<bool> startupCallback;

    #region HardCoded Notification Setup.  
    /// Setup a notification ID for each local notification type.  
    /// - You can cancel specific notifications by their ID at anytime.  
    private static int tokensRestoredNotification = 1001;

    // These notifications are part of reengagement. 
    private static int reengage2Days = 101;
    /// <summary>
    /// The reengagement IDs must stay distinct from each other and from tokensRestoredNotification,
    /// because OnProcessLocalNotification tells notification types apart only by ID.
    /// </summary>
    private static int reengage5Days = 102;
    private static int reengage10Days = 103;

    // We store an array of all possilble copy for each notification type.   
    // When we schedule a local notification, we'll pick out a random message for the notification.  
    DTranslation[] tokensRestoredCopy, reengage2DaysCopy, reengage5DaysCopy, reengage10DaysCopy;
    #endregion


    #region Load up the localized data for our notifications
    private void Awake()
    {
        // The handler is subscribed through instance; it must be assigned before the subscription
        // that follows.
        instance = this;

        // Reset and load up the notification callbacks.  
        SA_Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded += instance.OnProcessLocalNotification;

        // Cancel all local notifications scheduled
        CancelReengagementNotifications();

        // Loop through the notification translations, extract out the relevant tokens and reengage text strings.  
        // The display name is substituted at schedule time. 
        System.Collections.Generic.List<DTranslation> tokensRestored = new System.Collections.Generic.List<DTranslation>();
        // These locals shadow the static ID fields of the same name inside Awake only, so the ID
        // fields are left untouched.
        System.Collections.Generic.List<DTranslation> reengage2Days = new System.Collections.Generic.List<DTranslation>();
        System.Collections.Generic.List<DTranslation> reengage5Days = new System.Collections.Generic.List<DTranslation>();
        System.Collections.Generic.List<DTranslation> reengage10Days = new System.Collections.Generic.List<DTranslation>();

        // Matching is by substring of the translation id, so an id containing two of the markers
        // lands only in the first matching bucket, in the order tokens, 2, 5, 10.
        for (int i = 0; i < Data.notifications.Length; i++)
        {
            if (Data.notifications[i].id.Contains("_tokens_"))
            {
                tokensRestored.Add((DTranslation)Data.notifications[i]);
            }
            else if (Data.notifications[i].id.Contains("_reengage2Days_"))
            {
                reengage2Days.Add((DTranslation)Data.notifications[i]);
            }
            else if (Data.notifications[i].id.Contains("_reengage5Days_"))
            {
                reengage5Days.Add((DTranslation)Data.notifications[i]);
            }
            else if (Data.notifications[i].id.Contains("_reengage10Days_"))
            {
                reengage10Days.Add((DTranslation)Data.notifications[i]);
            }
        }

        // A type with no matching translations gets an empty array, not null, so GetRandomCopy
        // skips its null guard and fails on the index.
        tokensRestoredCopy = tokensRestored.ToArray();
        reengage2DaysCopy = reengage2Days.ToArray();
        reengage5DaysCopy = reengage5Days.ToArray();
        reengage10DaysCopy = reengage10Days.ToArray();
    }
    #endregion


    /// <summary>
    /// Private method that gets a random string from an array of translation strings.
    /// </summary>
    /// <param name="array">The array of translation options</param>
    /// <returns>A randomly selected copy string</returns>
    static string GetRandomCopy(DTranslation[] array)
    {
        // Only null is guarded; an empty array makes Random.Range(0, 0) return 0, and indexing
        // element 0 throws.
        if (array == null)
            return string.Empty;

        // The integer overload of Random.Range excludes the upper bound, so with 3 entries the
        // index is 0, 1 or 2.
        return array[Random.Range(0, array.Length)].copy;
    }

    #region Private Scheduling Methods
    /// <summary>
    /// Schedules a local notification to be delivered after a number of seconds.
    /// </summary>
    /// <param name="notificationID">Id of notification to be delivered</param>
    /// <param name="message">Message of the notification</param>
    /// <param name="delaySeconds">Seconds to delay</param>
    void ScheduleNotification(int notificationID, string message, int delaySeconds)
    {
        // Scheduling is skipped entirely when the user has push notifications switched off;
        // cancelling is not gated, so existing notifications can still be removed.
        if (!RiskUser.pushNotifications) {
            return;
        }

        // Create the notification object
        AndroidNotificationBuilder notificationAndroid = new AndroidNotificationBuilder(
                                                                notificationID,
                                                                message.Substring(0, message.IndexOf('\n')),
                                                                message.Substring(message.IndexOf('\n') + 1),
                                                                delaySeconds
                                                                );

        // The accent color comes from the plugin's global settings, so every local notification
        // shares one color.
        notificationAndroid.SetColor(new AndroidNotificationBuilder.NotificationColor(AndroidNativeSettings.Instance.LocalNotificationColor));

        // Schedule the actual notification presentation
        AndroidNotificationManager.Instance.ScheduleLocalNotification(notificationAndroid);
    }

    /// <summary>
    /// Cancels a scheduled local notification..
    /// </summary>
    /// <param name="notificationID">Id of the notification to cancel</param>
    void CancelNotification(int notificationID)
    {
        // Callers cancel by ID before scheduling, so each notification type has at most one
        // pending entry.
        AndroidNotificationManager.Instance.CancelLocalNotification(notificationID, true);
    }
    #endregion


    #region External Local Notification Methods
    public static void ProcessStartupNotification(Action<bool> callbackWasNotificationLoaded)
    {
        // Startup processing runs once per instance; later calls report false straight away
        // instead of waiting for the plugin's launch callback.
        if (instance.startupNotificationProcessed)
        {
            if (callbackWasNotificationLoaded != null)
                callbackWasNotificationLoaded(false);

            return;
        }

        instance.startupNotificationProcessed = true;
        // The callback is kept so that OnProcessLocalNotification, raised later by the plugin, can
        // report whether a notification opened the app.
        instance.startupCallback = callbackWasNotificationLoaded;

        // Fire a notification here to determine if we need to process anything
        AndroidNotificationManager.Instance.LocadAppLaunchNotificationId();
    }


    public static void CheckPendingNotifications()
    {
        // Here's a quickie check to see if we need to process a local notification.  
        List<LocalNotificationTemplate> loadedNotifications = AndroidNotificationManager.Instance.LoadPendingNotifications(false);
        // Only the first fired notification in list order is handled; any others are ignored in
        // this pass.
        for (int idx = 0; idx < loadedNotifications.Count; idx++)
        {
            // Process the first notification that has been fired.  
            if (loadedNotifications[idx].IsFired)
            {
                instance.OnProcessLocalNotification(loadedNotifications[idx].id);
                return;
            }
        }

        // -1 is the "nothing fired" sentinel that OnProcessLocalNotification turns into a false
        // callback.
        instance.OnProcessLocalNotification(-1);
    }


    public static void ScheduleTokensNotification(int delaySeconds)
    {
        // Cancelling first replaces any pending tokens notification, so the delay always counts
        // from this call.
        CancelTokensNotification();

        instance.ScheduleNotification(tokensRestoredNotification, GetRandomCopy(instance.tokensRestoredCopy), delaySeconds);
    }

    public static void CancelTokensNotification()
    {
        instance.CancelNotification(tokensRestoredNotification);
    }
    #endregion


    #region Local internal handlers
    /// <summary>
    /// Every branch that can come from the startup path reports to startupCallback.
    /// </summary>
    void OnProcessLocalNotification(int notificationID)
    {
        // -1 comes from CheckPendingNotifications when no fired notification was found.
        if (notificationID == -1)
        {
            if (startupCallback != null)
                startupCallback(false);
        }
        else
        {
            // Process all our local notification types
            if (notificationID == tokensRestoredNotification)
            {
                // If we are in a game in progress, let's queue up our special message for the game after end
                if (UIManager.current.state == BaseScreen.eState.game || UIManager.current.state == BaseScreen.eState.gameEnd || UIManager.current.state == BaseScreen.eState.settingsPlayers)
                    Settings.goToTokensRestored = true;
                else
                    UIManager.Goto(BaseScreen.eState.tokensRestored, true, true);

                // Reports true even when the screen change is deferred through
                // Settings.goToTokensRestored.
                if (startupCallback != null)
                    startupCallback(true);
            }

            // These are cancelled on app restart.  So these can be ignored
            else if (notificationID == reengage2Days || notificationID == reengage5Days || notificationID == reengage10Days)
            {
                if (startupCallback != null)
                    startupCallback(false);
            }

            else
            {
                // Unknown IDs are logged and reported as not loaded instead of being dropped
                // silently.
                Debug.LogError("We got an unexprected local notification: " + notificationID);

                if (startupCallback != null)
                    startupCallback(false);
            }
        }
    }
    #endregion


    #region Reengagement Notification Handlers
    /// <summary>
    /// Cancels our reengagement notifications: 2, 5, 10 days.
    /// </summary>
    void CancelReengagementNotifications()
    {
        // Cancelling an ID that has nothing scheduled is also done from Awake, so all three are
        // cleared on every launch.
        CancelNotification(reengage2Days);
        CancelNotification(reengage5Days);
        CancelNotification(reengage10Days);
    }


    /// <summary>
    /// Schedules our reengagement notifications: 2, 5, 10 days.
    /// </summary>
    void ScheduleReengagementNotifications()
    {
        // Rescheduling after a cancel means the 2, 5 and 10 day delays always count from the most
        // recent loss of focus.
        CancelReengagementNotifications();

        // Individually set up the notifications, first subbing in the display name each time
        ScheduleNotification(reengage2Days, System.String.Format(GetRandomCopy(instance.reengage2DaysCopy), RiskUser.DisplayName), (int)new System.TimeSpan(2, 0, 0, 0).TotalSeconds);
        // 5 days is 432000 seconds; 10 days, 864000, is still well within int range.
        ScheduleNotification(reengage5Days, System.String.Format(GetRandomCopy(instance.reengage5DaysCopy), RiskUser.DisplayName), (int)new System.TimeSpan(5, 0, 0, 0).TotalSeconds);
        ScheduleNotification(reengage10Days, System.String.Format(GetRandomCopy(instance.reengage10DaysCopy), RiskUser.DisplayName), (int)new System.TimeSpan(10, 0, 0, 0).TotalSeconds);
    }
    #endregion


    // Reengagement notifications are cancelled when the app gains focus and scheduled when it loses focus. 
    void OnApplicationFocus(bool focus)
    {
        // Reengagement notifications are scheduled and cancelled only for adult users; for other
        // users nothing is done on a focus change.
        if (RiskUser.IsAdult) {
            if (focus)
                CancelReengagementNotifications();

            else
                ScheduleReengagementNotifications();
        }
    }
}
