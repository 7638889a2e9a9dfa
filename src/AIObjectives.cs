/*
 * Holds the AI player's current objective and a list of deploy requests, and ranks the player's
 * countries as starting points for new objectives. The virtual GetObjective methods return null
 * here, so a subclass has to supply real objectives. TryNewObjective replaces an objective that is
 * unset or finished. CancelObjective clears an unfinished one so the next TryNewObjective picks
 * again. The ranking helpers use the player's AIHelper through currentAI.helper and return
 * countries ordered best-first for AddCountryIfUnique.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class AIObjectives
{
  protected Player _player;
  protected AIObjective _current;
  /// <summary>
  /// Created only in Initialize, so it stays null until that method runs.
  /// </summary>
  protected List<AIDeployRequest> _deployRequests;

  //
  // CONSTRUCTOR
  //
  public AIObjectives(Player player)
  {
    _player = player;
  }


  //
  // FUNCTIONAL
  //
  public AIObjective current
  {
    get{return(_current);}
  }

  public float minObjectiveChance
  {
    get
    {
      if(_player.currentAI.focus == AI.Focus.agressive)
      {
        return 0.65f;
      }
      else
      {
        return 0.75f;
      }
    }
  }

  // Remove all old Objectives
  public void Initialize()
  {
    _deployRequests = new List<AIDeployRequest>();
    // With the base GetObjective this sets the objective to null, so the first TryNewObjective
    // call asks again.
    _current = GetObjective();
  }


  //
  // OBJECTIVE HANDLING: AMBI
  //
  // Returns true when it has checked new tactic for objective
  public bool TryNewObjective()
  {
    bool bFreshTactic = false;

    // Returns true even when GetObjective yields null again, so a caller cannot use the result
    // alone to tell that an objective exists.
    if(_current == null || _current.IsFinished()) // Finished or unset
    {
      bFreshTactic = true;
      _current = GetObjective();
    }

    return bFreshTactic;
  }

  public bool HasValidObjective()
  {
    return(_current != null && !_current.IsFinished());
  }

  public void CancelObjective()
  {
    // A finished objective is left in place, but TryNewObjective still replaces it because
    // IsFinished is checked there too.
    if(_current != null && !_current.IsFinished())
    {
      _current = null; // Find a new tactic
    }
  }

  public void CheckObjectiveCancellation(bool isCorrectCountry, float battleSuccess, float thresholdSuccess)
  {
    // Both conditions must hold. For example, the right country with battleSuccess 0.5 against a
    // threshold of 0.65 cancels the objective.
    if(isCorrectCountry && battleSuccess < thresholdSuccess)
    {
      CancelObjective(); // Potentially pick the same tactic
    }
  }

  // 
  // OBJECTIVE HANDLING: SPECIFIC
  //
  public virtual AIObjective GetObjective()
  {
    return null;
  }

  protected virtual AIObjective GetObjective(Country countryStart)
  {
    return null;
  }

  //
  // OBJECTIVES: HELPERS
  //

  // Complicated: To make sure each tactic evaluates unique options, only add unique.
  protected void AddCountryIfUnique(List<Country> list, int takeTopCount, params Country[] countries)
  {
    // Only the first takeTopCount entries are considered. A duplicate still uses up one of those
    // slots, so takeTopCount 3 with the first entry already present adds at most two.
    int take = Mathf.Min(countries.Length,takeTopCount);
    for(int i = 0; i < take; i++)
    {
      if(!list.Contains(countries[i]))
      {
        list.Add(countries[i]);
      }
    }
  }

  protected Country[] GetStrongestCountry()
  {
    Country[] countries =_player.countriesOwn;
    Dictionary<Country, float> romDictUnitSort = new Dictionary<Country, float>();
    foreach(Country country in countries)
    {
      if(country.CountEnemies > 0 && country.units > 1) // Must be an attack country
      {
        // The value is the unit count, so the descending sort below puts the largest stacks first.
        romDictUnitSort.Add(country,country.units);
      }
    }
    KeyValuePair<Country,float>[] sortedUnitsTag = romDictUnitSort.OrderByDescending(x => x.Value).ToArray();

    Country[] retVal = new Country[sortedUnitsTag.Length]; // Find all countries with highest units
    for(int i = 0; i < sortedUnitsTag.Length; i++)
    {
      retVal[i] = sortedUnitsTag[i].Key;
    }

    return retVal;
  }

  protected Country[] GetCountryWithWeakestEnemy()
  {
    Country[] countries =_player.countriesOwn;
    Dictionary<Country, float> romDictUnitSort = new Dictionary<Country, float>();
    foreach(Country country in countries)
    {
      if(country.CountEnemies > 0) // Must be an attack country
      {
        // Seeding from Enemies[0] relies on the CountEnemies > 0 check above.
        int minEnemyStrenth = country.Enemies[0].units;
        foreach(Country enemyC in country.Enemies)
        {
          minEnemyStrenth = Mathf.Min(minEnemyStrenth,enemyC.units);
        }

        // Adds the player's Units to this country's units. For example, 4 + 3 = 7 units against a
        // weakest neighbour of 5 passes, because 7 >= 6.5.
        if(country.units + _player.Units >= minEnemyStrenth * 1.3f) // So you can actually destroy someone if you fight him
        {
          romDictUnitSort.Add(country,minEnemyStrenth);
        }
      }
    }
    // Ascending, so the country facing the weakest neighbour comes first.
    KeyValuePair<Country,float>[] sortedUnitsTag = romDictUnitSort.OrderBy(x => x.Value).ToArray();

    Country[] retVal = new Country[sortedUnitsTag.Length];
    for(int i = 0; i < sortedUnitsTag.Length; i++)
    {
      retVal[i] = sortedUnitsTag[i].Key;
    }

    return retVal;
  }

  protected Country[] GetCountryCompleteContinent()
  {
    Dictionary<Country, float> romDictUnitSort = new Dictionary<Country, float>();

    foreach(Continent continent in PackManager.map.continents)
    {
      // Only continents where this player holds the most countries. On a tie,
      // GetContinentStrongestPlayer keeps whichever player reached that count first.
      if(_player.currentAI.helper.GetContinentStrongestPlayer(continent) == _player)
      {
        foreach(Country otherC in continent.countries)
        {
          if(otherC.player != _player)
          {
            foreach(Country adjective in otherC.links)
            {
              if(adjective.player == _player)
              {
                // A single pair with weight 10 gives value*10/10, so this is just the enemy
                // strength with all of the player's Units added to the attack.
                float value = AIHelper.ScoreItems(
                  _player.currentAI.helper.GetEnemyStrength(adjective,_player.Units),
                  10f
                );

                if(!romDictUnitSort.ContainsKey(adjective))
                {
                  romDictUnitSort.Add(adjective,value);
                  // Stops at the first own neighbour newly recorded for this enemy country. If
                  // that neighbour was already in the dictionary, the loop keeps looking.
                  break;
                }
              }
            }
          }
        }
      }
    }

    // Ascending, so the lowest enemy strength comes first.
    KeyValuePair<Country,float>[] sortedUnitsTag = romDictUnitSort.OrderBy(x => x.Value).ToArray();
    Country[] retVal = new Country[sortedUnitsTag.Length];
    for(int i = 0; i < sortedUnitsTag.Length; i++)
    {
      retVal[i] = sortedUnitsTag[i].Key;
    }

    return retVal;
  }

  protected Country[] GetCountryFocusTakeOver()
  {
    Country[] countries =_player.countriesOwn;
    Dictionary<Country, float> romDictUnitSort = new Dictionary<Country, float>();
    foreach(Country country in countries)
    {
      if(country.CountEnemies > 0 && country.units > 1) // Must be an attack country
      {
        // Clamping to 0..1 before inverting means a strength of 1 or more scores 0 here.
        float enemyStrength = 1f - Mathf.Clamp01(_player.currentAI.helper.GetEnemyStrength(country,_player.Units)); // Surrounded countries are bad, just like countries with certainty
        float highUnitConcentration = (float)country.units / (float)_player.totalUnits;
        // Fraction of links that are not enemies. For example, 1 enemy out of 4 links gives 0.75.
        float multipleBorder = 1f - ((float)country.CountEnemies / (float)country.links.Count); // Being at the border of multiple enemies is not an objective for "takeover"

        // The weights total 90. For example, 0.8, 0.5 and 0.5 give (8 + 20 + 20) / 90 ≈ 0.53.
        float takeOverValue = AIHelper.ScoreItems(
          enemyStrength,10f,
          highUnitConcentration,40f,
          multipleBorder,40f // Very bad
        );
        
        romDictUnitSort.Add(country,takeOverValue);
      }
    }
    KeyValuePair<Country,float>[] sortedUnitsTag = romDictUnitSort.OrderByDescending(x => x.Value).ToArray();

    Country[] retVal = new Country[sortedUnitsTag.Length];
    for(int i = 0; i < sortedUnitsTag.Length; i++)
    {
      retVal[i] = sortedUnitsTag[i].Key;
    }

    return retVal;
  }

  protected Player GetWeakestPlayer()
  {
    Player weakestPlayer = null;
    int weakestStrenth = 0;

    foreach(Player p in GameManager.players)
    {
      if(p != _player) // Excempt our player
      {
        int cStrenth = 0;
        foreach(Country c in p.countriesOwn)
        {
          cStrenth += c.units;
        }

        // The first other player seeds the minimum, and later ties keep the earlier player. The
        // result is null if no other player exists.
        if(weakestPlayer == null) // First time check
        {
          weakestPlayer = p;
          weakestStrenth = cStrenth;
        }
        else
        {
          if(cStrenth < weakestStrenth)
          {
            weakestPlayer = p;
            weakestStrenth = cStrenth;
          }
        }
      }
    }

    return weakestPlayer;
  }

  protected void DebugObjectiveCountryStart(AIObjective aiObjective, string label)
  {
    if(aiObjective != null)
    {
      // Logs the start country's name. A null objective logs nothing.
      Debug.Log("Objective-Country <color=#ffb24e>[" + aiObjective.countryStart.name + "] " + label + "</color>");
    }
  }

}
