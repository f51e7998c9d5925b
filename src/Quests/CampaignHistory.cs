/*
 * Tracks one player's progress through one campaign: a QuestHistory per campaign quest, kept in
 * quest order so a quest's QuestIndex is its list position, plus a campaign unlock flag and the
 * collected diplomas. The Campaign constructor builds the histories from the campaign data.
 * Validate repairs unlock and gate state. A one-time lazy sync appends histories for quests the
 * campaign has gained; it runs on the first read through GetQuestHistory(int),
 * LastUnlockedQuestHistory, StarsEarned or IsComplete.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

public class CampaignHistory {
    protected List<QuestHistory> _questHistories;
    
    /// <summary>
    /// This only needs to be set to false once per load of the player state.
    /// </summary>
    [JsonIgnore()]
    protected bool _syncCampaignDataModel = true;
    
    public CampaignHistory() { }

    /// <summary>
    /// Every new quest history starts locked with a LOCKED gate, so only the first quest, and the
    /// campaign itself when its id is "main", start unlocked.
    /// </summary>
    public CampaignHistory(Campaign campaign) {
        CampaignId = campaign.Id;
        _questHistories = new List<QuestHistory>();
        foreach(Quest quest in campaign.Quests) {
            _questHistories.Add( new QuestHistory(quest) );
        }
        
        if(campaign.Id == "main") {        
            Unlock();
        }
        if(_questHistories.Count > 0) {
            _questHistories[0].Unlock();
        }

        Diplomas = new List<string>();
        // The histories were just built from the current campaign data, so there is nothing left
        // to append.
        _syncCampaignDataModel = false;
    }

    /// <summary>
    /// Validates this instance by ensuring unlock data integrity.
    /// </summary>
    public void Validate() {
        //Do a copy so we don't iterate the same instance we are modifying
        List<QuestHistory> questHistories = new List<QuestHistory>(_questHistories);


        // Each quest first repairs itself, and may unlock because it has progress or is quest 0;
        // the passes below then read those results.
        foreach(QuestHistory queryHistory in questHistories) {
            queryHistory.Validate();
        }
        
        // unlock quests that aren't currently unlocked when they are the first quest or the
        // gate of the previous quest is unlocked.
        QuestHistory prevHistory = null;
        // A quest unlocks when it is first or the quest before it has a gate in any state but
        // LOCKED; a quest unlocked here can in turn unlock the next one in the same pass.
        foreach(QuestHistory questHistory in questHistories) {
            if(!questHistory.IsUnlocked) {
                if(prevHistory == null || prevHistory.IsGateUnlocked) {
                    questHistory.Unlock();
                }
            }
            prevHistory = questHistory;
        }

        // unlock gates of quests whose following quest is already unlocked.
        questHistories.Reverse();
        // The reversed copy is walked, so nextHistory is the quest that follows in campaign order.
        // With quest 0 gate LOCKED and quest 1 unlocked, quest 0's gate is set to DATA_CONFLICT.
        // Reversing the copy leaves the stored order untouched.
        QuestHistory nextHistory = null;
        foreach(QuestHistory questHistory in questHistories) {
            if(!questHistory.IsGateUnlocked) {
                if(nextHistory != null && nextHistory.IsUnlocked) {
                    questHistory.UnlockGate( QuestGateState.DATA_CONFLICT );
                }
            }
            nextHistory = questHistory;
        }
        
        
        if(!IsUnlocked) {
            if(CampaignId == "main") {
                Unlock();
            }
            else {
                // The Last... properties are non-null exactly when a quest's first milestone has a
                // nonzero count, so any play on a first milestone unlocks the campaign.
                foreach(QuestHistory queryHistory in _questHistories) {
                    if(queryHistory.LastStartedMilestoneResult != null || queryHistory.LastAttemptedMilestoneResult != null || queryHistory.LastCompleteMilestoneResult != null) {
                        Unlock();
                        break;
                    }
                }
            }
        }
     }
    
    /// <summary>
    /// Only appends histories for quests past the current count. It never removes or reorders them
    /// and does nothing if the campaign is not found.
    /// </summary>
    public void SyncDataModel() {
        Campaign campaign = GetCampaign();
        if(campaign != null) {

            Quest[] quests = campaign.Quests;
            if(quests.Length > _questHistories.Count) {            
                // Loop through all of the new quests we need to add, and add history for them.
                for(int i = _questHistories.Count; i < quests.Length; i++) {                
                    _questHistories.Add( new QuestHistory( quests[i] ) );
                }
            }  
        }
    }

    protected void CheckDataModelSync() {
        if(_syncCampaignDataModel) {
            SyncDataModel();
            _syncCampaignDataModel = false;
        }
    }

    public string CampaignId { get; protected set; }

    public bool IsUnlocked { get; protected set; }

    /// <summary>
    /// Sets the flag only; quests are not unlocked here.
    /// </summary>
    public void Unlock() {
        IsUnlocked = true;
    }

    public Campaign GetCampaign() {
        return Campaign.Find(CampaignId);
    }

    /// <summary>
    /// List of collected diploma
    /// </summary>
    /// <value>The diplomas.</value>
    public List<string> Diplomas { get; protected set; }

    [JsonIgnore()]
    public int DiplomaCount { get { return Diplomas.Count; } }

    /// <summary>
    /// Each diploma is a new unique id, so DiplomaCount equals the number of AddDiploma calls since
    /// the last clear.
    /// </summary>
    public void AddDiploma() {
        Diplomas.Add(Guid.NewGuid().ToString() );
    }
    
    /// <summary>
    /// Returns null when the milestone is null or its quest is not in this campaign.
    /// </summary>
    public MilestoneResult GetMilestoneResult(Milestone milestone) {
        MilestoneResult milestoneResult = null;
        if(milestone != null) {
            QuestHistory questHistory = GetQuestHistory(milestone.Quest);
            if(questHistory != null) {
                milestoneResult = questHistory.GetMilestoneResult(milestone);
            }
        }
        
        return milestoneResult;
    }

    /// <summary>
    /// Returns null for an index outside the list instead of throwing.
    /// </summary>
    public QuestHistory GetQuestHistory(int questIndex) {
        CheckDataModelSync();

        QuestHistory questHistory = null;

        if( questIndex >= 0 && questIndex < _questHistories.Count ) {
            questHistory = _questHistories[questIndex];
        }

        return questHistory;
    }

    public QuestHistory GetQuestHistory(Quest quest) {
        QuestHistory questHistory = null;

        // Only quests of this campaign match; the lookup is by index, so it assumes the stored
        // order matches the campaign's quest order.
        if( quest != null && quest.Campaign != null && quest.Campaign.Id == CampaignId ) {
            questHistory = GetQuestHistory(quest.QuestIndex);
        }

        return questHistory;
    }

    /// <summary>
    /// Replaces the entry at the history's QuestIndex; that index must already be in the list, and
    /// no sync runs first.
    /// </summary>
    public void UpdateQuestHistory(QuestHistory questHistory) {
        _questHistories[ questHistory.QuestIndex ] = questHistory;
    }

    [JsonIgnore()]
    public QuestHistory LastUnlockedQuestHistory {
        get {
            CheckDataModelSync();

            QuestHistory questHistory = null;
            // Stops at the first locked quest. With states unlocked, unlocked, locked, unlocked it
            // returns the second. It returns null when the first quest is locked or the list is
            // empty.
            foreach(QuestHistory queryHistory in _questHistories) {
                if(!queryHistory.IsUnlocked) {
                    break;
                }
                questHistory = queryHistory;
            }

            return questHistory;
        }
    }

    [JsonIgnore()]
    public int StarsEarned {
        get {
            CheckDataModelSync();

            int stars = 0;
            foreach(QuestHistory questHistory in _questHistories) {
                stars += questHistory.StarsEarned;
            }
            return stars;
        }
    }

    [JsonIgnore()]
    public bool IsComplete {
        get {
            CheckDataModelSync();
            // An empty list counts as complete.
            foreach(QuestHistory questHistory in _questHistories) {
                if(!questHistory.AreAllMilestonesCompleted) {
                    return false;
                }
            }

            return true;
        }
    }

    public void ClearDiplomas() {
        Diplomas.Clear();
        // Also removes a local-storage key built from the campaign id.
        ClientSDK.Utils.LocalStorage.Instance.DeleteKey(CampaignId + "_diplomaContributorsFBRequestsLog");
    }

    [JsonIgnore()]
    public int CurrentQuestIndex {
        get {
            // -1 means no last unlocked quest was found for this campaign.
            int currentQuestIndex = -1;

            Quest lastUnlockedQuest = QuestUtils.GetLastUnlockedQuest(CampaignId);
            if(lastUnlockedQuest != null) {
                currentQuestIndex = lastUnlockedQuest.QuestIndex;
            }

            return currentQuestIndex;
        }
    }

    [JsonIgnore()]
    public int CurrentMilestoneIndex {
        get {
            int currentMilestoneIndex = -1;

            Milestone lastActiveMilestone = QuestUtils.GetLastActiveMilestone(CampaignId);
            if(lastActiveMilestone != null) {
                currentMilestoneIndex = lastActiveMilestone.MilestoneIndex;
            }
            
            return currentMilestoneIndex;
        }
    }
}
