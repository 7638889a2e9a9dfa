/*
 * Runs a carousel over multiplayer rooms. RoomsChanged merges each new room array into
 * _currentRooms, where rooms are never removed, only marked unavailable, and then re-runs
 * SetMapIndex on the current index. ValidateMapIndex shows a no-games panel when the list is
 * empty; otherwise it wraps the index and fills both cards with room data. Exit drops the list, so
 * the next visit rebuilds it.
 */
using Photon;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class UiModule_mapViewerPlayersGames : UiModule_mapViewerBase {
	// exspected max rooms
	private const int MAX_ROOMS = 250;

	private RoomInfo[] rooms;

	// the overall list of rooms we can chose from
	private List<CustomRoomInfo> _currentRooms;
	public List<CustomRoomInfo> currentRooms {
		get { return _currentRooms; }
	}

	GameObject upArrow;
	GameObject downArrow;

	GameObject noGamesPanel;
	TextMeshProUGUI noGamesText;

	HoverMapSelect mapSelect;

	public override void Init() {
		base.Init();

		upArrow = this.Get<Transform>(go, "btnUp").gameObject;
		downArrow = this.Get<Transform>(go, "btnDown").gameObject;

		noGamesPanel = Ui_BaseCore.Get<Transform>(go, "bgNoGames").gameObject;
		noGamesText = Ui_BaseCore.Get<TextMeshProUGUI>(go, "bgNoGames/txtDescription");

		mapSelect = Ui_BaseCore.Get<HoverMapSelect>(go, "HoverMapSelect");

		// The ticker shows -1 until rooms arrive.
		mapTicker.Init(-1, -1);
		mapTicker.SetValue(-1);
	}

	public override void Enter() {
		base.Enter();

		if (Config.setupGameType == Config.eGameSetupType.localHost || Config.setupGameType == Config.eGameSetupType.onlineJoin) {
			noGamesText.text = Data.copy.ui_gameSelect_CreateGame_description_Strangers.copy;
		} else {
			noGamesText.text = Data.copy.ui_gameSelect_CreateGame_description.copy;
		}
	}

	public override void Exit() {
		base.Exit();

		_currentRooms = null;
	}

	protected override MapViewerMapBase InstantiateMap(MapViewerMapBase prefab) {
		return Instantiate((prefab as MapViewerPlayersMap));
	}

	protected override void ValidateMapIndex(ref int index, bool directionDown) {
		if (_currentRooms == null || _currentRooms.Count == 0) {
			// The up arrow's active state records whether the cards are visible, so they are
			// hidden only on the change to empty.
			if (upArrow.activeSelf) {
				CurrentMap.SetInfo(null, false);
				NextMap.SetInfo(null, false);
				CurrentMap.gameObject.SetActive(false);
				NextMap.gameObject.SetActive(false);
				upArrow.SetActive(false);
				downArrow.SetActive(false);
			}

			noGamesPanel.gameObject.SetActive(true);
			mapSelect.gameObject.SetActive(false);
		} else {
			if (!upArrow.activeSelf) {
				CurrentMap.gameObject.SetActive(true);
				NextMap.gameObject.SetActive(true);
				upArrow.SetActive(true);
				downArrow.SetActive(true);
			}

			noGamesPanel.gameObject.SetActive(false);
			mapSelect.gameObject.SetActive(true);

			// Example with 5 rooms: -1 wraps to 4 and 5 wraps to 0.
			if (index < 0) {
				index = _currentRooms.Count - 1;
			} else if (index >= _currentRooms.Count) {
				index = 0;
			}

			// The card leaving view gets the previously shown room marked not current, and NextMap
			// gets the target room.
			if (currentMapIndex != -1) {
				(CurrentMap as MapViewerPlayersMap).SetRoomInfo(_currentRooms[currentMapIndex].roomInfo, _currentRooms[currentMapIndex].isAvailable, false);
			}

			(NextMap as MapViewerPlayersMap).SetRoomInfo(_currentRooms[index].roomInfo, _currentRooms[index].isAvailable, true);
		}

		UiManager.multiplayerGames.SetActiveMap(NextMap as MapViewerPlayersMap);

		UpdateRoomCount();
	}

	public void RoomsChanged(RoomInfo[] newRooms) {
		bool firstTime = false;

		// firstTime is true only when the list goes from empty to non-empty. Only then does
		// SetMapIndex animate; later refreshes apply instantly.
		if (_currentRooms == null || _currentRooms.Count == 0) {
			if (newRooms != null && newRooms.Length > 0) {
				firstTime = true;
			}
		}

		UpdateRoomList(newRooms);
		UpdateRoomCount();

		// The card on screen is refreshed in place with the newest room data before the index is
		// re-applied.
		if (currentMapIndex != -1 && _currentRooms.Count > 0) {
			(CurrentMap as MapViewerPlayersMap).SetRoomInfo(_currentRooms[currentMapIndex].roomInfo, _currentRooms[currentMapIndex].isAvailable, true);
		}

		// On the first arrival, currentMapIndex is -1, which wraps to the last room. With 3 rooms,
		// the carousel opens on index 2.
		SetMapIndex(currentMapIndex, true, firstTime);

		if (_currentRooms.Count == 0) {
			mapTicker.SetValueAndMax(-1, -1);
		} else {
			mapTicker.SetValueAndMax(currentMapIndex + 1, itemsCount);
		}
	}

	private void UpdateRoomList(RoomInfo[] newRooms) {
		if (_currentRooms == null) {
			_currentRooms = new List<CustomRoomInfo>();
		}

		// Every room is first marked unavailable, and only rooms present in newRooms are marked
		// available again. Vanished rooms stay listed and show the "game full" text.
		foreach (CustomRoomInfo roomInfo in _currentRooms) {
			roomInfo.isAvailable = false;
		}

		if (newRooms != null && newRooms.Length > 0) {
			foreach (RoomInfo nr in newRooms) {
				bool foundIt = false;

				foreach (CustomRoomInfo roomInfo in _currentRooms) {
					if (roomInfo.roomInfo != null) {
						// A room matches by share key or by user id. Every matching entry takes
						// the new RoomInfo.
						if (roomInfo.roomInfo.GetShareKey() == nr.GetShareKey() || roomInfo.roomInfo.GetUserId() == nr.GetUserId()) {
							foundIt = true;
							roomInfo.isAvailable = true;
							roomInfo.roomInfo = nr;
						}
					}
				}

				// Unmatched rooms are appended only while the list holds fewer than 250 entries;
				// beyond that they are ignored.
				if (!foundIt && _currentRooms.Count < MAX_ROOMS) {
					CustomRoomInfo customRoomInfo = new CustomRoomInfo();
					customRoomInfo.isAvailable = true;
					customRoomInfo.roomInfo = nr;
					_currentRooms.Add(customRoomInfo);
				}
			}
		}
	}

	private void UpdateRoomCount() {
		itemsCount = (_currentRooms == null) ? 0 : _currentRooms.Count;
	}

	public string GetCurrentRoom() {
		if (_currentRooms == null || _currentRooms.Count == 0) {
			return string.Empty;
		}

		// Returns the name of the room at currentMapIndex.
		return _currentRooms[currentMapIndex].roomInfo.name;
	}
}
