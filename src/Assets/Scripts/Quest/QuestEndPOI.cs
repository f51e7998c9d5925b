/*
 * Drives the map marker at a quest's end: a diploma sprite picked by the current campaign's
 * DiplomaName, made to bob by an endless iTween loop, with an optional glow. SetQuest should be
 * called before a tap, since OnTap hands the stored quest to the unlock-levels dialog and to the
 * MILESTONE_PRESSED event. SetLocked gates tapping twice, through the marker button's enabled flag
 * and the IsLocked check in OnTap. AnimateUnlock unlocks the marker, shows the diploma and then
 * punches the marker's scale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marker used on the map to show progress in a quest
/// </summary>
public class QuestEndPOI : POI
{
    #region Hooked Up Inspector Values
    public UIStateToggleBtn Diploma;
    public UIStateToggleBtn Marker;
    public GameObject Glow;
    public Sprite GlowEffect;
    #endregion

    #region Private Variables
    /// <summary>
    /// Read back through IsLocked; OnTap returns early while it is true.
    /// </summary>
    private bool _isLocked = false;
    private Quest _quest = null;
    private MapController _map = null;
    #endregion

    //==========================================================================
    // Unity Interface
    //==========================================================================
    #region Unity Interface
    public void Awake()
    {
        // Sets the diploma art from the campaign at load and disables its control, so the diploma
        // doesn't act as a button itself.
        string diplomaStateStr = QuestController.CurrentCampaign.DiplomaName;
        Diploma.SetToggleState(diplomaStateStr);
        Diploma.controlIsEnabled = false;
    }
    #endregion

    //==========================================================================
    // Public Interface
    //==========================================================================
    #region Public Interface
    public void SetLocked(bool locked)
    {
        _isLocked = locked;
        
        // The marker button responds only while unlocked; locking also hides the diploma and stops
        // its bob.
        Marker.controlIsEnabled = !locked;

        if (!locked)
        {
            Bounce();
        }
        else
        {
            ShowDiploma(false);
        }
    }

    public void SetQuest(Quest quest)
    {
        _quest = quest;
    }

    public void SetMap(MapController map)
    {
        _map = map;
    }

    /// <summary>
    /// Shows the non shining diploma.
    /// </summary>
    public void ShowDiploma(bool show)
    {
        Diploma.SetToggleState(QuestController.CurrentCampaign.DiplomaName); // if the final milestone gets unlocked when the player is on it, this fixes the gray avatar problem
        Diploma.EnableToggleState(false);
        Diploma.gameObject.SetActive(show);
        
        if (show)
        {
            Bounce();
        }
        else
        {
            // iTween.Stop halts every tween on the diploma object, which ends the endless bob
            // started by Bounce.
            iTween.Stop(Diploma.gameObject);
        }
    }

    /// <summary>
    /// Shows the shining diploma.
    /// </summary>
    public void ShowShiningDiploma(float scale, Color glowColor)
    {
        Diploma.SetToggleState(QuestController.CurrentCampaign.DiplomaName);
        Diploma.EnableToggleState(false);
        Diploma.gameObject.SetActive(true);

        // Tints the glow at full alpha and scales it in x and y only; for example, a scale of 1.2
        // gives (1.2, 1.2, 1).
        ColorUtils.SetColorWithAlpha(GlowEffect.renderer.material, glowColor, 1.0f);
        Glow.transform.localScale = new Vector3(scale, scale, 1);
        // Bounces only when the glow was hidden, so repeated calls don't start a second ping-pong
        // tween on the diploma.
        if (Glow.activeSelf == false)
        {
            Bounce();
        }
        Glow.SetActive(true);
    }
    #endregion

    //==========================================================================
    // POI Interface
    //==========================================================================
    #region POI Interface
    public override IEnumerator AnimateUnlock()
    {
        SetLocked(false); // Set the state to not locked
        ShowDiploma(true);
        // Punches the marker by 1.5 on each axis over one second; this coroutine resumes when the
        // coroutine that PunchScale returns has ended.
        yield return StartCoroutine(iTween.PunchScale(Marker.gameObject, Vector3.one * 1.5f, 1.0f));
    }

    public override void OnTap()
    {
        if (IsLocked == true)
        {
            return;
        }

        // FindObjectOfType searches the loaded scene on each tap and gives null if no
        // GameController exists.
        GameController gameController = (GameController)FindObjectOfType(typeof(GameController));
        StartCoroutine(DialogManager.Instance.ShowUnlockLevelsDialog(gameController, _quest));
        // Fires once the dialog coroutine has started, not after it finishes.
        QuestEvent.FireEvent(new QuestEvent(QuestEventType.MILESTONE_PRESSED, _quest, null, null));
    }
    #endregion

    //==========================================================================
    // Private Interface
    //==========================================================================
    #region Private Interface
    private void Bounce()
    {
        GameObject diplomaGO = Diploma.gameObject;
        
        Hashtable tweenHash = new Hashtable();
        // Moves 10 units in y at 20 units per second, and pingPong reverses the move endlessly, so
        // the diploma bobs between its start and 10 above it until iTween.Stop is called on it.
        tweenHash.Add("y", 10);
        tweenHash.Add("speed", 20);
        tweenHash.Add("loopType", "pingPong");
        tweenHash.Add("easetype", iTween.EaseType.easeInOutSine);

        StartCoroutine(iTween.MoveBy(diplomaGO, tweenHash));
    }
    #endregion

    //==========================================================================
    // Getters
    //==========================================================================
    #region Getters
    public bool IsLocked
    {
        get { return _isLocked; }
    }
    #endregion
}
