/*
 * Holds named integer counters, seeded with zero for every GameEventType name so each event type
 * reads as 0 from the start.
 */
using System;
using System.Collections.Generic;

public class StatData 
{
    public StatData()
    {
        StatCounts = new Dictionary<string, int>();
        foreach (GameEventType type in Enum.GetValues(typeof(GameEventType)))
        {
            StatCounts[type.ToString()] = 0;
        }
    }

    public Dictionary<string, int> StatCounts { get; private set; }

    /// <summary>
    /// Creates the counter on first use and returns the new total; Add("x", 2) twice returns 2,
    /// then 4.
    /// </summary>
    public int Add(string stat, int count)
    {
        int val;
        if (StatCounts.TryGetValue(stat, out val))
        {
            StatCounts[stat] = val + count;
        }
	    else
        {
	        StatCounts[stat] = count;
        }

        return StatCounts[stat];
    }

    public int Get(GameEventType type, params object[] properties)
    {
        return Get(StatCounter.CreateKey(type, properties));
    }

    public int Get(string stat)
    {
        int val;
        return StatCounts.TryGetValue(stat, out val) ? val : 0;
    }
}
