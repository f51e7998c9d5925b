/*
 * Drives one dragon's card in the selection carousel. Each panel listens for DragonSelectEvent,
 * works out its signed distance from the selected index with wrap-around, and slides to that
 * distance times DRAGON_BUTTON_OFFSET. It shows its image and button only when it is the direct
 * neighbour on either side, and scales the selected card and farther cards out. SetDragonId loads
 * the card image from Resources, and the Data setter records ownership and the locked state.
 * AnimateIn and AnimateOut use tweens named with the dragon id, so each can cancel the other.
 */
using UnityEngine;

public class DragonSelectPanel : BaseScript
{
    public const string DRAGON_SELECT_PATH = "Prefabs/Dialogs/DragonSelectImages/";

    public string DragonId;
    public int DialogIndex;
    public string DragonName;
    public GameObject ImageHolder;

    private GameObject _imagePrefab;
    private SpriteText _label;
    private UIActionBtn _button;

    private bool _isShowing;

    private DragonData _data;

    private bool _locked = true;

    public void Awake()
    {
        _label = transform.Find("Label").GetComponent<SpriteText>();
        _button = GetComponentInChildren<UIActionBtn>();
    }

    public void OnEnable()
    {
        DragonSelectEvent.OnDragonSelectEvent += HandleDragonSelectEvent;
    }

    public void HandleDragonSelectEvent(DragonSelectEvent e)
    {
        // A destroyed Unity object compares equal to null, so a destroyed panel that is still
        // subscribed returns here.
        if (this == null) return;
        if (e.Type == DragonSelectEventType.NEXT_PRESSED ||
            e.Type == DragonSelectEventType.PREVIOUS_PRESSED)
        {
            int distanceMoved = e.SelectedIndex - DialogIndex;
            int numDragons = DragonAcademyController.DragonConfig.Metadata.Count;
            // Distances beyond 3 wrap by the dragon count: with 8 dragons, selected index 7 and
            // DialogIndex 0 give 7, which becomes -1, so the card sits one slot away at x = -1037.
            if (distanceMoved < -3) { distanceMoved += numDragons; }
            else if (distanceMoved > 3) { distanceMoved -= numDragons; }

            bool showPic = (distanceMoved != 0 && Mathf.Abs(distanceMoved) < 2);
            if (showPic)
            {
                float animateInDelay = 0f;
                // The neighbour on the side the carousel moved towards starts 0.1 seconds late.
                if ((e.Type == DragonSelectEventType.NEXT_PRESSED && distanceMoved == 1) ||
                    (e.Type == DragonSelectEventType.PREVIOUS_PRESSED && distanceMoved == -1))
                {
                    animateInDelay = 0.1f;
                }
                AnimateIn(animateInDelay);
            }
            else
            {
                // The selected card shrinks slowly, over 0.85 seconds after a 0.5 second delay,
                // while the model appears; farther cards vanish at once.
                AnimateOut(distanceMoved == 0 ? 0.85f : 0f, distanceMoved == 0 ? 0.5f : 0f);
            }

            float distanceX = distanceMoved * DragonSelectDialog.DRAGON_BUTTON_OFFSET;
            StartCoroutine(iTween.MoveTo(gameObject,
                iTween.Hash(
                "name", "SlideDragonPic" + DragonId,
                "x", distanceX,
                "islocal", true,
                "time", 0.3f,
                "easetype", iTween.EaseType.easeOutQuad)));
        }
    }

    /// <summary>
    /// Both animations use _imagePrefab, so SetDragonId must have found the image prefab for this
    /// dragon.
    /// </summary>
    private void AnimateIn(float animateInDelay = 0)
    {
        _isShowing = true;

        iTween.StopByName("ScaleDownPic" + DragonId);
        _imagePrefab.transform.localScale = new Vector3(0f, 0f, 1f);
        _imagePrefab.SetActive(true);
        _button.gameObject.SetActive(true);
        StartCoroutine(iTween.ScaleTo(_imagePrefab,
            iTween.Hash(
            "name", "ScaleUpPic" + DragonId,
            "scale", new Vector3(1.3f, 1.3f, 1f),
            "islocal", true,
            "time", 0.3f,
            "delay", animateInDelay,
            "easetype", iTween.EaseType.easeOutExpo)));
        // The label appears 0.3 seconds later, and only if the card is still showing by then.
        Invoke("ShowDragonName", 0.3f);
    }

    private void ShowDragonName()
    {
        if (_isShowing) { _label.gameObject.SetActive(true); }
    }

    private void AnimateOut(float animateOutTime = 0.2f, float animateOutDelay = 0)
    {
        // Cards that are already hidden are left alone.
        if (_imagePrefab.activeSelf)
        {
            _isShowing = false;
            _button.gameObject.SetActive(false);
            iTween.StopByName("ScaleUpPic" + DragonId);
            StartCoroutine(iTween.ScaleTo(_imagePrefab,
                iTween.Hash(
                "name", "ScaleDownPic" + DragonId,
                "scale", Vector3.zero,
                "islocal", true,
                "time", animateOutTime,
                "delay", animateOutDelay,
                "easetype", iTween.EaseType.easeOutExpo,
                "onCompleteTarget", gameObject,
                "oncomplete", "OnScaledDownPic")));
            _label.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// If AnimateIn ran while the scale-down was playing, the card grows again instead of being
    /// deactivated.
    /// </summary>
    private void OnScaledDownPic()
    {
        if (_isShowing)
        {
            AnimateIn();
        }
        else
        {
            _imagePrefab.SetActive(_isShowing);
        }
    }

    public void SetDragonId(string dragonId)
    {
        DragonId = dragonId;
        string prefabName = string.Empty;
        // The id is capitalised to form the prefab name, so "aBC" loads
        // "Prefabs/Dialogs/DragonSelectImages/Abc"; an id with no matching prefab leaves
        // _imagePrefab null.
        if (!string.IsNullOrEmpty(dragonId)) { prefabName = dragonId.Substring(0, 1).ToUpper() + dragonId.Substring(1).ToLower(); }
        if (!string.IsNullOrEmpty(prefabName))
        {
            prefabName = DRAGON_SELECT_PATH + prefabName;
            GameObject prefab = (GameObject)Resources.Load(prefabName);
            if (prefab != null)
            {
                _imagePrefab = (GameObject)Instantiate(prefab);
                _imagePrefab.transform.parent = ImageHolder.transform;
                SceneUtils.SetLayerRecursively(_imagePrefab.transform, "Dialogs");

                // The resting scale of 1.3 matches the size AnimateIn grows to.
                _imagePrefab.transform.localScale = new Vector3(1.3f, 1.3f, 1f);
                _imagePrefab.transform.localPosition = new Vector3(0, 0, -10);
            }
        }
    }

    public GameObject GetImage()
    {
        return _imagePrefab;
    }

    public void SetLabelText(string label)
    {
        _label.Text = "[#000000]" + label;
    }

    public SpriteText GetLabel()
    {
        return _label;
    }

    public EZInputDelegate Callback
    {
        set
        {
            // Adds the delegate and tags the button with this card's dragon id.
            _button.AddInputDelegate(value);
            _button.Data = DragonId;
        }
    }

    public DragonData Data
    {
        get
        {
            return _data;
        }
        set
        {
            // An owned dragon is unlocked and its label switches to the dragon's own name; a
            // missing dragon is locked unless it is sold by IAP. The metadata lookup needs
            // DragonId to be set first.
            _data = value;
            _locked = false;
            if (value == null)
            {
                DragonMetadata md = DragonAcademyController.DragonConfig.Metadata[DragonId];
                if (md.LockType != DragonLockType.IAP)
                {
                    _locked = true; // locked by level
                }
            }
            else
            {
                _locked = false;
                SetLabelText(value.Name);
            }
        }
    }

    public bool IsLocked()
    {
        return _locked;
    }
}
