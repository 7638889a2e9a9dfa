using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Per-player scoring helpers for the AI. Most scores fall in 0..1, but GetEnemyStrength returns
/// 0..3 and GetStealContinentBonus returns 0 or 0.5..1.5.
/// </summary>
public class AIHelper
{
  protected Player _player;

  //
  // INIT
  //

  public AIHelper(Player player)
  {
    _player = player;
  }

  //
  // CALC: TOOLS
  //

  // Take a list of scores (divisible by 2) as input and calculate an average score
  public static float ScoreItems(params float[] normalisedCount)
  {
    // Arguments are value,weight pairs. For example, (0.5,10, 1,30) gives (5 + 30) / 40 = 0.875.
    // An odd-length list returns 0 without scoring anything.
    if(normalisedCount.Length % 2 == 0) // Value:Weight / Value:Weight /...
    {
      float sum = 0f;
      int totalWeight = 0;
      for (int i = 0; i < normalisedCount.Length / 2; i++)
      {
        float value = normalisedCount[i * 2];
        float weight = normalisedCount[i * 2 + 1];

        sum += value * weight;
        // Only the rounded weight enters the total, while the sum uses the exact weight. Weights
        // are meant to be whole numbers.
        totalWeight += Mathf.RoundToInt(weight);
      }
      return sum / totalWeight;
    }
    return 0f;
  }

  public bool GetDesperateMode()
  {
    int temp;
    return GetDesperateMode(out temp);
  }

  public bool GetDesperateMode(out int countCountriesDesperate)
  {
    if(_player.countriesConquered.Count > 0)// Don't desperate mode cos I still need to deploy
    {
      countCountriesDesperate = 0;
      return false;
    }

    float battleSuccessMax = GetBattleSuccessMax(_player); // General scale
    // Battle success is in 0..1, so the zone runs from 2 to 8 countries. For example, a best
    // success of 0.5 gives 2 + 3 = 5.
    countCountriesDesperate = Mathf.RoundToInt(2 + battleSuccessMax * 6f); // More skillfull players have larger "desperate" zone / 2 to 8

    if(_player.countriesOwn.Length <= countCountriesDesperate)
    {
      return true;
    }
    return false;
  }

  public int GetMoveableUnits(Player playerTarget)
  {
    Country[] countries = GetCountries(playerTarget);

    int sum = 0;
    foreach(Country country in countries)
    {
      // One unit must stay behind on every country. GetCountries uses a minimum of 1, so no term
      // is negative.
      sum += country.units - 1;
    }
    return sum;
  }

  public float GetBorderWeakness(Country country)
  {
    Continent continent = country.continent;
    // Own units count 1.6x. For example, 5 units weigh 8, so 4 outside enemy units give 0.5. The
    // result is capped at 1.
    float selfUnits = country.units * 1.6f;

    float weak = 0f;
    foreach(Country link in country.links)
    {
      // Enemy neighbours inside the same continent are not counted.
      if(link.player != _player && link.continent != continent) // Only need to watch the outside of the country
      {
        weak += link.units;
      }
    }

    return Mathf.Min(1f, weak / selfUnits);
  }

  public float GetChanceContinentLoss(Player playerTarget)
  {
    Country[] countries = GetCountries(playerTarget);

    float result = 0f;
    foreach(Country country in countries)
    {
      result = Mathf.Max(result, GetChanceContinentLoss(country));
    }

    return result;
  }


  /// <summary>
  /// Ownership is measured for this AI's player. Strength is averaged over the countries of the
  /// source's owner that face any enemy.
  /// </summary>
  public float GetChanceContinentLoss(Country countrySource)
  {
    float continentOwnership = GetContinentOwnership(countrySource.continent, _player);

    float enemyStrensth = 0f;
    int countValues = 0;
    foreach(Country country in countrySource.continent.countries)
    {
      if(country.player == countrySource.player) // Only check countries of own kind
      {
        float strength = GetEnemyStrength(country);
        enemyStrensth += strength;

        if(strength > 0f) // Do not include the "neutral strenghts"
        {
          countValues++;
        }
      }
    }

    if(countValues == 0)
    {
      return 0f;
    }
    // Zero strengths add nothing to the sum and are not counted either. So strengths of 0, 1.2 and
    // 0.6 average to 0.9, not 0.6.
    float enemyStrenghAverage = enemyStrensth / countValues;

    return continentOwnership * enemyStrenghAverage; // High stats = bad (enemies are superiour)
  }

  public float GetChanceDefeatPlayer(Country[] enemyCountries)
  {
    float loseChance = 0f;
    foreach(Country c in enemyCountries)
    {
      // Own countries are skipped. The riskiest enemy sets the result.
      if(c.player != _player)
      {
        loseChance = Mathf.Max(loseChance, GetChanceDefeatPlayer(c.player));
      }
    }
    return loseChance;
  }

  public float GetChanceDefeatPlayer(Player[] enemies)
  {
    float loseChance = 0f;
    foreach(Player enemy in enemies)
    {
      loseChance = Mathf.Max(loseChance, GetChanceDefeatPlayer(enemy));
    }
    return loseChance;
  }

  public float GetChanceDefeatPlayer(Player enemy)
  {
    Country[] countries = GetCountries(enemy);
    
    float UNIT_BENCHMARK = 3f; // Lots of countries is countered by a lot of units = 3
    float COUNTRY_BENCHMARK = 2.5f; // Lots of units is countered by lots of countries = 2.5

    if(countries.Length == 0)
    {
      return 0f;
    }
    
    // Unit Avarage
    float units = 0f;
    foreach(Country country in countries)
    {
      units += country.units;
    }
    units /= countries.Length;

    // Fewer countries and thinner stacks score higher. For example, 1 country holding 1 unit gives
    // (1 - 1/3) * 0.7 + (1 - 1/2.5) * 0.3 ≈ 0.647. Three or more countries zero the country part.
    float countryScore = 1f - Mathf.Min(1f, countries.Length / UNIT_BENCHMARK);
    float unitScore    = 1f - Mathf.Min(1f, units / COUNTRY_BENCHMARK);

    return countryScore * 0.7f + unitScore * 0.3f; // Benchmark also determines range of output (units is just a skewer)
  }

  public float GetEnemyStrength(Country countrySource)
  {
    return GetEnemyStrength(countrySource, 0);
  }

  /// <summary>
  /// Ratio of the strongest neighbouring enemy stack to this country's weighted attack. The cards
  /// and next-turn boosts are applied to the enemy first.
  /// </summary>
  public float GetEnemyStrength(Country countrySource, int unitsSpend)
  {
    float attack = (countrySource.units + unitsSpend) * 1.6f;
    Dictionary<Player,float> playerAddition = new Dictionary<Player,float>();
    int defense = 0;
    
    foreach(Country enemyCountry in countrySource.links)
    {
      if(enemyCountry.player != _player)
      {
        Player enemyPlayer = enemyCountry.player;
        int enemyUnits = enemyCountry.units;

        // CARDS
        if(!playerAddition.ContainsKey(enemyPlayer))
        {
          int cardCount = enemyPlayer.cards.Count;
          cardCount += enemyCountry.player.countriesConquered.Count > 0 ? 1 : 0; // Has to deploy
          float score = 0f;
          // Four cards add 8 units and five or more add 10. Three or fewer add nothing.
          if(cardCount > 3)
          {
            score = (Mathf.Min(1f,cardCount/5f) * 10f); // Cards are a penalty (why? reason: I am thinking about this in reverse, but simply explained having more cards means less units)
          }
          playerAddition.Add(enemyPlayer,score);
        }
        enemyUnits += Mathf.RoundToInt(playerAddition[enemyPlayer]);

        // ATTACK
        if(GameManager.game.nextPlayer == enemyPlayer) // IDEA: This is done to make the AI calcs "more sure" if calculated on the enemy-AI's turn/opportunity
        {
          // The 1.5x is applied after the card bonus. For example, 4 units plus 8 from cards
          // become 18.
          enemyUnits = Mathf.RoundToInt(enemyUnits * 1.5f);
        }

        defense = Mathf.Max(defense, enemyUnits);
      }
    }

    // For example, 4 own units weigh 6.4, so an 8-unit enemy gives 1.25.
    return Mathf.Clamp(defense / attack,0f,3f); // Normalised to 0 - 3 iso 0 - 1 (3 starts at about 80% confidence for the AI)
  }

  // Find anywhere any country (for both player) has a strong chance
  public float GetBattleSuccessMax(Player playerTarget)
  {
    Country[] countries = GetCountries(playerTarget);

    float result = 0f;
    foreach(Country country in countries)
    {
      result = Mathf.Max(result, GetBattleSuccessMax(country));
    }

    return result;
  }

  public float GetBattleSuccessMax(Country countryStart)
  {
    // A null start scores 0, so callers can pass a missing country.
    if(countryStart == null)
    {
      return 0f;
    }

    float result = 0f;
    foreach(Country countryTarget in countryStart.links)
    {
      if(countryTarget.player != countryStart.player)
      {
        result = Mathf.Max(result, GetBattleSuccess(countryStart,countryTarget));
      }
    }

    return result;
  }

  // Calculate whether an enemy adjective to countryStart owns a continent in wich a country the countryStart is adjective to
  // It"s a continent capture bonus. Worth it to me always!
  public float GetStealContinentBonus(Country countryStart)
  {
    // This is success against the best neighbouring target, not necessarily the country whose
    // owner holds the continent.
    float battleSuccessScore = GetBattleSuccessMax(countryStart); // "1.5" Bonus + Success = 0.5
    float isBonus = 0f;


    foreach(Country countryTarget in countryStart.Enemies)
    {
      if(countryTarget.OwnerOwnsContinent)
      {
        isBonus = 0.5f + battleSuccessScore;
        break; // Found one, only one can count
      }
    }

    return isBonus;
  }

  public float GetStealContinentBonus(Country countryStart, Country countryTarget)
  {
    float battleSucces = GetBattleSuccess(countryStart, countryTarget);
    
    // A non-adjacent target returns 0 even when the battle odds are good.
    if(countryStart.links.Contains(countryTarget) && countryTarget.OwnerOwnsContinent)
    {
      return 0.5f + battleSucces; // If positive, good "1.5 bonus" + Succes
    }

    return 0f;
  }

  // EXPERT AI CHEAT:
  public float GetAttackHumans(Country countryStart)
  {
    // Only the expert level gets this score. Every other level returns 0.
    if(_player.currentAI.difficulty != AI.Difficulty.expert)
    {
      return 0f;
    }

    int countHumans = 0;
    foreach(Country c in countryStart.links)
    {
      if(!c.player.isAi)
      {
        countHumans++;
      }
    }

    return (float)countHumans / countryStart.links.Count; // Percentage of Humans around. Companies: 50%, Singles: 100%
  }

  // EXPERT AI CHEAT:
  public float GetAttackHumans(Country countryStart, Country countryTarget)
  {
    if(_player.currentAI.difficulty != AI.Difficulty.expert)
    {
      return 0f;
    }

    return (countryTarget.player.isAi) ? 0f : 1f;
  }

  public float GetBattleSuccess(Country countryStart, Country countryTarget)
  {
    // One unit must stay behind, so a 4-unit country attacks with 3.
    return GetBattleSuccess(countryStart,countryTarget,countryStart.units - 1);
  }

  public float GetBattleSuccess(Country countryStart, Country countryTarget, int unitsAttack)
  {
    if(countryStart.player == countryTarget.player)
    {
      return 0f;
    }
        
    return GetBattleSuccess(unitsAttack,countryTarget.units);
  }
  
  /// <summary>
  /// Worked 3v2: a = 3, d = 2.5, successChance = 3 / 2.5 / 2 = 0.6. The multiplier is 3 / (3.5 *
  /// 1.3) ≈ 0.66, giving about 0.40. For 5v1 the multiplier reaches 1.5 and the result caps at 1.
  /// Both clamps keep the result from going below 0.
  /// </summary>
  public float GetBattleSuccess(int unitsAttack,int unitsDefense)
  {
    // Positive means success (1f = 100%), Negative means failure (-1f = 100%)
    // units 3v2 (2.7 / 3.5 = 0.77) // Non-dynamic technique (not variable to restrictions)
    float a = Mathf.Min(3f,unitsAttack);
    float d = Mathf.Min(2f,unitsDefense) + 0.5f; // Needs calculation "0.5"
    float score = 2f;
    float successChance = Mathf.Clamp(a/d/score,0f,1f);
    
    // Based on technique below...(dynamic?y?)
    // This is the most posssible units of A/D within restriction. = There /is/ a chance...
    float high = Mathf.Max(unitsAttack,unitsDefense+0.5f);
    float low = Mathf.Min(unitsAttack,unitsDefense+0.5f);
    float multiplier = unitsAttack / ((unitsDefense+1.5f) * 1.3f);
    multiplier = Mathf.Clamp(multiplier,0f,1.5f); // 2v1 is neutral - Dynamic?
    
    float returnValue = successChance * multiplier;
    return Mathf.Clamp(returnValue,0f,1f); // Up to 1.5 capped at 1
  }

  // Pass an array of countries. Get the minimum required units to attack this
  public float GetConquerMinUnitsRequired(params Country[] targets)
  {
    float minRequired = 0f;
    foreach(Country target in targets)
    {
      minRequired += target.units;
    }
    // For example, targets holding 3 and 4 units need 7 * 1.3 = 9.1.
    minRequired *= 1.3f; // U want to be 1.3x stronger for a complete capture

    return minRequired;
  }

  public float GetScoreTowardsIdeal(float value, float ideal)
  {
    float deviation = Mathf.Abs(value - ideal); // How far away from ideal
    // For example, value 3 against ideal 4 gives 0.75. Anything an ideal's width or more away
    // scores 0.
    return 1f - Mathf.Clamp(deviation/ideal,0f,1f); // Percentile
  }

  public int[] GetIterativeArray(int start, int end)
  {
    // end must be at least start - 1. end == start - 1 gives an empty array.
    int[] arr = new int[end-(start-1)]; // 2 - 6 = 2,3,4,5,6 (5)
    for(int i = 0; i < arr.Length; i++)
    {
      arr[i] = start + i;
    }
    return arr;
  }

  //
  // CALC: COUNTRIES & CONTINENT
  //
  
  // Retrieve the countries of a player, also filter those with 1 unit (no attack countries)
  public Country[] GetCountries(Player playerTarget)
  {
    // A minimum of 1 keeps every country holding at least one unit.
    return GetCountries(playerTarget,1);
  }

  public Country[] GetCountriesConnected(Country country)
  {
    List<Country> connections = new List<Country>();

    if(country != null)
    {
      Country[] playerCountries = GetCountries(country.player);
      foreach(Country c in playerCountries)
      {
        // The country itself is never returned.
        if(c != country && PackManager.IsConnected(country,c)) // Some safety - this function should be used while attacking
        {
          connections.Add(c);
        }
      }
    }

    return connections.ToArray();
  }

  public Country[] GetCountries(Player playerTarget, int minUnitsOnCountry)
  {
    List<Country> result = new List<Country>();
    foreach(Country country in PackManager.map.countries)
    {
      if(country.player == playerTarget && country.units >= minUnitsOnCountry)
      {
        result.Add(country);
      }
    }
    return result.ToArray();
  }

  // Retrieve the highest ownership of any of the players continents
  public float GetContinentOwnership(Player playerTarget)
  {
    List<Continent> optionsOwnContinents = new List<Continent>();

    Country[] ownCountries = GetCountries(playerTarget);
    foreach(Country ownCountry in ownCountries)
    {
      if(!optionsOwnContinents.Contains(ownCountry.continent))
      {
        optionsOwnContinents.Add(ownCountry.continent);
      }
    }

    float result = 0f;
    foreach(Continent continentOption in optionsOwnContinents)
    {
      result = Mathf.Max(result,GetContinentOwnership(continentOption,playerTarget));
    }

    return result;
  }

  public float GetContinentOwnership(Continent continent, Player playerTarget)
  {
    int memberCount = 0;
    foreach(Country country in continent.countries)
    {
      if(country.player == playerTarget)
      {
        memberCount++;
      }
    }
    // Fraction of the continent's countries held. For example, 3 of 4 gives 0.75.
    return (float)memberCount / continent.countries.Length;
  }

  public Dictionary<Continent,float> GetContinentOwnerships(Player playerTarget)
  {
    Dictionary<Continent,float> ownerships = new Dictionary<Continent, float>();

    foreach(Continent continent in PackManager.map.continents)
    {
      float strength = GetContinentOwnership(continent,playerTarget);
      ownerships.Add(continent,strength);
    }
    
    KeyValuePair<Continent,float>[] sorted = ownerships.OrderByDescending(o => o.Value).ToArray();
    
    ownerships = new Dictionary<Continent, float>(); // Fill sorted list
    foreach(var entry in sorted)
    {
      ownerships.Add(entry.Key,entry.Value);
    }

    return ownerships;
  }

  public Player GetContinentStrongestPlayer(Continent continent)
  {

    // Iterate 
    int[] counters = new int[GameManager.players.Length];
    int maxCount = 0;
    // With a null or empty continent, the first player is returned. Because of the strict > below,
    // a tie keeps the player who reached the count first.
    Player max = GameManager.players[0];

    if(continent != null)
    {
      for(int i  = 0; i < continent.countries.Length; i++)
      {
        Country country = continent.countries[i];

        Player p = country.player; // Get Player Idx
        int idx = System.Array.IndexOf(GameManager.players,p);
        counters[idx]++; // Add to playerIdx

        if(counters[idx] > maxCount) // Get max
        {
          maxCount = counters[idx];
          max = p;
        }
      }
    }
    return max;
  }

  //
  // CALC: AI DECISION
  //
  public delegate AIParam<T> dGetValueCall<T>(T value, params object[] args);

  public T GetChoice<T>(string question,dGetValueCall<T> GetSortCall, params T[] choices)
  {
    T value;
    GetChoice(out value,question,new object[0],GetSortCall,choices);
    return value;
  }
  
  public T GetChoice<T>(string question,object[] args,dGetValueCall<T> GetSortCall, params T[] choices)
  {
    T value;
    GetChoice(out value,question,args,GetSortCall,choices);
    return value;
  }

  public bool GetChoice<T>(out T value, string question,dGetValueCall<T> GetSortCall, params T[] choices)
  {
    return GetChoice(out value,question,new object[0],GetSortCall,choices);
  }
  
  // NOTES: This should not be used for probability calculations, it is just a cutt-off point to be "ideal"
  public bool GetChoice<T>(out T value, string question,object[] args,dGetValueCall<T> GetSortCall, params T[] choices)
  {
    List<AIParam<T>> choiceList = new List<AIParam<T>>();
    List<AIParam<T>> invalidChoiceList = new List<AIParam<T>>();

    foreach(T choice in choices)
    {
      AIParam<T> param = GetSortCall(choice,args); // Use this generic call to not depend on other dependencies
      if(param.sort > 0) // Need valid
      {
        choiceList.Add(param);
      }
      else // Need options even for debug
      {
        invalidChoiceList.Add(param);
      }
    }

    if(choiceList.Count > 0) // OVERRIDE: Return best choice if there are any valid options
    {
      choiceList = choiceList.OrderByDescending(o => o.sort).ToList();

      // Quality Target:
      float qualityTarget = 0f;
      if(_player.currentAI.difficulty == AI.Difficulty.easy){qualityTarget = 0.60f;}
      else if(_player.currentAI.difficulty == AI.Difficulty.medium){qualityTarget = 0.70f;}
      else if(_player.currentAI.difficulty == AI.Difficulty.hard){qualityTarget = 0.90f;}
      else if(_player.currentAI.difficulty == AI.Difficulty.expert){qualityTarget = 1f;}

      int idx = Mathf.Clamp(Mathf.FloorToInt((choiceList.Count-1) * (1f - qualityTarget)),0,choiceList.Count-1);

      // The minimum starts at 0 and every valid sort is above 0, so percLarge is the picked score
      // divided by the best score.
      Vector2 smallLarge = new Vector2(0f,0f);
      foreach(AIParam<T> c in choiceList)
      {
        smallLarge.x = Mathf.Min(c.sort,smallLarge.x);
        smallLarge.y = Mathf.Max(c.sort,smallLarge.y);
      }

      float percLarge = (choiceList[idx].sort - smallLarge.x)/(smallLarge.y - smallLarge.x);
      // A pick worth half the best or less falls back to the best. For example, best 0.8 and
      // picked 0.3 gives 0.375, so index 0 is used.
      if(percLarge <= 0.5f)
      {
        Debug.Log("Obvious choice [" + idx + " / " + choiceList.Count + "] is " + AIDebug.FormatP(percLarge) + " in " + question);
        idx = 0;
      }
      
      value = choiceList[idx].value;
      if(question != string.Empty)
      {
        string debugOptions = string.Empty;
        foreach(AIParam<T> entry in choiceList)
        {
          T tVal = entry.value;
          string title = tVal.ToString();

          // Prefab title: Remove identifier stuff
          title = AIDebug.RemoveAll(title, new string[]{"[", "]", "(", ")"});
          title = AIDebug.CapLength(title,24); // Should be a little longer
          debugOptions += entry.sort.ToString("F2") + "pts  =  " + title + "\t" + entry.debug + "\n";

        }
      }

      return true;
    }
    
    string[] debugsLog = new string[choices.Length];
    for(int i = 0; i < choices.Length; i++)
    {
      debugsLog[i] = choices[i].ToString() + ":" + GetSortCall(choices[i],args).sort + " pts";
    }

    if(question != string.Empty)
    {
      string debugBadOptions = string.Empty;
      foreach(AIParam<T> entry in invalidChoiceList)
      {
        T tVal = entry.value;
        string title = tVal.ToString();

        // Prefab title: Remove identifier stuff
        title = AIDebug.RemoveAll(title, new string[]{"[", "]", "(", ")"});
        title = AIDebug.CapLength(title,24); // Should be a little longer
        debugBadOptions += entry.sort.ToString("F2") + "pts  =  " + title + "\t" + entry.debug + "\n";
      }
    }

    value = default(T); // Default is invalid (null,0,etc.)
    return false;
  }

  // Captures all lower values and evens them to 0, then scales the list 
  public float CutOff(float value, float cutOff)
  {
    if (value < cutOff) // Cut "at" this parameter
    {
      return 0f; // Useless
    }

    // For example, 0.8 with cutOff 0.6 gives 0.5. A value equal to cutOff gives 0.
    return Mathf.Clamp01( (value - cutOff) / (1f - cutOff)); // weight " - Should be between 0 and 1, Levelling list to make prodocut easier and scale around cutOff
  }

  // END OF FILE
}
