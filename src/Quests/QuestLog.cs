/*
 * Keeps milestone results keyed by string id, plus current quest and milestone counters that start
 * at 0. GetMilestoneResult stores an empty result for a missing id, so reading adds entries, which
 * count toward StarsEarned with zero stars. The counter methods have no bounds.
 */
using System.Collections.Generic;

public class QuestLog {
    public QuestLog() {
        CurrentQuestIndex = 0;
        CurrentMilestoneIndex = 0;
        Milestones = new Dictionary<string, MilestoneResult>();
    }

    public MilestoneResult GetMilestoneResult(string id) {
        if (!Milestones.ContainsKey(id)) {
            Milestones[id] = new MilestoneResult();
        }

        return Milestones[id];
    }

    public void IncrementQuestIndex() {
        CurrentQuestIndex++;
    }

    public void IncrementMilestoneIndex() {
        CurrentMilestoneIndex++;
    }

    public void ZeroOutMilestoneIndex() {
        CurrentMilestoneIndex = 0;
    }

    public int StarsEarned {
        get {
            int stars = 0;

            foreach (MilestoneResult milestoneResult in Milestones.Values) {
                stars += milestoneResult.StarsEarned;
            }

            return stars;
        }
    }

    public int CurrentQuestIndex { get; set; }
    public int CurrentMilestoneIndex { get; set; }

    public Dictionary<string, MilestoneResult> Milestones { get; set; }
}
