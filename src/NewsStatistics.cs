/// <summary>
/// Per-turn counters used by news events: troops deployed on one continent, attack and win/lose
/// streaks, which players were attacked, fortify, card trades, broken alliances and mood changes.
/// ResetNewsStats puts every field back to its starting value.
/// </summary>
public class NewsStatistics
{
    /// <summary>
    /// stats for NEWS events
    /// </summary>
    public static Continent troopsDeployedLastContinent = null;
    public static int troopsDeployedSingleContinent = 0;
    public static bool attackedThisTurn = false;
    public static int battleWinStreak = 0;
    public static int battleLoseStreak = 0;
    /// <summary>
    /// One flag per player slot, sized to the maximum player count.
    /// </summary>
    public static bool[] playersAttacked = new bool[GameManager.PLAYERS_MAX];
    public static bool fortiifedThisTurn = false;
    public static bool tradedCardsThisTurn = false;
    public static int alliancesBrokenThisTurn = 0;
    public static int moodChangesThisTurn = 0;
    public static void ResetNewsStats()
    {
        troopsDeployedLastContinent = null;
        troopsDeployedSingleContinent = 0;
        attackedThisTurn = false;
        battleWinStreak = 0;
        battleLoseStreak = 0;

        // Recreates the array if it was set to null, then clears every entry.
        if (playersAttacked == null) playersAttacked = new bool[GameManager.PLAYERS_MAX];
        for (int i = 0; i < playersAttacked.Length; i++)
        {
            playersAttacked[i] = false;
        }

        fortiifedThisTurn = false;
        tradedCardsThisTurn = false;
        alliancesBrokenThisTurn = 0;
        moodChangesThisTurn = 0;
    }
}
