using System;
using JsonFx.Json;
using ClientSDK.Renrevel;
using ClientSDK.Utils;

/// <summary>
/// Quest.
/// </summary>
public class Quest : DataObject {
    [JsonName("diploma_requirement", JsonNameAttribute.ReadWriteMode.Read)]
    protected int _diplomaRequirement;

    [JsonName("star_requirement", JsonNameAttribute.ReadWriteMode.Read)]
    protected int _starRequirement;

    [JsonIgnore()]
    protected Milestone[] _milestones;

    [JsonIgnore()]
    protected string _mapPrefab = string.Empty;

    /// <summary>
    /// Different map templates that will be used to construct the map prefab for the levels in 
    /// each quest.
    /// </summary>
    [JsonIgnore()]
    public enum QuestMapTypes{
        CASTLE1,
        CASTLE2,
        CAVE1,
        CITY1,
        DRAGON1,
        FOREST1,
        FOREST2,
        MOUNTAIN1,
        MOUNTAIN2,
        PIRATE1,
        SWAMP1,
        TUTORIAL
    }

    public Quest() { }

    /// <summary>
    /// Init the specified campaign and questIndex.
    /// </summary>
    /// <param name="campaign">Campaign.</param>
    /// <param name="questIndex">Quest index.</param>
    public void Init(Campaign campaign, int questIndex) {
        Campaign		= campaign;
        QuestIndex		= questIndex;
        // QuestNumber is one-based, so index 0 gives quest number 1. Equality and the
        // next/previous lookups read Campaign and QuestIndex, so Init must run before they are
        // used.
        QuestNumber		= questIndex + 1;
    }

    /// <summary>
    /// Gets the ID of the quest
    /// </summary>
    /// <value>The id.</value>
    public string Id { get; protected set; }

    /// <summary>
    /// Gets the human friendly ID of the quest
    /// </summary>
    /// <value>The human id.</value>
    public string HumanId { get; protected set; }

    /// <summary>
    /// Gets the map prefab that will be used for the levels in this quest.
    /// </summary>
    /// <value>The map prefab.</value>
    public string MapPrefab {
        get {
            return _mapPrefab;
        }
        protected set {
            // Every "/" becomes "_", so "forest/day" is stored as "forest_day". The value must not
            // be null, because Replace is called on it.
            _mapPrefab = value.Replace("/", "_");
        }
    }

    /// <summary>
    /// Gets the end marker position.
    /// </summary>
    /// <value>The end marker position.</value>
    public WorldPosition EndMarkerPosition { get; protected set; }

    /// <summary>
    /// Gets the number of diplomas required to unlock this quest.
    /// </summary>
    /// <value>The diploma requirement.</value>
    [JsonIgnore()]    
    public int DiplomaRequirement { 
        get {
            //experiment, all quests unlocked for new users
            if (Id.IndexOf("aqua") > -1 || Id.IndexOf("halloween") > -1) {
                var campaignAccessExperimentGroup = ExperimentManager.GetExperimentGroup("campaign_access", DragonAcademyController.AppStore, Account.Instance);
                if ((campaignAccessExperimentGroup != null && campaignAccessExperimentGroup.Id == "paid") ||
                    Account.Instance.CreatedAt >= StaticData.GameSettings.CampaignAccessCutoffDate)
                    return 0;
            }

            return _diplomaRequirement;
        }
    }

    /// <summary>
    /// Gets the number of stars required to unlock this quest.
    /// </summary>
    /// <value>The star requirement.</value>
    [JsonIgnore()]
    public int StarRequirement { 
        get {
            // A quest with no star requirement always stays at 0, because the experiment override
            // is only checked for quests that already have a requirement.
            if(_starRequirement == 0){
                return _starRequirement;
            }

            ExperimentGroup starExperiment = ExperimentManager.GetExperimentGroup("quest_stars", DragonAcademyController.AppStore, Account.Instance);
            // Any non-control group whose data holds "star_requirement" replaces the loaded value;
            // for example, data "12" gives 12. A value that does not parse as an int falls back to
            // the loaded requirement.
            if(starExperiment != null && starExperiment.Id != "control" && starExperiment.Data.ContainsKey("star_requirement")){
                int newStarRequirement = 0;
                if(int.TryParse(starExperiment.Data["star_requirement"].ToString(), out newStarRequirement)){
                    return newStarRequirement;
                }
            }
            return _starRequirement;
        }
    }

    /// <summary>
    /// Gets the campaign.
    /// </summary>
    /// <value>The campaign.</value>
    [JsonIgnore()]
    public Campaign Campaign { get; protected set; }

    /// <summary>
    /// Gets the quest number (one based)
    /// </summary>
    /// <value>The quest number.</value>
    [JsonIgnore()]
    public int QuestNumber { get; protected set; }

    /// <summary>
    /// Gets the quest index (zero based)
    /// </summary>
    /// <value>The quest index.</value>
    [JsonIgnore()]
    public int QuestIndex { get; protected set; }

    /// <summary>
    /// Gets the milestones.
    /// </summary>
    /// <value>The milestones.</value>
    public Milestone[] Milestones {
        get {
            return _milestones;
        }
        protected set {
            _milestones = value;
            // Each milestone is bound to this quest and to its position in the array, so milestone
            // indexes always follow array order.
            for (int i = 0; i < _milestones.Length; i++) {
                _milestones[i].Init(this, i);
            }
        }
    }

    /// <summary>
    /// Gets the first milestone.
    /// </summary>
    /// <value>The first milestone.</value>
    [JsonIgnore()]
    public Milestone FirstMilestone {
        get {
            return GetMilestone(0);
        }
    }

    /// <summary>
    /// Gets the last milestone.
    /// </summary>
    /// <value>The last milestone.</value>
    [JsonIgnore()]
    public Milestone LastMilestone {
        get {
            // With an empty array this asks for index -1. GetMilestone checks for empty first, so
            // it returns null without logging an error.
            return GetMilestone(Milestones.Length - 1);
        }
    }

    /// <summary>
    /// Returns true if this is the last quest in the campaign.
    /// </summary>
    /// <value><c>true</c> if this instance is last quest; otherwise, <c>false</c>.</value>
    [JsonIgnore()]
    public bool IsLastQuest {
        get {
            return this.Campaign.LastQuest == this;
        }
    }

    /// <summary>
    /// Returns true if this is the first quest in the campaign.
    /// </summary>
    /// <value><c>true</c> if this instance is first quest; otherwise, <c>false</c>.</value>
    [JsonIgnore()]
    public bool IsFirstQuest {
        get {
            return this.Campaign.FirstQuest == this;
        }
    }

    /// <summary>
    /// Gets the next quest in the campaign.
    /// </summary>
    /// <value>The next quest.</value>
    [JsonIgnore()]
    public Quest NextQuest {
        get {
            // IsLastQuest and IsFirstQuest compare with the == operator below, so they match by
            // campaign and index, not by reference.
            return IsLastQuest ? null : this.Campaign.GetQuest(QuestIndex + 1);
        }
    }

    /// <summary>
    /// Gets the previous quest in the campaign.
    /// </summary>
    /// <value>The previous quest.</value>
    [JsonIgnore()]
    public Quest PreviousQuest {
        get {
            return IsFirstQuest ? null : this.Campaign.GetQuest(QuestIndex - 1);
        }
    }

    /// <summary>
    /// Gets the milestone.
    /// </summary>
    /// <returns>The milestone.</returns>
    /// <param name="index">Index.</param>
    public Milestone GetMilestone(int index) {
        // A null or empty milestone list returns null silently. An index outside the list is
        // logged as an error and also returns null.
        if (Milestones == null || Milestones.Length == 0) {
            return null;
        }

        if (index < 0 || index >= Milestones.Length) {
            Logger.LogError("Quest " + Id + " does not have a milestone with index: " + index);
            return null;
        }

        return Milestones[index];
    }

    /// <summary>
    /// Gets a value indicating whether this instance has a Woblin.
    /// </summary>
    /// <value><c>true</c> if this instance has a Woblin; otherwise, <c>false</c>.</value>
    [JsonIgnore()]
    public bool HasWobblin {
        get {
            // This depends only on a position being set. WoblinType and WoblinDirection are not
            // checked.
            return WoblinPosition != null;
        }
    }

    /// <summary>
    /// Gets the type of the woblin.
    /// </summary>
    /// <value>The type of the woblin.</value>
    public string WoblinType { get; protected set; }

    /// <summary>
    /// Gets the woblin position.
    /// </summary>
    /// <value>The woblin position.</value>
    public WorldPosition WoblinPosition { get; protected set; }

    /// <summary>
    /// Gets the woblin direction.
    /// </summary>
    /// <value>The woblin direction.</value>
    public string WoblinDirection { get; protected set; }

    /// <summary>
    /// Gets the faction number.
    /// </summary>
    /// <value>The faction number.</value>
    public int FactionNum { get; protected set; }

    /// <summary>
    /// Gets a value indicating whether this instance has a quest end milestone.
    /// </summary>
    /// <value><c>true</c> if this instance has a quest end milestone; otherwise, <c>false</c>.</value>
    [JsonIgnoreAttribute]
    public bool HasQuestEndMilestone {
        get {
            // This follows DiplomaRequirement, so players for whom the experiment zeroes the
            // requirement also get no quest end milestone.
            return DiplomaRequirement > 0;
        }
    }

    /// <summary>
    /// Gets the total number of stars that this quest contains
    /// </summary>
    /// <value>The number of stars.</value>
    [JsonIgnoreAttribute]
    public int StarCount {
        get {
            // Each milestone is worth three stars, so a quest with 4 milestones holds 12 stars.
            return _milestones.Length * 3;
        }
    }

    #region Equality

    public override bool Equals(object obj) {
        if (obj != null && obj is Quest) {
            return Equals((Quest) obj);
        } else {
            return false;
        }
    }

    public bool Equals(Quest q) {
        if ((object) q == null) {
            return false;
        }

        // Two Quest objects are equal when they share a campaign and a quest index. Id is not
        // compared.
        return q.Campaign.Equals(this.Campaign) && q.QuestIndex == QuestIndex;
    }

    public static bool operator ==(Quest q1, Quest q2) {
        //First see if we are comparing two nulls
        if ( (object) q1 == null && (object) q2 == null ) {
            return true;
        } 

        //Now if either is null we know they are not equal
        if ( (object) q1 == null || (object) q2 == null ) {
            return false;
        }

        return q1.Equals(q2);
    }

    public static bool operator !=(Quest q1, Quest q2) {
        // This mirrors ==: two nulls are not unequal, and exactly one null is.
        if ( (object) q1 == null ) {
            return (object) q2 != null;
        }

        return ! q1.Equals(q2);
    }
    #endregion
}
