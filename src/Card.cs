using UnityEngine;

//Represents one Card.
public class Card
{
    public Country country; //null if joker

    /// <summary>
    /// The enum values matter: Cards maps a pack type number n to (eCard)(n+1), so pack types 0, 1
    /// and 2 become A, B and C, and 0 stays reserved for joker.
    /// </summary>
    public eCard type = eCard.A; //joker, A, B, C
    public enum eCard : int { joker = 0, A = 1, B = 2, C = 3, }

    public Card(eCard type, Country country)
    {
        this.type = type;
        this.country = country;
    }
}
