/*
 * Runs the in-game screen. Init creates the sub-modules, registers their trays and wires the
 * bottom button group, turn-time bar, emoji popup and player-alert badge. Enter resets per-game
 * state, starts the session locally or over the network and opens the status tray; Exit closes
 * trays and releases avatars and assets. Each frame, Update sizes the time bar, lets the host
 * broadcast the clock, save online state and automate inactive players, and moves the turn on when
 * time runs out. OnUpdateState is the shared refresh that fans out to every module, draws attack
 * arrows and may open the attack tray; the rest covers help tooltips, animations, back navigation,
 * app pause and the reconnect popup loop.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Screen object for Ui.eState.game; the public module fields are filled by Init and used by other
/// code through UiManager.game.
/// </summary>
public class Ui_game : Ui {

  // +================================================================================================+
  // |                                       GENERAL                                                  |
  // +================================================================================================+

  public UiModule_control       control;
  public UiModule_units         units;
  public UiModule_map           map;
  public UiModule_cards         cards;
  public UiModule_action        action;
  public UiModule_players       players;
  public UiModule_settings      settings;
  public UiModule_status        status;
  public UiModule_camera        camera;
  public UiModule_announcement  announcement;
  public UiModule_attackTray    attackTray;
  public UiModule_attackPlayers attackPlayers;
  public UiModule_attackDice    attackDice;
  public UiModule_tutorial      tutorial;
  public UiModule_pause         pause;

  /// <summary>
  /// Parent of the bottom button group; ShowButtons and HideButtons tween its anchoredPosition
  /// between the origin and 180 units below it.
  /// </summary>
  private RectTransform rtGroupButtons;

  [HideInInspector] public HoverButton btnCards;
  [HideInInspector] public HoverButton btnMore;
  [HideInInspector] public HoverButton btnPlayers;
  [HideInInspector] public HoverButton btnContinents;

  /// <summary>
  /// Holds the one slide tween of the button group; Show and Hide kill it first, so two slides
  /// never fight over the same position.
  /// </summary>
  private Tweener hideButtonsTween;

  /// <summary>
  /// Time.time of the host's last clock broadcast; Update sends another once more than 5 seconds
  /// have passed, and Exit resets it to 0.
  /// </summary>
  private float timeLastSynced;
  /// <summary>
  /// Time.time of the last local save of an online game; Enter sets it to now, so the first save
  /// lands about 5 seconds into the screen.
  /// </summary>
  private float timeLastStoredGameTimeActive;

  /// <summary>
  /// Registers this screen under Ui.eState.game and passes the two flags to the base Ui
  /// constructor.
  /// </summary>
  public Ui_game() : base(Ui.eState.game, false, true) {
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     INIT                                                       |
  // +------------------------------------------------------------------------------------------------+
  public override void Init() {
    // Base initialisation runs before any module is created or any child is looked up.
    base.Init();

    // Modules
    control           = CreateModule<UiModule_control>       (        "");
    // Each module is bound to its named child object; control and camera pass an empty name
    // instead.
    units             = CreateModule<UiModule_units>         ("moduleUnits");
    map               = CreateModule<UiModule_map>           ("moduleMap");
    cards             = CreateModule<UiModule_cards>         ("moduleCards");
    action            = CreateModule<UiModule_action>        ("moduleAction");
    players           = CreateModule<UiModule_players>       ("modulePlayers");
    settings          = CreateModule<UiModule_settings>      ("moduleSettings");
    status            = CreateModule<UiModule_status>        ("moduleStatus");
    camera            = CreateModule<UiModule_camera>        (        "");
    announcement      = CreateModule<UiModule_announcement>  ("moduleAnnouncement");
    attackTray        = CreateModule<UiModule_attackTray>    ("moduleAttackTray");
    attackPlayers     = CreateModule<UiModule_attackPlayers> ("moduleAttackPlayers");
    attackDice        = CreateModule<UiModule_attackDice>    ("moduleAttackDice");
    tutorial          = CreateModule<UiModule_tutorial>      ("moduleTutorial");
    pause             = CreateModule<UiModule_pause>         ("modulePause");

    // Trays
    AddTray(eTray.gameStatus,      status,      false, false,   eTray.none,               status.go,      true);
    // Status was registered first with eTray.none as its parent, and every later tray names
    // eTray.gameStatus in that slot. The argument counts differ between these calls, so they
    // resolve to different AddTray overloads.
    AddTray(eTray.gameSettings,    settings,    true,          eTray.gameStatus,         settings.go);
    AddTray(eTray.gameCards,       cards,       true,          eTray.gameStatus,         cards.go);
    AddTray(eTray.gameAttackTray,  attackTray,  false,         eTray.gameStatus,         attackTray.go);
    AddTray(eTray.gamePlayers,     players,                    true,  false,    eTray.gameStatus,         players.go,     true);
    AddTray(eTray.gameAnnouncement,announcement,               true,  false,    eTray.gameStatus,         announcement.go, false);
    AddTray(eTray.gamePause,       pause,                      true,  true,     eTray.gameStatus,         pause.go,        false);

    // Component Groups
    rtGroupButtons = (RectTransform) gameObject.transform.Find("groupButtons");

    // Buttons
    btnCards    = Get<HoverButton>("groupButtons/btnCards");
    btnMore     = Get<HoverButton>("groupButtons/btnMore");
    btnPlayers  = Get<HoverButton>("groupButtons/btnPlayers");
    btnContinents  = Get<HoverButton>("groupButtons/btnContinents");

    btnCards.hover.scaleHover   = 1.25f; // New button UI tweaks
    btnCards.hover.scalePulse   = 2.2f;

    btnMore.hover.scaleHover    = 1.25f;
    btnMore.hover.scalePulse    = 2.2f;

    btnPlayers.hover.scaleHover = 1.25f;
    btnPlayers.hover.scalePulse = 2.2f;

    btnContinents.hover.scaleHover = 1.25f;
    btnContinents.hover.scalePulse = 2.2f;

    rtTimeBar = (RectTransform) gameObject.transform.Find("progressBar");
    imgTimeBar           = Get<Image>("progressBar/imgBar");
    // The bar starts at zero size; SetTimeBar gives it its real width and height every frame from
    // Update.
    imgTimeBar.rectTransform.sizeDelta = Vector2.zero;
    imgTimeBkg           = Get<Image>("progressBar/imgBkg");
    imgTimeHiglight      = Get<Image>("progressBar/imgHighlight");

    // Events
    btnMore.onClick.AddListener(OnClickSettings);
    btnCards.onClick.AddListener(OnClickCards);
    btnPlayers.onClick.AddListener(OnClickPlayers);

    // Emojis
    imgEmojiAlert = Get<Image>("groupButtons/emojiAlert");
    cgEmojiAlert = imgEmojiAlert.GetComponent<CanvasGroup>();
    imgEmojiIcon = Get<Image>(imgEmojiAlert.gameObject, "iconEmoji");
    // The emoji alert's starting anchored position is kept as its rest spot. ShowEmojiAlert moves
    // it back here before each popup, because the exit animation drifts it up by 50.
    emojiAlertRestPos = imgEmojiAlert.rectTransform.anchoredPosition;

    // The emoji alert stays transparent and inactive until the first emoji arrives.
    cgEmojiAlert.alpha = 0;
    cgEmojiAlert.gameObject.SetActive(false);

    // Player Alerts
    imgPlayerAlert = Get<Image>(btnPlayers.gameObject, "playerAlert");
    txtPlayerAlert = Get<TextMeshProUGUI>(imgPlayerAlert.gameObject, "txtAlert");
    // The badge stays hidden until IncrementPlayerAlertCount shows it.
    imgPlayerAlert.gameObject.SetActive(false);

  }

  // +------------------------------------------------------------------------------------------------+
  // |                                  COUNTRY SHEET                                                 |
  // +------------------------------------------------------------------------------------------------+
  private Texture2D countrySheet;

  /// <summary>
  /// Returns the texture loaded by loadTerritoryTexture; it is null until Enter has loaded one.
  /// </summary>
  public Texture2D GetCountry() {
    return countrySheet;
  }

  /// <summary>
  /// Loads the Resources texture named map id plus "_sheet" when none is held and a game exists.
  /// Otherwise it compares the first Split element of the held texture's name with the map id, and
  /// on a mismatch unloads the old asset before loading the new one.
  /// </summary>
  private void loadTerritoryTexture() {
    if (countrySheet == null && GameManager.game != null) {
      countrySheet = (Texture2D)Resources.Load(PackManager.map.id + "_sheet");
    } else if (countrySheet.name.Split(new char[] { '_' }, 1)[0] != PackManager.map.id) {
      Resources.UnloadAsset(countrySheet);
      countrySheet = (Texture2D)Resources.Load(PackManager.map.id + "_sheet");
    }

  }


  /// <summary>
  /// Optional extra action for the next button, run after the base handling; Exit clears it so a
  /// later visit does not fire a stale handler.
  /// </summary>
  private Action onNextButtonPressed;

  public override void OnNextButtonPressed() {
    base.OnNextButtonPressed();

    if (onNextButtonPressed != null) onNextButtonPressed();
  }

  /// <summary>
  /// Replaces any earlier callback; passing null removes it.
  /// </summary>
  public void SetOnNextButtonPressed(Action onNextButtonPressed) {
    this.onNextButtonPressed = onNextButtonPressed;
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     ENTER                                                      |
  // +------------------------------------------------------------------------------------------------+
  public override void Enter() {
    base.Enter();
    // Starts the online save timer here so the save check in Update measures from entering this
    // screen.
    timeLastStoredGameTimeActive = Time.time;
    // Marks a game as running; LeaveResponsibilities, Reconnect_Start and Reconnect_Cancel set it
    // back to false.
    Settings.gameInProgress = true;
    Settings.newsHasPlayedGame = true;
    hoverManager.DisableFreezeAll();
    // Analytics screen log. The game type label comes from the setup type, and any type not listed
    // falls through to "Tutorial". Local single and pass-and-play games send an empty game id;
    // other games send the room name, or "Unknown" when there is no room.
    Data.tracking.t_Game.LogScreen(new Dimension[] {
      Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
      Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
      Dimension.Set(DimensionIndexes.GAMETYPE, Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player" :
        Config.setupGameType == Config.eGameSetupType.localGroup ? "Pass & Play" :
        (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin ? "Play Friends":
        (Config.setupGameType == Config.eGameSetupType.onlineHost || Config.setupGameType == Config.eGameSetupType.onlineJoin ? "Play Online":
        "Tutorial"))),
      Dimension.Set(DimensionIndexes.GAMEID, Config.setupGameType == Config.eGameSetupType.localSingle || Config.setupGameType == Config.eGameSetupType.localGroup ?
        "" : (NetworkManager.room != null ? NetworkManager.room.name : "Unknown")),
     }, null);

    // Tutorial progress is reset at the start of every tutorial game.
    if (Settings.isTutorialGame) DTutorial.ResetAllTutorials();

    // Load Map and countries for face recognition
    loadTerritoryTexture();

    // Clears any emoji popup and player-alert badge left over from a previous game.
    KillEmojiTweeners();
    alertCount = 0;
    imgPlayerAlert.gameObject.SetActive(false);
    playerAlertsReceived = new List<Player>();

    // Each game starts with the continent overlay off and the map button hidden.
    PackManager.map.isShowContinents = false;
    Get<HoverButtonGameMap>("btnMap").gameObject.SetActive(false);

    // Closes any loading spinner still shown by the screen that led here.
    UiManager.overlay.spinner.Close();

    // Show hide UI
    SetNextButtonVisibility(false);
    SetBackButtonVisibility(false);

    // Chromecast
    UiChromecast.Goto(UiC.eState.game);

    // Map
    PackManager.Show(true);
    camera.Reset();

    UiChromecast.game.SetPlayers();

    // Online games go through the network start request, passing whether this device hosts;
    // offline games start the session directly.
    if (Config.SetupIsOnline) {
      NetworkRisk.TimedStart_RequestOk(NetworkManager.isHost);
    } else {
      GameManager.session.Start(false);
    }

    // Show/hide time bar
    if (GameManager.turnTime == GameManager.eTurnTime.unlimited) {
      // Unlimited turns have no deadline, so the bar is only shown for timed turns.
      rtTimeBar.gameObject.SetActive(false);
    } else {
      rtTimeBar.gameObject.SetActive(true);
    }

    Debug.Log("Ui_game.Enter -> OnUpdateState()");
    // First full refresh, followed by the card badge; OnUpdateState returns early if no game or
    // current player exists yet.
    OnUpdateState();
    OnUpdateCardCount();

    // Back button navigation
    Navigation navMore = btnMore.navigation;
    // Pressing up from the more button moves focus to the overlay's help button.
    navMore.selectOnUp = UiManager.overlay.btnHelp;
    btnMore.navigation = navMore;

    Data.music.music_game.PlayMusic();

    Debug.Log("[Ui_game.Enter] Resetting Times");
    // Every player's last-touch time restarts at the current unscaled time, so idle time from
    // before this screen is not counted.
    for (int i = 0; i < GameManager.players.Length; i++) {
      GameManager.players[i].timeLastTouch = Time.unscaledTime;
    }


    if (UiManager.game.announcement.CheckQueue()) return; // Stop the game flow here, queue will call this function again if the queue becomes empty

    // Normal path when no announcement is queued: the status tray opens and the button group
    // slides in.
    OpenTray(eTray.gameStatus);
    ShowButtons();
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     EXIT                                                       |
  // +------------------------------------------------------------------------------------------------+
  public override void Exit(eState stateNext, bool isCloseTray) {
    base.Exit(stateNext, isCloseTray);


    // Opening eTray.none closes whichever tray is still open.
    if (currentTray != eTray.none) OpenTray(eTray.none);

    // Drops the next-button callback so it cannot run outside this screen.
    onNextButtonPressed = null;

    // Chromecast
    UiChromecast.Goto(UiC.eState.idle);

    HideButtons();
    // The tutorial flag and both timers reset so the next game starts from a clean state.
    Settings.isTutorialGame = false;
    timeLastSynced= 0f;
    timeLastStoredGameTimeActive = 0f;

    // Unload all downloaded character models
    foreach (CmpAvatarRing ring in transform.GetComponentsInChildren<CmpAvatarRing>()) {
      ring.UnloadAvatar();
    }

    // Automation set on inactive players by the host in Update is cleared for every player.
    foreach (Player player in GameManager.players) player.IsAutomated = false;
    players.ClearAllianceButtons();
    // Runs after the avatar models are unloaded, so their unused assets can be released.
    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Back presses are handled in priority order: pause tray, announcement tray, attack tray, units
  /// panel, country selection, and only then the settings quit flow.
  /// </summary>
  public override void AndroidBackButton() {
    if (currentTray == eTray.gamePause) {

      if (NetworkManager.isJoined && UiManager.game.pause.pausedPlayer != GameManager.game.playerDevice) {
        return; // Can't unpause if it's not your turn
      }

      UiManager.game.pause.OnClickResume();

      return;
    }

    // An open announcement swallows the back press.
    if (currentTray == eTray.gameAnnouncement) return;

    if (attackTray.isTrayOpen) {
      // While a dice sequence runs, the press is consumed but nothing closes.
      if (!attackDice.isInSequence) {

        control.Clear();
        CloseAllAttackUi();
        OnUpdateState();
      }
      return;
    }

    if (units.isOpen) {
      units.CloseIfOptional();
      return;
    }

    // With countries selected, back clears the selection and the attack UI instead of quitting.
    if (control.selectionCount > 0) {
      control.Clear();
      CloseAllAttackUi();
      OnUpdateState(); // deselect all countries -> fail safe
      return;
    }

    settings.OnClickQuit();


  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     CHROMECAST                                                 |
  // +------------------------------------------------------------------------------------------------+
  public override void ChromecastConnected() {
    // Moves the cast display into the game state and, if the game is paused, tells it which player
    // paused.
    base.ChromecastConnected();
    UiChromecast.Goto(UiC.eState.game);
    UiChromecast.game.OnChromecastConnected();

    if (currentTray == eTray.gamePause) {
      UiChromecast.game.GamePaused(pause.pausedPlayer);
    }
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     BUTTONS ON CLICK                                           |
  // +------------------------------------------------------------------------------------------------+
  private void OnClickCards() {

    // During a forced trade the cards tray is blocked while the units panel is open, and also when
    // the device player holds 4 or fewer cards (5 cards passes). Spectators get no response at
    // all.
    if (GameManager.game.isForcedTradeCards && units.isOpen) {
      UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnOpen);
      return;
    }
    if (GameManager.game.isForcedTradeCards && GameManager.game.playerDevice.cards.Count <= 4) {
      UiManager.overlay.popup.Open(UiModule_popup.eType.error, Data.copy.popup_gameDeployForcedCardTradingErrorOnTrade);
      return;
    }
    if (GameManager.game.playerDevice.isSpectator) return;

    OpenTray(eTray.gameCards);
  }

  private void OnClickPlayers() {
    // Opening the players tray clears the badge count and the sender list, so every player can
    // raise the count again.
    alertCount = 0;
    imgPlayerAlert.gameObject.SetActive(false);
    playerAlertsReceived = new List<Player>();
    OpenTray(eTray.gamePlayers);
  }

  private void OnClickSettings() {
    OpenTray(eTray.gameSettings);
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     UPDATE                                                     |
  // +------------------------------------------------------------------------------------------------+

  protected override void Update() {

    base.Update();

    // Nothing runs without a game. The time bar is drawn even when another screen is current, but
    // everything below needs the game screen.
    if (GameManager.game == null) return;

    // Share of the turn used, capped at 1; for example, 30 seconds passed of a 60 second turn
    // draws a half-width bar.
    SetTimeBar(Mathf.Min(1f, (GameManager.game.timePassed) / GameManager.turnTimeSeconds));

    if (UiManager.current.state != eState.game) return;

    // While time remains, the host in a joined game broadcasts the clock at most once every 5
    // seconds.
    if (NetworkManager.isJoined && NetworkManager.isHost && GameManager.game.timeLeft > 0f) {
      if (Time.time - timeLastSynced > 5f) {
        timeLastSynced = Time.time;
        NetworkRisk.SyncTime();
      }
    }

    // If this is an online game, save the game state (locally) every 5 seconds
    if (NetworkManager.isJoined && GameManager.game != null && GameManager.players.Length > 0) {
      if (Time.time - timeLastStoredGameTimeActive > 5f) {
        Settings.StoreLastOnlineGame();
        timeLastStoredGameTimeActive = Time.time;
      }
    }

    // Host only. The alert and execute thresholds come from the x and y of the normal config
    // vector, or from the manual-claim vector during a claim phase without auto setup. Both the
    // turn's elapsed time and the player's inactivity must reach a threshold before it applies.
    if (NetworkManager.isHost) {
      float alertMargin = Config.multiplayerAutomateNormal_AlertExecute.x;
      float executeMargin = Config.multiplayerAutomateNormal_AlertExecute.y;
      if (GameManager.game.mode == GameControl.eMode.claim && !GameManager.isAutoSetup) {
        alertMargin = Config.multiplayerAutomateManualClaim_AlertExecute.x;
        executeMargin = Config.multiplayerAutomateManualClaim_AlertExecute.y;
      }

      // The inactivity warning goes out once, guarded by hasSendInactiveWarning, and never to a
      // spectator; it carries the execute threshold.
      if (GameManager.game.timePassed >= alertMargin && !GameManager.game.player.hasSendInactiveWarning && GameManager.game.player.TimeInactive >= alertMargin
        && !GameManager.game.player.isSpectator) {

        GameManager.game.player.hasSendInactiveWarning = true;
        NetworkRisk.SendInactivityMessage(GameManager.game.player, executeMargin);
      }

      // Past the execute threshold the current non-spectator player is switched to automated play;
      // Exit clears this flag.
      if (GameManager.game.timePassed >= executeMargin && !GameManager.game.player.IsAutomated && GameManager.game.player.TimeInactive >= executeMargin
        && !GameManager.game.player.isSpectator) {

        GameManager.game.player.IsAutomated = true;
      }
    }

    // Times up, end turn
    if (GameManager.game.timeLeft <= 0) {

      // A finished game never forces another turn.
      if (GameManager.IsGameOver) return;

      // A device ends its own turn. An AI turn is ended by the host, or by this device when it is
      // not in a joined network game; otherwise the host waits a further 3 seconds past the turn
      // length.
      bool isHostDevice = GameManager.game.player.isDevice;
      bool isHostForceBot = (GameManager.game.player.isAi && (NetworkManager.isHost || !NetworkManager.isJoined));

      if (isHostDevice || isHostForceBot) {
        Debug.Log("Time is up: its player device or this is AdminBot, isDevice: "+ isHostDevice+ ", isBotByAdmin:"+ isHostForceBot +", timeLeft: " +GameManager.game.timeLeft);
        GameManager.game.ForceNext();
      } else if (NetworkManager.isHost && GameManager.game.timePassed >= GameManager.turnTimeSeconds + 3f) {
        // force next player if the admin waited 3 seconds before forcing the next player
        Debug.Log("Time is up: The Admin waited long enough, lets force skip to the next player");
        GameManager.game.ForceNext();
      }

    } else if (Mathf.RoundToInt(GameManager.game.timeLeft) == 4 && !hasStartedTurnCountdown) {
      // The warning sound plays once when the rounded time left reaches 4. The latch resets when
      // it rises above 4 again, for example when the next turn starts.
      Data.audio.sfx_GameTimeWarning.Play();
      hasStartedTurnCountdown = true;
    } else if (hasStartedTurnCountdown && Mathf.RoundToInt(GameManager.game.timeLeft) > 4) {
      hasStartedTurnCountdown = false;
    }
  }

  // +================================================================================================+
  // |                                     TIME                                                       |
  // +================================================================================================+
  private RectTransform rtTimeBar;
  /// <summary>
  /// Latch that stops the warning sound from repeating during one countdown.
  /// </summary>
  private bool hasStartedTurnCountdown;

  /// <summary>
  /// Seconds left in the turn, never below 0. Unlimited turns report a fixed 60, so the 1 second
  /// guard in OnUpdateState never sees time running out.
  /// </summary>
  public float timeRemaining {
    get {
      if (GameManager.turnTime == GameManager.eTurnTime.unlimited) return 60f;
      return Mathf.Max(0, GameManager.turnTimeSeconds - GameManager.game.timePassed);
    }
  }

  private Image imgTimeBar;
  private Image imgTimeBkg;
  private Image imgTimeHiglight;

  /// <summary>
  /// p in 0..1 maps to screen width. For example, p 0.25 at a width of 1080 gives a bar 270 wide
  /// and 19 high, and moves the background and highlight to x 270 at its right edge.
  /// </summary>
  private void SetTimeBar(float p) {
    float width = UiManager.width * p;
    float height = 19f;
    imgTimeBar.rectTransform.sizeDelta = new Vector2(width, height);
    imgTimeBkg.rectTransform.x(width);
    imgTimeHiglight.rectTransform.anchoredPosition = new Vector2(width, imgTimeHiglight.rectTransform.anchoredPosition.y);

    float pulseDuration = 0.7f;
    // Highlight alpha follows a sine with a 0.7 second period, scaled into 0..1. It is fully
    // opaque 0.175 seconds into a cycle and transparent at 0.525 seconds.
    float pulse = (Mathf.Sin(Time.time % pulseDuration / pulseDuration * Mathf.PI * 2) +1) / 2;
    imgTimeHiglight.color = new Color(1,1,1,pulse);
  }

  // +================================================================================================+
  // |                                     ON UPDATE STATE                                            |
  // +================================================================================================+

  public void MoveUnits(CmpCountry from, CmpCountry to) {
    // Only the target country's label is hidden; the source country is left unchanged.
    to.labelApp.SetVisible(false);
  }


  // Gets called in various situations: a countryCardOwner is set, updated, or unset
  public void OnUpdateState() {
    // Skipped when the screen is inactive or when no game or current player exists.
    if (!isActive || GameManager.game == null || GameManager.game.player == null) {
      Debug.Log("OnUpdateState() skip " + isActive + " , " + (GameManager.game == null));
      return;
    }

    // Time to check if all players are still alive because we're in the phase of conquering.
    if (NetworkManager.isHost ||
        GameManager.game.player.isDevice ||
        NetworkManager.players.Length == 1 ||
        GameManager.game.playerDevice.countriesOwn.Length == 0) {
      // The game-over check runs on the host, on the device whose turn it is, when only one
      // network player is present, or once the device player owns no countries.
      GameManager.CheckGameOver();
    }

    if (units.isOpen) return; // skip if the popup is shown

    // Each module refreshes from the current game state, then the map pack does.
    players       .OnUpdate();
    cards         .OnUpdate();
    camera        .OnUpdate();
    control       .OnUpdate();
    map           .OnUpdate();
    status        .OnUpdate();
    attackTray    .OnUpdate();

    PackManager.map.OnUpdate();


    // The time bar sprite follows the current player's colour index.
    imgTimeBar.sprite = Assets.Get<Sprite>("game_timer_bar_" + GameManager.game.player.idxColor);

    UiChromecast.game.OnUpdateState(false);

    // Arrows
    if (GameManager.game.player.isDevice &&
        GameManager.game.mode == GameControl.eMode.combat &&
        control.selectionCount >= 1 &&
        !UiManager.gameEnd.isProcessingEnd) {

      // Arrows show only during the device's own combat turn, with a selection and no game-end
      // processing. One selected country shows link arrows from it; two show the battle arrow
      // between them; the other arrow set is hidden.
      if (control.selectionCount == 1) {
        Debug.Log("game.OnUpdate: Show attack arrows from " + control.selectionCountries[0].name);
        UiManager.game.action.TriggerArrows(true, false, control.selectionCountries[0]);
        attackPlayers.arrowsLinked.SetupArrows(control.selectionCountries[0]);
        attackPlayers.arrowsBattle.SetupArrowsHide();
      } else if (control.selectionCount == 2) {
        UiManager.game.action.TriggerArrows(true, false, control.selectionCountries[0], control.selectionCountries[1]);
        attackPlayers.arrowsBattle.SetupArrows(control.selectionCountries[0], control.selectionCountries[1]);
        attackPlayers.arrowsLinked.SetupArrowsHide();
      }

    } else {
      // In every other case both arrow sets are hidden.
      attackPlayers.arrowsBattle.SetupArrowsHide();
      attackPlayers.arrowsLinked.SetupArrowsHide();
    }

    //---------------

    // udpate cards
    if (GameManager.game.playerDevice != null) {
      // The cards button exists only when there is a device player; otherwise it is hidden.
      btnCards.gameObject.SetActive(true);

      if (GameManager.game.player != GameManager.game.playerDevice &&
        GameManager.game.mode == GameControl.eMode.deploy &&
        UiManager.game.announcement.isTrayOpen) {
        // Delay the card count update, it will get updated in GetReady. This is to make the cards glow during the deploy phase
      } else {
        OnUpdateCardCount();
      }
    } else {
      btnCards.gameObject.SetActive(false);
    }

    // ---- Automatic battle countdown ----
    // Check if this device can start a battle when switching to this game
    if (GameManager.game.player == GameManager.game.playerDevice && GameManager.game.mode == GameControl.eMode.combat && control.selectionCount == 2) {
      // The attack tray opens automatically during the device's combat turn when two countries are
      // selected, the tray is not shown and no dice are visible. It is skipped when 1 second or
      // less remains, or when an online inactivity warning is pending.
      if (!attackTray.isTrayOpen || !attackTray.go.activeSelf) {
        if (!attackDice.IsVisible) {

          if (timeRemaining <= 1) {
            Debug.Log("Time is running out, cancel any ongoing battle sequences");
            return;
          }

          if (Config.SetupIsOnline && NetworkRisk.inactivityWarningState) {
            Debug.Log("[Ui_game.OnUpdateState] Inactive warning was sent, returns");
            return;
          }


          // Opening the tray ends this refresh, so the warning log below is skipped.
          UiManager.game.OpenTray(eTray.gameAttackTray);
          return;
        }
      }
    }

    // ------------------------------------

    if (control.selectionCount == 2) {
      // Reached with two countries selected only when the tray was not opened above; it logs which
      // conditions blocked it.
      Debug.LogWarning(
        "Battle: " +
        "Can not return to battle: " +
        "player:PlayerDevice = " + GameManager.game.player.isDevice + ", " +
        "mode:Combat = " + (GameManager.game.mode == GameControl.eMode.combat) + ", " +
        "!attackTray.isTrayOpen = " + !attackTray.isTrayOpen + ", " +
        "!attackDice.IsVisible " + !attackDice.IsVisible
        );
    }


  }

  /// <summary>
  /// Reads playerDevice.cards, so it needs a device player to exist.
  /// </summary>
  public void OnUpdateCardCount() {
    Get<TextMeshProUGUI>(btnCards.gameObject, "imgCards/txt").text = GameManager.game.playerDevice.cards.Count.ToString();
  }

  /// <summary>
  /// If the departed network player is the one who paused, the pause is lifted on behalf of the
  /// device player. The host then refreshes once, 0.5 seconds later in unscaled time.
  /// </summary>
  public void OnPhotonPlayerLost(PhotonPlayer photonPlayerLost) {

    // Ignored unless the game screen is current.
    if (UiManager.current != this) return;

    if (UiManager.current == this) {

      foreach (Player player in GameManager.players) {

        if (player.photonPlayer == photonPlayerLost) {
          if (pause.isTrayOpen && pause.pausedPlayer == player) {
            pause.SetPause(GameManager.game.playerDevice, false);
          }

          break;
        }

      }

    }

    if (NetworkManager.isHost) DOVirtual.DelayedCall(0.5f, () => UiManager.game.OnUpdateState(), true);
  }

  /// <summary>
  /// Coroutine: waits 0.5 real seconds, then, if still in a game, shows a notification with the
  /// player's colour hex and colour name filled into the copy, and mirrors a left-game message to a
  /// connected cast device.
  /// </summary>
  public IEnumerator IOnPhotonPlayerLostDelayedMessage(DTranslation copy, Player player) {
    yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.5f));

    if (GameManager.game != null && UiManager.current.state == eState.game) {
      // The colour hex and colour name are both looked up by the player's idxColor.
      string playerColorHex = Config.hexPlayerColorTooltip[player.idxColor];
      string playerColorName = Data.copy.ui_game_annoucement_getReadyColour.ToArray()[player.idxColor];
      UiManager.overlay.popup.content_friendsMessage.OpenNotificationInfo(player.avatarIdx, player.avatarUrl, player.name, player.idxColor, copy.Vars(playerColorHex, playerColorName));

      if (UiChromecast.isConnected) {
        UiChromecast.game.SetPlayerPopupMessage(player, Data.copy.ui_gameCastPopup_playerLeft.copy);
      }
    }
  }

  /// <summary>
  /// Slides the group to the origin along the y curve of gameButtonsIn; ignored while the screen is
  /// inactive.
  /// </summary>
  public void ShowButtons() {
    if (!isActive) return;
    if (hideButtonsTween != null) hideButtonsTween.Kill();
    hideButtonsTween = DOTween.To(() => rtGroupButtons.anchoredPosition, x => rtGroupButtons.anchoredPosition = x, Vector2.zero, Data.ani.gameButtonsIn.duration)
      .SetCurve(Data.ani.gameButtonsIn, "y", 0, false);
  }

  public void HideButtons() {
    if (!isActive) return;
    if (hideButtonsTween != null) hideButtonsTween.Kill();
    // The target is 180 units below the origin, following the y curve of gameButtonsOut.
    hideButtonsTween = DOTween.To(() => rtGroupButtons.anchoredPosition, x => rtGroupButtons.anchoredPosition = x, Vector2.up * -180, Data.ani.gameButtonsOut.duration)
    .SetCurve(Data.ani.gameButtonsOut, "y", 0, false);
  }

  /// <summary>
  /// Order: force-close the units panel, then with a selection clear it along with its arrow and
  /// selection effects, refresh, let the attack tray close itself if needed, and finally
  /// force-close all attack UI.
  /// </summary>
  public void ForceCloseAllUi() {

    // Close units and deselect selected countries
    if (units.isOpen) units.ForceClose(true);
    if (UiManager.game.control.selectionCount > 0) {
      control.Clear();
      action.TriggerArrowsClear(false);
      action.TriggerSelectionClear(true);
      OnUpdateState();
      attackTray.CheckIfCloseTray();
    }

    CloseAllAttackUi();
  }

  /// <summary>
  /// Force-closes the attack tray, dice and players panels in that order.
  /// </summary>
  public void CloseAllAttackUi() {
    attackTray       .ForceClose();
    attackDice       .ForceClose();
    attackPlayers    .ForceClose();
  }


  /// <summary>
  /// An avatar index of -1 means there is nothing to animate. In a network game the device's own
  /// turn also sends the animation to others; locally it plays in whichever of the players, status
  /// or attack trays is open, and on a connected cast display.
  /// </summary>
  public void PlayCharacter(Player player, DAvatar.AvatarAnimationType type) {
    if (player.avatarIdx == -1) return;
    if (NetworkRisk.isNetGame && GameManager.game.player.isDevice) NetworkRisk.PlayCharacterAnim(player, type);

    if (currentTray == eTray.gamePlayers) {
      PlayIfAnimationMatch(players.characterAnimations, player, type);
    }

    if (currentTray == eTray.gameStatus) PlayIfAnimationMatch(status.avatar.Animation(), player, type);

    if (currentTray == eTray.gameAttackTray)
      PlayIfAnimationMatch(attackPlayers.characterAnimations, player, type);

    if (UiChromecast.isConnected)
      UiChromecast.game.SetPlayerAnimation(player, type);
  }


  void PlayIfAnimationMatch(CharacterAnimation[] animations, Player player, DAvatar.AvatarAnimationType type) {
    foreach (CharacterAnimation animate in animations) PlayIfAnimationMatch(animate, player, type);
  }

  /// <summary>
  /// Plays only on an active animation whose avatar colour equals the player's colour index,
  /// returning whether it played.
  /// </summary>
  bool PlayIfAnimationMatch(CharacterAnimation animation, Player player, DAvatar.AvatarAnimationType type) {

    if (animation.gameObject.activeSelf && player.idxColor == (int)animation.AvatarColor) {
      animation.PlayRandomAnimation(type, 0f, false);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Passes the visibility straight to the overlay's help control.
  /// </summary>
  public void SetHelpVisible(bool visible) {
    UiManager.overlay.SetHelpVisible(visible);
  }

  /// <summary>
  /// With the units panel open, the help text depends on the phase and always points at its
  /// scroller; otherwise the tooltip is chosen by the open tray.
  /// </summary>
  public override void OnHelpPressed() {
    Data.audio.sfx_GameClickHelp.Play();

    if (units.isOpen) {
      if (GameManager.game.mode == GameControl.eMode.deploy) {
        UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_deployUnits, Get<RectTransform>("moduleUnits/unitsScroller"), 0f, UiModule_tooltip.eEdge.top);
      } else if (GameManager.game.mode == GameControl.eMode.combat) {
        UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_moveUnits, Get<RectTransform>("moduleUnits/unitsScroller"), 0f, UiModule_tooltip.eEdge.top);
      }

      if (GameManager.game.mode == GameControl.eMode.fortify) {
        UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_fortifyUnits, Get<RectTransform>("moduleUnits/unitsScroller"), 0f, UiModule_tooltip.eEdge.top);
      }

      return;
    }

    switch (currentTray) {
      case eTray.gameCards:
        // Explain card bonus or forced trade
        DTranslation help; string target; UiModule_tooltip.eEdge edge; DTranslation cardsNames;
        // A forced trade explains the trade over the whole module; otherwise the fixed or
        // progressive bonus text points at the bonus group.
        if (GameManager.game.isForcedTradeCards) {
          help = Data.tooltip.ui_gameHelp_forcedTrade;
          target = "moduleCards";
          edge = UiModule_tooltip.eEdge.centerFromBottom;
        } else {
          help = GameManager.isFixedCardValues ? Data.tooltip.ui_gameHelp_cardBonusFixed : Data.tooltip.ui_gameHelp_cardBonusProgressive;
          target = "moduleCards/groupBonus";
          edge = UiModule_tooltip.eEdge.left;
        }
        // Card names follow the pack: pirate has its own names, and every other pack uses the
        // classic ones.
        DPack.ePack pack = PackManager.pack.pack;
        switch (pack) {
          case DPack.ePack.classic:
            cardsNames = Data.copy.gameCards_namesClassic; break;
          case DPack.ePack.pirate:
            cardsNames = Data.copy.gameCards_namesPirate; break;
          default:
            cardsNames = Data.copy.gameCards_namesClassic;
            break;
        }
        UiManager.overlay.tooltip.Open(help, Get<RectTransform>(target), 0f, edge, cardsNames.ToArray());
        break;

      case eTray.gameAttackTray:
        // Help for the attack tray appears only while the dice panel is closed.
        if (!UiManager.game.attackDice.isOpen) {
          UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_attackDice, Get<RectTransform>("moduleAttackTray/container"), 0f, UiModule_tooltip.eEdge.top);
        }
        break;
      case eTray.gamePlayers:
        // Characters stop darkening while the tooltip shows; the close callback restores
        // darkening.
        for (int i = 0; i < players.characterAnimations.Length; i++) players.characterAnimations[i].preventDarken = true;
        players.ResetScrollRect();
        UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_players, Get<RectTransform>("modulePlayers/scrollContent/player0"), 0f, UiModule_tooltip.eEdge.auto,
          GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
        UiManager.overlay.tooltip.SetTooltipClosedCallback(() => {
          for (int i = 0; i < players.characterAnimations.Length; i++) players.characterAnimations[i].preventDarken = false;
        });
        break;
      case eTray.gameStatus:
        // Status help priority: continent overlay, then claim phase, then the device's own turn by
        // phase, then an AI turn (offline or online text), and otherwise another player's turn.
        if (PackManager.map.isShowContinents) {
          UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_continentBonus, Get<RectTransform>("moduleStatus/helpTarget"), 0f, UiModule_tooltip.eEdge.top);
        } else if (GameManager.game.mode == GameControl.eMode.claim) {
          UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseClaim, Get<RectTransform>("moduleStatus/player/imgPanelFade/content"), 0f, UiModule_tooltip.eEdge.top,
          GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
        } else if (GameManager.game.player.isDevice) {
          if (GameManager.game.mode == GameControl.eMode.deploy) {
            UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseDraft, Get<RectTransform>("moduleStatus/player/imgButtonRing"), 0f, UiModule_tooltip.eEdge.top,
            GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          } else if (GameManager.game.mode == GameControl.eMode.combat) {
            UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseAttack, Get<RectTransform>("moduleStatus/player/imgPanelFade/content"), 0f, UiModule_tooltip.eEdge.top,
            GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          }
          if (GameManager.game.mode == GameControl.eMode.fortify) {
            UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_phaseFortify, Get<RectTransform>("moduleStatus/player/imgPanelFade/content"), 0f, UiModule_tooltip.eEdge.top,
            GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          }
        } else if (GameManager.game.player.isAi) {
          // The current player's avatar stays undimmed until the tooltip closes.
          status.avatar.Animation().preventDarken = true;

          if (!Config.SetupIsOnline) {
            UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_aiTurnOffline, Get<RectTransform>("moduleStatus/player"), 0f, UiModule_tooltip.eEdge.top,
            GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          } else {
            UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_aiTurnOnline, Get<RectTransform>("moduleStatus/player"), 0f, UiModule_tooltip.eEdge.top,
            GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          }


          UiManager.overlay.tooltip.SetTooltipClosedCallback(() => {
            status.avatar.Animation().preventDarken = false;
          });
        } else {
          status.avatar.Animation().preventDarken = true;
          UiManager.overlay.tooltip.Open(Data.tooltip.ui_gameHelp_otherPlayerTurn, Get<RectTransform>("moduleStatus/player"), 0f, UiModule_tooltip.eEdge.top,
          GameManager.game.playerDevice.name, Data.copy.ui_game_annoucement_getReadyColour.ToArray()[GameManager.game.playerDevice.idxColor], Config.hexPlayerColorTooltip[GameManager.game.playerDevice.idxColor]);
          UiManager.overlay.tooltip.SetTooltipClosedCallback(() => {
            status.avatar.Animation().preventDarken = false;
          });
        }
        break;
    }
  }

  // Emoji UI

  private Image imgEmojiIcon;
  private Image imgEmojiAlert;
  private CanvasGroup cgEmojiAlert;

  private Vector2 emojiAlertRestPos;
  /// <summary>
  /// Every tween of the current emoji popup, so a new popup can complete and kill them all.
  /// </summary>
  private List<Tweener> emojiTweens;

  /// <summary>
  /// Ignored for players in ignoredPlayers. The popup scales in from zero along the in curve; after
  /// 2.5 seconds it fades out while drifting up 50, and the alert object is deactivated when that
  /// finishes.
  /// </summary>
  public void ShowEmojiAlert(Player player, int emojiIndex) {
    if (players.ignoredPlayers[player.idxPlayer]) return;
    KillEmojiTweeners();

    cgEmojiAlert.gameObject.SetActive(true);


    imgEmojiAlert.sprite = Assets.Get<Sprite>("alertPanel_" + player.idxColor);
    imgEmojiIcon.sprite = Assets.Get<Sprite>("game_smiley_icon_" + emojiIndex);

    RectTransform bg = imgEmojiAlert.rectTransform;

    cgEmojiAlert.alpha = 1;
    bg.localScale = new Vector3(0, 0, 1);
    bg.anchoredPosition = emojiAlertRestPos;

    float duration = Data.ani.cast_popupAlert_in.duration;
    emojiTweens.Add(bg.DOScaleX(1, duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleX", 0, false));
    emojiTweens.Add(bg.DOScaleY(1, duration).SetCurve(Data.ani.cast_popupAlert_in, "scaleY", 0, false));

    duration = Data.ani.cast_popupAlert_out.duration;

    emojiTweens.Add(cgEmojiAlert.DOFade(0, duration).SetCurve(Data.ani.cast_popupAlert_out, "alpha", 0, false)
      .SetDelay(2.5f));
    emojiTweens.Add(bg.DOAnchorPos(bg.anchoredPosition + new Vector2(0, 50), duration).SetCurve(Data.ani.cast_popupAlert_out, "y", 0, false)
      .SetDelay(2.5f).OnComplete(() => bg.gameObject.SetActive(false)));
  }

  /// <summary>
  /// The first call only creates the list; later calls complete and kill every stored tween. Either
  /// way the alert ends transparent with a fresh, empty list.
  /// </summary>
  private void KillEmojiTweeners() {
    if (emojiTweens == null) {
      cgEmojiAlert.alpha = 0;
      emojiTweens = new List<Tweener>();
    } else {
      // Kill(true) completes each tween before killing it, so its end state is applied.
      foreach (Tweener tween in emojiTweens) if (tween != null) tween.Kill(true);
      cgEmojiAlert.alpha = 0;
      emojiTweens = new List<Tweener>();
    }
  }

  // Player Alerts -------

  private Image imgPlayerAlert;
  private TextMeshProUGUI txtPlayerAlert;

  /// <summary>
  /// Number of distinct players who sent alerts since the players tray was last opened.
  /// </summary>
  private int alertCount;
  private List<Player> playerAlertsReceived;
  private Tweener alertCounterTween;

  /// <summary>
  /// Counts distinct senders only while the players tray is closed; a repeat from the same sender
  /// is ignored, so alerts from A, A, B show 2. The badge takes the latest sender's colour and pops
  /// in from zero scale.
  /// </summary>
  public void IncrementPlayerAlertCount(Player from) {
    if (UiManager.game.players.isTrayOpen) return;
    if (playerAlertsReceived.Contains(from)) return;
    playerAlertsReceived.Add(from);

    imgPlayerAlert.gameObject.SetActive(true);
    imgPlayerAlert.sprite = Assets.Get<Sprite>("alertPanel_" + from.idxColor);

    if (alertCounterTween != null) alertCounterTween.Kill();
    imgPlayerAlert.rectTransform.localScale = new Vector3(0, 0, 1);
    alertCounterTween = imgPlayerAlert.rectTransform.DOScale(1, Data.ani.game_playerAlertBubble.duration).SetCurve(Data.ani.game_playerAlertBubble, "scale", 0, false);

    alertCount++;
    txtPlayerAlert.text = alertCount.ToString();
  }


  // Reconnect handling
  private int lastReportedTime;
  /// <summary>
  /// Unity pause callback. On resume in an online game without a connection it starts reconnecting.
  /// On pause it saves offline games, hands on host duties, and pauses offline games for the device
  /// player.
  /// </summary>
  private void OnApplicationPause(bool isPause) {
    if (UiManager.current != this) return;
    if (!isPause && Config.SetupIsOnline && !NetworkManager.isConnected) {
      Debug.LogError("[OnApplicationFocus] We are offline, try to reconnect");
      Reconnect_Start();
    }

    if (isPause) {
      // Save game state if this is an offline game
      if (!Config.SetupIsOnline) GameManager.SaveGameState();
      LeaveResponsibilities();
      // Show pause during local multiplayer game
      if (!Config.SetupIsOnline) UiManager.game.pause.SetPause(GameManager.game.playerDevice, true);

    } else {
      // Resuming marks the game as running again.
      Settings.gameInProgress = true;
    }
  }

  /// <summary>
  /// On quit from the game screen, offline games are saved and host duties are handed on.
  /// </summary>
  private void OnApplicationQuit() {
    if (UiManager.current != this) return;
    if (!Config.SetupIsOnline) {
      GameManager.SaveGameState();
    }
    LeaveResponsibilities();
  }

  /// <summary>
  /// Clears the game-in-progress flag and, when this device hosts a joined game, has the network
  /// assign a new host.
  /// </summary>
  private void LeaveResponsibilities() {

    Debug.Log("[LeaveResponsibilities] Is Current Player: " + GameManager.game.player.isDevice + " | Is Current AI: " + GameManager.game.player.isAi);
    Settings.gameInProgress = false;

    if (GameManager.game != null && NetworkManager.isJoined && NetworkManager.isHost) {
      Debug.Log("[LeaveResponsibilities] About to Assign New Host");
      NetworkManager.AssignNewHost();
    }
  }

  // +------------------------------------------------------------------------------------------------+
  // |                                     CONNECTION HANDLING                                        |
  // +------------------------------------------------------------------------------------------------+

  public void Reconnect_Start() {
    // Only on the game screen: marks the game as not running, pauses it, and shows the
    // reconnecting popup, whose reject leads to a confirm-leave popup. It then starts auto-connect
    // to the last online game id and logs a reconnect event.
    Debug.Log("Reconnect_Start() isJoined: " + NetworkManager.isJoined);
    if (UiManager.current.state == Ui.eState.game) {

      Settings.gameInProgress = false;
      GameManager.isPaused = true;
      UiManager.overlay.popup.Open(UiModule_popup.eType.attention, false, true, Reconnect_OnConfirmButtonsSingle, Data.copy.popup_gameDroppedOutReconnectingPopup);
      AutoConnect_Setup(Settings.lastOnlineGameId, false);

      Data.tracking.t_Game_reconnect.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap, new Dimension[] {
        Dimension.Set(DimensionIndexes.USERID,          DTracking.UserID),
        Dimension.Set(DimensionIndexes.ISPREMIUM,       DTracking.IsPremium),
        Dimension.Set(DimensionIndexes.GAMEID,          DTracking.RoomID),
        Dimension.Set(DimensionIndexes.ISHOST,          DTracking.isHost),
        Dimension.Set(DimensionIndexes.PLAYERPOSITION,  DTracking.PlayerPosition)
      }, metrics: new Metric[] {
        Metric.Set(MetricIndexes.CARDCOUNT,             DTracking.CardCount),
        Metric.Set(MetricIndexes.TERRITORYCOUNT,        DTracking.CountryCount),
        Metric.Set(MetricIndexes.TROOPCOUNT,            DTracking.UnitCount),
        Metric.Set(MetricIndexes.TURNCOUNT,             DTracking.TurnsPassed)
      });
    }
  }

  /// <summary>
  /// Gives up on the game: leaves the session and goes home with the navigation stack reset.
  /// </summary>
  private void Reconnect_Cancel() {
    Debug.Log("Cancel Reconnect");
    Settings.gameInProgress = false;
    UiManager.overlay.spinner.Close(); // close previous spinner
    GameManager.session.Leave();
    UiManager.Goto(Ui.eState.home, animated: true, resetStack: true);
  }

  /// <summary>
  /// Replaces the reconnecting popup and spinner with the failed popup, which offers a retry or
  /// leaving.
  /// </summary>
  public void Reconnect_OnTimeout() {
    UiManager.overlay.popup.Close();
    UiManager.overlay.spinner.Close();
    UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, Reconnect_OnConfirmButtonsDouble, Data.copy.popup_gameDroppedOutReconnectingFailedPopup);
  }

  // ------------ Button callbacks ----------
  // popup to state that you can reconnect
  private void Reconnect_OnConfirmButtonsSingle(UiModule_popup.eResponse response) {
    // Only a reject reacts here, by asking for confirmation to leave.
    if (response == UiModule_popup.eResponse.reject) {
      UiManager.overlay.popup.Open(UiModule_popup.eType.attention, true, true, Reconnect_OnReConfirmResponse, Data.copy.popup_gameDroppedOutReconnectingPopupAreYouSure);
    }
  }

  // confirm you wish to reconnect if the reconnect failed
  private void Reconnect_OnConfirmButtonsDouble(UiModule_popup.eResponse response) {
    // Confirm retries from the start; any other response leaves the game.
    if (response == UiModule_popup.eResponse.confirm) {
      Reconnect_Start();
    } else {
      Reconnect_Cancel();
    }
  }

  // confirm you wish to switch to home menu even though you just wanted to reconnect
  private void Reconnect_OnReConfirmResponse(UiModule_popup.eResponse response) {
    // Confirm leaves; any other response restarts reconnecting, which shows the first popup again.
    if (response == UiModule_popup.eResponse.confirm) {
      Reconnect_Cancel();
    } else {
      Reconnect_Start();
    }
  }
}
