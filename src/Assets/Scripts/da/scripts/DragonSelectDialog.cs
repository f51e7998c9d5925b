/*
 * Runs a carousel dialog for choosing a dragon. Configure builds one DragonSelectPanel and one
 * selection dot per dragon whose metadata has a default name, records their order in the static
 * DragonIdsOrderedForDialog, and fires a DragonSelectEvent so every panel slides into place around
 * the selected index. Arrow buttons and swipes move that index with wrap-around. SetSelectedDragon
 * refreshes the texts, the faction progress bar and a dragon model that a delayed coroutine loads,
 * and UpdateUI picks the use, purchase or locked button. OnAction or OnClose set _result before
 * Dispose, and Dispose stores a selected dragon as the account's current faction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ClientSDK.Utils;
using ClientSDK.Renrevel;

public class DragonSelectDialog : BaseDialog<string, DragonSelectOutputData>
{
    /// <summary>
    /// Horizontal distance between neighbouring panels; DragonSelectPanel multiplies it by its
    /// signed index distance from the selected dragon to get its local x.
    /// </summary>
    public const float DRAGON_BUTTON_OFFSET = 1037f;
    /// <summary>
    /// Ids of the listed dragons in panel order, rebuilt on every Configure; an index here matches
    /// a panel's DialogIndex and the dot at the same position in _selectionDots.
    /// </summary>
    public static string[] DragonIdsOrderedForDialog;
    public GameObject OptionsContainer;
    public GameObject DragonSelectPanelPrefab;

    public GameObject LockedIcon;

    public GameObject PreviousArrow;
    public GameObject NextArrow;

    public GameObject Frame;
    public SpriteText DragonName;
    public SpriteText DragonAbilityText;
    public SpriteText DragonLikesText;

    public GameObject DragonUnlockSection;
    public SpriteText DragonUnlockText;
    public GameObject RedRibbon;
    public GameObject GreenRibbon;

    public UIActionBtn GreenButton;
    public UIButton BlueButton;
    public UIButton DisabledButton;
    public SpriteText ButtonText;
    public SpriteText DisabledButtonText;

    public GameObject PerchDragonContainer;
    public SpriteText PerchDragonLevel;
    public GameObject LoadingEgg;
    public PackedSprite DragonRune;

    public GameObject SelectionDotPrefab;

    public GameObject[] ProgressBarPrefabs;
    public GameObject ProgressBarHolder;
    private GameObject _currentProgressBar;

    
    private Vector3 _originalInfoPosition;
    public PackedSprite PerchDragonHeadshot;

    private DragonSelectPanel _selectedPanel;
    private VirtualAnimatedFamiliar _dragon;
    private Dictionary<string, DragonSelectPanel> _dragonIconDict;
    private List<GameObject> _dragonHeadIcons;
    private List<GameObject> _selectionDots;
    private string _selectedDragonId;
    private int _currentDialogIndex;

    /// <summary>
    /// Set false for _moveLockTime seconds after each arrow press or swipe, so presses inside that
    /// window are ignored and slide tweens and model reloads do not pile up.
    /// </summary>
    private bool _moveEnabled = true;
    private float _moveLockTime = 0.35f;

    public Vector3 FamiliarOffset = new Vector3(0f, 50f, 0f);
    /// <summary>
    /// The negative x scale mirrors the dragon model horizontally.
    /// </summary>
    public Vector3 FamiliarScale = new Vector3(-1.4f, 1.4f, 1f);

    public DragonController Dragon { get; private set; }

    /// <summary>
    /// A dragon id that the next Configure opens on in place of its argument; it is cleared as soon
    /// as it is read, so it applies once. OnAction sets it when the player picks an unowned dragon
    /// to purchase.
    /// </summary>
    public static string DeeplinkedDragon = null;
    /// <summary>
    /// The id used, after any deeplink override, must belong to a listed dragon, because
    /// SetSelectedDragon reads it through the dictionary indexer, which throws for a missing key.
    /// </summary>
    public override void Configure(string selectedDragonId)
    {
        Dictionary<string, DragonMetadata> dragonMetadatas = DragonAcademyController.DragonConfig.Metadata;
        if (DeeplinkedDragon != null)
        {
            selectedDragonId = DeeplinkedDragon;
            DeeplinkedDragon = null;
        }
        // Cancel is the default result, so closing by any path that does not set _result reports
        // no choice.
        _result = new DragonSelectOutputData(
            Response.CANCEL,
            null);
            

        _dragonIconDict = new Dictionary<string, DragonSelectPanel>();
        _dragonHeadIcons = new List<GameObject>();
        _selectionDots = new List<GameObject>();

        GameObject selectionDotsHolder = new GameObject("SelectionDots");
        int dotPadding = 40;
        selectionDotsHolder.transform.parent = Frame.transform;

        // Counts only dragons that pass the name check, so panel indices, dot indices and array
        // positions stay contiguous even when metadata entries are skipped.
        int dialogCountIndex = 0;
        var orderedDragonIds = new List<string>();
        foreach (KeyValuePair<string, DragonMetadata> pair in dragonMetadatas)
        {
            if (
                pair.Value == null ||
                string.IsNullOrEmpty(pair.Value.DefaultName)) continue;
            string dragonId = pair.Key;
            bool isSelectedDragon = dragonId == selectedDragonId;
            if (isSelectedDragon)
            {
                _currentDialogIndex = dialogCountIndex;
            }

            GameObject go = (GameObject)Instantiate(DragonSelectPanelPrefab);
            go.transform.parent = OptionsContainer.transform;
            go.transform.localPosition = new Vector3(
                0,
                0,
                -20);

            DragonSelectPanel panel = go.GetComponent<DragonSelectPanel>();
            panel.SetDragonId(dragonId);
            panel.DialogIndex = dialogCountIndex;
            panel.SetLabelText(pair.Value.DefaultName);
            // Null when the account does not own the dragon; the panel's Data setter uses that to
            // decide whether the panel is locked.
            panel.Data = Account.Instance.PrivateData.GetDragon(dragonId);

            _dragonIconDict[dragonId] = panel;
            _dragonHeadIcons.Add(go);
            // The selected dragon's panel image and label start hidden, since the centre slot
            // shows the full dragon model instead.
            if (isSelectedDragon)
            { 
                panel.GetImage().SetActive(false);
                panel.GetLabel().gameObject.SetActive(false);
            }

            GameObject selectionDot = (GameObject)Instantiate(SelectionDotPrefab);
            selectionDot.GetComponent<UIStateToggleBtn>().EnableToggleState(false);
            selectionDot.transform.parent = selectionDotsHolder.transform;
            // Each later dot sits 40 units further left, so index 0 is the rightmost dot.
            selectionDot.transform.localPosition = new Vector3(
                -dialogCountIndex * dotPadding,
                0,
                -3);
            _selectionDots.Add(selectionDot);
            orderedDragonIds.Add(dragonId);

            ++dialogCountIndex;
        }
        DragonIdsOrderedForDialog = orderedDragonIds.ToArray();
        // Shifts the row back towards the centre: with 5 dragons the holder sits at x = 40 * 5 / 2
        // - 15 = 85, so the dots span 85 down to -75.
        selectionDotsHolder.transform.localPosition = new Vector3(
            dotPadding * dialogCountIndex / 2f - 15,
            -390,
            -40);

        SetSelectedDragon(selectedDragonId);
        ResetDots();
        // Fired once with the starting index so each panel computes its distance and moves to its
        // slot before any arrow is pressed.
        DragonSelectEvent.FireEvent(new DragonSelectEvent(DragonSelectEventType.NEXT_PRESSED, _currentDialogIndex));

        // The two arrows pop in 0.1 seconds apart.
        Invoke("RevealPreviousArrow", 0.2f);
        Invoke("RevealNextArrow", 0.3f);
        SwipeDetector sDetector = gameObject.GetComponentInChildren<SwipeDetector>();
        if (sDetector != null)
        {
            // Gives the detector the dialogs block key and lifts the block on that key, so swipes
            // reach OnSwipe while the dialog is open.
            sDetector.blockKey = SwipeDetector.SwipeBlockKey.DIALOGS;
            SwipeDetector.BlockInput(SwipeDetector.SwipeBlockKey.DIALOGS, false);
            sDetector.Swipe += OnSwipe;
        }
    }

    /// <summary>
    /// Raised by OnAction with the id and age of an owned dragon; the empty default handler lets it
    /// be invoked with no subscribers.
    /// </summary>
    public static event System.Action<string, DragonAge> DragonSelected = (s,d) => { };
    
    public enum Response
    {
        PURCHASE,
        SELECT,
        CANCEL
    }

    private void RevealPreviousArrow()
    {
        PreviousArrow.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        PreviousArrow.SetActive(true);
        StartCoroutine(iTween.ScaleTo(PreviousArrow,
            iTween.Hash(
            "scale", Vector3.one,
            "time", 0.45f,
            "easetype", iTween.EaseType.spring)));
    }

    private void RevealNextArrow()
    {
        NextArrow.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        NextArrow.SetActive(true);
        // The target x of -1 keeps the next arrow mirrored, a flipped copy of the previous arrow.
        StartCoroutine(iTween.ScaleTo(NextArrow,
            iTween.Hash(
            "scale", new Vector3(-1f, 1f, 1f),
            "time", 0.45f,
            "easetype", iTween.EaseType.spring)));
    }
    
    void OnSwipe(SwipeDetector.SwipeDirection direction)
    {
        // Left swipes go to OnNextPressed; every other direction counts as previous.
        if (direction == SwipeDetector.SwipeDirection.Left) { OnNextPressed(); }
        else { OnPreviousPressed(); }
    }

    private DragonSelectPanel GetPanel(string dragonId)
    {
        return _dragonIconDict[dragonId];
    }

    public void OnNextPressed()
    {
        if (!_moveEnabled) { return; }
        _moveEnabled = false;
        Invoke("ReenableMove", _moveLockTime);

        int dialogCount = DragonIdsOrderedForDialog.Length;
        // Next steps the index down and wraps from 0 to the last dragon: with 4 dragons, index 0
        // becomes 3. The event fires before SetSelectedDragon so panels start sliding while the
        // info refreshes.
        int newIndex = _currentDialogIndex - 1;
        if (newIndex < 0) { newIndex = dialogCount - 1; }
        _currentDialogIndex = newIndex;

        DragonSelectEvent.FireEvent(new DragonSelectEvent(
            DragonSelectEventType.NEXT_PRESSED,
            _currentDialogIndex));

        string dragonId = DragonIdsOrderedForDialog[_currentDialogIndex];
        SetSelectedDragon(dragonId);
    }

    public void OnPreviousPressed()
    {
        if (!_moveEnabled) { return; }
        _moveEnabled = false;
        Invoke("ReenableMove", _moveLockTime);

        int dialogCount = DragonIdsOrderedForDialog.Length;
        // Previous steps the index up and wraps from the last dragon to 0: with 4 dragons, index 3
        // becomes 0.
        int newIndex = _currentDialogIndex + 1;
        if (newIndex > dialogCount - 1) { newIndex = 0; }
        _currentDialogIndex = newIndex;

        DragonSelectEvent.FireEvent(new DragonSelectEvent(
            DragonSelectEventType.PREVIOUS_PRESSED,
            _currentDialogIndex));

        string dragonId = DragonIdsOrderedForDialog[_currentDialogIndex];
        SetSelectedDragon(dragonId);
    }

    private void ReenableMove()
    {
        _moveEnabled = true;
    }

    private void SetSelectedDragon(string dragonId)
    {
        _selectedDragonId = dragonId;
        _selectedPanel = _dragonIconDict[dragonId];
        // Stopping the named tweens and hiding the current model first keeps the old dragon from
        // showing while the new one loads.
        iTween.StopByName("InfoMoveTween");
        iTween.StopByName("InfoScaleTween");
        if (_dragon != null) { _dragon.gameObject.SetActive(false); }

        DragonMetadata md = DragonAcademyController.DragonConfig.Metadata[dragonId];

        if (_selectedPanel != null)
        {
            // Both coroutines are started with the string overload of StartCoroutine, which is
            // what lets them be stopped by name here; a new selection within the load delays
            // cancels the pending model and sound.
            StopCoroutine("ReloadDragon");
            StopCoroutine("PlayHappySound");
            DragonRune.gameObject.SetActive(false);

            _selectedPanel.DragonId = dragonId;
            DragonData data = _selectedPanel.Data;
            // An unowned dragon gets a fresh DragonData so the texts, level, progress bar and
            // model load can still use its id and age.
            if (data == null) { data = new DragonData(dragonId); }

            // The "[#rrggbb]" tags colour the heading in the faction colour and the rest black.
            DragonAbilityText.Text =
                "[#" + Utils.FactionHexColors[md.RuneFaction] + "]"
                + md.Specialty + ": [#000000]"
                + DragonConfig.FormatDragonAbility(md, data.Age);
            DragonLikesText.Text = "[#" + Utils.FactionHexColors[md.RuneFaction] + "]Likes: [#000000]" + md.LikesText;
            DragonName.Text = "[#" + Utils.FactionHexColors[md.RuneFaction] + "]" + (data != null ? data.Name : md.DefaultName);
            
            PerchDragonLevel.Text = data != null ? data.Level.ToString() : "1";

            if (_currentProgressBar != null)
            {
                Destroy(_currentProgressBar);
            }
            // The bar prefab is chosen by the faction's enum value used as an index into
            // ProgressBarPrefabs; the previous bar is destroyed first so only one exists.
            _currentProgressBar = (GameObject)Instantiate(ProgressBarPrefabs[(int)md.RuneFaction]);
            _currentProgressBar.transform.parent = ProgressBarHolder.transform;
            _currentProgressBar.transform.localPosition = new Vector3(0, 0, -20);
            _currentProgressBar.GetComponent<UIProgressBar>().Value = data != null ? data.LevelProgress : 0;
            _currentProgressBar.transform.localScale = new Vector3(1.1f, 1f, 1f);
            ProgressBarHolder.transform.localScale = new Vector3(0.9f, 1f, 1f);

            // The old model is destroyed here; ReloadDragon creates the replacement after its
            // delay.
            if (_dragon != null) { Destroy(_dragon.gameObject); }

            StartCoroutine("ReloadDragon", data);

        }
        ResetDots();
        UpdateUI();
    }

    /// <summary>
    /// Marks the dot at _currentDialogIndex as selected and every other dot as unselected; this
    /// relies on _selectionDots holding one dot per entry of DragonIdsOrderedForDialog in the same
    /// order, as Configure builds them together.
    /// </summary>
    private void ResetDots()
    {
        int i = 0;
        foreach (string dragonId in DragonIdsOrderedForDialog)
        {
            GameObject dot = _selectionDots[i];
            dot.GetComponent<UIStateToggleBtn>().SetToggleState(i == _currentDialogIndex ? "Selected" : "Unselected");
            ++i;
        }
    }

    /// <summary>
    /// Shows the loading egg after a 0.1 second delay.
    /// </summary>
    private IEnumerator ShowLoadingEgg()
    {
        yield return new WaitForSeconds(0.1f);
        LoadingEgg.SetActive(true);
    }

    /// <summary>
    /// Waits 0.5 seconds before building the model, so quick browsing stops this coroutine before
    /// any model is made; the familiar prefab is chosen by dragon id and age and parented under
    /// PerchDragonContainer.
    /// </summary>
    private IEnumerator ReloadDragon(DragonData data)
    {
        yield return new WaitForSeconds(0.5f);

        _dragon = AnimatedFamiliarManager.Instance.CreateVirtual
            (DragonConfig.GetDragonFamiliarPrefabPath(data.DragonId, data.Age),
            PerchDragonContainer.transform);
        _dragon.gameObject.SetActive(true);

        if (_dragon.FamiliarRenderer)
        {
            _dragon.FamiliarRenderer.transform.position = _dragon.FamiliarRenderer.transform.position + FamiliarOffset;
            _dragon.FamiliarRenderer.transform.localScale = FamiliarScale;
            // The renderer is turned off here and back on after WaitForEndOfFrame below, so the
            // model is not drawn during the frame it is created.
            _dragon.FamiliarRenderer.enabled = false;
        }

        SceneUtils.SetLayerRecursively(PerchDragonContainer.transform, "Dialogs");

        DragonMetadata md = DragonAcademyController.DragonConfig.GetDragonMetadata(data.DragonId);
        DragonRune.gameObject.SetActive(true);
        // The rune frame is picked by the faction's enum value, and the rune pops from 0.1 scale
        // to full size.
        DragonRune.SetFrame(0, (int)md.RuneFaction);
        DragonRune.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 1f);
        StartCoroutine(iTween.ScaleTo(DragonRune.gameObject,
            iTween.Hash(
            "scale", Vector3.one,
            "islocal", true,
            "time", 0.25f,
            "easetype", iTween.EaseType.spring)));

        yield return new WaitForEndOfFrame();
        if (_dragon.FamiliarRenderer)
        {
            _dragon.FamiliarRenderer.enabled = true;
        }

        yield return new WaitForSeconds(0.5f);
        _dragon.AnimatedFamiliar.PlayAnimation("happy win");

        // Started by name, like ReloadDragon, so SetSelectedDragon can stop it.
        StartCoroutine("PlayHappySound", data);
    }

    private IEnumerator PlayHappySound(DragonData data)
    {
        yield return new WaitForSeconds(0.5f);
        // The clip name is built from the dragon's age string.
        GlobalAudio.Play("Dragon_" + DragonData.GetAgeString(data.Age) + "_VO_Happy");
    }

    /// <summary>
    /// Picks the action area for the selected dragon: an owned dragon gets the green "Use" button;
    /// an unowned dragon not sold by IAP gets the disabled "Locked" button, a red ribbon and its
    /// unlock level and campaign; an unowned IAP dragon gets the blue purchase button and a green
    /// ribbon.
    /// </summary>
    private void UpdateUI()
    {
        if (_selectedPanel == null)
        {
            GreenButton.gameObject.SetActive(false);
            return;
        }

        DragonMetadata md = DragonAcademyController.DragonConfig.Metadata[_selectedPanel.DragonId];
        // The unlock section shows for any dragon the account does not own.
        DragonUnlockSection.SetActive(!Account.Instance.PrivateData.HasDragon(md.Id));
        if (_selectedPanel.Data == null)
        {
            if (md.LockType != DragonLockType.IAP)
            {
                GreenButton.gameObject.SetActive(false);
                BlueButton.gameObject.SetActive(false);
                DisabledButton.gameObject.SetActive(true);
                ButtonText.Text = "Use " + DragonAcademyController.DragonConfig.Metadata[_selectedDragonId].DefaultName;
                DisabledButtonText.Text = "Locked";
                RedRibbon.SetActive(true);
                GreenRibbon.SetActive(false);
                DragonUnlockText.Text = string.Format(
                    "Complete Level {0} in {1} to Unlock",
                    md.UnlockLevel,
                    DataCache.Find<Campaign>(md.UnlockCampaign).HumanId);
            }
            else
            {
                GreenButton.gameObject.SetActive(false);
                BlueButton.gameObject.SetActive(true);
                DisabledButton.gameObject.SetActive(false);
                RedRibbon.SetActive(false);
                GreenRibbon.SetActive(true);
                DragonUnlockText.Text = "Available Now! Purchase to Unlock";
            }
            // Stopping the named tween first restarts the lock icon pop from zero on each
            // selection; it grows to 1.5 scale after a 0.4 second delay.
            iTween.StopByName("ScaleUpLockedIcon");
            LockedIcon.transform.localScale = Vector3.zero;
            LockedIcon.SetActive(true);
            StartCoroutine(iTween.ScaleTo(LockedIcon, iTween.Hash(
                "name", "ScaleUpLockedIcon",
                "scale", new Vector3(1.5f, 1.5f, 1f),
                "islocal", true,
                "time", 0.35f,
                "delay", 0.4f,
                "easetype", iTween.EaseType.easeOutElastic)));
            
        }
        else
        {
            GreenButton.gameObject.SetActive(true);
            BlueButton.gameObject.SetActive(false);
            DisabledButton.gameObject.SetActive(false);
            string dragonName = DragonAcademyController.DragonConfig.Metadata[_selectedDragonId].DefaultName;
            
            // The button uses the metadata default name, not the dragon's own name.
            ButtonText.Text = "Use " + dragonName;
            
            DisabledButtonText.Text = ButtonText.Text;
            LockedIcon.SetActive(false);
            PerchDragonContainer.SetActive(true);
        }
    }

    public override void AnimateOut()
    {
        // AnimateOut is routed to OnClick.
        OnClick();
    }

    public override void Dispose()
    {
        // Only a selection is saved: the chosen id becomes the account's CurrentFaction, and the
        // account is saved locally before the base dispose.
        if (_result.Response == Response.SELECT)
        {
            Account.Instance.PrivateData.CurrentFaction = _result.SelectedDragonId;
            Account.SaveLocal(false);
        }
        base.Dispose();
    }
    public override void BackButtonPressed()
    {
        OnClose();
    }

    public void OnClose()
    {
        // Closing always reports cancel with no id.
        _result = new DragonSelectOutputData(Response.CANCEL, null);
        Dispose();
    }

    public void OnAction()
    {
        // With no selected panel the dialog closes and keeps its current result, which Configure
        // set to cancel.
        if (_selectedPanel == null)
        {
            Dispose();
            return;
        }
        // Owned dragons are selected and announced through DragonSelected. Unowned ones report
        // PURCHASE and store the id in DeeplinkedDragon, so the next Configure reopens on this
        // dragon.
        if (_selectedPanel.Data != null)
        {
            _result = new DragonSelectOutputData(Response.SELECT, _selectedPanel.DragonId);
            DragonSelected(_selectedPanel.Data.DragonId, _selectedPanel.Data.Age);
            Dispose();
        }
        else
        {
            DeeplinkedDragon = _selectedDragonId;
            _result = new DragonSelectOutputData(Response.PURCHASE, _selectedPanel.DragonId);
            Dispose();
        }
    }
}

/// <summary>
/// Result of the dialog: the response and the chosen dragon id, which is null for a cancel.
/// </summary>
public class DragonSelectOutputData
{
    public DragonSelectDialog.Response Response;
    public string SelectedDragonId;

    public DragonSelectOutputData(DragonSelectDialog.Response response, string dragonId)
    {
        Response = response;
        SelectedDragonId = dragonId;
    }
}
