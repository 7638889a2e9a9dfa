/*
 * Scores the AI's fortify choices, each callback rating one candidate by the current focus.
 * ShouldFortify rates whether to fortify at all. GetSourceCountry rates where units come from.
 * GetTargetCountry rates destinations and receives the chosen source in args[0]. GetUnitsAmount
 * rates the number to move from the source and target it receives. The three focus branches each
 * use fixed weights, and any other focus gets a random score.
 */
using UnityEngine;

public class ZombieAIFortify : AIFortify
{
    public ZombieAIFortify(Player player) : base(player) { }

    protected override AIParam<bool> ShouldFortify(bool doFortify, params object[] args)
    {
        int moveables = _player.currentAI.helper.GetMoveableUnits(_player);
        // With no moveable units, fortifying is scored 0.
        if (moveables == 0)
        {
            return new AIParam<bool>(doFortify, 0, "No units to foritfy");
        }

        Country[] countriesOwn = _player.currentAI.helper.GetCountries(_player);
        int totalUnits = 0;
        foreach (Country c in countriesOwn)
        {
            totalUnits += c.units;
        }

        float contOwn = _player.currentAI.helper.GetContinentOwnership(_player);
        float contLoss = _player.currentAI.helper.GetChanceContinentLoss(_player);
        // This is the moveable units divided by the average units per owned country. For example,
        // 6 moveable with 30 units over 10 countries gives 2.
        float unitsSpare = (float)moveables / ((float)totalUnits / countriesOwn.Length);

        // For the "don't fortify" option, each factor is inverted and floored at 0.1. A unitsSpare
        // of 2 becomes max(0.1, -1) = 0.1.
        if (!doFortify)
        {
            contOwn = Mathf.Max(0.1f, 1f - contOwn);
            contLoss = Mathf.Max(0.1f, 1f - contLoss);
            unitsSpare = Mathf.Max(0.1f, 1f - unitsSpare);
        }

        string formularString = "CntOwn.: " + AIDebug.FormatP(contOwn) + ", CntLoss: " + AIDebug.FormatP(contLoss) + ", Moveable: " + AIDebug.FormatP(moveables);
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            return new AIParam<bool>(doFortify, 10f * contOwn, 5f * contLoss, 20f * unitsSpare, formularString);
        }
        else if (_player.currentAI.focus == AI.Focus.continents)
        {
            return new AIParam<bool>(doFortify, 10f * contOwn, 5f * contLoss, 10f * unitsSpare, formularString);
        }
        else if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<bool>(doFortify, 10f * contOwn, 10f * contLoss, 10f * unitsSpare, formularString);
        }
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            return new AIParam<bool>(doFortify, 10f * contOwn, 10f * contLoss, 10f * unitsSpare, formularString);
        }
        return new AIParam<bool>(doFortify, UnityEngine.Random.value);
    }

    protected override AIParam<Country> GetSourceCountry(Country country, params object[] args)
    {
        // A source needs more than one unit, and it scores 0 while it borders any enemy, so units
        // are only pulled from the interior.
        if (country.units <= 1)
        {
            return new AIParam<Country>(country, 0f, "No units to move");
        }
        if (country.CountEnemies > 0)
        {
            return new AIParam<Country>(country, 0f, "Alreay enemies to concern itself with " + country.CountEnemies + "x");
        }

        Country[] possibleMove = _player.countriesOwn;

        // This is the largest unit count on any foreign country bordering any owned country. It is
        // the yardstick for spare units.
        float maxEnemiesFound = 0;
        foreach(Country c in possibleMove)
        {
            foreach(Country l in c.links)
            {
                if (l.player != _player)
                    maxEnemiesFound = Mathf.Max(maxEnemiesFound, l.units);
            }
        }

        float noEnemies = 1f - (_player.currentAI.helper.GetEnemyStrength(country) / 1.6f);
        // For example, 7 units against a largest enemy of 3 gives 6 / 3 = 2 spare.
        float unitsSpare = (float)(country.units - 1) / maxEnemiesFound;

        string formular = string.Empty;
        AIDebug.DebugFormat(ref formular, "noEnemeies", noEnemies, false);
        AIDebug.DebugFormat(ref formular, "unitsSpare", unitsSpare, unitsSpare > 0.5f);

        AIDebug.DebugFormat(ref formular, "maxEnemies", maxEnemiesFound, false);
        AIDebug.DebugFormat(ref formular, "unitsSpare", country.units - 1, (country.units - 1) >= 2);

        float score = AIHelper.ScoreItems(unitsSpare, 15, noEnemies, 10);
        return new AIParam<Country>(country, score, formular);
    }

    protected override AIParam<Country> GetTargetCountry(Country country, params object[] args)
    {
        Country source = (Country)args[0];
        Country target = country;
        // The source itself scores 0 as a destination.
        if (source == target)
        {
            return new AIParam<Country>(country, 0f, "Can't fortify to our own country");
        }
        
        // A destination with zero enemy strength scores 0, so units only move toward contested
        // countries.
        if (_player.currentAI.helper.GetEnemyStrength(country) == 0)
        {
            return new AIParam<Country>(country, 0, "No enemies to attack from here");
        }

        float connectedEnemyCountries = 0f;
        float connectedEnemyPlayers = 0f;
        // Counts foreign neighbours and, among them, those with a non-AI owner. isEnemyHuman is
        // the share; for example, 1 of 4 gives 0.25.
        foreach (Country l in country.links)
        {
            if (l.player != country.player)
            {
                connectedEnemyCountries++;
                if (!l.player.isAi)
                    connectedEnemyPlayers++;
            }
        }

        float contOwn = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float contLoss = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float battleWin = _player.currentAI.helper.GetBattleSuccess(source, country) ;
        float isEnemyHuman = connectedEnemyPlayers / connectedEnemyCountries;

        string formular = country.name +" : NewContinentOwnership: " + AIDebug.FormatP(contOwn) + ", battleDefeatPlayer : " + country.player.name + " > " + AIDebug.FormatP(contLoss) + ", Battle Success: " + AIDebug.FormatP(battleWin) + ", isEnemyHuman: " + AIDebug.FormatP(isEnemyHuman);
            
        if (_player.currentAI.focus == AI.Focus.agressive)
        {
            return new AIParam<Country>(country, (5f * contOwn) + (10f * contLoss) + (15f * battleWin), formular);
        }
        else if (_player.currentAI.focus == AI.Focus.continents)
        {
            return new AIParam<Country>(country, (15f * contOwn) + (5f * contLoss) + (10f * battleWin), formular);
        }
        else if (_player.currentAI.focus == AI.Focus.defensive)
        {
            return new AIParam<Country>(country, (5f * contOwn) + (15f * contLoss) + (10f * battleWin), formular);
        }
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
        {
            // Player-friendly subtracts 15 times the human-neighbour share, steering units away
            // from human players.
            return new AIParam<Country>(country, (10f * contOwn) + (5f * contLoss) + (5f * battleWin) - (15f * isEnemyHuman), formular);
        }
        return new AIParam<Country>(country, UnityEngine.Random.value);
    }

    protected override AIParam<int> GetUnitsAmount(int units, params object[] args)
    {
        Country source = (Country)args[0];
        Country target = (Country)args[1];

        //Calculate which has the higher danger
        float maxUnits = source.units - 1f;
        float dangerA = _player.currentAI.helper.GetEnemyStrength(source) + _player.currentAI.helper.GetBorderWeakness(source);
        float dangerB = _player.currentAI.helper.GetEnemyStrength(target) + _player.currentAI.helper.GetBorderWeakness(target);
        // The ideal amount splits the movable units by the target's share of the combined danger.
        // For a source of 11 units with dangers 0.5 and 1.5, that is 0.75 × 10 = 7.5.
        float unitsCalculated = (float)dangerB / (dangerA + dangerB) * maxUnits;
        // The score falls with distance from the ideal. Moving 7 in the example above scores 1 -
        // 0.5 / 10 = 0.95.
        float strengthBonus = 1f - Mathf.Abs(unitsCalculated - units) / (source.units - 1f);

        string formular = string.Empty;
        AIDebug.DebugFormat(ref formular, "idealUnits", Mathf.RoundToInt(unitsCalculated), false);
        AIDebug.DebugFormat(ref formular, "ideal", strengthBonus, strengthBonus > 0.6f);
        AIDebug.DebugFormat(ref formular, "maxUnits", maxUnits, false);
        AIDebug.DebugFormat(ref formular, "dangerA", _player.currentAI.helper.GetEnemyStrength(source), false);
        AIDebug.DebugFormat(ref formular, "dangerB", _player.currentAI.helper.GetEnemyStrength(target), false);

        return new AIParam<int>(units, 10f * strengthBonus, formular);
    }
}
