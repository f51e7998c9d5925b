/*
 * Runs the startup scene: it shows the opening background and music and sets the ProtoUI virtual
 * size to half the screen. Debug builds then offer a Quest or Playthrough choice, while other
 * builds go straight to Quest mode. Either way the Init coroutine runs next. Init waits until the
 * internet status is known, builds the score table, waits for static data, reads the dragon config
 * JSON from Resources and then loads the Login scene.
 */
using System.Collections;
using ChaosUnity.ProtoUI;
using UnityEngine;

public class LaunchController : BaseScript
{
  public const string LEVEL_DATA_DIR = "Data/Levels";
  
  private Frame _uiFrame;
  private SpriteText _message;
  
  public void Awake()
  {
    _message = GetComponentInChildren<SpriteText>();
    _message.Text = string.Empty;
  }

  public IEnumerator Start()
  {
    OpeningBackground.ConditionallyInstantiate();
    OpeningBackground.Instance.PlayEgg( true );

    ProtoUIManager.VirtualWidth = Screen.width;
    ProtoUIManager.VirtualHeight = Screen.height;	

  	// These lines overwrite the pair above, so the virtual size in effect is half the screen, for
  	// example 1024x768 becomes 512x384.
  	ProtoUIManager.VirtualWidth = Screen.width / 2;
    ProtoUIManager.VirtualHeight = Screen.height / 2;	

    GlobalAudio.PlayMusic("Music_Opening_v2");
    
    // Only debug builds ask for a mode, and HandleMode carries on from the button press; release
    // builds set both mode fields themselves.
    if(UnityEngine.Debug.isDebugBuild)
    {
      _uiFrame = new Frame();
      
      VerticalBox modeBox = new VerticalBox();
        
      modeBox.AddComponent( new Label( "Choose Mode:" ) );
      modeBox.AddComponent( new TextButton<DragonAcademyController.ConfigMode> ( "Quest", DragonAcademyController.ConfigMode.QUEST, HandleMode ) );
      modeBox.AddComponent( new TextButton<DragonAcademyController.ConfigMode> ( "Playthrough", DragonAcademyController.ConfigMode.PLAYTHROUGH, HandleMode ) );
      
      _uiFrame.AddComponent( modeBox );
      
      ProtoUIManager.AddFrame( _uiFrame );
    }
    else
    {
      DragonAcademyController.Mode = DragonAcademyController.ConfigMode.QUEST;    
      Analytics.ConfigMode = DragonAcademyController.ConfigMode.QUEST;
      StartCoroutine(Init());
    }
    
    // Start ends at once; loading carries on in the Init coroutine that was started separately.
    yield break;
  }
  
  void HandleMode(DragonAcademyController.ConfigMode mode)
  {
    // The mode buttons are removed first, so Init runs once per choice.
    _uiFrame.ClearComponents();
    DragonAcademyController.Mode = mode;
    Analytics.ConfigMode = mode;
    StartCoroutine(Init());
  }
  
  void UpdateLoadingMessage(string resource)
  {
    _message.Text = string.Format("Loading {0}...", resource);
  }

  IEnumerator Init()
  {
	  // Checks once per frame; any known status, whether online or offline, lets loading continue.
	  while( DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.UNKNOWN )
	  {
		yield return null;
	  }
	  
    InitScoreConfig();
    yield return null;

    UpdateLoadingMessage("Data");
    StaticData.Init();
    // StaticData.Init only begins loading, so HasData is checked every frame until the data
    // arrives.
    while (!StaticData.HasData)
    {
      yield return null;
    }

    UpdateLoadingMessage("Achievements");
    yield return null;

    TextAsset dragonConfigAsset = Resources.Load("Config/DragonConfig", typeof(TextAsset)) as TextAsset;
    // The text asset must be present under Resources, because the `as` cast returns null when it
    // is missing and reading .text would then throw.
    DragonAcademyController.DragonConfig = ClientSDK.Utils.Json.GetObjectFromJson<DragonConfig>( dragonConfigAsset.text );
		
    UpdateLoadingMessage("Complete");

    yield return null;

    Analytics.TrackAppLaunched();

    SceneTransition.LoadLevel("Login", false, false);
  }

  private void InitScoreConfig()
  {
    ScoreConfig scoreConfig = new ScoreConfig();

    // Maps event names to points, for example a basic tile pop is worth 25 and a lock tile 15000.
    scoreConfig.ScoreMap["TILEPOP.BASIC"] = 25;
    scoreConfig.ScoreMap["TILEPOP.HBOMB"] = 125;
    scoreConfig.ScoreMap["TILEPOP.VBOMB"] = 125;
    scoreConfig.ScoreMap["TILEPOP.ABOMB"] = 250;
    scoreConfig.ScoreMap["TILEPOP.FBOMB"] = 500;
    scoreConfig.ScoreMap["TILEPOP.CHARM"] = 10000;
    scoreConfig.ScoreMap["TILEPOP.TIMEBOMB"] = 400;
    scoreConfig.ScoreMap["TILEPOP.LOCK"] = 15000;

    scoreConfig.ScoreMap["CELLPOP.CREEP"] = 25;
    scoreConfig.ScoreMap["CELLPOP.CAGE"] = 500;
    scoreConfig.ScoreMap["CELLPOP.GOO"] = 1000;
    scoreConfig.ScoreMap["CELLPOP.WALL"] = 150;

    scoreConfig.ScoreMap["SHUFFLE"] = 1000;

    DragonAcademyController.ScoreConfig = scoreConfig;
  }
}
