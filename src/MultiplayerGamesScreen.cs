/*
 * Runs the online game-list screen for both public and friends play, chosen by the static
 * isFriendsMode flag. Init builds the map viewer and four tray modules and wires the buttons.
 * Enter resets the list and shows a connecting panel, and Update polls NetworkManager to swap that
 * panel for the action buttons once a connection exists. Lobby room updates come in through
 * OnRoomsChanged and are filtered through the filters tray before reaching the map viewer. Map
 * changes from the viewer are shown after a short delay, and the Next button stays hidden until a
 * tray-free, connected, in-lobby state with an available room is reached.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MultiplayerGamesScreen : MultiplayerScreen
{
    /// <summary>
    /// Static so it can be set before this screen is entered. Enter and Update read it to choose
    /// the title, tracking label, room host type and which side buttons appear.
    /// </summary>
    public static bool isFriendsMode;

    MapViewerPlayersComponent mapViewer;

    public MultiplayerFriendManager moduleFriendsManager;
    public MultiplayerAddFriends moduleAddFriends;
    public MultiplayerFindGame moduleFindGame;
    public MultiplayerFilters moduleFilters;

    //UI 
    bool connected;
    Button btnCreateGame;
    Button btnCreateGameBig;
    Button btnFriends;
    Button btnFindGame;
    Button btnFilters;
    Image iconNewFriends;
    Button btnAutomatch;
    GameObject connectingPanel;
    Transform connectingSpinner;

    /// <summary>
    /// Pending delayed ShowMap call from SetActiveMap. It is kept so a newer map change can kill it
    /// first.
    /// </summary>
    DG.Tweening.Tween mapChangeDelay;

    /// <summary>
    /// Unscaled time of the last reconnect attempt or screen exit, used to space out retries by at
    /// least 4 seconds.
    /// </summary>
    float timeLastConnect;

    public MultiplayerGamesScreen() : base(eState.multiplayerGames) { }


    public override void Init()
    {
        base.Init();

        mapViewer = CreateModule<MapViewerPlayersComponent>("moduleMapViewer");
        moduleFriendsManager = CreateModule<MultiplayerFriendManager>("moduleFriendsManager");
        moduleAddFriends = CreateModule<MultiplayerAddFriends>("moduleAddFriends");
        moduleFindGame = CreateModule<MultiplayerFindGame>("moduleFindGame");
        moduleFilters = CreateModule<MultiplayerFilters>("moduleFilters");

        // The add-friends tray is registered with the friend-manager tray as an extra argument,
        // unlike the other three.
        AddTray(BaseTray.eTray.multiplayerFriendsFriendManager, moduleFriendsManager, true, moduleFriendsManager.go);
        AddTray(BaseTray.eTray.multiplayerFriendsAddFriends, moduleAddFriends, true, BaseTray.eTray.multiplayerFriendsFriendManager, moduleAddFriends.go);
        AddTray(BaseTray.eTray.multiplayerFriendsFindGame, moduleFindGame, true, moduleFindGame.go);
        AddTray(BaseTray.eTray.multiplayerGamesFilter, moduleFilters, true, moduleFilters.go);

        btnCreateGame = Get<Button>("btnCreateGame");
        (btnCreateGame as HoverButton).hover.selectedGraphic = btnCreateGame.GetComponent<Image>();

        btnCreateGame.onClick.AddListener(() =>
        {
            Data.audio.sfx_UiCreateGame.Play();
            UIManager.Goto(eState.settingsMap);
        });

        btnFriends = Get<Button>("btnFriends");
        btnFriends.onClick.AddListener(() =>
        {
            OpenTray(BaseTray.eTray.multiplayerFriendsFriendManager);
        });

        btnFindGame = Get<Button>("btnFindGame");
        btnFindGame.onClick.AddListener(() =>
        {
            Data.audio.sfx_UiSmallFooterButtons.Play();
            OpenTray(BaseTray.eTray.multiplayerFriendsFindGame);
        });

        btnFilters = Get<Button>("btnFilters");
        btnFilters.onClick.AddListener(() =>
        {
            Data.audio.sfx_UiSmallFooterButtons.Play();
            OpenTray(BaseTray.eTray.multiplayerGamesFilter);
        });

        btnAutomatch = Get<Button>("btnAutomatch");
        (btnAutomatch as HoverButton).hover.selectedGraphic = btnAutomatch.GetComponent<Image>();
        btnAutomatch.onClick.AddListener(() =>
        {
            ContinueWithTokens(OnConfirmed_AutomatchTokens, Data.copy.popup_tokensAutomatchOk, Settings.GetTokenCost(Config.eGameSetupType.onlineJoin));
            Data.audio.sfx_UiSmallButton.Play();
        });

        btnCreateGameBig = Get<Button>(mapViewer.go, "bgNoGames/btnCreateGame");
        btnCreateGameBig.onClick.AddListener(() =>
        {
            UIManager.Goto(eState.settingsMap);
        });

        iconNewFriends = Get<Image>("btnFriends/iconNewFriends");

        connectingPanel = Get<Transform>("bgStatus").gameObject;
        connectingSpinner = Get<Transform>("bgStatus/spinner");

        // Gamepad or keyboard navigation that leaves the AutoSelect element is routed through
        // AutoSelectBottomTray.
        Get<AutoSelectOther>("AutoSelect").ProcessDirectionCallback += AutoSelectBottomTray;

        moduleAddFriends.canAutoScroll = false;
        moduleFindGame.canAutoScroll = false;
    }

    public override void Enter()
    {
        base.Enter();

        // connected is set true and then false below. Leaving it false while the panel is shown
        // means the Update call at the end of Enter refreshes the buttons if the network is
        // already connected.
        connected = true;

        SetBackButtonVisibility(true);
        SetNextButtonVisibility(false);

        mapViewer.OnRoomIndexUpdated += OnMapRoomIndexUpdated;
        mapViewer.SetMapCount(0, 0);

        // Both buttons start hidden and only reappear in Update once a connection is seen, each
        // depending on the mode.
        btnFindGame.gameObject.SetActive(false);
        btnAutomatch.gameObject.SetActive(false);

        connected = false;
        connectingPanel.SetActive(true);

        mapViewer.Reset();

        // Clears the settings map first. ShowMap returns early when offline or in a tutorial, and
        // then the previous map would stay visible.
        UIManagerCast.settingsMap.SetMap(null);

        ShowMap();  

        RiskUser.OnFriendsOrNotificationsChanged += OnFriendRequestsUpdated;

        if (isFriendsMode)
        {
            btnFriends.gameObject.SetActive(true);

            UIManager.overlay.title.Open(Data.copy.ui_multiplayerFriends_title);

            //need to delay the refresh or it doesn't get all the friends
            DG.Tweening.DOVirtual.DelayedCall(2f, moduleFriendsManager.Refresh);
            // Sets the new-friends icon right away instead of waiting for the next friends change
            // event.
            OnFriendRequestsUpdated();

            Data.tracking.t_Game_Setup_Map_Selection.LogScreen(new Dimension[] { Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                                                               Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
                                                               Dimension.Set(DimensionIndexes.GAMETYPE, "Play Friends") });
        }
        else
        {
            btnFriends.gameObject.SetActive(false);

            UIManager.overlay.title.Open(Data.copy.ui_multiplayerPublic_title);

            Data.tracking.t_Game_Setup_Map_Selection.LogScreen(new Dimension[] { Dimension.Set(DimensionIndexes.USERID, RiskUser.UserID.ToString()),
                                                               Dimension.Set(DimensionIndexes.ISPREMIUM, RiskUser.IsPremium.ToString()),
                                                               Dimension.Set(DimensionIndexes.GAMETYPE, "Global Domination") });
        }

        // Runs one Update pass now so buttons and the connecting panel match the network state on
        // the first frame.
        Update();
        CheckOneTimePopups();
        OnRoomsChanged();

        // Focus goes to the large create-game button inside the map viewer.
        hoverManager.SetFocus(btnCreateGameBig, true); 
    }

    /// <summary>
    /// Retries the connection at most once every 4 seconds while the device is online but the
    /// server connection is down and the connecting panel is visible. For example, with
    /// timeLastConnect at 10.0, the next try happens on the first frame after 14.0 unscaled
    /// seconds.
    /// </summary>
    void OnUpdateCheckConnection()
    {
        // Update can run while another screen is current, so retries are limited to when this
        // screen is showing.
        if (UIManager.current != this) return; 

        if (NetworkManager.isOnline && !NetworkManager.isConnected && connectingPanel.activeSelf && Time.unscaledTime - timeLastConnect > 4f)
        {
            timeLastConnect = Time.unscaledTime;
            AutoConnect_Check();
        }
    }

    /// <summary>
    /// Shows at most one popup per call. The first-time message comes first, and the local
    /// discovery terms appear only in friends mode for adult users once the first message has been
    /// seen. The close handlers call back here to chain them.
    /// </summary>
    void CheckOneTimePopups()
    {
        if (!Settings.hasSeenTryOfflineFirstMessage)
        {
            UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnCloseFirstTimeMessage, Data.copy.popup_firstTimePlayer);
        }
        else if (isFriendsMode && RiskUser.IsAdult && !Settings.hasSeenLocalDiscoveryMessage)
        {
            UIManager.overlay.popup.Open(OverlayPopup.eType.attention, true, true, OnCloseLocalGamesMessage, Data.copy.popup_gameAutoDetectTermsConditions);
            // The popup's link closes the popup and opens the terms page in the help center.
            UIManager.overlay.popup.SetLinkCallback(() =>
            {
                UIManager.overlay.popup.Close(); 
                UIManager.helpCenter.OpenScreenAtPage(HelpCenterScreen.HelpCenterPages.Terms);
            });
        }
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);

        mapViewer.OnRoomIndexUpdated -= OnMapRoomIndexUpdated;

        // Resetting the retry timer on exit means that re-entering within 4 seconds does not
        // trigger an immediate reconnect attempt.
        timeLastConnect = Time.unscaledTime;

        RiskUser.OnFriendsOrNotificationsChanged -= OnFriendRequestsUpdated;
    }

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

    public override void OnBackButtonPressed()
    {
        UIManager.Goto(eState.home);
        // The stored last game is cleared after leaving, so MultiplayerScreen.Enter will not
        // reconnect to it.
        Settings.ClearLastOnlineGame(); 
    }

    public void JoinGame()
    {
        // Joins the room currently selected in the map viewer, using the friends or public host
        // type according to the mode.
        JoinGame(isFriendsMode, mapViewer.GetCurrentRoom());
    }

    public override void OnNextButtonPressed()
    {
        base.OnNextButtonPressed();

        JoinGame();
    }

    void OnFriendRequestsUpdated()
    {
        iconNewFriends.enabled = RiskUser.friendRequests.Count > 0;
    }

    protected override void Update()
    {
        base.Update();
       
        // Spins the status icon at one full turn per second using unscaled time, so it keeps
        // turning even when Time.timeScale is 0.
        connectingSpinner.Rotate(0f, 0f, 360f * Time.unscaledDeltaTime);

        if (connected != NetworkManager.isConnected)
        { 
            connected = NetworkManager.isConnected;

            btnCreateGame.gameObject.SetActive(connected);

            if(isFriendsMode)
            {
                btnFindGame.gameObject.SetActive(connected);
            }
            else
            {
                // In public mode the automatch button also needs Settings.allowAutomatch.
                btnAutomatch.gameObject.SetActive(connected && Settings.allowAutomatch);
            }

            //connected so hide the panel
            connectingPanel.SetActive(!connected);
            mapViewer.go.SetActive(connected); 
        }

        OnUpdateCheckConnection();
    }

    /// <summary>
    /// The Back button is shown only with no tray open. Next additionally needs the viewer's
    /// current index to fall inside currentRooms and point at an available room, plus a lobby
    /// connection. For example, with 3 rooms and currentMapIndex 3, Next is hidden.
    /// </summary>
    void ValidateSideButtonVisiblility()
    {
        //show LEFT button if it's full screen 
        SetBackButtonVisibility(currentTray == BaseTray.eTray.none);

      
        if (mapViewer.currentRooms != null && mapViewer.currentMapIndex >= 0 && mapViewer.currentRooms.Count > mapViewer.currentMapIndex && mapViewer.currentRooms[mapViewer.currentMapIndex].isAvailable)
        {
            SetNextButtonVisibility(currentTray == BaseTray.eTray.none && NetworkManager.isConnected && NetworkManager.isLobby);
        }
        else
        {
            SetNextButtonVisibility(false);
        }

    }

    /// <summary>
    /// Marks the first-time message as seen on any response. Confirming starts the tutorial. Any
    /// other response re-runs the popup check after 0.4 seconds, which can then show the local
    /// discovery message.
    /// </summary>
    void OnCloseFirstTimeMessage(OverlayPopup.eResponse response)
    {
        Settings.hasSeenTryOfflineFirstMessage = true;

        if(response == OverlayPopup.eResponse.confirm)
        {
            GameManager.StartTutorial();
        }
        else
        {
            DOVirtual.DelayedCall(0.4f, CheckOneTimePopups);
        }
    }

    /// <summary>
    /// Confirming turns discovery on, saves user settings with an empty callback, and refreshes the
    /// room list. Declining turns it off and re-checks popups, which shows nothing more because
    /// both flags are now set.
    /// </summary>
    void OnCloseLocalGamesMessage(OverlayPopup.eResponse response)
    {
        Settings.hasSeenLocalDiscoveryMessage = true;

        if (response == OverlayPopup.eResponse.confirm)
        {
            Settings.discoverGames = true; 
            RiskUser.UpdateUserSettings((item, error) => { }, false);

            OnRoomsChanged(); 
        }
        else
        {
            Settings.discoverGames = false;
            CheckOneTimePopups();
        }
    }

    /// <summary>
    /// The pack is switched immediately, but the preview is debounced. Each call kills the pending
    /// ShowMap and schedules a new one 1.5 seconds later, so fast scrolling only shows the last map
    /// reached.
    /// </summary>
    public void SetActiveMap(MapViewerPlayers map)
    {
        PackManager.SetPack(map.mapPack);

        if(mapChangeDelay != null)
        {
            mapChangeDelay.Kill(); 
        }

        if(UIManagerCast.isConnected)
        {
            mapChangeDelay = DOVirtual.DelayedCall(1.5f, ShowMap);
        }
    }

    /// <summary>
    /// Fills the settings map panel from the viewer's current entry. An entry without a map pack
    /// gets placeholder text, and the share key is shown only in friends mode, with null passed
    /// otherwise.
    /// </summary>
    void ShowMap()
    {
        if (!UIManagerCast.isConnected) return;

        if (Settings.isTutorialGame)
        {
            return;
        }

        PackManager.Show(true);

        UIManagerCast.settingsMap.SetMap(PackManager.pack);

        if(mapViewer.GetCurrent().mapPack == null)
        {
            UIManagerCast.settingsMap.UpdateInfo(null, 0, "---", "---", "---", "0/0", isFriendsMode ? "-----" : null, "---");
        }
        else
        {
            MapViewerPlayers map = mapViewer.GetCurrent() as MapViewerPlayers; 
            UIManagerCast.settingsMap.UpdateInfo(map.mapName, (int)map.gamemode, map.setup, map.timer, map.cards, map.players, isFriendsMode ? map.shareKey : null, map.difficulty);
        }
    }

    public override void OnRoomsChanged()
    {
        base.OnRoomsChanged();

        if (Settings.isTutorialGame)
        {
            return;
        }

        // Room lists are only rebuilt while this screen is active.
        if (isActive)
        {
            RoomInfo[] rooms = NetworkManager.GetRooms(isFriendsMode ? NetworkManager.eHostType.friends : NetworkManager.eHostType.others);
            // Only the rooms that pass every filter of the filters tray are listed.
            rooms = System.Array.FindAll(rooms, room => moduleFilters.IsValidSetup(room) && moduleFilters.IsValidGameMode(room) && moduleFilters.IsValidCardBonus(room) && moduleFilters.IsValidDifficulty(room) && moduleFilters.IsValidTurnTime(room));

            if (rooms.Length > 0)
            {
                // The tip counter only grows when no room is selected yet. When it reaches 5 it is
                // set to 10 so the arrow tooltip shows once; later increments start from 10 and
                // never hit 5 again.
                if (string.IsNullOrEmpty(mapViewer.GetCurrentRoom()))
                {
                    Settings.mapScrollingTipCounter++;            
                }

                if (Settings.mapScrollingTipCounter == 5)
                {
                    Settings.mapScrollingTipCounter = 10;
                    UIManager.overlay.tooltip.Open(mapViewer.go.transform, Data.tooltip.tip_mapArrows, 0.5f, OverlayTooltip.eEdge.centerFromBottom);
                }
            }
            else
            {
                // With no rooms left after filtering, the viewer's map count is reset to zero
                // before the empty list is passed on.
                mapViewer.SetMapCount(0, 0);
            }

            mapViewer.RoomsChanged(rooms);
        }
    }

    /// <summary>
    /// Called by the filters tray before it saves its values; the list is rebuilt from the lobby so
    /// rooms that no longer pass are dropped rather than shown as unavailable.
    /// </summary>
    public void ApplyFilters()
    {
        mapViewer.Reset();
        OnRoomsChanged();
    }

    void OnMapRoomIndexUpdated()
    {
        ValidateSideButtonVisiblility();
    }

    /// <summary>
    /// Takes an index into the unfiltered NetworkManager.rooms list and always joins as a public
    /// game. Indices past the end are ignored.
    /// </summary>
    void OnClickJoinRoom(int idx)
    {
        if (idx < NetworkManager.rooms.Length)
        {
            JoinGame(false, NetworkManager.rooms[idx].name);
        }
    }

    void OnConfirmed_AutomatchTokens(bool isOk)
    {
        if (isOk)
        {
            UIManager.Goto(eState.multiplayerAutomatch);
        }
    }

    public override void HandleError(int errorCode)
    {
        if (errorCode == 944) return; //another player left and the game was deleted, no reason to show an error 

        base.HandleError(errorCode);
    }

    /// <summary>
    /// Chooses the navigation target when focus leaves the auto-select area. Down picks the first
    /// visible of automatch, friends and find-game, falling back to create-game. Right goes to
    /// find-game if visible, otherwise to whatever lies Up. Left and Up use normal lookup, and any
    /// other direction gives null.
    /// </summary>
    Selectable AutoSelectBottomTray(AutoSelectOther autoSelector, MoveDirection direction)
    {
        switch (direction)
        {
            case MoveDirection.Down:
                {
                    if (btnAutomatch.gameObject.activeSelf) return btnAutomatch;
                    if (btnFriends.gameObject.activeSelf) return btnFriends;
                    if (btnFindGame.gameObject.activeSelf) return btnFindGame;
                    return btnCreateGame; 
                }

            case MoveDirection.Right:
                {
                    if (btnFindGame.gameObject.activeSelf) return btnFindGame;
                    return autoSelector.FindInDirection(MoveDirection.Up);
                }

            case MoveDirection.Left:
            case MoveDirection.Up:
                {
                    return autoSelector.FindInDirection(direction); 
                }

            default:
                return null; 
        }
    }

    public override void AndroidBackButton()
    {
        OnBackButtonPressed();
    }
}
