/*
 * Runs the end-of-match screen. SetupWinner or SetupLost records the player to focus on and
 * whether the device side won. SetupEnd then works out the online flags, closes the in-game panels
 * and moves the UI to the gameEnd state. Enter resets per-visit flags, checks the map for a sole
 * owner, logs tracking, and calls SetupInfo to fill the panel and update win/loss stats. EnterAnim
 * pops in the ring and panel, then after a delay reveals Next and runs NewEnterAnim. Next may play
 * RankChangedAnim or a rating popup before opening the friends tray or going home. Exit tears down
 * the network, music and star tweens.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using System.IO;
using System.Linq;
using Array = System.Array;

public class GameEndScreen : BaseScreen
{

	/// <summary>
	/// Player the result is about: the winner from SetupWinner or the loser from SetupLost. Enter
	/// skips SetupInfo and tracking while it is null.
	/// </summary>
	private Player playerFocus;
	/// <summary>
	/// True when the device side won. In SetupWinner that means the winner is a device player; in
	/// SetupLost it means the loser is not a device player.
	/// </summary>
	private bool isWinner;
	private bool onlineGame;
	/// <summary>
	/// Chooses the online rank panel over the plain name panel. It is true for online games or a
	/// non-adult device player, but never in pass-and-play (see SetupEnd).
	/// </summary>
	private bool onlineOrU13;

	/// <summary>
	/// Set only by SetupWinner. EnterAnim puts its name in the match-over text when the game ended
	/// and the device did not win.
	/// </summary>
	private Player _playerWinner;

	private GameEndFriends endFriends;


	Transform glow;
	Image brightGlow;
	Image darkness;
	TextMeshProUGUI txtTitle;
	TextMeshProUGUI txtInfo;
	RectTransform panelRing;

	Image panelOnline;
	TextMeshProUGUI txtRank;
	TextMeshProUGUI txtRankNum;
	Image iconMedal;

	DPlayerRating oldRating;
	DPlayerRating newRating;

	bool newRatingLoaded;
	bool enterAnimComplete;
	/// <summary>
	/// Together with ratingChangeComplete this gates OnNextButtonPressed: while this is true and
	/// the other false, a rating animation is running and Next is ignored.
	/// </summary>
	bool shownRatingChange;
	bool ratingChangeComplete;


	/// <summary>
	/// Decides whether Next plays RankChangedAnim before moving on.
	/// </summary>
	bool rankChanged
	{
		get
		{
			return newRating != oldRating;
		}
	}

	Image panelOffline;
	TextMeshProUGUI txtName;

	AvatarRing avatarRing;

	GameObject starsContainer;
	/// <summary>
	/// 42 star images built in Init. The first 21 are full size and fly out to radius 320; the last
	/// 21 are at 0.75 scale and fly out to 250.
	/// </summary>
	Image[] stars;

	/// <summary>
	/// One looping scale tween per star. The celebration loops fill every slot together, and Exit
	/// kills them.
	/// </summary>
	Tween[] starTwinkles;
	Image iconRingWhite;
	Image iconPanelWhite;
	Image iconPanelOfflineWhite;
	Image iconMedalWhite;
	Image rankGlow;

    Button _replayButton;
	Button _spectateButton;

	/// <summary>
	/// True only when SetupWinner ran for this match. Exit clears it and Init starts it false.
	/// </summary>
	private bool _gameEnded;
	int _sessionEndCount = 0;

	public GameEndScreen() : base(eState.gameEnd, true, false)
	{
	}

	public override void Init()
	{
		base.Init();
		_gameEnded = false;

		glow = Get<Transform>("mask/glow");
		brightGlow = Get<Image>("brightGlow");
		darkness = Get<Image>("darkness");
		txtTitle = Get<TextMeshProUGUI>("txtTitle");
		txtInfo = Get<TextMeshProUGUI>("txtInfo");

		panelOnline = Get<Image>("panelOnline");
		txtRank = Get<TextMeshProUGUI>("panelOnline/txtRank");
		txtRankNum = Get<TextMeshProUGUI>("panelOnline/txtRankNum");
		iconMedal = Get<Image>("panelOnline/iconMedal");

		panelOffline = Get<Image>("panelOffline");
		txtName = Get<TextMeshProUGUI>("panelOffline/text");

		avatarRing = Get<AvatarRing>("waistRing");
		panelRing = avatarRing.GetComponent<RectTransform>();
		starsContainer = Get<Transform>("stars").gameObject;
		// The layout holds a single star; the other 41 are cloned from it and parented beside it.
		stars = new Image[42];
		stars[0] = Get<Image>(starsContainer, "star");
		for (int i = 0; i < stars.Length; i++)
		{
			if (i > 0)
			{
				stars[i] = Instantiate(stars[0]);
				stars[i].rectTransform.SetParent(stars[0].rectTransform.parent);
			}
			if (i < stars.Length / 2)
			{
				stars[i].rectTransform.localScale = Vector3.one;
				// The angle -125 + (i+0.5)/21*250 spreads the stars over a 250° fan centred on 0,
				// each in the middle of an ~11.9° slot. For example, i=0 gives about -119.05° and
				// i=20 about 119.05°.
				stars[i].rectTransform.localRotation = Quaternion.Euler(0, 0, -125 + (i + 0.5f) / ((float)stars.Length * 0.5f) * 250);
			}
			else
			{
				stars[i].rectTransform.localScale = Vector3.one * 0.75f;
				// Subtracting 21 lets the second half reuse the same angles, so i=21 lines up with
				// i=0, just at 0.75 scale.
				stars[i].rectTransform.localRotation = Quaternion.Euler(0, 0, -125 + (i + 0.5f - stars.Length / 2) / ((float)stars.Length * 0.5f) * 250);
			}
		}
		// Kept hidden until a win or level-up shows them.
		starsContainer.SetActive(false);
		starTwinkles = new Tween[stars.Length];

		iconRingWhite = Get<Image>("waistRing/ring/ringWhite");
		iconPanelWhite = Get<Image>("panelOnline/panelWhite");
		iconMedalWhite = Get<Image>("panelOnline/iconMedal/iconMedalWhite");
		iconPanelOfflineWhite = Get<Image>("panelOffline/panelWhite");
		rankGlow = Get<Image>("panelOnline/txtRank/rankGlow");


		_replayButton = Get<Button>("btnReplay");
        (_replayButton as HoverButton).hover.selectedGraphic = _replayButton.GetComponent<Image>();
        _replayButton.onClick.AddListener(OnClickReplay);

		_spectateButton = Get<Button>("btnSpectate");
        (_spectateButton as HoverButton).hover.selectedGraphic = _spectateButton.GetComponent<Image>();
        _spectateButton.onClick.AddListener(OnClickSpectate);


		endFriends = CreateModule<GameEndFriends>("moduleEndFriends");
		// Registers the friends module as the endFriends tray, which OnNextButtonPressedContinue
		// opens.
		AddTray(eTray.endFriends, endFriends, false, false, eTray.none, endFriends.go, true);

	}

	public override void Exit(eState stateNext, bool isCloseTray)
	{
		base.Exit(stateNext, isCloseTray);

		// Leaves the network room unless the device player is spectating or results are still
		// being processed, so a spectator chosen in OnClickSpectate stays connected.
		if (NetworkManager.isJoined && !GameManager.game.devicePlayer.isSpectator && !GameManager.isProcessingResults)
			NetworkManager.Leave(false);

		avatarRing.UnloadAvatar();

		if (stateNext != eState.home && stateNext != eState.game)
			Data.music.music_menu.PlayMusic();

		// Checking slot 0 is enough because the twinkle loops fill every slot at once. Kill(false)
		// stops each tween without jumping to its end, and nulling the slots lets the next visit
		// start fresh.
		if (starTwinkles[0] != null)
		{
			for (int i = 0; i < starTwinkles.Length; i++)
			{
				starTwinkles[i].Kill(false);
				starTwinkles[i] = null;
			}
		}

		_gameEnded = false;
	}

	public override void Enter()
	{
		base.Enter();

		GameManager.ClearGameState();
		SetBackButtonVisibility(false);
		SetNextButtonVisibility(false);
		Settings.gameInProgress = false;
		// Reset on every visit. SetupInfo sets the two rating flags straight back to true whenever
		// there is a focus player.
		shownRatingChange = false;
		newRatingLoaded = false;
		enterAnimComplete = false;
		_sessionEndCount = 0;
		avatarRing.gameObject.SetActive(true);
		txtTitle.gameObject.SetActive(true);
		
		// A host that lost hands hosting to another player. AssignNewHost does nothing when one or
		// fewer network players remain.
		if (NetworkManager.isHost && playerFocus != null && !isWinner)
			AssignNewHost();

		Settings.ClearLastOnlineGame();
		UIManager.overlay.CloseTray(eTray.none);
		if (PackManager.map != null && PackManager.map.countries.Length > 0)
		{
			int totalVisibleCells = 0;

			// Counts owned cells per player; unowned cells are left out of the total.
			Dictionary<Player, int> numCellsAllPlayers = new Dictionary<Player, int>();
			foreach (Country cell in PackManager.map.countries)
			{
				if (cell.player != null)
				{
					totalVisibleCells += 1;
					if (!numCellsAllPlayers.ContainsKey(cell.player))
						numCellsAllPlayers.Add(cell.player, 1);
					else
						numCellsAllPlayers[cell.player]++;
				}
			}

			// If one player owns every owned cell, the map shows them as winner. Example: 30 owned
			// countries all held by A gives total 30 and A 30, so A is set; with A at 20 and B at
			// 10, nobody is.
			foreach (var numCellsOnePlayer in numCellsAllPlayers)
			{
				if (numCellsOnePlayer.Value == totalVisibleCells)
				{
					PackManager.map.SetupWinner(numCellsOnePlayer.Key);
					break;
				}
			}

			// Every cell is then shown and its bleed reset to the empty colour before the map
			// refreshes.
			foreach (Country cell in PackManager.map.countries)
			{
				cell.gameObject.SetActive(true);
				cell.ResetBleed(Config.colorEmpty);
			}
			PackManager.map.OnUpdate();
		}

		UIManagerCast.Goto(BaseScreenCast.eState.gameEnd);
		if (playerFocus != null)
		{
			SetupInfo();


			// Game type label: single player, pass and play, friends host/join, online host/join.
			// Any other setup type is logged as Tutorial.
			Data.tracking.t_Game_Over
			    .LogScreen(new Dimension[] {
				    Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
				    Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium),
				    Dimension.Set(DimensionIndexes.GAMETYPE,
					    Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player"
					    : Config.setupGameType == Config.eGameSetupType.localGroup ? "Pass & Play"
					    : (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin) ? "Play Friends"
					    : (Config.setupGameType == Config.eGameSetupType.onlineHost || Config.setupGameType == Config.eGameSetupType.onlineJoin) ? "Play Online"
					    : "Tutorial") }, null);

			Data.tracking.t_Game_turn
			    .LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap,
				    new Dimension[] {
				    Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
				    Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium),
				    Dimension.Set(DimensionIndexes.GAMEID, DTracking.RoomID),
				    Dimension.Set(DimensionIndexes.ISHOST, DTracking.isHost),
				    Dimension.Set(DimensionIndexes.PLAYERPOSITION, DTracking.PlayerPosition) },
				    new Metric[] {
				    Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
				    Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
				    Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
				    Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed) });
		}

		hoverManager.ClearFocus();
		// Input stays frozen under the "gameEnd" key until OnShowNextButton lifts it.
		hoverManager.EnableFreeze("gameEnd");
	}

	void SetupInfo()
	{
		// Replay is offered only offline, matching OnConfirmReplay, which rebuilds only local
		// sessions. Spectate stays hidden until SetSpectateButtonVisibility decides.
		UIExtension.SetVisible(_replayButton, !onlineGame);
		UIExtension.Hide(_spectateButton);
		// A duration of 0 sets the dim level at once: clear for a win, 0.8 alpha for a loss.
		darkness.DOFade(isWinner ? 0 : 0.8f, 0);
		// With both flags true, Next is not blocked and its rank-change branch is not taken for
		// this visit.
		ratingChangeComplete = true;
		shownRatingChange = true;
		// Victory counts only when the focus player is on this device and won. Every other case,
		// including a non-device focus player, takes the defeat branch. Tutorial games change no
		// stats.
		if (playerFocus.isDevice && isWinner)
		{
			Data.audio.sfx_GameVictory.Play();
			if (!Settings.isTutorialGame)
			{
				Settings.wins++;
				Data.achievements.a_win200.IncrementAchievement(1);
				if (Config.SetupIsOnline)
				{
					Data.achievements.a_winMPonline1.IncrementAchievement(1);
					Data.achievements.a_winMPonline25.IncrementAchievement(1);
					Data.achievements.a_winMPonline50.IncrementAchievement(1);
					Data.achievements.a_winMPonline100.IncrementAchievement(1);
				}
				else
				{
					Data.achievements.a_winSP1.IncrementAchievement(1);
					Data.achievements.a_winSP25.IncrementAchievement(1);
					Data.achievements.a_winSP50.IncrementAchievement(1);
					Data.achievements.a_winSP100.IncrementAchievement(1);
				}
				// A win resets the three-losses-in-a-row counter to 0.
				Data.achievements.a_lose3row.SetAchievementValue(0, true);
			}
		}
		else
		{
			Data.audio.sfx_GameDefeat.Play();
			if (!Settings.isTutorialGame)
			{
				Settings.losses++;
				Data.achievements.a_lose3.IncrementAchievement(1);
				Data.achievements.a_lose10.IncrementAchievement(1);
				Data.achievements.a_lose50.IncrementAchievement(1);
				Data.achievements.a_lose3row.IncrementAchievement(1);
				// The second argument is true only if the focus player has no recorded moves.
				Data.achievements.a_loseBeforeTurn.IncrementAchievement(1, playerFocus.statsMoved <= 0);
			}
		}

		Player player;
		// After SetupWinner the panel shows the device player. After SetupLost it shows the local
		// player who lost most recently, falling back to the device player.
		if (_gameEnded)
			player = GameManager.game.devicePlayer;
		else
			player = GetLastLocalPlayer(GameManager.game.devicePlayer);

		
		Config.SetSpriteColor(panelOnline, player.idxColor);
		Config.SetSpriteColor(panelOffline, player.idxColor);
		// Built-in avatars are picked by index. Otherwise the signed-in user's profile picture or
		// the player's avatar URL is loaded, and the callback sets the image when it arrives.
		if (player.avatarIdx > -1)
		{
			avatarRing.SetAvatar(Data.avatars[player.avatarIdx], (Config.AvatarColor)player.idxColor);
		}
		else if (player.userId == RiskUser.UserID)
		{
			RiskUser.GetProfileAvatar((tex) => { avatarRing.SetAvatarImage(tex); });
		}
		else
		{
			Assets.GetAvatarTexture(player.avatarUrl, (tex) => { avatarRing.SetAvatarImage(tex); });
		}
		avatarRing.SetColor(player.idxColor);

		panelOnline.gameObject.SetActive(onlineOrU13);
		panelOffline.gameObject.SetActive(!onlineOrU13);
		Player[] playerRankings = GameManager.GetPlayerRanking(player);

		// The starting rating is derived from the shown player's rank and adult flag;
		// RankChangedAnim later compares newRating against it.
		oldRating = DPlayerRating.GetRatingFromRank(player.rank, player.isAdult);

		if (onlineOrU13)
		{
			txtRank.text = oldRating.GetCopy();
			txtRank.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
			iconMedal.sprite = oldRating.GetMedal();
			iconMedal.rectTransform.localScale = Vector3.one;

			txtRankNum.text = string.Empty;
			// Non-adult players see their name in the number slot instead of a leaderboard
			// position.
			if (!player.isAdult)
			{
				txtRankNum.text = player.name;
			}
			else
			{
				// Error 0 is not the success code -1, so this call only redraws the cached
				// LeaderboardPos.
				OnUserRankLoaded(null, 0);
			}
		}
		else
		{
			txtName.text = player.name;
			txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
		}
	}

	/// <summary>
	/// Among device players who have lost, returns the one with the highest index in playersLost,
	/// i.e. the latest loser. Example: playersLost = [A (device), B (AI), C (device)] gives A:0 and
	/// C:2, so C is returned. With no device losers, defaultValue is returned.
	/// </summary>
	private Player GetLastLocalPlayer(Player defaultValue)
	{
		Dictionary<Player, int> localPlayersLoseOrder = new Dictionary<Player, int>();
		foreach (var player in GameManager.players)
		{
			if (player.isDevice && GameManager.game.playersLost.Contains(player))
			{
				var index = Array.IndexOf(GameManager.game.playersLost.ToArray(), player);
				localPlayersLoseOrder.Add(player, index);
			}
		}

		List<KeyValuePair<Player, int>> orderedList = localPlayersLoseOrder.OrderBy(x => x.Value).ToList();
		
		if (orderedList.Count > 0)
			return orderedList.Last().Key;
		else
			return defaultValue;
	}

	/// <summary>
	/// An error of -1 means the request succeeded and "posn" holds the position; any other code
	/// keeps the stored value. Position 0 blanks the text. Otherwise the rank label is prefixed and
	/// digits are grouped, so 12345 shows as 12,345.
	/// </summary>
	void OnUserRankLoaded(DServerApi item, int error)
	{
		if (error == -1)
			RiskUser.LeaderboardPos = (int)item.GetItem<long>("posn");

		if (RiskUser.LeaderboardPos == 0)
			txtRankNum.text = string.Empty;
		else
			txtRankNum.text = Data.copy.ui_profile_rank.copy + " " + RiskUser.LeaderboardPos.ToString("#,##0");

	}

	void AssignNewHost()
	{
		if (GameManager.game != null && NetworkManager.isHost && NetworkManager.players.Length > 1)
			NetworkManager.AssignNewHost();
	}


	#region Private Functions *************************************************

	void OnSendSucessfull_GameEnd()
	{
	}

	/// <summary>
	/// Shows Next at once when offline, when the user is not adult, or once the new rating is
	/// loaded. Otherwise it waits 2.5 s and acts only if the screen is still gameEnd, so a late
	/// call after leaving does nothing. Both paths lift the input freeze set in Enter.
	/// </summary>
	void OnShowNextButton()
	{
		if (newRatingLoaded || !onlineGame || !RiskUser.IsAdult)
		{
			SetNextButtonVisibility(true);
			SetSpectateButtonVisibility();
			hoverManager.DisableFreeze("gameEnd");
			UIManager.overlay.BtnNext.Select();
		}
		else
		{
			DOVirtual.DelayedCall(2.5f, delegate()
			{
				if (UIManager.current.state == eState.gameEnd)
				{
					SetNextButtonVisibility(true);
					SetSpectateButtonVisibility();
					hoverManager.DisableFreeze("gameEnd");
					UIManager.overlay.BtnNext.Select();
				}
			});
		}
	}
	#endregion

	#region Enter Animations **************************************************

	public override void EnterAnim()
	{
		// Title and info copy: "match over" naming the winner when the game ended without a device
		// win, otherwise victory or defeat text by game mode. A game mode outside the three cases
		// leaves txtInfo unchanged.
		if (_gameEnded && !isWinner)
		{
			txtTitle.text = Data.copy.ui_gameEnd_titleMatchOver.copy;
			txtInfo.text = string.Format(Data.copy.ui_gameEnd_descriptionPlayerWinner.copy, _playerWinner.name);
		}
		else if (isWinner)
		{
			txtTitle.text = Data.copy.ui_gameEnd_titleVictory.copy;
            switch (GameManager.gameMode)
            {
				case GameManager.eGameMode.worldDomination:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionWorldDominationVictory.copy;
					break;
				case GameManager.eGameMode.rapidRound:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionRapidRoundVictory.copy;
					break;
				case GameManager.eGameMode.rapidPercentage:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionRapidPercentageVictory.copy;
					break;
			}
		}
		else
		{
			txtTitle.text = Data.copy.ui_gameEnd_titleDefeated.copy;
			switch (GameManager.gameMode)
			{
				case GameManager.eGameMode.worldDomination:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionWorldDominationDefeat.copy;
					break;
				case GameManager.eGameMode.rapidRound:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionRapidRoundDefeat.copy;
					break;
				case GameManager.eGameMode.rapidPercentage:
					txtInfo.text = Data.copy.ui_gameEnd_descriptionRapidPercentageDefeat.copy;
					break;
			}
		}

		UIManager.background.AnimatePopin();

		// Stars go back to the centre hidden and the white overlays become fully transparent, so a
		// repeat visit starts from the same look.
		starsContainer.SetActive(false);
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].rectTransform.localPosition = Vector3.zero;
		}
		iconMedal.rectTransform.localScale = Vector3.one;
		iconRingWhite.DOFade(0, 0);
		iconPanelWhite.DOFade(0, 0);
		iconMedalWhite.DOFade(0, 0);
		iconPanelOfflineWhite.DOFade(0, 0);
		rankGlow.DOFade(0, 0);

		brightGlow.DOFade(0.6f, 0);
		brightGlow.rectTransform.localScale = Vector3.one;

		//tweeners:
		panelRing.anchoredPosition = new Vector2(0, 0);
		// The ring pops from the centre at zero scale up to y 35. The panel below does the same,
		// moving from y -190 to -90.
		panelRing.DOAnchorPos(new Vector2(0, 35), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.2f, false);

		panelRing.localScale = new Vector3(0, 0, 1);
		panelRing.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0.1f, false);
		panelRing.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0.1f, false);

		txtInfo.DOFade(0, 0);
		txtInfo.rectTransform.anchoredPosition = new Vector2(0, 190);
		// Panel choice follows the same onlineOrU13 rule as SetupInfo.
		RectTransform rtPanel = null;
		if (onlineOrU13)
		{
			panelOnline.gameObject.SetActive(true);
			panelOffline.gameObject.SetActive(false);
			rtPanel = panelOnline.rectTransform;
		}
		else
		{
			panelOnline.gameObject.SetActive(false);
			panelOffline.gameObject.SetActive(true);
			rtPanel = panelOffline.rectTransform;
		}
		rtPanel.anchoredPosition = new   Vector2(0, -190);
		rtPanel.DOAnchorPos(new Vector2(0, -90), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f, false);

		rtPanel.localScale = new Vector3(0, 0, 1);
		rtPanel.DOScaleX(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0, false);
		rtPanel.DOScaleY(1, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0, false);

		txtTitle.DOFade(0, 0);
		if (avatarRing.UsingAvatar)
		{
			Data.audio.sfx_UiHomeAvatarAppear.Play();
			avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0.5f, true);
		}

		// When the pop-in ends plus 0.3 s, Next is revealed, the info text fades in while rising
		// from y 190 to 160, and NewEnterAnim plays the result effects.
		DOVirtual.DelayedCall(Data.ani.homePopin.duration + 0.3f, delegate ()
		{
			enterAnimComplete = true;
			OnShowNextButton();
			txtInfo.DOFade(1, Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "fade");
			txtInfo.rectTransform.DOAnchorPos(new Vector2(0, 160), Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "y");
			NewEnterAnim();
		});

    }

    /// <summary>
    /// Fades the title in while it slides from y -80 to -110. A win clears the darkness, plays a
    /// victory pose, flies the stars out and pulses the glows. A loss dims to 0.8 and plays a lose
    /// pose.
    /// </summary>
    private void NewEnterAnim()
    {
        //Configuração do texto final:

        txtTitle.DOFade(1, Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "fade", 0.25f);
        txtTitle.rectTransform.anchoredPosition = new Vector2(0, -80);
        txtTitle.rectTransform.DOAnchorPos(new Vector2(0, -110), Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "y");

        if (isWinner)
        {
            //Animação do brilho e dos clarões:
            darkness.DOFade(0, Data.ani.gameEnd_Levelup_glow.duration);
            avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, 0.25f, false);
            starsContainer.SetActive(true);
            for (int i = 0; i < stars.Length; i++)
            {
                if (i < stars.Length / 2)
                {
                    // Each star moves along its own angle z to (r·sin z, r·cos z), so 0° points
                    // straight up. eulerAngles reports -119.05° as 240.95°, which has the same
                    // sine and cosine.
                    stars[i].rectTransform.DOLocalMove(new Vector2(
                        320 * Mathf.Sin(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad),
                        320 * Mathf.Cos(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad)),
                Data.ani.gameEnd_Levelup_stars.duration).SetCurve(Data.ani.gameEnd_Levelup_stars, "move", 0.125f);
                    // Twinkles loop forever with a random offset of up to 3, so the stars do not
                    // pulse in step; Exit kills these tweens.
                    starTwinkles[i] = stars[i].rectTransform.DOScale(1.5f, 5).SetCurve(Data.ani.gameEnd_Levelup_stars, "twinkle", UnityEngine.Random.value * 3).SetLoops(-1, LoopType.Restart);
                }
                else
                {
                    stars[i].rectTransform.DOLocalMove(new Vector2(
                        250 * Mathf.Sin(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad),
                        250 * Mathf.Cos(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad)),
                Data.ani.gameEnd_Levelup_stars.duration).SetCurve(Data.ani.gameEnd_Levelup_stars, "move", 0.1f);
                    starTwinkles[i] = stars[i].rectTransform.DOScale(0.9f, 3).SetCurve(Data.ani.gameEnd_Levelup_stars, "twinkle", UnityEngine.Random.value * 3).SetLoops(-1, LoopType.Restart);
                }
            }

            iconRingWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
            iconPanelWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
            iconMedalWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
            iconPanelOfflineWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);

            glow.parent.DOScale(5, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
            brightGlow.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
            brightGlow.rectTransform.DOScale(2f, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
        }
        else
        {
            //Animação do brilho e clarões no caso de derrota:
            darkness.DOFade(0.8f, Data.ani.gameEnd_Levelup_glow.duration);
            avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.lose, 0.25f, false);
        }
    }


    /// <summary>
    /// Plays the rating change after Next. A higher new rank gets level-up copy, stars and bright
    /// glows; any other rank gets level-down copy with the overlays tinted black. The medal and
    /// rank text swap to the new rating part way through the pulse, 10% in for up and 50% for down.
    /// Only then is ratingChangeComplete set, which unblocks Next.
    /// </summary>
    private void RankChangedAnim()
	{
		txtTitle.DOFade(0, 0);
		txtTitle.DOFade(1, Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "fade", 0.1f);
		txtTitle.rectTransform.anchoredPosition = new Vector2(0, -80);
		txtTitle.rectTransform.DOAnchorPos(new Vector2(0, -110), Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "y");

		txtInfo.DOFade(0, 0);
		txtInfo.DOFade(1, Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "fade", Data.ani.gameEnd_Levelup_pulse.duration);
		txtInfo.rectTransform.DOAnchorPos(new Vector2(0, 160), Data.ani.gameEnd_text.duration).SetCurve(Data.ani.gameEnd_text, "y", Data.ani.gameEnd_Levelup_pulse.duration);
		if (newRating.rank > oldRating.rank)
		{
			txtTitle.text = Data.copy.ui_gameEnd_titleLevelUp.copy;
			txtInfo.text = Data.copy.ui_gameEnd_descriptionLevelUp.Vars(newRating.GetCopy());

			darkness.DOFade(0, Data.ani.gameEnd_Levelup_glow.duration);
			avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, 0.25f, false);
			starsContainer.SetActive(true);
			for (int i = 0; i < stars.Length; i++)
			{
				if (i < stars.Length / 2)
				{
					stars[i].rectTransform.DOLocalMove(new Vector2(320 * Mathf.Sin(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad), 320 * Mathf.Cos(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad)),
					Data.ani.gameEnd_Levelup_stars.duration).SetCurve(Data.ani.gameEnd_Levelup_stars, "move", 0.125f);
					starTwinkles[i] = stars[i].rectTransform.DOScale(1.5f, 5).SetCurve(Data.ani.gameEnd_Levelup_stars, "twinkle", UnityEngine.Random.value * 3).SetLoops(-1, LoopType.Restart);
				}
				else
				{
					stars[i].rectTransform.DOLocalMove(new Vector2(250 * Mathf.Sin(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad), 250 * Mathf.Cos(stars[i].rectTransform.localRotation.eulerAngles.z * Mathf.Deg2Rad)),
					Data.ani.gameEnd_Levelup_stars.duration).SetCurve(Data.ani.gameEnd_Levelup_stars, "move", 0.1f);
					starTwinkles[i] = stars[i].rectTransform.DOScale(0.9f, 3).SetCurve(Data.ani.gameEnd_Levelup_stars, "twinkle", UnityEngine.Random.value * 3).SetLoops(-1, LoopType.Restart);
				}
			}
			iconMedal.rectTransform.DOScale(2, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "medal", 0);
			iconRingWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			iconPanelWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			iconMedalWhite.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			glow.parent.DOScale(5, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
			brightGlow.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			brightGlow.rectTransform.DOScale(2f, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
			txtRank.rectTransform.DOScale(2f, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
			rankGlow.DOFade(1.5f, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			DOVirtual.DelayedCall(Data.ani.gameEnd_Levelup_pulse.duration * 0.1f, delegate ()
			{
				iconMedal.sprite = newRating.GetMedal();
				txtRank.text = newRating.GetCopy();
				ratingChangeComplete = true;
			});
		}
		else
		{
			txtTitle.text = Data.copy.ui_gameEnd_titleLevelDown.copy; 
			txtInfo.text = Data.copy.ui_gameEnd_descriptionLevelDown.Vars(newRating.GetCopy());

			darkness.DOFade(0.8f, Data.ani.gameEnd_Levelup_glow.duration);
			avatarRing.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.lose, 0.25f, false);
			iconMedal.rectTransform.DOScale(2, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "medal", 0);
			iconRingWhite.DOColor(Color.black, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			iconPanelWhite.DOColor(Color.black, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			iconMedalWhite.DOColor(Color.black, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			txtRank.rectTransform.DOScale(2f, Data.ani.gameEnd_Levelup_pulse.duration).SetCurve(Data.ani.gameEnd_Levelup_pulse, "pulse", 0.1f);
			rankGlow.DOColor(Color.black, Data.ani.gameEnd_Levelup_glow.duration).SetCurve(Data.ani.gameEnd_Levelup_glow, "glow", 0.1f);
			DOVirtual.DelayedCall(Data.ani.gameEnd_Levelup_pulse.duration * 0.5f, delegate ()
			{
				iconMedal.sprite = newRating.GetMedal();
				txtRank.text = newRating.GetCopy();
				ratingChangeComplete = true;
			});
		}

	}
	#endregion


	#region Button Events *****************************************************

	public override void OnNextButtonPressed()
	{
		base.OnNextButtonPressed();

		// Ignored while a rank animation is still running.
		if (shownRatingChange && !ratingChangeComplete)
			return;

		// The rank animation runs at most once per visit, and only for the signed-in user's own
		// result shown on the rank panel.
		if (!shownRatingChange && onlineOrU13 && playerFocus.userId == RiskUser.UserID && rankChanged)
		{
			shownRatingChange = true;
			ratingChangeComplete = false;
			RankChangedAnim();
		}
		else if (!Settings.ratedGame && RiskUser.IsAdult && isWinner && Settings.wins >= 3 && !Settings.hasAppCrashedEver)
		{
			// The request is marked as shown before it opens, so it appears at most once. It needs
			// an adult user, a win, at least 3 total wins and no recorded crash.
			Settings.ratedGame = true;
			// The copy holds the title and body on separate lines: msg[0] is the title and msg[1]
			// the message, so the text needs at least one newline.
			string[] msg = Data.copy.ui_rateApp_requestsAlert.Vars(RiskUser.DisplayName).Split('\n');

			AndroidRateUsPopUp popup = AndroidRateUsPopUp.Create(msg[0], msg[1], Data.moreGamesLinks.link_Risk.droidLink);
			// Whatever the popup result, the flow continues the same way.
			popup.ActionComplete += (result) =>
			{
				OnNextButtonPressedContinue();
			};
		}
		else
		{
			OnNextButtonPressedContinue();
		}
	}

	/// <summary>
	/// In online games, collects every human opponent. If at least one is not yet a friend, it
	/// hides the result view and opens the friends tray listing all of them, including those
	/// already friends. Otherwise, or offline, the game quits and the UI goes home.
	/// </summary>
	private void OnNextButtonPressedContinue()
	{
		List<Player> playersToAdd = new List<Player>();
		int newFriendsCount = 0;
		if (Config.SetupIsOnline)
		{
			foreach (Player player in GameManager.players)
			{
				if (!player.isAi && player.userId != RiskUser.UserID)
				{
					if (!GameEndFriends.IsFriendAlready(player))
						newFriendsCount++;

					playersToAdd.Add(player);
				}
			}
		}

		if (newFriendsCount > 0 && playersToAdd.Count > 0)
		{
			avatarRing.UnloadAvatar();
			avatarRing.gameObject.SetActive(false);
			panelOnline.gameObject.SetActive(false);
			txtTitle.gameObject.SetActive(false);
			SetNextButtonVisibility(false);

			endFriends.SetupPlayers(playersToAdd.ToArray());
			OpenTray(eTray.endFriends);
		}
		else
		{
			GameManager.Quit();
			UIManager.Goto(eState.home);
		}
	}

	/// <summary>
	/// Back from the friends tray goes straight home. Otherwise it acts like Next, including the
	/// rank and rating steps.
	/// </summary>
	public override void AndroidBackButton()
	{
		if (currentTray == eTray.endFriends)
			UIManager.Goto(eState.home);
		else
			OnNextButtonPressed();
	}
	#endregion

	protected override void Update()
	{
		base.Update();

		// Turns the glow by 0.125° each frame, so its speed depends on the frame rate.
		glow.Rotate(Vector3.forward, -0.5f/4f);
	}


	/// <summary>
	/// Entry point when the match has a winner. Marking the game ended makes SetupInfo show the
	/// device player and keeps the spectate button hidden.
	/// </summary>
	public void SetupWinner(Player playerWinner)
	{
		_gameEnded = true;
        _playerWinner = playerWinner;
        isWinner = playerWinner.isDevice;
		SetupEnd(playerWinner);
	}

	/// <summary>
	/// Entry point when a player drops out mid-match. The device side counts as winner when the
	/// loser is not a device player.
	/// </summary>
	public void SetupLost(Player playerLost)
	{
		isWinner = playerLost.isDevice == false;
		SetupEnd(playerLost);
	}

	void SetupEnd(Player player)
	{
		playerFocus = player;
		onlineGame = Config.SetupIsOnline;
		// Example: an offline single game with a non-adult device player gives true. Pass-and-play
		// always gives false.
		onlineOrU13 = (onlineGame || !GameManager.game.devicePlayer.isAdult) && Config.setupGameType != Config.eGameSetupType.localGroup;

		UIManagerCast.gameEnd.Setup(playerFocus, isWinner);
		EndGame();
		UIManager.Goto(eState.gameEnd);
	}

	/// <summary>
	/// Clears announcements and action arrows, and forces the attack dice, players and tray closed,
	/// so no game overlay stays over the result.
	/// </summary>
	void EndGame()
	{
		UIManager.game.announcement.Reset();
		UIManager.game.action.ClearScreen();
		UIManager.game.action.TriggerArrowsClear(false);

		UIManager.game.attackDices.ForceClose();
		UIManager.game.attackPlayers.ForceClose();
		UIManager.game.attackTray.ForceClose();
	}

	public bool isProcessingEnd
	{
		get
		{
			// True while a focus player is set and this screen is current. Exit does not clear
			// playerFocus, so after leaving, the state check alone makes this false.
			return playerFocus != null && UIManager.current.state == eState.gameEnd;
		}
	}

	void OnClickReplay()
	{
		// Asks to spend the token cost for this setup type; OnConfirmReplay receives the answer.
		ContinueWithTokens(OnConfirmReplay, Data.copy.popup_tokensReplayOk, Settings.GetTokenCost(Config.setupGameType));
		Data.audio.sfx_UiSmallButton.Play();
	}

	void OnConfirmReplay(bool isOk)
	{
		if (isOk)
		{
			GameManager.ClearGame();
			// The new session name is the device id plus a random file name with its dot removed,
			// e.g. "abcdefgh.ijk" becomes "abcdefghijk".
			string _sessionName = Settings.deviceID + "_" + Path.GetRandomFileName().Replace(".", string.Empty);
			// Only local single-player and pass-and-play sessions are recreated; other setup types
			// do nothing here.
			if (Config.setupGameType == Config.eGameSetupType.localSingle)
				GameManager.session.Create(GameManager.eGameType.singlePlayer, _sessionName, OnErrorCreateServerSession, OnSessionCreated, false);
			else if (Config.setupGameType == Config.eGameSetupType.localGroup)
				GameManager.session.Create(GameManager.eGameType.passPlay, _sessionName, OnErrorCreateServerSession, OnSessionCreated, false);
		}
	}

	void OnClickSpectate()
	{
		// Spectating needs at least two players still holding units; with fewer there is nothing
		// to watch and the button is hidden.
		int playersWithUnitsCount = 0;
		foreach (Player player in GameManager.players)
		{
			if (player.totalUnits > 0)
				playersWithUnitsCount++;
		}

		if (playersWithUnitsCount > 1)
		{
			// Marking the focus player as spectator also keeps Exit from leaving the network room.
			// The game view then returns, state is saved, and the room name is stored again as the
			// last online game that Enter cleared.
			playerFocus.isSpectator = true;
			NetworkRisk.SetSpectator();
			UIManager.Goto(eState.game, false);
			GameManager.SaveGameState();

			Settings.lastOnlineGameId = NetworkManager.room.name;
			Data.tracking.t_Spectator
			    .LogEvent(null, null, null,
				    new Dimension[] {
				    Dimension.Set(DimensionIndexes.USERID, DTracking.UserID),
				    Dimension.Set(DimensionIndexes.ISPREMIUM, DTracking.IsPremium),
				    Dimension.Set(DimensionIndexes.GAMEID, DTracking.RoomID),
				    Dimension.Set(DimensionIndexes.ISHOST, DTracking.isHost),
				    Dimension.Set(DimensionIndexes.PLAYERPOSITION, DTracking.PlayerPosition) },
				    new Metric[] {
				    Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
				    Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
				    Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
				    Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed) });
		}
		else
		{
			_spectateButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Resets units and cards of the existing players and restarts with the same seed and player
	/// list, so the replay begins from the same setup. The game starts first, then the session,
	/// then the ready announcement and the switch to the game view.
	/// </summary>
	void OnSessionCreated()
	{
		foreach (Player player in GameManager.players)
		{
			player.Units = 0;
			player.cards = new List<Card>();
		}
		GameManager.Start(GameManager.seed, false, GameManager.players);
		GameManager.session.Start(false);

		UIManager.game.announcement.Open(GameAnnouncement.eType.getReady, GameManager.game.player);
		UIManager.Goto(eState.game, false);
		GameManager.GameStarted();
		UIManager.game.OnUpdateState();
	}

	void OnErrorCreateServerSession(int codeError)
	{
		// Acts only if still on this screen: goes home and shows the error code in a popup.
		if (UIManager.current.state == eState.gameEnd)
		{
			UIManager.Goto(eState.home);
			UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorCreate, codeError);
		}
	}

	/// <summary>
	/// Winners keep the button that SetupInfo hid. A loser in a game that has ended, or an offline
	/// one, has it hidden. An online loser mid-match gets it placed at x -width/2, slid into the
	/// replay button's spot (replay is hidden online) over 0.25 s, and shown.
	/// </summary>
	private void SetSpectateButtonVisibility()
	{
		if (!isWinner)
		{
			//Jogo já terminou
			if (_gameEnded)
			{
				_spectateButton.Hide();
			} 
			else if (onlineGame)
			{
				RectTransform spectateButtonRect = _spectateButton.GetComponent<RectTransform>();
				Vector2 replayButtonRectPosition = _replayButton.GetComponent<RectTransform>().anchoredPosition;

				spectateButtonRect.SetX(-spectateButtonRect.GetWidth() / 2);
				spectateButtonRect.DOAnchorPos(replayButtonRectPosition, 0.25f).SetEase(Ease.OutQuad);

				_spectateButton.Show();				
			}
			else
			{
				_spectateButton.Hide();				
			}
		}
	}
}
