using NPack;
using UnityEngine;

public class Die {//virtual dice, instead of using a real physics dice

    int _value;//0-5

    static MersenneTwister _rand;//standardized, injectable random number generator, resulting in same values on different machine with SEED
    /// <summary>
    /// Must be called before any roll. Otherwise _rand is null. The same seed gives the same roll
    /// sequence on every machine.
    /// </summary>
    public static void Init(int seed)
    {
        _rand = new MersenneTwister(seed);
    }

    public int roll
    {
        get
        {
            // The stored face value is 0-based and is also used as the index into
            // Player.statsDice.
            _value = _rand.Next(0, 5);
            return _value;
        }
    }

    public int Roll(int start, int end)
    {
        // start raises the lowest possible face and end lowers the upper bound by that amount.
        _value = _rand.Next(0+start, 5-end);
        return _value;
    }

    public int Roll(int[] rolls)
    {
        // Picks a face from a caller-supplied list, so faces can be weighted by repeating values.
        _value = rolls[_rand.Next(0, rolls.Length - 1)];
        return _value;
    }

    public int value
    {
        get { return _value; }
    }

    public static bool Compare(int resultAttack, int resultDefense)
    {
        // A tie goes to the defender. Only a strictly higher attack result wins.
        if (resultAttack == resultDefense) { return false; }
        if (resultAttack > resultDefense) { return true; }
        return false;
    }
}
