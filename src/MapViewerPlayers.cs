/*
 * Shows one game room in a carousel slot: the host name, game mode and player count, plus the
 * setup, timer, card and difficulty values read from the room. SetRoomInfo is the entry point. It
 * reloads the pack and title only when a different room object arrives, but refreshes all detail
 * text on every call. The icon shows a wifi sprite for discoverable local games and is switched to
 * an invite sprite when the room's name appears in the user's invites. The get-only properties
 * read the displayed text back, so callers see exactly what is on screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapViewerPlayers : MapViewerBase
{
    GameManager.eGameMode gameMode;
    Image gameModeBackground;
    Image gameModeShadow;
    TextMeshProUGUI gameModeLabel;
    TextMeshProUGUI txtPlayers;
    TextMeshProUGUI txtSetup;
    TextMeshProUGUI txtTimer;
    TextMeshProUGUI txtCards;
    TextMeshProUGUI txtDifficulty;
    Image iconWifi;
    /// <summary>
    /// Whether the room appeared in the latest lobby list. When false, the game-full text is shown
    /// instead of a player count.
    /// </summary>
    bool _isAvailable;
    public RoomInfo roomInfo { get; private set; }

    public GameManager.eGameMode gamemode { get { return gameMode; } }
    /// <summary>
    /// Empty when no room has been set.
    /// </summary>
    public string shareKey { get { return roomInfo == null ? string.Empty : roomInfo.GetShareKey(); } }
    public string setup { get { return txtSetup.text; } }
    public string timer { get { return txtTimer.text; } }
    public string cards { get { return txtCards.text; } }
    public string difficulty { get { return txtDifficulty.text; } }
    public string players { get { return txtPlayers.text; } }
    public bool isAvailable { get { return _isAvailable; } }

    protected override void Awake()
    {
        gameModeBackground = BaseCore.Get<Image>(gameObject, "MapContainer/flipContainer/gameModes/gameMode/top");
        gameModeShadow = BaseCore.Get<Image>(gameObject, "MapContainer/flipContainer/gameModes/gameMode");
        gameModeLabel = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/flipContainer/gameModes/gameMode/top/text");
        txtPlayers = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/flipContainer/bgCountPlayers/txtCount");
        txtSetup = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/DetailsTop/Setup/Value");
        txtTimer = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/DetailsTop/Timer/Value");
        txtCards = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/DetailsBottom/Cards/Value");
        txtDifficulty = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/DetailsBottom/Difficulty/Value");
        TextMeshProUGUI setupSubTitle = BaseCore.Get<TextMeshProUGUI>(gameObject, "MapContainer/DetailsTop/Setup/Title");
        // Points the setup title's translation at the setup label id.
        setupSubTitle.GetComponent<TranslationComponent>().id = Data.copy.Ui_settingsMap_labelSetup.id;

        iconWifi = BaseCore.Get<Image>(gameObject, "MapContainer/flipContainer/iconWifi");
        mapName = string.Empty;

        base.Awake();
    }

    public void SetRoomInfo(RoomInfo roomInfo, bool isAvailable, bool isCurrent)
    {
        _isAvailable = isAvailable;
        // Rooms are compared by reference. The same room object only updates the current flag, and
        // reloads pack info only when it is current.
        if (this.roomInfo != roomInfo)
        {
            this.roomInfo = roomInfo;
            SetInfo(roomInfo.GetPack(), isCurrent);
            // The wifi icon appears only for local discovered games, and only when the friends
            // setup and game discovery are both on.
            if (Config.SetupIsFriends && RiskUser.discoverGames && roomInfo.GetIsLocal() && roomInfo.GetIsDiscoverGames())
            {
                iconWifi.enabled = true;
                iconWifi.sprite = Assets.Get<Sprite>("icon_wifi");
            }
            else
            {
                iconWifi.enabled = false;
            }
            UpdateName();
        }
        else
        {
            IsCurrentMap = isCurrent;
            if (isCurrent) SetInfo(roomInfo.GetPack(), isCurrent);
        }

        txtSetup.text = roomInfo.GetIsSetupAuto() ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy;
        // The turn-time value is cast to an integer to index the seconds strings, so it must stay
        // within that array.
        txtTimer.text = Data.copy.eTurnTime_seconds.ToArray()[(int)roomInfo.GetTurnTime()];
        txtCards.text = roomInfo.GetIsCardsFixed() ? Data.copy.eCardValue_fixed.copy : Data.copy.ecCardValue_progressive.copy;
        // The difficulty key is eAiDifficulty_ followed by the enum value's name.
        txtDifficulty.text = Data.copy["eAiDifficulty_" + roomInfo.GetDifficulty().ToString()].copy;
        if (_isAvailable)
        {
            // Shows the min and max player counts separated by a slash, for example 2/6.
            txtPlayers.text = roomInfo.GetMinPlayers() + "/" + roomInfo.GetMaxPlayers();
        }
        else
        {
            txtPlayers.text = Data.copy.ui_lobby_game_full.copy;
        }
        txtPlayers.color = Config.GetGameModeColor(roomInfo.GetGameMode());
        SetGameMode(roomInfo.GetGameMode());
        // Runs last, so an invite icon overrides the wifi state set above.
        UpdateInvites();
    }

    private void UpdateName()
    {
        if (roomInfo == null) return;

        string name = roomInfo.GetUsername();

        // Applies only in English: a name ending in s or S gets just an apostrophe, and any other
        // name gets 's.
        if(Settings.language == DTranslation.eLanguage.en && !string.IsNullOrEmpty(name))
        {
            if (name[name.Length - 1] == 's' || name[name.Length - 1] == 'S')
            {
                name = name + "'";
            }
            else
            {
                name = name + "'s";
            }
        }

        // The same local discovery test used for the wifi icon picks the local game-name template.
        if (Config.SetupIsFriends && RiskUser.discoverGames && roomInfo.GetIsLocal() && roomInfo.GetIsDiscoverGames())
        {
            name = Data.copy.ui_gameSelect_ChooseGame_gameNameLocal.Vars(name);
        } else
        {
            name = Data.copy.ui_gameSelect_ChooseGame_gameName.Vars(name);
        }
        // Runs only when SetRoomInfo receives a different room object.
        mapName = name;
    }

    public void UpdateInvites()
    {
        // Matches the room name against every invite. The icon is never hidden here, so a room
        // without an invite keeps its wifi state.
        if (RiskUser.gameInvites != null && roomInfo != null)
        {
            for (int i = 0; i < RiskUser.gameInvites.Count; i++)
            {
                if (RiskUser.gameInvites[i] == roomInfo.name)
                {
                    iconWifi.sprite = Assets.Get<Sprite>("icon_inviteGame");
                    iconWifi.enabled = true;
                }
            }
        }
    }

    void SetGameMode(GameManager.eGameMode mode)
    {
        gameMode = mode;
        Config.SetGameModeColour(gameModeBackground, gameMode);
        // The label key is eGameMode_ followed by the enum member's name.
        gameModeLabel.text = Data.copy["eGameMode_" + System.Enum.GetName(typeof(GameManager.eGameMode), gameMode)].copy;
        gameModeLabel.outlineColor = Config.GetGameModeOutlineColor(gameMode);
    }

    protected override void Update()
    {

    }

    public override void MapPressed()
    {
        if(mapPack != null)
        {
            // Plays a select sound for the None, france and pirate packs and no sound for other
            // packs. The join is requested either way.
            switch (mapPack.pack)
            {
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

        UIManager.multiplayerGames.JoinGame();
    }
}
