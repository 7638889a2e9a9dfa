/*
 * Supplies two attack goal scores that the deploy scoring weights when choosing a country: one for
 * earning a card and one for progress toward a continent. Each combines weighted factors through
 * ScoreItems and passes the result through CutOff.
 */
using UnityEngine;

public class ZombieAIGoals : AIGoals
{
    public ZombieAIGoals(Player player) : base(player) { }

    public override float GetCardsSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
    {
        // Returns 0 whenever countriesConquered is not empty.
        if (_player.countriesConquered.Count > 0)
            return 0f;

        int bonus = 0;
        int cards = 0;
        GameManager.game.cards.GetCardsBonus(out cards, out bonus, _player, _player.cards.ToArray());

        // The extra card counts the card expected from the conquest being scored.
        int cardsReady = _player.cards.Count + 1;//Number of cards own now +1/Player is currently conquering a new country
        float battleSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart, countryTarget, unitsAttack);

        // The weight on earning a card is 4 when no bonus is available yet but three cards would
        // be held. It is 3 when a bonus already exists, and 1 otherwise.
        if (bonus <= 0 && cardsReady >= 3)
        {
            float value = AIHelper.ScoreItems(1f, 4, battleSuccess, 10);
            return _player.currentAI.helper.CutOff(value, 0.1f);
        }
        else if (bonus > 0)
        {
            float value = AIHelper.ScoreItems(1f, 3, battleSuccess, 10);
            return _player.currentAI.helper.CutOff(value, 0.1f);
        }
        else
        {
            float value = AIHelper.ScoreItems(1f, 1, battleSuccess, 10);
            return _player.currentAI.helper.CutOff(value, 0.1f);
        }
    }
    
    public override float GetContinentSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
    {    
        int enemyCounntriesLeft = 0;
        foreach (Country c in countryTarget.continent.countries)
        {
            if (c.player != _player)
                enemyCounntriesLeft++;
        }

        // Progress counts the target as already taken. For example, 6 countries with 3 not owned
        // gives (6 - 2) / 6 ≈ 0.67.
        float progress = (float)(countryTarget.continent.countries.Length-(enemyCounntriesLeft-1)) / countryTarget.continent.countries.Length;
        float battleSuccess = _player.currentAI.helper.GetBattleSuccess(countryStart, countryTarget, unitsAttack);
        
        float ideal = countryTarget.units * 1.3f;
        // extra measures how far the attack exceeds 1.3 times the target's units, scaled over 5
        // and capped at 1. For example, a target of 5 against 9 attackers gives 0.5. Large
        // surpluses lower the score.
        float extra = Mathf.Clamp01((unitsAttack - ideal)/5f);
        float value = AIHelper.ScoreItems(progress, 4, battleSuccess, 2, 1f-extra, 2);
        return _player.currentAI.helper.CutOff(value, 0.55f);
    }
}
