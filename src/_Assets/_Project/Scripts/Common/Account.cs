/*
 * Keeps the single current player account in a static Instance and moves it between the local save
 * and the server. New authenticates with the given providers and, if the server call fails, builds
 * a local account and stores a pending-registration flag. Push then either retries that
 * registration or sends an account update, and a 409 conflict on update sets NeedsSync so that
 * Sync can fetch the server copy and Merge it into Instance. IsSaving is raised at the start of
 * Push and cleared by its callbacks, by Merge or by a failed Sync, and
 * UpdatePublicCampaignProgress rebuilds the public player data from campaign history.
 */
using UnityEngine;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using JsonFx.Json;
using System.Collections.Generic;
using System;

public class Account : BaseAccount<PrivatePlayerState, PublicPlayerState, FriendData>
{
	public const string ACCOUNT_KEY = "account";
	/// <summary>
	/// Key in LocalStorage; a stored 1 means the server has not yet registered this account.
	/// </summary>
	private const string PENDING_REGISTRATION_KEY = "pendingRegistrationKey";

	public Dictionary<string, FriendData> FriendData;

    /// <summary>
    /// Set by Push; stays true after a 409 update failure until Merge or a failed Sync clears it.
    /// </summary>
    public static bool IsSaving = false;

    public static Account Instance { get; private set; }

    /// <summary>
    /// True only after an update failed with status 409; Merge resets it.
    /// </summary>
    public static bool NeedsSync { get; private set; }

    public static void Reset()
    {
        Debug.Log( "****** Account.Reset() ******" );
        Account.Instance = null;
    }

    public Account() : base()
    {
        FriendData = new Dictionary<string, FriendData>();
    }

    public Account( string displayName ) : base()
    {
        DisplayName = displayName;
    }

	[JsonIgnore]
	public bool IsFacebookConnected
	{
		get
		{
			// Scans a copy of the provider list and returns true on the first Facebook entry.
			ProviderEntry<FriendData>[] providers = Providers.ToArray();

			foreach( ProviderEntry<FriendData> pe in providers )
			{
				if( pe.Provider == ProviderType.FACEBOOK )
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Only checks that the account key exists in PlayerPrefs; the saved data is not loaded or
	/// checked.
	/// </summary>
	public static bool HasLocalAccount()
	{
		return PlayerPrefs.HasKey( ACCOUNT_KEY );
	}

	public static IAsyncOp New( List<ProviderEntry<FriendData>> providers )
	{
		var authRequest = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest()
		{
			Upsert = true,
			Providers = providers
		};

		Logger.Log( "Account.New() request = " + Json.GetJsonString( authRequest ) );

		// Both callbacks leave Instance set and save it with force, so Instance is usable
		// whichever callback runs.
		var asyncOp = DragonAcademyController.AppClient.Authenticate( authRequest, ( response ) =>
			{
				Logger.Log( "New Account Success!" );
				
				Account.Instance = response.Account;
				Account.Instance.PrivateData = new PrivatePlayerState();
				Account.Instance.PublicData = new PublicPlayerState();
				
				SaveLocal( true );
				
			}, ( error ) =>
			{
				Logger.LogError( "New Account Failure: " + error.Message );
				
				// The local account has no server Id yet; CreatedAt uses local time, and the
				// pending flag makes the next Push retry authentication with these providers.
				Account.Instance = new Account();
                Account.Instance.CreatedAt = DateTime.Now;
                Account.Instance.SetProviders( providers );
				Account.Instance.PrivateData = new PrivatePlayerState();
				Account.Instance.PublicData = new PublicPlayerState();

				SaveLocal( true );
				LocalStorage.Instance.StoreInt( PENDING_REGISTRATION_KEY, 1 );
			}
		);

		return asyncOp;
	}

	public static IAsyncOp Push()
	{
		Account.IsSaving = true;

        // A stored 1 switches Push from a plain update to a retried registration.
        int registrationPending = LocalStorage.Instance.LoadInt( PENDING_REGISTRATION_KEY, 0 );

        if( registrationPending == 1 )
        {
            var authRequest = new ApplicationClient<ServerMessage, Account, FriendData>.Requests.AuthenticationRequest()
            {
                Upsert = true,
                Providers = Account.Instance.Providers
            };

            var asyncOp = DragonAcademyController.AppClient.Authenticate( authRequest, ( response ) =>
                {
                    Logger.Log( "New Account Success!" );

                    // Only the server id, version and providers are copied, so the player data
                    // built while unregistered is kept.
                    Account.Instance.Id = response.Account.Id;
                    Account.Instance.Version = response.Account.Version;
                    Account.Instance.SetProviders( response.Account.Providers );
                    
                    SaveLocal( true );
                    LocalStorage.Instance.DeleteKey( PENDING_REGISTRATION_KEY );

                    Account.IsSaving = false;
                    
                }, ( error ) =>
                {
                    Logger.LogError( "Pending Registration Account Failure: " + error.Message );
                    // The flag is written again so the next Push retries.
                    SaveLocal( false );
					LocalStorage.Instance.StoreInt( PENDING_REGISTRATION_KEY, 1 );
                    Account.IsSaving = false;
                }
            );

            return asyncOp;
        }
        else
        {
            // Sends the whole Instance with its auth token; on success only the returned Version
            // is taken before saving locally.
            return DragonAcademyController.AppClient.UpdateAccount( Account.Instance, Account.Instance.Id, Account.Instance.AuthToken, ( response ) =>
                {
                    Logger.Log( "Update Account Success!" );
                    Account.Instance.Version = response.Account.Version;
                    SaveLocal( false );
                    Account.IsSaving = false;
                }, ( error ) =>
                {
                    Logger.LogWarning( "UpdateAccount failure: " + error.Message );

                    // Only a 409 status marks the account for Sync; for any other error both flags
                    // become false.
                    Account.NeedsSync = ( (int)error.StatusCode == 409 );

                    Account.IsSaving = Account.NeedsSync;
                }
            );
        }
	}

	public static IAsyncOp Sync()
	{
        Debug.Log( "*** Sync()" );

		// Fetches the server copy of the account and merges it into Instance; Merge also clears
		// IsSaving and NeedsSync.
		return DragonAcademyController.AppClient.GetMe( Account.Instance.AuthToken, ( response ) => 
			{
				Logger.Log( "Version Sync Success!" );

                Merge( response.Account );
			}, ( err ) =>
			{
				Logger.LogError( "Sync Failure: " + err.Message );

                Account.IsSaving = false;
			}
		);
	}

	public static void SaveLocal( bool force = false )
	{
        // force is passed unchanged to AccountManager, which does the actual save.
        AccountManager.Instance.SaveLocal( force );
	}

    public void UpdatePublicCampaignProgress()
    {
        // Works on Account.Instance rather than this object; the indices stay -1 unless the
        // default campaign has a last active milestone.
        Instance.PublicData.CurrentQuestIndex = -1;
        Instance.PublicData.CurrentMilestoneIndex = -1;
        Instance.PublicData.CampaignProgress = new Dictionary<string, CampaignProgressData>();
        Instance.PublicData.StarCounts = new Dictionary<string, int>();

        foreach( var campaign in QuestUtils.GetCampaigns() )
        {
            var cHist = QuestUtils.GetCampaignHistory( campaign );
            Instance.PublicData.CampaignProgress[ cHist.CampaignId ] = new CampaignProgressData( cHist );
            Instance.PublicData.StarCounts[ cHist.CampaignId ] = cHist.StarsEarned;

            var lastActive = QuestUtils.GetLastActiveMilestone( cHist.CampaignId );
            if( cHist.CampaignId == Campaign.DEFAULT_CAMPAIGN_ID && lastActive != null )
            {
                Instance.PublicData.CurrentQuestIndex = lastActive.Quest.QuestIndex;
                Instance.PublicData.CurrentMilestoneIndex = lastActive.MilestoneIndex;
            }
        }
        
        // Level scores are rebuilt after progress, from the same campaign histories.
        UpdatePublicLevelScores();
    }

    protected void UpdatePublicLevelScores()
    {
        Instance.PublicData.LevelScores = new Dictionary<string, ScoreRecordSet>();
        foreach( var campaign in QuestUtils.GetCampaigns() )
        {
            var cHist = QuestUtils.GetCampaignHistory( campaign );
            foreach( var quest in campaign.Quests )
            {
                var qHist = cHist.GetQuestHistory( quest );
                foreach( var m in quest.Milestones )
                {
                    var mHist = qHist.GetMilestoneResult( m );
                    // Milestones never completed or with a zero high score are left out, so
                    // LevelScores holds only played levels, each keyed by milestone Id with a
                    // single record.
                    if( mHist.HighScore == 0 || mHist.CompletionCount == 0 )
                        continue;

                    var update = new ScoreRecordSet();
                    update.LevelId = m.Id;
                    update.Scores = new ScoreRecord[]{ new ScoreRecord(){ Score = mHist.HighScore, CreatedAt = mHist.LastCompletionTimestamp } };

                    Instance.PublicData.LevelScores[ m.Id ] = update;
                }
            }
        }
    }

	public static void Init( Account account )
	{
        Debug.Log( "** Init()" );
		Account.Instance = account;

		// Missing private or public data is replaced with empty state before the forced local
		// save.
		if( Account.Instance.PrivateData == null ) 
		{
			Account.Instance.PrivateData = new PrivatePlayerState();
		}

		if( Account.Instance.PublicData == null )
		{
			Account.Instance.PublicData = new PublicPlayerState();
		}

		Account.SaveLocal( true );
	}

	public void SetDisplayName( string name )
	{
		// Null or empty names are ignored and the old name is kept.
		if( string.IsNullOrEmpty( name ) )
			return;
		
		base.DisplayName = name;
	}
	
	public void SetId( string id )
	{
		base.Id = id;
	}

    private static void Merge( Account other ) 
    {
        // With no local account the server copy is used as is; otherwise AccountManager decides
        // how the two are combined.
        if( Account.Instance == null )
        {
            Account.Instance = other;
        }
        else
        {
            Account.Instance = AccountManager.Instance.MergeAccounts( Account.Instance, other );
        }

		SaveLocal( true );
		Account.IsSaving = false;
		Account.NeedsSync = false;
    }

    public void SetProviders( List<ProviderEntry<FriendData>> providers )
    {
        // Each provider type not already present is reported to Analytics; the new list then
        // replaces the old one entirely, so providers absent from it are dropped.
        foreach( var p in providers )
        {
            var found = false;
            foreach( var oldP in base.Providers )
            {
                if( p.Provider == oldP.Provider )
                    found = true;
            }

            if( !found )
                Analytics.TrackSocialNetworkConnected( p.Provider );
        }

        base.Providers = providers;
    }

    public ProviderEntry<FriendData> GetProvider( ProviderType t )
    {
        // Returns the first entry of type t, or null when none exists.
        foreach( var provider in base.Providers )
        {
            if( provider.Provider == t )
                return provider;
        }

        return null;
    }
}
