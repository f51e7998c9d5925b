/*
 * Controls the player's marker on the quest map. It tweens to a POI and reparents onto it, or sits
 * on a jump-navigation transform, and it forwards taps to its POI or fires RETURN_TO_MARKER when
 * it has none. Its animations are iTween tweens with names (BounceMarker, ScaleIntoView,
 * ScaleUpMarker, ScaleDownMarker, PulseButton), so later calls can stop them by name. The scale
 * and bounce methods start no tween while the object is inactive, though ScaleUp and ScaleDown
 * still record the requested state. The dragon icon shows the account's current dragon at start
 * and then follows DragonSelectDialog.DragonSelected while enabled.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's marker on the quest map
/// </summary>
public class QuestPlayerMarker : MonoBehaviour
{
    /// <summary>
    /// Horizontal distance for the ping-pong bounce, so MarkerContainer moves between its start and
    /// 15 units toward negative x.
    /// </summary>
    public const float BOUNCE_DISTANCE = -15;
    private const float BOUNCE_DELAY = 0;
    /// <summary>
    /// Scale the marker rests at when attached to a POI and after ScaleIntoView or ScaleDown;
    /// UP_SCALE is the ScaleUp target.
    /// </summary>
    private const float DOWN_SCALE = .75f;
    private const float UP_SCALE = 1f;
    private const float SCALE_DURATION = .7f;

    public enum PointerDirection
    {
        Left,
        Right,
        Up,
        Down,
    };

    #region Hooked Up Inspector Values
    public Transform Rotator;
    public GameObject MarkerContainer;
    public GameObject UserIconPointer;
    public UIStateToggleBtn DragonIcon;
    #endregion

    #region Exposed Inspector Values
    public Vector3 POIOffset = new Vector3(60, 0, 0);
    public Vector3 JumpNavigationOffset = new Vector3(30, 0, 0);
    #endregion

    #region Private variables
    /// <summary>
    /// True from the start of MoveAndAttachTo until AttachTo has run, and it stays true if that
    /// coroutine is stopped midway.
    /// </summary>
    public bool IsAttaching;
    /// <summary>
    /// Returned by IsScaledUp. ScaleUp and ScaleDown set it before their inactive check, so it
    /// tracks the last request even when no tween runs.
    /// </summary>
    private bool _isScaledUp = true;
    private bool _hasPulsedButton;
    private bool _hasScaledUp;
    /// <summary>
    /// Set once ScaleIntoView has started and not cleared afterwards, so from then on ScaleUp and
    /// ScaleDown stop the ScaleIntoView tween first.
    /// </summary>
    private bool _hasScaledIntoView;
    /// <summary>
    /// Cleared by OnScaleIntoViewComplete; while it is set, ScaleIntoView ignores further calls.
    /// </summary>
    private bool _isScalingIntoView;
    public  float PopTime = 0.75f;
    #endregion

    //==========================================================================
    // Unity Interface
    //==========================================================================
    #region Unity Interface
    public void Start() {
        gameObject.transform.localScale = new Vector3(DOWN_SCALE, DOWN_SCALE, 1);
        // Shows the current dragon from account data; later changes arrive through
        // OnDragonSelected.
        SetDragonIcon(Account.Instance.PrivateData.CurrentDragon.DragonId);
        _isScaledUp = true;
    }
    #endregion

    //==========================================================================
    // Event Handlers
    //==========================================================================
    #region Event Handlers
    public void OnEnable() {
        // Subscribed only while enabled and removed in OnDisable, so the static event doesn't call
        // a disabled or destroyed marker.
        DragonSelectDialog.DragonSelected += OnDragonSelected;
    }

    public void OnDisable() {
        DragonSelectDialog.DragonSelected -= OnDragonSelected;
    }
    #endregion

    //==========================================================================
    // Public Interface
    //==========================================================================
    #region Public Interface
    public IEnumerator MoveAndAttachTo(POI poi)
    {
        IsAttaching = true;
        Hashtable tweenHash = new Hashtable();
        tweenHash.Add("name", "AdvanceMarkerTween");
        // The target is the POI's world position at the moment the tween is built; at speed 100, a
        // POI 300 units away takes about three seconds.
        tweenHash.Add("position", poi.transform.position);
        tweenHash.Add("speed", 100);
        tweenHash.Add("easetype", iTween.EaseType.easeInOutSine);
        yield return StartCoroutine(iTween.MoveTo(gameObject, tweenHash));
        // Reparenting happens only after the move coroutine is done, so the marker travels in
        // world space and then snaps to zero local position on the POI.
        AttachTo(poi);
        IsAttaching = false;
    }

    public void AttachTo(POI poi)
    {
        // A null POI leaves both the marker and AttachedTo unchanged.
        if (poi != null && transform != null)
        {
            AttachedTo = poi;
            transform.parent = poi.transform;
            transform.localPosition = Vector3.zero;
            // Set after reparenting, so the 0.75 scale is relative to the POI's transform.
            transform.localScale = Vector3.one * DOWN_SCALE;

            Rotator.transform.localPosition = POIOffset;

            // On a POI, the container is turned 90 degrees about z and the rotator is pushed out
            // by POIOffset, which is (60, 0, 0) by default.
            MarkerContainer.transform.localEulerAngles = new Vector3(0, 0, 90);
            MarkerContainer.transform.localPosition = Vector3.zero;

            // Dragon icon has been parented so we need to reset rotation
            // so the dragon icon will not be rotated
            DragonIcon.transform.eulerAngles = Vector3.zero;
        }
    }

    public void AttachTo(Transform t, PointerDirection direction)
    {
        // Clearing AttachedTo makes OnTap fire RETURN_TO_MARKER instead of forwarding the tap to a
        // POI.
        AttachedTo = null;
        transform.parent = t;
        transform.localPosition = new Vector3(0, 100, 0);
        transform.localScale = Vector3.one;
        Rotator.transform.localPosition = JumpNavigationOffset;
        // Left gives 0 degrees; Right, Up and Down all give 180.
        MarkerContainer.transform.localEulerAngles = new Vector3(0, 0, direction == PointerDirection.Left ? 0 : 180);
        MarkerContainer.transform.localPosition = Vector3.zero;
        // Dragon icon has been parented so we need to reset rotation
        // so the dragon icon will not be rotated
        DragonIcon.transform.eulerAngles = Vector3.zero;
    }

    public void OnTap()
    {
        if (AttachedTo != null)
        {
            AttachedTo.OnTap();
        }
        else
        {
            // With no POI, for example after the jump-navigation AttachTo, the tap is broadcast as
            // RETURN_TO_MARKER with no quest.
            QuestEvent.FireEvent(new QuestEvent(QuestEventType.RETURN_TO_MARKER, null, null, null));
        }
    }

    public void Bounce()
    {
        // Bounces along x only, by BOUNCE_DISTANCE, with zero y.
        BounceMarker(BOUNCE_DISTANCE, 0);
    }

    /// <summary>
    /// As an iterator, this body runs only when started with StartCoroutine; calling it without
    /// that does nothing.
    /// </summary>
    public IEnumerator StopBouncing()
    {
        if (gameObject.activeSelf == false)
        {
            yield break;
        }

        // Stops the looping bounce, then glides the container back to local zero under the same
        // name, so a later StopByName on BounceMarker also halts the return.
        iTween.StopByName(MarkerContainer, "BounceMarker");
        StartCoroutine(iTween.MoveTo(MarkerContainer, iTween.Hash ("name", "BounceMarker", "position", Vector3.zero, "islocal", true, "speed", 20, "easetype", iTween.EaseType.easeOutSine)));
    }

    public IEnumerator Pop()
    {
        // Starts from zero x and y, so the bounce ease grows the container to full size over
        // PopTime, which is 0.75 s by default.
        MarkerContainer.transform.localScale = new Vector3(0, 0, 1);
        yield return StartCoroutine(iTween.ScaleTo(MarkerContainer, iTween.Hash("scale", Vector3.one, "time", PopTime, "easetype", iTween.EaseType.easeOutBounce)));
    }
    #endregion

    //==========================================================================
    // Private Interface
    //==========================================================================
    #region Private Interface
    private void BounceMarker(float xDistance, float yDistance) {
        if (gameObject.activeSelf == false)
        {
            return;
        }

        Hashtable tweenHash = new Hashtable();
        tweenHash.Add("name", "BounceMarker");
        tweenHash.Add("x", xDistance);
        tweenHash.Add("y", yDistance);
        tweenHash.Add("speed", 20);
        // pingPong repeats the relative move back and forth until BounceMarker is stopped by name,
        // as StopBouncing does.
        tweenHash.Add("loopType", "pingPong");
        tweenHash.Add("delay", BOUNCE_DELAY);
        tweenHash.Add("easetype", iTween.EaseType.easeInOutSine);
        StartCoroutine(iTween.MoveBy(MarkerContainer, tweenHash));
    }

    private void SetDragonIcon(string dragonId) {
        DragonIcon.SetToggleState(dragonId);
        DragonIcon.EnableToggleState(false);
    }

    private void OnDragonSelected(string dragonId, DragonAge age) {
        SetDragonIcon(dragonId);
    }

    public void ScaleIntoView()
    {
        if (gameObject.activeSelf == false)
        {
            return;
        }

        // Keeps a call made during the one-second tween from restarting it at 0.01.
        if (_isScalingIntoView == false)
        {
            _isScalingIntoView = true;
            gameObject.transform.localScale = new Vector3(.01f, .01f, 1);
            // Grows from 0.01 to DOWN_SCALE in x and y over one second; z is read after the reset
            // above, so it is 1.
            StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash(
                "name", "ScaleIntoView",
                "scale", new Vector3(DOWN_SCALE, DOWN_SCALE, this.gameObject.transform.localScale.z),
                "time", 1,
                "onCompleteTarget", gameObject,
                "oncomplete", "OnScaleIntoViewComplete",
                "easetype", iTween.EaseType.easeOutExpo)));
            _hasScaledIntoView = true;
        }
    }

    /// <summary>
    /// Named by ScaleIntoView's oncomplete string; iTween calls it by that name, so renaming it
    /// breaks the reset of the guard.
    /// </summary>
    private void OnScaleIntoViewComplete()
    {
        _isScalingIntoView = false;
    }

    public void ScaleUp()
    {
        _isScaledUp = true;

        if (gameObject.activeSelf == false)
        {
            return;
        }

        if (_hasScaledIntoView)
        {
            // Stops an unfinished scale-into-view so that it doesn't compete with the scale-up
            // tween.
            iTween.StopByName("ScaleIntoView");
        }

        // Recentres the marker on its parent in x and y while keeping z.
        transform.localPosition = new Vector3(0f, 0f, transform.localPosition.z);

        // Grows to 1 in x and y over 0.7 s after a 0.3 s delay; z comes from MarkerContainer's
        // scale, not from this object's.
        StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash(
            "name", "ScaleUpMarker",
            "scale", new Vector3(UP_SCALE, UP_SCALE, MarkerContainer.transform.localScale.z),
            "time", SCALE_DURATION,
            "delay", 0.3f,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnScaleUpComplete",
            "easetype", iTween.EaseType.easeOutElastic)));
        _hasScaledUp = true;
    }

    private void PulseMarkerButton()
    {
        if (gameObject.activeSelf == false)
        {
            return;
        }

        // Punches MarkerContainer by 1 in x and y for a second, first after 2.5 s, and loops until
        // PulseButton is stopped by name.
        StartCoroutine(iTween.PunchScale(MarkerContainer, iTween.Hash(
            "name", "PulseButton",
            "amount", new Vector3(1, 1, 0),
            "isLocal", true,
            "time", 1f,
            "delay", 2.5f,
            "loopType", iTween.LoopType.loop)));
        _hasPulsedButton = true;
    }
    
    /// <summary>
    /// Named by ScaleUp's oncomplete string; iTween looks the method up by that name.
    /// </summary>
    private void OnScaleUpComplete()
    {
    }

    public void ScaleDown()
    {
        _isScaledUp = false;

        if (gameObject.activeSelf == false)
        {
            return;
        }
        
        // PulseButton is stopped only when both flags are set.
        if (_hasScaledUp && _hasPulsedButton)
        {
            iTween.StopByName("PulseButton");
        }
        
        if (_hasScaledIntoView)
        {
            iTween.StopByName("ScaleIntoView");
        }

        // Shrinks back to 0.75 in x and y over 0.7 s with no delay.
        StartCoroutine(iTween.ScaleTo(gameObject, iTween.Hash(
            "name", "ScaleDownMarker",
            "scale", new Vector3(DOWN_SCALE, DOWN_SCALE, MarkerContainer.transform.localScale.z),
            "time", SCALE_DURATION,
            "delay", 0.0f,
            "onCompleteTarget", gameObject,
            "oncomplete", "OnScaleDownComplete",
            "easetype", iTween.EaseType.easeOutElastic)));
    }

    private void OnScaleDownComplete()
    {
    }
    #endregion

    //==========================================================================
    // Getters and Setters
    //==========================================================================
    #region Getters and Setters
    public bool IsScaledUp()
    {
        return _isScaledUp;
    }
    #endregion

    //==========================================================================
    // Properties
    //==========================================================================
    #region Properties
    public POI AttachedTo
    {
        // Set only by the two AttachTo overloads: to the POI in one and to null in the
        // jump-navigation one.
        get;
        private set;
    }
    #endregion
}
