/*
 * Shows one multiplayer room as a card. Awake caches the labels and the three game-mode markers
 * before base Awake runs. SetRoomInfo fills them from a RoomInfo, and MapPressed plays a pack
 * sound and asks the multiplayer screen to join. The wifi icon serves as both the local-discovery
 * marker and the invite marker: SetRoomInfo sets it, and UpdateInvites can then swap it to the
 * invite sprite.
 */
using Photon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DataTypes;

public class MapViewerPlayersMap : MapViewerMapBase {
	// the room info
	public RoomInfo roomInfo { get; private set; }

	// all possible gamemodes
	private GameObject[] gamemodes;

	// currently selected gamemode
	private int gameMode;
	public int gamemode { get { return gameMode; } }

	// UI references
	private TextMeshProUGUI txtPlayers;
	private TextMeshProUGUI txtSetup;
	private TextMeshProUGUI txtTimer;
	private TextMeshProUGUI txtCards;

	private Image iconWifi;

	private bool _isAvailable;

	public string shareKey { get { return roomInfo == null ? string.Empty : roomInfo.GetShareKey(); } }
	public string setup { get { return txtSetup.text; } }
	public string timer { get { return txtTimer.text; } }
	public string cards { get { return txtCards.text; } }
	public string players { get { return txtPlayers.text; } }

	public bool isAvailable { get { return _isAvailable; } }

	protected override void Awake() {
		// SetGameMode activates the entry whose index equals the room's game mode cast to int, so
		// this order must match those values.
		gamemodes = new GameObject[3];

		gamemodes[0] = gameObject.Get<Transform>("MapContainer/flipContainer/gameModes/worldDomination").gameObject;
		gamemodes[1] = gameObject.Get<Transform>("MapContainer/flipContainer/gameModes/secretMission").gameObject;
		gamemodes[2] = gameObject.Get<Transform>("MapContainer/flipContainer/gameModes/capitals").gameObject;

		txtPlayers = gameObject.Get<TextMeshProUGUI>("MapContainer/flipContainer/bgCountPlayers/txtCount");
		txtSetup = gameObject.Get<TextMeshProUGUI>("MapContainer/txtSetup");
		txtTimer = gameObject.Get<TextMeshProUGUI>("MapContainer/txtTimer");
		txtCards = gameObject.Get<TextMeshProUGUI>("MapContainer/txtCards");

		var titleSetup = gameObject.Get<TextMeshProUGUI>("MapContainer/titleSetup");
		titleSetup.GetComponent<CmpTranslate>().id = Data.copy.Ui_settingsMap_labelSetup.id;

		iconWifi = gameObject.Get<Image>("MapContainer/flipContainer/iconWifi");

		// This runs before base.Awake, which works because the mapName setter finds its label
		// lazily.
		mapName = string.Empty;

		base.Awake();
	}

	public void SetRoomInfo(RoomInfo roomInfo, bool isAvailable, bool isCurrent) {
		_isAvailable = isAvailable;

		// Only a different RoomInfo reference refreshes the pack, the icon and the name. For the
		// same reference, only the current flag changes, and the pack is re-applied only when the
		// card becomes current.
		if (this.roomInfo != roomInfo) {
			this.roomInfo = roomInfo;
			SetInfo(roomInfo.GetPack(), isCurrent);

			if (Config.SetupIsFriends && RiskUser.discoverGames && roomInfo.GetIsLocal() && roomInfo.GetIsDiscoverGames()) {
				iconWifi.enabled = true;
				iconWifi.sprite = Assets.Get<Sprite>("icon_wifi");
			} else {
				iconWifi.enabled = false;
			}

			UpdateName();
		} else {
			IsCurrentMap = isCurrent;

			if (isCurrent) {
				SetInfo(roomInfo.GetPack(), isCurrent);
			}
		}

		// These labels are rewritten on every call, whether or not the room changed.
		txtSetup.text = roomInfo.GetIsSetupAuto() ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy;
		// The turn-time enum value is used as an index into the seconds strings, so a value of 2
		// selects the third entry.
		txtTimer.text = Data.copy.eTurnTime_seconds.ToArray()[(int)roomInfo.GetTurnTime()];
		txtCards.text = roomInfo.GetIsCardsFixed() ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy;

		if (_isAvailable) {
			// Available rooms show the minimum and maximum player counts joined by a slash.
			// Unavailable rooms show the "game full" text instead.
			txtPlayers.text = roomInfo.GetMinPlayers() + "/" + roomInfo.GetMaxPlayers();
		} else {
			txtPlayers.text = Data.copy.ui_lobby_game_full.copy;
		}

		txtPlayers.color = Config.GetGameModeColor(roomInfo.GetGameMode());

		SetGameMode((int)roomInfo.GetGameMode());

		// This runs last, so an invite marker overrides the wifi icon set above.
		UpdateInvites();
	}

	private void UpdateName() {
		if (roomInfo == null) {
			return;
		}

		string roomName = roomInfo.GetUsername();
		// English names get a possessive: "Chris" becomes "Chris'" and "Anna" becomes "Anna's".
		if (Settings.language == eLanguage.en) {
			if (roomName[roomName.Length - 1] == 's' || roomName[roomName.Length - 1] == 'S') {
				roomName += "'";
			} else {
				roomName += "'s";
			}
		}

		// This uses the same condition as the wifi icon to choose the local-game name template.
		if (Config.SetupIsFriends && RiskUser.discoverGames && roomInfo.GetIsLocal() && roomInfo.GetIsDiscoverGames()) {
			roomName = Data.copy.ui_gameSelect_ChooseGame_gameNameLocal.Vars(roomName);
		} else {
			roomName = Data.copy.ui_gameSelect_ChooseGame_gameName.Vars(roomName);
		}

		mapName = roomName;
	}

	public void UpdateInvites() {
		if (RiskUser.gameInvites != null && roomInfo != null) {
			for (int i = 0; i < RiskUser.gameInvites.Count; i++) {
				// Invites are matched by room name. A match switches the icon to the invite
				// sprite, and nothing here switches it back.
				if (RiskUser.gameInvites[i] == roomInfo.name) {
					iconWifi.sprite = Assets.Get<Sprite>("icon_inviteGame");
					iconWifi.enabled = true;
				}
			}
		}
	}

	private void SetGameMode(int gameMode) {
		this.gameMode = gameMode;

		for (int i = 0; i < gamemodes.Length; i++) {
			// At most one marker is active. A mode outside 0–2 leaves all three hidden.
			gamemodes[i].SetActive(i == gameMode);
		}
	}

	protected override void Update() {
	}

	public override void MapPressed() {
		if (mapPack != null) {
			// Packs other than these three values play no sound, but the join still happens.
			switch (mapPack.pack) {
				case DPack.ePack.None:
					Data.audio.sfx_UiMapSelectWorld.Play();
					break;

				case DPack.ePack.france:
					Data.audio.sfx_UiMapSelectFrance.Play();
					break;

				case DPack.ePack.pirate:
					Data.audio.sfx_UiMapSelectPirate.Play();
					break;
			}
		}

		UiManager.multiplayerGames.JoinGame();
	}
}
