/// <summary>
/// Odds of one dice roll for a number of attacker and defender dice: a roll at or below Win wins,
/// at or below Loss loses, any other is a draw. A struct, so an array of them needs no filling.
/// </summary>
public struct ProbabilityLookUp
{
	public int Attacker;
	public int Defender;
	public float Win;
	public float Loss;
	public float Draw;
}
