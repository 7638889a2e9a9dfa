/// <summary>
/// Game Center value sets for leaderboard scope and time span, match type and send mode, player and
/// match states, photo size and invite responses.
/// </summary>
public enum GK_CollectionType
{
	/// <summary>
	/// Here GLOBAL is 1 and FRIENDS is 0, the reverse of GPCollectionType.
	/// </summary>
	GLOBAL  = 1,
	FRIENDS = 0
}

public enum GK_MatchType  :int{
	TurnBased = 0,
	RealTime = 1
}

public enum GK_MatchSendDataMode {
	RELIABLE = 0,
	UNRELIABLE = 1
}


public enum GK_TimeSpan {
	/// <summary>
	/// Values descend from the widest span down to TODAY at 0.
	/// </summary>
	ALL_TIME = 2,
	WEEK = 1,
	TODAY = 0
}

public enum GK_PlayerConnectionState {
	Unknown = 0,
	Connected = 1,
	Disconnected = 2
}

public enum GK_PhotoSize {
	GKPhotoSizeSmall = 0,
	GKPhotoSizeNormal = 1
}

public enum GK_TurnBasedMatchStatus {
	Unknown = 0,
	Open = 1,
	Ended = 2,
	Matching = 3
}

public enum GK_TurnBasedParticipantStatus {
	Unknown = 0,
	Invited = 1,
	Declined = 2,
	Matching = 3,
	Active = 4,
	Done = 5
}

public enum GK_InviteRecipientResponse 
{
	Accepted = 0,
	Declined = 1,
	Failed = 2,
	Incompatible = 3,
	UnableToConnect = 4,
	NoAnswer  = 5
}
