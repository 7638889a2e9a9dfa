/*
 * Builds the tutorial steps in code. Init creates one DTutorial per public field through Step,
 * which fills the text, chaining, placement and timing data and adds the row to the rows list;
 * after the last Step call the list goes to SetRows keyed by id. Steps link to each other only
 * through nextTutorial, a string naming another row's id, and an empty string ends the chain. Step
 * needs the list to exist, so Init creates it first.
 */
using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// The steps of the tutorial game, in English, in the order GameTutorial shows them. The first
	/// line of a step is its title; the rest is a format string: {0} the device player's colour,
	/// {1} their name, {2} the continent just captured, {3} and {4} the platform action in lower
	/// and upper case. A step with a next step chains to it on tap.
	/// </summary>
	public class SheetTutorial : Sheet<DTutorial> {
		/// <summary>
		/// All fields stay null until Init runs; each id passed to Step matches its field name, and
		/// the nextTutorial values refer to those ids.
		/// </summary>
		public DTutorial tutorial_welcome;
		public DTutorial tutorial_gameObjective;
		public DTutorial tutorial_mapControls;
		public DTutorial tutorial_yourTurn;
		public DTutorial tutorial_draft2;
		public DTutorial tutorial_draft3;
		public DTutorial tutorial_draft3_tvOS;
		public DTutorial tutorial_attackPhase;
		public DTutorial tutorial_attack1;
		public DTutorial tutorial_attack2;
		public DTutorial tutorial_attack4;
		public DTutorial tutorial_attack5;
		public DTutorial tutorial_attack5_battleMode;
		public DTutorial tutorial_attack6_battleMode;
		public DTutorial tutorial_attack7_diceSelection;
		public DTutorial tutorial_attack7_diceSelection_tvOS;
		public DTutorial tutorial_attack11_rollDice;
		public DTutorial tutorial_attack10_blitz;
		public DTutorial tutorial_attack12_outcome;
		public DTutorial tutorial_attack13_battleWon;
		public DTutorial tutorial_attack14_deployTroops;
		public DTutorial tutorial_attack15_attackAgain;
		public DTutorial tutorial_territoryCardReceived;
		public DTutorial tutorial_cardsTray1;
		public DTutorial tutorial_fortify1;
		public DTutorial tutorial_fortify5;
		public DTutorial tutorial_fortify2;
		public DTutorial tutorial_fortify3;
		public DTutorial tutorial_fortify4;
		public DTutorial tutorial_fortify4_tvOS;
		public DTutorial tutorial_continents;
		public DTutorial tutorial_continentCaptured;
		public DTutorial tutorial_settingsTray;
		public DTutorial tutorial_complete;

		/// <summary>
		/// Filled by Step in call order and passed to SetRows at the end of Init; Init replaces it
		/// on each call, so repeated calls do not duplicate rows.
		/// </summary>
		List<DTutorial> rows;

		public override void Init() {
			rows = new List<DTutorial>();

			// These local constants only shorten the Step calls; each stands for the enum value of
			// the same name.
			const DTutorial.eGuidePosition top = DTutorial.eGuidePosition.top;
			const DTutorial.eGuidePosition center = DTutorial.eGuidePosition.center;
			const DTutorial.eGuidePosition bottom = DTutorial.eGuidePosition.bottom;
			const DTutorial.eArrowPoints hide = DTutorial.eArrowPoints.hide;

			// Start of the game: the last step opens the troops announcement (mapControls, or
			// gameObjective where the map controls step is dropped).
			tutorial_welcome = Step("tutorial_welcome", "Welcome\nHello {1}! You lead the {0} army. This short game shows you how to play.", "tutorial_gameObjective", center, "", hide, 0.5f);
			// Chain: welcome to gameObjective to mapControls, whose next step is empty and so ends
			// it.
			tutorial_gameObjective = Step("tutorial_gameObjective", "Your goal\nTake over every territory on the map by defeating the other armies.", "tutorial_mapControls", center, "", hide, 0f);
			// Targets mapTop with its arrow hidden; only attack13_battleWon and complete show an
			// arrow.
			tutorial_mapControls = Step("tutorial_mapControls", "Moving around\nDrag to move the map and pinch to zoom in and out.", "", bottom, "mapTop", hide, 0f);
			// Draft.
			tutorial_yourTurn = Step("tutorial_yourTurn", "Your turn\nEach turn has three steps: draft new troops, attack, then fortify.", "tutorial_draft2", center, "", hide, 0.5f);
			// {4} starts a sentence, so the upper-case action goes here: with {4} = Tap and {0} =
			// red the body reads "Tap one of your red territories to place new troops on it."
			tutorial_draft2 = Step("tutorial_draft2", "Draft your troops\n{4} one of your {0} territories to place new troops on it.", "", bottom, "", hide, 0f);
			tutorial_draft3 = Step("tutorial_draft3", "How many\nSlide to pick the number of troops to place, then confirm.", "", top, "", hide, 0.5f);
			// Differs from draft3 only in text; position, next step, target and delay match, so
			// whichever row the caller picks behaves the same.
			tutorial_draft3_tvOS = Step("tutorial_draft3_tvOS", "How many\nPress up or down to pick the number of troops to place, then confirm.", "", top, "", hide, 0.5f);
			tutorial_attackPhase = Step("tutorial_attackPhase", "All troops placed\n{4} Next to go on to the attack.", "", center, "", hide, 0.5f);
			// Attack.
			tutorial_attack1 = Step("tutorial_attack1", "Time to attack\nConquer at least one territory this turn to earn a territory card.", "tutorial_attack2", center, "", hide, 0.5f);
			// Chain: attack1 to attack2 to attack4; attack4 has no next step, so the chain stops
			// there.
			tutorial_attack2 = Step("tutorial_attack2", "Attack rules\nA territory needs two or more troops to attack, as one always stays behind. You can only attack a neighbour.", "tutorial_attack4", center, "", hide, 0f);
			tutorial_attack4 = Step("tutorial_attack4", "Pick an attacker\n{4} one of your territories that borders an enemy.", "", bottom, "", hide, 0f);
			// {3} falls mid-sentence, so the lower-case action is used: with {3} = tap this reads
			// "Now tap a neighbouring enemy territory to attack it."
			tutorial_attack5 = Step("tutorial_attack5", "Pick a target\nNow {3} a neighbouring enemy territory to attack it.", "", bottom, "", hide, 0.5f);
			tutorial_attack5_battleMode = Step("tutorial_attack5_battleMode", "The battle\nThis is your army. The attacker rolls up to three dice.", "tutorial_attack6_battleMode", top, "", hide, 0.5f);
			// Chain: attack5_battleMode to attack6_battleMode to attack7_diceSelection to
			// attack11_rollDice; the tvOS dice-selection row also names attack11_rollDice, so both
			// variants end the same way.
			tutorial_attack6_battleMode = Step("tutorial_attack6_battleMode", "The defender\nThe defender rolls up to two dice. The highest dice are compared and the defender wins ties.", "tutorial_attack7_diceSelection", top, "", hide, 0f);
			tutorial_attack7_diceSelection = Step("tutorial_attack7_diceSelection", "Choose your dice\nMore dice give better odds. Pick how many dice to roll, or blitz to fight it out at once.", "tutorial_attack11_rollDice", top, "", hide, 0f);
			tutorial_attack7_diceSelection_tvOS = Step("tutorial_attack7_diceSelection_tvOS", "Choose your dice\nMore dice give better odds. Press left or right to pick how many dice to roll, or blitz to fight it out at once.", "tutorial_attack11_rollDice", top, "", hide, 0f);
			tutorial_attack11_rollDice = Step("tutorial_attack11_rollDice", "Roll\n{4} the dice to roll them.", "", top, "", hide, 0f);
			tutorial_attack10_blitz = Step("tutorial_attack10_blitz", "Blitz\nBlitz keeps rolling until one side wins or your attacker runs out of spare troops.", "", top, "", hide, 0.5f);
			tutorial_attack12_outcome = Step("tutorial_attack12_outcome", "The result\nFor each pair of dice, the side with the lower roll loses one troop.", "", top, "", hide, 0.5f);
			// Arrow points down at the "region" target; the only other visible arrow is on
			// tutorial_complete, pointing up at btnHelp.
			tutorial_attack13_battleWon = Step("tutorial_attack13_battleWon", "Territory taken\nYou defeated every defender. The territory is yours!", "", bottom, "region", DTutorial.eArrowPoints.down, 0.5f);
			tutorial_attack14_deployTroops = Step("tutorial_attack14_deployTroops", "Move in\nChoose how many troops move into the new territory.", "", top, "", hide, 0.5f);
			tutorial_attack15_attackAgain = Step("tutorial_attack15_attackAgain", "Keep going\nAttack again, or {3} Next when you are done attacking.", "", center, "", hide, 0.5f);
			// Cards.
			tutorial_territoryCardReceived = Step("tutorial_territoryCardReceived", "Territory card\nYou earned a card for conquering a territory. Trade sets of three for extra troops.", "", center, "", hide, 0.5f);
			tutorial_cardsTray1 = Step("tutorial_cardsTray1", "Your cards\nCollect three of a kind or one of each, and trade the set for troops at the start of your turn.", "", top, "", hide, 0.5f);
			// Fortify: fortify1 when a move is possible, fortify3 when none is.
			tutorial_fortify1 = Step("tutorial_fortify1", "Fortify\nAt the end of your turn you may move troops once between connected territories.", "tutorial_fortify5", center, "", hide, 0.5f);
			tutorial_fortify5 = Step("tutorial_fortify5", "Move troops\n{4} a territory with spare troops to move them.", "", bottom, "", hide, 0f);
			tutorial_fortify2 = Step("tutorial_fortify2", "Choose where\nNow {3} a connected territory of yours to send the troops to.", "", bottom, "", hide, 0.5f);
			tutorial_fortify3 = Step("tutorial_fortify3", "Nothing to move\nNone of your territories can move troops right now. {4} Next to end your turn.", "", center, "", hide, 0.5f);
			tutorial_fortify4 = Step("tutorial_fortify4", "How many\nSlide to choose how many troops to move, then confirm.", "", top, "", hide, 0.5f);
			tutorial_fortify4_tvOS = Step("tutorial_fortify4_tvOS", "How many\nPress up or down to choose how many troops to move, then confirm.", "", top, "", hide, 0.5f);
			// Shown when they come up.
			tutorial_continents = Step("tutorial_continents", "Continents\nHold a whole continent at the start of your turn to get bonus troops.", "", bottom, "", hide, 0.5f);
			// Only this row uses {2}; the continent name must sit at index 2 even though {0} and
			// {1} do not appear.
			tutorial_continentCaptured = Step("tutorial_continentCaptured", "Continent captured\nAll of {2} is yours. Hold it to get bonus troops every turn.", "", bottom, "continent", hide, 0.5f);
			tutorial_settingsTray = Step("tutorial_settingsTray", "Game menu\nHere you can change the game options or leave the game.", "", center, "", hide, 0.5f);
			// Combines {1} for the name with {4} at the start of a sentence, and sets both a
			// target and an upward arrow, where most rows use an empty target and hide.
			tutorial_complete = Step("tutorial_complete", "Tutorial complete\nWell done, {1}! You know the basics. {4} the help button whenever you need a reminder.", "", center, "btnHelp", DTutorial.eArrowPoints.up, 0.5f);

			// Registers rows in Step call order, which is the order written above, with each row's
			// id as the key.
			SetRows(row => row.id, rows.ToArray());
		}

		/// <summary>
		/// The other languages repeat the English text: DTranslation.copy has no fallback of its own.
		/// target is empty, "mapTop", "mapBottom", "region", "continent", "btnHelp" or a path under
		/// the game screen, as GameTutorial reads it.
		/// </summary>
		DTutorial Step(string id, string en, string nextTutorial, DTutorial.eGuidePosition guidePosition, string target, DTutorial.eArrowPoints arrowPoints, float delay) {
			// Every property is set in one initializer, so a row is fully filled before it is
			// added to the list.
			DTutorial row = new DTutorial {
				id = id, en = en, de = en, fr = en, es = en, it = en,
				nextTutorial = nextTutorial,
				guidePosition = guidePosition,
				target = target,
				arrowPoints = arrowPoints,
				delay = delay
			};
			// Every row built through Step is registered here; a DTutorial made any other way
			// would not reach SetRows.
			rows.Add(row);
			// Returns the same instance kept in the list, so the field and the registered row are
			// one object.
			return row;
		}
	}
}
