/*
 * Records one player's progress in one quest: an unlock flag, a gate state with the time it was
 * set, and one MilestoneResult per milestone in milestone order. Lookups go by milestone index.
 * The Last... properties scan from the first milestone and stop at the first with a zero count, so
 * they report the end of the unbroken run from the start, not the latest milestone ever played.
 * Validate repairs counts and can only unlock, never lock.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class QuestHistory {
    protected List<MilestoneResult> _milestoneResults;

    public QuestHistory() { }

    public QuestHistory(Quest quest) {
        QuestId = quest.Id;
        QuestIndex = quest.QuestIndex;

        _milestoneResults = new List<MilestoneResult>();
        foreach(Milestone milestone in quest.Milestones) {
            _milestoneResults.Add( new MilestoneResult(milestone) );
        }

        IsUnlocked = false;
        GateState = QuestGateState.LOCKED;
    }
    
    public void Validate() {
        // Check for start count corruption
        bool hasProgress = false;
        foreach(MilestoneResult milestoneResult in _milestoneResults) {
            // A milestone attempted without a recorded start gets its start count from the
            // attempts, for example StartCount 0 with AttemptCount 3 becomes StartCount 3.
            if(milestoneResult.StartCount == 0 && milestoneResult.AttemptCount > 0) {
                milestoneResult.StartCount = milestoneResult.AttemptCount;
            }
            
            if(milestoneResult.IsStarted || milestoneResult.IsAttempted || milestoneResult.IsCompleted) {
                hasProgress = true;
            }
        }
        
        if(!IsUnlocked) {
            // Quest 0 is always unlocked, as is any quest with progress on any milestone.
            if(hasProgress || QuestIndex == 0) {
                Unlock();
            }
        }
    }

    public string QuestId { get; protected set; }
    public int QuestIndex { get; protected set; }

    public bool IsUnlocked { get; protected set; }

    public QuestGateState GateState { get; protected set; }

    /// <summary>
    /// Any state other than LOCKED counts as unlocked, DATA_CONFLICT included.
    /// </summary>
    [JsonIgnore()]
    public bool IsGateUnlocked { get { return (GateState != QuestGateState.LOCKED); } }

    public DateTime GateUnlockTimestamp { get; protected set; }

    public MilestoneResult GetMilestoneResult(int milestoneIndex) {
        MilestoneResult milestoneResult = null;

        // Returns null for an out-of-range index instead of throwing.
        if( milestoneIndex >= 0 && milestoneIndex < _milestoneResults.Count ) {
            milestoneResult = _milestoneResults[milestoneIndex];
        }

        return milestoneResult;
    }

    public MilestoneResult GetMilestoneResult(Milestone milestone) {
        MilestoneResult milestoneResult = null;

        // Matches on the quest id, then looks up by the milestone's index.
        if( milestone != null && milestone.Quest != null && milestone.Quest.Id == QuestId ) {
            milestoneResult = GetMilestoneResult(milestone.MilestoneIndex);
        }

        return milestoneResult;
    }

    /// <summary>
    /// Replaces the entry at the result's MilestoneIndex, which must already be in the list.
    /// </summary>
    public void UpdateMilestoneResult(MilestoneResult result) {
        _milestoneResults[result.MilestoneIndex] = result;
    }

    public void Unlock() {
        IsUnlocked = true;
    }

    public void UnlockGate(QuestGateState state) {
        // Stamps the gate with the current UTC time.
        UnlockGate( state, DateTime.UtcNow );
    }

    public void UnlockGate(QuestGateState state, DateTime timestamp) {
        GateState = state;
        GateUnlockTimestamp = timestamp;
    }

    [JsonIgnore()]
    public bool AreAllMilestonesCompleted {
        get {
            // True when no milestone has a zero completion count, including a quest with no
            // milestones.
            return FirstIncompleteMilestoneResult == null;
        }
    }

    [JsonIgnore()]
    public MilestoneResult LastStartedMilestoneResult {
        get {
            MilestoneResult result = null;
            // With start counts 2, 1, 0, 4 this returns the second result; it returns null when
            // the first count is zero.
            foreach(MilestoneResult milestoneResult in _milestoneResults) {
                if(milestoneResult.StartCount == 0) {
                    break;
                }

                result = milestoneResult;
            }
            return result;
        }
    }

    [JsonIgnore()]
    public MilestoneResult LastAttemptedMilestoneResult {
        get {
            MilestoneResult result = null;
            foreach(MilestoneResult milestoneResult in _milestoneResults) {
                if(milestoneResult.AttemptCount == 0) {
                    break;
                }

                result = milestoneResult;
            }
            return result;
        }
    }

    [JsonIgnore()]
    public MilestoneResult LastCompleteMilestoneResult {
        get {
            MilestoneResult result = null;
            foreach(MilestoneResult milestoneResult in _milestoneResults) {
                if(milestoneResult.CompletionCount == 0) {
                    break;
                }

                result = milestoneResult;
            }
            return result;
        }
    }

    [JsonIgnore()]
    public MilestoneResult FirstIncompleteMilestoneResult {
        get {
            foreach(MilestoneResult milestoneResult in _milestoneResults) {
                if(milestoneResult.CompletionCount == 0) {
                    return milestoneResult;
                }
            }

            return null;
        }
    }

    [JsonIgnore()]
    public int StarsEarned {
        get {
            int stars = 0;
            foreach(MilestoneResult milestoneResult in _milestoneResults) {
                stars += milestoneResult.StarsEarned;
            }

            return stars;
        }
    }
}
