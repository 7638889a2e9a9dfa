/*
 * Shared base for the cast settings screens. Init looks up four game-mode groups, the info texts,
 * the game ID panel and the player ticker. UpdateInfo shows the group whose index matches the mode
 * and fills in the texts, and UpdateFromSettings feeds it from local settings. SetMap only records
 * the current pack and leaves navigation to subclasses.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public abstract class UiC_settings : UiC
{
	private GameObject[] gamemodes = null;
    protected TextMeshProUGUI txtMapName = null;
	private TextMeshProUGUI txtSetup = null;
	private TextMeshProUGUI txtTimer = null;
	private TextMeshProUGUI txtCards = null;
    private TextMeshProUGUI txtPlayers = null;
    private TextMeshProUGUI txtGameID = null;

    protected CmpTicker playerTicker = null;

	protected DataTypes.Packs currentMap = null;

	public UiC_settings(UiC.eState state) : base(state)
	{

    }
    public override void Init()
    {
        base.Init();

        // The index order is the game-mode number that UpdateInfo compares against, so mode 2
        // shows the capitals group.
        gamemodes = new GameObject[4];
		gamemodes[0] = Ui_BaseCore.Get<Transform>(this.gameObject, "groupGameTypes/worldDomination").gameObject;
		gamemodes[1] = Ui_BaseCore.Get<Transform>(this.gameObject, "groupGameTypes/secretMission").gameObject;
		gamemodes[2] = Ui_BaseCore.Get<Transform>(this.gameObject, "groupGameTypes/capitals").gameObject;
        gamemodes[3] = Ui_BaseCore.Get<Transform>(this.gameObject, "groupGameTypes/tutorial").gameObject;

        txtMapName = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "txtMap");
		txtSetup = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "groupGameTypes/txtSetup");
		txtTimer = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "groupGameTypes/txtTimer");
		txtCards = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "groupGameTypes/txtCards");
        txtGameID = Ui_BaseCore.Get<TextMeshProUGUI>(this.gameObject, "bgGameID/txtShareKey");
        // The game ID panel starts hidden, and UpdateInfo shows it only when given a non-empty ID.
        txtGameID.transform.parent.gameObject.SetActive(false);

        playerTicker = Ui_BaseCore.Get<CmpTicker>(this.gameObject, "bgPlayers");
    }
    public override void Enter()
    {
        base.Enter();
    }

    public void UpdateFromSettings()
	{
		if (gamemodes[3].gameObject.activeSelf) return; // tutorial has custom UI
		
		// Map name, players and game ID are passed as null, so this path always hides the game ID
		// panel. The timer text is picked from the copy array by turn-time index, and the cards
		// text is the bool's "True" or "False".
		UpdateInfo(
			null,
			(int)Settings.gameMode,
			(Settings.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy),
			Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime],
			Settings.isFixedCardValues.ToString(),
			null,
            null);
	}

    public virtual void UpdateInfo(string mapName, int gamemode, string setup, string timer, string cards, string players, string gameID)
	{
		// A mode outside 0 to 3 leaves every group hidden.
		for (int i = 0; i < gamemodes.Length; ++i)
			gamemodes[i].SetActive(i == gamemode);

		txtSetup.text = setup;
		txtTimer.text = timer;
		txtCards.text = cards;

        if (string.IsNullOrEmpty(gameID) == false)
        {
            UiManager.SetUiGameObjectActive(txtGameID.rectTransform.parent.gameObject, true);
            txtGameID.text = gameID;
        }
        else
        {
            UiManager.SetUiGameObjectActive(txtGameID.rectTransform.parent.gameObject, false);
        }
	}
    public virtual void UpdatePlayerTicker(int value, int max)
    {
        playerTicker.SetValueAndMax(value, max);
    }
    
    public virtual void SetMap(DataTypes.Packs pack)
	{
		// Setting the same pack again returns here, but overrides that call this method still
		// navigate afterwards.
		if (currentMap == pack)
			return;
		
		currentMap = pack;
	}
}
