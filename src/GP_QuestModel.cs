/// <summary>
/// Quest sort orders and quest states, plus the reliability of real-time messages.
/// </summary>
public enum GP_QuestSortOrder
{
	SORT_ORDER_RECENTLY_UPDATED_FIRST   = 0,
	SORT_ORDER_ENDING_SOON_FIRST        = 1
}

public enum GP_QuestState
{
	/// <summary>
	/// Quest states start at 1, so no state has the value 0.
	/// </summary>
	STATE_UPCOMING  = 1,
	STATE_OPEN      = 2,
	STATE_ACCEPTED  = 3,
	STATE_COMPLETED = 4,

	STATE_EXPIRED   = 5,
	STATE_FAILED    = 6
}
public enum GP_RTM_MessageType {
	Reliable    = 0,
	Unreliable  = 1
}
