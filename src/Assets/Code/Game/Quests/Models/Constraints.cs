/*
 * Tracks a level's move and time limits and the adjustments made to them, and derives the counter
 * and label shown to the player; a limit of zero or less means no constraint of that kind.
 */
using UnityEngine;

public class Constraints
{
    public Constraints(ConstraintConfig constraintConfig)
    {
        MoveLimit = constraintConfig.Moves;
        TimeLimit = constraintConfig.Seconds;
        TimeRemaining = constraintConfig.Seconds;
    }

    public int MovesUsed { get; set; }
    public int MovesUsedByBonus { get; set; }
    public int MovesPurchased { get; set; }
    public int MovesEarned { get; set; }
    public int MovesRemaining
    {
        // Purchased and earned moves extend the limit while bonus use consumes it, e.g. 20 - 5 - 2
        // + 3 + 0 = 16.
        get { return MoveLimit - MovesUsed - MovesUsedByBonus + MovesPurchased + MovesEarned; }
    }
    public int MoveLimit { get; private set; }
    public bool HasMoveConstraint { get { return MoveLimit > 0; } }

    public int TimeRemaining { get; set; }
    public int TimeUsedByBonus { get; set; }
    public int TimePurchased { get; set; }
    public int TimeEarned { get; set; }
    public int ElapsedTime { get; set; }
    public int TimeLimit { get; private set; }
    public bool HasTimeConstraint { get { return TimeLimit > 0; } }

    public string CounterLabel
    {
        get
        {
            return HasTimeConstraint ? "Time" : "Moves";
        }
    }
    public int CounterValue
    {
        get
        {
            // Time takes priority when both limits exist; with neither, the counter shows moves
            // used.
            return HasTimeConstraint ? TimeRemaining : ( HasMoveConstraint ? MovesRemaining : MovesUsed );
        }
    }
    public string Label
    {
        get
        {
            string separator = string.Empty;
            // With both limits this yields " within 20 moves and 60 seconds"; with neither, just "
            // within ".
            string suffix = " within ";
            if(HasMoveConstraint)
            {
                suffix += separator + MoveLimit + " moves";
                separator = " and ";
            }

            if(HasTimeConstraint)
            {
                suffix += separator + TimeLimit + " seconds";
            }

            return suffix;
        }
    }
}
