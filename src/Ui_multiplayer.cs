/*
 * Shared base for multiplayer screens. It manages auto-connect on enter, exit and app resume, and
 * offers three ways into a room: by share key, by invite key, or by room id from the game list.
 * JoinGame asks for token confirmation before joining, and subclasses extend OnRoomsChanged to
 * refresh their lists, which also re-runs the auto-connect check.
 */
using UnityEngine;
using System;

public class Ui_multiplayer : Ui
{
    public Ui_multiplayer(eState state) : base(state) { }

    public override void Init()
    {
        base.Init();
    }

    public override void Exit(eState stateNext, bool isCloseTray)
    {
        base.Exit(stateNext, isCloseTray);

        // Auto-connect state survives re-entering the same state and is only cleared when moving
        // to a different one.
        if (stateNext != state)
        {
            AutoConnect_Clear();
        }
    }

    public override void OnBackButtonPressed()
    {
        base.OnBackButtonPressed();
    }

    public override void Enter()
    {
        base.Enter(); 

        // A stored last online game takes priority and is set up for auto-connect. Otherwise the
        // normal auto-connect check runs.
        if(Settings.IsLastOnlineGameValid)
        {
            Debug.Log("ReconnectOffline #2: Ui_Multiplayer Enter() " + Settings.lastOnlineGameId);

            AutoConnect_Setup(Settings.lastOnlineGameId, true);
        }
        else
        {
            AutoConnect_Check(); 
        }
    }

    void OnApplicationPause(bool isPause)
    {
        if(UiManager.current != null)
        {
            // With a current screen set, resume handling only runs for the games list and
            // automatch screens. With none set, it continues.
            if (UiManager.current.state != eState.multiplayerGames && UiManager.current.state != eState.multiplayerAutomatch) return;
        }

        // Only on resume, not on pause, and only while this screen is active.
        if (isActive && !isPause)
        {
            AutoConnect_Check();

            OnRoomsChanged();
        }
    }

    public virtual void OnRoomsChanged()
    {
        if(isActive)
        {
            AutoConnect_Check();
        }
    }

    public void OnJoinedLobby()
    {
        if (isActive)
        {
            AutoConnect_Check();
        }
    }

    /// <summary>
    /// Looks for a lobby room whose share key matches the input after uppercasing. The first match
    /// sets up a friends join, closes the tray, applies the room's pack when present, and moves to
    /// player settings, returning true. An empty key or no match returns false.
    /// </summary>
    public bool JoinByShareKey(string shareKey)
    {
        //check friend room 
        if (shareKey == string.Empty) return false;

        shareKey = shareKey.ToUpper();

        RoomInfo[] rooms = NetworkManager.rooms;

        for (int i = 0; i < rooms.Length; i++)
        {
            if (rooms[i].GetShareKey() == shareKey)
            {
                Config.setupGameType = Config.eGameSetupType.friendsJoin;
                CloseTray();
                var pack = rooms[i].GetPack();
                if (pack != null) PackManager.SetPack(rooms[i].GetPack());
                NetworkManager.Join(false, NetworkManager.eHostType.friends, rooms[i].name);
                UiManager.Goto(eState.settingsPlayers);

                return true; 
            }
        }

        return false; 
    }

    public void JoinAfterInvite(string keyPhoton)
    {
        AutoConnect_Setup(keyPhoton, true);

        // On the games list screen, OnRoomsChanged runs the auto-connect check now instead of
        // waiting for the next room update.
        if (UiManager.current.state == eState.multiplayerGames) OnRoomsChanged(); 
    }

    //join a room from the game list page 
    public void JoinGame(bool isFriends, string roomId)
    {
        // When not connected, the call does nothing.
        if (NetworkManager.isConnected)
        {
            ContinueWithTokens(
                (bool isOk) =>
                {
                    // Auto-connect is cleared whether or not the token prompt is accepted.
                    AutoConnect_Clear();

                    if (isOk)
                    {
                        int c = NetworkManager.rooms.Length;
                        bool roomFull = false;

                        for (int i = 0; i < c; i++)
                        {
                            // roomFull becomes true when roomId is still listed in
                            // NetworkManager.rooms, and only then does the join go ahead.
                            // Otherwise the game-full info popup is shown.
                            if (NetworkManager.rooms[i].name == roomId)
                            {
                                roomFull = true;
                            }
                        }

                        if (roomFull)
                        {
                            Config.setupGameType = isFriends ? Config.eGameSetupType.friendsJoin : Config.eGameSetupType.onlineJoin;

                            if (isFriends)
                            {
                                NetworkManager.Join(false, NetworkManager.eHostType.friends, roomId);
                            }
                            else
                            {
                                NetworkManager.Join(false, NetworkManager.eHostType.others, roomId);
                            }

                            UiManager.Goto(eState.settingsPlayers);
                        }
                        else
                        {
                            UiManager.overlay.popup.Open(UiModule_popup.eType.info, Data.copy.ui_lobby_game_full_info);
                        }
                    }
                    else
                    {
                        UiManager.overlay.spinner.Close();
                    }
                }, Data.copy.popup_tokensJoinOk, Settings.GetTokenCost(isFriends ? Config.eGameSetupType.friendsJoin : Config.eGameSetupType.onlineJoin)
            );
        }
    }

    /// <summary>
    /// Builds a short status text. When online and connected it gives "Status: " plus Photon's
    /// detailed state and a newline. Otherwise it gives "\nNo Internet!" when offline, or "\nNot
    /// connected to the server" when online but disconnected.
    /// </summary>
    public string GetOnlineStatusCopy()
    {
        string statusCopy = string.Empty;

        if (NetworkManager.isOnline && NetworkManager.isConnected)
        {
            statusCopy = "Status: " + PhotonNetwork.connectionStateDetailed.ToString() + "\n";
        }

        if (!NetworkManager.isOnline)
        {
            statusCopy += "\nNo Internet!";
        }
        else if (!NetworkManager.isConnected)
        {
            statusCopy += "\nNot connected to the server";
        }

        return statusCopy;
    }
}
