/*
 * Runs the pre-game lobby where up to six player slots are assembled for local, pass-and-play and
 * online games, and then starts the match. The slots live in listPlayers, and each slot's index
 * matches one of the six cloned rows in arrayUi. Adding, removing and randomising slots, and
 * network updates, all change listPlayers and then call UpdatePlayers, which redraws every row,
 * syncs room limits and refreshes the side buttons and cast mirror. Init must run once before
 * Enter. Enter rebuilds the default roster each time the screen opens. Starting goes through
 * OnNextButtonPressed, which either broadcasts via the static IWaitHost coroutine or fades
 * straight into a local game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Ui_settingsPlayers : Ui
{
    /// <summary>
    /// Same 4-second window that ValidateSideButtonVisibility uses (as a literal) before showing
    /// Back to an online player who has not joined yet.
    /// </summary>
    private const float timeWaitSafetyBackButtonVisible = 4f;

    public UiModule_lobbyFriendManager moduleFriendsManager;

    public UiModule_inviteFriends moduleInviteFriends;

    /// <summary>
    /// Six rows built by Setup; row j always shows listPlayers[j], so Remove and Randomise map a
    /// row back to its slot with Array.IndexOf.
    /// </summary>
    private UiSettingsPlayersUi[] arrayUi = new UiSettingsPlayersUi[6];

    /// <summary>
    /// Ordered roster of at most six slots, capped by Add. Slot 0 is treated as the local player
    /// offline, and online slots whose name is empty are rendered as waiting rows.
    /// </summary>
    public List<UiSettingsPlayersPlayer> listPlayers = new List<UiSettingsPlayersPlayer>();

    private GameObject sectionHost;

    private GameObject sectionJoined;

    private Button btnAddHuman;

    private Button btnAddRobot;

    private Button btnInvite;

    private TextMeshProUGUI txtShareKey;

    private GameObject[] gameModePanels;

    private TextMeshProUGUI txtSetup;

    private TextMeshProUGUI txtTimer;

    private TextMeshProUGUI txtCards;

    /// <summary>
    /// Cleared by Enter so that the first ValidateSideButtonVisibility call afterwards picks the
    /// initial hover focus once.
    /// </summary>
    private bool setInitialHoverFocus;

    /// <summary>
    /// Time.time at Enter; lets an online player who hasn't joined see Back once 4 seconds have
    /// passed.
    /// </summary>
    private float timeThisEntered;

    private CmpTicker playerTicker;

    /// <summary>
    /// Delayed leave started by OnBackButtonPressed for online non-hosts; Exit stops it.
    /// </summary>
    private IEnumerator lastILeaveGame;

    /// <summary>
    /// Static, so it outlives the screen instance's Exit; while it is non-null, UpdatePlayers and
    /// OnUpdatePlayers do nothing. It is cleared only in Enter and before a new start in
    /// OnNextButtonPressed.
    /// </summary>
    private static IEnumerator lastIWaitHost;

    /// <summary>
    /// Static handle to the pending fade into the game, replaced by FadeDelayedIntoGame and stopped
    /// by Enter and Exit.
    /// </summary>
    private static IEnumerator lastIFadeDelayedIntoGame;

    /// <summary>
    /// Holds the newest link of the self-restarting host-timeout check, so WaitForHost_Stop always
    /// stops the one that is currently scheduled.
    /// </summary>
    private IEnumerator lastIWaitForHostCheck;

    /// <summary>
    /// Realtime stamp when waiting for the host began; the 30-second countdown is measured from it.
    /// </summary>
    private float timeWaitForHost;

    private bool waitForHostShownInfoPopup;

    /// <summary>
    /// Lower bound handed to SetRoomMinMaxPlayers: robots plus online slots that already have a
    /// device id. Local humans and empty online slots are not counted. Example: host with device
    /// id, two empty online slots and one robot gives 2.
    /// </summary>
    private int countMinPlayers
    {
        get
        {
            int count = 0;
            foreach (UiSettingsPlayersPlayer player in listPlayers)
            {
                if (player.type == UiSettingsPlayersPlayer.eType.robot)
                {
                    count++;
                }
                else if (player.type == UiSettingsPlayersPlayer.eType.online && player.deviceId != string.Empty)
                {
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>
    /// Offline the local user always administers the lobby; online only a connected host does, so
    /// joined clients get read-only rows except their own.
    /// </summary>
    private bool isLocalAdmin
    {
        get
        {
            if (!Config.SetupIsOnline)
            {
                return true;
            }
            return NetworkManager.isConnected && NetworkManager.isHost;
        }
    }

    /// <summary>
    /// Players that would actually take part: every human and robot, plus online slots with a
    /// device id. Starting needs at least 3.
    /// </summary>
    private int countValidPlayers
    {
        get
        {
            int count = 0;
            for (int i = 0; i < listPlayers.Count; i++)
            {
                if (IsValidPlayer(i))
                {
                    count++;
                }
            }
            return count;
        }
    }

    public Ui_settingsPlayers()
        : base(eState.settingsPlayers, true, true)
    {
    }

    /// <summary>
    /// Order matters: the trays need the modules created just above, and Setup clones the player
    /// rows before any Enter can call UpdatePlayers.
    /// </summary>
    public override void Init()
    {
        base.Init();
        moduleFriendsManager = CreateModule<UiModule_lobbyFriendManager>("moduleFriendsManager");
        moduleInviteFriends = CreateModule<UiModule_inviteFriends>("moduleInviteFriends");
        AddTray(Ui_BaseTray.eTray.multiplayerFriendsLobbyFriendManager, moduleFriendsManager, show: true, moduleFriendsManager.go);
        AddTray(Ui_BaseTray.eTray.multiplayerFriendsInviteFriend, moduleInviteFriends, show: true, Ui_BaseTray.eTray.multiplayerFriendsLobbyFriendManager, moduleInviteFriends.go);
        sectionHost = Get<Transform>("sectionHost").gameObject;
        sectionJoined = Get<Transform>("sectionJoined").gameObject;
        btnAddHuman = Ui_BaseCore.Get<Button>(sectionHost, "btnAddHuman");
        (btnAddHuman as HoverButton).hover.selectedGraphic = btnAddHuman.GetComponent<Image>();
        // Adding a human plays both the add-human and add-robot sounds.
        btnAddHuman.onClick.AddListener(delegate
        {
            Add(isRobot: false);
            Data.audio.sfx_UiLobbyAddHuman.Play();
            Data.audio.sfx_UiLobbyAddRobot.Play();
        });
        btnAddRobot = Ui_BaseCore.Get<Button>(sectionHost, "btnAddRobot");
        (btnAddRobot as HoverButton).hover.selectedGraphic = btnAddRobot.GetComponent<Image>();
        btnAddRobot.onClick.AddListener(delegate
        {
            Add(isRobot: true);
            Data.audio.sfx_UiLobbyAddRobot.Play();
        });
        btnInvite = Ui_BaseCore.Get<Button>(sectionHost, "btnInvite");
        btnInvite.onClick.AddListener(OnClickInviteFriends);
        txtShareKey = Ui_BaseCore.Get<TextMeshProUGUI>(sectionHost, "bgGameID/txtShareKey");
        // Panel order is the game-mode index: Enter activates the panel whose index equals
        // (int)GameManager.gameMode.
        gameModePanels = new GameObject[3]
        {
            Ui_BaseCore.Get<Transform>(sectionJoined, "worldDomination").gameObject,
            Ui_BaseCore.Get<Transform>(sectionJoined, "secretMission").gameObject,
            Ui_BaseCore.Get<Transform>(sectionJoined, "capitals").gameObject
        };
        txtSetup = Ui_BaseCore.Get<TextMeshProUGUI>(sectionJoined, "txtSetup");
        txtTimer = Ui_BaseCore.Get<TextMeshProUGUI>(sectionJoined, "txtTimer");
        txtCards = Ui_BaseCore.Get<TextMeshProUGUI>(sectionJoined, "txtCards");
        playerTicker = Get<CmpTicker>("bgPlayers");
        if ((bool)playerTicker)
        {
            // The ticker is reset to 0 of 0; UpdatePlayers later sets its real value and maximum.
            playerTicker.Init(0, 0);
        }
        Setup();
        moduleInviteFriends.canAutoScroll = false;
    }

    public override void ChromecastConnected()
    {
        base.ChromecastConnected();
        UiChromecast.Goto(UiC.eState.settingsPlayers);
        UiChromecast.settingsPlayers.SetPlayers(listPlayers);
        UiChromecast.settingsPlayers.RefreshAvatars();
        UiChromecast.settingsPlayers.UpdateFromSettings();
        // Mode index is read back from the active panel: capitals gives 2, secret mission 1,
        // otherwise 0. The ticker string is current/max, e.g. "3/5".
        UiChromecast.settingsPlayers.UpdateInfo(null, gameModePanels[2].activeSelf ? 2 : (gameModePanels[1].activeSelf ? 1 : 0), txtSetup.text, txtTimer.text, txtCards.text, playerTicker.currentIndex + "/" + playerTicker.max, txtShareKey.text);
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        // Tears down everything this screen started; lastIWaitHost is left running so a host's
        // broadcast start can finish after leaving.
        base.Exit(stateNext, isCloseTray);
        UiManager.game.camera.StopSequence();
        UiSettingsPlayersUi[] uis = arrayUi;
        for (int i = 0; i < uis.Length; i++)
        {
            uis[i].Exit();
        }
        if (lastIFadeDelayedIntoGame != null)
        {
            Main.CoroutineStop(lastIFadeDelayedIntoGame);
            lastIFadeDelayedIntoGame = null;
        }
        if (lastILeaveGame != null)
        {
            StopCoroutine(lastILeaveGame);
            lastILeaveGame = null;
        }
        WaitForHost_Stop();
        UiManager.overlay.spinner.Close();
    }

    public override void Enter()
    {
        base.Enter();
        // Any fade or host-start still pending from an earlier visit is cancelled before the
        // roster is rebuilt.
        if (lastIFadeDelayedIntoGame != null)
        {
            Main.CoroutineStop(lastIFadeDelayedIntoGame);
            lastIFadeDelayedIntoGame = null;
        }
        if (lastIWaitHost != null)
        {
            Main.CoroutineStop(lastIWaitHost);
            lastIWaitHost = null;
        }
        setInitialHoverFocus = false;
        UiManager.overlay.title.Open(Data.copy.Ui_settingsPlayers_title);
        UiChromecast.Goto(UiC.eState.settingsPlayers);
        timeThisEntered = Time.time;
        // Fires shortly after the 4-second safety window so the Back button appears even if no
        // other event re-checks visibility.
        DOVirtual.DelayedCall(4.5f, delegate
        {
            ValidateSideButtonVisibility();
        });
        PackManager.Show(val: true);
        UiManager.game.camera.StartSequence();
        txtShareKey.text = string.Empty;
        // Any previous game is cleared; UpdatePlayers and OnUpdatePlayers return early while
        // GameManager.game is set.
        GameManager.ClearGame();
        playerTicker.Init(0, 0);
        listPlayers = new List<UiSettingsPlayersPlayer>();
        // A host alone in a fresh room gets four slots. The first takes the local player's
        // identity from Add; when Add assigns the online type, the other three stay empty as
        // waiting rows for joiners.
        if ((Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.onlineHost) && NetworkManager.isConnected && NetworkManager.players.Length == 1)
        {
            Clear();
            Add(isRobot: false);
            Add(isRobot: false);
            Add(isRobot: false);
            Add(isRobot: false);
        }
        else if (Config.setupGameType == Config.eGameSetupType.localSingle)
        {
            Clear();
            Add(isRobot: false);
            Add(isRobot: true);
            Add(isRobot: true);
        }
        else if (Config.setupGameType == Config.eGameSetupType.localGroup)
        {
            Clear();
            Add(isRobot: false);
            Add(isRobot: false);
            Add(isRobot: false);
        }
        else
        {
            // Joined clients start empty and receive the roster from the host.
            Clear();
        }
        for (int i = 0; i < gameModePanels.Length; i++)
        {
            gameModePanels[i].SetActive(i == (int)GameManager.gameMode);
        }
        OnUpdateMapSettings();
        sectionHost.SetActive(Config.setupGameType != Config.eGameSetupType.onlineJoin && Config.setupGameType != Config.eGameSetupType.friendsJoin);
        sectionJoined.SetActive(Config.setupGameType == Config.eGameSetupType.onlineJoin || Config.setupGameType == Config.eGameSetupType.friendsJoin);
        // This must run before the two position lines below, because they read
        // txtShareKey.isActiveAndEnabled, which depends on this parent being active.
        UiManager.SetUiGameObjectActive(txtShareKey.rectTransform.parent.gameObject, Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin);
        UiManager.SetUiGameObjectActive(btnAddHuman.gameObject, Config.setupGameType != Config.eGameSetupType.localSingle);
        UiManager.SetUiGameObjectActive(btnInvite.gameObject, Config.setupGameType == Config.eGameSetupType.friendsHost);
        // With the share key shown, the buttons sit at -325 and 325. Otherwise they sit at -175
        // and 175, and in single player the human button is hidden and the robot button is centred
        // at 0.
        btnAddHuman.GetComponent<RectTransform>().anchoredPosition = new Vector2((txtShareKey.isActiveAndEnabled ? (-325f) : (-175f)), 15f);
        btnAddRobot.GetComponent<RectTransform>().anchoredPosition = new Vector2((txtShareKey.isActiveAndEnabled ? 325f : ((Config.setupGameType != Config.eGameSetupType.localSingle) ? 175 : 0)), 15f);
        // Connected screens take the network path, which also syncs slots with the room; offline
        // screens hide Invite and just redraw.
        if (NetworkManager.isConnected)
        {
            OnUpdatePlayers();
        }
        else
        {
            btnInvite.gameObject.SetActive(value: false);
            UpdatePlayers();
        }
        // A client still connecting shows a spinner until it joins the room.
        if (Config.SetupIsOnline && NetworkManager.isConnected && !NetworkManager.isJoined)
        {
            UiManager.overlay.spinner.Open(showCancel: false, gotoMenuPressed: false, Data.copy.ui_spinner_multiplayer_joiningLobby);
        }
        hoverManager.SetFocus();
        ValidateSideButtonVisibility();
        // Game type label: single player, pass-and-play, both friends modes, otherwise online.
        Data.tracking.t_Game_Setup_Lobby.LogScreen(new Dimension[]
        {
            Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
            Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
            Dimension.Set(DimensionIndexes.GAMETYPE, Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player" : ((Config.setupGameType == Config.eGameSetupType.localGroup) ? "Pass & Play" : ((Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin) ? "Play Friends" : "Play Online")))
        }, null);
        UiManager.overlay.SetHelpVisible(Config.setupGameType != Config.eGameSetupType.friendsJoin && Config.setupGameType != Config.eGameSetupType.onlineJoin);
    }

    public void OnUpdateMapSettings()
    {
        // Only updates while the screen is active; the turn-time text is picked by using the enum
        // value of GameManager.turnTime as an index.
        if (isActive)
        {
            txtSetup.text = (GameManager.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy);
            txtTimer.text = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime];
            txtCards.text = ((!GameManager.isFixedCardValues) ? Data.copy.ecCardValue_progressive.copy : Data.copy.eCardValue_fixed.copy);
        }
    }

    public override void OnBackButtonPressed()
    {
        // A joined client in a room that has been closed, as IWaitHost does while the host starts,
        // only gets a spinner to wait for host instructions; a second press does not reopen it.
        if (Config.SetupIsOnline && NetworkManager.isJoined && NetworkManager.room != null && !NetworkManager.room.open && !NetworkManager.isHost)
        {
            if (!UiManager.overlay.spinner.IsOpen)
            {
                UiManager.overlay.spinner.Open(showCancel: true, gotoMenuPressed: true, Data.copy.spinner_awaitingHostInstructions);
            }
        }
        else if (Config.SetupIsOnline && NetworkManager.isConnected && !NetworkManager.isHost)
        {
            // Other online non-hosts get a spinner and leave 3 real seconds later through
            // ILeaveGame.
            UiManager.overlay.spinner.Open(showCancel: true, gotoMenuPressed: true, Data.copy.ui_lobby_leavingJoinedGame);
            lastILeaveGame = ILeaveGame(3f);
            StartCoroutine(lastILeaveGame);
        }
        else
        {
            LeaveGame();
        }
    }

    /// <summary>
    /// Handles the three connection states. If mid-join, it leaves the session and disconnects. If
    /// connected as host, it kicks every remote player and closes the room. Offline, only the UI is
    /// reset. It then navigates back to map settings offline or to the multiplayer games list
    /// online.
    /// </summary>
    private void LeaveGame()
    {
        Settings.ClearLastOnlineGame();
        if (NetworkManager.isOnline && !NetworkManager.isJoined)
        {
            Debug.Log("Disconnect from midway attempt to join");
            GameManager.session.Leave();
            NetworkManager.Disconnect();
        }
        else if (NetworkManager.isConnected)
        {
            GameManager.session.Leave();
            if (NetworkManager.isHost)
            {
                PhotonPlayer[] players = NetworkManager.players;
                foreach (PhotonPlayer photonPlayer in players)
                {
                    if (!photonPlayer.isLocal)
                    {
                        NetworkRisk.Lobby_Kick(photonPlayer.name);
                    }
                }
                NetworkManager.CloseRoom();
            }
        }
        UiSettingsPlayersUi[] uis = arrayUi;
        foreach (UiSettingsPlayersUi ui in uis)
        {
            // States 0 to 2 of every row are deactivated before navigating away.
            for (int j = 0; j < 3; j++)
            {
                ui.DeactivateState(j, true, false);
            }
        }
        if (!Config.SetupIsOnline)
        {
            UiManager.Goto(eState.settingsMap, playSfx: true, animate: true);
        }
        else
        {
            UiManager.Goto(eState.multiplayerGames, playSfx: true, animate: true);
        }
    }

    private IEnumerator ILeaveGame(float timeWait)
    {
        // Real seconds are used, so the delay holds regardless of time scale.
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeWait));
        LeaveGame();
    }

    public override void OnNextButtonPressed()
    {
        base.OnNextButtonPressed();
        // Silently refuses with fewer than 3 valid players; the Next button is normally hidden in
        // that case anyway.
        if (countValidPlayers < 3)
        {
            return;
        }
        if (Settings.isMaintenanceMode && NetworkManager.isConnected)
        {
            ShowMaintenanceModeError();
            return;
        }
        // Builds a game Player for each valid slot in slot order. Only slot 0 is flagged in
        // SetupHuman. An online slot is matched to the room member whose name equals its device
        // id; if none matches, it stays unconfigured.
        List<Player> gamePlayers = new List<Player>();
        for (int i = 0; i < listPlayers.Count; i++)
        {
            if (IsValidPlayer(i))
            {
                Player player = new Player(listPlayers[i].name);
                player.idxColor = listPlayers[i].idxColor;
                player.avatarIdx = listPlayers[i].avatarIdx;
                player.avatarUrl = listPlayers[i].avatarUrl;
                if (listPlayers[i].type == UiSettingsPlayersPlayer.eType.robot)
                {
                    player.SetupAi(listPlayers[i].botSkill);
                }
                else if (listPlayers[i].type == UiSettingsPlayersPlayer.eType.human)
                {
                    player.SetupHuman(i == 0);
                }
                else if (listPlayers[i].type == UiSettingsPlayersPlayer.eType.online)
                {
                    PhotonPlayer[] photonPlayers = NetworkManager.players;
                    foreach (PhotonPlayer photonPlayer in photonPlayers)
                    {
                        if (photonPlayer.name == listPlayers[i].deviceId)
                        {
                            player.SetupNet(photonPlayer);
                            break;
                        }
                    }
                }
                gamePlayers.Add(player);
            }
        }
        // Host path: at least two online humans are required. The start is then handed to the
        // static IWaitHost so it survives leaving this screen.
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            int onlineCount = 0;
            foreach (Player item in gamePlayers)
            {
                if (item.isOnline)
                {
                    onlineCount++;
                }
            }
            Debug.Log("Human online players: " + onlineCount);
            // Example: a host with three robots counts 1 online player, which shows the
            // not-enough-humans popup and aborts.
            if (onlineCount <= 1)
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, actionsBlock: true, escapeFocus: false, null, Data.copy.popup_gameNotEnoughHumanPlayers);
                return;
            }
            if (lastIWaitHost != null)
            {
                Main.CoroutineStop(lastIWaitHost);
                lastIWaitHost = null;
            }
            lastIWaitHost = IWaitHost(gamePlayers.ToArray());
            Main.CoroutineStart(lastIWaitHost);
            return;
        }
        // Pass-and-play also needs at least two non-AI players.
        if (Config.setupGameType == Config.eGameSetupType.localGroup)
        {
            int humanCount = 0;
            foreach (Player item2 in gamePlayers)
            {
                if (!item2.isAi)
                {
                    humanCount++;
                }
            }
            if (humanCount <= 1)
            {
                UiManager.overlay.popup.Open(UiModule_popup.eType.attention, actionsBlock: true, escapeFocus: false, null, Data.copy.popup_gameNotEnoughHumanPlayers);
                return;
            }
        }
        // Local games drop any leftover network connection before starting.
        if (NetworkManager.isConnected)
        {
            Debug.Log("Disconnect previous connection");
            NetworkManager.Disconnect();
        }
        Main.CoroutineStart(IFadeDelayedIntoGame(delegate
        {
            // The seed is 0 to 98, because Random.Range with ints excludes the maximum.
            GameManager.Start(UnityEngine.Random.Range(0, 99), usePhotonQueue: true, gamePlayers.ToArray());
            UiManager.game.announcement.Open(UiModule_announcement.eType.getReady, GameManager.game.player);
            UiManager.Goto(eState.game, playSfx: true, animate: false);
        }));
    }

    /// <summary>
    /// Closes and hides the room, so no one can join and joined clients see the awaiting-host
    /// spinner on Back. It hides the side buttons, waits 3 real seconds, sends the start with the
    /// final players, then reopens the room after another 5 seconds.
    /// </summary>
    private static IEnumerator IWaitHost(Player[] players)
    {
        NetworkManager.room.open = false;
        NetworkManager.room.visible = false;
        UiManager.current.SetBackButtonVisibility(v: false);
        UiManager.current.SetNextButtonVisibility(v: false);
        UiManager.overlay.spinner.Open(showCancel: true, gotoMenuPressed: true, Data.copy.ui_spinner_lobby_hostPreparingGame);
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(3f));
        NetworkRisk.Start(players);
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(5f));
        NetworkManager.room.open = true;
    }

    /// <summary>
    /// Public entry that cancels any pending fade before starting a new one, so only one fade
    /// callback can be pending through this path.
    /// </summary>
    public static void FadeDelayedIntoGame(Action OnFadeEndCall)
    {
        if (lastIFadeDelayedIntoGame != null)
        {
            Main.CoroutineStop(lastIFadeDelayedIntoGame);
            lastIFadeDelayedIntoGame = null;
        }
        lastIFadeDelayedIntoGame = IFadeDelayedIntoGame(OnFadeEndCall);
        Main.CoroutineStart(lastIFadeDelayedIntoGame);
    }

    private static IEnumerator IFadeDelayedIntoGame(Action OnFadeEndCall)
    {
        // When coming from a menu, a loading spinner shows for 0.7 s first. When already in the
        // game state, only the 0.1 s pause after starting the music remains.
        if (UiManager.current.state != eState.game)
        {
            UiManager.overlay.spinner.Open(showCancel: true, gotoMenuPressed: true, startBlocked: false, Data.copy.ui_spinner_lobby_loading);
            yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.7f));
        }
        Data.music.music_game.PlayMusic();
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.1f));
        // The callback is optional; null just ends the fade.
        OnFadeEndCall?.Invoke();
    }

    protected override void OnScreenTrayOpen(Ui_BaseTray.eTray tray)
    {
        // Help stays hidden while a tray covers the lobby; the side buttons are re-evaluated
        // because both depend on currentTray.
        UiManager.overlay.SetHelpVisible(v: false);
        ValidateSideButtonVisibility();
    }

    protected override void OnScreenTrayClosed(Ui_BaseTray.eTray tray)
    {
        UiManager.overlay.SetHelpVisible(v: true);
        ValidateSideButtonVisibility();
    }

    private void ValidateSideButtonVisibility()
    {
        // Only acts while this screen is current, since it drives the shared overlay buttons.
        if (!(UiManager.current != this))
        {
            if (NetworkManager.isConnected)
            {
                // Online, Back stays hidden until the room is joined or 4 seconds have passed
                // since Enter, and always while a tray is open.
                SetBackButtonVisibility(currentTray == Ui_BaseTray.eTray.none && (NetworkManager.isJoined || Time.time - timeThisEntered >= 4f));
            }
            else
            {
                SetBackButtonVisibility(currentTray == Ui_BaseTray.eTray.none);
            }
            // Next is shown only to the lobby admin with no tray open and at least 3 valid
            // players, which mirrors the check in OnNextButtonPressed.
            SetNextButtonVisibility(currentTray == Ui_BaseTray.eTray.none && isLocalAdmin && countValidPlayers >= 3);
            // The first focus goes to the first visible option: add human, then add robot, then
            // Next, and finally Back.
            if (!setInitialHoverFocus)
            {
                setInitialHoverFocus = true;
                if (btnAddHuman.IsActive())
                {
                    hoverManager.SetFocus(btnAddHuman, force: true);
                }
                else if (btnAddRobot.IsActive())
                {
                    hoverManager.SetFocus(btnAddRobot, force: true);
                }
                else if (UiManager.overlay.isNextVisible)
                {
                    hoverManager.SetFocus(UiManager.overlay.BtnNext, force: true);
                }
                else
                {
                    hoverManager.SetFocus(UiManager.overlay.BtnBack, force: true);
                }
            }
        }
    }

    protected override void Update()
    {
        base.Update();
        // Advances the lobby camera sequence that Enter started and Exit stops.
        UiManager.game.camera.UpdateSequence();
        for (int i = 0; i < arrayUi.Length; i++)
        {
            // Only waiting rows (empty online slots) animate their spinner.
            if (arrayUi[i].state == UiSettingsPlayersUi.eState.waiting)
            {
                arrayUi[i].UpdateSpinner();
            }
        }
    }

    /// <summary>
    /// Also pushes the new key to the cast mirror.
    /// </summary>
    public void UpdateShareKey(string key)
    {
        txtShareKey.text = key;
        UpdateChromecast();
    }

    public void OnUpdatePlayers()
    {
        // A host holding more room members than maxPlayers kicks each non-master member whose name
        // is not a device id in the roster, removes them on the server, rebroadcasts and redraws.
        // This runs before the screen guards below, so it also happens off-screen.
        if (NetworkManager.isHost && NetworkManager.players.Length > NetworkManager.room.maxPlayers)
        {
            PhotonPlayer[] players = NetworkManager.players;
            foreach (PhotonPlayer p in players)
            {
                List<string> deviceIds = new List<string>();
                foreach (UiSettingsPlayersPlayer player in listPlayers)
                {
                    if (player != null && player.deviceId != string.Empty)
                    {
                        deviceIds.Add(player.deviceId);
                    }
                }
                if (!p.isMasterClient && !deviceIds.Contains(p.name))
                {
                    Debug.Log("As Host, kicking out player: " + p.name + ", has he is not suipposed to be in the UI");
                    NetworkRisk.Lobby_Kick(p.name);
                    Data.serverApi.gameRemoveUser.Call(p.name);
                    if (NetworkManager.isConnected && NetworkManager.isHost)
                    {
                        NetworkRisk.Lobby_Update();
                    }
                    UpdatePlayers();
                }
            }
        }
        // The rest runs only on this screen, with no game running and no host start pending.
        if (UiManager.current.state != eState.settingsPlayers)
        {
            return;
        }
        if (GameManager.game != null)
        {
            return;
        }
        if (lastIWaitHost != null)
        {
            return;
        }
        if (NetworkManager.isConnected && NetworkManager.isJoined)
        {
            // A joined client with an empty roster has not heard from the host yet, so the
            // 30-second wait-for-host check starts; otherwise any wait is stopped.
            if (listPlayers.Count == 0 && !NetworkManager.isHost)
            {
                WaitForHost_Start();
            }
            else
            {
                WaitForHost_Stop();
                UiManager.overlay.spinner.Close();
            }
        }
        // Room members that have a userId custom property are reported to the friends manager as
        // already in the lobby.
        List<long> userIds = new List<long>();
        for (int j = 0; j < NetworkManager.players.Length; j++)
        {
            if (NetworkManager.players[j].customProperties.ContainsKey("userId"))
            {
                long userId = (long)NetworkManager.players[j].customProperties["userId"];
                userIds.Add(userId);
            }
        }
        UiManager.settingsPlayers.moduleFriendsManager.PlayersInLobbyChanged(userIds.ToArray());
        if (NetworkManager.room != null && NetworkManager.room.customProperties.ContainsKey("shareKey"))
        {
            UpdateShareKey((string)NetworkManager.room.customProperties["shareKey"]);
        }
        if (Config.SetupIsFriends && NetworkManager.isConnected && NetworkManager.isHost)
        {
            btnInvite.gameObject.SetActive(value: true);
        }
        else
        {
            btnInvite.gameObject.SetActive(value: false);
        }
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            List<string> playerNames = new List<string>();
            for (int k = 0; k < NetworkManager.players.Length; k++)
            {
                playerNames.Add(NetworkManager.players[k].name);
            }
            // Host sync, step one: online slots whose device id no longer matches any room member
            // are emptied back into waiting slots.
            for (int l = 0; l < listPlayers.Count; l++)
            {
                if (listPlayers[l].type == UiSettingsPlayersPlayer.eType.online && listPlayers[l].deviceId != string.Empty && !playerNames.Contains(listPlayers[l].deviceId))
                {
                    Debug.Log("A player has left the game!!! " + listPlayers[l].name);
                    listPlayers[l].name = string.Empty;
                    listPlayers[l].deviceId = string.Empty;
                    listPlayers[l].avatarIdx = 0;
                    listPlayers[l].avatarUrl = string.Empty;
                    listPlayers[l].serverSession = string.Empty;
                }
            }
            PhotonPlayer[] players = NetworkManager.players;
            // Step two: each room member without a slot takes the first empty online slot; members
            // beyond the free slots are left out.
            foreach (PhotonPlayer photonPlayer in players)
            {
                bool found = false;
                for (int m = 0; m < listPlayers.Count; m++)
                {
                    if (listPlayers[m].type == UiSettingsPlayersPlayer.eType.online && listPlayers[m].deviceId == photonPlayer.name)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    for (int n = 0; n < listPlayers.Count; n++)
                    {
                        if (listPlayers[n].type == UiSettingsPlayersPlayer.eType.online && listPlayers[n].deviceId == string.Empty)
                        {
                            listPlayers[n].idxColor = -1;
                            // deviceId is still empty here, so isPlayer is false and the slot gets
                            // the lowest free colour, e.g. 2 when colours 0 and 1 are taken.
                            listPlayers[n].idxColor = GetRandomColor(listPlayers[n].idxColor, !string.IsNullOrEmpty(listPlayers[n].deviceId));
                            listPlayers[n].GetPhotonData(photonPlayer);
                            break;
                        }
                    }
                }
            }
            // The reconciled roster is broadcast to clients after both passes.
            NetworkRisk.Lobby_Update();
        }
        UpdatePlayers();
    }

    private void WaitForHost_Start()
    {
        // Idempotent: a check already scheduled is kept, so the 30-second countdown is not
        // restarted by repeated updates.
        if (lastIWaitForHostCheck == null)
        {
            timeWaitForHost = Time.realtimeSinceStartup;
            waitForHostShownInfoPopup = false;
            lastIWaitForHostCheck = IIWaitForHostCheck();
            Main.CoroutineStart(lastIWaitForHostCheck);
        }
    }

    /// <summary>
    /// Every second while the roster is empty, it refreshes a countdown spinner from 30 s and
    /// reschedules itself. Example: 12.4 s elapsed leaves 17.6 s, shown as 18. Once less than 1 s
    /// remains, a client asks to become master client, and a host with others kicks them, hides the
    /// room and goes back. Any non-empty roster ends the wait.
    /// </summary>
    private IEnumerator IIWaitForHostCheck()
    {
        if (UiManager.current.state != eState.settingsPlayers)
        {
            yield break;
        }
        yield return UiManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1f));
        if (listPlayers.Count == 0)
        {
            float timeRemain = 30f - (Time.realtimeSinceStartup - timeWaitForHost);
            string nameHost = ((NetworkManager.room == null) ? string.Empty : RoomInfoExtentions.GetUsername(NetworkManager.room));
            UiManager.overlay.spinner.Open(showCancel: false, gotoMenuPressed: false, Data.copy.Ui_settingsPlayers_waitingForHost, Mathf.Max(0, Mathf.RoundToInt(timeRemain)));
            if (timeRemain >= 1f)
            {
                // The advisory popup naming the host is shown only once per wait.
                if (!waitForHostShownInfoPopup)
                {
                    waitForHostShownInfoPopup = true;
                    UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.Ui_settingsPlayers_hostNotRespondingAdvise, nameHost);
                }
                lastIWaitForHostCheck = IIWaitForHostCheck();
                Main.CoroutineStart(lastIWaitForHostCheck);
                yield break;
            }
            if (!NetworkManager.isHost)
            {
                Debug.Log("Terminate, Lets be the new host");
                PhotonNetwork.SetMasterClient(NetworkManager.player);
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
            }
            else if (NetworkManager.players.Length > 1)
            {
                Debug.Log("Terminate, Kick Everyone");
                PhotonPlayer[] players = NetworkManager.players;
                foreach (PhotonPlayer photonPlayer in players)
                {
                    if (!photonPlayer.isLocal)
                    {
                        NetworkRisk.Lobby_Kick(photonPlayer.name);
                    }
                }
                NetworkManager.room.visible = false;
                PhotonNetwork.networkingPeer.SendOutgoingCommands();
                WaitForHost_Stop();
                UiManager.Back();
                yield break;
            }
            // A host alone in the room keeps waiting; it is neither kicked nor sent back.
            lastIWaitForHostCheck = IIWaitForHostCheck();
            Main.CoroutineStart(lastIWaitForHostCheck);
        }
        else
        {
            WaitForHost_Stop();
        }
    }

    private void WaitForHost_Stop()
    {
        if (lastIWaitForHostCheck != null)
        {
            Main.CoroutineStop(lastIWaitForHostCheck);
            lastIWaitForHostCheck = null;
        }
        // Closes the spinner even when no check was running.
        UiManager.overlay.spinner.Close();
    }

    public void UpdateChromecast()
    {
        UiChromecast.settingsPlayers.SetMap(PackManager.pack);
        // The share key is sent only in the friends modes; other modes send an empty string.
        UiChromecast.settingsPlayers.UpdateInfo(null, gameModePanels[2].activeSelf ? 2 : (gameModePanels[1].activeSelf ? 1 : 0), txtSetup.text, txtTimer.text, txtCards.text, playerTicker.currentIndex + "/" + playerTicker.max, (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin) ? txtShareKey.text : string.Empty);
        UiChromecast.settingsPlayers.SetPlayers(listPlayers);
    }

    private void Setup()
    {
        // Row 0 comes from the scene. Five clones named player1 to player5 are placed under the
        // same parent to fill the six-entry arrayUi.
        GameObject gameObject = transform.Find("groupPlayers/player0").gameObject;
        arrayUi[0] = new UiSettingsPlayersUi(gameObject);
        for (int i = 0; i < arrayUi.Length - 1; i++)
        {
            GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
            gameObject2.transform.SetParent(gameObject.transform.parent, worldPositionStays: false);
            gameObject2.name = "player" + (i + 1);
            arrayUi[i + 1] = new UiSettingsPlayersUi(gameObject2);
        }
    }

    private void Add(bool isRobot)
    {
        // Adds are ignored once six slots exist.
        if (listPlayers.Count >= 6)
        {
            return;
        }
        UiSettingsPlayersPlayer uiSettingsPlayersPlayer = new UiSettingsPlayersPlayer();
        // Passing -1 with isPlayer false makes GetRandomColor scan from colour 0, giving the
        // lowest unused colour. The new slot is not in the list yet, so it does not block its own
        // colour.
        uiSettingsPlayersPlayer.idxColor = -1;
        uiSettingsPlayersPlayer.idxColor = GetRandomColor(uiSettingsPlayersPlayer.idxColor, isPlayer: false);
        if (isRobot)
        {
            uiSettingsPlayersPlayer.type = UiSettingsPlayersPlayer.eType.robot;
        }
        else if (NetworkManager.isConnected && Config.SetupIsOnline)
        {
            uiSettingsPlayersPlayer.type = UiSettingsPlayersPlayer.eType.online;
        }
        else
        {
            uiSettingsPlayersPlayer.type = UiSettingsPlayersPlayer.eType.human;
        }
        // The first slot always takes the local identity, overlaid with Photon data when
        // connected.
        if (listPlayers.Count == 0)
        {
            uiSettingsPlayersPlayer.SetLocalPhotonData();
            if (NetworkManager.isConnected && NetworkManager.player != null)
            {
                uiSettingsPlayersPlayer.GetPhotonData(NetworkManager.player);
            }
        }
        else if (isRobot || !Config.SetupIsOnline)
        {
            bool isMale;
            uiSettingsPlayersPlayer.avatarIdx = GetRandomAvatarIdx(uiSettingsPlayersPlayer, out isMale);
            uiSettingsPlayersPlayer.name = GetRandomName(isMale);
            uiSettingsPlayersPlayer.deviceId = string.Empty;
        }
        else
        {
            // Other online humans become empty waiting slots; UpdatePlayers shows them as waiting
            // because the name is empty.
            uiSettingsPlayersPlayer.name = string.Empty;
            uiSettingsPlayersPlayer.deviceId = string.Empty;
            uiSettingsPlayersPlayer.avatarIdx = 1;
        }
        if (isRobot)
        {
            // A robot takes the bot difficulty in force at the moment it is added.
            uiSettingsPlayersPlayer.botSkill = GameManager.botDifficulty;
        }
        listPlayers.Add(uiSettingsPlayersPlayer);
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            NetworkRisk.Lobby_Update();
        }
        UpdatePlayers();
    }

    /// <summary>
    /// The item must be one of the six rows and map to an existing slot. A filled online slot is
    /// also kicked from the room and removed on the server by user id before the slot is dropped;
    /// later slots shift up one row on redraw.
    /// </summary>
    public void Remove(UiSettingsPlayersUi item)
    {
        int index = Array.IndexOf(arrayUi, item);
        if (listPlayers[index].type == UiSettingsPlayersPlayer.eType.online && listPlayers[index].deviceId != string.Empty)
        {
            NetworkRisk.Lobby_Kick(listPlayers[index].deviceId);
            Data.serverApi.gameRemoveUser.Call(listPlayers[index].userId);
        }
        listPlayers.RemoveAt(index);
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            NetworkRisk.Lobby_Update();
        }
        UpdatePlayers();
    }

    public void Randomise(UiSettingsPlayersUi item)
    {
        int index = Array.IndexOf(arrayUi, item);
        // Only the admin or the slot's owner may randomise; everyone else just gets a redraw.
        if (isLocalAdmin || IsLocalPlayer(index))
        {
            // An owner's own slot keeps its name and avatar and only changes colour; other slots
            // get a new avatar and matching name.
            if (!IsLocalPlayer(index))
            {
                bool isMale;
                listPlayers[index].avatarIdx = GetRandomAvatarIdx(listPlayers[index], out isMale);
                listPlayers[index].name = GetRandomName(isMale);
            }
            // A slot with a device id may take a colour from a robot (see GetRandomColor);
            // otherwise it gets a free colour.
            listPlayers[index].idxColor = GetRandomColor(listPlayers[index].idxColor, !string.IsNullOrEmpty(listPlayers[index].deviceId));
            if (NetworkManager.isConnected && (NetworkManager.isHost || IsLocalPlayer(index)))
            {
                NetworkRisk.Lobby_Update();
            }
        }
        UpdatePlayers();
    }

    private void Clear()
    {
        listPlayers = new List<UiSettingsPlayersPlayer>();
        UpdatePlayers();
    }

    /// <summary>
    /// Central redraw. Every roster change ends here, but it is skipped off-screen, during a game,
    /// while a host start is pending, or when inactive.
    /// </summary>
    private void UpdatePlayers()
    {
        if (UiManager.current.state != eState.settingsPlayers)
        {
            return;
        }
        if (GameManager.game != null)
        {
            return;
        }
        if (lastIWaitHost != null)
        {
            return;
        }
        if (!isActive)
        {
            return;
        }
        int countActive = 0;
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            int countOnline = 0;
            for (int i = 0; i < listPlayers.Count; i++)
            {
                if (listPlayers[i].type == UiSettingsPlayersPlayer.eType.online)
                {
                    countOnline++;
                }
            }
            // A host sizes the room to its online slots and hides it when full. Example: 4 online
            // slots with 2 members stays visible; 4 members hides it.
            NetworkManager.room.maxPlayers = countOnline;
            if (NetworkManager.room.maxPlayers == NetworkManager.room.playerCount)
            {
                NetworkManager.room.visible = false;
            }
            else
            {
                NetworkManager.room.visible = true;
            }
        }
        for (int j = 0; j < 6; j++)
        {
            UiSettingsPlayersUi ui = arrayUi[j];
            if (j < listPlayers.Count)
            {
                UiSettingsPlayersPlayer player = listPlayers[j];
                if (player.type == UiSettingsPlayersPlayer.eType.online && player.name == string.Empty)
                {
                    ui.state = UiSettingsPlayersUi.eState.waiting;
                    ui.Setup(isLocalAdmin, editMode: false, j);
                }
                else
                {
                    ui.state = UiSettingsPlayersUi.eState.active;
                    // Rows are editable by the admin unless they are another device's online slot,
                    // and by their owner; remote online rows are read-only even for the host.
                    bool editMode = (isLocalAdmin && player.type != UiSettingsPlayersPlayer.eType.online) || IsLocalPlayer(j);
                    ui.Setup(isLocalAdmin, editMode, j, player);
                }
                if (ui.state == UiSettingsPlayersUi.eState.active)
                {
                    countActive++;
                }
            }
            else
            {
                ui.state = UiSettingsPlayersUi.eState.empty;
                ui.Setup(isLocalAdmin, editMode: false, j);
            }
        }
        // Room minimum is countMinPlayers, and maximum is every slot including local humans and
        // robots.
        NetworkManager.SetRoomMinMaxPlayers(countMinPlayers, listPlayers.Count);
        btnAddHuman.gameObject.SetActive(isLocalAdmin && Config.setupGameType != Config.eGameSetupType.localSingle);
        btnAddRobot.gameObject.SetActive(isLocalAdmin);
        ValidateSideButtonVisibility();
        if ((bool)playerTicker)
        {
            // The ticker shows filled slots over total slots, e.g. 3 of 5 when two online slots
            // are still waiting.
            playerTicker.SetValueAndMax(countActive, listPlayers.Count);
            if (UiChromecast.isConnected)
            {
                UiChromecast.settingsPlayers.UpdatePlayerTicker(countActive, listPlayers.Count);
            }
        }
        UpdateChromecast();
    }

    /// <summary>
    /// Walks back from idx to the nearest row that has a slot and an enabled remove button.
    /// Example: idx 5 with 3 slots where row 2 is removable focuses row 2's remove button; with
    /// none, focus falls back to Add Robot.
    /// </summary>
    private void UpdateHoverSelection(int idx)
    {
        while (idx >= 0 && (idx >= listPlayers.Count || !arrayUi[idx].removeEnabled))
        {
            idx--;
        }
        if (idx < 0)
        {
            hoverManager.SetFocus(btnAddRobot, force: true);
        }
        else
        {
            hoverManager.SetFocus(arrayUi[idx].btnRemove, force: true);
        }
    }

    private string GetRandomName(bool isMale)
    {
        if (isMale)
        {
            return Data.botNamesM.Random().name + " " + Data.botNamesSur.Random().name;
        }
        return Data.botNamesF.Random().name + " " + Data.botNamesSur.Random().name;
    }

    /// <summary>
    /// Candidates are avatar indices from 1 up whose pack is the current pack, minus those held by
    /// any slot. If none are free, a random index between the lowest and highest candidate is
    /// chosen when the current avatar is shared with a differently coloured slot or unset (0 or
    /// less); otherwise the current one is kept.
    /// </summary>
    private int GetRandomAvatarIdx(UiSettingsPlayersPlayer current, out bool isMale)
    {
        bool avatarShared = false;
        int minIdx = int.MaxValue;
        int maxIdx = int.MinValue;
        List<int> freeIdxs = new List<int>();
        for (int i = 1; i < Data.avatars.Length; i++)
        {
            if (Data.avatars[i].pack == PackManager.pack.pack)
            {
                freeIdxs.Add(i);
                if (i < minIdx)
                {
                    minIdx = i;
                }
                if (i > maxIdx)
                {
                    maxIdx = i;
                }
            }
        }
        foreach (UiSettingsPlayersPlayer player in listPlayers)
        {
            // A slot sharing the avatar but with a different colour must be another slot, since
            // current itself has the same colour.
            if (player.avatarIdx == current.avatarIdx && player.idxColor != current.idxColor)
            {
                avatarShared = true;
            }
            if (freeIdxs.Contains(player.avatarIdx))
            {
                freeIdxs.Remove(player.avatarIdx);
            }
        }
        int result;
        if (freeIdxs.Count > 0)
        {
            result = freeIdxs[UnityEngine.Random.Range(0, freeIdxs.Count)];
        }
        else if (avatarShared || current.avatarIdx <= 0)
        {
            result = UnityEngine.Random.Range(minIdx, maxIdx + 1);
        }
        else
        {
            result = current.avatarIdx;
        }
        isMale = Data.avatars[result].isMale;
        return result;
    }

    /// <summary>
    /// Builds a taken-colour table from every slot with a colour in 0 to 5, the caller's own
    /// included. If isPlayer is false, it scans six slots from 0 when idx is -1, or from a random
    /// start otherwise, and returns the first free one; with all taken, idx comes back unchanged.
    /// </summary>
    private int GetRandomColor(int idx, bool isPlayer)
    {
        int original = idx;
        bool[] used = new bool[6]
        {
            false,
            false,
            false,
            false,
            false,
            false
        };
        for (int i = 0; i < listPlayers.Count; i++)
        {
            if (listPlayers[i].idxColor >= 0 && listPlayers[i].idxColor < used.Length)
            {
                used[listPlayers[i].idxColor] = true;
            }
        }
        // Players start at a random colour. At each step they take a free colour, or, if slot
        // (step mod roster size) is a robot, swap: the robot receives the passed-in idx and the
        // player gets the robot's colour.
        if (isPlayer)
        {
            idx = UnityEngine.Random.Range(0, 6);
            for (int i = idx; i < idx + 6; i++)
            {
                int slot = i % 6;
                if (!used[slot])
                {
                    return slot;
                }
                slot = i % listPlayers.Count;
                if (listPlayers[slot].type == UiSettingsPlayersPlayer.eType.robot)
                {
                    idx = listPlayers[slot].idxColor;
                    listPlayers[slot].idxColor = original;
                    return idx;
                }
            }
        }
        else
        {
            idx = ((idx != -1) ? UnityEngine.Random.Range(0, 6) : 0);
            for (int i = idx; i < idx + 6; i++)
            {
                if (!used[i % 6])
                {
                    return i % 6;
                }
            }
        }
        return original;
    }

    /// <summary>
    /// Online, ownership means the slot's device id equals the local Photon player name; offline,
    /// slot 0 is the local player.
    /// </summary>
    private bool IsLocalPlayer(int idx)
    {
        if (NetworkManager.isConnected && Config.SetupIsOnline)
        {
            return listPlayers[idx].deviceId == NetworkManager.player.name;
        }
        return idx == 0;
    }

    /// <summary>
    /// Humans and robots always count; online slots count only once filled.
    /// </summary>
    private bool IsValidPlayer(int idx)
    {
        if (listPlayers[idx].type != UiSettingsPlayersPlayer.eType.human && listPlayers[idx].type != UiSettingsPlayersPlayer.eType.robot)
        {
            return listPlayers[idx].type == UiSettingsPlayersPlayer.eType.online && listPlayers[idx].deviceId != string.Empty;
        }
        return true;
    }

    private void OnClickInviteFriends()
    {
        Data.audio.sfx_UiSmallFooterButtons.Play();
        OpenTray(Ui_BaseTray.eTray.multiplayerFriendsLobbyFriendManager);
    }

    public override void HandleError(int errorCode)
    {
        // Error code 944 is swallowed here; every other code goes to the base handler.
        if (errorCode != 944)
        {
            base.HandleError(errorCode);
        }
    }

    public override void AndroidBackButton()
    {
        // Hardware back follows the same leave rules as the on-screen Back button.
        OnBackButtonPressed();
    }

    private void OnApplicationPause(bool isPause)
    {
    }

    public override void OnHelpPressed()
    {
        OnHelpFriendsManager();
    }

    /// <summary>
    /// Help runs as a chain of tooltips, each closing into the next: friends manager, add player,
    /// add robot, then game ID in friends-host games. Steps whose button is hidden are skipped.
    /// </summary>
    private void OnHelpFriendsManager()
    {
        if (!btnInvite.gameObject.activeSelf)
        {
            OnHelpAddPlayer();
        }
        else
        {
            UiManager.overlay.tooltip.Open(btnInvite.transform, Data.tooltip.tip_lobby_friendsManager, 0f, UiModule_tooltip.eEdge.top);
            UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpAddPlayer);
        }
    }

    private void OnHelpAddPlayer()
    {
        if (!btnAddHuman.gameObject.activeSelf)
        {
            OnHelpAddRobot();
            return;
        }
        // Hosts get the online wording for adding a player; all other setups get the offline one.
        if (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.onlineHost)
        {
            UiManager.overlay.tooltip.Open(btnAddHuman.transform, Data.tooltip.tip_lobby_addPlayer_online, 0f, UiModule_tooltip.eEdge.top);
        }
        else
        {
            UiManager.overlay.tooltip.Open(btnAddHuman.transform, Data.tooltip.tip_lobby_addPlayer_offline, 0f, UiModule_tooltip.eEdge.top);
        }
        UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpAddRobot);
    }

    private void OnHelpAddRobot()
    {
        UiManager.overlay.tooltip.Open(btnAddRobot.transform, Data.tooltip.tip_lobby_addRobot, 0f, UiModule_tooltip.eEdge.top);
        // The chain ends here except for a friends host, who also gets the game-ID tip.
        if (Config.setupGameType == Config.eGameSetupType.friendsHost)
        {
            UiManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpGameID);
        }
    }

    private void OnHelpGameID()
    {
        UiManager.overlay.tooltip.Open(Ui_BaseCore.Get<Transform>(sectionHost, "bgGameID"), Data.tooltip.ui_gameSelect_enterID_findGameHelp, 0f, UiModule_tooltip.eEdge.top);
    }
}
