using UnityEngine;
using System.Linq;

/// <summary>
/// Scores for goals a deployment could reach: earning a card this turn and gaining a continent.
/// </summary>
public class ClassicAIGoals:AIGoals
{
	public ClassicAIGoals(Player player):base(player)
	{
	}
	
	public override float GetCardsSuperiorGoal(int unitsAttack, Country countryStart,Country countryTarget)
	{
		// Only the first conquest of a turn earns a card, so once one is made this goal scores 0.
		if(_player.countriesConquered.Count>0) // We already conquered, no more cards for now :(
		{
			return 0;	
		}
		
		int amount;		
		int unitsBonus;
		GameManager.game.cards.GetCardsBonus(out unitsBonus, out amount, _player, _player.cards.ToArray());
		
		// Counts the card a conquest would add, e.g. 2 cards now gives 3, a possible future set.
		int newCardMatch = _player.cards.Count+1; // Add one conquired card to future card match option
		float battleSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart,countryTarget,unitsAttack);
		
		
		if(amount<=0&&newCardMatch>=3) // We have no card match yet, but getting 3 cards sometime soon is almost as nice I suppose. Hey look at us we're feeling sorry for a computer.
		{
			float score = AIHelper.ScoreItems(1f,4f,battleSuccess,10f);
			return _player.currentAI.helper.CutOff(score,0.1f); // Get 3 by conquering one country
		}
		
		if(amount>0) // We have a match, let's try to get the next one up, wouldn't want to stop our match too soon wouldn't we?
		{
			float score = AIHelper.ScoreItems(1f,3f,battleSuccess,10f);
			return _player.currentAI.helper.CutOff(score,0.1f);
		}
		
		// Meh we're almost no where. Don't want those extra cards that bad
		float score2 = AIHelper.ScoreItems(1f,1f,battleSuccess,10f);
		return _player.currentAI.helper.CutOff(score2,0.1f); 
	}
	
	public override float GetContinentSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
	{
		int countriesWeDontOwn = 0;
		foreach(Country country in countryTarget.continent.countries)
		{
			if(country.player!=_player)
			{
				countriesWeDontOwn++;	
			}
		}	
		
		// Counts the target as if it were already taken.
		int remaining = countryTarget.continent.countries.Length-(countriesWeDontOwn-1);
		float scoreCountriesRemaining = remaining/(float)countryTarget.continent.countries.Length;
		
		float scoreBattleSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart,countryTarget,unitsAttack);
		
		float minCanContinueTaking = (countryTarget.units*1.3f);
		// Grows by 0.2 for every unit beyond 1.3 times the target's units, reaching 1 at five
		// extra.
		float scoreMoreThanWeNeed = Mathf.Clamp01((unitsAttack-minCanContinueTaking)/5f);
		
		float score = AIHelper.ScoreItems(scoreCountriesRemaining,4f,scoreBattleSuccess,2f,1f-scoreMoreThanWeNeed,2f);
	
		// Scores below 0.55 are cut off, so this goal only counts when it is fairly likely.
		return _player.currentAI.helper.CutOff(score,0.55f);
	}
}
