/*
 * Runs the home menu screen: it wires the mode, footer and profile buttons once in Init, then on
 * every Enter resets the screen for the current user and walks a fixed chain of one-shot prompts.
 * Adult users see the buttonsOver13 container, shop and leaderboard; others see buttonsUnder13
 * with those two buttons hidden. Enter shows at most one prompt per visit, because each tip branch
 * returns early; popups that close hand control to CheckForExistingGame or CheckAutoOffer.
 * CheckForExistingGame handles token refunds and resuming saved games, and otherwise falls through
 * to a security re-init check that refreshes the friend-request badges. Exit detaches the
 * friend-change handler that UpdateFriendRequests attaches.
 */
using System;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Ui_home : Ui {
    public Ui_home() : base(eState.home, true, true) { }

    private UiModule_castAd _castAd;
    private UiModule_premiumAd _premiumAd;
    private RectTransform _panelRing;
    private RectTransform _panelName;
    private CmpAvatarRing _avatarRing;
    private TMPro.TextMeshProUGUI _txtRank;
    private TMPro.TextMeshProUGUI _txtName;
    private Image _medal;
    private Image _iconNewFriendsOver13;
    private Image _iconNewFriendsUnder13;
    private Image _iconNewPurchases;
    /// <summary>
    /// Only one of these two containers is active at a time; Enter picks it from RiskUser.IsAdult,
    /// and help tooltips and CheckWideButtons look up the same button names inside whichever
    /// container applies.
    /// </summary>
    private GameObject _containerOver13;
    private GameObject _containerUnder13;
    private Button _shopButton;
    private Button _leaderboardButton;
    private Button _logoButton;
    private UiModule_autoOfferFooter _autoOfferFooter;
    private UiModule_autoOfferPopup _autoOfferPopup;
    /// <summary>
    /// Time of the last security init, set in Init and after each reply with error -1;
    /// DoInitSecurityCheck compares against it to limit re-inits to one per half hour.
    /// </summary>
    private DateTime _lastCheckedInit;
    /// <summary>
    /// Enter enables exactly one of these two icons for adults, according to
    /// Settings.canPlayStrangers.
    /// </summary>
    private Image _strangersIcon;
    private Image _strangersIconLocked;

    /// <summary>
    /// Regaining focus while home is the current state runs the security check with
    /// autoCheckRequests false, so within the half-hour window nothing happens.
    /// </summary>
    void OnApplicationFocus(bool focus) {
        if (focus && UiManager.current != null && UiManager.current.state == eState.home) {
            DoInitSecurityCheck(false);
        }
    }

    public override void Init() {
        base.Init();

        _castAd = CreateModule<UiModule_castAd>("module_castAd");
        _castAd.go.transform.localPosition = Vector3.zero;
        _premiumAd = CreateModule<UiModule_premiumAd>("module_premiumAd");
        _premiumAd.go.transform.localPosition = Vector3.zero;

        // Both containers are looked up before any child buttons, because the later Get calls
        // search inside them.
        _containerOver13 = Get<Transform>("buttonsOver13").gameObject;
        _containerUnder13 = Get<Transform>("buttonsUnder13").gameObject;

        Get<Button>(_containerOver13, "btnSingle").onClick.AddListener(OnSinglePlayerClick);
        Get<Button>(_containerOver13, "btnPassPlay").onClick.AddListener(OnPassAndPlayClick);
        Get<Button>(_containerUnder13, "btnSingle").onClick.AddListener(OnSinglePlayerClick);
        Get<Button>(_containerUnder13, "btnPassPlay").onClick.AddListener(OnPassAndPlayClick);
        Get<Button>(_containerOver13, "btnOnline").onClick.AddListener(OnPlayOnlineClick);
        Get<Button>(_containerOver13, "btnFriends").onClick.AddListener(OnPlayFriendsClick);
        Get<Button>(_containerUnder13, "btnProfile").onClick.AddListener(OnProfileClick);
        Get<Button>(_containerUnder13, "btnFriends").onClick.AddListener(OnPlayFriendsClick);

        _avatarRing = Get<CmpAvatarRing>("btnProfile/waistRing");
        _panelRing = _avatarRing.GetComponent<RectTransform>();
        _panelName = Get<RectTransform>("btnProfile/panelInfo");
        _logoButton = Get<Button>("logoRisk");
        _logoButton.onClick.AddListener(OnLogoClick);

        _shopButton = Get<Button>("btnShop");
        _leaderboardButton = Get<Button>("btnLeaderboard");

        _autoOfferFooter = CreateModule<UiModule_autoOfferFooter>("Auto Offer Footer");
        // The offer footer and popup start hidden; CheckAutoOffer decides later whether to show
        // them.
        _autoOfferFooter.rectTransform.Hide();
        _autoOfferPopup = CreateModule<UiModule_autoOfferPopup>("Auto Offer Popup");
        _autoOfferPopup.rectTransform.Hide();

        Get<Button>("btnSettings").onClick.AddListener(() => { 
            UiManager.Goto(eState.settings); 
            Data.audio.sfx_UiSmallFooterButtons.Play();
        });
        Get<Button>("btnShop").onClick.AddListener(() => { 
            AttemptToGoToStore();
			Data.audio.sfx_UiSmallFooterButtons.Play();
		});
        Get<Button>("btnLeaderboard").onClick.AddListener(() => { 
            UiManager.Goto(eState.leaderboard);
            Data.audio.sfx_UiSmallFooterButtons.Play();
        });
        Get<Button>("btnNews").onClick.AddListener(() => { 
            UiManager.Goto(eState.news);
            Data.audio.sfx_UiSmallFooterButtons.Play();
        });

        Get<Button>("btnProfile").onClick.AddListener(OnProfileClick);
        Get<HoverButton>("btnProfile").hover.scaleHover = 1.1f;

        _txtRank = Get<TMPro.TextMeshProUGUI>("btnProfile/panelInfo/txtRank");
        _txtName = Get<TMPro.TextMeshProUGUI>("btnProfile/panelInfo/txtName");
        _medal = Get<Image>("btnProfile/panelInfo/iconMedal");
        _iconNewFriendsOver13 = Get<Image>(_containerOver13, "btnFriends/iconNewFriends");
        _iconNewFriendsUnder13 = Get<Image>(_containerUnder13, "btnFriends/iconNewFriends");
        _iconNewPurchases = Get<Image>("btnShop/iconNewPurchases");

        // Starting the clock here means the first half hour after Init skips SecurityReInit.
        _lastCheckedInit = DateTime.UtcNow;

        // The legal text's first parameter is the current local year, never lower than the fixed
        // floor.
        Get<CmpTranslate>("txtLegal").SetParam(0, Mathf.Max(2015, DateTime.Now.Year).ToString());

        _strangersIcon = Get<Image>(_containerOver13, "btnOnline/icon");
        _strangersIconLocked = Get<Image>(_containerOver13, "btnOnline/iconLocked");
        
        if (Settings.userID != -1)
            GoogleAnalyticsV4.instance.SetUserIDOverride(Settings.userID.ToString());
    }

    public override void Enter() {
        base.Enter();
        GameManager.isPaused = false;
        // The register_install flag is set once, the first time an adult reaches home, and is
        // never cleared here.
        if (RiskUser.IsAdult && !Settings.Get<bool>("register_install"))
            Settings.Set("register_install", true);
        Data.music.music_menu.PlayMusic();

        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);

        // Both friend badges are shrunk to zero on each entry so that OnFriendRequestsUpdated can
        // grow them back only when requests or invites exist.
        _iconNewFriendsOver13.rectTransform.localScale = Vector3.zero;
        _iconNewFriendsUnder13.rectTransform.localScale = Vector3.zero;

        PackManager.Hide();
        // Button anchors depend on the screen width and on which container is active, so they are
        // recomputed on every entry.
        CheckWideButtons();

        UiChromecast.Goto(UiC.eState.idle);
        UiManager.background.SetBgColor(Data.packs.classic.bgColor);
        Assets.PurgeAvatarTextures();
        LocalNotificationManager.ProcessStartupNotification(OnCheckedLocalNotifications);
        UiChromecast.Goto(UiC.eState.idle);

        _containerOver13.SetActive(RiskUser.IsAdult);
        _containerUnder13.SetActive(!RiskUser.IsAdult);
        if (RiskUser.IsAdult) {
            _shopButton.Show();
            _leaderboardButton.Show();
        } else {
            _shopButton.Hide();
            _leaderboardButton.Hide();
        }

        Settings.LoadGameSettings();

        hoverManager.SetFocus(Get<Button>("btnProfile"));
        // The glow refresh is delayed 0.25 s after focus is set on the profile button.
        DOVirtual.DelayedCall(0.25f, () => hoverManager.glow.Update(true));

        if (NetworkManager.isConnected)
            NetworkManager.Disconnect();

        // Avatar
        if (RiskUser.usesRiskAvatar) {
            // A Risk avatar comes from the local Data.avatars table; otherwise the profile texture
            // is fetched asynchronously and set when the callback arrives.
            _avatarRing.SetAvatar(Data.avatars[RiskUser.RiskAvatarID], Config.AvatarColor.Red, 1);
        } else {
            RiskUser.GetProfileAvatar((Texture2D tex) => {
                _avatarRing.SetAvatarImage(tex);
            });
        }

        // Rank
        var rating = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
        _txtRank.text = rating.GetCopy();
        _medal.sprite = rating.GetMedal(true);

        // Name
        _txtName.text = RiskUser.DisplayName;

        GameManager.ClearGame();
        Data.tracking.t_Main_Menu.LogScreen(
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()));

        _castAd.Close(false);
        _premiumAd.Close(false);

        if (RiskUser.IsAdult) {
            _strangersIcon.enabled = Settings.canPlayStrangers;
            _strangersIconLocked.enabled = !Settings.canPlayStrangers;
        }

        #region Tips

        // Set by any branch that shows a tip; if none does, the auto offer check runs at the end
        // of the chain instead.
        bool hasShownTip = false;

        #region    News

        var newsUnread = Settings.newsUnreadCount > 0;
        Get<Image>("btnNews/iconNewItems").gameObject.SetActive(newsUnread);
        if (newsUnread)
            Get<TMPro.TextMeshProUGUI>("btnNews/iconNewItems/txt").text = Settings.newsUnreadCount.ToString();

        // The critical-news popup only appears after a game has been played and with unread items,
        // and never when returning straight from the news screen. It returns early, so
        // CheckForExistingGame runs only from its close callback.
        if (Settings.newsHasPlayedGame && Settings.newsHasCritical && newsUnread) {
            if (UiManager.previous == null || UiManager.previous.state != eState.news) {
                hasShownTip = true;
                // The offer check runs together with this popup rather than after it.
                CheckAutoOffer();
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, delegate (UiModule_popup.eResponse response) {
                    if (response == UiModule_popup.eResponse.confirm) {
                        Settings.newsHasCritical = false;
                        UiManager.Goto(eState.news);
                    }
                    CheckForExistingGame();
                }, Data.copy.popup_unreadNewsReadNow, Settings.newsUnreadCount);
                return;
            }
        }

        #endregion

        // Saved and online games are checked before the remaining tips, because they get priority
        // over the ordinary prompts.
        CheckForExistingGame();

        #region    Profile

        // The counter rises by one on each entry up to 10. Example: a value of 4 becomes 5, which
        // shows the profile tooltip and jumps the counter to 10, so the tip appears once.
        // OnProfileClick also sets it to 10, which suppresses the tip.
        if (Settings.homeProfileTipCounter < 10) {
            Settings.homeProfileTipCounter ++;

            if (Settings.homeProfileTipCounter == 5) {
                hasShownTip = true;
                Settings.homeProfileTipCounter = 10;
                // Keeps the avatar from darkening while the tooltip points at it; Exit clears this
                // again.
                _avatarRing.Animation().preventDarken = true;

                UiManager.overlay.tooltip.Open(Get<RectTransform>("btnProfile"), Data.tooltip.tip_homeProfileButton, 1.5f, UiModule_tooltip.eEdge.top);
                UiManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
                CheckForExistingGame();
                return;
            }
        }

        #endregion

        #region    Global Domination

        // The strangers-mode tooltip is shown only once to adults, and the flag is set before the
        // tooltip opens.
        if (RiskUser.IsAdult && !Settings.hasSeenStrangersModeMessage) {
            hasShownTip = true;
            Settings.hasSeenStrangersModeMessage = true;

            UiManager.overlay.tooltip.Open(Get<Transform>(_containerOver13, "btnOnline"), Data.tooltip.tip_homeGlobalDominationAvailable, 0.05f, UiModule_tooltip.eEdge.top);
            UiManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
            return;
        }

        #endregion

        #region    Chromecast Explanation

        // The cast ad is shown once and skipped on excluded devices; it calls CheckForExistingGame
        // when it closes.
        if (!Settings.hasSeenCastMessage && !Settings.deviceExcludedFromCC) {
            Settings.hasSeenCastMessage = true;
            UiManager.overlay.SetHelpVisible(false);
            _castAd.Open(CheckForExistingGame);
            return;
        }

        #endregion
        
        #region    Premium

        if (RiskUser.IsAdult && !Settings.isPremium) {
            // With no tokens, the premium ad is shown once, tracked by premiumAdNoTokens. It
            // appears only when the store is cached and no auto offer is running; if the store is
            // not cached, the plugins are initialised so a later visit can show it.
            if (Settings.tokens == 0 && !Settings.premiumAdNoTokens) {
                if (DIap.IsStoreCached) {
                    if (AutoOfferManager.GetCurrentOffer() == null) {
                        UiManager.overlay.SetHelpVisible(false);
                        Settings.premiumAdNoTokens = true;
                        _premiumAd.Open(CheckForExistingGame);
                        return;
                    }
                } else if (!DIap.isInited) {
                    DIap.InitPlugins();
                }
            } else {
                // Otherwise the ad shows after game counts 1, 6, 11, and so on. Example:
                // gamesStarted 6 with lastSeenPremiumAdGames 1 passes, then 6 is recorded, so
                // later entries at 6 do nothing until the count reaches 11.
                if (Settings.gamesStarted % 5 == 1 && Settings.gamesStarted > Settings.lastSeenPremiumAdGames) {
                    if (DIap.IsStoreCached) {
                        if (AutoOfferManager.GetCurrentOffer() == null) {
                            UiManager.overlay.SetHelpVisible(false);
                            Settings.lastSeenPremiumAdGames = Settings.gamesStarted;
                            _premiumAd.Open(CheckForExistingGame);
                            return;
                        }
                    } else if (!DIap.isInited) {
                        DIap.InitPlugins();
                    }
                }
            }
        }

        #endregion
    
        #region    Add name / password

        // Fires when gamesStarted is 3, 8, 13 and so on, but the flag is set before the account
        // checks. An account that already has a password therefore uses up this tip without seeing
        // anything.
        if (Settings.gamesStarted % 5 == 3 && !Settings.hasSeenhomeCanAddNameTip) {
            Settings.hasSeenhomeCanAddNameTip = true;
            if (RiskUser.HasRiskAccount) {
                if (!RiskUser.HasRiskPassword) {
                    hasShownTip = true;
                    UiManager.overlay.tooltip.Open(Get<Button>("btnSettings").transform, Data.tooltip.tip_homeCreatePassword, 0.05f, UiModule_tooltip.eEdge.top);
                    UiManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
                }
            } else {
                hasShownTip = true;
                UiManager.overlay.tooltip.Open(Get<Button>("btnSettings").transform, Data.tooltip.tip_homeCreateName, 0.05f, UiModule_tooltip.eEdge.top);
                UiManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
            }
        }

        #endregion

        // Every tip branch above registers CheckAutoOffer as its tooltip-closed callback, so the
        // offer check runs exactly once per entry whichever way this chain goes.
        if (!hasShownTip)
            CheckAutoOffer();

        #endregion

        // Reached only when no earlier branch returned.
        UpdateFriendRequests(false);
    }

    public override void EnterAnim() {		
        UiManager.background.AnimatePopin();
        if (RiskUser.usesRiskAvatar) {
            _avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.5f, true);
            Data.audio.sfx_UiHomeAvatarAppear.Play();
        }

        // The ring pops from y 20 up to y 60 while scaling from zero to full size, with each axis
        // following its own curve from Data.ani.homePopin.
        _panelRing.anchoredPosition = new Vector2(0, 20);
        _panelRing.DOAnchorPos(new Vector2(0, 60), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.2f);

        _panelRing.localScale = new Vector3(0, 0, 1);
        _panelRing.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0.1f);
        _panelRing.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0.1f);

        // The name panel rises from y -100 to its resting position, scaling in alongside the ring.
        _panelName.anchoredPosition = new Vector2(0, -100);
        _panelName.DOAnchorPos(Vector2.zero, Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f);

        _panelName.localScale = new Vector3(0, 0, 1);
        _panelName.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0f);
        _panelName.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0f);

        _iconNewPurchases.rectTransform.localScale = Vector3.zero;
        // The purchases badge pops in whenever the stored pack count from the last shop visit
        // differs from the current Data.packs.Length.
        if (Settings.storeItemsLastVisitedShop != Data.packs.Length)
            _iconNewPurchases.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration).SetCurve(Data.ani.homeAlerts, "scale", 0.2f);
    }

    public override void Exit(eState stateNext, bool isCloseTray) {
        base.Exit(stateNext, isCloseTray);
        _avatarRing.Animation().preventDarken = false;
        // Detaches the handler that UpdateFriendRequests attached, so badge updates stop once home
        // is left.
        RiskUser.OnFriendsOrNotificationsChanged -= OnFriendRequestsUpdated;
    }
    
    public override void AndroidBackButton() {
        // Back closes the auto offer popup if it is open; otherwise it quits the app from the home
        // screen.
        if (_autoOfferPopup.isOpen) 
            _autoOfferPopup.Close(true);
        else 
            QuitApp();
    }
    
    public override void OnControllerShake() {
        OnLogoClick();
    }

    public override void HandleError(int errorCode) {
        // These error codes are swallowed here and not passed to the base handler. All other
        // codes, including those from OnUserStatsUpdated, go to base.HandleError.
        if (errorCode == 900 || errorCode == 902) {
            return;
        }

        if (errorCode == 944) {
            return;
        }

        base.HandleError(errorCode);
    }

    public override void OnHelpPressed() {
        OnHelpSingle();
    }


    public void UpdateFriendRequests(bool forceRefresh) {
        // The handler is removed in Exit. Repeated calls while home stays open, from Enter and the
        // security check paths, replace it rather than adding it again.
        RiskUser.OnFriendsOrNotificationsChanged -= OnFriendRequestsUpdated;
        RiskUser.OnFriendsOrNotificationsChanged += OnFriendRequestsUpdated;
        // The badges are refreshed immediately from cached data, then a server check is started
        // whose changes arrive through the event.
        OnFriendRequestsUpdated();
        RiskUser.CheckForFriendAndInviteChanges();
    }

    protected override void Update() {
        base.Update();
    }

    private void CheckWideButtons() {
        var rectTransform = transform as RectTransform;
        // A root rect wider than 1900 units counts as tablet; there the outer button edges sit at
        // 10% and 90% of the width instead of 1% and 99%.
        var isTabletAsphectRation = rectTransform.rect.width > 1900;

        // The adult and child branches adjust their own containers' buttons, with online and
        // profile holding the same right-hand slot.
        if (RiskUser.IsAdult) {
            rectTransform = Get<RectTransform>(_containerOver13, "btnSingle");
            rectTransform.anchorMin = new Vector2(isTabletAsphectRation ? 0.1f : 0.01f, 0.5f);
            rectTransform = Get<RectTransform>(_containerOver13, "btnPassPlay");
            rectTransform.anchorMin = new Vector2(isTabletAsphectRation ? 0.1f : 0.01f, 0.5f);
            rectTransform = Get<RectTransform>(_containerOver13, "btnOnline");
            rectTransform.anchorMax = new Vector2(isTabletAsphectRation ? 0.9f : 0.99f, 0.5f);
            rectTransform = Get<RectTransform>(_containerOver13, "btnFriends");
            rectTransform.anchorMax = new Vector2(isTabletAsphectRation ? 0.9f : 0.99f, 0.5f);
        } else {
            rectTransform = Get<RectTransform>(_containerUnder13, "btnSingle");
            rectTransform.anchorMin = new Vector2(isTabletAsphectRation ? 0.1f : 0.01f, 0.5f);
            rectTransform = Get<RectTransform>(_containerUnder13, "btnPassPlay");
            rectTransform.anchorMin = new Vector2(isTabletAsphectRation ? 0.1f : 0.01f, 0.5f);
            rectTransform = Get<RectTransform>(_containerUnder13, "btnProfile");
            rectTransform.anchorMax = new Vector2(isTabletAsphectRation ? 0.9f : 0.99f, 0.5f);
            rectTransform = Get<RectTransform>(_containerUnder13, "btnFriends");
            rectTransform.anchorMax = new Vector2(isTabletAsphectRation ? 0.9f : 0.99f, 0.5f);
        }
    }

    /// <summary>
    /// Local startup notifications are processed first; push notifications are processed in the
    /// callback, whatever its result.
    /// </summary>
    private void OnCheckedLocalNotifications(bool localNotificationProcessed) {
        PushNotificationManager.ProcessStartupNotification();
    }

    private void CheckForExistingGame() {
        // Help is re-shown first because the ad paths hide it before opening. The state guard then
        // stops the chain if a popup callback fires after the user has already navigated away.
        UiManager.overlay.SetHelpVisible(true);
        if (UiManager.current.state != state)
            return;
        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);

        // For a non-premium user, a game flagged in progress at this point leads to a token refund
        // request. The flag is cleared before the call, so a second entry cannot request it again.
        if (!RiskUser.IsPremium && Settings.gameInProgress) {
            Settings.gameInProgress = false;
            Data.serverApi.sessionRefundToken.Call(OnServerConfirmTokenRestore);
        } else {
            Debug.Log("[CheckForExistingGame] Is Last Online Game Valid: " + Settings.IsLastOnlineGameValid + " | Has Offline Game Saved: " + Settings.hasOfflineGameSaved);
            if (Settings.IsLastOnlineGameValid) {
                // The validity of the online game is tested again on confirm, since it can change
                // while the popup waits; a stale game is cleared and reported instead of
                // reconnecting.
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, delegate (UiModule_popup.eResponse response) {
                    if (response == UiModule_popup.eResponse.confirm) {
                        if (!Settings.IsLastOnlineGameValid) {
                            Settings.ClearLastOnlineGame();
                            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameAlreadyClosed);
                        } else {
                            Debug.Log("ReconnectOffline #1: AUTO CONNECT TO LAST OLINE GAME: " + Settings.lastOnlineGameSetupType);
                            Config.setupGameType = Settings.lastOnlineGameSetupType;
                            UiManager.Goto(eState.multiplayerGames);
                        }
                    } else {
                        Settings.ClearLastOnlineGame();
                    }
                }, Data.copy.popup_gameOnlineContinue);
                return;
            }

            // The online game takes precedence; an offline save is offered only when no valid
            // online game exists.
            if (Settings.hasOfflineGameSaved) {
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, OnConfirmResumeOfflineGame, Data.copy.popup_gameLocalContinue);
                return;
            }

            DoInitSecurityCheck();
        }
    }

    void ShowRefundTokenPopup(UiModule_popup.eResponse response) {
        // The last argument is a plural suffix: "s" when more than one token was spent, for
        // example 2, and empty for 1.
        UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, false, OnTokenNoticeClosed, Data.copy.popup_gameAppCrash, Ui_tokensRestored.lastTokensSpent > 1 ? "s" : string.Empty);
        UiManager.overlay.popup.SetLinkCallback(() => {
            // The support link hands this same method to OnSupportLinkPressed as its callback.
            OnSupportLinkPressed(ShowRefundTokenPopup);
        }, 0);
    }

    private void DoInitSecurityCheck(bool autoCheckRequests = true) {
        // Re-inits only when more than 0.5 hours (30 minutes) have passed since _lastCheckedInit;
        // otherwise it just refreshes friend requests, unless the caller passed false.
        if ((DateTime.UtcNow - _lastCheckedInit).TotalHours > 0.5) {
            RiskUser.SecurityReInit(OnSecuritiyInit);
        } else if (autoCheckRequests) {
            UpdateFriendRequests(false);
        }
    }


    void CheckAutoOffer() {
        // Both offer views are hidden first, so a visit with no offer leaves neither shown.
        _autoOfferFooter.rectTransform.Hide();
        _autoOfferPopup.rectTransform.Hide();

        // A running offer gets the footer, and the popup only if lastOfferRemind is set. When no
        // offer is running, CanStartOffer may start one, which opens the popup and also shows the
        // footer.
        var offer = AutoOfferManager.GetCurrentOffer();
        if (offer == null) {
            offer = AutoOfferManager.CanStartOffer();
            if (offer != null)
                _autoOfferPopup.Open(offer);
        }
        
        if (offer != null) {
            _autoOfferFooter.SetData(offer);
            _autoOfferFooter.rectTransform.Show();
            if (RiskUser.lastOfferRemind) 
                _autoOfferPopup.Open(offer);
        }
    }

    #region Button listeners --------------------------------------------------------


    private void OnSinglePlayerClick() {
        Config.setupGameType = Config.eGameSetupType.localSingle;
        // Single player always resets the turn time to unlimited, and pass and play resets it to
        // three minutes; the online handlers below replace unlimited with 120 seconds.
        Settings.turnTime = GameManager.eTurnTime.unlimited;
        UiManager.Goto(eState.settingsMap);
        Data.audio.sfx_UiHomeBlueButtons.Play();
    }

    private void OnPassAndPlayClick() {
        Config.setupGameType = Config.eGameSetupType.localGroup;
        Settings.turnTime = GameManager.eTurnTime.minutes3;
        UiManager.Goto(eState.settingsMap);
        Data.audio.sfx_UiHomeBlueButtons.Play();
    }

    private void OnPlayOnlineClick() {
        // A locked strangers mode redirects to the store before the maintenance or connection
        // checks; the click sound plays only when those checks let the method reach its end.
        if (!Settings.canPlayStrangers) {
            AttemptToGoToStore();
            return;
        }
        if (Settings.isMaintenanceMode) {
            ShowMaintenanceModeError();
            return;
        }
        if (NetworkManager.isOnline) {
            Config.setupGameType = Config.eGameSetupType.onlineHost;
            Ui_multiplayerGames.isFriendsMode = false;
            if (Settings.turnTime == GameManager.eTurnTime.unlimited)
                Settings.turnTime = GameManager.eTurnTime.seconds120;
            UiManager.Goto(eState.multiplayerGames);
        } else {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.error_noConnection, 902);
        }
        Data.audio.sfx_UiHomeGreenButtons.Play();
    }

    private void OnPlayFriendsClick() {
        if (Settings.isMaintenanceMode) {
            ShowMaintenanceModeError();
            return;
        }
        if (NetworkManager.isOnline) {
            Config.setupGameType = Config.eGameSetupType.friendsHost;
            Ui_multiplayerGames.isFriendsMode = true;
            if (Settings.turnTime == GameManager.eTurnTime.unlimited)
                Settings.turnTime = GameManager.eTurnTime.seconds120;
            UiManager.Goto(eState.multiplayerGames);
        } else {
            UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.error_noConnection, 902);
        }
        Data.audio.sfx_UiHomeGreenButtons.Play();
    }

    private void OnProfileClick() {
        // Opening the profile also ends the profile tip counter. The screen changes only after the
        // stats request returns, through OnUserStatsUpdated.
        Settings.homeProfileTipCounter = 10;
        RiskUser.UpdateUserStats(OnUserStatsUpdated);
        Data.audio.sfx_UiHomeClickProfile.Play();
    }

    private void OnLogoClick() {
        var ani = gameObject.GetComponentInChildren<CharacterAnimation>();
        // The horse animation plays only while the character is idle, picking special1 or special2
        // with equal odds, so repeated clicks or shakes do not interrupt a running animation.
        if (ani != null && ani.ani.AnimationName == "idle") {
            Data.audio.sfx_horsy.Play();
            ani.PlayRandomAnimation(UnityEngine.Random.value > 0.5f ? DAvatar.AvatarAnimationType.special1 : DAvatar.AvatarAnimationType.special2, 0f, false);
        }
    }

	#endregion


    #region Servers listeners -------------------------------------------------------

    private void OnServerConfirmTokenRestore(DServerApi item, int error) {
        // An error of -1 is the value these callbacks treat as success. On success the refunded
        // token count is stored for the notice's plural text before the popup opens. Either way
        // the security check runs next.
        if (error == -1) {
            Ui_tokensRestored.lastTokensSpent = (int)item.GetItem<long>("tokens");
            UiManager.overlay.tokens.TokenRestoreGranted(item);
            ShowRefundTokenPopup(UiModule_popup.eResponse.confirm);
            Debug.Log("[OnServerConfirmTokenRestore] Token Restored");
        } else {
            Debug.LogError("Server rejected token recharge. error: " + error);
        }
        DoInitSecurityCheck();
    }

    private void OnTokenNoticeClosed(UiModule_popup.eResponse response) {
        // Clears the in-progress flag again before switching to the tokens-restored screen.
        Settings.gameInProgress = false;
        UiManager.Goto(eState.tokensRestored);
    }
    
    private void OnConfirmResumeOfflineGame(UiModule_popup.eResponse response) {
        if (response == UiModule_popup.eResponse.confirm) {
            GameManager.LoadGameState();
        }
        // The saved state is cleared whether the user resumes or declines, so the offer to resume
        // appears only once.
        GameManager.ClearGameState();
    }

    private void OnSecuritiyInit(DServerApi item, int error) {
        if (error == -1) {
            // Only a successful re-init moves the timestamp; after a failure, the next focus or
            // check retries at once.
            _lastCheckedInit = DateTime.UtcNow;
        }
        UpdateFriendRequests(false);
    }

    private void OnFriendRequestsUpdated() {
        SetBackButtonVisibility(false);
        SetNextButtonVisibility(false);
        // Both badges grow, whichever container is visible, when there is at least one friend
        // request or game invite. They are never shrunk here; Enter resets them.
        if (RiskUser.friendRequests.Count > 0 || RiskUser.gameInvites.Count > 0) {
            _iconNewFriendsOver13.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration).SetCurve(Data.ani.homeAlerts, "scale", 0f);
            _iconNewFriendsUnder13.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration).SetCurve(Data.ani.homeAlerts, "scale", 0f);
        }
    }

    #endregion

    /// <summary>
    /// The help sequence chains through tooltip-closed callbacks: single, pass and play, online for
    /// adults only, then friends, which ends the chain.
    /// </summary>
    private void OnHelpSingle() {
        UiManager.overlay.tooltip.Open(RiskUser.IsAdult ? Get<Transform>(_containerOver13, "btnSingle") : Get<Transform>(_containerUnder13, "btnSingle"), RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_single : Data.tooltip.tip_homeHelp_U13_single, 0f, UiModule_tooltip.eEdge.top);
        UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpPassPlay);
    }

    private void OnHelpPassPlay() {
        UiManager.overlay.tooltip.Open(RiskUser.IsAdult ? Get<Transform>(_containerOver13, "btnPassPlay") : Get<Transform>(_containerUnder13, "btnPassPlay"), RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_passPlay : Data.tooltip.tip_homeHelp_U13_passPlay, 0f, UiModule_tooltip.eEdge.top);
        UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpOnline);
    }

    private void OnHelpOnline() {
        if (!RiskUser.IsAdult) {
            OnHelpFriends();
            return;
        }

        UiManager.overlay.tooltip.Open(Get<Transform>(_containerOver13, "btnOnline"), Data.tooltip.tip_homeHelp_O13_online, 0f, UiModule_tooltip.eEdge.top);
        UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpFriends);
    }

    private void OnHelpFriends() {
        UiManager.overlay.tooltip.Open(RiskUser.IsAdult ? Get<Transform>(_containerOver13, "btnFriends") : Get<Transform>(_containerUnder13, "btnFriends"), RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_friends : Data.tooltip.tip_homeHelp_U13_friends, 0f, UiModule_tooltip.eEdge.top);
    }

    private void OnUserStatsUpdated(DServerApi item, int error) {
        // Errors of 0 or more are reported through HandleError, yet the profile screen opens in
        // every case.
        if (error >= 0)
            HandleError(error);
        UiManager.Goto(eState.profile);
    }
}
