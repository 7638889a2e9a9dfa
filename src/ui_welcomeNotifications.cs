/*
 * Registration step about push notifications. Enter logs tracking, shows only the next button and
 * marks notifications as requested. For adults, next opens a native dialog. Continue requests the
 * push token; any other answer turns notifications off in the user settings. Both paths end in
 * GoToNextScreen, which completes registration and goes home.
 */
using UnityEngine;
using UnityEngine.UI;
using MiniJSON;
using I2.Loc;

[RequireComponent(typeof(UIScreen))]
public class Ui_welcomeNotifications : Ui
{
	public Ui_welcomeNotifications() : base(eState.welcomeNotifications, false, false)
	{}

	public override void Enter()
    {
        base.Enter();

        Data.tracking.t_Push_Notifications.LogScreen(
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
        );

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(true);
        
		RiskUser.hasRequestedNotifications = true;
	}

	public override void OnNextButtonPressed()
	{
		base.OnNextButtonPressed();

		//try to receive push token if we are an adult
		if(RiskUser.IsAdult)
			GetPushNotificationToken();
	}

	void GetPushNotificationToken()
	{
		// The copy must hold at least four newline-separated parts, passed in order as the
		// dialog's four arguments; fewer parts throw an IndexOutOfRangeException.
		string[] dialogueText = Data.copy.ui_enableNotifications_requestsAlert.copy.Split('\n');
		AndroidDialog.Create(dialogueText[0], dialogueText[1], dialogueText[2], dialogueText[3]).ActionComplete += OnPushNotificationMessageDismissed;
	}

	void GoToNextScreen(DServerApi item, int error)
	{
		RiskUser.SetRegistrationComplete();
		UiManager.Goto(eState.home, true);
	}

	void OnPushNotificationMessageDismissed(AndroidDialogResult result)
	{
		if(result == AndroidDialogResult.CONTINUE)
		{
			RiskUser.GetPushToken(true, GoToNextScreen);
		}
		else
		{
			RiskUser.pushNotifications = false;
			RiskUser.UpdateUserSettings(GoToNextScreen, false);
		}
	}

	public override void AndroidBackButton()
	{
		QuitApp();
	}
}
