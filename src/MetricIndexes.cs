/// <summary>
/// Custom metric slots of the analytics hits, beside DimensionIndexes. Slot 9 is taken by the
/// token count that every hit sends.
/// </summary>
public enum MetricIndexes
{
	// NOT USED
	NOTUSED         = 0,

	// Territory cards the player holds
	CARDCOUNT       = 1,

	// Territories the player owns
	TERRITORYCOUNT  = 2,

	// Troops the player has on the map
	TROOPCOUNT      = 3,

	// Turns played so far
	TURNCOUNT       = 4
}
