/*
 * Drives the map-selection step of game setup. On entry it picks the active pack and shows at most
 * one first-run popup or tip. It also resets the map viewer to the last map played and, for online
 * setups, starts auto-connect. Each frame it advances the game camera sequence and, in an online
 * lobby, rechecks the back and next buttons. SetActiveMap sets the pack and schedules a delayed
 * map push to a connected cast device. SetupGame spends tokens, hosts an online game or creates a
 * local session, stores the pack index and moves to player settings.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class MapSelectScreen : BaseScreen
{
    private MapViewerPackComponent mapViewer;
    public MapSelectSettings settings;

    private Button btnRestore;
    private Tooltip tooltip;

    /// <summary>
    /// Pending delayed cast refresh; it is killed before a new one is scheduled and on Exit, so a
    /// queued ShowMap does not run after the map changes again or the screen is left.
    /// </summary>
    private Tween mapChangeDelay;

    public MapSelectScreen() : base(eState.settingsMap, true, false) { }

    public override void Init()
    {
        base.Init();
        // Modules are found by child object name; registering the settings module as the
        // mapSettings tray is what lets OpenTray(mapSettings) show it from the buttons below.
        mapViewer = this.CreateModule<MapViewerPackComponent>("moduleMapViewer");
        settings = this.CreateModule<MapSelectSettings>("moduleSettingsMap");
        AddTray(BaseTray.eTray.mapSettings, settings, true, BaseTray.eTray.none, settings.go);

        btnRestore = this.Get<Button>("btnRestore");
        // The restore button opens the same tray as the options button, but Enter hides it each
        // time the screen is entered.
        btnRestore.onClick.AddListener(delegate ()
        {
            OpenTray(BaseTray.eTray.mapSettings);
            Data.audio.sfx_UiSmallFooterButtons.Play();
        });

        this.Get<Button>("btnOptions").onClick.AddListener(delegate ()
        {
            Data.audio.sfx_UiSmallFooterButtons.Play();
            OpenTray(BaseTray.eTray.mapSettings);
        });
    }

    static System.Action<bool> ayo;

    protected override void Update()
    {
        base.Update();
        // The camera sequence started by ShowMap is advanced here every frame and stopped in Exit.
        UIManager.game.camera.UpdateSequence();

        // Connection and lobby state can change between frames, so while in an online lobby the
        // side buttons are recomputed every frame.
        if (Config.SetupIsOnline && NetworkManager.isOnline && NetworkManager.isConnected && NetworkManager.isLobby)
        {
            if (NetworkManager.isJoined) { Debug.Log("Re-validate button"); }
            ValidateSideButtonVisiblility();
        }
    }

    public override void Enter()
    {
        base.Enter();

        Settings.isTutorialGame = false;
        // With no pack chosen in the viewer yet, the classic pack is used.
        if (mapViewer.selectedPack == null) { PackManager.SetPack(Data.packs.classic); } //First-time launch
        else { PackManager.SetPack(mapViewer.selectedPack); }
        if (Platform.isChromecast) { ShowMap(); }

        SetBackButtonVisibility(true);
        UIManager.overlay.title.Open(Data.copy.Ui_settingsMap_title);
        Settings.LoadGameSettings();
        btnRestore.gameObject.SetActive(false);

        // Any network game still joined is left when this screen is entered.
        if (NetworkManager.isJoined) { NetworkManager.Leave(); }

        // The counter grows once per entry, and only one hint shows per entry, in this priority:
        // first-time popup, the one-time settings tip, then the arrows tip. The arrows tip shows
        // when the counter hits 5. Setting it to 10 means it can never equal 5 again, so that tip
        // shows once.
        Settings.mapScrollingTipCounter++;
        if (!Settings.hasSeenTryOfflineFirstMessage) //Player is new
        {
            UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnCloseFirstTimeMessage, Data.copy.popup_firstTimePlayer);
        }
        else if (!Settings.hasSeenMapSettingsTip)
        {
            Settings.hasSeenMapSettingsTip = true;
            UIManager.overlay.tooltip.Open(this.Get<Transform>("btnOptions"), Data.tooltip.tip_mapSettingsButton, 0.5f, OverlayTooltip.eEdge.top);
            UIManager.overlay.tooltip.SetTooltipClosedCallback(OnCloseFirstSettingsTip);
        }
        else if (Settings.mapScrollingTipCounter == 5)
        {
            Settings.mapScrollingTipCounter = 10;
            UIManager.overlay.tooltip.Open(mapViewer.go.transform, Data.tooltip.tip_mapArrows, 0.5f, OverlayTooltip.eEdge.centerFromBottom);
        }

        // lastMapPlayed is the pack index that SetupGame stores before leaving.
        mapViewer.Reset(Settings.lastMapPlayed);
        settings.CheckLockCriteria();

        // Every setup type other than localSingle, online ones included, is logged as Pass & Play.
        Data.tracking.t_Game_Setup_Map_Selection.LogScreen(
                    Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                    Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
                    Dimension.Set(DimensionIndexes.GAMETYPE, Config.setupGameType == Config.eGameSetupType.localSingle ? "Single Player" : "Pass & Play")
                );

        if (Config.SetupIsOnline) 
        { 
            AutoConnect_Check(); 
        }

        UIManager.overlay.BtnBack.Select();
        mapViewer.go.GetComponentInChildren<HoverMapSelect>().Select();
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);
        UIManager.game.camera.StopSequence();
        if (mapChangeDelay != null) { mapChangeDelay.Kill(); }
        mapViewer.UnloadMapAvatars();

        UIManager.overlay.spinner.Close();
    }

    public void SetupGame()
    {
        // Next is hidden while a tray is open or the current map is locked, and online also when
        // not in a connected lobby, so setup cannot start then.
        if (!UIManager.overlay.isNextVisible) { return; }

        // Packs other than these three play no selection sound.
        if (mapViewer.GetCurrent() != null && mapViewer.GetCurrent().mapPack != null) { switch (mapViewer.GetCurrent().mapPack.pack) { case DPack.ePack.None: Data.audio.sfx_UiMapSelectWorld.Play(); break; case DPack.ePack.france: Data.audio.sfx_UiMapSelectFrance.Play(); break; case DPack.ePack.pirate: Data.audio.sfx_UiMapSelectPirate.Play(); break; } }

        //Chromecast logic: start it manually if it didn't start by itself
        ShowMap();

        // In single player, index -1 is the tutorial entry, which starts the tutorial without
        // spending tokens.
        if (Config.setupGameType == Config.eGameSetupType.localSingle && mapViewer.currentMapIndex == -1)
        {
            GameManager.StartTutorial();
            return;
        }

        if (Config.SetupIsOnline)
        {
            // Outside a connected lobby nothing happens.
            if (NetworkManager.isOnline && NetworkManager.isConnected && NetworkManager.isLobby)
            {
                // The token cost is read using the setup type as it is now, before the callback
                // switches it to the host variant.
                ContinueWithTokens(
                    delegate (bool isOk)
                    {
                        if (isOk)
                        {
                            if (Config.SetupIsFriends) { NetworkManager.Host(NetworkManager.eHostType.friends); Config.setupGameType = Config.eGameSetupType.friendsHost; }
                            else { NetworkManager.Host(NetworkManager.eHostType.others); Config.setupGameType = Config.eGameSetupType.onlineHost; }

                            // Stores the index of the active pack in Data.packs; if no entry
                            // matches, lastMapPlayed keeps its old value.
                            for (int a = 0; a < Data.packs.Length; a++)
                            {
                                if (Data.packs[a] == PackManager.pack) { Settings.lastMapPlayed = a; break; }
                            }
                            UIManager.Goto(eState.settingsPlayers);
                        }
                    },
                    Data.copy.popup_tokensCreateOk,
                    Settings.GetTokenCost(Config.setupGameType)
                );
            }
        }
        else
        {
            ContinueWithTokens(
                    delegate (bool isOk)
                    {
                        if (isOk)
                        {
                            // Device ID, an underscore and a random file name without its dot,
                            // e.g. Path.GetRandomFileName "w4s3kd2p.m1x" gives
                            // "<deviceID>_w4s3kd2pm1x".
                            string sessionSID = Settings.deviceID + "_" + Path.GetRandomFileName().Replace(".", string.Empty);
                            // Only localSingle and localGroup create a session here; other setup
                            // types go straight on.
                            if (Config.setupGameType == Config.eGameSetupType.localSingle)
                            {
                                GameManager.session.Create(GameManager.eGameType.singlePlayer, sessionSID, OnErrorCreateServerSession, null, false);
                            }
                            else if (Config.setupGameType == Config.eGameSetupType.localGroup)
                            {
                                GameManager.session.Create(GameManager.eGameType.passPlay, sessionSID, OnErrorCreateServerSession, null, false);
                            }

                            for (int a = 0; a < Data.packs.Length; a++)
                            {
                                if (Data.packs[a] == PackManager.pack) { Settings.lastMapPlayed = a; break; }
                            }
                            UIManager.Goto(eState.settingsPlayers);
                        }
                    },
                    Data.copy.popup_tokensCreateOk,
                    Settings.GetTokenCost(Config.setupGameType)
                );
        }
    }

    public override void OnBackButtonPressed()
    {
        // Offline setups return home, online ones to the multiplayer games list.
        if (!Config.SetupIsOnline) { UIManager.Goto(eState.home); }
        else { UIManager.Goto(eState.multiplayerGames); }
    }

    public override void AndroidBackButton()
    {
        base.AndroidBackButton();
    }

    public override void OnNextButtonPressed()
    {
        if (UIManager.overlay.isNextVisible) { SetupGame(); }
    }

    /// <summary>
    /// The tokens display is hidden while a tray covers the screen and restored when it closes.
    /// </summary>
    protected override void OnScreenTrayOpen(BaseTray.eTray tray)
    {
        ValidateSideButtonVisiblility();
        UIManager.overlay.tokens.SetVisible(false);
    }

    protected override void OnScreenTrayClosed(BaseTray.eTray tray)
    {
        ValidateSideButtonVisiblility();
        UIManager.overlay.tokens.SetVisible(true);
    }

    void OnCloseFirstTimeMessage(OverlayPopup.eResponse response)
    {
        Settings.hasSeenTryOfflineFirstMessage = true;
        // The flag is set whatever the response, so the popup appears once; only confirm starts
        // the tutorial.
        if (response == OverlayPopup.eResponse.confirm) { GameManager.StartTutorial(); return; }
    }

    void OnCloseFirstSettingsTip()
    {
        OpenTray(BaseTray.eTray.mapSettings);

        // The second tooltip, on the settings container, opens half-way through the tray's open
        // animation.
        DOVirtual.DelayedCall(Data.ani.trayOpen.duration * 0.5f, delegate () { UIManager.overlay.tooltip.Open(this.Get<Transform>("moduleSettingsMap/Container"), Data.tooltip.tip_mapSettings, Data.ani.trayOpen.duration * 0.5f, OverlayTooltip.eEdge.centerFromTop); });
    }

    public override void ChromecastConnected()
    {
        base.ChromecastConnected();
        ShowMap();
    }

    public void SetActiveMap(MapViewerPack map)
    {
        PackManager.SetPack(map.mapPack);
        if (mapChangeDelay != null) { mapChangeDelay.Kill(); }
        // The 1.5 s delay restarts on each change, so scrolling quickly past several maps sends
        // only the last one to the cast device.
        if (UIManagerCast.isConnected) { mapChangeDelay = DOVirtual.DelayedCall(1.5f, ShowMap); }
        ValidateSideButtonVisiblility();
    }

    void ShowMap()
    {
        // With no cast connection this does nothing, so callers invoke it without checking.
        if (!UIManagerCast.isConnected) { return; }

        PackManager.Show(true);
        UIManager.game.camera.StartSequence();
        UIManagerCast.settingsMap.SetMap(PackManager.pack);
        // The tutorial sends fixed values: mode -1, auto setup, unlimited turn time, fixed card
        // values and easy AI.
        if ((mapViewer.GetCurrent() as MapViewerPack).IsTutorial) 
        {
            UIManagerCast.settingsMap.UpdateInfo(
                Data.copy.mapPack_name_tutorial.copy,
                -1,
                Data.copy.eSetup_auto.copy,
                Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.eTurnTime.unlimited],
                Data.copy.eCardValue_fixed.copy,
                null,
                null,
                Data.copy.eAiDifficulty_easy.copy
            );
        }
        else
        {
            // The difficulty text is looked up by a key built from the enum name, e.g.
            // "eAiDifficulty_easy".
            UIManagerCast.settingsMap.UpdateInfo( //This will be invisible on the phone
                null, //We currently display the default name of the map, not the dynamic one
                (int)Settings.gameMode,
                Settings.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy,
                Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime],
                Settings.isFixedCardValues ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy,
                null, //We currently have no meteor shower option
                null, //We currently have no bonus mission option either
                Data.copy["eAiDifficulty_" + Settings.botDifficulty.ToString()].copy
            );
        }
    }

    public void ValidateSideButtonVisiblility()
    {
        // Back shows only with no tray open. Next also needs an unlocked current map, and online a
        // connected lobby.
        SetBackButtonVisibility(currentTray == BaseTray.eTray.none);
        bool isCurrentMapUnlocked = !(mapViewer.GetCurrent() as MapViewerPack).IsLocked;
        if (Config.SetupIsOnline) { SetNextButtonVisibility(currentTray == BaseTray.eTray.none && NetworkManager.isConnected && NetworkManager.isLobby && isCurrentMapUnlocked); }
        else { SetNextButtonVisibility(currentTray == BaseTray.eTray.none && isCurrentMapUnlocked); }
    }

    void OnErrorCreateServerSession(int errorCode)
    {
        Debug.Log("Error on creating a game start");
        // If the player has already reached home, no popup is shown. Otherwise the screen steps
        // back once, and error code 667 gets the game-full text while any other code gets the
        // generic create error.
        if (UIManager.current.state != eState.home)
        {
            UIManager.Back();
            if (errorCode == 667)
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_gameFull_Server, errorCode);
            }
            else
            {
                UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.popup_onlineServerErrorCreate, errorCode);
            }
        }
    }
}
