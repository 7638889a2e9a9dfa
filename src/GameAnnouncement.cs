/*
 * Shows one in-game announcement at a time: a defeat, get-ready, next player, capital placement,
 * secret mission, cards received or seized, or units received. Open filters each request and hands
 * it to AddQueue, which drops repeats and keeps only the newest units-received entry. CheckQueue
 * reorders the pending list, removes its head and passes it to ProcessCall. ProcessCall fills the
 * tray and arms a real-time DOTween delayed call to OnClose. OnClose either closes the tray and
 * re-runs CheckQueue after the tray-close animation, or ends the sequence and unpauses the game.
 * Init must run first because every other method uses the child references it caches; the online
 * get-ready countdown runs in the IGetReady coroutine until ReadyForGame reports that the game has
 * started.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

/// <summary>
/// The overrides below (Init, Update, OnOpenTray, OnCloseTray) extend the base module; go and the
/// Get lookups used throughout come from the base.
/// </summary>
public class GameAnnouncement : BaseModule
{
	/// <summary>
	/// Announcement kinds; ProcessCall has a branch for each, and CheckQueue reorders getReady,
	/// defeated and the two seized kinds.
	/// </summary>
	public enum eType
	{
		getReady,
		nextPlayer,
		defeated,
		placeCapital,
		secretMission,
		cardsReceived,
		cardsSeized,
		cardsSeizedLimit,
		unitsReceived
	}

	/// <summary>
	/// Extra seconds added to the delay before each card flies to the pile in SetupCards.
	/// </summary>
	private const float CARDS_PART_DELAY_ADD = 0.2f;
	/// <summary>
	/// Scale each card shrinks to while it flies onto the pile.
	/// </summary>
	private const float CARDS_PART_FINAL_SCALE = 0.35f;

	/// <summary>
	/// Set to -0.125 in Init and zeroed by SetupGetReady; the tween in AnimateInCharacter writes
	/// -0.125 - 0.5·x, so it reaches -0.625 when x reaches 1.
	/// </summary>
	private float _characterRotationSpeed;
	/// <summary>
	/// Set once this device has confirmed the online start, either automatically for the host in
	/// IGetReady or through OnConfirmationClick, so a second confirmation is not sent.
	/// </summary>
	private bool _confirmedInGame;
	/// <summary>
	/// Cleared when IGetReady starts and set by ReadyForGame; if it is still false 10 s after the
	/// countdown ends, the game is abandoned.
	/// </summary>
	private bool _gameStarted;
	/// <summary>
	/// While true, CheckQueue leaves calls waiting in the queue.
	/// </summary>
	private bool _freezeAnnouncements;

	// ====================================================================================================================
	// properties

	public bool freezeAnnouncements
	{
		get { return _freezeAnnouncements; }
		set { _freezeAnnouncements = value; }
	}

	/// <summary>
	/// Counts only waiting calls; the call on screen was already removed by CheckQueue.
	/// </summary>
	public int countQueue
	{
		get { return _listCalls.Count; }
	}

	/// <summary>
	/// Head of the pending queue, meaning the next call to be shown and not the one currently on
	/// screen; null when nothing waits.
	/// </summary>
	public GameAnnouncementCall currentCall
	{
		get
		{
			if (_listCalls.Count > 0)
			{
				return _listCalls[0];
			}

			return null;
		}
	}

	/// <summary>
	/// Any setup type other than the two local ones counts as online.
	/// </summary>
	private bool isOnline
	{
		get
		{
			return Config.setupGameType != Config.eGameSetupType.localSingle &&
				   Config.setupGameType != Config.eGameSetupType.localGroup;
		}
	}

	// ====================================================================================================================
	// unity overrides
	private UnityEngine.UI.Image _background;
	private TextMeshProUGUI _titleLabel;
	private TextMeshProUGUI _descriptionLabel;
	private UnityEngine.UI.Image _glow;
	private Color _glowColor;
	/// <summary>
	/// Only one of the units, character and cards groups is shown per call; each setup method shows
	/// its own and hides the others.
	/// </summary>
	private RectTransform _unitsReceivedContainer;
	private RectTransform _characterContainer;
	private RectTransform _cardsContainer;
	private RectTransform _countdownContainer;
	private RectTransform _confirmationContainer;
	private RectTransform _tokenContainer;
	/// <summary>
	/// The five card images imgCard0 to imgCard4; SetupCards animates at most this many.
	/// </summary>
	private RectTransform[] _cards;
	private TextMeshProUGUI _cardsCountLabel;
	private Ticker _countdownTimerTicker;
	private DepressButton _confirmationButton;
	private TextMeshProUGUI _confirmationButtonLabel;
	/// <summary>
	/// Looping pulse on the confirm button; it is killed before the button is restyled so that two
	/// loops never run together.
	/// </summary>
	private Sequence _confirmationButtonSequence;
	/// <summary>
	/// Null until SetupCharacter or SetupGetReady resolves them; CloseAvatar tweens both and needs
	/// them set.
	/// </summary>
	private RectTransform _characterPanelRing;
	private RectTransform _characterPanelName;
	private AvatarRing _characterAvatar;
	private UnityEngine.UI.Image _characterPanelRingGlow;
	private UnityEngine.UI.Image _characterPanelNameGlow;
	private UnityEngine.UI.Image _characterPanelMedalGlow;
	private RectTransform _tokenStartPosition;
	private RectTransform _tokenPrefab;
	/// <summary>
	/// Token pool for AnimateTokens; element 0 is the hidden prefab itself and the rest are clones
	/// of it.
	/// </summary>
	private List<RectTransform> _tokens;

	/// <summary>
	/// The most recently enqueued call, kept after it leaves the queue; AddQueue compares new calls
	/// against it to drop back-to-back repeats.
	/// </summary>
	private GameAnnouncementCall _lastAnnoucementCall;
	/// <summary>
	/// Pending calls in first-in-first-out order, with the next one at index 0.
	/// </summary>
	private List<GameAnnouncementCall> _listCalls;

	/// <summary>
	/// Pending auto-close; killed before a new one is armed and in Reset, so an old timer cannot
	/// close a later call.
	/// </summary>
	private Tween _lastTweenDelayedCall;

	/// <summary>
	/// Pop-in tweens of the character ring and name panel, killed each time a character is set up
	/// again.
	/// </summary>
	private List<Tweener> _ringTweens;
	/// <summary>
	/// Pulse on the pile count label, killed when another card lands before it finishes.
	/// </summary>
	private Tween _countTween;

	/// <summary>
	/// Caches child objects by name; the names must exist in the prefab, because later code reads
	/// these fields without null checks.
	/// </summary>
	public override void Init ()
	{
		base.Init();

		_freezeAnnouncements = false;

		_characterRotationSpeed = -0.125f;
		_background = Get<Image>("bkg");
		_titleLabel = Get<TextMeshProUGUI>("txtTitle");
		_descriptionLabel = Get<TextMeshProUGUI>("txtDescription");
		_glow = Get<Image>("glow");
		// The starting glow colour is kept so its alpha can be changed and written back as a whole
		// Color value.
		_glowColor = _glow.color;
		_unitsReceivedContainer = go.transform.Find("groupUnitsReceived") as RectTransform;
		_characterContainer = go.transform.Find("groupCharacter") as RectTransform;
		_cardsContainer = go.transform.Find("groupCards") as RectTransform;
		_countdownContainer = go.transform.Find("groupCountdown") as RectTransform;
		_confirmationContainer = go.transform.Find("groupConfirmation") as RectTransform;
		_tokenContainer = go.transform.Find("groupToken") as RectTransform;

		_characterContainer.gameObject.SetActive(false);

		_characterAvatar = Get<AvatarRing>(_characterContainer, "waistRing");
		_characterAvatar.Animation().preventDarken = true;
		_countdownTimerTicker = Get<Ticker>(_countdownContainer, "bkgTimer");
		_countdownTimerTicker.Init();

		_confirmationButton = Get<DepressButton>(_confirmationContainer, "Confirm Button");
		_confirmationButton.onClick.AddListener(OnConfirmationClick);
		_confirmationButtonLabel = Get<TextMeshProUGUI>(_confirmationContainer, "Confirm Button/Text");

		_tokenStartPosition = Get<RectTransform>(_tokenContainer, "tokenStartPos");
		_tokenPrefab = Get<RectTransform>(_tokenContainer, "imgToken");
		// The prefab stays hidden; AnimateTokens uses it as token 0 and activates it only for the
		// flight.
		_tokenPrefab.gameObject.SetActive(false);

		// Card slots are fixed at five, matching the cap in SetupCards.
		_cards = new RectTransform[5];
		for (int i = 0; i < 5; i++)
		{
			_cards[i] = Get<RectTransform>(_cardsContainer.gameObject, "imgCard" + i);
		}

		_listCalls = new List<GameAnnouncementCall>();
	}

	

	/// <summary>
	/// Spins the glow every frame and keeps controller focus on the Next button on tvOS.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// A fixed step each frame, so the spin speed follows the frame rate.
		_glow.rectTransform.Rotate(Vector3.forward, -0.125f);

		// On tvOS, while the tray is open and Next is visible with no popup or tooltip, focus is
		// put back on Next on every frame it has moved away.
		if (Platform.isTvOS && isTrayOpen && UIManager.overlay.BtnNext.gameObject.activeInHierarchy &&
			!UIManager.overlay.popup.isOpen && !UIManager.overlay.tooltip.isOpen && !HoverManager.IsFocused(UIManager.overlay.BtnNext))
		{
			Debug.Log("Fixing focus for Next button in annoucement");
			UIManager.current.hoverManager.SetFocus(UIManager.overlay.BtnNext);
		}
	}

	// ====================================================================================================================
	// public functions
	public void Reset ()
	{
		// Stops any pending auto-close, then clears the queue and the repeat check; the tray state
		// is set to none directly instead of going through CloseTray.
		_lastTweenDelayedCall?.Kill();

		UIManager.game.currentTray = BaseTray.eTray.none;
		_listCalls = new List<GameAnnouncementCall>();
		_lastAnnoucementCall = null;
	}

	/// <summary>
	/// Vibrates only when connected, outside the editor and with turn vibration enabled; the player
	/// argument takes no part in the decision.
	/// </summary>
	public static void VibrateThisPlayer ( Player player )
	{
		if ( NetworkManager.isConnected && !Platform.isEditor && Settings.turnVibration )
		{
			Handheld.Vibrate();
		}
	}

	/// <summary>
	/// Pauses the game and freezes hover focus under the key annoucement_, which OnCloseTray
	/// releases; both keys must match.
	/// </summary>
	public override void OnOpenTray ()
	{
		base.OnOpenTray();

		GameManager.isPaused = true;

		UIManager.game.hoverManager.SetFocus(null);
		UIManager.game.hoverManager.EnableFreeze("annoucement_");
	}

	public override void OnCloseTray ()
	{
		// The hover freeze is lifted before the base close runs, so focus works again while the
		// tray closes.
		UIManager.game.hoverManager.DisableFreeze("annoucement_");
		base.OnCloseTray();

		GameManager.isPaused = false;

		UIManager.game.OnUpdateState();
		// Hides the token overlay that the getReady branch made visible.
		UIManager.overlay.tokens.SetVisible(false);

		// In a tutorial game, once the objective tutorial has been seen, the your-turn tutorial
		// follows whenever the current player is on this device.
		if (GameManager.game.player.isDevice && (Settings.isTutorialGame && Data.tutorial.tutorial_gameObjective.HasBeenSeen))
		{
			UIManager.game.tutorial.Show(Data.tutorial.tutorial_yourTurn, null);
		}
	}

	/// <summary>
	/// Overloads default to zero cards and no units detail.
	/// </summary>
	public void Open(eType type, Player player)
	{
		Open(type, player, 0);
	}

	public void Open(eType type, Player player, int countCards)
	{
		Open(type, player, countCards, null);
	}

	public void Open(eType type, Player player, int countCards, GameAnnouncementUnitsReceived unitsReceived)
	{
		
		// A defeat of a player on this device is applied and broadcast at once, before the popup
		// and tray checks that follow can drop the call.
		if (type == eType.defeated && player.isDevice && UIManager.current.state == BaseScreen.eState.game)
		{
			player.OnDefeated();
			NetworkRisk.ShowAnnoucement(eType.defeated, player);

			// Counts device players that still own countries; in a local group game a count of
			// zero goes straight to the lost screen and no announcement is queued.
			int countPlayers = 0;
			foreach (Player p in GameManager.players)
			{
				if (p.countriesOwn.Length > 0 && p.isDevice)
				{
					countPlayers++;
				}
			}

			if (Config.setupGameType == Config.eGameSetupType.localGroup && countPlayers <= 0)
			{
				UIManager.gameEnd.SetupLost(player);
				return;
			}
		}

		// A call that arrives while a popup is open is dropped, not queued.
		if (UIManager.overlay.popup.isOpen)
		{
			return;
		}

		// ----
		if (UIManager.game.currentTray == BaseTray.eTray.gamePlayers ||
		    UIManager.game.currentTray == BaseTray.eTray.gameSettings ||
		    UIManager.game.currentTray == BaseTray.eTray.gameCards)
		{
			if (type == eType.defeated && UIManagerCast.isConnected)
			{
				UIManagerCast.game.SetupPlayerDefeated(player, 2f);
			}

			return;
		}

		AddQueue(type, player, countCards, unitsReceived);

		CheckQueue();
	}

	public void AddQueue(eType type, Player player, int countCards, GameAnnouncementUnitsReceived unitsReceived)
	{
		// A new units-received call replaces any that are still queued, so only the latest total
		// is shown.
		if (type == eType.unitsReceived)
		{
			List<GameAnnouncementCall> toDelete = new List<GameAnnouncementCall>();
			foreach (GameAnnouncementCall c in _listCalls)
			{
				if (c.type == eType.unitsReceived)
				{
					toDelete.Add(c);
				}
			}

			if (toDelete.Count >= 1)
			{
				foreach (GameAnnouncementCall c in toDelete)
				{
					_listCalls.Remove(c);
				}
				// If a removed entry was the repeat reference, it is cleared so the new units call
				// is not rejected as a repeat of it.
				if (toDelete.Contains(_lastAnnoucementCall)) _lastAnnoucementCall = null;
				toDelete.Clear();
			}
		}

		// A call matching the last enqueued one in type and player is ignored even if that one was
		// already shown; for example, two nextPlayer calls in a row for one player give one
		// announcement until another call or Reset intervenes.
		if ( _lastAnnoucementCall != null && _lastAnnoucementCall.type == type && _lastAnnoucementCall.player == player )
		{
			return;
		}

		_listCalls.Add( new GameAnnouncementCall(type, player, countCards, unitsReceived) );
		_lastAnnoucementCall = _listCalls[ _listCalls.Count - 1 ];
	}

	

	/// <summary>
	/// Returns true when it started a call; it does nothing while outside the game screen, while
	/// the announcement tray is already open, while frozen or while the queue is empty.
	/// </summary>
	public bool CheckQueue ()
	{
		// moves get ready to the front and a defeat ahead of a card seizure
		if (UIManager.current.state == BaseScreen.eState.game &&
			UIManager.game.currentTray != BaseTray.eTray.gameAnnouncement &&
			_listCalls.Count > 0 && !_freezeAnnouncements)
		{
			// Ends holding the index of the last getReady in the list, or 0 when there is none.
			int getReadyIndex = 0;
			for (int i = 0; i < _listCalls.Count; i++)
			{
				if (_listCalls[i].type == eType.getReady)
				{
					getReadyIndex = i;
				}
			}

			if (getReadyIndex != 0)
			{
				var t = _listCalls[getReadyIndex];
				_listCalls.RemoveAt(getReadyIndex);
				_listCalls.Insert(0, t);
			}

			// Only the first two entries are compared: [cardsSeized, defeated, unitsReceived]
			// becomes [defeated, cardsSeized, unitsReceived].
			if (_listCalls.Count >= 2)
			{
				if (_listCalls[0].type == eType.cardsSeizedLimit || _listCalls[0].type == eType.cardsSeized)
				{
					if (_listCalls[1].type == eType.defeated)
					{
						GameAnnouncementCall card = _listCalls[0];
						GameAnnouncementCall defeat = _listCalls[1];

						_listCalls[0] = defeat;
						_listCalls[1] = card;
					}
				}
			}

			// The call is removed before it is processed, so countQueue and currentCall describe
			// only what still waits.
			GameAnnouncementCall call = _listCalls[0];
			_listCalls.RemoveAt(0);
			ProcessCall(call);

			return true;
		}

		return false;
	}

	/// <summary>
	/// Called when the online game actually starts; setting _gameStarted stops IGetReady from
	/// abandoning the game after its final wait.
	/// </summary>
	public void ReadyForGame()
	{
		_gameStarted = true;

		_titleLabel.SetAlpha(0f);
		SetupTitle(Data.copy.ui_game_annoucement_getReadyStarting.copy);

		AnimateTokens();

		// The final true makes the delay run in real time regardless of Time.timeScale, as in
		// every DelayedCall here; CloseAvatar then leads on to OnClose.
		DOVirtual.DelayedCall(3f, (() =>
		{
			_titleLabel.SetAlpha(0f);
			CloseAvatar();
			_confirmationContainer.Hide();
		}), true);
	}

	// ====================================================================================================================
	// private functions

	private void ProcessCall(GameAnnouncementCall call)
	{
		// Leaving the game screen ends processing here; the call has already left the queue, so it
		// is not shown.
		if (UIManager.current.state != BaseScreen.eState.game)
		{
			return;
		}

		// The layout is reset on every call because the getReady alignment moves and scales
		// elements.
		SetupDefaultAlignment();

		if (call.type == eType.unitsReceived && call.player.isDevice)
		{
			VibrateThisPlayer(call.player);
		}

		// close units letter if opened
		if (UIManager.game.units.isOpen)
		{
			UIManager.game.units.Hide();
		}

		if (UIManager.overlay.title.isOpen)
		{
			UIManager.overlay.title.Close();
		}

		UIManager.game.input.StopPanVelocity();

		float timeDuration = 2f;
		bool isAutoCloseAnnoucement = true;

		UIManager.SetUiGameObjectActive(go, true);

		// The tray starts fully transparent, and the countdown, confirmation and token groups
		// start hidden until a branch shows them.
		go.GetComponent<CanvasGroup>().alpha = 0;
		_countdownContainer.Hide();
		_confirmationContainer.Hide();
		_tokenContainer.Hide();

		// A defeat shows the loser with the lose animation for 2.5 s; the sound plays only when
		// the loser is not this device's player.
		if (call.type == eType.defeated)
		{
			call.player.OnDefeated();

			if(call.player != GameManager.game.devicePlayer)
			{
				Data.audio.sfx_GameSomeoneElseIsDefeated.Play();
			}

			if (UIManagerCast.isConnected)
			{
				UIManagerCast.game.SetupPlayerDefeated(call.player, timeDuration);
			}

			SetupCharacter(call.player, DAvatar.AvatarAnimationType.lose);
			timeDuration += 0.5f;

			SetupTitle(Data.copy.ui_game_annoucement_defeatedTitle.copy);
			_descriptionLabel.text = string.Empty;
		}
		else if (call.type == eType.getReady)
		{
			// Get-ready keeps the tray open: auto-close is turned off, and the avatar closes it
			// later, offline from SetupGetReady and online from ReadyForGame.
			SetupGetReadyAlignment();
			UIManager.overlay.tokens.SetVisible(true);

			if (call.player.isDevice)
			{
				SetupTitle(Data.copy.ui_game_annoucement_getReadyActiveTitle.copy);
				_descriptionLabel.text = Data.copy.ui_game_annoucement_getReadyActiveBody.copy;
			}
			else
			{
				SetupTitle(Data.copy.ui_game_annoucement_getReadyActiveTitle.copy);

				if(GameManager.game.devicePlayer != null)
				{
					int playerIndex = System.Array.IndexOf(GameManager.players, GameManager.game.player);
					// Seat of this device's player counted from the current player, wrapping
					// round; with 4 players, the current one at index 2 and this device at index
					// 1, (1 - 2 + 4) % 4 = 3 gives the fourth position text.
					int deviceIndex = (System.Array.IndexOf(GameManager.players, GameManager.game.devicePlayer) - playerIndex + GameManager.players.Length) % GameManager.players.Length;
					string positionText = Data.copy.ui_game_annoucement_getReadyInactivePosition.ToArray()[deviceIndex];
					// The colour text is picked by the device player's colour index.
					string colourText = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.devicePlayer.idxColor];
					_descriptionLabel.text = Data.copy.ui_game_annoucement_getReadyInactiveBody.Vars(new object[] { positionText, GameManager.players.Length, colourText});
				}
				else
				{
					_descriptionLabel.text = string.Empty;
				}
			}

			// The duration stays above zero so the tray still opens below, but no auto-close is
			// armed.
			timeDuration = 1f;
			isAutoCloseAnnoucement = false;

			SetupGetReady(10f);
			Data.audio.sfx_GameGetReady.Play();
		}
		else if (call.type == eType.nextPlayer)
		{
			SetupTitle(Data.copy.ui_game_annoucement_nextPlayerTitle.copy);
			_descriptionLabel.text = Data.copy.ui_game_annoucement_nextPlayerBody.copy;

			SetupCharacter(call.player, DAvatar.AvatarAnimationType.victory);

			Data.audio.sfx_GameNextPlayer.Play();

			// In a local group game, the tray closes only when Next is pressed; CloseAvatar pops
			// the avatar down and calls OnClose, and the early return skips the auto-close.
			if (Config.setupGameType == Config.eGameSetupType.localGroup)
			{
				UIManager.current.SetNextButtonVisibility(true);
				UIManager.game.SetOnNextButtonPressed(CloseAvatar);

				UIManager.game.OpenTray(BaseTray.eTray.gameAnnouncement);
				UIManager.game.action.ClearScreen();

				// Next is enabled and focused a quarter second later, once the tray has started
				// opening.
				DOVirtual.DelayedCall(0.25f, (() =>
				{
					UIManager.overlay.BtnNext.enabled = true;
					UIManager.current.hoverManager.SetFocus(UIManager.overlay.BtnNext);
				}), true);

				return;
			}
		}
		else if (call.type == eType.secretMission)
		{
			// Only the title is set in this branch.
			SetupTitle(Data.copy.ui_game_annoucement_secretMissionTitle.copy);
		}
		else if (call.type == eType.placeCapital)
		{
			SetupTitle(Data.copy.ui_game_annoucement_placeCapitalTitle.copy);
			_descriptionLabel.text = Data.copy.ui_game_annoucement_placeCapitalBody.copy;
		}
		else if (call.type == eType.cardsReceived || call.type == eType.cardsSeized || call.type == eType.cardsSeizedLimit)
		{
			// Card announcements stay up 2.25 s, and the footer card count is refreshed after the
			// same delay so it changes as the tray closes.
			timeDuration = 2.25f;

			if (call.type == eType.cardsSeized)
			{
				Data.audio.sfx_GameAnnouncementCardsSeized.Play();
				SetupTitle(Data.copy.ui_game_annoucement_cardsSeized.copy);
			}
			else if (call.type == eType.cardsSeizedLimit)
			{
				Data.audio.sfx_GameAnnouncementCardsSeizedLimit.Play();
				SetupTitle(Data.copy.ui_game_annoucement_cardsSeizedLimit.copy);
			}
			else
			{
				Data.audio.sfx_GameAnnouncementCardsReceived.Play();
				SetupTitle(Data.copy.ui_game_annoucement_cardsReward.copy);
			}

			_descriptionLabel.text = string.Empty;

			SetupCards(call);
			DOVirtual.DelayedCall(timeDuration, UIManager.game.footer.UpdateCardCount, true);

			if (call.player.isDevice)
			{
				// The achievement receives the size of the hand after the change.
				Data.achievements.a_holdTerritoryCards9.SetAchievementValue(call.player.cards.Count);

				// The first time cards arrive in a tutorial game, the tutorial appears after the
				// animation and its close callback runs OnClose; the early return skips the
				// auto-close.
				if (Settings.isTutorialGame && !Data.tutorial.tutorial_territoryCardReceived.HasBeenSeen)
				{
					UIManager.game.OpenTray(BaseTray.eTray.gameAnnouncement);
					DOVirtual.DelayedCall(timeDuration, (() => 
					{
						UIManager.game.tutorial.Show(Data.tutorial.tutorial_territoryCardReceived, () => 
						{
							OnClose();
						});
					}), true);
					return;
				}
			}
		}
		else if (call.type == eType.unitsReceived)
		{
			Data.audio.sfx_GameAnnouncementUnitsReceived.Play();

			// The cast screen receives 3 s (2 + 1), and the local duration is raised to match.
			SetupUnitsReceived(call, timeDuration + 1f);
			timeDuration++;
		}

		// Each branch above leaves timeDuration positive (1, 2, 2.25, 2.5 or 3 s), so they all
		// open the tray.
		if (timeDuration > 0)
		{
			// open the game tray so it hides the action tray if opened
			UIManager.game.OpenTray(BaseTray.eTray.gameAnnouncement);
			UIManager.game.action.ClearScreen();

			// Killing the previous timer keeps one call's close from ending the next call early.
			if (_lastTweenDelayedCall != null)
			{
				_lastTweenDelayedCall.Kill();
			}

			if (isAutoCloseAnnoucement)
			{
				_lastTweenDelayedCall = DOVirtual.DelayedCall(timeDuration, OnClose, true);
			}
		}
		else
		{
			OnClose();
		}
	}

	/// <summary>
	/// Ends the call on screen; the tray is closed before the next CheckQueue because CheckQueue
	/// starts nothing while the announcement tray is open.
	/// </summary>
	void OnClose ()
	{
		if (UIManager.current.state == BaseScreen.eState.game)
		{
			UIManager.game.SetNextButtonVisibility(false);
		}
		
		if (_listCalls.Count > 0)
		{
			// The next call waits for the tray-close animation to finish.
			DOVirtual.DelayedCall(Data.ani.trayClose.duration, OnCheckQueue, true);
			UIManager.game.OpenTray(BaseTray.eTray.none);
		}
		else
		{
			// With the queue empty, the game resumes and then either opens the postponed units
			// panel or checks for a forced card trade.
			GameManager.isPaused = false;
			UIManager.game.footer.ShowFooter();
			CloseTray();

			if (UIManager.game.units.isPostponendAfterAnnoucement)
			{
				UIManager.game.units.Open();
			}
			else
			{
				GameManager.game.cards.CheckForceTradeCards();
			}
		}
	}

	private void OnCheckQueue ()
	{
		CheckQueue();
	}

	/// <summary>
	/// Pops the avatar down, shrinks the ring and name panel, then calls OnClose; the wait uses the
	/// pop-in duration while the tweens use the pop-out curve.
	/// </summary>
	private void CloseAvatar()
	{
		_characterAvatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0f);

		_characterPanelRing.DOAnchorPos(new Vector2(0, -150), Data.ani.homePopout.duration, false).SetCurve(Data.ani.homePopout, "y", 0.2f);
		_characterPanelRing.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0.1f);
		_characterPanelRing.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0.1f);

		// The name panel drops to y -385 online or -350 offline as it shrinks.
		_characterPanelName.DOAnchorPos(new Vector2(0, isOnline ? -385 : -350), Data.ani.homePopout.duration, false).SetCurve(Data.ani.homePopout, "y", 0.1f);
		_characterPanelName.DOScaleX(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleX", 0f);
		_characterPanelName.DOScaleY(0, Data.ani.homePopout.duration).SetCurve(Data.ani.homePopout, "scaleY", 0f);

		DOVirtual.DelayedCall(Data.ani.homePopin.duration, (() =>
		{
			OnClose();
		}), true);
	}

	// ---------------------------------------------------------------------------------------------
	// title
	private void SetupTitle(string title)
	{
		_titleLabel.text = title;
		Vector3 endValue = _titleLabel.rectTransform.localPosition;
		_titleLabel.rectTransform.localPosition = endValue + new Vector3(0, 80, 0);

		_titleLabel.rectTransform.DOLocalMove(endValue, 0.5f, false).SetDelay(0.3f);
		_titleLabel.DOFade(0f, 0f).OnComplete(() =>
		{
			_titleLabel.DOFade(1f, 0.5f).SetDelay(0.3f);
		});
	}

	// ---------------------------------------------------------------------------------------------
	// character

	private void KillRingTweens()
	{
		if (_ringTweens == null)
		{
			_ringTweens = new List<Tweener>();
			return;
		}

		for (int i = 0; i < _ringTweens.Count; i++)
		{
			if (_ringTweens[i] != null)
			{
				_ringTweens[i].Kill();
			}
		}
	}

	/// <summary>
	/// Shows the character group for a player and plays the pop-in; the name and rank panel used
	/// depends on whether the game is online.
	/// </summary>
	private void SetupCharacter(Player player, DAvatar.AvatarAnimationType animation)
	{
		_unitsReceivedContainer.Hide();
		_cardsContainer.Hide();

		_characterContainer.Show();

		// Find waistRing components
		TextMeshProUGUI txtName = Get<TextMeshProUGUI>(go, "groupCharacter/imgPanel/txtName");
		UnityEngine.UI.Image imgPanel = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanel");
		UnityEngine.UI.Image waistRingPanel = Get<UnityEngine.UI.Image>(go, "groupCharacter/waistRing/aiPanel");
		UnityEngine.UI.Image imgPanelOnline = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanelOnline");
		TextMeshProUGUI txtName2 = Get<TextMeshProUGUI>(go, "groupCharacter/imgPanelOnline/txtRank");
		TextMeshProUGUI txtRank = Get<TextMeshProUGUI>(go, "groupCharacter/imgPanelOnline/txtRankNum");
		UnityEngine.UI.Image imgMedal = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanelOnline/imgMedal");

		// Setup the name
		txtName.text = player.name;
		txtName.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));

		// Setup the Panels
		Config.SetSpriteColor(imgPanel, player.idxColor);
		// The online panel with rank and medal is used only when the player is the signed-in user
		// in an online game.
		if (player.userId == RiskUser.UserID && isOnline)
		{
			// Toggle Online Panel:
			imgPanelOnline.gameObject.SetActive(true);
			imgPanel.gameObject.SetActive(false);
			
			// Setup Names
			Config.SetSpriteColor(imgPanelOnline, player.idxColor);

			// The rating comes from the signed-in user's rank and adult flag.
			var rating = DPlayerRating.GetRatingFromRank(RiskUser.Rank, RiskUser.IsAdult);
			txtName2.text = player.name;
			txtName2.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(player.idxColor));
			txtRank.text = rating.GetCopy();

			// Medals
			imgMedal.sprite = rating.GetMedal(true);
			imgMedal.rectTransform.localScale = Vector3.one * 1f;
		}
		else
		{
			// Toggle default Panel:
			imgPanelOnline.gameObject.SetActive(false);
			imgPanel.gameObject.SetActive(true);
		}

		// Setup the tweens
		if (_characterPanelRing == null)
		{
			_characterPanelRing = _characterAvatar.GetComponent<RectTransform>();
			if (isOnline)
			{
				_characterPanelName = go.transform.Find("groupCharacter/imgPanelOnline") as RectTransform;
			}
			else
			{
				_characterPanelName = go.transform.Find("groupCharacter/imgPanel") as RectTransform;
			}
		}

		// ring
		KillRingTweens();

		// The ring rises from y -60 to 40 while scaling from 0 to 1.
		_characterPanelRing.anchoredPosition = new Vector2(0, -60);
		_ringTweens.Add(_characterPanelRing.DOAnchorPos(new Vector2(0, 40), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.2f));

		_characterPanelRing.localScale = new Vector3(0, 0, 1);
		_ringTweens.Add(_characterPanelRing.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0.1f));
		_ringTweens.Add(_characterPanelRing.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0.1f));

		// name
		_characterPanelName.anchoredPosition = new Vector2(0, isOnline ? -375f : -260f);
		_ringTweens.Add(_characterPanelName.DOAnchorPos(new Vector2(0, isOnline ? -275 : -160), Data.ani.homePopin.duration, true).SetCurve(Data.ani.homePopin, "y", 0.1f));

		_characterPanelName.localScale = new Vector3(0, 0, 1);
		_ringTweens.Add(_characterPanelName.DOScaleX(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleX", 0f));
		_ringTweens.Add(_characterPanelName.DOScaleY(1f, Data.ani.homePopin.duration).SetCurve(Data.ani.homePopin, "scaleY", 0f));

		// ai panel
		waistRingPanel.gameObject.SetActive(player.isAi);
		if (player.isAi)
		{
			Config.SetSpriteColor(waistRingPanel, player.idxColor);
		}

		// avatar
		if (player.avatarIdx > -1)
		{
			_characterAvatar.SetAvatar(player);
			_characterAvatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popup, 0f);

			if (animation != DAvatar.AvatarAnimationType.idle)
			{
				DOVirtual.DelayedCall(1.25f, (() =>
				{
					_characterAvatar.Animation().PlayRandomAnimation(animation, 0f);
				}), true);
			}
		}
		else
		{
			Assets.GetAvatarTexture(player.avatarUrl, (tex) =>
			{
				_characterAvatar.SetAvatarImage(tex);
			});
		}

		_characterAvatar.SetColor(player.idxColor);
	}

	// ---------------------------------------------------------------------------------------------
	// units received

	private void SetupUnitsReceived(GameAnnouncementCall call, float timeDuration)
	{
		_unitsReceivedContainer.Show();
		_characterContainer.Hide();
		_cardsContainer.Hide();

		_titleLabel.text = string.Empty;
		_descriptionLabel.text = string.Empty;

		// Find units received components
		
		GameObject goAnnoucement = _unitsReceivedContainer.gameObject;
		TextMeshProUGUI txtUnits = Get<TextMeshProUGUI>(goAnnoucement, "txtUnits");
		TextMeshProUGUI txtTitle = Get<TextMeshProUGUI>(goAnnoucement, "txtTitle");
		TextMeshProUGUI txtDetails = Get<TextMeshProUGUI>(goAnnoucement, "txtDetails");
		UnityEngine.UI.Image imgHeader = Get<UnityEngine.UI.Image>(goAnnoucement, "imgHeader");
		UnityEngine.UI.Image imgRing = Get<UnityEngine.UI.Image>(goAnnoucement, "imgRing");

		// Total = territory bonus + every continent bonus; 3 with continent bonuses {2, 5} gives
		// 10.
		int countUnits = call.unitsReceived.countriesBonus;
		foreach (int i in call.unitsReceived.continentBonuses)
		{
			countUnits += i;
		}
		txtUnits.text = countUnits.ToString();

		// The title's TranslationComponent is destroyed before the player-specific title is
		// written.
		TranslationComponent trans = txtTitle.GetComponent<TranslationComponent>();
		if (trans != null)
		{
			Object.Destroy(trans);
		}
		txtTitle.text = Data.copy.ui_game_unitsReceived_title.Vars(new object[] { call.player.name});

		txtTitle.SetFontOutline(0.5f, UiColors.GetFontOutlineColor(call.player.idxColor));
		
		Config.SetSpriteColor(imgHeader, call.player.idxColor);
		Config.SetSpriteColor(imgRing, call.player.idxColor);

		txtDetails.text = string.Empty;
		// The territory line appears only when that bonus is above zero; each continent line is
		// prefixed with a newline, and continentNames must be at least as long as
		// continentBonuses.
		if (call.unitsReceived.countriesBonus > 0)
		{
			txtDetails.text += Data.copy.ui_game_unitsReceived_bonusTerritories.Vars(new object[] { call.unitsReceived.countriesBonus, call.unitsReceived.countriesCount});
		}
		for (int i = 0; i < call.unitsReceived.continentBonuses.Length; i++)
		{
			txtDetails.text += "\n" + Data.copy.ui_game_unitsReceived_bonusContinent.Vars(new object[] { call.unitsReceived.continentBonuses[i], call.unitsReceived.continentNames[i] });
		}
		// The canvas is updated first so the details' size reflects the new text; height = text
		// height + its depth below the anchor + 287, so height 100 at y -200 gives 587.
		Canvas.ForceUpdateCanvases();
		_unitsReceivedContainer.sizeDelta = new Vector2(_unitsReceivedContainer.sizeDelta.x, txtDetails.rectTransform.sizeDelta.y + -txtDetails.rectTransform.anchoredPosition.y + 287f);

		if (UIManagerCast.isConnected)
		{
			UIManagerCast.game.SetupUnitsReceived(timeDuration, txtUnits.text, txtTitle.text, txtDetails.text, call.player.idxColor);
		}
	}

	// ---------------------------------------------------------------------------------------------
	// get ready

	private float SetupGetReady(float countSeconds)
	{
		if (UIManagerCast.isConnected)
		{
			UIManagerCast.game.ShowGetReadySequence();
		}

		_confirmedInGame = false;
		_countdownContainer.Hide();

		_tokenContainer.SetVisible(Settings.tokensState != TokensState.Hide);

		if (_characterPanelRing == null)
		{
			_characterPanelRing = _characterAvatar.GetComponent<RectTransform>();
		}

		if (_characterPanelRingGlow == null)
		{
			_characterPanelRingGlow = Get<UnityEngine.UI.Image>(go, "groupCharacter/waistRing/ring/ringWhite");
		}

		// Online shrinks the character group to 0.9 and uses the rank panel and its white overlay
		// for the flash.
		if (isOnline)
		{
			_characterContainer.SetScale(new Vector2(0.9f, 0.9f));
			_characterPanelName = Get<RectTransform>(go, "groupCharacter/imgPanelOnline");
			_characterPanelNameGlow = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanelOnline/imgPanelOnlineWhite");
		}
		else
		{
			_characterContainer.SetScale(Vector2.one);
			_characterPanelName = Get<RectTransform>(go, "groupCharacter/imgPanel");
			_characterPanelNameGlow = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanel/imgPanelWhite");
		}
		_characterPanelMedalGlow = Get<UnityEngine.UI.Image>(go, "groupCharacter/imgPanelOnline/imgMedalWhite");

		// The glow is hidden and its rotation stopped here; AnimateInCharacter brings both back.
		_characterRotationSpeed = 0;
		_glowColor.a = 0;
		_glow.color = _glowColor;

		SetupCharacter(GameManager.game.devicePlayer, DAvatar.AvatarAnimationType.idle);
		AnimateInCharacter();

		if (!isOnline)
		{
			// Offline there is no ReadyForGame, so the game's tokens are spent here.
			AnimateTokens();
			DOVirtual.DelayedCall(4f, (() =>
			{
				_characterAvatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.popdown, 0f, true);
				CloseAvatar();
			}), true);

			return 5;
		}

		// Online, the description is hidden and the countdown coroutine takes over.
		_descriptionLabel.gameObject.SetActive(false);
		Main.CoroutineStart(IGetReady(countSeconds));

		return countSeconds + 10;
	}

	private void SetupDefaultAlignment ()
	{
		_background.SetAlpha(0.56f);
		_titleLabel.SetY(-136f);
		_characterContainer.SetScale(Vector2.one);
		_characterContainer.SetY(18f);
		_countdownContainer.SetY(120f);
	}

	/// <summary>
	/// Offline keeps the default layout; only online games use this tighter one.
	/// </summary>
	private void SetupGetReadyAlignment ()
	{
		if (isOnline)
		{
			_background.SetAlpha(1f);
			_titleLabel.SetY(-120f);
			_characterContainer.SetScale(new Vector2(0.9f, 0.9f));
			_characterContainer.SetY(38f);
			_countdownContainer.SetY(90f);
		}
	}

	/// <summary>
	/// Animates one token per token in the game's cost, growing the pool as needed; pooled tokens
	/// beyond the cost stay hidden, and a cost of zero animates none.
	/// </summary>
	private void AnimateTokens()
	{
		if (_tokens == null)
		{
			_tokens = new List<RectTransform>();
		}

		int countTokens = Settings.GetTokenCost(Config.setupGameType);

		for (int i = 0; i < countTokens; i++)
		{
			if (_tokens.Count <= i)
			{
				if (i == 0)
				{
					_tokens.Add(_tokenPrefab);
				}
				else
				{
					// Clones sit under the prefab's parent with a reset local transform, so
					// AnimToken places them exactly like the prefab.
					var newToken = GameObject.Instantiate(_tokenPrefab);
					newToken.SetParent(_tokenPrefab.parent);
					newToken.localPosition = Vector3.zero;
					newToken.localRotation = Quaternion.identity;
					newToken.localScale = Vector3.one;
					_tokens.Add(newToken);
				}
			}

			AnimToken(_tokens[i], i);
		}
	}

	/// <summary>
	/// Flies a token from the start marker to local (0, 0); token spending is confirmed as each X
	/// move starts.
	/// </summary>
	private void AnimToken(RectTransform token, int i)
	{
		token.gameObject.SetActive(true);
		token.localPosition = _tokenStartPosition.localPosition;

		// The third SetCurve argument is 2 - duration + 0.1·i, so it grows by 0.1 with each later
		// token.
		token.DOLocalMoveY(0f, Data.ani.preGameToken.duration, true).SetCurve(Data.ani.preGameToken, "y", 2 - Data.ani.preGameToken.duration + i * 0.1f);

		token.DOLocalMoveX(0f, Data.ani.preGameToken.duration, true).SetCurve(Data.ani.preGameToken, "x", 2 - Data.ani.preGameToken.duration + i * 0.1f).OnStart(() =>
			{
				UIManager.overlay.tokens.ConfirmSpendTokens();
			}).OnComplete(() =>
		{
			token.gameObject.SetActive(false);

			// Only the first token's landing re-triggers the character flash.
			if (i == 0)
			{
				AnimateInCharacter();
			}
		});
	}

	/// <summary>
	/// Flashes the avatar, ring, name and medal glows, then restores the background glow and its
	/// rotation; the glow fields must already be set by SetupGetReady.
	/// </summary>
	private void AnimateInCharacter()
	{
		Data.audio.sfx_UiTokenIntoAvatar.Play();

		_characterAvatar.Animation().PlayRandomAnimation(DAvatar.AvatarAnimationType.victory, 0.025f);

		_characterAvatar.Animation().OverExposeAvatar(1f, Data.ani.preGameFlash, "f", 0f);

		_characterPanelRingGlow.gameObject.SetActive(true);
		// Each glow is shown only for its flash and hidden again when the fade ends.
		_characterPanelRingGlow.DOFade(1f, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0f).OnComplete(() => { _characterPanelRingGlow.gameObject.SetActive(false); });

		_characterPanelNameGlow.gameObject.SetActive(true);
		_characterPanelNameGlow.DOFade(1f, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0f).OnComplete(() => { _characterPanelNameGlow.gameObject.SetActive(false); });

		_characterPanelMedalGlow.gameObject.SetActive(true);
		_characterPanelMedalGlow.DOFade(1f, Data.ani.preGameFlash.duration).SetCurve(Data.ani.preGameFlash, "f", 0f).OnComplete(() => { _characterPanelMedalGlow.gameObject.SetActive(false); });

		// Both tweens run over half the background pop-in duration; the rotation setter maps x
		// from 0 to 1 onto -0.125 to -0.625.
		DOTween.To(() => { return _characterRotationSpeed; }, (x) => { _characterRotationSpeed = -0.125f - 0.5f * x; }, 1f, Data.ani.backgroundPopin.duration * 0.5f).SetCurve(Data.ani.backgroundPopin, "rotation");
		DOTween.To(() => { return _glowColor.a; }, (x) => { _glowColor.a = x; _glow.color = _glowColor; }, 1f, Data.ani.backgroundPopin.duration * 0.5f).SetCurve(Data.ani.backgroundPopin, "alpha");
	}

	/// <summary>
	/// Online start timeline in real seconds: 2 s before the countdown shows, one second per count
	/// (10 s for 10), then the validating title and a 10 s wait before checking _gameStarted.
	/// </summary>
	private IEnumerator IGetReady (float countSeconds)
	{
		// Host status is read once, at the start.
		bool isHost = NetworkManager.isHost;
		_gameStarted = false;

		_countdownTimerTicker.SetText(countSeconds.ToString());
		yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(2f));

		_countdownContainer.Show();
		_confirmationContainer.Show();

		if (_confirmationButtonSequence != null)
		{
			_confirmationButtonSequence.Kill();
			_confirmationButtonSequence = null;
		}
		_confirmationButton.Show();

		// The host confirms automatically, gets the inactive button, and marks its own player as
		// having answered; other players get the active button.
		if (isHost)
		{
			_confirmedInGame = true;
			SetGetReadyConfirmButton(false);

			foreach (Player player in GameManager.players)
			{
				// Stops at the first player whose device id matches this device.
				if (player.deviceId == Settings.deviceID)
				{
					player.respondedOkStart = true;
					break;
				}
			}
		}
		else
		{
			SetGetReadyConfirmButton(true);
		}

		// The fraction is dropped, so 10.0 counts 10 down to 1.
		int countdown = (int)countSeconds;
		while (countdown > 0)
		{
			_countdownTimerTicker.SetText(countdown.ToString(), false);
			yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1f));
			countdown--;
		}

		if (_confirmationButtonSequence != null)
		{
			_confirmationButtonSequence.Kill();
			_confirmationButtonSequence = null;
		}

		_confirmationButton.transform.localScale = Vector3.one;

		_titleLabel.SetAlpha(0f);
		SetupTitle(Data.copy.ui_game_annoucement_getReadyValidating.copy);

		_confirmationButton.Hide();
		_countdownContainer.Hide();

		// The confirmation phase ends once the count reaches zero, whether or not this device
		// confirmed.
		NetworkRisk.EndConfirmationPhase();

		yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(10f));

		// If ReadyForGame never arrived and the game screen is still up, the game state is
		// cleared, a host-left popup is shown, the session is left and the multiplayer list is
		// opened.
		if (!_gameStarted && UIManager.current.state == BaseScreen.eState.game)
		{
			GameManager.ClearGameState();
			Settings.gameInProgress = false;
			UIManager.overlay.popup.Close();
			UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, Data.copy.popup_gameHostLeftBeforeStart);
			NetworkManager.Leave(forceLeave: true);
			UIManager.Goto(BaseScreen.eState.multiplayerGames);
		}
	}

	/// <summary>
	/// Switches the confirm button between the active style with a looping pulse and the disabled
	/// grey style.
	/// </summary>
	private void SetGetReadyConfirmButton(bool isActive)
	{
		var image = _confirmationButton.GetComponent<UnityEngine.UI.Image>();

		if (_confirmationButtonSequence != null)
		{
			_confirmationButtonSequence.Kill();
			_confirmationButtonSequence = null;
		}

		if (isActive)
		{
			_confirmationButton.enabled = true;
			_confirmationButton.transform.localScale = Vector3.one;

			UIManager.current.hoverManager.SetFocus(_confirmationButton);

			_confirmationButtonLabel.text = Data.copy.ui_game_annoucement_getReadyConfirmButtonActive.copy;
			_confirmationButtonLabel.outlineColor = new Color32(70, 101, 19, 255);

			if (image != null)
			{
				Config.SetSpriteColor(image, 1);
			}

			// One loop lasts 2.5 s: a 1 s pause, up to 1.1 in 0.25 s, back to 1 in 0.25 s, another
			// 1 s pause; -1 repeats it until it is killed.
			_confirmationButtonSequence = DOTween.Sequence();
			_confirmationButtonSequence.AppendInterval(1f);
			_confirmationButtonSequence.Append(_confirmationButton.transform.DOScale(1.1f, 0.25f).SetEase(Ease.OutQuad));
			_confirmationButtonSequence.Append(_confirmationButton.transform.DOScale(1f, 0.25f).SetEase(Ease.InQuad));
			_confirmationButtonSequence.AppendInterval(1f);
			_confirmationButtonSequence.SetLoops(-1);
			_confirmationButtonSequence.Play();
		}
		else
		{
			_confirmationButton.enabled = false;
			_confirmationButton.hover.SetFocus(false);
			_confirmationButtonLabel.text = Data.copy.ui_game_annoucement_getReadyConfirmButtonInactive.copy;
			_confirmationButtonLabel.outlineColor = new Color32(126, 118, 110, 255);

			if (image != null)
			{
				image.SetColor(new Color32(203, 191, 177, 255));
			}

			// Any remaining button tweens are killed and the scale eases back to 1 in 0.075 s.
			_confirmationButton.DOKill();
			_confirmationButton.transform.DOScale(1f, 0.075f).SetEase(Ease.InQuad);
		}
	}

	// ---------------------------------------------------------------------------------------------
	// cards

	private void SetupCards(GameAnnouncementCall call)
	{
		_unitsReceivedContainer.Hide();
		_characterContainer.Hide();
		_cardsContainer.Show();

		TextMeshProUGUI txtCount = Get<TextMeshProUGUI>(_cardsContainer.gameObject, "imgCard0/txtCount");
		txtCount.gameObject.SetActive(true);
		txtCount.color = Color.white;
		// The badge on the first card shows the full count, even when fewer cards are animated.
		txtCount.text = call.countCards.ToString();

		_cardsCountLabel = Get<TextMeshProUGUI>(_cardsContainer.gameObject, "imgCards/txtCount");

		RectTransform centralCard = Get<RectTransform>(_cardsContainer.gameObject, "imgCards");

		_cardsCountLabel.transform.parent.localScale = Vector3.one;
		int countCards = Mathf.Min(call.countCards, 5);

		// With no player, the pile label keeps its previous text.
		if (call.player != null)
		{
			_cardsCountLabel.text = (call.player.cards.Count - call.countCards).ToString();
		}

		for (int i = 0; i < _cards.Length; i++)
		{
			RectTransform card = _cards[i];

			if (i < countCards)
			{
				UIManager.SetUiGameObjectActive(card.gameObject, true);

				card.localPosition = new Vector2(0, -500);
				card.localScale = new Vector3(1, 0, 1);
				card.GetComponent<UnityEngine.UI.Image>().color = Color.white;

				// Card i lands 20·i units lower with a -3·i degree tilt, and its pop-in is delayed
				// by i pop-in delays.
				card.DOLocalMove(Vector3.zero - i * new Vector3(0, 20, 0), Data.ani.cardPopIn.duration, false).SetCurve(Data.ani.cardPopIn, "y").SetDelay(Data.ani.cardPopIn.delay * i);
				card.DOScaleY(1f, Data.ani.cardPopIn.duration).SetCurve(Data.ani.cardPopIn, "scale").SetDelay(Data.ani.cardPopIn.delay * i);

				card.DOLocalRotate(new Vector3(0, 0, -3 * i), Data.ani.cardPopIn.duration, RotateMode.FastBeyond360).SetCurve(Data.ani.cardPopIn, "rot");

				// The fly-out wait falls as i rises, so the top card leaves first; with 3 cards,
				// card 0 waits 3 pop-out delays and card 2 waits 1.
				float delay = Data.ani.cardPopIn.duration + Data.ani.cardPopOut.delay * (countCards - i) + Data.ani.cardPopIn.delay * (countCards) + CARDS_PART_DELAY_ADD;
				// The target is the pile's local position.
				Vector3 endRotation = centralCard.localPosition;

				card.DOScale(Vector3.one * CARDS_PART_FINAL_SCALE, Data.ani.cardPopOut.duration).SetCurve(Data.ani.cardPopOut, "scale").SetDelay(delay);

				// The move sound plays 0.15 s before each card lands.
				DOVirtual.DelayedCall(delay + Data.ani.cardPopOut.duration - 0.15f, () =>
				{
					Data.audio.sfx_GameMoveCard.Play();
				}, true);

				card.DOLocalMove(endRotation, Data.ani.cardPopOut.duration, false).SetCurve(Data.ani.cardPopOut, "translate").SetDelay(delay).OnComplete(() =>
				{
					// Each landing adds one to the pile label and hides the badge.
					IncrementCardCount();
					txtCount.gameObject.SetActive(false);
				});
			}
			else
			{
				UIManager.SetUiGameObjectActive(card.gameObject, false);
			}
		}

		if (UIManagerCast.isConnected)
		{
			string titleText;

			if (call.type == eType.cardsSeized)
			{
				titleText = Data.copy.ui_game_annoucement_cardsSeized.copy;
			}
			else if (call.type == eType.cardsSeizedLimit)
			{
				titleText = Data.copy.ui_game_annoucement_cardsSeizedLimit.copy;
			}
			else
			{
				titleText = Data.copy.ui_game_annoucement_cardsReward.copy;
			}

			UIManagerCast.game.SetupCardsReceived(call, titleText);
		}
	}

	/// <summary>
	/// Parses the pile label, which SetupCards set to an integer, adds one and pulses it from 1.5
	/// back to 1 over 0.15 s.
	/// </summary>
	private void IncrementCardCount ()
	{
		int currentCount = int.Parse(_cardsCountLabel.text);
		_cardsCountLabel.text = (currentCount + 1).ToString();

		if (_countTween != null && _countTween.IsActive())
		{
			_countTween.Kill();
		}

		_cardsCountLabel.rectTransform.localScale = Vector3.one * 1.5f;
		_countTween = _cardsCountLabel.rectTransform.DOScale(Vector3.one, 0.15f);
	}

	// ====================================================================================================================
	private void OnConfirmationClick ()
	{
		if (!_confirmedInGame && Config.SetupIsOnline)
		{
			_confirmedInGame = true;
			SetGetReadyConfirmButton(false);
			NetworkRisk.ConfirmInGamePlayer();
		}
	}
}
