using UnityEngine;
using System.Linq;

/// <summary>
/// A generic AI to get the basic rules setup
/// custom cases define what piece to place where
/// </summary>
public class ZombieHumanAIGoals : AIGoals
{
    public ZombieHumanAIGoals(Player player) : base(player)
    { }

    /// <summary>
    /// Returns 0 once a country has been conquered this turn, since the card for this turn is
    /// already earned.
    /// </summary>
    public override float GetCardsSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
    {
        if (_player.countriesConquered.Count > 0)
            return 0;

        int cardsInHand = 0;
        int cardsExtraImmediately = 0;
        GameManager.game.cards.GetCardsBonus(out cardsInHand, out cardsExtraImmediately, _player, _player.cards.ToArray());

        // Assumes this attack wins one more card; this overwrites the count GetCardsBonus wrote.
        cardsInHand = _player.cards.Count + 1; // if we get +1
                
        float combatSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart, countryTarget, unitsAttack);

        if (cardsExtraImmediately <= 0 && cardsInHand >= 3)
        {
            // next round, this attack woll cost 3 cards = 15 units (deploed to units on border)
            // how likely are we to succeed after n attempts? 1 - FailChance ^ n
            float rawBenefit = AIHelper.ScoreItems(1, 4, combatSuccess, 10);
            return _player.currentAI.helper.CutOff(rawBenefit, 0.1f); // ignore anything with less than 10%
        }
        else if(cardsExtraImmediately > 0)
        {
            // sweet, this wwill cost extra 
            float rawBenefit = AIHelper.ScoreItems(1, 3, combatSuccess, 10);
            return _player.currentAI.helper.CutOff(rawBenefit, 0.1f);
        }
        else
        {
            // invest in cards for the next attack sequence
            float rawBenefit = AIHelper.ScoreItems(1, 1, combatSuccess, 10);
            return _player.currentAI.helper.CutOff(rawBenefit, 0.1f);
        }
    }

    /// <summary>
    /// Scores an attack by how close it brings the continent to completion, how likely it is to
    /// win, and how little it overshoots; anything below 0.55 is cut to zero.
    /// </summary>
    public override float GetContinentSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
    {
        int took = 0;

        foreach (Country c in countryTarget.continent.countries)
        {
            if (c.player != _player)
                took++;
        }

        // took counts countries not owned, including the target itself, so taking the last missing
        // country gives 1.
        float attackValue = (((float)countryTarget.continent.countries.Length - (took - 1) ) / (float)countryTarget.continent.countries.Length);    // how traget valeuable it is to conquer the continent, after attacking 1 out of 9 countries =>  (9 - 0)/9 = 1, 1 out 10 => (10-0)/10
        float combatSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart, countryTarget, unitsAttack);               // how likely is it to win overall
        
        // we consider 1.3x(+1) units a good attack, cap the bonus by +5 units, lower than 1.3 is fine when compared tot he enemy strength changes and deploy method
        float unitMax = countryTarget.units * 1.3f;
        // The overshoot is measured past 1.3x the target's units and saturates at 5 extra units.
        // Example: 10 attacking 5 gives (10 - 6.5) / 5 = 0.7.
        float units = Mathf.Clamp01((unitsAttack - unitMax) / 5f);


        float rawBenefit = AIHelper.ScoreItems(attackValue, 4, combatSuccess, 2, (1- units),2);

        return _player.currentAI.helper.CutOff(rawBenefit, 0.55f);
    }
}
