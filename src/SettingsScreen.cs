/*
 * Runs the settings screen. Init looks up each section under the scroll content and wires its
 * controls once. Enter reloads every control from RiskUser, Settings, Sfx and DTranslation each
 * time the screen opens. Account choices (name source, request levels, push, discovery, language)
 * stay in fields until the back button runs the Exit* helpers, which copy them to RiskUser and set
 * settingsChanged so one UpdateUserSettings call goes out before leaving. Device options such as
 * volume, vibration, end-phase confirmation and territory names are written straight to Sfx or
 * Settings as the control moves. Help, legal and name-creation buttons reuse the back-button path,
 * and flags choose where it lands.
 */
using UnityEngine.UI;
using UnityEngine;

using TMPro;

using DG.Tweening;

using UnityEngine.EventSystems;
using UnityEngine.Events;

public class SettingsScreen : BaseScreen {

	public SettingsScreen():base(eState.settings, true, false) {}

	/// <summary>
	/// Static, so it keeps its value while the user is on the name-creation screen and is still set
	/// when this screen is entered again. SetRiskName sets it. OnSettingsChangedCallback reads it
	/// to route, and EnterRiskName clears it.
	/// </summary>
	private static bool addingRiskName;

	/// <summary>
	/// Starts true so that change events from the discovery toggle are ignored until
	/// EnterDiscoverGames has written the stored value into it.
	/// </summary>
	private bool ignoreDiscoverGamesChange = true;

	/// <summary>
	/// Static flag that sends the back button to the profile screen instead of home. Exit and
	/// OnSettingsChangedCallback clear it, so it lasts for one visit only.
	/// </summary>
	public static bool fromProfile = false;

	/// <summary>
	/// Cleared on every Enter. Set by any Exit* helper whose value differs from RiskUser, and it
	/// decides whether the back button sends a server update.
	/// </summary>
	private bool settingsChanged;
	/// <summary>
	/// Set by ChangeLanguage just before it calls Enter again, so that pass keeps the scroll
	/// position. EnterLanguage clears it.
	/// </summary>
	private bool languageChanged;

	/// <summary>
	/// Every section field must be assigned before the Init* calls below, because each Init* helper
	/// looks up its controls inside its own section object.
	/// </summary>
	public override void Init () {
		base.Init ();

		scrollPanel = Get<ScrollRect>("scrollRect");

		scrollContent = Get<Transform>("scrollRect/scrollContent").gameObject;

		sectionAccount = BaseCore.Get<Transform>(scrollContent, "sectionAccount").gameObject;
		sectionScreenPad = BaseCore.Get<Transform>(scrollContent, "sectionScreenPadding").gameObject;
		sectionRiskName = BaseCore.Get<Transform>(scrollContent, "sectionRiskName").gameObject;
		sectionPassword = BaseCore.Get<Transform>(scrollContent, "sectionPassword").gameObject;
		sectionUserName = BaseCore.Get<Transform>(scrollContent, "sectionUserName").gameObject;
		sectionRequestsOver13 = BaseCore.Get<Transform>(scrollContent, "sectionRequestsOver13").gameObject;
		sectionRequestsUnder13 = BaseCore.Get<Transform>(scrollContent, "sectionRequestsUnder13").gameObject;
		sectionPushNotifications = BaseCore.Get<Transform>(scrollContent, "sectionPushNotifications").gameObject;
		sectionDiscoverGames = BaseCore.Get<Transform>(scrollContent, "sectionDiscoverGames").gameObject;
		sectionEndPhase = BaseCore.Get<Transform>(scrollContent, "sectionEndPhase").gameObject;
		sectionTurnVibration = BaseCore.Get<Transform>(scrollContent, "sectionTurnVibration").gameObject;
		sectionTerritoryNames = BaseCore.Get<Transform>(scrollContent, "sectionTerritoryNames").gameObject;
		sectionRestorePurchases = BaseCore.Get<Transform>(scrollContent, "sectionRestorePurchases").gameObject;
        sectionRedeemCode = BaseCore.Get<Transform>(scrollContent, "sectionRedeemCode").gameObject;
        sectionLanguage = BaseCore.Get<Transform>(scrollContent, "sectionLanguage").gameObject;
		sectionUserID = BaseCore.Get<Transform>(scrollContent, "sectionUserID").gameObject;

		// Each Init* helper attaches listeners once per screen instance. The values shown are
		// loaded later by the matching Enter* helpers.
		InitSfx();
		InitPadding();
		InitAccount();
		InitRiskName();
		InitPassword();
		InitUserName();
		InitRequests();
		InitPushNotifications();
		InitDiscoverGames();
		InitEndPhase();
		InitTurnVibration();
		InitTerritoryNames();
		InitHelp();
		InitRestorePurchases();
		InitRedeemCode();
		InitLanguage();
		InitLogout();
		InitLegal();
		InitCredits();



		// Every Tooltip under the screen, inactive ones included, gets an anchored x of 100. The y
		// value is kept.
		foreach (Tooltip ui in this.GetComponentsInChildren<Tooltip>(true))
		{
			RectTransform rt = ui.GetComponent<RectTransform>();
			Vector2 temp2 = rt.anchoredPosition;
			temp2.x = 100f;
			rt.anchoredPosition = temp2;

		}

		// Every SlideToggle, inactive ones included, is pinned to anchored x 0 in the same way.
		foreach (SlideToggle ui in this.GetComponentsInChildren<SlideToggle>(true))
		{
			RectTransform rt = ui.GetComponent<RectTransform>();
			Vector2 temp2 = rt.anchoredPosition;
			temp2.x = 0f;
			rt.anchoredPosition = temp2;
		}
	}

	ScrollRect scrollPanel;
	GameObject scrollContent;

	GameObject sectionAccount;
	GameObject sectionScreenPad;
	GameObject sectionRiskName;
	GameObject sectionPassword;
	GameObject sectionUserName;
	GameObject sectionRequestsOver13;
	GameObject sectionRequestsUnder13;
	GameObject sectionPushNotifications;
	GameObject sectionDiscoverGames;
	GameObject sectionEndPhase;
    GameObject sectionTurnVibration;
    GameObject sectionTerritoryNames;
	GameObject sectionRestorePurchases;
	GameObject sectionRedeemCode;
	GameObject sectionLanguage;
	GameObject sectionUserID;

	/// <summary>
	/// Runs on every entry and again after each language step. It sets section visibility from the
	/// user's state, loads each control, then does tracking and the base entry.
	/// </summary>
	public override void Enter () {

		UIManager.overlay.title.Open(Data.copy.Ui_settings_title);
		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		UIManager.overlay.cast.SetVisible(true);
		settingsChanged = false;
		
		// A language step re-enters without resetting the scroll. Otherwise the scroll is reset
		// only when arriving from the home or profile screen.
		if(!languageChanged)
		{
			if(UIManager.last == BaseScreen.eState.home || UIManager.last == BaseScreen.eState.profile)
			{
				this.ResetScroll();
			}

		}

		// Sections are shown or hidden before the Enter* helpers run. Adults get account, name,
		// over-13 requests, push and discovery. Others get the under-13 request toggles. The
		// password and name-creation sections are exclusive on HasRiskAccount.
		sectionScreenPad.SetActive(false);
		sectionAccount.SetActive(RiskUser.IsAdult);
		sectionRiskName.SetActive(!RiskUser.HasRiskAccount);
		sectionPassword.SetActive(RiskUser.HasRiskAccount);
		sectionUserName.SetActive(RiskUser.IsAdult);
		sectionRequestsOver13.SetActive(RiskUser.IsAdult);
		sectionPushNotifications.SetActive(RiskUser.IsAdult);
		sectionDiscoverGames.SetActive(RiskUser.IsAdult);
		sectionRequestsUnder13.SetActive(!RiskUser.IsAdult);
		sectionRestorePurchases.SetActive(false);
		EnterSfx();
		EnterAccount();
		EnterRiskName();
		EnterPassword();
		EnterUserName();
		EnterRequests ();
		EnterPushNotifications();
		EnterDiscoverGames();
		EnterEndPhase();
		EnterTurnVibration();
		EnterTerritoryNames();
		EnterRedeemCode();
		EnterLanguage();
		EnterUserID();
		// The counter rises once per entry while it is under 10. Example: entries 1 and 2 give 1
		// and 2. Entry 3 gives 3, which is bumped to 10 and opens the scroll tip, so the tip shows
		// at most once. Exit can also push the counter to 10 first, and then the tip never shows.
		if(Settings.settingsScrollingTipCounter<10){
			Settings.settingsScrollingTipCounter++;
			if(Settings.settingsScrollingTipCounter == 3){
				Settings.settingsScrollingTipCounter = 10;
				UIManager.overlay.tooltip.Open (Get<RectTransform>("scrollTipAnchor"), Data.tooltip.tip_scrollSettings, 0.5f, OverlayTooltip.eEdge.top);

			}
		}

		# region Tracking
		Data.tracking.t_Settings.LogScreen(
			new Dimension[] {
				Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
				Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
			},
			null
		);

		#endregion Tracking

		base.Enter ();
		hoverManager.AddAutoScroll (scrollPanel);
		
		// One second after entry the back button is hidden and shown again. After five seconds
		// CheckBackButton shows it only if no tray is open.
		DOVirtual.DelayedCall(1f, delegate()
		{
			SetBackButtonVisibility(false);
			SetBackButtonVisibility(true);
		});
		DOVirtual.DelayedCall(5f, delegate()
		{
			CheckBackButton();
		});
	}

	/// <summary>
	/// Shows the back button only when no tray is open, so it never appears over a password or
	/// redeem-code tray.
	/// </summary>
	private void CheckBackButton()
	{
		if(currentTray == BaseTray.eTray.none)
			SetBackButtonVisibility(true);
	}

	/// <summary>
	/// Stops any scroll momentum and moves the content back to the top anchor.
	/// </summary>
	private void ResetScroll()
	{
		scrollPanel.velocity = Vector2.zero;
		scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Clears fromProfile for the next visit. If the scroll tip has not been shown yet and the
	/// content was scrolled beyond a local y of 1000, the user has found the scroll alone, so the
	/// counter is set to 10 and the tip is never opened.
	/// </summary>
	public override void Exit (eState stateNext, bool isCloseTray) {
		fromProfile = false;
		if(Settings.settingsScrollingTipCounter<10)
		{
			if(scrollContent.transform.localPosition.y > 1000f)
				Settings.settingsScrollingTipCounter = 10;

		}
		base.Exit (stateNext, isCloseTray);

	}

	/// <summary>
	/// Commits edits and leaves. When RiskUser.isLoggedIn is false, only the sound plays and the
	/// screen stays open. The help, legal and name-creation buttons also call this, so their edits
	/// are saved too.
	/// </summary>
	public override void OnBackButtonPressed () {
		Data.audio.sfx_UiBackButton.Play();
		if(RiskUser.isLoggedIn)
		{
			// Each helper compares its held value with RiskUser, copies it over if it differs and
			// sets settingsChanged. ExitAccount only removes the account listener.
			ExitAccount();
			ExitUserName();
			ExitRequests();
			ExitPushNotifications();
			ExitDiscoverGames();
			ExitLanguage();
			
			// With changes, a spinner opens and the update goes out after a push token is
			// requested (only when push is on) or straight away with a null item and -1. Without
			// changes, the exit callback runs directly with the same null and -1 arguments.
			if(settingsChanged)
			{
				UIManager.overlay.spinner.Open(true, true, Data.copy.ui_settings_spinner_processing);
				
				if(RiskUser.pushNotifications)
					RiskUser.GetPushToken(true, OnGotPushToken);
				else
					OnGotPushToken(null, -1);			
				
			}
			else
				OnSettingsChangedCallback(null, -1);
		}
	}

	/// <summary>
	/// The Android hardware back key follows the same save-and-leave path.
	/// </summary>
	public override void  AndroidBackButton()
	{
		OnBackButtonPressed();
	}

	/// <summary>
	/// After a tray closes, the back button may return, and the password button label is refreshed
	/// because the tray may have just added a password.
	/// </summary>
	protected override void OnScreenTrayClosed (BaseTray.eTray tray)
	{
		CheckBackButton();
		ChangePasswordButtonCopy();
	}

	/// <summary>
	/// Second step of saving, reached with or without a token. It sends the settings along with
	/// whether the chosen name source is usable.
	/// </summary>
	private void OnGotPushToken(DServerApi item, int error)
	{
		RiskUser.UpdateUserSettings(OnSettingsChangedCallback, IsNamesourceValid());
		CheckBackButton();
	}

	/// <summary>
	/// Final step of leaving. It closes the spinner and picks the destination.
	/// </summary>
	private void OnSettingsChangedCallback(DServerApi item, int error)
	{
		UIManager.overlay.spinner.Close();
		CheckBackButton();

		// Priority: name creation, then the help center page in openAt, then the profile screen,
		// then home. Example: with addingRiskName and fromProfile both set, the user lands on
		// createProfileName.
		if(addingRiskName)
			UIManager.Goto(eState.createProfileName);
		else if(toHelpCenter)
			UIManager.helpCenter.OpenScreenAtPage(openAt);
		else if (fromProfile)
			UIManager.Goto (eState.profile);
		else			
			UIManager.Goto(eState.home);
		// Both one-shot flags are cleared after routing, so the next back press defaults to home.
		toHelpCenter = false;
		fromProfile = false;
	}
	//PADDING
	private void InitPadding()
	{
		// The slider is the inverse of the inset. Example: CCInsetAmount 0.2 shows as 0.8, and
		// dragging to 0.9 applies an inset of 0.1. The section is hidden on every Enter.
		Slider slider = BaseCore.Get<Slider>(sectionScreenPad, "sliderPad");
		slider.onValueChanged.AddListener(paddingChanged);
		slider.value = 1f-Settings.CCInsetAmount;
	}
	private void paddingChanged(float value)
	{
		UIManager.SetScreenInset(1-value);
	}

	//ACCOUNT
	private TextMeshProUGUI txtBtnFacebook;
	private TextMeshProUGUI txtBtnGoogleOrApple;

	/// <summary>
	/// Wires the two link buttons. The Google group is shown and the Apple group hidden, so the
	/// second button always works with Google Play here.
	/// </summary>
	private void InitAccount()
	{
		HoverButton button = BaseCore.Get<HoverButton>(sectionAccount, "Facebook/btnFacebook/button");
		button.onClick.AddListener(FacebookPressed);
		txtBtnFacebook = BaseCore.Get<TextMeshProUGUI>(sectionAccount, "Facebook/btnFacebook/button/Text");
		txtBtnGoogleOrApple = BaseCore.Get<TextMeshProUGUI>(sectionAccount, "Google/btnGoogle/button/Text");
		BaseCore.Get<Transform>(sectionAccount, "Google").gameObject.SetActive(true);
		BaseCore.Get<Transform>(sectionAccount, "Apple").gameObject.SetActive(false);
		button = BaseCore.Get<HoverButton>(sectionAccount, "Google/btnGoogle/button");
		button.onClick.AddListener(GoogleOrApplePressed);
		button.gameObject.SetActive(true);
		BaseCore.Get<Transform>(sectionAccount, "Google/txtGoogle").gameObject.SetActive(true);
	}

	/// <summary>
	/// Subscribes to user changes so the button labels follow link and unlink results, then sets
	/// the labels once now.
	/// </summary>
	private void EnterAccount()
	{
		RiskUser.OnRiskUserChanged += OnUserUpdatedAccount;
		OnUserUpdatedAccount();
		
	}

	/// <summary>
	/// Only the back-button path calls this, so the subscription lasts for the whole visit.
	/// </summary>
	private void ExitAccount()
	{
		RiskUser.OnRiskUserChanged -= OnUserUpdatedAccount;
	}

	/// <summary>
	/// Each label reads "disconnect" when that network is linked and "connect" when it isn't.
	/// </summary>
	private void OnUserUpdatedAccount()
	{
		txtBtnFacebook.text = RiskUser.HasFacebook ? Data.copy.Ui_settings_disconnectFacebook.copy : Data.copy.Ui_settings_connectFacebook.copy;
		txtBtnGoogleOrApple.text = RiskUser.HasGooglePlay ? Data.copy.Ui_settings_disconnectGooglePlay.copy : Data.copy.Ui_settings_connectGooglePlay.copy;
	}


	/// <summary>
	/// A linked account goes through the disconnect check. An unlinked one starts a login whose
	/// result goes to OnLoginFacebookAttempt.
	/// </summary>
	private void FacebookPressed()
	{
		Data.audio.sfx_UiSettingsButtonBlue.Play();

		Debug.Log("FACEBOOK CLICKED");
		if(RiskUser.HasFacebook)
			WillDisconnectDestroyAccount(RiskUser.SocialNetworkID.Facebook);
		else
			RiskUser.LoginFacebook(OnLoginFacebookAttempt);
	}

	/// <summary>
	/// Same flow as FacebookPressed, for Google Play.
	/// </summary>
	private void GoogleOrApplePressed()
	{
		Data.audio.sfx_UiSettingsButtonBlue.Play();

		if(RiskUser.HasGooglePlay)
			WillDisconnectDestroyAccount(RiskUser.SocialNetworkID.GooglePlay);
		else
			RiskUser.LoginGooglePlay(OnLoginGooglePlayAttempt);
	}

	/// <summary>
	/// A negative error means success, and the user names are fetched again. A code of zero or more
	/// means failure. A clash with an account linked to another user asks whether to switch
	/// accounts, and any other code goes to HandleError.
	/// </summary>
	private void OnLoginFacebookAttempt(DServerApi item, int error)
	{
		if(error>=0)
		{
			if(error == (int)Errors.LinkedToDifferentUser)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginFacebookConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else
			{
				HandleError(error);
			}
		}
		else
		{
			RiskUser.GetUserNames(null);
		}
	}

	/// <summary>
	/// Same pattern as the Facebook handler, keyed on the Google Play "already linked" code.
	/// </summary>
	private void OnLoginGooglePlayAttempt(DServerApi item, int error)
	{
		if(error>=0)
		{
			if(error == (int)Errors.GooglePlayError_AlreadyLinkedToOtherUser)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginGooglePlayConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else
			{
				HandleError(error);
			}
		}
		else
		{
			RiskUser.GetUserNames(null);
		}
	}

	/// <summary>
	/// Same pattern, but it also closes the spinner, because this path can start with one open.
	/// </summary>
	private void OnLoginGameCenterAttempt(DServerApi item, int error)
	{

		UIManager.overlay.spinner.Close();
		if(error>=0)
		{
			if(error == (int)Errors.GameCenterError_AlreadyLinkedToOtherUser)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginGameCenterConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else
			{
				HandleError(error);
			}
		}
		else
		{
			RiskUser.GetUserNames(null);
		}
	}

	/// <summary>
	/// Confirm scrolls to the top and logs in again with a false second argument, ending in
	/// OnLoginSuccessful. Declining calls DisconnectFacebook instead.
	/// </summary>
	private void OnLoginFacebookConfirm(OverlayPopup.eResponse response)
	{
		if(response == OverlayPopup.eResponse.confirm)
		{
			ResetScroll();
			RiskUser.LoginFacebook(OnLoginSuccessful, false);
		}
		else
		{
			RiskUser.DisconnectFacebook();
		}
	}

	private void OnLoginGooglePlayConfirm(OverlayPopup.eResponse response)
	{
		if(response == OverlayPopup.eResponse.confirm)
		{
			ResetScroll();
			RiskUser.LoginGooglePlay(OnLoginSuccessful, false, false);
		}
		else
		{
			RiskUser.DisconnectGooglePlay();
		}
	}

	private void OnLoginGameCenterConfirm(OverlayPopup.eResponse response)
	{
		if(response == OverlayPopup.eResponse.confirm)
		{
			ResetScroll();
			RiskUser.LoginGameCenter(OnLoginSuccessful, false);
		}
		else
		{
			RiskUser.DisconnectGameCenter();
		}
	}

	/// <summary>
	/// After a confirmed account switch, the back button is restored and the name field is redrawn
	/// for the new user.
	/// </summary>
	private void OnLoginSuccessful(DServerApi item, int error)
	{
		CheckBackButton();
		UpdateNameField();
	}

	/// <summary>
	/// Remembers which network the pending disconnect is for, because the popup callback receives
	/// only the response.
	/// </summary>
	private RiskUser.SocialNetworkID toDisconnect;

	/// <summary>
	/// When RiskUser says this disconnect would destroy the account, a warning popup asks first.
	/// Otherwise the network is disconnected right away and the user stays here.
	/// </summary>
	private void WillDisconnectDestroyAccount(RiskUser.SocialNetworkID toDisconnect)
	{
		this.toDisconnect = toDisconnect;

		if(RiskUser.WillDisconnectDestroyAccount(toDisconnect))
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnDisconnectConfirm, Data.copy.popup_disconnectWillDestroyAccount);
		else
			DisconnectSocialNetwork();
	}

	/// <summary>
	/// Confirming aborts the last server call, disconnects the stored network and sends the user to
	/// the age screen. Declining leaves everything unchanged.
	/// </summary>
	private void OnDisconnectConfirm(OverlayPopup.eResponse response)
	{
		if(response == OverlayPopup.eResponse.confirm)
		{	
			fromProfile = false;
			Server.AbortLastCall();
			DisconnectSocialNetwork();
			UIManager.Goto(eState.age);
		}
	}

	/// <summary>
	/// Any SocialNetworkID other than the three listed does nothing.
	/// </summary>
	private void DisconnectSocialNetwork()
	{
		switch(toDisconnect)
		{
		case RiskUser.SocialNetworkID.Facebook:
			RiskUser.DisconnectFacebook();
			break;
			
		case RiskUser.SocialNetworkID.GooglePlay:
			RiskUser.DisconnectGooglePlay();
			break;
			
		case RiskUser.SocialNetworkID.GameCenter:
			RiskUser.DisconnectGameCenter();
			break;
		}	
	}
	
	private void InitRiskName()
	{

		// The set-name button in the name-creation section calls SetRiskName.
		BaseCore.Get<Button>(sectionRiskName, "btnSetName/button").onClick.AddListener(this.SetRiskName);
	}
	
	/// <summary>
	/// Runs when the user comes back from name creation. If an account now exists without a
	/// password, a popup opens 0.15 s later, and closing it leads to the add-password tray. The
	/// flag is then cleared whatever happened.
	/// </summary>
	private void EnterRiskName()
	{
		if(addingRiskName)
		{
			if(RiskUser.HasRiskAccount && !RiskUser.HasRiskPassword)
			{
				DOVirtual.DelayedCall(0.15f, delegate() {
					UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, RiskNameAutoOpenPassword, Data.copy.Ui_settings_RiskNameCreated);
				});
			}
		}
		addingRiskName = false;
	}
	/// <summary>
	/// With an account already present, the section is just hidden. Otherwise both name-creation
	/// flags are raised and the save-and-leave path routes to createProfileName.
	/// </summary>
	private void SetRiskName ()
	{
		if(RiskUser.HasRiskAccount)
		{
			sectionRiskName.SetActive(false);
		}
		else
		{
			addingRiskName = true;
			CreateProfileNameScreen.addingNameToExistingAccount = true;

			OnBackButtonPressed();
		}

	}

	/// <summary>
	/// Frees hover focus, selects the password button and opens its tray after 0.15 s, so the user
	/// goes straight from creating a name to adding a password.
	/// </summary>
	private void RiskNameAutoOpenPassword(OverlayPopup.eResponse response)
	{
		hoverManager.DisableFreezeAll();
		BaseCore.Get<Button>(sectionPassword, "btnPassword/button").Select();
		DOVirtual.DelayedCall(0.15f, PasswordPressed);
	}

	/// <summary>
	/// Two instances of the same module, one per tray. PasswordPressed picks the change tray when a
	/// password exists and the add tray when it does not.
	/// </summary>
	private SettingsChangePassword moduleAddPassword;
	private SettingsChangePassword moduleChangePassword;
	private TextMeshProUGUI passwordButtonText;

	private void InitPassword()
	{
		moduleAddPassword = CreateModule<SettingsChangePassword>("moduleAddPassword");
		moduleChangePassword = CreateModule<SettingsChangePassword>("moduleChangePassword");

		AddTray(BaseTray.eTray.settingsAddPassword, moduleAddPassword, true, moduleAddPassword.go);
		AddTray(BaseTray.eTray.settingsChangePassword, moduleChangePassword, true, moduleChangePassword.go);

		// Auto-scroll is turned off for both password trays. The redeem-code tray does the same.
		moduleAddPassword.canAutoScroll = false;
		moduleChangePassword.canAutoScroll = false;

		BaseCore.Get<Button>(sectionPassword, "btnPassword/button").onClick.AddListener(this.PasswordPressed);

		passwordButtonText = BaseCore.Get<TextMeshProUGUI>(sectionPassword, "btnPassword/button/Text");
	}

	private void EnterPassword()
	{
		ChangePasswordButtonCopy();
	}

	/// <summary>
	/// Hides the back button while a tray is open. OnScreenTrayClosed brings it back through
	/// CheckBackButton.
	/// </summary>
	private void PasswordPressed()
	{
		
		Data.audio.sfx_UiHomeBlueButtons.Play();

		SetBackButtonVisibility(false);
		
		if(RiskUser.HasRiskPassword)
			OpenTray(BaseTray.eTray.settingsChangePassword);
		else
			OpenTray(BaseTray.eTray.settingsAddPassword);
	}

	/// <summary>
	/// The null check covers calls made before InitPassword has run.
	/// </summary>
	private void ChangePasswordButtonCopy()
	{
		if( passwordButtonText != null )
		{
			passwordButtonText.text = RiskUser.HasRiskPassword ? Data.copy.ui_settings_btnChangePassword.copy : Data.copy.ui_settings_btnAddPassword.copy;
		}
	}

	/// <summary>
	/// The source the picker shows now. It is held here and sent to RiskUser only by ExitUserName.
	/// </summary>
	private RiskUser.SocialNetworkID nameSource;
	private TextMeshProUGUI txtChangeName;
	private TextMeshProUGUI txtNameSource;
	/// <summary>
	/// The sign-in button shown in place of a name, or null when a name is shown. UpdateNameField
	/// sets it.
	/// </summary>
	private Button btnCurrent;
	private HoverButton btnFacebookName;
	private HoverButton btnGooglePlayName;
	private HoverButton btnGameCenterName;
	private Button btnChangeNameNext;
	private Button btnChangeNamePrevious;
	/// <summary>
	/// Disabled while a sign-in button is showing, and enabled when a name is shown.
	/// </summary>
	private AutoSelectOther autoSelectorName;

	/// <summary>
	/// All three network buttons share ButtonNamePressed, which acts on the current nameSource, not
	/// on the button that was pressed.
	/// </summary>
	private void InitUserName()
	{
		txtChangeName = BaseCore.Get<TextMeshProUGUI>(sectionUserName, "nameContainer/nameArea/text");
		txtNameSource = BaseCore.Get<TextMeshProUGUI>(sectionUserName, "txtNameSource");

		btnFacebookName = BaseCore.Get<HoverButton>(sectionUserName, "nameContainer/nameArea/btnFacebook");
		btnGooglePlayName = BaseCore.Get<HoverButton>(sectionUserName, "nameContainer/nameArea/btnGooglePlay");
		btnGameCenterName = BaseCore.Get<HoverButton>(sectionUserName, "nameContainer/nameArea/btnGameCenter");

		btnFacebookName.onClick.AddListener(ButtonNamePressed);
		btnGooglePlayName.onClick.AddListener(ButtonNamePressed);
		btnGameCenterName.onClick.AddListener(ButtonNamePressed);

		btnFacebookName.hover.scaleHover = 1.05f;
		btnGooglePlayName.hover.scaleHover = 1.05f;
		btnGameCenterName.hover.scaleHover = 1.05f;

		// The arrows step the source forward or back, then play the toggle sound.
		btnChangeNameNext = BaseCore.Get<Button>(sectionUserName, "nameContainer/nameArea/btnNext");
		btnChangeNameNext.onClick.AddListener(() => {
			ChangeNameSource(true);
			Data.audio.sfx_UiSettingsButtonToggle.Play();
		});
		btnChangeNamePrevious = BaseCore.Get<Button>(sectionUserName, "nameContainer/nameArea/btnPrevious");
		btnChangeNamePrevious.onClick.AddListener(() => {
			ChangeNameSource(false);
			Data.audio.sfx_UiSettingsButtonToggle.Play();
		});

		autoSelectorName = BaseCore.Get<AutoSelectOther>(sectionUserName, "nameContainer/nameArea/AutoSelectName");
		autoSelectorName.ProcessDirectionCallback += AutoSelectNameLeftRight;

	}
	
	/// <summary>
	/// Subscribes to user changes, aborts any pending server call and opens a login spinner.
	/// RefreshUsername's reply closes the spinner, and the source is then set from RiskUser.
	/// </summary>
	private void EnterUserName()
	{
		RiskUser.OnRiskUserChanged += OnUserUpdatedName;
	
		Server.AbortLastCall();
		UIManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);
		RefreshUsername();
		SetNameSource(RiskUser.nameSource, true);
	}

	/// <summary>
	/// Hides all sign-in buttons and clears the name, asks for fresh user names, and draws the
	/// field from the data already held.
	/// </summary>
	private void RefreshUsername()
	{
		txtChangeName.text = string.Empty;
		
		btnFacebookName.gameObject.SetActive(false);
		btnGooglePlayName.gameObject.SetActive(false);
		btnGameCenterName.gameObject.SetActive(false);
		
		RiskUser.GetUserNames(OnUsernamesReturned);
		UpdateNameField();
	}
	
	/// <summary>
	/// If the held source is None, RiskNoPassword or Twitter, it moves to Risk, where SetNameSource
	/// may step past it again.
	/// </summary>
	private void OnUsernamesReturned(DServerApi item, int error)
	{
		UIManager.overlay.spinner.Close();
		CheckBackButton();
		if(nameSource==RiskUser.SocialNetworkID.None || nameSource== RiskUser.SocialNetworkID.RiskNoPassword || nameSource == RiskUser.SocialNetworkID.Twitter)
		{
			SetNameSource(RiskUser.SocialNetworkID.Risk);
		}
	}
	
	/// <summary>
	/// Makes sure a usable source is stored. An invalid choice falls back to RiskUser.nameSource,
	/// and if that is also invalid the picker steps forward once. Only a real difference sets
	/// settingsChanged.
	/// </summary>
	private void ExitUserName()
	{
		RiskUser.OnRiskUserChanged -= OnUserUpdatedName;
		if(!IsNamesourceValid())
			nameSource = RiskUser.nameSource;

		if(!IsNamesourceValid())
		{
			Debug.Log("Namesource double invalid. How?");
			ChangeNameSource(true);
		}
		
		if(RiskUser.nameSource != nameSource)
		{
			settingsChanged = true;
			RiskUser.ChangeNameSource(nameSource);
		}
	}

	private void OnUserUpdatedName()
	{
		UpdateNameField();
	}

	private void ChangeNameSource(bool forward)
	{
		// Enum arithmetic: the picker walks SocialNetworkID in declaration order, with Risk as the
		// lowest entry and GameCenter as the highest.
		SetNameSource(nameSource + (forward ? 1 : -1), forward);
	}
	
	/// <summary>
	/// Takes a source and a direction, and keeps stepping in that direction past entries that can't
	/// be shown.
	/// </summary>
	private void SetNameSource(RiskUser.SocialNetworkID source, bool forward=true)
	{
		nameSource = source;

		// Out-of-range values are clamped, not wrapped, so Next on GameCenter stays on GameCenter
		// and Previous on Risk stays on Risk; a clamped step turns back, so an end that can't be
		// shown gives way to its neighbour.
		if(nameSource > RiskUser.SocialNetworkID.GameCenter)
		{
			nameSource = RiskUser.SocialNetworkID.GameCenter;
			forward = false;
		}
		else if(nameSource < RiskUser.SocialNetworkID.Risk)
		{
			nameSource = RiskUser.SocialNetworkID.Risk;
			forward = true;
		}

		// Twitter is always skipped.
		if(nameSource == RiskUser.SocialNetworkID.Twitter)
		{
			ChangeNameSource(forward);
			return;
		}

		// Risk is skipped when the user has no account for it.
		if(nameSource == RiskUser.SocialNetworkID.Risk)
		{
			if(!RiskUser.HasRiskAccount)
			{
				ChangeNameSource(forward);
				return;
			}
		}

		// GameCenter is skipped when no Game Center name is known.
		if(nameSource == RiskUser.SocialNetworkID.GameCenter)
		{
			if(string.IsNullOrEmpty(RiskUser.GameCenterUserName))
			{
				ChangeNameSource(forward);
				return;
			}
		}
		
		UpdateNameField();
		
	}
	
	/// <summary>
	/// Redraws the name row from nameSource. A network that is unlinked, or linked with no name,
	/// shows its sign-in button instead of a name.
	/// </summary>
	private void UpdateNameField()
	{
		btnFacebookName.gameObject.SetActive(false);
		btnGooglePlayName.gameObject.SetActive(false);
		btnGameCenterName.gameObject.SetActive(false);
		
		txtChangeName.text = string.Empty;
		txtNameSource.text = string.Empty;
		btnCurrent = null;
		
		switch(nameSource)
		{
		case RiskUser.SocialNetworkID.Risk:
		case RiskUser.SocialNetworkID.RiskNoPassword:
			txtChangeName.text = RiskUser.RiskUserName;
			txtNameSource.text = Data.copy.Ui_settings_nameSourceRisk.copy;
			break;
		case RiskUser.SocialNetworkID.Facebook:
			if(RiskUser.HasFacebook)
			{
				if(string.IsNullOrEmpty(RiskUser.FacebookUserName))
				{
					btnCurrent = btnFacebookName;
				}
				else
				{
					txtChangeName.text = RiskUser.FacebookUserName;
					txtNameSource.text = Data.copy.Ui_settings_nameSourceFacebook.copy;
				}
			}
			else
			{
				btnCurrent = btnFacebookName;
			}
			break;
		case RiskUser.SocialNetworkID.GooglePlay:
			
			if(RiskUser.HasGooglePlay)
			{
				if(string.IsNullOrEmpty(RiskUser.GooglePlayUserName))
				{
					btnCurrent = btnGooglePlayName;
				}
				else
				{
					txtChangeName.text = RiskUser.GooglePlayUserName;
					txtNameSource.text = Data.copy.Ui_settings_nameSourceGooglePlay.copy;
				}
			}
			else
			{
				btnCurrent = btnGooglePlayName;
			}
			
			break;
		case RiskUser.SocialNetworkID.GameCenter:
			
			if(RiskUser.HasGameCenter)
			{
				if(string.IsNullOrEmpty(RiskUser.GameCenterUserName))
				{
					btnCurrent = btnGameCenterName;
				}
				else
				{
					txtChangeName.text = RiskUser.GameCenterUserName;
					txtNameSource.text = Data.copy.Ui_settings_nameSourceGameCenter.copy;
				}
			}
			else
			{
				btnCurrent = btnGameCenterName;
			}
			
			break;
		}
		
		if(btnCurrent!=null)
		{
			btnCurrent.gameObject.SetActive(true);
			autoSelectorName.enabled = false;
		}
		else
		{
			autoSelectorName.enabled = true;
		}

		// Falls back to DisplayName, so the name text is never left blank when a sign-in button
		// shows or the source has no name.
		if(string.IsNullOrEmpty(txtChangeName.text))
		{
			txtChangeName.text = RiskUser.DisplayName;
		}
	}

	/// <summary>
	/// A source is usable only if its network is linked and its name is not empty. GameCenter and
	/// every other value fall to false.
	/// </summary>
	private bool IsNamesourceValid()
	{
		switch(nameSource)
		{
		case RiskUser.SocialNetworkID.Risk:
		case RiskUser.SocialNetworkID.RiskNoPassword:
			return RiskUser.HasRiskAccount && !string.IsNullOrEmpty(RiskUser.RiskUserName);
		case RiskUser.SocialNetworkID.Facebook:
			return RiskUser.HasFacebook && !string.IsNullOrEmpty(RiskUser.FacebookUserName);
		case RiskUser.SocialNetworkID.GooglePlay:
			return RiskUser.HasGooglePlay && !string.IsNullOrEmpty(RiskUser.GooglePlayUserName);
		default:
			return false;
		}
	}
	
	/// <summary>
	/// For Facebook or Google Play, opens a spinner. A linked network only fetches names again, and
	/// an unlinked one starts a login. Other sources do nothing.
	/// </summary>
	private void ButtonNamePressed()
	{
		Data.audio.sfx_UiSettingsButtonToggle.Play();
		
		switch(nameSource)
		{

		case RiskUser.SocialNetworkID.Facebook:
			UIManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);
			if(RiskUser.HasFacebook)
			{
				RiskUser.GetUserNames(OnUsernamesReturned);
			}
			else
			{
				RiskUser.LoginFacebook(OnButtonNameSignin);
			}
			break;
			
		case RiskUser.SocialNetworkID.GooglePlay:
			UIManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);
			if(RiskUser.HasGooglePlay)
			{
				RiskUser.GetUserNames(OnUsernamesReturned);
			}
			else
			{
				RiskUser.LoginGooglePlay(OnButtonNameSignin);
			}
			break;
		}
	}
	
	/// <summary>
	/// Only positive codes are treated as errors here, with the matching account-switch popup or
	/// HandleError. The name row is rebuilt after every reply.
	/// </summary>
	private void OnButtonNameSignin(DServerApi item, int error)
	{
		
		if(error>0)
		{
			if(error == (int)Errors.LinkedToDifferentUser)
			{			
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginFacebookConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else if(error == (int)Errors.GooglePlayError_AlreadyLinkedToOtherUser)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginGooglePlayConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else if(error == (int)Errors.GameCenterError_AlreadyLinkedToOtherUser)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLoginGameCenterConfirm, Data.copy.popup_loginWillChangeAccount);
			}
			else
			{
				HandleError(error);
			}
		}
		RefreshUsername();
	}

	/// <summary>
	/// Held request levels, edited by the arrows or toggles and copied to RiskUser only by
	/// ExitRequests.
	/// </summary>
	private RiskUser.GameRequestSettings gameRequestSetting;
	private RiskUser.FriendRequestSettings friendRequestSetting;
	private TextMeshProUGUI txtOver13GameRequest;
	private TextMeshProUGUI txtOver13FriendRequest;
	private Button btnOver13GamesNext;
	private Button btnOver13GamesPrevious;
	private Button btnOver13FriendsNext;
	private Button btnOver13FriendsPrevious;
	private Toggle toggleUnder13GameRequest;
	private Toggle toggleUnder13FriendRequest;

	/// <summary>
	/// Adults step through the levels with arrows. Under-13 users get two on/off toggles.
	/// </summary>
	private void InitRequests()
	{
		txtOver13GameRequest = BaseCore.Get<TextMeshProUGUI>(sectionRequestsOver13, "gameContainer/gameArea/text");
		txtOver13FriendRequest = BaseCore.Get<TextMeshProUGUI>(sectionRequestsOver13, "friendContainer/friendArea/text");
		btnOver13GamesNext = BaseCore.Get<Button>(sectionRequestsOver13, "gameContainer/gameArea/btnNext");
		btnOver13GamesNext.onClick.AddListener(()=>{
			ChangeGameRequests(true);
		});
		btnOver13GamesPrevious = BaseCore.Get<Button>(sectionRequestsOver13, "gameContainer/gameArea/btnPrevious");
		btnOver13GamesPrevious.onClick.AddListener(()=>{
			ChangeGameRequests(false);
		});
		btnOver13FriendsNext = BaseCore.Get<Button>(sectionRequestsOver13, "friendContainer/friendArea/btnNext");
		btnOver13FriendsNext.onClick.AddListener(()=>{
			ChangeFriendRequests(true);
		});
		btnOver13FriendsPrevious = BaseCore.Get<Button>(sectionRequestsOver13, "friendContainer/friendArea/btnPrevious");
		btnOver13FriendsPrevious.onClick.AddListener(()=>{
			ChangeFriendRequests(false);
		});

		// An under-13 toggle that is off stores Off for game requests.
		toggleUnder13GameRequest = BaseCore.Get<Toggle>(sectionRequestsUnder13, "toggleGameRequest");
		toggleUnder13GameRequest.onValueChanged.AddListener((bool on)=>{
			// For under-13 users, a toggle that is on means FriendsOnly for game requests but All
			// for friend requests.
			gameRequestSetting = on ? RiskUser.GameRequestSettings.FriendsOnly : RiskUser.GameRequestSettings.Off;
		});
		toggleUnder13FriendRequest = BaseCore.Get<Toggle>(sectionRequestsUnder13, "toggleFriendRequest");
		toggleUnder13FriendRequest.onValueChanged.AddListener((bool on)=>{
			friendRequestSetting = on ? RiskUser.FriendRequestSettings.All : RiskUser.FriendRequestSettings.Off;
		});

		// Directional navigation lands on these arrows and toggles through the AutoSelect handlers
		// below.
		BaseCore.Get<AutoSelectOther>(sectionRequestsOver13, "gameContainer/gameArea/AutoSelectGame").ProcessDirectionCallback += AutoSelectGamesLeftRight;
		BaseCore.Get<AutoSelectOther>(sectionRequestsOver13, "friendContainer/friendArea/AutoSelectFriend").ProcessDirectionCallback += AutoSelectFriendsLeftRight;
		BaseCore.Get<AutoSelectOther>(sectionRequestsUnder13, "AutoSelectGame").ProcessDirectionCallback += AutoSelectGamesToggle;
		BaseCore.Get<AutoSelectOther>(sectionRequestsUnder13, "AutoSelectFriends").ProcessDirectionCallback += AutoSelectFriendsToggle;
	}

	/// <summary>
	/// Reads both levels from RiskUser and maps Uninitialized to Off. Adults see the level names.
	/// Under-13 users see a toggle that is on for anything but Off, and when that assignment
	/// changes a toggle, its listener rewrites the field.
	/// </summary>
	private void EnterRequests()
	{
		gameRequestSetting = RiskUser.gameRequestSettings;
		if(gameRequestSetting == RiskUser.GameRequestSettings.Uninitialized)
			gameRequestSetting = RiskUser.GameRequestSettings.Off;
		friendRequestSetting = RiskUser.friendRequestSettings;
		if(friendRequestSetting == RiskUser.FriendRequestSettings.Uninitialized)
			friendRequestSetting = RiskUser.FriendRequestSettings.Off;

		if(RiskUser.IsAdult)
		{
			RefreshRequests();
		}
		else
		{
			toggleUnder13GameRequest.isOn = gameRequestSetting != RiskUser.GameRequestSettings.Off;
			toggleUnder13FriendRequest.isOn = friendRequestSetting != RiskUser.FriendRequestSettings.Off;
		}
	}

	/// <summary>
	/// Copies both levels when either differs from RiskUser, and marks the settings as changed.
	/// </summary>
	private void ExitRequests()
	{		
		if(RiskUser.gameRequestSettings != gameRequestSetting || RiskUser.friendRequestSettings != friendRequestSetting )
		{
			settingsChanged = true;
			RiskUser.gameRequestSettings = gameRequestSetting;
			RiskUser.friendRequestSettings = friendRequestSetting;
		}
	}


	/// <summary>
	/// Each copy list is read at the enum's integer value minus one, so the list order must follow
	/// the enum order from All upward.
	/// </summary>
	private void RefreshRequests()
	{
		txtOver13GameRequest.text = Data.copy.eGameRequestSettings.ToArray()[(int)(gameRequestSetting) -1];
		txtOver13FriendRequest.text = Data.copy.eFriendRequestSettings.ToArray()[(int)(friendRequestSetting) -1];
	}

	/// <summary>
	/// Steps one level and wraps at the ends. Next past Off gives All, and Previous from All gives
	/// Off. Uninitialized is never kept.
	/// </summary>
	private void ChangeGameRequests(bool forward)
	{
		Data.audio.sfx_UiSettingsButtonToggle.Play();
		gameRequestSetting += forward ? 1 : -1;
		if(gameRequestSetting > RiskUser.GameRequestSettings.Off)
			gameRequestSetting = RiskUser.GameRequestSettings.All;
		else if(gameRequestSetting <= RiskUser.GameRequestSettings.Uninitialized)
			gameRequestSetting = RiskUser.GameRequestSettings.Off;
		
		RefreshRequests();
	}

	private void ChangeFriendRequests(bool forward)
	{
		Data.audio.sfx_UiSettingsButtonToggle.Play();
		friendRequestSetting += forward ? 1 : -1;
		if(friendRequestSetting > RiskUser.FriendRequestSettings.Off)
			friendRequestSetting = RiskUser.FriendRequestSettings.All;
		else if(friendRequestSetting <= RiskUser.FriendRequestSettings.Uninitialized)
			friendRequestSetting = RiskUser.FriendRequestSettings.Off;
		
		RefreshRequests();
	}

	/// <summary>
	/// The held push choice. It is forced to false for users who are not adults.
	/// </summary>
	private bool pushNotificationSetting;
	private Toggle togglePush;

	/// <summary>
	/// Only adults get a listener. Switching on also marks that notifications have been requested.
	/// </summary>
	private void InitPushNotifications()
	{
		if(RiskUser.IsAdult)
		{
			togglePush = BaseCore.Get<Toggle>(sectionPushNotifications, "togglePush");
			togglePush.onValueChanged.AddListener((bool on)=>{
				pushNotificationSetting = on;
				if(on)
					RiskUser.hasRequestedNotifications = true;
			});

			BaseCore.Get<AutoSelectOther>(sectionPushNotifications, "AutoSelectNotification").ProcessDirectionCallback += AutoSelectPushToggle;

		}
		else
		{
			togglePush = BaseCore.Get<Toggle>(sectionPushNotifications, "togglePush");
			pushNotificationSetting = false;
		}
	}

	/// <summary>
	/// Adults load the stored choice into the toggle. For others the field is set to false and the
	/// toggle is not touched.
	/// </summary>
	private void EnterPushNotifications()
	{
		if(RiskUser.IsAdult)
		{
			pushNotificationSetting = RiskUser.pushNotifications;
			togglePush.isOn = pushNotificationSetting;
		}
		else
		{
			pushNotificationSetting = false;
		}
	}

	private void ExitPushNotifications()
	{
		if(RiskUser.IsAdult)
		{
			// Also counts as a change when push is on but no token is stored, so the back button
			// asks for a token again.
			if( RiskUser.pushNotifications != pushNotificationSetting || ( pushNotificationSetting && string.IsNullOrEmpty(RiskUser.pushNotificationToken)))
			{
				settingsChanged = true;
				RiskUser.pushNotifications = pushNotificationSetting;
			}
		}else{
			pushNotificationSetting = false;
		}
		
	}

	/// <summary>
	/// The held discovery choice. It is only copied to RiskUser on exit.
	/// </summary>
	private bool discovergamesSetting;
	private Toggle toggleDiscover;
	private RectTransform toggleDiscoverTransform;

	private void InitDiscoverGames()
	{
		
		toggleDiscover = BaseCore.Get<Toggle>(sectionDiscoverGames, "toggleDiscover");
		toggleDiscover.onValueChanged.AddListener(OnDiscoverSettingsChanged);
		toggleDiscoverTransform = BaseCore.Get<RectTransform>(sectionDiscoverGames, "toggleDiscover");
		BaseCore.Get<AutoSelectOther>(sectionDiscoverGames, "AutoSelectDiscover").ProcessDirectionCallback += AutoSelectLocalGamesToggle;
	}

	/// <summary>
	/// Loads the stored choice with change events muted. After a visit to the terms page that was
	/// reached from the popup link, the toggle is forced on with events live, which opens the
	/// consent popup again.
	/// </summary>
	private void EnterDiscoverGames()
	{
		
		ignoreDiscoverGamesChange = true;
		discovergamesSetting = RiskUser.discoverGames;
		if(showDiscoverMessageOnReturn)
		{
			ignoreDiscoverGamesChange = false;
			toggleDiscover.isOn = true;
			showDiscoverMessageOnReturn = false;
		}
		else
		{
			toggleDiscover.isOn = discovergamesSetting;
		}
		ignoreDiscoverGamesChange = false;
	}

	/// <summary>
	/// Mutes the toggle's next change event and copies the held choice if it differs.
	/// </summary>
	private void ExitDiscoverGames()
	{
		ignoreDiscoverGamesChange = true;
		if(RiskUser.discoverGames != discovergamesSetting)
		{
			settingsChanged = true;
			RiskUser.discoverGames = discovergamesSetting;
		}
	}

	/// <summary>
	/// A muted event clears the mute and is dropped. Turning the toggle on opens the consent popup,
	/// and the popup's result decides the final value.
	/// </summary>
	private void OnDiscoverSettingsChanged(bool on)
	{
		if(ignoreDiscoverGamesChange)
		{
			ignoreDiscoverGamesChange = false;
			return;
		}

		discovergamesSetting = on;

		if(on)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnCloseLocalGamesMessage, Data.copy.popup_gameAutoDetectTermsConditions);
			// The popup's link declines consent, closes the popup, leaves for the terms page and
			// asks for the popup again on return.
			UIManager.overlay.popup.SetLinkCallback(delegate() {
				OnCloseLocalGamesMessage(OverlayPopup.eResponse.reject);
				UIManager.overlay.popup.Close();
				toHelpCenter = true;
				openAt = HelpCenterScreen.HelpCenterPages.Terms;
				OnBackButtonPressed();
				showDiscoverMessageOnReturn = true;
			});
		}

		Debug.Log("toggleDiscover: " + toggleDiscoverTransform.localPosition.x);
	}

	private bool showDiscoverMessageOnReturn;
	/// <summary>
	/// Marks the message as seen, keeps discovery only on confirm, and moves the toggle to match.
	/// </summary>
	private void OnCloseLocalGamesMessage(OverlayPopup.eResponse response)
	{
		Settings.hasSeenLocalDiscoveryMessage = true;
		discovergamesSetting = response == OverlayPopup.eResponse.confirm;
		// Set before the toggle is rewritten, and only when that raises the change event, so the
		// event caused here doesn't reopen the popup and a later tap isn't swallowed.
		ignoreDiscoverGamesChange = toggleDiscover.isOn != discovergamesSetting;
		toggleDiscover.isOn = discovergamesSetting;
	}

	private Toggle toggleEndPhase;
	
	private void InitEndPhase()
	{
		toggleEndPhase = BaseCore.Get<Toggle>(sectionEndPhase, "togglePhase");
		toggleEndPhase.onValueChanged.AddListener(OnPhaseSettingsChanged);
		BaseCore.Get<AutoSelectOther>(sectionEndPhase, "AutoSelectPhase").ProcessDirectionCallback += AutoSelectEndPhaseToggle;
	}
	
	/// <summary>
	/// The end-phase, vibration and territory-name toggles each load from Settings on entry and
	/// write back at once, outside settingsChanged and the server update.
	/// </summary>
	private void EnterEndPhase()
	{
		toggleEndPhase.isOn = Settings.confirmEndPhase;
	}

	private void OnPhaseSettingsChanged(bool on)
	{
		Settings.confirmEndPhase = on;
	}

	private Toggle toggleTurnVibration;

	private void InitTurnVibration()
	{
		toggleTurnVibration = BaseCore.Get<Toggle>(sectionTurnVibration, "toggleVibration");
		toggleTurnVibration.onValueChanged.AddListener(OnVibrationSettingsChanged);
		BaseCore.Get<AutoSelectOther>(sectionTurnVibration, "AutoSelectVibration").ProcessDirectionCallback += AutoSelectTurnVibrationToggle;
	}

	private void EnterTurnVibration()
	{
		toggleTurnVibration.isOn = Settings.turnVibration;
	}

	private void OnVibrationSettingsChanged(bool on)
	{
		Settings.turnVibration = on;
	}

    private Toggle toggleTerritoryNames;

    private void InitTerritoryNames()
    {
        toggleTerritoryNames = BaseCore.Get<Toggle>(sectionTerritoryNames, "toggleTerritoryNames");
        toggleTerritoryNames.onValueChanged.AddListener(OnTerritoryNamesSettingsChanged);
		BaseCore.Get<AutoSelectOther>(sectionTerritoryNames, "AutoSelectTerritoryNames").ProcessDirectionCallback += AutoSelectTerritoryNamesToggle;
    }

    private void EnterTerritoryNames()
    {
        toggleTerritoryNames.isOn = Settings.territoryNames;
    }

    private void OnTerritoryNamesSettingsChanged(bool on)
    {
        Settings.territoryNames = on;
    }



	//SFX
	private Slider sliderSfx;
	private Slider sliderMusic;

	/// <summary>
	/// The volume sliders are wired once. The music selector's handler is assigned, not added, so
	/// it replaces any handler already there.
	/// </summary>
	private void InitSfx()
	{
		sliderSfx = BaseCore.Get<Slider>(scrollContent, "sectionAudio/sliderSfx");
		sliderSfx.onValueChanged.AddListener(SfxChanged);

		sliderMusic = BaseCore.Get<Slider>(scrollContent, "sectionAudio/sliderMusic");
		sliderMusic.onValueChanged.AddListener(MusicChanged);

		BaseCore.Get<AutoSelectOther>(scrollContent, "sectionAudio/AutoSelectMusic").ProcessDirectionCallback = OnAutoSelectMusic;
	}
	
	/// <summary>
	/// Loads the current volumes. If a slider's value changes, its listener writes the same volume
	/// back and plays the click.
	/// </summary>
	private void EnterSfx()
	{
		sliderSfx.value = Sfx.volumeSfx;
		sliderMusic.value = Sfx.volumeMusic;
	}

	/// <summary>
	/// Each slider move applies the volume at once and plays a click.
	/// </summary>
	private void SfxChanged(float value)
	{
		Sfx.volumeSfx = value;
		Data.audio.sfx_UiSliderClick.Play();
	}

	private void MusicChanged(float value)
	{
		Sfx.volumeMusic = value;
		Data.audio.sfx_UiSliderClick.Play();
	}

	/// <summary>
	/// Any direction on the music selector lands on the music slider.
	/// </summary>
	private Selectable OnAutoSelectMusic(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return sliderMusic;
	}


	//HELP
	private bool toHelpCenter;
	private HelpCenterScreen.HelpCenterPages openAt;
	private Button helpButton;

	/// <summary>
	/// The help button closes any popup, routes to the help center menu and saves through the
	/// back-button path.
	/// </summary>
	private void InitHelp()
	{
		helpButton = BaseCore.Get<Button>(scrollContent, "sectionHelpCenter/btnHelp");
		helpButton.onClick.AddListener(()=>{
			UIManager.overlay.popup.Close();
			toHelpCenter = true;
			openAt = HelpCenterScreen.HelpCenterPages.Menu;
			OnBackButtonPressed();
			Data.audio.sfx_UiSettingsButtonBlue.Play();
		});

		BaseCore.Get<AutoSelectOther>(scrollContent, "sectionHelpCenter/AutoSelectHelp").ProcessDirectionCallback += AutoSelectHelpCenter;
	}

	/// <summary>
	/// Up and Down select the help button. Left and Right go to whatever the selector finds in that
	/// direction. Anything else gives null.
	/// </summary>
	private Selectable AutoSelectHelpCenter(AutoSelectOther autoSelector, MoveDirection direction)
	{
		switch(direction)
		{
		case MoveDirection.Down: case MoveDirection.Up:
			return helpButton;
		case MoveDirection.Left: case MoveDirection.Right:
			return autoSelector.FindInDirection(direction);
		}

		return null;
	}
	//RESTORE PURCHASES
	private void InitRestorePurchases()
	{
	}
	

	
	private SettingsRedeemCode _redeemCodeModule;
	
	/// <summary>
	/// Creates the redeem-code module and tray. The section button opens it.
	/// </summary>
	private void InitRedeemCode()
	{
		_redeemCodeModule = this.CreateModule<SettingsRedeemCode>("Redeem Code Module");
		AddTray(BaseTray.eTray.settingsRedeemCode, _redeemCodeModule, true, _redeemCodeModule.go);
		_redeemCodeModule.canAutoScroll = false;
		// On Click
		BaseCore.Get<Button>(sectionRedeemCode, "Redeem Code Button").onClick.AddListener(OnRedeemCodeClick);
	}
	
	private void EnterRedeemCode()
	{
		
	}
	
	/// <summary>
	/// Logs the visit before the tray opens. The back button is hidden until the tray closes.
	/// </summary>
	private void OnRedeemCodeClick()
	{
		// Log This Page Visit
		Data.tracking.t_RedeemCode.LogEvent(
			null,
			null,
			null,
			new Dimension[] {
				Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
				Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium)
			},
			null
		);
		
		Data.audio.sfx_UiHomeBlueButtons.Play();
		
		SetBackButtonVisibility(false);
		
		OpenTray(BaseTray.eTray.settingsRedeemCode);
	}

	//LANGUAGE
	private Image imgLanguage;
	private TextMeshProUGUI txtLanguage;

	/// <summary>
	/// The arrows step the language. The section is hidden once here, and Enter never shows it
	/// again.
	/// </summary>
	private void InitLanguage()
	{
		imgLanguage = BaseCore.Get<Image>(sectionLanguage, "languageContainer/languageArea/layout/icon");
		txtLanguage = BaseCore.Get<TextMeshProUGUI>(sectionLanguage, "languageContainer/languageArea/layout/text");
		
		BaseCore.Get<Button>(sectionLanguage, "languageContainer/languageArea/btnNext").onClick.AddListener(()=>{
			ChangeLanguage(true);
		});
		BaseCore.Get<Button>(sectionLanguage, "languageContainer/languageArea/btnPrevious").onClick.AddListener(()=>{
			ChangeLanguage(false);
		});
		
		sectionLanguage.SetActive(false);
	}
	
	private void EnterLanguage()
	{
		languageChanged = false;
		RefreshLanguage();
	}

	
	/// <summary>
	/// Shows Settings.userID as plain text on each entry.
	/// </summary>
	private void EnterUserID()
	{
        TextMeshProUGUI txt = BaseCore.Get<TextMeshProUGUI>(sectionUserID, "txtUserID");
        txt.text = Settings.userID.ToString();
        
    }

	/// <summary>
	/// Copies the current language to RiskUser when it differs, marking a change to save.
	/// </summary>
	private void ExitLanguage()
	{
		if(RiskUser.language != DTranslation.language)
		{
			settingsChanged = true;
			RiskUser.language = DTranslation.language;
		}
	}
	
	private void RefreshLanguage()
	{
		// The icon sprite is looked up by the enum member's name after a fixed prefix. The label
		// is the entry of a comma-separated English list at the enum's integer index, so the list
		// order must match the enum.
		imgLanguage.sprite = Assets.Get<Sprite>("icon_lang_"+ System.Enum.GetName(typeof(DTranslation.eLanguage), DTranslation.language));
		txtLanguage.text = Data.copy.ui_chooselanguage_languages.en.Split(',')[(int)DTranslation.language];
	}
	
	/// <summary>
	/// Steps the language and wraps between en and it: Next on it gives en, and Previous on en
	/// gives it. The new value applies at once, is marked as chosen, and the whole screen is
	/// re-entered to redraw.
	/// </summary>
	private void ChangeLanguage(bool forward)
	{
		DTranslation.language += forward ? 1 : -1;
		if(DTranslation.language > DTranslation.eLanguage.it)
			DTranslation.language = DTranslation.eLanguage.en;
		else if(DTranslation.language < DTranslation.eLanguage.en)
			DTranslation.language = DTranslation.eLanguage.it;
		languageChanged = true;
		Settings.hasLanguageSet = true;
		
		Enter();
	}

	private HoverButton btnPrivacy;
	private HoverButton btnTerms;
	private HoverButton btnAboutAds;
	private HoverButton btnCALVAVEXStudio;

	/// <summary>
	/// The privacy and terms links route to help center pages through the back-button path. The
	/// other two open external pages through Main.OpenUrl.
	/// </summary>
	private void InitLegal()
	{
		btnPrivacy = BaseCore.Get<HoverButton>(scrollContent, "sectionLegal/Layout/linkPrivacy");
		btnPrivacy.onClick.AddListener(()=>{
			toHelpCenter = true;
			openAt = HelpCenterScreen.HelpCenterPages.Privacy;
			OnBackButtonPressed();
		});
		btnTerms = BaseCore.Get<HoverButton>(scrollContent, "sectionLegal/Layout/linkTerms");
		btnTerms.onClick.AddListener(()=>{
			toHelpCenter = true;
			openAt = HelpCenterScreen.HelpCenterPages.Terms;
			OnBackButtonPressed();
		});
		// Left from the privacy link moves focus to the overlay's back button.
		Navigation navigation = btnPrivacy.navigation;
		navigation.selectOnLeft = UIManager.overlay.BtnBack;
		btnPrivacy.navigation = navigation;
        btnAboutAds = BaseCore.Get<HoverButton>(scrollContent, "sectionLegal/Layout/linkAboutAds");
		btnAboutAds.onClick.AddListener(()=>{
			Main.OpenUrl("http://www.publisher.example/en-us/privacy-connectedtv#ADS", Main.LinkType.ExternalRalrelia, null);
		});

		btnCALVAVEXStudio = BaseCore.Get<HoverButton>(scrollContent, "sectionCredits/calvavexLogo");
		btnCALVAVEXStudio.onClick.AddListener(()=>{
			Main.OpenUrl("http://www.studio.example/", Main.LinkType.ExternalRalrelia, null);
		});
	}
	
	private void InitLogout()
	{
		BaseCore.Get<Button>(scrollContent, "sectionLogout/btnLogout").onClick.AddListener(()=>{
			WillLogoutDestroyAccount();
			Data.audio.sfx_UiSettingsButtonBlue.Play();
		});
	}
	
	/// <summary>
	/// If RiskUser says logging out would destroy the account, a warning popup asks first.
	/// Otherwise the user is logged out and sent to the age screen.
	/// </summary>
	private void WillLogoutDestroyAccount()
	{
		if(RiskUser.WillLogoutDestroyAccount())
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnLogoutConfirm, Data.copy.popup_logoutWillDestroyAccount);
		else
		{
			RiskUser.Logout(null);
			UIManager.Goto(eState.age);
		}
	}
	
	/// <summary>
	/// Only a confirm logs out. Declining keeps the user on this screen.
	/// </summary>
	private void OnLogoutConfirm(OverlayPopup.eResponse response)
	{
		if(response == OverlayPopup.eResponse.confirm)
		{	
			RiskUser.Logout(null);
			UIManager.Goto(eState.age);
		}
	}
	
	private void InitCredits()
	{
		// The version label is a fixed string literal set once.
		BaseCore.Get<TextMeshProUGUI>(scrollContent, "sectionCredits/txtVersion").text = "v1.17.54.419";
	}


	/// <summary>
	/// The three login connection errors get a popup that names the service through its button
	/// copy. Every other code goes to the base handler.
	/// </summary>
	public override void HandleError(int errorCode)
	{
		if(errorCode == (int)Errors.LoginFacebookConnectionError)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnFacebook.copy, errorCode);
		}
		else if(errorCode == (int)Errors.LoginGooglePlayConnection)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGooglePlay.copy, errorCode);
		}
		else if(errorCode == (int)Errors.LoginGameCenterConnectionError)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGameCenter.copy, errorCode);
		}
		else
		{
			base.HandleError(errorCode);
		}
	}


	private Selectable AutoSelectNameLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToLeftRight(btnChangeNamePrevious, btnChangeNameNext, direction) ;
	}
	
	private Selectable AutoSelectGamesLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToLeftRight(btnOver13GamesPrevious, btnOver13GamesNext, direction) ;
	}
	
	private Selectable AutoSelectFriendsLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToLeftRight(btnOver13FriendsPrevious, btnOver13FriendsNext, direction) ;
	}

	/// <summary>
	/// Left, Up and Down land on the left arrow, and Right on the right arrow. Any other direction
	/// gives null.
	/// </summary>
	private Selectable AutoSelectToLeftRight(Selectable leftArrow, Selectable rightArrow, MoveDirection direction)
	{
		switch(direction)
		{
		case MoveDirection.Left: case MoveDirection.Up: case MoveDirection.Down:
			return leftArrow;
		case MoveDirection.Right:
			return rightArrow;
		}
		
		return null;
	}

	private Selectable AutoSelectGamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(toggleUnder13GameRequest, direction) ;
	}
	
	private Selectable AutoSelectFriendsToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(toggleUnder13FriendRequest, direction) ;
	}

	private Selectable AutoSelectPushToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(togglePush, direction) ;
	}

	private Selectable AutoSelectLocalGamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(toggleDiscover, direction) ;
	}

	private Selectable AutoSelectEndPhaseToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(toggleEndPhase, direction) ;
	}

	private Selectable AutoSelectTurnVibrationToggle(AutoSelectOther autoSelector, MoveDirection direction)
	{
		return AutoSelectToToggle(toggleTurnVibration, direction) ;
	}

    private Selectable AutoSelectTerritoryNamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleTerritoryNames, direction);
    }

    /// <summary>
    /// Right, Up and Down land on the toggle, and Left goes to the overlay back button. Any other
    /// direction gives null.
    /// </summary>
    private Selectable AutoSelectToToggle(Selectable toggle, MoveDirection direction)
	{
		switch(direction)
		{
		case MoveDirection.Right: case MoveDirection.Up: case MoveDirection.Down:
			return toggle;
		case MoveDirection.Left:
			return UIManager.overlay.BtnBack;
		}
		
		return null;
	}
}
