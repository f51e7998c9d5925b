using System;
using System.Collections.Generic;
using JsonFx.Json;

/// <summary>
/// This contains the private elements of the users state: lives, boosters, dragons, quest progress and stats.
/// </summary>
public class PrivatePlayerState {
    public const int MAX_LIVES = 5;

    /// <summary>
    /// A missing life comes back every LIFE_RECHARGE_INTERVAL seconds, up to MAX_LIVES.
    /// </summary>
    public const int LIFE_RECHARGE_INTERVAL = 30 * 60;

    [JsonIgnore]
    private int _lives = MAX_LIVES;

    public PrivatePlayerState() {
        Dragons = new Dictionary<string, DragonData>();
        Boosters = new Dictionary<BoosterType, int>();
        ExperimentGroups = new Dictionary<string, string>();
        CampaignLog = new CampaignLog();
        PurchaseLog = new PurchaseLog();
        StatCounter = new StatCounter();

        // Every player starts with the free dragons, the first of them chosen.
        foreach (DragonMetadata dragon in DragonAcademyController.DragonConfig.Metadata.Values) {
            if (dragon.LockType == DragonLockType.FREE) {
                UnlockDragon(dragon.Id);
                if (CurrentFaction == null) {
                    CurrentFaction = dragon.Id;
                }
            }
        }
    }

    #region Lives
    public int Lives {
        get { Recharge(); return _lives; }
        set { _lives = value; }
    }

    /// <summary>
    /// When the recharge of the next life began (UTC); only counts while lives are below MAX_LIVES.
    /// </summary>
    public DateTime LifeRechargeStart { get; set; }

    /// <summary>
    /// Seconds until the next life comes back; 0 when lives are full.
    /// </summary>
    [JsonIgnore]
    public int LifeRechargeTimeRemaining {
        get {
            if (Lives >= MAX_LIVES) {
                return 0;
            }
            return Math.Max(0, LIFE_RECHARGE_INTERVAL - (int)(DateTime.UtcNow - LifeRechargeStart).TotalSeconds);
        }
    }

    [JsonIgnore]
    public string LifeRechargeTimeRemainingString {
        get {
            int seconds = LifeRechargeTimeRemaining;
            return string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        }
    }

    public void ExpendLife() {
        if (Lives >= MAX_LIVES) {
            LifeRechargeStart = DateTime.UtcNow;
        }
        _lives = Math.Max(0, _lives - 1);
    }

    public void AddLife() {
        AddLives(1);
    }

    public void AddLives(int count) {
        _lives = Lives + count;
    }

    public void RefillLives() {
        _lives = Math.Max(Lives, MAX_LIVES);
    }

    private void Recharge() {
        if (_lives >= MAX_LIVES) {
            return;
        }
        int recharged = (int)((DateTime.UtcNow - LifeRechargeStart).TotalSeconds / LIFE_RECHARGE_INTERVAL);
        if (recharged > 0) {
            _lives = Math.Min(MAX_LIVES, _lives + recharged);
            LifeRechargeStart = LifeRechargeStart.AddSeconds(recharged * LIFE_RECHARGE_INTERVAL);
        }
    }
    #endregion

    #region Boosters and gift boxes
    public Dictionary<BoosterType, int> Boosters { get; set; }

    public int GetBoosterCount(BoosterType type) {
        int count;
        return Boosters.TryGetValue(type, out count) ? count : 0;
    }

    public void AddBoosters(BoosterType type, int count) {
        Boosters[type] = GetBoosterCount(type) + count;
    }

    public void ExpendBooster(BoosterType type) {
        Boosters[type] = Math.Max(0, GetBoosterCount(type) - 1);
    }

    public int GiftBoxes { get; set; }

    public void AddGiftBox() {
        GiftBoxes++;
    }

    public void UseGiftBox() {
        GiftBoxes = Math.Max(0, GiftBoxes - 1);
    }
    #endregion

    #region Dragons
    /// <summary>
    /// The dragons the player owns, by dragon id.
    /// </summary>
    public Dictionary<string, DragonData> Dragons { get; set; }

    /// <summary>
    /// The id of the dragon the player plays with.
    /// </summary>
    public string CurrentFaction { get; set; }

    [JsonIgnore]
    public DragonData CurrentDragon {
        get { return CurrentFaction == null ? null : GetDragon(CurrentFaction); }
    }

    public DragonData GetDragon(string dragonId) {
        DragonData dragon;
        return Dragons.TryGetValue(dragonId, out dragon) ? dragon : null;
    }

    public bool HasDragon(string dragonId) {
        return Dragons.ContainsKey(dragonId);
    }

    public void UnlockDragon(string dragonId) {
        if (!HasDragon(dragonId)) {
            Dragons[dragonId] = new DragonData(dragonId);
        }
    }
    #endregion

    #region Quests
    public CampaignLog CampaignLog { get; set; }

    /// <summary>
    /// The history of the campaign being played.
    /// </summary>
    [JsonIgnore]
    public CampaignHistory CampaignHistory {
        get { return CampaignLog.GetCampaignHistory(QuestUtils.CurrentCampaignId); }
    }

    public CampaignHistory GetQuestLogByCampaignId(string campaignId) {
        return CampaignLog.GetCampaignHistory(campaignId);
    }

    public void AddDiploma(string campaignId) {
        CampaignHistory history = CampaignLog.GetCampaignHistory(campaignId);
        if (history != null) {
            history.AddDiploma();
        }
    }

    public bool HasViewedStory { get; set; }
    #endregion

    #region Stats, purchases, experiments and analytics
    public StatCounter StatCounter { get; set; }

    public PurchaseLog PurchaseLog { get; set; }

    /// <summary>
    /// The experiment group the player was put in, by experiment id.
    /// </summary>
    public Dictionary<string, string> ExperimentGroups { get; set; }

    public void AddToExperimentGroup(string experimentId, string groupId) {
        ExperimentGroups[experimentId] = groupId;
    }

    public bool IsRegistered { get; set; }
    public string AnalyticsTrackingId { get; set; }
    public string Picture { get; set; }
    #endregion
}
