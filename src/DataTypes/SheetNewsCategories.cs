using System.Collections.Generic;

namespace DataTypes {
	/// <summary>
	/// The kinds of news the TV ticker reports, with the limits DNewsCategory.CanDisplay applies:
	/// priority (a lower number wins), seconds and turns between two reports, seconds between
	/// reports in the same turn, reports in a row for one player, the range the reported value must
	/// fall in (0 for no limit) and the chance to report. The texts are the Data.news rows of the
	/// same category.
	/// </summary>
	public class SheetNewsCategories : Sheet<DNewsCategory> {
		public DNewsCategory attack_aggressive;
		public DNewsCategory attack_lose;
		public DNewsCategory attack_loseStreak;
		public DNewsCategory attack_nearlyWonGame;
		public DNewsCategory attack_noAttack;
		public DNewsCategory attack_win;
		public DNewsCategory attack_winStreak;
		public DNewsCategory cards_dontTurnIn;
		public DNewsCategory cards_forceTurnIn;
		public DNewsCategory cards_takeFromPlayer;
		public DNewsCategory cards_turnIn;
		public DNewsCategory comms_allianceBroken;
		public DNewsCategory comms_allianceFormed;
		public DNewsCategory comms_multipleAlliancesBroken;
		public DNewsCategory connectivity_unpaused;
		public DNewsCategory domination_25p;
		public DNewsCategory domination_50p;
		public DNewsCategory domination_75p;
		public DNewsCategory domination_totalTroops;
		public DNewsCategory draft_continent;
		public DNewsCategory draft_highTroop;
		public DNewsCategory draft_lowTroop;
		public DNewsCategory fortify_amass;
		public DNewsCategory fortify_skip;
		public DNewsCategory mood_Angry;
		public DNewsCategory mood_Concerned;
		public DNewsCategory mood_Happy;
		public DNewsCategory mood_Neutral;
		public DNewsCategory mood_Sad;
		public DNewsCategory mood_Shock;
		public DNewsCategory mood_Taunt;
		public DNewsCategory mood_Triumph;
		public DNewsCategory mood_keepsChanging;

		List<DNewsCategory> rows;

		public override void Init() {
			rows = new List<DNewsCategory>();

			// Values: players attacked this turn, battles lost or won in a row, territories still to
			// take.
			attack_aggressive = Category("attack_aggressive", 3, 30f, 0, 15f, 2, 3f, 0f, 1f);
			attack_lose = Category("attack_lose", 5, 20f, 0, 10f, 2, 0f, 0f, 0.5f);
			attack_loseStreak = Category("attack_loseStreak", 3, 30f, 0, 15f, 2, 3f, 0f, 1f);
			attack_nearlyWonGame = Category("attack_nearlyWonGame", 1, 30f, 0, 15f, 3, 1f, 3f, 1f);
			attack_noAttack = Category("attack_noAttack", 5, 30f, 1, 15f, 2, 0f, 0f, 0.7f);
			attack_win = Category("attack_win", 5, 20f, 0, 10f, 2, 0f, 0f, 0.5f);
			attack_winStreak = Category("attack_winStreak", 3, 30f, 0, 15f, 2, 3f, 0f, 1f);
			// Value of cards_takeFromPlayer: the cards taken from a defeated player.
			cards_dontTurnIn = Category("cards_dontTurnIn", 4, 30f, 1, 15f, 2, 0f, 0f, 0.7f);
			cards_forceTurnIn = Category("cards_forceTurnIn", 2, 20f, 0, 10f, 2, 0f, 0f, 1f);
			cards_takeFromPlayer = Category("cards_takeFromPlayer", 2, 20f, 0, 10f, 2, 1f, 0f, 1f);
			cards_turnIn = Category("cards_turnIn", 3, 20f, 0, 10f, 2, 0f, 0f, 1f);
			// Value of comms_multipleAlliancesBroken: the alliances broken this turn.
			comms_allianceBroken = Category("comms_allianceBroken", 2, 20f, 0, 10f, 3, 0f, 0f, 1f);
			comms_allianceFormed = Category("comms_allianceFormed", 2, 20f, 0, 10f, 3, 0f, 0f, 1f);
			comms_multipleAlliancesBroken = Category("comms_multipleAlliancesBroken", 1, 30f, 0, 15f, 3, 2f, 0f, 1f);
			connectivity_unpaused = Category("connectivity_unpaused", 2, 10f, 0, 5f, 3, 0f, 0f, 1f);
			// Value of domination_totalTroops: the player's troops on the map.
			domination_25p = Category("domination_25p", 2, 60f, 1, 30f, 1, 0f, 0f, 1f);
			domination_50p = Category("domination_50p", 1, 60f, 1, 30f, 1, 0f, 0f, 1f);
			domination_75p = Category("domination_75p", 1, 60f, 1, 30f, 1, 0f, 0f, 1f);
			domination_totalTroops = Category("domination_totalTroops", 4, 60f, 1, 30f, 1, 50f, 0f, 0.7f);
			// Values: troops placed in one continent in a row, then the troops received.
			draft_continent = Category("draft_continent", 5, 30f, 0, 15f, 2, 5f, 0f, 0.7f);
			draft_highTroop = Category("draft_highTroop", 4, 30f, 0, 15f, 2, 10f, 0f, 1f);
			draft_lowTroop = Category("draft_lowTroop", 6, 30f, 1, 15f, 2, 1f, 3f, 0.5f);
			// Value of fortify_amass: the troops moved.
			fortify_amass = Category("fortify_amass", 4, 30f, 0, 15f, 2, 10f, 0f, 1f);
			fortify_skip = Category("fortify_skip", 6, 30f, 1, 15f, 2, 0f, 0f, 0.5f);
			// Value of mood_keepsChanging: mood changes this turn.
			mood_Angry = Category("mood_Angry", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Concerned = Category("mood_Concerned", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Happy = Category("mood_Happy", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Neutral = Category("mood_Neutral", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Sad = Category("mood_Sad", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Shock = Category("mood_Shock", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Taunt = Category("mood_Taunt", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_Triumph = Category("mood_Triumph", 6, 10f, 0, 5f, 3, 0f, 0f, 0.7f);
			mood_keepsChanging = Category("mood_keepsChanging", 5, 20f, 0, 10f, 2, 4f, 0f, 1f);

			SetRows(row => row.id, rows.ToArray());
		}

		DNewsCategory Category(string id, int priority, float minTime, int minTurns, float minTimeSameTurn, int timesPerPlayer, float minValue, float maxValue, float chance) {
			DNewsCategory row = new DNewsCategory {
				id = id,
				parentCategory = string.Empty,
				priority = priority,
				minTime = minTime,
				minTurns = minTurns,
				minTimeSameTurn = minTimeSameTurn,
				timesPerPlayer = timesPerPlayer,
				minValue = minValue,
				maxValue = maxValue,
				chance = chance
			};
			rows.Add(row);
			return row;
		}
	}
}
