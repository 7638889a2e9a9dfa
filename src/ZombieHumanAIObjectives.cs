/*
 * Chooses an attack objective for hard and expert bots outside world domination games. The
 * parameterless GetObjective collects start countries from four selectors through
 * AddCountryIfUnique and builds an objective for each through the overload that takes a start
 * country. It returns the highest-chance result at or above minObjectiveChance. That overload
 * assembles candidates through AIPathFinding.GetObjectiveFor: beating the weakest player,
 * conquering each continent's enemy-held countries, stealing a neighbouring continent bonus, and
 * the weakest enemy neighbour before any conquest. It keeps only the possible candidates and
 * returns the one with the highest chance, or null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZombieHumanAIObjectives : AIObjectives
{
    public ZombieHumanAIObjectives(Player player) : base(player) { }

    public override AIObjective GetObjective()
    {
        // World domination games and easy or medium bots never get an objective, so the caller must
        // handle null.
        if (GameManager.gameMode == GameManager.eGameMode.worldDomination)
            return null;

        if (_player.currentAI.difficulty == AI.Difficulty.easy || _player.currentAI.difficulty == AI.Difficulty.medium)
            return null; // only apply to hard and expert

        List<Country> countryStarts = new List<Country>();
        AddCountryIfUnique(countryStarts, 3, GetCountryFocusTakeOver());
        AddCountryIfUnique(countryStarts, 3, GetCountryCompleteContinent());
        AddCountryIfUnique(countryStarts, 5, GetStrongestCountry());
        AddCountryIfUnique(countryStarts, 2, GetCountryWithWeakestEnemy());

        if (countryStarts.Count > 0)
        {
            Debug.Log("Objective countryStart choices: " + countryStarts.Count + "x, : " + AIPathFinding.DebugCountryNames(countryStarts.ToArray()));

            // take the best objective
            List<AIObjective> objectives = new List<AIObjective>();
            foreach (Country countryStart in countryStarts)
            {
                AIObjective objective = GetObjective(countryStart);
                if (objective != null && objective.chance >= minObjectiveChance)
                    objectives.Add(objective);
            }
            if (objectives.Count > 0)
            {
                // Sorting by chance in ascending order and taking the last element yields the
                // highest chance. OrderBy is stable, so among ties the later-added objective wins.
                objectives = objectives.OrderBy(o => o.chance).ToList();
                return objectives.Last();
            }
        }
		return null;
	}

    protected override AIObjective GetObjective(Country countryStart)
    {
        if (countryStart == null)
            return null;
        // The start country's units plus _player.Units must total at least 6.
        if (countryStart.units + _player.Units < 6)
            return null;
        AIObjective objective;

        List<AIObjective> objectives = new List<AIObjective>();
        Player weakestPlayer = GetWeakestPlayer();
        // The weakest player is targeted only if the available units reach 1.3 times its total,
        // rounded up: a total of 10 needs 13.
        if (Mathf.CeilToInt(weakestPlayer.totalUnits * 1.3f) <= countryStart.units + _player.Units)
        {
            objective = AIPathFinding.GetObjectiveFor("Weakest player " + weakestPlayer.name + " with " + weakestPlayer.countriesOwn.Length + " countries", _player, countryStart, weakestPlayer.countriesOwn);
            if (objective.isPossible)
            {
                objectives.Add(objective); // prio 1

                // If that player holds any cards, this objective is returned at once, without
                // weighing the others.
                if (weakestPlayer.cards.Count > 0)
                    return objective; // take the risk
            }
        }


        // Each continent with enemy-held countries yields one objective that targets all of them.
        foreach (Continent continent in PackManager.map.continents)
        {
            List<Country> targets = new List<Country>();
            foreach (Country country in continent.countries)
            {
                if (country.player != _player)
                    targets.Add(country);
            }
            if (targets.Count > 0)
            {
                objective = AIPathFinding.GetObjectiveFor("Conquer " + continent.name, _player, countryStart, targets.ToArray());
                if (objective.isPossible)
                    objectives.Add(objective);
            }
        }

        // steal continent bonus feature
        List<Country> enemiesWithContinentBonus = new List<Country>();
        foreach (var enemyC in countryStart.Enemies)
        {
            if (enemyC.OwnerOwnsContinent)
                enemiesWithContinentBonus.Add(enemyC);
        }
        if (enemiesWithContinentBonus.Count > 0)
        {
            // Sorting by units in ascending order makes the continent-holding enemy neighbour with
            // the fewest units the single target.
            enemiesWithContinentBonus = enemiesWithContinentBonus.OrderBy(o => o.units).ToList();

            Debug.Log(AIDebug.CapLength(countryStart.name, 12) + "Choices: " + enemiesWithContinentBonus.Count + "x, First: " + (enemiesWithContinentBonus.First()).name + ", units: " + (enemiesWithContinentBonus.First()).units);

            objective = AIPathFinding.GetObjectiveFor("STEAL CONTINENT BONUS " + (enemiesWithContinentBonus.First()).continent.name, _player, countryStart, new Country[] { enemiesWithContinentBonus.First() });
            if (objective.isPossible)
                objectives.Add(objective);
        }

        // get card feature
        if (_player.countriesConquered.Count == 0 && countryStart.CountEnemies > 0)
        {
            // get weakest enemy around this place
            Dictionary<Country, float> enemyWeakness = new Dictionary<Country, float>();
            // Reached only before any conquest and when the start country has at least one enemy
            // neighbour, so First() below always finds an entry.
            foreach (var enemyC in countryStart.Enemies)
                enemyWeakness.Add(enemyC, enemyC.units);
            Country wEnemy = enemyWeakness.OrderBy(x => x.Value).First().Key;

            objective = AIPathFinding.GetObjectiveFor("Get continent card " + countryStart.name + " vs " + wEnemy.name, _player, countryStart, new Country[] { wEnemy });
            if (objective.isPossible)
                objectives.Add(objective);
        }



        if (objectives.Count > 0)
        {
            // Same selection as above: the last element after an ascending sort has the highest
            // chance.
            objectives = objectives.OrderBy(o => o.chance).ToList();
            return objectives.Last();
        }
		return null;
    }
}
