/// <summary>
/// Leaderboard scope and time span, with GLOBAL as 0 and TODAY as 0.
/// </summary>
public enum GPCollectionType { 
	GLOBAL = 0,
	FRIENDS = 1
}

public enum GPBoardTimeSpan { 
	ALL_TIME = 2,
	WEEK = 1, 
	TODAY = 0
}
