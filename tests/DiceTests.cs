/*
 * Checks that Die.Init reseeds the shared roll sequence, that faces run from 0 to 5, and that
 * Compare gives ties to the defender.
 */
using NPack;
using Xunit;

[Collection(TestSetup.InProcess)]
public class DiceTests
{
	[Fact]
	public void SameSeedRollsSameFacesWithinTheSixFaces()
	{
		Die.Init(1234);
		var first = new int[200];
		var die = new Die();
		for (int i = 0; i < first.Length; i++) first[i] = die.roll;

		Die.Init(1234);
		for (int i = 0; i < first.Length; i++)
		{
			Assert.Equal(first[i], die.roll);
			Assert.InRange(first[i], 0, 5);
		}
		// 200 rolls from this seed must include both the lowest face and the highest.
		Assert.Contains(0, first);
		Assert.Contains(5, first);
	}

	[Fact]
	public void TieGoesToTheDefender()
	{
		Assert.False(Die.Compare(4, 4));
		Assert.True(Die.Compare(5, 4));
		Assert.False(Die.Compare(3, 4));
	}
}
