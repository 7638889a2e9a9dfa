/// <summary>
/// Subclass of AIHelper that only passes the player to its base.
/// </summary>
public class ClassicAIHelper:AIHelper
{
	public ClassicAIHelper(Player player):base(player)
	{
	}
}
