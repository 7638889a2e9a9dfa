/*
 * Checks battle and fortify rules in the game's own classes: the dice rounds and whole battles of
 * AttackProbability after a fixed seed, and PackManager.IsConnected on the classic map. The tests
 * belong to the InProcess collection, so they do not run alongside the other tests in that
 * collection that set the same static state.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

[Collection(TestSetup.InProcess)]
public class BattleTests
{
	[Theory]
	[InlineData(1, 1)]
	[InlineData(3, 1)]
	[InlineData(2, 2)]
	[InlineData(3, 2)]
	public void ARoundCostsOneUnitPerComparedPairOfDice(int attackDice, int defenseDice)
	{
		AttackProbability.Init(77);
		AttackProbability battle = new AttackProbability();
		Die[] dice = new Die[5];
		// Only min(attack, defense) pairs are compared, so 3 against 2 costs two units in all and
		// 3 against 1 costs one.
		int pairs = Mathf.Min(attackDice, defenseDice);
		HashSet<Outcome.OutcomeResult> seen = new HashSet<Outcome.OutcomeResult>();

		for (int round = 0; round < 500; round++)
		{
			int attackersLost = 0, defendersLost = 0;
			Outcome outcome = battle.DetermineOutcomeBattleRound(false, null, null, null, attackDice, ref attackersLost, defenseDice, ref defendersLost, ref dice, true);
			seen.Add(outcome.result);

			Assert.Equal(pairs, attackersLost + defendersLost);
			if (outcome.result == Outcome.OutcomeResult.Win) Assert.Equal(0, attackersLost);
			if (outcome.result == Outcome.OutcomeResult.Loss) Assert.Equal(0, defendersLost);
			// Over 500 rounds, two pairs give win, loss and draw (a draw costs one unit on each
			// side), while one pair allows no draw, so seen ends with 3 results or 2.
			if (outcome.result == Outcome.OutcomeResult.Draw) Assert.Equal(1, attackersLost);
		}
		Assert.Equal(pairs == 2 ? 3 : 2, seen.Count);
	}

	[Fact]
	public void ABattleFightsUntilOneSideIsGone()
	{
		AttackProbability.Init(5);
		AttackProbability battle = new AttackProbability();
		Die[] dice = new Die[5];
		int attackersLost = 0, defendersLost = 0;

		// 10 against 4: the battle only ends once one side's count is used up, and the assert
		// after it requires every recorded round to cost at least one unit.
		Outcome outcome = battle.DetermineOutcomeBattle(false, null, null, null, 10, ref attackersLost, 4, ref defendersLost, ref dice);

		if (outcome.result == Outcome.OutcomeResult.Win) Assert.Equal(4, defendersLost);
		else Assert.Equal(10, attackersLost);
		Assert.Equal(outcome.roundsOutcome.Count, outcome.roundsOutcome.FindAll(r => r.attackersLost + r.defendersLost > 0).Count);
	}

	[Fact]
	public void FortifyPathsRunOnlyThroughTheTargetOwnersTerritories()
	{
		GameObject prefab = (GameObject)Resources.Load("map_classic", typeof(GameObject));
		Map map = ((GameObject)Object.Instantiate(prefab)).GetComponent<Map>();
		Country[] c = map.countries;
		Player mine = new Player("mine"), theirs = new Player("theirs");
		foreach (Country country in c) country.player = theirs;

		// A chain of my territories from the first one outwards, then an enemy gap.
		Country start = c[0], middle = start.links[0];
		Country end = null;
		foreach (Country next in middle.links)
		{
			// end touches middle but not start, so with the enemy holding everything else the only
			// route from start to end runs through middle.
			if (next != start && !start.links.Contains(next)) { end = next; break; }
		}
		Assert.NotNull(end);
		start.player = mine;
		end.player = mine;

		Assert.False(PackManager.IsConnected(start, end));
		middle.player = mine;
		Assert.True(PackManager.IsConnected(start, end));
		// A territory does not count as connected to itself.
		Assert.False(PackManager.IsConnected(start, start));
	}
}
