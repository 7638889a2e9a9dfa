/*
 * Handles card trading during deploy: it scores a hand into a troop bonus plus a country bonus,
 * moves traded cards from the player back to the shared pool and raises the next trade value.
 * GetBonusCounts finds the best set, checking three different types first, then three of one type,
 * then sets that use jokers. Each step reads the current player and mode from GameManager.game.
 * Bonus troops build up across trades until RPCIfGotBonusTroops sends the total and resets it, and
 * a forced-trade flag can push a human player back into deploy.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GameControlCards
{
	int _cardBonus;
	/// <summary>
	/// Running total of troops from this turn's trades, country bonus included, waiting to be sent
	/// by RPCIfGotBonusTroops.
	/// </summary>
	int _bonusTroopsFromTradedCards;
	bool _isForcedTradeCards;
	Cards _cardsPool;

	public GameControlCards(Country[] countries)
	{
		_cardsPool = new Cards(PackManager.pack, countries);
		// Trade value begins at the first entry of the pack's escalation table.
		_cardBonus = PackManager.pack.cardBonus[0];
	}

	public int cardBonus
	{
		get
		{
			return _cardBonus;
		}
		set
		{
			_cardBonus = value;
		}
	}

	public bool isForcedTradeCards
	{
		get
		{
			return _isForcedTradeCards;
		}
	}

	public Cards cardsPool
	{
		get
		{
			return _cardsPool;
		}
	}

	public void ResetTradedCardsBonusTroopCounter()
	{
		_bonusTroopsFromTradedCards = 0;
	}

	public void RPCIfGotBonusTroops()
	{
		if (_bonusTroopsFromTradedCards > 0)
		{
			NetworkRisk.PlayerTradedCards(GameManager.game.player, _bonusTroopsFromTradedCards);
			_bonusTroopsFromTradedCards = 0;
		}
	}

	public bool TradeCards(params Card[] cards)
	{
		Player player = GameManager.game.player;
		// A trade needs exactly three cards and is only allowed in deploy.
		if (GameManager.game.mode != GameControl.eMode.deploy || cards.Length != 3)
		{
			return false;
		}

		int countryCardBonus;
		int matchingCardsTroopBonus;
		GetCardsBonus(out countryCardBonus, out matchingCardsTroopBonus, player, cards);
		// The troop bonus is worked out before _cardBonus is raised below, so this trade uses the
		// value in force before it.
		if (matchingCardsTroopBonus <= 0)
		{
			return false;
		}

		player.Units += matchingCardsTroopBonus;

		// The country bonus goes to only one country: the first traded card whose country the
		// player owns gets 2 extra units.
		if (countryCardBonus == 2)
		{
			for (int i = 0; i<cards.Length; i++)
			{
				if (cards[i].country != null && player.countriesOwn.Contains(cards[i].country))
				{
					cards[i].country.units += 2;
					break;
				}
			}
		}

		for (int i = 0; i < cards.Length; i++)
		{
			// Each traded card is removed once from the hand and returned to the pool; cards not
			// in the hand are ignored.
			for (int j = 0; j < player.cards.Count; j++)
			{
				if (player.cards[j] != cards[i])
				{
					continue;
				}
				_cardsPool.Return(player.cards[j]);
				player.cards.Remove(player.cards[j]);
				break;
			}
		}
		if (!GameManager.isFixedCardValues)
		{
			// Moves one step along the pack's table and stays on its last entry. With a table of
			// 4, 6, 8: from 6 it goes to 8, from 8 it stays at 8. A value not in the table gives
			// -1, so it restarts at the first entry.
			int indexOfLastPlayerTrade = System.Array.IndexOf(PackManager.pack.cardBonus, _cardBonus);
			_cardBonus = PackManager.pack.cardBonus[Mathf.Min(PackManager.pack.cardBonus.Length - 1, indexOfLastPlayerTrade + 1)];
		}

		NewsStatistics.tradedCardsThisTurn = true;
		UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.cards_turnIn, GameManager.game.player, 0, string.Empty, true);

		_bonusTroopsFromTradedCards += matchingCardsTroopBonus + countryCardBonus;
		return true;
	}

	public void StartForceTradeCards()
	{
		// AI players are never forced to trade.
		if (!GameManager.game.player.isAi)
		{
			_isForcedTradeCards = true;
		}
	}

	public void EndForceTradeCards()
	{
		if (_isForcedTradeCards)
		{
			_isForcedTradeCards = false;
		}
	}

	public void CheckForceTradeCards()
	{
		// Acts only while a forced trade is pending and the game has left deploy: it switches back
		// to deploy, refreshes the network and UI state, and opens the card tray for a human
		// player.
		if (_isForcedTradeCards && GameManager.game.mode != GameControl.eMode.deploy)
		{
			GameManager.game.mode = GameControl.eMode.deploy;
			NetworkRisk.RefreshState();
			UIManager.game.OnUpdateState();
			if (!GameManager.game.player.isAi && !GameManager.game.player.IsAutomated)
			{
				UIManager.game.OpenTray(BaseTray.eTray.gameCards);
			}
			UIManagerCast.game.news.SetNewsMessage(Data.newsCategories.cards_forceTurnIn, GameManager.game.player, 0, string.Empty, true);
		}
	}

	/// <summary>
	/// Returns an empty array if the hand holds no valid set or the game is not in deploy.
	/// </summary>
	public Card[] GetBestCardMatch(Player player)
	{
		Card[] array;
		int num;
		GetBonusCounts(player.cards.ToArray(), out array, out num);
		return array;
	}

	public int GetMinCardsBonus(Player player)
	{
		int num;
		int result;
		GetCardsBonus(out num, out result, player, player.cards.ToArray());
		return result;
	}

	public void GetCardsBonus(out int bonusCountry, out int bonusTroops, Player player, params Card[] cardsPool)
	{
		bonusCountry = 0;
		for (int i = 0; i < cardsPool.Length; i++)
		{
			// The 2-unit country bonus applies if any card in the set names a country the player
			// owns.
			if (System.Array.IndexOf<Country>(player.countriesOwn, cardsPool[i].country) != -1)
			{
				bonusCountry = 2;
				break;
			}
		}
		Card[] array;
		GetBonusCounts(cardsPool, out array, out bonusTroops);
	}

	bool GetBonusCounts(Card[] cardsPool, out Card[] cardsMatch, out int bonusTroops)
	{
		// Scoring happens only during deploy with at least three cards; in every other case the
		// bonus is 0 and the match is empty.
		if (GameManager.game.mode == GameControl.eMode.deploy && cardsPool.Length >= 3)
		{
			// Get Counts
			int[] array = new int[3];
			int num2 = 0;
			foreach (Card card in cardsPool)
			{
				if (card.type == Card.eCard.A)
				{
					array[0]++;
				}
				else if (card.type == Card.eCard.B)
				{
					array[1]++;
				}
				else if (card.type == Card.eCard.C)
				{
					array[2]++;
				}
				else if (card.type == Card.eCard.joker)
				{
					num2++;
				}
			}
			// num3 counts the different non-joker types present (0 to 3), num4 the largest
			// single-type count, and num2 the jokers.
			int num3 = Mathf.Min(1, array[0]) + Mathf.Min(1, array[1]) + Mathf.Min(1, array[2]);
			int num4 = Mathf.Max(Mathf.Max(array[2], array[1]), array[0]);
			if (num3 == 3)
			{
				// With fixed values the sets are worth 10 for one of each, 8 for a C set, 6 for a
				// B set and 4 for an A set; otherwise every set is worth the current _cardBonus.
				bonusTroops = (GameManager.isFixedCardValues ? 10 : _cardBonus);
				cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
				{
					Card.eCard.A,
					Card.eCard.B,
					Card.eCard.C
				});
				return true;
			}
			if (array[0] >= 3 || array[1] >= 3 || array[2] >= 3)
			{
				// Larger types are checked first, so a hand holding both three C and three A
				// trades the C set.
				if (array[2] >= 3)
				{
					bonusTroops = (GameManager.isFixedCardValues ? 8 : _cardBonus);
					cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
					{
					Card.eCard.C,
					Card.eCard.C,
					Card.eCard.C
					});
					return true;
				}
				if (array[1] >= 3)
				{
					bonusTroops = (GameManager.isFixedCardValues ? 6 : _cardBonus);
					cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
					{
					Card.eCard.B,
					Card.eCard.B,
					Card.eCard.B
					});
					return true;
				}
				if (array[0] >= 3)
				{
					bonusTroops = (GameManager.isFixedCardValues ? 4 : _cardBonus);
					cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
					{
					Card.eCard.A,
					Card.eCard.A,
					Card.eCard.A
					});
					return true;
				}
			}
			else if (num4 + num2 >= 3 || num3 + num2 >= 3)
			{
				UnityEngine.Debug.Log(string.Concat("|| TradeCards: Found unique card(s) + Joker as a set ", num4, " , ", num2));
				// A pair plus a joker counts as three of that type, again checking C first.
				// Example: C, C, A, joker has no set without jokers, num4 is 2 and a joker is
				// present, so it returns C, C, joker.
				if (array[0] >= 2 || array[1] >= 2 || array[2] >= 2)
				{
					UnityEngine.Debug.Log("|| /X,X,{JOKER} ATTEMPT");
					if (array[2] >= 2)
					{
						bonusTroops = (GameManager.isFixedCardValues ? 8 : _cardBonus);
						cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
						{
						Card.eCard.C,
						Card.eCard.C,
						Card.eCard.joker
						});
						return true;
					}
					if (array[1] >= 2)
					{
						bonusTroops = (GameManager.isFixedCardValues ? 6 : _cardBonus);
						cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
						{
						Card.eCard.B,
						Card.eCard.B,
						Card.eCard.joker
						});
						return true;
					}
					if (array[0] >= 2)
					{
						bonusTroops = (GameManager.isFixedCardValues ? 4 : _cardBonus);
						cardsMatch = GetCardsFromArrayByType(cardsPool, new Card.eCard[]
						{
						Card.eCard.A,
						Card.eCard.A,
						Card.eCard.joker
						});
						return true;
					}
				}
				else if (num3 == 2)
				{
					// Two different types plus a joker count as one of each.
					UnityEngine.Debug.Log("|| A,B,{JOKER} ATTEMPT");
					List<Card.eCard> list = new List<Card.eCard>();
					if (array[0] >= 1)
					{
						list.Add(Card.eCard.A);
					}
					if (array[1] >= 1)
					{
						list.Add(Card.eCard.B);
					}
					if (array[2] >= 1)
					{
						list.Add(Card.eCard.C);
					}
					if (num2 >= 1)
					{
						list.Add(Card.eCard.joker);
					}
					if (list.Count == 3)
					{
						cardsMatch = GetCardsFromArrayByType(cardsPool, list.ToArray());
						bonusTroops = (GameManager.isFixedCardValues ? 10 : _cardBonus);
						return true;
					}
				}
				else
				{
					// Reached with at most one non-joker type and no pair: one card of the highest
					// type present, with jokers filling the other places.
					UnityEngine.Debug.Log("|| X,{JOKER},{JOKER} ATTEMPT");
					List<Card.eCard> list2 = new List<Card.eCard>();
					int value = 0;
					if (array[2] > 0)
					{
						list2.Add(Card.eCard.C);
						value = (GameManager.isFixedCardValues ? 10 : _cardBonus);
					}
					else if (array[1] > 0)
					{
						list2.Add(Card.eCard.B);
						value = (GameManager.isFixedCardValues ? 10 : _cardBonus);
					}
					else if (array[0] > 0)
					{
						list2.Add(Card.eCard.A);
						value = (GameManager.isFixedCardValues ? 10 : _cardBonus);
					}
					int num5 = 3 - list2.Count;
					if (num2 <= num5)
					{
						for (int k = 0; k < num5; k++)
						{
							list2.Add(Card.eCard.joker);
						}
					}
					if (list2.Count == 3)
					{
						cardsMatch = this.GetCardsFromArrayByType(cardsPool, list2.ToArray());
						bonusTroops = value;
						return true;
					}
				}
			}
		}
		bonusTroops = 0;
		cardsMatch = new Card[0];
		return false;
	}

	/// <summary>
	/// Takes the first unused card of each requested type in order; if a type is missing it is
	/// skipped, so the result can be shorter than requested.
	/// </summary>
	Card[] GetCardsFromArrayByType(Card[] cardsPool, params Card.eCard[] cardTypes)
	{
		List<Card> list = new List<Card>();
		foreach (Card.eCard card in cardTypes)
		{
			for (int j = 0; j < cardsPool.Length; j++)
			{
				if (!list.Contains(cardsPool[j]) && cardsPool[j].type == card)
				{
					list.Add(cardsPool[j]);
					break;
				}
			}
		}
		return list.ToArray();
	}
}
