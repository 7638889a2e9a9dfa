/// <summary>
/// Achievement visibility state and achievement type, both backed by int.
/// </summary>
public enum GPAchievementState:int { 
	STATE_UNLOCKED = 0,
	STATE_REVEALED = 1, 
	STATE_HIDDEN = 2
}

public enum GPAchievementType:int { 
	TYPE_STANDARD = 0,
	TYPE_INCREMENTAL = 1
}
