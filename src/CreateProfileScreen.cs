/*
 * Shows the first sign-up screen. It offers a new account, login to an existing account through a
 * tray, or, for adults, a social login that depends on the platform. Enter shows the adult or
 * under-13 panel from RiskUser.IsAdult. A social login goes through OnLinkedAccount and a push
 * token check, then to the avatar screen for a new user or home otherwise. Error 21 logs out and
 * replays the last social login, and the help button opens a chain of tooltips, each opening the
 * next when closed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class CreateProfileScreen : BaseScreen
{
	private SettingsLogin _moduleLogin;

	private GameObject _over13;
	private GameObject _under13;

	/// <summary>
	/// Remembers which social login was started so OnLogoutReturned can retry it after error 21;
	/// None means there is nothing to retry.
	/// </summary>
	private RiskUser.SocialNetworkID _lastNetworkAttempt;

	public CreateProfileScreen() : base(eState.createProfile, false, true) { }
    
    public override void Init()
    {
	    base.Init();

	    this._moduleLogin = CreateModule<SettingsLogin>("moduleLogin");
	    AddTray(BaseTray.eTray.createProfileLogin, this._moduleLogin, true, this._moduleLogin.go);

		/* Platform specific */
	    if (Platform.isTvOS)
	    {
			// tvOS uses its own adult panel; the unused one is destroyed so only one set of adult
			// buttons exists.
			_over13 = Get<Transform>("Over13TvOS").gameObject;
			UnityEngine.Object.Destroy(Get<Transform>("Over13").gameObject);
		}
	    else
	    {
			_over13 = Get<Transform>("Over13").gameObject;
			UnityEngine.Object.Destroy(Get<Transform>("Over13TvOS").gameObject);
		}

		_under13 = Get<Transform>("Under13").gameObject;

		BaseCore.Get<Button>(_under13, "btnSignUp").onClick.AddListener(() =>
		{
			// Clearing the flag makes the name screen create a new account rather than name an
			// existing one.
			CreateProfileNameScreen.addingNameToExistingAccount = false;

			UIManager.Goto(BaseScreen.eState.createProfileName);
			Data.audio.sfx_UiSignUpButton.Play();
		});
		BaseCore.Get<Button>(_under13, "btnLogin").onClick.AddListener(() =>
		{
			OpenTray(BaseTray.eTray.createProfileLogin);
		});
		BaseCore.Get<Button>(_over13, "btnSignUp").onClick.AddListener(() =>
		{
			CreateProfileNameScreen.addingNameToExistingAccount = false;

			UIManager.Goto(BaseScreen.eState.createProfileName);
		});
		BaseCore.Get<Button>(_over13, "btnLogin").onClick.AddListener(() =>
		{
			OpenTray(BaseTray.eTray.createProfileLogin);
		});

		/* Platform specific */
		if (!Platform.isTvOS)
		{
			// Facebook login is wired on every platform except tvOS.
			BaseCore.Get<Button>(_over13, "btnConnectFacebook").onClick.AddListener(() =>
			{
				_lastNetworkAttempt = RiskUser.SocialNetworkID.Facebook;
				UIManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);
				RiskUser.LoginFacebook(OnLinkedAccount, false, true);
			});
		}
		if(Platform.isAndroid)
		{
			// Android hides the Apple button and logs in through Google Play.
			BaseCore.Get<Button>(_over13, "btnConnectApple").gameObject.SetActive(false);

			BaseCore.Get<Button>(_over13, "btnConnectGoogle").onClick.AddListener(() =>
			{
				_lastNetworkAttempt = RiskUser.SocialNetworkID.GooglePlay;
				UIManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);
				RiskUser.LoginGooglePlay(OnLinkedAccount, false, false);
			});
		}
		else if(Platform.isIOS || Platform.isTvOS)
		{
			if (!Platform.isTvOS)
			{
				BaseCore.Get<Button>(_over13, "btnConnectGoogle").gameObject.SetActive(false);
			}

			// iOS and tvOS log in through Game Center.
			BaseCore.Get<Button>(_over13, "btnConnectApple").onClick.AddListener(() =>
			{
				_lastNetworkAttempt = RiskUser.SocialNetworkID.GameCenter;
				UIManager.overlay.spinner.Open(true, true, Data.copy.ui_createProfile_spinner_logIn);
				RiskUser.LoginGameCenter(OnLinkedAccount, false);
			});
		}
		/* END Platform specific */
		
    }

    public override void Enter()
    {
	    base.Enter();

		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);

		_lastNetworkAttempt = RiskUser.SocialNetworkID.None;

		// Only one panel is active, chosen from the age the player gave earlier.
		_over13.SetActive(RiskUser.IsAdult);
		_under13.SetActive(!RiskUser.IsAdult);

		// Marks the install as registered the first time an adult reaches this screen.
		if(RiskUser.IsAdult && !Settings.Get<bool>("register_install", false))
		{
			Settings.Set<bool>("register_install", true);
		}

		Data.tracking.t_Sign_Up.LogScreen(new Dimension[]{
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), 
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
		});

	    hoverManager.SetFocus();

		// On the first tvOS visit, the help tooltips open by themselves after 0.25 seconds.
		if (Platform.isTvOS && !Settings.hasSeenCreateAccountTip)
		{
			Settings.hasSeenCreateAccountTip = true;

			OnHelpPressed(0.25f);
		}
    }

    public override void OnBackButtonPressed()
    {
	    UIManager.Goto(BaseScreen.eState.age);
    }

    /// <summary>
    /// The Android back key quits here instead of returning to the age screen.
    /// </summary>
    public override void AndroidBackButton()
    {
	    this.QuitApp();
    }

    /// <summary>
    /// Sign-in failures for Facebook, Google Play and Game Center share one popup text with the
    /// network name filled in; 141 also uses the Google Play wording.
    /// </summary>
    public override void HandleError(int errorCode)
    {
	    //Invalid facebook signing
	    if(errorCode == 923)
	    {
		    UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnFacebook.copy, errorCode);
	    }
	    //Invalid Google signing / Account already linked
	    else if(errorCode == 924 || errorCode == 141)
	    {
		    UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGooglePlay.copy, errorCode);
	    }
	    //Invalid Apple signing
	    else if(errorCode == 925)
	    {
		    UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGameCenter.copy, errorCode);
	    }
	    //Incorect password or internal error
	    else if(errorCode == 21)
	    {
		    RiskUser.Logout(OnLogoutReturned);
	    }
	    else
	    {
		    base.HandleError(errorCode);
	    }
    }

	private void OnLogoutReturned(DServerApi item, int error)
	{
		// A second code 21 goes straight to the base handler, so no further logout is started.
		// After a successful logout, the stored network is cleared and its login is run again;
		// with None, nothing happens.
		if(error >= 0)
		{
			if(error == 21)
				base.HandleError(error);
			else
				HandleError(error);
		}
		else
		{
			RiskUser.SocialNetworkID attempt = _lastNetworkAttempt;
			_lastNetworkAttempt = RiskUser.SocialNetworkID.None;
			switch(attempt)
			{
				case RiskUser.SocialNetworkID.Facebook: RiskUser.LoginFacebook(OnLinkedAccount, false, true); break;
				case RiskUser.SocialNetworkID.GooglePlay: RiskUser.LoginGooglePlay(OnLinkedAccount, false, false); break;
				case RiskUser.SocialNetworkID.GameCenter: RiskUser.LoginGameCenter(OnLinkedAccount, false); break;
			}
		}
	}

	private void OnLinkedAccount(DServerApi item, int error)
	{
		Debug.Log("Account linked. Facebook: "+RiskUser.HasFacebook+ " Google: "+RiskUser.HasGooglePlay+ " GameCenter: "+RiskUser.HasGameCenter);

		if(error >= 0)
		{
			Debug.Log("Error");
			this.HandleError(error);
			UIManager.overlay.spinner.Close();
			return;
		}
		
		//No logged in user exists, meaning a user probably logged in with facebook and is using this login flow. Don't move on in login flow.
		if(RiskUser.UserID == 0)
		{
			Debug.Log("Not logged in");
			UIManager.overlay.spinner.Close();
			
			return;
		}

		Debug.Log("Get push token");
		// Reached only when a user ID exists; the push token callback then closes the spinner and
		// leaves the screen.
		RiskUser.GetPushToken(false, this.OnPushTokenChecked);
	}

	private void OnPushTokenChecked(DServerApi item, int error)
	{
		Debug.Log("ON PUSH TOKEN CHECKED");
		UIManager.overlay.spinner.Close();

		// An error here is reported, but navigation still goes ahead.
		if(error >= 0)
		{
			HandleError(error);
		}

		this.GoToNextScreen();
	}

	private void GoToNextScreen()
	{
		Debug.Log("Logged in");
		UIManager.overlay.spinner.Close();

		// New users go on to pick an avatar; returning users go home.
		if(RiskUser.NewUser)
		{
			UIManager.Goto(BaseScreen.eState.createProfileAvatar);
		}
		else
		{
			UIManager.Goto(BaseScreen.eState.home);
		}
	}

	public override void OnHelpPressed()
    {
	    OnHelpPressed(0f);
    }

	/// <summary>
	/// A positive delay defers the first tooltip through DOTween; zero opens it at once.
	/// </summary>
	private void OnHelpPressed(float delay)
    {
	    if (delay > 0)
	    {
		    DOVirtual.DelayedCall(delay, OnHelpFacebook);
	    }
	    else
	    {
		    OnHelpFacebook();
	    }
	}

    /// <summary>
    /// Tooltips chain through their closed callbacks: Facebook, Google Play, Game Center, then the
    /// login button. Steps that do not apply are skipped: tvOS starts at Game Center, iOS skips
    /// Google Play, Android skips Game Center, and under-13 players go straight to the login
    /// tooltip.
    /// </summary>
    private void OnHelpFacebook()
    {
	    if(RiskUser.IsAdult)
	    {
		    if (Platform.isTvOS)
		    {
			    OnHelpGamecenter();
			    return;
		    }

		    UIManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginFacebook, BaseCore.Get<RectTransform>(_over13, "btnConnectFacebook"), 0f, OverlayTooltip.eEdge.top);
		    UIManager.overlay.tooltip.SetTooltipClosedCallback(this.OnHelpGooglePlay);
	    }
	    else
	    {
			OnHelpRiskLogin();
	    }
    }

    private void OnHelpGooglePlay()
    {
	    if(Platform.isIOS)
	    {
		    OnHelpGamecenter();
		    return;
	    }

		if(RiskUser.IsAdult)
	    {
		    UIManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginGoogle, BaseCore.Get<RectTransform>(_over13, "btnConnectGoogle"), 0f, OverlayTooltip.eEdge.topOrBottom);
		    UIManager.overlay.tooltip.SetTooltipClosedCallback(this.OnHelpGamecenter);
	    }
		else
		{
	        OnHelpRiskLogin();
		}
    }

    private void OnHelpGamecenter()
    {
	    if (Platform.isAndroid)
	    {
		    OnHelpRiskLogin();
		    return;
	    }
	    else
	    {
		    if(RiskUser.IsAdult)
		    {
			    UIManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginApple, BaseCore.Get<RectTransform>(_over13, "btnConnectApple"), 0f, OverlayTooltip.eEdge.topOrBottom);
			    UIManager.overlay.tooltip.SetTooltipClosedCallback(this.OnHelpRiskLogin);
		    }
		    else
		    {
		        OnHelpRiskLogin();
		    }
	    }
    }

    private void OnHelpRiskLogin()
    {
	    if(RiskUser.IsAdult)
	    {
		    UIManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginRisk, BaseCore.Get<RectTransform>(_over13, "btnLogin"), 0f, OverlayTooltip.eEdge.topOrBottom);
	    }
	    else
	    {
		    // Under-13 players get their own tooltip text, pointing at the login button on their
		    // panel.
		    UIManager.overlay.tooltip.Open(Data.tooltip.tip_createAccountLoginRiskU13, BaseCore.Get<RectTransform>(_under13, "btnLogin"), 0f, OverlayTooltip.eEdge.topOrBottom);
	    }
    }
}
