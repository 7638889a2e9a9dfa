/*
 * Keeps one die's last rolled value, drawn from a single generator shared by every Dice instance.
 * Init must seed that generator before any roll, and each roll overwrites the stored value that
 * value later returns. Compare settles one attacker-versus-defender pair.
 */
using NPack;

public class Dice
{
    /// <summary>
    /// Static, so all dice draw from one sequence, and calling Init again reseeds it for every
    /// instance at once.
    /// </summary>
    private static MersenneTwister _rand;
    private int _value;

    //-------------------------------------------------------------------//
    public Dice()
    {
    }

    //-------------------------------------------------------------------//
    public static void Init(int seed)
    {
        _rand = new MersenneTwister(seed);
    }

    //-------------------------------------------------------------------//
    public int roll
    {
        get { _value = _rand.Next(0, 5); return _value; }
    }

    //-------------------------------------------------------------------//
    public int Roll(int start, int end)
    {
        _value = _rand.Next(0 + start, 5 - end);
        return _value;
    }

    //-------------------------------------------------------------------//
    public int Roll(int[] rolls)
    {
        // Draws a random index into the given table and returns the entry there, not a number from
        // the generator's range.
        _value = rolls[_rand.Next(0, rolls.Length - 1)];
        return _value;
    }

    //-------------------------------------------------------------------//
    public int value
    {
        get { return _value; }
    }

    //-------------------------------------------------------------------//
    public static bool Compare(int resultAttack, int resultDefense)
    {
        if (resultAttack == resultDefense)
            return false;	// DEFENDER wins in case of tie

        if (resultAttack > resultDefense)
            return true;	// ATTACKER wins

        return false;   // DEFENDER wins
    }
}
