/*
 * Static facade over Photon that connects, hosts, joins, lists and leaves game rooms, and syncs
 * game settings through room custom properties. Init sets up the peer once, Connect starts a
 * connection that auto-joins the lobby, and Host creates a hidden, closed room that
 * SetRoomAvailable later opens. The host publishes settings with SetMapSettings and clients apply
 * them with GetMapSettings. Join either goes straight to OnSessionJoinSuccess or first through
 * GameManager.session, which calls it back. Most state lives in PhotonNetwork itself plus static
 * Settings, GameManager and RiskUser fields, and every action first checks the derived
 * isOnline/isConnected/isHost/isJoined flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static AI;

public class NetworkManager
{
    #region Class

    public enum eHostType
    {
        others,
        automatch,
        friends
    }
    private static NetworkManager networkListener;

    #endregion

    #region Init
    public NetworkManager()
    {
    }

    /// <summary>
    /// Set by Join before any join is attempted, so it holds the requested id even if joining later
    /// fails.
    /// </summary>
    public static string LastGameId { get; private set; }
    /// <summary>
    /// Must run before Connect, because it sets the app id and game version the peer connects with.
    /// UDP, CRC checks and traffic stats are set here once for the session.
    /// </summary>
    public static void Init(string photonAppId)
    {
        PhotonNetwork.SwitchToProtocol(ExitGames.Client.Photon.ConnectionProtocol.Udp);
        PhotonNetwork.networkingPeer.SetApp(photonAppId, gameVersion);
        // Reliable commands get up to 3 quick resends, and the peer drops the connection after 9
        // unacknowledged resends.
        PhotonNetwork.QuickResends = 3;
        PhotonNetwork.MaxResendsBeforeDisconnect = 9;
        PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
        PhotonNetwork.CrcCheckEnabled = true;
        PhotonNetwork.offlineMode = false;
        PhotonNetwork.networkingPeer.IsInitialConnect = true;
    }

    /// <summary>
    /// Photon only matches clients that connect with the same version string, so the "Debug_"
    /// prefix keeps development builds apart from public ones.
    /// </summary>
    private static string gameVersion { get { return Platform.isDevelopment ? "Debug_" + Version.versionPublic : Version.versionPublic; } }
    #endregion

    #region Public Functions

    /// <summary>
    /// Returns true only when a new connection attempt was started. It returns false when already
    /// connected or when the device reports no reachability; connection success itself arrives
    /// later through Photon callbacks.
    /// </summary>
    public static bool Connect()
    {
        if (isOnline)
        {
            if (!isConnected)
            {
                // The player name is set before connecting, so other clients see the device id as
                // this player's name.
                player.name = Settings.deviceID;
                PhotonNetwork.autoJoinLobby = true;
                PhotonNetwork.ConnectUsingSettings(gameVersion);
                return true;
            }
        }
        else { Debug.Log("NetworkManager.Connect() fail: no internet"); }
        return false;
    }

    /// <summary>
    /// Clears the stored RPC buffer so nothing queued from this session is carried into the next
    /// one.
    /// </summary>
    public static void Disconnect()
    {
        if (isConnected)
        {
            Settings.rpcBuffer = new string[0];
            PhotonNetwork.Disconnect();
        }
    }

    /// <summary>
    /// The room is created invisible and closed so nobody can find or join it before the host has
    /// pushed its settings; SetRoomAvailable opens it afterwards.
    /// </summary>
    public static void Host(eHostType hostType)
    {
        if (isConnected)
        {
            PhotonUser.SetPhotonData();
            RoomOptions roomOptions = new RoomOptions();
            roomOptions.IsVisible = false;
            roomOptions.IsOpen = false;
            roomOptions.MaxPlayers = GameManager.PLAYERS_MAX;
            roomOptions.CustomRoomProperties = GetRoomProperties(hostType);
            // Only keys listed here are sent with lobby room listings. GetRooms and random
            // matchmaking filter on mode, skill, user id, IP and discoverability, so those keys
            // must stay in this list.
            roomOptions.CustomRoomPropertiesForLobby = new string[] {   GameString.frSkill,	            /* 00 */
                                                                        GameString.frMode,  	        /* 01 */
                                                                        GameString.frShareKey,  	    /* 02 */
                                                                        GameString.frIP,  	            /* 03 */
                                                                        GameString.frPack,  	        /* 04 */
                                                                        GameString.frGameMode,  	    /* 05 */
                                                                        GameString.frIsAutoSetup,       /* 06 */
                                                                        GameString.frIsCardsFixed,      /* 07 */
                                                                        GameString.frTurnTime,          /* 08 */
                                                                        GameString.frUsername,          /* 09 */
                                                                        GameString.frIsDiscoverGames,   /* 10 */
                                                                        GameString.frUserID,            /* 11 */
                                                                        GameString.frDeviceID,          /* 12 */
                                                                        GameString.frMinPlayers,        /* 13 */
                                                                        GameString.frMaxPlayers,        /* 14 */
                                                                        GameString.frDifficulty};       /* 15 */
            // An empty room is kept for 300000 ms (5 minutes), while a PlayerTtl of 0 removes a
            // leaving player at once instead of keeping them inactive.
            roomOptions.EmptyRoomTtl = 300000;
            roomOptions.PlayerTtl = 0;
            // A null name lets the server generate the room id.
            PhotonNetwork.CreateRoom(null, roomOptions, null);
        }
    }

    /// <summary>
    /// Host-only and skipped until a pack is chosen. MinPlayers is always published as 1 and
    /// MaxPlayers copies the room's own limit. Some values are strings and others bools, which
    /// GetMapSettings handles by parsing each one through ToString.
    /// </summary>
    public static void SetMapSettings()
    {
        if (isHost && PackManager.pack != null)
        {
            ExitGames.Client.Photon.Hashtable hashtable = new ExitGames.Client.Photon.Hashtable()
            {
                { GameString.frPack,  PackManager.pack.id },
                { GameString.frGameMode, GameManager.gameMode.ToString() },
                { GameString.frIsAutoSetup, GameManager.isAutoSetup },
                { GameString.frIsCardsFixed, GameManager.isFixedCardValues },
                { GameString.frTurnTime, GameManager.turnTime.ToString() },
                { GameString.frUsername, RiskUser.DisplayName },
                { GameString.frIsDiscoverGames, RiskUser.discoverGames.ToString() },
                { GameString.frUserID, RiskUser.UserID },
                { GameString.frDeviceID, Settings.deviceID },
                { GameString.frMinPlayers, 1 },
                { GameString.frMaxPlayers, room.maxPlayers },
                { GameString.frDifficulty, GameManager.botDifficulty.ToString() }
            };
            room.SetCustomProperties(hashtable);
        }
    }

    /// <summary>
    /// Each key is optional: a missing key leaves the local GameManager value unchanged. Enum.Parse
    /// and bool.Parse throw on a value that isn't a valid name. The pack is applied last, after the
    /// rule settings, and the settings UI is refreshed in every case.
    /// </summary>
    public static void GetMapSettings()
    {
        Debug.Log("GetMap Settings: pack:" + room.customProperties.ContainsKey(GameString.frPack) + " = " + room.customProperties[GameString.frPack]);
        if (room.customProperties.ContainsKey(GameString.frGameMode))
            GameManager.gameMode = (GameManager.eGameMode)Enum.Parse(typeof(GameManager.eGameMode), room.customProperties[GameString.frGameMode].ToString());
        if (room.customProperties.ContainsKey(GameString.frIsAutoSetup))
            GameManager.isAutoSetup = bool.Parse(room.customProperties[GameString.frIsAutoSetup].ToString());
        if (room.customProperties.ContainsKey(GameString.frIsCardsFixed))
            GameManager.isFixedCardValues = bool.Parse(room.customProperties[GameString.frIsCardsFixed].ToString());
        if (room.customProperties.ContainsKey(GameString.frTurnTime))
            GameManager.turnTime = (GameManager.eTurnTime)Enum.Parse(typeof(GameManager.eTurnTime), room.customProperties[GameString.frTurnTime].ToString());
        if (room.customProperties.ContainsKey(GameString.frDifficulty))
            GameManager.botDifficulty = (Difficulty)Enum.Parse(typeof(Difficulty), room.customProperties[GameString.frDifficulty].ToString());
        if (room.customProperties.ContainsKey(GameString.frPack))
        {
            PackManager.SetPack(Data.packs[room.customProperties[GameString.frPack].ToString()]); PackManager.Show(true);
            UIManager.game.camera.StartSequence();
        }
        UIManager.settingsPlayers.OnUpdateMapSettings();
    }

    #region Connect and Join Room
    /// <summary>
    /// Does nothing unless connected. Automatch and reconnect go straight to the Photon join, while
    /// a normal join first goes through GameManager.session, which calls OnSessionJoinSuccess on
    /// success. The tracking event is logged as soon as the join is requested, before its outcome
    /// is known.
    /// </summary>
    public static void Join(bool isReconnect, eHostType hostType, string roomId)
    {
        if (isConnected)
        {
            LastGameId = roomId;
            if (hostType == eHostType.automatch)
            {
                NetworkManager.OnSessionJoinSuccess(hostType, roomId);
                Data.tracking.t_Game_connect.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap, new Dimension[] {
                Dimension.Set(DimensionIndexes.USERID,           DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM,        DTracking.IsPremium),
                Dimension.Set(DimensionIndexes.GAMEID,           DTracking.RoomID),
                Dimension.Set(DimensionIndexes.ISHOST,           DTracking.isHost),
                Dimension.Set(DimensionIndexes.PLAYERPOSITION,   DTracking.PlayerPosition),
                }, new Metric[] {
                Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
                Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
                Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
                Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed)
                });
            }
            else if (isReconnect)
            {
                NetworkManager.OnSessionJoinSuccess(hostType, roomId);
                Data.tracking.t_Game_reconnect.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap, new Dimension[] {
                Dimension.Set(DimensionIndexes.USERID,          DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM,       DTracking.IsPremium),
                Dimension.Set(DimensionIndexes.GAMEID,          DTracking.RoomID),
                Dimension.Set(DimensionIndexes.ISHOST,          DTracking.isHost),
                Dimension.Set(DimensionIndexes.PLAYERPOSITION,  DTracking.PlayerPosition)
                }, new Metric[] {
                Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
                Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
                Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
                Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed)
                });
            }
            else
            {
                // Only this path waits on the session service; its error callback goes to
                // NetworkRisk instead of the Photon join.
                GameManager.session.Join(roomId, NetworkRisk.OnErrorCreateServerSessionJoin, OnSessionJoinSuccess, hostType);
                Data.tracking.t_Game_connect.LogEvent(null, null, DTracking.GameType + ": " + DTracking.CurrentMap, new Dimension[] {
                Dimension.Set(DimensionIndexes.USERID,          DTracking.UserID),
                Dimension.Set(DimensionIndexes.ISPREMIUM,       DTracking.IsPremium),
                Dimension.Set(DimensionIndexes.GAMEID,          DTracking.RoomID),
                Dimension.Set(DimensionIndexes.ISHOST,          DTracking.isHost),
                Dimension.Set(DimensionIndexes.PLAYERPOSITION,  DTracking.PlayerPosition)
                }, new Metric[] {
                Metric.Set(MetricIndexes.CARDCOUNT, DTracking.CardCount),
                Metric.Set(MetricIndexes.TERRITORYCOUNT, DTracking.CountryCount),
                Metric.Set(MetricIndexes.TROOPCOUNT, DTracking.UnitCount),
                Metric.Set(MetricIndexes.TURNCOUNT, DTracking.TurnsPassed)
                });
            }
        }
    }

    /// <summary>
    /// Automatch joins a random room whose lobby properties match this player's skill and the mode
    /// name "automatch", which are the values Host writes through GetRoomProperties. FillRoom
    /// prefers rooms that are already partly filled. Friends and others join the given room id
    /// directly.
    /// </summary>
    private static void OnSessionJoinSuccess(eHostType hostType, string roomId)
    {
        PhotonUser.SetPhotonData();
        if (hostType == eHostType.automatch)
        {
            ExitGames.Client.Photon.Hashtable expectedCustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
            {
                { GameString.frSkill, Settings.skill },
                { GameString.frMode, hostType.ToString() }
            };
            PhotonNetwork.JoinRandomRoom(expectedCustomRoomProperties, GameManager.PLAYERS_MAX, MatchmakingMode.FillRoom, null, null, null);
        }
        else if (hostType == eHostType.friends || hostType == eHostType.others)
        {
            bool hasJoinedRoom = PhotonNetwork.JoinRoom(roomId);
            // Failure is only handled while the player settings screen is showing. That case
            // forces a leave, goes back a screen and shows the game-not-available popup.
            if (!hasJoinedRoom && UIManager.current.state == BaseScreen.eState.settingsPlayers)
            {
                // Forced because no room was joined, so the isJoined check in Leave would
                // otherwise skip the cleanup.
                Leave(true);
                UIManager.Back();
                UIManager.overlay.popup.Open(OverlayPopup.eType.error, Data.copy.error_gameNotAvailable);
            }
        }
    }

    /// <summary>
    /// forceLeave runs the teardown even when no room is joined. A host closes and hides the room
    /// first so nobody joins while it is being left, then the session, saved last game and RPC
    /// buffer are cleared before Photon leaves.
    /// </summary>
    public static void Leave(bool forceLeave = false)
    {
        if (isConnected)
        {
            if (isJoined || forceLeave)
            {
                if (isHost) CloseRoom();
                GameManager.session.Leave();
                Settings.ClearLastOnlineGame();
                Settings.rpcBuffer = new string[0];
                PhotonNetwork.LeaveRoom();
            }
        }
    }


    public static void CloseRoom()
    {
        if (isConnected && isJoined && isHost)
        {
            room.open = false;
            room.visible = false;
        }
    }

    /// <summary>
    /// Hands master client to the first player who is neither the current master nor this player.
    /// SendOutgoingCommands flushes the change at once instead of waiting for the next service
    /// tick, so it goes out even if the host leaves right after. With no other player, it only
    /// logs.
    /// </summary>
    public static void AssignNewHost()
    {
        if (isConnected && isJoined && isHost)
        {
            foreach (PhotonPlayer p in players)
            {
                if (!p.isMasterClient && p != player)
                {
                    Debug.Log("[NetworkManager.AssignNewHost] Handover Host to " + p.name);
                    PhotonNetwork.SetMasterClient(p);
                    PhotonNetwork.networkingPeer.SendOutgoingCommands();
                    return;
                }
            }
            Debug.Log("[NetworkManager.AssignNewHost] Couldn't Find New Host | Online Players Count: " + players.Length);
        }
    }
    #endregion

    #region Network Properties

    /// <summary>
    /// Returns false while the device is unreachable without asking Photon, so a stale connected
    /// flag is hidden offline.
    /// </summary>
    public static bool isConnected
    {
        get
        {
            if (isOnline)
            {
                return PhotonNetwork.connected;
            }
            else return false;
        }
    }

    public static bool isLobby
    {
        get
        {
            return isOnline && isConnected && PhotonNetwork.insideLobby;
        }
    }

    public static bool isOnline
    {
        get
        {
            // Only checks the device's reachability setting, not whether any server can actually
            // be reached.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }
    }

    public static bool isHost
    {
        get
        {
            if (isOnline && isConnected)
            {
                return PhotonNetwork.isMasterClient;
            }
            else return false;
        }
    }

    public static bool isJoined
    {
        get
        {
            if (isConnected && isOnline)
            {
                if (PhotonNetwork.room != null)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }
    }

    public static PhotonPlayer player
    {
        get
        {
            return PhotonNetwork.player;
        }
    }

    /// <summary>
    /// Scans the player list for the master client, and returns null when none is flagged, such as
    /// outside a room.
    /// </summary>
    public static PhotonPlayer host
    {
        get
        {
            foreach (PhotonPlayer p in players)
            {
                if (p.isMasterClient)
                {
                    return p;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Host-only; the properties are only sent when either value differs, which avoids needless
    /// property broadcasts.
    /// </summary>
    public static void SetRoomMinMaxPlayers(int minPlayers, int maxPlayers)
    {
        if (isHost && room != null)
        {
            if (room.GetMinPlayers() != minPlayers || room.GetMaxPlayers() != maxPlayers)
            {
                room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
                {
                    { GameString.frMinPlayers, minPlayers },
                    { GameString.frMaxPlayers, maxPlayers }
                });
            }
        }
    }
    #endregion

    #region Network List
    public static PhotonPlayer[] players
    {
        get
        {
            return PhotonNetwork.playerList;
        }
    }

    public static Room room
    {
        get
        {
            return PhotonNetwork.room;
        }
    }

    public static RoomInfo[] rooms
    {
        get
        {
            return PhotonNetwork.GetRoomList();
        }
    }
    #endregion

    #region Get Online Games
    /// <summary>
    /// Skips closed, hidden or empty rooms, then applies one rule per type. Friends needs mode
    /// friends, and if either side isn't discoverable the host must be a friend. After that the
    /// room must pass GetIsFriends and either share this IP or have a host in the friends list.
    /// Others takes non-friends rooms whose mode isn't automatch, and automatch takes any
    /// non-friends room. Example: type friends, mode friends, host in the list, discoverGames
    /// false: the discoverability check passes because of the friendship, and the room is added if
    /// GetIsFriends is true.
    /// </summary>
    public static RoomInfo[] GetRooms(eHostType type)
    {
        List<RoomInfo> rooms = new List<RoomInfo>();
        foreach (RoomInfo room in NetworkManager.rooms)
        {
            if (room.open == false || room.visible == false || room.playerCount <= 0) continue;
            if (type == eHostType.friends)
            {
                if (room.GetMode() != eHostType.friends)
                    continue;

                bool isInFriendsList = false;
                // Matches the room's host user id against each friend's id and stops at the first
                // match.
                foreach (RiskFriend friend in RiskUser.friends)
                {
                    if (friend.UserID == room.GetUserId())
                    {
                        isInFriendsList = true; break;
                    }
                }
                if (!RiskUser.discoverGames || !room.GetIsDiscoverGames())
                {
                    if (!isInFriendsList)
                    {
                        DebugRoomInfo(type, room, "Skip, we or the host are not discoverable and not friends", false);
                        continue;
                    }
                }
                DebugRoomInfo(type, room, "Its friends game + discoverable + same IP or Friends", room.GetIsFriends(type) && room.GetIp() == Settings.ip);
                if (room.GetIsFriends(type))
                {
                    if (room.GetIp() == Settings.ip || isInFriendsList)
                    {
                        rooms.Add(room);
                    }
                }
                // Ends the friends path here, so a friends room is never re-tested by the others
                // or automatch rules.
                continue;
            }
            if (type == eHostType.others)
            {
                DebugRoomInfo(type, room, "Not a Isfriend and mode != automatch?", (!room.GetIsFriends(type) && room.GetMode() != eHostType.automatch));
                if (!room.GetIsFriends(type) && room.GetMode() != eHostType.automatch)
                {
                    rooms.Add(room);
                    continue;
                }
            }
            if (type == eHostType.automatch)
            {
                DebugRoomInfo(type, room, "Not a friends game?", !room.GetIsFriends(type));
                if (!room.GetIsFriends(type))
                {
                    rooms.Add(room);
                    continue;
                }
            }
        }
        return rooms.ToArray();
    }

    /// <summary>
    /// Returns at once outside development builds. Otherwise it builds a rich-text line showing
    /// each test's outcome for the room.
    /// </summary>
    private static void DebugRoomInfo(eHostType type, RoomInfo room, string message, bool isInclude)
    {
        if (Platform.isDevelopment == false) return;
        string debugStr;
        debugStr = DebugMatch(isInclude ? "Add:" : "Ignore:", isInclude);
        debugStr += ", " + DebugMatch("open", room.open) + ", " + DebugMatch("visible", room.visible);

        debugStr += " " + message;
        debugStr += " <color=#a2e4f5>[" + room.GetUsername() + "]</color> to '" + type + "' " + room.playerCount + "/" + room.maxPlayers;
        debugStr += ", " + DebugMatch("Mode", room.GetMode() == type) + "(<color=#f5e6a2>" + room.GetMode() + "</color>:" + type + ")";
        debugStr += ", " + DebugMatch("IP", room.GetIp() == Settings.ip) + "(<color=#f5e6a2>" + room.GetIp() + "</color>:" + Settings.ip + ")";
        debugStr += ", " + DebugMatch("isFriends", room.GetIsFriends(type)) + "(from:" + type + ")";
        debugStr += ", " + DebugMatch("DiscoverGames", room.GetIsDiscoverGames()) + "(<color=#f5e6a2>" + room.GetIsDiscoverGames() + "</color>:" + RiskUser.discoverGames + ")";
        debugStr += "\tName: " + room.name;
    }

    /// <summary>
    /// Wraps the label in a rich-text color tag, using the second color for a match and the first
    /// otherwise.
    /// </summary>
    private static string DebugMatch(string copy, bool isMatch)
    {
        string[] colors = { "d81f1f", "65f111" };
        return "<color=#" + (isMatch ? colors[1] : colors[0]) + ">" + copy + "</color>";
    }
    #endregion

    #region Room Properties

    /// <summary>
    /// Initial lobby-visible properties set at creation. The mode is stored as its enum name, the
    /// same form automatch filtering sends in OnSessionJoinSuccess.
    /// </summary>
    private static ExitGames.Client.Photon.Hashtable GetRoomProperties(eHostType mode)
    {
        return new ExitGames.Client.Photon.Hashtable() {
            { GameString.frSkill, Settings.skill },
            { GameString.frUserID, RiskUser.UserID},
            { GameString.frIP, Settings.ip},
            { GameString.frMode, mode.ToString()}
        };
    }

    /// <summary>
    /// Host-only counterpart to Host, letting the room be listed and joined.
    /// </summary>
    public static void SetRoomAvailable()
    {
        if (isHost && room != null)
        {
            room.visible = true;
            room.open = true;
        }
    }

    /// <summary>
    /// Host-only; an empty key is ignored and no property is sent.
    /// </summary>
    public static void SetShareKey(string key)
    {
        if (isHost && key != string.Empty && room != null)
        {
            room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                { GameString.frShareKey, key },
            });
        }
    }

    /// <summary>
    /// Settings.ip is updated on every call, so GetRooms same-IP checks use it even for non-hosts.
    /// The room property is only written by a host in a room, and only for a non-empty ip.
    /// </summary>
    public static void SetIp(string ip)
    {
        Settings.ip = ip;
        if (isHost && ip != string.Empty && room != null)
        {
            room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable()
            {
                { GameString.frIP, ip },
            });
        }
    }
    #endregion
    #endregion
}
