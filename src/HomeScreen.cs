/*
 * Runs the home menu. Init finds the child widgets by path and attaches the button handlers once.
 * Enter runs on every visit: it refreshes the profile, badges and logo, then picks one blocking
 * prompt in priority order (critical news, profile tip, strangers tip, cast ad, premium ad, name
 * or password tip), and any prompt that returns early skips the rest. CheckForExistingGame resumes
 * or refunds a game, or else falls through to DoInitSecurityCheck. That check leads to
 * UpdateFriendRequests, whose change event also triggers the one-off stats refresh behind the
 * review popup. _lastCheckedInit is shared by Init, the focus handler and the security callback,
 * and limits server re-initialisation to one every half hour.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using UnityEngine.Events;

public class HomeScreen : BaseScreen
{
	/// <summary>
	/// Created only on Android; on other platforms it stays null, so every use below checks
	/// Platform.isAndroid first.
	/// </summary>
	private HomeCastAd _castAd;
	private HomePremiumAd _premiumAd;
	/// <summary>
	/// Moved and scaled by EnterAnim for the pop-in of the profile ring and name panel.
	/// </summary>
	private RectTransform _panelRing, _panelName;
	private AvatarRing _avatarRing;
	private TextMeshProUGUI _txtRank, _txtName;
	private Image _medal;
	/// <summary>
	/// Badges shrink to zero scale on each Enter; OnFriendRequestsUpdated grows them back when
	/// requests or invites exist, and EnterAnim handles the shop badge.
	/// </summary>
	private Image _iconNewFriendsOver13, _iconNewFriendsUnder13, _iconNewPurchases;
	/// <summary>
	/// Only one of these is active at a time, chosen by RiskUser.IsAdult in Enter.
	/// </summary>
	private GameObject _containerOver13, _containerUnder13;
	private Button _logoButton, _profileButton, _settingsButton, _shopButton, _leaderboardButton, _newsButton, _creditsButton;
	private HomeAutoOfferFooter _autoOfferFooter;
	private HomeAutoOfferPopup _autoOfferPopup;
	private HomeReviewPopup _reviewPopup;
	/// <summary>
	/// UTC time of the last successful security re-init, or of Init; DoInitSecurityCheck compares
	/// against it.
	/// </summary>
	private DateTime _lastCheckedInit;
	/// <summary>
	/// Only the adult container has these; Enter shows one of them depending on
	/// Settings.canPlayStrangers.
	/// </summary>
	private Image _strangersIcon, _strangersIconLocked;
	
	/// <summary>
	/// Binds this screen to eState.home; the two flags are passed to BaseScreen unchanged.
	/// </summary>
	public HomeScreen() : base(eState.home, true, true) {}
	
	/// <summary>
	/// On regaining focus while home is current, this re-runs the security check without the
	/// fallback friend refresh, so friends update only if a re-init actually runs.
	/// </summary>
	void OnApplicationFocus(bool focus)
	{
		if(focus && UIManager.current != null && UIManager.current.state == eState.home)
			DoInitSecurityCheck(false);
	}
	
	public override void Init()
	{
		base.Init();
		
		if(Platform.isAndroid)
		{
			_castAd = CreateModule<HomeCastAd>("Cast Ad");
			_castAd.go.transform.localPosition = Vector3.zero;
		}
		else
		{
			// The cast ad object is destroyed outside Android, which is why _castAd is never
			// created there.
			Destroy(Get<Transform>("Cast Ad").gameObject);
		}
		_premiumAd = CreateModule<HomePremiumAd>("Premium Ad");
		_premiumAd.go.transform.localPosition = Vector3.zero;
		
		_containerOver13 = Get<Transform>("Buttons Over 13").gameObject;
		_containerUnder13 = Get<Transform>("Buttons Under 13").gameObject;
		// Both age containers share the single-player and pass-and-play handlers; only the adult
		// set has online play, and only the child set has a profile shortcut.
		BaseCore.Get<Button>(_containerOver13, "btnSingle").onClick.AddListener(OnSinglePlayerClick);
		BaseCore.Get<Button>(_containerOver13, "btnPassPlay").onClick.AddListener(OnPassAndPlayClick);
		BaseCore.Get<Button>(_containerUnder13, "btnSingle").onClick.AddListener(OnSinglePlayerClick);
		BaseCore.Get<Button>(_containerUnder13, "btnPassPlay").onClick.AddListener(OnPassAndPlayClick);
		
		BaseCore.Get<Button>(_containerOver13, "btnOnline").onClick.AddListener(OnPlayOnlineClick);
		BaseCore.Get<Button>(_containerOver13, "btnFriends").onClick.AddListener(OnPlayFriendsClick);
		
		BaseCore.Get<Button>(_containerUnder13, "btnProfile").onClick.AddListener(OnProfileClick);
		BaseCore.Get<Button>(_containerUnder13, "btnFriends").onClick.AddListener(OnPlayFriendsClick);
		
		_avatarRing = Get<AvatarRing>("Profile Button/waistRing");
		_panelRing = _avatarRing.GetComponent<RectTransform>();
		_panelName = Get<RectTransform>("Profile Button/panelInfo");
		
		_logoButton = Get<Button>("Logo Button");
		_logoButton.onClick.AddListener(OnLogoClick);
		_profileButton = Get<Button>("Profile Button");
		_profileButton.onClick.AddListener(OnProfileClick);
		(_profileButton as HoverButton).hover.scaleHover = 1.1f;
		_settingsButton = Get<Button>("Settings Button");
		_settingsButton.onClick.AddListener(OnSettingsClick);
		_shopButton = Get<Button>("Shop Button");
		_shopButton.onClick.AddListener(OnShopClick);
		_leaderboardButton = Get<Button>("Leaderboard Button");
		_leaderboardButton.onClick.AddListener(OnLeaderboardClick);
		_newsButton = Get<Button>("News Button");
		_newsButton.onClick.AddListener(OnNewsClick);
		_creditsButton = Get<Button>("Credits Button");
		_creditsButton.onClick.AddListener(OnCreditsClick);
		
		// These three modules start hidden; CheckAutoOffer and CheckReviewPopup show them when
		// needed.
		_autoOfferFooter = CreateModule<HomeAutoOfferFooter>("Auto Offer Footer");
		_autoOfferFooter.rectTransform.Hide();
		_autoOfferPopup = CreateModule<HomeAutoOfferPopup>("Auto Offer Popup");
		_autoOfferPopup.rectTransform.Hide();
		_reviewPopup = CreateModule<HomeReviewPopup>("Review Popup");
		_reviewPopup.rectTransform.Hide();
		
		// TVOSNOTE: Content Adjustment
		if(Platform.isTvOS)
		{
			// On tvOS both pass-and-play subtitles switch to a platform-specific translation id.
			BaseCore.Get<TranslationComponent>(_containerOver13, "btnPassPlay/subText").id = "ui_home_btnSubPassPlay_tvOS";
			BaseCore.Get<TranslationComponent>(_containerUnder13, "btnPassPlay/subText").id = "ui_home_btnSubPassPlay_tvOS";
		}
		
		_txtRank = Get<TextMeshProUGUI>("Profile Button/panelInfo/txtRank");
		_txtName = Get<TextMeshProUGUI>("Profile Button/panelInfo/txtName");
		_medal = Get<Image>("Profile Button/panelInfo/iconMedal");
		
		_iconNewFriendsOver13 = BaseCore.Get<Image>(_containerOver13, "btnFriends/iconNewFriends");
		_iconNewFriendsUnder13 = BaseCore.Get<Image>(_containerUnder13, "btnFriends/iconNewFriends");
		_iconNewPurchases = Get<Image>("Shop Button/iconNewPurchases");
		
		// Init counts as a fresh check, so for the first half hour DoInitSecurityCheck skips
		// SecurityReInit.
		_lastCheckedInit = DateTime.UtcNow;
		
		// Parameter 0 of the legal text is the local year, floored at 2015; a clock reporting 2010
		// still shows 2015.
		Get<TranslationComponent>("Legal Text").SetParam(0, Mathf.Max(2015, DateTime.Now.Year).ToString());
		
		_strangersIcon = BaseCore.Get<Image>(_containerOver13, "btnOnline/icon");
		_strangersIconLocked = BaseCore.Get<Image>(_containerOver13, "btnOnline/iconLocked");
		// A value of -1 means there is no user id, so analytics gets the override only when an id
		// exists.
		if(Settings.userID != -1)
		{
			GoogleAnalyticsV4.instance.SetUserIDOverride(Settings.userID.ToString());
		}
	}
	
	public override void Enter()
	{
		base.Enter();
		
		// The stats refresh (CheckReviewPopup runs on its reply) waits for the friend and invite
		// check below, since the server takes one call at a time.
		RiskUser.OnFriendsOrNotificationsChanged += RefreshStats;
		
		// The logo is swapped by language and the image is resized to the sprite's texture rect,
		// so it draws at the sprite's own pixel size.
		if(RiskUser.language == DTranslation.eLanguage.de)
		{
			_logoButton.image.sprite = Assets.Get<Sprite>("logo_risk_home_de");
			_logoButton.image.SetWidth(_logoButton.image.sprite.textureRect.width);
			_logoButton.image.SetHeight(_logoButton.image.sprite.textureRect.height);
		}
		else
		{
			_logoButton.image.sprite = Assets.Get<Sprite>("logo_risk_home_en");
			_logoButton.image.SetWidth(_logoButton.image.sprite.textureRect.width);
			_logoButton.image.SetHeight(_logoButton.image.sprite.textureRect.height);
		}
		
		GameManager.isPaused = false;
		
		// For adults, the register_install setting is set to true once and left alone on later
		// visits.
		if(RiskUser.IsAdult && !Settings.Get("register_install", false))
		{
			Settings.Set("register_install", true);
		}
		
		Data.music.music_menu.PlayMusic();
		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		
		// The friend badges stay invisible until OnFriendRequestsUpdated finds something to show.
		_iconNewFriendsOver13.rectTransform.localScale = Vector3.zero;
		_iconNewFriendsUnder13.rectTransform.localScale = Vector3.zero;
		
		PackManager.Hide();
		
		CheckWideButtons();
		
		UIManagerCast.Goto(BaseScreenCast.eState.idle);
		
		UIManager.background.SetBgColor(Data.packs.classic.bgColor, 0);
		
		Assets.PurgeAvatarTextures();
		
		// The local startup notification is processed first; its callback then processes the push
		// startup notification.
		LocalNotificationManager.ProcessStartupNotification(OnCheckedLocalNotifications);
		
		UIManagerCast.Goto(BaseScreenCast.eState.idle);
		
		// Children see a separate button set, with no shop or leaderboard.
		_containerOver13.SetActive(RiskUser.IsAdult);
		_containerUnder13.SetActive(!RiskUser.IsAdult);
		
		if(RiskUser.IsAdult)
		{
			_shopButton.Show();
			_leaderboardButton.Show();
		}
		else
		{
			_shopButton.Hide();
			_leaderboardButton.Hide();
		}
		
		Settings.LoadGameSettings();
		
		hoverManager.SetFocus(Get<Button>("Profile Button"), true);
		DOVirtual.DelayedCall(0.25f, () => { hoverManager.glow.Update(true); });
		
		// Any network session still open when arriving home is dropped.
		if(NetworkManager.isConnected)
		{
			NetworkManager.Disconnect();
		}
		if(RiskUser.usesRiskAvatar)
			_avatarRing.SetAvatar((DAvatar)Data.avatars[RiskUser.RiskAvatarID], Config.AvatarColor.Red, 1);
		else
			RiskUser.GetProfileAvatar(tex => { _avatarRing.SetAvatarImage(tex); });
		
		// The maintenance warning is shown once, guarded by showedMaintenanceModeAlert;
		// maintenanceStarts holds seconds, so 5400 gives a TimeSpan of 1 h 30 min and the popup
		// gets 1 and 30.
		if(!Settings.isMaintenanceMode && !Settings.showedMaintenanceModeAlert && Settings.maintenanceStarts > 0)
		{
			Settings.showedMaintenanceModeAlert = true;
			TimeSpan time = TimeSpan.FromSeconds((double)Settings.maintenanceStarts);
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, Data.copy.error_serverMaintenanceStarts, time.Hours, time.Minutes);
		}
		
		// The rank is mapped to a rating that supplies both the rank text and the medal sprite.
		DPlayerRating rating = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
		_txtRank.text = rating.GetCopy();
		_medal.sprite = rating.GetMedal(true);
		_txtName.text = RiskUser.DisplayName;
		
		GameManager.ClearGame();
		
		Data.tracking.t_Main_Menu.LogScreen(
			Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
			Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		);
		
		// Ad modules are closed on each entry before any code below might reopen them.
		if(Platform.isAndroid)
			_castAd.Close(false);
		_premiumAd.Close(false);
		
		// The strangers icons exist only in the adult container, so this is skipped for children.
		if(RiskUser.IsAdult)
		{
			if(Settings.canPlayStrangers)
			{
				_strangersIcon.enabled = true;
				_strangersIconLocked.enabled = false;
			}
			else
			{
				_strangersIcon.enabled = false;
				_strangersIconLocked.enabled = true;
			}
		}
		
		bool showedPopup = false;
		
		// The news badge shows the unread count and is hidden when the count is zero.
		Get<Image>("News Button/iconNewItems").gameObject.SetActive(Settings.newsUnreadCount > 0);
		if(Settings.newsUnreadCount > 0)
			Get<TextMeshProUGUI>("News Button/iconNewItems/txt").text = Settings.newsUnreadCount.ToString();
		
		// A critical news popup appears only after a game has been played and news is unread, and
		// never when coming back from the news screen. It starts the auto offer immediately and
		// runs the existing-game check on either response. The return skips every later prompt and
		// the final friend refresh.
		if(Settings.newsHasPlayedGame && Settings.newsHasCritical && Settings.newsUnreadCount > 0 && (UIManager.previous == null || UIManager.previous.state != eState.news))
		{
			showedPopup = true;
			CheckAutoOffer();
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, delegate(OverlayPopup.eResponse response) {
				if(response == OverlayPopup.eResponse.confirm)
				{
					Settings.newsHasCritical = false;
					UIManager.Goto(eState.news, true, true);
				}
				CheckForExistingGame();
			}, Data.copy.popup_unreadNewsReadNow, Settings.newsUnreadCount);
			return;
		}
		else
		{
			// Otherwise the existing-game check runs now, alongside whichever tip or ad follows.
			CheckForExistingGame();
		}
		
		// The counter counts visits up to 5. On the fifth it shows the profile tooltip and jumps
		// to 10, so the tip is shown once; for example, 3 becomes 4 with no tip, and 4 becomes 5
		// with the tip. OnProfileClick also sets it to 10.
		if(Settings.homeProfileTipCounter < 10)
		{
			Settings.homeProfileTipCounter ++;
			if(Settings.homeProfileTipCounter == 5)
			{
				showedPopup = true;
				Settings.homeProfileTipCounter = 10;
				_avatarRing.Animation().preventDarken = true;
				UIManager.overlay.tooltip.Open(Get<RectTransform>("Profile Button"), Data.tooltip.tip_homeProfileButton, 1.5f, OverlayTooltip.eEdge.top);
				UIManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
				return;
			}
		}
		
		// On mobile and tvOS, adults see the Global Domination tip once; CheckAutoOffer runs when
		// it closes.
		if(Platform.isAndroid || Platform.isIOS || Platform.isTvOS)
		{
			if(RiskUser.IsAdult && !Settings.hasSeenStrangersModeMessage)
			{
				showedPopup = true;
				Settings.hasSeenStrangersModeMessage = true;
				UIManager.overlay.tooltip.Open(BaseCore.Get<Transform>(_containerOver13, "btnOnline"), Data.tooltip.tip_homeGlobalDominationAvailable, 0.05f, OverlayTooltip.eEdge.top);
				UIManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
				return;
			}
		}
		
		// The cast ad is shown once on Android unless the device is excluded. Help is hidden while
		// it is open, and CheckForExistingGame turns help back on when it closes.
		if(Platform.isAndroid && !Settings.hasSeenCastMessage && !Settings.deviceExcludedFromCC)
		{
			Settings.hasSeenCastMessage = true;
			UIManager.overlay.SetHelpVisible(false);
			_castAd.Open(CheckForExistingGame);
			return;
		}
		
		// Non-premium adults can get the premium ad in one of two ways: once when tokens reach
		// zero, or periodically by game count. Both need a cached store, a non-tvOS device and no
		// running auto offer. Otherwise, if IAP is not initialised, initialisation starts with no
		// callback, and the ad can only appear on a later visit.
		if(RiskUser.IsAdult && !Settings.isPremium)
		{
			if(Settings.tokens == 0 && !Settings.premiumAdNoTokens)
			{
				if(DIap.IsStoreCached && !Platform.isTvOS)
				{
					if(AutoOfferManager.GetCurrentOffer() == null)
					{
						UIManager.overlay.SetHelpVisible(false);
						Settings.premiumAdNoTokens = true;
						_premiumAd.Open(CheckForExistingGame);
						return;
					}
				}
				else
				if(!DIap.isInited)
				{
					DIap.InitPlugins(null);
				}
			}
			else
			if(Settings.gamesStarted % 5 == 1 && Settings.gamesStarted > Settings.lastSeenPremiumAdGames)
			{
				if(DIap.IsStoreCached && !Platform.isTvOS)
				{
					if(AutoOfferManager.GetCurrentOffer() == null)
					{
						UIManager.overlay.SetHelpVisible(false);
						Settings.lastSeenPremiumAdGames = Settings.gamesStarted;
						_premiumAd.Open(CheckForExistingGame);
						return;
					}
				}
				else
				if(!DIap.isInited)
				{
					DIap.InitPlugins(null);
				}
			}
		}
		
		// At gamesStarted 3, 8, 13 and so on, this shows a one-time tip: create a name if there is
		// no account, or a password if the account has none. The flag is set even when no tip is
		// needed. There is no return, so the friend refresh below still runs.
		if(Settings.gamesStarted % 5 == 3 && !Settings.hasSeenhomeCanAddNameTip)
		{
			Settings.hasSeenhomeCanAddNameTip = true;
			if(RiskUser.HasRiskAccount)
			{
				if(!RiskUser.HasRiskPassword)
				{
					showedPopup = true;
					UIManager.overlay.tooltip.Open(Get<Button>("Settings Button").transform, Data.tooltip.tip_homeCreatePassword, 0.05f, OverlayTooltip.eEdge.top);
					UIManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
				}
			}
			else
			{
				showedPopup = true;
				UIManager.overlay.tooltip.Open(Get<Button>("Settings Button").transform, Data.tooltip.tip_homeCreateName, 0.05f, OverlayTooltip.eEdge.top);
				UIManager.overlay.tooltip.SetTooltipClosedCallback(CheckAutoOffer);
			}
		}
		
		// Tooltips opened above run CheckAutoOffer when they close; this call covers the case
		// where none opened.
		if(!showedPopup)
			CheckAutoOffer();
		
		UpdateFriendRequests(false);
	}
	
	/// <summary>
	/// The ring starts at y 20 with zero scale and pops to y 60 at full scale, while the name panel
	/// rises from y -100 to 0. All of this uses the homePopin curve keys.
	/// </summary>
	public override void EnterAnim()
	{
		UIManager.background.AnimatePopin();
		if(RiskUser.usesRiskAvatar)
		{
			_avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.5f, true);
			Data.audio.sfx_UiHomeAvatarAppear.Play();
		}
		_panelRing.anchoredPosition = new Vector2(0, 20);
		_panelRing.DOAnchorPos(new Vector2(0f, 60f), Data.ani.homePopin.duration, true)
			.SetCurve(Data.ani.homePopin, "y", 0.2f);
		_panelRing.localScale = new Vector3(0, 0, 1);
		_panelRing.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0.1f);
		_panelRing.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0.1f);
		
		_panelName.anchoredPosition = new Vector2(0, -100);
		_panelName.DOAnchorPos(Vector2.zero, Data.ani.homePopin.duration, true)
			.SetCurve(Data.ani.homePopin, "y", 0.1f);
		_panelName.localScale = new Vector3(0, 0, 1);
		_panelName.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0);
		_panelName.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0);
		
		_iconNewPurchases.rectTransform.localScale = Vector3.zero;
		// The shop badge pops in only while storeItemsLastVisitedShop differs from the pack count.
		if(Settings.storeItemsLastVisitedShop != Data.packs.Length)
		_iconNewPurchases.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration).SetCurve(Data.ani.homeAlerts, "scale", 0.2f);
	}
	
	/// <summary>
	/// Both change handlers are removed so they cannot fire while another screen is shown;
	/// preventDarken, set by the profile tip, is also reset.
	/// </summary>
	public override void Exit(eState stateNext, bool isCloseTray = true)
	{
		base.Exit(stateNext, isCloseTray);
		_avatarRing.Animation().preventDarken = false;
		RiskUser.OnFriendsOrNotificationsChanged -= OnFriendRequestsUpdated;
		RiskUser.OnFriendsOrNotificationsChanged -= RefreshStats;
	}
	
	/// <summary>
	/// The handler unsubscribes itself first, so user stats are fetched once per visit, on the
	/// first change event, and the review check then runs on the reply.
	/// </summary>
	private void RefreshStats()
	{
		RiskUser.OnFriendsOrNotificationsChanged -= RefreshStats;
		RiskUser.UpdateUserStats(CheckReviewPopup);
	}
	
	/// <summary>
	/// The back button closes the auto-offer popup if it is open; otherwise it quits the app.
	/// </summary>
	public override void AndroidBackButton()
	{
		if(_autoOfferPopup.isOpen)
			_autoOfferPopup.Close(true);
		else
			QuitApp();
	}
	
	public override void OnControllerShake()
	{
		OnLogoClick();
	}
	
	/// <summary>
	/// Error codes 900, 902 and 944 are ignored on this screen; 902 is the code this screen passes
	/// with its own no-connection popup. Every other code goes to the base handler.
	/// </summary>
	public override void HandleError(int errorCode)
	{
		if(errorCode == 900 || errorCode == 902)
			return;
		
		if(errorCode == 944)
			return;
		
		base.HandleError(errorCode);
	}
	
	public override void OnHelpPressed()
	{
		OnHelpSingle();
	}
	
	public void UpdateFriendRequests(bool forceRefresh)
	{
		// Subscribes on every call, and Enter plus each security check call this; any earlier
		// subscription is removed first, so the handler stays attached once until Exit removes it.
		RiskUser.OnFriendsOrNotificationsChanged -= OnFriendRequestsUpdated;
		RiskUser.OnFriendsOrNotificationsChanged += OnFriendRequestsUpdated;
		// Badges are updated at once from the current lists before the change check is requested.
		OnFriendRequestsUpdated();
		RiskUser.CheckForFriendAndInviteChanges();
	}
	
	/// <summary>
	/// Development builds get keyboard shortcuts. E starts the tutorial, clears the tutorial flag
	/// and sets up the game-end screen with the device player as the winner.
	/// </summary>
	protected override void Update()
	{
		base.Update();
		
		if(Platform.isDevelopment)
		{
			if(Input.GetKeyDown(KeyCode.L))
				UIManager.Goto(eState.welcomeTokens);
			if(Input.GetKeyDown(KeyCode.K))
				UIManager.Goto(eState.tokensRestored);
			if(Input.GetKeyDown(KeyCode.P))
				UIManager.Goto(eState.loading, true, true);
			if(Input.GetKeyDown(KeyCode.E))
			{
				GameManager.StartTutorial();
				Settings.isTutorialGame = false;
				UIManager.gameEnd.SetupWinner(GameManager.game.devicePlayer);
			}
		}
	}
	
	/// <summary>
	/// Only the active container is adjusted. When the screen is wider than 1900 units, the left
	/// buttons' anchorMin x becomes 0.1 and the right buttons' anchorMax x becomes 0.9; otherwise
	/// they are 0.01 and 0.99. At 2048 wide, for example, each side keeps a 10% margin.
	/// </summary>
	private void CheckWideButtons()
	{
		RectTransform rt;
		bool wide = (transform as RectTransform).rect.width > 1900;
		if(RiskUser.IsAdult)
		{
			rt = BaseCore.Get<RectTransform>(_containerOver13, "btnSingle");
			rt.anchorMin = new Vector2(wide ? 0.1f : 0.01f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerOver13, "btnPassPlay");
			rt.anchorMin = new Vector2(wide ? 0.1f : 0.01f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerOver13, "btnOnline");
			rt.anchorMax = new Vector2(wide ? 0.9f : 0.99f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerOver13, "btnFriends");
			rt.anchorMax = new Vector2(wide ? 0.9f : 0.99f, 0.5f);
		}
		else
		{
			rt = BaseCore.Get<RectTransform>(_containerUnder13, "btnSingle");
			rt.anchorMin = new Vector2(wide ? 0.1f : 0.01f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerUnder13, "btnPassPlay");
			rt.anchorMin = new Vector2(wide ? 0.1f : 0.01f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerUnder13, "btnProfile");
			rt.anchorMax = new Vector2(wide ? 0.9f : 0.99f, 0.5f);
			rt = BaseCore.Get<RectTransform>(_containerUnder13, "btnFriends");
			rt.anchorMax = new Vector2(wide ? 0.9f : 0.99f, 0.5f);
		}
	}
	
	private void OnCheckedLocalNotifications(bool localNotificationProcessed)
	{
		PushNotificationManager.ProcessStartupNotification();
	}
	
	/// <summary>
	/// Help is turned back on first; the rest stops if the user has already left home. Checks run
	/// in priority order: refund tokens for a game interrupted in progress (not on tvOS or for
	/// premium users), then offer to continue the last online game, then offer to resume an offline
	/// save, and otherwise run the security check.
	/// </summary>
	private void CheckForExistingGame()
	{
		UIManager.overlay.SetHelpVisible(true);
		
		if(UIManager.current.state != state) return;
		
		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		
		if(!Platform.isTvOS && !RiskUser.IsPremium && Settings.gameInProgress)
		{
			// The flag is cleared before the refund call, so the refund request is sent once even
			// if this runs again.
			Settings.gameInProgress = false;
			Data.serverApi.sessionRefundToken.Call(OnServerConfirmTokenRestore);
		}
		else
		if(Settings.IsLastOnlineGameValid)
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, delegate(OverlayPopup.eResponse response) {
				if(response == OverlayPopup.eResponse.confirm)
				{
					// Validity is checked again on confirm because time passes while the popup is
					// open.
					if(!Settings.IsLastOnlineGameValid)
					{
						Settings.ClearLastOnlineGame();
						UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameAlreadyClosed);
					}
					else
					{
						Config.setupGameType = Settings.lastOnlineGameSetupType;
						UIManager.Goto(eState.multiplayerGames, true, true);
					}
				}
				else
				{
					Settings.ClearLastOnlineGame();
				}
			}, Data.copy.popup_gameOnlineContinue);
		}
		else
		{
			// An online game that is no longer valid is cleared before the offline check.
			Settings.ClearLastOnlineGame();
			if(Settings.hasOfflineGameSaved)
			{
				UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnConfirmResumeOfflineGame, Data.copy.popup_gameLocalContinue);
			}
			else
			{
				DoInitSecurityCheck();
			}
		}
	}
	
	/// <summary>
	/// The response is ignored; the signature only matches the popup callback. The copy gets an "s"
	/// when more than one token was spent. The support link reopens this same popup afterwards.
	/// </summary>
	private void ShowRefundTokenPopup(OverlayPopup.eResponse response)
	{
		UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, OnTokenNoticeClosed, Data.copy.popup_gameAppCrash, TokensRestoredScreen.lastTokensSpent > 1 ? "s" : "");
		UIManager.overlay.popup.SetLinkCallback(() => { OnSupportLinkPressed(ShowRefundTokenPopup); });
	}
	
	/// <summary>
	/// Re-initialises at most every 0.5 hours. With the last success 20 minutes ago, only the
	/// friend refresh runs, and only if autoCheckRequests is set. At 40 minutes SecurityReInit
	/// runs, and OnSecuritiyInit refreshes friends.
	/// </summary>
	private void DoInitSecurityCheck(bool autoCheckRequests = true)
	{
		if((DateTime.UtcNow - _lastCheckedInit).TotalHours > 0.5)
		{
			RiskUser.SecurityReInit(OnSecuritiyInit);
		}
		else if(autoCheckRequests)
		{
			UpdateFriendRequests(false);
		}
	}
	
	/// <summary>
	/// Runs only on Android and iOS. Both views are hidden, then the running offer is used, or a
	/// new one is started; starting a new one opens the popup. When an offer exists, the footer
	/// shows it, and lastOfferRemind opens the popup as well.
	/// </summary>
	private void CheckAutoOffer()
	{
		if(Platform.isAndroid || Platform.isIOS)
		{
			_autoOfferFooter.rectTransform.Hide();
			_autoOfferPopup.rectTransform.Hide();
			DAutoOffer offer = AutoOfferManager.GetCurrentOffer();
			if(offer == null)
			{
				offer = AutoOfferManager.CanStartOffer();
				if(offer != null)
				{
					_autoOfferPopup.Open(offer);
				}
			}
			if(offer != null)
			{
				_autoOfferFooter.SetData(offer);
				_autoOfferFooter.rectTransform.Show();
				if(RiskUser.lastOfferRemind)
				{
					_autoOfferPopup.Open(offer);
				}
			}
		}
	}
	
	/// <summary>
	/// An error of 0 or more means failure, as elsewhere in this file where -1 is success; the
	/// review check still runs afterwards.
	/// </summary>
	private void CheckReviewPopup(DServerApi item, int error)
	{
		if(error >= 0)
		{
			HandleError(error);
		}
		
		Debug.Log("OPEN REVIEW POPUP?"+
		          "\nHAS REVIEWED? "+RiskUser.hasReviewed+
		          "\nSEEN FIRST POPUP? "+RiskUser.seenInitialReviewPopup+
		          "\nIS PREMIUM? "+RiskUser.IsPremium+
		          "\nWON LAST GAME? "+RiskUser.wonLastGame+
		          "\nGAMES PLAYED: "+RiskUser.gamesPlayed);
		
		if(RiskUser.hasReviewed)
			return;
		
		// The review popup appears only after a won game by a user who has not reviewed. The first
		// showing needs at least 100 games played. Later showings need 50 more games since
		// lastReviewGamesPlayed; for example, 180 played after 130 opens the popup and stores 180.
		if(RiskUser.wonLastGame)
		{
			if(!RiskUser.seenInitialReviewPopup && RiskUser.gamesPlayed >= 100)
			{
				_reviewPopup.Open();
				return;
			}
			if(RiskUser.seenInitialReviewPopup && RiskUser.gamesPlayed - RiskUser.lastReviewGamesPlayed >= 50)
			{
				RiskUser.lastReviewGamesPlayed = RiskUser.gamesPlayed;
				_reviewPopup.Open();
				return;
			}
		}
	}
	
	#region Button Events
	
	/// <summary>
	/// Single player always resets the turn time to unlimited, and pass and play to three minutes.
	/// </summary>
	private void OnSinglePlayerClick()
	{
		Config.setupGameType = Config.eGameSetupType.localSingle;
		Settings.turnTime = GameManager.eTurnTime.unlimited;
		UIManager.Goto(eState.settingsMap);
		Data.audio.sfx_UiHomeBlueButtons.Play();
	}
	
	private void OnPassAndPlayClick()
	{
		Config.setupGameType = Config.eGameSetupType.localGroup;
		Settings.turnTime = GameManager.eTurnTime.minutes3;
		UIManager.Goto(eState.settingsMap);
		Data.audio.sfx_UiHomeBlueButtons.Play();
	}
	
	/// <summary>
	/// A locked strangers mode sends the user to the store instead, and maintenance or an offline
	/// device shows an error. An unlimited turn time left from a local game becomes 120 seconds;
	/// other choices are kept. The sound plays on every branch.
	/// </summary>
	private void OnPlayOnlineClick()
	{
		if(!Settings.canPlayStrangers)
		{
			AttemptToGoToStore();
		}
		else
		if(Settings.isMaintenanceMode)
		{
			ShowMaintenanceModeError();
		}
		else
		if(NetworkManager.isOnline)
		{
			Config.setupGameType = Config.eGameSetupType.onlineHost;
			MultiplayerGamesScreen.isFriendsMode = false;
			if(Settings.turnTime == GameManager.eTurnTime.unlimited)
				Settings.turnTime = GameManager.eTurnTime.seconds120;
			UIManager.Goto(eState.multiplayerGames);
		}
		else
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_noConnection, 902);
		}
		Data.audio.sfx_UiHomeGreenButtons.Play();
	}
	
	/// <summary>
	/// Same as online play, but without the strangers lock and with friends mode on.
	/// </summary>
	private void OnPlayFriendsClick()
	{
		if(Settings.isMaintenanceMode)
		{
			ShowMaintenanceModeError();
		}
		else
		if(NetworkManager.isOnline)
		{
			Config.setupGameType = Config.eGameSetupType.friendsHost;
			MultiplayerGamesScreen.isFriendsMode = true;
			if(Settings.turnTime == GameManager.eTurnTime.unlimited)
				Settings.turnTime = GameManager.eTurnTime.seconds120;
			UIManager.Goto(eState.multiplayerGames);
		}
		else
		{
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_noConnection, 902);
		}
		Data.audio.sfx_UiHomeGreenButtons.Play();
	}
	
	/// <summary>
	/// Opening the profile ends the profile tip for good. Navigation waits for the stats reply and
	/// happens even if that reply is an error.
	/// </summary>
	private void OnProfileClick()
	{
		Settings.homeProfileTipCounter = 10;
		RiskUser.UpdateUserStats(OnUserStatsUpdated);
		Data.audio.sfx_UiHomeClickProfile.Play();
	}
	
	/// <summary>
	/// Acts only while the character is idle, then picks animation type 1 or 2 with equal odds.
	/// </summary>
	private void OnLogoClick()
	{
		CharacterAnimation ani = gameObject.GetComponentInChildren<CharacterAnimation>();
		if(ani != null && ani.ani.AnimationName == "idle")
		{
			Data.audio.sfx_horsy.Play();
			ani.PlayRandomAnimation((DAvatar.AvatarAnimationType)(UnityEngine.Random.value > 0.5f ? 1 : 2));
		}
	}
	
	private void OnSettingsClick()
	{
		UIManager.Goto(eState.settings);
		Data.audio.sfx_UiSmallFooterButtons.Play();
	}
	
	private void OnShopClick()
	{
		AttemptToGoToStore();
		Data.audio.sfx_UiSmallFooterButtons.Play();
	}
	
	private void OnLeaderboardClick()
	{
		UIManager.Goto(eState.leaderboard);
		Data.audio.sfx_UiSmallFooterButtons.Play();
	}
	
	private void OnNewsClick()
	{
		UIManager.Goto(eState.news);
		Data.audio.sfx_UiSmallFooterButtons.Play();
	}
	
	private void OnCreditsClick()
	{
		UIManager.Goto(eState.credits);
		Data.audio.sfx_UiSmallFooterButtons.Play();
	}
	
	#endregion Button Events
	#region Callbacks
	
	/// <summary>
	/// An error of -1 means success: the refunded token count is read as a long, narrowed to int
	/// and stored for the restored screen. Either way the security check continues afterwards.
	/// </summary>
	private void OnServerConfirmTokenRestore(DServerApi item, int error)
	{
		//we dont mind errors
		
		if(error == -1)
		{
			TokensRestoredScreen.lastTokensSpent = (int)item.GetItem<long>("tokens");
			UIManager.overlay.tokens.TokenRestoreGranted(item);
			ShowRefundTokenPopup(OverlayPopup.eResponse.confirm);
			
			Debug.Log("[OnServerConfirmTokenRestore] Token Restored");
		}
		else
		{
			Debug.LogError("Server rejected token recharge. error: "+error);
		}
		
		DoInitSecurityCheck();
	}
	
	/// <summary>
	/// The in-progress flag is cleared again before going to the tokens-restored screen.
	/// </summary>
	private void OnTokenNoticeClosed(OverlayPopup.eResponse response)
	{
		Settings.gameInProgress = false;
		UIManager.Goto(eState.tokensRestored);
	}
	
	/// <summary>
	/// The save is cleared after loading, or in place of loading when declined, so the resume
	/// prompt does not come back.
	/// </summary>
	private void OnConfirmResumeOfflineGame(OverlayPopup.eResponse response)
	{
		//resume
		if(response == OverlayPopup.eResponse.confirm)
		{
			GameManager.LoadGameState();
		}
		GameManager.ClearGameState();
	}
	
	/// <summary>
	/// The timestamp moves only on success, so a failed re-init is retried on the next check;
	/// friends refresh either way.
	/// </summary>
	private void OnSecuritiyInit(DServerApi item, int error)
	{
		if(error == -1)
		{
			_lastCheckedInit = DateTime.UtcNow;
		}
		
		UpdateFriendRequests(false);
	}
	
	/// <summary>
	/// This only grows the badges; Enter is what shrinks them back to zero.
	/// </summary>
	private void OnFriendRequestsUpdated()
	{
		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		if(RiskUser.friendRequests.Count > 0 || RiskUser.gameInvites.Count > 0)
		{
			_iconNewFriendsOver13.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration)
			                     .SetCurve(Data.ani.homeAlerts, "scale");
			
			_iconNewFriendsUnder13.rectTransform.DOScale(Vector3.one, Data.ani.homeAlerts.duration)
			                     .SetCurve(Data.ani.homeAlerts, "scale");
		}
	}
	
	/// <summary>
	/// The help tooltips chain through their close callbacks: single, pass and play, online, then
	/// friends. Children skip online because their set has no such button.
	/// </summary>
	private void OnHelpSingle()
	{
		UIManager.overlay.tooltip.Open((RiskUser.IsAdult ? BaseCore.Get<Transform>(_containerOver13, "btnSingle") : BaseCore.Get<Transform>(_containerUnder13, "btnSingle")),
			                               RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_single : Data.tooltip.tip_homeHelp_U13_single, 0, OverlayTooltip.eEdge.top);
		UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpPassPlay);
	}
	
	private void OnHelpPassPlay()
	{
		UIManager.overlay.tooltip.Open((RiskUser.IsAdult ? BaseCore.Get<Transform>(_containerOver13, "btnPassPlay") : BaseCore.Get<Transform>(_containerUnder13, "btnPassPlay")),
			                               RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_passPlay : Data.tooltip.tip_homeHelp_U13_passPlay, 0, OverlayTooltip.eEdge.top);
		UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpOnline);
	}
	
	private void OnHelpOnline()
	{
		if(!RiskUser.IsAdult)
		{
			OnHelpFriends();
			return;
		}
		
		UIManager.overlay.tooltip.Open((BaseCore.Get<Transform>(_containerOver13, "btnOnline")),
		                               Data.tooltip.tip_homeHelp_O13_online, 0, OverlayTooltip.eEdge.top);
		UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpFriends);
	}
	
	private void OnHelpFriends()
	{
		UIManager.overlay.tooltip.Open((RiskUser.IsAdult ? BaseCore.Get<Transform>(_containerOver13, "btnFriends") : BaseCore.Get<Transform>(_containerUnder13, "btnFriends")),
			                               RiskUser.IsAdult ? Data.tooltip.tip_homeHelp_O13_friends : Data.tooltip.tip_homeHelp_U13_friends, 0, OverlayTooltip.eEdge.top);
	}
	
	/// <summary>
	/// The profile screen opens even after an error, once the error has been handled.
	/// </summary>
	private void OnUserStatsUpdated(DServerApi item, int error)
	{
		if(error >= 0)
		{
			HandleError(error);
		}
		
		UIManager.Goto(eState.profile);
	}
	
	#endregion Callbacks
}
