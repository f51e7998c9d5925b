/*
 * Runs the login scene and chooses one of three paths at start. A pending provider switch resets
 * the account and reconnects with that provider. If there is no account in memory, it tries to
 * load a local one. Otherwise it shows the menu straight away. Play creates a guest account or
 * refreshes the existing one, and Connect signs in with Facebook. Every successful path ends in
 * OnLogin, which sets the data version, tracks the login, creates the achievement tracker, loads
 * Home or Quests according to the mode, disposes the background, logs experiment groups and sets
 * up ads.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using UnityEngine;

public class LoginController : BaseScript
{
  /// <summary>
  /// When set, Start takes the switch path; ConnectUser clears it once authentication returns,
  /// whether it succeeded or not.
  /// </summary>
  public static ProviderType? PendingProviderSwitch;
	/// <summary>
	/// SwitchProvider sets this to true, and nothing in this class sets it back to false.
	/// </summary>
	public static bool HasSwitchedCredentials = false;
	
  public GameObject Options;
  public GameObject ConnectButton;
  public GameObject SettingsButton;

	public void Awake()
	{
    // The menu and settings stay hidden until Start or a coroutine decides which path to take.
    Options.SetActive( false );      
    SettingsButton.SetActive( false );

    OpeningBackground.ConditionallyInstantiate();
    OpeningBackground.Instance.PlayEgg(false);
    
    // Sets the conflict handler before any authentication this scene may start.
    ChaosSocial.Instance.SetConflictHandler( DialogManager.Instance.ConflictHandler );
	}
	
	public void Start()
	{
	  Debug.Log("LoginController.Start - PendingProviderSwitch = " + PendingProviderSwitch);
	  if (PendingProviderSwitch != null)
	  {
	    StartCoroutine(SwitchProvider());
	  }
	  else if (Account.Instance == null)
	  {
	    StartCoroutine(InitPlayerState());
	  }
    else
    {
      this.Options.SetActive( true );      
      // The Connect button is shown only while Facebook is not connected.
      ConnectButton.SetActive( !ChaosSocial.Instance.IsConnected(ProviderType.facebook));
      SettingsButton.SetActive( true );
      
      bool isFb = ChaosSocial.Instance.IsConnected(ProviderType.facebook);
      
      if( isFb )
      {
        ConnectButton.SetActive( false );
      }
    }
  }

	IEnumerator SwitchProvider()
	{
	  Debug.Log("*** LoginController.SwitchProvider() ***");
    // The account, last game and networks are cleared before connecting, so the new provider's
    // account replaces the old one.
    Account.Reset();
		QuestController.LastGame = null;
    HasSwitchedCredentials = true;
    ChaosSocial.Instance.ClearNetworks();
		
		// Value is safe here because Start only runs this coroutine when PendingProviderSwitch is
		// non-null.
		yield return StartCoroutine(ConnectUser(PendingProviderSwitch.Value));
	}
	
  IEnumerator InitPlayerState()
  {
    OpeningBackground.Instance.PlayEgg( true );
    Options.SetActive( false );

    // LoadLocal is wrapped so the loaded account can be read from Value once the wait finishes.
    IAsyncRoutine<Account> loadResult = new AsyncRoutine<Account>( AccountManager.Instance.LoadLocal() );
    yield return StartAndWaitFor( loadResult );

    if( loadResult.Value != null )
    {
      Debug.Log("LoginController.InitPlayerState() Local account found. Refreshing network(s)...");
      // The refresh runs in the background without waiting, so a returning player goes straight on
      // to OnLogin.
      ChaosSocial.Instance.RefreshConnectionsInBackground();
      ChaosSocial.Instance.GetFriends();
      this.OnLogin();
    }
    else
    {
      Debug.Log("LoginController.InitPlayerState() No local account found.");
      //  If the login isn't restored, revert to normal logged-out state.
      if( Account.Instance != null )
      {
        // No local account was loaded but one is already in memory, so the Facebook connection is
        // refreshed before logging in.
        yield return StartCoroutine( ChaosSocial.Instance.Refresh( ProviderType.facebook ) );
        this.OnLogin();
      }
      else
      {
        // With no account at all, the logged-out menu is shown and the app is tracked as ready.
        OpeningBackground.Instance.PlayEgg( false );
        Options.SetActive( true );
        ConnectButton.SetActive( !ChaosSocial.Instance.IsConnected(ProviderType.facebook) );
        SettingsButton.SetActive( true );
        Analytics.TrackAppReady();
        Analytics.TrackView("main_menu");
      }
    }
  }

  public void Play()
  {
    Options.SetActive( false      );      
    SettingsButton.SetActive(          false );
    StartCoroutine( DoPlay() );
  }

  public void Connect()
  {
    Options.SetActive( false      );      
    SettingsButton.SetActive(          false );
    
    StartCoroutine( ConnectUser( ProviderType.facebook ) );
  }

  IEnumerator DoPlay()
  {
    // Create or restore guest account
    if( Account.Instance == null )
    {
      // With no account, a new guest account is created before OnLogin.
      yield return WaitFor( ChaosSocial.Instance.CreateAccount() );
    }      
    else
    {
      yield return StartCoroutine( ChaosSocial.Instance.Refresh( ProviderType.facebook ) );
    }         
    
    this.OnLogin();
  }
  
  IEnumerator ConnectUser( ProviderType pType )
  {
    OpeningBackground.Instance.PlayEgg( true );
    Options.SetActive( false      );      
    
    // Authenticate with FB and create/restore account
    yield return StartCoroutine( ChaosSocial.Instance.Authenticate( pType, true ) );
    
    // Reset provider switch flag
    PendingProviderSwitch = null;
    
    OpeningBackground.Instance.PlayEgg( false );
    
    // OnLogin needs both a connection to the chosen provider and an account; without either, the
    // menu is shown again.
    if( !ChaosSocial.Instance.IsConnected(pType) || Account.Instance == null )
    {
      // Authentication failed, or the player decided to continue playing as a guest
      Options.SetActive( true      );      
      Analytics.TrackAppReady();
      Analytics.TrackView("main_menu");
    }
    else
    {
      this.OnLogin();
    }
  }

    
  private void OnLogin()
  {
    Debug.Log("LoginController.OnLogin()");

    // Stamps the account with the build's data version before anything else reads it.
    Account.Instance.DataVersion = DragonAcademyController.BuildDataVersion;
        
    Analytics.TrackLogin();
    
    // Load/initialize achievement tracker
    DragonAcademyController.AchievementTracker = new AchievementTracker();
    
    // Schedule new user dailies if this is a new user
    if( !DragonAcademyController.LocalAccountAtStartup)
    {
      LocalNotificationRegistry.ScheduleNewUserDailies();
    }
    
    if(DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH)
    {
      SceneTransition.LoadLevel("Home", false, false);
    }
    else
    {
      SceneTransition.LoadLevel("Quests", false, false);
    }

    // The opening background is disposed after the next scene load has been requested.
    OpeningBackground.Dispose();
    
    List<Experiment> experiments = ExperimentManager.GetExperiments();
    foreach (Experiment e in experiments)
    {
        // Logs each experiment with its group Id, or N/A when this store and account have no
        // group.
        ExperimentGroup eg = ExperimentManager.GetExperimentGroup(e.Id, DragonAcademyController.AppStore, Account.Instance);
        Logger.Log("Exp: " + e.Id + "/" + ((eg == null) ? "N/A" : eg.Id));
    }
    
    AdManager.InitInterstitialAd(null, null);
    AdManager.InitBannerAd(AdManager.BannerAdPosition.TOP);
  }
  
  public void OnSettingsPressed()
  {
    StartCoroutine( DialogManager.Instance.ShowSettingsDialog() );
  }
}
