/*
 * Holds a battle result whose loss totals build up from per-round Outcome entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class Outcome {

    public enum OutcomeResult { Win, Loss, Draw }
    public OutcomeResult result;

    public int attackersLost;
    public int defendersLost;

    public List<Outcome> roundsOutcome;
    
    public Outcome()
    {
        roundsOutcome = new List<Outcome>();
    }

    /// <summary>
    /// Adds the round's losses to this outcome's totals and leaves result unchanged.
    /// </summary>
    public void AddRoundOutcome(Outcome value)
    {
        attackersLost += value.attackersLost;
        defendersLost += value.defendersLost;
        
        roundsOutcome.Add(value);

    }
    
}
