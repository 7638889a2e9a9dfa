/*
 * Runs the sign-up and login screen. Enter shows one of two button panels, chosen by
 * RiskUser.IsAdult. Only the adult panel has Facebook and Google Play buttons. Each of these
 * records the network in lastNetworkAttempt, opens a spinner and logs in. The result then passes
 * through OnLinkedAccount, a push-token request and GoToNextScreen, which leads to avatar creation
 * or home. Error 21 logs the user out and repeats the last social login once. The help button
 * walks a chain of tooltips, each opened from the previous one's close callback.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Ui_createProfile : Ui
{
	/// <summary>
	/// Hosts the login form shown in the createProfileLogin tray that both panels' login buttons
	/// open.
	/// </summary>
	private UiModule_login moduleLogin;

	private GameObject over13;

	private GameObject under13;

	/// <summary>
	/// Set by a social button, reset to None on Enter, and read and cleared by OnLogoutReturned to
	/// choose which login to repeat.
	/// </summary>
	private RiskUser.SocialNetworkID lastNetworkAttempt;

	public Ui_createProfile()
		: base(eState.createProfile, useAvatar: false, optimisedMode: true)
	{
	}

	public override void Init()
	{
		base.Init();
		moduleLogin = CreateModule<UiModule_login>("moduleLogin");
		AddTray(Ui_BaseTray.eTray.createProfileLogin, moduleLogin, isReEnterTray: true, moduleLogin.go);
		over13 = Get<Transform>("Over13").gameObject;
		// Only the Over13 and Under13 panels are used, so the TvOS variant is removed.
		Object.Destroy(Get<Transform>("Over13TvOS").gameObject);
		under13 = Get<Transform>("Under13").gameObject;
		Get<Button>(under13, "btnSignUp").onClick.AddListener(delegate
		{
			Ui_createProfileName.addingNameToExistingAccount = false;
			UiManager.Goto(eState.createProfileName);
			Data.audio.sfx_UiSignUpButton.Play();
		});
		Get<Button>(under13, "btnLogin").onClick.AddListener(delegate
		{
			OpenTray(Ui_BaseTray.eTray.createProfileLogin);
		});
		Get<Button>(over13, "btnSignUp").onClick.AddListener(delegate
		{
			Ui_createProfileName.addingNameToExistingAccount = false;
			UiManager.Goto(eState.createProfileName);
		});
		Get<Button>(over13, "btnLogin").onClick.AddListener(delegate
		{
			OpenTray(Ui_BaseTray.eTray.createProfileLogin);
		});
		Get<Button>(over13, "btnConnectFacebook").onClick.AddListener(delegate
		{
			lastNetworkAttempt = RiskUser.SocialNetworkID.Facebook;
			UiManager.overlay.spinner.Open(closable: true, quittable: true, Data.copy.ui_createProfile_spinner_logIn);
			RiskUser.LoginFacebook(OnLinkedAccount, false, true);
		});
		// The Apple button gets no listener and is hidden.
		Get<Button>(over13, "btnConnectApple").gameObject.SetActive(value: false);
		Get<Button>(over13, "btnConnectGoogle").onClick.AddListener(delegate
		{
			lastNetworkAttempt = RiskUser.SocialNetworkID.GooglePlay;
			UiManager.overlay.spinner.Open(closable: true, quittable: true, Data.copy.ui_createProfile_spinner_logIn);
			RiskUser.LoginGooglePlay(OnLinkedAccount, false, false);
		});
	}

	public override void Enter()
	{
		base.Enter();
		SetBackButtonVisibility(visible: false);
		SetNextButtonVisibility(visible: false);
		lastNetworkAttempt = RiskUser.SocialNetworkID.None;
		over13.SetActive(RiskUser.IsAdult);
		under13.SetActive(!RiskUser.IsAdult);
		// The flag is written only for adults and only while it is still false.
		if (RiskUser.IsAdult && !Settings.Get("register_install", defaultVal: false))
		{
			Settings.Set("register_install", value: true);
		}
		Data.tracking.t_Sign_Up.LogScreen(new Dimension[]
		{
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		}, null);
		hoverManager.SetFocus();
	}

	public override void OnBackButtonPressed()
	{
		// Back returns to the age screen.
		UiManager.Goto(eState.age);
	}

	public override void AndroidBackButton()
	{
		// The Android hardware back button quits the app instead of navigating.
		QuitApp();
	}

	public override void HandleError(int errorCode)
	{
		// Codes 923, 924/141 and 925 open the same connection-error popup, labelled with the
		// Facebook, Google Play or Game Center button text.
		if (errorCode == 923)
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnFacebook.copy, errorCode);
		}
		else if (errorCode == 924 || errorCode == 141)
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGooglePlay.copy, errorCode);
		}
		else if (errorCode == 925)
		{
			UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGameCenter.copy, errorCode);
		}
		else if (errorCode == 21)
		{
			// Error 21 logs out first; OnLogoutReturned then repeats the last social login.
			RiskUser.Logout(OnLogoutReturned);
		}
		else
		{
			base.HandleError(errorCode);
		}
	}

	private void OnLogoutReturned(DServerApi item, int error)
	{
		if (error >= 0)
		{
			// A failed logout that returns 21 goes to the base handler, because passing it back
			// through this HandleError would start another logout.
			if (error == 21)
				base.HandleError(error);
			else
				HandleError(error);
			return;
		}
		// With None (no social attempt since Enter, or a retry already made) no case matches, so
		// the logout ends without a retry.
		RiskUser.SocialNetworkID attempt = lastNetworkAttempt;
		// Cleared before the retry, so a second error 21 from the retried login leads to a logout
		// that finds None.
		lastNetworkAttempt = RiskUser.SocialNetworkID.None;
		switch (attempt)
		{
		case RiskUser.SocialNetworkID.Facebook:
			RiskUser.LoginFacebook(OnLinkedAccount, false, true);
			break;
		case RiskUser.SocialNetworkID.GooglePlay:
			RiskUser.LoginGooglePlay(OnLinkedAccount, false, false);
			break;
		case RiskUser.SocialNetworkID.GameCenter:
			RiskUser.LoginGameCenter(OnLinkedAccount, false);
			break;
		}
	}

	private void OnLinkedAccount(DServerApi item, int error)
	{
		Debug.Log("Account linked. Facebook: " + RiskUser.HasFacebook + " Google: " + RiskUser.HasGooglePlay + " GameCenter: " + RiskUser.HasGameCenter);
		// Errors use codes of 0 and up; success is signalled by a negative code.
		if (error >= 0)
		{
			Debug.Log("Error");
			HandleError(error);
			UiManager.overlay.spinner.Close();
		}
		else if (RiskUser.UserID == 0L)
		{
			Debug.Log("Not logged in");
			UiManager.overlay.spinner.Close();
		}
		else
		{
			Debug.Log("Get push token");
			// The push token is requested before leaving, and OnPushTokenChecked moves on whatever
			// its outcome.
			RiskUser.GetPushToken(onlyIfAllowed: false, OnPushTokenChecked);
		}
	}

	private void OnPushTokenChecked(DServerApi item, int error)
	{
		UiManager.overlay.spinner.Close();
		if (error >= 0)
		{
			HandleError(error);
		}
		// Navigation goes ahead even after a push-token error.
		GoToNextScreen();
	}

	private void GoToNextScreen()
	{
		Debug.Log("Logged in");
		UiManager.overlay.spinner.Close();
		// New accounts go on to avatar creation; existing accounts go straight home.
		if (RiskUser.NewUser)
		{
			UiManager.Goto(eState.createProfileAvatar);
		}
		else
		{
			UiManager.Goto(eState.home);
		}
	}

	public override void OnHelpPressed()
	{
		OnHelpPressed(0f);
	}

	/// <summary>
	/// The public override always passes 0, so the tour starts at once; a positive delay would
	/// defer it with DOVirtual.DelayedCall.
	/// </summary>
	private void OnHelpPressed(float delay)
	{
		if (delay > 0f)
		{
			DOVirtual.DelayedCall(delay, OnHelpFacebook);
		}
		else
		{
			OnHelpFacebook();
		}
	}

	private void OnHelpFacebook()
	{
		// Adults see the Facebook tip, then Google Play, then the login tip as each tooltip
		// closes. Under-13 users skip straight to the login tip.
		if (RiskUser.IsAdult)
		{
			UiManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginFacebook, Get<RectTransform>(over13, "btnConnectFacebook"), 0f, UiModule_tooltip.eEdge.top);
			UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpGooglePlay);
		}
		else
		{
			OnHelpRiskLogin();
		}
	}

	private void OnHelpGooglePlay()
	{
		if (RiskUser.IsAdult)
		{
			UiManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginGoogle, Get<RectTransform>(over13, "btnConnectGoogle"), 0f, UiModule_tooltip.eEdge.topOrBottom);
			UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpGamecenter);
		}
		else
		{
			OnHelpRiskLogin();
		}
	}

	private void OnHelpGamecenter()
	{
		// Any tooltip opened by this screen's buttons has already been closed, so the chain ends
		// with the login tip.
		OnHelpRiskLogin();
	}

	private void OnHelpRiskLogin()
	{
		if (RiskUser.IsAdult)
		{
			UiManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginRISK, Get<RectTransform>(over13, "btnLogin"), 0f, UiModule_tooltip.eEdge.topOrBottom);
		}
		else
		{
			UiManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginRISKU13, Get<RectTransform>(under13, "btnLogin"), 0f, UiModule_tooltip.eEdge.topOrBottom);
		}
	}
}
