/*
 * Runs the pre-game player lobby. An ordered list of PlayerSelectInfo entries (listPlayers) is
 * shown through a fixed pool of row widgets (arrayUi), and UpdatePlayers re-renders the rows, the
 * player ticker, room limits and the cast screen after each change. Entries come from the add
 * buttons or from per-setup presets in Enter. When hosting online, OnUpdatePlayers clears the
 * slots of players who left, fills empty online slots with newcomers, and broadcasts through
 * NetworkRisk.Lobby_Update. OnNextButtonPressed turns valid entries into Player objects and fixes
 * duplicate colours. It then either runs the host's static start coroutine or fades into a local
 * game. A joined non-host with no entries polls for the host for about 30 seconds, then asks to
 * become master client.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System;
using DG.Tweening;

public class PlayerSelectScreen : BaseScreen
{
    /// <summary>
    /// Seconds after Enter before the back button may appear while connected but not yet joined.
    /// Enter also schedules one extra visibility check at this value plus 0.5, that is 4.5 s.
    /// </summary>
    private const float timeWaitSafetyBackButtonVisible = 4;

    public MultiplayerLobbyFriendManager moduleFriendsManager;
    public MultiplayerInviteFriends moduleInviteFriends;

    private GameObject sectionHost;		//host game
    private GameObject sectionGameInfo;	//displayed during a join game
    private Button btnAddHuman;
    private Button btnAddRobot;
    private Button btnInvite;
    private TextMeshProUGUI txtShareKey;
    private RectTransform _shareKeyContainer;
    private Image gameModeBackground;
    private Image gameModeShadow;
    private TextMeshProUGUI gameModeLabel;

    private TextMeshProUGUI txtSetup;   	//"-" when joining game
    private TextMeshProUGUI txtTimer;	    //"-" when joining game
    private TextMeshProUGUI txtCards;	    //"-" when joining game
    private TextMeshProUGUI txtDifficulty;  //"-" when joining game

    /// <summary>
    /// Vertical placement depends on the setup type: Enter sets y 47 for joining clients and 168
    /// otherwise.
    /// </summary>
    private RectTransform _groupPlayers;

    /// <summary>
    /// One row per possible player, all built by Setup. Row i always shows listPlayers[i] when that
    /// entry exists. Remove and Randomise rely on this when they map a row back to its entry with
    /// Array.IndexOf.
    /// </summary>
    private PlayerSelectItem[] arrayUi = new PlayerSelectItem[GameManager.PLAYERS_MAX];
    /// <summary>
    /// Add caps it at GameManager.PLAYERS_MAX entries. Enter and Clear replace it with a new list
    /// instead of emptying it. Empty online slots stay in the list with an empty deviceId.
    /// </summary>
    public List<PlayerSelectInfo> listPlayers = new List<PlayerSelectInfo>();
    /// <summary>
    /// Lets ValidateSideButtonVisibility choose the initial focus only once per visit; Enter resets
    /// it.
    /// </summary>
    private bool setInitialHoverFocus = false;

    /// <summary>
    /// Shows filled rows over total slots, e.g. 3 filled out of 4 slots.
    /// </summary>
    private Ticker playerTicker;

    /// <summary>
    /// Time.time at the last Enter. It is compared with timeWaitSafetyBackButtonVisible to decide
    /// whether a connected, not-yet-joined client may go back.
    /// </summary>
    private float timeThisEntered;
    /// <summary>
    /// Pending delayed leave started by the back button; Exit stops it.
    /// </summary>
    private IEnumerator lastILeaveGame;
    /// <summary>
    /// Static host start sequence. While it is non-null, OnUpdatePlayers and UpdatePlayers return
    /// early. IWaitHost never resets it; Enter or a later start does.
    /// </summary>
    private static IEnumerator lastIWaitHost;
    /// <summary>
    /// Static fade into the game, kept here so FadeDelayedIntoGame can replace a running fade and
    /// Enter/Exit can cancel it.
    /// </summary>
    private static IEnumerator lastIFadeDelayedIntoGame;

    /// <summary>
    /// Latest scheduled host-wait poll. Non-null means polling is active, and WaitForHost_Start
    /// then does nothing.
    /// </summary>
    private IEnumerator lastIWaitForHostCheck;
    /// <summary>
    /// Time.realtimeSinceStartup when polling began, the origin of the 30-second countdown.
    /// </summary>
    private float timeWaitForHost;
    /// <summary>
    /// Makes sure the host-not-responding popup is shown only once per polling run.
    /// </summary>
    private bool waitForHostShownInfoPopup;

    public PlayerSelectScreen() : base(eState.settingsPlayers, true, true) { }

    /// <summary>
    /// Wires the trays, UI references and button handlers once. It must run before Enter, Update
    /// and Exit, which use these fields and arrayUi without null checks.
    /// </summary>
    public override void Init()
    {
        base.Init();

        moduleFriendsManager = CreateModule<MultiplayerLobbyFriendManager>("moduleFriendsManager");
        moduleInviteFriends = CreateModule<MultiplayerInviteFriends>("moduleInviteFriends");

        AddTray(BaseTray.eTray.multiplayerFriendsLobbyFriendManager, moduleFriendsManager, true, moduleFriendsManager.go);
        AddTray(BaseTray.eTray.multiplayerFriendsInviteFriend, moduleInviteFriends, true, BaseTray.eTray.multiplayerFriendsLobbyFriendManager, moduleInviteFriends.go);

        sectionHost = Get<Transform>("sectionHost").gameObject;
        sectionGameInfo = Get<Transform>("Game Info").gameObject;
        _groupPlayers = Get<RectTransform>("groupPlayers");

        btnAddHuman = BaseCore.Get<Button>(sectionHost, "btnAddHuman");
        (btnAddHuman as HoverButton).hover.selectedGraphic = btnAddHuman.GetComponent<Image>();
        btnAddHuman.onClick.AddListener(() => { Add(false); Data.audio.sfx_UiLobbyAddHuman.Play(); Data.audio.sfx_UiLobbyAddRobot.Play(); });
        btnAddRobot = BaseCore.Get<Button>(sectionHost, "btnAddRobot");
        (btnAddRobot as HoverButton).hover.selectedGraphic = btnAddRobot.GetComponent<Image>();
        btnAddRobot.onClick.AddListener(() => { Add(true); Data.audio.sfx_UiLobbyAddRobot.Play(); });
        btnInvite = BaseCore.Get<Button>(sectionHost, "btnInvite");
        btnInvite.onClick.AddListener(OnClickInviteFriends);

        _shareKeyContainer = BaseCore.Get<RectTransform>(sectionHost, "bgGameID");
        txtShareKey = BaseCore.Get<TextMeshProUGUI>(sectionHost, "bgGameID/txtShareKey");
        gameModeBackground = BaseCore.Get<Image>(sectionGameInfo, "gameMode/top");
        gameModeShadow = BaseCore.Get<Image>(sectionGameInfo, "gameMode");
        gameModeLabel = BaseCore.Get<TextMeshProUGUI>(sectionGameInfo, "gameMode/top/text");

        txtSetup = BaseCore.Get<TextMeshProUGUI>(sectionGameInfo, "Details/Setup/Value");
        txtTimer = BaseCore.Get<TextMeshProUGUI>(sectionGameInfo, "Details/Timer/Value");
        txtCards = BaseCore.Get<TextMeshProUGUI>(sectionGameInfo, "Details/Cards/Value");
        txtDifficulty = BaseCore.Get<TextMeshProUGUI>(sectionGameInfo, "Details/Difficulty/Value");

        // The ticker lookup is guarded here. Enter calls Init(0, 0) again on every visit to reset
        // it.
        playerTicker = Get<Ticker>("bgPlayers");
        if (playerTicker)
        {
            playerTicker.Init(0, 0);
        }

        // Builds all PLAYERS_MAX rows so that every arrayUi slot is filled before any update
        // iterates over it.
        Setup();
        moduleInviteFriends.canAutoScroll = false;
    }

    /// <summary>
    /// Pushes the whole current lobby state to a newly connected cast screen. The ticker text is
    /// built as "current/max", e.g. "3/4".
    /// </summary>
    public override void ChromecastConnected()
    {
        base.ChromecastConnected();

        UIManagerCast.Goto(BaseScreenCast.eState.settingsPlayers);
        UIManagerCast.settingsPlayers.SetPlayers(listPlayers);
        UIManagerCast.settingsPlayers.RefreshAvatars();
        UIManagerCast.settingsPlayers.UpdateFromSettings();
        UIManagerCast.settingsPlayers.UpdateInfo(null, (int)GameManager.gameMode, txtSetup.text, txtTimer.text, txtCards.text, playerTicker.currentIndex + "/" + playerTicker.max, txtShareKey.text, txtDifficulty.text);
    }

    /// <summary>
    /// Tears down per-visit activity: the camera sequence, each row, the fade and leave coroutines,
    /// host-wait polling and the spinner. lastIWaitHost is not stopped here, so a host start
    /// sequence already under way keeps running after the screen is left.
    /// </summary>
    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);

        UIManager.game.camera.StopSequence();

        foreach (PlayerSelectItem item in arrayUi)
        {
            item.Exit();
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

        UIManager.overlay.spinner.Close();
    }

    /// <summary>
    /// Resets per-visit state, seeds default entries for the setup type, lays out host or join
    /// controls, then syncs from the network when connected or renders the local list otherwise.
    /// </summary>
    public override void Enter()
    {
        base.Enter();

        // Leftover coroutines from an earlier visit are cleared first. A non-null lastIWaitHost
        // would make every later UpdatePlayers call return without drawing.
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

        UIManager.overlay.title.Open(Data.copy.Ui_settingsPlayers_title);
        UIManagerCast.Goto(BaseScreenCast.eState.settingsPlayers);

        timeThisEntered = Time.time;
        // The third argument makes the delayed call ignore time scale. The back button can then
        // appear once the 4 s window has passed, even if no other event triggers a check.
        DOVirtual.DelayedCall(timeWaitSafetyBackButtonVisible + 0.5f, ValidateSideButtonVisibility, true);

        PackManager.Show(true);
        UIManager.game.camera.StartSequence();

        txtShareKey.text = string.Empty;

        // UpdatePlayers draws nothing while GameManager.game is non-null, so this runs before any
        // Add below.
        GameManager.ClearGame();

        playerTicker.Init(0, 0);

        listPlayers = new List<PlayerSelectInfo>();

        // Presets by setup type. An online or friends host alone in the room gets four slots:
        // Add(false) makes online slots while connected, and only the first is filled with the
        // local player. Single player gets one human and two robots. Pass and play gets three
        // humans. Joining clients start empty and wait for the host's data.
        if ((Config.setupGameType == Config.eGameSetupType.onlineHost || Config.setupGameType == Config.eGameSetupType.friendsHost) && NetworkManager.isConnected && NetworkManager.players.Length == 1)
        {
            Clear();
            Add(false);
            Add(false);
            Add(false);
            Add(false);
        }
        else if (Config.setupGameType == Config.eGameSetupType.localSingle)
        {
            Clear();
            Add(false);
            Add(true);
            Add(true);
        }
        else if (Config.setupGameType == Config.eGameSetupType.localGroup)
        {
            Clear();
            Add(false);
            Add(false);
            Add(false);
        }
        else
        {
            Clear();
        }

        // Joining clients cannot see the host's settings yet, so the details show "-". Everyone
        // else reads them from GameManager.
        if (Config.setupGameType == Config.eGameSetupType.onlineJoin || Config.setupGameType == Config.eGameSetupType.friendsJoin)
        {
            gameModeShadow.Hide();

            txtSetup.text = "-";
            txtTimer.text = "-";
            txtCards.text = "-";
            txtDifficulty.text = "-";
        }
        else
        {
            OnUpdateMapSettings();
        }

        // The host controls are hidden for joiners. The share key appears only in friends modes,
        // the add-human button is hidden in single player, and the invite button appears only for
        // a friends host.
        sectionHost.SetActive(Config.setupGameType != Config.eGameSetupType.onlineJoin && Config.setupGameType != Config.eGameSetupType.friendsJoin);
        UIManager.SetUiGameObjectActive(txtShareKey.rectTransform.parent.gameObject, Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin);
        UIManager.SetUiGameObjectActive(btnAddHuman.gameObject, Config.setupGameType != Config.eGameSetupType.localSingle);
        UIManager.SetUiGameObjectActive(btnInvite.gameObject, Config.setupGameType == Config.eGameSetupType.friendsHost);

        // isActiveAndEnabled reflects the parent activation set just above. With the share key
        // shown, the add buttons sit at -290 and 290 on either side of it. Otherwise they sit at
        // -140 and 140. In single player, add-human is hidden and the robot button is centred at
        // 0.
        btnAddHuman.GetComponent<RectTransform>().anchoredPosition = new Vector2(txtShareKey.isActiveAndEnabled ? -290 : -140, 15);
        btnAddRobot.GetComponent<RectTransform>().anchoredPosition = new Vector2(txtShareKey.isActiveAndEnabled ? 290 : Config.setupGameType != Config.eGameSetupType.localSingle ? 140 : 0, 15);

        // Joiners have no host section, so the rows move up to y 47 and the buttons to y 15. Hosts
        // and local games use 168 for the rows and 202 for the buttons.
        if (Config.setupGameType == Config.eGameSetupType.onlineJoin || Config.setupGameType == Config.eGameSetupType.friendsJoin)
        {
            _groupPlayers.SetY(47);
            btnAddHuman.GetComponent<RectTransform>().SetY(15);
            btnAddRobot.GetComponent<RectTransform>().SetY(15);
            _shareKeyContainer.SetY(15);
        }
        else
        {
            _groupPlayers.SetY(168);
            btnAddHuman.GetComponent<RectTransform>().SetY(202);
            btnAddRobot.GetComponent<RectTransform>().SetY(202);
            _shareKeyContainer.SetY(218);
        }

        // When connected, the list is reconciled with the room through OnUpdatePlayers. Offline
        // there is nothing to invite to, so the invite button is hidden and the local list is
        // drawn directly.
        if (NetworkManager.isConnected)
        {
            OnUpdatePlayers();
        }
        else
        {
            btnInvite.gameObject.SetActive(false);
            UpdatePlayers();
        }

        // Connected to an online service but not yet inside a room: a non-closable spinner covers
        // the lobby until joining completes.
        if (Config.SetupIsOnline && NetworkManager.isConnected && !NetworkManager.isJoined)
        {
            UIManager.overlay.spinner.Open(false, false, Data.copy.ui_spinner_multiplayer_joiningLobby);
        }

        // Focus is cleared so that the ValidateSideButtonVisibility call below can choose a new
        // initial focus, since setInitialHoverFocus was reset above.
        hoverManager.SetFocus(null, false);

        ValidateSideButtonVisibility();

        // The game-type dimension maps localSingle to "Single Player", localGroup to "Pass &
        // Play", friends host or join to "Play Friends", and any other type to "Play Online".
        Data.tracking.t_Game_Setup_Lobby.LogScreen(new[] { Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()), Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()), Dimension.Set(DimensionIndexes.GAMETYPE, Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player" : Config.setupGameType == Config.eGameSetupType.localGroup ? "Pass & Play" : Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin ? "Play Friends" : "Play Online") });

        // Joining clients get no help button, because the help chain points at host-only buttons.
        UIManager.overlay.SetHelpVisible(Config.setupGameType != Config.eGameSetupType.friendsJoin && Config.setupGameType != Config.eGameSetupType.onlineJoin);

    }


    //Events
    public void OnUpdateMapSettings()
    {
        if (isActive)
        {
            gameModeShadow.Show();
            Config.SetGameModeColour(gameModeBackground, GameManager.gameMode);
            gameModeLabel.text = Data.copy["eGameMode_" + Enum.GetName(typeof(GameManager.eGameMode), GameManager.gameMode)].copy;
            gameModeLabel.outlineColor = Config.GetGameModeOutlineColor(GameManager.gameMode);
            txtSetup.text = GameManager.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy;
            txtTimer.text = Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime];
            txtCards.text = GameManager.isFixedCardValues ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy;
            txtDifficulty.text = Data.copy["eAiDifficulty_" + GameManager.botDifficulty.ToString()].copy;
        }
    }


    //Buttons
    public override void OnBackButtonPressed()
    {
        //if the game has been created but we havn't joined yet, dont leave the window, but show something instead
        if (Config.SetupIsOnline && NetworkManager.isJoined && NetworkManager.room != null && !NetworkManager.room.open && !NetworkManager.isHost)
        {
            if (!UIManager.overlay.spinner.IsOpen)
            {
                UIManager.overlay.spinner.Open(true, true, Data.copy.spinner_awaitingHostInstructions);
            }
        }
        else if (Config.SetupIsOnline && NetworkManager.isConnected && !NetworkManager.isHost)
        {
            UIManager.overlay.spinner.Open(true, true, Data.copy.ui_lobby_leavingJoinedGame);
            // Kept in lastILeaveGame so that Exit can cancel the delayed leave if the screen
            // changes first.
            lastILeaveGame = ILeaveGame(3f);
            StartCoroutine(lastILeaveGame);
        }
        else
        {
            LeaveGame();
        }
    }

    /// <summary>
    /// Forgets the saved online game, then leaves the network in one of two ways. A client caught
    /// midway through joining leaves and disconnects. A connected client leaves the session; if it
    /// is the host, it also kicks every remote player by name and closes the room. Finally it
    /// resets each row's states 0 to 2 and returns to map settings offline or to the multiplayer
    /// games list online.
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
                foreach (PhotonPlayer player in NetworkManager.players)
                {
                    if (!player.isLocal)
                    {
                        NetworkRisk.Lobby_Kick(player.name);
                    }
                }

                NetworkManager.CloseRoom();
            }
        }

        foreach (PlayerSelectItem item in arrayUi)
        {
            for (int e = 0; e < 3; e++)
            {
                item.DeactivateState(e, true, false);
            }
        }

        if (!Config.SetupIsOnline)
        {
            UIManager.Goto(BaseScreen.eState.settingsMap, true, true);
        }
        else
        {
            UIManager.Goto(BaseScreen.eState.multiplayerGames, true, true);
        }
    }

    /// <summary>
    /// Waits in real seconds, so a paused time scale does not delay the leave.
    /// </summary>
    private IEnumerator ILeaveGame(float timeWait)
    {
        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(timeWait));
        LeaveGame();
    }

    /// <summary>
    /// Starting needs at least 3 valid entries: humans, robots, and online slots that hold a device
    /// id. For example, four online slots with two filled plus one robot counts as 3. Maintenance
    /// mode blocks only connected starts.
    /// </summary>
    public override void OnNextButtonPressed()
    {
        base.OnNextButtonPressed();

        if (countValidPlayers < 3)
        {
            return;
        }

        if (Settings.isMaintenanceMode && NetworkManager.isConnected)
        {
            ShowMaintenanceModeError();
            return;
        }

        // Empty online slots are skipped, so Player order follows the filled entries. The human
        // flag passed to SetupHuman is true only for list index 0. An online entry whose device id
        // matches no Photon player name is still added, but without SetupNet.
        List<Player> players = new List<Player>();

        for (int i = 0; i < listPlayers.Count; i++)
        {
            if (!IsValidPlayer(i))
            {
                continue;
            }

            Player player = new Player(listPlayers[i].name);

            player.idxColor = listPlayers[i].idxColor;
            player.avatarIdx = listPlayers[i].avatarIdx;
            player.avatarUrl = listPlayers[i].avatarUrl;

            if (listPlayers[i].type == PlayerSelectInfo.eType.robot)
            {
                player.SetupAI(listPlayers[i].botType, listPlayers[i].botSkill);
            }
            else if (listPlayers[i].type == PlayerSelectInfo.eType.human)
            {
                player.SetupHuman((i == 0));
            }
            else if (listPlayers[i].type == PlayerSelectInfo.eType.online)
            {
                foreach (PhotonPlayer photonPlayer in NetworkManager.players)
                {
                    if (photonPlayer.name == listPlayers[i].deviceId)
                    {
                        player.SetupNet(photonPlayer);
                        break;
                    }
                }
            }

            players.Add(player);
        }



        // Resolves duplicate or missing colours before any game is created, so every player leaves
        // here with a distinct colour while one of the six remains.
        ValidateColors(ref players);

        // The host counts online players, including itself. With one or none, a not-enough-humans
        // popup is shown instead of starting. Otherwise any earlier start sequence is replaced by
        // a new IWaitHost run.
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            NetworkRisk.StartConfirmationPhase();

            int countPlayersWhoShouldConfirm = 0;

            foreach (Player player in players)
            {
                if (player.isOnline)
                {
                    countPlayersWhoShouldConfirm++;
                }
            }

            if (countPlayersWhoShouldConfirm <= 1)
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, Data.copy.popup_gameNotEnoughHumanPlayers);
            }
            else
            {
                if (lastIWaitHost != null)
                {
                    Main.CoroutineStop(lastIWaitHost);
                    lastIWaitHost = null;
                }

                lastIWaitHost = IWaitHost(players.ToArray());
                Main.CoroutineStart(lastIWaitHost);
            }
        }
        else
        {
            // Pass and play needs at least two non-AI players, so one human plus robots is
            // rejected here.
            if (Config.setupGameType == Config.eGameSetupType.localGroup)
            {
                int countLocalPlayers = 0;
                foreach (Player player in players)
                {
                    if (!player.isAi)
                    {
                        countLocalPlayers++;
                    }
                }

                if (countLocalPlayers <= 1)
                {
                    UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, false, null, Data.copy.popup_gameNotEnoughHumanPlayers);
                    return;
                }
            }

            // A local start drops any leftover network connection first.
            if (NetworkManager.isConnected)
            {
                NetworkManager.Disconnect();
            }

            // Started directly rather than through FadeDelayedIntoGame, so
            // lastIFadeDelayedIntoGame does not hold this run. The seed is drawn from the whole
            // int range, with the upper bound excluded.
            Main.CoroutineStart(IFadeDelayedIntoGame(() =>
            {
                GameManager.Start(UnityEngine.Random.Range(int.MinValue, int.MaxValue), true, players.ToArray());

                UIManager.game.announcement.Open(GameAnnouncement.eType.getReady, GameManager.game.player);
                UIManager.Goto(BaseScreen.eState.game, true, false);
                GameManager.GameStarted();
            }));
        }
    }

    /// <summary>
    /// The first pass keeps each colour 0 to 5 for the first player holding it. Later duplicates
    /// and out-of-range values such as -1 are collected. Those players then receive the leftover
    /// colours in ascending order. Example: colours [2, 2, -1] become [2, 0, 1]. Once the six
    /// colours run out, the remaining players keep their value.
    /// </summary>
    private void ValidateColors(ref List<Player> players)
    {
        List<int> colours = new List<int> { 0, 1, 2, 3, 4, 5 };
        List<Player> playersWithoutColours = new List<Player>();

        foreach (Player player in players)
        {
            if (colours.Contains(player.idxColor))
            {
                colours.Remove(player.idxColor);
            }
            else
            {
                playersWithoutColours.Add(player);
            }
        }

        if (playersWithoutColours.Count > 0)
        {
            foreach (Player playerWithoutColour in playersWithoutColours)
            {
                if (colours.Count > 0)
                {
                    playerWithoutColour.idxColor = colours[0];
                    colours.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Runs statically through Main, so it outlives the screen. It closes and hides the room and
    /// hides back and next, then shows the preparing spinner. After 3 real seconds it starts the
    /// networked game, and after 5 more it reopens the room. It leaves lastIWaitHost set, which
    /// keeps lobby updates inert until it is cleared.
    /// </summary>
    private static IEnumerator IWaitHost(Player[] players)
    {
        NetworkManager.room.open = false;
        NetworkManager.room.visible = false;

        UIManager.current.SetBackButtonVisibility(false);
        UIManager.current.SetNextButtonVisibility(false);

        UIManager.overlay.spinner.Open(true, true, Data.copy.ui_spinner_lobby_hostPreparingGame);
        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(3));
        NetworkRisk.Start(players);
        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(5));
        NetworkManager.room.open = true;
    }

    /// <summary>
    /// Entry point for callers outside this screen. A fade already running is stopped first, so at
    /// most one tracked fade callback is pending.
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

    /// <summary>
    /// The loading spinner and the 0.7 s delay are skipped when the game screen is already current.
    /// Music starts, and after another 0.1 real seconds the callback runs if one was given.
    /// </summary>
    private static IEnumerator IFadeDelayedIntoGame(Action OnFadeEndCall)
    {
        if (UIManager.current.state != eState.game)
        {
            UIManager.overlay.spinner.Open(true, true, false, Data.copy.ui_spinner_lobby_loading);
            yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.7f));
        }

        Data.music.music_game.PlayMusic();

        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(0.1f));

        if (OnFadeEndCall != null)
        {
            OnFadeEndCall();
        }
    }

    /// <summary>
    /// Back and next both require currentTray to be none, so opening a tray hides them through this
    /// re-check, along with help.
    /// </summary>
    protected override void OnScreenTrayOpen(BaseTray.eTray tray)
    {
        UIManager.overlay.SetHelpVisible(false);
        ValidateSideButtonVisibility();
    }

    protected override void OnScreenTrayClosed(BaseTray.eTray tray)
    {
        UIManager.overlay.SetHelpVisible(true);
        ValidateSideButtonVisibility();
    }

    /// <summary>
    /// Acts only while this screen is current, because it is also reached from a delayed call and
    /// from network events. When connected, back needs no open tray and either a joined room or 4 s
    /// since Enter. Next needs no tray, local admin rights and at least 3 valid players. On the
    /// first call of a visit, focus goes to the first of add-human, add-robot, next or back that is
    /// visible.
    /// </summary>
    private void ValidateSideButtonVisibility()
    {
        if (UIManager.current != this)
            return;

        if (NetworkManager.isConnected)
        {
            SetBackButtonVisibility(currentTray == BaseTray.eTray.none && (NetworkManager.isJoined || Time.time - timeThisEntered >= timeWaitSafetyBackButtonVisible));
        }
        else
        {
            SetBackButtonVisibility((currentTray == BaseTray.eTray.none));
        }

        SetNextButtonVisibility((currentTray == BaseTray.eTray.none) && isLocalAdmin && countValidPlayers >= 3);

        if (!setInitialHoverFocus)
        {
            setInitialHoverFocus = true;

            if (btnAddHuman.IsActive())
            {
                hoverManager.SetFocus(btnAddHuman, true);
            }
            else if (btnAddRobot.IsActive())
            {
                hoverManager.SetFocus(btnAddRobot, true);
            }
            else if (UIManager.overlay.isNextVisible)
            {
                hoverManager.SetFocus(UIManager.overlay.BtnNext, true);
            }
            else
            {
                hoverManager.SetFocus(UIManager.overlay.BtnBack, true);
            }
        }
    }

    /// <summary>
    /// Advances the lobby camera every frame. Only rows in the waiting state animate their spinner.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        UIManager.game.camera.UpdateSequence();

        for (int i = 0; i < arrayUi.Length; i++)
        {
            if (arrayUi[i].state == PlayerSelectItem.eState.waiting)
            {
                arrayUi[i].UpdateSpinner();
            }
        }
    }

    /// <summary>
    /// Also refreshes the cast screen, which shows the key only in friends modes.
    /// </summary>
    public void UpdateShareKey(string key)
    {
        txtShareKey.text = key;
        UpdateChromecast();
    }

    /// <summary>
    /// Called on Enter when connected and on network changes. A host whose room holds more players
    /// than its maxPlayers first kicks every non-master player whose name is not a deviceId in
    /// listPlayers, removes them from the server game and rebroadcasts. The kick runs before the
    /// screen guards, so it also happens while this screen is not shown.
    /// </summary>
    public void OnUpdatePlayers()
    {
        if (NetworkManager.isHost && NetworkManager.players.Length > NetworkManager.room.maxPlayers) //kick people who are not supposed to be in
        {
            foreach (PhotonPlayer player in NetworkManager.players)
            {
                List<string> existingPlayers = new List<string>();
                foreach (PlayerSelectInfo item in listPlayers)
                {
                    if (item != null && item.deviceId != string.Empty)
                    {
                        existingPlayers.Add(item.deviceId);
                    }
                }

                if (!player.isMasterClient && !existingPlayers.Contains(player.name))
                {
                    Debug.Log("As Host, kicking out player: " + player.name + ", has he is not suipposed to be in the UI");
                    NetworkRisk.Lobby_Kick(player.name);
                    Data.serverApi.gameRemoveUser.Call(player.name);

                    if (NetworkManager.isConnected && NetworkManager.isHost)
                    {
                        NetworkRisk.Lobby_Update();
                    }

                    UpdatePlayers();
                }
            }
        }

        // The guards below match those in UpdatePlayers: nothing else happens off this screen,
        // once a game exists, or while the host start sequence holds lastIWaitHost.
        if (UIManager.current.state != eState.settingsPlayers)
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

        //Wait for host if we should
        if (NetworkManager.isConnected && NetworkManager.isJoined)
        {
            if (listPlayers.Count == 0 && !NetworkManager.isHost)
            {
                WaitForHost_Start();
            }
            else
            {
                WaitForHost_Stop();
                UIManager.overlay.spinner.Close();
            }
        }

        //Update friends
        List<long> onlinePlayers = new List<long>();
        // Only players publishing a "userId" property are reported to the friends manager. The
        // value is cast to long.
        for (int i = 0; i < NetworkManager.players.Length; i++)
        {
            if (NetworkManager.players[i].customProperties.ContainsKey("userId"))
            {
                long userId = (long)NetworkManager.players[i].customProperties["userId"];
                onlinePlayers.Add(userId);
            }
        }
        UIManager.settingsPlayers.moduleFriendsManager.PlayersInLobbyChanged(onlinePlayers.ToArray());

        //Update share key
        if (NetworkManager.room != null)
        {
            if (NetworkManager.room.customProperties.ContainsKey("shareKey"))
            {
                UpdateShareKey((string)NetworkManager.room.customProperties["shareKey"]);
            }
        }

        //Update friend button
        if (Config.SetupIsFriends && NetworkManager.isConnected && NetworkManager.isHost)
        {
            btnInvite.gameObject.SetActive(true);
        }
        else
        {
            btnInvite.gameObject.SetActive(false);
        }

        //Kick out players who have left the game
        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            List<string> allCurrentPlayersInGame = new List<string>();
            for (int i = 0; i < NetworkManager.players.Length; i++)
            {
                allCurrentPlayersInGame.Add(NetworkManager.players[i].name);
            }

            for (int i = 0; i < listPlayers.Count; i++)
            {
                if (listPlayers[i].type == PlayerSelectInfo.eType.online && listPlayers[i].deviceId != string.Empty && !allCurrentPlayersInGame.Contains(listPlayers[i].deviceId))
                {
                    Debug.Log("A player has left the game!!! " + listPlayers[i].name);
                    listPlayers[i].name = string.Empty;
                    listPlayers[i].deviceId = string.Empty;
                    listPlayers[i].avatarIdx = 0;
                    listPlayers[i].avatarUrl = string.Empty;
                    listPlayers[i].serverSession = string.Empty;
                }
            }

            //Add any new players
            foreach (PhotonPlayer player in NetworkManager.players)
            {
                bool found = false;
                for (int i = 0; i < listPlayers.Count; i++)
                {
                    if (listPlayers[i].type == PlayerSelectInfo.eType.online && listPlayers[i].deviceId == player.name)
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    for (int i = 0; i < listPlayers.Count; i++)
                    {
                        if (listPlayers[i].type == PlayerSelectInfo.eType.online && listPlayers[i].deviceId == string.Empty)
                        {
                            listPlayers[i].idxColor = -1;// it never gets reset so we need to set it back to something different
                            // deviceId is still empty at this point, so the non-player branch
                            // runs. Because idxColor was just set to -1, the scan starts at colour
                            // 0 and returns the lowest free one; the old colour no longer counts
                            // as taken.
                            listPlayers[i].idxColor = GetRandomColor(listPlayers[i].idxColor, !string.IsNullOrEmpty(listPlayers[i].deviceId));
                            listPlayers[i].GetPhotonData(player);
                            break;
                        }
                    }
                }
            }

            // Broadcast once after all slot changes, then redraw locally.
            NetworkRisk.Lobby_Update();
        }

        UpdatePlayers();
    }

    #region WAIT FOR HOST
    /// <summary>
    /// Does nothing if polling already runs, so repeated OnUpdatePlayers calls do not restart the
    /// 30-second countdown.
    /// </summary>
    private void WaitForHost_Start()
    {
        if (lastIWaitForHostCheck != null)
            return;

        timeWaitForHost = Time.realtimeSinceStartup;
        waitForHostShownInfoPopup = false;

        lastIWaitForHostCheck = IIWaitForHostCheck();
        Main.CoroutineStart(lastIWaitForHostCheck);
    }

    /// <summary>
    /// Each run waits 1 real second, then checks the entries. While the list stays empty, a spinner
    /// counts down from 30 s. Example: start at 100 and now 112 gives 18 remaining. The advice
    /// popup is shown once. When the time runs out, a non-host asks to become master client and
    /// keeps polling. A host with others in the room kicks them all, hides the room, stops polling
    /// and goes back. A host alone keeps polling.
    /// </summary>
    private IEnumerator IIWaitForHostCheck()
    {
        // Returns without rescheduling when the screen is not current. The field keeps its value
        // until WaitForHost_Stop clears it.
        if (UIManager.current.state != eState.settingsPlayers)
            yield break;

        yield return UIManager.instance.StartCoroutine(ToolsCoroutine.WaitForRealSeconds(1));

        if (listPlayers.Count == 0)
        {
            float timeRemain = 30 - (Time.realtimeSinceStartup - timeWaitForHost);
            string nameHost = NetworkManager.room == null ? string.Empty : NetworkManager.room.GetUsername();
            UIManager.overlay.spinner.Open(false, false, Data.copy.Ui_settingsPlayers_waitingForHost, Mathf.Max(0, Mathf.RoundToInt(timeRemain)));
            if (timeRemain >= 1)
            {
                if (!waitForHostShownInfoPopup)
                {
                    waitForHostShownInfoPopup = true;

                    UIManager.overlay.popup.Open(OverlayPopup.eType.info, Data.copy.Ui_settingsPlayers_hostNotRespondingAdvise, nameHost);
                }

                //loop
                lastIWaitForHostCheck = IIWaitForHostCheck();
                Main.CoroutineStart(lastIWaitForHostCheck);
            }
            else
            {
                if (!NetworkManager.isHost)
                {
                    Debug.Log("Terminate, Lets be the new host");
                    PhotonNetwork.SetMasterClient(NetworkManager.player);
                    // Flushes queued Photon commands immediately, so the master-client request is
                    // sent before the next poll.
                    PhotonNetwork.networkingPeer.SendOutgoingCommands();
                    //loop
                    lastIWaitForHostCheck = IIWaitForHostCheck();
                    Main.CoroutineStart(lastIWaitForHostCheck);
                }
                else if(NetworkManager.players.Length > 1)
                {
                    Debug.Log("Terminate, Kick Everyone");
                    foreach (PhotonPlayer player in NetworkManager.players)
                    {
                        if (!player.isLocal)
                        {
                            NetworkRisk.Lobby_Kick(player.name);
                        }
                    }
                    // The room is hidden and the kicks are flushed before leaving, so that no new
                    // player joins the abandoned lobby.
                    NetworkManager.room.visible = false;
                    PhotonNetwork.networkingPeer.SendOutgoingCommands();
                    WaitForHost_Stop();
                    UIManager.Back();
                    yield break;
                }
                else
                {
                    lastIWaitForHostCheck = IIWaitForHostCheck();
                    Main.CoroutineStart(lastIWaitForHostCheck);
                    //loop
                }
            }
        }
        else
        {
            WaitForHost_Stop();
        }
    }

    /// <summary>
    /// Safe to call repeatedly. It also closes the spinner, which Exit and OnUpdatePlayers rely on.
    /// </summary>
    private void WaitForHost_Stop()
    {
        if (lastIWaitForHostCheck != null)
        {
            Main.CoroutineStop(lastIWaitForHostCheck);
            lastIWaitForHostCheck = null;
        }

        UIManager.overlay.spinner.Close();
    }
    #endregion

    /// <summary>
    /// The share key is sent only in friends modes and is blank otherwise. The ticker text has the
    /// "current/max" form.
    /// </summary>
    public void UpdateChromecast()
    {
        UIManagerCast.settingsPlayers.SetMap(PackManager.pack);
        UIManagerCast.settingsPlayers.UpdateInfo(null, (int)GameManager.gameMode, txtSetup.text, txtTimer.text, txtCards.text, playerTicker.currentIndex + "/" + playerTicker.max, (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.friendsJoin) ? txtShareKey.text : string.Empty, txtDifficulty.text);
        UIManagerCast.settingsPlayers.SetPlayers(listPlayers);
    }

    /// <summary>
    /// Row 0 already exists in the scene under groupPlayers. It is cloned PLAYERS_MAX - 1 times
    /// under the same parent and named player1 upward. Passing false to SetParent keeps the clone's
    /// local layout values.
    /// </summary>
    private void Setup()
    {
        GameObject go = transform.Find("groupPlayers/player0").gameObject;
        arrayUi[0] = new PlayerSelectItem(go);

        for (int i = 0; i < arrayUi.Length - 1; i++)
        {
            GameObject goNew = Instantiate(go);
            goNew.transform.SetParent(go.transform.parent, false);
            goNew.name = "player" + (i + 1);
            arrayUi[i + 1] = new PlayerSelectItem(goNew);
        }
    }

    //Buttons
    private void Add(bool isRobot)
    {
        if (listPlayers.Count >= GameManager.PLAYERS_MAX)
        {
            return;
        }

        PlayerSelectInfo entry = new PlayerSelectInfo();

        entry.idxColor = -1;
        entry.idxColor = GetRandomColor(entry.idxColor, false);

        if (isRobot)
        {
            entry.type = PlayerSelectInfo.eType.robot;
        }
        else if (NetworkManager.isConnected && Config.SetupIsOnline)
        {
            entry.type = PlayerSelectInfo.eType.online;
        }
        else
        {
            entry.type = PlayerSelectInfo.eType.human;
        }

        if (listPlayers.Count == 0)
        {
            entry.SetLocalPhotonData();

            if (NetworkManager.isConnected && NetworkManager.player != null)
            {
                entry.GetPhotonData(NetworkManager.player);
            }
        }
        else if (isRobot || !Config.SetupIsOnline)
        {
            bool isMale;
            entry.avatarIdx = GetRandomAvatarIdx(entry, out isMale);
            entry.name = GetRandomName(isMale);
            entry.deviceId = string.Empty;
        }
        else
        {
            entry.name = string.Empty;
            entry.deviceId = string.Empty;
            entry.avatarIdx = 1;
        }

        if (isRobot)
        {
            entry.botSkill = GameManager.botDifficulty;
        }

        listPlayers.Add(entry);

        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            NetworkRisk.Lobby_Update();
        }

        UpdatePlayers();
    }

    /// <summary>
    /// The row index is also the list index. Removing a filled online slot kicks that device and
    /// removes the user from the server game. The later entries then shift up one row on redraw.
    /// </summary>
    public void Remove(PlayerSelectItem item)
    {
        int idx = Array.IndexOf(arrayUi, item);
        if (listPlayers[idx].type == PlayerSelectInfo.eType.online && listPlayers[idx].deviceId != string.Empty)
        {
            NetworkRisk.Lobby_Kick(listPlayers[idx].deviceId);
            Data.serverApi.gameRemoveUser.Call(listPlayers[idx].userId);
        }

        listPlayers.RemoveAt(idx);

        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            NetworkRisk.Lobby_Update();
        }
        UpdatePlayers();
    }

    /// <summary>
    /// Counts robots and filled online slots, not local humans. UpdatePlayers passes it as the
    /// room's minimum, with the entry count as its maximum.
    /// </summary>
    private int countMinPlayers
    {
        get
        {
            int result = 0;

            foreach (PlayerSelectInfo item in listPlayers)
            {
                if (item.type == PlayerSelectInfo.eType.robot)
                {
                    result++;
                }
                else if (item.type == PlayerSelectInfo.eType.online && item.deviceId != string.Empty)
                {
                    result++;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Admins may reroll any row; others only their own. A player's own entry keeps its name and
    /// avatar and only changes colour. Entries with a device id use the player colour path, which
    /// may swap with a robot. Broadcasts happen from the host or for the local player's own row.
    /// </summary>
    public void Randomise(PlayerSelectItem item)
    {
        int idx = Array.IndexOf(arrayUi, item);
        if (isLocalAdmin || IsLocalPlayer(idx))
        {
            if (!IsLocalPlayer(idx))
            {
                bool isMale;
                listPlayers[idx].avatarIdx = GetRandomAvatarIdx(listPlayers[idx], out isMale);
                listPlayers[idx].name = GetRandomName(isMale);
            }

            listPlayers[idx].idxColor = GetRandomColor(listPlayers[idx].idxColor, !string.IsNullOrEmpty(listPlayers[idx].deviceId));

            if (NetworkManager.isConnected && (NetworkManager.isHost || IsLocalPlayer(idx)))
            {
                NetworkRisk.Lobby_Update();
            }
        }

        UpdatePlayers();
    }

    private void Clear()
    {
        listPlayers = new List<PlayerSelectInfo>();
        UpdatePlayers();
    }

    /// <summary>
    /// Renders rows from listPlayers. When hosting, the room's maxPlayers equals the number of
    /// online slots, and the room is hidden when full: with 4 online slots and 4 players in the
    /// room, it becomes invisible. Waiting rows do not count toward countFull, so the ticker shows
    /// filled rows over total slots.
    /// </summary>
    private void UpdatePlayers()
    {
        //in some cases we come through events and not as an intended action
        if (UIManager.current.state != eState.settingsPlayers)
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

        int index;
        var countFull = 0;

        if (NetworkManager.isConnected && NetworkManager.isHost)
        {
            int countPlayers = 0;
            for (index = 0; index < listPlayers.Count; index++)
            {
                if (listPlayers[index].type == PlayerSelectInfo.eType.online)
                {
                    countPlayers++;
                }
            }

            NetworkManager.room.maxPlayers = countPlayers;
            if (NetworkManager.room.maxPlayers == NetworkManager.room.playerCount)
            {
                NetworkManager.room.visible = false;
            }
            else
            {
                NetworkManager.room.visible = true;
            }
        }

        for (index = 0; index < GameManager.PLAYERS_MAX; index++)
        {
            PlayerSelectItem item = arrayUi[index];
            if (index < listPlayers.Count)
            {
                PlayerSelectInfo player = listPlayers[index];

                if (player.type == PlayerSelectInfo.eType.online && player.name == string.Empty) // @waiting on a swapped in players detail
                {
                    item.state = PlayerSelectItem.eState.waiting;
                    item.Setup(isLocalAdmin, false, index, null);
                }
                else
                {
                    item.state = PlayerSelectItem.eState.active;
                    // The colour dice can be used by admins on non-online rows, or by anyone on
                    // their own row.
                    bool isDiceEditable = (isLocalAdmin && player.type != PlayerSelectInfo.eType.online) || IsLocalPlayer(index);
                    item.Setup(isLocalAdmin, isDiceEditable, index, player);
                }

                if (item.state == PlayerSelectItem.eState.active)
                {
                    countFull++;
                }
            }
            else
            {
                item.state = PlayerSelectItem.eState.empty;
                item.Setup(isLocalAdmin, false, index, null);
            }
        }

        // Only robots and filled online slots count toward the room minimum, while every slot
        // counts toward the maximum.
        NetworkManager.SetRoomMinMaxPlayers(countMinPlayers, listPlayers.Count);

        btnAddHuman.gameObject.SetActive(isLocalAdmin && Config.setupGameType != Config.eGameSetupType.localSingle);
        btnAddRobot.gameObject.SetActive(isLocalAdmin);

        ValidateSideButtonVisibility();

        if (playerTicker)
        {
            playerTicker.SetValueAndMax(countFull, listPlayers.Count);
            if (UIManagerCast.isConnected)
            {
                UIManagerCast.settingsPlayers.UpdatePlayerTicker(countFull, listPlayers.Count);
            }
        }

        UpdateChromecast();

        // On tvOS, if focus sits on a row's remove button, it is moved again, because that row may
        // have been emptied by the redraw.
        if (Platform.isTvOS)
        {
            for (int i = 0; i < arrayUi.Length; i++)
            {
                if (hoverManager.currentSelected.selectable == arrayUi[i].btnRemove)
                {
                    // that hover is now gone, so select that below
                    UpdateHoverSelection(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Walks upward from idx to the nearest row that is inside the list and has remove enabled.
    /// Example: the list shrinks to 3 while focus was on row 3; focus moves to row 2 if it is
    /// removable. If no such row exists, focus goes to add-robot.
    /// </summary>
    private void UpdateHoverSelection(int idx)
    {
        while (idx >= 0 && (idx >= listPlayers.Count || !arrayUi[idx].removeEnabled))
        {
            idx--;
        }

        if (idx >= 0)
        {
            hoverManager.SetFocus(arrayUi[idx].btnRemove, true);
        }
        else
        {
            hoverManager.SetFocus(btnAddRobot, true);
        }
    }

    /// <summary>
    /// Joins a gendered first name with a surname, separated by a space.
    /// </summary>
    private string GetRandomName(bool isMale)
    {
        if (isMale)
        {
            return Data.botNamesM.Random().name + " " + Data.botNamesSur.Random().name;
        }
        else
        {
            return Data.botNamesF.Random().name + " " + Data.botNamesSur.Random().name;
        }
    }

    /// <summary>
    /// Candidates are avatars from index 1 upward that belong to the current pack, minus any used
    /// by an entry. A random free one is chosen first. If none is free, a random index in the
    /// pack's min-to-max range is chosen, when another entry shares this avatar with a different
    /// colour or the avatar is unset. Otherwise the current avatar is kept. The gender for the name
    /// comes from the chosen avatar.
    /// </summary>
    private int GetRandomAvatarIdx(PlayerSelectInfo current, out bool isMale)
    {
        bool foundsMatch = false;

        int minIdx = Int32.MaxValue;
        int maxIdx = Int32.MinValue;

        List<int> listAvailableSkins = new List<int>();
        for (int i = 1; i < Data.avatars.Length; i++)
        {
            if (Data.avatars[i].pack == PackManager.pack.pack)
            {
                listAvailableSkins.Add(i);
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

        for (int i = 0; i < listPlayers.Count; i++)
        {
            // When called from Randomise, the entry itself is in listPlayers. It never counts as
            // its own match because its colour is equal, but its avatar is still removed from the
            // candidates.
            if (listPlayers[i].avatarIdx == current.avatarIdx && listPlayers[i].idxColor != current.idxColor)
            {
                foundsMatch = true;
            }

            if (listAvailableSkins.Contains(listPlayers[i].avatarIdx))
            {
                listAvailableSkins.Remove(listPlayers[i].avatarIdx);
            }
        }

        int idxAvatar;

        if (listAvailableSkins.Count > 0)
        {
            idxAvatar = listAvailableSkins[UnityEngine.Random.Range(0, listAvailableSkins.Count)];
        }
        else if (foundsMatch || current.avatarIdx <= 0)
        {
            idxAvatar = UnityEngine.Random.Range(minIdx, maxIdx + 1);
        }
        else
        {
            idxAvatar = current.avatarIdx;
        }

        isMale = Data.avatars[idxAvatar].isMale;
        return idxAvatar;
    }

    /// <summary>
    /// Marks colours 0 to 5 already held by entries. Values like -1 are ignored, so resetting a
    /// colour to -1 first releases it. Non-players with idx -1 get the lowest free colour; other
    /// idx values scan from a random start. Players scan from a random start too, and may swap with
    /// a robot. If nothing is found, the passed value is returned.
    /// </summary>
    private int GetRandomColor(int idx, bool isPlayer)
    {
        int orgin = idx;
        int i;
        bool[] values = new bool[6];
        for (i = 0; i < values.Length; i++)
        {
            values[i] = false;
        }
        for (i = 0; i < listPlayers.Count; i++)
        {
            if (listPlayers[i].idxColor >= 0 && listPlayers[i].idxColor < values.Length)
            {
                values[listPlayers[i].idxColor] = true;
            }
        }

        if (isPlayer)
        {
            idx = UnityEngine.Random.Range(0, 6);
            for (i = idx; i < idx + 6; i++)
            {
                int offset = i % 6;
                if (!values[offset])
                {
                    return offset;
                }
                // Player path only. When colour i % 6 is taken and entry i % Count is a robot, the
                // robot receives the caller's original colour and the caller takes the robot's.
                // Example: all colours taken and the check lands on a robot holding 4: the caller
                // gets 4 and the robot gets the caller's old colour.
                offset = i % listPlayers.Count;
                if (listPlayers[offset].type == PlayerSelectInfo.eType.robot)
                {
                    idx = listPlayers[offset].idxColor;
                    listPlayers[offset].idxColor = orgin;
                    return idx;
                }
            }
        }
        else
        {
            //Lets reuse the same colours as this will look more consistent
            if (idx == -1)
            {
                idx = 0;
            }
            else
            {
                idx = UnityEngine.Random.Range(0, 6);
            }

            for (i = idx; i < idx + 6; i++)
            {
                if (!values[i % 6])
                {
                    return i % 6;
                }
            }
        }

        return orgin;
    }

    /// <summary>
    /// Offline setups are always administered locally. Online setups only when connected as host.
    /// </summary>
    private bool isLocalAdmin
    {
        get
        {
            return (Config.SetupIsOnline == false || (NetworkManager.isConnected && NetworkManager.isHost));
        }
    }

    /// <summary>
    /// Online, a row is local when its device id equals this client's Photon name. Offline, only
    /// row 0 counts as the local player.
    /// </summary>
    private bool IsLocalPlayer(int idx)
    {
        if (NetworkManager.isConnected && Config.SetupIsOnline)
        {
            return (listPlayers[idx].deviceId == NetworkManager.player.name);
        }

        return (idx == 0);
    }

    /// <summary>
    /// An online slot counts only once a device id has filled it. Humans and robots always count.
    /// </summary>
    private bool IsValidPlayer(int idx)
    {
        return (listPlayers[idx].type == PlayerSelectInfo.eType.human || listPlayers[idx].type == PlayerSelectInfo.eType.robot || (listPlayers[idx].type == PlayerSelectInfo.eType.online && listPlayers[idx].deviceId != string.Empty));
    }

    private int countValidPlayers
    {
        get
        {
            int result = 0;

            for (int i = 0; i < listPlayers.Count; i++)
            {
                if (IsValidPlayer(i))
                {
                    result++;
                }
            }

            return result;
        }
    }

    private void OnClickInviteFriends()
    {
        Data.audio.sfx_UiSmallFooterButtons.Play();
        OpenTray(BaseTray.eTray.multiplayerFriendsLobbyFriendManager);
    }

    public override void HandleError(int errorCode)
    {
        if (errorCode == 944)
        {
            //we are already cleaning up, allow backend to handle it
            return;
        }

        base.HandleError(errorCode);
    }

    /// <summary>
    /// The Android back key follows the same three-way rule as the on-screen back button.
    /// </summary>
    public override void AndroidBackButton()
    {
        OnBackButtonPressed();
    }

    void OnApplicationFocus(bool isFocus)
    {
        //Unity Editor Specific, OnApplicationPause does not not work here
        if (Platform.isEditor)
        {
            ManageApplicationPause(!isFocus);
        }
    }

    void OnApplicationPause(bool isPause)
    {
        if (!Platform.isEditor)
        {
            ManageApplicationPause(isPause);
        }
    }

    /// <summary>
    /// On iOS and tvOS devices, a host that is paused while this lobby is current goes back, which
    /// drops the lobby for everyone.
    /// </summary>
    private void ManageApplicationPause(bool isPause)
    {
        //exit lobby
        if (Platform.isIOS || Platform.isTvOS)
        {
            if (!Platform.isEditor && UIManager.current && UIManager.current.state == eState.settingsPlayers && isPause && NetworkManager.isHost)
            {
                UIManager.Back();
            }
        }
    }

    /// <summary>
    /// tvOS admins reshuffle all colours by shaking the controller. Every colour is set to -1 first
    /// so all six count as free. Entries are then recoloured in list order. The row index passed in
    /// never equals -1, so robots also start from a random colour, and humans or online entries may
    /// take a robot's colour.
    /// </summary>
    public override void OnControllerShake()
    {
        if (Platform.isTvOS)
        {
            if (!Config.SetupIsOnline || NetworkManager.isHost)
            {
                for (int i = 0; i < listPlayers.Count; i++)
                {
                    listPlayers[i].idxColor = -1;// it never gets reset so we need to set it back to something different
                }

                for (int i = 0; i < listPlayers.Count; i++)
                {
                    listPlayers[i].idxColor = GetRandomColor(i, listPlayers[i].type != PlayerSelectInfo.eType.robot);
                }

                if (NetworkManager.isConnected && NetworkManager.isHost)
                {
                    NetworkRisk.Lobby_Update();
                }

                UpdatePlayers();
            }
        }
    }

    /// <summary>
    /// Help is a tooltip chain: friends manager, then add player, then add robot, then, for friends
    /// hosts only, game ID. Each close callback opens the next.
    /// </summary>
    public override void OnHelpPressed()
    {
        OnHelpFriendsManager();
    }

    private void OnHelpFriendsManager()
    {
        // if there is no invite button, we skip the first tooltip
        if (!btnInvite.gameObject.activeSelf)
        {
            OnHelpAddPlayer();
            return;
        }

        UIManager.overlay.tooltip.Open(btnInvite.transform, Data.tooltip.tip_lobby_friendsManager);
        UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpAddPlayer);
    }

    private void OnHelpAddPlayer()
    {
        // if there is no add human button, we skip the second tooltip
        if (!btnAddHuman.gameObject.activeSelf)
        {
            OnHelpAddRobot();
            return;
        }

        // Hosts of online or friends games see the online wording for adding a player; every other
        // setup sees the offline wording.
        if (Config.setupGameType == Config.eGameSetupType.friendsHost || Config.setupGameType == Config.eGameSetupType.onlineHost)
        {
            UIManager.overlay.tooltip.Open(btnAddHuman.transform, Data.tooltip.tip_lobby_addPlayer_online);
        }
        else
        {
            UIManager.overlay.tooltip.Open(btnAddHuman.transform, Data.tooltip.tip_lobby_addPlayer_offline);
        }

        UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpAddRobot);
    }

    private void OnHelpAddRobot()
    {
        UIManager.overlay.tooltip.Open(btnAddRobot.transform, Data.tooltip.tip_lobby_addRobot);
        if (Config.setupGameType == Config.eGameSetupType.friendsHost)
        {
            UIManager.overlay.tooltip.SetTooltipClosedCallback(OnHelpGameID);
        }
    }

    private void OnHelpGameID()
    {
        UIManager.overlay.tooltip.Open(BaseCore.Get<Transform>(sectionHost, "bgGameID"), Data.tooltip.ui_gameSelect_enterID_findGameHelp);
    }
}
