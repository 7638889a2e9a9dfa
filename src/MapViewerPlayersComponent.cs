/*
 * Turns the lobby's room list into the game carousel. RoomsChanged merges each incoming array into
 * a persistent list of CustomRoomInfo entries. Rooms are matched by share key or user id so they
 * keep their position, and entries missing from an update are marked unavailable rather than
 * removed. The current index is then re-selected through SetMapIndex, and ValidateMapIndex
 * switches between the no-games panel and the two room slots while wrapping the index over the
 * list. Exit drops the list, and Reset clears it and sets index 0.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CustomRoomInfo
{
    /// <summary>
    /// Becomes false once the room is absent from the latest lobby update.
    /// </summary>
    public bool isAvailable;
    public RoomInfo roomInfo;
}

public class MapViewerPlayersComponent : MapViewerBaseComponent
{
    /// <summary>
    /// Caps the list. New rooms beyond 250 entries are ignored, while matched rooms still receive
    /// updates.
    /// </summary>
    const int MAX_ROOMS = 250;
    RoomInfo[] rooms;
    GameObject upArrow;
    GameObject downArrow;
    GameObject noGamesPanel;
    TextMeshProUGUI noGamesText;
    HoverMapSelect mapSelect;

    List<CustomRoomInfo> _currentRooms;
    public List<CustomRoomInfo> currentRooms { get { return _currentRooms; } }

    public override void Init()
    {
        base.Init();
        upArrow = Get<Transform>(go, "btnUp").gameObject;
        downArrow = Get<Transform>(go, "btnDown").gameObject;
        noGamesPanel = BaseCore.Get<Transform>(go, "bgNoGames").gameObject;
        noGamesText = BaseCore.Get<TextMeshProUGUI>(go, "bgNoGames/txtDescription");
        mapSelect = BaseCore.Get<HoverMapSelect>(go, "HoverMapSelect");
        // Starts the ticker at -1 of -1, the same values used later when no rooms exist.
        mapTicker.Init(-1, -1);
        mapTicker.SetValue(-1);
    }

    public override void Enter()
    {
        base.Enter();
        // Online host and online join get the strangers description; every other setup gets the
        // default.
        if (Config.setupGameType == Config.eGameSetupType.onlineHost || Config.setupGameType == Config.eGameSetupType.onlineJoin)
        {
            noGamesText.text = Data.copy.ui_gameSelect_CreateGame_description_Strangers.copy;
        }
        else
        {
            noGamesText.text = Data.copy.ui_gameSelect_CreateGame_description.copy;
        }
    }

    public override void Exit()
    {
        base.Exit();
        _currentRooms = null;
    }

    public void Reset()
    {
        currentMapIndex = 0;
        if (_currentRooms != null) _currentRooms.Clear();
    }

    protected override MapViewerBase InstantiateMap(MapViewerBase prefab)
    {
        return Object.Instantiate(prefab as MapViewerPlayers);
    }

    protected override void ValidateMapIndex(ref int index, bool directionDown)
    {
        if (_currentRooms == null || _currentRooms.Count == 0)
        {
            // upArrow's active state records whether the slots are shown, so they are hidden only
            // once when the rooms run out.
            if (upArrow.activeSelf)
            {
                CurrentMap.SetInfo(null, false);
                NextMap.SetInfo(null, false);
                CurrentMap.gameObject.SetActive(false);
                NextMap.gameObject.SetActive(false);
                upArrow.SetActive(false);
                downArrow.SetActive(false);
            }
            noGamesPanel.gameObject.SetActive(true);
            mapSelect.gameObject.SetActive(false);
        }
        else
        {
            if (!upArrow.activeSelf)
            {
                CurrentMap.gameObject.SetActive(true);
                NextMap.gameObject.SetActive(true);
                upArrow.SetActive(true);
                downArrow.SetActive(true);
            }
            noGamesPanel.gameObject.SetActive(false);
            mapSelect.gameObject.SetActive(true);

            // Wraps both ways. With 3 rooms, -1 becomes 2 and 3 becomes 0.
            if (index < 0) index = _currentRooms.Count - 1;
            else if (index >= _currentRooms.Count) index = 0;

            // CurrentMap gets the old entry marked as not current, and NextMap gets the new entry
            // marked as current. SetMapIndex then swaps the two slots.
            if (currentMapIndex != -1)
            {
                (CurrentMap as MapViewerPlayers).SetRoomInfo(_currentRooms[currentMapIndex].roomInfo, _currentRooms[currentMapIndex].isAvailable, false);
            }
            (NextMap as MapViewerPlayers).SetRoomInfo(_currentRooms[index].roomInfo, _currentRooms[index].isAvailable, true);
        }

        // Runs even when there are no rooms, so the multiplayer screen is always handed the new
        // slot.
        UIManager.multiplayerGames.SetActiveMap(NextMap as MapViewerPlayers);
        UpdateRoomCount();
    }

    /// <summary>
    /// Recieves the update room info from the Lobby
    /// </summary>
    public void RoomsChanged(RoomInfo[] newRooms)
    {
        var previouslyEmptyRooms = false;
        // A transition is animated only when the list goes from empty to having rooms; other
        // refreshes update in place.
        if (_currentRooms == null || _currentRooms.Count == 0)
        {
            if (newRooms != null && newRooms.Length > 0)
            {
                previouslyEmptyRooms = true;
            }
        }

        UpdateRoomList(newRooms);
        UpdateRoomCount();
        // Refreshes the shown room with its latest info before the same index is selected again.
        if (currentMapIndex != -1 && _currentRooms.Count > 0)
        {
            (CurrentMap as MapViewerPlayers).SetRoomInfo(_currentRooms[currentMapIndex].roomInfo, _currentRooms[currentMapIndex].isAvailable, true);
        }
        // Selects the same index again so the viewer stays on its room, with directionDown set to
        // true.
        SetMapIndex(currentMapIndex, true, previouslyEmptyRooms);
        
        if (_currentRooms.Count == 0)
        {
            // With no rooms the ticker shows -1 of -1. Otherwise it shows the 1-based position
            // over the list size; for example, index 0 of 4 rooms gives value 1 and max 4.
            mapTicker.SetValueAndMax(-1, -1);
        } else
        {
            mapTicker.SetValueAndMax(currentMapIndex + 1, itemsCount);
        }

        
    }

    void UpdateRoomList(RoomInfo[] newRooms)
    {
        if (_currentRooms == null) _currentRooms = new List<CustomRoomInfo>();

        // Every entry starts as unavailable, and only entries matched in this update are set back
        // to available.
        foreach (var r in _currentRooms)
        {
            r.isAvailable = false;
        }

        // Look for existing rooms...
        if (newRooms != null && newRooms.Length > 0)
        {
            foreach (var r in newRooms)
            {
                bool matched = false;
                foreach (var rl in _currentRooms)
                {
                    if (rl.roomInfo != null)
                    {
                        // A match on either the share key or the user id replaces the stored room.
                        // Every matching entry is updated, not just the first.
                        if (rl.roomInfo.GetShareKey() == r.GetShareKey() || rl.roomInfo.GetUserId() == r.GetUserId())
                        {
                            matched = true;
                            rl.isAvailable = true;
                            rl.roomInfo = r;
                        }
                    }
                }

                if (!matched && _currentRooms.Count < MAX_ROOMS)
                {
                    var customRoomInfo = new CustomRoomInfo();
                    customRoomInfo.isAvailable = true;
                    customRoomInfo.roomInfo = r;
                    _currentRooms.Add(customRoomInfo);
                }
            }
        }
    }

    void UpdateRoomCount()
    {
        // itemsCount includes unavailable entries too, since they stay in the list.
        itemsCount = _currentRooms == null ? 0 : _currentRooms.Count;
    }

    public string GetCurrentRoom()
    {
        // Indexed by currentMapIndex, which ValidateMapIndex keeps within the list.
        if (_currentRooms == null || _currentRooms.Count == 0) return string.Empty;
        else return _currentRooms[currentMapIndex].roomInfo.name;
    }
}
