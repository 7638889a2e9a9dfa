/*
 * Picks an attack objective for the AI player, except in rapid-round mode or at easy or medium
 * difficulty. The public GetObjective gathers up to four candidate start countries and asks the
 * protected overload for the best objective from each. It keeps the option with the highest
 * chance, provided that chance reaches minObjectiveChance. The overload builds its candidates
 * through AIPathFinding.GetObjectiveFor and returns the one with the highest chance among those
 * marked possible.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ClassicAIObjectives : AIObjectives {
    public ClassicAIObjectives(Player player) : base(player) {}

    public override AIObjective GetObjective() {
        // Rapid round and easy or medium AI never get an objective.
        if (GameManager.gameMode == GameManager.eGameMode.rapidRound) {
            return null;
        }

        if (_player.currentAI.difficulty == AI.Difficulty.easy || _player.currentAI.difficulty == AI.Difficulty.medium) {
            return null;
        }

        // A helper may return null here; the overload returns null for a null start, so such a
        // candidate adds no choice.
        List<Country> countryStarts = new List<Country>();
        AddCountryIfUnique(countryStarts, 3, GetCountryFocusTakeOver());
        AddCountryIfUnique(countryStarts, 3, GetCountryCompleteContinent());
        AddCountryIfUnique(countryStarts, 5, GetStrongestCountry());
        AddCountryIfUnique(countryStarts, 2, GetCountryWithWeakestEnemy());

        if (countryStarts.Count > 0) {
            Debug.Log("Objective countryStart choices: " + countryStarts.Count + "x, : " + AIPathFinding.DebugCountryNames(countryStarts.ToArray()));
            List<AIObjective> choices = new List<AIObjective>();
            foreach (Country countryStart in countryStarts) {
                AIObjective option = GetObjective(countryStart);
                if (option != null && option.chance >= minObjectiveChance) {
                    choices.Add(option);
                }
            }

            if (choices.Count > 0) {
                // The sort is ascending and stable, so Last takes the highest chance, and the
                // later-added option wins a tie: chances 0.4, 0.7, 0.7 yield the second 0.7.
                choices = choices.OrderBy(o => o.chance).ToList();
                return choices.Last();
            }
        }
        return null;
    }

    protected override AIObjective GetObjective(Country countryStart) {
        if (countryStart == null) {
            return null;
        }
        // The start country's units plus _player.Units must reach 6: a start with 2 units and 3
        // from _player gives 5, so no objective is built.
        if (countryStart.units + _player.Units < 6) {
            return null; //Too few units
        }
        AIObjective objective;

        List<AIObjective> objectives = new List<AIObjective>();
        Player weakestPlayer = GetWeakestPlayer();

        // The weakest player's total is raised by 30% and rounded up: 7 units gives 9.1, then 10,
        // so the start plus _player.Units must reach at least 10.
        if (Mathf.CeilToInt(weakestPlayer.totalUnits * 1.3f) <= countryStart.units + _player.Units) {
            objective = AIPathFinding.GetObjectiveFor("Weakest player " + weakestPlayer.name + " with " + weakestPlayer.countriesOwn.Length + " countries", _player, countryStart, weakestPlayer.countriesOwn);
            if (objective.isPossible) {
                objectives.Add(objective);

                // A possible objective against a weakest player who holds cards is returned at
                // once, without comparing it to the continent or steal options.
                if (weakestPlayer.cards.Count > 0) {
                    return objective;
                }
            }
        }

        // Each continent with any country not owned by this player becomes one objective whose
        // targets are all those countries.
        foreach (Continent continent in PackManager.map.continents) {
            List<Country> list = new List<Country>();
            foreach (Country countryEnd in continent.countries) {
                if (countryEnd.player != _player) {
                    list.Add(countryEnd);
                }
            }

            if (list.Count > 0) {
                objective = AIPathFinding.GetObjectiveFor("Conquer " + continent.name, _player, countryStart, list.ToArray());
            
                if (objective.isPossible) {
                    objectives.Add(objective);
                }
            }
        }

        //Steal an enemy's continent bonus
        List<Country> stealList = new List<Country>();
        foreach (Country enemy in countryStart.Enemies) {
            if (enemy.OwnerOwnsContinent) {
                stealList.Add(enemy);
            }
        }
        if (stealList.Count > 0) {
            // Only the enemy with the fewest units becomes the target, so one objective is built
            // whatever the list length.
            stealList = stealList.OrderBy(o => o.units).ToList();
            Debug.Log(AIDebug.CapLength(countryStart.name, 12) + "Choices: " + stealList.Count + "x, First: " + stealList.First().name + ", units: " + stealList.First().units);
            objective = AIPathFinding.GetObjectiveFor("STEAL CONTINENT BONUS " + stealList.First().continent.name, _player, countryStart, new Country[] { stealList.First() });
            if (objective.isPossible) {
                objectives.Add(objective);
            }
        }

        //Nothing conquered yet - conquer the weakest neighbouring enemy country
        if (_player.countriesConquered.Count == 0 && countryStart.CountEnemies > 0) {
            Dictionary<Country, float> weakestEnemyCountries = new Dictionary<Country, float>();
            foreach (Country enemy in countryStart.Enemies) {
                weakestEnemyCountries.Add(enemy, (float)enemy.units);
            }
            // The neighbouring enemy with the fewest units is the single target.
            Country target = weakestEnemyCountries.OrderBy(x => x.Value).First().Key;

            objective = AIPathFinding.GetObjectiveFor("Get continent card " + countryStart.name + " vs " + target.name, _player, countryStart, new Country[] { target });
            if (objective.isPossible) {
                objectives.Add(objective);
            }
        }

        // The highest chance wins here as well; the minObjectiveChance check is left to the public
        // GetObjective.
        if (objectives.Count > 0) {
            objectives = objectives.OrderBy(o => o.chance).ToList();
            return objectives.Last();
        }
        return null;
    }

}
