/// <summary>
/// State of an app request: pending (0) or deleted (1).
/// </summary>
public enum FB_AppRequestState
{
	Pending = 0,
	Deleted = 1
}
