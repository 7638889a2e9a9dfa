/*
 * Resolves dice battles between an attacking and a defending country by drawing each round's
 * result from a fixed probability table, then, for a displayed round, producing die faces that
 * agree with the drawn result. DetermineOutcomeBattle repeats DetermineOutcomeBattleRound until
 * one side has no units left. Each round looks up the table row for its dice counts and compares
 * one random draw against that row's cumulative thresholds. For a displayed round,
 * SimulateDiceRolls rerolls until the sorted faces match the chosen result. Init must seed the
 * shared static generator before any round is resolved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using NPack;

public class AttackProbability
{
    /// <summary>
    /// Shared by every instance and created only by Init, so rounds resolved before Init have no
    /// generator.
    /// </summary>
    private static  MersenneTwister _rand;

    /// <summary>
    /// Each row holds cumulative thresholds for one attacker/defender dice pairing: a draw at or
    /// below Win is an attacker win, at or below Loss a defender win, and anything above is a draw.
    /// ProbabilityLookUp must be a value type, since rows are filled without being constructed.
    /// </summary>
    private ProbabilityLookUp[] pbl;
    private int[] attackDiceDistribution;
    private int[] defenseDiceDistribution;

    public AttackProbability()
    {
        pbl = new ProbabilityLookUp[6];

        pbl[0].Attacker = 1;
        pbl[0].Defender = 1;
        pbl[0].Win = 0.417f;
        pbl[0].Loss = 1.0f;
        pbl[0].Draw = 0.0f;

        pbl[1].Attacker = 2;
        pbl[1].Defender = 1;
        pbl[1].Win = 0.579f;
        pbl[1].Loss = 1.0f;
        pbl[1].Draw = 0.0f;

        pbl[2].Attacker = 3;
        pbl[2].Defender = 1;
        pbl[2].Win = 0.660f;
        pbl[2].Loss = 1.0f;
        pbl[2].Draw = 0.0f;

        // Rows with one defending die set Loss to 1.0, and the random draw stays below 1.0, so
        // those pairings never yield a draw.
        pbl[3].Attacker = 1;
        pbl[3].Defender = 2;
        pbl[3].Win = 0.255f;
        pbl[3].Loss = 1.0f;
        pbl[3].Draw = 0.0f;

        // Example for 2 against 2: a draw of 0.100 is a win, 0.500 is a loss costing the attacker
        // two units, and 0.800 is a draw costing each side one.
        pbl[4].Attacker = 2;
        pbl[4].Defender = 2;
        pbl[4].Win = 0.228f;
        pbl[4].Loss = 0.676f;
        pbl[4].Draw = 1.00f;

        pbl[5].Attacker = 3;
        pbl[5].Defender = 2;
        pbl[5].Win = 0.372f;
        pbl[5].Loss = 0.664f;
        pbl[5].Draw = 1.00f;

        attackDiceDistribution = new int[6];
        defenseDiceDistribution = new int[6];
    }

    public static void Init(int seed)
    {
        _rand = new MersenneTwister(seed);
    }

    /// <summary>
    /// Returns the last matching row, or -1 when none matches. Callers index pbl with the result,
    /// so dice counts must be 1 to 3 attacking and 1 to 2 defending.
    /// </summary>
    private int LookupProbability(int Attackers, int Defenders)
    {
        int outIndex = -1    ;
        for (int n = 0; n < pbl.Length; n++)
        {
            if (Attackers == pbl[n].Attacker && Defenders == pbl[n].Defender)
            {
                outIndex = n;
            }
        }
        
        return outIndex;
    }

    /// <summary>
    /// Needs attackForce and defenseForce of at least 1. The loop stops as soon as either side
    /// reaches zero, so the dice counts passed on stay within the table's range.
    /// </summary>
    public Outcome DetermineOutcomeBattle(bool isPlayerDevice, Player player, Country countryAttack, Country countryDefense, int attackForce, ref int attackersLost, int defenseForce, ref int defendersLost, ref Die[] dice)
    {
        Outcome outcome = new Outcome();
        attackersLost = 0;
        defendersLost = 0;

        int attackDiceCount   = 0;
        int defenseDiceCount  = 0;
        // Each round costs at least one unit, so the sum of both forces bounds the number of
        // rounds needed.
        int battleRounds      = attackForce + defenseForce;

        int oldAttack         = attackForce;
        int oldDefense        = defenseForce;

        int losersA           = 0;
        int losersD           = 0;

        for (int round = 0; round < battleRounds; round++ )
        {
            attackDiceCount = Mathf.Min (3, oldAttack);
            defenseDiceCount = Mathf.Min (2, oldDefense);

            // Passes true for isSimulatingOnly, so no dice are rolled here. losersA and losersD
            // are overwritten each round, and only the accumulated outcome is kept.
            Outcome realBattleResult = DetermineOutcomeBattleRound (isPlayerDevice, player, countryAttack, countryDefense, attackDiceCount, ref losersA, defenseDiceCount, ref losersD, ref dice, true);

            outcome.AddRoundOutcome (realBattleResult);

            attackersLost = outcome.attackersLost;
            defendersLost = outcome.defendersLost;

            // The lost counts read from outcome are subtracted from the starting forces, so they
            // are treated as running totals. Example: 5 attackers against 2 defenders lose 2 in
            // the first round, leaving 3 attackers. Defenders then lose 2 in the second round,
            // reaching 0, which ends in Win.
            oldAttack = attackForce - attackersLost;
            oldDefense = defenseForce - defendersLost;

            if (oldDefense <= 0)
            {
                outcome.result = Outcome.OutcomeResult.Win;
                break;
            }
            else if (oldAttack <= 0)
            {
                outcome.result = Outcome.OutcomeResult.Loss;
                break;
            }

        }

        return outcome;
    }


    public Outcome DetermineOutcomeBattleRound(bool isPlayerDevice, Player player, Country countryAttack, Country countryDefense, int attackDiceCount, ref int attackersLost, int defenseDiceCount, ref int defendersLost, ref Die[] dice, bool isSimulatingOnly = false)
    {
        Outcome outcome = new Outcome();

        int probabilityIndex = LookupProbability(attackDiceCount, defenseDiceCount);
        // Gives a value from 0 upward in steps of 0.0001, compared against the row's cumulative
        // thresholds.
        float randomValue = (float)_rand.Next(0, 10000) / (float)10000 ;


        if (randomValue <= pbl[probabilityIndex].Win)
        {
            attackersLost = 0;
            // The loser gives up as many units as the smaller dice count, so 3 attacking against 1
            // defending removes one defender.
            defendersLost = Mathf.Min(pbl[probabilityIndex].Defender, pbl[probabilityIndex].Attacker);
            outcome.result = Outcome.OutcomeResult.Win;
        }
        else if(randomValue <= pbl[probabilityIndex].Loss)
        {
            attackersLost = Mathf.Min(pbl[probabilityIndex].Defender, pbl[probabilityIndex].Attacker);
            defendersLost = 0;
            outcome.result = Outcome.OutcomeResult.Loss;
        }
        else
        {
            // Reached only in rows whose Loss is below 1.0, and all of those have two defending
            // dice and at least two attacking dice.
            attackersLost = 1;
            defendersLost = 1;
            outcome.result = Outcome.OutcomeResult.Draw;
        }

        outcome.attackersLost = attackersLost;
        outcome.defendersLost = defendersLost;

        // Dice are generated after the result is fixed, so the displayed faces follow the result
        // and never decide it.
        if (!isSimulatingOnly)
        {
             SimulateDiceRolls(isPlayerDevice, player, countryAttack, countryDefense, attackDiceCount, defenseDiceCount, ref dice, outcome);
        }

        return outcome;

    }

    private void SimulateDiceRolls(bool isPlayerDevice, Player player, Country countryAttack, Country countryDefense, int attackForce, int defenseForce, ref Die[] dice, Outcome outcome)
    {
        bool ok = false;

        List<int> sideA = new List<int>();
        List<int> sideD = new List<int>();

        List <KeyValuePair<int,int>>distributionDice  = new List<KeyValuePair<int, int>>();

        int sum = 0;
        // On a win, face index 0 is left out of the candidates, so leastRolledFaces draws from
        // indices 1 to 5.
        if (outcome.result == Outcome.OutcomeResult.Win)
        {
            for (int n = 1; n < 6; n++)
            {
                sum += player.statsDice[n];
                distributionDice.Add(new KeyValuePair<int, int>(n, player.statsDice[n]));
            }

            sum = sum / 5;
        }
        else
        {
            for (int n = 0; n < 6; n++)
            {
                sum += player.statsDice[n];
                distributionDice.Add(new KeyValuePair<int, int>(n, player.statsDice[n]));
            }
            sum = sum / 6;
        }

        // Sorted by ascending count, so leastRolledFaces gets the four face indices the local player has
        // rolled least.
        distributionDice.Sort((firstPair, nextPair) =>
        {
            return firstPair.Value.CompareTo(nextPair.Value);
        }
        );


        // Rerolls all dice until the sorted faces agree with the result already chosen; there is
        // no retry limit.
        while (!ok)
        {
            sideA.Clear();
            sideD.Clear();

            int[] leastRolledFaces = new int[4];

            for (int n = 0; n < 4; n++)
            {
                leastRolledFaces[n] = distributionDice[n].Key;
            }

            // Attacking dice use slots 0 to 2 and defending dice use slots from 3 up, so dice
            // needs at least three plus defenseForce entries. Only the local player on their own
            // device gets the roll that is passed leastRolledFaces.
            for (int n = 0; n < attackForce; n++)
            {
                if (countryAttack.player == player && isPlayerDevice == true)
                {
                    sideA.Add(dice[n].Roll(leastRolledFaces));
                }
                else
                {
                    sideA.Add(dice[n].Roll(0,0));
                }

            }

            for (int n = 0; n < defenseForce; n++)
            {
                if (countryDefense.player == player && isPlayerDevice == true)
                {
                    sideD.Add(dice[n + 3].Roll(leastRolledFaces));
                }
                else
                {
                    sideD.Add(dice[n + 3].Roll(0, 0));
                }

            }

            // Sorting then reversing puts each side's highest die at index 0, so pairs are
            // compared highest with highest.
            sideA.Sort();
            sideD.Sort();

            sideA.Reverse();
            sideD.Reverse();

            if (outcome.result == Outcome.OutcomeResult.Win)
            {
                if (attackForce == 1)
                {
                    if (sideA[0] > sideD[0])
                    {
                        ok = true;
                    }
                }
                else if (attackForce >= 2)
                {

                    if (defenseForce == 1)
                    {
                        if (sideA[0] > sideD[0])
                        {
                            ok = true;
                        }
                    }
                    else if (sideA[0] > sideD[0] && sideA[1] > sideD[1])
                    {
                        ok = true;
                    }
                }
            }
            else if (outcome.result == Outcome.OutcomeResult.Loss)
            {
                if (attackForce == 1)
                {
                    // Ties go to the defender, matching the strict greater-than required for an
                    // attacker win.
                    if (sideA[0] <= sideD[0])
                    {
                        ok = true;
                    }
                }
                else if (attackForce >= 2)
                {
                    if (defenseForce == 1)
                    {
                        if (sideA[0] <= sideD[0])
                        {
                            ok = true;
                        }
                    }
                    else if (sideA[0] <= sideD[0] && sideA[1] <= sideD[1])
                    {
                        ok = true;
                    }
                }
            }
            else
            {
                // A draw needs exactly one of the two compared pairs to favour the attacker. This
                // branch reads the second die on both sides, which the table's draw rows always
                // provide.
                if ((sideA[0] > sideD[0] && sideA[1] <= sideD[1]) || (sideA[1] > sideD[1] && sideA[0] <= sideD[0]))
                {
                    ok = true;
                }
            }

        }

    }

}
