using JsonFx.Json;

/// <summary>
/// One level's stop on a quest's map. The quest data gives its id (the level's id) and map position;
/// the quest and campaign number it in Init.
/// </summary>
public class Milestone {
    [JsonIgnore()]
    protected LevelConfig _level;

    /// <summary>
    /// Places the milestone in its quest (zero based index).
    /// </summary>
    public void Init(Quest quest, int milestoneIndex) {
        Quest           = quest;
        MilestoneIndex  = milestoneIndex;
    }

    /// <summary>
    /// Numbers the milestone within its campaign (one based, counting through all the quests).
    /// </summary>
    public void Init(int campaignLevelNumber) {
        CampaignLevelNumber = campaignLevelNumber;
    }

    public string Id { get; protected set; }

    public WorldPosition Position { get; protected set; }

    [JsonIgnore()]
    public Quest Quest { get; protected set; }

    [JsonIgnore()]
    public int MilestoneIndex { get; protected set; }

    [JsonIgnore()]
    public int CampaignLevelNumber { get; protected set; }

    /// <summary>
    /// The level played at this milestone, loaded from the level data the first time it is asked for.
    /// </summary>
    [JsonIgnore()]
    public LevelConfig Level {
        get {
            if (_level == null) {
                _level = StaticData.GetLevelConfig(Id);
                if (_level != null) {
                    _level.Milestone = this;
                }
            }
            return _level;
        }
    }

    [JsonIgnore()]
    public bool IsLastMilestone {
        get {
            return Quest != null && Quest.Milestones != null && MilestoneIndex == Quest.Milestones.Length - 1;
        }
    }
}
