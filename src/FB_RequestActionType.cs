/// <summary>
/// Action kind of a request, with Undefined as the last value, 3.
/// </summary>
public enum FB_RequestActionType
{
	Send = 0,
	AskFor = 1,
	Turn = 2,
	Undefined = 3
}
