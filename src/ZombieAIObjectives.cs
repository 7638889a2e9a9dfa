/*
 * Picks an attack objective for a zombie-mode AI player. The parameterless GetObjective gathers
 * start countries from base-class heuristics, asks the per-country overload for its best objective
 * from each, drops those below minObjectiveChance and returns the one with the highest chance. The
 * per-country overload builds candidates through AIPathFinding: attacking the weakest player,
 * conquering each continent, stealing a neighbour's continent bonus and a first conquest. It
 * returns the most likely possible candidate, or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZombieAIObjectives : AIObjectives
{
	public ZombieAIObjectives(Player player) : base(player)
	{
	}

	public override AIObjective GetObjective()
	{
		// The rapid round mode and easy or medium difficulty never get an objective, so those
		// players act without one.
		if (GameManager.gameMode == GameManager.eGameMode.rapidRound)
		{
			return null;
		}
		if (this._player.currentAI.difficulty == AI.Difficulty.easy || this._player.currentAI.difficulty == AI.Difficulty.medium)
		{
			return null;
		}
		List<Country> list = new List<Country>();
		base.AddCountryIfUnique(list, 3, base.GetCountryFocusTakeOver());
		base.AddCountryIfUnique(list, 3, base.GetCountryCompleteContinent());
		base.AddCountryIfUnique(list, 5, base.GetStrongestCountry());
		base.AddCountryIfUnique(list, 2, base.GetCountryWithWeakestEnemy());
		if (list.Count > 0)
		{
			Debug.Log(string.Concat(new object[]
			{
				"Objective countryStart choices: ",
				list.Count,
				"x, : ",
				AIPathFinding.DebugCountryNames(list.ToArray())
			}));
			List<AIObjective> list2 = new List<AIObjective>();
			foreach (Country countryStart in list)
			{
				AIObjective objective = this.GetObjective(countryStart);
				// Objectives under minObjectiveChance are dropped, so every start country can fail
				// and the method then returns null.
				if (objective != null && objective.chance >= this.minObjectiveChance)
				{
					list2.Add(objective);
				}
			}
			if (list2.Count > 0)
			{
				// Ascending sort then Last gives the highest chance; OrderBy is stable, so among
				// tied objectives the later-added one wins.
				list2 = (from o in list2
				orderby o.chance
				select o).ToList<AIObjective>();
				return list2.Last<AIObjective>();
			}
		}
		return null;
	}

	protected override AIObjective GetObjective(Country countryStart)
	{
		if (countryStart == null)
		{
			return null;
		}
		// A start whose units plus the player's Units total under six gets no objective, e.g. 3 +
		// 2 = 5 returns null.
		if (countryStart.units + this._player.Units < 6)
		{
			return null;
		}
		AIObjective objectiveFor = null;
		List<AIObjective> list = new List<AIObjective>();
		Player weakestPlayer = base.GetWeakestPlayer();
		// The weakest player is targeted only when the force is at least 1.3 times its total
		// units, rounded up: 5 total units needs 7.
		if (Mathf.CeilToInt((float)weakestPlayer.totalUnits * 1.3f) <= countryStart.units + this._player.Units)
		{
			objectiveFor = AIPathFinding.GetObjectiveFor(string.Concat(new object[]
			{
				"Weakest player ",
				weakestPlayer.name,
				" with ",
				weakestPlayer.countriesOwn.Length,
				" countries"
			}), this._player, countryStart, weakestPlayer.countriesOwn);
			if (objectiveFor.isPossible)
			{
				list.Add(objectiveFor);
				// If the weakest player holds any cards, this objective is returned at once and
				// the other candidates are never built.
				if (weakestPlayer.cards.Count > 0)
				{
					return objectiveFor;
				}
			}
		}
		foreach (Continent continent in PackManager.map.continents)
		{
			List<Country> list2 = new List<Country>();
			foreach (Country country in continent.countries)
			{
				// Only countries this player does not own become targets, so a continent it
				// already holds fully is skipped by the count check.
				if (country.player != this._player)
				{
					list2.Add(country);
				}
			}
			if (list2.Count > 0)
			{
				objectiveFor = AIPathFinding.GetObjectiveFor("Conquer " + continent.name, this._player, countryStart, list2.ToArray());
				if (objectiveFor.isPossible)
				{
					list.Add(objectiveFor);
				}
			}
		}
		List<Country> list3 = new List<Country>();
		foreach (Country country2 in countryStart.Enemies)
		{
			if (country2.OwnerOwnsContinent)
			{
				list3.Add(country2);
			}
		}
		if (list3.Count > 0)
		{
			// Sorting by units makes the steal target the least defended enemy neighbour whose
			// owner holds a whole continent.
			list3 = (from o in list3
			orderby o.units
			select o).ToList<Country>();
			Debug.Log(string.Concat(new object[]
			{
				AIDebug.CapLength(countryStart.name, 12),
				"Choices: ",
				list3.Count,
				"x, First: ",
				list3.First<Country>().name,
				", units: ",
				list3.First<Country>().units
			}));
			objectiveFor = AIPathFinding.GetObjectiveFor("STEAL CONTINENT BONUS " + list3.First<Country>().continent.name, this._player, countryStart, new Country[]
			{
				list3.First<Country>()
			});
			if (objectiveFor.isPossible)
			{
				list.Add(objectiveFor);
			}
		}
		// Runs only while countriesConquered is empty, aiming at the enemy neighbour with the
		// fewest units.
		if (this._player.countriesConquered.Count == 0 && countryStart.CountEnemies > 0)
		{
			Dictionary<Country, float> dictionary = new Dictionary<Country, float>();
			foreach (Country country3 in countryStart.Enemies)
			{
				dictionary.Add(country3, (float)country3.units);
			}
			Country key = (from x in dictionary
			orderby x.Value
			select x).First<KeyValuePair<Country, float>>().Key;
			objectiveFor = AIPathFinding.GetObjectiveFor("Get continent card " + countryStart.name + " vs " + key.name, this._player, countryStart, new Country[]
			{
				key
			});
			if (objectiveFor.isPossible)
			{
				list.Add(objectiveFor);
			}
		}
		// As in the parameterless overload, the highest-chance possible candidate wins.
		if (list.Count > 0)
		{
			list = (from o in list
			orderby o.chance
			select o).ToList<AIObjective>();
			return list.Last<AIObjective>();
		}
		return null;
	}
}
