/*
 * A persistent loading screen that moves between scenes through an intermediate "Transition"
 * scene. LoadLevel spawns it from a Resources prefab. Its Start coroutine clears caches,
 * optionally saves the account, waits for static data and then loads the target level, while
 * Update cycles egg animation frames. It removes itself when the load finishes; when
 * WaitForDispose is set, it stays until the static Dispose finds it by name and fades it out.
 */
using ClientSDK.Renrevel;
using UnityEngine;
using System.Collections;

public class SceneTransition : BaseScript
{ 
    public GameObject[] EggFrames;
    public Sprite       Background;

    private Camera _camera;
    private bool   _done;
    private int    _currentFrame;
    private float  _counter;
    private string _previousLevel = string.Empty;

    public string Level { get; set; }
    public bool WaitForDispose { get; set; }
    public bool SyncAccount { get; set; }

    public static void SwitchCampaign(string campaignId)
    {
        SwitchCampaign(DataCache.Find<Campaign>(campaignId));
    }
    
    public static void SwitchCampaign(Campaign campaign)
    {   
		// Campaign-specific state is reset only on an actual change, and the Quests scene is
		// loaded either way.
		if(campaign != null && QuestController.CurrentCampaign.Id != campaign.Id)
		{
			DataCache.Clear<Quest>();
			QuestController.CurrentCampaign = campaign;
			Analytics.TrackCampaignView(campaign.Id);
			QuestController.LastGame = null;
		}
        LoadLevel("Quests");
    }

	public static void LoadLevel(string level, bool wait = false, bool syncAccount = false)
	{
        DialogManager.AnywhereClosesBtn.gameObject.SetActive(false);
		GameObject prefab = Resources.Load("Prefabs/SceneTransition", typeof(GameObject)) as GameObject;
		GameObject go = Instantiate(prefab) as GameObject;
		// Dispose finds the instance by this exact name.
		go.name = "SceneTransition";
		SceneTransition st = go.GetComponent<SceneTransition>();
		st.Level = level;
		// Loads into Quests always wait for an explicit Dispose, whatever wait says.
		st.WaitForDispose = (level == "Quests") ? true : wait;
		st.SyncAccount = syncAccount;
	}
    
	public static void Dispose()
	{
		GameObject go = GameObject.Find("SceneTransition");
		if(go != null)
		{
			SceneTransition st = go.GetComponent<SceneTransition>();
			st.StartCoroutine(st.Clear());
		}
	}
    
    public void Awake()
    {
        // The object must survive the two LoadLevelAsync calls in Start, or the coroutine would
        // end with the old scene.
        DontDestroyOnLoad(gameObject);
        _camera = GetComponentInChildren<Camera>();
        transform.position = new Vector3(0,0, 800);
    }

    public IEnumerator Start()
    {
        // Recorded before leaving, because the scene checks below compare it with Level.
        _previousLevel = Application.loadedLevelName;
		yield return Application.LoadLevelAsync("Transition");
        yield return Resources.UnloadUnusedAssets();
        GlobalAudio.ClearCache();
        Analytics.FlushEvents(4);
		StaticData.ConditionallyRefresh();
        RuntimeTexturePicker.ForgetLoadedTextures();
		ExternalMapTexturePicker.ForgetLoadedMaps();

        if (DragonAcademyController.InternetAvailability == DragonAcademyController.NetworkStatus.ONLINE)
        {
            // The account is saved only when online and either syncing was requested or the move
            // is Game to Quests, Quests to Game, or Login to Quests.
            if(SyncAccount || IsSyncworthySceneChange())
            {
                if(Account.Instance != null)
                {
                    yield return StartCoroutine(AccountManager.Instance.Save());
                    SyncAccount = false;
                }
            }
        }
        
        yield return WaitUntil(delegate { return StaticData.HasData; });
        iTween.Stop();
        var loader = Application.LoadLevelAsync(Level);
        // This check must run before _previousLevel is cleared below.
        if(IsInterstitialAdSceneChange())
        {
            AdManager.EnableInterstitialAd();
        }
        _previousLevel = string.Empty;
        yield return loader;
		if(!WaitForDispose)
		{
        	yield return StartAndWaitFor(Clear());
		}
	}

    private bool IsInterstitialAdSceneChange()
    {
        return _previousLevel == "Game" && Level == "Quests";
    }

    private bool IsSyncworthySceneChange()
    {
        return (_previousLevel == "Game" && Level == "Quests")
            || (_previousLevel == "Quests" && Level == "Game")
            || (_previousLevel == "Login" && Level == "Quests");

    }

    public void Update()
    {
        float eggFrameRate = 0.2f;
        _counter += Time.deltaTime;
        if(_counter >= eggFrameRate)
        {
            // Example: with 3 frames, once the counter passes 0.2 s the frame goes from 2 to 0,
            // and leftover time carries into the next tick.
            _currentFrame = (_currentFrame + 1) % EggFrames.Length;
            _counter -= eggFrameRate;
            for(int i=0;i<EggFrames.Length;i++)
            {
                // Once Clear has set _done, every frame is hidden at the next tick.
                EggFrames[i].SetActive(i == _currentFrame && !_done);
            }
        }
    }

    public IEnumerator Clear()
    {
        _done = true;
        // Fades Background over 0.4 seconds, then destroys the whole object.
        yield return ScriptUtils.FadeOut(this, Background, 0.4f);
        Destroy(gameObject);
    }
}
