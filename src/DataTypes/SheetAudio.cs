/*
 * Builds the table of sound-effect rows. Init fills each public DAudio field by calling Sound with
 * the field's own name, then passes every field to SetRows keyed by id. Sound is the only place
 * here that sets row values, so the rows differ only in id and files, and those two always hold
 * the same text. Fields are null until Init runs, and SetRows comes after all the assignments so
 * that it receives the built rows.
 */
namespace DataTypes {
	/// <summary>
	/// Sound effects; each plays one clip from Resources/Audio named like the row, at full volume
	/// and with no delay.
	/// </summary>
	public class SheetAudio : Sheet<DAudio> {
		/// <summary>
		/// Each field name doubles as the row's id and, through Sound, as its files value. A rename
		/// must change the field, the string in Init and the SetRows entry together, or the id will
		/// no longer match the field name.
		/// </summary>
		public DAudio sfx_BigScreenEditionFanfare;
		public DAudio sfx_GameAnnouncementCardsReceived;
		public DAudio sfx_GameAnnouncementCardsSeized;
		public DAudio sfx_GameAnnouncementCardsSeizedLimit;
		public DAudio sfx_GameAnnouncementUnitsReceived;
		public DAudio sfx_GameBattleBeginZoom;
		public DAudio sfx_GameBattleDice1;
		public DAudio sfx_GameBattleDice2;
		public DAudio sfx_GameBattleDice3;
		public DAudio sfx_GameBattleDiceBlitz;
		public DAudio sfx_GameBattleDiceToggle;
		public DAudio sfx_GameBattleEndZoom;
		public DAudio sfx_GameBattleTroopPopin;
		public DAudio sfx_GameCardsAppear;
		public DAudio sfx_GameCardsDisappear;
		public DAudio sfx_GameClickHelp;
		public DAudio sfx_GameContinentClaim;
		public DAudio sfx_GameCountryBleed;
		public DAudio sfx_GameDefeat;
		public DAudio sfx_GameDiceCollision;
		public DAudio sfx_GameExplosion;
		public DAudio sfx_GameFastForward;
		public DAudio sfx_GameGetReady;
		public DAudio sfx_GameMapZoomIn;
		public DAudio sfx_GameMoveCard;
		public DAudio sfx_GameNextButton;
		public DAudio sfx_GameNextPlayer;
		public DAudio sfx_GamePlayerCardFlip;
		public DAudio sfx_GamePlayerTrayAppear;
		public DAudio sfx_GamePlayerTrayDisappear;
		public DAudio sfx_GameSelectBlitz;
		public DAudio sfx_GameSettingsAppear;
		public DAudio sfx_GameSettingsDisappear;
		public DAudio sfx_GameSliderCancel;
		public DAudio sfx_GameSliderSelect;
		public DAudio sfx_GameSomeoneElseIsDefeated;
		public DAudio sfx_GameTapContinents;
		public DAudio sfx_GameTerritoryCardsWon;
		public DAudio sfx_GameTerritorySelect;
		public DAudio sfx_GameTimeWarning;
		public DAudio sfx_GameTradeCards;
		public DAudio sfx_GameUnitDeployed;
		public DAudio sfx_GameVictory;
		/// <summary>
		/// Game and Ui sounds are separate rows even where the names look alike, such as
		/// sfx_GameClickHelp and sfx_UiClickHelp, or sfx_GameNextButton and sfx_UiNextButton. Each
		/// has its own id and files text.
		/// </summary>
		public DAudio sfx_UiBackButton;
		public DAudio sfx_UiChromecastClick;
		public DAudio sfx_UiClickHelp;
		public DAudio sfx_UiCoinSpin;
		public DAudio sfx_UiCreateGame;
		public DAudio sfx_UiFriendAdd;
		public DAudio sfx_UiFriendRemove;
		public DAudio sfx_UiGreenTickButton;
		public DAudio sfx_UiHomeAvatarAppear;
		public DAudio sfx_UiHomeBlueButtons;
		public DAudio sfx_UiHomeClickProfile;
		public DAudio sfx_UiHomeGreenButtons;
		public DAudio sfx_UiLobbyAddHuman;
		public DAudio sfx_UiLobbyAddRobot;
		public DAudio sfx_UiLobbyRefreshPlayer;
		public DAudio sfx_UiLobbyRemovePlayer;
		public DAudio sfx_UiMapAvatarPop;
		public DAudio sfx_UiMapLockedClick;
		public DAudio sfx_UiMapScroll;
		public DAudio sfx_UiMapSelectFrance;
		public DAudio sfx_UiMapSelectPirate;
		public DAudio sfx_UiMapSelectWorld;
		public DAudio sfx_UiNextButton;
		public DAudio sfx_UiPurchaseSuccessful;
		public DAudio sfx_UiRedCloseButton;
		public DAudio sfx_UiRefreshSpinButton;
		public DAudio sfx_UiRiskNameAppear;
		public DAudio sfx_UiRiskNameSelect;
		public DAudio sfx_UiSelectAvatarPopUp;
		public DAudio sfx_UiSettingsButtonBlue;
		public DAudio sfx_UiSettingsButtonToggle;
		public DAudio sfx_UiSignUpButton;
		public DAudio sfx_UiSliderClick;
		public DAudio sfx_UiSmallButton;
		public DAudio sfx_UiSmallFooterButtons;
		public DAudio sfx_UiToggleSwitch;
		public DAudio sfx_UiTokenAwarded;
		public DAudio sfx_UiTokenIntoAvatar;
		public DAudio sfx_UiTokenWelcome;
		public DAudio sfx_UiTooltipAppear;
		public DAudio sfx_UiTooltipDisappear;
		public DAudio sfx_UiTutorialModalMovement;
		public DAudio sfx_UiTutorialPop;
		public DAudio sfx_UiTutorialTextChanged;
		public DAudio sfx_UiWhitePanelDisappear;
		public DAudio sfx_UiYellowNo;
		public DAudio sfx_UiYellowPanelDisappear;
		public DAudio sfx_UiYellowYes;
		/// <summary>
		/// sfx_horsy is the only name whose part after sfx_ starts with a lower-case letter. As
		/// with every row, its id keeps that case exactly, so a lookup written with a capital H
		/// would not match it.
		/// </summary>
		public DAudio sfx_horsy;

		/// <summary>
		/// Each line makes a new DAudio through Sound. Running Init again therefore replaces every
		/// field with a fresh object before the set is handed to SetRows, and references kept from
		/// the earlier run still point at the old objects.
		/// </summary>
		public override void Init() {
			// The string passed is the field's own name. Sound copies it into both id and files,
			// so this text sets the row's key and its files value at the same time.
			sfx_BigScreenEditionFanfare = Sound("sfx_BigScreenEditionFanfare");
			sfx_GameAnnouncementCardsReceived = Sound("sfx_GameAnnouncementCardsReceived");
			sfx_GameAnnouncementCardsSeized = Sound("sfx_GameAnnouncementCardsSeized");
			sfx_GameAnnouncementCardsSeizedLimit = Sound("sfx_GameAnnouncementCardsSeizedLimit");
			sfx_GameAnnouncementUnitsReceived = Sound("sfx_GameAnnouncementUnitsReceived");
			sfx_GameBattleBeginZoom = Sound("sfx_GameBattleBeginZoom");
			sfx_GameBattleDice1 = Sound("sfx_GameBattleDice1");
			sfx_GameBattleDice2 = Sound("sfx_GameBattleDice2");
			sfx_GameBattleDice3 = Sound("sfx_GameBattleDice3");
			sfx_GameBattleDiceBlitz = Sound("sfx_GameBattleDiceBlitz");
			sfx_GameBattleDiceToggle = Sound("sfx_GameBattleDiceToggle");
			sfx_GameBattleEndZoom = Sound("sfx_GameBattleEndZoom");
			sfx_GameBattleTroopPopin = Sound("sfx_GameBattleTroopPopin");
			sfx_GameCardsAppear = Sound("sfx_GameCardsAppear");
			sfx_GameCardsDisappear = Sound("sfx_GameCardsDisappear");
			sfx_GameClickHelp = Sound("sfx_GameClickHelp");
			sfx_GameContinentClaim = Sound("sfx_GameContinentClaim");
			sfx_GameCountryBleed = Sound("sfx_GameCountryBleed");
			sfx_GameDefeat = Sound("sfx_GameDefeat");
			sfx_GameDiceCollision = Sound("sfx_GameDiceCollision");
			sfx_GameExplosion = Sound("sfx_GameExplosion");
			sfx_GameFastForward = Sound("sfx_GameFastForward");
			sfx_GameGetReady = Sound("sfx_GameGetReady");
			sfx_GameMapZoomIn = Sound("sfx_GameMapZoomIn");
			sfx_GameMoveCard = Sound("sfx_GameMoveCard");
			sfx_GameNextButton = Sound("sfx_GameNextButton");
			sfx_GameNextPlayer = Sound("sfx_GameNextPlayer");
			sfx_GamePlayerCardFlip = Sound("sfx_GamePlayerCardFlip");
			sfx_GamePlayerTrayAppear = Sound("sfx_GamePlayerTrayAppear");
			sfx_GamePlayerTrayDisappear = Sound("sfx_GamePlayerTrayDisappear");
			sfx_GameSelectBlitz = Sound("sfx_GameSelectBlitz");
			sfx_GameSettingsAppear = Sound("sfx_GameSettingsAppear");
			sfx_GameSettingsDisappear = Sound("sfx_GameSettingsDisappear");
			sfx_GameSliderCancel = Sound("sfx_GameSliderCancel");
			sfx_GameSliderSelect = Sound("sfx_GameSliderSelect");
			sfx_GameSomeoneElseIsDefeated = Sound("sfx_GameSomeoneElseIsDefeated");
			sfx_GameTapContinents = Sound("sfx_GameTapContinents");
			sfx_GameTerritoryCardsWon = Sound("sfx_GameTerritoryCardsWon");
			sfx_GameTerritorySelect = Sound("sfx_GameTerritorySelect");
			sfx_GameTimeWarning = Sound("sfx_GameTimeWarning");
			sfx_GameTradeCards = Sound("sfx_GameTradeCards");
			sfx_GameUnitDeployed = Sound("sfx_GameUnitDeployed");
			sfx_GameVictory = Sound("sfx_GameVictory");
			sfx_UiBackButton = Sound("sfx_UiBackButton");
			sfx_UiChromecastClick = Sound("sfx_UiChromecastClick");
			sfx_UiClickHelp = Sound("sfx_UiClickHelp");
			sfx_UiCoinSpin = Sound("sfx_UiCoinSpin");
			sfx_UiCreateGame = Sound("sfx_UiCreateGame");
			sfx_UiFriendAdd = Sound("sfx_UiFriendAdd");
			sfx_UiFriendRemove = Sound("sfx_UiFriendRemove");
			sfx_UiGreenTickButton = Sound("sfx_UiGreenTickButton");
			sfx_UiHomeAvatarAppear = Sound("sfx_UiHomeAvatarAppear");
			sfx_UiHomeBlueButtons = Sound("sfx_UiHomeBlueButtons");
			sfx_UiHomeClickProfile = Sound("sfx_UiHomeClickProfile");
			sfx_UiHomeGreenButtons = Sound("sfx_UiHomeGreenButtons");
			sfx_UiLobbyAddHuman = Sound("sfx_UiLobbyAddHuman");
			sfx_UiLobbyAddRobot = Sound("sfx_UiLobbyAddRobot");
			sfx_UiLobbyRefreshPlayer = Sound("sfx_UiLobbyRefreshPlayer");
			sfx_UiLobbyRemovePlayer = Sound("sfx_UiLobbyRemovePlayer");
			sfx_UiMapAvatarPop = Sound("sfx_UiMapAvatarPop");
			sfx_UiMapLockedClick = Sound("sfx_UiMapLockedClick");
			sfx_UiMapScroll = Sound("sfx_UiMapScroll");
			// sfx_UiMapSelectFrance, sfx_UiMapSelectPirate and sfx_UiMapSelectWorld are three
			// independent rows. A further one needs a new field, a Sound call here and an entry in
			// SetRows, all spelled the same.
			sfx_UiMapSelectFrance = Sound("sfx_UiMapSelectFrance");
			sfx_UiMapSelectPirate = Sound("sfx_UiMapSelectPirate");
			sfx_UiMapSelectWorld = Sound("sfx_UiMapSelectWorld");
			sfx_UiNextButton = Sound("sfx_UiNextButton");
			sfx_UiPurchaseSuccessful = Sound("sfx_UiPurchaseSuccessful");
			sfx_UiRedCloseButton = Sound("sfx_UiRedCloseButton");
			sfx_UiRefreshSpinButton = Sound("sfx_UiRefreshSpinButton");
			sfx_UiRiskNameAppear = Sound("sfx_UiRiskNameAppear");
			sfx_UiRiskNameSelect = Sound("sfx_UiRiskNameSelect");
			sfx_UiSelectAvatarPopUp = Sound("sfx_UiSelectAvatarPopUp");
			sfx_UiSettingsButtonBlue = Sound("sfx_UiSettingsButtonBlue");
			sfx_UiSettingsButtonToggle = Sound("sfx_UiSettingsButtonToggle");
			sfx_UiSignUpButton = Sound("sfx_UiSignUpButton");
			sfx_UiSliderClick = Sound("sfx_UiSliderClick");
			sfx_UiSmallButton = Sound("sfx_UiSmallButton");
			sfx_UiSmallFooterButtons = Sound("sfx_UiSmallFooterButtons");
			sfx_UiToggleSwitch = Sound("sfx_UiToggleSwitch");
			sfx_UiTokenAwarded = Sound("sfx_UiTokenAwarded");
			sfx_UiTokenIntoAvatar = Sound("sfx_UiTokenIntoAvatar");
			sfx_UiTokenWelcome = Sound("sfx_UiTokenWelcome");
			sfx_UiTooltipAppear = Sound("sfx_UiTooltipAppear");
			sfx_UiTooltipDisappear = Sound("sfx_UiTooltipDisappear");
			sfx_UiTutorialModalMovement = Sound("sfx_UiTutorialModalMovement");
			sfx_UiTutorialPop = Sound("sfx_UiTutorialPop");
			sfx_UiTutorialTextChanged = Sound("sfx_UiTutorialTextChanged");
			sfx_UiWhitePanelDisappear = Sound("sfx_UiWhitePanelDisappear");
			sfx_UiYellowNo = Sound("sfx_UiYellowNo");
			sfx_UiYellowPanelDisappear = Sound("sfx_UiYellowPanelDisappear");
			sfx_UiYellowYes = Sound("sfx_UiYellowYes");
			sfx_horsy = Sound("sfx_horsy");

			// Receives every field in declaration order, with a => a.id as the key selector. A
			// field assigned above but missing here stays usable by name but is not among the rows
			// given to the sheet. This call must run after all the Sound calls, because its
			// arguments are read at call time.
			SetRows(a => a.id,
				sfx_BigScreenEditionFanfare,
				sfx_GameAnnouncementCardsReceived,
				sfx_GameAnnouncementCardsSeized,
				sfx_GameAnnouncementCardsSeizedLimit,
				sfx_GameAnnouncementUnitsReceived,
				sfx_GameBattleBeginZoom,
				sfx_GameBattleDice1,
				sfx_GameBattleDice2,
				sfx_GameBattleDice3,
				sfx_GameBattleDiceBlitz,
				sfx_GameBattleDiceToggle,
				sfx_GameBattleEndZoom,
				sfx_GameBattleTroopPopin,
				sfx_GameCardsAppear,
				sfx_GameCardsDisappear,
				sfx_GameClickHelp,
				sfx_GameContinentClaim,
				sfx_GameCountryBleed,
				sfx_GameDefeat,
				sfx_GameDiceCollision,
				sfx_GameExplosion,
				sfx_GameFastForward,
				sfx_GameGetReady,
				sfx_GameMapZoomIn,
				sfx_GameMoveCard,
				sfx_GameNextButton,
				sfx_GameNextPlayer,
				sfx_GamePlayerCardFlip,
				sfx_GamePlayerTrayAppear,
				sfx_GamePlayerTrayDisappear,
				sfx_GameSelectBlitz,
				sfx_GameSettingsAppear,
				sfx_GameSettingsDisappear,
				sfx_GameSliderCancel,
				sfx_GameSliderSelect,
				sfx_GameSomeoneElseIsDefeated,
				sfx_GameTapContinents,
				sfx_GameTerritoryCardsWon,
				sfx_GameTerritorySelect,
				sfx_GameTimeWarning,
				sfx_GameTradeCards,
				sfx_GameUnitDeployed,
				sfx_GameVictory,
				sfx_UiBackButton,
				sfx_UiChromecastClick,
				sfx_UiClickHelp,
				sfx_UiCoinSpin,
				sfx_UiCreateGame,
				sfx_UiFriendAdd,
				sfx_UiFriendRemove,
				sfx_UiGreenTickButton,
				sfx_UiHomeAvatarAppear,
				sfx_UiHomeBlueButtons,
				sfx_UiHomeClickProfile,
				sfx_UiHomeGreenButtons,
				sfx_UiLobbyAddHuman,
				sfx_UiLobbyAddRobot,
				sfx_UiLobbyRefreshPlayer,
				sfx_UiLobbyRemovePlayer,
				sfx_UiMapAvatarPop,
				sfx_UiMapLockedClick,
				sfx_UiMapScroll,
				sfx_UiMapSelectFrance,
				sfx_UiMapSelectPirate,
				sfx_UiMapSelectWorld,
				sfx_UiNextButton,
				sfx_UiPurchaseSuccessful,
				sfx_UiRedCloseButton,
				sfx_UiRefreshSpinButton,
				sfx_UiRiskNameAppear,
				sfx_UiRiskNameSelect,
				sfx_UiSelectAvatarPopUp,
				sfx_UiSettingsButtonBlue,
				sfx_UiSettingsButtonToggle,
				sfx_UiSignUpButton,
				sfx_UiSliderClick,
				sfx_UiSmallButton,
				sfx_UiSmallFooterButtons,
				sfx_UiToggleSwitch,
				sfx_UiTokenAwarded,
				sfx_UiTokenIntoAvatar,
				sfx_UiTokenWelcome,
				sfx_UiTooltipAppear,
				sfx_UiTooltipDisappear,
				sfx_UiTutorialModalMovement,
				sfx_UiTutorialPop,
				sfx_UiTutorialTextChanged,
				sfx_UiWhitePanelDisappear,
				sfx_UiYellowNo,
				sfx_UiYellowPanelDisappear,
				sfx_UiYellowYes,
				sfx_horsy);
		}

		/// <summary>
		/// Also used by SheetMusic.
		/// </summary>
		public static DAudio Sound(string id) {
			// A new DAudio is made on each call, so no two rows share an object, and changing one
			// row's values after Init leaves the others as they were.
			DAudio a = new DAudio();
			// id is the value the a => a.id selector hands to SetRows, so it is the row's key in
			// the sheet.
			a.id = id;
			// files gets the same text as id, so the two start identical. Only code that sets
			// files after Sound returns can make them differ.
			a.files = id;
			// Set to true for every row built here, whether by Init or by any other caller of
			// Sound.
			a.isResources = true;
			// volumes and delays are strings holding one value each, "1" and "0", while volMobile
			// and volCast below are floats. Sound takes only the id, so a row that needs other
			// values must set them on the returned object.
			a.volumes = "1";
			a.delays = "0";
			// volMobile and volCast are both 1, so every row made here uses the same level for
			// both. A caller that needs a different level for one of them has to set it after
			// Sound returns.
			a.volMobile = 1f;
			a.volCast = 1f;
			// Returns the object without adding it anywhere. Init gets its rows into the sheet
			// only through its own SetRows call, so any other caller of Sound must do the same.
			return a;
		}
	}
}
