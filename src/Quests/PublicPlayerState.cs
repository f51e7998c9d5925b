using System;
using System.Collections.Generic;

/// <summary>
/// This contains the publically viewable elements of the users state.
/// </summary>
public class PublicPlayerState {
	public PublicPlayerState() {
		this.AchievementLog = new AchievementLog();
		
		// Start Quest History
		CurrentQuestIndex		=	-1;
		// -1 for both indexes means nothing has been started. The legacy score scan below runs
		// only when both are 0.
		CurrentMilestoneIndex	=	-1;
	}
	
	public AchievementLog AchievementLog { get; set; }
	
	/// <summary>
	/// This is the max score, per level for the user. It's not complicated to track the high score, as its kept up to date 
	/// seperately.
	/// </summary>
	public Dictionary<string, ScoreRecordSet> LevelScores { get; set; }
	
   	/// <summary>
    /// This stores the users quest progress and lock states.
    /// </summary>
    public Dictionary<string, CampaignProgressData> CampaignProgress { get; set; }

    /// <summary>
    /// This is the Quest Index of the last quest that the user has started.
    /// </summary>
    public int CurrentQuestIndex { get; set; }

    /// <summary>
    /// This is the Milestone Index of the last milestone that the user has started.
    /// </summary>
    public int CurrentMilestoneIndex { get; set; }	
	
	/// <summary>
	/// For level select we show the start labels if we can get the last milestone the player has started.
	/// This Milestone may just be loaded from the local storage but If the server has any data on the levels 
	/// we'll have to show stars as they are gates
	/// </summary>
    public Milestone GetCurrentMilestone(Campaign campaign) {
        Milestone milestone = null;
		
        // When CampaignProgress exists it is used alone. A campaign missing from it gives null,
        // with no fallback.
        if(CampaignProgress != null) {
            if(CampaignProgress.ContainsKey(campaign.Id)) {
                CampaignProgressData progressData = CampaignProgress[campaign.Id];
                milestone = progressData.CurrentMilestone;
            }
        }
        else if(campaign.Id == "main") {
			
			// Here we have to look through the main levels for scores if the server state is empty.
            if(CurrentQuestIndex == 0 && CurrentMilestoneIndex == 0 && LevelScores != null) {
                // The scan keeps the last milestone that has a score and breaks at the first one
                // without a score. The break exits only the inner loop, so later quests are still
                // scanned. For example, scores for quest 0 milestones 0 and 1 and for quest 1
                // milestone 0 give quest 1 milestone 0.
                foreach(Quest quest in campaign.Quests) {
                    foreach(Milestone questMilestone in quest.Milestones) {
                        if(LevelScores.ContainsKey(questMilestone.Id)) {
                            milestone = questMilestone;
                        }
                        else {
                            break;
                        }
                    }
                }
            }
			// Last ditch fallback
            if(milestone == null) {
                // If the scan found nothing, the stored indexes are used.
                milestone = QuestUtils.GetMilestone(campaign, CurrentQuestIndex, CurrentMilestoneIndex);
            }
        }
		
		return milestone;
	}
    /// <summary>
    /// Gets the progress data for a milestone of this user.
    /// </summary>
    /// <returns>The milestone progress.</returns>
    /// <param name="milestone">Milestone.</param>
    public MilestoneProgressData GetMilestoneProgress(Milestone milestone) {
        MilestoneProgressData milestoneProgressData = null;

        // The milestone must have its quest and campaign set.
        string campaignId = milestone.Quest.Campaign.Id;

        if(CampaignProgress != null && CampaignProgress.ContainsKey(campaignId)) {
            CampaignProgressData campaignProgressData = CampaignProgress[campaignId];
            milestoneProgressData = campaignProgressData.GetMilestoneProgress(milestone.Quest.QuestIndex, milestone.MilestoneIndex);
        }

        return milestoneProgressData;
    }
	
    protected ScoreRecordSet GetLevelScores(Milestone milestone)
	{
		ScoreRecordSet scores = null;
		if(LevelScores != null && LevelScores.ContainsKey(milestone.Id)) {
			scores = LevelScores[milestone.Id];
		}
		return scores;
	}
	
	 /// <summary>
    /// Gets the high score for a milestone of this user.
    /// </summary>
    /// <returns>The milestone high score.</returns>
    /// <param name="milestone">Milestone.</param>
    public int GetMilestoneHighScore(Milestone milestone) {
        int highScore = 0;

        // First try checking the campaign progress
        MilestoneProgressData milestoneProgressData = GetMilestoneProgress(milestone);
        // Campaign progress wins whenever an entry exists, even with a high score of 0.
        // LevelScores is read only when there is no progress entry.
        if(milestoneProgressData != null) {
            highScore = milestoneProgressData.HighScore;
        }
		else {
			// Otherwise try checking the legacy dictionary
			ScoreRecordSet scores = GetLevelScores(milestone);
			if(scores != null) {
				highScore = scores.HighScore;
			}
		}

        return highScore;
    }
	
	public int GetCampaignStarsEarned( Campaign campaign )
	{
		int StarsEarned = 0;
		// Campaign progress wins over StarCounts, and a campaign found in neither gives 0.
		if(CampaignProgress != null && CampaignProgress.ContainsKey(campaign.Id)) {
			CampaignProgressData campaignData = CampaignProgress[campaign.Id];
			StarsEarned = campaignData.StarsEarned;
			
		} else if(StarCounts != null && StarCounts.ContainsKey(campaign.Id)) {
			StarsEarned = StarCounts[campaign.Id];
		}
		return StarsEarned;
	}
	
	public Dictionary<string, int> StarCounts { get; set; }
}
