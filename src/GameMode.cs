/*
 * Decides when a match ends and who wins it. BaseMode holds the shared end check and a tie-break
 * helper. Each subclass adds its own end condition and picks a winner by passing a copy of the
 * player list through one or more filters, each keeping only the players tied for the best value.
 * GetWinnerByFilter writes the current filter and its direction into fields, and SortMethod reads
 * them while sorting, so each filter call must finish before the next one starts. The winner is
 * whatever sits at index 0 once the filters are done.
 */
using System.Collections.Generic;
using UnityEngine;

public class BaseMode
{
    public enum Filter
    {
        None = 0,
        Country = 1,
        CountryConquered = 2,
        Continent = 3,
        ContinentBonus = 4,
        Troop = 5,
        TroopDied = 6,
        TroopKilled = 7,
        Card = 8,
    }

    /// <summary>
    /// Read by SortMethod during List.Sort, which can only take a two-argument comparison, so the
    /// active filter and direction are kept in fields.
    /// </summary>
    protected Filter _filter;
    /// <summary>
    /// The filter that narrowed the list to exactly one player, kept for logging.
    /// </summary>
    protected Filter _winnerFilter;
    protected bool _filterIsLarger;
    
    /// <summary>
    /// Only players who still own at least one country are counted, so eliminated players and any
    /// human who has been knocked out no longer keep the game going.
    /// </summary>
    public virtual bool IsGameOver()
    {
        // Check humans remaining - Ignore AI ONLY games.
        int bots = 0;
        int humans = 0;
        int devices = 0;
        foreach (Player p in GameManager.players)
        {           
            if (p.countriesOwn.Length == 0)
                continue;

            if (p.isAi)
                bots++;
            else humans++;

            if (p.isDevice)
                devices++;
        }

        // Safeguard in case a player gets locked in a country.
        foreach ( Country c in PackManager.map.countries )
        {
            // If any country has no owner, the game is not over, whatever the counts say.
            if ( c.player == null )
                return false;
        }
        
        // One player / AI only.
        if (humans == 0 || bots + humans == 1)
            return true;

        return false;
    }

    public virtual Player GetWinnerPlayer()
    {
        return null;
    }

    /// <summary>
    /// Does nothing unless there are at least two players. It sorts best-first for the chosen
    /// direction, then drops everyone worse than the head. For example, with Country counts 10, 7
    /// and 10 in descending order, the list becomes 10, 10, 7 and ends as the two players holding
    /// 10.
    /// </summary>
    protected void GetWinnerByFilter(ref List<Player> players, Filter filter, bool isLarger)
    {
        if (players.Count > 1)
        {
            _filter = filter;
            _filterIsLarger = isLarger;
            players.Sort(SortMethod);
            GetResult(ref players, _filter, _filterIsLarger);
            if (players.Count == 1)
            {
                _winnerFilter = _filter;
            }
        }
    }

    /// <summary>
    /// Replaces the list with one randomly chosen entry. Range with integers excludes the upper
    /// bound, so any index from 0 to Count − 1 can be chosen.
    /// </summary>
    protected bool GetWinnerByRandom(ref List<Player> players)
    {
        // We don't need more check. just pick a random player.
        // The winner is always the first player in the list.
        int playersCount = players.Count;
        int playerRandom = UnityEngine.Random.Range(0, playersCount);
        Player playerWinnerRandom = players[playerRandom];
        players.Clear();
        players.Add(playerWinnerRandom);
        return players.Count == 1;
    }

    private int SortMethod(Player p1, Player p2)
    {
        int result = GetValue(p1, _filter).CompareTo(GetValue(p2, _filter));
        // Negating the comparison turns the ascending sort into a descending one when a larger
        // value is better.
        return _filterIsLarger ? -result : result;
    }

    /// <summary>
    /// Every statistic is widened to float so that one comparison covers them all; Filter.None and
    /// unknown values score 0.
    /// </summary>
    private float GetValue(Player player, Filter filter)
    {
        float value = 0;
        switch (filter)
        {
            case Filter.Country:
                value = player.countriesOwn.Length;
                break;
            case Filter.CountryConquered:
                value = player.statsCountriesConquered;
                break;
            case Filter.Continent:
                value = player.continentsOwn.Length;
                break;
            case Filter.ContinentBonus:
                value = player.continentsOwnBonus;
                break;
            case Filter.Troop:
                value = player.totalUnits;
                break;
            case Filter.TroopDied:
                value = player.statsLost;
                break;
            case Filter.TroopKilled:
                value = player.statsDefeated;
                break;
            case Filter.Card:
                value = player.cards.Count;
                break;
        }
        return value;
    }

    /// <summary>
    /// Relies on the list already being sorted, so index 0 holds the best value. The index is
    /// stepped back after each RemoveAt so the element that shifts into that slot is still checked.
    /// </summary>
    private void GetResult(ref List<Player> players, Filter filter, bool isLarger)
    {
        float valueMax = GetValue(players[0], filter);
        for (int i = 0; i < players.Count; i++)
        {
            if (isLarger && GetValue(players[i], filter) < valueMax || !isLarger && GetValue(players[i], filter) > valueMax)
            {
                players.RemoveAt(i);
                i--;
            }
            
        }
    }
}

// Ends when one player owns x percentage of the map.
public class RapidPercentageMode : BaseMode
{
	/// <summary>
	/// A percentage on the 0–100 scale, compared against countriesOwnPercentage.
	/// </summary>
	public const float BASE_PERCENTAGE = 70f;
	
    public override bool IsGameOver()
    {
        bool isOver = base.IsGameOver();
        if (!isOver)
        {
            foreach (Player player in GameManager.players)
            {
                if (player.countriesOwnPercentage >= BASE_PERCENTAGE)
                {
                    isOver = true;
                    break;
                }
            }
        }
        return isOver;
    }

    public override Player GetWinnerPlayer()
    {
        // Works on a copy, so the filtering never changes GameManager.players. Indexing [0]
        // assumes at least one player.
        List<Player> players = new List<Player>(GameManager.players);
        GetWinnerByFilter(ref players, Filter.Country, true);
        return players[0];
    }
}

// Ends when observably no progress is being made.
public class RapidRoundMode : BaseMode
{
    public override bool IsGameOver()
    {
        bool isOver = base.IsGameOver();
        if (!isOver && GameManager.currentRound >= GameManager.roundLimit)
        {
            isOver = true;
        }
        return isOver;
    }

    public override Player GetWinnerPlayer()
    {
        List<Player> players = new List<Player>(GameManager.players);

        _filter = Filter.None;
        // Tie-breaks run in this order. Each one only sees players still tied after the previous
        // ones. TroopDied passes false, so fewer troops lost ranks higher. Once a single player is
        // left, later calls return at once.
        GetWinnerByFilter(ref players, Filter.Country, true);
        GetWinnerByFilter(ref players, Filter.Troop, true);
        GetWinnerByFilter(ref players, Filter.ContinentBonus, true);
        GetWinnerByFilter(ref players, Filter.Continent, true);
        GetWinnerByFilter(ref players, Filter.Card, true);
        GetWinnerByFilter(ref players, Filter.TroopDied, false);
        GetWinnerByFilter(ref players, Filter.TroopKilled, true);
        GetWinnerByFilter(ref players, Filter.CountryConquered, true);

        // We don't need more check. just pick a random player.
        // The winner is always the first player in the list.
        GetWinnerByRandom(ref players);

        // Debug.
        UnityEngine.Debug.Log("The winner is " + players[0].name + " | Filter: " + _winnerFilter);

        return players[0];
    }
}

// Ends when a player controls the entire map.
public class WorldDominationMode : BaseMode
{
    public override bool IsGameOver()
    {
        return base.IsGameOver();
    }

    public override Player GetWinnerPlayer()
    {
        List<Player> players = new List<Player>(GameManager.players);
        GetWinnerByFilter(ref players, Filter.Country, true);
        return players[0];
    }
}
