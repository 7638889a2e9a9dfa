/*
 * Shows the player's profile and statistics in a scrolling panel. Init finds the section objects
 * under the scroll content first, then InitProfile and InitStats cache the widgets inside them and
 * wire their buttons. Enter refreshes every value from RiskUser through EnterProfile and
 * EnterStats on each visit, so nothing shown is kept from an earlier visit. Win-rate and dice bars
 * are drawn by SetFakeSliderValue, which resizes a fill image's anchor instead of using a Slider
 * component. A persisted counter in Settings, updated in both Enter and Exit, decides whether the
 * scroll tip is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class ProfileScreen : BaseScreen {
	ScrollRect scrollPanel;
	GameObject scrollContent;
	GameObject sectionProfile;
	GameObject sectionPlayCounts;
	GameObject sectionWinRateOnline;
	GameObject sectionWinRateFriends;
	GameObject sectionWinRatePass;
	GameObject sectionWinRateSingle;
	GameObject sectionAchievements;
	GameObject sectionSoldiers;
	GameObject sectionStreaks;
	GameObject sectionMaps;
	GameObject sectionSpeed;
	GameObject sectionDice;
	
	AvatarRing avatar;
	TextMeshProUGUI txtName;
	TextMeshProUGUI txtClass;
	TextMeshProUGUI txtRank;
	TextMeshProUGUI titleRank;
	Image iconClass;
	Button btnRename;
	Button btnSettings;
	Tooltip rankTooltip;
	
	TextMeshProUGUI txtGamesPlayed;
	TextMeshProUGUI txtHoursPlayed;
	
	Image onlineSlider;
	TextMeshProUGUI txtOnlineWins;
	TextMeshProUGUI txtOnlineLosses;
	
	Image friendsSlider;
	TextMeshProUGUI txtFriendsWins;
	TextMeshProUGUI txtFriendsLosses;
	
	Image passSlider;
	TextMeshProUGUI txtPassWins;
	TextMeshProUGUI txtPassLosses;
	
	Image singleSlider;
	TextMeshProUGUI txtSingleWins;
	TextMeshProUGUI txtSingleLosses;
	
	TextMeshProUGUI txtSoldiersDefeated;
	TextMeshProUGUI txtSoldiersLost;
	Image soldierSlider;
	
	TextMeshProUGUI txtWinStreak;
	TextMeshProUGUI txtLoseStreak;

	TextMeshProUGUI txtFastestWinTime;
	TextMeshProUGUI txtFastestWinMoves;
	TextMeshProUGUI txtSlowestWinTime;
	TextMeshProUGUI txtSlowestWinMoves;
	
	/// <summary>
	/// One entry per die face, index 0 to 5, filled in InitStats from the children Slider1 to
	/// Slider6 of sectionDice.
	/// </summary>
	Image[] diceSliders;
	TextMeshProUGUI[] dicePercentages;
	
	GameObject btnAchievements;
	GameObject btnLeaderboard;
	

	public ProfileScreen() : base(eState.profile, true, false) {}

	public override void Init()
	{
		base.Init();

		// The sections must be found before InitProfile and InitStats run, since both look up
		// their widgets inside these objects.
		scrollPanel = Get<ScrollRect>("scrollRect");
		scrollContent = Get<Transform>("scrollRect/scrollContent").gameObject;
		sectionProfile = scrollContent.Get<Transform>("sectionProfile").gameObject;
		sectionPlayCounts = scrollContent.Get<Transform>("sectionPlayCounts").gameObject;
		sectionWinRateOnline = scrollContent.Get<Transform>("sectionWinRateOnline").gameObject;
		sectionWinRateFriends = scrollContent.Get<Transform>("sectionWinRateFriends").gameObject;
		sectionWinRatePass = scrollContent.Get<Transform>("sectionWinRatePassPlay").gameObject;
		sectionWinRateSingle = scrollContent.Get<Transform>("sectionWinRateSingle").gameObject;
		sectionAchievements = scrollContent.Get<Transform>("sectionAchievements").gameObject;
		sectionSoldiers = scrollContent.Get<Transform>("sectionSoldiers").gameObject;
		sectionStreaks = scrollContent.Get<Transform>("sectionStreaks").gameObject;
		sectionMaps = scrollContent.Get<Transform>("sectionMaps").gameObject;
		sectionSpeed = scrollContent.Get<Transform>("sectionSpeed").gameObject;
		sectionDice = scrollContent.Get<Transform>("sectionDice").gameObject;

		InitProfile();
		InitStats();
	}
	
	public override void Enter()
	{
		base.Enter();

		UIManager.overlay.cast.SetVisible(true);

		SetBackButtonVisibility(false);
		SetBackButtonVisibility(true);
		SetNextButtonVisibility(false);

		// Only arrivals from home or settings reset the list to the top; returning from any other
		// screen keeps the previous scroll position. Velocity is zeroed as well so leftover
		// inertia does not move the content away from the reset position.
		if (UIManager.last == eState.home || UIManager.last == eState.settings) {
			scrollPanel.velocity = Vector2.zero;
			scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}

		EnterProfile();
		EnterStats();

		// The counter stays below 10 until the tip is settled: each visit adds one, and the visit
		// that brings it to 3 opens the tip and sets it to 10. For example 2 becomes 3, the tip
		// opens, and later visits skip this block. Exit can also set it to 10 early.
		if (Settings.profileScrollingTipCounter < 10) {
			Settings.profileScrollingTipCounter ++;
			if (Settings.profileScrollingTipCounter == 3) {
				Settings.profileScrollingTipCounter = 10;
				UIManager.overlay.tooltip.Open(Get<RectTransform>("scrollTipAnchor"), Data.tooltip.tip_scrollProfile, 0.5f, OverlayTooltip.eEdge.top);
			}
		}

		// Analytics
		Data.tracking.t_Risk_Profile.LogScreen(new Dimension[]
	  	{
		     	Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
				Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString())
		});

		hoverManager.AddAutoScroll(scrollPanel);

		// Need to turn off and on for sectionProfile child to hover correctly
		DOVirtual.DelayedCall(1, delegate {
			SetBackButtonVisibility(false);
			SetBackButtonVisibility(true);
		});
	}
	
	public override void Exit(eState stateNext, bool isCloseTray)
	{
		// A content local y above 1000 means the user has already scrolled well down the list, so
		// the counter is set to 10 and Enter no longer shows the tip.
		if (Settings.profileScrollingTipCounter < 10) {
			if (scrollContent.transform.localPosition.y > 1000)
				Settings.profileScrollingTipCounter = 10;
		}
		
		base.Exit(stateNext, isCloseTray);
	}

	public override void OnBackButtonPressed ()
	{
		UIManager.Goto(BaseScreen.eState.home);
	}

	void InitProfile ()
	{
		avatar = Get<AvatarRing>(sectionProfile, "shouldersRing");
		txtName = Get<TextMeshProUGUI>(sectionProfile, "txtUserName");

		iconClass = Get<Image>(sectionProfile, "ContainerRank/iconClass");
		txtClass = Get<TextMeshProUGUI>(sectionProfile, "ContainerRank/txtClass");
		txtRank = Get<TextMeshProUGUI>(sectionProfile, "ContainerRank/txtRank");
		titleRank = Get<TextMeshProUGUI>(sectionProfile, "ContainerRank/titleRank");
		rankTooltip = Get<Tooltip>(sectionProfile, "ContainerRank/tipRank");

		HoverButton btnChangeAvatar = Get<HoverButton>(sectionProfile, "btnChangeAvatar");
		// Navigation listeners are registered here. InitStats later adds sound listeners to the
		// same buttons.
		btnChangeAvatar.onClick.AddListener(() => {
			UIManager.Goto(BaseScreen.eState.createProfileAvatar, true);
		});
		btnChangeAvatar.hover.isGlowEffect = false;

		btnRename = Get<Button>(sectionProfile, "btnRename");
		btnRename.onClick.AddListener (() => {
			UIManager.Goto (BaseScreen.eState.settings, true);
			SettingsScreen.fromProfile = true;
		});

		btnSettings = Get<Button>(sectionProfile, "btnSettings");
		btnSettings.onClick.AddListener (() => {
			UIManager.Goto (BaseScreen.eState.settings, true);
			SettingsScreen.fromProfile = true;
		});
	}

	void EnterProfile ()
	{
		txtName.text = RiskUser.DisplayName;
		
		// The leaderboard position is shown only for adults with a positive position; anything
		// else shows "---". The format inserts group separators and keeps at least one digit, e.g.
		// 1234567 gives "1,234,567" and 0 gives "0".
		if (RiskUser.IsAdult && RiskUser.LeaderboardPos > 0) {
			txtRank.text = RiskUser.LeaderboardPos.ToString ("###,##0");
		} else {
			txtRank.text = "---";
		}

		// The class title and medal both come from the rating tier matched to the user's rank and
		// age group.
		DPlayerRating levelNow = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
		txtClass.text = levelNow.GetCopy();
		iconClass.sprite = levelNow.GetMedal(true);

		// A built-in avatar is set at once and plays a random popup animation. Otherwise the
		// profile image is fetched and applied inside the callback once the texture arrives.
		if(RiskUser.usesRiskAvatar)
		{
			avatar.SetAvatar ((DAvatar)Data.avatars[RiskUser.RiskAvatarID]);
			avatar.Animation().PlayRandomAnimation (DAvatar.AvatarAnimationType.popup, 0f, true);
		}
		else
		{
			RiskUser.GetProfileAvatar((tex) => {
				avatar.SetAvatarImage(tex);
			});
		}

		// Renaming is offered to adults only. Adults get the O13 rank help tooltip and others the
		// U13 one.
		btnRename.gameObject.SetActive (RiskUser.IsAdult);
		rankTooltip.id = RiskUser.IsAdult ? Data.tooltip.ui_profile_rankHelp_O13.id : Data.tooltip.ui_profile_rankHelp_U13.id;
	}

	void InitStats ()
	{
		txtGamesPlayed = Get<TextMeshProUGUI>(sectionPlayCounts, "Left/value");
		txtHoursPlayed = Get<TextMeshProUGUI>(sectionPlayCounts, "Right/value");
		onlineSlider = Get<Image>(sectionWinRateOnline, "Slider/Fill");
		txtOnlineWins = Get<TextMeshProUGUI>(sectionWinRateOnline, "Slider/valueWon");
		txtOnlineLosses = Get<TextMeshProUGUI>(sectionWinRateOnline, "Slider/valueLost");
		
		friendsSlider = Get<Image>(sectionWinRateFriends, "Slider/Fill");
		txtFriendsWins = Get<TextMeshProUGUI>(sectionWinRateFriends, "Slider/valueWon");
		txtFriendsLosses = Get<TextMeshProUGUI>(sectionWinRateFriends, "Slider/valueLost");
		
		passSlider = Get<Image>(sectionWinRatePass, "Slider/Fill");
		txtPassWins = Get<TextMeshProUGUI>(sectionWinRatePass, "Slider/valueWon");
		txtPassLosses = Get<TextMeshProUGUI>(sectionWinRatePass, "Slider/valueLost");
		
		singleSlider = Get<Image>(sectionWinRateSingle, "Slider/Fill");
		txtSingleWins = Get<TextMeshProUGUI>(sectionWinRateSingle, "Slider/valueWon");
		txtSingleLosses = Get<TextMeshProUGUI>(sectionWinRateSingle, "Slider/valueLost");
		
		txtSoldiersDefeated = Get<TextMeshProUGUI>(sectionSoldiers, "Left/value");
		txtSoldiersLost = Get<TextMeshProUGUI>(sectionSoldiers, "Right/value");
		soldierSlider = Get<Image>(sectionSoldiers, "soldier/Fill");
		
		txtWinStreak = Get<TextMeshProUGUI>(sectionStreaks, "Left/value");
		txtLoseStreak = Get<TextMeshProUGUI>(sectionStreaks, "Right/value");
		
		txtFastestWinTime = Get<TextMeshProUGUI>(sectionSpeed, "Left/valueTime");
		txtFastestWinMoves = Get<TextMeshProUGUI>(sectionSpeed, "Left/valueMoves");
		txtSlowestWinTime = Get<TextMeshProUGUI>(sectionSpeed, "Right/valueTime");
		txtSlowestWinMoves = Get<TextMeshProUGUI>(sectionSpeed, "Right/valueMoves");
		
		diceSliders = new Image[6];
		dicePercentages = new TextMeshProUGUI[6];
		
		btnAchievements = sectionAchievements.Get<Transform>("btnAchievements").gameObject;
		btnLeaderboard = sectionAchievements.Get<Transform>("btnLeaderboards").gameObject;

		btnAchievements.GetComponent<HoverButton>().hover.isRotateEffect = false;
		btnLeaderboard.GetComponent<HoverButton>().hover.isRotateEffect = false;
		// Routes directional navigation leaving the achievements area through
		// AutoSelectAchievements.
		Get<AutoSelectOther>(sectionAchievements, "AutoSelect").ProcessDirectionCallback += AutoSelectAchievements;
		
		for (int i = 0; i < 6; i ++) {
			diceSliders[i] = Get<Image>(sectionDice, "Slider" + (i+1) + "/Fill");
			dicePercentages[i] = Get<TextMeshProUGUI>(sectionDice, "Slider" + (i+1) + "/value");
		}

		Get<Button>(sectionAchievements, "btnLeaderboards").onClick.AddListener(() => {
			UIManager.Goto (BaseScreen.eState.leaderboard, true);
			Data.audio.sfx_UiHomeBlueButtons.Play();
		});
		Get<Button>(sectionAchievements, "btnAchievements").onClick.AddListener(() => {
			Data.audio.sfx_UiHomeBlueButtons.Play();
			GooglePlayManager.Instance.ShowAchievementsUI();
		});
		
		// These add click sounds as second listeners on buttons that InitProfile already wired for
		// navigation, so one click both navigates and plays the sound.
		Get<Button>(sectionProfile, "btnSettings").onClick.AddListener(() => {
			Data.audio.sfx_UiHomeBlueButtons.Play();
		});
		Get<Button>(sectionProfile, "btnChangeAvatar").onClick.AddListener(() => {
			Data.audio.sfx_UiHomeClickProfile.Play();
		});
		Get<Button>(sectionProfile, "btnRename").onClick.AddListener(() => {
			Data.audio.sfx_UiSmallButton.Play();
		});
		
	}
	
	void UnFreezeAchievements ()
	{
		// remove event handler
		GameCenterManager.OnGameCenterViewDismissed -= UnFreezeAchievements;
		hoverManager.DisableFreeze ("cheevos");
		UIManager.backButtonEnabled = true;
	}

	void EnterStats ()
	{
		// The online win-rate section is shown only for adults.
		sectionWinRateOnline.gameObject.SetActive (RiskUser.IsAdult);

		// Achiements and leaderboard
		if (RiskUser.IsAdult) {
			// For adults the leaderboard button is always active, so the achievements section
			// appears for every adult. The achievements button also needs Google Play on the
			// account and a connected session. Non-adults get no section at all.
			btnAchievements.SetActive (RiskUser.HasGooglePlay && GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED);
			btnLeaderboard.SetActive (true);
			sectionAchievements.gameObject.SetActive (btnAchievements.activeSelf || btnLeaderboard.activeSelf);
		} else {
			sectionAchievements.gameObject.SetActive (false);
		}
		
		// Games Played
		txtGamesPlayed.text = RiskUser.gamesPlayed.ToString ("###,##0");
		
		// Play Time
		txtHoursPlayed.text = RiskUser.hoursPlayed.ToString ("###,##0");
		
		// Online Games Won / Lost
		SetFakeSliderValue (onlineSlider, RiskUser.winsOnline / ((float)(RiskUser.winsOnline + RiskUser.lossesOnline)));
		txtOnlineWins.text = RiskUser.winsOnline.ToString ("###,##0");
		txtOnlineLosses.text = RiskUser.lossesOnline.ToString ("###,##0");
		
		// FriendZone Games Won / Lost
		SetFakeSliderValue (friendsSlider, RiskUser.winsFriends / ((float)(RiskUser.winsFriends + RiskUser.lossesFriends)));
		txtFriendsWins.text = RiskUser.winsFriends.ToString ("###,##0");
		txtFriendsLosses.text = RiskUser.lossesFriends.ToString ("###,##0");
		
		// Pass+Play Games Won / Lost
		SetFakeSliderValue (passSlider, RiskUser.winsPassAndPlay / ((float)(RiskUser.winsPassAndPlay + RiskUser.lossesPassAndPlay)));
		txtPassWins.text = RiskUser.winsPassAndPlay.ToString ("###,##0");
		txtPassLosses.text = RiskUser.lossesPassAndPlay.ToString ("###,##0");
		
		// Single Player Games Won / Lost
		SetFakeSliderValue (singleSlider, RiskUser.winsSingleplayer / ((float)(RiskUser.winsSingleplayer + RiskUser.lossesSingleplayer)));
		txtSingleWins.text = RiskUser.winsSingleplayer.ToString ("###,##0");
		txtSingleLosses.text = RiskUser.lossesSingleplayer.ToString ("###,##0");
		
		// Soldiers
		txtSoldiersDefeated.text = RiskUser.soldiersDefeated.ToString ("###,##0");
		txtSoldiersLost.text = RiskUser.soldiersLost.ToString ("###,##0");
		// Share of soldiers defeated. With no battles both counts are 0, and the float division
		// 0/0 yields NaN, which is turned into an empty bar.
		float dif = ((float)RiskUser.soldiersDefeated) / ((float)(RiskUser.soldiersDefeated + RiskUser.soldiersLost));
		if (float.IsNaN (dif))
			dif = 0;
		
		// Ratios below 0.75 are shrunk by a quarter, e.g. 0.6 becomes 0.45, while 0.75 and above
		// fill at face value.
		if (dif < 0.75f) {
			dif = dif * 0.75f;
		}
		
		soldierSlider.fillAmount = dif;
		
		// Streaks
		txtWinStreak.text = RiskUser.winStreak.ToString ("###,##0");
		txtLoseStreak.text = RiskUser.loseStreak.ToString ("###,##0");
		
		// Fastest Win
		txtFastestWinTime.text = ToolsString.SecondsToTimeString (RiskUser.fastestWin);
		txtFastestWinMoves.text = RiskUser.leastMoves.ToString ("###,##0");
		
		// Slowest Win
		txtSlowestWinTime.text = ToolsString.SecondsToTimeString (RiskUser.slowestWin);
		txtSlowestWinMoves.text = RiskUser.mostMoves.ToString ("###,##0");
		
		// Dice Rolls
		// Find Max Dice Roll
		float maxDiceRoll = 0;
		// Takes the largest of the six face values, then adds 0.1 headroom capped at 1. With a top
		// value of 0.2 the divisor is 0.3 and that bar fills about 0.67. With all zeros the
		// divisor is 0.1 and every bar is empty.
		for (int i = 0; i < 6; i ++) {
			if (RiskUser.GetDiceRoll (i) > maxDiceRoll)
				maxDiceRoll = RiskUser.GetDiceRoll (i);
		}
		maxDiceRoll = Mathf.Clamp01 (maxDiceRoll + 0.1f);
		
		for (int i = 0; i < 6; i ++) {
			SetFakeSliderValue (diceSliders [i], RiskUser.GetDiceRoll (i) / maxDiceRoll);
			// The label shows the raw value as a percentage rounded down, e.g. 0.178 gives "17%".
			// The bar's rescaling against maxDiceRoll does not change it.
			dicePercentages [i].text = Mathf.FloorToInt ((RiskUser.GetDiceRoll (i)) * 100).ToString () + "%";
			// The label's x scale is set to the reciprocal of the fill's x scale, e.g. a fill
			// scaled 0.5 gives the label 2, while its y and z scale are kept.
			dicePercentages [i].rectTransform.localScale = new Vector3(1 / diceSliders[i].rectTransform.localScale.x, dicePercentages [i].rectTransform.localScale.y, dicePercentages [i].rectTransform.localScale.z);
		}
	}

	/// <summary>
	/// NaN comes from 0/0 when a mode has no wins and no losses. Values under 0.025 collapse to an
	/// empty, disabled fill. Values from 0.025 up to 0.15 are raised to 0.15 so small rates stay
	/// visible: 1 win and 19 losses gives 0.05, drawn as 0.15. The result becomes the fill's
	/// anchorMax.x, its right edge as a fraction of the parent's width.
	/// </summary>
	void SetFakeSliderValue (Image s, float value)
	{
		if (float.IsNaN (value))
			value = 0;

		if (value < 0.025f){
			value = 0;
		}else if (value < 0.15f) {
			value = 0.15f;
		}
		
		s.rectTransform.anchorMax = new Vector2 (value, 1);
		s.rectTransform.left(0);
		s.enabled = value > 0;
	}
	
	/// <summary>
	/// Navigation callback for the achievements area. Up, Left and Right use the selector's own
	/// search. Down goes to the achievements button if it is active, else the leaderboard button,
	/// else the selector's default downward target. Any other direction returns null.
	/// </summary>
	Selectable AutoSelectAchievements (AutoSelectOther autoSelector, MoveDirection direction)
	{
		switch (direction)
		{
		case MoveDirection.Up:
		case MoveDirection.Left:
		case MoveDirection.Right:
			return autoSelector.FindInDirection(direction);
		case MoveDirection.Down:
			if (btnAchievements.activeSelf)
				return btnAchievements.GetComponent<Selectable>();
			
			if (btnLeaderboard.activeSelf)
				return btnLeaderboard.GetComponent<Selectable>();
			
			return autoSelector.FindSelectableOnDown();
		}

		return null;
	}
}
