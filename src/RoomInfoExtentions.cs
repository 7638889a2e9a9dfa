/*
 * Reads a Photon room's custom properties into typed lobby settings, and each getter falls back to
 * a fixed default when its key is absent. Text-valued entries are read through ToString, so any
 * stored type works for them, while userId needs a boxed long. The enum and bool parsing in
 * several getters throws on unrecognized text instead of falling back. GetIsFriends and GetIsLocal
 * combine these getters with the local Settings.ip and friend list.
 */
using ExitGames.Client.Photon;
using System;

public static class RoomInfoExtentions
{
    public static string GetShareKey(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("shareKey"))
        {
            // Upper-cased, so codes compare the same whatever case they were stored in.
            return roomInfo.customProperties["shareKey"].ToString().ToUpper();
        }
        return string.Empty;
    }

    public static bool GetIsDiscoverGames(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("isDiscoverGames"))
        {
            string isDiscoverGamesStr = roomInfo.customProperties["isDiscoverGames"].ToString().ToLower();
            bool isDiscoverGames = false;
            // TryParse leaves false for any text other than true or false, so a malformed value
            // reads as not discoverable.
            bool.TryParse(isDiscoverGamesStr, out isDiscoverGames);
            return isDiscoverGames;
        }
        return false;
    }

    public static string GetIp(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("ip"))
        {
            return roomInfo.customProperties["ip"].ToString().ToUpper();
        }
        return string.Empty;
    }

    public static long GetUserId(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("userId"))
        {
            // Unlike the string getters this unboxes, so a value stored as int rather than long
            // throws.
            return (long)roomInfo.customProperties["userId"];
        }
        return 0L;
    }

    public static string GetDeviceId(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("deviceId"))
        {
            return roomInfo.customProperties["deviceId"].ToString();
        }
        return string.Empty;
    }

    public static int GetMaxPlayers(this RoomInfo roomInfo)
    {
        // A null room yields 0 here and in GetMinPlayers, unlike the other getters, which read
        // roomInfo.customProperties straight away.
        if (roomInfo == null)
        {
            return 0;
        }

        if (roomInfo.customProperties.ContainsKey("maxPlayers"))
        {
            string maxPlayersStr = roomInfo.customProperties["maxPlayers"].ToString().ToLower();
            int maxPlayers = roomInfo.maxPlayers;
            int.TryParse(maxPlayersStr, out maxPlayers);
            return maxPlayers;
        }
        // Without the key, the room's own Photon player limit is used.
        return roomInfo.maxPlayers;
    }

    public static int GetMinPlayers(this RoomInfo roomInfo)
    {
        if (roomInfo == null)
        {
            return 0;
        }

        if (roomInfo.customProperties.ContainsKey("minPlayers"))
        {
            string minPlayersStr = roomInfo.customProperties["minPlayers"].ToString().ToLower();
            int minPlayers = roomInfo.playerCount;
            int.TryParse(minPlayersStr, out minPlayers);
            return minPlayers;
        }
        // Without the key, the current player count serves as the minimum.
        return roomInfo.playerCount;
    }

    public static GameManager.eGameMode GetGameMode(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("gameMode"))
        {
            string gameModeStr = roomInfo.customProperties["gameMode"].ToString();
            // Enum.Parse matches member names case-sensitively and throws on an unknown name;
            // numeric text is accepted as well.
            return (GameManager.eGameMode)Enum.Parse(typeof(GameManager.eGameMode), gameModeStr);
        }
        return GameManager.eGameMode.worldDomination;
    }

    public static string GetUsername(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("userName"))
        {
            return roomInfo.customProperties["userName"].ToString();
        }
        return "Player";
    }

    public static DataTypes.Packs GetPack(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("pack"))
        {
            string packName = roomInfo.customProperties["pack"].ToString();
            // Looks the pack up by its stored name; without the key it falls back to
            // Data.packs[0].
            return Data.packs[packName];
        }
        return Data.packs[0];
    }

    public static bool GetIsSetupAuto(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("isAutoSetup"))
        {
            // bool.Parse accepts True or False in any case and throws on other text; the same
            // holds in GetIsCardsFixed.
            return bool.Parse(roomInfo.customProperties["isAutoSetup"].ToString());
        }
        return true;
    }

    public static bool GetIsCardsFixed(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("isCardsFixed"))
        {
            return bool.Parse(roomInfo.customProperties["isCardsFixed"].ToString());
        }
        return true;
    }

    public static GameManager.eTurnTime GetTurnTime(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("turnTime"))
        {
            return (GameManager.eTurnTime)Enum.Parse(typeof(GameManager.eTurnTime), roomInfo.customProperties["turnTime"].ToString());
        }

        return GameManager.eTurnTime.seconds90;
    }

    public static NetworkManager.eHostType GetMode(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("mode"))
        {
            return (NetworkManager.eHostType)Enum.Parse(typeof(NetworkManager.eHostType), roomInfo.customProperties["mode"].ToString());
        }
        return NetworkManager.eHostType.others;
    }

    public static AI.Difficulty GetDifficulty(this RoomInfo roomInfo)
    {
        if (roomInfo.customProperties.ContainsKey("difficulty"))
        {
            return (AI.Difficulty)Enum.Parse(typeof(AI.Difficulty), roomInfo.customProperties["difficulty"].ToString());
        }

        return AI.Difficulty.medium;
    }

    public static bool GetIsFriends(this RoomInfo roomInfo, NetworkManager.eHostType expectedType)
    {
        if (roomInfo.customProperties.ContainsKey("mode"))
        {
            // A room marked friends always counts; otherwise it counts only when friends are
            // expected and the host either has the same IP as Settings.ip or has a userId found in
            // RiskUser.friends.
            if (roomInfo.customProperties["mode"].ToString() == NetworkManager.eHostType.friends.ToString())
            {
                return true;
            }
            else if (expectedType == NetworkManager.eHostType.friends)
            {
                if (GetIp(roomInfo) == Settings.ip)
                {
                    return true;
                }
                else
                {
                    long userId = GetUserId(roomInfo);
                    // For example, with mode "others", expectedType friends, a different IP and
                    // host userId 42, the result is true only if some friend has UserID 42.
                    foreach (RiskFriend friend in RiskUser.friends)
                    {
                        if (friend.UserID == userId)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public static bool GetIsLocal(this RoomInfo roomInfo)
    {
        // True only when the room's stored IP, upper-cased, equals Settings.ip exactly; a room
        // without an ip key gives an empty string.
        return GetIp(roomInfo) == Settings.ip;
    }
}
