using System;
using UnityEngine;
using System.Linq;
using System.Text;

public class DNewsCategory {
	public string id;
	public string parentCategory;
	public int priority;
	public float minTime;
	public int minTurns;
	public float minTimeSameTurn;
	public int timesPerPlayer;
	public float minValue;
	public float maxValue;
	public float chance;

	private string gameID = string.Empty;
	private int lastPlayerColor;
	private float lastTime;
	private int lastTurn;
	private float timeThisTurn;
	private int timesThisPlayer;

	private int lastGeneratedIdx = 0;
	// we use these to speed up the copy getter
	private int firstCopyIndex = -1;
	private int lastCopyIndex = -1;

	/// <summary>
	/// A category with a parent never checks or records its own state; all throttling lives in the
	/// parent.
	/// </summary>
	public bool CanDisplay(string gameID, int turn, float time, int playerColor, int currentPriority = -1, float value= 0) {
		// check parent first.
		if (!string.IsNullOrEmpty (this.parentCategory)) {
			return Data.newsCategories [this.parentCategory].CanDisplay (gameID, turn, time, playerColor, currentPriority, value);
		}

		// check if we've got a new game
		if (this.gameID != gameID) {
			this.gameID = gameID;
			this.lastPlayerColor = -1;
			this.lastTime = float.MinValue;
			this.timeThisTurn = float.MinValue;
			this.timesThisPlayer = int.MinValue;
			this.lastTurn = int.MinValue;
		}

		// see if we can show it...
		// if higher priority is playing, cancel
		if (currentPriority != -1) {
			// Lower numbers are treated as higher priority: a category whose priority exceeds the
			// one playing is refused.
			if (currentPriority < this.priority) {
				return false;
			}
		}

		// check if enough time has passed by since last play of this category
		if (time < this.lastTime + this.minTime) {
			return false;
		}

		// same with turns
		if (turn < this.lastTurn + this.minTurns) {
			return false;
		}	

		// if we picked this up previous, then only say once per whatever it is
		if (turn == lastTurn) {
			if (time < timeThisTurn + this.minTimeSameTurn) {
				return false;
			}
		}

		// now only play it x times per player
		if (this.timesThisPlayer != -1) {
			// After a reset timesThisPlayer is int.MinValue, so the per-player cap cannot block
			// until a success records a real count.
			if (this.lastPlayerColor == playerColor) {	
				if (this.timesThisPlayer >= this.timesPerPlayer) {
					return false;
				}
			}
		}

		// if we've got min and max values, respect that
		if (this.minValue > 0) {
			if (value < this.minValue) {
				return false;
			}
		}
		if (this.maxValue > 0) {
			if (value > this.maxValue) {
				return false;
			}
		}

		// if we fail the random chance, then don't show
		if (UnityEngine.Random.value > this.chance) {
			return false;
		}

		// record in case it passses
		this.lastTime = time;
		// A new turn stores 0, so the same-turn gap then counts from time zero.
		this.timeThisTurn = this.lastTurn == turn ? time : 0;
		this.timesThisPlayer = this.lastPlayerColor == playerColor ? this.timesThisPlayer + 1 : 1;
		this.lastTurn = turn;
		this.lastPlayerColor = playerColor;

		return true;
	}

	public string GetCopy(string playerName = "", int colorIdx = 0, string continent = "") {
		// Assumes all copy of this category sits in one contiguous run of Data.news; the run is
		// found once and cached.
		if (this.firstCopyIndex == -1) {
			for (int i = 0; i < Data.news.Length; i++) {
				if (Data.news [i].category == this.id && this.firstCopyIndex == -1) {
					this.firstCopyIndex = i;
				} else 			// there will be an issue if the last values of the category are not at the end of the file...
				if (Data.news [i].category != this.id && this.firstCopyIndex != -1) {
					this.lastCopyIndex = i;
					break;
				}
			}
			if (this.lastCopyIndex == -1) {
				this.lastCopyIndex = Data.news.Length;
			}
		}
			
		if (this.firstCopyIndex == -1 || this.lastCopyIndex == -1) {
			return string.Empty;
		}
			
		// Range on ints excludes the upper bound, e.g. first 4, last 7 picks 4 to 6.
		int randomIdx = UnityEngine.Random.Range (this.firstCopyIndex, this.lastCopyIndex);
		// Avoids repeating the previous line by stepping forward, wrapping to the first entry.
		if (randomIdx == this.lastGeneratedIdx) {
			randomIdx = randomIdx + 1;
			if (randomIdx >= this.lastCopyIndex) {
				randomIdx = this.firstCopyIndex;
			}
		}
		this.lastGeneratedIdx = randomIdx;

		StringBuilder copy = new StringBuilder(Data.news [randomIdx].copy);

		copy.Replace ("{name}", playerName);
		// colorIdx indexes both Config.colors and the colour names, so the two lists must align.
		copy.Replace ("{color}", "<color=#" + ToolsColor.ColorToHex_24bit (Config.colors [colorIdx]) + ">" + Data.copy.ui_game_annoucement_getReadyColour.ToArray () [colorIdx] + "</color>");
		copy.Replace ("{continent}", continent);

		return copy.ToString();
	}
}
