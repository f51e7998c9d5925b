using System;
using JsonFx.Json;

public class MilestoneResult {

    /// <summary>
    /// This leaves Id null and MilestoneIndex 0. QuestLog creates results this way and keys them by
    /// id instead.
    /// </summary>
    public MilestoneResult() { }

    public MilestoneResult(Milestone milestone) {
        Id = milestone.Id;
        MilestoneIndex = milestone.MilestoneIndex;
    }

    /// <summary>
    /// Progress counters and timestamps are copied from the old result, while Id and index come
    /// from the milestone, so the new result carries the milestone's current identity.
    /// </summary>
    public MilestoneResult(Milestone milestone, MilestoneResult milestoneResult) {
        Id = milestone.Id;
        MilestoneIndex = milestone.MilestoneIndex;

        AttemptCount = milestoneResult.AttemptCount;
        CompletionCount = milestoneResult.CompletionCount;
        FirstAttemptTimestamp = milestoneResult.FirstAttemptTimestamp;
        FirstCompletionTimestamp = milestoneResult.FirstCompletionTimestamp;
        HighScore = milestoneResult.HighScore;
        LastAttemptTimestamp = milestoneResult.LastAttemptTimestamp;
        LastCompletionTimestamp = milestoneResult.LastCompletionTimestamp;
        PurchasesMade = milestoneResult.PurchasesMade;
        StarsEarned = milestoneResult.StarsEarned;
        StartCount = milestoneResult.StartCount;
    }

    public string Id { get; protected set; }
    public int MilestoneIndex { get; protected set; }
    
    public int HighScore { get; set; }
    public int StarsEarned { get; set; }

    // Number of times the level was started - different from attempted since no IAP
    public int StartCount { get; set; }
    // Number of times playing the milestone - this is used for attempts.
    public int AttemptCount { get; set; }
    // Number of times completing the milestone- if less than one - has not been completed
    public int CompletionCount { get; set; }

    /// <summary>
    /// A timestamp that was never set holds DateTime's default value.
    /// </summary>
    public DateTime FirstAttemptTimestamp { get; set; }
    public DateTime LastAttemptTimestamp { get; set; }
    public DateTime FirstCompletionTimestamp { get; set; }
    public DateTime LastCompletionTimestamp { get; set; }
    public bool PurchasesMade { get; set; }
    
    /// <summary>
    /// These flags are derived from the counts and are not serialized; any count above 0 sets them.
    /// </summary>
    [JsonIgnore()]
    public bool IsStarted { get { return StartCount > 0; } }
    
    [JsonIgnore()]
    public bool IsAttempted { get { return AttemptCount > 0; } }

    [JsonIgnore()]
    public bool IsCompleted { get { return CompletionCount > 0; } }
}
