/*
 * Drives a drop-down settings menu: a tap on the menu icon tweens a ribbon of buttons from a
 * hidden pose into view, fades in a dimming background and shows a title that depends on the
 * scene, while a second tap, a press on the background or some of the buttons send it back. State
 * lives in _isOpen, a short tap lockout in _menuPressEnabled, and a processing lock that Update
 * sets and clears by polling the game each frame. Show and hide stop each other's named iTween
 * tweens before starting their own. Completion callbacks check _isOpen first, so a hide or
 * fade-out that finishes after the menu reopened changes nothing.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class MenuDropdownController : BaseScript
{
    /// <summary>
    /// Seconds for the ribbon's show move tween; it is also the default argument of HideRibbon.
    /// </summary>
    private const float TWEEN_DURATION = 0.65f;
    private const float BUTTON_SCALE = 0.9f;
    /// <summary>
    /// Vertical gap between stacked buttons: button i sits at its base y minus i * 120, so with
    /// three buttons the third (i = 2) is 240 below the first.
    /// </summary>
    private const float BUTTON_Y_SPACING = 120f;
    /// <summary>
    /// Local y at which Start places the button holder.
    /// </summary>
    private const float BUTTON_HOLDER_Y = 240f;

    /// <summary>
    /// Local y of the ribbon when collapsed; YShowOffset below is its y when open.
    /// </summary>
    public float YHideOffset;
    public float YShowOffset;
    public GameObject Ribbon;
    public GameController Game;
    public GameObject Blocker;
    public GameObject ButtonHolder;
    public GameObject[] Buttons;
    public UIButton AchievementButton;
    public UIButton HelpButton;
    public UIStateToggleBtn SoundButton;
    public UIStateToggleBtn MusicButton;
    public UIButton BackButton;

    public UIButton AdminButton;

    public SpriteText CenteredTitleText;
    public EZScreenPlacement CenteredTextPlacement;

    public SpriteText CenteredSubtitleText;
    public GameObject TitleFlourish;
    public GameObject UpArrow;

    public GameObject DimBackground;
    private UIButton _dimBackgroundButton;

    /// <summary>
    /// True while the game reports processing, so Update acts only on the frame processing starts
    /// and the frame it ends.
    /// </summary>
    private bool _isLockedForProcessing;
    private UIButton _menuButton;

    private bool _isOpen;
    private bool _isSoundOn;
    private bool _isMusicOn;

    /// <summary>
    /// Gates menu-icon taps; cleared for 0.2 seconds after each tap and for as long as the game is
    /// processing.
    /// </summary>
    private bool _menuPressEnabled = true;

    public void Awake()
    {
        // The "Game" scene draws the whole menu at 1.9 scale and every other scene at 0.95.
        var scale = Application.loadedLevelName == "Game"
                        ? 1.9f
                        : 0.95f;

        this.transform.localScale = new Vector3(scale, scale, 1);
        ScaleButtons();
    }

    /// <summary>
    /// Paired with the unsubscribe in OnDisable so the static event does not keep calling a
    /// disabled instance.
    /// </summary>
    public void OnEnable()
    {
        OrientationMonitor.OrientationChanged += OnOrientationChanged;
    }

    public void OnDisable()
    {
        OrientationMonitor.OrientationChanged -= OnOrientationChanged;
    }

    private void OnOrientationChanged(ScreenOrientation orientation)
    {
        if (CenteredTextPlacement != null)
        {
            CenteredTextPlacement.UpdateCamera();
        }
    }

    /// <summary>
    /// Five buttons are required here; the admin button is optional and skipped when unassigned.
    /// </summary>
    private void ScaleButtons()
    {
        AchievementButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);
        HelpButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);
        SoundButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);
        MusicButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);
        BackButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);

        if (AdminButton != null)
        {
            AdminButton.transform.localScale = new Vector3(BUTTON_SCALE, BUTTON_SCALE, 1);
        }
    }

    public void Start()
    {
        // Any nonzero volume counts as on; the toggles below only ever write 0 or 1.
        _isSoundOn = GlobalAudio.Instance.SoundFxVolume != 0;
        _isMusicOn = GlobalAudio.Instance.MusicVolume != 0;

        CenteredTitleText.Text = string.Empty;
        CenteredSubtitleText.Text = string.Empty;

        TitleFlourish.SetActive(false);

        DimBackground.SetActive(false);
        _dimBackgroundButton = DimBackground.GetComponent<UIButton>();
        _dimBackgroundButton.AddInputDelegate(OnBgPressed);

        // Starts the ribbon collapsed at the hide offset with y scale 0, the same pose
        // OnHideRibbonComplete restores, so every ShowRibbon tweens from one starting point.
        Ribbon.transform.localPosition = new Vector3(0, YHideOffset, Ribbon.transform.localPosition.z);
        Ribbon.transform.localScale = new Vector3(1, 0, 1);

        _menuButton = gameObject.GetComponent<UIButton>();
        _menuButton.AddInputDelegate(OnMenuIconPressed);
        AchievementButton.AddInputDelegate(OnAchievementPressed);
        HelpButton.AddInputDelegate(OnHelpPressed);
        SoundButton.AddInputDelegate(OnSoundPressed);
        MusicButton.AddInputDelegate(OnMusicPressed);
        BackButton.AddInputDelegate(OnBackPressed);

        CheckIfAdminValid();

        Ribbon.SetActive(false);

        ButtonHolder.transform.localPosition = new Vector3(0, BUTTON_HOLDER_Y, 0);
    }

    /// <summary>
    /// Shows the admin button only when the level-skipping flag is set and the scene is "Quests",
    /// and hides it otherwise; removing before adding keeps repeated calls from Start and each
    /// ShowRibbon from stacking the handler.
    /// </summary>
    private void CheckIfAdminValid()
    {
        if (AdminButton != null)
        {
            if (AdminFlags.IsSet("adminFlagLevelSkipping"))
            {
                if (Application.loadedLevelName == "Quests")
                {
                    AdminButton.gameObject.SetActive(true);
                    AdminButton.RemoveInputDelegate(OnAdminPressed);
                    AdminButton.AddInputDelegate(OnAdminPressed);
                }
                else
                {
                    AdminButton.gameObject.SetActive(false);
                }
            }
            else
            {
                AdminButton.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Unregisters the handlers on the two buttons fetched in Start; the null checks cover
    /// destruction before Start ran.
    /// </summary>
    public void OnDestroy()
    {
        if (_dimBackgroundButton != null)
        {
            _dimBackgroundButton.RemoveInputDelegate(OnBgPressed);
        }

        if (_menuButton != null)
        {
            _menuButton.RemoveInputDelegate(OnMenuIconPressed);
        }
    }

    /// <summary>
    /// Acts on PRESS rather than TAP, so touching the dim layer starts the fade-out and collapse at
    /// once.
    /// </summary>
    public void OnBgPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
        {
            FadeOutBg();
            HideRibbon();
        }
    }

    private void OnAchievementPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            ChaosSocial.Instance.ShowAchievements();
        }
    }

    private void OnHelpPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StartCoroutine(DialogManager.Instance.ShowHowToPlayDialog(Game));
        }
    }

    private void OnSoundPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StopCoroutine("CloseAfterIdle");

            // Flips the cached flag and writes volume 0 or 1 straight to GlobalAudio.
            if (_isSoundOn)
            {
                _isSoundOn = false;
                GlobalAudio.Instance.SoundFxVolume = 0;
                SoundButton.SetToggleState("SoundOn");
            }
            else
            {
                _isSoundOn = true;
                GlobalAudio.Instance.SoundFxVolume = 1;
                SoundButton.SetToggleState("SoundOff");
                // Played after the volume is raised to 1, so the confirmation sound is audible.
                GlobalAudio.Play("UI_Settings_Open");
            }
        }
    }

    private void OnMusicPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            StopCoroutine("CloseAfterIdle");

            if (_isMusicOn)
            {
                _isMusicOn = false;
                GlobalAudio.Instance.MusicVolume = 0;
                MusicButton.SetToggleState("MusicOn");
            }
            else
            {
                _isMusicOn = true;
                GlobalAudio.Instance.MusicVolume = 1;
                MusicButton.SetToggleState("MusicOff");
            }
        }
    }

    private void OnAdminPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            HideRibbon();
            StartCoroutine(DialogManager.Instance.ShowQuestAdminDialog());
        }
    }

    public void Update()
    {
        // Game is a Unity object, so a missing or destroyed controller counts as false and skips
        // both branches.
        if (Game && Game.IsProcessing() && !_isLockedForProcessing)
        {
            _isLockedForProcessing = true;

            if (_isOpen)
            {
                HideRibbon();
            }

            // Cancels a pending re-enable from a recent icon tap so it cannot turn taps back on
            // while processing.
            CancelInvoke("ReenableMenuPress");
            _menuPressEnabled = false;
        }
        else if (Game && !Game.IsProcessing() && _isLockedForProcessing)
        {
            _isLockedForProcessing = false;

            _menuPressEnabled = true;
        }
    }

    private void OnBackPressed(ref POINTER_INFO ptr)
    {
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            HideRibbon();

            // In the "Game" scene leaving goes through a confirmation dialog; every other scene
            // loads "Login" directly.
            if (Application.loadedLevelName == "Game")
            {
                StartCoroutine(DialogManager.Instance.ShowExitConfirmation(Game));
            }
            else
            {
                SceneTransition.LoadLevel("Login", false, false);
            }
        }
    }

    private void OnMenuIconPressed(ref POINTER_INFO ptr)
    {
        // Taps count only when the lockout is clear and no dialog is open.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP &&
            _menuPressEnabled &&
            UIScript.CurrentDialog == null)
        {
            if (_isOpen)
            {
                // Stops the opposite direction's named tweens first so two tweens never drive the
                // ribbon's scale and position at once.
                iTween.StopByName("ShowRibbonScale");
                iTween.StopByName("ShowRibbonMove");

                HideRibbon();
                GlobalAudio.Play("UI_Settings_Close");
            }
            else
            {
                iTween.StopByName("HideRibbonScale");
                iTween.StopByName("HideRibbonMove");

                ShowRibbon();
                GlobalAudio.Play("UI_Settings_Open");
            }

            // A 0.2-second debounce: a second tap 0.1 seconds after the first is ignored, so a
            // quick double tap toggles once.
            _menuPressEnabled = false;
            Invoke("ReenableMenuPress", .2f);
        }
    }

    private void ReenableMenuPress()
    {
        _menuPressEnabled = true;
    }

    private void ShowRibbon()
    {
        // Set first so callbacks from a hide still in flight see the menu as open and leave the
        // ribbon active.
        _isOpen = true;

        ScaleButtons();

        StopCoroutine("CloseAfterDelay");
        StopCoroutine("CloseAfterIdle");

        // The ribbon must be active before tweening because OnHideRibbonComplete deactivates it.
        Ribbon.SetActive(true);

        StartCoroutine(iTween.ScaleTo(Ribbon, iTween.Hash(
                "name", "ShowRibbonScale",
                "scale", new Vector3(1, 1, Ribbon.transform.localScale.z),
                "delay", 0,
                "time", .6f,
                "easetype", iTween.EaseType.easeOutElastic)));

        StartCoroutine(iTween.MoveTo(Ribbon, iTween.Hash(
                "name", "ShowRibbonMove",
                "y", YShowOffset,
                "islocal", true,
                "delay", 0,
                "time", TWEEN_DURATION,
                "easetype", iTween.EaseType.easeOutElastic)));

        Blocker.SetActive(true);

        // Without a social connection the achievement button is hidden and every button shifts up
        // by 70: three buttons then sit at 70, -50 and -170 instead of 0, -120 and -240.
        var isConnected = ChaosSocial.Instance.IsConnected(DragonAcademyController.PlatformSocialProvider);
        AchievementButton.gameObject.SetActive(isConnected);

        var buttonYOffset = 70f;

        var i = 0;
        foreach (var button in Buttons)
        {
            var y = isConnected ? 0 : buttonYOffset;
            button.transform.localPosition = new Vector3(0, y + -(i * BUTTON_Y_SPACING), -1);
            i++;
        }

        // Reapplies toggle states from the cached flags each time the menu opens.
        SoundButton.SetToggleState(_isSoundOn ? "SoundOn" : "SoundOff");
        MusicButton.SetToggleState(_isMusicOn ? "MusicOn" : "MusicOff");

        CheckIfAdminValid();

        UpArrow.SetActive(true);

        // In "Quests" the campaign id is written to the title, but the title object stays
        // inactive; in "Game" it shows the level description and a "Level N" subtitle when a
        // milestone exists.
        if (Application.loadedLevelName == "Quests")
        {
            TitleFlourish.SetActive(false);
            CenteredTitleText.gameObject.SetActive(false);

            CenteredTitleText.Text = QuestController.CurrentCampaign.HumanId;
            CenteredSubtitleText.Text = string.Empty;

            CenteredTitleText.SetCharacterSize(30);
            CenteredSubtitleText.SetCharacterSize(30);
        }
        else if (Application.loadedLevelName == "Game")
        {
            CenteredTitleText.Text = GameController.LevelConfig.Description;
            CenteredSubtitleText.Text = GameController.Milestone == null ? string.Empty : "Level " + GameController.Milestone.CampaignLevelNumber;

            CenteredTitleText.SetCharacterSize(70);
            CenteredSubtitleText.SetCharacterSize(70);

            CenteredTitleText.gameObject.SetActive(true);
            TitleFlourish.SetActive(true);
        }

        FadeInBg();
    }

    /// <summary>
    /// Stops both fade tweens so only one writes the alpha, and zeroes the alpha before activating
    /// so the layer does not flash at its previous opacity.
    /// </summary>
    private void FadeInBg()
    {
        iTween.StopByName("FadeOutBg");
        iTween.StopByName("FadeInBg");

        ColorUtils.SetAlpha(DimBackground.renderer.material, 0);

        DimBackground.SetActive(true);
        // Tweens from 0 to 0.65 over 0.25 seconds, sending each value to FadeBg and calling
        // OnBgFadedIn at the end.
        StartCoroutine(iTween.ValueTo(_dimBackgroundButton.gameObject, iTween.Hash(
                "name", "FadeInBg",
                "from", 0,
                "to", 0.65f,
                "time", .25f,
                "easetype", iTween.EaseType.easeInSine,
                "onUpdateTarget", gameObject,
                "onupdate", "FadeBg",
                "onCompleteTarget", gameObject,
                "oncomplete", "OnBgFadedIn")));

        _dimBackgroundButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Always starts from 0.65 whatever the current alpha, and ends in OnBgFadedOut, which
    /// deactivates the layer only if the menu is still closed.
    /// </summary>
    public void FadeOutBg()
    {
        iTween.StopByName("FadeInBg");
        iTween.StopByName("FadeOutBg");

        StartCoroutine(iTween.ValueTo(_dimBackgroundButton.gameObject, iTween.Hash(
                "name", "FadeOutBg",
                "from", 0.65f,
                "to", 0,
                "time", .25f,
                "easetype", iTween.EaseType.easeInSine,
                "onUpdateTarget", gameObject,
                "onupdate", "FadeBg",
                "onCompleteTarget", gameObject,
                "oncomplete", "OnBgFadedOut")));
    }

    /// <summary>
    /// Receives each tweened value by name through iTween's onupdate message.
    /// </summary>
    private void FadeBg(float textureAlpha)
    {
        ColorUtils.SetAlpha(DimBackground.renderer.material, textureAlpha);
    }

    private void OnShowRibbonComplete()
    {

    }

    /// <summary>
    /// Both hide tweens have time 0, so the ribbon snaps to its hidden pose, and
    /// OnHideRibbonComplete then deactivates it; this can run when the menu is already closed, as
    /// from a background press.
    /// </summary>
    private void HideRibbon(float duration = TWEEN_DURATION)
    {
        // Cleared first so OnHideRibbonComplete and OnBgFadedOut go on to deactivate objects.
        _isOpen = false;

        CenteredTitleText.Text = string.Empty;
        CenteredSubtitleText.Text = string.Empty;

        TitleFlourish.SetActive(false);
        CenteredTitleText.gameObject.SetActive(false);
        FadeOutBg();

        StopCoroutine("CloseAfterDelay");
        StopCoroutine("CloseAfterIdle");

        // Stops any show tween still running so it cannot pull the ribbon back open after the
        // snap.
        iTween.StopByName("ShowRibbonScale");
        iTween.StopByName("ShowRibbonMove");

        if (AdminButton != null)
        {
            AdminButton.gameObject.SetActive(false);
        }

        UpArrow.SetActive(false);

        StartCoroutine(iTween.ScaleTo(Ribbon, iTween.Hash(
                "name", "HideRibbonScale",
                "scale", new Vector3(1, 0, Ribbon.transform.localScale.z),
                "delay", 0,
                "time", 0,
                "onCompleteTarget", gameObject,
                "oncomplete", "OnHideRibbonComplete",
                "easetype", iTween.EaseType.linear)));

        StartCoroutine(iTween.MoveTo(Ribbon, iTween.Hash(
                "name", "HideRibbonMove",
                "y", YHideOffset,
                "islocal", true,
                "time", 0,
                "easetype", iTween.EaseType.linear)));

        // Turns off the input blocker that ShowRibbon turned on.
        Blocker.SetActive(false);
    }

    /// <summary>
    /// Waits 0.85 seconds and then collapses the menu.
    /// </summary>
    private IEnumerator CloseAfterDelay()
    {
        yield return new WaitForSeconds(0.85f);
        HideRibbon(TWEEN_DURATION);
    }

    /// <summary>
    /// Waits 4 seconds and then collapses the menu.
    /// </summary>
    private IEnumerator CloseAfterIdle()
    {
        yield return new WaitForSeconds(4.0f);
        HideRibbon(TWEEN_DURATION);
    }

    private void OnHideRibbonComplete()
    {
        // Skipped if the menu reopened before this callback arrived, so a late hide cannot
        // deactivate an open ribbon.
        if (!_isOpen)
        {
            Ribbon.transform.localPosition = new Vector3(0, YHideOffset, Ribbon.transform.localPosition.z);
            Ribbon.transform.localScale = new Vector3(1, 0, 1);
            Ribbon.SetActive(false);
        }
    }

    private void OnBgFadedOut()
    {
        // Skipped if the menu reopened during the fade-out, leaving the new fade-in in charge.
        if (!_isOpen)
        {
            DimBackground.SetActive(false);
            _dimBackgroundButton.gameObject.SetActive(false);

            ColorUtils.SetAlpha(DimBackground.renderer.material, 0);
        }
    }

    private void OnBgFadedIn()
    {
        // Pins the final alpha at 0.65 and keeps the layer active, but only if the menu is still
        // open when the fade-in ends.
        if (_isOpen)
        {
            DimBackground.SetActive(true);
            _dimBackgroundButton.gameObject.SetActive(true);

            ColorUtils.SetAlpha(DimBackground.renderer.material, 0.65f);
        }
    }
}
