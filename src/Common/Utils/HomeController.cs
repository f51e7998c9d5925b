/*
 * Entry controller for the level scene, choosing behaviour from DragonAcademyController.Mode.
 * Playthrough mode queues every cached level id; editor mode builds a ProtoUI frame listing cached
 * levels with a refresh button; any other mode loads the Quests scene. Picking a level derives its
 * campaign from the level's HumanId and starts the game with the level's guide config.
 */
using System.Collections.Generic;
using ClientSDK.Renrevel;
using ChaosUnity.ProtoUI;
using UnityEngine;
using JsonFx.Json;

public class HomeController : MonoBehaviour {

    private Frame _uiFrame;
    private VerticalBox _levelList;

    public void Start () {

        ProtoUIManager.VirtualWidth = Screen.width;
        ProtoUIManager.VirtualHeight = Screen.height;

        // Overrides the full-size values just set, so the virtual size is half the screen with
        // integer division, e.g. 1920 by 1080 becomes 960 by 540.
        ProtoUIManager.VirtualWidth = Screen.width / 2;
        ProtoUIManager.VirtualHeight = Screen.height / 2;

        if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH) {
            // Levels are queued in the order the cache returns them.
            LevelConfig[] levels = DataCache.Find<LevelConfig>().ToArray();
            List<string> ids = new List<string>();
            foreach (LevelConfig level in levels) {
                ids.Add(level.Id);
            }
            PlaythroughController.StartPlaythrough(ids.ToArray(), DragonAcademyController.ScoreConfig);
        } else if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.EDITOR) {
            _uiFrame = new Frame();
            ProtoUIManager.AddFrame(_uiFrame);

            Label levelTitleLabel = new Label("Dragon Academy");
            _uiFrame.AddComponent(levelTitleLabel);

            TextButton refreshButton = new TextButton("Refresh List", RefreshLevels);
            _uiFrame.AddComponent(refreshButton);

            ScrollPanel levelsPanel = new ScrollPanel();
            _levelList = new VerticalBox();
            Label levelsLabel = new Label("Choose A Level");
            _uiFrame.AddComponent(levelsLabel);
            levelsPanel.AddComponent(_levelList);
            _uiFrame.AddComponent(levelsPanel);
            PopulateLevelListUI();
        } else {
            SceneTransition.LoadLevel("Quests");
        }
    }

    /// <summary>
    /// Replaces the cached levels with those read from the file system, then rebuilds the buttons.
    /// </summary>
    private void RefreshLevels(TextButton button) {
        DataCache.Clear<LevelConfig>();
        List<LevelConfig> levels = StaticData.LoadLevelsFromFileSystem();
        DataCache.Add<LevelConfig>(levels);
        PopulateLevelListUI();
    }

    private void PopulateLevelListUI() {
        // Cleared first so a refresh does not append duplicate buttons.
        _levelList.ClearComponents();

        foreach (LevelConfig level in DataCache.Find<LevelConfig>().ToArray()) {
            if (level == null)
                continue;
            TextButton<LevelConfig> start = new TextButton<LevelConfig>(level.HumanId, level, StartLevel);
            _levelList.AddComponent(start);
        }
    }

    private void StartLevel(LevelConfig level) {
			Debug.Log("**HomeController.StartLevel()");
        _uiFrame.Visible = false;

        // The player starts with the current dragon and an empty booster list.
        PlayerConfig playerConfig = new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, new BoosterType[0]);

        // Looked up by level id and passed straight to GameController.StartGame.
        BoardGuideConfig boardGuideConfig = DataCache.Find<BoardGuideConfig>(level.Id);
				Debug.Log("**** HomeController.Startlevel(). boardGuideConfig = " + boardGuideConfig);

		// Level ids are tied to campaigns, find it.
		string campaignId = level.HumanId;
		// The campaign id is the HumanId path without a leading "Data/" and without its final
		// segment. Example: "Data/forest/level3" gives "forest"; "level3" and "/level3" both give
		// "main".
		if (campaignId.StartsWith("Data/")) {
			campaignId = campaignId.Substring("Data/".Length);
		}
		int lastSlash = campaignId.LastIndexOf('/');
		if (lastSlash != -1) {
			campaignId = campaignId.Substring(0, lastSlash);
			if (string.IsNullOrEmpty(campaignId)) {
				campaignId = "main";
			}
		} else {
			campaignId = "main";
		}
		// Falls back to the "main" campaign when no campaign has the derived id.
		QuestController.SetCampaign(DataCache.Find<Campaign>(campaignId) ?? DataCache.Find<Campaign>("main"));

        OpeningBackground.Dispose();
        GameController.StartGame(DragonAcademyController.ScoreConfig, level, playerConfig, boardGuideConfig);
    }

    /// <summary>
    /// Hides the level picker before changing scene.
    /// </summary>
    private void OpenQuests(TextButton button) {
        _uiFrame.Visible = false;
        SceneTransition.LoadLevel("Quests");
    }

    private void OpenStory(TextButton button) {
        _uiFrame.Visible = false;
        SceneTransition.LoadLevel("Story");
    }
}
