// Stand-in for PUN classic's DisconnectCause and MatchmakingMode.

/// <summary>Why a connection that was not closed by the client ended (Photon's status codes).</summary>
public enum DisconnectCause
{
	Exception = 1026,
	DisconnectByServer = 1041
}

/// <summary>How JoinRandomRoom picks among the matching rooms: FillRoom fills the oldest room first.</summary>
public enum MatchmakingMode : byte
{
	FillRoom = 0
}
