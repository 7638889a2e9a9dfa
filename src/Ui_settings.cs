/*
 * Runs the scrolling settings screen. Init looks up each section under the scroll content and
 * wires its controls once. Enter shows or hides sections by account state and loads the current
 * values into the controls. On the back button, the Exit helpers copy local choices into RiskUser.
 * If any copied value differed, a spinner opens, a push token is fetched when notifications are
 * on, and user settings go to the server before navigation. Audio, end-phase, vibration and
 * territory-name controls write straight to Sfx or Settings, and the flags addingRiskName,
 * toHelpCenter and fromProfile pick where the screen goes next.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System;
using UnityEngine.EventSystems;

public class Ui_settings : Ui 
{
    /// <summary>
    /// When true, the next onValueChanged from toggleDiscover is swallowed and the flag cleared, so
    /// a change made by code does not open the discovery terms popup.
    /// </summary>
    private bool ignoreDiscoverGamesChange = true;
    /// <summary>
    /// Static, so it outlives this screen. It is set when the user asks to create a name, steers
    /// the back-button flow to the profile-name screen, and is read and cleared by EnterRiskName on
    /// the next Enter.
    /// </summary>
    private static Boolean addingRiskName;
    private ScrollRect scrollPanel;
    private GameObject scrollContent;
    private GameObject sectionAccount, sectionScreenPad, sectionRiskName, sectionPassword, sectionUserName, sectionRequestsOver13, sectionRequestsUnder13, sectionPushNotifications, sectionDiscoverGames, sectionEndPhase, sectionTurnVibration, sectionTerritoryNames, sectionRestorePurchases, sectionRedeemCode, sectionLanguage, sectionUserID;
    /// <summary>
    /// Set by the Exit helpers when a local choice differs from RiskUser and reset on every Enter;
    /// it decides whether the back button saves to the server before navigating.
    /// </summary>
    private bool settingsChanged;
    /// <summary>
    /// True only while Enter is re-run from ChangeLanguage, so the scroll position is kept;
    /// EnterLanguage clears it during that same Enter.
    /// </summary>
    private bool languageChanged;

    public Ui_settings() : base (eState.settings, true, false)
    {

    }

    /// <summary>
    /// Not set to true anywhere in this class. When true, the final navigation goes back to the
    /// profile screen instead of home; it is cleared on Exit, after that navigation and when an
    /// account-destroying disconnect is confirmed.
    /// </summary>
    public static bool fromProfile = false;
    public override void Init()
    {
        base.Init();

        // These lookups must run before the Init helpers below, which read the section fields;
        // each path has to exist under scrollContent.
        this.scrollPanel = Get<ScrollRect>("scrollRect");
        this.scrollContent = Get<Transform>("scrollRect/scrollContent").gameObject;

        this.sectionAccount = Get<Transform>(this.scrollContent, "sectionAccount").gameObject;
        this.sectionScreenPad = Get<Transform>(this.scrollContent, "sectionScreenPadding").gameObject;
        this.sectionRiskName = Get<Transform>(this.scrollContent, "sectionRiskName").gameObject;
        this.sectionPassword = Get<Transform>(this.scrollContent, "sectionPassword").gameObject;
        this.sectionUserName = Get<Transform>(this.scrollContent, "sectionUserName").gameObject;
        this.sectionRequestsOver13 = Get<Transform>(this.scrollContent, "sectionRequestsOver13").gameObject;
        this.sectionRequestsUnder13 = Get<Transform>(this.scrollContent, "sectionRequestsUnder13").gameObject;
        this.sectionPushNotifications = Get<Transform>(this.scrollContent, "sectionPushNotifications").gameObject;
        this.sectionDiscoverGames = Get<Transform>(this.scrollContent, "sectionDiscoverGames").gameObject;
        this.sectionEndPhase = Get<Transform>(this.scrollContent, "sectionEndPhase").gameObject;
        this.sectionTurnVibration = Get<Transform>(this.scrollContent, "sectionTurnVibration").gameObject;
        this.sectionTerritoryNames = Get<Transform>(this.scrollContent, "sectionTerritoryNames").gameObject;
        this.sectionRestorePurchases = Get<Transform>(this.scrollContent, "sectionRestorePurchases").gameObject;
        this.sectionRedeemCode = Get<Transform>(this.scrollContent, "sectionRedeemCode").gameObject;
        this.sectionLanguage = Get<Transform>(this.scrollContent, "sectionLanguage").gameObject;
        this.sectionUserID = Get<Transform>(this.scrollContent, "sectionUserID").gameObject;

        // The Init helpers only wire listeners and look up controls. Values are loaded later by
        // the Enter helpers, so the controls hold no user data until Enter runs.
        this.InitSfx();
        this.InitPadding();
        this.InitAccount();
        this.InitRiskName();
        this.InitPassword();
        this.InitUserName();
        this.InitRequests();
        this.InitPushNotifications();
        this.InitDiscoverGames();
        this.InitEndPhase();
        this.InitTurnVibration();
        this.InitTerritoryNames();
        this.InitHelp();
        this.InitRestorePurchases();
        this.InitRedeemCode();
        this.InitLanguage();
        this.InitLogout();
        this.InitLegal();
        this.InitCredits();

        RectTransform rectTrans;
        Vector2 aPos;

        // Every tooltip, inactive ones included, is moved to an anchored x of 100, and every
        // SlideToggle to an anchored x of 0, overriding the layout's x while keeping y.
        foreach (CmpTooltip tip in GetComponentsInChildren<CmpTooltip>(true))
        {
            rectTrans = tip.GetComponent<RectTransform>();
            aPos = rectTrans.anchoredPosition;
            aPos.x = 100;
            rectTrans.anchoredPosition = aPos;
        }

        foreach (SlideToggle slide in GetComponentsInChildren<SlideToggle>(true))
        {
            rectTrans = slide.GetComponent<RectTransform>();
            aPos = rectTrans.anchoredPosition;
            aPos.x = 0;
            rectTrans.anchoredPosition = aPos;
        }
    }

    public override void Enter()
    {
        // The back button stays hidden through the Enter helpers and is shown again by the delayed
        // calls at the end of Enter.
        UiManager.overlay.title.Open(Data.copy.Ui_settings_title);
        this.SetBackButtonVisibility(false);
        this.SetNextButtonVisibility(false);
        
        UiManager.overlay.cast.SetVisible(true);        
        this.settingsChanged = false;

        // The scroll resets to the top only on arrival from home or profile, and not when Enter is
        // re-run by a language change. Arrival from any other state keeps the current scroll.
        if (!languageChanged && (UiManager.last == eState.home || UiManager.last == eState.profile))
        {
            this.ResetScroll();
        }

        // Account, user name, over-13 requests, push and discover sections need IsAdult, and the
        // under-13 requests section the opposite. The name-creation section shows only without an
        // account, and the password section only with one. Screen padding and restore purchases
        // are always hidden here.
        this.sectionScreenPad.SetActive(false);
        this.sectionAccount.SetActive(RiskUser.IsAdult);
        this.sectionRiskName.SetActive(!RiskUser.HasRiskAccount);
        this.sectionPassword.SetActive(RiskUser.HasRiskAccount);
        this.sectionUserName.SetActive(RiskUser.IsAdult);
        this.sectionRequestsOver13.SetActive(RiskUser.IsAdult);
        this.sectionPushNotifications.SetActive(RiskUser.IsAdult);
        this.sectionDiscoverGames.SetActive(RiskUser.IsAdult);
        this.sectionRequestsUnder13.SetActive(!RiskUser.IsAdult);
        this.sectionRestorePurchases.SetActive(false);

        // Each Enter helper copies a stored value into its control. EnterAccount and EnterUserName
        // also subscribe to RiskUser.OnRiskUserChanged, which ExitAccount and ExitUserName undo on
        // the back button.
        this.EnterSfx();
        this.EnterAccount();
        this.EnterRiskName();
        this.EnterPassword();
        this.EnterUserName();
        this.EnterRequests();
        this.EnterPushNotifications();
        this.EnterDiscoverGames();
        this.EnterEndPhase();
        this.EnterTurnVibration();
        this.EnterTerritoryNames();
        this.EnterRedeemCode();
        this.EnterLanguage();
        this.EnterUserID();

        // The scroll tip opens on the third entry only. Example: the counter goes 0→1 on the first
        // Enter and 1→2 on the second; on the third it reaches 3, the tip opens and the counter
        // becomes 10, so this block never runs again.
        if (Settings.settingsScrollingTipCounter < 10)
        {
            Settings.settingsScrollingTipCounter++;
            if (Settings.settingsScrollingTipCounter == 3)
            {
                Settings.settingsScrollingTipCounter = 10;
                UiManager.overlay.tooltip.Open(Get<RectTransform>("scrollTipAnchor"), Data.tooltip.tip_scrollSettings, 0.5f, UiModule_tooltip.eEdge.top);
            }
        }
        
        // Logs the screen view with the user ID and premium status as dimensions.
        Data.tracking.t_Settings.LogScreen(new Dimension[] { Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()) }, null);

        base.Enter();

        // Registers the scroll panel with hoverManager for auto-scrolling; this is done after
        // base.Enter.
        hoverManager.AddAutoScroll(scrollPanel);

        // One second after entering, the back button is hidden and shown again. Five seconds in,
        // CheckBackButton shows it only if no tray is open.
        DOVirtual.DelayedCall(1, () =>
        {
            this.SetBackButtonVisibility(false);
            this.SetBackButtonVisibility(true);
        });

        DOVirtual.DelayedCall(5, () => this.CheckBackButton());
    }

    /// <summary>
    /// Shows the back button only when no tray is open; with a tray open the button is left as it
    /// is.
    /// </summary>
    private void CheckBackButton()
    {
        if (currentTray == eTray.None)
            this.SetBackButtonVisibility(true);
    }
    
    /// <summary>
    /// Momentum is cleared before the content jumps to the top; otherwise the ScrollRect would keep
    /// drifting after the jump.
    /// </summary>
    private void ResetScroll()
    {
        this.scrollPanel.velocity = Vector2.zero;
        this.scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        // fromProfile lasts for one visit; the next entry must set it again to return to profile.
        Ui_settings.fromProfile = false;

        // If the content was scrolled above a local y of 1000 before the tip appeared, the counter
        // jumps to 10 so the tip never opens.
        if (Settings.settingsScrollingTipCounter < 10)
        {
            if (this.scrollContent.transform.localPosition.y > 1000)
                Settings.settingsScrollingTipCounter = 10;
        }

        base.Exit(stateNext, isCloseTray);
    }

    public override void OnBackButtonPressed()
    {
        Data.audio.sfx_UiBackButton.Play();

        // For a logged-out user only the sound plays; nothing is saved and the screen does not
        // navigate.
        if (RiskUser.isLoggedIn)
        {
            // Each Exit helper may set settingsChanged, so all of them must run before the check
            // below.
            this.ExitAccount();
            this.ExitUserName();
            this.ExitRequests();
            this.ExitPushNotifications();
            this.ExitDiscoverGames();
            this.ExitLanguage();

            if (settingsChanged)
            {                
                UiManager.overlay.spinner.Open(true, true, Data.copy.ui_settings_spinner_processing);

                // With notifications on, a push token is fetched first so it can be sent along
                // with the settings. Otherwise OnGotPushToken is called directly with a null item
                // and -1.
                if (RiskUser.pushNotifications)
                    RiskUser.GetPushToken(true, OnGotPushToken);
                else
                    OnGotPushToken(null, -1);
            }
            else
                this.OnSettingsChangedCallback(null, -1);
        }
    }

    public override void AndroidBackButton()
    {
        this.OnBackButtonPressed();
    }
    
    protected override void OnScreenTrayClosed(eTray tray)
    {
        this.CheckBackButton();
        this.ChangePasswordButtonCopy();
    }

    #region OnBackButtonPressed

    /// <summary>
    /// Sends the user settings whatever the token request returned, passing whether the chosen name
    /// source is valid; OnSettingsChangedCallback runs when the server answers.
    /// </summary>
    private void OnGotPushToken(DServerApi item, int error)
    {
        RiskUser.UpdateUserSettings(this.OnSettingsChangedCallback, this.IsNamesourceValid());
        this.CheckBackButton();
    }

    /// <summary>
    /// Runs after the save, or directly when nothing changed. The order of the checks sets the
    /// priority: pending name creation first, then the help center page in openAt, then profile
    /// when fromProfile is set, otherwise home. addingRiskName is left set here so EnterRiskName
    /// can see it on return.
    /// </summary>
    private void OnSettingsChangedCallback(DServerApi item, int error)
    {
        UiManager.overlay.spinner.Close();
        this.CheckBackButton();

        if (addingRiskName)
        {
            UiManager.Goto(eState.createProfileName, true);
        }
        else if (this.toHelpCenter)
        {
            UiManager.helpCenter.OpenScreenAtPage(openAt);     
        }
        else if (Ui_settings.fromProfile)
        {
            UiManager.Goto(eState.profile, true);
        }
        else
        {
            UiManager.Goto(eState.home, true);
        }

        // toHelpCenter and fromProfile apply to one navigation only, so both are cleared whichever
        // branch ran.
        this.toHelpCenter = false;
        Ui_settings.fromProfile = false;
    }

#endregion

#region nametags

    private Slider sliderSfx, sliderMusic;

    private void InitSfx()
    {
        sliderSfx = Get<Slider>(scrollContent, "sectionAudio/sliderSfx");
        sliderSfx.onValueChanged.AddListener(SfxChanged);

        sliderMusic = Get<Slider>(scrollContent, "sectionAudio/sliderMusic");
        sliderMusic.onValueChanged.AddListener(MusicChanged);

        // Focus routed to the music auto-selector lands on the music slider, whatever the
        // direction.
        Get<AutoSelectOther>(scrollContent, "sectionAudio/AutoSelectMusic").ProcessDirectionCallback = OnAutoSelectMusic;
    }

    private void EnterSfx()
    {
        // Setting a slider value fires onValueChanged when the value differs. Entering can
        // therefore rewrite the volume and play the click sound.
        sliderSfx.value = Sfx.volumeSfx;
        sliderMusic.value = Sfx.volumeMusic;
    }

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

    private Selectable OnAutoSelectMusic(AutoSelectOther autoSelector, MoveDirection direction) 
    {
        return sliderMusic;
    }

    /// <summary>
    /// The slider is the inverse of the inset. Example: CCInsetAmount 0.2 puts the slider at 0.8,
    /// and dragging it to 0.9 sets an inset of 0.1.
    /// </summary>
    private void InitPadding()
    {
        Slider slider = Get<Slider>(this.sectionScreenPad, "sliderPad");
        slider.onValueChanged.AddListener(this.paddingChanged);
        slider.value = 1 - Settings.CCInsetAmount;
    }

    private void paddingChanged(float value)
    {
        UiManager.SetScreenInset(1 - value);
    }

    private TextMeshProUGUI txtBtnFacebook, txtBtnGoogleOrApple;

    /// <summary>
    /// The Google row is shown and the Apple row hidden here, and nothing else in this class
    /// changes them. txtBtnGoogleOrApple is relabelled by OnUserUpdatedAccount.
    /// </summary>
    private void InitAccount()
    {
        HoverButton btnFacebook = Get<HoverButton>(this.sectionAccount, "Facebook/btnFacebook/button");
        btnFacebook.onClick.AddListener(this.FacebookPressed);
        txtBtnFacebook = Get<TextMeshProUGUI>(this.sectionAccount, "Facebook/btnFacebook/button/Text");

        txtBtnGoogleOrApple = Get<TextMeshProUGUI>(this.sectionAccount, "Google/btnGoogle/button/Text"); 
        Get<Transform>(this.sectionAccount, "Google").gameObject.SetActive(true);
        Get<Transform>(this.sectionAccount, "Apple").gameObject.SetActive(false);

        HoverButton btnGoogleOrApple = Get<HoverButton>(sectionAccount, "Google/btnGoogle/button");
        btnGoogleOrApple.onClick.AddListener(GoogleOrApplePressed);
        btnGoogleOrApple.gameObject.SetActive(true);
        Get<Transform>(this.sectionAccount, "Google/txtGoogle").gameObject.SetActive(true);
    }

    private void EnterAccount()
    {
        // Subscribes first, so later account changes keep the connect/disconnect labels current,
        // then applies the current state once; ExitAccount removes the handler.
        RiskUser.OnRiskUserChanged += this.OnUserUpdatedAccount;
        this.OnUserUpdatedAccount();
    }

    private void ExitAccount()
    {
        RiskUser.OnRiskUserChanged -= this.OnUserUpdatedAccount;
    }

    private void OnUserUpdatedAccount()
    {
        // Each button reads "disconnect" when that network is linked and "connect" otherwise.
        this.txtBtnFacebook.text = RiskUser.HasFacebook ? Data.copy.Ui_settings_disconnectFacebook.copy : Data.copy.Ui_settings_connectFacebook.copy;

        this.txtBtnGoogleOrApple.text = RiskUser.HasGooglePlay ? Data.copy.Ui_settings_disconnectGooglePlay.copy : Data.copy.Ui_settings_connectGooglePlay.copy;
    }

    private void FacebookPressed()
    {
        Data.audio.sfx_UiSettingsButtonBlue.Play();

        // A linked account goes through the disconnect check. Otherwise a Facebook login starts,
        // and its result comes back in OnLoginFacebookAttempt.
        if (RiskUser.HasFacebook)
            this.WillDisconnectDestroyAccount(RiskUser.SocialNetworkID.Facebook);
        else
            RiskUser.LoginFacebook(this.OnLoginFacebookAttempt, true, true);
    }

    private void GoogleOrApplePressed()
    {
        Data.audio.sfx_UiSettingsButtonBlue.Play();

        if (RiskUser.HasGooglePlay)
            this.WillDisconnectDestroyAccount(RiskUser.SocialNetworkID.GooglePlay);
        else
            RiskUser.LoginGooglePlay(this.OnLoginGooglePlayAttempt, true);
    }

    /// <summary>
    /// A non-negative error of 926 opens the account-change confirmation answered by
    /// OnLoginFacebookConfirm. Any other non-negative code goes to HandleError. A negative code
    /// fetches the user names.
    /// </summary>
    private void OnLoginFacebookAttempt(DServerApi item, int error)
    {
        if (error >= 0)
        {
            if (error == 926)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: OnLoginFacebookConfirm);
            else
                this.HandleError(error);
        }
        else
        {
            RiskUser.GetUserNames();
        }
    }

    /// <summary>
    /// Same branching as OnLoginFacebookAttempt, with 927 and the Google Play confirm handler.
    /// </summary>
    private void OnLoginGooglePlayAttempt(DServerApi item, int error)
    {
        if (error >= 0)
        {
            if (error == 927)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: this.OnLoginGooglePlayConfirm);
            else
                this.HandleError(error);
        }
        else
        {
            RiskUser.GetUserNames();
        }
    }

    /// <summary>
    /// Closes the spinner before branching; 928 leads to the Game Center confirm handler. No code
    /// in this class starts a Game Center login with this callback.
    /// </summary>
    private void OnLoginGameCenterAttempt(DServerApi item, int error)
    {
        UiManager.overlay.spinner.Close();

        if (error >= 0)
        {
            if (error == 928)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: this.OnLoginGameCenterConfirm);
            else
                this.HandleError(error);
        }
        else
        {
            RiskUser.GetUserNames();
        }
    }

    /// <summary>
    /// Confirm scrolls to the top and logs in again, ending in OnLoginSuccessful. Reject
    /// disconnects Facebook. The Google Play and Game Center confirm handlers below follow the same
    /// pattern.
    /// </summary>
    private void OnLoginFacebookConfirm(UiModule_popup.eResponse response)
    {
        if (response == UiModule_popup.eResponse.confirm)
        {
            this.ResetScroll();
            RiskUser.LoginFacebook(this.OnLoginSuccessful, false, true);
        }
        else
            RiskUser.DisconnectFacebook();
    }

    private void OnLoginGooglePlayConfirm(UiModule_popup.eResponse response)
    {
        if (response == UiModule_popup.eResponse.confirm)
        {
            this.ResetScroll();
            RiskUser.LoginGooglePlay(this.OnLoginSuccessful, false, false);
        }
        else
            RiskUser.DisconnectGooglePlay();
    }

    private void OnLoginGameCenterConfirm(UiModule_popup.eResponse response)
    {
        if (response == UiModule_popup.eResponse.confirm)
        {
            this.ResetScroll();
            RiskUser.LoginGameCenter(this.OnLoginSuccessful, false);
        }
        else
            RiskUser.DisconnectGameCenter();
    }

    /// <summary>
    /// Refreshes only the back button and the displayed name after the confirmed login.
    /// </summary>
    private void OnLoginSuccessful(DServerApi item, int error)
    {
        this.CheckBackButton();
        this.UpdateNameField();
    }

    /// <summary>
    /// Stored because the popup callback OnDisconnectConfirm receives only the response, not the
    /// network.
    /// </summary>
    private RiskUser.SocialNetworkID toDisconnect;
    private void WillDisconnectDestroyAccount(RiskUser.SocialNetworkID toDisconnect)
    {
        this.toDisconnect = toDisconnect;

        // If RiskUser reports that this disconnect would destroy the account, a confirmation popup
        // must be answered. Otherwise the network is disconnected at once.
        bool willDestroy = RiskUser.WillDisconnectDestroyAccount(toDisconnect);

        if (willDestroy)
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_disconnectWillDestroyAccount, callback: this.OnDisconnectConfirm);
        else
            this.DisconnectSocialNetwork();
    }

    private void OnDisconnectConfirm(UiModule_popup.eResponse response)
    {
        // On confirm, the last server call is aborted before the disconnect, and the user is sent
        // to the age screen. A reject leaves everything unchanged.
        if (response == UiModule_popup.eResponse.confirm)
        {
            Ui_settings.fromProfile = false;
            Server.AbortLastCall();
            this.DisconnectSocialNetwork();
            UiManager.Goto(eState.age, true);
        }
    }

    /// <summary>
    /// Networks other than the three listed are left connected.
    /// </summary>
    private void DisconnectSocialNetwork()
    {
        switch (this.toDisconnect)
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
        Button btnRiskAdd = Get<Button>(this.sectionRiskName, "btnSetName/button");
        btnRiskAdd.onClick.AddListener(this.SetRiskName);
    }

    private void EnterRiskName()
    {
        // Runs on return from name creation. If an account now exists without a password, a popup
        // opens after 0.15 s and its callback opens the password tray. The flag is cleared on
        // every Enter, so the popup appears once.
        if (addingRiskName && RiskUser.HasRiskAccount && !RiskUser.HasRiskPassword)
        {
            DOVirtual.DelayedCall(0.15f, () =>
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, false, this.RiskNameAutoOpenPassword, Data.copy.Ui_settings_riskNameCreated);
            });
        }

        addingRiskName = false;
    }

    /// <summary>
    /// If an account already exists, the section is just hidden. Otherwise both flags are set and
    /// the back-button flow saves settings, then OnSettingsChangedCallback goes to the profile-name
    /// screen.
    /// </summary>
    private void SetRiskName()
    {
        if (RiskUser.HasRiskAccount)
        {
            this.sectionRiskName.SetActive(false);
        }
        else
        {
            addingRiskName = true;
            Ui_createProfileName.addingNameToExistingAccount = true;
            OnBackButtonPressed();
        }
    }

    /// <summary>
    /// The hover freeze is lifted so the password button can be selected. Then PasswordPressed runs
    /// 0.15 s later, hiding the back button and opening the right tray.
    /// </summary>
    private void RiskNameAutoOpenPassword(UiModule_popup.eResponse response)
    {
        hoverManager.DisableFreezeAll();
        Get<Button>(sectionPassword, "btnPassword/button").Select();
        DOVirtual.DelayedCall(0.15f, PasswordPressed);
    }

    private UiModule_changePassword moduleAddPassword, moduleChangePassword;
    private TextMeshProUGUI passwordButtonText;

    private void InitPassword()
    {
        // Two instances of the same module type, one per tray, so add-password and change-password
        // each keep their own view. Auto-scroll is turned off for both.
        moduleAddPassword = CreateModule<UiModule_changePassword>("moduleAddPassword");
        moduleChangePassword = CreateModule<UiModule_changePassword>("moduleChangePassword");
        AddTray(Ui_BaseTray.eTray.settingsAddPassword, moduleAddPassword, true, moduleAddPassword.go);
        AddTray(Ui_BaseTray.eTray.settingsChangePassword, moduleChangePassword, true, moduleChangePassword.go);
        moduleAddPassword.canAutoScroll = false;
        moduleChangePassword.canAutoScroll = false;

        Get<Button>(this.sectionPassword, "btnPassword/button").onClick.AddListener(this.PasswordPressed);

        this.passwordButtonText = Get<TextMeshProUGUI>(this.sectionPassword, "btnPassword/button/Text");
    }

    private void EnterPassword()
    {
        this.ChangePasswordButtonCopy();
    }

    private void PasswordPressed()
    {
        Data.audio.sfx_UiHomeBlueButtons.Play();
        this.SetBackButtonVisibility(false);

        // The current password state chooses the tray. OnScreenTrayClosed relabels the button
        // afterwards, so a newly added password shows as "change".
        if (RiskUser.HasRiskPassword)
            this.OpenTray(eTray.settingsChangePassword);
        else
            this.OpenTray(eTray.settingsAddPassword);
    }

    private void ChangePasswordButtonCopy()
    {
        // Guarded in case InitPassword has not yet set the field.
        if (this.passwordButtonText != null)
            this.passwordButtonText.text = RiskUser.HasRiskPassword ? Data.copy.ui_settings_btnChangePassword.copy : Data.copy.ui_settings_btnAddPassword.copy;
    }


    /// <summary>
    /// Local choice of which network's name is shown. It is stepped by the arrows through
    /// SetNameSource and sent to RiskUser only in ExitUserName.
    /// </summary>
    private RiskUser.SocialNetworkID nameSource;
    private TextMeshProUGUI txtChangeName, txtNameSource;
    private Button btnCurrent;
    private HoverButton btnFacebookName, btnGooglePlayName, btnGameCenterName;
    private Button btnChangeNameNext, btnChangeNamePrevious;
    private AutoSelectOther autoSelectorName;

    private void InitUserName()
    {
        this.txtChangeName = Get<TextMeshProUGUI>(this.sectionUserName, "nameContainer/nameArea/text");
        this.txtNameSource = Get<TextMeshProUGUI>(this.sectionUserName, "txtNameSource");
        this.btnFacebookName = Get<HoverButton>(this.sectionUserName, "nameContainer/nameArea/btnFacebook");
        this.btnGooglePlayName = Get<HoverButton>(this.sectionUserName, "nameContainer/nameArea/btnGooglePlay");
        this.btnGameCenterName = Get<HoverButton>(this.sectionUserName, "nameContainer/nameArea/btnGameCenter");

        this.btnFacebookName.onClick.AddListener(this.ButtonNamePressed);
        this.btnGooglePlayName.onClick.AddListener(this.ButtonNamePressed);
        this.btnGameCenterName.onClick.AddListener(this.ButtonNamePressed);

        this.btnFacebookName.hover.scaleHover = 1.05f;
        this.btnGooglePlayName.hover.scaleHover = 1.05f;
        this.btnGameCenterName.hover.scaleHover = 1.05f;

        this.btnChangeNameNext = Get<Button>(this.sectionUserName, "nameContainer/nameArea/btnNext");
        this.btnChangeNameNext.onClick.AddListener(() => { ChangeNameSource(true); Data.audio.sfx_UiSettingsButtonToggle.Play(); });

        this.btnChangeNamePrevious = Get<Button>(this.sectionUserName, "nameContainer/nameArea/btnPrevious");
        this.btnChangeNamePrevious.onClick.AddListener(() => { ChangeNameSource(false); Data.audio.sfx_UiSettingsButtonToggle.Play(); });

        this.autoSelectorName = Get<AutoSelectOther>(this.sectionUserName, "nameContainer/nameArea/AutoSelectName");
        autoSelectorName.ProcessDirectionCallback += AutoSelectNameLeftRight;
    }

    /// <summary>
    /// The spinner opened here closes in OnUsernamesReturned. Aborting the last server call first
    /// keeps an earlier request from completing over this one.
    /// </summary>
    private void EnterUserName()
    {
        RiskUser.OnRiskUserChanged += OnUserUpdatedName;

        Server.AbortLastCall();
        UiManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);
        this.RefreshUsername();

        // Starts from the stored source, but SetNameSource may step forward past sources that
        // cannot be shown.
        this.SetNameSource(RiskUser.nameSource, true);
    }

    /// <summary>
    /// Clears the field and hides the sign-in buttons, requests the names, then fills the field at
    /// once from the current RiskUser values; OnUsernamesReturned adjusts the source when the
    /// request finishes.
    /// </summary>
    private void RefreshUsername()
    {
        this.txtChangeName.text = string.Empty;
        this.btnFacebookName.gameObject.SetActive(false);
        this.btnGooglePlayName.gameObject.SetActive(false);
        this.btnGameCenterName.gameObject.SetActive(false);

        RiskUser.GetUserNames(this.OnUsernamesReturned);
        this.UpdateNameField();
    }

    private void OnUsernamesReturned(DServerApi item, int error)
    {
        UiManager.overlay.spinner.Close();
        this.CheckBackButton();

        // When the local source is None, RiskNoPassword or Twitter, Risk is forced. SetNameSource
        // steps past Risk if no account exists.
        if (this.nameSource == RiskUser.SocialNetworkID.None || this.nameSource == RiskUser.SocialNetworkID.RiskNoPassword || nameSource == RiskUser.SocialNetworkID.Twitter)
            this.SetNameSource(RiskUser.SocialNetworkID.Risk, true);
    }

    private void ExitUserName()
    {
        RiskUser.OnRiskUserChanged -= OnUserUpdatedName;

        // An invalid local choice falls back to the stored source. If that is also invalid, the
        // selection steps forward once.
        if (!this.IsNamesourceValid())
            this.nameSource = RiskUser.nameSource;

        if (!this.IsNamesourceValid())
        {
            UnityEngine.Debug.Log("Namesource double invalid. How?");
            this.ChangeNameSource(true);
        }

        // Only a real difference is sent to RiskUser, and it also makes the back button save to
        // the server.
        if (RiskUser.nameSource != this.nameSource)
        {
            this.settingsChanged = true;
            RiskUser.ChangeNameSource(this.nameSource);
        }
    }

    private void OnUserUpdatedName()
    {
        this.UpdateNameField();
    }

    /// <summary>
    /// Steps by adding or subtracting 1 from the enum value; SetNameSource handles the wrap.
    /// </summary>
    private void ChangeNameSource(bool forward)
    {
        this.SetNameSource(this.nameSource + (forward ? 1 : -1), forward);
    }

    private void SetNameSource(RiskUser.SocialNetworkID source, bool forward = true)
    {
        this.nameSource = source;

        // Values above Twitter wrap to Risk, and values below Risk wrap to GameCenter.
        if (this.nameSource > RiskUser.SocialNetworkID.Twitter)
            this.nameSource = RiskUser.SocialNetworkID.Risk;
        else if (this.nameSource < RiskUser.SocialNetworkID.Risk)
            this.nameSource = RiskUser.SocialNetworkID.GameCenter;

        // Twitter, Risk without an account and GameCenter without a user name are skipped by
        // stepping again in the same direction. Example: going back from Risk gives a value below
        // Risk, which wraps to GameCenter; an empty GameCenterUserName steps back once more.
        if (nameSource == RiskUser.SocialNetworkID.Twitter)
        {
            ChangeNameSource(forward);
            return;
        }
        else if (nameSource == RiskUser.SocialNetworkID.Risk && !RiskUser.HasRiskAccount)
        {
            ChangeNameSource(forward);
            return;
        }
        else if (nameSource == RiskUser.SocialNetworkID.GameCenter && string.IsNullOrEmpty(RiskUser.GameCenterUserName))
        {
            ChangeNameSource(forward);
            return;
        }

        this.UpdateNameField();
    }

    /// <summary>
    /// Everything is cleared first. Each source then shows either its name and label, or, when the
    /// network is unlinked or has no name, its sign-in button through btnCurrent.
    /// </summary>
    private void UpdateNameField()
    {
        this.btnFacebookName.gameObject.SetActive(false);
        this.btnGooglePlayName.gameObject.SetActive(false);
        this.btnGameCenterName.gameObject.SetActive(false);
        this.txtChangeName.text = string.Empty;
        this.txtNameSource.text = string.Empty;
        this.btnCurrent = null;

        switch (this.nameSource)
        {
            case RiskUser.SocialNetworkID.RiskNoPassword:
            case RiskUser.SocialNetworkID.Risk:
                this.txtChangeName.text = RiskUser.RiskUserName;
                this.txtNameSource.text = Data.copy.Ui_settings_nameSourceRisk.copy;
                break;

            case RiskUser.SocialNetworkID.Facebook:
                if (RiskUser.HasFacebook)
                {
                    if (string.IsNullOrEmpty(RiskUser.FacebookUserName))
                        this.btnCurrent = this.btnFacebookName;
                    else
                    {
                        this.txtChangeName.text = RiskUser.FacebookUserName;
                        this.txtNameSource.text = Data.copy.Ui_settings_nameSourceFacebook.copy;
                    }
                }
                else
                    this.btnCurrent = this.btnFacebookName;
                break;

            case RiskUser.SocialNetworkID.GooglePlay:
                if (RiskUser.HasGooglePlay)
                {
                    if (string.IsNullOrEmpty(RiskUser.GooglePlayUserName))
                        this.btnCurrent = this.btnGooglePlayName;
                    else
                    {
                        this.txtChangeName.text = RiskUser.GooglePlayUserName;
                        this.txtNameSource.text = Data.copy.Ui_settings_nameSourceGooglePlay.copy;
                    }
                }
                else
                    this.btnCurrent = this.btnGooglePlayName;
                break;

            case RiskUser.SocialNetworkID.GameCenter:
                if (RiskUser.HasGameCenter)
                {
                    if (string.IsNullOrEmpty(RiskUser.GameCenterUserName))
                        this.btnCurrent = this.btnGameCenterName;
                    else
                    {
                        this.txtChangeName.text = RiskUser.GameCenterUserName;
                        this.txtNameSource.text = Data.copy.Ui_settings_nameSourceGameCenter.copy;
                    }
                }
                else
                    this.btnCurrent = this.btnGameCenterName;
                break;
        }

        // While a sign-in button is shown, the name auto-selector is disabled so that navigation
        // can reach the button.
        if (btnCurrent != null)
        {
            this.btnCurrent.gameObject.SetActive(true);
            this.autoSelectorName.enabled = false;
        }
        else
            this.autoSelectorName.enabled = true;

        // If the source gave no text, the general DisplayName is shown so the field is never left
        // blank by this method.
        if (string.IsNullOrEmpty(this.txtChangeName.text))
            this.txtChangeName.text = RiskUser.DisplayName;
    }

    /// <summary>
    /// True only for Risk, RiskNoPassword, Facebook or GooglePlay, and only when that account is
    /// linked and has a non-empty name. Every other source returns false.
    /// </summary>
    private bool IsNamesourceValid()
    {
        switch (nameSource)
        {
            case RiskUser.SocialNetworkID.RiskNoPassword:
            case RiskUser.SocialNetworkID.Risk:
                return RiskUser.HasRiskAccount && !string.IsNullOrEmpty(RiskUser.RiskUserName);

            case RiskUser.SocialNetworkID.Facebook:
                return RiskUser.HasFacebook && !string.IsNullOrEmpty(RiskUser.FacebookUserName);

            case RiskUser.SocialNetworkID.GooglePlay:
                return RiskUser.HasGooglePlay && !string.IsNullOrEmpty(RiskUser.GooglePlayUserName);
        }

        return false;
    }

    /// <summary>
    /// Reached from a sign-in button. A linked network refreshes its names; an unlinked one starts
    /// a login, and the result comes back in OnButtonNameSignin. Both paths open the spinner.
    /// </summary>
    private void ButtonNamePressed()
    {
        Data.audio.sfx_UiSettingsButtonToggle.Play();

        switch (this.nameSource)
        {
            case RiskUser.SocialNetworkID.Facebook:
                UiManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);

                if (RiskUser.HasFacebook)
                    RiskUser.GetUserNames(this.OnUsernamesReturned);
                else
                    RiskUser.LoginFacebook(this.OnButtonNameSignin, true, true);
                break;

            case RiskUser.SocialNetworkID.GooglePlay:
                UiManager.overlay.spinner.Open(false, false, Data.copy.ui_createProfile_spinner_logIn);

                if (RiskUser.HasGooglePlay)
                    RiskUser.GetUserNames(this.OnUsernamesReturned);
                else
                    RiskUser.LoginGooglePlay(this.OnButtonNameSignin, true);
                break;
        }
    }
    
    /// <summary>
    /// Only positive codes are examined here. 926, 927 and 928 each open the account-change popup
    /// with the Facebook, Google Play or Game Center confirm handler, and other positive codes go
    /// to HandleError. Names are refreshed in every case.
    /// </summary>
    private void OnButtonNameSignin(DServerApi item, int error)
    {
        if (error > 0)
        {
            if (error == 926)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: this.OnLoginFacebookConfirm);
            else if (error == 927)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: this.OnLoginGooglePlayConfirm);
            else if (error == 928)
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_loginWillChangeAccount, callback: this.OnLoginGameCenterConfirm);
            else
                this.HandleError(error);
        }

        this.RefreshUsername();
    }

#endregion

#region requests

    /// <summary>
    /// Local copies of the request settings. They are changed by the arrows or toggles and written
    /// to RiskUser only in ExitRequests.
    /// </summary>
    private RiskUser.GameRequestSettings gameRequestSetting;
    private RiskUser.FriendRequestSettings friendRequestSetting;
    private TextMeshProUGUI txtOver13GameRequest, txtOver13FriendRequest;
    private Button btnOver13GamesNext, btnOver13GamesPrevious, btnOver13FriendsNext, btnOver13FriendsPrevious;
    private Toggle toggleUnder13GameRequest, toggleUnder13FriendRequest;

    private void InitRequests()
    {
        this.txtOver13GameRequest = Get<TextMeshProUGUI>(this.sectionRequestsOver13, "gameContainer/gameArea/text");
        this.txtOver13FriendRequest = Get<TextMeshProUGUI>(this.sectionRequestsOver13, "friendContainer/friendArea/text");
        this.btnOver13GamesNext = Get<Button>(this.sectionRequestsOver13, "gameContainer/gameArea/btnNext");
        this.btnOver13GamesNext.onClick.AddListener(() => ChangeGameRequests(true));

        this.btnOver13GamesPrevious = Get<Button>(this.sectionRequestsOver13, "gameContainer/gameArea/btnPrevious");
        this.btnOver13GamesPrevious.onClick.AddListener(() => ChangeGameRequests(false));

        this.btnOver13FriendsNext = Get<Button>(this.sectionRequestsOver13, "friendContainer/friendArea/btnNext");
        this.btnOver13FriendsNext.onClick.AddListener(() => ChangeFriendRequests(true));

        this.btnOver13FriendsPrevious = Get<Button>(this.sectionRequestsOver13, "friendContainer/friendArea/btnPrevious");
        this.btnOver13FriendsPrevious.onClick.AddListener(() => ChangeFriendRequests(false));

        this.toggleUnder13GameRequest = Get<Toggle>(this.sectionRequestsUnder13, "toggleGameRequest");
        // Under-13 toggles map on to On or Confirm and off to Off, so no other value can be chosen
        // there.
        this.toggleUnder13GameRequest.onValueChanged.AddListener((on) => { gameRequestSetting = on ? RiskUser.GameRequestSettings.On : RiskUser.GameRequestSettings.Off; });

        this.toggleUnder13FriendRequest = Get<Toggle>(this.sectionRequestsUnder13, "toggleFriendRequest");
        this.toggleUnder13FriendRequest.onValueChanged.AddListener((on) => { friendRequestSetting = on ? RiskUser.FriendRequestSettings.Confirm : RiskUser.FriendRequestSettings.Off; });

        Get<AutoSelectOther>(this.sectionRequestsOver13, "gameContainer/gameArea/AutoSelectGame").ProcessDirectionCallback += AutoSelectGamesLeftRight;
        Get<AutoSelectOther>(this.sectionRequestsOver13, "friendContainer/friendArea/AutoSelectFriend").ProcessDirectionCallback += AutoSelectFriendsLeftRight;
        Get<AutoSelectOther>(this.sectionRequestsUnder13, "AutoSelectGame").ProcessDirectionCallback += AutoSelectGamesToggle;
        Get<AutoSelectOther>(this.sectionRequestsUnder13, "AutoSelectFriends").ProcessDirectionCallback += AutoSelectFriendsToggle;
    }

    private void EnterRequests()
    {
        // A stored None is shown as Off. ExitRequests then sees a difference and saves Off.
        this.gameRequestSetting = RiskUser.gameRequestSettings;
        if (this.gameRequestSetting == RiskUser.GameRequestSettings.None)
            this.gameRequestSetting = RiskUser.GameRequestSettings.Off;

        this.friendRequestSetting = RiskUser.friendRequestSettings;
        if (this.friendRequestSetting == RiskUser.FriendRequestSettings.None)
            this.friendRequestSetting = RiskUser.FriendRequestSettings.Off;

        // Adults get arrow pickers labelled from copy; others get on/off toggles, where any value
        // other than Off counts as on.
        if (RiskUser.IsAdult)
        {
            this.RefreshRequests();
        }
        else
        {
            this.toggleUnder13GameRequest.isOn = this.gameRequestSetting != RiskUser.GameRequestSettings.Off;
            this.toggleUnder13FriendRequest.isOn = this.friendRequestSetting != RiskUser.FriendRequestSettings.Off;
        }
    }

    private void ExitRequests()
    {
        // Both settings are written together when either one differs.
        if (RiskUser.gameRequestSettings != this.gameRequestSetting || RiskUser.friendRequestSettings != this.friendRequestSetting)
        {
            this.settingsChanged = true;
            RiskUser.gameRequestSettings = this.gameRequestSetting;
            RiskUser.friendRequestSettings = this.friendRequestSetting;
        }
    }

    private void RefreshRequests()
    {
        // The copy arrays are read with an offset of 1. Example: a setting whose enum value is 1
        // shows element 0.
        this.txtOver13GameRequest.text = Data.copy.eGameRequestSettings.ToArray()[(int)this.gameRequestSetting - 1];
        this.txtOver13FriendRequest.text = Data.copy.eFriendRequestSettings.ToArray()[(int)this.friendRequestSetting - 1];
    }

    private void ChangeGameRequests(bool forward)
    {
        Data.audio.sfx_UiSettingsButtonToggle.Play();

        this.gameRequestSetting += forward ? 1 : -1;

        // Wraps at both ends: past Off lands on All, and None or below lands on Off, so None
        // cannot be chosen.
        if (this.gameRequestSetting > RiskUser.GameRequestSettings.Off)
            this.gameRequestSetting = RiskUser.GameRequestSettings.All;
        else if (this.gameRequestSetting <= RiskUser.GameRequestSettings.None)
            this.gameRequestSetting = RiskUser.GameRequestSettings.Off;

        this.RefreshRequests();
    }

    private void ChangeFriendRequests(bool forward)
    {
        Data.audio.sfx_UiSettingsButtonToggle.Play();

        this.friendRequestSetting += forward ? 1 : -1;

        // Same wrap for friends, except the lower bound is Confirm: a value below Confirm lands on
        // Off.
        if (this.friendRequestSetting > RiskUser.FriendRequestSettings.Off)
            this.friendRequestSetting = RiskUser.FriendRequestSettings.All;
        else if (this.friendRequestSetting < RiskUser.FriendRequestSettings.Confirm)
            this.friendRequestSetting = RiskUser.FriendRequestSettings.Off;

        this.RefreshRequests();
    }

#endregion

#region notifications

    private bool pushNotificationSetting;
    private Toggle togglePush;

    /// <summary>
    /// IsAdult is read once, here in Init. Only the adult branch wires the listener, and turning it
    /// on records that notifications were requested.
    /// </summary>
    private void InitPushNotifications()
    {
        if (RiskUser.IsAdult)
        {
            this.togglePush = Get<Toggle>(this.sectionPushNotifications, "togglePush");
            this.togglePush.onValueChanged.AddListener((on) =>
                {
                    this.pushNotificationSetting = on;
                    if (on)
                        RiskUser.hasRequestedNotifications = true;
                });

            Get<AutoSelectOther>(this.sectionPushNotifications, "AutoSelectNotification").ProcessDirectionCallback += AutoSelectPushToggle;
        }
        else
        {
            this.togglePush = Get<Toggle>(this.sectionPushNotifications, "togglePush");
            this.pushNotificationSetting = false;
        }
    }

    private void EnterPushNotifications()
    {
        if (RiskUser.IsAdult)
        {
            this.pushNotificationSetting = RiskUser.pushNotifications;
            this.togglePush.isOn = this.pushNotificationSetting;
        }
        else
            this.pushNotificationSetting = false;
    }

    private void ExitPushNotifications()
    {
        if (RiskUser.IsAdult)
        {
            // Also counts as a change when notifications are on but no token is stored, so the
            // back button fetches a token and saves.
            if (RiskUser.pushNotifications != this.pushNotificationSetting || (this.pushNotificationSetting && string.IsNullOrEmpty(RiskUser.pushNotificationToken)))
            {
                this.settingsChanged = true;
                RiskUser.pushNotifications = this.pushNotificationSetting;
            }
        }
        else
            this.pushNotificationSetting = false;
    }

#endregion

#region discover games

    private bool discovergamesSetting;
    private bool showDiscoverMessageOnReturn;
    private Toggle toggleDiscover;
    private RectTransform toggleDiscoverTransform;

    private void InitDiscoverGames()
    {
        this.toggleDiscover = Get<Toggle>(this.sectionDiscoverGames, "toggleDiscover");
        this.toggleDiscover.onValueChanged.AddListener(OnDiscoverSettingsChanged);
        this.toggleDiscoverTransform = Get<RectTransform>(this.sectionDiscoverGames, "toggleDiscover");

        Debug.Log("toggleDiscover: " + this.toggleDiscoverTransform.localPosition.x);
        
        Get<AutoSelectOther>(this.sectionDiscoverGames, "AutoSelectDiscover").ProcessDirectionCallback += AutoSelectLocalGamesToggle;
    }

    private void EnterDiscoverGames()
    {
        // Set before changing the toggle so that loading the stored value does not open the terms
        // popup. It is cleared at the end in case the value did not change and no event fired.
        this.ignoreDiscoverGamesChange = true;

        discovergamesSetting = RiskUser.discoverGames;

        // After returning from the terms page opened by the popup link, the toggle is switched on
        // with the guard off. If it was off, the change fires the listener and the terms popup
        // reopens.
        if (showDiscoverMessageOnReturn)
        {
            this.ignoreDiscoverGamesChange = false;
            this.toggleDiscover.isOn = true;
            showDiscoverMessageOnReturn = false;
        }
        else
        {
            this.toggleDiscover.isOn = discovergamesSetting;
        }

        this.ignoreDiscoverGamesChange = false;
    }

    private void ExitDiscoverGames()
    {
        // Set so that no later toggle change made by code opens the popup while the screen is
        // left.
        this.ignoreDiscoverGamesChange = true;
        
        if (RiskUser.discoverGames != this.discovergamesSetting)
        {
            this.settingsChanged = true;
            RiskUser.discoverGames = this.discovergamesSetting;
        }        
    }

    private void OnDiscoverSettingsChanged(bool on)
    {
        if (ignoreDiscoverGamesChange)
        {
            ignoreDiscoverGamesChange = false;
            return;
        }

        // The choice is recorded before the popup. Its answer overwrites it in
        // OnCloseLocalGamesMessage.
        this.discovergamesSetting = on;

        if (on)
        {
            // Turning discovery on needs the terms popup to be accepted: confirm keeps it on, and
            // reject turns it back off.
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, callback: OnCloseLocalGamesMessage, attention: Data.copy.popup_gameAutoDetectTermsConditions);
            // The popup link counts as a reject, then goes to the help center Terms page through
            // the back-button flow. It also asks the next Enter to reopen this choice.
            UiManager.overlay.popup.SetLinkCallback(
                () => {
                    OnCloseLocalGamesMessage(UiModule_popup.eResponse.reject);                    
                    UiManager.overlay.popup.Close();
                    this.toHelpCenter = true;
                    this.openAt = Ui_helpCenter.HelpCenterPages.Terms;
                    this.OnBackButtonPressed();
                    this.showDiscoverMessageOnReturn = true;
                }
                , 0);
        }

        Debug.Log("toggleDiscover: " + this.toggleDiscoverTransform.localPosition.x);
    }

    private void OnCloseLocalGamesMessage(UiModule_popup.eResponse response)
    {
        Settings.hasSeenLocalDiscoveryMessage = true;
        this.discovergamesSetting = response == UiModule_popup.eResponse.confirm;
        // The guard is set only when the toggle will actually change, so the change made by code
        // is swallowed. Example: reject while the toggle is on gives a setting of false and a
        // guard of true, and setting isOn to false fires once and is ignored.
        this.ignoreDiscoverGamesChange = this.toggleDiscover.isOn != discovergamesSetting;
        this.toggleDiscover.isOn = discovergamesSetting;
    }

#endregion

#region Miscellaneous

    private Toggle toggleEndPhase;
    private void InitEndPhase()
    {
        this.toggleEndPhase = Get<Toggle>(this.sectionEndPhase, "togglePhase");
        this.toggleEndPhase.onValueChanged.AddListener(OnPhaseSettingsChanged);

        Get<AutoSelectOther>(this.sectionEndPhase, "AutoSelectPhase").ProcessDirectionCallback += AutoSelectEndPhaseToggle;
    }

    private void EnterEndPhase()
    {
        // These gameplay toggles write to Settings directly from their listeners, so they take
        // effect at once and are never sent to the server on back.
        this.toggleEndPhase.isOn = Settings.confirmEndPhase;
    }


    private void OnPhaseSettingsChanged(bool on)
    {
        Settings.confirmEndPhase = on;
    }

    private Toggle toggleTurnVibration;
    private void InitTurnVibration()
    {
        this.toggleTurnVibration = Get<Toggle>(this.sectionTurnVibration, "toggleVibration");
        this.toggleTurnVibration.onValueChanged.AddListener(OnVibrationSettingsChanged);

        Get<AutoSelectOther>(this.sectionTurnVibration, "AutoSelectVibration").ProcessDirectionCallback += this.AutoSelectTurnVibrationToggle;
    }

    private void EnterTurnVibration()
    {
        this.toggleTurnVibration.isOn = Settings.turnVibration;
    }

    private void OnVibrationSettingsChanged(bool on)
    {
        Settings.turnVibration = on;
    }

    private Toggle toggleTerritoryNames;
    private void InitTerritoryNames()
    {
        this.toggleTerritoryNames = Get<Toggle>(this.sectionTerritoryNames, "toggleTerritoryNames");
        this.toggleTerritoryNames.onValueChanged.AddListener(OnTerritoryNamesSettingsChanged);

        Get<AutoSelectOther>(this.sectionTerritoryNames, "AutoSelectTerritoryNames").ProcessDirectionCallback += AutoSelectTerritoryNamesToggle;
    }

    private void EnterTerritoryNames()
    {
        this.toggleTerritoryNames.isOn = Settings.territoryNames;
    }

    private void OnTerritoryNamesSettingsChanged(bool on)
    {
        Settings.territoryNames = on;
    }
    
    /// <summary>
    /// Set before calling OnBackButtonPressed so that, after any save, OnSettingsChangedCallback
    /// opens the help center at openAt instead of going home.
    /// </summary>
    private bool toHelpCenter = false;
    private Ui_helpCenter.HelpCenterPages openAt;

    private Button helpButton;
    private void InitHelp()
    {
        this.helpButton = Get<Button>(scrollContent, "sectionHelpCenter/btnHelp");
        // Closes any open popup, then leaves through the back-button flow, so changed settings are
        // saved before the help center opens at its menu.
        this.helpButton.onClick.AddListener(() =>
            {
                UiManager.overlay.popup.Close();
                this.toHelpCenter = true;
                this.openAt = Ui_helpCenter.HelpCenterPages.Menu;
                this.OnBackButtonPressed();
                Data.audio.sfx_UiSettingsButtonBlue.Play();
            });

        Get<AutoSelectOther>(this.scrollContent, "sectionHelpCenter/AutoSelectHelp").ProcessDirectionCallback += AutoSelectHelpCenter;
    }

    /// <summary>
    /// Up and down focus the help button, while left and right let the auto-selector search in that
    /// direction.
    /// </summary>
    private Selectable AutoSelectHelpCenter(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Up:
            case MoveDirection.Down:
                return helpButton;
            case MoveDirection.Left:
            case MoveDirection.Right:
                return autoSelector.FindInDirection(direction);
            default:
                return null;
        }
    }

    private void InitRestorePurchases()
    {
    }

    private RedeemCodeModule _redeemCodeModule;

    private void InitRedeemCode()
    {
        // Built as a tray module like the password modules; the button hides the back button and
        // opens the tray.
        this._redeemCodeModule = CreateModule<RedeemCodeModule>("Redeem Code Module");
        AddTray(eTray.settingsRedeemCode, _redeemCodeModule, true, _redeemCodeModule.go);
        _redeemCodeModule.canAutoScroll = false;
        Get<Button>(this.sectionRedeemCode, "Redeem Code Button").onClick.AddListener(this.OnRedeemCodeClick);
    }

    private void EnterRedeemCode()
    {
    }

    private void OnRedeemCodeClick()
    {
        // Logs the redeem-code press with user ID and premium status.
        Data.tracking.t_RedeemCode.LogEvent(null, null, null, new Dimension[] { Dimension.Set(DimensionIndexes.USERID, DTracking.UserID), Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium) }, null);

        Data.audio.sfx_UiHomeBlueButtons.Play();
        this.SetBackButtonVisibility(false);
        this.OpenTray(eTray.settingsRedeemCode);
    }

    private Image imgLanguage;
    private TextMeshProUGUI txtLanguage;
    private void InitLanguage()
    {
        this.imgLanguage = Get<Image>(this.sectionLanguage, "languageContainer/languageArea/layout/icon");
        this.txtLanguage = Get<TextMeshProUGUI>(this.sectionLanguage, "languageContainer/languageArea/layout/text");

        Get<Button>(this.sectionLanguage, "languageContainer/languageArea/btnNext").onClick.AddListener(() => ChangeLanguage(true));
        Get<Button>(this.sectionLanguage, "languageContainer/languageArea/btnPrevious").onClick.AddListener(() => ChangeLanguage(false));
        // The language section is hidden here, and Enter never shows it again.
        this.sectionLanguage.SetActive(false);
    }

    private void EnterLanguage()
    {
        this.languageChanged = false;
        this.RefreshLanguage();
    }

    void EnterUserID()
    {
        // Shows the numeric ID from Settings each time the screen is entered.
        TextMeshProUGUI userIdText = Get<TextMeshProUGUI>(this.sectionUserID, "txtUserID");
        userIdText.text = Settings.userID.ToString();
    }

    private void ExitLanguage()
    {
        // The language is changed live on DTranslation, so on exit it is compared with the stored
        // RiskUser value and saved when the two differ.
        if (RiskUser.language != DTranslation.language)
        {
            this.settingsChanged = true;
            RiskUser.language = DTranslation.language;
        }
    }

    private void RefreshLanguage()
    {
        // The icon sprite name is the enum name appended to "icon_lang_". The label is the
        // comma-separated English copy indexed by the enum value. Example: value 2 shows the third
        // entry.
        this.imgLanguage.sprite = Assets.Get<Sprite>("icon_lang_" + Enum.GetName(typeof(DTranslation.eLanguage), DTranslation.language));
        this.txtLanguage.text = Data.copy.ui_chooselanguage_languages.en.Split(',')[(int)DTranslation.language];
    }

    private void ChangeLanguage(bool forward)
    {
        // Enum arithmetic with wrap: past it lands on en, and before en lands on it.
        DTranslation.language += forward ? 1 : -1;

        if (DTranslation.language > DTranslation.eLanguage.it)
            DTranslation.language = DTranslation.eLanguage.en;
        else if (DTranslation.language < DTranslation.eLanguage.en)
            DTranslation.language = DTranslation.eLanguage.it;

        this.languageChanged = true;
        // Enter is re-run so every control is reloaded with the new language, while
        // languageChanged keeps the scroll where it was.
        this.Enter();
    }

    private HoverButton btnPrivacy, btnTerms, btnAboutAds;
    private void InitLegal()
    {
        this.btnPrivacy = Get<HoverButton>(this.scrollContent, "sectionLegal/Layout/linkPrivacy");
        // The legal links use the same help-center routing as the help button: set the page, then
        // leave through the back-button flow.
        this.btnPrivacy.onClick.AddListener(() =>
        {
            this.toHelpCenter = true;
            this.openAt = Ui_helpCenter.HelpCenterPages.Privacy;
            this.OnBackButtonPressed();
        });

        this.btnTerms = Get<HoverButton>(this.scrollContent, "sectionLegal/Layout/linkTerms");
        this.btnTerms.onClick.AddListener(() =>
        {
            this.toHelpCenter = true;
            this.openAt = Ui_helpCenter.HelpCenterPages.Terms;
            this.OnBackButtonPressed();
        });

        // Moving left from the privacy link focuses the overlay back button.
        Navigation nav = btnPrivacy.navigation;
        nav.selectOnLeft = UiManager.overlay.BtnBack;
        btnPrivacy.navigation = nav;

        this.btnAboutAds = Get<HoverButton>(this.scrollContent, "sectionLegal/Layout/linkAboutAds");
        // Opens the ads information page in an external browser through Main.OpenUrl.
        this.btnAboutAds.onClick.AddListener(() => 
        {
            Main.OpenUrl("http://www.publisher.example/en-us/privacy-connectedtv#ADS", Main.LinkType.ExternalRalrelia);
        });
    }

    private void InitLogout()
    {
        Get<Button>(this.scrollContent, "sectionLogout/btnLogout").onClick.AddListener(() =>
            {
                WillLogoutDestroyAccount();
                Data.audio.sfx_UiSettingsButtonBlue.Play();
            });
    }

    /// <summary>
    /// Logout that would destroy the account needs a confirmation popup. Otherwise the user is
    /// logged out and sent to the age screen at once.
    /// </summary>
    private void WillLogoutDestroyAccount()
    {
        bool willDestroy = RiskUser.WillLogoutDestroyAccount();

        if (willDestroy)
            UiManager.overlay.popup.Open(UiModule_popup.eType.attention, attention: Data.copy.popup_logoutWillDestroyAccount, callback: this.OnLogoutConfirm);
        else
        {
            RiskUser.Logout();
            UiManager.Goto(eState.age, true);
        }
    }

    private void OnLogoutConfirm(UiModule_popup.eResponse response)
    {
        // Only confirm logs out; reject keeps the user on this screen.
        if (response == UiModule_popup.eResponse.confirm)
        {
            RiskUser.Logout();
            UiManager.Goto(eState.age, true);
        }
    }
    
    private void InitCredits()
    {
        Get<TextMeshProUGUI>(this.scrollContent, "sectionCredits/txtVersion").text = "v1.12.46.375";
    }
#endregion

#region Error Handling
    /// <summary>
    /// 923, 924 and 925 each open a connection-error popup carrying the Facebook, Google Play or
    /// Game Center button label. Every other code goes to the base handler.
    /// </summary>
    public override void HandleError(int errorCode)
    {
        if (errorCode == 923)
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnFacebook.copy, errorCode);
        else if (errorCode == 924)
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGooglePlay.copy, errorCode);
        else if (errorCode == 925)
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_loginConnectionError, Data.copy.ui_createProfile_btnGameCenter.copy, errorCode);
        else
            base.HandleError(errorCode);
    }

#endregion

#region Toggle Selected Navigation

    private Selectable AutoSelectNameLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToLeftRight(btnChangeNamePrevious, btnChangeNameNext, direction);
    }

    private Selectable AutoSelectGamesLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToLeftRight(btnOver13GamesPrevious, btnOver13GamesNext, direction);
    }

    private Selectable AutoSelectFriendsLeftRight(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToLeftRight(btnOver13FriendsPrevious, btnOver13FriendsNext, direction);
    }

    /// <summary>
    /// Up, left and down focus the left arrow, and right focuses the right arrow, so a vertical
    /// move into the row lands on its left arrow.
    /// </summary>
    private Selectable AutoSelectToLeftRight(Selectable leftArrow, Selectable rightArrow, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Up:
            case MoveDirection.Left:
            case MoveDirection.Down:
                return leftArrow;
            case MoveDirection.Right:
                return rightArrow;
            default:
                return null;
        }
    }

    private Selectable AutoSelectGamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleUnder13GameRequest, direction);
    }

    private Selectable AutoSelectFriendsToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleUnder13FriendRequest, direction);
    }

    private Selectable AutoSelectPushToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(togglePush, direction);
    }

    private Selectable AutoSelectLocalGamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleDiscover, direction);
    }

    private Selectable AutoSelectEndPhaseToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleEndPhase, direction);
    }

    private Selectable AutoSelectTurnVibrationToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleTurnVibration, direction);
    }

    private Selectable AutoSelectTerritoryNamesToggle(AutoSelectOther autoSelector, MoveDirection direction)
    {
        return AutoSelectToToggle(toggleTerritoryNames, direction);
    }

    /// <summary>
    /// Up, down and right focus the toggle, and left jumps to the overlay back button; any other
    /// direction returns null.
    /// </summary>
    private Selectable AutoSelectToToggle(Selectable toggle, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Down:
            case MoveDirection.Right:
            case MoveDirection.Up:
                return toggle;
            case MoveDirection.Left:
                return UiManager.overlay.BtnBack;
            default:
                return null;
        }
    }

#endregion
}
