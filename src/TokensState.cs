/// <summary>
/// How tokens work for this user, as the server's tokenUseStatus number: 0 hides them (and a
/// reply without the field means the same), 1 limits games to the tokens held, 2 is unlimited.
/// </summary>
public enum TokensState
{
	Hide = 0,
	Limited = 1,
	Unlimited = 2
}
