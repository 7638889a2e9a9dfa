/*
 * Abstract cast-screen base that shows the current game settings on the cast display. Init looks
 * up the mode badge, map, detail, game ID and player-ticker widgets by child path and hides the
 * game ID panel. UpdateInfo writes the values into those widgets and picks tutorial or game-mode
 * styling. UpdateFromSettings builds those values from the live Settings. UpdateInfo does nothing
 * unless a cast session is active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using TMPro;
using DataTypes;

public abstract class SettingsScreenCast : BaseScreenCast
{

	protected TextMeshProUGUI txtMapName;
	
	private TextMeshProUGUI	txtSetup;
	private Image			gameModeBackground;
	private Image			gameModeShadow;
	private TextMeshProUGUI txtGameMode;
	private TextMeshProUGUI	txtTimer;
	private TextMeshProUGUI	txtCards;
	private TextMeshProUGUI	txtDifficulty;
	private TextMeshProUGUI	txtPlayers;
	private TextMeshProUGUI txtGameID;
	protected Ticker playerTicker;

	protected Packs currentMap;


	//CONSTRUCTOR
	public SettingsScreenCast(eState state) : base(state)
	{
	}

	//INIT
	public override void Init()
	{
		base.Init();

		gameModeBackground	= BaseCore.Get<Image>(gameObject, "groupGameTypes/gameMode/top");
		gameModeShadow		= BaseCore.Get<Image>(gameObject, "groupGameTypes/gameMode");
		txtGameMode			= BaseCore.Get<TextMeshProUGUI>(gameObject, "groupGameTypes/gameMode/top/text");
		txtMapName			= BaseCore.Get<TextMeshProUGUI>(gameObject, "txtMap");
		txtSetup 			= Get<TextMeshProUGUI>("groupGameTypes/Details/Setup/Value");
		txtTimer 			= Get<TextMeshProUGUI>("groupGameTypes/Details/Timer/Value");
		txtCards 			= Get<TextMeshProUGUI>("groupGameTypes/Details/Cards/Value");
		txtDifficulty 		= Get<TextMeshProUGUI>("groupGameTypes/Details/Difficulty/Value");
		txtGameID			= BaseCore.Get<TextMeshProUGUI>(gameObject, "bgGameID/txtShareKey");
		// The game ID panel stays hidden until UpdateInfo receives a non-empty game ID.
		txtGameID.transform.parent.gameObject.SetActive(false);
		playerTicker 		= BaseCore.Get<Ticker>(gameObject, "bgPlayers");
	}

	//ENTER
	public override void Enter()
	{
		base.Enter();
	}

	public void UpdateFromSettings()
	{
		// Once the tutorial label is showing, settings refreshes are skipped, so the tutorial
		// badge is not overwritten by the regular game mode.
		if (txtGameMode.text == Data.copy.mapPack_name_tutorial.copy) return;
		
		// Map name, players and game ID are passed as null. A null game ID hides the ID panel. The
		// timer text indexes the turn-time copy list by the numeric value of GameManager.turnTime.
		UpdateInfo(
			null,
			(int)Settings.gameMode,
			Settings.isAutoSetup ? Data.copy.eSetup_auto.copy : Data.copy.eSetup_manual.copy,
			Data.copy.eTurnTime_seconds.ToArray()[(int)GameManager.turnTime],
			Settings.isFixedCardValues.ToString(),
			null, null,
			Data.copy["eAiDifficulty_"+Settings.botDifficulty].copy);
	}
	

	/// <summary>
	/// A gamemode of -1 selects the tutorial badge, which uses sprite color index 2. Any other
	/// value is treated as a GameManager.eGameMode value.
	/// </summary>
	public virtual void UpdateInfo(string mapName, int gamemode, string setup, string timer, string cards, string players, string gameID, string difficulty)
	{
		// Without an active cast session, none of the widgets are touched.
		if(!UIManagerCast.isConnected) return;

		if(gamemode == -1)
		{
			Config.SetSpriteColor(gameModeBackground,	2);
			txtGameMode.text = Data.copy.mapPack_name_tutorial.copy;
			txtGameMode.outlineColor = Config.GetTutorialOutlineColor();
		}
		else
		{
			Config.SetSpriteColor(gameModeBackground,	gamemode);
			// The copy key joins "eGameMode_" with the name of the enum member whose value equals
			// gamemode.
			txtGameMode.text = Data.copy["eGameMode_"+Enum.GetName(typeof(GameManager.eGameMode), gamemode)].copy;
			txtGameMode.outlineColor = Config.GetGameModeOutlineColor((GameManager.eGameMode)gamemode);
		}

		txtSetup.text		= setup;
		txtTimer.text		= timer;
		txtCards.text		= cards;
		txtDifficulty.text	= difficulty;

		// A null or empty gameID hides the share-key panel. Otherwise the panel is shown with the
		// ID.
		if(!string.IsNullOrEmpty(gameID))
		{
			UIManager.SetUiGameObjectActive(txtGameID.rectTransform.parent.gameObject, true);
			txtGameID.text = gameID;
		}
		else
		{
			UIManager.SetUiGameObjectActive(txtGameID.rectTransform.parent.gameObject, false);
		}
	}

	public virtual void UpdatePlayerTicker(int value, int max)
	{
		playerTicker.SetValueAndMax(value, max);
	}

	public virtual void SetMap(Packs pack)
	{
		// The pack is only recorded when it differs from the current one, so overriding classes
		// can react to a change.
		if (currentMap == pack) return;

		currentMap = pack;
	}
}
