using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules that the local games rest on, run in the game's own classes on the classic map: what
/// a set of cards is worth, and when each game mode ends and who wins it.
/// </summary>
[Collection(TestSetup.InProcess)]
public class GameRulesTests
{
	static Map LoadClassicMap()
	{
		GameObject prefab = (GameObject)Resources.Load("map_classic", typeof(GameObject));
		Map map = ((GameObject)Object.Instantiate(prefab)).GetComponent<Map>();
		PackManager.SetPack(Data.packs.classic);
		PackManager.map = map;
		return map;
	}

	/// <summary>The first count territories go to one player, the rest to the other, one troop each.</summary>
	static void Share(Country[] countries, Player first, int count, Player second)
	{
		for (int i = 0; i < countries.Length; i++)
		{
			countries[i].player = i < count ? first : second;
			countries[i].units = 1;
		}
	}

	[Fact]
	public void FixedSetsPayByTheirKindAndProgressiveSetsPayTheCurrentStep()
	{
		Map map = LoadClassicMap();
		GameManager.game = new ClassicGameControl(1, map.countries);
		GameManager.game.mode = GameControl.eMode.deploy;
		GameControlCards cards = GameManager.game.cards;
		Card[] deck = cards.cardsPool.array;
		Card[] a = deck.Where(c => c.type == Card.eCard.A).ToArray();
		Card[] b = deck.Where(c => c.type == Card.eCard.B).ToArray();
		Card[] cannons = deck.Where(c => c.type == Card.eCard.C).ToArray();
		Card joker = deck.First(c => c.type == Card.eCard.joker);
		Player player = new Player("me");
		foreach (Country country in map.countries) country.player = null;
		System.Func<Card[], int> troops = set =>
		{
			int country, bonus;
			cards.GetCardsBonus(out country, out bonus, player, set);
			return bonus;
		};

		GameManager.isFixedCardValues = true;
		Assert.Equal(10, troops(new[] { a[0], b[0], cannons[0] }));
		Assert.Equal(8, troops(new[] { cannons[0], cannons[1], cannons[2] }));
		Assert.Equal(6, troops(new[] { b[0], b[1], b[2] }));
		Assert.Equal(4, troops(new[] { a[0], a[1], a[2] }));
		Assert.Equal(8, troops(new[] { cannons[0], cannons[1], joker }));
		Assert.Equal(10, troops(new[] { a[0], b[0], joker }));
		Assert.Equal(0, troops(new[] { a[0], a[1], b[0] }));

		// A card of a territory the player holds adds 2 troops there.
		int held, paid;
		cards.GetCardsBonus(out held, out paid, player, a[0], b[0], cannons[0]);
		Assert.Equal(0, held);
		b[0].country.player = player;
		cards.GetCardsBonus(out held, out paid, player, a[0], b[0], cannons[0]);
		Assert.Equal(2, held);

		GameManager.isFixedCardValues = false;
		Assert.Equal(Data.packs.classic.cardBonus[0], cards.cardBonus);
		cards.cardBonus = Data.packs.classic.cardBonus[2];
		Assert.Equal(Data.packs.classic.cardBonus[2], troops(new[] { a[0], b[0], cannons[0] }));
		Assert.Equal(Data.packs.classic.cardBonus[2], troops(new[] { a[0], a[1], a[2] }));
		Assert.Equal(0, troops(new[] { a[0], a[1], b[0] }));
	}

	[Fact]
	public void EachGameModeEndsByItsOwnRuleAndNamesItsWinner()
	{
		Country[] countries = LoadClassicMap().countries;
		GameManager.game = null;
		Player human = new Player("human");
		Player bot = new Player("bot");
		bot.SetupAI(AI.Type.classic, AI.Difficulty.easy);
		GameManager.players = new[] { human, bot };

		// World domination: on until one player holds the whole map.
		BaseMode mode = new WorldDominationMode();
		Share(countries, human, 41, bot);
		Assert.False(mode.IsGameOver());
		Share(countries, human, 42, bot);
		Assert.True(mode.IsGameOver());
		Assert.Same(human, mode.GetWinnerPlayer());
		// With no human left holding land, the bots' game is over.
		Share(countries, bot, 42, human);
		Assert.True(mode.IsGameOver());
		Assert.Same(bot, mode.GetWinnerPlayer());

		// Rapid percentage: over once a player holds 70% of the map (29 of 42, rounded up).
		mode = new RapidPercentageMode();
		Share(countries, human, 28, bot);
		Assert.False(mode.IsGameOver());
		Share(countries, bot, 29, human);
		Assert.True(mode.IsGameOver());
		Assert.Same(bot, mode.GetWinnerPlayer());

		// Rapid round: over after the last round; the most territories win, then the most troops.
		mode = new RapidRoundMode();
		GameManager.roundLimit = 5;
		Share(countries, human, 22, bot);
		GameManager.currentRound = 4;
		Assert.False(mode.IsGameOver());
		GameManager.currentRound = 5;
		Assert.True(mode.IsGameOver());
		Assert.Same(human, mode.GetWinnerPlayer());
		Share(countries, human, 21, bot);
		countries[41].units = 5;
		Assert.Same(bot, mode.GetWinnerPlayer());
	}

	[Fact]
	public void ABotThatTakesATerritoryFromTwoTroopsMovesItsSpareTroopIn()
	{
		Country[] countries = LoadClassicMap().countries;
		Player human = new Player("human");
		Player bot = new Player("bot");
		bot.SetupAI(AI.Type.classic, AI.Difficulty.easy);
		GameManager.players = new[] { human, bot };
		GameManager.game = new ClassicGameControl(1, countries);
		Share(countries, bot, 21, human);
		Country start = countries.First(c => c.player == bot && c.links.Any(l => l.player == human));
		Country target = start.links.First(l => l.player == human);
		start.units = 2;

		// With two troops the only move after a win is the one troop that may leave.
		AIHelper.dGetValueCall<int> moveUnits = (AIHelper.dGetValueCall<int>)typeof(ClassicAIAttack)
			.GetMethod("GetMoveUnitsAmount", BindingFlags.NonPublic | BindingFlags.Instance)
			.CreateDelegate(typeof(AIHelper.dGetValueCall<int>), bot.currentAI.attack);
		Assert.Equal(1, bot.currentAI.helper.GetChoice("How many units to move if we win?", new object[] { 1, 1, start, target }, moveUnits, 1));
	}

	[Fact]
	public void AZombieBotClaimingWeighsTheContinentsThatEveryOtherPlayerHolds()
	{
		Country[] countries = LoadClassicMap().countries;
		Player bot = new Player("bot");
		Player human = new Player("human");
		bot.SetupAI(AI.Type.zombieHuman, AI.Difficulty.easy);
		// The bot comes first, so the human's share is read only past the first player.
		GameManager.players = new[] { bot, human };
		Continent continent = countries[0].continent;
		foreach (Country country in countries) country.player = null;
		foreach (Country country in continent.countries) country.player = human;
		Country open = continent.countries[0];
		open.player = null;

		// With the continents focus a claim scores 20 x the bot's share + 5 x the others' best + 1.
		AIParam<Country> claim = (AIParam<Country>)typeof(ZombieHumanAIClaim)
			.GetMethod("GetClaimCountry", BindingFlags.NonPublic | BindingFlags.Instance)
			.Invoke(bot.currentAI.claim, new object[] { open, new object[0] });
		Assert.Equal(5f * (continent.countries.Length - 1) / continent.countries.Length + 1f, claim.sort, 3);
	}
}
