/*
 * Scores the AI's fortify choices: whether to fortify at all, which country to move from, which to
 * move to and how many units to move. Each method returns an AIParam holding the candidate, its
 * score and a debug message, with weights chosen by focus. GetTargetCountry reads the chosen
 * source from args[0], and GetUnitsAmount reads the source and target from args[0] and args[1], so
 * both rely on the earlier choices being passed in.
 */
using UnityEngine;
using System;

/// <summary>
/// A generic AI to get the basic rules setup
/// custom cases define what piece to place where
/// </summary>
public class ZombieHumanAIFortify : AIFortify
{
    public ZombieHumanAIFortify(Player player) : base(player)
    { }

    /// <summary>
    /// Scores one option, where true means fortify and false means stay. The false option inverts
    /// each factor with a floor of 0.1, so the same state pushes the two options apart.
    /// </summary>
    protected override AIParam<bool> ShouldFortify(bool doFortify, params object[] args)
    {
        // With no movable units, either option scores 0.
        int moveableUnits = _player.currentAI.helper.GetMoveableUnits(_player);

        // nothing to move
        if (moveableUnits == 0)
            return new AIParam<bool>(doFortify, 0f, "No units to foritfy");

        Country[] countries = _player.currentAI.helper.GetCountries(_player);

        // average units per country
        int units = 0;
        foreach (Country country in countries)
            units += country.units;

        // is our contient at stake
        float contientOwnership;
        float chanceContientLoss;

        contientOwnership = _player.currentAI.helper.GetContinentOwnership(_player);
        chanceContientLoss = _player.currentAI.helper.GetChanceContinentLoss(_player);

        // Movable units relative to the average units per country. Example: 6 movable units, with
        // 30 units over 10 countries, give 6 / 3 = 2.
        float unitsEnough;

        // do we have enough available units to move around
        unitsEnough = moveableUnits / ((float)units / (float)countries.Length); // amount / countries

        // fortify if true, stay if false
        // the higher the Avaiability, the higher the chance we wanna move
        if (!doFortify)
        {
            // Example: an ownership of 0.95 becomes max(0.1, 0.05) = 0.1, and a unitsEnough of 2
            // also becomes 0.1.
            contientOwnership = Mathf.Max(0.1f, 1 - contientOwnership);
            chanceContientLoss = Mathf.Max(0.1f, 1 - chanceContientLoss);
            unitsEnough = Mathf.Max(0.1f, 1 - unitsEnough);
        }

        string message = "CntOwn.: " + AIDebug.FormatP(contientOwnership) + ", CntLoss: " + AIDebug.FormatP(chanceContientLoss) + ", Moveable: " + AIDebug.FormatP(moveableUnits);

        // Each focus passes three weighted factors to AIParam separately; aggressive weights spare
        // units highest, at 20.
        if (_player.currentAI.focus == AI.Focus.agressive)
            return new AIParam<bool>(doFortify, 10 * contientOwnership, 5 * chanceContientLoss, 20 * unitsEnough, message);
        else if (_player.currentAI.focus == AI.Focus.continents)
            return new AIParam<bool>(doFortify, 10 * contientOwnership, 5 * chanceContientLoss, 10 * unitsEnough, message);
        else if (_player.currentAI.focus == AI.Focus.defensive)
            return new AIParam<bool>(doFortify, 10 * contientOwnership,10 * chanceContientLoss, 10 * unitsEnough, message);
        else if (_player.currentAI.focus == AI.Focus.playerFriendly)
            return new AIParam<bool>(doFortify, 10 * contientOwnership, 10  * chanceContientLoss, 10 * unitsEnough, message);

        return new AIParam<bool>(doFortify, UnityEngine.Random.value);
    }

    /// <summary>
    /// Only countries with more than 1 unit and no enemy neighbours score above 0 as sources.
    /// </summary>
    protected override AIParam<Country> GetSourceCountry(Country country, params object[] args)
    {
        if (country.units <= 1)
            return new AIParam<Country>(country, 0, "No units to move");

        if (country.CountEnemies > 0)
            return new AIParam<Country>(country, 0, "Alreay enemies to concern itself with " + country.CountEnemies + "x");

        // highest enemy unit count next to our own countries
        Country[] countriesOwn = _player.countriesOwn;
        // maxEnemies is the largest unit count on any neighbour, held by another player, of any
        // owned country.
        float maxEnemies = 0;

        foreach (Country c in countriesOwn)
        {
            foreach (Country l in c.links)
            {
                if (l.player != _player)
                    maxEnemies = Mathf.Max(maxEnemies, l.units);
            }
        }

        // Example: an enemy strength of 0.8 gives 1 - 0.5 = 0.5.
        float noEnemies = 1 - _player.currentAI.helper.GetEnemyStrength(country) / 1.6f;       // lets cap this to an archileable number, most countries will have <1.4 enemy strength
        // Example: 7 units against a strongest enemy of 4 give 6 / 4 = 1.5.
        float unitsSpare = (country.units - 1) / maxEnemies;            // generlly lower the better, 1 esthetic zone around 0.5

        string message = string.Empty;
        AIDebug.DebugFormat(ref message, "noEnemeies", noEnemies);
        AIDebug.DebugFormat(ref message, "unitsSpare", unitsSpare, unitsSpare > 0.5f);
        AIDebug.DebugFormat(ref message, "maxEnemies", maxEnemies);
        AIDebug.DebugFormat(ref message, "unitsSpare", (country.units - 1), (country.units - 1) >= 2);

        // weighting the spare units against the amount of free enemies next to the country
        float val = AIHelper.ScoreItems(unitsSpare, 15, noEnemies, 10);

        return new AIParam<Country>(country, val, message);
    }

    /// <summary>
    /// The source itself and countries with zero enemy strength score 0 as targets.
    /// </summary>
    protected override AIParam<Country> GetTargetCountry(Country country, params object[] args)
    {
        Country source  = (Country)args[0];

        // don't fortify to own country
        Country ownCountry = country;

        if (source == ownCountry)
            return new AIParam<Country>(country, 0, "Can't fortify to our own country");

        if (_player.currentAI.helper.GetEnemyStrength(country) == 0)
            return new AIParam<Country>(country,0, "No enemies to attack from here");


        float links = 0;
        float friendlies = 0;

        // links counts neighbours owned by someone other than the target's owner, and friendlies
        // counts the non-AI ones among them. Their ratio is isEnemyHuman.
        foreach (Country link in country.links)
        {
            if (link.player != country.player)
            {
                links++;

                if (!link.player.isAi)
                    friendlies++;
            }
        }


        float continentOwnership                = _player.currentAI.helper.GetContinentOwnership(country.continent, _player);
        float chanceDefeate                        = _player.currentAI.helper.GetChanceDefeatPlayer(country.player);
        float battleSuccess                     = _player.currentAI.helper.GetBattleSuccess(source, country);

        float isEnemyHuman = friendlies / links;

        string message = country.name + " : NewContinentOwnership: " + AIDebug.FormatP(continentOwnership) + ", battleDefeatPlayer : " + country.player.name + " > " + AIDebug.FormatP(chanceDefeate) + ", Battle Success: " + AIDebug.FormatP(battleSuccess) + ", isEnemyHuman: " + AIDebug.FormatP(isEnemyHuman);

        if (_player.currentAI.focus == AI.Focus.agressive)
            return new AIParam<Country>(country, 5 * continentOwnership + 10 * chanceDefeate + 15 * battleSuccess, message);
        if (_player.currentAI.focus == AI.Focus.continents)
            return new AIParam<Country>(country,15 * continentOwnership + 5 * chanceDefeate + 10 * battleSuccess, message);
        if (_player.currentAI.focus == AI.Focus.defensive)
            return new AIParam<Country>(country, 5 * continentOwnership + 15 * chanceDefeate + 10 * battleSuccess, message);
        // Player-friendly subtracts 15 times the human share, so a target next to human players
        // can score below 0.
        if (_player.currentAI.focus == AI.Focus.playerFriendly)
            return new AIParam<Country>(country, 10 * continentOwnership + 5 * chanceDefeate + 5 * battleSuccess - 15 * isEnemyHuman, message);

        return new AIParam<Country>(country, UnityEngine.Random.value);
    }

    /// <summary>
    /// Scores moving this many units by closeness to an ideal split of the source's movable units
    /// (units - 1). The split is weighted by each country's enemy strength plus border weakness.
    /// </summary>
    protected override AIParam<int> GetUnitsAmount(int units, params object[] args)
    {
        Country source = (Country)args[0];
        Country target = (Country)args[1];

        float unitsMax = source.units - 1;
        float enemySourceInverse = (_player.currentAI.helper.GetEnemyStrength(source) + _player.currentAI.helper.GetBorderWeakness(source));
        float enemyTargetStrenght = (_player.currentAI.helper.GetEnemyStrength(target) + _player.currentAI.helper.GetBorderWeakness(target));

        // Example: a source with 9 units (8 movable), source danger 0.5 and target danger 1.5 give
        // 1.5 / 2.0 * 8 = 6. Moving 4 units then scores 1 - 2/8 = 0.75, which is returned as 7.5.
        float idealUnits = enemyTargetStrenght / (enemySourceInverse + enemyTargetStrenght) * unitsMax;
        float ideal = 1 - (Mathf.Abs(idealUnits - (float)units) / (source.units - 1f)); // decrease the value as its getting further away from the idealUnits

        string message = string.Empty;
        AIDebug.DebugFormat(ref message, "idealUnits", Mathf.RoundToInt(idealUnits));
        AIDebug.DebugFormat(ref message, "ideal", ideal, ideal > 0.6f);
        AIDebug.DebugFormat(ref message, "maxUnits", unitsMax);
        AIDebug.DebugFormat(ref message, "dangerA", _player.currentAI.helper.GetEnemyStrength(source));
        AIDebug.DebugFormat(ref message, "dangerB", _player.currentAI.helper.GetEnemyStrength(target));

        return new AIParam<int>(units, 10 * ideal, message);
    }
}
