/// <summary>
/// Turn-based match value sets: how matches are sorted, the overall match status, whose turn it is,
/// and each participant's result.
/// </summary>
public enum GP_TBM_MatchesSortOrder
{
	SORT_ORDER_MOST_RECENT_FIRST = 0,
	SORT_ORDER_SOCIAL_AGGREGATION = 1
}

public enum GP_TBM_MatchStatus
{
	MATCH_STATUS_AUTO_MATCHING  = 0,
	MATCH_STATUS_ACTIVE         = 1,
	MATCH_STATUS_COMPLETE       = 2,
	MATCH_STATUS_EXPIRED        = 3,
	MATCH_STATUS_CANCELED       = 4
}

public enum GP_TBM_MatchTurnStatus
{
	/// <summary>
	/// Turn status says whether the local player is invited, must move, is waiting on others, or
	/// the match is done.
	/// </summary>
	MATCH_TURN_STATUS_INVITED       = 0,
	MATCH_TURN_STATUS_MY_TURN       = 1,
	MATCH_TURN_STATUS_THEIR_TURN    = 2,
	MATCH_TURN_STATUS_COMPLETE      = 3
}

public enum GP_TBM_ParticipantResult
{
	/// <summary>
	/// MATCH_RESULT_UNINITIALIZED is -1, so a result of 0 already means a win rather than an unset
	/// value.
	/// </summary>
	MATCH_RESULT_UNINITIALIZED  = -1,
	MATCH_RESULT_WIN            = 0,
	MATCH_RESULT_LOSS           = 1,
	MATCH_RESULT_TIE            = 2,
	MATCH_RESULT_NONE           = 3,
	MATCH_RESULT_DISCONNECT     = 4,
	MATCH_RESULT_DISAGREED      = 5,
}
