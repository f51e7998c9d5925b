/*
 * Holds one CampaignHistory per campaign id and creates one on first request. Every lookup first
 * runs two one-time steps: a sync of the existing histories, gated by the static SyncStaticData
 * flag and so shared by every CampaignLog, then a validation gated by a per-instance flag. Syncing
 * first means quests appended by the sync are validated too. Histories created after that first
 * validation are not validated here.
 */
using System.Collections.Generic;

public class CampaignLog {
    /// <summary>
    /// Static: the first CampaignLog to sync clears it for all instances, and no log syncs again
    /// until it is set back to true.
    /// </summary>
    public static bool SyncStaticData = true;

    protected Dictionary<string, CampaignHistory> _campaignHistories;
    
    private bool _validated = false;

    public CampaignLog() {
        _campaignHistories = new Dictionary<string, CampaignHistory>();
    }

    public CampaignHistory GetCampaignHistory(Campaign campaign) {
        CheckDataSync();
        CheckValidation();

        // Missing histories are built from the campaign and stored.
        if(!_campaignHistories.ContainsKey(campaign.Id)) {
            _campaignHistories[campaign.Id] = new CampaignHistory(campaign);
        }

        return _campaignHistories[campaign.Id];
    }

    public CampaignHistory GetCampaignHistory(string campaignId) {
        CheckDataSync();
        CheckValidation();
        
        if(!_campaignHistories.ContainsKey(campaignId)) {
            Campaign campaign = Campaign.Find(campaignId);
            // Unknown ids return null and store nothing.
            if(campaign == null) {
                return null;
            }

            _campaignHistories[campaignId] = new CampaignHistory(campaign);
        }

        return _campaignHistories[campaignId];
    }

    public QuestHistory GetQuestHistory(Quest quest) {
        QuestHistory questHistory = null;

        // quest.Campaign must not be null, since its Id is read.
        CampaignHistory campaignHistory = GetCampaignHistory(quest.Campaign);

        if(campaignHistory != null) {
            questHistory = campaignHistory.GetQuestHistory(quest);
        }

        return questHistory;
    }

    public MilestoneResult GetMilestoneResult(Milestone milestone) {
        MilestoneResult milestoneResult = null;
        QuestHistory questHistory = GetQuestHistory(milestone.Quest);
        if(questHistory != null) {
            milestoneResult = questHistory.GetMilestoneResult(milestone);
        }
        return milestoneResult;
    }

    protected void CheckDataSync() {
        if(SyncStaticData) {
            SyncDataModel();
            SyncStaticData = false;
        }
    }

    protected void SyncDataModel() {
        foreach(KeyValuePair<string, CampaignHistory> pair in _campaignHistories) {
            CampaignHistory campaignHistory = pair.Value;
            campaignHistory.SyncDataModel();
        }
    }

    /// <summary>
    /// Check to see if validation is needed and if so validate the campaign histories.
    /// </summary>
    protected void CheckValidation() {
        if(!_validated) {
            ValidateCampaignHistories();
            _validated = true;
        }
    }

    /// <summary>
    /// Ensures that all of the campaign histories in the PlayerState are valid.
    /// </summary>
    public void ValidateCampaignHistories() {
        foreach(KeyValuePair<string, CampaignHistory> pair in _campaignHistories) {
            CampaignHistory campaignHistory = pair.Value;
            campaignHistory.Validate();
        }
    }
}
