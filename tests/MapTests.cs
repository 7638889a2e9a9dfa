/*
 * Loads the classic map prefab inside the test process and checks its data: the territory graph,
 * the continents and the card deck. Tests in the TestSetup.InProcess collection don't run in
 * parallel with each other.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection(TestSetup.InProcess)]
public class MapTests
{
	static Map LoadClassicMap()
	{
		GameObject prefab = (GameObject)Resources.Load("map_" + Data.packs.classic.id, typeof(GameObject));
		// The component is taken from an instantiated copy, not from the prefab asset itself.
		return ((GameObject)Object.Instantiate(prefab)).GetComponent<Map>();
	}

	[Fact]
	public void ClassicMapHasFortyTwoMutuallyLinkedTerritoriesInOneGraph()
	{
		Map map = LoadClassicMap();

		Assert.Equal(42, map.countries.Length);
		foreach (Country country in map.countries)
		{
			Assert.NotEmpty(country.links);
			// Every link must also point back, so the graph is undirected.
			foreach (Country next in country.links) Assert.Contains(country, next.links);
		}

		// A breadth-first walk from the first territory. Reaching all 42 proves there is one
		// connected graph.
		HashSet<Country> reached = new HashSet<Country> { map.countries[0] };
		Queue<Country> open = new Queue<Country>(reached);
		while (open.Count > 0)
		{
			foreach (Country next in open.Dequeue().links)
			{
				if (reached.Add(next)) open.Enqueue(next);
			}
		}
		Assert.Equal(42, reached.Count);
	}

	[Fact]
	public void ClassicContinentsHoldEveryTerritoryOnceWithTheBoardsBonuses()
	{
		Map map = LoadClassicMap();

		Assert.Equal(new[] { 2, 2, 3, 5, 5, 7 }, map.continents.Select(c => c.bonus).OrderBy(b => b));
		List<Country> all = map.continents.SelectMany(c => c.countries).ToList();
		Assert.Equal(42, all.Count);
		// Equal total and distinct counts mean no territory sits in two continents.
		Assert.Equal(42, all.Distinct().Count());
	}

	[Fact]
	public void ClassicDeckHasACardForEveryTerritoryAndTwoJokers()
	{
		Map map = LoadClassicMap();

		Card[] deck = new Cards(Data.packs.classic, map.countries).array;

		// 42 territory cards plus 2 jokers make 44. Three types of 14 cards each account for the
		// 42.
		Assert.Equal(44, deck.Length);
		Assert.Equal(2, deck.Count(c => c.type == Card.eCard.joker && c.country == null));
		Card[] countryCards = deck.Where(c => c.type != Card.eCard.joker).ToArray();
		Assert.Equal(42, countryCards.Select(c => c.country).Distinct().Count());
		foreach (Card.eCard type in new[] { Card.eCard.A, Card.eCard.B, Card.eCard.C })
			Assert.Equal(14, countryCards.Count(c => c.type == type));
	}
}
