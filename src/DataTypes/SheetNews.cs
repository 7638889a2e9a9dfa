/*
 * Builds the news ticker's table of 36 lines, one row per Item call, each row carrying an id, the
 * category it belongs to and its text. Every id is "news_", then the category, then a running
 * number, so a line's category can be read from its id as well as from its second argument. Three
 * categories (attack_aggressive, attack_lose and attack_win) have two lines each and every other
 * category has one, so only those three give GetCopy a choice.
 */
namespace DataTypes {
	/// <summary>
	/// The lines of the TV news ticker, in English, grouped by category: DNewsCategory.GetCopy picks
	/// one line of its own category's run, so the lines of a category stay together. {name} is the
	/// player's name, {color} their colour and {continent} the place reported, where there is one.
	/// </summary>
	public class SheetNews : Sheet<News> {

		public override void Init() {
			// Rows are keyed by id, and every id here is distinct. Each of the 33 category names
			// used below matches an id in SheetNewsCategories, and each of those categories has at
			// least one line here. A new line should therefore reuse one of those names and be
			// placed beside the other lines of its category.
			SetRows(row => row.id,
				Item("news_attack_aggressive_1", "attack_aggressive", "{name} is attacking on every front!"),
				Item("news_attack_aggressive_2", "attack_aggressive", "The {color} army strikes at one rival after another."),
				Item("news_attack_lose_1", "attack_lose", "{name} takes heavy losses at {continent}."),
				Item("news_attack_lose_2", "attack_lose", "A costly push from {continent} for {name}."),
				Item("news_attack_loseStreak_1", "attack_loseStreak", "Another setback for {name}. The {color} army is struggling."),
				Item("news_attack_nearlyWonGame_1", "attack_nearlyWonGame", "{name} is only a few territories away from victory!"),
				Item("news_attack_noAttack_1", "attack_noAttack", "{name} holds back and launches no attack this turn."),
				Item("news_attack_win_1", "attack_win", "{name} breaks through from {continent}!"),
				Item("news_attack_win_2", "attack_win", "Victory for the {color} army at {continent}."),
				Item("news_attack_winStreak_1", "attack_winStreak", "{name} is unstoppable: another territory falls!"),
				Item("news_cards_dontTurnIn_1", "cards_dontTurnIn", "{name} keeps the cards for later."),
				Item("news_cards_forceTurnIn_1", "cards_forceTurnIn", "{name} holds too many cards and must trade them in."),
				Item("news_cards_takeFromPlayer_1", "cards_takeFromPlayer", "{name} seizes the cards of a fallen rival."),
				Item("news_cards_turnIn_1", "cards_turnIn", "{name} trades cards for fresh troops."),
				Item("news_comms_allianceBroken_1", "comms_allianceBroken", "An alliance has been broken!"),
				Item("news_comms_allianceFormed_1", "comms_allianceFormed", "A new alliance has been formed."),
				Item("news_comms_multipleAlliancesBroken_1", "comms_multipleAlliancesBroken", "Alliances are falling apart everywhere!"),
				Item("news_connectivity_unpaused_1", "connectivity_unpaused", "{name} is back and the game goes on."),
				Item("news_domination_25p_1", "domination_25p", "With {continent} taken, {name} holds a quarter of the map."),
				Item("news_domination_50p_1", "domination_50p", "{name} now controls half of the map!"),
				Item("news_domination_75p_1", "domination_75p", "{name} rules three quarters of the map!"),
				Item("news_domination_totalTroops_1", "domination_totalTroops", "{name} commands a vast army."),
				Item("news_draft_continent_1", "draft_continent", "{name} pours troops into {continent}."),
				Item("news_draft_highTroop_1", "draft_highTroop", "{name} receives a large wave of reinforcements."),
				Item("news_draft_lowTroop_1", "draft_lowTroop", "{name} gets only a handful of new troops."),
				Item("news_fortify_amass_1", "fortify_amass", "{name} gathers a huge force at {continent}."),
				Item("news_fortify_skip_1", "fortify_skip", "{name} leaves the troops where they are."),
				Item("news_mood_Angry_1", "mood_Angry", "{name} is furious!"),
				Item("news_mood_Concerned_1", "mood_Concerned", "{name} looks worried."),
				Item("news_mood_Happy_1", "mood_Happy", "{name} is all smiles."),
				Item("news_mood_Neutral_1", "mood_Neutral", "{name} keeps a calm face."),
				Item("news_mood_Sad_1", "mood_Sad", "{name} looks downcast."),
				Item("news_mood_Shock_1", "mood_Shock", "{name} cannot believe it!"),
				Item("news_mood_Taunt_1", "mood_Taunt", "{name} taunts the other players."),
				Item("news_mood_Triumph_1", "mood_Triumph", "{name} celebrates in triumph."),
				Item("news_mood_keepsChanging_1", "mood_keepsChanging", "{name} cannot decide how to feel."));
		}

		/// <summary>
		/// The other languages repeat the English text: DTranslation.copy has no fallback of its own.
		/// </summary>
		static News Item(string id, string category, string en) {
			// The five arguments after the category are the row's text slots, and all five get the
			// same string. For example, Item("news_fortify_skip_1", "fortify_skip", text) gives a
			// row with id news_fortify_skip_1, category fortify_skip and that text in every slot.
			return new News(id, category, en, en, en, en, en);
		}
	}
}
