/// <summary>
/// Keys of the Photon room properties; RoomInfoExtentions reads the same names.
/// </summary>
public static class GameString
{
	/// <summary>
	/// Changing a value here changes the key written into new rooms; rooms already open still carry
	/// the old key.
	/// </summary>
	public const string frSkill = "skill";
	public const string frMode = "mode";
	public const string frShareKey = "shareKey";
	public const string frIP = "ip";
	public const string frPack = "pack";
	public const string frDifficulty = "difficulty";
	public const string frGameMode = "gameMode";
	public const string frIsAutoSetup = "isAutoSetup";
	public const string frIsCardsFixed = "isCardsFixed";
	public const string frTurnTime = "turnTime";
	public const string frMaxPlayers = "maxPlayers";
	public const string frMinPlayers = "minPlayers";
	/// <summary>
	/// Key strings differ in case from the constant names, such as userId and userName, and lookups
	/// need the exact string.
	/// </summary>
	public const string frUserID = "userId";
	public const string frDeviceID = "deviceId";
	public const string frIsDiscoverGames = "isDiscoverGames";
	public const string frUsername = "userName";
}
