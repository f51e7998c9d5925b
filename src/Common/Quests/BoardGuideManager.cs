/*
 * Runs scripted tutorial steps for a level from its BoardGuideConfig. Awake maps each action key
 * to a method name, and RunBoardGuides invokes those methods with SendMessage, passing each step's
 * parameter dictionary. Enable waits for the game to initialise, runs the start steps, starts a
 * coroutine that runs the win steps at game over, and subscribes HandleGameEvent, which runs the
 * move-start or move-end steps whose move count equals the moves used. Hiding a basic dialog can
 * chain into callback steps named by that dialog. Disable stops the dispatch, unsubscribes and
 * clears every guide effect.
 */
using System.Collections.Generic;
using System.Collections;
using ClientSDK.Renrevel;
using JsonFx.Json;
using UnityEngine;
using System.Linq;
using System;

/**
The BoardGuideManager is responsible for showing interactive guiding dialogs or
overlays when the player has a certain board. This was written for the dragon
academy section and should be metadata driven for the level.
*/
public class BoardGuideManager : UIScript
{
    /// <summary>
    /// Global switch; when false HandleEnable still waits for init but runs no steps and subscribes
    /// nothing.
    /// </summary>
    public static bool TUTORIAL_ENABLED = true;
    private const string BASIC_IMAGE_PATH = "Prefabs/Dialogs/GuideBasicImages/";

    public const int DRAGON_POWER_LEVEL = 11;
    public const int HAMMER_INTRO_LEVEL = 13;
    public const int WAND_INTRO_LEVEL = 14;

    /// <summary>
    /// Set by the most recent Awake.
    /// </summary>
    public static BoardGuideManager Instance;
    public GameController Game;
    public GameUIController UI;

    public GameObject GuideBasicDialogPrefab;
    public GameObject GuideComboDialogPrefab;
    public GameObject GuideUnlockDialogPrefab;
    public GameObject GuideNoMovesDialogPrefab;

    /// <summary>
    /// The dialog most recently opened by a step; HideDialog clears it before running any callback
    /// steps.
    /// </summary>
    private BaseDialog _currentGuideDialog;

    /// <summary>
    /// Action key to method name. SendMessage calls by name, so renaming a step method must be
    /// matched here, and keys not listed are ignored.
    /// </summary>
    private Dictionary<string, string> GuideClassDict;

    private string _currentHumanId;
    private string _currentLevelId;
    private bool _isEnabled;
    private bool _isStartGuides;
    /// <summary>
    /// Set by GlowBooster and cleared by OnSkipGuidePressed and UnglowBoosters.
    /// </summary>
    private bool _spotlightingBooster;

    public void Awake() {
        GuideClassDict = new Dictionary<string, string>();

        // Maps a key to an internal class method so other guide
        // files can specify actions that are triggered at certain
        // event timings.
        GuideClassDict["hints"] = "ConfigureHints";
        GuideClassDict["basic_dialog"] = "ShowBasicDialog";
        GuideClassDict["combo_dialog"] = "ShowComboDialog";
        GuideClassDict["item_unlock_dialog"] = "ShowItemUnlockedDialog";
        GuideClassDict["hide_dialog"] = "HideDialog";
        GuideClassDict["only_tiles_enabled"] = "EnableOnlyTheseTiles";
        GuideClassDict["spotlight_tiles"] = "SpotlightTiles";
        GuideClassDict["drop_tile_next"] = "DropTileNextMove";
        GuideClassDict["almost_fill_dragon_power"] = "AlmostFillDragonPower";
        GuideClassDict["fill_dragon_power"] = "FillDragonPower";
        GuideClassDict["show_bottom_hud"] = "ShowBottomHUD";
        GuideClassDict["dim_bottom_hud"] = "DimBottomHUD";
        GuideClassDict["show_dragon_arrow"] = "ShowDragonArrow";
        GuideClassDict["glow_booster"] = "GlowBooster";
        GuideClassDict["unglow_boosters"] = "UnglowBoosters";

        Instance = this;
    }

    public void Start() {

    }

    /// <summary>
    /// Moving the map closes a basic guide dialog that allows closing anywhere; the dialog stays
    /// recorded as current.
    /// </summary>
    public void HandleQuestEvent(QuestEvent e) {
        if (e.Type == QuestEventType.MOVE_MAP) {
            if (_currentGuideDialog != null && _currentGuideDialog is GuideBasicDialog) {
                if ((_currentGuideDialog as GuideBasicDialog).DoesAnywhereClose()) {
                    _currentGuideDialog.AnimateOut();
                }
            }
        }
    }

    public void Enable() {
        _isEnabled = true;
        // Started by name so Disable can stop it by name.
        StartCoroutine("HandleEnable");
    }

    public void Disable() {
        _isEnabled = false;
        // Unsubscribed before the guide state is reset so no further game events reach
        // HandleGameEvent.
        Game.GameEventManager.RemoveGameEventHandler(new GameEventHandler(HandleGameEvent));
        OnSkipGuidePressed();
        StopCoroutine("HandleEnable");
        StopCoroutine("RunBoardWinGuides");
    }

    private IEnumerator HandleEnable() {
        // Guide steps touch the grid and UI, so nothing runs until the game reports it is
        // initialised.
        yield return StartAndWaitFor(WaitForGameInit());

        if(TUTORIAL_ENABLED)
        {
            BoardGuideConfig mconfig = GameController.BoardGuideConfig;

            // Re-checks the flag so a Disable during the wait prevents any steps.
            if (mconfig != null && _isEnabled)
            {
                _currentHumanId = mconfig.HumanId;
                _currentLevelId = mconfig.Id;
                                RunBoardStartGuides();
                StartCoroutine(RunBoardWinGuides());

                // Removing first keeps a repeated Enable from subscribing twice; a new delegate
                // for the same method and target compares equal, so the remove finds the earlier
                // one.
                Game.GameEventManager.RemoveGameEventHandler(new GameEventHandler(HandleGameEvent));
                Game.GameEventManager.AddGameEventHandler(new GameEventHandler(HandleGameEvent));
            }
        }
    }

    public void HandleGameEvent(GameEvent e) {
        // Once the game is over, move and booster events are ignored and the open guide dialog is
        // clicked instead.
        if (!Game.IsGameOver()) {
            if (e.Type == GameEventType.TILEMOVE || e.Type == GameEventType.DRAGONPOWERSTARTING) {
                if (e.Type == GameEventType.DRAGONPOWERSTARTING) {
                    Game.HideDragonGuideArrow();
                }

                BoardGuideConfig config = GameController.BoardGuideConfig;
                if (config != null && config.BoardMoveStartGuides != null) {
                    // Only the first set whose MoveCount equals the moves used runs. Example: sets
                    // for moves 0 and 2 with two moves used run only the move-2 steps.
                    foreach (MoveGuideSet guideSet in config.BoardMoveStartGuides) {
                        int moveCount = guideSet.MoveCount;
                        if (Game.Constraints.MovesUsed == moveCount) {
                            RunBoardGuides(guideSet.Guides);
                            break;
                        }
                    }
                }
            } else if (e.Type == GameEventType.TILEMOVECOMPLETE) {
                BoardGuideConfig config = GameController.BoardGuideConfig;
                if (config != null && config.BoardMoveEndGuides != null) {
                    foreach (MoveGuideSet moveGuide in config.BoardMoveEndGuides) {
                        if (Game.Constraints.MovesUsed == moveGuide.MoveCount) {
                            RunBoardGuides(moveGuide.Guides);
                            break;
                        }
                    }
                }
            } else if (e.Type == GameEventType.BOOSTERPRESSED) {
                OnSkipGuidePressed(); // Hide the current guide if we press a booster
                if (_spotlightingBooster) {
                    UI.EnableBoosterButtons(false);
                }
            } else if (e.Type == GameEventType.BOOSTEREXECUTES) {
                OnSkipGuidePressed(); // Hide the current guide if we press a booster
            }
        }
        else if (_currentGuideDialog != null) {
            _currentGuideDialog.OnClick();
        }
    }

    private IEnumerator WaitForMove(int moveCount) {
        yield return WaitUntil(delegate {
            return Game.Constraints.MovesUsed == moveCount && !Game.IsProcessing();
        });
    }

    private IEnumerator WaitForGameOver() {
        yield return WaitUntil(delegate {
            return Game.IsGameOver();
        });
    }

    private IEnumerator WaitForGameInit() {
        yield return WaitUntil(delegate {
            return Game.IsInitialized();
        });
    }

    /// <summary>
    /// Steps run in the dictionary's enumeration order; a null map does nothing, and a Disable
    /// during one step stops the steps after it.
    /// </summary>
    private void RunBoardGuides(Dictionary<string, Dictionary<string, object>> boardGuides) {
                if(boardGuides == null)
                {
                        return;
                }
        foreach (KeyValuePair<string, Dictionary<string, object>> kvp in boardGuides) {
            if (GuideClassDict.ContainsKey(kvp.Key) && _isEnabled) {
                string methodName = GuideClassDict[kvp.Key];
                Dictionary<string, object> guideParams = kvp.Value;
                gameObject.SendMessage(methodName, guideParams);
            }
        }
    }

    /// <summary>
    /// Marks that start steps ran, which GlowBooster checks; the config must be non-null here.
    /// </summary>
    public void RunBoardStartGuides() {
        _isStartGuides = true;

        BoardGuideConfig mconfig = GameController.BoardGuideConfig;
        RunBoardGuides(mconfig.BoardStartGuides);
    }

    public IEnumerator RunBoardWinGuides() {
        // The win steps wait for game over; the config must still be non-null then.
        yield return StartAndWaitFor(WaitForGameOver());

        BoardGuideConfig mconfig = GameController.BoardGuideConfig;
        RunBoardGuides(mconfig.BoardWinGuides);
    }

    public void RunCallbackGuide(string callbackId, CallbackGuideSet[] callbackGuideSet) {
        bool validCallback = false;
        // Only the first set with a matching id runs; with no match the current dialog is hidden
        // instead.
        foreach (CallbackGuideSet cbSet in callbackGuideSet) {
            if (callbackId == cbSet.CallbackId) {
                validCallback = true;
                RunBoardGuides(cbSet.Guides);
                break;
            }
        }

        if (!validCallback) {
            HideDialog();
        }
    }

    private List<BoardGuideConfig> LoadGuidesFromServer() {
        return new List<BoardGuideConfig>();
    }

    /// <summary>
    /// Undoes every guide effect: hint timing, move restrictions, grid dimming, booster glow and
    /// swap arrows, then hides the dialog, which may start callback steps.
    /// </summary>
    private void OnSkipGuidePressed() {
        StartCoroutine(Game.ResetDefaultHintInterval(true));
        Game.ClearRestrictedMoves();
        Game.UndimGrid();
        _spotlightingBooster = false;
        UI.ClearBoosterGuides();
        Game.ClearSwapArrows();
        HideDialog();
    }

    public void ShowBasicDialog(Dictionary<string, object> guideParams) {
        // The bottom HUD stays dimmed until the dialog closes, is hidden, or a step shows the HUD.
        Game.BottomUIDimmer.SetActive(true);

        BasicDialogGuideConfig guideConfig = JsonReader.CoerceType(guideParams, new BasicDialogGuideConfig());

        GuideBasicDialogInputData dialogData = new GuideBasicDialogInputData(
            guideConfig.Text,
            BASIC_IMAGE_PATH + guideConfig.Image,
            guideConfig.VerticalAlignOffset,
            guideConfig.AnywhereCloses,
            guideConfig.ShowAnywhereText,
            guideConfig.SkipAvailable,
            OnSkipGuidePressed
        );
        dialogData.DialogId = _currentHumanId;
        dialogData.LevelId = _currentLevelId;

        // The close callback carries the step's CallbackId, which HideDialog reads back to chain
        // callback steps.
        BaseDialog<GuideBasicDialogInputData, int> guideBasicDialog = UI.CreateDialog<GuideBasicDialogInputData, int>(GuideBasicDialogPrefab);
        (guideBasicDialog as GuideBasicDialog).SetCloseCallback(OnGuideDialogClosed, guideConfig.CallbackId);
        StartCoroutine(guideBasicDialog.ShowModal(dialogData, dialogData.AnywhereCloses, 0.0f, guideConfig.IsModal, guideConfig.LimitInputToDialogs, guideConfig.BgAlpha));

        _currentGuideDialog = guideBasicDialog;
    }

    private void OnGuideDialogClosed() {
        Game.BottomUIDimmer.SetActive(false);
    }

    public void ShowComboDialog(Dictionary<string, object> guideParams) {
        ComboDialogGuideConfig guideConfig = JsonReader.CoerceType(guideParams, new ComboDialogGuideConfig());

        ObjectiveComboDialogData dialogData = new ObjectiveComboDialogData(
            guideConfig.TopText,
            guideConfig.BottomText,
            BASIC_IMAGE_PATH + guideConfig.TopImage,
            BASIC_IMAGE_PATH + guideConfig.BottomImage,
            guideConfig.VerticalAlignOffset,
            guideConfig.AnywhereCloses,
            true
        );

        BaseDialog<ObjectiveComboDialogData, int> comboGuideDialog = UI.CreateDialog<ObjectiveComboDialogData, int>(GuideComboDialogPrefab);

        if (guideConfig.IsModal) {
            // Modal combo dialogs always limit input and pass -1 for the background alpha instead
            // of values from the step.
            StartCoroutine(comboGuideDialog.ShowModal(dialogData, guideConfig.AnywhereCloses, 0.0f, true, true, -1));
        } else {
            StartCoroutine(comboGuideDialog.ShowNonModal(dialogData, true));
        }

        // Combo dialogs are not GuideBasicDialog, so hiding one never runs callback steps.
        _currentGuideDialog = comboGuideDialog;
    }

    public void HideDialog() {
        Game.BottomUIDimmer.SetActive(false);

        if (_currentGuideDialog != null) {
            _currentGuideDialog.AnimateOut();
        }

        BaseDialog currentDialog = _currentGuideDialog;
        // Cleared before callbacks run, so a step that opens a new dialog becomes the current one,
        // and a HideDialog from a missing callback id finds nothing to chain.
        _currentGuideDialog = null;

        if (currentDialog is GuideBasicDialog) {
            string callbackId = (currentDialog as GuideBasicDialog).GetGuideCallbackId();
            // Reads the level config, so a basic dialog may only be hidden while the game holds a
            // non-null BoardGuideConfig.
            CallbackGuideSet[] callbackGuideSet = GameController.BoardGuideConfig.CallbackGuides;

            if (callbackId != string.Empty && callbackGuideSet != null) {
                RunCallbackGuide(callbackId, callbackGuideSet);
            }
        }
    }

    public void EnableOnlyTheseTiles(Dictionary<string, object> guideParams) {
        EnableTilesGuide guideConfig = JsonReader.CoerceType(guideParams, new EnableTilesGuide());

        // GridPositions must be non-null; its length is read below.
        Game.RestrictedMovePositions = guideConfig.GridPositions;

        if (guideConfig.GridPositions.Length > 0) {
            GridCell curCell = Game.Grid.GetCell(guideConfig.GridPositions[0]);

            // With two or more positions, swap arrows point from the first cell to the second;
            // with one, only the restriction applies.
            if (guideConfig.GridPositions.Length > 1) {
                GridCell nextCell = Game.Grid.GetCell(guideConfig.GridPositions[1]);
                Game.ShowSwapDirections(curCell, nextCell);
            }
        }
    }

    public void SpotlightTiles(Dictionary<string, object> guideParams) {
        SpotlightTilesGuide guideConfig = JsonReader.CoerceType(guideParams, new SpotlightTilesGuide());
        Game.DimGrid(guideConfig.GridPositions);
    }

    public void DropTileNextMove(Dictionary<string, object> guideParams) {
    }

    /// <summary>
    /// Enabling restarts the hint timer; disabling hides any hint already shown before turning
    /// hints off.
    /// </summary>
    public void ConfigureHints(Dictionary<string, object> guideParams) {
        HintsGuide guideConfig = JsonReader.CoerceType(guideParams, new HintsGuide());

        Game.HintEnabled = guideConfig.Enabled;
        if (guideConfig.Enabled) {
            Game.HintEnabled = true;
            StartCoroutine(Game.ResetDefaultHintInterval(true));

        } else {
            Game.HideHints();
            Game.HintEnabled = false;
        }
    }

    public void GlowBooster(Dictionary<string, object> guideParams) {
        _spotlightingBooster = true;
        GlowBoosterGuide guideConfig = JsonReader.CoerceType(guideParams, new GlowBoosterGuide());

        BoosterType booster = Utils.GetBoosterEnumByValue(guideConfig.Index);

        // Without that booster in stock the tutorial cannot go on, so guides are cleared and the
        // manager disabled; when start steps have run, the level objectives dialog is shown.
        if (Account.Instance.PrivateData.GetBoosterCount(booster) == 0) { // We have no boosters available
            OnSkipGuidePressed();
            Disable();
            if(_isStartGuides)
            {
                StartCoroutine(ShowObjectivesDialog());
            }
        }
        else
        {
            UI.SpotlightBoosterGuide(booster);
        }
    }

    private IEnumerator ShowObjectivesDialog()
    {
        yield return StartAndWaitFor(UI.ShowLevelObjectivesDialog(Game.Objectives));
    }

    public void UnglowBoosters() {
        _spotlightingBooster = false;
        UI.DisableBoosterButtonGlow();
    }

    /// <summary>
    /// These parameterless actions are SendMessage targets from RunBoardGuides and ignore the step
    /// parameters.
    /// </summary>
    public void AlmostFillDragonPower() {
        Game.AlmostFillDragonPower();
    }

    public void FillDragonPower() {
        Game.FillDragonPower();
    }

    public void ShowBottomHUD() {
        Game.BottomUIDimmer.SetActive(false);
    }

    public void DimBottomHUD() {
        Game.BottomUIDimmer.SetActive(true);
    }

    public void ShowDragonArrow() {
        Game.ShowDragonGuideArrow();
    }
}
