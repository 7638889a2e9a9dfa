/*
 * Drives the in-game screen, from setup through each turn to exit. Init creates the modules and
 * the help and reconnection helpers, then registers the trays. Enter resets per-game timers and
 * flags, logs analytics, loads the map's country sheet and prepares platform input, the cast
 * display and the session; it then refreshes state and opens the status tray unless an
 * announcement is queued. OnUpdateState is the central refresh: it may check for game over, fans
 * out to every module, and decides the attack arrows and whether the attack tray opens. While the
 * screen is current, Update syncs time, watches inactivity, enforces the turn timer and logs
 * network traffic; Exit undoes the per-game state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using DG.Tweening;

public class GameScreen : BaseScreen
{
    #region Variables
    /// <summary>
    /// Latches the four-second warning so the sound plays once per turn; cleared again once
    /// timeLeft rounds above 4.
    /// </summary>
    private bool _hasStartedTurnCountdown;
    /// <summary>
    /// Whole-second Time.time of the last traffic report, so a ten-second boundary is reported once
    /// even across many frames.
    /// </summary>
    private int _timeLastReported;
    /// <summary>
    /// Time.time of the host's last time sync, used for a five-second throttle.
    /// </summary>
    private float _timeLastSynced;
    /// <summary>
    /// Time.time of the last stored online game, also throttled to five seconds.
    /// </summary>
    private float _timeLastStoredGameTimeActive;
    /// <summary>
    /// Set through SetOnNextButtonPressed, run after base handling, and cleared on Exit.
    /// </summary>
    private Action OnNextButtonPressedCallback;

    private GameInput _input;
    private GameUnits _units;
    private GameMap _map;
    private GameCards _cards;
    private GameAction _action;
    private GamePlayers _players;
    private GameSettings _settings;
    private GameStatus _status;
    private GameCamera _camera;
    private GameAnnouncement _announcement;
    private GameAttackTray _attackTray;
    private GameAttackPlayers _attackPlayers;
    private GameAttackDice _attackDices;
    private GameTutorial _tutorial;
    private GamePause _pause;
    private GameTimer _timer;
    private GameFooter _footer;
    private GameHelp _help;
    private GameReconnection _reconnection;

    #endregion Variables

    #region Base

    public GameScreen() : base(BaseScreen.eState.game, false, true) { }

    public GameInput input { get { return _input; } }
    public GameUnits units { get { return _units; } }
    public GameMap map { get { return _map; } }
    public GameCards cards { get { return _cards; } }
    public GameAction action { get { return _action; } }
    public GamePlayers players { get { return _players; } }
    public GameSettings settings { get { return _settings; } }
    public GameStatus status { get { return _status; } }
    public GameCamera camera { get { return _camera; } }
    public GameAnnouncement announcement { get { return _announcement; } }
    public GameAttackTray attackTray { get { return _attackTray; } }
    public GameAttackPlayers attackPlayers { get { return _attackPlayers; } }
    public GameAttackDice attackDices { get { return _attackDices; } }
    public GameTutorial tutorial { get { return _tutorial; } }
    public GamePause pause { get { return _pause; } }
    public GameTimer timer { get { return _timer; } }
    public GameFooter footer { get { return _footer; } }
    public GameReconnection reconnection { get { return _reconnection; } }
    private Texture2D _countrySheet;
    public Texture2D countrySheet { get { return _countrySheet; } }

    void OnApplicationFocus(bool isFocus)
    {
        // The editor reacts to focus changes and devices react to pause events, so only one of the
        // two handlers drives ManageApplicationPause in each environment.
        if (Platform.isEditor) ManageApplicationPause(!isFocus);
    }

    void OnApplicationPause(bool isPause)
    {
        if (!Platform.isEditor) ManageApplicationPause(isPause);
    }

    void OnApplicationQuit()
    {
        // Only acts while this screen is current; offline games save before giving up any host
        // role.
        if (UIManager.current != this) return;
        if (!Config.SetupIsOnline) GameManager.SaveGameState();
        LeaveResponsibilities();
    }
    

    public override void Init()
    {
        base.Init();


        // Every module must exist before the AddTray calls below, because those calls read each
        // module's go.
        _input = CreateModule<GameInput>(string.Empty);
        _units = CreateModule<GameUnits>("Units");
        _map = CreateModule<GameMap>("Map");
        _cards = CreateModule<GameCards>("Cards");
        _action = CreateModule<GameAction>("Action");
        _players = CreateModule<GamePlayers>("Players");
        _settings = CreateModule<GameSettings>("Settings");
        _status = CreateModule<GameStatus>("Status");
        _camera = CreateModule<GameCamera>(string.Empty);
        _announcement = CreateModule<GameAnnouncement>("Announcement");
        _attackTray = CreateModule<GameAttackTray>("Attack Tray");
        _attackPlayers = CreateModule<GameAttackPlayers>("Attack Players");
        _attackDices = CreateModule<GameAttackDice>("Attack Dice");
        _tutorial = CreateModule<GameTutorial>("Tutorial");
        _pause = CreateModule<GamePause>("Pause");
        _timer = CreateModule<GameTimer>("Progress Bar");
        _footer = CreateModule<GameFooter>("Footer");
        // Help and reconnection are plain objects rather than modules created through
        // CreateModule.
        _help = new GameHelp();
        _reconnection = new GameReconnection();
     
        // Status is registered with BaseTray.eTray.none in the slot where every other tray names
        // gameStatus.
        AddTray(BaseTray.eTray.gameStatus, _status, false, false, BaseTray.eTray.none, _status.go, isMoveVertical: true);
        AddTray(BaseTray.eTray.gameSettings, _settings, true, BaseTray.eTray.gameStatus, _settings.go);
        AddTray(BaseTray.eTray.gameCards, _cards, true, BaseTray.eTray.gameStatus, _cards.go);
        AddTray(BaseTray.eTray.gameAttackTray, _attackTray, false, BaseTray.eTray.gameStatus, _attackTray.go);
        AddTray(BaseTray.eTray.gamePlayers, _players, true, false, BaseTray.eTray.gameStatus, _players.go, isMoveVertical: true);
        AddTray(BaseTray.eTray.gameAnnouncement, _announcement, true, false, BaseTray.eTray.gameStatus, _announcement.go, isMoveVertical: false);
        AddTray(BaseTray.eTray.gamePause, _pause, true, true, BaseTray.eTray.gameStatus, _pause.go, isMoveVertical: false);
    }

    public override void OnNextButtonPressed()
    {
        base.OnNextButtonPressed();
        // The custom callback runs after the base handling.
        if (OnNextButtonPressedCallback != null) OnNextButtonPressedCallback();
    }

    public override void Enter()
    {
        base.Enter();

        // _timeLastSynced at zero lets the first host sync fire once Time.time passes 5, while
        // storing the current time delays the first online-game store by five seconds.
        _timeLastReported = 0;
        _timeLastSynced = 0;
        _timeLastStoredGameTimeActive = Time.time;
        Settings.gameInProgress = true;
        Settings.newsHasPlayedGame = true;
        hoverManager.DisableFreezeAll();

        //analytics
        Data.tracking.t_Game.LogScreen(new[] {
                Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
                Dimension.Set(DimensionIndexes.GAMETYPE, Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player" :
                                                        Config.setupGameType == Config.eGameSetupType.localGroup ? "Pass & Play" :
                                                        Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin ? "Play Friends" :
                                                        (Config.setupGameType == Config.eGameSetupType.onlineHost || Config.setupGameType == Config.eGameSetupType.onlineJoin) ? "Play Online" :
                                                        "Tutorial"),
                Dimension.Set(DimensionIndexes.GAMEID, (Config.setupGameType == Config.eGameSetupType.localSingle || Config.setupGameType == Config.eGameSetupType.localGroup) ? string.Empty : NetworkManager.room != null ? NetworkManager.room.name : "Unknown")
        });

        if (Settings.isTutorialGame)
        {
            // Tutorial progress starts fresh for each tutorial game.
            DTutorial.ResetAllTutorials();
        }

        LoadCountrySheet();

        // Continents start hidden, which also makes status help skip the continent-bonus text.
        PackManager.map.isShowContinents = false;

        if (Platform.isTvOS)
        {
            // tvOS starts hovering the country nearest the screen point (640, 360) and focuses the
            // map button; Android and iOS hide that button instead.
            _input.countryHover = _input.GetClosestCountryScreen(new Vector2(640.0f, 360.0f), Vector2.zero);
            hoverManager.SetFocus(Get<HoverButtonGameMap>("Map Button"), true);
        }
        else if (Platform.isAndroid || Platform.isIOS)
        {
            Get<HoverButtonGameMap>("Map Button").gameObject.SetActive(false);
        }

        UIManager.overlay.spinner.Close();

        SetNextButtonVisibility(false);
        SetBackButtonVisibility(false);

#region  Chromecast
        UIManagerCast.Goto(BaseScreenCast.eState.game);
        PackManager.Show(true);
        _camera.Reset();
        UIManagerCast.game.SetPlayers();

#endregion Chromecast
        // Online games do not start the session here.
        if(!Config.SetupIsOnline) GameManager.session.Start();

        // An unlimited turn time has no progress bar.
        if (GameManager.turnTime == GameManager.eTurnTime.unlimited)
        {
            _timer.Hide();
        }
        else
        {
            _timer.Show();
        }

        // State is refreshed before any tray opens, so modules show current data.
        OnUpdateState();
        Data.music.music_game.PlayMusic();

        // Reset the touch time so we can see InactiveWarning works as expected
        foreach(Player player in GameManager.players)
        {
            player.timeLastTouch = Time.unscaledTime;
        }

        // A queued announcement takes over, and the status tray and footer are not opened here.
        if (UIManager.game.announcement.CheckQueue()) return;
        OpenTray(BaseTray.eTray.gameStatus);
        _footer.ShowFooter();
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);

        // Any open tray is closed by switching to none.
        if (currentTray != BaseTray.eTray.none) OpenTray(BaseTray.eTray.none);

        // So that nations will be grey when not on the Game Screen
        if (Platform.isTvOS && PackManager.map != null)
        {
            foreach (Country country in PackManager.map.countries)
            {
                country.hovered = false;
            }
        }

        // Cleared so a callback from this game cannot fire after leaving the screen.
        OnNextButtonPressedCallback = null;

        UIManagerCast.Goto(BaseScreenCast.eState.idle);

        _footer.HideFooter();
        Settings.isTutorialGame = false;
        _timeLastSynced = 0f;
        _timeLastStoredGameTimeActive = 0f;
        // Avatars are unloaded and automation cleared for every player, so the next game starts
        // with no player automated; unused assets are released afterwards.
        foreach (AvatarRing avatarRing in GetComponentsInChildren<AvatarRing>()) avatarRing.UnloadAvatar();
        foreach (Player p in GameManager.players) p.IsAutomated = false;
        _players.ClearAllianceButtons();

        Resources.UnloadUnusedAssets();
    }

    public override void AndroidBackButton()
    {
        // The back button works through a priority chain: pause, announcement, attack tray, units
        // panel, selection, then quit.
        if (currentTray == BaseTray.eTray.gamePause)
        {
            // In a joined network game only the player who paused may resume.
            if (NetworkManager.isJoined && UIManager.game.pause.pausedPlayer != GameManager.game.devicePlayer) return;
            UIManager.game.pause.OnClickResume();
        }
        else if (currentTray == BaseTray.eTray.gameAnnouncement) return;
        else if (_attackTray.isTrayOpen)
        {
            // An attack cannot be cancelled while the dice sequence runs.
            if (_attackDices.isInSequence == false)
            {
                _input.Clear();
                CloseAllAttackUi();
                OnUpdateState();
            }
        }
        else if (_units.isOpen)
        {
            _units.CloseIfOptional();
        }
        else if (_input.selectionCount > 0 )
        {
            _input.Clear();
            CloseAllAttackUi();
            OnUpdateState();
        }
        else _settings.OnQuitClick();
    }

    public override void ChromecastConnected()
    {
        base.ChromecastConnected();

        UIManagerCast.Goto(BaseScreenCast.eState.game);
        UIManagerCast.game.OnChromecastConnected();

        // Was the game already paused when we connect?
        if (currentTray == BaseTray.eTray.gamePause) UIManagerCast.game.GamePaused(_pause.pausedPlayer);
    }

    public override void OnHelpPressed()
    {
        _help.ProcessHelpClick();
    }

    public override void Reconnect_Succeeded()
    {
        // The mode is initialised before the base reconnect handling runs.
        GameManager.InitializeMode();
        base.Reconnect_Succeeded();
    }

    public void SetOnNextButtonPressed(Action callback)
    {
        OnNextButtonPressedCallback = callback;
    }

    #endregion Base

    #region Game Specific

    public void OnUpdateState()
    {
        // Nothing refreshes until the screen is active and the game, current player and device
        // player all exist.
        if (!isActive || GameManager.game == null || GameManager.game.player == null || GameManager.game.devicePlayer == null) return;

        // Game over is checked on the host, on the device's own turn, with one network player, or
        // when the device owns no countries.
        if (NetworkManager.isHost || GameManager.game.player.isDevice || NetworkManager.players.Length == 1 || GameManager.game.devicePlayer.countriesOwn.Length == 0)
        {
            GameManager.CheckGameOver();
        }

        // While the units panel is open, modules and arrows are left as they are.
        if (_units.isOpen) return;

        _players.OnUpdateState();
        _cards.OnUpdateState();
        _camera.OnUpdateState();
        _input.OnUpdateState();
        _map.OnUpdateState();
        _status.OnUpdateState();
        _attackTray.OnUpdateState();
        _timer.OnUpdateState();
        _footer.OnUpdateState();

        PackManager.map.OnUpdate();
        UIManagerCast.game.OnUpdateState(false);

        // In combat on the device's turn, one selected country shows linked arrows from it and two
        // show battle arrows between attacker and target; outside that case both arrow sets are
        // hidden.
        if (GameManager.game.player.isDevice && GameManager.game.mode == GameControl.eMode.combat && _input.selectionCount >= 1 && !UIManager.gameEnd.isProcessingEnd)
        {
            if (_input.selectionCount == 1)
            {
                UIManager.game.action.TriggerArrows(true, false, _input.selectedCountries[0]);
                _attackPlayers.arrowsLinked.SetupArrows(_input.selectedCountries[0]);
                _attackPlayers.arrowsBattle.SetupArrowsHide();
            }
            else if (_input.selectionCount == 2)
            {
                UIManager.game.action.TriggerArrows(true, false, _input.selectedCountries[0], _input.selectedCountries[1]);
                _attackPlayers.arrowsBattle.SetupArrows(_input.selectedCountries[0], _input.selectedCountries[1]);
                _attackPlayers.arrowsLinked.SetupArrowsHide();
            }
        }
        else 
        {
            _attackPlayers.arrowsBattle.SetupArrowsHide();
            _attackPlayers.arrowsLinked.SetupArrowsHide();
        }

        // The attack tray opens by itself once the device player in combat has two countries
        // selected, as long as neither the tray nor the dice are already showing.
        if (GameManager.game.player == GameManager.game.devicePlayer && GameManager.game.mode == GameControl.eMode.combat && _input.selectionCount == 2 && !(_attackTray.isTrayOpen && _attackTray.go.activeSelf) && !_attackDices.isVisible)
        {
            // No room available to display the attack tray
             if(_timer.timeRemaining <= 1f) return;

            // Skip attack tray due to AI we may still making a decision (in which case the Attack Tray gets buggy)
            if(Config.SetupIsOnline && NetworkRisk.inactivityWarningState == true) return;

            UIManager.game.OpenTray(BaseTray.eTray.gameAttackTray);
        }
    }

    public void OnPhotonPlayerLost(PhotonPlayer photonPlayerLost)
    {
        // Lost players are only handled while this screen is current.
        if (UIManager.current != this) return;

        if (UIManager.current == this)
        {
            foreach (Player player in GameManager.players)
            {
                if (player.photonPlayer == photonPlayerLost)
                {
                    // If the lost player was the one who paused, the game is unpaused on behalf of
                    // the device player.
                    if (_pause.isTrayOpen && _pause.pausedPlayer == player) _pause.SetPause(GameManager.game.devicePlayer, false);
                    break;
                }
            }
        }

        if (NetworkManager.isHost) 
        {
            // The host refreshes after a half-second delay through DOTween, which also runs the
            // game-over check.
            DOVirtual.DelayedCall(0.5f, UIManager.game.OnUpdateState);
        }
    }

    public void ForceCloseAllUi()
    {
        if (_units.isOpen) _units.ForceClose();

        // Clearing a selection also clears arrows and selection visuals, refreshes state, and lets
        // the attack tray decide whether to close.
        if (UIManager.game.input.selectionCount > 0) 
        {
            _input.Clear();
            _action.TriggerArrowsClear(false);
            _action.TriggerSelectionClear(true);
            OnUpdateState();
            _attackTray.CheckIfCloseTray();
        }

        CloseAllAttackUi();
    }
 
    public void CloseAllAttackUi()
    {
        // All three attack panels are force-closed no matter which one is showing.
        _attackTray.ForceClose();
        _attackDices.ForceClose();
        _attackPlayers.ForceClose();

        // Need to crush this back into place because a player might be highlighted
        if (Platform.isTvOS && EventSystem.current.currentSelectedGameObject != GetComponentInChildren<HoverButtonGameMap>().gameObject)
        {
            hoverManager.SetFocus(GetComponentInChildren<HoverButtonGameMap>(), true);
        }
    }

    public void PlayCharacter(Player player, DAvatar.AvatarAnimationType type)
    {
        // A player with avatarIdx -1 is skipped completely, including the network and cast calls.
        if (player.avatarIdx == -1) return;
        // Only the device whose turn it is broadcasts the animation in a network game.
        if(NetworkRisk.isNetGame && GameManager.game.player.isDevice) NetworkRisk.PlayCharacterAnim(player, type);

        // Only the animations of the current tray are played.
        if (currentTray == BaseTray.eTray.gamePlayers) PlayCharacterAnimation(_players.characterAnimations, player, type);
        if (currentTray == BaseTray.eTray.gameStatus) PlayCharacterAnimation(_status.avatar.Animation(), player, type);
        if (currentTray == BaseTray.eTray.gameAttackTray) PlayCharacterAnimation(_attackPlayers.characterAnimations, player, type);
        // Always play the chromecast animation if required: the chromecast itself will validate all the rules
        if(UIManagerCast.isConnected) UIManagerCast.game.SetPlayerAnimation(player, type);
    }

    public void SetHelpVisible(bool visible)
    {
        UIManager.overlay.SetHelpVisible(visible);
    }

    #endregion Game Specific

    #region Update

    protected override void Update()
    {
        base.Update();

        // Per-frame checks run only while a game exists and this screen is the current state.
        if (GameManager.game != null && IsCurrentState())
        {
            CheckSyncTimes();
            CheckPlayerInactivity();
            CheckTurnTime();
            CheckPhotonTraffic();
        }
    }

    /// <summary>
    /// Loads the map's texture from Resources under the map id plus "_sheet".
    /// </summary>
    private void LoadCountrySheet()
    {
        // No country sheet, lets load it
        if(_countrySheet == null && GameManager.game != null)
        {
            _countrySheet = (Texture2D)Resources.Load(PackManager.map.id + "_sheet");
        }
        // We are leaving a country (not loading a game for |the first time|) lets check that we unload the last one before loading the new one
        else if (_countrySheet.name.Split(new char[] { '_' }, 1)[0] != PackManager.map.id)
        {
            // Ditch the old country
            Resources.UnloadAsset(_countrySheet);    
            // Load the new country
            _countrySheet = (Texture2D)Resources.Load(PackManager.map.id + "_sheet"); 
        }
    }

    private void PlayCharacterAnimation(CharacterAnimation[] animations, Player player, DAvatar.AvatarAnimationType type)
    {
        foreach (CharacterAnimation animation in animations) PlayCharacterAnimation(animation, player, type);
    }

    private bool PlayCharacterAnimation(CharacterAnimation animation, Player player, DAvatar.AvatarAnimationType type)
    {
        // Only active animations whose AvatarColor matches the player's idxColor play; the array
        // overload ignores the returned flag.
        if (animation.gameObject.activeSelf && player.idxColor == (int)animation.AvatarColor)
        {
            animation.PlayRandomAnimation(type);
            return true;
        }
        return false;
    }

    private void ManageApplicationPause(bool isPause)
    {
        if (UIManager.current != this)
        {
            return;
        }
        
        // Pausing acts only outside the editor: offline games save and pause for the device
        // player, and both kinds give up the host role.
        if (isPause)
        {
            if (!Platform.isEditor)
            {
                // Game local always updates the pause status
                if (!Config.SetupIsOnline) GameManager.SaveGameState();
                LeaveResponsibilities();
                if (!Config.SetupIsOnline) UIManager.game.pause.SetPause(GameManager.game.devicePlayer, true);
            }
        }
        else
        {
            // Force reconnection whenever possible
            if (Config.SetupIsOnline && !NetworkManager.isConnected)
            {
                Debug.LogError("[ManageApplicationPause] We are offline, try to reconnect");
                _reconnection.Start();
            }

            Settings.gameInProgress = true;
        }
    }

    private void LeaveResponsibilities()
    {
        // Host hand-over happens only for the host of a joined room with a game running.
        Settings.gameInProgress = false;

        if (GameManager.game != null && NetworkManager.isJoined && NetworkManager.isHost)
        {
            NetworkManager.AssignNewHost();
        }
    }

    private void CheckSyncTimes()
    {
        // Host to update the running time
        if (NetworkManager.isJoined && NetworkManager.isHost && GameManager.game.timeLeft > 0 && Time.time - _timeLastSynced > 5)
        {
            _timeLastSynced = Time.time;
            NetworkRisk.SyncTime();
        }

        // Local device to update the running time
        if (NetworkManager.isJoined && GameManager.game != null && GameManager.players.Length > 0 && Time.time - _timeLastStoredGameTimeActive > 5)
        {
            Settings.StoreLastOnlineGame();
            _timeLastStoredGameTimeActive = Time.time;
        }
    }

    private void CheckPlayerInactivity()
    {
        // Check if a player was afk
        if (NetworkManager.isHost)
        {
            float timeAlert = Config.multiplayerAutomateNormal_AlertExecute.x;
            float timeExecute = Config.multiplayerAutomateNormal_AlertExecute.y;
            // Manual claiming uses its own thresholds instead of the normal ones.
            if (GameManager.game.mode == GameControl.eMode.claim && GameManager.isAutoSetup == false)
            {
                timeAlert = Config.multiplayerAutomateManualClaim_AlertExecute.x;
                timeExecute = Config.multiplayerAutomateManualClaim_AlertExecute.y;
            }

            // The warning goes out once per player, when both the turn's elapsed time and the
            // player's inactive time reach the alert threshold; spectators are exempt. With (20,
            // 40), a player idle since the turn began is warned at 20 s and automated at 40 s.
            if (GameManager.game.timePassed >= timeAlert && !GameManager.game.player.hasSendInactiveWarning && (GameManager.game.player.TimeInactive >= timeAlert) && !GameManager.game.player.isSpectator)
            {
                GameManager.game.player.hasSendInactiveWarning = true;
                NetworkRisk.SendInactivityMessage(GameManager.game.player, timeExecute);
            }

            if (GameManager.game.timePassed >= timeExecute && !GameManager.game.player.IsAutomated && (GameManager.game.player.TimeInactive >= timeExecute) && !GameManager.game.player.isSpectator)
            {
                GameManager.game.player.IsAutomated = true;
            }
        }
    }

    private void CheckTurnTime()
    {
        // Turn timer has run out
        if (GameManager.game.timeLeft <= 0)
        {
            // Game has ended
            if (GameManager.IsGameOver()) return;

            // Force this player to skip
            bool forceThisPlayer = GameManager.game.player.isDevice;

            // Force the AI player's turn to skip when this device controls the bots
            bool botByAdmin = GameManager.game.player.isAi && (NetworkManager.isHost || !NetworkManager.isJoined);

            if (forceThisPlayer || botByAdmin)
            {
                Debug.Log("Time is up: its player device or this is AdminBot, isDevice: " + forceThisPlayer + ", isBotByAdmin:" + botByAdmin + ", timeLeft: " + GameManager.game.timeLeft);
                GameManager.game.ForceNext();
            }
            else if (NetworkManager.isHost && GameManager.game.timePassed >= GameManager.GetTurnTimeSeconds() + 3f)
            {
                Debug.Log("Time is up: The Admin waited long enough, lets force skip to the next player");
                GameManager.game.ForceNext();
            }
        }
        // 4 seconds left on the turn time, play the countdown
        else if (Mathf.RoundToInt(GameManager.game.timeLeft) == 4 && !_hasStartedTurnCountdown)
        {
            _hasStartedTurnCountdown = true;
            Data.audio.sfx_GameTimeWarning.Play();
        }
        else if (_hasStartedTurnCountdown && Mathf.RoundToInt(GameManager.game.timeLeft) > 4)
        {
            _hasStartedTurnCountdown = false;
        }
    }

    private void CheckPhotonTraffic()
    {
        // Record the Photon timings
        if ((Platform.isRelease && Platform.isDevelopment) || (Platform.isEditor || Platform.isDevelopment) )
        {
            // At Time.time 20.3 the value is 20, which is divisible by 10, so it reports once and
            // records 20; later frames in that second match the record and are skipped.
            if ((int)Time.time % 10 == 0 && (int)Time.time != _timeLastReported)
            {
                _timeLastReported = (int)Time.time;
                // Gaps above 2000 ms in dispatching or sending are logged as errors, then the
                // statistics are reset for the next window.
                if (PhotonNetwork.networkingPeer.TrafficStatsGameLevel.LongestDeltaBetweenDispatching > 2000)
                { 
                    Debug.LogError("Photon Dispatching(> 2000ms): " + PhotonNetwork.networkingPeer.TrafficStatsGameLevel.LongestDeltaBetweenDispatching);
                }

                if (PhotonNetwork.networkingPeer.TrafficStatsGameLevel.LongestDeltaBetweenSending > 2000)
                {
                   Debug.LogError("Photon Sending(> 2000ms): " + PhotonNetwork.networkingPeer.TrafficStatsGameLevel.LongestDeltaBetweenSending);
                }

                PhotonNetwork.networkingPeer.TrafficStatsReset();
            }
        }
    }

    #endregion Update
}
