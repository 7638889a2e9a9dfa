/*
 * Builds the table of help tooltips in code. Init creates one Tooltip per public field through
 * Row, which also collects each new row into the rows list, and then hands the whole list to
 * SetRows with row.id as the key. Each field and its list entry are the same object, so a screen
 * can reach a tooltip through the field or through its id. Row depends on the list already
 * existing, so Init must create it before the first Row call, and no field is filled until Init
 * has run.
 */
using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// Help tooltips, in English: the first line is the title and the rest the body; {0}, {1}...
	/// are filled by the caller through Vars. Tooltip components on screens name a row by its id.
	/// </summary>
	public class SheetTooltip : Sheet<Tooltip> {
		/// <summary>
		/// Each public field stays null until Init assigns it; the id string passed to Row is
		/// spelled exactly as the field name, which keeps a field and the id that names it in step.
		/// </summary>
		public Tooltip Ui_settingsMap_GameMode_RapidPercentageHelp;
		public Tooltip Ui_settingsMap_GameMode_RapidRoundHelp;
		public Tooltip Ui_settingsMap_GameMode_WorldDominationHelp;
		public Tooltip tip_createAccountLoginApple;
		public Tooltip tip_createAccountLoginFacebook;
		public Tooltip tip_createAccountLoginGoogle;
		public Tooltip tip_createAccountLoginRisk;
		public Tooltip tip_createAccountLoginRiskU13;
		public Tooltip tip_diceArrows;
		/// <summary>
		/// The _TVOS row is a separate text for the same control; Init always builds both and
		/// leaves the choice between them to the caller.
		/// </summary>
		public Tooltip tip_diceArrows_TVOS;
		public Tooltip tip_homeCreateName;
		public Tooltip tip_homeCreatePassword;
		public Tooltip tip_homeGlobalDominationAvailable;
		/// <summary>
		/// O13 and U13 rows are two wordings of the same home-screen help; as with the _TVOS rows,
		/// both are built and the caller chooses.
		/// </summary>
		public Tooltip tip_homeHelp_O13_friends;
		public Tooltip tip_homeHelp_O13_online;
		public Tooltip tip_homeHelp_O13_passPlay;
		public Tooltip tip_homeHelp_O13_single;
		public Tooltip tip_homeHelp_U13_friends;
		public Tooltip tip_homeHelp_U13_passPlay;
		public Tooltip tip_homeHelp_U13_single;
		public Tooltip tip_homeProfileButton;
		public Tooltip tip_lobby_addPlayer_offline;
		public Tooltip tip_lobby_addPlayer_online;
		public Tooltip tip_lobby_addRobot;
		public Tooltip tip_lobby_friendsManager;
		public Tooltip tip_mapArrows;
		public Tooltip tip_mapSettings;
		public Tooltip tip_mapSettingsButton;
		public Tooltip tip_scrollProfile;
		public Tooltip tip_scrollSettings;
		/// <summary>
		/// Only some ui_gameHelp rows carry {0}..{3} placeholders; every other row here has none,
		/// so its text is shown as written.
		/// </summary>
		public Tooltip ui_gameHelp_aiTurnOffline;
		public Tooltip ui_gameHelp_aiTurnOnline;
		public Tooltip ui_gameHelp_attackDice;
		public Tooltip ui_gameHelp_attackDice_TVOS;
		public Tooltip ui_gameHelp_cardBonusFixed;
		public Tooltip ui_gameHelp_cardBonusProgressive;
		public Tooltip ui_gameHelp_continentBonus;
		public Tooltip ui_gameHelp_deployUnits;
		public Tooltip ui_gameHelp_forcedTrade;
		public Tooltip ui_gameHelp_fortifyUnits;
		public Tooltip ui_gameHelp_moveUnits;
		public Tooltip ui_gameHelp_otherPlayerTurn;
		public Tooltip ui_gameHelp_phaseAttack;
		public Tooltip ui_gameHelp_phaseClaim;
		public Tooltip ui_gameHelp_phaseDraft;
		public Tooltip ui_gameHelp_phaseFortify;
		public Tooltip ui_gameHelp_players;
		public Tooltip ui_gameSelect_Filters_GameMode_AllHelp;
		public Tooltip ui_gameSelect_Filters_GameMode_RapidPercentageHelp;
		public Tooltip ui_gameSelect_Filters_GameMode_RapidRoundHelp;
		public Tooltip ui_gameSelect_Filters_GameMode_WorldDominationHelp;
		public Tooltip ui_gameSelect_enterID_findGameHelp;
		public Tooltip ui_game_LeaderHelp;
		public Tooltip ui_profile_rankHelp_O13;
		public Tooltip ui_profile_rankHelp_U13;

		/// <summary>
		/// Collects rows in creation order for the single SetRows call; only Row adds to it, and
		/// Row is called only from Init.
		/// </summary>
		List<Tooltip> rows;

		/// <summary>
		/// Init rebuilds everything: a new list replaces the old one, so a second call does not
		/// double the entries, and every field is reassigned to a fresh Tooltip.
		/// </summary>
		public override void Init() {
			// Must come before the first Row call, which adds to this list and would hit a null
			// reference otherwise.
			rows = new List<Tooltip>();

			// Game modes on the map settings.
			Ui_settingsMap_GameMode_RapidPercentageHelp = Row("Ui_settingsMap_GameMode_RapidPercentageHelp", "Territory race\nThe first player to hold the target share of the map wins.");
			// The three game-mode texts reappear below under ui_gameSelect_Filters ids; they are
			// distinct rows with distinct ids, so editing one text leaves its twin unchanged.
			Ui_settingsMap_GameMode_RapidRoundHelp = Row("Ui_settingsMap_GameMode_RapidRoundHelp", "Timed rounds\nThe game ends after a set number of rounds. Whoever holds the most territories then wins.");
			Ui_settingsMap_GameMode_WorldDominationHelp = Row("Ui_settingsMap_GameMode_WorldDominationHelp", "Total conquest\nPlay until one army holds every territory.");
			// Account.
			tip_createAccountLoginApple = Row("tip_createAccountLoginApple", "Platform games service\nSign in with the games service of your device to keep your progress.");
			tip_createAccountLoginFacebook = Row("tip_createAccountLoginFacebook", "Social account\nSign in with your social account to find friends and keep your progress.");
			tip_createAccountLoginGoogle = Row("tip_createAccountLoginGoogle", "Games service\nSign in with your games service account to keep your progress on every device.");
			tip_createAccountLoginRisk = Row("tip_createAccountLoginRisk", "Player account\nAlready have a player name and a password? Sign in here.");
			tip_createAccountLoginRiskU13 = Row("tip_createAccountLoginRiskU13", "Player account\nAsk a parent to help you sign in with your player name and password.");
			// Battle.
			tip_diceArrows = Row("tip_diceArrows", "Number of dice\nUse the arrows to choose how many dice to roll.");
			tip_diceArrows_TVOS = Row("tip_diceArrows_TVOS", "Number of dice\nSwipe left or right to choose how many dice to roll.");
			// Home.
			tip_homeCreateName = Row("tip_homeCreateName", "Player name\nCreate a player name in the settings so friends can find you.");
			tip_homeCreatePassword = Row("tip_homeCreatePassword", "Password\nAdd a password in the settings to keep your account safe.");
			tip_homeGlobalDominationAvailable = Row("tip_homeGlobalDominationAvailable", "Online play\nGames with players from everywhere are now open to you.");
			tip_homeHelp_O13_friends = Row("tip_homeHelp_O13_friends", "Friends\nCreate a game and invite your friends, or join one of theirs.");
			tip_homeHelp_O13_online = Row("tip_homeHelp_O13_online", "Online\nPlay against people from around the world.");
			tip_homeHelp_O13_passPlay = Row("tip_homeHelp_O13_passPlay", "Pass and play\nPlay with others on this device, passing it on each turn.");
			tip_homeHelp_O13_single = Row("tip_homeHelp_O13_single", "Single player\nPlay against computer opponents.");
			tip_homeHelp_U13_friends = Row("tip_homeHelp_U13_friends", "Friends\nPlay with friends you know.");
			tip_homeHelp_U13_passPlay = Row("tip_homeHelp_U13_passPlay", "Pass and play\nTake turns with family and friends on this device.");
			tip_homeHelp_U13_single = Row("tip_homeHelp_U13_single", "Single player\nPlay against computer opponents.");
			tip_homeProfileButton = Row("tip_homeProfileButton", "Your profile\nSee your rank, your stats and your avatar here.");
			// Lobby and map selection.
			tip_lobby_addPlayer_offline = Row("tip_lobby_addPlayer_offline", "Add a player\nAdd a person who plays on this device.");
			tip_lobby_addPlayer_online = Row("tip_lobby_addPlayer_online", "Open a seat\nOpen a seat for another person to join.");
			tip_lobby_addRobot = Row("tip_lobby_addRobot", "Add a bot\nAdd a computer opponent.");
			tip_lobby_friendsManager = Row("tip_lobby_friendsManager", "Invite friends\nSend invitations to your friends.");
			tip_mapArrows = Row("tip_mapArrows", "More maps\nUse the arrows to browse the maps.");
			tip_mapSettings = Row("tip_mapSettings", "Game options\nChange the game mode, the turn time and the card values here.");
			tip_mapSettingsButton = Row("tip_mapSettingsButton", "Options\nOpen the game options.");
			tip_scrollProfile = Row("tip_scrollProfile", "Scroll\nScroll down to see more.");
			tip_scrollSettings = Row("tip_scrollSettings", "Scroll\nScroll down to see more settings.");
			// In-game help: {0} is the device player's name, {1} their colour; the card texts get the
			// card names of gameCards_names*.
			ui_gameHelp_aiTurnOffline = Row("ui_gameHelp_aiTurnOffline", "Computer's turn\nA computer player is moving. You play {1}; your turn comes soon.");
			// Only {1}, the colour, appears in this text; the caller still passes the name as {0},
			// since the index, not the number of placeholders, decides which value lands where.
			ui_gameHelp_aiTurnOnline = Row("ui_gameHelp_aiTurnOnline", "Bot's turn\nA bot is playing for a player who left. You play {1}.");
			ui_gameHelp_attackDice = Row("ui_gameHelp_attackDice", "Dice\nThe attacker rolls up to three dice, the defender up to two. The highest rolls are compared in pairs and the defender wins ties.");
			ui_gameHelp_attackDice_TVOS = Row("ui_gameHelp_attackDice_TVOS", "Dice\nThe attacker rolls up to three dice, the defender up to two. The highest rolls are compared in pairs and the defender wins ties. Swipe to choose the dice and press to roll.");
			// With card names A, B, C as {1}, {2}, {3} and W as {0}, this reads "Three A: 4
			// troops. Three B: 6 troops. Three C: 8 troops. W: 10 troops."; the numbers are fixed
			// in the text, not computed.
			ui_gameHelp_cardBonusFixed = Row("ui_gameHelp_cardBonusFixed", "Set values\nThree {1}: 4 troops. Three {2}: 6 troops. Three {3}: 8 troops. {0}: 10 troops.");
			// Unlike the fixed-value row, only {1} to {3} appear here; a {0} supplied by the
			// caller is simply not shown.
			ui_gameHelp_cardBonusProgressive = Row("ui_gameHelp_cardBonusProgressive", "Set values\nEach set traded in this game is worth more troops than the one before. A set is three of a kind ({1}, {2}, {3}) or one of each.");
			ui_gameHelp_continentBonus = Row("ui_gameHelp_continentBonus", "Continent bonus\nHold every territory of a continent at the start of your turn to get its bonus troops.");
			ui_gameHelp_deployUnits = Row("ui_gameHelp_deployUnits", "Place troops\nChoose how many troops to place here.");
			ui_gameHelp_forcedTrade = Row("ui_gameHelp_forcedTrade", "Trade required\nWith five or more cards you must trade a set: three of a kind ({1}, {2}, {3}) or one of each.");
			ui_gameHelp_fortifyUnits = Row("ui_gameHelp_fortifyUnits", "Move troops\nChoose how many troops to move. At least one stays behind.");
			ui_gameHelp_moveUnits = Row("ui_gameHelp_moveUnits", "Move in\nChoose how many troops move into the conquered territory.");
			ui_gameHelp_otherPlayerTurn = Row("ui_gameHelp_otherPlayerTurn", "Another player's turn\nWait for your turn. You play {1}.");
			ui_gameHelp_phaseAttack = Row("ui_gameHelp_phaseAttack", "Attack\n{0}, attack enemy neighbours from territories with two or more troops, then go on to the next step.");
			ui_gameHelp_phaseClaim = Row("ui_gameHelp_phaseClaim", "Claim\nTake turns choosing empty territories until the map is full.");
			// With {0} = P1 and {1} = red, the body becomes "P1, place all your new troops on your
			// red territories."
			ui_gameHelp_phaseDraft = Row("ui_gameHelp_phaseDraft", "Draft\n{0}, place all your new troops on your {1} territories.");
			ui_gameHelp_phaseFortify = Row("ui_gameHelp_phaseFortify", "Fortify\nMove troops once between connected territories, then end your turn.");
			ui_gameHelp_players = Row("ui_gameHelp_players", "Players\nYou are {0}, playing {1}. Here you see the territories and troops of every player.");
			// Game list filters.
			ui_gameSelect_Filters_GameMode_AllHelp = Row("ui_gameSelect_Filters_GameMode_AllHelp", "All modes\nShow games of every mode.");
			// Twin of the map-settings row above with the same text; keep both in step by hand
			// when the wording changes.
			ui_gameSelect_Filters_GameMode_RapidPercentageHelp = Row("ui_gameSelect_Filters_GameMode_RapidPercentageHelp", "Territory race\nThe first player to hold the target share of the map wins.");
			ui_gameSelect_Filters_GameMode_RapidRoundHelp = Row("ui_gameSelect_Filters_GameMode_RapidRoundHelp", "Timed rounds\nThe game ends after a set number of rounds. Whoever holds the most territories then wins.");
			ui_gameSelect_Filters_GameMode_WorldDominationHelp = Row("ui_gameSelect_Filters_GameMode_WorldDominationHelp", "Total conquest\nPlay until one army holds every territory.");
			ui_gameSelect_enterID_findGameHelp = Row("ui_gameSelect_enterID_findGameHelp", "Game ID\nShare this ID so friends can find your game.");
			ui_game_LeaderHelp = Row("ui_game_LeaderHelp", "Leader\nHow close the leading player is to winning.");
			ui_profile_rankHelp_O13 = Row("ui_profile_rankHelp_O13", "Rank\nWin games against other players to climb the ranks.");
			ui_profile_rankHelp_U13 = Row("ui_profile_rankHelp_U13", "Rank\nWin games to climb the ranks.");

			// Hands over every row built above in the order Row was called; ToArray copies the
			// list's contents, so later changes to rows would not reach the array.
			SetRows(row => row.id, rows.ToArray());
		}

		/// <summary>
		/// The other languages repeat the English text: DTranslation.copy has no fallback of its own.
		/// </summary>
		Tooltip Row(string id, string en) {
			// Every field of this sheet is built through this one line, so a change to how tooltip
			// texts are stored is made in one place.
			Tooltip row = new Tooltip(id, en, en, en, en, en);
			// Adding here rather than in Init means no row can be created without being
			// registered.
			rows.Add(row);
			// Returns the very instance stored in the list, so the field and the SetRows entry are
			// the same object.
			return row;
		}
	}
}
