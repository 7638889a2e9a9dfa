/*
 * Holds the change log as three parallel arrays read by the same index, newest entry first, and
 * formats the newest one into a single display string. Entry i of notes, versions and developers
 * describes the same build, and each array holds nine entries.
 */
using UnityEngine;

public static class ReleaseNotes {

	/// <summary>
	/// Each element is one build's notes as free text; a new build goes at index 0 so that copy
	/// shows it, with matching entries added at index 0 of the other two arrays.
	/// </summary>
	public static string[] notes = new string[] {
		"Bots attack with more caution - avoid attacking if it exposeds them afterwards to other countries. Objectives estimate now a minimum cost (not used yet though). Fixed danger or danger threshold for enemy country estimations that is part of a lot of the AI methods.",
		"Game end leaderboard posn formatted. Stop rank number swapping mi-anm on endgame screen. FB function was accidently wrapped in droid only. Added missing visual network connection on the skill map. Pirate map update with updated bridge. Added iOs icons with no big screen. Fixed notifications failing with urls containing '=' symbol. Fixed ticker numbers (map/player counts etc.) to handle double tripple digits. Tooltip replacer now resets all transform elements (pos, rot, scale). Re pushed the textrureProcessor. Settings is updated even when goin to help screen. Battlesequence when a country is taken over and renders 0 units now outline istill refelects former player from that country.",
		"Updated android icon. Updated manifest. Fixed social image not loading. Updated Data file. Fixed social image not loading (for real). Removed debug from game end screen. Fixed facebook not getting social image. Updated Icons in Editor folder too. Null reference error fixed in module_castButton that was tirggered after a server response. Game end screen if person is host hand over host role to next available human online player - prevents bots from not rendering and updating correctly for other remaining players. Updated icon and notification settings. gameStart server call it attempted to call 2 seconds later again if the server was busy.",
		"Fixed bug in which you can't rejoin a game because the room was closed (will be open again after 5 seconds but not visible anymore in the lobby). Fixed: when we decline to re-join a game tell the server now to leave this game. Error 791: If there is no host handled, current photon host will then tell the server to gameTakeControl and once successfull make another update of the game to the server.",
		"Removed rank number from end game. Added name to end game. Ficxed end game rank not appearing. Several null reference errors fixed in cmpNews class. I[dated textyire [re [rpcesspr tp fox ops cp,[ressed textires, missing the textureImporter advanced settings. Data cp[y updated. Lobby host will see preparing for battle message before starting game to avoid ghost players to join. Hide troops pieces now at the end of a turn time in case they are visible on the map. Fixed bug when yopu re-connect a game tit would hide the status tray in the game UI.",
		"",
		"Fixed broken spinners in avatar select when not unlocked pirates. Maybe fixed blurry social images. Ai: skips its turn if the turn time * 0.6 runs out. Optimised dice stat display. Battle dice formatting improvements. Fixed skip turn bug with fortify units panel open. Pulled new Data.cs copy update. isConnectionLost ignored if game type is not online. Added additional comments on methodsaround gameOver detections.",
		"Updated debug.log for player assignment. GameManager i debug mode 60 seconds are 15 seconds. Fixed bug in when the battle ui is open and the time runs out it would skip the next player because it called ForceNext from 2 different locations slightly after each other.",
		"When kicking a player from the lobby, was sending server wrong playerID before now correct. Updated copy on join lobby but lobby closed error. Also updated copy for terminating lobby timeout. In depth debug logging for player change in a game added. Dice logging d-key and null safe check on player start annoucement when the playerDevice was null. Dice statistics printed ou in battles. Formatted dice results in dice rolls."
	};

	/// <summary>
	/// Version strings for the same positions, listed from newest to oldest; copy shows only the
	/// first one, prefixed with "v".
	/// </summary>
	public static string[] versions = new string[] {
		"1.1.1.82",
		"1.1.1.81",
		"1.1.1.80",
		"1.1.0.79",
		"1.1.0.78",
		"1.1.0.77",
		"1.1.0.76",
		"1.1.0.75",
		"1.1.0.74"
	};
	
	/// <summary>
	/// Author tag for each entry, shown before the colon in copy.
	/// </summary>
	public static string[] developers = new string[] {
		"jmorrow",
		"jmorrow",
		"jmorrow",
		"jmorrow",
		"jmorrow",
		"kpalmer",
		"jmorrow",
		"jmorrow",
		"jmorrow"
	};

	public static string copy { get { return notes.Length > 0 ? "v" + versions[0] + "\n" + developers[0] + ": " + notes[0] : string.Empty; } }
}
