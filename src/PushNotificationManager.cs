/*
 * Receives push notification payloads, either as the message service's last stored message or as
 * strings queued by SetUnseenNotification, parses each into a key/value dictionary, and turns
 * friend requests, friend accepts and game invites into popups or screen changes.
 * ProcessStartupNotification hooks OnLoadedStartupNotification; once that first message is
 * handled, it switches to OnLoadedNotification and starts a poller that calls GetNextNotification
 * every five seconds while the app has focus. The showingNotification flag keeps one popup open at
 * a time, and each popup callback clears it and asks for the next notification. The parsed
 * dictionary and the internalNotification flag are shared fields that the popup callbacks read
 * when the user responds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// PushNotificationManager receives push notifications through the Stan's Assets Android Native plugin's
/// GoogleCloudMessageService and turns them into friend and game invite popups.
/// </summary>
public class PushNotificationManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. Every static entry point dereferences it, so they can only be called after
    /// Awake has run.
    /// </summary>
    private static PushNotificationManager instance = null;
    /// <summary>
    /// True while a notification popup is open; GetNextNotification does nothing while it is set.
    /// </summary>
    private bool showingNotification;
    private bool startupNotificationProcessed;
    /// <summary>
    /// Set on focus gain and at startup. OnLoadedNotification passes it as fromStartup and then
    /// clears it, so the first message loaded after returning to the app navigates directly instead
    /// of opening a popup.
    /// </summary>
    private bool notificationAsStartup;
    private string lastMessage;
    /// <summary>
    /// Holds the pairs from the most recently parsed notification; the popup callbacks read it
    /// later, when the user answers.
    /// </summary>
    private Dictionary<string, object> data;
    /// <summary>
    /// True when the notification came from the pending queue. Together with the Android platform
    /// check, it decides whether ids are read with long.Parse or by casting the stored object to
    /// long.
    /// </summary>
    private bool internalNotification;
    /// <summary>
    /// Created lazily by SetUnseenNotification and drained before the message service is asked for
    /// anything.
    /// </summary>
    private Queue<string> pendingNotifications;
    /// <summary>
    /// A single enumerator is created in Awake and given to both the start and stop calls, so the
    /// same loop object is reused across focus changes.
    /// </summary>
    private IEnumerator notificationPoller;
    /// <summary>
    /// ", " is listed first so the space after a comma is consumed; "t=friend, u=5" splits into
    /// "t=friend" and "u=5".
    /// </summary>
    private string[] splitter = new string[] { ", ", "," };

    private void Awake()
    {
        instance = this;
        // Calling NotificationPoller only builds the enumerator; none of its body runs until it is
        // started.
        this.notificationPoller = this.NotificationPoller();
    }

    /// <summary>
    /// Queued strings are handled first, as internal, non-startup notifications. Otherwise the
    /// service is asked to load its last message, and the result arrives through whichever loaded
    /// handler is subscribed at that moment.
    /// </summary>
    public static void GetNextNotification()
    {
        if (instance.showingNotification) {
            return;
        }

        if(instance.pendingNotifications != null && instance.pendingNotifications.Count > 0) {
            instance.ParseDataFromNotification(instance.pendingNotifications.Dequeue(), false, true);
        } else {
            GoogleCloudMessageService.Instance.LoadLastMessage();
        }
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
        {
            // Makes the next message loaded from the service count as a startup notification.
            this.notificationAsStartup = true;
            Main.CoroutineStart(this.notificationPoller);
        }
        else
        {
            Main.CoroutineStop(this.notificationPoller);
        }
    }

    private IEnumerator NotificationPoller()
    {
        // Polling ends once Application.isPlaying is false, with a five-second wait between
        // checks.
        while(Application.isPlaying) {
            PushNotificationManager.GetNextNotification();
            yield return new WaitForSeconds(5);
        }
    }

    /// <summary>
    /// Rewrites a JSON-like string into the key=value form that the parser splits on;
    /// {"t":"friend","u":"5"} becomes {t=friend,u=5}.
    /// </summary>
    public static void SetUnseenNotification(string data)
    {
        // If we don't have a queue, create it
        if(instance.pendingNotifications == null) {
            instance.pendingNotifications = new Queue<string>();
        }

        // Every colon becomes '=', wherever it appears in the string.
        data = data.Replace(':', '=');
        data = data.Replace("\"", string.Empty);
        instance.pendingNotifications.Enqueue(data);
    }

    public static void ProcessStartupNotification()
    {
        // Only the first call does anything; later calls return at once.
        if(instance.startupNotificationProcessed) {
            return;
        }
        
        instance.startupNotificationProcessed = true;
        instance.notificationAsStartup = true;

		SA_Singleton<GoogleCloudMessageService>.instance.InitPushNotifications();
        
		// The handler is subscribed before LoadLastMessage so that the result of this load reaches
		// it.
		GoogleCloudMessageService.ActionCouldMessageLoaded += instance.OnLoadedStartupNotification;
		SA_Singleton<GoogleCloudMessageService>.Instance.LoadLastMessage();
    }

    /// <summary>
    /// Handles only the first loaded message. It unsubscribes itself, then subscribes
    /// OnLoadedNotification and starts polling, so every later load takes the regular path.
    /// </summary>
    private void OnLoadedStartupNotification(string dataString)
    {
        Debug.Log("Processing startup notification: " + dataString);

        GoogleCloudMessageService.ActionCouldMessageLoaded -= this.OnLoadedStartupNotification;

        // The message is read from the service's lastMessage field rather than from dataString,
        // and it is copied before the service's stored info is removed.
        this.lastMessage = GoogleCloudMessageService.Instance.lastMessage;
        GoogleCloudMessageService.Instance.RemoveLastMessageInfo();

        if (!string.IsNullOrEmpty(this.lastMessage)) {
            // A startup message is treated as coming from startup and not as internal, so it
            // navigates straight to the relevant screen.
            this.ParseDataFromNotification(this.lastMessage, true, false);
        }

        GoogleCloudMessageService.ActionCouldMessageLoaded += this.OnLoadedNotification;
        Main.CoroutineStart(this.notificationPoller);
    }

    private void OnLoadedNotification(string dataString)
    {
        this.lastMessage = GoogleCloudMessageService.Instance.lastMessage;
        GoogleCloudMessageService.Instance.RemoveLastMessageInfo();

        if(!string.IsNullOrEmpty(this.lastMessage)) {
            this.ParseDataFromNotification(this.lastMessage, this.notificationAsStartup, false);
        }

        // Cleared even when no message was loaded, so only the first load after a focus gain
        // counts as a startup notification.
        this.notificationAsStartup = false;
    }

    /// <summary>
    /// Takes the text between the last '{' and the last '}', splits it into pairs, and splits each
    /// pair at its first '='. For example, "x{t=invite, gK=abc}" gives t-&gt;"invite" and
    /// gK-&gt;"abc".
    /// </summary>
    private void ParseDataFromNotification(string notificationData, bool fromStartup, bool internalNotification)
    {
        Debug.Log("****************************\nPUSH NOTIFICATION\n****************************");

        try {
            // Without a '{', LastIndexOf returns -1 and index becomes 0. Without a '}', the length
            // turns negative and Substring throws; the catch below handles that.
            int index = notificationData.LastIndexOf('{') + 1;
            string[] splitData = notificationData.Substring(index,
                            notificationData.LastIndexOf('}') - index).Split(splitter, StringSplitOptions.None);

            if (splitData.Length == 0)
            {
                Debug.Log("Notification empty");
                return;
            }

            data = new Dictionary<string, object>(splitData.Length / 2);
            for (int i = 0; i < splitData.Length; i++)
            {
                if (!splitData[i].Contains("="))
                {
                    // A piece without '=' is stored as a key with a null value.
                    data.Add(splitData[i], null);
                    continue;
                }
                // The key is the text before the first '=' and the value is everything after it,
                // so a value can still contain '='.
                data.Add(splitData[i].Substring(0, splitData[i].IndexOf('=')),
                    splitData[i].Substring(splitData[i].IndexOf('=') + 1));
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a duplicate key rejected by Dictionary.Add, is logged and the
            // notification is dropped without ProcessNotification being called.
            Debug.LogError("An error occurred whilst parsing a notification. Error: " + ex.Message +
                       ". Data: " + notificationData);
            return;
        }
        Debug.Log("NOTIFICATION parsed without error");
        // Stored only after a successful parse, because the popup callbacks read it later.
        this.internalNotification = internalNotification;

        this.ProcessNotification(fromStartup);
    }

    /// <summary>
    /// Does nothing unless the user is logged in. Startup notifications navigate directly; the
    /// others open a popup whose callback handles the response, and they set showingNotification.
    /// </summary>
    private void ProcessNotification(bool fromStartup)
    {
        if(!RiskUser.isLoggedIn) {
            return;
        }

        if (data.ContainsKey("t"))
        {
            if ((string)data["t"] == "friend")
            {
                Debug.Log("Friend Notification");

                if (fromStartup)
                {
                    if (UIManager.current.state != BaseScreen.eState.multiplayerGames || !MultiplayerGamesScreen.isFriendsMode)
                    {
                        MultiplayerGamesScreen.isFriendsMode = true;
                        UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);
                    }
                    UIManager.multiplayerGames.OpenTray(BaseTray.eTray.multiplayerFriendsFriendManager);
                }
                else
                {
                    // Values produced by this parser are strings, so this branch parses them; the
                    // other branch casts the stored object to long.
                    if (this.internalNotification || Application.platform == RuntimePlatform.Android)
                    {
                        // A request from someone who is already a friend is ignored, and
                        // showingNotification stays false.
                        if (RiskUser.IsRiskUserAFriend(long.Parse((string)data["u"])))
                        {
                            return;
                        }
                        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(long.Parse((string)data["a"]), (string)data["i"], (string)data["dN"],
                        5, Data.notifications.pushNotification_friendInvite.copy, true, true, OnFriendConfirmation);
                    }
                    else
                    {
                        if (RiskUser.IsRiskUserAFriend((long)data["u"]))
                        {
                            return;
                        }
                        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo((long)data["a"], (string)data["i"], (string)data["dN"],
                        5, Data.notifications.pushNotification_friendInvite.copy, true, true, OnFriendConfirmation);
                    }
                    // Set only after a popup has been opened, so GetNextNotification waits until
                    // its callback runs.
                    this.showingNotification = true;
                    UIManager.home.UpdateFriendRequests(true);
                }
            }

            else if ((string)data["t"] == "friendAccept")
            {
                Debug.Log("Friend Accepted Notification");

                if (fromStartup)
                {
                    if (UIManager.current.state != BaseScreen.eState.multiplayerGames || !MultiplayerGamesScreen.isFriendsMode)
                    {
                        Config.setupGameType = Config.eGameSetupType.friendsHost;
                        MultiplayerGamesScreen.isFriendsMode = true;
                        UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);
                    }
                    UIManager.multiplayerGames.OpenTray(BaseTray.eTray.multiplayerFriendsFriendManager);
                }
                else
                {
                    if (this.internalNotification || Application.platform == RuntimePlatform.Android)
                    {
                        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(long.Parse((string)data["a"]), (string)data["i"], (string)data["dN"],
                            5, Data.notifications.pushNotification_friendAccept.copy, true, false, OnFriendAcceptedConfirmation);
                    }
                    else
                    {
                        UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo((long)data["a"], (string)data["i"], (string)data["dN"],
                            5, Data.notifications.pushNotification_friendAccept.copy, true, false, OnFriendAcceptedConfirmation);
                    }
                    this.showingNotification = true;
                    UIManager.home.UpdateFriendRequests(true);
                }
            }

            else if ((string)data["t"] == "invite")
            {
                Debug.Log("Game Notification");

                // At startup, an invite is accepted without a popup and goes through the same path
                // as a user pressing confirm.
                if (fromStartup) {
                    this.OnGameConfirmation(OverlayPopup.eResponse.confirm);
                } else if(UIManager.current.state != BaseScreen.eState.game || Config.setupGameType == Config.eGameSetupType.localSingle) {
                    if(UIManager.current.state != BaseScreen.eState.gameEnd && UIManager.current.state != BaseScreen.eState.settingsPlayers) {
                        if(this.internalNotification || Application.platform == RuntimePlatform.Android) {
                            UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(long.Parse((string)data["a"]), (string)data["i"], (string)data["dN"],
                            5, Data.notifications.pushNotification_gameInvite.copy, true, true, OnGameConfirmation);
                        } else {
                            UIManager.overlay.popup.content_friendsMessage.OpenNotificationInfo((long)data["a"], (string)data["i"], (string)data["dN"],
                            5, Data.notifications.pushNotification_gameInvite.copy, true, true, OnGameConfirmation);
                        }
                        this.showingNotification = true;
                    }
                }
            }
            else
            {
                Debug.Log("Type unknown. Type: " + (string)data["t"]);
            }
        }

        // Cleared after any dispatch, whatever the notification type.
        this.notificationAsStartup = false;
    }

    /// <summary>
    /// On confirm or reject, the sender ("u") is looked up. An entry without a name is filled in
    /// from the payload, and then the sender is added or blocked. Any other response only releases
    /// the popup slot.
    /// </summary>
    private void OnFriendConfirmation(OverlayPopup.eResponse response)
    {
        RiskFriend riskFriend = null;

        if (response == OverlayPopup.eResponse.confirm || response == OverlayPopup.eResponse.reject)
        {
            
            if (this.internalNotification || Application.platform == RuntimePlatform.Android) {
                riskFriend = RiskUser.GetFriendData(long.Parse((string)data["u"]));
            } else {
                riskFriend = RiskUser.GetFriendData((long)data["u"]);
            }

            if (string.IsNullOrEmpty(riskFriend.Name))
            {
                if (this.internalNotification || Application.platform == RuntimePlatform.Android)
                {
                    // The "a" value is parsed as a long and then narrowed to int for Init.
                    riskFriend.Init(long.Parse((string)data["u"]), (string)data["dN"], 0L, false,
                        (int)(long.Parse((string)data["a"])), (string)data["i"]);
                }
                else
                {
                    riskFriend.Init((long)data["u"], (string)data["dN"], 0L, false,
                        (int)(long)data["a"], (string)data["i"]);
                }
            }

            if (response == OverlayPopup.eResponse.confirm) {
                RiskUser.AddToFriends(null, riskFriend);
            } else if (response == OverlayPopup.eResponse.reject) {
                RiskUser.BlockFriend(null, riskFriend);
            }
        }

        this.showingNotification = false;
        // The flag is cleared before the next notification is requested, so the next queued
        // notification opens at once instead of waiting for the poller.
        PushNotificationManager.GetNextNotification();
    }

    private void OnFriendAcceptedConfirmation(OverlayPopup.eResponse response)
    {
        // Only notifications from the message service trigger a refresh, and only on the home
        // screen or while hosting a friends game on the multiplayer or player settings screen.
        if (!this.internalNotification)
        {
            if (UIManager.current.state == BaseScreen.eState.home || (Config.setupGameType == Config.eGameSetupType.friendsHost &&
                (UIManager.current.state == BaseScreen.eState.multiplayerGames || UIManager.current.state == BaseScreen.eState.settingsPlayers)))
            {
                RiskUser.CheckForFriendAndInviteChanges(null);
            }
        }

        this.showingNotification = false;
        PushNotificationManager.GetNextNotification();
    }

    /// <summary>
    /// Confirming during a game asks a second question, about leaving the game, before anything
    /// happens. Confirming elsewhere, and every other response, goes straight to
    /// OnGameDoubleConfirmation.
    /// </summary>
    private void OnGameConfirmation(OverlayPopup.eResponse response)
    {
        Debug.Log(">> A.) OnGameConfirmation: " + response.ToString());

        if (response == OverlayPopup.eResponse.confirm) {
            if (UIManager.current.state == BaseScreen.eState.game) {
                UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnGameDoubleConfirmation, Data.copy.popup_gameExitGame);
            } else {
                this.OnGameDoubleConfirmation(OverlayPopup.eResponse.confirm);
            }
        } else {
            this.OnGameDoubleConfirmation(response);
        }
    }

    private void OnGameDoubleConfirmation(OverlayPopup.eResponse response)
    {
        Debug.Log(">> B.) OnGameDoubleConfirmation: " + response.ToString());

        if (response == OverlayPopup.eResponse.confirm)
        {
            // A running game is quit and the network is left and then disconnected before joining
            // the invited game.
            if (UIManager.current.state == BaseScreen.eState.game)
            {
                Debug.Log("OnGameDoubleConfirmation: Quitting current game");

                GameManager.Quit();
                NetworkManager.Leave(false);
                NetworkManager.Disconnect();

                Settings.gameInProgress = false;
            }

            // The invited game is identified by the "gK" value from the parsed payload.
            UIManager.multiplayerGames.JoinAfterInvite((string)data["gK"]);

            if (UIManager.current.state != BaseScreen.eState.multiplayerGames || !MultiplayerGamesScreen.isFriendsMode)
            {
                Config.setupGameType = Config.eGameSetupType.friendsJoin;
                MultiplayerGamesScreen.isFriendsMode = true;
                UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);
            }
        }
        else if (response == OverlayPopup.eResponse.reject)
        {
            // Rejecting sends the rejection for the same "gK" game key and closes the spinner. A
            // timeout only closes the spinner.
            RiskUser.RejectGameInvite(null, (string)data["gK"]);
            UIManager.overlay.spinner.Close();
        }
        else if (response == OverlayPopup.eResponse.timeout)
        {
            UIManager.overlay.spinner.Close();
        }

        if (!this.internalNotification)
        {
            if (UIManager.current.state == BaseScreen.eState.home || (Config.setupGameType == Config.eGameSetupType.friendsHost &&
                (UIManager.current.state == BaseScreen.eState.multiplayerGames || UIManager.current.state == BaseScreen.eState.settingsPlayers)))
            {
                RiskUser.CheckForFriendAndInviteChanges(null);
            }
        }

        // Every response path ends here, releasing the popup slot and chaining to the next
        // notification.
        this.showingNotification = false;
        PushNotificationManager.GetNextNotification();
    }
}
