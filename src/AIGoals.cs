using UnityEngine;

using System.Collections.Generic;
using ExitGames.Client.Photon;
using System.Linq;

public class AIGoals
{
	
	/// <summary>
	/// The player affected by this goals computation module.
	/// </summary>
	protected Player _player;

	public AIGoals(Player player)
	{
		this._player = player;
						
	}

	/// <summary>
	/// Goals for a cards gain (to finish it, superior : <= 3 cards left before a player needs to extract an object card)
	/// </summary>
	/// <param name="unitsAttack">The army size we would send for country to have the best chances to win.</param>
	/// <param name="countryStart">The start country we would attack from.</param>
	/// <param name="countryTargets">The country targets we would attack.</param>
	public virtual float GetCardsSuperiorGoal(int unitsAttack, Country countryStart, params Country[] countryTargets)
	{
		// Without this guard, Last() on an empty sequence would throw InvalidOperationException.
		if(countryTargets.Length == 0)
			return 0f;

		Dictionary<Country, float> value = new Dictionary<Country, float>();

		foreach(Country country in countryTargets)
		{
			// A single Country argument binds to the non-params overload, so this does not
			// recurse. A target listed twice makes Add throw ArgumentException.
			value.Add(country, GetCardsSuperiorGoal(unitsAttack, countryStart, country));
		}

		// Sorted ascending, so the last entry holds the highest score, e.g. scores 0.2, 0.7, 0.5
		// give 0.7.
		var KVP = value.OrderBy(o => o.Value).ToArray();

		var greatest = KVP.Last();

		return greatest.Value;
	}

	/// <summary>
	/// The base version always scores zero, so the multi-target overload returns zero unless a
	/// subclass overrides this.
	/// </summary>
	public virtual float GetCardsSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
	{
		return 0f;
	}
	
	/// <summary>
	/// Goals for a continent gain (to finish it, superior : it would allow the player to have all the countries of a continent).
	/// </summary>
	/// <param name="unitsAttack">The army size we would send for country to have the best chances to win.</param>
	/// <param name="countryStart">The start country we would attack from.</param>
	/// <param name="countryTargets">The country targets we would attack.</param>
	public virtual float GetContinentSuperiorGoal(int unitsAttack, Country countryStart, params Country[] countryTargets)
	{
		if(countryTargets.Length == 0)
			return 0f;
		
		Dictionary<Country, float> value = new Dictionary<Country, float>();
		
		foreach(Country country in countryTargets)
		{
			// Same overload binding and duplicate-target rule as the cards goal.
			value.Add(country, GetContinentSuperiorGoal(unitsAttack, countryStart, country));
		}
		
		var KVP = value.OrderBy(o => o.Value).ToArray();
		
		var greatest = KVP.Last();

		return greatest.Value;
	}

	public virtual float GetContinentSuperiorGoal(int unitsAttack, Country countryStart, Country countryTarget)
	{
		return 0f;
	}


}
