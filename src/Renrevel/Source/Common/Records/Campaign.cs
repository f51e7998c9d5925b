/*
 * Campaign record loaded from DataCache, holding a list of quest file ids that it resolves through
 * StaticData into Quest objects on first access and then caches. Quests builds the ordered
 * playable quests and numbers their milestones across the whole campaign. MapWinQuest separately
 * finds the quest whose map prefab is the win map, and GetQuest joins the two by treating the
 * index just past the last quest as the win quest. Star and Wobblin counts are summed over Quests
 * on each read, purchase fields mix the serialized product id with the campaign access experiment
 * and account age, and equality compares only Id.
 */
using UnityEngine;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using JsonFx.Json;

public class Campaign : DataObject
{
	/// <summary>
	/// Account uses this id to pick the current quest indices, and DragonConfig uses it as the
	/// unlock campaign of most dragons.
	/// </summary>
	public const string DEFAULT_CAMPAIGN_ID = "main";
	public const string HALLOWEEN_CAMPAIGN_ID = "halloween";
    public const string AQUA_CAMPAIGN_ID = "aqua";

	public Campaign() : base() { }
	
	public static Campaign Find( string campaignId )
	{
		return DataCache.Find<Campaign>( campaignId );
	}
	
	public static Campaign[] FindAll()
	{
		return DataCache.Find<Campaign>().ToArray();
	}
	
	public string Id { get; protected set; }
	
	public string HumanId { get; protected set; }
	
	public string Description { get; protected set; }

	public string DiplomaName { get; protected set; }

	public string DiplomaNamePlural { get; protected set; }

	public string UnlockCampaignId { get; protected set; }

	public int UnlockLevelId { get; protected set; }

    public bool IsNew { get; protected set; }

    /// <summary>
    /// What product id is need to unlock this campaign if not owned. 
    /// Note that this can change based on experiments.
    /// </summary>
    [JsonIgnore]
    public int PurchaseId 
    { 
        get
        {
            // The group is looked up on every read, so the result follows the current experiment
            // assignment; Account.Instance must be set before this is read.
            ExperimentGroup eg = ExperimentManager.GetExperimentGroup( "campaign_access", DragonAcademyController.AppStore, Account.Instance );

            //if the account is part of the campaign access experiment
            //or is after the cutoff date then return the product id 
            //needed to display the purchase panel
            if( ( eg != null && eg.Id == "paid" ) || Account.Instance.CreatedAt >= StaticData.GameSettings.CampaignAccessCutoffDate )
            {
                // Only the halloween and aqua campaigns have fixed product ids on this branch; any
                // other campaign falls through to the serialized _purchaseId.
                if( this.Id == HALLOWEEN_CAMPAIGN_ID ) return 6010;
                else if( this.Id == AQUA_CAMPAIGN_ID ) return 6000;
            }
            else if( eg != null && eg.Id == "paid" && eg.Id == "free" )
            {
                return 0;
            }
            //otherwise return the default product id
            return _purchaseId;
        }
    }

    /// <summary>
    /// Is a purchase required to unlock this campaign or is is free to purchase? This respects any experiments run 
    /// on unlocking the campaign.
    /// </summary>
    public bool IsPurchaseRequired
    {
        get
        {
            // Both checks must pass: an id such as 6010 counts only if Product.GetEnumByValue maps
            // it to something other than ProductId.NONE, and 0 or a negative id never requires a
            // purchase.
            int id = this.PurchaseId;
            ProductId pid = Product.GetEnumByValue( id );

            return id > 0 && pid != ProductId.NONE;
        }
    }

    /// <summary>
    /// Serialized default product id from the product_id field; PurchaseId may override it.
    /// </summary>
    [JsonName( "product_id" )]
    protected int _purchaseId;
    
    [JsonIgnore]
    protected Quest _mapWinQuest;
    [JsonIgnore]
    public Quest MapWinQuest
    {
        get
        {
            // Cached once found; if no quest matches, the field stays null and the search runs
            // again on the next read.
            if( _mapWinQuest == null )
            {
                for( int i = 0; i < _questIds.Length; ++i )
                {
                    var qid = _questIds[ i ];
                    var quest = StaticData.GetQuestWithFilename( this.Id, qid );
                    
                    if( quest != null )
                    {
                        // The first quest whose MapPrefab is exactly MapWin is taken, initialised
                        // with its position in _questIds as the quest index.
                        if( quest.MapPrefab == "MapWin" )
                        {
                            quest.Init( this, i );
                            _mapWinQuest = quest;
                            break;
                        }
                    }
                    else
                    {
                        Logger.LogError( "Could not find quest [" + qid + "] defined in campaign [" + this.Id + "]" );
                        // A missing quest stops the search, so quest ids after it are never
                        // examined.
                        break;
                    }
                }
            }
            
            return _mapWinQuest;
        }
    }

    [JsonName( "quest_ids" )]
    protected string[] _questIds;

    [JsonIgnore]
    protected Quest[] _quests;
    [JsonIgnore]
    public Quest[] Quests
    {
        get
        {
            // Built once per campaign instance; later changes to StaticData or _questIds are not
            // picked up.
            if( _quests == null )
            {
                var quests = new System.Collections.Generic.List<Quest>();
                // Milestone numbers start at 1 and keep counting across quests: ids [a with 3
                // milestones, b with none, c with 2] give a 1 to 3 and c 4 to 5, while b is left
                // out.
                var levelIndex = 1;

                for( int i = 0; i < _questIds.Length; ++i )
                {
                    var qid = _questIds[ i ];
                    var quest = StaticData.GetQuestWithFilename( this.Id, qid );
                    
                    if( quest != null )
                    {
                        if( quest.Milestones != null && quest.Milestones.Length > 0 )
                        {
                            quests.Add( quest );
                            // Init gets i, the position in _questIds, not the position in the
                            // result, so in the example above c keeps index 2 although it is the
                            // second entry in Quests.
                            quest.Init( this, i );

                            foreach( var m in quest.Milestones )
                            {
                                m.Init( levelIndex++ );
                            }
                        }
                    }
                    else
                    {
                        Logger.LogError( "Could not find quest [" + qid + "] defined in campaign [" + this.Id + "]" );
                        // A missing quest ends the loop, so Quests holds only the quests before
                        // it, and that shortened result is still cached.
                        break;
                    }
                }
                
                _quests = quests.ToArray();
            }
            
            return _quests;
        }
    }

    public Quest GetQuest( int index )
    {
        // The index one past the last playable quest maps to the win quest, so FirstQuest on a
        // campaign with no playable quests returns MapWinQuest.
        if( index == Quests.Length )
            return MapWinQuest;

        // Because the equal case was handled above, only negative indexes or ones above
        // Quests.Length reach the error.
        if( index < 0 || index > Quests.Length )
        {
            Logger.LogError( "Campaign " + Id + " does not have a quest with index: " + index );
            return null;
        }

        return Quests[ index ];
    }

    [JsonIgnore]
    public Quest FirstQuest { get { return GetQuest( 0 ); } }

    [JsonIgnore]
    public Quest LastQuest { get { return GetQuest( Quests.Length-1 ); } }

	[JsonIgnore]
	public int WobblinCount
	{
		get
		{
			// Counts quests, not Wobblins: each quest with HasWobblin adds exactly one, and
			// reading this builds Quests if needed.
			int count = 0;

			foreach( var q in Quests )
			{
				if( q.HasWobblin )
					count++;
			}

			return count;
		}
	}

    [JsonIgnore]
    public int StarCount
    {
        get
        {
            // Recomputed on every read from each quest's StarCount; MapWinQuest counts only if it
            // also appears in Quests.
            int count = 0;
            foreach( var q in Quests )
            {
                count += q.StarCount;
            }

            return count;
        }
    }

    /// <summary>
    /// Two campaigns are equal when their Id strings match, even if they are different objects.
    /// </summary>
    public override bool Equals( object obj ) 
    {
        if( obj != null && obj is Campaign )
        {
            return Equals( (Campaign)obj );
        }

        return false;
    }

    public bool Equals( Campaign c )
    {
        // c == null uses the overloaded operator, which settles nulls with ReferenceEquals before
        // calling Equals, so this does not recurse.
        if( c == null ) return false;

        return c.Id == this.Id;
    }

    public static bool operator ==( Campaign c1, Campaign c2 )
    {
        // Null checks use ReferenceEquals because == on Campaign would call this operator again.
        if( System.Object.ReferenceEquals( c1, null ) && 
            System.Object.ReferenceEquals( c2, null ) )
            return true;

        if( System.Object.ReferenceEquals( c1, null ) ||
            System.Object.ReferenceEquals( c2, null ) )
            return false;

        return c1.Equals( c2 );
    }

    public static bool operator !=( Campaign c1, Campaign c2 )
    {
        // A null left side is unequal only to a non-null right side; otherwise the result is the
        // negation of Equals.
        if( System.Object.ReferenceEquals( c1, null ) )
            return !System.Object.ReferenceEquals( c2, null );

        return !c1.Equals( c2 );
    }

}
