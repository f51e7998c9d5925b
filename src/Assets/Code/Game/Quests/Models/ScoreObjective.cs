/*
 * Progress is the score tracker's live score against a fixed target score, read each time Current
 * is asked.
 */
using UnityEngine;

public class ScoreObjective : BaseObjective
{
    ScoreTracker _scoreTracker;
    public ScoreObjective(int scoreTarget, ScoreTracker scoreTracker)
    {
        _scoreTracker = scoreTracker;
        Target = scoreTarget;
        Label = "Target Score";
        Description = "Earn " + Target + " Points";
    }

    public override int Current
    {
        get { return _scoreTracker.Score; }
    }
}
