/*
 * Records dice battles for inspection. Each DiceDebugPackage holds the attacker and defender names
 * and bot flags, and DebugDiceStats appends one DiceDebugData per round to the most recent
 * package. A package is created on demand only when the list is empty, so later calls keep filling
 * the last package unless DebugAddPackage is called again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class DiceDebug
{
    public List<DiceDebugPackage> diceDebugPackages = new List<DiceDebugPackage>();

    public DiceDebug()
    {
        diceDebugPackages = new List<DiceDebugPackage>();
    }

    /// <summary>
    /// Reads player through both countries, so each must have a non-null player.
    /// </summary>
    public  void DebugAddPackage(Country countryBase, Country countryTarget)
    {
       
        DiceDebugPackage diceDebugPackage = new DiceDebugPackage();
        diceDebugPackage.nameAttacker = countryBase.player.name;
        diceDebugPackage.nameDefend = countryTarget.player.name;


        diceDebugPackage.isBotAttacker = countryBase.player.isAi;
        diceDebugPackage.isBotDenfendant = countryTarget.player.isAi;

        diceDebugPackage.diceDebugData = new List<DiceDebugData>();

        diceDebugPackages.Add(diceDebugPackage);
    }

    public  void DebugDiceStats(int round, Country countryBase, Country countryTarget, int countDiceAttack, int countDiceDefend, bool didWin ,int lossAttack,  int lossDefense, Die[] dices)
    {
        if (diceDebugPackages.Count == 0)
        {
            DebugAddPackage(countryBase, countryTarget);
        }

        // Attack rolls come from dices[0] to dices[countDiceAttack-1] and defend rolls from index
        // 3 onward, so dices must hold at least 3 + countDiceDefend entries.
        List<DiceDebugData> diceDebugDataList = diceDebugPackages.Last().diceDebugData;

        int[] rollsAttack = new int[countDiceAttack];
        for (int i = 0; i < countDiceAttack; i++)
        {
            rollsAttack[i] = dices[i].value;
        }

        int[] rollsDefend = new int[countDiceDefend];
        for (int i = 0; i < countDiceDefend; i++)
        {
            rollsDefend[i]  = dices[i+1 + 1 +1].value;
        }

        // Unit counts are read from the countries at call time, so the snapshot shows whatever the
        // caller has already applied for this round.
        diceDebugDataList.Add(new DiceDebugData(round, countryBase.units, countryTarget.units, rollsAttack, rollsDefend ,didWin, lossAttack, lossDefense));



    }
}


public class DiceDebugData
{
    public int round;
    public int unitsAttack, unitsDefend;
    public int[] rollsAttack;
    public int[] rollsDefend;
    public int lossAttack, lossDefense;
    public bool didWin;


    public DiceDebugData(int round, int unitsAttack, int unitsDefend,  int[] rollsAttack,  int[] rollsDefend , bool didWin, int lossAttack, int lossDefense)
    {
        this.round = round;
        this.unitsAttack = unitsAttack;
        this.unitsDefend = unitsDefend;
        this.rollsAttack = rollsAttack;
        this.rollsDefend = rollsDefend;
        this.didWin = didWin;
        this.lossAttack = lossAttack;
        this.lossDefense = lossDefense;
    }
}

public class DiceDebugPackage
{
    public string nameAttacker = string.Empty;
    public string nameDefend = string.Empty;
    public bool isBotAttacker;
    public bool isBotDenfendant;

    public List<DiceDebugData> diceDebugData = new List<DiceDebugData>();
}
