/*
 * Base for goals measured as a Current count against a Target; subclasses supply Current and the
 * ratio, completion and display text derive from it.
 */
using UnityEngine;
using System;

public abstract class BaseObjective
{
    public string Label { get; protected set; }
    public string Description { get; set; }
    public int Target { get; protected set; }
    public float ProgressRatio
    {
        get { return Current / (float)Target; }
    }
    public bool IsComplete
    {
        get { return Current >= Target; }
    }
    public string ProgressString
    {
        get
        {
            // Capping at Target shows 12 of 10 as 10/10.
            var count = Math.Min(Current, Target);
            var text = count + "/" + Target;
            if(IsComplete)
            {
                text = "[#00FF00]" + text;
            }

            return text;
        }
    }
    public abstract int Current { get; }
}
