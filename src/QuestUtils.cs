/*
 * Static helpers over campaign, quest and milestone data and the player's progress on them. The
 * current campaign id is cached and persisted in PlayerPrefs, defaulting to "main". Most queries
 * come as overloads taking a Campaign, a campaign id or nothing, and these resolve to the Campaign
 * or Quest overload; the parameterless ones use CurrentCampaign. Progress comes from the account's
 * CampaignLog, and quest gates are checked and unlocked here, where unlocking also clears the
 * campaign's diplomas and refills lives.
 */
using UnityEngine;
using ClientSDK.Renrevel;
using JsonFx.Json;

public class QuestUtils
{
	/// <summary>
	/// Null until first read or set; the getter then fills it from PlayerPrefs.
	/// </summary>
	protected static string _currentCampaignId;
	private static readonly string LAST_CAMPAIGN_KEY = "daLastCampaignKey";

	public static Campaign CurrentCampaign
	{
		// The campaign is looked up through Campaign.Find on every read; only the id is cached.
		get { return CurrentCampaignId != null ? Campaign.Find(CurrentCampaignId) : null; }
		set { CurrentCampaignId = value.Id; }
	}

	public static string CurrentCampaignId
	{
		get
		{
			if (_currentCampaignId == null)
			{
				// On first read this gives the last saved id, or "main" when none has been saved.
				_currentCampaignId = PlayerPrefs.HasKey(LAST_CAMPAIGN_KEY) ? PlayerPrefs.GetString(LAST_CAMPAIGN_KEY) : "main";
			}
			return _currentCampaignId;
		}
		
		set
		{
			_currentCampaignId = value;
			// Each assignment is written to PlayerPrefs, which the getter reads back on a later
			// first access.
			PlayerPrefs.SetString(LAST_CAMPAIGN_KEY, _currentCampaignId);
		}
	}

	public static Quest GetLastUnlockedQuest(Campaign campaign)
	{
		CampaignHistory campaignHistory = GetCampaignHistory(campaign);
		// The campaign history names the last unlocked quest by index, which is resolved back to a
		// Quest of the same campaign.
		QuestHistory qh = campaignHistory.LastUnlockedQuestHistory;
		return campaign.GetQuest(qh.QuestIndex);
	}

	public static Quest GetLastUnlockedQuest(string campaignId)
	{
		Campaign c = Campaign.Find(campaignId);
		return GetLastUnlockedQuest(c);
	}

	public static Quest GetLastUnlockedQuest()
	{
		return GetLastUnlockedQuest(QuestUtils.CurrentCampaign);
	}

	public static Quest GetLastQuest()
	{
		return QuestUtils.CurrentCampaign.LastQuest;
	}
	
	public static Milestone GetLastActiveMilestone(Campaign campaign)
	{
		Quest q = GetLastUnlockedQuest(campaign);
		// Null when no unlocked quest is found; otherwise the Quest overload decides.
		return (q == null)? null : GetLastActiveMilestone(q);
	}

	public static Milestone GetLastActiveMilestone(string campaignId)
	{
		Quest q = GetLastUnlockedQuest(campaignId);
		return (q == null)? null : GetLastActiveMilestone(q);
	}

	public static Milestone GetLastActiveMilestone(Quest quest)
	{
		QuestHistory qh = GetQuestHistory(quest);
		// Having no history and having no incomplete result both mean nothing is pending.
		MilestoneResult lastIncomplete = (qh == null) ? null : qh.FirstIncompleteMilestoneResult;
		
		// Example: with results for milestones 0 to 4, where 0 to 2 are complete and 3 is not,
		// milestone 3 is returned; when all five are complete, the quest's last milestone is
		// returned.
		if(lastIncomplete == null)
			return quest.LastMilestone;
		
		return quest.GetMilestone(lastIncomplete.MilestoneIndex);
	}

	public static Milestone GetLastActiveMilestone()
	{
		return GetLastActiveMilestone(QuestUtils.CurrentCampaign);
	}
	
	public static Milestone GetLastCompletedMilestone(Campaign campaign)
	{
		Quest q = GetLastUnlockedQuest(campaign);
		return (q == null)? null : GetLastCompletedMilestone(q);
	}

	public static Milestone GetLastCompletedMilestone(string campaignId)
	{
		Quest q = GetLastUnlockedQuest(campaignId);
		return (q == null)? null : GetLastCompletedMilestone(q);
	}

	public static Milestone GetLastCompletedMilestone(Quest quest)
	{
		QuestHistory qh = GetQuestHistory(quest);
		MilestoneResult lastComplete = qh.LastCompleteMilestoneResult;
		// Null when the history has no completed milestone yet.
		return lastComplete == null ? null : quest.GetMilestone(lastComplete.MilestoneIndex);
	}
	
	public static Milestone GetLastCompletedMilestone()
	{
		return GetLastCompletedMilestone(QuestUtils.CurrentCampaign);
	}

	public static Milestone GetLastAttemptedMilestone(Campaign campaign)
	{
		Quest q = GetLastUnlockedQuest(campaign);
		return (q == null)? null : GetLastAttemptedMilestone(q);
	}

	public static Milestone GetLastAttemptedMilestone(string campaignId)
	{
		Quest q = GetLastUnlockedQuest(campaignId);
		return (q == null)? null : GetLastAttemptedMilestone(q);
	}

	public static Milestone GetLastAttemptedMilestone(Quest quest)
	{
		QuestHistory qh = GetQuestHistory(quest);
		MilestoneResult lastAttempted = qh.LastAttemptedMilestoneResult;
		// Null when nothing has been attempted in this quest.
		return lastAttempted == null ? null : quest.GetMilestone(lastAttempted.MilestoneIndex);
	}
	
	public static Milestone GetLastAttemptedMilestone()
	{
		return GetLastAttemptedMilestone(QuestUtils.CurrentCampaign);
	}

    public static Campaign[] GetCampaigns()
    {
        return Campaign.FindAll();
    }

    public static Campaign GetCampaign(string campaignId)
    {
        return Campaign.Find(campaignId);
    }

    public static Quest GetQuest(Campaign campaign, int questIndex)
    {
        return campaign.GetQuest(questIndex);
    }

    public static Quest GetQuest(string campaignId, int questIndex)
    {
        Campaign c = GetCampaign(campaignId);
        // Returns null for an unknown campaign id instead of looking up a quest.
        return c != null ? GetQuest(c, questIndex) : null;
    }

    public static Quest GetQuest(int questIndex)
    {
        return GetQuest(QuestUtils.CurrentCampaign, questIndex);
    }

    public static Milestone GetMilestone(Quest quest, int milestoneIndex)
    {
        return quest.GetMilestone(milestoneIndex);
    }

    public static Milestone GetMilestone(Campaign campaign, int questIndex, int milestoneIndex)
    {
        Quest q = campaign.GetQuest(questIndex);
        return q != null ? GetMilestone(q, milestoneIndex) : null;
    }

    public static Milestone GetMilestone(string campaignId, int questIndex, int milestoneIndex)
    {
        Campaign c = GetCampaign(campaignId);
        return c != null ? GetMilestone(c, questIndex, milestoneIndex) : null;
    }

    public static Milestone GetMilestone(int questIndex, int milestoneIndex)
    {
        return GetMilestone(QuestUtils.CurrentCampaign, questIndex, milestoneIndex);
    }

    public static CampaignHistory GetCampaignHistory(Campaign campaign)
    {
        // Progress is read from the account singleton's private campaign log.
        return Account.Instance.PrivateData.CampaignLog.GetCampaignHistory(campaign);
    }

    public static CampaignHistory GetCampaignHistory(string campaignId)
    {
        return Account.Instance.PrivateData.CampaignLog.GetCampaignHistory(campaignId);
    }

    public static QuestHistory GetQuestHistory(Quest quest)
    {
        return Account.Instance.PrivateData.CampaignLog.GetQuestHistory(quest);
    }

    public static QuestHistory GetQuestHistory(string campaignId, int questIndex)
    {
        CampaignHistory campaignHistory = GetCampaignHistory(campaignId);
        // Null when the campaign has no history.
        return campaignHistory != null ? campaignHistory.GetQuestHistory(questIndex) : null;
    }

	public static bool HasCompletedAllMilestones(Quest quest)
	{
		QuestHistory qh = GetQuestHistory(quest);
        // False when the quest has no history.
        return qh != null && qh.AreAllMilestonesCompleted;
	}

    public static MilestoneResult GetMilestoneResult(Milestone milestone)
    {
        return Account.Instance.PrivateData.CampaignLog.GetMilestoneResult(milestone);
    }

    public static MilestoneResult GetMilestoneResult(string campaignId, int questIndex, int milestoneIndex)
    {
        QuestHistory questHistory = GetQuestHistory(campaignId, questIndex);
        return questHistory != null ? questHistory.GetMilestoneResult(milestoneIndex) : null;
    }

    public static bool HasAttemptedMilestone(Milestone milestone)
    {
        MilestoneResult milestoneResult = GetMilestoneResult(milestone);
        // Each of these three checks is false when no result exists for the milestone.
        return milestoneResult != null ? milestoneResult.IsAttempted : false;
    }

    public static bool HasStartedMilestone(Milestone milestone)
    {
        MilestoneResult milestoneResult = GetMilestoneResult(milestone);
        return milestoneResult != null ? milestoneResult.IsStarted : false;
    }

    public static bool HasCompletedMilestone(Milestone milestone)
    {
        MilestoneResult milestoneResult = GetMilestoneResult(milestone);
        return milestoneResult != null ? milestoneResult.IsCompleted : false;
    }
	
	public static void UnlockQuestGate(Quest quest, QuestGateState unlockMethod)
	{
		// Order: the gate is marked unlocked with the given method, the campaign history's
		// diplomas are cleared whichever method is passed, the unlock is tracked, and lives are
		// refilled.
		QuestHistory qh = GetQuestHistory(quest);
		qh.UnlockGate(unlockMethod);

		CampaignHistory ch = GetCampaignHistory(quest.Campaign);
		ch.ClearDiplomas();

		Analytics.TrackQuestGateUnlocked(quest, unlockMethod);
		Account.Instance.PrivateData.RefillLives();
	}

	public static bool HasQuestGateRequirements(Quest q)
	{
		// The last quest never has a gate; any other quest has one when it needs stars or
		// diplomas.
		if( q.IsLastQuest)
			return false;
		
		return q.StarRequirement > 0 || q.DiplomaRequirement > 0;
	}

	/// <summary>
	/// Checks run in order and the first match wins. Unfinished milestones lock the gate, and a
	/// quest before the last unlocked one is a data conflict. The last quest, or a zero star or
	/// zero diploma requirement, needs nothing. Otherwise earned stars, then campaign diplomas, are
	/// compared with the requirements. Example: requirements of 30 stars and 2 diplomas, with 25
	/// stars earned and 2 diplomas held, give DIPLOMAS.
	/// </summary>
	public static QuestGateState CheckQuestGateRequirements(Quest q)
	{
		QuestHistory qh = GetQuestHistory(q);
		CampaignHistory ch = GetCampaignHistory(q.Campaign);

		if(!qh.AreAllMilestonesCompleted)
			return QuestGateState.LOCKED;
		
		if(q.QuestIndex < GetLastUnlockedQuest(q.Campaign).QuestIndex)
			return QuestGateState.DATA_CONFLICT;
		
		if (q.IsLastQuest)
			return QuestGateState.LAST_QUEST;
		
		if (q.StarRequirement == 0 || q.DiplomaRequirement == 0)
			return QuestGateState.FREE;
		
		if (qh.StarsEarned >= q.StarRequirement)
			return QuestGateState.STARS;
		
		if (ch.DiplomaCount >= q.DiplomaRequirement)
			return QuestGateState.DIPLOMAS;
		
		return QuestGateState.LOCKED;
	}
	
	public static Milestone GetMilestoneByCampaignLevelNumber(int campaignLevelNumber)
	{
		return GetMilestoneByCampaignLevelNumber(CurrentCampaign, campaignLevelNumber);
	}
	
	public static Milestone GetMilestoneByCampaignLevelNumber(string campaignId, int campaignLevelNumber)
	{
		return GetMilestoneByCampaignLevelNumber(GetCampaign(campaignId), campaignLevelNumber);
	}

	public static Milestone GetMilestoneByCampaignLevelNumber (Campaign campaign, int campaignLevelNumber)
	{
		// A quest is skipped unless the number lies between its first and last milestone numbers.
		// Inside a matching quest, the milestone with that exact number is returned; null is
		// returned when none matches.
		foreach(Quest q in campaign.Quests)
		{
			if(campaignLevelNumber >= q.FirstMilestone.CampaignLevelNumber && campaignLevelNumber <= q.LastMilestone.CampaignLevelNumber)
			{
				foreach(Milestone m in q.Milestones)
				{
					if(m.CampaignLevelNumber == campaignLevelNumber)
						return m;
				}
			}
		}
		
		return null;
	}

	/// <summary>
	/// Null when no milestone carries the number, so no result lookup is made.
	/// </summary>
	public static MilestoneResult GetMilestoneResultByCampaignLevelNumber(int campaignLevelNumber)
	{
		Milestone m = GetMilestoneByCampaignLevelNumber(campaignLevelNumber);
		
		if(m ==null)
			return null;

		return GetMilestoneResult(m);
	}
	
	public static MilestoneResult GetMilestoneResultByCampaignLevelNumber(string campaignId, int campaignLevelNumber)
	{
		Milestone m = GetMilestoneByCampaignLevelNumber(campaignId, campaignLevelNumber);
		
		if(m ==null)
			return null;
		
		return GetMilestoneResult(m);
	}

	public static MilestoneResult GetMilestoneResultByCampaignLevelNumber(Campaign campaign, int campaignLevelNumber)
	{
		Milestone m = GetMilestoneByCampaignLevelNumber(campaign, campaignLevelNumber);
		
		if(m ==null)
			return null;
		
		return GetMilestoneResult(m);
	}

	public static int GetEncasedWobblins (Campaign c)
	{
		int count = 0;
		foreach (Quest q in c.Quests)
		{
			QuestHistory qh = GetQuestHistory(q);
			// Counts quests with a non-empty WoblinType whose earned stars equal the quest's
			// StarCount.
			if (q.WoblinType != null && q.WoblinType != string.Empty && qh.StarsEarned == q.StarCount)
			{
				count++;
			}
		}
		return count;
	}

	public static bool AllQuestStarsEarned(Quest q)
	{
		QuestHistory qh = GetQuestHistory(q);
		// This is exact equality: earned stars above StarCount also give false.
		return qh.StarsEarned == q.StarCount;
	}
}
