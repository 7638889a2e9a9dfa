/*
 * Handles the notification opt-in step of the welcome flow. Enter logs the screen, shows only the
 * next button and marks notifications as requested. On next, adults see a dialog. Yes fetches a
 * push token, and no turns push notifications off and saves settings. Either way, registration is
 * then completed and the player goes home. For other users, only the base next handling runs.
 */
using UnityEngine; using UnityEngine.UI;

public class WelcomeNotificationsScreen : BaseScreen {

    public WelcomeNotificationsScreen() : base(eState.welcomeNotifications, false, false) {
    }

    public override void Enter() {
        base.Enter();
        Data.tracking.t_Push_Notifications.LogScreen(
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        );

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(true);
		RiskUser.hasRequestedNotifications = true;
    }

    public override void OnNextButtonPressed() {
        base.OnNextButtonPressed();
        if (RiskUser.IsAdult)
            GetPushNotificationToken();
    }

    private void GetPushNotificationToken() {
        // The copy must contain at least four newline-separated parts, which become the dialog's
        // four arguments.
        var copy = Data.copy.ui_enableNotifications_requestsAlert.copy.Split('\n');
        AndroidDialog.Create(copy[0], copy[1], copy[2], copy[3]).ActionComplete += OnPushNotificationMessageDismissed;
    }

    /// <summary>
    /// This is the completion callback for both answers. It ignores the item and error, so
    /// registration completes even when the call reports an error.
    /// </summary>
    private void GoToNextScreen(DServerApi item, int error) {
        RiskUser.SetRegistrationComplete();
        UIManager.Goto(eState.home, true, true);
    }

    private void OnPushNotificationMessageDismissed(AndroidDialogResult result) {
        if (result == AndroidDialogResult.YES) {
            RiskUser.GetPushToken(true, GoToNextScreen);
        }
        else {
            RiskUser.pushNotifications = false;
            RiskUser.UpdateUserSettings(GoToNextScreen, alsoIncludeName: false);
        }
    }

    public override void AndroidBackButton() {
        QuitApp();
    }
}
