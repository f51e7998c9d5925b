using JsonFx.Json;
using System.Collections.Generic;

/// <summary>
/// CampaignProgressData
/// </summary>
public class CampaignProgressData {
    protected string _campaignId;
    /// <summary>
    /// -1 marks that no current milestone has been set.
    /// </summary>
    protected int _currentQuestIndex = -1;
    protected int _currentMilestoneIndex = -1;
	
    /// <summary>
    /// This stores the user's progress within a campaign.
    /// </summary>
    public CampaignProgressData() { }

    /// <summary>
    /// The campaign must resolve from history.GetCampaign(). Quest progress is built in campaign
    /// order, so the array position equals QuestIndex.
    /// </summary>
    public CampaignProgressData(CampaignHistory history) {
        Campaign campaign = history.GetCampaign();

        CurrentMilestone = QuestUtils.GetLastActiveMilestone(campaign);

        StarsEarned = history.StarsEarned;

        List<QuestProgressData> questData = new List<QuestProgressData>();

        foreach(Quest quest in campaign.Quests) {
            // QuestProgressData reads the history without a null check, so every quest needs an
            // entry here. GetQuestHistory syncs first, so histories for added quests are created
            // before this.
            questData.Add( new QuestProgressData( quest, history.GetQuestHistory(quest) ) );
        }

		QuestProgress = questData.ToArray();
    }

    [JsonIgnore]
    public Milestone CurrentMilestone {
        get {
            return QuestUtils.GetMilestone(_campaignId, _currentQuestIndex, _currentMilestoneIndex);
        }
        set {
            // Only the campaign id and two indexes are kept, and the getter looks the milestone up
            // again on each read. The value must not be null and must have a quest and a campaign.
            _campaignId = value.Quest.Campaign.Id;
            _currentQuestIndex = value.Quest.QuestIndex;
            _currentMilestoneIndex = value.MilestoneIndex;
        }
    }

    /// <summary>
    /// This stores the total number of stars earned in this campaign.
    /// </summary>
    public int StarsEarned { get; set; }

    /// <summary>
    /// This stores the progress for each quest in the campaign.
    /// </summary>
    public QuestProgressData[] QuestProgress { get; set; }
	
    /// <summary>
    /// Gets the progress of a quest.
    /// </summary>
    /// <returns>A QuestProgressData object.</returns>
    /// <param name="index">The quest index.</param>
    public QuestProgressData GetQuestProgress(int index) {
        // An out-of-range index returns null, and GetMilestoneProgress passes that null on.
        if(index < 0 || index >= QuestProgress.Length) {
            return null;
        }
        return QuestProgress[index];
    }

    /// <summary>
    /// Gets the progress of a mission within a quest.
    /// </summary>
    /// <returns>A MilestoneProgressData object.</returns>
    /// <param name="questIndex">The questIndex to use.</param>
    /// <param name="milestoneIndex">The milestone within the quest to use.</param>
    public MilestoneProgressData GetMilestoneProgress(int questIndex, int milestoneIndex) {
        QuestProgressData questProgress = GetQuestProgress(questIndex);
        if(questProgress != null) {
            return questProgress.GetMilestoneProgress(milestoneIndex);
        }

        return null;
    }
}

/// <summary>
/// This stores information about the progress of a quest.
/// </summary>
public class QuestProgressData {

    public QuestProgressData() { }

    public QuestProgressData(Quest quest, QuestHistory history) {
        IsUnlocked           = history.IsUnlocked;
        StarsEarned          = history.StarsEarned;

        List<MilestoneProgressData> milestoneData = new List<MilestoneProgressData>();

        foreach(Milestone milestone in quest.Milestones) {
            // Entries follow the quest's milestone order. The result must be non-null, which holds
            // only when the milestone's quest Id matches the history.
            milestoneData.Add( new MilestoneProgressData( history.GetMilestoneResult(milestone) ) );
        }

        MilestoneProgress = milestoneData.ToArray();
    }

    /// <summary>
    /// Gets a value indicating whether the quest is unlocked.
    /// </summary>
    /// <value><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</value>
    public bool IsUnlocked { get; protected set; }

    /// <summary>
    /// Gets the total number of stars earned in this quest.
    /// </summary>
    /// <value>The stars earned.</value>
    public int StarsEarned { get; protected set; }

    /// <summary>
    /// Gets the milestone progress.
    /// </summary>
    /// <value>An array of MilestoneProgressData.</value>
    public MilestoneProgressData[] MilestoneProgress { get; protected set; }

    /// <summary>
    /// Gets the milestone progress.
    /// </summary>
    /// <returns>A MilestoneProgressData object.</returns>
    /// <param name="index">The milestone index.</param>
    public MilestoneProgressData GetMilestoneProgress(int index) {
        if(index < 0 || index >= MilestoneProgress.Length) {
            return null;
        }

        return MilestoneProgress[index];
    }
}

/// <summary>
/// This stores information about the progress of a milestone.
/// </summary>
public class MilestoneProgressData {
    public MilestoneProgressData() {}

    public MilestoneProgressData(MilestoneResult result) {
        // The derived flags are copied as plain values, so this object carries them even though
        // MilestoneResult does not serialize them.
        IsCompleted = result.IsCompleted;
        IsAttempted = result.IsAttempted;
        IsStarted   = result.IsStarted;
        HighScore   = result.HighScore;
        StarsEarned = result.StarsEarned;
    }

    /// <summary>
    /// Gets a value indicating whether the milestone has been completed.
    /// </summary>
    /// <value><c>true</c> if this instance is completed; otherwise, <c>false</c>.</value>
    public bool IsCompleted { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether the milestone has been attempted.
    /// </summary>
    /// <value><c>true</c> if this instance is attempted; otherwise, <c>false</c>.</value>
    public bool IsAttempted { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether the milestone has been started.
    /// </summary>
    /// <value><c>true</c> if this instance is started; otherwise, <c>false</c>.</value>
    public bool IsStarted { get; protected set; }

    /// <summary>
    /// Gets the high score for this milestone.
    /// </summary>
    /// <value>The high score.</value>
    public int HighScore { get; protected set; }

    /// <summary>
    /// Gets the total number of stars earned in this milestone.
    /// </summary>
    /// <value>The stars earned.</value>
    public int StarsEarned { get; protected set; }
}
