/*
 * Builds a shuffled card deck from a pack's text of country-to-type entries plus two jokers, then
 * serves it like a queue: Draw takes from index 0 and Return puts a card back at a random depth.
 * The array property lets the deck be saved and restored as a copy of the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Cards {

	//Setup of Cards:
    //Pack has cards that are based on one of the A/B/C types
    //add jokers

    List<Card> cards;

    public Cards(DataTypes.Packs pack, Country[] countries)
    {
        cards = new List<Card>();

        // A null pack leaves the deck empty, so Draw returns null.
        if (pack != null)
        {
            string types = pack.cardTypes.Replace("\n", ",");
            string[] typeCountries = types.Split(',');

            foreach (string typeCountry in typeCountries)
            {
                if (typeCountry.Contains("="))
                {
                    string countryName = typeCountry.Split('=')[0].Trim();

                    int typeResult = 0;

                    // Each entry is read as "name=number" and the number is offset by one to skip
                    // joker, so "X=2" gives 3, type C. Entries without '=', including empty ones
                    // left by a trailing separator, are only logged.
                    if (int.TryParse(typeCountry.Split('=')[1].Trim(), out typeResult))
                    {
                        Card.eCard type = (Card.eCard)(typeResult+1);

                        cards.Add(new Card(type, PackManager.GetCountry(countries, countryName)));
                    }
                    else
                    {
                        Debug.LogError("CardType parsing error '" + typeCountry + "'");
                    }
                }
                else
                {
                    Debug.LogError("Pack: Cards: Can't match pack.cardTypes of Pack '" + pack.id + "'; has invalid carTypes @ '" + typeCountry + "'");
                }
            }

            for (int i = 0; i < 2; i++)
            {
                cards.Add(new Card(Card.eCard.joker, null));
            }

            //randomize cards
            cards.Shuffle();
        }
    }

    //wrap the List into an Array when storing value is needed
    public Card[] array {
        get
        {
            return cards.ToArray();
        }
        set
        {
            cards = new List<Card>(value);
        }
    }

    //takes the top card from the deck
    public Card Draw()
    {
        if (cards.Count > 0)
        {
            Card d = cards[0];
            cards.RemoveAt(0);
            return d;
        }

        return null;
    }

    public void Return(Card card)
    {
        int overlap = 3;

        // Once the deck has more than three cards, the top three are skipped. Random.Range
        // excludes its maximum, so with 10 cards idx is 3 to 9, with 2 cards it is 0 or 1, and an
        // empty deck gives 0.
        int cap = cards.Count > overlap ? overlap : 0;

        int idx = Random.Range(cap, cards.Count);//randomizeposition for return

        cards.Insert(idx, card);
    }

    public int length
    {
        get
        {
            return cards.Count;
        }
    }

}

public static class ListExtentions
{
    //Fisher-Yates shuffle in place
    public static void Shuffle<T>(this List<T> list)
    {
        System.Random random = new System.Random();
        int n = list.Count;
        while (n > 1)
        {
            n--;
            int k = random.Next(n + 1);
            T value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
}
