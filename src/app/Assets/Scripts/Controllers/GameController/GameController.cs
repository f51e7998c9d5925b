/*
 * Runs one match-three game session as a Unity component. Static entry points store the score,
 * level, player and board-guide configs, then load the game scene; Awake and the Start coroutine
 * read those statics to build the dragon, constraints and objectives, and then launch the hint,
 * input and time coroutines. Each action (swap, booster or dragon power) is wrapped in PreAction
 * and PostAction. PreAction sets the processing flag that blocks other input. PostAction
 * re-snapshots the grid, checks bombs, moves and time, and finds the next hint. The flags
 * _isPaused, _isAsleep, _isProcessing and _gameOver are shared by every loop and gate all player
 * input.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 108,114

/// <summary>
/// The root manager interface for a game session.
/// </summary>
public class GameController : UIScript
{
   /// <summary>
   /// Default duration between hints in seconds. 
   /// </summary>
   public const float DEFAULT_HINT_INTERVAL = 10.0f;
   
   /// <summary>
   /// Constant duration between hints in seconds.
   /// </summary>
   public const float CONSTANT_HINT_INTERVAL = 3.0f;
   
   /// <summary>
   /// Dialog color during board dimming.
   /// </summary>
   public Color DimColor = new Color(0.75f, 0.75f, 0.75f, 0.25f);
   
   /// <summary>
   /// Seconds of idle time before HintHighlighter shows the current hint. Reset to
   /// DEFAULT_HINT_INTERVAL in Awake and by ResetDefaultHintInterval; SetHintInterval can change it
   /// at any time.
   /// </summary>
   private float _hintInterval = DEFAULT_HINT_INTERVAL;   
   /// <summary>
   /// True on hi-res devices (see DetermineTapSelection). It picks the tap branch of UpdateInput
   /// over the drag branch.
   /// </summary>
   private bool _tapSelectionEnabled = false;
   /// <summary>
   /// These configs are static so that they survive the scene load started by StartGame or
   /// StartQuestMilestoneGame. The new scene's GameController reads them in Awake and Start, so
   /// they must be set before the load.
   /// </summary>
   public static ScoreConfig ScoreConfig { get; private set; }
   public static LevelConfig LevelConfig { get; private set; }
   public static int LevelIndex { get; private set; }
   public static PlayerConfig PlayerConfig { get; private set; }
   public static BoardGuideConfig BoardGuideConfig { get; private set; }
   public static Quest Quest { get; private set; }
   public static Milestone Milestone { get; private set; }
   public DragonData DragonData { get; private set; }
   public DragonMetadata DragonMetadata;
   public ScoreTracker ScoreTracker { get; private set; }
   public Grid Grid;
   public GameEventManager GameEventManager;
   public GameUIController UI;
   public EZScreenPlacement TopHUD;
   public Transform Frame;
   public GameObject DragonContainer;
   public DragonGlowEffect DragonGlow;
   public GameObject DragonGuideArrow;
   public GameObject BottomUIDimmer;
   public DragonController Dragon { get; set; }
   private GameObject _leaderboardModule;
   public GameObject SwapArrowsPrefab;
   private GameObject _swapArrows;
   /// <summary>
   /// Local position of the guide arrow, captured at the end of Start. ShowDragonGuideArrow resets
   /// the arrow to it before each tween so that ping-pong offsets never build up.
   /// </summary>
   private Vector3 _origDragonGuidePosition;   
   public GameObject GameWinEffect;
   public GameObject GameLoseEffect;
   public Transform DragonExitEffectPosition;
   public GameObject[] DragonExitEffectPrefabs;
   public Vector3 FamiliarOffset = new Vector3(0.0f, 50.0f, 0.0f);  
   public Vector3 FamiliarScale = new Vector3(1.4f, 1.4f, 1.0f);
   public GameObject LevelInfoDialogPrefab;
   public GameObject DragonSelectDialogPrefab;   
   public GameObject TimeBombExplosionPrefab;   
   public bool EnableTimeBonuses = false;
   
   /// <summary>
   /// True only while an ExecuteBooster coroutine is waiting for or applying a hammer or wand tap.
   /// It is reset in Awake so that a new session starts clear.
   /// </summary>
   public static bool BOOSTER_SELECTED;
   
   /// <summary>
   /// Cascade depth reached by the last ResolveGrid. FireMoveResolvedEvent reports it as DEPTH.
   /// </summary>
   private int _chainDepth = 0;   
   private bool _isPaused = false;
   private bool _isAsleep = false;
   /// <summary>
   /// Set by PreAction and cleared at the end of PostAction, so it spans one whole player action.
   /// While set, input, boosters, hints and the time-out check are ignored.
   /// </summary>
   private bool _isProcessing = false;   
   /// <summary>
   /// True while the player has picked a first tile and not yet a second. HintHighlighter stays
   /// quiet in that state.
   /// </summary>
   private bool _isTileSelected = false;
   private bool _isDimmed = false;
   private bool _gameOver = false;
   private bool _initialized = false;
   private string _gameId = null;
   /// <summary>
   /// This is assigned in TimeMonitor but nothing in this class reads it back. Elapsed time comes
   /// from _accumulatedTime instead.
   /// </summary>
   private DateTime _resumeTime = DateTime.Now;   
   /// <summary>
   /// Move picked at random from _availableMoves for the hint. It is null while an action runs
   /// (PreAction clears it) and when no moves exist. Both HintHighlighter and AutoPlayer wait while
   /// it is null.
   /// </summary>
   private PlayerMove _hintMove = null;
   /// <summary>
   /// Lets HintHighlighter skip the interval wait once. ResetDefaultHintInterval sets it, and the
   /// highlighter clears it after showing the hint.
   /// </summary>
   private bool _forceHint = false;
   /// <summary>
   /// When non-null, only these grid positions can be selected by UpdateInput. ClearRestrictedMoves
   /// resets it to null after each valid move.
   /// </summary>
   public List<GridPosition> _restrictedMovePositions = null;
   private PlayerMove[] _availableMoves;   
   /// <summary>
   /// Seconds of unpaused, awake play, summed per frame by TimeTracker. TimeMonitor floors it into
   /// Constraints.ElapsedTime.
   /// </summary>
   private double _accumulatedTime = 0.0f;
   public GridSnapshot InitialGridSnapshot { get; private set; }
   public GridSnapshot CurrentGridSnapshot { get; private set; }
   public GridSnapshot PreviousGridSnapshot { get; private set; }
   /// <summary>
   /// Set only when the bonus round actually does something: fires dragon power, spends remaining
   /// moves or time, or pops leftover special tiles. A round that finds nothing to do leaves it
   /// false, so a later call can still run.
   /// </summary>
   private bool _hasExecutedBonusRound = false;
   public bool IsQuestMode { get; private set; }
   /// <summary>
   /// Charge toward the dragon power. It stays between 0 and DragonPowerThreshold through
   /// IncrementDragonPower, FillDragonPower, AlmostFillDragonPower and ResetDragonPower.
   /// </summary>
   private int _dragonPower = 0;
   
   /// <summary>
   /// Starts a free (non-quest) game. It clears Quest and Milestone and does not touch LevelIndex,
   /// so a value from an earlier quest game remains. The scene load happens after every static is
   /// set.
   /// </summary>
   public static void StartGame(ScoreConfig scoreConfig, LevelConfig level, PlayerConfig playerConfig, BoardGuideConfig boardGuideConfig)
   {
      ScoreConfig = scoreConfig;
      LevelConfig = level;
      PlayerConfig = playerConfig;
      BoardGuideConfig = boardGuideConfig;
      Quest = null;
      Milestone = null;
      SceneTransition.LoadLevel("Game", true, false);
      StartGameBackgroundMusic();
   }
   
   /// <summary>
   /// Starts the player's last unlocked quest at its last active milestone. The board guide is
   /// looked up under the id "1-1" and dropped when it is disabled, the same rule
   /// ShowLevelInfoDialog applies.
   /// </summary>
   public static void JumpToFirstBoard()
   {
      Quest = QuestUtils.GetLastUnlockedQuest();
      Milestone = QuestUtils.GetLastActiveMilestone();
      
      BoardGuideConfig config = ClientSDK.Renrevel.DataCache.Find<BoardGuideConfig>("1-1");
      if (config != null && !config.Enabled)
      {
         config = null;
      }
      
      // The current dragon is used with a null start-booster list, so ExecuteStartBoosters does
      // nothing for this game.
      StartQuestMilestoneGame(DragonAcademyController.ScoreConfig, new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, null), config, Milestone);
   }
   
   /// <summary>
   /// Quest entry point. Level, quest and LevelIndex all come from the milestone, which must be
   /// non-null. The main-campaign unlock lookup in HandleGameOver later reads LevelIndex.
   /// </summary>
   public static void StartQuestMilestoneGame(ScoreConfig scoreConfig, PlayerConfig playerConfig, BoardGuideConfig boardGuideConfig, Milestone milestone)
   {
      ScoreConfig = scoreConfig;
      LevelConfig = milestone.Level;
      PlayerConfig = playerConfig;
      BoardGuideConfig = boardGuideConfig;
      Quest = milestone.Quest;
      Milestone = milestone;
      LevelIndex = milestone.CampaignLevelNumber;
      SceneTransition.LoadLevel("Game", true, false);
      StartGameBackgroundMusic();
   }
      
   public static void StartGameBackgroundMusic()
   {
      GlobalAudio.PlayMusic("Music_Gameplay");
   }

   /// <summary>
   /// Hi-res devices use tap-to-select; all other devices use press-and-drag. See the two branches
   /// of UpdateInput.
   /// </summary>
   private Boolean DetermineTapSelection()
   {
      return PlatformUtils.OnHiResDevice();
   }
   
   /// <summary>
   /// Runs before Start. It builds the score tracker and dragon from the statics set by the start
   /// methods, so PlayerConfig and ScoreConfig must be non-null when the scene loads.
   /// </summary>
   public void Awake()
   {
      // Quest mode controls life spending, the leaderboard, board guides and the campaign branch
      // of HandleGameOver.
      IsQuestMode = DragonAcademyController.Mode == DragonAcademyController.ConfigMode.QUEST;
      
      Analytics.GameId = Analytics.UniqueId();
      _hintInterval = DEFAULT_HINT_INTERVAL;
      _tapSelectionEnabled = DetermineTapSelection();
      Analytics.ActiveMilestone = GameController.Milestone;
      BOOSTER_SELECTED = false;
      
      DialogManager.EnableAnywhereCloses();
      
      Debug.Log(Screen.orientation + " " + AspectRatios.GetAspectRatio());
      
      // Load score tracker
      ScoreTracker = new ScoreTracker(ScoreConfig);
      
      // The dragon's id selects its metadata; RuneFaction from that metadata later drives
      // bonus-round pops and the win exit effect.
      DragonData = PlayerConfig.DragonData;
      DragonMetadata = DragonAcademyController.DragonConfig.GetDragonMetadata(DragonData.DragonId);
      
      GameObject prefab = DragonConfig.GetDragonPrefab(DragonData);
      Dragon = ScriptUtils.CreateObject<DragonController>(this, prefab, DragonContainer);
      
      // Dragon power may charge and treats are on from the start. ExecuteDragonPower and
      // ExecuteBonusRound switch these off while they run.
      this.IsDragonPowerIncrementable = true;
      this.AreTreatsEnabled = true;
      
      // Only dragons that supply their own glow prefab get one. The existing children of
      // DragonGlow are destroyed first so that one glow shows at a time.
      if (Dragon.DragonGlowPrefab != null)
      {
         foreach (Transform child in DragonGlow.transform)
         {
            Destroy(child.gameObject);
         }
         
         GameObject glow = ScriptUtils.CreateObject(this, Dragon.DragonGlowPrefab, DragonGlow.gameObject);
         DragonGlow.glow = glow.GetComponent<ParticleSystem>();
         // Takes only the first child's particle system as the secondary glow; the break stops
         // after one child.
         foreach (Transform child in glow.transform)
         {
            DragonGlow.glowChild = child.GetComponent<ParticleSystem>();
            break;
         }
         
         DragonGlow.Enable(false);
      }
   }

   /// <summary>
   /// Off until Start turns it on; a board guide config may override it in CheckBoardGuide.
   /// HideHints turns it off, and HintHighlighter and HighlightMove both check it.
   /// </summary>
   public bool HintEnabled { get; set; }
   
   public Objectives Objectives { get; private set; }  
   
   public Constraints Constraints { get; private set; }   
   
   /// <summary>
   /// Copies the given array into a list, so later changes to the caller's array do not affect
   /// input filtering.
   /// </summary>
   public GridPosition[] RestrictedMovePositions
   {
      set
      {
        _restrictedMovePositions = new List<GridPosition>(value);
      }
   }
   
   /// <summary>
   /// Purchased and earned moves go to separate counters, but both fire MOVESADDED with COUNT equal
   /// to the moves added. Which moves-remaining total includes them is decided inside Constraints.
   /// </summary>
   public void AddPurchasedMoves(int moves)
   {
      Constraints.MovesPurchased += moves;
      
      Dictionary<string, int> props = new Dictionary<string, int>() { { "COUNT", moves } };
      GameEventManager.FireEvent(new GameEvent(GameEventType.MOVESADDED, props));
   }
   
   public void AddEarnedMoves(int moves)
   {
      Constraints.MovesEarned += moves;
      
      Dictionary<string, int> props = new Dictionary<string, int>() { { "COUNT", moves } };
      GameEventManager.FireEvent(new GameEvent(GameEventType.MOVESADDED, props));
   }
   
   public void AddPurchasedTime(int seconds)
   {
      Constraints.TimePurchased += seconds;
      
      Dictionary<string, int> props = new Dictionary<string, int>() { { "COUNT", seconds } };
      GameEventManager.FireEvent(new GameEvent(GameEventType.TIMEADDED, props));
   }
   
   public void AddEarnedTime(int seconds)
   {
      Constraints.TimeEarned += seconds;
      
      Dictionary<string, int> props = new Dictionary<string, int>() { { "COUNT", seconds } };
      GameEventManager.FireEvent(new GameEvent(GameEventType.TIMEADDED, props));
   }
   
   /// <summary>
   /// Runs as a coroutine. It stays paused until setup ends, then starts the play loops and
   /// resolves any matches already on the board. The order matters: the grid must be initialized
   /// before snapshots, objectives and handlers are made, and the handlers must be registered
   /// before GAMESTART fires so that score and stats trackers see it.
   /// </summary>
   public System.Collections.IEnumerator Start()
   {
      // Blocks OnPlayerMove, OnDragonPower and boosters until every coroutine is running.
      _isPaused = true;
      
      // wait for grid to be initialized
      yield return null;
      // In quest mode entering a level costs a life, saved at once. HandleGameOver gives one back
      // on a win.
      if (IsQuestMode)
      {
         Account.Instance.PrivateData.ExpendLife();
         Account.SaveLocal();
         
         CreateLeaderboard();
      }
      
      // Grid setup finishes over one or more frames, so this waits for it before reading any cell
      // state.
      while (!Grid.Initialized)
      {
         yield return null;
      }
      
      InitialGridSnapshot = Grid.GetSnapshot();
      PreviousGridSnapshot = InitialGridSnapshot;
      CurrentGridSnapshot = InitialGridSnapshot;
      
      // Constraints and Objectives are built only here, after the grid exists. Methods that use
      // them must not run before Start gets this far.
      Constraints = new Constraints(LevelConfig.Constraints);
      Objectives = new Objectives(LevelConfig.Objectives, Grid, ScoreTracker);
      
      // Achievement tracking, scoring and stat counting all listen to the same event stream, so
      // every FireEvent below reaches all three.
      GameEventManager.AddGameEventHandler(new GameEventHandler(DragonAcademyController.AchievementTracker.HandleGameEvent));
      GameEventManager.AddGameEventHandler(new GameEventHandler(ScoreTracker.HandleGameEvent));
      GameEventStatCounterProxy proxy = new GameEventStatCounterProxy();
      GameEventManager.AddGameEventHandler(new GameEventHandler(proxy.HandleGameEvent));
      
      // Fires after the handlers are registered so that each listener gets the start event.
      FireGameStartEvent();
      UI.ConfigureObjectives(Objectives);
      
      // Moves and scales the familiar sprite relative to its prefab position. The offset is added,
      // so it assumes this runs once per dragon instance.
      if ((Dragon != null) && (Dragon.DragonVAF != null))
      {
         Dragon.DragonVAF.FamiliarRenderer.transform.position += FamiliarOffset;
         Dragon.DragonVAF.FamiliarRenderer.transform.localScale = FamiliarScale;
      }
      
      if (IsQuestMode)
      {
         MilestoneResult milestoneHistory = Account.Instance.PrivateData.CampaignHistory.GetMilestoneResult(Milestone);
         Analytics.TrackLevelStarted(PlayerConfig, Objectives, Constraints, milestoneHistory);
         Analytics.FlushEvents();
      }
      
      // Removes the scene-load transition only after all setup above is complete.
      SceneTransition.Dispose();

      // May also change HintEnabled. The objectives dialog is skipped when a guide runs.
      IsBoardGuideEnabled = CheckBoardGuide();
      
      // Show level objectives dialog
      if (!IsBoardGuideEnabled)
      {
         yield return StartAndWaitFor(UI.ShowLevelObjectivesDialog(Objectives));
      }      
      
      DialogManager.DisableAnywhereCloses();

      // Start boosters come from PlayerConfig and are applied before the gift box and before play
      // begins.
      yield return StartAndWaitFor(ExecuteStartBoosters(PlayerConfig.StartBoosters));
      InitializeGiftBox();
      
      // Start game
      HintEnabled = true;
      // Each of these loops exits on its own when _gameOver becomes true.
      StartCoroutine(HintHighlighter());      
      StartCoroutine(GridInputHandler());
      StartCoroutine(TimeMonitor());
      if (DragonAcademyController.IsAutoPlayEnabled)
      {
         StartCoroutine(AutoPlayer());
      }
      // Unpausing here lets the input loop act. CheckGrid then runs as a normal action (PreAction,
      // ResolveGrid at depth 0, PostAction), which also computes the first hint.
      _initialized = true;
      _isPaused = false;
      // CheckGrid's PostAction can end the game if no moves remain after reshuffling.
      yield return StartAndWaitFor(CheckGrid());
      
      DragonGlow.Enable(true);
      UpdateDragonGlow();
      UI.UpdateUI();
      _origDragonGuidePosition = DragonGuideArrow.transform.localPosition;
      
      // If no earlier result exists in quest mode, a result is seeded from campaign history so
      // that QuestController has current stars before this game ends. Stars fall back to 0 when
      // the milestone has no record.
      QuestController.LastGameResults lastResults = QuestController.LastGame;
      if (lastResults == null && IsQuestMode)
      {
         lastResults = new QuestController.LastGameResults();
         lastResults.QuestIndex = Quest.QuestIndex;
         lastResults.PrevFurthestQuestIndex = Account.Instance.PrivateData.CampaignHistory.CurrentQuestIndex;
         lastResults.MilestoneIndex = Milestone.MilestoneIndex;
         lastResults.PrevFurthestMilestoneIndex = Account.Instance.PrivateData.CampaignHistory.CurrentMilestoneIndex;
         
         CampaignHistory campaign = Account.Instance.PrivateData.CampaignHistory;
         MilestoneResult milestone = campaign.GetMilestoneResult(LevelConfig.Milestone);
         if (milestone != null)
         {
            lastResults.CurrentStars = milestone.StarsEarned;
         }
         else
         {
            lastResults.CurrentStars = 0;
         }
         
         QuestController.LastGame = lastResults;
      }
   }
   
   /// <summary>
   /// Loads the leaderboard prefab from Resources, parents it under this object at a fixed local
   /// position, and shows the top 3 scores for the current milestone under a title like "Level 7
   /// High Scores".
   /// </summary>
   private void CreateLeaderboard()
   {
      UnityEngine.Object prefab = Resources.Load("Prefabs/LeaderboardModule", typeof(GameObject));
      _leaderboardModule = (GameObject)Instantiate(prefab);
        _leaderboardModule.name = "Leaderboard";
      _leaderboardModule.transform.parent = transform;
      _leaderboardModule.transform.localScale = Vector3.one;
      _leaderboardModule.transform.localPosition = new Vector3(-977f, 515f, 1f);

      LeaderboardModule lb = _leaderboardModule.GetComponent<LeaderboardModule>();
      lb.TitleText.transform.localPosition = new Vector3(23f, lb.TitleText.transform.localPosition.y, lb.TitleText.transform.localPosition.z);
      var level = GameController.LevelConfig.Milestone.CampaignLevelNumber;

      lb.Init("Level " + level + " High Scores", GameController.LevelConfig.Milestone, 3, false);
   }
   
   public bool IsBoardGuideEnabled { get; private set; }
   /// <summary>
   /// Decides whether a board guide runs and switches BoardGuideManager to match. Non-quest games
   /// never use one. The guide also turns off when tutorials are globally off, no config exists for
   /// this level id, the main campaign is on level 11 with a current dragon not named "Melty", the
   /// level comes before the last active milestone, or the milestone was tried before.
   /// </summary>
   private bool CheckBoardGuide()
   {
      if (!IsQuestMode)
      {
         return false;
      }
      
      // Discards whatever guide config the start method passed in. From here on, only the cache
      // lookup below can supply one.
      BoardGuideConfig = null;      
      if (BoardGuideManager.TUTORIAL_ENABLED)
      {
         BoardGuideConfig = ClientSDK.Renrevel.DataCache.Find<BoardGuideConfig>(LevelConfig.Id);
      }
      
      if (QuestController.CurrentCampaign.Id == "main" && Milestone.CampaignLevelNumber == 11 && Account.Instance.PrivateData.CurrentDragon.Name != "Melty")
      {
         BoardGuideManager.Instance.Disable();
         return false;
      }
      
      if (BoardGuideConfig == null)
      {
         BoardGuideManager.Instance.Disable();
         return false;
      }
      
      // Example: with last active milestone at level 12, replaying level 9 disables the guide, as
      // does a second attempt at level 12.
      if (
            LevelConfig.Milestone.CampaignLevelNumber < QuestUtils.GetLastActiveMilestone().CampaignLevelNumber ||
            QuestUtils.HasAttemptedMilestone(Milestone))
      {
         BoardGuideManager.Instance.Disable();
         return false;
      }
      
      // The config's own Enabled flag controls the guide, and the config may also switch hints
      // off.
      if (BoardGuideConfig.Enabled)
      {
         BoardGuideManager.Instance.Enable();
      }
      else
      {
         BoardGuideManager.Instance.Disable();
      }
      
      HintEnabled = BoardGuideConfig.HintEnabled;
      return BoardGuideConfig.Enabled;
   }
   
   /// <summary>
   /// Each listed booster runs only if the account still owns at least one; a null list just waits
   /// one frame. Boosters run one after another, so each sees the board left by the previous one.
   /// </summary>
   private IEnumerator ExecuteStartBoosters(BoosterType[] boosters)
   {
      if (boosters != null)
      {
         foreach (BoosterType booster in boosters)
         {
            if (Account.Instance.PrivateData.GetBoosterCount(booster) > 0)
            {
               yield return StartAndWaitFor(ExecuteStartBooster(booster));
            }
         }
      }
      else
      {
         yield return null;
      }
   }
   
   /// <summary>
   /// Basic tiles whose cells allow movement. Boosters and the gift box place special tiles only on
   /// these cells.
   /// </summary>
   private List<GridCell> GetMoveableBasicTiles()
   {
      List<GridCell> cells = new List<GridCell>();
      
      GridCell[] basic = Grid.GetCellsByTileType(TileType.BASIC);
      foreach (GridCell cell in basic)
      {
         if (cell.IsTileMovementAllowed)
         {
            cells.Add(cell);
         }
      }
      
      return cells;
   }
   
   /// <summary>
   /// Applies one start booster. The booster is counted, spent and reported only when it was
   /// actually applied. Rainbow needs at least one movable basic tile and eggs needs at least
   /// three.
   /// </summary>
   private IEnumerator ExecuteStartBooster(BoosterType booster)
   {
      bool executed = false;
      switch (booster)
      {
         case BoosterType.RAINBOW:
            List<GridCell> cells = GetMoveableBasicTiles();
            if (cells.Count > 0)
            {
               // Swaps one random movable basic tile for a faction bomb tile.
               GridCell cell = cells[Utils.Random.Next(cells.Count)];
               cell.DestroyTile();
               cell.Tile = Grid.CreateFactionBombTile(cell);
               cell.Tile.Show();
               executed = true;
            }
            break;
         case BoosterType.EGGS:
            List<GridCell> eggCells = GetMoveableBasicTiles();
            // Eggs need three distinct cells: each chosen cell is taken out of the list before the
            // next pick. The third cell does not need removing because nothing is picked after it.
            if (eggCells.Count >= 3)
            {
               GridCell cell = eggCells[Utils.Random.Next(eggCells.Count)];
               GameFaction faction = cell.Tile.Faction;
               cell.DestroyTile();
               cell.Tile = Grid.CreateHorizontalBombTile(faction, cell);
               cell.Tile.Show();
               // Each egg keeps the faction of the tile it replaces. Horizontal, vertical and area
               // bombs are placed in that order.
               eggCells.Remove(cell);
               
               cell = eggCells[Utils.Random.Next(eggCells.Count)];
               faction = cell.Tile.Faction;
               cell.DestroyTile();
               cell.Tile = Grid.CreateVerticalBombTile(faction, cell);
               cell.Tile.Show();
               eggCells.Remove(cell);
               
               cell = eggCells[Utils.Random.Next(eggCells.Count)];
               faction = cell.Tile.Faction;
               cell.DestroyTile();
               cell.Tile = Grid.CreateAreaBombTile(faction, cell);
               cell.Tile.Show();
               executed = true;
            }
            break;
         // Dragon power needs no board space, so it always succeeds and fills the meter at once.
         case BoosterType.DRAGON_POWER:
            FillDragonPower();
            executed = true;
            break;
      }
      
      // The booster is spent here, before any save; a later Account.SaveLocal in the session
      // stores the change.
      if (executed)
      {
         Analytics.TrackBoosterUsed(booster);
         Account.Instance.PrivateData.ExpendBooster(booster);
         
         Dictionary<string, int> props = new Dictionary<string, int>() { { booster.ToString(), 1 } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTERUSED, props));
      }
      
      yield break;
   }
   
   /// <summary>
   /// Uses up one gift box, if the account has one, to place a gift tile on a random movable basic
   /// cell. When no movable basic tile exists, the box is kept.
   /// </summary>
   private void InitializeGiftBox()
   {
      if (Account.Instance.PrivateData.GiftBoxes < 1)
      {
         return;
      }
      
      List<GridCell> cells = GetMoveableBasicTiles();
      if (cells.Count > 0)
      {
         GridCell cell = cells[Utils.Random.Next(cells.Count)];
         cell.DestroyTile();
         cell.Tile = Grid.CreateGiftTile(cell);
         cell.Tile.Show();
         Account.Instance.PrivateData.UseGiftBox();
      }
   }
   
   /// <summary>
   /// Gets the move list (reshuffling if needed) through CheckAvailableMoves and picks a random
   /// move as the new hint. If even the reshuffle leaves no moves, it runs the bonus round and ends
   /// the game; the win depends on the end objectives.
   /// </summary>
   private IEnumerator UpdateAvailableMoves()
   {      
      IAsyncRoutine<PlayerMove[]> moveCheck = new AsyncRoutine<PlayerMove[]>(CheckAvailableMoves());
      yield return StartAndWaitFor(moveCheck);            
      _availableMoves = moveCheck.Value;
      _hintMove = null;
      
      // A move is chosen only when one exists, so _hintMove stays null after a failed reshuffle.
      if (_availableMoves.Length > 0)
      {       
         // Show hints on the available moves
         _hintMove = _availableMoves[Utils.Random.Next(_availableMoves.Length)];
      }
      else
      {
         // Execute bonus round before end game
         _isPaused = true;
         yield return StartAndWaitFor(ExecuteBonusRound());
         EndGame(Objectives.AreEndObjectivesComplete);
         _isPaused = false;
      }   
   }
   
   /// <summary>
   /// Triggers the specific dragon power.
   /// </summary>
   public void OnDragonPower()
   {
      // Ignored while paused, asleep, processing or after game over. ExecuteDragonPower checks
      // again when it runs.
      if (_gameOver || _isPaused || _isAsleep || _isProcessing)
      {
         return;
      }
      
      // StartCoroutine runs the coroutine at once up to its first yield, so only exceptions thrown
      // before that point are caught here. They are logged and shown as an error dialog.
      try
      {
         StartCoroutine(ExecuteDragonPower());
      }
      catch (Exception x)
      {
         Debug.LogException(x);
         StartCoroutine(DialogManager.Instance.ShowErrorMessage("Quests"));
      }
   }
   
   /// <summary>
   /// Triggers a player move.
   /// </summary>
   /// <param name="move">The player's move.</param>
   public void OnPlayerMove(PlayerMove move)
   {
      // Same gate as OnDragonPower. Once ExecutePlayerMove starts, PreAction sets _isProcessing at
      // once and blocks further moves.
      if (_gameOver || _isPaused || _isAsleep || _isProcessing)
      {
         return;
      }
      
      try
      {
         StartCoroutine(ExecutePlayerMove(move));
      }
      catch (Exception x)
      {
         Debug.LogException(x);
         StartCoroutine(DialogManager.Instance.ShowErrorMessage("Quests"));
      }
   }

   public void OnHammerBooster()
   {
      HandleBoosterClick(BoosterType.HAMMER);
   }
   
   public void OnWandBooster()
   {
      HandleBoosterClick(BoosterType.WAND);
   }
   
   /// <summary>
   /// Booster buttons act only when the game is idle and the board guide allows this booster. An
   /// owned booster is armed; otherwise the purchase dialog opens.
   /// </summary>
   private void HandleBoosterClick(BoosterType type)
   { 
      if (!_gameOver && !_isPaused && !_isAsleep && !_isProcessing && UI.IsValidForGuides(type))
      {
         if (Account.Instance.PrivateData.GetBoosterCount(type) > 0)
         {
           if (type == BoosterType.WAND)
           {
              GlobalAudio.Play("Magic_Wand_Select");
           }
          
           if (type == BoosterType.HAMMER)
           {
              GlobalAudio.Play("Hammer_Booster_Tap");  
          }
          
           try
           {
              StartCoroutine(ExecuteBooster(type));
           }
           catch (Exception x)
           {
              Debug.LogException(x);
              StartCoroutine(DialogManager.Instance.ShowErrorMessage("Quests"));
           }
         }
         else
         {
            try
            {
               StartCoroutine(BuyBooster(type));
            }
            catch (Exception x)
            {
               Debug.LogException(x);
               StartCoroutine(DialogManager.Instance.ShowErrorMessage("Quests"));
            }
         }
      }
   }
   
   /// <summary>
   /// Only hammer and wand map to a product; any other booster returns at once. The game stays
   /// paused while the dialog is open. On OK the purchase and the added quantity are both fired as
   /// events, the product is granted and saved, and the buttons are refreshed.
   /// </summary>
   private IEnumerator BuyBooster(BoosterType type)
   {
      ProductId pid = ProductId.NONE;
      switch (type)
      {
      case BoosterType.HAMMER:
         pid = ProductId.RUNIC_HAMMER;
         break;
      case BoosterType.WAND:
         pid = ProductId.RAINBOW_WAND;
         break;
      }
      
      if (pid == ProductId.NONE)
      {
         yield break;
      }
      
      // Pausing keeps the timer and input loops from acting while the dialog is up.
      _isPaused = true;
      
      Product product = Product.GetProduct(pid);
      
      IAsyncRoutine<ItemUnlockDialog.Response> buyBoosterDialog = DialogManager.Instance.ShowUnlockItem(product);
      yield return StartAndWaitFor(buyBoosterDialog);
      ItemUnlockDialog.Response buyResult = buyBoosterDialog.Value;
      if (buyResult == ItemUnlockDialog.Response.OK)
      {
         Dictionary<string, int> props = new Dictionary<string, int>() { { pid.ToString(), 1 } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.PRODUCTPURCHASED, props));
         
         props = new Dictionary<string, int>() { { type.ToString(), product.Quantity } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTERADDED, props));
         
         ProductPurchaser.RewardProductOnClient(product);
         Account.SaveLocal();
         UI.UpdateBoosterButtonStates();
      }
      
      _isPaused = false;
   }
   
   /// <summary>
   /// Starts every action. It marks the game as processing, undims the board, stops the hint tween
   /// on both hint tiles and clears the hint. PostAction must follow to clear _isProcessing again.
   /// </summary>
   private void PreAction()
   {
      _isProcessing = true;
      
      if (_isDimmed)
      {
         UndimGrid();
      }
      ClearHintHighlight();
      _hintMove = null;
   }
   
   /// <summary>
   /// Ends every action. The order is fixed: snapshot, immediate-objective bonus round, expired
   /// bombs, move limit, then a new hint unless the game ended on the way. _isProcessing is cleared
   /// only at the very end.
   /// </summary>
   private IEnumerator PostAction()
   {
      // Previous and current snapshots move one step, so CurrentGridSnapshot always holds the
      // board after the last action.
      UpdateGridSnapshots();
      
      // post clear
      if (Objectives.HasImmediateObjectives && Objectives.AreImmediateObjectivesComplete)
      {
         // Execute bonus round
         _isPaused = true;
         yield return StartAndWaitFor(ExecuteBonusRound());
         _isPaused = false;
      }
      

      // Expired bombs explode first, then end conditions are checked as a bomb loss, which can
      // lead to the buy-more-moves offer.
      if (CheckTimeBombs())
      {
         yield return StartAndWaitFor(ProcessExpiredTimeBombs());
         yield return StartAndWaitFor(CheckEndGameConditions(LossCondition.bombs));
      }
      
      // With moves used up, the game is checked as a moves loss. CheckEndGameConditions returns at
      // once if the bomb check above already ended the game.
      if (CheckMoveLimit())
      {
         yield return StartAndWaitFor(CheckEndGameConditions(LossCondition.moves));
      }

      // After game over no new hint is computed, which would otherwise start a reshuffle.
      if (!_gameOver)
      {
         yield return StartAndWaitFor(UpdateAvailableMoves());
      }
      
      _isProcessing = false;
   }
   
   /// <summary>
   /// Chooses between winning and offering a continue for the given loss cause. Every path that
   /// completes the objectives runs the bonus round first, so leftover moves and specials score
   /// before EndGame. The game stays paused throughout.
   /// </summary>
   private IEnumerator CheckEndGameConditions(LossCondition condition)
   {
      if (_gameOver)
      {
         yield break;
      }
      
      _isPaused = true;
      
      // Check end conditions
      if (Objectives.HasImmediateObjectives)
      {
         // With immediate objectives complete, the bonus round may also complete the end
         // objectives. Otherwise the player is offered a continue.
         if (Objectives.AreImmediateObjectivesComplete)
         {
            // Execute bonus round before end game
            yield return StartAndWaitFor(ExecuteBonusRound());
            if (Objectives.AreEndObjectivesComplete)
            {
               EndGame(true);
            }
            else
            {
               yield return StartAndWaitFor(PromptPlayerToContinue(condition));
            }
         }
         else
         {
            yield return StartAndWaitFor(PromptPlayerToContinue(condition));
         }
      }
      else if (Objectives.AreEndObjectivesComplete)
      {
         yield return StartAndWaitFor(ExecuteBonusRound());
         EndGame(true);
      }
      else
      {         
         // No objectives are complete yet. The bonus round runs anyway, since its pops can still
         // finish them.
         yield return StartAndWaitFor(ExecuteBonusRound());
         if (Objectives.AreEndObjectivesComplete)
         {
            EndGame(true);
         }
         else
         {
            yield return StartAndWaitFor(PromptPlayerToContinue(condition));   
         }
      }
      
      _isPaused = false;
   }
   
   /// <summary>
   /// Offers a paid continue after a loss. A bonus product can be attached on a milestone never
   /// completed and never paid for, once the attempt count reaches the configured number of losses.
   /// Example: with NumberOfLosses 3, the bonus appears from the third recorded attempt on.
   /// Auto-play ends the game without asking.
   /// </summary>
   private IEnumerator PromptPlayerToContinue(LossCondition lossCondition)
   {
      if (lossCondition == LossCondition.none)
      {
         yield break;
      }
      
      ProductId bonus = ProductId.NONE;
      MilestoneResult ms = Milestone == null ? null : QuestUtils.GetMilestoneResult(Milestone);
      var completionCount = ms == null ? 0 : ms.CompletionCount;
      var attemptCount = ms == null ? 0 : ms.AttemptCount;
      var purchaseMade = ms == null ? false : ms.PurchasesMade; 

      // The configured product id is compared with the integer values of ProductId. An id with no
      // matching member leaves the bonus at NONE.
      if (completionCount == 0 && StaticData.BONUS_IAP.NumberOfLosses >= 0 && !purchaseMade && attemptCount >= StaticData.BONUS_IAP.NumberOfLosses && StaticData.BONUS_IAP.ProductId.ToLower() != "none")
      {
         int productId = int.Parse(StaticData.BONUS_IAP.ProductId);
         foreach (ProductId item in Enum.GetValues(typeof(ProductId)))
         {
            if ((int)item == productId)
            {
               bonus = (ProductId)productId;
               break;
            }
         }
      }
      
      // Auto-play must never block on a dialog, so the loss is final.
      if (DragonAcademyController.IsAutoPlayEnabled)
      {
         EndGame(false);
         yield break;
      }
      
      // The player's choice is tracked as a view named after the loss cause, for example
      // out_of_moves with the response in lower case.
      IAsyncRoutine<OutOfMovesDialog.Response> oomDialog = DialogManager.Instance.ShowOutOfMovesDialog(lossCondition, this, bonus);
      yield return StartAndWaitFor(oomDialog);
      
      Analytics.TrackView("out_of_" + lossCondition.ToString().ToLower(), oomDialog.Value.ToString().ToLower());
      
      if (oomDialog.Value == OutOfMovesDialog.Response.END_GAME)
      {
         EndGame(false);
      }
      else if (oomDialog.Value == OutOfMovesDialog.Response.PLAY_ON)
      {
         ProductId product = ProductId.NONE;
         string title = string.Empty;
         string message = string.Empty;
         switch (lossCondition)
         {
            case LossCondition.bombs:
               product = ProductId.BOMBSWEEPER;
               title = "Purchase Bomb Squad";
               message = "Add 5 more moves to your bombs!";
               break;
            case LossCondition.moves:
               product = ProductId.FIVE_MOVES;
               title = "Purchase Extra Moves";
               message = "Clear out the board by adding 5 additional moves to your game!";
               break;
            case LossCondition.time:
               product = ProductId.FIFTEEN_SECONDS;
               title = "Purchase Extra Time";
               message = "Clear out the board by adding 15 additional seconds to your time!";
               break;
         }
         
         // Any loss cause other than bombs, moves or time has no product, so the game ends.
         if (product != ProductId.NONE)
         {
            IAsyncRoutine<ItemUnlockDialog.Response> buyMovesDialog = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(product), Product.GetProduct(bonus), attemptCount);
            yield return StartAndWaitFor(buyMovesDialog);
            
            if (buyMovesDialog.Value == ItemUnlockDialog.Response.OK)
            {
               Dictionary<string, int> props = new Dictionary<string, int>() { { product.ToString(), 1 } };
               GameEventManager.FireEvent(new GameEvent(GameEventType.PRODUCTPURCHASED, props));
               
               // The bomb continue adds 5 to every time-bomb counter and also 5 purchased moves.
               // The move continue adds 5 moves and the time continue adds 15 seconds.
               switch (lossCondition)
               {
                  case LossCondition.bombs:
                     AddTimeBombMoves(5);
                     AddPurchasedMoves(5);
                     break;
                  case LossCondition.moves:
                     AddPurchasedMoves(5);
                     break;
                  case LossCondition.time:
                     AddPurchasedTime(15);
                     break;
               }
               
               // A bonus product of one of the three continue types doubles that grant. Any other
               // product is granted through the purchaser.
               switch (bonus)
               {
               case ProductId.BOMBSWEEPER:
                  AddTimeBombMoves(5);
                  AddPurchasedMoves(5);
                  break;
               case ProductId.FIVE_MOVES:
                  AddPurchasedMoves(5);
                  break;
               case ProductId.FIFTEEN_SECONDS:
                  AddPurchasedTime(15);
                  break;
               case ProductId.NONE:
                  // do nothing
                  break;
               default:
                  ProductPurchaser.RewardProductOnClient(Product.GetProduct(bonus));
                  break;   
               }
                  
               if (ms != null)
               {
                  ms.PurchasesMade = true;
               }
               
               Account.SaveLocal();
               UI.HideMovesWobblin();
               UI.UpdateUI();
               UI.UpdateBoosterButtonStates();
            }
            else
            {
               EndGame(false);
            }
         }
         else
         {
            EndGame(false);
         }
      }
      else
      {
         EndGame(false);
      }
   }
      
   /// <summary>
   /// Resolves whatever matches are already on the board as a full action. Start uses it once
   /// before play begins.
   /// </summary>
   private IEnumerator CheckGrid()
   {
      PreAction();
      yield return StartAndWaitFor(ResolveGrid(0));      
      yield return StartAndWaitFor(PostAction());
   }
   
   /// <summary>
   /// Waits for the next press, applies the armed booster where it lands, then finishes like any
   /// action. A press off the grid spends nothing.
   /// </summary>
   private IEnumerator ExecuteBooster(BoosterType booster)
   {
      if (Account.Instance.PrivateData.GetBoosterCount(booster) == 0)
      {
         yield break;
      }
      
      // Stays true until the very end of this coroutine, including the retry below.
      BOOSTER_SELECTED = true;
      
      GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTERPRESSED, null));
      
      // Read before PreAction and the tap. It decides whether an off-grid tap re-arms the booster.
      bool hasBoardGuide = UI.AreBoostersBlocked();
      
      PreAction();
      UI.EnableBoosterButtonGlow(booster, false);
      
      // The press that armed the booster came from a button handler, so this waits for the mouse
      // or touch to be down on a later frame.
      while (!Input.GetMouseButton(0))
      {
         yield return null;
      }
      
      // Null when the press is off the board, so the switch below is skipped.
      GridPosition pos = Grid.ScreenToGridPosition(Input.mousePosition);      
      if (pos != null)
      {
         switch (booster)
         {
            case BoosterType.HAMMER:
               yield return StartAndWaitFor(ExecuteHammerBooster(pos));
               break;
            case BoosterType.WAND:
               yield return StartAndWaitFor(ExecuteWandBooster(pos));
               break;
         }
      }
      
      UI.DisableBoosterButtonGlow();
      UI.UpdateBoosterButtonStates();
      
      GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTEREXECUTES, null));
      yield return StartAndWaitFor(PostAction());
      
      // While a board guide blocks other boosters, an off-grid tap re-arms the same booster rather
      // than dropping it. PostAction has cleared _isProcessing, so HandleBoosterClick's gate
      // passes.
      if (pos == null && hasBoardGuide)
      {
         UI.EnableBoosterButtonGlow(booster, false);
         HandleBoosterClick(booster);
      }
      
      BOOSTER_SELECTED = false;
   }
   
   /// <summary>
   /// Plays the booster's named animation at the cell centre and removes the effect object after
   /// 0.6 seconds.
   /// </summary>
   private IEnumerator ExecuteBoosterEffect(GridCell cell, BoosterType boosterType)
   {
      GameObject boosterPrefab = (GameObject)Resources.Load("Prefabs/Boosters/BoosterEffects");
      Vector3 pos = cell.CenterWorldPosition(RenderOrder.EFFECTS);
      GameObject boosterObject = (GameObject)Instantiate(boosterPrefab, pos, Quaternion.identity);
      PackedSprite boosterSprite = boosterObject.GetComponent<PackedSprite>();
      boosterSprite.PlayAnim(boosterType.ToString());
      yield return new WaitForSeconds(0.6f);
      Destroy(boosterObject);
   }
   
   /// <summary>
   /// Smashes one cell. It needs an enabled, active cell with either a tile that booster pops can
   /// break or a cell feature. The booster is spent and saved only when it was applied.
   /// </summary>
   private IEnumerator ExecuteHammerBooster(GridPosition pos)
   {
      GridCell cell = Grid.GetCell(pos);
      // By operator precedence this reads: enabled and active and (a poppable tile or a cell
      // feature).
      if (cell.IsEnabled && cell.IsActive && (cell.HasTile && cell.Tile.IsPoppable(PopType.BOOSTER) || (cell.HasCellFeature)))
      {
         GlobalAudio.Play("Hammer");
         
         yield return StartAndWaitFor(ExecuteBoosterEffect(cell, BoosterType.HAMMER));
         
         yield return StartAndWaitFor(cell.ProcessPop(GameFaction.NONE, PopType.BOOSTER));
         // Creep below level 2 is cleared; level 2 and up is left for ProcessPop to handle. Goo,
         // cage and wall are cleared in all cases. Example: creep 1 becomes 0, creep 3 stays 3.
         if (cell.CreepLevel < 2)
         {
            cell.CreepLevel = 0;
         }
         cell.GooLevel = 0;
         cell.IsCaged = false;
         cell.WallLevel = 0;
         
         yield return StartAndWaitFor(ResolveGrid(0));
         
         Dictionary<string, int> props = new Dictionary<string, int>() { { BoosterType.HAMMER.ToString(), 1 } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTERUSED, props));
         
         Account.Instance.PrivateData.ExpendBooster(BoosterType.HAMMER);
         Account.SaveLocal();
         Analytics.TrackBoosterUsed(BoosterType.HAMMER);                  
      }
   }
   
   /// <summary>
   /// Turns a basic tile into a line bomb of the same faction, horizontal or vertical with equal
   /// chance. Non-basic tiles are ignored and the wand is not spent.
   /// </summary>
   private IEnumerator ExecuteWandBooster(GridPosition pos)
   {
      GridCell cell = Grid.GetCell(pos);
      if (cell.IsEnabled && cell.IsActive && cell.HasTile && cell.Tile.Type == TileType.BASIC)
      {
         GlobalAudio.Play("Magic_Wand_Event");
         
         yield return StartAndWaitFor(ExecuteBoosterEffect(cell, BoosterType.WAND));
         
         // The faction is read before DestroyTile, because the old tile is gone after it.
         GameFaction faction = cell.Tile.Faction;
         cell.DestroyTile();
         cell.Tile = (Utils.Random.Next(2) == 0) ? Grid.CreateHorizontalBombTile(faction, cell) : Grid.CreateVerticalBombTile(faction, cell);
                  
         cell.Tile.Show();         
         yield return StartAndWaitFor(ResolveGrid(0));
         
         Dictionary<string, int> props = new Dictionary<string, int>() { { BoosterType.WAND.ToString(), 1 } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.BOOSTERUSED, props));
         
         Account.Instance.PrivateData.ExpendBooster(BoosterType.WAND);
         Account.SaveLocal();
         Analytics.TrackBoosterUsed(BoosterType.WAND);         
      }
   }
   
   /// <summary>
   /// Swaps the tiles as an animation and then checks for matches around both cells. A valid move
   /// is committed and cascaded; an invalid one is swapped back with a shake. An illegal move skips
   /// both and only runs PostAction.
   /// </summary>
   private IEnumerator ExecutePlayerMove(PlayerMove move)
   {
      PreAction();
      
      // Check if move is valid and update cell states to track animations
      if (Grid.IsMoveLegal(move))
      {
         // The swap-direction arrows from a board guide are removed once the player makes any
         // legal swap.
         Destroy(_swapArrows);
         
         // Execute move and animation
         yield return StartAndWaitFor(DoMove(move));

         // Check tile matches on grid post-move
         List<TileMatch> cell1Matches = move.Cell1.FindTileMatches();
         List<TileMatch> cell2Matches = move.Cell2.FindTileMatches();
         
         // Execute move response
         if (Grid.IsMoveValid(move, cell1Matches, cell2Matches))
         {
            // Only valid moves use up a move; swapped-back moves are free.
            Constraints.MovesUsed++;
            
            // Deal with match effects
            int oldScore = ScoreTracker.Score;
            Grid.OnPreMove();
            yield return StartAndWaitFor(CommitMove(move, cell1Matches, cell2Matches));                                          
            yield return StartAndWaitFor(ResolveGrid(1));
            yield return StartAndWaitFor(Grid.UpdateCells(CurrentGridSnapshot));
            
            // Reports the score gained by this move and its cascades, plus the cascade depth
            // stored by ResolveGrid.
            FireMoveResolvedEvent(ScoreTracker.Score - oldScore);
            Grid.OnPostMove();
            ClearRestrictedMoves();
            FireMoveCompleteEvent();
         }
         else
         {
            // Puts the tiles back and shakes them to show that the move failed.
            yield return StartAndWaitFor(UndoMove(move));
         }
      }
      
      yield return StartAndWaitFor(PostAction());
   }
   
   /// <summary>
   /// Creates the guide arrows between two cells, rotated a quarter turn for a horizontal pair. The
   /// arrows start 15 units back along the axis and tween 30 units forward in ping-pong, so they
   /// swing from −15 to +15 around the spawn point.
   /// </summary>
   public void ShowSwapDirections(GridCell cell1, GridCell cell2)
   {
      _swapArrows = ScriptUtils.CreateObject(this, SwapArrowsPrefab, cell1, cell2, RenderOrder.OVERLAY);
      
      GridAxis axis = Grid.GetAxisForCells(cell1, cell2);
      
      if (axis == GridAxis.HORIZONTAL)
      {
         _swapArrows.transform.rotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, -90.0f));
      }
      
      _swapArrows.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
      _swapArrows.transform.localPosition += new Vector3((axis == GridAxis.VERTICAL) ? 0 : -15, (axis == GridAxis.VERTICAL) ? -15 : 0, 0f);
      StartCoroutine(iTween.MoveTo(_swapArrows, iTween.Hash("x", _swapArrows.transform.localPosition.x + ((axis == GridAxis.VERTICAL) ? 0 : 30), "y", _swapArrows.transform.localPosition.y + ((axis == GridAxis.VERTICAL) ? 30 : 0), "islocal", true, "time", 0.5f, "loopType", "pingPong", "delay", 0, "easetype", iTween.EaseType.easeInOutSine)));      
   }
   
   public void ClearRestrictedMoves()
   {
      _restrictedMovePositions = null;
   }
   
   public void ClearSwapArrows()
   {
      Destroy(_swapArrows);
   }
   
   /// <summary>
   /// Uses the full power meter. The meter resets before the power runs and cannot charge during
   /// it, so its own pops do not refill it. The power's effects then cascade from depth 0.
   /// </summary>
   private IEnumerator ExecuteDragonPower()
   {
      if (!IsDragonPowerAvailable || _isPaused || _isAsleep || _isProcessing || !Dragon.CanExecutePower(Grid))
      {
         yield break;
      }
      
      PreAction();
      
      // The meter is emptied before the first yield, so a second OnDragonPower in between finds no
      // power available.
      ResetDragonPower();
      IsDragonPowerIncrementable = false;
      
      if (Dragon.CanExecutePower(Grid))
      {
         Dragon.DragonVAF.AnimatedFamiliar.PlayAnimation("happy win");
         yield return new WaitForSeconds(0.3f);
         GameEventManager.FireEvent(new GameEvent(GameEventType.DRAGONPOWERSTARTING, null));
         Analytics.TrackDragonPowerUsed();
         yield return StartAndWaitFor(Dragon.ExecutePower(Grid, DragonData.Age));
         yield return StartAndWaitFor(ResolveGrid(0));         
         Dragon.PlayHappy(DragonData.Age);
         
         Dictionary<string, int> props = new Dictionary<string, int>() { { DragonData.DragonId, 1 } };
         GameEventManager.FireEvent(new GameEvent(GameEventType.DRAGONPOWERUSED, props));
      }
      
      
      IsDragonPowerIncrementable = true;
      yield return StartAndWaitFor(PostAction());
   }
   
   /// <summary>
   /// Dims the tile grid with the background color.
   /// </summary>
   public void DimGrid(GridPosition[] exclusionList = null)
   {
      // Also remembered in _isDimmed so that PreAction undims before the next action. Cells in the
      // exclusion list keep their colour.
      _isDimmed = true;
      Grid.SetGridCellColor(DimColor, exclusionList);
   }
      
   /// <summary>
   /// Undims the tile grid.
   /// </summary>
   public void UndimGrid()
   {
      _isDimmed = false;
      Grid.ResetGridCellColor();
   }

   public bool IsDimmed
   {
      get { return _isDimmed; }
   }
   
   /// <summary>
   /// Restores the default interval and turns hints back on. With showHintImmediately the next hint
   /// skips the interval wait. As an iterator, nothing here takes effect until the caller starts or
   /// steps it.
   /// </summary>
   public IEnumerator ResetDefaultHintInterval(bool showHintImmediately = true)
   {
      _hintInterval = DEFAULT_HINT_INTERVAL;
      HintEnabled = true;
      _forceHint = showHintImmediately;
      
      yield break;
   }
   
   public void HideHints()
   {
      HintEnabled = false;
   }

   /// <summary>
   /// Runs for the whole game. It waits until a hint is possible, waits the idle interval (or less
   /// when forced), then highlights. Because it loops at once, the same hint repeats every interval
   /// until an action clears it.
   /// </summary>
   public IEnumerator HintHighlighter()
   {
      float start = Time.timeSinceLevelLoad;
      while (!_gameOver)
      {
         // Polls every 0.1 seconds rather than every frame, so a hint may appear up to 0.1 seconds
         // late.
         while (_isPaused || _isAsleep || _isProcessing || _hintMove == null || _isTileSelected || !HintEnabled)
         {
            yield return new WaitForSeconds(0.1f);
         }
         
         // The interval restarts each time the game becomes idle again. Example: with a 10 second
         // interval, a move made at 8 seconds starts a fresh 10 second wait after it resolves.
         start = Time.timeSinceLevelLoad;
         while (Time.timeSinceLevelLoad - start < _hintInterval && !_forceHint)
         {
            yield return new WaitForSeconds(0.1f);
         }
         
         _forceHint = false;
         // HighlightMove checks the gate again, because the game may have paused or a tile may
         // have been picked during the wait.
         HighlightMove(_hintMove);
      }
   }

   /// <summary>
   /// Shows the hint only when the same idle conditions as HintHighlighter hold. The move passed in
   /// is highlighted, not necessarily _hintMove.
   /// </summary>
   public void HighlightMove(PlayerMove move)
   {
      if (!_isPaused && !_isAsleep && !_isProcessing && _hintMove != null && !_isTileSelected && HintEnabled)
      {
         Grid.HighlightMove(move);
      }
   }   
   
   /// <summary>
   /// Per-frame input loop. It turns two selected positions into a PlayerMove and drops any
   /// half-finished selection whenever the game is busy.
   /// </summary>
   private IEnumerator GridInputHandler()
   {
      GridPosition pos1 = null;
      GridPosition pos2 = null;
      bool dragging = false;
      while (!_gameOver)
      {         
         // While busy, the selection is cleared and the loop waits, so a tile chosen before a
         // pause cannot finish a swap afterwards.
         if (!_isPaused && !_isAsleep && !_isProcessing)
         {
            // The returned flag says whether the button was held this frame. The next call treats
            // it as "dragging", that is, held since the previous frame.
            dragging = UpdateInput(ref pos1, ref pos2, dragging);
            if (pos1 != null && pos2 != null)
            {
               Grid.ClearTileHighlight(pos1);
               PlayerMove move = new PlayerMove(Grid.GetCell(pos1), Grid.GetCell(pos2));
               OnPlayerMove(move);
               pos1 = null;
               pos2 = null;
            }
            
            // Updated each idle frame so that the hint loop holds off while a tile is selected.
            _isTileSelected = (pos1 != null);
         }
         else
         {
            pos1 = null;
            pos2 = null;
            
            while (_isPaused || _isAsleep || _isProcessing)
            {
                yield return null;
            }
         }         
         
         yield return null;
      }
   }
   
   private void FireGameStartEvent()
   {
      Dictionary<string, int> props = new Dictionary<string, int>();
      GameEventManager.FireEvent(new GameEvent(GameEventType.GAMESTART, props));
   }

   /// <summary>
   /// Stops the hint tweens on both tiles of the current hint and restores their scale. It must run
   /// before _hintMove is cleared, or the tiles would stay scaled.
   /// </summary>
   private void ClearHintHighlight()
   {
      if (_hintMove != null)
      {
         iTween.Stop(_hintMove.Cell1.Tile.gameObject);
         _hintMove.Cell1.Tile.transform.localScale = Vector3.one;
         iTween.Stop(_hintMove.Cell2.Tile.gameObject);
         _hintMove.Cell2.Tile.transform.localScale = Vector3.one;
      }
   }
   
   public void SetHintInterval(float intervalInSeconds)
   {
      _hintInterval = intervalInSeconds;
   }

   public void OnApplicationPause(bool paused)
   {
      _isAsleep = paused;
   }
   
   public void SetGamePaused(bool isPaused)
   {
      _isPaused = isPaused;
   }
   
   /// <summary>
   /// Adds frame time only while not paused and not asleep. Time spent processing still counts.
   /// </summary>
   public IEnumerator TimeTracker()
   {
      while (!_gameOver)
      {         
         if (!_isPaused && !_isAsleep)
         {
            _accumulatedTime += Time.deltaTime;
         }
         yield return null;
      }
   }
   
   /// <summary>
   /// The clock starts only after the first valid move, so time spent on the objectives dialog and
   /// before the first move is free. It then recomputes the remaining time every 0.05 seconds and
   /// starts a time-out when time runs out in an idle moment.
   /// </summary>
   private IEnumerator TimeMonitor()
   {
      // Shows the full limit before the clock starts.
      Constraints.TimeRemaining = Constraints.TimeLimit;
      
      while (Constraints.MovesUsed == 0)
      {
         yield return null;
      };
      
      // Started once, after the first valid move; it stops on its own at game over.
      StartCoroutine(TimeTracker());
      
      _resumeTime = DateTime.Now;
      while (!_gameOver)
      {
         Constraints.ElapsedTime = Mathf.FloorToInt((float)_accumulatedTime);
         // Example: limit 60, elapsed 20, 15 purchased, 0 earned, 6 used by bonus moves, giving 60
         // - 20 + 15 + 0 - 6 = 49 seconds left.
         Constraints.TimeRemaining = Constraints.TimeLimit - Constraints.ElapsedTime + Constraints.TimePurchased + Constraints.TimeEarned - Constraints.TimeUsedByBonus;

         // The time-out starts only when idle. HandleTimeOut sets _isProcessing at once, so the
         // next poll does not start a second one.
         if (!_isPaused && !_isAsleep && !_isProcessing && Constraints.HasTimeConstraint && Constraints.TimeRemaining <= 0)
         {
            StartCoroutine(HandleTimeOut());
         }

         yield return new WaitForSeconds(0.05f);
      }
   }
   
   /// <summary>
   /// Runs the time-loss checks under the processing flag so that input and further time-outs are
   /// held until they finish.
   /// </summary>
   private IEnumerator HandleTimeOut()
   {
      _isProcessing = true;
      yield return StartAndWaitFor(CheckEndGameConditions(LossCondition.time));
      _isProcessing = false;
   }
   
   /// <summary>
   /// Returns the grid's available moves. When there are none, it reshuffles up to 100 times,
   /// keeping the first arrangement that has a move and no ready-made matches. The last yielded
   /// array is the result read back by UpdateAvailableMoves.
   /// </summary>
   private IEnumerator CheckAvailableMoves()
   {
      PlayerMove[] moves = Grid.GetAvailableMoves();
      // The game pauses during the reshuffle so that the timer and input stay idle.
      if (moves.Length == 0)
      {
         _isPaused = true;
         moves = new PlayerMove[0];
         // Wait for low bonus messages to be done
         while (UI.IsShowingBonusMessage)
         {
            yield return null;
         }
         
         UI.FlashGameMessage("Reshuffling!", 1.25f);
         GameEventManager.FireEvent(new GameEvent(GameEventType.SHUFFLE, null));
         GlobalAudio.Play("No_Moves_Scramble");
         
         // If all 100 tries fail, moves stays empty and the last shuffle is still committed.
         for (int i = 0; i < 100; i++)
         {
            Grid.Shuffle();
            PlayerMove[] curMoves = Grid.GetAvailableMoves();
            if (curMoves.Length > 0 && Grid.FindAllTileMatches2().Length == 0)
            {
               moves = curMoves;
               break;
            }
         }                  

         // The shuffle is committed to the board in every case, even when no try succeeded.
         yield return StartAndWaitFor(Grid.CommitShuffle());         
         
         if (moves.Length > 0)
         {
            FloatingText_NoShadow.DisplayText("+" + ScoreTracker.GetScore(GameEventType.SHUFFLE) + "!", Color.white, Grid.transform.position + new Vector3(0, -128, -100));
         }
         else
         {
            UI.FlashGameMessage("No Moves!", 1.25f);
         }
         
         _isPaused = false;
      }
      
      // Yielded last so that the async wrapper's value is this array.
      yield return moves;
   }
   
   /// <summary>
   /// Playthrough mode never runs out of moves.
   /// </summary>
   private bool CheckMoveLimit()
   {
      if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH)
      {
         return false;
      }
      
      // At least one move must have been used, by the player or the bonus round, before a zero
      // count counts as running out.
      return (Constraints.HasMoveConstraint && Constraints.MovesRemaining == 0) && (Constraints.MovesUsed > 0 || Constraints.MovesUsedByBonus > 0);
   }
   
   /// <summary>
   /// Adds the given number of turns to every time bomb on the board. Continues use it when bombs
   /// caused the loss.
   /// </summary>
   public void AddTimeBombMoves(int moves)
   {
      GridCell[] timeBombCells = Grid.GetCellsByTileType(TileType.TIMEBOMB);
      foreach (GridCell cell in timeBombCells)
      {
         TimeBombTile tile = (TimeBombTile)cell.Tile;
         tile.Counter += moves;
      }
   }
   
   /// <summary>
   /// True when the level uses time bombs and any bomb counter has reached zero or less. Always
   /// false in playthrough mode.
   /// </summary>
   private bool CheckTimeBombs()
   {
      if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH)
      {
         return false;
      }
      
      if (LevelConfig.Constraints.TimeBombTurns > 0 && Grid.GetTileCount(TileType.TIMEBOMB) > 0)
      {
         GridCell[] timeBombCells = Grid.GetCellsByTileType(TileType.TIMEBOMB);
         foreach (GridCell cell in timeBombCells)
         {
            TimeBombTile tile = (TimeBombTile)cell.Tile;
            if (tile.Counter <= 0)
            {
               return true;
            }
         }
      }
      
      return false;
   }
   
   /// <summary>
   /// Plays an explosion on each expired bomb and holds the game paused for half a second. The
   /// bombs themselves are not removed here.
   /// </summary>
   private IEnumerator ProcessExpiredTimeBombs()
   {      
      _isPaused = true;
      GridCell[] cells = Grid.GetCellsByTileType(TileType.TIMEBOMB);
      foreach (GridCell cell in cells)
      {
         var tile = (TimeBombTile)cell.Tile;
         if (tile.Counter <= 0)
         {
            Grid.CreateEffect(TimeBombExplosionPrefab, cell);
         }
      }
      
      yield return new WaitForSeconds(0.5f);
      _isPaused = false;
   }
   
   /// <summary>
   /// Sets the game-over flag before the game-over coroutine starts, so every loop that checks it
   /// stops on its next pass.
   /// </summary>
   private void EndGame(bool victorious)
   {
      _gameOver = true;
      StartCoroutine(HandleGameOver(victorious));
   }
   
   /// <summary>
   /// Pops all cells in parallel, with optional start delay and spacing. Faction bombs are always
   /// popped with no faction.
   /// </summary>
   private IEnumerator PopCells(GridCell[] cells, GameFaction faction, PopType popType, float delay = 0f, float interval = 0f)
   {
      List<IEnumerator> ops = new List<IEnumerator>();
      foreach (GridCell cell in cells)
      {
         GameFaction popFaction = faction;
         if (cell.HasTile && cell.Tile.Type == TileType.FBOMB)
         {
            popFaction = GameFaction.NONE;
         }
         
         ops.Add(cell.ProcessPop(popFaction, popType));
      }
      
      yield return StartAndWaitForParallelExecution(ops, delay, interval);
   }
   
   /// <summary>
   /// Spends leftover moves one at a time. Each step turns a random basic tile into a random
   /// faction-less egg bomb, pops it with the dragon's faction, and lets the board settle. The loop
   /// stops early when no basic tiles remain.
   /// </summary>
   private IEnumerator ExecuteBonusMoves(int count, GameFaction faction, PopType popType)
   {
      List<GridCell> cells = new List<GridCell>(Grid.GetCellsByTileType(TileType.BASIC));
      TileType[] eggTypes = new TileType[] { TileType.ABOMB, TileType.HBOMB, TileType.VBOMB };
      for (int i = 0; i < count && cells.Count > 0; ++i)
      {
         GridCell cell = cells[Utils.Random.Next(cells.Count)];
            
         // Each bonus tile is an area, horizontal or vertical bomb, picked with equal chance.
         TileType tileType = eggTypes[Utils.Random.Next(eggTypes.Length)];
         cell.DestroyTile();
         cell.Tile = Grid.CreateTile(tileType, cell, GameFaction.NONE);
         cell.Tile.Show();
         yield return StartAndWaitFor(cell.ProcessPop(faction, popType));
         
         // Each bonus pop counts as one move, and as up to 3 seconds, so the remaining moves and
         // time drop as the bonus plays out.
         if (Constraints.HasMoveConstraint)
         {
            Constraints.MovesUsedByBonus++;
         }
         
         if (Constraints.HasTimeConstraint)
         {
            // Example: with 7 seconds left, pops take 3, 3, then 1 second.
            Constraints.TimeUsedByBonus += Mathf.Min(Constraints.TimeRemaining, 3);
         }
         
         yield return StartAndWaitFor(ResolveGrid(0));
         // The basic-tile list is rebuilt because the pop and cascade replaced tiles.
         cells = new List<GridCell>(Grid.GetCellsByTileType(TileType.BASIC));
      }         
   }
   
   /// <summary>
   /// Pops every cell that carries a dragon power effect at the same time, then resolves the board.
   /// </summary>
   private IEnumerator ExecuteDragonPowerTiles(GameFaction faction, PopType popType)
   {
      List<IEnumerator> ops = new List<IEnumerator>();
      List<GridCell> cells = new List<GridCell>(Grid.GetCellsWithDragonPowerEffect());
      foreach (GridCell cell in cells)
      {
         ops.Add(cell.ProcessPop(faction, popType));
      }
      
      yield return StartAndWaitForParallelExecution(ops, 0f, 0f);
      yield return StartAndWaitFor(ResolveGrid(0));
   }
   
   public bool HasExecutedBonusRound()
   {
      return _hasExecutedBonusRound;
   }
   
   /// <summary>
   /// End-of-level bonus. It first uses a full dragon power, then turns leftover moves or time into
   /// bonus pops, then keeps popping leftover special tiles and any refilled dragon power until
   /// none remain. The board runs at 2.85 times speed with treats off, and both are restored at the
   /// end.
   /// </summary>
   private IEnumerator ExecuteBonusRound()
   {
      // Runs at most once per game after it has done anything.
      if (_hasExecutedBonusRound)
      {
         yield break;
      }
      
      AreTreatsEnabled = false;
      Grid.SpeedFactor = 2.85f;
      
      bool bonusShown = false;
      // The extra-credit banner shows at most once, before the first bonus effect.
      if (IsDragonPowerAvailable && Dragon.CanExecutePower(Grid))
      {
         _hasExecutedBonusRound = true;
         yield return StartAndWaitFor(UI.ShowExtraCreditBanner());
         bonusShown = true;
         ResetDragonPower();
         yield return StartAndWaitFor(Dragon.ExecutePower(Grid, DragonData.Age));
         yield return StartAndWaitFor(ResolveGrid(0));
         yield return StartAndWaitFor(ExecuteDragonPowerTiles(DragonMetadata.RuneFaction, PopType.MATCH));
      }
      
      // The meter is emptied whether or not the power fired above.
      ResetDragonPower();
      int bonusMoves = 0;
      if (Constraints.HasMoveConstraint)
      {
         bonusMoves = Constraints.MovesRemaining;
      }
      
      // With a time limit, every 3 seconds left is one bonus pop, rounded up; this replaces a move
      // count if both limits exist. Example: 7 seconds gives CeilToInt(7 / 3) = 3 pops.
      if (Constraints.HasTimeConstraint)
      {
         bonusMoves = Mathf.CeilToInt(Constraints.TimeRemaining / 3f);
      }

      // No leftover moves or time means no bonus pops.
      if (bonusMoves > 0)
      {
         _hasExecutedBonusRound = true;
         if (!bonusShown)
         {
            yield return StartAndWaitFor(UI.ShowExtraCreditBanner());
            bonusShown = true;
         }
         yield return StartAndWaitFor(ExecuteBonusMoves(bonusMoves, DragonMetadata.RuneFaction, PopType.SPECIAL)); 
      }
      
      bool done = false;
      // Repeats until no faction, area, horizontal or vertical bombs remain and the power cannot
      // fire. Pops can create new specials or recharge the meter, so one pass is not enough.
      while (!done)
      {
         List<GridCell> specialTileCells = new List<GridCell>();
         specialTileCells.AddRange(Grid.GetCellsByTileType(TileType.FBOMB));
         specialTileCells.AddRange(Grid.GetCellsByTileType(TileType.ABOMB));
         specialTileCells.AddRange(Grid.GetCellsByTileType(TileType.HBOMB));
         specialTileCells.AddRange(Grid.GetCellsByTileType(TileType.VBOMB));
         
         if (specialTileCells.Count > 0)
         {
            _hasExecutedBonusRound = true;
            if (!bonusShown)
            {
               yield return StartAndWaitFor(UI.ShowExtraCreditBanner());
               bonusShown = true;
            }
             
            yield return StartAndWaitFor(PopCells(specialTileCells.ToArray(), DragonMetadata.RuneFaction, PopType.SPECIAL));
            yield return StartAndWaitFor(ResolveGrid(0));   
         }
         else if (IsDragonPowerAvailable && Dragon.CanExecutePower(Grid))
         {
            // The meter is emptied and locked before the power runs, so its own pops cannot
            // recharge it in the same pass.
            _hasExecutedBonusRound = true;
            if (!bonusShown)
            {
               yield return StartAndWaitFor(UI.ShowExtraCreditBanner());
               bonusShown = true;
            }
            
            ResetDragonPower();
            IsDragonPowerIncrementable = false;
            yield return StartAndWaitFor(Dragon.ExecutePower(Grid, DragonData.Age));
            yield return StartAndWaitFor(ResolveGrid(0));
            yield return StartAndWaitFor(ExecuteDragonPowerTiles(DragonMetadata.RuneFaction, PopType.MATCH));
            IsDragonPowerIncrementable = true;
         }
         else
         {
            done = true;
         }
      }
      
      // The half-second wait runs only if the bonus banner was shown.
      if (bonusShown)
      {
         yield return new WaitForSeconds(0.5f);
      }
      
      // Restores normal speed and treats even when the round found nothing to do.
      Grid.SpeedFactor = 1.0f;
      AreTreatsEnabled = true;
   }
   
   /// <summary>
   /// Moves current to previous and takes a new current snapshot.
   /// </summary>
   private void UpdateGridSnapshots()
   {
      PreviousGridSnapshot = CurrentGridSnapshot;
      CurrentGridSnapshot = Grid.GetSnapshot();
   }

   /// <summary>
   /// Plays the win or loss presentation, scores the game, then branches by mode. Playthrough shows
   /// the result and continues the playthrough, the editor goes home, and the campaign updates
   /// milestone history, XP, stars, social scores and dragon unlocks before the result dialog
   /// decides between replay and the quest map.
   /// </summary>
   private IEnumerator HandleGameOver(bool victorious)
   {
      if (victorious)
      {
         // Refunds the life spent in Start, so winning costs no life.
         if (IsQuestMode)
         {
            // give +1 for completion
            Account.Instance.PrivateData.AddLives(1);
            Account.SaveLocal();
         }
         
         GlobalAudio.Play("Game_Win");
         DragonGlow.gameObject.SetActive(false);
         
         // The exit effect plays only when the prefab array has an entry for every faction value;
         // the dragon's rune faction, cast to int, picks the entry.
         if (DragonExitEffectPrefabs.Length >= Enum.GetValues(typeof(GameFaction)).Length)
         {
            GameObject effect = (GameObject)Instantiate(DragonExitEffectPrefabs[(int)DragonMetadata.RuneFaction]);
            if (effect != null)
            {
               effect.transform.parent = DragonExitEffectPosition;
               effect.transform.localPosition = Vector3.zero;
            }
         }
         
         if (Dragon != null && Dragon.gameObject != null)
         {
            Destroy(Dragon.gameObject);
         }
         
         bool showRainbow = PlatformUtils.OnHiResDevice();
         
         if (showRainbow)
         {
            Vector3 objPos = Grid.CenterWorldPosition(RenderOrder.OVERLAY);
            objPos.x = DialogManager.DialogCamera.transform.position.x;
            objPos.y = DialogManager.DialogCamera.transform.position.y;            
            var obj = Instantiate(GameWinEffect, objPos, Quaternion.identity) as GameObject;
            SceneUtils.SetLayerRecursively(obj.transform, "Dialogs");
         }
      }
      else
      {
         // On a loss the sad animation and a lose effect play, and the game holds 2.5 seconds
         // before scoring.
         Dragon.PlaySadLose(DragonData.Age);
         var obj = Instantiate(GameLoseEffect, Dragon.gameObject.transform.position + new Vector3(0f, 505f, -250f), Quaternion.identity) as GameObject;
         yield return new WaitForSeconds(2.5f);
         Destroy(obj);
      }      
      
      int score = ScoreTracker.Score;
      int scoreRank = -1;
      // Finds the highest of the first three score thresholds reached. The loop does not stop at
      // the first match. Example: thresholds 1000, 2000, 3000 and score 2500 give rank 1 (two
      // stars); below 1000 leaves -1.
      for (int i = 0; i < 3; ++i)
      {
         if (score >= LevelConfig.Objectives.ScoreRanks[i])
         {
            scoreRank = i;
         }
      }

       // Playthrough runs report analytics and show the result dialog with no XP, then continue
       // without touching campaign history.
       if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.PLAYTHROUGH)
      {
         // track analytics
         if (Milestone != null)
         {
            MilestoneResult milestoneHistory = QuestUtils.GetMilestoneResult(Milestone);
            StatData stats = Account.Instance.PrivateData.StatCounter.GameStats;
            Analytics.TrackLevelEnded(PlayerConfig, Objectives, Constraints, milestoneHistory, Grid.GetSnapshot(), stats, score, scoreRank);
            Analytics.FlushEvents();
         }

          AdManager.EnableBannerAd();
         yield return StartAndWaitFor(UI.ShowGameOverDialog(victorious, LevelConfig, score, scoreRank, 0, DragonData.DragonId));
          AdManager.DisableBannerAd();

         PlaythroughController.ContinuePlaythrough();
      }
      else if (DragonAcademyController.Mode == DragonAcademyController.ConfigMode.EDITOR)
      {
         // Editor sessions go straight back home.
         SceneTransition.LoadLevel("Home", false, false);
      }
      else
      {
         // track analytics
         if (Milestone != null)
         {
            MilestoneResult milestoneHistory = Account.Instance.PrivateData.CampaignHistory.GetMilestoneResult(Milestone);
            StatData stats = Account.Instance.PrivateData.StatCounter.GameStats;
            Analytics.TrackLevelEnded(PlayerConfig, Objectives, Constraints, milestoneHistory, Grid.GetSnapshot(), stats, score, scoreRank);
            Analytics.FlushEvents();
         }
         
         CampaignHistory campaignHistory = Account.Instance.PrivateData.CampaignHistory;
         MilestoneResult milestoneResult = campaignHistory.GetMilestoneResult(Milestone);
         
         // MILESTONECOMPLETE and the completion analytics fire only on the first win of this
         // milestone, checked before CompletionCount is raised below.
         if (victorious && milestoneResult.CompletionCount == 0)
         {
            GameEventManager.FireEvent(new GameEvent(GameEventType.MILESTONECOMPLETE, null));
            Analytics.TrackMilestoneCompleted(milestoneResult, scoreRank);
            if (Milestone.IsLastMilestone)
            {
               Analytics.TrackQuestCompleted(Quest);
            }
         }
         
         // Every game counts as an attempt; the high score keeps the larger of old and new.
         milestoneResult.AttemptCount++;
         milestoneResult.LastAttemptTimestamp = DateTime.UtcNow;
         milestoneResult.HighScore = Math.Max(score, milestoneResult.HighScore);
         QuestController.LastGameResults results = new QuestController.LastGameResults();
         results.QuestIndex = Quest.QuestIndex;
         results.MilestoneIndex = Milestone.MilestoneIndex;
         results.PrevFurthestQuestIndex = campaignHistory.CurrentQuestIndex;
         results.PrevFurthestMilestoneIndex = campaignHistory.CurrentMilestoneIndex;
         results.PreviousStars = milestoneResult.StarsEarned;
         results.Victorious = victorious;
         
         // XP goes only to star improvements. A win with rank -1 gives starsEarned 0, which never
         // exceeds the stored stars, so no XP table index is read.
         int xp = 0;
         if (victorious)
         {
            milestoneResult.CompletionCount++;
            milestoneResult.LastCompletionTimestamp = DateTime.UtcNow;
            
            // XP already paid for the stars held before. Example: 1 star held means
            // XpPerScoreRank[0].
            int prevXpEarned = 0;
            if (milestoneResult.StarsEarned > 0)
            {
               prevXpEarned = DragonAcademyController.DragonConfig.XpPerScoreRank[milestoneResult.StarsEarned - 1];
            }
            
            
            // Example: rank 2 after 1 star held gives 3 stars and XP = XpPerScoreRank[2] -
            // XpPerScoreRank[0].
            int starsEarned = scoreRank + 1;
            if (starsEarned > milestoneResult.StarsEarned)
            {
               int newRankXp = DragonAcademyController.DragonConfig.XpPerScoreRank[scoreRank];
               xp = newRankXp - prevXpEarned;
               
               // Checked before the stars are updated, so the event below fires only on the win
               // that completes the quest's stars.
               bool alreadyEarnedAllQuestStars = QuestUtils.AllQuestStarsEarned(Quest);
               milestoneResult.StarsEarned = starsEarned;
               if (!string.IsNullOrEmpty(Quest.WoblinType) && !alreadyEarnedAllQuestStars && QuestUtils.AllQuestStarsEarned(Quest))
               {
                  Dictionary<string, int> wobblinStats = new Dictionary<string, int>() { { Quest.WoblinType, 1 } };
                  // Adds a "unique" entry when this quest's type has never been recorded in the
                  // lifetime stats.
                  if (Account.Instance.PrivateData.StatCounter.LifeStats.Get(GameEventType.WOBBLINENCASED, Quest.WoblinType) == 0)
                  {
                     wobblinStats.Add("unique", 1);
                  }
                  
                  GameEventManager.FireEvent(new GameEvent(GameEventType.WOBBLINENCASED, wobblinStats));
               }
            }
            
            results.CurrentStars = milestoneResult.StarsEarned;
         }
                  
         QuestController.LastGame = results;
         
         if (victorious)
         {
            // Wins report the level score under the level number and the total campaign stars
            // under "honor_roll".
            int levelIndex = GameController.LevelConfig.Milestone.CampaignLevelNumber;
            ChaosSocial.Instance.ReportScore(levelIndex.ToString(), this.ScoreTracker.Score, GameController.LevelConfig.HumanId);
            ChaosSocial.Instance.ReportScore("honor_roll", Account.Instance.PrivateData.CampaignHistory.StarsEarned);

            // Each dragon unlocked by reaching this level index is given if not owned yet, with
            // one dialog per dragon shown in turn.
            string[] unlockedDragonIds = DragonAcademyController.DragonConfig.GetAllQuestUnlockedDragons(QuestController.CurrentCampaign.Id, GameController.LevelIndex);
            foreach (string unlockedDragonId in unlockedDragonIds)
            {
               if (!string.IsNullOrEmpty(unlockedDragonId) && !Account.Instance.PrivateData.HasDragon(unlockedDragonId))
               {
                  Account.Instance.PrivateData.UnlockDragon(unlockedDragonId);
                  IEnumerator dragonUnlockDialog = DialogManager.Instance.ShowUnlockDragonDialog(unlockedDragonId);
                  yield return StartAndWaitFor(dragonUnlockDialog);
               }
            }
         }
         
         Account.SaveLocal();
         
         DialogManager.EnableAnywhereCloses();
         GameEventManager.FireEvent(new GameEvent(GameEventType.GAMEOVER, null));

         // auto play, start new game immediately
         if (DragonAcademyController.IsAutoPlayEnabled)
         {
            // Auto-play restarts the same milestone at once, with no dialogs.
            StartQuestMilestoneGame(ScoreConfig, PlayerConfig, BoardGuideConfig, Milestone);
            yield break;
         }
         
         AdManager.EnableBannerAd();
         IAsyncRoutine<GameResultDialog.Response> dialog = UI.ShowGameOverDialog(victorious, LevelConfig, score, scoreRank, xp, DragonData.DragonId);
         yield return StartAndWaitFor(dialog);
         AdManager.DisableBannerAd();

         GameResultDialog.Response dResponse = dialog.Value;

         // On a win that does not beat the stored scores, a story for this level id plays.
         if(victorious && !FacebookStories.BeatScores(LevelConfig, score))
         {
            FacebookStories.Play(LevelConfig.Id);
         }
         // An invite waits for its callback to finish and then goes on as CONTINUE.
         if (dResponse == GameResultDialog.Response.INVITE)
         {
            bool requestFinished = false;
            FacebookRequests.Instance.SendInviteRequest(() => { requestFinished = true; });
            while (!requestFinished)
            {
               yield return null;
            }
            dResponse = GameResultDialog.Response.CONTINUE;
         }

         // On a win, an unconnected social account may sign in, which reports the score again.
         if (victorious)
         {
            yield return this.StartCoroutine(this.DeferredRegistration());
         }

         ChaosSocial.Instance.GetFriends();
         
         // Replay with no lives left opens the out-of-lives flow; otherwise the level info dialog
         // opens for the same milestone.
         if (dResponse == GameResultDialog.Response.REPLAY)
         {
            yield return new WaitForSeconds(0.2f);
            UI.HideMovesWobblin();

            if (Account.Instance.PrivateData.Lives == 0)
            {
               StartCoroutine(ShowOutOfLivesDialog());
               yield break;
            }
            
            yield return this.StartCoroutine(ShowLevelInfoDialog(Milestone));
         }
         else
         {
            // Any other response leaves for the quest map and marks that it came from a board.
            DialogManager.DisableAnywhereCloses();
            QuestScrollMap.CameFromBoard = true;
            GoToScene("Quests");
         }
      }
   }

   /// <summary>
   /// Runs only when a platform social provider is set and not yet connected. After signing in it
   /// reports this level's score, which the earlier report could not do without a connection.
   /// </summary>
   private IEnumerator DeferredRegistration()
   {
      if (DragonAcademyController.PlatformSocialProvider != ClientSDK.Renrevel.ProviderType.NONE)
      {
         ClientSDK.Renrevel.ProviderType platformProvider = DragonAcademyController.PlatformSocialProvider;
         if (!ChaosSocial.Instance.IsConnected(platformProvider))
         {
            yield return StartAndWaitFor(ChaosSocial.Instance.Authenticate(platformProvider, false));
            int levelIndex  = GameController.Milestone.CampaignLevelNumber;
            ChaosSocial.Instance.ReportScore(levelIndex.ToString(), ScoreTracker.Score, GameController.LevelConfig.HumanId);
         }
      }
   }
   
   /// <summary>
   /// Clears the analytics game id and disposes the grid before loading the next scene.
   /// </summary>
   private void GoToScene(string scene)
   {
      Analytics.GameId = null;
      Grid.Dispose();
      SceneTransition.LoadLevel(scene, false, false);
   }
   
   /// <summary>
   /// Out-of-lives loop. Buying refills lives and reopens the level info; asking or a failed
   /// purchase with no lives reopens this dialog in a new coroutine; closing goes to the quest map.
   /// A null dialog also goes to the quest map.
   /// </summary>
   private IEnumerator ShowOutOfLivesDialog()
    {           
      IAsyncRoutine<OutOfLivesDialog.Response> dialog = DialogManager.Instance.ShowOutOfLivesDialog();
      
      if (dialog == null)
      {
         GoToScene("Quests");
         yield break;
      }
      
      yield return StartCoroutine(dialog);

      if (dialog.Value == OutOfLivesDialog.Response.BUY)
      {
         yield return new WaitForSeconds(0.2f);
         IAsyncRoutine<ItemUnlockDialog.Response> iap = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(ProductId.EXTRA_LIVES));
         yield return StartCoroutine(iap);

         if (iap.Value == ItemUnlockDialog.Response.OK)
         {
            Account.Instance.PrivateData.RefillLives();
            Account.SaveLocal();
            StartCoroutine(ShowLevelInfoDialog(Milestone));
            yield break;
         }
         else
         {
            // A purchase can fail while lives have come back some other way, so the count is
            // checked again before asking again.
            if (Account.Instance.PrivateData.Lives > 0)
            {
               StartCoroutine(ShowLevelInfoDialog(Milestone));
               yield break;
            }
            
            yield return new WaitForSeconds(0.2f);
            StartCoroutine(ShowOutOfLivesDialog());
         }
      }
      else if (dialog.Value == OutOfLivesDialog.Response.ASK)
      {
         // Asking for lives only records the click and then shows the dialog again.
         Analytics.TrackClick("ask_for_lives");
         yield return new WaitForSeconds(0.2f);
         StartCoroutine(ShowOutOfLivesDialog());
      }
      else if (dialog.Value == OutOfLivesDialog.Response.CLOSE)
      {
         GoToScene("Quests");
      }
    }
   
   /// <summary>
   /// Level info loop for a replay. It repeats until the player plays or cancels, and keeps the
   /// chosen start boosters between passes. Dragon selection and booster purchases return to this
   /// dialog.
   /// </summary>
   private IEnumerator ShowLevelInfoDialog(Milestone milestone)
   {
      LevelConfig level = milestone.Level;
      CampaignHistory log = Account.Instance.PrivateData.CampaignHistory;
      MilestoneResult playerHistory = log.GetMilestoneResult(milestone);
      LevelInfoInputData data = new LevelInfoInputData(level, playerHistory);
      
      // Each pass shows a banner ad while the dialog is open.
      while (true)
      {
         AdManager.EnableBannerAd();
         IAsyncRoutine<LevelInfoOutputData> dialog = ShowModalDialog<LevelInfoInputData, LevelInfoOutputData>(LevelInfoDialogPrefab, data);
         yield return StartAndWaitFor(dialog);
         AdManager.DisableBannerAd();
         
         // The dialog's start-booster choice is stored so that it is shown again on the next pass.
         data.StartBoosters = dialog.Value.StartBoosters;
         LevelInfoOutputData dialogData = dialog.Value;
         
         if (dialogData.Response == LevelInfoDialog.Response.CANCEL)
         {
            GoToScene("Quests");
            break;
         }
         else if (dialogData.Response == LevelInfoDialog.Response.PLAY)
         {
            // A guide config that exists but is disabled is dropped, the same rule
            // JumpToFirstBoard uses.
            BoardGuideConfig boardGuideConfig = ClientSDK.Renrevel.DataCache.Find<BoardGuideConfig>(level.Id);
            if (boardGuideConfig != null && !boardGuideConfig.Enabled)
            {
               boardGuideConfig = null;
            }
            
            PlayerConfig playerConfig = new PlayerConfig(Account.Instance.PrivateData.CurrentDragon, dialogData.StartBoosters);            
            StartQuestMilestoneGame(DragonAcademyController.ScoreConfig, playerConfig, boardGuideConfig, milestone);
            break;
         }
         else if (dialogData.Response == LevelInfoDialog.Response.DRAGON)
         {
            // Dragon select repeats after a purchase attempt until the player selects or cancels.
            while (true)
            {
               yield return new WaitForSeconds(0.2f);
               IAsyncRoutine<DragonSelectOutputData> dragonSelectDialog = ShowModalDialog<string, DragonSelectOutputData>(DragonSelectDialogPrefab,Account.Instance.PrivateData.CurrentFaction);
               yield return StartAndWaitFor(dragonSelectDialog);
               DragonSelectOutputData dragonSelectDialogOutput = dragonSelectDialog.Value;
               
               if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.SELECT)
               {
                  break;
               }
               else if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.CANCEL)
               {
                  break;
               }
               else if (dragonSelectDialogOutput.Response == DragonSelectDialog.Response.PURCHASE)
               {
                  yield return new WaitForSeconds(0.2f);
                  yield return StartAndWaitFor(PurchaseDragon(dragonSelectDialogOutput.SelectedDragonId));
               }
            }
         }
         else if (dialogData.Response == LevelInfoDialog.Response.BUY_BOOSTER)
         {
            // A booster with no product in the map gets ProductId.NONE, and any product lookup
            // that returns null skips the purchase.
            ProductId productId = ProductId.NONE;
            if (Utils.BoosterToProductMap.ContainsKey(dialogData.BuyBooster))
            {
               productId = Utils.BoosterToProductMap[dialogData.BuyBooster];
            }
            
            Product product = Product.GetProduct(productId);
            if (product != null)
            {
               yield return new WaitForSeconds(0.2f);
               IAsyncRoutine<ItemUnlockDialog.Response> iapDialog = DialogManager.Instance.ShowUnlockItem(product);
               yield return StartAndWaitFor(iapDialog);
               
               if (iapDialog.Value == ItemUnlockDialog.Response.OK)
               {
                  ProductPurchaser.RewardProductOnClient(product);
                  Account.SaveLocal();
                  
                  // A bought booster is added to the start boosters once, with no duplicate if it
                  // is already chosen.
                  HashSet<BoosterType> boosters = new HashSet<BoosterType>(data.StartBoosters);
                  if (!boosters.Contains(dialogData.BuyBooster))
                  {
                     List<BoosterType> starters = new List<BoosterType>(data.StartBoosters);
                     starters.Add(dialogData.BuyBooster);
                     data.StartBoosters = starters.ToArray();
                  }
               }
            }
         }
      }
   }
   
   /// <summary>
   /// Maps the three dragon ids to their products; any other id returns at once. A successful
   /// purchase unlocks the dragon and waits for the account save.
   /// </summary>
   private IEnumerator PurchaseDragon(string dragonId)
   {
      ProductId pid = ProductId.NONE;
      switch (dragonId)
      {
      case "white":
         pid = ProductId.FROSTY;
         break;
      case "red":
         pid = ProductId.POKEY;
         break;
      case "blue":
         pid = ProductId.THUNDERLINA;
         break;
      }
      
      if (pid == ProductId.NONE)
      {
         yield break;
      }
      
      IAsyncRoutine<ItemUnlockDialog.Response> buyDragonDialog = DialogManager.Instance.ShowUnlockItem(Product.GetProduct(pid));
      yield return StartAndWaitFor(buyDragonDialog);
      ItemUnlockDialog.Response buyResult = buyDragonDialog.Value;
      if (buyResult == ItemUnlockDialog.Response.OK)
      {
         Account.Instance.PrivateData.UnlockDragon(dragonId);
         yield return this.StartCoroutine(AccountManager.Instance.Save());
      }
   }

   /// <summary>
   /// The arrow bobs 30 units down and back in ping-pong. The named tween lets HideDragonGuideArrow
   /// stop it.
   /// </summary>
   public void ShowDragonGuideArrow()
   {
      DragonGuideArrow.transform.localPosition = _origDragonGuidePosition;
      DragonGuideArrow.SetActive(true);
      StartCoroutine(iTween.MoveTo(DragonGuideArrow, iTween.Hash("name", "DragonGuideArrow", "y", _origDragonGuidePosition.y - 30f, "islocal", true, "time", 0.5f, "loopType", "pingPong", "delay", 0, "easetype", iTween.EaseType.easeInOutSine)));
   }
   
   public void HideDragonGuideArrow()
   {
      iTween.StopByName("DragonGuideArrow");
      DragonGuideArrow.SetActive(false);
   }
   
   public bool IsProcessing()
   {
      return _isProcessing;
   }
   
   public bool IsInitialized()
   {
      return _initialized;
   }
   
   public bool IsGameOver()
   {
      return _gameOver;
   }
   
   public bool IsPaused()
   {
      return _isPaused;
   }
   
   public bool IsAsleep()
   {
      return _isAsleep;
   }

   /// <summary>
   /// Updates the selection from the mouse or touch and returns whether the button is down this
   /// frame. A second position is set only from a valid first one. Presses off the board or outside
   /// the allowed positions cancel the selection.
   /// </summary>
   private bool UpdateInput(ref GridPosition pos1, ref GridPosition pos2, bool dragging)
   {
      // Tap mode: a fresh press selects, a fresh press on the same tile deselects, and any press
      // on another tile (held or not) chooses the target.
      if (_tapSelectionEnabled)
      {
         if (Input.GetMouseButton(0))
         {
            GridPosition pos = Grid.ScreenToGridPosition(Input.mousePosition);
            if (pos == null)
            {
               if (pos1 != null)
               {
                  Grid.ClearTileHighlight(pos1);
               }
               
               pos1 = null;
               pos2 = null;
            }
            else if (_restrictedMovePositions == null || _restrictedMovePositions.Contains(pos))
            {
               // Needs a fresh press, not one held from the last frame, so holding on a tile does
               // not toggle it on and off every frame.
               if (pos1 == null && !dragging)
               {
                  GlobalAudio.Play("UI_Gem_Tap");
                  pos1 = pos;
                  Grid.HighlightTile(pos1);
               }
               else if (pos1 != null && pos.Equals(pos1) && !dragging)
               {
                  // Tapping the selected tile again clears it.
                  Grid.ClearTileHighlight(pos1);
                  pos1 = null;
               }
               else if (pos1 != null && !pos.Equals(pos1))
               {
                  // The target need not be next to the first tile; ExecutePlayerMove's legality
                  // check rejects far swaps.
                  pos2 = pos;               
                  Grid.ClearTileHighlight(pos1);
               }
               
            }
            else
            {
               if (pos1 != null)
               {
                  Grid.ClearTileHighlight(pos1);
               }
               
               pos1 = null;
               pos2 = null;
            }
            
            // Releasing keeps the selection in tap mode, so the second tile can be picked with a
            // new tap.
            return true;
         }
         
         return false;
      }
      else
      {
         // Drag mode: pressing selects the first tile and dragging onto another sets the target;
         // releasing the button drops the selection.
         if (Input.GetMouseButton(0))
         {
            GridPosition pos = Grid.ScreenToGridPosition(Input.mousePosition);
            if (pos == null)
            {
               if (pos1 != null)
               {
                  Grid.ClearTileHighlight(pos1);
               }
               
               pos1 = null;
               pos2 = null;
            }
            else if (_restrictedMovePositions == null || _restrictedMovePositions.Contains(pos))
            {
               // Only the first frame of a press can select, so a drag started off the board
               // cannot pick a tile later.
               if (pos1 == null && !dragging)
               {
                  GlobalAudio.Play("UI_Gem_Tap");
                  pos1 = pos;
                  Grid.HighlightTile(pos1);
               }
               else if (pos1 != null && !pos.Equals(pos1) && dragging)
               {
                  // The target is set only while dragging. A fresh press on another tile starts
                  // nothing because pos1 is already set.
                  pos2 = pos;               
                  Grid.ClearTileHighlight(pos1);
               }
            }
            else
            {
               if (pos1 != null)
               {
                  Grid.ClearTileHighlight(pos1);
               }
               
               pos1 = null;
               pos2 = null;
            }
            
            return true;
         }
         
         // Letting go without reaching a second tile clears the highlight and the selection.
         if (pos1 != null)
         {
            Grid.ClearTileHighlight(pos1);
         }
         
         pos1 = null;
         pos2 = null;

         return false;
      }
   }
   
   /// <summary>
   /// Cascades the board until it settles. Each pass clears all matches, resolves charms and
   /// refills. The loop stops when a refill changes no cells, or from the second pass on when
   /// nothing matched and no charms fired. Depth rises by one for each pass that had matches and is
   /// used for the bonus message and the happy animation.
   /// </summary>
   private IEnumerator ResolveGrid(int depth)
   {           
      // The first pass always refills, even with no matches, so empty cells left by pops get
      // filled.
      int curIteration = 0;
      while (true)
      {
         IAsyncRoutine<int> resolutionRoutine = new AsyncRoutine<int>(ResolveMatches2(depth));
         yield return StartAndWaitFor(resolutionRoutine);
         int iterations = resolutionRoutine.Value;
         // Example: a move starts at depth 1; two more passes with matches make it 3, above 2, so
         // the dragon plays happy.
         if (iterations > 0)
         {
            ++depth;
         }
         
         IAsyncRoutine<int> charmRoutine = new AsyncRoutine<int>(Grid.ResolveCharms());
         yield return StartAndWaitFor(charmRoutine);
         int charms = charmRoutine.Value;
         // On the first pass, the refill still runs once so that holes from the action are filled.
         if (curIteration > 0 && iterations == 0 && charms == 0)
         {
            break;
         }
         
         IAsyncRoutine<GridCell[]> refillGridRoutine = new AsyncRoutine<GridCell[]>(Grid.Refill());
         yield return StartAndWaitFor(refillGridRoutine);
         GridCell[] updatedCells = refillGridRoutine.Value;
         // A refill that changes no cells means the board has settled.
         if (updatedCells.Length == 0)
         {            
            break;
         }
         
         ++curIteration;
      }
      
      // Saved for FireMoveResolvedEvent, which runs right after this in ExecutePlayerMove.
      _chainDepth = depth;
      Grid.ClearCellPoppedFlag();
      StartCoroutine(UI.FlashBonusMessage(depth));
      // Only chains deeper than 2 make the dragon play happy.
      if (depth > 2)
      {
         Dragon.PlayHappy(DragonData.Age);
      }
      
      UI.UpdateUI();
   }

   /// <summary>
   /// Clears match groups until none remain and counts how many passes found any. The count is
   /// yielded last as the result.
   /// </summary>
   private IEnumerator ResolveMatches2(int depth)
   {
      int iterations = 0;
      while (true)
      {         
          // Popped flags are cleared before each search.
          Grid.ClearCellPoppedFlag();
         TileMatch[] matches = Grid.FindAllTileMatches2();
         if (matches.Length == 0)
         {
            break;
         }
         
         ++iterations;                
         yield return StartAndWaitFor(Grid.ProcessTileMatches2(matches, depth));
      }
      
      // Yielded last so that the async wrapper's value is this count.
      yield return iterations;
   }
   
   private Dictionary<GridCell, List<TileMatch>> FilterTileMatches(List<TileMatch> matches)
   {
      List<TileMatch> filtered = new List<TileMatch>();
      Dictionary<GridCell, List<TileMatch>> processed = new Dictionary<GridCell, List<TileMatch>>();
      Dictionary<GridCell, Dictionary<GridCell, List<TileMatch>>> coordinates = new Dictionary<GridCell, Dictionary<GridCell, List<TileMatch>>>();
      
      foreach (TileMatch match in matches)
      {
         if (!processed.ContainsKey(match.Origin))
         {
            processed[match.Origin] = new List<TileMatch>();
         }
         
         processed[match.Origin].Add(match);
         
         if (!coordinates.ContainsKey(match.FirstCell))
         {
            coordinates[match.FirstCell] = new Dictionary<GridCell, List<TileMatch>>();
         }
         
         if (!coordinates[match.FirstCell].ContainsKey(match.LastCell))
         {
            coordinates[match.FirstCell][match.LastCell] = new List<TileMatch>();
         }
         
         coordinates[match.FirstCell][match.LastCell].Add(match);
      }
      
      foreach (Dictionary<GridCell, List<TileMatch>> coor in coordinates.Values)
      {
         foreach (List<TileMatch> opts in coor.Values)
         {
            TileMatch result = null;
            foreach (TileMatch opt in opts)
            {
               if (processed[opt.Origin].Count == 2)
               {
                  result = opt;
                  break;
               }
            }
            
            if (result == null)
            {
               result = opts[Utils.Random.Next(opts.Count)];
            }
            
            filtered.Add(result);
         }
      }
      
      processed = new Dictionary<GridCell, List<TileMatch>>();
      foreach (TileMatch match in filtered)
      {
         if (!processed.ContainsKey(match.Origin))
         {
            processed[match.Origin] = new List<TileMatch>();
         }
         
         processed[match.Origin].Add(match);
      }
      
      return processed;
   }
   
   /// <summary>
   /// Auto-play loop. After a one-second wait it fires the dragon power when ready, otherwise plays
   /// the current hint move. The action's PreAction sets _isProcessing at once, so the next pass
   /// waits for the action to finish.
   /// </summary>
   private IEnumerator AutoPlayer()
   {
      yield return new WaitForSeconds(1.0f);
      while (!_gameOver)
      {
         // Waits for an idle game with a hint, so it only ever plays moves taken from the move
         // list.
         while (_isAsleep || _isPaused || _isProcessing || _hintMove == null)
         {
            yield return null;
         }
         
         if (IsDragonPowerAvailable && Dragon.CanExecutePower(Grid))
         {
            StartCoroutine(ExecuteDragonPower());
         }
         else
         {
            StartCoroutine(ExecutePlayerMove(_hintMove));
         }
      }
   }
   
   /// <summary>
   /// Swaps the tiles in the model first, then animates them to their new cells in parallel.
   /// </summary>
   private IEnumerator DoMove(PlayerMove move)
   {      
      Grid.SwapCellTiles(move.Cell1, move.Cell2);
      List<IEnumerator> ops = new List<IEnumerator>();
      
      // Bypass key/lock swap
      TileType move1TileType = move.Cell1.Tile.Type;
      // The types are read after the swap, so Cell1 now holds the tile that came from Cell2.
      TileType move2TileType = move.Cell2.Tile.Type;
      
      // For a lock and key, only the key tile animates, drawn with the moving-tile render order;
      // the lock stays where it is.
      if (move1TileType == TileType.LOCK && move2TileType == TileType.KEY)
      {
         ops.Add(Grid.MoveTileToCellPosition(move.Cell2, RenderOrder.TILE_MOVE));
      }
      else if (move1TileType == TileType.KEY && move2TileType == TileType.LOCK)
      {
         ops.Add(Grid.MoveTileToCellPosition(move.Cell1, RenderOrder.TILE_MOVE));
      }
      else
      {
         // Call both to handle undoing of invalid swaps
         ops.Add(Grid.MoveTileToCellPosition(move.Cell1, RenderOrder.TILE));
         ops.Add(Grid.MoveTileToCellPosition(move.Cell2, RenderOrder.TILE));
      }
      
      yield return StartAndWaitForParallelExecution(ops);
   }
   
   /// <summary>
   /// Swaps the tiles back, animates both home, and then shakes them.
   /// </summary>
   private IEnumerator UndoMove(PlayerMove move)
   {
      Grid.SwapCellTiles(move.Cell1, move.Cell2);
      yield return StartAndWaitForParallelExecution(new IEnumerator[] { Grid.MoveTileToCellPosition(move.Cell1, RenderOrder.TILE), Grid.MoveTileToCellPosition(move.Cell2, RenderOrder.TILE) });
      yield return StartAndWaitFor(Grid.ShakeTileSprites(new GridCell[] { move.Cell1, move.Cell2 }));
   }
   
   /// <summary>
   /// Counts the types and factions of the two moved tiles. Example: two red basic tiles give BASIC
   /// 2 and the faction 2; different ones give 1 each.
   /// </summary>
   private void FireTileMoveEvent(PlayerMove move)
   {
      Dictionary<string, int> stats = new Dictionary<string, int>();
      stats.Add(move.Cell1.Tile.Type.ToString(), 1);
      stats.Add(move.Cell1.Tile.Faction.ToString(), 1);
      // The tile types are read after the swap, so Cell1 and Cell2 hold each other's old tiles,
      // but both tiles are counted either way.
      if (move.Cell2.Tile.Type == move.Cell1.Tile.Type)
      {
         stats[move.Cell1.Tile.Type.ToString()]++;
      }
      else
      {
         stats[move.Cell2.Tile.Type.ToString()] = 1;
      }
      
      if (move.Cell2.Tile.Faction == move.Cell1.Tile.Faction)
      {
         stats[move.Cell1.Tile.Faction.ToString()]++;
      }
      else
      {
         stats[move.Cell2.Tile.Faction.ToString()] = 1;
      }
      
      GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMOVE, stats));
   }
   
   /// <summary>
   /// Reports the score gained and the cascade depth from the last ResolveGrid.
   /// </summary>
   private void FireMoveResolvedEvent(int delta)
   {
      Dictionary<string, int> props = new Dictionary<string, int>();
      props.Add("SCORE", delta);
      props.Add("DEPTH", _chainDepth);
      GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMOVERESOLVED, props));
   }
   
   private void FireMoveCompleteEvent()
   {
      GameEventManager.FireEvent(new GameEvent(GameEventType.TILEMOVECOMPLETE, null));
   }
   
   /// <summary>
   /// Commits a valid swap. It fires the move event, runs any special-tile combo from the two
   /// swapped tiles, then clears the matches found at both cells as one group at depth 0.
   /// </summary>
   private IEnumerator CommitMove(PlayerMove move, List<TileMatch> cell1Matches, List<TileMatch> cell2Matches)
   {
      GlobalAudio.Play("UI_Gem_Swap");
      FireTileMoveEvent(move);
      // Combos run before the matches, so a special tile swapped into place triggers before normal
      // matching.
      yield return StartAndWaitFor(Grid.ProcessSwapCombos(move.Cell1, move.Cell2));
      List<TileMatch> matches = new List<TileMatch>();
      matches.AddRange(cell1Matches);
      matches.AddRange(cell2Matches);
      yield return StartAndWaitFor(Grid.ProcessTileMatches2(matches.ToArray(), 0));
   }


   public int DragonPower
   {
      get { return _dragonPower; }
   }
   
   /// <summary>
   /// The threshold depends on the dragon's age, used as an index into the power thresholds.
   /// </summary>
   public int DragonPowerThreshold
   {
      get { return DragonAcademyController.DragonConfig.PowerThresholds[(int)DragonData.Age]; }
   }
   
   /// <summary>
   /// The meter counts as full only at exactly the threshold, which the increment cap and
   /// FillDragonPower both keep.
   /// </summary>
   public bool IsDragonPowerAvailable
   {
      get { return _dragonPower == DragonPowerThreshold; }
   }
   
   public bool IsDragonPowerIncrementable { get; private set; }   
   public bool AreTreatsEnabled { get; private set; }
   
   /// <summary>
   /// Increases the meter by one, up to the threshold, and updates the glow.
   /// </summary>
   public void IncrementDragonPower()
   {
      if (_dragonPower < DragonPowerThreshold)
      {
         ++_dragonPower;
         UpdateDragonGlow();
      }
   }
   
   /// <summary>
   /// Sets the meter to full and updates the glow; the dragon power start booster uses this.
   /// </summary>
   public void FillDragonPower()
   {
      _dragonPower = DragonPowerThreshold;
      UpdateDragonGlow();
   }
   
   public void ResetDragonPower()
   {
      _dragonPower = 0;
      UpdateDragonGlow();
   }
   
   /// <summary>
   /// Leaves the meter one short of full.
   /// </summary>
   public void AlmostFillDragonPower()
   {
      _dragonPower = DragonPowerThreshold - 1;
      UpdateDragonGlow();
   }
   
   /// <summary>
   /// Below full, the glow grows with the charge from 0.25 to 1.0; at full it jumps to 1.25 with
   /// the full-power look.
   /// </summary>
   private void UpdateDragonGlow()
   {
      if (_dragonPower < DragonPowerThreshold)
      {
         // Example: power 2 of threshold 8 gives 0.25 + 0.75 × 0.25 = 0.4375.
         float size = 0.25f + 0.75f * Mathf.Min((float)_dragonPower / (float)DragonPowerThreshold, 1.0f);
         DragonGlow.SetSize(size);
         DragonGlow.SetFullPower(false);
      }
      else
      {
         DragonGlow.SetSize(1.25f);
         DragonGlow.SetFullPower(true);
      }
   }
}
