/// <summary>
/// Contiguous from 0 to 8. Since 0 is a placeholder, valid dimensions lie in 1..8.
/// </summary>
public enum DimensionIndexes
{
	// NOT USED
	NOTUSED     = 0,

    // User's id
    USERID      = 1,

    // Is the user top level and premium member
    ISPREMIUM   = 2,

    // Id of the game where the event occurred
    GAMEID      = 3,

    // Is the user hosting the game
    ISHOST      = 4,

    // Game format - turn based, twominute, freeground
    GAMETYPE    = 5,

    // The players color in the game eg. red, green, blue, yellow, orange
    PLAYERPOSITION  = 6,

    // More informative territory state: attackingSuccessful, attackingFailed, attacking
    TERRITORYSTATE  = 7,

    // Number of troops in that territory
    TERRITORYTROOPS = 8
}
