/*
 * Fills the achievements table. Init creates each row through Achievement and then hands all of
 * the rows to SetRows, after which Sheet serves them by position, by id and in enumeration. The
 * fields, the Init calls and the SetRows list all run in the same order, which sorts the ids as
 * plain text, so a_card100 comes before a_card50. Until Init runs, the fields are null and the
 * table is empty, so reading rows before then fails or finds nothing.
 */
namespace DataTypes {
	/// <summary>
	/// The achievements. valueToUnlock is the count named in the id, or 1 for a single act; the
	/// store ids are the id with a prefix per store.
	/// </summary>
	public class SheetAchievements : Sheet<Achievements> {
		/// <summary>
		/// One field per row, named like its id. Init sets them all, so each is null before it and
		/// holds a new object after every Reload; a reference kept across a Reload points at a row
		/// the table no longer holds.
		/// </summary>
		public Achievements a_agreeAttackRequest10;
		public Achievements a_alliance1;
		public Achievements a_alliance25;
		public Achievements a_alliance50;
		public Achievements a_beat5AIcapitals;
		public Achievements a_beat5AIsecret;
		public Achievements a_beat5expertAIclassic;
		public Achievements a_beat5expertAIfrance;
		public Achievements a_beat5expertAIpirate;
		public Achievements a_breakAlliance5;
		public Achievements a_card10;
		public Achievements a_card100;
		public Achievements a_card50;
		public Achievements a_claimCardsEnemy50;
		public Achievements a_clickHelpTooltips;
		public Achievements a_clickPrivacyPolicy;
		public Achievements a_connectSocialProfiles2;
		public Achievements a_conquer10;
		public Achievements a_conquer15;
		public Achievements a_conquer5;
		public Achievements a_defeat100ai;
		public Achievements a_defeat100human;
		public Achievements a_defeat25;
		public Achievements a_defeat50;
		public Achievements a_defend10;
		public Achievements a_defend15;
		public Achievements a_defend5;
		public Achievements a_draft1000;
		public Achievements a_draft10000;
		public Achievements a_draft250;
		public Achievements a_emojis10;
		public Achievements a_gameTurns15;
		public Achievements a_holdTerritoryCards9;
		public Achievements a_lose10;
		public Achievements a_lose3;
		public Achievements a_lose3row;
		public Achievements a_lose50;
		public Achievements a_loseBeforeTurn;
		public Achievements a_makeMPfriend;
		public Achievements a_playChromecastGame;
		public Achievements a_playDifferentAvatar5;
		public Achievements a_playGames100;
		public Achievements a_playMPgame;
		public Achievements a_purchaseThemePack;
		public Achievements a_rollOnes4;
		public Achievements a_rollSixes4;
		public Achievements a_sameMap10;
		public Achievements a_startAutomatch;
		public Achievements a_troops1000;
		public Achievements a_troops10000;
		public Achievements a_troops5000;
		public Achievements a_win200;
		/// <summary>
		/// The online win steps are 1, 25, 50 and 100, though the text order lists 100 before 25.
		/// </summary>
		public Achievements a_winMPonline1;
		public Achievements a_winMPonline100;
		public Achievements a_winMPonline25;
		public Achievements a_winMPonline50;
		public Achievements a_winSP1;
		public Achievements a_winSP100;
		public Achievements a_winSP25;
		public Achievements a_winSP50;

		/// <summary>
		/// Every row is built anew here. A row made here but left out of SetRows below could be
		/// reached through its field only, not by position, id or enumeration.
		/// </summary>
		public override void Init() {
			// The count is the second argument and is mostly the number in the id, as 10 for
			// a_agreeAttackRequest10. a_beat5AIcapitals takes the 5 from the middle of its id, and
			// a_clickHelpTooltips takes 10 with no number in its id.
			a_agreeAttackRequest10 = Achievement("a_agreeAttackRequest10", 10);
			a_alliance1 = Achievement("a_alliance1", 1);
			a_alliance25 = Achievement("a_alliance25", 25);
			a_alliance50 = Achievement("a_alliance50", 50);
			a_beat5AIcapitals = Achievement("a_beat5AIcapitals", 5);
			a_beat5AIsecret = Achievement("a_beat5AIsecret", 5);
			a_beat5expertAIclassic = Achievement("a_beat5expertAIclassic", 5);
			a_beat5expertAIfrance = Achievement("a_beat5expertAIfrance", 5);
			a_beat5expertAIpirate = Achievement("a_beat5expertAIpirate", 5);
			a_breakAlliance5 = Achievement("a_breakAlliance5", 5);
			a_card10 = Achievement("a_card10", 10);
			a_card100 = Achievement("a_card100", 100);
			a_card50 = Achievement("a_card50", 50);
			a_claimCardsEnemy50 = Achievement("a_claimCardsEnemy50", 50);
			a_clickHelpTooltips = Achievement("a_clickHelpTooltips", 10);
			a_clickPrivacyPolicy = Achievement("a_clickPrivacyPolicy", 1);
			a_connectSocialProfiles2 = Achievement("a_connectSocialProfiles2", 2);
			a_conquer10 = Achievement("a_conquer10", 10);
			a_conquer15 = Achievement("a_conquer15", 15);
			a_conquer5 = Achievement("a_conquer5", 5);
			a_defeat100ai = Achievement("a_defeat100ai", 100);
			a_defeat100human = Achievement("a_defeat100human", 100);
			a_defeat25 = Achievement("a_defeat25", 25);
			a_defeat50 = Achievement("a_defeat50", 50);
			a_defend10 = Achievement("a_defend10", 10);
			a_defend15 = Achievement("a_defend15", 15);
			a_defend5 = Achievement("a_defend5", 5);
			a_draft1000 = Achievement("a_draft1000", 1000);
			a_draft10000 = Achievement("a_draft10000", 10000);
			a_draft250 = Achievement("a_draft250", 250);
			a_emojis10 = Achievement("a_emojis10", 10);
			a_gameTurns15 = Achievement("a_gameTurns15", 15);
			a_holdTerritoryCards9 = Achievement("a_holdTerritoryCards9", 9);
			a_lose10 = Achievement("a_lose10", 10);
			a_lose3 = Achievement("a_lose3", 3);
			// a_lose3row shares the 3 of a_lose3; the two differ only in id, and so in both store
			// ids.
			a_lose3row = Achievement("a_lose3row", 3);
			a_lose50 = Achievement("a_lose50", 50);
			// Ids without a number, such as a_loseBeforeTurn and a_makeMPfriend, take 1.
			a_loseBeforeTurn = Achievement("a_loseBeforeTurn", 1);
			a_makeMPfriend = Achievement("a_makeMPfriend", 1);
			a_playChromecastGame = Achievement("a_playChromecastGame", 1);
			a_playDifferentAvatar5 = Achievement("a_playDifferentAvatar5", 5);
			a_playGames100 = Achievement("a_playGames100", 100);
			a_playMPgame = Achievement("a_playMPgame", 1);
			a_purchaseThemePack = Achievement("a_purchaseThemePack", 1);
			a_rollOnes4 = Achievement("a_rollOnes4", 4);
			a_rollSixes4 = Achievement("a_rollSixes4", 4);
			a_sameMap10 = Achievement("a_sameMap10", 10);
			a_startAutomatch = Achievement("a_startAutomatch", 1);
			a_troops1000 = Achievement("a_troops1000", 1000);
			a_troops10000 = Achievement("a_troops10000", 10000);
			a_troops5000 = Achievement("a_troops5000", 5000);
			a_win200 = Achievement("a_win200", 200);
			a_winMPonline1 = Achievement("a_winMPonline1", 1);
			a_winMPonline100 = Achievement("a_winMPonline100", 100);
			a_winMPonline25 = Achievement("a_winMPonline25", 25);
			a_winMPonline50 = Achievement("a_winMPonline50", 50);
			a_winSP1 = Achievement("a_winSP1", 1);
			a_winSP100 = Achievement("a_winSP100", 100);
			a_winSP25 = Achievement("a_winSP25", 25);
			a_winSP50 = Achievement("a_winSP50", 50);

			// Position lookups, Random and enumeration follow this order, which matches the
			// fields. The ids here are all distinct; SetRows would keep only the first row of a
			// repeated id for lookup by id.
			SetRows(a => a.id,
				a_agreeAttackRequest10,
				a_alliance1,
				a_alliance25,
				a_alliance50,
				a_beat5AIcapitals,
				a_beat5AIsecret,
				a_beat5expertAIclassic,
				a_beat5expertAIfrance,
				a_beat5expertAIpirate,
				a_breakAlliance5,
				a_card10,
				a_card100,
				a_card50,
				a_claimCardsEnemy50,
				a_clickHelpTooltips,
				a_clickPrivacyPolicy,
				a_connectSocialProfiles2,
				a_conquer10,
				a_conquer15,
				a_conquer5,
				a_defeat100ai,
				a_defeat100human,
				a_defeat25,
				a_defeat50,
				a_defend10,
				a_defend15,
				a_defend5,
				a_draft1000,
				a_draft10000,
				a_draft250,
				a_emojis10,
				a_gameTurns15,
				a_holdTerritoryCards9,
				a_lose10,
				a_lose3,
				a_lose3row,
				a_lose50,
				a_loseBeforeTurn,
				a_makeMPfriend,
				a_playChromecastGame,
				a_playDifferentAvatar5,
				a_playGames100,
				a_playMPgame,
				a_purchaseThemePack,
				a_rollOnes4,
				a_rollSixes4,
				a_sameMap10,
				a_startAutomatch,
				a_troops1000,
				a_troops10000,
				a_troops5000,
				a_win200,
				a_winMPonline1,
				a_winMPonline100,
				a_winMPonline25,
				a_winMPonline50,
				a_winSP1,
				a_winSP100,
				a_winSP25,
				a_winSP50);
		}

		/// <summary>
		/// Derives both store ids by prefixing the row id, so a_card10 gives idGooglePlay
		/// gp_a_card10 and idApple gc_a_card10, while valueToUnlock passes through unchanged.
		/// </summary>
		static Achievements Achievement(string id, int valueToUnlock) {
			return new Achievements(id, "gp_" + id, "gc_" + id, valueToUnlock);
		}
	}
}
